/*
 * Web methods used around order, inventory, delivery and MM document entry for a shop. They decide
 * whether entry is allowed for a day or at the current hour, list products with quantities, list
 * documents awaiting confirmation, and list products that still have to be ordered. Each public
 * method checks the caller's token through pb1 (the two MM-adding methods excepted) and builds SQL
 * from pieces supplied by zmr and zms. The methods then return the string produced by pb1's select
 * helper, or a status text. Table names supplied by the caller go through NazwaTabeliOczyszczona
 * before they are spliced into the SQL. The three mk_czy_moge_wpr_* methods share
 * wew_mk_czy_moge_wpr, and both MM-adding methods end in wew_mk_Dodaj_MM_pozycje_pid.
 */
using System;
using System.Web.Services;
using System.Linq;
using System.Text.RegularExpressions;

namespace welrotix
{
    public partial class ws_esklep : System.Web.Services.WebService
    {
        /// <summary>
        /// Keeps only ASCII letters, digits, underscores and dots, and turns null into an empty
        /// string. For example, "dok_mm; x" becomes "dok_mmx".
        /// </summary>
        private static string NazwaTabeliOczyszczona(string nazwa)
        {
            return Regex.Replace(nazwa ?? "", @"[^A-Za-z0-9_\.]", "");
        }

        /// <summary>
        /// Returns "mk_Dodaj_zam_weryfikacja_daty-OK" or a numbered refusal. The day rules apply
        /// only when pb1.NIP equals one of the two listed values; any other value accepts every
        /// date. The odbiorca, trybppd and kurs arguments are only logged.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_weryfikacja_daty(string user, string g, string idurzadzenia, string dzienYYYYMMDD, string odbiorca, string trybppd,string kurs,string grupaPr)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty") == false) return "mk_Dodaj_zam_weryfikacja_daty-Błąd(1):";

                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty");

              
                
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:odbiorca:" + zmr.ReplaceAmrykany(odbiorca));
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:kurs:" + zmr.ReplaceAmrykany(kurs));
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:dzienYYYYMMDD:" + zmr.ReplaceAmrykany(dzienYYYYMMDD));
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:trybppd:" + zmr.ReplaceAmrykany(trybppd));
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:grupaPr:" + zmr.ReplaceAmrykany(grupaPr));

                DateTime d;
                // A bad date returns its own message with the exception text, which the outer
                // catch does not handle.
                try
                {
                    d = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
                    pb1.dologuIU(user, g, idurzadzenia, "data:" + d.ToString());
                }
                catch (Exception zes1)
                {
                    return "mk_Dodaj_zam_weryfikacja_daty-Błąd odczytu daty:" + dzienYYYYMMDD + ":" + zes1.ToString();
                }

                //czy wogole jestem w grupie produkcyjnej bedacej w innej grupie produkcyjnej i produkuje na im zamowienia

                string sa = zms.SYS_GrProdID(user, g, idurzadzenia, zmr.ReplaceAmrykany(grupaPr));

                // A group that is not found becomes "0", so it cannot match the special group "10"
                // below.
                if (sa.Equals(""))
                {
                    sa = "0";
                }

                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Godzina:"+DateTime.Now.Hour); 

                    // A Saturday target is checked before the group test, so every group gets the
                    // same Saturday rule: the day must be tomorrow or later, and tomorrow is
                    // refused from 10:00. For example, ordering for tomorrow's Saturday at 10:15
                    // returns refusal 2.
                    if (zmr.dzieńTyg(d).Equals("so"))
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Sprawdzam:Jest sobota");
                        pb1.dologuIU(user, g, idurzadzenia, "Dzień:"+ d.ToString() +"<?>" + (System.DateTime.Today.Date).AddDays(2).ToString());
                        //sobota
                        if (d < System.DateTime.Today.Date.AddDays(1))
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.1.Zakaz wprowadzania zamówień na dzień:" + d.ToString());
                            return "1.Zakaz wprowadzania zamówień na dzień:" + d.ToString();
                        }
                        else 
                        {
                            // Equality with the date only holds when d has no time part.
                            if (d == System.DateTime.Today.Date.AddDays(1))
                            {
                                //powinienem oddac zamowienie na sobote z piatku do 10
                                if (DateTime.Now.Hour >= 10)
                                {
                                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.2.Zakaz wprowadzania zamówień na dzień:" + d.ToString() + ", po 10.");
                                    return "2.Zakaz wprowadzania zamówień na dzień:" + d.ToString() + ", po 10.";
                                }
                            }
                        }
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty-OK");
                        return "mk_Dodaj_zam_weryfikacja_daty-OK";
                    }
                    else 
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "jest nie sobota");

                        // Group "10" gets a one-day lead: today or earlier is refused (3), and
                        // tomorrow is refused from 12:00 (4).
                        if (sa.Equals("10"))
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "piekarnia");

                            pb1.dologuIU(user, g, idurzadzenia, "Dzień:" + d.ToString() + "<?>" + (System.DateTime.Today.Date).AddDays(1).ToString());
                            //piekarnia 
                            if (d < System.DateTime.Today.Date.AddDays(1))
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.3.Zakaz wprowadzania zamówień na dzień:" + d.ToString());
                                return "3.Zakaz wprowadzania zamówień na dzień:" + d.ToString();
                            }
                            else 
                            {

                                if (d == System.DateTime.Today.Date.AddDays(1))
                                {
                                    //12 na luzie moze byc jak godz. >12.00 to starczyl czas.
                                    if (DateTime.Now.Hour >= 12)
                                    {
                                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.4.Zakaz wprowadzania zamówień na dzień:" + d.ToString() + ", po 12.");
                                        return "4.Zakaz wprowadzania zamówień na dzień:" + d.ToString() + ", po 12.";
                                    }
                                }
                            }
                        }
                        else
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "nie piekarnia");

                            pb1.dologuIU(user, g, idurzadzenia, "Dzień:" + d.ToString() + "<?>" + (System.DateTime.Today.Date).AddDays(2).ToString());
                            //pozostali
                            if (d < System.DateTime.Today.Date.AddDays(2))
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.5.Zakaz wprowadzania zamówień na dzień:" + d.ToString());
                                return "5.Zakaz wprowadzania zamówień na dzień:" + d.ToString();
                            }
                            else
                            {
                                if (d == System.DateTime.Today.Date.AddDays(2))
                                {
                                    //17 nawynos moze byc jak godz. >17.00 to starczyl czas.
                                    if (DateTime.Now.Hour >= 17)
                                    {
                                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.6.Zakaz wprowadzania zamówień na dzień:" + d.ToString() + ", po 17.");
                                        return "6.Zakaz wprowadzania zamówień na dzień:" + d.ToString() + ", po 17.";
                                    }
                                }
                            }
                        }
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty-OK");
                        return "mk_Dodaj_zam_weryfikacja_daty-OK";
                    }
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty-OK");
                    return "mk_Dodaj_zam_weryfikacja_daty-OK";
                }
            }
            catch(Exception zes)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_weryfikacja_daty:" + zes.ToString());
                return "mk_Dodaj_zam_weryfikacja_daty-Błąd(2):" + zes.ToString();
            }
        }

        /// <summary>
        /// Lists active sale products with the counted quantity from inventory documents for the
        /// shop on today plus dni days. For example, dni "-1" gives yesterday. Any tryb other than
        /// "całość" (case-insensitive) keeps only products whose counted quantity is non-zero.
        /// </summary>
        [WebMethod]
        public string mk_inw_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot,string grupaPr,string dni,string tryb)
        {
            try
            {

            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_inw_Lista_pozycje") == false) return "Błąd";
            string wynik = "";
            int dancux = 0;

            dancux = zmr.varlong(dni); //data wydania

            string grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));


            // Casting to nvarchar and removing '.000000' prints whole quantities without decimals:
            // 5.000000 becomes "5", while 2.500000 is left as is. The ean column appends ",value"
            // of parameter 41 when it is non-empty.
            wynik = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,replace(cast(isnull(
                         (select sum(dzz.Ilosc_stanfaktyczny) from dok_rei_zawart as dzz inner join dok_rei as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         )
                        ,0) as nvarchar),'.000000','') as ilosc
                        ,p.PROD_kod_ean+isnull((select ','+PRODUKTY_parametry2.wartoscm from PRODUKTY_parametry2 where PRODUKTY_parametry2.id_parametru=41 and LEN(PRODUKTY_parametry2.wartoscm)>0 and PRODUKTY_parametry2.prod_id=p.prod_id),'') as ean
                        from produkty as p where 1=1
                            and prod_on <> 0 and act_sale <> 0 and NO_ACT_REI_SKLEP=0",

                            zmr.ReplaceAmrykany(sklep_skrot),
                            zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dancux), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dancux)),
                            "",
                            "",
                            grpr);


            if (tryb.ToLower().Equals("całość") == false)
            {
                wynik = wynik + string.Format(@"
                        and 
                        isnull((select sum(dzz.Ilosc_stanfaktyczny) from dok_rei_zawart as dzz inner join dok_rei as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) <>0
                        ",

                                zmr.ReplaceAmrykany(sklep_skrot),
                                zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dancux), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dancux)),
                                "",
                                "",
                                grpr);

            }
            // The group filter is used inside the subquery and again on the outer product rows,
            // with any "dz." prefix rewritten to "p.".
            wynik = wynik+  grpr.Replace("dz.", "p.");

            wynik = wynik + string.Format(@"
                        order by p.prod_numer_id");

            string[] tablica = new string[5];

            tablica[0] = "prod_id"; // must be int
            tablica[1] = "prod_naz_skrot";
            tablica[2] = "ilosc";
            tablica[3] = "prod_nazwa_id";
            tablica[4] = "ean";

            wynik = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, wynik, tablica, "#", "!@$!");




            return wynik;
            }
            catch (Exception zes)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_inw_Lista_pozycje:" + zes.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// The setting key psp987 and the label "zamówienie" select which lead time and message
        /// wew_mk_czy_moge_wpr uses. The rodzajzam argument is passed through.
        /// </summary>
        [WebMethod]
        public string mk_czy_moge_wpr_zam(string user, string g, string idurzadzenia, string sklep_skrot,string grupaPr,string dzienYYYYMMDD,string rodzajzam)
        {
            return wew_mk_czy_moge_wpr(user, g, idurzadzenia, sklep_skrot,grupaPr, dzienYYYYMMDD, "psp987", "zamówienie", rodzajzam);
        }
        /// <summary>
        /// Same check for inventory, using setting psp1028.
        /// </summary>
        [WebMethod]
        public string mk_czy_moge_wpr_inw(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dzienYYYYMMDD)
        {
            return wew_mk_czy_moge_wpr(user, g, idurzadzenia, sklep_skrot, grupaPr, dzienYYYYMMDD, "psp1028", "inwentaryzację","");
        }
        /// <summary>
        /// Same check for returns, using setting psp1029.
        /// </summary>
        [WebMethod]
        public string mk_czy_moge_wpr_zwr(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dzienYYYYMMDD)
        {
            return wew_mk_czy_moge_wpr(user, g, idurzadzenia, sklep_skrot, grupaPr, dzienYYYYMMDD, "psp1029", "zwroty","");
        }
        /// <summary>
        /// Allows entry only from a set time before the shop's closing hour for day d. The setting
        /// holds "H" or "H:M" and is subtracted from the closing time. For example, with a closing
        /// time of "20:00" and a setting of "9:30", entry opens at 10:30, so a call at 09:50
        /// returns "... można wprowadzać od godziny:10:30". An empty closing time or an empty
        /// setting returns "ok".
        /// </summary>
        public string wew_mk_czy_moge_wpr(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dzienYYYYMMDD, string zmienna,string nazwa,string rodzajzam)
        {
            try{

                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_czy_moge_wpr") == false) return "Błąd";

                pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr:dzienYYYYMMDD:"+ dzienYYYYMMDD);

                DateTime d;
                if (dzienYYYYMMDD.Equals(""))
                {
                    d = DateTime.Today.Date;
                }
                else
                {
                    // A non-empty day is read in month/day/year order; an empty one means today.
                    d = zmr.ToDateTimeMMDDYYYY(dzienYYYYMMDD, '/', ':', ',');
                }

                pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr:dzień:" + d);

                string godz = zms.SYS_OTWARTEDO(user, g, idurzadzenia, d, sklep_skrot);

                if (godz.Equals("")) return "ok";

                string jaki_dziewiec = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, zmienna).ToString().Trim();

                pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr:"+zmienna+":" + jaki_dziewiec);

                if (!jaki_dziewiec.Equals(""))
                {

                    DateTime v;
                    // The closing time is placed on the current day (DateTime.Now), not on d.
                    v = zmr.str2time(DateTime.Now,godz);
                    DateTime x;
                    pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr:zamknięcie:" + v);

                    string[] dziewiec = jaki_dziewiec.Split(new string[] { ":" }, StringSplitOptions.None);

                    // A non-numeric part is passed through zmr.varlong. The minute is printed
                    // without padding, so 10:05 shows as "10:5".
                    int godz_dziewiec = zmr.varlong(dziewiec[0]);
                    if (dziewiec.Count() > 1)
                    {
                        int min_dziewiec = zmr.varlong(dziewiec[1]);
                        x = v.AddHours(-godz_dziewiec).AddMinutes(-min_dziewiec);
                    }
                    else
                    {
                        x = v.AddHours(-godz_dziewiec);
                    }
                        
                        pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr:kiedy:" + x);
                    if (DateTime.Now >= x ) return "ok";
                    else return  nazwa + " można wprowadzać od godziny:" + x.Hour + ":" + x.Minute;
                }
                else
                    return "ok";
            }
            catch(Exception zes)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_czy_moge_wpr:"+zes.ToString());
                return "Błąd:" + zes.ToString();
            }
        }

        /// <summary>
        /// Lists the numbers of documents in table TablDST for the shop on day d that have no shop
        /// confirmation date yet. The result is empty when setting psp1038 is "1", which returns
        /// "!pusta!" before any query runs, or when psp1179 is "1", which appends "and 1=0".
        /// </summary>
        [WebMethod]
        public string mk_czy_sa_dokumenty_do_potwierdzenia(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dzienYYYYMMDD, string TablDST, string rodzajzam)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_czy_sa_dokumenty_do_potwierdzenia") == false) return "Błąd";
                TablDST = NazwaTabeliOczyszczona(TablDST);

                string p1038 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1038");

                if (p1038.Equals("1")) return "!pusta!";

                string wynik = "";
                                  
                DateTime d;

                if (dzienYYYYMMDD.Equals(""))
                {
                    d = DateTime.Today.Date;
                }
                else
                {
                    d = zmr.ToDateTimeMMDDYYYY(dzienYYYYMMDD, '/', ':', ',');
                }

                string grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                // Format placeholders {1} to {4} receive empty strings; only {0} (the shop) and
                // {5} (the date condition) appear in the text.
                wynik = string.Format(@"SELECT 
                    dz.ddout_numer
                    from " + TablDST + @" as dz where  
                        (data_potwierdzenia_przez_sklep is null)
                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                        and {5}
                    ", zmr.ReplaceAmrykany(sklep_skrot),"","","","",
                    zmr.Dat(user, g, idurzadzenia, d.Date, "Dz.ddout_data_wyst", d.Date)

                    );

                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1179").Equals("1"))
                {
                    wynik = wynik + " and 1=0 ";
                }
                wynik = wynik + grpr;
                wynik = wynik + string.Format(@"
                        order by dz.ddout_numer");

                string[] tablica = new string[1];

                tablica[0] = "ddout_numer";
                wynik = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, wynik, tablica, "#", "!@$!");


                return wynik;
            }
            catch(Exception zes){

                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_czy_sa_dokumenty_do_potwierdzenia:" + zes.ToString());
                return "Błąd:" + zes.ToString();
            }
        }

        /// <summary>
        /// Lists products flagged Czymusibycwprowadzone whose ordered quantity for the shop today
        /// totals 0. Positions whose comment row has a non-empty OdbiorcaStr1 are left out of that
        /// total. The list also requires the expression from zmi.CzyProdukujemyStrSW for today to
        /// equal 0.
        /// </summary>
        [WebMethod]
        public string mk_czy_sa_musibycwprowadzone(string user, string g, string idurzadzenia, string sklep_skrot,string grupaPr)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_czy_sa_musibycwprowadzone") == false) return "Błąd";
                string wynik = "";

                DateTime d;

                d = DateTime.Today.Date;

                string grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                // Index {11} holds the CzyProdukujemyStrSW expression, and {5} to {10} receive
                // empty strings to reach it.
                wynik = string.Format(@"SELECT 
                    p.prod_nazwa_id
                    from produkty as p inner join produkty_parametry as pp on p.prod_id=pp.prod_id where 1=1
                        and prod_on <> 0 and Czymusibycwprowadzone <> 0
                        and (select sum(dzz.ilosc1) from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                    and {1}
                                    {4}
								    and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                        ) =0
                     and {11}=0",
zmr.ReplaceAmrykany(sklep_skrot),
                            zmr.Dat(user, g, idurzadzenia, d.Date, "Dz.DATA", d.Date)
                            ,"", "",grpr,
                            "","","","","",
                            "",
                            zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, d.Date, "p")
                            );

                string prod_source = "eSklep." + user + "." + g;
                // When setting psp1175 is "1", only products whose import source is this caller's
                // "eSklep.<user>.<g>" text are listed.
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1175").Equals("1"))
                {
                    wynik = wynik + " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(prod_source) + "'";
                }

                wynik = wynik + grpr.Replace("dz.", "p.");
                wynik = wynik + string.Format(@"
                        order by p.prod_numer_id");

                string[] tablica = new string[1];

                tablica[0] = "prod_nazwa_id";
                wynik = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, wynik, tablica, "#", "!@$!");

                return wynik;
            }
            catch (Exception zes)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_czy_sa_musibycwprowadzone:" + zes.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Lists documents in table TablDST addressed to the shop on today plus dni, with status_id
        /// 0 or 4, in ddout_id order. The sklep column is the short name of id_sklepu, or
        /// "Centrala" when none is found. status_id is returned as 1 for unconfirmed and 0 for
        /// confirmed documents, and any tryb other than "całość" keeps only unconfirmed ones.
        /// </summary>
        [WebMethod]
        public string mk_dost_Lista(string user, string g, string idurzadzenia,string sklep_skrot,string grupaPr,string dni,string tryb,string TablDST)
        {
            try
            {

                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_dost_Lista") == false) return "Błąd";
                TablDST = NazwaTabeliOczyszczona(TablDST);
                string wynik = "";
                int dancux = 0;

                dancux = zmr.varlong(dni); //data dostarczenia

                string grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "d.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));


                //Centrala jest wtedy kiedy id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='Centrala'),0)
                wynik = string.Format(@"SELECT 
                          d.ddout_id 
                          ,d.ddout_numer
                          ,isnull((select top 1 k.konh_naz_skrot from kontrahenci as k where k.konh_id=d.id_sklepu),'Centrala') as sklep
                          ,d.zmiany_nr as kurs
                          ,(case when d.data_potwierdzenia_przez_sklep is null then 1 else 0 end) as status_id
                          ,isnull((select top 1 Grupa_w_Zam from s_grupy_produkcyjne where s_grupy_produkcyjne.id_grprod = d.id_grprod), '') as Grupa_w_Zam
                          from "+ TablDST+ @" as d where 1=1
                              and (select top 1 k.konh_naz_skrot from kontrahenci as k where k.konh_id=d.konh_id)='{0}'
                              and {1}
                              and (d.status_id=0 or d.status_id=4)
                              {2}
                          ",
                            zmr.ReplaceAmrykany(sklep_skrot),
                            zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dancux), "d.ddout_data_wyst", DateTime.Today.AddDays(dancux))
                            ,
                            grpr
                            );


                if (tryb.ToLower().Equals("całość") == false)
                {
                    wynik = wynik + string.Format(@"
                            and d.data_potwierdzenia_przez_sklep is null");
                }

                wynik = wynik + string.Format(@"
                        order by d.ddout_id");

                string[] tablica = new string[6];
                tablica[0] = "ddout_id";
                tablica[1] = "ddout_numer";
                tablica[2] = "sklep";
                tablica[3] = "kurs";
                tablica[4] = "status_id";
                tablica[5] = "Grupa_w_Zam";

                wynik = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, wynik, tablica, "#", "!@$!");

                return wynik;
            }
            catch (Exception zes)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_dost_Lista:" + zes.ToString());
                return "Błąd:mk_dost_Lista:" + zes.ToString();
            }
        }

        /// <summary>
        /// Lists products shown on mobile with a quantity read from the items table TablDST +
        /// "_zawart". For example, "dok_mm" reads dok_mm_zawart. With no ddout_id, quantities are
        /// summed over documents from na_sklep_skrot (defaulting to sklep_skrot) to sklep_skrot on
        /// today plus dni. With a ddout_id, they come from that one document.
        /// </summary>
        [WebMethod]
        public string mk_MM_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb, string ddout_id,string na_sklep_skrot,
            string TablDST)
        {
            try
            {

                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje") == false) return "Błąd";
                TablDST = NazwaTabeliOczyszczona(TablDST);
                string wynik = "";

                int dancux = 0;

                dancux = zmr.varlong(dni); //data dostarczenia

                pb1.dologuIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje:1");

                string grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                if ((ddout_id.Equals("")) )
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje:2");

                    if (na_sklep_skrot.Equals(""))
                    {
                        na_sklep_skrot = sklep_skrot;
                    }
                    //PRODUKTY.ACT_mobile_sklep - <> 0 wtedy pokazujemy
                    wynik = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select sum(dzz.zddout_ilosc) from " + TablDST + @"_zawart as dzz inner join " + TablDST + @" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{5}'),0)
                                        and dz.id_sklepu=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) as ilosc
                        from produkty as p where 1=1
                            and prod_on <> 0 and ACT_mobile_sklep <> 0",
                            zmr.ReplaceAmrykany(sklep_skrot),
                            zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dancux), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dancux)),
                            "",
                            "",
                            grpr,
                            zmr.ReplaceAmrykany(na_sklep_skrot));

                    if (tryb.ToLower().Equals("całość") == false)
                    {
                        wynik = wynik + string.Format(@"
                        and ((
                        isnull((select sum(dzz.zddout_ilosc) from " + TablDST + @"_zawart as dzz inner join " + TablDST + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{5}'),0)
                                        and dz.id_sklepu=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) <>0
                        ))",
                                zmr.ReplaceAmrykany(sklep_skrot),
                                zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dancux), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dancux)),
                                "",
                                "",
                                grpr,
                                zmr.ReplaceAmrykany(na_sklep_skrot)
                                );

                    }
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje:3");

                    string sa = "";
                    long nr_ddout;
                    // A ddout_id that is not numeric leaves nr_ddout at 0, and the query then runs
                    // with document id 0.
                    long.TryParse(ddout_id, out nr_ddout);

                    wynik = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select sum(dzz.zddout_ilosc) from " + TablDST + @"_zawart as dzz inner join " + TablDST + @" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.ddout_id={2}
                         ),0) as ilosc
                        from produkty as p where 1=1
                            and prod_on <> 0 and ACT_mobile_sklep <> 0",
                        zmr.ReplaceAmrykany(sklep_skrot),
                        zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dancux), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dancux)),
                        nr_ddout,
                        sa,
                        grpr
                        );

                    if (tryb.ToLower().Equals("całość") == false)
                    {
                        wynik = wynik + string.Format(@"
                        and isnull((select sum(dzz.zddout_ilosc) from " + TablDST + @"_zawart as dzz inner join " + TablDST + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id and dz.ddout_id={2} 
                                   ),0) <>0
                            ",
                                    zmr.ReplaceAmrykany(sklep_skrot),
                                    zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dancux), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dancux)),
                                    nr_ddout,
                                    sa,
                                    grpr
                                    );

                    }
                }

                pb1.dologuIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje:4");

                wynik = wynik + grpr.Replace("dz.", "p.");

                wynik = wynik + string.Format(@"
                        order by p.prod_numer_id");

                pb1.dologuIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje:5");

                string[] tablica = new string[4];

                tablica[0] = "prod_id"; // must be int
                tablica[1] = "prod_naz_skrot";
                tablica[2] = "ilosc";
                tablica[3] = "prod_nazwa_id";

                wynik = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, wynik, tablica, "#", "!@$!");




                return wynik;
            }
            catch (Exception zes)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_MM_Lista_pozycje:" + zes.ToString());
                return "Błąd:mk_MM_Lista_pozycje:"+ zes.ToString();
            }
        }


        /// <summary>
        /// Resolves the product short name to the first matching product with a non-empty prod_kod,
        /// then adds the position through wew_mk_Dodaj_MM_pozycje_pid. A decimal comma in Ilosc
        /// becomes a dot, so "1,5" becomes "1.5". An empty reply from that method becomes
        /// "!pusta!".
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_MM_pozycje(string user, string g, string idurzadzenia, string TablDST, string TablZWR, string MMId, string prod_skrot, string Ilosc,string znak)
        {
            Ilosc = Ilosc.Replace(",",".");

            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_MM_pozycje_prod_skrot:prod_skrot:"+ prod_skrot);

            string pid = "0";


            string sql = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_naz_skrot='{0}'", zmr.ReplaceAmrykany(prod_skrot));
            string[] kol_odcz = new string[] { "prod_id" };
            string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, sql, kol_odcz);

            // An empty or null result makes wynik[0] throw. The catch turns that into pid "0",
            // which the next check reports as a missing product.
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + wynik[0]);
                pid = wynik[0];
            }
            catch
            {
                pid = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu pid");
            }

            if (pid.Equals("0") || pid.Equals(""))
            {
                return "Brak ASORTYMENTU :" + prod_skrot;
            }
            Ilosc = Ilosc.Replace(",", ".");
            string outs =  wew_mk_Dodaj_MM_pozycje_pid(user, g, idurzadzenia, TablDST , MMId, pid, Ilosc.Replace(",", "."),TablZWR,znak);

            if (outs.Equals("")) outs = "!pusta!";

            return outs;
        }

        /// <summary>
        /// Same as mk_Dodaj_MM_pozycje, but takes the product id directly and skips the name
        /// lookup.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_MM_pozycje_pid(string user, string g, string idurzadzenia, string TablDST, string MMId, string pid, string Ilosc, string TablZWR, string znak)
        {
            Ilosc = Ilosc.Replace(",", ".");

            string outs = wew_mk_Dodaj_MM_pozycje_pid(user, g, idurzadzenia, TablDST, MMId, pid, Ilosc.Replace(",", "."), TablZWR, znak);

            if(outs.Equals("")) outs = "!pusta!";

            return outs;
        }
    }

}
