/*
 * Exposes web methods that return lists of product groups, customers, suppliers, shops and users,
 * and one method that logs a user out. Each method checks the caller with pb1.IsTokenOkIU or
 * IsTokenOkIUbt, builds one SQL text and hands it to a pb1 select or update helper, whose string
 * result is returned as is. Any exception inside a try is written with pb1.dologuBłądIU, and the
 * method returns "Błąd". The user and shop methods choose between two SQL shapes by comparing
 * pb1.NIP with a fixed value; in one shape four other databases are read or updated by name
 * instead of the local cashier and login tables.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;

namespace welrotix
{
    public partial class ws_esklep : System.Web.Services.WebService
    {
        /// <summary>
        /// Returns product group names for a mode in Tryb; the "ZAM" mode adds order types after
        /// the groups. A null Tryb makes Tryb.Equals throw, which the catch logs, returning "Błąd".
        /// </summary>
        [WebMethod]
        public string ListaGrProdZam(string user, string g, string idurzadzenia, string Tryb)
        {
            try
            {
                // The method name is passed to the token check as an extra argument, unlike the
                // list methods below that use the three-argument overload.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia,"ListaGrProdZam")) { return "Błąd"; }
                string tmps = "";
                if (Tryb.Equals("ZAM"))
                {
                    // The join to produkty with p.prod_on<>0 keeps only groups that have at least
                    // one enabled product, and DISTINCT folds the one-row-per-product join back to
                    // one row per name. Group id 0 is shown as '[Pozostałe]' whatever its
                    // Grupa_w_Zam holds; for example products in groups 0 and 5 give '[Pozostałe]'
                    // plus group 5's Grupa_w_Zam.
                    string tmps1 = "Select DISTINCT (case when g.id_grprod=0 then '[Pozostałe]' else g.Grupa_w_Zam end) as nazwa,"
                    + "'select prod_id from produkty where ACT_mobile_sklep <> 0' as warunekzapytanie,0 as ico "
                    + "from s_grupy_produkcyjne as g inner join produkty as p on g.id_grprod=p.id_grprod WHERE p.prod_on<>0";
                    // UNION ALL keeps both halves even if a group name equals an order-type name,
                    // but the 'RODZ:' prefix on the second half keeps them apart in the list.
                    tmps1 = tmps1 + " union all ";
                    // Active order types come from S_zamowienia_rodzaje with their own
                    // warunekzapytanie text, while each group row carries the same constant query
                    // text.
                    tmps1 = tmps1 + "Select DISTINCT 'RODZ:'+nazwa,warunekzapytanie,0 as ico from S_zamowienia_rodzaje WHERE ACTIVE!=0 and act_ezam!=0";
                    // The ORDER BY sits after the union, so it sorts the combined rows by nazwa
                    // rather than only the order types.
                    tmps1 = tmps1 + " order by nazwa";
                    
                    // The column names must match the aliases in the SELECT, since they name the
                    // values read from each row; the "#" and "!@$!" strings are passed on to the
                    // helper unchanged.
                    string[] Columnas = { "nazwa", "warunekzapytanie", "ico" };
                    tmps = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, tmps1, Columnas, "#", "!@$!");
                }
                else if (Tryb.Equals("ZWR"))
                {
                    // The "ZWR" query is the group half of "ZAM" without the order-type union.
                    string tmps1 = "Select DISTINCT (case when g.id_grprod=0 then '[Pozostałe]' else g.Grupa_w_Zam end) as nazwa,"
                    + "'select prod_id from produkty where ACT_mobile_sklep <> 0' as warunekzapytanie,0 as ico "
                    + "from s_grupy_produkcyjne as g inner join produkty as p on g.id_grprod=p.id_grprod WHERE p.prod_on<>0 order by nazwa";
                    
                    string[] Columnas = { "nazwa", "warunekzapytanie", "ico" };
                    tmps = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, tmps1, Columnas, "#", "!@$!");
                }
                else if (Tryb.Equals("INW"))
                {
                    // The "INW" query yields the same rows as "ZWR"; its ORDER BY is appended on a
                    // separate line.
                    string tmps1 = "Select DISTINCT (case when g.id_grprod=0 then '[Pozostałe]' else g.Grupa_w_Zam end) as nazwa,"
                    + "'select prod_id from produkty where ACT_mobile_sklep <> 0' as warunekzapytanie,0 as ico "
                    + "from s_grupy_produkcyjne as g inner join produkty as p on g.id_grprod=p.id_grprod WHERE p.prod_on<>0";
                    tmps1 = tmps1 + " order by nazwa";
                    
                    string[] Columnas = { "nazwa", "warunekzapytanie", "ico" };
                    tmps = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, tmps1, Columnas, "#", "!@$!");
                }
                else
                {
                    // Any other Tryb value, including an empty string, falls through to the same
                    // group-only query as "ZWR".
                    string tmps1 = "Select DISTINCT (case when g.id_grprod=0 then '[Pozostałe]' else g.Grupa_w_Zam end) as nazwa,"
                    + "'select prod_id from produkty where ACT_mobile_sklep <> 0' as warunekzapytanie,0 as ico "
                    + "from s_grupy_produkcyjne as g inner join produkty as p on g.id_grprod=p.id_grprod WHERE p.prod_on<>0 order by nazwa";

                    string[] Columnas = { "nazwa", "warunekzapytanie", "ico" };
                    tmps = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, tmps1, Columnas, "#", "!@$!");
                }
                return tmps;

            }
            catch (Exception e2)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:ListaGrProdZam:" + e2.ToString());
                return "Błąd";
            }

        }

        /// <summary>
        /// Lists short names of active customers, taken from contractors whose KartotekaKH is 'ko',
        /// sorted by short name.
        /// </summary>
        [WebMethod]
        public string Wypisz_Odbiorcy_skrot(string user, string g, string idurzadzenia)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Błąd"; }
                // konh_activ<>0 drops inactive contractors; rows with a NULL konh_activ are also
                // dropped, since the comparison is not true for NULL.
                string tmps2 = "Select [KONH_NAZ_skrot] from KONTRAHENCI WHERE KartotekaKH='ko' and konh_activ<>0 order by KONH_NAZ_skrot";
                string[] Colum3s = { "KONH_NAZ_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, tmps2, Colum3s);
            }
            catch (Exception e2)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Odbiorcy_KONH_NAZ_skrot:" + e2.ToString());
                return "Błąd";
            }

        }

        /// <summary>
        /// Same filter as Wypisz_Odbiorcy_skrot but returns the full KONH_NAZWA column.
        /// </summary>
        [WebMethod]
        public string Wypisz_Odbiorcy(string user, string g, string idurzadzenia)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Błąd"; }
                string tmps2 = "Select [KONH_NAZWA] from KONTRAHENCI WHERE KartotekaKH='ko' and konh_activ<>0 order by KONH_NAZWA";
                string[] Colum3s = { "KONH_NAZWA" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, tmps2, Colum3s);
            }
            catch (Exception e2)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Odbiorcy:" + e2.ToString());
                return "Błąd";
            }

        }

        /// <summary>
        /// Lists full names of active suppliers, where a supplier is any active contractor with a
        /// KONTRAHENCI_parametry row whose ActMagazyn is non-zero, regardless of KartotekaKH.
        /// </summary>
        [WebMethod]
        public string Wypisz_Dostawcy(string user, string g, string idurzadzenia)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Błąd"; }
                string tmps2 = "";
                // The scalar subquery returns 1 when such a parameters row exists and NULL
                // otherwise, so "=1" acts as an existence test; contractors with several matching
                // rows still appear once because of TOP 1.
                tmps2 = "Select [KONH_NAZWA] from KONTRAHENCI WHERE konh_activ<>0 and (select top 1 1 from [KONTRAHENCI_parametry] where [KONTRAHENCI_parametry].konh_id=[KONTRAHENCI].konh_id and [KONTRAHENCI_parametry].ActMagazyn<>0)=1 order by KONH_NAZWA";
                string[] Colum3s = { "KONH_NAZWA" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, tmps2, Colum3s);
            }
            catch (Exception e2)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Dostawcy:" + e2.ToString());
                return "Błąd";
            }

        }

        /// <summary>
        /// Short-name version of Wypisz_Dostawcy, using the same ActMagazyn existence test.
        /// </summary>
        [WebMethod]
        public string Wypisz_Dostawcy_skrot(string user, string g, string idurzadzenia)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Błąd"; }
                string tmps2 = "";
                    tmps2 = "Select [KONH_NAZ_skrot] from KONTRAHENCI WHERE konh_activ<>0 and (select top 1 1 from [KONTRAHENCI_parametry] where [KONTRAHENCI_parametry].konh_id=[KONTRAHENCI].konh_id and [KONTRAHENCI_parametry].ActMagazyn<>0)=1 order by KONH_NAZ_skrot";
                string[] Colum3s = { "KONH_NAZ_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, tmps2, Colum3s);
            }
            catch (Exception e2)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Dostawcy_KONH_NAZ_skrot:" + e2.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Lists short names of active contractors whose KartotekaKH is 'ks'.
        /// </summary>
        [WebMethod]
        public string Wypisz_Sklepy_skrot(string user, string g, string idurzadzenia)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Błąd"; }
                string tmps2 = "Select [KONH_naz_skrot] from KONTRAHENCI WHERE KartotekaKH='ks' and konh_activ<>0  order by KONH_naz_skrot";
                string[] Colum3s = { "KONH_naz_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, tmps2, Colum3s);
            }
            catch (Exception e2)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Sklepy_KONH_naz_skrot:" + e2.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Full-name version of Wypisz_Sklepy_skrot with the same 'ks' filter.
        /// </summary>
        [WebMethod]
        public string Wypisz_Sklepy(string user, string g, string idurzadzenia)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Błąd"; }
                string tmps2 = "Select [KONH_NAZWA] from KONTRAHENCI WHERE KartotekaKH='ks' and konh_activ<>0  order by KONH_NAZWA";
                string[] Colum3s = { "KONH_NAZWA" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, tmps2, Colum3s);
            }
            catch (Exception e2)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Sklepy:" + e2.ToString());
                return "Błąd";
            }
        }



        /// <summary>
        /// Lists short names of active contractors that are either in the 'KS' card index or
        /// flagged as stationary shops, optionally leaving out one short name given in
        /// bezsklepu_skrot.
        /// </summary>
        [WebMethod]
        public string Zwroc_List_SklepowWlasnych(string user, string g, string idurzadzenia, string bezsklepu_skrot)
        {

            // The token check runs before the try, so an exception from it is not logged here and
            // reaches the caller instead of producing "Błąd".
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_List_SklepowWlasnych")) { return "Błąd"; }
            try
            {
                // The inner join means a contractor without a kontrahenci_parametry row is not
                // listed even if it is in 'KS', and one with several parameter rows is listed once
                // per row because there is no DISTINCT.
                string tmps = "Select k.Konh_naz_skrot from KOntrahenci as k inner join kontrahenci_parametry as kp on k.konh_id=kp.konh_id ";
                tmps = tmps + " where k.konh_activ<>0 and (k.kartotekakh='KS' or kp.jestsklepStacionarny<>0) ";
                // An empty bezsklepu_skrot adds no exclusion; a null value throws on Equals and
                // ends in the catch. For example "SK1" adds and k.Konh_naz_skrot!='SK1' after
                // passing through zmr.ReplaceAmrykany.
                if (!bezsklepu_skrot.Equals(""))
                    tmps = tmps + " and k.Konh_naz_skrot!='" + zmr.ReplaceAmrykany(bezsklepu_skrot) + "'";
                tmps = tmps + " ORDER BY k.Konh_naz_skrot";
                string[] Colum3s = { "Konh_naz_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, tmps, Colum3s);

            }
            catch (Exception e2)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_List_SklepowWlasnych:" + e2.ToString());
                return "Błąd";
            }


        }


        /// <summary>
        /// Lists short names of active 'KO' contractors whose parameters row has
        /// jestsklepStacionarny equal to 0, so contractors flagged as stationary shops are left out
        /// here and listed by Zwroc_List_SklepowWlasnych instead.
        /// </summary>
        [WebMethod]
        public string Zwroc_List_Kontrahentow(string user, string g, string idurzadzenia)
        {

            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_List_Kontrahentow")) { return "Błąd"; }
            try
            {
                // Because jestsklepStacionarny=0 is tested on the joined row, a contractor with no
                // parameters row is excluded, and a NULL flag also fails the test.
                string tmps = "Select k.Konh_naz_skrot from KOntrahenci as k inner join kontrahenci_parametry as kp on k.konh_id=kp.konh_id where k.konh_activ<>0 and (k.kartotekakh='KO' ) and kp.jestsklepStacionarny=0 ORDER BY k.Konh_naz_skrot";

                string[] Colum3s = { "Konh_naz_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, tmps, Colum3s);

            }
            catch (Exception e2)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_List_Kontrahentow:" + e2.ToString());
                return "Błąd";
            }


        }


        /// <summary>
        /// Returns the names of users who may sign in at the shop named in Lokalizacja, built from
        /// the UZYTKOWNICY table plus cashier and login entries tied to that shop. The result is
        /// whatever pb1.SQL_Select_ciag_PZ returns, with "Administrator" substituted when it is
        /// empty.
        /// </summary>
        [WebMethod]
        public string SYS_ListaUserow(string user, string g, string idurzadzenia, string stanowisko, string Lokalizacja)
        {
            // The two failures return different texts, "brak autoryzacji" for a failed token and
            // "brak autoryzacji." with a full stop for a NIP mismatch, so a client can tell which
            // check refused it.
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, "SYS_ListaUserow")) { return "brak autoryzacji"; }
            // pb1.NIPg must equal the value from zms.SYS_NIP for the same user, token and device;
            // this runs before any SQL is built.
            if (!pb1.NIPg.Equals(zms.SYS_NIP(user, g, idurzadzenia))) { return "brak autoryzacji."; }
            string sql_s = "";
            // With this NIP the cashier names are read from four other databases by three-part
            // names, and the local Kontrahenci_loginy table is not consulted.
            if (pb1.NIP.Equals("6412035347"))                 // dla polaczenia z bazami: fendavan_sklepy-mdb, fendavan_maria-mdb, fendavan_kornelia-mdb, fendavan_max-mdb
                sql_s = String.Format(@"
                Select nazwisko_uzytkownika  FROM [UZYTKOWNICY] where nazwisko_uzytkownika<>'' and nazwisko_uzytkownika<>'Konwersja' and ACTIVE=-1 
                    and LOCKED=0 and (ActESklep<>0 or nazwisko_uzytkownika='Administrator')  
                    and (CHARINDEX(','+isnull((select top 1 kontrahenci.konh_kod from kontrahenci where kontrahenci.konh_naz_skrot='{0}'),'-!!')+',',','+WidocznyNaSklepach+',')>0 or WidocznyNaSklepach='')
                union all 
                select DISTINCT NazwiskoIImie as nazwisko_uzytkownika FROM [fendavan_sklepy-mdb].dbo.[Kontrahenci_kasyekspedientki] where 
                konh_id in (Select kf.KONH_ID from [fendavan_sklepy-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_sklepy-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{0}')
                union all 
                select DISTINCT NazwiskoIImie as nazwisko_uzytkownika FROM [fendavan_maria-mdb].dbo.[Kontrahenci_kasyekspedientki] where 
                konh_id in (Select kf.KONH_ID from [fendavan_maria-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_maria-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{0}')
                union all 
                select DISTINCT NazwiskoIImie as nazwisko_uzytkownika FROM [fendavan_kornelia-mdb].dbo.[Kontrahenci_kasyekspedientki] where 
                konh_id in (Select kf.KONH_ID from [fendavan_kornelia-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_kornelia-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{0}')
                union all 
                select DISTINCT NazwiskoIImie as nazwisko_uzytkownika FROM [fendavan_max-mdb].dbo.[Kontrahenci_kasyekspedientki] where 
                konh_id in (Select kf.KONH_ID from [fendavan_max-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_max-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{0}')
                order by nazwisko_uzytkownika
                ", zmr.ReplaceAmrykany(Lokalizacja));
            else
                sql_s = String.Format(@"
                Select nazwisko_uzytkownika  FROM [UZYTKOWNICY] where nazwisko_uzytkownika<>'' and nazwisko_uzytkownika<>'Konwersja' and ACTIVE=-1 
                    and LOCKED=0 and (ActESklep<>0 or nazwisko_uzytkownika='Administrator')  
                    and (CHARINDEX(','+isnull((select top 1 kontrahenci.konh_kod from kontrahenci where kontrahenci.konh_naz_skrot='{0}'),'-!!')+',',','+WidocznyNaSklepach+',')>0 or WidocznyNaSklepach='')
                
                union all 
                select DISTINCT konh_login as nazwisko_uzytkownika FROM [Kontrahenci_loginy] where active<>0
                and konh_id in (Select sk.KONH_ID from KONTRAHENCI as sk where sk.konh_activ<>0 and sk.KONH_NAZ_SKROT = '{0}')

                union all 
                select DISTINCT NazwiskoIImie as nazwisko_uzytkownika FROM [Kontrahenci_kasyekspedientki] where 
                konh_id in (Select kf.KONH_ID from KONTRAHENCI as kf inner join KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot where kf.konh_activ<>0 and sk.KONH_NAZ_SKROT = '{0}')
                order by nazwisko_uzytkownika
                ", zmr.ReplaceAmrykany(Lokalizacja));
            // Only the query call and its result handling are inside the try, so errors while
            // building sql_s are not caught here.
            try
            {
                string[] Colum3s = { "nazwisko_uzytkownika" };
                string tmps = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sql_s, Colum3s);
                // An empty result still returns "Administrator", so the client always gets at
                // least one name to offer; after this line tmps cannot be empty.
                if (tmps.Equals("")) tmps = "Administrator";
                if (tmps.Equals("")) tmps = "!pusta!";
                return tmps;
            }
            catch (Exception e2)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_ListaUserow" + e2.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Clears ActESklep_z on cashier and login rows where the name equals user, ActESklep_z
        /// equals the token g and the row belongs to the shop sklep_skrot, then returns what
        /// zms.SYS_Wyloguj_prv gives for "ActESklep", or "!pusta!" when that is empty.
        /// </summary>
        [WebMethod]
        public string SYS_Wyloguj(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                string sql_s = "";
                // The token value is what these rows store in ActESklep_z, so only rows marked
                // with this same value are cleared and other sessions of the same name stay in
                // place.
                string saktusu = g;

                if (pb1.NIP.Equals("6412035347"))                 // dla polaczenia z bazami: fendavan_sklepy-mdb, fendavan_maria-mdb, fendavan_kornelia-mdb, fendavan_max-mdb
                {

                    // The four updates run one after another, each with its own WykonajUPD call;
                    // if one throws, the later ones and SYS_Wyloguj_prv are skipped and "Błąd" is
                    // returned.
                    sql_s = String.Format("update t set ActESklep_z=''  from [fendavan_sklepy-mdb].dbo.[Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}' and ActESklep_z='{1}' "
                                    +" and konh_id in (Select kf.KONH_ID from [fendavan_sklepy-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_sklepy-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')", zmr.ReplaceAmrykany(user),zmr.ReplaceAmrykany(saktusu), zmr.ReplaceAmrykany(sklep_skrot));
                    pb1.WykonajUPD(user, g, idurzadzenia, sql_s);

                    sql_s = String.Format("update t set ActESklep_z=''  from [fendavan_maria-mdb].dbo.[Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}' and ActESklep_z='{1}' "
                                    + " and konh_id in (Select kf.KONH_ID from [fendavan_maria-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_maria-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')"
                                    , zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(saktusu), zmr.ReplaceAmrykany(sklep_skrot));
                    pb1.WykonajUPD(user, g, idurzadzenia, sql_s);

                    sql_s = String.Format("update t set ActESklep_z=''  from [fendavan_kornelia-mdb].dbo.[Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}' and ActESklep_z='{1}' "
                                + " and konh_id in (Select kf.KONH_ID from [fendavan_kornelia-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_kornelia-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')"
                                    , zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(saktusu), zmr.ReplaceAmrykany(sklep_skrot));
                    pb1.WykonajUPD(user, g, idurzadzenia, sql_s);

                    sql_s = String.Format("update t set ActESklep_z=''  from [fendavan_max-mdb].dbo.[Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}' and ActESklep_z='{1}' "
                                + " and konh_id in (Select kf.KONH_ID from [fendavan_max-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_max-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')"
                                    , zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(saktusu), zmr.ReplaceAmrykany(sklep_skrot));
                    pb1.WykonajUPD(user, g, idurzadzenia, sql_s);
                }else{
                    // Locally the cashier update still joins skg on konh_kod, which here is the
                    // same KONTRAHENCI table, so the payer shop must share its code with the
                    // contractor named sklep_skrot.
                    sql_s = String.Format("update t set ActESklep_z=''  from [Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}' and ActESklep_z='{1}' "
                                + " and konh_id in (Select kf.KONH_ID from KONTRAHENCI as kf inner join KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')"
                                    , zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(saktusu), zmr.ReplaceAmrykany(sklep_skrot));
                    pb1.WykonajUPD(user, g, idurzadzenia, sql_s);



                    // Login rows are tied straight to the shop's konh_id, unlike cashiers, which
                    // are reached through their contractor's payer.
                    string tmps1 = String.Format("update t set ActESklep_z=''  from [Kontrahenci_loginy] as t where konh_login='{0}' and ActESklep_z='{1}' "
                        + " and konh_id in (Select sk.KONH_ID from KONTRAHENCI as sk where sk.konh_activ <> 0 and sk.KONH_NAZ_SKROT = '{2}')"
                                   , zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(saktusu), zmr.ReplaceAmrykany(sklep_skrot));
                    pb1.WykonajUPD(user, g, idurzadzenia, tmps1);
                }
                // This call runs only after every update above has completed without an exception.
                string tmps = zms.SYS_Wyloguj_prv(user, g, idurzadzenia, "ActESklep");
                if (tmps.Equals("")) tmps = "!pusta!";
                return tmps;
            }
            catch (Exception e2)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eSYS_Wyloguj" + e2.ToString());
                return "Błąd";
            }
        }

    }

}
