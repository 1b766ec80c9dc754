using System.Configuration;
using System.Data.SqlClient;

namespace welrotix.Tests
{
    // Puts the rows a test needs into the database of the settings, through the SQL Server stand-in.
    static class Db
    {
        static readonly Polaczenie_Baza Baza = new Polaczenie_Baza("mainsub", "SQL_Authentication", "test");

        // The device's token for the user: the company's NIP, two parts of the device's own, and the checksum Polaczenie_Baza compares.
        public static string G(string user, string urzadzenie = "7", string nip = "1234567890") =>
            nip + "-a-b-" + Baza.Gg_(user, nip + "-a-b", urzadzenie);

        public static void Exec(string sql)
        {
            var s = ConfigurationManager.AppSettings;
            using (var c = new SqlConnection($"server={s["Server"]};database={s["Baza"]};User ID={s["Login"]};Password={s["Haslo"]}"))
            {
                c.Open();
                new SqlCommand(sql, c).ExecuteNonQuery();
            }
        }

        // The values of the given columns in the rows a query gives, read as the program reads them.
        public static string[] Wiersz(string sql, params string[] kolumny) =>
            new Polaczenie_Baza("mainsub", "SQL_Authentication", "test").SQL_Select("", "", "", sql, kolumny);

        // The company the database belongs to, as Polaczenie_Baza and the sign-in read it.
        public static void Firma()
        {
            Exec("truncate table NIERUSZAC; truncate table SETUP; " +
                 "insert into NIERUSZAC values ('3','45','6','7','2603','1'); " +
                 "insert into SETUP (nazwa, wartosc) values ('W:NIP', '123-456-78-90')");
        }

        // A shop with a till (device 7), two products on its price list and a third one without a price.
        public static void Sklep()
        {
            Firma();
            Db.Exec(@"truncate table KONTRAHENCI; truncate table S_WAGI; truncate table S_GRUPY; truncate table S_MIEJSCA_PRZYGOTOWANIA; truncate table PRODUKTY;
                truncate table PRODUKTY_PARAMETRY; truncate table PRODUKTY_KODY_KAS; truncate table CENNIKI; truncate table CENNIKI_ZAWART; truncate table PRODUKTY_RECEPTURY;
                truncate table PRODUKTY_RECEPTURY_OPISY; truncate table DOK_PAR_POS; truncate table DOK_PAR_POS_ZAWART; truncate table DOK_PAR; truncate table DOK_PAR_ZAWART; truncate table Wydruki_Kolejka;
                insert into KONTRAHENCI (konh_naz_skrot, konh_platnik_kto, lcen_nazwa_id) values ('SKLEP1', '', ''), ('KASA1', 'SKLEP1', 'DETAL');
                insert into S_WAGI (IDwagi, wagaRodzaj, konh_id) values (7, 3, 2);
                insert into S_GRUPY (nazwa, color, id_miejsca_przygotowania, act_grupa_pos_kelner, kol_ekran) values ('NAPOJE', 'blue', 2, -1, 1), ('DANIA', 'red', 1, -1, 2), ('STARE', '', 0, 0, 3);
                insert into S_MIEJSCA_PRZYGOTOWANIA (nazwa) values ('KUCHNIA'), ('BAR');
                insert into PRODUKTY (prod_nazwa_id, grupa2, naz_w_kasie, act_sale_sklep, prod_on, stvat_id) values
                    ('Kawa', 'NAPOJE', 'KAWA', -1, -1, '23'), ('Zupa', 'DANIA', 'ZUPA', -1, -1, '8'), ('Stara', 'STARE', 'ST', -1, -1, '23');
                insert into PRODUKTY_PARAMETRY values (1, 0, 1), (2, 1, 0), (3, 0, 0);
                insert into PRODUKTY_KODY_KAS values (1, 101, 0), (2, 102, 0), (3, 103, 0);
                insert into CENNIKI (lcen_nazwa_id, lcen_data, lcen_datado) values ('DETAL', '20200101', '20991231');
                insert into CENNIKI_ZAWART (id_cennika, prod_id, cen_brutto) select id_cennika, 1, 8.50 from CENNIKI;
                insert into CENNIKI_ZAWART (id_cennika, prod_id, cen_brutto) select id_cennika, 2, 12 from CENNIKI;
                insert into PRODUKTY_RECEPTURY (prod_id) values (2);
                insert into PRODUKTY_RECEPTURY_OPISY select id_receptury, 1, 'Podgrzać', '', '' from PRODUKTY_RECEPTURY;
                insert into PRODUKTY_RECEPTURY_OPISY select id_receptury, 2, 'Podać', '', '' from PRODUKTY_RECEPTURY");
        }
        // A shop as the shop and driver apps see it: user Jan of the given app, warehouse MAG1, production group P2,
        // the products on sale there, and none of the documents those apps make.
        public static void SklepAplikacji(string aplikacja)
        {
            Sklep();
            Exec(@"truncate table S_MAGAZYNY; truncate table S_GRUPY_PRODUKCYJNE; truncate table UZYTKOWNICY; truncate table DOK_ZAM; truncate table DOK_ZAM_ZAWART;
                truncate table DOK_ZAM_ZAWART_CECHY; truncate table DOK_ZAM_KOMENTARZE; truncate table DOK_ZAM_SZABLONY; truncate table S_Zamowienia_detal; truncate table S_Zamowienia_detal_slownik;
                truncate table DOK_DD; truncate table DOK_DD_ZAWART; truncate table DOK_DZ; truncate table DOK_DZ_ZAWART; truncate table DOK_REI; truncate table DOK_REI_ZAWART; truncate table DOK_RW; truncate table DOK_PW;
                truncate table DOK_PAR; truncate table DOK_PAR_ZAWART; truncate table DOK_FAK; truncate table S_RUD; truncate table DOK_RUD; truncate table DOK_RUD_ZAWART;
                truncate table S_ANKIETY_SKL; truncate table DOK_ANS; truncate table DOK_ANS_ZAWART; truncate table KONTRAHENCI_SPRAWY; truncate table KONTRAHENCI_PARAMETRY; truncate table SRODKI_TRWALE; truncate table SRODKI_TRWALE_MIEJSCA;
                insert into S_MAGAZYNY (nazwa) values ('MAG1');
                insert into S_GRUPY_PRODUKCYJNE (grupa_w_zam) values ('P2');
                update PRODUKTY set prod_naz_skrot = naz_w_kasie, prod_kod = naz_w_kasie, act_sale = -1, dozam = -1, act_zwr = -1, act_mobile_sklep = -1, id_grprod = 1;
                insert into UZYTKOWNICY (nazwisko_uzytkownika, active, locked, " + aplikacja + ") values ('Jan', -1, 0, -1)");
        }
    }
}
