/*
 * Two web methods return "#"-joined pick lists for one day: route names, and contractor group
 * names optionally limited to one route. Each method checks the token, parses the day and rejects
 * a kurs containing anything but letters, digits and underscore. Unless tryb is "całość", each
 * then requires a nonzero ordered quantity under the product-group, kind and setting-based
 * filters. "niewydane" further requires that the counts of order lines and issue-document lines
 * differ, and "niewydane_0" requires that their quantities differ. Both lists always end with a
 * fixed entry that stands for no filter.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using System.Globalization;
using System.Runtime.Remoting.Messaging;
using System.ServiceModel.Description;
using System.Web.Configuration;
using System.Security.Policy;
using System.ServiceModel.Configuration;
using Microsoft.Win32;


namespace welrotix
{
    public partial class ws_wydawka : System.Web.Services.WebService
    {

        /// <summary>
        /// Wypisz nazwy tras, z filtrowaniem
        /// </summary>
        /// <param name="tryb">całość, wydane, niewydane</param>
        /// <param name="prod_skrot">produkty- po przecinku</param>
        /// <returns>nazwa_trasy,....,#</returns>
        [WebMethod]
        public string Wypisz_trasy_nazwa2(string user, string g, string idurzadzenia, string kurs, string dzienYYYYMMDD, string tryb, string prod_skrot)
        {
            // Every exception, including a day not in exact yyyy-MM-dd form or a null tryb or
            // prod_skrot, is logged and answered with "Błąd".
            try
            {
                // A failed token check returns "Błąd" before any parameter is parsed.
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false)
                    return "Błąd";
                DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", CultureInfo.InvariantCulture);


                // kurs is appended to column names, so any character other than a letter, digit or
                // underscore rejects the whole call instead of being removed. A null kurs passes
                // this check.
                if (kurs != null && kurs.Any(c => !char.IsLetterOrDigit(c) && c != '_'))
                    return "Błąd";

                // Only routes with a negative ID_KierTr and active = -1 are candidates. With tryb
                // "całość" nothing else is added, so the day and product have no effect on the
                // list.
                string SQL1 = "Select t.[nazwa_trasy] from S_trasyzam as t WHERE t.ID_KierTr<0 and t.active=-1 ";

                // tryb is compared case-sensitively here. Any value other than "całość",
                // "niewydane" and "niewydane_0", such as "wydane", receives only the nonzero-order
                // condition.
                if (tryb.Equals("całość") == false)
                {

                    // Opens a correlated subquery that sums ordered quantities for the route's
                    // driver rows on the day. It stays open until the ),0)<> 0 step below, so
                    // every condition appended in between belongs inside it and refers to its dz,
                    // dzz, dzk and p.
                    SQL1 = SQL1 + " and  isnull((select sum(dzz.ilosc" + kurs + ")";

                    SQL1 += " from [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id = dzz.zam_id inner join produkty as p on p.prod_id= dzz.prod_id";
                    SQL1 += " left join [dok_zam_kierowcy] as dzk on dz.zam_id = dzk.zam_id";
                    SQL1 += " where dzk.kier_id" + kurs + "= t.ID_KierTr";

                    // Only order lines with a positive quantity for this kurs are summed.
                    SQL1 = SQL1 + " and dzz.ilosc" + kurs + ">0";
                    SQL1 = SQL1 + " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date);

                    // The whole prod_skrot, with apostrophes doubled, becomes a single literal
                    // inside IN. A comma-separated value is therefore matched as one product name,
                    // not split into several.
                    if (prod_skrot.Equals("") == false)
                    {
                        SQL1 = SQL1 + " and p.prod_naz_skrot in ('" + prod_skrot.Replace("'", "''") + "')";
                        SQL1 = SQL1 + " and p.prod_naz_skrot in ('" + prod_skrot.Replace("'", "''") + "')";
                    }

                    // A value without an apostrophe is quoted as one name, and one that already
                    // has apostrophes is used as the IN list unchanged; an empty value adds
                    // nothing.
                    String SQLA_grup_ASO_s_waga7pcs23 = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                    if (SQLA_grup_ASO_s_waga7pcs23.Equals("") == false)
                    {
                        if (SQLA_grup_ASO_s_waga7pcs23.Contains("'") == false)
                            SQLA_grup_ASO_s_waga7pcs23 = "'" + SQLA_grup_ASO_s_waga7pcs23 + "'";
                        SQL1 = SQL1 + " and p.grupa6 in (" + SQLA_grup_ASO_s_waga7pcs23 + ")";
                    }

                    String SQLA_sys_grup_prod = SYS_GrupaProd_s_waga(user, g, idurzadzenia);
                    if (SQLA_sys_grup_prod.Equals("") == false)
                    {
                        if (SQLA_sys_grup_prod.Contains("'") == false)
                            SQLA_sys_grup_prod = "'" + SQLA_sys_grup_prod + "'";
                        // The inner produkty p is tied to the current order line dzz and hides the
                        // outer p, so the production group is checked for each summed line.
                        SQL1 = SQL1 + " and (select top 1 1 from produkty as p inner join S_Grupy_Produkcyjne as pp on p.prod_id=dzz.prod_id  where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + SQLA_sys_grup_prod + "))=1";
                    }

                    // When this setting is "1" and no kind list is returned, no rodzaj condition
                    // is added. The other branch instead falls back to rodzaj 'P'.
                    if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                    {
                        SQL1 = SQL1 + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=dzz.prod_id and pp.act_Ewydawka<>0)=1";

                        String SQLA_sys_Rodzaj = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                        if (SQLA_sys_Rodzaj.Equals("") == false)
                        {
                            if (SQLA_sys_Rodzaj.Contains("'") == false)
                                SQLA_sys_Rodzaj = "'" + SQLA_sys_Rodzaj + "'";
                            SQL1 = SQL1 + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj in(" + SQLA_sys_Rodzaj + "))=1";
                        }

                    }
                    else
                    {

                        // An empty kind list here means only products of rodzaj 'P' are counted.
                        String SQLA_sys_Rodzaj = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                        if (SQLA_sys_Rodzaj.Equals("") == false)
                        {
                            if (SQLA_sys_Rodzaj.Contains("'") == false)
                                SQLA_sys_Rodzaj = "'" + SQLA_sys_Rodzaj + "'";
                            SQL1 = SQL1 + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj in(" + SQLA_sys_Rodzaj + "))=1";
                        }
                        else
                            SQL1 = SQL1 + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj='P')=1";

                    }

                    string SYS_grupa_o_numerze_id, SYS_grupa_o_TransOpak;
                    // With pma176 set, lines are limited to the group id derived from it, and
                    // pma177 equal to "1" also lets rodzaj 'T' through.
                    SYS_grupa_o_numerze_id = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                    SYS_grupa_o_TransOpak = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");
                    if (SYS_grupa_o_numerze_id.Equals("") == false)
                    {
                        String id_SYS_grupa_o_numerze_id = zms.SYS_GrProdID(user, g, idurzadzenia, SYS_grupa_o_numerze_id);
                        if (SYS_grupa_o_TransOpak.Equals("1"))
                        {
                            SQL1 = SQL1 + " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + id_SYS_grupa_o_numerze_id + "    or pp.rodzaj='T'))=1";
                        }
                        else
                        {
                            SQL1 = SQL1 + " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + id_SYS_grupa_o_numerze_id + "    ))=1";
                        }
                    }




                    // Closes the summing subquery. A route whose sum is 0, or that has no matching
                    // lines, is dropped.
                    SQL1 = SQL1 + " ),0)<> 0";


                    // Counts lines rather than quantities. sum(1) over the route's order lines for
                    // the day is compared with the total number of lines in dok_dd, dok_rw,
                    // dok_dar, dok_fwe and dok_par whose zmiany_nr equals kurs. For example, 5
                    // order lines against 3 + 2 issue lines are equal, so the route is hidden. {2}
                    // and {3} receive empty strings and do not appear in the text. These
                    // subqueries carry no product or group filter.
                    if (tryb.Equals("niewydane") == true)
                    {

                        SQL1 += string.Format(@"
                    and isnull((select sum(1)
                            from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                            left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                where dzk.kier_id{1}= t.ID_KierTr
                                  {4}
                                ) ,0)<>
                    isnull((select sum(1)
                                from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                where dz.id_trasy=t.ID_KierTr
                                  and dz.zmiany_nr='{1}' 
                                  {5}
                                    ) ,0)  
                    +isnull((select sum(1)
                                from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                where dz.id_trasy=t.ID_KierTr
                                  and dz.zmiany_nr='{1}' 
                                  {5}
                                    ) ,0)
                    +isnull((select sum(1)
                                from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                where dz.id_trasy=t.ID_KierTr
                                  and dz.zmiany_nr='{1}' 
                                  {5}
                                    ) ,0)
                    +isnull((select sum(1)
                                from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                where dz.id_trasy=t.ID_KierTr
                                  and dz.zmiany_nr='{1}' 
                                  {5}
                                    ) ,0)
                    +isnull((select sum(1)
                                from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                where dz.id_trasy=t.ID_KierTr
                                  and dz.zmiany_nr='{1}' 
                                  {5}
                                    ) ,0)
                    ", "", zmr.ReplaceAmrykany(kurs), "", "", " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.data", dzien.Date), " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date));
                    }
                    else if (tryb.Equals("niewydane_0") == true)
                    {
                        // Same shape, but compares quantities: the ilosc column for this kurs on
                        // orders against the polewydanie1 column on the five issue tables. For
                        // example, 12 ordered against 8 + 4 issued hides the route, while 12
                        // against 8 keeps it.
                        SQL1 += string.Format(@"
                    and isnull((select sum(dzz.ilosc{1})
                            from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                            left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                where dzk.kier_id{1}= t.ID_KierTr
                                  {4}
                                ) ,0)<>
                    isnull((select sum(dzz." + polewydanie1 + @")
                                from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                where dz.id_trasy=t.ID_KierTr
                                  and dz.zmiany_nr='{1}' 
                                  {5}
                                    ) ,0)  
                    +isnull((select sum(dzz." + polewydanie1 + @")
                                from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                where dz.id_trasy=t.ID_KierTr
                                  and dz.zmiany_nr='{1}' 
                                  {5}
                                    ) ,0)
                    +isnull((select sum(dzz." + polewydanie1 + @")
                                from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                where dz.id_trasy=t.ID_KierTr
                                  and dz.zmiany_nr='{1}' 
                                  {5}
                                    ) ,0)
                    +isnull((select sum(dzz." + polewydanie1 + @")
                                from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                where dz.id_trasy=t.ID_KierTr
                                  and dz.zmiany_nr='{1}' 
                                  {5}
                                    ) ,0)
                    +isnull((select sum(dzz." + polewydanie1 + @")
                                from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                where dz.id_trasy=t.ID_KierTr
                                  and dz.zmiany_nr='{1}' 
                                  {5}
                                    ) ,0)
                    ", "", zmr.ReplaceAmrykany(kurs), "", "", " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.data", dzien.Date), " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date));
                    }

                }
                // Appended after every optional condition so that it always closes the statement.
                SQL1 += " order by t.nazwa_trasy";

                string[] xKol1 = new string[1] { "nazwa_trasy" };
                // A "#" is added only when the query returned text. The fixed entry therefore
                // always comes last, and it stands alone when no route matched.
                string XIS12 = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, SQL1, xKol1);
                if (XIS12.Equals("") == false)
                    XIS12 += "#";
                XIS12 += "Niezależnie od tras";
                return XIS12;
            }
            catch (Exception exp)
            {
                // Every failure in this method ends here and returns "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_kierowcy_konh_skrot:" + exp.ToString());
                return "Błąd";

            }
        }



        /// <summary>
        /// Lists each distinct contractor group for the day. It uses the same tryb modes, token
        /// check and product filters as Wypisz_trasy_nazwa2, but tests them per contractor row k.
        /// The optional trasa limits orders and issue documents to one exact route name. trasa and
        /// tryb must not be null, or the call returns "Błąd".
        /// </summary>
        [WebMethod]
        public string Wypisz_grupy_gontrahentow_nazwa(string user, string g, string idurzadzenia, string kurs, string dzienYYYYMMDD, string trasa, string tryb)
        {
            // Every exception, including a badly formed day, is logged and answered with "Błąd".
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false)
                    return "Błąd";
                DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", CultureInfo.InvariantCulture);


                // A kurs holding anything but letters, digits or underscore rejects the call,
                // because it becomes part of column names. A null kurs passes this check.
                if (kurs != null && kurs.Any(c => !char.IsLetterOrDigit(c) && c != '_'))
                    return "Błąd";

                // WHERE 1=1 lets every later condition begin with and. With tryb "całość", every
                // group that has at least one contractor is listed, with no activity or order
                // test.
                string SQL1 = "Select distinct gk.[Grupa_Konh] from S_Grupy_Kontrahentow as gk inner join kontrahenci as k on gk.id_GrKonh=k.id_gr_konh WHERE 1=1";

                if (tryb.Equals("całość") == false)
                {

                    // Opens a subquery summing ordered quantities for the current contractor on
                    // the day. It is closed at the ),0)<> 0 step, so every condition added in
                    // between lives inside it.
                    SQL1 = SQL1 + " and  isnull((select sum(dzz.ilosc" + kurs + ")";

                    SQL1 += " from [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id = dzz.zam_id inner join produkty as p on p.prod_id= dzz.prod_id";
                    SQL1 += " left join [dok_zam_kierowcy] as dzk on dz.zam_id = dzk.zam_id";
                    SQL1 += " where 1=1 ";
                    SQL1 += " and dz.konh_id=k.konh_id";
                    // An empty trasa leaves routes unrestricted. Otherwise the driver row's
                    // kier_id for this kurs must belong to a route with exactly that name. Orders
                    // without a driver row then fail, because dzk comes from a left join.
                    if (trasa.Equals("") == false)
                        SQL1 = SQL1 + " and dzk.kier_id" + kurs + " in (select t.ID_KierTr from S_trasyzam as t WHERE t.[nazwa_trasy]='" + trasa.Replace("'", "''") + "')";

                    // Only order lines with a positive quantity for this kurs are summed.
                    SQL1 = SQL1 + " and dzz.ilosc" + kurs + ">0";
                    SQL1 = SQL1 + " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date);


                    // Quoting rule: a value without an apostrophe becomes one quoted name, and one
                    // with apostrophes is used as the IN list as given.
                    String SQLA_grup_ASO_s_waga7pcs23 = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                    if (SQLA_grup_ASO_s_waga7pcs23.Equals("") == false)
                    {
                        if (SQLA_grup_ASO_s_waga7pcs23.Contains("'") == false)
                            SQLA_grup_ASO_s_waga7pcs23 = "'" + SQLA_grup_ASO_s_waga7pcs23 + "'";
                        SQL1 = SQL1 + " and p.grupa6 in (" + SQLA_grup_ASO_s_waga7pcs23 + ")";
                    }

                    String SQLA_sys_grup_prod = SYS_GrupaProd_s_waga(user, g, idurzadzenia);
                    if (SQLA_sys_grup_prod.Equals("") == false)
                    {
                        if (SQLA_sys_grup_prod.Contains("'") == false)
                            SQLA_sys_grup_prod = "'" + SQLA_sys_grup_prod + "'";
                        // The inner produkty p is bound to the summed line dzz, so each line's
                        // production group must have a listed Grupa_w_Zam.
                        SQL1 = SQL1 + " and (select top 1 1 from produkty as p inner join S_Grupy_Produkcyjne as pp on p.prod_id=dzz.prod_id  where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + SQLA_sys_grup_prod + "))=1";
                    }

                    // When this setting is "1", lines must be active in Produkty_parametry. A kind
                    // condition is added only if a kind list exists; the other branch falls back
                    // to rodzaj 'P'.
                    if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                    {
                        SQL1 = SQL1 + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=dzz.prod_id and pp.act_Ewydawka<>0)=1";

                        String SQLA_sys_Rodzaj = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                        if (SQLA_sys_Rodzaj.Equals("") == false)
                        {
                            if (SQLA_sys_Rodzaj.Contains("'") == false)
                                SQLA_sys_Rodzaj = "'" + SQLA_sys_Rodzaj + "'";
                            SQL1 = SQL1 + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj in(" + SQLA_sys_Rodzaj + "))=1";
                        }

                    }
                    else
                    {

                        // An empty kind list here restricts the sum to products of rodzaj 'P'.
                        String SQLA_sys_Rodzaj = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                        if (SQLA_sys_Rodzaj.Equals("") == false)
                        {
                            if (SQLA_sys_Rodzaj.Contains("'") == false)
                                SQLA_sys_Rodzaj = "'" + SQLA_sys_Rodzaj + "'";
                            SQL1 = SQL1 + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj in(" + SQLA_sys_Rodzaj + "))=1";
                        }
                        else
                            SQL1 = SQL1 + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj='P')=1";

                    }

                    string SYS_grupa_o_numerze_id, SYS_grupa_o_TransOpak;
                    // With pma176 set, lines are limited to its group id, and pma177 equal to "1"
                    // also admits rodzaj 'T'.
                    SYS_grupa_o_numerze_id = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                    SYS_grupa_o_TransOpak = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");
                    if (SYS_grupa_o_numerze_id.Equals("") == false)
                    {
                        String id_SYS_grupa_o_numerze_id = zms.SYS_GrProdID(user, g, idurzadzenia, SYS_grupa_o_numerze_id);
                        if (SYS_grupa_o_TransOpak.Equals("1"))
                        {
                            SQL1 = SQL1 + " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + id_SYS_grupa_o_numerze_id + "    or pp.rodzaj='T'))=1";
                        }
                        else
                        {
                            SQL1 = SQL1 + " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + id_SYS_grupa_o_numerze_id + "    ))=1";
                        }
                    }




                    // Closes the summing subquery, so a contractor with no matching ordered
                    // quantity does not contribute its group.
                    SQL1 = SQL1 + " ),0)<> 0";


                    // tutrasa restricts issue documents through dz.id_trasy, and tutrasa_kier
                    // restricts orders through the driver row. Both stay empty without a trasa, so
                    // placeholders {7} and {6} then add nothing.
                    string tutrasa = "";
                    string tutrasa_kier = "";
                    if (trasa.Equals("") == false)
                    {
                        tutrasa = " and dz.id_trasy in (select t.ID_KierTr from S_trasyzam as t WHERE t.[nazwa_trasy]='" + trasa.Replace("'", "''") + "')";
                        tutrasa_kier = "and dzk.kier_id" + kurs + " in (select t.ID_KierTr from S_trasyzam as t WHERE t.[nazwa_trasy]='" + trasa.Replace("'", "''") + "')";
                    }




                    // Compares, per contractor, the number of order lines with the number of lines
                    // in the five issue tables for zmiany_nr equal to kurs. {6} narrows the order
                    // side to the route and {7} narrows the issue side. For example, 4 order lines
                    // against 4 issue lines hide the contractor.
                    if (tryb.Equals("niewydane") == true)
                    {

                        SQL1 += string.Format(@"
                    and isnull((select sum(1)
                            from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                            left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                 where 1=1 
                                 and dz.konh_id=k.konh_id
                                 {6}
                                  {4}
                                ) ,0)<>
                    isnull((select sum(1)
                                from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                 where 1=1 
                                 and dz.konh_id=k.konh_id
                                 {7}
                                  and dz.zmiany_nr='{1}' 
                                  {5}
                                    ) ,0)  
                    +isnull((select sum(1)
                                from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                 where 1=1 
                                 and dz.konh_id=k.konh_id
                                 {7}
                                  and dz.zmiany_nr='{1}' 
                                  {5}
                                    ) ,0)
                    +isnull((select sum(1)
                                from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                 where 1=1 
                                 and dz.konh_id=k.konh_id
                                 {7}
                                  and dz.zmiany_nr='{1}' 
                                  {5}
                                    ) ,0)
                    +isnull((select sum(1)
                                from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                 where 1=1 
                                 and dz.konh_id=k.konh_id
                                 {7}
                                  and dz.zmiany_nr='{1}' 
                                  {5}
                                    ) ,0)
                    +isnull((select sum(1)
                                from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                 where 1=1 
                                 and dz.konh_id=k.konh_id
                                 {7}
                                  and dz.zmiany_nr='{1}' 
                                  {5}
                                    ) ,0)
                    ", "", zmr.ReplaceAmrykany(kurs), "", "", " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.data", dzien.Date), " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date), tutrasa_kier, tutrasa);
                    }
                    else if (tryb.Equals("niewydane_0") == true)
                    {
                        // Quantity version of the test above. For example, 10 ordered against 6 +
                        // 4 issued in total hides the contractor, while 10 against 6 keeps it.
                        SQL1 += string.Format(@"
                    and isnull((select sum(dzz.ilosc{1})
                            from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                            left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                 where 1=1 
                                 and dz.konh_id=k.konh_id
                                 {6}
                                  {4}
                                ) ,0)<>
                    isnull((select sum(dzz." + polewydanie1 + @")
                                from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                 where 1=1 
                                 and dz.konh_id=k.konh_id
                                 {7}
                                  and dz.zmiany_nr='{1}' 
                                  {5}
                                    ) ,0)  
                    +isnull((select sum(dzz." + polewydanie1 + @")
                                from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                 where 1=1 
                                 and dz.konh_id=k.konh_id
                                 {7}
                                  and dz.zmiany_nr='{1}' 
                                  {5}
                                    ) ,0)
                    +isnull((select sum(dzz." + polewydanie1 + @")
                                from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                 where 1=1 
                                 and dz.konh_id=k.konh_id
                                 {7}
                                  and dz.zmiany_nr='{1}' 
                                  {5}
                                    ) ,0)
                    +isnull((select sum(dzz." + polewydanie1 + @")
                                from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                 where 1=1 
                                 and dz.konh_id=k.konh_id
                                 {7}
                                  and dz.zmiany_nr='{1}' 
                                  {5}
                                    ) ,0)
                    +isnull((select sum(dzz." + polewydanie1 + @")
                                from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                 where 1=1 
                                 and dz.konh_id=k.konh_id
                                 {7}
                                  and dz.zmiany_nr='{1}' 
                                  {5}
                                    ) ,0)
                    ", "", zmr.ReplaceAmrykany(kurs), "", "", " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.data", dzien.Date), " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date), tutrasa_kier, tutrasa);
                    }

                }
                // Sorting by the distinct column keeps the list alphabetical by group name.
                SQL1 += " order by gk.[Grupa_Konh]";

                string[] xKol1 = new string[1] { "Grupa_Konh" };
                string XIS12 = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, SQL1, xKol1);
                // The fixed entry is appended after a "#" only when groups were found, and
                // otherwise it is the whole answer.
                if (XIS12.Equals("") == false)
                    XIS12 += "#";
                XIS12 += "Niezależnie od grup";
                return XIS12;
            }
            catch (Exception exp)
            {
                // Every failure in this method ends here and returns "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_kierowcy_konh_skrot:" + exp.ToString());
                return "Błąd";

            }
        }

    }
}
