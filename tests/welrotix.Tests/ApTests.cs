/*
 * Runs the exchange service's database-backed jobs against tables that the constructor empties, so
 * each test starts with an empty file store, queue and position table and one route. Calls pass
 * user Jan, the token Db.G gives for Jan, and device 7. The tests check the service's reply
 * strings and, where the service writes rows, read them back with Db.Wiersz.
 */
using Xunit;

namespace welrotix.Tests
{
    // ws_ap: the exchange service's jobs that live in the database, through the service as the web host creates it.
    public class ApTests
    {
        readonly ws_ap ap;

        public ApTests()
        {
            Db.Firma();
            // xUnit builds a new instance for each test, so this reset runs before every test.
            // Route 4 named T1 is the only route, which lets the position test check that the
            // route name is stored as its id.
            Db.Exec(@"truncate table Wymiana_Katalogi; truncate table Wymiana_Kolejka; truncate table sk_dane_do_serwera; truncate table em_dane_do_urzadzenia;
                truncate table em_dane_do_urzadzenia_archiwum; truncate table kierowca_pozycja_aktualna; truncate table S_trasyzam;
                insert into S_trasyzam (ID_TRASY, NAZWA_TRASY) values (4, 'T1')");
            ap = new ws_ap();
        }

        [Fact]
        public void File_store_keeps_lists_gives_and_deletes_files_per_folder()
        {
            // Each upload answers with wykonano and the file name. DB_Download later gives back
            // the content string unchanged.
            Assert.Equal("wykonano:a.txt", ap.DB_UploadFile("Jan", Db.G("Jan"), "7", "QUJD", "kat1", "a.txt", "Jan"));
            Assert.Equal("wykonano:b.txt", ap.DB_UploadFile("Jan", Db.G("Jan"), "7", "REVG", "kat1", "b.txt", "Jan"));
            // The file sent through DB_UploadFile_kolejka gets the same answer but does not appear
            // in kat1's list below.
            Assert.Equal("wykonano:c.txt", ap.DB_UploadFile_kolejka("Jan", Db.G("Jan"), "7", "R0hJ", "kat1", "c.txt", "Jan"));
            // Names are joined with #. A folder that has no files gives "!pusta!" rather than an
            // empty string.
            Assert.Equal("a.txt#b.txt", ap.DB_ListaPlikow("Jan", Db.G("Jan"), "7", "kat1"));
            Assert.Equal("QUJD", ap.DB_Download("Jan", Db.G("Jan"), "7", "kat1", "a.txt"));
            Assert.Equal("wykonano", ap.DB_DelFile("Jan", Db.G("Jan"), "7", "kat1", "a.txt"));
            Assert.Equal("b.txt", ap.DB_ListaPlikow("Jan", Db.G("Jan"), "7", "kat1"));
            Assert.Equal("!pusta!", ap.DB_ListaPlikow("Jan", Db.G("Jan"), "7", "kat2"));
        }

        [Fact]
        public void Device_data_goes_to_the_server_and_the_newest_waiting_data_to_the_device_once()
        {
            // The data holds an apostrophe, and the read-back shows it stored exactly as sent.
            Assert.Equal("Wyslano", ap.sk_WyslijDoSerwera("Jan", Db.G("Jan"), "7", "L1", "stany", "2", "d'1"));
            Assert.Equal("d'1", Db.Wiersz("select dane from sk_dane_do_serwera where licencja = 'L1'", new[] { "dane" })[0]);
            Db.Exec("insert into em_dane_do_urzadzenia (licencja, nazwa, wersja, dane) values ('L2', 'cennik', '1', 'stare'), ('L2', 'cennik', '2', 'nowe')");
            // Two rows wait for L2, and each call hands out one that is not given again: version 2
            // first, then version 1, then "błąd" once none are left. Name, version and data are
            // joined by !nmjk$12*.
            Assert.Equal("cennik!nmjk$12*2!nmjk$12*nowe", ap.em_PobierzDoUrzadzenia("Jan", Db.G("Jan"), "7", "L2"));
            Assert.Equal("cennik!nmjk$12*1!nmjk$12*stare", ap.em_PobierzDoUrzadzenia("Jan", Db.G("Jan"), "7", "L2"));
            Assert.Equal("błąd", ap.em_PobierzDoUrzadzenia("Jan", Db.G("Jan"), "7", "L2"));
        }

        [Fact]
        public void Route_position_keeps_the_drivers_last_one()
        {
            // Two positions are sent for the same route. The row read back holds only the later
            // one, with the route name T1 stored as its id 4.
            Assert.Equal("Wyslano", ap.A_Monitorowanie_trasy_Pocket("Jan", Db.G("Jan"), "7", "50.06,19.94", "T1"));
            Assert.Equal("Wyslano", ap.A_Monitorowanie_trasy_Pocket("Jan", Db.G("Jan"), "7", "50.07,19.95", "T1"));
            Assert.Equal(new[] { "4", "50.07,19.95" }, Db.Wiersz("select id_trasy, pozycja from kierowca_pozycja_aktualna", new[] { "id_trasy", "pozycja" }));
        }
    }
}
