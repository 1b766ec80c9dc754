/*
 * Checks sign-in and session handling of the waiter service against a company database from
 * Db.Firma. The constructor leaves four users: two allowed, one without the waiter flag and one
 * locked. It also gives device 7 kind 3 in S_WAGI. Each test then calls a fresh service and
 * compares the exact reply.
 */
using Xunit;

namespace welrotix.Tests
{
    // ws_kelner/4: sign-in and session, against the SQL Server stand-in.
    public class SesjaTests
    {
        public SesjaTests()
        {
            Db.Firma();
            // The users are active and unlocked (-1, 0) with actkelner -1, except one with
            // actkelner 0 and one locked (-1).
            Db.Exec("truncate table UZYTKOWNICY; truncate table S_WAGI; " +
                    "insert into UZYTKOWNICY (nazwisko_uzytkownika, active, locked, actkelner) values ('Anna', -1, 0, -1), ('Piotr', -1, 0, -1), ('Ewa', -1, 0, 0), ('Jan', -1, -1, -1); " +
                    "insert into S_WAGI (IDwagi, wagaRodzaj) values (7, 3)");
        }

        [Fact]
        public void ListaUserow_lists_the_waiters_who_may_sign_in()
        {
            // Only the two allowed users are listed. "KUCHNIA#BAR#POZOSTAŁE" follows the names
            // here and also follows the refusal text below.
            Assert.Equal("Anna#Piotr#KUCHNIA#BAR#POZOSTAŁE", new ws_kelner().eKelner_ListaUserow("Anna", Db.G("Anna"), "7", "1", ""));
        }

        [Fact]
        public void ListaUserow_needs_a_token_of_four_parts_ending_in_its_checksum()
        {
            // A token of two parts and a token of four parts with a wrong last part are both
            // refused in the same way.
            Assert.Equal("brak autoryzacji#KUCHNIA#BAR#POZOSTAŁE", new ws_kelner().eKelner_ListaUserow("Anna", "1234567890-a", "7", "1", ""));
            Assert.Equal("brak autoryzacji#KUCHNIA#BAR#POZOSTAŁE", new ws_kelner().eKelner_ListaUserow("Anna", "1234567890-a-b-c", "7", "1", ""));
            // The locked user's Db.G value is also refused, so a lock alone blocks the list.
            Assert.Equal("brak autoryzacji#KUCHNIA#BAR#POZOSTAŁE", new ws_kelner().eKelner_ListaUserow("Anna", Db.G("Jan"), "7", "1", ""));
        }

        [Fact]
        public void Right_password_stops_at_the_licence_check_and_wrong_one_is_refused()
        {
            var kelner = new ws_kelner();
            Assert.Equal("Błąd", kelner.eKelner_SYS_CzyLogowanieOk("Anna", Db.G("Anna"), "7", "7", "-1"));
            Assert.Equal("błędne hasło lub użytkownik", kelner.eKelner_SYS_CzyLogowanieOk("Anna", Db.G("Anna"), "7", "7", "zle"));
            // A Db.G value built with other extra arguments is refused with "brak autoryzacji."
            // before the password is checked.
            Assert.Equal("brak autoryzacji.", kelner.eKelner_SYS_CzyLogowanieOk("Anna", Db.G("Anna", "7", "999"), "7", "7", "-1"));
            Db.Exec("insert into UZYTKOWNICY (nazwisko_uzytkownika, active, locked, actkelner) values ('Administrator', -1, 0, -1)");
            Assert.Equal("błędne hasło lub użytkownik", kelner.eKelner_SYS_CzyLogowanieOk("Administrator", Db.G("Administrator"), "7", "7", "0123456789"));
        }

        [Fact]
        public void Device_kind_comes_from_the_device_table()
        {
            var kelner = new ws_kelner();
            Assert.Equal("3", kelner.SYS_rodzaj_z_ID_urzadzenia("Anna", Db.G("Anna"), "7"));
            // Device 8 has no row in S_WAGI, so its kind is "0".
            Assert.Equal("0", kelner.SYS_rodzaj_z_ID_urzadzenia("Anna", Db.G("Anna", "8"), "8"));
        }

        [Fact]
        public void Log_download_needs_the_key()
        {
            // A wrong key returns an empty string, not an error text.
            Assert.Equal("", new ws_kelner().SYS_pl("Anna", Db.G("Anna"), "7", "zly"));
            Assert.Contains("Logi", new ws_kelner().SYS_pl("Anna", Db.G("Anna"), "7", "<SYS_PL_KEY>"));
        }
    }
}
