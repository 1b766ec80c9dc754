/*
 * Exposes ASMX web methods that a mobile client calls with user, g and a device id to read the
 * service log, list a shop's orders and their lines, check whether an order or an order template
 * already exists, and create orders. Every method in the order region first requires the dokdok
 * field to be non-empty and pb1.IsTokenOkIU to pass. Each then builds SQL text with string.Format,
 * splicing in values passed through zmr.ReplaceAmrykany or LiczbaSql, and hands it to pb1's select
 * or execute helpers. Failures are logged and returned as the marker strings "Brak init", "Błąd"
 * or "!pusta!" rather than as SOAP faults.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace welrotix
{
    public partial class ws_eodbiorca : System.Web.Services.WebService
    {
        #region "SYSTEM"
        /// <summary>
        /// Pobieranie logu
        /// </summary>
        [WebMethod]
        public string SYS_pl(string user, string g, string idurzadzenia, string h)
        {
            // Default result, returned unchanged whenever the key check below fails.
            string a = "";
            // Only an exact, case-sensitive match of h against the fixed key string releases the
            // log. Any other value falls through to the empty string, so the client cannot tell a
            // wrong key from an empty log.
            if (h.Equals("YOUR_LOG_ACCESS_KEY"))
            {
                // Whatever pb1.pobierzlog builds for this user and device is returned as is.
                return pb1.pobierzlog(user, g, idurzadzenia);
            }
            return a;
        }

        /// <summary>
        /// A direct pass-through to zms. Unlike the order methods, it does no dokdok or token check
        /// here.
        /// </summary>
        [WebMethod]
        public string SYS_rodzaj_z_ID_urzadzenia(string user, string g, string idurzadzenia)
        {
            return zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia);
        }

        /// <summary>
        /// Like the method above, a pass-through with no dokdok or token check.
        /// </summary>
        [WebMethod]
        public string SYS_Wersja(string user, string g, string idurzadzenia)
        {
            return zms.SYS_Wersja(user, g, idurzadzenia);
        }
        #endregion
        #region "Zamówienia"
        /// <summary>
        /// Lists up to 20 newest orders of one shop whose date lies in a client-given range. Both
        /// dates arrive as text, are parsed by zmr.ToDateTimeMMDDYYYY with '/', ':' and ',' as
        /// separators, and are logged raw and parsed so a bad client format can be traced.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Lista_Dta(string user, string g, string idurzadzenia, string sklep_skrot, string oddnia, string dodnia)
        {
            // This guard opens every order method. While dokdok is empty, the call is logged and
            // answered "Brak init" before any token check or query runs.
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                // A failed token check returns "Błąd" without writing its own log line here.
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta") == false) return "Błąd";
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta");
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:oddnia:" + oddnia);
                // A parse failure throws, and the catch below turns it into "Błąd".
                DateTime oddniaD = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:ODdnia:" + oddniaD.ToString());
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:dodnia:" + dodnia);
                DateTime dodniaD = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:DOdnia:" + dodniaD.ToString());
                // The shop is resolved by its short name, and an unknown name makes isnull yield
                // 0, so the filter becomes konh_id = 0. The {1} slot holds the condition zmr.Dat
                // builds on D.DATA for the two dates. TOP 20 with order by data desc keeps the
                // newest 20.
                string sql = string.Format(@"SELECT TOP 20
                        d.zam_id,d.data FROM dok_zam as d  
                        where 
                            d.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            and {1}                            
                        order by d.data desc", zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, oddniaD, "D.DATA", dodniaD));
                // These names fix which result columns pb1.SQL_SelectStr_pusta reads, in this
                // order.
                string[] zm = { "zam_id", "data" };
                // The list methods here all pass the same "#" and "!@$!" strings, so a client that
                // parses one list format can parse them all.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, zm, "#", "!@$!");
            }
            catch(Exception e)
            {
                // The full exception text, stack trace included, goes to the error log. The client
                // only sees "Błąd", whether parsing or the query failed.
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądZamowienia_Lista_Dta:" + e.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Pobranie listy zamówień
        /// </summary>
        [WebMethod]
        public string Zamowienia_Lista(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista") == false) return "Błąd";
                // Same query as Zamowienia_Lista_Dta, but the window is fixed on the server from
                // Today minus 250 days up to Today. With no dates from the client, it returns the
                // 20 newest orders in that span.
                string sql = string.Format(@"SELECT TOP 20
                        d.zam_id,d.data FROM dok_zam as d  
                        where 
                            d.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            and {1}                            
                        order by d.data desc", zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(-250), "D.DATA", System.DateTime.Today));
                string[] zm = { "zam_id", "data" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, zm, "#", "!@$!");
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądZamowienia_Lista:" + e.ToString());
                return "Błąd";
            }          
        }
        /// <summary>
        /// Builds an empty order form for one day. It returns every product with prod_on and
        /// ACT_mobile_sklep set whose production expression for that day evaluates to 0. Each row
        /// comes with id_poz 0 and blank quantities, operation and description, which the client
        /// fills in.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Lista_pozycje_dta(string user, string g, string idurzadzenia, string sklep_skrot, string dzien)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta"))
                {
                    return "Błąd";
                }
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta");
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta:oddnia:" + dzien);
                // Parsed with the same MM/DD/YYYY helper and separators as Zamowienia_Lista_Dta; a
                // parse failure ends in "Błąd".
                DateTime dzienD = zmr.ToDateTimeMMDDYYYY(dzien, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta:ODdnia:" + dzien.ToString());
                // The {1} slot is an SQL expression from zmi.CzyProdukujemyStrSW built for dzienD
                // and the alias "p", and only rows where it equals 0 are kept. Rows are ordered by
                // prod_numer_id, not by name.
                string sql = string.Format(@"SELECT 
                        p.prod_id
                        ,0 as id_poz
                        ,p.prod_naz_skrot+' '+p.prod_nazwa_id AS prod_naz_skrot
                        ,'' as ilosc1
                        ,'' as ilosc2
                        ,'' as sys_op
                        ,'' as opis
                        from produkty as p where 
                        p.prod_on<> 0 
                        and p.ACT_mobile_sklep<> 0 
                        and {1}=0
                        order by p.prod_numer_id", zmr.ReplaceAmrykany(sklep_skrot), zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, dzienD, "p"));
                // Same seven field names as Zamowienia_Lista_pozycje, so an empty form and an
                // existing order reach the client in one shape.
                string[] wyniki = { "prod_id", "id_poz", "prod_naz_skrot", "ilosc1", "ilosc2", "opis", "sys_op" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, wyniki, "#", "!@$!");
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądZamowienia_Lista_pozycje:" + e.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Returns the lines of one existing order. zam_id goes through LiczbaSql, so non-integer
        /// text throws and the call answers "Błąd".
        /// </summary>
        [WebMethod]
        public string Zamowienia_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string zam_id)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                if(!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje"))
                {
                    return "Błąd";
                }
                // The join to kontrahenci requires the order to belong to the shop named by
                // sklep_skrot, so a mismatching pair gives no rows. Quantities are rounded to 3
                // places, cast to text, and lose a ".000000" tail, so a cast text of 5.000000 is
                // returned as 5. opis is the first matching dok_zam_komentarze text for the same
                // order, product and position, or NULL when there is none.
                string sql = string.Format(@"SELECT 
                        dzz.prod_id
                        ,dzz.id_poz
                        ,p.prod_naz_skrot+' '+p.prod_nazwa_id AS prod_naz_skrot
                        ,replace(cast(round((dzz.ilosc1),3) as nvarchar),'.000000','') as ilosc1
                        ,replace(cast(round((dzz.ilosc2),3) as nvarchar),'.000000','') as ilosc2
                        ,'' as sys_op
                        ,(select top 1 TEKST1 from [dok_zam_komentarze] as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id  and dzk.id_Poz=dzz.id_Poz ) as opis
                        from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                        inner join kontrahenci as s on dz.konh_id = s.konh_id 
                        inner join produkty as p on dzz.prod_id=p.prod_id
                        where s.[konh_naz_skrot] = '{0}' 
                        and dz.zam_id={1}
                        and dzz.prod_id=p.prod_id
                        order by p.prod_naz_skrot", zmr.ReplaceAmrykany(sklep_skrot), LiczbaSql(zam_id));
                string[] wyniki = { "prod_id", "id_poz", "prod_naz_skrot", "ilosc1", "ilosc2","opis", "sys_op" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, wyniki, "#", "!@$!");
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądZamowienia_Lista_pozycje:" + e.ToString());
                return "Błąd";
            }            
        }

        /// <summary>
        /// Answers "ok" when an active order template exists for the shop on the day dniZam days
        /// ahead, and "!pusta!" otherwise. The template must also match the holiday flag, the
        /// shop's template kind and the group condition.
        /// </summary>
        [WebMethod]
        public string jest_Szablon(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dniZam, string czyswiateczne)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "jest_Szablon"))
            {
                return "Błąd";
            }
            try
            {
                int dni=0;
                // The day offset from zmr.varlong is added to Today. For example, an offset of 2
                // looks up templates for Today plus two days.
                dni = (zmr.varlong(dniZam)); // na ile dni do przodu chce mi się składać zamówienia
                pb1.dologuIU(user, g, idurzadzenia, "jest_Szablon:" + Sklep_skr);
                string grUż = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
                // dz.dzien is compared as text with what zmi.Conver_Szablony returns for the
                // target date. The template kind must equal the first kontrahenci_parametry value
                // for the same contractor, or 0 when it has none. The group condition grUż is
                // appended raw in slot {4}, so it must be empty or a fragment that continues the
                // WHERE clause.
                string sql = string.Format(@"SELECT top 1 'ok' as ok
                    from dok_zam_szablony as dz
                    where dz.czyswiateczne = {5}
                    and dz.dzien = '{2}'
                    and dz.ACTIVE <> 0
                    and dz.konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                    and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                    {4}
                    ", zmr.ReplaceAmrykany(Sklep_skr), "", zmi.Conver_Szablony(user, g, idurzadzenia, System.DateTime.Today.AddDays(dni), "0"),
                    "", grUż, LiczbaSql(czyswiateczne));
                string[] zm = { "ok" };
                string[] x = pb1.SQL_Select(user, g, idurzadzenia, sql, zm);
                // The first value is read inside its own try. An empty value and a failed read
                // both end as "!pusta!", so a missing row never surfaces as "Błąd".
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest_Szablon:" + x[0]);
                    if (!x[0].Equals(""))
                        return x[0];
                    else
                        return "!pusta!";
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:jest_Szablon:" + e.ToString());
                    return "!pusta!";
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:jest_Szablon:" + e.ToString());
                return "!pusta!";
            }
        }
        /// <summary>
        /// Returns the zam_id of an existing order for the shop on exactly Today plus dniZam, with
        /// the same holiday flag and group condition, or "!pusta!". This is the same lookup that
        /// opens mk_Dodaj_zam, so the client can check before creating.
        /// </summary>
        [WebMethod]
        public string jest_zam(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dniZam, string czyswiateczne)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "jest_zam"))
            {
                return "Błąd";
            }
            try
            {
                int dni = 0;
                dni = (zmr.varlong(dniZam)); // na ile dni do przodu chce mi się składać zamówienia
                pb1.dologuIU(user, g, idurzadzenia, "jest_zam:" + Sklep_skr);
                string grUż = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
                string sql = "";
                // The same date is passed as both bounds of zmr.Dat to limit the match to one day.
                // The group fragment {1} follows the date condition with no connector of its own
                // in the template, so it must carry its own leading operator.
                sql = string.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne={3}
                        ", zmr.ReplaceAmrykany(Sklep_skr)
                , grUż
                ,zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dni), "Dz.data", System.DateTime.Today.AddDays(dni))
                , LiczbaSql(czyswiateczne));
                string[] zm = { "zam_id" };
                string[] x = pb1.SQL_Select(user, g, idurzadzenia, sql, zm);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest_zam:" + x[0]);
                    if (!x[0].Equals(""))
                        return x[0];
                    else
                        return "!pusta!";
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:jest_zam:" + e.ToString());
                    return "!pusta!";
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:jest_zam:" + e.ToString());
                return "!pusta!";
            }
        }
        /// <summary>
        /// Creates the order for Today plus dniZam unless one already exists. It then picks the
        /// shop's default driver, inserts the dok_zam row, reads the new id back and adds a
        /// dok_zam_kierowcy row. It returns the order id, the execute helper's text, "!pusta!" or
        /// "Błąd".
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dniZam, string czyswiateczne)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam"))
            {
                return "Błąd";
            }
            try
            {
                int dni = 0;
                dni = (zmr.varlong(dniZam)); // na ile dni do przodu chce mi się składać zamówienia
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + Sklep_skr);
                string grUż = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
                string sql = "";
                sql = string.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne={3}
                        ", zmr.ReplaceAmrykany(Sklep_skr)
                , grUż
                , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dni), "Dz.data", System.DateTime.Today.AddDays(dni))
                ,LiczbaSql(czyswiateczne));
                string[] zm = { "zam_id" };
                string[] x = pb1.SQL_Select(user, g, idurzadzenia, sql, zm);
                // A found order's id is returned at once and nothing is inserted, so repeated
                // calls for the same day give the same order. If the read fails, the error is
                // logged and creation continues.
                try {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + x[0]);
                    if (!x[0].Equals(""))
                        return x[0];
                }
                catch(Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                }
                //teraz dodajemy szablon
                string ki1 = "";
                // The default driver is the first kontrahenci_kierowcy row for the shop with an
                // empty SZABLON, wyjazd 0 and the group condition. Its kier_id1 later fills every
                // driver slot.
                sql = string.Format(@"SELECT top 1 kier_id1 
                                    FROM kontrahenci_kierowcy as dz  
                                    where dz.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                    and dz.SZABLON=''
                                    and dz.wyjazd=0
                                    {1}
                                    ", zmr.ReplaceAmrykany(Sklep_skr), grUż);
                string[] zmki1 = { "kier_id1" };
                string[] kier = pb1.SQL_Select(user, g, idurzadzenia, sql, zmki1);
                try {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + ki1);
                    ki1 = kier[0];
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                }
                string zamdod = "";
                // The date is DATEADD(day, dni, getdate()), so it keeps the database server's
                // current time of day. Status is fixed at 1 and the group id comes from the
                // s_grupy_produkcyjne row whose Grupa_w_Zam equals GrupaProd, or 0. tryb is 3 when
                // the shop's contractor row has DOKRODZ_ID 4, and 1 otherwise. ZRODLO_IMPORTU
                // records the caller, e.g. user u1 on device d7 gives 'DZ1:user:u1urz:d7'.
                zamdod = string.Format(@"
                                Insert into [dok_zam](data,KONH_ID,STATUS_ID,[ID_GRPROD],czyswiateczne,ZRODLO_IMPORTU,tryb) 
                                Values(
                                DATEADD(day, {2}, getdate())
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{3}'),0)
                                ,{4}
                                ,{5}
                                ,isnull((select top 1 3 FROM kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot= '{0}' and DOKRODZ_ID=4),1)
                                )", zmr.ReplaceAmrykany(Sklep_skr), zmr.ReplaceAmrykany(Status), dni, zmr.ReplaceAmrykany(GrupaProd),LiczbaSql(czyswiateczne), "'DZ1:user:" + zmr.ReplaceAmrykany(user) + "urz:" + zmr.ReplaceAmrykany(idurzadzenia) + "'");
                string r1 = pb1.WykonajIIN_pusta(user, g, idurzadzenia, zamdod);
                // Only the exact text "wykonano" from WykonajIIN_pusta counts as success. Any
                // other text is returned to the client as is, with empty text mapped to "!pusta!".
                if (r1.Equals("wykonano")) //jeżeli wykonano to znaczy jest taki zamówienie w bazie
                {
                    // The new id is read back as the highest ZAM_ID for the shop and group,
                    // without a date filter. This relies on the row just inserted being the newest
                    // one for that shop and group.
                    sql = string.Format(@"SELECT top 1 ZAM_ID FROM DOK_ZAM as dz where 1=1 and dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0) ", zmr.ReplaceAmrykany(Sklep_skr));
                    sql += grUż;
                    sql += string.Format(@"order by ZAM_ID desc");
                    string[] zm1 = { "ZAM_ID" };
                    string[] zam11 = pb1.SQL_Select(user, g, idurzadzenia, sql, zm1);
                    try
                    {
                        string zam11s = zam11[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + zam11s);
                        //dopisujemy szablon
                        string dopszablon = string.Format(@"
                                        Insert into [dok_zam_kierowcy](zam_id,wyjazd,kier_id1,kier_id2,kier_id3,kier_id4,kier_id5,kier_id6,kier_id7,kier_id8) 
                                        Values(
                                        {0}
                                        ,0
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        )", zam11s, zmr.ReplaceAmrykany(ki1));
                        pb1.WykonajIIN_pusta(user, g, idurzadzenia, dopszablon);
                        // An empty id read is reported as "!pusta!" so the client never gets a
                        // blank success.
                        if (zam11s.Equals(""))
                        {
                            zam11s = "!pusta!";
                        }
                        return zam11s;
                    }
                    catch (Exception e)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zam:Błąd odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                        return "Błąd";
                    }
                }
                else
                {
                    if (r1.Equals(""))
                    {
                        r1 = "!pusta!";
                    }
                    return r1;
                }
            }
            catch(Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam:" + e.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Works like mk_Dodaj_zam, but the order date is a client MM/DD/YYYY text and no
        /// dok_zam_kierowcy row is written. The source tag is DZ2.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_dta(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dzien, string czyswiateczne)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta"))
            {
                return "Błąd";
            }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta");
                pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:oddnia:" + dzien);
                DateTime dzienD= zmr.ToDateTimeMMDDYYYY(dzien, '/', ':', ',');
                pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:ODdnia:" + dzien.ToString());
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:" + Sklep_skr);
                string grUż = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
                string sql = "";
                // dzienD is passed as both bounds of zmr.Dat, so an existing order on that one day
                // is returned instead of a new one.
                sql = string.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne={3}
                        ", zmr.ReplaceAmrykany(Sklep_skr)
                , grUż
                , zmr.Dat(user, g, idurzadzenia, dzienD, "Dz.data", dzienD)
                ,LiczbaSql(czyswiateczne));
                string[] zm = { "zam_id" };
                string[] x = pb1.SQL_Select(user, g, idurzadzenia, sql, zm);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + x[0]);
                    if (!x[0].Equals(""))
                        return x[0];
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                }

                string zamdod = "";
                // The date is written as the 'yyyy-MM-dd HH:mm:ss' text of dzienD, so any time
                // part from parsing is stored too, unlike DATEADD on the server clock in
                // mk_Dodaj_zam.
                zamdod = string.Format(@"
                                Insert into [dok_zam](data,KONH_ID,STATUS_ID,[ID_GRPROD],czyswiateczne,ZRODLO_IMPORTU,tryb) 
                                Values(
                                '{2}'
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{3}'),0)
                                ,{4}
                                ,{5}
                                ,isnull((select top 1 3 FROM kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot= '{0}' and DOKRODZ_ID=4),1)
                                )", zmr.ReplaceAmrykany(Sklep_skr), zmr.ReplaceAmrykany(Status), dzienD.ToString("yyyy-MM-dd HH:mm:ss"), zmr.ReplaceAmrykany(GrupaProd), LiczbaSql(czyswiateczne), "'DZ2:user:" + zmr.ReplaceAmrykany(user) + "urz:" + zmr.ReplaceAmrykany(idurzadzenia) + "'");
                string r1 = pb1.WykonajIIN_pusta(user, g, idurzadzenia, zamdod);
                if (r1.Equals("wykonano"))
                {
                    // Read back by the highest ZAM_ID for the shop and group, as in mk_Dodaj_zam.
                    sql = string.Format(@"SELECT top 1 ZAM_ID FROM DOK_ZAM as dz where 1=1 and dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0) ", zmr.ReplaceAmrykany(Sklep_skr));
                    sql += grUż;
                    sql += string.Format(@"order by ZAM_ID desc");
                    string[] zm1 = { "ZAM_ID" };
                    string[] zam11 = pb1.SQL_Select(user, g, idurzadzenia, sql, zm1);
                    try
                    {
                        string zam11s = zam11[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:" + zam11s);
                        if (zam11s.Equals(""))
                        {
                            zam11s = "!pusta!";
                        }
                        return zam11s;
                    }
                    catch (Exception e)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                        
                        return "Błąd";
                    }
                }
                else
                {
                    if (r1.Equals(""))
                    {
                        r1 = "!pusta!";
                    }
                    return r1;
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_dta:" + e.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Works like mk_Dodaj_zam_dta, but the day arrives as YYYYMMDD text parsed by
        /// zmr.ToDateTimeYYYYMMDD. The source tag is DZ_sw.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_sw(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dzienYYYYMMDD, string czyswiateczne)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_sw"))
            {
                return "Błąd";
            }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + Sklep_skr);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:dzienYYYYMMDD:" + dzienYYYYMMDD);
                DateTime dzien = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
                string grUż = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
                string sql = "";
                // The existence check uses dzien.Date, which drops any time part, for both bounds.
                // The insert below writes dzien itself, with whatever time it holds.
                sql = string.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT ='{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne={3}
                        ", zmr.ReplaceAmrykany(Sklep_skr)
                , grUż
                , zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.data", dzien.Date)
                , LiczbaSql(czyswiateczne));
                string[] zm = { "zam_id" };
                string[] x = pb1.SQL_Select(user, g, idurzadzenia, sql, zm);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + x[0]);
                    if (!x[0].Equals(""))
                        return x[0];
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                }
                string zamdod = "";
                zamdod = string.Format(@"
                                Insert into [dok_zam](data,KONH_ID,STATUS_ID,[ID_GRPROD],czyswiateczne,ZRODLO_IMPORTU,tryb) 
                                Values(
                                '{2}'
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{3}'),0)
                                ,{4}
                                ,{5}
                                ,isnull((select top 1 3 FROM kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot= '{0}' and DOKRODZ_ID=4),1)
                                )", zmr.ReplaceAmrykany(Sklep_skr), zmr.ReplaceAmrykany(Status), dzien.ToString("yyyy-MM-dd HH:mm:ss"), zmr.ReplaceAmrykany(GrupaProd), LiczbaSql(czyswiateczne), "'DZ_sw:user:" + zmr.ReplaceAmrykany(user) + "urz:" + zmr.ReplaceAmrykany(idurzadzenia) + "'");
                string r1 = pb1.WykonajIIN_pusta(user, g, idurzadzenia, zamdod);
                if (r1.Equals("wykonano"))
                {
                    // The new id is again taken as the highest ZAM_ID for the shop and group,
                    // without a date filter.
                    sql = string.Format(@"SELECT top 1 ZAM_ID FROM DOK_ZAM as dz where 1=1 and dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0) ", zmr.ReplaceAmrykany(Sklep_skr));
                    sql += grUż;
                    sql += string.Format(@"order by ZAM_ID desc");
                    string[] zm1 = { "ZAM_ID" };
                    string[] zam11 = pb1.SQL_Select(user, g, idurzadzenia, sql, zm1);
                    try
                    {
                        string zam11s = zam11[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + zam11s);
                        if (zam11s.Equals(""))
                        {
                            zam11s = "!pusta!";
                        }
                        return zam11s;
                    }
                    catch (Exception e)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + e.ToString());

                        return "Błąd";
                    }

                }
                else
                {
                    if (r1.Equals(""))
                    {
                        r1 = "!pusta!";
                    }
                    return r1;
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam:" + e.ToString());
                return "Błąd";
            }
        }
        #endregion

        /// <summary>
        /// Normalises integer text before it is spliced into SQL: long.Parse with
        /// NumberStyles.Integer allows surrounding whitespace and a leading sign. For example, "
        /// +42 " becomes "42" and "-7" stays "-7". Non-integer text throws FormatException, a value
        /// outside the long range throws OverflowException, and null throws ArgumentNullException.
        /// Each caller catches these and answers "Błąd" or "!pusta!".
        /// </summary>
        private static string LiczbaSql(string wartosc)
        {
            return long.Parse(wartosc, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }
    }
}
