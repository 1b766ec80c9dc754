/*
 * Web-service methods for a shop mobile app that read and write orders and returns by building SQL
 * text from request parameters. Each public method checks pb1.IsTokenOkIU on user, g and
 * idurzadzenia before it builds any SQL, and returns an error string when that check is false.
 * After the check, the method composes a statement, runs it through a pb1 execute or select call
 * and wraps the outcome in a prefixed status string. Numeric ids pass through LiczbaSql and table
 * names through NazwaTabeliSql before they go into the SQL. wew_mk_Dodaj_zwr_pozycje_pid adds or
 * updates one return line and then calls the zmm stock methods in a fixed order, all sharing one
 * GUID per request.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace welrotix
{
    public partial class ws_esklep : System.Web.Services.WebService
    {
        #region "dodatkowe funkcje dla aplikacji sklepów"
        /// <summary>
        /// Adds a quantity for product pid to return ZwrotId in table TablZWR, or rewrites the
        /// newest existing line for that product, and keeps stock in step through zmm. It returns
        /// "mk_Dodaj_zwr_pozycje:"+ZwrotId on success and "Błąd" on a failed check or an exception.
        /// It returns "!pusta!" when the write gave an empty string, and otherwise the raw write
        /// result.
        /// </summary>
        public string wew_mk_Dodaj_zwr_pozycje_pid(string user, string g, string idurzadzenia, string TablDST, string TablZWR, string ZwrotId, string pid, string Ilosc, string Opis,string NazwaZadania)
        {
            // This runs before the try block, so a null Ilosc throws out of the method instead of
            // returning "Błąd". Turning "2,5" into "2.5" here means later parsing sees a dot
            // separator.
            Ilosc = Ilosc.Replace(",",".");
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid")) { return "Błąd"; }
            try
            {
                // One GUID per call is handed to every zmm stock call below, so reversing and
                // re-posting stock for one edit share the same value.
                Guid MyNewGUID = System.Guid.NewGuid();
                string newProgGUID = MyNewGUID.ToString();

                // Each input is logged on its own before the pid check, so a call that fails still
                // leaves its parameters in the log.
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(ZWROT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(pid):" + pid);
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(ILOSC):" + Ilosc);
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(Opis):" + Opis);
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(NazwaZadania):" + NazwaZadania);
                // An empty pid stops here. A null pid throws on Equals and also ends as "Błąd"
                // through the outer catch.
                if (pid.Equals("")) { pb1.dologuIU(user, g, idurzadzenia, "Brak pid:" + pid); return "Błąd"; }
                // LiczbaSql throws ArgumentException for a non-integer id, which the outer catch
                // turns into "Błąd" before any SQL runs.
                string sZwrotId = LiczbaSql(ZwrotId);
                string sPid = LiczbaSql(pid);
                string tZwr = NazwaTabeliSql(TablZWR);
                string tZwrZawart = NazwaTabeliSql(TablZWR + "_zawart");
                //ustalam konh_id sklepu z zwrotu
                int zkonh = 0;
                // The shop (konh_id) of the return header is needed later to look up the latest
                // prices that shop got for the product.
                string k_ZWR = string.Format("SELECT top 1 konh_id FROM {0} where ddout_id={1} ", tZwr, sZwrotId);
                string[] NazwyPol_ZWR = { "konh_id" };
                string[] odczyt_anza_Z = pb1.SQL_Select(user, g, idurzadzenia, k_ZWR, NazwyPol_ZWR);
                // An empty result makes the [0] index or varlong throw, leaving zkonh at 0. The
                // price lookups then search for konh_id 0 and fall back to 0 through isnull when
                // nothing matches.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "konh_id:" + odczyt_anza_Z[0]);
                    zkonh = zmr.varlong(odczyt_anza_Z[0]);
                }
                catch { zkonh = 0; pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu konh_id"); }
                //sprawdzam czy pozycja zwrotu dla tego produktu była już tworzona
                int id_poz = 0;
                // Finds the newest line of this return for the same product. A hit means the call
                // edits that line instead of adding a new one, so repeated calls for one product
                // update it rather than duplicate it.
                string k_ZWR_ilosc2 = string.Format("SELECT top 1 id_poz FROM {0} where ddout_id={1} and Prod_id = {2} order by id_poz desc", tZwrZawart, sZwrotId, sPid);
                string[] NazwyPol_ZWR_ilosc2 = { "id_poz" };
                string[] odczyt_anza_Z_ilosc2 = pb1.SQL_Select(user, g, idurzadzenia, k_ZWR_ilosc2, NazwyPol_ZWR_ilosc2);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + odczyt_anza_Z_ilosc2[0]);
                    id_poz = zmr.varlong(odczyt_anza_Z_ilosc2[0]);
                }
                catch { id_poz = 0; pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu id_poz"); }
                string iw = "";
                string ibn = "";
                string ideg="";
                string ii = "";
                // Each task name sends the quantity into exactly one of ideg, iw, ibn or ii. The
                // two "NADWYŻKI W DOSTAWIE" cases store it negated in ibn. Any name not listed,
                // including null, falls to default and goes to ii.
                switch (NazwaZadania)
                {
                    case "DEGUSTACJE":
                    case "DEGUSTACJE NA GRUPY":
                        ideg = zmr.ReplaceAmrykany(Ilosc).Replace(",", ".");
                        break;
                    case "ZWROT JAKOŚCIOWY WYBRAKÓW":
                    case "ZWROT JAKOŚCIOWY WYBRAKÓW NA GRUPY":
                        iw = zmr.ReplaceAmrykany(Ilosc).Replace(",", ".");
                        break;
                    case "BN":
                        ibn = zmr.ReplaceAmrykany(Ilosc).Replace(",", ".");
                        break;
                    case "NADWYŻKI W DOSTAWIE":
                    case "NADWYŻKI W DOSTAWIE NA GRUPY":
                        ibn = "-" + zmr.ReplaceAmrykany(Ilosc).Replace(",", ".");
                        break;
                    case "BRAKI W DOSTAWIE":
                    case "BRAKI W DOSTAWIE NA GRUPY":
                        ibn = zmr.ReplaceAmrykany(Ilosc).Replace(",", ".");
                        break;
                    default:
                        ii = zmr.ReplaceAmrykany(Ilosc).Replace(",", ".");
                        break;
                }
                // Empty buckets become "0", so vardecimal and the SQL below always receive a
                // number.
                if (ideg.Equals("")) { ideg = "0"; }
                if (ibn.Equals("")) { ibn = "0"; }
                if (iw.Equals("")) { iw = "0"; }
                if (ii.Equals("")) { ii = "0"; }
                // Reformatting through vardecimal and swapping commas for dots keeps a
                // comma-decimal culture from putting "2,5" into the SQL text.
                ideg = zmr.vardecimal(ideg).ToString().Replace(",", ".");
                ibn = zmr.vardecimal(ibn).ToString().Replace(",", ".");
                iw = zmr.vardecimal(iw).ToString().Replace(",", ".");
                ii = zmr.vardecimal(ii).ToString().Replace(",", ".");
                pb1.dologuIU(user, g, idurzadzenia, "ii:" + ii);
                pb1.dologuIU(user, g, idurzadzenia, "ibn:" + ibn);
                pb1.dologuIU(user, g, idurzadzenia, "iw:" + iw);
                pb1.dologuIU(user, g, idurzadzenia, "ideg:" + ideg);
                //ustalam ilosc
                string isum = "";
                // Only one bucket is non-zero, so isum equals the routed quantity with its sign.
                // For example, Ilosc "3,5" with "NADWYŻKI W DOSTAWIE" gives ibn -3.5 and isum
                // -3.5, while "BN" gives +3.5 for both.
                isum = ((zmr.vardecimal(ii)
                        + zmr.vardecimal(ibn)
                        + zmr.vardecimal(iw)
                        + zmr.vardecimal(ideg)
                        )
                        .ToString()).Replace(",",".");
                pb1.dologuIU(user, g, idurzadzenia, "isum:" + isum);

                string dres_org = "";
                // An id_poz of 0 means the product has no line in this return yet, so a new line
                // is inserted. Otherwise the line found above is edited in place.
                if (id_poz == 0)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
                    // The new line number is the highest id_poz in this return plus one, so an
                    // empty return gets 1.
                    string k_ZWR_POZYCJA = string.Format("SELECT top 1 id_poz FROM {0} where ddout_id={1} order by id_poz desc", tZwrZawart, sZwrotId);
                    string[] NazwyPol_ZWR_POZYCJA = { "id_poz" };
                    string[] odczyt_anza_Z_POZYCJA = pb1.SQL_Select(user, g, idurzadzenia, k_ZWR_POZYCJA, NazwyPol_ZWR_POZYCJA);
                    id_poz = 0;
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + odczyt_anza_Z_POZYCJA[0]);
                        id_poz = zmr.varlong(odczyt_anza_Z_POZYCJA[0]);
                    }
                    catch { id_poz = 0; }
                    id_poz = id_poz + 1;
                    string cenamag = "0";
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + id_poz.ToString());
                    string zT = NazwaTabeliSql(TablDST);
                    string zTZawart = NazwaTabeliSql(TablDST + "_zawart");
                    // Each price field is a scalar subquery inside the INSERT. It takes the value
                    // from the newest delivery line (highest ddout_id, then id_poz) for this shop
                    // and product in TablDST and its _zawart table, or 0 when none exists.
                    string zCENA_n_BEZR = string.Format("isnull((SELECT top 1 ZDDOUT_CENA_n_BEZR " +             " FROM {0} as tz inner join {3} as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", zTZawart, zkonh, sPid, zT);
                    string zCENA_B_BEZR = string.Format("isnull((SELECT top 1 ZDDOUT_CENA_B_BEZR " +             " FROM {0} as tz inner join {3} as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", zTZawart, zkonh, sPid, zT);
                    string zRABAT_CEN = string.Format("isnull((SELECT top 1 RABAT_CEN " +                " FROM {0} as tz inner join {3} as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", zTZawart, zkonh, sPid, zT);
                    string zzddout_vat = string.Format("isnull((SELECT top 1 zddout_vat " +              " FROM {0} as tz inner join {3} as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", zTZawart, zkonh, sPid, zT);
                    string zzddout_cena_n = string.Format("isnull((SELECT top 1 zddout_cena_n " +        " FROM {0} as tz inner join {3} as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", zTZawart, zkonh, sPid, zT);
                    string zzddout_cena_b = string.Format("isnull((SELECT top 1 zddout_cena_b " +        " FROM {0} as tz inner join {3} as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", zTZawart, zkonh, sPid, zT);
                    string zzddout_cena_n2 = string.Format("isnull((SELECT top 1 zddout_cena_n2 " +       " FROM {0} as tz inner join {3} as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", zTZawart, zkonh, sPid, zT);
                    string zzddout_cena_b2 = string.Format("isnull((SELECT top 1 zddout_cena_b2 " +       " FROM {0} as tz inner join {3} as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", zTZawart, zkonh, sPid, zT);
                    string zdymek = "";
                    pb1.dologuIU(user, g, idurzadzenia, "k_zwr");
                    // Placeholder mapping: {3} and {5} put isum into Zddout_ilosc and
                    // ilosc_na_magazyn, {4} puts ibn into Zddout_ilosc_braki, and {6} writes "0"
                    // to zid_parti. {9} is the new id_poz, {10}-{17} are the price subqueries,
                    // {18} puts iw into ZDDOUT_ILOSC_WYBRAKI, and {19} is the quoted Opis.
                    // Argument 8 is the TablZWR_ZAWART table name.
                    zdymek = string.Format("Insert into {8}(DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,Zddout_ilosc_braki,ilosc_na_magazyn,zid_parti,id_poz" +
                                "\r\n                            ,ZDDOUT_CENA_n_BEZR ,ZDDOUT_CENA_B_BEZR ,RABAT_CEN,zddout_vat,zddout_cena_n,zddout_cena_b,zddout_cena_n2,zddout_cena_b2,ZDDOUT_ILOSC_WYBRAKI,zOpisWybr)" +
                                "\r\n                    Values({0},{1},{2},{3},{4},{5},{6},{9}" +
                                "\r\n                            ,{10},{11},{12},{13},{14},{15},{16},{17},{18},'{19}'" +
                                "\r\n                            )"
                               , sZwrotId,
                                sPid,
                                zmr.ReplaceAmrykany(cenamag.Replace(",", ".")),
                                isum,
                                ibn,
                                isum,
                                "0",
                                "",
                                NazwaTabeliSql(TablZWR + "_ZAWART"),
                                id_poz,
                                zCENA_n_BEZR,
                                zCENA_B_BEZR,
                                zRABAT_CEN,
                                zzddout_vat,
                                zzddout_cena_n,
                                zzddout_cena_b,
                                zzddout_cena_n2,
                                zzddout_cena_b2,
                                iw,
                                zmr.ReplaceAmrykany(Opis),
                                ideg
                                );
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + zdymek);
                    // dres_org keeps the insert result, which decides the return value at the end
                    // of the method.
                    dres_org = pb1.WykonajIIN(user, g, idurzadzenia, zdymek);
                    // Stock is posted for the new line only after the insert. When this call does
                    // not return "wykonano", the method returns "Błąd" and the inserted line stays
                    // in place.
                    string wres_red_ok = zmm.setmagazynDOK_(user, g, idurzadzenia, TablZWR, ZwrotId, id_poz.ToString(), newProgGUID);
                    if (!wres_red_ok.Equals("wykonano"))
                    {
                        return "Błąd";
                    }

                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_poz:" + id_poz);
                    // cofam ruchy magazynowe
                    string wres_red_off = zmm.setmagazynDOKwyc_(user, g, idurzadzenia, TablZWR, ZwrotId, id_poz.ToString(), newProgGUID);
                    // The old stock movements are reversed before the quantities change. A failure
                    // stops here, before the UPDATE runs.
                    if (!wres_red_off.Equals("wykonano"))
                    {
                        return "Błąd";
                    }
                    // This overwrites rather than adds: the line quantity and ilosc_na_magazyn
                    // both become isum, and the shortage and reject columns become ibn and iw. A
                    // second call for the same product therefore replaces the first amount.
                    string k_ZWR_ilosc = "update t set Zddout_ilosc=" + isum + ",ilosc_na_magazyn=" + isum + ",Zddout_ilosc_BRAKI=" + ibn +
                                ",Zddout_ilosc_wyBRAKI=" + iw +
                                ",zOpisWybr='" + zmr.ReplaceAmrykany(Opis) + "' from " + NazwaTabeliSql(TablZWR + "_ZAWART") + " as t where ddout_id=" +
                                sZwrotId + " and id_poz=" + id_poz + "";
                    // dres_org takes the UPDATE result, which is used below to pick the return
                    // value.
                    dres_org = pb1.WykonajUPD_pusta(user, g, idurzadzenia, k_ZWR_ilosc);
                    // Re-posts stock for the edited line, passing Ilosc as normalised on entry
                    // rather than isum. A result other than "wykonano" returns "Błąd" with the
                    // UPDATE already applied.
                    string wres_red_on = zmm.setmagazynDOK_ilosc_(user, g, idurzadzenia, TablZWR, ZwrotId, id_poz.ToString(), Ilosc, newProgGUID);
                    if (!wres_red_on.Equals("wykonano"))
                    {
                        return "Błąd";
                    }
                }
                // Only a "wykonano" write leads to zmm.Licznag_ for the whole return; stock
                // failures have already returned earlier.
                if (dres_org.Equals("wykonano"))
                {
                    zmm.Licznag_(user, g, idurzadzenia, TablZWR, ZwrotId);
                    dres_org = "mk_Dodaj_zwr_pozycje:" + ZwrotId; //gdyż done jest błędem w GIP
                }
                // An empty write result is reported as "!pusta!" so the caller never gets an empty
                // string. Other results pass through unchanged.
                if (dres_org.Equals("")) { dres_org = "!pusta!"; }
                return dres_org;
            }
            catch (Exception E2)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zwr_pozycje:" + E2.ToString());
                return "Błąd";
            }

        }

        /// <summary>
        /// Returns four '#'-joined parts: a number that depends on setting psp1047, pb1.NIP and the
        /// weekday; a second number that is always 0; today plus 2 or 3 days; and today. The dates
        /// are formatted with ToShortDateString in the server's current culture.
        /// </summary>
        [WebMethod]
        public string mk_parametrygrupy(string user, string g, string idurzadzenia, string grupaPr)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Błąd"; }
                string res_data_od_do = "";
                // A setting value of "1" takes priority over the NIP check and the default. In
                // this branch, Saturday ("so" from zmr.dzieńTyg) gives "3#0#<today+3>#<today>" and
                // every other day gives "2#0#<today+2>#<today>".
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1047").Equals("1"))
                {
                    if (zmr.dzieńTyg(DateTime.Today.Date).Equals("so"))
                    {
                        res_data_od_do = "3#" + "0#" + DateTime.Today.Date.AddDays(3).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0).ToShortDateString();
                    }
                    else
                    {
                        if (zmr.dzieńTyg(DateTime.Today.Date).Equals("pn"))
                        {
                            res_data_od_do = "2#" + "0#" + DateTime.Today.Date.AddDays(2).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0).ToShortDateString();
                        }
                        else
                        {
                            res_data_od_do = "2#" + "0#" + DateTime.Today.Date.AddDays(2).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0).ToShortDateString();
                        }
                    }
                    return res_data_od_do;
                }
                // For this one NIP value the result is the same as in the psp1047 branch.
                if (pb1.NIP.Equals("6412035347"))
                {
                    if (zmr.dzieńTyg(DateTime.Today.Date).Equals("so"))
                    {
                        res_data_od_do = "3#" + "0#" + DateTime.Today.Date.AddDays(3).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0).ToShortDateString();
                    }
                    else
                    {
                        if (zmr.dzieńTyg(DateTime.Today.Date).Equals("pn"))
                        {
                            res_data_od_do = "2#" + "0#" + DateTime.Today.Date.AddDays(2).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0).ToShortDateString();
                        }
                        else
                        {
                            res_data_od_do = "2#" + "0#" + DateTime.Today.Date.AddDays(2).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0).ToShortDateString();
                        }
                    }
                    return res_data_od_do;
                }
                // Default branch: Saturday gives "2#0#<today+3>#<today>" and any other day gives
                // "1#0#<today+2>#<today>". For example, on a Wednesday the string is "1#0#"
                // followed by Friday's date and then Wednesday's.
                if (zmr.dzieńTyg(DateTime.Today.Date).Equals("so"))
                {
                    res_data_od_do = "2#" + "0#" + DateTime.Today.Date.AddDays(3).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0).ToShortDateString();
                }
                else
                {
                    if (zmr.dzieńTyg(DateTime.Today.Date).Equals("pn"))
                    {
                        res_data_od_do = "1#" + "0#" + DateTime.Today.Date.AddDays(2).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0).ToShortDateString();
                    }
                    else
                    {
                        res_data_od_do = "1#" + "0#" + DateTime.Today.Date.AddDays(2).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0).ToShortDateString();
                    }
                }
                return res_data_od_do;
            }
            catch (Exception E2)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_parametrygrupy:" + E2.ToString());
                // Here the exception text is returned to the caller as well as logged.
                return "mk_parametrygrupy-Błąd:" + E2.ToString();
            }
        }

        /// <summary>
        /// Sets order zam_id in dok_zam to status 0 and stamps data_potwierdzenia_przez_sklep with
        /// the server time, but only while its status is 0, 1 or 4; orders in other statuses are
        /// left alone. The pb1.WykonajUPD result is returned after the method-name prefix.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_pozycje_zmienStatus(string user, string g, string idurzadzenia, string zamid)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "mk_Dodaj_zam_pozycje_zmienStatus-Błąd:"; }
                string zdymek = "";

                // A non-integer zamid makes LiczbaSql throw, so the catch returns the prefixed
                // exception text and the update is never run.
                zdymek = string.Format("update t set " +
                                "\r\n                    [status_id]=0,data_potwierdzenia_przez_sklep=getdate()" +
                                "\r\n                    from dok_zam as t where zam_id={0} and ([status_id]=0 or [status_id]=1 or [status_id]=4)", LiczbaSql(zamid));
                string dres_org = pb1.WykonajUPD(user, g, idurzadzenia, zdymek);
                return "mk_Dodaj_zam_pozycje_zmienStatus:" + dres_org;
            }
            catch (Exception E2)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje_zmienStatus:" + E2.ToString());
                return "mk_Dodaj_zam_pozycje_zmienStatus-Błąd:" + E2.ToString(); ;
            }

        }

        /// <summary>
        /// Marks a delivery and a return as confirmed (status_id 0 plus the current server time) in
        /// the tables named by TablDST and TablZWR. Only the return update's result is reported.
        /// </summary>
        [WebMethod]
        public string mk_Potw_Dost_zmienStatus(string user, string g, string idurzadzenia, string DostId, string ZwrotId, string TablDST, string TablZWR)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "mk_Potw_Dost_zmienStatus-Błąd:"; }
                pb1.dologuIU(user, g, idurzadzenia, "mk_Potw_Dost_zmienStatus:DostId:" + DostId);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Potw_Dost_zmienStatus:ZwrotId:" + ZwrotId);
                string zdymek = "";

                long dostId;
                // The delivery part is optional: a DostId that does not parse as an integer skips
                // it without an error. The is-null condition keeps an already confirmed delivery
                // from being stamped again.
                if (long.TryParse(DostId, NumberStyles.Integer, CultureInfo.InvariantCulture, out dostId))
                {
                    zdymek = string.Format("update t set " +
                                    "\r\n                    status_id=0,data_potwierdzenia_przez_sklep=getdate()" +
                                    "\r\n                    from {1} as t where ddout_id={0} and data_potwierdzenia_przez_sklep is null", dostId.ToString(CultureInfo.InvariantCulture), NazwaTabeliSql(TablDST));
                    pb1.WykonajUPD(user, g, idurzadzenia, zdymek);
                }

                // The return is updated when its status is 1 or 4 or it is not yet confirmed, so a
                // confirmed return in status 1 or 4 gets a new timestamp. An invalid ZwrotId
                // throws in LiczbaSql and goes to the catch.
                zdymek = string.Format("update t set " +
                                "\r\n                    status_id=0,data_potwierdzenia_przez_sklep=getdate()" +
                                "\r\n                    from {1} as t where ddout_id={0} and (status_id=1 or status_id=4 or data_potwierdzenia_przez_sklep is null)", LiczbaSql(ZwrotId), NazwaTabeliSql(TablZWR));
                string dres_org = pb1.WykonajUPD(user, g, idurzadzenia, zdymek);
                return "mk_Potw_Dost_zmienStatus:" + dres_org;
            }
            catch (Exception E2)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Potw_Dost_zmienStatus:" + E2.ToString());
                return "mk_Potw_Dost_zmienStatus-Błąd:" + E2.ToString(); ;
            }

        }

        /// <summary>
        /// Lists the products with the quantity returned today by the shop whose short name is
        /// sklep_skrot, optionally narrowed to one production group.
        /// </summary>
        [WebMethod]
        public string mk_Zwroty_Lista_pozycje2(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string TablZWR)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zwroty_Lista_pozycje2")) { return "Błąd"; }

                string zwarunek_id2 = "";
                // With a group name, the condition keeps products whose ID_GRPROD matches the
                // group found by Grupa_w_Zam, or 0 when the name is unknown. The condition refers
                // to p, so it works both inside the sums and on the outer product list.
                if (!grupaPr.Equals(""))
                {
                    zwarunek_id2 = string.Format("\r\n                    and p.ID_GRPROD = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{0}'), 0)", zmr.ReplaceAmrykany(grupaPr));
                }
                // ilosc adds two sums for the product: zddout_ilosc from the return lines, and
                // ilosc2 from dok_zam_zawart rows joined to the same return headers. Both are
                // limited to the shop (konh_id 0 when not found) and to the zmr.Dat condition for
                // today on ddout_data_wyst. The total is rounded to 3 places, cast to text and
                // stripped of ".000000", so "4.000000" comes out as "4".
                string zapytaj_zamowienia_lock = string.Format("SELECT " +
                        "\r\n                        p.prod_id" +
                        "\r\n                        ,p.prod_naz_skrot" +
                        "\r\n                        ,p.prod_nazwa_id" +
                        "\r\n                        ,replace(cast(round(isnull((select sum(dzz.zddout_ilosc) from "+NazwaTabeliSql(TablZWR + "_zawart")+" as dzz inner join "+NazwaTabeliSql(TablZWR)+" as dz on dzz.ddout_id=dz.ddout_id " +
                                    "\r\n                                    where dzz.prod_id=p.prod_id " +
                                    "\r\n                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}' and {1}),0)" +
                                    "\r\n                                        {2}" +
                                "\r\n                                ),0)" +
                        "\r\n                        +isnull((select sum(dzz.ilosc2) from dok_zam_zawart as dzz inner join "+NazwaTabeliSql(TablZWR)+" as dz on dzz.ddout_id=dz.ddout_id " +
                                    "\r\n                                    where dzz.prod_id=p.prod_id " +
                                    "\r\n                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}' and {1}),0)" +
                                    "\r\n                                        {2}" +
                                "\r\n                                ),0),3) as nvarchar),'.000000','') as ilosc" +
                        "\r\n                        from produkty as p where 1=1", zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today, "dz.ddout_data_wyst", DateTime.Today),zwarunek_id2);
                // Appending the condition again to the outer FROM produkty query narrows the
                // listed products themselves, not just the sums.
                zapytaj_zamowienia_lock += zwarunek_id2;
                zapytaj_zamowienia_lock += string.Format("\r\n                        order by p.prod_naz_skrot", new object[0]);
                string[] Nazwypola = {
                        "prod_id",
                        "prod_naz_skrot",
                        "prod_nazwa_id",
                        "ilosc"
                        };
                // The four field names are passed with "#" and "!@$!" to pb1.SQL_SelectStr_pusta,
                // and its string is returned as is.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zapytaj_zamowienia_lock, Nazwypola, "#", "!@$!");
            }
            catch (Exception E2)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Zwroty_Lista_pozycje2:" + E2.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Lists active customers whose kier_id1 points to the customer named kier_skrot. Each row
        /// carries the order id, status and flags for an order dniZam days ahead, a return dniZwr
        /// days ahead, and a matching template.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista(string user, string g, string idurzadzenia, string kier_skrot, string grupaPr, string dniZam, string dniZwr, string tryb, string TablZWR)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista")) { return "Błąd"; }
                int dniZ = 0;
                // The day offsets come from zmr.varlong. For example, dniZam "1" makes every order
                // subquery check tomorrow's date through zmr.Dat.
                dniZ = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "dniZam:" + dniZam);
                int dniZw = 0;
                dniZw = zmr.varlong(dniZwr);
                pb1.dologuIU(user, g, idurzadzenia, "dniZwr:" + dniZwr);
                // The group condition is built from an empty group name. zwarunek_id2 is whatever
                // zms.SYS_WAR_grpr returns for it on dz.ID_GRPROD, and it is added inside each dz
                // subquery.
                grupaPr = "";
                grupaPr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                string zwarunek_id2 = grupaPr;
                string zapytaj_zamowienia_lock = string.Format("SELECT " +
                        "\r\n                        k.konh_kod,k.konh_naz_skrot,k.konh_nazwa+' '+k.konh_nazwa2 as nazwa,k.konh_id"
                        , new object[0]);
                // Each select column is an isnull over a top-1 subquery. The closing "),default)
                // as name" is appended only after the optional source and group conditions, so
                // these appends must keep this order.
                zapytaj_zamowienia_lock += string.Format("\r\n                        ,isnull((select top 1 dz.zam_id from dok_zam as dz where dz.konh_id=k.konh_id  and {0}", zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays((double)dniZ), "Dz.DATA", DateTime.Today.AddDays((double)dniZ)));
                //dodatkowy warunek dla aplikacji mobilek
                string user_g_idurzadzenia = "eSklep." + user + "." + g + "'";
                // When setting psp1175 is "1", the zamid, status_id and jestzam subqueries and the
                // tryb filter only match orders whose ZRODLO_IMPORTU equals user_g_idurzadzenia.
                string tylkoZamowieniaUrzadzenia = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1175");                
                if (tylkoZamowieniaUrzadzenia.Equals("1")) { zapytaj_zamowienia_lock = zapytaj_zamowienia_lock + " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(user_g_idurzadzenia) + "'"; }
                //dodatkowy warunek dla aplikacji mobilek - end
                zapytaj_zamowienia_lock += zwarunek_id2;
                zapytaj_zamowienia_lock += string.Format("),0) as zamid", new object[0]);
                zapytaj_zamowienia_lock += string.Format("\r\n                        ,isnull((select top 1 dz.status_id from dok_zam as dz where dz.konh_id=k.konh_id  and {0}", zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays((double)dniZ), "Dz.DATA", DateTime.Today.AddDays((double)dniZ)));
                //dodatkowy warunek dla aplikacji mobilek
                if (tylkoZamowieniaUrzadzenia.Equals("1")) { zapytaj_zamowienia_lock = zapytaj_zamowienia_lock + " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(user_g_idurzadzenia) + "'"; }
                //dodatkowy warunek dla aplikacji mobilek - end
                zapytaj_zamowienia_lock += zwarunek_id2;
                // A customer without an order gets status_id 1, the same value the tryb filter
                // keeps.
                zapytaj_zamowienia_lock += string.Format("),1) as status_id", new object[0]);
                zapytaj_zamowienia_lock += string.Format("\r\n                        ,isnull((select top 1 'ZAM'  from dok_zam as dz where dz.konh_id=k.konh_id  and {0}", zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays((double)dniZ), "Dz.DATA", DateTime.Today.AddDays((double)dniZ)));
                //dodatkowy warunek dla aplikacji mobilek
                if (tylkoZamowieniaUrzadzenia.Equals("1")) { zapytaj_zamowienia_lock = zapytaj_zamowienia_lock + " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(user_g_idurzadzenia) + "'"; }
                //dodatkowy warunek dla aplikacji mobilek - end
                zapytaj_zamowienia_lock += zwarunek_id2;
                zapytaj_zamowienia_lock += string.Format("),'') as jestzam", new object[0]);
                // Return presence uses dniZwr and ddout_data_wyst instead of the order date, and
                // leaves out the ZRODLO_IMPORTU condition.
                zapytaj_zamowienia_lock += string.Format("\r\n                        ,isnull((select top 1 'ZWROT' from " + NazwaTabeliSql(TablZWR) + " as dz where dz.konh_id=k.konh_id and {0}", zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays((double)dniZw), "Dz.ddout_data_wyst", DateTime.Today.AddDays((double)dniZw)));
                zapytaj_zamowienia_lock += zwarunek_id2;
                zapytaj_zamowienia_lock += string.Format("),'') as jestdz", new object[0]);
                // A template counts when it has czyswiateczne 0, a non-zero ACTIVE and a non-zero
                // ilosc1. It must also match the customer, the day code from zmi.Conver_Szablony
                // for the target date, and the customer's id_rodzaju_szablonu (0 when none).
                zapytaj_zamowienia_lock += string.Format("\r\n                        ,isnull((select top 1 'SZABLON' from dok_zam_szablony as dz  " +
                                    "\r\n                                    where dz.czyswiateczne=0 " +
                                    "\r\n                                          and dz.dzien='{0}'" +
                                    "\r\n                                          and dz.ACTIVE<>0" +
                                    "\r\n                                          and dz.ilosc1<>0 " +
                                    "\r\n                                          and dz.konh_id=k.konh_id" +
                                    "\r\n                                          and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)" +
                                    "\r\n                                          {1}" +
                                "\r\n                                ),'')", zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays((double)dniZ), "0"),zwarunek_id2);
                zapytaj_zamowienia_lock += string.Format(" as jestszab", new object[0]);
                // Only active customers whose kier_id1 equals the KONH_ID of the customer named
                // kier_skrot are kept; an unknown name compares with 0.
                zapytaj_zamowienia_lock += string.Format("\r\n                    from kontrahenci as k" +
                    "\r\n                        where " +
                    "\r\n                            konh_activ<>0" +
                    "\r\n                            and k.kier_id1=isnull((Select top 1 kier.KONH_ID from [KONTRAHENCI] as kier WHERE kier.KONH_NAZ_SKROT='{0}'),0)", zmr.ReplaceAmrykany(kier_skrot));
                // Any tryb other than "całość" (case-insensitive) keeps only customers whose order
                // status for the day is 1. Because of the isnull default of 1, this also keeps
                // customers with no order.
                if (!tryb.ToLower().Equals("całość"))
                {
                    zapytaj_zamowienia_lock += string.Format("\r\n                            and isnull((select top 1 dz.status_id from dok_zam as dz where dz.konh_id = k.konh_id and {0} ", zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays((double)dniZ), "Dz.DATA", DateTime.Today.AddDays((double)dniZ)));
                    zapytaj_zamowienia_lock += zwarunek_id2; //dodatkowy warunek dla aplikacji mobilek
                    if (tylkoZamowieniaUrzadzenia.Equals("1")) { zapytaj_zamowienia_lock = zapytaj_zamowienia_lock + " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(user_g_idurzadzenia) + "'"; }
                    zapytaj_zamowienia_lock += string.Format("),1)=1", new object[0]);
                }
                // Two fixed NIP values sort by konh_numer; all others sort by konh_nazwa.
                if (
                    pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089")
                    )
                {
                    zapytaj_zamowienia_lock += string.Format("\r\n                        order by k.konh_numer", new object[0]);
                }
                else
                {
                    zapytaj_zamowienia_lock += string.Format("\r\n                        order by k.konh_nazwa", new object[0]);
                }
                // These field names are passed to pb1.SQL_SelectStr_pusta in this order, which
                // differs from the SELECT order.
                string[] Nazwypola = {
                        "konh_kod",
                        "nazwa",
                        "konh_id"
                        ,"jestzam"
                        ,"jestdz"
                        ,"konh_naz_skrot"
                        ,"jestszab"
                        ,"zamid"
                        ,"status_id"
                        };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zapytaj_zamowienia_lock, Nazwypola, "#", "!@$!");
            }
            catch (Exception E2)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_Zamowienia_Lista:" + E2.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Replaces the lines of order zamid with a copy of the lines of order z_zamid. id_poz,
        /// prod_id and ilosc_wds are kept, and zms.SYS_userID is recorded as zlogin_id.
        /// </summary>
        [WebMethod]
        public string mk_kopiuj_zamowienie(string user, string g, string idurzadzenia, string zamid, string kurs, string z_zamid)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "mk_zeruj_zamowienie-Błąd:"; }
                // clear bufor
                string sZamid = LiczbaSql(zamid);
                string sZZamid = LiczbaSql(z_zamid);
                // The target's lines are deleted before the copy and are not restored if the
                // insert fails or the source has no lines.
                string zdymek = string.Format("delete t from dok_zam_zawart as t where zam_id={0}", sZamid);
                pb1.WykonajDEL(user, g, idurzadzenia, zdymek);
                string zapytaj_dopis_pozycji = "";
                // An empty kurs copies all eight ilosc columns. Otherwise only ilosc<kurs> is
                // copied and the other quantity columns get their column defaults; for example,
                // kurs "3" copies just ilosc3.
                if (kurs.Equals(""))
                {
                    zapytaj_dopis_pozycji = string.Format("Insert into [dok_zam_zawart] (" +
                  "\r\n                  zam_id,[id_poz]" +
                  "\r\n                  ,[ilosc1],[ilosc2],[ilosc3],[ilosc4],[ilosc5],[ilosc6],[ilosc7],[ilosc8]" +
                  "\r\n                  ,prod_id" +
                  "\r\n                  ,[ilosc_wds]" +
                  "\r\n                  ,zlogin_id" +
                  "\r\n                  ) select " +
                  "\r\n                  {0},id_poz" +
                  "\r\n                  ,[ilosc1],[ilosc2],[ilosc3],[ilosc4],[ilosc5],[ilosc6],[ilosc7],[ilosc8]" +
                  "\r\n                  ,prod_id" +
                  "\r\n                  ,[ilosc_wds]" +
                  "\r\n                  ,{5}" +
                  "\r\n                  from dok_zam_zawart WHERE zam_id={1}", sZamid, sZZamid, "", "", "", zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany("")), zmr.ReplaceAmrykany(kurs));
                }
                else
                {
                    // kurs goes through LiczbaSql, so a non-integer value throws and the catch
                    // returns the error text after the delete has already run.
                    zapytaj_dopis_pozycji = string.Format("Insert into [dok_zam_zawart] (" +
                  "\r\n                  zam_id,[id_poz]" +
                  "\r\n                  ,[ilosc{6}]" +
                  "\r\n                  ,prod_id" +
                  "\r\n                  ,[ilosc_wds]" +
                  "\r\n                  ,zlogin_id" +
                  "\r\n                  ) select " +
                  "\r\n                  {0},id_poz" +
                  "\r\n                  ,[ilosc{6}]" +
                  "\r\n                  ,prod_id" +
                  "\r\n                  ,[ilosc_wds]" +
                  "\r\n                  ,{5}" +
                  "\r\n                  from dok_zam_zawart WHERE zam_id={1}", sZamid, sZZamid, "", "", "", zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany("")), LiczbaSql(kurs));
                }
                string dres_org = pb1.WykonajIIN(user, g, idurzadzenia, zapytaj_dopis_pozycji);
                // Maps "wykonano" to OK and "brak" in any letter case to BRAK. Anything else is
                // returned after the prefix.
                if (dres_org.Equals("wykonano"))
                {
                    return "mk_kopiuj_zamowienie:OK";
                }
                else if (dres_org.ToLower().Equals("brak"))
                {
                    return "mk_kopiuj_zamowienie:BRAK";
                }
                else
                {
                    return "mk_kopiuj_zamowienie:" + dres_org;
                }
            }
            catch (Exception E2)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_kopiuj_zamowienie:" + E2.ToString());
                return "mk_kopiuj_zamowienie-Błąd:" + E2.ToString(); ;
            }

        }

        /// <summary>
        /// Sets the quantity column ilosc&lt;kurs&gt; to 0 on every line of order zamid in
        /// dok_zam_zawart. For example, kurs "2" and zamid "15" give "update t set t.ilosc2=0 from
        /// dok_zam_zawart as t where zam_id=15".
        /// </summary>
        [WebMethod]
        public string mk_zeruj_zamowienie(string user, string g, string idurzadzenia, string zamid, string kurs)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "mk_zeruj_zamowienie-Błąd:"; }

                string zdymek = string.Format("update t set t.ilosc" + LiczbaSql(kurs) + "=0 from dok_zam_zawart as t where zam_id=" + LiczbaSql(zamid) + "", new object[0]);
                // The update result is not checked, so "mk_zeruj_zamowienie:OK" is returned
                // whenever no exception is thrown.
                pb1.WykonajUPD(user, g, idurzadzenia, zdymek);
                return "mk_zeruj_zamowienie:OK";
            }
            catch (Exception E2)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_zeruj_zamowienie:" + E2.ToString());
                return "mk_zeruj_zamowienie-Błąd:" + E2.ToString(); ;
            }

        }

        /// <summary>
        /// Parses wartosc as a 64-bit integer in invariant culture and returns its canonical text,
        /// made only of digits and an optional minus sign. NumberStyles.Integer allows surrounding
        /// whitespace and a leading sign, so " 42 " gives "42" and "-7" gives "-7". "4.2", "" or
        /// null throw ArgumentException.
        /// </summary>
        private static string LiczbaSql(string wartosc)
        {
            long liczba;
            if (!long.TryParse(wartosc, NumberStyles.Integer, CultureInfo.InvariantCulture, out liczba))
            {
                throw new ArgumentException("Niepoprawna wartość liczbowa: " + wartosc);
            }
            return liczba.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Wraps a name in square brackets and doubles every closing bracket inside it. For
        /// example, "zwroty" becomes "[zwroty]" and "a]b" becomes "[a]]b]". A null name throws
        /// NullReferenceException.
        /// </summary>
        private static string NazwaTabeliSql(string nazwa)
        {
            return "[" + nazwa.Replace("]", "]]") + "]";
        }
        #endregion
    }
}
