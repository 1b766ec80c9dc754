using System;
using Xunit;

namespace welrotix.Tests
{
    // ws_wydawka: dispatch, through the service as the web host creates it (the jobs that run so far).
    public class WydawkaTests
    {
        readonly ws_wydawka wydawka;

        public WydawkaTests()
        {
            Db.Firma();
            Db.Exec(@"truncate table UZYTKOWNICY; truncate table APK_mnu; truncate table S_WAGI;
                insert into UZYTKOWNICY (nazwisko_uzytkownika, active, locked, actewydawka) values ('Ala', -1, 0, -1), ('Ola', -1, 0, 0);
                insert into S_WAGI (IDwagi, wagaRodzaj) values (7, 4)");
            wydawka = new ws_wydawka();
        }

        [Fact]
        public void Sign_in_lists_the_dispatch_users_and_stops_at_the_licence_check()
        {
            Assert.Equal("Ala", wydawka.SYS_ListaUserow("Ala", Db.G, "7", "1", ""));
            Assert.Equal("Błąd", wydawka.SYS_CzyLogowanieOk("Ala", Db.G, "7", "7", "-1"));
            Assert.Equal("ok", wydawka.SYS_Wyloguj("Ala", Db.G, "7"));
            Assert.Equal("4", wydawka.SYS_rodzaj_z_ID_urzadzenia("Ala", Db.G, "7"));
        }

        [Fact]
        public void Document_kinds_come_from_the_users_menu_or_the_defaults()
        {
            Assert.Equal("WYDANIANIE ODBIORCY/ASORTYMENT#WYDANIANIE ASORTYMENT/ODBIORCY#PRZYJĘCIE PRODUKTÓW NA MAGAZYN", wydawka.Wypisz_rodzaje_dokumentow("Ala", Db.G, "7", ""));
            Db.Exec("insert into APK_mnu (uid, NazwaAPK, NazwaMenu, NazwaOpcji) select user_id, 'eWydawka', '', 'WYDANIE' from UZYTKOWNICY where nazwisko_uzytkownika = 'Ala'");
            Assert.Equal("WYDANIE##", wydawka.Wypisz_rodzaje_dokumentow("Ala", Db.G, "7", ""));
        }

        [Fact]
        public void Runs_are_all_eight_or_as_many_as_set_for_entering()
        {
            string dzis = DateTime.Today.ToString("yyyy-MM-dd");
            Assert.Equal("1#2#3#4#5#6#7#8", wydawka.Wypisz_Kursy("Ala", Db.G, "7", dzis, "całość"));
            Assert.Equal("1#", wydawka.Wypisz_Kursy("Ala", Db.G, "7", dzis, "dopisywania"));
            Db.Exec("insert into SETUP (nazwa, wartosc, user_id) values ('Set_Ilość_Kursów', '3', 0)");
            Assert.Equal("1#2#3#", wydawka.Wypisz_Kursy("Ala", Db.G, "7", dzis, "dopisywania"));
        }
    }
}
