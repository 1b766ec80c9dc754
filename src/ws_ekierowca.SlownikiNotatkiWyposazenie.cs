/*
 * The web methods here answer a driver client with plain strings. These are fixed menus joined by
 * '#', or rows read from SQL Server through pb1 helpers. Most methods first call pb1.IsTokenOkIU
 * with user, g and idurzadzenia and return an error string when it yields false. They then build
 * SQL text by concatenation or String.Format, hand it to a pb1 select or execute helper, and
 * return that helper's result. Failures are logged through pb1.dologuIU or pb1.dologuBłądIU and
 * return either "Błąd" or the method name followed by "-Błąd:". Notes share KONTRAHENCI_SPRAWY,
 * and equipment shares SRODKI_TRWALE and SRODKI_TRWALE_MIEJSCA, across their list, read and write
 * methods.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace welrotix
{
    /// <summary>
    /// Summary description for ws_ekierowca
    /// </summary>
    public partial class ws_ekierowca : System.Web.Services.WebService
    {

        //00107
        [WebMethod]
        public string Wypisz_kursy(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            // There is no token check and no database access, so every call returns the same two
            // '#'-terminated entries whatever the arguments.
            try
            {
                String zwrotka;

                zwrotka = "1#2#";//Oryginał + kopie
                return zwrotka;
            }
            catch (Exception ex)
            {
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:Wypisz_kursy:"+ex.ToString());
                return "Błąd";
            }
        }
        //00110
        [WebMethod]
        public string Wypisz_rodzaje_dokumentow(string user, string g, string idurzadzenia, string odbiorca)
        {
            try
            {
                // The token check runs before any list is built; a false result returns the bare
                // "Błąd" with nothing logged here.
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow") == false)
                {
                    return "Błąd";
                }
                String zwrotka = "";
                // Only when pb1.NIP equals one of these two fixed values does the client get the
                // five-entry menu; any other value gets three entries. Entries are joined by '#'
                // with no trailing separator, so the default result is
                // "NOTATKI#ZAMÓWIENIA#ZWROTY".
                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                {
                    zwrotka = "NOTATKI";
                    zwrotka = zwrotka + "#ZAMÓWIENIA PIEKARNIA";
                    zwrotka = zwrotka + "#ZAMÓWIENIA CUKIERNIA";
                    zwrotka = zwrotka + "#ZWROTY PIEKARNIA";
                    zwrotka = zwrotka + "#ZADŁUŻENIE";
                }
                else
                {
                    zwrotka = "NOTATKI";
                    zwrotka = zwrotka + "#ZAMÓWIENIA";
                    zwrotka = zwrotka + "#ZWROTY";
                }
                // The user name is upper-cased first, so "{adm}" in any letter case also matches.
                // Such a user gets an extra entry appended, e.g.
                // "NOTATKI#ZAMÓWIENIA#ZWROTY#AKTUALIZACJA WERSJI".
                if (user.ToUpper().Contains("{ADM}"))
                {
                    zwrotka = zwrotka + "#AKTUALIZACJA WERSJI";
                }
                // The final menu string is logged just before it is returned.
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow:"+zwrotka);
                return zwrotka;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_rodzaje_dokumentow:" + ex.ToString());
                return "Błąd";
            }
        }
        //00166
        [WebMethod]
        public string ListaGrAsoZam(string user, string g, string idurzadzenia, string Pole, string Tryb)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrAsoZam") == false)
                {
                    return "Błąd";
                }
                // Pole is spliced into the query as a column name of produkty, not as a quoted
                // value, so only word characters are accepted. A null Pole is tested as "", which
                // fails the pattern and returns "Błąd".
                if (!System.Text.RegularExpressions.Regex.IsMatch(Pole ?? "", @"^\w+$"))
                {
                    return "Błąd";
                }
                string SQLSel = "";
                // The comparison is exact and case-sensitive: only "ZAM" adds the p.DOZAM<>0
                // filter, and every other value lists all groups of active products. A null Tryb
                // throws here and ends in the catch, which returns "Błąd".
                if (Tryb.Equals("ZAM"))
                {
                    // For example, Pole "grupa1" joins on g.nazwa=p.grupa1. DISTINCT then returns
                    // each s_grupy name once, in alphabetical order, provided at least one
                    // matching product row exists.
                    SQLSel = "Select DISTINCT g.nazwa from s_grupy as g inner join produkty as p on g.nazwa=p." + Pole + " WHERE p.prod_on<>0 and p.DOZAM<>0  order by g.nazwa";
                }
                else
                {
                    SQLSel = "Select DISTINCT g.nazwa from s_grupy as g inner join produkty as p on g.nazwa=p." + Pole + " WHERE p.prod_on<>0 order by g.nazwa";
                }
                String[] listakolumn = { "nazwa" };

                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQLSel, listakolumn);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:ListaGrAsoZam:" + ex.ToString());
                return "Błąd";
            }
        }
        //00188/1
        [WebMethod]
        public string Zwroc_List_Kontrahentow(string user, string g, string idurzadzenia, string kierowca)
        {
            // The token check sits outside the try, so an exception thrown by it is not caught or
            // logged by this method.
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_List_Kontrahentow") == false)
            {
                return "Błąd";
            }
            try
            {
                // The subquery turns the route name in kierowca into the ID_KierTr of the first
                // matching s_trasyzam row. isnull maps "no such route" to 0, so kier_id1 is then
                // compared with 0. A null kierowca is treated as "". Only active contractors whose
                // kartotekakh is 'KO' are listed.
                string SQLSel = "Select k.Konh_naz_skrot from KOntrahenci as k inner join kontrahenci_parametry as kp on k.konh_id=kp.konh_id where k.konh_activ<>0 and (k.kartotekakh='KO' ) and kier_id1=isnull((Select top 1 ID_KierTr from [s_trasyzam] WHERE nazwa_trasy = '" + zmr.ReplaceAmrykany(kierowca ?? "") + "'),0) ORDER BY k.Konh_naz_skrot";

                String[] listakolumn = { "Konh_naz_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQLSel, listakolumn);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_List_Kontrahentow:" + ex.ToString());
                return "Błąd";
            }

        }


        //00249
        [WebMethod]
        public string SYS_ListaUserow(string user, string g, string idurzadzenia, string stanowisko, string Lokalizacja)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "SYS_ListaUserow") == false)
            {
                return "Błąd";
            }
            // The SQL is built before the try, so an exception while formatting it propagates to
            // the caller. Active, unlocked users with a non-empty name other than 'Konwersja' are
            // listed. Each must either have ActEKierowca set and a SymbolOddzialu that is empty,
            // null or equal to Lokalizacja, or be named 'Administrator'.
            string SQLSel = string.Format("Select nazwisko_uzytkownika  FROM [UZYTKOWNICY] where nazwisko_uzytkownika<>'' and nazwisko_uzytkownika<>'Konwersja' \r\n                and ACTIVE=-1 and LOCKED=0 and (((SymbolOddzialu='' or SymbolOddzialu is null or SymbolOddzialu='{0}') and ActEKierowca<>0)  or nazwisko_uzytkownika='Administrator') order by nazwisko_uzytkownika", new object[]{zmr.ReplaceAmrykany(Lokalizacja)});
            try
            {
                string[] listakolumn = { "nazwisko_uzytkownika" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQLSel, listakolumn);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_ListaUserow" + ex.ToString());
                return "Błąd";
            }
        }
        //00272
        [WebMethod]
        public string SYS_Wyloguj(string user, string g, string idurzadzenia)
        {
            try
            {
                // Logout is delegated to zms.SYS_Wyloguj_prv, which receives the column name
                // "ActEKierowca" as its last argument.
                return zms.SYS_Wyloguj_prv(user, g, idurzadzenia, "ActEKierowca");
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_Wyloguj" + ex.ToString());
                return "Błąd";
            }
        }
        //00351
        [WebMethod]
        public string SYS_CzyLogowanieOk(string user, string g, string idurzadzenia, string stanowisko, string Password)
        {
            // The call is delegated without a try/catch, so any exception from the helper reaches
            // the web service layer. idurzadzenia is not passed on, but stanowisko is.
            return zms.SYS_CzyLogowanieOk_prv(user, g,stanowisko, Password, "ActEKierowca");
        }
        //00373
        [WebMethod]
        public string SYS_Zaloguj(string user, string g, string idurzadzenia, string Stanowisko, string Login, string Password)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "SYS_Zaloguj") == false)
            {
                return "Błąd";
            }
            // The query looks for a user whose nazwisko_uzytkownika and haslo equal the given
            // Login and Password texts. Both values pass through zmr.ReplaceAmrykany and are then
            // wrapped in quotes.
            string SQLSel = "Select top 1 USER_ID FROM [UZYTKOWNICY] where nazwisko_uzytkownika=" +
                              "'" + zmr.ReplaceAmrykany(Login) + "'" + " and haslo=" +
                              "'" + zmr.ReplaceAmrykany(Password) + "'" + " ";
            try
            {
                string[] listakolumn = { "USER_ID" };
                // Only the first element of the helper's array is returned. If that array is
                // empty, indexing throws and the catch returns "Błąd".
                return pb1.SQL_Select(user, g, idurzadzenia, SQLSel, listakolumn)[0];
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_Zaloguj" + ex.ToString());
                return "Błąd";
            }
        }
        //00178
        [WebMethod]
        public string Notatki_Pobierz_liste(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {

                // A failed token check returns the method's error prefix with nothing after the
                // colon.
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Notatki_Pobierz_liste") == false)
                {
                    return "Notatki_Pobierz_liste-Błąd:";
                }

                // The requested shop is written through the error logger before any database work
                // takes place.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Notatki_Pobierz_liste:sklep:"+sklep_skrot);
                // Listing counts as reading. Open notes (StatusID=0) of kind wiadomosckrotka=-2,
                // rodzajid=6 for this shop get data_odczytu stamped before the select below reads
                // them. This is the same filter used for the rows Notatki_Dodaj inserts. The shop
                // id comes from a subquery compared with '=', so a short name shared by several
                // contractors makes SQL Server raise an error, which ends in the catch.
                String SQLcom = String.Format(@"Update KONTRAHENCI_SPRAWY set data_odczytu=getdate() 
                                        Where StatusID=0 and wiadomosckrotka=-2 and rodzajid=6 and id_sklepu = (Select KONH_ID from KONTRAHENCI
                                        WHERE KONH_NAZ_SKROT = '{0}')", zmr.ReplaceAmrykany(sklep_skrot));
                pb1.WykonajUPD(user, g, idurzadzenia, SQLcom);
                // The query returns the same open notes for the shop, ordered by date and then
                // id_sprawy, so notes created at the same moment keep a stable order.
                String SQLSel = String.Format(@"Select KS.OPIS,KS.DATA,ks.id_sprawy,sys_opis_operacji+' ' as sys_opis_operacji from KONTRAHENCI_SPRAWY KS
                inner join KONTRAHENCI K on Ks.id_sklepu = K.KONH_ID
                where K.KONH_NAZ_SKROT = '{0}' and wiadomosckrotka=-2 and rodzajid=6 and StatusID=0 order by KS.DATA,ks.id_sprawy", zmr.ReplaceAmrykany(sklep_skrot));
                String[] ListaKolumn = { "OPIS", "Data", "id_sprawy", "sys_opis_operacji" };
                // The helper receives "#" and "!@$!" as its two separator strings along with the
                // column list.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, SQLSel, ListaKolumn, "#", "!@$!");
   
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Notatki_Pobierz_liste:" + ex.ToString());
                // Unlike the token failure, this error reply carries the full exception text after
                // the prefix.
                return "Notatki_Pobierz_liste-Błąd:"+ex.ToString();
            }
        }
        //00179
        [WebMethod]
        public string Notatki_Ustaw_wykoana(string user, string g, string idurzadzenia, string id_sprawy)
        {
            
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Notatki_Ustaw_wykoana") == false)
                {
                    return "Notatki_UStaw_wykoana-Błąd:";
                }
                
                // StatusID=3 and a completion time are set for the note. Because the list filters
                // on StatusID=0, the note no longer appears in Notatki_Pobierz_liste. The result
                // of WykonajUPD is not checked, so an unknown id still returns the OK text.
                String SQLcom = String.Format("Update KONTRAHENCI_SPRAWY set StatusID=3,Data_Set_wykonano=getdate()  Where id_sprawy='{0}'", zmr.ReplaceAmrykany(id_sprawy));
                pb1.WykonajUPD(user, g, idurzadzenia, SQLcom);
                return "Notatki_UStaw_wykoana-OK:";
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Pobierz_Notatki_lista:" + ex.ToString());
                return "Notatki_UStaw_wykoana-Błąd:" + ex.ToString();
            }
        }
        //00180
        [WebMethod]
        public string Notatki_Dodaj(string user, string g, string idurzadzenia, string sklep_skrot, string notatka, string Dane)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Notatki_Dodaj") == false)
                {
                    return "Notatki_Dodaj-Błąd:";
                }

                // Dane is a flat sequence of name and value pairs separated by ":!$!:". For
                // example, "sys_opis_operacji:!$!:abc" splits into ["sys_opis_operacji","abc"],
                // and the element after the key becomes the value. If the key appears more than
                // once, the last one wins. If it is the final element, i+1 is out of range and the
                // catch returns the error text.
                String[] kolumny = Dane.Split(new string[] { ":!$!:" }, StringSplitOptions.None);
                String sys_opis_operacji = "";

                for (int i = 0; i < kolumny.Length; i++)
                {
                    if (kolumny[i].Equals("sys_opis_operacji"))
                    {
                        sys_opis_operacji = zmr.ReplaceAmrykany(kolumny[i + 1]);
                    }
                }
                // INSERT ... SELECT resolves the shop id from its short name, using 0 when none
                // matches. It stores the short name as sender and 'Centrala' as recipient. The
                // values -2 and 6 are what the list method filters on. Login_id_powiadomienia_str
                // joins the user_id of every user with powiadomieniazEmagSklepu<>0, drops the
                // leading comma with STUFF, cuts the result to 1000 characters and wraps it in
                // commas; users 4 and 9 give ",4,9,". With no such users, the expression is NULL.
                String SQLcom = String.Format(@"insert into  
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
                            , '{2}'", zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(notatka),  zmr.ReplaceAmrykany(sys_opis_operacji));
                string S = pb1.WykonajIIN(user, g, idurzadzenia, SQLcom);
                // Only the exact helper reply "wykonano" counts as success; any other reply is
                // appended to the error prefix.
                if (S.Equals("wykonano") == false) return "Notatki_Dodaj-Błąd:" + S;
                return "Notatki_Dodaj-OK:";
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Notatki_Dodaj:" + ex.ToString());
                return "Notatki_Dodaj-Błąd:" + ex.ToString();
            }
        }
        //00185
        [WebMethod]
        public string Wyposazenie_Pobierz_liste(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                // The shop is logged before the token check, so rejected calls are logged too.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_liste:sklep:" + sklep_skrot);
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wyposazenie_Pobierz_liste") == false)
                {
                    return "Wyposazenie_Pobierz_liste-Błąd:";
                }

                // The derived table keeps only active placement rows belonging to the shop. Name
                // and description come from the first SRODKI_TRWALE row with the same id, and the
                // newest ODDNIA is listed first.
                String SQLSel2 = String.Format(
                    @"Select 
                        stm.id as IDWyposazenia
                        ,(select top 1 st.nazwa_st from SRODKI_TRWALE as ST where st.id=stm.id) as nazwa 
                        ,(select top 1 st.opis     from SRODKI_TRWALE as ST where st.id=stm.id)+' ' as opis
                        ,isnull(stm.sys_opis_operacji,'')+' ' as sys_opis_operacji from 
                    (select stm_.* from SRODKI_TRWALE_MIEJSCA as stm_ inner join KONTRAHENCI K on stm_.id_sklepu = K.KONH_ID where stm_.active<>0 and K.KONH_NAZ_SKROT='{0}') as stm
                    order by stm.ODDNIA desc
                ", zmr.ReplaceAmrykany(sklep_skrot));

                // The names in this list must correspond to the aliases selected above, in the
                // same order.
                String[] ListaKolumn = { "IDWyposazenia", "Nazwa", "opis", "sys_opis_operacji" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, SQLSel2, ListaKolumn, "#", "!@$!");

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_liste:" + ex.ToString());
                return "Wyposazenie_Pobierz_liste-Błąd:" + ex.ToString();
            }
        }

        [WebMethod]
        public string Wyposazenie_Pobierz_wg_id(string user, string g, string idurzadzenia, string id)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wyposazenie_Pobierz_wg_id") == false)
                {
                    return "Wyposazenie_Pobierz_wg_id-Błąd:";
                }
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:id:"+id);
                // The query reads every placement row with this id, whether active or not, and
                // reports the flag as Aktywny. Assets whose SRODKI_TRWALE row has data_zdj_e set
                // are excluded. The subquery is also NULL when no SRODKI_TRWALE row exists, so
                // such ids still pass this filter.
                String SQLSel = String.Format(@"Select 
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
                    where stm.id='{0}' 
                        and (select top 1 st.data_zdj_e  from SRODKI_TRWALE as ST where st.id=stm.id) is null
                    order by ODDNIA desc
                ", zmr.ReplaceAmrykany(id));
                // The nineteen names follow the SELECT aliases in order, with the photo returned
                // from IMGD3 and its name from IMGD_PATH.
                String[] ListaKolumn2 = { "IDWyposazenia", "Nazwa", "Opis", "Zdjecie", "ZdjecieNazwa", "DataOtrzymania", "OpisOtrzymania", "OsobaPrzyjmujaca", "DataStwierdzeniaZniszczenia", "OpisZniszczenia", "OsobaStwierdzajacaZniszczenie", "TerminZdaniaPrzeniesinia", "DataZdaniaPrzeniesienia", "OpisZdaniaPrzeniesienia", "OsobaWykonujacaZdaniePrzeniesienie", "TerminPrzegladu", "OsobaWykonujaca", "Aktywny", "sys_opis_operacji" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, SQLSel, ListaKolumn2, "#", "!@$!");

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:" + ex.ToString());
                return "Wyposazenie_Pobierz_wg_id-Błąd:" + ex.ToString();
            }
        }
        //00186
        [WebMethod]
        public string Wyposazenie_Dodaj(string user, string g, string idurzadzenia, string sklep_skrot, string ID, string Nazwa, string Opis, string Dane)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wyposazenie_Dodaj") == false)
                {
                    return "Wyposazenie_Dodaj-Błąd:";
                }

                // Each input, including the whole Dane string, is logged before parsing, so these
                // entries can be large when a photo is sent.
                pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:id:" + ID);
                pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:Nazwa:" + Nazwa);
                pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:Opis:" + Opis);
                pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:Dane:" + Dane);


                // Dane uses the same name/value format as Notatki_Dodaj. Three accumulators are
                // filled: Kol1 holds insert column names, Kol2 holds the matching quoted values,
                // and Kol3UPD holds col='value' pairs. Each fragment starts with a comma so it can
                // follow fixed columns. For example, "OpisOtrzymania:!$!:nowy" adds
                // ",OpisOtrzymania ", ",'nowy'" and ",OpisOtrzymania='nowy'".
                String[] kolumny = Dane.Split(new string[] { ":!$!:" }, StringSplitOptions.None);
                String Kol1 = "";
                String Kol2 = "";
                String Kol3UPD = "";

                // Each recognised key maps to the column of the same name, except Zdjecie, which
                // maps to IMGD3, and ZdjecieNazwa, which maps to IMGD_PATH. Unrecognised keys are
                // ignored, and a repeated key appends its column twice. A key in the final
                // position makes i+1 throw, which ends in the catch.
                for (int i=0;i<kolumny.Length;i++)
                {
                    if (kolumny[i].Equals("sys_opis_operacji"))
                    {
                        String wart = zmr.ReplaceAmrykany(kolumny[i+1]);
                        Kol1 = Kol1 + ",sys_opis_operacji ";
                        Kol2 = Kol2 + String.Format(",'{0}'", wart);
                        Kol3UPD = Kol3UPD + String.Format(",sys_opis_operacji='{0}'", wart);
                    }
                    if (kolumny[i].Equals("DataOtrzymania"))
                    {
                        String wart = zmr.ReplaceAmrykany(kolumny[i + 1]);
                        Kol1 = Kol1 + ",DataOtrzymania ";
                        Kol2 = Kol2 + String.Format(",'{0}'", wart);
                        Kol3UPD = Kol3UPD + String.Format(",DataOtrzymania='{0}'", wart);
                    }
                    if (kolumny[i].Equals("OpisOtrzymania"))
                    {
                        String wart = zmr.ReplaceAmrykany(kolumny[i + 1]);
                        Kol1 = Kol1 + ",OpisOtrzymania ";
                        Kol2 = Kol2 + String.Format(",'{0}'", wart);
                        Kol3UPD = Kol3UPD + String.Format(",OpisOtrzymania='{0}'", wart);
                    }
                    if (kolumny[i].Equals("OsobaPrzyjmujaca"))
                    {
                        String wart = zmr.ReplaceAmrykany(kolumny[i + 1]);
                        Kol1 = Kol1 + ",OsobaPrzyjmujaca ";
                        Kol2 = Kol2 + String.Format(",'{0}'", wart);
                        Kol3UPD = Kol3UPD + String.Format(",OsobaPrzyjmujaca='{0}'", wart);
                    }
                    if (kolumny[i].Equals("Zdjecie"))
                    {
                        String wart = zmr.ReplaceAmrykany(kolumny[i + 1]);
                        Kol1 = Kol1 + ",IMGD3 ";
                        Kol2 = Kol2 + String.Format(",'{0}'", wart);
                        Kol3UPD = Kol3UPD + String.Format(",IMGD3='{0}'", wart);
                    }
                    if (kolumny[i].Equals("ZdjecieNazwa"))
                    {
                        String wart = zmr.ReplaceAmrykany(kolumny[i + 1]);
                        Kol1 = Kol1 + ",IMGD_PATH ";
                        Kol2 = Kol2 + String.Format(",'{0}'", wart);
                        Kol3UPD = Kol3UPD + String.Format(",IMGD_PATH='{0}'", wart);
                    }
                    if (kolumny[i].Equals("DataStwierdzeniaZniszczenia"))
                    {
                        String wart = zmr.ReplaceAmrykany(kolumny[i + 1]);
                        Kol1 = Kol1 + ",DataStwierdzeniaZniszczenia ";
                        Kol2 = Kol2 + String.Format(",'{0}'", wart);
                        Kol3UPD = Kol3UPD + String.Format(",DataStwierdzeniaZniszczenia='{0}'", wart);
                    }
                    if (kolumny[i].Equals("OpisZniszczenia"))
                    {
                        String wart = zmr.ReplaceAmrykany(kolumny[i + 1]);
                        Kol1 = Kol1 + ",OpisZniszczenia ";
                        Kol2 = Kol2 + String.Format(",'{0}'", wart);
                        Kol3UPD = Kol3UPD + String.Format(",OpisZniszczenia='{0}'", wart);
                    }
                    if (kolumny[i].Equals("OsobaStwierdzajacaZniszczenie"))
                    {
                        String wart = zmr.ReplaceAmrykany(kolumny[i + 1]);
                        Kol1 = Kol1 + ",OsobaStwierdzajacaZniszczenie ";
                        Kol2 = Kol2 + String.Format(",'{0}'", wart);
                        Kol3UPD = Kol3UPD + String.Format(",OsobaStwierdzajacaZniszczenie='{0}'", wart);
                    }
                    if (kolumny[i].Equals("TerminZdaniaPrzeniesinia"))
                    {
                        String wart = zmr.ReplaceAmrykany(kolumny[i + 1]);
                        Kol1 = Kol1 + ",TerminZdaniaPrzeniesinia ";
                        Kol2 = Kol2 + String.Format(",'{0}'", wart);
                        Kol3UPD = Kol3UPD + String.Format(",TerminZdaniaPrzeniesinia='{0}'", wart);
                    }
                    if (kolumny[i].Equals("DataZdaniaPrzeniesienia"))
                    {
                        String wart = zmr.ReplaceAmrykany(kolumny[i + 1]);
                        Kol1 = Kol1 + ",DataZdaniaPrzeniesienia ";
                        Kol2 = Kol2 + String.Format(",'{0}'", wart);
                        Kol3UPD = Kol3UPD + String.Format(",DataZdaniaPrzeniesienia='{0}'", wart);
                    }
                    if (kolumny[i].Equals("OpisZdaniaPrzeniesienia"))
                    {
                        String wart = zmr.ReplaceAmrykany(kolumny[i + 1]);
                        Kol1 = Kol1 + ",OpisZdaniaPrzeniesienia ";
                        Kol2 = Kol2 + String.Format(",'{0}'", wart);
                        Kol3UPD = Kol3UPD + String.Format(",OpisZdaniaPrzeniesienia='{0}'", wart);
                    }
                    if (kolumny[i].Equals("OsobaWykonujacaZdaniePrzeniesienie"))
                    {
                        String wart = zmr.ReplaceAmrykany(kolumny[i + 1]);
                        Kol1 = Kol1 + ",OsobaWykonujacaZdaniePrzeniesienie ";
                        Kol2 = Kol2 + String.Format(",'{0}'", wart);
                        Kol3UPD = Kol3UPD + String.Format(",OsobaWykonujacaZdaniePrzeniesienie='{0}'", wart);
                    }
                    if (kolumny[i].Equals("TerminPrzegladu"))
                    {
                        String wart = zmr.ReplaceAmrykany(kolumny[i + 1]);
                        Kol1 = Kol1 + ",TerminPrzegladu ";
                        Kol2 = Kol2 + String.Format(",'{0}'", wart);
                        Kol3UPD = Kol3UPD + String.Format(",TerminPrzegladu='{0}'", wart);
                    }
                    if (kolumny[i].Equals("OsobaWykonujaca"))
                    {
                        String wart = zmr.ReplaceAmrykany(kolumny[i + 1]);
                        Kol1 = Kol1 + ",OsobaWykonujaca ";
                        Kol2 = Kol2 + String.Format(",'{0}'", wart);
                        Kol3UPD = Kol3UPD + String.Format(",OsobaWykonujaca='{0}'", wart);
                    }

                }


                // An empty or whitespace-only ID means a new asset is created; any other value
                // updates the existing one. A null ID throws here and is reported through the
                // catch.
                if (ID.ToString().Trim().Equals(""))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:1");
                    
                    // The new asset row gets document kind 303 and the current time as both data_n
                    // and data_wpr_e.
                    String SQLcom0 = String.Format(@"insert into  
                        srodki_trwale (Nazwa_st,Opis,RODZDOK,data_n,data_wpr_e) 
                        values('{0}','{1}',303,getdate(),getdate())",
                                    zmr.ReplaceAmrykany(Nazwa), zmr.ReplaceAmrykany(Opis));
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:2");
                    String res = pb1.WykonajIIN(user, g, idurzadzenia, SQLcom0);
                    // If the asset insert fails, the method stops before any placement row is
                    // written.
                    if (!res.Equals("wykonano"))
                    {
                        return "Wyposazenie_Dodaj-Błąd:" + res;
                    }
                    if (res.Equals("wykonano"))
                    {
                        // The new id is read back as the highest id among kind-303 rows with the
                        // same name and description that were just inserted.
                        String SQLSel2 = String.Format("SELECT top 1 id FROM srodki_trwale where Nazwa_st='{0}' and Opis='{1}' and RODZDOK=303 order by id desc", zmr.ReplaceAmrykany(Nazwa), zmr.ReplaceAmrykany(Opis));
                        String[] ListaKolumn2 = { "id" };
                        String[] wynik2 = pb1.SQL_Select(user, g, idurzadzenia, SQLSel2, ListaKolumn2);
                        try
                        {
                            // If no row came back, indexing throws, and this inner catch returns
                            // its own error with the exception text.
                            ID = wynik2[0];
                        }

                        catch (Exception ex2)
                        {
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1028a):" + ex2.ToString());
                            return "Wyposazenie_Dodaj-Błąd:" + ex2.ToString();
                        }
                    }

                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:2:id:"+ID);

                    // When the client sent no DataOtrzymania, the received date defaults to the
                    // server's current time.
                    if ( !Kol1.Contains(",DataOtrzymania"))
                    {
                        Kol1 = Kol1 + ",DataOtrzymania ";
                        Kol2 = Kol2 + String.Format(",getdate()");
                    }

                    // The id is inserted unquoted. The shop is resolved by short name, with 0 when
                    // unknown. ODDNIA is set to now and active to -1, followed by the optional
                    // columns. For example, Kol1 ",OpisOtrzymania ,DataOtrzymania " pairs with
                    // Kol2 ",'nowy',getdate()".
                    String SQLcom = String.Format(
                        @"insert into  
                        SRODKI_TRWALE_MIEJSCA (id,id_sklepu,ODDNIA
                        , active
                        {2}
                        ) values ( {0},isnull((Select KONH_ID from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot= '{1}'),0),getdate()
                        ,-1
                        {3}
                        )", zmr.ReplaceAmrykany(ID), zmr.ReplaceAmrykany(sklep_skrot),Kol1,Kol2);
                    res = pb1.WykonajIIN(user, g, idurzadzenia, SQLcom);
                    if (!res.Equals("wykonano")) return "Wyposazenie_Dodaj-Błąd:" + res;

                }
                else
                {
                    // For an existing ID, the asset's name and description are overwritten first.
                    // The replies from WykonajUPD are not checked in this branch.
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:3:"+ID);
                    String SQLcom0 = String.Format(
                        @"update t set 
                            Nazwa_st='{0}' 
                            , Opis='{1}'
                            from srodki_trwale as t where t.id='{2}'",
                                    zmr.ReplaceAmrykany(Nazwa), zmr.ReplaceAmrykany(Opis), zmr.ReplaceAmrykany(ID));
                    pb1.WykonajUPD(user, g, idurzadzenia, SQLcom0);
                    // Placement rows are updated only when at least one recognised key was sent.
                    // Substring(1) drops the leading comma, and every placement row with this id
                    // is changed.
                    if (!Kol3UPD.Equals(""))
                    {

                        SQLcom0 = String.Format(
                            @"update t set {0} from srodki_trwale_miejsca as t where t.id='{1}'",
                            Kol3UPD.Substring(1),
                            zmr.ReplaceAmrykany(ID));
                        pb1.WykonajUPD(user, g, idurzadzenia, SQLcom0);

                    }
                }
                // The success text has a space before "-OK:", unlike the error prefix
                // "Wyposazenie_Dodaj-Błąd:".
                return "Wyposazenie_Dodaj -OK:";

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Dodaj:" + ex.ToString());
                return "Wyposazenie_Dodaj-Błąd:" + ex.ToString();
            }
        }
        //00188
        [WebMethod]
        public string ankieta_skl_lista(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "ankieta_skl_lista") == false)
                {
                    return "ankieta_skl_lista-Błąd:";
                }

                // For each active question, the query takes one answer from survey documents of
                // this shop issued today. The date parts come from the web server's DateTime.Today
                // and are inserted as plain numbers. An unknown shop resolves to konh_id 0, and a
                // question without an answer today returns NULL in odpowiedz.
                String SQLSel = String.Format
                    (@"Select id_pytania,Pytanie,typ
                ,(select top 1 odpowiedz 
                        from dok_ans inner join dok_ans_zawart on dok_ans.ddout_id=dok_ans_zawart.ddout_id 
                        where  s_ankiety_skl.id_pytania=dok_ans_zawart.id_pytania 
                                and  year(dok_ans.ddout_data_wyst)={1} and month(dok_ans.ddout_data_wyst)={2} and day(dok_ans.ddout_data_wyst)={3} 
                                and dok_ans.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                ) as odpowiedz
                from s_ankiety_skl 
                where active<>0 order by id_pytania", zmr.ReplaceAmrykany(sklep_skrot), DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day);

                String[] listakolumn = { "id_pytania", "Pytanie", "typ", "odpowiedz" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQLSel, listakolumn);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:CheckLista_Lista:"+ex.ToString());
                return "ankieta_skl_lista-Błąd:" + ex.ToString();
            }
        }
        //00160
        [WebMethod]
        public string ListaGrup(string user, string g, string idurzadzenia)
        {
            // This token check is outside the try, so an exception from it is not caught here.
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrup") == false)
            {
                return "ListaGrup-Błąd:";
            }
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup");
            String SQLSel = "";
            // String.Format has no arguments here, so the text is used as written. GROUP BY
            // returns each grupa7 value once among products that have both ACT_SALE and prod_on
            // non-zero.
            SQLSel = String.Format(
            @"
            Select 
                grupa7
                from produkty 
                where ACT_SALE<>0 
                    and prod_on <>0 
                    group by grupa7");
            try
            {
                String[] listakolumn = { "grupa7" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQLSel, listakolumn);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "ListaGrup-Błąd:" + ex.ToString());
                return "ListaGrup-Błąd:"+ex.ToString();
            }
        }
    }
}
