/*
 * Answers requests from a client device with delimited text built from SQL queries: survey
 * questions with today's answers, product group lists, per-product issue and return figures,
 * per-customer sales summaries, and a daily RUD header with its amount rows. Each web method first
 * passes user, g and idurzadzenia to pb1.IsTokenOkIU and returns an error string if that check
 * fails. It then builds SQL text, runs it through pb1 and returns pb1's result or an error text.
 * The group-list methods produce values that the matching report takes as grupa (ListaGrup_AZSiZ
 * feeds AZSiZ, ListaGrup_ZEST_BOSW feeds ZEST_BOSW), and an empty grupa means no filter. For RUD,
 * mk_Dodaj_RUD finds or creates today's header and returns its id, mk_Dodaj_RUD_pozycje writes one
 * amount under that id, and mk_RUD_lista shows every active item with its amount.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Services;
using welrotix;

namespace welrotix
{
    public partial class ws_esklep : System.Web.Services.WebService
    {
        /// <summary>
        /// Accepts only non-empty strings of ASCII letters, digits and underscores. AZSiZ and
        /// ListaGrup_AZSiZ require this of TablDST and TablZWR before placing them in brackets and
        /// deriving the "_zawart" table names from them. For example "dok_dst" passes, while "dok
        /// dst", "dok-dst", "" and null are rejected; IsNullOrEmpty returns before Regex ever sees
        /// a null.
        /// </summary>
        static bool IsSafeIdentifier(string name)
        {
            return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, "^[A-Za-z0-9_]+$");
        }
        /// <summary>
        /// True only for a non-null string that decimal.TryParse accepts under NumberStyles.Float
        /// and the invariant culture. That allows a sign, a decimal point and an exponent, but no
        /// thousands separators. So "12.5" and "-3" pass, and "12,5" fails, which is why
        /// mk_Dodaj_RUD_pozycje turns commas in kwota into dots first.
        /// </summary>
        static bool IsNumber(string value)
        {
            // Exists only as the out target; the parsed value is thrown away and only the success
            // flag is used.
            decimal number;
            return value != null && decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }
        /// <summary>
        /// Lists the rows of s_ankiety_skl with active non-zero, ordered by id_pytania, each with
        /// today's answer for the store named by sklep_skrot. The answer is a correlated subquery:
        /// top 1 odpowiedz from dok_ans joined to dok_ans_zawart on ddout_id, matched on id_pytania
        /// and on today's year, month and day from the server clock ({1}-{3}). It is also matched
        /// on the konh_id whose KONH_NAZ_SKROT equals sklep_skrot, or 0 when no customer matches.
        /// That subquery has no ORDER BY, so SQL Server picks among several answers. A question
        /// with no answer gets a null odpowiedz.
        /// </summary>
        [WebMethod]
        public string ankieta_skl_lista(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    // A failed token check returns the bare prefix; an exception inside the try
                    // returns the same prefix followed by the exception text.
                    return "ankieta_skl_lista-Błąd:";
                }

                string sql = string.Format(@"Select id_pytania,Pytanie,typ
                ,(select top 1 odpowiedz 
                        from dok_ans inner join dok_ans_zawart on dok_ans.ddout_id=dok_ans_zawart.ddout_id 
                        where  s_ankiety_skl.id_pytania=dok_ans_zawart.id_pytania 
                                and  year(dok_ans.ddout_data_wyst)={1} and month(dok_ans.ddout_data_wyst)={2} and day(dok_ans.ddout_data_wyst)={3} 
                                and dok_ans.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                ) as odpowiedz
                from s_ankiety_skl 
                where active<>0 order by id_pytania",zmr.ReplaceAmrykany(sklep_skrot),DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day);

                // The names in tab choose which columns pb1.SQL_SelectStr_pusta reads and in what
                // order. "#" and "!@$!" are the separators passed for its output, so changing
                // either changes the format the client has to parse.
                string[] tab = { "id_pytania", "Pytanie", "typ", "odpowiedz" };
                string wynik2 = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, tab, "#", "!@$!");

                return wynik2;

            }
            catch (Exception ex)
            {
                // The exception is logged first and then returned in full to the caller.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:CheckLista_Lista:" + ex.ToString());
                return "ankieta_skl_lista-Błąd:" + ex.ToString();
            }
        }
        /// <summary>
        /// Returns the distinct grupa7 values of products whose ACT_SALE and prod_on are both
        /// non-zero, using GROUP BY. The token check and the query text sit outside the try, so
        /// only failures inside pb1.SQL_Select_ciag_PZ_pusta are logged and returned as
        /// "ListaGrup-Błąd:" plus the exception text. Here IsTokenOkIU gets the method name as a
        /// fourth argument, unlike the call in ankieta_skl_lista.
        /// </summary>
        [WebMethod]
        public string ListaGrup(string user, string g, string idurzadzenia)
        {
            
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrup"))
            {
                return "ListaGrup-Błąd:";
            }

            string sql = "";
            // string.Format with no arguments returns the literal unchanged, but any brace added
            // to this text would have to be doubled.
            sql = string.Format(@"
            Select 
                grupa7
                from produkty 
                where ACT_SALE<>0 
                    and prod_on <>0 
                    group by grupa7");
            try
            {
                string[] tab = { "grupa7" };
                string wynik = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, tab);
                return wynik;
            }
            catch (Exception ex)
            {
                pb1.dologuIU(user, g, idurzadzenia, "ListaGrup-Błąd:" + ex.ToString());
                return "ListaGrup-Błąd:" + ex.ToString();
            }
        }
        /// <summary>
        /// Lists the grupa7 values for which the store has a non-zero net quantity in the date
        /// range. For each active product the net is summed zddout_ilosc in TablDST documents minus
        /// summed zddout_ilosc_braki in TablZWR documents, both limited to sklep_skrot's customer
        /// and the date condition. The result is what a client can pass as grupa to AZSiZ. Example:
        /// 10 issued and 10 short leaves 0, so that product does not add its group.
        /// </summary>
        [WebMethod]
        public string ListaGrup_AZSiZ(string user, string g, string idurzadzenia, string sklep_skrot, string oddnia, string dodnia, string TablDST, string TablZWR)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrup_AZSiZ"))
            {
                return "ListaGrup-Błąd:";
            }
            // Table names can't be SQL parameters, so they are spliced into the text. This check
            // runs before any logging or date parsing.
            if (!IsSafeIdentifier(TablDST) || !IsSafeIdentifier(TablZWR))
            {
                return "ListaGrup-Błąd:";
            }

            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup");
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_AZSiZ:oddnia:" + oddnia);
            // oddnia and dodnia are read by zmr.ToDateTimeMMDDYYYY with '/', ':' and ',' as
            // separators. The raw and parsed values are both logged, which shows how the client's
            // text was interpreted. These calls are outside the try, so an exception here is not
            // caught by this method.
            DateTime oddniaDatTim = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_AZSiZ:ODdnia:" + oddniaDatTim.ToString());
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_AZSiZ:dodnia:" + dodnia);
            DateTime dodniaDatTim = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_AZSiZ:DOdnia:" + dodniaDatTim.ToString());
            string sql = "";
            // {0} is sklep_skrot after zmr.ReplaceAmrykany, and {2} is the text zmr.Dat builds for
            // Dz.ddout_data_wyst and the parsed range. It follows "and" in both subqueries. Each
            // sum is rounded to 3 places, and isnull turns "no rows" into 0 before the
            // subtraction.
            sql = string.Format(@"
            Select 
                p.grupa7
                from produkty as p 
                where p.prod_on<>0 and p.act_sale<>0
                and isnull((select round(sum(dzz.zddout_ilosc), 3)
                            from[" + TablDST + @"] as dz inner join[" + TablDST + @"_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                            inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                            where k.[konh_naz_skrot] = '{0}'
                                and dzz.prod_id = p.prod_id
                                and dz.konh_id = k.konh_id
                                and {2}),0)  
                -isnull((select round(sum(dzz.zddout_ilosc_braki), 3)
                            from[" + TablZWR + @"] as dz inner join[" + TablZWR + @"_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                            inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                where k.[konh_naz_skrot] = '{0}'
                                and dzz.prod_id = p.prod_id
                                and dz.konh_id = k.konh_id
                                and {2}),0) 
                    <> 0", zmr.ReplaceAmrykany(sklep_skrot), "", zmr.Dat(user, g, idurzadzenia, oddniaDatTim, "Dz.ddout_data_wyst", dodniaDatTim));
            
            // The GROUP BY is appended after the WHERE, so each qualifying group appears once.
            sql = sql + string.Format(" group by grupa7");
            try
            {
                string[] tab = { "grupa7" };
                string wynik = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, tab);
                return wynik;
            }
            catch (Exception ex)
            {
                pb1.dologuIU(user, g, idurzadzenia, "ListaGrup-Błąd:" + ex.ToString());
                return "ListaGrup-Błąd:" + ex.ToString();
            }
        }
        /// <summary>
        /// Returns figures for each active product for one store and date range. wyd is summed
        /// zddout_ilosc from TablDST minus summed zddout_ilosc_braki from TablZWR. zwr is the sum
        /// of the pole_zwr expression from TablZWR. pc is 100*zwr/wyd, or 0 when wyd is 0, which
        /// keeps the division from hitting zero. Example: 50 issued, 0 short and 5 in zwr give wyd
        /// 50, zwr 5 and pc 10.0. A row is kept when the DST quantity plus zwr is non-zero,
        /// optionally narrowed to grupa, and rows are ordered by nazwa.
        /// </summary>
        [WebMethod]
        public string AZSiZ(string user, string g, string idurzadzenia, string sklep_skrot, string grupa, string oddnia, string dodnia, string TablDST, string TablZWR)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "AZSiZ"))
                {
                    return "Błąd";
                }
                if (!IsSafeIdentifier(TablDST) || !IsSafeIdentifier(TablZWR))
                {
                    return "Błąd";
                }

                pb1.dologuIU(user, g, idurzadzenia, "AZSiZ:oddnia:" + oddnia);
                DateTime oddniaDatTim = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "AZSiZ:ODdnia:" + oddniaDatTim.ToString());
                pb1.dologuIU(user, g, idurzadzenia, "AZSiZ:dodnia:" + dodnia);
                DateTime dodniaDatTim = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "AZSiZ:DOdnia:" + dodniaDatTim.ToString());

                // Each subquery is written out in full rather than referenced by alias, because a
                // column alias can't be reused in the same SELECT's CASE or WHERE; a change to one
                // copy has to be made to every copy. pole_zwr is concatenated as raw SQL inside
                // SUM, so it must be a column expression valid against the aliases dz and dzz of
                // the TablZWR tables.
                string sql = string.Format(@"Select 
                        prod_id
                        ,prod_nazwa_id as nazwa
                        ,isnull((select round(sum(dzz.zddout_ilosc),3) 
                                    from  [" + TablDST + @"] as dz inner join [" + TablDST + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3) 
                                    from  [" + TablZWR + @"] as dz inner join [" + TablZWR + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  as wyd
                        ,isnull((select round(sum(" + pole_zwr + @"),3) 
                                    from  [" + TablZWR + @"] as dz inner join [" + TablZWR + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) as zwr

                        ,
                        (case when
                        isnull((select round(sum(dzz.zddout_ilosc),3)
                                    from  [" + TablDST + @"] as dz inner join [" + TablDST + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) 
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3)
                                    from  [" + TablZWR + @"] as dz inner join [" + TablZWR + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) 
                            <>0
                        then 
                        100.0*(isnull((select round(sum(" + pole_zwr + @"),3) 
                                    from  [" + TablZWR + @"] as dz inner join [" + TablZWR + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) 
                        )
                        /(isnull((select round(sum(dzz.zddout_ilosc),3) 
                                    from  [" + TablDST + @"] as dz inner join [" + TablDST + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3) 
                                    from  [" + TablZWR + @"] as dz inner join [" + TablZWR + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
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
                                    from[" + TablDST + @"] as dz inner join[" + TablDST + @"_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                      where k.[konh_naz_skrot] = '{0}'
                                      and dzz.prod_id = p.prod_id
                                      and dz.konh_id = k.konh_id
                                      and {2}),0) 
                        +isnull((select round(sum(" + pole_zwr + @"), 3)
                                    from[" + TablZWR + @"] as dz inner join[" + TablZWR + @"_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                      where k.[konh_naz_skrot] = '{0}'
                                      and dzz.prod_id = p.prod_id
                                      and dz.konh_id = k.konh_id
                                      and {2}),0) 
                            <> 0"
                    ,zmr.ReplaceAmrykany(sklep_skrot), "", zmr.Dat(user, g, idurzadzenia, oddniaDatTim, "Dz.ddout_data_wyst", dodniaDatTim));

                // An empty grupa keeps all groups; otherwise the value, passed through
                // zmr.ReplaceAmrykany, is added as an AND on grupa7. A null grupa makes Equals
                // throw, which the outer catch turns into "Błąd".
                if (!grupa.Equals(""))
                {
                    sql = sql + string.Format(" and grupa7='{0}'", zmr.ReplaceAmrykany(grupa));
                }

                // nazwa is the alias of prod_nazwa_id; SQL Server allows a select alias in ORDER
                // BY.
                sql = sql + " order by nazwa";
                string[] tab = { "nazwa", "wyd", "zwr", "pc", "prod_id" };
                string wynik;
                // A query failure here returns "Błąd" without logging; only failures before this
                // point reach the outer catch and its log entry.
                try { wynik = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, tab, "#", "!@$!"); }
                catch { wynik = "Błąd"; }

                return wynik;

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:AZSiZ" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Lists the distinct przedstawiciel values of customers with konh_activ non-zero, aliased
        /// as grupa7 so the client reads the same column name as in the other group lists. These
        /// values are what ZEST_BOSW accepts as grupa. The parsed dates are logged only.
        /// </summary>
        [WebMethod]
        public string ListaGrup_ZEST_BOSW(string user, string g, string idurzadzenia, string sklep_skrot, string oddnia, string dodnia)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrup_ZEST_BOSW"))
            {
                return "ListaGrup_BOSW-Błąd:";
            }

            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW");
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW:oddnia:" + oddnia);
            DateTime oddniaDatTim = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW:ODdnia:" + oddniaDatTim.ToString());
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW:dodnia:" + dodnia);
            DateTime dodniaDatTim = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW:DOdnia:" + dodniaDatTim.ToString());
            string sql = "";
            sql = string.Format(@"
            Select 
                p.przedstawiciel as grupa7
                from kontrahenci as p 
                where p.konh_activ<>0");

            sql = sql + string.Format(" group by p.przedstawiciel");
            try
            {
                string[] tab = { "grupa7" };
                string wynik = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, tab);
                return wynik;
            }
            catch (Exception ex)
            {
                pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW-Błąd:" + ex.ToString());
                return "ListaGrup_BOSW-Błąd:" + ex.ToString();
            }
        }
        /// <summary>
        /// Reports on each customer with KARTOTEKAKH 'KS' and konh_activ non-zero. sprzedaz is the
        /// summed ddout_wart_n+ddout_wart_vat of its dok_par headers in the range, rounded to 2
        /// places. iloscpar counts zdata_operacji across the joined dok_par_zawart lines. koszyk is
        /// sprzedaz divided by that count. nullif turns a zero count into null and isnull turns
        /// that into 1, so with no lines the division is by 1 instead of 0. Example: 300.00 over 4
        /// lines gives koszyk 75.00.
        /// </summary>
        [WebMethod]
        public string ZEST_BOSW(string user, string g, string idurzadzenia, string sklep_skrot, string grupa, string oddnia, string dodnia)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ZEST_BOSW"))
                {
                    return "Błąd";
                }

                pb1.dologuIU(user, g, idurzadzenia, "ZEST_BOSW:oddnia:" + oddnia);
                DateTime oddniaDatTim = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "ZEST_BOSW:ODdnia:" + oddniaDatTim.ToString());
                pb1.dologuIU(user, g, idurzadzenia, "ZEST_BOSW:dodnia:" + dodnia);
                DateTime dodniaDatTim = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "ZEST_BOSW:DOdnia:" + dodniaDatTim.ToString());

                // The date condition from zmr.Dat on Dz.ddout_data_wyst is repeated as {2} in
                // every subquery. The sums read headers only, while the counts join the lines
                // table, so a header with three lines adds three to iloscpar.
                string sql = string.Format(@"Select 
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

                        from kontrahenci as k where KARTOTEKAKH='KS' and konh_activ<>0 ", "", "", zmr.Dat(user, g, idurzadzenia, oddniaDatTim, "Dz.ddout_data_wyst", dodniaDatTim));

                // Same pattern as in AZSiZ: an empty grupa means all representatives; otherwise
                // rows are narrowed to przedstawiciel, and a null grupa ends in the outer catch.
                if (!grupa.Equals(""))
                {
                    sql = sql + string.Format(" and przedstawiciel='{0}'", zmr.ReplaceAmrykany(grupa));
                }

                sql = sql + " order by nazwa";
                string[] tab = { "nazwa", "sprzedaz", "iloscpar", "koszyk", "konh_id" };
                string wynik;
                // A query failure returns "Błąd" unlogged, as in AZSiZ.
                try { wynik = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, tab, "#", "!@$!"); }
                catch { wynik = "Błąd"; }

                return wynik;

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:ZEST_BOSW" + ex.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Returns the active s_RUD items ordered by id_lp, with their amounts in the caller's
        /// latest dok_RUD header for this store dated today. The first query finds that header. It
        /// uses the same customer lookup as elsewhere (0 when no match), today's date from
        /// DateTime.Now, FAKOUT_WYST equal to user, and the highest DDOUT_ID. When no header
        /// exists, ID stays "0" and every kwota comes back null.
        /// </summary>
        [WebMethod]
        public string mk_RUD_lista(string user, string g, string idurzadzenia, string sklep_skrot, string dzienYYYYMMDD)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "RUD_lista-Błąd:";
                }
                string sql2 = "";


                sql2 = string.Format(@"SELECT top 1 DDOUT_ID,data_utworzenia FROM dok_RUD as d  where 1=1
                        and   konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and year(d.ddout_data_wyst)={1} and month(d.ddout_data_wyst)={2} and day(d.ddout_data_wyst)={3} 
                        and FAKOUT_WYST='{5}'
                        order by DDOUT_ID desc", zmr.ReplaceAmrykany(sklep_skrot), DateTime.Now.Year.ToString(), DateTime.Now.Month.ToString(), DateTime.Now.Day.ToString(), zmr.DatDokładnie(user, g, idurzadzenia, DateTime.Today, "d.data_utworzenia", DateTime.Now.AddHours(1)), zmr.ReplaceAmrykany(user));
                string[] tabIDDOUT = { "DDOUT_ID" };
                // Element 0 is read inside a try, so an empty result is only logged and ID keeps
                // its default "0".
                string[] wynikIDDOUT = pb1.SQL_Select(user, g, idurzadzenia, sql2, tabIDDOUT);

                string ID = "0";
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + wynikIDDOUT[0]);
                    if (!wynikIDDOUT[0].Equals("")) { ID = wynikIDDOUT[0]; }
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu mk_Dodaj_RUD (1029a):" + ex.ToString());
                }

                pb1.dologuBłądIU(user, g, idurzadzenia, "RUD_lista:" + sklep_skrot);
                pb1.dologuBłądIU(user, g, idurzadzenia, "RUD_lista:" + dzienYYYYMMDD);
                pb1.dologuBłądIU(user, g, idurzadzenia, "RUD_lista:" + ID);

                // ID is formatted into the SQL as {0} in three places: the kwota lookup, a
                // constant ID column, and blokada. blokada is 'Upłynął czas na modyfikację' when
                // an item's zdata_operacji is at least an hour after the header's data_utworzenia,
                // and null otherwise. Example: header created 10:00 and item saved 11:15 gives
                // 4500 s / 3600.0 = 1.25, so blokada is set; saved at 10:59 gives 0.98 and null.
                string sql = string.Format(@"Select id_RUD,Nazwa
                ,(select top 1 dok_RUD_zawart.kwota from dok_RUD_zawart where dok_RUD_zawart.DDOUT_ID={0} and s_RUD.id_RUD=dok_RUD_zawart.id_RUD  ) as kwota
                ,{0} as ID
                ,Rodzajpola
                ,(select top 1 'Upłynął czas na modyfikację' from dok_RUD_zawart inner join dok_RUD on dok_RUD_zawart.ddout_id=dok_RUD.ddout_id where dok_RUD.DDOUT_ID={0} and s_RUD.id_RUD=dok_RUD_zawart.id_RUD  and DATEDIFF(second, dok_RUD.data_utworzenia, dok_RUD_zawart.zdata_operacji) / 3600.0>=1) as blokada
                ,komunikat
                from s_RUD 
                where s_RUD.active<>0 
                order by s_RUD.id_lp
                ", ID, zmr.ReplaceAmrykany(user), zmr.DatDokładnie(user, g, idurzadzenia, DateTime.Today, "d.data_utworzenia", DateTime.Now.AddHours(1)));
                // ID is listed first in tab although it is third in the SELECT; the order of tab
                // decides the order of fields in the output.
                string[] tab = { "ID", "id_RUD", "Nazwa","kwota","Rodzajpola", "blokada", "komunikat" };
                string wynik2 = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, tab, "#", "!@$!");

                return wynik2;

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:RUD_lista:" + ex.ToString());
                return "RUD_lista-Błąd:" + ex.ToString();
            }
        }



        /// <summary>
        /// Returns the DDOUT_ID of the caller's dok_RUD header for this store dated today, creating
        /// the header when none exists, so repeated calls on the same day give the same id. It
        /// returns "Błąd" when the token check fails or an exception escapes.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_RUD(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_RUD"))
            {
                return "Błąd";
            }

            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_RUD:" + sklep_skrot);

                string sql2 = "";
                // Uses the same lookup as mk_RUD_lista: day parts from DateTime.Now, the customer
                // id or 0, FAKOUT_WYST equal to user, newest first.
                sql2 = string.Format(@"SELECT top 1 DDOUT_ID FROM dok_RUD as d  where 1=1
                        and   konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and year(d.ddout_data_wyst)={1} and month(d.ddout_data_wyst)={2} and day(d.ddout_data_wyst)={3} 
                        and FAKOUT_WYST='{5}'
                        order by DDOUT_ID desc", zmr.ReplaceAmrykany(sklep_skrot), DateTime.Now.Year.ToString(), DateTime.Now.Month.ToString(), DateTime.Now.Day.ToString(), zmr.DatDokładnie(user, g, idurzadzenia, DateTime.Today, "d.data_utworzenia", DateTime.Now.AddHours(1)), zmr.ReplaceAmrykany(user));
                string[] tabIDDOUT = { "DDOUT_ID" };
                string[] wynikIDDOUT = pb1.SQL_Select(user, g, idurzadzenia, sql2, tabIDDOUT);

                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + wynikIDDOUT[0]);
                    // An existing header ends the method here with its id, so no second header is
                    // inserted. If reading element 0 throws, that is logged and the method goes on
                    // to insert.
                    if (!wynikIDDOUT[0].Equals("")) { return wynikIDDOUT[0]; }
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu mk_Dodaj_RUD (1029a):" + ex.ToString());
                }




                pb1.dologuIU(user, g, idurzadzenia, "dodaje dokument");

                string sql = "";


                // The header gets getdate() as DDOUT_DATA_WYST. When sklep_skrot matches no
                // customer, KONH_ID becomes 0, consistent with how the lookups above resolve it.
                sql = string.Format(@"
                                Insert into 
                                [dok_RUD]
                                (DDOUT_DATA_WYST,KONH_ID,FAKOUT_WYST) 
                                Values(
                                getdate()
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,'{1}'
                                )", zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(user));
                string wynik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, sql);
                // Only "wykonano" counts as success. Any other text from WykonajIIN_pusta is
                // returned as is, with "" replaced by "!pusta!" so the client never receives an
                // empty string.
                if (wynik.Equals("wykonano"))
                {
                    // Reads back the newest header for this store and user with no date filter. It
                    // relies on the row just inserted having the highest DDOUT_ID for that pair.
                    string sql3 = string.Format(@"SELECT top 1 DDOUT_ID FROM dok_RUD 
                            where konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0) 
                            and FAKOUT_WYST = '{1}'
                            order by DDOUT_ID desc",
                            zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(user));
                    string[] tabIDDOUT2 = { "DDOUT_ID" };
                    string[] wynikIDDOUT2 = pb1.SQL_Select(user, g, idurzadzenia, sql3, tabIDDOUT2);
                    try
                    {
                        string DDOUT_ID = wynikIDDOUT2[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_RUD:" + DDOUT_ID);
                        // An empty id is returned as "!pusta!"; a failed read of the result is
                        // logged and returns "Błąd".
                        if (DDOUT_ID.Equals("")) { DDOUT_ID = "!pusta!"; }
                        return DDOUT_ID;
                    }
                    catch (Exception ex)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu mk_Dodaj_RUD (1029a):" + ex.ToString());
                        return "Błąd";
                    }
                }
                else
                {
                    if (wynik.Equals("")) { wynik = "!pusta!"; }
                    return wynik;
                }

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Dodaj_RUD:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Stores one amount kwota for item id_RUD in header dokid, updating the existing
        /// dok_RUD_ZAWART row for that pair or inserting a new one. dokid normally comes from
        /// mk_Dodaj_RUD, and id_RUD from the list mk_RUD_lista returns. Success returns
        /// "mk_Dodaj_RUD_pozycje:" plus dokid.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_RUD_pozycje(string user, string g, string idurzadzenia, string dokid, string id_RUD, string kwota)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_RUD_pozycje"))
            {
                return "Błąd";
            }

            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_RUD_pozycje(DDOUT_ID):" + dokid);
                pb1.dologuIU(user, g, idurzadzenia, "mk_mk_Dodaj_RUD_pozycje(id_RUD):" + id_RUD);
                pb1.dologuIU(user, g, idurzadzenia, "mk_mk_Dodaj_RUD_pozycje(kwota):" + kwota);
                // All three values are spliced unquoted into SQL as numbers, so each must pass
                // IsNumber. Commas in kwota become dots first: "12,50" is checked and later
                // written as 12.50, while "1.234,5" becomes "1.234.5" and is rejected. A null
                // kwota is tested separately because Replace would throw on it.
                if (!IsNumber(dokid) || !IsNumber(id_RUD) || kwota == null || !IsNumber(kwota.Replace(",", ".")))
                {
                    return "Błąd";
                }
                string id_kategorii = "";

                // A non-empty id_RUD from this lookup means the row already exists. An empty
                // result or a failed read leaves id_kategorii as "", which leads to the insert
                // branch.
                string sql2 = string.Format(@"SELECT top 1 id_RUD,kwota FROM [dok_RUD_zawart] where ddout_id=" + zmr.ReplaceAmrykany(dokid) + " and id_RUD = " + zmr.ReplaceAmrykany(id_RUD) + "");
                string[] tab2 = { "id_RUD" };
                string[] wynik2 = pb1.SQL_Select(user, g, idurzadzenia, sql2, tab2);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_RUD:" + wynik2[0]);
                    id_kategorii = wynik2[0];
                }
                catch { id_kategorii = ""; pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu id_RUD"); }

                string wynik = "";

                if (id_kategorii.Equals(""))
                {
                    
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję RUD");
                    // The insert goes through WykonajIIN, while the update goes through
                    // WykonajUPD_pusta. Both results then pass the same "wykonano" check below.
                    string sql = string.Format(@"Insert into 
                        [dok_RUD_ZAWART]
                        (DDOUT_ID,id_RUD,kwota)
                        Values({0},{1},{2})",zmr.ReplaceAmrykany(dokid),zmr.ReplaceAmrykany(id_RUD),zmr.ReplaceAmrykany(kwota.Replace(",","."))+"");
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + sql);
                    wynik = pb1.WykonajIIN(user, g, idurzadzenia, sql);

                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_RUD:" + id_RUD);
                    // kwota, with commas turned into dots, fills {0}; dokid and id_RUD are
                    // concatenated into the WHERE, so only the pair's own row changes.
                    string sql = string.Format("update t set kwota={0} from dok_RUD_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(dokid) + " and id_RUD=" + zmr.ReplaceAmrykany(id_RUD), zmr.ReplaceAmrykany(kwota.Replace(",",".")));
                    wynik = pb1.WykonajUPD_pusta(user, g, idurzadzenia, sql);
                }

                // "wykonano" is turned into the success text. An empty result becomes "!pusta!",
                // and any other text is returned verbatim.
                if (wynik.Equals("wykonano"))
                {
                    wynik = "mk_Dodaj_RUD_pozycje:" + dokid;
                }
                if (wynik.Equals("")) { wynik = "!pusta!"; }
                return wynik;
            }
            catch (Exception ex)
            {
                // Exceptions from the lookup or the write are logged, and the caller gets only
                // "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_RUD_pozycje:" + ex.ToString());
                return "Błąd";
            }
        }
    }
}
