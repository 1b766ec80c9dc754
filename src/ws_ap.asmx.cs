/*
 * Serves SOAP calls from mobile and shop devices that exchange files and short messages with a
 * central server. Uploads are appended to files or inserted as rows, and the queue-style downloads
 * hand out one file or row per call and then remove it. Most web methods first pass user, g and
 * the device id to pb1.IsTokenOkIU and stop with a marker string when the check fails; the public
 * helpers WyslijDoSerwera and PobierzDoUrzadzenia rely on their callers for that. SQL text is
 * built with string.Format and run through pb1, which also logs errors. Failures usually come back
 * as "Błąd", "błąd" or "!pusta!" rather than as exceptions, so clients compare the returned text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.IO;
using System.Data.SqlTypes;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.Sql;
using System.Net.NetworkInformation;
using System.Net.Mail;

namespace welrotix
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class ws_ap : System.Web.Services.WebService
    {
        /// <summary>
        /// Every token check, SQL statement and error log entry in this class goes through this one
        /// pb1 instance.
        /// </summary>
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "ap");
        /// <summary>
        /// zmr.ReplaceAmrykany is applied to most caller-supplied values before they are formatted
        /// into SQL text; dane in WyslijDoSerwera, table names and values read back from the
        /// database are handled differently.
        /// </summary>
        Proste zmr = new Proste();
        /// <summary>
        /// Appends plikdane to a file in the IMP folder of kier_kod. File.AppendText creates the
        /// file when it is absent and otherwise writes at its end, so several calls with the same
        /// pliknazwa build one file from consecutive chunks.
        /// </summary>
        [WebMethod]
        public string AP_WyslijDoCentrali(string user, string g, string idurzadzenia, string plikdane, string pliknazwa, string kier_kod)
        {
            // The method name in the fourth argument goes to the token check with the credentials;
            // a failed check returns before any disk access.
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "AP_WyslijDoCentrali") == false) { return "Błąd"; }
            try
            {
                string katalog = @"C:\TALTAVIO_POCKET\" + kier_kod + @"\ANDROID\IMP\";
                string sciezka = katalog + "\\" + pliknazwa;
                // Both checks are needed: the first rejects a kier_kod such as "..\Windows", whose
                // katalog resolves to C:\Windows\ANDROID\IMP\ outside the root, and the second
                // rejects a pliknazwa containing ".." that would leave the IMP folder.
                if (!A_WSrodkuKatalogu(katalog, @"C:\TALTAVIO_POCKET\") || !A_WSrodkuKatalogu(sciezka, katalog)) { return "Błąd"; }
                // The IMP folder must already exist; AppendText throws when it is missing, and the
                // catch logs the exception and returns "Błąd".
                using (StreamWriter sw = File.AppendText(sciezka))
                {
                    sw.Write(plikdane);
                }
                return "OK";
            }
            catch (Exception z)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:AP_WyslijDoCentrali" + z.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Same upload as AP_WyslijDoCentrali, but into the ZeSklepu folder of a shop and till pair
        /// under the exchange root.
        /// </summary>
        [WebMethod]
        public string AS_WyslijDoCentrali(string user, string g, string idurzadzenia, string plikdane, string pliknazwa, string sklep_kod, string kasa_kod)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "AS_WyslijDoCentrali") == false) { return "Błąd"; }
            try
            {
                // Empty shop or till codes fall back to the folder names "sklepy" and "kasa", so
                // devices without codes share one default folder. A null code throws inside the
                // try and ends as a logged "Błąd".
                if (sklep_kod.Equals(""))
                    sklep_kod = "sklepy";
                if (kasa_kod.Equals(""))
                    kasa_kod = "kasa";
                string katalog = @"C:\TALTAVIO_WYMIANA\" + sklep_kod + @"\" + kasa_kod + @"\ZeSklepu\";
                // No extra separator is added because katalog already ends with one.
                string sciezka = katalog + pliknazwa;
                if (!A_WSrodkuKatalogu(katalog, @"C:\TALTAVIO_WYMIANA\") || !A_WSrodkuKatalogu(sciezka, katalog)) { return "Błąd"; }
                using (StreamWriter sw = File.AppendText(sciezka))
                {
                    sw.Write(plikdane);
                }
                return "OK";
            }
            catch (Exception z)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:AS_WyslijDoCentrali" + z.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Hands out one file from the driver's EXP folder per call and deletes it after reading,
        /// so a client drains the folder by calling until it gets "!pusta!". Markers here are
        /// lowercase "błąd".
        /// </summary>
        [WebMethod]
        public string AP_PobierzZcentrali(string user, string g, string idurzadzenia, string kier_kod)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "AP_PobierzZcentrali") == false) { return "błąd"; }
            string sciezka = @"C:\TALTAVIO_POCKET\" + kier_kod + @"\ANDROID\EXP\";
            // Only the folder is checked; file names come from the directory listing, not from the
            // caller.
            if (!A_WSrodkuKatalogu(sciezka, @"C:\TALTAVIO_POCKET\")) { return "błąd"; }
            // This listing and the path check above run before the try, so an exception here, such
            // as a missing EXP folder, reaches the client as a SOAP fault instead of being logged.
            DirectoryInfo folder = new DirectoryInfo(sciezka);
            var fileList = folder.GetFiles("*.*", SearchOption.TopDirectoryOnly);
            try
            {
                foreach (FileInfo plik in fileList)
                {
                    // The existence check skips a file that vanished after the listing, for
                    // example one already taken by a parallel call, and moves on.
                    if (File.Exists(sciezka + plik.Name) == true)
                    {
                        FileInfo p = new FileInfo(sciezka + plik.Name);
                        // BinaryReader.ReadString reads one length-prefixed string (a 7-bit
                        // encoded byte count, then UTF-8 text), so exported files must use that
                        // format, as BinaryWriter.Write(string) produces; anything after the first
                        // string is not returned.
                        BinaryReader b = new BinaryReader(File.Open(sciezka + plik.Name, FileMode.Open, FileAccess.Read)); string PlikDane = b.ReadString(); b.Close();
                        // Deleting after the read is what advances the queue; if Delete throws,
                        // the catch returns "błąd" and the same file is offered again on the next
                        // call.
                        p.Delete();
                        // The reply is the file name, a fixed separator and the content, which the
                        // client splits on that separator.
                        return plik.Name + "!@JJH1l210!0#" + PlikDane;
                    }
                }
                // Reached when the folder is empty or every listed file had already disappeared.
                return "!pusta!";
            }
            catch (Exception z)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:FF_Download_from_Taltavio:" + z.ToString());
                return "błąd";
            }
        }

        /// <summary>
        /// Shop-side counterpart of AP_PobierzZcentrali: reads the DoSklepu folder, hands out only
        /// .xml, .7z and .txt files, one per call, and deletes each after reading.
        /// </summary>
        [WebMethod]
        public string AS_PobierzZcentrali(string user, string g, string idurzadzenia, string sklep_kod, string kasa_kod)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "AS_PobierzZcentrali") == false) { return "błąd"; }
            // Same defaults as AS_WyslijDoCentrali, so code-less uploads and downloads meet under
            // sklepy\kasa. This runs outside the try, so a null code surfaces as a SOAP fault.
            if (sklep_kod.Equals(""))
                sklep_kod = "sklepy";
            if (kasa_kod.Equals(""))
                kasa_kod = "kasa";
            string sciezka = @"C:\TALTAVIO_WYMIANA\" + sklep_kod + @"\" + kasa_kod + @"\DoSklepu\";
            if (!A_WSrodkuKatalogu(sciezka, @"C:\TALTAVIO_WYMIANA\")) { return "błąd"; }
            DirectoryInfo folder = new DirectoryInfo(sciezka);
            // SelectMany is lazy, so the GetFiles calls run when the foreach enumerates them
            // inside the try; a missing folder is therefore logged and answered with "błąd".
            // Patterns are tried in order, so each call returns an .xml file when one exists, else
            // a .7z, else a .txt.
            var fileList = new string[] { "*.xml", "*.7z", "*.txt" }.SelectMany(w => folder.GetFiles(w, SearchOption.TopDirectoryOnly));
            try
            {
                foreach (FileInfo plik in fileList)
                {
                    if (File.Exists(sciezka + plik.Name) == true)
                    {
                        FileInfo p = new FileInfo(sciezka + plik.Name);
                        // Files must be in the same length-prefixed string format as in
                        // AP_PobierzZcentrali.
                        BinaryReader b = new BinaryReader(File.Open(sciezka + plik.Name, FileMode.Open, FileAccess.Read)); string PlikDane = b.ReadString(); b.Close();
                        p.Delete();
                        return plik.Name + "!@JJH1l210!0#" + PlikDane;
                    }
                }
                return "!pusta!";
            }
            catch (Exception z)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:AS_PobierzZcentrali:" + z.ToString());
                return "błąd";
            }
        }

        /// <summary>
        /// Lists the customers that have files waiting in the driver's EXP folder: the reply is
        /// their "name code" strings glued together, and liczba_liter holds each string's length
        /// followed by ';' so the client can cut them apart. zw_znacznik echoes znacznik so the
        /// client can pair reply and request.
        /// </summary>
        [WebMethod]
        public string AP_Lista_Kontrahentow(string user, string g, string idurzadzenia, string data, string kierowca, out string liczba_kontrahentow, string znacznik, out string zw_znacznik, out string liczba_liter)
        {
            zw_znacznik = znacznik; liczba_liter = ""; liczba_kontrahentow = "";
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return "Błąd"; }
                DirectoryInfo folder = new DirectoryInfo(@"C:\TALTAVIO_POCKET\" + kierowca + @"\ANDROID\EXP" + @"\");
                // AllDirectories also lists files in subfolders of EXP, and their name prefixes
                // take part in the customer lookup.
                var fileList = folder.GetFiles("*.*", SearchOption.AllDirectories);
                string wynik = A_Wydziel_Kontrahentow_wewnetrzna_metoda(user, g, idurzadzenia, fileList, out  liczba_liter);
                // Counts the entries of liczba_liter by splitting on ';' and dropping the empty
                // element after the last one; for example "4;4;0;" gives "3".
                liczba_kontrahentow = (liczba_liter.Split(';').Count() - 1).ToString();
                return wynik;
            }
            catch (Exception z)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:FF_Lista_Kontrahentow:" + z.ToString());
                // On an exception the out values carry fixed error codes and the return value is
                // the exception text itself, not a marker.
                liczba_kontrahentow = "Błąd 1008"; liczba_liter = "Błąd 1009";
                return z.ToString();
            }
        }

        /// <summary>
        /// Same listing as AP_Lista_Kontrahentow for the shop export folder, whose layout has no
        /// ANDROID level.
        /// </summary>
        [WebMethod]
        public string AS_Lista_Kontrahentow(string user, string g, string idurzadzenia, string data, string kierowca, out string liczba_kontrahentow, string znacznik, out string zw_znacznik, out string liczba_liter)
        {
            zw_znacznik = znacznik; liczba_liter = ""; liczba_kontrahentow = "";
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return "Błąd"; }
                DirectoryInfo folder = new DirectoryInfo(@"C:\TALTAVIO_POCKET_SKLEPY\" + kierowca + @"\EXP" + @"\");
                var fileList = folder.GetFiles("*.*", SearchOption.AllDirectories);
                string wynik = A_Wydziel_Kontrahentow_wewnetrzna_metoda(user, g, idurzadzenia, fileList, out  liczba_liter);
                liczba_kontrahentow = (liczba_liter.Split(';').Count() - 1).ToString();
                return wynik;
            }
            catch (Exception z)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:FF_Lista_Kontrahentow:" + z.ToString());
                liczba_kontrahentow = "Błąd 1008"; liczba_liter = "Błąd 1009";
                return z.ToString();
            }
        }

        /// <summary>
        /// Turns the separator-joined rows from A_CustomerName into one unseparated string plus a
        /// list of lengths. Example: "AB 1", separator, "CD 2", separator splits into "AB 1", "CD
        /// 2" and a trailing empty string, giving "AB 1CD 2" and "4;4;0;". A "Błąd" from
        /// A_CustomerName passes through as one entry of length 4.
        /// </summary>
        private string A_Wydziel_Kontrahentow_wewnetrzna_metoda(string user, string g, string idurzadzenia, IEnumerable<FileInfo> fileList, out string numberOfLetters)
        {
            try
            {
                string toRet = "";
                numberOfLetters = "";
                string[] btt = A_CustomerName(user, g, idurzadzenia, fileList).Split(new string[] { @"///\\\" }, StringSplitOptions.None);
                foreach (string t in btt)
                {
                    toRet += t;
                    numberOfLetters += t.Length + ";";
                }
                return toRet;
            }
            catch (Exception z)
            {
                // On failure both results are empty strings, which the callers turn into a
                // customer count of "0".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wydziel_Kontrahentow_wewnetrzna_metoda" + z.ToString());
                string toRet = "";
                numberOfLetters = "";
                return toRet;
            }
        }

        /// <summary>
        /// Tells whether sciezka resolves to katalog itself or to something beneath it. Both are
        /// made absolute with Path.GetFullPath, which resolves "." and ".." segments and resolves
        /// relative paths against the process working directory, so the comparison sees the real
        /// target. GetFullPath throws on malformed paths; whether that is caught depends on the
        /// caller.
        /// </summary>
        private static bool A_WSrodkuKatalogu(string sciezka, string katalog)
        {
            string baza = Path.GetFullPath(katalog);
            // The trailing separator keeps a base of C:\A\ from accepting the sibling C:\AB\file.
            if (!baza.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baza += Path.DirectorySeparatorChar;
            string pelna = Path.GetFullPath(sciezka);
            // A path equal to the base without its trailing separator, such as C:\A for base
            // C:\A\, also counts as inside.
            if (!pelna.EndsWith(Path.DirectorySeparatorChar.ToString()) && string.Equals(pelna + Path.DirectorySeparatorChar, baza, StringComparison.OrdinalIgnoreCase))
                return true;
            // Case is ignored to match Windows paths. Example: C:\A\b\..\c becomes C:\A\c and is
            // accepted; C:\A\..\B becomes C:\B and is rejected.
            return pelna.StartsWith(baza, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads a whole file into memory; when the file does not exist it returns a one-byte zero
        /// array instead of throwing.
        /// </summary>
        private byte[] A_Pobierz_Wskazany_Plik(string sciezka)
        {
            if (File.Exists(sciezka) == true)
            {
                string FilePath = sciezka;
                byte[] DataToSave;
                FileInfo nazwa = new FileInfo(sciezka);
                long Dlugosc = nazwa.Length;
                // The long division happens before the conversion, so p holds whole megabytes:
                // 1,500,000 bytes gives 1.
                double p = Convert.ToDouble(nazwa.Length / 1000000);
                using (FileStream Stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
                {
                    BinaryReader Reader = new BinaryReader(Stream);
                    // The length is cast to int, so the file must be below 2 GB; ReadBytes returns
                    // fewer bytes only if the stream ends early.
                    DataToSave = Reader.ReadBytes((int)Dlugosc); Reader.Close();
                    return DataToSave;
                }
            }
            else
            {
                byte[] by = new byte[1]; return by;
            }
        }

        /// <summary>
        /// Looks up display strings for the customers named by export files: the part of each file
        /// name before the first '_' is matched against the short name or the code, and each
        /// matching KONTRAHENCI row comes back as "KONH_NAZWA KONH_KOD" followed by the row
        /// separator.
        /// </summary>
        private string A_CustomerName(string user, string g, string idurzadzenia, IEnumerable<FileInfo> fileList)
        {
            try
            {
                string wynik = "";
                string Warunek_where = "";
                foreach (FileInfo fileInfo in fileList)
                {
                    // "ABC_7.xml" gives "ABC"; a name without '_' contributes the whole file name
                    // including its extension.
                    string[] klient = fileInfo.Name.Split('_');
                    // Only the first clause lacks a leading "or", and later ones rely on the
                    // previous clause ending in a space. Files ABC_1 and X9_2 yield conditions on
                    // 'ABC' or'd with conditions on 'X9'. Repeated prefixes add duplicate clauses
                    // but no duplicate rows.
                    if (Warunek_where.Equals(""))
                        Warunek_where += string.Format(" KONH_NAZ_SKROT like '{0}' or KONH_KOD like '{0}' ", zmr.ReplaceAmrykany(klient[0]));
                    else
                        Warunek_where += string.Format("or KONH_NAZ_SKROT like '{0}' or KONH_KOD like  '{0}'", zmr.ReplaceAmrykany(klient[0]));
                }
                string[] divide = new string[] { "test" };
                // With no files the condition is empty and the statement ends in a bare "where";
                // the outcome then depends on how pb1.SQL_Select reports the SQL error.
                string query = string.Format("Select KONH_NAZWA+' '+KONH_KOD as test from KONTRAHENCI where {0}", Warunek_where);
                // divide names the alias test, under which the joined name and code are read back.
                string[] Rtabela = pb1.SQL_Select(user, g, idurzadzenia, query, divide);
                foreach (string s in Rtabela)
                {
                    // Each row, the last included, is followed by the separator, which is why
                    // A_Wydziel_Kontrahentow_wewnetrzna_metoda sees a trailing empty element.
                    wynik += s + @"///\\\";
                }
                return wynik;
            }
            catch (Exception z)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:CustomerName" + z.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Second entry point for the same stock query; the token check happens inside
        /// ReturnWarehouseState.
        /// </summary>
        [WebMethod]
        public Product A_StanMagazynuGlownegoCentrali(string user, string g, string idurzadzenia, string productName, string sign)
        {
            return ReturnWarehouseState(user, g, idurzadzenia, productName, sign);
        }
        /// <summary>
        /// Returns the summed stock of one product, counting only rows whose shop, product group
        /// and warehouse ids are all 0. Sign echoes the caller's sign in every outcome; Quantity is
        /// "Błąd" on a failed token check, "Brak" when anything throws, otherwise the first value
        /// from SQL_Select.
        /// </summary>
        [WebMethod]
        public Product ReturnWarehouseState(string user, string g, string idurzadzenia, string productName, string sign)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { Product p = new Product(); p.Quantity = "Błąd"; p.Sign = sign; return p; }
                // The sum is cast to decimal(19,3), so 12.5 comes back as "12.500"; grouping by
                // PROD_ID gives one row per product whose PROD_NAZWA_ID matches.
                string query = string.Format(
                    @"Select replace(CAST(sum(SM.ILOSC_RAZEM)  AS decimal(19,3)),'.','.') as Ilosc  FROM [STANY_MAGAZYNOWE] as SM
                        inner join  Produkty as P on P.PROD_ID = SM.PROD_ID
                        Where P.PROD_NAZWA_ID = '{0}' and SM.ID_SKLEPU=0  and SM.ID_GRPROD=0 and SM.MAGAZYN_ID=0  group by P.PROD_ID", zmr.ReplaceAmrykany(productName));
                string[] divide = new string[] { "Ilosc" };
                string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, query, divide);
                // If SQL_Select returns no cells, wynik[0] throws and the catch answers "Brak".
                return new Product() { Quantity = wynik[0], Sign = sign };
            }
            catch (Exception z)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:ReturnWarehouseState:" + z.ToString()); return new Product() { Quantity = "Brak", Sign = sign };
            }
        }

        /// <summary>
        /// Returns the IMGD image of the product whose PROD_NAZWA_ID equals Nazwa_Towaru and echoes
        /// znacznik and the name. The array length doubles as a status: length 1 sets
        /// Nazwa_Towaru_zw to "Brak", length 2 to "Błąd 1010". On a failed token check the initial
        /// one-byte array is returned while the name stays unchanged.
        /// </summary>
        [WebMethod]
        public byte[] A_Obrazek_Produkt(string user, string g, string idurzadzenia, string Nazwa_Towaru, string znacznik, out string zw_znacznik, out string Nazwa_Towaru_zw)
        {
            byte[] obraz = new byte[1];
            zw_znacznik = znacznik;
            Nazwa_Towaru_zw = Nazwa_Towaru;
            zw_znacznik = znacznik;
            Nazwa_Towaru_zw = Nazwa_Towaru;
            if (pb1.IsTokenOkIU(user, g, idurzadzenia) == true)
            {
                // The inner select is compared with '=', so SQL Server raises an error if several
                // products share the PROD_NAZWA_ID.
                string query = string.Format("Select IMGD from PRODUKTY_PARAMETRY where PROD_ID=(Select PROD_ID from produkty Where PROD_NAZWA_ID='{0}')", zmr.ReplaceAmrykany(Nazwa_Towaru));
                string[] Rtabela = new string[] { "IMGD" };
                obraz = pb1.SQL_Select_byte(user, g, idurzadzenia, query, Rtabela);
                switch (obraz.Length)
                {
                    case 1:
                        Nazwa_Towaru_zw = "Brak";
                        break;
                    case 2:
                        Nazwa_Towaru_zw = "Błąd 1010";
                        break;
                    default:
                        break;
                }
            }
            return obraz;
        }

        /// <summary>
        /// Thumbnail twin of A_Obrazek_Produkt reading IMGM, with "Błąd 1011" for a two-byte
        /// result.
        /// </summary>
        [WebMethod]
        public byte[] A_Obrazek_Produkt_Miniatura(string user, string g, string idurzadzenia, string Nazwa_Towaru, string znacznik, out string zw_znacznik, out string Nazwa_Towaru_zw)
        {
            zw_znacznik = znacznik;
            Nazwa_Towaru_zw = Nazwa_Towaru;
            byte[] obraz = new byte[1];
            if (pb1.IsTokenOkIU(user, g, idurzadzenia) == true)
            {
                zw_znacznik = znacznik;
                Nazwa_Towaru_zw = Nazwa_Towaru;
                string query = string.Format("Select IMGM from PRODUKTY_PARAMETRY where PROD_ID=(Select PROD_ID from produkty Where PROD_NAZWA_ID='{0}')", zmr.ReplaceAmrykany(Nazwa_Towaru));
                string[] Rtabela = new string[] { "IMGM" };
                obraz = pb1.SQL_Select_byte(user, g, idurzadzenia, query, Rtabela);
                switch (obraz.Length)
                {
                    case 1:
                        Nazwa_Towaru_zw = "Brak";
                        break;
                    case 2:
                        Nazwa_Towaru_zw = "Błąd 1011";
                        break;
                    default:
                        break;
                }
            }
            return obraz;
        }


        /// <summary>
        /// Returns unread messages on the customer whose KONH_NAZWA equals kierowca, excluding
        /// those addressed to that same name, then marks that customer's messages as read. Each
        /// message is a three-cell record built by A_TakeDate.
        /// </summary>
        [WebMethod]
        public string A_SMSToCustomerPOCKET(string user, string g, string idurzadzenia, string kierowca, out string numberOfLetters)
        {
            // The query is built before the token check, but nothing runs until the check passes.
            string query = string.Format(@"Select KS.OPIS,KS.DATA,KS.DOKOGO from KONTRAHENCI_SPRAWY KS
                inner join KONTRAHENCI K on K.KONH_ID = KS.KONH_ID
                where DOKOGO != '{0}' and(data_odczytu is null  or data_odczytu = '') and
                K.KONH_NAZWA = '{0}' ", zmr.ReplaceAmrykany(kierowca));
            numberOfLetters = "";
            if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return "Błąd"; }
            // Three names in divide select the three-cell branch of A_TakeDate.
            string[] divide = new string[] { "Data", "OPIS", "DOKOGO" };
            string wynik = A_TakeDate(user, g, idurzadzenia, query, out numberOfLetters, divide);
            // Only {1} occurs in the text, so the empty first format argument is not used. The
            // update covers every row of that customer not addressed to kierowca, whatever its
            // data_odczytu.
            query = string.Format(@"Update KONTRAHENCI_SPRAWY set data_odczytu=getdate() 
                                        Where DOKOGO != '{1}' and KONH_ID = (Select KONH_ID from KONTRAHENCI
                                        WHERE KONH_NAZWA = '{1}')", "", zmr.ReplaceAmrykany(kierowca));
            // The update result is not checked; the messages are returned either way.
            pb1.WykonajUPD(user, g, idurzadzenia, query);
            return wynik;
        }

        /// <summary>
        /// Runs komenda and groups SQL_Select's flat cell array into records of two cells, or of
        /// three when tabela has any other length. Each record is prepended, so records come out in
        /// reverse order, and its length is prepended to numberOfLetters to stay aligned. Example:
        /// cells d1, o1, d2, o2 give "d2o2d1o1" and "4;4;".
        /// </summary>
        private string A_TakeDate(string user, string g, string idurzadzenia, string komenda, out string numberOfLetters, string[] tabela)
        {
            string tmp = "";
            numberOfLetters = "";
            string wynik = "";
            try
            {
                string[] kol = pb1.SQL_Select(user, g, idurzadzenia, komenda, tabela);
                // Cells after the last complete record are ignored, and fewer cells than one
                // record give empty results.
                if (tabela.Length == 2)
                    for (int i = 1; i < kol.Length; i = i + 2)
                    {
                        tmp = kol[i - 1] + kol[i];
                        wynik = tmp + wynik;
                        numberOfLetters = tmp.Length + ";" + numberOfLetters;
                    }
                else
                    for (int i = 2; i < kol.Length; i = i + 3)
                    {
                        // The separator sits between the second and third cell and its six
                        // characters count in the length: cells "d", "o", "X" give 9.
                        tmp = kol[i - 2] + kol[i - 1] + @"///\\\" + kol[i];
                        wynik = tmp + wynik;
                        numberOfLetters = tmp.Length + ";" + numberOfLetters;
                    }
                return wynik;
            }
            catch (Exception z)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:TakeDate" + z.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Records a message from the driver: ODKOGO is kierowca, DOKOGO the customer name,
        /// ID_TRASY the route whose NAZWA_TRASY is kierowca and KONH_ID the customer with that
        /// name. DATA is DateTime.Now formatted with the server's current culture. Only "wykonano"
        /// from WykonajIIN counts as success.
        /// </summary>
        [WebMethod]
        public string A_SMSToServerPOCKET(string user, string g, string idurzadzenia, string kierowca, string kontrahent, string tresc_sms)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return "Błąd"; }
            string query = string.Format("Insert into KONTRAHENCI_SPRAWY(ID_TRASY,ODKOGO,DOKOGO,OPIS,DATA,KONH_ID) VALUES((Select ID_TRASY from S_TRASYZAM Where NAZWA_TRASY='{0}'),'{0}','{1}','{2}','{3}',(Select KONH_ID from KONTRAHENCI WHERE KONH_NAZWA='{1}'))", zmr.ReplaceAmrykany(kierowca), zmr.ReplaceAmrykany(kontrahent), zmr.ReplaceAmrykany(tresc_sms), DateTime.Now);
            if (pb1.WykonajIIN(user, g, idurzadzenia, query).Equals("wykonano") == true)
            {
                return "Wyslano";
            }
            else
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SMSToServerPOCKET");
                return "Błąd";
            }

        }

        /// <summary>
        /// Returns unread messages addressed to kierowca as two-cell records via A_TakeDate, then
        /// stamps every message addressed to kierowca as read.
        /// </summary>
        [WebMethod]
        public string A_SMSToDriverPOCKET(string user, string g, string idurzadzenia, string kierowca, out string numberOfLetters)
        {
            numberOfLetters = "";
            if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return "Błąd"; }
            string query = string.Format("Select OPIS,DATA from KONTRAHENCI_SPRAWY where DOKOGO='{0}' and (data_odczytu is null  or data_odczytu='')", zmr.ReplaceAmrykany(kierowca));
            string[] divide = new string[] { "Data", "OPIS" };
            string wynik = A_TakeDate(user, g, idurzadzenia, query, out numberOfLetters, divide);

            // Only {1} occurs in the text, so the empty first argument is unused.
            query = string.Format("Update KONTRAHENCI_SPRAWY set data_odczytu=getdate() Where DOKOGO='{1}'", "", zmr.ReplaceAmrykany(kierowca));
            pb1.WykonajUPD(user, g, idurzadzenia, query);
            return wynik;
        }

        /// <summary>
        /// Polling call that reports which fetches have something waiting, without reading or
        /// marking anything: three comma-separated slots, each "brak" or a name. Example: unread
        /// driver messages and files in EXP give "brak,SMSToDriverPOCKET,Kontrahent".
        /// </summary>
        [WebMethod]
        public string AP_NoweDanePOCKET(string user, string g, string idurzadzenia, string znacznik, string kierowca)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return "Błąd"; }
            string[] wyniki = new string[3] { "brak", "brak", "brak" };
            // Same condition as A_SMSToCustomerPOCKET, so a non-empty result means that call would
            // return messages.
            string query = string.Format("Select KS.OPIS,KS.DATA,KS.DOKOGO from KONTRAHENCI_SPRAWY KS\r\n                inner join KONTRAHENCI K on K.KONH_ID = KS.KONH_ID\r\n                where DOKOGO != '{0}' and(data_odczytu is null  or data_odczytu = '') and\r\n                K.KONH_NAZWA = '{0}' ", zmr.ReplaceAmrykany(kierowca));
            string[] divide = new string[] { "Data", "OPIS", "DOKOGO" };
            if (pb1.SQL_Select_ciag(user, g, idurzadzenia, query, divide) != "")
                wyniki[0] = "SMSToCustomerPOCKET";

            // Same condition as A_SMSToDriverPOCKET.
            query = string.Format("Select OPIS,DATA from KONTRAHENCI_SPRAWY where DOKOGO='{0}' and (data_odczytu is null  or data_odczytu='')", zmr.ReplaceAmrykany(kierowca));
            string[] divide1 = new string[] { "Data", "OPIS" };
            if (pb1.SQL_Select_ciag(user, g, idurzadzenia, query, divide1) != "")
                wyniki[1] = "SMSToDriverPOCKET";

            // There is no try here, so a missing EXP folder raises an exception that reaches the
            // client as a SOAP fault.
            DirectoryInfo folder = new DirectoryInfo(@"C:\TALTAVIO_POCKET\" + kierowca + @"\ANDROID\EXP");
            var fileList = folder.GetFiles("*.*", SearchOption.AllDirectories);
            int fileCount = fileList.Count();
            if (fileCount != 0)
                wyniki[2] = "Kontrahent";
            return wyniki[0] + "," + wyniki[1] + "," + wyniki[2];
        }

        /// <summary>
        /// Keeps one current position row per route: the row for the route named kierowca is
        /// deleted, then pozycja is inserted with the server's current time. The delete result is
        /// not checked, so a failed insert leaves the route without a row and returns "Błąd".
        /// </summary>
        [WebMethod]
        public string A_Monitorowanie_trasy_Pocket(string user, string g, string idurzadzenia, string pozycja, string kierowca)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return "Błąd"; }
            string query = string.Format("Delete from kierowca_pozycja_aktualna where ID_TRASY=(Select ID_TRASY from S_TRASYZAM Where NAZWA_TRASY='{0}')", zmr.ReplaceAmrykany(kierowca));
            pb1.WykonajDEL(user, g, idurzadzenia, query);
            query = string.Format("Insert into kierowca_pozycja_aktualna(id_trasy,pozycja,data) values((Select ID_TRASY from S_TRASYZAM Where NAZWA_TRASY='{0}'),'{1}','{2}')", zmr.ReplaceAmrykany(kierowca), zmr.ReplaceAmrykany(pozycja), DateTime.Now);
            if (pb1.WykonajIIN(user, g, idurzadzenia, query).Equals("wykonano") == true)
            {
                return "Wyslano";
            }
            else
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Monitorowanie_trasy_Pocket");
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns one byte array per file in the driver's EXP tree whose name prefix before the
        /// first '_' equals the customer's short name or code and whose last write date matches
        /// data. pliki_do_wyslania ends as the name before the first '.' of the last match, or
        /// "błąd 1015". The method has no try, so exceptions reach the client as SOAP faults.
        /// </summary>
        [WebMethod]
        public byte[][] AP_FF_Kontrahent_Dzien(string user, string g, string idurzadzenia, string kontrahent, string kierowca, string data, string znacznik, out string pliki_do_wyslania, out string zw_znacznik)
        {
            zw_znacznik = znacznik; pliki_do_wyslania = "błąd 1015";
            // The containment check and the folder listing run before the token check.
            if (!A_WSrodkuKatalogu(@"C:\TALTAVIO_POCKET\" + kierowca + @"\ANDROID\EXP", @"C:\TALTAVIO_POCKET\")) { return new byte[][] { }; }
            DirectoryInfo folder = new DirectoryInfo(@"C:\TALTAVIO_POCKET\" + kierowca + @"\ANDROID\EXP");
            var fileList = folder.GetFiles("*.*", SearchOption.AllDirectories);
            int fileCount = fileList.Count();

            List<byte[]> dane_glowne = new List<byte[]>();
            int acount = 0; pliki_do_wyslania = "błąd 1015";
            if (pb1.IsTokenOkIU(user, g, idurzadzenia,"AP_FF_Kontrahent_Dzien") == false) { return new byte[][] { }; }

            // kontrahent is matched against KONH_NAZWA + ' ' + KONH_KOD, the same form
            // A_CustomerName produces, so a client can pass back an entry from the customer list.
            string query = string.Format(@"Select KONH_NAZ_SKROT,KONH_KOD  from KONTRAHENCI where KONH_NAZWA+' '+KONH_KOD like '{0}'", zmr.ReplaceAmrykany(kontrahent));
            string[] divide = new string[] { "KONH_NAZ_SKROT", "KONH_KOD" };
            // Only the two cells of the first row are compared below.
            string[] customer = pb1.SQL_Select(user, g, idurzadzenia, query, divide);
            foreach (FileInfo fileInfo in fileList)
            {
                // Files from subfolders are looked up again directly under EXP by name, so only
                // names that also exist at the top level pass.
                if (File.Exists(@"C:\TALTAVIO_POCKET\" + kierowca + @"\ANDROID\EXP\" + fileInfo.Name))
                {
                    string[] klient = fileInfo.Name.Split('_');
                    string[] klient_plik = fileInfo.Name.Split('.');
                    if (klient[0] == customer[0] || klient[0] == customer[1])
                    {
                        string path = @"C:\TALTAVIO_POCKET\" + kierowca + @"\ANDROID\EXP\" + fileInfo.Name;
                        // ToShortDateString uses the server's current culture, so data must be
                        // written in that culture's short date format.
                        if (File.GetLastWriteTime(path).ToShortDateString() == data)
                        {
                            pliki_do_wyslania = klient_plik[0];
                            string fileName = Path.GetFileName("EXP");
                            FileInfo nazwa = new FileInfo(path);
                            long Dlugosc = nazwa.Length;
                            double p = Convert.ToDouble(nazwa.Length / 1000000);
                            using (FileStream Stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                            {
                                BinaryReader Reader = new BinaryReader(Stream);
                                dane_glowne.Add(Reader.ReadBytes((int)Dlugosc));
                                acount++;
                                Reader.Close();
                            }
                        }
                    }
                }
            }
            return dane_glowne.ToArray();
        }
        /// <summary>
        /// Queues a file by inserting its text content into Wymiana_Kolejka under a fixed service
        /// name; the reply is WykonajIIN's status, ":" and the file name, so the caller can match
        /// status to file.
        /// </summary>
        [WebMethod]
        public string DB_UploadFile_kolejka(string user, string g, string idurzadzenia, string file, string katalog, string plik, string Utworzyl)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return "Błąd"; }
                string query = string.Format(@"Insert into [Wymiana_Kolejka](Serwis,NazwaKatalogu,NazwaPliku,ZawartoscPlik,Utworzył)
                            Values('{0}','{1}','{2}','{3}','{4}')", "taltavio_ws", zmr.ReplaceAmrykany(katalog), zmr.ReplaceAmrykany(plik), zmr.ReplaceAmrykany(file), zmr.ReplaceAmrykany(Utworzyl));
                return pb1.WykonajIIN(user, g, idurzadzenia, query) + ":"+plik;
            }
            catch (Exception z)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:DB_UploadFile_kolejka" + z.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Same insert into Wymiana_Katalogi, the table that DB_Download, DB_DelFile and
        /// DB_ListaPlikow read; the same folder and name can be stored more than once.
        /// </summary>
        [WebMethod]
        public string DB_UploadFile(string user, string g, string idurzadzenia, string file, string katalog, string plik, string Utworzyl)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return "Błąd"; }
                string query = string.Format(@"Insert into [Wymiana_Katalogi](Serwis,NazwaKatalogu,NazwaPliku,ZawartoscPlik,Utworzył)
                            Values('{0}','{1}','{2}','{3}','{4}')", "taltavio_ws", zmr.ReplaceAmrykany(katalog), zmr.ReplaceAmrykany(plik), zmr.ReplaceAmrykany(file), zmr.ReplaceAmrykany(Utworzyl));
                return pb1.WykonajIIN(user, g, idurzadzenia, query) + ":" + plik;
            }
            catch (Exception z)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:DB_UploadFile" + z.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Returns the content of the row with the lowest countt for that folder and name without
        /// removing it.
        /// </summary>
        [WebMethod]
        public string DB_Download(string user, string g, string idurzadzenia, string katalog, string plik)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return "Błąd"; }
                string query = string.Format(@"SELECT top 1 ZawartoscPlik FROM [Wymiana_Katalogi] where Serwis='taltavio_ws' and NazwaKatalogu='" + zmr.ReplaceAmrykany(katalog) + "' and NazwaPliku='" + zmr.ReplaceAmrykany(plik) + "' order by countt");
                string[] divide = new string[1] { "ZawartoscPlik" };
                // Only the first cell is returned; if SQL_Select returns no cells the indexing
                // throws and "Błąd" comes back.
                return pb1.SQL_Select(user, g, idurzadzenia, query, divide)[0];
            }
            catch (Exception z)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:DB_Download" + z.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Deletes every row with that folder and name, so all duplicates go at once; the reply is
        /// whatever WykonajDEL_pusta returns.
        /// </summary>
        [WebMethod]
        public string DB_DelFile(string user, string g, string idurzadzenia, string katalog, string plik)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return "Błąd"; }
                string query = string.Format(@"Delete from [Wymiana_Katalogi] where Serwis='taltavio_ws' and NazwaKatalogu='" + zmr.ReplaceAmrykany(katalog) + "' and NazwaPliku='" + zmr.ReplaceAmrykany(plik) + "'");
                return pb1.WykonajDEL_pusta(user, g, idurzadzenia, query);
            }
            catch (Exception z)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:DB_DelFile" + z.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Lists the stored file names of a folder in countt order, formatted by
        /// SQL_Select_ciag_PZ_pusta; its log tag differs from the method name.
        /// </summary>
        [WebMethod]
        public string DB_ListaPlikow(string user, string g, string idurzadzenia, string katalog)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return "Błąd"; }
                string query = string.Format(@"SELECT NazwaPliku FROM [Wymiana_Katalogi] where Serwis='taltavio_ws' and NazwaKatalogu='" + zmr.ReplaceAmrykany(katalog) + "' order by countt");
                string[] divide = new string[1] { "NazwaPliku" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, query, divide);
            }
            catch (Exception z)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:FF_UploadFileFromMobile" + z.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// The table name is fixed in each wrapper and never taken from the caller, because
        /// WyslijDoSerwera concatenates it into the SQL.
        /// </summary>
        [WebMethod]
        public string sk_WyslijDoSerwera(string user, string g, string idurzadzenia, string licencja, string nazwa, string wersja, string dane)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "sk_WyslijDoSerwera") == false) { return "błąd"; }
            return WyslijDoSerwera(user,  g,  idurzadzenia,  licencja,  nazwa,  wersja,  dane, "sk_dane_do_serwera");
        }

        [WebMethod]
        public string em_WyslijDoSerwera(string user, string g, string idurzadzenia, string licencja, string nazwa, string wersja, string dane)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "em_WyslijDoSerwera") == false) { return "błąd"; }
            return WyslijDoSerwera(user, g, idurzadzenia, licencja, nazwa, wersja, dane, "em_dane_do_serwera");
        }

        /// <summary>
        /// Stores one payload row for a license in the table named by tablica; it makes no token
        /// check, so callers must do it first.
        /// </summary>
        public string WyslijDoSerwera(string user, string g, string idurzadzenia, string licencja, string nazwa, string wersja, string dane, string tablica)
        {
            try
            {
                // dane is escaped by doubling single quotes rather than through ReplaceAmrykany,
                // and null becomes empty text: O'Neil is sent as O''Neil.
                string query = string.Format("Insert into " + tablica + "(licencja,nazwa,wersja,dane) VALUES('{0}','{1}','{2}','{3}')", zmr.ReplaceAmrykany(licencja), zmr.ReplaceAmrykany(nazwa), zmr.ReplaceAmrykany(wersja), (dane ?? "").Replace("'", "''"));
                if (pb1.WykonajIIN(user, g, idurzadzenia, query).Equals("wykonano") == true)
                {
                    return "Wyslano";
                }
                else
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:WyslijDoSerwera:" + tablica);
                    return "błąd";
                }
            }
            catch (Exception z)
            {
                // The tag carries the sk_ prefix even for em_ calls; the table name that follows
                // tells them apart.
                string zz="Błąd:sk_WyslijDoSerwera:" + tablica + ":" + z.ToString();
                pb1.dologuBłądIU(user, g, idurzadzenia, zz);
                return "błąd";
            }
        }

        [WebMethod]
        public string sk_PobierzDoUrzadzenia(string user, string g, string idurzadzenia, string licencja)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "sk_PobierzDoUrzadzenia") == false) { return "błąd"; }
            return PobierzDoUrzadzenia(user, g, idurzadzenia, licencja, "sk_dane_do_urzadzenia");
        }

        [WebMethod]
        public string em_PobierzDoUrzadzenia(string user, string g, string idurzadzenia, string licencja)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "em_PobierzDoUrzadzenia") == false) { return "błąd"; }
            return PobierzDoUrzadzenia(user, g, idurzadzenia, licencja, "em_dane_do_urzadzenia");
        }

        /// <summary>
        /// Pops the newest row for a license, highest countt first: it copies the row to tablica
        /// plus "_archiwum", deletes it and returns nazwa, wersja and dane joined by a fixed
        /// separator. With rows countt 5 and 7, the first call returns 7 and the next 5.
        /// </summary>
        public string PobierzDoUrzadzenia(string user, string g, string idurzadzenia, string licencja, string tablica)
        {
            try
            {
                string query = string.Format("Select top 1 nazwa,wersja,dane,countt from "+tablica+" where licencja='{0}' order by countt desc", zmr.ReplaceAmrykany(licencja));
                string[] divide = new string[] { "nazwa", "wersja", "dane","countt" };
                string[] Anwser = pb1.SQL_Select(user, g, idurzadzenia, query, divide);
                // A first cell of "!pusta!" or "błąd" is passed through as the reply.
                if (Anwser[0].Equals("!pusta!")) { return "!pusta!"; }
                else if (Anwser[0].Equals("błąd")) { return "błąd"; }
                else
                {
                    string query1 = string.Format("Insert into "+tablica+"_archiwum(licencja,nazwa,wersja,dane) select licencja,nazwa,wersja,dane from "+tablica+" where countt='" + Anwser[3] + "'");
                    if (pb1.WykonajIIN(user, g, idurzadzenia, query1).Equals("wykonano") == true)
                    {
                        // The delete runs only after the archive insert reported "wykonano"; if
                        // the delete then fails, the row stays and the next call archives and
                        // returns it again.
                        string query2 = string.Format("Delete from "+tablica+" where countt={0}", zmr.ReplaceAmrykany(Anwser[3]));
                        if (pb1.WykonajDEL(user, g, idurzadzenia, query2).Equals("wykonano") == true)
                        {
                            return Anwser[0] + "!nmjk$12*" + Anwser[1] + "!nmjk$12*" + Anwser[2];
                        }
                        else
                            return "błąd";
                    }
                    else
                        return "błąd";
                }
            }
            catch (Exception z)
            {
                string zz = "błąd:PobierzDoUrzadzenia:" + tablica + ":" + z.ToString();
                pb1.dologuBłądIU(user, g, idurzadzenia, zz);
                return "błąd";
            }
        }
    }
}
