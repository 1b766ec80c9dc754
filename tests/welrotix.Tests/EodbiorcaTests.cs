/*
 * Exercises ws_eodbiorca, the shop-side service, after a shared setup call in the constructor.
 * Each test creates documents through the service, feeds the returned id into line-adding calls
 * and then checks list output. That output is "#"-separated, with "!@$!" closing each record and
 * "!pusta!" standing for no rows. Some tests seed extra rows with SQL first, and several check
 * that a repeated create call returns the same id.
 */
using System;
using System.Linq;
using Xunit;

namespace welrotix.Tests
{
    // ws_eodbiorca: the shop's app, through the service as the web host creates it.
    public class EodbiorcaTests
    {
        /// <summary>
        /// Created once per test, after the shared setup call.
        /// </summary>
        readonly ws_eodbiorca sklep;

        public EodbiorcaTests()
        {
            Db.SklepAplikacji("acteodbiorcy");
            sklep = new ws_eodbiorca();
        }

        [Fact]
        public void Order_for_tomorrow_takes_lines_that_its_list_shows()
        {
            string zam = sklep.mk_Dodaj_zam("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "1", "1", "0");
            Assert.Equal("1", zam);
            // Success is reported as the method name, a colon and the order id.
            Assert.Equal("mk_Dodaj_zam_pozycje:" + zam, sklep.mk_Dodaj_zam_pozycje("Jan", Db.G("Jan"), "7", zam, "KAWA", "3", "", "SKLEP1", "", "", "1"));
            // The list joins short and full product names in one field and shows the ordered 3
            // beside 0.
            Assert.Equal("1#1#KAWA Kawa#3#0###!@$!", sklep.Zamowienia_Lista_pozycje("Jan", Db.G("Jan"), "7", "SKLEP1", zam));
        }

        [Fact]
        public void Order_saved_as_a_template_is_found_there()
        {
            string zam = sklep.mk_Dodaj_zam("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "1", "0", "0");
            sklep.mk_Dodaj_zam_pozycje("Jan", Db.G("Jan"), "7", zam, "KAWA", "4", "", "SKLEP1", "", "", "1");
            // Before saving, the same shop, group and flags find no template.
            Assert.Equal("!pusta!", sklep.jest_Szablon("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "1", "0", "0"));
            Assert.Equal("mk_zapisz_do_szablonu:OK", sklep.mk_zapisz_do_szablonu("Jan", Db.G("Jan"), "7", zam, "SKLEP1", "P2", "0"));
            Assert.Equal("ok", sklep.jest_Szablon("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "1", "0", "0"));
        }

        [Fact]
        public void Reports_sum_the_day_s_receipts_and_deliveries()
        {
            Db.Exec(@"update PRODUKTY set grupa7 = 'Pieczywo'; update KONTRAHENCI set kartotekakh = 'KS', przedstawiciel = 'Nowak' where konh_id = 1;
                insert into DOK_PAR (ddout_data_wyst, konh_id, id_sklepu, ddout_wart_n, ddout_wart_vat) values (getdate(), 1, 1, 10, 2.3);
                insert into DOK_PAR_ZAWART (ddout_id, prod_id, zddout_ilosc) values (1, 1, 1);
                insert into DOK_DD (ddout_data_wyst, konh_id, ddout_numer) values (getdate(), 1, 'D/1'); insert into DOK_DD_ZAWART (ddout_id, prod_id, zddout_ilosc) values (1, 1, 6)");
            // Report dates are passed as MM/dd/yyyy in the invariant culture, so the test does not
            // depend on the machine's culture.
            string dzis = DateTime.Today.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            // Gross 12.30 is net 10 plus VAT 2.3 from the seeded receipt row.
            Assert.StartsWith("SKLEP1#12.30#1#12.3", sklep.ZEST_BOSW("Jan", Db.G("Jan"), "7", "SKLEP1", "Nowak", dzis, dzis));
            Db.Exec("update KONTRAHENCI set przedstawiciel = 'Lis' where konh_id = 2");
            // The result order is not fixed, so the names are sorted before comparing.
            Assert.Equal(new[] { "Lis", "Nowak" }, sklep.ListaGrup_ZEST_BOSW("Jan", Db.G("Jan"), "7", "SKLEP1", dzis, dzis).Split('#').OrderBy(p => p));
            Assert.Equal("Pieczywo", sklep.ListaGrup_AZSiZ("Jan", Db.G("Jan"), "7", "SKLEP1", dzis, dzis));
            // The 6 comes from the DD delivery line for product 1 in group Pieczywo.
            Assert.StartsWith("Kawa#6.0000#0#0", sklep.AZSiZ("Jan", Db.G("Jan"), "7", "SKLEP1", "Pieczywo", dzis, dzis));
            Db.Exec("insert into DOK_DZ (ddout_data_wyst, konh_id) values (getdate(), 1); insert into DOK_DZ_ZAWART (ddout_id, prod_id, zddout_ilosc, zddout_ilosc_braki) values (1, 1, 2, 6)");
            // Once a return with zddout_ilosc 2 and zddout_ilosc_braki 6 exists, the first
            // quantity drops to 0.0000.
            Assert.StartsWith("Kawa#0.0000#", sklep.AZSiZ("Jan", Db.G("Jan"), "7", "SKLEP1", "Pieczywo", dzis, dzis));
        }

        [Fact]
        public void Shop_lists_its_products_survey_notes_and_equipment()
        {
            Db.Exec("update PRODUKTY set prod_numer_id = prod_id");
            Assert.Equal("KAWA#ZUPA#ST", sklep.Wypisz_Produkty_skrot_na_sklepie("Jan", Db.G("Jan"), "7", "SKLEP1"));
            Db.Exec("insert into S_ANKIETY_SKL (pytanie, typ) values ('Czysto?', 'TN')");
            // The survey record holds id, question and type, with an empty trailing field before
            // the terminator.
            Assert.Equal("1#Czysto?#TN##!@$!", sklep.ankieta_skl_lista("Jan", Db.G("Jan"), "7", "SKLEP1"));
            Assert.Equal("Notatki_Dodaj-OK:", sklep.Notatki_Dodaj("Jan", Db.G("Jan"), "7", "SKLEP1", "Brak chleba", ""));
            Assert.StartsWith("Brak chleba#", sklep.Notatki_Pobierz_liste("Jan", Db.G("Jan"), "7", "SKLEP1"));
            Assert.Equal("Wyposazenie_Dodaj -OK:", sklep.Wyposazenie_Dodaj("Jan", Db.G("Jan"), "7", "SKLEP1", "", "Lada", "chłodnicza", ""));
            // Equipment fields come back with a space after the second one, as the expected prefix
            // shows.
            Assert.StartsWith("1#Lada#chłodnicza ###", sklep.Wyposazenie_Pobierz_wg_id("Jan", Db.G("Jan"), "7", "1"));
        }

        [Fact]
        public void Reference_lists_give_shops_suppliers_and_customers_by_their_kind()
        {
            // Contractor kinds are KS, KD and KO. ids 3 and 4 are the ids the MLYN and HOTEL rows
            // are expected to take, and STARY is made inactive so it is left out of the customer
            // lists below.
            Db.Exec(@"update KONTRAHENCI set kartotekakh = 'KS', konh_nazwa = 'Sklep Rynek' where konh_id = 1;
                insert into KONTRAHENCI (konh_naz_skrot, konh_nazwa, kartotekakh) values ('MLYN', 'Młyn', 'KD'), ('HOTEL', 'Hotel', 'KO'), ('STARY', 'Stary', 'KO');
                update KONTRAHENCI set konh_activ = 0 where konh_naz_skrot = 'STARY';
                insert into KONTRAHENCI_PARAMETRY (konh_id, actmagazyn) values (3, -1);
                insert into KONTRAHENCI_PARAMETRY (konh_id, jestsklepstacionarny) values (2, -1), (4, 0)");
            Assert.Equal("SKLEP1", sklep.Wypisz_Sklepy_skrot("Jan", Db.G("Jan"), "7"));
            Assert.Equal("Sklep Rynek", sklep.Wypisz_Sklepy("Jan", Db.G("Jan"), "7"));
            Assert.Equal("MLYN", sklep.Wypisz_Dostawcy_skrot("Jan", Db.G("Jan"), "7"));
            Assert.Equal("HOTEL", sklep.Wypisz_Odbiorcy_skrot("Jan", Db.G("Jan"), "7"));
            Assert.Equal("HOTEL", sklep.Zwroc_List_Kontrahentow("Jan", Db.G("Jan"), "7"));
            // KASA1 is listed as the shop's own store through jestsklepstacionarny -1 on konh_id
            // 2.
            Assert.Equal("KASA1", sklep.Zwroc_List_SklepowWlasnych("Jan", Db.G("Jan"), "7", "SKLEP1"));
        }

        [Fact]
        public void Transfer_to_another_shop_lists_its_lines()
        {
            string mm = sklep.mk_Dodaj_MM("Jan", Db.G("Jan"), "7", "DOK_DD", "SKLEP1", "MAG1", "KASA1", "P2");
            Assert.Equal("1", mm);
            // A second create with the same arguments returns the existing id instead of making a
            // new document.
            Assert.Equal(mm, sklep.mk_Dodaj_MM("Jan", Db.G("Jan"), "7", "DOK_DD", "SKLEP1", "MAG1", "KASA1", "P2"));
            Assert.Equal("mk_Dodaj_MM_pozycje:1", sklep.mk_Dodaj_MM_pozycje("Jan", Db.G("Jan"), "7", "DOK_DD", mm, "KAWA", "2"));
            Assert.Equal("1#KAWA#2.0000#Kawa#!@$!", sklep.mk_MM_Lista_pozycje("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "0", "", mm, "KASA1"));
        }

        [Fact]
        public void Payments_of_the_day_take_an_amount_per_kind()
        {
            // The kind with active 0 is not listed below; id_lp orders the two active kinds.
            Db.Exec("insert into S_RUD (nazwa, rodzajpola, komunikat, active, id_lp) values ('Gotówka', 1, '', -1, 1), ('Karta', 1, '', -1, 2), ('Stara', 1, '', 0, 3)");
            string rud = sklep.mk_Dodaj_RUD("Jan", Db.G("Jan"), "7", "SKLEP1");
            Assert.Equal("1", rud);
            Assert.Equal("mk_Dodaj_RUD_pozycje:1", sklep.mk_Dodaj_RUD_pozycje("Jan", Db.G("Jan"), "7", rud, "1", "120.5"));
            // The amount 120.5 is shown as 120.50, while the kind with no entry shows an empty
            // amount.
            Assert.Equal("1#1#Gotówka#120.50#1###!@$!1#2#Karta##1###!@$!", sklep.mk_RUD_lista("Jan", Db.G("Jan"), "7", "SKLEP1", DateTime.Today.ToString("yyyyMMdd")));
            Db.Exec("update DOK_RUD_ZAWART set zdata_operacji = dateadd(hour, 2, (select data_utworzenia from DOK_RUD)) where id_RUD = 1");
            // Moving the operation time two hours past the document's creation adds the message
            // "Upłynął czas na modyfikację" to that line.
            Assert.Equal("1#1#Gotówka#120.50#1#Upłynął czas na modyfikację##!@$!1#2#Karta##1###!@$!", sklep.mk_RUD_lista("Jan", Db.G("Jan"), "7", "SKLEP1", DateTime.Today.ToString("yyyyMMdd")));
        }

        [Fact]
        public void Delivery_waits_for_the_shop_to_confirm_it()
        {
            Db.Exec("insert into DOK_DD (ddout_data_wyst, konh_id, status_id, ddout_numer, id_grprod) values (getdate(), 1, 0, 'D/1', 1); insert into DOK_DD_ZAWART (ddout_id, prod_id, zddout_ilosc) values (1, 1, 6)");
            string dzis = DateTime.Today.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            // The delivery with status 0 dated today is listed as awaiting confirmation.
            Assert.Equal("D/1#!@$!", sklep.mk_czy_sa_dokumenty_do_potwierdzenia("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", dzis));
            Assert.Equal("1#D/1#Centrala##0#!@$!", sklep.mk_dost_Lista("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "0", ""));
            Assert.StartsWith("1#KAWA#6.0000#Kawa#", sklep.mk_dost_Lista_pozycje("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "0", "", "1"));
            Assert.Equal("mk_Potw_Dost_zmienStatus:Brak", sklep.mk_Potw_Dost_zmienStatus("Jan", Db.G("Jan"), "7", "1", "0")); // no return to confirm with it
            Assert.Equal("!pusta!", sklep.mk_czy_sa_dokumenty_do_potwierdzenia("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", dzis));
            // A non-numeric second argument returns an error text instead of throwing.
            Assert.Equal("mk_Potw_Dost_zmienStatus-Błąd:", sklep.mk_Potw_Dost_zmienStatus("Jan", Db.G("Jan"), "7", "1", "jeden"));
        }

        [Fact]
        public void Stocktaking_and_returns_count_what_the_shop_entered()
        {
            string inw = sklep.mk_Dodaj_inw("Jan", Db.G("Jan"), "7", "DOK_REI", "SKLEP1", "MAG1", "SKLEP1", "P2");
            Assert.Equal("1", inw);
            // A repeated create for the same shop and group returns the same stocktaking id.
            Assert.Equal(inw, sklep.mk_Dodaj_inw("Jan", Db.G("Jan"), "7", "DOK_REI", "SKLEP1", "MAG1", "SKLEP1", "P2"));
            Assert.Equal("mk_Dodaj_inw_pozycje:1", sklep.mk_Dodaj_inw_pozycje_pid("Jan", Db.G("Jan"), "7", "DOK_REI", inw, "1", "5"));
            Assert.Equal("1#KAWA#5.0000#Kawa#!@$!", sklep.mk_inw_Lista_pozycje("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "0", ""));

            string zwr = sklep.mk_Dodaj_zwr("Jan", Db.G("Jan"), "7", "DOK_DZ", "SKLEP1", "MAG1", "SKLEP1", "P2", "", "");
            Assert.Equal("1", zwr);
            Assert.Equal("mk_Dodaj_zwr_pozycje:1", sklep.mk_Dodaj_zwr_pozycje("Jan", Db.G("Jan"), "7", "DOK_DZ", zwr, "KAWA", "3", ""));
            Assert.Equal("Brak ASORTYMENTU :BRAK", sklep.mk_Dodaj_zwr_pozycje("Jan", Db.G("Jan"), "7", "DOK_DZ", zwr, "BRAK", "3", ""));
            // The return line shows the entered 3 and, beside it, the same amount negated.
            Assert.Equal("1#KAWA#3.0000#Kawa#-3.0000#!@$!", sklep.mk_Zwroty_Lista_pozycje("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "0", ""));
            string dost = sklep.mk_Dodaj_dost("Jan", Db.G("Jan"), "7", "DOK_DD", "SKLEP1", "MAG1", "SKLEP1", "P2");
            Assert.Equal(dost, sklep.mk_Dodaj_dost("Jan", Db.G("Jan"), "7", "DOK_DD", "SKLEP1", "MAG1", "SKLEP1", "P2"));
            // An unknown product passed with a DOK_DZ document yields the plain text "Błąd".
            Assert.Equal("Błąd", sklep.mk_Dodaj_dost_pozycje("Jan", Db.G("Jan"), "7", "DOK_DZ", zwr, "BRAK", "2"));
        }
    }
}
