/*
 * Builds reports over delivery, return and dok_par document tables and manages a shop's RUD
 * documents. ListaGrup, ListaGrup_AZSiZ and ListaGrup_ZEST_BOSW supply group names that AZSiZ and
 * ZEST_BOSW accept as a filter. Those reports take date strings parsed by zmr.ToDateTimeMMDDYYYY
 * and turned into a date condition by zmr.Dat. For RUD, mk_Dodaj_RUD finds or creates the user's
 * document for a shop today and returns its DDOUT_ID. mk_Dodaj_RUD_pozycje stores one amount per
 * s_RUD item under that id, and mk_RUD_lista lists every active item with its amount and a lock
 * text.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;


namespace welrotix
{
    /// <summary>
    /// Opis podsumowania dla ws_eodbiorcy
    /// </summary>
    public partial class ws_eodbiorcy : System.Web.Services.WebService
    {


        /*lista grup DKH*/
        [WebMethod]
        public string ListaGrup(string user, string g, string idurzadzenia)
        {
            // The token check sits outside the try and answers "ListaGrup-Błąd:", so a caller sees
            // this prefix rather than "Błąd".
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrup"))
            {
                return "ListaGrup-Błąd:";
            }

            string strSQL_SEL = "";
            // Grouping by grupa7 returns each group of active sale products once.
            strSQL_SEL = String.Format(@"
            Select 
                grupa7
                from produkty 
                where ACT_SALE<>0 
                    and prod_on <>0 
                    group by grupa7");


            try
            {
                string[] pola;                
                pola = new string[] { "grupa7" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, strSQL_SEL, pola);
            }
            catch (Exception ex)
            {
                pb1.dologuIU(user, g, idurzadzenia, "ListaGrup-Błąd:" + ex.ToString());
                // The failure reply carries the whole exception text after the prefix, and the log
                // call used is dologuIU.
                return "ListaGrup-Błąd:" + ex.ToString();
            }
        }


        /*lista grup DKH zróżnicowana AZSiZ*/
        [WebMethod]
        public string ListaGrup_AZSiZ(string user, string g, string idurzadzenia, string sklep_skrot, string oddnia, string dodnia, string TablDST, string TablZWR)
        {
            // Lists the grupa7 groups that hold at least one active sale product whose net issue
            // to the shop within the date range is non-zero.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrup_AZSiZ"))
            {
                return "ListaGrup-Błąd:";
            }

            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup");
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_AZSiZ:oddnia:" + oddnia);
            // Each date string is logged before and after parsing, so the log shows how
            // zmr.ToDateTimeMMDDYYYY read it.
            DateTime odDnia = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_AZSiZ:ODdnia:" + odDnia.ToString());
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_AZSiZ:dodnia:" + dodnia);
            DateTime doDnia = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_AZSiZ:DOdnia:" + doDnia.ToString());
            // The table names go between [ ] brackets; doubling each "]" keeps a name from closing
            // the bracket early, so "a]b" becomes "a]]b".
            TablDST = (TablDST ?? "").Replace("]", "]]");
            TablZWR = (TablZWR ?? "").Replace("]", "]]");
            string strSQL_SEL = "";
            // Net issue is TablDST's zddout_ilosc minus TablZWR's zddout_ilosc_braki for the shop
            // in the range, each side 0 when it has no rows. With 20 delivered and 20 in braki the
            // result is 0 and the product does not count.
            strSQL_SEL = String.Format(@"
            Select 
                p.grupa7
                from produkty as p 
                where p.prod_on<>0 and p.act_sale<>0
                and isnull((select round(sum(dzz.zddout_ilosc), 3)
                            from[" + TablDST + @"] as dz inner join[" + TablDST + @"_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                            inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                            where k.[konh_naz_skrot] = '{0}'
                                and dzz.prod_id = p.prod_id
                                and dz.konh_id = k.konh_id" + "\r\n" +
                             @"                                and {2}),0)  
                -isnull((select round(sum(dzz.zddout_ilosc_braki), 3)
                            from[" + TablZWR + @"] as dz inner join[" + TablZWR + @"_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                            inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                where k.[konh_naz_skrot] = '{0}'
                                and dzz.prod_id = p.prod_id
                                and dz.konh_id = k.konh_id" + "\r\n" +
                             @"                                and {2}),0) 
                    <> 0", zmr.ReplaceAmrykany(sklep_skrot), "", zmr.Dat(user, g, idurzadzenia, odDnia, "Dz.ddout_data_wyst", doDnia));

            // GROUP BY is appended after the WHERE so each group appears once.
            strSQL_SEL += String.Format(@" group by grupa7");
            try
            {
                string[] pola;
                pola = new string[] { "grupa7" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, strSQL_SEL, pola);
            }
            catch (Exception ex)
            {
                pb1.dologuIU(user, g, idurzadzenia, "ListaGrup-Błąd:" + ex.ToString());
                return "ListaGrup-Błąd:" + ex.ToString();
            }
        }


        /*lista nazw DKH zróżnicowana AZSiZ*/
        [WebMethod]
        public string AZSiZ(string user, string g, string idurzadzenia, string sklep_skrot, string grupa, string oddnia, string dodnia, string TablDST, string TablZWR)
        {

            // For each active sale product of the shop within the date range, returns name, wyd,
            // zwr, pc and prod_id. Here the token check sits inside the try.
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "AZSiZ"))
                {
                    return "Błąd";
                }

                pb1.dologuIU(user, g, idurzadzenia, "AZSiZ:oddnia:" + oddnia);
                DateTime odDnia = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "AZSiZ:ODdnia:" + odDnia.ToString());
                pb1.dologuIU(user, g, idurzadzenia, "AZSiZ:dodnia:" + dodnia);
                DateTime doDnia = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "AZSiZ:DOdnia:" + doDnia.ToString());
                TablDST = (TablDST ?? "").Replace("]", "]]");
                TablZWR = (TablZWR ?? "").Replace("]", "]]");
                // wyd is delivered zddout_ilosc minus zddout_ilosc_braki, and zwr sums the
                // pole_zwr field expression over TablZWR. pc is 100 * zwr / wyd, or 0 when wyd is
                // 0, so there is no division by zero. With 50 delivered, 10 in braki and 8
                // returned: wyd 40, zwr 8, pc 20. A product is listed when delivered plus zwr is
                // non-zero, so one with only returns still shows.
                string strSQL = String.Format(@"Select 
                        prod_id
                        ,prod_nazwa_id as nazwa
                        ,isnull((select round(sum(dzz.zddout_ilosc),3) 
                                    from  [" + TablDST + @"] as dz inner join [" + TablDST + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id" + "\r\n" +
                             @"                                      and {2}),0)  
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3) 
                                    from  [" + TablZWR + @"] as dz inner join [" + TablZWR + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id" + "\r\n" +
                             @"                                      and {2}),0)  as wyd
                        ,isnull((select round(sum(" + pole_zwr + @"),3) 
                                    from  [" + TablZWR + @"] as dz inner join [" + TablZWR + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id" + "\r\n" +
                             @"                                      and {2}),0) as zwr

                        ,
                        (case when
                        isnull((select round(sum(dzz.zddout_ilosc),3)
                                    from  [" + TablDST + @"] as dz inner join [" + TablDST + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id" + "\r\n" +
                             @"                                      and {2}),0) 
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3)
                                    from  [" + TablZWR + @"] as dz inner join [" + TablZWR + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id" + "\r\n" +
                             @"                                      and {2}),0) 
                            <>0
                        then 
                        100.0*(isnull((select round(sum(" + pole_zwr + @"),3) 
                                    from  [" + TablZWR + @"] as dz inner join [" + TablZWR + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id" + "\r\n" +
                             @"                                      and {2}),0) 
                        )
                        /(isnull((select round(sum(dzz.zddout_ilosc),3) 
                                    from  [" + TablDST + @"] as dz inner join [" + TablDST + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id" + "\r\n" +
                             @"                                      and {2}),0)
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3) 
                                    from  [" + TablZWR + @"] as dz inner join [" + TablZWR + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id" + "\r\n" +
                             @"                                      and {2}),0)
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
                                      and dz.konh_id = k.konh_id" + "\r\n" +
                             @"                                      and {2}),0) 
                        +isnull((select round(sum(" + pole_zwr + @"), 3)
                                    from[" + TablZWR + @"] as dz inner join[" + TablZWR + @"_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                      where k.[konh_naz_skrot] = '{0}'
                                      and dzz.prod_id = p.prod_id
                                      and dz.konh_id = k.konh_id" + "\r\n" +
                             @"                                      and {2}),0) 
                            <> 0", zmr.ReplaceAmrykany(sklep_skrot), "", zmr.Dat(user, g, idurzadzenia, odDnia, "Dz.ddout_data_wyst", doDnia));

                // An empty grupa lists all groups; otherwise only the chosen grupa7 value is
                // listed. A null grupa throws and ends in the outer catch.
                if (!grupa.Equals(""))
                {
                    strSQL += String.Format(" and grupa7='{0}'", zmr.ReplaceAmrykany(grupa));
                }
                strSQL += String.Format(" order by nazwa");
                // Field order in the reply follows this array, with prod_id last.
                string[] strpola = { "nazwa", "wyd", "zwr", "pc", "prod_id" };
                // A failure while running the query answers "Błąd" from this inner catch without
                // reaching the outer log call.
                try
                {
                    return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, strSQL, strpola, "#", "!@$!");
                }
                catch
                {
                    return "Błąd";
                }
            }

            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:AZSiZ" + ex.ToString());
                return "Błąd";
            }
        }

        /*lista grup DKH BOSW*/
        [WebMethod]
        public string ListaGrup_ZEST_BOSW(string user, string g, string idurzadzenia, string sklep_skrot, string oddnia, string dodnia)
        {
            // Lists the distinct przedstawiciel values of active customers under the alias grupa7,
            // so the client reads them like the other group lists; ZEST_BOSW takes one of them as
            // its grupa.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrup_ZEST_BOSW"))
            {
                return "ListaGrup_BOSW-Błąd:";
            }

            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW");
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW:oddnia:" + oddnia);
            DateTime odDnia = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW:ODdnia:" + odDnia.ToString());
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW:dodnia:" + dodnia);
            DateTime doDnia = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW:DOdnia:" + doDnia.ToString());

            string strSQL_SEL = "";
            strSQL_SEL = String.Format(@"
            Select 
                p.przedstawiciel as grupa7
                from kontrahenci as p 
                where p.konh_activ<>0");
            strSQL_SEL += String.Format(@" group by p.przedstawiciel");
            try
            {
                string[] pola;
                pola = new string[] { "grupa7" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, strSQL_SEL, pola);
            }
            catch (Exception ex)
            {
                pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW-Błąd:" + ex.ToString());
                return "ListaGrup_BOSW-Błąd:" + ex.ToString();
            }
        }


        /*lista nazw DKH BOSW*/
        [WebMethod]
        public string ZEST_BOSW(string user, string g, string idurzadzenia, string sklep_skrot, string grupa, string oddnia, string dodnia)
        {

            // For each active customer in the 'KS' register, returns gross sales in the range, the
            // count of document lines and the average value per line, optionally for one
            // przedstawiciel.
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ZEST_BOSW"))
                {
                    return "Błąd";
                }
                pb1.dologuIU(user, g, idurzadzenia, "ZEST_BOSW:oddnia:" + oddnia);
                DateTime odDnia = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "ZEST_BOSW:ODdnia:" + odDnia.ToString());
                pb1.dologuIU(user, g, idurzadzenia, "ZEST_BOSW:dodnia:" + dodnia);
                DateTime doDnia = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "ZEST_BOSW:DOdnia:" + doDnia.ToString());

                // sprzedaz sums ddout_wart_n + ddout_wart_vat over dok_par headers, rounded to 2
                // places. koszyk divides that sum by the count of zdata_operacji over the lines.
                // nullif turns a zero count into NULL and isnull then into 1, so 250.00 over 10
                // lines gives 25 and a customer with no lines gets 0 / 1 = 0.
                string strSQL = String.Format(@"Select 
                        konh_id
                        ,konh_naz_skrot as nazwa
                        ,isnull((select round(sum(ddout_wart_n+ddout_wart_vat),2) 
                                    from  [dok_par] as dz 
                                    where 
                                    dz.konh_id=k.konh_id" + "\r\n" +
                             @"                                    and {2}),0)  as sprzedaz
                        ,isnull((select count(zdata_operacji) 
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id 
                                    where 
                                    dz.konh_id=k.konh_id" + "\r\n" +
                             @"                                    and {2}),1)  
                         as iloscpar
                        ,isnull((select round(sum(ddout_wart_n+ddout_wart_vat),2) 
                                    from  [dok_par] as dz 
                                    where 
                                    dz.konh_id=k.konh_id" + "\r\n" +
                             @"                                    and {2}),0)  / 
                            isnull((select nullif(count(zdata_operacji),0) 
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id 
                                    where 
                                    dz.konh_id=k.konh_id" + "\r\n" +
                             @"                                    and {2}),1)  
                         as koszyk

                        from kontrahenci as k where KARTOTEKAKH='KS' and konh_activ<>0 ", "", "", zmr.Dat(user, g, idurzadzenia, odDnia, "Dz.ddout_data_wyst", doDnia));

                if (!grupa.Equals(""))
                {
                    // przedstawiciel is compared on the customer row, the same column
                    // ListaGrup_ZEST_BOSW lists.
                    strSQL += String.Format(" and przedstawiciel='{0}'", zmr.ReplaceAmrykany(grupa));
                }


                strSQL += String.Format(" order by nazwa");

                // Field order: nazwa, sprzedaz, iloscpar, koszyk, then konh_id.
                string[] strpola = { "nazwa", "sprzedaz", "iloscpar", "koszyk", "konh_id" };
                try
                {
                    return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, strSQL, strpola, "#", "!@$!");
                }
                catch
                {
                    return "Błąd";
                }
            }

            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:ZEST_BOSW" + ex.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Finds the user's latest RUD document for the shop dated today, then lists every active
        /// s_RUD item in id_lp order. Each row carries that document's amount, its id, the field
        /// kind, the message and a lock text. Today is taken from the server clock.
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

                string strSQL_SEL;
                strSQL_SEL = "";

                // FAKOUT_WYST holds the user name, so each user has a separate document per shop
                // and day; the date test compares the year, month and day of ddout_data_wyst with
                // now.
                strSQL_SEL = String.Format(@"SELECT top 1 DDOUT_ID,data_utworzenia FROM dok_RUD as d  where 1=1
                        and   konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and year(d.ddout_data_wyst)={1} and month(d.ddout_data_wyst)={2} and day(d.ddout_data_wyst)={3} 
                        and FAKOUT_WYST='{5}'
                        order by DDOUT_ID desc", zmr.ReplaceAmrykany(sklep_skrot), DateTime.Now.Year.ToString(), DateTime.Now.Month.ToString(), DateTime.Now.Day.ToString(), zmr.DatDokładnie(user, g, idurzadzenia, DateTime.Today, "d.data_utworzenia", DateTime.Now.AddHours(1)), zmr.ReplaceAmrykany(user));

                string[] pola;
                string[] wyniki;
                string id_dodanego_dokumentu;
                pola = new string[] { "DDOUT_ID" };
                wyniki = pb1.SQL_Select(user, g, idurzadzenia, strSQL_SEL, pola);
                // "0" is used when no document exists or its id cannot be read, so the list still
                // returns every item, looked up against document 0.
                id_dodanego_dokumentu = "0";
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + wyniki[0]);
                    if (!wyniki[0].Equals(""))
                    {
                        id_dodanego_dokumentu = wyniki[0];
                    }
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu mk_Dodaj_RUD (1029a):" + ex.ToString());
                }
                pb1.dologuBłądIU(user, g, idurzadzenia, "RUD_lista:" + sklep_skrot);
                pb1.dologuBłądIU(user, g, idurzadzenia, "RUD_lista:" + dzienYYYYMMDD);
                pb1.dologuBłądIU(user, g, idurzadzenia, "RUD_lista:" + id_dodanego_dokumentu);
                strSQL_SEL = "";
                // blokada is the text "Upłynął czas na modyfikację" when an item's zdata_operacji
                // lies at least one hour after the document's data_utworzenia. Created at 8:00 and
                // saved at 9:05 gives 3900 / 3600.0 = 1.08, which locks it; saved at 8:50 gives
                // 0.83, which does not.
                strSQL_SEL = String.Format(@"Select id_RUD,Nazwa
                ,(select top 1 dok_RUD_zawart.kwota from dok_RUD_zawart where dok_RUD_zawart.DDOUT_ID={0} and s_RUD.id_RUD=dok_RUD_zawart.id_RUD  ) as kwota
                ,{0} as ID
                ,Rodzajpola
                ,(select top 1 'Upłynął czas na modyfikację' from dok_RUD_zawart inner join dok_RUD on dok_RUD_zawart.ddout_id=dok_RUD.ddout_id where dok_RUD.DDOUT_ID={0} and s_RUD.id_RUD=dok_RUD_zawart.id_RUD  and DATEDIFF(second, dok_RUD.data_utworzenia, dok_RUD_zawart.zdata_operacji) / 3600.0>=1) as blokada
                ,komunikat
                from s_RUD 
                where s_RUD.active<>0 
                order by s_RUD.id_lp
                ", id_dodanego_dokumentu, zmr.ReplaceAmrykany(user), zmr.DatDokładnie(user, g, idurzadzenia, DateTime.Today, "d.data_utworzenia", DateTime.Now.AddHours(1)));

                // The document id comes first in each row, before id_RUD, though the SELECT lists
                // it third.
                string[] strpola = { "ID", "id_RUD", "Nazwa", "kwota", "Rodzajpola", "blokada", "komunikat" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, strSQL_SEL, strpola, "#", "!@$!");
            }

            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:RUD_lista:" + ex.ToString());
                return "RUD_lista-Błąd:" + ex.ToString();
            }
        }



        /*dodanie dokumentu RUD*/
        [WebMethod]
        public string mk_Dodaj_RUD(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            // Returns the DDOUT_ID of the user's RUD document for the shop today, creating the
            // document first when none exists, so repeated calls on one day give the same id.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_RUD"))
            {
                return "Błąd";
            }

            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_RUD:" + sklep_skrot);

                string strSQL_SEL;
                strSQL_SEL = "";

                strSQL_SEL = String.Format(@"SELECT top 1 DDOUT_ID FROM dok_RUD as d  where 1=1
                        and   konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and year(d.ddout_data_wyst)={1} and month(d.ddout_data_wyst)={2} and day(d.ddout_data_wyst)={3} 
                        and FAKOUT_WYST='{5}'
                        order by DDOUT_ID desc", zmr.ReplaceAmrykany(sklep_skrot), DateTime.Now.Year.ToString(), DateTime.Now.Month.ToString(), DateTime.Now.Day.ToString(), zmr.DatDokładnie(user, g, idurzadzenia, DateTime.Today, "d.data_utworzenia", DateTime.Now.AddHours(1)), zmr.ReplaceAmrykany(user));

                string[] pola;
                string[] wyniki;
                pola = new string[] { "DDOUT_ID" };
                wyniki = pb1.SQL_Select(user, g, idurzadzenia, strSQL_SEL, pola);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + wyniki[0]);
                    // An existing document ends the call with its id; an empty or unreadable
                    // result falls through to creating one.
                    if (!wyniki[0].Equals(""))
                    {
                        return wyniki[0];
                    }
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu mk_Dodaj_RUD (1029a):" + ex.ToString());
                }

                pb1.dologuIU(user, g, idurzadzenia, "dodaje dokument");
                //dodaj dokument;
                strSQL_SEL = "";
                // The new document gets the server's current date, the shop's KONH_ID (or 0 when
                // the short name is unknown) and the user name in FAKOUT_WYST, the same fields the
                // lookup above tests.
                strSQL_SEL = String.Format(@"
                                Insert into 
                                [dok_RUD]
                                (DDOUT_DATA_WYST,KONH_ID,FAKOUT_WYST) 
                                Values(
                                getdate()
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,'{1}'
                                )", zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(user));

                string wynik;
                wynik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, strSQL_SEL);
                // Only the reply "wykonano" leads to reading the id back. The read takes the
                // highest DDOUT_ID for the shop and user with no date test, which is the new row
                // when ids grow with each insert. An empty result is returned as "!pusta!".
                if (wynik.Equals("wykonano"))
                {
                    //pobiera_id
                    strSQL_SEL = String.Format(@"SELECT top 1 DDOUT_ID FROM dok_RUD 
                            where konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0) 
                            and FAKOUT_WYST = '{1}'
                            order by DDOUT_ID desc", zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(user));

                    string[] pola2;
                    string[] wyniki2;
                    pola2 = new string[] { "DDOUT_ID" };
                    wyniki2 = pb1.SQL_Select(user, g, idurzadzenia, strSQL_SEL, pola2);
                    try
                    {
                        string numer_utworzonego_dokumentu;
                        numer_utworzonego_dokumentu = wyniki2[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_RUD:" + numer_utworzonego_dokumentu);
                        if (numer_utworzonego_dokumentu.Equals(""))
                        {
                            numer_utworzonego_dokumentu = "!pusta!";
                        }
                        return numer_utworzonego_dokumentu;
                    }
                    catch (Exception ex)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu mk_Dodaj_RUD (1029a):" + ex.ToString());
                        return "Błąd";
                    }
                }
                else
                {
                    // Any other reply from the insert goes back to the caller unchanged, with an
                    // empty one turned into "!pusta!".
                    if (wynik.Equals(""))
                    {
                        wynik = "!pusta!";
                    }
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
        /// Stores one amount for item id_RUD of document dokid. It updates the line if the pair
        /// already exists and inserts it otherwise, and answers "mk_Dodaj_RUD_pozycje:" plus dokid
        /// on success.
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
                //sprawdzamy czy jest już taka pozycja w RUD, jesli jest poprawiamy jesli nie to dodajemy
                string rudid;
                rudid = "";

                string strSQL_SEL;
                strSQL_SEL = "";
                // The pair of ddout_id and id_RUD identifies a line, so this lookup decides
                // between update and insert.
                strSQL_SEL = String.Format(@"SELECT top 1 id_RUD,kwota FROM [dok_RUD_zawart] where ddout_id='" + zmr.ReplaceAmrykany(dokid) + "' and id_RUD = '" + zmr.ReplaceAmrykany(id_RUD) + @"'");

                string[] pola;
                string[] wyniki;
                pola = new string[] { "id_RUD" };
                wyniki = pb1.SQL_Select(user, g, idurzadzenia, strSQL_SEL, pola);
                // If the first value cannot be read, rudid stays empty and the line is inserted as
                // new.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_RUD:" + wyniki[0]);
                    rudid = wyniki[0];
                }
                catch
                {
                    rudid = "";
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu id_RUD");
                }

                strSQL_SEL = "";
                // In both branches a decimal comma in kwota becomes a dot, so "12,50" is stored as
                // 12.50. The insert runs through WykonajIIN and the update through
                // WykonajUPD_pusta.
                if (rudid.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję RUD");
                    //dodajemy nową pozycję
                    strSQL_SEL = String.Format(@"Insert into 
                        [dok_RUD_ZAWART]
                        (DDOUT_ID,id_RUD,kwota)
                        Values('{0}','{1}','{2}')", zmr.ReplaceAmrykany(dokid), zmr.ReplaceAmrykany(id_RUD), zmr.ReplaceAmrykany((kwota.Replace(",", "."))));
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + strSQL_SEL);
                    strSQL_SEL = pb1.WykonajIIN(user, g, idurzadzenia, strSQL_SEL);
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_RUD:" + id_RUD);
                    strSQL_SEL = String.Format(@"update t set kwota='{0}' from dok_RUD_ZAWART as t where ddout_id='" + zmr.ReplaceAmrykany(dokid) + "' and id_RUD='" + zmr.ReplaceAmrykany(id_RUD) + @"'", zmr.ReplaceAmrykany(kwota.Replace(",", ".")));
                    strSQL_SEL = pb1.WykonajUPD_pusta(user, g, idurzadzenia, strSQL_SEL);
                }
                // A "wykonano" reply becomes "mk_Dodaj_RUD_pozycje:" plus dokid; any other reply
                // goes back unchanged, and an empty one as "!pusta!".
                if (strSQL_SEL.Equals("wykonano"))
                {
                    strSQL_SEL = "mk_Dodaj_RUD_pozycje:" + dokid;
                }

                if (strSQL_SEL.Equals(""))
                {
                    strSQL_SEL = "!pusta!";
                }

                return strSQL_SEL;
            }

            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_RUD_pozycje:" + ex.ToString());
                return "Błąd";
            }
        }
    }
}
