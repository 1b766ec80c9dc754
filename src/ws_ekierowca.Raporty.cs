/*
 * Serves report and order web methods. Each one checks the caller's token with pb1.IsTokenOkIU,
 * logs with pb1, builds SQL text with string.Format and hands it to pb1 to run, returning its
 * result or an error string. ListaGrup_AZSiZ and ListaGrup_ZEST_BOSW return the values that AZSiZ
 * and ZEST_BOSW compare their grupa argument against; an empty grupa means no group filter. Date
 * strings are parsed by zmr, then zmr.Dat turns them into a condition fragment that is placed in
 * every subquery. mk_Dodaj_zam_dta either returns the id of a matching existing order or inserts a
 * new order and its driver row, then returns the new id.
 */
using System;

using System.Linq;
using System.Web;
using System.Web.Services;

namespace welrotix
{
    public partial class ws_ekierowca : System.Web.Services.WebService
    {
        /// <summary>
        /// Lists the distinct grupa7 values of active products that have a nonzero movement total
        /// for the given shop and date range. The rows come back through
        /// pb1.SQL_Select_ciag_PZ_pusta. Both the token failure and the exception path return
        /// strings starting with "ListaGrup-Błąd:", so callers can test that prefix.
        /// </summary>
        [WebMethod]
        public string ListaGrup_AZSiZ(string user, string g
            , string idurzadzenia
            , string sklep_skrot
            , string oddnia
            , string dodnia
            )
        { 
            // A failed token check returns only the bare prefix, with no exception text after it.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrup_AZSiZ")) { return "ListaGrup-Błąd:"; }

            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup");



            // The raw and parsed forms of each date are written to the error log side by side, so
            // the log shows how the input string was read. These steps sit outside the try below,
            // so an exception while parsing leaves the web method instead of coming back as a
            // "ListaGrup-Błąd:" string.
            pb1.dologuBłądIU(user, g, idurzadzenia, "eOdbiorczy_ListaGrup_AZSiZ:oddnia:" + oddnia);
            DateTime oddnia2 = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
            pb1.dologuBłądIU(user, g, idurzadzenia, "eOdbiorczy_ListaGrup_AZSiZ:ODdnia:" + oddnia2.ToString());
            pb1.dologuBłądIU(user, g, idurzadzenia, "eOdbiorczy_ListaGrup_AZSiZ:dodnia:" + dodnia);
            DateTime dodnia2 = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
            pb1.dologuBłądIU(user, g, idurzadzenia, "eOdbiorczy_ListaGrup_AZSiZ:DOdnia:" + dodnia2.ToString());

            string dt = "";
            // Keeps a product when dd quantity minus dz shortages minus pw shortages plus rw
            // quantity is not 0. Each subquery is limited to the shop whose konh_naz_skrot matches
            // {0} and to the zmr.Dat condition at {2}, and is rounded to 3 places. isnull turns a
            // subquery with no rows into 0. Example: dd 10, dz shortages 1, pw none, rw 2 gives
            // 11, so the product's grupa7 is listed.
            dt =
            string.Format(@"
            Select 
                p.grupa7
                from produkty as p 
                where p.prod_on<>0 and p.act_sale<>0
                and isnull((select round(sum(dzz.zddout_ilosc), 3)
                            from[dok_dd] as dz inner join[dok_dd_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                            inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                            where k.[konh_naz_skrot] = '{0}'
                                and dzz.prod_id = p.prod_id
                                and dz.konh_id = k.konh_id
                                and {2}),0)  
                -isnull((select round(sum(dzz.zddout_ilosc_braki), 3)
                            from[dok_dz] as dz inner join[dok_dz_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                            inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                where k.[konh_naz_skrot] = '{0}'
                                and dzz.prod_id = p.prod_id
                                and dz.konh_id = k.konh_id
                                and {2}),0) 
                -isnull((select round(sum(dzz.zddout_ilosc_braki), 3)
                            from[dok_pw] as dz inner join[dok_pw_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                            inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                where k.[konh_naz_skrot] = '{0}'
                                and dzz.prod_id = p.prod_id
                                and dz.konh_id = k.konh_id
                                and {2}),0) 
                +isnull((select round(sum(dzz.zddout_ilosc), 3)
                            from[dok_rw] as dz inner join[dok_rw_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                            inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                where k.[konh_naz_skrot] = '{0}'
                                and dzz.prod_id = p.prod_id
                                and dz.konh_id = k.konh_id
                                and {2}),0) 
                    <> 0", zmr.ReplaceAmrykany(sklep_skrot)
                    , ""
                    , zmr.Dat(user, g, idurzadzenia, oddnia2, "Dz.ddout_data_wyst", dodnia2));
            // The where clause ends with "<> 0" and this clause follows it, so each grupa7 appears
            // once however many products share it.
            dt += string.Format(@" group by grupa7");
            // Only the query call is guarded, and its exception text is both logged and returned
            // to the caller.
            try
            {
                // The header entry must match the selected column alias, here grupa7, so that the
                // value is picked up.
                string[] naglowek = new string[] { "grupa7"};
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, dt, naglowek);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "ListaGrup-Błąd:" + ex.ToString());
                return "ListaGrup-Błąd:" + ex.ToString();
            }
        }


        /// <summary>
        /// Returns one row per active product for the shop and date range, with columns nazwa, wyd,
        /// zwr, pc and prod_id. The optional grupa narrows the list to one grupa7 value. Any
        /// failure, including a rejected token, comes back as the plain string "Błąd".
        /// </summary>
        [WebMethod]
        public string AZSiZ(string user, string g
            , string idurzadzenia
            , string sklep_skrot
            , string grupa
            , string oddnia
            , string dodnia
            )
        {
            try
            {
                // The token check is inside the outer try, so an exception thrown by the check is
                // also logged and turned into "Błąd".
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "AZSiZ")) { return "Błąd"; }

                pb1.dologuBłądIU(user, g, idurzadzenia, "AZSiZ:oddnia:" + oddnia);
                // Same date handling as ListaGrup_AZSiZ, but here a parse exception is caught by
                // the outer try.
                DateTime oddnia2 = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
                pb1.dologuBłądIU(user, g, idurzadzenia, "AZSiZ:ODdnia:" + oddnia2.ToString());
                pb1.dologuBłądIU(user, g, idurzadzenia, "AZSiZ:dodnia:" + dodnia);
                DateTime dodnia2 = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
                pb1.dologuBłądIU(user, g, idurzadzenia, "AZSiZ:DOdnia:" + dodnia2.ToString());

                // wyd is dd quantity minus dz and pw shortages plus rw quantity. zwr is the sum of
                // (quantity minus shortages) over dz and pw. pc is 100*zwr divided by the same
                // expression as wyd, or 0 when that expression is 0, which avoids a division by
                // zero. Rows are kept when dd + rw + zwr is not 0. Example: dd 10, rw 2, dz
                // quantity 3 with 1 short, no pw gives wyd 11, zwr 2 and pc about 18.18. Every
                // subquery is rounded to 3 places before it is combined.
                string dt =
                    string.Format(@"Select 
                        prod_id
                        ,prod_nazwa_id as nazwa
                        ,isnull((select round(sum(dzz.zddout_ilosc),3) 
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3) 
                                    from  [dok_dz] as dz inner join [dok_dz_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3) 
                                    from  [dok_pw] as dz inner join [dok_pw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  
                        +isnull((select round(sum(dzz.zddout_ilosc),3) 
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}) ,0) as wyd
                        ,isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki),3) 
                                    from  [dok_dz] as dz inner join [dok_dz_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  
                        +isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki),3) 
                                    from  [dok_pw] as dz inner join [dok_pw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) as zwr

                        ,
                        (case when
                        isnull((select round(sum(dzz.zddout_ilosc),3)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  
                        +isnull((select round(sum(dzz.zddout_ilosc),3)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) 
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3)
                                    from  [dok_dz] as dz inner join [dok_dz_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) 
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3)
                                    from  [dok_pw] as dz inner join [dok_pw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) 
                            <>0
                        then 
                        100.0*(isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki),3) 
                                    from  [dok_dz] as dz inner join [dok_dz_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  
                        +isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki),3) 
                                    from  [dok_pw] as dz inner join [dok_pw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) 
                        )
                        /(isnull((select round(sum(dzz.zddout_ilosc),3) 
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  
                        +isnull((select round(sum(dzz.zddout_ilosc),3) 
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3) 
                                    from  [dok_dz] as dz inner join [dok_dz_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3) 
                                    from  [dok_pw] as dz inner join [dok_pw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)
                            ) 
                        else
                         0 
                        end) as pc
                        from Produkty as P 
                        where p.prod_on<>0 and p.act_sale<>0
                        and isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from[dok_dd] as dz inner join[dok_dd_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                    where k.[konh_naz_skrot] = '{0}'
                                      and dzz.prod_id = p.prod_id
                                      and dz.konh_id = k.konh_id
                                      and {2}),0)  
                        +isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from[dok_rw] as dz inner join[dok_rw_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                      where k.[konh_naz_skrot] = '{0}'
                                      and dzz.prod_id = p.prod_id
                                      and dz.konh_id = k.konh_id
                                      and {2}),0) 
                        +isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki), 3)
                                    from[dok_dz] as dz inner join[dok_dz_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                      where k.[konh_naz_skrot] = '{0}'
                                      and dzz.prod_id = p.prod_id
                                      and dz.konh_id = k.konh_id
                                      and {2}),0) 
                        +isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki), 3)
                                    from[dok_pw] as dz inner join[dok_pw_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                      where k.[konh_naz_skrot] = '{0}'
                                      and dzz.prod_id = p.prod_id
                                      and dz.konh_id = k.konh_id
                                      and {2}),0) 
                            <> 0", zmr.ReplaceAmrykany(sklep_skrot)
                        , ""
                        , zmr.Dat(user, g, idurzadzenia, oddnia2, "Dz.ddout_data_wyst", dodnia2));
                // The grupa condition is appended straight after the closing "<> 0" of the where
                // clause, so it is joined to it with and. An empty string skips the filter. A null
                // grupa would throw here, and the outer catch would return "Błąd".
                if (!grupa.Equals(""))
                {
                    dt += string.Format(@" and grupa7='{0}'", zmr.ReplaceAmrykany(grupa));
                }
                // Sorts by the nazwa alias, which holds prod_nazwa_id.
                dt += string.Format(@" order by nazwa");
                // The header order, with nazwa first and prod_id last, sets the order of fields in
                // the output string. It differs from the SELECT column order, so both must change
                // together.
                string[] naglowek = new string[] { "nazwa"
                    , "wyd"
                    , "zwr"
                    , "pc"
                    , "prod_id"};
                try
                {
                    // The two trailing strings "#" and "!@$!" are passed to
                    // pb1.SQL_SelectStr_pusta as they stand; clients that split the result depend
                    // on them.
                    return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, dt, naglowek, "#", "!@$!"); 
                }
                catch
                {
                    // A query failure is returned as "Błąd" without being logged here.
                    return "Błąd";
                }
            }
            catch (Exception ex)
            {
                // Logs the full exception for any failure from the token check onward; the caller
                // only sees "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:AZSiZ" + ex.ToString());
                return "Błąd";
            } 
        }


        /// <summary>
        /// Zestawienie BOSW
        /// </summary>
        [WebMethod]
        public string ListaGrup_ZEST_BOSW(string user, string g
            , string idurzadzenia
            , string sklep_skrot
            , string oddnia
            , string dodnia
            )
        {
            // Lists the distinct przedstawiciel values of active customers, aliased to grupa7 so
            // the output has the same shape as ListaGrup_AZSiZ. A failed token check returns the
            // bare "ListaGrup_BOSW-Błąd:" prefix.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrup_ZEST_BOSW")) { return "ListaGrup_BOSW-Błąd:"; }

            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW");



            pb1.dologuBłądIU(user, g, idurzadzenia, "ListaGrup_BOSW:oddnia:" + oddnia);
            // Date parsing runs outside the try, so a malformed date throws out of the web method
            // rather than returning the error prefix.
            DateTime oddnia2 = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
            pb1.dologuBłądIU(user, g, idurzadzenia, "ListaGrup_BOSW:ODdnia:" + oddnia2.ToString());
            pb1.dologuBłądIU(user, g, idurzadzenia, "ListaGrup_BOSW:dodnia:" + dodnia);
            DateTime dodnia2 = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
            pb1.dologuBłądIU(user, g, idurzadzenia, "ListaGrup_BOSW:DOdnia:" + dodnia2.ToString());

            string dt = "";
            // The query takes no format arguments, so any braces added to this text would make
            // string.Format throw.
            dt =
            string.Format(@"
            Select 
                p.przedstawiciel as grupa7
                from kontrahenci as p 
                where p.konh_activ<>0");
            // Grouping gives one row per przedstawiciel, including an empty or null one if active
            // customers carry it.
            dt += string.Format(@" group by p.przedstawiciel");
            try
            {
                // Exceptions from the query are logged and returned with the
                // "ListaGrup_BOSW-Błąd:" prefix followed by the exception text.
                string[] naglowek = new string[] { "grupa7" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, dt, naglowek);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "ListaGrup_BOSW-Błąd:" + ex.ToString());
                return "ListaGrup_BOSW-Błąd:" + ex.ToString();
            }
        }


        /// <summary>
        /// Returns one row per active customer whose KARTOTEKAKH is 'KS', with columns nazwa,
        /// sprzedaz, iloscpar, koszyk and konh_id for the date range. The optional grupa limits the
        /// rows to customers whose przedstawiciel equals it. Any failure returns "Błąd".
        /// </summary>
        [WebMethod]
        public string ZEST_BOSW(string user, string g
            , string idurzadzenia
            , string sklep_skrot
            , string grupa
            , string oddnia
            , string dodnia
            )
        {
            try
            {
                // A rejected token returns "Błąd", the same string as a query or parse failure.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ZEST_BOSW")) { return "Błąd"; }

                pb1.dologuBłądIU(user, g, idurzadzenia, "ZEST_BOSW:oddnia:" + oddnia);
                DateTime oddnia2 = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
                pb1.dologuBłądIU(user, g, idurzadzenia, "ZEST_BOSW:ODdnia:" + oddnia2.ToString());
                pb1.dologuBłądIU(user, g, idurzadzenia, "ZEST_BOSW:dodnia:" + dodnia);
                DateTime dodnia2 = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
                pb1.dologuBłądIU(user, g, idurzadzenia, "ZEST_BOSW:DOdnia:" + dodnia2.ToString());

                // sprzedaz sums net plus VAT of dok_par headers, rounded to 2 places. iloscpar
                // counts non-null zdata_operacji over the joined dok_par_zawart rows. koszyk
                // divides the same sum by that count. nullif turns a count of 0 into null and
                // isnull then uses 1, so with no lines koszyk equals sprzedaz. Example: sprzedaz
                // 500 over 4 lines gives 125; sprzedaz 500 with 0 lines gives 500. The date
                // condition from zmr.Dat is placed at {2}.
                string dt =
                    string.Format(@"Select 
                        konh_id
                        ,konh_naz_skrot as nazwa
                        ,isnull((select round(sum(ddout_wart_n+ddout_wart_vat),2) 
                                    from  [dok_par] as dz 
                                    where 
                                    dz.konh_id=k.konh_id
                                    and {2}),0)  as sprzedaz
                        ,isnull((select count(zdata_operacji) 
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id 
                                    where 
                                    dz.konh_id=k.konh_id
                                    and {2}),1)  
                         as iloscpar
                        ,isnull((select round(sum(ddout_wart_n+ddout_wart_vat),2) 
                                    from  [dok_par] as dz 
                                    where 
                                    dz.konh_id=k.konh_id
                                    and {2}),0)  / 
                            isnull((select nullif(count(zdata_operacji),0) 
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id 
                                    where 
                                    dz.konh_id=k.konh_id
                                    and {2}),1)  
                         as koszyk

                        from kontrahenci as k where KARTOTEKAKH='KS' and konh_activ<>0 ", ""
                        , ""
                        , zmr.Dat(user, g, idurzadzenia, oddnia2, "Dz.ddout_data_wyst", dodnia2));
                // The przedstawiciel condition extends the customer where clause;
                // ListaGrup_ZEST_BOSW supplies the values it is compared against.
                if (!grupa.Equals(""))
                {
                    dt += string.Format(@" and przedstawiciel='{0}'", zmr.ReplaceAmrykany(grupa));
                }
                dt += string.Format(@" order by nazwa");
                // As in AZSiZ, the header order sets the output field order, and konh_id comes
                // last even though it is selected first.
                string[] naglowek = new string[] { "nazwa"
                    , "sprzedaz"
                    , "iloscpar"
                    , "koszyk"
                    , "konh_id"};
                try
                {
                    // Uses the same "#" and "!@$!" strings as AZSiZ, so both reports are split the
                    // same way on the client.
                    return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, dt, naglowek, "#", "!@$!");
                }
                catch
                {
                    return "Błąd";
                }
            }
            catch (Exception ex)
            {
                // Logs the exception and hides its details from the caller behind "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:ZEST_BOSW" + ex.ToString());
                return "Błąd";
            }
        }



        #region zamówienia 

        #region Zamówienie, zapisanie

        /// <summary>
        /// Returns an order id for shop, production group, day, holiday flag and recipient. It
        /// first looks for a matching dok_zam row and returns its id, so repeating the call with
        /// the same arguments does not add a second order. Otherwise it inserts a dok_zam row and a
        /// dok_zam_kierowcy row and returns the new zam_id. On failure it returns "Błąd", or the
        /// failing result text of the driver insert.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_dta(string user, string g
            , string idurzadzenia
            , string Sklep_skr
            , string GrupaProd
            , string Status
            , string dzienYYYYMMDD
            , string czyswiateczne
            , string odbiorca
            , string ZRODLO_IMPORTU
            )
        {
            // Starts empty and is filled from kontrahenci_kierowcy below. If it is still empty
            // when the driver row is written, it becomes "0".
            string kier_id1 = "";

            // The token check runs before the try, so an exception from it is not caught by this
            // method.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta")) { return "Błąd"; }

            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta");

                pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:oddnia:" + dzienYYYYMMDD);
                // The day arrives as a YYYYMMDD string. The parsed value is used both for the
                // lookup condition and, formatted as "yyyy-MM-dd HH:mm:ss", for the inserted data
                // column.
                DateTime oddnia2 = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
                pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:ODdnia:" + oddnia2.ToString());


                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:" + Sklep_skr);

                // z0 is the production-group fragment built from the "dz.ID_GRPROD" column name
                // and the group. It is placed with no joining keyword into the order lookup, the
                // driver lookup and the id lookup, so it must carry its own leading connector or
                // be empty.
                string z0 = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
                string z1 = "";

                // Looks for an existing order of this shop whose data matches the zmr.Dat
                // condition for the single day (same value for both bounds), with the same group
                // fragment, holiday flag and recipient. The customer id comes from konh_naz_skrot,
                // and 0 is used when no customer matches.
                z1 =
                string.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne='{3}'
                        and odbiorcastr='{4}'"
                    , zmr.ReplaceAmrykany(Sklep_skr)
                    , z0
                    , zmr.Dat(user, g, idurzadzenia, oddnia2, "Dz.data", oddnia2)
                    , zmr.ReplaceAmrykany(czyswiateczne)
                    , zmr.ReplaceAmrykany(odbiorca));
                // Only when the program setting "psp2000!" reads "1" does the import source also
                // have to match. With the setting off, an order from another source for the same
                // day is reused.
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp2000!").Equals("1"))
                {
                    z1 += " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(ZRODLO_IMPORTU) + "'";
                }

                string[] naglowek = new string[] { "zam_id" };
                // d holds the zam_id column of the first row found, if any.
                string[] d = pb1.SQL_Select(user, g, idurzadzenia, z1, naglowek);
                string z2 = "";

                // If the query returned no rows, d[0] throws; the catch below logs it and the
                // method goes on to insert a new order. A non-empty id is returned at once.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + d[0]);
                    if (!d[0].Equals(""))
                    {
                        return d[0];
                    }
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
                }
                // kier_id1 is still empty at this point, so this driver lookup runs before every
                // insert.
                if (kier_id1.Equals(""))
                {
                    // Takes the first kier_id1 of this customer's driver rows whose SZABLON is
                    // empty and wyjazd is 0, narrowed by the same group fragment z0.
                    string SQ2_ = string.Format(@"SELECT top 1 kier_id1 
                                    FROM kontrahenci_kierowcy as dz  
                                    where dz.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                    and dz.SZABLON=''
                                    and dz.wyjazd=0
                                    {1}
                                    "
                   , zmr.ReplaceAmrykany(Sklep_skr)
                   , z0);
                    string[] naglowekm2 = new string[] { "kier_id1" };
                    string[] k = pb1.SQL_Select(user, g, idurzadzenia, SQ2_, naglowekm2);
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + kier_id1);
                        // If no driver row was found, the index throws, the error is logged, and
                        // kier_id1 stays empty.
                        kier_id1 = k[0];
                    }
                    catch (Exception ex)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
                    }
                }


                // STATUS_ID is written as 1 and the group id is looked up by Grupa_w_Zam, or 0 if
                // none matches. tryb is 3 when the shop's customer row has DOKRODZ_ID 4, otherwise
                // 1. ZRODLO_IMPORTU gets its quotes here in C#, because placeholder {5} has none
                // in the template.
                z2 = string.Format(@"
                                Insert into [dok_zam]
                                (data,KONH_ID,STATUS_ID,[ID_GRPROD],czyswiateczne,ZRODLO_IMPORTU,tryb,odbiorcastr) 
                                Values(
                                '{2}'
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{3}'),0)
                                ,'{4}'
                                ,{5}
                                ,isnull((select top 1 3 FROM kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot= '{0}' and DOKRODZ_ID=4),1)
                                ,'{6}'
                                )"
                        , zmr.ReplaceAmrykany(Sklep_skr)
                        , zmr.ReplaceAmrykany(Status)
                        , oddnia2.ToString("yyyy-MM-dd HH:mm:ss")
                        , zmr.ReplaceAmrykany(GrupaProd)
                        , zmr.ReplaceAmrykany(czyswiateczne)
                        , "'" + zmr.ReplaceAmrykany(ZRODLO_IMPORTU) + "'"
                        , zmr.ReplaceAmrykany(odbiorca));
                // Any result from WykonajIIN_pusta other than "wykonano" is reported as "Błąd",
                // and no driver row is written.
                if (pb1.WykonajIIN_pusta(user, g, idurzadzenia, z2).Equals("wykonano"))
                {
                    // Finds the inserted order again by import source, customer and group
                    // fragment, taking the highest ZAM_ID. The newest matching row stands for the
                    // one just inserted.
                    string z3 = string.Format(@"SELECT top 1 ZAM_ID FROM DOK_ZAM as dz where ZRODLO_IMPORTU='{0}' and dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{1}'),0)", zmr.ReplaceAmrykany(ZRODLO_IMPORTU), zmr.ReplaceAmrykany(Sklep_skr));
                    z3 += z0;
                    // "order by" has no leading space, so it is joined directly to the end of the
                    // z0 fragment or to the closing parenthesis.
                    z3 += string.Format(@"order by ZAM_ID desc");

                    string[] naglowek2 = new string[] { "ZAM_ID" };
                    string[] e = pb1.SQL_Select(user, g, idurzadzenia, z3, naglowek2);
                    try
                    {
                        String numb1 = e[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:" + numb1);
                        // An empty id means the new row was not found, and the method returns
                        // "Błąd" even though the insert reported success.
                        if (numb1.Equals("")) { return "Błąd"; }
                        else
                        {
                            // Without a driver, 0 is written into all eight driver columns so that
                            // the numeric insert stays valid.
                            if (kier_id1.Equals("")) { kier_id1 = "0"; }
                            // Creates the single driver row for the new order with wyjazd 0 and
                            // copies the same kier_id1 into kier_id1 through kier_id8. Both values
                            // are written without quotes, as numbers.
                            string x2 = string.Format(@"
                                        Insert into [dok_zam_kierowcy](zam_id,wyjazd,kier_id1,kier_id2,kier_id3,kier_id4,kier_id5,kier_id6,kier_id7,kier_id8) 
                                        Values(
                                        {0}
                                        ,0
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        )"
                                    , numb1
                                    , zmr.ReplaceAmrykany(kier_id1));
                            String wynik2 = pb1.WykonajIIN_pusta(user, g, idurzadzenia, x2);
                            // On failure the raw result of WykonajIIN_pusta is returned instead of
                            // "Błąd". The dok_zam row inserted above stays in place.
                            if (wynik2.Equals("wykonano") == false) return wynik2;
                            return numb1;
                        }
                    }
                    catch (Exception ex)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
                        // Reached when e has no rows or the driver insert throws; the error is
                        // logged and the caller gets "Błąd".
                        return "Błąd";
                    }
                }
                else { return "Błąd"; }
            }
            catch (Exception ex)
            {
                // Catches failures from date parsing onward, including the order lookup and the
                // inserts, logs them and returns "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_dta:" + ex.ToString());
                return "Błąd";
            }
        }

        #endregion

        #region Zamówienie, czy jest limit

        [WebMethod]
        public string mk_czy_moge_wpr_zam(string user, string g
            , string idurzadzenia
            , string sklep_skrot
            , string grupaPr
            , string dzienYYYYMMDD)
        {
            try
            {
                return "ok";
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_czy_moge_wpr_zam:" + ex.ToString());
                return "Błąd:" + ex.ToString();
            }
        }

        [WebMethod]
        public string mk_czy_moge_wpr_zwr(string user, string g
            , string idurzadzenia
            , string sklep_skrot
            , string grupaPr
            , string dzienYYYYMMDD)
        {
            return "ok";
        }
        #endregion


        #endregion
    }
}
