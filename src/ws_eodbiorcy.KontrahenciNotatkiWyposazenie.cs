/*
 * Serves supplier and store lists, user login checks, notes exchanged between a store and
 * headquarters, per-store equipment records and today's checklist answers. Each method builds SQL
 * text from caller values, which are passed through zmr.ReplaceAmrykany or parsed to long, runs it
 * through pb1 helpers and returns a string. That string is a serialised result set, a tag such as
 * "Notatki_Dodaj-OK:", or an error. Most methods check the token first. Methods that take several
 * optional fields receive them in Dane as one string split on ":!$!:" into alternating key and
 * value tokens. Equipment is stored in two tables joined by id: srodki_trwale holds name and
 * description, and SRODKI_TRWALE_MIEJSCA holds the store placement and event details.
 */
using System;
using System.ComponentModel.Design.Serialization;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace welrotix
{
    public partial class ws_eodbiorcy : System.Web.Services.WebService
    {

        // -----------------------------------------------------------------------------------------
        // -- dostawcy jako id
        // -----------------------------------------------------------------------------------------
        [WebMethod]
        public string Wypisz_Dostawcy(string user, string g, string idurzadzenia)
        {
            // Lists the full names of active contractors that have at least one parameter row with
            // ActMagazyn<>0. When no such row exists, the "(select top 1 1 ...)" subquery is NULL,
            // and NULL=1 is not true, so the contractor is left out.
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return "Błąd"; }
                string zapit = "";
                zapit = "Select [KONH_NAZWA] from KONTRAHENCI WHERE konh_activ<>0 and (select top 1 1 from [KONTRAHENCI_parametry] where [KONTRAHENCI_parametry].konh_id=[KONTRAHENCI].konh_id and [KONTRAHENCI_parametry].ActMagazyn<>0)=1 order by KONH_NAZWA";
                string[] nazwa_selecta = { "KONH_NAZWA" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapit, nazwa_selecta);

            }
            catch (Exception eee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, @"Błąd:Wypisz_Dostawcy:" + eee.ToString());
                return "Błąd";
            }
        }

        // -----------------------------------------------------------------------------------------
        // -- dostawcy jako kod_skrot
        // -----------------------------------------------------------------------------------------
        [WebMethod]
        public string Wypisz_Dostawcy_skrot(string user, string g, string idurzadzenia)
        {
            // Uses the same supplier filter as Wypisz_Dostawcy but returns and sorts by short
            // name.
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return "Błąd"; }
                string zapit = "";
                zapit = "Select [KONH_NAZ_skrot] from KONTRAHENCI WHERE konh_activ<>0 and (select top 1 1 from [KONTRAHENCI_parametry] where [KONTRAHENCI_parametry].konh_id=[KONTRAHENCI].konh_id and [KONTRAHENCI_parametry].ActMagazyn<>0)=1 order by KONH_NAZ_skrot";
                string[] nazwa_selecta = { "KONH_NAZ_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapit, nazwa_selecta);

            }
            catch (Exception eee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, @"Błąd:Wypisz_Dostawcy_KONH_NAZ_skrot:" + eee.ToString());
                return "Błąd";
            }
        }


        // -----------------------------------------------------------------------------------------
        //  -- sklepy jako kod_skrot
        // -----------------------------------------------------------------------------------------
        [WebMethod]
        public string Wypisz_Sklepy_skrot(string user, string g, string idurzadzenia)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return "Błąd"; }
                // A store here is an active contractor whose KartotekaKH is 'ks'. The result is
                // short names in alphabetical order.
                string zapit = @"Select [KONH_naz_skrot] from KONTRAHENCI WHERE KartotekaKH='ks' and konh_activ<>0  order by KONH_naz_skrot";
                string[] nazwa_selecta = { "KONH_naz_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapit, nazwa_selecta);
            }
            catch (Exception eee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, @"Błąd:Wypisz_Sklepy_KONH_naz_skrot:" + eee.ToString());
                return "Błąd";
            }
        }

        // -----------------------------------------------------------------------------------------
        //  -- sklepy jako nazwa
        // -----------------------------------------------------------------------------------------
        [WebMethod]
        public string Wypisz_Sklepy(string user, string g, string idurzadzenia)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return "Błąd"; }
                // Covers the same set of stores as Wypisz_Sklepy_skrot, but returns full names.
                string zapit = @"Select [KONH_NAZWA] from KONTRAHENCI WHERE KartotekaKH='ks' and konh_activ<>0  order by KONH_NAZWA";
                string[] nazwa_selecta = { "KONH_NAZWA" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapit, nazwa_selecta);
            }
            catch (Exception eee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, @"Błąd:Wypisz_Sklepy:" + eee.ToString());
                return "Błąd";
            }
        }

        [WebMethod]
        public string Zwroc_List_SklepowWlasnych(string user, string g, string idurzadzenia, string bezsklepu_skrot)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_List_SklepowWlasnych") == false) { return "Błąd"; }
            try
            {
                // The inner join drops contractors that have no kontrahenci_parametry row. A
                // contractor counts as a store when its card is 'KS' or its stationary-store flag
                // is set.
                var zapit = @"Select k.Konh_naz_skrot from KOntrahenci as k inner join kontrahenci_parametry as kp on k.konh_id=kp.konh_id ";
                zapit = zapit + " where k.konh_activ<>0 and (k.kartotekakh='KS' or kp.jestsklepStacionarny<>0) ";
                // With an empty bezsklepu_skrot every store is listed; otherwise that one short
                // name is left out. A null value throws, and the catch turns it into "Błąd".
                if (!bezsklepu_skrot.Equals(""))
                { zapit = zapit + " and k.Konh_naz_skrot!='" + zmr.ReplaceAmrykany(bezsklepu_skrot) + "'"; }
                zapit = zapit + " ORDER BY k.Konh_naz_skrot";
                var nazwa_selecta = new[] { "Konh_naz_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapit, nazwa_selecta);
            }
            catch (Exception eee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, @"Błąd:Zwroc_List_SklepowWlasnych:" + eee.ToString());
                return "Błąd";
            }
        }

        [WebMethod]
        public string Zwroc_List_Kontrahentow(string user, string g, string idurzadzenia)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_List_Kontrahentow") == false) { return "Błąd"; }
            try
            {
                // Lists active 'KO' contractors whose stationary-store flag is 0, which keeps them
                // apart from the store list above.
                var zapit = @"Select k.Konh_naz_skrot from KOntrahenci as k inner join kontrahenci_parametry as kp on k.konh_id=kp.konh_id where k.konh_activ<>0 and (k.kartotekakh='KO' ) and kp.jestsklepStacionarny=0 ORDER BY k.Konh_naz_skrot";
                var nazwa_selecta = new[] { "Konh_naz_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapit, nazwa_selecta);
            }
            catch (Exception eee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, @"Błąd:Zwroc_List_Kontrahentow:" + eee.ToString());
                return "Błąd";
            }
        }


        [WebMethod]
        public string SYS_ListaUserow(string user, string g, string idurzadzenia, string stanowisko, string Lokalizacja)
        {
            // Two gates apply in turn: the IsTokenOkIUbt token check, then pb1.NIPg must equal the
            // value from zms.SYS_NIP. The trailing dot in the second reply shows which gate
            // refused the call.
            if (pb1.IsTokenOkIUbt(user, g, idurzadzenia, "SYS_ListaUserow") == false) { return "brak autoryzacji"; }
            if (pb1.NIPg.Equals(zms.SYS_NIP(user, g, idurzadzenia)) == false) { return @"brak autoryzacji."; }
            string zapit = "";
            // Lists active (ACTIVE=-1), unlocked users with the ActeOdbiorcy flag, plus the
            // Administrator account whatever its flag.
            zapit = string.Format(@"
                Select nazwisko_uzytkownika  FROM [UZYTKOWNICY] where nazwisko_uzytkownika<>'' and nazwisko_uzytkownika<>'Konwersja' and ACTIVE=-1 
                    and LOCKED=0 and (ActeOdbiorcy<>0 or nazwisko_uzytkownika='Administrator')  
                order by nazwisko_uzytkownika
                ", zmr.ReplaceAmrykany(Lokalizacja));
            try
            {
                var nazwa_selecta = new[] { "nazwisko_uzytkownika" };
                var ret34 = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, zapit, nazwa_selecta);
                // An empty user list is answered with "Administrator", so a login screen always
                // has at least that name to offer.
                if (ret34.Equals("")){ret34 = "Administrator";}
                if (ret34.Equals("")) { ret34 = "!pusta!"; }
                return ret34;
            }
            catch (Exception eee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, @"Błąd:SYS_ListaUserow" + eee.ToString());
                return "Błąd";
            }
        }

        [WebMethod]
        public string SYS_Wyloguj(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                // Passes the ActeOdbiorcy flag column name to the shared logout routine.
                var ret19 = zms.SYS_Wyloguj_prv(user, g, idurzadzenia, @"ActeOdbiorcy");

                if (ret19.Equals("")){ret19 = "!pusta!";}
                return ret19;
            }
            catch (Exception eee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, @"Błąd:eSYS_Wyloguj" + eee.ToString());
                return "Błąd";
            }
        }

        [WebMethod]
        public string SYS_CzyLogowanieOk(string user, string g, string idurzadzenia, string sklep_skrot, string stanowisko, string Password)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return "Błąd"; }

            try
            {
                // Checks only that a user with this name exists. The first value ("ok" or whatever
                // the helper yields for no row) is handed to SYS_CzyLogowanieOk_prv2 together with
                // the password and the ActeOdbiorcy column.
                string zapit = string.Format(@"Select top 1 'ok' as ok FROM [UZYTKOWNICY] where nazwisko_uzytkownika='{0}'",
                    zmr.ReplaceAmrykany(user),
                    zmr.ReplaceAmrykany(Password)
                    );
                try
                {
                    var nazwa_selecta = new[] { "ok" };
                    var user_id = pb1.SQL_Select(user, g, idurzadzenia, zapit, nazwa_selecta);
                    var ret19 = zms.SYS_CzyLogowanieOk_prv2(user, g, idurzadzenia, stanowisko, Password, @"ActeOdbiorcy", user_id[0]);
                    if (ret19.Equals("")){ret19 = "!pusta!";}
                    return ret19;
                }
                catch (Exception eee)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, @"Błąd:eSYS_CzyLogowanieOk" + eee.ToString());
                    return "Błąd";
                }
            }
            catch (Exception eee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, @"Błąd:eSYS_CzyLogowanieOk" + eee.ToString());
                return "Błąd";
            }
        }

        [WebMethod]
        public string SYS_Zaloguj(string user, string g, string idurzadzenia, string Stanowisko, string Login, string Password)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return "Błąd"; }

            // Login and password must both match. The first USER_ID is returned, and an exception
            // from indexing the result ends in "Błąd".
            string zapit = @"Select top 1 USER_ID FROM [UZYTKOWNICY] where nazwisko_uzytkownika='" + zmr.ReplaceAmrykany(Login) + "' and haslo='" + zmr.ReplaceAmrykany(Password) + "' ";

            try
            {
                var nazwa_selecta = new[] { "USER_ID" };
                var ret19 = pb1.SQL_Select(user, g, idurzadzenia, zapit, nazwa_selecta)[0];
                if (ret19.Equals("")){ret19 = "!pusta!";}
                return ret19;
            }
            catch (Exception eee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, @"Błąd:SYS_Zaloguj" + eee.ToString());
                return "Błąd";
            }
        }

        //// notatki --

        [WebMethod]
        public string Notatki_Pobierz_liste(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                // The store short name is written to the log before the token is checked.
                pb1.dologuBłądIU(user, g, idurzadzenia, @"Błąd:Notatki_Pobierz_liste:sklep:" + sklep_skrot);
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return @"Notatki_Pobierz_liste-Błąd:"; }

                //oznacz wszystkie przesłane powiadomienia w strone sklepu od Administratora (id=0) jako odczytane w powiztaniu z zalogowanym sklepem
                string zapit = string.Format(
                                @"Update KONTRAHENCI_SPRAWY set data_odczytu=getdate() 
                                        Where StatusID=0 and wiadomosckrotka=-2 and rodzajid=6 and id_sklepu = (Select KONH_ID from KONTRAHENCI
                                        WHERE KONH_NAZ_SKROT = '{0}')"
                    , zmr.ReplaceAmrykany(sklep_skrot)
                    );
                // Marking as read does not hide anything: the list below filters on StatusID=0,
                // not on data_odczytu. Notes stay listed until Notatki_Ustaw_wykoana sets StatusID
                // 3.
                pb1.WykonajUPD(user, g, idurzadzenia, zapit);

                //odczytaj wszystkie oczekujace powiadomienia na dany kontrahent
                zapit = string.Format(@"Select KS.OPIS,KS.DATA,ks.id_sprawy,sys_opis_operacji+' ' as sys_opis_operacji from KONTRAHENCI_SPRAWY KS
                inner join KONTRAHENCI K on Ks.id_sklepu = K.KONH_ID
                where K.KONH_NAZ_SKROT = '{0}' and wiadomosckrotka=-2 and rodzajid=6 and StatusID=0 order by KS.DATA,ks.id_sprawy"
                                    , zmr.ReplaceAmrykany(sklep_skrot));
                // The four names given to SQL_SelectStr_pusta follow the select list. The helper
                // also receives "#" and "!@$!" as its two separator strings.
                var nazwa_selecta = new[] { "OPIS", "Data", "id_sprawy", "sys_opis_operacji" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zapit, nazwa_selecta, "#", "!@$!");
            }
            catch (Exception eee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, @"Błąd:Notatki_Pobierz_liste:" + eee.ToString());
                // Unlike the list methods above, the notes and equipment methods return the
                // exception text to the client after the method prefix.
                return @"Notatki_Pobierz_liste-Błąd:" + eee.ToString();
            }
        }

        [WebMethod]
        public string Notatki_Ustaw_wykoana(string user, string g, string idurzadzenia, string id_sprawy)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return @"Notatki_UStaw_wykoana-Błąd:"; }

                long idSprawyLiczba;
                // Only a value that parses as long reaches the SQL, because it is formatted as a
                // number. Status 3 with a timestamp closes the note.
                if (!long.TryParse(id_sprawy, out idSprawyLiczba)) { return @"Notatki_UStaw_wykoana-Błąd:"; }

                //oznacz wiadomosc jako wykonana
                string zapit = string.Format(
                               @"Update KONTRAHENCI_SPRAWY set StatusID=3,Data_Set_wykonano=getdate()  Where id_sprawy={0}"
                        , idSprawyLiczba
                        );
                pb1.WykonajUPD(user, g, idurzadzenia, zapit);
                return @"Notatki_UStaw_wykoana-OK:";
            }
            catch (Exception eee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, @"Błąd:Pobierz_Notatki_lista:" + eee.ToString());
                return @"Notatki_UStaw_wykoana-Błąd:" + eee.ToString();
            }
        }

        [WebMethod]
        public string Notatki_Dodaj(string user, string g, string idurzadzenia, string sklep_skrot, string notatka, string Dane)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return @"Notatki_Dodaj-Błąd:"; }

                

                // Dane alternates keys and values: "a:!$!:sys_opis_operacji:!$!:abc" yields "abc".
                // If the key appears more than once, the last value wins. A key as the final token
                // makes i+1 run out of range, and the catch returns an error.
                var tablica = Dane.Split(new[] { ":!$!:" }, StringSplitOptions.None);
                string _sys_opis_operacji = "";
                for (int i = 0; i < tablica.Length; ++i)
                {
                    if (tablica[i].Equals("sys_opis_operacji"))
                    {
                        _sys_opis_operacji = zmr.ReplaceAmrykany(tablica[i + 1]);

                    }                

                }

                // wiadomosckrotka -2 and rodzajid 6 match the filter in Notatki_Pobierz_liste. An
                // unknown store name stores id 0. Login_id_powiadomienia_str holds the ids of
                // users with powiadomieniazEmagSklepu<>0 wrapped in commas (users 3 and 7 give
                // ",3,7,"): STUFF drops the leading comma, and the list is cut at 1000 characters
                // before the outer commas are added.
                string zapit = string.Format(
               @"insert into  
                    KONTRAHENCI_SPRAWY (
                            id_sklepu
                            ,opis
                            ,odkogo
                            ,dokogo
                            ,wiadomosckrotka
                            ,rodzajid
                            ,data
                            ,Login_id_powiadomienia_str
                            ,sys_opis_operacji) 
                    select 
                            isnull((Select KONH_ID from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot= '{0}'),0)
                            ,'{1}'
                            ,'{0}'
                            ,'Centrala'
                            ,-2
                            ,6
                            ,getdate()
                            ,','+substring(STUFF((SELECT ',' + cast(user_id as nvarchar) From uzytkownicy as t2 where  powiadomieniazEmagSklepu<>0 FOR XML PATH('')), 1, 1, ''), 1, 1000)+','
                            , '{2}'"
                        , zmr.ReplaceAmrykany(sklep_skrot)
                        , zmr.ReplaceAmrykany(notatka)
                        , zmr.ReplaceAmrykany(_sys_opis_operacji)
                        );

                // Any result other than "wykonano" is returned after the error prefix, so the
                // client sees the helper's message.
                var S = pb1.WykonajIIN(user, g, idurzadzenia, zapit);
                if (S.Equals("wykonano") == false) return @"Notatki_Dodaj-Błąd:" + S;
                return @"Notatki_Dodaj-OK:";
            }
            catch (Exception eee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, @"Błąd:Notatki_Dodaj:" + eee.ToString());
                return @"Notatki_Dodaj-Błąd:" + eee.ToString();
            }
        }

        // wyposazenie -

        [WebMethod]
        public string Wyposazenie_Pobierz_liste(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, @"Błąd:Wyposazenie_Pobierz_liste:sklep:" + sklep_skrot);
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return @"Wyposazenie_Pobierz_liste-Błąd:"; }
                
                // Lists only active placements at the given store, newest ODDNIA first. Name and
                // description come from srodki_trwale by id. The appended space turns a missing
                // sys_opis_operacji into " " because of the isnull.
                string zapit = string.Format(@"Select 
                        stm.id as IDWyposazenia
                        ,(select top 1 st.nazwa_st from SRODKI_TRWALE as ST where st.id=stm.id) as nazwa 
                        ,(select top 1 st.opis     from SRODKI_TRWALE as ST where st.id=stm.id)+' ' as opis
                        ,isnull(stm.sys_opis_operacji,'')+' ' as sys_opis_operacji from 
                    (select stm_.* from SRODKI_TRWALE_MIEJSCA as stm_ inner join KONTRAHENCI K on stm_.id_sklepu = K.KONH_ID where stm_.active<>0 and K.KONH_NAZ_SKROT='{0}') as stm
                    order by stm.ODDNIA desc
                ", zmr.ReplaceAmrykany(sklep_skrot));
                var nazwa_selecta = new[] { "IDWyposazenia", "Nazwa", "opis", "sys_opis_operacji" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zapit, nazwa_selecta, "#", "!@$!");
            }
            catch (Exception eee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, @"Błąd:Wyposazenie_Pobierz_liste:" + eee.ToString());
                return @"Wyposazenie_Pobierz_liste-Błąd:" + eee.ToString();
            }
        }

        [WebMethod]
        public string Wyposazenie_Pobierz_wg_id(string user, string g, string idurzadzenia, string id)
        {
            try
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, @"Błąd:Wyposazenie_Pobierz_wg_id:id:"+id);
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return @"Wyposazenie_Pobierz_wg_id-Błąd:"; }

                long idLiczba;
                // A non-numeric id is turned away before any SQL is built.
                if (!long.TryParse(id, out idLiczba)) { return @"Wyposazenie_Pobierz_wg_id-Błąd:"; }

                // A record is returned only while its data_zdj_e is null, and also when no
                // srodki_trwale row exists, because the subquery is then NULL. All placement rows
                // for the id come back, newest ODDNIA first, whether active or not.
                string zapit = string.Format(@"Select 
                        stm.id as IDWyposazenia
                        ,(select top 1 st.nazwa_st from SRODKI_TRWALE as ST where st.id=stm.id) as nazwa 
                        ,(select top 1 st.opis     from SRODKI_TRWALE as ST where st.id=stm.id)+' ' as opis

                        ,stm.IMGD3  as Zdjecie
                        ,stm.IMGD_PATH as ZdjecieNazwa

                        ,stm.DataOtrzymania
                        ,stm.OpisOtrzymania
                        ,stm.OsobaPrzyjmujaca

                        ,stm.DataStwierdzeniaZniszczenia
                        ,stm.OpisZniszczenia
                        ,stm.OsobaStwierdzajacaZniszczenie

                        ,stm.TerminZdaniaPrzeniesinia
                        ,stm.DataZdaniaPrzeniesienia
                        ,stm.OpisZdaniaPrzeniesienia
                        ,stm.OsobaWykonujacaZdaniePrzeniesienie

                        ,stm.TerminPrzegladu
                        ,stm.OsobaWykonujaca
                        ,stm.active as Aktywny
                        ,stm.sys_opis_operacji+' ' as sys_opis_operacji

                    from SRODKI_TRWALE_MIEJSCA as stm
                    where stm.id={0} 
                        and (select top 1 st.data_zdj_e  from SRODKI_TRWALE as ST where st.id=stm.id) is null
                    order by ODDNIA desc
                ", idLiczba
                                );
                var nazwa_selecta = new[] { "IDWyposazenia", "Nazwa", "Opis", "Zdjecie", "ZdjecieNazwa", "DataOtrzymania", "OpisOtrzymania", "OsobaPrzyjmujaca", "DataStwierdzeniaZniszczenia", "OpisZniszczenia", "OsobaStwierdzajacaZniszczenie", "TerminZdaniaPrzeniesinia", "DataZdaniaPrzeniesienia", "OpisZdaniaPrzeniesienia", "OsobaWykonujacaZdaniePrzeniesienie", "TerminPrzegladu", "OsobaWykonujaca", "Aktywny", "sys_opis_operacji" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zapit, nazwa_selecta, "#", "!@$!");
            }
            catch (Exception eee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, @"Błąd:Wyposazenie_Pobierz_wg_id:" + eee.ToString());
                return @"Wyposazenie_Pobierz_wg_id-Błąd:" + eee.ToString();
            }
        }




        /// <summary>
        /// An empty ID creates a new equipment record and its first placement at the store. A
        /// numeric ID updates the name and description and the placement fields given in Dane.
        /// </summary>
        [WebMethod]
        public string Wyposazenie_Dodaj(string user, string g, string idurzadzenia, string sklep_skrot
            , string ID, string Nazwa, string Opis
            ,string Dane)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return @"Wyposazenie_Dodaj-Błąd:"; }

                pb1.dologuBłądIU(user, g, idurzadzenia, @":Wyposazenie_Dodaj:id:" + ID);
                pb1.dologuBłądIU(user, g, idurzadzenia, @":Wyposazenie_Dodaj:Nazwa:" + Nazwa);
                pb1.dologuBłądIU(user, g, idurzadzenia, @":Wyposazenie_Dodaj:Opis:" + Opis);
                pb1.dologuBłądIU(user, g, idurzadzenia, @":Wyposazenie_Dodaj:Dane:" + Dane);

                // Each recognised key in Dane adds the same column to three lists: insert columns,
                // insert values and update assignments, each item starting with a comma.
                // "OpisOtrzymania:!$!:ok" adds ",OpisOtrzymania ", ",'ok'" and
                // ",OpisOtrzymania='ok'". Zdjecie maps to IMGD3 and ZdjecieNazwa to IMGD_PATH, and
                // unknown keys are skipped.
                var tablica = Dane.Split(new[] { ":!$!:" }, StringSplitOptions.None);
                string ins_tab = "";
                string ins_war = "";
                string update_war = "";
                for (int i = 0; i < tablica.Length; i++)
                {
                    if (tablica[i].Equals("sys_opis_operacji"))
                    {
                        var wart = zmr.ReplaceAmrykany(tablica[i + 1]);
                        ins_tab = ins_tab + ",sys_opis_operacji ";
                        ins_war = ins_war + string.Format(",'{0}'", wart);

                        update_war = update_war + string.Format(",sys_opis_operacji='{0}'", wart);

                    }
                    if (tablica[i].Equals("DataOtrzymania"))
                    {
                        var wart = zmr.ReplaceAmrykany(tablica[i + 1]);
                        ins_tab = ins_tab + ",DataOtrzymania ";
                        ins_war = ins_war + string.Format(",'{0}'", wart);

                        update_war = update_war + string.Format(",DataOtrzymania='{0}'", wart);

                    }
                    if (tablica[i].Equals("OpisOtrzymania"))
                    {
                        var wart = zmr.ReplaceAmrykany(tablica[i + 1]);
                        ins_tab = ins_tab + ",OpisOtrzymania ";
                        ins_war = ins_war + string.Format(",'{0}'", wart);

                        update_war = update_war + string.Format(",OpisOtrzymania='{0}'", wart);
                    }
                    if (tablica[i].Equals("OsobaPrzyjmujaca"))
                    {
                        var wart = zmr.ReplaceAmrykany(tablica[i + 1]);
                        ins_tab = ins_tab + ",OsobaPrzyjmujaca ";
                        ins_war = ins_war + string.Format(",'{0}'", wart);

                        update_war = update_war + string.Format(",OsobaPrzyjmujaca='{0}'", wart);

                    }
                    if (tablica[i].Equals("Zdjecie"))
                    {
                        var wart = zmr.ReplaceAmrykany(tablica[i + 1]);
                        ins_tab = ins_tab + ",IMGD3 ";
                        ins_war = ins_war + string.Format(",'{0}'", wart);

                        update_war = update_war + string.Format(",IMGD3='{0}'", wart);
                    }
                    if (tablica[i].Equals("ZdjecieNazwa"))
                    {
                        var wart = zmr.ReplaceAmrykany(tablica[i + 1]);
                        ins_tab = ins_tab + ",IMGD_PATH ";
                        ins_war = ins_war + string.Format(",'{0}'", wart);

                        update_war = update_war + string.Format(",IMGD_PATH='{0}'", wart);
                    }
                    if (tablica[i].Equals("DataStwierdzeniaZniszczenia"))
                    {
                        var wart = zmr.ReplaceAmrykany(tablica[i + 1]);
                        ins_tab = ins_tab + ",DataStwierdzeniaZniszczenia ";
                        ins_war = ins_war + string.Format(",'{0}'", wart);

                        update_war = update_war + string.Format(",DataStwierdzeniaZniszczenia='{0}'", wart);

                    }
                    if (tablica[i].Equals("OpisZniszczenia"))
                    {
                        var wart = zmr.ReplaceAmrykany(tablica[i + 1]);
                        ins_tab = ins_tab + ",OpisZniszczenia ";
                        ins_war = ins_war + string.Format(",'{0}'", wart);

                        update_war = update_war + string.Format(",OpisZniszczenia='{0}'", wart);
                    }
                    if (tablica[i].Equals("OsobaStwierdzajacaZniszczenie"))
                    {
                        var wart = zmr.ReplaceAmrykany(tablica[i + 1]);
                        ins_tab = ins_tab + ",OsobaStwierdzajacaZniszczenie ";
                        ins_war = ins_war + string.Format(",'{0}'", wart);

                        update_war = update_war + string.Format(",OsobaStwierdzajacaZniszczenie='{0}'", wart);

                    }
                    if (tablica[i].Equals("TerminZdaniaPrzeniesinia"))
                    {
                        var wart = zmr.ReplaceAmrykany(tablica[i + 1]);
                        ins_tab = ins_tab + ",TerminZdaniaPrzeniesinia ";
                        ins_war = ins_war + string.Format(",'{0}'", wart);

                        update_war = update_war + string.Format(",TerminZdaniaPrzeniesinia='{0}'", wart);
                    }

                    if (tablica[i].Equals("DataZdaniaPrzeniesienia"))
                    {
                        var wart = zmr.ReplaceAmrykany(tablica[i + 1]);
                        ins_tab = ins_tab + ",DataZdaniaPrzeniesienia ";
                        ins_war = ins_war + string.Format(",'{0}'", wart);

                        update_war = update_war + string.Format(",DataZdaniaPrzeniesienia='{0}'", wart);
                    }
                    if (tablica[i].Equals("OpisZdaniaPrzeniesienia"))
                    {
                        var wart = zmr.ReplaceAmrykany(tablica[i + 1]);
                        ins_tab = ins_tab + ",OpisZdaniaPrzeniesienia ";
                        ins_war = ins_war + string.Format(",'{0}'", wart);

                        update_war = update_war + string.Format(",OpisZdaniaPrzeniesienia='{0}'", wart);
                    }
                    if (tablica[i].Equals("OsobaWykonujacaZdaniePrzeniesienie"))
                    {
                        var wart = zmr.ReplaceAmrykany(tablica[i + 1]);
                        ins_tab = ins_tab + ",OsobaWykonujacaZdaniePrzeniesienie ";
                        ins_war = ins_war + string.Format(",'{0}'", wart);

                        update_war = update_war + string.Format(",OsobaWykonujacaZdaniePrzeniesienie='{0}'", wart);
                    }

                    if (tablica[i].Equals("TerminPrzegladu"))
                    {
                        var wart = zmr.ReplaceAmrykany(tablica[i + 1]);
                        ins_tab = ins_tab + ",TerminPrzegladu ";
                        ins_war = ins_war + string.Format(",'{0}'", wart);

                        update_war = update_war + string.Format(",TerminPrzegladu='{0}'", wart);
                    }
                    if (tablica[i].Equals("OsobaWykonujaca"))
                    {
                        var wart = zmr.ReplaceAmrykany(tablica[i + 1]);
                        ins_tab = ins_tab + ",OsobaWykonujaca ";
                        ins_war = ins_war + string.Format(",'{0}'", wart);

                        update_war = update_war + string.Format(",OsobaWykonujaca='{0}'", wart);
                    }
                        
                }
                // An ID that is empty or only whitespace selects the create path.
                if (ID.ToString().Trim().Equals(""))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, @"Błąd:Wyposazenie_Pobierz_wg_id:1");
                    // New records get RODZDOK 303, and the same value is used below to find the
                    // row again.
                    string zapit = string.Format(@"insert into  
                        srodki_trwale 
                        (Nazwa_st,Opis,RODZDOK,data_n,data_wpr_e) 
                        values('{0}','{1}',303,getdate(),getdate())"
                        , zmr.ReplaceAmrykany(Nazwa)
                        ,  zmr.ReplaceAmrykany(Opis)
                        );
                    pb1.dologuBłądIU(user, g, idurzadzenia, @"Błąd:Wyposazenie_Pobierz_wg_id:2");
                    var wynikDodania = pb1.WykonajIIN(user, g, idurzadzenia, zapit);
                    if (wynikDodania.Equals("wykonano"))
                    {
                        // The new id is recovered as the highest id with the same name,
                        // description and RODZDOK 303. It is then used as text for the placement
                        // insert.
                        string zapit16 = string.Format(@"SELECT top 1 id FROM srodki_trwale where Nazwa_st='{0}' and Opis='{1}' and RODZDOK=303 order by id desc", zmr.ReplaceAmrykany(Nazwa), zmr.ReplaceAmrykany(Opis));
                        var nazwa_selecta16 = new[] { "id" };
                        var ret20_16 = pb1.SQL_Select(user, g, idurzadzenia, zapit16, nazwa_selecta16);
                        try
                        { ID = ret20_16[0]; }
                        catch (Exception eeeeetr)
                        {
                            pb1.dologuBłądIU(user, g, idurzadzenia, @"Błąd odczytu numeru dodanego dokumentu (1028a):" + eeeeetr.ToString());
                            return @"Wyposazenie_Dodaj-Błąd:" + eeeeetr.ToString();
                        }
                    }
                    else
                    { return @"Wyposazenie_Dodaj-Błąd:" + wynikDodania; }

                    pb1.dologuBłądIU(user, g, idurzadzenia, @"Błąd:Wyposazenie_Pobierz_wg_id:2:id:" + ID);
                    // If the client sent no DataOtrzymania, the placement gets the server's
                    // current time instead.
                    if (!ins_tab.Contains(",DataOtrzymania"))
                    {
                        ins_tab = ins_tab + ",DataOtrzymania ";
                        ins_war = ins_war + string.Format(",getdate()");
                    }
                    // {2} and {3} are the optional column and value lists built from Dane. Both
                    // start with a comma, which joins them onto the fixed columns id, id_sklepu,
                    // ODDNIA and active (-1).
                    string zapit2 = string.Format(
                        @"insert into  
                        SRODKI_TRWALE_MIEJSCA
                        (id,id_sklepu,ODDNIA
                        , active
                        {2}
                        ) values ( {0},isnull((Select KONH_ID from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot= '{1}'),0),getdate()
                        ,-1
                        {3}
                        )"
                        , zmr.ReplaceAmrykany(ID)
                        , zmr.ReplaceAmrykany(sklep_skrot)
                        , ins_tab
                        , ins_war
                    );
                    wynikDodania = pb1.WykonajIIN(user, g, idurzadzenia, zapit2);
                    if (!wynikDodania.Equals("wykonano")) { return @"Wyposazenie_Dodaj-Błąd:" + wynikDodania; }
                }
                else
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, @"Błąd:Wyposazenie_Pobierz_wg_id:3:" + ID);
                    long idLiczba;
                    // On the update path the ID must parse as long, and the parsed number is what
                    // goes into both updates.
                    if (!long.TryParse(ID.Trim(), out idLiczba)) { return @"Wyposazenie_Dodaj-Błąd:"; }
                    string zapit2 = string.Format(
                        @"update t set 
                            Nazwa_st='{0}' 
                            , Opis='{1}'
                            from srodki_trwale as t where t.id={2}"

                        , zmr.ReplaceAmrykany(Nazwa)
                        , zmr.ReplaceAmrykany(Opis)
                        , idLiczba
                    );
                    // The name and description are always rewritten, even when the client left
                    // them empty.
                    pb1.WykonajUPD(user, g, idurzadzenia, zapit2);
                    // Substring(1) drops the leading comma, so ",A='x',B='y'" becomes
                    // "A='x',B='y'". The update reaches every placement row carrying this id.
                    if (!update_war.Equals(""))
                    {

                        zapit2 = string.Format(@"update t set {0} from srodki_trwale_miejsca as t where t.id={1}"
                        , update_war.Substring(1)
                        , idLiczba);
                        pb1.WykonajUPD(user, g, idurzadzenia, zapit2);
                    }
                    
                }
                // The success text has a space before "-OK:", so clients must compare against this
                // exact string.
                return @"Wyposazenie_Dodaj -OK:";
            }
            catch (Exception eee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, @"Błąd:Wyposazenie_Dodaj:" + eee.ToString());
                return @"Wyposazenie_Dodaj-Błąd:" + eee.ToString();
            }
        }


        // --- Checklisty elementy
        [WebMethod]
        public string ankieta_skl_lista(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return @"ankieta_skl_lista-Błąd:"; }

                // For each active question this takes one answer from a dok_ans document of the
                // given store dated today. The date is compared through year, month and day from
                // the web server's DateTime.Today, and a question with no answer yet gets NULL.
                string zapit = string.Format(@"Select id_pytania,Pytanie,typ
                ,(select top 1 odpowiedz 
                        from dok_ans inner join dok_ans_zawart on dok_ans.ddout_id=dok_ans_zawart.ddout_id 
                        where  s_ankiety_skl.id_pytania=dok_ans_zawart.id_pytania 
                                and  year(dok_ans.ddout_data_wyst)={1} and month(dok_ans.ddout_data_wyst)={2} and day(dok_ans.ddout_data_wyst)={3} 
                                and dok_ans.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                ) as odpowiedz
                from s_ankiety_skl 
                where active<>0 order by id_pytania"
                    , zmr.ReplaceAmrykany(sklep_skrot)
                    , DateTime.Today.Year
                    , DateTime.Today.Month
                    , DateTime.Today.Day
                    );
                var nazwa_selecta = new[] { "id_pytania", "Pytanie", "typ", "odpowiedz" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zapit, nazwa_selecta, "#", "!@$!");
            }
            catch (Exception eee)
            {
                // The log label here differs from the method name, but the client still receives
                // the ankieta_skl_lista prefix.
                pb1.dologuBłądIU(user, g, idurzadzenia, @"Błąd:CheckLista_Lista:" + eee.ToString());
                return @"ankieta_skl_lista-Błąd:" + eee.ToString();
            }
        }

    }

}
