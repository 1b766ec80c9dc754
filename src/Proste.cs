/*
 * Turns loose text into numbers and dates, and builds pieces of SQL text. DataSql renders a
 * DateTime as a quoted literal in a fixed yyyyMMdd HH:mm:ss form. Dat, DatDokładnie, Dat2, DatK
 * and DatS wrap such literals into range conditions or bare values for a column name the caller
 * passes. The numeric parsers return 0 instead of throwing, and the date parsers build on varlong,
 * while the DateTime constructor and ParseExact can still throw. Wspolne and the web methods
 * splice these results into whole queries.
 */
using System;
using System.Globalization;
using System.Linq;

namespace welrotix
{
    public class Proste
    {
        // User text goes into SQL between '…': quotes and apostrophes become ` (some callers end the text with a ' of their own).
        public string ReplaceAmrykany(string tekst)
        {
            if (tekst == null) return "";
            return tekst.Replace('\u201C', '"').Replace('\u201D', '"').Replace('\u201E', '"')
                .Replace('\u2018', '`').Replace('\u2019', '`').Replace('\u201A', '`').Replace('\'', '`');
        }

        /// <summary>
        /// The invariant culture keeps digits and separators fixed whatever the server culture is.
        /// A value at 14:05 ends in " 14:05:00", and the quotes are part of the result.
        /// </summary>
        string DataSql(DateTime dzien)
        {
            return "'" + dzien.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }

        /// <summary>
        /// A whole-day range from midnight of dzien up to, but not including, midnight after
        /// dzien2. With both set to 15:00 on the 18th, it gives column &gt;= the 18th 00:00:00 and
        /// column &lt; the 19th 00:00:00, so every time on that day matches.
        /// </summary>
        public string Dat(string user, string database, string idurzadzenia, DateTime dzien, string polenazw, DateTime dzien2)
        {
            return "(" + polenazw + ">=" + DataSql(dzien.Date) + " and " + polenazw + "<" + DataSql(dzien2.Date.AddDays(1)) + ")";
        }

        /// <summary>
        /// Keeps the times as given, and both ends are inclusive, unlike Dat.
        /// </summary>
        public string DatDokładnie(string user, string database, string idurzadzenia, DateTime dzien, string polenazw, DateTime dzien2)
        {
            return "(" + polenazw + ">=" + DataSql(dzien) + " and " + polenazw + "<=" + DataSql(dzien2) + ")";
        }

        /// <summary>
        /// True for rows whose own period covers dzien's date: kolOd on or before it and kolDo on
        /// or after it.
        /// </summary>
        public string Dat2(string user, string database, string idurzadzenia, DateTime dzien, string kolOd, string kolDo)
        {
            return "(" + kolOd + "<=" + DataSql(dzien.Date) + " and " + kolDo + ">=" + DataSql(dzien.Date) + ")";
        }

        public string DatK(string user, string database, string idurzadzenia, DateTime dzien)
        {
            return DataSql(dzien.Date);
        }

        public string DatS(string user, string database, string idurzadzenia, DateTime dzien)
        {
            return DataSql(dzien);
        }

        // The whole number the text starts with ("41;" gives 41), 0 where there is none.
        public int varlong(string tekst)
        {
            string t = (tekst ?? "").TrimStart();
            // A leading sign is kept, so "-5x" gives -5. A lone "-", or digits too large for int,
            // fail TryParse and give 0.
            int dl = t.StartsWith("-") || t.StartsWith("+") ? 1 : 0;
            while (dl < t.Length && t[dl] >= '0' && t[dl] <= '9') dl++;
            int.TryParse(t.Substring(0, dl), NumberStyles.Integer, CultureInfo.InvariantCulture, out int liczba);
            return liczba;
        }

        public decimal vardecimal(string tekst)
        {
            // Commas become dots, so "12,5" and "12.5" both give 12.5. Text that still fails, such
            // as "1.234,5" turning into two dots, gives 0.
            decimal.TryParse((tekst ?? "").Trim().Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal liczba);
            return liczba;
        }

        public double varduble(string tekst)
        {
            double.TryParse((tekst ?? "").Trim().Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out double liczba);
            return liczba;
        }

        public DateTime ToDateTimeMMDDYYYY(string tekst, char znakDaty, char znakCzasu, char znakDataCzas)
        {
            string[] czesci = (tekst ?? "").Trim().Split(znakDataCzas);
            string[] d = czesci[0].Split(znakDaty);
            // Parts are read as month, day, year in that order. Fewer than three date parts throw
            // IndexOutOfRangeException, and an impossible month or day makes the DateTime
            // constructor throw.
            DateTime wynik = new DateTime(varlong(d[2]), varlong(d[0]), varlong(d[1]));
            if (czesci.Length > 1)
            {
                // The time is added onto the date part. Missing minutes or seconds stay 0, so a
                // bare hour gives that hour exactly.
                string[] c = czesci[1].Trim().Split(znakCzasu);
                wynik = wynik.AddHours(varlong(c[0]));
                if (c.Length > 1) wynik = wynik.AddMinutes(varlong(c[1]));
                if (c.Length > 2) wynik = wynik.AddSeconds(varlong(c[2]));
            }
            return wynik;
        }

        public DateTime ToDateTimeYYYYMMDD(string tekst)
        {
            // Only the first ten characters are kept and their digits joined. ParseExact then
            // throws unless exactly eight digits forming a real date remain.
            string cyfry = new string((tekst ?? "").Trim().Take(10).Where(char.IsDigit).ToArray()); // "20261218" or "2026-12-18"
            return DateTime.ParseExact(cyfry, "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public string dzieńTyg(DateTime dzien)
        {
            string[] nazwy = { "n", "pn", "wt", "śr", "cz", "pt", "so" };
            // DayOfWeek numbers Sunday as 0, so the array starts with Sunday. Monday gives "pn",
            // the value the web methods compare against.
            return nazwy[(int)dzien.DayOfWeek];
        }

        public DateTime str2time(DateTime dzien, string godzina)
        {
            string[] c = (godzina ?? "").Trim().Split(':');
            // "7:30" gives the given day at 07:00 plus 30 minutes. A bare "7" gives 07:00, and
            // unreadable text gives midnight.
            return dzien.Date.AddHours(varlong(c[0])).AddMinutes(c.Length > 1 ? varlong(c[1]) : 0);
        }

        public string MagazynS(string magazyn)
        {
            return (magazyn ?? "").Equals("") ? "" : "/" + magazyn;
        }

        public string Sklep3(string sklep_skrot)
        {
            string s = (sklep_skrot ?? "").Trim();
            // After trimming, the shop code is cut to three characters and prefixed with "/":
            // "KRAKOW " gives "/KRA". Null or empty gives "".
            return s.Equals("") ? "" : "/" + (s.Length > 3 ? s.Substring(0, 3) : s);
        }
    }
}
