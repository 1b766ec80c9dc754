/*
 * Creates return-type documents and their lines for the mobile driver service. mk_Dodaj_zwr finds
 * or creates today's header in the table named by TablZWR, choosing a numer_dok_wis prefix from
 * the task name. mk_Dodaj_zwr_pozycje resolves a product short name to prod_id and, like
 * mk_Dodaj_zwr_pozycje_pid, delegates to wew_mk_Dodaj_zwr_pozycje_pid. That method splits the
 * quantity by task type, adds a line or corrects an existing one, and calls the zmm stock
 * procedures around the change. Table names are placed inside square brackets after passing
 * through NazwaTabeli, and results are plain strings where "!pusta!" marks an empty result.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Runtime.Serialization.Json;
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace welrotix
{
[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[System.ComponentModel.ToolboxItem(false)]
public partial class ws_ekierowca : System.Web.Services.WebService
{

    /// <summary>
    /// pb1 is shared by all methods in this class for token checks, logging and running SQL, and
    /// exposes the NIP value that switches some behaviour.
    /// </summary>
    Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "ekier");

    /// <summary>
    /// Helper instances used by the methods here: zmr for parsing and text escaping, zmi for
    /// numbering and lookups, zms for the group condition, zmm for the stock updates.
    /// </summary>
    Proste zmr = new Proste();
    Wspolne zmw = new Wspolne();
    getID zmi = new getID();
    ws_sys_procs zms = new ws_sys_procs();
    ws_emag_procs zmm = new ws_emag_procs();

    #region global functions

    /// <summary>
    /// Returns the DDOUT_ID of a return document for today. An existing document with the same
    /// warehouse, group, customer and numer_dok_wis condition is reused; otherwise a new header is
    /// inserted and its id read back. Failures are returned as text rather than thrown.
    /// </summary>
    [WebMethod]
    public string mk_Dodaj_zwr(string user, string g, string idurzadzenia, string TablZWR, string kon_naz_skrot, string Magazyn, string Sklep, string GrupaProd, string ddout_id, string NazwaZadania)
    {
        // The token is checked before the try block, so a failure here is not logged as an
        // exception.
        if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zwr"))
        {
            return "Błąd";
        }
        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:" + kon_naz_skrot);
        try
        {
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:1");
            string pNUMER_DOK_WIS = "";
            string sNUMER_DOK_WIS_WHERE = "";
            pNUMER_DOK_WIS = "Z";
            // Task names map to a numer_dok_wis prefix; both the plain and "NA GRUPY" variants
            // share a prefix, and any unlisted name keeps the default "Z".
            switch (NazwaZadania)
            {
                case "ZWROTY KOD-ILOŚĆ": pNUMER_DOK_WIS = "Z"; break;
                case "BN": pNUMER_DOK_WIS = "B"; break;
                case "DEGUSTACJE": pNUMER_DOK_WIS = "D"; break;
                case "DEGUSTACJE NA GRUPY": pNUMER_DOK_WIS = "D"; break;
                case "NADWYŻKI W DOSTAWIE": pNUMER_DOK_WIS = "N"; break;
                case "NADWYŻKI W DOSTAWIE NA GRUPY": pNUMER_DOK_WIS = "N"; break;
                case "ZWROT JAKOŚCIOWY WYBRAKÓW": pNUMER_DOK_WIS = "ZJ"; break;
                case "ZWROT JAKOŚCIOWY WYBRAKÓW NA GRUPY": pNUMER_DOK_WIS = "ZJ"; break;
                case "BRAKI W DOSTAWIE": pNUMER_DOK_WIS = "B"; break;
                case "BRAKI W DOSTAWIE NA GRUPY": pNUMER_DOK_WIS = "B"; break;
                default: break;
            }
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2");
            // Without ddout_id the match is on the prefix only, e.g. "BN" gives " and
            // substring(numer_dok_wis,1,1) = 'B'". For "Z" the extra condition excludes 'ZJ',
            // which also starts with Z. With ddout_id "15" and "ZWROTY KOD-ILOŚĆ" the exact value
            // 'Z15' is required.
            if (ddout_id.Equals("") || ddout_id.Equals("0"))
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2a");
                sNUMER_DOK_WIS_WHERE = " and substring(numer_dok_wis,1," + pNUMER_DOK_WIS.Length + ") = '" + pNUMER_DOK_WIS + "'" + (pNUMER_DOK_WIS.Equals("Z") ? " and substring(numer_dok_wis,1,2) <> 'ZJ'" : "");
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2b");
            }
            else
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2c");
                pNUMER_DOK_WIS = pNUMER_DOK_WIS + ddout_id.Replace("'", "''");
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2d");
                sNUMER_DOK_WIS_WHERE = " and numer_dok_wis = '" + pNUMER_DOK_WIS + "'";
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2e");
            }
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:numer_dok_wis_war:" + sNUMER_DOK_WIS_WHERE);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2f");
            // Looks for today's document by ddout_data_wyst through zmr.Dat, with warehouse, group
            // and customer resolved from their names (0 when not found).
            string komenda2 = string.Format(@"SELECT top 1 DDOUT_ID FROM [{0}]  as t
                    where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                    and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                    and   konh_id   = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                    {5}
                    and   {4}
                    ", NazwaTabeli(TablZWR), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(kon_naz_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today, "t.ddout_data_wyst", DateTime.Today), sNUMER_DOK_WIS_WHERE);

            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:komenda2:" + komenda2);

            string[] sqldanezwr = new string[] { "DDOUT_ID" }; string[] sqldanedwr = pb1.SQL_Select(user, g, idurzadzenia, komenda2, sqldanezwr);
            // Reading the first element is guarded; on an exception the error is logged and
            // execution falls through to creating a new document, as it does when the value is
            // empty.
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:jest już dokument:" + sqldanedwr[0]);
                if (!sqldanedwr[0].Equals(""))
                {
                    return sqldanedwr[0];
                }
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zwr:Błąd odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
            }
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:magazyn:" + Magazyn);
            string xkonto_id = "";

            // Document numbers come from zmi for the same table, customer, warehouse and group;
            // xkonto_id is empty here.
            string numndok = zmi.Get_Sql_numndok(user, g, idurzadzenia, zmr.ReplaceAmrykany(TablZWR), zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), xkonto_id, "", "0", "M", "", "");
            string numerstr = zmi.Get_Sql_numerstr(user, g, idurzadzenia, zmr.ReplaceAmrykany(TablZWR), zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), xkonto_id, "", "0", "M", "", "");
            string sqlRodzDok = zmi.Get_Sql_rodzdok(TablZWR)    ;
            string xIlePozNaFakture = "1";

            // STATUS_ID is written from xIlePozNaFakture: 1 by default and 0 for the two listed
            // NIP values.
            if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
            {
                xIlePozNaFakture = "0";
            }
            string komendakdr = "";
            string id_sklepu = "";
            // The value from Get_smz_id ends up in the smz_id column via placeholder {15}.
            id_sklepu = zmi.Get_smz_id(user, g, idurzadzenia, kon_naz_skrot, "0", "0");
            // Placeholders map as {0} customer, {3} table, {5} status, {7} warehouse, {8} user
            // into FAKOUT_WYST, {9} num_ndok, {10} group, {11} numer_dok_wis, {12} DDOUT_NUMER,
            // {13} RodzDok, {14} lookup for id_sklepu, {15} smz_id; {1}, {2}, {4} and {6} are not
            // used in the text.
            komendakdr = string.Format(
@"
                            Insert into [{3}](DDOUT_DATA_WYST
                            ,DDOUT_DATA_SPRZ
                            ,KONH_ID
                            ,STATUS_ID
                            ,MAGAZYN_ID
                            ,DDOUT_NUMER
                            ,num_ndok
                            ,FAKOUT_WYST
                            ,id_grprod,numer_dok_wis,RodzDok
                              ,id_sklepu,smz_id
                             ) 
                            Values(
                            getdate()
                            ,getdate()
                            ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            ,'{5}'
                            ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                            ,{12}
                            ,{9}
                            ,'{8}'
                            ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{10}'), 0)
                            ,'{11}'
                            ,{13}
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{14}'),0)
                            ,{15}
                            )"
                                    , zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(), NazwaTabeli(zmr.ReplaceAmrykany(TablZWR)), "", xIlePozNaFakture, "", zmr.ReplaceAmrykany(Magazyn), user, numndok, zmr.ReplaceAmrykany(GrupaProd), pNUMER_DOK_WIS, numerstr, sqlRodzDok, xkonto_id, id_sklepu);


            // Only the exact reply "wykonano" counts as a successful insert; any other reply is
            // passed back to the caller.
            string sqlnumer = pb1.WykonajIIN_pusta(user, g, idurzadzenia, komendakdr);
            if (sqlnumer.Equals("wykonano"))
            {
                string q11 = "";
                // The new id is read back as the highest DDOUT_ID whose FAKOUT_WYST equals the
                // user, which relies on {8} above. Up to 10 attempts are made, stopping at the
                // first non-empty value; a caught exception stores its text in q11, which a later
                // attempt may overwrite.
                for (int q0 = 0; q0 < 10; q0++)
                {
                    string querry11 = string.Format(@"SELECT top 1 DDOUT_ID FROM [{0}] where FAKOUT_WYST='{1}' order by DDOUT_ID desc", NazwaTabeli(TablZWR), zmr.ReplaceAmrykany(user));

                    string[] sqldane11 = new string[] { "DDOUT_ID" }; string[] sqldaneout11 = pb1.SQL_Select(user, g, idurzadzenia, querry11, sqldane11);
                    try
                    {
                        q11 = sqldaneout11[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:(" + q0 + ")" + q11);
                        if (!q11.Equals(""))
                        {
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zwr:Błąd odczytu numeru dodanego dokumentu (1029a):(" + q0 + ")" + ex.ToString());
                        q11 = "mk_Dodaj_zwr:Błąd:" + ex.ToString();
                    }
                }
                // An empty result after all attempts is reported as "!pusta!".
                if (q11.Equals(""))
                {
                    q11 = "!pusta!";
                }
                return q11;
            }
            else
            {
                // An empty execution reply is turned into a readable message instead of an empty
                // string.
                if (sqlnumer.Equals(""))
                {
                    return "mk_Dodaj_zwr:Brak informacji";
                }
                return sqlnumer;
            }
        }
        catch (Exception ex)
        {
            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zwr:" + ex.ToString());
            return "Błąd";
        }
    }

    /// <summary>
    /// Resolves the product by short name, considering only products with a non-empty prod_kod,
    /// then adds the line through wew_mk_Dodaj_zwr_pozycje_pid.
    /// </summary>
    [WebMethod]
    public string mk_Dodaj_zwr_pozycje(string user, string g, string idurzadzenia, string TablDST, string TablZWR, string ZwrotId, string prod_skrot, string Ilosc, string Opis, string NazwaZadania)
    {
        // A decimal comma is turned into a dot before the quantity is logged or passed on, e.g.
        // "2,5" becomes "2.5".
        Ilosc = Ilosc.Replace(",", ".");
        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje_prod_skrot:prod_skrot:" + prod_skrot);

        string pid = "0";
        string komenda002z = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_naz_skrot='{0}'",
                    zmr.ReplaceAmrykany(prod_skrot));
        string[] sqldane002z = new string[] { "prod_id" };
        string[] sqldaneout002z = pb1.SQL_Select(user, g, idurzadzenia, komenda002z, sqldane002z);
        try
        {
            pb1.dologuIU(user, g, idurzadzenia, "pid:" + sqldaneout002z[0]);
            // If the select returns no element, the catch sets pid to "0" so the check below
            // reports the missing product.
            pid = sqldaneout002z[0];
        }
        catch
        {
            pid = "0";
            pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu pid");
        }
        if (pid.Equals("0") || pid.Equals(""))
        {
            // The reply names the product that was not found, and nothing is written to the
            // database.
            return "Brak ASORTYMENTU :" + prod_skrot;
        }

        // An empty reply is turned into "!pusta!" so the client never gets an empty string.
        string tp = mk_Dodaj_zwr_pozycje_pid(user, g, idurzadzenia, TablDST, TablZWR, ZwrotId, pid, Ilosc, Opis, NazwaZadania);
        if (tp.Equals(""))
        {
            tp = "!pusta!";
        }
        return tp;

    }

    /// <summary>
    /// Web-facing wrapper that normalizes the decimal separator and maps an empty result to
    /// "!pusta!".
    /// </summary>
    [WebMethod]
    public string mk_Dodaj_zwr_pozycje_pid(string user, string g, string idurzadzenia, string TablDST, string TablZWR, string ZwrotId, string pid, string Ilosc, string Opis, string NazwaZadania)
    {
        Ilosc = Ilosc.Replace(",", ".");
        string tp = wew_mk_Dodaj_zwr_pozycje_pid(user, g, idurzadzenia, TablDST, TablZWR, ZwrotId, pid, Ilosc, Opis, NazwaZadania);
        if (tp.Equals(""))
        {
            tp = "!pusta!";
        }
        return tp;
    }

    /// <summary>
    /// Adds or updates one product line of return document ZwrotId in the "_zawart" table belonging
    /// to TablZWR and keeps stock in step through zmm. The quantity is placed into a column chosen
    /// by NazwaZadania. Returns "mk_Dodaj_zwr_pozycje:"+ZwrotId on success, otherwise "Błąd",
    /// "!pusta!" or the execution reply.
    /// </summary>
    public string wew_mk_Dodaj_zwr_pozycje_pid(string user, string g, string idurzadzenia, string TablDST, string TablZWR, string ZwrotId, string pid, string Ilosc, string Opis, string NazwaZadania)
    {
        Ilosc = Ilosc.Replace(",", ".");
        if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid"))
        {
            return "Błąd";
        }
        string resultw = "";
        try
        {
            pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(ZWROT_ID):" + ZwrotId);
            pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(pid):" + pid);
            pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(ILOSC):" + Ilosc);
            pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(Opis):" + Opis);
            pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(NazwaZadania):" + NazwaZadania);
            // An empty pid is rejected separately so it is logged; ZwrotId and pid are then
            // required to parse as long before any SQL uses them.
            if (pid.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak pid:" + pid);
                return "Błąd";
            }
            long lZwrotId, lPid;
            if (!long.TryParse(ZwrotId, out lZwrotId) || !long.TryParse(pid, out lPid))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Błędny ZwrotId lub pid");
                return "Błąd";
            }
            int idkh = 0;
            // The document's customer id is read so that prices can be taken from that customer's
            // earlier sales; on failure it stays 0.
            string komenda0031b = string.Format(@"SELECT top 1 konh_id FROM [{0}] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " ", NazwaTabeli(zmr.ReplaceAmrykany(TablZWR)));
            string[] sqldane0031b = new string[] { "konh_id" };
            string[] sqldaneout0031b = pb1.SQL_Select(user, g, idurzadzenia, komenda0031b, sqldane0031b);
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "konh_id:" + sqldaneout0031b[0]);
                idkh = zmr.varlong(sqldaneout0031b[0]);
            }
            catch
            {
                idkh = 0;
                pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu konh_id");
            }

            int id_poz = 0;
            // The most recent line for this product decides the path: 0 means a new line, any
            // other value means that line is corrected.
            string komenda0032z = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and Prod_id = " + zmr.ReplaceAmrykany(pid) + " order by id_poz desc", NazwaTabeli(zmr.ReplaceAmrykany(TablZWR)));
            string[] sqldane0032z = new string[] { "id_poz" };
            string[] sqldaneout0032z = pb1.SQL_Select(user, g, idurzadzenia, komenda0032z, sqldane0032z); try
            {
                pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + sqldaneout0032z[0]);
                id_poz = zmr.varlong(sqldaneout0032z[0]);
            }
            catch
            {
                id_poz = 0;
                pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu id_poz");
            }


            // The switch places the quantity in one bucket. Degustation tasks go to ideg, quality
            // returns to iw, BN and shortage tasks to ibn, surplus tasks to ibn with a leading
            // minus, and anything else to ii.
            string ideg = "";
            string ibn = "";
            string iw = "";
            string ii = "";
            //DEGUSTACJE DEGUSTACJE NA GRUPY
            //ZWROT JAKOŚCIOWY WYBRAKÓW ZWROT JAKOŚCIOWY WYBRAKÓW NA GRUPY
            //ZWROTY KOD-ILOŚĆ   
            switch (NazwaZadania)
            {
                case "DEGUSTACJE": ideg = zmr.ReplaceAmrykany(Ilosc).Replace(",", "."); break;
                case "DEGUSTACJE NA GRUPY": ideg = zmr.ReplaceAmrykany(Ilosc).Replace(",", "."); break;
                case "ZWROT JAKOŚCIOWY WYBRAKÓW": iw = zmr.ReplaceAmrykany(Ilosc).Replace(",", "."); break;
                case "ZWROT JAKOŚCIOWY WYBRAKÓW NA GRUPY": iw = zmr.ReplaceAmrykany(Ilosc).Replace(",", "."); break;
                case "BN": ibn = zmr.ReplaceAmrykany(Ilosc).Replace(",", "."); break;
                case "NADWYŻKI W DOSTAWIE": ibn = "-" + zmr.ReplaceAmrykany(Ilosc).Replace(",", "."); break;
                case "NADWYŻKI W DOSTAWIE NA GRUPY": ibn = "-" + zmr.ReplaceAmrykany(Ilosc).Replace(",", "."); break;
                case "BRAKI W DOSTAWIE": ibn = zmr.ReplaceAmrykany(Ilosc).Replace(",", "."); break;
                case "BRAKI W DOSTAWIE NA GRUPY": ibn = zmr.ReplaceAmrykany(Ilosc).Replace(",", "."); break;

                default: ii = zmr.ReplaceAmrykany(Ilosc).Replace(",", "."); break;
            }
            // Unused buckets become "0" so that all four can be summed and written as numbers.
            if (ideg.Equals("")) ideg = "0";
            if (ibn.Equals("")) ibn = "0"; if (iw.Equals("")) iw = "0"; if (ii.Equals("")) ii = "0";
            pb1.dologuIU(user, g, idurzadzenia, "ii:" + ii);
            pb1.dologuIU(user, g, idurzadzenia, "ibn:" + ibn);
            pb1.dologuIU(user, g, idurzadzenia, "iw:" + iw);
            pb1.dologuIU(user, g, idurzadzenia, "ideg:" + ideg);
            // isum is the total of all buckets; e.g. "NADWYŻKI W DOSTAWIE" with Ilosc "3" gives
            // ibn "-3", the other buckets 0, and isum -3. The Replace keeps a dot as decimal
            // separator in the SQL text.
            string isum = (zmr.vardecimal(ii) + zmr.vardecimal(ibn) + zmr.vardecimal(iw) + zmr.vardecimal(ideg)).ToString().Replace(",", ".");
            pb1.dologuIU(user, g, idurzadzenia, "isum:" + isum);
            // ibn and iw are rewritten in the same normalized form because they are inserted into
            // SQL unquoted.
            ibn = zmr.vardecimal(ibn).ToString().Replace(",", ".");
            iw = zmr.vardecimal(iw).ToString().Replace(",", ".");

            // One GuidKod is shared by all zmm stock calls of this request.
            string GuidKod = Guid.NewGuid().ToString();
            string resultww = "";

            // New line path: id_poz becomes the document's highest id_poz plus one, e.g. 4 becomes
            // 5, or 1 when the document has no lines yet.
            if (id_poz == 0)
            {
                pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
                string xmax_poz = "";
                string komenda01a = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc",
                    NazwaTabeli(zmr.ReplaceAmrykany(TablZWR)));
                string[] sqldane01 = new string[] { "id_poz" };
                string[] sqldaneout01 = pb1.SQL_Select(user, g, idurzadzenia, komenda01a, sqldane01);
                id_poz = 0;
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + sqldaneout01[0]);
                    id_poz = zmr.varlong(sqldaneout01[0]);
                }
                catch
                {
                    id_poz = 0;
                }
                id_poz = id_poz + 1;
                xmax_poz = "0";
                pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + id_poz.ToString());
                string qRODZAJ_SPRZED = NazwaTabeli(TablDST);
                // Each price field is a subquery that copies the value from the most recent line
                // of the same product for the same customer in the TablDST table, ordered by
                // document and position, and falls back to 0.
                string sCDST = string.Format("isnull((SELECT top 1 ZDDOUT_CENA_n_BEZR  FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", qRODZAJ_SPRZED, idkh, pid);
                string sCDSTB = string.Format("isnull((SELECT top 1 ZDDOUT_CENA_B_BEZR  FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", qRODZAJ_SPRZED, idkh, pid);
                string sRABAT_CEN = string.Format("isnull((SELECT top 1 RABAT_CEN           FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", qRODZAJ_SPRZED, idkh, pid);
                string spzddout_vat = string.Format("isnull((SELECT top 1 zddout_vat          FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", qRODZAJ_SPRZED, idkh, pid);
                string szddout_cena_n = string.Format("isnull((SELECT top 1 zddout_cena_n       FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", qRODZAJ_SPRZED, idkh, pid);
                string szddout_cena_b = string.Format("isnull((SELECT top 1 zddout_cena_b       FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", qRODZAJ_SPRZED, idkh, pid);
                string szddout_cena_n2 = string.Format("isnull((SELECT top 1 zddout_cena_n2      FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", qRODZAJ_SPRZED, idkh, pid);
                string szddout_cena_b2 = string.Format("isnull((SELECT top 1 zddout_cena_b2      FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", qRODZAJ_SPRZED, idkh, pid);
                string spd21 = "";
                pb1.dologuIU(user, g, idurzadzenia, "k_zwr");
                // Placeholders map as {3} and {5} isum into Zddout_ilosc and ilosc_na_magazyn, {4}
                // ibn into braki, {18} iw into wybraki, {19} Opis into zOpisWybr, {2} "0" into
                // CENAMAG; ideg is not written on its own and only reaches the line through isum.
                spd21 = string.Format(@"Insert into [{8}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,Zddout_ilosc_braki,ilosc_na_magazyn,zid_parti,id_poz
                            ,ZDDOUT_CENA_n_BEZR ,ZDDOUT_CENA_B_BEZR ,RABAT_CEN,zddout_vat,zddout_cena_n,zddout_cena_b,zddout_cena_n2,zddout_cena_b2,ZDDOUT_ILOSC_WYBRAKI,zOpisWybr)
                    Values({0},{1},{2},{3},{4},{5},{6},{9},{10},{11},{12},{13},{14},{15},{16},{17},{18},'{19}')"
                                                , zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(xmax_poz.Replace(",", ".")), isum, ibn, isum, "0", ""
                                                , NazwaTabeli(zmr.ReplaceAmrykany(TablZWR)), id_poz, sCDST, sCDSTB, sRABAT_CEN, spzddout_vat, szddout_cena_n, szddout_cena_b, szddout_cena_n2, szddout_cena_b2, iw, zmr.ReplaceAmrykany(Opis), ideg);
                pb1.dologuIU(user, g, idurzadzenia, "1komenda" + spd21);

                resultww = pb1.WykonajIIN(user, g, idurzadzenia, spd21);

                // Stock is updated for the new line after the insert; any reply other than
                // "wykonano" ends the method with "Błąd".
                if (zmm.setmagazynDOK_(user, g, idurzadzenia, TablZWR, ZwrotId, id_poz.ToString(), GuidKod).Equals("wykonano"))
                {
                }
                else
                {
                    return "Błąd";
                }
            }
            else
            {
                // For an existing line, setmagazynDOKwyc_ runs before the update and
                // setmagazynDOK_ilosc_ after it; a failure of either returns "Błąd".
                pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_poz:" + id_poz);
                if (zmm.setmagazynDOKwyc_(user, g, idurzadzenia, TablZWR, ZwrotId, id_poz.ToString(), GuidKod).Equals("wykonano"))
                {

                }
                else
                {
                    return "Błąd";
                }
                // Overwrites the line's quantities with the new values instead of adding to them,
                // so repeating a call does not accumulate.
                string komenda3 = string.Format(@"update t set Zddout_ilosc={1},ilosc_na_magazyn={1},Zddout_ilosc_BRAKI={2},Zddout_ilosc_wyBRAKI={3},zOpisWybr='{4}' from [{0}_ZAWART] as t where ddout_id="
                    + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz, NazwaTabeli(zmr.ReplaceAmrykany(TablZWR)), isum, ibn, iw, zmr.ReplaceAmrykany(Opis), ideg);
                resultww = pb1.WykonajUPD_pusta(user, g, idurzadzenia, komenda3);

                // This call receives Ilosc as passed in, not isum.
                if (zmm.setmagazynDOK_ilosc_(user, g, idurzadzenia, TablZWR, ZwrotId, id_poz.ToString(), Ilosc, GuidKod).Equals("wykonano"))
                {
                }
                else
                {
                    return "Błąd";
                }

            }
            // After a successful write, Licznag_ is run for the document and the reply becomes the
            // document id with a prefix.
            if (resultww.Equals("wykonano"))
            {
                zmm.Licznag_(user, g, idurzadzenia, TablZWR, ZwrotId);

                resultww = "mk_Dodaj_zwr_pozycje:" + ZwrotId;
            }
            // An empty reply is replaced with "!pusta!" so callers can tell it from a missing
            // response.
            if (resultww.Equals(""))
            {
                resultww = "!pusta!";
            }
            return resultww;

        }
        catch (Exception ex)
        {
            // The catch logs the full exception and the caller only receives "Błąd".
            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zwr_pozycje:" + ex.ToString());
            resultw = "Błąd";
        }
        return resultw;


    }

    /// <summary>
    /// Doubles every closing bracket so the name stays inside the surrounding [ ] quoting, e.g.
    /// "a]b" becomes "a]]b"; null becomes an empty string.
    /// </summary>
    private static string NazwaTabeli(string nazwa)
    {
        return (nazwa ?? "").Replace("]", "]]");
    }


    #endregion

}
}
