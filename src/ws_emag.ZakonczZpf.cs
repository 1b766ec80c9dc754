/*
 * Closes receipt on a dok_zpf document by stamping it with the current server time, and holds the
 * whole-number helper that the query builders rely on.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace welrotix
{
    public partial class ws_emag : System.Web.Services.WebService
    {
        [WebMethod]
        public string Zakoncz_zpf(string user, string g, string idurzadzenia, string ID_Zpf)
        {
            // The token check runs outside the try, so an exception raised by it is not caught in
            // this method.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zakoncz_zpf")) { return "Błąd"; }
            try
            {
                // The ID is inserted as a quoted literal with single quotes doubled, and the
                // result text comes from pb1.Sql_Update.
                string sql_s = string.Format("Update dok_zpf set przyjecie_zamkniete=getdate() from dok_zpf where ddout_id = '{0}'", zmr.ReplaceAmrykany(ID_Zpf).Replace("'", "''"));
                return pb1.Sql_Update(user, g, idurzadzenia, sql_s, "przyjecie_zamkniete");
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zakoncz_zpf:" + e1.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Turns text into a whole number for SQL: "42" stays "42", while "", "4.5" or "abc" become
        /// "0".
        /// </summary>
        private static string JakoLiczba(string wartosc)
        {
            long liczba;
            return long.TryParse(wartosc, out liczba) ? liczba.ToString() : "0";
        }
    }
}
