/*
 * Exposes ASMX web methods through which a shop device lists, checks and creates orders in dok_zam
 * and reads contractor data; every method takes user, g and idurzadzenia and answers with a
 * string. Most methods first call pb1.IsTokenOkIU, then build SQL text in which text inputs pass
 * through zmr.ReplaceAmrykany, ids and flags through LiczbaCalkowitaSql and date ranges through
 * zmr.Dat, and run it through pb1. Answers are serialized rows, a single value, or the sentinels
 * "Błąd" and "!pusta!", and failures are logged with pb1.dologuBłądIU. When setup value psp1175 is
 * "1", the order queries keep only rows whose ZRODLO_IMPORTU equals the source label built from
 * user and g. That is the same label the two mk_Dodaj methods write into the orders they insert,
 * and they insert only after a day lookup finds nothing.
 */
using welrotix;
using System;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace welrotix
{
    public partial class ws_esklep : System.Web.Services.WebService
    {

        /// <summary>
        /// Returns the KartotekaKH value of the first contractor whose short name matches
        /// konh_skrot. Unlike the order methods it runs without a token check, and it passes empty
        /// separators to SQL_SelectStr_pusta because only one column of one row is read.
        /// </summary>
        [WebMethod]
        public string SYS_katoteka_kontrahenta(string user, string g, string idurzadzenia, string konh_skrot)
        {
            try
            {
                // The short name goes through zmr.ReplaceAmrykany before it is placed between
                // quotes, the same treatment every text value in this class gets before it is
                // embedded in SQL.
                string q = string.Format(@"SELECT TOP 1 KartotekaKH from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'", zmr.ReplaceAmrykany(konh_skrot));
                // The names in tabela tell SQL_SelectStr_pusta which result columns to emit, so
                // they must match the SELECT list.
                string[] tabela = { "KartotekaKH" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, q, tabela, "", "");
            }
            catch (Exception e)
            {
                // Any exception is logged with its full text and answered with the plain "Błąd"
                // marker rather than rethrown.
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądZamowienia_Lista_Dta:" + e.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Returns pb1.pobierzlog's log only when h equals the fixed key string. There is no token
        /// check here.
        /// </summary>
        [WebMethod]
        public string SYS_pl(string user, string g, string idurzadzenia, string h)
        {
            // Equals is called on h, so a null h throws instead of reaching the empty answer.
            if (!h.Equals("SYS_PL_KEY_PLACEHOLDER"))
            {
                // A wrong key gives an empty string and writes nothing to the log.
                return "";
            }
            else
            {
                return pb1.pobierzlog(user, g, idurzadzenia);
            }
        }
        /// <summary>
        /// Plain pass-through to zms with no token check and no try, so any exception from zms
        /// reaches the caller.
        /// </summary>
        [WebMethod]
        public string SYS_rodzaj_z_ID_urzadzenia(string user, string g, string idurzadzenia)
        {
            return zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia);
        }
        /// <summary>
        /// Same pass-through pattern as SYS_rodzaj_z_ID_urzadzenia.
        /// </summary>
        [WebMethod]
        public string SYS_Wersja(string user, string g, string idurzadzenia)
        {
            return zms.SYS_Wersja(user, g, idurzadzenia);
        }
        /// <summary>
        /// Returns up to 20 newest orders (zam_id, data) of the shop named by sklep_skrot within
        /// the oddnia..dodnia range. Both dates are parsed by zmr.ToDateTimeMMDDYYYY with '/', ':'
        /// and ',' as separators.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Lista_Dta(string user, string g, string idurzadzenia, string sklep_skrot, string oddnia, string dodnia)
        {
            try
            {
                // A failed token check returns "Błąd" before any logging or query. The check sits
                // inside the try, so an exception thrown by it is also logged and answered "Błąd".
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta") == false) return "Błąd";
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta");
                // Each raw date is logged next to its parsed value, so a client date that parses
                // into the wrong day can be matched with the text that produced it.
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:oddnia:" + oddnia);
                DateTime odDnia = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:ODdnia:" + odDnia.ToString());
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:dodnia:" + dodnia);
                DateTime doDnia = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:DOdnia:" + doDnia.ToString());
                // The contractor is resolved by short name inside the query, and an unknown name
                // yields isnull(...,0), so the filter compares konh_id with 0 instead of NULL.
                // zmr.Dat supplies the date-range condition on D.DATA that follows the "and".
                string q = string.Format(@"SELECT TOP 20
                        d.zam_id,d.data FROM dok_zam as d  
                        where 
                            d.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            and {1}", zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, odDnia, @"D.DATA", doDnia));
                // The source label is built the same way as in mk_Dodaj_zam and mk_Dodaj_zam_sw,
                // which write it into ZRODLO_IMPORTU. The filter below therefore matches orders
                // inserted by those methods for the same user and g.
                string zrodlo = "eSklep." + user + "." + g + "'";
                // Setup value psp1175 switches the per-source restriction. Only the exact string
                // "1" turns it on; any other value, including an empty one, leaves all of the
                // shop's orders in the result.
                string tylkoZamowieniaUrzadzenia = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1175");
                if (tylkoZamowieniaUrzadzenia.Equals("1"))
                {
                    q += " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(zrodlo) + "'";
                }
                // ORDER BY is appended last because the optional source condition must join the
                // WHERE clause first. With TOP 20 and descending date, the result is the 20 newest
                // orders in range.
                q += " order by d.data desc";
                string[] tabela = { "zam_id", "data" };
                // Rows are serialized with "#" and "!@$!" as separators, the same pair that every
                // list method here passes.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, q, tabela, "#", "!@$!");
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądZamowienia_Lista_Dta:" + e.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Same listing as Zamowienia_Lista_Dta, but with a fixed window from 250 days before
        /// DateTime.Today up to today on the web server instead of client-supplied dates.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Lista(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista") == false) return "Błąd";
                string q = string.Format(@"SELECT TOP 20
                        d.zam_id,d.data FROM dok_zam as d  
                        where 
                            d.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            and {1}", zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(-250), @"D.DATA", DateTime.Today));
                string tylkoZamowieniaUrzadzenia = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1175");
                string zrodlo = "eSklep." + user + "." + g + "'";
                // As in Zamowienia_Lista_Dta, only psp1175 equal to "1" limits the list to this
                // user's and g's source label.
                if (tylkoZamowieniaUrzadzenia.Equals("1"))
                {
                    q += " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(zrodlo) + "'";
                }
                q += " order by d.data desc";
                string[] tabela = { "zam_id", "data" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, q, tabela, "#", "!@$!");
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądZamowienia_Lista:" + e.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// For one day, lists each product that is switched on (prod_on), enabled for the mobile
        /// shop and for which zmi.CzyProdukujemyStrSW gives 0 on that day. Each row carries the
        /// shop's ilosc1 and ilosc2 summed over its orders of that day and the first comment text
        /// found.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Lista_pozycje_dta(string user, string g, string idurzadzenia, string sklep_skrot, string dzien)
        {
            try
            {
                // Unlike the other list methods, the negated form returns "Błąd" on a failed token
                // check; the effect is the same.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta")) { return "Błąd"; }
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta:oddnia:" + dzien);
                // Only one date is parsed. It is used as both the start and the end of the zmr.Dat
                // range, so the subqueries cover that single day.
                DateTime odDnia = zmr.ToDateTimeMMDDYYYY(dzien, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta:ODdnia:" + odDnia.ToString());
                string zrodlo = "eSklep." + user + "." + g + "'";
                string tylkoZamowieniaUrzadzenia = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1175");
                // Placeholders: {0} is the shop short name, {1} the production condition for the
                // products aliased p, {2} the one-day condition on Dz.DATA, and {3} the optional
                // source filter or an empty string. id_poz is a constant 0 and sys_op an empty
                // string, giving the same column set as Zamowienia_Lista_pozycje. Quantities are
                // rounded to 3 places, cast to text and stripped of a '.000000' tail, so
                // "5.000000" becomes "5" while "2.500000" stays as it is.
                string q = string.Format(@"SELECT 
                        p.prod_id
                        ,0 as id_poz
                        ,p.prod_naz_skrot+' '+p.prod_nazwa_id AS prod_naz_skrot
                        ,(select replace(cast(round(sum(dzz.ilosc1),3) as nvarchar),'.000000','') 
                         from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                         inner join kontrahenci as s on dz.konh_id = s.konh_id 
                         where s.[konh_naz_skrot] = '{0}'  and dzz.prod_id=p.prod_id
                         and {2}{3}) as ilosc1
                        ,(select replace(cast(round(sum(dzz.ilosc2),3) as nvarchar),'.000000','') 
                         from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                         inner join kontrahenci as s on dz.konh_id = s.konh_id 
                         where s.[konh_naz_skrot] = '{0}'  and dzz.prod_id=p.prod_id
                         and {2}{3}) as ilosc2
                        ,'' as sys_op
                        ,(select top 1 TEKST1 
                         from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                         inner join [dok_zam_komentarze] as dzk on dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_Poz=dzz.id_Poz 
                         inner join kontrahenci as s on dz.konh_id = s.konh_id 
                         where s.[konh_naz_skrot] = '{0}'  and dzz.prod_id=p.prod_id
                         and {2}{3}) as opis
                        from produkty as p where 
                        p.prod_on<> 0 
                        and p.ACT_mobile_sklep<> 0 
                        and {1}=0
                        order by p.prod_numer_id", zmr.ReplaceAmrykany(sklep_skrot), zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, odDnia, "p"), zmr.Dat(user, g, idurzadzenia, odDnia, @"Dz.DATA", odDnia)
                    , tylkoZamowieniaUrzadzenia.Equals("1") ? " and dz.ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(zrodlo) + "'" : "");
                // Lists the same seven column names in the same order as Zamowienia_Lista_pozycje,
                // so both answers have one layout.
                string[] tabela = { "prod_id", "id_poz", "prod_naz_skrot", "ilosc1", "ilosc2", "opis", "sys_op" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, q, tabela, "#", "!@$!");
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądZamowienia_Lista_pozycje:" + e.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Lists the lines of order zam_id for the shop, ordered by product short name, with
        /// quantities formatted as in Zamowienia_Lista_pozycje_dta. Each line gets the first
        /// comment from dok_zam_komentarze matched on zam_id, prod_id and id_Poz.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string zam_id)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje")) { return "Błąd"; }
                string q = string.Format(@"SELECT 
                        dzz.prod_id
                        ,dzz.id_poz
                        ,p.prod_naz_skrot+' '+p.prod_nazwa_id AS prod_naz_skrot
                        ,replace(cast(round((dzz.ilosc1),3) as nvarchar),'.000000','') as ilosc1
                        ,replace(cast(round((dzz.ilosc2),3) as nvarchar),'.000000','') as ilosc2
                        ,'' as sys_op
                        ,(select top 1 TEKST1 from [dok_zam_komentarze] as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id  and dzk.id_Poz=dzz.id_Poz ) as opis
                        from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                        inner join kontrahenci as s on dz.konh_id = s.konh_id 
                        inner join produkty as p on dzz.prod_id=p.prod_id", zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(zam_id));
                // The source label and the psp1175 switch work as in the other order methods.
                string zrodlo = "eSklep." + user + "." + g + "'";
                string tylkoZamowieniaUrzadzenia = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1175");
                if (tylkoZamowieniaUrzadzenia.Equals("1"))
                {
                    q += " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(zrodlo) + "'";
                }
                // zam_id goes through LiczbaCalkowitaSql, so a value that is not an integer throws
                // before any query runs and the catch answers "Błąd". The shop short name and the
                // order id together select the order.
                q += string.Format(@" 
                        where s.[konh_naz_skrot] = '{0}' 
                        and dz.zam_id={1}
                        and dzz.prod_id=p.prod_id
                        order by p.prod_naz_skrot", zmr.ReplaceAmrykany(sklep_skrot), LiczbaCalkowitaSql(zam_id));
                string[] tabela = { "prod_id", "id_poz", "prod_naz_skrot", "ilosc1", "ilosc2", "opis", "sys_op" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, q, tabela, "#", "!@$!");
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądZamowienia_Lista_pozycje:" + e.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Answers "ok" when an active order template exists for the shop on the day dniZam days
        /// from today. The template must also match the czyswiateczne flag, the shop's template
        /// kind from kontrahenci_parametry and the product-group condition; otherwise the answer is
        /// "!pusta!".
        /// </summary>
        [WebMethod]
        public string jest_Szablon(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dniZam, string czyswiateczne)
        {
            // The token check runs before the try, so an exception from it is not caught here,
            // unlike the later steps.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "jest_Szablon")) { return "Błąd"; }
            try
            {
                int dni = 0;
                // The offset returned by zmr.varlong is added to DateTime.Today to pick the
                // template day.
                dni = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "jest_Szablon:" + Sklep_skr);

                // zms.SYS_WAR_grpr builds the product-group condition on dz.ID_GRPROD, and it is
                // inserted as {4} after the last fixed condition.
                string zapytanieGP = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));

                // {2} is zmi.Conver_Szablony's value for the target day, compared as text with
                // dz.dzien. czyswiateczne must parse as an integer through LiczbaCalkowitaSql, or
                // the outer catch answers "!pusta!".
                string q = string.Format(@"SELECT top 1 'ok' as ok
                    from dok_zam_szablony as dz
                    where dz.czyswiateczne = {5}
                    and dz.dzien = '{2}'
                    and dz.ACTIVE <> 0
                    and dz.konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                    and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                    {4}
                    ", zmr.ReplaceAmrykany(Sklep_skr), "", zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(dni), "0"), "", zapytanieGP, LiczbaCalkowitaSql(czyswiateczne));
                string[] tabela_p = { "ok" };
                // Only the first element, the ok column, is read from the result.
                string[] odp = pb1.SQL_Select(user, g, idurzadzenia, q, tabela_p);
                // If odp has no element, indexing throws and this inner catch logs it and answers
                // "!pusta!". A read failure therefore gives the same answer as no matching
                // template.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest_Szablon:" + odp[0]);
                    if (!odp[0].Equals(""))
                    {
                        return odp[0];
                    }
                    else
                    {
                        return "!pusta!";
                    }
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
        /// Returns the zam_id of an order of the shop on the YYYYMMDD day sent by the client, or
        /// "!pusta!" when there is none or a step fails. It filters by product group and by order
        /// kind, where zms.SYS_WAR_swia turns rodzajzam into a condition on dz.czyswiateczne.
        /// </summary>
        [WebMethod]
        public string jest_zam_wg_daty(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dzienYYYYMMDD, string rodzajzam)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "jest_zam_wg_daty")) { return "Błąd"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "jest_zam_wg_daty:dzienYYYYMMDD:" + dzienYYYYMMDD);
                // zmr.ToDateTimeYYYYMMDD parses the day, and .Date below drops any time part, so
                // both ends of the zmr.Dat range are the same midnight.
                DateTime dzienOK = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);

                pb1.dologuIU(user, g, idurzadzenia, "jest_zam_wg_daty:" + Sklep_skr);

                string zapytanieGP = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
                // The kind condition is appended to the group condition, and both go into the
                // query as {1} after the date condition.
                zapytanieGP += zms.SYS_WAR_swia(user, g, idurzadzenia, "dz.czyswiateczne", zmr.ReplaceAmrykany(rodzajzam));

                string q = string.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        ", zmr.ReplaceAmrykany(Sklep_skr), zapytanieGP, zmr.Dat(user, g, idurzadzenia, dzienOK.Date, @"Dz.data", dzienOK.Date), "");
                string zrodlo = "eSklep." + user + "." + g + "'";
                string tylkoZamowieniaUrzadzenia = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1175");
                // The source filter is appended after the formatted text, so it joins the same
                // WHERE clause only when psp1175 is "1".
                if (tylkoZamowieniaUrzadzenia.Equals("1"))
                {
                    q += " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(zrodlo) + "'";
                }
                string[] tabela_p = { "zam_id" };
                string[] odp = pb1.SQL_Select(user, g, idurzadzenia, q, tabela_p);
                try
                {
                    // An empty first value means no order was found and is answered "!pusta!", the
                    // same answer a missing element gets from the catch.
                    pb1.dologuIU(user, g, idurzadzenia, "jest_zam_wg_daty:" + odp[0]);
                    if (!odp[0].Equals(""))
                    {
                        return odp[0];
                    }
                    else
                    {
                        return "!pusta!";
                    }
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:jest_zam_wg_daty:" + e.ToString());
                    return "!pusta!";
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:jest_zam_wg_daty:" + e.ToString());
                return "!pusta!";
            }
        }
        /// <summary>
        /// Same lookup as jest_zam_wg_daty, but the day is today shifted by dniZam days.
        /// mk_Dodaj_zam repeats this query and its filters verbatim, so a change to one must be
        /// mirrored in the other, or the check and the create path will disagree about whether an
        /// order exists.
        /// </summary>
        [WebMethod]
        public string jest_zam(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dniZam, string rodzajzam)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "jest_zam")) { return "Błąd"; }
            try
            {
                int dni = 0;
                dni = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "jest_zam:" + Sklep_skr);

                string zapytanieGP = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
                zapytanieGP += zms.SYS_WAR_swia(user, g, idurzadzenia, "dz.czyswiateczne", zmr.ReplaceAmrykany(rodzajzam));

                string q = string.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        ", zmr.ReplaceAmrykany(Sklep_skr), zapytanieGP, zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni), @"Dz.data", DateTime.Today.AddDays(dni)), "");
                string zrodlo = "eSklep." + user + "." + g + "'";
                string tylkoZamowieniaUrzadzenia = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1175");
                if (tylkoZamowieniaUrzadzenia.Equals("1"))
                {
                    q += " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(zrodlo) + "'";
                }
                string[] tabela_p = { "zam_id" };
                string[] odp = pb1.SQL_Select(user, g, idurzadzenia, q, tabela_p);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest_zam:" + odp[0]);
                    if (!odp[0].Equals(""))
                    {
                        return odp[0];
                    }
                    else
                    {
                        return "!pusta!";
                    }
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
        /// Finds or creates the shop's order for today plus dniZam days. If the lookup shared with
        /// jest_zam returns an id, that id is returned and nothing is inserted; otherwise a new
        /// dok_zam row is inserted and its id is read back.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dniZam, string rodzajzam)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam")) { return "Błąd"; }
            try
            {
                int dni = 0;
                dni = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + Sklep_skr);

                string zapytanieGP = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
                zapytanieGP += zms.SYS_WAR_swia(user, g, idurzadzenia, "dz.czyswiateczne", zmr.ReplaceAmrykany(rodzajzam));
                // zms.SYS_RodZamID maps the order-kind text to the value written into the
                // czyswiateczne column of the new row, while SYS_WAR_swia above maps the same text
                // to a lookup condition.
                string czyswiat = zms.SYS_RodZamID(user, g, idurzadzenia, zmr.ReplaceAmrykany(rodzajzam));
                string q = string.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        ", zmr.ReplaceAmrykany(Sklep_skr), zapytanieGP, zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni), @"Dz.data", DateTime.Today.AddDays(dni)), "");
                string zrodlo = "eSklep." + user + "." + g + "'";
                string tylkoZamowieniaUrzadzenia = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1175");
                if (tylkoZamowieniaUrzadzenia.Equals("1"))
                {
                    q += " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(zrodlo) + "'";
                }
                string[] tabela_p = { "zam_id" };
                string[] odp = pb1.SQL_Select(user, g, idurzadzenia, q, tabela_p);
                // A failure reading the lookup result is only logged, and control falls through to
                // creating a new order.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + odp[0]);
                    if (!odp[0].Equals(""))
                    {
                        return odp[0];
                    }
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                }
                string kier_id1 = "";
                string zapyt = string.Format(@"SELECT top 1 kier_id1 
                                    FROM kontrahenci_kierowcy as dz  
                                    where dz.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                    and dz.SZABLON=''
                                    and dz.wyjazd=0
                                    {1}
                                    ", zmr.ReplaceAmrykany(Sklep_skr), zapytanieGP);
                string[] tabela = { "kier_id1" };
                string[] odp1 = pb1.SQL_Select(user, g, idurzadzenia, zapyt, tabela);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + kier_id1);
                    kier_id1 = odp1[0];
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                }
                string zapytania_1 = "";
                // The date is computed in SQL as getdate() plus {2} days: convert style 120 gives
                // "yyyy-mm-dd hh:mi:ss", the first 10 characters keep the date, and removing '-'
                // gives "yyyymmdd". That day comes from the database server's clock, while the
                // lookup above used DateTime.Today on the web server, so both must agree on the
                // date. STATUS_ID is fixed at 1, and the group is looked up by Grupa_w_Zam with 0
                // when it is absent. tryb is 3 when the shop's contractor row has DOKRODZ_ID=4;
                // when no such row exists, isnull turns the result into 1.
                zapytania_1 = string.Format(@"
                                Insert into [dok_zam](data,KONH_ID,STATUS_ID,[ID_GRPROD],czyswiateczne,ZRODLO_IMPORTU,tryb) 
                                Values(
                                replace(substring(convert(nvarchar,DATEADD(day, {2}, getdate()),120),1,10),'-','')
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{3}'),0)
                                ,{4}
                                ,{5}
                                ,isnull((select top 1 3 FROM kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot= '{0}' and DOKRODZ_ID=4),1)
                                )", zmr.ReplaceAmrykany(Sklep_skr), zmr.ReplaceAmrykany(Status), dni, zmr.ReplaceAmrykany(GrupaProd), czyswiat, "'" + zmr.ReplaceAmrykany(zrodlo) + "'");
                // WykonajIIN_pusta reports success with the exact text "wykonano", and any other
                // text is returned to the caller unchanged.
                string odp2 = pb1.WykonajIIN_pusta(user, g, idurzadzenia, zapytania_1);
                if (odp2.Equals("wykonano"))
                {
                    // The new id is taken as the highest ZAM_ID with this source label, shop and
                    // group condition. Because there is no date filter, this depends on the
                    // freshly inserted row having the largest id among those rows.
                    string zapytanie_wykonane = string.Format(@"SELECT top 1 ZAM_ID FROM DOK_ZAM as dz where ZRODLO_IMPORTU='{0}' and dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{1}'),0)", zmr.ReplaceAmrykany(zrodlo), zmr.ReplaceAmrykany(Sklep_skr));
                    zapytanie_wykonane += zapytanieGP;
                    zapytanie_wykonane += string.Format(@"order by ZAM_ID desc", "");
                    string[] tabela_wykonane = { "ZAM_ID" };
                    string[] odp3 = pb1.SQL_Select(user, g, idurzadzenia, zapytanie_wykonane, tabela_wykonane);
                    try
                    {
                        // An empty result array makes this indexing throw, which is logged and
                        // answered "Błąd". An empty id string is returned as it is.
                        string numer_dok = odp3[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + numer_dok);
                        return numer_dok;
                    }
                    catch (Exception e)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zam:Błąd odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                        return "Błąd";
                    }
                }
                else
                {
                    return odp2;
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam:" + e.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Like mk_Dodaj_zam, but the day comes as YYYYMMDD and czyswiateczne is an integer string
        /// compared directly in the lookup and written as-is into the insert.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_sw(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dzienYYYYMMDD, string czyswiateczne)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_sw")) { return "Błąd"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + Sklep_skr);

                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:dzienYYYYMMDD:" + dzienYYYYMMDD);
                DateTime dzienOK = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);

                string zapytanieGP = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));

                // LiczbaCalkowitaSql(czyswiateczne) is evaluated here first, so a non-integer flag
                // throws before any query runs and the outer catch answers "Błąd".
                string q = string.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT ='{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne={3}
                        ", zmr.ReplaceAmrykany(Sklep_skr), zapytanieGP, zmr.Dat(user, g, idurzadzenia, dzienOK.Date, @"Dz.data", dzienOK.Date), LiczbaCalkowitaSql(czyswiateczne));
                string zrodlo = "eSklep." + user + "." + g + "'";
                string tylkoZamowieniaUrzadzenia = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1175");
                if (tylkoZamowieniaUrzadzenia.Equals("1"))
                {
                    q += " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(zrodlo) + "'";
                }
                string[] tabela_p = { "zam_id" };
                string[] odp = pb1.SQL_Select(user, g, idurzadzenia, q, tabela_p);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + odp[0]);
                    if (!odp[0].Equals(""))
                    {
                        return odp[0];
                    }
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                }

                string zapytania_1 = "";
                // The day is written as a 'yyyy-MM-dd' literal from the parsed dzienOK, so the
                // stored date is the client's day and not one computed from the server clock.
                zapytania_1 = string.Format(@"
                                Insert into [dok_zam](data,KONH_ID,STATUS_ID,[ID_GRPROD],czyswiateczne,ZRODLO_IMPORTU,tryb) 
                                Values(
                                '{2}'
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{3}'),0)
                                ,{4}
                                ,{5}
                                ,isnull((select top 1 3 FROM kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot= '{0}' and DOKRODZ_ID=4),1)
                                )", zmr.ReplaceAmrykany(Sklep_skr), zmr.ReplaceAmrykany(Status), dzienOK.ToString("yyyy-MM-dd"), zmr.ReplaceAmrykany(GrupaProd), LiczbaCalkowitaSql(czyswiateczne), "'" + zmr.ReplaceAmrykany(zrodlo) + "'");
                string odp2 = pb1.WykonajIIN_pusta(user, g, idurzadzenia, zapytania_1);
                if (odp2.Equals("wykonano"))
                {
                    // As in mk_Dodaj_zam, the id is read back as the highest ZAM_ID for the source
                    // label, shop and group, without a date filter.
                    string zapytanie_wykonane = string.Format(@"SELECT top 1 ZAM_ID FROM DOK_ZAM as dz where  ZRODLO_IMPORTU='{0}' and dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{1}'),0)", zmr.ReplaceAmrykany(zrodlo), zmr.ReplaceAmrykany(Sklep_skr));
                    zapytanie_wykonane += zapytanieGP;
                    zapytanie_wykonane += string.Format(@"order by ZAM_ID desc", "");
                    string[] tabela_wykonane = { "ZAM_ID" };
                    string[] odp3 = pb1.SQL_Select(user, g, idurzadzenia, zapytanie_wykonane, tabela_wykonane);
                    try
                    {
                        string numer_dok = odp3[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_sq:" + numer_dok);
                        // An empty read-back id is turned into "!pusta!", which mk_Dodaj_zam does
                        // not do.
                        if (numer_dok.Equals("")) { numer_dok = "!pusta!"; }
                        return numer_dok;
                    }
                    catch (Exception e)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                        return "Błąd";
                    }
                }
                else
                {
                    return odp2;
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_sw:" + e.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Normalizes a client-supplied integer before it goes into SQL text by parsing it as a
        /// long with NumberStyles.Integer and the invariant culture, then printing it back.
        /// Surrounding whitespace and a leading sign are allowed, so " +42 " becomes "42" and "-7"
        /// stays "-7". "1.5", an empty string or a value beyond long's range throws, and a null
        /// value throws ArgumentNullException. The callers' catch blocks turn these into "Błąd" or
        /// "!pusta!".
        /// </summary>
        private static string LiczbaCalkowitaSql(string wartosc)
        {
            return long.Parse(wartosc, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }
    }
}
