/*
 * Answers mobile-device web calls with the list of delivery runs ("kursy") for one day as a
 * '#'-separated string. Wypisz_Kursy checks the caller's token and parses the day. It then returns
 * a fixed list, or a list sized by the Set_Ilość_Kursów setting, or it builds one SQL select whose
 * single column polle joins "i#" for each run i that has matching order lines under the configured
 * product filters. Wypisz_Zmiane_produkcyjna_mpp repeats that logic under its own token name, and
 * Wypisz_Grupy_produkcyjne_mpp returns an empty string. The methods share the pb1, zms and zmr
 * helpers and report failures as "Błąd".
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Services;
using System.Web.Services.Protocols;

using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Data.Sql;


using System.Web.Script.Serialization;
using System.Globalization;

namespace welrotix
{
    public partial class ws_wydawka : System.Web.Services.WebService
    {
        #region kurs 
        /// <summary>
        /// Returns run numbers as text such as "1#3#", or "Błąd" when the token check fails or
        /// anything throws. The tryb argument picks the mode: "całość" and "dopisywania" answer
        /// without querying orders, "!niewydane" and "niewydane_0" add issue-comparison filters,
        /// and any other value lists only runs that have matching order lines.
        /// </summary>
        [WebMethod]
        public string Wypisz_Kursy(string user, string g, string idurzadzenia,
          string dzienYYYYMMDD, string tryb)
        {

            //wynik w tekscie odzielonym #
            string zwrot = "";
            // Every exception below ends in the catch block, which logs it and returns "Błąd"
            // instead of failing the web call. This includes a badly formatted date or a null
            // tryb, which throws on tryb.Equals.
            try
            {
                // The token is checked against user, g and the device id, with the method name as
                // context; nothing else runs when the check fails.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Kursy"))
                {
                    zwrot = "Błąd";
                    return zwrot;
                }

                // The day is parsed before tryb is looked at, so even "całość" needs a valid
                // yyyy-MM-dd date; a value in any other layout throws FormatException and yields
                // "Błąd".
                DateTime dt = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", CultureInfo.InvariantCulture);

                // The query starts from an empty literal so that each run can be appended as
                // "+isnull(...,'')"; SQL string concatenation then gives the runs found, in
                // ascending order.
                string where = "select ''";

                if (tryb.Equals("całość"))
                {
                    // Fixed list of eight runs, returned whatever the Set_Ilość_Kursów setting
                    // says and without the trailing '#' that the other modes produce.
                    zwrot = "1#2#3#4#5#6#7#8";
                    return zwrot;
                }
                if (tryb.Equals("dopisywania"))
                {
                    // In "dopisywania" mode every configured run is offered, whether or not it has
                    // orders.
                    string ilosckursow = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Set_Ilość_Kursów");
                    long ilosckursow1 = zmr.varlong(ilosckursow);
                    // Clamping to 1 means a missing, zero or negative setting still gives one run;
                    // a setting of 3 makes the loop below return "1#2#3#".
                    if (ilosckursow1 < 1)
                        ilosckursow1 = 1;
                    string sete = "";
                    for (int i = 1; i <= ilosckursow1; i++)
                    {
                        sete += i.ToString() + "#";
                    }
                    zwrot = sete;
                    return zwrot;
                }

                // The same setting is read again for the query branch; the loop below adds one
                // subquery per run, and the clamp guarantees at least one.
                string iloscKursowUstawienie = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Set_Ilość_Kursów");
                //ilosc kursów w zap setup
                long iloscKursow = zmr.varlong(iloscKursowUstawienie);
                // Example with iloscKursow = 3: the text becomes "select ''+isnull((Select top 1
                // '1#' ...),'')+isnull((Select top 1 '2#' ...),'')+isnull((Select top 1 '3#'
                // ...),'') as polle". When only runs 1 and 3 have qualifying lines, polle is
                // "1#3#". Each run subquery has no WHERE, so the date filter and every "and"
                // clause added below become part of the ON condition of its join to produkty.
                if (iloscKursow < 1)
                    iloscKursow = 1;
                //do iteracji
                for (int i = 1; i <= iloscKursow; i++)
                {
                    where += "+isnull(";

                    where += "(Select top 1 '" + i.ToString() + "#' ";

                    where += " from [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id = dzz.zam_id "+
                                "inner join produkty as p on p.prod_id= dzz.prod_id";
                    where += " and " + zmr.Dat(user, g, idurzadzenia, dt.Date, "Dz.DATA", dt.Date);
                    //wagowe aso
                    {
                        // Assortment group list for weighed goods; when it is non-empty, a line is
                        // kept only if its product's grupa6 is in the list.
                        string ast = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                        if (!ast.Equals(""))
                        {
                            // A list without any apostrophe is treated as one value and quoted, so
                            // A becomes 'A'; a list that already holds quotes, such as 'A','B',
                            // goes into IN as it stands.
                            if (!ast.Contains("'"))
                                ast = "'" + ast + "'";
                            where += " and p.grupa6 in (" + ast + ")";
                        }
                    }
                    //wagowe gr prod
                    {
                        // The subquery yields 1 only when the line's product belongs to a
                        // production group whose Grupa_w_Zam is non-empty and in the list;
                        // otherwise it yields NULL, the comparison with 1 fails and the line is
                        // dropped.
                        string ast = SYS_GrupaProd_s_waga(user, g, idurzadzenia);
                        if (!ast.Equals(""))
                        {
                            // Same quoting rule as for the assortment list above.
                            if (!ast.Contains("'"))
                                ast = "'" + ast + "'";

                            where += " and (select top 1 1 from produkty as p inner join S_Grupy_Produkcyjne as pp on p.prod_id=dzz.prod_id " +
                                " where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + ast + "))=1";
                        }
                    }
                    //waga prod
                    if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                    {
                        where += " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=dzz.prod_id and pp.act_Ewydawka<>0)=1";
                        {
                            // When the Pokażopcję... setting is "1", a line must also have a
                            // Produkty_parametry row with act_Ewydawka non-zero; the product-type
                            // list then narrows it further by Produkty.rodzaj.
                            string wa = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                            // An empty type list adds no rodzaj condition.
                            if (!wa.Equals(""))
                            {
                                if (!wa.Contains("'"))
                                    wa = "'" + wa + "'";

                                where += " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj in(" + wa + "))=1";
                            }
                        }
                    }
                    else
                    {
                        {
                            // Without that setting only the rodzaj filter applies, built the same
                            // way as in the branch above.
                            string wa = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                            if (!wa.Equals(""))
                            {
                                if (!wa.Contains("'"))
                                    wa = "'" + wa + "'";

                                where += " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj in(" + wa + "))=1";
                            }
                        }
                    }
                    //grupa szfotalna    prof
                    string GRPRODDlaProdukcji = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                    // pma176 names a production group and pma177 widens that filter: with pma176
                    // set, lines must have a product in that group, and with pma177 = "1" products
                    // with rodzaj 'T' also pass.
                    string grup6tylko = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");
                    // An empty pma176 skips this filter, and pma177 then has no effect.
                    if (!GRPRODDlaProdukcji.Equals(""))
                    {
                        // The id returned by SYS_GrProdID goes without quotes into
                        // pp.id_grprod=..., so it enters the SQL exactly as returned.
                        string grupa = zms.SYS_GrProdID(user, g, idurzadzenia, GRPRODDlaProdukcji);
                        if (grup6tylko.Equals("1"))
                        {
                            where += " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + grupa + "" +
                                "   or pp.rodzaj='T'))=1";
                        }
                        else
                        {
                            where += " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + grupa + "" +
                                "    ))=1";
                        }
                    }
                    //tylko nie 0 w danym kursie
                    where += " and ilosc" + i.ToString() + "<>0";
                    // tylko niewydane selected_trasa
                    if (tryb.Equals("!niewydane"))
                    {
                        //zap kierowcy
                        where += @"
                        and isnull((select sum(1)
                                from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    where 1=1
                                       and " + zmr.Dat(user, g, idurzadzenia, dt.Date, "Dz.data", dt.Date) + @" and ilosc" + i.ToString() + @"<>0
                                    ) " + @" ,0)<>
                        isnull((select sum(1)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='" + i.ToString() + @"' 
                                      and " + zmr.Dat(user, g, idurzadzenia, dt.Date, "Dz.ddout_data_wyst", dt.Date) + @"
                                        ) " + @" ,0)  
                        +isnull((select sum(1)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='" + i.ToString() + @"' 
                                      and " + zmr.Dat(user, g, idurzadzenia, dt.Date, "Dz.ddout_data_wyst", dt.Date) + @"
                                        ) " + @" ,0)
                        +isnull((select sum(1)
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='" + i.ToString() + @"' 
                                      and " + zmr.Dat(user, g, idurzadzenia, dt.Date, "Dz.ddout_data_wyst", dt.Date) + @"
                                        ) " + @" ,0)
                        +isnull((select sum(1)
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='" + i.ToString() + @"' 
                                      and " + zmr.Dat(user, g, idurzadzenia, dt.Date, "Dz.ddout_data_wyst", dt.Date) + @"
                                        ) " + @" ,0)
                        +isnull((select sum(1)
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='" + i.ToString() + @"' 
                                      and " + zmr.Dat(user, g, idurzadzenia, dt.Date, "Dz.ddout_data_wyst", dt.Date) + @"
                                        ) " + @" ,0)
                        ";
                    }
                    // tylko niewydane ilościowo
                    else if (tryb.Equals("niewydane_0"))
                    {
                        where += @"
                        and isnull((select sum(dzz.ilosc" + i.ToString() + @")
                                from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    where 1=1
                                      and " + zmr.Dat(user, g, idurzadzenia, dt.Date, "Dz.data", dt.Date) + @"
                                    ) " + @" ,0)<>
                        isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='" + i.ToString() + @"' 
                                      and " + zmr.Dat(user, g, idurzadzenia, dt.Date, "Dz.ddout_data_wyst", dt.Date) + @"
                                        ) " + @" ,0)  
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='" + i.ToString() + @"' 
                                      and " + zmr.Dat(user, g, idurzadzenia, dt.Date, "Dz.ddout_data_wyst", dt.Date) + @"
                                        ) " + @" ,0)
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='" + i.ToString() + @"' 
                                      and " + zmr.Dat(user, g, idurzadzenia, dt.Date, "Dz.ddout_data_wyst", dt.Date) + @"
                                        ) " + @" ,0)
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='" + i.ToString() + @"' 
                                      and " + zmr.Dat(user, g, idurzadzenia, dt.Date, "Dz.ddout_data_wyst", dt.Date) + @"
                                        ) " + @" ,0)
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='" + i.ToString() + @"' 
                                      and " + zmr.Dat(user, g, idurzadzenia, dt.Date, "Dz.ddout_data_wyst", dt.Date) + @"
                                        ) " + @" ,0)
                        ";
                    }

                    where += "),'')";

                }//for

                where += " as polle";

                // Before this point each run i was also limited to lines whose column ilosc<i> is
                // non-zero, e.g. ilosc2<>0 for run 2. "!niewydane" also needs the day's count of
                // order lines with ilosc<i> non-zero to differ from the count of dok_dd, dok_rw,
                // dok_dar, dok_fwe and dok_par lines with zmiany_nr equal to i. "niewydane_0"
                // compares summed ilosc<i> with the sum of the column named by polewydanie1. Those
                // subqueries declare their own dz and dzz, so they total the whole day, not the
                // outer line.
                string[] kolumny = { "polle" };

                // The finished select and its single column name go to SQL_Select_ciag_PZ_pusta,
                // and its result is returned to the caller as is.
                zwrot = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, where, kolumny);


            }
            catch (Exception ee)
            {
                // The full exception text is logged for this user and device before the generic
                // answer replaces any partial result.
                this.pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Kursy:" + ee.ToString());
                zwrot = "Błąd";
            }

            // Single exit for the query result and the caught-error path; the early returns above
            // cover a failed token and the two fixed modes.
            return zwrot;
        }
        #endregion mpp mpp 

        #region grupa zmiana mpp
        /// <summary>
        /// Web method with the same parameters as the run lists; it does no token check or query
        /// and always returns an empty string.
        /// </summary>
        [WebMethod]
        public string Wypisz_Grupy_produkcyjne_mpp(string user, string g, string idurzadzenia, string dzienYYYYMMDD, string tryb)
        {

            string zwrot = "";
            return zwrot;
        }

        #endregion grupa
        #region zmiana

        /// <summary>
        /// Runs the same run-list logic as Wypisz_Kursy, with the same modes, settings, filters and
        /// return format; only the name passed to the token check differs. A change to the filters
        /// in one of the two methods does not reach the other.
        /// </summary>
        [WebMethod]
        public string Wypisz_Zmiane_produkcyjna_mpp(string user, string g, string idurzadzenia, string dzienYYYYMMDD, string tryb)
        {

            //wynik w tekscie odzielonym #
            string zwrot = "";
            try
            {
                // The token check uses "Wypisz_Zmiane_produkcyjna" as context, not the method's
                // full name.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Zmiane_produkcyjna"))
                {
                    zwrot = "Błąd";
                    return zwrot;
                }

                // As in the other method, a malformed date throws before tryb is checked and ends
                // as "Błąd".
                DateTime dt = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", CultureInfo.InvariantCulture);

                // Empty-literal base, so the per-run isnull terms can be joined onto it.
                string where = "select ''";

                if (tryb.Equals("całość"))
                {
                    // Fixed eight runs without a trailing '#', independent of any setting.
                    zwrot = "1#2#3#4#5#6#7#8";
                    return zwrot;
                }
                if (tryb.Equals("dopisywania"))
                {
                    // Lists every configured run number without checking orders, e.g. "1#2#" for a
                    // setting of 2.
                    string ilosckursow = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Set_Ilość_Kursów");
                    long ilosckursow1 = zmr.varlong(ilosckursow);
                    // Values below 1 become 1, so this mode never returns an empty string.
                    if (ilosckursow1 < 1)
                        ilosckursow1 = 1;
                    string sete = "";
                    for (int i = 1; i <= ilosckursow1; i++)
                    {
                        sete += i.ToString() + "#";
                    }
                    zwrot = sete;
                    return zwrot;
                }

                string iloscKursowUstawienie = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Set_Ilość_Kursów");
                //ilosc kursów w zap setup
                long iloscKursow = zmr.varlong(iloscKursowUstawienie);
                // At least one run subquery is always built; a setting of 2 gives two
                // "+isnull((Select top 1 'n#' ...),'')" terms and returns e.g. "2#" when only run
                // 2 qualifies.
                if (iloscKursow < 1)
                    iloscKursow = 1;
                //do iteracji
                for (int i = 1; i <= iloscKursow; i++)
                {
                    where += "+isnull(";

                    where += "(Select top 1 '" + i.ToString() + "#' ";

                    where += " from [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id = dzz.zam_id " +
                                "inner join produkty as p on p.prod_id= dzz.prod_id";
                    where += " and " + zmr.Dat(user, g, idurzadzenia, dt.Date, "Dz.DATA", dt.Date);
                    //wagowe aso
                    {
                        // Assortment-group filter on p.grupa6, skipped when the list is empty.
                        string ast = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                        if (!ast.Equals(""))
                        {
                            // A single unquoted value is wrapped in apostrophes; a list that
                            // already holds quotes passes through unchanged.
                            if (!ast.Contains("'"))
                                ast = "'" + ast + "'";
                            where += " and p.grupa6 in (" + ast + ")";
                        }
                    }
                    //wagowe gr prod
                    {
                        // Production-group filter through Grupa_w_Zam; when the subquery yields
                        // NULL, the line is dropped.
                        string ast = SYS_GrupaProd_s_waga(user, g, idurzadzenia);
                        if (!ast.Equals(""))
                        {
                            if (!ast.Contains("'"))
                                ast = "'" + ast + "'";

                            where += " and (select top 1 1 from produkty as p inner join S_Grupy_Produkcyjne as pp on p.prod_id=dzz.prod_id " +
                                " where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + ast + "))=1";
                        }
                    }
                    //waga prod
                    if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                    {
                        where += " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=dzz.prod_id and pp.act_Ewydawka<>0)=1";
                        {
                            // With the act_Ewydawka setting on, the product-type list further
                            // narrows lines that passed the Produkty_parametry check.
                            string wa = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                            if (!wa.Equals(""))
                            {
                                if (!wa.Contains("'"))
                                    wa = "'" + wa + "'";

                                where += " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj in(" + wa + "))=1";
                            }
                        }
                    }
                    else
                    {
                        {
                            // Same rodzaj filter when the act_Ewydawka setting is off.
                            string wa = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                            if (!wa.Equals(""))
                            {
                                if (!wa.Contains("'"))
                                    wa = "'" + wa + "'";

                                where += " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj in(" + wa + "))=1";
                            }
                        }
                    }
                    //grupa szfotalna    prof
                    string GRPRODDlaProdukcji = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                    string grup6tylko = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");
                    // The pma176 group filter applies only when that setting is non-empty; pma177
                    // = "1" also admits products with rodzaj 'T'.
                    if (!GRPRODDlaProdukcji.Equals(""))
                    {
                        // The group id is put into the comparison without quotes.
                        string grupa = zms.SYS_GrProdID(user, g, idurzadzenia, GRPRODDlaProdukcji);
                        if (grup6tylko.Equals("1"))
                        {
                            where += " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + grupa + "" +
                                "   or pp.rodzaj='T'))=1";
                        }
                        else
                        {
                            where += " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + grupa + "" +
                                "    ))=1";
                        }
                    }
                    //tylko nie 0 w danym kursie
                    where += " and ilosc" + i.ToString() + "<>0";
                    // tylko niewydane selected_trasa
                    if (tryb.Equals("!niewydane"))
                    {
                        //zap kierowcy
                        where += @"
                        and isnull((select sum(1)
                                from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    where 1=1
                                       and " + zmr.Dat(user, g, idurzadzenia, dt.Date, "Dz.data", dt.Date) + @" and ilosc" + i.ToString() + @"<>0
                                    ) " + @" ,0)<>
                        isnull((select sum(1)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='" + i.ToString() + @"' 
                                      and " + zmr.Dat(user, g, idurzadzenia, dt.Date, "Dz.ddout_data_wyst", dt.Date) + @"
                                        ) " + @" ,0)  
                        +isnull((select sum(1)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='" + i.ToString() + @"' 
                                      and " + zmr.Dat(user, g, idurzadzenia, dt.Date, "Dz.ddout_data_wyst", dt.Date) + @"
                                        ) " + @" ,0)
                        +isnull((select sum(1)
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='" + i.ToString() + @"' 
                                      and " + zmr.Dat(user, g, idurzadzenia, dt.Date, "Dz.ddout_data_wyst", dt.Date) + @"
                                        ) " + @" ,0)
                        +isnull((select sum(1)
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='" + i.ToString() + @"' 
                                      and " + zmr.Dat(user, g, idurzadzenia, dt.Date, "Dz.ddout_data_wyst", dt.Date) + @"
                                        ) " + @" ,0)
                        +isnull((select sum(1)
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='" + i.ToString() + @"' 
                                      and " + zmr.Dat(user, g, idurzadzenia, dt.Date, "Dz.ddout_data_wyst", dt.Date) + @"
                                        ) " + @" ,0)
                        ";
                    }
                    // tylko niewydane ilościowo
                    else if (tryb.Equals("niewydane_0"))
                    {
                        where += @"
                        and isnull((select sum(dzz.ilosc" + i.ToString() + @")
                                from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    where 1=1
                                      and " + zmr.Dat(user, g, idurzadzenia, dt.Date, "Dz.data", dt.Date) + @"
                                    ) " + @" ,0)<>
                        isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='" + i.ToString() + @"' 
                                      and " + zmr.Dat(user, g, idurzadzenia, dt.Date, "Dz.ddout_data_wyst", dt.Date) + @"
                                        ) " + @" ,0)  
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='" + i.ToString() + @"' 
                                      and " + zmr.Dat(user, g, idurzadzenia, dt.Date, "Dz.ddout_data_wyst", dt.Date) + @"
                                        ) " + @" ,0)
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='" + i.ToString() + @"' 
                                      and " + zmr.Dat(user, g, idurzadzenia, dt.Date, "Dz.ddout_data_wyst", dt.Date) + @"
                                        ) " + @" ,0)
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='" + i.ToString() + @"' 
                                      and " + zmr.Dat(user, g, idurzadzenia, dt.Date, "Dz.ddout_data_wyst", dt.Date) + @"
                                        ) " + @" ,0)
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='" + i.ToString() + @"' 
                                      and " + zmr.Dat(user, g, idurzadzenia, dt.Date, "Dz.ddout_data_wyst", dt.Date) + @"
                                        ) " + @" ,0)
                        ";
                    }

                    where += "),'')";

                }//for

                where += " as polle";

                // By now each run term also requires ilosc<i> to be non-zero. For "!niewydane" or
                // "niewydane_0" it also requires the order-versus-issued comparison described for
                // Wypisz_Kursy.
                string[] kolumny = { "polle" };

                // The result of SQL_Select_ciag_PZ_pusta for the polle column becomes the method's
                // answer.
                zwrot = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, where, kolumny);


            }
            catch (Exception ee)
            {
                // The log entry carries the "BłądWypisz_Kursy:" prefix used by the other method,
                // so errors from both methods appear under one label.
                this.pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Kursy:" + ee.ToString());
                // Any failure yields "Błąd", the same value as a rejected token, so the caller
                // cannot tell the two apart.
                zwrot = "Błąd";
            }

            // Return point for the query result and for caught errors.
            return zwrot;
        }
        #endregion
    }
}
