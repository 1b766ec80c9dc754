/*
 * Serves list queries and two batch jobs to a mobile client as web methods of ws_ekierowca. Each
 * method first checks the caller with pb1.IsTokenOkIU. The list methods then build SQL text with
 * string.Format and return what pb1.SQL_SelectStr_pusta gives for a column list and the separators
 * "#" and "!@$!", or "Błąd" after logging an exception. The batch methods split a "#"-separated id
 * list from zmi.Get_kid_id_kier and call other methods of this class once per id. The lists cover
 * a customer's open documents, delivered and counted quantities per product, and flagged products
 * without ordered quantity.
 */
using System;
using System.Linq;
using System.Resources;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Services;
using System.Web.UI;
using System.Xml.Serialization;
using System.Web.Services.Protocols;
using System.Web.UI.WebControls;
namespace welrotix
{
    public partial class ws_ekierowca : System.Web.Services.WebService
    {
        /// <summary>
        /// Runs mk_Zamowienia_Lista_pozycje for every id of the list at most once per calendar day
        /// for each grupaPr, using a stored marker under the key "mk_pobierz_zam_all_blokada:" plus
        /// grupaPr; the result is all per-id answers joined with a fixed marker string.
        /// </summary>
        [WebMethod]
        public string mk_pobierz_zam_all(string user, string g, string idurzadzenia, string kier_skrot, string grupaPr, string dni, string tryb)
        {
            // A failed token check returns before the marker is read or written, so it does not
            // use up the day's run.
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_pobierz_zam_all") == false)
            {
                return "Błąd";
            }
            //1.WYBOR SZABLONOW W CELU ODCZYTU
            string ss1 = zmi.Get_kid_id_kier(user, g, idurzadzenia, pb1, kier_skrot, grupaPr, dni, "0", tryb, true);
            pb1.dologuIU(user, g, idurzadzenia, "mk_pobierz_zam_all:s:" + ss1);
            // StringSplitOptions.None keeps empty entries: an empty list yields one empty id, and
            // "5#7#" yields "5", "7" and "", each of which still reaches the loop below.
            string[] sids = ss1.Split(new string[] { "#" }, StringSplitOptions.None);
            pb1.dologuIU(user, g, idurzadzenia, "mk_pobierz_zam_all:s:ile:" + sids.Count().ToString());
            // The stored value is compared below with today's date as text, so only an exact match
            // blocks the run.
            string ddz = zms.SYS_Setup_zm_Progr_READ_DTA(user, g, idurzadzenia, "mk_pobierz_zam_all_blokada:" + grupaPr);
            pb1.dologuIU(user, g, idurzadzenia, "mk_pobierz_zam_all:s1:" + ddz.ToString());


            // Builds today's date as yyyy-MM-dd by hand, padding month and day below 10 with a
            // zero, so month 3 and day 15 give "-03-15".
            string datd = DateTime.Today.Year.ToString(); datd += "-";
            if (DateTime.Today.Month < 10) { datd += "0"; } datd += DateTime.Today.Month.ToString(); datd += "-";
            if (DateTime.Today.Day < 10) { datd += "0"; } datd += DateTime.Today.Day.ToString();

            pb1.dologuIU(user, g, idurzadzenia, "mk_pobierz_zam_all:n:" + datd);
            // Any stored value other than today's text, including an empty one or yesterday's
            // date, lets the run go on.
            if (ddz.Equals(datd))
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_pobierz_zam_all:Już się wykonwywało dziś");
                return "Już się wykonwywało dziś";
            }
            // The marker is saved before any id is processed, so a run that fails part way still
            // counts as done and a second call the same day gets the "already ran today" answer.
            zms.SYS_Setup_zm_Progr_SAVE_DTA_now(user, g, idurzadzenia, "mk_pobierz_zam_all_blokada:" + grupaPr);

            int x = 0;
            string tt = "";
            // Each answer is prefixed by the marker string rather than separated by it, so n ids
            // give a text that starts with the marker and holds n segments; the last two arguments
            // are passed as "" and "1".
            for (x = 0; x < sids.Count(); x++)
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_pobierz_zam_all:wykonuję:" + sids[x]);
                tt += "&&&**(*&&!" + mk_Zamowienia_Lista_pozycje(user, g, idurzadzenia, sids[x], grupaPr, dni, tryb, "", "1");
            }
            pb1.dologuIU(user, g, idurzadzenia, "mk_pobierz_zam_all:wykonuję:Skończyłem");
            // The concatenated answers go back to the caller; the per-id results are also visible
            // only through this text, since the loop does not inspect them.
            return tt;
        }


        /// <summary>
        /// Creates order lines from templates for every id of the list, but only for two fixed
        /// values of pb1.NIP; for any other value nothing is read or written and a fixed OK text is
        /// returned.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista_pozycje_przygotuj_all(string user, string g, string idurzadzenia, string kier_skrot, string grupaPr, string dni, string tryb)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_przygotuj_all") == false)
            {
                return "Błąd";
            }
            // Both comparisons are exact string matches on the stored NIP text, so any other
            // formatting of the same value takes the OK path.
            if ((pb1.NIP.Equals("0000000001") == true) || (pb1.NIP.Equals("0000000002") == true))
            {

                //1.WYBOR SZABLONOW W CELU ODCZYTU
                string ss1 = zmi.Get_kid_id_kier(user, g, idurzadzenia, pb1, kier_skrot, grupaPr, dni, "0", tryb, true);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_przygotuj_all:s:" + ss1);
                // As in mk_pobierz_zam_all, empty entries are kept, so an empty list still gives
                // one pass with an empty id.
                string[] sids = ss1.Split(new string[] { "#" }, StringSplitOptions.None);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_przygotuj_all:s:ile:" + sids.Count().ToString());
                string tyy1 = "";
                int x = 0;
                // The && short-circuits, so jest_Szablon is asked only for ids where jest_zam
                // returned an empty text; an id with an existing order, or without an "ok"
                // template answer, is skipped without logging.
                for (x = 0; x < sids.Count(); x++)
                {
                    //1.sprawdz czy już zamówienie takie istniej także nie będę zapisywał
                    //2. sprawdz czy ma uprawnienia do receptur, jeśli nie pomijam
                    if ((jest_zam(user, g, idurzadzenia, sids[x], grupaPr, "1", dni, "0").Equals("") == true) && (jest_Szablon(user, g, idurzadzenia, sids[x], grupaPr, "1", dni, "0").Equals("ok") == true))
                    {
                        String ss0 = mk_Dodaj_zam_pozycje_wg_szablonu(user, g, idurzadzenia, sids[x], grupaPr, dni);
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_przygotuj_all:odp:" + ss0);
                        // Only non-empty answers are kept, and each overwrites the previous one,
                        // so the method returns the last non-empty answer and the others appear
                        // only in the log.
                        if (ss0.Equals("") == false)
                        {
                            tyy1 = ss0;
                        }
                    }
                }
                // An empty text here means no id produced an answer, either because all were
                // skipped or every call returned empty.
                return tyy1;
            }
            // Reached only when the NIP gate above is not met.
            return "mk_Zamowienia_Lista_pozycje_przygotuj_all:OK";
        }


        /// <summary>
        /// Lists one customer's documents with amounts due, as the union of three blocks tagged SV,
        /// KS and PA, each with brutto as net plus VAT, zaplacono as the paid columns and dozaplaty
        /// as their difference.
        /// </summary>
        [WebMethod]
        public string mk_zadluzenie_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_zadluzenie_Lista_pozycje") == false)
                {
                    return "Błąd";
                }

                string SqlS = "";
                int ddni = 0;
                // The look-back window is fixed here at 365 days and runs from today minus 365 to
                // today, whatever dni holds.
                ddni = 365;
                // The group filter fragment built for dz.ID_GRPROD is pasted into each block
                // between the customer condition and the date condition.
                string war1 = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                // The customer is the first kontrahenci row whose konh_naz_skrot equals
                // sklep_skrot; when none matches, isnull turns the id into 0. For SV rows the paid
                // amount adds wart_kp and wart_dd, so brutto 120, wart_kp 50 and wart_dd 20 give
                // dozaplaty 50.
                SqlS = string.Format(@"SELECT 
                        'SV' as rodzaj
                        ,ddout_id as id
                        ,'SV:'+ddout_numer as numer
                        ,ddout_data_wyst as data
                        ,ddout_wart_n+ddout_wart_vat as brutto
                        ,wart_kp+wart_dd as zaplacono
                        ,ddout_wart_n+ddout_wart_vat -(wart_kp+wart_dd) as dozaplaty
                        from dok_fak as dz
                        where dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                        {4}
                        and {1}
                        ", zmr.ReplaceAmrykany(sklep_skrot)
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(-ddni), "Dz.ddout_data_wyst", DateTime.Today.AddDays(0))
                        , ""
                        , ""
                        , war1
                        );
                // Unless tryb is "całość" in any letter case, settled documents are dropped; the
                // condition is appended right after this block and before the next "union all", so
                // it filters only this block.
                if (tryb.ToLower().Equals("całość") == false)
                {
                    SqlS += string.Format(@"
                        and ddout_wart_n+ddout_wart_vat <>wart_kp+wart_dd 
                        ", ""
                        );
                }


                // KS rows count only wart_kp as paid, so their dozaplaty is brutto minus wart_kp.
                SqlS += string.Format(@" union all SELECT 
                        'KS' as rodzaj
                        ,ddout_id as id
                        ,'KS:'+ddout_numer as numer
                        ,ddout_data_wyst as data
                        ,ddout_wart_n+ddout_wart_vat as brutto
                        ,wart_kp as zaplacono
                        ,ddout_wart_n+ddout_wart_vat -(wart_kp) as dozaplaty
                        from dok_kfa as dz
                        where dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                        {4}
                        and {1}
                        ", zmr.ReplaceAmrykany(sklep_skrot)
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(-ddni), "Dz.ddout_data_wyst", DateTime.Today.AddDays(0))
                        , ""
                        , ""
                        , war1
                        );
                // Same open-amount filter for the KS block, comparing brutto with wart_kp alone.
                if (tryb.ToLower().Equals("całość") == false)
                {
                    SqlS += string.Format(@"
                        and ddout_wart_n+ddout_wart_vat <>wart_kp 
                        ", ""
                        );
                }

                // PA rows use the same amounts as KS but read dok_par.
                SqlS += string.Format(@" union all SELECT 
                        'PA' as rodzaj
                        ,ddout_id as id
                        ,'PA:'+ddout_numer as numer
                        ,ddout_data_wyst as data
                        ,ddout_wart_n+ddout_wart_vat as brutto
                        ,wart_kp as zaplacono
                        ,ddout_wart_n+ddout_wart_vat -(wart_kp) as dozaplaty
                        from dok_par as dz
                        where dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                        {4}
                        and {1}
                        ", zmr.ReplaceAmrykany(sklep_skrot)
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(-ddni), "Dz.ddout_data_wyst", DateTime.Today.AddDays(0))
                        , ""
                        , ""
                        , war1
                        );
                // Same open-amount filter for the PA block.
                if (tryb.ToLower().Equals("całość") == false)
                {
                    SqlS += string.Format(@"
                        and ddout_wart_n+ddout_wart_vat <>wart_kp
                        ", ""
                        );
                }
                // Placed after the last block, the ORDER BY applies to the whole union rather than
                // to the PA part only.
                SqlS += string.Format(@"
                        order by ddout_data_wyst", "");

                // Names the result columns read back; they must match the aliases used in all
                // three blocks.
                string[] tabw = new String[] { "rodzaj", "id", "numer", "data", "brutto", "zaplacono", "dozaplaty" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, SqlS, tabw, "#", "!@$!");
            }
            catch (Exception e)
            {
                // The full exception text goes only to the log; the client gets the bare "Błąd".
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:mk_zadluzenie_Lista_pozycje:" + e.ToString());
                return "Błąd";
            }
        }

        [WebMethod]
        public string mk_zadluzenie_zaplac(string user, string g, string idurzadzenia, string rodzaj, string id, string zaplacono)
        {
            return "Błąd";
        }

        /// <summary>
        /// For every product with prod_on and act_sale set, sums delivered quantity (dok_dd plus
        /// dok_rw lines) and accepted quantity (that sum minus zddout_ilosc_braki from dok_dz and
        /// dok_pw lines) for one customer on one day. Example: dd 10, rw 2, dz shortage 1, pw
        /// shortage 0 give ilosc 12 and przyjeto 11.
        /// </summary>
        [WebMethod]
        public string mk_dost_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_dost_Lista_pozycje") == false)
                {
                    return "Błąd";
                }

                string SqlS = "";
                int ddni = 0;
                // dni is an offset from today and both ends of the date range use it, so the query
                // covers a single day: "0" means today, "-1" yesterday.
                ddni = zmr.varlong(dni);
                // The group fragment targets p.ID_GRPROD, the outer product, even though it is
                // pasted inside the document subqueries.
                string war1 = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                SqlS = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select sum(dzz.zddout_ilosc) from dok_dd_zawart as dzz inner join dok_dd as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0)
                        +isnull((select sum(dzz.zddout_ilosc) from dok_rw_zawart as dzz inner join dok_rw as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) as ilosc
                        ,isnull((select sum(dzz.zddout_ilosc) from dok_dd_zawart as dzz inner join dok_dd as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0)
                        +isnull((select sum(dzz.zddout_ilosc) from dok_rw_zawart as dzz inner join dok_rw as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0)
                        -isnull((select sum(dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0)
                        -isnull((select sum(dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) as przyjeto
                        from produkty as p where 1=1
                            and prod_on <> 0 and act_sale <> 0"
                            , zmr.ReplaceAmrykany(sklep_skrot)
                            , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(ddni), "Dz.ddout_data_wyst", DateTime.Today.AddDays(ddni))
                            , ""
                            , ""
                            , war1
                            );
                // Unless tryb is "całość", only products with a non-zero delivered sum or a
                // non-zero shortage sum are kept; the subqueries are repeated because WHERE cannot
                // refer to the aliases of the SELECT list.
                if (tryb.ToLower().Equals("całość") == false)
                {
                    SqlS += string.Format(@"
                        and ((
                        isnull((select sum(dzz.zddout_ilosc) from dok_dd_zawart as dzz inner join dok_dd as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0)
                        +isnull((select sum(dzz.zddout_ilosc) from dok_rw_zawart as dzz inner join dok_rw as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) <>0
                        ) or (
                         isnull((select sum(dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id = dz.ddout_id
                                        where dzz.prod_id = p.prod_id
                                        and dz.konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                                        and {1}
                                        {4}
                         ),0)
                         +isnull((select sum(dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id = dz.ddout_id
                                    where dzz.prod_id = p.prod_id
                                        and dz.konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                                        and {1}
                                        {4}
                         ),0) <>0
                        ))"
                            , zmr.ReplaceAmrykany(sklep_skrot)
                            , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(ddni), "Dz.ddout_data_wyst", DateTime.Today.AddDays(ddni))
                            , ""
                            , ""
                            , war1
                            );
                }
                // The group fragment is also applied at the outer product level, with any "dz."
                // prefix rewritten to "p.".
                SqlS += war1.Replace("dz.", "p.");
                SqlS += string.Format(@"
                        order by p.prod_nazwa_id", "");

                // The column names must match the aliases or column names of the SELECT list
                // above.
                string[] tabw = new String[] { "prod_id", "prod_naz_skrot", "ilosc", "prod_nazwa_id", "przyjeto" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, SqlS, tabw, "#", "!@$!");
            }
            catch (Exception e)
            {
                // Exceptions are logged in full and reported to the client only as "Błąd".
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:mk_dost_Lista_pozycje:" + e.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Lists stocktake counts per product for one store and one day: the sum of
        /// Ilosc_stanfaktyczny over dok_rei lines whose id_sklepu is the store's konh_id, for
        /// products with prod_on and ACT_mobile_sklep set.
        /// </summary>
        [WebMethod]
        public string mk_inw_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_inw_Lista_pozycje") == false)
                {
                    return "Błąd";
                }

                string SqlS = "";
                int ddni = 0;
                // Offset from today used for both ends of the date range, so one day is read.
                ddni = zmr.varlong(dni);
                string war1 = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                // The count is cast to text and ".000000" is removed, so a sum of 5 reads "5"
                // while 2.5 stays "2.500000"; a product with no lines reads "0".
                SqlS = string.Format(@"SELECT 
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
                        from produkty as p where 1=1
                            and prod_on <> 0 and ACT_mobile_sklep <> 0"
                        , zmr.ReplaceAmrykany(sklep_skrot)
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(ddni), "Dz.ddout_data_wyst", DateTime.Today.AddDays(ddni))
                        , ""
                        , ""
                        , war1
                        );
                // Unless tryb is "całość", products whose counted sum is zero or absent are left
                // out.
                if (tryb.ToLower().Equals("całość") == false)
                {
                    SqlS += string.Format(@"
                        and 
                        isnull((select sum(dzz.Ilosc_stanfaktyczny) from dok_rei_zawart as dzz inner join dok_rei as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) <>0
                        "
                            , zmr.ReplaceAmrykany(sklep_skrot)
                            , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(ddni), "Dz.ddout_data_wyst", DateTime.Today.AddDays(ddni))
                            , ""
                            , ""
                            , war1
                            );
                }
                // The group fragment is applied at the outer product level as well, with "dz."
                // rewritten to "p.".
                SqlS += war1.Replace("dz.", "p.");
                SqlS += string.Format(@"
                        order by p.prod_numer_id", "");

                // The column names must match the SELECT list above.
                string[] tabw = new String[] { "prod_id", "prod_naz_skrot", "ilosc", "prod_nazwa_id" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, SqlS, tabw, "#", "!@$!");
            }
            catch (Exception e)
            {
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:mk_inw_Lista_pozycje:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Same stocktake list as mk_inw_Lista_pozycje, except that products are chosen by act_sale
        /// instead of ACT_mobile_sklep.
        /// </summary>
        [WebMethod]
        public string mk_inw_Lista_pozycje2(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_inw_Lista_pozycje2") == false)
                {
                    return "Błąd";
                }

                string SqlS = "";
                int ddni = 0;
                // Offset from today applied to both ends of the range, giving a single day.
                ddni = zmr.varlong(dni);
                string war1 = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                SqlS = string.Format(@"SELECT 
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
                        from produkty as p where 1=1
                            and prod_on <> 0 and act_sale <> 0"
                        , zmr.ReplaceAmrykany(sklep_skrot)
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(ddni), "Dz.ddout_data_wyst", DateTime.Today.AddDays(ddni))
                        , ""
                        , ""
                        , war1
                        );
                // Without "całość", rows with a zero or missing counted sum are dropped.
                if (tryb.ToLower().Equals("całość") == false)
                {
                    SqlS += string.Format(@"
                        and 
                        isnull((select sum(dzz.Ilosc_stanfaktyczny) from dok_rei_zawart as dzz inner join dok_rei as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) <>0
                        "
                            , zmr.ReplaceAmrykany(sklep_skrot)
                            , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(ddni), "Dz.ddout_data_wyst", DateTime.Today.AddDays(ddni))
                            , ""
                            , ""
                            , war1
                            );
                }
                // Outer-level group filter, as in the other product lists.
                SqlS += war1.Replace("dz.", "p.");
                SqlS += string.Format(@"
                        order by p.prod_numer_id", "");

                string[] tabw = new String[] { "prod_id", "prod_naz_skrot", "ilosc", "prod_nazwa_id" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, SqlS, tabw, "#", "!@$!");
            }
            catch (Exception e)
            {
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:mk_inw_Lista_pozycje2:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns the prod_nazwa_id of active products flagged Czymusibycwprowadzone whose ordered
        /// ilosc1 for the store on the given date sums to zero and for which the expression from
        /// zmi.CzyProdukujemyStrSW evaluates to 0.
        /// </summary>
        [WebMethod]
        public string mk_czy_sa_musibycwprowadzone(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dzienYYYYMMDD)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_czy_sa_musibycwprowadzone") == false)
                {
                    return "Błąd";
                }

                string SqlS = "";
                pb1.dologuIU(user, g, idurzadzenia, "mk_czy_sa_musibycwprowadzone:dzienYYYYMMDD:" + dzienYYYYMMDD);

                // Only the exact yyyy-MM-dd form parses; any other text throws, which the catch
                // below turns into "Błąd".
                DateTime dg = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                string war1 = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                string userID1 = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));

                // Order lines that have a dok_zam_komentarze row with a non-empty OdbiorcaStr1 for
                // the same order, product, position and wyjazd are left out of the sum.
                SqlS = string.Format(@"SELECT 
                    p.prod_nazwa_id
                    from produkty as p where 1=1
                        and prod_on <> 0 and Czymusibycwprowadzone <> 0
                        and (select sum(dzz.ilosc1) from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                    and {1}
                                    {4}
									and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                        ) =0
                     and {11}=0"
                        , zmr.ReplaceAmrykany(sklep_skrot)
                        , zmr.Dat(user, g, idurzadzenia, dg.Date, "Dz.DATA", dg.Date)
                        , zmi.Conver_Szablony(user, g, idurzadzenia, dg.Date, "0")
                        , zmr.Dat(user, g, idurzadzenia, dg.Date, "Dz.DATA", dg.Date)
                        , war1
                        , zmr.Dat(user, g, idurzadzenia, dg.Date, "Dz.ddout_data_wyst", dg.Date)
                        , zmr.Dat(user, g, idurzadzenia, dg.Date, "usunieto.DATA_DOKUMENTU", dg.Date)
                        , userID1
                        , user, idurzadzenia, zmr.Dat(user, g, idurzadzenia, dg.Date, "Dz.ddout_data_wyst", dg.Date)
                        , zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, dg.Date, "p")
                        );
                // Outer-level group filter on the product, as in the lists above.
                SqlS += war1.Replace("dz.", "p.");
                SqlS += string.Format(@"
                        order by p.prod_numer_id", "");

                // Only the product name column is returned.
                string[] tabw = new String[] { "prod_nazwa_id" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, SqlS, tabw, "#", "!@$!");
            }
            catch (Exception e)
            {
                // Parsing and query errors both end here as a logged exception and the bare
                // "Błąd".
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:mk_czy_sa_musibycwprowadzone:" + e.ToString());
                return "Błąd";
            }
        }
    }
}
