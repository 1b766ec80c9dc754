/*
 * A web service class that builds SQL text for transfer documents and cake order lists and runs it
 * through pb1 helpers, returning plain strings. Every web method and the private helper first
 * check the caller with pb1.IsTokenOkIU using user, g and idurzadzenia, and answer "Błąd" when
 * that fails or an exception is caught. mk_Dodaj_MM finds or creates today's open document header
 * in the table named by TablDST and returns its DDOUT_ID. wew_mk_Dodaj_MM_pozycje_pid adds or
 * rewrites one product line of such a document in the matching "_zawart" table and calls zmm
 * methods around the write. The two Zamowienia_Torty methods list one shop's orders and the
 * 'Torty' products of a single order.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace welrotix
{
    public partial class ws_eodbiorcy : System.Web.Services.WebService
    {
        /// <summary>
        /// True only for non-null text that parses as a 64-bit integer in invariant culture;
        /// NumberStyles.Integer allows surrounding white space and a leading sign, so "12" and " -5
        /// " pass while "1.5", "" and null fail. Ids are checked with this before they are
        /// concatenated into SQL text.
        /// </summary>
        private static bool JestIdLiczbowe(string wartosc)
        {
            long v;
            return wartosc != null && long.TryParse(wartosc, NumberStyles.Integer, CultureInfo.InvariantCulture, out v);
        }
        /// <summary>
        /// Puts product pid on document MMId (a DDOUT_ID of TablDST) with quantity znak+Ilosc. If
        /// the document already has a line for this product, that line's quantity is replaced
        /// instead. The znak text is prepended to the quantity, so znak "-" with Ilosc "2,5" writes
        /// -2.5. Returns "mk_Dodaj_MM_pozycje:"+MMId when the write reported "wykonano". Otherwise
        /// it returns the raw write result, "!pusta!" for an empty result, or "Błąd".
        /// </summary>
        private string wew_mk_Dodaj_MM_pozycje_pid(string user, string g, string idurzadzenia, string TablDST, string MMId, string pid, string Ilosc, string TablZWR, string znak)
        {
            // Comma decimals become dots, so "2,5" is written as 2.5 in the SQL. This runs before
            // the try block, so an exception here is not caught by this method.
            Ilosc = Ilosc.Replace(",", ".");

            // Nothing is logged or queried until the token passes.
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "wew_mk_Dodaj_dost_pozycje_pid") == false)
            {
                return "Błąd";
            }
            
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_dost_pozycje_pid(MMID):" + MMId);
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_dost_pozycje_pid(pid):" + pid);
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_dost_pozycje_pid(ILOSC):" + Ilosc);

                // An empty pid is rejected here; a null pid throws on Equals and ends in the outer
                // catch, which also returns "Błąd".
                if (pid.Equals("") == true)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak pid:" + pid);
                    return "Błąd";
                }

                // Only the two ids are checked as integers; TablDST and TablZWR go through
                // zmr.ReplaceAmrykany instead.
                if (JestIdLiczbowe(pid) == false || JestIdLiczbowe(MMId) == false)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Niepoprawny pid lub MMId:" + pid + ":" + MMId);
                    return "Błąd";
                }

                // Reads the document header's konh_id for use in the price subqueries. If the read
                // throws, konh_id stays 0 and the subqueries then look for lines of konh_id 0.
                int konh_id = 0;
                string sql1 = string.Format("SELECT top 1 konh_id FROM [{0}] where ddout_id=" + zmr.ReplaceAmrykany(MMId) + " ", zmr.ReplaceAmrykany(TablDST));
                string[] kolumny1 = { "konh_id" };
                string[] wyn1 = pb1.SQL_Select(user, g, idurzadzenia, sql1, kolumny1);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "konh_id:" + wyn1[0]);
                    konh_id = zmr.varlong(wyn1[0]);
                }
                catch
                {
                    konh_id = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu konh_id");
                }


                // Looks for the highest id_poz already holding this product on the document. A
                // nonzero result selects the update branch; a failed read falls back to 0 and
                // selects the insert branch.
                int id_poz_ist = 0;
                string sql = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(MMId) + " and Prod_id = " + zmr.ReplaceAmrykany(pid) + " order by id_poz desc", zmr.ReplaceAmrykany(TablDST));
                string[] kolumny = { "id_poz" };
                string[] wyn = pb1.SQL_Select(user, g, idurzadzenia, sql, kolumny);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + wyn[0]);
                    id_poz_ist = zmr.varlong(wyn[0]);
                }
                catch
                {
                    id_poz_ist = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu id_poz");
                }

                // One fresh GUID string per call; every zmm call in either branch receives the
                // same value.
                string nrpar = Guid.NewGuid().ToString();
                string wyn2 = "";

                if (id_poz_ist == 0)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");

                    string sqltv = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(MMId) + " order by id_poz desc", zmr.ReplaceAmrykany(TablDST));
                    string[] kolumnytv = { "id_poz" };
                    string[] wynwtv = pb1.SQL_Select(user, g, idurzadzenia, sqltv, kolumnytv);
                    id_poz_ist = 0;
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + wynwtv[0]);
                        id_poz_ist = zmr.varlong(wynwtv[0]);
                    }
                    catch
                    {
                        id_poz_ist = 0;
                    }
                    id_poz_ist++;

                    string ZDDOUT_CENA_n_BEZR = "0";
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + id_poz_ist.ToString());
                    // Closing brackets in TablZWR are doubled so the name stays inside [ ]; for
                    // example a]b becomes a]]b.
                    string tabl_zwr = zmr.ReplaceAmrykany(TablZWR).Replace("]", "]]");
                    // Each of these eight subqueries copies one price, discount or VAT column from
                    // the newest line for this product in TablZWR belonging to the same konh_id.
                    // The newest line is the highest ddout_id, then the highest id_poz. isnull
                    // turns "no such line" into 0. They are embedded as expressions in the insert
                    // rather than run on their own.
                    string ZDDOUT_CENA_n_BEZR_sq = string.Format("isnull((SELECT top 1 ZDDOUT_CENA_n_BEZR  FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", tabl_zwr, konh_id, pid);
                    string ZDDOUT_CENA_B_BEZR_sq = string.Format("isnull((SELECT top 1 ZDDOUT_CENA_B_BEZR  FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", tabl_zwr, konh_id, pid);
                    string RABAT_CEN_sq = string.Format("isnull((SELECT top 1 RABAT_CEN           FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", tabl_zwr, konh_id, pid);
                    string zddout_vat_sq = string.Format("isnull((SELECT top 1 zddout_vat          FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", tabl_zwr, konh_id, pid);
                    string zddout_cena_n_sq = string.Format("isnull((SELECT top 1 zddout_cena_n       FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", tabl_zwr, konh_id, pid);
                    string zddout_cena_b_sq = string.Format("isnull((SELECT top 1 zddout_cena_b       FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", tabl_zwr, konh_id, pid);
                    string zddout_cena_n2_sq = string.Format("isnull((SELECT top 1 zddout_cena_n2      FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", tabl_zwr, konh_id, pid);
                    string zddout_cena_b2_sq = string.Format("isnull((SELECT top 1 zddout_cena_b2      FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", tabl_zwr, konh_id, pid);
                    string sql2 = "";

                    // Placeholder mapping: {0} MMId, {1} pid, {2} CENAMAG "0", {3} and {5} the
                    // signed quantity for Zddout_ilosc and ilosc_na_magazyn, {6} "0" for
                    // zid_parti, {8} table, {9} new id_poz, {10} to {17} the price subqueries.
                    sql2 = string.Format(@"Insert into [{8}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,ilosc_na_magazyn,zid_parti,id_poz
                            ,ZDDOUT_CENA_n_BEZR ,ZDDOUT_CENA_B_BEZR ,RABAT_CEN,zddout_vat,zddout_cena_n,zddout_cena_b,zddout_cena_n2,zddout_cena_b2)
                            Values({0},{1},{2},{3},{5},{6},{9}
                            ,{10},{11},{12},{13},{14},{15},{16},{17}
                            )",
                            zmr.ReplaceAmrykany(MMId)
                            , zmr.ReplaceAmrykany(pid)
                            , zmr.ReplaceAmrykany(ZDDOUT_CENA_n_BEZR.Replace(",", "."))
                            , znak + zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))
                            , 0
                            , znak + zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))
                            , "0"
                            , znak + zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))
                            , zmr.ReplaceAmrykany(TablDST)
                            , id_poz_ist
                            , ZDDOUT_CENA_n_BEZR_sq
                            , ZDDOUT_CENA_B_BEZR_sq
                            , RABAT_CEN_sq
                            , zddout_vat_sq
                            , zddout_cena_n_sq
                            , zddout_cena_b_sq
                            , zddout_cena_n2_sq
                            , zddout_cena_b2_sq
                            );

                    // The full insert text is logged before it runs.
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + sql2);
                    // The result is kept in wyn2 and compared with "wykonano" after the branches.
                    wyn2 = pb1.WykonajIIN(user, g, idurzadzenia, sql2);

                 
                    // If zmm.setmagazynDOK_ does not answer "wykonano" for the new line, "Błąd" is
                    // returned at once. Licznag_ is then skipped, and the inserted row is not
                    // removed here.
                    if (zmm.setmagazynDOK_(user, g, idurzadzenia, TablDST, MMId, id_poz_ist.ToString(), nrpar).Equals("wykonano") == false)
                    {
                        return "Błąd";
                    }
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_poz:" + id_poz_ist);

                    // setmagazynDOKwyc_ runs before the quantity update and setmagazynDOK_ilosc_
                    // after it, both with the same line and nrpar. If the first call fails, the
                    // row is left unchanged.
                    if (zmm.setmagazynDOKwyc_(user, g, idurzadzenia, TablDST, MMId, id_poz_ist.ToString(), nrpar).Equals("wykonano") == false)
                    {
                        return "Błąd";
                    }


                    string sql3 = "";
                    // Both quantity columns are overwritten, not increased. For example, an
                    // existing 3 with Ilosc "2" and an empty znak becomes 2, not 5. The table name
                    // has its closing brackets doubled.
                    sql3 = string.Format(@"update t set Zddout_ilosc={1},ilosc_na_magazyn={1}   from [{0}_ZAWART] as t where ddout_id=" + zmr.ReplaceAmrykany(MMId) + @" and id_poz=" + id_poz_ist
                            , zmr.ReplaceAmrykany(TablDST).Replace("]", "]]")
                            , znak + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")));
                    wyn2 = pb1.WykonajUPD_pusta(user, g, idurzadzenia, sql3);


                    // This call receives Ilosc without znak.
                    if (zmm.setmagazynDOK_ilosc_(user, g, idurzadzenia, TablDST, MMId, id_poz_ist.ToString(), Ilosc, nrpar).Equals("wykonano") == false)
                    {
                        return "Błąd";
                    }
                }

                // Only a "wykonano" write triggers zmm.Licznag_ for the whole document and
                // replaces the result with "mk_Dodaj_MM_pozycje:"+MMId.
                if (wyn2.Equals("wykonano") == true)
                {
                    zmm.Licznag_(user, g, idurzadzenia, TablDST, MMId);
                    wyn2 = "mk_Dodaj_MM_pozycje:" + MMId;
                }

                // This keeps the success path from returning an empty string.
                if (wyn2.Equals("") == true)
                {
                    wyn2 = "!pusta!";
                }
                return wyn2;
            }
            catch (Exception ex)
            {
                // Any exception in the steps above is logged in full and answered with "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_MM_pozycje:" + ex.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Returns the DDOUT_ID of an open document (status_id=1) dated today in TablDST, matching
        /// warehouse Magazyn, group GrupaProd, contractor na_sklep_skrot, shop sklep_skrot and a
        /// numer_dok_wis starting with "M". If none exists, it inserts one and returns its id. A
        /// second call on the same day with the same arguments finds the first document instead of
        /// adding another.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_MM(string user, string g, string idurzadzenia, string TablDST, string sklep_skrot, string Magazyn, string na_sklep_skrot, string GrupaProd)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_MM") == false)
            {
                return "Błąd";
            }
            
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_MM:" + sklep_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_MM:na:" + na_sklep_skrot);

                pb1.dologuIU(user, g, idurzadzenia, Magazyn);

                // The prefix is "M". With numerdokwiewielimagw34 empty, the filter matches any
                // numer_dok_wis whose first character is M. A nonempty value would require an
                // exact match on M followed by that value.
                string numerdokwiewielimagw33a = "";
                string numerdokwiewielimagw33b = "";
                string numerdokwiewielimagw34 = "";

                numerdokwiewielimagw33a = "M";
                if (numerdokwiewielimagw34.Equals("") == true || numerdokwiewielimagw34.Equals("0") == true)
                {
                    numerdokwiewielimagw33b = " and substring(numer_dok_wis,1,1) = '" + numerdokwiewielimagw33a + "'";
                }
                else
                {
                    numerdokwiewielimagw33a = numerdokwiewielimagw33a + numerdokwiewielimagw34;
                    numerdokwiewielimagw33b = " and numer_dok_wis = '" + numerdokwiewielimagw33a + "'";
                }

                string sql = "";

                // An empty recipient defaults to the sending shop, so konh_id and id_sklepu
                // resolve from the same name.
                if (na_sklep_skrot.Equals("") == true)
                {
                    na_sklep_skrot = sklep_skrot;

                }

                // Each name is resolved with isnull(...,0), so an unknown name becomes 0 and only
                // matches rows holding 0. {3} na_sklep_skrot filters konh_id, {6} sklep_skrot
                // filters id_sklepu, and {4} is the date condition zmr.Dat builds from today for
                // D.ddout_data_wyst.
                string sqldst = string.Format(@"SELECT top 1 DDOUT_ID FROM [{0}] as d 
                        where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                        and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                        and   konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                        and   id_sklepu = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{6}'),0)
                        {5}
                        and {4} 
                        and status_id=1
                        ", zmr.ReplaceAmrykany(TablDST).Replace("]", "]]"), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(na_sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today.Date, "D.ddout_data_wyst", DateTime.Today.Date), numerdokwiewielimagw33b, zmr.ReplaceAmrykany(sklep_skrot));

                string[] kolumnydst = { "DDOUT_ID" };
                var rezultatdst = pb1.SQL_Select(user, g, idurzadzenia, sqldst, kolumnydst);

                // Both an empty id and a failed read fall through to creating a new document; only
                // a non-empty id is returned here.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + rezultatdst[0]);

                    if (rezultatdst[0].Equals("") == false)
                    {
                        return rezultatdst[0];
                    }

                }
                catch (Exception rr)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (mk_Dodaj_MM:1029a):" + rr.ToString());
                }

                pb1.dologuIU(user, g, idurzadzenia, "dodaje dokument");

                // Number, number text and document kind are fetched before the insert with prefix
                // "M". They are placed unquoted into DDOUT_NUMER, num_ndok and rodzdok.
                string numerdok = zmi.Get_Sql_numndok(user, g, idurzadzenia, zmr.ReplaceAmrykany(TablDST), "", zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), sklep_skrot, "", "0", "M", "", "");
                string numerstr = zmi.Get_Sql_numerstr(user, g, idurzadzenia, zmr.ReplaceAmrykany(TablDST), "", zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), sklep_skrot, "", "0", "M", "", "");
                string rdok = zmi.Get_Sql_rodzdok(TablDST);

                sql = "";

                // The new header gets getdate() for both dates, status '1', FAKOUT_WYST = user,
                // numer_dok_wis "M" and PodTypDokumentu 4. The status and "M" are the same values
                // the lookup above filters on.
                sql = string.Format(@"
                                Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,id_sklepu,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST,rodzdok,numer_dok_wis,id_grprod,PodTypDokumentu) 
                                Values(
                                 getdate()
                                ,getdate()
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{10}'),0)
                                ,'{5}'
                                ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                ,{12}
                                ,{13}
                                ,'{8}'
                                ,{14}
                                ,'{9}'
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{11}'), 0)
                                ,4
                                )"
                                
                                
                                , zmr.ReplaceAmrykany(na_sklep_skrot)
                                , DateTime.Now.Month.ToString()
                                , DateTime.Now.Year.ToString()
                                , zmr.ReplaceAmrykany(TablDST)
                                , ""
                                , "1"
                                , ""
                                , zmr.ReplaceAmrykany(Magazyn)
                                , user
                                , numerdokwiewielimagw33a
                                , zmr.ReplaceAmrykany(sklep_skrot)
                                , zmr.ReplaceAmrykany(GrupaProd)
                                , numerstr
                                , numerdok
                                , rdok
                                );

                string wynpp = pb1.WykonajIIN(user, g, idurzadzenia, sql);


                if (wynpp.Equals("wykonano") == true)
                {
                    // Reruns the same lookup ordered by DDOUT_ID descending, so the highest
                    // matching id is read back as the new document's id.
                    string sqldst2 = sqldst + @" order by d.DDOUT_ID desc";

                    string[] kolumnydst2 = { "DDOUT_ID" };
                    var rezultatdst2 = pb1.SQL_Select(user, g, idurzadzenia, sqldst2, kolumnydst2);

                    try
                    {
                        string zewn=rezultatdst2[0];

                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_MM:" + zewn);

                        // An empty id is reported as "!pusta!" rather than an empty string.
                        if (zewn.Equals("") == true)
                        {
                            zewn = "!pusta!";
                        }
                        return zewn;

                    }
                    catch (Exception rr)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (mk_Dodaj_MM:1029a):" + rr.ToString());

                        return "Błąd";

                    }

                }
                else
                {
                    // A failed insert returns its raw result, or "!pusta!" when that result is
                    // empty.
                    if (wynpp.Equals("") == true)
                    {
                        wynpp = "!pusta!";
                    }
                    return wynpp;
                }

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_MM:" + ex.ToString());
                return "Błąd";
            }
        }



        /// <summary>
        /// Lists distinct orders (Zam_id, data, OdbiorcaStr) of the contractor named sklep_skrot
        /// whose date falls in the range zmr.Dat builds from today to today plus 60 days. Only
        /// orders with a non-empty OdbiorcaStr are listed, and the group condition is applied. Here
        /// the token check sits inside the try, so an exception there is logged too.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Torty_Lista(string user, string g, string idurzadzenia, string sklep_skrot,string grupaPr)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista") == false)
                {
                    return "Błąd";
                }
                string sql = "";

                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista:" + sklep_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista:" + grupaPr);

                DateTime dt1 = DateTime.Today.Date;
                DateTime dt2 = DateTime.Today.Date.AddDays(60);

                var dt1a = dt1;

                var dt2a = dt2;

                // The group condition is inserted once as {4} in the WHERE text and appended again
                // below with any "dz." turned into "p.".
                string tgrupa = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                // Left joins to the order lines and products let the p.ID_GRPROD condition filter
                // orders. DISTINCT folds an order with several lines into one row.
                sql = string.Format(@"SELECT DISTINCT 
                    dz.Zam_id
                    ,dz.data                    
                    ,dz.OdbiorcaStr
					          from dok_zam as dz left join dok_zam_zawart as dzz on dzz.zam_id=dz.zam_id left join produkty as p on p.prod_id=dzz.prod_id
                    where dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                    and {1}
                    {4}
					          and (dz.odbiorcastr<>'')"
                    , zmr.ReplaceAmrykany(sklep_skrot)
                    , zmr.Dat(user, g, idurzadzenia, dt1a.Date, "Dz.DATA", dt2a.Date)
                    , ""
                    , ""
                    , tgrupa
                );

                sql += tgrupa.Replace("dz.", "p.");

                sql += string.Format(@"
                        order by dz.data,dz.Zam_id");

                string[] kolumny = {  "Zam_id", "data","OdbiorcaStr" };
                // The string from SQL_SelectStr_pusta, built with the three columns and the two
                // given separator arguments, is returned unchanged.
                string wyn = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, kolumny,"#","!@$!");
                return wyn;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zamowienia_Torty_Lista:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// jeśli tryb = całość, wtedy produkty z ceną w rabatach kontrahenta lub w cenniku, w innym wypadku (puste lub nie całość) tylko produkty z ilością w dokumencie
        /// </summary>
        [WebMethod]
        public string Zamowienia_Torty_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dokid, string tryb)
        {
            // Each listed product has grupa2 'Torty' and non-zero prod_on and ACT_mobile_sklep.
            // Its quantity and id_poz come from order dokid, counted only when that order belongs
            // to sklep_skrot's contractor and has a recipient text on its header or in a matching
            // comment row.
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje") == false)
                {
                    return "Błąd";
                }

                // dokid is concatenated into several subqueries, so it must be an integer.
                if (JestIdLiczbowe(dokid) == false)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje:niepoprawny dokid:" + dokid);
                    return "Błąd";
                }


                string sql = "";

                string tgrupa = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                // Reads the order date as yyyyMMdd text: style 120 gives "yyyy-mm-dd hh:mi:ss",
                // the first 10 characters are kept and the dashes removed. A failed read throws
                // and ends in the outer catch.
                string sqld = string.Format(@"SELECT top 1 replace(substring(convert(nvarchar,data,120),1,10),'-','') as dzienYYYYMMDD FROM dok_zam as dz where dz.zam_id = {0}", zmr.ReplaceAmrykany(dokid));
                string[] kolumnyd = { "dzienYYYYMMDD" };
                string resd = pb1.SQL_Select(user, g, idurzadzenia, sqld, kolumnyd)[0];

                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje:dzienYYYYMMDD:" + resd);
                // The ilosc and id_poz subqueries take one line of order dokid for the product
                // under the same filters. ilosc is rounded to 3 places, cast to text, and any
                // ".000000" in it is removed.
                sql = string.Format(@"SELECT 
                p.prod_id as prod_id
                ,p.prod_naz_skrot
                ,p.prod_nazwa_id
                ,(select top 1 replace(cast(round((dzz.ilosc1),3) as nvarchar),'.000000','') from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                  where dzz.prod_id=p.prod_id 
                  and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                  and {1}
                  {4}
      					  and (dz.odbiorcastr<>'' or (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1)
                ) as ilosc
                ,(select top 1 dzz.id_poz from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                  where dzz.prod_id=p.prod_id 
                  and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                  and {1}
                  {4}
      					  and (dz.odbiorcastr<>'' or (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1)
                ) as id_poz
                from produkty as p where 1=1
                    and grupa2='Torty'
                    and prod_on <> 0 and ACT_mobile_sklep <> 0"
                    , zmr.ReplaceAmrykany(sklep_skrot)
                    ,  " dz.zam_id="+ zmr.ReplaceAmrykany(dokid)
                    , zmr.ReplaceAmrykany(dokid)
                    , ""
                    , tgrupa
                );

               // The converted date is used only for the price list lookup in "całość" mode.
               DateTime dde = zmr.ToDateTimeYYYYMMDD(resd);
               pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje:ps:" + dde.ToString());

                // A null tryb becomes "" and the text is lowercased, so "CAŁOŚĆ" also selects this
                // branch; any other value takes the else branch.
                if ((tryb ?? "").ToLower().Equals("całość")==true) {
                    //nazwa
                    string nazwa = "";
                    // Reads the contractor's lcen_nazwa_id for the price list expression. If the
                    // read throws, a fixed literal is passed to zmw.T_CENNIKI_CenaStr instead.
                    string tabsql = string.Format(@"Select top 1 lcen_nazwa_id from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='{0}'", zmr.ReplaceAmrykany(sklep_skrot));
                    try
                    {
                        string[] kolumnysz = { "lcen_nazwa_id" };
                        string razult = pb1.SQL_Select(user, g, idurzadzenia, tabsql, kolumnysz)[0];

                        nazwa = razult;

                        pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:NAZWA(" + sklep_skrot + "):" + nazwa);
                    }
                    catch (Exception e)
                    {
                        nazwa = "!!!!@!@!@!@!@";
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:rabatcen:" + e.ToString());
                    }

                    // Appends "and (A or B)". A is a discount row for this contractor and product
                    // with non-zero CENA_PO_RABACIE_B. B is the price expression for date dde and
                    // list nazwa being non-zero.
                    sql = sql + @" 
                                    and (";


                    //rabat cen
                    sql = sql + @"     
                                    (Select top 1 1 from [KONTRAHENCI_RABATY_CEN] as rc 
                                                    inner join kontrahenci as k on rc.konh_id=k.konh_id 
                                                    where k.konh_naz_skrot='" + zmr.ReplaceAmrykany(sklep_skrot) + @"' 
                                                        and rc.prod_id=p.prod_id 
                                                        and rc.[CENA_PO_RABACIE_B]<>0
                                    )=1";

                    //cennik
                    sql = sql + @" or "
                                + zmw.T_CENNIKI_CenaStr(user, g, idurzadzenia, dde, nazwa, "p.") +
                                @"<>0";

                    sql = sql + @" )";
                }
                else
                {
                    // Keeps only products whose summed quantity on order dokid is non-zero. A
                    // product absent from the order sums to NULL, and NULL<>0 is not true, so it
                    // is left out.
                    sql = sql + string.Format(@"
                    and 
                        (select replace(cast(round(sum(dzz.ilosc1),3) as nvarchar),'.000000','') from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                    and {1}
                                    {4}
								    and (dz.odbiorcastr<>'' or (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1)
                        )<>0"
                        , zmr.ReplaceAmrykany(sklep_skrot)
                        , " dz.zam_id=" + zmr.ReplaceAmrykany(dokid)
                        , ""
                        , ""
                        , tgrupa
                    );
                }



                // The group condition is appended once more after the mode filter, before the
                // ordering by prod_numer_id.
                sql += tgrupa.Replace("dz.", "p.");

                sql += string.Format(@"
                        order by p.prod_numer_id");

                // Five columns are read, listed with ilosc before prod_nazwa_id.
                string[] kolumny = { "prod_id", "prod_naz_skrot","ilosc", "prod_nazwa_id", "id_poz" };
                string wyn = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, kolumny, "#", "!@$!");
                return wyn;
            }
            catch (Exception ex)
            {
                // Any exception, including a failed date read, is logged and answered with "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_dost_Lista_pozycje:" + ex.ToString());
                return "Błąd";
            }

        }
    }
}
