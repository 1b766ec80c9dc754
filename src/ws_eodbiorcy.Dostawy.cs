/*
 * Three SOAP web methods build T-SQL text for per-product lists and return the result of
 * pb1.SQL_SelectStr_pusta as one delimited string, or "Błąd" on any failure. Each one first checks
 * the caller's token with pb1.IsTokenOkIU and logs the call. It then turns a day, or a document
 * header, into a DateTime, collects filter fragments from zms into sqlwar, and formats them into a
 * query over produkty. The first two methods cover holiday orders (czyswiateczne=1) for one
 * customer short name and day: the first gives per-product totals, the second gives per-comment
 * detail rows. The third gives delivery, return and order quantities per product for a delivery
 * document read from tables the caller names. Calls share no state; every value lives in locals.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Services;

namespace welrotix
{
    public partial class ws_eodbiorcy : System.Web.Services.WebService
    {
        /// <summary>
        /// For each product flagged prod_on and actSwietaMob, returns two holiday-order totals for
        /// the customer whose konh_naz_skrot equals sklep_skrot on the given day. ilosc1 covers
        /// order lines with no comment naming a recipient. ilosc2 covers lines where the order
        /// header or a comment names one. The remaining listed columns are filled with '' or 0, so
        /// every row has the same shape. When tryb is anything other than "całość", the list is cut
        /// to products that have an order or template amount for that day.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista_pozycje_SW(string user,
                        string g, 
                        string idurzadzenia,                       
                        string sklep_skrot, 
                        string grupaPr, 
                        string dzienYYYYMMDD,
                        string tryb,
                        string rodzajzam)
        {
            //zmienne
            string SQL1 = "";            
            
            try
            {
                // The token check runs before logging and before any database work. A rejected
                // token gets the same "Błąd" reply as a failure, so callers cannot tell the two
                // apart.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_SW"))
                {
                    return "Błąd";
                }
                // The day string is logged exactly as received, before it is parsed.
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_SW:dzienYYYYMMDD:" + dzienYYYYMMDD);

                DateTime przekazany_dzien = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);

                string sqlwar = "";
                // sqlwar is inserted at slot {4} inside each order subquery, where dz and dzz are
                // the aliases of the order header and order line tables.
                sqlwar += zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                sqlwar += zms.SYS_WAR_swiąASO(user, g, idurzadzenia, zmr.ReplaceAmrykany(rodzajzam));
                string p_ID_FIRMA_USER = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));

                // Each subquery resolves konh_id from konh_naz_skrot through isnull(...,0), so an
                // unknown short name matches konh_id 0 instead of failing. {1} is the Dz.DATA
                // condition built by zmr.Dat. The replace/cast/round chain returns the sum as
                // text: a value printed as 12.000000 becomes 12, while 12.500000 keeps its
                // decimals. A line with a dok_zam_komentarze row whose OdbiorcaStr1 is non-empty
                // is left out of ilosc1 and counted in ilosc2.
                SQL1 = string.Format(@"SELECT 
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
									and (dz.odbiorcastr<>'' or (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1)
                        ) as ilosc2
                    ,'' as iloscsz
                    ,'' as iloscm7
                    ,'' as iloscs7
                    ,'' as wpisano1
                    ,'' as sprzedarzm7a
                    ,0 as CzyProdukujemy
                    from produkty as p where 1=1
                        and prod_on <> 0 and actSwietaMob <> 0", 
                    zmr.ReplaceAmrykany(sklep_skrot), 
                    zmr.Dat(user, g, idurzadzenia, przekazany_dzien.Date, "Dz.DATA", przekazany_dzien.Date),
                    zmi.Conver_Szablony(user, g, idurzadzenia, przekazany_dzien.Date, "0"),
                    zmr.Dat(user, g, idurzadzenia, przekazany_dzien.Date, "Dz.DATA", przekazany_dzien.Date),
                    sqlwar,
                    zmr.Dat(user, g, idurzadzenia, przekazany_dzien.Date, "Dz.ddout_data_wyst", przekazany_dzien.Date),
                    zmr.Dat(user, g, idurzadzenia, przekazany_dzien.Date, "usunieto.DATA_DOKUMENTU", przekazany_dzien.Date),
                    p_ID_FIRMA_USER, user, idurzadzenia,
                    zmr.Dat(user, g, idurzadzenia, przekazany_dzien.Date, "Dz.ddout_data_wyst", przekazany_dzien.Date),
                    zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, przekazany_dzien.Date, "p"));

                // tryb is lower-cased before the comparison, so "CAŁOŚĆ" and "Całość" also skip
                // the extra filter. A null tryb throws here, and the outer catch turns that into
                // "Błąd".
                if (!tryb.ToLower().Equals("całość"))
                {
                    // A product is kept when either of two amounts is non-zero. The first is its
                    // summed order quantity for the customer and day. The second is its active
                    // holiday template amount for template day {2}, taken from
                    // zmi.Conver_Szablony, and for the customer's template kind from
                    // kontrahenci_parametry. isnull(...,0) turns a sum over no rows into 0, so a
                    // product with no order and no template drops out.
                    SQL1 += string.Format(@"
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
                        )",
                    zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, przekazany_dzien.Date, "Dz.DATA", przekazany_dzien.Date), zmi.Conver_Szablony(user, g, idurzadzenia, przekazany_dzien.Date, "0"), zmr.Dat(user, g, idurzadzenia, przekazany_dzien.Date, "Dz.DATA", przekazany_dzien.Date), sqlwar);
                }

                // The fragments are appended again to the outer WHERE, with "dz." rewritten to
                // "p." so they apply to the produkty row itself. For example, " and dz.X=1" would
                // become " and p.X=1". Replace is case-sensitive, so a "Dz." prefix is left
                // unchanged.
                SQL1 += sqlwar.Replace("dz.", "p.");

                // Rows come back ordered by prod_numer_id.
                SQL1 += string.Format(@"
                        order by p.prod_numer_id");

                // nazwy lists the column names handed to pb1.SQL_SelectStr_pusta together with the
                // "#" and "!@$!" separators. The placeholder columns in the SELECT give each
                // listed name a matching column.
                string[] nazwy = new string[] { "prod_id", "prod_naz_skrot", "ilosc1", "ilosc2", "iloscm7", "iloscsz", "prod_nazwa_id","iloscs7",
                    "wpisano1","sprzedarzm7a","CzyProdukujemy"};

                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, SQL1, nazwy, "#", "!@$!");
            }
            catch (Exception ex1)
            {
                // Any exception, including one from parsing or from a null argument, is logged
                // with its full text and reported to the caller as "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_Lista_pozycje:" + ex1.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns one row per dok_zam_komentarze entry, joined to its order line on zam_id,
        /// prod_id, id_poz and wyjazd. Rows are limited to holiday orders of the customer named by
        /// sklep_skrot on the given day, where the comment's OdbiorcaStr1 or the order's
        /// odbiorcastr is non-empty. ilosc is the single line quantity, not a sum, and cena is
        /// always 0. Products must be flagged actSwietaMob, and this method has no tryb filter. A
        /// line that has two matching comment rows appears twice.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista_pozycje_detal_SW(string user,
            string g,
            string idurzadzenia,
            string sklep_skrot,
            string grupaPr,
            string dzienYYYYMMDD,
            string prod_skrot)
        {
            //zmienne
            string SQL1 = "";

            try
            {
                // This is the same token gate as the summary method, with "Błąd" returned on
                // rejection.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_detal_SW"))
                {
                    return "Błąd";
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_detal_SW:dzienYYYYMMDD:" + dzienYYYYMMDD);

                DateTime przekazany_dzien = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);

                string sqlwar = "";
                // Only the product-group fragment goes into sqlwar here, because this method takes
                // no order-kind argument.
                sqlwar += zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                string p_ID_FIRMA_USER = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));           

                // The customer id falls back to 0 for an unknown short name. {1} is the Dz.DATA
                // condition and {4} is the group filter. The replace/cast/round chain turns a
                // quantity printed as 4.000000 into 4.
                SQL1 = string.Format(@"SELECT 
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
					and (dzk.OdbiorcaStr1<>'' or dz.odbiorcastr<>'') 
                    and p.actSwietaMob <> 0",
                    zmr.ReplaceAmrykany(sklep_skrot),
                    zmr.Dat(user, g, idurzadzenia, przekazany_dzien.Date, "Dz.DATA", przekazany_dzien.Date),
                    zmi.Conver_Szablony(user, g, idurzadzenia, przekazany_dzien.Date, "0"),
                    zmr.Dat(user, g, idurzadzenia, przekazany_dzien.Date, "Dz.DATA", przekazany_dzien.Date),
                    sqlwar,
                    zmr.Dat(user, g, idurzadzenia, przekazany_dzien.Date, "Dz.ddout_data_wyst", przekazany_dzien.Date),
                    zmr.Dat(user, g, idurzadzenia, przekazany_dzien.Date, "usunieto.DATA_DOKUMENTU", przekazany_dzien.Date),
                    p_ID_FIRMA_USER, user, idurzadzenia,
                    zmr.Dat(user, g, idurzadzenia, przekazany_dzien.Date, "Dz.ddout_data_wyst", przekazany_dzien.Date),
                    zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, przekazany_dzien.Date, "p"));

                // As in the summary method, the group fragment is re-applied to the outer produkty
                // row with "dz." rewritten to "p.".
                SQL1 += sqlwar.Replace("dz.", "p.");

                SQL1 += string.Format(@"
                        order by p.prod_numer_id");

                // The seven names match the seven selected columns.
                string[] nazwy = new string[] { "OdbiorcaStr1", "prod_id","id_poz", "prod_naz_skrot", "prod_nazwa_id","ilosc", "cena" };

                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, SQL1, nazwy, "#", "!@$!");
            }
            catch (Exception ex1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_Lista_pozycje:" + ex1.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Lists, per product, values for the customer of one delivery document: ilosc (delivered),
        /// przyjeto (delivered minus braki and wybraki), nadwyzki, braki and the ordered quantity
        /// Zam. TablDST and TablZWR name the delivery and return header tables. Their line tables
        /// use the same names with _zawart appended. The header of ddout_id in TablDST supplies the
        /// customer, the day, the product group and zmiany_nr, and zmiany_nr picks the order
        /// quantity column. With tryb "całość" every active priced product is listed. Any other
        /// value lists only products with some delivery, return or order amount.
        /// </summary>
        [WebMethod]
        public string mk_dost_Lista_pozycje(string user, 
                        string g, 
                        string idurzadzenia, 
                        string grupaPr, 
                        string tryb, 
                        string ddout_id,
                        string TablDST, string TablZWR)
        {
            //zmienne
            string SQL1 = "";
            // Receives zmiany_nr from the header. It becomes the suffix of the order quantity
            // column dzz.ilosc{5}.
            string p_ddout_data_wyst = "";
            // Holds the header's ddout_data_wyst as 10-character text, parsed later into
            // przekazany_dzien.
            string p_dzienYYYYMMDDk = "";
            // Holds the customer konh_id from the header. An empty value means the lookup found no
            // document.
            string p_KONH_ID_krajowa = "";
            // Holds the header's id_grprod. When it is non-empty, it narrows the order subquery to
            // that product group.
            string f_ID_GRPROD = "";

            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_dost_Lista_pozycje"))
                {
                    return "Błąd";
                }

                // Both table names are pasted straight into the SQL text, with "_zawart" appended
                // for the line tables. They must therefore be non-empty and contain only letters,
                // digits, underscore and dot. For example, "dok_dst" and "dbo.dok_dst" pass, while
                // "dok dst" fails, is logged, and returns "Błąd".
                if (string.IsNullOrEmpty(TablDST) || string.IsNullOrEmpty(TablZWR)
                    || !Regex.IsMatch(TablDST, @"^[A-Za-z0-9_.]+$") || !Regex.IsMatch(TablZWR, @"^[A-Za-z0-9_.]+$"))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_dost_Lista_pozycje:Niepoprawna nazwa tabeli");
                    return "Błąd";
                }

                long ddout_id_liczba;
                // A non-empty ddout_id must parse as a long: "1234" passes and "12a" fails. An
                // empty ddout_id goes on to the header lookup.
                if (!string.IsNullOrEmpty(ddout_id) && !long.TryParse(ddout_id, out ddout_id_liczba))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_dost_Lista_pozycje:Niepoprawny identyfikator dokumentu");
                    return "Błąd";
                }

                //pobieranie naglowka
                string SQLw = string.Format(@"Select top 1 zmiany_nr,substring(convert(nvarchar,ddout_data_wyst,120),1,10) as dzienYYYYMMDDk,konh_id,id_grprod from {0} where ddout_id='{1}'",
                                zmr.ReplaceAmrykany(TablDST), zmr.ReplaceAmrykany(ddout_id));
                // The header query reads zmiany_nr, the document date as the first ten characters
                // of style 120 (year-month-day with dashes), konh_id and id_grprod. The inner try
                // turns any failure of this lookup into a logged "Błąd" before a list query is
                // built, and that includes an index error if fewer values come back.
                try
                {
                    string[] nazwyw = new string[] { "zmiany_nr", "dzienYYYYMMDDk", "konh_id", "id_grprod" };
                    // The values are read by position, in the order given in nazwyw.
                    string[] dist = pb1.SQL_Select(user, g, idurzadzenia, SQLw, nazwyw);
                    p_ddout_data_wyst = dist[0];
                    p_dzienYYYYMMDDk = dist[1];
                    p_KONH_ID_krajowa = dist[2];
                    f_ID_GRPROD = dist[3];

                    pb1.dologuIU(user, g, idurzadzenia, "mk_dost_Lista_pozycje:kurs:" + p_ddout_data_wyst);
                    pb1.dologuIU(user, g, idurzadzenia, "mk_dost_Lista_pozycje:dzienYYYYMMDD:" + p_dzienYYYYMMDDk);
                    pb1.dologuIU(user, g, idurzadzenia, "mk_dost_Lista_pozycje:kid:" + p_KONH_ID_krajowa);
                    pb1.dologuIU(user, g, idurzadzenia, "mk_dost_Lista_pozycje:id_grprod:" + f_ID_GRPROD);
                }
                catch (Exception ex1)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_dost_Lista_pozycje:" + ex1.ToString());
                    return "Błąd";
                }

                // An empty konh_id is treated as a missing document: it is logged together with
                // ddout_id, and the call returns "Błąd". Every path below can rely on a non-empty
                // customer id.
                if (p_KONH_ID_krajowa.Equals(""))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_dost_Lista_pozycje:Brak dokumentu:" + ddout_id);
                    return "Błąd";       
                }              

                // Every date condition below uses the header's day, not a day supplied by the
                // caller.
                DateTime przekazany_dzien = zmr.ToDateTimeYYYYMMDD(p_dzienYYYYMMDDk);

                string sqlwar = "";
                sqlwar += zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                // sqlwar2 fills only slot {7} of the order subquery, so the delivery and return
                // sums are not narrowed by it. For example, id_grprod 5 gives " and
                // p.ID_GRPROD=5".
                string sqlwar2 = "";
                if (!f_ID_GRPROD.Equals(""))
                {
                    sqlwar2 = " and p.ID_GRPROD=" + f_ID_GRPROD;
                }

                // With an empty ddout_id, delivery and return amounts are summed over all
                // documents of the customer whose ddout_data_wyst matches the header day ({1}),
                // not over a single document.
                if (ddout_id.Equals(""))
                {
                    // przyjeto subtracts the returned braki+wybraki from the delivered sum:
                    // delivered 10 with braki 2 and wybraki 1 gives 7. nadwyzki negates the sum of
                    // negative braki, so return rows of -3 and -1 give 4, while braki sums only
                    // positive rows. Zam sums dzz.ilosc{5}: with zmiany_nr 2 the column read is
                    // dzz.ilosc2, matched on the customer, the dok_zam day {6} and sqlwar2. Zam is
                    // '-' when no order line exists. Every other sum is wrapped in isnull, so it
                    // gives 0 when there are no rows.
                    SQL1 = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select sum(dzz.zddout_ilosc) from  " + TablDST + @"_zawart as dzz inner join " + TablDST + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {1}
                                        {4}
                         ),0) as ilosc
                        ,isnull((select sum(dzz.zddout_ilosc) from " + TablDST + @"_zawart as dzz inner join " + TablDST + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {1}
                                        {4}
                         ),0)
                        -isnull((select sum(dzz.zddout_ilosc_braki+dzz.zddout_ilosc_wybraki) from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {1}
                                        {4}
                         ),0) as przyjeto
                        ,isnull((select -sum(dzz.zddout_ilosc_braki) from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.zddout_ilosc_braki< 0 and dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {1}
                                        {4}
                         ),0) as nadwyzki
                        ,isnull((select sum(dzz.zddout_ilosc_braki) from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.zddout_ilosc_braki> 0 and dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {1}
                                        {4}
                         ),0) as braki
                        ,isnull((select sum(dzz.zddout_ilosc_wybraki) from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.zddout_ilosc_wybraki<>0 and dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {1}
                                        {4}
                         ),0) as wybraki
                        ,'' as wybrakiopis
                        ,0 as degustacja
                        ,isnull((select replace(cast(round(sum(dzz.ilosc{5}),3) as nvarchar),'.000000','')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    where dz.konh_id={0}
                                      and {6} {7}
                                      and dzz.prod_id=p.prod_id) ,'-') as Zam
                        from produkty as p where 1=1 ",
                        p_KONH_ID_krajowa,
                        zmr.Dat(user, g, idurzadzenia, przekazany_dzien.Date, "Dz.ddout_data_wyst", przekazany_dzien.Date),
                        "",
                        "",
                        sqlwar,
                        p_ddout_data_wyst, zmr.Dat(user, g, idurzadzenia, przekazany_dzien.Date, "Dz.data", przekazany_dzien.Date),
                        sqlwar2);

                    // With "całość", only products that are switched on (prod_on) and flagged
                    // ACT_mobile_sklep are listed, whatever their amounts.
                    if (tryb.ToLower().Equals("całość"))
                    {
                        SQL1 += " and prod_on <> 0 and ACT_mobile_sklep <> 0";
                    }                    

                    // The customer's lcen_nazwa_id selects the price list used to test whether a
                    // product has a price.
                    if (tryb.ToLower().Equals("całość"))
                    {
                        string cena_na_dzien = "";
                        string SQLw2 = string.Format("Select top 1 lcen_nazwa_id from kontrahenci where konh_id='{0}'", p_KONH_ID_krajowa);
                        try
                        {
                            string[] nazwyw2 = new string[] { "lcen_nazwa_id" };
                            // The first returned value is used as the price-list id.
                            cena_na_dzien = pb1.SQL_Select(user, g, idurzadzenia, SQLw2, nazwyw2)[0];
                            pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:kid(" + p_KONH_ID_krajowa + "):" + cena_na_dzien);
                        }
                        catch (Exception ex1)
                        {
                            // If the price-list lookup throws, cena_na_dzien is set to a fixed
                            // marker string and the query is still built. The discount test can
                            // still admit products in that case.
                            cena_na_dzien = "!!!!@!@!@!@!@";
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:rabatcen:" + ex1.ToString());
                        }

                        // A product passes if the customer has a KONTRAHENCI_RABATY_CEN row for it
                        // with non-zero CENA_PO_RABACIE_B. It also passes if the price expression
                        // from zmw.T_CENNIKI_CenaStr, for that price list and day, is non-zero.
                        // The surrounding parentheses keep the OR from binding with the earlier
                        // AND conditions.
                        SQL1 += @" 
                                      and (";
                        SQL1 += @"     
                                        (Select top 1 1 from [KONTRAHENCI_RABATY_CEN] as rc 
                                                        where rc.konh_id='" + p_KONH_ID_krajowa + @"' 
                                                            and rc.prod_id=p.prod_id 
                                                            and rc.[CENA_PO_RABACIE_B]<>0
                                        )=1";
                        SQL1 += @" or " + zmw.T_CENNIKI_CenaStr(user, g, idurzadzenia, przekazany_dzien.Date, cena_na_dzien, "p.") + "<>0";
                        SQL1 += @" )";
                    }
                    else
                    {
                        // In any other mode, a product is kept only if its delivery sum, its
                        // returned braki+wybraki, or its order quantity is non-zero. A product
                        // delivered 0 that has only a return still appears.
                        SQL1 += string.Format(@"
                        and ((
                        isnull((select sum(dzz.zddout_ilosc) from " + TablDST + @"_zawart as dzz inner join " + TablDST + @" as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {1}
                                        {4}
                         ),0) <>0
                        ) or (
                         isnull((select sum(dzz.zddout_ilosc_braki+dzz.zddout_ilosc_wybraki) from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id = dz.ddout_id
                                    where dzz.prod_id = p.prod_id
                                        and dz.konh_id = {0}
                                        and {1}
                                        {4}
                         ),0) <>0
                        ) or (
                          isnull((select round(sum(dzz.ilosc{5}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    where dz.konh_id={0}
                                      and {6}  {7}
                                      and dzz.prod_id=p.prod_id) ,0)<>0
                        ))",
                        p_KONH_ID_krajowa,
                        zmr.Dat(user, g, idurzadzenia, przekazany_dzien.Date, "Dz.ddout_data_wyst", przekazany_dzien.Date),
                        "",
                        "",
                        sqlwar,
                        p_ddout_data_wyst, zmr.Dat(user, g, idurzadzenia, przekazany_dzien.Date, "Dz.data", przekazany_dzien.Date),
                        sqlwar2);
                    }
                }
                else
                {
                    // With a document id, the delivery columns come from that one document. The
                    // return columns still use the customer and day, plus sqlwar4, which selects
                    // return documents by numer_dok_wis.
                    string s_dokument = "";
                    string sqlwar4 = "";
                    if ("B".Equals(""))
                    {
                        s_dokument = "Z";
                    }
                    else
                    {
                        s_dokument = "B";
                    }
                    
                    // In this branch ddout_id is non-empty, so only "0" reaches the first case,
                    // which matches every return whose numer_dok_wis starts with the prefix
                    // letter. Otherwise numer_dok_wis must equal the prefix plus the id exactly:
                    // prefix B with ddout_id 1234 gives 'B1234'.
                    if (ddout_id.Equals("") || ddout_id.Equals("0"))
                    {
                        sqlwar4 = " and substring(numer_dok_wis,1,1) = '" + s_dokument + "'";
                    }
                    else
                    {
                        s_dokument = s_dokument + zmr.ReplaceAmrykany(ddout_id);
                        sqlwar4 = " and numer_dok_wis = '" + s_dokument + "'";
                    }                   

                    // The columns are the same as in the customer-wide query, except that ilosc
                    // and the delivered part of przyjeto are summed over document {2} alone. Each
                    // return sum also adds sqlwar4 at {3}. Zam is unchanged and still depends on
                    // the header day and zmiany_nr.
                    SQL1 = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select sum(dzz.zddout_ilosc) from " + TablDST + @"_zawart as dzz inner join " + TablDST + @" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.ddout_id={2}
                         ),0) as ilosc
                        ,isnull((select sum(dzz.zddout_ilosc) from " + TablDST + @"_zawart as dzz inner join " + TablDST + @" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.ddout_id={2}
                         ),0)
                        -isnull((select sum(dzz.zddout_ilosc_braki+dzz.zddout_ilosc_wybraki) from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {1}
                                        {4}
                                        {3}
                         ),0) as przyjeto
                        ,isnull((select -sum(dzz.zddout_ilosc_braki) from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.zddout_ilosc_braki<0 and dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {1}
                                        {4}
                                        {3}
                         ),0) as nadwyzki
                        ,isnull((select sum(dzz.zddout_ilosc_braki) from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.zddout_ilosc_braki>0 and dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {1}
                                        {4}
                                        {3}
                         ),0) as braki
                        ,isnull((select -sum(dzz.zddout_ilosc_wybraki) from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.zddout_ilosc_wybraki<>0 and dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {1}
                                        {4}
                                        {3}
                         ),0) as wybraki
                        ,'' as wybrakiopis
                        ,0 as degustacja
                        ,isnull((select replace(cast(round(sum(dzz.ilosc{5}),3) as nvarchar),'.000000','')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    where dz.konh_id={0}
                                      and {6}  {7}
                                      and dzz.prod_id=p.prod_id) ,'-') as Zam
                        from produkty as p where 1=1 ",
                        p_KONH_ID_krajowa,
                        zmr.Dat(user, g, idurzadzenia, przekazany_dzien.Date, "Dz.ddout_data_wyst", przekazany_dzien.Date),
                        zmr.ReplaceAmrykany(ddout_id),
                        sqlwar4,
                        sqlwar,
                        p_ddout_data_wyst, zmr.Dat(user, g, idurzadzenia, przekazany_dzien.Date, "Dz.data", przekazany_dzien.Date),
                        sqlwar2);

                    // This is the same active-product restriction as in the customer-wide branch.
                    if (tryb.ToLower().Equals("całość"))
                    {
                        SQL1 += " and prod_on <> 0 and ACT_mobile_sklep <> 0";
                    }

                    // This is the same price-list lookup and price/discount test as in the
                    // customer-wide branch, using the header's customer.
                    if (tryb.ToLower().Equals("całość"))
                    {
                        string cena_na_dzien = "";
                        string SQLw2 = string.Format("Select top 1 lcen_nazwa_id from kontrahenci where konh_id='{0}'", p_KONH_ID_krajowa);
                        try
                        {
                            string[] nazwyw2 = new string[] { "lcen_nazwa_id" };
                            cena_na_dzien = pb1.SQL_Select(user, g, idurzadzenia, SQLw2, nazwyw2)[0];
                            pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:kid(" + p_KONH_ID_krajowa + "):" + cena_na_dzien);
                        }
                        catch (Exception ex1)
                        {
                            cena_na_dzien = "!!!!@!@!@!@!@";
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:rabatcen:" + ex1.ToString());
                        }

                        SQL1 += @" 
                                      and (";
                        SQL1 += @"     
                                        (Select top 1 1 from [KONTRAHENCI_RABATY_CEN] as rc 
                                                        where rc.konh_id='" + p_KONH_ID_krajowa + @"' 
                                                            and rc.prod_id=p.prod_id 
                                                            and rc.[CENA_PO_RABACIE_B]<>0
                                        )=1";
                        SQL1 += @" or " + zmw.T_CENNIKI_CenaStr(user, g, idurzadzenia, przekazany_dzien.Date, cena_na_dzien, "p.") + "<>0";
                        SQL1 += @" )";

                    }
                    else
                    {
                        // Outside "całość", the delivery test is limited to document {2}, while
                        // the return test uses the customer, the day and sqlwar4. The order test
                        // matches the customer-wide branch.
                        SQL1 += string.Format(@"
                        and ((
                        isnull((select sum(dzz.zddout_ilosc) from " + TablDST + @"_zawart as dzz inner join " + TablDST + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.ddout_id={2}
                         ),0) <>0
                        ) or (
                         isnull((select sum(dzz.zddout_ilosc_braki+dzz.zddout_ilosc_wybraki) from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id = dz.ddout_id
                                        where dzz.prod_id = p.prod_id
                                        and dz.konh_id = {0}
                                        and {1}
                                        {4}
                                        {3}
                         ),0) <>0
                        ) or (
                          isnull((select round(sum(dzz.ilosc{5}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    where dz.konh_id={0}
                                      and {6} {7}
                                      and dzz.prod_id=p.prod_id) ,0)<>0
                        ))",
                        p_KONH_ID_krajowa,
                        zmr.Dat(user, g, idurzadzenia, przekazany_dzien.Date, "Dz.ddout_data_wyst", przekazany_dzien.Date),
                        zmr.ReplaceAmrykany(ddout_id),
                        sqlwar4,
                        sqlwar,
                        p_ddout_data_wyst, zmr.Dat(user, g, idurzadzenia, przekazany_dzien.Date, "Dz.data", przekazany_dzien.Date),
                        sqlwar2);
                    }
                }                

                // The group fragment is applied once more to the outer produkty row, with "dz."
                // rewritten to "p.", and rows are ordered by prod_numer_id.
                SQL1 += sqlwar.Replace("dz.", "p.");
                SQL1 += string.Format(@"
                        order by p.prod_numer_id");

                // These eight names are the columns handed to pb1.SQL_SelectStr_pusta for the
                // reply.
                string[] nazwy = new string[] { "prod_id", "prod_naz_skrot", "ilosc", "prod_nazwa_id", "przyjeto", "nadwyzki", "braki", "Zam" };

                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, SQL1, nazwy, "#", "!@$!");
            }
            catch (Exception ex1)
            {
                // Any exception not caught earlier, such as a null tryb or grupaPr, is logged in
                // full and reported as "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_dost_Lista_pozycje:" + ex1.ToString());
                return "Błąd";
            }

        }
    }
}
