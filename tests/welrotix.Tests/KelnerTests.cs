/*
 * Drives ws_kelner from xUnit tests through the waiter's flow. A table order is opened, lines are
 * added and changed, the kitchen and bar panels see their lines, and closing the table writes a
 * receipt. The helper Stolik opens a table and returns the id that every later call for that table
 * takes. Checks read either the service's "#"-separated rows, which end in "!@$!" and show amounts
 * with comma decimals, or the stored rows through Db.Wiersz, which show dot decimals.
 */
using Xunit;

namespace welrotix.Tests
{
    // ws_kelner: the waiter's app, through the service as the web host creates it.
    public class KelnerTests
    {
        readonly ws_kelner kelner;

        public KelnerTests()
        {
            // Unlike the other test classes, setup here takes no argument.
            Db.Sklep();
            kelner = new ws_kelner();
        }

        /// <summary>
        /// An empty id opens a new table order with the given name, and the call returns the new
        /// id.
        /// </summary>
        string Stolik(string nazwa) => kelner.kelner_zamowienie_dodaj("Anna", Db.G("Anna"), "7", "", nazwa);

        [Fact]
        public void Menu_lists_the_waiters_groups_goods_and_prices()
        {
            Assert.Equal("NAPOJE#DANIA", kelner.Kelner_ListaGrup("Anna", Db.G("Anna"), "7"));
            Assert.Equal("101 ~~ Kawa ~~ (B)", kelner.Kelner_ListaTowarow("Anna", Db.G("Anna"), "7", "NAPOJE"));
            // An empty group lists the goods of every group, each shown as PLU ~~ name ~~ (station
            // letter).
            Assert.Equal("101 ~~ Kawa ~~ (B)#102 ~~ Zupa ~~ (K)", kelner.Kelner_ListaTowarow("Anna", Db.G("Anna"), "7", ""));
            Assert.Equal("LISTA ZAMÓWIEŃ#BAR#KUCHNIA#POZOSTAŁE", kelner.eKelner_Wypisz_rodzaje_dokumentow("Anna", Db.G("Anna"), "7", ""));
        }

        [Fact]
        public void Price_comes_from_the_tills_price_list_and_is_0_without_one()
        {
            Assert.Equal("8.50", kelner.GetCenaB_plu("Anna", Db.G("Anna"), "7", "", "101"));
            // PLU 103 and the unknown 999 both give "0".
            Assert.Equal("0", kelner.GetCenaB_plu("Anna", Db.G("Anna"), "7", "", "103"));
            Assert.Equal("0", kelner.GetCenaB_plu("Anna", Db.G("Anna"), "7", "", "999"));
        }

        [Fact]
        public void Table_order_is_opened_filled_changed_and_deleted()
        {
            string parid = Stolik("Stolik 5");
            Assert.Equal("kelner_zamowienie_dodaj_pozycje:" + parid, kelner.kelner_zamowienie_dodaj_pozycje("Anna", Db.G("Anna"), "7", parid, "101", "2", "bez cukru", "", ""));
            // "11,50" replaces Zupa's price on this line.
            kelner.kelner_zamowienie_dodaj_pozycje("Anna", Db.G("Anna"), "7", parid, "102", "1", "", "11,50", "2");
            // An unknown PLU is refused, and no line is added.
            Assert.Equal("kelner_zamowienie_dodaj_pozycje-Błąd:", kelner.kelner_zamowienie_dodaj_pozycje("Anna", Db.G("Anna"), "7", parid, "999", "1", "", "", ""));
            // The table total 28,50 is 2 × 8,50 for Kawa plus 11,50 for Zupa.
            Assert.Equal(parid + "#Stolik 5 #28,50#0#1#!@$!", kelner.kelner_lista_zamowien("Anna", Db.G("Anna"), "7"));
            string[] pozycje = kelner.kelner_lista_zamowien_pozycje("Anna", Db.G("Anna"), "7", parid).Split(new[] { "!@$!" }, System.StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, pozycje.Length);
            Assert.Matches("^[0-9]+#Kawa#2,0#8,50#17,00#bez cukru #-#blue#-#0#1#$", pozycje[0]);
            // The first field of the line row is its id, which the save call needs.
            string idKawy = pozycje[0].Split('#')[0];

            // Changes the Kawa line to quantity 3 with a new comment.
            Assert.Equal("kelner_zamowienie_zapisz-OK:", kelner.kelner_zamowienie_zapisz("Anna", Db.G("Anna"), "7", parid, idKawy, "3", "słodka", "", "1"));
            // Called with an existing id, the same method renames the table instead of opening
            // one.
            Assert.Equal("Wykonano", kelner.kelner_zamowienie_dodaj("Anna", Db.G("Anna"), "7", parid, "Stolik 6"));
            // The new total is 3 × 8,50 + 11,50 = 37.
            Assert.Equal(parid + "#Stolik 6 #37#0#1#!@$!", kelner.kelner_lista_zamowien("Anna", Db.G("Anna"), "7"));

            Assert.Equal("kelner_usun_pos-OK", kelner.kelner_usun_pos("Anna", Db.G("Anna"), "7", parid));
            Assert.Equal("!pusta!", kelner.kelner_lista_zamowien("Anna", Db.G("Anna"), "7"));
        }

        [Fact]
        public void Kitchen_sees_its_lines_until_done_and_the_bar_its_own()
        {
            string parid = Stolik("Stolik 1");
            kelner.kelner_zamowienie_dodaj_pozycje("Anna", Db.G("Anna"), "7", parid, "101", "1", "", "", "");
            kelner.kelner_zamowienie_dodaj_pozycje("Anna", Db.G("Anna"), "7", parid, "102", "1", "", "", "");
            // The kitchen panel names the order as "-" followed by its id, and only the Zupa line
            // belongs to the kitchen.
            Assert.Equal("-" + parid, kelner.kelner_panel_lista_zamowien("Anna", Db.G("Anna"), "7", "KUCHNIA"));
            string linia = kelner.kelner_panel_lista_zamowien_pozycje("Anna", Db.G("Anna"), "7", "-" + parid, "KUCHNIA");
            // With no price given, Zupa costs 12,00 here.
            Assert.Matches("^[0-9]+#Zupa#1,0#12,00#12,00# #-" + parid + "#Stolik 1 #2#!@\\$!$", linia);
            string idZupy = linia.Split('#')[0];
            Assert.Equal("Podać", kelner.Kelner_KPK_krok("Anna", Db.G("Anna"), "7", parid, idZupy, "2", ""));

            // Marking the kitchen line done empties the kitchen panel, while the bar still shows
            // the order for Kawa.
            Assert.Equal("Wykonano", kelner.kelner_wykonano_pozycje("Anna", Db.G("Anna"), "7", "-" + parid, idZupy));
            Assert.Equal("!pusta!", kelner.kelner_panel_lista_zamowien("Anna", Db.G("Anna"), "7", "KUCHNIA"));
            Assert.Equal("-" + parid, kelner.kelner_panel_lista_zamowien("Anna", Db.G("Anna"), "7", "BAR"));
            // 8,50 + 12,00 = 20,50. The fourth field is now 1, after the kitchen marked one line
            // done.
            Assert.Equal(parid + "#Stolik 1 #20,50#1#1#!@$!", kelner.kelner_lista_zamowien("Anna", Db.G("Anna"), "7"));
            Assert.Equal("Wykonano", kelner.kelner_wydano_pozycje("Anna", Db.G("Anna"), "7", "-" + parid, idZupy));
        }

        [Fact]
        public void Closing_a_table_makes_a_receipt_with_its_VAT_split_and_payments()
        {
            string parid = Stolik("Stolik 2");
            kelner.kelner_zamowienie_dodaj_pozycje("Anna", Db.G("Anna"), "7", parid, "101", "3", "", "", "");
            kelner.kelner_zamowienie_dodaj_pozycje("Anna", Db.G("Anna"), "7", parid, "102", "1", "", "11,50", "");
            Assert.Equal("GOTÓWKA#KARTA#BON#PRZELEW##ZMIEŃ NAZWĘ STOLIKA##ANULUJ PARAGON##ZAKOŃCZ PARAGON#", kelner.kelner_rozliczenie_platnosci("Anna", Db.G("Anna"), "7", ""));

            // Payments are passed as kind:amount pairs split by ";". Here 20 + 17 = 37 = 3 × 8,50
            // + 11,50.
            Assert.Equal("kelner_zakoncz_pos-OK:" + parid, kelner.kelner_zakoncz_pos("Anna", Db.G("Anna"), "7", parid, "GOTÓWKA:20;KARTA:17"));
            var paragon = Db.Wiersz("select top 1 konh_id, id_sklepu, kwota_got, kwota_kar, ddout_wart_n, vat23, n23, vat8, n8 from DOK_PAR",
                new[] { "konh_id", "id_sklepu", "kwota_got", "kwota_kar", "ddout_wart_n", "vat23", "n23", "vat8", "n8" });
            // 20.73 net + 4.77 VAT = 25.50 for Kawa and 10.65 + 0.85 = 11.50 for Zupa. The net
            // total is 20.73 + 10.65 = 31.38.
            Assert.Equal(new[] { "2", "1", "20.00", "17.00", "31.38", "4.77", "20.73", "0.85", "10.65" }, paragon);
            // Once the table is closed, it leaves the open-orders list.
            Assert.Equal("!pusta!", kelner.kelner_lista_zamowien("Anna", Db.G("Anna"), "7"));
        }

        [Fact]
        public void Kitchen_print_is_queued_and_other_prints_are_refused()
        {
            Assert.Equal("kelner_Drukuj-OK:'kelner_Drukuj_na_kuchni'", kelner.kelner_Drukuj("Anna", Db.G("Anna"), "7", "kelner_Drukuj_na_kuchni", "5"));
            // Any print name other than kelner_Drukuj_na_kuchni is refused with BrakWydruku.
            Assert.Equal("kelner_Drukuj-BrakWydruku:'rachunek'", kelner.kelner_Drukuj("Anna", Db.G("Anna"), "7", "rachunek", "5"));
            // Only the kitchen print is queued, holding the user, "7" and the id "5".
            Assert.Equal(new[] { "Anna", "7", "5" }, Db.Wiersz("select user_name, idwagi, ddout_id from Wydruki_Kolejka", new[] { "user_name", "idwagi", "ddout_id" }));
        }

        [Fact]
        public void Stock_for_the_waiter_and_list_operations_answer()
        {
            Assert.Equal("OK", kelner.POS_podajstan_dokelnera_lista("Anna", Db.G("Anna"), "7"));
            Assert.Equal("OK", kelner.POS_podajstan_dokelnera_lista_zawartosc("Anna", Db.G("Anna"), "7", "1"));
            // The list operations come back as two bracketed entries, each followed by "#".
            Assert.Equal("<SUMA>#<DRUKUJ NA KUCHNI>#", kelner.kelner_operacje_w_liscie("Anna", Db.G("Anna"), "7"));
        }
    }
}
