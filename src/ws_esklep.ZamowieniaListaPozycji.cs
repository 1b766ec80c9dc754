/*
 * Builds and runs one large SQL query that lists active products for one shop (sklep_skrot) on a
 * target day, and returns the rows as a delimited string. It goes through a fixed sequence: check
 * the token, log the inputs, build filter fragments, pick one of three SELECT templates by
 * pb1.NIP, append filters for price list, prices and quantities, then run the query. The target
 * day is today plus dni, and several columns also look at the day seven days earlier. Any
 * exception during building or running the query is logged and turned into the string "Błąd".
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace welrotix
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public partial class ws_esklep : System.Web.Services.WebService
    {

        /// <summary>
        /// Returns the product list with quantities as one string for the client. When the token
        /// check fails or anything throws, it returns "Błąd" instead. Every string parameter is
        /// used to build the SQL text, so a null in grAso, rodzajzam or tryb throws and ends in the
        /// catch below.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb, string grAso, string kurs, string rodzajzam, string rodzajaso)
        {
            // The token check comes first, so a rejected caller gets "Błąd" before any logging or
            // database work is done.
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje") == false) { return "Błąd"; }
            // Logs each raw parameter as a separate entry under the method name, before any
            // validation or conversion.
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:sklep_skrot:" + sklep_skrot);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:grupaPr:" + grupaPr);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:dni:" + dni);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:grAso:" + grAso);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:kurs:" + kurs);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:rodzajzam:" + rodzajzam);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:rodzajaso:" + rodzajaso);
            // Everything from here to the query call sits inside one try, so a bad dni, an invalid
            // kurs or a failing helper call all end in the same logged "Błąd" result.
            try
            {
                string sql = "";
                // dnii is the day offset from today. For example, dni "2" gives a target date of
                // today+2 and a week-earlier date of today-5.
                int dnii = 0;
                dnii = zmr.varlong(dni);
                // kurs is pasted directly after column names such as dzz.ilosc{12}, so it may only
                // hold letters, digits or underscores. For example, "1" selects dzz.ilosc1. A null
                // kurs passes this check.
                if (kurs != null && kurs.Any(c => !(char.IsLetterOrDigit(c) || c == '_')))
                {
                    // The outer catch handles this exception, so a kurs with any other character
                    // makes the method return "Błąd".
                    throw new ArgumentException("kurs");
                }
                // wagGr collects filters on the order header alias dz, by product group and by
                // rodzajzam. Only the default SELECT template uses it, and the other two use
                // wagGrAso in its place.
                string wagGr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                wagGr += zms.SYS_WAR_swia(user, g, idurzadzenia, "dz.czyswiateczne", zmr.ReplaceAmrykany(rodzajzam));
                // Logs the finished wagGr fragment so the generated SQL can be traced.
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:wagGr :" + wagGr);
                // wagGrAso begins as the same group filter, but on the product alias p. It is
                // pasted into the subqueries and also appended to the outer WHERE near the end.
                string wagGrAso = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                // sww is a product id list that comes from rodzajzam. An empty result means no
                // restriction by id.
                string sww = zms.SYS_WAR_swiąASO(user, g, idurzadzenia, zmr.ReplaceAmrykany(rodzajzam));
                if (!sww.Equals(""))
                {
                    // The list is inserted into the IN clause as it is, so it has to be valid SQL
                    // list text such as ids separated by commas.
                    wagGrAso += " and p.prod_id in (" + sww + ")";
                }
                // An empty grAso adds no filter. Any other value restricts products to an exact
                // match on p.grupa2.
                if (!grAso.Equals(""))
                {
                    wagGrAso += string.Format(@"
                        and p.grupa2 = '{0}'", zmr.ReplaceAmrykany(grAso));
                }
                // Logs the finished wagGrAso fragment, after the id list and grupa2 conditions
                // have been added.
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:wagGrAso:" + wagGrAso);
                // strOnly is inserted without quotes as login_id in the deleted-entries check, so
                // it has to be a numeric SQL expression.
                string strOnly = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));
                // p1175 stays empty unless the psp1175 setting turns it on. It is inserted as {13}
                // after the order-date conditions.
                string p1175 = "";
                // Builds the import-source marker from user and g. It is compared with
                // ZRODLO_IMPORTU when orders are limited to those created through this channel.
                string utwZam = "eSklep." + user + "." + g + "'";
                // A psp1175 value of exactly "1" limits the order subqueries to rows whose
                // ZRODLO_IMPORTU matches the marker. Any other value leaves all sources in.
                string tylkoZamowieniaUrzadzenia = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1175");
                if (tylkoZamowieniaUrzadzenia.Equals("1"))
                {
                    // The same condition is also appended on its own in the quantity filter below,
                    // because that template places {13} only in its first subquery.
                    p1175 = p1175 + " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(utwZam) + "'";
                }

                //na starym esklepie nie było sprawdzane czy ekspedycja,gp jest tylko czy działa
                if (pb1.NIP.Equals("6412035347"))
                {
                    // The template for one specific NIP. ilosc1 and ilosc2 sum order lines that
                    // have no receiver in either dz.odbiorcastr or the position comments, and
                    // iloscS sums lines that have one. These three sums are not wrapped in isnull,
                    // so they can be NULL. iloscs7 counts own sales a week earlier. sprzedarzm7a
                    // adds up sales from four other databases, matched by prod_kod and through
                    // shops joined on konh_kod. Here the week-earlier iloscm7 does not apply the
                    // p1175 source filter.
                    sql = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,p.grupa2
                        ,(select round(sum(dzz.ilosc{12}),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4} {13}
                                        and dz.odbiorcastr='' and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                         ) as ilosc1
                        ,(select round(sum(dzz.ilosc2),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {1}
                                        {4} {13}
                                        and dz.odbiorcastr='' and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                         ) as ilosc2
                        ,(select round(sum(dzz.ilosc{12}+dzz.ilosc2),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {1}
                                        {4} {13}
                                        and (dz.odbiorcastr<>'' or (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1)
                         ) as iloscS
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
                        ,isnull(
                                (select top 1 '1'  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4} {13}
                                ),isnull(
                                (SELECT top 1 '1' FROM [usunieto] inner join usunieto_zawart on usunieto.poprawiano_id=usunieto_zawart.poprawiano_id where 
                                rodzaj='zamowienia' and login_id={7}   and kto_usunol='{8}' and komp='ANDR:'+'{9}' and usunieto_zawart.prod_id=p.prod_id and {6}
                                and usunieto.id_KONTRAHENTA = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'),0) 
                                )
                                ,'')
                                ) as wpisano1
                         ,isnull((select round(sum(dzz.zddout_ilosc),3)  from [fendavan_sklepy-mdb].dbo.dok_par_zawart as dzz inner join [fendavan_sklepy-mdb].dbo.dok_par as dz on dzz.ddout_id=dz.ddout_id inner join [fendavan_sklepy-mdb].dbo.produkty as pp on pp.prod_id=dzz.prod_id  
                                    where pp.prod_kod=p.prod_kod 
                                    and dz.id_sklepu in (Select sk.KONH_ID from [fendavan_sklepy-mdb].dbo.KONTRAHENCI as sk inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where skg.KONH_NAZ_SKROT = '{0}')
                                    and {10}
                                    {4}
                                ) ,0) 
                         +isnull((select round(sum(dzz.zddout_ilosc),3)  from [fendavan_maria-mdb].dbo.dok_par_zawart as dzz inner join [fendavan_maria-mdb].dbo.dok_par as dz on dzz.ddout_id=dz.ddout_id  inner join [fendavan_maria-mdb].dbo.produkty as pp on pp.prod_id=dzz.prod_id  
                                    where pp.prod_kod=p.prod_kod 
                                    and dz.id_sklepu in (Select sk.KONH_ID from [fendavan_maria-mdb].dbo.KONTRAHENCI as sk inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where skg.KONH_NAZ_SKROT = '{0}')
                                    and {10}
                                    {4}
                                ) ,0) 
                         +isnull((select round(sum(dzz.zddout_ilosc),3)  from [fendavan_kornelia-mdb].dbo.dok_par_zawart as dzz inner join [fendavan_kornelia-mdb].dbo.dok_par as dz on dzz.ddout_id=dz.ddout_id  inner join [fendavan_kornelia-mdb].dbo.produkty as pp on pp.prod_id=dzz.prod_id  
                                    where pp.prod_kod=p.prod_kod 
                                    and dz.id_sklepu in (Select sk.KONH_ID from [fendavan_kornelia-mdb].dbo.KONTRAHENCI as sk inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where skg.KONH_NAZ_SKROT = '{0}')
                                    and {10}
                                    {4}
                                ) ,0) 
                         +isnull((select round(sum(dzz.zddout_ilosc),3)  from [fendavan_max-mdb].dbo.dok_par_zawart as dzz inner join [fendavan_max-mdb].dbo.dok_par as dz on dzz.ddout_id=dz.ddout_id  inner join [fendavan_max-mdb].dbo.produkty as pp on pp.prod_id=dzz.prod_id  
                                    where pp.prod_kod=p.prod_kod 
                                    and dz.id_sklepu in (Select sk.KONH_ID from [fendavan_max-mdb].dbo.KONTRAHENCI as sk inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where skg.KONH_NAZ_SKROT = '{0}')
                                    and {10}
                                    {4}
                                ) ,0) 
                        as sprzedarzm7a
                        ,{11} as CzyProdukujemy
                        from produkty as p where 1=1
                            and prod_on <> 0 ", zmr.ReplaceAmrykany(sklep_skrot)
                                             , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dnii), "Dz.DATA", DateTime.Today.AddDays(dnii))
                                             , zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(dnii), "0")
                                             , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dnii - 7), "Dz.DATA", DateTime.Today.AddDays(dnii - 7))
                                             , wagGrAso
                                             , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dnii - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dnii - 7))
                                             , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dnii), "usunieto.DATA_DOKUMENTU", DateTime.Today.AddDays(dnii))
                                             , strOnly
                                             , zmr.ReplaceAmrykany(user)
                                             , zmr.ReplaceAmrykany(idurzadzenia)
                                             , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dnii - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dnii - 7))
                                             , zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, DateTime.Today.AddDays(dnii), "p")
                                             , zmr.ReplaceAmrykany(kurs)
                                             , p1175
                                             );
                }
                else if (pb1.NIP.Equals("!9441860268") || pb1.NIP.Equals("!9442182089"))
                {
                    // The template used when NIP equals either of the two listed strings. The
                    // order sums are wrapped in isnull, so they give 0 and never NULL. ilosc1 and
                    // ilosc2 check only the comment receiver and not dz.odbiorcastr. iloscs7 is
                    // the constant 0. sprzedarzm7a reads local sales only, and products also need
                    // act_sale<>0. The placeholder numbers shift by one after {4} here, and {11}
                    // receives an unused empty string.
                    sql = string.Format(@"SELECT 
                        p.prod_id 
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,p.grupa2
                        ,isnull((select round(sum(dzz.ilosc{12}),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {1}
                                        {4} {13}
                                         and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                               ),0) as ilosc1
                        ,isnull((select round(sum(dzz.ilosc2),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {1}
                                        {4} {13}
                                        and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                                ),0) as ilosc2
                        ,isnull((select round(sum(dzz.ilosc{12}+dzz.ilosc2),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {1}
                                        {4} {13}
                                        and (dz.odbiorcastr<>'' or (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1)
                                ),0) as iloscS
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
                                        {4} {13}
                                ) ,0) as iloscm7
                        ,0 as iloscs7
                        ,isnull(
                                (select top 1 '1'   from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {1}
                                        {4} {13}
                                )
                                ,isnull(
                                (SELECT top 1 '1' FROM [usunieto] inner join usunieto_zawart on usunieto.poprawiano_id=usunieto_zawart.poprawiano_id where 
                                rodzaj='zamowienia' and login_id={6}  and kto_usunol='{7}' and komp='ANDR:'+'{8}' and usunieto_zawart.prod_id=p.prod_id and {5}
                                and usunieto.id_KONTRAHENTA = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'),0) 
                                )
                                ,'')
                                ) as wpisano1
                        ,isnull((select round(sum(dzz.zddout_ilosc),3)  from dok_par_zawart as dzz inner join dok_par as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {9}
                                        {4}
                                ) ,0) as sprzedarzm7a
                            ,{10} as CzyProdukujemy
                            from produkty as p where 1=1
                            and prod_on<>0 and act_sale<>0", zmr.ReplaceAmrykany(sklep_skrot)
                                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dnii), "Dz.DATA", DateTime.Today.AddDays(dnii))
                                        , zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(dnii), "0")
                                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dnii - 7), "Dz.DATA", DateTime.Today.AddDays(dnii - 7))
                                        , wagGrAso
                                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dnii), "usunieto.DATA_DOKUMENTU", DateTime.Today.AddDays(dnii))
                                        , strOnly
                                        , zmr.ReplaceAmrykany(user)
                                        , zmr.ReplaceAmrykany(idurzadzenia)
                                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dnii - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dnii - 7))
                                        , zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, DateTime.Today.AddDays(dnii), "p")
                                        , ""
                                        , zmr.ReplaceAmrykany(kurs)
                                        , p1175);
                }
                else
                {
                    //podstawyowe
                    sql = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot");
                    //tymczasem
                    if (pb1.NIP.Equals("8220003453"))
                    {
                        // For this one NIP, the name column becomes the product code, a space,
                        // then prod_nazwa_id. The alias stays prod_nazwa_id, so the result column
                        // list does not change.
                        sql += string.Format(@"
                        ,p.prod_kod+' '+p.prod_nazwa_id  as prod_nazwa_id");
                    }
                    else
                    {
                        // All other installations return prod_nazwa_id as it is stored.
                        sql += string.Format(@"
                        , p.prod_nazwa_id");
                    }
                    //podstawyowe
                    sql += string.Format(@"
                        ,p.grupa2
                        ,(select round(sum(dzz.ilosc{12}),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4} {13}
                                        and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                         ) as ilosc1
                        ,(select round(sum(dzz.ilosc2),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {1}
                                        {4} {13}
                                        and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                         ) as ilosc2
                        ,(select round(sum(dzz.ilosc{12}+dzz.ilosc2),3) from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {1}
                                        {4} {13}
                                        and (dz.odbiorcastr<>'' or (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1)
                         ) as iloscS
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
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {3}
                                        {4} {13}
                                 ) ,0) as iloscm7
                        ,isnull((select round(sum(dzz.zddout_ilosc),3)  from dok_par_zawart as dzz inner join dok_par as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {5}
                                        {4}
                                 ) ,0) as iloscs7
                        ,isnull(
                                (select top 1 '1'  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4} {13}
                                ),isnull(
                                (SELECT top 1 '1' FROM [usunieto] inner join usunieto_zawart on usunieto.poprawiano_id=usunieto_zawart.poprawiano_id where 
                                rodzaj='zamowienia' and login_id={7}   and kto_usunol='{8}' and komp='ANDR:'+'{9}' and usunieto_zawart.prod_id=p.prod_id and {6}
                                and usunieto.id_KONTRAHENTA = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'),0) 
                                )
                                ,'')
                                ) as wpisano1
                        ,isnull((select round(sum(dzz.zddout_ilosc),3)  from dok_par_zawart as dzz inner join dok_par as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {10}
                                        {4}
                                ) ,0) as sprzedarzm7a
                            ,{11} as CzyProdukujemy
                    from produkty as p where 1=1
                            and prod_on <> 0 ", zmr.ReplaceAmrykany(sklep_skrot)
                                             , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dnii), "Dz.DATA", DateTime.Today.AddDays(dnii))
                                             , zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(dnii), "0")
                                             , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dnii - 7), "Dz.DATA", DateTime.Today.AddDays(dnii - 7))
                                             , wagGr
                                             , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dnii - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dnii - 7))
                                             , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dnii), "usunieto.DATA_DOKUMENTU", DateTime.Today.AddDays(dnii))
                                             , strOnly
                                             , zmr.ReplaceAmrykany(user)
                                             , zmr.ReplaceAmrykany(idurzadzenia)
                                             , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dnii - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dnii - 7))
                                             , zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, DateTime.Today.AddDays(dnii), "p")
                                             , zmr.ReplaceAmrykany(kurs)
                                             , p1175
                                             );
                }
                /////////filtracja po nazwie cennika i wykorzystaniu cen bazowych//////////
                string lcen_nazwa_id = "";
                // Reads the price-list name of the shop. The first condition makes an empty
                // sklep_skrot match no customer row.
                string sqlC = string.Format("Select top 1 lcen_nazwa_id from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='{0}'", zmr.ReplaceAmrykany(sklep_skrot));
                // A failed lookup must not stop the listing, so it has its own try and only a
                // logged fallback.
                try
                {
                    string[] resC = { "lcen_nazwa_id" };
                    // Takes the first field of the first returned row. Any exception from the
                    // query or from reading element 0 goes to the catch below.
                    lcen_nazwa_id = pb1.SQL_Select(user, g, idurzadzenia, sqlC, resC)[0];

                    // Logs the shop together with the price-list name it resolved to.
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:NAZWA(" + sklep_skrot + "):" + lcen_nazwa_id);
                }
                catch (Exception e)
                {
                    // A fixed placeholder name replaces the missing one, so the price expression
                    // added later still gets a value.
                    lcen_nazwa_id = "!!!!@!@!@!@!@";
                    // The error is logged and processing continues, unlike the outer catch, which
                    // ends the method.
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:rabatcen:" + e.ToString());
                }

                // Parameter 58 of a product is matched against kurs. A product passes when its
                // wartoscm, wrapped in commas, occurs in kurs wrapped in commas, or when it has no
                // non-empty parameter 58. For example, wartoscm "2" with kurs "2" matches. "1,2"
                // with kurs "2" does not, because ",1,2," is not found in ",2,".
                sql += string.Format(@" 
                      and (
                        (select top 1 1 from PRODUKTY_parametry2  where PRODUKTY_parametry2.id_parametru=58 and PRODUKTY_parametry2.prod_id=p.prod_id and charindex(','+PRODUKTY_parametry2.wartoscm+',' ,','+'{0}'+',')>0)=1
                      or
                        (select top 1 1 from PRODUKTY_parametry2  where PRODUKTY_parametry2.id_parametru=58 and PRODUKTY_parametry2.prod_id=p.prod_id and LEN(PRODUKTY_parametry2.wartoscm)>0) is null
                        )
                        ", zmr.ReplaceAmrykany(kurs));
                // Only an empty rodzajzam adds the price condition. Any non-empty value lists
                // products with or without a price.
                if (rodzajzam.Equals(""))
                {
                    // The opening parenthesis keeps the two price alternatives joined by OR, so
                    // they do not mix with the AND conditions around them.
                    sql += " and (";
                    // The first alternative is a customer-specific discount row for this product
                    // whose CENA_PO_RABACIE_B is not zero.
                    sql += @"     
                                        (Select top 1 1 from [KONTRAHENCI_RABATY_CEN] as rc 
                                                        inner join kontrahenci as k on rc.konh_id=k.konh_id 
                                                        where k.konh_naz_skrot='" + zmr.ReplaceAmrykany(sklep_skrot) + @"' 
                                                            and rc.prod_id=p.prod_id 
                                                            and rc.[CENA_PO_RABACIE_B]<>0
                                        )=1";
                    // The second alternative is a nonzero price from the SQL expression that
                    // zmw.T_CENNIKI_CenaStr returns for the target date and the price-list name
                    // found above.
                    sql += " or " + zmw.T_CENNIKI_CenaStr(user, g, idurzadzenia, DateTime.Today.AddDays(dnii), lcen_nazwa_id, "p.") + "<>0";
                    // Closes the group that was opened before the discount alternative.
                    sql += " )";
                }

                // Any tryb other than "całość" (compared in lower case) keeps only products with
                // something to show. That means a nonzero ordered quantity on the target date, or
                // a nonzero active template quantity for that day. "CAŁOŚĆ" also counts as the
                // full list.
                if (!tryb.ToLower().Equals("całość"))
                {
                    // In this template the quantity column suffix is {5}, that is kurs. The unused
                    // placeholders {6} to {12} get empty strings, and {13} is p1175. The text
                    // stops inside the template subquery, which the lines below complete and
                    // close.
                    sql += string.Format(@"
                        and (
                        isnull((select round(sum(dzz.ilosc{5}),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                where dzz.prod_id=p.prod_id and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {1} {13}) ,0)<>0 
                        or      
                        isnull((select round(sum(dz.ilosc{5}),3)  from dok_zam_szablony as dz  
                                where       dz.dzien='{2}'
                                        and dz.ACTIVE<>0
                                        and dz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                        {4}
                        ", zmr.ReplaceAmrykany(sklep_skrot)
                   , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dnii), "Dz.DATA", DateTime.Today.AddDays(dnii))
                   , zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(dnii), "0")
                   , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dnii - 7), "Dz.DATA", DateTime.Today.AddDays(dnii - 7))
                   , wagGrAso
                   , zmr.ReplaceAmrykany(kurs), "", "", "", "", "", "", "", p1175);

                    // While the template subquery is still open, the import-source condition is
                    // added here once more, in the same text as p1175.
                    if (tylkoZamowieniaUrzadzenia.Equals("1"))
                    {
                        sql += " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(utwZam) + "'";
                    }

                    // Closes the isnull of the template sum, compares it with zero, and closes the
                    // parenthesis around the two alternatives.
                    sql += string.Format(@"
                        ),0) <>0
                        )");
                }

                // wagGrAso is added to the outer WHERE in every branch, so the group, product-id
                // and grupa2 filters limit the product rows themselves and not only the sums.
                sql += wagGrAso;

                // The ORDER BY has to come last, after every WHERE fragment has been appended.
                sql += string.Format(@"
                        order by p.prod_numer_id");

                // The order of this array sets the order of the fields in each returned row, and
                // it differs from the SELECT order. For example, iloscm7 comes before iloscsz, and
                // grupa2 comes last. The client depends on these positions.
                String[] res = { "prod_id", "prod_naz_skrot", "ilosc1", "ilosc2", "iloscm7", "iloscsz", "prod_nazwa_id", "iloscs7", "wpisano1", "sprzedarzm7a", "CzyProdukujemy", "iloscS", "grupa2" };
                // Runs the query and joins the rows into one string, with "#" and "!@$!" passed as
                // the separators.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, res, "#", "!@$!");
            }
            catch (Exception e)
            {
                // Logs the full exception text for any failure in building or running the query,
                // including an invalid kurs or a null parameter.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:e  :" + e.ToString());
                // Callers get the same "Błąd" string as for a failed token check, so the two cases
                // cannot be told apart from the result.
                return "Błąd";
            }
        }
    }
}
