/*
 * Returns one customer's product order list for a target day as a single delimited string, built
 * from one large SQL query. The method checks dokdok and the token first, logs its inputs, and
 * works out a day offset plus a product-group filter. It then picks one of three query shapes by
 * pb1.NIP and appends a price condition, an optional "ordered or templated" condition, the group
 * filter and the ordering. The helpers pb1, zmr, zms, zmi and zmw write the SQL fragments, run the
 * query and log. The group filter is built first because both the subqueries and the outer WHERE
 * clause reuse it.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;

using System.Web.Services;


using System.Web.Script.Serialization;
using System.Web.Hosting;
using System.Web.UI.HtmlControls;




namespace welrotix
{
    /// <summary>
    /// Descrizione di riepilogo per ws_eodbiorca
    /// </summary>
    public partial class ws_eodbiorca : System.Web.Services.WebService
    {
        /// <summary>
        /// Web service entry point. Every parameter arrives as a string, so numbers and modes are
        /// parsed or compared as text below. Every failure path returns the literal "Błąd" or "Brak
        /// init", never an exception, so callers must check the returned text itself.
        /// </summary>
        [WebMethod]

        public string mk_Zamowienia_Lista_pozycje(string user, string g, string idurzadzenia, String sklep_skrot, string grupaPr, string dni, string tryb, string grAso, string kurs)
        {
            // This runs before token validation and logging, so when dokdok is empty nothing is
            // checked or queried and "Brak init" is the only result.
            if (dokdok.Equals(""))
            {
                // The failure is logged under the caller's user, token and device, the same triple
                // every later log call uses.
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                // The caller receives exactly this text, which is distinct from the "Błąd" used by
                // the token check and the catch block.
                return "Brak init";
            }

            // A failed token check returns "Błąd" with no log line here, the same text the outer
            // catch returns, so callers cannot tell the two apart.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje")) { return "Błąd"; }

            // Each input is logged on its own line before any parsing, so the log still records
            // the values even when parsing later throws.
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:sklep_skrot:" + sklep_skrot);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:grupaPr:" + grupaPr);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:dni:" + dni);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:grAso:" + grAso);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:kurs:" + kurs);


            // Everything from here on is inside one try. A parse error, a rejected kurs, a null
            // grAso or tryb, or a database error all end in the catch at the bottom.
            try
            {
                string query = "";
                // dniD is the day offset from DateTime.Today. The target day is Today+dniD and the
                // comparison day is Today+dniD-7. For example, dniD = 2 gives Today+2 and Today-5.
                int dniD = 0;
                dniD = zmr.varlong(dni);

                // kurs is placed straight into column names such as ilosc{12}, so only letters,
                // digits and underscore are allowed. A value like "1" selects column ilosc1, and
                // anything with a space or quote throws here. A null kurs passes this check.
                if (kurs != null && !kurs.All(ch => char.IsLetterOrDigit(ch) || ch == '_'))
                {
                    // This exception is caught by the outer catch, which logs it and returns
                    // "Błąd".
                    throw new ArgumentException("kurs");
                }



                // The product-group filter is an SQL fragment keyed on p.ID_GRPROD. It is inserted
                // as {4} into the per-product subqueries and appended again to the outer WHERE at
                // the end.
                string war_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                // An empty grAso adds no grupa2 condition. A null grAso throws on Equals and ends
                // in the outer catch.
                if (!grAso.Equals(""))//dołączam filtr dla grupy 2
                {
                    // The fragment starts with "and", so it can follow any existing WHERE
                    // condition directly.
                    war_grpr = war_grpr + String.Format(@"
                        and p.grupa2 = '{0}'",
                                            zmr.ReplaceAmrykany(grAso)
                                            );
                }

                // The value from SYS_userID for this shop is later compared with usunieto.login_id
                // in the wpisano1 lookup of deleted order lines.
                string kto_usunol = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));

                // First of three query shapes, chosen by an exact match of pb1.NIP against a
                // literal. This one matches the third shape except for sprzedarzm7a, which here
                // adds week-earlier sales from four other databases. Those databases are matched
                // by product code and by customer code rather than by local ids. Arguments map as
                // {0} shop, {1} target-date condition, {2} template day code, {3} and {5}/{10}
                // conditions for seven days earlier, {4} group filter, {6} deletion date, {7}
                // SYS_userID value, {8} user, {9} device, {11} production flag expression and {12}
                // kurs.
                if (pb1.NIP.Equals("6412035347"))
                {
                    query = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,p.grupa2
                        ,(select replace(cast(round(sum(dzz.ilosc{12}),3) as nvarchar),'.000000','') from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                                        and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                         ) as ilosc1
                        ,(select replace(cast(round(sum(dzz.ilosc2),3) as nvarchar),'.000000','') from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {1}
                                        {4}
                                        and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                         ) as ilosc2
                        ,(select replace(cast(round(sum(dzz.ilosc{12}+dzz.ilosc2),3) as nvarchar),'.000000','') from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {1}
                                        {4}
                                        and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1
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
                                        {4}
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
                            and prod_on <> 0 and ACT_mobile_sklep <> 0"
                    , zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniD), "Dz.DATA", DateTime.Today.AddDays(dniD)), zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(dniD), "0"), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniD - 7), "Dz.DATA", DateTime.Today.AddDays(dniD - 7)), war_grpr, zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniD - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniD - 7)), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniD), "usunieto.DATA_DOKUMENTU", DateTime.Today.AddDays(dniD)), kto_usunol, zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniD - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniD - 7)), zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, DateTime.Today.AddDays(dniD), "p"), zmr.ReplaceAmrykany(kurs));
                }
                else if (pb1.NIP.Equals("!9441860268") || pb1.NIP.Equals("!9442182089"))
                {
                    // Second shape, used when pb1.NIP matches either of two literals. Quantities
                    // are numeric and wrapped in isnull, so they come back as 0 rather than NULL.
                    // iloscs7 is fixed at 0, and sprzedarzm7a uses local sales only. Products are
                    // filtered on act_sale instead of ACT_mobile_sklep. Placeholders shift by one
                    // here: {5} is the deletion date, {6}/{7}/{8} are the SYS_userID value, user
                    // and device, {9} is week-earlier sales and {10} the production flag. The
                    // argument in slot 11 is passed but never referenced.
                    query = string.Format(@"SELECT 
                        p.prod_id 
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,p.grupa2
                        ,isnull((select round(sum(dzz.ilosc{12}),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {1}
                                        {4}
                                         and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                               ),0) as ilosc1
                        ,isnull((select round(sum(dzz.ilosc2),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {1}
                                        {4}
                                        and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                                ),0) as ilosc2
                        ,isnull((select round(sum(dzz.ilosc{12}+dzz.ilosc2),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {1}
                                        {4}
                                        and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1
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
                                        {4}
                                ) ,0) as iloscm7
                        ,0 as iloscs7
                        ,isnull(
                                (select top 1 '1'   from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {1}
                                        {4}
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
                            and prod_on<>0 and act_sale<>0"
                    , zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniD), "Dz.DATA", DateTime.Today.AddDays(dniD)), zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(dniD), "0"), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniD - 7), "Dz.DATA", DateTime.Today.AddDays(dniD - 7)), war_grpr, zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniD), "usunieto.DATA_DOKUMENTU", DateTime.Today.AddDays(dniD)), kto_usunol, zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniD - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniD - 7)), zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, DateTime.Today.AddDays(dniD), "p"), "", zmr.ReplaceAmrykany(kurs));
                }
                else
                {
                    // Default shape, built in pieces. String.Format with the argument 0 and no
                    // placeholders just returns the literal text.
                    query = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot", 0);


                    // For this one NIP value the display name is prefixed with the product code
                    // and a space, keeping the column alias prod_nazwa_id so the output columns do
                    // not change.
                    if (pb1.NIP.Equals("8220003453"))
                    {

                        query = query + string.Format(@"
                        ,p.prod_kod+' '+p.prod_nazwa_id  as prod_nazwa_id", 0);
                    }
                    else
                    {

                        query = query + string.Format(@"
                        , p.prod_nazwa_id", 0);
                    }

                    // In ilosc1, ilosc2 and iloscS the sums are cast to text and '.000000' is
                    // removed. A sum rendered as 12.000000 comes back as 12, while 12.500000 is
                    // unchanged, and NULL is returned when no rows match. ilosc1 and ilosc2 count
                    // only lines without a dok_zam_komentarze row that has a non-empty
                    // OdbiorcaStr1. iloscS sums the kurs column plus ilosc2 for lines that do have
                    // such a row. iloscsz reads the active, non-holiday template for the day code,
                    // using the customer's template kind or 0 when it has none. wpisano1 is '1' if
                    // any order line exists for the target date. Failing that, it is '1' if a
                    // matching deletion record exists for this login, user and device, and
                    // otherwise it is ''.
                    query = query + string.Format(@"
                        ,p.grupa2
                        ,(select replace(cast(round(sum(dzz.ilosc{12}),3) as nvarchar),'.000000','') from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                                        and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                         ) as ilosc1
                        ,(select replace(cast(round(sum(dzz.ilosc2),3) as nvarchar),'.000000','') from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {1}
                                        {4}
                                        and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                         ) as ilosc2
                        ,(select replace(cast(round(sum(dzz.ilosc{12}+dzz.ilosc2),3) as nvarchar),'.000000','') from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {1}
                                        {4}
                                        and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1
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
                                        {4}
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
                            and prod_on <> 0 and ACT_mobile_sklep <> 0"
                   , zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniD), "Dz.DATA", DateTime.Today.AddDays(dniD)), zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(dniD), "0"), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniD - 7), "Dz.DATA", DateTime.Today.AddDays(dniD - 7)), war_grpr, zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniD - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniD - 7)), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniD), "usunieto.DATA_DOKUMENTU", DateTime.Today.AddDays(dniD)), kto_usunol, zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniD - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniD - 7)), zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, DateTime.Today.AddDays(dniD), "p"), zmr.ReplaceAmrykany(kurs));
                }


                // This lookup fetches the price list name used in the price condition below. Its
                // own try/catch keeps a missing customer or empty result from aborting the whole
                // list.
                string nazwacen = "";
                // The konh_naz_skrot<>'' condition means an empty shop name finds no row.
                string query0 = String.Format(@"Select top 1 lcen_nazwa_id from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='{0}'",
                    zmr.ReplaceAmrykany(sklep_skrot)
                    );
                try
                {
                    string[] param0 = { "lcen_nazwa_id" };
                    // Only the first value is used. When no row comes back, the indexing or the
                    // helper fails, and control goes to the catch below.
                    nazwacen = pb1.SQL_Select(user, g, idurzadzenia, query0, param0)[0];
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:NAZWA(" + sklep_skrot + "):" + nazwacen);
                }
                catch (Exception e)
                {
                    // On failure a fixed literal is used as the price list name, so the price
                    // expression below still builds. The discount branch of the condition can
                    // still match.
                    nazwacen = "!!!!@!@!@!@!@";
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:rabatcen:" + e.ToString());
                }

                // Opens an OR group appended to the outer WHERE. A product is listed only when it
                // has a non-zero discounted price B for this customer, or a non-zero price in the
                // looked-up price list.
                query = query + " \r\n                                      and (";
                query = query + @"     
                                        (Select top 1 1 from [KONTRAHENCI_RABATY_CEN] as rc 
                                                        inner join kontrahenci as k on rc.konh_id=k.konh_id 
                                                        where k.konh_naz_skrot='" + zmr.ReplaceAmrykany(sklep_skrot) + @"' 
                                                            and rc.prod_id=p.prod_id 
                                                            and rc.[CENA_PO_RABACIE_B]<>0
                                        )=1";

                // T_CENNIKI_CenaStr returns SQL text for the price of p. at the target date, and
                // that text is compared with <>0 inside the query.
                query = query + @" or " + zmw.T_CENNIKI_CenaStr(user, g, idurzadzenia, DateTime.Today.AddDays(dniD), nazwacen, "p.") + "<>0";


                // Closes the group opened above. Without it, the OR would bind across the earlier
                // AND conditions.
                query = query + @" )";
                // Any tryb other than "całość" (lowercased first, so "Całość" also counts) limits
                // the list to products with a non-zero order for the target date or a non-zero
                // template quantity. A null tryb throws and ends in the outer catch.
                if (!tryb.ToLower().Equals("całość"))
                {
                    // Here {5} is kurs and {4} applies the group filter to the template subquery
                    // only. {3} is passed but not referenced.
                    query = query + string.Format(@"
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
                            , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniD), "Dz.DATA", DateTime.Today.AddDays(dniD))
                            , zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(dniD), "0")
                            , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniD - 7), "Dz.DATA", DateTime.Today.AddDays(dniD - 7)), war_grpr, zmr.ReplaceAmrykany(kurs));
                }

                // The group filter is reused on the outer product row. Any "dz." prefix in it is
                // rewritten to "p.", so conditions written for a subquery alias apply to the
                // product table.
                query = query + war_grpr.Replace("dz.", "p.");

                // Rows are sorted by prod_numer_id, which is not itself returned.
                query = query + string.Format(@"
                        order by p.prod_numer_id");
                // These column names go to the helper in this order, which differs from the SELECT
                // order. Clients parsing the result depend on this sequence, so reordering it
                // changes the output layout.
                string[] parametry = { "prod_id", "prod_naz_skrot", "ilosc1", "ilosc2", "iloscm7", "iloscsz", "prod_nazwa_id", "iloscs7", "wpisano1", "sprzedarzm7a", "CzyProdukujemy", "iloscS", "grupa2" };

                // "#" and "!@$!" are the separators handed to the helper for building the returned
                // string. Changing either affects every client that splits the result.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, query, parametry, "#", "!@$!"); //zwracamy pustego stringa bezwzględnie!

            }
            catch (Exception ex)
            {
                // Logs the full exception text, including stack, under the caller's identity
                // before the generic error is returned.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_Lista_pozycje:" + ex.ToString());

                // Same text as the token failure, so the log is the only place to see which step
                // failed.
                return "Błąd";
            }

        }

    }


}
