/*
 * Exercises the dispatch service over a shop database reset before each test. The constructor
 * seeds one dispatch user, kind 4 for every device, routes T1 and T2, group P2 and a batch P100 on
 * product 1 with EAN 590001. It also adds today's order 1 for customer 1 with driver 1, holding 5
 * of product 1 and 2 of product 2. Tests post dispatch lines by short name and by EAN, release and
 * print runs, and read the reference and driver lists. They check the rows read back from DOK_DD,
 * DOK_MW and the setup tables.
 */
using System;
using Xunit;

namespace welrotix.Tests
{
    // ws_wydawka: dispatch, through the service as the web host creates it.
    public class WydawkaTests
    {
        /// <summary>
        /// Created after the seeding, so each test gets a service over the same seeded data.
        /// </summary>
        readonly ws_wydawka wydawka;
        /// <summary>
        /// Today in yyyy-MM-dd form, the date format the dispatch calls take.
        /// </summary>
        static readonly string Dzis = DateTime.Today.ToString("yyyy-MM-dd");

        public WydawkaTests()
        {
            Db.Sklep();
            // Products 1 and 2 get an EAN of "59000" plus their id, so product 1's EAN equals the
            // batch EAN below.
            Db.Exec(@"truncate table UZYTKOWNICY; truncate table APK_mnu; truncate table S_trasyzam; truncate table S_GRUPY_PRODUKCYJNE; truncate table S_PARTIE;
                truncate table DOK_ZAM; truncate table DOK_ZAM_ZAWART; truncate table DOK_ZAM_KIEROWCY; truncate table DOK_DD; truncate table DOK_DD_ZAWART;
                truncate table DOK_PARAMETRY2; truncate table SETUP_ZM; truncate table SETUP_ZM_DTA; truncate table STANY_MAGAZYNOWE; truncate table STANY_MAGAZYNOWE_WYC;
                insert into UZYTKOWNICY (nazwisko_uzytkownika, active, locked, actewydawka) values ('Ala', -1, 0, -1), ('Ola', -1, 0, 0);
                update S_WAGI set wagaRodzaj = 4;
                insert into S_trasyzam (nazwa_trasy) values ('T1'), ('T2');
                insert into S_GRUPY_PRODUKCYJNE (grupa_w_zam) values ('P2');
                update PRODUKTY set prod_naz_skrot = naz_w_kasie, prod_kod = naz_w_kasie, prod_kod_ean = '59000' + cast(prod_id as nvarchar), rodzaj = 'P', act_sale = -1,
                    id_grprod = 1, prod_numer_id = cast(prod_id as nvarchar) where prod_id < 3;
                insert into S_PARTIE (numer_parti, prod_id, kodean) values ('P100', 1, '590001');
                insert into DOK_ZAM (konh_id, data) values (1, '" + DateTime.Today.ToString("yyyyMMdd") + @"');
                insert into DOK_ZAM_ZAWART (zam_id, prod_id, ilosc1) values (1, 1, 5), (1, 2, 2);
                insert into DOK_ZAM_KIEROWCY (zam_id, kier_id1) values (1, 1)");
            wydawka = new ws_wydawka();
        }

        /// <summary>
        /// Posts one line for SKLEP1 against order 1 on route T1, run "1", kind "dd", group P2. The
        /// quantity is given twice, once as the amount and once as a later argument.
        /// </summary>
        string Wydaj(string prod, string ilosc) =>
            wydawka.zam_Dodaj_Dok_i_Pozycje_naz_skrot("Ala", Db.G("Ala"), "7", "SKLEP1", prod, ilosc, "1", "T1", Dzis, "1", "dd", ilosc, "0", "", "P2");

        [Fact]
        public void Dispatch_document_is_made_for_the_order_and_its_lines_add_up()
        {
            // The lines of 3 and 1 end as one DOK_DD line of 4.0000 without a batch (zid_parti 0),
            // linked to customer 1, order 1 and route 1.
            Assert.Equal("ok", Wydaj("KAWA", "3"));
            Assert.Equal("ok", Wydaj("KAWA", "1"));
            // Scanning the batch EAN makes a separate line with zid_parti 1 for product 1, apart
            // from the 4.0000 line.
            Assert.Equal("ok", wydawka.zam_Dodaj_Pozycje_ean("Ala", Db.G("Ala"), "7", "SKLEP1", "590001", "1", "T1", Dzis, "1", "1", "dd", "1", "0", "", "P2", ""));
            Assert.Equal(new[] { "1", "1", "1", "4.0000" }, Db.Wiersz("select d.konh_id, d.zam_id, d.id_trasy, z.zddout_ilosc from DOK_DD as d join DOK_DD_ZAWART as z on z.ddout_id = d.ddout_id where z.zid_parti = 0",
                "konh_id", "zam_id", "id_trasy", "zddout_ilosc"));
            Assert.Equal(new[] { "1" }, Db.Wiersz("select prod_id from DOK_DD_ZAWART where zid_parti = 1", "prod_id"));
            string zwazone = Db.Wiersz("select ilosc_zwazonaszt from DOK_DD_ZAWART where zid_parti = 1", "ilosc_zwazonaszt")[0];
            // A second scan of the same EAN adds 1 to that line's ilosc_zwazonaszt instead of
            // making a new line.
            Assert.Equal("ok", wydawka.zam_Dodaj_Pozycje_ean("Ala", Db.G("Ala"), "7", "SKLEP1", "590001", "1", "T1", Dzis, "1", "1", "dd", "1", "0", "", "P2", ""));
            Assert.Equal((decimal.Parse(zwazone, System.Globalization.CultureInfo.InvariantCulture) + 1).ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture),
                Db.Wiersz("select ilosc_zwazonaszt from DOK_DD_ZAWART where zid_parti = 1", "ilosc_zwazonaszt")[0]);
            // An empty product name is refused with "Błąd".
            Assert.Equal("Błąd", Wydaj("", "1"));
            // Stores a parameter for document 1 with value 1.0000 in DOK_PARAMETRY2.
            Assert.Equal("ok", wydawka.DOK_PARAMETRY2_setL("Ala", Db.G("Ala"), "7", Dzis, "dd", "P2", "", "1", "", "1", "1"));
            Assert.Equal(new[] { "1", "1.0000" }, Db.Wiersz("select dok_id, wartoscl from DOK_PARAMETRY2", "dok_id", "wartoscl"));
            // The "2" variant posts 2 of ZUPA as its own line, with quantity 2.0000.
            Assert.Equal("ok", wydawka.zam_Dodaj_Dok_i_Pozycje_naz_skrot2("Ala", Db.G("Ala"), "7", "SKLEP1", "ZUPA", "2", "1", "T1", Dzis, "1", "dd", "2", "0", "", "P2", "1"));
            Assert.Equal("2.0000", Db.Wiersz("select zddout_ilosc from DOK_DD_ZAWART where prod_id = 2", "zddout_ilosc")[0]);
            // An unknown short name is refused with "Błąd" by both of these calls.
            Assert.Equal("Błąd", wydawka.Dodaj_Pozycje_naz_skrot("Ala", Db.G("Ala"), "7", "SKLEP1", "BRAK", "1", "1", "T1", Dzis, "1", "false"));
            Assert.Equal("Błąd", wydawka.zam_Dodaj_Pozycje_naz_skrot2("Ala", Db.G("Ala"), "7", "SKLEP1", "BRAK", "1", Dzis, "dd", "1", "1"));
        }

        [Fact]
        public void Order_of_every_group_goes_to_the_route_s_driver_first()
        {
            // The order is moved to a group named "wszystkie" (id 2), kind 7 is named KIEROWCY,
            // and route 1 gets driver 2 for today.
            Db.Exec(@"truncate table S_RODZAJ_MWP; truncate table TRASY_DNI; truncate table DOK_MW; truncate table DOK_MW_ZAWART;
                insert into S_GRUPY_PRODUKCYJNE (grupa_w_zam) values ('wszystkie'); update DOK_ZAM set id_grprod = 2;
                insert into S_RODZAJ_MWP (ID_MWP, NAZWA) values ('7', 'KIEROWCY'); insert into TRASY_DNI (id_trasy, data, kier_id1) values (1, getdate(), 2)");
            Assert.Equal("ok", wydawka.zam_Dodaj_Dok_i_Pozycje_naz_skrot("Ala", Db.G("Ala"), "7", "SKLEP1", "KAWA", "3", "1", "T1", Dzis, "1", "dd", "3", "0", "1", "P2"));
            // Traced: the 3 of KAWA goes to a DOK_MW issue for customer 2, who is the route's
            // driver from TRASY_DNI, with mwp_id 7.
            Assert.Equal(new[] { "2", "7", "3.0000" }, Db.Wiersz("select d.konh_id, d.mwp_id, z.zddout_ilosc from DOK_MW as d join DOK_MW_ZAWART as z on z.ddout_id = d.ddout_id",
                "konh_id", "mwp_id", "zddout_ilosc"));
        }

        [Fact]
        public void Release_of_a_later_day_stores_that_day_and_marks_the_run_s_issues()
        {
            string jutro = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
            // Route T1 was last released for today on run 1. Two DOK_RW documents dated tomorrow,
            // runs '1' and '2', are not yet printed (0).
            Db.Exec(@"truncate table DOK_RW; truncate table TRASY_DNI; insert into TRASY_DNI (id_trasy, data, kier_id1) values (1, getdate(), 2);
                insert into SETUP_ZM_DTA (nazwa, wartosc) values ('CzyZatwierdzonojużkurs_dtaT1', '" + Dzis + "'), ('ostatnikurspocket_dtaT1', '" + Dzis + @"');
                insert into SETUP_ZM (nazwa, wartosc) values ('CzyZatwierdzonojużkurs_kursT1', '1'), ('ostatnikurspocket_kursT1', '1');
                insert into DOK_RW (ddout_data_wyst, id_trasy, zmiany_nr, drukowano) values ('" + jutro + "', 2, '1', 0), ('" + jutro + "', 2, '2', 0)");
            Assert.Equal("ok", wydawka.Zezwalaj_na_wysylke("Ala", Db.G("Ala"), "7", jutro, "SKLEP1", "MAG1", "P2", "1", "T1", "1", ""));
            // The release date stored for T1 becomes tomorrow.
            Assert.Equal(jutro, Db.Wiersz("select convert(nvarchar(10), wartosc, 120) as d from SETUP_ZM_DTA where nazwa = 'CzyZatwierdzonojużkurs_dtaT1'", "d")[0]);
            // Only the document of run 1, the run released, is marked -1. Run 2 stays 0.
            Assert.Equal(new[] { "-1", "0" }, Db.Wiersz("select (select drukowano from DOK_RW where zmiany_nr = '1') as a, (select drukowano from DOK_RW where zmiany_nr = '2') as b", "a", "b"));
        }

        [Fact]
        public void Batches_and_products_are_found_by_EAN()
        {
            // Fields are joined with "!@$!". Two ids come first, then two empty fields, then the
            // short and the full product name.
            Assert.Equal("1!@$!1!@$!!@$!!@$!KAWA!@$!Kawa", wydawka.DajAsozEan("Ala", Db.G("Ala"), "7", "590001"));
            Assert.Equal("KAWA", wydawka.DajNazSkrAsoDlaPartiZEan("Ala", Db.G("Ala"), "7", "590001"));
        }

        [Fact]
        public void Sign_in_lists_the_dispatch_users_and_stops_at_the_licence_check()
        {
            Assert.Equal("Ala", wydawka.SYS_ListaUserow("Ala", Db.G("Ala"), "7", "1", ""));
            Assert.Equal("Błąd", wydawka.SYS_CzyLogowanieOk("Ala", Db.G("Ala"), "7", "7", "-1"));
            Assert.Equal("ok", wydawka.SYS_Wyloguj("Ala", Db.G("Ala"), "7"));
            // "4" is the kind the constructor set for every device.
            Assert.Equal("4", wydawka.SYS_rodzaj_z_ID_urzadzenia("Ala", Db.G("Ala"), "7"));
        }

        [Fact]
        public void Reference_lists_give_kinds_runs_days_and_routes()
        {
            // With no APK_mnu entries the three default kinds are listed.
            Assert.Equal("WYDANIANIE ODBIORCY/ASORTYMENT#WYDANIANIE ASORTYMENT/ODBIORCY#PRZYJĘCIE PRODUKTÓW NA MAGAZYN", wydawka.Wypisz_rodzaje_dokumentow("Ala", Db.G("Ala"), "7", ""));
            Db.Exec("insert into APK_mnu (uid, NazwaAPK, NazwaMenu, NazwaOpcji) select user_id, 'eWydawka', '', 'WYDANIE' from UZYTKOWNICY where nazwisko_uzytkownika = 'Ala'");
            // Once the user has a menu entry for eWydawka, only that option is listed, followed by
            // "##".
            Assert.Equal("WYDANIE##", wydawka.Wypisz_rodzaje_dokumentow("Ala", Db.G("Ala"), "7", ""));
            // "całość" lists runs 1 to 8, while the other modes list only run 1 here.
            Assert.Equal("1#2#3#4#5#6#7#8", wydawka.Wypisz_Kursy("Ala", Db.G("Ala"), "7", Dzis, "całość"));
            Assert.Equal("1#", wydawka.Wypisz_Kursy("Ala", Db.G("Ala"), "7", Dzis, "dopisywania"));
            Assert.Equal("1#", wydawka.Wypisz_Kursy("Ala", Db.G("Ala"), "7", Dzis, "niewydane_0"));
            Assert.Equal(Dzis, wydawka.Wypisz_Dzien_mpp("Ala", Db.G("Ala"), "7", "niewydane_0"));
            Db.Exec("insert into DOK_DD (zmiany_nr, ddout_data_wyst) values ('1', getdate()); insert into DOK_DD_ZAWART (ddout_id, prod_id, ilosc_zwazonaszt) values (1, 1, 7)");
            // A weighed DOK_DD line on run 1 today removes run 1 from the not-yet-dispatched list,
            // leaving it empty.
            Assert.Equal("!pusta!", wydawka.Wypisz_Kursy("Ala", Db.G("Ala"), "7", Dzis, "niewydane_0"));
            // For "bezzam" the day moves to tomorrow from 12:00 on.
            string dzienZam = (DateTime.Now.Hour >= 12 ? DateTime.Today.AddDays(1) : DateTime.Today).ToString("yyyy-MM-dd");
            Assert.Equal(dzienZam, wydawka.Wypisz_Dzien("Ala", Db.G("Ala"), "7", "bezzam"));
            Assert.Equal("Niezależnie od tras", wydawka.Wypisz_trasy_nazwa("Ala", Db.G("Ala"), "7", "1", Dzis, ""));
        }

        [Fact]
        public void Products_to_dispatch_for_the_driver_show_ordered_and_dispatched()
        {
            // Products of order 1 on route T1 are listed by short name.
            Assert.Equal("KAWA#ZUPA", wydawka.Wypisz_Produkty_dla_kier("Ala", Db.G("Ala"), "7", "1", "T1", "", Dzis, ""));
            Wydaj("KAWA", "2");
            // After 2 of KAWA is dispatched, the line shows 5.0 ordered and 3.0, which is 5 less
            // the 2 dispatched.
            Assert.Equal("SKLEP1##5.0#3.0#fak#0#####1#1#T1#!@$!", wydawka.Wypisz_Produkty_szczegoly("Ala", Db.G("Ala"), "7", "1", "T1", "KAWA", "", Dzis, "", ""));
        }

        [Fact]
        public void Orders_per_customer_show_their_lines_and_what_was_dispatched()
        {
            // The fourth field is 0 before any dispatch and 1 once something has been dispatched
            // for the customer.
            Assert.Equal("SKLEP1#1#fak#0#!@$!", wydawka.Wypisz_zam_Kontrahenci_dla_kier("Ala", Db.G("Ala"), "7", "1", "T1", "", Dzis, ""));
            Assert.StartsWith("KAWA#Kawa#5.0#5.0#0##590001#0#", wydawka.Wypisz_Zam_Kontrahenci_szczegoly("Ala", Db.G("Ala"), "7", "1", "T1", "SKLEP1", "", Dzis, "1", "", "", ""));
            Wydaj("KAWA", "2");
            Assert.Equal("SKLEP1#1#fak#1#!@$!", wydawka.Wypisz_zam_Kontrahenci_dla_kier("Ala", Db.G("Ala"), "7", "1", "T1", "", Dzis, ""));
            // "1;" is not a plain run number and is refused with "Błąd".
            Assert.Equal("Błąd", wydawka.Wypisz_zam_Kontrahenci_dla_kier("Ala", Db.G("Ala"), "7", "1;", "T1", "", Dzis, ""));
            Db.Exec("truncate table S_Grupy_Kontrahentow; insert into S_Grupy_Kontrahentow (Grupa_Konh) values ('Sklepy'), ('Hurt'); update KONTRAHENCI set id_gr_konh = 1 where konh_id = 1");
            // Naming a customer group keeps only customers in that group: SKLEP1 is in "Sklepy",
            // so "Hurt" gives "!pusta!".
            Assert.Equal("SKLEP1#1#fak#1#!@$!", wydawka.Wypisz_zam_Kontrahenci_dla_kier("Ala", Db.G("Ala"), "7", "1", "T1", "", Dzis, "Sklepy"));
            Assert.Equal("!pusta!", wydawka.Wypisz_zam_Kontrahenci_dla_kier("Ala", Db.G("Ala"), "7", "1", "T1", "", Dzis, "Hurt"));
        }

        [Fact]
        public void Release_for_shipping_is_given_once_per_route_and_run()
        {
            string wczoraj = DateTime.Today.AddDays(-1).ToString("yyyyMMdd");
            // The last release of T1 is dated yesterday, so today's release is allowed.
            Db.Exec("insert into SETUP_ZM_DTA values ('CzyZatwierdzonojużkurs_dtaT1', '" + wczoraj + "', getdate()), ('ostatnikurspocket_dtaT1', '" + wczoraj + "', getdate())");
            Assert.Equal("ok", wydawka.Zezwalaj_na_wysylke("Ala", Db.G("Ala"), "7", Dzis, "", "", "P2", "1", "T1", "1", ""));
            // A second release of the same route, run and day is refused.
            Assert.Equal("już zezwolono na wysyłanie kursu", wydawka.Zezwalaj_na_wysylke("Ala", Db.G("Ala"), "7", Dzis, "", "", "P2", "1", "T1", "1", ""));
            // An empty route name is refused with a message starting "Brak wybranego
            // kierowcy/trasy.".
            Assert.StartsWith("Brak wybranego kierowcy/trasy.", wydawka.Zezwalaj_na_wysylke("Ala", Db.G("Ala"), "7", Dzis, "", "", "P2", "1", "", "1", ""));
        }

        [Fact]
        public void Print_marks_the_days_document_printable()
        {
            // With no dispatch document for the day the reply is "Brak".
            Assert.Equal("Brak", wydawka.drukuj_dokument("Ala", Db.G("Ala"), "7", "SKLEP1", Dzis, "dd", "", "", "P2", "1", "T1", "", "1", ""));
            Wydaj("KAWA", "1");
            wydawka.drukuj_dokument("Ala", Db.G("Ala"), "7", "SKLEP1", Dzis, "dd", "", "", "P2", "1", "T1", "", "1", "");
            // After a line is dispatched and printed, no DOK_DD row is left with mozna_drukowac
            // null.
            Assert.Equal(new[] { "0" }, Db.Wiersz("select count(*) as n from DOK_DD where mozna_drukowac is null", "n"));
        }
    }
}
