/*
 * Builds the product list for mk_Zwroty_Lista_pozycje as one SQL text and hands it to pb1 to run
 * and turn into a single string; a second method resolves a combined name/short-name key and
 * passes it on. mk_Zwroty_Lista_pozycje checks the token, converts dni into a day offset and
 * resolves the contractor id. It then composes a base SELECT, a filter chosen by tryb, an optional
 * production-group filter and an ORDER BY, in that order, each appended as text to the one before.
 * When pb1.NIP equals either of two fixed values, the time windows, document filters, extra OR
 * condition and sort column all differ from the default path. A failed token check or any
 * exception yields the string "Błąd".
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.ServiceModel;


namespace welrotix
{
    public partial class ws_esklepy : System.Web.Services.WebService
    {
        /// <summary>
        /// Returns one row per product with prod_on and act_sale both non-zero, limited to the
        /// contractor resolved from sklep_skrot. ilosc is the net DZ+PW quantity on the target day
        /// and iloscmax is a balance over a longer window. The target day is today shifted by dni
        /// days, so dni "0" means today and "-1" yesterday. With tryb "całość" rows are kept by a
        /// window balance; any other tryb keeps only rows whose ilosc is above zero. A null grupaPr
        /// or tryb throws inside the try and ends as "Błąd".
        /// </summary>
        [WebMethod]
        public string mk_Zwroty_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb)
        {
            string sql = ""; string res1 = "";
            int dni1 = 0;
            try
            {
                // On a failed token check no SQL is built, and the caller gets the same "Błąd"
                // text as after an exception, so the two cases cannot be told apart from the
                // result.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zwroty_Lista_pozycje"))
                {
                    res1 = "Błąd";
                }
                else
                {
                    //ustalenia daty pzycji kkoszykow
                    dni1 = zmr.varlong(dni);


                    // kh_id is placed as raw text into every konh_id comparison below, so every
                    // subquery counts only documents of this one contractor.
                    string kh_id = zmi.Get_KONH_ID(user, g, idurzadzenia, pb1, sklep_skrot);

                    string grupaPrSQL = "";
                    // An empty grupaPr adds no group filter. Otherwise the product must belong to
                    // the first production group whose Grupa_w_Zam matches. If no group matches,
                    // isnull turns the lookup into 0, so only products with ID_GRPROD 0 remain;
                    // the filter is not dropped.
                    if (!grupaPr.Equals(""))
                    {
                        grupaPrSQL = string.Format(@"
                        and p.ID_GRPROD = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{0}'), 0)"
                    , zmr.ReplaceAmrykany(grupaPr));
                    }



                    // dkh_sql becomes the iloscmax expression, placeholder {5} of dk_sql. It is RW
                    // quantity minus net PW plus DD quantity minus net DZ, where net means
                    // zddout_ilosc minus zddout_ilosc_braki. Each isnull counts a product with no
                    // documents as 0, so the sum never turns NULL.
                    string dkh_sql = "";
                    // For these two NIP values, RW and PW cover today+dni1-24 through today+dni1.
                    // DD and DZ run from the first day of the current month to the same end and
                    // skip rows where zbiorczy_id or id_korfak is non-zero. AddDays(-Day + 1)
                    // reaches the first of the month: on day 18 it steps back 17 days to day 1.
                    if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                    {
                        // Arguments map by index: {1} is the RW/PW date filter and {2} to {4} are
                        // empty, so {4} expands to nothing. {5} is the DD/DZ month filter and {6}
                        // the contractor id. Reordering the arguments would attach a window to the
                        // wrong documents.
                        dkh_sql = string.Format(
                    @"
                     isnull((select sum(dzz.zddout_ilosc) from dok_rw_zawart as dzz inner join dok_rw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={6}
                                    and {1}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={6}
                                    and {1}
                                    {4}
                        ),0)
                    +isnull((select sum(dzz.zddout_ilosc) from dok_dd_zawart as dzz inner join dok_dd as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id and zbiorczy_id=0   and id_korfak=0
                                    and dz.konh_id={6}
                                    and {5}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id  and zbiorczy_id=0  and id_korfak=0
                                    and dz.konh_id={6}
                                    and {5}
                                    {4}
                        ),0)
                    ",
                    zmr.ReplaceAmrykany(sklep_skrot),
                    zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni1 - 24), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni1)),
                    "", "", "",
                    zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(-DateTime.Today.Day + 1), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni1)),
                    kh_id);
                    }
                    else
                    {
                        // All four document types share one window, today+dni1-14 through
                        // today+dni1; with dni "0" that is the last 14 days up to today. The
                        // contractor id sits at {5} because this path has no separate DD/DZ
                        // filter.
                        dkh_sql = string.Format(
                    @"
                     isnull((select sum(dzz.zddout_ilosc) from dok_rw_zawart as dzz inner join dok_rw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={5}
                                    and {1}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={5}
                                    and {1}
                                    {4}
                        ),0)
                    +isnull((select sum(dzz.zddout_ilosc) from dok_dd_zawart as dzz inner join dok_dd as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={5}
                                    and {1}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={5}
                                    and {1}
                                    {4}
                        ),0)
                    ",
                    zmr.ReplaceAmrykany(sklep_skrot),
                    zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni1 - 14), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni1)),
                    "", "", "", kh_id);
                    }


                    // ilosc sums net DZ and net PW for the single day today+dni1, since zmr.Dat
                    // gets the same start and end date. dkh_sql is pasted in as iloscmax. The text
                    // ends after "act_sale <> 0", so the filters appended below continue this
                    // WHERE with "and".
                    string dk_sql = string.Format(
                    @"SELECT 
                p.prod_id as prod_id
                ,p.prod_naz_skrot
                ,p.prod_nazwa_id
                ,isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                            where dzz.prod_id=p.prod_id 
                                and dz.konh_id={6}
                                and {1}
                                {4}
                    ),0)
                +isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                            where dzz.prod_id=p.prod_id 
                                and dz.konh_id={6}
                                and {1}
                                {4}
                    ),0)
                    as ilosc
                    ,{5} as iloscmax
                from produkty as p where 1=1
                    and prod_on <> 0 and act_sale <> 0",
                    zmr.ReplaceAmrykany(sklep_skrot),
                    zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni1), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni1)),
                    "", "", "", dkh_sql, kh_id);

                    // From here sql grows only by concatenation. Keep the order of base query,
                    // tryb filter, group filter and ORDER BY, because ORDER BY must come last.
                    sql = dk_sql;


                    // ToLower uses the current culture, so "Całość" or "CAŁOŚĆ" also select this
                    // branch. Any other value, including an empty one, falls to the target-day
                    // filter.
                    if (tryb.ToLower().Equals("całość"))
                    {
                        if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                        {
                            // Keeps a product when 14-day RW plus month DD minus month DZ (same
                            // zbiorczy_id/id_korfak exclusions) minus 14-day PW is positive, or
                            // when its ilosc for the target day is positive. The outer parentheses
                            // keep the OR from escaping the preceding "and" conditions.
                            // Placeholders: {1} target day, {5} 14-day window, {6} month window,
                            // {7} contractor.
                            sql = sql + string.Format(
@"
                     and (isnull((select sum(dzz.zddout_ilosc) from dok_rw_zawart as dzz inner join dok_rw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={7}
                                    and {5}
                                    {4}
                        ),0)
                    +isnull((select sum(dzz.zddout_ilosc) from dok_dd_zawart as dzz inner join dok_dd as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id and dz.zbiorczy_id=0  and id_korfak=0
                                    and dz.konh_id={7}
                                    and {6}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id and dz.zbiorczy_id=0   and id_korfak=0
                                    and dz.konh_id={7}
                                    and {6}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={7}
                                    and {5}
                                    {4}
                        ),0)
                        >0
                or isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                            where dzz.prod_id=p.prod_id 
                                and dz.konh_id={7}
                                and {1}
                                {4}
                    ),0)
                +isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                            where dzz.prod_id=p.prod_id 
                                and dz.konh_id={7}
                                and {1}
                                {4}
                    ),0)
                    >0)
                        "
                            , zmr.ReplaceAmrykany(sklep_skrot),
                            zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni1), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni1)),
                            "", "", "",
                            zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni1 - 14), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni1)),
                            zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(-DateTime.Today.Day + 1), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni1)),
                            kh_id);

                        }
                        else
                        {
                            // Keeps a product only when RW plus DD minus net DZ minus net PW over
                            // the 14-day window {5} is positive. This is the same balance returned
                            // as iloscmax on this path, so every listed row has iloscmax above
                            // zero.
                            sql = sql + string.Format(
@"
                     and (isnull((select sum(dzz.zddout_ilosc) from dok_rw_zawart as dzz inner join dok_rw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={6}
                                    and {5}
                                    {4}
                        ),0)
                    +isnull((select sum(dzz.zddout_ilosc) from dok_dd_zawart as dzz inner join dok_dd as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={6}
                                    and {5}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={6}
                                    and {5}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={6}
                                    and {5}
                                    {4}
                        ),0)
                        >0)
                        "
                            , zmr.ReplaceAmrykany(sklep_skrot),
                            zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni1), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni1)),
                            "", "", "",
                            zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni1 - 14), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni1)),
                            kh_id);

                        }
                    }
                    else
                    {
                        // Keeps only products whose net DZ plus net PW on the target day is
                        // positive. The expression repeats the ilosc column because a SELECT alias
                        // cannot be referenced in the WHERE clause.
                        sql = sql + string.Format(
@"
                        and (
                        isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={5}
                                        and {1}
                                        {4}
                         ),0)
                        +isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={5}
                                        and {1}
                                        {4}
                         ),0)
                         >0
                        )"
                            , zmr.ReplaceAmrykany(sklep_skrot),
                            zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni1), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni1)),
                            "", "", "", kh_id);
                    }




                    // Appended after the tryb filter so it joins the WHERE with "and"; an empty
                    // grupaPrSQL leaves the query unchanged.
                    sql = sql + grupaPrSQL;


                    // The sort column follows the same two NIP values: prod_numer_id for them,
                    // prod_nazwa_id otherwise.
                    if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                    {
                        sql = sql + string.Format(" order by p.prod_numer_id ");
                    }
                    else
                    {
                        sql = sql + string.Format(" order by p.prod_nazwa_id ");
                    }
                    // kolumny names the five result columns in an order different from the SELECT
                    // list, with ilosc before prod_nazwa_id.
                    string[] kolumny = { "prod_id", "prod_naz_skrot", "ilosc", "prod_nazwa_id", "iloscmax" };
                    // The whole result comes back as one string from pb1.SQL_SelectStr_pusta, with
                    // "#" and "!@$!" passed as the separators.
                    res1 = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, kolumny, "#", "!@$!");
                }
            }
            catch (Exception e)
            {
                // The full exception text from e.ToString(), stack trace included, goes to the
                // log, while the caller sees only "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Zwroty_Lista_pozycje:" + e.ToString());
                res1 = "Błąd";
            }
            return res1;
        }
        /// <summary>
        /// Turns a key of the form prod_Nazwa_id + "/" + prod_naz_skrot + "/" into the product's
        /// short name and passes it, with the same user, store and device arguments, to
        /// Wypisz_Produkty_skrot_na_sklepie_odp. For example "12/ABC/" matches a product with
        /// nazwa_id "12" and skrot "ABC". It has no try block, so any exception goes straight to
        /// the web service caller.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie2_odp(string user, string g, string idurzadzenia, string sklep_skrot, string prod_skrot2)
        {
            // The key must include the trailing slash, because the comparison is an exact match
            // against the concatenated text.
            string sql = string.Format(@"SELECT 
                        p.prod_naz_skrot FROM produkty as p  
                    where p.prod_Nazwa_id + '/' + p.prod_naz_skrot+'/'='{0}' 
                 ", zmr.ReplaceAmrykany(prod_skrot2));


            string[] k = { "prod_Naz_skrot" };
            // Only wyniki_tymcz[0] is passed on. The query has no ORDER BY, so when several
            // products share a key, which row comes first is not fixed.
            string[] wyniki_tymcz = pb1.SQL_Select(user, g, idurzadzenia, sql, k);
            return Wypisz_Produkty_skrot_na_sklepie_odp(user, g, idurzadzenia, sklep_skrot, wyniki_tymcz[0]);

        }
    }
}
