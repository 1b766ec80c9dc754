/*
 * Exposes web methods that a client calls with user, g and idurzadzenia to list store orders and
 * their lines, to check for templates and orders, and to create orders in dok_zam. Most methods
 * first call pb1.IsTokenOkIU and return "Błąd" when it fails. They then build SQL text with
 * String.Format, passing text inputs through zmr.ReplaceAmrykany and numeric ones through
 * LiczbaSql, and run it through pb1 helpers. The creation methods first look for an existing order
 * for the same store, day and filters and return its id; only when none is found do they insert a
 * row and read back its ZAM_ID. Exceptions are logged and turned into "Błąd" or an empty string
 * instead of being thrown to the client.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Services;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Data.OleDb;
namespace welrotix
{
    /// <summary>
    /// Summary description for ws_ekierowca
    /// </summary>
    public partial class ws_ekierowca : System.Web.Services.WebService
    {
        //POMOCNICZE-------------------------------------------------------------------------------------------------------------
        #region ws_user
        [WebMethod]
        public string SYS_pl(string user, string g, string idurzadzenia, string h)
        {
            // SYS_pl makes no token check: it returns an empty string unless h matches the fixed
            // key text exactly. The string.Equals comparison is ordinal and case-sensitive, and a
            // null h throws here.
            if (!h.Equals("<SYS_PL_KEY>")) return "";
            return pb1.pobierzlog(user, g,idurzadzenia);
        }
        [WebMethod]
        public string SYS_rodzaj_z_ID_urzadzenia(string user, string g, string idurzadzenia)
        {
            // Delegates straight to zms without a token check or logging, like SYS_Wersja below.
            return zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia);
        }

        [WebMethod]
        public string SYS_Wersja(string user, string g, string idurzadzenia)
        {return zms.SYS_Wersja(user, g, idurzadzenia); }
        #endregion
        //ZAMOWIENIA-------------------------------------------------------------------------------------------------------------
        #region Zamw
        private static string LiczbaSql(string wartosc)
        {
            // Turns any input into a decimal integer string so it can be placed unquoted in SQL.
            // For example "12" gives "12" and "-5" gives "-5", while "abc", "1.5", empty, null or
            // a value beyond the long range give "0".
            long liczba;
            return long.TryParse(wartosc, out liczba) ? liczba.ToString() : "0";
        }
        /// <summary>
        /// Returns at most 20 newest orders of one store whose data falls in the range built from
        /// the two given date strings.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Lista_Dta(string user, string g, string idurzadzenia, string sklep_skrot, string oddnia,string dodnia)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta") == false) return "Błąd";
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta");
                // The raw text and the parsed DateTime are both logged, so a wrong parse can be
                // traced by comparing the two lines.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:oddnia:" + oddnia);
                DateTime xoddnia = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:ODdnia:" + xoddnia.ToString());

                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:dodnia:" + dodnia);
                DateTime xdodnia = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:DOdnia:" + xdodnia.ToString());

                // The store is resolved from its short name to KONH_ID; isnull turns a missing
                // store into konh_id=0. {1} is the date condition that zmr.Dat builds on D.DATA
                // for the two parsed dates.
                String sql = String.Format(@"SELECT TOP 20
                        d.zam_id,d.data FROM dok_zam as d  
                        where 
                            d.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            and {1}                            
                        order by d.data desc",
                       zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, xoddnia, "D.DATA", xdodnia));
                // Names the columns, in this order, that SQL_SelectStr_pusta puts into the
                // returned text.
                String[] rtn = new String[] { "zam_id", "data" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, rtn, "#", "!@$!");
            }
            catch (Exception ex)
            {
                // Exceptions here go to dologuIU, not to dologuBłądIU, and the client only
                // receives "Błąd".
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:Zamowienia_Lista_Dta:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Same query as Zamowienia_Lista_Dta, but with a fixed window from 250 days before today
        /// up to today and no logging on success.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Lista(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista") == false) return "Błąd";
                String sql = String.Format(@"SELECT TOP 20
                        d.zam_id,d.data FROM dok_zam as d  
                        where 
                            d.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            and {1}                            
                        order by d.data desc",
                       zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(-250), "D.DATA", DateTime.Today));
                String[] rtn = new String[] { "zam_id", "data" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, rtn, "#", "!@$!");
            }
            catch (Exception ex)
            {
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:Zamowienia_Lista:" + ex.ToString());
                return "Błąd";
            }
          }
        /// <summary>
        /// Lists order-entry rows for a day rather than an existing order. It returns the products
        /// that are switched on and enabled for mobile stores and for which the expression from
        /// zmi.CzyProdukujemyStrSW for that day equals 0.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Lista_pozycje_dta(string user, string g, string idurzadzenia, string sklep_skrot,  string dzien,  string dodnia)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta") == false) return "Błąd";
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta");
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta:oddnia:" + dzien);
                DateTime xoddnia = zmr.ToDateTimeMMDDYYYY(dzien, '/', ':', ',');
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta:ODdnia:" + xoddnia.ToString());
                // Quantity, comment and sys_op columns are blank and id_poz is 0, so each row
                // looks like an empty order line. The rows are ordered by prod_numer_id.
                String sql = String.Format(@"SELECT 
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
                        order by p.prod_numer_id",
                       zmr.ReplaceAmrykany(sklep_skrot), zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, xoddnia, "p"));
                // Uses the same rtn array as Zamowienia_Lista_pozycje, so both methods return rows
                // of one shape.
                String[] rtn = new String[] { "prod_id", "id_poz", "prod_naz_skrot", "ilosc1", "ilosc2", "opis", "sys_op" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, rtn, "#", "!@$!");
            }
            catch (Exception ex)
            {
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:Zamowienia_Lista_pozycje:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Returns the lines of one order, identified by zam_id, and only when that order belongs
        /// to the store with the given short name.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string zam_id)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje") == false) return "Błąd";
                // Quantities are rounded to 3 places and cast to text; a '.000000' suffix is
                // stripped, so "5.000000" becomes "5". opis is the first comment for the same
                // zam_id, prod_id and id_poz, or NULL when there is none.
                String sql = String.Format(@"SELECT 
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
                        order by p.prod_naz_skrot"
                       , zmr.ReplaceAmrykany(sklep_skrot), LiczbaSql(zam_id));
                String[] rtn = new String[] { "prod_id", "id_poz", "prod_naz_skrot", "ilosc1", "ilosc2", "opis", "sys_op" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, rtn, "#", "!@$!");
                
            }
            catch (Exception ex)
            {
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:Zamowienia_Lista_pozycje:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Answers "ok" when an active template exists for the store on today plus dniZam days,
        /// else "".
        /// </summary>
        [WebMethod]
        public string jest_Szablon(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dniZam, string czyswiateczne)
        {
            // The token check is outside the try, so only a failed check returns "Błąd"; every
            // later error returns "".
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "jest_Szablon") == false) return "Błąd";
            try
            {
                // dniZam is a day offset from today, for example "2" targets the day after
                // tomorrow.
                int idniZam = 0;idniZam = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "jest_Szablon:" + Sklep_skr);
                // filtrgrupa is inserted as {4} straight after the last condition with no "and" in
                // the template, so it has to be empty or start with its own connective.
                String filtrgrupa = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));

                // The template must match the store, the holiday flag, the day value from
                // zmi.Conver_Szablony and the template kind from the store's first
                // kontrahenci_parametry row, or 0 when the store has none.
                String sql = String.Format(@"SELECT top 1 'ok' as ok
                    from dok_zam_szablony as dz
                    where dz.czyswiateczne = {5}
                    and dz.dzien = '{2}'
                    and dz.ACTIVE <> 0
                    and dz.konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                    and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                    {4}
                    "
                      , zmr.ReplaceAmrykany(Sklep_skr), "", zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(idniZam), "0"), ""
                      , filtrgrupa,LiczbaSql(czyswiateczne));
                String[] rtn = new String[] { "ok" };
                String[] opis = pb1.SQL_Select(user, g, idurzadzenia, sql, rtn);
                try
                {
                    // When opis is null or has no element, opis[0] throws and the inner catch logs
                    // it and returns "".
                    pb1.dologuIU(user, g, idurzadzenia, "jest_Szablon:" + opis[0]);
                    if (opis[0].Equals("")==false)return opis[0];else return "";
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:jest_Szablon:" + ex.ToString());
                    return "";
                }
            }
                
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:jest_Szablon:" + ex.ToString());
                return "";
            }


        }
        /// <summary>
        /// Returns the zam_id of the store's first order on today plus dniZam days with the
        /// matching group and holiday flag, or "".
        /// </summary>
        [WebMethod]
        public string jest_zam(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status,string dniZam, string czyswiateczne)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "jest_zam") == false) return "Błąd";
            try
            {
                int idniZam = 0;idniZam = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "jest_zam:" + Sklep_skr);
                String filtrgrupa = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));

                // zmr.Dat gets the same date for both ends, which limits the match to that single
                // day.
                String sql = String.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne={3}
                        "
                       , zmr.ReplaceAmrykany(Sklep_skr), filtrgrupa, zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(idniZam), "Dz.data", DateTime.Today.AddDays(idniZam)),LiczbaSql(czyswiateczne));
                String[] rtn = new String[] { "zam_id" };
                String[] opis = pb1.SQL_Select(user, g, idurzadzenia, sql, rtn);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest_zam:" + opis[0]);
                    if (opis[0].Equals("")==false) return opis[0]; else return "";
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:jest_zam:" + ex.ToString());
                    return "";
                }
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:jest_zam:" + ex.ToString());
                return "";
            }

        }
        
        /// <summary>
        /// Returns the id of an existing order for the store, day and filters, or creates one with
        /// a matching dok_zam_kierowcy row and returns the new id.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dniZam, string rodzajzam, string ZRODLO_IMPORTU)
        {
            // xkierownik starts empty, so the driver lookup below always runs; it holds the
            // default driver id copied into the new driver row.
            string xkierownik = "";
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam") == false) return "Błąd";
            try
            {
                int idniZam = 0;idniZam = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + Sklep_skr);
                String filtrgrupa = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));//grupa
                // The combined group and holiday filter is reused in the existing-order check, the
                // driver lookup and the read-back of the new id, so all three see the same rows.
                filtrgrupa = filtrgrupa + zms.SYS_WAR_swia(user, g, idurzadzenia, "dz.czyswiateczne", zmr.ReplaceAmrykany(rodzajzam));
                // id_sw is the value written into czyswiateczne of the new order.
                String id_sw=zms.SYS_RodZamID(user, g, idurzadzenia, zmr.ReplaceAmrykany(rodzajzam));
                String sql = String.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        "
                       , zmr.ReplaceAmrykany(Sklep_skr), filtrgrupa, zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(idniZam), "Dz.data", DateTime.Today.AddDays(idniZam)),"");
                // When this program setting reads "1", an order only counts as existing if it has
                // the same ZRODLO_IMPORTU. Orders from different import sources on one day then
                // stay separate.
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia,"psp2000!").Equals("1"))
                {
                    sql=sql+" and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(ZRODLO_IMPORTU)+"'";

                }
                
                String[] rtn = new String[] { "zam_id" };
                String[] opis = pb1.SQL_Select(user, g, idurzadzenia, sql, rtn);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + opis[0]);
                    // An existing order ends the method with its id and nothing is inserted. A
                    // missing result is logged in the catch and creation continues.
                    if (opis[0].Equals("")==false) return opis[0];
                    
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
                }
                if (xkierownik.Equals(""))
                {
                    // The driver query reuses the alias dz, so the filtrgrupa conditions apply to
                    // kontrahenci_kierowcy. It takes the first row with an empty SZABLON and
                    // wyjazd 0.
                    String sqlmk = String.Format(@"SELECT top 1 kier_id1 
                                    FROM kontrahenci_kierowcy as dz  
                                    where dz.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                    and dz.SZABLON=''
                                    and dz.wyjazd=0
                                    {1}
                                    "
                           , zmr.ReplaceAmrykany(Sklep_skr), filtrgrupa);

                    String[] rtnmk = new String[] { "kier_id1" };
                    String[] opismk = pb1.SQL_Select(user, g, idurzadzenia, sqlmk, rtnmk);
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + xkierownik);
                        // When no driver row exists, the index throws, the catch logs it, and
                        // xkierownik stays empty.
                        xkierownik = opismk[0];
                    }
                    catch (Exception ex)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
                    }
                }
               //jak niema to dodaj
                String sql2 = "";
                // The new order is dated today plus idniZam days through DATEADD on getdate(), so
                // it keeps the current time of day. STATUS_ID is always 1, and the group id comes
                // from Grupa_w_Zam or 0. tryb is 3 when the store has DOKRODZ_ID 4 and 1
                // otherwise.
                sql2 = String.Format(@"
                                Insert into [dok_zam](data,KONH_ID,STATUS_ID,[ID_GRPROD],czyswiateczne,ZRODLO_IMPORTU,tryb) 
                                Values(
                                DATEADD(day, {2}, getdate())
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{3}'),0)
                                ,{4}
                                ,{5}
                                ,isnull((select top 1 3 FROM kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot= '{0}' and DOKRODZ_ID=4),1)
                                )", zmr.ReplaceAmrykany(Sklep_skr), zmr.ReplaceAmrykany(Status), idniZam, zmr.ReplaceAmrykany(GrupaProd), id_sw, "'"+zmr.ReplaceAmrykany(ZRODLO_IMPORTU)+"'");
                
                // WykonajIIN_pusta answers "wykonano" on success; any other text is passed back to
                // the caller unchanged.
                String wynik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, sql2);
                if (wynik.Equals("wykonano"))
                {
                    // Reads back the highest ZAM_ID for this store, import source and filter, and
                    // takes it as the id of the order just inserted.
                    String sql3 = String.Format(@"SELECT top 1 ZAM_ID FROM DOK_ZAM as dz where ZRODLO_IMPORTU='{0}' and dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{1}'),0)"
                           , zmr.ReplaceAmrykany(ZRODLO_IMPORTU), zmr.ReplaceAmrykany(Sklep_skr));
                    sql3 = sql3 + filtrgrupa;
                    sql3 = sql3 + String.Format("order by ZAM_ID desc");
                    String[] rtn2 = new String[] { "ZAM_ID" };
                    String[] opis2 = pb1.SQL_Select(user, g, idurzadzenia, sql3, rtn2);
                    try
                    {
                        String xidzam = opis2[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + xidzam);
                        // With no default driver, "0" goes into every driver slot.
                        if (xkierownik.Equals(""))xkierownik = "0";
                        // One driver row with wyjazd 0 is written, with the same driver id in all
                        // eight kier_id columns.
                        String sql4 = String.Format(@"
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
                                        )", xidzam, zmr.ReplaceAmrykany(xkierownik));
                        String wynik2 = pb1.WykonajIIN_pusta(user, g, idurzadzenia, sql4);
                        // If this insert fails, the order row inserted above stays in place and
                        // the caller receives the helper's result text instead of an id.
                        if (wynik2.Equals("wykonano") == false) return wynik2;
                        return xidzam;
                    }
                    catch (Exception ex)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zam:Błąd odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
                        return "Błąd";
                    }
                }
                else
                    return wynik;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Same lookup-or-create flow as mk_Dodaj_zam, but for an explicit day given as YYYYMMDD
        /// text, with czyswiateczne taken as a number and no driver row written.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_sw(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dzienYYYYMMDD, string czyswiateczne, string ZRODLO_IMPORTU)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_sw") == false) return "Błąd";
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + Sklep_skr);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:dzienYYYYMMDD:" + dzienYYYYMMDD);
                // Only dzien.Date is used in the lookup, so both ends of the zmr.Dat range are the
                // same day.
                DateTime dzien=zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
                String filtrgrupa = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));


                 string sql = String.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT ='{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne={3}
                        "
                       , zmr.ReplaceAmrykany(Sklep_skr), filtrgrupa, zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.data", dzien.Date), LiczbaSql(czyswiateczne));
                 // The same program setting as in mk_Dodaj_zam makes ZRODLO_IMPORTU part of the
                 // existing-order check.
                 if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp2000!").Equals("1"))
                 {
                     sql = sql + " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(ZRODLO_IMPORTU) + "'";

                 }

                 String[] rtn = new String[] { "zam_id" };
                String[] opis98 = pb1.SQL_Select(user, g, idurzadzenia, sql, rtn);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + opis98[0]);
                    // An existing order's id is returned at once; a missing result is only logged
                    // and creation continues.
                    if (opis98[0].Equals("")==false) return opis98[0];
                    
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
                }
                //jak niema to dodaj
                String sql2 = "";


                // data is written as a quoted literal in yyyy-MM-dd HH:mm:ss form taken from
                // dzien, not computed from getdate(). The holiday flag goes through LiczbaSql, so
                // invalid text stores 0.
                sql2 = String.Format(@"
                                Insert into [dok_zam](data,KONH_ID,STATUS_ID,[ID_GRPROD],czyswiateczne,ZRODLO_IMPORTU,tryb) 
                                Values(
                                '{2}'
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{3}'),0)
                                ,{4}
                                ,{5}
                                ,isnull((select top 1 3 FROM kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot= '{0}' and DOKRODZ_ID=4),1)
                                )", zmr.ReplaceAmrykany(Sklep_skr), zmr.ReplaceAmrykany(Status), dzien.ToString("yyyy-MM-dd HH:mm:ss"), zmr.ReplaceAmrykany(GrupaProd), LiczbaSql(czyswiateczne), "'" + zmr.ReplaceAmrykany(ZRODLO_IMPORTU) + "'");


                String wynik2 = pb1.WykonajIIN_pusta(user, g, idurzadzenia, sql2);
                if (wynik2.Equals("wykonano"))
                {
                    // Reads back the highest matching ZAM_ID, the same way as in mk_Dodaj_zam.
                    String sql3 = String.Format(@"SELECT top 1 ZAM_ID FROM DOK_ZAM as dz where  ZRODLO_IMPORTU='{0}' and dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{1}'),0)"
                           , zmr.ReplaceAmrykany(ZRODLO_IMPORTU), zmr.ReplaceAmrykany(Sklep_skr));
                    sql3 = sql3 + filtrgrupa;
                    sql3 = sql3 + String.Format("order by ZAM_ID desc");
                    String[] rtn2 = new String[] { "ZAM_ID" };
                    String[] opis2 = pb1.SQL_Select(user, g, idurzadzenia, sql3, rtn2);
                    try
                    {
                        String xidzam = opis2[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_sq:" + xidzam);
                        // An empty read-back is reported as "!pusta!", so the caller can tell it
                        // apart from a lookup that returned "".
                        if (xidzam.Equals("")) xidzam = "!pusta!";

                        return xidzam;
                    }
                    catch (Exception ex)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
                        return "Błąd";
                    }
                }
                else
                    return wynik2;
            }
            catch (Exception ex)
            {
                // Any other failure is logged to the error log and answered with "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_sw:" + ex.ToString());
                return "Błąd";
            }
        }
        #endregion
    }

    
}
