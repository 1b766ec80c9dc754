/*
 * Exercises ws_emag against a database that the constructor resets before every test, since xUnit
 * builds a new instance per test. The shared SQL empties the warehouse, document, batch, stock,
 * user, scan and allocation tables. It then seeds one storage place MAG1, one production group P2,
 * a stocktaking row dated ten days back and one user. Each test chains service calls, passing a
 * returned document id into later calls. It checks either the delimited strings that come back or
 * the rows that direct SQL queries read.
 */
using Xunit;

namespace welrotix.Tests
{
    // ws_emag: the warehouse handheld, through the service as the web host creates it (the jobs that run so far).
    public class EmagTests
    {
        /// <summary>
        /// Created after the seed SQL in the constructor; every test calls the service through this
        /// instance.
        /// </summary>
        readonly ws_emag emag;

        public EmagTests()
        {
            Db.Sklep();
            // The DOK_REI row (status 0, storage place 1, group 1, shop 1) is what lets receipts
            // be created; once that table is emptied, creation is refused. Copying naz_w_kasie
            // into prod_naz_skrot and prod_kod lets calls find products by the short value KAWA.
            Db.Exec(@"truncate table S_MAGAZYNY; truncate table S_GRUPY_PRODUKCYJNE; truncate table DOK_REI; truncate table DOK_PZ; truncate table DOK_PZ_ZAWART;
                truncate table S_PARTIE; truncate table STANY_MAGAZYNOWE; truncate table STANY_MAGAZYNOWE_WYC; truncate table UZYTKOWNICY; truncate table DOK_ZDJECIA; truncate table S_ALOKACJE;
                insert into S_MAGAZYNY (nazwa) values ('MAG1');
                insert into S_GRUPY_PRODUKCYJNE (grupa_w_zam) values ('P2');
                update PRODUKTY set prod_naz_skrot = naz_w_kasie, prod_kod = naz_w_kasie;
                insert into DOK_REI (ddout_data_sprz, status_id, magazyn_id, id_grprod, id_sklepu) values (dateadd(day, -10, getdate()), 0, 1, 1, 1);
                insert into UZYTKOWNICY (nazwisko_uzytkownika, active, locked, actemagazyn) values ('Jan', -1, 0, -1)");
            emag = new ws_emag();
        }

        [Fact]
        public void Receipt_is_made_after_the_last_stocktaking_and_its_lines_carry_their_batch()
        {
            // With DOK_PZ just emptied, the first document id comes back as the string "1", which
            // later calls pass back as the document key.
            string dok = emag.Dodaj_DOK_konh_naz_skrot("Jan", Db.G("Jan"), "7", "DOK_PZ", "SKLEP1", "MAG1", "", "SKLEP1", "P2", "", "", "", "", "");
            Assert.Equal("1", dok);
            Assert.Equal("wykonano", emag.Dodaj_Pozycje_naz_skrot("Jan", Db.G("Jan"), "7", "DOK_PZ", dok, "KAWA", "5", "P1", "2.5", "", "", "", "5"));
            // The expected line format shows quantity "5" padded to four decimals and price "2.5"
            // to two. Batch P1 appears with id 1 because S_PARTIE was emptied, so P1 is the first
            // batch row.
            Assert.StartsWith("KAWA ~ 5.0000 ~ P1(1) ~ 2.50", emag.Zwroc_Dok_zawart("Jan", Db.G("Jan"), "7", "DOK_PZ", dok));
            Assert.StartsWith("1/", emag.Zwroc_Dok_dzis("Jan", Db.G("Jan"), "7", "DOK_PZ", "MAG1"));
            Assert.StartsWith("P1~1~", emag.Wypisz_partie_dla_produkty("Jan", Db.G("Jan"), "7", "MAG1", "KAWA", "P2"));
            // With no stocktaking row left, the same create call returns an error text starting
            // "Błąd:Brak inwetaryzacji" instead of throwing.
            Db.Exec("truncate table DOK_REI");
            Assert.StartsWith("Błąd:Brak inwetaryzacji", emag.Dodaj_DOK_konh_naz_skrot("Jan", Db.G("Jan"), "7", "DOK_PZ", "SKLEP1", "MAG1", "", "SKLEP1", "P2", "", "", "", "", ""));
        }

        [Fact]
        public void Warehouse_stock_counts_the_received_batches()
        {
            // The receipt below leaves the shop and group fields empty, and this extra stocktaking
            // row carries 0 for both where the seeded one carries 1. The EAN set on prod_id 1
            // becomes the last field of the stock line.
            Db.Exec("insert into DOK_REI (ddout_data_sprz, status_id, magazyn_id, id_grprod, id_sklepu) values (dateadd(day, -10, getdate()), 0, 1, 0, 0); update PRODUKTY set prod_kod_ean = '590001' where prod_id = 1");
            string dok = emag.Dodaj_DOK_konh_naz_skrot("Jan", Db.G("Jan"), "7", "DOK_PZ", "SKLEP1", "MAG1", "", "", "", "", "", "", "", "");
            emag.Dodaj_Pozycje_naz_skrot("Jan", Db.G("Jan"), "7", "DOK_PZ", dok, "KAWA", "4", "P2", "2", "", "", "", "4");
            emag.Dodaj_Pozycje_naz_skrot("Jan", Db.G("Jan"), "7", "DOK_PZ", dok, "KAWA", "1", "P3", "2", "", "", "", "1");
            // The stock total 5.000 is the 4 in batch P2 plus the 1 in batch P3, printed to three
            // decimals, with empty middle fields between the " ~~ " separators.
            Assert.Equal("KAWA ~~ 5.000 ~~  ~~  ~~ 590001", emag.StanyMagazynu("Jan", Db.G("Jan"), "7", "MAG1", ""));
            // Batch id 1 is P2, the first batch created since the table was emptied, so only its 4
            // is counted.
            Assert.Equal("4.000", emag.Wypisz_stan_dla_partie_dla_produkty("Jan", Db.G("Jan"), "7", "MAG1", "KAWA", "1"));
            Db.Exec("insert into S_ALOKACJE (magazyn_id, magaz) values (1, 'A'); insert into STANY_MAGAZYNOWE (prod_id, id_grprod, id_sklepu, magazyn_id, alokacja_id, id_parti, ilosc_razem) values (1, 1, 0, 1, 1, 1, 2)");
            // The allocation variant reads the directly inserted STANY_MAGAZYNOWE row for
            // allocation 1 and batch 1, giving its 2 rather than the 4 received.
            Assert.Equal("2.000", emag.Wypisz_stan_dla_partie_dla_produktyAL("Jan", Db.G("Jan"), "7", "MAG1", "KAWA", "1", "1"));
            // An unknown storage place yields the marker "!pusta!" rather than an empty string.
            Assert.Equal("!pusta!", emag.StanyMagazynu("Jan", Db.G("Jan"), "7", "MAG2", ""));
        }

        [Fact]
        public void Scan_of_a_document_is_stored_from_its_base64_parts()
        {
            // Each four-character base64 part carries three bytes, so the six bytes asserted below
            // need both parts. The second call therefore adds to record 1 rather than replacing
            // it.
            Assert.Equal("countt:1", emag.DodajScan("Jan", Db.G("Jan"), "7", "DOK_PZ", "1", "skan", "QUJD"));
            Assert.Equal("DodajScanADD:ok", emag.DodajScanAdd("Jan", Db.G("Jan"), "7", "1", "REVG"));
            // Reads the image column straight from the table through a separate connection object
            // instead of through the service.
            var img = new Polaczenie_Baza("mainsub", "SQL_Authentication", "test").SQL_Select_byte("", "", "", "select ZDJECIE_IMG from DOK_ZDJECIA", new[] { "ZDJECIE_IMG" });
            Assert.Equal("ABCDEF", System.Text.Encoding.ASCII.GetString(img));
        }

        [Fact]
        public void Issue_transfer_and_stocktaking_documents_read_their_own_columns()
        {
            // RW/1 gets a line with 5 ordered, 2 issued and price 1.5. Batch P7 carries EAN 590001
            // and has a stock row priced 3.25, so the EAN-based MMZ lines below can find both the
            // product and a price.
            Db.Exec(@"truncate table DOK_RW; truncate table DOK_RW_ZAWART; truncate table DOK_MMZ; truncate table DOK_MMZ_ZAWART; truncate table DOK_REI_ZAWART;
                update KONTRAHENCI set nazwa = 'Sklep Pierwszy' where konh_id = 1;
                insert into DOK_RW (ddout_numer, konh_id, magazyn_id, ddout_data_wyst) values ('RW/1', 1, 1, getdate());
                insert into DOK_RW_ZAWART (ddout_id, prod_id, zddout_ilosc, zddout_ilosc_dowyd_mag, zddout_cena_n, tryb_kor) values (1, 1, 5, 2, 1.5, '-');
                update DOK_REI set ddout_numer = 'REI/1', ddout_data_wyst = getdate(), komisja = 'K', opis = 'spis';
                insert into DOK_MMZ (magazyn_id) values (1);
                insert into S_PARTIE (numer_parti, prod_id, kodean) values ('P7', 1, '590001');
                insert into STANY_MAGAZYNOWE (prod_id, id_grprod, id_sklepu, magazyn_id, alokacja_id, cenamag, id_parti, ddout_id) values (1, 0, 0, 1, 0, 3.25, 1, 5)");
            Assert.Equal("Sklep Pierwszy", emag.Zwroc_z_dok_RW("Jan", Db.G("Jan"), "7", "DOK_RW", "RW/1"));
            // Fields are name, quantity, batch (empty when the line has none), price to two
            // decimals, the issued quantity 2 and the line id.
            Assert.Equal("KAWA ~ 5.0000 ~  ~ 1.50 ~ 2.0000 ~ 1", emag.Zwroc_Dok_zawart2("Jan", Db.G("Jan"), "7", "DOK_RW", "1", ""));
            Assert.StartsWith("REI/1 ~~ " + System.DateTime.Today.ToString("yyyy-MM-dd") + " ~~ K ~~ spis", emag.Zwroc_Dok2("Jan", Db.G("Jan"), "7", "DOK_REI", "MAG1", ""));
            Assert.Equal("wykonano", emag.Dodaj_PZ_PozycjeEAN("Jan", Db.G("Jan"), "7", "DOK_MMZ", "1", "590001", "2", "", "", "", "", "", ""));
            // The line added by EAN 590001 resolves to batch P7 with id 1 and takes price 3.25
            // from the stock row, while its second quantity stays 0.
            Assert.Equal("KAWA ~ 2.0000 ~ P7(1) ~ 3.25 ~ 0.0000 ~ 1", emag.Zwroc_Dok_zawart2("Jan", Db.G("Jan"), "7", "DOK_MMZ", "1", ""));
            Db.Exec("insert into S_PARTIE (numer_parti, prod_id, kodean) values ('P8', 2, '590002')");
            Assert.Equal("wykonano", emag.Dodaj_PZ_PozycjeEAN("Jan", Db.G("Jan"), "7", "DOK_MMZ", "1", "590001", "2", "", "", "", "", "", "1"));
            Assert.Equal("wykonano", emag.Dodaj_PZ_PozycjeEAN("Jan", Db.G("Jan"), "7", "DOK_MMZ", "1", "590002", "3", "", "", "", "", "", "2"));
            // After the last argument is set, the earlier 2 and the further 2 of 590001 end up as
            // 4.0000 in both a "+" and a "-" row. 590002 gets its own pair of 3. Ordering by
            // id_poz then tryb_kor puts "+" before "-" within each pair.
            Assert.Equal(new[] { "590001", "+", "4.0000", "4.0000", "590001", "-", "4.0000", "4.0000", "590002", "+", "3.0000", "3.0000", "590002", "-", "3.0000", "3.0000" },
                Db.Wiersz("select * from DOK_MMZ_ZAWART order by id_poz, tryb_kor", "zean_wybrany", "tryb_kor", "zddout_ilosc", "ilosc_na_magazyn"));
            Assert.Equal("wykonano", emag.Dodaj_Pozycje_naz_skrot("Jan", Db.G("Jan"), "7", "DOK_REI", "1", "KAWA", "4", "P7", "2.5", "", "", "", "4"));
            // The stocktaking value is quantity times price: 4 × 2.5 = 10.00, stored on the seeded
            // DOK_REI row.
            Assert.Equal("10.00", Db.Wiersz("select wartoscpo from DOK_REI", "wartoscpo")[0]);
            // A null last argument is still accepted and reported as done.
            Assert.Equal("wykonano", emag.Dodaj_PZ_PozycjeEAN("Jan", Db.G("Jan"), "7", "DOK_MMZ", "1", "590001", "2", "", "", "", "", "", null));
        }

        [Fact]
        public void Purchase_line_by_an_in_house_code_makes_its_batch_or_goes_without_one()
        {
            Db.Exec(@"truncate table DOK_ZAK; truncate table DOK_ZAK_ZAWART; update PRODUKTY set prod_kod_ean = '200003' where prod_id = 3;
                insert into DOK_ZAK (ddout_data_wyst, konh_id, magazyn_id) values (getdate(), 1, 1)");
            Assert.Equal("wykonano", emag.Dodaj_PZ_PozycjeEAN("Jan", Db.G("Jan"), "7", "DOK_ZAK", "1", "200003", "2", "B7", "1", "", "", "", ""));
            // The batch created from the purchase line takes the document's konh_id 1.
            Assert.Equal(new[] { "B7", "1" }, Db.Wiersz("select numer_parti, konh_id from S_PARTIE", "numer_parti", "konh_id"));
            Assert.Equal("wykonano", emag.Dodaj_PZ_PozycjeEAN("Jan", Db.G("Jan"), "7", "DOK_ZAK", "1", "200003", "3", "", "1", "", "", "", ""));
            // Ordering by ilosc_na_magazyn puts the line of 2 (batch 1) before the line of 3. That
            // line passed no batch and was stored with zid_parti 0.
            Assert.Equal(new[] { "1", "0" }, Db.Wiersz("select zid_parti from DOK_ZAK_ZAWART order by ilosc_na_magazyn", "zid_parti"));
        }

        [Fact]
        public void Line_split_over_storage_places_stores_its_parts()
        {
            string dok = emag.Dodaj_DOK_konh_naz_skrot("Jan", Db.G("Jan"), "7", "DOK_PZ", "SKLEP1", "MAG1", "", "SKLEP1", "P2", "", "", "", "", "");
            emag.Dodaj_Pozycje_naz_skrot("Jan", Db.G("Jan"), "7", "DOK_PZ", dok, "KAWA", "5", "P1", "2.5", "", "", "", "5");
            // Entries 2 and 3 in the later lists add up to the line's 5. The table then holds two
            // rows summing 5.0000, and the highest allocation id among them is 2.
            Assert.Equal("OK", emag.zmien_rpm("Jan", Db.G("Jan"), "7", "DOK_PZ", dok, "1", "#1#2", "#2#3", "#2#3"));
            Assert.Equal(new[] { "2", "5.0000", "2" }, Db.Wiersz("select count(*) as ile, sum(zddout_ilosc) as razem, max(zalokacja_id) as najw from DOK_PZ_ZAWART", "ile", "razem", "najw"));
        }

        [Fact]
        public void Production_issue_of_today_is_made_and_a_shop_s_needs_are_listed()
        {
            // The demand row is dated today with ilosc 5, pojopakwania 2 and iloscmag 3; these
            // values reappear in that order in the result below.
            Db.Exec(@"truncate table DOK_PRS; truncate table ZAPOTRZEBOWANIE_ZAMOWIENIA;
                insert into ZAPOTRZEBOWANIE_ZAMOWIENIA (prod_id, magazyn_id, sklep_id, id_grprod, data, ilosc, pojopakwania, iloscmag) values (1, 1, 1, 1, cast(getdate() as date), 5, 2, 3)");
            Assert.Equal("1", emag.Dodaj_DOK_konh_naz_skrot("Jan", Db.G("Jan"), "7", "DOK_PRS", "SKLEP1", "MAG1", "", "SKLEP1", "P2", "", "", "", "", ""));
            Assert.Equal("KAWA#5.000#2.000#3.000", emag.Zwroc_Dok_poz_OZ("Jan", Db.G("Jan"), "7", "DOK_PZ", "MAG1", "P2", "SKLEP1", System.DateTime.Today.ToString("yyyy-MM-dd")));
            // The date is accepted both with and without dashes and gives the same line.
            Assert.Equal("KAWA#5.000#2.000#3.000", emag.Zwroc_Dok_poz_OZ("Jan", Db.G("Jan"), "7", "DOK_PZ", "MAG1", "P2", "SKLEP1", System.DateTime.Today.ToString("yyyyMMdd")));
        }

        [Fact]
        public void Sign_in_lists_the_warehouse_users()
        {
            Assert.Equal("Jan", emag.SYS_ListaUserow("Jan", Db.G("Jan"), "7", "1", ""));
            // The device id "7" passed as the third argument maps to kind "3".
            Assert.Equal("3", emag.SYS_rodzaj_z_ID_urzadzenia("Jan", Db.G("Jan"), "7"));
        }
        [Fact]
        public void Document_is_found_by_its_number_and_its_fields_change()
        {
            string dok = emag.Dodaj_DOK_konh_naz_skrot("Jan", Db.G("Jan"), "7", "DOK_PZ", "SKLEP1", "MAG1", "", "SKLEP1", "P2", "", "", "linia2", "", "");
            string numer = Db.Wiersz("select ddout_numer from DOK_PZ", "ddout_numer")[0];
            // The text passed in the twelfth argument becomes the document number's suffix after
            // "/".
            Assert.EndsWith("/linia2", numer);
            string rw = emag.Dodaj_DOK_data_wczorajsza_konh_naz_skrot("Jan", Db.G("Jan"), "7", "DOK_RW", "SKLEP1", "MAG1", "", "SKLEP1", "P2", "0", "linia3", "");
            Assert.EndsWith("/linia3", Db.Wiersz("select ddout_numer from DOK_RW where ddout_id = " + rw, "ddout_numer")[0]);
            // The result is id, status and issue date joined by "#"; the new document has status 0
            // and is dated today.
            Assert.Equal("1#0#" + System.DateTime.Today.ToString("yyyy-MM-dd"), emag.Zwroc_Dok_id("Jan", Db.G("Jan"), "7", "DOK_PZ", numer));
            Assert.Equal(numer + " ~~ " + System.DateTime.Today.ToString("yyyy-MM-dd") + " ~~ SKLEP1 ~~ ", emag.Zwroc_Dok("Jan", Db.G("Jan"), "7", "DOK_PZ", "MAG1"));
            Assert.Equal("wykonano", emag.ZmienPolaDokpzStr("Jan", Db.G("Jan"), "7", "DOK_PZ", dok, "FAKOUT_WYST", "FV/9"));
            Assert.Equal("wykonano", emag.ZmienPolaDokpzLiczba("Jan", Db.G("Jan"), "7", "DOK_PZ", dok, "status_id", "2"));
            // The column name passed in upper case is read back here under its lower-case name.
            Assert.Equal(new[] { "FV/9", "2" }, Db.Wiersz("select fakout_wyst, status_id from DOK_PZ", "fakout_wyst", "status_id"));
        }

        [Fact]
        public void Reference_lists_and_EAN_codes_read_the_warehouse_rows()
        {
            // Marking MAG1 with magsurowcowy -1 and wggruppordukcyjnych 1 gives the "MAG1;P2" pair
            // below. konh_id 3 is the id the new MLYN row is expected to take.
            Db.Exec(@"update S_MAGAZYNY set magsurowcowy = -1, wggruppordukcyjnych = 1;
                insert into KONTRAHENCI (konh_naz_skrot, kartotekakh) values ('MLYN', 'KD'); insert into KONTRAHENCI_PARAMETRY (konh_id, actmagazyn) values (3, -1)");
            Assert.Equal("MAG1;P2", emag.Wypisz_Magazyny("Jan", Db.G("Jan"), "7"));
            Assert.Equal("MLYN", emag.Wypisz_Dostawcy_skrot("Jan", Db.G("Jan"), "7"));
            Assert.StartsWith("STAN MAGAZYNU#", emag.Wypisz_rodzaje_dokumentow("Jan", Db.G("Jan"), "7", "MAG1", "P2"));
            emag.wpisz_ean_dla_asortymentu("Jan", Db.G("Jan"), "7", "KAWA", "5901234");
            Assert.Equal("5901234", Db.Wiersz("select prod_kod_ean from PRODUKTY where prod_id = 1", "prod_kod_ean")[0]);
            Db.Exec("insert into S_PARTIE (prod_id, numer_parti, kodean, pojemnosc_opakownia) values (1, 'P7', '5901234', 6)");
            // Lookup by EAN returns name, product id, EAN, batch and pack size 6, the last two
            // from the S_PARTIE row just inserted.
            Assert.StartsWith("Kawa#1#5901234#P7#6", emag.Nazawa_Produktu_Po_EAN_NEPI("Jan", Db.G("Jan"), "7", "5901234", ""));
        }
        [Fact]
        public void Pro_forma_lists_what_is_still_to_be_received_and_shops_show_their_stock()
        {
            // The pro forma orders 10 of product 1 and 3 of product 2. The linked receipt already
            // holds the 3 of product 2, so only KAWA remains.
            Db.Exec(@"truncate table DOK_ZPF; truncate table DOK_ZPF_ZAWART; update PRODUKTY set prod_kod_ean = '';
                insert into DOK_ZPF (ddout_data_wyst, konh_id, ddout_numer) values (getdate(), 1, 'ZPF/1');
                insert into DOK_ZPF_ZAWART (ddout_id, prod_id, ilosc_na_magazyn) values (1, 1, 10), (1, 2, 3);
                insert into DOK_PZ (ddout_data_wyst, konh_id, ddout_numer, id_zpf) values (getdate(), 1, 'PZ/9', 1);
                insert into DOK_PZ_ZAWART (ddout_id, prod_id, ilosc_na_magazyn) values (1, 2, 3)");
            Assert.Equal("KAWA~~~~~~~~", emag.Wypisz_Surowce_skrot_na_zpf2("Jan", Db.G("Jan"), "7", "1", "1", ""));
            Assert.Equal("KAWA#10.0000####!@$!", emag.Wypisz_Surowce_skrot_na_zpf("Jan", Db.G("Jan"), "7", "1", "1", ""));

            Db.Exec("insert into STANY_MAGAZYNOWE (prod_id, id_grprod, id_sklepu, magazyn_id, ilosc_razem) values (1, 0, 2, 0, 4), (1, 0, 2, 0, 1), (1, 0, 1, 0, 2), (2, 0, 2, 0, 3)");
            // Shop 2 (KASA1) sums its two KAWA rows, 4 + 1 = 5.000, and shop 1 shows 2.000; rows
            // with magazyn_id 0 are counted.
            Assert.Equal("KASA1 5.000#SKLEP1 2.000", emag.StanMagazynuProduktdlaSklepow("Jan", Db.G("Jan"), "7", "KAWA"));
            Assert.Equal("KAWA 5.000 ~~  ~~  ~~ #ZUPA 3.000 ~~  ~~  ~~ ", emag.StanMagazynuSklepu("Jan", Db.G("Jan"), "7", "KASA1"));
        }
    }
}
