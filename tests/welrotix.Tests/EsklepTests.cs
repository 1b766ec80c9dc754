/*
 * Drives ws_esklep straight from xUnit tests, seeding rows with Db.Exec and reading back the
 * service's "#"-separated rows that end in "!@$!". Most tests match those in EodbiorcyTests, but
 * several calls here take different argument lists (mk_Dodaj_zam has eight, mk_Dodaj_zam_dta has
 * no user-name argument), and some answers lay out their fields differently. Heads created by
 * mk_Dodaj_* calls return ids that the following calls take, so the order of steps inside a test
 * matters. Some checks pass "8" with Db.G("Jan", "8") instead of "7" to show that results depend
 * on those arguments.
 */
using System;
using System.Linq;
using Xunit;

namespace welrotix.Tests
{
    // ws_esklep: the e-shop app of the company's own shops, through the service as the web host creates it.
    public class EsklepTests
    {
        /// <summary>
        /// Made anew for each test, since xUnit builds a fresh instance per test method.
        /// </summary>
        readonly ws_esklep esklep;

        public EsklepTests()
        {
            // Runs before every test. The codes the tests use (SKLEP1, P2, MAG1, KAWA, ZUPA) are
            // not inserted by them, so they rely on the rows present after this call.
            Db.SklepAplikacji("actesklep");
            esklep = new ws_esklep();
        }

        [Fact]
        public void Order_for_tomorrow_is_marked_with_the_device_that_made_it()
        {
            string zam = esklep.mk_Dodaj_zam("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "1", "1", "");
            // This is the first order in the table, so its id is "1".
            Assert.Equal("1", zam);
            // The import-source column holds "eSklep.", the user name, a dot, the value Db.G gives
            // for Jan and a closing backtick.
            Assert.Equal("eSklep.Jan." + Db.G("Jan") + "`", Db.Wiersz("select zrodlo_importu from DOK_ZAM", "zrodlo_importu")[0]);
            Assert.Equal("mk_Dodaj_zam_pozycje:" + zam, esklep.mk_Dodaj_zam_pozycje("Jan", Db.G("Jan"), "7", zam, "KAWA", "3", "", "SKLEP1", "", "", "1"));
            Assert.Equal("1#1#KAWA Kawa#3#0###!@$!", esklep.Zamowienia_Lista_pozycje("Jan", Db.G("Jan"), "7", "SKLEP1", zam));
            Db.Exec("update KONTRAHENCI set lcen_nazwa_id = 'DETAL' where konh_id = 1");
            // The DETAL price list is set just before this read, and the quantities come back with
            // six decimals.
            Assert.StartsWith("1#KAWA#3.000000#0.000000#", esklep.mk_Zamowienia_Lista_pozycje("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "1", "", "", "1", "", ""));
            // This SETUP row is inserted before the date-range lists below.
            Db.Exec("insert into SETUP (nazwa, wartosc, user_id) values ('psp1175', '1', 0)");
            string jutro = DateTime.Today.AddDays(1).ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            // Tomorrow's order is found in the tomorrow-to-tomorrow range for the caller that made
            // it.
            Assert.StartsWith(zam + "#", esklep.Zamowienia_Lista_Dta("Jan", Db.G("Jan"), "7", "SKLEP1", jutro, jutro));
            // With "8" and Db.G("Jan", "8") in place of "7", the same range is empty, matching the
            // test name's claim that the order is tied to the device that made it.
            Assert.Equal("!pusta!", esklep.Zamowienia_Lista_Dta("Jan", Db.G("Jan", "8"), "8", "SKLEP1", jutro, jutro));
            // Answers "!pusta!" here although the order for tomorrow exists.
            Assert.Equal("!pusta!", esklep.Zamowienia_Lista("Jan", Db.G("Jan"), "7", "SKLEP1"));
            Assert.StartsWith("1#0#KAWA Kawa#3#", esklep.Zamowienia_Lista_pozycje_dta("Jan", Db.G("Jan"), "7", "SKLEP1", jutro));
            // For the other device the product line is still listed, but its quantity fields are
            // empty.
            Assert.StartsWith("1#0#KAWA Kawa####", esklep.Zamowienia_Lista_pozycje_dta("Jan", Db.G("Jan", "8"), "8", "SKLEP1", jutro));
        }

        [Fact]
        public void Copy_of_an_order_has_all_its_lines()
        {
            string zam = esklep.mk_Dodaj_zam("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "1", "1", "");
            esklep.mk_Dodaj_zam_pozycje("Jan", Db.G("Jan"), "7", zam, "KAWA", "3", "", "SKLEP1", "", "", "1");
            esklep.mk_Dodaj_zam_pozycje("Jan", Db.G("Jan"), "7", zam, "ZUPA", "2", "", "SKLEP1", "", "", "1");
            // An empty second head gets id 2, and the copy goes into it.
            Db.Exec("insert into DOK_ZAM (konh_id, data) values (1, getdate())");
            Assert.Equal("mk_kopiuj_zamowienie:OK", esklep.mk_kopiuj_zamowienie("Jan", Db.G("Jan"), "7", "2", "", zam));
            // Expects two copied lines whose ilosc1 sums to 3 + 2 = 5.
            Assert.Equal(new[] { "2", "5.000000" }, Db.Wiersz("select count(*) as ile, sum(ilosc1) as razem from DOK_ZAM_ZAWART where zam_id = 2", "ile", "razem"));
        }

        [Fact]
        public void Transfer_and_payments_of_the_day_are_listed()
        {
            // Creates the transfer head; its id is passed to the line and list calls.
            string mm = esklep.mk_Dodaj_MM("Jan", Db.G("Jan"), "7", "DOK_DD", "SKLEP1", "MAG1", "KASA1", "P2");
            Assert.Equal("mk_Dodaj_MM_pozycje:1", esklep.mk_Dodaj_MM_pozycje("Jan", Db.G("Jan"), "7", "DOK_DD", "DOK_DZ", mm, "KAWA", "2", ""));
            Assert.Equal("1#KAWA#2.0000#Kawa#!@$!", esklep.mk_MM_Lista_pozycje("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "0", "", mm, "KASA1", "DOK_DD"));

            // Seeds one payment kind with active -1 and id_lp 1.
            Db.Exec("insert into S_RUD (nazwa, rodzajpola, komunikat, active, id_lp) values ('Gotówka', 1, '', -1, 1)");
            string rud = esklep.mk_Dodaj_RUD("Jan", Db.G("Jan"), "7", "SKLEP1");
            Assert.Equal("mk_Dodaj_RUD_pozycje:1", esklep.mk_Dodaj_RUD_pozycje("Jan", Db.G("Jan"), "7", rud, "1", "10"));
            Assert.Equal("1#1#Gotówka#10.00#1###!@$!", esklep.mk_RUD_lista("Jan", Db.G("Jan"), "7", "SKLEP1", DateTime.Today.ToString("yyyyMMdd")));
            // Moving the line's operation time two hours past the head's creation adds the
            // expired-modification message to the row.
            Db.Exec("update DOK_RUD_ZAWART set zdata_operacji = dateadd(hour, 2, (select data_utworzenia from DOK_RUD)) where id_RUD = 1");
            Assert.Equal("1#1#Gotówka#10.00#1#Upłynął czas na modyfikację##!@$!", esklep.mk_RUD_lista("Jan", Db.G("Jan"), "7", "SKLEP1", DateTime.Today.ToString("yyyyMMdd")));
        }

        [Fact]
        public void Entering_is_allowed_from_the_shop_s_closing_hour_less_the_set_time()
        {
            string dzis = DateTime.Today.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            // Both SETUP values are '0', and the shop closes at 24:00 on weekdays, Saturdays and
            // Sundays. The checks then answer with the hour 0:0 instead of "ok".
            Db.Exec(@"insert into SETUP (nazwa, wartosc) values ('psp987', '0'), ('psp1029', '0');
                insert into KONTRAHENCI_PARAMETRY (konh_id, otwarty_tyd_do, otwarty_sob_do, otwarty_nie_do) values (1, '24:00', '24:00', '24:00')");
            Assert.Equal("zamówienie można wprowadzać od godziny:0:0", esklep.mk_czy_moge_wpr_zam("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", dzis, ""));
            Assert.Equal("zwroty można wprowadzać od godziny:0:0", esklep.mk_czy_moge_wpr_zwr("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", dzis));
            // With every closing hour at 00:00, the same order check answers "ok".
            Db.Exec("update KONTRAHENCI_PARAMETRY set otwarty_tyd_do = '00:00', otwarty_sob_do = '00:00', otwarty_nie_do = '00:00'");
            Assert.Equal("ok", esklep.mk_czy_moge_wpr_zam("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", dzis, ""));
        }

        [Fact]
        public void Stocktaking_and_return_lines_are_listed()
        {
            string dzis = DateTime.Today.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            Assert.Equal("ok", esklep.mk_czy_moge_wpr_inw("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", dzis));
            Assert.Equal("ok", esklep.mk_czy_moge_wpr_zwr("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", dzis));
            // The stocktaking head; its id goes to the line calls.
            string inw = esklep.mk_Dodaj_inw("Jan", Db.G("Jan"), "7", "DOK_REI", "SKLEP1", "MAG1", "SKLEP1", "P2");
            Assert.Equal("mk_Dodaj_inw_pozycje:1", esklep.mk_Dodaj_inw_pozycje("Jan", Db.G("Jan"), "7", "DOK_REI", inw, "KAWA", "5"));
            // An unknown code is refused with a message that names it.
            Assert.Equal("Brak ASORTYMENTU :BRAK", esklep.mk_Dodaj_inw_pozycje("Jan", Db.G("Jan"), "7", "DOK_REI", inw, "BRAK", "5"));
            Assert.Equal("1#KAWA#5.0000#Kawa##!@$!", esklep.mk_inw_Lista_pozycje("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "0", ""));

            string zwr = esklep.mk_Dodaj_zwr("Jan", Db.G("Jan"), "7", "DOK_DZ", "SKLEP1", "MAG1", "SKLEP1", "P2", "", "");
            Assert.Equal("mk_Dodaj_zwr_pozycje:1", esklep.mk_Dodaj_zwr_pozycje("Jan", Db.G("Jan"), "7", "DOK_DD", "DOK_DZ", zwr, "KAWA", "2", "", ""));
            // A returned quantity of 2 appears both as 2.0000 and as -2.0000.
            Assert.Equal("1#KAWA#2.0000#Kawa#-2.0000#!@$!", esklep.mk_Zwroty_Lista_pozycje("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "0", "", "DOK_DD", "DOK_DZ", ""));
            // The second return list gives the plain quantity 2 after the product's code and name.
            Assert.StartsWith("1#KAWA#Kawa#2#!@$!", esklep.mk_Zwroty_Lista_pozycje2("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "DOK_DZ"));
        }

        [Fact]
        public void Notes_and_equipment_of_a_shop_are_listed()
        {
            Assert.Equal("Notatki_Dodaj-OK:", esklep.Notatki_Dodaj("Jan", Db.G("Jan"), "7", "SKLEP1", "Brak chleba", ""));
            Assert.StartsWith("Brak chleba#", esklep.Notatki_Pobierz_liste("Jan", Db.G("Jan"), "7", "SKLEP1"));
            Assert.Equal("Wyposazenie_Dodaj -OK:", esklep.Wyposazenie_Dodaj("Jan", Db.G("Jan"), "7", "SKLEP1", "", "Lada", "chłodnicza", ""));
            // The equipment row pads the description and the empty last field with spaces.
            Assert.Equal("1#Lada#chłodnicza # #!@$!", esklep.Wyposazenie_Pobierz_liste("Jan", Db.G("Jan"), "7", "SKLEP1"));
        }
        [Fact]
        public void Delivery_of_a_run_is_listed_and_confirmed()
        {
            // Seeds delivery D/1 of 6 KAWA with status 0, plus a shortage document of 2 of the
            // same product.
            Db.Exec(@"insert into DOK_DD (ddout_data_wyst, konh_id, status_id, ddout_numer, id_grprod, zmiany_nr) values (getdate(), 1, 0, 'D/1', 1, '1'); insert into DOK_DD_ZAWART (ddout_id, prod_id, zddout_ilosc) values (1, 1, 6);
                insert into DOK_DZ (ddout_data_wyst, konh_id, id_grprod, numer_dok_wis) values (getdate(), 1, 1, 'B1'); insert into DOK_DZ_ZAWART (ddout_id, prod_id, zddout_ilosc_braki) values (1, 1, 2)");
            string dzis = DateTime.Today.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            Assert.Equal("D/1#!@$!", esklep.mk_czy_sa_dokumenty_do_potwierdzenia("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", dzis, "DOK_DD", ""));
            Assert.Equal("1#D/1#Centrala#1#1#P2#!@$!", esklep.mk_dost_Lista("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "0", "", "DOK_DD"));
            // 6.0000 is delivered, 2.0000 is short, and the 4.0000 is 6 − 2.
            Assert.StartsWith("1#KAWA#6.0000#Kawa#4.0000#0#2.0000#", esklep.mk_dost_Lista_pozycje("Jan", Db.G("Jan"), "7", "P2", "", "1", "DOK_DD", "DOK_DZ"));
            // After this status change the pending check answers "!pusta!".
            esklep.mk_Potw_Dost_zmienStatus("Jan", Db.G("Jan"), "7", "1", "0", "DOK_DD", "DOK_DZ");
            Assert.Equal("!pusta!", esklep.mk_czy_sa_dokumenty_do_potwierdzenia("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", dzis, "DOK_DD", ""));
        }

        [Fact]
        public void Reports_survey_and_reference_lists_read_the_shop_s_rows()
        {
            // Seeds a receipt of net 10 and VAT 2.3, a delivery of 6 Kawa, and one survey
            // question.
            Db.Exec(@"update PRODUKTY set grupa7 = 'Pieczywo'; update KONTRAHENCI set kartotekakh = 'KS', przedstawiciel = 'Nowak' where konh_id = 1;
                insert into DOK_PAR (ddout_data_wyst, konh_id, id_sklepu, ddout_wart_n, ddout_wart_vat) values (getdate(), 1, 1, 10, 2.3);
                insert into DOK_PAR_ZAWART (ddout_id, prod_id, zddout_ilosc) values (1, 1, 1);
                insert into DOK_DD (ddout_data_wyst, konh_id, ddout_numer) values (getdate(), 1, 'D/1'); insert into DOK_DD_ZAWART (ddout_id, prod_id, zddout_ilosc) values (1, 1, 6);
                insert into S_ANKIETY_SKL (pytanie, typ) values ('Czysto?', 'TN')");
            string dzis = DateTime.Today.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            // 12.30 is 10 + 2.3 from the seeded receipt.
            Assert.StartsWith("SKLEP1#12.30#1#12.3", esklep.ZEST_BOSW("Jan", Db.G("Jan"), "7", "SKLEP1", "Nowak", dzis, dzis));
            // A second representative on another customer makes the group list hold two names.
            Db.Exec("update KONTRAHENCI set przedstawiciel = 'Lis' where konh_id = 2");
            // The order of the names is not fixed, so they are sorted before the comparison.
            Assert.Equal(new[] { "Lis", "Nowak" }, esklep.ListaGrup_ZEST_BOSW("Jan", Db.G("Jan"), "7", "SKLEP1", dzis, dzis).Split('#').OrderBy(p => p));
            Assert.Equal("Pieczywo", esklep.ListaGrup_AZSiZ("Jan", Db.G("Jan"), "7", "SKLEP1", dzis, dzis, "DOK_DD", "DOK_DZ"));
            Assert.StartsWith("Kawa#6.0000#0#0", esklep.AZSiZ("Jan", Db.G("Jan"), "7", "SKLEP1", "Pieczywo", dzis, dzis, "DOK_DD", "DOK_DZ"));
            Assert.Equal("1#Czysto?#TN##!@$!", esklep.ankieta_skl_lista("Jan", Db.G("Jan"), "7", "SKLEP1"));
            Assert.Equal("SKLEP1", esklep.Wypisz_Sklepy_skrot("Jan", Db.G("Jan"), "7"));
            Assert.Equal("KS", esklep.SYS_katoteka_kontrahenta("Jan", Db.G("Jan"), "7", "SKLEP1"));
            Assert.StartsWith("P2#", esklep.ListaGrProdZam("Jan", Db.G("Jan"), "7", ""));
        }
        [Fact]
        public void Order_saved_as_a_template_is_found_there()
        {
            // Eight arguments here, one fewer than ws_eodbiorcy's mk_Dodaj_zam.
            string zam = esklep.mk_Dodaj_zam("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "1", "0", "");
            esklep.mk_Dodaj_zam_pozycje("Jan", Db.G("Jan"), "7", zam, "KAWA", "4", "", "SKLEP1", "", "", "1");
            // Gives "!pusta!" before the order is saved as a template and "ok" after.
            Assert.Equal("!pusta!", esklep.jest_Szablon("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "1", "0", "0"));
            Assert.Equal("mk_zapisz_do_szablonu:OK", esklep.mk_zapisz_do_szablonu("Jan", Db.G("Jan"), "7", zam, "SKLEP1", "P2", "0", ""));
            Assert.Equal("ok", esklep.jest_Szablon("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "1", "0", "0"));
        }

        [Fact]
        public void Products_offered_to_the_shop_are_listed_with_today_s_order()
        {
            Db.Exec("update PRODUKTY set prod_numer_id = prod_id; insert into DOK_ZAM (konh_id, data) values (1, getdate()); insert into DOK_ZAM_ZAWART (zam_id, prod_id, ilosc1) values (1, 1, 5)");
            // Three products joined by "#". The second call gives each as name/code/.
            Assert.Equal("KAWA#ZUPA#ST", esklep.Wypisz_Produkty_skrot_na_sklepie("Jan", Db.G("Jan"), "7", "SKLEP1"));
            Assert.Equal("Kawa/KAWA/#Zupa/ZUPA/#Stara/ST/", esklep.Wypisz_Produkty_skrot_na_sklepie2("Jan", Db.G("Jan"), "7", "SKLEP1"));
            // Only today's ordered 5 is known; yesterday's order, sale and return show "-".
            Assert.StartsWith("Nazwa:Kawa#Wczorajsze zamówienie:-#Wczorajsza Sprzedaż:-#Wczorajszy Zwrot:-#Zamówiono na dziś:5#", esklep.Wypisz_Produkty_skrot_na_sklepie_odp("Jan", Db.G("Jan"), "7", "SKLEP1", "KAWA", "DOK_DZ"));
        }
        [Fact]
        public void Lines_of_a_day_carry_each_product_s_own_sums_comment_and_receipt_hour()
        {
            // Each product has its own ilosc2 (3 and 7) and comment, so mixing the products up
            // would change the rows.
            Db.Exec(@"update PRODUKTY set prod_numer_id = prod_id; update KONTRAHENCI set lcen_nazwa_id = 'DETAL' where konh_id = 1; insert into DOK_ZAM (konh_id, data) values (1, getdate());
                insert into DOK_ZAM_ZAWART (zam_id, prod_id, ilosc1, ilosc2) values (1, 1, 1, 3), (1, 2, 1, 7);
                insert into DOK_ZAM_KOMENTARZE (zam_id, prod_id, tekst1) values (1, 1, 'bez cukru'), (1, 2, 'gorąca')");
            string dzis = DateTime.Today.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            Assert.StartsWith("1#0#KAWA Kawa#1#3#bez cukru##!@$!2#0#ZUPA Zupa#1#7#gorąca##!@$!", esklep.Zamowienia_Lista_pozycje_dta("Jan", Db.G("Jan"), "7", "SKLEP1", dzis));
            // The layout after the name is 1##0 here, against 1#0#0 from ws_eodbiorcy's call of
            // the same name.
            Assert.StartsWith("1#KAWA#1#3###Kawa##1##0##NAPOJE##01/01/1900 00:00:00#", esklep.mk_Zamowienia_Lista_pozycje12("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "0", "", ""));
        }

        [Fact]
        public void Cake_order_keeps_its_inscription_and_the_day_s_turnover_is_summed()
        {
            // Detail 2 'Odbiór' has rodzajpola 1; in the descriptive list it comes back holding
            // the order's date.
            Db.Exec(@"insert into S_Zamowienia_detal (nazwa, id_cechy, rodzajpola, komunikat) values ('Napis', 1, 0, ''), ('Odbiór', 0, 1, '');
                insert into S_Zamowienia_detal_slownik (id_zd, nazwa) values (1, 'Sto lat')");
            // Takes the customer name as its last argument; there is no user-name argument.
            string zam = esklep.mk_Dodaj_zam_dta("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "1", DateTime.Today.AddDays(1).ToString("yyyyMMdd"), "0", "Kowalski");
            Assert.Equal("1", zam);
            Assert.Equal("mk_Dodaj_zam_pozycje:1", esklep.mk_Dodaj_zam_pozycje("Jan", Db.G("Jan"), "7", zam, "ZUPA", "1", "", "SKLEP1", "Kowalski", "", "1"));
            string torty = "1#" + DateTime.Today.AddDays(1).ToString("MM/dd/yyyy 00:00:00", System.Globalization.CultureInfo.InvariantCulture) + "#Kowalski#!@$!";
            Assert.Equal(torty, esklep.Zamowienia_Torty_Lista("Jan", Db.G("Jan"), "7", "SKLEP1", ""));
            Assert.Equal(torty, esklep.Zamowienia_Torty_Lista("Jan", Db.G("Jan"), "7", "SKLEP1", "P2"));
            Assert.Equal("Sto lat!@$!", esklep.Zamowienia_Torty_Lista_Slowniki("Jan", Db.G("Jan"), "7", "1"));
            Assert.Equal("Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje:1", esklep.Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje("Jan", Db.G("Jan"), "7", zam, "1", "1", "ZUPA", "1", "", "Sto lat", ""));
            var jutro = DateTime.Today.AddDays(1);
            // Expects detail 1 with the entered 'Sto lat', then detail 2 with tomorrow written as
            // a three-letter month, the day padded with a space to width 2, the year and 12:00AM.
            Assert.Equal("1#1#Napis#Sto lat#0###1#!@$!1#2#Odbiór#" + string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:MMM} {1,2} {0:yyyy} 12:00AM", jutro, jutro.Day) + "#1###0#!@$!",
                esklep.Zamowienia_Torty_Lista_pozycje_opisowo("Jan", Db.G("Jan"), "7", "SKLEP1", zam, "1", "1", "ZUPA"));
            // This receipt of 10 net and 2.3 VAT is the day's only turnover.
            Db.Exec("insert into DOK_PAR (ddout_data_wyst, konh_id, id_sklepu, ddout_wart_n, ddout_wart_vat) values (getdate(), 1, 1, 10, 2.3)");
            string dzis = DateTime.Today.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            // One PAR row of 12.30 under today's yyyy-MM-dd date.
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd") + "#PAR#12.30#!@$!", esklep.ZEST_OBROTY("Jan", Db.G("Jan"), "7", "SKLEP1", dzis, dzis));
        }
    }
}
