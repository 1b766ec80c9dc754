/*
 * Runs caller-built SQL text on one SQL Server connection that the constructor opens and every
 * query and command method shares. Results come back as strings, string arrays or byte arrays, and
 * failures become marker strings or exception text rather than exceptions, except in
 * PobierzNazwyKolumnBezWybranych. Most of these methods log the SQL text and the reply through
 * dologuIU, which appends to daily files in the Logi folder only when k1.Debug and the device id
 * are both non-empty. The constructor fills the version and NIP fields that those log lines and
 * file names use. IsTokenOkIU checks the fourth '-'-separated part of g against a checksum that
 * Gg_ derives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.IO;
using System.Net.Mail;

namespace welrotix
{
    public class Polaczenie_Baza
    {

        /// <summary>
        /// Passes an empty procedure name, so the five-argument form names the entry after its own
        /// direct caller, which is this overload.
        /// </summary>
        public void dologuIU(String user,String g,String idurzadzenia,String s)
        {
            dologuIU(user, g, idurzadzenia, s, "");
        
        }
        /// <summary>
        /// Appends one entry to a log file, and returns at once when k1.Debug or idurzadzenia is
        /// empty. procedura names the entry. When it is empty, the caller's method name is taken
        /// from the stack. Otherwise the caller's name is appended after a dot unless the two are
        /// equal: procedura "Zapisz" passed in by SQL_Select gives "Zapisz.SQL_Select". Errors
        /// inside the try, such as I/O failures, are swallowed.
        /// </summary>
        public void dologuIU(String user, String g, String idurzadzenia, String s,String procedura)
        {
            if (k1.Debug.Equals("")) return;
            if (idurzadzenia.Equals("")) return;
            // The folder is not created here, so it must already exist; if it is missing,
            // File.AppendText throws inside the try and the entry is dropped without notice.
            string folderName = string.Format("{0}", AppDomain.CurrentDomain.BaseDirectory + @"\Logi\");
            try
            {
                String lognazwa;
                if (procedura.Equals(""))
                {
                    // Frame 1 is the method that called dologuIU.
                    procedura = new System.Diagnostics.StackFrame(1, true).GetMethod().Name;
                }
                else
                {
                    String sub = new System.Diagnostics.StackFrame(1, true).GetMethod().Name;
                    if (!sub.Equals(procedura))
                    {
                        procedura = procedura + "." + sub;
                    }
                }

                // In "jeden" mode all users and devices share one file per day, and each entry
                // starts with a header naming them. Any other non-empty Debug value writes a
                // separate file per day and device instead.
                if (k1.Debug.Equals("jeden"))
                {
                    // Only the date varies this name, so every entry of the day lands in the same
                    // file.
                    lognazwa = DateTime.Now.ToString("yyMMdd") + "_Taltavio_WS.log";
                    using (StreamWriter w = File.AppendText(string.Format("{0}\\{1}", folderName, lognazwa)))
                    {

                        // The two header lines keep entries from different users, databases and
                        // devices apart inside the shared daily file.
                        w.WriteLine("-----------------" + DateTime.Now.ToLongTimeString() + " " + DateTime.Now.ToShortDateString() + "---------------" + "");
                        w.WriteLine("u_" + user + "_WS" + WersjaMWS + "_Pr" + WersjaMPr + "_" + NIP + "_" + k1.Baza + "_idu_" + idurzadzenia + "------------");
                        w.WriteLine("                 " + moduł + "." + procedura + "");
                        w.WriteLine(s + "");
                    }
                }
                else
                {

                    // The name packs the date (yyMMdd), WersjaMWS, WersjaMPr, NIP, k1.Baza and the
                    // device id, then strips '-', '.' and spaces. A device id "K 1.2" therefore
                    // contributes "K12". pobierzlog rebuilds the same name to read the file back,
                    // so both expressions must stay identical.
                    lognazwa = ("u__" + DateTime.Now.ToString("yyMMdd") + "_WS" + WersjaMWS + "_Pr" + WersjaMPr + "_" + NIP + "_" + k1.Baza + "_idu_" + idurzadzenia).Replace("-", "").Replace(".", "").Replace(" ", "").Trim() + "_Taltavio_WS.log";
                    using (StreamWriter w = File.AppendText(string.Format("{0}\\{1}", folderName, lognazwa)))
                    {

                        // Per-device entries carry only the time and module.procedure, because
                        // versions, NIP, database and device are already in the file name.
                        w.WriteLine("-----------------" + DateTime.Now.ToLongTimeString() + " " + DateTime.Now.ToShortDateString() + "---------------------------" + moduł + "." + procedura + "");
                        w.WriteLine(s + "");
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns all of today's log file for the device, with lines joined by "\n". It returns
        /// "idu" when no device id is given, and the exception text when the file cannot be read,
        /// for example before anything was logged today. Unlike dologuIU it does not return early
        /// on an empty k1.Debug, so with that setting it looks for the per-device file name.
        /// </summary>
        public string pobierzlog(String user, String g, String idurzadzenia)
        {
            if (idurzadzenia.Equals("")) return "idu";
            string folderName = string.Format("{0}", AppDomain.CurrentDomain.BaseDirectory + @"\Logi\");
            try
            {
                String lognazwa;
                if (k1.Debug.Equals("jeden"))
                {
                    lognazwa = DateTime.Now.ToString("yyMMdd") + "_Taltavio_WS.log";
                }
                else
                {
                    lognazwa = ("u__" + DateTime.Now.ToString("yyMMdd") + "_WS" + WersjaMWS + "_Pr" + WersjaMPr + "_" + NIP + "_" + k1.Baza + "_idu_" + idurzadzenia).Replace("-", "").Replace(".", "").Replace(" ", "").Trim() + "_Taltavio_WS.log";
                }
                // Path.Combine joins the folder, which already ends in a backslash, with the same
                // file name dologuIU writes to.
                var allLines = System.IO.File.ReadAllLines(System.IO.Path.Combine(folderName, lognazwa));
                // x equals the line count, so Skip(max(0, n - n)) skips nothing and Take(n) keeps
                // every line. A 40-line file is returned whole.
                int x = allLines.Length;
                return String.Join("\n", allLines.Skip(Math.Max(0, allLines.Length - x)).Take(x));
            }
            catch (Exception e) { return e.ToString(); }
        }

        /// <summary>
        /// Read from the setup table by the constructor, or set to "błąd odczytu nip" when that
        /// read fails. It appears in log headers, per-device file names and the error subject.
        /// </summary>
        public string NIP = "";
        /// <summary>
        /// Set by IsTokenOkIUbt to the first '-'-separated part of g, only when the check passes. A
        /// failed check leaves the previous value in place.
        /// </summary>
        public string NIPg = "";
        /// <summary>
        /// Holds the composite version text from the nieruszac row. It stays "błąd odczytu wersji"
        /// when no row exists, and holds the exception text when the constructor fails.
        /// </summary>
        public string WersjaPr = "";
        /// <summary>
        /// Holds the MiesiacProgramu column from the nieruszac row and is part of log headers and
        /// per-device file names. It is empty until the constructor reads it.
        /// </summary>
        public string WersjaMPr = "";
        /// <summary>
        /// A fixed number written into log headers, per-device log file names and the error
        /// subject.
        /// </summary>
        public string WersjaMWS = "2603";
        public Konfiguracja k1 = new Konfiguracja();
        /// <summary>
        /// Logs an error entry named after the calling method, then passes the text, prefixed with
        /// time, date and user, to Wyślij. The subject holds NIP, WersjaMWS, WersjaPr and the
        /// device id. Nothing happens when k1.Debug is empty, and any exception is swallowed by the
        /// surrounding catch.
        /// </summary>
        public void dologuBłądIU(String user, String g, String idurzadzenia, String s)
        {
            try{
            if (k1.Debug.Equals("")) return;
            String nazwa_procedury = new System.Diagnostics.StackFrame(1, true).GetMethod().Name;
       
            dologuIU(user, g, idurzadzenia, s,nazwa_procedury);
         
            Wyślij(user, g, idurzadzenia,DateTime.Now.ToLongTimeString() +" "+ DateTime.Now.ToLongDateString() + ":u:" + user + ":o:" + s, "Błąd w WSerwis:" + NIP + ":" + WersjaMWS + ":" + WersjaPr + ":idurzadzenia:" + idurzadzenia);
            }catch { }
        }

        public static void Wyślij(String user, String g, String idurzadzenia, String wiadomość, String temat)
        {
        }
        /// <summary>
        /// Matches nazwisko_uzytkownika to user and the column named by pole plus "_z" to g. It
        /// returns "ok" on a match. With no matching row, SQL_Select's own indexing of the empty
        /// result falls back to one empty string, so this returns "". A failed command returns
        /// "Błąd".
        /// </summary>
        private string Czy_sie_zgadza(String user, String g, String idurzadzenia, String pole)
        {
            String komenda;

            // Values are quoted after doubling each apostrophe, and the column name is bracketed
            // after doubling each ']'. So pole "a]b" becomes [a]]b_z] and user "d'x" becomes
            // 'd''x'.
            komenda = string.Format("Select top 1 'ok' as ok FROM [UZYTKOWNICY] where nazwisko_uzytkownika='{0}' and [{2}_z]='{1}' ", (user ?? "").Replace("'", "''"), (g ?? "").Replace("'", "''"), (pole ?? "").Replace("]", "]]"));
            try
            {
                String[] nazwa_kolumny = new String[] { "ok" };
                // For a one-column request, each return path of SQL_Select yields at least one
                // element, so index 0 exists.
                return (SQL_Select(user, g, idurzadzenia, komenda, nazwa_kolumny)[0]);
            }
            catch (Exception e)
            {
                dologuBłądIU(user, g, idurzadzenia, "Błąd:Csz" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns true only when s_wagi has a row whose IDwagi equals the device id, and refuses a
        /// blank id before querying. When no row matches, SQL_SelectSilent returns an empty array.
        /// Indexing it at 0 throws, the catch logs that as an error, and the method returns false.
        /// </summary>
        private bool Jest_w_S_WAGI(String user, String g, String idurzadzenia)
        {

            String procedura = new System.Diagnostics.StackFrame(1, true).GetMethod().Name;

            if (idurzadzenia.Trim().Equals(""))
            {
                dologuIU(user, g, idurzadzenia, "Jest_w_S_WAGI:brak podanego idurządzenia", procedura);
                return false;
            }

            String komenda;

            // string.Format receives text with no placeholders. The id is embedded directly with
            // apostrophes doubled, so K'1 becomes 'K''1'.
            komenda = string.Format("Select top 1 'ok' as jest from s_wagi where IDwagi='" + idurzadzenia.Replace("'", "''") + "'");
            try
            {
                String[] nazwa_kolumny = new String[] { "jest" };
                if (SQL_SelectSilent(user, g, idurzadzenia, komenda, nazwa_kolumny)[0] == "ok") return true;
            }
            catch (Exception e)
            {
                dologuBłądIU(user, g, idurzadzenia, "Błąd:ID_KASY_Z_S_WAGI:" + e.ToString());
            }
            return false;
        }


        /// <summary>
        /// Splits g on '-' and accepts it only when three conditions hold: there are at least four
        /// parts, Gg_ gives a non-empty value, and the fourth part equals that value. On success
        /// the first part goes to NIPg. Example: if Gg_ returns "812", then g "A-1-2-812" passes
        /// and NIPg becomes "A". Exceptions such as a null g are not caught here; IsTokenOkIU
        /// catches them.
        /// </summary>
        public Boolean IsTokenOkIUbt(String user, String g, String idurzadzenia, String procedura)
        {

            if (!k1.Debug.Equals("") && procedura.Equals(""))
            {
                procedura = new System.Diagnostics.StackFrame(1, true).GetMethod().Name;
            }
            dologuIU(user, g, idurzadzenia, "m:" + moduł + ":p:" + procedura + ":g:" + g + ":w:" + WersjaMWS + ":" + WersjaPr, procedura);

                String[] gg = g.Split(new string[] { "-" }, StringSplitOptions.None);
                // Gg_ returns "" on any exception, for instance when g has fewer than three parts.
                // The empty check turns that into a rejection before the comparison.
                if (gg.Length < 4 || Gg_(user, g, idurzadzenia).Equals("") || !gg[3].Equals(Gg_(user, g, idurzadzenia)))
                {
                    dologuIU(user, g, idurzadzenia, procedura + ":g:" + g + ":w:" + WersjaMWS + ":" + WersjaPr+":bt(1)",procedura);
                    return false;
                }
                // Reached only after all three checks pass.
                NIPg = gg[0];
                return true;
        }
        /// <summary>
        /// Logs the request, then delegates to IsTokenOkIUbt. Any exception raised there is logged
        /// with the marker "bt(11)" and turned into false.
        /// </summary>
        public Boolean IsTokenOkIU(String user, String g, String idurzadzenia, String procedura)
        {
            try
            {
                dologuIU(user, g, idurzadzenia, "m:" + moduł + ":p:" + procedura + ":g:" + g + ":w:" + WersjaMWS + ":" + WersjaPr, procedura);
                return IsTokenOkIUbt(user, g, idurzadzenia, procedura);
            }
            catch (Exception)
            {
                dologuIU(user, g, idurzadzenia, ":w:" + WersjaMWS + ":" + WersjaPr + ":bt(11)", procedura);
                return false;
            }
        }
        /// <summary>
        /// Builds a checksum returned as a decimal string. Each letter A–Z of the uppercased user
        /// adds its character code. Each digit of the user adds zmr.varlong of that digit. A
        /// non-empty device id adds zmr.varlong of the whole id times four. Finally, each digit in
        /// the first three '-'-separated parts of g adds zmr.varlong of it times two. Other
        /// characters, including letters with diacritics, add nothing. Any exception yields "".
        /// </summary>
        public string Gg_(String user, String g, String idurzadzenia)
        {
            try
            {
                int kont = 0;
                String nazw = user.ToUpper();
                for (int kol = 0; kol < nazw.Length; kol++)
                {
                    if (("0123456789").Contains(nazw.Substring(kol, 1)))
                    {
                        kont = kont + zmr.varlong(nazw.Substring(kol, 1));
                    }
                    else if (("ABCDEFGHIJKLMNOPQRSTUVWXYZ").Contains(nazw.Substring(kol, 1)))
                    {
                        // The character code of the uppercase letter, so "AB" adds 65 + 66 = 131.
                        int asciic = Convert.ToInt32(nazw.Substring(kol, 1).ToCharArray()[0]);
                        kont = kont + asciic;
                    }
                }
                // The whole id goes to zmr.varlong at once, not digit by digit.
                if (!idurzadzenia.Equals(""))
                    kont = kont + (zmr.varlong(idurzadzenia) * 4);
                String[] g_ = g.Split(new string[] { "-" }, StringSplitOptions.None);
                // g needs at least three '-'-separated parts, otherwise g_[1] or g_[2] throws and
                // the method returns "". Only the digits in these parts count; the hyphens added
                // back here are skipped by the loop.
                nazw = g_[0] + "-" + g_[1] + "-" + g_[2];
                for (int kol = 0; kol < nazw.Length; kol++)
                {
                    if (("0123456789").Contains(nazw.Substring(kol, 1)))
                    {
                        kont = kont + (zmr.varlong(nazw.Substring(kol, 1)) * 2);
                    }
                }

                // The sum is an int, so the text can be negative if it wraps.
                return kont.ToString();

            }
            catch (Exception)
            {
                return "";
            }
        }
        public Boolean IsTokenOkIU(String user, String g, String idurzadzenia)
        {
            String procedura = "";
            // While k1.Debug is non-empty, the caller's name is taken from the stack so that log
            // entries name the method that asked for the check.
            if (!k1.Debug.Equals("") && procedura.Equals(""))
            {
                procedura = new System.Diagnostics.StackFrame(1, true).GetMethod().Name;
            }
            return IsTokenOkIU(user, g, idurzadzenia, procedura);
        }



        /// <summary>
        /// Text of the last error seen by the constructor or SQL_Select. SQL_Select clears it on
        /// entry; the other query methods never touch it.
        /// </summary>
        public string lastsqlerr = "";

        /// <summary>
        /// Module name from the constructor. It prefixes procedure names in log entries and goes
        /// into the connection's Application Name.
        /// </summary>
        public String moduł = "";
        /// <summary>
        /// Connection string built by the constructor from k1 settings plus fixed pool options.
        /// </summary>
        public string polonczenie_bazadanych = "";
        /// <summary>
        /// The one connection that every query and command method below runs on. The connection
        /// string does not enable MARS, so only one data reader can be open on it at a time. The
        /// methods below dispose their readers, while the constructor closes the connection to
        /// release its readers.
        /// </summary>
        SqlConnection polonczenie;

        /// <summary>
        /// Builds the connection string, opens the connection, and reads the program version and
        /// NIP. Any failure is caught, stored in WersjaPr and lastsqlerr, and logged, and the
        /// connection is left closed. Later calls on this instance then fail inside their own catch
        /// blocks and return error text or markers.
        /// </summary>
        public Polaczenie_Baza(string aaa, string kindOf, string mod)
        {
            moduł = mod;

            try
            {

                // Defaults that remain when the version row or NIP is missing.
                WersjaPr = "błąd odczytu wersji";
                WersjaMPr = "";
                NIP = "";
                // Ustaw must run before Server, Baza, Login and Haslo are read below.
                this.k1.Ustaw();

                // An empty Login selects Windows integrated security. Otherwise a SQL Server login
                // is built from Login and Haslo.
                if (this.k1.Login.Equals(""))
                {

                    polonczenie_bazadanych
                      = String.Format("server={0};database={1};Integrated Security=SSPI",
                         k1.Server, k1.Baza);
                }
                else
                {
                    polonczenie_bazadanych
                        = String.Format("server={0};database={1};User ID={2};Password={3}",
                        k1.Server, k1.Baza, k1.Login, k1.Haslo);
                }
                // The pool for this exact string is filled to 20 connections when first created.
                // Application Name "AXWS_" + module + "_" + database labels the sessions on the
                // server.
                polonczenie_bazadanych = polonczenie_bazadanych + ";Connect Timeout=30;" +
                "TrustServerCertificate=False;Pooling=True;Min Pool Size=20;" +
                "Max Pool Size=1000;Application Name=AXWS_"+mod+"_"+k1.Baza;
                polonczenie = new SqlConnection(polonczenie_bazadanych);
                // Close on a fresh connection has no effect. If Open fails, control goes to the
                // catch below.
                polonczenie.Close();
                polonczenie.Open();

                // znalezienie wersji programu
                SqlCommand w_cmd = new SqlCommand("select top 1 * from nieruszac", polonczenie);

                // The reader w stays open after the loop. Closing the connection at the next step
                // closes it too, and that must happen before another command can run on this
                // connection.
                SqlDataReader w = w_cmd.ExecuteReader();
                while (w.Read())
                {
                    WersjaPr = w["NumerWersji"].ToString() + ".MSSQL." + w["NumerKompilacji"].ToString() + "." + w["NumerPodWersji"].ToString() + " z dnia " + w["Numer_ZDNIA"].ToString() + "." + w["MiesiacProgramu"].ToString() + "." + w["NumerPodWersjiDOD"].ToString() + "";
                    WersjaMPr = w["MiesiacProgramu"].ToString();
                    // Only the first row is used; the query already asks for top 1.
                    break;
                }
                polonczenie.Close();
                polonczenie.Open();

                // A separate try, so a failed NIP read sets a marker but keeps the connection and
                // the version already read.
                try
                {
                    // znalezienie nipu
                    SqlCommand n_cmd = new SqlCommand("select top 1 wartosc from setup where nazwa='W:NIP'", polonczenie);

                    w = n_cmd.ExecuteReader();
                    while (w.Read())
                    {
                        NIP = w["wartosc"].ToString();
                        break;
                    }
                }
                catch
                {
                    // This marker text also goes into per-device log file names.
                    NIP = "błąd odczytu nip";
                }

                this.dologuIU("", "", "", "Połączenie:" 
                    +moduł + ":"
                    +this.k1.Server+"."+this.k1.Baza+"."+this.k1.Login+",NIP:"+this.NIP);
                // Closing and reopening again releases the NIP reader, leaving the connection open
                // and free for the query methods.
                polonczenie.Close();
                polonczenie.Open();

            }
            catch (Exception ex)
            {
                // WersjaPr takes the exception text here, so it no longer shows a version.
                String asc = ex.ToString();
                WersjaPr = asc;
                lastsqlerr = asc;
                dologuIU("", "", "", "BŁĄD:Polaczenie_Baza:" + asc + ":" + polonczenie_bazadanych);
                // The null-conditional covers a failure before the connection object was created.
                polonczenie?.Close();
            }
            
        }

        /// <summary>
        /// Runs komenda through a reader and returns the value of nazwa_kolumny in the last row
        /// read. It returns "Brak" when no row comes back, and the exception text on failure,
        /// including an unknown column name. A NULL column arrives as DBNull, whose text is "".
        /// </summary>
        public String Sql_Update_PZ(String user, String g, String idurzadzenia, String komenda, String nazwa_kolumny)
        {
            String odpowiedź = "Brak";
         String procedura = "";
            if (!k1.Debug.Equals("") && procedura.Equals(""))
            {
                procedura = new System.Diagnostics.StackFrame(1, true).GetMethod().Name;
            }
            try
            {
            dologuIU(user, g, idurzadzenia, "Sql_Update_PZ:" + komenda, procedura);
            using (SqlCommand cmd = new SqlCommand(komenda, polonczenie))
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                          while (reader.Read())
                          {
                            // Each row overwrites the previous one, so with rows "1","2","3" the
                            // reply is "3".
                            odpowiedź = (reader[nazwa_kolumny])?.ToString() ?? String.Empty;
                          }
                    }
                }
            dologuIU(user, g, idurzadzenia, "Sql_Update_PZ:odp:" + odpowiedź, procedura);
            return odpowiedź;

            }
            catch (Exception e)
            {
                try
                {
                    odpowiedź = e.ToString();
                    dologuIU(user, g, idurzadzenia, "BŁĄD:Sql_Update_PZ" + odpowiedź, procedura);
                    return odpowiedź;
            }
                catch (Exception d)
                {
                    return "Błąd:" + d.Message;
                }
            }
        }
        /// <summary>
        /// Turns an empty reply from SQL_Select_ciag_PZ into "!pusta!". Exception text is passed
        /// through unchanged.
        /// </summary>
        public String SQL_Select_ciag_PZ_pusta(String user, String g, String idurzadzenia, String komenda, String[] nazwa_kolumny)
        {
            String odpowiedź = SQL_Select_ciag_PZ(user, g, idurzadzenia, komenda, nazwa_kolumny);
            if (odpowiedź.Equals("")) odpowiedź = "!pusta!";
            return odpowiedź;
        }
        /// <summary>
        /// Joins the named columns of every row into one string with "#" between values. Columns
        /// a,b over rows (1,2) and (3,4) give "1#2#3#4". A separator is only added once the result
        /// is non-empty, so leading empty values vanish: a first row ("", "y") starts the result
        /// with "y", not "#y". A failure returns the exception text.
        /// </summary>
        public String SQL_Select_ciag_PZ(String user, String g, String idurzadzenia, String komenda, String[] nazwa_kolumny)
        {
            String odpowiedź = "";
            String procedura = "";
            if (!k1.Debug.Equals("") && procedura.Equals(""))
            {
                procedura = new System.Diagnostics.StackFrame(1, true).GetMethod().Name;
            }
            try
            {
                List<string> x = new List<string>();
                dologuIU(user, g, idurzadzenia, "SQL_Select_ciag_PZ:" + komenda, procedura);
                using (SqlCommand cmd = new SqlCommand(komenda, polonczenie))
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            for (int i = 0; i < nazwa_kolumny.Length; i++)
                            {
                                // The empty test is on the accumulated text, not on the position,
                                // which is why leading empty values leave no "#".
                                if (odpowiedź.Equals(""))
                                {
                                    if (reader[nazwa_kolumny[i]].ToString() != null)
                                            odpowiedź = reader[nazwa_kolumny[i]].ToString();
                                }
                                else
                                if (reader[nazwa_kolumny[i]].ToString() == null)
                                odpowiedź = odpowiedź + "#" ?? String.Empty;
                                else
                               odpowiedź = odpowiedź + "#" + reader[nazwa_kolumny[i]].ToString() ?? String.Empty;
                            }
                        }
                    }
           
                }
                dologuIU(user, g, idurzadzenia, "SQL_Select_ciag_PZ:odp:" + odpowiedź, procedura);
                return odpowiedź;

           }
            catch (Exception e)
            {
                try
                {
                    odpowiedź = e.ToString();
                    dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_Select_ciag_PZ" + odpowiedź, procedura);
                    return odpowiedź;
                }
                catch (Exception d)
                {
                    return "Błąd:" + d.Message;
                }
            }
        }
        /// <summary>
        /// Returns every named column of every row as one flat array in row order. Two columns over
        /// three rows give six items, with row r, column c at index r*2+c. Nothing is logged on
        /// success. No rows give an empty array. A failure while reading gives one empty string per
        /// column, and a failed command gives the single item "Błąd", which is logged.
        /// </summary>
        public String[] SQL_SelectSilent(String user, String g, String idurzadzenia, String komenda, String[] nazwa_kolumny)
        {
            String procedura = "";
            if (!k1.Debug.Equals("") && procedura.Equals(""))
            {
                procedura = new System.Diagnostics.StackFrame(1, true).GetMethod().Name;
            }
            try
            {
                String[] odpowiedź;
                List<string> x = new List<string>();
                using (SqlCommand cmd = new SqlCommand(komenda, polonczenie))
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        try
                        {
                            while (reader.Read())
                            {
                                for (int i = 0; i < nazwa_kolumny.Length; i++)
                                {
                                    x.Add(reader[nazwa_kolumny[i]].ToString());
                                }
                            }
                            odpowiedź = x.ToArray();
                            reader.Close();

                        }
                        catch
                        {
                            // The fallback has one empty string per requested column, the same
                            // shape as a single empty row.
                            odpowiedź = new String[nazwa_kolumny.Length];
                            for (int i = 0; i < nazwa_kolumny.Length; i++)
                            {
                                odpowiedź[i] = "";
                            }
                        }
                        return odpowiedź;

                    }
                }
            }
            catch (Exception e)
            {
                try
                {
                    String[] odpowiedź = new String[1];
                    odpowiedź[0] = "Błąd";
                    String es = e.ToString();
                    dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_Select:(" + komenda + "):" + es, procedura);
                    return odpowiedź;
                }
                catch (Exception d)
                {
                    String[] odpowiedź = new String[1];
                    odpowiedź[0] = "Błąd";
                    String es = d.ToString();
                    return odpowiedź;
                }
            }
        }
        /// <summary>
        /// Gives the same flat array as SQL_SelectSilent, but logs and resets lastsqlerr. With no
        /// rows, the log step's index 0 throws, so the result is one empty string per column and
        /// lastsqlerr holds that exception, the same shape a read error produces. A failed command
        /// returns the single item "Błąd" and stores the exception in lastsqlerr.
        /// </summary>
        public String[] SQL_Select(String user, String g, String idurzadzenia, String komenda, String[] nazwa_kolumny)
        {
            lastsqlerr = "";
            String procedura = "";
            try
            {
                if (!k1.Debug.Equals("") && procedura.Equals(""))
                {
                    procedura = new System.Diagnostics.StackFrame(1, true).GetMethod().Name;
                }
                String[] odpowiedź;
                List<string> x = new List<string>();
                dologuIU(user, g, idurzadzenia, "SQL_Select:" + komenda, procedura);
                using (SqlCommand cmd = new SqlCommand(komenda, polonczenie))
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {

                        try
                        {
                            while (reader.Read())
                            {
                                for (int i = 0; i < nazwa_kolumny.Length; i++)
                                {
                                    x.Add(reader[nazwa_kolumny[i]].ToString());
                                }
                            }
                            odpowiedź = x.ToArray();
                            reader.Close();
                            // Reading index 0 here is what sends an empty result into the catch
                            // below.
                            dologuIU(user, g, idurzadzenia, "SQL_Select:Odp[0]:" + odpowiedź[0].ToString(), procedura);

                        }
                        catch (Exception re)
                        {                            
                            // Holds either a read error or the index error from an empty result.
                            lastsqlerr = re.ToString();
                            odpowiedź = new String[nazwa_kolumny.Length];
                            for(int i = 0; i < nazwa_kolumny.Length; i++)
                            {
                                odpowiedź[i] = "";
                            }

                            dologuIU(user, g, idurzadzenia, "SQL_Select:Odp[0]:(brak)" + lastsqlerr);
                        }
                        return odpowiedź;

                    }
                }
            }
            catch (Exception e)
            {
                lastsqlerr = e.ToString();
                try
                {
                    String[] odpowiedź = new String[1];
                    odpowiedź[0] = "Błąd";
                    String es = e.ToString();
                    dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_Select:(" + komenda + "):" + es, procedura);
                    return odpowiedź;
                }
                catch (Exception d)
                {
                    lastsqlerr = d.ToString();
                    String[] odpowiedź = new String[1];
                    odpowiedź[0] = "Błąd";
                    String es = d.ToString();
                    dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_Select(2):(" + komenda + "):" + es, procedura);
                    return odpowiedź;
                }
            }
        }
        /// <summary>
        /// Like SQL_Select, returning the same flat row-order array when rows exist. No rows give
        /// the single item "!pusta!", a failure while reading gives "błąd" in lower case, and a
        /// failed command gives "Błąd". lastsqlerr is not touched.
        /// </summary>
        public String[] SQL_Selectpusta(String user, String g, String idurzadzenia, String komenda, String[] nazwa_kolumny)
        {
            String procedura = "";
            if (!k1.Debug.Equals("") && procedura.Equals(""))
            {
                procedura = new System.Diagnostics.StackFrame(1, true).GetMethod().Name;
            }
            try
            {
                String[] odpowiedź;
                List<string> x = new List<string>();
                dologuIU(user, g, idurzadzenia, "SQL_Select:" + komenda, procedura);
                using (SqlCommand cmd = new SqlCommand(komenda, polonczenie))
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        try
                        {
                            // Records whether at least one row was read, because that decides
                            // between the data and the "!pusta!" marker.
                            Boolean wynik = false;
                            while (reader.Read())
                            {
                                for (int i = 0; i < nazwa_kolumny.Length; i++)
                                {
                                    x.Add(reader[nazwa_kolumny[i]].ToString());
                                }
                                wynik = true;
                            }
                            reader.Close();
                            if (wynik)
                            {
                                    odpowiedź = x.ToArray();
                            }
                            else
                            {
                                odpowiedź = new String[1];
                                    odpowiedź[0] = "!pusta!";
                            }
                            dologuIU(user, g, idurzadzenia, "SQL_Select:Odp[0]:" + odpowiedź[0].ToString(), procedura);

                        }
                        catch
                        {
                            // Lower-case "błąd" marks a read failure, as distinct from the
                            // capitalised "Błąd" of a failed command.
                            odpowiedź = new String[1];
                            odpowiedź[0] = "błąd";
                            dologuIU(user, g, idurzadzenia, "SQL_Select:Odp[0]:(brak)" + odpowiedź[0].ToString(), procedura);
                        }
                        return odpowiedź;

                    }
                }
            }
            catch (Exception e)
            {
                try
                {
                    String[] odpowiedź = new String[1];
                    odpowiedź[0] = "Błąd";
                    String es = e.ToString();
                    dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_Select:(" + komenda + "):" + es, procedura);
                    return odpowiedź;
                }
                catch (Exception d)
                {
                    String[] odpowiedź = new String[1];
                    odpowiedź[0] = "Błąd";
                    String es = d.ToString();
                    dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_Select(2):(" + komenda + "):" + es, procedura);
                    return odpowiedź;
                }
            }
        }
        /// <summary>
        /// Turns an empty reply from SQL_SelectStr into "!pusta!". "Błąd" passes through unchanged.
        /// </summary>
        public String SQL_SelectStr_pusta(String user, String g, String idurzadzenia, String komenda, String[] nazwa_kolumny, String DelemiterCol, String DelemiterRow)
        {
            String odpowiedź = SQL_SelectStr(user, g, idurzadzenia, komenda, nazwa_kolumny, DelemiterCol, DelemiterRow);
            if (odpowiedź.Equals("")) odpowiedź = "!pusta!";
            return odpowiedź;
        }
        /// <summary>
        /// Serialises rows with separators supplied by the caller. Every value is followed by
        /// DelemiterCol, including the last one in a row, and every row by DelemiterRow. Columns
        /// a,b with ";" and "|" over rows (1,2),(3,4) give "1;2;|3;4;|". No rows give "". Any
        /// failure gives "Błąd", and the exception appears only in the log.
        /// </summary>
        public String SQL_SelectStr(String user, String g, String idurzadzenia, String komenda, String[] nazwa_kolumny, String DelemiterCol, String DelemiterRow)
        {
            String odpowiedź = "";
            String procedura = "";
            if (!k1.Debug.Equals("") && procedura.Equals(""))
            {
                procedura = new System.Diagnostics.StackFrame(1, true).GetMethod().Name;
            }
            try
            {
                List<string> x = new List<string>();
                dologuIU(user, g, idurzadzenia, "SQL_SelectStr:" + komenda, procedura);
                using (SqlCommand cmd = new SqlCommand(komenda, polonczenie))
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            for (int i = 0; i < nazwa_kolumny.Length; i++)
                            {
                                    odpowiedź = odpowiedź + reader[nazwa_kolumny[i]].ToString();

                                // The column separator is added after each value, so each row ends
                                // with DelemiterCol followed by DelemiterRow.
                                odpowiedź = odpowiedź + DelemiterCol;
                            }
                            odpowiedź = odpowiedź + DelemiterRow;
                        }
                        reader.Close();
                        dologuIU(user, g, idurzadzenia, "SQL_SelectStr:odp:" + odpowiedź, procedura);
                        return odpowiedź;
                    }
                }
            }
            catch (Exception e)
            {
                try
                {
                    odpowiedź = "Błąd";
                    String es = e.ToString();
                    dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_SelectStr:" + es, procedura);
                    return odpowiedź;
                }
                catch(Exception d)
                {
                    return "Błąd:" + d.Message;
                }
            }
        }
        /// <summary>
        /// Treats each character as one byte of UTF-8 and decodes the bytes. The low eight bits of
        /// every char become a byte. Chars U+00C5 U+0082 give bytes C5 82, which decode to "ł".
        /// Chars above U+00FF keep only their low byte, because the cast is unchecked by default.
        /// </summary>
        public String CodeToUtf8(String utf8String)
        {
            byte[] bytes = new byte[utf8String.Length];
            for (int i = 0; i < utf8String.Length; ++i)
            {
                bytes[i] = (byte)utf8String[i];
            }
            return System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }
        /// <summary>
        /// Encodes the string with Encoding.Default, whose code page depends on the runtime and
        /// machine, then decodes those bytes as UTF-8. Bytes that do not form valid UTF-8 become
        /// replacement characters.
        /// </summary>
        public String DecodeFromUtf8(String utf8_String)
        {
            byte[] strBytes = System.Text.Encoding.Default.GetBytes(utf8_String);
            return System.Text.Encoding.UTF8.GetString(strBytes);
        }
        /// <summary>
        /// Follows the same contract as Sql_Update_PZ: the last row's value of nazwa_kolumny,
        /// "Brak" with no rows, and the exception text on failure.
        /// </summary>
        public String Sql_Update(String user, String g, String idurzadzenia, String komenda, String nazwa_kolumny)
        {
            String procedura = "";
            if (!k1.Debug.Equals("") && procedura.Equals(""))
            {
                procedura = new System.Diagnostics.StackFrame(1, true).GetMethod().Name;
            }
            String odpowiedź = "Brak";
            try
            {
                dologuIU(user, g, idurzadzenia, "Sql_Update:" + komenda, procedura);

                using (SqlCommand cmd = new SqlCommand(komenda, polonczenie))
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            odpowiedź = reader[nazwa_kolumny].ToString();
                        }
                        reader.Close();
                        dologuIU(user, g, idurzadzenia, "Sql_Update:odp:" + odpowiedź, procedura);
                        return odpowiedź;
                    }
                }
            }
            catch (Exception e)
            {
                try
                {
                    odpowiedź = e.ToString();
                    dologuIU(user, g, idurzadzenia, "BŁĄD:Sql_Update" + odpowiedź, procedura);
                    return odpowiedź;
                }
                catch (Exception s)
                {
                    return "Błąd:" + s.Message;
                }
            }
        }
        /// <summary>
        /// Closes the shared connection; komenda is only written to the log. Only the constructor
        /// opens the connection, so every later query on this instance goes to its error path.
        /// Returns "wykonano" or the exception text.
        /// </summary>
        public String Closedb(String user, String g, String idurzadzenia, String komenda)
        {
            String procedura = "";
            if (!k1.Debug.Equals("") && procedura.Equals(""))
            {
                procedura = new System.Diagnostics.StackFrame(1, true).GetMethod().Name;
            }
            String odp;
            try
            {
                dologuIU(user, g, idurzadzenia, "closedb:" + komenda, procedura);
                polonczenie.Close();

                odp = "wykonano";
            }
            catch (Exception e)
            {
                odp = e.ToString();
                dologuIU(user, g, idurzadzenia, "BŁĄD:closedb" + odp, procedura);
            }
            return odp;
        }
        /// <summary>
        /// Turns an empty reply from WykonajDEL into "!pusta!"; any other reply is returned as is.
        /// </summary>
        public String WykonajDEL_pusta(String user, String g, String idurzadzenia, String komenda)
        {
            String odpowiedź = WykonajDEL(user, g, idurzadzenia, komenda);
            if (odpowiedź.Equals("")) odpowiedź = "!pusta!";
            return odpowiedź;
        }
        /// <summary>
        /// Runs komenda with ExecuteNonQuery. It returns "wykonano" when at least one row was
        /// affected and the exception text on failure. Otherwise it returns "Brak", which also
        /// covers the -1 that ExecuteNonQuery reports for statements without a row count, such as
        /// under SET NOCOUNT ON.
        /// </summary>
        public String WykonajDEL(String user, String g, String idurzadzenia, String komenda)
        {
            String procedura = "";
            if (!k1.Debug.Equals("") && procedura.Equals(""))
            {
                procedura = new System.Diagnostics.StackFrame(1, true).GetMethod().Name;
            }
            String odpowiedź = "Brak";
            try
            {
                dologuIU(user, g, idurzadzenia, "Wykonajdb:" + komenda, procedura);

                using (SqlCommand cmd = new SqlCommand(komenda, polonczenie))
                {
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        odpowiedź = "wykonano";
                    }
                    dologuIU(user, g, idurzadzenia, "Wykonajdb:odp:" + odpowiedź, procedura);
                }
            }
            catch (Exception e)
            {
                odpowiedź = e.ToString();
                dologuIU(user, g, idurzadzenia, "BŁĄD:Wykonajdb" + odpowiedź, procedura);
            }
            return odpowiedź;
        }
        /// <summary>
        /// Turns an empty reply from WykonajUPD into "!pusta!"; any other reply is returned as is.
        /// </summary>
        public String WykonajUPD_pusta(String user, String g, String idurzadzenia, String komenda)
        {
            String odpowiedź = WykonajUPD(user, g, idurzadzenia, komenda);
            if (odpowiedź.Equals("")) odpowiedź = "!pusta!";
            return odpowiedź;
        }
        /// <summary>
        /// Same contract and log text as WykonajDEL.
        /// </summary>
        public String WykonajUPD(String user, String g, String idurzadzenia, String komenda)
        {
            String procedura = "";
            if (!k1.Debug.Equals("") && procedura.Equals(""))
            {
                procedura = new System.Diagnostics.StackFrame(1, true).GetMethod().Name;
            }
            String odpowiedź = "Brak";
            try
            {
                dologuIU(user, g, idurzadzenia, "Wykonajdb:" + komenda, procedura);

                using (SqlCommand cmd = new SqlCommand(komenda, polonczenie))
                {
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        odpowiedź = "wykonano";
                    }
                    dologuIU(user, g, idurzadzenia, "Wykonajdb:odp:" + odpowiedź, procedura);
                }
            }
            catch (Exception e)
            {
                odpowiedź = e.ToString();
                dologuIU(user, g, idurzadzenia, "BŁĄD:Wykonajdb" + odpowiedź, procedura);
            }
            return odpowiedź;
        }
        /// <summary>
        /// Returns the affected row count when it is positive. It returns -2 when ExecuteNonQuery
        /// reports 0 or -1, and -3 on any exception. Nothing is logged.
        /// </summary>
        public int WykonajUPDLngSilent(String user, String g, String idurzadzenia, String komenda)
        {
            String procedura = "";
            if (!k1.Debug.Equals("") && procedura.Equals(""))
            {
                procedura = new System.Diagnostics.StackFrame(1, true).GetMethod().Name;
            }
            Int32 odpowiedź = -1;
            try
            {
                using (SqlCommand cmd = new SqlCommand(komenda, polonczenie))
                {
                    int r = cmd.ExecuteNonQuery();
                    if (r > 0)
                    {
                        return r;
                    }
                    else odpowiedź = -2;
                }
            }
            catch (Exception)
            {
                odpowiedź = -3;
            }
            return odpowiedź;
        }
        /// <summary>
        /// Uses the same codes as WykonajUPDLngSilent, with the command logged. A positive count
        /// returns before the result is logged, and on failure only the code -3 is logged, not the
        /// exception.
        /// </summary>
        public int WykonajUPDLng(String user, String g, String idurzadzenia, String komenda)
        {
            String procedura = "";
            if (!k1.Debug.Equals("") && procedura.Equals(""))
            {
                procedura = new System.Diagnostics.StackFrame(1, true).GetMethod().Name;
            }
            Int32 odpowiedź = -1;
            try
            {
                dologuIU(user, g, idurzadzenia, "Wykonajdb:" + komenda, procedura);

                using (SqlCommand cmd = new SqlCommand(komenda, polonczenie))
                {
                    int r = cmd.ExecuteNonQuery();
                    if (r > 0)
                    {
                        return r;
                    }
                    else odpowiedź = -2;
                    // Reached only when the count was zero or negative.
                    dologuIU(user, g, idurzadzenia, "Wykonajdb:odp:" + odpowiedź, procedura);
                }
            }
            catch (Exception)
            {
                odpowiedź = -3;
                dologuIU(user, g, idurzadzenia, "BŁĄD:Wykonajdb" + odpowiedź, procedura);
            }
            return odpowiedź;
        }
        /// <summary>
        /// Turns an empty reply from WykonajIIN into "!pusta!"; any other reply is returned as is.
        /// </summary>
        public String WykonajIIN_pusta(String user, String g, String idurzadzenia, String komenda)
        {
            String odpowiedź = WykonajIIN(user, g, idurzadzenia, komenda);
            if (odpowiedź.Equals("")) odpowiedź = "!pusta!";
            return odpowiedź;
        }
        /// <summary>
        /// Same contract as WykonajDEL, logged under the name WykonajIIN.
        /// </summary>
        public String WykonajIIN(String user, String g, String idurzadzenia, String komenda)
        {
            String procedura = "";
            if (!k1.Debug.Equals("") && procedura.Equals(""))
            {
                procedura = new System.Diagnostics.StackFrame(1, true).GetMethod().Name;
            }
            String odpowiedź = "Brak";
            try
            {
                dologuIU(user, g, idurzadzenia, "WykonajIIN:" + komenda, procedura);

                using (SqlCommand cmd = new SqlCommand(komenda, polonczenie))
                {
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        odpowiedź = "wykonano";
                    }
                    dologuIU(user, g, idurzadzenia, "WykonajIIN:odp:" + odpowiedź, procedura);
                }
            }
            catch (Exception e)
            {
                odpowiedź = e.ToString();
                dologuIU(user, g, idurzadzenia, "BŁĄD:WykonajIIN" + odpowiedź, procedura);
            }
            return odpowiedź;
        }
        /// <summary>
        /// Same contract as WykonajIIN, with no logging.
        /// </summary>
        public String WykonajIINsilent(String user, String g, String idurzadzenia, String komenda)
        {
            String procedura = "";
            if (!k1.Debug.Equals("") && procedura.Equals(""))
            {
                procedura = new System.Diagnostics.StackFrame(1, true).GetMethod().Name;
            }
            String odpowiedź = "Brak";
            try
            {
                using (SqlCommand cmd = new SqlCommand(komenda, polonczenie))
                {
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        odpowiedź = "wykonano";
                    }
                }
            }
            catch (Exception e)
            {
                odpowiedź = e.ToString();
            }
            return odpowiedź;
        }
        /// <summary>
        /// Concatenates the named columns of all rows with no separator, so rows (1,2),(3,4) give
        /// "1234". No rows give "", and a failure gives the exception text.
        /// </summary>
        public String SQL_Select_ciag(String user, String g, String idurzadzenia, String komenda, String[] nazwa_kolumny)
        {
            String procedura = "";
            if (!k1.Debug.Equals("") && procedura.Equals(""))
            {
                procedura = new System.Diagnostics.StackFrame(1, true).GetMethod().Name;
            }
            String odpowiedź = "";
            try
            {
                dologuIU(user, g, idurzadzenia, "SQL_Select_ciag:" + komenda, procedura);
                List<string> x = new List<string>();
                using (SqlCommand cmd = new SqlCommand(komenda, polonczenie))
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            for (int i = 0; i < nazwa_kolumny.Length; i++)
                            {
                                // Both branches append the value the same way, so the result is
                                // plain concatenation.
                                if (odpowiedź.Equals(""))
                                {
                                    odpowiedź = reader[nazwa_kolumny[i]].ToString();
                                }
                                else
                                    odpowiedź = odpowiedź + reader[nazwa_kolumny[i]].ToString();
                            }
                        }
                        dologuIU(user, g, idurzadzenia, "SQL_Select_ciag:odp:" + odpowiedź, procedura);
                    }
                }
            }
            catch (Exception e)
            {
                odpowiedź = e.ToString();
                dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_Select_ciag" + odpowiedź, procedura);
            }
            return odpowiedź;
        }
        //blob
        public byte[] SQL_Select_byte(String user, String g, String idurzadzenia, String komenda, String[] nazwa_kolumny)
        {
            String procedura = "";
            if (!k1.Debug.Equals("") && procedura.Equals(""))
            {
                procedura = new System.Diagnostics.StackFrame(1, true).GetMethod().Name;
            }
            try
            {

                dologuIU(user, g, idurzadzenia, "SQL_Select_byte:" + komenda, procedura);
                List<string> x = new List<string>();
                using (SqlCommand cmd = new SqlCommand(komenda, polonczenie))
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Returns the first row's first named column, cast to byte[]. A NULL
                            // value fails the cast and lands in the catch. A failure returns a
                            // two-byte array of zeros, logged.
                            return (byte[])reader[nazwa_kolumny[0]];
                        }
                        dologuIU(user, g, idurzadzenia, "SQL_Select_byte:odp:tablica", procedura);
                    }
                }
            }
            catch (Exception e)
            {
                try
                {
                    String odpowiedź = e.ToString();
                    dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_Select_byte" + odpowiedź, procedura);
                    return new byte[2];
                }
                catch { }
            }
            // Reached when no row came back, giving a one-byte array of zeros.
            return new byte[1];
        }
        /// <summary>
        /// Concatenates values as SQL_Select_ciag does. Along the way liczba_znakow_out collects
        /// each value's length, comma-separated, so "ab" then "c" give "2,1". A failure returns the
        /// exception text.
        /// </summary>
        public String SQL_Select_ciag_Pocket(String user, String g, String idurzadzenia, String komenda, String[] nazwa_kolumny, String liczba_znakow_out)
        {
            String procedura = "";
            if (!k1.Debug.Equals("") && procedura.Equals(""))
            {
                procedura = new System.Diagnostics.StackFrame(1, true).GetMethod().Name;
            }
            String odpowiedź = "";
            try
            {
                dologuIU(user, g, idurzadzenia, "SQL_Select_ciag_Pocket:" + komenda, procedura);
                List<string> x = new List<string>();
                using (SqlCommand cmd = new SqlCommand(komenda, polonczenie))
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            for (int i = 0; i < nazwa_kolumny.Length; i++)
                            {
                                if (odpowiedź.Equals(""))
                                {
                                    odpowiedź = reader[nazwa_kolumny[i]].ToString();
                                    liczba_znakow_out = reader[nazwa_kolumny[i]].ToString().Length + "";
                                }
                                else
                                {
                                    odpowiedź = odpowiedź + reader[nazwa_kolumny[i]].ToString();
                                    liczba_znakow_out = liczba_znakow_out + "," + reader[nazwa_kolumny[i]].ToString().Length + "";
                                }
                            }
                        }
                        dologuIU(user, g, idurzadzenia, "SQL_Select_ciag_Pocket:odp:" + odpowiedź, procedura);
                    }
                }
            }
            catch (Exception e)
            {
                odpowiedź = e.ToString();
                dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_Select_ciag_Pocket" + odpowiedź, procedura);
            }
            return odpowiedź;
        }


        /// <summary>
        /// Gg_ uses its varlong to score digits and the device id.
        /// </summary>
        Proste zmr = new Proste();

        public string Pskr()
        {
            return k1.Pskr;
        }

        public string Spartie()
        {
            return k1.S_partie;
        }


        /// <summary>
        /// Lists the columns of nazwaTabeli from INFORMATION_SCHEMA.COLUMNS as a comma-separated
        /// string. Names listed in bezPol, separated by '#' and compared without regard to case,
        /// are left out. Columns ID, Nazwa, Cena with bezPol "id#CENA" give "Nazwa". The name is
        /// matched in every schema, and with no ORDER BY the order is whatever the server returns.
        /// Unlike the other query methods, failures are rethrown.
        /// </summary>
        public string PobierzNazwyKolumnBezWybranych(string nazwaTabeli, string bezPol)
        {
            try
            {
                // RemoveEmptyEntries means an empty bezPol, or doubled '#', excludes nothing
                // extra. A null bezPol throws and is wrapped below.
                var bezPolHashSet = new HashSet<string>(
                    bezPol.Split(new[] { "#" }, StringSplitOptions.RemoveEmptyEntries),
                    StringComparer.OrdinalIgnoreCase);


                string columns = "";
                using (var cmd = new SqlCommand(@"
                    SELECT COLUMN_NAME 
                    FROM INFORMATION_SCHEMA.COLUMNS 
                    WHERE TABLE_NAME = @TableName
                ", polonczenie))
                {
                    // The table name goes in as a parameter, not as part of the SQL text.
                    cmd.Parameters.AddWithValue("@TableName", nazwaTabeli);

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {

                        while (reader.Read())
                        {
                            string columnName = reader["COLUMN_NAME"].ToString();
                            if (!bezPolHashSet.Contains(columnName))
                            {
                                // A comma is placed only between names, so there is none before
                                // the first or after the last.
                                if (!columns.Equals(""))
                                    columns += ",";
                                columns += columnName;
                            }
                        }
                    }
                }

                return columns;
            }
            catch (Exception e)
            {
                // The original exception is kept as InnerException, and its message is repeated in
                // the new message.
                throw new Exception("Błąd podczas pobierania kolumn: " + e.Message, e);
            }
        }
    }
}
