/*
 * Web methods for creating and filling transfer documents and for reading and creating cake
 * orders, all built as SQL text and run through pb1. Each public method first passes the caller's
 * user, g and idurzadzenia to pb1.IsTokenOkIU and returns "Błąd" if the check fails. The two
 * header methods, mk_Dodaj_MM and mk_Dodaj_zam_dta, first look for a matching open header and
 * return its id. They insert a new header only when no match is found, then read back the newest
 * id. The private position method inserts or rewrites one line of a document and calls zmm methods
 * around that write, with one GUID shared by all of them. The two list methods return rows through
 * pb1.SQL_SelectStr_pusta using the separators "#" and "!@$!".
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using System.Globalization;



namespace welrotix
{
    public partial class ws_esklep : System.Web.Services.WebService
    {
        /// <summary>
        /// Doubles every closing bracket so the name stays a single identifier when placed between
        /// [ and ]; for example "a]b" becomes "a]]b", which SQL Server reads back as a]b. A null
        /// name throws NullReferenceException from Replace.
        /// </summary>
        private static string NazwaTabeliSqlBezNawiasow(string nazwa)
        {
            return nazwa.Replace("]", "]]");
        }

        /// <summary>
        /// Accepts only whole numbers in the long range, with optional surrounding whitespace and
        /// invariant culture. No sign is allowed, so " 12 " passes while "-3", "1.0", "" and null
        /// fail. Values that pass are placed unquoted into SQL text by the callers.
        /// </summary>
        private static bool CzyLiczbaCalkowitaSql(string wartosc)
        {
            long tmp;
            return long.TryParse(wartosc, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out tmp);
        }

        /// <summary>
        /// NumberStyles.Float allows whitespace, a leading sign, a decimal point and an exponent,
        /// but no thousands separator. "2.5", "-1" and "1e2" pass, while "2,5" fails, so callers
        /// turn commas into dots first. Values outside the decimal range also fail.
        /// </summary>
        private static bool CzyLiczbaSql(string wartosc)
        {
            decimal tmp;
            return decimal.TryParse(wartosc, NumberStyles.Float, CultureInfo.InvariantCulture, out tmp);
        }

        /// <summary>
        /// Adds or rewrites the line for product pid in document MMId of table TablDST, with
        /// quantity znak + Ilosc (znak "-" and Ilosc "3" store -3). It returns "Błąd" on any failed
        /// step. After a successful write it returns "mk_Dodaj_MM_pozycje:" + MMId, "!pusta!" for
        /// an empty write result, or otherwise the write result text.
        /// </summary>
        private string wew_mk_Dodaj_MM_pozycje_pid(string user, string g, string idurzadzenia, string TablDST, string MMId, string pid, string Ilosc, string TablZWR, string znak)
        {
            // Runs before validation so a decimal comma is accepted: "2,5" becomes "2.5" and then
            // passes CzyLiczbaSql.
            Ilosc = Ilosc.Replace(",", ".");

            // The token check here is made under the name "wew_mk_Dodaj_dost_pozycje_pid". When it
            // fails, "Błąd" is returned without any log entry.
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "wew_mk_Dodaj_dost_pozycje_pid"))
            {

                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_dost_pozycje_pid(MMID):" + MMId); 
                    pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_dost_pozycje_pid(pid):" + pid); 
                    pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_dost_pozycje_pid(ILOSC):" + Ilosc);

                    // An empty pid gets its own log line before the general numeric check below.
                    if (pid.Equals("")){
                        pb1.dologuIU(user, g, idurzadzenia, "Brak pid:" + pid);
                        return "Błąd";
                    }

                    // MMId, pid and Ilosc are later written into SQL without quotes, so they must
                    // read as plain numbers here.
                    if (!CzyLiczbaCalkowitaSql(MMId) || !CzyLiczbaCalkowitaSql(pid) || !CzyLiczbaSql(Ilosc))
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Błędne dane pozycji");
                        return "Błąd";
                    }


                    // One GUID is created per call and handed to every zmm call below, so they all
                    // receive the same value.
                    string IdGuida = Guid.NewGuid().ToString();

                    ///mmid
                    Int32 konh_id = 0;
                    // Reads the contractor id from the document header; TablDST passes through
                    // ReplaceAmrykany and then has its brackets doubled before it becomes the
                    // table name.
                    string s = string.Format("SELECT top 1 konh_id FROM [{0}] where ddout_id=" + zmr.ReplaceAmrykany(MMId) + " ", NazwaTabeliSqlBezNawiasow(zmr.ReplaceAmrykany(TablDST)));
                    string[] w = { "konh_id" };
                    string[] wartosci = pb1.SQL_Select(user, g, idurzadzenia, s, w);

                    // If no row comes back or conversion throws, konh_id falls back to 0. The
                    // price subqueries below then search history for konh_id=0.
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "konh_id:" + wartosci[0]);
                        konh_id = zmr.varlong(wartosci[0]);
                    }
                    catch
                    {
                        konh_id = 0;
                        pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu konh_id");
                    }
                    ///Id_oz
                    Int32 id_poz = 0;
                    // Looks for the newest existing line of this product in this document. A
                    // nonzero result sends the call to the update branch, so each product ends up
                    // on one line.
                    s = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(MMId) 
                    +" and Prod_id = " + zmr.ReplaceAmrykany(pid)
                    +" order by id_poz desc", NazwaTabeliSqlBezNawiasow(zmr.ReplaceAmrykany(TablDST)));
                    string[] w3 = { "id_poz" };
                    string[] wartosci3 = pb1.SQL_Select(user, g, idurzadzenia, s, w3);

                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + wartosci3[0]);
                        id_poz = zmr.varlong(wartosci3[0]);
                    }
                    catch
                    {
                        id_poz = 0;
                        pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu id_poz");
                    }

                    ///wstazwianie
                    string rezultat = "";

                    // Insert branch: the product has no line yet in this document.
                    if (id_poz == 0)
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
                        string s1 = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(MMId) 
                        + " order by id_poz desc", NazwaTabeliSqlBezNawiasow(zmr.ReplaceAmrykany(TablDST)));
                        string[] w1 = { "id_poz" };
                        string[] wartosci1 = pb1.SQL_Select(user, g, idurzadzenia, s1, w1);
                        id_poz = 0;
                        try
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + wartosci1[0]);
                            id_poz = zmr.varlong(wartosci1[0]);
                        }
                        catch
                        {
                            id_poz = 0;
                        }
                        id_poz = id_poz + 1;

                        // CENAMAG is written as 0 for new lines.
                        string wartosc_Cena = "0";
                        pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + id_poz.ToString());

                        // z names the table pair (z and z_zawart) whose history supplies prices
                        // for the new line.
                        string z = NazwaTabeliSqlBezNawiasow(TablZWR);

                        // a to h are SQL subquery texts, not values. Each one is embedded in the
                        // INSERT, so the database picks one price column from the newest matching
                        // history line (newest document first, then highest id_poz) for the same
                        // contractor and product. If there is no such line, isnull yields 0. For
                        // example, with documents 10 and 12 both holding the product, the values
                        // come from document 12.
                        string a = string.Format("isnull((SELECT top 1 ZDDOUT_CENA_n_BEZR  FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)",z, konh_id.ToString(), pid);
                        string b = string.Format("isnull((SELECT top 1 ZDDOUT_CENA_B_BEZR  FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", z, konh_id.ToString(), pid);
                        string c = string.Format("isnull((SELECT top 1 RABAT_CEN           FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", z, konh_id.ToString(), pid);
                        string d = string.Format("isnull((SELECT top 1 zddout_vat          FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", z, konh_id.ToString(), pid);
                        string e = string.Format("isnull((SELECT top 1 zddout_cena_n       FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", z, konh_id.ToString(), pid);
                        string f = string.Format("isnull((SELECT top 1 zddout_cena_b       FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", z, konh_id.ToString(), pid);
                        string g1 = string.Format("isnull((SELECT top 1 zddout_cena_n2      FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", z, konh_id.ToString(), pid);
                        string h = string.Format("isnull((SELECT top 1 zddout_cena_b2      FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", z, konh_id.ToString(), pid);

                        string sqlPozycji = "";
                        // The quantity is written as znak + Ilosc to both Zddout_ilosc ({3}) and
                        // ilosc_na_magazyn ({5}), and zid_parti gets "0" ({6}). The eight price
                        // columns receive the subqueries a to h ({10} to {17}), and the target
                        // table is {8} with the _ZAWART suffix.
                        sqlPozycji = string.Format(@"Insert into [{8}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,ilosc_na_magazyn,zid_parti,id_poz
                            ,ZDDOUT_CENA_n_BEZR ,ZDDOUT_CENA_B_BEZR ,RABAT_CEN,zddout_vat,zddout_cena_n,zddout_cena_b,zddout_cena_n2,zddout_cena_b2)
                            Values({0},{1},{2},{3},{5},{6},{9}
                            ,{10},{11},{12},{13},{14},{15},{16},{17}
                            )",
                            zmr.ReplaceAmrykany(MMId),
                            zmr.ReplaceAmrykany(pid),
                            zmr.ReplaceAmrykany(wartosc_Cena.Replace(",", ".")),
                            znak + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")),
                            0,
                            znak + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")),
                            "0",
                            znak + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")),
                            NazwaTabeliSqlBezNawiasow(zmr.ReplaceAmrykany(TablDST)),
                            id_poz,
                            a,
                            b,
                            c,
                            d,
                            e,
                            f,
                            g1,
                            h
                            );
                        // Logs the complete statement before it is executed.
                        pb1.dologuIU(user, g, idurzadzenia, "1komenda" + sqlPozycji);

                        // The text from WykonajIIN decides below whether Licznag_ runs.
                        rezultat = pb1.WykonajIIN(user, g, idurzadzenia, sqlPozycji);

                        // Runs after the insert, for the new line number. Any reply other than
                        // "wykonano" ends the call with "Błąd", and this code leaves the inserted
                        // row in place.
                        if (!zmm.setmagazynDOK_(user, g, idurzadzenia, TablDST, MMId, id_poz.ToString(), IdGuida).Equals("wykonano"))
                        {
                            return "Błąd";
                        }

                    }
                    else
                    {
                        // Update branch: setmagazynDOKwyc_ is called before the quantity changes,
                        // and setmagazynDOK_ilosc_ after it.
                        pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_poz:" + id_poz);
                        if (!zmm.setmagazynDOKwyc_(user, g, idurzadzenia, TablDST, MMId, id_poz.ToString(), IdGuida).Equals("wykonano"))
                        {
                            return "Błąd";
                        }

                        string sql512 = "";
                        // Overwrites both quantity columns rather than adding to them: a line
                        // holding 4, updated with Ilosc "3" and an empty znak, ends with 3.
                        sql512 = string.Format(@"update t set Zddout_ilosc={1},ilosc_na_magazyn={1}   from [{0}_ZAWART] as t where ddout_id=" + zmr.ReplaceAmrykany(MMId) + " and id_poz=" + id_poz, NazwaTabeliSqlBezNawiasow(zmr.ReplaceAmrykany(TablDST)), znak + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")));
                        // This result, not the one from setmagazynDOK_ilosc_, is what the check
                        // after the branches tests.
                        rezultat = pb1.WykonajUPD_pusta(user, g, idurzadzenia, sql512);

                        // Receives Ilosc without the znak prefix.
                        if (!zmm.setmagazynDOK_ilosc_(user, g, idurzadzenia, TablDST, MMId, id_poz.ToString(), Ilosc, IdGuida).Equals("wykonano"))
                        {
                            return "Błąd";
                        }
                    }

                    // Only a write that reported "wykonano" triggers zmm.Licznag_ on the whole
                    // document. The result is then replaced with a fixed prefix plus the document
                    // id, for example "mk_Dodaj_MM_pozycje:42".
                    if (rezultat.Equals("wykonano"))
                    {
                        zmm.Licznag_(user, g, idurzadzenia, TablDST, MMId);
                        rezultat = "mk_Dodaj_MM_pozycje:" + MMId;
                    }   

                    // An empty write result is turned into the marker "!pusta!", so this path
                    // never returns an empty string.
                    if (rezultat.Equals(""))
                    {
                       rezultat = "!pusta!";
                    }

                    return rezultat;
                }
                catch (Exception e)
                {
                    // Any exception, including those from the pb1 and zmm calls, is logged with
                    // its text and turns into "Błąd".
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_MM_pozycje:" + e);
                    return "Błąd";
                }
            }
            else
            {
                return "Błąd";
            }
        }

        /// <summary>
        /// Finds or creates today's open "M" transfer header for a source shop, target shop,
        /// warehouse and production group. It returns the document id, "!pusta!", a non-"wykonano"
        /// insert result, or "Błąd".
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_MM(string user, string g, string idurzadzenia, string TablDST
            , string sklep_skrot, string Magazyn, string na_sklep_skrot, string GrupaProd)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_MM"))
            {

                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_MM:" + sklep_skrot);
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_MM:na:" + na_sklep_skrot);
                    pb1.dologuIU(user, g, idurzadzenia, Magazyn);

                    // tmpnumer stays empty, so tmpwhere becomes " and substring(numer_dok_wis,1,1)
                    // = 'M'". That matches the "M" later written to numer_dok_wis.
                    string tmpprzedrostek = "";
                    string tmpnumer = "";
                    string tmpwhere = "";
                    tmpprzedrostek = "M";
                    if (tmpnumer.Equals("") || tmpnumer.Equals("0"))
                    {
                        tmpwhere = " and substring(numer_dok_wis,1,1) = '" + tmpprzedrostek + "'";
                    }
                    else
                    {
                        tmpprzedrostek = tmpprzedrostek + tmpnumer;
                        tmpwhere = " and numer_dok_wis = '" + tmpprzedrostek + "'";
                    }


                    string sql = "";
                    // An empty target shop means a transfer within the same shop: both contractor
                    // lookups then use sklep_skrot.
                    if (na_sklep_skrot.Equals(""))
                    {
                        na_sklep_skrot = sklep_skrot;
                    }

                    // Matches on warehouse name, production group, target shop as konh_id ({3})
                    // and source shop as id_sklepu ({6}). It also requires the "M" prefix, today's
                    // issue date through zmr.Dat, and status_id=1. Each name lookup that finds
                    // nothing yields 0.
                    sql = string.Format(@"SELECT top 1 DDOUT_ID FROM [{0}] as d 
                        where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                        and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                        and   konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                        and   id_sklepu = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{6}'),0)
                        {5}
                        and {4} 
                        and status_id=1
                        ", NazwaTabeliSqlBezNawiasow(TablDST), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(na_sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today, "D.ddout_data_wyst", DateTime.Today), tmpwhere, zmr.ReplaceAmrykany(sklep_skrot));
                    string[] rezultat11 = { "DDOUT_ID" };

                    string[] wartosci = pb1.SQL_Select(user, g, idurzadzenia, sql, rezultat11);

                    // A non-empty id means a matching header already exists, and it is returned so
                    // repeated calls reuse it. An exception here is only logged, and the code goes
                    // on to insert.
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + wartosci[0]);
                        if (!wartosci[0].Equals(""))
                        {
                            return wartosci[0];
                        }
                        
                    }
                    catch (Exception e)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (mk_Dodaj_MM:1029a):" + e);
                    }

                    pb1.dologuIU(user, g, idurzadzenia, "dodaje dokument");

                    // Numbering values for document kind "M". numerstr, numndok and rodzdok go
                    // into the INSERT unquoted ({12}, {13}, {14}), so they must already be valid
                    // SQL expressions.
                    string numndok = zmi.Get_Sql_numndok(user, g, idurzadzenia, zmr.ReplaceAmrykany(TablDST), "", zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), sklep_skrot, "", "0", "M", "", "");
                    string numerstr = zmi.Get_Sql_numerstr(user, g, idurzadzenia, zmr.ReplaceAmrykany(TablDST), "", zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), sklep_skrot, "", "0", "M", "", "");
                    string rodzdok = zmi.Get_Sql_rodzdok(TablDST);


                    string sqlNaglowka = "";

                    // Writes target shop to KONH_ID ({0}), source shop to id_sklepu ({10}), user
                    // to FAKOUT_WYST ({8}) and "M" to numer_dok_wis ({9}). It also writes status
                    // '1' and PodTypDokumentu 4, with both dates from getdate(). Status 1, the "M"
                    // prefix and today's date are exactly what the lookup above searches for, so a
                    // later call on the same day finds this header.
                    sqlNaglowka = string.Format(@"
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
                                )",
                                zmr.ReplaceAmrykany(na_sklep_skrot),
                                DateTime.Now.Month.ToString(),
                                DateTime.Now.Year.ToString(),
                                NazwaTabeliSqlBezNawiasow(zmr.ReplaceAmrykany(TablDST)),
                                "", "1", "",
                                zmr.ReplaceAmrykany(Magazyn),
                                zmr.ReplaceAmrykany(user),
                                tmpprzedrostek,
                                zmr.ReplaceAmrykany(sklep_skrot),
                                zmr.ReplaceAmrykany(GrupaProd),
                                numerstr,
                                numndok,
                                rodzdok

                                );

                    // Only "wykonano" counts as success; any other text is returned to the caller.
                    string wynikNaglowka = pb1.WykonajIIN(user, g, idurzadzenia, sqlNaglowka);
                    if (wynikNaglowka.Equals("wykonano"))
                    {
                        // Reads back the highest DDOUT_ID issued by this user. If this user's rows
                        // are 100 and 105, the result is 105.
                        string sql1 = string.Format("SELECT top 1 DDOUT_ID FROM [{0}] where FAKOUT_WYST='{1}' order by DDOUT_ID desc", NazwaTabeliSqlBezNawiasow(TablDST), zmr.ReplaceAmrykany(user));

                        string[] rezultat1 = { "DDOUT_ID" };

                        string[] wartosci123 = pb1.SQL_Select(user, g, idurzadzenia, sql1, rezultat1);

                        try
                        {
                            string WartoscInt = wartosci123[0];
                            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_MM:" + WartoscInt);
                            // An empty id is reported as "!pusta!" instead of an empty string.
                            if (WartoscInt.Equals(""))
                            {
                                WartoscInt = "!pusta!";
                            }
                            return WartoscInt;
                        }
                        catch (Exception e)
                        {
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (mk_Dodaj_MM:1029a):" + e);
                            return "Błąd";
                        }
                    }
                    else
                    {
                        // A failed insert returns its own result text, with an empty result shown
                        // as "!pusta!".
                        if (wynikNaglowka.Equals(""))
                        {
                            wynikNaglowka = "!pusta!";
                        }
                        return wynikNaglowka;
                    }

                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_MM:" + e);
                    return "Błąd";
                }
            }
            else {
                return "Błąd";
            }
        }



        /// <summary>
        /// Lists the distinct orders of one shop dated from today through 60 days ahead that have a
        /// non-empty OdbiorcaStr. Each row is returned as Zam_id, data and OdbiorcaStr.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Torty_Lista(string user,string g, string idurzadzenia, string sklep_skrot, string grupaPr)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista"))
                {
                    return "Błąd";
                }

                string s = "";
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista:" + sklep_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista:" + grupaPr);


                DateTime dtOd = DateTime.Today.Date;
                // The window end is passed with the start to zmr.Dat, which builds the date
                // condition on Dz.DATA.
                DateTime dtDo = DateTime.Today.Date.AddDays(60);


                // The group condition is built for p.ID_GRPROD. It is placed at {4} and then
                // appended again after the "dz." to "p." replacement.
                string gprS = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                // The left joins to lines and products let the group condition on p filter orders,
                // while DISTINCT keeps one row per order.
                s = string.Format(@"SELECT DISTINCT 
                    dz.Zam_id
                    ,dz.data                    
                    ,dz.OdbiorcaStr
					          from dok_zam as dz left join dok_zam_zawart as dzz on dzz.zam_id=dz.zam_id left join produkty as p on p.prod_id=dzz.prod_id
                    where dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                    and {1}
                    {4}
					          and (dz.odbiorcastr<>'')"
                    , zmr.ReplaceAmrykany(sklep_skrot)
                    , zmr.Dat(user, g, idurzadzenia, dtOd.Date, "Dz.DATA", dtDo.Date), "", "", gprS);
                

                // Import source key: "eSklep.", user, ".", g, followed by an apostrophe as part of
                // the text.
                string ukid = "eSklep." + user + "." + g + "'";

                // When setting "psp1175" reads "1", only orders whose ZRODLO_IMPORTU equals this
                // key are listed.
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1175").Equals("1"))
                {
                    s = s + " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(ukid) + "'";
                }
                s = s + gprS.Replace("dz.", "p.");

                s = s + string.Format(@"
                        order by dz.data,dz.Zam_id");


                // Column names in the order the result string carries them.
                string[] rezultat = { "Zam_id", "data", "OdbiorcaStr"};
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, s, rezultat, "#", "!@$!");

            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zamowienia_Torty_Lista:" + e);
                return "Błąd";
            }
        }

        /// <summary>
        /// Lists active products (prod_on and ACT_mobile_sklep nonzero) with grupa2 'Torty',
        /// together with the quantity and line number each has in order dokid. If tryb is "całość",
        /// products are included when they have a price. Otherwise only products with a nonzero
        /// quantity in that order are included.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Torty_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dokid, string tryb)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje"))
                {
                    return "Błąd";
                }

                // dokid goes into the SQL unquoted, so it must be a plain whole number.
                if (!CzyLiczbaCalkowitaSql(dokid))
                {
                    return "Błąd";
                }

                string s = "";
                string gprS = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                // Style 120 gives "yyyy-mm-dd hh:mi:ss"; the first 10 characters without dashes
                // become "yyyymmdd", which is later parsed by zmr.ToDateTimeYYYYMMDD.
                string sql2 = string.Format(@"SELECT top 1 replace(substring(convert(nvarchar,data,120),1,10),'-','') as dzienYYYYMMDD FROM dok_zam as dz where dz.zam_id = {0}", zmr.ReplaceAmrykany(dokid));

                string[] rezultat2 = { "dzienYYYYMMDD" };

                string dzienYYYYMMDD = pb1.SQL_Select(user, g, idurzadzenia, sql2, rezultat2)[0];
                
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje:dzienYYYYMMDD:" + dzienYYYYMMDD);

                // {1} is " dz.zam_id=" + dokid, so both subqueries read lines of this one order
                // only. A line counts only if the order has a recipient or the line has a comment
                // with a non-empty OdbiorcaStr1. The replace drops a ".000000" tail from the
                // quantity text.
                s = string.Format(@"SELECT 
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
                , zmr.ReplaceAmrykany(sklep_skrot), " dz.zam_id=" + zmr.ReplaceAmrykany(dokid), zmr.ReplaceAmrykany(dokid), "", gprS);

                // The order date sets which price list prices apply in the "całość" branch.
                DateTime dt = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);

                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje:ps:" + dt.ToString());

                // tryb is lowercased with the current culture. A null tryb throws, which the outer
                // catch turns into "Błąd".
                if (tryb.ToLower().Equals("całość"))
                {
                    string lcennazwa = "";

                    // Reads the shop's price list name. If the read throws, a fixed marker text is
                    // used instead and the error is logged.
                    string sql22 = string.Format(@"Select top 1 lcen_nazwa_id from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='{0}'", zmr.ReplaceAmrykany(sklep_skrot));
                    try
                    {
                        string[] rezultat22 = { "lcen_nazwa_id" };

                        lcennazwa = pb1.SQL_Select(user, g, idurzadzenia, sql22, rezultat22)[0];
                        pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:NAZWA(" + sklep_skrot + "):" + lcennazwa);
                    }
                    catch (Exception e)
                    {
                        lcennazwa = "!!!!@!@!@!@!@";
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:rabatcen:" + e);
                    }

                    // Keeps a product if the shop has a nonzero rebate price for it, or if the
                    // price from zmw.T_CENNIKI_CenaStr for that date and list is nonzero. These
                    // products are listed whether or not the order contains them.
                    s = s + " \r\n                                    and (";
                    s = s + @"     
                                    (Select top 1 1 from [KONTRAHENCI_RABATY_CEN] as rc 
                                                    inner join kontrahenci as k on rc.konh_id=k.konh_id 
                                                    where k.konh_naz_skrot='" + zmr.ReplaceAmrykany(sklep_skrot) + @"' 
                                                        and rc.prod_id=p.prod_id 
                                                        and rc.[CENA_PO_RABACIE_B]<>0
                                    )=1";
                    s = s + " or " + zmw.T_CENNIKI_CenaStr(user, g, idurzadzenia, dt, lcennazwa, "p.") + "<>0";
                    s = s + " )";
                }
                else
                {
                    // Keeps only products whose summed quantity in this order is nonzero. A
                    // product with no lines gives a NULL sum, and NULL<>0 is not true in SQL, so
                    // it is left out too.
                    s = s + string.Format(@"
                    and 
                        (select replace(cast(round(sum(dzz.ilosc1),3) as nvarchar),'.000000','') from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                    and {1}
                                    {4}
      								and (dz.odbiorcastr<>'' or (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1)
                        )<>0"
                   , zmr.ReplaceAmrykany(sklep_skrot), " dz.zam_id=" + zmr.ReplaceAmrykany(dokid), "", "", gprS);
                }

                // The group condition is appended once more with "dz." changed to "p.".
                s = s + gprS.Replace("dz.", "p.");

                s = s + string.Format(@"
                        order by p.prod_numer_id");


                // The output order (prod_id, prod_naz_skrot, ilosc, prod_nazwa_id, id_poz) differs
                // from the SELECT order, and callers read fields in this order.
                string[] rezultat = { "prod_id", "prod_naz_skrot", "ilosc", "prod_nazwa_id", "id_poz" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, s, rezultat, "#", "!@$!");

            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_dost_Lista_pozycje:" + e);
                return "Błąd";
            }
        }

        /// <summary>
        /// Finds or creates an order header for one shop, day, holiday flag and recipient,
        /// returning its zam_id or "Błąd".
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_dta(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dzienYYYYMMDD, string czyswiateczne, string odbiorca)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta"))
            {
                return "Błąd";
            }

            // czyswiateczne is compared and inserted without quotes, so it must be a plain whole
            // number.
            if (!CzyLiczbaCalkowitaSql(czyswiateczne))
            {
                return "Błąd";
            }

            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta");
                string sql = "";

                pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:oddnia:" + dzienYYYYMMDD);
                // The yyyyMMdd text is parsed here. An exception from the parse is caught below
                // and turned into "Błąd".
                DateTime dzien = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
                pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:ODdnia:" + dzien.ToString());


                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:" + Sklep_skr);
                // The group condition here is built for dz.ID_GRPROD and applies to the order
                // header itself.
                string gprS = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));




                // zmr.Dat gets the same day as both bounds, so this matches orders for that single
                // day. They must also match the shop, group, holiday flag and exact recipient
                // text.
                sql = string.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne={3}
                        and odbiorcastr='{4}'"
                    , zmr.ReplaceAmrykany(Sklep_skr),
                    gprS,
                zmr.Dat(user, g, idurzadzenia, dzien, "Dz.data", dzien),
                zmr.ReplaceAmrykany(czyswiateczne),
                zmr.ReplaceAmrykany(odbiorca)
                );

                string ukid = "eSklep." + user + "." + g + "'";

                // The same "psp1175" setting limits the lookup to orders carrying this caller's
                // import source key.
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1175").Equals("1"))
                {
                    sql = sql + " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(ukid) + "'";
                }


                string[] rezultat11 = { "zam_id" };

                // A non-empty first value is an existing order and is returned as-is, so a
                // repeated call does not create a duplicate. A read error only logs, and the code
                // goes on to insert.
                string[] wartosci = pb1.SQL_Select(user, g, idurzadzenia, sql, rezultat11);
 
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + wartosci[0]);
                    if (!wartosci[0].Equals(""))
                    {
                        return wartosci[0];
                    }
                    
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + e);
                }


                string sqlNaglowka = "";

                // Stores the date as yyyy-MM-dd text, STATUS_ID 1 and the import key wrapped in
                // quotes ({5}). tryb is set to 3 when the shop's DOKRODZ_ID is 4, or to 1
                // otherwise, including when the shop is not found.
                sqlNaglowka = string.Format(@"
                                Insert into [dok_zam]
                                (data,KONH_ID,STATUS_ID,[ID_GRPROD],czyswiateczne,ZRODLO_IMPORTU,tryb,odbiorcastr) 
                                Values(
                                '{2}'
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{3}'),0)
                                ,{4}
                                ,{5}
                                ,isnull((select top 1 3 FROM kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot= '{0}' and DOKRODZ_ID=4),1)
                                ,'{6}'
                                )",
                                zmr.ReplaceAmrykany(Sklep_skr),
                                zmr.ReplaceAmrykany(Status),
                                dzien.ToString("yyyy-MM-dd"),
                                zmr.ReplaceAmrykany(GrupaProd),
                                zmr.ReplaceAmrykany(czyswiateczne),
                                "'" + zmr.ReplaceAmrykany(ukid) + "'",
                                zmr.ReplaceAmrykany(odbiorca)
                                );

                // Only the reply "wykonano" leads to reading back the new id; anything else
                // returns "Błąd".
                if (pb1.WykonajIIN_pusta(user, g, idurzadzenia, sqlNaglowka).Equals("wykonano"))
                {

                    // Takes the highest ZAM_ID with this import key and shop, narrowed by the
                    // group condition, and without a date filter.
                    string sql1 = string.Format("SELECT top 1 ZAM_ID FROM DOK_ZAM as dz where ZRODLO_IMPORTU='{0}' and dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{1}'),0)", zmr.ReplaceAmrykany(ukid), zmr.ReplaceAmrykany(Sklep_skr));
                    sql1 = sql1 + gprS;
                    sql1 = sql1 + string.Format("order by ZAM_ID desc");


                    string[] rezultat1 = { "ZAM_ID" };

                    string[] wartosci1 = pb1.SQL_Select(user, g, idurzadzenia, sql1, rezultat1);

                    try
                    {
                        string WartoscInt = wartosci1[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:" + WartoscInt);
                        // An empty id here is reported as "Błąd", unlike mk_Dodaj_MM, which
                        // returns "!pusta!".
                        if (WartoscInt.Equals(""))
                        {
                            return "Błąd";
                        }
                        return WartoscInt;
                    }
                    catch (Exception e)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + e);
                        return "Błąd";
                    }
                }
                else
                {
                    return "Błąd";
                }

            }
            catch (Exception e)
            {
                // Any exception in the lookup or insert is logged with its text and returned as
                // "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_dta:" + e);
                return "Błąd";
            }

        }
    }
}
