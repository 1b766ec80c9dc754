/*
 * Drives ws_esklepy from xUnit tests, using its shorter mk_Dodaj_* signatures and checking both
 * its answers and the stored rows through Db.Wiersz. Heads are made once per day and reused, and
 * their ids feed the line calls. Line calls answer "Dodaj_..." without the "mk_" prefix that the
 * other services' answers carry.
 */
using Xunit;

namespace welrotix.Tests
{
    // ws_esklepy: the shops service, through the service as the web host creates it.
    public class EsklepyTests
    {
        readonly ws_esklepy sklepy;

        public EsklepyTests()
        {
            // Takes the same setup argument as EsklepTests.
            Db.SklepAplikacji("actesklep");
            sklepy = new ws_esklepy();
        }

        [Fact]
        public void Return_head_is_made_once_a_day_and_its_lines_are_listed()
        {
            // Nine arguments, one fewer than ws_esklep's mk_Dodaj_zwr. It is the first return
            // head, so its id is "1".
            string zwr = sklepy.mk_Dodaj_zwr("Jan", Db.G("Jan"), "7", "DOK_DZ", "SKLEP1", "MAG1", "SKLEP1", "P2", "");
            Assert.Equal("1", zwr);
            // A second call on the same day returns the existing head instead of a new one.
            Assert.Equal(zwr, sklepy.mk_Dodaj_zwr("Jan", Db.G("Jan"), "7", "DOK_DZ", "SKLEP1", "MAG1", "SKLEP1", "P2", ""));
            // The head is stored with magazyn_id 1, id_grprod 1 and numer_dok_wis "Z".
            Assert.Equal(new[] { "1", "1", "Z" }, Db.Wiersz("select magazyn_id, id_grprod, numer_dok_wis from DOK_DZ", "magazyn_id", "id_grprod", "numer_dok_wis"));
            Assert.Equal("Dodaj_zwr_pozycje:1", sklepy.mk_Dodaj_zwr_pozycje("Jan", Db.G("Jan"), "7", "DOK_DZ", zwr, "KAWA", "2", ""));
            Assert.Equal("1#KAWA#2.0000#Kawa#-2.0000#!@$!", sklepy.mk_Zwroty_Lista_pozycje("Jan", Db.G("Jan"), "7", "SKLEP1", "P2", "0", ""));
        }

        [Fact]
        public void Delivery_stocktaking_and_order_lines_are_stored()
        {
            string dost = sklepy.mk_Dodaj_dost("Jan", Db.G("Jan"), "7", "DOK_DD", "SKLEP1", "MAG1", "SKLEP1", "P2");
            Assert.Equal(dost, sklepy.mk_Dodaj_dost("Jan", Db.G("Jan"), "7", "DOK_DD", "SKLEP1", "MAG1", "SKLEP1", "P2"));
            Assert.Equal("Dodaj_dost_pozycje:1", sklepy.mk_Dodaj_dost_pozycje("Jan", Db.G("Jan"), "7", "DOK_DD", dost, "KAWA", "6"));
            // An unknown product code gives "Błąd" and adds no line.
            Assert.Equal("Błąd", sklepy.mk_Dodaj_dost_pozycje("Jan", Db.G("Jan"), "7", "DOK_DD", dost, "BRAK", "6"));
            string inw = sklepy.mk_Dodaj_inw("Jan", Db.G("Jan"), "7", "DOK_REI", "SKLEP1", "MAG1", "SKLEP1", "P2");
            Assert.Equal(inw, sklepy.mk_Dodaj_inw("Jan", Db.G("Jan"), "7", "DOK_REI", "SKLEP1", "MAG1", "SKLEP1", "P2"));
            Assert.Equal("Dodaj_inw_pozycje:1", sklepy.mk_Dodaj_inw_pozycje("Jan", Db.G("Jan"), "7", "DOK_REI", inw, "KAWA", "4"));
            // An empty code and the non-numeric quantity "cztery" both give "Błąd".
            Assert.Equal("Błąd", sklepy.mk_Dodaj_inw_pozycje("Jan", Db.G("Jan"), "7", "DOK_REI", inw, "", "4"));
            Assert.Equal("Błąd", sklepy.mk_Dodaj_inw_pozycje("Jan", Db.G("Jan"), "7", "DOK_REI", inw, "KAWA", "cztery"));
            // The order head is inserted directly, since this test has no head call for orders;
            // its id 1 is passed below.
            Db.Exec("insert into DOK_ZAM (konh_id, data) values (1, getdate())");
            Assert.Equal("Dodaj_zam_pozycje:1", sklepy.mk_Dodaj_zam_pozycje("Jan", Db.G("Jan"), "7", "1", "ZUPA", "2", "", "SKLEP1", "", "", "1"));
            // Delivery and stocktaking quantities come back with four decimals, order quantities
            // with six.
            Assert.Equal(new[] { "6.0000", "4.0000", "2.000000" }, Db.Wiersz(
                "select (select zddout_ilosc from DOK_DD_ZAWART) as d, (select ilosc_stanfaktyczny from DOK_REI_ZAWART) as i, (select ilosc1 from DOK_ZAM_ZAWART) as z", "d", "i", "z"));
        }

        [Fact]
        public void Product_card_of_a_shop_shows_todays_order()
        {
            Db.Exec("insert into DOK_ZAM (konh_id, data) values (1, getdate()); insert into DOK_ZAM_ZAWART (zam_id, prod_id, ilosc1) values (1, 1, 5)");
            // Names the product in the name/code/ form that Wypisz_Produkty_skrot_na_sklepie2
            // returns.
            Assert.StartsWith("Nazwa:Kawa#Wczorajsze zamówienie:-#Wczorajsza Sprzedaż:-#Wczorajszy Zwrot:-#Zamówiono na dziś:5#",
                sklepy.Wypisz_Produkty_skrot_na_sklepie2_odp("Jan", Db.G("Jan"), "7", "SKLEP1", "Kawa/KAWA/"));
        }
    }
}
