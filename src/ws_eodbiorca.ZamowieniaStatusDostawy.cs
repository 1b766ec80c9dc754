/*
 * Serves web methods that read or set an order status for one shop and day. Other methods list
 * holiday order quantities per product and per recipient line, and list issued versus accepted
 * quantities per product. Every method follows the same order: it answers "Brak init" while dokdok
 * is empty, checks the caller's token through pb1.IsTokenOkIU, then builds T-SQL text from the
 * shop short name, a product-group filter from zms.SYS_WAR_grpr and a one-day date condition from
 * zmr.Dat. Shop and group inputs pass through zmr.ReplaceAmrykany before entering the SQL.
 * Failures are logged through pb1.dologuBłądIU and answered with "Błąd".
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.ServiceModel;

using System.Data.OleDb;
using System.Data.SqlClient;


namespace welrotix
{
    public partial class ws_eodbiorca : System.Web.Services.WebService
    {

        #region orders_waitinglist

        /// <summary>
        /// Returns status_id from one dok_zam row for the shop named by sklep_skrot, dated Today
        /// plus the dni offset, within the product-group filter. A shop name with no kontrahenci
        /// row resolves to konh_id 0 through isnull, so only rows with that id can match.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_DajStatus(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb, string kurs)
        {

            // With dokdok empty the call is logged and answered with "Brak init" before the token
            // check or any SQL; each method in this class starts with this guard.
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            try
            {


                // A rejected token returns "Błąd" at once, without building or running any query.
                if (!pb1.IsTokenOkIU(user: user, g: g, idurzadzenia: idurzadzenia, procedura: "mk_Zamowienia_DajStatus")) { return "Błąd"; }
                string s2b = "";

                int dni2 = 0;
                // The converted offset is added to Today. An offset of -1 gives yesterday as both
                // bounds of the date condition, so the window is a single day.
                dni2 = zmr.varlong(dni);

                // The filter is written against dz.ID_GRPROD because this query reads dok_zam
                // under the alias dz. It is inserted as {2}, after the date condition.
                string greq = zms.SYS_WAR_grpr(user: user, g: g, idurzadzenia: idurzadzenia, Pole: "dz.ID_GRPROD", grupaPr: zmr.ReplaceAmrykany(grupaPr));

                // top 1 without an order by picks a single matching row, so the caller gets one
                // status even when several orders match the shop and day.
                s2b = string.Format(@"
                        select top 1 dz.status_id from dok_zam as dz where dz.konh_id= isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                        and {1}
                        {2}
                        ", zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user: user, database: g, idurzadzenia: idurzadzenia, dzien: DateTime.Today.AddDays(dni2), polenazw: "Dz.DATA", dzien2: DateTime.Today.AddDays(dni2))
                , greq);


                string[] fields = new string[] { "status_id" };
                string[] wyn3 = pb1.SQL_Select(user, g, idurzadzenia, s2b, fields);

                // Any exception raised while reading or logging wyn3[0] is caught here, logged,
                // and answered with "Błąd" instead of reaching the outer handler.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_DajStatus:"+wyn3[0].ToString()+":");

                    string zw = wyn3[0].ToString();

                    // An empty status is replaced by the "!pusta!" marker, so this method never
                    // returns an empty string.
                    if (zw.Equals(""))
                    {
                        zw = "!pusta!";
                    }

                    return zw;
                }
                catch (Exception e_proc)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_DajStatus:" + e_proc.ToString());
                    return "Błąd";
                }

            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_DajStatus:" + e.ToString());
                return "Błąd";
            }

        }


        /// <summary>
        /// Sets status_id on every dok_zam row that matches the same shop, day and group conditions
        /// as mk_Zamowienia_DajStatus, so a later status read sees the new value. Returns the text
        /// from pb1.WykonajUPD, or "!pusta!" when that text is empty.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_UstawStatus(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb, string status_id)
        {

            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            try
            {


                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_UstawStatus")) { return "Błąd"; }
                // The shop and requested status are written through the error log before
                // validation, so even rejected values leave an entry.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_UstawStatus:" + sklep_skrot + ":" + status_id);

                long status_num;
                // status_id must parse as a long; otherwise "Błąd" is returned before any SQL
                // exists, which keeps the text inserted as {3} numeric.
                if (!long.TryParse(status_id, out status_num)) { return "Błąd"; }

                string s2b = "";

                int dni2 = 0;
                dni2 = zmr.varlong(dni);

                string greq = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                // Only the exact text "0" takes this statement, which also stamps
                // data_potwierdzenia_przez_sklep with the server time. "00" parses as 0 but fails
                // this comparison, so it goes to the other branch and sets status 0 without the
                // timestamp.
                if (status_id.Equals("0"))
                {
                    s2b = string.Format(@"
                            update dz set dz.status_id=0,data_potwierdzenia_przez_sklep=getdate() from dok_zam as dz where dz.konh_id= isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                            and {1}
                            {2}
                            ", zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user: user, database: g, idurzadzenia: idurzadzenia, dzien: DateTime.Today.AddDays(dni2), polenazw: "Dz.DATA", dzien2: DateTime.Today.AddDays(dni2))
                    , greq, zmr.ReplaceAmrykany(status_id));
                }
                else
                {
                    // Any other accepted number is written directly into status_id, and the
                    // confirmation time is left unchanged.
                    s2b = string.Format(@"
                        update dz set dz.status_id={3} from dok_zam as dz where dz.konh_id= isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                        and {1}
                        {2}
                        ", zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user: user, database: g, idurzadzenia: idurzadzenia, dzien: DateTime.Today.AddDays(dni2), polenazw: "Dz.DATA", dzien2: DateTime.Today.AddDays(dni2))
                    , greq, zmr.ReplaceAmrykany(status_id));
                }

            

                try
                {
                    // The whole update text goes to pb1.WykonajUPD in one call, and its string
                    // result is passed back to the caller.
                    string zw = pb1.WykonajUPD(user, g, idurzadzenia, s2b);

                    if (zw.Equals(""))
                    {
                        zw = "!pusta!";
                    }

                    return zw;
                }
                catch (Exception e_proc)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_UstawStatus:" + e_proc.ToString());
                    return "Błąd";
                }

            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_UstawStatus:" + e.ToString());
                return "Błąd";
            }

        }
        #endregion

        #region przyjecie -ovl320

        /// <summary>
        /// Lists each enabled product flagged actSwietaMob with two holiday-order (czyswiateczne=1)
        /// totals for the shop on the day given as YYYYMMDD. ilosc1 sums lines without a recipient
        /// comment, and ilosc2 sums lines with one; mk_Zamowienia_Lista_pozycje_detal_SW returns
        /// the commented lines one by one.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista_pozycje_SW(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dzienYYYYMMDD, string tryb)
        {

            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            try
            {


                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_SW")) { return "Błąd"; }
                string s2b = "";

                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_SW:dzienYYYYMMDD:" + dzienYYYYMMDD);

                // Only the Date part of the parsed day is used, and it serves as both bounds of
                // every date condition, so exactly one calendar day is covered.
                DateTime dzienDT = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);

                string greq = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                string userID_krotki = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));

                // The comment subquery is null when no dok_zam_komentarze row with non-empty
                // OdbiorcaStr1 matches the line on zam_id, prod_id, id_poz and wyjazd, and 1 when
                // one does. Each line is therefore counted in exactly one of ilosc1 and ilosc2. A
                // sum whose text is 5.000000 is returned as 5, and the remaining text columns are
                // fixed empty placeholders.
                s2b = string.Format(@"SELECT 
                    p.prod_id as prod_id
                    ,p.prod_naz_skrot
                    ,p.prod_nazwa_id
                    ,(select replace(cast(round(sum(dzz.ilosc1),3) as nvarchar),'.000000','') from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                    and {1}
                                    {4}
									and czyswiateczne=1
									and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                        ) as ilosc1
					, (select replace(cast(round(sum(dzz.ilosc1),3) as nvarchar),'.000000','') from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                    and {1}
                                    {4}
									and czyswiateczne=1
									and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1
                        ) as ilosc2
                    ,'' as iloscsz
                    ,'' as iloscm7
                    ,'' as iloscs7
                    ,'' as wpisano1
                    ,'' as sprzedarzm7a
                    ,0 as CzyProdukujemy
                    from produkty as p where 1=1
                        and prod_on <> 0 and actSwietaMob <> 0",
                    zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, polenazw: "Dz.DATA", dzien: dzienDT.Date, dzien2: dzienDT.Date)
                    , zmi.Conver_Szablony(user, g, idurzadzenia, dzienDT.Date, "0"),
                  zmr.Dat(user, g, idurzadzenia, polenazw: "Dz.DATA", dzien: dzienDT.Date, dzien2: dzienDT.Date), greq,
                  zmr.Dat(user, g, idurzadzenia, polenazw: "Dz.ddout_data_wyst", dzien: dzienDT.Date, dzien2: dzienDT.Date),
                  zmr.Dat(user, g, idurzadzenia, polenazw: "usunieto.DATA_DOKUMENTU", dzien: dzienDT.Date, dzien2: dzienDT.Date),
                  userID_krotki, user, idurzadzenia, 
                zmr.Dat(user, g, idurzadzenia, polenazw: "Dz.ddout_data_wyst", dzien: dzienDT.Date, dzien2: dzienDT.Date)
                , zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, dzienDT.Date, "p")
                                        );

                // ToLower is applied before the comparison, so "Całość" also returns every
                // product. Any other tryb keeps only products that have a nonzero order total for
                // the shop and day, or a nonzero active holiday template quantity for the day text
                // from zmi.Conver_Szablony. A shop without a kontrahenci_parametry row is matched
                // against template kind 0.
                if (!tryb.ToLower().Equals("całość"))
                {
                    s2b += string.Format(@"
                        and (
                        isnull((select round(sum(dzz.ilosc1),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                where dzz.prod_id=p.prod_id and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {1}) ,0)<>0 
                        or      
                        isnull((select round(sum(dz.ilosc1),3)  from dok_zam_szablony as dz  
                                where dz.czyswiateczne=1 
                                        and dz.dzien='{2}'
                                        and dz.ACTIVE<>0
                                        and dz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                        {4}
                        ),0) <>0
                        )", zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, polenazw: "Dz.DATA", dzien: dzienDT.Date, dzien2: dzienDT.Date),
                        zmi.Conver_Szablony(user, g, idurzadzenia, dzienDT.Date, "0"),
                        zmr.Dat(user, g, idurzadzenia, polenazw: "Dz.DATA", dzien: dzienDT.Date, dzien2: dzienDT.Date),
                        greq);
                }

                // The group filter is appended to the outer product query, with any dz. prefix
                // rewritten to p. so that it refers to the produkty alias.
                s2b += greq.Replace("dz.", "p.");

                s2b += string.Format(@"
                        order by p.prod_numer_id");

                // These are the column names passed to pb1.SQL_SelectStr_pusta; their order
                // differs from the SELECT list.
                string[] fields = new string[] { "prod_id", "prod_naz_skrot", "ilosc1", "ilosc2", "iloscm7", "iloscsz", "prod_nazwa_id", "iloscs7", "wpisano1", "sprzedarzm7a","CzyProdukujemy" };
                // "#" and "!@$!" are passed as the last two arguments of the string reader.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, s2b, fields, "#", "!@$!");
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_Lista_pozycje:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns one row for each holiday order line of the shop and day that has a comment with
        /// non-empty OdbiorcaStr1: the comment text, product, line position and that line's own
        /// quantity. cena is a fixed 0. Because comments are joined on all four keys, a line with
        /// several matching comments appears once per comment.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista_pozycje_detal_SW(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dzienYYYYMMDD, string prod_skrot)
        {

            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            try
            {


                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_detal_SW")) { return "Błąd"; }
                string s2b = "";

                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_SW:dzienYYYYMMDD:" + dzienYYYYMMDD);

                DateTime dzienDT = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);

                string greq = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                string userID_krotki = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));

                // Quantity is per line, not summed, and is rounded and stripped the same way as
                // the totals, so 2.500000 becomes 2.5 but 5.000000 becomes 5.
                s2b = string.Format(@"SELECT 
                    dzk.OdbiorcaStr1                    
                    ,dzk.prod_id
                    ,dzk.id_poz
                    ,p.prod_naz_skrot
                    ,p.prod_nazwa_id
                    ,replace(cast(round((dzz.ilosc1),3) as nvarchar),'.000000','')  as ilosc
                    ,0 as cena
					from dok_zam_komentarze as dzk inner join dok_zam_zawart as dzz on dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd
                        inner join dok_zam as dz on dzk.zam_id=dz.zam_id 
                        inner join produkty as p on dzk.prod_id=p.prod_id
                    where dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                    and {1}
                    {4}
					and dz.czyswiateczne=1
					and dzk.OdbiorcaStr1<>''
                    and p.actSwietaMob <> 0",
                    zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, polenazw: "Dz.DATA", dzien: dzienDT.Date, dzien2: dzienDT.Date)
                    , zmi.Conver_Szablony(user, g, idurzadzenia, dzienDT.Date, "0"),
                  zmr.Dat(user, g, idurzadzenia, polenazw: "Dz.DATA", dzien: dzienDT.Date, dzien2: dzienDT.Date), greq,
                  zmr.Dat(user, g, idurzadzenia, polenazw: "Dz.ddout_data_wyst", dzien: dzienDT.Date, dzien2: dzienDT.Date),
                  zmr.Dat(user, g, idurzadzenia, polenazw: "usunieto.DATA_DOKUMENTU", dzien: dzienDT.Date, dzien2: dzienDT.Date),
                  userID_krotki, user, idurzadzenia, 
                zmr.Dat(user, g, idurzadzenia, polenazw: "Dz.ddout_data_wyst", dzien: dzienDT.Date, dzien2: dzienDT.Date)
                , zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, dzienDT.Date, "p")
                                        );


                // As in the product list, the group filter is added to the outer query with dz.
                // rewritten to p.
                s2b += greq.Replace("dz.", "p.");

                s2b += string.Format(@"
                        order by p.prod_numer_id");

                string[] fields = new string[] { "OdbiorcaStr1" ,"prod_id", "id_poz", "prod_naz_skrot", "prod_nazwa_id", "ilosc", "cena" };
                // Rows are ordered by prod_numer_id, so each product's commented lines come back
                // next to each other.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, s2b, fields, "#", "!@$!");
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_Lista_pozycje:" + e.ToString());
                return "Błąd";
            }
        }
        #endregion

        #region produkcja przyjecie -ovl321

 
        /// <summary>
        /// Lists enabled products flagged ACT_mobile_sklep. ilosc is the summed zddout_ilosc of the
        /// documents in the dokdok tables, and przyjeto is that sum minus the summed
        /// zddout_ilosc_braki of the documents in the dokzwr tables. For 10 issued and 3 short,
        /// ilosc is 10 and przyjeto is 7; isnull makes a product with no rows count as 0.
        /// </summary>
        [WebMethod]
        public string mk_dost_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb, string ddout_id)
        {

            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            try
            {


                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_dost_Lista_pozycje")) { return "Błąd"; }
                string s2b = "";

                int dni2 = 0;
                // The day offset applies to ddout_data_wyst, the issue date of both document sets,
                // not to a DATA column.
                dni2 = zmr.varlong(dni);

                string greq = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                // With no document id, both sums cover all the shop's documents for the day, and
                // {2} and {3} are filled with empty strings.
                if (ddout_id.Equals(""))
                {
                     s2b = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select sum(dzz.zddout_ilosc) from "+dokdok+ @"_zawart as dzz inner join " + dokdok + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) as ilosc
                        ,isnull((select sum(dzz.zddout_ilosc) from " + dokdok + @"_zawart as dzz inner join " + dokdok + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0)
                        -isnull((select sum(dzz.zddout_ilosc_braki) from " + dokzwr + @"_zawart as dzz inner join " + dokzwr + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) as przyjeto
                        from produkty as p where 1=1
                            and prod_on <> 0 and ACT_mobile_sklep <> 0", zmr.ReplaceAmrykany(sklep_skrot),
                      zmr.Dat(user, g, idurzadzenia, polenazw: "Dz.ddout_data_wyst", dzien: DateTime.Today.AddDays(dni2), dzien2: DateTime.Today.AddDays(dni2))
                      , "", "", greq
                                            );

                    // In "całość" mode, the shop's lcen_nazwa_id is read first, because the price
                    // expression below needs the price list name.
                    if (tryb.ToLower().Equals("całość"))
                    {
                        string rabatcen = "";
                        string s2bb = string.Format(@"Select top 1 lcen_nazwa_id from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='{0}'", zmr.ReplaceAmrykany(sklep_skrot));
                        try
                        {
                            string[] fields = new string[] { "lcen_nazwa_id" };
                            rabatcen = pb1.SQL_Select(user, g, idurzadzenia, s2bb, fields)[0];
                            pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:NAZWA(" + sklep_skrot + "):" + rabatcen);
                        }
                        catch (Exception ecen)
                        {
                            // If the lookup throws, a fixed marker string stands in for the price
                            // list name and the error is logged, so the list is still built.
                            rabatcen = "!!!!@!@!@!@!@";
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:rabatcen:" + ecen.ToString());
                        }

                        // In "całość" mode a product stays when the shop has a discount row for it
                        // with a nonzero CENA_PO_RABACIE_B, or when the price expression from
                        // zmw.T_CENNIKI_CenaStr for that day and price list is nonzero.
                        s2b += " \r\n                                      and (";
                        s2b += @"     
                                        (Select top 1 1 from [KONTRAHENCI_RABATY_CEN] as rc 
                                                        inner join kontrahenci as k on rc.konh_id=k.konh_id 
                                                        where k.konh_naz_skrot='" + zmr.ReplaceAmrykany(sklep_skrot) + @"' 
                                                            and rc.prod_id=p.prod_id 
                                                            and rc.[CENA_PO_RABACIE_B]<>0
                                        )=1";
                        s2b += " or " + zmw.T_CENNIKI_CenaStr(user, g, idurzadzenia, DateTime.Today.AddDays(dni2), rabatcen, "p.") + "<>0";
                        s2b += " )";
                    }
                    else
                    {
                        // Any other tryb keeps a product when either sum is nonzero, so a product
                        // that has only shortages still appears.
                        s2b += string.Format(@"
                        and ((
                        isnull((select sum(dzz.zddout_ilosc) from " + dokdok + @"_zawart as dzz inner join " + dokdok + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) <>0
                        ) or (
                         isnull((select sum(dzz.zddout_ilosc_braki) from " + dokzwr + @"_zawart as dzz inner join " + dokzwr + @" as dz on dzz.ddout_id = dz.ddout_id
                                    where dzz.prod_id = p.prod_id
                                        and dz.konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                                        and {1}
                                        {4}
                         ),0) <>0
                        ))", zmr.ReplaceAmrykany(sklep_skrot),
                        zmr.Dat(user, g, idurzadzenia, polenazw: "Dz.ddout_data_wyst", dzien: DateTime.Today.AddDays(dni2), dzien2: DateTime.Today.AddDays(dni2))
                        , "", "", greq);
                    }

                }
                else
                {
                    long ddout_num;
                    // A document id must parse as a long, or "Błąd" is returned; this keeps the
                    // value inserted as {2} numeric.
                    if (!long.TryParse(ddout_id, out ddout_num)) { return "Błąd"; }

                    string TTR_OUTWZ = "";
                    string TTR_OUTWZ_2 = "";

                    // This literal comparison is false, so TTR_OUTWZ becomes "B" in this branch.
                    if ("B".Equals(""))
                    {
                        TTR_OUTWZ = "Z";
                    }
                    else
                    {
                        TTR_OUTWZ = "B";
                    }

                    // ddout_id is non-empty here, so only "0" takes this branch, which limits
                    // shortage documents to those whose numer_dok_wis starts with B. Any other id,
                    // for example 123, requires numer_dok_wis to equal 'B123'.
                    if (ddout_id.Equals("") || ddout_id.Equals("0"))
                    {
                        TTR_OUTWZ_2 = " and substring(numer_dok_wis,1,1) = '" + TTR_OUTWZ + "'";
                    }
                    else
                    {
                        TTR_OUTWZ += ddout_id;
                        TTR_OUTWZ_2 = " and numer_dok_wis = '" + TTR_OUTWZ + "'";
                    }


                     // The issued sums are bound to the single document dz.ddout_id = {2}. The
                     // shortage sum still uses shop, day and group, plus the numer_dok_wis
                     // condition inserted as {3}.
                     s2b = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select sum(dzz.zddout_ilosc) from " + dokdok + @"_zawart as dzz inner join " + dokdok + @" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.ddout_id={2}
                         ),0) as ilosc
                        ,isnull((select sum(dzz.zddout_ilosc) from " + dokdok + @"_zawart as dzz inner join " + dokdok + @" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.ddout_id={2}
                         ),0)
                        -isnull((select sum(dzz.zddout_ilosc_braki) from " + dokzwr + @"_zawart as dzz inner join " + dokzwr + @" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                                        {3}
                         ),0) as przyjeto
                        from produkty as p where 1=1
                            and prod_on <> 0 and ACT_mobile_sklep <> 0", zmr.ReplaceAmrykany(sklep_skrot),
                      zmr.Dat(user, g, idurzadzenia, polenazw: "Dz.ddout_data_wyst", dzien: DateTime.Today.AddDays(dni2), dzien2: DateTime.Today.AddDays(dni2))
                      , zmr.ReplaceAmrykany(ddout_id), TTR_OUTWZ_2, greq
                                            );

                    // Same price-list rule as in the branch without a document id; only the base
                    // query differs.
                    if (tryb.ToLower().Equals("całość"))
                    {
                        string rabatcen = "";
                        string s2bb = string.Format(@"Select top 1 lcen_nazwa_id from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='{0}'", zmr.ReplaceAmrykany(sklep_skrot));
                        try
                        {
                            string[] fields = new string[] { "lcen_nazwa_id" };
                            rabatcen = pb1.SQL_Select(user, g, idurzadzenia, s2bb, fields)[0];
                            pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:NAZWA(" + sklep_skrot + "):" + rabatcen);
                        }
                        catch (Exception ecen)
                        {
                            rabatcen = "!!!!@!@!@!@!@";
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:rabatcen:" + ecen.ToString());
                        }

                        s2b += " \r\n                                      and (";
                        s2b += @"     
                                        (Select top 1 1 from [KONTRAHENCI_RABATY_CEN] as rc 
                                                        inner join kontrahenci as k on rc.konh_id=k.konh_id 
                                                        where k.konh_naz_skrot='" + zmr.ReplaceAmrykany(sklep_skrot) + @"' 
                                                            and rc.prod_id=p.prod_id 
                                                            and rc.[CENA_PO_RABACIE_B]<>0
                                        )=1";
                        s2b += " or " + zmw.T_CENNIKI_CenaStr(user, g, idurzadzenia, DateTime.Today.AddDays(dni2), rabatcen, "p.") + "<>0";
                        s2b += " )";
                    }
                    else
                    {
                        // The nonzero filter here matches the single-document sums above: issued
                        // quantity from document {2}, and shortages filtered by shop, day and
                        // numer_dok_wis.
                        s2b += string.Format(@"
                        and ((
                        isnull((select sum(dzz.zddout_ilosc) from " + dokdok + @"_zawart as dzz inner join " + dokdok + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.ddout_id={2}
                         ),0) <>0
                        ) or (
                         isnull((select sum(dzz.zddout_ilosc_braki) from " + dokzwr + @"_zawart as dzz inner join " + dokzwr + @" as dz on dzz.ddout_id = dz.ddout_id
                                        where dzz.prod_id = p.prod_id
                                        and dz.konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                                        and {1}
                                        {4}
                                        {3}
                         ),0) <>0
                        ))", zmr.ReplaceAmrykany(sklep_skrot),
                        zmr.Dat(user, g, idurzadzenia, polenazw: "Dz.ddout_data_wyst", dzien: DateTime.Today.AddDays(dni2), dzien2: DateTime.Today.AddDays(dni2))
                        , zmr.ReplaceAmrykany(ddout_id), TTR_OUTWZ_2, greq);
                    }
                }





                // For either branch, the group filter is also applied to the outer product rows,
                // with dz. rewritten to p.
                s2b += greq.Replace("dz.", "p.");

                s2b += string.Format(@"
                        order by p.prod_numer_id");

                // Only these five columns are handed to the reader, and "#" and "!@$!" are passed
                // as its last two arguments, as in the other list methods.
                string[] fields2 = new string[] { "prod_id", "prod_naz_skrot", "ilosc", "prod_nazwa_id", "przyjeto" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, s2b, fields2, "#", "!@$!");
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_dost_Lista_pozycje:" + e.ToString());
                return "Błąd";
            }
        }




        #endregion

    }
}
