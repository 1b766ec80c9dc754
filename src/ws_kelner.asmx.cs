/*
 * Runs an ASMX web service for waiter and preparation-station terminals. It lists open orders and
 * their lines, adds and edits lines, marks lines as prepared or handed out, queues kitchen prints,
 * shows recipe steps and closes an order into a sales document. Most web methods first check user,
 * g and the device id through pb1.IsTokenOkIU, then build SQL text, run it through pb1 and return
 * a delimited string or a Polish status text. Open orders live in DOK_PAR_POS and
 * DOK_PAR_POS_ZAWART. kelner_zakoncz_pos copies them into a DOK_PAR header with DOK_PAR_ZAWART
 * lines and then deletes the open order. Private helpers resolve the till, the shop, the gross
 * price and the header id.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using System.Web.Script.Serialization;
using System.Web.UI;
using welrotix;

namespace welrotix
{
    /// <summary>
    /// Every web method returns a plain string, and callers detect failure by the "Błąd" text
    /// inside it. The fields below are created together with each service instance, which ASMX
    /// builds per request, so nothing in them carries over between calls.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class ws_kelner : System.Web.Services.WebService
    {
        /// <summary>
        /// Database gateway for every query, update, insert, delete, token check and log call in
        /// this class. Its NIP value is also read to override the warehouse code.
        /// </summary>
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication","ekelner");
        /// <summary>
        /// Supplies ReplaceAmrykany, which wraps most caller-supplied values before they enter SQL
        /// text. It also provides the Dat2 date-window conditions and varlong.
        /// </summary>
        Proste zmr = new Proste( );
        /// <summary>
        /// Provides the document numbering used by DODAJ_DOK_PAR2 and the recipe id used by
        /// Kelner_KPK_krok.
        /// </summary>
        getID zmi = new getID( );
        /// <summary>
        /// The SYS_ methods and the waiter user list are delegated to this object.
        /// </summary>
        ws_sys_procs zms = new ws_sys_procs( );
        /// <summary>
        /// When true, DODAJ_DOK_PAR2, ID_KASY_Z_S_WAGI and ID_SKLEPU replace the caller's device id
        /// with "30" before any lookup.
        /// </summary>
        bool pati2 = false;
        /// <summary>
        /// When true, ID_KASY_Z_S_WAGI alone replaces the device id with "11". It starts false,
        /// like pati2.
        /// </summary>
        bool mich2 = false;

        [WebMethod]
        public string SYS_rodzaj_z_ID_urzadzenia(string user, string g, string idurzadzenia)
        {
            // Pass-through with no token check in this class.
            return zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia); 
        }

        [WebMethod]
        public string eKelner_ListaUserow(string user, string g, string idurzadzenia, string stanowisko, string Lokalizacja)
        {
            // The list is requested under the "ActKelner" permission name. The three station names
            // are then appended, so they appear even when no user entry contains them.
            string retstr = zms.SYS_ListaUserow(user, g, idurzadzenia, stanowisko, Lokalizacja, "ActKelner");
            // Contains is a substring test, so any entry that includes the word suppresses the
            // append. Example: "ANNA#BAR" becomes "ANNA#BAR#KUCHNIA#POZOSTAŁE".
            if (!retstr.Contains("KUCHNIA")) { retstr = retstr + "#KUCHNIA"; }
            if (!retstr.Contains("BAR")) { retstr = retstr + "#BAR"; }
            if (!retstr.Contains("POZOSTAŁE")) { retstr = retstr + "#POZOSTAŁE"; }
            return retstr;
        }

        [WebMethod]
        public string SYS_pl(string user, string g, string idurzadzenia, string h)
        {
            // Unless h equals the fixed key, the reply is an empty string rather than an error
            // text, and pb1.pobierzlog is not called.
            if (!(h.Equals("<SYS_PL_KEY>"))) { return ""; }
            return pb1.pobierzlog(user, g, idurzadzenia);
        }

        [WebMethod]
        public string eKelner_Wypisz_rodzaje_dokumentow(string user, string g, string idurzadzenia, string mag)
        {
            try
            {
                // A token failure yields the bare text "Błąd".
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "eKelner_Wypisz_rodzaje_dokumentow")) { return "Błąd"; }
                string retstr = "";
                string[] k0 = { "NAZWA" };
                string u0 = "Select [nazwa] from s_miejsca_przygotowania WHERE Active<>0 order by nazwa";
                // The reply does not include this first run of the preparation-place query. The
                // list comes from the helper on the next line, which repeats the same query.
                pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, u0, k0);
                // Example: helper output X gives "LISTA ZAMÓWIEŃ#X#POZOSTAŁE", so the order-list
                // entry is first and POZOSTAŁE is last. If the helper fails, its "Błąd" ends up
                // inside this reply instead of aborting it.
                retstr = "LISTA ZAMÓWIEŃ#"+eKelner_Wypisz_rodzaje_dokumentow_go(user, g, idurzadzenia,mag)+"#POZOSTAŁE";
                pb1.dologuIU(user, g, idurzadzenia, "eKelner_Wypisz_rodzaje_dokumentow:" + retstr);
                return retstr;
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eKelner_Wypisz_rodzaje_dokumentow:" + wyjatek.ToString( ));
                return "Błąd";
            }
        }

        string eKelner_Wypisz_rodzaje_dokumentow_go(string user, string g, string idurzadzenia, string mag)
        {
            try
            {
                // Checks the token again under the helper's own name. On failure, "Błąd" goes back
                // to the caller, which embeds it in its reply.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "eKelner_Wypisz_rodzaje_dokumentow_go")) { return "Błąd"; }
                string[] k0 = { "NAZWA" };
                string u0 = "Select [nazwa] from s_miejsca_przygotowania WHERE Active<>0 order by nazwa";
                // Only active places (Active<>0) are returned, ordered by name.
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, u0, k0);
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eKelner_Wypisz_rodzaje_dokumentow_go:" + wyjatek.ToString( ));
                return "Błąd";
            }
        }

        [WebMethod]
        public string eKelner_SYS_CzyLogowanieOk(string user, string g, string idurzadzenia, string stanowisko, string Password)
        {
            // The device id is accepted but not forwarded. The login check receives user, g, the
            // station, the password and the "ActKelner" permission name.
            return zms.SYS_CzyLogowanieOk_prv(user, g, stanowisko, Password, "ActKelner");
        }


        /// <summary>
        /// Builds a parenthesised subquery without running it. The subquery yields up to 100
        /// CENNIKI ids with price-list name cennik whose lcen_data/lcen_dataDO window, per
        /// zmr.Dat2, covers Dzień, latest start first. GetCenaB places it after "id_cennika in". An
        /// exception returns "Błąd" instead of a subquery.
        /// </summary>
        string T_CENNIKI_IDC_IN(string user, string g, string idurzadzenia,DateTime Dzień,string cennik)
        {
            try
            {
                string WARuneknacountt = "";
                WARuneknacountt = "(select top 100 p1r.ID_CENNIKA from CENNIKI as p1r  with (nolock) where p1r.LCEN_NAZWA_ID='" + cennik + "' and " + zmr.Dat2(user, g, idurzadzenia, Dzień, "p1r.lcen_data", "p1r.lcen_dataDO") + " order by p1r.lcen_data desc,p1r.lcen_dataDO ASC)";
                pb1.dologuIU(user, g, idurzadzenia, "T_CENNIKI_IDC:" + WARuneknacountt);
                return WARuneknacountt;
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:T_CENNIKI_IDC:" + wyjatek.ToString( ));
                return "Błąd";
            }
        }

        [WebMethod]
        public string POS_podajstan_dokelnera_lista(string user, string g, string idurzadzenia)
        {
            // Validates the token and answers "OK". No data is read.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_podajstan_dokelnera_lista")) { return "Błąd"; }
            return "OK";
        }

        [WebMethod]
        public string POS_podajstan_dokelnera_lista_zawartosc(string user, string g, string idurzadzenia, string NrPargonu)
        {
            // Same as the method above. NrPargonu is not used.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_podajstan_dokelnera_lista_zawartosc")) { return "Błąd"; }
            return "OK";
        }

        [WebMethod]
        public string kelner_lista_zamowien(string user, string g, string idurzadzenia)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_lista_zamowien-Błąd:"; }
                // mag starts as the device id. It becomes a fixed warehouse code when pb1.NIP
                // equals either of the two values below.
                string mag = zmr.ReplaceAmrykany(idurzadzenia);
                if (pb1.NIP.Equals("1000000001")) { mag = "26"; }
                if (pb1.NIP.Equals("1000000002")) { mag = "71"; }

                // Lists every open POS order, newest first, with its table description and total.
                // wartosc sums quantity × gross price, switches to a decimal comma and strips
                // ",00": 25.00 gives "25" and 25.50 gives "25,50". The two flag columns are 1 when
                // some non-zero line is prepared but not handed out, or not handed out at all;
                // otherwise they take the isnull fallback.
                string usql = string.Format(
   @"Select parid 
                        ,[Stolik_Opis]+ ' ' as opis
                        ,replace(replace(cast(isnull((select sum([ZDDOUT_ILOSC]*[ZDDOUT_CENA_B]) from [DOK_PAR_POS_ZAWART] as dz where dz.parid=d.parid),0) AS decimal(19,2)),'.',','),',00','') as wartosc
                        ,isnull((select top 1 1 from DOK_PAR_POS_zawart as dz where d.parid=dz.parid and dz.ZDDOUT_ILOSC<>0 and not data_wykonano is null and Data_wydania is null) ,'') as sawyprodukowaneniewydane
                        ,isnull((select top 1 1 from DOK_PAR_POS_zawart as dz where d.parid=dz.parid and dz.ZDDOUT_ILOSC<>0 and (Data_wydania is null)) ,'') as saniewydane
                        from [DOK_PAR_POS] as d 
                        where 1=1
                        order by parid desc"
   , mag);
                string[] cstr = { "parid", "opis","wartosc" ,"sawyprodukowaneniewydane","saniewydane"};
                // Fields come back in cstr order, with "#" and "!@$!" as the two separators, the
                // same pair the line-list methods use.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, usql, cstr,"#","!@$!");
            }
            catch (Exception blad)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:kelner_lista_zamowien:" + blad.ToString( ));
                // The full exception text, stack trace included, goes to the caller as well as to
                // the log.
                return "kelner_lista_zamowien-Błąd:" + blad.ToString( );
            }
        }

        [WebMethod]
        public string kelner_lista_zamowien_pozycje(string user, string g, string idurzadzenia,string parid)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_lista_zamowien_pozycje-Błąd:"; }
                // Returns every line of one POS order. Quantity has one decimal, and price and
                // value have two, all with a decimal comma. A missing prepared or handed-out
                // timestamp shows as '-'. color comes from the product's group, and the inner join
                // drops lines whose product no longer exists. Lines sort by serving course, then
                // newest first.
                string usql = string.Format(
   @"Select dz.id_Poz
                        ,dz.[zprod_nazwa] 
                        ,replace(replace(cast(dz.[ZDDOUT_ILOSC]  AS decimal(19,1)),'.',','),'','') as ilosc
                        ,replace(replace(cast(dz.[ZDDOUT_CENA_B] AS decimal(19,2)),'.',','),'','') as cena
                        ,replace(replace(cast(dz.[ZDDOUT_ILOSC]*dz.[ZDDOUT_CENA_B] AS decimal(19,2)),'.',','),'','') as wartosc
                        ,dz.OPISPOZ+' ' as opis
                        ,(case when dz.data_wykonano is null then '-' else cast(dz.data_wykonano as nvarchar) end) as data_wykonano
                        ,(select top 1 g.color from s_grupy as g where p.grupa2=g.nazwa) as color
                        ,(case when dz.Data_wydania is null then '-' else cast(dz.Data_wydania as nvarchar) end) as Data_wydania
                        ,dz.drukowano
                        ,dz.zkolwydania
                        from [DOK_PAR_POS_ZAWART] as dz join produkty as p on dz.prod_id=p.prod_id
                        where dz.parid={0}
                        order by dz.zkolwydania,dz.id_Poz desc"
    , zmr.ReplaceAmrykany(parid));
                // Eleven fields per line in this order; anything parsing the reply relies on it.
                string[] cstr = { "id_Poz", "zprod_nazwa", "ilosc", "cena", "wartosc", "opis", "data_wykonano", "color","data_wydania","drukowano","zkolwydania"};
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, usql, cstr, "#", "!@$!");
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:kelner_lista_zamowien_pozycje:" + wyjatek.ToString( ));
                return "kelner_lista_zamowien_pozycje-Błąd:" + wyjatek.ToString( );
            }
        }

        [WebMethod]
        public string kelner_panel_lista_zamowien(string user, string g, string idurzadzenia, string miejsce)
        {
            try
            {
                // Token and error texts carry the kelner_lista_zamowien_pozycje name, so this
                // method's log entries appear under that name.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_lista_zamowien_pozycje-Błąd:"; }
                string driid ="";
                // driid gets the id of the preparation place named miejsce. It starts empty, and
                // only an exception sets the fallback "2". A name that matches nothing leaves
                // whatever SQL_Select_ciag_PZ returned.
                try {
                    string uq0 = string.Format(@"Select top 1 id_miejsca from s_miejsca_przygotowania WHERE nazwa='{0}'", zmr.ReplaceAmrykany(miejsce));
                    string[] k0 = { "id_miejsca" };
                    driid = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, uq0, k0);
                    } catch(Exception ercw){ driid = "2"; }
                string usql =  ""; 
                    // First half of the union: sales-document lines not yet issued
                    // (zddout_ilosc_mag_wyd=0) with a positive id_par, reported as positive ids.
                    usql = string.Format(
   @"Select DISTINCT dz.id_par as parid
                      from [DOK_PAR_ZAWART] as dz inner join produkty as p on dz.prod_id=p.prod_id
                          inner join produkty_parametry as pp on pp.prod_id=p.prod_id
                      where dz.zddout_ilosc_mag_wyd=0 and dz.id_par>0");
                    // KUCHNIA keeps products whose group belongs to place driid or that have a
                    // kitchen printer, and BAR does the same with the bar printer. POZOSTAŁE keeps
                    // products whose group has any place and that have neither printer. Any other
                    // name keeps a group place, or both printers together, because AND binds
                    // tighter than OR. The POZOSTAŁE and default branches do not use driid.
                    if (miejsce.Equals("KUCHNIA")) { usql = usql + string.Format(@" and ((select top 1 1 from produkty as p inner join s_grupy as g on p.grupa2 = g.nazwa where p.prod_id=dz.prod_id and       g.id_miejsca_przygotowania ={0})= 1 or pp.id_drukarki_kuchennej<>0)", driid); }
                    else if (miejsce.Equals("BAR")) { usql = usql + string.Format(@" and ((select top 1 1 from produkty as p inner join s_grupy as g on p.grupa2 = g.nazwa where p.prod_id=dz.prod_id and       g.id_miejsca_przygotowania ={0})= 1 or pp.id_drukarki_barowej<>0)", driid); }
                    else if (miejsce.Equals("POZOSTAŁE")) {usql = usql + string.Format(@" and ((select top 1 1 from produkty as p inner join s_grupy as g on p.grupa2 = g.nazwa where p.prod_id=dz.prod_id and       g.id_miejsca_przygotowania <>0)= 1 and pp.id_drukarki_barowej=0 and pp.id_drukarki_kuchennej=0)", driid); }
                    else { usql = usql + string.Format(@" and ((select top 1 1 from produkty as p inner join s_grupy as g on p.grupa2 = g.nazwa where p.prod_id=dz.prod_id and       g.id_miejsca_przygotowania <>0)= 1 or pp.id_drukarki_barowej<>0 and pp.id_drukarki_kuchennej<>0)", driid); }
                // Second half: POS lines not yet prepared, with parid negated. The sign is how
                // kelner_panel_lista_zamowien_pozycje, kelner_wykonano_pozycje and
                // kelner_wydano_pozycje tell the tables apart: order 57 comes back as -57, and
                // "-57" is routed to DOK_PAR_POS_ZAWART.
                usql = usql + string.Format(
   @" union all Select DISTINCT -dz.parid as parid
                      from [DOK_PAR_POS_ZAWART] as dz inner join produkty as p on dz.prod_id=p.prod_id
                          inner join produkty_parametry as pp on pp.prod_id=p.prod_id
                      where dz.data_wykonano is null");
                    // Same station filter as the first half and as
                    // kelner_panel_lista_zamowien_pozycje. If they diverge, the list can show
                    // orders whose lines the detail call filters out.
                    if (miejsce.Equals("KUCHNIA")) { usql = usql + string.Format(@" and ((select top 1 1 from produkty as p inner join s_grupy as g on p.grupa2 = g.nazwa where p.prod_id=dz.prod_id and       g.id_miejsca_przygotowania ={0})= 1 or pp.id_drukarki_kuchennej<>0)", driid); }
                    else if (miejsce.Equals("BAR")) { usql = usql + string.Format(@" and ((select top 1 1 from produkty as p inner join s_grupy as g on p.grupa2 = g.nazwa where p.prod_id=dz.prod_id and       g.id_miejsca_przygotowania ={0})= 1 or pp.id_drukarki_barowej<>0)", driid); }
                    else if (miejsce.Equals("POZOSTAŁE")) { usql = usql + string.Format(@" and ((select top 1 1 from produkty as p inner join s_grupy as g on p.grupa2 = g.nazwa where p.prod_id=dz.prod_id and       g.id_miejsca_przygotowania <>0)= 1 and pp.id_drukarki_barowej=0 and pp.id_drukarki_kuchennej=0)", driid); }
                    else { usql = usql + string.Format(@" and ((select top 1 1 from produkty as p inner join s_grupy as g on p.grupa2 = g.nazwa where p.prod_id=dz.prod_id and       g.id_miejsca_przygotowania <>0)= 1 or pp.id_drukarki_barowej<>0 and pp.id_drukarki_kuchennej<>0)", driid); }
                string[] cstr = { "parid" };
                // Only parid is returned. DISTINCT acts within each half, so the same number
                // appears once per table.
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, usql, cstr);
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:kelner_lista_zamowien_pozycje:" + wyjatek.ToString( ));
                return "kelner_lista_zamowien_pozycje-Błąd:" + wyjatek.ToString( );
            }
        }

        [WebMethod]
        public string kelner_panel_lista_zamowien_pozycje(string user, string g, string idurzadzenia, string parid, string miejsce)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_lista_zamowien_pozycje-Błąd:"; }
                // Here driid starts at "2", the same value the catch uses.
                string driid = "2";
                try
                {
                    string uq0 = string.Format(@"Select top 1 id_miejsca from s_miejsca_przygotowania WHERE nazwa='{0}'", zmr.ReplaceAmrykany(miejsce));
                    string[] k0 = { "id_miejsca" };
                    driid = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, uq0, k0);
                }
                catch (Exception ercw) { driid = "2"; }
                string usql = "";
                // parid "0": the where clause contains 1=0, so no lines are returned whatever the
                // station.
                if (parid.Equals("0"))
                {
                    usql = string.Format(
       @"Select -d.parid as parid,dz.id_Poz
                    ,p.[prod_nazwa_id] as zprod_nazwa 
                    ,replace(replace(cast(dz.[ZDDOUT_ILOSC]  AS decimal(19,1)),'.',','),'','') as ilosc
                    ,replace(replace(cast(dz.[ZDDOUT_CENA_B] AS decimal(19,2)),'.',','),'','') as cena
                    ,replace(replace(cast(dz.[ZDDOUT_ILOSC]*dz.[ZDDOUT_CENA_B] AS decimal(19,2)),'.',','),'','') as wartosc
                    ,dz.OPISPOZ+' ' as opis,d.Stolik_Opis +' '  as Stolik_Opis
                    ,(select top 1 nr_opisu from PRODUKTY_RECEPTURY_OPISY as pro where pro.id_receptury=isnull((Select top 1 id_receptury from [produkty_receptury] as d where prod_id=p.prod_id order by id_receptury desc),0) order by pro.nr_opisu desc) as krokow
                    from [DOK_PAR_POS_ZAWART] as dz inner join dok_par_pos as d on d.parid=dz.parid
                            inner join produkty as p on dz.prod_id=p.prod_id
                           inner join produkty_parametry as pp on pp.prod_id=p.prod_id
                    where d.parid={0} and 1=0 and dz.data_wykonano is null",
        zmr.ReplaceAmrykany(parid.Replace("-", "")));
                }
                else if (parid.Contains("-"))
                {
                    // Negative parid: the '-' is stripped and the unprepared lines of that POS
                    // order are read. Example: "-57" reads parid 57 and reports -57 again,
                    // together with Stolik_Opis and krokow, the highest nr_opisu of the product's
                    // newest recipe.
                    usql = string.Format(
       @"Select -d.parid as parid,dz.id_Poz
                    ,p.[prod_nazwa_id] as zprod_nazwa 
                    ,replace(replace(cast(dz.[ZDDOUT_ILOSC]  AS decimal(19,1)),'.',','),'','') as ilosc
                    ,replace(replace(cast(dz.[ZDDOUT_CENA_B] AS decimal(19,2)),'.',','),'','') as cena
                    ,replace(replace(cast(dz.[ZDDOUT_ILOSC]*dz.[ZDDOUT_CENA_B] AS decimal(19,2)),'.',','),'','') as wartosc
                    ,dz.OPISPOZ+' ' as opis,d.Stolik_Opis +' '  as Stolik_Opis
                    ,(select top 1 nr_opisu from PRODUKTY_RECEPTURY_OPISY as pro where pro.id_receptury=isnull((Select top 1 id_receptury from [produkty_receptury] as d where prod_id=p.prod_id order by id_receptury desc),0) order by pro.nr_opisu desc) as krokow
                    from [DOK_PAR_POS_ZAWART] as dz inner join dok_par_pos as d on d.parid=dz.parid
                            inner join produkty as p on dz.prod_id=p.prod_id
                           inner join produkty_parametry as pp on pp.prod_id=p.prod_id
                    where d.parid={0} and dz.data_wykonano is null",
        zmr.ReplaceAmrykany(parid.Replace("-", "")));
                }else
                {
                    // Positive parid: reads the lines of sales document id_par that are not yet
                    // issued. countt is reported as id_Poz and is the key that
                    // kelner_wykonano_pozycje and kelner_wydano_pozycje expect for this table.
                    // opis and Stolik_Opis are empty here.
                    usql = string.Format(
      @"Select dz.id_par as parid,dz.countt as id_Poz
                    ,p.[prod_nazwa_id] as zprod_nazwa 
                    ,replace(replace(cast(dz.[ZDDOUT_ILOSC]  AS decimal(19,1)),'.',','),'','') as ilosc
                    ,replace(replace(cast(dz.[ZDDOUT_CENA_B] AS decimal(19,2)),'.',','),'','') as cena
                    ,replace(replace(cast(dz.[ZDDOUT_ILOSC]*dz.[ZDDOUT_CENA_B] AS decimal(19,2)),'.',','),'','') as wartosc
                    ,'' as opis,''  as Stolik_Opis
                    ,(select top 1 nr_opisu from PRODUKTY_RECEPTURY_OPISY as pro where pro.id_receptury=isnull((Select top 1 id_receptury from [produkty_receptury] as d where prod_id=p.prod_id order by id_receptury desc),0) order by pro.nr_opisu desc) as krokow
                    from [DOK_PAR_ZAWART] as dz inner join dok_par as d on d.ddout_id=dz.ddout_id
                            inner join produkty as p on dz.prod_id=p.prod_id
                           inner join produkty_parametry as pp on pp.prod_id=p.prod_id
                    where dz.id_par={0} and dz.zddout_ilosc_mag_wyd=0",
        zmr.ReplaceAmrykany(parid));
                }
                // Appended after whichever where clause the branch built, so no branch may end its
                // text with an order by.
                if (miejsce.Equals("KUCHNIA")) { usql = usql + string.Format(@" and ((select top 1 1 from produkty as p inner join s_grupy as g on p.grupa2 = g.nazwa where p.prod_id=dz.prod_id and       g.id_miejsca_przygotowania ={0})= 1 or pp.id_drukarki_kuchennej<>0)", driid); }
                else if (miejsce.Equals("BAR")) { usql = usql + string.Format(@" and ((select top 1 1 from produkty as p inner join s_grupy as g on p.grupa2 = g.nazwa where p.prod_id=dz.prod_id and       g.id_miejsca_przygotowania ={0})= 1 or pp.id_drukarki_barowej<>0)", driid); }
                else if (miejsce.Equals("POZOSTAŁE")) { usql = usql + string.Format(@" and ((select top 1 1 from produkty as p inner join s_grupy as g on p.grupa2 = g.nazwa where p.prod_id=dz.prod_id and       g.id_miejsca_przygotowania <>0)= 1 and pp.id_drukarki_barowej=0 and pp.id_drukarki_kuchennej=0)", driid); }
                else { usql = usql + string.Format(@" and ((select top 1 1 from produkty as p inner join s_grupy as g on p.grupa2 = g.nazwa where p.prod_id=dz.prod_id and       g.id_miejsca_przygotowania <>0)= 1 or pp.id_drukarki_barowej<>0 and pp.id_drukarki_kuchennej<>0)", driid); }
                // In the positive branch, dz.id_Poz refers to the DOK_PAR_ZAWART column, not the
                // countt alias.
                usql = usql + string.Format(
   @" order by dz.id_Poz desc");
                // Nine fields per line in this order.
                string[] cstr = { "id_Poz", "zprod_nazwa", "ilosc", "cena", "wartosc", "opis", "parid", "Stolik_Opis","krokow" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, usql, cstr, "#", "!@$!");
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:kelner_lista_zamowien_pozycje:" + wyjatek.ToString( ));
                return "kelner_lista_zamowien_pozycje-Błąd:" + wyjatek.ToString( );
            }
        }

        [WebMethod]
        public string kelner_wykonano_pozycje(string user, string g, string idurzadzenia,string parid, string id_poz)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_wykonano_pozycje-Błąd:"; }
            string usql;
            // A '-' marks a POS order. Its line gets data_wykonano set to server time, which drops
            // it from the panel's unprepared list. Otherwise the sales-document line is treated as
            // issued by copying zddout_ilosc into zddout_ilosc_mag_wyd, which removes it from the
            // panel's zddout_ilosc_mag_wyd=0 filter.
            if(parid.Contains("-"))
             {
                usql = string.Format(
       @"update t set data_wykonano=getdate() from dok_par_pos_zawart  as t where parid={0} and id_poz={1}",
        zmr.ReplaceAmrykany(parid.Replace("-", "")), zmr.ReplaceAmrykany(id_poz));
             }else
             {
                usql = string.Format(
         @"update t set zddout_ilosc_mag_wyd=zddout_ilosc from dok_par_zawart  as t where id_par={0} and countt={1}",
          zmr.ReplaceAmrykany(parid), zmr.ReplaceAmrykany(id_poz));
            }

            string wynd = pb1.WykonajUPD(user, g, idurzadzenia, usql);
            // WykonajUPD reports success as "wykonano". Any other text is passed back after
            // "Błąd:".
            if (wynd.Equals("wykonano")) { return "Wykonano"; } else { return "Błąd:" + wynd; }
        }

        [WebMethod]
        public string kelner_wydano_pozycje(string user, string g, string idurzadzenia, string parid, string id_poz)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_wydano_pozycje-Błąd:"; }
            string usql;
            // POS lines get Data_wydania stamped, which clears them from the not-handed-out flags
            // of kelner_lista_zamowien. Sales-document lines get the same update as in
            // kelner_wykonano_pozycje.
            if (parid.Contains("-"))
            {
                usql = string.Format(
       @"update t set Data_wydania=getdate()  from dok_par_pos_zawart  as t where parid={0} and id_poz={1}",
        zmr.ReplaceAmrykany(parid.Replace("-","")), zmr.ReplaceAmrykany(id_poz));
            }
            else
            {
                usql = string.Format(
         @"update t set zddout_ilosc_mag_wyd=zddout_ilosc from dok_par_zawart  as t where id_par={0} and countt={1}",
          zmr.ReplaceAmrykany(parid), zmr.ReplaceAmrykany(id_poz));
            }

            string wynd = pb1.WykonajUPD(user, g, idurzadzenia, usql);
            if (wynd.Equals("wykonano")) { return "Wykonano"; } else { return "Błąd:" + wynd; }
        }

        [WebMethod]
        public string kelner_operacje_w_liscie(string user, string g, string idurzadzenia)
        {
            // A token failure returns the kelner_rozliczenie_platnosci error text. The reply is a
            // fixed two-entry menu.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_rozliczenie_platnosci-Błąd:"; }
            return "<SUMA>#<DRUKUJ NA KUCHNI>#";
        }

        [WebMethod]
        public string kelner_Drukuj(string user, string g, string idurzadzenia, string wydruk, string parid)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "kelner_Drukuj")) { return "Błąd"; }
            // Both request values are written through the error-log call, even on the normal path.
            pb1.dologuBłądIU(user, g, idurzadzenia, "kelner_Drukuj:wydruk" + wydruk);
            pb1.dologuBłądIU(user, g, idurzadzenia, "kelner_Drukuj:parid" + parid);
            // Only kelner_Drukuj_na_kuchni is handled. It queues a Wydruki_Kolejka row with the
            // user, the device id as idwagi, the print name and the order id stored in ddout_id,
            // leaving mac and ip empty. Any other name returns BrakWydruku without touching the
            // database.
            if (wydruk.Equals("kelner_Drukuj_na_kuchni"))
            {
                try
                {
                    string usql = string.Format(@"Insert into [Wydruki_Kolejka]  (user_name,mac,ip,idwagi,wydruk,ddout_id) values('{0}','{1}','{2}',{3},'{4}',{5} )"
                    , zmr.ReplaceAmrykany(user), "", "", zmr.ReplaceAmrykany(idurzadzenia), zmr.ReplaceAmrykany(wydruk), zmr.ReplaceAmrykany(parid));
                    // Success echoes the print name in quotes, e.g.
                    // kelner_Drukuj-OK:'kelner_Drukuj_na_kuchni'.
                    if (pb1.WykonajIIN(user, g, idurzadzenia, usql).Equals("wykonano")) { return "kelner_Drukuj-OK:'" + wydruk + "'"; }else { return "Błąd"; }
                }
                catch (Exception wyjatek)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:kelner_Drukuj" + wyjatek.ToString( ));
                    return "Błąd";
                }
            }
            else { return "kelner_Drukuj-BrakWydruku:'"+ wydruk + "'"; }
        }

        [WebMethod]
        public string kelner_rozliczenie_platnosci(string user, string g, string idurzadzenia, string nazwa)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_rozliczenie_platnosci-Błąd:"; }
            // Fixed payment and action menu; nazwa is not used. The doubled '#' marks produce
            // empty entries between the payment names and the actions.
            return "GOTÓWKA#KARTA#BON#PRZELEW##ZMIEŃ NAZWĘ STOLIKA##ANULUJ PARAGON##ZAKOŃCZ PARAGON#";
        }

        [WebMethod]
        public string kelner_zakoncz_pos(string user, string g, string idurzadzenia, string parid,string opisplatnosci)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_zakoncz_pos-Błąd:"; }
            pb1.dologuIU(user, g, idurzadzenia, "kelner_zakoncz_pos");
            // Steps, in order: find or create today's sales header, write the payment amounts,
            // copy the POS lines, recompute net and VAT, then delete the POS order. Error numbers
            // tell the stage. 5 means no header; 1 means the copy did not report "wykonano"; 2 is
            // an exception during copy, recalculation or deletion; 3 is one in the log call just
            // before; 4 is anything earlier, including payment parsing.
            try{
                string ddout_id = "";
                try
                {
                    string kasa_id = ID_KASY_Z_S_WAGI(user, g, idurzadzenia);
                    string sklep_id = ID_SKLEPU(user, g, idurzadzenia, kasa_id);
                    // Looks for a DOK_PAR header issued today by server date for this till and
                    // shop whose fplat_nazwa_id equals the whole payment description, newest
                    // first. Orders closed the same day with the same description therefore share
                    // one header. Any failure is swallowed and leaves ddout_id empty.
                    string usqlz = "SELECT top 1 DDOUT_ID FROM [DOK_PAR] where year(ddout_data_wyst)=" + System.DateTime.Today.Year + " and month(ddout_data_wyst)=" + System.DateTime.Today.Month + " and day(ddout_data_wyst)=" + System.DateTime.Today.Day +
                        " and konh_id=" + kasa_id + " and id_sklepu=" + sklep_id + " and fplat_nazwa_id='" + zmr.ReplaceAmrykany(  opisplatnosci) + "' order by DDOUT_ID desc";
                    usqlz = string.Format(usqlz);
                    string[] k0 = { "DDOUT_ID" };
                    string[] retdrkord = pb1.SQL_Select(user, g, idurzadzenia, usqlz, k0);
                    pb1.dologuIU(user, g, idurzadzenia, "kelner_zakoncz_pos:NagłówkaDokumentu:"+retdrkord[0]);
                    ddout_id = (retdrkord[0]);
                }catch { }
                // Either marker means no header was found. DODAJ_DOK_PAR2 then inserts one and
                // returns its id or "Błąd".
                if(ddout_id.Equals("Błąd") || ddout_id.Equals("")) 
                {
                    ddout_id = DODAJ_DOK_PAR2(user, g, idurzadzenia, opisplatnosci);
                }
                if (ddout_id.Equals("Błąd") || ddout_id.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "kelner_zakoncz_pos-Błąd(5):" + ddout_id);
                    return "kelner_zakoncz_pos-Błąd(5):" + zmr.ReplaceAmrykany(parid);
                }
                // Payment kinds not named in the description stay at "0".
                string GOTÓWKA = "0", BON = "0", KARTA = "0", PRZELEW = "0";
                // Semicolons become colons, so "kind:amount;kind:amount" splits into alternating
                // tokens. Example: "GOTÓWKA:50,00;KARTA:20" yields GOTÓWKA=50,00 and KARTA=20. A
                // kind that is the last token has no amount, so reading i+1 throws and the method
                // ends in Błąd(4).
                string[] fplat = opisplatnosci.Replace(";", ":").Split(':');
                for (int i = 0; i < fplat.Length; i++)
                {
                    if (fplat[i].Equals("GOTÓWKA")) { GOTÓWKA = zmr.ReplaceAmrykany(fplat[i + 1]); }
                    if (fplat[i].Equals("BON")) { BON = zmr.ReplaceAmrykany(fplat[i + 1]); }
                    if (fplat[i].Equals("KARTA")) { KARTA = zmr.ReplaceAmrykany(fplat[i + 1]); }
                    if (fplat[i].Equals("PRZELEW")) { PRZELEW = zmr.ReplaceAmrykany(fplat[i + 1]); }
                }
                // Decimal commas become dots, so 50,00 is written as 50.00. Kwota_kWL and
                // Kwota_deg are always 0. On a reused header this call's amounts replace the
                // stored ones, and the update result is not checked.
                string qsql = string.Format(
   @"Update dok_par set Kwota_GOT={0},Kwota_BON={1},Kwota_kar={2},Kwota_prz={3},Kwota_kWL={4},Kwota_deg={5} Where ddout_ID={6}",
                GOTÓWKA.Replace(",", "."), BON.Replace(",", "."), KARTA.Replace(",", "."), PRZELEW.Replace(",", "."), "0", "0", zmr.ReplaceAmrykany(ddout_id));
                pb1.WykonajUPD(user, g, idurzadzenia, qsql);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "kelner_zakoncz_pos:Dodaję pozycje");
                    try
                    {
                        // Copies every line of the POS order into the header. ilosc_na_magazyn
                        // takes the quantity, zddout_vat takes zSTVAT_ID, id_poz is kept, and
                        // nr_paragonu and ZAW_FAKOUT_WYST are empty.
                        string irsql = string.Format(@"Insert into [DOK_PAR_ZAWART] 
                                  (DDOUT_ID,PROD_ID ,ZDDOUT_CENA_N,ZDDOUT_WART_N,zddout_cena_B,ZDDOUT_WART_B,Zddout_ilosc,ilosc_na_magazyn,nr_paragonu,ZAW_FAKOUT_WYST,zddout_vat,id_poz)
                                  select {0},PROD_ID,ZDDOUT_CENA_N,ZDDOUT_WART_N,zddout_cena_B,ZDDOUT_WART_B,Zddout_ilosc,Zddout_ilosc    ,''         ,''            ,zSTVAT_ID,id_poz from dok_par_pos_zawart where parid={1}", zmr.ReplaceAmrykany(ddout_id), zmr.ReplaceAmrykany(parid));
                        if (pb1.WykonajIIN(user, g, idurzadzenia, irsql).Equals("wykonano"))
                        {
                            // The net unit price is recomputed from gross for every line of the
                            // header, not only the new ones. Example: 12.30 gross at 23 gives
                            // round(12.30/1.23,2) = 10.00.
                            string igsql = string.Format(@"Update t set ZDDOUT_CENA_N  =round(zddout_cena_B/(1+dbo.val(zddout_vat)/100),2) from dok_par_zawart as t where t.ddout_id=" + ddout_id);
                            pb1.WykonajUPD(user, g, idurzadzenia, igsql);
                            // Net line value = net price × quantity, e.g. 10.00 × 3 = 30.00. It
                            // depends on the price update just above.
                            igsql = string.Format(@"Update t set ZDDOUT_WART_N=round(ZDDOUT_CENA_N*Zddout_ilosc,2) from dok_par_zawart as t where t.ddout_id=" + ddout_id);
                            pb1.WykonajUPD(user, g, idurzadzenia, igsql);
                            // Header totals. Net is the sum of each gross value divided by
                            // 1+rate/100, and VAT is the gross sum minus that net, both rounded to
                            // 2 places. Example: 24.60 at 23 and 10.80 at 8 give net 20.00+10.00 =
                            // 30.00 and VAT 35.40−30.00 = 5.40.
                            igsql = string.Format(@"Update t set 
                                     ddout_wart_vat  =round(isnull((select sum( ZDDOUT_WART_B ) from dok_par_zawart as t2 where t2.ddout_id=t.ddout_id),0)
                                                         -isnull((select sum( ZDDOUT_WART_B/(1+dbo.val(zddout_vat)/100) ) from dok_par_zawart as t2 where t2.ddout_id=t.ddout_id),0),2)
                                    ,ddout_wart_n=round(isnull((select sum( ZDDOUT_WART_B/(1+dbo.val(zddout_vat)/100) ) from dok_par_zawart as t2 where t2.ddout_id=t.ddout_id),0),2) 
                                    from dok_par as t Where ddout_id=" + ddout_id);
                            pb1.WykonajUPD(user, g, idurzadzenia, igsql);
                            // Per-rate columns such as vat23 and n23 are filled only for rates 23,
                            // 8 and 5. Lines with any other zddout_vat count in the header totals
                            // but in none of these columns.
                            string[] vv = { "23", "8", "5" };
                            for (int i = 0; i < vv.Length; i++)
                            {
                                igsql = string.Format(@"Update t set 
                                     vat{0}=round(isnull((select sum( ZDDOUT_WART_B ) from dok_par_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0)
                                                         -isnull((select sum( ZDDOUT_WART_B/(1+dbo.val(zddout_vat)/100) ) from dok_par_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0),2)
                                    ,n{0}=round(isnull((select sum( ZDDOUT_WART_B/(1+dbo.val(zddout_vat)/100) ) from dok_par_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0),2) 
                                    from dok_par as t Where ddout_id=" + ddout_id, vv[i].ToString( ));
                                pb1.WykonajUPD(user, g, idurzadzenia, igsql);
                            }
                            // The POS order is deleted only after the copy reported "wykonano".
                            // The recalculation results and this call's reply are not checked.
                            kelner_usun_pos(user, g, idurzadzenia, parid);
                            return "kelner_zakoncz_pos-OK:"+zmr.ReplaceAmrykany(parid);
                        }else
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "kelner_zakoncz_pos-Błąd(1)");
                            return "kelner_zakoncz_pos-Błąd(1):" + zmr.ReplaceAmrykany(parid);
                        }
                    }
                    catch (Exception wyjatek)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "kelner_zakoncz_pos-Błąd(2):" + wyjatek.ToString( ));
                        return "kelner_zakoncz_pos-Błąd(2):" + zmr.ReplaceAmrykany(parid);
                    }
                }
                catch (Exception wyjatek)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "kelner_zakoncz_pos-Błąd(3)"+wyjatek.ToString( ));
                    return "kelner_zakoncz_pos-Błąd(3):" + zmr.ReplaceAmrykany(parid);
                }
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "kelner_zakoncz_pos-Błąd(4)" + wyjatek.ToString( ));
                return "kelner_zakoncz_pos-Błąd(4):" + zmr.ReplaceAmrykany(parid);
            }
        }


        [WebMethod]
        public string kelner_usun_pos(string user, string g, string idurzadzenia, string parid)
        {
            // Deletes the lines first, then the header. Neither result is checked, so after a
            // valid token the reply is always kelner_usun_pos-OK, even when parid matched nothing.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_usun_pos-Błąd:"; }
            string usql = string.Format(
@"delete from dok_par_pos_zawart where parid={0}",zmr.ReplaceAmrykany(parid));
            pb1.WykonajDEL(user, g, idurzadzenia, usql);
            usql = string.Format(
@"delete from dok_par_pos where parid={0}", zmr.ReplaceAmrykany(parid));
            pb1.WykonajDEL(user, g, idurzadzenia, usql);
            return "kelner_usun_pos-OK";
        }

        [WebMethod]
        public string kelner_zamowienie_dodaj(string user, string g, string idurzadzenia,string parid, string nazwa)
        {
            try{
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_zamowienie_dodaj-Błąd:"; }
                // Till and shop come from the device's s_wagi row, and each lookup falls back to
                // "0" on failure.
                string kasa_id = ID_KASY_Z_S_WAGI(user, g, idurzadzenia);
                pb1.dologuIU(user, g, idurzadzenia, "kelner_zamowienie_dodaj:Kasa_id" + kasa_id);
                string sklep_id = ID_SKLEPU(user, g, idurzadzenia, kasa_id);
                pb1.dologuIU(user, g, idurzadzenia, "kelner_zamowienie_dodaj:sklep_id" + sklep_id);
                // Stanowisko receives the device id unless pb1.NIP forces one of the two fixed
                // warehouse codes.
                string mag = zmr.ReplaceAmrykany(idurzadzenia);
                if (pb1.NIP.Equals("1000000001")) { mag = "26"; }
                if (pb1.NIP.Equals("1000000002")) { mag = "71"; }
                // An empty parid opens a new order; any other value renames the existing one.
                if (parid.Equals(""))
                {
                    string cennik = "";
                    // The till id fills Kasa_id and both Odbiorca columns, and the shop id goes to
                    // Sklep_id. stanowisko takes mag and trybrd is 21. loginid is the user_id
                    // whose nazwisko_uzytkownika equals user, and cennik stays empty.
                    string iqsql = string.Format(@"Insert into dok_par_pos 
                    ([Stolik_Opis],Kasa_id
                      ,[Sklep_id]
                      ,[Odbiorca_id],[Odbiorca_id_rab]
                      ,[Mag_id]
                      ,[id_gr_prod]
                      ,[stolik]
                      ,[Stanowisko]
                      ,[trybrd]
                      ,loginid,cennik
                    )values(
                    '{0}',{1},{4},{1},{1},0,0,0,{2},21,(Select top 1 user_id  FROM [UZYTKOWNICY] where nazwisko_uzytkownika='{3}'),'{5}'
                    )",
                        zmr.ReplaceAmrykany(nazwa), kasa_id, mag, zmr.ReplaceAmrykany(user), sklep_id, cennik);
                    pb1.WykonajIIN(user, g, idurzadzenia, iqsql);
                    // The insert result is not checked. The new id is read back as the newest
                    // parid with the same table description.
                    string sqlz = string.Format(@"Select top 1 parid from [DOK_PAR_POS] as d where  Stolik_Opis ='{0}' order by parid desc",  zmr.ReplaceAmrykany(nazwa));
                    string[] cstr = { "parid" };
                    return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sqlz, cstr);
                }
                else
                {
                    // Renaming changes only Stolik_Opis, and success is reported as "Wykonano".
                    string qsql = string.Format( @"update t set Stolik_Opis ='{1}' from dok_par_pos  as t where parid={0}"
                        , zmr.ReplaceAmrykany(parid),zmr.ReplaceAmrykany(nazwa)
                        );
                    string wynd = pb1.WykonajUPD(user, g, idurzadzenia, qsql);
                    if (wynd.Equals("wykonano")) { return "Wykonano"; } else { return "Błąd:" + wynd; }
                }
                
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:kelner_zamowienie_dodaj:" + wyjatek.ToString( ));
                return "kelner_zamowienie_dodaj-Błąd:" + wyjatek.ToString( );
            }
        }

        [WebMethod]
        public string Kelner_ListaGrup(string user, string g, string idurzadzenia)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Kelner_ListaGrup")) { return "Kelner_ListaGrup-Błąd:"; }
            pb1.dologuIU(user, g, idurzadzenia, "Kelner_ListaGrup");
            // Groups offered to waiters are those flagged act_grupa_pos_kelner=-1 that contain at
            // least one product on sale, switched on and with a till name. Grouping by kol_ekran
            // as well lets the result sort by screen column first, then by name.
            string KsiegaW_sql = string.Format(
    @"
            Select 
                p.grupa2
                from produkty as p inner join s_grupy as g on p.grupa2=g.nazwa
                where p.ACT_SALE_SKLEP<>0 
                    and p.prod_on <>0 
                    and g.act_grupa_pos_kelner=-1
                    and p.naz_w_kasie<>''
                    group by p.grupa2,g.kol_ekran order by g.kol_ekran,p.grupa2");
            try
            {
                     string[] cstrb = { "grupa2" };
                    return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, KsiegaW_sql, cstrb);
            }
            catch (Exception error)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Kelner_ListaGrup-Błąd:"+ error.ToString( ));
                return "Kelner_ListaGrup-Błąd:"+ error.ToString( );
            }
        }

        [WebMethod]
        public string Kelner_ListaTowarow(string user, string g, string idurzadzenia,string grupa)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Kelner_ListaTowarow")) { return "Kelner_ListaTowarow-Błąd:"; }
            string KsiegaW_sql = "";
            // An empty grupa lists every eligible product; otherwise only that group's products
            // are listed. Each row is one text: the primary till PLU (NR_KODU=0), " ~~ ", the
            // name, " ~~ ", then (K) for a kitchen printer and (B) for a bar printer, e.g. "123 ~~
            // Soup ~~ (K)". The PLU part is the prod_plu that kelner_zamowienie_dodaj_pozycje and
            // GetCenaB_plu look up.
            if (grupa.Equals(""))
            {
                KsiegaW_sql = string.Format(
   @"
                Select 
                    cast((select top 1 Nr_w_kasie from PRODUKTY_KODY_KAS where PRODUKTY_KODY_KAS.prod_id=p.prod_id and PRODUKTY_KODY_KAS.NR_KODU=0) as nvarchar)
                    +' ~~ '
                    +p.prod_nazwa_id 
                    +' ~~ '
                    +(case when pp.id_drukarki_kuchennej<>0 then '(K)' else '' end)
                    +(case when pp.id_drukarki_barowej<>0   then '(B)' else '' end)
                    as PLU 
                    from produkty as p 
                        inner join s_grupy as g on p.grupa2=g.nazwa 
                        inner join produkty_parametry as pp on p.prod_id=pp.prod_id
                    where p.ACT_SALE_SKLEP<>0 
                        and p.prod_on <>0 
                        and g.act_grupa_pos_kelner=-1
                        and p.naz_w_kasie<>''");
            }else { KsiegaW_sql =
              string.Format(@"
                Select 
                    cast((select top 1 Nr_w_kasie from PRODUKTY_KODY_KAS where PRODUKTY_KODY_KAS.prod_id=p.prod_id and PRODUKTY_KODY_KAS.NR_KODU=0) as nvarchar)
                    +' ~~ '
                    +p.prod_nazwa_id
                    +' ~~ '
                    +(case when pp.id_drukarki_kuchennej<>0 then '(K)' else '' end)
                    +(case when pp.id_drukarki_barowej<>0 then '(B)' else '' end)
                    as PLU 
                    from produkty as p 
                        inner join s_grupy as g on p.grupa2=g.nazwa 
                        inner join produkty_parametry as pp on p.prod_id=pp.prod_id
                    where p.ACT_SALE_SKLEP<>0 
                        and p.prod_on <>0 
                        and g.act_grupa_pos_kelner=-1
                        and p.naz_w_kasie<>''
                        and p.grupa2 ='{0}'",zmr.ReplaceAmrykany(grupa));
            }
            try
            {
                string[] cstrb = { "PLU" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, KsiegaW_sql, cstrb);
            }
            catch (Exception error)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Kelner_ListaTowarow-Błąd:" + error.ToString( ));
                return "Kelner_ListaTowarow-Błąd:" + error.ToString( );
            }
        }

        [WebMethod]
        public string kelner_zamowienie_zapisz(string user, string g, string idurzadzenia, string parid, string idpoz, string ilosc,string opis,string cenaB,string kolwydania)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_zamowienie_zapisz-Błąd:"; }
                // A non-numeric price is rejected before any update. An empty price passes and
                // keeps the stored one.
                if (!CzyCena(cenaB)) { return "kelner_zamowienie_zapisz-Błąd:"; }
                // An empty serving course defaults to 1 for both the order header and the line.
                if (kolwydania.Equals("")) { kolwydania = "1"; }
                // kolwydania goes to the header first. Quantity, description and course then go to
                // the single line parid/idpoz, with commas in the quantity turned into dots: "1,5"
                // is stored as 1.5.
                string qsql = string.Format(
        @"Update dok_par_pos set kolwydania={1}  Where parid={0}", zmr.ReplaceAmrykany(parid), zmr.ReplaceAmrykany( kolwydania));
                pb1.WykonajUPD(user, g, idurzadzenia, qsql);
                qsql = string.Format(
       @"Update dok_par_pos_zawart set zddout_ilosc={0} ,OPISPOZ='{3}',zkolwydania={4}  Where parid={1} and id_poz={2}",
        zmr.ReplaceAmrykany(ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(parid), zmr.ReplaceAmrykany(idpoz), zmr.ReplaceAmrykany(opis), zmr.ReplaceAmrykany(kolwydania));
                pb1.WykonajUPD(user, g, idurzadzenia, qsql);
                // When a price is given, the line's gross price is replaced and net prices are
                // recomputed for all lines of the order from gross and zSTVAT_ID. Example: 12.30
                // at 23 gives 10.00.
                if (!cenaB.Equals(""))
                {
                    qsql = string.Format(
    @"Update dok_par_pos_zawart set zddout_cena_B={0} Where parid={1} and id_poz={2}",
    zmr.ReplaceAmrykany(cenaB.Replace(",", ".")), zmr.ReplaceAmrykany(parid), zmr.ReplaceAmrykany(idpoz), zmr.ReplaceAmrykany(opis));
                    pb1.WykonajUPD(user, g, idurzadzenia, qsql);
                    qsql = string.Format(
    @"Update t set ZDDOUT_CENA_N  =round(zddout_cena_B/(1+dbo.val(zSTVAT_ID)/100),2) from dok_par_pos_zawart as t where t.parid={0}", zmr.ReplaceAmrykany(parid));
                    pb1.WykonajUPD(user, g, idurzadzenia, qsql);
                }
                // Always runs, because the quantity may have changed, and rebuilds both values for
                // every line. Example: 2 × 10.00 gives ZAW_WARTOSC 20.00, and 2 × 12.30 gives
                // ZDDOUT_WART_B 24.60.
                qsql = string.Format(
@"Update t set ZAW_WARTOSC=round(ZDDOUT_CENA_N*Zddout_ilosc,2),ZDDOUT_WART_B=round(ZDDOUT_CENA_B*Zddout_ilosc,2) from dok_par_pos_zawart as t where t.parid={0}", zmr.ReplaceAmrykany(parid));
                pb1.WykonajUPD(user, g, idurzadzenia, qsql);
                return "kelner_zamowienie_zapisz-OK:";
            }
            catch (Exception wyjatek)
            {
                // Errors are logged and returned under the kelner_lista_zamowien_pozycje name.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:kelner_lista_zamowien_pozycje:" + wyjatek.ToString( ));
                return "kelner_lista_zamowien_pozycje-Błąd:" + wyjatek.ToString( );
            }
        }

        [WebMethod]
        public string kelner_zamowienie_dodaj_pozycje(string user, string g, string idurzadzenia, string parid, string prod_plu, string ilosc, string opis, string cenaB,string kolwydania)
        {
            try {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_zamowienie_dodaj_pozycje-Błąd:"; }
                if (!CzyCena(cenaB)) { return "kelner_zamowienie_dodaj_pozycje-Błąd:"; }
                // ZAW_kolejnosc numbers lines within an order as the highest existing value plus
                // one.
                string ZAW_kolejnosc = "0";
                try
                {
                    string usqlz = "SELECT top 1 ZAW_kolejnosc FROM [dok_par_pos_zawart] where parid=" + zmr.ReplaceAmrykany(parid) + " order by ZAW_kolejnosc desc";
                    usqlz = string.Format(usqlz);
                    string[] k0 = { "ZAW_kolejnosc" };
                    string[] retdrkord = pb1.SQL_Select(user, g, idurzadzenia, usqlz, k0);
                    pb1.dologuIU(user, g, idurzadzenia, "ZAW_kolejnosc:" + retdrkord[0]);
                    ZAW_kolejnosc = (retdrkord[0]);
                }catch { ZAW_kolejnosc = "0" ; }
                // No line yet, a read failure, an empty value or "błąd" all restart at 0, so the
                // first line gets 1. An existing maximum of 4 gives 5.
                if (ZAW_kolejnosc.Equals("") || ZAW_kolejnosc.Equals("błąd")) { ZAW_kolejnosc = "0"; }
                ZAW_kolejnosc =System.Convert.ToString( zmr.varlong(ZAW_kolejnosc) + 1);
                string pid = "0";
                // Finds the product for the till PLU among the primary codes (NR_KODU=0). If
                // reading the result fails, pid stays "0".
                string KsiegaW_sql = string.Format(
 @"
                        select top 1 prod_id 
                        from PRODUKTY_KODY_KAS 
                        where PRODUKTY_KODY_KAS.Nr_w_kasie={0} 
                        and PRODUKTY_KODY_KAS.NR_KODU=0", zmr.ReplaceAmrykany(prod_plu));

                string[] cstrb = { "prod_id" };
                    string[] DataTable1ID = pb1.SQL_Select(user, g, idurzadzenia, KsiegaW_sql, cstrb);
                    try { pb1.dologuIU(user, g, idurzadzenia, "pid:"+ DataTable1ID[0]);pid = DataTable1ID[0]; } catch { pid = "0"; pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu pid"); }
                // With no price from the terminal, the gross price is resolved by GetCenaB for the
                // order's Kasa_id.
                if (cenaB.Equals(""))
                {
                    string Kasa_id2 = "";
                    string qsql = string.Format(
   @"Select top 1 Kasa_id from [DOK_PAR_POS] as d where  parid={0}", zmr.ReplaceAmrykany(parid));
                    string[] cstr = { "Kasa_id" };
                    Kasa_id2 = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, qsql, cstr);
                    pb1.dologuIU(user, g, idurzadzenia, "Kasa_id:"+ Kasa_id2);
                    cenaB = GetCenaB(user, g, idurzadzenia, Kasa_id2, pid);
                }
                if (kolwydania.Equals("")) { kolwydania = "1"; }
                // Copies the product's name, kind, VAT id, codes, units, weight, shelf life and
                // till name into the new line. The gross price fills ZDDOUT_CENA_B and
                // ZDDOUT_CENA_B_BEZR. Net price, discount, both values, Drukowano and Storno start
                // at 0; the updates below fill the net price and values.
                string iqsql = string.Format(@"Insert into dok_par_pos_zawart (
                    parid,[ZAW_kolejnosc]
                    ,[ZDDOUT_ILOSC]
                    ,[zprod_nazwa],[zPROD_RODZAJ],[zSTVAT_ID],[zprod_kod],[PROD_ID],[zprod_numer],[ZPROD_KOD_EAN],[Zprod_jed],[Jed_sprz],[ZPROD_WAGA],[ZOKRES_PRZYDATNOSCI]
                    ,[ZNazwaWKasie]
                    ,[Zwazone]
                    ,[ilosc_wds]
                    ,[OPISPOZ]
                    ,[Drukowano]
                    ,[Storno]
                    ,[ZDDOUT_CENA_N_BEZR],[ZDDOUT_CENA_B_BEZR]
                    ,[ZAW_RABAT]
                    ,[ZDDOUT_CENA_N],[ZDDOUT_CENA_B]
                    ,[ZAW_WARTOSC],[ZDDOUT_WART_B]
                    ,zkolwydania
                    ) select top 1 
                    {0},{6}
                    ,{2}
                    , prod_nazwa_id,rodzaj,[STVAT_ID],[prod_kod],[PROD_ID],[prod_numer_id],[PROD_KOD_EAN],[prod_jed],[jednostkaceny],WAG_PROD,OKRES_PRZYDATNOSCI
                    ,naz_w_kasie
                    ,wazone
                    ,ILOSC_WAGADLASPRZEDAZY
                    ,'{4}'
                    ,0
                    ,0
                    ,0,{5}
                    ,0
                    ,0,{5}
                    ,0,0,{7}
                    from produkty where prod_id={3}"
                    , zmr.ReplaceAmrykany(parid),0
                    , zmr.ReplaceAmrykany(ilosc.Replace(",", ".")), pid,zmr.ReplaceAmrykany(opis), cenaB.Replace(",", "."), ZAW_kolejnosc, zmr.ReplaceAmrykany(kolwydania));

                // Only a "wykonano" insert continues. Otherwise the bare error prefix is returned
                // and the header is untouched.
                if (!pb1.WykonajIIN(user, g, idurzadzenia, iqsql).Equals("wykonano")) { return "kelner_zamowienie_dodaj_pozycje-Błąd:"; }
                // The order header's kolwydania follows the course of the line just added.
                string qsql2 = string.Format(
   @"Update t set kolwydania={1} from dok_par_pos as t where t.parid={0}", zmr.ReplaceAmrykany(parid), zmr.ReplaceAmrykany(kolwydania));
                pb1.WykonajUPD(user, g, idurzadzenia, qsql2);
                // Same recalculation as kelner_zamowienie_zapisz over every line of the order. The
                // value update must follow the net price update.
                qsql2 = string.Format(
   @"Update t set ZDDOUT_CENA_N  =round(zddout_cena_B/(1+dbo.val(zSTVAT_ID)/100),2) from dok_par_pos_zawart as t where t.parid={0}", zmr.ReplaceAmrykany(parid));
                pb1.WykonajUPD(user, g, idurzadzenia, qsql2);

                qsql2 = string.Format(
@"Update t set ZAW_WARTOSC=round(ZDDOUT_CENA_N*Zddout_ilosc,2),ZDDOUT_WART_B=round(ZDDOUT_CENA_B*Zddout_ilosc,2) from dok_par_pos_zawart as t where t.parid={0}", zmr.ReplaceAmrykany(parid));
                pb1.WykonajUPD(user, g, idurzadzenia, qsql2);
                // Success echoes the order id, e.g. kelner_zamowienie_dodaj_pozycje:57.
                return "kelner_zamowienie_dodaj_pozycje:"+ parid;
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:kelner_zamowienie_dodaj_pozycje:" + wyjatek.ToString( ));
                return "kelner_zamowienie_dodaj_pozycje-Błąd:" + wyjatek.ToString( );
            }
        }

        [WebMethod]
        public string GetCenaB_plu(string user, string g, string idurzadzenia, string idk, string prod_plu)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "GetCenaB_plu")) { return "Błąd";} 
            String prod_id = "-1";
                    // isnull(...,-1) maps an unknown PLU to prod_id -1, which matches no product.
                    // The code then turns an empty result into "0" before asking for the price.
                    string usql = string.Format(
 @"Select top 1 prod_id from produkty where prod_id=isnull((select top 1 PRODUKTY_KODY_KAS.prod_id from PRODUKTY_KODY_KAS where PRODUKTY_KODY_KAS.Nr_w_kasie="
 + zmr.ReplaceAmrykany(prod_plu) + " and PRODUKTY_KODY_KAS.NR_KODU=0),-1)"); 
            try
            {
                string[] csDataField = { "prod_id" };
                string[] retcstr = pb1.SQL_Select(user, g, idurzadzenia, usql, csDataField);
                if (retcstr[0].Equals("")) { retcstr[0] = "0"; }
                pb1.dologuIU(user, g, idurzadzenia, "prod_id:GetCenaB_plu:" + retcstr[0]);
                prod_id = retcstr[0];
                // idk is passed through, so an empty idk makes GetCenaB use the device's till.
                return GetCenaB(user, g, idurzadzenia, idk, prod_id);
            }
            catch (Exception Wyjatek36)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB_plu:" + Wyjatek36.ToString( ));
                prod_id = "-2";
                return "Błąd";
            }
        }

        /// <summary>
        /// Builds a subquery over KONTRAHENCI_RABATY_CEN for price rules. With f3, rules are chosen
        /// by the countT condition text passed in WARuneknacountt. Otherwise they apply to customer
        /// kid directly, to its groups when no price-list name is set, to its price-list name, or
        /// to everyone. Both modes exclude quantity and value thresholds. The matching COUNTT is
        /// then read and wrapped into the returned text.
        /// </summary>
        string GetKrcTable_KONTRAHENCI4(string user, string g, string idurzadzenia, string kid,DateTime nadzień, DateTime nadzień1, DateTime nadzień2, DateTime nadzień3, int Godzina, bool f3, string WARuneknacountt)
        {
            string WARuneknac = "";
            string kolumny = "";
            if (f3)
            {
                WARuneknac = "(";
                WARuneknac = WARuneknac + " tkrc.countT " + WARuneknacountt;
                WARuneknac += " )";
                kolumny = "Tkrc.* from KONTRAHENCI_RABATY_CEN as Tkrc  with (nolock) where (" + WARuneknac + ")";
                kolumny += " and (Tkrc.ILOSC_GROD=0 and Tkrc.ILOSC_GRDO=0 and Tkrc.WARTOSC_GROD=0 and Tkrc.WARTOSC_GRDO=0)";
                kolumny += " order by Tkrc.prod_id desc,Tkrc.konh_id desc,Tkrc.grupaaso1 desc,Tkrc.grupaaso2 desc,Tkrc.grupaaso3 desc,Tkrc.grupaaso4 desc,Tkrc.grupaaso5 desc,Tkrc.grupaaso6 desc,Tkrc.grupaaso7 desc,Tkrc.id_gr_konh desc,Tkrc.id_gr_konh2 desc,TKRC.ID_GRKO_INSTR DESC,Tkrc.nazwaCennika desc,Tkrc.DzienTygodnia desc,Tkrc.DataOD desc,Tkrc.DataDO desc ";
            }
            else
            {
                WARuneknac = "(";
                WARuneknac = WARuneknac + "(Tkrc.konh_id=" + kid + " )";
                WARuneknac = WARuneknac + " or ((select top 1 't' from kontrahenci  with (nolock) where kontrahenci.id_gr_konh    =Tkrc.id_gr_konh    and kontrahenci.konh_id=" + kid + " )='t' and Tkrc.konh_id=0 and Tkrc.id_gr_konh<>0  AND (nazwaCennika=''   OR nazwaCennika IS NULL)  AND (Tkrc.nazwaCennika='' OR Tkrc.nazwaCennika IS NULL))";
                WARuneknac = WARuneknac + " or ((select top 1 't' from kontrahenci  with (nolock) where kontrahenci.id_gr_konh2   =Tkrc.id_gr_konh2   and kontrahenci.konh_id=" + kid + " )='t' and Tkrc.konh_id=0 and Tkrc.id_gr_konh2<>0 AND (nazwaCennika=''   OR nazwaCennika IS NULL)  AND (Tkrc.nazwaCennika='' OR Tkrc.nazwaCennika IS NULL))";
                WARuneknac = WARuneknac + " or ((select top 1 't' from kontrahenci  with (nolock) where kontrahenci.LCEN_NAZWA_ID=Tkrc.nazwaCennika and kontrahenci.konh_id=" + kid + " )='t' and Tkrc.konh_id=0 and Tkrc.id_gr_konh=0  and Tkrc.id_gr_konh2=0  AND (nazwaCennika<>'' AND NOT nazwaCennika IS NULL))";
                WARuneknac += " or (Tkrc.konh_id=0 and Tkrc.id_gr_konh=0 AND Tkrc.id_gr_konh2=0 and (Tkrc.nazwaCennika='' OR Tkrc.nazwaCennika IS NULL))";
                WARuneknac += " )";
                kolumny = "Tkrc.* from KONTRAHENCI_RABATY_CEN as Tkrc  with (nolock) where (" + WARuneknac + ")";
                // When nadzień and nadzień1 differ, a rule passes if its DataOD/DataDO window
                // covers nadzień or any other date that differs from it. When they are equal, only
                // nadzień is checked, and only if its year is after 2000, so a default DateTime
                // (year 1) disables the date filter.
                if (nadzień.Date != nadzień1.Date)
                {
                    kolumny += " and (";
                    kolumny = kolumny + " " + zmr.Dat2(user, g, idurzadzenia, nadzień.Date, "Tkrc.DataOD", "Tkrc.DataDO");
                    if (nadzień.Date != nadzień1.Date) { kolumny = kolumny + " OR " + zmr.Dat2(user, g, idurzadzenia, nadzień1.Date, "Tkrc.DataOD", "Tkrc.DataDO"); }
                    if (nadzień.Date != nadzień2.Date) { kolumny = kolumny + " OR " + zmr.Dat2(user, g, idurzadzenia, nadzień2.Date, "Tkrc.DataOD", "Tkrc.DataDO"); }
                    if (nadzień.Date != nadzień3.Date) { kolumny = kolumny + " OR " + zmr.Dat2(user, g, idurzadzenia, nadzień3.Date, "Tkrc.DataOD", "Tkrc.DataDO"); }
                    kolumny += ")";
                }
                else if (nadzień.Year > 2000) { kolumny = kolumny + " and " + zmr.Dat2(user, g, idurzadzenia, nadzień.Date, "Tkrc.DataOD", "Tkrc.DataDO"); }
                // Applies only for Godzina > 0. Rules with 0/0 hours always pass; others need
                // odgodziny ≤ Godzina ≤ dogodziny, so 14 passes a 12–16 rule.
                if (Godzina > 0)
                {
                    kolumny = kolumny + " and ((odgodziny=0 and dogodziny=0) or (odgodziny<=" + Godzina.ToString() + " and dogodziny>=" + Godzina.ToString() + "))";
                }
                // Mirrors the date filter. Day names come from ToString("dddd") in the current
                // culture, upper-cased, and must equal the stored DzienTygodnia text; an empty
                // DzienTygodnia always passes.
                if (nadzień.Date != nadzień1.Date)
                {
                    kolumny += " and (";
                    kolumny += " tkrc.DzienTygodnia='' ";
                    kolumny = kolumny + " or tkrc.DzienTygodnia='" + nadzień.ToString("dddd").ToUpper() + "' ";
                    if (nadzień.Date != nadzień1.Date) { kolumny = kolumny + " or tkrc.DzienTygodnia='" + nadzień1.ToString("dddd").ToUpper() + "' "; }
                    if (nadzień.Date != nadzień2.Date) { kolumny = kolumny + " or tkrc.DzienTygodnia='" + nadzień2.ToString("dddd").ToUpper() + "' "; }
                    if (nadzień.Date != nadzień3.Date) { kolumny = kolumny + " or tkrc.DzienTygodnia='" + nadzień3.ToString("dddd").ToUpper() + "' "; }
                    kolumny += " )";
                }
                else if (nadzień.Year > 2000)
                {
                    kolumny = kolumny + " and (tkrc.DzienTygodnia='' or tkrc.DzienTygodnia='" + nadzień.ToString("dddd").ToUpper() + "') ";
                }
                kolumny += " and (Tkrc.ILOSC_GROD=0 and Tkrc.ILOSC_GRDO=0 and Tkrc.WARTOSC_GROD=0 and Tkrc.WARTOSC_GRDO=0)";
                kolumny += " order by Tkrc.prod_id desc,Tkrc.konh_id desc,Tkrc.grupaaso1 desc,Tkrc.grupaaso2 desc,Tkrc.grupaaso3 desc,Tkrc.grupaaso4 desc,Tkrc.grupaaso5 desc,Tkrc.grupaaso6 desc,Tkrc.grupaaso7 desc,Tkrc.id_gr_konh desc,Tkrc.id_gr_konh2 desc,Tkrc.ID_GRKO_INSTR,Tkrc.nazwaCennika desc,Tkrc.DzienTygodnia desc,Tkrc.DataOD desc,Tkrc.DataDO desc ";
            }
            string WARuneknac2 = "";
            try
            {
                string[] cstr = { "COUNTT" };
                // Element 0 of the COUNTT result is taken, and a non-empty value is wrapped as "
                // IN (value)".
                WARuneknac2 = pb1.SQL_Select(user,g, idurzadzenia, kolumny, cstr)[0];
                if (!(WARuneknac2.Equals(""))) { WARuneknac2 = " IN (" + WARuneknac2 + ")"; }
                pb1.dologuIU(user, g, idurzadzenia, "WARuneknacountt3:" + WARuneknac2);
            }
            catch (Exception WyjatekIkryc) { WARuneknac2 = " IN (-1)"; pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:ID_CENNIKA_2:" + WyjatekIkryc.ToString( )); return "Błąd"; }
            return "(select top 9999999 Tkrc.* from KONTRAHENCI_RABATY_CEN as Tkrc  with (nolock) where  countt " + WARuneknac2 + ")";
        }

        // Cena podana przez aplikację: pusta albo liczba (z kropką lub przecinkiem).
        private static bool CzyCena(string cenaB)
        {
            // After commas become dots, the invariant culture accepts only an optional sign and
            // one decimal point. "12,5" and "-3" pass, while "1 200" and "1.200,50" (which becomes
            // 1.200.50) fail. A null cenaB throws on Equals.
            decimal cena;
            return cenaB.Equals("") || decimal.TryParse(cenaB.Replace(",", "."), System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out cena);
        }

        private string GetCenaB(string user, string g, string idurzadzenia,string idk, string prod_id)
        {
            // Resolves a gross price for prod_id as seen by customer idk. It tries the promotional
            // price list, then the customer's own list, then its parent list, and otherwise
            // returns "0". Database errors return "Błąd" or "Błąd-odczyt kontrahenta" in place of
            // a price.
            string res = "";
            string lcen_nazwa_id = "";
            // An empty idk falls back to the till linked to the calling device.
            if (idk.Equals(""))
            {
                idk = ID_KASY_Z_S_WAGI(user, g, idurzadzenia);
            }
            long idkNumer;
            // A non-numeric customer id stops here, before it reaches the SQL text.
            if (!long.TryParse(idk, out idkNumer)) return "Błąd-odczyt kontrahenta";
            string usql = string.Format(
@"Select top 1 lcen_nazwa_id from kontrahenci where konh_id={0}", idk);
            try
            {
                string[] csDataField = { "lcen_nazwa_id" };
                string[] retcstr = pb1.SQL_Select(user, g, idurzadzenia, usql, csDataField);
                lcen_nazwa_id = retcstr[0];
            pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:NAZWA("+ idk + "):" + lcen_nazwa_id);
            }
            catch (Exception error)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:nazwa:" + error.ToString( ));
                return "Błąd-odczyt kontrahenta";
            }
            pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:00:" + res);
            string CenaNadrzed = "";
            string CenaProm = "";
            // Promotional and parent list names come from the first CENNIKI row among the
            // customer's lists that T_CENNIKI_IDC_IN finds valid today.
            string sqlOKNjYkYqy = string.Format(@"Select top 1 [CennikNadrzedny],[CennikPromocyjny] from cenniki where id_cennika in {0}", T_CENNIKI_IDC_IN(user, g, idurzadzenia,System.DateTime.Now.Date, lcen_nazwa_id));
            try
            {
                string[] streturns = { "CennikNadrzedny", "CennikPromocyjny" };
                string[] retcstr = pb1.SQL_Select(user, g, idurzadzenia, sqlOKNjYkYqy, streturns);
                CenaNadrzed = retcstr[0];
                CenaProm = retcstr[1];
                pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:nad:" + CenaNadrzed + ".prom:" + CenaProm);
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:nadprom:" + wyjatek.ToString( ));
                return "Błąd";
            }

            // Each stage returns as soon as it finds a non-empty price; an empty result moves on
            // to the next list.
            if (!CenaProm.Equals(""))
            {
                string sqlOKNjYkYqyn = string.Format(@"Select top 1 cen_brutto from cenniki_zawart where PROD_ID={1} AND id_cennika in {0}", T_CENNIKI_IDC_IN(user, g, idurzadzenia,System.DateTime.Now.Date, CenaProm), prod_id);
                try
                {
                    string[] streturns = { "cen_brutto" };
                    string[] retcstr = pb1.SQL_Select(user, g, idurzadzenia, sqlOKNjYkYqyn, streturns);
                    res = retcstr[0];
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:cenaprom:" + res);
                }
                catch (Exception wyjatek)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:cenaprom:" + wyjatek.ToString( ));
                    return "Błąd";
                }
                if (!res.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:zwracam3:" + res);
                    return res;
                }
            }
            string sqlCena = string.Format(@"Select top 1 cen_brutto from cenniki_zawart where PROD_ID={1} AND id_cennika in {0}", T_CENNIKI_IDC_IN(user, g, idurzadzenia,System.DateTime.Now.Date, lcen_nazwa_id), prod_id);
            try
            {
                string[] streturns = { "cen_brutto" };
                string[] retcstr = pb1.SQL_Select(user, g, idurzadzenia, sqlCena, streturns);
                res = retcstr[0];
                pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:cenacenn:" + res);
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:cenacenn:" + wyjatek.ToString( ));
                return "Błąd";
            }
            if (!res.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:zwracam4:" + res);
                return res;
            }
            if (!(CenaNadrzed.Equals("")) && res.Equals(""))
            {
                string sqlCenaNadrzedna = string.Format(@"Select top 1 cen_brutto from cenniki_zawart where PROD_ID={1} AND id_cennika in {0}", T_CENNIKI_IDC_IN(user, g, idurzadzenia,System.DateTime.Now.Date, CenaNadrzed), prod_id);
                try
                {
                    string[] streturns = { "cen_brutto" };
                    string[] retcstr = pb1.SQL_Select(user, g, idurzadzenia, sqlCenaNadrzedna, streturns);
                    res = retcstr[0];
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:cenanad:" + res);
                }
                catch (Exception wyjatek)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:cenanad:" + wyjatek.ToString( ));
                    return "Błąd";
                }
                if (!res.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:zwracam5:" + res);
                    return res;
                }
            }
            // No price in any list yields "0", which kelner_zamowienie_dodaj_pozycje stores as a
            // zero gross price.
            return "0";
        }
        private string DODAJ_DOK_PAR2(string user, string g, string idurzadzenia, string Formaplatnosci)
        {
            if (pati2) { idurzadzenia = "30"; }
            // Creates a DOK_PAR header for the device's till and shop with the next document
            // number, and returns its DDOUT_ID or "Błąd" at any failure.
            try
            {
                string Kasa_id = ID_KASY_Z_S_WAGI(user, g, idurzadzenia);
                string sklepd = ID_SKLEPU(user, g, idurzadzenia, Kasa_id);
                string ndokumentu = "";
                string numernd = "";
                pb1.dologuIU(user, g, idurzadzenia, "DODAJ_DOK_PAR2");
                if (sklepd.Equals("Błąd")) {return "Błąd"; }
                // num_ndok receives the Get_Sql_numndok value, DDOUT_NUMER the Get_Sql_numerstr
                // value and RodzDok the Get_Sql_rodzdok value, all inserted unquoted.
                ndokumentu = zmi.Get_Sql_numndok(user, g, idurzadzenia, "dok_par", "", "", "", "", "", "0","","","");

                numernd = zmi.Get_Sql_numerstr(user, g, idurzadzenia, "dok_par", "", "", "", "", "", "0", "", "", "");

                string rodzdok = zmi.Get_Sql_rodzdok("dok_par");

                // The till id becomes KONH_ID and the shop id ID_SKLEPU, with STATUS_ID 1 and
                // MAGAZYN_ID 0. The payment description goes to fplat_nazwa_id, which
                // kelner_zakoncz_pos matches when it looks for today's header. Both dates come
                // from the server's getdate().
                string _11_sql = string.Format(@"
                                        Insert into [DOK_PAR](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,ID_SKLEPU,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,fplat_nazwa_id,RodzDok) 
                                        Values(
                                        getdate()
                                        ,getdate()
                                        ,'{0}'
                                        ,'{1}'
                                        ,'1'
                                        ,'0'
                                        ,{5}
                                        ,{6}
                                        ,'{4}'
,{7}
                                        )", zmr.ReplaceAmrykany(Kasa_id), zmr.ReplaceAmrykany(sklepd), System.DateTime.Now.Month.ToString(), System.DateTime.Now.Year.ToString(), zmr.ReplaceAmrykany(Formaplatnosci), numernd, ndokumentu, rodzdok);
                pb1.dologuIU(user, g, idurzadzenia, "DODAJ_DOK_PAR2:" + _11_sql);
                if (pb1.WykonajIIN_pusta(user, g, idurzadzenia, _11_sql).Equals("wykonano"))
                {
                    // The new id is read back as the newest header for this till, so this must run
                    // right after the insert.
                    string sqlz = @"SELECT top 1 DDOUT_ID FROM [DOK_PAR] where konh_id='" + zmr.ReplaceAmrykany(Kasa_id) + "' order by DDOUT_ID desc";
                    string[] k3 = { "DDOUT_ID" };
                    string[] ret = pb1.SQL_Select(user, g, idurzadzenia, sqlz, k3);
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "DODAJ_DOK_PAR2:ID:" + ret[0]);
                        return (ret[0]);
                    }
                    catch
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "DODAJ_DOK_PAR2:Błąd odczytu numeru dodanego pz (1029e)");
                        return ("Błąd");
                    }
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "DODAJ_DOK_PAR2:Błąd iin numeru dodanego pz (1029f)");
                    return ("Błąd");
                }
            }
            catch (Exception error2)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "DODAJ_DOK_PAR2:Błąd:" + error2.ToString( ));
                return "Błąd";
            }
        }

        string ID_KASY_Z_S_WAGI(string user, string g, string idurzadzenia)
        {
            if (pati2) { idurzadzenia = "30"; }
            if (mich2) { idurzadzenia = "11"; }
            string ret = "";
            // The till is the konh_id of the s_wagi row whose IDwagi equals the device id. No row,
            // an empty value or an exception all give "0".
            string Qsql = string.Format(@"Select top 1 konh_id from s_wagi where IDwagi=" + zmr.ReplaceAmrykany(idurzadzenia) + @"");
            try
            {
                string[] cstr = { "konh_id" };
                ret = pb1.SQL_Select(user, g, idurzadzenia, Qsql, cstr)[0];
                if (ret.Equals("")) { ret = "0"; }
                pb1.dologuIU(user, g, idurzadzenia, "ID_KASY_Z_S_WAGI:" + ret);
                return ret;
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:ID_KASY_Z_S_WAGI:" + wyjatek.ToString( ));
                return "0";
            }
        }



        string ID_SKLEPU(string user, string g, string idurzadzenia, string id_kasy)
        {
            if (pati2) { idurzadzenia = "30"; }
            string ret = "";
            // The shop is the customer whose konh_naz_skrot equals the till customer's
            // konh_platnik_kto. Empty results and exceptions give "0".
            string Qsql = string.Format(@"Select top 1 konh_id from kontrahenci where konh_naz_skrot=(select top 1 konh_platnik_kto from kontrahenci where konh_id=" + zmr.ReplaceAmrykany(id_kasy)  + @")");
            try
            {
                string[] cstr = { "konh_id" };
                ret = pb1.SQL_Select(user, g, idurzadzenia, Qsql, cstr)[0];
                if (ret.Equals("")) { ret = "0"; }
                pb1.dologuIU(user, g, idurzadzenia, "ID_SKLEPU:" + ret);
                return ret;
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:ID_SKLEPU:" + wyjatek.ToString( ));
                return "0";
            }
        }

        [WebMethod]
        public string Kelner_KPK_krok(string user, string g, string idurzadzenia, string parid, string id_poz,string krok,string tryb)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_krok_po_kroku-Błąd:"; }
                // Reads the product of one POS order line. If reading it fails, the position error
                // text is returned.
                string usqlid = string.Format(@"Select prod_id from [DOK_PAR_POS_ZAWART] as d  
                        where parid={0} and id_poz={1}
                        order by parid desc", zmr.ReplaceAmrykany(parid), zmr.ReplaceAmrykany(id_poz));
                string ProdId = "0";
                string[] k0 = { "prod_id" };
                string[] rk0 = pb1.SQL_Select(user, g, idurzadzenia, usqlid, k0);
                try { pb1.dologuIU(user, g, idurzadzenia, "pid:" + rk0[0]);ProdId = rk0[0]; } catch { ProdId = "0"; pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu pid"); return "Kelner_KPK_krok_opis-Błąd:pozycji"; }
                // An empty recipe id from zmi.Get_ID_RECEPTURY means the product has no recipe.
                string IdReceptury = zmi.Get_ID_RECEPTURY(user, g, idurzadzenia, pb1, "", "", ProdId);
                if (IdReceptury.Equals("")) { return "Kelner_KPK_krok_opis-Błąd:Brak receptury"; }
                string field = "opis";
                // tryb imgd or imgm, in any case, selects that column instead of opis, and the
                // tryb text itself goes into the SQL. Any other tryb falls back to opis.
                if (tryb.ToLower().Equals("imgd") || tryb.ToLower().Equals("imgm")) { field = tryb; }
                // krok is matched against nr_opisu. The krokow field of
                // kelner_panel_lista_zamowien_pozycje reports the highest nr_opisu for the
                // product's newest recipe.
                string usql = string.Format(@"Select {2} from [PRODUKTY_RECEPTURY_OPISY] as d   
                        where id_receptury={0} and nr_opisu={1}  
                        order by id_receptury desc",IdReceptury, zmr.ReplaceAmrykany(krok), field);
                string[] rk = { field };
                string[] opisrk = pb1.SQL_Select(user, g, idurzadzenia, usql, rk);
                // Returns the first value read. If reading it throws, the step error text is
                // returned instead.
                try { pb1.dologuIU(user, g, idurzadzenia, "oid:" + opisrk[0]);  return opisrk[0]; } catch { pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu oid"); return "Kelner_KPK_krok_opis-Błąd:";}
           }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Kelner_KPK_krok_opis:" + wyjatek.ToString( ));
                return "Kelner_KPK_krok_opis-Błąd:" + wyjatek.ToString( );
            }
        }
    }
}
