/*
 * Builds T-SQL text for a mobile ordering client and returns either a per-product order sheet or
 * the status of a shop's order for a chosen day. TSQ_0KF wraps a numeric SQL expression in a CASE
 * that turns zero into an empty string and picks one of two formatting constants, depending on
 * whether the value has a fractional part at the given precision; the list method uses it for most
 * quantity columns. Both web methods first check the token through pb1, turn the day offset in dni
 * into a date relative to today, and build filters with the zms, zmr and zmi helpers. When setting
 * psp1175 is "1", they also limit orders to those whose ZRODLO_IMPORTU matches a value built from
 * user and g, then run the finished text through pb1. Failures are logged and returned to the
 * caller as the string Błąd.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.Win32;
using System.Security.Principal;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Net.Http;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;

namespace welrotix
{
    public partial class ws_esklep : System.Web.Services.WebService
    {

        /// <summary>
        /// Returns a SQL expression, not a value: pole is copied verbatim into the CASE several
        /// times, so it must be a complete expression such as sum(dzz.ilosc1) and is evaluated once
        /// per occurrence by the server. ile is the rounding precision and also selects the format
        /// constant for fractional values. dod is appended only in the non-zero branch.
        /// </summary>
        public string TSQ_0KF(string pole, int ile, string dod)
        {
            // ile values outside 1..4 leave BTG empty, so the fractional branch then gets no
            // format suffix at all.
            string BTG = "";
            // Each precision has its own constant; callers in this file always pass 3, so only
            // TSQL_0K000 is used here.
            if (ile == 1)
            {
                BTG = TSQL_0K0;
            }
            else if (ile == 2)
            {
                BTG = TSQL_0K00;
            }
            else if (ile == 3)
            {
                BTG = TSQL_0K000;
            }
            else if (ile == 4)
            {
                BTG = TSQL_0K0000;
            }
            // The inner CASE compares the value rounded to 0 places with the value rounded to ile
            // places. For ile 3, 2.0004 gives 2 and 2.000, which are equal, so TSQL_0 is used; 2.5
            // gives 3 and 2.500, which differ, so BTG is used.
            string tsn = "(case when round(" + pole + ",0)=round(" + pole + "," + ile.ToString() + ") then " + t_FT_N + pole + TSQL_0 + " else " + t_FT_N + pole + BTG + " end)";
            // A value of exactly 0 becomes ''. A NULL pole, for example a sum over no rows, does
            // not satisfy pole=0 and falls into the else branch. The result is wrapped in
            // parentheses so callers can embed it after select or a comma.
            return "(case when " + pole + "=0 then '' else " + tsn + dod + " end)";
        }


        /// <summary>
        /// Returns one delimited text row per active mobile-shop product, giving the target day's
        /// ordered quantities, template quantities, figures from a week earlier, sales, returns and
        /// a flag showing whether the product was touched. The column order is fixed by the pola
        /// array near the end, not by the SELECT list.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista_pozycje12(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb, string grAso)
        {
            // A failed token check returns before anything is logged or queried.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje12")) { return "Błąd"; }
            // Each raw parameter is logged before use, so the log shows the request even if the
            // query later fails.
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje12:sklep_skrot:" + sklep_skrot);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje12:grupaPr:" + grupaPr);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje12:dni:" + dni);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje12:grAso:" + grAso);
            // Everything below, including the lookup and query calls, is covered by the catch that
            // logs the exception and returns Błąd.
            try
            {
                string pole = "";
                int dni_i = 0;
                // dni is a day offset from today. For example, "1" makes the target date tomorrow,
                // and the "week before" windows then use today minus 6.
                dni_i = zmr.varlong(dni);
                // The group filters reference p. columns because {4} is placed inside subqueries
                // that correlate on the outer produkty alias p. The same text is later appended to
                // the outer WHERE.
                string grupa = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                // The second filter is concatenated onto the first, so both conditions apply
                // together wherever grupa is inserted.
                grupa += zms.SYS_WAR_grASO(user, g, idurzadzenia, "p.grupa2", zmr.ReplaceAmrykany(grAso));
                // The value built here ends with a quote character, and that character is passed
                // through ReplaceAmrykany together with the rest before being placed between
                // quotes.
                string ZrodloImportu1 = "eSklep." + user + "." + g + "'";
                // The setting is compared to "1" exactly; any other value, including an empty one,
                // leaves the source condition empty, so {13} adds nothing.
                string tylkoZamowieniaUrzadzenia = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1175");
                string warunek_ddz_zrodlo = "";
                // When the setting is on, the condition becomes placeholder {13}. It is appended
                // only to subqueries over dok_zam, not to templates, sales or deletions.
                if (tylkoZamowieniaUrzadzenia.Equals("1"))
                {
                    warunek_ddz_zrodlo += " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(ZrodloImportu1) + "'";
                }
                // kol is the value compared with usunieto.login_id (placeholder {7}).
                string mk_Zamowienia_Lista_pozycje12_kol = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));
                // kolK is the customer id used as {0}: dok_zam.konh_id, dok_par.id_sklepu,
                // templates, returns and deletions are all matched against it.
                string mk_Zamowienia_Lista_pozycje12_kolK = zms.SYS_KID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));

                // One fixed NIP value selects a separate query layout. In it, ilosc1/ilosc2 also
                // require an empty odbiorcastr, the S and week-before columns sum only ilosc1 and
                // ilosc2, template and week-before columns fall back to 0, and sprzedarzm7a adds
                // sales from four other shop databases. Those sales are matched by product code
                // and by customer code through the shop short name {12}. GodzOS and Zwrot7 are
                // returned empty.
                if (pb1.NIP.Equals("6412035347"))
                {
                    // Placeholders: {0} customer id, {1} target-day Dz.DATA condition, {2}
                    // template day, {3} Dz.DATA condition seven days earlier, {4} group filter,
                    // {5} and {10} the same ddout_data_wyst condition seven days earlier, {6}
                    // deletion document date, {7} login id, {8} user, {9} device, {11}
                    // CzyProdukujemy expression, {12} shop short name, {13} import-source
                    // condition. Because TSQ_0KF output is concatenated into this format string,
                    // it must not contain brace characters.
                    pole = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,p.grupa2
                        ,(select " + TSQ_0KF(@"sum(dzz.ilosc1)", 3, "") + @" from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {1}
                                        {4} {13}
                                        and dz.odbiorcastr='' and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                         ) as ilosc1
                        ,(select " + TSQ_0KF(@"sum(dzz.ilosc2)", 3, "") + @" from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0} 
                                        and {1}
                                        {4} {13}
                                        and dz.odbiorcastr='' and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                         ) as ilosc2
                        ,(select " + TSQ_0KF(@"sum(dzz.ilosc1+dzz.ilosc2)", 3, "") + @"  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0} 
                                        and {1}
                                        {4} {13}
                                        and (dz.odbiorcastr<>'' or (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1)
                         ) as iloscS
                        ,isnull((select " + TSQ_0KF(@"sum(dz.ilosc1)", 3, "") + @"  from dok_zam_szablony as dz  
                                    where dz.czyswiateczne=0 
                                          and dz.dzien='{2}'
                                          and dz.ACTIVE<>0
                                          and dz.prod_id=p.prod_id 
                                          and dz.konh_id={0} 
                                          and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                         {4}
                        ),0) as iloscsz
                        ,isnull((select " + TSQ_0KF(@"sum(dz.ilosc2)", 3, "") + @"  from dok_zam_szablony as dz  
                                    where dz.czyswiateczne=0 
                                          and dz.dzien='{2}'
                                          and dz.ACTIVE<>0
                                          and dz.prod_id=p.prod_id 
                                          and dz.konh_id={0} 
                                          and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                         {4}
                        ),0) as iloscsz2
                        ,isnull((select " + TSQ_0KF(@"sum(dzz.ilosc1)", 3, "") + @"  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0} 
                                        and {3}
                                        {4} {13}
                                 ) ,0) as iloscm7
                        ,isnull((select " + TSQ_0KF(@"sum(dzz.ilosc2)", 3, "") + @"  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0} 
                                        and {3}
                                        {4} {13}
                                 ) ,0) as iloscm72
                        ,isnull((select " + TSQ_0KF(@"sum(dzz.zddout_ilosc)", 3, "") + @"  from dok_par_zawart as dzz inner join dok_par as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu={0} 
                                        and {5}
                                        {4}
                                 ) ,0) as iloscs7
                        ,isnull((select " + TSQ_0KF(@"sum(dzz.zddout_ilosc)", 3, "") + @"  from dok_par_zawart as dzz inner join dok_par as dz on dzz.ddout_id=dz.ddout_id 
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
                                        {4} {13}
                                ),isnull(
                                (SELECT top 1 '1' FROM [usunieto] inner join usunieto_zawart on usunieto.poprawiano_id=usunieto_zawart.poprawiano_id where 
                                rodzaj='zamowienia' and login_id={7}   and kto_usunol='{8}' and komp='ANDR:'+'{9}' and usunieto_zawart.prod_id=p.prod_id and {6}
                                and usunieto.id_KONTRAHENTA = {0}  
                                )
                                ,'')
                                ) as wpisano1
                         ," + TSQ_0KF(@"isnull((select sum(dzz.zddout_ilosc)  from [fendavan_sklepy-mdb].dbo.dok_par_zawart as dzz inner join [fendavan_sklepy-mdb].dbo.dok_par as dz on dzz.ddout_id=dz.ddout_id inner join [fendavan_sklepy-mdb].dbo.produkty as pp on pp.prod_id=dzz.prod_id  
                                    where pp.prod_kod=p.prod_kod 
                                    and dz.id_sklepu in (Select sk.KONH_ID from [fendavan_sklepy-mdb].dbo.KONTRAHENCI as sk inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where skg.KONH_NAZ_SKROT = '{12}')
                                    and {10}
                                    {4}
                                ) ,0) 
                         +isnull((select sum(dzz.zddout_ilosc)  from [fendavan_sklep2-mdb].dbo.dok_par_zawart as dzz inner join [fendavan_sklep2-mdb].dbo.dok_par as dz on dzz.ddout_id=dz.ddout_id  inner join [fendavan_sklep2-mdb].dbo.produkty as pp on pp.prod_id=dzz.prod_id  
                                    where pp.prod_kod=p.prod_kod 
                                    and dz.id_sklepu in (Select sk.KONH_ID from [fendavan_sklep2-mdb].dbo.KONTRAHENCI as sk inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where skg.KONH_NAZ_SKROT = '{12}')
                                    and {10}
                                    {4}
                                ) ,0) 
                         +isnull((select sum(dzz.zddout_ilosc)  from [fendavan_sklep3-mdb].dbo.dok_par_zawart as dzz inner join [fendavan_sklep3-mdb].dbo.dok_par as dz on dzz.ddout_id=dz.ddout_id  inner join [fendavan_sklep3-mdb].dbo.produkty as pp on pp.prod_id=dzz.prod_id  
                                    where pp.prod_kod=p.prod_kod 
                                    and dz.id_sklepu in (Select sk.KONH_ID from [fendavan_sklep3-mdb].dbo.KONTRAHENCI as sk inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where skg.KONH_NAZ_SKROT = '{12}')
                                    and {10}
                                    {4}
                                ) ,0) 
                         +isnull((select sum(dzz.zddout_ilosc)  from [fendavan_sklep4-mdb].dbo.dok_par_zawart as dzz inner join [fendavan_sklep4-mdb].dbo.dok_par as dz on dzz.ddout_id=dz.ddout_id  inner join [fendavan_sklep4-mdb].dbo.produkty as pp on pp.prod_id=dzz.prod_id  
                                    where pp.prod_kod=p.prod_kod 
                                    and dz.id_sklepu in (Select sk.KONH_ID from [fendavan_sklep4-mdb].dbo.KONTRAHENCI as sk inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where skg.KONH_NAZ_SKROT = '{12}')
                                    and {10}
                                    {4}
                                ) ,0) ", 3, "") + @"
                        as sprzedarzm7a
                        ,{11} as CzyProdukujemy
                        ,'' as GodzOS
                        ,'' as Zwrot7
                        from produkty as p where 1=1
                            and prod_on <> 0 and ACT_mobile_sklep <> 0"
                            , mk_Zamowienia_Lista_pozycje12_kolK //0
                            , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni_i), "Dz.DATA", DateTime.Today.AddDays(dni_i))
                            , zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(dni_i), "0")
                            , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni_i - 7), "Dz.DATA", DateTime.Today.AddDays(dni_i - 7))
                            , grupa
                            , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni_i - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni_i - 7)) //5
                            , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni_i), "usunieto.DATA_DOKUMENTU", DateTime.Today.AddDays(dni_i))
                            , mk_Zamowienia_Lista_pozycje12_kol //7
                            , zmr.ReplaceAmrykany(user) //8
                            , zmr.ReplaceAmrykany(idurzadzenia) //9
                            , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni_i - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni_i - 7)) //10
                            , zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, DateTime.Today.AddDays(dni_i), "p")
                            , zmr.ReplaceAmrykany(sklep_skrot)
                            , warunek_ddz_zrodlo
                            );
                }
                else
                {
                    // In this layout, iloscS and iloscm72 add up ilosc2 through ilosc8. Sales
                    // columns add dok_par and dok_fak, and empty results become '' rather than 0.
                    pole = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot", new object[] { });
                    // For another fixed NIP value, prod_nazwa_id carries the product code and a
                    // space before the name, and it keeps the same column alias, so the output
                    // layout does not change.
                    if (pb1.NIP.Equals("8220003453"))
                    {
                        pole += string.Format(@"
                        ,p.prod_kod+' '+p.prod_nazwa_id  as prod_nazwa_id", new object[] { });
                    }
                    else
                    {
                        pole += @", p.prod_nazwa_id";
                    }
                    // Logs the partial command built so far, before the quantity columns are
                    // added.
                    pb1.dologuIU(user, g, idurzadzenia, "komenda:" + pole);

                    // The placeholder numbering matches the other layout, with these differences:
                    // {12} receives "!" and is not referenced in this text, pole_zwr is
                    // concatenated in like the TSQ_0KF output, and GodzOS takes the newest
                    // zdata_operacji from the week-before sales with '' when there is none. Zwrot7
                    // adds pole_zwr from dok_pw and dok_dz for the customer over the same window.
                    pole += string.Format(@"
                        ,p.grupa2
                        ,(select " + TSQ_0KF(@"sum(dzz.ilosc1)", 3, "") + @"  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0} 
                                        and {1}
                                        {4} {13}
                                        and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                         ) as ilosc1
                        ,(select " + TSQ_0KF(@"sum(dzz.ilosc2)", 3, "") + @"  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0} 
                                        and {1}
                                        {4} {13}
                                        and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                         ) as ilosc2
                        ,(select " + TSQ_0KF(@"sum(dzz.ilosc1+dzz.ilosc2+dzz.ilosc3+dzz.ilosc4+dzz.ilosc5+dzz.ilosc6+dzz.ilosc7+dzz.ilosc8)", 3, "") + @" from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0} 
                                        and {1}
                                        {4} {13}
                                        and (dz.odbiorcastr<>'' or (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1)
                         ) as iloscS
                        ,isnull((select " + TSQ_0KF(@"sum(dz.ilosc1)", 3, "") + @"  from dok_zam_szablony as dz  
                                    where dz.czyswiateczne=0 
                                          and dz.dzien='{2}'
                                          and dz.ACTIVE<>0
                                          and dz.prod_id=p.prod_id 
                                          and dz.konh_id={0} 
                                          and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                         {4}
                        ),'') as iloscsz
                        ,isnull((select " + TSQ_0KF(@"sum(dzz.ilosc1)", 3, "") + @"  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {3}
                                        {4} {13}
                                 ) ,'') as iloscm7
                        ,isnull((select " + TSQ_0KF(@"sum(dzz.ilosc2+dzz.ilosc3+dzz.ilosc4+dzz.ilosc5+dzz.ilosc6+dzz.ilosc7+dzz.ilosc8)", 3, "") + @"  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {3}
                                        {4} {13}
                                 ) ,'') as iloscm72
                        ," + TSQ_0KF(@"isnull(isnull((select sum(dzz.zddout_ilosc)  from dok_par_zawart as dzz inner join dok_par as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu={0}
                                        and {5}
                                        {4}
                                 ) ,0)
                        +isnull((select sum(dzz.zddout_ilosc)  from dok_fak_zawart as dzz inner join dok_fak as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu={0}
                                        and {5}
                                        {4}
                                 ),0) ,'') ", 3, "") + @" as iloscs7
                        ,isnull(
                                (select top 1 '1'  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0} 
                                        and {1}
                                        {4} {13}
                                ),isnull(
                                (SELECT top 1 '1' FROM [usunieto] inner join usunieto_zawart on usunieto.poprawiano_id=usunieto_zawart.poprawiano_id where 
                                rodzaj='zamowienia' and login_id={7}   and kto_usunol='{8}' and komp='ANDR:'+'{9}' and usunieto_zawart.prod_id=p.prod_id 
                                and {6}
                                and usunieto.id_KONTRAHENTA = {0}  
                                )
                                ,'')
                                ) as wpisano1
                        ," + TSQ_0KF(@"isnull((select sum(dzz.zddout_ilosc) from dok_par_zawart as dzz inner join dok_par as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu={0}
                                and {10}
                                        {4}
                                ) ,0) 
                        +isnull((select sum(dzz.zddout_ilosc) from dok_fak_zawart as dzz inner join dok_fak as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                and dz.id_sklepu={0}
                                and {10}
                                {4}
                                ) ,0) ", 3, "") + @" as sprzedarzm7a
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
                            and prod_on <> 0 and ACT_mobile_sklep <> 0"
                            , mk_Zamowienia_Lista_pozycje12_kolK //0
                            , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni_i), "Dz.DATA", DateTime.Today.AddDays(dni_i))
                            , zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(dni_i), "0")
                            , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni_i - 7), "Dz.DATA", DateTime.Today.AddDays(dni_i - 7))
                            , grupa
                            , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni_i - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni_i - 7)) //5
                            , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni_i), "usunieto.DATA_DOKUMENTU", DateTime.Today.AddDays(dni_i))
                            , mk_Zamowienia_Lista_pozycje12_kol //7
                            , zmr.ReplaceAmrykany(user) //8
                            , zmr.ReplaceAmrykany(idurzadzenia) //9
                            , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni_i - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni_i - 7)) //10
                            , zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, DateTime.Today.AddDays(dni_i), "p")
                            , zmr.ReplaceAmrykany("!")
                            , warunek_ddz_zrodlo
                            );
                }
                // From here on both layouts are extended identically; the WHERE clause already
                // ends with conditions, so each addition starts with and.
                pb1.dologuIU(user, g, idurzadzenia, "komenda:" + pole);
                string Nazwa1rabat = "";
                // The empty-string test ensures a blank sklep_skrot cannot match customers whose
                // short name is empty.
                string sql1 = string.Format(@"Select top 1 lcen_nazwa_id from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='{0}'", zmr.ReplaceAmrykany(sklep_skrot));
                try {
                    string[] pola1 = new string[] { "lcen_nazwa_id" };
                    // If the lookup returns no element, indexing [0] throws and the catch below
                    // takes over; only the first field is read.
                    Nazwa1rabat = pb1.SQL_Select(user, g, idurzadzenia, sql1, pola1)[0];
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:NAZWA(" + sklep_skrot + "):" + Nazwa1rabat);
                } catch (Exception ex)
                {
                    // A fixed marker replaces the price-list name so the query can still be built;
                    // the error is logged rather than returned.
                    Nazwa1rabat = "!!!!@!@!@!@!@";
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:rabatcen:" + ex.ToString());
                }
                // A product is kept only if the shop has a non-zero discounted B price for it, or
                // if the price-list price for the target date under Nazwa1rabat is non-zero. The
                // parentheses keep the or from escaping the preceding and conditions.
                pole += @" 
                                      and (";
                pole += @"     
                                        (Select top 1 1 from [KONTRAHENCI_RABATY_CEN] as rc 
                                                        inner join kontrahenci as k on rc.konh_id=k.konh_id 
                                                        where k.konh_naz_skrot='" + zmr.ReplaceAmrykany(sklep_skrot) + @"' 
                                                            and rc.prod_id=p.prod_id 
                                                            and rc.[CENA_PO_RABACIE_B]<>0
                                        )=1";
                // T_CENNIKI_CenaStr returns SQL text that references the outer p. alias, and its
                // result is compared with zero inside the same parenthesised group.
                pole += " or " + zmw.T_CENNIKI_CenaStr(user, g, idurzadzenia, DateTime.Today.AddDays(dni_i), Nazwa1rabat, "p.") + "<>0";
                pole += " )";
                pb1.dologuIU(user, g, idurzadzenia, "komenda:" + pole);
                // Any tryb other than całość (compared after ToLower) further limits the list to
                // products with a non-zero order sum for the target day or a non-zero active
                // template for that day. A null tryb throws here and ends in the outer catch.
                if (!(tryb.ToLower().Equals(@"całość")))
                {
                    // This filter sums all eight quantity fields. It reuses placeholders {0} to
                    // {4} with the same values as the main query, but it does not apply the
                    // import-source condition.
                    pole += string.Format(@"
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
                        )", mk_Zamowienia_Lista_pozycje12_kolK
                             , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni_i), "Dz.DATA", DateTime.Today.AddDays(dni_i))
                             , zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(dni_i), "0")
                             , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni_i - 7), "Dz.DATA", DateTime.Today.AddDays(dni_i - 7))
                             , grupa); //0 1 2 3 4
                }
                pb1.dologuIU(user, g, idurzadzenia, "komenda:" + pole);
                // The group filter is also applied to the outer product rows. Replace only
                // rewrites a lowercase dz. prefix, so the p. columns built above pass through
                // unchanged.
                pole += grupa.Replace("dz.", "p.");
                // Rows are ordered by prod_numer_id, so the client receives products in catalogue
                // order rather than by id.
                pole += string.Format(@"
                        order by p.prod_numer_id", new object[] { });
                // These names control which columns are read and in what order they appear in the
                // returned text; a client parsing by position depends on this exact sequence of 16
                // names.
                string[] pola = new string[] { "prod_id", "prod_naz_skrot", "ilosc1", "ilosc2", "iloscm7", "iloscsz",
                        "prod_nazwa_id", "iloscs7", "wpisano1", "sprzedarzm7a", "CzyProdukujemy", "iloscS", "grupa2", "iloscm72", "GodzOS", "Zwrot7"};
                // The two literal strings are passed to SQL_SelectStr_pusta as separators for the
                // delimited result text.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, pole, pola, "#", "!@$!");
            }
            catch (Exception ex1)
            {
                // Any failure during building or querying is logged with the full exception text,
                // and the caller only sees Błąd.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_Lista_pozycje12:" + ex1.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns status_id from one order of the named shop for the target day and group,
        /// "!pusta!" when that status is empty, or Błąd on failure.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_DajStatus(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string rodzajzam)
        {
            try
            {
                // Unlike the list method, the token check sits inside the try, so an exception
                // thrown by the check itself is logged and reported as Błąd.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_DajStatus")) { return "Błąd"; }
                // The request parameters are written through the error-log call with a Błąd
                // prefix, although the request has not failed at this point.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Zamowienia_DajStatus:sklep_skrot:" + sklep_skrot + ":grupaPr:" + grupaPr + ":dni:" + dni + ":rodzajzam:" + rodzajzam);
                string pole = "";
                int dni_i = 0;
                dni_i = zmr.varlong(dni);
                // Here the filters use the dz. alias because they are applied directly to dok_zam
                // rather than inside a product-correlated subquery.
                string grupa = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                // rodzajzam is turned into a condition on dz.czyswiateczne and appended to the
                // group filter.
                grupa += zms.SYS_WAR_swia(user, g, idurzadzenia, "dz.czyswiateczne", zmr.ReplaceAmrykany(rodzajzam));
                // An unknown short name resolves to customer id 0 through isnull, so the query
                // still runs and simply matches orders of customer 0, if any.
                pole += string.Format(@"
                        select top 1 dz.status_id from dok_zam as dz where dz.konh_id= isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                        and {1}
                        {2}
                        ", zmr.ReplaceAmrykany(sklep_skrot)
                           , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni_i), "Dz.DATA", DateTime.Today.AddDays(dni_i))
                           , grupa);
                // Built exactly as in the list method, so both methods compare ZRODLO_IMPORTU
                // against the same text.
                string ZrodloImportu1 = "eSklep." + user + "." + g + "'";
                string tylkoZamowieniaUrzadzenia = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1175");
                // The import-source condition is appended after the date and group filters; it
                // must stay last because the query text ends there.
                if (tylkoZamowieniaUrzadzenia.Equals("1"))
                {
                    pole += " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(ZrodloImportu1) + "'";
                }
                string[] pola = new string[] { "status_id" };
                // Only the status_id field of the selected row is requested.
                string[] wsk = pb1.SQL_Select(user, g, idurzadzenia, pole, pola);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_DajStatus:" + wsk[0] + ":");
                    string ms1 = wsk[0];
                    // An empty status is returned as "!pusta!" so the client can tell it apart
                    // from Błąd.
                    if (ms1.Equals("")) { ms1 = "!pusta!"; }
                    return ms1;
                }
                catch (Exception ex1)
                {
                    // Reached mainly when wsk has no element, for example when the lookup found no
                    // row; the caller then gets Błąd.
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Zamowienia_DajStatus:" + ex1.ToString());
                    return "Błąd";
                }
            } catch (Exception ex)
            {
                // Catches failures from the token check, filter builders and query; all are
                // reported the same way.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Zamowienia_DajStatus:" + ex.ToString());
                return "Błąd";
            }
        }
    }
}
