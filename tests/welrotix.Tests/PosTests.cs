/*
 * Exercises the till service over a shop database reset before each test. VAT rates 23 and 8 are
 * seeded as letters A and B, customer 1 gets code SKL1 and product 1 gets code K1. Of the two
 * users, only the first has the till flag. Tests cover customer lookup and creation, goods and
 * prices, changed-goods tracking, loyalty limits, receipts with their VAT split, invoice numbering
 * and the orders for the till. Most checks compare the exact reply strings.
 */
using System;
using System.Linq;
using Xunit;

namespace welrotix.Tests
{
    // ws_pos: the till, through the service as the web host creates it.
    public class PosTests
    {
        /// <summary>
        /// Created after the seeding in the constructor. Its state carries over between calls
        /// within one test, as the changed-goods test shows.
        /// </summary>
        readonly ws_pos pos;
        /// <summary>
        /// Today in yyyyMMdd form, the date format the loyalty and order calls are given.
        /// </summary>
        static readonly string Dzis = DateTime.Today.ToString("yyyyMMdd");

        public PosTests()
        {
            // Only the tables the tests write are emptied. KONTRAHENCI and PRODUKTY are updated in
            // place, so their existing rows (customers 1 and 2, products 101 to 103) stay.
            Db.Sklep();
            Db.Exec(@"truncate table S_VAT_STAWKI; truncate table SETUP_ZM; truncate table DOK_FAK; truncate table DOK_FAK_ZAWART; truncate table S_Lokalizacje; truncate table S_Stoliki;
                truncate table Karty_lojalnosciowe; truncate table DOK_ZAM; truncate table DOK_ZAM_ZAWART; truncate table UZYTKOWNICY;
                insert into S_VAT_STAWKI values ('23', 'A'), ('8', 'B');
                update KONTRAHENCI set konh_kod = 'SKL1', konh_nip = '5250000009' where konh_id = 1;
                update PRODUKTY set prod_kod = 'K1', prod_kod_ean = '590001' where prod_id = 1;
                insert into UZYTKOWNICY (nazwisko_uzytkownika, active, locked, actepos) values ('Ola', -1, 0, -1), ('Ewa', -1, 0, 0)");
            pos = new ws_pos();
        }

        /// <summary>
        /// Saves one cash ("GOTÓWKA") receipt line for the till user. The receipt name, line
        /// number, PLU, quantity, gross value and VAT letter vary, and the trailing numbers stay
        /// fixed.
        /// </summary>
        string Sprzedaj(string paragon, string poz, string plu, decimal ilosc, decimal brutto, string vat) =>
            pos.POS_ZapiszSprzedarz2("Ola", Db.G("Ola"), "7", paragon, poz, plu, ilosc, brutto, vat, "GOTÓWKA", 0, 0, 0, 2);

        /// <summary>
        /// Puts a ";"-terminated list in a fixed order so the test does not depend on the order the
        /// service returns. Empty pieces are dropped first. Example: "103;101;" becomes "101;103;".
        /// </summary>
        static string Posortowane(string lista) => string.Join("", Array.ConvertAll(lista.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries), x => x + ";").OrderBy(x => x));

        /// <summary>
        /// A tax number is first missing, then added as two new customers, then found. Separate
        /// lookups go to the company registry.
        /// </summary>
        [Fact]
        public void Customer_is_found_in_the_database_added_and_found_in_the_registry()
        {
            // Neither flag chooses the registry lookup here, and no customer has this number yet,
            // so the reply is "Brak".
            Assert.Equal("Brak", pos.POS_DajKontrahenta("Ola", Db.G("Ola"), "7", true, false, "111-222"));
            Db.Exec("update KONTRAHENCI set konh_numer = 41 where konh_id = 2");
            // The reply is the new customer id followed by ";": 3 here and 4 for the next one.
            Assert.Equal("3;", pos.DodajKontrahenta("Ola", Db.G("Ola"), "7", "NOWY", "NOWY", "1112220000", "", "", "Nowa firma", "", "", "", "00-001", "Warszawa", "Prosta 1", "", ""));
            Assert.Equal("4;", pos.DodajKontrahenta("Ola", Db.G("Ola"), "7", "NOWY2", "NOWY2", "1112220001", "", "", "Druga firma", "", "", "", "00-001", "Warszawa", "Prosta 2", "", ""));
            Assert.Equal(new[] { "42", "43" }, Db.Wiersz("select min(konh_numer) as pierwszy, max(konh_numer) as drugi from KONTRAHENCI where konh_id > 2", "pierwszy", "drugi"));
            // The dashes in "111-222-00-00" are dropped, so it finds the tax number 1112220000
            // added above. The fields are joined by the "!23;123;" separator, with the postcode,
            // city and street given once together and then one by one.
            Assert.Equal("NOWY!23;123;NOWY!23;123;Nowa firma !23;123;00-001 Warszawa!23;123;Prosta 1!23;123;00-001!23;123;Warszawa!23;123;Prosta 1!23;123;!23;123;!23;123;",
                pos.POS_DajKontrahenta("Ola", Db.G("Ola"), "7", true, false, "111-222-00-00"));

            // With the registry flag set, the reply is built from the registry. The address is
            // split into postcode, city, street, building and flat, so "12 3" also appears as "12"
            // and "3".
            Assert.Equal("ZŁOTY KŁOS SP. Z O.O.!23;123;ZŁOTY KŁOS SP. Z O.O.!23;123;PIEKARNIA ZŁOTY KŁOS SPÓŁKA Z OGRANICZONĄ ODPOWIEDZIALNOŚCIĄ!23;123;30-001 Kraków!23;123;ul. Długa 12 3!23;123;30-001!23;123;Kraków!23;123;ul. Długa!23;123;12!23;123;3",
                pos.POS_DajKontrahenta("Ola", Db.G("Ola"), "7", false, true, "5250000001"));
            Assert.StartsWith("CUKIERNIA NOWAK!23;123;", pos.POS_DajKontrahenta("Ola", Db.G("Ola"), "7", false, true, "7770000002"));
            // A number the registry does not hold gets "Brak danych:" followed by the number.
            Assert.Equal("Brak danych:1111111111", pos.POS_DajKontrahenta("Ola", Db.G("Ola"), "7", false, true, "1111111111"));
            // Both flags false with a number that is not in the database gives "Błąd:brak par".
            Assert.Equal("Błąd:brak par", pos.POS_DajKontrahenta("Ola", Db.G("Ola"), "7", false, false, "1111111111"));
        }

        [Fact]
        public void Goods_codes_and_prices_come_from_the_products_and_price_list()
        {
            // The device comes after the PLU in this call, unlike most calls here. The result is
            // an object, not a string.
            var kawa = pos.POS_TowarpoKodzie("Ola", Db.G("Ola"), "101", "7");
            Assert.Equal(new[] { "Kawa", "KAWA", "23", "A", "NAPOJE", "101", "szt", "8.50", "590001" },
                new[] { kawa.Nazwa, kawa.Nazwa_w_kasie, kawa.STVAT_ID, kawa.LiteraVAT, kawa.grupa, kawa.PLU, kawa.jednostkaceny, kawa.cenaB, kawa.ean });
            // A PLU without a price comes back as "0", not as an error.
            Assert.Equal("12.00", pos.GetCenaB_plu("Ola", Db.G("Ola"), "7", "", "102"));
            Assert.Equal("0", pos.GetCenaB_plu("Ola", Db.G("Ola"), "7", "", "103"));
            Assert.Equal("101;102;103;", Posortowane(pos.POS_ListaTowarow("Ola", Db.G("Ola"), "7")));
            // A known goods code returns the product id and the separator. An unknown code returns
            // "Brak".
            Assert.Equal("1!23;123;", pos.POS_SprawdzKodAso("Ola", Db.G("Ola"), "7", "K1"));
            Assert.Equal("Brak", pos.POS_SprawdzKodAso("Ola", Db.G("Ola"), "7", "XX"));
        }

        /// <summary>
        /// The first call lists every product. Later calls list only products whose data_operacji
        /// is later than the previous call.
        /// </summary>
        [Fact]
        public void Changed_goods_are_all_at_first_and_then_only_those_changed_since()
        {
            Assert.Equal("101;102;103;", Posortowane(pos.POS_ListaTowaryZmienione("Ola", Db.G("Ola"), "7")));
            // Called again at once, nothing has changed since the first call, so the list is
            // empty.
            Assert.Equal("", pos.POS_ListaTowaryZmienione("Ola", Db.G("Ola"), "7"));
            // The date is pushed a day ahead so product 2 is surely later than the time of the
            // last call.
            Db.Exec("update PRODUKTY set data_operacji = dateadd(day, 1, getdate()) where prod_id = 2");
            Assert.Equal("102;", pos.POS_ListaTowaryZmienione("Ola", Db.G("Ola"), "7"));
        }

        [Fact]
        public void Sign_in_lists_the_till_users_and_stops_at_the_licence_check()
        {
            // Only the user with actepos set is listed. The second user's flag is 0.
            Assert.Equal("Ola", pos.POS_ListaUserow("Ola", Db.G("Ola"), "7", "1", ""));
            Assert.Equal("Błąd", pos.POS_CzyLogowanieOk("Ola", Db.G("Ola"), "7", "7", "-1"));
            Assert.Equal("błędne hasło lub użytkownik", pos.POS_CzyLogowanieOk("Ola", Db.G("Ola"), "7", "7", "zle"));
            // Logout here answers "OK" in capitals, unlike the warehouse service's "ok".
            Assert.Equal("OK", pos.POS_Wyloguj("Ola", Db.G("Ola"), "7", "x"));
            Assert.Equal("3", pos.SYS_rodzaj_z_ID_urzadzenia("Ola", Db.G("Ola"), "7"));
        }

        /// <summary>
        /// Card K100 has limits of 50 per day, 100 per week and 300 per month. Earlier purchases of
        /// 45 today, 40 three days ago and 200 twenty days ago are seeded below.
        /// </summary>
        [Fact]
        public void Loyalty_card_limits_count_todays_week_and_month_purchases()
        {
            Db.Exec(@"insert into Karty_lojalnosciowe (ean, NazwiskoiImie, Limit1Kw, Limit7Kw, Limit30Kw) values ('K100', 'Jan', 50, 100, 300);
                insert into DOK_PAR (DDOUT_DATA_WYST) values (getdate());
                insert into DOK_PAR_ZAWART (ddout_id, prod_id, zddout_wart_b, nr_larty_klienta) select max(ddout_id), 1, 45, 'K100' from DOK_PAR;
                insert into DOK_PAR (DDOUT_DATA_WYST) values (dateadd(day, -3, getdate()));
                insert into DOK_PAR_ZAWART (ddout_id, prod_id, zddout_wart_b, nr_larty_klienta) select max(ddout_id), 1, 40, 'K100' from DOK_PAR;
                insert into DOK_PAR (DDOUT_DATA_WYST) values (dateadd(day, -20, getdate()));
                insert into DOK_PAR_ZAWART (ddout_id, prod_id, zddout_wart_b, nr_larty_klienta) select max(ddout_id), 1, 200, 'K100' from DOK_PAR");
            // Traced: 45 + 4 = 49, which is within the daily 50.
            Assert.Equal("ok", pos.POS_Karta_limit("Ola", Db.G("Ola"), "7", "SKL1", Dzis, "K100", "4"));
            // 45 + 10 = 55 is over the daily 50.
            Assert.Equal("przekroczony limit dzienny", pos.POS_Karta_limit("Ola", Db.G("Ola"), "7", "SKL1", Dzis, "K100", "10"));
            // With the daily limit set to 0 the daily check no longer fires, so 0 means no limit.
            // 45 + 40 + 20 = 105 is over the weekly 100.
            Db.Exec("update Karty_lojalnosciowe set Limit1Kw = 0");
            Assert.Equal("przekroczony limit tygodniowy", pos.POS_Karta_limit("Ola", Db.G("Ola"), "7", "SKL1", Dzis, "K100", "20"));
            // The weekly limit is off as well. 45 + 40 + 200 + 20 = 305 is over the monthly 300,
            // while the 10 asked for next gives 295 and passes.
            Db.Exec("update Karty_lojalnosciowe set Limit7Kw = 0");
            Assert.Equal("przekroczony limit miesięczny", pos.POS_Karta_limit("Ola", Db.G("Ola"), "7", "SKL1", Dzis, "K100", "20"));
            Assert.Equal("ok", pos.POS_Karta_limit("Ola", Db.G("Ola"), "7", "SKL1", Dzis, "K100", "10"));
            // An unknown card gets "Błąd", not "ok".
            Assert.Equal("Błąd", pos.POS_Karta_limit("Ola", Db.G("Ola"), "7", "SKL1", Dzis, "K999", "10"));
        }

        [Fact]
        public void Locations_and_tables_are_the_active_ones()
        {
            // TARAS is inactive (0), so only SALA is listed, and S9, which stands on TARAS, is
            // left out.
            Db.Exec("insert into S_Lokalizacje values ('SALA', -1), ('TARAS', 0); insert into S_Stoliki values ('S2', 'SALA', -1), ('S1', 'SALA', -1), ('S9', 'TARAS', -1)");
            Assert.Equal("SALA;", pos.POS_ListaLokalizacji("Ola", Db.G("Ola"), "7"));
            // The location name comes before the device in this call. The tables come back sorted
            // by name, S1 before S2, whatever order they were inserted in.
            Assert.Equal("S1;S2;", pos.POS_ListaSotlikowNazwy("Ola", Db.G("Ola"), "SALA", "7"));
        }

        /// <summary>
        /// Lines are saved to today's receipt, a repeated line is not saved twice, and the receipt
        /// carries its VAT split.
        /// </summary>
        [Fact]
        public void Sale_lines_go_to_todays_receipt_once_with_their_VAT_and_make_the_report()
        {
            Assert.Equal("0", pos.POS_ilepozucjijest("Ola", Db.G("Ola"), "7"));
            Assert.Equal("Zapisano do:P1", Sprzedaj("P1", "1", "101", 2, 17, "A"));
            Assert.Equal("Zapisano do:P1", Sprzedaj("P1", "2", "102", 1, 12, "B"));
            Assert.Equal("Zapisano do:P1", Sprzedaj("P1", "2", "102", 1, 12, "B"));
            Assert.Equal("2", pos.POS_ilepozucjijest("Ola", Db.G("Ola"), "7"));
            // Each product is summed with its quantity and gross value, and records end with
            // "!nowyrekord!".
            Assert.Equal("KAWA#2.0000#17.00#!nowyrekord!ZUPA#1.0000#12.00#!nowyrekord!", pos.POS_RaportIlosciowy("Ola", Db.G("Ola"), "7"));
            var p = Db.Wiersz("select top 1 konh_id, id_sklepu, fplat_nazwa_id, vat23, n23, vat8, n8 from DOK_PAR order by ddout_id desc",
                new[] { "konh_id", "id_sklepu", "fplat_nazwa_id", "vat23", "n23", "vat8", "n8" });
            // Traced: 17 gross at 23% is 17 / 1.23 = 13.82 net and 3.18 VAT. 12 at 8% is 12 / 1.08
            // = 11.11 net and 0.89 VAT. konh_id 2 is the receipt's customer.
            Assert.Equal(new[] { "2", "1", "GOTÓWKA", "3.18", "13.82", "0.89", "11.11" }, p);
        }

        [Fact]
        public void Invoice_numbers_follow_the_shops_invoices_and_lines_are_saved_with_their_customer()
        {
            // The next number is the invoice count, the month, the year and the shop. It starts at
            // 1 while DOK_FAK is empty.
            Assert.Equal("1/" + DateTime.Today.Month + "/" + DateTime.Today.Year + "/SKLEP1", pos.POS_NrFaktury("Ola", Db.G("Ola"), "7"));
            // "BRAK" means no invoice with this number exists yet. After the save it answers "OK".
            Assert.Equal("BRAK", pos.POS_NrFaktury_czyjuzjest("Ola", Db.G("Ola"), "7", "1/1/2026/SKLEP1"));
            // The reply names the invoice, and "((1))" follows it. The customer fields create or
            // find the buyer FIRMAX.
            Assert.Equal("Zapisano do:1/1/2026/SKLEP1((1))", pos.POS_ZapiszFakture("Ola", Db.G("Ola"), "7", "1/1/2026/SKLEP1", "1", "101", "Kawa", 2, 17, "A", "KARTA", Dzis,
                "777", "Firma X", "00-002", "Łódź", "Krótka 1", "FIRMAX", 0, 0, 17, 1));
            Assert.Equal("OK", pos.POS_NrFaktury_czyjuzjest("Ola", Db.G("Ola"), "7", "1/1/2026/SKLEP1"));
            // Once one invoice is saved, the next number is 2.
            Assert.Equal("2/" + DateTime.Today.Month + "/" + DateTime.Today.Year + "/SKLEP1", pos.POS_NrFaktury("Ola", Db.G("Ola"), "7"));
            // Traced: the unit price 8.50 is the gross 17 over the quantity 2. Letter A is stored
            // as rate 23.
            Assert.Equal(new[] { "Kawa", "8.50", "23", "FIRMAX" }, Db.Wiersz("select z.NAZWA_ASORT, z.zddout_cena_b, z.zddout_vat, k.konh_naz_skrot from DOK_FAK_ZAWART as z join DOK_FAK as d on d.ddout_id = z.ddout_id join KONTRAHENCI as k on k.konh_id = d.konh_id",
                new[] { "NAZWA_ASORT", "zddout_cena_b", "zddout_vat", "konh_naz_skrot" }));
        }

        [Fact]
        public void Orders_for_the_till_are_listed_per_run_for_the_shop_and_day()
        {
            // Order for customer 1 today. Product 1 has 2 and product 2 has 1.5.
            Db.Exec(@"insert into DOK_ZAM (konh_id, data) values (1, getdate());
                insert into DOK_ZAM_ZAWART (zam_id, prod_id, ilosc1, ilosc2) select max(zam_id), 1, 2, 0 from DOK_ZAM;
                insert into DOK_ZAM_ZAWART (zam_id, prod_id, ilosc1, ilosc2) select max(zam_id), 2, 1.5, 0 from DOK_ZAM");
            // Run 1 has the order, so the reply is "ok;". Run 2 is empty, so it is "!pusta!".
            Assert.Equal("ok;", pos.POS_czyjestzamowienie("Ola", Db.G("Ola"), "7", "SKL1", Dzis, "1"));
            Assert.Equal("!pusta!", pos.POS_czyjestzamowienie("Ola", Db.G("Ola"), "7", "SKL1", Dzis, "2"));
            // "1;" is not a plain run number and is refused with "Błąd".
            Assert.Equal("Błąd", pos.POS_czyjestzamowienie("Ola", Db.G("Ola"), "7", "SKL1", Dzis, "1;"));
            // Lines are separated by "!@$!". Product 2 has no goods code, so its first field is
            // empty, and its quantity appears as 1.500000.
            Assert.Equal("#0##1.500000#0#0#0#0#0#0#0###!@$!K1#0##2#0#0#0#0#0#0#0###!@$!", pos.POS_Zamowienia_Lista_pozycje("Ola", Db.G("Ola"), "7", "SKL1", Dzis, "1"));
        }

        [Fact]
        public void Stock_for_the_till_answers()
        {
            // An empty "<stan/>" body for shop "1" is accepted with "OK".
            Assert.Equal("OK", pos.POS_podajstan_dopos("Ola", Db.G("Ola"), "7", "1", "<stan/>"));
        }
    }
}
