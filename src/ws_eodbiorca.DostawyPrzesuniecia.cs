/*
 * Works on documents in the dok_dd table and its dok_dd_zawart lines. It checks for unconfirmed
 * documents and for flagged products whose order lines sum to zero, lists documents and
 * per-product quantities, creates a header, and adds or overwrites its lines. Each web method
 * first requires a non-empty dokdok and a passing pb1.IsTokenOkIU, then builds SQL text for pb1
 * helpers that return strings. Writing goes in order: mk_Dodaj_MM returns today's existing or new
 * header id, and mk_Dodaj_MM_pozycje or mk_Dodaj_MM_pozycje_pid then route through
 * wew_mk_Dodaj_MM_pozycje_pid, which changes a line and calls the zmm routines. Headers store the
 * na_sklep_skrot contractor in konh_id and the sklep_skrot contractor in id_sklepu.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using System.Web.Configuration;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Security;
using System.Web.Script.Services;

namespace welrotix
{
    /// <summary>
    /// Web service do sklepu (inne podłączenie do bazy)
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public partial class ws_eodbiorca : System.Web.Services.WebService
    {
        /// <summary>
        /// This is the base table name. Headers are read from dokdok and lines from dokdok +
        /// "_zawart". The "Brak init" guards refuse to run while it is empty.
        /// </summary>
        private string dokdok = "dok_dd";
        private string dokzwr= "dok_dz";
        /// <summary>
        /// Every query, token check and log call in this class goes through this single instance.
        /// </summary>
        private Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "eodbiorca");
        private Proste zmr = new Proste();
        private Wspolne zmw = new Wspolne();
        /// <summary>
        /// Supplies document numbering to mk_Dodaj_MM and the CzyProdukujemyStrSW condition to
        /// mk_czy_sa_musibycwprowadzone.
        /// </summary>
        private getID zmi = new getID();
        private ws_sys_procs zms = new ws_sys_procs();
        /// <summary>
        /// Its setmagazynDOK_, setmagazynDOKwyc_, setmagazynDOK_ilosc_ and Licznag_ calls follow
        /// each line change, and their "wykonano" results decide whether a line change reports
        /// success.
        /// </summary>
        private ws_emag_procs zmm = new ws_emag_procs();

        /// <summary>
        /// Returns the ddout_numer values of dok_dd documents for sklep_skrot on one day that have
        /// no data_potwierdzenia_przez_sklep yet, ordered by number.
        /// </summary>
        [WebMethod]
        public string mk_czy_sa_dokumenty_do_potwierdzenia(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dzienYYYYMMDD)
        {
            // This check runs before the try, so it answers "Brak init" without checking the
            // token.
            if (dokdok.Equals("")) { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_czy_sa_dokumenty_do_potwierdzenia")) { return "Błąd"; }
                string SQL_select = "";
                //data jest ustawiana przez serwis
                DateTime datasprzedawana;
                // An empty day means today; any other value goes through zmr.ToDateTimeMMDDYYYY
                // with '/', ':' and ',' as the separator characters.
                if (dzienYYYYMMDD.Equals(""))
                {
                    datasprzedawana = DateTime.Today.Date;
                }
                else
                {
                    datasprzedawana = zmr.ToDateTimeMMDDYYYY(dzienYYYYMMDD, '/', ':', ',');
                }
                // The group filter is built for dz.ID_GRPROD to match this query's alias, and it
                // is appended after the date condition.
                string SYS_obszar_uprawnien = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                // If no contractor has this short name, isnull turns the lookup into 0, so only
                // documents with konh_id 0 could match. zmr.Dat receives the same day for both
                // date arguments on ddout_data_wyst.
                SQL_select = string.Format(@"SELECT 
                    dz.ddout_numer
                    from " + dokdok + @" as dz where 
                        data_potwierdzenia_przez_sklep is null
                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                        " + "and " + zmr.Dat(user, g, idurzadzenia, datasprzedawana.Date, @"Dz.ddout_data_wyst", datasprzedawana.Date) + @"
                    ", zmr.ReplaceAmrykany(sklep_skrot)
                                             );
                SQL_select = SQL_select + SYS_obszar_uprawnien;
                SQL_select = SQL_select + string.Format(@"
                        order by dz.ddout_numer");

                string[] nazwy ={ "ddout_numer" };

                // The result text comes from pb1.SQL_SelectStr_pusta with the same "#" and "!@$!"
                // arguments used by every list in this class.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, SQL_select, nazwy, "#", "!@$!");
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_czy_sa_dokumenty_do_potwierdzenia:" + ex.ToString());
                // Unlike most methods here, this one returns the full exception text after
                // "Błąd:".
                return "Błąd:" + ex.ToString();
            }
        }
        /// <summary>
        /// Lists prod_nazwa_id of products with prod_on and Czymusibycwprowadzone set when today's
        /// order lines for sklep_skrot sum to exactly 0 and the CzyProdukujemyStrSW expression is
        /// 0. Lines that have a dok_zam_komentarze row with a non-empty OdbiorcaStr1 do not count.
        /// </summary>
        [WebMethod]
        public string mk_czy_sa_musibycwprowadzone(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr)
        {
            if (dokdok.Equals("")) { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_czy_sa_musibycwprowadzone")) { return "Błąd"; }
                string SQL_select = "";
                //data jest ustawiana przez serwis
                DateTime datasprzedawana = DateTime.Today.Date;

                // Built on p.ID_GRPROD, so the fragment works inside the order subquery as {4}
                // (where p is the outer product row) and also in the outer WHERE.
                string SYS_obszar_uprawnien = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                // A SUM over no lines is NULL, and NULL = 0 is not true, so a product is listed
                // only if at least one counted line exists and the lines total 0. A comment row
                // matches on zam_id, prod_id, id_poz and wyjazd together.
                SQL_select = string.Format(@"SELECT 
                    p.prod_nazwa_id
                    from produkty as p where 1=1
                        and prod_on <> 0 and Czymusibycwprowadzone <> 0
                        and (select sum(dzz.ilosc1) from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                    and {1}
                                    {4}
									and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                        ) =0
                     and {11}=0"
                                             , zmr.ReplaceAmrykany(sklep_skrot)
                                             , zmr.Dat(user, g, idurzadzenia, datasprzedawana.Date, @"Dz.DATA", datasprzedawana.Date)
                                             , "", ""
                                             , SYS_obszar_uprawnien
                                             , "", "", "", "", "", ""
                                             , zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, datasprzedawana.Date, @"p")
                    );
                // The fragment was built for p.ID_GRPROD; the Replace maps any dz. prefix to p.
                // before the filter is applied again at the outer level.
                SQL_select = SQL_select + SYS_obszar_uprawnien.Replace("dz.", "p.");
                SQL_select = SQL_select + string.Format(@"
                        order by p.prod_numer_id");

                string[] nazwy ={ "prod_nazwa_id" };

                // An exception here is logged, and the caller gets a bare "Błąd".
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, SQL_select, nazwy, "#", "!@$!");
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_czy_sa_musibycwprowadzone:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Lists dok_dd documents whose konh_id contractor has the short name sklep_skrot, dated
        /// today plus dni days and in status 0 or 4. It returns id, number, id_sklepu contractor
        /// name, zmiany_nr as kurs, and a 0/1 status.
        /// </summary>
        [WebMethod]
        public string mk_dost_Lista(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb)
        {
            if (dokdok.Equals("")) { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_dost_Lista")) { return "Błąd"; }
                string SQL_select = "";
                //data jest ustawiana przez serwis
                int dni2 = 0;
                // dni is a day offset from today: "-1" selects yesterday's documents and "2" the
                // day after tomorrow.
                dni2 = zmr.varlong(dni);

                string SYS_obszar_uprawnien = zms.SYS_WAR_grpr(user, g, idurzadzenia, "d.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                // sklep falls back to 'Centrala' when id_sklepu matches no contractor. The
                // reported status_id is 0 for confirmed documents or a stored status of 0, and 1
                // otherwise; an unconfirmed status-4 document reports 1. A header still holding
                // STATUS_ID 1 from mk_Dodaj_MM fails the status filter.
                SQL_select = string.Format(@"SELECT 
                        d.ddout_id 
                        ,d.ddout_numer
                        ,isnull((select top 1 k.konh_naz_skrot from kontrahenci as k where k.konh_id=d.id_sklepu),'Centrala') as sklep
                        ,d.zmiany_nr as kurs
                        ,(case when not d.data_potwierdzenia_przez_sklep is null or d.status_id=0 then 0 else 1 end) as status_id
                        from " + dokdok + @" as d where 1=1
                            and (select top 1 k.konh_naz_skrot from kontrahenci as k where k.konh_id=d.konh_id)='{0}'
                            and {1}
                            and (d.status_id=0 or d.status_id=4)
                            {2}
                        "
                       , zmr.ReplaceAmrykany(sklep_skrot)
                       , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dni2), "d.ddout_data_wyst", System.DateTime.Today.AddDays(dni2))
                       , SYS_obszar_uprawnien
                    );
                // Any tryb other than "całość" (compared in lower case) restricts the list to
                // unconfirmed documents.
                if (!tryb.ToLower().Equals("całość"))
                {
                    SQL_select = SQL_select + string.Format(@"
                            and d.data_potwierdzenia_przez_sklep is null");
                }

                SQL_select = SQL_select + string.Format(@"
                        order by d.ddout_id");

                // These are the five column names passed to SQL_SelectStr_pusta, matching the
                // aliases in the SELECT.
                string[] nazwy ={ "ddout_id", "ddout_numer", "sklep", "kurs", "status_id" };

                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, SQL_select, nazwy, "#", "!@$!");
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_dost_Lista:" + ex.ToString());
                // Like the first method, this returns the exception text to the caller.
                return "Błąd:mk_dost_Lista:" + ex.ToString();
            }
        }
        /// <summary>
        /// For every product with prod_on and ACT_mobile_sklep set, returns its dok_dd quantity.
        /// With an empty ddout_id the quantity is summed over the day's documents for the store
        /// pair; otherwise it comes from that single document. A product without lines reports 0.
        /// </summary>
        [WebMethod]
        public string mk_MM_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb, string ddout_id, string na_sklep_skrot)
        {
            if (dokdok.Equals("")) { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje")) { return "Błąd"; }
                string SQL_select = "";
                //data jest ustawiana przez serwis
                int dni2 = 0;
                // This is the same day offset as in mk_dost_Lista, applied only in the branch
                // without ddout_id.
                dni2 = zmr.varlong(dni);
                // Numbered log markers 1 to 5 show how far the method got before a failure.
                pb1.dologuIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje:1");
                // Built on p.ID_GRPROD, so the fragment can sit inside the quantity subquery as
                // {4}, where p is the outer product row.
                string SYS_obszar_uprawnien = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                if (ddout_id.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje:2");
                    // {5} (na_sklep_skrot) is matched to konh_id and {0} (sklep_skrot) to
                    // id_sklepu, the same pairing mk_Dodaj_MM writes into a new header. Unknown
                    // names become 0 through isnull.
                    SQL_select = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select sum(dzz.zddout_ilosc) from " + dokdok + @"_zawart as dzz inner join " + dokdok + @" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{5}'),0)
                                        and dz.id_sklepu=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) as ilosc
                        from produkty as p where 1=1
                            and prod_on <> 0 and ACT_mobile_sklep <> 0"
                       , zmr.ReplaceAmrykany(sklep_skrot)
                       , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dni2), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(dni2))
                       , ""
                       , ""
                       , SYS_obszar_uprawnien
                        , zmr.ReplaceAmrykany(na_sklep_skrot)
                    );

                    // Outside "całość" mode the same sum is repeated as a filter, so only products
                    // with a non-zero quantity remain.
                    if (!tryb.ToLower().Equals("całość"))
                    {
                        SQL_select = SQL_select + string.Format(@"
                        and ((
                        isnull((select sum(dzz.zddout_ilosc) from " + dokdok + @"_zawart as dzz inner join " + dokdok + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{5}'),0)
                                        and dz.id_sklepu=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) <>0
                        ))"
                       , zmr.ReplaceAmrykany(sklep_skrot)
                       , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dni2), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(dni2))
                       , ""
                       , ""
                       , SYS_obszar_uprawnien
                       , zmr.ReplaceAmrykany(na_sklep_skrot)
                    );
                    }
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje:3");
                    long ddoutLiczba;
                    // The id must parse as a whole number before it is written into the query;
                    // otherwise it is logged and "Błąd" is returned.
                    if (!long.TryParse(ddout_id, out ddoutLiczba)) { pb1.dologuIU(user, g, idurzadzenia, "Błędny ddout_id:" + ddout_id); return "Błąd"; }
                    string SYS_obszar_uprawnien_magazyn = "";
                    // In this branch, quantities come only from document {2}, whatever the date or
                    // store names.
                    SQL_select = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select sum(dzz.zddout_ilosc) from " + dokdok + @"_zawart as dzz inner join " + dokdok + @" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.ddout_id={2}
                         ),0) as ilosc
                        from produkty as p where 1=1
                            and prod_on <> 0 and ACT_mobile_sklep <> 0"
                       , zmr.ReplaceAmrykany(sklep_skrot)
                       , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dni2), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(dni2))
                       , zmr.ReplaceAmrykany(ddout_id)
                       , SYS_obszar_uprawnien_magazyn
                       , SYS_obszar_uprawnien
                    );
                    // Outside "całość" mode this keeps only products that have a non-zero quantity
                    // on that one document.
                    if (!tryb.ToLower().Equals("całość"))
                    {
                        SQL_select = SQL_select + string.Format(@"
                        and isnull((select sum(dzz.zddout_ilosc) from " + dokdok + @"_zawart as dzz inner join " + dokdok + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id and dz.ddout_id={2} 
                                   ),0) <>0
                            "
                       , zmr.ReplaceAmrykany(sklep_skrot)
                       , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dni2), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(dni2))
                       , zmr.ReplaceAmrykany(ddout_id)
                       , SYS_obszar_uprawnien_magazyn
                       , SYS_obszar_uprawnien
                    );
                    }
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje:4");
                // The group filter is appended to the outer WHERE in both branches, so even with a
                // given ddout_id only products of the permitted groups appear.
                SQL_select = SQL_select + SYS_obszar_uprawnien.Replace("dz.", "p.");
                SQL_select = SQL_select + string.Format(@"
                        order by p.prod_numer_id");
                pb1.dologuIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje:5");
                // These names are passed to SQL_SelectStr_pusta in this order, which places ilosc
                // before prod_nazwa_id.
                string[] nazwy2 ={ "prod_id", "prod_naz_skrot", "ilosc", "prod_nazwa_id" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, SQL_select, nazwy2, "#", "!@$!");
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_MM_Lista_pozycje:" + ex.ToString());
                return "Błąd:mk_MM_Lista_pozycje:" + ex.ToString();
            }
        }
        /// <summary>
        /// Adds a quantity for a product given by its short name. It resolves prod_id and hands
        /// over to mk_Dodaj_MM_pozycje_pid; the Tablica argument is replaced by dokdok.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_MM_pozycje(string user, string g, string idurzadzenia, string Tablica, string MMId, string prod_skrot, string Ilosc)
        {
            // A decimal comma becomes a dot ("2,5" becomes "2.5"), because the quantity is later
            // parsed with the invariant culture.
            Ilosc = Ilosc.Replace(",", ".");
            if (dokdok.Equals("")) { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }
            Tablica = dokdok;
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_MM_pozycje_prod_skrot:prod_skrot:" + prod_skrot);
            string pid = "0";
            // Only products with a non-empty prod_kod match. With several matches, top 1 without
            // ORDER BY picks one of them.
            string SQL2 = @"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_naz_skrot='" + zmr.ReplaceAmrykany(prod_skrot) + "'";
            string[] nazwy2 ={ "prod_id" };
            string[] dane = pb1.SQL_Select(user, g, idurzadzenia, SQL2, nazwy2);
            // If dane[0] cannot be read, the catch sets pid to "0", which is treated as product
            // not found.
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + dane[0]);
                pid = dane[0];
            }
            catch
            {
                pid = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu pid");
            }
            // Both "0" and "" mean no product, and this is reported by name rather than as "Błąd".
            if (pid.Equals("0") || pid.Equals(""))
            {
                return "Brak ASORTYMENTU :" + prod_skrot;
            }
            string Wynik_ = mk_Dodaj_MM_pozycje_pid(user, g, idurzadzenia, Tablica, MMId, pid, Ilosc);
            // An empty result becomes "!pusta!", so an empty string is never returned.
            if (Wynik_.Equals("")) { Wynik_ = "!pusta!"; }
            return Wynik_;
        }
        /// <summary>
        /// This is the web entry for adding a line by prod_id. It also replaces Tablica with dokdok
        /// and leaves every check to wew_mk_Dodaj_MM_pozycje_pid.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_MM_pozycje_pid(string user, string g, string idurzadzenia, string Tablica, string MMId, string pid, string Ilosc)
        {
            Ilosc = Ilosc.Replace(",", ".");
            string Tablica_ = dokdok;
            string Wynik_ = wew_mk_Dodaj_MM_pozycje_pid(user, g, idurzadzenia, Tablica_, MMId, pid, Ilosc);
            if (Wynik_.Equals("")) { Wynik_ = "!pusta!"; }
            return Wynik_;
        }
        /// <summary>
        /// Not published as a web operation. It reads the header's konh_id, looks for an existing
        /// line of the same product, and then either inserts a new line with copied prices or
        /// overwrites that line's quantity. The zmm calls around each change must return
        /// "wykonano". A successful write runs zmm.Licznag_ and returns "mk_Dodaj_MM_pozycje:" plus
        /// MMId.
        /// </summary>
        public string wew_mk_Dodaj_MM_pozycje_pid(string user, string g, string idurzadzenia, string Tablica, string MMId, string pid, string Ilosc)
        {
            Ilosc = Ilosc.Replace(",", ".");
            if (dokdok.Equals("")) { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }
            // The token is checked under the name "wew_mk_Dodaj_dost_pozycje_pid", which also
            // prefixes the log lines below.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "wew_mk_Dodaj_dost_pozycje_pid")) { return "Błąd"; }

            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_dost_pozycje_pid(MMID):" + MMId);
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_dost_pozycje_pid(pid):" + pid);
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_dost_pozycje_pid(ILOSC):" + Ilosc);
                if (pid.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak pid:" + pid); return "Błąd";
                }
                long mmLiczba, pidLiczba;
                decimal iloscLiczba;
                // MMId and pid must parse as long and Ilosc as an invariant-culture decimal. "2.5"
                // passes, while "abc" or "1.2.3" returns "Błąd" before any document query runs.
                if (!long.TryParse(MMId, out mmLiczba) || !long.TryParse(pid, out pidLiczba)
                    || !decimal.TryParse(Ilosc, NumberStyles.Number, CultureInfo.InvariantCulture, out iloscLiczba))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Błędne dane pozycji"); return "Błąd";
                }
                int konh_id = 0;
                // The header's konh_id is used only to find earlier prices for the same
                // contractor; if it cannot be read, 0 is used instead.
                string SQL2 = string.Format(@"SELECT top 1 konh_id FROM [{0}] where ddout_id=" + zmr.ReplaceAmrykany(MMId) + @" "
                                            , zmr.ReplaceAmrykany(Tablica));
                string[] nazwy ={ "konh_id" };
                string[] dane = pb1.SQL_Select(user, g, idurzadzenia, SQL2, nazwy);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "konh_id:" + dane[0]);
                    konh_id = zmr.varlong(dane[0]);
                }
                catch
                {
                    konh_id = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu konh_id");
                }
                int id_poz = 0;
                // Finds the highest id_poz already holding this product on the document. A value
                // means its quantity is overwritten; 0 (no row) means a new line is added.
                string SQL2a = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(MMId) + @" and Prod_id = " + zmr.ReplaceAmrykany(pid) + @" order by id_poz desc"
                                            , zmr.ReplaceAmrykany(Tablica));
                string[] nazwy2 ={ "id_poz" };
                string[] dane2 = pb1.SQL_Select(user, g, idurzadzenia, SQL2a, nazwy2);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + dane2[0]);
                    id_poz = zmr.varlong(dane2[0]);
                }
                catch
                {
                    id_poz = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu id_poz");
                }
                // A fresh GUID string is created for each call and passed to every zmm call made
                // for this change.
                string ID_PozWynik = System.Guid.NewGuid().ToString();
                string Wynik_ = "";
                if (id_poz == 0)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
                    string SQL1 = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(MMId) + @" order by id_poz desc"
                                            , zmr.ReplaceAmrykany(Tablica));
                    string[] nazwy1 ={ "id_poz" };
                    string[] dane1 = pb1.SQL_Select(user, g, idurzadzenia, SQL1, nazwy1);
                    id_poz = 0;
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + dane1[0]);
                        id_poz = zmr.varlong(dane1[0]);
                    }
                    catch
                    {
                        id_poz = 0;
                    }

                    id_poz = id_poz + 1;
                    // szd "0" is written to CENAMAG.
                    string szd = "0";
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + id_poz.ToString());
                    string newTablica = "";
                    newTablica = dokdok;
                    // Each price expression copies a column from the most recent dok_dd line
                    // (highest ddout_id, then id_poz) for the same contractor and product, or 0 if
                    // none exists. The SQL text sits inside VALUES and is evaluated by the server
                    // during the insert.
                    string Tprz_n_bez = string.Format(@"isnull((SELECT top 1 ZDDOUT_CENA_n_BEZR  FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", newTablica, konh_id, pid);
                    string Tprz_b_bez = string.Format(@"isnull((SELECT top 1 ZDDOUT_CENA_B_BEZR  FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", newTablica, konh_id, pid);
                    string Tprz_Rabat = string.Format(@"isnull((SELECT top 1 RABAT_CEN           FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", newTablica, konh_id, pid);
                    string Tprz_Vat = string.Format(@"isnull((SELECT top 1 zddout_vat          FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", newTablica, konh_id, pid);
                    string Tprz_n = string.Format(@"isnull((SELECT top 1 zddout_cena_n       FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", newTablica, konh_id, pid);
                    string Tprz_b = string.Format(@"isnull((SELECT top 1 zddout_cena_b       FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", newTablica, konh_id, pid);
                    string Tprz_n2 = string.Format(@"isnull((SELECT top 1 zddout_cena_n2      FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", newTablica, konh_id, pid);
                    string Tprz_b2 = string.Format(@"isnull((SELECT top 1 zddout_cena_b2      FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", newTablica, konh_id, pid);
                    string sqlPozycji = "";
                    // Mapping: {0} MMId to DDOUT_ID, {1} pid, {2} szd to CENAMAG, {3} and {5} the
                    // quantity to Zddout_ilosc and ilosc_na_magazyn, {6} "0" to zid_parti, {9}
                    // id_poz, and {10} to {17} the price expressions. {8} is the table name.
                    sqlPozycji = string.Format(@"Insert into [{8}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,ilosc_na_magazyn,zid_parti,id_poz
                            ,ZDDOUT_CENA_n_BEZR ,ZDDOUT_CENA_B_BEZR ,RABAT_CEN,zddout_vat,zddout_cena_n,zddout_cena_b,zddout_cena_n2,zddout_cena_b2)
                            Values({0},{1},{2},{3},{5},{6},{9}
                            ,{10},{11},{12},{13},{14},{15},{16},{17}
                            )",
                            zmr.ReplaceAmrykany(MMId), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(szd.Replace(",", ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), "0", zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), "0", zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")),
                            zmr.ReplaceAmrykany(Tablica), id_poz, Tprz_n_bez, Tprz_b_bez, Tprz_Rabat, Tprz_Vat, Tprz_n, Tprz_b, Tprz_n2, Tprz_b2
                            );
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + sqlPozycji);
                    Wynik_ = pb1.WykonajIIN(user, g, idurzadzenia, sqlPozycji);
                    // This runs after the insert, so setmagazynDOK_ receives the new id_poz. Any
                    // result other than "wykonano" makes the method return "Błąd".
                    if (!zmm.setmagazynDOK_(user, g, idurzadzenia, Tablica, MMId, id_poz.ToString(), ID_PozWynik).Equals("wykonano"))
                    {
                        return "Błąd";
                    }
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_poz:" + id_poz);
                    // This runs before the UPDATE, while the line still holds its previous
                    // quantity.
                    if (!zmm.setmagazynDOKwyc_(user, g, idurzadzenia, Tablica, MMId, id_poz.ToString(), ID_PozWynik).Equals("wykonano"))
                    {
                        return "Błąd";
                    }
                    string sq = "";
                    // The quantity is overwritten, not added: a line holding 3 that receives Ilosc
                    // 5 ends at 5, not 8.
                    sq = string.Format(@"update t set Zddout_ilosc={1},ilosc_na_magazyn={1}   from {0}_ZAWART as t where ddout_id="
                                                                 + zmr.ReplaceAmrykany(MMId) + @" and id_poz=" + id_poz
                                                                 , zmr.ReplaceAmrykany(Tablica),
                                                                 zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")));
                    Wynik_ = pb1.WykonajUPD_pusta(user, g, idurzadzenia, sq);
                    // Then reports the new quantity for the same position with the same GUID.
                    if (!zmm.setmagazynDOK_ilosc_(user, g, idurzadzenia, Tablica, MMId, id_poz.ToString(), Ilosc, ID_PozWynik).Equals("wykonano"))
                    {
                        return "Błąd";
                    }
                }
                // Licznag_ runs only when the insert or update reported "wykonano". Any other
                // result is passed back as it is, with empty mapped to "!pusta!".
                if (Wynik_.Equals("wykonano"))
                {
                    zmm.Licznag_(user, g, idurzadzenia, Tablica, MMId);
                    Wynik_ = "mk_Dodaj_MM_pozycje:" + MMId;
                }
                if (Wynik_.Equals("")) { Wynik_ = "!pusta!"; }
                return Wynik_;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_MM_pozycje:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Returns the DDOUT_ID of today's header for this warehouse, production group and store
        /// pair, creating one with numbering from zmi when none exists. Errors return "Błąd", and a
        /// failed insert returns its raw result.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_MM(string user, string g, string idurzadzenia, string Tablica, string sklep_skrot, string Magazyn, string na_sklep_skrot, string GrupaProd)
        {
            if (dokdok.Equals("")) { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }
            // Tablica is replaced with dokdok before use, so the argument has no effect.
            Tablica = dokdok;
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_MM")) { return "Błąd"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_MM:" + sklep_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_MM:na:" + na_sklep_skrot);
                pb1.dologuIU(user, g, idurzadzenia, Magazyn);
                string Opis = "";
                string OpisWew = "";
                string Nazwa_formatu_wew = "";
                // Opis "M" is written into numer_dok_wis of a new header and is used to find that
                // header again.
                Opis = "M";
                // Nazwa_formatu_wew is empty here, so the lookup matches headers whose
                // numer_dok_wis starts with "M".
                if (Nazwa_formatu_wew.Equals("") || Nazwa_formatu_wew.Equals("0"))
                { OpisWew = " and substring(numer_dok_wis,1,1) = '" + Opis + "'"; }
                else
                {
                    Opis = Opis + Nazwa_formatu_wew;
                    OpisWew = " and numer_dok_wis = '" + Opis + "'";
                }
                //jezeli istnieje juz dokument to odsyłam do niego
                string[] myData;
                string SQL2;
                // There is one header per day and combination: same warehouse name, group, konh_id
                // from na_sklep_skrot, id_sklepu from sklep_skrot, M prefix, and today's
                // ddout_data_wyst. Unknown names resolve to 0.
                SQL2 = string.Format(@"SELECT top 1 DDOUT_ID FROM {0} as d 
                        where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                        and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                        and   konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                        and   id_sklepu = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{6}'),0)
                        {5}
                        and {4}
                        "
                        , Tablica
                        , zmr.ReplaceAmrykany(Magazyn)
                        , zmr.ReplaceAmrykany(GrupaProd)
                        , zmr.ReplaceAmrykany(na_sklep_skrot)
                        , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today, "D.ddout_data_wyst", System.DateTime.Today)
                        , OpisWew
                        , zmr.ReplaceAmrykany(sklep_skrot)
                        );
                string[] nazwy3a = { "DDOUT_ID" };
                myData = pb1.SQL_Select(user, g, idurzadzenia, SQL2, nazwy3a);
                // When no header exists, reading myData[0] fails; that is logged and creation
                // continues. A non-empty id is returned at once.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + myData[0]);
                    if (!myData[0].Equals(""))
                    {
                        return myData[0];
                    }
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (mk_Dodaj_MM:1029a):" + ex.ToString());
                }
                pb1.dologuIU(user, g, idurzadzenia, "dodaje dokument");
                // Numbers come from zmi for this table, warehouse, group and sklep_skrot. MMNumer
                // goes into DDOUT_NUMER without quotes, and num_ndok goes into num_ndok.
                string num_ndok = zmi.Get_Sql_numndok(user, g, idurzadzenia, Tablica, "", Magazyn, GrupaProd, sklep_skrot, "", "0", zmi.typnum(), "", "");
                string MMNumer = zmi.Get_Sql_numerstr(user, g, idurzadzenia, Tablica, "", Magazyn, GrupaProd, sklep_skrot, "", "0", zmi.typnum(), "", "");
                string rodzdok = zmi.Get_Sql_rodzdok(Tablica);

                string Wynt = "";
                // konh_id gets na_sklep_skrot and id_sklepu gets sklep_skrot, matching the lookup
                // above. STATUS_ID is '1', FAKOUT_WYST is the user name, and both dates are the
                // server's getdate().
                Wynt = string.Format(@"
                                Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,id_sklepu,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST,numer_dok_wis,RodzDok,id_grprod) 
                                Values(
                                getdate()
                                ,getdate()
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{10}'),0)
                                ,'{5}'
                                ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                ,{4}
                                ,{11}
                                ,'{8}'
                                ,'{9}'
                                ,{12}
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{13}'), 0)
                                )"
                    , zmr.ReplaceAmrykany(na_sklep_skrot)
                    , DateTime.Now.Month.ToString()
                    , DateTime.Now.Year.ToString()
                    , zmr.ReplaceAmrykany(Tablica)
                    , MMNumer, "1", "", zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user), Opis,
                    zmr.ReplaceAmrykany(sklep_skrot),
                    num_ndok,
                    rodzdok,
                    zmr.ReplaceAmrykany(GrupaProd)
                    );
                string Wynik_ = pb1.WykonajIIN_pusta(user, g, idurzadzenia, Wynt);
                if (Wynik_.Equals("wykonano"))
                {
                    //pobranie tego co sie wygenerowało
                    string SQL = string.Format(@"SELECT top 1 DDOUT_ID FROM {0} where FAKOUT_WYST='{1}' order by DDOUT_ID desc", Tablica, zmr.ReplaceAmrykany(user));
                    // The new id is taken as the highest DDOUT_ID whose FAKOUT_WYST equals this
                    // user, the value the insert above has just written.
                    string[] nazwy = { "DDOUT_ID" };
                    string[] dane = pb1.SQL_Select(user, g, idurzadzenia, SQL, nazwy);
                    try
                    {
                        string ID_MM = dane[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_MM:" + ID_MM);
                        // An empty id is returned as "!pusta!".
                        if (ID_MM.Equals("")) { ID_MM = "!pusta!"; }
                        return ID_MM;
                    }
                    catch (Exception ex)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (mk_Dodaj_MM:1029a):" + ex.ToString());
                        return "Błąd";
                    }
                }
                else
                {
                    if (Wynik_.Equals("")) { Wynik_ = "!pusta!"; }
                    return Wynik_;
                }
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_MM:" + ex.ToString());
                // Exceptions from the lookup, numbering or insert are logged, and the caller gets
                // "Błąd".
                return "Błąd";
            }
        }
    }
}
