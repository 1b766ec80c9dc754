/*
 * Exercises the finished-goods warehouse service against a database that is reset before each
 * test. The constructor empties the warehouse, order and user tables, then seeds routes T1 and T2,
 * warehouse MAG1, group P2, a 5.5 markup on product 1 and one user allowed into this app. Tests
 * open issue (DOK_MW) and receipt (DOK_MP) documents, add lines through the two helpers and check
 * both the service replies and the rows read back. Every call passes the user, its Db.G value and
 * device "7".
 */
using System;
using Xunit;

namespace welrotix.Tests
{
    // ws_emagwyrobow: the finished-goods warehouse, through the service as the web host creates it.
    public class MagWyrobowTests
    {
        /// <summary>
        /// A fresh service for each test, made only after the SQL seeding, the same way the web
        /// host creates it.
        /// </summary>
        readonly ws_emagwyrobow mag;

        /// <summary>
        /// xUnit runs this before every test, so each test starts from the same seeded tables and
        /// no test depends on another's documents.
        /// </summary>
        public MagWyrobowTests()
        {
            Db.Sklep();
            // Products are given code, short name and number equal to their till name, so the line
            // helper can name product 1 as "KAWA". The user row has the warehouse flag set to -1,
            // which the user list at the end relies on.
            Db.Exec(@"truncate table S_trasyzam; truncate table S_MAGAZYNY; truncate table S_GRUPY_PRODUKCYJNE; truncate table DOK_MW; truncate table DOK_MW_ZAWART;
                truncate table DOK_MP; truncate table DOK_MP_ZAWART; truncate table STANY_MAGAZYNOWE; truncate table STANY_MAGAZYNOWE_WYC; truncate table UZYTKOWNICY;
                truncate table DOK_ZAM; truncate table DOK_ZAM_ZAWART; truncate table DOK_ZAM_KIEROWCY; truncate table S_SPOSOB_NUMERACJI; truncate table TRASY_DNI;
                insert into S_trasyzam (nazwa_trasy) values ('T1'), ('T2');
                insert into S_MAGAZYNY (nazwa) values ('MAG1');
                insert into S_GRUPY_PRODUKCYJNE (grupa_w_zam, cennik) values ('P2', 'DETAL');
                update PRODUKTY set prod_naz_skrot = naz_w_kasie, prod_kod = naz_w_kasie, rodzaj = 'W', id_grprod = 1, prod_numer_id = cast(prod_id as nvarchar);
                update CENNIKI_ZAWART set cen_narzut = 5.5 where prod_id = 1;
                insert into UZYTKOWNICY (nazwisko_uzytkownika, active, locked, actempmw) values ('Jan', -1, 0, -1)");
            mag = new ws_emagwyrobow();
        }

        /// <summary>
        /// Opens or reuses a route document on route T1 and warehouse MAG1 in the given table, for
        /// the given shop and run, and returns its id as text.
        /// </summary>
        string DokTrasy(string tablica, string sklep, string kurs) =>
            mag.Dodaj_DOK_trasa("Jan", Db.G("Jan"), "7", tablica, "T1", "MAG1", sklep, "P2", "", kurs, "", "");

        /// <summary>
        /// Adds a "KAWA" line with the given quantity to document dok in the given table. The reply
        /// is "wykonano" on success.
        /// </summary>
        string Pozycja(string tablica, string dok, string ilosc) =>
            mag.Dodaj_Pozycje_naz_skrot("Jan", Db.G("Jan"), "7", tablica, dok, "KAWA", ilosc, "P2", "", "", "");

        // The day the route lists read: tomorrow from 20:00 (hourgraniczna) on.
        static DateTime DzienList => DateTime.Now.Hour >= 20 ? DateTime.Today.AddDays(1) : DateTime.Today;

        /// <summary>
        /// Follows one issue document from opening to its lines and the issue and receipt summary
        /// for route T1.
        /// </summary>
        [Fact]
        public void Route_issue_is_made_once_a_day_and_its_lines_add_up()
        {
            string dok = DokTrasy("DOK_MW", "SKLEP1", "1");
            // Asking again for the same shop and run returns the same id, so a second call opens
            // no new document. Run "2" gets its own document.
            Assert.Equal(dok, DokTrasy("DOK_MW", "SKLEP1", "1"));
            Assert.NotEqual(dok, DokTrasy("DOK_MW", "SKLEP1", "2"));
            Assert.Equal("wykonano", Pozycja("DOK_MW", dok, "5"));
            Assert.Equal("wykonano", Pozycja("DOK_MW", dok, "2"));
            // An empty product name is refused with "Błąd" and adds nothing: the line read back
            // still holds 7.
            Assert.Equal("Błąd", mag.Dodaj_Pozycje_naz_skrot("Jan", Db.G("Jan"), "7", "DOK_MW", dok, "", "1", "P2", "", "", ""));

            var linia = Db.Wiersz("select d.ddout_numer, d.id_trasy, z.zddout_ilosc, z.cenamag from DOK_MW as d join DOK_MW_ZAWART as z on z.ddout_id = d.ddout_id where d.ddout_id = " + dok,
                new[] { "ddout_numer", "id_trasy", "zddout_ilosc", "cenamag" });
            // Traced: the two lines of 5 and 2 for the same product end as one line of 7.0000, and
            // cenamag 5.50 is the markup set in the constructor. The number is the count, month,
            // year, warehouse and shop shortened to "SKL".
            Assert.Equal(new[] { "1/" + DateTime.Now.Month + "/" + DateTime.Now.Year + "/MAG1/SKL", "1", "7.0000", "5.50" }, linia);
            // The summary joins its fields with "~~". The stock and issued fields both show the 7
            // just issued.
            Assert.Equal("KAWA ~~ Kawa~~stan:~~ 7.000~~wyd:~~ 7.000~~przyj:~~ ",
                mag.WydaiaPrzyjeciaMWMPKosze("Jan", Db.G("Jan"), "7", "T1", "W", "MAG1", "SKLEP1", "P2", "1", ""));
        }

        /// <summary>
        /// A receipt opened with Dodaj_DOK gets its number suffix from the "linia2" argument, and
        /// its line goes to stock.
        /// </summary>
        [Fact]
        public void Receipt_of_a_document_with_status_0_goes_to_stock()
        {
            string dok = mag.Dodaj_DOK("Jan", Db.G("Jan"), "7", "DOK_MP", "", "MAG1", "", "SKLEP1", "P2", "", "linia2", "");
            Assert.EndsWith("/linia2", Db.Wiersz("select ddout_numer from DOK_MP", "ddout_numer")[0]);
            Assert.Equal("wykonano", Pozycja("DOK_MP", dok, "3"));
            // A receipt line of 3 raises both ilosc_razem and ilosc_mmp of product 1 in warehouse
            // 1 to 3.0000.
            Assert.Equal(new[] { "1", "1", "3.0000", "3.0000" }, Db.Wiersz("select prod_id, magazyn_id, ilosc_razem, ilosc_mmp from STANY_MAGAZYNOWE", new[] { "prod_id", "magazyn_id", "ilosc_razem", "ilosc_mmp" }));
        }

        /// <summary>
        /// A receipt on route T1 appears as received in the issue and receipt list for that route
        /// and run.
        /// </summary>
        [Fact]
        public void Issue_and_receipt_list_shows_the_routes_receipts()
        {
            string dok = DokTrasy("DOK_MP", "SKLEP1", "1");
            Pozycja("DOK_MP", dok, "4");
            // The list reads one day, so the document is dated DzienList. Without this update the
            // receipt would drop out after 20:00.
            Db.Exec("update DOK_MP set ddout_data_wyst = '" + DzienList.ToString("yyyyMMdd") + "'");
            // Traced: the receipt of 4 shows as "przyj" 4.000, and nothing is issued, so "wyd" is
            // 0.000.
            Assert.Equal("KAWA ~~ Kawa~~wyd:~~ 0.000~~przyj:~~ 4.000~~kier:~~ 0.000~~grupa:~~ ~~modyfikowano:~~ 0",
                mag.WydaiaPrzyjeciaMWMP("Jan", Db.G("Jan"), "7", "T1", "W", "MAG1", "SKLEP1", "P2", "1", "1", "", "", ""));
        }

        /// <summary>
        /// A driver printout can be queued only when the route already has an issue document for
        /// the day.
        /// </summary>
        [Fact]
        public void Driver_print_is_queued_for_the_days_issues_and_refused_for_others()
        {
            // With no issue document yet, the same print request starts with "Błąd".
            Assert.StartsWith("Błąd", mag.Drukuj("Jan", Db.G("Jan"), "7", "EMAG:KIER:WYDRUK", "MAG1", "T1", "P2", "1", "", ""));
            DokTrasy("DOK_MW", "", "1");
            Assert.Equal("Drukuj-OK:'EMAG:KIER:WYDRUK'", mag.Drukuj("Jan", Db.G("Jan"), "7", "EMAG:KIER:WYDRUK", "MAG1", "T1", "P2", "1", "", ""));
            // A print name the service does not know is answered with "Drukuj-BrakWydruku:" and
            // the name in quotes.
            Assert.Equal("Drukuj-BrakWydruku:'X'", mag.Drukuj("Jan", Db.G("Jan"), "7", "X", "MAG1", "T1", "P2", "1", "", ""));
        }

        [Fact]
        public void Reference_lists_give_routes_runs_document_kinds_and_customers_on_the_route()
        {
            // Route names are joined with "#" and have no trailing separator, while the runs list
            // below ends with one.
            Assert.Equal("T1#T2", mag.Wypisz_kierowcy_konh_skrot("Jan", Db.G("Jan"), "7", "1"));
            Assert.Equal("1#2#3#", mag.Magazyn_Wypisz_Kursy("Jan", Db.G("Jan"), "7"));
            Assert.Equal("WYDANIA/ZWROTY PRODUKTÓW#WYDANIA/PRZYJĘCIA KOSZY#WYDRUK", mag.Wypisz_rodzaje_dokumentow("Jan", Db.G("Jan"), "7", ""));
            // Adds an order for customer 1 on the list day with driver 1, so that customer shows
            // up for route T1.
            Db.Exec(@"insert into DOK_ZAM (konh_id, data) values (1, '" + DzienList.ToString("yyyyMMdd") + @"');
                insert into DOK_ZAM_ZAWART (zam_id, prod_id, ilosc1) select max(zam_id), 1, 2 from DOK_ZAM;
                insert into DOK_ZAM_KIEROWCY (zam_id, kier_id1) select max(zam_id), 1 from DOK_ZAM");
            // On route T1 the customer is listed with two zero fields. Route T2 has no such order,
            // so its list is "!pusta!".
            Assert.Equal("SKLEP1 ~~ 0 ~~ 0", mag.Wypisz_odbiorcy_konh_skrot("Jan", Db.G("Jan"), "7", "1", "T1", "SKLEP1", "MAG1", "P2"));
            Assert.Equal("!pusta!", mag.Wypisz_odbiorcy_konh_skrot("Jan", Db.G("Jan"), "7", "1", "T2", "SKLEP1", "MAG1", "P2"));
            // A run that is not a plain number is answered with "Błąd" and lists nothing.
            Assert.Equal("Błąd", mag.Wypisz_odbiorcy_konh_skrot("Jan", Db.G("Jan"), "7", "1 or 1=1", "T1", "SKLEP1", "MAG1", "P2"));
        }

        [Fact]
        public void Sign_in_lists_the_warehouse_users_and_stops_at_the_licence_check()
        {
            // Only the seeded user, whose warehouse flag is set, is listed.
            Assert.Equal("Jan", mag.SYS_ListaUserow("Jan", Db.G("Jan"), "7", "1", "", ""));
            // The right password ("-1") still ends in "Błąd", which the test name puts down to the
            // licence check. A wrong password gets the login error text.
            Assert.Equal("Błąd", mag.SYS_CzyLogowanieOk("Jan", Db.G("Jan"), "7", "7", "-1"));
            Assert.Equal("błędne hasło lub użytkownik", mag.SYS_CzyLogowanieOkaxMag("Jan", Db.G("Jan"), "7", "7", "zle"));
            Assert.Equal("ok", mag.SYS_Wyloguj("Jan", Db.G("Jan"), "7"));
            // "3" is the kind stored in S_WAGI for device 7.
            Assert.Equal("3", mag.SYS_rodzaj_z_ID_urzadzenia("Jan", Db.G("Jan"), "7"));
        }
    }
}
