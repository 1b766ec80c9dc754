using System.Configuration;
using System.Data.SqlClient;

namespace welrotix.Tests
{
    // Puts the rows a test needs into the database of the settings, through the SQL Server stand-in.
    static class Db
    {
        public const string G = "1234567890-a-b-c";

        public static void Exec(string sql)
        {
            var s = ConfigurationManager.AppSettings;
            using (var c = new SqlConnection($"server={s["Server"]};database={s["Baza"]};User ID={s["Login"]};Password={s["Haslo"]}"))
            {
                c.Open();
                new SqlCommand(sql, c).ExecuteNonQuery();
            }
        }

        // The company the database belongs to, as Polaczenie_Baza and the sign-in read it.
        public static void Firma()
        {
            Exec("delete from NIERUSZAC; delete from SETUP; " +
                 "insert into NIERUSZAC values ('3','45','6','7','2603','1'); " +
                 "insert into SETUP (nazwa, wartosc) values ('W:NIP', '123-456-78-90')");
        }
    }
}
