/*
 * Serves a mobile client's order screens as web methods. Each method checks the token with
 * pb1.IsTokenOkIU, builds one SQL text with string.Format from the request values and returns the
 * result of a pb1 call, or "Błąd" when a check or step fails. The list methods select active
 * products and add correlated subqueries per product for a target day: ordered quantities,
 * template quantities, the same day a week earlier and sales. The status methods read or overwrite
 * status_id on the store's orders for that day. The regular methods take the target day as today
 * shifted by dni, while the _SW methods take a parsed date and use only rows with czyswiateczne=1.
 */
using System;
using System.Web.Services;
using System.Globalization;
using System.Text.RegularExpressions;

namespace welrotix
{
    public partial class ws_ekierowca : System.Web.Services.WebService
    {
        #region mk_Zamowienia

        #region Zatrzymane

        /// <summary>
        /// Returns one row per active, priced product for store sklep_skrot and the day dni days
        /// from today, as text from pb1.SQL_SelectStr_pusta. Each row carries ordered quantities,
        /// template quantities, week-earlier orders and sales, a wpisano flag and CzyProdukujemy.
        /// tryb other than "całość" keeps only products that already have an order or template
        /// quantity.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot,
                                                                          string grupaPr, string dni, string tryb, string grAso, string kurs)
        {
            try
            {
                // A failed token check returns "Błąd" before anything is logged or queried.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje")) { return "Błąd"; }


                // Each request value is logged separately so the parameters of a failing call can
                // be traced.
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:sklep_skrot:" + sklep_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:grupaPr:" + grupaPr);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:dni:" + dni);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:grAso:" + grAso);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:kurs:" + kurs);

                // kurs becomes part of a column name (dzz.ilosc{12} and dz.ilosc{5}), so a
                // non-empty value must consist only of letters, digits and underscore. For
                // example, "2" yields dzz.ilosc2, while an empty kurs skips the check and yields
                // dzz.ilosc.
                if (!string.IsNullOrEmpty(kurs) && !Regex.IsMatch(kurs, "^[A-Za-z0-9_]+$")) { return "Błąd"; }

                string str1 = "";
                int i = 0;

                // i is the day offset used for every date below: the target day is
                // DateTime.Today.AddDays(i) and the comparison day is AddDays(i - 7). For example,
                // i = 1 targets tomorrow and makes the week-earlier columns look at the day six
                // days ago.
                i = zmr.varlong(dni);

                string strw = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                // A non-empty grAso adds an exact match on p.grupa2, and an empty one adds
                // nothing. A null grAso makes Equals throw, which the outer catch turns into
                // "Błąd".
                if (!(grAso.Equals("")))
                {
                    strw = strw + "\r\n" +
                        string.Format(@"                        and p.grupa2 = '{0}'",
                                                zmr.ReplaceAmrykany(grAso));
                }
                // idkont goes unquoted into login_id={6} or {7} of the wpisano subquery.
                string idkont = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));


                // The first layout is used only when pb1.NIP equals one of the two literals
                // exactly. In it, ilosc1 and ilosc2 are numbers defaulting to 0, and iloscs7 and
                // iloscs are constant 0. The other layout returns ilosc1 and ilosc2 as text, NULL
                // when there is no order line, and fills iloscs7 with week-earlier sales.
                if (pb1.NIP == "!9441860268" || pb1.NIP == "!9442182089")
                {
                    // {1}, {3} and {5} are date conditions from zmr.Dat for the target day, the
                    // day a week earlier and the deletion date, {9} covers week-earlier sales and
                    // {2} is the template day code. wpisano is '1' when an order line exists for
                    // the target day; otherwise it is '1' when a deletion record of type
                    // zamowienia exists from this login, user and device ('ANDR:' + idurzadzenia)
                    // for that day and store; otherwise it is ''.
                    str1 = string.Format(@"SELECT 
                        p.prod_id 
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                             ,grupa2
                       ,isnull((select round(sum(dzz.ilosc{12}),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {1}
                                        {4}
                                ),0) as ilosc1
                        ,isnull((select round(sum(dzz.ilosc2),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {1}
                                        {4}
                                ),0) as ilosc2
                        ,isnull((select round(sum(dz.ilosc{12}),3)  from dok_zam_szablony as dz  
                                    where dz.czyswiateczne=0 
                                          and dz.dzien='{2}'
                                          and dz.ACTIVE<>0
                                          and dz.prod_id=p.prod_id 
                                          and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                          and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                          {4}
                        ),0) as iloscsz
                        ,isnull((select round(sum(dzz.ilosc{12}),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {3}
                                        {4}
                                ) ,0) as iloscm7
                        ,0 as iloscs7
                        ,0 as iloscs
                        ,isnull((select top 1 '1' from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {1}
                                        {4}
                                ),isnull(
                                (SELECT top 1 '1' FROM [usunieto] inner join usunieto_zawart on usunieto.poprawiano_id=usunieto_zawart.poprawiano_id where 
                                rodzaj='zamowienia' and login_id={6}   and kto_usunol='{7}' and komp='ANDR:'+'{8}' and usunieto_zawart.prod_id=p.prod_id and {5}
                                and usunieto.id_KONTRAHENTA = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'),0) 
                                )
                                ,'')
                                ) as wpisano
                        ,isnull((select round(sum(dzz.zddout_ilosc),3)  from dok_par_zawart as dzz inner join dok_par as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {9}
                                        {4}
                                ) ,0) as sprzedarzm7
                                ,{10} as CzyProdukujemy
                        from produkty as p where 1=1
                            and prod_on<>0 and act_sale<>0"

                        , zmr.ReplaceAmrykany(sklep_skrot)
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i), "Dz.DATA", DateTime.Today.AddDays(i))
                        , zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(i), "0")
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i - 7), "Dz.DATA", DateTime.Today.AddDays(i - 7))
                        , strw
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i), "usunieto.DATA_DOKUMENTU", DateTime.Today.AddDays(i))
                        , idkont
                        , zmr.ReplaceAmrykany(user)
                        , zmr.ReplaceAmrykany(idurzadzenia)
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(i - 7))
                        , zmi.CzyProdukujemyStrZew(user, g, idurzadzenia, DateTime.Today.AddDays(i), "p")
                        , String.Empty
                        , zmr.ReplaceAmrykany(kurs)
                        );
                }
                else
                {
                    // The placeholders differ from the first layout: {5} and {10} both give the
                    // week-earlier sales condition (for iloscs7 and sprzedarzm7), {6} is the
                    // deletion date, {7}-{9} are login, user and device, {11} is CzyProdukujemy
                    // and {12} is kurs. The replace of '.000000' shortens a whole sum such as
                    // "12.000000" to "12" and leaves "12.500000" as it is.
                    str1 = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,grupa2
                        ,(select replace(cast(round(sum(dzz.ilosc{12}),3) as nvarchar),'.000000','') from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ) as ilosc1
                        ,(select replace(cast(round(sum(dzz.ilosc2),3) as nvarchar),'.000000','') from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {1}
                                        {4}
                         ) as ilosc2
                        ,isnull((select round(sum(dz.ilosc{12}),3)  from dok_zam_szablony as dz  
                                    where dz.czyswiateczne=0 
                                          and dz.dzien='{2}'
                                          and dz.ACTIVE<>0
                                          and dz.prod_id=p.prod_id 
                                          and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                          and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                         {4}
                        ),0) as iloscsz
                        ,0 as iloscs
                        ,isnull((select round(sum(dzz.ilosc{12}),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {3}
                                        {4}
                                 ) ,0) as iloscm7
                        ,isnull((select round(sum(dzz.zddout_ilosc),3)  from dok_par_zawart as dzz inner join dok_par as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {5}
                                        {4}
                                 ) ,0) as iloscs7
                        ,isnull((select top 1 '1' from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                                ),isnull(
                                (SELECT top 1 '1' FROM [usunieto] inner join usunieto_zawart on usunieto.poprawiano_id=usunieto_zawart.poprawiano_id where 
                                rodzaj='zamowienia' and login_id={7}   and kto_usunol='{8}' and komp='ANDR:'+'{9}' and usunieto_zawart.prod_id=p.prod_id and {6}
                                and usunieto.id_KONTRAHENTA = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'),0) 
                                )
                                ,'')
                                ) as wpisano
                        ,isnull((select round(sum(dzz.zddout_ilosc),3)  from dok_par_zawart as dzz inner join dok_par as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {10}
                                        {4}
                                ) ,0) as sprzedarzm7
                                ,{11} as CzyProdukujemy
                        from produkty as p where 1=1
                            and prod_on <> 0 and act_sale <> 0"

                        , zmr.ReplaceAmrykany(sklep_skrot)
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i), "Dz.DATA", DateTime.Today.AddDays(i))
                        , zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(i), "0")
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i - 7), "Dz.DATA", DateTime.Today.AddDays(i - 7))
                        , strw
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(i - 7))
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i), "usunieto.DATA_DOKUMENTU", DateTime.Today.AddDays(i))
                        , idkont
                        , zmr.ReplaceAmrykany(user)
                        , zmr.ReplaceAmrykany(idurzadzenia)
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(i - 7))
                        , zmi.CzyProdukujemyStrZew(user, g, idurzadzenia, DateTime.Today.AddDays(i), "p")
                        , zmr.ReplaceAmrykany(kurs)
                        );
                }
                string cenN = "";


                // konh_naz_skrot<>'' means an empty sklep_skrot matches no store row, even one
                // whose short name is empty.
                string ss = string.Format(@"Select top 1 lcen_nazwa_id from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='{0}'", zmr.ReplaceAmrykany(sklep_skrot));
                // A failure here is caught locally, so the product list is still built. cenN takes
                // a fixed literal, and the error is logged under the GetCenaB tag.
                try
                {
                    string[] ch1 = { "lcen_nazwa_id" };
                    cenN = pb1.SQL_Select(user, g, idurzadzenia, ss, ch1)[0];
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:NAZWA(" + sklep_skrot + "):" + cenN);
                }
                catch (Exception ex)
                {
                    cenN = "!!!!@!@!@!@!@";
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:rabatcen:" + ex.ToString());
                }

                // This opens an OR group appended to the outer WHERE. A product is kept only if
                // the store has a non-zero discounted price B for it, or its price-list price for
                // the target day is non-zero.
                str1 = str1 + @" 
                                      and (";
                // The Select top 1 1 ... = 1 test is true when at least one matching discount row
                // exists. With no row the subquery is NULL, the comparison is not true, and only
                // the price-list test remains.
                str1 = str1 + "     \r\n" + string.Format(@"                (Select top 1 1 from [KONTRAHENCI_RABATY_CEN] as rc 
                                                        inner join kontrahenci as k on rc.konh_id=k.konh_id 
                                                        where k.konh_naz_skrot='{0}' 
                                                            and rc.prod_id=p.prod_id 
                                                            and rc.[CENA_PO_RABACIE_B]<>0
                                        )=1", zmr.ReplaceAmrykany(sklep_skrot));
                // The SQL expression returned for the target day, list cenN and alias prefix "p."
                // is compared with <>0 directly in the query text.
                str1 = str1 + " or " + zmw.T_CENNIKI_CenaStr(user, g, idurzadzenia, DateTime.Today.AddDays(i), cenN, "p.") + "<>0";
                str1 = str1 + " )";


                // Any tryb other than "całość" after ToLower, including an empty string, adds the
                // filter below. A null tryb throws, and the outer catch returns "Błąd".
                if (!(tryb.ToLower().Equals("całość")))
                {
                    // Keeps products whose ordered quantity (column suffix kurs) for the target
                    // day is non-zero, or whose active, non-festive template quantity for the day
                    // code is non-zero. Only the template part carries the group condition {4}.
                    str1 = str1 + string.Format(@"
                        and (
                        isnull((select round(sum(dzz.ilosc{5}),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                where dzz.prod_id=p.prod_id and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {1}) ,0)<>0 
                        or      
                        isnull((select round(sum(dz.ilosc{5}),3)  from dok_zam_szablony as dz  
                                where dz.czyswiateczne=0 
                                        and dz.dzien='{2}'
                                        and dz.ACTIVE<>0
                                        and dz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                        {4}
                        ),0) <>0
                        )"

                        , zmr.ReplaceAmrykany(sklep_skrot)
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i), "Dz.DATA", DateTime.Today.AddDays(i))
                        , zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(i), "0")
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i - 7), "Dz.DATA", DateTime.Today.AddDays(i - 7))
                        , strw
                        , zmr.ReplaceAmrykany(kurs)
                        );
                }
                // Applies the group condition to the outer products rows as well. Any "dz." prefix
                // in strw is rewritten to "p." because only alias p is in scope at this level.
                str1 = str1 + strw.Replace("dz.", "p.");

                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                {
                    str1 = str1 + string.Format(@"
                        order by p.prod_numer_id");
                }
                else
                {
                    str1 = str1 + string.Format(@"
                        order by p.prod_nazwa_id");
                }

                // ch names the result columns, by their aliases in str1, handed to
                // pb1.SQL_SelectStr_pusta together with the "#" and "!@$!" literals. Renaming an
                // alias in either query layout needs the same change here.
                string[] ch = { "prod_id", "prod_naz_skrot", "ilosc1", "ilosc2", "iloscm7", "iloscsz", "prod_nazwa_id", "iloscs7", "wpisano", "sprzedarzm7", "CzyProdukujemy", "iloscS", "grupa2" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, str1, ch, "#", "!@$!");
            }
            catch (Exception ex1)
            {
                // Any exception, such as a null tryb or grAso or a failing query, ends here. It is
                // logged through dologuIU, and the client receives "Błąd".
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:mk_Zamowienia_Lista_pozycje:" + ex1.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns status_id of one order of store sklep_skrot dated dni days from today and
        /// matching the group filter. With several matching orders, top 1 without order by returns
        /// any one of them.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_DajStatus(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb, string kurs)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_DajStatus")) { return "Błąd"; }

                string str1 = "";
                int i = 0;

                // The day offset works as in mk_Zamowienia_Lista_pozycje: the order date compared
                // is DateTime.Today.AddDays(i).
                i = zmr.varlong(dni);

                // The group condition is built on dz.ID_GRPROD because the query's only alias is
                // dz (dok_zam).
                string strw = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                // An unknown store name makes the isnull subquery yield konh_id 0, so only orders
                // stored with konh_id 0 could match.
                str1 = str1 + string.Format(@"
                        select top 1 dz.status_id from dok_zam as dz where dz.konh_id= isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                        and {1}
                        {2}
                        ", zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i), "Dz.DATA", DateTime.Today.AddDays(i)), strw);

                string[] ch = { "status_id" };
                string[] a1 = pb1.SQL_Select(user, g, idurzadzenia, str1, ch);
                // When a1 has no first element, the indexing exception is caught here, logged, and
                // "Błąd" is returned instead of a status.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_DajStatus:" + a1[0] + ":");
                    return a1[0];
                }
                catch (Exception ex1)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd:mk_Zamowienia_DajStatus:" + ex1.ToString());
                    return "Błąd";
                }
            }
            catch (Exception ex1)
            {
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:mk_Zamowienia_DajStatus:" + ex1.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Sets status_id on every order of store sklep_skrot dated dni days from today that
        /// matches the group filter. Unlike mk_Zamowienia_DajStatus, it is not limited to one row.
        /// It returns whatever pb1.WykonajUPD returns.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_UstawStatus(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb, string status_id)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_UstawStatus")) { return "Błąd"; }


                // Every call, including a successful one, is logged under a "Błąd:" prefix with
                // the store and the requested status.
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:mk_Zamowienia_UstawStatus:" + sklep_skrot + ":" + status_id);

                int statusLiczba;
                // Only integer text continues, so the value inserted unquoted as {3} is numeric.
                // For example, "3" passes, while "3a" or "" returns "Błąd" with no update.
                if (!int.TryParse(status_id, out statusLiczba)) { return "Błąd"; }

                string str1 = "";
                int i = 0;

                i = zmr.varlong(dni);

                // The dz. alias matches the dok_zam alias used in the update below.
                string strw = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                // The UPDATE ... FROM form lets the target rows be chosen by the same store, date
                // and group conditions that mk_Zamowienia_DajStatus uses.
                str1 = str1 + string.Format(@"
                        update dz set dz.status_id={3} from dok_zam as dz where dz.konh_id= isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                        and {1}
                        {2}
                        ", zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i), "Dz.DATA", DateTime.Today.AddDays(i)), strw, zmr.ReplaceAmrykany(status_id));
                try
                {
                    // Exceptions from the update are logged in the inner catch with the same tag
                    // and return "Błąd".
                    return pb1.WykonajUPD(user, g, idurzadzenia, str1);
                }
                catch (Exception ex1)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd:mk_Zamowienia_UstawStatus:" + ex1.ToString());
                    return "Błąd";
                }
            }
            catch (Exception ex1)
            {
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:mk_Zamowienia_UstawStatus:" + ex1.ToString());
                return "Błąd";
            }
        }

        #endregion


        /// <summary>
        /// Lists festive orders (czyswiateczne=1) for store sklep_skrot on an explicit date, with
        /// one row per product that has actSwietaMob&lt;&gt;0. Order quantities are split by
        /// whether the line has a recipient comment.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista_pozycje_SW(string user, string g, string idurzadzenia, string sklep_skrot,
                                                                          string grupaPr, string dzienYYYYMMDD, string tryb)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_SW")) { return "Błąd"; }

                string str1 = "";


                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_SW:dzienYYYYMMDD:" + dzienYYYYMMDD);

                // Despite the parameter name, the text must be a four-digit year, month and day
                // separated by hyphens. Any other form throws FormatException, which the outer
                // catch turns into "Błąd".
                DateTime idData = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", CultureInfo.InvariantCulture);

                // The group condition is built on p.ID_GRPROD and is inserted as {4} into the
                // order subqueries and the tryb filter.
                string strw = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                string idkont = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));

                // ilosc1 sums festive order lines that have no dok_zam_komentarze row with a
                // non-empty OdbiorcaStr1, because the top 1 1 subquery is NULL for them. ilosc2
                // sums lines that have such a row, where the subquery equals 1, so each line
                // counts in exactly one of the two. The remaining columns are fixed '' or 0.
                str1 = string.Format(@"SELECT 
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
                        and prod_on <> 0 and actSwietaMob <> 0"

                , zmr.ReplaceAmrykany(sklep_skrot)
                , zmr.Dat(user, g, idurzadzenia, idData.Date, "Dz.DATA", idData.Date)
                , zmi.Conver_Szablony(user, g, idurzadzenia, idData.Date, "0")
                , zmr.Dat(user, g, idurzadzenia, idData.Date, "Dz.DATA", idData.Date)
                , strw
                , zmr.Dat(user, g, idurzadzenia, idData.Date, "Dz.ddout_data_wyst", idData.Date)
                , zmr.Dat(user, g, idurzadzenia, idData.Date, "usunieto.DATA_DOKUMENTU", idData.Date)
                , idkont
                , user
                , idurzadzenia
                , zmr.Dat(user, g, idurzadzenia, idData.Date, "Dz.ddout_data_wyst", idData.Date)
                , zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, idData.Date, "p")
                );
                // This is the same tryb rule as in mk_Zamowienia_Lista_pozycje, but the quantity
                // column is fixed to ilosc1 and the template check requires czyswiateczne=1.
                if (!(tryb.ToLower().Equals("całość")))
                {
                    str1 = str1 + string.Format(@"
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
                        )"

                    , zmr.ReplaceAmrykany(sklep_skrot)
                    , zmr.Dat(user, g, idurzadzenia, idData.Date, "Dz.DATA", idData.Date)
                    , zmi.Conver_Szablony(user, g, idurzadzenia, idData.Date, "0")
                    , zmr.Dat(user, g, idurzadzenia, idData.Date, "Dz.DATA", idData.Date)
                    , strw
                    );
                }
                // Applies the group condition to the outer products rows, rewriting any "dz."
                // prefix to "p.".
                str1 = str1 + strw.Replace("dz.", "p.");

                // Sorting here is always by prod_numer_id, regardless of pb1.NIP.
                str1 = str1 + string.Format(@"
                        order by p.prod_numer_id");

                // The column names must match the aliases in str1, including wpisano1 and
                // sprzedarzm7a, which exist only in this query.
                string[] ch = { "prod_id", "prod_naz_skrot", "ilosc1", "ilosc2", "iloscm7", "iloscsz", "prod_nazwa_id", "iloscs7", "wpisano1", "sprzedarzm7a", "CzyProdukujemy" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, str1, ch, "#", "!@$!");
            }
            catch (Exception ex1)
            {
                // Failures, including a bad date or a null tryb, are logged here and return
                // "Błąd".
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:mk_Zamowienia_Lista_pozycje:" + ex1.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns the individual festive order lines of store sklep_skrot on the given date that
        /// carry a non-empty OdbiorcaStr1 comment. These are the lines counted in ilosc2 of
        /// mk_Zamowienia_Lista_pozycje_SW.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista_pozycje_detal_SW(string user, string g, string idurzadzenia, string sklep_skrot,
                                                                          string grupaPr, string dzienYYYYMMDD, string prod_skrot)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_detal_SW")) { return "Błąd"; }

                string str1 = "";


                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_detal_SW:dzienYYYYMMDD:" + dzienYYYYMMDD);

                // The date uses the same hyphenated four-digit year, month and day form as
                // mk_Zamowienia_Lista_pozycje_SW; other text throws and returns "Błąd".
                DateTime idData = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", CultureInfo.InvariantCulture);

                string strw = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                string idkont = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));

                // The comment row is joined to its order line on zam_id, prod_id, id_poz and
                // wyjazd together, so each result row is one commented line. Its ilosc1 is shown
                // unsummed with '.000000' removed, and cena is always 0.
                str1 = string.Format(@"SELECT 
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
                    and p.actSwietaMob <> 0"

                , zmr.ReplaceAmrykany(sklep_skrot)
                , zmr.Dat(user, g, idurzadzenia, idData.Date, "Dz.DATA", idData.Date)
                , zmi.Conver_Szablony(user, g, idurzadzenia, idData.Date, "0")
                , zmr.Dat(user, g, idurzadzenia, idData.Date, "Dz.DATA", idData.Date)
                , strw
                , zmr.Dat(user, g, idurzadzenia, idData.Date, "Dz.ddout_data_wyst", idData.Date)
                , zmr.Dat(user, g, idurzadzenia, idData.Date, "usunieto.DATA_DOKUMENTU", idData.Date)
                , idkont
                , user
                , idurzadzenia
                , zmr.Dat(user, g, idurzadzenia, idData.Date, "Dz.ddout_data_wyst", idData.Date)
                , zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, idData.Date, "p")
                );

                // The group condition is added to the WHERE after the fixed conditions, with any
                // "dz." prefix rewritten to "p.".
                str1 = str1 + strw.Replace("dz.", "p.");

                str1 = str1 + string.Format(@"
                        order by p.prod_numer_id");

                // These names follow the select list of str1 in order: OdbiorcaStr1, prod_id,
                // id_poz, prod_naz_skrot, prod_nazwa_id, ilosc and cena.
                string[] ch = { "OdbiorcaStr1", "prod_id", "id_poz", "prod_naz_skrot", "prod_nazwa_id", "ilosc", "cena" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, str1, ch, "#", "!@$!");
            }
            catch (Exception ex1)
            {
                // Any failure is logged with this method's tag and reported to the client as
                // "Błąd".
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:mk_Zamowienia_Lista_pozycje_detal_SW:" + ex1.ToString());
                return "Błąd";
            }
        }



        #endregion
    }
}
