/*
 * Drives the driver's app service through a shop's orders, notes, equipment, stocktaking, returns,
 * deliveries, reports, debts and reference lists. Each test starts from Db.SklepAplikacji with the
 * actekierowca column, so user Jan may use this app. In that setup SKLEP1 is customer 1, KASA1 is
 * customer 2, KAWA and ZUPA are products 1 and 2, and MAG1 and P2 have id 1. Tests call the
 * service as Jan on device 7 and check its reply strings. Where a reply alone does not show the
 * effect, they read rows back with Db.Wiersz.
 */
using System.Linq;
using Xunit;

namespace welrotix.Tests
{
    // ws_ekierowca: the driver's app doing the shops' jobs, through the service as the web host creates it.
    public class EkierowcaTests
    {
        readonly ws_ekierowca kier;

        /// <summary>
        /// xUnit creates the class anew for each test, so every test gets the shop reset, which is
        /// why tests can expect the first order or return to be number 1.
        /// </summary>
        public EkierowcaTests()
        {
            Db.SklepAplikacji("actekierowca");
            kier = new ws_ekierowca();
        }

        [Fact]
        public void Order_for_a_shop_takes_lines_that_its_list_shows()
        {
            // Before any order exists, jest_zam answers an empty string. After mk_Dodaj_zam it
            // answers that order's number for the same shop, group and day arguments.
            Assert.Equal("", kier.jest_zam("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "1", "0", "0"));
            string zam = kier.mk_Dodaj_zam("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "1", "0", "", "");
            Assert.Equal("1", zam);
            Assert.Equal(zam, kier.jest_zam("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "1", "0", "0"));
            // A line is added by product code KAWA with quantity 4, and the reply echoes the order
            // number after the method name.
            Assert.Equal("mk_Dodaj_zam_pozycje:" + zam, kier.mk_Dodaj_zam_pozycje("Jan", Db.G("Jan"), "7", zam, "KAWA", "4", "", "SKLEP1", "", "", "1"));
            // Fields are joined by # and each row ends with !@$!. The line shows code and name
            // together, then quantity 4.
            Assert.Equal("1#1#KAWA Kawa#4#0###!@$!", kier.Zamowienia_Lista_pozycje("Jan", Db.G("Jan"), "7", "SKLEP1", zam));
            Assert.StartsWith(zam + "#", kier.Zamowienia_Lista("Jan", Db.G("Jan"), "7", "SKLEP1"));
            // A token made for Anna does not match user Jan, so the service answers "Błąd" instead
            // of a list.
            Assert.Equal("Błąd", kier.Zamowienia_Lista("Jan", Db.G("Anna"), "7", "SKLEP1"));
            // KIER1 becomes customer 3 and is set as SKLEP1's driver through kier_id1, with SKLEP1
            // marked for ordering. mk_Zamowienia_Lista then lists SKLEP1 under its code S1, while
            // KIER2, which does not exist, gets "!pusta!".
            Db.Exec(@"insert into KONTRAHENCI (konh_naz_skrot) values ('KIER1');
                update KONTRAHENCI set kier_id1 = 3, dozam = -1, konh_kod = 'S1', konh_nazwa = 'Sklep' where konh_id = 1");
            Assert.StartsWith("S1#Sklep #1#ZAM#", kier.mk_Zamowienia_Lista("Jan", Db.G("Jan"), "7", "KIER1", "P2", "0", "0", "całość"));
            Assert.Equal("!pusta!", kier.mk_Zamowienia_Lista("Jan", Db.G("Jan"), "7", "KIER2", "P2", "0", "0", "całość"));
        }

        [Fact]
        public void Order_status_is_set_and_its_lines_zeroed()
        {
            // The order date is passed as yyyyMMdd. With tomorrow's date, mk_czy_moge_wpr_zam
            // answers "ok".
            string jutro = System.DateTime.Today.AddDays(1).ToString("yyyyMMdd");
            Assert.Equal("ok", kier.mk_czy_moge_wpr_zam("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", jutro));
            string zam = kier.mk_Dodaj_zam_dta("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "1", jutro, "0", "", "");
            kier.mk_Dodaj_zam_pozycje("Jan", Db.G("Jan"), "7", zam, "KAWA", "4", "", "SKLEP1", "", "", "1");
            // SKLEP1 was created with an empty price list name. Here it is pointed at DETAL, where
            // Kawa costs 8.50.
            Db.Exec("update KONTRAHENCI set lcen_nazwa_id = 'DETAL' where konh_id = 1");
            Assert.Equal("1#KAWA#4#0#0#0#Kawa#0#1#0#0#0#NAPOJE#!@$!", kier.mk_Zamowienia_Lista_pozycje("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "1", "", "", "1"));
            Assert.Equal("1", kier.mk_Zamowienia_DajStatus("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "1", "", "1"));
            // The status goes from 1 to 2. mk_zeruj_zamowienie then sets the line's quantity to 0
            // but keeps the line, as the last listing shows.
            Assert.Equal("wykonano", kier.mk_Zamowienia_UstawStatus("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "1", "", "2"));
            Assert.Equal("2", kier.mk_Zamowienia_DajStatus("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "1", "", "1"));
            Assert.Equal("mk_zeruj_zamowienie:OK", kier.mk_zeruj_zamowienie("Jan", Db.G("Jan"), "7", zam, "1"));
            Assert.Equal("1#1#KAWA Kawa#0#0###!@$!", kier.Zamowienia_Lista_pozycje("Jan", Db.G("Jan"), "7", "SKLEP1", zam));
        }

        [Fact]
        public void Order_for_a_Sunday_is_listed_and_a_line_set_to_0_leaves_it()
        {
            // Days until the next Sunday are (7 - DayOfWeek) % 7, which is 0 when today is Sunday;
            // on a Wednesday (3) it gives 4.
            var niedziela = System.DateTime.Today.AddDays((7 - (int)System.DateTime.Today.DayOfWeek) % 7);
            string zam = kier.mk_Dodaj_zam_dta("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "1", niedziela.ToString("yyyyMMdd"), "0", "", "");
            kier.mk_Dodaj_zam_pozycje("Jan", Db.G("Jan"), "7", zam, "KAWA", "4", "", "SKLEP1", "", "", "1");
            Db.Exec("update KONTRAHENCI set lcen_nazwa_id = 'DETAL' where konh_id = 1");
            Assert.Equal("1#KAWA#4#0#0#0#Kawa#0#1#0#0#0#NAPOJE#!@$!",
                kier.mk_Zamowienia_Lista_pozycje("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", (niedziela - System.DateTime.Today).Days.ToString(), "", "", "1"));
            // Sending quantity 0 for a product already on the order removes its line, so
            // DOK_ZAM_ZAWART ends up with no rows.
            kier.mk_Dodaj_zam_pozycje("Jan", Db.G("Jan"), "7", zam, "KAWA", "0", "", "SKLEP1", "", "", "1");
            Assert.Equal("0", Db.Wiersz("select count(*) as ile from DOK_ZAM_ZAWART", "ile")[0]);
        }

        [Fact]
        public void Taking_all_orders_runs_once_a_day_per_group()
        {
            // SETUP_ZM_DTA is emptied so today's first run is not refused. A second call on the
            // same day for the same group gets the refusal message.
            Db.Exec("truncate table SETUP_ZM_DTA");
            Assert.NotEqual("Już się wykonwywało dziś", kier.mk_pobierz_zam_all("Jan", Db.G("Jan"), "7", "KIER1", "P2", "1", ""));
            Assert.Equal("Już się wykonwywało dziś", kier.mk_pobierz_zam_all("Jan", Db.G("Jan"), "7", "KIER1", "P2", "1", ""));
        }

        [Fact]
        public void Note_for_a_shop_is_listed_until_it_is_done()
        {
            // The note is listed while open. Marking note 1 done removes it, and SKLEP1's list
            // then gives "!pusta!".
            Assert.Equal("Notatki_Dodaj-OK:", kier.Notatki_Dodaj("Jan", Db.G("Jan"), "7", "SKLEP1", "Brak chleba", ""));
            Assert.StartsWith("Brak chleba#", kier.Notatki_Pobierz_liste("Jan", Db.G("Jan"), "7", "SKLEP1"));
            kier.Notatki_Ustaw_wykoana("Jan", Db.G("Jan"), "7", "1");
            Assert.Equal("!pusta!", kier.Notatki_Pobierz_liste("Jan", Db.G("Jan"), "7", "SKLEP1"));
        }

        [Fact]
        public void Equipment_added_to_a_shop_is_listed_there()
        {
            // An empty id adds new equipment, numbered 1. Passing id 1 with a new description
            // changes that item instead of adding one, and KASA1, which has none, gets "!pusta!".
            Assert.Equal("Wyposazenie_Dodaj -OK:", kier.Wyposazenie_Dodaj("Jan", Db.G("Jan"), "7", "SKLEP1", "", "Lada", "chłodnicza", ""));
            Assert.Equal("1#Lada#chłodnicza # #!@$!", kier.Wyposazenie_Pobierz_liste("Jan", Db.G("Jan"), "7", "SKLEP1"));
            Assert.Equal("Wyposazenie_Dodaj -OK:", kier.Wyposazenie_Dodaj("Jan", Db.G("Jan"), "7", "SKLEP1", "1", "Lada", "mroźnicza", ""));
            Assert.Equal("1#Lada#mroźnicza # #!@$!", kier.Wyposazenie_Pobierz_liste("Jan", Db.G("Jan"), "7", "SKLEP1"));
            Assert.Equal("!pusta!", kier.Wyposazenie_Pobierz_liste("Jan", Db.G("Jan"), "7", "KASA1"));
        }

        [Fact]
        public void Stocktaking_and_return_lines_are_counted_per_product()
        {
            // Calling mk_Dodaj_inw again for the same shop, warehouse and group gives back the
            // same stocktaking document.
            string inw = kier.mk_Dodaj_inw("Jan", Db.G("Jan"), "7", "DOK_REI", "SKLEP1", "MAG1", "SKLEP1", "P2");
            Assert.Equal(inw, kier.mk_Dodaj_inw("Jan", Db.G("Jan"), "7", "DOK_REI", "SKLEP1", "MAG1", "SKLEP1", "P2"));
            Assert.Equal("mk_Dodaj_inw_pozycje:1", kier.mk_Dodaj_inw_pozycje("Jan", Db.G("Jan"), "7", "DOK_REI", inw, "KAWA", "7"));
            // A quantity that is not a number is refused with "Błąd". The listing shows the
            // accepted quantity with four decimals, 7.0000.
            Assert.Equal("Błąd", kier.mk_Dodaj_inw_pozycje("Jan", Db.G("Jan"), "7", "DOK_REI", inw, "KAWA", "siedem"));
            Assert.Equal("1#KAWA#7.0000#Kawa#!@$!", kier.mk_inw_Lista_pozycje2("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "0", ""));

            // mk_Dodaj_zwr2 and mk_Dodaj_zwr both reuse return 1 for SKLEP1.
            // mk_Dodaj_zwr_pozycje_pid adds by product id, and the listing shows that line as ZUPA
            // with 1.0000.
            string zwr = kier.mk_Dodaj_zwr2("Jan", Db.G("Jan"), "7", "DOK_DZ", "SKLEP1", "MAG1", "P2", "", "0", "");
            Assert.Equal("1", zwr);
            Assert.Equal(zwr, kier.mk_Dodaj_zwr2("Jan", Db.G("Jan"), "7", "DOK_DZ", "SKLEP1", "MAG1", "P2", "", "0", ""));
            Assert.Equal("mk_Dodaj_zwr_pozycje:1", kier.mk_Dodaj_zwr_pozycje2("Jan", Db.G("Jan"), "7", "DOK_DZ", zwr, "KAWA", "2", ""));
            Assert.Equal(zwr, kier.mk_Dodaj_zwr("Jan", Db.G("Jan"), "7", "DOK_DZ", "SKLEP1", "MAG1", "SKLEP1", "P2", "", ""));
            Assert.Equal("mk_Dodaj_zwr_pozycje:1", kier.mk_Dodaj_zwr_pozycje_pid("Jan", Db.G("Jan"), "7", "DOK_DD", "DOK_DZ", zwr, "2", "1", "", ""));
            // Each return line carries its quantity and the same amount negated, so two KAWA give
            // 2.0000 and -2.0000.
            Assert.Equal("1#KAWA#2.0000#Kawa#-2.0000#!@$!2#ZUPA#1.0000#Zupa#-1.0000#!@$!", kier.mk_Zwroty_Lista_pozycje("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "0", ""));
            Assert.StartsWith("1#KAWA#Kawa#2#!@$!", kier.mk_Zwroty_Lista_pozycje2("Jan", Db.G("Jan"), "7", "SKLEP1", "P2"));
            // With DOK_DZ emptied, the next return is number 1 again. It is written with warehouse
            // 1, group 1, number prefix Z and document kind 29.
            Db.Exec("truncate table DOK_DZ");
            Assert.Equal("1", kier.mk_Dodaj_zwr("Jan", Db.G("Jan"), "7", "DOK_DZ", "SKLEP1", "MAG1", "SKLEP1", "P2", "", ""));
            Assert.Equal(new[] { "1", "1", "Z", "29" }, Db.Wiersz("select magazyn_id, id_grprod, numer_dok_wis, rodzdok from DOK_DZ", "magazyn_id", "id_grprod", "numer_dok_wis", "rodzdok"));
            Db.Exec("truncate table DOK_DZ");
            // Two returns with the same description share one document, while a different
            // description opens a second one.
            Assert.Equal("1", kier.mk_Dodaj_zwr("Jan", Db.G("Jan"), "7", "DOK_DZ", "SKLEP1", "MAG1", "SKLEP1", "P2", "", "ZWROT JAKOŚCIOWY WYBRAKÓW"));
            Assert.Equal("1", kier.mk_Dodaj_zwr("Jan", Db.G("Jan"), "7", "DOK_DZ", "SKLEP1", "MAG1", "SKLEP1", "P2", "", "ZWROT JAKOŚCIOWY WYBRAKÓW"));
            Assert.Equal("2", kier.mk_Dodaj_zwr("Jan", Db.G("Jan"), "7", "DOK_DZ", "SKLEP1", "MAG1", "SKLEP1", "P2", "", "ZWROTY KOD-ILOŚĆ"));
        }

        [Fact]
        public void Order_saved_as_the_weekday_template_is_found_there()
        {
            string zam = kier.mk_Dodaj_zam("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "1", "0", "", "");
            kier.mk_Dodaj_zam_pozycje("Jan", Db.G("Jan"), "7", zam, "KAWA", "4", "", "SKLEP1", "", "", "1");
            // No template exists until mk_zapisz_do_szablonu stores the order for weekday 0.
            // jest_Szablon then answers "ok", and the template row holds product 1 with quantity 4
            // at six decimals.
            Assert.Equal("", kier.jest_Szablon("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "1", "0", "0"));
            Assert.Equal("mk_zapisz_do_szablonu:OK", kier.mk_zapisz_do_szablonu("Jan", Db.G("Jan"), "7", zam, "SKLEP1", "P2", "0"));
            Assert.Equal("ok", kier.jest_Szablon("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "1", "0", "0"));
            Assert.Equal(new[] { "1", "4.000000" }, Db.Wiersz("select prod_id, ilosc1 from DOK_ZAM_SZABLONY", "prod_id", "ilosc1"));
        }

        [Fact]
        public void Delivery_is_listed_and_confirmed()
        {
            // The delivery is dated today with status 1 and six KAWA. Confirming it through
            // mk_Potw_Dost_zmienStatus sets its status to 0.
            Db.Exec("insert into DOK_DD (ddout_data_wyst, konh_id, status_id, ddout_numer, id_grprod) values (getdate(), 1, 1, 'D/1', 1); insert into DOK_DD_ZAWART (ddout_id, prod_id, zddout_ilosc) values (1, 1, 6)");
            Assert.Equal("1#KAWA#6.0000#Kawa#6.0000#!@$!", kier.mk_dost_Lista_pozycje("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "0", ""));
            Assert.Equal("mk_Potw_Dost_zmienStatus:wykonano", kier.mk_Potw_Dost_zmienStatus("Jan", Db.G("Jan"), "7", "DOK_DD", "1"));
            Assert.Equal("0", Db.Wiersz("select status_id from DOK_DD", "status_id")[0]);
        }

        [Fact]
        public void Reports_sum_the_day_s_receipts_deliveries_and_returns()
        {
            // The receipt has net 10 and VAT 2.3, so the report gives gross 12.30 over its 2
            // lines, and 6.15 is 12.30 divided by 2.
            Db.Exec(@"update KONTRAHENCI set kartotekakh = 'KS', przedstawiciel = 'Nowak' where konh_id = 1;
                insert into DOK_PAR (ddout_data_wyst, konh_id, id_sklepu, ddout_wart_n, ddout_wart_vat) values (getdate(), 1, 1, 10, 2.3);
                insert into DOK_PAR_ZAWART (ddout_id, prod_id, zddout_ilosc) values (1, 1, 1), (1, 2, 1)");
            // Dates are passed as MM/dd/yyyy in the invariant culture, with the same day as start
            // and end.
            string dzis = System.DateTime.Today.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            Assert.StartsWith("SKLEP1#12.30#2#6.15", kier.ZEST_BOSW("Jan", Db.G("Jan"), "7", "SKLEP1", "Nowak", dzis, dzis));
            // Kowal, a representative with no shops, gives "!pusta!". Giving KASA1 the
            // representative Lis puts both names in the group list, which is sorted here because
            // the reply's order is not checked.
            Assert.Equal("!pusta!", kier.ZEST_BOSW("Jan", Db.G("Jan"), "7", "SKLEP1", "Kowal", dzis, dzis));
            Db.Exec("update KONTRAHENCI set przedstawiciel = 'Lis' where konh_id = 2");
            Assert.Equal(new[] { "Lis", "Nowak" }, kier.ListaGrup_ZEST_BOSW("Jan", Db.G("Jan"), "7", "SKLEP1", dzis, dzis).Split('#').OrderBy(p => p));
            // For tomorrow, when no receipt is dated, the report still begins with the shop's
            // name.
            string jutro = System.DateTime.Today.AddDays(1).ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            Assert.StartsWith("SKLEP1#", kier.ZEST_BOSW("Jan", Db.G("Jan"), "7", "SKLEP1", "Nowak", jutro, jutro));

            // Six KAWA are delivered and two returned today. AZSiZ shows 6.0000, 2.0000 and 33.33,
            // the returns as a percent of the delivery (2 / 6 = 33.33%).
            Db.Exec(@"update PRODUKTY set grupa7 = 'Pieczywo';
                insert into DOK_DD (ddout_data_wyst, konh_id, ddout_numer) values (getdate(), 1, 'D/1'); insert into DOK_DD_ZAWART (ddout_id, prod_id, zddout_ilosc) values (1, 1, 6);
                insert into DOK_DZ (ddout_data_wyst, konh_id, ddout_numer) values (getdate(), 1, 'Z/1'); insert into DOK_DZ_ZAWART (ddout_id, prod_id, zddout_ilosc) values (1, 1, 2)");
            Assert.Equal("Pieczywo", kier.ListaGrup_AZSiZ("Jan", Db.G("Jan"), "7", "SKLEP1", dzis, dzis));
            Assert.StartsWith("Kawa#6.0000#2.0000#33.33", kier.AZSiZ("Jan", Db.G("Jan"), "7", "SKLEP1", "Pieczywo", dzis, dzis));
        }

        [Fact]
        public void Debts_list_the_unpaid_invoices_and_receipts()
        {
            // Invoice F/1 comes to 100 + 23 = 123.00 with 50.00 paid, so 73.00 is owed. F/2 is
            // fully paid and is not listed, and receipt P/1 owes its whole 12.30. Invoices are
            // listed as SV and receipts as PA.
            Db.Exec(@"insert into DOK_FAK (ddout_data_wyst, konh_id, ddout_numer, ddout_wart_n, ddout_wart_vat, wart_kp) values (getdate() - 1, 1, 'F/1', 100, 23, 50), (getdate(), 1, 'F/2', 10, 0, 10);
                insert into DOK_PAR (ddout_data_wyst, konh_id, ddout_numer, ddout_wart_n, ddout_wart_vat, wart_kp) values (getdate(), 1, 'P/1', 10, 2.3, 0)");
            string dlugi = kier.mk_zadluzenie_Lista_pozycje("Jan", Db.G("Jan"), "7", "SKLEP1", "", "0", "");
            Assert.StartsWith("SV#1#SV:F/1#", dlugi);
            Assert.Contains("#123.00#50.00#73.00#!@$!PA#1#PA:P/1#", dlugi);
            Assert.EndsWith("#12.30#0.00#12.30#!@$!", dlugi);
            // In this setup, a payment of 73 against SV document 1 is refused with "Błąd".
            Assert.Equal("Błąd", kier.mk_zadluzenie_zaplac("Jan", Db.G("Jan"), "7", "SV", "1", "73"));
        }

        [Fact]
        public void Reference_lists_give_the_runs_and_document_kinds()
        {
            // Runs 1 and 2 each come back followed by #, and the document kinds come back as a
            // #-joined list.
            Assert.Equal("1#2#", kier.Wypisz_kursy("Jan", Db.G("Jan"), "7", "SKLEP1"));
            Assert.Equal("NOTATKI#ZAMÓWIENIA#ZWROTY", kier.Wypisz_rodzaje_dokumentow("Jan", Db.G("Jan"), "7", "SKLEP1"));
            // The survey question has an answer only from KASA1. SKLEP1 gets the question with an
            // empty answer field, and KASA1 gets the answer tak.
            Db.Exec("insert into S_ANKIETY_SKL (pytanie, typ) values ('Czysto?', 'TN')");
            Db.Exec("insert into DOK_ANS (ddout_data_wyst, konh_id) values (getdate(), 2); insert into DOK_ANS_ZAWART (ddout_id, id_pytania, odpowiedz) values (1, 1, 'tak')");
            Assert.Equal("1#Czysto?#TN#", kier.ankieta_skl_lista("Jan", Db.G("Jan"), "7", "SKLEP1"));
            Assert.Equal("1#Czysto?#TN#tak", kier.ankieta_skl_lista("Jan", Db.G("Jan"), "7", "KASA1"));
            Assert.Equal("Jan", kier.SYS_ListaUserow("Jan", Db.G("Jan"), "7", "1", ""));
            Assert.StartsWith("Kawa/KAWA/#Zupa/ZUPA/", kier.Wypisz_Produkty_skrot_na_sklepie2("Jan", Db.G("Jan"), "7", "SKLEP1"));
        }
    }
}
