/*
 * Drives ws_eodbiorcy straight from xUnit tests. Each test seeds rows with Db.Exec or makes
 * documents through the service's own mk_Dodaj_* calls, then compares the strings the service
 * returns. Those strings hold rows that end in "!@$!", with fields split by "#"; several checks
 * use Assert.StartsWith, so trailing fields may change without failing them. Every service call
 * passes "Jan", Db.G("Jan") and "7" first. Ids returned by one call (order, transfer, stocktaking,
 * return and payment heads) are passed to the next, so the steps inside a test must keep their
 * order.
 */
using System;
using System.Linq;
using Xunit;

namespace welrotix.Tests
{
    // ws_eodbiorcy: the customers' app with cake orders, through the service as the web host creates it.
    public class EodbiorcyTests
    {
        /// <summary>
        /// Made anew for each test, because xUnit builds a fresh class instance per test method.
        /// </summary>
        readonly ws_eodbiorcy odb;
        /// <summary>
        /// Tomorrow's date as yyyyMMdd, the form mk_Dodaj_zam_dta takes for the order date; the
        /// cake list later gives back the same day as MM/dd/yyyy 00:00:00.
        /// </summary>
        readonly string jutro = DateTime.Today.AddDays(1).ToString("yyyyMMdd");

        public EodbiorcyTests()
        {
            // Runs before every test. The tests use codes such as SKLEP1, P2, MAG1, KASA1, KAWA
            // and ZUPA without inserting them, so they rely on the rows present after this call.
            Db.SklepAplikacji("acteodbiorcy");
            odb = new ws_eodbiorcy();
        }

        [Fact]
        public void Cake_order_for_a_customer_keeps_its_inscription()
        {
            // Seeds two order-detail kinds, 'Napis' (id 1, dictionary entry 'Sto lat') and 'Data'
            // (id 2, entry 'Inny'). Only 'Sto lat' is expected for argument "1", which shows the
            // dictionary list is narrowed by detail id.
            Db.Exec(@"insert into S_Zamowienia_detal (nazwa, id_cechy, rodzajpola, komunikat) values ('Napis', 1, 0, ''), ('Data', 0, 1, '');
                insert into S_Zamowienia_detal_slownik (id_zd, nazwa) values (1, 'Sto lat'), (2, 'Inny')");
            // This is the first order in the table, so its id is "1". The customer name Kowalski
            // passed here reappears in the cake list.
            string zam = odb.mk_Dodaj_zam_dta("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "1", jutro, "0", "Kowalski", "");
            Assert.Equal("1", zam);
            Assert.Equal("mk_Dodaj_zam_pozycje:1", odb.mk_Dodaj_zam_pozycje("Jan", Db.G("Jan"), "7", zam, "ZUPA", "1", "", "SKLEP1", "Kowalski", "", "1"));
            // The expected cake row holds the order id, the pickup day at midnight in invariant
            // MM/dd/yyyy form, and the customer name, followed by the row end.
            string torty = "1#" + DateTime.Today.AddDays(1).ToString("MM/dd/yyyy 00:00:00", System.Globalization.CultureInfo.InvariantCulture) + "#Kowalski#!@$!";
            Assert.Equal(torty, odb.Zamowienia_Torty_Lista("Jan", Db.G("Jan"), "7", "SKLEP1", ""));
            // An empty group and "P2" give the same single row.
            Assert.Equal(torty, odb.Zamowienia_Torty_Lista("Jan", Db.G("Jan"), "7", "SKLEP1", "P2"));
            Assert.Equal("Sto lat!@$!", odb.Zamowienia_Torty_Lista_Slowniki("Jan", Db.G("Jan"), "7", "1"));
            Assert.Equal("Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje:1",
                odb.Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje("Jan", Db.G("Jan"), "7", zam, "1", "1", "ZUPA", "1", "", "Sto lat", ""));
            Assert.StartsWith("1#1#Napis#Sto lat#", odb.Zamowienia_Torty_Lista_pozycje_opisowo("Jan", Db.G("Jan"), "7", "SKLEP1", zam, "1", "1", "ZUPA"));
        }

        [Fact]
        public void Lines_of_a_day_carry_each_product_s_own_sums_comment_and_receipt_hour()
        {
            // Both products get a same-day order line with ilosc1 1 but a different ilosc2 (3 and
            // 7) and comment. A sum or comment taken from the wrong product would therefore show
            // up in the other row.
            Db.Exec(@"update PRODUKTY set prod_numer_id = prod_id; update KONTRAHENCI set lcen_nazwa_id = 'DETAL' where konh_id = 1; insert into DOK_ZAM (konh_id, data) values (1, getdate());
                insert into DOK_ZAM_ZAWART (zam_id, prod_id, ilosc1, ilosc2) values (1, 1, 1, 3), (1, 2, 1, 7);
                insert into DOK_ZAM_KOMENTARZE (zam_id, prod_id, tekst1) values (1, 1, 'bez cukru'), (1, 2, 'gorąca')");
            // The date goes in as MM/dd/yyyy in invariant culture, so the result does not depend
            // on the machine's locale.
            string dzis = DateTime.Today.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            Assert.StartsWith("1#0#KAWA Kawa#1#3#bez cukru##!@$!2#0#ZUPA Zupa#1#7#gorąca##!@$!", odb.Zamowienia_Lista_pozycje_dta("Jan", Db.G("Jan"), "7", "SKLEP1", dzis));
            // After the product name this service gives 1#0#0, where ws_esklep's call of the same
            // name gives 1##0; the two expected strings must not be swapped.
            Assert.StartsWith("1#KAWA#1#3###Kawa##1#0#0##NAPOJE##01/01/1900 00:00:00#", odb.mk_Zamowienia_Lista_pozycje12("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "0", "", ""));
        }

        [Fact]
        public void Transfer_stocktaking_and_return_lines_are_listed()
        {
            // Creates the transfer head; its id feeds every MM call below.
            string mm = odb.mk_Dodaj_MM("Jan", Db.G("Jan"), "7", "DOK_DD", "SKLEP1", "MAG1", "KASA1", "P2");
            // Before any line exists, the "całość" filter lists KAWA and ZUPA with quantity
            // 0.0000.
            Assert.StartsWith("1#KAWA#0.0000#Kawa#!@$!2#ZUPA#0.0000#Zupa#", odb.mk_MM_Lista_pozycje("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "0", "całość", mm, "KASA1", "DOK_DD"));
            Assert.Equal("mk_Dodaj_MM_pozycje:1", odb.mk_Dodaj_MM_pozycje("Jan", Db.G("Jan"), "7", "DOK_DD", "DOK_DZ", mm, "KAWA", "2", ""));
            // With an empty filter instead, only the entered line comes back: KAWA with 2.
            Assert.Equal("1#KAWA#2.0000#Kawa#!@$!", odb.mk_MM_Lista_pozycje("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "0", "", mm, "KASA1", "DOK_DD"));

            string dzis = DateTime.Today.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            Assert.Equal("ok", odb.mk_czy_moge_wpr_inw("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", dzis));
            Assert.Equal("ok", odb.mk_czy_moge_wpr_zwr("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", dzis));
            string inw = odb.mk_Dodaj_inw("Jan", Db.G("Jan"), "7", "DOK_REI", "SKLEP1", "MAG1", "SKLEP1", "P2");
            // A second call on the same day returns the same head id instead of a new one. The
            // delivery head below behaves the same way.
            Assert.Equal(inw, odb.mk_Dodaj_inw("Jan", Db.G("Jan"), "7", "DOK_REI", "SKLEP1", "MAG1", "SKLEP1", "P2"));
            string dost = odb.mk_Dodaj_dost("Jan", Db.G("Jan"), "7", "DOK_DD", "SKLEP1", "MAG1", "SKLEP1", "P2");
            Assert.Equal(dost, odb.mk_Dodaj_dost("Jan", Db.G("Jan"), "7", "DOK_DD", "SKLEP1", "MAG1", "SKLEP1", "P2"));
            // An unknown code makes the delivery line call answer "Błąd". The stocktaking line
            // call answers with a message naming the missing code instead.
            Assert.Equal("Błąd", odb.mk_Dodaj_dost_pozycje("Jan", Db.G("Jan"), "7", "DOK_DD", dost, "BRAK", "2"));
            Assert.Equal("mk_Dodaj_inw_pozycje:1", odb.mk_Dodaj_inw_pozycje("Jan", Db.G("Jan"), "7", "DOK_REI", inw, "KAWA", "5"));
            Assert.Equal("Brak ASORTYMENTU :BRAK", odb.mk_Dodaj_inw_pozycje("Jan", Db.G("Jan"), "7", "DOK_REI", inw, "BRAK", "5"));
            // Only KAWA with 5.0000 is listed; the rejected BRAK line left no row.
            Assert.Equal("1#KAWA#5.0000#Kawa##!@$!", odb.mk_inw_Lista_pozycje("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "0", ""));

            string zwr = odb.mk_Dodaj_zwr("Jan", Db.G("Jan"), "7", "DOK_DZ", "SKLEP1", "MAG1", "SKLEP1", "P2", "", "");
            Assert.Equal("mk_Dodaj_zwr_pozycje:1", odb.mk_Dodaj_zwr_pozycje("Jan", Db.G("Jan"), "7", "DOK_DD", "DOK_DZ", zwr, "KAWA", "2", "", ""));
            // A returned quantity of 2 appears both as 2.0000 and as -2.0000.
            Assert.Equal("1#KAWA#2.0000#Kawa#-2.0000#!@$!", odb.mk_Zwroty_Lista_pozycje("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "0", "", "DOK_DD", "DOK_DZ", ""));
        }

        [Fact]
        public void Notes_and_equipment_of_a_shop_are_listed()
        {
            Assert.Equal("Notatki_Dodaj-OK:", odb.Notatki_Dodaj("Jan", Db.G("Jan"), "7", "SKLEP1", "Brak chleba", ""));
            Assert.StartsWith("Brak chleba#", odb.Notatki_Pobierz_liste("Jan", Db.G("Jan"), "7", "SKLEP1"));
            Assert.Equal("Wyposazenie_Dodaj -OK:", odb.Wyposazenie_Dodaj("Jan", Db.G("Jan"), "7", "SKLEP1", "", "Lada", "chłodnicza", ""));
            // The equipment row pads the description and the empty last field with spaces:
            // "chłodnicza " and " ".
            Assert.Equal("1#Lada#chłodnicza # #!@$!", odb.Wyposazenie_Pobierz_liste("Jan", Db.G("Jan"), "7", "SKLEP1"));
        }
        [Fact]
        public void Delivery_of_a_run_is_listed_and_confirmed()
        {
            // Seeds delivery D/1 of 6 KAWA with status 0, plus a shortage document of 2 of the
            // same product for the same customer and group.
            Db.Exec(@"insert into DOK_DD (ddout_data_wyst, konh_id, status_id, ddout_numer, id_grprod, zmiany_nr) values (getdate(), 1, 0, 'D/1', 1, '1'); insert into DOK_DD_ZAWART (ddout_id, prod_id, zddout_ilosc) values (1, 1, 6);
                insert into DOK_DZ (ddout_data_wyst, konh_id, id_grprod, numer_dok_wis) values (getdate(), 1, 1, 'B1'); insert into DOK_DZ_ZAWART (ddout_id, prod_id, zddout_ilosc_braki) values (1, 1, 2)");
            string dzis = DateTime.Today.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            Assert.Equal("D/1#!@$!", odb.mk_czy_sa_dokumenty_do_potwierdzenia("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", dzis, "DOK_DD", ""));
            Assert.Equal("1#D/1#Centrala#1#1#P2#!@$!", odb.mk_dost_Lista("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "0", "", "DOK_DD"));
            // 6.0000 is delivered, 2.0000 is short, and the 4.0000 between them is 6 − 2.
            Assert.StartsWith("1#KAWA#6.0000#Kawa#4.0000#0#2.0000#", odb.mk_dost_Lista_pozycje("Jan", Db.G("Jan"), "7", "P2", "", "1", "DOK_DD", "DOK_DZ"));
            // Changing the delivery's status here is what makes the pending check below answer
            // "!pusta!".
            odb.mk_Potw_Dost_zmienStatus("Jan", Db.G("Jan"), "7", "1", "0", "DOK_DD", "DOK_DZ");
            Assert.Equal("!pusta!", odb.mk_czy_sa_dokumenty_do_potwierdzenia("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", dzis, "DOK_DD", ""));
        }

        [Fact]
        public void Reports_survey_and_reference_lists_read_the_shop_s_rows()
        {
            // The receipt has net 10 and VAT 2.3, so ZEST_BOSW reports 12.30 = 10 + 2.3.
            Db.Exec(@"update PRODUKTY set grupa7 = 'Pieczywo'; update KONTRAHENCI set kartotekakh = 'KS', przedstawiciel = 'Nowak' where konh_id = 1;
                insert into DOK_PAR (ddout_data_wyst, konh_id, id_sklepu, ddout_wart_n, ddout_wart_vat) values (getdate(), 1, 1, 10, 2.3);
                insert into DOK_PAR_ZAWART (ddout_id, prod_id, zddout_ilosc) values (1, 1, 1);
                insert into DOK_DD (ddout_data_wyst, konh_id, ddout_numer) values (getdate(), 1, 'D/1'); insert into DOK_DD_ZAWART (ddout_id, prod_id, zddout_ilosc) values (1, 1, 6);
                insert into S_ANKIETY_SKL (pytanie, typ) values ('Czysto?', 'TN')");
            string dzis = DateTime.Today.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            Assert.StartsWith("SKLEP1#12.30#1#12.3", odb.ZEST_BOSW("Jan", Db.G("Jan"), "7", "SKLEP1", "Nowak", dzis, dzis));
            // A second customer gets a different representative, so the group list must hold two
            // names.
            Db.Exec("update KONTRAHENCI set przedstawiciel = 'Lis' where konh_id = 2");
            // The order of the names is not fixed, so they are sorted before the comparison.
            Assert.Equal(new[] { "Lis", "Nowak" }, odb.ListaGrup_ZEST_BOSW("Jan", Db.G("Jan"), "7", "SKLEP1", dzis, dzis).Split('#').OrderBy(p => p));
            Assert.Equal("Pieczywo", odb.ListaGrup_AZSiZ("Jan", Db.G("Jan"), "7", "SKLEP1", dzis, dzis, "DOK_DD", "DOK_DZ"));
            // Kawa's 6.0000 is the seeded DOK_DD line of 6.
            Assert.StartsWith("Kawa#6.0000#0#0", odb.AZSiZ("Jan", Db.G("Jan"), "7", "SKLEP1", "Pieczywo", dzis, dzis, "DOK_DD", "DOK_DZ"));
            Assert.Equal("1#Czysto?#TN##!@$!", odb.ankieta_skl_lista("Jan", Db.G("Jan"), "7", "SKLEP1"));
            Assert.Equal("SKLEP1", odb.Wypisz_Sklepy_skrot("Jan", Db.G("Jan"), "7"));
            Assert.Equal("KS", odb.SYS_katoteka_kontrahenta("Jan", Db.G("Jan"), "7", "SKLEP1"));
            Assert.StartsWith("P2#", odb.ListaGrProdZam("Jan", Db.G("Jan"), "7", ""));
        }
        [Fact]
        public void Order_saved_as_a_template_is_found_there()
        {
            // This mk_Dodaj_zam takes nine arguments.
            string zam = odb.mk_Dodaj_zam("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "1", "0", "", "");
            odb.mk_Dodaj_zam_pozycje("Jan", Db.G("Jan"), "7", zam, "KAWA", "4", "", "SKLEP1", "", "", "1");
            // The template lookup gives "!pusta!" until the order is saved as a template, and then
            // answers "ok".
            Assert.Equal("!pusta!", odb.jest_Szablon("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "1", "0", "0"));
            Assert.Equal("mk_zapisz_do_szablonu:OK", odb.mk_zapisz_do_szablonu("Jan", Db.G("Jan"), "7", zam, "SKLEP1", "P2", "0", ""));
            Assert.Equal("ok", odb.jest_Szablon("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "1", "0", "0"));
        }

        [Fact]
        public void Products_offered_to_the_shop_are_listed_with_today_s_order()
        {
            Db.Exec("update PRODUKTY set prod_numer_id = prod_id; insert into DOK_ZAM (konh_id, data) values (1, getdate()); insert into DOK_ZAM_ZAWART (zam_id, prod_id, ilosc1) values (1, 1, 5)");
            // Three products come back joined by "#". The second call gives each as name/code/.
            Assert.Equal("KAWA#ZUPA#ST", odb.Wypisz_Produkty_skrot_na_sklepie("Jan", Db.G("Jan"), "7", "SKLEP1"));
            Assert.Equal("Kawa/KAWA/#Zupa/ZUPA/#Stara/ST/", odb.Wypisz_Produkty_skrot_na_sklepie2("Jan", Db.G("Jan"), "7", "SKLEP1"));
            // Only today's ordered 5 is known here; yesterday's order, sale and return show "-".
            Assert.StartsWith("Nazwa:Kawa#Wczorajsze zamówienie:-#Wczorajsza Sprzedaż:-#Wczorajszy Zwrot:-#Zamówiono na dziś:5#", odb.Wypisz_Produkty_skrot_na_sklepie_odp("Jan", Db.G("Jan"), "7", "SKLEP1", "KAWA", "DOK_DZ"));
        }
        [Fact]
        public void Payments_of_the_day_take_an_amount_per_kind()
        {
            // Seeds one payment kind with active -1 and id_lp 1. Its amount of 10 comes back as
            // 10.00.
            Db.Exec("insert into S_RUD (nazwa, rodzajpola, komunikat, active, id_lp) values ('Gotówka', 1, '', -1, 1)");
            string rud = odb.mk_Dodaj_RUD("Jan", Db.G("Jan"), "7", "SKLEP1");
            Assert.Equal("mk_Dodaj_RUD_pozycje:1", odb.mk_Dodaj_RUD_pozycje("Jan", Db.G("Jan"), "7", rud, "1", "10"));
            Assert.Equal("1#1#Gotówka#10.00#1###!@$!", odb.mk_RUD_lista("Jan", Db.G("Jan"), "7", "SKLEP1", DateTime.Today.ToString("yyyyMMdd")));
            // Moving the line's operation time two hours past the head's creation makes the list
            // add the expired-modification message to the row.
            Db.Exec("update DOK_RUD_ZAWART set zdata_operacji = dateadd(hour, 2, (select data_utworzenia from DOK_RUD)) where id_RUD = 1");
            Assert.Equal("1#1#Gotówka#10.00#1#Upłynął czas na modyfikację##!@$!", odb.mk_RUD_lista("Jan", Db.G("Jan"), "7", "SKLEP1", DateTime.Today.ToString("yyyyMMdd")));
        }
    }
}
