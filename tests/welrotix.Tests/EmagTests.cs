using Xunit;

namespace welrotix.Tests
{
    // ws_emag: the warehouse handheld, through the service as the web host creates it (the jobs that run so far).
    public class EmagTests
    {
        readonly ws_emag emag;

        public EmagTests()
        {
            Db.Sklep();
            Db.Exec(@"truncate table S_MAGAZYNY; truncate table S_GRUPY_PRODUKCYJNE; truncate table DOK_REI; truncate table DOK_PZ; truncate table DOK_PZ_ZAWART;
                truncate table S_PARTIE; truncate table STANY_MAGAZYNOWE; truncate table STANY_MAGAZYNOWE_WYC; truncate table UZYTKOWNICY; truncate table DOK_ZDJECIA;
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
            string dok = emag.Dodaj_DOK_konh_naz_skrot("Jan", Db.G, "7", "DOK_PZ", "SKLEP1", "MAG1", "", "SKLEP1", "P2", "", "", "", "", "");
            Assert.Equal("1", dok);
            Assert.Equal("wykonano", emag.Dodaj_Pozycje_naz_skrot("Jan", Db.G, "7", "DOK_PZ", dok, "KAWA", "5", "P1", "2.5", "", "", "", "5"));
            Assert.StartsWith("KAWA ~ 5.0000 ~ P1(1) ~ 2.50", emag.Zwroc_Dok_zawart("Jan", Db.G, "7", "DOK_PZ", dok));
            Assert.StartsWith("1/", emag.Zwroc_Dok_dzis("Jan", Db.G, "7", "DOK_PZ", "MAG1"));
            Assert.StartsWith("P1~1~", emag.Wypisz_partie_dla_produkty("Jan", Db.G, "7", "MAG1", "KAWA", "P2"));
            Db.Exec("truncate table DOK_REI");
            Assert.StartsWith("Błąd:Brak inwetaryzacji", emag.Dodaj_DOK_konh_naz_skrot("Jan", Db.G, "7", "DOK_PZ", "SKLEP1", "MAG1", "", "SKLEP1", "P2", "", "", "", "", ""));
        }

        [Fact]
        public void Warehouse_stock_counts_the_received_batches()
        {
            Db.Exec("insert into DOK_REI (ddout_data_sprz, status_id, magazyn_id, id_grprod, id_sklepu) values (dateadd(day, -10, getdate()), 0, 1, 0, 0); update PRODUKTY set prod_kod_ean = '590001' where prod_id = 1");
            string dok = emag.Dodaj_DOK_konh_naz_skrot("Jan", Db.G, "7", "DOK_PZ", "SKLEP1", "MAG1", "", "", "", "", "", "", "", "");
            emag.Dodaj_Pozycje_naz_skrot("Jan", Db.G, "7", "DOK_PZ", dok, "KAWA", "4", "P2", "2", "", "", "", "4");
            emag.Dodaj_Pozycje_naz_skrot("Jan", Db.G, "7", "DOK_PZ", dok, "KAWA", "1", "P3", "2", "", "", "", "1");
            Assert.Equal("KAWA ~~ 5.000 ~~  ~~  ~~ 590001", emag.StanyMagazynu("Jan", Db.G, "7", "MAG1", ""));
            Assert.Equal("4.000", emag.Wypisz_stan_dla_partie_dla_produkty("Jan", Db.G, "7", "MAG1", "KAWA", "1"));
            Assert.Equal("!pusta!", emag.StanyMagazynu("Jan", Db.G, "7", "MAG2", ""));
        }

        [Fact]
        public void Scan_of_a_document_is_stored_from_its_base64_parts()
        {
            Assert.Equal("countt:1", emag.DodajScan("Jan", Db.G, "7", "DOK_PZ", "1", "skan", "QUJD"));
            Assert.Equal("DodajScanADD:ok", emag.DodajScanAdd("Jan", Db.G, "7", "1", "REVG"));
            var img = new Polaczenie_Baza("mainsub", "SQL_Authentication", "test").SQL_Select_byte("", "", "", "select ZDJECIE_IMG from DOK_ZDJECIA", new[] { "ZDJECIE_IMG" });
            Assert.Equal("ABCDEF", System.Text.Encoding.ASCII.GetString(img));
        }

        [Fact]
        public void Sign_in_lists_the_warehouse_users()
        {
            Assert.Equal("Jan", emag.SYS_ListaUserow("Jan", Db.G, "7", "1", ""));
            Assert.Equal("3", emag.SYS_rodzaj_z_ID_urzadzenia("Jan", Db.G, "7"));
        }
    }
}
