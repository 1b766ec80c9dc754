/*
 * Builds one SQL query that lists products whose prod_on is nonzero, with their ordered and issued
 * quantities for one contractor on one day, runs it through pb1.SQL_SelectStr_pusta and returns
 * that call's string. The method first logs and checks its inputs. It then collects two filter
 * fragments: zabezp1 goes into every order subquery and zabezp2 into every issue-document
 * subquery. Next it appends a select list whose extra columns depend on tryb2, a row filter chosen
 * by tryb, product-level restrictions read from settings, and the ordering. Exceptions raised
 * while parsing, building or running the query are caught, and "Błąd" is returned instead.
 */
using System;
using System.Web.Services;
using System.Data.SqlClient;
using System.Web.Script.Serialization;
using System.Linq;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;

namespace welrotix
{
    /// <summary>
    /// Summary description for ws_wydawka
    /// </summary>
    public partial class ws_wydawka : System.Web.Services.WebService
    {
        /// <summary>
        /// konh_skrot is matched against Kontrahenci.konh_naz_skrot. dzienYYYYMMDD picks the day.
        /// kurs becomes a column-name suffix and the zmiany_nr value. The optional kier_skrot,
        /// GrupaKon and zamid narrow the counted documents. tryb chooses which products are listed,
        /// and tryb2 chooses the extra columns. user, g and idurzadzenia are passed unchanged to
        /// every helper call. An empty string turns off each optional filter. A null kier_skrot,
        /// GrupaKon, zamid, tryb, tryb2 or Grupaprod throws when it is used.
        /// </summary>
        [WebMethod]
        public string Wypisz_Zam_Kontrahenci_szczegoly(string user, string g, string idurzadzenia, string kurs, string kier_skrot, string konh_skrot, string tryb, string dzienYYYYMMDD, string zamid, string tryb2, string Grupaprod, string GrupaKon)
        {
            // Parse, validation and null errors raised anywhere in the build end in the outer
            // catch, so the caller gets the text Błąd rather than an exception.
            try
            {
                // The method name is joined to each value with no separator, so zamid "42" is
                // passed as Wypisz_Zam_Kontrahenci_szczegoly42. These three calls run before any
                // validation, so they also happen for input that is rejected afterwards.
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_Zam_Kontrahenci_szczegoly" + dzienYYYYMMDD);
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_Zam_Kontrahenci_szczegoly" + konh_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_Zam_Kontrahenci_szczegoly" + zamid);
                // With the invariant culture, only the exact yyyy-MM-dd shape with dashes is
                // accepted. Any other shape throws FormatException, which is handled by the outer
                // catch. Later code uses only dzien.Date.
                DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                // kurs is spliced unquoted into column names such as dzz.ilosc{kurs} and
                // dzk.kier_id{kurs}, so only letters, digits and underscores are allowed. An empty
                // kurs passes, because All on an empty string is true, and selects the plain ilosc
                // and kier_id columns. A null kurs skips this check. IsLetterOrDigit also accepts
                // non-ASCII letters.
                if (kurs != null && !kurs.All(c => char.IsLetterOrDigit(c) || c == '_'))
                    throw new ArgumentException("kurs");
                // These offsets feed the history columns as four adjacent seven-day windows. zam1
                // covers day-7 to day-1, zam2 day-14 to day-8, zam3 day-21 to day-15 and zam4
                // day-28 to day-22. None of them includes dzien itself. The Od/Do suffixes do not
                // follow the pairing used later: dzien1BDo (-8) closes the zam2 window, not the
                // zam1 window.
                DateTime dzien1A = dzien.AddDays(-1);
                DateTime dzien1BOd = dzien.AddDays(-7);
                DateTime dzien1BDo = dzien.AddDays(-8);
                DateTime dzien2AOd = dzien.AddDays(-14);
                DateTime dzien2ADo = dzien.AddDays(-15);
                DateTime dzien2BOd = dzien.AddDays(-21);
                DateTime dzien2BDo = dzien.AddDays(-22);
                DateTime dzien3Od = dzien.AddDays(-28);//standardowe mozliwości
                // zabezp1 is inserted as {5} into the dok_zam subqueries, where the alias dzk
                // exists. zabezp2 is inserted as {6} into the dok_fak, dok_dd, dok_rw, dok_dar and
                // dok_fwe subqueries, which have no dzk. That is why the route condition is
                // written differently for each fragment.
                string zabezp1 = "";
                string zabezp2 = "";

                // An empty result means no grupa6 restriction. A value without any single quote is
                // wrapped as one literal, so ABC becomes 'ABC', while an unquoted A,B becomes the
                // single value 'A,B'. A value that already contains quotes is inserted unchanged,
                // so a multi-value list must arrive quoted and comma-separated.
                string grupy = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                if (!grupy.Equals(""))
                {
                    if (!grupy.Contains("'"))
                        grupy = "'" + grupy + "'";
                    // The clause refers to the outer product alias p, so inside the subqueries it
                    // only turns the sums of excluded products into NULL, which isnull turns into
                    // 0. The products themselves are removed from the list by the same restriction
                    // added again near the end of the WHERE.
                    zabezp1 += " and p.grupa6 in (" + grupy + ")";
                    zabezp2 += " and p.grupa6 in (" + grupy + ")";
                }
                // The same quoting rule applies to the production-group list.
                string grupy1 = SYS_GrupaProd_s_waga(user, g, idurzadzenia);
                if (!grupy1.Equals(""))
                {
                    if (!grupy1.Contains("'"))
                        grupy1 = "'" + grupy1 + "'";
                    // top 1 1 yields 1 when the product's id_grprod has an S_Grupy_Produkcyjne row
                    // with a non-empty Grupa_w_Zam in the list. When there is no such row the
                    // subquery is NULL, NULL=1 is not true, and the row is filtered out.
                    zabezp1 += " and (select top 1 1 from S_Grupy_Produkcyjne as pp where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + grupy1 + "))=1";
                    zabezp2 += " and (select top 1 1 from S_Grupy_Produkcyjne as pp where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + grupy1 + "))=1";
                }

                // Placeholder map for the templates below: {0} kier_skrot, {1} kurs, {2}
                // konh_skrot, {3} the day condition on Dz.DATA for orders, {4} the day condition
                // on Dz.ddout_data_wyst for issue documents, {5} zabezp1, {6} zabezp2, and in
                // history mode {7} to {10} the four window conditions. Any literal brace added to
                // a template must be doubled for string.Format.
                string zapytanie;
                // Only the exact text "1" for this setting adds the act_Ewydawka requirement. The
                // same setting is read again when the product-level filter is built.
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie") == "1")
                {
                    // The product must have at least one Produkty_parametry row with a nonzero
                    // act_Ewydawka.
                    zabezp1 += " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                    zabezp2 += " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";

                    // Both branches apply the rodzaj list the same way, with the same quoting rule
                    // as the group lists. The only difference between the branches is the
                    // act_Ewydawka clause above.
                    string rodzaje = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!rodzaje.Equals(""))
                    {
                        if (!rodzaje.Contains("'"))
                            rodzaje = "'" + rodzaje + "'";
                        zabezp1 = zabezp1 + " and p.rodzaj in(" + rodzaje + ")";
                        zabezp2 = zabezp2 + " and p.rodzaj in(" + rodzaje + ")";
                    }
                }
                else
                {
                    string rodzaje = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!rodzaje.Equals(""))
                    {
                        if (!rodzaje.Contains("'"))
                            rodzaje = "'" + rodzaje + "'";
                        zabezp1 = zabezp1 + " and p.rodzaj in(" + rodzaje + ")";
                        zabezp2 = zabezp2 + " and p.rodzaj in(" + rodzaje + ")";
                    }
                }
                // When set, orders are matched through the dok_zam_kierowcy column named kier_id
                // plus kurs. For example, kurs "2" gives dzk.kier_id2, which is compared with
                // S_trasyzam.ID_KierTr for the route whose NAZWA_TRASY equals kier_skrot. dzk
                // comes from a left join, so an order without a dok_zam_kierowcy row has NULL
                // there and is not counted.
                if (!kier_skrot.Equals(""))
                {
                    zabezp1 += " and (select top 1 1 from [S_trasyzam] as kie where dzk.kier_id" + zmr.ReplaceAmrykany(kurs) + "= kie.ID_KierTr and [NAZWA_TRASY] = '" + zmr.ReplaceAmrykany(kier_skrot) + "')=1";
                    // Issue documents carry their route directly in dz.id_trasy, so no dzk join is
                    // needed here.
                    zabezp2 += " and (select top 1 1 from [S_trasyzam] as kie where dz.id_trasy= kie.ID_KierTr and [NAZWA_TRASY] = '" + zmr.ReplaceAmrykany(kier_skrot) + "')=1";
                }
                // Keeps only documents whose contractor belongs to the Kontrahenci group named
                // GrupaKon, found through kontrahenci.id_gr_konh and
                // S_Grupy_Kontrahentow.Grupa_Konh.
                if (!GrupaKon.Equals(""))
                {
                    zabezp1 += " and (select top 1 1 from [S_Grupy_Kontrahentow] as gk inner join kontrahenci as k on gk.id_GrKonh=k.id_gr_konh where dz.konh_id=k.konh_id and gk.[Grupa_Konh] = '" + zmr.ReplaceAmrykany(GrupaKon) + "')=1";
                    zabezp2 += " and (select top 1 1 from [S_Grupy_Kontrahentow] as gk inner join kontrahenci as k on gk.id_GrKonh=k.id_gr_konh where dz.konh_id=k.konh_id and gk.[Grupa_Konh] = '" + zmr.ReplaceAmrykany(GrupaKon) + "')=1";
                }
                if (!zamid.Equals(""))
                {
                    // Parsing to long means only a formatted integer reaches the SQL: " 0042"
                    // becomes 42. Text that is not a number throws FormatException, and a value
                    // too large for long throws OverflowException. Both are handled by the outer
                    // catch.
                    long zamidNr = long.Parse(zamid, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture);
                    // The same order id also limits the issue-document subqueries through their
                    // own dz.zam_id.
                    zabezp1 += " and dz.zam_id=" + zamidNr.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    zabezp2 += " and dz.zam_id=" + zamidNr.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }


                // zam is the ordered sum of dzz.ilosc{kurs}, or '-' when no order line matches.
                // wyd is the ordered sum minus the quantities in the column named by polewydanie1
                // from invoices (only zbiorcza=0), dd, rw, dar and fwe documents whose zmiany_nr
                // equals kurs. For example, ordered 10, invoiced 3 and dd 2 give 5. bylowydanie
                // counts how many of those five document kinds have any line, from 0 to 5. The
                // replace turns text ending in .000000 into .0.
                zapytanie = string.Format(@"Select 
                            " + pb1.Pskr() + @" as prod_naz_skrot
                            ,p.prod_nazwa_id
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{1}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      {3}
                                      {5}
                                      ),'-')  as zam
                            ,replace(cast(
                            isnull((select round(sum(dzz.ilosc{1}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      {3}
                                      {5}
                                      ) ,0)  
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_fak] as dz inner join [dok_fak_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id and zbiorcza=0
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0)  
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0)  
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0)  
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0) as nvarchar),'.000000','.0') as wyd
                            ,replace(cast(
                            isnull((select top 1 1
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0)  
                            +isnull((select top 1 1
                                    from  [dok_fak] as dz inner join [dok_fak_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id and zbiorcza=0
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)
                            +isnull((select top 1 1
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)
                            +isnull((select top 1 1
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0)  
                            +isnull((select top 1 1
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0) as nvarchar),'.000000','.0') as bylowydanie
                        ", zmr.ReplaceAmrykany(kier_skrot), zmr.ReplaceAmrykany(kurs), zmr.ReplaceAmrykany(konh_skrot), " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date), " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date), zabezp1, zabezp2);

                // When a Produkty_parametry2 row with id_parametru 26 and a nonzero wartoscl
                // exists, prod_kod_ean becomes the literal '!!!!!!' and wagawydania carries that
                // wartoscl. Otherwise the product's own EAN and 0 are returned. If several such
                // rows exist, top 1 without an order by returns any one of them.
                zapytanie = zapytanie + string.Format(@"
                            ,isnull((select top 1 '!!!!!!' from Produkty_parametry2 as pp where pp.prod_id=p.prod_id and pp.id_parametru=26 and wartoscl!=0),p.prod_kod_ean) as prod_kod_ean
                            ,isnull((select top 1 wartoscl from Produkty_parametry2 as pp where pp.prod_id=p.prod_id and pp.id_parametru=26 and wartoscl!=0),0) as wagawydania
                        ", zmr.ReplaceAmrykany(kier_skrot), zmr.ReplaceAmrykany(kurs), zmr.ReplaceAmrykany(konh_skrot), " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date), " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date), zabezp1, zabezp2);

                // The substring match is case-insensitive, so any tryb2 containing historia
                // selects the history columns. Both branches emit zam1 to zam4 and wydkg, so the
                // result always has the same column set.
                if (tryb2.ToLower().Contains("historia"))//historia
                {
                    // Each history column sums the orders for one seven-day window, {7} to {10}.
                    // These sums use only the contractor and window conditions: zabezp1 is not
                    // inserted, so the group, route, contractor-group and zamid filters do not
                    // limit them. An empty window shows '-'.
                    zapytanie = zapytanie + string.Format(@"
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{1}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      {7}
                                      ),'-')  as zam1
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{1}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      {8}
                                      ),'-')  as zam2
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{1}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      {9}
                                      ),'-')  as zam3
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{1}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      {10}
                                      ),'-')  as zam4
                        ", zmr.ReplaceAmrykany(kier_skrot), zmr.ReplaceAmrykany(kurs), zmr.ReplaceAmrykany(konh_skrot), " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date), " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date), zabezp1, zabezp2,
                    " and " + zmr.Dat(user, g, idurzadzenia, dzien1BOd.Date, "Dz.DATA", dzien1A.Date), " and " + zmr.Dat(user, g, idurzadzenia, dzien2AOd.Date, "Dz.DATA", dzien1BDo.Date),
                    " and " + zmr.Dat(user, g, idurzadzenia, dzien2BOd.Date, "Dz.DATA", dzien2ADo.Date), " and " + zmr.Dat(user, g, idurzadzenia, dzien3Od.Date, "Dz.DATA", dzien2BDo.Date));
                    // Blank wydkg in history mode keeps the column list complete.
                    zapytanie = zapytanie + string.Format(@" ,'' as wydkg");

                }
                else//wydającego
                {
                    // Blank history columns in the issue mode keep the same column set as the
                    // history branch.
                    zapytanie = zapytanie + string.Format(@" ,'' as zam1,'' as zam2,'' as zam3,'' as zam4
                        ");

                    // wydkg always sums the fixed column ilosc_zwazona, not the polewydanie1
                    // column, over the five issue-document kinds and adds them rather than
                    // subtracting. For example, invoice 1.2 plus dd 0.8 gives 2.0 before
                    // formatting.
                    zapytanie = zapytanie + string.Format(@"
                            ,replace(cast(
                            isnull((select round(sum(dzz.ilosc_zwazona),3)
                                    from  [dok_fak] as dz inner join [dok_fak_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id and zbiorcza=0
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0)  
                            +isnull((select round(sum(dzz.ilosc_zwazona),3)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0)  
                            +isnull((select round(sum(dzz.ilosc_zwazona),3)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)
                            +isnull((select round(sum(dzz.ilosc_zwazona),3)
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0)  
                            +isnull((select round(sum(dzz.ilosc_zwazona),3)
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0) as nvarchar),'.000000','.0') as wydkg
                        ", zmr.ReplaceAmrykany(kier_skrot), zmr.ReplaceAmrykany(kurs), zmr.ReplaceAmrykany(konh_skrot), " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date), " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date), zabezp1, zabezp2);

                }


                // nic is a constant empty column; it is also named in wys_kol.
                zapytanie = zapytanie + string.Format(@" ,'' as nic");
                // Every later condition starts with "and", so it joins this WHERE.
                zapytanie = zapytanie + string.Format(@"
                        from Produkty as p 
                        Where p.prod_on<>0");

                // The comparison uses the lower-cased tryb, so any letter case works. "całośćall"
                // adds no row filter, so every product that passes the later restrictions is
                // listed, even with nothing ordered or issued.
                if (!tryb.ToLower().Equals("całośćall"))
                {
                    if (tryb.ToLower().Equals("całość"))
                    {
                        // Keeps a product when its ordered sum or any of the five issued sums is
                        // nonzero. For example, ordered 0 and dd 2 is kept, and all zeros is
                        // dropped. These sums already include zabezp1 and zabezp2, so the
                        // configured restrictions affect which rows survive.
                        zapytanie = zapytanie + string.Format(@"
                                  and (
                                      isnull((select round(sum(dzz.ilosc{1}),3)
                                          from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                          left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                          inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                          where dzz.prod_id=p.prod_id
                                            and k.[konh_naz_skrot] = '{2}' 
                                            {3}
                                            {5}
                                            ) ,0) <>0
                                          or isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                          from  [dok_fak] as dz inner join [dok_fak_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                          inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                          where dzz.prod_id=p.prod_id and zbiorcza=0
                                            and k.[konh_naz_skrot] = '{2}' 
                                            and dz.zmiany_nr='{1}' 
                                            {4}
                                            {6}
                                          ) ,0)<>0  
                                          or isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                          from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                          inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                          where dzz.prod_id=p.prod_id
                                            and k.[konh_naz_skrot] = '{2}' 
                                            and dz.zmiany_nr='{1}' 
                                            {4}
                                            {6}
                                          ) ,0)<>0  
                                      or isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                          from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                          inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                          where dzz.prod_id=p.prod_id
                                            and k.[konh_naz_skrot] = '{2}' 
                                            and dz.zmiany_nr='{1}' 
                                            {4}
                                            {6}
                                            ) ,0)<>0
                                      or isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                          from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                          inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                          where dzz.prod_id=p.prod_id
                                            and k.[konh_naz_skrot] = '{2}' 
                                            and dz.zmiany_nr='{1}' 
                                            {4}
                                            {6}
                                          ) ,0)<>0  
                                      or isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                          from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                          inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                          where dzz.prod_id=p.prod_id
                                            and k.[konh_naz_skrot] = '{2}' 
                                            and dz.zmiany_nr='{1}' 
                                            {4}
                                            {6}
                                          ) ,0)<>0  
                                  )
                              ", zmr.ReplaceAmrykany(kier_skrot), zmr.ReplaceAmrykany(kurs), zmr.ReplaceAmrykany(konh_skrot), " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date), " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date), zabezp1, zabezp2);
                    }
                    else
                    {
                        // First condition of the default mode: the ordered sum must differ from dd
                        // + rw + dar + fwe. Invoices are not part of this sum. For example,
                        // ordered 10 with dd 10 gives 10<>10, which is false, so the product is
                        // dropped. Ordered 10 with only an invoice of 10 gives 10<>0, which is
                        // true, so the product goes on to the next test.
                        zapytanie = zapytanie + string.Format(@"
                            and isnull((select round(sum(dzz.ilosc{1}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      {3}
                                      {5}
                                      ) ,0) <>
                        isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)  
                        +isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0) 
                        +isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0) 
                        +isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0) 

                        ", zmr.ReplaceAmrykany(kier_skrot), zmr.ReplaceAmrykany(kurs), zmr.ReplaceAmrykany(konh_skrot), " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date), " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date), zabezp1, zabezp2);

                        // Drops products whose remaining quantity (ordered minus all five kinds,
                        // invoices included) is exactly 0 while at least one issue line exists.
                        // For example, ordered 10 with an invoice of 10 gives remaining 0 and an
                        // existing line, so the product is dropped. Ordered 10 with an invoice of
                        // 4 gives remaining 6, so it is kept. Ordered 0 with dd 3 passes both
                        // tests and is listed with a remaining of -3.
                        zapytanie = zapytanie + string.Format(@" 
                            and 
                            not (
                            isnull((select round(sum(dzz.ilosc{1}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      {3}
                                      {5}
                                      ) ,0)  
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_fak] as dz inner join [dok_fak_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id and zbiorcza=0
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0)  
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0)  
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0)  
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0) =0
                            and 
                            isnull((select top 1 1
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0)  
                            +isnull((select top 1 1
                                    from  [dok_fak] as dz inner join [dok_fak_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id and zbiorcza=0
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)
                            +isnull((select top 1 1
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)
                            +isnull((select top 1 1
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0)  
                            +isnull((select top 1 1
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0) <>0
                            )
                         ", zmr.ReplaceAmrykany(kier_skrot), zmr.ReplaceAmrykany(kurs), zmr.ReplaceAmrykany(konh_skrot), " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date), " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date), zabezp1, zabezp2);
                    }
                }


                // The group restrictions are applied again, this time to the product rows
                // themselves; the earlier fragments only zeroed the sums. Each helper is called a
                // second time here, and the same quoting rule applies.
                string grupy2 = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                if (!grupy2.Equals(""))
                {
                    if (!grupy2.Contains("'"))
                        grupy2 = "'" + grupy2 + "'";
                    zapytanie = zapytanie + " and p.grupa6 in (" + grupy2 + ")";
                }
                string grupy3 = SYS_GrupaProd_s_waga(user, g, idurzadzenia);
                if (!grupy3.Equals(""))
                {
                    if (!grupy3.Contains("'"))
                        grupy3 = "'" + grupy3 + "'";
                    zapytanie = zapytanie + " and (select top 1 1 from S_Grupy_Produkcyjne as pp where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + grupy3 + "))=1";
                }

                // The act_Ewydawka requirement now filters the listed rows. Above, it only
                // affected which quantities were summed.
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                {
                    zapytanie += " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                    string rodzaje = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!rodzaje.Equals(""))
                    {
                        if (!rodzaje.Contains("'"))
                            rodzaje = "'" + rodzaje + "'";
                        zapytanie = zapytanie + " and p.rodzaj in(" + rodzaje + ")";
                        zabezp2 = zabezp2 + " and p.rodzaj in(" + rodzaje + ")";
                    }
                }
                else
                {
                    string rodzaje = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!rodzaje.Equals(""))
                    {
                        if (!rodzaje.Contains("'"))
                            rodzaje = "'" + rodzaje + "'";
                        zapytanie = zapytanie + " and p.rodzaj in(" + rodzaje + ")";
                        zabezp2 = zabezp2 + " and p.rodzaj in(" + rodzaje + ")";
                    }
                    else
                    {
                        // With no rodzaj list and the setting not equal to "1", only products with
                        // rodzaj 'P' are listed. With the setting equal to "1" and no list, no
                        // rodzaj filter is added.
                        zapytanie += " and (p.rodzaj='P')";
                    }
                }

                // pma176 names a production group. zms.SYS_GrProdID's result is compared unquoted
                // with p.id_grprod. When pma177 is exactly "1", products with rodzaj 'T' are also
                // admitted whatever their group.
                string pma11 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                string odtwdrzewie = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");
                if (!pma11.Equals(""))
                {
                    string kidl_cesarski = zms.SYS_GrProdID(user, g, idurzadzenia, pma11);
                    if (odtwdrzewie.Equals("1"))
                        zapytanie += " and (p.id_grprod=" + kidl_cesarski + "   or p.rodzaj='T')";
                    else
                        zapytanie += " and (p.id_grprod=" + kidl_cesarski + "   )";
                }

                // Grupaprod equal to empty or to wszystkie in any letter case adds no filter.
                if (!Grupaprod.Equals("")&&!Grupaprod.ToLower().Equals("wszystkie"))
                {
                    // Single quotes are doubled before the name is embedded. A name with no
                    // matching Grupa_w_Zam makes isnull return 0, so only products whose id_grprod
                    // is 0 remain.
                    zapytanie += " and (p.id_grprod=isnull((select top 1 id_grprod from S_Grupy_Produkcyjne where Grupa_w_Zam<>'' and Grupa_w_Zam='"+Grupaprod.Replace("'", "''")+@"'),0))";
                }

                // prod_numer_id is not in the select list; it is read from Produkty for the
                // ordering.
                zapytanie = zapytanie + string.Format(@"
                        order by prod_numer_id");

                // Each name here is an alias built above. Renaming or adding an alias in the query
                // means changing this list to match.
                string[] wys_kol = { "prod_naz_skrot", "prod_nazwa_id", "zam", "wyd", "wydkg", "nic", "prod_kod_ean", "wagawydania", "zam1", "zam2", "zam3", "zam4", "bylowydanie" };
                // The query, the column list and the literals "#" and "!@$!" are passed to
                // pb1.SQL_SelectStr_pusta, and its string becomes the web method's result.
                // Exceptions it raises are handled just below rather than in the outer catch.
                try { return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zapytanie, wys_kol, "#", "!@$!"); }
                catch (Exception ex1)
                {
                    // The full exception text is passed to pb1.dologuBłądIU under the method's own
                    // name. The return value "Błąd" is the same as in the outer catch, so a caller
                    // cannot tell a failed run from a failed build.
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Zam_Kontrahenci_szczegoly" + ex1.ToString());
                    return "Błąd";
                }
            }
            catch (Exception ex)//zabezpieczenie biblio
            {
                // This label reads Wypisz_Kontrahenci_szczegoly, unlike the method name. This
                // catch handles the date, kurs and zamid parse failures and the null-argument
                // exceptions raised while the query is built.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Kontrahenci_szczegoly"+ex.ToString());
                return "Błąd";
            }
        }
    }
}
