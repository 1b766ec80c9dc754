/*
 * Web service methods that add or update return-document lines, confirm orders and deliveries,
 * list products and customers with their order and return markers, and copy or zero order
 * quantities. Each method builds T-SQL text and runs it through pb1 helpers. Each method checks
 * the caller with pb1.IsTokenOkIU before any SQL runs and answers with a plain string: joined data
 * rows, a status text with a method-name prefix, or "Błąd". Numeric arguments pass through
 * LiczbaSql and table-name arguments through NazwaSql before they are spliced into SQL, and many
 * values also go through zmr.ReplaceAmrykany. Exceptions inside the try blocks are logged through
 * pb1.dologuBłądIU and turned into an error string.
 */
using welrotix;
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace welrotix
{
    /// <summary>
    /// Opis podsumowujący dla ws_eodbiorcy
    /// </summary>
    public partial class ws_eodbiorcy : System.Web.Services.WebService
    {

        /// <summary>
        /// Normalizes a numeric argument before it is spliced into SQL. Null stays null. Text that
        /// parses as a plain decimal comes back re-rendered by decimal.ToString. Anything else
        /// becomes an empty string, which callers such as wew_mk_Dodaj_zwr_pozycje_pid and
        /// mk_kopiuj_zamowienie test for.
        /// </summary>
        private static string LiczbaSql(string wartosc)
        {
            if (wartosc == null) return null;
            decimal liczba;
            // After Trim only a leading sign and a '.' point are allowed, with no thousands
            // separators, commas or exponents. So " -3 " yields "-3" and "12.50" yields "12.50",
            // because decimal keeps the scale, while "1,5" and "1e3" fail. A caller that accepts
            // comma decimals must replace the comma first, as wew_mk_Dodaj_zwr_pozycje_pid does
            // with Ilosc.
            if (decimal.TryParse(wartosc.Trim(), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out liczba))
            {
                // Rendering with the invariant culture gives a '.' separator whatever the server
                // culture is.
                return liczba.ToString(CultureInfo.InvariantCulture);
            }
            // An empty or unparsable input maps to "" rather than null.
            return "";
        }

        /// <summary>
        /// Reduces a table-name argument to letters, digits and underscores and drops every other
        /// character, so "dok_zwr-1]" becomes "dok_zwr1". Null stays null, and input with no
        /// allowed characters becomes "". char.IsLetterOrDigit accepts Unicode letters, so Polish
        /// letters survive. Braces are removed too, which matters where the name is concatenated
        /// into a string.Format pattern.
        /// </summary>
        private static string NazwaSql(string nazwa)
        {
            if (nazwa == null) return null;
            StringBuilder sb = new StringBuilder();
            foreach (char znak in nazwa)
            {
                if (char.IsLetterOrDigit(znak) || znak == '_') sb.Append(znak);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Adds or updates one product line on a return document and keeps stock in step through
        /// zmm calls. It reads the document's customer and any existing line for the product. With
        /// no such line it inserts one, numbered as the document's highest id_poz plus one, with
        /// prices copied from the customer's latest delivery line. Otherwise it calls
        /// zmm.setmagazynDOKwyc_, updates the quantities and then calls zmm.setmagazynDOK_ilosc_.
        /// The quantity goes into one of four buckets chosen by NazwaZadania.
        /// </summary>
        public string wew_mk_Dodaj_zwr_pozycje_pid(string user, string g, string idurzadzenia, string TablDST, string TablZWR, string ZwrotId, string pid, string Ilosc, string Opis, string NazwaZadania)
        {
            // Ilosc must not be null: this Replace runs before the try block, so a null throws to
            // the caller instead of producing "Błąd". Turning a comma into a point lets LiczbaSql
            // accept "2,5" as 2.5.
            Ilosc = Ilosc.Replace(",", ".");
            Ilosc = LiczbaSql(Ilosc);
            // TablZWR is used both alone (the header table) and with the suffix _zawart or _ZAWART
            // (the line table), so both tables share this filtered prefix.
            TablDST = NazwaSql(TablDST);
            TablZWR = NazwaSql(TablZWR);
            ZwrotId = LiczbaSql(ZwrotId);
            // An empty or non-numeric pid becomes "" here, and the check after the logging turns
            // that into "Błąd".
            pid = LiczbaSql(pid);
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid") == false) return "Błąd";
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(ZWROT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(pid):" + pid);
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(ILOSC):" + Ilosc);
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(Opis):" + Opis);
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(NazwaZadania):" + NazwaZadania);
                // A missing product id ends the call before any SQL runs.
                if (pid.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak pid:" + pid);
                    return "Błąd";
                }
                int varkonh_idQuery_long;
                varkonh_idQuery_long = 0;
                String varkonh_idQuery_string;
                // Reads the customer of the return document. This konh_id later decides which
                // delivery documents in TablDST supply the prices for a new line.
                varkonh_idQuery_string = "SELECT top 1 konh_id FROM [" + zmr.ReplaceAmrykany(TablZWR) + "] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " ";
                string[] varkonh_idQuery_wynik = new string[] { "konh_id" };
                string[] varkonh_idQuery_wynik_Split;
                varkonh_idQuery_wynik_Split = pb1.SQL_Select(user, g, idurzadzenia, varkonh_idQuery_string, varkonh_idQuery_wynik);

                // If the select yields no row, indexing [0] throws and the catch leaves konh_id at
                // 0. The price subqueries for a new line then filter on konh_id 0.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "konh_id:" + varkonh_idQuery_wynik_Split[0]);
                    varkonh_idQuery_long = zmr.varlong(varkonh_idQuery_wynik_Split[0]);
                }
                catch
                {
                    varkonh_idQuery_long = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu konh_id");
                }
                int varid_pozQuery_long;
                varid_pozQuery_long = 0;
                String varid_pozQuery_string;
                // Finds the newest existing line of this product on the same document. If id_poz
                // is still 0 after this block, the product is not yet on the document and the
                // insert branch runs.
                varid_pozQuery_string = "SELECT top 1 id_poz FROM [" + zmr.ReplaceAmrykany(TablZWR) + "_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and Prod_id = " + zmr.ReplaceAmrykany(pid) + " order by id_poz desc";
                string[] varid_pozQuery_wynik = new string[] { "id_poz" };
                string[] varid_pozQuery_wynik_Split;
                varid_pozQuery_wynik_Split = pb1.SQL_Select(user, g, idurzadzenia, varid_pozQuery_string, varid_pozQuery_wynik);

                // A missing row throws on [0] and is treated as "no line", not as an error.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + varid_pozQuery_wynik_Split[0]);
                    varid_pozQuery_long = zmr.varlong(varid_pozQuery_wynik_Split[0]);
                }
                catch
                {
                    varid_pozQuery_long = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu id_poz");
                }

                // These are the four quantity buckets ideg, ibn, iw and ii. One of them receives
                // Ilosc, and the others are set to "0" below.
                string varideg_przebieg;
                varideg_przebieg = "";
                string varibn_przebieg;
                varibn_przebieg = "";
                string variw_przebieg;
                variw_przebieg = "";
                string varii_przebieg;
                varii_przebieg = "";

                // NazwaZadania must match one of these literal texts exactly, including case and
                // Polish letters. Anything else, including null, falls to default and fills ii.
                // The NADWYŻKI cases store the quantity negated in ibn, so Ilosc "2.5" gives ibn
                // "-2.5". BN and the BRAKI cases keep the figure positive in the same bucket.
                switch (NazwaZadania)
                {
                    case "DEGUSTACJE":
                    case "DEGUSTACJE NA GRUPY":

                        varideg_przebieg = zmr.ReplaceAmrykany(Ilosc).Replace(",", ".");
                        break;
                    case "ZWROT JAKOŚCIOWY WYBRAKÓW":
                    case "ZWROT JAKOŚCIOWY WYBRAKÓW NA GRUPY":

                        variw_przebieg = zmr.ReplaceAmrykany(Ilosc).Replace(",", ".");
                        break;
                    case "BN":

                        varibn_przebieg = zmr.ReplaceAmrykany(Ilosc).Replace(",", ".");
                        break;
                    case "NADWYŻKI W DOSTAWIE":
                    case "NADWYŻKI W DOSTAWIE NA GRUPY":

                        varibn_przebieg = "-" + zmr.ReplaceAmrykany(Ilosc).Replace(",", ".");
                        break;
                    case "BRAKI W DOSTAWIE":
                    case "BRAKI W DOSTAWIE NA GRUPY":

                        varibn_przebieg = zmr.ReplaceAmrykany(Ilosc).Replace(",", ".");
                        break;
                    default:

                        varii_przebieg = zmr.ReplaceAmrykany(Ilosc).Replace(",", ".");
                        break;
                } if (varideg_przebieg.Equals(""))

                {
                    // A bucket left empty becomes "0", so the sum and the SQL texts below get a
                    // numeric literal in place of an empty one.
                    varideg_przebieg = "0";
                } if (varibn_przebieg.Equals(""))

                {
                    varibn_przebieg = "0";
                } if (variw_przebieg.Equals(""))

                {
                    variw_przebieg = "0";
                } if (varii_przebieg.Equals(""))

                {
                    varii_przebieg = "0";
                } pb1.dologuIU(user, g, idurzadzenia, "ii:" + varii_przebieg);

                pb1.dologuIU(user, g, idurzadzenia, "ibn:" + varibn_przebieg);
                pb1.dologuIU(user, g, idurzadzenia, "iw:" + variw_przebieg);
                pb1.dologuIU(user, g, idurzadzenia, "ideg:" + varideg_przebieg);

                string varisum_przebieg;
                // isum is the line total, stored as Zddout_ilosc and ilosc_na_magazyn.
                // decimal.ToString uses the server culture and may produce a comma, so the Replace
                // keeps a SQL decimal point. For example, ii "0", ibn "3", iw "0" and ideg "0"
                // give "3".
                varisum_przebieg = (zmr.vardecimal(varii_przebieg) + zmr.vardecimal(varibn_przebieg) + zmr.vardecimal(variw_przebieg) + zmr.vardecimal(varideg_przebieg)).ToString().Replace(",", ".");
                pb1.dologuIU(user, g, idurzadzenia, "isum:" + varisum_przebieg);

                string vardt;
                // One new GUID per call is passed to every zmm stock call below, so all of them
                // share the same value within this invocation.
                vardt = System.Guid.NewGuid().ToString();
                string vardodano;
                vardodano = "";
                // id_poz 0 means the product has no line yet, which selects the insert branch;
                // otherwise the found line is changed in place.
                if (varid_pozQuery_long == 0)
                {
                    //nieistnieje pozycja o tym ID

                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");

                    String varStrid_pozQuery;
                    // Takes the highest position number on the whole document, regardless of
                    // product, and adds one. Positions 1, 2 and 5 give 6. An empty document makes
                    // the [0] access throw, which leaves 0 and gives 1.
                    varStrid_pozQuery = "SELECT top 1 id_poz FROM [" + zmr.ReplaceAmrykany(TablZWR) + "_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc";
                    string[] variStrid_pozQuery_wynik = new string[] { "id_poz" };
                    string[] variStrid_pozQuery_wynikSplit;
                    variStrid_pozQuery_wynikSplit = pb1.SQL_Select(user, g, idurzadzenia, varStrid_pozQuery, variStrid_pozQuery_wynik);
                    varid_pozQuery_long = 0;
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + variStrid_pozQuery_wynikSplit[0]);
                        varid_pozQuery_long = zmr.varlong(variStrid_pozQuery_wynikSplit[0]);
                    }
                    catch
                    {
                        varid_pozQuery_long = 0;
                    }
                    varid_pozQuery_long = varid_pozQuery_long + 1;

                    string varcenamag;
                    varcenamag = "0";

                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + varid_pozQuery_long.ToString());

                    string varTablDST;
                    varTablDST = TablDST;
                    string varZDDOUT_CENA_n_BEZR;
                    // Each of these eight texts is a scalar subquery, not a value. Embedded in the
                    // INSERT, it makes SQL Server read the field from the customer's newest
                    // TablDST document that contains this product, ordered by highest ddout_id and
                    // then highest id_poz. isnull turns no match into 0.
                    varZDDOUT_CENA_n_BEZR = "isnull((SELECT top 1 ZDDOUT_CENA_n_BEZR  FROM [" + varTablDST + "_zawart] as tz inner join [" + varTablDST + "] as t on tz.ddout_id=t.ddout_id where t.konh_id=" + varkonh_idQuery_long + " and tz.prod_id=" + pid + " order by t.ddout_id desc,id_poz desc),0)";
                    string varZDDOUT_CENA_B_BEZR;
                    varZDDOUT_CENA_B_BEZR = "isnull((SELECT top 1 ZDDOUT_CENA_B_BEZR  FROM [" + varTablDST + "_zawart] as tz inner join [" + varTablDST + "] as t on tz.ddout_id=t.ddout_id where t.konh_id=" + varkonh_idQuery_long + " and tz.prod_id=" + pid + " order by t.ddout_id desc,id_poz desc),0)";
                    string varRABAT_CEN;
                    varRABAT_CEN = "isnull((SELECT top 1 RABAT_CEN           FROM [" + varTablDST + "_zawart] as tz inner join [" + varTablDST + "] as t on tz.ddout_id=t.ddout_id where t.konh_id=" + varkonh_idQuery_long + " and tz.prod_id=" + pid + " order by t.ddout_id desc,id_poz desc),0)";
                    string varzddout_vat;
                    varzddout_vat = "isnull((SELECT top 1 zddout_vat          FROM [" + varTablDST + "_zawart] as tz inner join [" + varTablDST + "] as t on tz.ddout_id=t.ddout_id where t.konh_id=" + varkonh_idQuery_long + " and tz.prod_id=" + pid + " order by t.ddout_id desc,id_poz desc),0)";
                    string varzddout_cena_n;
                    varzddout_cena_n = "isnull((SELECT top 1 zddout_cena_n       FROM [" + varTablDST + "_zawart] as tz inner join [" + varTablDST + "] as t on tz.ddout_id=t.ddout_id where t.konh_id=" + varkonh_idQuery_long + " and tz.prod_id=" + pid + " order by t.ddout_id desc,id_poz desc),0)";
                    string varzddout_cena_b;
                    varzddout_cena_b = "isnull((SELECT top 1 zddout_cena_b       FROM [" + varTablDST + "_zawart] as tz inner join [" + varTablDST + "] as t on tz.ddout_id=t.ddout_id where t.konh_id=" + varkonh_idQuery_long + " and tz.prod_id=" + pid + " order by t.ddout_id desc,id_poz desc),0)";
                    string varzddout_cena_n2;
                    varzddout_cena_n2 = "isnull((SELECT top 1 zddout_cena_n2      FROM [" + varTablDST + "_zawart] as tz inner join [" + varTablDST + "] as t on tz.ddout_id=t.ddout_id where t.konh_id=" + varkonh_idQuery_long + " and tz.prod_id=" + pid + " order by t.ddout_id desc,id_poz desc),0)";
                    string varzddout_cena_b2;
                    varzddout_cena_b2 = "isnull((SELECT top 1 zddout_cena_b2      FROM [" + varTablDST + "_zawart] as tz inner join [" + varTablDST + "] as t on tz.ddout_id=t.ddout_id where t.konh_id=" + varkonh_idQuery_long + " and tz.prod_id=" + pid + " order by t.ddout_id desc,id_poz desc),0)";
                    string varStrInsert;
                    varStrInsert = "";

                    pb1.dologuIU(user, g, idurzadzenia, "k_zwr");
                    // Column mapping: Zddout_ilosc and ilosc_na_magazyn get isum, and
                    // Zddout_ilosc_braki gets ibn. ZDDOUT_ILOSC_WYBRAKI gets iw, CENAMAG is "0",
                    // zid_parti is 0, and zOpisWybr gets Opis in quotes. ii and ideg reach the row
                    // only through isum.
                    varStrInsert = "Insert into [" + zmr.ReplaceAmrykany(TablZWR) + "_ZAWART]" + "(DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,Zddout_ilosc_braki,ilosc_na_magazyn,zid_parti,id_poz" +
                    @"
                    ,ZDDOUT_CENA_n_BEZR ,ZDDOUT_CENA_B_BEZR ,RABAT_CEN,zddout_vat,zddout_cena_n,zddout_cena_b,zddout_cena_n2,zddout_cena_b2,ZDDOUT_ILOSC_WYBRAKI,zOpisWybr)
                    Values(" + zmr.ReplaceAmrykany(ZwrotId) + "," + zmr.ReplaceAmrykany(pid) + "," + zmr.ReplaceAmrykany(varcenamag.Replace(",", ".")) + "," + varisum_przebieg + "," + varibn_przebieg + "," + varisum_przebieg + "," + "0," + varid_pozQuery_long + @"
                    ," + varZDDOUT_CENA_n_BEZR + "," + varZDDOUT_CENA_B_BEZR + "," + varRABAT_CEN + "," + varzddout_vat + "," + varzddout_cena_n + "," + varzddout_cena_b + "," + varzddout_cena_n2 + "," + varzddout_cena_b2 + "," + variw_przebieg + ",'" + zmr.ReplaceAmrykany(Opis) + @"'
                            )";
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + varStrInsert);

                    vardodano = pb1.WykonajIIN(user, g, idurzadzenia, varStrInsert);
                    // zmm.setmagazynDOK_ runs for the new position whatever the insert returned.
                    // Any reply other than "wykonano" ends the call with "Błąd".
                    if (zmm.setmagazynDOK_(user, g, idurzadzenia, TablZWR, ZwrotId, varid_pozQuery_long.ToString(), vardt).Equals("wykonano") == false) return "Błąd";
                }
                else
                {
                    //istnieje pozycja o tym ID
                    pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_poz:" + varid_pozQuery_long);

                    // For an existing line the order is zmm.setmagazynDOKwyc_ first, then the
                    // UPDATE, then zmm.setmagazynDOK_ilosc_. A reply other than "wykonano" from
                    // the first call stops the method before the row changes.
                    if (zmm.setmagazynDOKwyc_(user, g, idurzadzenia, TablZWR, ZwrotId, varid_pozQuery_long.ToString(), vardt).Equals("wykonano") == false) return "Błąd";

                    String varStrUpd;
                    // This sets the line's quantities rather than adding to them, so repeating the
                    // call with the same Ilosc leaves the same values. CENAMAG and the prices
                    // copied at insert time are not touched.
                    varStrUpd = "update t set Zddout_ilosc=" + varisum_przebieg + ",ilosc_na_magazyn=" + varisum_przebieg + ",Zddout_ilosc_BRAKI=" + varibn_przebieg + ",Zddout_ilosc_wyBRAKI=" + variw_przebieg + ",zOpisWybr='" + zmr.ReplaceAmrykany(Opis) + "' from " + zmr.ReplaceAmrykany(TablZWR) + "_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + varid_pozQuery_long + "";

                    vardodano = pb1.WykonajUPD_pusta(user, g, idurzadzenia, varStrUpd);
                    // This call receives the normalized Ilosc, not the signed isum.
                    if (zmm.setmagazynDOK_ilosc_(user, g, idurzadzenia, TablZWR, ZwrotId, varid_pozQuery_long.ToString(), Ilosc, vardt).Equals("wykonano") == false) return "Błąd";

                }
                // Only "wykonano" from the write leads to zmm.Licznag_ for the whole document and
                // the success reply. Any other non-empty text from the write is returned
                // unchanged.
                if (vardodano.Equals("wykonano"))
                {
                    zmm.Licznag_(user, g, idurzadzenia, TablZWR, ZwrotId);
                    vardodano = "mk_Dodaj_zwr_pozycje:" + ZwrotId;
                }
                // An empty write result is reported as "!pusta!" so this path does not return an
                // empty string.
                if (vardodano.Equals(""))
                {
                    vardodano = "!pusta!";
                } return vardodano;
            }
            catch (Exception e)
            {
                // An exception thrown after the token check, including inside the zmm calls, is
                // logged and reported only as "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zwr_pozycje:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns four '#'-joined fields: a number, 0, a later date, and today's date. Both dates
        /// use DateTime.ToShortDateString in the server's current culture. The first field and the
        /// day offset depend on setup value psp1047, on pb1.NIP, and on whether zmr.dzieńTyg
        /// returns "so" for today.
        /// </summary>
        [WebMethod]
        public string mk_parametrygrupy(string user, string g, string idurzadzenia, string grupaPr)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) return "Błąd";

                // When psp1047 reads "1", a "so" day gives "3#0#<today+3>#<today>" and any other
                // day gives "2#0#<today+2>#<today>".
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1047").Equals("1"))
                {
                    if (zmr.dzieńTyg(DateTime.Today.Date).Equals("so"))
                    {
                        return "3#0#" + DateTime.Today.Date.AddDays(3).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0).ToShortDateString();
                    }
                    else
                    {
                        // The "pn" branch has an empty body, so that day gets the same reply as
                        // other days.
                        if (zmr.dzieńTyg(DateTime.Today.Date).Equals("pn"))
                        {
                        }
                        return "2#0#" + DateTime.Today.Date.AddDays(2).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0).ToShortDateString();
                    }
                }

                // One specific NIP value gets the same replies as the psp1047 setting. This check
                // is reached only when the setting is not "1".
                if (pb1.NIP.Equals("0000000001"))
                {
                    if (zmr.dzieńTyg(DateTime.Today.Date).Equals("so"))
                    {
                        return "3#0#" + DateTime.Today.Date.AddDays(3).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0).ToShortDateString();
                    }
                    else
                    {
                        if (zmr.dzieńTyg(DateTime.Today.Date).Equals("pn"))
                        {
                        }
                        return "2#0#" + DateTime.Today.Date.AddDays(2).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0).ToShortDateString();
                    }
                }


                // Default replies: a "so" day gives first field 2 with today plus 3 days, and any
                // other day gives first field 1 with today plus 2 days.
                if (zmr.dzieńTyg(DateTime.Today.Date).Equals("so"))
                {
                    return "2#0#" + DateTime.Today.Date.AddDays(3).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0).ToShortDateString();
                }
                else
                {
                    if (zmr.dzieńTyg(DateTime.Today.Date).Equals("pn"))
                    {
                    }
                    return "1#0#" + DateTime.Today.Date.AddDays(2).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0).ToShortDateString();
                }

            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_parametrygrupy:" + e.ToString());
                // The error reply includes the full exception text after the method-name prefix.
                return "mk_parametrygrupy-Błąd:" + e.ToString();
            }
        }
        /// <summary>
        /// Marks an order in dok_zam as confirmed: status_id goes from 1 to 0 and the confirmation
        /// time is set with the server's getdate(). Rows whose status is not 1 are untouched, so
        /// repeating the call does not move the timestamp. The reply is the prefix plus the
        /// WykonajUPD result.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_pozycje_zmienStatus(string user, string g, string idurzadzenia, string zamid)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) return "mk_Dodaj_zam_pozycje_zmienStatus-Błąd:";
                // A non-numeric zamid becomes "", which leaves the WHERE as "zam_id=" with no
                // value.
                zamid = LiczbaSql(zamid);

                string strUpdate;
                strUpdate = string.Format(@"update t set 
                    [status_id]=0,data_potwierdzenia_przez_sklep=getdate()
                    from dok_zam as t where zam_id={0} and [status_id]=1", zmr.ReplaceAmrykany(zamid));
                string varWykonajUPDQ;
                varWykonajUPDQ = pb1.WykonajUPD(user, g, idurzadzenia, strUpdate);
                return "mk_Dodaj_zam_pozycje_zmienStatus:" + varWykonajUPDQ;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje_zmienStatus:" + e.ToString());
                return "mk_Dodaj_zam_pozycje_zmienStatus-Błąd:" + e.ToString();
            }
        }

        /// <summary>
        /// Confirms a delivery and its paired return with two separate updates. The delivery row in
        /// TablDST gets a confirmation time only if it has none yet. The return row in TablZWR goes
        /// from status 1 to 0 with a new confirmation time.
        /// </summary>
        [WebMethod]
        public string mk_Potw_Dost_zmienStatus(string user, string g, string idurzadzenia, string DostId, string ZwrotId, string TablDST, string TablZWR)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) return "mk_Potw_Dost_zmienStatus-Błąd:";
                DostId = LiczbaSql(DostId);
                ZwrotId = LiczbaSql(ZwrotId);
                TablDST = NazwaSql(TablDST);
                TablZWR = NazwaSql(TablZWR);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Potw_Dost_zmienStatus:DostId:" + DostId);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Potw_Dost_zmienStatus:ZwrotId:" + ZwrotId);

                string strUpdate;
                // Stamps only a delivery without a confirmation time, so later calls keep the
                // first timestamp. The result of this update is discarded.
                strUpdate = string.Format(@"update t set 
                    data_potwierdzenia_przez_sklep=getdate()
                    from {1} as t where ddout_id={0} and data_potwierdzenia_przez_sklep is null", zmr.ReplaceAmrykany(DostId), TablDST);
                pb1.WykonajUPD(user, g, idurzadzenia, strUpdate);
                string strUpdate2;
                strUpdate2 = string.Format(@"update t set 
                    status_id=0,data_potwierdzenia_przez_sklep=getdate()
                    from {1} as t where ddout_id={0} and status_id=1", zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(TablZWR));
                string varWykonajUPDQ;
                // Only the result of the second update is reported back.
                varWykonajUPDQ = pb1.WykonajUPD(user, g, idurzadzenia, strUpdate2);
                return "mk_Potw_Dost_zmienStatus:" + varWykonajUPDQ;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Potw_Dost_zmienStatus:" + e.ToString());
                return "mk_Potw_Dost_zmienStatus-Błąd:" + e.ToString();
            }
        }
        /// <summary>
        /// Lists every product, optionally limited to one production group, with the quantity on
        /// today's return documents for the shop whose short name is sklep_skrot. That quantity is
        /// the sum of zddout_ilosc from TablZWR_zawart plus ilosc2 from dok_zam_zawart lines whose
        /// ddout_id matches a TablZWR header. zmr.Dat builds the date condition on
        /// dz.ddout_data_wyst for today.
        /// </summary>
        [WebMethod]
        public string mk_Zwroty_Lista_pozycje2
            (string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string TablZWR)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zwroty_Lista_pozycje2") == false) return "Błąd";
                TablZWR = NazwaSql(TablZWR);

                string varStringWhere;
                varStringWhere = "";
                // An empty grupaPr means no group filter. Otherwise the group is looked up by
                // Grupa_w_Zam, and a group that is not found gives ID_GRPROD 0. grupaPr must not
                // be null, because Equals is called on it.
                if (
                    (!grupaPr.Equals(""))
                    )
                {
                    varStringWhere = string.Format(@"
                    and p.ID_GRPROD = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{0}'), 0)", zmr.ReplaceAmrykany(grupaPr));
                }
                string varStrSelect;
                // The two sums are added, rounded to 3 places and cast to text, then ".000000" is
                // stripped. So a whole quantity rendered as "5.000000" returns as "5", while
                // "2.500000" stays as it is.
                varStrSelect = string.Format(@"SELECT 
                        p.prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,replace(cast(round(isnull((select sum(dzz.zddout_ilosc) from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}' and {1}),0)
                                        {2}
                                ),0)
                        +isnull((select sum(dzz.ilosc2) from dok_zam_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}' and {1}),0)
                                        {2}
                                ),0),3) as nvarchar),'.000000','') as ilosc
                        from produkty as p where 1=1", zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today, "dz.ddout_data_wyst", DateTime.Today), varStringWhere);
                // The group filter already appears inside both subqueries as {2}, and here it is
                // appended to the outer WHERE as well. The listed products and the summed rows
                // therefore follow the same group rule.
                varStrSelect = varStrSelect + varStringWhere;
                varStrSelect = varStrSelect + string.Format(@"
                        order by p.prod_naz_skrot", "");

                string[] varSQL_SelectQ_variables = new string[] { "prod_id", "prod_naz_skrot", "prod_nazwa_id", "ilosc" };
                String varStringQ;
                // Rows come back with the four listed columns, formatted by
                // pb1.SQL_SelectStr_pusta with the "#" and "!@$!" strings.
                varStringQ = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, varStrSelect, varSQL_SelectQ_variables, "#", "!@$!");

                return varStringQ;

            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Zwroty_Lista_pozycje2:" + e.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Lists the active customers whose kier_id1 matches the customer named by kier_skrot. Each
        /// row carries markers for the order day (today plus dniZam) and the return day (today plus
        /// dniZwr). The markers are the order id (0 if none), the order status (1 if none), 'ZAM'
        /// when an order exists, 'ZWROT' when a TablZWR return exists, and 'SZABLON' when a
        /// matching template exists. For example, dniZam "1" checks orders dated tomorrow.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista
            (string user, string g, string idurzadzenia, string kier_skrot, string grupaPr, string dniZam, string dniZwr, string tryb, string TablZWR)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista") == false) return "Błąd";
                TablZWR = NazwaSql(TablZWR);

                int varl;
                varl = 0;
                varl = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "dniZam:" + dniZam);
                int varl2;
                varl2 = 0;
                varl2 = zmr.varlong(dniZwr);
                pb1.dologuIU(user, g, idurzadzenia, "dniZwr:" + dniZwr);
                // grupaPr is reset to "" here, so zms.SYS_WAR_grpr always builds its condition
                // from an empty group, whatever the caller sent.
                grupaPr = "";

                string varStrWhereGrupy;
                varStrWhereGrupy = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                string varStrSelect;
                varStrSelect = string.Format(@"SELECT 
                        k.konh_kod,k.konh_naz_skrot,k.konh_nazwa+' '+k.konh_nazwa2 as nazwa,k.konh_id", "");
                // Each marker is a correlated top-1 subquery. The group condition is appended
                // before the closing "),default)" so that it lands inside the subquery. Appending
                // it after the close would apply it to the outer customer query instead.
                varStrSelect = varStrSelect + string.Format(@"
                        ,isnull((select top 1 dz.zam_id from dok_zam as dz where dz.konh_id=k.konh_id  and {0}", zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(varl), "Dz.DATA", DateTime.Today.AddDays(varl)));
                varStrSelect = varStrSelect + varStrWhereGrupy;
                varStrSelect = varStrSelect + string.Format(@"),0) as zamid", "");

                varStrSelect = varStrSelect + string.Format(@"
                        ,isnull((select top 1 dz.status_id from dok_zam as dz where dz.konh_id=k.konh_id  and {0}", zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(varl), "Dz.DATA", DateTime.Today.AddDays(varl)));
                varStrSelect = varStrSelect + varStrWhereGrupy;
                varStrSelect = varStrSelect + string.Format(@"),1) as status_id", "");
                varStrSelect = varStrSelect + string.Format(@"
                        ,isnull((select top 1 'ZAM'  from dok_zam as dz where dz.konh_id=k.konh_id  and {0}", zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(varl), "Dz.DATA", DateTime.Today.AddDays(varl)));
                varStrSelect = varStrSelect + varStrWhereGrupy;
                varStrSelect = varStrSelect + string.Format(@"),'') as jestzam", "");
                // The return marker uses the dniZwr offset and the return issue-date column, not
                // the order date.
                varStrSelect = varStrSelect + string.Format(@"
                        ,isnull((select top 1 'ZWROT' from " + TablZWR + @" as dz where dz.konh_id=k.konh_id and {0}", zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(varl2), "Dz.ddout_data_wyst", DateTime.Today.AddDays(varl2)));
                varStrSelect = varStrSelect + varStrWhereGrupy;

                varStrSelect = varStrSelect + string.Format(@"),'') as jestdz", "");
                // A matching template is not a holiday one, is active, has non-zero ilosc1, and
                // matches the day text from zmi.Conver_Szablony. Its template kind must equal the
                // customer's kind in kontrahenci_parametry, which is 0 when the customer has no
                // parameters row.
                varStrSelect = varStrSelect + string.Format(@"
                        ,isnull((select top 1 'SZABLON' from dok_zam_szablony as dz  
                                    where dz.czyswiateczne=0 
                                          and dz.dzien='{0}'
                                          and dz.ACTIVE<>0
                                          and dz.ilosc1<>0 
                                          and dz.konh_id=k.konh_id
                                          and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                          {1}
                                ),'')", zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(varl), "0"), varStrWhereGrupy);
                varStrSelect = varStrSelect + string.Format(@" as jestszab", "");


                varStrSelect = varStrSelect + string.Format(@"
                    from kontrahenci as k
                        where 
                            konh_activ<>0
                            and k.kier_id1=isnull((Select top 1 kier.KONH_ID from [KONTRAHENCI] as kier WHERE kier.KONH_NAZ_SKROT='{0}'),0)", zmr.ReplaceAmrykany(kier_skrot));

                // Any tryb other than "całość" (compared after ToLower) keeps only customers whose
                // order for the day is still at status 1 or who have no order, because isnull
                // defaults the status to 1. tryb must not be null.
                if (!tryb.ToLower().Equals("całość"))
                {
                    varStrSelect = varStrSelect + string.Format(@"
                            and isnull((select top 1 dz.status_id from dok_zam as dz where dz.konh_id = k.konh_id and {0} ", zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(varl), "Dz.DATA", DateTime.Today.AddDays(varl)));
                    varStrSelect = varStrSelect + varStrWhereGrupy;
                    varStrSelect = varStrSelect + string.Format(@"),1)=1", "");
                }
                // Two specific NIP values sort by konh_numer, and every other value sorts by
                // konh_nazwa.
                if (pb1.NIP.Equals("0000000002") || pb1.NIP.Equals("0000000003"))
                {
                    varStrSelect = varStrSelect + string.Format(@"
                        order by k.konh_numer", "");
                }
                else
                {
                    varStrSelect = varStrSelect + string.Format(@"
                        order by k.konh_nazwa", "");
                }
                // The order of these names sets the field order of each returned row, which
                // differs from the SELECT order.
                string[] varSQL_SelectQ_variables = new string[] { "konh_kod", "nazwa", "konh_id", "jestzam", "jestdz", "konh_naz_skrot", "jestszab", "zamid", "status_id" };
                String varStringQ;
                varStringQ = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, varStrSelect, varSQL_SelectQ_variables, "#", "!@$!");

                return varStringQ;

            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_Zamowienia_Lista:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Replaces the lines of order zamid with copies of the lines of order z_zamid, keeping
        /// id_poz and prod_id and setting zlogin_id from zms.SYS_userID. With an empty kurs, all
        /// eight ilosc columns and ilosc_wds are copied. With a number, only ilosc&lt;kurs&gt; and
        /// ilosc_wds are copied, so kurs "3" copies [ilosc3] and leaves the other ilosc columns out
        /// of the insert.
        /// </summary>
        [WebMethod]
        public string mk_kopiuj_zamowienie(string user, string g, string idurzadzenia, string zamid, string kurs, string z_zamid)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) return "mk_zeruj_zamowienie-Błąd:";
                zamid = LiczbaSql(zamid);
                z_zamid = LiczbaSql(z_zamid);
                kurs = LiczbaSql(kurs);
                string strUpdate;
                // The delete runs first and its result is not checked, so if the insert then
                // fails, zamid is left with no lines.
                strUpdate = string.Format(@"delete t from dok_zam_zawart as t where zam_id={0}", zmr.ReplaceAmrykany(zamid));

                string varWykonajDELQ;
                varWykonajDELQ = pb1.WykonajDEL(user, g, idurzadzenia, strUpdate);
                string strInsert;
                strInsert = "";
                // kurs is the LiczbaSql output here, so an empty or non-numeric value takes the
                // full-copy branch. A null kurs makes Equals throw after the delete has already
                // run, and the catch returns the error text.
                if (kurs.Equals(""))
                {
                    strInsert = string.Format(@"Insert into dok_zam_zawart (
                  zam_id,[id_poz]
                  ,[ilosc1],[ilosc2],[ilosc3],[ilosc4],[ilosc5],[ilosc6],[ilosc7],[ilosc8]
                  ,prod_id
                  ,[ilosc_wds]
                  ,zlogin_id
                  ) select 
                  {0},id_poz
                  ,[ilosc1],[ilosc2],[ilosc3],[ilosc4],[ilosc5],[ilosc6],[ilosc7],[ilosc8]
                  ,prod_id
                  ,[ilosc_wds]
                  ,{5}
                  from dok_zam_zawart WHERE zam_id={1}", zmr.ReplaceAmrykany(zamid), zmr.ReplaceAmrykany(z_zamid), "", "", "", zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany("")), zmr.ReplaceAmrykany(kurs));
                }
                else
                {
                    strInsert = string.Format(@"Insert into dok_zam_zawart (
                  zam_id,[id_poz]
                  ,[ilosc{6}]
                  ,prod_id
                  ,[ilosc_wds]
                  ,zlogin_id
                  ) select 
                  {0},id_poz
                  ,[ilosc{6}]
                  ,prod_id
                  ,[ilosc_wds]
                  ,{5}
                  from dok_zam_zawart WHERE zam_id={1}", zmr.ReplaceAmrykany(zamid), zmr.ReplaceAmrykany(z_zamid), "", "", "", zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany("")), zmr.ReplaceAmrykany(kurs));
                }

                string varDodano;
                varDodano = pb1.WykonajIIN(user, g, idurzadzenia, strInsert);

                // "wykonano" from WykonajIIN becomes OK and "BRAK" is passed on as BRAK. Any other
                // text is appended after the prefix.
                if (varDodano.Equals("wykonano"))
                {
                    return "mk_kopiuj_zamowienie:OK";
                }
                else
                {
                    if (varDodano.Equals("BRAK"))
                    {
                        return "mk_kopiuj_zamowienie:BRAK";
                    }
                    else
                    {
                        return "mk_kopiuj_zamowienie:" + varDodano;
                    }
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_kopiuj_zamowienie:" + e.ToString());
                return "mk_kopiuj_zamowienie-Błąd:" + e.ToString();
            }
        }

        /// <summary>
        /// Sets column ilosc&lt;kurs&gt; to 0 on every line of order zamid, so kurs "2" zeroes
        /// t.ilosc2 and an empty kurs names the column t.ilosc. The reply is
        /// "mk_zeruj_zamowienie:OK" whenever no exception occurs, because the WykonajUPD result is
        /// stored but not examined.
        /// </summary>
        [WebMethod]
        public string mk_zeruj_zamowienie(string user, string g, string idurzadzenia, string zamid, string kurs)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) return "mk_zeruj_zamowienie-Błąd:";
                zamid = LiczbaSql(zamid);
                kurs = LiczbaSql(kurs);
                string strUpdate;
                strUpdate = string.Format(@"update t set t.ilosc" + kurs + "=0 from dok_zam_zawart as t where zam_id=" + zmr.ReplaceAmrykany(zamid));

                string varWykonajUPD;
                varWykonajUPD = pb1.WykonajUPD(user, g, idurzadzenia, strUpdate);

                return "mk_zeruj_zamowienie:OK";
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_zeruj_zamowienie:" + e.ToString());
                return "mk_zeruj_zamowienie-Błąd:" + e.ToString();
            }
        }
    }
}
