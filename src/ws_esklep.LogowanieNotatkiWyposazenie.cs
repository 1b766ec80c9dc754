/*
 * Web methods that check store employee logins, handle short notes sent from a store, and list,
 * read, create and update store equipment records, all by running SQL text. Each web method checks
 * user, g and idurzadzenia with pb1.IsTokenOkIU before it runs any query. Queries are built with
 * string.Format: text values go through zmr.ReplaceAmrykany, and numeric ids placed unquoted go
 * through LiczbaId. The pb1 SQL helpers run them. Results are plain strings: data text, "ok",
 * "!pusta!" for an empty lookup, or an error text ("Błąd" for the login methods, a method-named
 * "-Błąd:" prefix for the others). The methods keep no state of their own and are linked only
 * through the tables: Notatki_Dodaj writes notes, Notatki_Pobierz_liste reads them, and
 * Notatki_Ustaw_wykoana sets StatusID=3, which drops a note from that list.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;

using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.Web.Configuration;

namespace welrotix
{
    public partial class ws_esklep : System.Web.Services.WebService
    {
        /// <summary>
        /// Normalizes a numeric id before it goes unquoted into SQL text. The value is parsed as a
        /// 64-bit integer with the invariant culture and written back, so " 0042 " becomes "42" and
        /// "-7" stays "-7". Text that is not an integer throws FormatException, a value beyond the
        /// long range throws OverflowException, and null throws ArgumentNullException. Every caller
        /// in this file calls it inside a try block that turns these exceptions into its error
        /// string.
        /// </summary>
        private static string LiczbaId(string wartosc)
        {
            return long.Parse(wartosc, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Checks a store employee's login for the store named by sklep_skrot. It returns "ok", the
        /// result of zms.SYS_CzyLogowanieOk_prv2, "!pusta!" or "Błąd". Cashier records are tried
        /// first, then, outside the NIP case, store logins, and last the UZYTKOWNICY fallback.
        /// After an "ok" match, the caller's g value is written into ActESklep_z of the matching
        /// rows.
        /// </summary>
        [WebMethod]
        public string SYS_CzyLogowanieOk(string user, string g, string idurzadzenia, string sklep_skrot, string stanowisko, string Password)
        {
            // The token check comes first; when it fails, "Błąd" is returned and no query is built
            // or run.
            if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) return "Błąd";
            string query = "";

            // When pb1.NIP equals this fixed value, the check spans the four databases named in
            // the query instead of only the current one. Each part of the UNION ALL keeps at most
            // one 'ok' row, so the combined result has between zero and four rows; only element
            // [0] of the SQL_Select result is used below.
            if (pb1.NIP.Equals("6412035347"))
            {
                // In each part, a cashier matches when both conditions hold. First, its konh_id
                // must belong to an active contractor (konh_activ<>0) whose konh_platnik_kto names
                // a contractor sharing konh_kod with the store row in the current database.
                // Second, its name and password must equal the given values. {0} is user, {1}
                // Password and {2} sklep_skrot.
                query = string.Format(@"
                Select top 1 'ok' as ok FROM [fendavan_sklepy-mdb].dbo.[Kontrahenci_kasyekspedientki] where 
                konh_id in (Select kf.KONH_ID from [fendavan_sklepy-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_sklepy-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')
                and  NazwiskoIImie='{0}' 
                and haslo='{1}' 
                union all
                Select top 1 'ok' as ok FROM[fendavan_maria-mdb].dbo.[Kontrahenci_kasyekspedientki] where
                konh_id in (Select kf.KONH_ID from[fendavan_maria-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_maria-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto = sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod = skg.konh_kod where kf.konh_activ <> 0 and skg.KONH_NAZ_SKROT = '{2}')
                and NazwiskoIImie = '{0}'
                and haslo = '{1}' 
                union all
                Select top 1 'ok' as ok FROM[fendavan_kornelia-mdb].dbo.[Kontrahenci_kasyekspedientki] where
                konh_id in (Select kf.KONH_ID from[fendavan_kornelia-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_kornelia-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto = sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod = skg.konh_kod where kf.konh_activ <> 0 and skg.KONH_NAZ_SKROT = '{2}')
                and NazwiskoIImie = '{0}'
                and haslo = '{1}' 
                union all
                Select top 1 'ok' as ok FROM[fendavan_max-mdb].dbo.[Kontrahenci_kasyekspedientki] where
                konh_id in (Select kf.KONH_ID from[fendavan_max-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_max-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto = sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod = skg.konh_kod where kf.konh_activ <> 0 and skg.KONH_NAZ_SKROT = '{2}')
                and NazwiskoIImie = '{0}'
                and haslo = '{1}' 
                "
                , zmr.ReplaceAmrykany(user)
                , zmr.ReplaceAmrykany(Password)
                , zmr.ReplaceAmrykany(sklep_skrot));
            }
            else {

                // Outside the NIP case, the cashier table is checked in the current database only.
                // The store is matched directly through konh_platnik_kto equal to its short name,
                // without the konh_kod step used in the branch above.
                query = string.Format(@"Select top 1 'ok' as ok FROM [Kontrahenci_kasyekspedientki] where 
                konh_id in (Select kf.KONH_ID from KONTRAHENCI as kf inner join KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot where kf.konh_activ<>0 and sk.KONH_NAZ_SKROT = '{2}')
                and  NazwiskoIImie='{0}' 
                and haslo='{1}' "
             , zmr.ReplaceAmrykany(user)
             , zmr.ReplaceAmrykany(Password)
             , zmr.ReplaceAmrykany(sklep_skrot));

                String[] what1 = { "ok"};

                // The cashier query runs here to decide which query the try block below runs. If
                // it matched, query is left unchanged and runs a second time there. If it found
                // nothing, query is replaced by the store-login query.
                String[] q1 = pb1.SQL_Select(user, g, idurzadzenia, query, what1);
                    // An empty string in element [0] is treated as "no match" throughout this
                    // method.
                    if (q1[0].Equals(""))
                {
                    // This fallback matches konh_login and konh_haslo in Kontrahenci_loginy for
                    // the store contractor itself (sk.KONH_ID, not the contractors linked through
                    // konh_platnik_kto), and only while that contractor is active.
                    query = string.Format(@"Select top 1 'ok' as ok FROM [Kontrahenci_loginy] where 
                    konh_id in  (Select sk.KONH_ID from KONTRAHENCI as sk where sk.konh_activ <> 0 and sk.KONH_NAZ_SKROT = '{2}')
                    and  konh_login='{0}' 
                    and konh_haslo='{1}' "
                    , zmr.ReplaceAmrykany(user)
                    , zmr.ReplaceAmrykany(Password)
                    , zmr.ReplaceAmrykany(sklep_skrot));
                }

            }

            try
            {
                String[] what = { "ok" };

                // userOK is "ok" when the chosen query matched and empty when it did not.
                string userOK = pb1.SQL_Select(user, g, idurzadzenia, query, what)[0];
                // login takes the g value; the updates below write this value into ActESklep_z.
                string login = g;

                // When no cashier or store login matched, the user is looked up in UZYTKOWNICY by
                // name only. That result, the password and the "ActESklep" text are handed to
                // zms.SYS_CzyLogowanieOk_prv2.
                if (userOK.Equals(""))
                {
                    string query2 = string.Format("Select top 1 'ok' as ok FROM [UZYTKOWNICY] where nazwisko_uzytkownika='{0}'"
                        , zmr.ReplaceAmrykany(user)
                        , zmr.ReplaceAmrykany(Password));
                    try
                    {
                        String[] what2 = { "ok" };

                        string[] qok = pb1.SQL_Select(user, g, idurzadzenia, query2, what2);
                        string userOK2 = zms.SYS_CzyLogowanieOk_prv2(user, g, idurzadzenia, stanowisko, Password, "ActESklep", qok[0]);
                        // An empty result from prv2 is reported as "!pusta!", the same marker
                        // SYS_Zaloguj returns for no match.
                        if (userOK2.Equals("")) userOK2 = "!pusta!";
                        return userOK2;
                    }
                    catch (System.Exception ex)
                    {
                        // Exceptions in the fallback are logged under the "eSYS_CzyLogowanieOk"
                        // label and reported as the bare "Błąd" text, the same answer as a failed
                        // token.
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eSYS_CzyLogowanieOk" + ex.ToString());
                        return "Błąd";
                    }
                }
                else
                {
                    try
                    {
                        // Only the exact value "ok" triggers the updates. Any other non-empty
                        // value skips them and is returned unchanged.
                        if (userOK.Equals("ok"))
                        {
                            // In the NIP case, the same ActESklep_z update is sent to each of the
                            // four databases in turn, using the same konh_kod matching as the
                            // login query. The WykonajUPD return values are not read, so the
                            // method returns "ok" whatever they report.
                            if (pb1.NIP.Equals("6412035347"))
                            {
                                string query3 = string.Format("update t set ActESklep_z='{1}'  from [fendavan_sklepy-mdb].dbo.[Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}' and konh_id in (Select kf.KONH_ID from [fendavan_sklepy-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_sklepy-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')"
                                    , zmr.ReplaceAmrykany(user)
                                    , zmr.ReplaceAmrykany(login)
                                    , zmr.ReplaceAmrykany(sklep_skrot));
                                pb1.WykonajUPD(user, g, idurzadzenia, query3);

                                query3 = string.Format("update t set ActESklep_z='{1}'  from [fendavan_maria-mdb].dbo.[Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}' and konh_id in (Select kf.KONH_ID from [fendavan_maria-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_maria-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')"
                                   , zmr.ReplaceAmrykany(user)
                                   , zmr.ReplaceAmrykany(login)
                                   , zmr.ReplaceAmrykany(sklep_skrot));
                                pb1.WykonajUPD(user, g, idurzadzenia, query3);

                                query3 = string.Format("update t set ActESklep_z='{1}'  from [fendavan_kornelia-mdb].dbo.[Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}' and konh_id in (Select kf.KONH_ID from [fendavan_kornelia-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_kornelia-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')"
                                    , zmr.ReplaceAmrykany(user)
                                    , zmr.ReplaceAmrykany(login)
                                    , zmr.ReplaceAmrykany(sklep_skrot));
                                pb1.WykonajUPD(user, g, idurzadzenia, query3);

                                query3 = string.Format("update t set ActESklep_z='{1}'  from [fendavan_max-mdb].dbo.[Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}' and konh_id in (Select kf.KONH_ID from [fendavan_max-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_max-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')"
                                    , zmr.ReplaceAmrykany(user)
                                    , zmr.ReplaceAmrykany(login)
                                    , zmr.ReplaceAmrykany(sklep_skrot));
                                pb1.WykonajUPD(user, g, idurzadzenia, query3);

                            }
                            else
                            {
                                // Outside the NIP case, both tables are updated whichever one
                                // matched the login: the cashier rows for this name, filtered
                                // through the konh_kod join, and the Kontrahenci_loginy rows for
                                // this login of the store contractor.
                                string query3 = string.Format("update t set ActESklep_z='{1}'  from [Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}'and konh_id in (Select kf.KONH_ID from KONTRAHENCI as kf inner join KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')"
                               , zmr.ReplaceAmrykany(user)
                               , zmr.ReplaceAmrykany(login)
                               , zmr.ReplaceAmrykany(sklep_skrot));
                                pb1.WykonajUPD(user, g, idurzadzenia, query3);

                                query3 = string.Format("update t set ActESklep_z='{1}'  from [Kontrahenci_loginy] as t where konh_login='{0}'and konh_id in  (Select sk.KONH_ID from KONTRAHENCI as sk where sk.konh_activ <> 0 and sk.KONH_NAZ_SKROT = '{2}')"
                                , zmr.ReplaceAmrykany(user)
                                , zmr.ReplaceAmrykany(login)
                                , zmr.ReplaceAmrykany(sklep_skrot));
                                pb1.WykonajUPD(user, g, idurzadzenia, query3);


                            }

                        }

                        if (userOK.Equals("")) userOK = "!pusta!";
                        return userOK;

                    }
                    catch (System.Exception ex)
                    {
                        // Failures during the updates are logged with the "(2)" label, unlike
                        // failures of the lookup itself below, and still return "Błąd".
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_CzyLogowanieOk(2)" + ex.ToString());
                        return "Błąd";
                    }
                }
            }
            catch (System.Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eSYS_CzyLogowanieOk" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Returns the USER_ID of the UZYTKOWNICY row whose nazwisko_uzytkownika and haslo equal
        /// Login and Password. It returns "!pusta!" when no row matches, and "Błąd" on a failed
        /// token or an exception. The user argument only goes to the pb1 helpers; the name checked
        /// comes from Login.
        /// </summary>
        [WebMethod]
        public string SYS_Zaloguj(string user, string g, string idurzadzenia, string Stanowisko, string Login, string Password)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) return "Błąd";
            // If several rows share the same name and password, the query has no ORDER BY, so SQL
            // Server's row order decides which USER_ID comes back.
            string query = string.Format("Select top 1 USER_ID FROM [UZYTKOWNICY] where nazwisko_uzytkownika='{0}' and haslo='{1}' ", zmr.ReplaceAmrykany(Login), zmr.ReplaceAmrykany(Password));

            try
            {
                String[] what = { "USER_ID" };

                string res = pb1.SQL_Select(user, g, idurzadzenia, query, what)[0];
                if (res.Equals("")) res = "!pusta!";
                return res;
            }
            catch (System.Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_Zaloguj" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns the open notes (StatusID=0, wiadomosckrotka=-2, rodzajid=6) of the store named
        /// by sklep_skrot, after stamping them as read. Notatki_Dodaj writes notes with the same
        /// wiadomosckrotka and rodzajid. Notatki_Ustaw_wykoana sets StatusID=3, which removes a
        /// note from this list.
        /// </summary>
        [WebMethod]
        public string Notatki_Pobierz_liste(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                // This line is written before the token check on every call, even though its text
                // starts with "Błąd:", so requests with a bad token are logged too.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Notatki_Pobierz_liste:sklep:" + sklep_skrot);
                // A failed token returns the prefix with nothing after the colon; the exception
                // path below appends the exception text instead.
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) return "Notatki_Pobierz_liste-Błąd:";


                    // data_odczytu is reset to the current time on every call that passes the
                    // token check, so it holds the latest read, not the first. The = subquery
                    // needs KONH_NAZ_SKROT to match at most one KONTRAHENCI row, because SQL
                    // Server raises an error when a scalar subquery returns more. When no row
                    // matches, the comparison is with NULL and nothing is updated.
                    string query2 = string.Format(@"Update KONTRAHENCI_SPRAWY set data_odczytu=getdate() 
                                        Where StatusID=0 and wiadomosckrotka=-2 and rodzajid=6 and id_sklepu = (Select KONH_ID from KONTRAHENCI
                                        WHERE KONH_NAZ_SKROT = '{0}')", zmr.ReplaceAmrykany(sklep_skrot));
                    pb1.WykonajUPD(user, g, idurzadzenia, query2);

                    // Reads the same notes that were just stamped, oldest DATA first, with
                    // id_sprawy breaking ties. Appending ' ' turns an empty sys_opis_operacji into
                    // a single space; a NULL one stays NULL under SQL Server's default
                    // concatenation rules.
                    string query = string.Format(@"Select KS.OPIS,KS.DATA,ks.id_sprawy,sys_opis_operacji+' ' as sys_opis_operacji from KONTRAHENCI_SPRAWY KS
                inner join KONTRAHENCI K on Ks.id_sklepu = K.KONH_ID
                where K.KONH_NAZ_SKROT = '{0}' and wiadomosckrotka=-2 and rodzajid=6 and StatusID=0 order by KS.DATA,ks.id_sprawy", zmr.ReplaceAmrykany(sklep_skrot));


                    String[] what = { "OPIS", "Data", "id_sprawy", "sys_opis_operacji" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, query, what, "#", "!@$!");
                 
            }
            catch (System.Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Notatki_Pobierz_liste:" + ex.ToString());
                return "Notatki_Pobierz_liste-Błąd:" + ex.ToString();
            }
        }
        /// <summary>
        /// Marks one note as done by setting StatusID=3 and stamping Data_Set_wykonano. After that,
        /// Notatki_Pobierz_liste no longer returns the note, since it reads only StatusID=0. The OK
        /// text is returned whatever WykonajUPD reports, including when no note has the given id.
        /// </summary>
        [WebMethod]
        public string Notatki_Ustaw_wykoana(string user, string g, string idurzadzenia, string id_sprawy)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) return "Notatki_UStaw_wykoana-Błąd:";

                
                // id_sprawy goes unquoted into the SQL, so it passes through LiczbaId first; text
                // that is not a whole number throws and ends in the catch, which returns the error
                // prefix plus the exception text.
                string query2 = string.Format(@"Update KONTRAHENCI_SPRAWY set StatusID=3,Data_Set_wykonano=getdate()  Where id_sprawy={0}", LiczbaId(zmr.ReplaceAmrykany(id_sprawy)));
                pb1.WykonajUPD(user, g, idurzadzenia, query2);
    
                return "Notatki_UStaw_wykoana-OK:";
            }
            catch (System.Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Pobierz_Notatki_lista:" + ex.ToString());
                return "Notatki_UStaw_wykoana-Błąd:" + ex.ToString();
            }
        }

        /// <summary>
        /// Adds a note from the store named by sklep_skrot, addressed to 'Centrala', with the text
        /// from notatka and an optional sys_opis_operacji taken from Dane. It returns
        /// "Notatki_Dodaj-OK:" only when WykonajIIN answers "wykonano"; any other answer is
        /// appended to the error prefix.
        /// </summary>
        [WebMethod]
        public string Notatki_Dodaj(string user, string g, string idurzadzenia, string sklep_skrot, string notatka, string Dane)

        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) return "Notatki_Dodaj-Błąd:";


                // Dane is a flat list of alternating keys and values joined by ":!$!:". For
                // example, "sys_opis_operacji:!$!:abc" splits into ["sys_opis_operacji", "abc"]. A
                // null Dane throws here and is caught below.
                string[] DaneS = Dane.Split(new string[] { ":!$!:" }, StringSplitOptions.None);
                string sys_opis_operacji = "";
                // Every element is compared with the key, so if the key appears twice the later
                // value wins. If the key is the last element, DaneS[i + 1] throws
                // IndexOutOfRangeException and the catch returns the error text. Without the key,
                // sys_opis_operacji stays empty.
                for (int i = 0; i < DaneS.Length; i++)
                {
                    if (DaneS[i].Equals("sys_opis_operacji"))
                    {
                        sys_opis_operacji = zmr.ReplaceAmrykany(DaneS[i + 1]);
                    }

                }

                // Login_id_powiadomienia_str below collects user_id from uzytkownicy rows with
                // powiadomieniazEmagSklepu<>0. FOR XML PATH('') joins ids 3 and 17 as ",3,17";
                // STUFF drops the first comma; substring keeps at most 1000 characters; outer
                // commas are then added, giving ",3,17,". When there is no such user, the joined
                // value is NULL, and so is the whole column.
                string query;
                // id_sklepu is the store's KONH_ID, or 0 when no non-empty short name matches;
                // odkogo stores sklep_skrot itself. -2 and 6 are the values Notatki_Pobierz_liste
                // filters on. StatusID is not in the column list, so the table decides whether the
                // new note counts as open.
                query = string.Format(@"insert into  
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
                            , '{2}'", zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(notatka), zmr.ReplaceAmrykany(sys_opis_operacji));
                string S = pb1.WykonajIIN(user, g, idurzadzenia, query);
                if (S.Equals("wykonano") == false) return "Notatki_Dodaj-Błąd:" + S;
                return "Notatki_Dodaj-OK:";
            }
            catch (System.Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Notatki_Dodaj:" + ex.ToString());
                return "Notatki_Dodaj-Błąd:" + ex.ToString();
            }
        }
        /// <summary>
        /// Returns the active placements (active&lt;&gt;0) in SRODKI_TRWALE_MIEJSCA for the store
        /// named by sklep_skrot, newest ODDNIA first. Name and description come from SRODKI_TRWALE
        /// through the shared id. An id with several active placements for the store is listed once
        /// per placement.
        /// </summary>
        [WebMethod]
        public string Wyposazenie_Pobierz_liste(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                // As in Notatki_Pobierz_liste, this line is logged on every call, before the token
                // check.
                pb1.dologuBłądIU(user, g, idurzadzenia,"Błąd:Wyposazenie_Pobierz_liste:sklep:"+ sklep_skrot);
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) return "Wyposazenie_Pobierz_liste-Błąd:";
                // isnull(...,'')+' ' makes sys_opis_operacji at least one space even when NULL.
                // opis can still come back NULL when SRODKI_TRWALE has no matching row or a NULL
                // opis. Unlike Wyposazenie_Pobierz_wg_id, this list does not check data_zdj_e.
                string query = string.Format(@"Select 
                        stm.id as IDWyposazenia
                        ,(select top 1 st.nazwa_st from SRODKI_TRWALE as ST where st.id=stm.id) as nazwa 
                        ,(select top 1 st.opis     from SRODKI_TRWALE as ST where st.id=stm.id)+' ' as opis
                        ,isnull(stm.sys_opis_operacji,'')+' ' as sys_opis_operacji from 
                    (select stm_.* from SRODKI_TRWALE_MIEJSCA as stm_ inner join KONTRAHENCI K on stm_.id_sklepu = K.KONH_ID where stm_.active<>0 and K.KONH_NAZ_SKROT='{0}') as stm
                    order by stm.ODDNIA desc
                ", zmr.ReplaceAmrykany(sklep_skrot));


                String[] what = { "IDWyposazenia", "Nazwa", "opis", "sys_opis_operacji" };
                string res= pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, query, what, "#", "!@$!");
                return res;

            }
            catch (System.Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia,"Błąd:Wyposazenie_Pobierz_liste:" + ex.ToString());
                return "Wyposazenie_Pobierz_liste-Błąd:" + ex.ToString();
            }
        }
        /// <summary>
        /// Returns every placement of one equipment id, active or not, newest ODDNIA first, with
        /// dates, descriptions, people, the IMGD3 image, IMGD_PATH and the active flag as Aktywny.
        /// Rows come back only while the SRODKI_TRWALE item's data_zdj_e is NULL.
        /// </summary>
        [WebMethod]
        public string Wyposazenie_Pobierz_wg_id(string user, string g, string idurzadzenia, string id)
        {
            try
            {

                // The raw id is logged before the token check.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:id:" + id);

                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) return "Wyposazenie_Pobierz_wg_id-Błąd:";
                // The id is placed unquoted in stm.id={0}, so it goes through LiczbaId;
                // non-numeric text throws, and the catch returns it as error text.
                string query = string.Format(@"Select 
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
                ", LiczbaId(zmr.ReplaceAmrykany(id)));


                // Zdjecie and ZdjecieNazwa are aliases of IMGD3 and IMGD_PATH, the columns
                // Wyposazenie_Dodaj fills from the Dane keys with the same names.
                String[] what = {   "IDWyposazenia"
                                    ,"Nazwa"
                                    ,"Opis"
                                    ,"Zdjecie"
                                    ,"ZdjecieNazwa"
                                    ,"DataOtrzymania"
                                    ,"OpisOtrzymania"
                                    ,"OsobaPrzyjmujaca"
                                    ,"DataStwierdzeniaZniszczenia"
                                    ,"OpisZniszczenia"
                                    ,"OsobaStwierdzajacaZniszczenie"
                                    ,"TerminZdaniaPrzeniesinia"
                                    ,"DataZdaniaPrzeniesienia"
                                    ,"OpisZdaniaPrzeniesienia"
                                    ,"OsobaWykonujacaZdaniePrzeniesienie"
                                    ,"TerminPrzegladu"
                                    ,"OsobaWykonujaca"
                                    ,"Aktywny"
                                    ,"sys_opis_operacji" };
                string res = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, query, what, "#", "!@$!");
                return res;

            }
            catch (System.Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:" + ex.ToString());
                return "Wyposazenie_Pobierz_wg_id-Błąd:" + ex.ToString();
            }
        }

        /// <summary>
        /// Creates or updates an equipment item. With an empty ID, it inserts a SRODKI_TRWALE row
        /// (RODZDOK 303), reads its id back and inserts a placement for the store. With an ID, it
        /// updates the name and description and any placement columns given in Dane. The success
        /// text "Wyposazenie_Dodaj -OK:" has a space before -OK, unlike the error prefix
        /// "Wyposazenie_Dodaj-Błąd:".
        /// </summary>
        [WebMethod]
        public string Wyposazenie_Dodaj(string user, string g, string idurzadzenia, string sklep_skrot , string ID, string Nazwa, string Opis, string Dane)

        {
            try
            {
                // Here the token is checked before anything is logged, the reverse of the list
                // methods.
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) return "Wyposazenie_Dodaj-Błąd:";

                pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:id:" + ID);
                pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:Nazwa:" + Nazwa);
                pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:Opis:" + Opis);
                pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:Dane:" + Dane);


                // Dane uses the same alternating key/value format as in Notatki_Dodaj. Three
                // fragments grow together, each part starting with a comma: whatI is the column
                // list, whatI2 holds the quoted insert values and whatI3 the SET pairs. If
                // zmr.ReplaceAmrykany returns the values unchanged,
                // "OpisOtrzymania:!$!:box:!$!:OsobaWykonujaca:!$!:X" gives ",OpisOtrzymania
                // ,OsobaWykonujaca ", ",'box','X'" and
                // ",OpisOtrzymania='box',OsobaWykonujaca='X'".
                string[] DaneS = Dane.Split(new string[] { ":!$!:" }, StringSplitOptions.None);
                string whatI = "";
                string whatI2 = "";
                string whatI3 = "";

                // Keys must match exactly, and unknown keys are ignored. Zdjecie and ZdjecieNazwa
                // are the only keys stored under another column name (IMGD3, IMGD_PATH). A key in
                // the last position throws at DaneS[i + 1]. A key given twice adds its column
                // twice, which SQL Server rejects in an insert column list and in a SET clause.
                for (int i = 0; i < DaneS.Length; i++)
                {

                    if (DaneS[i].Equals("sys_opis_operacji"))
                    {
                        string sys_opis_operacji = zmr.ReplaceAmrykany(DaneS[i + 1]);
                        whatI += ",sys_opis_operacji ";
                        whatI2 += string.Format(",'{0}'", sys_opis_operacji);
                        whatI3 += string.Format(",sys_opis_operacji='{0}'", sys_opis_operacji);
                    }
                    if (DaneS[i].Equals("DataOtrzymania"))
                    {
                        string DataOtrzymania = zmr.ReplaceAmrykany(DaneS[i + 1]);
                        whatI += ",DataOtrzymania ";
                        whatI2 += string.Format(",'{0}'", DataOtrzymania);
                        whatI3 += string.Format(",DataOtrzymania='{0}'", DataOtrzymania);
                    }
                    if (DaneS[i].Equals("OpisOtrzymania"))
                    {
                        string OpisOtrzymania = zmr.ReplaceAmrykany(DaneS[i + 1]);
                        whatI += ",OpisOtrzymania ";
                        whatI2 += string.Format(",'{0}'", OpisOtrzymania);
                        whatI3 += string.Format(",OpisOtrzymania='{0}'", OpisOtrzymania);
                    }
                    if (DaneS[i].Equals("OsobaPrzyjmujaca"))
                    {
                        string OsobaPrzyjmujaca = zmr.ReplaceAmrykany(DaneS[i + 1]);
                        whatI += ",OsobaPrzyjmujaca ";
                        whatI2 += string.Format(",'{0}'", OsobaPrzyjmujaca);
                        whatI3 += string.Format(",OsobaPrzyjmujaca='{0}'", OsobaPrzyjmujaca);
                    }
                    if (DaneS[i].Equals("Zdjecie"))
                    {
                        string Zdjecie = zmr.ReplaceAmrykany(DaneS[i + 1]);
                        whatI += ",IMGD3 ";
                        whatI2 += string.Format(",'{0}'", Zdjecie);
                        whatI3 += string.Format(",IMGD3='{0}'", Zdjecie);
                    }
                    if (DaneS[i].Equals("ZdjecieNazwa"))
                    {
                        string ZdjecieNazwa = zmr.ReplaceAmrykany(DaneS[i + 1]);
                        whatI += ",IMGD_PATH ";
                        whatI2 += string.Format(",'{0}'", ZdjecieNazwa);
                        whatI3 += string.Format(",IMGD_PATH='{0}'", ZdjecieNazwa);
                    }
                    if (DaneS[i].Equals("DataStwierdzeniaZniszczenia"))
                    {
                        string DataStwierdzeniaZniszczenia = zmr.ReplaceAmrykany(DaneS[i + 1]);
                        whatI += ",DataStwierdzeniaZniszczenia ";
                        whatI2 += string.Format(",'{0}'", DataStwierdzeniaZniszczenia);
                        whatI3 += string.Format(",DataStwierdzeniaZniszczenia='{0}'", DataStwierdzeniaZniszczenia);
                    }
                    if (DaneS[i].Equals("OpisZniszczenia"))
                    {
                        string OpisZniszczenia = zmr.ReplaceAmrykany(DaneS[i + 1]);
                        whatI += ",OpisZniszczenia ";
                        whatI2 += string.Format(",'{0}'", OpisZniszczenia);
                        whatI3 += string.Format(",OpisZniszczenia='{0}'", OpisZniszczenia);
                    }
                    if (DaneS[i].Equals("OsobaStwierdzajacaZniszczenie"))
                    {
                        string OsobaStwierdzajacaZniszczenie = zmr.ReplaceAmrykany(DaneS[i + 1]);
                        whatI += ",OsobaStwierdzajacaZniszczenie ";
                        whatI2 += string.Format(",'{0}'", OsobaStwierdzajacaZniszczenie);
                        whatI3 += string.Format(",OsobaStwierdzajacaZniszczenie='{0}'", OsobaStwierdzajacaZniszczenie);
                    }
                    if (DaneS[i].Equals("TerminZdaniaPrzeniesinia"))
                    {
                        string TerminZdaniaPrzeniesinia = zmr.ReplaceAmrykany(DaneS[i + 1]);
                        whatI += ",TerminZdaniaPrzeniesinia ";
                        whatI2 += string.Format(",'{0}'", TerminZdaniaPrzeniesinia);
                        whatI3 += string.Format(",TerminZdaniaPrzeniesinia='{0}'", TerminZdaniaPrzeniesinia);
                    }
                    if (DaneS[i].Equals("DataZdaniaPrzeniesienia"))
                    {
                        string DataZdaniaPrzeniesienia = zmr.ReplaceAmrykany(DaneS[i + 1]);
                        whatI += ",DataZdaniaPrzeniesienia ";
                        whatI2 += string.Format(",'{0}'", DataZdaniaPrzeniesienia);
                        whatI3 += string.Format(",DataZdaniaPrzeniesienia='{0}'", DataZdaniaPrzeniesienia);
                    }

                    if (DaneS[i].Equals("OpisZdaniaPrzeniesienia"))
                    {
                        string OpisZdaniaPrzeniesienia = zmr.ReplaceAmrykany(DaneS[i + 1]);
                        whatI += ",OpisZdaniaPrzeniesienia ";
                        whatI2 += string.Format(",'{0}'", OpisZdaniaPrzeniesienia);
                        whatI3 += string.Format(",OpisZdaniaPrzeniesienia='{0}'", OpisZdaniaPrzeniesienia);
                    }
                    if (DaneS[i].Equals("OsobaWykonujacaZdaniePrzeniesienie"))
                    {
                        string OsobaWykonujacaZdaniePrzeniesienie = zmr.ReplaceAmrykany(DaneS[i + 1]);
                        whatI += ",OsobaWykonujacaZdaniePrzeniesienie ";
                        whatI2 += string.Format(",'{0}'", OsobaWykonujacaZdaniePrzeniesienie);
                        whatI3 += string.Format(",OsobaWykonujacaZdaniePrzeniesienie='{0}'", OsobaWykonujacaZdaniePrzeniesienie);
                    }
                    if (DaneS[i].Equals("TerminPrzegladu"))
                    {
                        string TerminPrzegladu = zmr.ReplaceAmrykany(DaneS[i + 1]);
                        whatI += ",TerminPrzegladu ";
                        whatI2 += string.Format(",'{0}'", TerminPrzegladu);
                        whatI3 += string.Format(",TerminPrzegladu='{0}'", TerminPrzegladu);
                    }
                    if (DaneS[i].Equals("OsobaWykonujaca"))
                    {
                        string OsobaWykonujaca = zmr.ReplaceAmrykany(DaneS[i + 1]);
                        whatI += ",OsobaWykonujaca ";
                        whatI2 += string.Format(",'{0}'", OsobaWykonujaca);
                        whatI3 += string.Format(",OsobaWykonujaca='{0}'", OsobaWykonujaca);
                    }
                }

                // An ID that is empty or only whitespace selects the insert path; a null ID throws
                // here and ends in the catch.
                if (ID.ToString().Trim().Equals(""))
                {
                    // The trace lines numbered 1, 2 and 3 record which path was taken; they are
                    // written under the Wyposazenie_Pobierz_wg_id label.
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:1"); 
                    string query;
                    // The new row gets RODZDOK 303, and data_n and data_wpr_e are set to the
                    // current time. data_zdj_e is not in the column list;
                    // Wyposazenie_Pobierz_wg_id returns the item only while data_zdj_e is NULL.
                    query = string.Format(@"insert into  
                        [srodki_trwale] 
                        (Nazwa_st,Opis,RODZDOK,data_n,data_wpr_e) 
                        values('{0}','{1}',303,getdate(),getdate())", zmr.ReplaceAmrykany(Nazwa), zmr.ReplaceAmrykany(Opis));
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:2");


                    string S1 = pb1.WykonajIIN(user, g, idurzadzenia, query);
                    if (!S1.Equals("wykonano")) return "Wyposazenie_Dodaj-Błąd:" + S1;
                    if (S1.Equals("wykonano"))
                    {
                        // The new id is found again by name, description and RODZDOK 303, taking
                        // the highest matching id.
                        string query2 = String.Format("SELECT top 1 id FROM srodki_trwale where Nazwa_st='{0}' and Opis='{1}' and RODZDOK=303 order by id desc", zmr.ReplaceAmrykany(Nazwa), zmr.ReplaceAmrykany(Opis));
                        String[] what = { "id" };
                        String[] q = pb1.SQL_Select(user, g, idurzadzenia, query2, what);
                        // If reading q[0] throws, the failure is logged with the 1028a tag and
                        // returned as error text before any placement is inserted, so the
                        // SRODKI_TRWALE row stays without a placement.
                        try
                        {
                            ID = q[0];
                        }
                        catch (System.Exception ex)
                        {
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1028a):" + ex.ToString());
                            return "Wyposazenie_Dodaj-Błąd:" + ex.ToString();
                        }
                    }
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:2:id:" + ID); 
                    // A new placement with no DataOtrzymania in Dane gets getdate(). This default
                    // applies only on the insert path, so updates leave the stored value alone.
                    if (!whatI.Contains(",DataOtrzymania"))
                    {
                        whatI += ",DataOtrzymania ";
                        whatI2 += string.Format(",getdate()");
                    }

                    // ID here is the value read back from SRODKI_TRWALE and is used without
                    // LiczbaId. id_sklepu falls back to 0 when no non-empty short name matches,
                    // and ODDNIA is the current time. active is -1, which is non-zero, so the list
                    // filter active<>0 includes it. whatI and whatI2 fill {2} and {3} after
                    // active, keeping columns and values in the same order.
                    query = string.Format(@"insert into  
                        [SRODKI_TRWALE_MIEJSCA]
                        (id,id_sklepu,ODDNIA
                        , active
                        {2}
                        ) values ( {0},isnull((Select KONH_ID from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot= '{1}'),0),getdate()
                        ,-1
                        {3}
                        )", zmr.ReplaceAmrykany(ID), zmr.ReplaceAmrykany(sklep_skrot), whatI, whatI2);
                    string S = pb1.WykonajIIN(user, g, idurzadzenia, query);
                    if (!S.Equals("wykonano")) return "Wyposazenie_Dodaj-Błąd:" + S;
                }
                else
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:3:" + ID); 
                    // An existing ID must be a whole number; LiczbaId throws otherwise, before any
                    // update runs.
                    string idLiczba = LiczbaId(zmr.ReplaceAmrykany(ID));
                    // Name and description are always overwritten, even when the new values are
                    // empty. The id is not checked for existence, and the return value of
                    // WykonajUPD is not read.
                    string query2 = string.Format(@"update t set 
                        Nazwa_st='{0}' 
                        , Opis='{1}'
                        from srodki_trwale as t where t.id={2}", zmr.ReplaceAmrykany(Nazwa), zmr.ReplaceAmrykany(Opis), idLiczba);
                    pb1.WykonajUPD(user, g, idurzadzenia, query2);
                    // Placement columns change only when Dane carried a known key; Substring(1)
                    // drops the leading comma of whatI3. The update applies to every
                    // SRODKI_TRWALE_MIEJSCA row with this id, active or not.
                    if (!whatI3.Equals(""))
                    {
                        query2 = string.Format(@"update t set {0} from srodki_trwale_miejsca as t where t.id={1}", whatI3.Substring(1), idLiczba);
                        pb1.WykonajUPD(user, g, idurzadzenia, query2);
                    }
                }


                return "Wyposazenie_Dodaj -OK:";
            }
            catch (System.Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Dodaj:" + ex.ToString());
                return "Wyposazenie_Dodaj-Błąd:" + ex.ToString();
            }
        }
    }
}
