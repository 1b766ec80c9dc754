/*
 * Copies eight keys of the application's appSettings into the public string fields of the same
 * names when Ustaw is called; a missing key becomes "". Until Ustaw runs, every field holds "".
 */
using System.Configuration;

namespace welrotix
{
    public class Konfiguracja
    {
        public string Server = "";
        public string Baza = "";
        public string Login = "";
        public string Haslo = "";
        public string Debug = "";
        public string Pskr = "";
        public string S_partie = "";
        public string HasloAdministratora = "";

        public void Ustaw()
        {
            var ustawienia = ConfigurationManager.AppSettings;
            Server = ustawienia["Server"] ?? "";
            Baza = ustawienia["Baza"] ?? "";
            Login = ustawienia["Login"] ?? "";
            Haslo = ustawienia["Haslo"] ?? "";
            Debug = ustawienia["Debug"] ?? "";
            Pskr = ustawienia["Pskr"] ?? "";
            S_partie = ustawienia["S_partie"] ?? "";
            HasloAdministratora = ustawienia["HasloAdministratora"] ?? "";
        }
    }
}
