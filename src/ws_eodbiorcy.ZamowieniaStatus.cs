/*
 * Three web methods let a mobile client work on one shop's orders for a day given as an offset
 * from today. Each first checks the user, g and device token through pb1.IsTokenOkIU. The first
 * builds a large T-SQL product list with current, template, week-ago, sales and return quantities,
 * then filters it by price and mode. The other two read or set dok_zam.status_id for the same
 * shop, product-group filter, order kind and day. All of them report failure as the string "Błąd"
 * and log the exception through pb1.dologuBłądIU.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace welrotix
{
    public partial class ws_eodbiorcy : System.Web.Services.WebService
    {
        /// <summary>
        /// Returns one string of product rows for the shop named by sklep_skrot on the day
        /// Today+dni. It builds s_sql in stages: a column list chosen by pb1.NIP, then a price
        /// filter, then an optional mode filter, then the group filter, then the ordering. Each
        /// stage depends on the WHERE clause left open by the stage before it.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista_pozycje12(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni,string tryb,string grAso)
        {
            // The token check sits outside the try block, so an exception thrown inside
            // IsTokenOkIU is not turned into "Błąd" by this method's catch.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje12")) { return "Błąd"; }
            // Every filter argument is written to the log before the query is built, so a failing
            // call can be matched to the inputs it received.
            pb1.dologuIU(user,g,idurzadzenia,"mk_Zamowienia_Lista_pozycje12:sklep_skrot:"+sklep_skrot);
            pb1.dologuIU(user,g,idurzadzenia,"mk_Zamowienia_Lista_pozycje12:grupaPr:"+grupaPr);
            pb1.dologuIU(user,g,idurzadzenia,"mk_Zamowienia_Lista_pozycje12:dni:"+dni);
            pb1.dologuIU(user,g,idurzadzenia,"mk_Zamowienia_Lista_pozycje12:grAso:"+grAso);
            // Any exception from the lookups, the SQL building, the tryb check or the final select
            // ends in the catch below, which logs it and returns "Błąd".
            try
            {
                string s_sql = "";
                int i_dni = 0;
                // i_dni is the day offset used by every date condition below; for example, dni "1"
                // with today the 10th gives a target day of the 11th and a week-ago day of the 4th
                // (i_dni - 7 = -6).
                i_dni = zmr.varlong(dni);
                // s_OGP starts with the product-group condition on p.ID_GRPROD. It is placed as
                // {4} inside the correlated subqueries, where p is the outer produkty row, and it
                // is appended once more to the outer WHERE at the end.
                string s_OGP = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                // The grAso condition on p.grupa2 is appended, so both filters travel together
                // wherever s_OGP is inserted.
                s_OGP += zms.SYS_WAR_grASO(user, g, idurzadzenia, "p.grupa2", zmr.ReplaceAmrykany(grAso));

                // konh_id and id_sklepu come from two different lookups on the same shop key.
                // id_sklepu fills placeholder {0}, used for dok_zam.konh_id, dok_par.id_sklepu and
                // usunieto.id_KONTRAHENTA. konh_id fills {7}, matched against login_id.
                string konh_id = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));
                string id_sklepu = zms.SYS_KID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));

                // The column set depends on pb1.NIP. One NIP value gets the variant below, with
                // sales summed from four external databases. Every other value gets the variant in
                // the else branch.
                if (pb1.NIP.Equals("6412035347"))
                {
                    // Placeholder map shared by both branches: {0} id_sklepu, {1} Dz.DATA on the
                    // target day, {2} the template day from Conver_Szablony, {3} Dz.DATA a week
                    // earlier, {4} s_OGP, {5} and {10} Dz.ddout_data_wyst a week earlier, {6}
                    // usunieto.DATA_DOKUMENTU on the target day, {7} konh_id, {8} user, {9} device
                    // id, {11} the CzyProdukujemy expression, {12} the shop short name. In this
                    // branch ilosc1 and ilosc2 count only orders with an empty odbiorcastr and no
                    // comment carrying OdbiorcaStr1, and iloscS counts the rest. The template and
                    // week-ago sums default to 0. wpisano1 is '1' when the product has an order
                    // line that day. Failing that, it is '1' when this user and device deleted
                    // such a line for that day, and otherwise ''. sprzedarzm7a adds the week-ago
                    // sales from four other databases, matching products by prod_kod and shops by
                    // konh_kod.
                    s_sql = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,p.grupa2
                        ,(select " + TSQ_0KF("sum(dzz.ilosc1)", 3, "") + @" from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {1}
                                        {4}
                                        and dz.odbiorcastr='' and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                         ) as ilosc1
                        ,(select " + TSQ_0KF("sum(dzz.ilosc2)", 3, "") + @" from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0} 
                                        and {1}
                                        {4}
                                        and dz.odbiorcastr='' and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                         ) as ilosc2
                        ,(select " + TSQ_0KF("sum(dzz.ilosc1+dzz.ilosc2)", 3, "") + @"  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0} 
                                        and {1}
                                        {4}
                                        and (dz.odbiorcastr<>'' or (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1)
                         ) as iloscS
                        ,isnull((select " + TSQ_0KF("sum(dz.ilosc1)", 3, "") + @"  from dok_zam_szablony as dz  
                                    where dz.czyswiateczne=0 
                                          and dz.dzien='{2}'
                                          and dz.ACTIVE<>0
                                          and dz.prod_id=p.prod_id 
                                          and dz.konh_id={0} 
                                          and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                         {4}
                        ),0) as iloscsz
                        ,isnull((select " + TSQ_0KF("sum(dz.ilosc2)", 3, "") + @"  from dok_zam_szablony as dz  
                                    where dz.czyswiateczne=0 
                                          and dz.dzien='{2}'
                                          and dz.ACTIVE<>0
                                          and dz.prod_id=p.prod_id 
                                          and dz.konh_id={0} 
                                          and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                         {4}
                        ),0) as iloscsz2
                        ,isnull((select " + TSQ_0KF("sum(dzz.ilosc1)", 3, "") + @"  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0} 
                                        and {3}
                                        {4}
                                 ) ,0) as iloscm7
                        ,isnull((select " + TSQ_0KF("sum(dzz.ilosc2)", 3, "") + @"  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0} 
                                        and {3}
                                        {4}
                                 ) ,0) as iloscm72
                        ,isnull((select " + TSQ_0KF("sum(dzz.zddout_ilosc)", 3, "") + @"  from dok_par_zawart as dzz inner join dok_par as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu={0} 
                                        and {5}
                                        {4}
                                 ) ,0) as iloscs7
                        ,isnull((select " + TSQ_0KF("sum(dzz.zddout_ilosc)", 3, "") + @"  from dok_par_zawart as dzz inner join dok_par as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu={0} 
                                        and {5}
                                        {4}
                                 ) ,0) as iloscs72
                        ,isnull(
                                (select top 1 '1'  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0} 
                                        and {1}
                                        {4}
                                ),isnull(
                                (SELECT top 1 '1' FROM [usunieto] inner join usunieto_zawart on usunieto.poprawiano_id=usunieto_zawart.poprawiano_id where 
                                rodzaj='zamowienia' and login_id={7}   and kto_usunol='{8}' and komp='ANDR:'+'{9}' and usunieto_zawart.prod_id=p.prod_id and {6}
                                and usunieto.id_KONTRAHENTA = {0}  
                                )
                                ,'')
                                ) as wpisano1
                         ,isnull((select " + TSQ_0KF("sum(dzz.zddout_ilosc)", 3, "") + @"  from [fendavan_sklepy-mdb].dbo.dok_par_zawart as dzz inner join [fendavan_sklepy-mdb].dbo.dok_par as dz on dzz.ddout_id=dz.ddout_id inner join [fendavan_sklepy-mdb].dbo.produkty as pp on pp.prod_id=dzz.prod_id  
                                    where pp.prod_kod=p.prod_kod 
                                    and dz.id_sklepu in (Select sk.KONH_ID from [fendavan_sklepy-mdb].dbo.KONTRAHENCI as sk inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where skg.KONH_NAZ_SKROT = '{12}')
                                    and {10}
                                    {4}
                                ) ,0) 
                         +isnull((select " + TSQ_0KF("sum(dzz.zddout_ilosc)", 3, "") + @"  from [fendavan_sklep2-mdb].dbo.dok_par_zawart as dzz inner join [fendavan_sklep2-mdb].dbo.dok_par as dz on dzz.ddout_id=dz.ddout_id  inner join [fendavan_sklep2-mdb].dbo.produkty as pp on pp.prod_id=dzz.prod_id  
                                    where pp.prod_kod=p.prod_kod 
                                    and dz.id_sklepu in (Select sk.KONH_ID from [fendavan_sklep2-mdb].dbo.KONTRAHENCI as sk inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where skg.KONH_NAZ_SKROT = '{12}')
                                    and {10}
                                    {4}
                                ) ,0) 
                         +isnull((select " + TSQ_0KF("sum(dzz.zddout_ilosc)", 3, "") + @"  from [fendavan_sklep3-mdb].dbo.dok_par_zawart as dzz inner join [fendavan_sklep3-mdb].dbo.dok_par as dz on dzz.ddout_id=dz.ddout_id  inner join [fendavan_sklep3-mdb].dbo.produkty as pp on pp.prod_id=dzz.prod_id  
                                    where pp.prod_kod=p.prod_kod 
                                    and dz.id_sklepu in (Select sk.KONH_ID from [fendavan_sklep3-mdb].dbo.KONTRAHENCI as sk inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where skg.KONH_NAZ_SKROT = '{12}')
                                    and {10}
                                    {4}
                                ) ,0) 
                         +isnull((select " + TSQ_0KF("sum(dzz.zddout_ilosc)", 3, "") + @"  from [fendavan_sklep4-mdb].dbo.dok_par_zawart as dzz inner join [fendavan_sklep4-mdb].dbo.dok_par as dz on dzz.ddout_id=dz.ddout_id  inner join [fendavan_sklep4-mdb].dbo.produkty as pp on pp.prod_id=dzz.prod_id  
                                    where pp.prod_kod=p.prod_kod 
                                    and dz.id_sklepu in (Select sk.KONH_ID from [fendavan_sklep4-mdb].dbo.KONTRAHENCI as sk inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where skg.KONH_NAZ_SKROT = '{12}')
                                    and {10}
                                    {4}
                                ) ,0) 
                        as sprzedarzm7a
                        ,{11} as CzyProdukujemy
                        ,'' as GodzOS
                        ,'' as Zwrot7
                        from produkty as p where 1=1
                            and prod_on <> 0 and ACT_mobile_sklep <> 0",
                        id_sklepu,
                        zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i_dni), "Dz.DATA", DateTime.Today.AddDays(i_dni)),
                        zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(i_dni), "0"),
                        zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i_dni - 7), "Dz.DATA", DateTime.Today.AddDays(i_dni - 7)),
                        s_OGP, //4
                        zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i_dni - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(i_dni - 7)),
                        zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i_dni), "usunieto.DATA_DOKUMENTU", DateTime.Today.AddDays(i_dni)),
                        konh_id,
                        zmr.ReplaceAmrykany(user),
                        zmr.ReplaceAmrykany(idurzadzenia),
                        zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i_dni - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(i_dni - 7)),
                        zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, DateTime.Today.AddDays(i_dni), "p"),
                        zmr.ReplaceAmrykany(sklep_skrot));
                }
                else
                {
                    // The else branch builds the column list in pieces, because the prod_nazwa_id
                    // column differs by NIP.
                    s_sql = @"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot";
                    // For this NIP value the product code is prefixed to the name with a space, so
                    // the client receives "code name" in the prod_nazwa_id field.
                    if (pb1.NIP.Equals("8220003453"))
                    {
                        s_sql += @"
                        ,p.prod_kod+' '+p.prod_nazwa_id  as prod_nazwa_id";
                    }
                    else
                    {
                        s_sql += ", p.prod_nazwa_id";
                    }
                    // This logs only the partial SELECT built so far. The full command is logged
                    // again after each later stage.
                    pb1.dologuIU(user, g, idurzadzenia, "komenda:" + s_sql);
                    // This branch uses the same placeholder map. ilosc1 and ilosc2 here do not
                    // test dz.odbiorcastr, and iloscS and iloscm72 add the ilosc3..ilosc8 columns
                    // as well. iloscsz, iloscm7, iloscm72 and iloscs7 default to '' instead of 0
                    // when nothing matches. sprzedarzm7a reads only the local dok_par tables.
                    // GodzOS is the latest zdata_operacji of the product's week-ago sales. Zwrot7
                    // adds the pole_zwr sums from dok_pw and dok_dz. The whole Zwrot7 sum is
                    // wrapped by TSQ_0KF and spliced in before string.Format runs, so its {0}, {4}
                    // and {10} are filled too.
                    s_sql += string.Format(@"
                        ,p.grupa2
                        ,(select " + TSQ_0KF("sum(dzz.ilosc1)", 3, "") + @"  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0} 
                                        and {1}
                                        {4}
                                        and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                         ) as ilosc1
                        ,(select " + TSQ_0KF("sum(dzz.ilosc2)", 3, "") + @"  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0} 
                                        and {1}
                                        {4}
                                        and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                         ) as ilosc2
                        ,(select " + TSQ_0KF("sum(dzz.ilosc1+dzz.ilosc2+dzz.ilosc3+dzz.ilosc4+dzz.ilosc5+dzz.ilosc6+dzz.ilosc7+dzz.ilosc8)", 3, "") + @" from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0} 
                                        and {1}
                                        {4}
                                        and (dz.odbiorcastr<>'' or (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1)
                         ) as iloscS
                        ,isnull((select " + TSQ_0KF("sum(dz.ilosc1)", 3, "") + @"  from dok_zam_szablony as dz  
                                    where dz.czyswiateczne=0 
                                          and dz.dzien='{2}'
                                          and dz.ACTIVE<>0
                                          and dz.prod_id=p.prod_id 
                                          and dz.konh_id={0} 
                                          and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                         {4}
                        ),'') as iloscsz
                        ,isnull((select " + TSQ_0KF("sum(dzz.ilosc1)", 3, "") + @"  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {3}
                                        {4}
                                 ) ,'') as iloscm7
                        ,isnull((select " + TSQ_0KF("sum(dzz.ilosc2+dzz.ilosc3+dzz.ilosc4+dzz.ilosc5+dzz.ilosc6+dzz.ilosc7+dzz.ilosc8)", 3, "") + @"  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {3}
                                        {4}
                                 ) ,'') as iloscm72
                        ,isnull((select " + TSQ_0KF("sum(dzz.zddout_ilosc)", 3, "") + @"  from dok_par_zawart as dzz inner join dok_par as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu={0}
                                        and {5}
                                        {4}
                                 ) ,'') as iloscs7
                        ,isnull(
                                (select top 1 '1'  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0} 
                                        and {1}
                                        {4}
                                ),isnull(
                                (SELECT top 1 '1' FROM [usunieto] inner join usunieto_zawart on usunieto.poprawiano_id=usunieto_zawart.poprawiano_id where 
                                rodzaj='zamowienia' and login_id={7}   and kto_usunol='{8}' and komp='ANDR:'+'{9}' and usunieto_zawart.prod_id=p.prod_id 
                                and {6}
                                and usunieto.id_KONTRAHENTA = {0}  
                                )
                                ,'')
                                ) as wpisano1
                        ,isnull((select " + TSQ_0KF("sum(dzz.zddout_ilosc)", 3, "") + @" from dok_par_zawart as dzz inner join dok_par as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                and dz.id_sklepu={0}
                                and {10}
                                {4}
                                ) ,0) as sprzedarzm7a
                        ,{11} as CzyProdukujemy
                        ,isnull((select top 1 dzz.zdata_operacji  from dok_par_zawart as dzz inner join dok_par as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                and dz.id_sklepu={0}
                                and {10}
                                {4}
                                order by dzz.zdata_operacji desc) ,'') as GodzOS
                        ," + TSQ_0KF(@"isnull((select round(sum(" + pole_zwr + @"),3)  from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={0}
                                    and {10}
                                    {4}
                                    ) ,0) 
                        +isnull((select round(sum(" + pole_zwr + @"),3)  from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={0}
                                    and {10}
                                    {4}
                                    ) ,0)", 3, "") + @" 
                        as Zwrot7
                    from produkty as p where 1=1
                            and prod_on <> 0 and ACT_mobile_sklep <> 0",
                        id_sklepu,
                        zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i_dni), "Dz.DATA", DateTime.Today.AddDays(i_dni)),
                        zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(i_dni), "0"),
                        zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i_dni - 7), "Dz.DATA", DateTime.Today.AddDays(i_dni - 7)),
                        s_OGP, //4
                        zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i_dni - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(i_dni - 7)),
                        zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i_dni), "usunieto.DATA_DOKUMENTU", DateTime.Today.AddDays(i_dni)),
                        konh_id,
                        zmr.ReplaceAmrykany(user),
                        zmr.ReplaceAmrykany(idurzadzenia),
                        zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i_dni - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(i_dni - 7)),
                        zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, DateTime.Today.AddDays(i_dni), "p"),
                        zmr.ReplaceAmrykany("!"));
                }
                // At this point s_sql ends with "where 1=1 and prod_on <> 0 and ACT_mobile_sklep
                // <> 0". Each clause below is appended with a leading "and", so it joins this
                // WHERE.
                pb1.dologuIU(user, g, idurzadzenia, "komenda:" + s_sql);
                // GetCenaA_naz holds the shop's price-list name that is passed to
                // T_CENNIKI_CenaStr for the price filter.
                string GetCenaA_naz="";
                // The extra konh_naz_skrot<>'' test means an empty sklep_skrot matches no row.
                string cll = string.Format(@"Select top 1 lcen_nazwa_id from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='{0}'", zmr.ReplaceAmrykany(sklep_skrot));
                try
                {
                    // The first column of the first row is taken. If this throws, the catch below
                    // substitutes a fixed marker, and the query still runs with that marker as the
                    // price-list name.
                    GetCenaA_naz = pb1.SQL_Select(user, g, idurzadzenia, cll, new string[] { "lcen_nazwa_id" })[0];
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:NAZWA(" + sklep_skrot + "):" + GetCenaA_naz);
                }
                catch (Exception blad)
                {
                    // The marker string replaces the price-list name, so the cennik branch of the
                    // price filter uses this value instead of aborting the whole list.
                    GetCenaA_naz = "!!!!@!@!@!@!@";
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:rabatcen:" + blad.ToString());
                }

                // The price filter opens a parenthesis here that is closed after the cennik test,
                // so the OR below does not mix with the earlier AND conditions.
                s_sql += " " +
                    @"
                                      and (";
                // First alternative: the product is kept when this shop has a discount row for it
                // with a non-zero CENA_PO_RABACIE_B.
                s_sql += @"     
                                        (Select top 1 1 from [KONTRAHENCI_RABATY_CEN] as rc 
                                                        inner join kontrahenci as k on rc.konh_id=k.konh_id 
                                                        where k.konh_naz_skrot='" + zmr.ReplaceAmrykany(sklep_skrot) + "' " +
                                                        @"
                                                            and rc.prod_id=p.prod_id 
                                                            and rc.[CENA_PO_RABACIE_B]<>0" +
                                                            @"
                                        )=1";
                // Second alternative: the product is kept when the price expression from
                // T_CENNIKI_CenaStr for the target day and GetCenaA_naz, on alias p., is non-zero.
                s_sql += string.Format(" or {0}<>0",zmw.T_CENNIKI_CenaStr(user, g, idurzadzenia, DateTime.Today.AddDays(i_dni),GetCenaA_naz, "p."));
                s_sql += " )";
                pb1.dologuIU(user, g, idurzadzenia, "komenda:" + s_sql);
                // Unless tryb is "całość" in any letter case, only products with a non-zero order
                // total that day or a non-zero active template total are listed. A null tryb
                // throws here and the method returns "Błąd".
                if(!tryb.ToLower().Equals("całość"))
                {
                    // Both sums use all eight ilosc columns and round to 3 places. The order sum
                    // has no group filter, while the template sum includes {4}. For example, an
                    // order of 0.5 and a template of 0 still passes, because 0.5<>0.
                    s_sql += string.Format(@"
                        and (
                        isnull((select round(sum(dzz.ilosc1+dzz.ilosc2+dzz.ilosc3+dzz.ilosc4+dzz.ilosc5+dzz.ilosc6+dzz.ilosc7+dzz.ilosc8),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                where dzz.prod_id=p.prod_id and dz.konh_id={0} and {1}) ,0)<>0 
                        or      
                        isnull((select round(sum(dz.ilosc1+dz.ilosc2+dz.ilosc3+dz.ilosc4+dz.ilosc5+dz.ilosc6+dz.ilosc7+dz.ilosc8),3)  from dok_zam_szablony as dz  
                                where dz.czyswiateczne=0 
                                        and dz.dzien='{2}'
                                        and dz.ACTIVE<>0
                                        and dz.prod_id=p.prod_id 
                                        and dz.konh_id={0} 
                                        and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                        {4}
                        ),0) <>0
                        )",
                         id_sklepu,
                         zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i_dni), "Dz.DATA", DateTime.Today.AddDays(i_dni)),
                         zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(i_dni), "0"),
                         zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i_dni - 7), "Dz.DATA", DateTime.Today.AddDays(i_dni - 7)),
                         s_OGP); //4
                }
                pb1.dologuIU(user, g, idurzadzenia, "komenda:" + s_sql);
                // The group filter is added to the outer WHERE as well, with any "dz." prefix
                // rewritten to "p.", so it limits the listed products and not only the subquery
                // sums.
                s_sql += s_OGP.Replace("dz.", "p.");
                // Ordering by prod_numer_id gives the client a stable product order between calls.
                s_sql += @"
                        order by p.prod_numer_id";
                // The field order of the reply follows this array, not the SELECT order. For
                // example, prod_nazwa_id comes seventh. A client reading fields by position
                // depends on this exact sequence.
                string[] dane1 = new string[] { 
                    "prod_id", "prod_naz_skrot", "ilosc1","ilosc2", 
                    "iloscm7", "iloscsz"
                    ,"prod_nazwa_id"
                    ,"iloscs7"
                    ,"wpisano1"
                    ,"sprzedarzm7a"
                    ,"CzyProdukujemy"
                    ,"iloscS"
                    ,"grupa2"
                    ,"iloscm72"
                    ,"GodzOS"
                    ,"Zwrot7"
                };
                // The rows are returned as a string produced by SQL_SelectStr_pusta from the dane1
                // columns with the "#" and "!@$!" arguments. Clients parsing the reply rely on
                // these values staying in step with this call.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, s_sql, dane1, "#", "!@$!");
            }
            catch (Exception blad)
            {
                // The full exception text goes to the log, and the caller only sees "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia,"Błąd:emk_Zamowienia_Lista_pozycje12:" + blad.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns the status_id of one order in dok_zam for the shop, day, product group and order
        /// kind. It returns "!pusta!" when the value is empty and "Błąd" on any failure.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_DajStatus(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni,string rodzajzam)
        {
            try
            {
                // Here the token check is inside the try block, so exceptions from it also end as
                // "Błąd".
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_DajStatus")) { return "Błąd"; }
                string s_sql = "";
                int i_dni = 0;
                i_dni = zmr.varlong(dni);
                // The filters use alias dz, the dok_zam row being read, unlike the p. prefix used
                // in the list method.
                string s_OGP = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                // rodzajzam is turned by SYS_WAR_swia into a condition on dz.czyswiateczne, so
                // regular and holiday orders are read separately.
                s_OGP += zms.SYS_WAR_swia(user, g, idurzadzenia, "dz.czyswiateczne", zmr.ReplaceAmrykany(rodzajzam));
                // An unknown sklep_skrot falls back to konh_id 0 through isnull. top 1 has no
                // ORDER BY, so when several orders match, the query does not fix which status is
                // returned.
                s_sql += string.Format(@"
                        select top 1 dz.status_id from dok_zam as dz where dz.konh_id= isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                        and {1}
                        {2}
                        ",
                        zmr.ReplaceAmrykany(sklep_skrot),
                        zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i_dni), "Dz.DATA", DateTime.Today.AddDays(i_dni)),
                        s_OGP);
                string[] dane1 = new string[] { 
                    "status_id"
                };
                // The select returns an array of values for the status_id column, and element 0 is
                // the one used.
                string[] arglb_t = pb1.SQL_Select(user, g, idurzadzenia, s_sql, dane1);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_DajStatus:" + arglb_t[0] + ":");
                    string r = arglb_t[0];
                    // An empty status becomes "!pusta!", so the client can tell "no value" apart
                    // from an empty reply. If indexing the result throws, the inner catch returns
                    // "Błąd".
                    if (r.Equals("")) { r = "!pusta!"; }
                    return r;
                }
                catch (Exception blad)
                {
                    // This inner catch covers reading and logging the result, and the outer catch
                    // covers building and running the query. Both log the same prefix and return
                    // "Błąd".
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_DajStatus:" + blad.ToString());
                    return "Błąd";
                }
            }
            catch (Exception blad)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_DajStatus:" + blad.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Sets status_id on every dok_zam row matching the shop, day, product group and order
        /// kind. It returns the result string of pb1.WykonajUPD, "!pusta!" when that is empty, or
        /// "Błąd".
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_UstawStatus(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb, string status_id,string rodzajzam)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_UstawStatus")) { return "Błąd"; }
                // The shop and requested status are written through the error logger before any
                // update, so every status change attempt appears in that log.
                pb1.dologuBłądIU(user,g,idurzadzenia,"Błąd:emk_Zamowienia_UstawStatus:" + sklep_skrot + ":" + status_id);
                string s_sql = "";
                int i_dni = 0;
                i_dni = zmr.varlong(dni);
                string s_OGP = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                s_OGP += zms.SYS_WAR_swia(user, g, idurzadzenia, "dz.czyswiateczne", zmr.ReplaceAmrykany(rodzajzam));
                // Status "0" is handled separately because it also stamps
                // data_potwierdzenia_przez_sklep with the server time. Only the exact string "0"
                // takes this path, so a value such as "00" goes to the else branch.
                if (status_id.Equals("0"))
                {
                    // No top clause is used, so all matching orders for that day and filter are
                    // updated at once. An unknown shop resolves to konh_id 0.
                    s_sql += string.Format(@"
                            update dz set dz.status_id=0,data_potwierdzenia_przez_sklep=getdate() from dok_zam as dz where dz.konh_id= isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                            and {1}
                            {2}
                            ",
                                zmr.ReplaceAmrykany(sklep_skrot),
                                zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i_dni), "Dz.DATA", DateTime.Today.AddDays(i_dni)),
                                s_OGP,
                                zmr.ReplaceAmrykany(status_id));
                }
                else
                {
                    // Any other status goes through zmr.varlong before it is put into {3}, so a
                    // number is written into the SET clause.
                    s_sql += string.Format(@"
                        update dz set dz.status_id={3} from dok_zam as dz where dz.konh_id= isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                        and {1}
                        {2}
                        ",
                        zmr.ReplaceAmrykany(sklep_skrot),
                        zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i_dni), "Dz.DATA", DateTime.Today.AddDays(i_dni)),
                        s_OGP,
                        zmr.varlong(status_id));
                }
                try
                {
                    // WykonajUPD runs the built update. Its return string is passed to the caller
                    // unchanged unless it is empty.
                    string r = pb1.WykonajUPD(user, g, idurzadzenia, s_sql);
                    // The empty result is mapped to "!pusta!", the same marker used by
                    // mk_Zamowienia_DajStatus.
                    if (r.Equals("")) { r = "!pusta!"; }
                    return r;
                }
                catch (Exception blad)
                {
                    // A failure while running the update is logged with the same prefix as the
                    // outer catch and returns "Błąd".
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_UstawStatus:" + blad.ToString());
                    return "Błąd";
                }
            }
            catch (Exception blad)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_UstawStatus:" + blad.ToString());
                return "Błąd";
            }
        }
    }
}
