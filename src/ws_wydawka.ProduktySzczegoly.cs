/*
 * Builds and runs one SQL query that lists, for one product on one day, each contractor with the
 * ordered quantity, the quantity still left to issue, a document code taken from the order, and
 * the route name. The request filters are turned first into two WHERE fragments. Those filters are
 * the route names, the contractor group, and the product group and kind settings. One fragment is
 * worded for order tables and one for issue-document tables. string.Format placeholders then
 * splice the fragments and date conditions into the SELECT. The query text grows in a fixed order:
 * the SELECT list, then a FROM/WHERE tail chosen by a user setting and tryb, then the sort. Any
 * exception is logged and answered with the text "Błąd".
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace welrotix
{
    public partial class ws_wydawka : System.Web.Services.WebService
    {

        /// <summary>
        /// All parameters arrive as text. dzienYYYYMMDD must be exactly yyyy-MM-dd. kier_skrot,
        /// grkontr, tryb and tryb2 must not be null, because Contains, Equals and ToLower are
        /// called on them; the resulting exception makes the whole call return "Błąd". kier_skrot
        /// may hold several route names separated by commas, while grkontr is compared as a single
        /// group name. tryb2 equal to "historia" in any case adds four weekly order-history
        /// columns. Otherwise those columns come back as empty strings.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_szczegoly(
                  string user,
                    string g,
                    string idurzadzenia,

            string kurs,
            string kier_skrot,
            string prod_skrot,
            string tryb,
            string dzienYYYYMMDD,
            string tryb2,
            string grkontr
         )
        {
            // Called before any input is parsed, so it is reached even by requests that fail
            // further down.
            pb1.dologuIU(user, g, idurzadzenia, "Wypisz_Produkty_szczegoly");
            try
            {
                // A null kurs is left null; only a non-null value is filtered.
                if (kurs != null)
                {
                    // kurs is glued onto column names such as ilosc and kier_id and used as the
                    // zmiany_nr literal, so every character other than a letter, digit or
                    // underscore is dropped. For example "1-a" becomes "1a". If nothing is left,
                    // the plain ilosc and kier_id columns are used.
                    kurs = new string(kurs.Where(ch => char.IsLetterOrDigit(ch) || ch == '_').ToArray());
                }

                // ParseExact throws on null or on any text not exactly in yyyy-MM-dd form; for
                // example, a one-digit month or day is rejected. The outer catch turns this into
                // "Błąd".
                var dzienzlip = DateTime.ParseExact(
                dzienYYYYMMDD, "yyyy-MM-dd", CultureInfo.InvariantCulture);

                // Offsets for the four history windows used when tryb2 is "historia". Each window
                // is passed as a pair of days relative to the requested day: (−7, −1), (−14, −8),
                // (−21, −15) and (−28, −22). Consecutive pairs step back exactly seven days, no
                // day belongs to two pairs, and the requested day itself is in none.
                var dzienzlipp = dzienzlip.AddDays(-1);
                var d7 = dzienzlip.AddDays(-7);
                var d7mm = dzienzlip.AddDays(-8);
                var d14 = dzienzlip.AddDays(-14);
                var d14mm = dzienzlip.AddDays(-15);
                var d21 = dzienzlip.AddDays(-21);
                var d21mm = dzienzlip.AddDays(-22);
                var d28 = dzienzlip.AddDays(-28);

                // koniecap gathers extra conditions for subqueries over dok_zam, which can see the
                // dzk driver rows. konieceap gathers the same conditions for subqueries over issue
                // documents; the two differ only in how the route filter is joined. Both start
                // empty, so with no filters set the {5} and {6} placeholders add nothing.
                string koniecap = "";
                string konieceap = "";

                // A non-empty value without an apostrophe is taken as one name and quoted, so A
                // becomes 'A'. A value that already contains apostrophes is used as the IN list as
                // it stands, for example 'A','B'. An empty value adds no condition.
                var wagaaso = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                if (!wagaaso.Equals(""))
                {
                    if (!wagaaso.Contains("'"))
                    {
                        wagaaso = "'" + wagaaso + "'";
                    }
                    koniecap = koniecap + " and p.grupa6 in (" + wagaaso + ")";
                    konieceap = konieceap + " and p.grupa6 in (" + wagaaso + ")";
                }

                // Same quoting rule as for grupa6. The condition keeps only products whose
                // production group has a non-empty Grupa_w_Zam found in the returned list.
                var agrp = SYS_GrupaProd_s_waga(user, g, idurzadzenia);
                if (!agrp.Equals(""))
                {
                    if (!agrp.Contains("'"))
                    {
                        agrp = "'" + agrp + "'";
                    }
                    koniecap = koniecap + " and (select top 1 1 from S_Grupy_Produkcyjne as pp where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + agrp + "))=1";
                    konieceap = konieceap + " and (select top 1 1 from S_Grupy_Produkcyjne as pp where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + agrp + "))=1";
                }

                // The rodzaj filter is added in both branches. This setting only decides whether
                // products must also have a Produkty_parametry row with act_Ewydawka not equal to
                // 0.
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                {
                    koniecap = koniecap + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                    konieceap = konieceap + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";

                    var wagarodzaj = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!wagarodzaj.Equals(""))
                    {
                        if (!wagarodzaj.Contains("'"))
                        {
                            wagarodzaj = "'" + wagarodzaj + "'";
                        }
                        koniecap = koniecap + " and p.rodzaj in(" + wagarodzaj + ")";
                        konieceap = konieceap + " and p.rodzaj in(" + wagarodzaj + ")";
                    }
                }
                else
                {
                    var wagarodzaj = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!wagarodzaj.Equals(""))
                    {
                        if (!wagarodzaj.Contains("'"))
                        {
                            wagarodzaj = "'" + wagarodzaj + "'";
                        }
                        koniecap = koniecap + " and p.rodzaj in(" + wagarodzaj + ")";
                        konieceap = konieceap + " and p.rodzaj in(" + wagarodzaj + ")";
                    }
                }


                // When the value under key pma176 is set, it is turned into a production group id
                // and products are limited to that group. If pma177 is also "1", products of
                // rodzaj 'T' pass as well. The id is inserted into the SQL without quotes.
                var grasoCS = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                var grasoCSS = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");
                if (!grasoCS.Equals(""))
                {
                    var grprodsid = zms.SYS_GrProdID(user, g, idurzadzenia, grasoCS);
                    if (grasoCSS.Equals("1"))
                    {
                        koniecap = koniecap + " and (p.id_grprod=" + grprodsid + " or p.rodzaj='T')";
                        konieceap = konieceap + " and (p.id_grprod=" + grprodsid + " or p.rodzaj='T')";
                    }
                    else
                    {
                        koniecap = koniecap + " and (p.id_grprod=" + grprodsid + "   )";
                        konieceap = konieceap + " and (p.id_grprod=" + grprodsid + "   )";
                    }
                }


                // Builds the IN list for route names. Apostrophes are doubled first, then each
                // comma becomes ','. So R1,R2 turns into 'R1','R2', and O'K turns into 'O''K'. The
                // list is built even for an empty kier_skrot, giving '', but it is used only when
                // kier_skrot is non-empty.
                var wagakier = kier_skrot;
                if (kier_skrot.Contains(","))
                {
                    wagakier = "'" + zmr.ReplaceAmrykany(kier_skrot).Replace("'", "''").Replace(",", "','") + "'";
                }
                else
                {
                    wagakier = "'" + zmr.ReplaceAmrykany(kier_skrot).Replace("'", "''") + "'";
                }

                if (!kier_skrot.Equals(""))
                {

                    // The order side matches the route through the driver row's kier_id column for
                    // this kurs. dzk comes from a left join, so orders without a driver row fail
                    // this test. The issue-document side compares dz.id_trasy directly.
                    koniecap = koniecap + @" and (select top 1 1 from [S_trasyzam] as kie where dzk.kier_id" + zmr.ReplaceAmrykany(kurs) + @"= kie.ID_KierTr and [NAZWA_TRASY] in (" + wagakier + "))=1";
                    konieceap = konieceap + @" and (select top 1 1 from [S_trasyzam] as kie where dz.id_trasy= kie.ID_KierTr and [NAZWA_TRASY]  in (" + wagakier + "))=1";
                }

                // The group name has its apostrophes doubled and is compared by equality, so only
                // one contractor group can be selected here.
                if (!grkontr.Equals(""))
                {
                    koniecap = koniecap + @" and (select top 1 1 from [S_Grupy_Kontrahentow] as gk inner join kontrahenci as k on gk.id_GrKonh=k.id_gr_konh where dz.konh_id=k.konh_id and gk.[Grupa_Konh] = '" + zmr.ReplaceAmrykany(grkontr).Replace("'", "''") + "')=1";
                    konieceap = konieceap + @" and (select top 1 1 from [S_Grupy_Kontrahentow] as gk inner join kontrahenci as k on gk.id_GrKonh=k.id_gr_konh where dz.konh_id=k.konh_id and gk.[Grupa_Konh] = '" + zmr.ReplaceAmrykany(grkontr).Replace("'", "''") + "')=1";
                }

                // Placeholders: {0} is unused; {1} is the kurs suffix; {2} is the product
                // abbreviation with apostrophes doubled; {3} and {4} are the one-day conditions on
                // Dz.DATA and Dz.ddout_data_wyst; {5} is koniecap and {6} is konieceap. The
                // pb1.Pskr() column is concatenated in before formatting. zam is the ordered text,
                // or '-' when nothing was ordered. wyd is ordered minus the dok_dd, dok_rw,
                // dok_dar and dok_fwe sums; for example, 10 ordered with 4 and 1 issued gives 5.
                // dok maps tryb 0..5 to fak, dd, par, rw, fwe and dar, and anything else to ???.
                // bylowydanie counts the issue tables with any line, from 0 to 4. Any literal
                // brace must be doubled.
                var zlecenie = string.Format(@"Select 
                             konh_naz_skrot
                            ,konh_kod
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{1}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[" + pb1.Pskr() + @"] = '{2}' 
                                      {3}
                                      {5}
                                      ),'-')  as zam
                            ,replace(cast(
                            isnull((select round(sum(dzz.ilosc{1}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[" + pb1.Pskr() + @"] = '{2}' 
                                      {3}
                                      {5}
                                      ) ,0)  
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[" + pb1.Pskr() + @"] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}'
                                      {4}
                                      {6}
                                    ) ,0)  
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[" + pb1.Pskr() + @"] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[" + pb1.Pskr() + @"] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[" + pb1.Pskr() + @"] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)
                             as nvarchar),'.000000','.0') as wyd
                            ,(select  top 1 
                                (case when tryb=0 then 'fak' else (case when tryb=1 then 'dd' else (case when tryb=2 then 'par' else (case when tryb=3 then 'rw' else (case when tryb=4 then 'fwe' else (case when tryb=5 then 'dar' else '???' end) end) end) end) end) end) 
                                  from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                  left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  inner join Produkty as P on dzz.prod_id=p.prod_id
                                  where dz.konh_id=k.konh_id
                            {3}
                            {5}
                            )  as dok
                            ,0 as wagawydania
                            ,replace(cast(isnull((select top 1 1
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[" + pb1.Pskr() + @"] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}'
                                      {4}
                                      {6}
                                    ) ,0)  
                            +isnull((select top 1 1
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[" + pb1.Pskr() + @"] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)
                            +isnull((select top 1 1
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[" + pb1.Pskr() + @"] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)
                            +isnull((select top 1 1
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[" + pb1.Pskr() + @"] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)
                             as nvarchar),'.000000','.0') as bylowydanie
                        ", "", zmr.ReplaceAmrykany(kurs), zmr.ReplaceAmrykany(prod_skrot).Replace("'", "''"), " and " + zmr.Dat(user, g, idurzadzenia, dzienzlip.Date, "Dz.DATA", dzienzlip.Date), " and " + zmr.Dat(user, g, idurzadzenia, dzienzlip.Date, "Dz.ddout_data_wyst", dzienzlip.Date), koniecap, konieceap);


                // zam1..zam4 repeat the zam subquery but use the week windows {7}..{10} instead of
                // the one-day filter. They do not include koniecap, so the route, group and kind
                // filters do not narrow them. Because of ToLower, "Historia" matches too.
                if (tryb2.ToLower().Equals("historia"))
                {
                    zlecenie = zlecenie + string.Format(@"
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{1}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[" + pb1.Pskr() + @"] = '{2}' 
                                      {7}
                                      ),'-')  as zam1
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{1}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[" + pb1.Pskr() + @"] = '{2}' 
                                      {8}
                                      ),'-')  as zam2
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{1}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[" + pb1.Pskr() + @"] = '{2}' 
                                      {9}
                                      ),'-')  as zam3
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{1}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[" + pb1.Pskr() + @"] = '{2}' 
                                      {10}
                                      ),'-')  as zam4
                        ", "", zmr.ReplaceAmrykany(kurs), zmr.ReplaceAmrykany(prod_skrot).Replace("'", "''"), " and " + zmr.Dat(user, g, idurzadzenia, dzienzlip.Date, "Dz.DATA", dzienzlip.Date), " and " + zmr.Dat(user, g, idurzadzenia, dzienzlip.Date, "Dz.ddout_data_wyst", dzienzlip.Date), koniecap, konieceap, " and " + zmr.Dat(user, g, idurzadzenia, d7.Date, "Dz.DATA", dzienzlipp.Date), " and " + zmr.Dat(user, g, idurzadzenia, d14.Date, "Dz.DATA", d7mm.Date), " and " + zmr.Dat(user, g, idurzadzenia, d21.Date, "Dz.DATA", d14mm.Date), " and " + zmr.Dat(user, g, idurzadzenia, d28.Date, "Dz.DATA", d21mm.Date));
                }
                else
                {
                    // Empty placeholder columns keep the same aliases in both branches, so the
                    // later column list can always name zam1..zam4.
                    zlecenie = zlecenie + string.Format(@",'' as zam1,'' as zam2, '' as zam3,'' as zam4 ");
                }
                // zam_idd is the id of one matching order with a nonzero quantity for this kurs,
                // or 0 when there is none. TOP 1 has no ORDER BY, so when several orders match,
                // the database chooses which id is returned.
                zlecenie = zlecenie + string.Format(@" 
                            ,isnull((select top 1 dz.zam_id
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[" + pb1.Pskr() + @"] = '{2}' 
                                      {3}
                                      {5}
                                      and dzz.ilosc{1}<>0
                                      ) ,0) as zam_idd 
                        ", "", zmr.ReplaceAmrykany(kurs), zmr.ReplaceAmrykany(prod_skrot).Replace("'", "''"), " and " + zmr.Dat(user, g, idurzadzenia, dzienzlip.Date, "Dz.DATA", dzienzlip.Date), " and " + zmr.Dat(user, g, idurzadzenia, dzienzlip.Date, "Dz.ddout_data_wyst", dzienzlip.Date), koniecap, konieceap);
                // trasa is the route name for the driver row of one matching order. Here
                // dok_zam_kierowcy is inner-joined. When no order matches, the id falls back to 0
                // and the name is taken from a route row with ID_KierTr 0, or is null if there is
                // none.
                zlecenie = zlecenie + string.Format(@"
                        ,(select top 1 kie.NAZWA_TRASY from [S_trasyzam] as kie where kie.ID_KierTr=isnull( (select top 1 dzk.kier_id{1}
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    inner join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[" + pb1.Pskr() + @"] = '{2}' 
                                      {3}
                                      {5}
                                      ) ,0)
                         ) as trasa ", "", zmr.ReplaceAmrykany(kurs), zmr.ReplaceAmrykany(prod_skrot).Replace("'", "''"), " and " + zmr.Dat(user, g, idurzadzenia, dzienzlip.Date, "Dz.DATA", dzienzlip.Date), " and " + zmr.Dat(user, g, idurzadzenia, dzienzlip.Date, "Dz.ddout_data_wyst", dzienzlip.Date), koniecap, konieceap);

                // When the user setting uma172 is non-empty, every active contractor is listed
                // whether or not anything was ordered. That list is narrowed only by the
                // contractor's own kier_id column for this kurs and by contractor group. Otherwise
                // tryb decides which contractors appear.
                if (!zms.SYS_Setup_uzytkownia_READ_BN(user, g, idurzadzenia, "uma172").Equals(""))
                {
                    zlecenie = zlecenie + string.Format(@" 
                        from Kontrahenci as k
                        Where k.konh_activ<>0 
                        ");

                    if (!kier_skrot.Equals(""))
                    {
                        zlecenie = zlecenie + @" and (select top 1 1 from [S_trasyzam] as kie where k.kier_id" + zmr.ReplaceAmrykany(kurs) + @"= kie.ID_KierTr and [NAZWA_TRASY] in (" + wagakier + "))=1";
                    }

                    if (!grkontr.Equals(""))
                    {
                        // This group test joins S_Grupy_Kontrahentow directly to the outer
                        // contractor row k rather than going through an order.
                        zlecenie = zlecenie + @" and (select top 1 1 from [S_Grupy_Kontrahentow] as gk where gk.id_GrKonh=k  .id_gr_konh and gk.[Grupa_Konh] = '" + zmr.ReplaceAmrykany(grkontr).Replace("'", "''") + "')=1";
                    }
                }
                else
                {
                    // Mode "całość" in any case lists active contractors whose ordered sum for the
                    // product and day, with every koniecap filter applied, is not zero.
                    if (tryb.ToLower().Equals("całość"))
                    {
                        zlecenie = zlecenie + string.Format(@" 
                        from Kontrahenci as k
                        Where k.konh_activ<>0 
                            and isnull((select round(sum(dzz.ilosc{1}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[" + pb1.Pskr() + @"] = '{2}' 
                                      {3}
                                      {5}
                                      ) ,0) <>0
                        ", "", zmr.ReplaceAmrykany(kurs), zmr.ReplaceAmrykany(prod_skrot).Replace("'", "''"), " and " + zmr.Dat(user, g, idurzadzenia, dzienzlip.Date, "Dz.DATA", dzienzlip.Date), " and " + zmr.Dat(user, g, idurzadzenia, dzienzlip.Date, "Dz.ddout_data_wyst", dzienzlip.Date), koniecap, konieceap);
                    }
                    else
                    {
                        // Shops mode lists active contractors with kartotekakh 'KS' and adds no
                        // order condition. The format arguments are unused because this text has
                        // no placeholders.
                        if (tryb.ToLower().Equals("całośćsklepy"))
                        {
                            zlecenie = zlecenie + string.Format(@" 
                        from Kontrahenci as k
                        Where k.konh_activ<>0 and kartotekakh='KS'
                        ", "", zmr.ReplaceAmrykany(kurs), zmr.ReplaceAmrykany(prod_skrot).Replace("'", "''"), " and " + zmr.Dat(user, g, idurzadzenia, dzienzlip.Date, "Dz.DATA", dzienzlip.Date), " and " + zmr.Dat(user, g, idurzadzenia, dzienzlip.Date, "Dz.ddout_data_wyst", dzienzlip.Date), koniecap, konieceap);
                        }
                        else
                        {
                            // Default mode adds the nonzero-order condition used by "całość", and
                            // the next step adds that the ordered sum must differ from the issued
                            // sum. So a contractor with 10 ordered and 10 issued is dropped, and
                            // one with 10 ordered and 6 issued is kept.
                            zlecenie = zlecenie + string.Format(@" 
                        from Kontrahenci as k
                        Where k.konh_activ<>0 
                            and isnull((select round(sum(dzz.ilosc{1}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[" + pb1.Pskr() + @"] = '{2}' 
                                      {3}
                                      {5}
                                      ) ,0) <>0
                        ", "", zmr.ReplaceAmrykany(kurs), zmr.ReplaceAmrykany(prod_skrot).Replace("'", "''"), " and " + zmr.Dat(user, g, idurzadzenia, dzienzlip.Date, "Dz.DATA", dzienzlip.Date), " and " + zmr.Dat(user, g, idurzadzenia, dzienzlip.Date, "Dz.ddout_data_wyst", dzienzlip.Date), koniecap, konieceap);
                            // The issued side adds the same four tables that wyd subtracts, so a
                            // contractor stays in the list exactly when its wyd column would not
                            // be zero.
                            zlecenie = zlecenie + string.Format(@"
                            and isnull((select round(sum(dzz.ilosc{1}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[" + pb1.Pskr() + @"] = '{2}' 
                                      {3}
                                      {5}
                                      ) ,0) <>
                        isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[" + pb1.Pskr() + @"] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)  
                        +isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[" + pb1.Pskr() + @"] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0) 
                        +isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[" + pb1.Pskr() + @"] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0) 
                        +isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[" + pb1.Pskr() + @"] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0) 
                        ", "", zmr.ReplaceAmrykany(kurs), zmr.ReplaceAmrykany(prod_skrot).Replace("'", "''"), " and " + zmr.Dat(user, g, idurzadzenia, dzienzlip.Date, "Dz.DATA", dzienzlip.Date), " and " + zmr.Dat(user, g, idurzadzenia, dzienzlip.Date, "Dz.ddout_data_wyst", dzienzlip.Date), koniecap, konieceap);
                        }
                    }
                }



                // KodKierUKL and konh_numer are unqualified and are resolved from the outer FROM,
                // which holds only Kontrahenci k.
                zlecenie = zlecenie + string.Format(@"
                        order by KodKierUKL,konh_numer");


                // Each of the thirteen names is one alias selected above. Any column added to the
                // query needs its alias added here too.
                string[] kolumny = { "konh_naz_skrot", "konh_kod", "zam", "wyd", "dok", "wagawydania", "zam1", "zam2", "zam3", "zam4", "bylowydanie", "zam_idd", "Trasa" };
                // A failure while running the query is logged with the same prefix as a build
                // failure and also returns "Błąd", so a caller sees no difference between the two.
                try
                {
                    return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zlecenie, kolumny, "#", "!@$!");
                }
                catch (Exception Ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Produkty_szczegoly" + Ex.ToString());
                    return "Błąd";
                }
            }
            catch (Exception Ex)
            {
                // Reached by parse errors and by null-input exceptions raised while the query text
                // is being assembled.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Produkty_szczegoly" + Ex.ToString());
                return "Błąd";
            }
        }
    }
}
