/*
 * Two web methods of the ws_eodbiorcy service work with a shop's orders and the day templates kept
 * in dok_zam_szablony, plus a helper that builds a SQL CASE expression. mk_zapisz_do_szablonu
 * copies the lines of one order into the template for the target day, first deleting that day's
 * template rows so they are replaced rather than added to. mk_Zamowienia_Lista_pozycje builds one
 * large SELECT over produkty, with many correlated subqueries for ordered, template, week-earlier
 * and sold quantities. It picks the query shape by pb1.NIP, adds price, mode and group filters,
 * and returns the rows via pb1.SQL_SelectStr_pusta. Both methods check the token with
 * pb1.IsTokenOkIU first and report failure as a string, not an exception.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Services;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace welrotix
{
    public partial class ws_eodbiorcy : System.Web.Services.WebService
    {

        /// <summary>
        /// Replaces the shop's template for the day dni days from today with the lines of order
        /// zamid. Returns "mk_zapisz_do_szablonu:OK", or a string starting
        /// "mk_zapisz_do_szablonu-Błąd:" on a bad token or an exception.
        /// </summary>
        [WebMethod]
        public String mk_zapisz_do_szablonu(String user, String g, String idurzadzenia, String zamid,String sklep_skrot, String grupaPr, String dni, String rodzajzam)
        {
            try
            {

                // On a failed token check the error prefix is returned with nothing after the
                // colon, and no SQL is run.
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false)
                {
                    return "mk_zapisz_do_szablonu-Błąd:";
                }

                int ilerodz = 0;
                // ilerodz is the day offset from today used for the template day key. For example,
                // if zmr.varlong yields 1, both statements target the template key built from
                // DateTime.Today.AddDays(1).
                ilerodz = zmr.varlong(dni);

                // wagGr is built here but is not placed into either statement below.
                String wagGr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr)) + zms.SYS_WAR_swia(user, g, idurzadzenia, "dz.czyswiateczne", zmr.ReplaceAmrykany(rodzajzam));

                long zamidNr = 0;
                // The TryParse result is ignored, so a zamid that does not parse leaves zamidNr at
                // 0 and the insert then selects order lines with zam_id = 0.
                long.TryParse(zamid, out zamidNr);

                String Stepy5 = "";
                // The delete matches the customer by short name, that customer's template kind
                // from kontrahenci_parametry, the non-holiday flag 0, the day key from
                // zmi.Conver_Szablony and the production group named by grupaPr. Each lookup falls
                // back to 0 through isnull when nothing matches, so an unknown shop or group
                // targets rows with id 0.
                Stepy5 = string.Format("delete dz from dok_zam_szablony as dz where  \r\n                    dz.konH_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)\r\n                    and dz.id_rodzaju_szablonu=isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)\r\n                    and dz.czyswiateczne=0\r\n                    and dz.dzien='{1}'\r\n                    and dz.id_grprOD=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)", zmr.ReplaceAmrykany(sklep_skrot), zmi.Conver_Szablony(user, g, idurzadzenia, System.DateTime.Today.AddDays(ilerodz), "0"), zmr.ReplaceAmrykany(grupaPr));
                // The delete must run before the insert. Without it, saving the same order twice
                // would double every template line for that day and group.
                pb1.WykonajDEL(user, g, idurzadzenia, Stepy5);

                String Stepy1 = "";
                // The insert copies prod_id and ilosc1 from every line of the order and fills the
                // other columns with fixed values: czyswiateczne 0, ACTIVE -1, wyjazd 0, tryb 1,
                // ID_SKLEPU 0 and znacznikwydruku 0. The customer, template kind, day key and
                // group are resolved the same way as in the delete, so the new rows fall into the
                // set the delete just cleared.
                Stepy1 = string.Format("Insert into dok_zam_szablony (\r\n                czyswiateczne\r\n                ,konh_id\r\n                ,dzien\r\n                ,ACTIVE\r\n                ,id_rodzaju_szablonu \r\n                ,ilosc1\r\n                ,prod_id\r\n                ,wyjazd\r\n                ,ID_GRpROD\r\n                ,[tryb]\r\n                ,ID_SKLEPU\r\n                ,znacznikwydruku\r\n                ) select\r\n                0\r\n                ,isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{1}'), 0)\r\n                ,'{2}'\r\n                ,-1\r\n                ,isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp inner join kontrahenci as k on kp.konh_id=k.konh_id where k.konh_naz_skrot = '{1}'), 0)\r\n                ,[ilosc1]\r\n                ,prod_id\r\n                ,0\r\n                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{3}'), 0)\r\n                ,1\r\n                ,0\r\n                ,0\r\n                from dok_zam_zawart as dz\r\n                where \r\n                    dz.zam_id = {0} ", zamidNr, zmr.ReplaceAmrykany(sklep_skrot), zmi.Conver_Szablony(user, g, idurzadzenia, System.DateTime.Today.AddDays(ilerodz), "0"), zmr.ReplaceAmrykany(grupaPr));
                pb1.WykonajIIN(user, g, idurzadzenia, Stepy1);


                return "mk_zapisz_do_szablonu:OK";
            }
            catch (Exception ewar)
            {
                // The exception is logged and its full text is also returned to the caller after
                // the error prefix.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_zapisz_do_szablonu:" + ewar.ToString());
                return "mk_zapisz_do_szablonu-Błąd:" + ewar.ToString();
            }
        }


        /// <summary>
        /// Returns the product list for one shop and day as text from pb1.SQL_SelectStr_pusta. Each
        /// row holds the quantity ordered for the day, the template quantity, the quantity ordered
        /// and sold a week earlier, and flags. On a bad token or any exception it returns "Błąd".
        /// </summary>
        [WebMethod]
        public String mk_Zamowienia_Lista_pozycje(String user, String g, String idurzadzenia, String sklep_skrot, String grupaPr, String dni, String tryb, String grAso, String kurs, String rodzajzam,String rodzajaso)
        {
            // This overload also passes the method name to the token check, unlike
            // mk_zapisz_do_szablonu.
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje") == false)
            {
                return "Błąd";
            }

            // Every input parameter is logged before the try block. These log calls are not
            // covered by the catch below.
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:sklep_skrot:" + sklep_skrot);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:grupaPr:" + grupaPr);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:dni:" + dni);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:grAso:" + grAso);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:kurs:" + kurs);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:rodzajzam:" + rodzajzam);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:rodzajaso:" + rodzajaso);

            try
            {
                String Stepy1 = "";
                int ilerodz = 0;
                // The day offset drives all dates below. Target-day conditions use Today+ilerodz
                // and the week-back columns use Today+ilerodz-7, so dni "0" compares today with
                // the same weekday a week ago.
                ilerodz = zmr.varlong(dni);
                // kursKol becomes a column-name suffix in dzz.ilosc{12}, so every character except
                // letters, digits and underscore is stripped. For example, kurs "1" gives ilosc1,
                // and "2; x" gives ilosc2x. The ?? "" keeps Regex.Replace from receiving null.
                String kursKol = Regex.Replace(zmr.ReplaceAmrykany(kurs) ?? "", "[^0-9A-Za-z_]", "");

                // blokada warunki grupy globalne i lokalne
                String wagGr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                // wagGr filters on the order alias dz, and is used only by the last query shape
                // below. The other shapes use wagaGrAso, which filters on the product alias p.
                wagGr += zms.SYS_WAR_swia(user, g, idurzadzenia, "dz.czyswiateczne", zmr.ReplaceAmrykany(rodzajzam));

                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:wagGr :" + wagGr);

                // wagaGrAso starts from the global/local group condition on p.ID_GRPROD. It is
                // then narrowed by the holiday product list and the grupa2 value when they are
                // non-empty.
                String wagaGrAso = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                String Swia = zms.SYS_WAR_swiąASO(user, g, idurzadzenia, zmr.ReplaceAmrykany(rodzajzam));
                // An empty Swia adds no product restriction. A non-empty one is inserted verbatim
                // into an IN list, so it must already be a comma-separated list of ids.
                if (Swia.Equals("") != true)
                {
                    wagaGrAso += " and p.prod_id in (" + Swia + ")";
                   }

                // A null grAso throws here. The catch then turns that into the "Błąd" result.
                if (grAso.Equals("") != true)
                {
                    wagaGrAso += string.Format("\r\n                        and p.grupa2 = '{0}'", zmr.ReplaceAmrykany(grAso));
                }

                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:wagGrAso:" + wagaGrAso);
                // blokada warunki grupy globalne i lokalne

                String userid1 = "";
                // userid1 is used only as login_id in the check on deleted entries inside the
                // wpisano1 column of the first two query shapes.
                userid1 = zms.SYS_userID(user, g, idurzadzenia ,zmr.ReplaceAmrykany(sklep_skrot));

                // The first shape applies when pb1.NIP equals this literal exactly.
                if (pb1.NIP.Equals("6412035347"))
                {

                    // Placeholders: {0} shop, {1} target-day condition, {2} template day key, {3}
                    // week-back order date, {4} wagaGrAso, {5} and {10} week-back document date,
                    // {6} deletion date, {7}-{9} login, user and device, {11} CzyProdukujemy, {12}
                    // kursKol. ilosc1 and ilosc2 count only lines with no other recipient, and
                    // iloscS counts those with one. wpisano1 is '1' if the day has any order line,
                    // or a matching deletion by this login and device ('ANDR:'+device), else ''.
                    // sprzedarzm7a adds week-back sales from four other databases, matched by
                    // prod_kod and konh_kod.
                    Stepy1 = string.Format("SELECT \r\n                        p.prod_id as prod_id\r\n                        ,p.prod_naz_skrot\r\n                        ,p.prod_nazwa_id\r\n                        ,p.grupa2\r\n                        ,(select round(sum(dzz.ilosc{12}),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id \r\n                                    where dzz.prod_id=p.prod_id \r\n                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)\r\n                                        and {1}\r\n                                        {4}\r\n                                        and dz.odbiorcastr='' and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null\r\n                         ) as ilosc1\r\n                        ,(select round(sum(dzz.ilosc2),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id \r\n                                    where dzz.prod_id=p.prod_id \r\n                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) \r\n                                        and {1}\r\n                                        {4}\r\n                                        and dz.odbiorcastr='' and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null\r\n                         ) as ilosc2\r\n                        ,(select round(sum(dzz.ilosc{12}+dzz.ilosc2),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id \r\n                                    where dzz.prod_id=p.prod_id \r\n                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) \r\n                                        and {1}\r\n                                        {4}\r\n                                        and (dz.odbiorcastr<>'' or (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1)\r\n                         ) as iloscS\r\n                        ,isnull((select round(sum(dz.ilosc{12}),3)  from dok_zam_szablony as dz  \r\n                                    where dz.czyswiateczne=0 \r\n                                          and dz.dzien='{2}'\r\n                                          and dz.ACTIVE<>0\r\n                                          and dz.prod_id=p.prod_id \r\n                                          and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)\r\n                                          and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)\r\n                                         {4}\r\n                        ),0) as iloscsz\r\n                        ,isnull((select round(sum(dzz.ilosc{12}),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id \r\n                                    where dzz.prod_id=p.prod_id \r\n                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) \r\n                                        and {3}\r\n                                        {4}\r\n                                 ) ,0) as iloscm7\r\n                        ,isnull((select round(sum(dzz.zddout_ilosc),3)  from dok_par_zawart as dzz inner join dok_par as dz on dzz.ddout_id=dz.ddout_id \r\n                                    where dzz.prod_id=p.prod_id \r\n                                        and dz.id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) \r\n                                        and {5}\r\n                                        {4}\r\n                                 ) ,0) as iloscs7\r\n                        ,isnull(\r\n                                (select top 1 '1'  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id \r\n                                    where dzz.prod_id=p.prod_id \r\n                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)\r\n                                        and {1}\r\n                                        {4}\r\n                                ),isnull(\r\n                                (SELECT top 1 '1' FROM [usunieto] inner join usunieto_zawart on usunieto.poprawiano_id=usunieto_zawart.poprawiano_id where \r\n                                rodzaj='zamowienia' and login_id={7}   and kto_usunol='{8}' and komp='ANDR:'+'{9}' and usunieto_zawart.prod_id=p.prod_id and {6}\r\n                                and usunieto.id_KONTRAHENTA = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'),0) \r\n                                )\r\n                                ,'')\r\n                                ) as wpisano1\r\n                         ,isnull((select round(sum(dzz.zddout_ilosc),3)  from [fendavan_sklepy-mdb].dbo.dok_par_zawart as dzz inner join [fendavan_sklepy-mdb].dbo.dok_par as dz on dzz.ddout_id=dz.ddout_id inner join [fendavan_sklepy-mdb].dbo.produkty as pp on pp.prod_id=dzz.prod_id  \r\n                                    where pp.prod_kod=p.prod_kod \r\n                                    and dz.id_sklepu in (Select sk.KONH_ID from [fendavan_sklepy-mdb].dbo.KONTRAHENCI as sk inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where skg.KONH_NAZ_SKROT = '{0}')\r\n                                    and {10}\r\n                                    {4}\r\n                                ) ,0) \r\n                         +isnull((select round(sum(dzz.zddout_ilosc),3)  from [fendavan_maria-mdb].dbo.dok_par_zawart as dzz inner join [fendavan_maria-mdb].dbo.dok_par as dz on dzz.ddout_id=dz.ddout_id  inner join [fendavan_maria-mdb].dbo.produkty as pp on pp.prod_id=dzz.prod_id  \r\n                                    where pp.prod_kod=p.prod_kod \r\n                                    and dz.id_sklepu in (Select sk.KONH_ID from [fendavan_maria-mdb].dbo.KONTRAHENCI as sk inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where skg.KONH_NAZ_SKROT = '{0}')\r\n                                    and {10}\r\n                                    {4}\r\n                                ) ,0) \r\n                         +isnull((select round(sum(dzz.zddout_ilosc),3)  from [fendavan_kornelia-mdb].dbo.dok_par_zawart as dzz inner join [fendavan_kornelia-mdb].dbo.dok_par as dz on dzz.ddout_id=dz.ddout_id  inner join [fendavan_kornelia-mdb].dbo.produkty as pp on pp.prod_id=dzz.prod_id  \r\n                                    where pp.prod_kod=p.prod_kod \r\n                                    and dz.id_sklepu in (Select sk.KONH_ID from [fendavan_kornelia-mdb].dbo.KONTRAHENCI as sk inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where skg.KONH_NAZ_SKROT = '{0}')\r\n                                    and {10}\r\n                                    {4}\r\n                                ) ,0) \r\n                         +isnull((select round(sum(dzz.zddout_ilosc),3)  from [fendavan_max-mdb].dbo.dok_par_zawart as dzz inner join [fendavan_max-mdb].dbo.dok_par as dz on dzz.ddout_id=dz.ddout_id  inner join [fendavan_max-mdb].dbo.produkty as pp on pp.prod_id=dzz.prod_id  \r\n                                    where pp.prod_kod=p.prod_kod \r\n                                    and dz.id_sklepu in (Select sk.KONH_ID from [fendavan_max-mdb].dbo.KONTRAHENCI as sk inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where skg.KONH_NAZ_SKROT = '{0}')\r\n                                    and {10}\r\n                                    {4}\r\n                                ) ,0) \r\n                        as sprzedarzm7a\r\n                        ,{11} as CzyProdukujemy\r\n                        from produkty as p where 1=1\r\n                            and prod_on <> 0 ", zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(ilerodz), "Dz.DATA", System.DateTime.Today.AddDays(ilerodz)), zmi.Conver_Szablony(user, g, idurzadzenia, System.DateTime.Today.AddDays(ilerodz), "0"), zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(ilerodz - 7), "Dz.DATA", System.DateTime.Today.AddDays(ilerodz - 7)), wagaGrAso, zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(ilerodz - 7), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(ilerodz - 7)), zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(ilerodz), "usunieto.DATA_DOKUMENTU", System.DateTime.Today.AddDays(ilerodz)), userid1, user, idurzadzenia, zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(ilerodz - 7), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(ilerodz - 7)), zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, System.DateTime.Today.AddDays(ilerodz), "p"), kursKol);


                }
                else if (pb1.NIP.Equals("!9441860268") || pb1.NIP.Equals("!9442182089"))
                {
                    // Here the placeholder numbers shift from {5} on: {5} deletion date, {6}-{8}
                    // login, user and device, {9} week-back document date, {10} CzyProdukujemy,
                    // {12} kursKol. The argument in position 11 is never referenced. iloscs7 is
                    // fixed at 0 and sprzedarzm7a comes from the local dok_par only. Products must
                    // also have act_sale<>0.
                    Stepy1 = string.Format("SELECT \r\n                        p.prod_id \r\n                        ,p.prod_naz_skrot\r\n                        ,p.prod_nazwa_id\r\n                        ,p.grupa2\r\n                        ,isnull((select round(sum(dzz.ilosc{12}),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id \r\n                                    where dzz.prod_id=p.prod_id \r\n                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) \r\n                                        and {1}\r\n                                        {4}\r\n                                         and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null\r\n                               ),0) as ilosc1\r\n                        ,isnull((select round(sum(dzz.ilosc2),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id \r\n                                    where dzz.prod_id=p.prod_id \r\n                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {1}\r\n                                        {4}\r\n                                        and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null\r\n                                ),0) as ilosc2\r\n                        ,isnull((select round(sum(dzz.ilosc{12}+dzz.ilosc2),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id \r\n                                    where dzz.prod_id=p.prod_id \r\n                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {1}\r\n                                        {4}\r\n                                        and (dz.odbiorcastr<>'' or (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1)\r\n                                ),0) as iloscS\r\n                        ,isnull((select round(sum(dz.ilosc{12}),3)  from dok_zam_szablony as dz  \r\n                                    where dz.czyswiateczne=0 \r\n                                          and dz.dzien='{2}'\r\n                                          and dz.ACTIVE<>0\r\n                                          and dz.prod_id=p.prod_id \r\n                                          and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)\r\n                                          and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)\r\n                                          {4}\r\n                        ),0) as iloscsz\r\n                        ,isnull((select round(sum(dzz.ilosc{12}),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id \r\n                                    where dzz.prod_id=p.prod_id \r\n                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {3}\r\n                                        {4}\r\n                                ) ,0) as iloscm7\r\n                        ,0 as iloscs7\r\n                        ,isnull(\r\n                                (select top 1 '1'   from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id \r\n                                    where dzz.prod_id=p.prod_id \r\n                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) \r\n                                        and {1}\r\n                                        {4}\r\n                                )\r\n                                ,isnull(\r\n                                (SELECT top 1 '1' FROM [usunieto] inner join usunieto_zawart on usunieto.poprawiano_id=usunieto_zawart.poprawiano_id where \r\n                                rodzaj='zamowienia' and login_id={6}  and kto_usunol='{7}' and komp='ANDR:'+'{8}' and usunieto_zawart.prod_id=p.prod_id and {5}\r\n                                and usunieto.id_KONTRAHENTA = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'),0) \r\n                                )\r\n                                ,'')\r\n                                ) as wpisano1\r\n                        ,isnull((select round(sum(dzz.zddout_ilosc),3)  from dok_par_zawart as dzz inner join dok_par as dz on dzz.ddout_id=dz.ddout_id \r\n                                    where dzz.prod_id=p.prod_id \r\n                                        and dz.id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {9}\r\n                                        {4}\r\n                                ) ,0) as sprzedarzm7a\r\n                            ,{10} as CzyProdukujemy\r\n                            from produkty as p where 1=1\r\n                            and prod_on<>0 and act_sale<>0", zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(ilerodz), "Dz.DATA", System.DateTime.Today.AddDays(ilerodz)), zmi.Conver_Szablony(user, g, idurzadzenia, System.DateTime.Today.AddDays(ilerodz), "0"), zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(ilerodz - 7), "Dz.DATA", System.DateTime.Today.AddDays(ilerodz - 7)), wagaGrAso, zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(ilerodz), "usunieto.DATA_DOKUMENTU", System.DateTime.Today.AddDays(ilerodz)), userid1, user, idurzadzenia, zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(ilerodz - 7), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(ilerodz - 7)), zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, System.DateTime.Today.AddDays(ilerodz), "p"), "", kursKol);
                }
                else
                {
                    // In the default shape the SELECT is built in pieces so only the prod_nazwa_id
                    // column differs by NIP.
                    Stepy1 = string.Format("SELECT \r\n                        p.prod_id as prod_id\r\n                        ,p.prod_naz_skrot", new object[0]);
                    if (pb1.NIP.Equals("8220003453"))
                    {
                        // For this NIP the product code is prefixed to the name with a space,
                        // still under the alias prod_nazwa_id.
                        Stepy1 += string.Format("\r\n                        ,p.prod_kod+' '+p.prod_nazwa_id  as prod_nazwa_id", new object[0]);
                    }
                    else
                    {
                        Stepy1 += string.Format("\r\n                        , p.prod_nazwa_id", new object[0]);
                    }
                    // Only ilosc1, iloscm7 and iloscs7 are computed here; iloscs7 comes from
                    // dok_dd matched by konh_id. The other columns are constant 0 so the row has
                    // the same 13 columns as the other shapes. Products must have prod_on, dozam
                    // and ACT_ezam non-zero, and {4} here is wagGr rather than wagaGrAso.
                    Stepy1 += string.Format("\r\n                        ,p.grupa2\r\n                        ,(select round(sum(dzz.ilosc{12}),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id \r\n                                    where dzz.prod_id=p.prod_id \r\n                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)\r\n                                        and {1}\r\n                                        {4}\r\n                         ) as ilosc1\r\n                          ,0 as ilosc2\r\n                          ,0 as iloscS\r\n                          ,0 as iloscsz\r\n                        ,isnull((select round(sum(dzz.ilosc{12}),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id \r\n                                    where dzz.prod_id=p.prod_id \r\n                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) \r\n                                        and {3}\r\n                                        {4}\r\n                                 ) ,0) as iloscm7\r\n                        ,isnull((select round(sum(dzz.zddout_ilosc),3)  from dok_dd_zawart as dzz inner join dok_dd as dz on dzz.ddout_id=dz.ddout_id \r\n                                    where dzz.prod_id=p.prod_id \r\n                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) \r\n                                        and {5}\r\n                                        {4}\r\n                                 ) ,0) as iloscs7\r\n                        ,0 as wpisano1\r\n                          ,0 as sprzedarzm7a\r\n                          ,{11} as CzyProdukujemy\r\n                    from produkty as p where 1=1\r\n                            and prod_on <> 0 and dozam <> 0 and ACT_ezam<>0", zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(ilerodz), "Dz.DATA", System.DateTime.Today.AddDays(ilerodz)), zmi.Conver_Szablony(user, g, idurzadzenia, System.DateTime.Today.AddDays(ilerodz), "0"), zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(ilerodz - 7), "Dz.DATA", System.DateTime.Today.AddDays(ilerodz - 7)), wagGr, zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(ilerodz - 7), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(ilerodz - 7)), zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(ilerodz), "usunieto.DATA_DOKUMENTU", System.DateTime.Today.AddDays(ilerodz)), userid1, user, idurzadzenia, zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(ilerodz - 7), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(ilerodz - 7)), zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, System.DateTime.Today.AddDays(ilerodz), "p"), kursKol);
                }



                String mk_naz_rab = "";
                // Finds the shop's price-list name, which is used only by the price filter applied
                // when rodzajzam is empty.
                String sqqL = string.Format("Select top 1 lcen_nazwa_id from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='{0}'", zmr.ReplaceAmrykany(sklep_skrot));
                try
                {
                    String[] tabs9 = { "lcen_nazwa_id" }; mk_naz_rab = pb1.SQL_Select(user, g, idurzadzenia, sqqL, tabs9)[0];
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:NAZWA(" + sklep_skrot + "):" + mk_naz_rab);
                }
                catch (Exception ednDo)
                {
                    // If the lookup throws, the error is logged and a fixed literal is used as the
                    // list name. The listing then continues instead of failing.
                    mk_naz_rab = "!!!!@!@!@!@!@";
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:rabatcen:" + ednDo.ToString());
                }



                // With an empty rodzajzam, only products that have either a non-zero discounted
                // price B for this customer or a non-zero price are kept. The price comes from
                // zmw.T_CENNIKI_CenaStr for the target date and list name. The clause is appended
                // after the shape's WHERE, so it is ANDed with it.
                if (rodzajzam.Equals(""))
                {
                    Stepy1 += " and (";
                    Stepy1 += "     \r\n                                        (Select top 1 1 from [KONTRAHENCI_RABATY_CEN] as rc \r\n                                                        inner join kontrahenci as k on rc.konh_id=k.konh_id \r\n                                                        where k.konh_naz_skrot='" + zmr.ReplaceAmrykany(sklep_skrot) + "' \r\n                                                            and rc.prod_id=p.prod_id \r\n                                                            and rc.[CENA_PO_RABACIE_B]<>0\r\n                                        )=1";

                    Stepy1 += " or " + zmw.T_CENNIKI_CenaStr(user, g, idurzadzenia, System.DateTime.Today.AddDays(ilerodz), mk_naz_rab, "p.") + "<>0";
                    Stepy1 += " )";
                }

                // Any tryb other than "całość" (case-insensitive via ToLower) limits the list to
                // products already ordered for the target day or present in that day's active
                // template. A null tryb throws and ends in "Błąd".
                if (tryb.ToLower().Equals("całość") != true)
                {
                    // This string numbers its own placeholders: {5} is kursKol here and {3} is not
                    // used. The template subquery matches on the day key, ACTIVE, customer and
                    // template kind.
                    Stepy1 += string.Format("\r\n                        and (\r\n                        isnull((select round(sum(dzz.ilosc{5}),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id \r\n                                where dzz.prod_id=p.prod_id and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {1}) ,0)<>0 \r\n                        or      \r\n                        isnull((select round(sum(dz.ilosc{5}),3)  from dok_zam_szablony as dz  \r\n                                where       dz.dzien='{2}'\r\n                                        and dz.ACTIVE<>0\r\n                                        and dz.prod_id=p.prod_id \r\n                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)\r\n                                        and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)\r\n                                        {4}\r\n                        ),0) <>0\r\n                        )", zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(ilerodz), "Dz.DATA", System.DateTime.Today.AddDays(ilerodz)), zmi.Conver_Szablony(user, g, idurzadzenia, System.DateTime.Today.AddDays(ilerodz), "0"), zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(ilerodz - 7), "Dz.DATA", System.DateTime.Today.AddDays(ilerodz - 7)), wagaGrAso, kursKol);
                }
                // wagaGrAso is appended to every shape, so the product group, holiday and grupa2
                // restrictions apply to the rows themselves as well as to the quantity subqueries.
                Stepy1 += wagaGrAso;

                // ORDER BY must come last, after all WHERE fragments above have been appended.
                Stepy1 += string.Format("\r\n                        order by p.prod_numer_id", new object[0]);

                // These 13 names must match the SELECT aliases. Each of the three query shapes
                // defines all 13, some as constant 0, so a column added to one shape must be added
                // to all of them.
                String[] tabs = { "prod_id", "prod_naz_skrot", "ilosc1", "ilosc2", "iloscm7"
                              , "iloscsz", "prod_nazwa_id", "iloscs7"
                              , "wpisano1", "sprzedarzm7a"

                              , "CzyProdukujemy"
, "iloscS"
                            , "grupa2"


                             };

                String bb = "";
                // The query text, the column list and the two separator literals are handed to
                // pb1.SQL_SelectStr_pusta, and its string result is returned unchanged.
                bb = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, Stepy1, tabs, "#", "!@$!");

                 return bb;
            }
            catch (Exception e)
            {
                // All failures inside the try, including null parameters and SQL errors, are
                // logged with the full exception and reduced to the bare "Błąd" result.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:e  :" + e.ToString());
       
                return "Błąd";
            }
        }

        /// <summary>
        /// Builds a SQL expression for the column or expression pole. It yields '' when pole is 0,
        /// otherwise a CASE that chooses one of two suffixed forms, followed by dod.
        /// </summary>
        public String TSQ_0KF(String pole, int ile,String dod)
        {
            String a = "";
            // ile picks the suffix field TSQL_0K0 to TSQL_0K0000 for 1 to 4. For any other ile, a
            // stays empty and the fractional branch gets no suffix.
            if(ile==1)
            {
                a = TSQL_0K0;
            }
            else if (ile == 2)
            {
                a = TSQL_0K00;
            }
            else if (ile == 3)
            {
                a = TSQL_0K000;
            }
            else if (ile == 4)
            {
                a = TSQL_0K0000;
            }


            // The first form (TSQL_0) is chosen when rounding to 0 and to ile decimals agree. For
            // example, with ile 2, 2.004 gives 2 and 2.00 and takes TSQL_0, while 2.5 gives 3
            // against 2.50 and takes the suffix chosen above.
            String bb = "(case when round(" + pole + ",0)=round(" + pole + "," + ile.ToString() + ") then " + t_FT_N + pole + TSQL_0 + " else " + t_FT_N + pole + a + " end)";

               // dod is appended only inside the non-zero branch, so a zero value yields just ''
               // with no dod. For example, pole "x", ile 2, dod "" gives "(case when x=0 then ''
               // else (case when round(x,0)=round(x,2) then …x… else …x… end) end)".
               return "(case when " + pole + "=0 then '' else " + bb + dod + " end)";
        }

    }
}
