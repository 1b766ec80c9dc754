/*
 * Serves string-returning service calls that read and write configuration values, register
 * workstations, run a licence-limited login with a per-user session marker, and turn names into
 * database IDs. Nearly all methods take user, g and idurzadzenia, check them through
 * pb1.IsTokenOkIUbt or pb1.IsTokenOkIU, build SQL text, run it through pb1's select or execute
 * helpers, and log through pb1.dologuIU or pb1.dologuBłądIU. Results come back as plain strings: a
 * value, a "Name=value" pair, or a marker such as "Błąd", "Brak", "0" or "-1" that callers must
 * tell apart from real data. Login runs SYS_CzyLogowanieOk_prv or SYS_CzyLogowanieOk_prv2 into
 * SYS_CzyLogowanieOk_prv3, which writes a marker into the {pole}_z column. SYS_CzyZalogowany_prv
 * reads that marker back, SYS_Wyloguj_prv clears it, and SYS_ListaUserow clears the caller's
 * marker before it lists users. The only state the methods share is the pb1 and zmr helper
 * instances created with each ws_sys_procs object.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Web.Security;
using System.Net.Http;
using System.Web;

namespace welrotix
{
    /// <summary>
    /// Holds no per-call state of its own beyond the two helper instances and two version strings,
    /// so each public method stands alone and can be called in any order, apart from the login
    /// sequence described above.
    /// </summary>
    public class ws_sys_procs
    {
        /// <summary>
        /// Created once per ws_sys_procs instance with three fixed arguments. Every token check,
        /// query, update, log entry and connection string in this class goes through this object,
        /// including pb1.NIP, pb1.NIPg, pb1.k1 and pb1.polonczenie_bazadanych.
        /// </summary>
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "sys_procs");
        /// <summary>
        /// Supplies ReplaceAmrykany, which is applied to every caller-supplied text before it is
        /// placed in SQL, plus varlong (text to int), DatS (date to SQL text) and dzieńTyg
        /// (day-of-week code).
        /// </summary>
        Proste zmr = new Proste();
        /// <summary>
        /// Returned unchanged by SYS_Wersja; changing it changes what callers see with no database
        /// involved.
        /// </summary>
        private string wersjaWS = "3.0";
        /// <summary>
        /// Returned unchanged by SYS_WersjaDta as plain text, not as a DateTime.
        /// </summary>
        private string wersjaWSDta = "20.06.2022";


        /// <summary>
        /// Needs no token check. All three parameters are ignored, so any caller gets wersjaWS
        /// back.
        /// </summary>
        public string SYS_Wersja(string user, string g, string idurzadzenia)
        {
            return wersjaWS;
        }

        /// <summary>
        /// Same as SYS_Wersja: no token check and no database access, just the fixed date text.
        /// </summary>
        public string SYS_WersjaDta(string user, string g, string idurzadzenia)
        {
            return wersjaWSDta;
        }

        /// <summary>
        /// Reads one row of NIERUSZAC and returns its version parts joined into one dotted string.
        /// A failed token check returns "Błąd". An empty result and any exception both end in
        /// "Brak", so "Brak" does not tell a caller whether the query failed or found nothing.
        /// </summary>
        public string SYS_NumerWersji(string user, string g, string idurzadzenia)
        {
            try
            {
                // An empty fourth argument is passed here, while SYS_MiesiacProgramu passes its
                // own method name. What IsTokenOkIUbt does with that argument is decided inside
                // pb1.
                if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
                {
                    return "Błąd";
                }
                // The text has no {0} placeholder, so the "" argument to String.Format is ignored.
                // The SQL joins six columns with +; under SQL Server's default settings a NULL in
                // any of them makes the whole expression NULL.
                string sqlpolecenie = String.Format("Select [MiesiacProgramu]+'.'+[NumerWersji]+'.'+NumerKompilacji+'.'+[NumerPodWersji]+'.'+[NumerPodWersjiDOD]+' z dnia '+[Numer_ZDNIA] from [NIERUSZAC] ", "");
                string[] nazwapol2 = { "NumerWersji" };
                string ret = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sqlpolecenie, nazwapol2);
                // The result is logged before the empty check, so an empty read still leaves a
                // "NumerWersji:" line in the log.
                pb1.dologuIU(user, g, idurzadzenia, "NumerWersji:" + ret);
                if (ret != "")
                {
                    return ret;
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_NumerWersji:" + e.ToString());
            }
            // Reached both when the query returned "" and after a logged exception.
            return "Brak";
        }

        /// <summary>
        /// Returns the MiesiacProgramu column of NIERUSZAC. An empty value becomes "!pusta!", and
        /// an exception returns "Błąd". This differs from the neighbouring methods, which fall back
        /// to "Brak".
        /// </summary>
        public string SYS_MiesiacProgramu(string user, string g, string idurzadzenia)
        {
            try
            {
                // Passes its own method name as the fourth argument of the token check, unlike
                // most methods here, which pass "".
                if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, "SYS_MiesiacProgramu"))
                {
                    return "Błąd";
                }
                string sqlpolecenie = String.Format("Select [MiesiacProgramu] from [NIERUSZAC] ", "");
                string[] nazwapol2 = { "MiesiacProgramu" };
                string ret = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sqlpolecenie, nazwapol2);
                pb1.dologuIU(user, g, idurzadzenia, "MiesiacProgramu:" + ret);
                // The "!pusta!" substitution means callers never receive an empty string from a
                // successful read.
                if (ret.Equals(""))
                {
                    ret = "!pusta!";
                }
                return ret;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_MiesiacProgramu:" + e.ToString());
                return "Błąd";
            }

        }

        /// <summary>
        /// Returns the Uprawnienia column of NIERUSZAC, following the same pattern as
        /// SYS_NumerWersji: "Błąd" when the token fails, the value when it is non-empty, "Brak"
        /// otherwise or after a logged exception.
        /// </summary>
        public string SYS_Uprawnien(string user, string g, string idurzadzenia)
        {
            try
            {
                if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
                {
                    return "Błąd";
                }
                string sqlpolecenie = String.Format("Select [Uprawnienia] from [NIERUSZAC] ", "");
                string[] nazwapol2 = { "Uprawnienia" };
                string ret = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sqlpolecenie, nazwapol2);
                pb1.dologuIU(user, g, idurzadzenia, "Uprawnienia:" + ret);
                if (ret != "")
                {
                    return ret;
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_Uprawnien:" + e.ToString());
            }
            return "Brak";
        }

        /// <summary>
        /// Returns the w:NIP setting with every hyphen and space removed, for example "123-456 78
        /// 90" becomes "1234567890". SYS_rodzaj_z_ID_urzadzenia, SYS_ListaUserow2 and the login
        /// methods compare against this value, so its format must stay stable.
        /// </summary>
        public string SYS_NIP(string user, string g, string idurzadzenia)
        {
            try
            {
                if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
                {
                    return "Błąd";
                }
                // "top 1" without ORDER BY means that if several w:NIP rows exist, which one is
                // read is up to the database.
                string sqlpolecenie = String.Format("Select top 1 [wartosc] from [SETUP] where nazwa='w:NIP' ", "");
                string[] nazwapol2 = { "wartosc" };
                string ret = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sqlpolecenie, nazwapol2);
                // Cleanup happens before logging, so the log shows the normalised value.
                ret = ret.Replace("-", "");
                ret = ret.Replace(" ", "");
                pb1.dologuIU(user, g, idurzadzenia, "NIP:" + ret);
                if (ret != "")
                {
                    return ret;
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_NIP:" + e.ToString());
            }
            return "Brak";
        }
        /// <summary>
        /// Returns the w:baza setting with hyphens removed; unlike SYS_NIP, spaces are kept. It
        /// returns "Błąd" on token failure and "Brak" when empty or after an exception.
        /// </summary>
        public string SYS_BAZA(string user, string g, string idurzadzenia)
        {
            try
            {
                if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
                {
                    return "Błąd";
                }
                string sqlpolecenie = String.Format("Select [wartosc] from [SETUP] where nazwa='w:baza' ", "");
                string[] nazwapol2 = { "wartosc" };
                string ret = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sqlpolecenie, nazwapol2);
                ret = ret.Replace("-", "");
                pb1.dologuIU(user, g, idurzadzenia, "baza:" + ret);
                if (ret != "")
                {
                    return ret;
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_BAZA:" + e.ToString());
            }
            return "Brak";
        }

        /// <summary>
        /// Returns a device type code for idurzadzenia. It first reads wagaRodzaj from s_wagi; when
        /// that is empty it derives a code from the company NIP, and it falls back to "0". This
        /// method does not check the token itself; only the nested SYS_NIP call does.
        /// </summary>
        public string SYS_rodzaj_z_ID_urzadzenia(string user, string g, string idurzadzenia)
        {
            string sqlpolecenie;
            string ret = "";
            string defsql = "eskelp";
            // An empty device id becomes "0" before it is used in logging and in the lookup, so
            // the WHERE clause never compares against an empty value.
            if (idurzadzenia.Equals(""))
                idurzadzenia = "0";
            pb1.dologuIU(user, g, idurzadzenia, "sys_procs_rodzaj_z_ID_urzadzenia:" + idurzadzenia);

            pb1.dologuIU(user, g, idurzadzenia, "sys_procs_rodzaj_z_ID_urzadzenia:" + idurzadzenia);

            // Both branches run the same lookup and the same NIP fallback. They differ only in
            // whether IDwagi is compared with the bare text or with a quoted string.
            if (defsql.Equals("esklep"))
            {
                sqlpolecenie = String.Format("Select top 1 wagaRodzaj from s_wagi where IDwagi=" + zmr.ReplaceAmrykany(idurzadzenia), "");
                try
                {
                    String[] nazwapol2 = { "wagaRodzaj" };
                    // SQL_Select returns an array and [0] is the first requested column. If the
                    // array has no element, the IndexOutOfRangeException lands in the catch below
                    // and the result becomes "0".
                    ret = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2)[0];
                    if (ret.Equals(""))
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "sys_procs_rodzaj_z_ID_urzadzenia2:" + ret);
                        // SYS_NIP performs its own token check and may return "Błąd" or "Brak".
                        // Neither matches any of the fixed values below, so in that case ret stays
                        // empty and ends as "0".
                        string nip = SYS_NIP(user, g, idurzadzenia);
                        // The first test reads pb1.NIP, and every later test reads the local nip
                        // returned by SYS_NIP. The chain stops at the first match, so the order
                        // decides the result when a value appears twice.
                        if (pb1.NIP.Equals("5751893745"))
                            ret = "2";
                        else if (nip.Equals("9441860268") || nip.Equals("9442182089"))
                            ret = "9";
                        else if (nip.Equals("6472543917"))
                            ret = "6";
                        else if (nip.Equals("1") || nip.Equals("1"))
                            ret = "7";
                        else if (nip.Equals("233"))
                            ret = "6";
                        else if (nip.Equals("7561724880") || nip.Equals("7531009753") || nip.Equals("6881265829"))
                            ret = "5";
                        else if (nip.Equals("6570077942"))
                            ret = "4";
                        else if (nip.Equals("6570387909"))
                            ret = "3";
                        else if (nip.Equals("6561932187"))
                            ret = "1";
                        else if (nip.Equals("6270015196"))
                            ret = "1";

                        // Logs the code chosen by the NIP table, which may still be empty at this
                        // point.
                        pb1.dologuIU(user, g, idurzadzenia, "sys_procs_rodzaj_z_ID_urzadzenia3:" + ret);
                    }
                    // Guarantees a non-empty numeric-looking answer: no device row and no NIP
                    // match both give "0".
                    if (ret.Equals(""))
                        ret = "0";
                }
                catch (Exception e)
                {
                    // An error in the lookup or in the NIP fallback is logged and reported as "0",
                    // the same answer as "no type found".
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:sys_procs_rodzaj_z_ID_urzadzenia:" + e.ToString());
                    ret = "0";
                }
            }
            else
            {
                // Quoted variant of the same lookup; the device id text goes between single quotes
                // after ReplaceAmrykany.
                sqlpolecenie = String.Format("Select top 1 wagaRodzaj from s_wagi where IDwagi='" + zmr.ReplaceAmrykany(idurzadzenia) + "'", "");

                try
                {
                    String[] nazwapol2 = { "wagaRodzaj" };
                    // Same indexing rule as the other branch: a missing element throws and is
                    // turned into "0" by the catch.
                    ret = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2)[0];
                    if (ret.Equals(""))
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "sys_procs_rodzaj_z_ID_urzadzenia2:" + ret);
                        // Same NIP fallback as the other branch; "Błąd" or "Brak" from SYS_NIP
                        // falls through every test.
                        string nip = SYS_NIP(user, g, idurzadzenia);
                        if (pb1.NIP.Equals("5751893745"))
                            ret = "2";
                        else if (nip.Equals("9441860268") || nip.Equals("9442182089"))
                            ret = "9";
                        else if (nip.Equals("6472543917"))
                            ret = "6";
                        else if (nip.Equals("1") || nip.Equals("1"))
                            ret = "7";
                        else if (nip.Equals("233"))
                            ret = "6";
                        else if (nip.Equals("7561724880") || nip.Equals("7531009753") || nip.Equals("6881265829"))
                            ret = "5";
                        else if (nip.Equals("6570077942"))
                            ret = "4";
                        else if (nip.Equals("6570387909"))
                            ret = "3";
                        else if (nip.Equals("6561932187"))
                            ret = "1";
                        else if (nip.Equals("6270015196"))
                            ret = "1";

                        // Logs the code chosen by the NIP table before the empty check below.
                        pb1.dologuIU(user, g, idurzadzenia, "sys_procs_rodzaj_z_ID_urzadzenia3:" + ret);
                    }
                    // Empty after both the device lookup and the NIP table means "0".
                    if (ret.Equals(""))
                        ret = "0";
                }
                catch (Exception e)
                {
                    // Any exception here yields "0", just as in the other branch.
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:sys_procs_rodzaj_z_ID_urzadzenia:" + e.ToString());
                    ret = "0";
                }
            }
            return ret;
        }

        /// <summary>
        /// Reads a program-wide setting (Setup rows with user_id=0) and returns the bare value,
        /// while SYS_Setup_Progr_READ returns "Name=value". Failures still come back as
        /// "Name=Błąd", so a caller must check for that suffix. For example, name "X" stored as "5"
        /// returns "5", and a failed read returns "X=Błąd".
        /// </summary>
        public string SYS_Setup_Progr_READ_bezzm(string user, string g, string idurzadzenia, string NazwaZmiennej)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
            // Fixing user_id=0 keeps per-user rows in Setup out of this read.
            string sqlpolecenie = String.Format("select top 1 [Wartosc] from [Setup] where user_id=0 and [nazwa]='" + zmr.ReplaceAmrykany(NazwaZmiennej) + "'", "");
            try
            {
                string[] nazwapol2 = { "Wartosc" };
                // Whatever SQL_Select puts first is returned as is, including an empty string when
                // it reports no value.
                return pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2)[0];
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_Setup_Progr_READ" + e1.ToString());

                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
        }

        /// <summary>
        /// Reads one value from Setup_zm by name. Unlike the other readers, both token failure and
        /// exceptions return a bare "Błąd" with no name prefix, so a stored value of "Błąd" cannot
        /// be told apart from an error.
        /// </summary>
        public string SYS_Setup_zm_Progr_READ(string user, string g, string idurzadzenia, string NazwaZmiennej)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return "Błąd";
            }
            // Setup_zm has no user_id filter here, so the name alone picks the row.
            string sqlpolecenie = String.Format("select top 1 [Wartosc] from [Setup_zm] where [nazwa]='" + zmr.ReplaceAmrykany(NazwaZmiennej) + "'", "");
            try
            {
                string[] nazwapol2 = { "Wartosc" };
                return pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2)[0];
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_Setup_zm_Progr_READ" + e1.ToString());

                return "Błąd";
            }
        }
        /// <summary>
        /// Reads a date setting from SETUP_ZM_DTA as text. Style 120 in CONVERT gives "yyyy-mm-dd
        /// hh:mi:ss", and substring 1..10 keeps only "yyyy-mm-dd", so the time part is dropped.
        /// </summary>
        public string SYS_Setup_zm_Progr_READ_DTA(string user, string g, string idurzadzenia, string NazwaZmiennej)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
            // The column is aliased "data" so it matches the name requested in nazwapol2 below.
            string sqlpolecenie = String.Format("select top 1 substring(convert(nvarchar,[Wartosc],120),1,10) as data from [SETUP_ZM_DTA] where [nazwa]='" + zmr.ReplaceAmrykany(NazwaZmiennej) + "'", "");
            try
            {
                string[] nazwapol2 = { "data" };
                string[] ret;
                ret = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2);
                // Returns the first array element; a missing element throws and becomes
                // "Name=Błąd" through the catch.
                return ret[0];
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_Setup_zm_Progr_READ_DTA" + e1.ToString());

                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
        }
        /// <summary>
        /// Stores a date under NazwaZmiennej in Setup_zm_dta by running an insert and then an
        /// update. A new name gets its row from the insert, and the update then sets Wartosc and
        /// data_operacji on every row with that name. The results of both calls are ignored, and
        /// the fixed success text is returned after a passed token check whatever the database did.
        /// </summary>
        public string SYS_Setup_zm_Progr_SAVE_DTA(string user, string g, string idurzadzenia, string NazwaZmiennej, DateTime data)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
            // DatS output goes into {1} without quotes, so DatS must produce a complete SQL
            // expression (literal or function call) for the date.
            string sqlpolecenie = String.Format("Insert into [Setup_zm_dta](Nazwa,Wartosc) Values('{0}',{1})", zmr.ReplaceAmrykany(NazwaZmiennej), zmr.DatS(user, g, idurzadzenia, data));
            pb1.WykonajIIN(user, g, idurzadzenia, sqlpolecenie);
            // The update matches on name only, so if several rows share the name, all of them
            // receive the new date.
            string sqlpolecenie2 = String.Format("update t set Wartosc={1},data_operacji=getdate()  from [Setup_zm_dta] as t where nazwa='{0}'", zmr.ReplaceAmrykany(NazwaZmiennej), zmr.DatS(user, g, idurzadzenia, data));
            pb1.WykonajUPD(user, g, idurzadzenia, sqlpolecenie2);
            return "SYS_Setup_zm_Progr_SAVE_DTA-OK:";
        }

        /// <summary>
        /// Same insert-then-update pattern as SYS_Setup_zm_Progr_SAVE_DTA, but the stored time is
        /// the database server's getdate(), not a value sent by the caller.
        /// </summary>
        public string SYS_Setup_zm_Progr_SAVE_DTA_now(string user, string g, string idurzadzenia, string NazwaZmiennej)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
            // getdate() is evaluated separately in the insert and in the update, so the final
            // Wartosc comes from the update's evaluation.
            string sqlpolecenie = String.Format("Insert into [Setup_zm_dta](Nazwa,Wartosc) Values('{0}',getdate())", zmr.ReplaceAmrykany(NazwaZmiennej));
            pb1.WykonajIIN(user, g, idurzadzenia, sqlpolecenie);
            string sqlpolecenie2 = String.Format("update t set Wartosc=getdate(),data_operacji=getdate()  from [Setup_zm_dta] as t where nazwa='{0}'", zmr.ReplaceAmrykany(NazwaZmiennej));
            pb1.WykonajUPD(user, g, idurzadzenia, sqlpolecenie2);
            return "SYS_Setup_zm_Progr_SAVE_DTA-OK:";
        }

        /// <summary>
        /// Text counterpart of the date savers: it inserts into Setup_zm, then updates Wartosc and
        /// data_operacji for every row with that name. It returns "SYS_Setup_zm_Progr_SAVE-OK:"
        /// regardless of what WykonajIIN and WykonajUPD did.
        /// </summary>
        public string SYS_Setup_zm_Progr_SAVE(string user, string g, string idurzadzenia, string NazwaZmiennej, string Wartosc)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
            // Both the name and the value go through ReplaceAmrykany and are placed between single
            // quotes.
            string sqlpolecenie = String.Format("Insert into [Setup_zm](Nazwa,Wartosc) Values('{0}','{1}')", zmr.ReplaceAmrykany(NazwaZmiennej), zmr.ReplaceAmrykany(Wartosc));
            pb1.WykonajIIN(user, g, idurzadzenia, sqlpolecenie);
            string sqlpolecenie2 = String.Format("update t set Wartosc='{1}',data_operacji=getdate()  from [Setup_zm] as t where nazwa='{0}'", zmr.ReplaceAmrykany(NazwaZmiennej), zmr.ReplaceAmrykany(Wartosc));
            pb1.WykonajUPD(user, g, idurzadzenia, sqlpolecenie2);
            return "SYS_Setup_zm_Progr_SAVE-OK:";
        }
        /// <summary>
        /// Reads a per-user setting from uzytkownicy_setup for the numeric user id lid and returns
        /// "Name=value". For example, lid 5 and name "A" stored as "1" give "A=1"; an error gives
        /// "A=Błąd".
        /// </summary>
        public string SYS_Setup_uzytkownia_READ_ID(string user, string g, string idurzadzenia, int lid, string NazwaZmiennej)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
            // lid is an int, so Convert.ToString yields digits only and is placed unquoted.
            string sqlpolecenie = String.Format("select top 1 [Wartosc] from [uzytkownicy_setup] where user_id=" + Convert.ToString(lid) + " and  [nazwa]='" + zmr.ReplaceAmrykany(NazwaZmiennej) + "'", "");
            try
            {
                string[] nazwapol2 = { "Wartosc" };
                string[] ret;
                ret = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2);
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=" + ret[0];
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_Setup_uzytkownia_READ_ID" + e1.ToString());
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
        }
        /// <summary>
        /// Like SYS_Setup_uzytkownia_READ_ID, but the user id is resolved from the calling user's
        /// name through a subquery on UZYTKOWNICY. If no user has that name, the subquery yields
        /// NULL, user_id=NULL matches no row, and the result is whatever SQL_Select reports for no
        /// row.
        /// </summary>
        public string SYS_Setup_uzytkownia_READ(string user, string g, string idurzadzenia, string NazwaZmiennej)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
            // In this format string {0} is the setting name and {1} is the user name, the reverse
            // of the argument order in several other methods.
            string sqlpolecenie = String.Format("select top 1 uzytkownicy_setup.[Wartosc] from [uzytkownicy_setup] where uzytkownicy_setup.user_id=(select top 1 [UZYTKOWNICY].user_id FROM [UZYTKOWNICY] where [UZYTKOWNICY].nazwisko_uzytkownika='{1}') and  uzytkownicy_setup.[nazwa]='{0}'", zmr.ReplaceAmrykany(NazwaZmiennej), zmr.ReplaceAmrykany(user));
            try
            {
                string[] nazwapol2 = { "Wartosc" };
                string[] ret;
                ret = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2);
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=" + ret[0];
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_Setup_uzytkownia_READ" + e1.ToString());
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
        }

        /// <summary>
        /// Same query as SYS_Setup_uzytkownia_READ, but a success returns the bare value. Errors
        /// still return "Name=Błąd" and are logged under the SYS_Setup_uzytkownia_READ tag.
        /// </summary>
        public string SYS_Setup_uzytkownia_READ_BN(string user, string g, string idurzadzenia, string NazwaZmiennej)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
            string sqlpolecenie = String.Format("select top 1 uzytkownicy_setup.[Wartosc] from [uzytkownicy_setup] where uzytkownicy_setup.user_id=(select top 1 [UZYTKOWNICY].user_id FROM [UZYTKOWNICY] where [UZYTKOWNICY].nazwisko_uzytkownika='{1}') and  uzytkownicy_setup.[nazwa]='{0}'", zmr.ReplaceAmrykany(NazwaZmiennej), zmr.ReplaceAmrykany(user));
            try
            {
                string[] nazwapol2 = { "Wartosc" };
                string[] ret;
                ret = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2);
                // No name prefix here, unlike the sibling reader, so callers parse the result
                // differently.
                return ret[0];
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_Setup_uzytkownia_READ" + e1.ToString());
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
        }

        /// <summary>
        /// Reads a per-user variable from SETUP_ZM_UZYTKOWNICY by numeric user id lid and name,
        /// returning "Name=value" or "Name=Błąd".
        /// </summary>
        public string SYS_Setup_zm_uzytkownia_READ(string user, string g, string idurzadzenia, int lid, string NazwaZmiennej)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
            string sqlpolecenie = String.Format("select top 1 [Wartosc] from [SETUP_ZM_UZYTKOWNICY] where user_id=" + Convert.ToString(lid) + " and  [nazwa]='" + zmr.ReplaceAmrykany(NazwaZmiennej) + "'", "");
            try
            {
                string[] nazwapol2 = { "Wartosc" };
                string[] ret;
                ret = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2);
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=" + ret[0];
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_Setup_zm_uzytkownia_READ" + e1.ToString());
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
        }

        /// <summary>
        /// Saves a per-user variable. It first checks whether the row exists: if so, it runs a
        /// parameterised update; if not, it deliberately throws so the catch can insert a new row.
        /// For example, lid 5, name "A", value "1" returns "A=1" after either path, and "A=Błąd"
        /// only when the insert also fails.
        /// </summary>
        public string SYS_Setup_zm_uzytownika_SAVE(string user, string g, string idurzadzenia, int lid, string NazwaZmiennej, string Wartosc)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
            string sqlpolecenie = String.Format("select top 1 Nazwa,[Wartosc],user_id from [SETUP_ZM_UZYTKOWNICY] where user_id=" + Convert.ToString(lid) + " and [nazwa]='" + zmr.ReplaceAmrykany(NazwaZmiennej) + "'", "");
            try
            {
                // Only the Nazwa column is requested from the three selected; an empty Nazwa is
                // the sign that no row exists.
                string[] nazwapol2 = { "Nazwa" };
                string[] ret;
                ret = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2);
                // This throw is the normal route for a new variable, not only for errors; it sends
                // control to the insert in the catch.
                if (ret[0].Equals("")) throw new Exception("Brak zmiennej " + NazwaZmiennej);
                // This update opens its own SqlConnection from pb1.polonczenie_bazadanych instead
                // of going through pb1's helpers. The using blocks dispose the command and
                // connection even if ExecuteNonQuery throws.
                using (SqlConnection con = new SqlConnection(pb1.polonczenie_bazadanych))
                using (SqlCommand cmd = new SqlCommand("update t set [Wartosc]=@wartosc from [SETUP_ZM_UZYTKOWNICY] as t where user_id=@id and [nazwa]=@nazwa", con))
                {
                    // Values are bound as parameters here, but ReplaceAmrykany is still applied
                    // first so the stored text matches what the string-built SELECT compares
                    // against.
                    cmd.Parameters.AddWithValue("@wartosc", zmr.ReplaceAmrykany(Wartosc));
                    cmd.Parameters.AddWithValue("@id", lid);
                    cmd.Parameters.AddWithValue("@nazwa", zmr.ReplaceAmrykany(NazwaZmiennej));
                    con.Open();
                    cmd.ExecuteNonQuery();
                }
                // Returns the name and value as sent, not read back from the database.
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=" + zmr.ReplaceAmrykany(Wartosc);
            }
            catch (Exception e)
            {
                // Reached for a missing row and for any other exception in the try, including a
                // failed update. In both cases an insert is attempted, and lid is written as a
                // quoted string into user_id.
                string sqlpolecenie2 = String.Format("Insert into [SETUP_ZM_UZYTKOWNICY](Nazwa,Wartosc,user_id) Values('{0}','{1}','{2}')", zmr.ReplaceAmrykany(NazwaZmiennej), zmr.ReplaceAmrykany(Wartosc), lid);
                // Success is recognised only by the exact text "wykonano" from WykonajIIN; any
                // other result falls through to logging the original exception.
                if (pb1.WykonajIIN(user, g, idurzadzenia, sqlpolecenie2).Equals("wykonano")) return zmr.ReplaceAmrykany(NazwaZmiennej) + "=" + zmr.ReplaceAmrykany(Wartosc);
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_Setup_zm_uzytownika_SAVE" + e.ToString());
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
        }

        /// <summary>
        /// Reads a per-workstation setting from Setup_stanowisko for the numeric station id and
        /// returns "Name=value" or "Name=Błąd".
        /// </summary>
        public string SYS_Setup_stanowisko_READ(string user, string g, string idurzadzenia
                         , int stanowisko, string NazwaZmiennej)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
            string sqlpolecenie = String.Format("select top 1 [Wartosc] from [Setup_stanowisko] where stan=" + Convert.ToString(stanowisko) + " and  [nazwa]='" + zmr.ReplaceAmrykany(NazwaZmiennej) + "'", "");
            try
            {
                string[] nazwapol2 = { "Wartosc" };
                string[] ret;
                ret = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2);
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=" + ret[0];
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_Setup_stanowisko_READ" + e1.ToString());
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
        }

        /// <summary>
        /// Same as SYS_Setup_stanowisko_READ but reads the Setup_zm_stanowisko table.
        /// </summary>
        public string SYS_Setup_zm_stanowisko_READ(string user, string g, string idurzadzenia, int stanowisko, string NazwaZmiennej)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
            string sqlpolecenie = String.Format("select top 1 [Wartosc] from [Setup_zm_stanowisko] where stan=" + Convert.ToString(stanowisko) + " and  [nazwa]='" + zmr.ReplaceAmrykany(NazwaZmiennej) + "'", "");
            try
            {
                string[] nazwapol2 = { "Wartosc" };
                string[] ret;
                ret = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2);
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=" + ret[0];
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_Setup_zm_stanowisko_READ" + e1.ToString());
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
        }

        /// <summary>
        /// Workstation counterpart of SYS_Setup_zm_uzytownika_SAVE: it looks for an existing row,
        /// updates it with parameters if found, and otherwise throws on purpose so the catch
        /// inserts one. The result is "Name=Wartosc" on success and "Name=Błąd" when both paths
        /// fail.
        /// </summary>
        public string SYS_Setup_zm_stanowisko_SAVE(string user, string g, string idurzadzenia, int stanowisko, string NazwaZmiennej, string Wartosc)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
            string sqlpolecenie = String.Format("select top 1 Nazwa,[Wartosc],stan from [Setup_zm_stanowisko] where stan=" + Convert.ToString(stanowisko) + " and [nazwa]='" + zmr.ReplaceAmrykany(NazwaZmiennej) + "'", "");
            try
            {
                string[] nazwapol2 = { "Nazwa" };
                string[] ret;
                ret = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2);
                // An empty Nazwa means no row for this station and name; the throw routes control
                // to the insert.
                if (ret[0].Equals("")) throw new Exception("Brak zmiennej " + NazwaZmiennej);
                // Runs on a separately opened connection, disposed by the using blocks.
                using (SqlConnection con = new SqlConnection(pb1.polonczenie_bazadanych))
                using (SqlCommand cmd = new SqlCommand("update t set [Wartosc]=@wartosc from [Setup_zm_stanowisko] as t where stan=@id and [nazwa]=@nazwa", con))
                {
                    cmd.Parameters.AddWithValue("@wartosc", zmr.ReplaceAmrykany(Wartosc));
                    cmd.Parameters.AddWithValue("@id", stanowisko);
                    cmd.Parameters.AddWithValue("@nazwa", zmr.ReplaceAmrykany(NazwaZmiennej));
                    con.Open();
                    cmd.ExecuteNonQuery();
                }
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=" + zmr.ReplaceAmrykany(Wartosc);
            }
            catch (Exception e)
            {
                // Any exception in the try, not only a missing row, leads here, so a failed update
                // is followed by an insert attempt.
                string sqlpolecenie2 = String.Format("Insert into [Setup_zm_stanowisko](Nazwa,Wartosc,stan) Values('{0}','{1}','{2}')", zmr.ReplaceAmrykany(NazwaZmiennej), zmr.ReplaceAmrykany(Wartosc), stanowisko);
                if (pb1.WykonajIIN(user, g, idurzadzenia, sqlpolecenie2).Equals("wykonano")) return zmr.ReplaceAmrykany(NazwaZmiennej) + "=" + zmr.ReplaceAmrykany(Wartosc);
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_Setup_zm_stanowisko_SAVE" + e.ToString());
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
        }

        /// <summary>
        /// Returns the Stanowiska id for a computer name plus system login, registering a new row
        /// when the lookup throws. A new row gets an id2 one greater than the larger of max(id) and
        /// max(id2). It is then read back by the same key; any failure during registration returns
        /// "Błąd".
        /// </summary>
        public string SYS_Stanowisko(string user, string g, string idurzadzenia, string KomputerName, string systemlogin)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return "Błąd";
            }
            string sqlpolecenie = String.Format("select top 1 id from [Stanowiska] where komp='" + zmr.ReplaceAmrykany(KomputerName) + "' AND WUSER='" + zmr.ReplaceAmrykany(systemlogin) + "'", "");
            try
            {
                string[] nazwapol2 = { "id" };
                // Any exception from this lookup, including a missing array element, starts the
                // registration path below.
                return pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2)[0];
            }
            catch
            {
                // Both maxima are taken so the new id2 stays above every existing id and id2
                // value.
                string sqlpolecenie1 = String.Format("select top 1 max(id) AS  id  from [Stanowiska]", "");
                string sqlpolecenie2 = String.Format("select top 1 max(id2) AS id2 from [Stanowiska]", "");
                try
                {
                    string[] nazwapol2 = { "id" };
                    string[] id = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie1, nazwapol2);
                    int idL = zmr.varlong(id[0]);
                    string[] nazwapol22 = { "id2" };
                    string[] id2 = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie2, nazwapol22);
                    int id2L = zmr.varlong(id2[0]);

                    int idLmax = 0;
                    // For example, max(id)=7 and max(id2)=9 give idLmax=10; with max(id)=12 and
                    // max(id2)=9 it is 13.
                    if (idL > id2L) { idLmax = idL + 1; } else { idLmax = id2L + 1; }

                    // The insert does not set id itself; the re-select below reads back whatever
                    // id the database assigned to the new row.
                    string sqlpolecenieIIN = String.Format("Insert into [stanowiska](komp,WUSER,id2) Values('{0}','{1}','{2}')", zmr.ReplaceAmrykany(KomputerName), zmr.ReplaceAmrykany(systemlogin), idLmax);
                    // The result of the insert is not checked; if it failed, the re-select below
                    // is what reports the problem.
                    pb1.WykonajIIN(user, g, idurzadzenia, sqlpolecenieIIN);
                    string sqlpolecenie3 = String.Format("select top 1 id from [Stanowiska] where komp='" + zmr.ReplaceAmrykany(KomputerName) + "' AND WUSER='" + zmr.ReplaceAmrykany(systemlogin) + "'", "");
                    try
                    {
                        string[] nazwapol23 = { "id" };
                        // Returns the id found by the same komp and WUSER filter used at the
                        // start.
                        return pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie3, nazwapol23)[0];
                    }
                    catch (Exception e)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_Stanowisko_1" + e.ToString());
                        return "Błąd";
                    }
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_Stanowisko_2" + e.ToString());
                    return "Błąd";
                }
            }
        }

        /// <summary>
        /// Reads a program-wide Setup value (user_id=0) and returns "Name=value"; token failure and
        /// exceptions return "Name=Błąd". SYS_Setup_Progr_READ_bezzm runs the same query but
        /// returns the bare value.
        /// </summary>
        public string SYS_Setup_Progr_READ(string user, string g, string idurzadzenia, string NazwaZmiennej)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
            string sqlpolecenie = String.Format("select top 1 [Wartosc] from [Setup] where user_id=0 and [nazwa]='" + zmr.ReplaceAmrykany(NazwaZmiennej) + "'", "");

            try
            {
                string[] nazwapol2 = { "Wartosc" };
                string[] ret;
                ret = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2);
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=" + ret[0];
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_Setup_Progr_READ" + e1.ToString());

                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
        }

        /// <summary>
        /// Lists active, unlocked users who may use the area named by pole, with Administrator
        /// always included. Before querying, it logs the caller out of that area through
        /// SYS_Wyloguj_prv and ignores the result. Users are ordered by their {pole}_z_dta
        /// timestamp, newest first, then by name. A failed token check returns "brak autoryzacji".
        /// </summary>
        public string SYS_ListaUserow(string user, string g, string idurzadzenia, string stanowisko, string Lokalizacja, string pole)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, "SYS_ListaUserow"))
            {
                return "brak autoryzacji";
            }

            // Clearing the caller's own marker first means the caller's earlier session for pole
            // does not stay held while the list is shown.
            SYS_Wyloguj_prv(user, g, idurzadzenia, pole);

            try
            {
                // NazwaSql wraps pole as a bracketed identifier, for example pole "abc" gives
                // [abc] in the filter and [abc_z_dta] in the ORDER BY.
                string sqlpolecenie = String.Format(
                    @"
                        Select nazwisko_uzytkownika 
                        FROM [UZYTKOWNICY] 
                        where nazwisko_uzytkownika<>'' 
                          and nazwisko_uzytkownika<>'Konwersja' 
                          and ACTIVE=-1 
                          and LOCKED=0 
                          and ({0}<>0 or nazwisko_uzytkownika='Administrator')  
                          order by {1} desc,nazwisko_uzytkownika", NazwaSql(pole), NazwaSql(pole + "_z_dta")
                );
                string[] nazwapol2 = { "nazwisko_uzytkownika" };
                // The _pusta variant of the joining helper formats the user names into one string
                // for the caller.
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sqlpolecenie, nazwapol2);
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_ListaUserow" + e1.ToString());

                return "Błąd";
            }
        }

        /// <summary>
        /// Lists active, unlocked users whose branch symbol is empty, NULL or equal to Lokalizacja
        /// and who are not WebTylko=-1, with Administrator always listed. Two gates come first: a
        /// token check under the "SYS_ListaUserow" key, then pb1.NIPg must equal the normalised
        /// SYS_NIP value. A NIP mismatch returns "brak autoryzacji." with a trailing dot, so
        /// callers can tell the two refusals apart.
        /// </summary>
        public string SYS_ListaUserow2(string user, string g, string idurzadzenia, string stanowisko, string Lokalizacja)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, "SYS_ListaUserow"))
            {
                return "brak autoryzacji";
            }
            // SYS_NIP returns "Błąd" or "Brak" when it fails, and those values fail this
            // comparison, so the method refuses.
            if (!pb1.NIPg.Equals(SYS_NIP(user, g, idurzadzenia)))
            {
                return "brak autoryzacji.";
            }

            string sqlpolecenie = String.Format(@"
                Select nazwisko_uzytkownika  
                FROM [UZYTKOWNICY] 
                where nazwisko_uzytkownika<>'' 
                  and nazwisko_uzytkownika<>'Konwersja' 
                  and ACTIVE=-1 
                  and LOCKED=0 
                  and (((SymbolOddzialu='' or SymbolOddzialu is null or SymbolOddzialu='" + zmr.ReplaceAmrykany(Lokalizacja) + @"') and WebTylko<>-1)  or nazwisko_uzytkownika='Administrator') 
                 order by nazwisko_uzytkownika", "");
            try
            {
                string[] nazwapol2 = { "nazwisko_uzytkownika" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sqlpolecenie, nazwapol2);
            }
            catch (Exception e1)
            {
                // Errors are logged under the eWydawka_ListaUserow tag, not this method's name.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eWydawka_ListaUserow" + e1.ToString());

                return "Błąd";
            }
        }

        /// <summary>
        /// First step of login: checks the password, then hands a verdict ("ok" or "") to
        /// SYS_CzyLogowanieOk_prv3, passing idurzadzenia as the station. The password matches when
        /// the value of the column named by pole for this active, unlocked user equals Password
        /// exactly. Otherwise the user "administrator" (case-insensitive) is accepted when
        /// pb1.k1.HasloAdministratora is non-empty and equals Password.
        /// </summary>
        public string SYS_CzyLogowanieOk_prv(string user, string g, string idurzadzenia, string Password, string pole)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, "SYS_CzyLogowanieOk_prv"))
            {
                return "brak autoryzacji";
            }
            if (!pb1.NIPg.Equals(SYS_NIP(user, g, idurzadzenia)))
            {
                return "brak autoryzacji.";
            }

            // {1} (the password) is not used in this SQL; the password is compared in C# below.
            // {2} is the pole column, which must be non-zero for a row to be returned.
            String sqlpolecenie = String.Format(@"
                  Select top 1 {2} as ok 
                  FROM [UZYTKOWNICY] 
                  where nazwisko_uzytkownika='{0}' 
                    AND nazwisko_uzytkownika<>'' 
                    and nazwisko_uzytkownika<>'Konwersja' 
                    and ACTIVE=-1 
                    and LOCKED=0 
                    and {2}<>0", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(Password), zmr.ReplaceAmrykany(pole));
            try
            {
                String[] nazwapol2 = { "ok" };
                // The Silent select variant is used here and in SYS_CzyLogowanieOk_prv3.
                String[] mm = pb1.SQL_SelectSilent(user, g, idurzadzenia, sqlpolecenie, nazwapol2);
                string ok = "";
                // A missing array element throws and is reported as "Błąd" by the catch, instead
                // of going on to prv3 with an empty verdict.
                if (mm[0].Equals(Password))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "SYS_CzyLogowanieOk:Hasło Zgodne");
                    ok = "ok";
                }
                else if (zmr.ReplaceAmrykany(user).ToLower().Equals("administrator") && !pb1.k1.HasloAdministratora.Equals("") && Password.Equals(pb1.k1.HasloAdministratora))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "SYS_CzyLogowanieOk:Administrator OK");
                    ok = "ok";
                }
                // An empty ok makes prv3 answer "błędne hasło lub użytkownik", so the password
                // result reaches the caller only through prv3.
                return SYS_CzyLogowanieOk_prv3(user, g, idurzadzenia, idurzadzenia, Password, pole, ok);
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_CzyLogowanieOk" + e1.ToString());

                return "Błąd";
            }
        }

        /// <summary>
        /// Encodes text as UTF-8 bytes and then Base64, for example "ab" becomes "YWI=". A null
        /// argument makes GetBytes throw.
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Reverse of Base64Encode. Input that is not valid Base64 throws FormatException, which in
        /// SYS_CzyLogowanieOk_prv3 is caught as a general error.
        /// </summary>
        public static string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// Runs the same token (under the "SYS_ListaUserow" key) and NIP gates as
        /// SYS_CzyLogowanieOk_prv, but takes the verdict odp and the station from the caller
        /// instead of checking a password, then hands over to prv3.
        /// </summary>
        public string SYS_CzyLogowanieOk_prv2(string user, string g, string idurzadzenia, string stanowisko, string Password, string pole, string odp)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, "SYS_ListaUserow"))
            {
                return "brak autoryzacji";
            }
            if (!pb1.NIPg.Equals(SYS_NIP(user, g, idurzadzenia)))
            {
                return "brak autoryzacji.";
            }
            return SYS_CzyLogowanieOk_prv3(user, g, idurzadzenia, stanowisko, Password, pole, odp);
        }

        /// <summary>
        /// Final login step. With odp "ok" it counts other users already holding a session marker
        /// for pole and reads the licence limit for pole from setup. When the count plus one is
        /// within the limit, it writes a marker built from g, pole, idurzadzenia and a checksum
        /// into {pole}_z and returns "ok:" plus the marker without g. It has no token check of its
        /// own; only an empty g is rejected.
        /// </summary>
        public string SYS_CzyLogowanieOk_prv3(string user, string g, string idurzadzenia, string stanowisko, string Password, string pole, string odp)
        {
            try
            {
                if (g.Equals(""))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_CzyLogowanieOk(2):błędny token");
                    return "błędny token";
                }

                if (odp.Equals("ok"))
                {
                    // Counts active, unlocked users other than this one who are allowed into pole
                    // and have a non-empty {pole}_z marker, which is the number of seats already
                    // in use.
                    String sqlpolecenie = String.Format("Select count(*) as ok FROM [UZYTKOWNICY] where nazwisko_uzytkownika<>'{0}' AND nazwisko_uzytkownika<>'' and nazwisko_uzytkownika<>'Konwersja' and ACTIVE=-1 and LOCKED=0 and ({1}<>0 or nazwisko_uzytkownika='Administrator') and {1}_z<>'' ", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(pole));
                    String[] nazwapol2 = { "ok" };
                    String[] mm = pb1.SQL_SelectSilent(user, g, idurzadzenia, sqlpolecenie, nazwapol2);
                    int zw = zmr.varlong(mm[0]);
                    string sk = "";
                    // The setup row 'ilosc1' holds the name of two further setup rows; their
                    // values, read below in the order "{name}i" then "{name}", are joined into one
                    // Base64 text. The pole argument to this String.Format has no placeholder and
                    // is ignored.
                    string sqlpolecenie1 = String.Format("Select top 1 wartosc as ok FROM [setup] where nazwa='ilosc1'", zmr.ReplaceAmrykany(pole));
                    String[] nazwapol21 = { "ok" };
                    string nazwapolx = pb1.SQL_SelectSilent(user, g, idurzadzenia, sqlpolecenie1, nazwapol21)[0];
                    sqlpolecenie1 = String.Format("Select top 1 wartosc as ok FROM [setup] where nazwa='{0}i'", nazwapolx);
                    String[] nazwapol22 = { "ok" };
                    String[] mm2 = pb1.SQL_SelectSilent(user, g, idurzadzenia, sqlpolecenie1, nazwapol22);
                    sk += mm2[0];
                    sqlpolecenie1 = String.Format("Select top 1 wartosc as ok FROM [setup] where nazwa='{0}'", nazwapolx);
                    String[] nazwapol23 = { "ok" };
                    String[] mm3 = pb1.SQL_SelectSilent(user, g, idurzadzenia, sqlpolecenie1, nazwapol23);
                    sk += mm3[0];
                    // Strips whitespace, line breaks and NUL characters so that text stored over
                    // several lines or padded still decodes as Base64.
                    sk = sk.Trim().Replace("\r\n", "").Replace("\n", "").Replace("\r", "").Replace(" ", "").Replace("\0", "");
                    // The decoded text is split on '#': the first part is read as a year-month-day
                    // date, and the parts after it are entries of the form "name;count".
                    string[] ls = Base64Decode(sk).Split(new string[] { "#" }, StringSplitOptions.None);
                    int ilml = 0;
                    string[] doln = ls[0].Split(new string[] { "-" }, StringSplitOptions.None);
                    // new DateTime throws on missing or out-of-range parts, which lands in the
                    // outer catch as "Błąd". If the date is not later than now, no entries are
                    // read, ilml stays 0, and every login is refused by the limit check below.
                    if (new DateTime(zmr.varlong(doln[0]), zmr.varlong(doln[1]), zmr.varlong(doln[2])) > DateTime.Now)
                    {
                        // The loop starts at index 0, so the date part is also compared against
                        // pole; it has no ';' and matches only if it equals pole.
                        for (int i = 0; i < ls.Count(); i++)
                        {
                            try
                            {
                                string[] ls2 = ls[i].Split(new string[] { ";" }, StringSplitOptions.None);
                                // Names are compared case-insensitively, so "ABC" in the licence
                                // matches pole "abc". The first matching entry wins.
                                if (ls2[0].ToLower().Equals(pole.ToLower()))
                                {
                                    ilml = zmr.varlong(ls2[1]);
                                    break;
                                }
                            }
                            catch
                            {
                                // A matching entry without a ";count" part makes ls2[1] throw, and
                                // the whole call returns "Błąd dec".
                                return "Błąd dec";
                            }
                        }
                    }
                    // For example, with ilml=3: two other active markers give zw=2 and 3>3 is
                    // false, so login goes on; three give zw=3 and 4>3, so login is refused. A
                    // pole absent from the licence leaves ilml=0 and is always refused.
                    if (zw + 1 > ilml)
                    {
                        return "Przekroczona ilość licencji:" + ilml;
                    }
                    // t is a checksum built from each character of the marker passed to varlong
                    // and summed; a character for which varlong throws adds nothing.
                    int t = 0;
                    string wart = g + "-" + pole + "." + idurzadzenia;
                    for (int i = 0; i < wart.Length; i++)
                    {
                        try
                        {
                            t += zmr.varlong(wart.Substring(i, 1));
                        }
                        catch
                        { }
                    }
                    // The stored marker has the form "g-pole.idurzadzenia.t".
                    wart += "." + t;
                    // The update succeeds only when the user's {pole}_z is NULL, empty or already
                    // holds this exact marker. The same g, pole and device can log in again, but a
                    // different session holding the marker blocks the login. It also sets
                    // {pole}_z_dta, which SYS_ListaUserow sorts by.
                    string sqlpolecenie3 = String.Format("update t set {2}_z='{1}',{2}_z_dta=getdate() from [UZYTKOWNICY] as t where nazwisko_uzytkownika='{0}' and ({2}_z is null or {2}_z='' or {2}_z='{1}') AND nazwisko_uzytkownika<>'' and nazwisko_uzytkownika<>'Konwersja' and ACTIVE=-1 and LOCKED=0 and ({2}<>0 or nazwisko_uzytkownika='Administrator') ", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(wart), zmr.ReplaceAmrykany(pole));
                    if (pb1.WykonajUPDLngSilent(user, g, idurzadzenia, sqlpolecenie3) > 0)
                    {
                        // The returned text leaves out g: with pole "abc", device "7" and t 15 the
                        // caller gets "ok:-abc.7.15" while "g-abc.7.15" is stored.
                        wart = "-" + pole + "." + idurzadzenia;
                        wart = wart + "." + t;
                        return "ok:" + wart;
                    }
                    else
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_CzyLogowanieOk(2):błąd zapisu logowania lub login zajęty");
                        // Zero updated rows covers both a user already logged in elsewhere and a
                        // user the filters excluded; the message covers both cases.
                        return "błąd zapisu logowania lub login zajęty";
                    }
                }
                else
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_CzyLogowanieOk(2):błędne hasło lub użytkownik");
                    // Reached when odp is anything but "ok", including the empty verdict from a
                    // wrong password.
                    return "błędne hasło lub użytkownik";
                }
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_CzyLogowanieOk(2)" + e1.ToString());

                return "Błąd";
            }
        }

        /// <summary>
        /// Reports "ok" only when exactly one user row has this name and a {pole}_z equal to g. The
        /// update writes the same value back, so it changes nothing and serves only to count
        /// matching rows. Zero rows, several rows, a failed token check and any exception all give
        /// "brak".
        /// </summary>
        public string SYS_CzyZalogowany_prv(string user, string g, string idurzadzenia, string pole)
        {
            // Uses IsTokenOkIU, not IsTokenOkIUbt, and passes no method name.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
            {
                return "brak";
            }
            try
            {
                string sqlpolecenie = String.Format("update t set {2}_z='{1}' from [UZYTKOWNICY] as t where nazwisko_uzytkownika='{0}' and {2}_z='{1}'", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(g), zmr.ReplaceAmrykany(pole));
                int wynik = pb1.WykonajUPDLngSilent(user, g, idurzadzenia, sqlpolecenie);
                if (wynik == 1)
                {
                    return "ok";
                }
                else if (wynik > 1)
                {
                    return "brak";
                }
                else
                {
                    return "brak";
                }
            }
            catch (Exception)
            {
                return "brak";
            }
        }

        /// <summary>
        /// Logs the user out of pole by emptying {pole}_z and stamping {pole}_w_dta for every row
        /// with this user name. It returns "ok" when at least one row changed, "brak" when none
        /// did, "Błąd" for a negative count or a failed token, and "Błąd:" with the exception text
        /// on error.
        /// </summary>
        public string SYS_Wyloguj_prv(string user, string g, string idurzadzenia, string pole)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
            {
                return "Błąd";
            }
            try
            {
                // The g argument fills {1}, which this SQL does not use.
                string sqlpolecenie = String.Format("update t set {2}_z='',{2}_w_dta=getdate() from [UZYTKOWNICY] as t where nazwisko_uzytkownika='{0}'", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(g), zmr.ReplaceAmrykany(pole));
                int wynik = pb1.WykonajUPDLngSilent(user, g, idurzadzenia, sqlpolecenie);
                if (wynik > 0)
                {
                    return "ok";
                }
                else if (wynik == 0)
                {
                    return "brak";
                }
                else
                {
                    return "Błąd";
                }
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_Wyloguj_prv" + e1.ToString());
                // The full exception text, including its stack trace, is sent back to the caller
                // as well as being logged.
                return "Błąd:" + e1.ToString();
            }
        }

        /// <summary>
        /// Checks a user against the column named by zm: finds user_id where that column equals
        /// Password, then checks that __log has a row for that id and database pb1.k1.Baza. It
        /// returns what that second select yields (the literal 'ok' when a row exists); a missing
        /// user gives "Błąd".
        /// </summary>
        public string Wew_SYS_CzyLogowanieOk(string user, string g, string idurzadzenia
                        , string stanowisko, string Password, string zm)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return "Błąd";
            }
            // The column name is bracketed, and any ']' in zm is doubled so a name like "a]b"
            // becomes [a]]b].
            String sqlpolecenie = String.Format("Select top 1 user_id as ok FROM [UZYTKOWNICY] where nazwisko_uzytkownika='{0}' and [{2}]='{1}' ", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(Password), zmr.ReplaceAmrykany(zm).Replace("]", "]]"));

            try
            {
                String[] nazwapol2 = { "ok" };
                String[] mm = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2);
                // varlong turns the id text into an int; an empty or non-numeric result is
                // expected to give a value not above 0, which leads to the "user" error branch.
                int id = zmr.varlong(mm[0]);
                if (id > 0)
                {
                    // pb1.k1.Baza is placed without quotes, so its text must already be valid SQL
                    // for a comparison with DBasename.
                    String sqlpolecenie2 = String.Format("Select top 1 'ok' as ok FROM [__log] where login_id='{0}' and DBasename={1}", id.ToString(), pb1.k1.Baza);
                    String[] nazwapol22 = { "ok" };
                    try
                    {
                        return pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie2, nazwapol22)[0];
                    }
                    catch (Exception e1)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_CzyLogowanieOk" + e1.ToString());
                        return "Błąd";
                    }
                }
                else
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_CzyLogowanieOk:user:" + id.ToString());
                    return "Błąd";
                }
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_CzyLogowanieOk" + e1.ToString());

                return "Błąd";
            }
        }

        /// <summary>
        /// Maps a production group name (Grupa_w_Zam) to its id_grprod. It returns "0" both when
        /// nothing is found and on error, so "0" never means a real group. There is no token check;
        /// an empty device id becomes "0".
        /// </summary>
        public string SYS_GrProdID(string user, string g, string idurzadzenia, string ss)
        {
            if (idurzadzenia.Equals(""))
                idurzadzenia = "0";
            pb1.dologuIU(user, g, idurzadzenia, "SYS_GrProdID:" + ss);
            String sqlpolecenie = String.Format("Select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='" + zmr.ReplaceAmrykany(ss) + "'", "");

            try
            {
                String[] nazwapol2 = { "id_grprod" };
                string ret = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2)[0];
                pb1.dologuIU(user, g, idurzadzenia, "SYS_GrProdID:" + ret);
                if (ret.Equals(""))
                    ret = "0";
                return ret;
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_GrProdID:" + e1.ToString());
                return "0";
            }
        }

        /// <summary>
        /// Reverse of SYS_GrProdID: maps an id_grprod to its Grupa_w_Zam name. A missing group and
        /// an error both give "0", so a group actually named "0" cannot be told apart.
        /// </summary>
        public string SYS_IDGrProd(string user, string g, string idurzadzenia, string gid)
        {
            if (idurzadzenia.Equals(""))
                idurzadzenia = "0";
            pb1.dologuIU(user, g, idurzadzenia, "SYS_IDGrProd:" + gid);
            // The id is compared as a quoted string.
            String sqlpolecenie = String.Format("Select top 1 Grupa_w_Zam from s_grupy_produkcyjne where id_grprod='" + zmr.ReplaceAmrykany(gid) + "'", "");

            try
            {
                String[] nazwapol2 = { "Grupa_w_Zam" };
                string ret = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2)[0];
                pb1.dologuIU(user, g, idurzadzenia, "SYS_IDGrProd:" + ret);
                if (ret.Equals(""))
                    ret = "0";
                return ret;
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_IDGrProd:" + e1.ToString());
                return "0";
            }
        }

        /// <summary>
        /// Reads one field from any table: column pole of table tabilca where column poleid equals
        /// id. For example, tabilca "dbo.produkty", poleid "prod_id", pole "prod_kod" and id "12"
        /// give: Select top 1 [prod_kod] as dane from [dbo].[produkty] where [prod_id]='12' (id
        /// after ReplaceAmrykany). Not-found returns whatever SQL_Select reports, while errors
        /// return "0".
        /// </summary>
        public string GetPoleZdok(string user, string g, string idurzadzenia, string tabilca, string poleid, string id, string pole)
        {
            if (idurzadzenia.Equals(""))
                idurzadzenia = "0";
            pb1.dologuIU(user, g, idurzadzenia, "GetPoleZdok:" + id);

            try
            {
                // Table and column names go through NazwaSql, and only the id value is quoted.
                String sqlpolecenie = "Select top 1 " + NazwaSql(pole) + " as dane from " + NazwaSql(tabilca) + " where " + NazwaSql(poleid) + "='" + zmr.ReplaceAmrykany(id) + "'";
                String[] nazwapol2 = { "dane" };
                string ret = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2)[0];
                pb1.dologuIU(user, g, idurzadzenia, "GetPoleZdok:" + ret);
                return ret;
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetPoleZdok:" + e1.ToString());
                return "0";
            }
        }

        /// <summary>
        /// Turns a possibly dotted name into bracketed SQL identifiers: it splits on '.', trims
        /// each part, strips leading '[' and trailing ']' characters, doubles any ']' left inside,
        /// and wraps the part in brackets. For example, " dbo.[Users] " becomes "[dbo].[Users]",
        /// and "a]b" becomes "[a]]b]". A null name throws.
        /// </summary>
        private static string NazwaSql(string nazwa)
        {
            return string.Join(".", nazwa.Split('.').Select(c => "[" + c.Trim().TrimStart('[').TrimEnd(']').Replace("]", "]]") + "]"));
        }

        /// <summary>
        /// Returns the id_grprod of the product with prod_id pid, or "0" when it is empty or the
        /// read fails. There is no token check.
        /// </summary>
        public string SYS_ProdGrProdID(string user, string g, string idurzadzenia, string pid)
        {
            if (idurzadzenia.Equals(""))
                idurzadzenia = "0";

            pb1.dologuIU(user, g, idurzadzenia, "SYS_ProdGrProdID:pid:" + pid);
            String sqlpolecenie = String.Format("Select top 1 id_grprod from produkty where prod_id='" + zmr.ReplaceAmrykany(pid) + "'", "");

            try
            {
                String[] nazwapol2 = { "id_grprod" };
                string ret = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2)[0];
                pb1.dologuIU(user, g, idurzadzenia, "SYS_ProdGrProdID:" + ret);
                if (ret.Equals(""))
                    ret = "0";
                return ret;
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_ProdGrProdID:" + e1.ToString());
                return "0";
            }
        }

        /// <summary>
        /// Maps an order kind name in S_zamowienia_rodzaje to its ID_RODZAJU_ZAM, with "0" for not
        /// found and for errors. SYS_WAR_swia runs the same lookup to build a filter.
        /// </summary>
        public string SYS_RodZamID(string user, string g, string idurzadzenia, string ss)
        {
            if (idurzadzenia.Equals(""))
                idurzadzenia = "0";
            pb1.dologuIU(user, g, idurzadzenia, "SYS_RodZamID:" + ss);
            String sqlpolecenie = String.Format("Select top 1 ID_RODZAJU_ZAM from S_zamowienia_rodzaje where nazwa='" + zmr.ReplaceAmrykany(ss) + "'", "");

            try
            {
                String[] nazwapol2 = { "ID_RODZAJU_ZAM" };
                string ret = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2)[0];
                pb1.dologuIU(user, g, idurzadzenia, "ID_RODZAJU_ZAM:" + ret);
                if (ret.Equals(""))
                    ret = "0";
                return ret;
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_RodZamID:" + e1.ToString());
                return "0";
            }
        }

        /// <summary>
        /// Maps a warehouse name in s_magazyny to its mag_id, with "0" for not found and for
        /// errors. The opening log line records the device id, not the name looked up.
        /// </summary>
        public string SYS_MagID(string user, string g, string idurzadzenia, string ss)
        {
            if (idurzadzenia.Equals(""))
                idurzadzenia = "0";
            pb1.dologuIU(user, g, idurzadzenia, "SYS_MagID:" + idurzadzenia);
            String sqlpolecenie = String.Format("Select top 1 mag_id from s_magazyny where nazwa='" + zmr.ReplaceAmrykany(ss) + "'", "");

            try
            {
                String[] nazwapol2 = { "mag_id" };
                string ret = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2)[0];
                pb1.dologuIU(user, g, idurzadzenia, "SYS_MagID:" + ret);
                if (ret.Equals(""))
                    ret = "0";
                return ret;
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_MagID:" + e1.ToString());
                return "0";
            }
        }

        /// <summary>
        /// Finds the prod_id of a product whose short-name column (the column name comes from
        /// pb1.Pskr()) equals prod_skrot, among products with a non-empty prod_kod. The select runs
        /// outside the try, so an exception there reaches the caller. Only a missing array element
        /// is caught, and the result then stays "0".
        /// </summary>
        public string SYS_PID(string user, string g, string idurzadzenia, string prod_skrot)
        {
            String prod_id = "0";

            String sqlpolecenie = String.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and " + pb1.Pskr() + "='{0}'", zmr.ReplaceAmrykany(prod_skrot));
            String[] nazwapol2 = { "prod_id" };
            String[] pid = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2);
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "SYS_PID:" + pid[0]);
                prod_id = pid[0];
            }
            catch
            {
                pb1.dologuIU(user, g, idurzadzenia, "Błąd SYS_PID:odczytu pid");
            }

            // An empty product id is reported as "0", matching the other ID lookups here.
            if (prod_id.Equals(""))
                prod_id = "0";
            return prod_id;
        }

        /// <summary>
        /// Maps a contractor short name to its konh_id. Not found gives "0", while an error gives
        /// "-1", so callers can tell the two apart here.
        /// </summary>
        public string SYS_KID(string user, string g, string idurzadzenia, string konh_naz_skrot)
        {
            if (idurzadzenia.Equals(""))
                idurzadzenia = "0";
            pb1.dologuIU(user, g, idurzadzenia, "SYS_KID:" + idurzadzenia);
            String sqlpolecenie = String.Format("Select top 1 konh_id from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='" + zmr.ReplaceAmrykany(konh_naz_skrot) + "'", "");

            try
            {
                String[] nazwapol2 = { "konh_id" };
                string ret = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2)[0];
                pb1.dologuIU(user, g, idurzadzenia, "SYS_KID:" + ret);
                if (ret.Equals(""))
                    ret = "0";
                return ret;
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_KID:" + e1.ToString());
                return "-1";
            }
        }

        /// <summary>
        /// Returns a shop's closing-time column for the given day. zmr.dzieńTyg returning "n"
        /// selects otwarty_nie_do, "so" selects otwarty_sob_do, and anything else selects
        /// otwarty_tyd_do. The shop is found by short name; an unknown shop makes isnull yield
        /// konh_id 0. An error returns "".
        /// </summary>
        public string SYS_OTWARTEDO(string user, string g, string idurzadzenia, DateTime dzień, string sklep_skrot)
        {
            if (idurzadzenia.Equals(""))
                idurzadzenia = "0";
            pb1.dologuIU(user, g, idurzadzenia, "SYS_OTWARTEDO:" + idurzadzenia);

            try
            {
                string sqlpolecenie = "select top 1 ";
                // dzieńTyg is called up to twice on the same date, and its answer decides which
                // column is read.
                if (zmr.dzieńTyg(dzień).Equals("n"))
                {
                    sqlpolecenie += "otwarty_nie_do";
                }
                else if (zmr.dzieńTyg(dzień).Equals("so"))
                {
                    sqlpolecenie += "otwarty_sob_do";
                }
                else
                {
                    sqlpolecenie += "otwarty_tyd_do";
                }
                sqlpolecenie += " as godzdo FROM KONTRAHENCI_Parametry AS kpz ";
                sqlpolecenie += " where konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '" + zmr.ReplaceAmrykany(sklep_skrot) + "'),0)";

                String[] nazwapol2 = { "godzdo" };
                // SQL_SelectStr is given two extra "" arguments whose meaning is set inside pb1.
                return pb1.SQL_SelectStr(user, g, idurzadzenia, sqlpolecenie, nazwapol2, "", "");
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_OTWARTEDO:" + e1.ToString());
                return "";
            }
        }

        /// <summary>
        /// Returns the stored WarunekZapytanie text for an order kind name, or "" when it is empty,
        /// missing or unreadable. The text is returned exactly as stored, so callers get whatever
        /// query condition was saved there.
        /// </summary>
        public string SYS_WAR_swiąASO(string user, string g, string idurzadzenia, string nazwa)
        {
            if (idurzadzenia.Equals(""))
                idurzadzenia = "0";
            pb1.dologuIU(user, g, idurzadzenia, "SYS_WAR_swiąASO:" + idurzadzenia);
            string sret = "";
            try
            {
                string sqlpolecenie = String.Format("Select top 1 WarunekZapytanie from S_zamowienia_rodzaje where nazwa='" + zmr.ReplaceAmrykany(nazwa) + "'", "");
                // The inner try catches lookup failures and leaves sret empty. The outer try wraps
                // only the String.Format above it, so both log the same tag.
                try
                {
                    String[] nazwapol2 = { "WarunekZapytanie" };
                    string ret = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2)[0];
                    pb1.dologuIU(user, g, idurzadzenia, "SYS_WAR_swiąASO:" + ret);
                    if (!ret.Equals(""))
                        sret = ret;
                }
                catch (Exception e1)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_WAR_swiąASO:" + e1.ToString());
                }

            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_WAR_swiąASO:" + e1.ToString());
            }
            return sret;
        }

        /// <summary>
        /// Builds an SQL filter fragment " and {Pole} = {id}" for an order kind name. For example,
        /// Pole "z.rodzaj" and a kind with id 4 give " and z.rodzaj = 4", and an unknown kind gives
        /// " and z.rodzaj = 0". An empty rodzajzam or a failed lookup gives "", which adds no
        /// filter.
        /// </summary>
        public string SYS_WAR_swia(string user, string g, string idurzadzenia, string Pole, string rodzajzam)
        {
            if (idurzadzenia.Equals(""))
                idurzadzenia = "0";
            pb1.dologuIU(user, g, idurzadzenia, "SYS_WAR_swia:" + idurzadzenia);
            string sret = "";
            try
            {
                if (!rodzajzam.Equals(""))
                {
                    string sqlpolecenie = String.Format("Select top 1 ID_RODZAJU_ZAM from S_zamowienia_rodzaje where nazwa='" + zmr.ReplaceAmrykany(rodzajzam) + "'", "");
                    try
                    {
                        String[] nazwapol2 = { "ID_RODZAJU_ZAM" };
                        string ret = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2)[0];
                        pb1.dologuIU(user, g, idurzadzenia, "SYS_WAR_swia:" + ret);
                        if (ret.Equals(""))
                            ret = "0";
                        // Pole is joined in as given, without NazwaSql or ReplaceAmrykany, so the
                        // caller provides it as a ready column expression.
                        sret = " and " + Pole + " = " + ret;
                    }
                    catch (Exception e1)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_WAR_swia:" + e1.ToString());
                    }
                }
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_WAR_swia:" + e1.ToString());
            }
            return sret;
        }

        /// <summary>
        /// Builds a filter fragment for a production group. The special name "[pozostałe]" (any
        /// letter case) becomes " and Pole =0" without a lookup. Any other name is looked up in
        /// s_grupy_produkcyjne, with an unknown name also giving 0. An empty group or a lookup
        /// error gives "".
        /// </summary>
        public string SYS_WAR_grpr(string user, string g, string idurzadzenia, string Pole, string grupaPr)
        {
            if (idurzadzenia.Equals(""))
                idurzadzenia = "0";
            pb1.dologuIU(user, g, idurzadzenia, "SYS_WAR_grpr:" + idurzadzenia);
            string sret = "";
            try
            {
                if (!grupaPr.Equals(""))
                {
                    // ToLower on grupaPr lets "[Pozostałe]" and "[POZOSTAŁE]" match as well.
                    if (grupaPr.ToLower().Equals("[pozostałe]"))
                    {
                        sret = " and " + Pole + " =0";
                    }
                    else
                    {
                        string sqlpolecenie = String.Format("Select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='" + zmr.ReplaceAmrykany(grupaPr) + "'", "");
                        try
                        {
                            String[] nazwapol2 = { "id_grprod" };
                            string ret = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2)[0];
                            pb1.dologuIU(user, g, idurzadzenia, "SYS_WAR_grpr:" + ret);
                            if (ret.Equals(""))
                                ret = "0";
                            sret = " and " + Pole + " = " + ret;
                        }
                        catch (Exception e1)
                        {
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_WAR_grpr:" + e1.ToString());
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_WAR_grpr:" + e1.ToString());
            }
            return sret;
        }


        /// <summary>
        /// Builds " and {grupaASOIDs} = '{grupaASO}'" without any database access, or "" when
        /// grupaASO is empty. grupaASOIDs is joined in as given, and only the value goes through
        /// ReplaceAmrykany.
        /// </summary>
        public string SYS_WAR_grASO(string user, string g, string idurzadzenia, string grupaASOIDs, string grupaASO)
        {
            if (idurzadzenia.Equals(""))
                idurzadzenia = "0";
            pb1.dologuIU(user, g, idurzadzenia, "SYS_WAR_grASO:" + idurzadzenia);

            string sret = "";
            if (!grupaASO.Equals(""))
            {
                sret = " and " + grupaASOIDs + " = '" + zmr.ReplaceAmrykany(grupaASO) + "'";
            }

            return sret;

        }

        /// <summary>
        /// Returns the user_id of the calling user name. When that is empty and sklep_skrot is
        /// given, it looks the name up among cashiers of shops whose payer is that shop. It returns
        /// "-1" when nothing is found or a read index fails. Neither select is inside a try, so
        /// exceptions they raise reach the caller.
        /// </summary>
        public string SYS_userID(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            if (idurzadzenia.Equals(""))
                idurzadzenia = "0";
            pb1.dologuIU(user, g, idurzadzenia, "SYS_userID:" + idurzadzenia);

            String userid = "-1";

            String sqlpolecenie = String.Format(@"
                        select top 1 user_id from uzytkownicy where nazwisko_uzytkownika='{0}'", zmr.ReplaceAmrykany(user));
            String[] nazwapol2 = { "user_id" };
            String[] id = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie, nazwapol2);
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "SYS_userID:user_id:" + id[0]);
                userid = id[0];
            }
            catch
            {
                userid = "-1";
                pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu SYS_userID:user_id");
            }

            // The cashier fallback runs only for an empty result, not after the "-1" set by a
            // failed index read, and only when a shop short name was given.
            if (userid.Equals("") && !sklep_skrot.Equals(""))
            {
                // The inner query picks active contractors (kf) whose konh_platnik_kto is the
                // short name of the shop sk, and the cashier row must belong to one of them and
                // match the user's full name. Its countt column is returned as the user id.
                String sqlpolecenie2 = String.Format(@"Select top 1 countt as user_id FROM [Kontrahenci_kasyekspedientki] where 
                                konh_id in (Select kf.KONH_ID from KONTRAHENCI as kf inner join KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot where kf.konh_activ<>0 and sk.KONH_NAZ_SKROT = '{1}')
                                and  NazwiskoIImie='{0}'", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(sklep_skrot));
                String[] nazwapol22 = { "user_id" };
                String[] id2 = pb1.SQL_Select(user, g, idurzadzenia, sqlpolecenie2, nazwapol22);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "SYS_userID:eks:user_id:" + id2[0]);
                    userid = id2[0];
                }
                catch
                {
                    userid = "-1";
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu SYS_userID:eks:user_id");
                }
            }

            // Turns an empty answer from either lookup into "-1", so callers always receive either
            // an id or "-1".
            if (userid.Equals(""))
                userid = "-1";
            return userid;
        }

        /// <summary>
        /// Returns the KartotekaKH value of the contractor with the given short name through
        /// SQL_SelectStr_pusta, or "Błąd" on an exception. There is no token check and no logging
        /// on success; the error log uses a tag that does not name this method.
        /// </summary>
        public string SYS_katoteka_kontrahenta(string user, string g, string idurzadzenia, string konh_skrot)
        {
            try
            {
                string sqlpolecenie = string.Format("SELECT TOP 1 KartotekaKH from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'", zmr.ReplaceAmrykany(konh_skrot));
                string[] nazwapol = { "KartotekaKH" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sqlpolecenie, nazwapol, "", "");
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądZamowienia_Lista_Dta:" + e1.ToString());
                return "Błąd";
            }
        }
    }
}
