/*
 * Serves warehouse document data from document header tables and their matching _zawart line
 * tables to callers of the web service, always as one string built by a pb1 helper from a single
 * SQL query. Every method follows the same path: pb1.IsTokenOkIU checks user, g and idurzadzenia;
 * the SQL text is built with table names passed through TabelaSql, quoted text through TekstSql
 * and ids through LiczbaSql, each after zmr.ReplaceAmrykany; the query runs through the helper and
 * its result is returned. Any exception is logged through pb1.dologuBłądIU and turned into the
 * string "Błąd". Zwroc_Dok and Zwroc_Dok_zawart forward to their "2" variants with an empty mode,
 * and Zwroc_Dok_zawartAPZ first calls GetDOI to get its start date.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using welrotix;

namespace welrotix
{
    public partial class ws_emag : System.Web.Services.WebService
    {
        /// <summary>
        /// Lists the lines of one DOK_PZ document: for each DOK_PZ_zawart row with this ddout_id,
        /// the first matching prod_nazwa_id from produkty as nazwa (NULL if the product is missing)
        /// and zddout_ilosc as ilosc. idd is an int, so its text goes into the SQL unquoted without
        /// LiczbaSql.
        /// </summary>
        public string wew_Zwroc_Dok_PZ_ZAWART(string user, string g, string idurzadzenia , int idd)
        {
            try
            {
                // A rejected token returns the same "Błäd"-style text "Błąd" as a caught
                // exception, so a caller cannot tell the two apart from the result alone.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Błąd"; }
                string sql = "Select";
                sql += " (select top 1 prod_nazwa_id from produkty where produkty.prod_id=dzz.prod_id) as nazwa";
                sql += ",zddout_ilosc as ilosc";
                sql += " from DOK_PZ_zawart as dzz where ddout_id=" + idd;
                string[] tablewyjsc = { "nazwa", "ilosc" };
                // Both strings are passed as given to pb1.SQL_SelectStr_pusta together with the
                // two column names; this is the only method here using that helper instead of
                // SQL_Select_ciag_PZ_pusta.
                string tekst_polaczka = ";;;;;;;;;;;!;;;;;";
                string tekst_pol2 = "-!!!-!!!!!-!ddddd";
                string wynik = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, tablewyjsc, tekst_polaczka, tekst_pol2);

                return wynik;
            }
            catch (Exception ex)
            {
                // The log entry carries the method name and ex.ToString(), which includes the
                // stack trace; the caller only sees "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_Dok_PZ_ZAWART:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Sums zddout_ilosc over every DOK_PZ_zawart line of one document. idd arrives as text, so
        /// LiczbaSql turns anything that is not a whole long into 0; for example "abc" queries
        /// ddout_id=0.
        /// </summary>
        public string wew_Zwroc_Dok_PZ_ZAWART_sumailoscopakowan(string user, string g, string idurzadzenia, string  idd)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Błąd"; }
                // CAST to decimal(19,0) rounds the sum to a whole number, so 12.6 comes back as
                // 13; with no matching lines SUM gives NULL.
                string sql = "Select replace(CAST(sum(zddout_ilosc) AS decimal(19,0)),'.',',') as ilosc";
                sql += " from DOK_PZ_zawart as dzz where ddout_id=" + LiczbaSql(zmr.ReplaceAmrykany(idd));
                string[] tablewyjsc = { "ilosc" };
                string wynik = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, tablewyjsc);

                return wynik;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_Dok_PZ_ZAWART_sumailoscopakowan:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Same shape as the previous method but sums ilosc_na_magazyn, with the same rounding and
        /// the same handling of idd.
        /// </summary>
        public string Zwroc_Dok_PZ_ZAWART_sumailoscmag(string user, string g, string idurzadzenia, string idd)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Błąd"; }
                string sql = "Select replace(CAST(sum(ilosc_na_magazyn) AS decimal(19,0)),'.',',') as ilosc";
                sql += " from DOK_PZ_zawart as dzz where ddout_id=" + LiczbaSql(zmr.ReplaceAmrykany(idd));
                string[] tablewyjsc = { "ilosc" };
                string wynik = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, tablewyjsc);

                return wynik;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_Dok_PZ_ZAWART_sumailoscmag:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Lists documents of the given table at the warehouse named by mag that were issued today
        /// or in the four days before. Each row is DDOUT_numer, ' ~~ ' and data_operacji as
        /// nvarchar, newest DDOUT_ID first; a NULL data_operacji makes that row's whole text NULL
        /// under the default CONCAT_NULL_YIELDS_NULL setting.
        /// </summary>
        [WebMethod]
        public string Zwroc_Dok_dzisNRZ(string user, string g, string idurzadzenia, string Tablica, string mag)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_Dok_dzisNRZ")) { return "Błąd"; }
                string sql = "";
                
                    // Adding n days to ddout_data_wyst and comparing its year, month and day with
                    // today's matches documents issued n days ago. With n from 0 to 4, a document
                    // issued three days ago matches through the +3 branch. {2}, {3} and {4} are
                    // today's year, month and day from the server clock.
                    sql = string.Format(@"Select DDOUT_numer + ' ~~ ' + cast(t.data_operacji as nvarchar) as DDOUT_numer from {0} as t inner join s_magazyny as m on t.magazyn_id=m.mag_id where m.nazwa='{1}' 
                        and (
                        (year(ddout_data_wyst)={2} and month(ddout_data_wyst)={3} and day(ddout_data_wyst)={4}) 
                        OR
                        (year(ddout_data_wyst+1)={2} and month(ddout_data_wyst+1)={3} and day(ddout_data_wyst+1)={4})
                            OR
                            (year(ddout_data_wyst+2)={2} and month(ddout_data_wyst+2)={3} and day(ddout_data_wyst+2)={4})
                            OR
                            (year(ddout_data_wyst+3)={2} and month(ddout_data_wyst+3)={3} and day(ddout_data_wyst+3)={4})
                            OR
                            (year(ddout_data_wyst+4)={2} and month(ddout_data_wyst+4)={3} and day(ddout_data_wyst+4)={4})
                        )
                        and 
                        (
                            id_dok_pzs<>0 
                            or
                            id_dok_pzs=0 
                            or
                            (year(ddout_data_wyst)={2} and month(ddout_data_wyst)={3} and day(ddout_data_wyst)={4}) 
                        )
                        ORDER BY DDOUT_ID DESC", TabelaSql(zmr.ReplaceAmrykany(Tablica)), TekstSql(zmr.ReplaceAmrykany(mag)), DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day);

                string[] tablewyjsc = { "DDOUT_numer" };

                string wynik = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, tablewyjsc);

                return wynik;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Zwroc_Dok_dzisNRZ:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Same output as Zwroc_Dok_dzisNRZ, but only documents whose ddout_data_wyst falls on
        /// today's calendar day.
        /// </summary>
        [WebMethod]
        public string Zwroc_Dok_dzis(string user, string g, string idurzadzenia, string Tablica, string mag)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_Dok_dzis")) { return "Błąd"; }
                string sql = "";

                sql = string.Format("Select DDOUT_numer+ ' ~~ ' + cast(t.data_operacji as nvarchar) as DDOUT_numer from {0} as t inner join s_magazyny as m on t.magazyn_id=m.mag_id where m.nazwa='{1}' and year(ddout_data_wyst)={2} and month(ddout_data_wyst)={3} and (day(ddout_data_wyst)={4})  ORDER BY DDOUT_ID DESC", TabelaSql(zmr.ReplaceAmrykany(Tablica)), TekstSql(zmr.ReplaceAmrykany(mag)), DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day);

                string[] tablewyjsc = { "DDOUT_numer" };

                string wynik = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, tablewyjsc);

                return wynik;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Zwroc_Dok_dzis:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Forwards to Zwroc_Dok2 with an empty mode. For tables other than DOK_PZ and DOK_ZPF this
        /// applies the default window, from two days ago to tomorrow, and adds no mode-specific
        /// quantity filter.
        /// </summary>
        [WebMethod]
        public string Zwroc_Dok(string user, string g, string idurzadzenia, string Tablica, string mag)
        {
            return Zwroc_Dok2(user, g, idurzadzenia, Tablica, mag, "");
        }

        /// <summary>
        /// Builds one text column per document: DDOUT_numer followed by ' ~~ '-separated fields
        /// chosen by table. Rows are filtered by warehouse name, a date window and, in some modes,
        /// quantity conditions. Tablica and Tryb are compared after ToUpper; a null value that
        /// reaches a ToUpper call throws, is caught, and the method returns "Błąd".
        /// </summary>
        [WebMethod]
        public string Zwroc_Dok2(string user, string g, string idurzadzenia, string Tablica, string mag,string Tryb)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_Dok2")) { return "Błąd"; }
                string sqlwhere = "";
                string sql = "Select DDOUT_numer";
                // DOK_PZ shows the issue date as yyyy-mm-dd (the first 10 characters of style
                // 120), the counterparty short name and the first 300 characters of komentarz. Its
                // window runs from eight days ago to today on ddout_data_wyst and is built by
                // zmr.Dat.
                if (Tablica.ToUpper().Equals("DOK_PZ"))
                {
                    sql += " +' ~~ ' +substring(convert(nvarchar,t.ddout_data_wyst,120),1,10)";
                    sql  += " + ' ~~ ' + konh_naz_skrot";
                    sql += " + ' ~~ ' + substring(t.komentarz,1,300) ";
                    sqlwhere = " and " + zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(-8), "ddout_data_wyst", DateTime.Today);
                }
                else if (Tablica.ToUpper().Equals("DOK_ZPF"))
                {
                    // DOK_ZPF uses DDOUT_Data_SPRZ both for the shown date and for the window,
                    // which runs from 32 days ago to 3 days ahead. It keeps only rows with
                    // UZNAJZASPAROWANY=0 and a NULL przyjecie_zamkniete.
                    sql += " +' ~~ ' +substring(convert(nvarchar,t.DDOUT_Data_SPRZ,120),1,10)";
                    sqlwhere = " and " + zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(-32), "DDOUT_Data_SPRZ", DateTime.Today.AddDays(3));
                    sqlwhere += " and UZNAJZASPAROWANY=0 and przyjecie_zamkniete is null ";
                    sql += " +' ~~ '+konh_naz_skrot";
                    sql += " + ' ~~ ' + substring(t.komentarz,1,300) ";
                }
                else
                {
                    // Other tables show the issue date, and Tryb picks the window. Both
                    // order-driven modes filter DDOUT_TERMIN_ZAPLATY from today to tomorrow; any
                    // other mode filters ddout_data_wyst from two days ago to tomorrow. The mode
                    // strings must match exactly after ToUpper, spelling included.
                    sql += " +' ~~ ' +substring(convert(nvarchar,t.ddout_data_wyst,120),1,10)";
                    if (Tryb.ToUpper().Equals("WYDANIE NA SKLEP WG ZAMÓWEINIA"))
                    {
                        sqlwhere = " and " + zmr.Dat(user, g, idurzadzenia, DateTime.Today, "DDOUT_TERMIN_ZAPLATY", DateTime.Today.AddDays(1));

                    }
                    else   if (Tryb.ToUpper().Equals("WYDANIE DO INNEGO MAGAZYNU WG ZLECENIA"))
                    {
                        sqlwhere = " and " + zmr.Dat(user, g, idurzadzenia, DateTime.Today, "DDOUT_TERMIN_ZAPLATY", DateTime.Today.AddDays(1));
                    }
                    else
                    {
                        sqlwhere = " and " + zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(-2), "ddout_data_wyst", DateTime.Today.AddDays(1));
                    }

                    // DOK_REI shows komisja and opis instead of komentarz; a NULL komisja makes
                    // the whole row text NULL.
                    if (Tablica.ToUpper().Equals("DOK_REI"))
                    {
                        sql += " + ' ~~ ' + komisja + ' ~~ ' + substring(t.opis,1,300)";
                    }
                    else {
                        sql += " + ' ~~ ' + substring(t.komentarz,1,300) ";
                    }

                    if (Tablica.ToUpper().Equals("DOK_MMZ"))
                    {
                        // Each lookup is wrapped in isnull, so a zero or unmatched na_id_Magazynu
                        // or na_id_GRProd adds an empty field instead of turning the row NULL.
                        // After these come the issue date, the DDOUT_TERMIN_ZAPLATY date and
                        // ddout_id.
                        sql += " +' ~~ '+isnull((select top 1 nazwa from s_magazyny as m where t.na_id_Magazynu=m.mag_id and t.na_id_Magazynu>0),'') ";
                        sql += " +' ~~ '+isnull((select top 1 Grupa_w_Zam from s_grupy_produkcyjne as m where t.na_id_GRProd=m.id_grprod and t.na_id_GRProd>0),'') ";
                        sql += " +' ~~ ' +substring(convert(nvarchar,t.ddout_data_wyst,120),1,10)";
                        sql += " +' ~~ ' +substring(convert(nvarchar,t.DDOUT_TERMIN_ZAPLATY,120),1,10)";
                        sql += " +' ~~ ' +cast(t.ddout_id as nvarchar)";
                    }
                }
                sql += " as DDOUT_numer ";
                // TabelaSql keeps only letters, digits, underscore and dot, so the FROM clause
                // receives a bare identifier; for example "dok_mmz " becomes "dok_mmz".
                sql += string.Format(" from {0} as t inner join s_magazyny as m on t.magazyn_id=m.mag_id ", TabelaSql(zmr.ReplaceAmrykany(Tablica)));

                if (Tablica.ToUpper().Equals("DOK_ZPF") || Tablica.ToUpper().Equals("DOK_PZ"))
                {
                    // Only DOK_ZPF and DOK_PZ select konh_naz_skrot, so only they join
                    // kontrahenci. The inner join drops documents whose konh_id has no match.
                    sql += " inner join kontrahenci on kontrahenci.konh_id=t.konh_id ";
                }

                // The empty first argument fills the unused {0} slot, leaving the warehouse name
                // as {1} and the date condition as {2}. The name sits inside quotes after TekstSql
                // doubles its apostrophes.
                sql += string.Format(" where m.nazwa='{1}' {2}", "",
                    TekstSql(zmr.ReplaceAmrykany(mag)), sqlwhere);

                if (Tablica.ToUpper().Equals("DOK_RW"))
                {
                    if (Tryb.ToUpper().Equals("WYDANIE NA SKLEP WG ZAMÓWEINIA"))
                    {
                        // Keeps documents whose ordered total is at most their issued total,
                        // counting only lines with tryb_kor '-' or ''. Ordered 10 and issued 10
                        // passes; issued 7 does not. A document with no such lines gives 0<=0 and
                        // passes.
                        sql += " and isnull((select sum(zddout_ilosc) from dok_rw_zawart where dok_rw_zawart.ddout_id=t.ddout_id and (tryb_kor='-' or tryb_kor='')),0)<=isnull((select sum(zddout_ilosc_dowyd_mag) from dok_rw_zawart where dok_rw_zawart.ddout_id=t.ddout_id and (tryb_kor='-' or tryb_kor='')),0)";
                    }
                }
                else if (Tablica.ToUpper().Equals("DOK_MMZ"))
                {
                    if (Tryb.ToUpper().Equals("WYDANIE DO INNEGO MAGAZYNU WG ZLECENIA") || Tryb.ToUpper().Equals("WYDANIE NA SKLEP WG ZAMÓWEINIA"))
                    {
                        // Keeps documents with a NULL przyjecie_zamkniete whose normatyw total is
                        // above zero and differs from the ordered total. Normatyw 10 with ordered
                        // 4 passes, ordered 10 is dropped, and normatyw 0 is always dropped.
                        sql += " and przyjecie_zamkniete is null and isnull((select sum(zddout_ilosc) from dok_mmz_zawart where dok_mmz_zawart.ddout_id=t.ddout_id and (tryb_kor='-' or tryb_kor='')),0)<>isnull((select sum(zddout_ilosc_normatyw) from dok_mmz_zawart where dok_mmz_zawart.ddout_id=t.ddout_id and (tryb_kor='-' or tryb_kor='')),0) and isnull((select sum(zddout_ilosc_normatyw) from dok_mmz_zawart where dok_mmz_zawart.ddout_id=t.ddout_id and (tryb_kor='-' or tryb_kor='')),0)>0";
                    }
                }

                // DOK_ZPF sorts by its sale date, newest first, matching the date it shows; every
                // other table sorts by DDOUT_ID descending.
                if (Tablica.ToUpper().Equals("DOK_ZPF"))
                {
                    sql += string.Format("ORDER BY DDOUT_Data_SPRZ DESC", "");
                }
                else
                {
                    sql += string.Format("ORDER BY DDOUT_ID DESC", "");
                }
                string[] tablewyjsc = { "DDOUT_numer" };

                string wynik = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, tablewyjsc);

                return wynik;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Zwroc_Dok:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Lists documents of the named warehouse issued today or yesterday whose na_id_sklepu is
        /// non-zero, newest DDOUT_ID first. IsTokenOkIU receives "Zwroc_Dok" as the method name, as
        /// it does in Zwroc_Dok_poza.
        /// </summary>
        [WebMethod]
        public string Zwroc_Dok_pozaSKL(string user, string g, string idurzadzenia, string Tablica, string mag)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_Dok")) { return "Błąd"; }
                string zmr1 = "";
                
                {
                    // The +1 branch matches yesterday: a document issued yesterday, plus one day,
                    // equals today.
                    zmr1 = string.Format(@"
                        and (
                        (year(ddout_data_wyst)={0} and month(ddout_data_wyst)={1} and day(ddout_data_wyst)={2}) 
                        OR
                        (year(ddout_data_wyst+1)={0} and month(ddout_data_wyst+1)={1} and day(ddout_data_wyst+1)={2})
                        )", DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day);
                  
                }

                string sql = "Select DDOUT_numer+ ' ~~ ' + cast(t.data_operacji as nvarchar) ";
                // Appends ' ~~ ' and an empty string, so every row ends with an empty third field
                // after DDOUT_numer and data_operacji.
                sql += " +' ~~ '+ '' ";
                sql += " as DDOUT_numer ";
                sql += string.Format(" from {0} as t inner join s_magazyny as m on t.magazyn_id=m.mag_id ", TabelaSql(zmr.ReplaceAmrykany(Tablica)));

                sql += string.Format(" where m.nazwa='{1}' {2} and na_id_sklepu<>0 ORDER BY DDOUT_ID DESC", "",
                   TekstSql(zmr.ReplaceAmrykany(mag)), zmr1);


                string[] tablewyjsc = { "DDOUT_numer" };

                string wynik = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, tablewyjsc);

                return wynik;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Zwroc_Dok:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Same today-or-yesterday listing, but for every warehouse whose name differs from mag, as
        /// the &lt;&gt; comparison below shows.
        /// </summary>
        [WebMethod]
        public string Zwroc_Dok_poza(string user, string g, string idurzadzenia, string Tablica, string mag)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_Dok")) { return "Błąd"; }

                string zmr1 = "";
                if  (Tablica.ToUpper().Equals("DOK_ZPF"))
                {
                    // For DOK_ZPF the condition 1=0 makes the query return no rows, whatever else
                    // it contains. The konh_naz_skrot field and the kontrahenci join below apply
                    // only to that table.
                    zmr1 = " and 1=0";
                }
                else
                {
                    zmr1 = string.Format(@"
                        and (
                        (year(ddout_data_wyst)={0} and month(ddout_data_wyst)={1} and day(ddout_data_wyst)={2}) 
                        OR
                        (year(ddout_data_wyst+1)={0} and month(ddout_data_wyst+1)={1} and day(ddout_data_wyst+1)={2})
                        )", DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day);
                }

                string sql = "Select DDOUT_numer+ ' ~~ ' + cast(t.data_operacji as nvarchar) ";
                if (Tablica.ToUpper().Equals("DOK_ZPF"))
                {
                    sql += " +' ~~ '+konh_naz_skrot";
                }
                sql += " as DDOUT_numer ";
                sql += string.Format(" from {0} as t inner join s_magazyny as m on t.magazyn_id=m.mag_id ", TabelaSql(zmr.ReplaceAmrykany(Tablica)));

                if (Tablica.ToUpper().Equals("DOK_ZPF"))
                {
                    sql += " inner join kontrahenci on kontrahenci.konh_id=t.konh_id ";
                }

                sql += string.Format(" where m.nazwa<>'{1}' {2} ORDER BY DDOUT_ID DESC", "",
                   TekstSql(zmr.ReplaceAmrykany(mag)), zmr1);


                string[] tablewyjsc = { "DDOUT_numer" };

                string wynik = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, tablewyjsc);

                return wynik;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Zwroc_Dok:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Forwards to Zwroc_Dok_zawart2 with an empty mode, so DOK_RW and DOK_MMZ lines get no
        /// issued-quantity filter.
        /// </summary>
        [WebMethod]
        public string Zwroc_Dok_zawart(string user, string g, string idurzadzenia, string Tablica, string ddoutid)
        {
            return Zwroc_Dok_zawart2(user, g, idurzadzenia, Tablica, ddoutid, "");
        }

        /// <summary>
        /// Returns the lines of one document from the table's _zawart table as one "dane" column of
        /// six ' ~ '-separated fields, ordered by id_poz. The product name column is whatever
        /// pb1.Pskr() returns, placed into the SQL text as given. ddoutid goes through LiczbaSql,
        /// so non-numeric text selects ddout_id=0.
        /// </summary>
        [WebMethod]
        public string Zwroc_Dok_zawart2(string user, string g, string idurzadzenia, string Tablica, string ddoutid,string tryb)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_Dok_zawart")) { return "Błąd"; }
                if (ddoutid.Equals("")) { ddoutid = ""; }
                string sql = "";
                if (Tablica.ToUpper().Equals("DOK_RW"))
                {
                    // DOK_RW fields are name, zddout_ilosc, batch as Numer_parti(id_parti), net
                    // price, issued quantity and id_poz, taken only from lines with tryb_kor '-'
                    // or ''. The batch lookup is wrapped in isnull so a line without a matching
                    // batch gets an empty field instead of a NULL row.
                    sql = string.Format(@"Select 
                        (select p." + pb1.Pskr() + @" from produkty as p where p.prod_id=tz.prod_id) 
                        +' ~ '+cast(zddout_ilosc as nvarchar) 
                        +' ~ '+isnull((SELECT top 1 Numer_parti+'('+cast(s_partie.id_parti as nvarchar)+')' FROM [s_partie] where s_partie.Prod_id=tz.prod_id and s_partie.id_parti=tz.zid_parti),'') 
                        +' ~ '+cast(zddout_cena_n as nvarchar) 
                        +' ~ '+cast(zddout_ilosc_dowyd_mag as nvarchar) 
                        +' ~ '+cast(id_poz as nvarchar) 
                        AS dane 
                        from {0}_zawart as tz where (tz.tryb_kor='-' or tryb_kor='') and tz.ddout_id={1}", TabelaSql(zmr.ReplaceAmrykany(Tablica)), LiczbaSql(zmr.ReplaceAmrykany(ddoutid)));

                    if (tryb.ToUpper().Equals("WYDANIE NA SKLEP WG ZAMÓWEINIA"))
                    {
                        // In shop order mode a line is kept when, for its product across the
                        // document, the ordered total is at most the issued total and the line's
                        // own issued quantity is above zero. With lines ordering 3 and 5 and 8
                        // issued in all, lines with issued above 0 pass; with 6 issued in all,
                        // both are dropped.
                        sql += string.Format(" and isnull((select sum(zddout_ilosc) from {0}_zawart where {0}_zawart.ddout_id=tz.ddout_id and (tryb_kor='-' or tryb_kor='') and tz.prod_id={0}_zawart.prod_id),0)<=isnull((select sum(zddout_ilosc_dowyd_mag) from {0}_zawart where {0}_zawart.ddout_id=tz.ddout_id and (tryb_kor='-' or tryb_kor='') and tz.prod_id={0}_zawart.prod_id),0) and zddout_ilosc_dowyd_mag>0", TabelaSql(zmr.ReplaceAmrykany(Tablica)));
                    }

                    sql += string.Format(" ORDER BY id_poz", "");
                }
                else if (Tablica.ToUpper().Equals("DOK_REI"))
                {
                    // DOK_REI fields are name, ILOSC_STANFAKTYCZNY, batch and cenamag, followed by
                    // two empty fields so the row still has six fields like DOK_RW. No tryb_kor
                    // filter is applied.
                    sql = string.Format(@"Select 
                        (select p." + pb1.Pskr() + @" from produkty as p where p.prod_id=tz.prod_id) 
                        +' ~ '+cast(ILOSC_STANFAKTYCZNY as nvarchar) 
                        +' ~ '+isnull((SELECT top 1 Numer_parti+'('+cast(s_partie.id_parti as nvarchar)+')' FROM [s_partie] where s_partie.Prod_id=tz.prod_id and s_partie.id_parti=tz.zid_parti),'')
                        +' ~ '+cast(cenamag as nvarchar) 
                        +' ~ '
                        +' ~ '
                        AS dane 
                      from {0}_zawart as tz where tz.ddout_id={1} ", TabelaSql(zmr.ReplaceAmrykany(Tablica)), LiczbaSql(zmr.ReplaceAmrykany(ddoutid)));
                    sql += string.Format(" ORDER BY id_poz", "");
                }
                else if (Tablica.ToUpper().Equals("DOK_MMZ"))
                {
                    // DOK_MMZ builds the same six fields and tryb_kor filter as DOK_RW.
                    sql = string.Format(@"Select 
                        (select p." + pb1.Pskr() + @" from produkty as p where p.prod_id=tz.prod_id) 
                        +' ~ '+cast(zddout_ilosc as nvarchar) 
                        +' ~ '+isnull((SELECT top 1 Numer_parti+'('+cast(s_partie.id_parti as nvarchar)+')' FROM [s_partie] where s_partie.Prod_id=tz.prod_id and s_partie.id_parti=tz.zid_parti),'') 
                        +' ~ '+cast(zddout_cena_n as nvarchar) 
                        +' ~ '+cast(zddout_ilosc_dowyd_mag as nvarchar) 
                        +' ~ '+cast(id_poz as nvarchar) 
                        AS dane 
                        from {0}_zawart as tz where (tz.tryb_kor='-' or tryb_kor='') and tz.ddout_id={1}", TabelaSql(zmr.ReplaceAmrykany(Tablica)), LiczbaSql(zmr.ReplaceAmrykany(ddoutid)));

                    // Either order mode applies the same per-product check that DOK_RW applies in
                    // shop order mode.
                    if (tryb.ToUpper().Equals("WYDANIE DO INNEGO MAGAZYNU WG ZLECENIA") || tryb.ToUpper().Equals("WYDANIE NA SKLEP WG ZAMÓWEINIA"))
                    {
                        sql += string.Format(" and isnull((select sum(zddout_ilosc) from {0}_zawart where {0}_zawart.ddout_id=tz.ddout_id and (tryb_kor='-' or tryb_kor='') and tz.prod_id={0}_zawart.prod_id),0)<=isnull((select sum(zddout_ilosc_dowyd_mag) from {0}_zawart where {0}_zawart.ddout_id=tz.ddout_id and (tryb_kor='-' or tryb_kor='') and tz.prod_id={0}_zawart.prod_id),0) and zddout_ilosc_dowyd_mag>0", TabelaSql(zmr.ReplaceAmrykany(Tablica)));
                    }


                    sql += string.Format(" ORDER BY id_poz", "");
                }
                else
                {
                    // Any other table gives name, zddout_ilosc, batch, net price and two empty
                    // fields for every line of the document.
                    sql = string.Format(@"Select 
                      (select p." + pb1.Pskr() + @" from produkty as p where p.prod_id=tz.prod_id) 
                      +' ~ '+cast(zddout_ilosc as nvarchar) 
                      +' ~ '+isnull((SELECT top 1 Numer_parti+'('+cast(s_partie.id_parti as nvarchar)+')' FROM [s_partie] where s_partie.Prod_id=tz.prod_id and s_partie.id_parti=tz.zid_parti) ,'')
                        +' ~ '+cast(zddout_cena_n as nvarchar) 
                        +' ~ '
                        +' ~ '
                      AS dane 
                      from {0}_zawart as tz where tz.ddout_id={1} ", TabelaSql(zmr.ReplaceAmrykany(Tablica)), LiczbaSql(zmr.ReplaceAmrykany(ddoutid)));
                    sql += string.Format(" ORDER BY id_poz", "");
                }

                string[] tablewyjsc = { "dane" };

                string wynik = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, tablewyjsc);

                return wynik;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_Dok:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns the yyyy-mm-dd issue dates of dok_rei documents for one warehouse, shop short
        /// name and production group, newest first. Each name becomes an id through isnull(...,0),
        /// so an unknown name matches rows stored with id 0. An empty sklep_skrot fails the
        /// KONH_NAZ_SKROT&lt;&gt;'' test for every counterparty, so id_sklepu is then compared with
        /// 0.
        /// </summary>
        public string GetDOI(string user, string g, string idurzadzenia, string tryb, string sklep_skrot, string mag, string grupa_prod)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "GetDOI")) { return "Błąd"; }
                string sql = "";

                sql = string.Format(@"Select substring(convert(nvarchar,ddout_data_wyst,120),1,10) as data from dok_rei 
                      where 1=1 
                        and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{0}'),0) 
                        and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{1}'),0)  
                      and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{2}'),0) 
                     order by ddout_data_wyst desc", TekstSql(zmr.ReplaceAmrykany(mag)), TekstSql(zmr.ReplaceAmrykany(sklep_skrot)), TekstSql(zmr.ReplaceAmrykany(grupa_prod)));

                string[] tablewyjsc = { "data" };

                string wynik = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, tablewyjsc);

                return wynik;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetDOI:" + ex.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Lists lines that have a batch (zid_parti&gt;0) and zalokacja_id=0, from documents of the
        /// given table and warehouse issued after a cut-off taken from GetDOI. Each "dane" row
        /// holds name, zddout_ilosc, ILOSC_NA_MAGAZYN, Numer_parti, ddout_id and id_poz, ordered by
        /// newest document and then id_poz.
        /// </summary>
        [WebMethod]
        public string Zwroc_Dok_zawartAPZ(string user, string g, string idurzadzenia, string Tablica, string ddoutid,string tryb,string mag,string grupa_prod)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_Dok_zawartAPZ")) { return "Błąd"; }
                if (ddoutid.Equals("")) { ddoutid = ""; }
                string sql = "";

                // GetDOI is called with an empty shop and an empty group, so only the warehouse
                // name narrows the dok_rei lookup. Its raw result is logged before use.
                string doi = GetDOI(user, g, idurzadzenia, "", "", mag, "");
                pb1.dologuIU(user, g, idurzadzenia, "Zwroc_Dok_zawartAPZ:getdoi:" + doi);
                DateTime doi2;
                // An empty, "Błąd" or "!pusta!" result makes the cut-off the current time.
                // Otherwise the text is converted by zmr.ToDateTimeYYYYMMDD and then formatted for
                // the query by zmr.DatK.
                if (doi.Equals("") || doi.Equals("Błąd") || doi.Equals("!pusta!")) { doi2 = DateTime.Now; }
                else
                {
                    doi2 = zmr.ToDateTimeYYYYMMDD(doi);
                }

                if (Tablica.ToUpper().Equals("DOK_MMZ"))
                {
                    {
                        // For DOK_MMZ, mag is compared with the warehouse behind na_id_magazynu
                        // rather than MAGAZYN_ID, and only lines with tryb_kor '+' are listed.
                        sql = string.Format(@"Select 
                    (select p." + pb1.Pskr() + @" from produkty as p where p.prod_id=tz.prod_id) 
                    +' ~ '+cast(zddout_ilosc as nvarchar) 
                      +' ~ '+cast(ILOSC_NA_MAGAZYN as nvarchar) 
                    +' ~ '+isnull((SELECT top 1 Numer_parti FROM [s_partie] where s_partie.Prod_id=tz.prod_id and s_partie.id_parti=tz.zid_parti) ,'')
                      +' ~ '+cast(tz.ddout_id as nvarchar) 
                      +' ~ '+cast(tz.id_poz as nvarchar) 
                    AS dane 
                    from {0}_zawart as tz inner join {0} as t on t.ddout_id=tz.ddout_id  inner join s_magazyny on t.na_id_magazynu=s_magazyny.mag_id
                
                      where tz.zalokacja_id=0 and tz.zid_parti>0  and s_magazyny.nazwa='{1}' 
                      and ddout_data_wyst>{2}
                    ", TabelaSql(zmr.ReplaceAmrykany(Tablica)), TekstSql(zmr.ReplaceAmrykany(mag)), zmr.DatK(user, g, idurzadzenia, doi2));

                        sql += string.Format(" and tryb_kor='+'");
                    }
                }
                else
                {
                    {
                        // Other tables compare mag with the warehouse behind MAGAZYN_ID and add no
                        // tryb_kor condition.
                        sql = string.Format(@"Select 
                    (select p." + pb1.Pskr() + @" from produkty as p where p.prod_id=tz.prod_id) 
                    +' ~ '+cast(zddout_ilosc as nvarchar) 
                      +' ~ '+cast(ILOSC_NA_MAGAZYN as nvarchar) 
                    +' ~ '+isnull((SELECT top 1 Numer_parti FROM [s_partie] where s_partie.Prod_id=tz.prod_id and s_partie.id_parti=tz.zid_parti) ,'')
                      +' ~ '+cast(tz.ddout_id as nvarchar) 
                      +' ~ '+cast(tz.id_poz as nvarchar) 
                    AS dane 
                    from {0}_zawart as tz inner join {0} as t on t.ddout_id=tz.ddout_id  inner join s_magazyny on t.MAGAZYN_ID=s_magazyny.mag_id
                
                      where tz.zalokacja_id=0 and tz.zid_parti>0  and s_magazyny.nazwa='{1}' 
                      and ddout_data_wyst>{2}
                    ", TabelaSql(zmr.ReplaceAmrykany(Tablica)), TekstSql(zmr.ReplaceAmrykany(mag)), zmr.DatK(user, g, idurzadzenia, doi2));


                    }
                }

                // A non-empty group name limits documents to its id_grprod; an unknown name
                // resolves to 0.
                if (!grupa_prod.Equals(""))
                {
                    sql += string.Format(" and t.id_grprod=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{0}'),0)",TekstSql(zmr.ReplaceAmrykany( grupa_prod)));
                }

                sql += string.Format(" ORDER BY tz.ddout_id desc,tz.id_poz", "");
                string[] tablewyjsc = { "dane" };

                string wynik = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, tablewyjsc);

                return wynik;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_Dok_zawartAPZ:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns ddout_id, id_pz and the issue date of the first document with the given
        /// DDOUT_numer, as three columns. Unlike the other methods, Tablica goes through
        /// zmr.ReplaceAmrykany before the ToUpper comparisons. With no ORDER BY, top 1 picks an
        /// unspecified row if a number repeats.
        /// </summary>
        [WebMethod]
        public string Zwroc_Dok_id(string user, string g, string idurzadzenia, string Tablica, string DDOUT_numer)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_Dok_id")) { return "Błąd"; }
                string sql = "";

                // DOK_ZPF returns its stored id_pz. The tables listed next return 0 for id_pz but
                // the real date. Any other table returns 0 for both, so the three-column shape
                // stays the same for every table.
                if (zmr.ReplaceAmrykany(Tablica).ToUpper().Equals("DOK_ZPF"))
                {
                    sql = string.Format("Select top 1 ddout_id,id_pz,isnull(substring(convert(nvarchar,ddout_data_wyst,120),1,10),'') as ddout_data_wyst from {0} as t where DDOUT_numer='{1}'", TabelaSql(zmr.ReplaceAmrykany(Tablica)),
                   TekstSql(zmr.ReplaceAmrykany(DDOUT_numer)));
                }
                else if (zmr.ReplaceAmrykany(Tablica).ToUpper().Equals("DOK_MMZ") || zmr.ReplaceAmrykany(Tablica).ToUpper().Equals("DOK_PZ") || zmr.ReplaceAmrykany(Tablica).ToUpper().Equals("DOK_REI") || zmr.ReplaceAmrykany(Tablica).ToUpper().Equals("DOK_PRS") || zmr.ReplaceAmrykany(Tablica).ToUpper().Equals("DOK_WZ") || zmr.ReplaceAmrykany(Tablica).ToUpper().Equals("DOK_PZS"))
                {
                    sql = string.Format("Select top 1 ddout_id,0 as id_pz,isnull(substring(convert(nvarchar,ddout_data_wyst,120),1,10),'') as ddout_data_wyst from {0} as t where DDOUT_numer='{1}'", TabelaSql(zmr.ReplaceAmrykany(Tablica)),
                   TekstSql(zmr.ReplaceAmrykany(DDOUT_numer)));
                }
                else
                {
                    sql = string.Format("Select top 1 ddout_id, 0 as id_pz,0 as ddout_data_wyst from {0} as t where DDOUT_numer='{1}'", TabelaSql(zmr.ReplaceAmrykany(Tablica)),
                   TekstSql(zmr.ReplaceAmrykany(DDOUT_numer)));
                }

                string[] tablewyjsc = { "ddout_id","id_pz", "ddout_data_wyst" };

                string wynik = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, tablewyjsc);

                return wynik;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_Dok_id:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Removes every character other than ASCII letters, digits, underscore and dot; null gives
        /// an empty string. For example, "dok_rw; x" becomes "dok_rwx". Callers append "_zawart" to
        /// the result to name the line table.
        /// </summary>
        private static string TabelaSql(string nazwa)
        {
            return Regex.Replace(nazwa ?? "", "[^A-Za-z0-9_.]", "");
        }

        /// <summary>
        /// Doubles each apostrophe so the value stays one literal between the quotes it is placed
        /// in; for example, a'b becomes a''b. Null gives an empty string.
        /// </summary>
        private static string TekstSql(string tekst)
        {
            return (tekst ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Returns the text of the parsed long, or "0" when parsing fails. " -7 " gives "-7", while
        /// "4.2", "", null or a value beyond the long range give "0".
        /// </summary>
        private static string LiczbaSql(string wartosc)
        {
            long liczba;
            return long.TryParse(wartosc, out liczba) ? liczba.ToString() : "0";
        }


    }
}
