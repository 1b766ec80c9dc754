using System;
using Xunit;

namespace welrotix.Tests
{
    // ws_esklep: the e-shop app of the company's own shops, through the service as the web host creates it.
    public class EsklepTests
    {
        readonly ws_esklep esklep;

        public EsklepTests()
        {
            Db.Sklep();
            Db.Exec(@"truncate table S_MAGAZYNY; truncate table S_GRUPY_PRODUKCYJNE; truncate table DOK_ZAM; truncate table DOK_ZAM_ZAWART; truncate table DOK_DD; truncate table DOK_DD_ZAWART;
                truncate table DOK_DZ; truncate table DOK_DZ_ZAWART; truncate table DOK_REI; truncate table DOK_REI_ZAWART; truncate table S_RUD; truncate table DOK_RUD; truncate table DOK_RUD_ZAWART;
                truncate table UZYTKOWNICY; truncate table KONTRAHENCI_SPRAWY; truncate table SRODKI_TRWALE; truncate table SRODKI_TRWALE_MIEJSCA;
                insert into UZYTKOWNICY (nazwisko_uzytkownika, active, locked, actesklep) values ('Jan', -1, 0, -1);
                insert into S_MAGAZYNY (nazwa) values ('MAG1');
                insert into S_GRUPY_PRODUKCYJNE (grupa_w_zam) values ('P2');
                update PRODUKTY set prod_naz_skrot = naz_w_kasie, prod_kod = naz_w_kasie, act_sale = -1, dozam = -1, act_zwr = -1, act_mobile_sklep = -1, id_grprod = 1");
            esklep = new ws_esklep();
        }

        [Fact]
        public void Order_for_tomorrow_is_marked_with_the_device_that_made_it()
        {
            string zam = esklep.mk_Dodaj_zam("Jan", Db.G, "7", "SKLEP1", "P2", "1", "1", "");
            Assert.Equal("1", zam);
            Assert.Equal("eSklep.Jan." + Db.G + "`", Db.Wiersz("select zrodlo_importu from DOK_ZAM", "zrodlo_importu")[0]);
            Assert.Equal("mk_Dodaj_zam_pozycje:" + zam, esklep.mk_Dodaj_zam_pozycje("Jan", Db.G, "7", zam, "KAWA", "3", "", "SKLEP1", "", "", "1"));
            Assert.Equal("1#1#KAWA Kawa#3#0###!@$!", esklep.Zamowienia_Lista_pozycje("Jan", Db.G, "7", "SKLEP1", zam));
        }

        [Fact]
        public void Transfer_and_payments_of_the_day_are_listed()
        {
            string mm = esklep.mk_Dodaj_MM("Jan", Db.G, "7", "DOK_DD", "SKLEP1", "MAG1", "KASA1", "P2");
            Assert.Equal("mk_Dodaj_MM_pozycje:1", esklep.mk_Dodaj_MM_pozycje("Jan", Db.G, "7", "DOK_DD", "DOK_DZ", mm, "KAWA", "2", ""));
            Assert.Equal("1#KAWA#2.0000#Kawa#!@$!", esklep.mk_MM_Lista_pozycje("Jan", Db.G, "7", "SKLEP1", "P2", "0", "", mm, "KASA1", "DOK_DD"));

            Db.Exec("insert into S_RUD (nazwa, rodzajpola, komunikat, active, id_lp) values ('Gotówka', 1, '', -1, 1)");
            string rud = esklep.mk_Dodaj_RUD("Jan", Db.G, "7", "SKLEP1");
            Assert.Equal("mk_Dodaj_RUD_pozycje:1", esklep.mk_Dodaj_RUD_pozycje("Jan", Db.G, "7", rud, "1", "10"));
            Assert.Equal("1#1#Gotówka#10.00#1###!@$!", esklep.mk_RUD_lista("Jan", Db.G, "7", "SKLEP1", DateTime.Today.ToString("yyyyMMdd")));
        }

        [Fact]
        public void Stocktaking_and_return_lines_are_listed()
        {
            string inw = esklep.mk_Dodaj_inw("Jan", Db.G, "7", "DOK_REI", "SKLEP1", "MAG1", "SKLEP1", "P2");
            Assert.Equal("mk_Dodaj_inw_pozycje:1", esklep.mk_Dodaj_inw_pozycje("Jan", Db.G, "7", "DOK_REI", inw, "KAWA", "5"));
            Assert.Equal("1#KAWA#5.0000#Kawa##!@$!", esklep.mk_inw_Lista_pozycje("Jan", Db.G, "7", "SKLEP1", "P2", "0", ""));

            string zwr = esklep.mk_Dodaj_zwr("Jan", Db.G, "7", "DOK_DZ", "SKLEP1", "MAG1", "SKLEP1", "P2", "", "");
            Assert.Equal("mk_Dodaj_zwr_pozycje:1", esklep.mk_Dodaj_zwr_pozycje("Jan", Db.G, "7", "DOK_DD", "DOK_DZ", zwr, "KAWA", "2", "", ""));
            Assert.Equal("1#KAWA#2.0000#Kawa#-2.0000#!@$!", esklep.mk_Zwroty_Lista_pozycje("Jan", Db.G, "7", "SKLEP1", "P2", "0", "", "DOK_DD", "DOK_DZ", ""));
        }

        [Fact]
        public void Notes_and_equipment_of_a_shop_are_listed()
        {
            Assert.Equal("Notatki_Dodaj-OK:", esklep.Notatki_Dodaj("Jan", Db.G, "7", "SKLEP1", "Brak chleba", ""));
            Assert.StartsWith("Brak chleba#", esklep.Notatki_Pobierz_liste("Jan", Db.G, "7", "SKLEP1"));
            Assert.Equal("Wyposazenie_Dodaj -OK:", esklep.Wyposazenie_Dodaj("Jan", Db.G, "7", "SKLEP1", "", "Lada", "chłodnicza", ""));
            Assert.Equal("1#Lada#chłodnicza # #!@$!", esklep.Wyposazenie_Pobierz_liste("Jan", Db.G, "7", "SKLEP1"));
        }
    }
}
