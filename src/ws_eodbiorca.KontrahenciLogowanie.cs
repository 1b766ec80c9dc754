/*
 * Serves web methods that list supplier, shop and counterparty short names, list and check cashier
 * logins per shop, log them in and out, and fetch or close shop notes. Most methods first answer
 * "Brak init" when dokdok is empty, then "Błąd" when pb1.IsTokenOkIU fails, then build a SQL
 * string from inputs passed through zmr.ReplaceAmrykany and hand it to a pb1 select or update
 * helper. Exceptions inside the try blocks are logged through pb1.dologuBłądIU with the method
 * name and answered with a fixed error string. When pb1.NIP equals one fixed value, cashier
 * queries and updates span four named databases tied back to the local KONTRAHENCI by konh_kod;
 * otherwise they use local tables only. A login writes the caller's g into ActESklep_z, and a
 * logout clears it only where it still holds that same value.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using System.Net.Mail;

namespace welrotix
{
    public partial class ws_eodbiorca : System.Web.Services.WebService
    {
        /// <summary>
        /// Lists short names of active counterparties, sorted by name, keeping only those with a
        /// KONTRAHENCI_parametry row whose ActMagazyn is nonzero; there is no dokdok check here.
        /// </summary>
        [WebMethod]

        public string Wypisz_Dostawcy_skrot(string user, string g, string idurzadzenia)
        {
            try
            {
                // The token check sits inside the try, so an exception it throws is logged and
                // answered with Błąd rather than leaving the method.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Błąd";
                }
                string z = "";
                // The correlated subquery yields 1 when any matching parameter row exists and NULL
                // otherwise; NULL=1 is not true, so counterparties without such a row drop out,
                // and TOP 1 keeps the subquery scalar when several parameter rows match.
                z = "Select [KONH_NAZ_skrot] from KONTRAHENCI WHERE konh_activ<>0 and (select top 1 1 from [KONTRAHENCI_parametry] where [KONTRAHENCI_parametry].konh_id=[KONTRAHENCI].konh_id and [KONTRAHENCI_parametry].ActMagazyn<>0)=1 order by KONH_NAZ_skrot";
                string[] rt = { "KONH_NAZ_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, z, rt);
            }
            catch (Exception ex)
            {
                // ex.ToString() carries the exception type, message and stack trace into the log,
                // while the caller only receives Błąd.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Dostawcy_KONH_NAZ_skrot:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns short names of active counterparties whose KartotekaKH is 'ks', sorted by short
        /// name.
        /// </summary>
        [WebMethod]

        public string Wypisz_Sklepy_skrot(string user, string g, string idurzadzenia)
        {
            // An empty dokdok stops the call before the token check or any query; the event is
            // logged and the text "Brak init" is returned instead of an exception.
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Błąd";
                }
                string z = "Select [KONH_naz_skrot] from KONTRAHENCI WHERE KartotekaKH='ks' and konh_activ<>0  order by KONH_naz_skrot";
                string[] rt = { "KONH_naz_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, z, rt);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Sklepy_KONH_naz_skrot:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Uses the same filter as Wypisz_Sklepy_skrot but returns and sorts by the full
        /// KONH_NAZWA, so a change to which rows count as shops must be made in both methods.
        /// </summary>
        [WebMethod]

        public string Wypisz_Sklepy(string user, string g, string idurzadzenia)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Błąd";
                }
                string z = "Select [KONH_NAZWA] from KONTRAHENCI WHERE KartotekaKH='ks' and konh_activ<>0  order by KONH_NAZWA";
                string[] rt = { "KONH_NAZWA" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, z, rt);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Sklepy:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Lists short names of active own shops, meaning rows with KartotekaKH 'KS' or with
        /// jestsklepStacionarny set in their parameters, optionally leaving out one shop given by
        /// short name.
        /// </summary>
        [WebMethod]
        public string Zwroc_List_SklepowWlasnych(string user, string g, string idurzadzenia, string bezsklepu_skrot)
        {
            // Here the token check receives the method name as a fourth argument and runs outside
            // the try, so an exception from it is not caught by this method.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia,
                "Zwroc_List_SklepowWlasnych"))
            {
                return "Błąd";
            }
            try
            {
                // The inner join drops counterparties with no kontrahenci_parametry row even when
                // KartotekaKH is 'KS', and a counterparty with several parameter rows is returned
                // once per row.
                string z = "Select k.Konh_naz_skrot from KOntrahenci as k inner join kontrahenci_parametry as kp on k.konh_id=kp.konh_id ";
                z += " where k.konh_activ<>0 and (k.kartotekakh='KS' or kp.jestsklepStacionarny<>0) ";
                // An empty bezsklepu_skrot adds no exclusion; for example 'ABC' appends and
                // k.Konh_naz_skrot!='ABC' after zmr.ReplaceAmrykany. A null value throws on Equals
                // inside the try and comes back as Błąd.
                if (!bezsklepu_skrot.Equals(""))
                {
                    z = z + " and k.Konh_naz_skrot!='" + zmr.ReplaceAmrykany(bezsklepu_skrot) + "'";
                }
                // ORDER BY is appended last so it follows the optional exclusion added to the
                // WHERE clause.
                z += " ORDER BY k.Konh_naz_skrot";
                string[] rt = { "Konh_naz_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, z, rt);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_List_SklepowWlasnych:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Lists active counterparties with KartotekaKH 'KO' whose parameters have
        /// jestsklepStacionarny equal to 0, so stationary shops are left out.
        /// </summary>
        [WebMethod]
        public string Zwroc_List_Kontrahentow(string user, string g, string idurzadzenia)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia,
                "Zwroc_List_Kontrahentow"))
            {
                return "Błąd";
            }
            try
            {
                // A counterparty appears once for each parameter row with jestsklepStacionarny=0,
                // and one without any parameter row is excluded by the inner join.
                string z = "Select k.Konh_naz_skrot from KOntrahenci as k inner join kontrahenci_parametry as kp on k.konh_id=kp.konh_id where k.konh_activ<>0 and (k.kartotekakh='KO' ) and kp.jestsklepStacionarny=0 ORDER BY k.Konh_naz_skrot";
                string[] rt = { "Konh_naz_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, z, rt);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_List_Kontrahentow:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns the login names offered for the shop named by Lokalizacja: active, unlocked
        /// UZYTKOWNICY with ActESklep set or named Administrator, plus cashier names tied to that
        /// shop.
        /// </summary>
        [WebMethod]

        public string SYS_ListaUserow(string user, string g, string idurzadzenia, string stanowisko, string Lokalizacja)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            // This method uses IsTokenOkIUbt and refuses with "brak autoryzacji" instead of Błąd,
            // so clients must recognise both refusal texts.
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia,
                "ListaUserow"))
            {
                return "brak autoryzacji";
            }
            // A second guard compares pb1.NIPg with the value from zms.SYS_NIP; the trailing dot
            // makes this refusal distinguishable from the token refusal in the response.
            if (!pb1.NIPg.Equals(zms.SYS_NIP(user, g, idurzadzenia)))
            {
                return "brak autoryzacji.";
            }
            string z = "";
            // The fixed value selects the multi-database branch: each of the four UNION ALL parts
            // reads cashiers from one database whose payer (konh_platnik_kto) is a shop there, and
            // matches that shop to the local shop named by Lokalizacja through konh_kod.
            if (pb1.NIP.Equals("6412035347"))
            {
                // UNION ALL keeps duplicates across parts, so a name found in UZYTKOWNICY and in a
                // cashier table, or in two databases, is listed twice; DISTINCT only removes
                // repeats within one part, and the final ORDER BY sorts the combined rows.
                z = String.Format(@"
                Select nazwisko_uzytkownika  FROM [UZYTKOWNICY] where nazwisko_uzytkownika<>'' and nazwisko_uzytkownika<>'Konwersja' and ACTIVE=-1 
                    and LOCKED=0 and (ActESklep<>0 or nazwisko_uzytkownika='Administrator')  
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
            }
            else
            {
                // Without the fixed value three local sources are merged: users, active
                // Kontrahenci_loginy rows of the shop itself, and cashiers of counterparties whose
                // payer short name equals the shop's short name.
                z = String.Format(@"
                Select nazwisko_uzytkownika  FROM [UZYTKOWNICY] where nazwisko_uzytkownika<>'' and nazwisko_uzytkownika<>'Konwersja' and ACTIVE=-1 
                    and LOCKED=0 and (ActESklep<>0 or nazwisko_uzytkownika='Administrator')  
                
                union all 
                select DISTINCT konh_login as nazwisko_uzytkownika FROM [Kontrahenci_loginy] where active<>0
                and konh_id in (Select sk.KONH_ID from KONTRAHENCI as sk where sk.konh_activ<>0 and sk.KONH_NAZ_SKROT = '{0}')

                union all 
                select DISTINCT NazwiskoIImie as nazwisko_uzytkownika FROM [Kontrahenci_kasyekspedientki] where 
                konh_id in (Select kf.KONH_ID from KONTRAHENCI as kf inner join KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot where kf.konh_activ<>0 and sk.KONH_NAZ_SKROT = '{0}')
                order by nazwisko_uzytkownika
                ", zmr.ReplaceAmrykany(Lokalizacja));
            }
            try
            {
                string[] rt = { "nazwisko_uzytkownika" };
                // This calls SQL_Select_ciag_PZ rather than the _pusta variant used by the list
                // methods, and the empty result is handled just below.
                string zwrot = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, z, rt);
                // An empty list falls back to the single name Administrator, so a client that
                // receives a list has at least one name to choose.
                if (zwrot.Equals(""))
                {
                    zwrot = "Administrator";
                }
                if (zwrot.Equals(""))
                {
                    zwrot = "!pusta!";
                }
                return zwrot;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:ListaUserow" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Clears the login marker of user at shop sklep_skrot in each cashier table the branch
        /// covers, then lets zms.SYS_Wyloguj_prv finish the logout for ActESklep.
        /// </summary>
        [WebMethod]
        public string SYS_Wyloguj(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                string z = "";
                // bc holds g, and the updates only clear ActESklep_z where it equals this value,
                // so logging out under one g leaves a login recorded under another g in place.
                string bc = g;
                // With the fixed value the same update runs against each of the four databases in
                // turn.
                if (pb1.NIP.Equals("6412035347"))
                {
                    //Aktualizacja w bazie fendavan_sklepy-mdb
                    z = String.Format(@"update t set ActESklep_z=''  from [fendavan_sklepy-mdb].dbo.[Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}' and ActESklep_z='{1}'  and konh_id in (Select kf.KONH_ID from [fendavan_sklepy-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_sklepy-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')"
                     , zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(bc), zmr.ReplaceAmrykany(sklep_skrot));
                    // Each database gets its own WykonajUPD call in a fixed order; an exception
                    // stops the remaining calls and is logged as Błąd.
                    pb1.WykonajUPD(user, g, idurzadzenia, z);
                    //Aktualizacja w bazie fendavan_maria-mdb
                    z = String.Format(@"update t set ActESklep_z=''  from [fendavan_maria-mdb].dbo.[Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}' and ActESklep_z='{1}'  and konh_id in (Select kf.KONH_ID from [fendavan_maria-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_maria-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')"
                     , zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(bc), zmr.ReplaceAmrykany(sklep_skrot));
                    pb1.WykonajUPD(user, g, idurzadzenia, z);
                    //Aktualizacja w bazie fendavan_kornelia-mdb
                    z = String.Format(@"update t set ActESklep_z=''  from [fendavan_kornelia-mdb].dbo.[Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}' and ActESklep_z='{1}'  and konh_id in (Select kf.KONH_ID from [fendavan_kornelia-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_kornelia-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')"
                     , zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(bc), zmr.ReplaceAmrykany(sklep_skrot));
                    pb1.WykonajUPD(user, g, idurzadzenia, z);
                    //Aktualizacja w bazie fendavan_max-mdb
                    z = String.Format(@"update t set ActESklep_z=''  from [fendavan_max-mdb].dbo.[Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}' and ActESklep_z='{1}'  and konh_id in (Select kf.KONH_ID from [fendavan_max-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_max-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')"
                   , zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(bc), zmr.ReplaceAmrykany(sklep_skrot));
                    pb1.WykonajUPD(user, g, idurzadzenia, z);
                }
                else
                {
                    // Locally the shop is reached through the payer and then skg on konh_kod, the
                    // same path used by the login update in SYS_CzyLogowanieOk.
                    z = String.Format(@"update t set ActESklep_z=''  from [Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}' and ActESklep_z='{1}'  and konh_id in (Select kf.KONH_ID from KONTRAHENCI as kf inner join KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(bc), zmr.ReplaceAmrykany(sklep_skrot));
                    pb1.WykonajUPD(user, g, idurzadzenia, z);
                    // Kontrahenci_loginy rows belong to the shop record itself, so this update
                    // matches the shop's own konh_id instead of going through payers.
                    string z1 = String.Format(@"update t set ActESklep_z=''  from [Kontrahenci_loginy] as t where konh_login='{0}' and ActESklep_z='{1}'  and konh_id in (Select sk.KONH_ID from KONTRAHENCI as sk where sk.konh_activ <> 0 and sk.KONH_NAZ_SKROT = '{2}')", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(bc), zmr.ReplaceAmrykany(sklep_skrot));
                    pb1.WykonajUPD(user, g, idurzadzenia, z1);
                }
                // Runs only after the table updates; an empty result becomes "!pusta!", so the
                // caller never gets an empty string from this path.
                string zwrot = zms.SYS_Wyloguj_prv(user, g, idurzadzenia, "ActESklep");
                if (zwrot.Equals(""))
                {
                    zwrot = "!pusta!";
                }
                return zwrot;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eSYS_Wyloguj" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Checks a login for shop sklep_skrot in stages: cashier tables first, then, in the local
        /// branch, Kontrahenci_loginy, and last UZYTKOWNICY through zms.SYS_CzyLogowanieOk_prv2. A
        /// match in the first two stages also stores g in ActESklep_z.
        /// </summary>
        [WebMethod]
        public string SYS_CzyLogowanieOk(string user, string g, string idurzadzenia, string sklep_skrot, string stanowisko, string Password)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
            {
                return "Błąd";
            }
            string z = "";
            string bc = g;
            // The four SELECT TOP 1 parts are joined with UNION ALL, so up to four 'ok' rows can
            // come back; only the first value is read below.
            if (pb1.NIP.Equals("6412035347"))
            {
                z = String.Format(@"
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
                ", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(Password), zmr.ReplaceAmrykany(sklep_skrot));

            }
            else
            {
                // A cashier matches when its payer is the shop named by sklep_skrot and both
                // NazwiskoIImie and haslo equal the inputs.
                z = String.Format(@"Select top 1 'ok' as ok FROM [Kontrahenci_kasyekspedientki] where 
                konh_id in (Select kf.KONH_ID from KONTRAHENCI as kf inner join KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot where kf.konh_activ<>0 and sk.KONH_NAZ_SKROT = '{2}')
                and  NazwiskoIImie='{0}' 
                and haslo='{1}' ", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(Password), zmr.ReplaceAmrykany(sklep_skrot));
                string[] rt = { "ok" };
                // This extra run decides which query is kept: when no cashier matches, z is
                // replaced by the Kontrahenci_loginy check, and the query held in z is run again
                // below in either case.
                if (pb1.SQL_Select(user, g, idurzadzenia, z, rt)[0].Equals(""))
                {
                    // Shop logins are checked on konh_login and konh_haslo of rows tied to the
                    // active shop itself.
                    z = String.Format(@"Select top 1 'ok' as ok FROM [Kontrahenci_loginy] where 
                    konh_id in  (Select sk.KONH_ID from KONTRAHENCI as sk where sk.konh_activ <> 0 and sk.KONH_NAZ_SKROT = '{2}')
                    and  konh_login='{0}' 
                    and konh_haslo='{1}' ", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(Password), zmr.ReplaceAmrykany(sklep_skrot));
                }
            }
            try
            {
                string[] rt = { "ok" };
                // Only element 0 of the returned array is read, the ok column of the first row; an
                // empty string is treated as no match.
                string zwrot = pb1.SQL_Select(user, g, idurzadzenia, z, rt)[0];
                if (zwrot.Equals(""))
                {
                    // In this last stage UZYTKOWNICY is searched by name only; the password is
                    // checked by zms.SYS_CzyLogowanieOk_prv2, which receives it along with
                    // stanowisko and the lookup result src[0].
                    z = String.Format(@"Select top 1 'ok' as ok FROM [UZYTKOWNICY] where nazwisko_uzytkownika='{0}'", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(Password));
                    try
                    {
                        string[] rt1 = { "ok" };
                        string[] src = pb1.SQL_Select(user, g, idurzadzenia, z, rt1);
                        string zwr = zms.SYS_CzyLogowanieOk_prv2(user, g, idurzadzenia, stanowisko, Password, "ActESklep", src[0]);
                        if (zwr.Equals(""))
                        {
                            zwr = "!pusta!";
                        }
                        return zwr;
                    }
                    catch (Exception ex)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eSYS_CzyLogowanieOk" + ex.ToString());
                        return "Błąd";
                    }
                }
                try
                {
                    // Only an "ok" result records the login: g, held in bc, is written into
                    // ActESklep_z of the matching cashier rows and, locally, of the shop's login
                    // rows, where SYS_Wyloguj later compares against the same value.
                    if (zwrot.Equals("ok"))
                    {
                        if (pb1.NIP.Equals("6412035347"))
                        {
                            //Aktualizacja w bazie fendavan_sklepy-mdb
                            string z1 = String.Format(@"update t set ActESklep_z='{1}'  from [fendavan_sklepy-mdb].dbo.[Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}' and konh_id in (Select kf.KONH_ID from [fendavan_sklepy-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_sklepy-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(bc), zmr.ReplaceAmrykany(sklep_skrot));
                            pb1.WykonajUPD(user, g, idurzadzenia, z1);
                            //Aktualizacja w bazie fendavan_maria-mdb
                            z1 = String.Format(@"update t set ActESklep_z='{1}'  from [fendavan_maria-mdb].dbo.[Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}' and konh_id in (Select kf.KONH_ID from [fendavan_maria-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_maria-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(bc), zmr.ReplaceAmrykany(sklep_skrot));
                            pb1.WykonajUPD(user, g, idurzadzenia, z1);
                            //Aktualizacja w bazie fendavan_kornelia-mdb
                            z1 = String.Format(@"update t set ActESklep_z='{1}'  from [fendavan_kornelia-mdb].dbo.[Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}' and konh_id in (Select kf.KONH_ID from [fendavan_kornelia-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_kornelia-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(bc), zmr.ReplaceAmrykany(sklep_skrot));
                            pb1.WykonajUPD(user, g, idurzadzenia, z1);
                            //Aktualizacja w bazie fendavan_max-mdb
                            z1 = String.Format(@"update t set ActESklep_z='{1}'  from [fendavan_max-mdb].dbo.[Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}' and konh_id in (Select kf.KONH_ID from [fendavan_max-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_max-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(bc), zmr.ReplaceAmrykany(sklep_skrot));
                            pb1.WykonajUPD(user, g, idurzadzenia, z1);
                        }
                        else
                        {
                            // The cashier row is reached through its payer and then skg on
                            // konh_kod, while the next update matches Kontrahenci_loginy on the
                            // shop's own konh_id.
                            string z1 = String.Format(@"update t set ActESklep_z='{1}'  from [Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}'and konh_id in (Select kf.KONH_ID from KONTRAHENCI as kf inner join KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(bc), zmr.ReplaceAmrykany(sklep_skrot));
                            pb1.WykonajUPD(user, g, idurzadzenia, z1);
                            z1 = String.Format(@"update t set ActESklep_z='{1}'  from [Kontrahenci_loginy] as t where konh_login='{0}'and konh_id in  (Select sk.KONH_ID from KONTRAHENCI as sk where sk.konh_activ <> 0 and sk.KONH_NAZ_SKROT = '{2}')", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(bc), zmr.ReplaceAmrykany(sklep_skrot));
                            pb1.WykonajUPD(user, g, idurzadzenia, z1);
                        }
                    }
                    if (zwrot.Equals(""))
                    {
                        zwrot = "!pusta!";
                    }
                    return zwrot;
                }
                catch (Exception ex)
                {
                    // Failures of the marker updates are logged with the (2) suffix so they can be
                    // told apart from failures of the lookup itself.
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_CzyLogowanieOk(2)" + ex.ToString());
                    return "Błąd";
                }
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eSYS_CzyLogowanieOk" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns USER_ID from UZYTKOWNICY where the name equals Login and haslo equals Password;
        /// user only feeds the token check and helpers, so the checked login can differ from the
        /// caller.
        /// </summary>
        [WebMethod]

        public string SYS_Zaloguj(string user, string g, string idurzadzenia, string Stanowisko, string Login, string Password)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
            {
                return "Błąd";
            }
            string z = @"Select top 1 USER_ID FROM [UZYTKOWNICY] where nazwisko_uzytkownika='" + zmr.ReplaceAmrykany(Login) + "' and haslo='" + zmr.ReplaceAmrykany(Password) + "' ";
            try
            {
                string[] rt = { "USER_ID" };
                string zwrot = pb1.SQL_Select(user, g, idurzadzenia, z, rt)[0];
                if (zwrot.Equals(""))
                {
                    // No match yields "!pusta!" instead of an id, so an empty string is never
                    // returned on success.
                    zwrot = "!pusta!";
                }
                return zwrot;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_Zaloguj" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Marks the shop's open notes as read and returns them: rows with StatusID 0, rodzajid 6
        /// and wiadomosckrotka -2, ordered by date and then id.
        /// </summary>
        [WebMethod]
        public string Notatki_Pobierz_liste(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                // This writes through the error logger on every call, with the shop name, before
                // the token check runs.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Notatki_Pobierz_liste:sklep:" + sklep_skrot);
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Notatki_Pobierz_liste-Błąd:";
                }
                // data_odczytu is set to the server time on each fetch, so it holds the latest
                // read rather than the first. The subquery must return one KONH_ID; two
                // counterparties with the same short name make the statement fail and the call
                // reply with an error.
                string z = String.Format(@"Update KONTRAHENCI_SPRAWY set data_odczytu=getdate() 
                                        Where StatusID=0 and wiadomosckrotka=-2 and rodzajid=6 and id_sklepu = (Select KONH_ID from KONTRAHENCI
                                        WHERE KONH_NAZ_SKROT = '{0}')"
                 , zmr.ReplaceAmrykany(sklep_skrot));
                // The update runs before the select, so the notes returned already carry the new
                // read time in the database.
                pb1.WykonajUPD(user, g, idurzadzenia, z);
                z = String.Format(@"Select KS.OPIS,KS.DATA,ks.id_sprawy,sys_opis_operacji+' ' as sys_opis_operacji from KONTRAHENCI_SPRAWY KS
                inner join KONTRAHENCI K on Ks.id_sklepu = K.KONH_ID
                where K.KONH_NAZ_SKROT = '{0}' and wiadomosckrotka=-2 and rodzajid=6 and StatusID=0 order by KS.DATA,ks.id_sprawy"
                 , zmr.ReplaceAmrykany(sklep_skrot));
                string[] rt = { "OPIS", "Data" , "id_sprawy", "sys_opis_operacji" };
                // The separators '#' and '!@$!' are passed to the helper, so clients must split
                // the reply on exactly these strings.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, z, rt, "#", "!@$!");
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Notatki_Pobierz_liste:" + ex.ToString());
                // Unlike most methods, the error reply here appends the full exception text after
                // the prefix.
                return "Notatki_Pobierz_liste-Błąd:" + ex.ToString();
            }
        }



        /// <summary>
        /// Closes one note by id: StatusID becomes 3 and Data_Set_wykonano gets the server time.
        /// </summary>
        [WebMethod]
        public string Notatki_Ustaw_wykoana(string user, string g, string idurzadzenia, string id_sprawy)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Notatki_UStaw_wykoana-Błąd:";
                }
                // long.Parse makes the id numeric, so '42' gives where id_sprawy=42 while '12a'
                // throws FormatException, which is logged and returned; an id with no matching row
                // updates nothing and still reports OK.
                string z = String.Format(@"Update KONTRAHENCI_SPRAWY set StatusID=3,Data_Set_wykonano=getdate()  Where id_sprawy={0}"
                 , long.Parse(zmr.ReplaceAmrykany(id_sprawy)));
                pb1.WykonajUPD(user, g, idurzadzenia, z);
                return "Notatki_UStaw_wykoana-OK:";
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Pobierz_Notatki_lista:" + ex.ToString());
                return "Notatki_UStaw_wykoana-Błąd:" + ex.ToString();
            }
        }
    }
}
