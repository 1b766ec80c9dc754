/*
 * Exposes warehouse-document operations as web methods that all return a plain string: listing
 * document kinds, routes, customers and per-product issue and receipt totals, creating document
 * headers, adding lines and queuing printouts. The listing, printing and header-creating methods
 * first call pb1.IsTokenOkIU with user, g and idurzadzenia and answer "Błąd" when it fails. They
 * then build SQL text by joining literals with values passed through zmr.ReplaceAmrykany, and run
 * it through pb1 helpers that hand results back as strings or string arrays. Names of routes,
 * warehouses, stores and groups become ids inside the SQL via isnull(select top 1 …, 0), so an
 * unknown name yields id 0. Several methods share a working date that moves to the next day from
 * hour hourgraniczna onward.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
namespace welrotix
{
    /// <summary>
    /// With ScriptService, the methods can be called from client script as well as through SOAP;
    /// callers tell failure from data by the "Błąd" prefix or value rather than by exceptions,
    /// since almost every path catches and converts errors.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    // Aby zezwolić na wywołanie sieci Web z poziomu skryptu, usuń znaczniki komentarza z następnego wiersza. 
    [System.Web.Script.Services.ScriptService]
    public class ws_emagwyrobow : System.Web.Services.WebService
    {
        /// <summary>
        /// Every database action in this class goes through pb1: token checks, the normal and error
        /// logs, selects and inserts. The three constructor strings are fixed here, so all methods
        /// work against the same configured database.
        /// </summary>
        private Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "eMagWyrobow");
        /// <summary>
        /// Used for zmr.ReplaceAmrykany on each caller value spliced into SQL text, for zmr.Dat to
        /// produce a date condition on a given column, and for zmr.varlong to read a returned id as
        /// a number.
        /// </summary>
        private Proste zmr = new Proste();
        /// <summary>
        /// Supplies the SQL expressions written into DDOUT_NUMER, num_ndok and RodzDok when a
        /// document header is inserted; the results are spliced in unquoted, so they are SQL
        /// fragments rather than plain values.
        /// </summary>
        private getID zmi = new getID();
        /// <summary>
        /// Resolves names to ids (SYS_KID, SYS_MagID, SYS_GrProdID, SYS_PID and related) and
        /// handles login, logout, user lists and the contractor katoteka check used to pick a
        /// return table.
        /// </summary>
        private ws_sys_procs zms = new ws_sys_procs();
        /// <summary>
        /// Only used by Dodaj_Pozycje_naz_skrot, which hands the actual line insertion to it.
        /// </summary>
        private ws_emag_procs zmm = new ws_emag_procs();
        /// <summary>
        /// Hour of the day from which the working date dataok becomes tomorrow. Example: a call at
        /// 20:05 on the 10th uses the 11th, a call at 19:59 uses the 10th.
        /// </summary>
        private int hourgraniczna = 20;
        /// <summary>
        /// Accepts null, the empty string, or any string of ASCII digits only; All on an empty
        /// sequence is true, so "" passes. Needed because kurs is appended to column names such as
        /// dzz.ilosc{kurs} and kier_id{kurs}; "2" passes and yields ilosc2, while "2a" or "-1"
        /// fail.
        /// </summary>
        private static bool CzyNumerKursu(string kurs)
        {
            return kurs == null || kurs.All(c => c >= '0' && c <= '9');
        }
        /// <summary>
        /// True only when the whole string parses as a 64-bit integer with an optional leading sign
        /// under the invariant culture. With just AllowLeadingSign, spaces, decimal points and
        /// thousands separators fail: "-12" passes, " 12", "1.0" and "1,000" fail, and null, "" or
        /// values outside the long range give false.
        /// </summary>
        private static bool CzyLiczbaCalkowita(string s)
        {
            long v;
            return long.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out v);
        }
        /// <summary>
        /// Pure pass-through to zms; no logging or checks happen in this method.
        /// </summary>
        [WebMethod]
        public string SYS_rodzaj_z_ID_urzadzenia(string user, string g, string idurzadzenia)
        {
            return zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia);
        }
        /// <summary>
        /// Returns pb1.pobierzlog for the given user, g and device only when h matches the fixed
        /// key text exactly (ordinal, case-sensitive); any other h gives an empty string. A null h
        /// throws from h.Equals before anything runs.
        /// </summary>
        [WebMethod]
        public string SYS_pl( string user, string g, string idurzadzenia, string h)
        {
            if (!h.Equals("<SYS_PL_KEY>")){return "";}
            return pb1.pobierzlog(user, g, idurzadzenia);
        }
        /// <summary>
        /// Only the wydruk value "EMAG:KIER:WYDRUK" does work: it finds today's dok_mw documents
        /// matching route, warehouse, group, kurs and mwp_id and queues one Wydruki_Kolejka row per
        /// document. Any other wydruk is only logged and answered with "Drukuj-BrakWydruku:'…'".
        /// </summary>
        [WebMethod]
        public string Drukuj(string user, string g, string idurzadzenia, string wydruk, string Magazyn, string trasa, string GrupaProd, string kurs, string mwp_id, string konh_naz_skrot)
        {
            // The method name is passed to the token check; when it fails nothing else runs, not
            // even the log line below.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Drukuj")) { return "Błąd"; }
            // Logged before the wydruk value is tested, so unsupported printout names still leave
            // a trace in the log.
            pb1.dologuBłądIU(user, g, idurzadzenia, "Drukuj:wydruk" + wydruk);
            if (wydruk.Equals("EMAG:KIER:WYDRUK"))
            {
                try
                {
                    // An empty kurs means shift "1". A null kurs throws here, inside the outer
                    // try, and ends as a logged "Błąd".
                    if (kurs.Equals("")) { kurs = "1"; }
                    // idurzadzenia must be an integer because it is written unquoted into the
                    // idwagi column of the queue insert below.
                    if (!CzyLiczbaCalkowita(idurzadzenia)) { return "Błąd"; }

                    // id_sklepu is matched against the contractor whose KONH_NAZ_SKROT equals this
                    // fixed text, or against 0 when no such contractor exists; the Magazyn and
                    // trasa parameters are resolved the same way.
                    string konh_naz_skrot_temp = "!!!!!!";
                    // The filter is built as a chain of " and …" pieces appended to "where 1=1".
                    // The date piece compares year, month and day of ddout_data_wyst with the
                    // database server's getdate(), so the hourgraniczna cutoff plays no part here.
                    String where = "";
                    where += " and id_trasy=isnull((select top 1 ID_KierTr from [S_trasyzam] as kie where [NAZWA_TRASY]='" + zmr.ReplaceAmrykany(trasa) + "'),0)";
                    where += " and Year(ddout_data_wyst) = Year(getdate()) And Month(ddout_data_wyst) = Month(getdate()) And Day(ddout_data_wyst) = Day(getdate())";
                    where += " and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='" + zmr.ReplaceAmrykany(Magazyn) + "'),0)";
                    where += " and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '" + zmr.ReplaceAmrykany(konh_naz_skrot_temp) + "'),0)";
                    where += " and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='" + zmr.ReplaceAmrykany(GrupaProd) + "'),0)";
                    where += " and zmiany_nr='" + zmr.ReplaceAmrykany(kurs) + "'";
                    // Empty mwp_id becomes "0", which still adds the condition mwp_id=0; it is
                    // checked as an integer because it is appended unquoted.
                    if (mwp_id.Equals("")) { mwp_id = "0"; }
                    if (!CzyLiczbaCalkowita(mwp_id)) { return "Błąd"; }
                    where += " and mwp_id=" + zmr.ReplaceAmrykany(mwp_id);
                    // The contractor filter is optional: with an empty konh_naz_skrot every
                    // contractor on the matched documents qualifies.
                    if (!konh_naz_skrot.Equals(""))
                    {
                        where += " and konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '" + zmr.ReplaceAmrykany(konh_naz_skrot) + "'),0)";
                    }

                    // Receives the matching ddout_id values as one string, which is split on '#'
                    // below.
                    string sss3 = "";
                    try
                    {
                        string zapytanie = "select ddout_id from dok_mw where 1=1 " + where ?? "";
                        string[] zmienne = { "ddout_id" };
                        sss3 = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, zapytanie, zmienne);
                    }
                    catch (Exception eee)
                    {
                        // The full exception text is returned to the caller, not logged.
                        return "Błąd zapisu wydruku (3b) " + eee.ToString();
                    }
                    // StringSplitOptions.None keeps empty pieces, and Split always returns at
                    // least one element: "15#16" gives two inserts, "" gives one empty entry,
                    // "15##16" gives three entries.
                    string[] words = sss3.Split(new string[] { "#" }, StringSplitOptions.None);

                    // Holds the result of the last insert; the loop returns early at the first
                    // result other than "wykonano", so after the loop it reflects the final row.
                    string odp = "";
                    for (int i = 0; i < words.Count(); i++)
                    {
                        try
                        {
                            // Each id goes unquoted into ddout_id; mac and ip are written as empty
                            // strings, idwagi gets the device number and wydruk keeps the
                            // requested printout name.
                            string sql_wydruk = string.Format("Insert into [Wydruki_Kolejka]  (user_name,mac,ip,idwagi,wydruk,ddout_id) values('{0}','{1}','{2}',{3},'{4}',{5} )", zmr.ReplaceAmrykany(user), "", "", zmr.ReplaceAmrykany(idurzadzenia), zmr.ReplaceAmrykany(wydruk), words[i]);
                            odp = pb1.WykonajIIN(user, g, idurzadzenia, sql_wydruk);
                            // A failing insert stops the loop; rows queued by earlier iterations
                            // are not removed here.
                            if (!odp.Equals("wykonano")) { return "Błąd:" + odp; }
                        }
                        catch
                        {
                            // Exceptions from one insert are not logged; the caller only gets this
                            // fixed text.
                            return "Błąd zapisu wydruku (1)";
                        }
                    }
                    // Since words has at least one element, the loop ran at least once, so odp
                    // holds a real insert result here.
                    if (odp.Equals("wykonano"))
                    {
                        return "Drukuj-OK:'" + wydruk + "'";
                    }
                    else
                    {
                        return "Błąd:" + odp;
                    }
                }
                catch (Exception wyjatek)
                {
                    // Any unexpected exception, including null parameters, is logged with its full
                    // text and reduced to "Błąd" for the caller.
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Drukuj" + wyjatek.ToString());
                    return "Błąd";
                }
            }

            // Reached for every wydruk other than the supported one, after the token check and the
            // log entry.
            return "Drukuj-BrakWydruku:'" + wydruk + "'";
        }
        
        /// <summary>
        /// Returns a fixed '#'-separated list of three document kinds after the token check; the
        /// mag parameter plays no part in the result.
        /// </summary>
        [WebMethod]
        public string Wypisz_rodzaje_dokumentow(string user, string g, string idurzadzenia, string mag)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow")) { return "Błąd"; }
                string odp = "WYDANIA/ZWROTY PRODUKTÓW#WYDANIA/PRZYJĘCIA KOSZY#WYDRUK";
                // The returned list is also written to the normal log for each call.
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow:" + odp);
                return odp;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_rodzaje_dokumentow:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Inserts one header row into the table named by Tablica and returns its DDOUT_ID, or
        /// "Błąd", or the insert's own error text. The column set depends on the table: DOK_PZ and
        /// DOK_ZAK add data_mag and RodzDok, DOK_MMZ adds the target warehouse, DOK_PRS and DOK_PZS
        /// add target warehouse, production line and a link to a dependent document, and every
        /// other table gets the basic columns.
        /// </summary>
        [WebMethod]
        public string Dodaj_DOK(string user, string g, string idurzadzenia, string Tablica, string kon_naz_skrot, string Magazyn, string NaMagazyn, string Sklep, string GrupaProd, string Status, string LiniaNazwa,
            string id_dok_zalezny)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Dodaj_DOK")) { return "Błąd"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK:" + kon_naz_skrot);
                if (Status.Equals("")) { Status = "1"; };
                Status = "0";
                // Tablica is spliced into [..] as a table name and into the FROM of the read-back
                // query, so only letters, digits and '_' are allowed; char.IsLetterOrDigit also
                // accepts non-ASCII letters. An empty name passes this test, and a null one throws
                // into the catch below.
                if (!Tablica.All(c => char.IsLetterOrDigit(c) || c == '_')) { return "Błąd"; }
                // pole_zmiany_nr becomes num_ndok and num_numer becomes DDOUT_NUMER; both are SQL
                // expressions inserted unquoted, so they are computed by the database at insert
                // time.
                string pole_zmiany_nr = zmi.Get_Sql_numndok(user, g, idurzadzenia, Tablica, kon_naz_skrot, Magazyn, GrupaProd, Sklep, "", "0", zmi.typnum(), "","");

                string num_numer = zmi.Get_Sql_numerstr(user, g, idurzadzenia, Tablica, kon_naz_skrot, Magazyn, GrupaProd, Sklep, "", "0", zmi.typnum(), "","");
                // rodzdok is only used by the DOK_PZ and DOK_ZAK branch, the only one whose column
                // list has RodzDok.
                string rodzdok = zmi.Get_Sql_rodzdok(Tablica);
                if (LiniaNazwa != "")
                {
                    // Extends the DDOUT_NUMER expression with SQL string concatenation: for
                    // LiniaNazwa "L1" the text +'/L1' is appended, so the stored number ends in
                    // "/L1".
                    num_numer = num_numer + "+'/" + zmr.ReplaceAmrykany(LiniaNazwa) + "'";
                }
                // The log receives the SQL expression text for the number, not its evaluated
                // value.
                pb1.dologuIU(user, g, idurzadzenia, num_numer);
                string ssss = "";
                // Names are compared upper-cased, so "dok_pz" selects this branch too; the insert
                // itself still uses Tablica as given.
                if (Tablica.ToUpper() == "DOK_PZ" || Tablica.ToUpper() == "DOK_ZAK")
                {
                    // The markers "1", "1a", "1b", "1c", "1d" and "2" in the log show which branch
                    // built the insert and whether execution was reached.
                    pb1.dologuIU(user, g, idurzadzenia, "1");
                    // The contractor is matched with LIKE on the full KONH_NAZWA, so '%' and '_'
                    // in kon_naz_skrot act as wildcards and no match gives 0. Placeholders {1},
                    // {2} and {6} are passed but not used in this text; FAKOUT_WYST gets the user
                    // name, which the read-back query depends on.
                    ssss = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,data_mag,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST,RodzDok) 
                                        Values(
                                         getdate()
                                        ,getdate()
                                        ,getdate()
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZWA like '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,{4}
                                        ,{9}
                                        ,'{8}'
,{10}
                                        )",
                         zmr.ReplaceAmrykany(kon_naz_skrot)
                        , System.DateTime.Now.Month.ToString()
                        , System.DateTime.Now.Year.ToString()
                        , zmr.ReplaceAmrykany(Tablica)
                        , num_numer
                        , zmr.ReplaceAmrykany(Status)
                        , zmr.ReplaceAmrykany(NaMagazyn)
                        , zmr.ReplaceAmrykany(Magazyn)
                        , zmr.ReplaceAmrykany(user)
                        , pole_zmiany_nr
                        , rodzdok
                    );
                }
                else if (Tablica.ToUpper() == "DOK_MMZ")
                {
                    // For a transfer, MAGAZYN_ID comes from Magazyn and na_id_Magazynu from
                    // NaMagazyn, both resolved by name with 0 when missing; RodzDok and data_mag
                    // are not written.
                    pb1.dologuIU(user, g, idurzadzenia, "1a");
                    ssss = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,na_id_Magazynu,FAKOUT_WYST) 
                                        Values(
                                        getdate()
                                        ,getdate()
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZWA like '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,{4}
                                        ,{9}
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{6}'),0)
                                        ,'{8}'
                                        )",
                         zmr.ReplaceAmrykany(kon_naz_skrot)
                        , System.DateTime.Now.Month.ToString()
                        , System.DateTime.Now.Year.ToString()
                        , zmr.ReplaceAmrykany(Tablica)
                        , num_numer
                        , zmr.ReplaceAmrykany(Status)
                        , zmr.ReplaceAmrykany(NaMagazyn)
                        , zmr.ReplaceAmrykany(Magazyn)
                        , zmr.ReplaceAmrykany(user)
                        , pole_zmiany_nr
                    );
                }
                else if (Tablica.ToUpper() == "DOK_PRS")
                {
                    pb1.dologuIU(user, g, idurzadzenia, "1b");
                    // Empty dependent id means 0; any other value must be an integer because it
                    // goes unquoted into id_dok_pzs.
                    if (id_dok_zalezny.Equals("")) { id_dok_zalezny = "0"; }
                    if (!CzyLiczbaCalkowita(id_dok_zalezny)) { return "Błąd"; }
                    // Besides the transfer columns, id_lini is looked up from s_linieprodukcyjne
                    // by LiniaNazwa (0 when missing) and id_dok_pzs links the dependent document.
                    ssss = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,na_id_Magazynu,id_lini,id_dok_pzs,FAKOUT_WYST) 
                                        Values(
                                        getdate()
                                        ,getdate()
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZWA like '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,{4}
                                        ,{11}
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{6}'),0)
                                        ,ISNULL((select top 1 l.id_lini from s_linieprodukcyjne as l where l.nazwa='{8}'),0)
                                        ,{9}
                                        ,'{10}'
                                        )",
                         zmr.ReplaceAmrykany(kon_naz_skrot)
                        , System.DateTime.Now.Month.ToString()
                        , System.DateTime.Now.Year.ToString()
                        , zmr.ReplaceAmrykany(Tablica)
                        , num_numer
                        , zmr.ReplaceAmrykany(Status)
                        , zmr.ReplaceAmrykany(NaMagazyn)
                        , zmr.ReplaceAmrykany(Magazyn)
                        , zmr.ReplaceAmrykany(LiniaNazwa)
                        , zmr.ReplaceAmrykany(id_dok_zalezny)
                        , zmr.ReplaceAmrykany(user)
                        , pole_zmiany_nr
                    );
                }
                else if (Tablica.ToUpper() == "DOK_PZS")
                {
                    pb1.dologuIU(user, g, idurzadzenia, "1c");
                    // Same rule as the DOK_PRS branch: empty means 0, otherwise an integer, since
                    // it is written unquoted into id_dok_prs.
                    if (id_dok_zalezny.Equals("")) { id_dok_zalezny = "0"; }
                    if (!CzyLiczbaCalkowita(id_dok_zalezny)) { return "Błąd"; }
                    // Mirror of the DOK_PRS insert, except that the dependent document id is
                    // stored in id_dok_prs.
                    ssss = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,na_id_Magazynu,id_lini,id_dok_prs,FAKOUT_WYST) 
                                        Values(
                                        getdate()
                                        , getdate()
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZWA like '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,{4}
                                        ,{11}
                                         ,isnull((select top 1 mag_id from s_magazyny where nazwa='{6}'),0)
                                        ,ISNULL((select top 1 l.id_lini from s_linieprodukcyjne as l where l.nazwa='{8}'),0)
                                        ,{9}
                                        ,'{10}'
                                        )",
                         zmr.ReplaceAmrykany(kon_naz_skrot)
                        ,
                                        System.DateTime.Now.Month.ToString()
                        ,
                                        System.DateTime.Now.Year.ToString()
                        , zmr.ReplaceAmrykany(Tablica)
                        , num_numer
                        , zmr.ReplaceAmrykany(Status)
                        , zmr.ReplaceAmrykany(NaMagazyn)
                        , zmr.ReplaceAmrykany(Magazyn)
                        , zmr.ReplaceAmrykany(LiniaNazwa)
                        , zmr.ReplaceAmrykany(id_dok_zalezny)
                        , zmr.ReplaceAmrykany(user)
                        , pole_zmiany_nr
                    );
                }
                else
                {
                    // Every other table name, including DOK_PW and DOK_DZ, lands here with only
                    // the basic columns.
                    pb1.dologuIU(user, g, idurzadzenia, "1d");
                    ssss = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST) 
                                        Values(
                                        getdate()
                                        ,getdate()
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZWA like '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,{4}
                                        ,{9}
                                        ,'{8}'
                                        )",
                         zmr.ReplaceAmrykany(kon_naz_skrot)
                        , System.DateTime.Now.Month.ToString()
                        , System.DateTime.Now.Year.ToString()
                        , zmr.ReplaceAmrykany(Tablica)
                        , num_numer
                        , zmr.ReplaceAmrykany(Status)
                        , zmr.ReplaceAmrykany(NaMagazyn)
                        , zmr.ReplaceAmrykany(Magazyn)
                        , zmr.ReplaceAmrykany(user)
                        , pole_zmiany_nr
                    );
                }
                pb1.dologuIU(user, g, idurzadzenia, "2");
                // "wykonano" signals success; any other returned text is passed back unchanged by
                // the final return.
                string odp = pb1.WykonajIIN_pusta(user, g, idurzadzenia, ssss);
                if (odp.Equals("wykonano"))
                {
                    // The new id is found as the highest DDOUT_ID in the same table whose
                    // FAKOUT_WYST equals this user, which works because the insert stored the user
                    // there.
                    string ss1 = string.Format("SELECT top 1 DDOUT_ID FROM {0} where FAKOUT_WYST='{1}' order by DDOUT_ID desc", Tablica, zmr.ReplaceAmrykany(user));
                    string[] zz1 = { "DDOUT_ID" };
                    string[] s1 = pb1.SQL_Select(user, g, idurzadzenia, ss1, zz1);
                    try
                    {
                        // An empty result makes s1[0] throw; the catch logs and returns "Błąd"
                        // instead of an id.
                        pb1.dologuIU(user, g, idurzadzenia, s1[0]);
                        return s1[0];
                    }
                    catch (Exception ex1)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029c):" + ex1.ToString());
                        return "Błąd";
                    }
                }
                return odp;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_DOK:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Works out the working date, logs every argument, turns the pseudo-table "ZWROTY" into a
        /// real table for the given contractor and hands the line insertion to zmm. The returned
        /// string is whatever zmm produces.
        /// </summary>
        [WebMethod]
        public string Dodaj_Pozycje_naz_skrot(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string naz_skrot, string Ilosc, string GrupaProd, string konh_naz_skrot, string konh_naz_skrot_pozycji,string tryb)
        {
            // dataok is today, or tomorrow once the hour reaches hourgraniczna: a call at 21:30 on
            // the 10th passes the 11th to zmm.
            DateTime dataok; DateTime date1 = DateTime.Today; dataok = date1.Date;
            if (DateTime.Now.Hour >= hourgraniczna) { DateTime date2 = DateTime.Today; date2 = date2.Date; dataok = date2.AddDays(1); }
            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_naz_skrot(DDOUT_ID):" + ZwrotId);
            // The label in this log line comes from pb1.Pskr() rather than a fixed text.
            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_naz_skrot(" + pb1.Pskr() + "):" + naz_skrot);
            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_naz_skrot(ILOSC):" + Ilosc);
            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_naz_skrot(konh_naz_skrot):" + konh_naz_skrot);
            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_naz_skrot(konh_naz_skrot_pozycji):" + konh_naz_skrot_pozycji);
            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_naz_skrot(Tablica):" + Tablica);
            // "ZWROTY" is resolved by the contractor's katoteka: "KS" selects DOK_PW, anything
            // else DOK_DZ. With an empty konh_naz_skrot the name "ZWROTY" is passed on unchanged.
            // Dodaj_DOK_trasa2 applies the same rule, so a header and its lines map to the same
            // table.
            if (Tablica.Equals("ZWROTY") && !konh_naz_skrot.Equals(""))
            {
                if (zms.SYS_katoteka_kontrahenta(user, g, idurzadzenia, konh_naz_skrot).Equals("KS"))
                {
                    Tablica = "DOK_PW";
                }
                else
                {
                    Tablica = "DOK_DZ";
                }
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_naz_skrot(Tablica):" + Tablica);
            }
            // Ilosc is passed twice, once as the quantity and once later beside GrupaProd; the
            // empty strings fill parameters this method does not expose.
            return zmm.wew_Dodaj_Pozycje_naz_skrot_bezilzważona(user, g, idurzadzenia, Tablica, ZwrotId, naz_skrot, Ilosc,
                "", "", "", "", "", konh_naz_skrot, dataok, GrupaProd, Ilosc, konh_naz_skrot_pozycji, tryb,"","");
        }
        [WebMethod]
        public string SYS_CzyLogowanieOkaxMag(string user, string g, string idurzadzenia, string stanowisko, string Password)
        {
            // idurzadzenia is not forwarded; the fixed string "ActEMpMw" is passed as the last
            // argument, as in the other SYS_ methods of this class.
            return zms.SYS_CzyLogowanieOk_prv(user, g, stanowisko, Password, "ActEMpMw");
        }
        /* Magazyn - Transport - Wydaj - Wypisz_kierowcy */
        [WebMethod]
        public string Wypisz_kierowcy_konh_skrot(string user, string g, string idurzadzenia, string kurs)
        {
            try
            {
                // Uses the token-check overload without a method name.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Błąd"; }
                    DateTime dataok; DateTime date1 = DateTime.Today; dataok = date1.Date;
                if (DateTime.Now.Hour >= hourgraniczna) { DateTime date2 = DateTime.Today; date2 = date2.Date; dataok = date2.AddDays(1); }
                // Returns names of routes with ID_KierTr above 0 and active equal to -1, in the
                // order the database yields them.
                string sss3 = "Select t.[nazwa_trasy] from S_trasyzam as t WHERE t.ID_KierTr>0 and t.active=-1 ";
                string[] zz = { "nazwa_trasy" };
                string odp = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sss3, zz);
                return odp;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_kierowcy_konh_skrot:" + ex.ToString());
                return "Błąd";
            }
        }
        [WebMethod]
        public string Wypisz_odbiorcy_konh_skrot(string user, string g, string idurzadzenia, string kurs, string trasa, string Sklep, string Magazyn, string GrupaProd)
        {
            // Lists customers with order lines on the working date for the given route and kurs,
            // each as "name ~~ a ~~ b". Here a is '1' when a dok_mp receipt exists for that
            // customer on route, kurs, store, group and warehouse that day, and b is '1' when such
            // a receipt line has zdata_operacji different from zdata_utworzenia; otherwise each is
            // '0'.
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Błąd"; }
                // Checked here because kurs becomes part of column names below: kurs "2" yields
                // dzz.ilosc2 and dzk.kier_id2, while "" yields dzz.ilosc and dzk.kier_id.
                if (!CzyNumerKursu(kurs)) { return "Błąd"; }
                DateTime dataok; DateTime date1 = DateTime.Today; dataok = date1.Date; 
                if (DateTime.Now.Hour >= hourgraniczna) { DateTime date2 = DateTime.Today; date2 = date2.Date; dataok = date2.AddDays(1); }
                // The store, group and warehouse ids come from zms lookups and are spliced in
                // unquoted; the group is looked up by the literal "P2".
                string where = string.Format(
                "and k.nazwa_trasy= '" + zmr.ReplaceAmrykany(trasa) + "' and dd.zmiany_nr ='" + zmr.ReplaceAmrykany(kurs) + "'");
                where += " and dd.id_sklepu=" + zms.SYS_KID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Sklep));
                where += " and dd.ID_GRPROD=" + zms.SYS_GrProdID(user, g, idurzadzenia, zmr.ReplaceAmrykany("P2"));
                where += " and dd.MAGAZYN_ID=" + zms.SYS_MagID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Magazyn));

                string sss3 = "Select DISTINCT t.konh_naz_skrot ";
                sss3 = sss3 + "+' ~~ '+" + System.Environment.NewLine;
                // The subquery is correlated to the outer order through dd.konh_id=dz.konh_id, so
                // each customer gets its own flag.
                sss3 = sss3 + "isnull((select top 1 '1' FROM [dok_mp_zawart] as ddz inner join dok_mp as dd on dd.ddout_id=ddz.ddout_id inner join s_trasyzam as K on K.ID_KierTr=dd.id_trasy where 1=1 ";
                sss3 = sss3 + where;
                // zmr.Dat is given the same working date as both date arguments and the column to
                // test.
                sss3 = sss3 + " and " + zmr.Dat(user, g, idurzadzenia, dataok.Date, "dD.ddout_data_wyst", dataok.Date);
                sss3 = sss3 + " and dd.konh_id=dz.konh_id";
                sss3 = sss3 + " ),'0')" + System.Environment.NewLine;
                sss3 = sss3 + "+' ~~ '+";
                sss3 = sss3 + "isnull((select top 1 '1' FROM [dok_mp_zawart] as ddz inner join dok_mp as dd on dd.ddout_id=ddz.ddout_id inner join s_trasyzam as K on K.ID_KierTr=dd.id_trasy where 1=1 "; ;
                sss3 = sss3 + where;
                sss3 = sss3 + " and " + zmr.Dat(user, g, idurzadzenia, dataok.Date, "dD.ddout_data_wyst", dataok.Date);
                // Rows where the operation time differs from the creation time count as modified
                // receipts for the second flag.
                sss3 = sss3 + " and ddz.zdata_operacji<>ddz.zdata_utworzenia";
                sss3 = sss3 + " and dd.konh_id=dz.konh_id";
                sss3 = sss3 + " ),'0')";

                // The whole concatenation is named opis, which is both the only column read back
                // and the sort key.
                sss3 = sss3 + " as opis" + System.Environment.NewLine;
                sss3 = sss3 + " from [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id = dzz.zam_id inner join kontrahenci as  t on dz.konh_id=t.konh_id";
                sss3 = sss3 + " left join [dok_zam_kierowcy] as dzk on dz.zam_id = dzk.zam_id" + System.Environment.NewLine;
                // Only orders with a positive quantity in the kurs-numbered column qualify.
                sss3 = sss3 + " where dzz.ilosc" + kurs + ">0";
                // True only when the driver id in kier_id{kurs} belongs to a route with the given
                // name; orders without a dok_zam_kierowcy row have a null driver id and drop out.
                sss3 = sss3 + " and (Select top 1 1 from S_trasyzam as t WHERE t.ID_KierTr=dzk.kier_id"+kurs+" and t.[nazwa_trasy]='" + zmr.ReplaceAmrykany(trasa) + "')=1";
                sss3 = sss3 + " and " + zmr.Dat(user, g, idurzadzenia, dataok.Date, "Dz.DATA", dataok.Date) + System.Environment.NewLine;
                // Sorting on opis orders the list alphabetically by customer short name.
                sss3 = sss3 + " order by opis";

                string[] zz = { "opis" };
                string odp = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sss3, zz);
                return odp;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_odbiorcy_konh_skrot:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// For each active product of the given Rodzaj, returns a row "naz ~~ nazwa~~wyd:~~
        /// W~~przyj:~~ P~~kier:~~ K~~grupa:~~ G~~modyfikowano:~~ M" for the working date. W is
        /// dok_dd plus dok_rw quantities minus shortages (braki) on dok_dz and dok_pw, P is the
        /// dok_mp total, K is dok_dz plus dok_pw quantity minus braki, and M is 1 when a receipt
        /// line was changed after creation.
        /// </summary>
        [WebMethod]
        public string WydaiaPrzyjeciaMWMP(string user, string g, string idurzadzenia, string kier_skrot, string rodzaj, string Magazyn, string Sklep, string GrupaProd, string kurs, string tryb, string GrupaProdDZ, string Konh_naz_skrot, string konh_naz_skrot_pozycji)
        {
            try
            {
                // The token check is passed the method name; nothing is logged before it.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "WydaiaPrzyjeciaMWMP")) { return "Błąd"; }
                pb1.dologuIU(user, g, idurzadzenia, "WydaiaPrzyjeciaMWMP:tryb" + tryb);
                // dataok follows the hourgraniczna rule; dataok2 is 60 days before today, not
                // before dataok, and only the P2 mode uses it. Example: after 20:00 on 30 April,
                // dataok is 1 May and dataok2 is 1 March.
                DateTime dataok; DateTime date1 = DateTime.Today; dataok = date1.Date;
                if (DateTime.Now.Hour >= hourgraniczna) { DateTime date2 = DateTime.Today; date2 = date2.Date; dataok = date2.AddDays(1); }
                DateTime dataok2; DateTime date3 = DateTime.Today; dataok2 = date3.Date;
                dataok2 = dataok2.AddDays(-60);
                // where filters route, kurs, store, group and warehouse and is used for the dok_mp
                // receipt sums.
                string where = string.Format(
                " and k.nazwa_trasy= '" + zmr.ReplaceAmrykany(kier_skrot) + "' and d.zmiany_nr ='" + zmr.ReplaceAmrykany(kurs) + "'");
                where = where + " and d.id_sklepu=" + zms.SYS_KID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Sklep));
                where = where + " and d.ID_GRPROD=" + zms.SYS_GrProdID(user, g, idurzadzenia, zmr.ReplaceAmrykany(GrupaProd));
                where = where + " and d.MAGAZYN_ID=" + zms.SYS_MagID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Magazyn));
                // wheremm is the same without the production group, so issues and returns are
                // counted across all groups.
                string wheremm = string.Format(
                " and k.nazwa_trasy= '" + zmr.ReplaceAmrykany(kier_skrot) + "' and d.zmiany_nr ='" + zmr.ReplaceAmrykany(kurs) + "'");
                wheremm = wheremm + " and d.id_sklepu=" + zms.SYS_KID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Sklep));
                wheremm = wheremm + " and d.MAGAZYN_ID=" + zms.SYS_MagID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Magazyn));
                // whereww keeps only store and warehouse and is used by the P2 mode, which spans
                // any route and kurs.
                string whereww = "";
                whereww = whereww + " and d.id_sklepu=" + zms.SYS_KID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Sklep));
                whereww = whereww + " and d.MAGAZYN_ID=" + zms.SYS_MagID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Magazyn));
                // whereww_daty drops kurs and group but keeps the route; it is used by mode "2"
                // for issues.
                string whereww_daty = string.Format(
                " and k.nazwa_trasy= '" + zmr.ReplaceAmrykany(kier_skrot) + "'");
                whereww_daty = whereww_daty + " and d.id_sklepu=" + zms.SYS_KID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Sklep));
                whereww_daty = whereww_daty + " and d.MAGAZYN_ID=" + zms.SYS_MagID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Magazyn));
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:WydaiaPrzyjeciaMWMP:" + Konh_naz_skrot);
                // The header contractor filter applied to dok_dz and dok_pw sums.
                string wheresklep_naz_skrot = "d.konh_id=" + zms.SYS_KID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Konh_naz_skrot));
                string wheresklep_naz_skrot_zawart="";
                // With no line-level contractor, lines are chosen by the document's konh_id;
                // otherwise by the line's own zkonh_id, so lines tagged for a different contractor
                // can be selected. This filter applies to dok_dd, dok_rw and dok_mp sums.
                if (konh_naz_skrot_pozycji.Equals("")) 
                {
                    wheresklep_naz_skrot_zawart = "d.konh_id=" + zms.SYS_KID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Konh_naz_skrot));
                }
                else
                {
                    wheresklep_naz_skrot_zawart = "dz.zkonh_id=" + zms.SYS_KID(user, g, idurzadzenia, zmr.ReplaceAmrykany(konh_naz_skrot_pozycji));
                }
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:WydaiaPrzyjeciaMWMP:" + wheresklep_naz_skrot_zawart);
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:WydaiaPrzyjeciaMWMP:3");
                // Each quantity is a correlated subquery per product, wrapped in isnull so a
                // missing document counts as 0 and cast to decimal(19,3). prz falls back to an
                // empty string instead of 0 when no receipt exists. The inner top 99999 selection
                // closes as derived table ttt further below.
                string sss3 = @"
                    Select prod_naz_skrot +' ~~ ' +prod_nazwa_id + '~~wyd:~~ ' + wyd + '~~przyj:~~ ' + prz + '~~kier:~~ ' + kie + '~~grupa:~~ ' + grupa + '~~modyfikowano:~~ ' + (case when przmod=0 then '0' else '1' end)   as opis                      
                From
                (Select top 99999 
                p.prod_naz_skrot 
                ,p.prod_nazwa_id
                ,p.prod_numer_id
                ,replace(CAST(isnull(
                (select sum(dz.zddout_ilosc)  as Ilosc FROM [dok_dd_zawart] as dz inner join dok_dd as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id 
                  " + wheremm + @"
                  and " + wheresklep_naz_skrot_zawart + @"
                  and " + zmr.Dat(user, g, idurzadzenia, dataok.Date, "D.ddout_data_wyst", dataok.Date) + @"
                ),0)
                +isnull(
                (select sum(dz.zddout_ilosc)  as Ilosc FROM [dok_rw_zawart] as dz inner join dok_rw as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id 
                  " + wheremm + @"
                  and " + wheresklep_naz_skrot_zawart + @"
                  and " + zmr.Dat(user, g, idurzadzenia, dataok.Date, "D.ddout_data_wyst", dataok.Date) + @"
                ),0) 
                -isnull(
                (select sum(dz.zddout_ilosc_braki) as Ilosc FROM [dok_dz_zawart] as dz inner join dok_dz as d on d.ddout_id=dz.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id 
                " + wheremm + @"
                and " + zmr.Dat(user, g, idurzadzenia, dataok.Date, "D.ddout_data_wyst", dataok.Date) + @"
                and " + wheresklep_naz_skrot + @"
                )
                ,0)
                -isnull(
                (select sum(dz.zddout_ilosc_braki) as Ilosc FROM [dok_pw_zawart] as dz inner join dok_pw as d on d.ddout_id=dz.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id 
                " + wheremm + @"
                and " + zmr.Dat(user, g, idurzadzenia, dataok.Date, "D.ddout_data_wyst", dataok.Date) + @"
                and " + wheresklep_naz_skrot + @"
                )
                ,0)
                 AS decimal(19,3)),'.','.') 
                as wyd
                ,isnull(
                (select replace(CAST(sum(dz.zddout_ilosc) AS decimal(19,3)),'.','.') as Ilosc FROM [dok_mp_zawart] as dz inner join dok_mp as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id  
                  " + where + @"
                  and " + zmr.Dat(user, g, idurzadzenia, dataok.Date, "D.ddout_data_wyst", dataok.Date) + @"
                  and " + wheresklep_naz_skrot_zawart + @"
                  )
                ,'') as prz
                ,isnull(
                (select top 1 '1' FROM [dok_mp_zawart] as dz inner join dok_mp as d on d.ddout_id=dz.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id 
                    " + where + @"
                    and " + zmr.Dat(user, g, idurzadzenia, dataok.Date, "D.ddout_data_wyst", dataok.Date) + @"
                    and dz.zdata_operacji<>dz.zdata_utworzenia
                    and " + wheresklep_naz_skrot_zawart + @"
                 )
                ,0) as przmod
                ,replace(CAST(
                    isnull(
                    (select sum(dz.zddout_ilosc-dz.zddout_ilosc_braki) as Ilosc FROM [dok_dz_zawart] as dz inner join dok_dz as d on d.ddout_id=dz.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id 
                    " + wheremm + @"
                    and " + zmr.Dat(user, g, idurzadzenia, dataok.Date, "D.ddout_data_wyst", dataok.Date) + @"
                    and " + wheresklep_naz_skrot + @"
                    )
                   ,0)
                    +isnull(
                    (select sum(dz.zddout_ilosc-dz.zddout_ilosc_braki)  as Ilosc FROM [dok_pw_zawart] as dz inner join dok_pw as d on d.ddout_id=dz.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id 
                    " + wheremm + @"
                    and " + zmr.Dat(user, g, idurzadzenia, dataok.Date, "D.ddout_data_wyst", dataok.Date) + @"
                    and " + wheresklep_naz_skrot + @"
                    )
                    ,0)
                AS decimal(19,3)),'.','.')
                as kie 
                ,p.grupa
                from Produkty as P ";
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:WydaiaPrzyjeciaMWMP:4");
                // Of the format arguments only {1}, the product Rodzaj, is used; products with
                // prod_on equal to 0 are left out.
                sss3 = sss3 + string.Format(@" Where p.prod_on<>0 
                            and p.Rodzaj='{1}'"
                    , zmr.ReplaceAmrykany(kier_skrot), zmr.ReplaceAmrykany(rodzaj), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(Sklep), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(kurs));
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:WydaiaPrzyjeciaMWMP:4a");
                // Mode "1": only products with a nonzero receipt total for this route, kurs,
                // store, group and warehouse on the working date.
                if (tryb.Equals("1"))
                {
                    sss3 = sss3 + " AND (";
                    sss3 = sss3 + @"isnull((select sum(dz.zddout_ilosc) FROM [dok_mp_zawart] as dz inner join dok_mp as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id 
                " + where + @"
                and " + zmr.Dat(user, g, idurzadzenia, dataok.Date, "D.ddout_data_wyst", dataok.Date) + @"
                and " +  wheresklep_naz_skrot_zawart + @"
                ),0)<>0";
                    sss3 = sss3 + " )";
                }
                else if (tryb.Equals("2"))
                {
                    // Mode "2": products with nonzero receipts as in mode "1", or with nonzero
                    // dok_dd or dok_rw quantities, or a nonzero dok_dd ilosc_na_magazyn; these
                    // last three use whereww_daty and so ignore kurs and group.
                    sss3 = sss3 + " AND (";
                    sss3 = sss3 + @"isnull((select sum(dz.zddout_ilosc) FROM [dok_mp_zawart] as dz inner join dok_mp as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id 
                " + where + @"
                and " + zmr.Dat(user, g, idurzadzenia, dataok.Date, "D.ddout_data_wyst", dataok.Date) + @"
                and " + wheresklep_naz_skrot_zawart + @"
                ),0)<>0";
                    sss3 = sss3 + @" or isnull((select sum(dz.zddout_ilosc) FROM [dok_dd_zawart] as dz inner join dok_dd as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id  
                " + whereww_daty + @"
                and " + zmr.Dat(user, g, idurzadzenia, dataok.Date, "D.ddout_data_wyst", dataok.Date) + @"
                and " + wheresklep_naz_skrot_zawart + @"
                  ),0)<>0";
                    sss3 = sss3 + @" or isnull((select sum(dz.zddout_ilosc) FROM [dok_rw_zawart] as dz inner join dok_rw as d on dz.ddout_id=d.ddout_id inner join          s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id  
                " + whereww_daty + @"
                and " + zmr.Dat(user, g, idurzadzenia, dataok.Date, "D.ddout_data_wyst", dataok.Date) + @"
                and " + wheresklep_naz_skrot_zawart + @"
                  ),0)<>0";
                    sss3 = sss3 + @" or isnull((select sum(dz.ilosc_na_magazyn) FROM [dok_dd_zawart] as dz inner join dok_dd as d on dz.ddout_id=d.ddout_id inner join      s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id 
                " + whereww_daty + @"
                  and " + zmr.Dat(user, g, idurzadzenia, dataok.Date, "D.ddout_data_wyst", dataok.Date) + @"
                  and " + wheresklep_naz_skrot_zawart + @"
                  ),0)<>0";
                    sss3 = sss3 + " )";
                }
                else if (tryb.Equals(""))
                {
                    // Mode "": products whose own ID_GRPROD equals the id of GrupaProd; the
                    // unqualified column belongs to Produkty, the only table in the outer FROM.
                    // Any tryb not handled in this chain adds no extra filter.
                    sss3 = sss3 + " and ID_GRPROD=" + zms.SYS_GrProdID(user, g, idurzadzenia, zmr.ReplaceAmrykany(GrupaProd));
                }
                else if (tryb.Equals("P2"))
                {
                    // Mode "P2": products with nonzero dok_dd or dok_rw quantities for the store
                    // and warehouse on any route and kurs; zmr.Dat gets dataok2 as the first date
                    // and dataok as the second, where other calls pass dataok twice.
                    sss3 = sss3 + " and (";
                    sss3 = sss3 + " isnull((select sum(dz.zddout_ilosc) FROM [dok_dd_zawart] as dz inner join dok_dd as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id ";
                    sss3 = sss3 + whereww;
                    sss3 = sss3 + " and " + zmr.Dat(user, g, idurzadzenia, dataok2.Date, "D.ddout_data_wyst", dataok.Date);
                    sss3 = sss3 + " and " + wheresklep_naz_skrot_zawart;
                    sss3 = sss3 + " ),0)<>0";
                    sss3 = sss3 + " or ";
                    sss3 = sss3 + " isnull((select sum(dz.zddout_ilosc) FROM [dok_rw_zawart] as dz inner join dok_rw as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id ";
                    sss3 = sss3 + whereww;
                    sss3 = sss3 + " and " + zmr.Dat(user, g, idurzadzenia, dataok2.Date, "D.ddout_data_wyst", dataok.Date);
                    sss3 = sss3 + " and " + wheresklep_naz_skrot_zawart;
                    sss3 = sss3 + " ),0)<>0";
                    sss3 = sss3 + " )";
                }
                pb1.dologuIU(user, g, idurzadzenia, "WydaiaPrzyjeciaMWMP:5");
                // Grouping ends the derived table ttt, and the list is sorted by the product's
                // prod_numer_id.
                sss3 = sss3 + string.Format(@" group by p.prod_numer_id,p.prod_naz_skrot,p.prod_id,p.prod_nazwa_id,p.grupa) as ttt
                        order by prod_numer_id");
                string[] zz = { "opis" };
                try
                { 
                    // Errors from the select are not logged here; the caller only gets "Błąd".
                    string odp = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sss3, zz);
                    return odp;
                }
                catch
                {
                    return "Błąd";
                }
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:WydaiaPrzyjeciaMWMP:" + ex.ToString());
                return "Błąd";
            }
        }
        [WebMethod]
        public string WydaiaPrzyjeciaMWMPKosze(string user, string g, string idurzadzenia, string kier_skrot, string rodzaj, string Magazyn, string Sklep, string GrupaProd, string kurs, string tryb)
        {
            // Basket view: per active product of the given Rodzaj, returns "naz ~~ nazwa~~stan:~~
            // S~~wyd:~~ W~~przyj:~~ P". S is this year's dok_mw total minus this year's dok_mp
            // total for route, warehouse and store; W and P are today's totals for the given kurs.
            // Dates come from the database's getdate(), not from dataok.
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "WydaiaPrzyjeciaMWMP")) { return "Błąd"; }
                DateTime dataok; DateTime date1 = DateTime.Today; dataok = date1.Date;
                if (DateTime.Now.Hour >= hourgraniczna) { DateTime date2 = DateTime.Today; date2 = date2.Date; dataok = date2.AddDays(1); }
                string where = "";
                string wherei = string.Format(
                "and d.ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{0}'),0)",
                zmr.ReplaceAmrykany(GrupaProd));
                // Each document's group is compared with the product's own id_grprod, so a product
                // only counts documents of its own group.
                wherei = " and d.id_grprod=p.id_grprod";

                // Placeholders: {0} route, {2} warehouse, {3} store, {4} the group condition and
                // {5} kurs. stan has no kurs filter: with 10 issued and 7 received this year it
                // shows 3.000.
                string sss3 = string.Format(
                "Select prod_naz_skrot +' ~~ ' +prod_nazwa_id + '~~stan:~~ ' + stan + '~~wyd:~~ ' + wyd + '~~przyj:~~ ' + prz  as opis " +
      @"
                        From
                        (Select top 99999 p.prod_naz_skrot ,p.prod_nazwa_id,p.prod_numer_id
                        ,replace(CAST(   (isnull((select sum(dz.zddout_ilosc)  FROM [dok_mw_zawart] as dz inner join dok_mw as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id and k.nazwa_trasy= '{0}' and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) 
                         and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)  
                         {4} 
                         and year(ddout_data_wyst)=year(getdate())),0)
                                         -isnull((select sum(dz.zddout_ilosc)  FROM [dok_mp_zawart] as dz inner join dok_mp as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id and k.nazwa_trasy= '{0}' and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)  
                                         {4} 
                                         and year(ddout_data_wyst)=year(getdate())),0)) AS decimal(19,3)),'.','.') as stan
                        ,isnull((select replace(CAST(sum(dz.zddout_ilosc)  AS decimal(19,3)),'.','.') as Ilosc FROM [dok_mw_zawart] as dz inner join dok_mw as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id and k.nazwa_trasy= '{0}' and zmiany_nr='{5}' and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)  
                        {4} 
                        and year(ddout_data_wyst)=year(getdate()) and month(ddout_data_wyst)=month(getdate())  and day(ddout_data_wyst)=day(getdate())),'') as wyd
                        ,isnull((select replace(CAST(sum(dz.zddout_ilosc)  AS decimal(19,3)),'.','.') as Ilosc FROM [dok_mp_zawart] as dz inner join dok_mp as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id and k.nazwa_trasy= '{0}' and zmiany_nr='{5}' and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)  
                         {4}
                         and year(ddout_data_wyst)=year(getdate()) and month(ddout_data_wyst)=month(getdate())  and day(ddout_data_wyst)=day(getdate())),'') as prz
                        from Produkty as P ", zmr.ReplaceAmrykany(kier_skrot), zmr.ReplaceAmrykany(rodzaj), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(Sklep), wherei, zmr.ReplaceAmrykany(kurs));
                sss3 = sss3 + string.Format(@"Where p.prod_on<>0 
                            and p.Rodzaj='{1}' 
                            ", zmr.ReplaceAmrykany(kier_skrot), zmr.ReplaceAmrykany(rodzaj), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(Sklep), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(kurs));
                // With an empty tryb, only products that have nonzero dok_mw or dok_mp totals this
                // year for the given kurs are listed; any other tryb lists every matching product.
                if (tryb.Equals(""))
                {
                    sss3 = sss3 + string.Format(@" and (
                                 isnull((select sum(dz.zddout_ilosc) FROM [dok_mw_zawart] as dz inner join dok_mw as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id and k.nazwa_trasy= '{0}' and zmiany_nr='{5}' and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)  
                                  {4} and year(ddout_data_wyst)=year(getdate()) ),0)<>0
                                 or isnull((select sum(dz.zddout_ilosc) FROM [dok_mp_zawart] as dz inner join dok_mp as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id and k.nazwa_trasy= '{0}' and zmiany_nr='{5}' and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)  {4} and year(ddout_data_wyst)=year(getdate()) ),0)<>0
                                )",
                             zmr.ReplaceAmrykany(kier_skrot), zmr.ReplaceAmrykany(rodzaj), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(Sklep), wherei, zmr.ReplaceAmrykany(kurs));

                }

                // p.id_grprod must be in the grouping because the group condition inside the
                // subqueries refers to it.
                sss3 = sss3 + string.Format(@"group by p.prod_numer_id,p.prod_naz_skrot,p.prod_id,p.prod_nazwa_id,p.id_grprod) as ttt
                        order by ttt.prod_numer_id", kier_skrot, rodzaj, zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(Sklep), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(kurs));

                string[] zz = { "opis" };
                try
                {
                    // Errors from the select are not logged here; the caller only gets "Błąd".
                    string odp = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sss3, zz);
                    return odp;
                }
                catch
                {
                    return "Błąd";
                }
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:WydaiaPrzyjeciaMWMPKosze:" + ex.ToString());
                return "Błąd";
            }
        }
        [WebMethod]
        public string Dodaj_DOK_trasa(string user, string g, string idurzadzenia, string Tablica, string trasa, string Magazyn, string Sklep, string GrupaProd, string Status, string kurs, string mwp_id,string konh_naz_skrot)
        {
            // Same as Dodaj_DOK_trasa2 with no product, so GrupaProd is used as passed.
            return Dodaj_DOK_trasa2(user, g, idurzadzenia, Tablica, trasa, Magazyn, Sklep, GrupaProd, Status, kurs, mwp_id,konh_naz_skrot, "");
        }
        [WebMethod]
        public string Dodaj_DOK_trasa2(string user, string g, string idurzadzenia, string Tablica, string trasa, string Magazyn, string Sklep, string GrupaProd, string Status, string kurs, string mwp_id, string konh_naz_skrot, string prod_naz_skrot)
        {
            // Find-or-create: returns the id of today's document for the route, warehouse, store,
            // group, kurs and optional mwp_id and contractor, or inserts a new header with the
            // driver taken from trasy_dni and returns the new id. The token check is passed the
            // name "Dodaj_DOK_trasa".
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Dodaj_DOK_trasa")) { return "Błąd"; }
            pb1.dologuIU(user, g, idurzadzenia, "kurs:"+kurs);
            pb1.dologuIU(user, g, idurzadzenia, "Status:"+ Status);
            pb1.dologuIU(user, g, idurzadzenia, "GrupaProd:"+ GrupaProd);
            pb1.dologuIU(user, g, idurzadzenia, "Sklep:"+ Sklep);
            pb1.dologuIU(user, g, idurzadzenia, "Tablica:" +Tablica);
            pb1.dologuIU(user, g, idurzadzenia, "konh_naz_skrot:" +konh_naz_skrot);
            pb1.dologuIU(user, g, idurzadzenia, "prod_naz_skrot:" +prod_naz_skrot);
            // When a product is given, its production group replaces GrupaProd: name to product
            // id, product id to group id, group id back to a group name. This and the mapping
            // below run before the try block, so an exception here does not become "Błąd".
            if (!prod_naz_skrot.Equals(""))
            {
                string prod_id = zms.SYS_PID(user, g, idurzadzenia, prod_naz_skrot);
                string prod_grpord_id = zms.SYS_ProdGrProdID(user, g, idurzadzenia,prod_id);
                GrupaProd = zms.SYS_IDGrProd(user, g, idurzadzenia, prod_grpord_id);

                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_trasa_pid(GrupaProd-pid):" + GrupaProd);
            }

            if (Tablica.Equals("ZWROTY") && !konh_naz_skrot.Equals(""))
            {
                if (zms.SYS_katoteka_kontrahenta(user, g, idurzadzenia, konh_naz_skrot).Equals("KS"))
                {
                    Tablica = "DOK_PW";
                }
                else
                {
                    Tablica = "DOK_DZ";
                }
            }
            pb1.dologuIU(user, g, idurzadzenia, "Tablica:" + Tablica);
            // Checked after the ZWROTY mapping because Tablica is spliced into [..] and FROM as a
            // table name.
            if (!Tablica.All(c => char.IsLetterOrDigit(c) || c == '_')) { return "Błąd"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "trasa:" + trasa);
                // kurs selects the column kier_id{kurs} in the driver lookup, so it must be digits
                // only.
                if (!CzyNumerKursu(kurs)) { return "Błąd"; }
                // mwp_id is optional, but when given it must be an integer because it is written
                // unquoted in both the lookup and the insert.
                if (!mwp_id.Equals("") && !CzyLiczbaCalkowita(mwp_id)) { return "Błąd"; }
                // Empty Status means 1; it is written quoted into STATUS_ID.
                if (Status.Equals("")) { Status = "1"; };
                pb1.dologuIU(user, g, idurzadzenia, "Magazyn:" + Magazyn);
                // Stays "0" when no route is given, and is written as the driver id.
                string kier_id = "0";
                if (!trasa.Equals("")) 
                {
                    // Takes the newest trasy_dni row (by data) for the route and group; kurs picks
                    // the column, e.g. kurs "3" reads [kier_id3].
                    string sss4 = string.Format(" select top 1 [kier_id{2}] as kier FROM [trasy_dni]  where id_trasy=isnull((Select top 1 ID_KierTr from [s_trasyzam] WHERE nazwa_trasy = '{0}'),0) and  ID_GRPROD=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{1}'),0) ",
                     zmr.ReplaceAmrykany(trasa), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(kurs));
                    sss4 = sss4 + @"order by data desc";
                    string[] zz4 = { "kier" };
                    string[] ss4 = pb1.SQL_Select(user, g, idurzadzenia, sss4, zz4);
                    try
                    {
                        // The select helper reports a failed query as "Błąd" in the first element,
                        // which is passed back here.
                        if (ss4[0].Equals("Błąd"))
                        {
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Dodaj_DOK_trasa2 - Błąd w zapytaniu odczyt kier_id");
                            return "Błąd";
                        }
                        else 
                        {
                            kier_id = ss4[0];
                            if (kier_id.Equals("")) { kier_id = "0"; }
                            // When the group-specific row gives no driver, the row with ID_GRPROD
                            // 0 for the same route is tried; an empty answer again becomes "0".
                            if (kier_id.Equals("0"))
                            {
                                string sss7 = string.Format(" select top 1 [kier_id{2}] as kier FROM [trasy_dni]  where id_trasy=isnull((Select top 1 ID_KierTr from [s_trasyzam] WHERE nazwa_trasy = '{0}'),0) and  ID_GRPROD=0 order by data desc",
                                 zmr.ReplaceAmrykany(trasa), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(kurs));
                                string[] zz7 = { "kier" };
                                string[] ss7 = pb1.SQL_Select(user, g, idurzadzenia, sss7, zz7);
                                try
                                {
                                    if (ss7[0].Equals("Błąd"))
                                    {
                                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Dodaj_DOK_trasa2 - Błąd w zapytaniu odczyt kier_id");
                                        return "Błąd";
                                    }
                                    else
                                    {
                                        kier_id = ss7[0];
                                        if (kier_id.Equals("")) { kier_id = "0"; }
                                    }
                                }
                                catch (Exception ex6)
                                {
                                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Dodaj_DOK_trasa2 - Błąd w zapytaniu odczyt kier_id:" + ex6.ToString());
                                    return "Błąd";
                                }
                            }
                        }
                    }
                    catch (Exception ex4)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Dodaj_DOK_trasa2 - Błąd w zapytaniu odczyt kier_id:" + ex4.ToString());
                        return "Błąd";
                    }
                }

                // Looks for an existing document created today (by the database date) with the
                // same route, warehouse, store (Sklep), group and kurs; the newest match wins.
                // Placeholders {1}, {2}, {4}, {5}, {8} and {11} are passed but not used in this
                // text.
                string sss3 = @"SELECT top 1 DDOUT_ID FROM {3} 
                            where id_trasy=isnull((select top 1 ID_KierTr from [S_trasyzam] as kie where [NAZWA_TRASY]='{0}'),0) 
                            and year(ddout_data_wyst)=year(getdate()) and month(ddout_data_wyst)=month(getdate())  and day(ddout_data_wyst)=day(getdate())
                            and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                            and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{10}'),0)
                            and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{6}'),0)
                            and  zmiany_nr='{9}'
                            ";
                sss3 = string.Format(sss3,
                zmr.ReplaceAmrykany(trasa), System.DateTime.Now.Month.ToString(), System.DateTime.Now.Year.ToString()
                , zmr.ReplaceAmrykany(Tablica), ""
                , zmr.ReplaceAmrykany(Status), zmr.ReplaceAmrykany(GrupaProd),
                zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user),
                        zmr.ReplaceAmrykany(kurs),
                        zmr.ReplaceAmrykany(Sklep),
                        zmr.ReplaceAmrykany(mwp_id)
                );
                // mwp_id narrows the search only when given; the format call reuses the full
                // argument list but reads only {11}.
                if (!mwp_id.Equals(""))
                {
                    sss3 = sss3 +string.Format( @" and mwp_id={11} "
                    ,zmr.ReplaceAmrykany(trasa), System.DateTime.Now.Month.ToString(), System.DateTime.Now.Year.ToString()
                    , zmr.ReplaceAmrykany(Tablica), ""
                    , zmr.ReplaceAmrykany(Status), zmr.ReplaceAmrykany(GrupaProd),
                    zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user),
                            zmr.ReplaceAmrykany(kurs),
                            zmr.ReplaceAmrykany(Sklep),
                            zmr.ReplaceAmrykany(mwp_id)
                    );
                }
                // With a contractor name, only its documents match; the same name also sets
                // konh_id in the insert below.
                if (!konh_naz_skrot.Equals(""))
                {
                    sss3 = sss3 + string.Format(@"and konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)",
                        zmr.ReplaceAmrykany(konh_naz_skrot));
                }
                
                sss3 = sss3 + "order by DDOUT_ID desc";
                string[] zz3 = { "DDOUT_ID" };
                string[] s3 = pb1.SQL_Select(user, g, idurzadzenia, sss3, zz3);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, s3[0]);
                    // A positive id means the document already exists and is returned, so
                    // repeating a call with the same values on the same day gives the same
                    // document. A missing row or a parse exception falls through to the insert.
                    if(zmr.varlong( s3[0]) >0)
                    {
                        return s3[0];
                    }
                }
                catch
                {

                }
                string ssss = "";
                // Placed at {12}, which the VALUES list below uses for both konh_id and Kier_ID:
                // the driver id, or the contractor-id subquery when konh_naz_skrot is given.
                string kier_id_temp = kier_id;
                if (!konh_naz_skrot.Equals(""))
                {
                    kier_id_temp = string.Format(@"isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)",
                        zmr.ReplaceAmrykany(konh_naz_skrot));
                }
                // The column list is built in pieces so that mwp_id can be added to the columns
                // and the values at matching positions; only {3}, the table name, is used in this
                // text.
                ssss = string.Format(@"
                                    Insert into [{3}](konh_id,DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,id_trasy,Kier_ID,STATUS_ID,MAGAZYN_ID,ID_GRPROD,DDOUT_NUMER,num_ndok,FAKOUT_WYST,zmiany_nr,id_sklepu,smz_id,RodzDok
                                    ",
                    zmr.ReplaceAmrykany(trasa), System.DateTime.Now.Month.ToString(), System.DateTime.Now.Year.ToString()
                    , zmr.ReplaceAmrykany(Tablica)
                    , ""
                    , zmr.ReplaceAmrykany(Status)
                    , zmr.ReplaceAmrykany(GrupaProd)
                    , zmr.ReplaceAmrykany(Magazyn)
                    , zmr.ReplaceAmrykany(user)
                    , zmr.ReplaceAmrykany(kurs)
                    , zmr.ReplaceAmrykany(Sklep)
                    , zmr.ReplaceAmrykany(mwp_id)
                    , kier_id_temp
                    );
                if (!mwp_id.Equals(""))
                {
                    ssss = ssss + string.Format(@",mwp_id", zmr.ReplaceAmrykany(mwp_id)
                    );
                }
                // Unlike Dodaj_DOK, mwp_id is passed to the numbering so the number expressions
                // can depend on it.
                string pole_zmiany_nr = zmi.Get_Sql_numndok(user, g, idurzadzenia, Tablica, konh_naz_skrot, Magazyn, GrupaProd, Sklep, mwp_id, "0", zmi.typnum(), "","");
                string num_numer = zmi.Get_Sql_numerstr(user, g, idurzadzenia, Tablica, konh_naz_skrot, Magazyn, GrupaProd, Sklep, mwp_id, "0", zmi.typnum(), "","");
                string rodzdok = zmi.Get_Sql_rodzdok(Tablica);
                ssss = ssss + string.Format(")");
                // Values map in column order: {12} twice, the route id, status, warehouse id,
                // group id, {4} number, {13} num_ndok, the user as FAKOUT_WYST, kurs as zmiany_nr,
                // the store id, smz_id from S_RODZAJ_MWP by mwp_id (0 when missing) and {14}
                // RodzDok.
                ssss = ssss + string.Format(@"
                                    Values(
                                    {12}
                                    ,getdate()
                                    ,getdate()
                                    ,isnull((select top 1 ID_KierTr from [S_trasyzam] as kie where [NAZWA_TRASY]='{0}'),0) 
                                    ,{12}
                                    ,'{5}'
                                    ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                    ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{6}'),0)
                                    ,{4}
                                    ,{13}
                                    ,'{8}'
                                    ,'{9}'
                                    ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{10}'),0) 
                                    ,isnull((Select top 1 sm_id from [S_RODZAJ_MWP] WHERE S_RODZAJ_MWP.ID_MWP='{11}'),0) 
,{14}
                                    ",
                    zmr.ReplaceAmrykany(trasa), System.DateTime.Now.Month.ToString(), System.DateTime.Now.Year.ToString()
                    , zmr.ReplaceAmrykany(Tablica)
                    , num_numer
                    , zmr.ReplaceAmrykany(Status)
                    , zmr.ReplaceAmrykany(GrupaProd)
                    , zmr.ReplaceAmrykany(Magazyn)
                    , zmr.ReplaceAmrykany(user)
                    , zmr.ReplaceAmrykany(kurs)
                    , zmr.ReplaceAmrykany(Sklep)
                    , zmr.ReplaceAmrykany(mwp_id)
                    , kier_id_temp
                    , pole_zmiany_nr
                    , rodzdok
                    );
                // Matches the ",mwp_id" column added earlier; both lists grow together or not at
                // all.
                if (!mwp_id.Equals(""))
                {
                    ssss = ssss + string.Format(@",{0}", zmr.ReplaceAmrykany(mwp_id)
                    );
                }

                ssss = ssss + string.Format(")");
                string odp = pb1.WykonajIIN_pusta(user, g, idurzadzenia, ssss);
                if (odp.Equals("wykonano"))
                {
                    // The new id is read back as the highest DDOUT_ID in this table whose
                    // FAKOUT_WYST equals this user.
                    string ss1 = string.Format("SELECT top 1 DDOUT_ID FROM {0} where FAKOUT_WYST='{1}' order by DDOUT_ID desc", Tablica, zmr.ReplaceAmrykany(user));
                    string[] zz1 = { "DDOUT_ID" };
                    string[] s1 = pb1.SQL_Select(user, g, idurzadzenia, ss1, zz1);
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, s1[0]);
                        return s1[0];
                    }
                    catch (Exception ex1)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029j):" + ex1.ToString());
                        return "Błąd";
                    }
                }
                return odp;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_DOK:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Returns the fixed kurs list "1#2#3#" after the token check; the trailing '#' gives a
        /// fourth, empty entry when split with StringSplitOptions.None.
        /// </summary>
        [WebMethod]
        public string Magazyn_Wypisz_Kursy(string user, string g, string idurzadzenia)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Magazyn_Wypisz_Kursy")) { return "Błąd"; }
                string sss3 = "1#2#3#";

                return sss3;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądMagazyn_Wypisz_Kursy:" + ex.ToString());
                return "Błąd";
            }
        }
        [WebMethod]
        public string SYS_CzyLogowanieOk(string user, string g, string idurzadzenia, string stanowisko, string Password)
        {
            // Forwards to the same zms call as SYS_CzyLogowanieOkaxMag, with idurzadzenia left
            // out.
            return zms.SYS_CzyLogowanieOk_prv(user, g, stanowisko, Password, "ActEMpMw");
        }
        [WebMethod]
        public string SYS_Wyloguj(string user, string g, string idurzadzenia)
        {
            try
            {
                // An empty result is replaced by "!pusta!" so the caller always receives a
                // non-empty answer; exceptions are logged and returned as "Błąd".
                string odp = zms.SYS_Wyloguj_prv(user, g, idurzadzenia, "ActEMpMw");
                if (odp.Equals("")) { odp = "!pusta!"; }
                return odp;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eSYS_Wyloguj" + ex.ToString());
                return "Błąd";
            }
        }
        [WebMethod]
        public string SYS_ListaUserow(string user, string g, string idurzadzenia, string stanowisko, string Lokalizacja, string token)
        {
            // Forwards to zms with the fixed string "ActEMpMw" as the last argument; the token
            // parameter is not passed on.
            return zms.SYS_ListaUserow(user, g, idurzadzenia, stanowisko, Lokalizacja, "ActEMpMw");
        }
    }
}
