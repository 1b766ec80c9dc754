/*
 * Web service methods for a mobile client that decide whether an order, stocktake or return may be
 * entered for a given day, and that return product and document lists built as SQL text. Most
 * entry points first call pb1.IsTokenOkIU with user, g and idurzadzenia and return an error string
 * when it fails; they log through pb1.dologuIU and report exceptions through pb1.dologuBłądIU. The
 * list methods share one pattern: zms.SYS_WAR_grpr builds a product-group condition, string.Format
 * composes a SELECT, an ORDER BY is appended, and the query plus a fixed column array go to
 * pb1.SQL_SelectStr_pusta. The three list methods that take TablDST check it with
 * CzyPoprawnaNazwaTabeli before concatenating it into the query.
 */
namespace welrotix {
    using System;
    using System.Text.RegularExpressions;
    using System.Web.Services;
    
    
    public partial class ws_eodbiorcy : System.Web.Services.WebService {
        
        /// <summary>
        /// Accepts a table name only if it is non-empty and consists solely of ASCII letters,
        /// digits, underscores and dots. For example, "dok_mm" passes, while "dok mm" and "a;b"
        /// fail. Callers return "Błąd" on false, because the name goes directly into the query
        /// text; in mk_MM_Lista_pozycje it also gets "_zawart" appended.
        /// </summary>
        private static bool CzyPoprawnaNazwaTabeli(string nazwa) {
            return !string.IsNullOrEmpty(nazwa) && Regex.IsMatch(nazwa, "^[A-Za-z0-9_.]+$");
        }
        
        /// <summary>
        /// Decides whether an order for the day dzienYYYYMMDD may still be entered. It returns
        /// "mk_Dodaj_zam_weryfikacja_daty-OK" or a refusal text numbered 1 to 6. The date rules
        /// apply only when pb1.NIP equals one of two fixed values; for any other NIP every date
        /// that parses is accepted. odbiorca, kurs and trybppd are only logged.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_weryfikacja_daty(string user, string g, string idurzadzenia, string dzienYYYYMMDD, string odbiorca, string trybppd, string kurs, string grupaPr) {
            try {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty")) {
                    return "mk_Dodaj_zam_weryfikacja_daty-Błąd(1):";
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty");
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:odbiorca:" + zmr.ReplaceAmrykany(odbiorca));
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:kurs:" + zmr.ReplaceAmrykany(kurs));
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:dzienYYYYMMDD:" + zmr.ReplaceAmrykany(dzienYYYYMMDD));
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:trybppd:" + zmr.ReplaceAmrykany(trybppd));
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:grupaPr:" + zmr.ReplaceAmrykany(grupaPr));
                DateTime dzien;
                // A parse failure gets its own reply, containing the raw input and the exception
                // text, so it is not reported as the generic "Błąd(2)".
                try {
                    dzien = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
                    pb1.dologuIU(user, g, idurzadzenia, "data:" + dzien.ToString());
                } catch (Exception ex) {
                    return "mk_Dodaj_zam_weryfikacja_daty-Błąd odczytu daty:" + dzienYYYYMMDD + ":" + ex.ToString();
                }
                // The group name is resolved to an id. An empty result becomes "0", which sends
                // the request to the branch for groups other than "10" below.
                string idGrupy = zms.SYS_GrProdID(user, g, idurzadzenia, zmr.ReplaceAmrykany(grupaPr));
                if (idGrupy.Equals("")) {
                    idGrupy = "0";
                }
                if (pb1.NIP.Equals("1234567890") || pb1.NIP.Equals("0987654321")) {
                    pb1.dologuIU(user, g, idurzadzenia, "Godzina:" + DateTime.Now.Hour);
                    // The "so" branch is checked before the group split, so the group rules never
                    // apply to such a date. With today as day D: any date before D+1 gives refusal
                    // 1; a date equal to D+1 is refused from 10:00 (refusal 2); a date two or more
                    // days ahead is accepted.
                    if (zmr.dzieńTyg(dzien).Equals("so")) {
                        pb1.dologuIU(user, g, idurzadzenia, "Sprawdzam:Jest sobota");
                        pb1.dologuIU(user, g, idurzadzenia, "Dzień:" + dzien.ToString() + "<?>" + DateTime.Today.Date.AddDays(2d).ToString());
                        if (dzien < DateTime.Today.Date.AddDays(1d)) {
                            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.1.Zakaz wprowadzania zamówień na dzień:" + dzien.ToString());
                            return "1.Zakaz wprowadzania zamówień na dzień:" + dzien.ToString();
                        }
                        // Hour >= 10 holds from 10:00:00 on, so a request at 9:59 for D+1 still
                        // passes.
                        if (dzien == DateTime.Today.Date.AddDays(1d) && DateTime.Now.Hour >= 10) {
                            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.2.Zakaz wprowadzania zamówień na dzień:" + dzien.ToString() + ", po 10.");
                            return "2.Zakaz wprowadzania zamówień na dzień:" + dzien.ToString() + ", po 10.";
                        }
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty-OK");
                        return "mk_Dodaj_zam_weryfikacja_daty-OK";
                    }
                    pb1.dologuIU(user, g, idurzadzenia, "jest nie sobota");
                    // For group id "10" the cutoff is one day ahead. With today as D: dates before
                    // D+1 give refusal 3; D+1 is refused from 12:00 (refusal 4); D+2 and later
                    // always pass.
                    if (idGrupy.Equals("10")) {
                        pb1.dologuIU(user, g, idurzadzenia, "piekarnia");
                        pb1.dologuIU(user, g, idurzadzenia, "Dzień:" + dzien.ToString() + "<?>" + DateTime.Today.Date.AddDays(1d).ToString());
                        if (dzien < DateTime.Today.Date.AddDays(1d)) {
                            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.3.Zakaz wprowadzania zamówień na dzień:" + dzien.ToString());
                            return "3.Zakaz wprowadzania zamówień na dzień:" + dzien.ToString();
                        }
                        if (dzien == DateTime.Today.Date.AddDays(1d) && DateTime.Now.Hour >= 12) {
                            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.4.Zakaz wprowadzania zamówień na dzień:" + dzien.ToString() + ", po 12.");
                            return "4.Zakaz wprowadzania zamówień na dzień:" + dzien.ToString() + ", po 12.";
                        }
                    } else {
                        // All other groups, including the "0" fallback, need two days. Dates
                        // before D+2 give refusal 5, and D+2 is refused from 17:00 (refusal 6).
                        // For example, at 16:59 an order for D+2 passes, at 17:00 it does not, and
                        // D+3 passes at any hour.
                        pb1.dologuIU(user, g, idurzadzenia, "nie piekarnia");
                        pb1.dologuIU(user, g, idurzadzenia, "Dzień:" + dzien.ToString() + "<?>" + DateTime.Today.Date.AddDays(2d).ToString());
                        if (dzien < DateTime.Today.Date.AddDays(2d)) {
                            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.5.Zakaz wprowadzania zamówień na dzień:" + dzien.ToString());
                            return "5.Zakaz wprowadzania zamówień na dzień:" + dzien.ToString();
                        }
                        if (dzien == DateTime.Today.Date.AddDays(2d) && DateTime.Now.Hour >= 17) {
                            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.6.Zakaz wprowadzania zamówień na dzień:" + dzien.ToString() + ", po 17.");
                            return "6.Zakaz wprowadzania zamówień na dzień:" + dzien.ToString() + ", po 17.";
                        }
                    }
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty-OK");
                    return "mk_Dodaj_zam_weryfikacja_daty-OK";
                }
                // Reached only when pb1.NIP matches neither value, so no date rule is applied.
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty-OK");
                return "mk_Dodaj_zam_weryfikacja_daty-OK";
            } catch (Exception ex) {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_weryfikacja_daty:" + ex.ToString());
                return "mk_Dodaj_zam_weryfikacja_daty-Błąd(2):" + ex.ToString();
            }
        }
        
        /// <summary>
        /// Lists active products (prod_on and act_sale nonzero, NO_ACT_REI_SKLEP zero) with the
        /// summed Ilosc_stanfaktyczny from dok_rei documents of store sklep_skrot, dated today plus
        /// dni. For example, dni "-1" means yesterday. An unknown store name resolves to id 0, so
        /// no document matches and every quantity is 0.
        /// </summary>
        [WebMethod]
        public string mk_inw_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb) {
            try {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_inw_Lista_pozycje")) {
                    return "Błąd";
                }
                int liczbaDni = zmr.varlong(dni);
                string warunekGrupy = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                // The quantity is cast to nvarchar and ".000000" is stripped, so 5.000000 is
                // returned as "5" while 2.500000 is left unchanged. The ean column is PROD_kod_ean
                // followed by a comma and parameter 41's wartoscm when that value is non-empty.
                // {1} takes the zmr.Dat condition for the single day on Dz.ddout_data_wyst, and
                // {4} takes the group condition.
                string zapytanie = string.Format("SELECT \r\n                        p.prod_id as prod_id\r\n                        ,p.prod_naz_skrot\r\n                        ,p.prod_nazwa_id\r\n                        ,replace(cast(isnull(\r\n                         (select sum(dzz.Ilosc_stanfaktyczny) from dok_rei_zawart as dzz inner join dok_rei as dz on dzz.ddout_id=dz.ddout_id \r\n                                    where dzz.prod_id=p.prod_id \r\n                                        and dz.id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)\r\n                                        and {1}\r\n                                        {4}\r\n                         )\r\n                        ,0) as nvarchar),'.000000','') as ilosc\r\n                        ,p.PROD_kod_ean+isnull((select ','+PRODUKTY_parametry2.wartoscm from PRODUKTY_parametry2 where PRODUKTY_parametry2.id_parametru=41 and LEN(PRODUKTY_parametry2.wartoscm)>0 and PRODUKTY_parametry2.prod_id=p.prod_id),'') as ean\r\n                        from produkty as p where 1=1\r\n                            and prod_on <> 0 and act_sale <> 0 and NO_ACT_REI_SKLEP=0",
                    new object[] { zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(liczbaDni), "Dz.ddout_data_wyst", DateTime.Today.AddDays(liczbaDni)), "", "", warunekGrupy });
                // tryb is compared in lower case, so "CAŁOŚĆ" matches as well. Any other value
                // repeats the same subquery as a filter, which keeps only products whose summed
                // quantity is nonzero.
                if (!tryb.ToLower().Equals("całość")) {
                    zapytanie += string.Format("\r\n                        and \r\n                        isnull((select sum(dzz.Ilosc_stanfaktyczny) from dok_rei_zawart as dzz inner join dok_rei as dz on dzz.ddout_id=dz.ddout_id \r\n                                    where dzz.prod_id=p.prod_id \r\n                                        and dz.id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)\r\n                                        and {1}\r\n                                        {4}\r\n                         ),0) <>0\r\n                        ",
                        new object[] { zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(liczbaDni), "Dz.ddout_data_wyst", DateTime.Today.AddDays(liczbaDni)), "", "", warunekGrupy });
                }
                // The group condition was built on p.ID_GRPROD. Any "dz." in it is rewritten to
                // "p." and it is appended to the outer WHERE, so the product list itself is also
                // limited to the group.
                zapytanie += warunekGrupy.Replace("dz.", "p.");
                zapytanie += "\r\n                        order by p.prod_numer_id";
                // This array fixes which result columns pb1.SQL_SelectStr_pusta serialises and in
                // what order, so the client depends on this order.
                string[] kolumny = new string[] { "prod_id", "prod_naz_skrot", "ilosc", "prod_nazwa_id", "ean" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zapytanie, kolumny, "#", "!@$!");
            } catch (Exception ex) {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_inw_Lista_pozycje:" + ex.ToString());
                return "Błąd";
            }
        }
        
        /// <summary>
        /// The three mk_czy_moge_wpr_* entry points differ only in the program setting key read by
        /// the helper and the document name used in its refusal text. Only the order variant passes
        /// rodzajzam on.
        /// </summary>
        [WebMethod]
        public string mk_czy_moge_wpr_zam(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dzienYYYYMMDD, string rodzajzam) {
            return wew_mk_czy_moge_wpr(user, g, idurzadzenia, sklep_skrot, grupaPr, dzienYYYYMMDD, "psp987", "zamówienie", rodzajzam);
        }
        
        [WebMethod]
        public string mk_czy_moge_wpr_inw(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dzienYYYYMMDD) {
            return wew_mk_czy_moge_wpr(user, g, idurzadzenia, sklep_skrot, grupaPr, dzienYYYYMMDD, "psp1028", "inwentaryzację", "");
        }
        
        [WebMethod]
        public string mk_czy_moge_wpr_zwr(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dzienYYYYMMDD) {
            return wew_mk_czy_moge_wpr(user, g, idurzadzenia, sklep_skrot, grupaPr, dzienYYYYMMDD, "psp1029", "zwroty", "");
        }
        
        /// <summary>
        /// Returns "ok" when entry is allowed now, otherwise "&lt;nazwa&gt; można wprowadzać od
        /// godziny:H:M". An empty dzienYYYYMMDD means today. When zms.SYS_OTWARTEDO returns an
        /// empty string for that day and store, or the setting named by zmienna is empty, entry is
        /// allowed at once.
        /// </summary>
        public string wew_mk_czy_moge_wpr(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dzienYYYYMMDD, string zmienna, string nazwa, string rodzajzam) {
            try {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_czy_moge_wpr")) {
                    return "Błąd";
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr:dzienYYYYMMDD:" + dzienYYYYMMDD);
                DateTime dzien;
                if (dzienYYYYMMDD.Equals("")) {
                    dzien = DateTime.Today.Date;
                } else {
                    dzien = zmr.ToDateTimeMMDDYYYY(dzienYYYYMMDD, '/', ':', ',');
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr:dzień:" + dzien);
                string otwarteDo = zms.SYS_OTWARTEDO(user, g, idurzadzenia, dzien, sklep_skrot);
                if (otwarteDo.Equals("")) {
                    return "ok";
                }
                string ustawienie = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, zmienna).ToString().Trim();
                pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr:" + zmienna + ":" + ustawienie);
                if (ustawienie.Equals("")) {
                    return "ok";
                }
                // zmr.str2time turns otwarteDo into a DateTime based on DateTime.Now. The setting
                // is then read as "H" or "H:M" and subtracted from it. Example: if str2time yields
                // 14:00 and the setting is "2:30", kiedy is 11:30; at 11:29 the reply is a
                // refusal, and from 11:30 it is "ok". A setting of "3" alone gives 11:00.
                DateTime zamkniecie = zmr.str2time(DateTime.Now, otwarteDo);
                pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr:zamknięcie:" + zamkniecie);
                string[] czesci = ustawienie.Split(new string[] { ":" }, StringSplitOptions.None);
                int godziny = zmr.varlong(czesci[0]);
                DateTime kiedy;
                if (czesci.Length > 1) {
                    int minuty = zmr.varlong(czesci[1]);
                    kiedy = zamkniecie.AddHours(-godziny).AddMinutes(-minuty);
                } else {
                    kiedy = zamkniecie.AddHours(-godziny);
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr:kiedy:" + kiedy);
                if (DateTime.Now >= kiedy) {
                    return "ok";
                }
                // Hour and Minute are appended as plain integers, so 11:05 appears as "11:5".
                return nazwa + " można wprowadzać od godziny:" + kiedy.Hour + ":" + kiedy.Minute;
            } catch (Exception ex) {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_czy_moge_wpr:" + ex.ToString());
                return "Błąd:" + ex.ToString();
            }
        }
        
        /// <summary>
        /// Returns the numbers of documents in table TablDST for store sklep_skrot on the given day
        /// that still have no data_potwierdzenia_przez_sklep. When setting psp1038 reads "1", it
        /// returns "!pusta!" right after the token check, before TablDST is validated.
        /// </summary>
        [WebMethod]
        public string mk_czy_sa_dokumenty_do_potwierdzenia(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dzienYYYYMMDD, string TablDST, string rodzajzam) {
            try {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_czy_sa_dokumenty_do_potwierdzenia")) {
                    return "Błąd";
                }
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1038").Equals("1")) {
                    return "!pusta!";
                }
                if (!CzyPoprawnaNazwaTabeli(TablDST)) {
                    return "Błąd";
                }
                DateTime dzien;
                if (dzienYYYYMMDD.Equals("")) {
                    dzien = DateTime.Today.Date;
                } else {
                    dzien = zmr.ToDateTimeMMDDYYYY(dzienYYYYMMDD, '/', ':', ',');
                }
                string warunekGrupy = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                // The template takes the store in {0} and the zmr.Dat day condition on
                // Dz.ddout_data_wyst in {5}. The group condition is built on dz.ID_GRPROD to match
                // the dz alias and is appended after formatting.
                string zapytanie = string.Format("SELECT \r\n                    dz.ddout_numer\r\n                    from " + TablDST + " as dz where \r\n                        data_potwierdzenia_przez_sklep is null\r\n                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)\r\n                        and {5}\r\n                    ",
                    new object[] { zmr.ReplaceAmrykany(sklep_skrot), "", "", "", "", zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date) });
                zapytanie += warunekGrupy;
                zapytanie += "\r\n                        order by dz.ddout_numer";
                string[] kolumny = new string[] { "ddout_numer" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zapytanie, kolumny, "#", "!@$!");
            } catch (Exception ex) {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_czy_sa_dokumenty_do_potwierdzenia:" + ex.ToString());
                return "Błąd:" + ex.ToString();
            }
        }
        
        /// <summary>
        /// Lists products flagged Czymusibycwprowadzone whose summed ilosc1 over today's dok_zam
        /// lines for the store (matched on Dz.DATA) is 0. Lines that have a dok_zam_komentarze
        /// entry with non-empty OdbiorcaStr1 are left out of that sum. Under SQL rules, a product
        /// with no matching lines has a NULL sum, which does not equal 0, so it is not listed.
        /// </summary>
        [WebMethod]
        public string mk_czy_sa_musibycwprowadzone(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr) {
            try {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_czy_sa_musibycwprowadzone")) {
                    return "Błąd";
                }
                DateTime dzien = DateTime.Today.Date;
                string warunekGrupy = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                // {11} receives zmi.CzyProdukujemyStrSW for today with alias p, and a product is
                // kept only when that expression equals 0. Slots 5 to 10 hold empty strings so
                // that index 11 lines up.
                string zapytanie = string.Format("SELECT \r\n                    p.prod_nazwa_id\r\n                    from produkty as p where 1=1\r\n                        and prod_on <> 0 and Czymusibycwprowadzone <> 0\r\n                        and (select sum(dzz.ilosc1) from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id \r\n                                where dzz.prod_id=p.prod_id \r\n                                    and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)\r\n                                    and {1}\r\n                                    {4}\r\n\t\t\t\t\t\t\t\t\tand (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null\r\n                        ) =0\r\n                     and {11}=0",
                    new object[] { zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date), "", "", warunekGrupy, "", "", "", "", "", "", zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, dzien.Date, "p") });
                zapytanie += warunekGrupy.Replace("dz.", "p.");
                zapytanie += "\r\n                        order by p.prod_numer_id";
                string[] kolumny = new string[] { "prod_nazwa_id" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zapytanie, kolumny, "#", "!@$!");
            } catch (Exception ex) {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_czy_sa_musibycwprowadzone:" + ex.ToString());
                return "Błąd";
            }
        }
        
        /// <summary>
        /// Lists header rows of TablDST with status_id 0 whose buyer name (via d.konh_id) equals
        /// sklep_skrot and whose date is today plus dni. The output status_id is recomputed: 1
        /// while data_potwierdzenia_przez_sklep is null, 0 once confirmed. sklep shows 'Centrala'
        /// when id_sklepu matches no kontrahent.
        /// </summary>
        [WebMethod]
        public string mk_dost_Lista(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb, string TablDST) {
            try {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_dost_Lista")) {
                    return "Błąd";
                }
                if (!CzyPoprawnaNazwaTabeli(TablDST)) {
                    return "Błąd";
                }
                int liczbaDni = zmr.varlong(dni);
                string warunekGrupy = zms.SYS_WAR_grpr(user, g, idurzadzenia, "d.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                string zapytanie = string.Format("SELECT \r\n                          d.ddout_id \r\n                          ,d.ddout_numer\r\n                          ,isnull((select top 1 k.konh_naz_skrot from kontrahenci as k where k.konh_id=d.id_sklepu),'Centrala') as sklep\r\n                          ,d.zmiany_nr as kurs\r\n                          ,(case when d.data_potwierdzenia_przez_sklep is null then 1 else 0 end) as status_id\r\n                          ,isnull((select top 1 Grupa_w_Zam from s_grupy_produkcyjne where s_grupy_produkcyjne.id_grprod = d.id_grprod), '') as Grupa_w_Zam\r\n                          from " + TablDST + " as d where 1=1\r\n                              and (select top 1 k.konh_naz_skrot from kontrahenci as k where k.konh_id=d.konh_id)='{0}'\r\n                              and d.status_id=0\r\n                              and {1}\r\n                              {2}\r\n                          ",
                    zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(liczbaDni), "d.ddout_data_wyst", DateTime.Today.AddDays(liczbaDni)), warunekGrupy);
                // Any tryb other than "całość" keeps only documents the store has not confirmed
                // yet.
                if (!tryb.ToLower().Equals("całość")) {
                    zapytanie += "\r\n                            and d.data_potwierdzenia_przez_sklep is null";
                }
                zapytanie += "\r\n                        order by d.ddout_id";
                string[] kolumny = new string[] { "ddout_id", "ddout_numer", "sklep", "kurs", "status_id", "Grupa_w_Zam" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zapytanie, kolumny, "#", "!@$!");
            } catch (Exception ex) {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_dost_Lista:" + ex.ToString());
                return "Błąd:mk_dost_Lista:" + ex.ToString();
            }
        }
        
        /// <summary>
        /// Lists products active for mobile stores (prod_on and ACT_mobile_sklep nonzero) with the
        /// summed zddout_ilosc taken from table TablDST + "_zawart" joined to TablDST. Without
        /// ddout_id, it sums documents dated today plus dni whose konh_id is na_sklep_skrot and
        /// whose id_sklepu is sklep_skrot. With ddout_id, only that one document's lines count.
        /// </summary>
        [WebMethod]
        public string mk_MM_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb, string ddout_id, string na_sklep_skrot, string TablDST) {
            try {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje")) {
                    return "Błąd";
                }
                if (!CzyPoprawnaNazwaTabeli(TablDST)) {
                    return "Błąd";
                }
                string zapytanie;
                int liczbaDni = zmr.varlong(dni);
                pb1.dologuIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje:1");
                string warunekGrupy = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                if (ddout_id.Equals("")) {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje:2");
                    // An empty na_sklep_skrot defaults to sklep_skrot, so konh_id and id_sklepu
                    // are then matched against the same store.
                    if (na_sklep_skrot.Equals("")) {
                        na_sklep_skrot = sklep_skrot;
                    }
                    zapytanie = string.Format("SELECT \r\n                        p.prod_id as prod_id\r\n                        ,p.prod_naz_skrot\r\n                        ,p.prod_nazwa_id\r\n                        ,isnull((select sum(dzz.zddout_ilosc) from " + TablDST + "_zawart as dzz inner join " + TablDST + " as dz on dzz.ddout_id=dz.ddout_id\r\n                                        where dzz.prod_id=p.prod_id \r\n                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{5}'),0)\r\n                                        and dz.id_sklepu=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)\r\n                                        and {1}\r\n                                        {4}\r\n                         ),0) as ilosc\r\n                        from produkty as p where 1=1\r\n                            and prod_on <> 0 and ACT_mobile_sklep <> 0",
                        new object[] { zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(liczbaDni), "Dz.ddout_data_wyst", DateTime.Today.AddDays(liczbaDni)), "", "", warunekGrupy, zmr.ReplaceAmrykany(na_sklep_skrot) });
                    if (!tryb.ToLower().Equals("całość")) {
                        zapytanie += string.Format("\r\n                        and ((\r\n                        isnull((select sum(dzz.zddout_ilosc) from " + TablDST + "_zawart as dzz inner join " + TablDST + " as dz on dzz.ddout_id=dz.ddout_id\r\n                                    where dzz.prod_id=p.prod_id \r\n                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{5}'),0)\r\n                                        and dz.id_sklepu=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)\r\n                                        and {1}\r\n                                        {4}\r\n                         ),0) <>0\r\n                        ))",
                            new object[] { zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(liczbaDni), "Dz.ddout_data_wyst", DateTime.Today.AddDays(liczbaDni)), "", "", warunekGrupy, zmr.ReplaceAmrykany(na_sklep_skrot) });
                    }
                } else {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje:3");
                    long idDokumentu;
                    // ddout_id must parse as a long after trimming, otherwise an error naming
                    // ddout_id is returned before the query is built. The query text itself
                    // receives the ReplaceAmrykany form of the string.
                    if (!long.TryParse(ddout_id.Trim(), out idDokumentu)) {
                        return "Błąd:mk_MM_Lista_pozycje:ddout_id";
                    }
                    zapytanie = string.Format("SELECT \r\n                        p.prod_id as prod_id\r\n                        ,p.prod_naz_skrot\r\n                        ,p.prod_nazwa_id\r\n                        ,isnull((select sum(dzz.zddout_ilosc) from " + TablDST + "_zawart as dzz inner join " + TablDST + " as dz on dzz.ddout_id=dz.ddout_id\r\n                                        where dzz.prod_id=p.prod_id \r\n                                        and dz.ddout_id={2}\r\n                         ),0) as ilosc\r\n                        from produkty as p where 1=1\r\n                            and prod_on <> 0 and ACT_mobile_sklep <> 0",
                        new object[] { zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(liczbaDni), "Dz.ddout_data_wyst", DateTime.Today.AddDays(liczbaDni)), zmr.ReplaceAmrykany(ddout_id), "", warunekGrupy });
                    if (!tryb.ToLower().Equals("całość")) {
                        zapytanie += string.Format("\r\n                        and isnull((select sum(dzz.zddout_ilosc) from " + TablDST + "_zawart as dzz inner join " + TablDST + " as dz on dzz.ddout_id=dz.ddout_id\r\n                                    where dzz.prod_id=p.prod_id and dz.ddout_id={2} \r\n                                   ),0) <>0\r\n                            ",
                            new object[] { zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(liczbaDni), "Dz.ddout_data_wyst", DateTime.Today.AddDays(liczbaDni)), zmr.ReplaceAmrykany(ddout_id), "", warunekGrupy });
                    }
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje:4");
                // The ddout_id template has no {4}, so this appended p. condition is its only
                // group filter. In the other branch it adds to the condition inside the subquery.
                zapytanie += warunekGrupy.Replace("dz.", "p.");
                zapytanie += "\r\n                        order by p.prod_numer_id";
                pb1.dologuIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje:5");
                // These are the same columns as mk_inw_Lista_pozycje but without ean, so a client
                // parsing both must not assume the same layout.
                string[] kolumny = new string[] { "prod_id", "prod_naz_skrot", "ilosc", "prod_nazwa_id" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zapytanie, kolumny, "#", "!@$!");
            } catch (Exception ex) {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_MM_Lista_pozycje:" + ex.ToString());
                return "Błąd:mk_MM_Lista_pozycje:" + ex.ToString();
            }
        }
        
        /// <summary>
        /// Resolves prod_skrot to a prod_id, taking the first PRODUKTY row with that prod_naz_skrot
        /// and a non-empty prod_kod. It then adds the line to document MMId through
        /// wew_mk_Dodaj_MM_pozycje_pid.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_MM_pozycje(string user, string g, string idurzadzenia, string TablDST, string TablZWR, string MMId, string prod_skrot, string Ilosc, string znak) {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_MM_pozycje")) {
                return "Błąd";
            }
            // Decimal commas become dots, for example "1,5" becomes "1.5", before the quantity is
            // passed on.
            Ilosc = Ilosc.Replace(",", ".");
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_MM_pozycje_prod_skrot:prod_skrot:" + prod_skrot);
            string pid;
            string zapytanie = string.Format("\r\n                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_naz_skrot='{0}'", zmr.ReplaceAmrykany(prod_skrot));
            string[] kolumny = new string[] { "prod_id" };
            string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, zapytanie, kolumny);
            // If reading wynik[0] throws, pid falls back to "0" and is then treated like a missing
            // product.
            try {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + wynik[0]);
                pid = wynik[0];
            } catch {
                pid = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu pid");
            }
            // Both "0" and "" count as not found. The reply is "Brak ASORTYMENTU :" followed by
            // the requested name.
            if (pid.Equals("0") || pid.Equals("")) {
                return "Brak ASORTYMENTU :" + prod_skrot;
            }
            // The helper takes MMId, pid and Ilosc before TablZWR and znak, which differs from
            // this method's own parameter order.
            string odpowiedz = wew_mk_Dodaj_MM_pozycje_pid(user, g, idurzadzenia, TablDST, MMId, pid, Ilosc, TablZWR, znak);
            // An empty helper reply is mapped to "!pusta!", so the client never receives an empty
            // string from this path.
            if (odpowiedz.Equals("")) {
                odpowiedz = "!pusta!";
            }
            return odpowiedz;
        }
        
        /// <summary>
        /// Does the same as mk_Dodaj_MM_pozycje with the product id given directly, so there is no
        /// name lookup and no "Brak ASORTYMENTU" reply. Ilosc gets the same comma-to-dot change,
        /// and an empty result becomes "!pusta!".
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_MM_pozycje_pid(string user, string g, string idurzadzenia, string TablDST, string MMId, string pid, string Ilosc, string TablZWR, string znak) {
            Ilosc = Ilosc.Replace(",", ".");
            string odpowiedz = wew_mk_Dodaj_MM_pozycje_pid(user, g, idurzadzenia, TablDST, MMId, pid, Ilosc, TablZWR, znak);
            if (odpowiedz.Equals("")) {
                odpowiedz = "!pusta!";
            }
            return odpowiedz;
        }
    }
}
