/*
 * Web methods that list, as yyyy-mm-dd text, the distinct days on which order lines in dok_zam and
 * dok_zam_zawart have a nonzero quantity; a third method forwards a route-name request.
 * Wypisz_Dzien_mpp and Wypisz_Dzien run the same steps in order: a token check, an early return
 * for tryb "bezzam", a string of extra SQL conditions built from per-user settings, a base query
 * over a date window, an optional suffix for tryb "!niewydane" or "niewydane_0", ordering, and a
 * call to pb1.SQL_Select_ciag_PZ_pusta. The two differ only in the window: Wypisz_Dzien_mpp starts
 * at today, while Wypisz_Dzien starts today or tomorrow depending on hourgraniczna and reaches 30
 * days ahead. Both also read polewydanie1 and the pb1, zms and zmr members declared in other parts
 * of the partial class.
 */
using welrotix;
using System;
using System.ComponentModel.Design;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace welrotix
{
    public partial class ws_wydawka : System.Web.Services.WebService
    {
        /// <summary>
        /// Lists days in a window that starts at today: the base query passes today and the
        /// following day to zmr.Dat, and the result text is whatever pb1.SQL_Select_ciag_PZ_pusta
        /// returns.
        /// </summary>
        [WebMethod]// returns "" or "Błąd" or the list of days
        public string Wypisz_Dzien_mpp(string user, string g, string idurzadzenia, string tryb)
        {
            // Any exception inside is caught below and turned into "Błąd". This includes a
            // NullReferenceException when tryb is null at its first Equals call.
            try
            {
                // The check is made under the operation name "Wypisz_Dzien", the same name
                // Wypisz_Dzien passes, not this method's own name.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Dzien")) return "Błąd";
                // dzis is the server's local date at midnight. It fixes both the "bezzam" answer
                // and every date bound in this method.
                DateTime dzis = DateTime.Today.Date;
                // "bezzam" answers with today's date in the same yyyy-MM-dd form the query yields,
                // without reading settings or querying orders.
                if (tryb.Equals("bezzam"))
                {
                    return dzis.ToString("yyyy-MM-dd");
                }
                // Collects extra SQL predicates, each starting with " and ", appended after the
                // base join. It stays empty for tryb "całość", so no product restriction applies
                // then. The same text is reused as slot {6} in the "!niewydane" suffix.
                string dodatkoweprodukty = "";

                if (!tryb.Equals("całość"))
                {
                    // A non-empty value restricts produkty.grupa6 through the outer alias p.
                    string sga = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                    if (!sga.Equals(""))
                    {
                        // A value with no single quote is wrapped as one SQL string literal, so X
                        // becomes p.grupa6 in ('X'). A value that already contains a quote is
                        // inserted as it stands, as a ready-made in-list.
                        if (!sga.Contains("'")) sga = "'" + sga + "'";
                        dodatkoweprodukty += " and p.grupa6 in (" + sga + ")";

                    }
                    // Same quoting rule as above. The test is a correlated subquery on dzz.prod_id
                    // that must yield 1: the product's S_Grupy_Produkcyjne row needs a non-empty
                    // Grupa_w_Zam that is in the list.
                    string sgp = SYS_GrupaProd_s_waga(user, g, idurzadzenia);
                    if (!sgp.Equals(""))
                    {
                        if (!sgp.Contains("'")) sgp = "'" + sgp + "'";
                        // Inside the subquery p is a new alias for produkty, tied to the order
                        // line only by dzz.prod_id. When the subquery finds no row it yields NULL,
                        // NULL=1 is not true, and the line drops out.
                        dodatkoweprodukty += " and (select top 1 1 from produkty as p inner join S_Grupy_Produkcyjne as pp on p.prod_id=dzz.prod_id where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + sgp + "))=1";
                    }
                    // When this setting reads "1", the Produkty_parametry test is added, and
                    // rodzaj is narrowed only if SYS_RodzajAso_s_waga returns something. An empty
                    // value leaves rodzaj unrestricted in this branch.
                    if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                    {
                        // Keeps only products that have a Produkty_parametry row whose
                        // act_Ewydawka is nonzero.
                        dodatkoweprodukty += " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=dzz.prod_id and pp.act_Ewydawka<>0)=1";
                        string sra1 = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                        if (!sra1.Equals(""))
                        {
                            if (!sra1.Contains("'")) sra1 = "'" + sra1 + "'";
                            dodatkoweprodukty += " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj in(" + sra1 + "))=1";
                        }
                    }
                    else
                    {
                        // Without that setting rodzaj is always narrowed, either to the returned
                        // list (quoted as above) or to the default below.
                        string sra = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                        if (!sra.Equals(""))
                        {
                            if (!sra.Contains("'")) sra = "'" + sra + "'";
                            dodatkoweprodukty += " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj in(" + sra + "))=1";
                        }
                        else
                        {
                            // With no configured value, only products of rodzaj 'P' are kept.
                            dodatkoweprodukty += " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj='P')=1";
                        }
                    }
                    // Two settings are read by key. A non-empty pma176 turns on a product-group
                    // test, and pma177 equal to "1" widens that test.
                    string GRPRODDlaProdukcji = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                    string grup6tylko = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");
                    if (!GRPRODDlaProdukcji.Equals(""))
                    {
                        // The value from SYS_GrProdID is placed directly after "pp.id_grprod=". It
                        // is therefore compared as a single value, not as an in-list.
                        string grup6prodids = zms.SYS_GrProdID(user, g, idurzadzenia, GRPRODDlaProdukcji);
                        if (grup6tylko.Equals("1"))
                        {
                            // With pma177 "1", products of rodzaj 'T' also pass whatever their
                            // id_grprod is. In the else branch only the id_grprod match counts.
                            dodatkoweprodukty += " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + grup6prodids + "   or pp.rodzaj='T'))=1";
                        }
                        else
                        {
                            dodatkoweprodukty += " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + grup6prodids + "    ))=1";
                        }
                    }
                }
                // Selects the distinct first 10 characters of data converted with style 120, which
                // is the yyyy-mm-dd part. The zmr.Dat fragment and dodatkoweprodukty follow "and"
                // inside the ON clause of the inner produkty join, so they narrow rows just as a
                // WHERE would. A line qualifies when any of ilosc1 to ilosc8 is nonzero.
                string zapytanie = @"select " + @" 
                DISTINCT substring(convert(nvarchar,data,120),1,10) as dzien from [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id = dzz.zam_id  inner join produkty as p on p.prod_id= dzz.prod_id " + @" and " + zmr.Dat(user, g, idurzadzenia, dzis.Date.AddDays(0), "Dz.DATA", dzis.Date.AddDays(1)) + " and (ilosc1<>0 or ilosc2<>0 or ilosc3<>0 or ilosc4<>0 or ilosc5<>0 or ilosc6<>0 or ilosc7<>0 or ilosc8<>0)" + dodatkoweprodukty;
                // "!niewydane" compares counts, not quantities. The left side counts order lines
                // that are nonzero per ilosc column, one subquery per column; the right side
                // counts lines in the dok_dd, dok_rw, dok_dar, dok_fwe and dok_par documents.
                if (tryb.Equals("!niewydane"))
                {
                    // Slots {0} to {3} get empty strings and are not referenced. {4} bounds orders
                    // by Dz.data and {5} bounds documents by Dz.ddout_data_wyst, both to the
                    // single day dzis rather than to the outer row's date. {6} repeats the product
                    // filters; dz and dzz are rebound to each subquery's own tables. Example: a
                    // line with ilosc1=5 and ilosc3=2 adds 2 to the left side; the day is kept
                    // when the totals differ, such as 7 against 6.
                    zapytanie += string.Format(@"
                      and 
                      isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {4} and (ilosc1<>0) {6}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {4} and (ilosc2<>0) {6}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {4} and (ilosc3<>0) {6}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {4} and (ilosc4<>0) {6}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {4} and (ilosc5<>0) {6}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {4} and (ilosc6<>0) {6}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {4} and (ilosc7<>0) {6}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {4} and (ilosc8<>0) {6}
                                  ) ,0)
                      <>
                      isnull((select sum(1)
                                  from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {5}  {6}
                                      ) ,0)  
                      +isnull((select sum(1)
                                  from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {5} {6}
                                      ) ,0)
                      +isnull((select sum(1)
                                  from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {5} {6}
                                      ) ,0)
                      +isnull((select sum(1)
                                  from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {5} {6}
                                      ) ,0)
                      +isnull((select sum(1)
                                  from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {5} {6}
                                      ) ,0)
                      ", "", "", "", "", " and " + zmr.Dat(user, g, idurzadzenia, dzis.Date, "Dz.data", dzis.Date), " and " + zmr.Dat(user, g, idurzadzenia, dzis.Date, "Dz.ddout_data_wyst", dzis.Date), dodatkoweprodukty);
                }
                else if (tryb.Equals("niewydane_0"))
                {
                    // "niewydane_0" compares quantities. It sets the sum of all eight ilosc
                    // columns for dzis's orders against the sum of the column named by
                    // polewydanie1 across the five document tables, with each subquery defaulting
                    // to 0 through isnull. No product filter goes into these subqueries. Example:
                    // ordered 10 against issued 4+6=10 drops the day, while 10 against 7 keeps it.
                    // Any other tryb keeps only the base query with its filters.
                    zapytanie += string.Format(@"
                      and isnull((select sum(dzz.ilosc1+dzz.ilosc2+dzz.ilosc3+dzz.ilosc4+dzz.ilosc5+dzz.ilosc6+dzz.ilosc7+dzz.ilosc8)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {4}
                                  ) ,0)<>
                      isnull((select sum(dzz." + polewydanie1 + @")
                                  from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {5}
                                      ) ,0)  
                      +isnull((select sum(dzz." + polewydanie1 + @")
                                  from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {5}
                                      ) ,0)
                      +isnull((select sum(dzz." + polewydanie1 + @")
                                  from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {5}
                                      ) ,0)
                      +isnull((select sum(dzz." + polewydanie1 + @")
                                  from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {5}
                                      ) ,0)
                      +isnull((select sum(dzz." + polewydanie1 + @")
                                  from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {5}
                                      ) ,0)
                      ", "", "", "", "", " and " + zmr.Dat(user, g, idurzadzenia, dzis.Date, "Dz.data", dzis.Date), " and " + zmr.Dat(user, g, idurzadzenia, dzis.Date, "Dz.ddout_data_wyst", dzis.Date));
                }
                // Sorting on the fixed-width, year-first text gives chronological order. The ORDER
                // BY expression matches the selected one, as SQL Server requires with SELECT
                // DISTINCT.
                zapytanie += " order by substring(convert(nvarchar,data,120),1,10)";
                // Only the "dzien" column is read from the result rows and passed on.
                string[] kolumny = { "dzien" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapytanie, kolumny);
            }
            catch (Exception rr)
            {
                // The full exception text is logged with this prefix, and the caller gets "Błąd".
                // A failed query therefore returns the same text as a failed token check.
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Kursy:" + rr.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Gives the same day list as Wypisz_Dzien_mpp, but over a window from dziszam to dziszam
        /// plus 30 days. Every date bound uses dziszam instead of today: the "bezzam" answer, the
        /// base query and the subqueries of both tryb suffixes.
        /// </summary>
        [WebMethod]// returns "" or "Błąd" or the list of days
        public string Wypisz_Dzien(string user, string g, string idurzadzenia, string tryb)
        {
            try
            {
                // Checked under the same operation name as Wypisz_Dzien_mpp.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Dzien")) return "Błąd";
                DateTime dzis = DateTime.Today.Date;

                // dziszam is the first day of the window, and it is today unless the cut-off below
                // moves it.
                DateTime dziszam = dzis.Date;
                // At or after hour hourgraniczna by the server clock, the window moves to
                // tomorrow. Example: with hourgraniczna 14, a call at 13:59 starts today and a
                // call at 14:00 starts tomorrow.
                if (DateTime.Now.Hour >= hourgraniczna)
                {
                    dzis = DateTime.Today.Date;
                    dziszam = dzis.Date.AddDays(1);
                }
                // Returns the first day of the window, so after the cut-off this is tomorrow's
                // date.
                if (tryb.Equals("bezzam"))
                {
                    return dziszam.ToString("yyyy-MM-dd");
                }



                string dodatkoweprodukty = "";

                // Builds exactly the same predicates as in Wypisz_Dzien_mpp: grupa6, Grupa_w_Zam,
                // act_Ewydawka, rodzaj with its 'P' default, and the pma176/pma177 group test.
                if (!tryb.Equals("całość"))
                {
                    string sga = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                    if (!sga.Equals(""))
                    {
                        if (!sga.Contains("'")) sga = "'" + sga + "'";
                        dodatkoweprodukty += " and p.grupa6 in (" + sga + ")";

                    }
                    string sgp = SYS_GrupaProd_s_waga(user, g, idurzadzenia);
                    if (!sgp.Equals(""))
                    {
                        if (!sgp.Contains("'")) sgp = "'" + sgp + "'";
                        dodatkoweprodukty += " and (select top 1 1 from produkty as p inner join S_Grupy_Produkcyjne as pp "
                            + "on p.prod_id=dzz.prod_id where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + sgp + "))=1";

                    }
                    if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                    {
                        dodatkoweprodukty += " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=dzz.prod_id and pp.act_Ewydawka<>0)=1";
                        string sra1 = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                        if (!sra1.Equals(""))
                        {
                            if (!sra1.Contains("'")) sra1 = "'" + sra1 + "'";
                            dodatkoweprodukty += " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj in(" + sra1 + "))=1";
                        }
                    }
                    else
                    {
                        string sra = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                        if (!sra.Equals(""))
                        {
                            if (!sra.Contains("'")) sra = "'" + sra + "'";
                            dodatkoweprodukty += " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj in(" + sra + "))=1";
                        }
                        else
                        {
                            dodatkoweprodukty += " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj='P')=1";
                        }
                    }
                    string GRPRODDlaProdukcji = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                    string grup6tylko = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");
                    if (!GRPRODDlaProdukcji.Equals(""))
                    {
                        string grup6prodids = zms.SYS_GrProdID(user, g, idurzadzenia, GRPRODDlaProdukcji);
                        if (grup6tylko.Equals("1"))
                        {
                            dodatkoweprodukty += " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + grup6prodids + "   or pp.rodzaj='T'))=1";
                        }
                        else
                        {
                            dodatkoweprodukty += " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + grup6prodids + "    ))=1";
                        }
                    }
                }
                // The window is passed to zmr.Dat as dziszam and dziszam plus 30 days. Whether its
                // ends are inclusive is decided inside that method.
                string zapytanie = @"select " + @" 
                DISTINCT substring(convert(nvarchar,data,120),1,10) as dzien from [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id = dzz.zam_id  inner join produkty as p on p.prod_id= dzz.prod_id " + @" and " + zmr.Dat(user, g, idurzadzenia, dziszam.Date, "Dz.DATA", dziszam.Date.AddDays(30)) + " and (ilosc1<>0 or ilosc2<>0 or ilosc3<>0 or ilosc4<>0 or ilosc5<>0 or ilosc6<>0 or ilosc7<>0 or ilosc8<>0)" + dodatkoweprodukty;
                // Same count comparison as in Wypisz_Dzien_mpp, with both subquery date fragments
                // fixed to dziszam rather than to each listed day.
                if (tryb.Equals("!niewydane"))
                {
                    zapytanie += string.Format(@"
                      and 
                      isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {4} and (ilosc1<>0) {6}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {4} and (ilosc2<>0) {6}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {4} and (ilosc3<>0) {6}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {4} and (ilosc4<>0) {6}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {4} and (ilosc5<>0) {6}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {4} and (ilosc6<>0) {6}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {4} and (ilosc7<>0) {6}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {4} and (ilosc8<>0) {6}
                                  ) ,0)
                      <>
                      isnull((select sum(1)
                                  from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {5}  {6}
                                      ) ,0)  
                      +isnull((select sum(1)
                                  from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {5} {6}
                                      ) ,0)
                      +isnull((select sum(1)
                                  from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {5} {6}
                                      ) ,0)
                      +isnull((select sum(1)
                                  from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {5} {6}
                                      ) ,0)
                      +isnull((select sum(1)
                                  from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {5} {6}
                                      ) ,0)
                      ", "", "", "", "", " and " + zmr.Dat(user, g, idurzadzenia, dziszam.Date, "Dz.data", dziszam.Date), " and " + zmr.Dat(user, g, idurzadzenia, dziszam.Date, "Dz.ddout_data_wyst", dziszam.Date), dodatkoweprodukty);
                }
                else if (tryb.Equals("niewydane_0"))
                {
                    // Same quantity comparison as in Wypisz_Dzien_mpp, bounded by dziszam and
                    // without the product filters.
                    zapytanie += string.Format(@"
                      and isnull((select sum(dzz.ilosc1+dzz.ilosc2+dzz.ilosc3+dzz.ilosc4+dzz.ilosc5+dzz.ilosc6+dzz.ilosc7+dzz.ilosc8)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {4}
                                  ) ,0)<>
                      isnull((select sum(dzz." + polewydanie1 + @")
                                  from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {5}
                                      ) ,0)  
                      +isnull((select sum(dzz." + polewydanie1 + @")
                                  from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {5}
                                      ) ,0)
                      +isnull((select sum(dzz." + polewydanie1 + @")
                                  from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {5}
                                      ) ,0)
                      +isnull((select sum(dzz." + polewydanie1 + @")
                                  from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {5}
                                      ) ,0)
                      +isnull((select sum(dzz." + polewydanie1 + @")
                                  from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {5}
                                      ) ,0)
                      ", "", "", "", "", " and " + zmr.Dat(user, g, idurzadzenia, dziszam.Date, "Dz.data", dziszam.Date), " and " + zmr.Dat(user, g, idurzadzenia, dziszam.Date, "Dz.ddout_data_wyst", dziszam.Date));
                }
                zapytanie += " order by substring(convert(nvarchar,data,120),1,10)";
                string[] kolumny = { "dzien" };
                // Returns the text pb1.SQL_Select_ciag_PZ_pusta builds from the "dzien" column.
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapytanie, kolumny);
            }
            catch (Exception rr)
            {
                // Uses the same log prefix as Wypisz_Dzien_mpp, so entries from the two methods
                // share it. The caller again receives "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Kursy:" + rr.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Forwards every parameter unchanged to Wypisz_trasy_nazwa2 and adds an empty string as
        /// the last argument. Its result and any exception come from that method, since there is no
        /// try block here.
        /// </summary>
        [WebMethod]
        public string Wypisz_trasy_nazwa(string user, string g, string idurzadzenia, string kurs, string dzienYYYYMMDD, string tryb)
        {
            return Wypisz_trasy_nazwa2(user, g, idurzadzenia, kurs, dzienYYYYMMDD, tryb, "");
        }
    }
}
