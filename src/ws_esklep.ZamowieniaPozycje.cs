/*
 * Adds or updates product lines on an order for a mobile client and reports whether a shop still
 * has products it has neither ordered nor logged as removed. Three entry methods turn a product
 * code or short name into a product id and pass it to mk_Dodaj_zam_pozycje_pid, or to
 * mk_Dodaj_zam_pozycje_pid_id_poz in the position-id variant, and an empty result becomes
 * "!pusta!". The pid method checks the token and input format and, for two NIP values,
 * delivery-date cut-offs and package size. It then makes sure a 'popraw' header exists in usunieto
 * and either updates the matching dok_zam_zawart line or inserts a new one, logging the line in
 * usunieto_zawart and adding an optional recipient comment. SQL is built as text and run through
 * pb1 helpers, and most failures are logged and returned as "Błąd" strings instead of being
 * thrown.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace welrotix
{
    public partial class ws_esklep : System.Web.Services.WebService
    {
        /// <summary>
        /// Runs a top-1 query that yields "jest" when some product with prod_on and act_sale set
        /// has no order line for this shop on the target date and no removal-log entry for this
        /// user and device on that date. The result string comes from pb1.SQL_SelectStr_pusta.
        /// </summary>
        [WebMethod]
        public string mk_czy_mozna_modyfikowac_inwetarzycaje(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb)
        {
            string retS = "";
            try
            {
                //najpierw sprawdzamy czy używamy poprawnego tokena
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_czy_mozna_modyfikowac_inwetarzycaje"))
                {
                    retS = "Błąd";
                    return retS;
                }

                retS = "";
                // The query runs only when pb1.NIP equals this one value. Any other configuration
                // gets "!pusta!" without touching the database.
                if (!pb1.NIP.Equals("6412035347"))
                { retS = "!pusta!"; return retS; }

                int iTryb;

                iTryb = 0;
                // dni is a day offset from today. For example, "1" makes both the order-date
                // condition and the removal-date condition target tomorrow.
                iTryb = zmr.varlong(dni);

                // The group filter is built against the order alias dz and is rewritten to p
                // before it is appended, so it restricts the outer products table.
                string sl = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                // The id resolved from the shop short name is matched against usunieto.login_id,
                // so only removal entries logged under this shop's id exclude a product.
                string uid = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));
                // The shop is found by konh_naz_skrot, and isnull turns a missing shop into
                // konh_id 0. Placeholder {1} filters orders and {5} filters removal entries by the
                // target date, {4} receives an empty string, and {6}–{8} tie the removal entry to
                // the shop id, the login and the 'ANDR:' device tag.
                retS = string.Format(@"SELECT 
                        top 1 1 as jest
                        from produkty as p where 1=1
                            and prod_on <> 0 and act_sale <> 0
                            and (select top 1 1   from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id = dz.zam_id
                                    where dzz.prod_id = p.prod_id
                                        and dz.konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                                        and {1}
                                        {4}
                                        ) is null 
                            and
                                (SELECT top 1 1 FROM [usunieto] inner join usunieto_zawart on usunieto.poprawiano_id=usunieto_zawart.poprawiano_id where 
                                rodzaj='zamowienia' and login_id={6}  and kto_usunol='{7}' and komp='ANDR:'+'{8}' and usunieto_zawart.prod_id=p.prod_id and {5}
                                and usunieto.id_KONTRAHENTA = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'),0) 
                                ) is null",
                                zmr.ReplaceAmrykany(sklep_skrot),
                                zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(iTryb), "Dz.DATA", System.DateTime.Today.AddDays(iTryb)),
                                zmi.Conver_Szablony(user, g, idurzadzenia, System.DateTime.Today.AddDays(iTryb), "0"),
                                zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(iTryb - 7), "Dz.DATA", System.DateTime.Today.AddDays(iTryb - 7)),
                                "",
                                zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(iTryb), "usunieto.DATA_DOKUMENTU", System.DateTime.Today.AddDays(iTryb)),
                                uid,
                                zmr.ReplaceAmrykany(user),
                                zmr.ReplaceAmrykany(idurzadzenia));

                // Replacing "dz." with "p." makes the group condition refer to the products alias
                // used in the outer query.
                retS += sl.Replace("dz.", "p.");

                // Ordering by prod_numer_id makes top 1 pick a fixed product when several qualify.
                retS += string.Format(@"
                        order by p.prod_numer_id");

                string[] fields;
                fields = new String[1];
                fields[0] = "jest";

                // Only the "jest" column is read; "#" and "!@$!" are passed as the separators the
                // helper uses to build the result string.
                retS = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, retS, fields, "#", "!@$!");

            }
            catch (Exception mk_czy_mozna_modyfikowac_inwetarzycaje)
            {
                // The exception is logged with the method name and the caller receives only
                // "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_czy_mozna_modyfikowac_inwetarzycaje:" + mk_czy_mozna_modyfikowac_inwetarzycaje.ToString());
                retS = "Błąd";
            }
            return retS;
        }

        [WebMethod]
        public string mk_Dodaj_zam_pozycje_pkod(string user, string g, string idurzadzenia, string zamid, string prod_kod, string ilosc, string opis, string sklep_skrot, string odbiorca, string trybppd, string kurs)
        {
            // A comma is replaced so that a quantity like "1,5" becomes "1.5", which the
            // invariant-culture check and the SQL literal both need.
            ilosc = ilosc.Replace(",", ".");
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje_pkod:prod_kod:" + prod_kod);
            string pid = "0";
            string ret;
            // The product code must be non-empty and match exactly, and the product must have a
            // non-zero DOZAM.
            string f2 = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_kod='{0}' AND DOZAM<>0", zmr.ReplaceAmrykany(prod_kod));

            string[] fields2;
            fields2 = new String[1];
            fields2[0] = "prod_id";

            string[] selz2;
            selz2 = pb1.SQL_Select(user, g, idurzadzenia, f2, fields2);
            try
            {
                // If reading the first element of the result fails, the catch leaves pid as "0"
                // and the method reports the product as missing.
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + selz2[0]);

                pid = selz2[0];
            }
            catch
            {
                pid = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu pid");
            }
            // "0" or "" means no product was found, so the add method is not called and the caller
            // gets the missing-assortment message with the code.
            if (pid.Equals("0") || pid.Equals(""))
            {
                return "Brak ASORTYMENTU :" + prod_kod;
            }
            ret = mk_Dodaj_zam_pozycje_pid(user, g, idurzadzenia, zamid, pid, ilosc, opis, sklep_skrot, odbiorca, trybppd, kurs);

            // An empty result from the add method is sent to the client as "!pusta!".
            if (ret.Equals(""))
            {
                ret = "!pusta!";
            }

            return ret;
        }

        [WebMethod]
        public string mk_Dodaj_zam_pozycje(string user, string g, string idurzadzenia, string zamid, string prod_skrot, string ilosc, string opis, string sklep_skrot, string odbiorca, string trybppd, string kurs)
        {
            ilosc = ilosc.Replace(",", ".");
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:prod_skrot:" + prod_skrot);
            string pid = "0";
            string ret;
            // Unlike the code lookup, matching by short name does not check DOZAM.
            string f2 = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_naz_skrot<>'' and prod_naz_skrot='{0}'", zmr.ReplaceAmrykany(prod_skrot));
                string[] fields2;
            fields2 = new String[1];
            fields2[0] = "prod_id";

            string[] selz2;
            // The query runs outside the try, so only a failure to read the first element is
            // turned into pid "0".
            selz2 = pb1.SQL_Select(user, g, idurzadzenia, f2, fields2);
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + selz2[0]);

                pid = selz2[0];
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
            ret = mk_Dodaj_zam_pozycje_pid(user, g, idurzadzenia, zamid, pid, ilosc, opis, sklep_skrot, odbiorca, trybppd, kurs);

            if (ret.Equals(""))
            {
                ret = "!pusta!";
            }

            return ret;
        }

        [WebMethod]
        public string mk_Dodaj_zam_pozycje_id_poz(string user, string g, string idurzadzenia, string zamid, string prod_skrot, string ilosc, string opis, string sklep_skrot, string odbiorca, string trybppd, string kurs, string id_poz)
        {
            ilosc = ilosc.Replace(",", ".");
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:prod_skrot:" + prod_skrot);
            string ret;

            // The product id comes from zms.SYS_PID instead of an inline query, and the caller's
            // id_poz is forwarded unchanged.
            string pid = zms.SYS_PID(user, g, idurzadzenia, zmr.ReplaceAmrykany(prod_skrot));
            if (pid.Equals("0") || pid.Equals(""))
            {
                return "Brak ASORTYMENTU :" + prod_skrot;
            }
            ret = mk_Dodaj_zam_pozycje_pid_id_poz(user, g, idurzadzenia, zamid, pid, ilosc, opis, sklep_skrot, odbiorca, trybppd, kurs, id_poz);

            if (ret.Equals(""))
            {
                ret = "!pusta!";
            }

            return ret;
        }

        [WebMethod]
        public string mk_Dodaj_zam_pozycje_pid(string user, string g, string idurzadzenia, string zamid, string pid, string ilosc, string opis, string sklep_skrot, string odbiorca, string trybppd, string kurs)
        {
            // The quantity is normalized again because this method is also a web method and can be
            // called directly.
            ilosc = ilosc.Replace(",", ".");
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje"))
            {
                return "mk_Dodaj_zam_pozycje-Błąd(1):";
            }
            // zamid and pid must parse as integers, and ilosc must be a decimal with a dot
            // separator, an optional sign and surrounding spaces. For example, "2.5" passes and
            // "1e3" fails. kurs must contain only digits because it is spliced into a column name,
            // so "3" selects [ilosc3]. An empty kurs also passes, since All is true on an empty
            // string.
            if (!mk_czy_liczba(zamid, NumberStyles.Integer)
                || !mk_czy_liczba(pid, NumberStyles.Integer)
                || !mk_czy_liczba(ilosc, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint)
                || kurs == null
                || !kurs.All(c => c >= '0' && c <= '9'))
            {
                return "mk_Dodaj_zam_pozycje-Błąd danych:";
            }
            // Delivery-date cut-offs apply only when pb1.NIP equals one of these two values.
            if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
            {
                //sprawdzamy czy jest w porzadku z dniem dostawy...

                DateTime dadata;

                // The order's delivery date and product group are read so the cut-off rules can
                // depend on both.
                string f1 = string.Format(@"Select top 1 data,id_grprod FROM [dok_zam] where zam_id={0}", zmr.ReplaceAmrykany(zamid));
                string[] fields1;
                fields1 = new String[2];
                fields1[0] = "data";
                fields1[1] = "id_grprod";
                string[] selz1;
                selz1 = pb1.SQL_Select(user, g, idurzadzenia, f1, fields1);
                string xdata = selz1[0];

                string grpr;
                try
                {
                    // Only the first ten characters are parsed, in year-month-day form with the
                    // invariant culture. A shorter or differently formatted value makes the method
                    // return the read error with the raw text.
                    xdata = xdata.Substring(0, 10);
                    dadata = DateTime.ParseExact(xdata, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    grpr = selz1[1];
                    pb1.dologuIU(user, g, idurzadzenia, "data:" + dadata.ToString());
                }
                catch (Exception mk_Dodaj_zam_pozycje)
                {
                    return "mk_Dodaj_zam_pozycje-Błąd odczytu daty:" + xdata + ":" + mk_Dodaj_zam_pozycje.ToString();
                }

                // For a Saturday delivery, a date earlier than today plus two days is rejected.
                // Exactly two days ahead is accepted only before 10:00, so on Thursday an entry at
                // 9:59 passes and one at 10:00 is refused.
                if (zmr.dzieńTyg(dadata) == "so")
                {
                    if (dadata < DateTime.Today.Date.AddDays(2))
                    {
                        return "Zakaz wprowadzania zamówień na dzień:" + dadata.ToString();
                    }
                    else if (dadata == DateTime.Today.Date.AddDays(2) && DateTime.Now.Hour >= 10)
                    {
                        return "Zakaz wprowadzania zamówień na dzień:" + dadata.ToString() + ", po 10.";
                    }
                }
                else
                {
                    // For other days, the earliest allowed date is also today plus two. On that
                    // exact day, group "10" is accepted until 19:59 and every other group until
                    // 16:59. For example, at 18:00 a group "10" line passes and a group "5" line
                    // is refused.
                    if (dadata < DateTime.Today.Date.AddDays(2))//zamawianie po czasie
                    {
                        return "Zakaz wprowadzania zamówień na dzień:" + dadata.ToString();
                    }
                    else if (dadata == DateTime.Today.Date.AddDays(2))//zamawianie po czasie
                    {
                        if (grpr.Equals("10"))//ryby
                        {
                            if (DateTime.Now.Hour >= 20)
                            {
                                return "Zakaz wprowadzania zamówień na dzień:" + dadata.ToString() + ", po 20.";
                            }
                        }
                        else//reszta
                        {
                            if (DateTime.Now.Hour >= 17)
                            {
                                return "Zakaz wprowadzania zamówień na dzień:" + dadata.ToString() + ", po 17.";
                            }
                        }
                    }
                }
            }
            string ret;
            try
            {
                // A second token check, without the method name, guards the part that writes to
                // the database.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    ret = "mk_Dodaj_zam_pozycje-Błąd(1):";
                    return ret;
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje");
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:zamid:" + zamid);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:prod_id:" + pid);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:ilosc:" + ilosc);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:opis:" + opis);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:sklep_skrot:" + sklep_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odbiorca:" + odbiorca);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:kurs:" + kurs);

                //sprawdzamy czy wielkość opak jest poprawna
                string opakCheck = zmi.Wielkosc_opak_pid(user, g, idurzadzenia, pb1, pid, ilosc);
                // Any answer from the package-size check other than "OK" is returned to the client
                // with a "Błąd:" prefix, and nothing is written.
                if(!opakCheck.Equals("OK"))
                {
                    ret = "Błąd:" + opakCheck;
                    return ret;
                }

                // The shop's user id is written as login_id in usunieto and as zlogin_id on order
                // lines.
                string user_id = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));
                string id_poz = "";
                string poprawiano_id = "0";
                //dodajemy do usunieto (o ile jeszcze nie ma)
                int iile = 0;
                // The loop reads the newest usunieto row for this order, login and device. If none
                // exists, it inserts one and reads again on the next pass, so normally the second
                // pass finds the new poprawiano_id and breaks. After four passes without a
                // positive id, the last value read is kept.
                while (iile < 4)
                {
                    iile++;
                    try
                    {
                        string f2 = string.Format(@"SELECT top 1 poprawiano_id FROM [usunieto] where id_dokumentu={0} and rodzaj='zamowienia' and login_id={1} and kto_usunol='{2}' and komp='ANDR:'+'{3}' order by poprawiano_id desc", zmr.ReplaceAmrykany(zamid), user_id, zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia));

                        string[] fields2;
                        fields2 = new String[1];
                        fields2[0] = "poprawiano_id";

                        string[] selz2;
                        selz2 = pb1.SQL_Select(user, g, idurzadzenia, f2, fields2);
                        poprawiano_id = selz2[0];
                        pb1.dologuIU(user, g, idurzadzenia, "poprawiano_id:" + poprawiano_id);
                        if (zmr.varlong(poprawiano_id) > 0)
                        {
                            break;
                        }
                        else
                        {
                            // The header copies zam_id, konh_id and the order date from dok_zam
                            // and marks the operation as 'popraw'. If the order does not exist,
                            // nothing is inserted.
                            string f3 = string.Format(@"Insert into [usunieto] (
                                rodzaj
                                ,id_dokumentu
                                ,id_kontrahenta
                                ,data_dokumentu
                                ,data_usuniecia
                                ,operacja
                                ,login_id
                                ,kto_usunol
                                ,komp
                                ,ip
                                ) select top 1 
                                'zamowienia'
                                ,zam_id
                                ,konh_id
                                ,data
                                ,getdate()
                                ,'popraw'
                                ,{0}
                                ,'{2}'
                                ,'ANDR:'+'{3}'
                                ,''
                                from dok_zam where zam_id={1}", user_id, zmr.ReplaceAmrykany(zamid), zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia));
                            pb1.WykonajIIN(user, g, idurzadzenia, f3);
                        }
                    }
                    catch (Exception mk_Dodaj_zam_pozycje)
                    {
                        // A failure inside one pass is logged and the loop continues with the next
                        // attempt.
                        pb1.dologuIU(user, g, idurzadzenia, "Błąd ododania usunieto:" + mk_Dodaj_zam_pozycje.ToString());
                    }
                }



                //sprawdzamy czy jest to pozycja i czy trzeba dodać czy coś zastąpić tutaj pojawia się też problem wycofania wszystkiego
                //count t = id w szablonie wszystko co będzie wpisane rodzielane jest do id w szablonie

                string countt = "0";
                try
                {
                    // This looks for a line for this product on the order. A non-zero countt means
                    // the line already exists and selects the update branch. id_poz is kept for
                    // later use.
                    string f2 = string.Format(@"SELECT top 1 countt,id_poz FROM [dok_zam_zawart] where zam_id={0} and prod_id={1}", zmr.ReplaceAmrykany(zamid), pid);

                    string[] fields2;
                    fields2 = new String[2];
                    fields2[0] = "countt";
                    fields2[1] = "id_poz";

                    string[] selz2;
                    selz2 = pb1.SQL_Select(user, g, idurzadzenia, f2, fields2);
                    countt = selz2[0];
                    id_poz = selz2[1];
                    pb1.dologuIU(user, g, idurzadzenia, "countt:" + countt);
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + id_poz);
                }
                catch (Exception mk_Dodaj_zam_pozycje)
                {
                    // If the lookup fails, countt "0" sends control to the insert branch, which
                    // computes a fresh id_poz.
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje(countt):" + mk_Dodaj_zam_pozycje.ToString());
                    countt = "0";
                    id_poz = "-1";
                }

                //dodajemy lub edytujemy pozycje
                pb1.dologuIU(user, g, idurzadzenia, "0countt:" + countt);
                pb1.dologuIU(user, g, idurzadzenia, "0countt:" + trybppd);
                bool Kurs_w_aktualizacji_zam = false;
                // For this one NIP value, an update adds the quantity to the existing amount
                // instead of replacing it.
                if (pb1.NIP.Equals("5751893745"))
                {
                    Kurs_w_aktualizacji_zam = true;
                }
                // trybppd "Dodaj" forces a new line even when the product is already on the order.
                // Otherwise an existing line with non-empty, non-zero countt is updated.
                if (!countt.Equals("0") && !countt.Equals("") && !trybppd.Equals("Dodaj"))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "1countt:" + countt);
                    string xf;
                    if (Kurs_w_aktualizacji_zam)
                    {
                        // In additive mode, with [ilosc3] at 4, ilosc "2" and kurs "3", the result
                        // is 6; the other branch would set it to 2. Both set ilosc_wds to 1 and
                        // record the user id.
                        xf = string.Format(@"update t set 
                          [ilosc{7}]=[ilosc{7}]+{0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where zam_id={3} and prod_id={4} and countt={5}",
                        zmr.ReplaceAmrykany(ilosc.Replace(", ", ".")),
                        1, opis, zmr.ReplaceAmrykany(zamid),
                        pid, countt, user_id, zmr.ReplaceAmrykany(kurs));
                    }
                    else
                    {
                        xf = string.Format(@"update t set 
                        [ilosc{7}]={0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where zam_id={3} and prod_id={4} and countt={5}",
                        zmr.ReplaceAmrykany(ilosc.Replace(", ", ".")),
                        1, opis, zmr.ReplaceAmrykany(zamid),
                        pid, countt, user_id, zmr.ReplaceAmrykany(kurs));
                    }
                    pb1.WykonajUPD(user, g, idurzadzenia, xf);


                    // After the update, the line's new quantity in the selected column is copied
                    // into usunieto_zawart under the current poprawiano_id.
                    if (!poprawiano_id.Equals(""))//aktualizujemy usunieto
                    {
                        string xf3 = string.Format(@"Insert into [usunieto_zawart] (
                        ddout_ID,poprawiano_id,id_poz                   
                        ,[zddout_ilosc]
                        ,prod_id
                        ,[ilosc_wds]
                        ) select top 1 
                        zam_id,{0},id_poz
                        ,ilosc{4}
                        ,prod_id
                        ,ilosc_wds
                        from dok_zam_zawart as t where zam_id={1} and prod_id={2} and countt={3}", poprawiano_id, zmr.ReplaceAmrykany(zamid), pid, countt, zmr.ReplaceAmrykany(kurs));
                        pb1.WykonajIIN(user, g, idurzadzenia, xf3);
                    }
                    // Only the exact text "0" triggers this. It deletes every line of the order
                    // whose nine quantity columns are all zero, not only this product's line.
                    if (ilosc.Equals("0"))
                    {
                        xf = string.Format(@"delete from dok_zam_zawart where zam_id={0} and ilosc1=0 and ilosc2=0 and ilosc3=0 and ilosc4=0 and ilosc5=0 and ilosc6=0 and ilosc7=0 and ilosc8=0 and ilosc9=0", zmr.ReplaceAmrykany(zamid));
                        pb1.WykonajDEL(user, g, idurzadzenia, xf);
                    }
                    // A non-empty recipient adds a comment row linked to the updated line through
                    // its id_poz.
                    if (!odbiorca.Equals(""))
                    {
                        string xf2 = string.Format(@"Insert into [dok_zam_komentarze] (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                            select top 1 
                            zam_id,prod_id,id_poz,0
                            ,'{0}'
                            from dok_zam_zawart as t where zam_id={1} and prod_id={2} and countt={3}", zmr.ReplaceAmrykany(odbiorca), zmr.ReplaceAmrykany(zamid), pid, countt);
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odb:" + xf2);
                        pb1.WykonajIIN(user, g, idurzadzenia, xf2);
                    }
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "2countt:" + countt);
                    //brak pozycji w zamówieniu, dodajemy nową

                    try
                    {
                        // The new position number is the order's highest id_poz plus one. For
                        // example, with 7 it becomes 8, and with no lines or an unreadable value
                        // it becomes "1".
                        string f2 = string.Format(@"SELECT top 1 id_poz FROM [dok_zam_zawart] where zam_id={0} order by id_poz desc", zmr.ReplaceAmrykany(zamid));

                        string[] fields2;
                        fields2 = new String[1];
                        fields2[0] = "id_poz";

                        string[] selz2;
                        selz2 = pb1.SQL_Select(user, g, idurzadzenia, f2, fields2);

                        pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + selz2[0]);
                        id_poz = selz2[0];
                        try
                        {
                            id_poz = (zmr.varlong(id_poz) + 1).ToString();
                        }
                        catch
                        {
                            id_poz = "1";
                        }
                    }
                    catch
                    {
                        id_poz = "1";
                    }

                    // A zero quantity creates no line, but the usunieto_zawart entry below is
                    // still written.
                    if (!ilosc.Equals("0"))
                    {

                        // Selecting from produkty means the line is inserted only when the product
                        // row exists. The quantity goes into the column chosen by kurs.
                        string xf = string.Format(@"Insert into [dok_zam_zawart] (
                        zam_id,[id_poz]
                        ,[ilosc{6}]
                        ,prod_id
                        ,[ilosc_wds]
                        ,zlogin_id
                        ) select top 1 
                        {0},{1}
                        ,{2}
                        ,{3}
                        ,{4}
                        ,{5}
                        from produkty where prod_id={3}",
                        zmr.ReplaceAmrykany(zamid), id_poz, zmr.ReplaceAmrykany(ilosc.Replace(",", ".")), pid, 1, user_id, zmr.ReplaceAmrykany(kurs));
                        pb1.WykonajIIN(user, g, idurzadzenia, xf);
                    }

                    // The log entry is written from the arguments, not read back from the line, so
                    // it records the requested quantity even when no line was inserted.
                    string xf2 = string.Format(@"Insert into [usunieto_zawart] (
                    ddout_ID,poprawiano_id,id_poz                   
                    ,[zddout_ilosc]
                    ,prod_id
                    ,[ilosc_wds]
                    ) select top 1 
                    {0},{5},{1}
                    ,{2}
                    ,{3}
                    ,{4}
                    from produkty where prod_id={3}",
                    zmr.ReplaceAmrykany(zamid), id_poz, zmr.ReplaceAmrykany(ilosc.Replace(",", ".")), pid, 1, poprawiano_id);
                    pb1.WykonajIIN(user, g, idurzadzenia, xf2);

                    //brak odbiorcy nie ma potrzeby szukania id_poz bo doszło przed momentem
                    if (!odbiorca.Equals(""))
                    {
                        // The id_poz just assigned is used to find the new line, so no further
                        // lookup is needed.
                        string xf3 = string.Format(@"Insert into [dok_zam_komentarze] (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                            select top 1 
                            zam_id,prod_id,id_poz,0
                            ,'{0}'
                            from dok_zam_zawart as t where zam_id={1} and prod_id={2} and id_poz={3}", zmr.ReplaceAmrykany(odbiorca), zmr.ReplaceAmrykany(zamid), pid, id_poz);
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odb:" + xf3);
                        pb1.WykonajIIN(user, g, idurzadzenia, xf3);
                    }
                }

                // On success the client receives the method name followed by the order id.
                ret = "mk_Dodaj_zam_pozycje:" + zamid;
            }
            catch (Exception mk_Dodaj_zam_pozycje)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje:" + mk_Dodaj_zam_pozycje.ToString());
                // Unlike the query method, the full exception text is returned to the caller.
                ret = "mk_Dodaj_zam_pozycje-Błąd(2):" + mk_Dodaj_zam_pozycje.ToString();
            }

            return ret;
        }

        /// <summary>
        /// Parsing uses the invariant culture, so only a dot is accepted as the decimal separator,
        /// and null always counts as not a number.
        /// </summary>
        private static bool mk_czy_liczba(string s, NumberStyles style)
        {
            decimal d;
            return s != null && decimal.TryParse(s, style, CultureInfo.InvariantCulture, out d);
        }
    }
}
