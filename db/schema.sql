-- The database the services read and write, in T-SQL as SQL Server takes it: the tables and
-- columns that the jobs use, with the types that the code reads.

-- read by Polaczenie_Baza when it is created
CREATE TABLE [dbo].[NIERUSZAC] (
    [NumerWersji] nvarchar(20), [NumerKompilacji] nvarchar(20), [NumerPodWersji] nvarchar(20),
    [NumerPodWersjiDOD] nvarchar(20), [Numer_ZDNIA] nvarchar(20), [MiesiacProgramu] nvarchar(20)
)
GO
CREATE TABLE [dbo].[SETUP] (
    [id] int IDENTITY(1,1) PRIMARY KEY, [nazwa] nvarchar(100) NOT NULL, [wartosc] nvarchar(max), [user_id] int NOT NULL DEFAULT 0
)
GO
-- users and their sign-in per application (Act<app> = allowed, <app>_z = session, _z_dta / _w_dta = in / out)
CREATE TABLE [dbo].[UZYTKOWNICY] (
    [USER_ID] int IDENTITY(1,1) PRIMARY KEY, [NAZWISKO_UZYTKOWNIKA] nvarchar(100) NOT NULL, [HASLO] nvarchar(100),
    [ACTIVE] int NOT NULL DEFAULT 0, [LOCKED] int NOT NULL DEFAULT 0, [SymbolOddzialu] nvarchar(20), [WebTylko] int NOT NULL DEFAULT 0,
    [powiadomieniazEmagSklepu] int NOT NULL DEFAULT 0,
    [ActKelner] int NOT NULL DEFAULT 0, [ActKelner_z] nvarchar(200) DEFAULT '', [ActKelner_z_dta] datetime, [ActKelner_w_dta] datetime,
    [ActEPos] int NOT NULL DEFAULT 0, [ActEPos_z] nvarchar(200) DEFAULT '', [ActEPos_z_dta] datetime, [ActEPos_w_dta] datetime,
    [ActESklep] int NOT NULL DEFAULT 0, [ActESklep_z] nvarchar(200) DEFAULT '', [ActESklep_z_dta] datetime, [ActESklep_w_dta] datetime,
    [ActEKierowca] int NOT NULL DEFAULT 0, [ActEKierowca_z] nvarchar(200) DEFAULT '', [ActEKierowca_z_dta] datetime, [ActEKierowca_w_dta] datetime,
    [ActEMagazyn] int NOT NULL DEFAULT 0, [ActEMagazyn_z] nvarchar(200) DEFAULT '', [ActEMagazyn_z_dta] datetime, [ActEMagazyn_w_dta] datetime,
    [ActEMpMw] int NOT NULL DEFAULT 0, [ActEMpMw_z] nvarchar(200) DEFAULT '', [ActEMpMw_z_dta] datetime, [ActEMpMw_w_dta] datetime,
    [ActEWydawka] int NOT NULL DEFAULT 0, [ActEWydawka_z] nvarchar(200) DEFAULT '', [ActEWydawka_z_dta] datetime, [ActEWydawka_w_dta] datetime,
    [ActeOdbiorcy] int NOT NULL DEFAULT 0, [ActeOdbiorcy_z] nvarchar(200) DEFAULT '', [ActeOdbiorcy_z_dta] datetime, [ActeOdbiorcy_w_dta] datetime, [WidocznyNaSklepach] nvarchar(500) DEFAULT ''
)
GO
-- devices (scales, tills, handhelds)
CREATE TABLE [dbo].[S_WAGI] (
    [IDwagi] int PRIMARY KEY, [wagaRodzaj] int, [konh_id] int, [sm_id] int, [Grupaaso] nvarchar(100), [RodzajAso] nvarchar(100), [GrupaProd] nvarchar(100)
)
GO
-- a VAT rate given as text ('23', '8', 'zw') as a number
CREATE FUNCTION [dbo].[val](@s nvarchar(20)) RETURNS decimal(19,4) AS
BEGIN
    RETURN CASE WHEN ISNUMERIC(@s) = 1 THEN CAST(@s AS decimal(19,4)) ELSE 0 END
END
GO
-- customers, shops and tills
CREATE TABLE [dbo].[KONTRAHENCI] (
    [KONH_ID] int IDENTITY(1,1) PRIMARY KEY, [KONH_NAZ_SKROT] nvarchar(50) NOT NULL DEFAULT '', [KONH_PLATNIK_KTO] nvarchar(50) DEFAULT '',
    [LCEN_NAZWA_ID] nvarchar(50) DEFAULT '', [id_gr_konh] int DEFAULT 0, [id_gr_konh2] int DEFAULT 0, [sm_id] int, [konh_activ] int DEFAULT -1,
    [KONH_KOD] nvarchar(50) DEFAULT '', [KONH_NUMER] int DEFAULT 0, [KONH_NIP] nvarchar(20) DEFAULT '', [pesel] nvarchar(20) DEFAULT '',
    [KONH_NAZWA] nvarchar(200) DEFAULT '', [KONH_NAZWA2] nvarchar(200) DEFAULT '', [KONH_NAZWA3] nvarchar(200) DEFAULT '',
    [KONH_KODPOCZTOWY] nvarchar(10) DEFAULT '', [KONH_MIEJSCOWOSC] nvarchar(100) DEFAULT '', [KONH_ULICA] nvarchar(100) DEFAULT '',
    [KONH_TEL] nvarchar(50) DEFAULT '', [eMAIL1] nvarchar(100) DEFAULT '', [MiejsceOdbioru] nvarchar(100) DEFAULT '',
    [ACT_BUY_sklep] int DEFAULT 0, [RKONH_NAZWA_ID] nvarchar(50) DEFAULT '', [KARTOTEKAKH] nvarchar(20) DEFAULT '', [kier_id] int DEFAULT 0, [KodKierUKL] int DEFAULT 0, [fplat_nazwa_id] nvarchar(50) DEFAULT '', [FPLAT_DNI_ZWLOKI] int DEFAULT 0,
    [kier_id1] int DEFAULT 0, [kier_id2] int DEFAULT 0, [kier_id3] int DEFAULT 0, [kier_id4] int DEFAULT 0, [kier_id5] int DEFAULT 0, [kier_id6] int DEFAULT 0, [kier_id7] int DEFAULT 0, [kier_id8] int DEFAULT 0,
    [DOKRODZ_ID] int DEFAULT 0, [DOZAM] int DEFAULT 0, [przedstawiciel] nvarchar(100) DEFAULT '', [nazwa] nvarchar(200) DEFAULT ''
)
GO
-- products, their groups, till codes and parameters
CREATE TABLE [dbo].[PRODUKTY] (
    [PROD_ID] int IDENTITY(1,1) PRIMARY KEY, [prod_naz_skrot] nvarchar(50) DEFAULT '', [PROD_NAZWA_ID] nvarchar(100) DEFAULT '', [grupa2] nvarchar(50) DEFAULT '',
    [rodzaj] nvarchar(20) DEFAULT '', [STVAT_ID] nvarchar(10) DEFAULT '23', [prod_kod] nvarchar(50) DEFAULT '', [prod_numer_id] nvarchar(50) DEFAULT '',
    [PROD_KOD_EAN] nvarchar(50) DEFAULT '', [prod_jed] nvarchar(10) DEFAULT 'szt', [jednostkaceny] nvarchar(10) DEFAULT 'szt', [WAG_PROD] decimal(19,4) DEFAULT 0,
    [OKRES_PRZYDATNOSCI] int DEFAULT 0, [naz_w_kasie] nvarchar(100) DEFAULT '', [wazone] int DEFAULT 0, [ILOSC_WAGADLASPRZEDAZY] decimal(19,4) DEFAULT 0,
    [ACT_SALE_SKLEP] int DEFAULT 0, [prod_on] int DEFAULT 0, [data_operacji] datetime DEFAULT GETDATE(), [grupa] nvarchar(50) DEFAULT '', [id_grprod] int DEFAULT 0, [grupa3] nvarchar(50) DEFAULT '', [grupa4] nvarchar(50) DEFAULT '', [grupa5] nvarchar(50) DEFAULT '', [grupa6] nvarchar(50) DEFAULT '', [act_sale] int DEFAULT 0, [act_buy] int DEFAULT 0, [grupa7] nvarchar(50) DEFAULT '', [act_mobile_sklep] int DEFAULT 0, [actswietamob] int DEFAULT 0,
    [DOZAM] int DEFAULT 0, [act_zwr] int DEFAULT 0, [act_ezam] int DEFAULT 0, [czymusibycwprowadzone] int DEFAULT 0, [no_act_rei_sklep] int DEFAULT 0
)
GO
CREATE TABLE [dbo].[PRODUKTY_PARAMETRY] ([PROD_ID] int PRIMARY KEY, [id_drukarki_kuchennej] int DEFAULT 0, [id_drukarki_barowej] int DEFAULT 0,
    [IMGD] varbinary(max), [IMGM] varbinary(max), [act_Ewydawka] int DEFAULT 0, [wielkoscopak] decimal(19,4) DEFAULT 0,
    [czynieprod_0] int DEFAULT 0, [czynieprodsw_0] int DEFAULT 0, [czynieprod_1] int DEFAULT 0, [czynieprodsw_1] int DEFAULT 0, [czynieprod_2] int DEFAULT 0, [czynieprodsw_2] int DEFAULT 0, [czynieprod_3] int DEFAULT 0, [czynieprodsw_3] int DEFAULT 0, [czynieprod_4] int DEFAULT 0, [czynieprodsw_4] int DEFAULT 0, [czynieprod_5] int DEFAULT 0, [czynieprodsw_5] int DEFAULT 0, [czynieprod_6] int DEFAULT 0, [czynieprodsw_6] int DEFAULT 0, [czynieprod_7] int DEFAULT 0, [czynieprodsw_7] int DEFAULT 0, [czynieprod_8] int DEFAULT 0, [czynieprodsw_8] int DEFAULT 0)
GO
CREATE TABLE [dbo].[PRODUKTY_KODY_KAS] ([PROD_ID] int NOT NULL, [Nr_w_kasie] int NOT NULL, [NR_KODU] int DEFAULT 0)
GO
CREATE TABLE [dbo].[S_GRUPY] (
    [nazwa] nvarchar(50) PRIMARY KEY, [color] nvarchar(20) DEFAULT '', [id_miejsca_przygotowania] int DEFAULT 0,
    [act_grupa_pos_kelner] int DEFAULT 0, [kol_ekran] int DEFAULT 0
)
GO
CREATE TABLE [dbo].[S_MIEJSCA_PRZYGOTOWANIA] ([id_miejsca] int IDENTITY(1,1) PRIMARY KEY, [nazwa] nvarchar(50), [Active] int DEFAULT -1)
GO
CREATE TABLE [dbo].[PRODUKTY_RECEPTURY] ([id_receptury] int IDENTITY(1,1) PRIMARY KEY, [PROD_ID] int)
GO
CREATE TABLE [dbo].[PRODUKTY_RECEPTURY_OPISY] (
    [id_receptury] int NOT NULL, [nr_opisu] int NOT NULL, [opis] nvarchar(max), [imgd] nvarchar(max), [imgm] nvarchar(max)
)
GO
-- price lists
CREATE TABLE [dbo].[CENNIKI] (
    [ID_CENNIKA] int IDENTITY(1,1) PRIMARY KEY, [LCEN_NAZWA_ID] nvarchar(50), [lcen_data] datetime, [lcen_dataDO] datetime,
    [CennikNadrzedny] nvarchar(50) DEFAULT '', [CennikPromocyjny] nvarchar(50) DEFAULT ''
)
GO
CREATE TABLE [dbo].[CENNIKI_ZAWART] ([id_cennika] int NOT NULL, [PROD_ID] int NOT NULL, [cen_brutto] decimal(19,2) DEFAULT 0, [CEN_Narzut] decimal(19,2) DEFAULT 0)
GO
-- document numbering
CREATE TABLE [dbo].[S_MAGAZYNY] (
    [mag_id] int IDENTITY(1,1) PRIMARY KEY, [nazwa] nvarchar(50), [Active] int DEFAULT -1, [MAGPROBY] int DEFAULT 0, [MAGSurowcowy] int DEFAULT 0, [MAGProdukcyjny] int DEFAULT 0,
    [wggruppordukcyjnych] int DEFAULT 0, [id_grprod] int DEFAULT 0
)
GO
CREATE TABLE [dbo].[S_GRUPY_PRODUKCYJNE] ([id_grprod] int IDENTITY(1,1) PRIMARY KEY, [Grupa_w_Zam] nvarchar(50), [PrefixNum] nvarchar(10) DEFAULT '', [CENNIK] nvarchar(50) DEFAULT '', [Active] int DEFAULT -1)
GO
CREATE TABLE [dbo].[S_RODZAJ_MWP] ([ID_MWP] nvarchar(20) PRIMARY KEY, [sm_id] int, [NAZWA] nvarchar(100))
GO
CREATE TABLE [dbo].[S_SPOSOB_NUMERACJI] ([sm_id] int PRIMARY KEY,
    [nag_cpp] nvarchar(10) DEFAULT '', [nag_dar] nvarchar(10) DEFAULT '', [nag_dd] nvarchar(10) DEFAULT '', [nag_dk] nvarchar(10) DEFAULT '', [nag_dz] nvarchar(10) DEFAULT '', [nag_fa] nvarchar(10) DEFAULT '', [nag_fk] nvarchar(10) DEFAULT '', [nag_fwe] nvarchar(10) DEFAULT '', [nag_inw] nvarchar(10) DEFAULT '', [nag_mma] nvarchar(10) DEFAULT '', [nag_mmz] nvarchar(10) DEFAULT '', [nag_mp] nvarchar(10) DEFAULT '', [nag_mpp] nvarchar(10) DEFAULT '', [nag_mw] nvarchar(10) DEFAULT '', [nag_par] nvarchar(10) DEFAULT '', [nag_pfa] nvarchar(10) DEFAULT '', [nag_pozostale] nvarchar(10) DEFAULT '', [nag_pp] nvarchar(10) DEFAULT '', [nag_ppzw] nvarchar(10) DEFAULT '', [nag_pro] nvarchar(10) DEFAULT '', [nag_prs] nvarchar(10) DEFAULT '', [nag_prz] nvarchar(10) DEFAULT '', [nag_przzw] nvarchar(10) DEFAULT '', [nag_pw] nvarchar(10) DEFAULT '', [nag_pzs] nvarchar(10) DEFAULT '', [nag_sp] nvarchar(10) DEFAULT '', [nag_zk] nvarchar(10) DEFAULT '', [nag_zkra] nvarchar(10) DEFAULT '', [nag_zpf] nvarchar(10) DEFAULT '', [nag_zpz] nvarchar(10) DEFAULT '', [nag_zra] nvarchar(10) DEFAULT '', [nag_zrr] nvarchar(10) DEFAULT '', [nag_zv] nvarchar(10) DEFAULT '', [nag_zwz] nvarchar(10) DEFAULT '')
GO
CREATE TABLE [dbo].[S_Grupy_Kosztow] ([id_gk] int PRIMARY KEY, [suffixGK] nvarchar(10) DEFAULT '')
GO
-- receipts (DOK_PAR) and the waiter's open table orders (DOK_PAR_POS)
CREATE TABLE [dbo].[DOK_PAR] (
    [DDOUT_ID] int IDENTITY(1,1) PRIMARY KEY, [DDOUT_DATA_WYST] datetime, [DDOUT_DATA_SPRZ] datetime, [KONH_ID] int, [ID_SKLEPU] int,
    [STATUS_ID] int DEFAULT 0, [MAGAZYN_ID] int DEFAULT 0, [id_grprod] int DEFAULT 0, [smz_id] int DEFAULT 0, [mwp_id] int DEFAULT 0,
    [id_trasy] int DEFAULT 0, [zmiany_nr] nvarchar(10) DEFAULT '', [zam_id] int DEFAULT 0, [zbiorcza] int DEFAULT 0,
    [nr_wyjazdu] int DEFAULT 0, [kier_id] int DEFAULT 0, [DDOUT_TERMIN_ZAPLATY] datetime,
    [id_gk] nvarchar(20) DEFAULT '', [Nr_zm_prod] nvarchar(20) DEFAULT '', [DDOUT_NUMER] nvarchar(50), [num_ndok] int,
    [fplat_nazwa_id] nvarchar(200), [RodzDok] int, [Kwota_GOT] decimal(19,2) DEFAULT 0, [Kwota_BON] decimal(19,2) DEFAULT 0,
    [Kwota_kar] decimal(19,2) DEFAULT 0, [Kwota_prz] decimal(19,2) DEFAULT 0, [Kwota_kWL] decimal(19,2) DEFAULT 0, [Kwota_deg] decimal(19,2) DEFAULT 0,
    [ddout_wart_vat] decimal(19,2) DEFAULT 0, [ddout_wart_n] decimal(19,2) DEFAULT 0,
    [vat23] decimal(19,2) DEFAULT 0, [n23] decimal(19,2) DEFAULT 0, [vat8] decimal(19,2) DEFAULT 0, [n8] decimal(19,2) DEFAULT 0,
    [vat5] decimal(19,2) DEFAULT 0, [n5] decimal(19,2) DEFAULT 0, [wart_kp] decimal(19,2) DEFAULT 0, [wart_dd] decimal(19,2) DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_PAR_ZAWART] (
    [COUNTT] int IDENTITY(1,1) PRIMARY KEY, [DDOUT_ID] int, [id_par] int DEFAULT 0, [PROD_ID] int, [id_poz] int,
    [ZDDOUT_CENA_N] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_N] decimal(19,2) DEFAULT 0, [ZDDOUT_CENA_B] decimal(19,2) DEFAULT 0,
    [ZDDOUT_WART_B] decimal(19,2) DEFAULT 0, [ZDDOUT_ILOSC] decimal(19,4) DEFAULT 0, [zddout_ilosc_mag_wyd] decimal(19,4) DEFAULT 0,
    [ilosc_na_magazyn] decimal(19,4) DEFAULT 0, [nr_paragonu] nvarchar(50) DEFAULT '', [ZAW_FAKOUT_WYST] nvarchar(50) DEFAULT '', [zddout_vat] nvarchar(10),
    [nr_larty_klienta] nvarchar(50) DEFAULT '', [ILOSC_zwazona] decimal(19,4) DEFAULT 0, [ILOSC_zwazonaszt] decimal(19,4) DEFAULT 0, [zid_parti] int DEFAULT 0, [zddout_ilosc_braki] decimal(19,4) DEFAULT 0, [zkonh_id] int DEFAULT 0, [zdata_operacji] datetime DEFAULT GETDATE()
)
GO
CREATE TABLE [dbo].[DOK_PAR_POS] (
    [parid] int IDENTITY(1,1) PRIMARY KEY, [Stolik_Opis] nvarchar(100) DEFAULT '', [Kasa_id] int, [Sklep_id] int, [Odbiorca_id] int,
    [Odbiorca_id_rab] int, [Mag_id] int, [id_gr_prod] int, [stolik] int, [Stanowisko] int, [trybrd] int, [loginid] int,
    [cennik] nvarchar(50) DEFAULT '', [kolwydania] int DEFAULT 1
)
GO
CREATE TABLE [dbo].[DOK_PAR_POS_ZAWART] (
    [id_poz] int IDENTITY(1,1) PRIMARY KEY, [parid] int NOT NULL, [ZAW_kolejnosc] int DEFAULT 0, [ZDDOUT_ILOSC] decimal(19,4) DEFAULT 0,
    [zprod_nazwa] nvarchar(100), [zPROD_RODZAJ] nvarchar(20), [zSTVAT_ID] nvarchar(10), [zprod_kod] nvarchar(50), [PROD_ID] int,
    [zprod_numer] nvarchar(50), [ZPROD_KOD_EAN] nvarchar(50), [Zprod_jed] nvarchar(10), [Jed_sprz] nvarchar(10), [ZPROD_WAGA] decimal(19,4),
    [ZOKRES_PRZYDATNOSCI] int, [ZNazwaWKasie] nvarchar(100), [Zwazone] int, [ilosc_wds] decimal(19,4), [OPISPOZ] nvarchar(500) DEFAULT '',
    [Drukowano] int DEFAULT 0, [Storno] int DEFAULT 0, [ZDDOUT_CENA_N_BEZR] decimal(19,2) DEFAULT 0, [ZDDOUT_CENA_B_BEZR] decimal(19,2) DEFAULT 0,
    [ZAW_RABAT] decimal(19,2) DEFAULT 0, [ZDDOUT_CENA_N] decimal(19,2) DEFAULT 0, [ZDDOUT_CENA_B] decimal(19,2) DEFAULT 0,
    [ZAW_WARTOSC] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_N] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_B] decimal(19,2) DEFAULT 0,
    [zkolwydania] int DEFAULT 1, [data_wykonano] datetime, [Data_wydania] datetime
)
GO
CREATE TABLE [dbo].[Wydruki_Kolejka] (
    [id] int IDENTITY(1,1) PRIMARY KEY, [user_name] nvarchar(100), [mac] nvarchar(50), [ip] nvarchar(50), [idwagi] int, [wydruk] nvarchar(100), [ddout_id] int
)
GO
-- program variables (SYS_Setup_zm_*)
CREATE TABLE [dbo].[SETUP_ZM] ([nazwa] nvarchar(200) PRIMARY KEY, [Wartosc] nvarchar(max), [data_operacji] datetime)
GO
CREATE TABLE [dbo].[SETUP_ZM_DTA] ([nazwa] nvarchar(200) PRIMARY KEY, [Wartosc] datetime, [data_operacji] datetime)
GO
-- VAT rates and their letters on the fiscal printer
CREATE TABLE [dbo].[S_VAT_STAWKI] ([stvat_id] nvarchar(10) PRIMARY KEY, [w_drukarcefisk] nvarchar(5))
GO
-- invoices from the till
CREATE TABLE [dbo].[DOK_FAK] (
    [DDOUT_ID] int IDENTITY(1,1) PRIMARY KEY, [DDOUT_DATA_WYST] datetime, [DDOUT_DATA_SPRZ] datetime, [KONH_ID] int, [ID_SKLEPU] int,
    [STATUS_ID] int DEFAULT 0, [MAGAZYN_ID] int DEFAULT 0, [DDOUT_NUMER] nvarchar(50), [num_ndok] int, [fplat_nazwa_id] nvarchar(200),
    [id_trasy] int DEFAULT 0, [zmiany_nr] nvarchar(10) DEFAULT '', [zam_id] int DEFAULT 0, [zbiorcza] int DEFAULT 0, [id_grprod] int DEFAULT 0,
    [nr_wyjazdu] int DEFAULT 0, [kier_id] int DEFAULT 0, [DDOUT_TERMIN_ZAPLATY] datetime, [smz_id] int DEFAULT 0,
    [ddout_wart_vat] decimal(19,2) DEFAULT 0, [ddout_wart_n] decimal(19,2) DEFAULT 0,
    [vat23] decimal(19,2) DEFAULT 0, [n23] decimal(19,2) DEFAULT 0, [vat8] decimal(19,2) DEFAULT 0, [n8] decimal(19,2) DEFAULT 0,
    [vat5] decimal(19,2) DEFAULT 0, [n5] decimal(19,2) DEFAULT 0, [wart_kp] decimal(19,2) DEFAULT 0, [wart_dd] decimal(19,2) DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_FAK_ZAWART] (
    [COUNTT] int IDENTITY(1,1) PRIMARY KEY, [DDOUT_ID] int, [PROD_ID] int, [id_poz] int, [nr_pozycji] nvarchar(100), [NAZWA_ASORT] nvarchar(200),
    [ZDDOUT_CENA_N] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_N] decimal(19,2) DEFAULT 0, [ZDDOUT_CENA_B] decimal(19,2) DEFAULT 0,
    [ZDDOUT_WART_B] decimal(19,2) DEFAULT 0, [ZDDOUT_ILOSC] decimal(19,4) DEFAULT 0, [ilosc_na_magazyn] decimal(19,4) DEFAULT 0, [zddout_vat] nvarchar(10), [ILOSC_zwazona] decimal(19,4) DEFAULT 0, [ILOSC_zwazonaszt] decimal(19,4) DEFAULT 0, [zid_parti] int DEFAULT 0, [zddout_ilosc_braki] decimal(19,4) DEFAULT 0, [zkonh_id] int DEFAULT 0, [zdata_operacji] datetime DEFAULT GETDATE()
)
GO
-- places and tables of a restaurant
CREATE TABLE [dbo].[S_Lokalizacje] ([Nazwa] nvarchar(100) PRIMARY KEY, [Active] int DEFAULT -1)
GO
CREATE TABLE [dbo].[S_Stoliki] ([Nazwa] nvarchar(100), [Lokalizacja] nvarchar(100), [Active] int DEFAULT -1)
GO
-- loyalty cards and their limits per day, week and month
CREATE TABLE [dbo].[Karty_lojalnosciowe] (
    [id_kartyl] int IDENTITY(1,1) PRIMARY KEY, [ean] nvarchar(50), [NazwiskoiImie] nvarchar(200), [active] int DEFAULT -1,
    [Limit1Kw] decimal(19,2) DEFAULT 0, [Limit7Kw] decimal(19,2) DEFAULT 0, [Limit30Kw] decimal(19,2) DEFAULT 0
)
GO
-- customers' orders, a quantity per delivery run (ilosc1..ilosc8)
CREATE TABLE [dbo].[DOK_ZAM] ([ZAM_ID] int IDENTITY(1,1) PRIMARY KEY, [KONH_ID] int, [DATA] datetime, [tryb] int DEFAULT 0, [id_grprod] int DEFAULT 0,
    [STATUS_ID] int DEFAULT 0, [czyswiateczne] int DEFAULT 0, [ZRODLO_IMPORTU] nvarchar(50) DEFAULT '', [OdbiorcaStr] nvarchar(200) DEFAULT '', [zdata_utworzenia] datetime DEFAULT GETDATE(), [data_potwierdzenia_przez_sklep] datetime)
GO
CREATE TABLE [dbo].[DOK_ZAM_ZAWART] (
    [countt] int IDENTITY(1,1) PRIMARY KEY, [ZAM_ID] int, [PROD_ID] int,
    [ilosc1] decimal(19,6) DEFAULT 0, [ilosc2] decimal(19,6) DEFAULT 0, [ilosc3] decimal(19,6) DEFAULT 0, [ilosc4] decimal(19,6) DEFAULT 0,
    [ilosc5] decimal(19,6) DEFAULT 0, [ilosc6] decimal(19,6) DEFAULT 0, [ilosc7] decimal(19,6) DEFAULT 0, [ilosc8] decimal(19,6) DEFAULT 0, [ilosc9] decimal(19,6) DEFAULT 0,
    [id_poz] int DEFAULT 0, [wyjazd] int DEFAULT 0, [ilosc_wds] decimal(19,6) DEFAULT 0, [zlogin_id] int DEFAULT 0, [zdata_operacji] datetime DEFAULT GETDATE(), [DDOUT_ID] int DEFAULT 0
)
GO
-- routes and the drivers on them per day and run
CREATE TABLE [dbo].[S_trasyzam] ([ID_KierTr] int IDENTITY(1,1) PRIMARY KEY, [ID_TRASY] int, [NAZWA_TRASY] nvarchar(50), [active] int DEFAULT -1)
GO
CREATE TABLE [dbo].[trasy_dni] (
    [id_trasy] int, [ID_GRPROD] int DEFAULT 0, [data] datetime, [kier_id1] int DEFAULT 0, [kier_id2] int DEFAULT 0, [kier_id3] int DEFAULT 0,
    [kier_id4] int DEFAULT 0, [kier_id5] int DEFAULT 0, [kier_id6] int DEFAULT 0, [kier_id7] int DEFAULT 0, [kier_id8] int DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_ZAM_KIEROWCY] (
    [ZAM_ID] int, [wyjazd] int DEFAULT 0, [kier_id1] int DEFAULT 0, [kier_id2] int DEFAULT 0, [kier_id3] int DEFAULT 0, [kier_id4] int DEFAULT 0,
    [kier_id5] int DEFAULT 0, [kier_id6] int DEFAULT 0, [kier_id7] int DEFAULT 0, [kier_id8] int DEFAULT 0
)
GO
-- warehouse documents: issues (MW) and receipts (MP) of goods and baskets by route, deliveries (DD), issues (RW),
-- returns (DZ, PW), gifts (DAR), invoices in (FWE) and production (PRO, PRP, PRS, PZS),
-- transfers (MMZ), pro forma (ZPF), stocktaking (REI) and purchases (PZ, ZAK); all with the same head and lines
CREATE TABLE [dbo].[DOK_MW] (
    [DDOUT_ID] int IDENTITY(1,1) PRIMARY KEY, [DDOUT_DATA_WYST] datetime, [DDOUT_DATA_SPRZ] datetime, [data_mag] datetime, [data_operacji] datetime,
    [KONH_ID] int DEFAULT 0, [STATUS_ID] int DEFAULT 0, [MAGAZYN_ID] int DEFAULT 0, [ID_GRPROD] int DEFAULT 0, [id_sklepu] int DEFAULT 0,
    [id_trasy] int DEFAULT 0, [Kier_ID] int DEFAULT 0, [zmiany_nr] nvarchar(10) DEFAULT '', [smz_id] int DEFAULT 0, [mwp_id] int DEFAULT 0,
    [id_gk] nvarchar(20) DEFAULT '', [Nr_zm_prod] nvarchar(20) DEFAULT '', [DDOUT_NUMER] nvarchar(50), [num_ndok] int, [FAKOUT_WYST] nvarchar(100), [numer_dok_wis] nvarchar(50) DEFAULT '', [data_potwierdzenia_przez_sklep] datetime, [PodTypDokumentu] int DEFAULT 0,
    [RodzDok] int, [drukowano] int DEFAULT 0, [odbrutto] int DEFAULT 0, [rabat] decimal(19,2) DEFAULT 0, [b_rabat_n] decimal(19,2) DEFAULT 0,
    [b_rabat_v] decimal(19,2) DEFAULT 0, [ddout_wart_vat] decimal(19,2) DEFAULT 0, [ddout_wart_n] decimal(19,2) DEFAULT 0,
    [vat23] decimal(19,2) DEFAULT 0, [n23] decimal(19,2) DEFAULT 0, [vat8] decimal(19,2) DEFAULT 0, [n8] decimal(19,2) DEFAULT 0,
    [vat5] decimal(19,2) DEFAULT 0, [n5] decimal(19,2) DEFAULT 0, [n0] decimal(19,2) DEFAULT 0, [nnp] decimal(19,2) DEFAULT 0, [nzw] decimal(19,2) DEFAULT 0,
    [na_id_Magazynu] int DEFAULT 0, [na_id_sklepu] int DEFAULT 0, [na_id_GRProd] int DEFAULT 0, [id_lini] int DEFAULT 0, [id_dok_pzs] int DEFAULT 0, [id_dok_prs] int DEFAULT 0,
    [zam_id] int DEFAULT 0, [zbiorcza] int DEFAULT 0, [nr_wyjazdu] int DEFAULT 0, [fplat_nazwa_id] nvarchar(200) DEFAULT '', [DDOUT_TERMIN_ZAPLATY] datetime,
    [mozna_drukowac] datetime, [mozna_drukowac_drukowano] datetime, [komisja] nvarchar(100) DEFAULT '', [czy_czesciowa] int DEFAULT 0, [id_zpf] int DEFAULT 0,
    [komentarz] nvarchar(500) DEFAULT '', [data_utworzenia] datetime DEFAULT GETDATE(), [przyjecie_zamkniete] datetime, [UZNAJZASPAROWANY] int DEFAULT 0, [id_PZ] int DEFAULT 0,
    [opis] nvarchar(max) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0, [zbiorczy_id] int DEFAULT 0, [id_korfak] int DEFAULT 0, [czyswiateczne] int DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_MW_ZAWART] (
    [id_poz] int IDENTITY(1,1), [DDOUT_ID] int, [PROD_ID] int, [zddout_cena_n2] decimal(19,2) DEFAULT 0, [zddout_cena_b2] decimal(19,2) DEFAULT 0,
    [zOpisWybr] nvarchar(500) DEFAULT '', [ZDDOUT_ILOSC_BRAKI_unas] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_UTYLIZACJA] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_zwrotznadwyzki] decimal(19,4) DEFAULT 0,
    [ZDDOUT_ILOSC_NIEWROCILO] decimal(19,4) DEFAULT 0, [Zddout_ilosc_degustacje] decimal(19,4) DEFAULT 0, [Zddout_ilosc] decimal(19,4) DEFAULT 0,
    [ilosc_na_magazyn] decimal(19,4) DEFAULT 0, [ILOSC_zwazona] decimal(19,4) DEFAULT 0, [ILOSC_zwazonaszt] decimal(19,4) DEFAULT 0,
    [zddout_ilosc_braki] decimal(19,4) DEFAULT 0, [zid_parti] int DEFAULT 0, [zALOKACJA_ID] int DEFAULT 0, [zkonh_id] int DEFAULT 0,
    [zddout_cena_N_bezr] decimal(19,2) DEFAULT 0, [zddout_cena_B_bezr] decimal(19,2) DEFAULT 0, [RABAT_CEN] decimal(19,2) DEFAULT 0,
    [zddout_cena_N] decimal(19,2) DEFAULT 0, [zddout_cena_B] decimal(19,2) DEFAULT 0, [zddout_vat] nvarchar(10) DEFAULT '', [cenamag] decimal(19,2) DEFAULT 0,
    [ZDDOUT_WART_N] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_B] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_VAT] decimal(19,2) DEFAULT 0,
    [zdata_operacji] datetime DEFAULT GETDATE(), [zdata_utworzenia] datetime DEFAULT GETDATE(), [ile_kopi_wydruku_et] int DEFAULT 0,
    [zddout_ilosc_wybraki] decimal(19,4) DEFAULT 0, [tryb_kor] nvarchar(1) DEFAULT '', [Ilosc_stanfaktyczny] decimal(19,4) DEFAULT 0,
    [Nazwa_Asort] nvarchar(200) DEFAULT '', [WSP_PRZEL_WSP4] decimal(19,4) DEFAULT 1, [zkraj_pochodzenia] nvarchar(50) DEFAULT '', [ID_RECEPTURY] int DEFAULT 0, [zddout_ilosc_normatyw] decimal(19,4) DEFAULT 0,
    [ZDDOUT_WART_VAT_Odl] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_NETTO_ODL] decimal(19,2) DEFAULT 0,
    [zddout_ilosc_dowyd_mag] decimal(19,4) DEFAULT 0, [zean_wybrany] nvarchar(50) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_DAR] (
    [DDOUT_ID] int IDENTITY(1,1) PRIMARY KEY, [DDOUT_DATA_WYST] datetime, [DDOUT_DATA_SPRZ] datetime, [data_mag] datetime, [data_operacji] datetime,
    [KONH_ID] int DEFAULT 0, [STATUS_ID] int DEFAULT 0, [MAGAZYN_ID] int DEFAULT 0, [ID_GRPROD] int DEFAULT 0, [id_sklepu] int DEFAULT 0,
    [id_trasy] int DEFAULT 0, [Kier_ID] int DEFAULT 0, [zmiany_nr] nvarchar(10) DEFAULT '', [smz_id] int DEFAULT 0, [mwp_id] int DEFAULT 0,
    [id_gk] nvarchar(20) DEFAULT '', [Nr_zm_prod] nvarchar(20) DEFAULT '', [DDOUT_NUMER] nvarchar(50), [num_ndok] int, [FAKOUT_WYST] nvarchar(100), [numer_dok_wis] nvarchar(50) DEFAULT '', [data_potwierdzenia_przez_sklep] datetime, [PodTypDokumentu] int DEFAULT 0,
    [RodzDok] int, [drukowano] int DEFAULT 0, [odbrutto] int DEFAULT 0, [rabat] decimal(19,2) DEFAULT 0, [b_rabat_n] decimal(19,2) DEFAULT 0,
    [b_rabat_v] decimal(19,2) DEFAULT 0, [ddout_wart_vat] decimal(19,2) DEFAULT 0, [ddout_wart_n] decimal(19,2) DEFAULT 0,
    [vat23] decimal(19,2) DEFAULT 0, [n23] decimal(19,2) DEFAULT 0, [vat8] decimal(19,2) DEFAULT 0, [n8] decimal(19,2) DEFAULT 0,
    [vat5] decimal(19,2) DEFAULT 0, [n5] decimal(19,2) DEFAULT 0, [n0] decimal(19,2) DEFAULT 0, [nnp] decimal(19,2) DEFAULT 0, [nzw] decimal(19,2) DEFAULT 0,
    [na_id_Magazynu] int DEFAULT 0, [na_id_sklepu] int DEFAULT 0, [na_id_GRProd] int DEFAULT 0, [id_lini] int DEFAULT 0, [id_dok_pzs] int DEFAULT 0, [id_dok_prs] int DEFAULT 0,
    [zam_id] int DEFAULT 0, [zbiorcza] int DEFAULT 0, [nr_wyjazdu] int DEFAULT 0, [fplat_nazwa_id] nvarchar(200) DEFAULT '', [DDOUT_TERMIN_ZAPLATY] datetime,
    [mozna_drukowac] datetime, [mozna_drukowac_drukowano] datetime, [komisja] nvarchar(100) DEFAULT '', [czy_czesciowa] int DEFAULT 0, [id_zpf] int DEFAULT 0,
    [komentarz] nvarchar(500) DEFAULT '', [data_utworzenia] datetime DEFAULT GETDATE(), [przyjecie_zamkniete] datetime, [UZNAJZASPAROWANY] int DEFAULT 0, [id_PZ] int DEFAULT 0,
    [opis] nvarchar(max) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0, [zbiorczy_id] int DEFAULT 0, [id_korfak] int DEFAULT 0, [czyswiateczne] int DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_DAR_ZAWART] (
    [id_poz] int IDENTITY(1,1), [DDOUT_ID] int, [PROD_ID] int, [zddout_cena_n2] decimal(19,2) DEFAULT 0, [zddout_cena_b2] decimal(19,2) DEFAULT 0,
    [zOpisWybr] nvarchar(500) DEFAULT '', [ZDDOUT_ILOSC_BRAKI_unas] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_UTYLIZACJA] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_zwrotznadwyzki] decimal(19,4) DEFAULT 0,
    [ZDDOUT_ILOSC_NIEWROCILO] decimal(19,4) DEFAULT 0, [Zddout_ilosc_degustacje] decimal(19,4) DEFAULT 0, [Zddout_ilosc] decimal(19,4) DEFAULT 0,
    [ilosc_na_magazyn] decimal(19,4) DEFAULT 0, [ILOSC_zwazona] decimal(19,4) DEFAULT 0, [ILOSC_zwazonaszt] decimal(19,4) DEFAULT 0,
    [zddout_ilosc_braki] decimal(19,4) DEFAULT 0, [zid_parti] int DEFAULT 0, [zALOKACJA_ID] int DEFAULT 0, [zkonh_id] int DEFAULT 0,
    [zddout_cena_N_bezr] decimal(19,2) DEFAULT 0, [zddout_cena_B_bezr] decimal(19,2) DEFAULT 0, [RABAT_CEN] decimal(19,2) DEFAULT 0,
    [zddout_cena_N] decimal(19,2) DEFAULT 0, [zddout_cena_B] decimal(19,2) DEFAULT 0, [zddout_vat] nvarchar(10) DEFAULT '', [cenamag] decimal(19,2) DEFAULT 0,
    [ZDDOUT_WART_N] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_B] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_VAT] decimal(19,2) DEFAULT 0,
    [zdata_operacji] datetime DEFAULT GETDATE(), [zdata_utworzenia] datetime DEFAULT GETDATE(), [ile_kopi_wydruku_et] int DEFAULT 0,
    [zddout_ilosc_wybraki] decimal(19,4) DEFAULT 0, [tryb_kor] nvarchar(1) DEFAULT '', [Ilosc_stanfaktyczny] decimal(19,4) DEFAULT 0,
    [Nazwa_Asort] nvarchar(200) DEFAULT '', [WSP_PRZEL_WSP4] decimal(19,4) DEFAULT 1, [zkraj_pochodzenia] nvarchar(50) DEFAULT '', [ID_RECEPTURY] int DEFAULT 0, [zddout_ilosc_normatyw] decimal(19,4) DEFAULT 0,
    [ZDDOUT_WART_VAT_Odl] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_NETTO_ODL] decimal(19,2) DEFAULT 0,
    [zddout_ilosc_dowyd_mag] decimal(19,4) DEFAULT 0, [zean_wybrany] nvarchar(50) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_FWE] (
    [DDOUT_ID] int IDENTITY(1,1) PRIMARY KEY, [DDOUT_DATA_WYST] datetime, [DDOUT_DATA_SPRZ] datetime, [data_mag] datetime, [data_operacji] datetime,
    [KONH_ID] int DEFAULT 0, [STATUS_ID] int DEFAULT 0, [MAGAZYN_ID] int DEFAULT 0, [ID_GRPROD] int DEFAULT 0, [id_sklepu] int DEFAULT 0,
    [id_trasy] int DEFAULT 0, [Kier_ID] int DEFAULT 0, [zmiany_nr] nvarchar(10) DEFAULT '', [smz_id] int DEFAULT 0, [mwp_id] int DEFAULT 0,
    [id_gk] nvarchar(20) DEFAULT '', [Nr_zm_prod] nvarchar(20) DEFAULT '', [DDOUT_NUMER] nvarchar(50), [num_ndok] int, [FAKOUT_WYST] nvarchar(100), [numer_dok_wis] nvarchar(50) DEFAULT '', [data_potwierdzenia_przez_sklep] datetime, [PodTypDokumentu] int DEFAULT 0,
    [RodzDok] int, [drukowano] int DEFAULT 0, [odbrutto] int DEFAULT 0, [rabat] decimal(19,2) DEFAULT 0, [b_rabat_n] decimal(19,2) DEFAULT 0,
    [b_rabat_v] decimal(19,2) DEFAULT 0, [ddout_wart_vat] decimal(19,2) DEFAULT 0, [ddout_wart_n] decimal(19,2) DEFAULT 0,
    [vat23] decimal(19,2) DEFAULT 0, [n23] decimal(19,2) DEFAULT 0, [vat8] decimal(19,2) DEFAULT 0, [n8] decimal(19,2) DEFAULT 0,
    [vat5] decimal(19,2) DEFAULT 0, [n5] decimal(19,2) DEFAULT 0, [n0] decimal(19,2) DEFAULT 0, [nnp] decimal(19,2) DEFAULT 0, [nzw] decimal(19,2) DEFAULT 0,
    [na_id_Magazynu] int DEFAULT 0, [na_id_sklepu] int DEFAULT 0, [na_id_GRProd] int DEFAULT 0, [id_lini] int DEFAULT 0, [id_dok_pzs] int DEFAULT 0, [id_dok_prs] int DEFAULT 0,
    [zam_id] int DEFAULT 0, [zbiorcza] int DEFAULT 0, [nr_wyjazdu] int DEFAULT 0, [fplat_nazwa_id] nvarchar(200) DEFAULT '', [DDOUT_TERMIN_ZAPLATY] datetime,
    [mozna_drukowac] datetime, [mozna_drukowac_drukowano] datetime, [komisja] nvarchar(100) DEFAULT '', [czy_czesciowa] int DEFAULT 0, [id_zpf] int DEFAULT 0,
    [komentarz] nvarchar(500) DEFAULT '', [data_utworzenia] datetime DEFAULT GETDATE(), [przyjecie_zamkniete] datetime, [UZNAJZASPAROWANY] int DEFAULT 0, [id_PZ] int DEFAULT 0,
    [opis] nvarchar(max) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0, [zbiorczy_id] int DEFAULT 0, [id_korfak] int DEFAULT 0, [czyswiateczne] int DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_FWE_ZAWART] (
    [id_poz] int IDENTITY(1,1), [DDOUT_ID] int, [PROD_ID] int, [zddout_cena_n2] decimal(19,2) DEFAULT 0, [zddout_cena_b2] decimal(19,2) DEFAULT 0,
    [zOpisWybr] nvarchar(500) DEFAULT '', [ZDDOUT_ILOSC_BRAKI_unas] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_UTYLIZACJA] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_zwrotznadwyzki] decimal(19,4) DEFAULT 0,
    [ZDDOUT_ILOSC_NIEWROCILO] decimal(19,4) DEFAULT 0, [Zddout_ilosc_degustacje] decimal(19,4) DEFAULT 0, [Zddout_ilosc] decimal(19,4) DEFAULT 0,
    [ilosc_na_magazyn] decimal(19,4) DEFAULT 0, [ILOSC_zwazona] decimal(19,4) DEFAULT 0, [ILOSC_zwazonaszt] decimal(19,4) DEFAULT 0,
    [zddout_ilosc_braki] decimal(19,4) DEFAULT 0, [zid_parti] int DEFAULT 0, [zALOKACJA_ID] int DEFAULT 0, [zkonh_id] int DEFAULT 0,
    [zddout_cena_N_bezr] decimal(19,2) DEFAULT 0, [zddout_cena_B_bezr] decimal(19,2) DEFAULT 0, [RABAT_CEN] decimal(19,2) DEFAULT 0,
    [zddout_cena_N] decimal(19,2) DEFAULT 0, [zddout_cena_B] decimal(19,2) DEFAULT 0, [zddout_vat] nvarchar(10) DEFAULT '', [cenamag] decimal(19,2) DEFAULT 0,
    [ZDDOUT_WART_N] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_B] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_VAT] decimal(19,2) DEFAULT 0,
    [zdata_operacji] datetime DEFAULT GETDATE(), [zdata_utworzenia] datetime DEFAULT GETDATE(), [ile_kopi_wydruku_et] int DEFAULT 0,
    [zddout_ilosc_wybraki] decimal(19,4) DEFAULT 0, [tryb_kor] nvarchar(1) DEFAULT '', [Ilosc_stanfaktyczny] decimal(19,4) DEFAULT 0,
    [Nazwa_Asort] nvarchar(200) DEFAULT '', [WSP_PRZEL_WSP4] decimal(19,4) DEFAULT 1, [zkraj_pochodzenia] nvarchar(50) DEFAULT '', [ID_RECEPTURY] int DEFAULT 0, [zddout_ilosc_normatyw] decimal(19,4) DEFAULT 0,
    [ZDDOUT_WART_VAT_Odl] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_NETTO_ODL] decimal(19,2) DEFAULT 0,
    [zddout_ilosc_dowyd_mag] decimal(19,4) DEFAULT 0, [zean_wybrany] nvarchar(50) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_PRO] (
    [DDOUT_ID] int IDENTITY(1,1) PRIMARY KEY, [DDOUT_DATA_WYST] datetime, [DDOUT_DATA_SPRZ] datetime, [data_mag] datetime, [data_operacji] datetime,
    [KONH_ID] int DEFAULT 0, [STATUS_ID] int DEFAULT 0, [MAGAZYN_ID] int DEFAULT 0, [ID_GRPROD] int DEFAULT 0, [id_sklepu] int DEFAULT 0,
    [id_trasy] int DEFAULT 0, [Kier_ID] int DEFAULT 0, [zmiany_nr] nvarchar(10) DEFAULT '', [smz_id] int DEFAULT 0, [mwp_id] int DEFAULT 0,
    [id_gk] nvarchar(20) DEFAULT '', [Nr_zm_prod] nvarchar(20) DEFAULT '', [DDOUT_NUMER] nvarchar(50), [num_ndok] int, [FAKOUT_WYST] nvarchar(100), [numer_dok_wis] nvarchar(50) DEFAULT '', [data_potwierdzenia_przez_sklep] datetime, [PodTypDokumentu] int DEFAULT 0,
    [RodzDok] int, [drukowano] int DEFAULT 0, [odbrutto] int DEFAULT 0, [rabat] decimal(19,2) DEFAULT 0, [b_rabat_n] decimal(19,2) DEFAULT 0,
    [b_rabat_v] decimal(19,2) DEFAULT 0, [ddout_wart_vat] decimal(19,2) DEFAULT 0, [ddout_wart_n] decimal(19,2) DEFAULT 0,
    [vat23] decimal(19,2) DEFAULT 0, [n23] decimal(19,2) DEFAULT 0, [vat8] decimal(19,2) DEFAULT 0, [n8] decimal(19,2) DEFAULT 0,
    [vat5] decimal(19,2) DEFAULT 0, [n5] decimal(19,2) DEFAULT 0, [n0] decimal(19,2) DEFAULT 0, [nnp] decimal(19,2) DEFAULT 0, [nzw] decimal(19,2) DEFAULT 0,
    [na_id_Magazynu] int DEFAULT 0, [na_id_sklepu] int DEFAULT 0, [na_id_GRProd] int DEFAULT 0, [id_lini] int DEFAULT 0, [id_dok_pzs] int DEFAULT 0, [id_dok_prs] int DEFAULT 0,
    [zam_id] int DEFAULT 0, [zbiorcza] int DEFAULT 0, [nr_wyjazdu] int DEFAULT 0, [fplat_nazwa_id] nvarchar(200) DEFAULT '', [DDOUT_TERMIN_ZAPLATY] datetime,
    [mozna_drukowac] datetime, [mozna_drukowac_drukowano] datetime, [komisja] nvarchar(100) DEFAULT '', [czy_czesciowa] int DEFAULT 0, [id_zpf] int DEFAULT 0,
    [komentarz] nvarchar(500) DEFAULT '', [data_utworzenia] datetime DEFAULT GETDATE(), [przyjecie_zamkniete] datetime, [UZNAJZASPAROWANY] int DEFAULT 0, [id_PZ] int DEFAULT 0,
    [opis] nvarchar(max) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0, [zbiorczy_id] int DEFAULT 0, [id_korfak] int DEFAULT 0, [czyswiateczne] int DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_PRO_ZAWART] (
    [id_poz] int IDENTITY(1,1), [DDOUT_ID] int, [PROD_ID] int, [zddout_cena_n2] decimal(19,2) DEFAULT 0, [zddout_cena_b2] decimal(19,2) DEFAULT 0,
    [zOpisWybr] nvarchar(500) DEFAULT '', [ZDDOUT_ILOSC_BRAKI_unas] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_UTYLIZACJA] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_zwrotznadwyzki] decimal(19,4) DEFAULT 0,
    [ZDDOUT_ILOSC_NIEWROCILO] decimal(19,4) DEFAULT 0, [Zddout_ilosc_degustacje] decimal(19,4) DEFAULT 0, [Zddout_ilosc] decimal(19,4) DEFAULT 0,
    [ilosc_na_magazyn] decimal(19,4) DEFAULT 0, [ILOSC_zwazona] decimal(19,4) DEFAULT 0, [ILOSC_zwazonaszt] decimal(19,4) DEFAULT 0,
    [zddout_ilosc_braki] decimal(19,4) DEFAULT 0, [zid_parti] int DEFAULT 0, [zALOKACJA_ID] int DEFAULT 0, [zkonh_id] int DEFAULT 0,
    [zddout_cena_N_bezr] decimal(19,2) DEFAULT 0, [zddout_cena_B_bezr] decimal(19,2) DEFAULT 0, [RABAT_CEN] decimal(19,2) DEFAULT 0,
    [zddout_cena_N] decimal(19,2) DEFAULT 0, [zddout_cena_B] decimal(19,2) DEFAULT 0, [zddout_vat] nvarchar(10) DEFAULT '', [cenamag] decimal(19,2) DEFAULT 0,
    [ZDDOUT_WART_N] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_B] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_VAT] decimal(19,2) DEFAULT 0,
    [zdata_operacji] datetime DEFAULT GETDATE(), [zdata_utworzenia] datetime DEFAULT GETDATE(), [ile_kopi_wydruku_et] int DEFAULT 0,
    [zddout_ilosc_wybraki] decimal(19,4) DEFAULT 0, [tryb_kor] nvarchar(1) DEFAULT '', [Ilosc_stanfaktyczny] decimal(19,4) DEFAULT 0,
    [Nazwa_Asort] nvarchar(200) DEFAULT '', [WSP_PRZEL_WSP4] decimal(19,4) DEFAULT 1, [zkraj_pochodzenia] nvarchar(50) DEFAULT '', [ID_RECEPTURY] int DEFAULT 0, [zddout_ilosc_normatyw] decimal(19,4) DEFAULT 0,
    [ZDDOUT_WART_VAT_Odl] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_NETTO_ODL] decimal(19,2) DEFAULT 0,
    [zddout_ilosc_dowyd_mag] decimal(19,4) DEFAULT 0, [zean_wybrany] nvarchar(50) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_PRP] (
    [DDOUT_ID] int IDENTITY(1,1) PRIMARY KEY, [DDOUT_DATA_WYST] datetime, [DDOUT_DATA_SPRZ] datetime, [data_mag] datetime, [data_operacji] datetime,
    [KONH_ID] int DEFAULT 0, [STATUS_ID] int DEFAULT 0, [MAGAZYN_ID] int DEFAULT 0, [ID_GRPROD] int DEFAULT 0, [id_sklepu] int DEFAULT 0,
    [id_trasy] int DEFAULT 0, [Kier_ID] int DEFAULT 0, [zmiany_nr] nvarchar(10) DEFAULT '', [smz_id] int DEFAULT 0, [mwp_id] int DEFAULT 0,
    [id_gk] nvarchar(20) DEFAULT '', [Nr_zm_prod] nvarchar(20) DEFAULT '', [DDOUT_NUMER] nvarchar(50), [num_ndok] int, [FAKOUT_WYST] nvarchar(100), [numer_dok_wis] nvarchar(50) DEFAULT '', [data_potwierdzenia_przez_sklep] datetime, [PodTypDokumentu] int DEFAULT 0,
    [RodzDok] int, [drukowano] int DEFAULT 0, [odbrutto] int DEFAULT 0, [rabat] decimal(19,2) DEFAULT 0, [b_rabat_n] decimal(19,2) DEFAULT 0,
    [b_rabat_v] decimal(19,2) DEFAULT 0, [ddout_wart_vat] decimal(19,2) DEFAULT 0, [ddout_wart_n] decimal(19,2) DEFAULT 0,
    [vat23] decimal(19,2) DEFAULT 0, [n23] decimal(19,2) DEFAULT 0, [vat8] decimal(19,2) DEFAULT 0, [n8] decimal(19,2) DEFAULT 0,
    [vat5] decimal(19,2) DEFAULT 0, [n5] decimal(19,2) DEFAULT 0, [n0] decimal(19,2) DEFAULT 0, [nnp] decimal(19,2) DEFAULT 0, [nzw] decimal(19,2) DEFAULT 0,
    [na_id_Magazynu] int DEFAULT 0, [na_id_sklepu] int DEFAULT 0, [na_id_GRProd] int DEFAULT 0, [id_lini] int DEFAULT 0, [id_dok_pzs] int DEFAULT 0, [id_dok_prs] int DEFAULT 0,
    [zam_id] int DEFAULT 0, [zbiorcza] int DEFAULT 0, [nr_wyjazdu] int DEFAULT 0, [fplat_nazwa_id] nvarchar(200) DEFAULT '', [DDOUT_TERMIN_ZAPLATY] datetime,
    [mozna_drukowac] datetime, [mozna_drukowac_drukowano] datetime, [komisja] nvarchar(100) DEFAULT '', [czy_czesciowa] int DEFAULT 0, [id_zpf] int DEFAULT 0,
    [komentarz] nvarchar(500) DEFAULT '', [data_utworzenia] datetime DEFAULT GETDATE(), [przyjecie_zamkniete] datetime, [UZNAJZASPAROWANY] int DEFAULT 0, [id_PZ] int DEFAULT 0,
    [opis] nvarchar(max) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0, [zbiorczy_id] int DEFAULT 0, [id_korfak] int DEFAULT 0, [czyswiateczne] int DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_PRP_ZAWART] (
    [id_poz] int IDENTITY(1,1), [DDOUT_ID] int, [PROD_ID] int, [zddout_cena_n2] decimal(19,2) DEFAULT 0, [zddout_cena_b2] decimal(19,2) DEFAULT 0,
    [zOpisWybr] nvarchar(500) DEFAULT '', [ZDDOUT_ILOSC_BRAKI_unas] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_UTYLIZACJA] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_zwrotznadwyzki] decimal(19,4) DEFAULT 0,
    [ZDDOUT_ILOSC_NIEWROCILO] decimal(19,4) DEFAULT 0, [Zddout_ilosc_degustacje] decimal(19,4) DEFAULT 0, [Zddout_ilosc] decimal(19,4) DEFAULT 0,
    [ilosc_na_magazyn] decimal(19,4) DEFAULT 0, [ILOSC_zwazona] decimal(19,4) DEFAULT 0, [ILOSC_zwazonaszt] decimal(19,4) DEFAULT 0,
    [zddout_ilosc_braki] decimal(19,4) DEFAULT 0, [zid_parti] int DEFAULT 0, [zALOKACJA_ID] int DEFAULT 0, [zkonh_id] int DEFAULT 0,
    [zddout_cena_N_bezr] decimal(19,2) DEFAULT 0, [zddout_cena_B_bezr] decimal(19,2) DEFAULT 0, [RABAT_CEN] decimal(19,2) DEFAULT 0,
    [zddout_cena_N] decimal(19,2) DEFAULT 0, [zddout_cena_B] decimal(19,2) DEFAULT 0, [zddout_vat] nvarchar(10) DEFAULT '', [cenamag] decimal(19,2) DEFAULT 0,
    [ZDDOUT_WART_N] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_B] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_VAT] decimal(19,2) DEFAULT 0,
    [zdata_operacji] datetime DEFAULT GETDATE(), [zdata_utworzenia] datetime DEFAULT GETDATE(), [ile_kopi_wydruku_et] int DEFAULT 0,
    [zddout_ilosc_wybraki] decimal(19,4) DEFAULT 0, [tryb_kor] nvarchar(1) DEFAULT '', [Ilosc_stanfaktyczny] decimal(19,4) DEFAULT 0,
    [Nazwa_Asort] nvarchar(200) DEFAULT '', [WSP_PRZEL_WSP4] decimal(19,4) DEFAULT 1, [zkraj_pochodzenia] nvarchar(50) DEFAULT '', [ID_RECEPTURY] int DEFAULT 0, [zddout_ilosc_normatyw] decimal(19,4) DEFAULT 0,
    [ZDDOUT_WART_VAT_Odl] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_NETTO_ODL] decimal(19,2) DEFAULT 0,
    [zddout_ilosc_dowyd_mag] decimal(19,4) DEFAULT 0, [zean_wybrany] nvarchar(50) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_PRS] (
    [DDOUT_ID] int IDENTITY(1,1) PRIMARY KEY, [DDOUT_DATA_WYST] datetime, [DDOUT_DATA_SPRZ] datetime, [data_mag] datetime, [data_operacji] datetime,
    [KONH_ID] int DEFAULT 0, [STATUS_ID] int DEFAULT 0, [MAGAZYN_ID] int DEFAULT 0, [ID_GRPROD] int DEFAULT 0, [id_sklepu] int DEFAULT 0,
    [id_trasy] int DEFAULT 0, [Kier_ID] int DEFAULT 0, [zmiany_nr] nvarchar(10) DEFAULT '', [smz_id] int DEFAULT 0, [mwp_id] int DEFAULT 0,
    [id_gk] nvarchar(20) DEFAULT '', [Nr_zm_prod] nvarchar(20) DEFAULT '', [DDOUT_NUMER] nvarchar(50), [num_ndok] int, [FAKOUT_WYST] nvarchar(100), [numer_dok_wis] nvarchar(50) DEFAULT '', [data_potwierdzenia_przez_sklep] datetime, [PodTypDokumentu] int DEFAULT 0,
    [RodzDok] int, [drukowano] int DEFAULT 0, [odbrutto] int DEFAULT 0, [rabat] decimal(19,2) DEFAULT 0, [b_rabat_n] decimal(19,2) DEFAULT 0,
    [b_rabat_v] decimal(19,2) DEFAULT 0, [ddout_wart_vat] decimal(19,2) DEFAULT 0, [ddout_wart_n] decimal(19,2) DEFAULT 0,
    [vat23] decimal(19,2) DEFAULT 0, [n23] decimal(19,2) DEFAULT 0, [vat8] decimal(19,2) DEFAULT 0, [n8] decimal(19,2) DEFAULT 0,
    [vat5] decimal(19,2) DEFAULT 0, [n5] decimal(19,2) DEFAULT 0, [n0] decimal(19,2) DEFAULT 0, [nnp] decimal(19,2) DEFAULT 0, [nzw] decimal(19,2) DEFAULT 0,
    [na_id_Magazynu] int DEFAULT 0, [na_id_sklepu] int DEFAULT 0, [na_id_GRProd] int DEFAULT 0, [id_lini] int DEFAULT 0, [id_dok_pzs] int DEFAULT 0, [id_dok_prs] int DEFAULT 0,
    [zam_id] int DEFAULT 0, [zbiorcza] int DEFAULT 0, [nr_wyjazdu] int DEFAULT 0, [fplat_nazwa_id] nvarchar(200) DEFAULT '', [DDOUT_TERMIN_ZAPLATY] datetime,
    [mozna_drukowac] datetime, [mozna_drukowac_drukowano] datetime, [komisja] nvarchar(100) DEFAULT '', [czy_czesciowa] int DEFAULT 0, [id_zpf] int DEFAULT 0,
    [komentarz] nvarchar(500) DEFAULT '', [data_utworzenia] datetime DEFAULT GETDATE(), [przyjecie_zamkniete] datetime, [UZNAJZASPAROWANY] int DEFAULT 0, [id_PZ] int DEFAULT 0,
    [opis] nvarchar(max) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0, [zbiorczy_id] int DEFAULT 0, [id_korfak] int DEFAULT 0, [czyswiateczne] int DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_PRS_ZAWART] (
    [id_poz] int IDENTITY(1,1), [DDOUT_ID] int, [PROD_ID] int, [zddout_cena_n2] decimal(19,2) DEFAULT 0, [zddout_cena_b2] decimal(19,2) DEFAULT 0,
    [zOpisWybr] nvarchar(500) DEFAULT '', [ZDDOUT_ILOSC_BRAKI_unas] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_UTYLIZACJA] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_zwrotznadwyzki] decimal(19,4) DEFAULT 0,
    [ZDDOUT_ILOSC_NIEWROCILO] decimal(19,4) DEFAULT 0, [Zddout_ilosc_degustacje] decimal(19,4) DEFAULT 0, [Zddout_ilosc] decimal(19,4) DEFAULT 0,
    [ilosc_na_magazyn] decimal(19,4) DEFAULT 0, [ILOSC_zwazona] decimal(19,4) DEFAULT 0, [ILOSC_zwazonaszt] decimal(19,4) DEFAULT 0,
    [zddout_ilosc_braki] decimal(19,4) DEFAULT 0, [zid_parti] int DEFAULT 0, [zALOKACJA_ID] int DEFAULT 0, [zkonh_id] int DEFAULT 0,
    [zddout_cena_N_bezr] decimal(19,2) DEFAULT 0, [zddout_cena_B_bezr] decimal(19,2) DEFAULT 0, [RABAT_CEN] decimal(19,2) DEFAULT 0,
    [zddout_cena_N] decimal(19,2) DEFAULT 0, [zddout_cena_B] decimal(19,2) DEFAULT 0, [zddout_vat] nvarchar(10) DEFAULT '', [cenamag] decimal(19,2) DEFAULT 0,
    [ZDDOUT_WART_N] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_B] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_VAT] decimal(19,2) DEFAULT 0,
    [zdata_operacji] datetime DEFAULT GETDATE(), [zdata_utworzenia] datetime DEFAULT GETDATE(), [ile_kopi_wydruku_et] int DEFAULT 0,
    [zddout_ilosc_wybraki] decimal(19,4) DEFAULT 0, [tryb_kor] nvarchar(1) DEFAULT '', [Ilosc_stanfaktyczny] decimal(19,4) DEFAULT 0,
    [Nazwa_Asort] nvarchar(200) DEFAULT '', [WSP_PRZEL_WSP4] decimal(19,4) DEFAULT 1, [zkraj_pochodzenia] nvarchar(50) DEFAULT '', [ID_RECEPTURY] int DEFAULT 0, [zddout_ilosc_normatyw] decimal(19,4) DEFAULT 0,
    [ZDDOUT_WART_VAT_Odl] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_NETTO_ODL] decimal(19,2) DEFAULT 0,
    [zddout_ilosc_dowyd_mag] decimal(19,4) DEFAULT 0, [zean_wybrany] nvarchar(50) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_PZS] (
    [DDOUT_ID] int IDENTITY(1,1) PRIMARY KEY, [DDOUT_DATA_WYST] datetime, [DDOUT_DATA_SPRZ] datetime, [data_mag] datetime, [data_operacji] datetime,
    [KONH_ID] int DEFAULT 0, [STATUS_ID] int DEFAULT 0, [MAGAZYN_ID] int DEFAULT 0, [ID_GRPROD] int DEFAULT 0, [id_sklepu] int DEFAULT 0,
    [id_trasy] int DEFAULT 0, [Kier_ID] int DEFAULT 0, [zmiany_nr] nvarchar(10) DEFAULT '', [smz_id] int DEFAULT 0, [mwp_id] int DEFAULT 0,
    [id_gk] nvarchar(20) DEFAULT '', [Nr_zm_prod] nvarchar(20) DEFAULT '', [DDOUT_NUMER] nvarchar(50), [num_ndok] int, [FAKOUT_WYST] nvarchar(100), [numer_dok_wis] nvarchar(50) DEFAULT '', [data_potwierdzenia_przez_sklep] datetime, [PodTypDokumentu] int DEFAULT 0,
    [RodzDok] int, [drukowano] int DEFAULT 0, [odbrutto] int DEFAULT 0, [rabat] decimal(19,2) DEFAULT 0, [b_rabat_n] decimal(19,2) DEFAULT 0,
    [b_rabat_v] decimal(19,2) DEFAULT 0, [ddout_wart_vat] decimal(19,2) DEFAULT 0, [ddout_wart_n] decimal(19,2) DEFAULT 0,
    [vat23] decimal(19,2) DEFAULT 0, [n23] decimal(19,2) DEFAULT 0, [vat8] decimal(19,2) DEFAULT 0, [n8] decimal(19,2) DEFAULT 0,
    [vat5] decimal(19,2) DEFAULT 0, [n5] decimal(19,2) DEFAULT 0, [n0] decimal(19,2) DEFAULT 0, [nnp] decimal(19,2) DEFAULT 0, [nzw] decimal(19,2) DEFAULT 0,
    [na_id_Magazynu] int DEFAULT 0, [na_id_sklepu] int DEFAULT 0, [na_id_GRProd] int DEFAULT 0, [id_lini] int DEFAULT 0, [id_dok_pzs] int DEFAULT 0, [id_dok_prs] int DEFAULT 0,
    [zam_id] int DEFAULT 0, [zbiorcza] int DEFAULT 0, [nr_wyjazdu] int DEFAULT 0, [fplat_nazwa_id] nvarchar(200) DEFAULT '', [DDOUT_TERMIN_ZAPLATY] datetime,
    [mozna_drukowac] datetime, [mozna_drukowac_drukowano] datetime, [komisja] nvarchar(100) DEFAULT '', [czy_czesciowa] int DEFAULT 0, [id_zpf] int DEFAULT 0,
    [komentarz] nvarchar(500) DEFAULT '', [data_utworzenia] datetime DEFAULT GETDATE(), [przyjecie_zamkniete] datetime, [UZNAJZASPAROWANY] int DEFAULT 0, [id_PZ] int DEFAULT 0,
    [opis] nvarchar(max) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0, [zbiorczy_id] int DEFAULT 0, [id_korfak] int DEFAULT 0, [czyswiateczne] int DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_PZS_ZAWART] (
    [id_poz] int IDENTITY(1,1), [DDOUT_ID] int, [PROD_ID] int, [zddout_cena_n2] decimal(19,2) DEFAULT 0, [zddout_cena_b2] decimal(19,2) DEFAULT 0,
    [zOpisWybr] nvarchar(500) DEFAULT '', [ZDDOUT_ILOSC_BRAKI_unas] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_UTYLIZACJA] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_zwrotznadwyzki] decimal(19,4) DEFAULT 0,
    [ZDDOUT_ILOSC_NIEWROCILO] decimal(19,4) DEFAULT 0, [Zddout_ilosc_degustacje] decimal(19,4) DEFAULT 0, [Zddout_ilosc] decimal(19,4) DEFAULT 0,
    [ilosc_na_magazyn] decimal(19,4) DEFAULT 0, [ILOSC_zwazona] decimal(19,4) DEFAULT 0, [ILOSC_zwazonaszt] decimal(19,4) DEFAULT 0,
    [zddout_ilosc_braki] decimal(19,4) DEFAULT 0, [zid_parti] int DEFAULT 0, [zALOKACJA_ID] int DEFAULT 0, [zkonh_id] int DEFAULT 0,
    [zddout_cena_N_bezr] decimal(19,2) DEFAULT 0, [zddout_cena_B_bezr] decimal(19,2) DEFAULT 0, [RABAT_CEN] decimal(19,2) DEFAULT 0,
    [zddout_cena_N] decimal(19,2) DEFAULT 0, [zddout_cena_B] decimal(19,2) DEFAULT 0, [zddout_vat] nvarchar(10) DEFAULT '', [cenamag] decimal(19,2) DEFAULT 0,
    [ZDDOUT_WART_N] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_B] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_VAT] decimal(19,2) DEFAULT 0,
    [zdata_operacji] datetime DEFAULT GETDATE(), [zdata_utworzenia] datetime DEFAULT GETDATE(), [ile_kopi_wydruku_et] int DEFAULT 0,
    [zddout_ilosc_wybraki] decimal(19,4) DEFAULT 0, [tryb_kor] nvarchar(1) DEFAULT '', [Ilosc_stanfaktyczny] decimal(19,4) DEFAULT 0,
    [Nazwa_Asort] nvarchar(200) DEFAULT '', [WSP_PRZEL_WSP4] decimal(19,4) DEFAULT 1, [zkraj_pochodzenia] nvarchar(50) DEFAULT '', [ID_RECEPTURY] int DEFAULT 0, [zddout_ilosc_normatyw] decimal(19,4) DEFAULT 0,
    [ZDDOUT_WART_VAT_Odl] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_NETTO_ODL] decimal(19,2) DEFAULT 0,
    [zddout_ilosc_dowyd_mag] decimal(19,4) DEFAULT 0, [zean_wybrany] nvarchar(50) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_MMZ] (
    [DDOUT_ID] int IDENTITY(1,1) PRIMARY KEY, [DDOUT_DATA_WYST] datetime, [DDOUT_DATA_SPRZ] datetime, [data_mag] datetime, [data_operacji] datetime,
    [KONH_ID] int DEFAULT 0, [STATUS_ID] int DEFAULT 0, [MAGAZYN_ID] int DEFAULT 0, [ID_GRPROD] int DEFAULT 0, [id_sklepu] int DEFAULT 0,
    [id_trasy] int DEFAULT 0, [Kier_ID] int DEFAULT 0, [zmiany_nr] nvarchar(10) DEFAULT '', [smz_id] int DEFAULT 0, [mwp_id] int DEFAULT 0,
    [id_gk] nvarchar(20) DEFAULT '', [Nr_zm_prod] nvarchar(20) DEFAULT '', [DDOUT_NUMER] nvarchar(50), [num_ndok] int, [FAKOUT_WYST] nvarchar(100), [numer_dok_wis] nvarchar(50) DEFAULT '', [data_potwierdzenia_przez_sklep] datetime, [PodTypDokumentu] int DEFAULT 0,
    [RodzDok] int, [drukowano] int DEFAULT 0, [odbrutto] int DEFAULT 0, [rabat] decimal(19,2) DEFAULT 0, [b_rabat_n] decimal(19,2) DEFAULT 0,
    [b_rabat_v] decimal(19,2) DEFAULT 0, [ddout_wart_vat] decimal(19,2) DEFAULT 0, [ddout_wart_n] decimal(19,2) DEFAULT 0,
    [vat23] decimal(19,2) DEFAULT 0, [n23] decimal(19,2) DEFAULT 0, [vat8] decimal(19,2) DEFAULT 0, [n8] decimal(19,2) DEFAULT 0,
    [vat5] decimal(19,2) DEFAULT 0, [n5] decimal(19,2) DEFAULT 0, [n0] decimal(19,2) DEFAULT 0, [nnp] decimal(19,2) DEFAULT 0, [nzw] decimal(19,2) DEFAULT 0,
    [na_id_Magazynu] int DEFAULT 0, [na_id_sklepu] int DEFAULT 0, [na_id_GRProd] int DEFAULT 0, [id_lini] int DEFAULT 0, [id_dok_pzs] int DEFAULT 0, [id_dok_prs] int DEFAULT 0,
    [zam_id] int DEFAULT 0, [zbiorcza] int DEFAULT 0, [nr_wyjazdu] int DEFAULT 0, [fplat_nazwa_id] nvarchar(200) DEFAULT '', [DDOUT_TERMIN_ZAPLATY] datetime,
    [mozna_drukowac] datetime, [mozna_drukowac_drukowano] datetime, [komisja] nvarchar(100) DEFAULT '', [czy_czesciowa] int DEFAULT 0, [id_zpf] int DEFAULT 0,
    [komentarz] nvarchar(500) DEFAULT '', [data_utworzenia] datetime DEFAULT GETDATE(), [przyjecie_zamkniete] datetime, [UZNAJZASPAROWANY] int DEFAULT 0, [id_PZ] int DEFAULT 0,
    [opis] nvarchar(max) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0, [zbiorczy_id] int DEFAULT 0, [id_korfak] int DEFAULT 0, [czyswiateczne] int DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_MMZ_ZAWART] (
    [id_poz] int IDENTITY(1,1), [DDOUT_ID] int, [PROD_ID] int, [zddout_cena_n2] decimal(19,2) DEFAULT 0, [zddout_cena_b2] decimal(19,2) DEFAULT 0,
    [zOpisWybr] nvarchar(500) DEFAULT '', [ZDDOUT_ILOSC_BRAKI_unas] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_UTYLIZACJA] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_zwrotznadwyzki] decimal(19,4) DEFAULT 0,
    [ZDDOUT_ILOSC_NIEWROCILO] decimal(19,4) DEFAULT 0, [Zddout_ilosc_degustacje] decimal(19,4) DEFAULT 0, [Zddout_ilosc] decimal(19,4) DEFAULT 0,
    [ilosc_na_magazyn] decimal(19,4) DEFAULT 0, [ILOSC_zwazona] decimal(19,4) DEFAULT 0, [ILOSC_zwazonaszt] decimal(19,4) DEFAULT 0,
    [zddout_ilosc_braki] decimal(19,4) DEFAULT 0, [zid_parti] int DEFAULT 0, [zALOKACJA_ID] int DEFAULT 0, [zkonh_id] int DEFAULT 0,
    [zddout_cena_N_bezr] decimal(19,2) DEFAULT 0, [zddout_cena_B_bezr] decimal(19,2) DEFAULT 0, [RABAT_CEN] decimal(19,2) DEFAULT 0,
    [zddout_cena_N] decimal(19,2) DEFAULT 0, [zddout_cena_B] decimal(19,2) DEFAULT 0, [zddout_vat] nvarchar(10) DEFAULT '', [cenamag] decimal(19,2) DEFAULT 0,
    [ZDDOUT_WART_N] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_B] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_VAT] decimal(19,2) DEFAULT 0,
    [zdata_operacji] datetime DEFAULT GETDATE(), [zdata_utworzenia] datetime DEFAULT GETDATE(), [ile_kopi_wydruku_et] int DEFAULT 0,
    [zddout_ilosc_wybraki] decimal(19,4) DEFAULT 0, [tryb_kor] nvarchar(1) DEFAULT '', [Ilosc_stanfaktyczny] decimal(19,4) DEFAULT 0,
    [Nazwa_Asort] nvarchar(200) DEFAULT '', [WSP_PRZEL_WSP4] decimal(19,4) DEFAULT 1, [zkraj_pochodzenia] nvarchar(50) DEFAULT '', [ID_RECEPTURY] int DEFAULT 0, [zddout_ilosc_normatyw] decimal(19,4) DEFAULT 0,
    [ZDDOUT_WART_VAT_Odl] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_NETTO_ODL] decimal(19,2) DEFAULT 0,
    [zddout_ilosc_dowyd_mag] decimal(19,4) DEFAULT 0, [zean_wybrany] nvarchar(50) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_ZPF] (
    [DDOUT_ID] int IDENTITY(1,1) PRIMARY KEY, [DDOUT_DATA_WYST] datetime, [DDOUT_DATA_SPRZ] datetime, [data_mag] datetime, [data_operacji] datetime,
    [KONH_ID] int DEFAULT 0, [STATUS_ID] int DEFAULT 0, [MAGAZYN_ID] int DEFAULT 0, [ID_GRPROD] int DEFAULT 0, [id_sklepu] int DEFAULT 0,
    [id_trasy] int DEFAULT 0, [Kier_ID] int DEFAULT 0, [zmiany_nr] nvarchar(10) DEFAULT '', [smz_id] int DEFAULT 0, [mwp_id] int DEFAULT 0,
    [id_gk] nvarchar(20) DEFAULT '', [Nr_zm_prod] nvarchar(20) DEFAULT '', [DDOUT_NUMER] nvarchar(50), [num_ndok] int, [FAKOUT_WYST] nvarchar(100), [numer_dok_wis] nvarchar(50) DEFAULT '', [data_potwierdzenia_przez_sklep] datetime, [PodTypDokumentu] int DEFAULT 0,
    [RodzDok] int, [drukowano] int DEFAULT 0, [odbrutto] int DEFAULT 0, [rabat] decimal(19,2) DEFAULT 0, [b_rabat_n] decimal(19,2) DEFAULT 0,
    [b_rabat_v] decimal(19,2) DEFAULT 0, [ddout_wart_vat] decimal(19,2) DEFAULT 0, [ddout_wart_n] decimal(19,2) DEFAULT 0,
    [vat23] decimal(19,2) DEFAULT 0, [n23] decimal(19,2) DEFAULT 0, [vat8] decimal(19,2) DEFAULT 0, [n8] decimal(19,2) DEFAULT 0,
    [vat5] decimal(19,2) DEFAULT 0, [n5] decimal(19,2) DEFAULT 0, [n0] decimal(19,2) DEFAULT 0, [nnp] decimal(19,2) DEFAULT 0, [nzw] decimal(19,2) DEFAULT 0,
    [na_id_Magazynu] int DEFAULT 0, [na_id_sklepu] int DEFAULT 0, [na_id_GRProd] int DEFAULT 0, [id_lini] int DEFAULT 0, [id_dok_pzs] int DEFAULT 0, [id_dok_prs] int DEFAULT 0,
    [zam_id] int DEFAULT 0, [zbiorcza] int DEFAULT 0, [nr_wyjazdu] int DEFAULT 0, [fplat_nazwa_id] nvarchar(200) DEFAULT '', [DDOUT_TERMIN_ZAPLATY] datetime,
    [mozna_drukowac] datetime, [mozna_drukowac_drukowano] datetime, [komisja] nvarchar(100) DEFAULT '', [czy_czesciowa] int DEFAULT 0, [id_zpf] int DEFAULT 0,
    [komentarz] nvarchar(500) DEFAULT '', [data_utworzenia] datetime DEFAULT GETDATE(), [przyjecie_zamkniete] datetime, [UZNAJZASPAROWANY] int DEFAULT 0, [id_PZ] int DEFAULT 0,
    [opis] nvarchar(max) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0, [zbiorczy_id] int DEFAULT 0, [id_korfak] int DEFAULT 0, [czyswiateczne] int DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_ZPF_ZAWART] (
    [id_poz] int IDENTITY(1,1), [DDOUT_ID] int, [PROD_ID] int, [zddout_cena_n2] decimal(19,2) DEFAULT 0, [zddout_cena_b2] decimal(19,2) DEFAULT 0,
    [zOpisWybr] nvarchar(500) DEFAULT '', [ZDDOUT_ILOSC_BRAKI_unas] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_UTYLIZACJA] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_zwrotznadwyzki] decimal(19,4) DEFAULT 0,
    [ZDDOUT_ILOSC_NIEWROCILO] decimal(19,4) DEFAULT 0, [Zddout_ilosc_degustacje] decimal(19,4) DEFAULT 0, [Zddout_ilosc] decimal(19,4) DEFAULT 0,
    [ilosc_na_magazyn] decimal(19,4) DEFAULT 0, [ILOSC_zwazona] decimal(19,4) DEFAULT 0, [ILOSC_zwazonaszt] decimal(19,4) DEFAULT 0,
    [zddout_ilosc_braki] decimal(19,4) DEFAULT 0, [zid_parti] int DEFAULT 0, [zALOKACJA_ID] int DEFAULT 0, [zkonh_id] int DEFAULT 0,
    [zddout_cena_N_bezr] decimal(19,2) DEFAULT 0, [zddout_cena_B_bezr] decimal(19,2) DEFAULT 0, [RABAT_CEN] decimal(19,2) DEFAULT 0,
    [zddout_cena_N] decimal(19,2) DEFAULT 0, [zddout_cena_B] decimal(19,2) DEFAULT 0, [zddout_vat] nvarchar(10) DEFAULT '', [cenamag] decimal(19,2) DEFAULT 0,
    [ZDDOUT_WART_N] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_B] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_VAT] decimal(19,2) DEFAULT 0,
    [zdata_operacji] datetime DEFAULT GETDATE(), [zdata_utworzenia] datetime DEFAULT GETDATE(), [ile_kopi_wydruku_et] int DEFAULT 0,
    [zddout_ilosc_wybraki] decimal(19,4) DEFAULT 0, [tryb_kor] nvarchar(1) DEFAULT '', [Ilosc_stanfaktyczny] decimal(19,4) DEFAULT 0,
    [Nazwa_Asort] nvarchar(200) DEFAULT '', [WSP_PRZEL_WSP4] decimal(19,4) DEFAULT 1, [zkraj_pochodzenia] nvarchar(50) DEFAULT '', [ID_RECEPTURY] int DEFAULT 0, [zddout_ilosc_normatyw] decimal(19,4) DEFAULT 0,
    [ZDDOUT_WART_VAT_Odl] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_NETTO_ODL] decimal(19,2) DEFAULT 0,
    [zddout_ilosc_dowyd_mag] decimal(19,4) DEFAULT 0, [zean_wybrany] nvarchar(50) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_REI] (
    [DDOUT_ID] int IDENTITY(1,1) PRIMARY KEY, [DDOUT_DATA_WYST] datetime, [DDOUT_DATA_SPRZ] datetime, [data_mag] datetime, [data_operacji] datetime,
    [KONH_ID] int DEFAULT 0, [STATUS_ID] int DEFAULT 0, [MAGAZYN_ID] int DEFAULT 0, [ID_GRPROD] int DEFAULT 0, [id_sklepu] int DEFAULT 0,
    [id_trasy] int DEFAULT 0, [Kier_ID] int DEFAULT 0, [zmiany_nr] nvarchar(10) DEFAULT '', [smz_id] int DEFAULT 0, [mwp_id] int DEFAULT 0,
    [id_gk] nvarchar(20) DEFAULT '', [Nr_zm_prod] nvarchar(20) DEFAULT '', [DDOUT_NUMER] nvarchar(50), [num_ndok] int, [FAKOUT_WYST] nvarchar(100), [numer_dok_wis] nvarchar(50) DEFAULT '', [data_potwierdzenia_przez_sklep] datetime, [PodTypDokumentu] int DEFAULT 0,
    [RodzDok] int, [drukowano] int DEFAULT 0, [odbrutto] int DEFAULT 0, [rabat] decimal(19,2) DEFAULT 0, [b_rabat_n] decimal(19,2) DEFAULT 0,
    [b_rabat_v] decimal(19,2) DEFAULT 0, [ddout_wart_vat] decimal(19,2) DEFAULT 0, [ddout_wart_n] decimal(19,2) DEFAULT 0,
    [vat23] decimal(19,2) DEFAULT 0, [n23] decimal(19,2) DEFAULT 0, [vat8] decimal(19,2) DEFAULT 0, [n8] decimal(19,2) DEFAULT 0,
    [vat5] decimal(19,2) DEFAULT 0, [n5] decimal(19,2) DEFAULT 0, [n0] decimal(19,2) DEFAULT 0, [nnp] decimal(19,2) DEFAULT 0, [nzw] decimal(19,2) DEFAULT 0,
    [na_id_Magazynu] int DEFAULT 0, [na_id_sklepu] int DEFAULT 0, [na_id_GRProd] int DEFAULT 0, [id_lini] int DEFAULT 0, [id_dok_pzs] int DEFAULT 0, [id_dok_prs] int DEFAULT 0,
    [zam_id] int DEFAULT 0, [zbiorcza] int DEFAULT 0, [nr_wyjazdu] int DEFAULT 0, [fplat_nazwa_id] nvarchar(200) DEFAULT '', [DDOUT_TERMIN_ZAPLATY] datetime,
    [mozna_drukowac] datetime, [mozna_drukowac_drukowano] datetime, [komisja] nvarchar(100) DEFAULT '', [czy_czesciowa] int DEFAULT 0, [id_zpf] int DEFAULT 0,
    [komentarz] nvarchar(500) DEFAULT '', [data_utworzenia] datetime DEFAULT GETDATE(), [przyjecie_zamkniete] datetime, [UZNAJZASPAROWANY] int DEFAULT 0, [id_PZ] int DEFAULT 0,
    [opis] nvarchar(max) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0, [zbiorczy_id] int DEFAULT 0, [id_korfak] int DEFAULT 0, [czyswiateczne] int DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_REI_ZAWART] (
    [id_poz] int IDENTITY(1,1), [DDOUT_ID] int, [PROD_ID] int, [zddout_cena_n2] decimal(19,2) DEFAULT 0, [zddout_cena_b2] decimal(19,2) DEFAULT 0,
    [zOpisWybr] nvarchar(500) DEFAULT '', [ZDDOUT_ILOSC_BRAKI_unas] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_UTYLIZACJA] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_zwrotznadwyzki] decimal(19,4) DEFAULT 0,
    [ZDDOUT_ILOSC_NIEWROCILO] decimal(19,4) DEFAULT 0, [Zddout_ilosc_degustacje] decimal(19,4) DEFAULT 0, [Zddout_ilosc] decimal(19,4) DEFAULT 0,
    [ilosc_na_magazyn] decimal(19,4) DEFAULT 0, [ILOSC_zwazona] decimal(19,4) DEFAULT 0, [ILOSC_zwazonaszt] decimal(19,4) DEFAULT 0,
    [zddout_ilosc_braki] decimal(19,4) DEFAULT 0, [zid_parti] int DEFAULT 0, [zALOKACJA_ID] int DEFAULT 0, [zkonh_id] int DEFAULT 0,
    [zddout_cena_N_bezr] decimal(19,2) DEFAULT 0, [zddout_cena_B_bezr] decimal(19,2) DEFAULT 0, [RABAT_CEN] decimal(19,2) DEFAULT 0,
    [zddout_cena_N] decimal(19,2) DEFAULT 0, [zddout_cena_B] decimal(19,2) DEFAULT 0, [zddout_vat] nvarchar(10) DEFAULT '', [cenamag] decimal(19,2) DEFAULT 0,
    [ZDDOUT_WART_N] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_B] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_VAT] decimal(19,2) DEFAULT 0,
    [zdata_operacji] datetime DEFAULT GETDATE(), [zdata_utworzenia] datetime DEFAULT GETDATE(), [ile_kopi_wydruku_et] int DEFAULT 0,
    [zddout_ilosc_wybraki] decimal(19,4) DEFAULT 0, [tryb_kor] nvarchar(1) DEFAULT '', [Ilosc_stanfaktyczny] decimal(19,4) DEFAULT 0,
    [Nazwa_Asort] nvarchar(200) DEFAULT '', [WSP_PRZEL_WSP4] decimal(19,4) DEFAULT 1, [zkraj_pochodzenia] nvarchar(50) DEFAULT '', [ID_RECEPTURY] int DEFAULT 0, [zddout_ilosc_normatyw] decimal(19,4) DEFAULT 0,
    [ZDDOUT_WART_VAT_Odl] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_NETTO_ODL] decimal(19,2) DEFAULT 0,
    [zddout_ilosc_dowyd_mag] decimal(19,4) DEFAULT 0, [zean_wybrany] nvarchar(50) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_PZ] (
    [DDOUT_ID] int IDENTITY(1,1) PRIMARY KEY, [DDOUT_DATA_WYST] datetime, [DDOUT_DATA_SPRZ] datetime, [data_mag] datetime, [data_operacji] datetime,
    [KONH_ID] int DEFAULT 0, [STATUS_ID] int DEFAULT 0, [MAGAZYN_ID] int DEFAULT 0, [ID_GRPROD] int DEFAULT 0, [id_sklepu] int DEFAULT 0,
    [id_trasy] int DEFAULT 0, [Kier_ID] int DEFAULT 0, [zmiany_nr] nvarchar(10) DEFAULT '', [smz_id] int DEFAULT 0, [mwp_id] int DEFAULT 0,
    [id_gk] nvarchar(20) DEFAULT '', [Nr_zm_prod] nvarchar(20) DEFAULT '', [DDOUT_NUMER] nvarchar(50), [num_ndok] int, [FAKOUT_WYST] nvarchar(100), [numer_dok_wis] nvarchar(50) DEFAULT '', [data_potwierdzenia_przez_sklep] datetime, [PodTypDokumentu] int DEFAULT 0,
    [RodzDok] int, [drukowano] int DEFAULT 0, [odbrutto] int DEFAULT 0, [rabat] decimal(19,2) DEFAULT 0, [b_rabat_n] decimal(19,2) DEFAULT 0,
    [b_rabat_v] decimal(19,2) DEFAULT 0, [ddout_wart_vat] decimal(19,2) DEFAULT 0, [ddout_wart_n] decimal(19,2) DEFAULT 0,
    [vat23] decimal(19,2) DEFAULT 0, [n23] decimal(19,2) DEFAULT 0, [vat8] decimal(19,2) DEFAULT 0, [n8] decimal(19,2) DEFAULT 0,
    [vat5] decimal(19,2) DEFAULT 0, [n5] decimal(19,2) DEFAULT 0, [n0] decimal(19,2) DEFAULT 0, [nnp] decimal(19,2) DEFAULT 0, [nzw] decimal(19,2) DEFAULT 0,
    [na_id_Magazynu] int DEFAULT 0, [na_id_sklepu] int DEFAULT 0, [na_id_GRProd] int DEFAULT 0, [id_lini] int DEFAULT 0, [id_dok_pzs] int DEFAULT 0, [id_dok_prs] int DEFAULT 0,
    [zam_id] int DEFAULT 0, [zbiorcza] int DEFAULT 0, [nr_wyjazdu] int DEFAULT 0, [fplat_nazwa_id] nvarchar(200) DEFAULT '', [DDOUT_TERMIN_ZAPLATY] datetime,
    [mozna_drukowac] datetime, [mozna_drukowac_drukowano] datetime, [komisja] nvarchar(100) DEFAULT '', [czy_czesciowa] int DEFAULT 0, [id_zpf] int DEFAULT 0,
    [komentarz] nvarchar(500) DEFAULT '', [data_utworzenia] datetime DEFAULT GETDATE(), [przyjecie_zamkniete] datetime, [UZNAJZASPAROWANY] int DEFAULT 0, [id_PZ] int DEFAULT 0,
    [opis] nvarchar(max) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0, [zbiorczy_id] int DEFAULT 0, [id_korfak] int DEFAULT 0, [czyswiateczne] int DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_PZ_ZAWART] (
    [id_poz] int IDENTITY(1,1), [DDOUT_ID] int, [PROD_ID] int, [zddout_cena_n2] decimal(19,2) DEFAULT 0, [zddout_cena_b2] decimal(19,2) DEFAULT 0,
    [zOpisWybr] nvarchar(500) DEFAULT '', [ZDDOUT_ILOSC_BRAKI_unas] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_UTYLIZACJA] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_zwrotznadwyzki] decimal(19,4) DEFAULT 0,
    [ZDDOUT_ILOSC_NIEWROCILO] decimal(19,4) DEFAULT 0, [Zddout_ilosc_degustacje] decimal(19,4) DEFAULT 0, [Zddout_ilosc] decimal(19,4) DEFAULT 0,
    [ilosc_na_magazyn] decimal(19,4) DEFAULT 0, [ILOSC_zwazona] decimal(19,4) DEFAULT 0, [ILOSC_zwazonaszt] decimal(19,4) DEFAULT 0,
    [zddout_ilosc_braki] decimal(19,4) DEFAULT 0, [zid_parti] int DEFAULT 0, [zALOKACJA_ID] int DEFAULT 0, [zkonh_id] int DEFAULT 0,
    [zddout_cena_N_bezr] decimal(19,2) DEFAULT 0, [zddout_cena_B_bezr] decimal(19,2) DEFAULT 0, [RABAT_CEN] decimal(19,2) DEFAULT 0,
    [zddout_cena_N] decimal(19,2) DEFAULT 0, [zddout_cena_B] decimal(19,2) DEFAULT 0, [zddout_vat] nvarchar(10) DEFAULT '', [cenamag] decimal(19,2) DEFAULT 0,
    [ZDDOUT_WART_N] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_B] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_VAT] decimal(19,2) DEFAULT 0,
    [zdata_operacji] datetime DEFAULT GETDATE(), [zdata_utworzenia] datetime DEFAULT GETDATE(), [ile_kopi_wydruku_et] int DEFAULT 0,
    [zddout_ilosc_wybraki] decimal(19,4) DEFAULT 0, [tryb_kor] nvarchar(1) DEFAULT '', [Ilosc_stanfaktyczny] decimal(19,4) DEFAULT 0,
    [Nazwa_Asort] nvarchar(200) DEFAULT '', [WSP_PRZEL_WSP4] decimal(19,4) DEFAULT 1, [zkraj_pochodzenia] nvarchar(50) DEFAULT '', [ID_RECEPTURY] int DEFAULT 0, [zddout_ilosc_normatyw] decimal(19,4) DEFAULT 0,
    [ZDDOUT_WART_VAT_Odl] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_NETTO_ODL] decimal(19,2) DEFAULT 0,
    [zddout_ilosc_dowyd_mag] decimal(19,4) DEFAULT 0, [zean_wybrany] nvarchar(50) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_ZAK] (
    [DDOUT_ID] int IDENTITY(1,1) PRIMARY KEY, [DDOUT_DATA_WYST] datetime, [DDOUT_DATA_SPRZ] datetime, [data_mag] datetime, [data_operacji] datetime,
    [KONH_ID] int DEFAULT 0, [STATUS_ID] int DEFAULT 0, [MAGAZYN_ID] int DEFAULT 0, [ID_GRPROD] int DEFAULT 0, [id_sklepu] int DEFAULT 0,
    [id_trasy] int DEFAULT 0, [Kier_ID] int DEFAULT 0, [zmiany_nr] nvarchar(10) DEFAULT '', [smz_id] int DEFAULT 0, [mwp_id] int DEFAULT 0,
    [id_gk] nvarchar(20) DEFAULT '', [Nr_zm_prod] nvarchar(20) DEFAULT '', [DDOUT_NUMER] nvarchar(50), [num_ndok] int, [FAKOUT_WYST] nvarchar(100), [numer_dok_wis] nvarchar(50) DEFAULT '', [data_potwierdzenia_przez_sklep] datetime, [PodTypDokumentu] int DEFAULT 0,
    [RodzDok] int, [drukowano] int DEFAULT 0, [odbrutto] int DEFAULT 0, [rabat] decimal(19,2) DEFAULT 0, [b_rabat_n] decimal(19,2) DEFAULT 0,
    [b_rabat_v] decimal(19,2) DEFAULT 0, [ddout_wart_vat] decimal(19,2) DEFAULT 0, [ddout_wart_n] decimal(19,2) DEFAULT 0,
    [vat23] decimal(19,2) DEFAULT 0, [n23] decimal(19,2) DEFAULT 0, [vat8] decimal(19,2) DEFAULT 0, [n8] decimal(19,2) DEFAULT 0,
    [vat5] decimal(19,2) DEFAULT 0, [n5] decimal(19,2) DEFAULT 0, [n0] decimal(19,2) DEFAULT 0, [nnp] decimal(19,2) DEFAULT 0, [nzw] decimal(19,2) DEFAULT 0,
    [na_id_Magazynu] int DEFAULT 0, [na_id_sklepu] int DEFAULT 0, [na_id_GRProd] int DEFAULT 0, [id_lini] int DEFAULT 0, [id_dok_pzs] int DEFAULT 0, [id_dok_prs] int DEFAULT 0,
    [zam_id] int DEFAULT 0, [zbiorcza] int DEFAULT 0, [nr_wyjazdu] int DEFAULT 0, [fplat_nazwa_id] nvarchar(200) DEFAULT '', [DDOUT_TERMIN_ZAPLATY] datetime,
    [mozna_drukowac] datetime, [mozna_drukowac_drukowano] datetime, [komisja] nvarchar(100) DEFAULT '', [czy_czesciowa] int DEFAULT 0, [id_zpf] int DEFAULT 0,
    [komentarz] nvarchar(500) DEFAULT '', [data_utworzenia] datetime DEFAULT GETDATE(), [przyjecie_zamkniete] datetime, [UZNAJZASPAROWANY] int DEFAULT 0, [id_PZ] int DEFAULT 0,
    [opis] nvarchar(max) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0, [zbiorczy_id] int DEFAULT 0, [id_korfak] int DEFAULT 0, [czyswiateczne] int DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_ZAK_ZAWART] (
    [id_poz] int IDENTITY(1,1), [DDOUT_ID] int, [PROD_ID] int, [zddout_cena_n2] decimal(19,2) DEFAULT 0, [zddout_cena_b2] decimal(19,2) DEFAULT 0,
    [zOpisWybr] nvarchar(500) DEFAULT '', [ZDDOUT_ILOSC_BRAKI_unas] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_UTYLIZACJA] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_zwrotznadwyzki] decimal(19,4) DEFAULT 0,
    [ZDDOUT_ILOSC_NIEWROCILO] decimal(19,4) DEFAULT 0, [Zddout_ilosc_degustacje] decimal(19,4) DEFAULT 0, [Zddout_ilosc] decimal(19,4) DEFAULT 0,
    [ilosc_na_magazyn] decimal(19,4) DEFAULT 0, [ILOSC_zwazona] decimal(19,4) DEFAULT 0, [ILOSC_zwazonaszt] decimal(19,4) DEFAULT 0,
    [zddout_ilosc_braki] decimal(19,4) DEFAULT 0, [zid_parti] int DEFAULT 0, [zALOKACJA_ID] int DEFAULT 0, [zkonh_id] int DEFAULT 0,
    [zddout_cena_N_bezr] decimal(19,2) DEFAULT 0, [zddout_cena_B_bezr] decimal(19,2) DEFAULT 0, [RABAT_CEN] decimal(19,2) DEFAULT 0,
    [zddout_cena_N] decimal(19,2) DEFAULT 0, [zddout_cena_B] decimal(19,2) DEFAULT 0, [zddout_vat] nvarchar(10) DEFAULT '', [cenamag] decimal(19,2) DEFAULT 0,
    [ZDDOUT_WART_N] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_B] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_VAT] decimal(19,2) DEFAULT 0,
    [zdata_operacji] datetime DEFAULT GETDATE(), [zdata_utworzenia] datetime DEFAULT GETDATE(), [ile_kopi_wydruku_et] int DEFAULT 0,
    [zddout_ilosc_wybraki] decimal(19,4) DEFAULT 0, [tryb_kor] nvarchar(1) DEFAULT '', [Ilosc_stanfaktyczny] decimal(19,4) DEFAULT 0,
    [Nazwa_Asort] nvarchar(200) DEFAULT '', [WSP_PRZEL_WSP4] decimal(19,4) DEFAULT 1, [zkraj_pochodzenia] nvarchar(50) DEFAULT '', [ID_RECEPTURY] int DEFAULT 0, [zddout_ilosc_normatyw] decimal(19,4) DEFAULT 0,
    [ZDDOUT_WART_VAT_Odl] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_NETTO_ODL] decimal(19,2) DEFAULT 0,
    [zddout_ilosc_dowyd_mag] decimal(19,4) DEFAULT 0, [zean_wybrany] nvarchar(50) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_MP] (
    [DDOUT_ID] int IDENTITY(1,1) PRIMARY KEY, [DDOUT_DATA_WYST] datetime, [DDOUT_DATA_SPRZ] datetime, [data_mag] datetime, [data_operacji] datetime,
    [KONH_ID] int DEFAULT 0, [STATUS_ID] int DEFAULT 0, [MAGAZYN_ID] int DEFAULT 0, [ID_GRPROD] int DEFAULT 0, [id_sklepu] int DEFAULT 0,
    [id_trasy] int DEFAULT 0, [Kier_ID] int DEFAULT 0, [zmiany_nr] nvarchar(10) DEFAULT '', [smz_id] int DEFAULT 0, [mwp_id] int DEFAULT 0,
    [id_gk] nvarchar(20) DEFAULT '', [Nr_zm_prod] nvarchar(20) DEFAULT '', [DDOUT_NUMER] nvarchar(50), [num_ndok] int, [FAKOUT_WYST] nvarchar(100), [numer_dok_wis] nvarchar(50) DEFAULT '', [data_potwierdzenia_przez_sklep] datetime, [PodTypDokumentu] int DEFAULT 0,
    [RodzDok] int, [drukowano] int DEFAULT 0, [odbrutto] int DEFAULT 0, [rabat] decimal(19,2) DEFAULT 0, [b_rabat_n] decimal(19,2) DEFAULT 0,
    [b_rabat_v] decimal(19,2) DEFAULT 0, [ddout_wart_vat] decimal(19,2) DEFAULT 0, [ddout_wart_n] decimal(19,2) DEFAULT 0,
    [vat23] decimal(19,2) DEFAULT 0, [n23] decimal(19,2) DEFAULT 0, [vat8] decimal(19,2) DEFAULT 0, [n8] decimal(19,2) DEFAULT 0,
    [vat5] decimal(19,2) DEFAULT 0, [n5] decimal(19,2) DEFAULT 0, [n0] decimal(19,2) DEFAULT 0, [nnp] decimal(19,2) DEFAULT 0, [nzw] decimal(19,2) DEFAULT 0,
    [na_id_Magazynu] int DEFAULT 0, [na_id_sklepu] int DEFAULT 0, [na_id_GRProd] int DEFAULT 0, [id_lini] int DEFAULT 0, [id_dok_pzs] int DEFAULT 0, [id_dok_prs] int DEFAULT 0,
    [zam_id] int DEFAULT 0, [zbiorcza] int DEFAULT 0, [nr_wyjazdu] int DEFAULT 0, [fplat_nazwa_id] nvarchar(200) DEFAULT '', [DDOUT_TERMIN_ZAPLATY] datetime,
    [mozna_drukowac] datetime, [mozna_drukowac_drukowano] datetime, [komisja] nvarchar(100) DEFAULT '', [czy_czesciowa] int DEFAULT 0, [id_zpf] int DEFAULT 0,
    [komentarz] nvarchar(500) DEFAULT '', [data_utworzenia] datetime DEFAULT GETDATE(), [przyjecie_zamkniete] datetime, [UZNAJZASPAROWANY] int DEFAULT 0, [id_PZ] int DEFAULT 0,
    [opis] nvarchar(max) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0, [zbiorczy_id] int DEFAULT 0, [id_korfak] int DEFAULT 0, [czyswiateczne] int DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_MP_ZAWART] (
    [id_poz] int IDENTITY(1,1), [DDOUT_ID] int, [PROD_ID] int, [zddout_cena_n2] decimal(19,2) DEFAULT 0, [zddout_cena_b2] decimal(19,2) DEFAULT 0,
    [zOpisWybr] nvarchar(500) DEFAULT '', [ZDDOUT_ILOSC_BRAKI_unas] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_UTYLIZACJA] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_zwrotznadwyzki] decimal(19,4) DEFAULT 0,
    [ZDDOUT_ILOSC_NIEWROCILO] decimal(19,4) DEFAULT 0, [Zddout_ilosc_degustacje] decimal(19,4) DEFAULT 0, [Zddout_ilosc] decimal(19,4) DEFAULT 0,
    [ilosc_na_magazyn] decimal(19,4) DEFAULT 0, [ILOSC_zwazona] decimal(19,4) DEFAULT 0, [ILOSC_zwazonaszt] decimal(19,4) DEFAULT 0,
    [zddout_ilosc_braki] decimal(19,4) DEFAULT 0, [zid_parti] int DEFAULT 0, [zALOKACJA_ID] int DEFAULT 0, [zkonh_id] int DEFAULT 0,
    [zddout_cena_N_bezr] decimal(19,2) DEFAULT 0, [zddout_cena_B_bezr] decimal(19,2) DEFAULT 0, [RABAT_CEN] decimal(19,2) DEFAULT 0,
    [zddout_cena_N] decimal(19,2) DEFAULT 0, [zddout_cena_B] decimal(19,2) DEFAULT 0, [zddout_vat] nvarchar(10) DEFAULT '', [cenamag] decimal(19,2) DEFAULT 0,
    [ZDDOUT_WART_N] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_B] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_VAT] decimal(19,2) DEFAULT 0,
    [zdata_operacji] datetime DEFAULT GETDATE(), [zdata_utworzenia] datetime DEFAULT GETDATE(), [ile_kopi_wydruku_et] int DEFAULT 0,
    [zddout_ilosc_wybraki] decimal(19,4) DEFAULT 0, [tryb_kor] nvarchar(1) DEFAULT '', [Ilosc_stanfaktyczny] decimal(19,4) DEFAULT 0,
    [Nazwa_Asort] nvarchar(200) DEFAULT '', [WSP_PRZEL_WSP4] decimal(19,4) DEFAULT 1, [zkraj_pochodzenia] nvarchar(50) DEFAULT '', [ID_RECEPTURY] int DEFAULT 0, [zddout_ilosc_normatyw] decimal(19,4) DEFAULT 0,
    [ZDDOUT_WART_VAT_Odl] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_NETTO_ODL] decimal(19,2) DEFAULT 0,
    [zddout_ilosc_dowyd_mag] decimal(19,4) DEFAULT 0, [zean_wybrany] nvarchar(50) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_DD] (
    [DDOUT_ID] int IDENTITY(1,1) PRIMARY KEY, [DDOUT_DATA_WYST] datetime, [DDOUT_DATA_SPRZ] datetime, [data_mag] datetime, [data_operacji] datetime,
    [KONH_ID] int DEFAULT 0, [STATUS_ID] int DEFAULT 0, [MAGAZYN_ID] int DEFAULT 0, [ID_GRPROD] int DEFAULT 0, [id_sklepu] int DEFAULT 0,
    [id_trasy] int DEFAULT 0, [Kier_ID] int DEFAULT 0, [zmiany_nr] nvarchar(10) DEFAULT '', [smz_id] int DEFAULT 0, [mwp_id] int DEFAULT 0,
    [id_gk] nvarchar(20) DEFAULT '', [Nr_zm_prod] nvarchar(20) DEFAULT '', [DDOUT_NUMER] nvarchar(50), [num_ndok] int, [FAKOUT_WYST] nvarchar(100), [numer_dok_wis] nvarchar(50) DEFAULT '', [data_potwierdzenia_przez_sklep] datetime, [PodTypDokumentu] int DEFAULT 0,
    [RodzDok] int, [drukowano] int DEFAULT 0, [odbrutto] int DEFAULT 0, [rabat] decimal(19,2) DEFAULT 0, [b_rabat_n] decimal(19,2) DEFAULT 0,
    [b_rabat_v] decimal(19,2) DEFAULT 0, [ddout_wart_vat] decimal(19,2) DEFAULT 0, [ddout_wart_n] decimal(19,2) DEFAULT 0,
    [vat23] decimal(19,2) DEFAULT 0, [n23] decimal(19,2) DEFAULT 0, [vat8] decimal(19,2) DEFAULT 0, [n8] decimal(19,2) DEFAULT 0,
    [vat5] decimal(19,2) DEFAULT 0, [n5] decimal(19,2) DEFAULT 0, [n0] decimal(19,2) DEFAULT 0, [nnp] decimal(19,2) DEFAULT 0, [nzw] decimal(19,2) DEFAULT 0,
    [na_id_Magazynu] int DEFAULT 0, [na_id_sklepu] int DEFAULT 0, [na_id_GRProd] int DEFAULT 0, [id_lini] int DEFAULT 0, [id_dok_pzs] int DEFAULT 0, [id_dok_prs] int DEFAULT 0,
    [zam_id] int DEFAULT 0, [zbiorcza] int DEFAULT 0, [nr_wyjazdu] int DEFAULT 0, [fplat_nazwa_id] nvarchar(200) DEFAULT '', [DDOUT_TERMIN_ZAPLATY] datetime,
    [mozna_drukowac] datetime, [mozna_drukowac_drukowano] datetime, [komisja] nvarchar(100) DEFAULT '', [czy_czesciowa] int DEFAULT 0, [id_zpf] int DEFAULT 0,
    [komentarz] nvarchar(500) DEFAULT '', [data_utworzenia] datetime DEFAULT GETDATE(), [przyjecie_zamkniete] datetime, [UZNAJZASPAROWANY] int DEFAULT 0, [id_PZ] int DEFAULT 0,
    [opis] nvarchar(max) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0, [zbiorczy_id] int DEFAULT 0, [id_korfak] int DEFAULT 0, [czyswiateczne] int DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_DD_ZAWART] (
    [id_poz] int IDENTITY(1,1), [DDOUT_ID] int, [PROD_ID] int, [zddout_cena_n2] decimal(19,2) DEFAULT 0, [zddout_cena_b2] decimal(19,2) DEFAULT 0,
    [zOpisWybr] nvarchar(500) DEFAULT '', [ZDDOUT_ILOSC_BRAKI_unas] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_UTYLIZACJA] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_zwrotznadwyzki] decimal(19,4) DEFAULT 0,
    [ZDDOUT_ILOSC_NIEWROCILO] decimal(19,4) DEFAULT 0, [Zddout_ilosc_degustacje] decimal(19,4) DEFAULT 0, [Zddout_ilosc] decimal(19,4) DEFAULT 0,
    [ilosc_na_magazyn] decimal(19,4) DEFAULT 0, [ILOSC_zwazona] decimal(19,4) DEFAULT 0, [ILOSC_zwazonaszt] decimal(19,4) DEFAULT 0,
    [zddout_ilosc_braki] decimal(19,4) DEFAULT 0, [zid_parti] int DEFAULT 0, [zALOKACJA_ID] int DEFAULT 0, [zkonh_id] int DEFAULT 0,
    [zddout_cena_N_bezr] decimal(19,2) DEFAULT 0, [zddout_cena_B_bezr] decimal(19,2) DEFAULT 0, [RABAT_CEN] decimal(19,2) DEFAULT 0,
    [zddout_cena_N] decimal(19,2) DEFAULT 0, [zddout_cena_B] decimal(19,2) DEFAULT 0, [zddout_vat] nvarchar(10) DEFAULT '', [cenamag] decimal(19,2) DEFAULT 0,
    [ZDDOUT_WART_N] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_B] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_VAT] decimal(19,2) DEFAULT 0,
    [zdata_operacji] datetime DEFAULT GETDATE(), [zdata_utworzenia] datetime DEFAULT GETDATE(), [ile_kopi_wydruku_et] int DEFAULT 0,
    [zddout_ilosc_wybraki] decimal(19,4) DEFAULT 0, [tryb_kor] nvarchar(1) DEFAULT '', [Ilosc_stanfaktyczny] decimal(19,4) DEFAULT 0,
    [Nazwa_Asort] nvarchar(200) DEFAULT '', [WSP_PRZEL_WSP4] decimal(19,4) DEFAULT 1, [zkraj_pochodzenia] nvarchar(50) DEFAULT '', [ID_RECEPTURY] int DEFAULT 0, [zddout_ilosc_normatyw] decimal(19,4) DEFAULT 0,
    [ZDDOUT_WART_VAT_Odl] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_NETTO_ODL] decimal(19,2) DEFAULT 0,
    [zddout_ilosc_dowyd_mag] decimal(19,4) DEFAULT 0, [zean_wybrany] nvarchar(50) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_RW] (
    [DDOUT_ID] int IDENTITY(1,1) PRIMARY KEY, [DDOUT_DATA_WYST] datetime, [DDOUT_DATA_SPRZ] datetime, [data_mag] datetime, [data_operacji] datetime,
    [KONH_ID] int DEFAULT 0, [STATUS_ID] int DEFAULT 0, [MAGAZYN_ID] int DEFAULT 0, [ID_GRPROD] int DEFAULT 0, [id_sklepu] int DEFAULT 0,
    [id_trasy] int DEFAULT 0, [Kier_ID] int DEFAULT 0, [zmiany_nr] nvarchar(10) DEFAULT '', [smz_id] int DEFAULT 0, [mwp_id] int DEFAULT 0,
    [id_gk] nvarchar(20) DEFAULT '', [Nr_zm_prod] nvarchar(20) DEFAULT '', [DDOUT_NUMER] nvarchar(50), [num_ndok] int, [FAKOUT_WYST] nvarchar(100), [numer_dok_wis] nvarchar(50) DEFAULT '', [data_potwierdzenia_przez_sklep] datetime, [PodTypDokumentu] int DEFAULT 0,
    [RodzDok] int, [drukowano] int DEFAULT 0, [odbrutto] int DEFAULT 0, [rabat] decimal(19,2) DEFAULT 0, [b_rabat_n] decimal(19,2) DEFAULT 0,
    [b_rabat_v] decimal(19,2) DEFAULT 0, [ddout_wart_vat] decimal(19,2) DEFAULT 0, [ddout_wart_n] decimal(19,2) DEFAULT 0,
    [vat23] decimal(19,2) DEFAULT 0, [n23] decimal(19,2) DEFAULT 0, [vat8] decimal(19,2) DEFAULT 0, [n8] decimal(19,2) DEFAULT 0,
    [vat5] decimal(19,2) DEFAULT 0, [n5] decimal(19,2) DEFAULT 0, [n0] decimal(19,2) DEFAULT 0, [nnp] decimal(19,2) DEFAULT 0, [nzw] decimal(19,2) DEFAULT 0,
    [na_id_Magazynu] int DEFAULT 0, [na_id_sklepu] int DEFAULT 0, [na_id_GRProd] int DEFAULT 0, [id_lini] int DEFAULT 0, [id_dok_pzs] int DEFAULT 0, [id_dok_prs] int DEFAULT 0,
    [zam_id] int DEFAULT 0, [zbiorcza] int DEFAULT 0, [nr_wyjazdu] int DEFAULT 0, [fplat_nazwa_id] nvarchar(200) DEFAULT '', [DDOUT_TERMIN_ZAPLATY] datetime,
    [mozna_drukowac] datetime, [mozna_drukowac_drukowano] datetime, [komisja] nvarchar(100) DEFAULT '', [czy_czesciowa] int DEFAULT 0, [id_zpf] int DEFAULT 0,
    [komentarz] nvarchar(500) DEFAULT '', [data_utworzenia] datetime DEFAULT GETDATE(), [przyjecie_zamkniete] datetime, [UZNAJZASPAROWANY] int DEFAULT 0, [id_PZ] int DEFAULT 0,
    [opis] nvarchar(max) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0, [zbiorczy_id] int DEFAULT 0, [id_korfak] int DEFAULT 0, [czyswiateczne] int DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_RW_ZAWART] (
    [id_poz] int IDENTITY(1,1), [DDOUT_ID] int, [PROD_ID] int, [zddout_cena_n2] decimal(19,2) DEFAULT 0, [zddout_cena_b2] decimal(19,2) DEFAULT 0,
    [zOpisWybr] nvarchar(500) DEFAULT '', [ZDDOUT_ILOSC_BRAKI_unas] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_UTYLIZACJA] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_zwrotznadwyzki] decimal(19,4) DEFAULT 0,
    [ZDDOUT_ILOSC_NIEWROCILO] decimal(19,4) DEFAULT 0, [Zddout_ilosc_degustacje] decimal(19,4) DEFAULT 0, [Zddout_ilosc] decimal(19,4) DEFAULT 0,
    [ilosc_na_magazyn] decimal(19,4) DEFAULT 0, [ILOSC_zwazona] decimal(19,4) DEFAULT 0, [ILOSC_zwazonaszt] decimal(19,4) DEFAULT 0,
    [zddout_ilosc_braki] decimal(19,4) DEFAULT 0, [zid_parti] int DEFAULT 0, [zALOKACJA_ID] int DEFAULT 0, [zkonh_id] int DEFAULT 0,
    [zddout_cena_N_bezr] decimal(19,2) DEFAULT 0, [zddout_cena_B_bezr] decimal(19,2) DEFAULT 0, [RABAT_CEN] decimal(19,2) DEFAULT 0,
    [zddout_cena_N] decimal(19,2) DEFAULT 0, [zddout_cena_B] decimal(19,2) DEFAULT 0, [zddout_vat] nvarchar(10) DEFAULT '', [cenamag] decimal(19,2) DEFAULT 0,
    [ZDDOUT_WART_N] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_B] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_VAT] decimal(19,2) DEFAULT 0,
    [zdata_operacji] datetime DEFAULT GETDATE(), [zdata_utworzenia] datetime DEFAULT GETDATE(), [ile_kopi_wydruku_et] int DEFAULT 0,
    [zddout_ilosc_wybraki] decimal(19,4) DEFAULT 0, [tryb_kor] nvarchar(1) DEFAULT '', [Ilosc_stanfaktyczny] decimal(19,4) DEFAULT 0,
    [Nazwa_Asort] nvarchar(200) DEFAULT '', [WSP_PRZEL_WSP4] decimal(19,4) DEFAULT 1, [zkraj_pochodzenia] nvarchar(50) DEFAULT '', [ID_RECEPTURY] int DEFAULT 0, [zddout_ilosc_normatyw] decimal(19,4) DEFAULT 0,
    [ZDDOUT_WART_VAT_Odl] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_NETTO_ODL] decimal(19,2) DEFAULT 0,
    [zddout_ilosc_dowyd_mag] decimal(19,4) DEFAULT 0, [zean_wybrany] nvarchar(50) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_DZ] (
    [DDOUT_ID] int IDENTITY(1,1) PRIMARY KEY, [DDOUT_DATA_WYST] datetime, [DDOUT_DATA_SPRZ] datetime, [data_mag] datetime, [data_operacji] datetime,
    [KONH_ID] int DEFAULT 0, [STATUS_ID] int DEFAULT 0, [MAGAZYN_ID] int DEFAULT 0, [ID_GRPROD] int DEFAULT 0, [id_sklepu] int DEFAULT 0,
    [id_trasy] int DEFAULT 0, [Kier_ID] int DEFAULT 0, [zmiany_nr] nvarchar(10) DEFAULT '', [smz_id] int DEFAULT 0, [mwp_id] int DEFAULT 0,
    [id_gk] nvarchar(20) DEFAULT '', [Nr_zm_prod] nvarchar(20) DEFAULT '', [DDOUT_NUMER] nvarchar(50), [num_ndok] int, [FAKOUT_WYST] nvarchar(100), [numer_dok_wis] nvarchar(50) DEFAULT '', [data_potwierdzenia_przez_sklep] datetime, [PodTypDokumentu] int DEFAULT 0,
    [RodzDok] int, [drukowano] int DEFAULT 0, [odbrutto] int DEFAULT 0, [rabat] decimal(19,2) DEFAULT 0, [b_rabat_n] decimal(19,2) DEFAULT 0,
    [b_rabat_v] decimal(19,2) DEFAULT 0, [ddout_wart_vat] decimal(19,2) DEFAULT 0, [ddout_wart_n] decimal(19,2) DEFAULT 0,
    [vat23] decimal(19,2) DEFAULT 0, [n23] decimal(19,2) DEFAULT 0, [vat8] decimal(19,2) DEFAULT 0, [n8] decimal(19,2) DEFAULT 0,
    [vat5] decimal(19,2) DEFAULT 0, [n5] decimal(19,2) DEFAULT 0, [n0] decimal(19,2) DEFAULT 0, [nnp] decimal(19,2) DEFAULT 0, [nzw] decimal(19,2) DEFAULT 0,
    [na_id_Magazynu] int DEFAULT 0, [na_id_sklepu] int DEFAULT 0, [na_id_GRProd] int DEFAULT 0, [id_lini] int DEFAULT 0, [id_dok_pzs] int DEFAULT 0, [id_dok_prs] int DEFAULT 0,
    [zam_id] int DEFAULT 0, [zbiorcza] int DEFAULT 0, [nr_wyjazdu] int DEFAULT 0, [fplat_nazwa_id] nvarchar(200) DEFAULT '', [DDOUT_TERMIN_ZAPLATY] datetime,
    [mozna_drukowac] datetime, [mozna_drukowac_drukowano] datetime, [komisja] nvarchar(100) DEFAULT '', [czy_czesciowa] int DEFAULT 0, [id_zpf] int DEFAULT 0,
    [komentarz] nvarchar(500) DEFAULT '', [data_utworzenia] datetime DEFAULT GETDATE(), [przyjecie_zamkniete] datetime, [UZNAJZASPAROWANY] int DEFAULT 0, [id_PZ] int DEFAULT 0,
    [opis] nvarchar(max) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0, [zbiorczy_id] int DEFAULT 0, [id_korfak] int DEFAULT 0, [czyswiateczne] int DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_DZ_ZAWART] (
    [id_poz] int IDENTITY(1,1), [DDOUT_ID] int, [PROD_ID] int, [zddout_cena_n2] decimal(19,2) DEFAULT 0, [zddout_cena_b2] decimal(19,2) DEFAULT 0,
    [zOpisWybr] nvarchar(500) DEFAULT '', [ZDDOUT_ILOSC_BRAKI_unas] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_UTYLIZACJA] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_zwrotznadwyzki] decimal(19,4) DEFAULT 0,
    [ZDDOUT_ILOSC_NIEWROCILO] decimal(19,4) DEFAULT 0, [Zddout_ilosc_degustacje] decimal(19,4) DEFAULT 0, [Zddout_ilosc] decimal(19,4) DEFAULT 0,
    [ilosc_na_magazyn] decimal(19,4) DEFAULT 0, [ILOSC_zwazona] decimal(19,4) DEFAULT 0, [ILOSC_zwazonaszt] decimal(19,4) DEFAULT 0,
    [zddout_ilosc_braki] decimal(19,4) DEFAULT 0, [zid_parti] int DEFAULT 0, [zALOKACJA_ID] int DEFAULT 0, [zkonh_id] int DEFAULT 0,
    [zddout_cena_N_bezr] decimal(19,2) DEFAULT 0, [zddout_cena_B_bezr] decimal(19,2) DEFAULT 0, [RABAT_CEN] decimal(19,2) DEFAULT 0,
    [zddout_cena_N] decimal(19,2) DEFAULT 0, [zddout_cena_B] decimal(19,2) DEFAULT 0, [zddout_vat] nvarchar(10) DEFAULT '', [cenamag] decimal(19,2) DEFAULT 0,
    [ZDDOUT_WART_N] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_B] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_VAT] decimal(19,2) DEFAULT 0,
    [zdata_operacji] datetime DEFAULT GETDATE(), [zdata_utworzenia] datetime DEFAULT GETDATE(), [ile_kopi_wydruku_et] int DEFAULT 0,
    [zddout_ilosc_wybraki] decimal(19,4) DEFAULT 0, [tryb_kor] nvarchar(1) DEFAULT '', [Ilosc_stanfaktyczny] decimal(19,4) DEFAULT 0,
    [Nazwa_Asort] nvarchar(200) DEFAULT '', [WSP_PRZEL_WSP4] decimal(19,4) DEFAULT 1, [zkraj_pochodzenia] nvarchar(50) DEFAULT '', [ID_RECEPTURY] int DEFAULT 0, [zddout_ilosc_normatyw] decimal(19,4) DEFAULT 0,
    [ZDDOUT_WART_VAT_Odl] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_NETTO_ODL] decimal(19,2) DEFAULT 0,
    [zddout_ilosc_dowyd_mag] decimal(19,4) DEFAULT 0, [zean_wybrany] nvarchar(50) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_PW] (
    [DDOUT_ID] int IDENTITY(1,1) PRIMARY KEY, [DDOUT_DATA_WYST] datetime, [DDOUT_DATA_SPRZ] datetime, [data_mag] datetime, [data_operacji] datetime,
    [KONH_ID] int DEFAULT 0, [STATUS_ID] int DEFAULT 0, [MAGAZYN_ID] int DEFAULT 0, [ID_GRPROD] int DEFAULT 0, [id_sklepu] int DEFAULT 0,
    [id_trasy] int DEFAULT 0, [Kier_ID] int DEFAULT 0, [zmiany_nr] nvarchar(10) DEFAULT '', [smz_id] int DEFAULT 0, [mwp_id] int DEFAULT 0,
    [id_gk] nvarchar(20) DEFAULT '', [Nr_zm_prod] nvarchar(20) DEFAULT '', [DDOUT_NUMER] nvarchar(50), [num_ndok] int, [FAKOUT_WYST] nvarchar(100), [numer_dok_wis] nvarchar(50) DEFAULT '', [data_potwierdzenia_przez_sklep] datetime, [PodTypDokumentu] int DEFAULT 0,
    [RodzDok] int, [drukowano] int DEFAULT 0, [odbrutto] int DEFAULT 0, [rabat] decimal(19,2) DEFAULT 0, [b_rabat_n] decimal(19,2) DEFAULT 0,
    [b_rabat_v] decimal(19,2) DEFAULT 0, [ddout_wart_vat] decimal(19,2) DEFAULT 0, [ddout_wart_n] decimal(19,2) DEFAULT 0,
    [vat23] decimal(19,2) DEFAULT 0, [n23] decimal(19,2) DEFAULT 0, [vat8] decimal(19,2) DEFAULT 0, [n8] decimal(19,2) DEFAULT 0,
    [vat5] decimal(19,2) DEFAULT 0, [n5] decimal(19,2) DEFAULT 0, [n0] decimal(19,2) DEFAULT 0, [nnp] decimal(19,2) DEFAULT 0, [nzw] decimal(19,2) DEFAULT 0,
    [na_id_Magazynu] int DEFAULT 0, [na_id_sklepu] int DEFAULT 0, [na_id_GRProd] int DEFAULT 0, [id_lini] int DEFAULT 0, [id_dok_pzs] int DEFAULT 0, [id_dok_prs] int DEFAULT 0,
    [zam_id] int DEFAULT 0, [zbiorcza] int DEFAULT 0, [nr_wyjazdu] int DEFAULT 0, [fplat_nazwa_id] nvarchar(200) DEFAULT '', [DDOUT_TERMIN_ZAPLATY] datetime,
    [mozna_drukowac] datetime, [mozna_drukowac_drukowano] datetime, [komisja] nvarchar(100) DEFAULT '', [czy_czesciowa] int DEFAULT 0, [id_zpf] int DEFAULT 0,
    [komentarz] nvarchar(500) DEFAULT '', [data_utworzenia] datetime DEFAULT GETDATE(), [przyjecie_zamkniete] datetime, [UZNAJZASPAROWANY] int DEFAULT 0, [id_PZ] int DEFAULT 0,
    [opis] nvarchar(max) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0, [zbiorczy_id] int DEFAULT 0, [id_korfak] int DEFAULT 0, [czyswiateczne] int DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_PW_ZAWART] (
    [id_poz] int IDENTITY(1,1), [DDOUT_ID] int, [PROD_ID] int, [zddout_cena_n2] decimal(19,2) DEFAULT 0, [zddout_cena_b2] decimal(19,2) DEFAULT 0,
    [zOpisWybr] nvarchar(500) DEFAULT '', [ZDDOUT_ILOSC_BRAKI_unas] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_UTYLIZACJA] decimal(19,4) DEFAULT 0, [ZDDOUT_ILOSC_zwrotznadwyzki] decimal(19,4) DEFAULT 0,
    [ZDDOUT_ILOSC_NIEWROCILO] decimal(19,4) DEFAULT 0, [Zddout_ilosc_degustacje] decimal(19,4) DEFAULT 0, [Zddout_ilosc] decimal(19,4) DEFAULT 0,
    [ilosc_na_magazyn] decimal(19,4) DEFAULT 0, [ILOSC_zwazona] decimal(19,4) DEFAULT 0, [ILOSC_zwazonaszt] decimal(19,4) DEFAULT 0,
    [zddout_ilosc_braki] decimal(19,4) DEFAULT 0, [zid_parti] int DEFAULT 0, [zALOKACJA_ID] int DEFAULT 0, [zkonh_id] int DEFAULT 0,
    [zddout_cena_N_bezr] decimal(19,2) DEFAULT 0, [zddout_cena_B_bezr] decimal(19,2) DEFAULT 0, [RABAT_CEN] decimal(19,2) DEFAULT 0,
    [zddout_cena_N] decimal(19,2) DEFAULT 0, [zddout_cena_B] decimal(19,2) DEFAULT 0, [zddout_vat] nvarchar(10) DEFAULT '', [cenamag] decimal(19,2) DEFAULT 0,
    [ZDDOUT_WART_N] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_B] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_VAT] decimal(19,2) DEFAULT 0,
    [zdata_operacji] datetime DEFAULT GETDATE(), [zdata_utworzenia] datetime DEFAULT GETDATE(), [ile_kopi_wydruku_et] int DEFAULT 0,
    [zddout_ilosc_wybraki] decimal(19,4) DEFAULT 0, [tryb_kor] nvarchar(1) DEFAULT '', [Ilosc_stanfaktyczny] decimal(19,4) DEFAULT 0,
    [Nazwa_Asort] nvarchar(200) DEFAULT '', [WSP_PRZEL_WSP4] decimal(19,4) DEFAULT 1, [zkraj_pochodzenia] nvarchar(50) DEFAULT '', [ID_RECEPTURY] int DEFAULT 0, [zddout_ilosc_normatyw] decimal(19,4) DEFAULT 0,
    [ZDDOUT_WART_VAT_Odl] decimal(19,2) DEFAULT 0, [ZDDOUT_WART_NETTO_ODL] decimal(19,2) DEFAULT 0,
    [zddout_ilosc_dowyd_mag] decimal(19,4) DEFAULT 0, [zean_wybrany] nvarchar(50) DEFAULT '', [wartoscpo] decimal(19,2) DEFAULT 0
)
GO
-- stock per product, batch and place, and the scratch rows a document change is summed from
CREATE TABLE [dbo].[STANY_MAGAZYNOWE] (
    [PROD_ID] int, [id_GrProd] int, [id_sklepu] int, [magazyn_id] int, [ALOKACJA_ID] int, [cenamag] decimal(19,2), [id_parti] int,
    [ilosc_razem] decimal(19,4) DEFAULT 0, [ilosc_zak] decimal(19,4) DEFAULT 0, [ilosc_mmp] decimal(19,4) DEFAULT 0, [ilosc_mmw] decimal(19,4) DEFAULT 0,
    [Ilosc_RnP] decimal(19,4) DEFAULT 0, [Ilosc_zwr] decimal(19,4) DEFAULT 0, [Ilosc_rozch] decimal(19,4) DEFAULT 0, [Ilosc_zwrsw] decimal(19,4) DEFAULT 0,
    [Ilosc_RnpZwr] decimal(19,4) DEFAULT 0, [Ilosc_przych] decimal(19,4) DEFAULT 0, [dzien] datetime, [ddout_id] int DEFAULT 0
)
GO
CREATE TABLE [dbo].[STANY_MAGAZYNOWE_WYC] (
    [userstr1] nvarchar(300), [PROD_ID] int, [id_GrProd] int, [id_sklepu] int, [magazyn_id] int, [ALOKACJA_ID] int, [cenamag] decimal(19,2),
    [id_parti] int, [pole1] decimal(19,4), [pole2] decimal(19,4), [dzien] datetime
)
GO
-- messages between drivers, customers and the office, and the drivers' last positions
CREATE TABLE [dbo].[KONTRAHENCI_SPRAWY] (
    [id_sprawy] int IDENTITY(1,1) PRIMARY KEY, [ID_TRASY] int, [KONH_ID] int, [ODKOGO] nvarchar(100), [DOKOGO] nvarchar(100),
    [OPIS] nvarchar(max), [DATA] datetime, [data_odczytu] datetime, [id_sklepu] int DEFAULT 0, [StatusID] int DEFAULT 0, [rodzajid] int DEFAULT 0,
    [wiadomosckrotka] int DEFAULT 0, [sys_opis_operacji] nvarchar(500) DEFAULT '', [login_id_powiadomienia_str] nvarchar(200) DEFAULT '', [Data_Set_wykonano] datetime
)
GO
CREATE TABLE [dbo].[kierowca_pozycja_aktualna] ([id_trasy] int, [pozycja] nvarchar(200), [data] datetime)
GO
-- the file store and its queue
CREATE TABLE [dbo].[Wymiana_Katalogi] (
    [countt] int IDENTITY(1,1) PRIMARY KEY, [Serwis] nvarchar(50), [NazwaKatalogu] nvarchar(200), [NazwaPliku] nvarchar(200),
    [ZawartoscPlik] nvarchar(max), [Utworzył] nvarchar(100)
)
GO
CREATE TABLE [dbo].[Wymiana_Kolejka] (
    [countt] int IDENTITY(1,1) PRIMARY KEY, [Serwis] nvarchar(50), [NazwaKatalogu] nvarchar(200), [NazwaPliku] nvarchar(200),
    [ZawartoscPlik] nvarchar(max), [Utworzył] nvarchar(100)
)
GO
-- data exchanged with shop (sk_) and warehouse (em_) devices, by device licence code
CREATE TABLE [dbo].[sk_dane_do_serwera] ([countt] int IDENTITY(1,1) PRIMARY KEY, [licencja] nvarchar(100), [nazwa] nvarchar(200), [wersja] nvarchar(50), [dane] nvarchar(max))
GO
CREATE TABLE [dbo].[em_dane_do_serwera] ([countt] int IDENTITY(1,1) PRIMARY KEY, [licencja] nvarchar(100), [nazwa] nvarchar(200), [wersja] nvarchar(50), [dane] nvarchar(max))
GO
CREATE TABLE [dbo].[sk_dane_do_urzadzenia] ([countt] int IDENTITY(1,1) PRIMARY KEY, [licencja] nvarchar(100), [nazwa] nvarchar(200), [wersja] nvarchar(50), [dane] nvarchar(max))
GO
CREATE TABLE [dbo].[em_dane_do_urzadzenia] ([countt] int IDENTITY(1,1) PRIMARY KEY, [licencja] nvarchar(100), [nazwa] nvarchar(200), [wersja] nvarchar(50), [dane] nvarchar(max))
GO
CREATE TABLE [dbo].[sk_dane_do_urzadzenia_archiwum] ([countt] int IDENTITY(1,1) PRIMARY KEY, [licencja] nvarchar(100), [nazwa] nvarchar(200), [wersja] nvarchar(50), [dane] nvarchar(max))
GO
CREATE TABLE [dbo].[em_dane_do_urzadzenia_archiwum] ([countt] int IDENTITY(1,1) PRIMARY KEY, [licencja] nvarchar(100), [nazwa] nvarchar(200), [wersja] nvarchar(50), [dane] nvarchar(max))
GO
-- the menu of an Android application per user
CREATE TABLE [dbo].[APK_mnu] ([uid] int, [NazwaAPK] nvarchar(50), [NazwaMenu] nvarchar(100), [NazwaOpcji] nvarchar(100))
GO
-- dispatch: parameters of documents (a released order), customer groups, the drivers of a customer per run,
-- and products' numbered parameters
CREATE TABLE [dbo].[DOK_PARAMETRY2] ([dok_id] int, [dok_rodz_id] int, [id_parametru] int, [ddout_data_wyst] datetime, [WartoscL] decimal(19,4) DEFAULT 0)
GO
CREATE TABLE [dbo].[S_Grupy_Kontrahentow] ([id_GrKonh] int IDENTITY(1,1) PRIMARY KEY, [Grupa_Konh] nvarchar(100))
GO
CREATE TABLE [dbo].[KONTRAHENCI_KIEROWCY] (
    [konh_id] int, [wyjazd] int DEFAULT 0, [SZABLON] nvarchar(50) DEFAULT '', [ID_GRPROD] int DEFAULT 0, [czyswiateczne] int DEFAULT 0, [kier_id1] int DEFAULT 0, [kier_id2] int DEFAULT 0, [kier_id3] int DEFAULT 0, [kier_id4] int DEFAULT 0,
    [kier_id5] int DEFAULT 0, [kier_id6] int DEFAULT 0, [kier_id7] int DEFAULT 0, [kier_id8] int DEFAULT 0
)
GO
CREATE TABLE [dbo].[PRODUKTY_PARAMETRY2] ([prod_id] int, [id_parametru] int, [wartoscl] decimal(19,4) DEFAULT 0, [wartoscM] nvarchar(100) DEFAULT '')
GO
-- settings per user
CREATE TABLE [dbo].[UZYTKOWNICY_SETUP] ([user_id] int, [nazwa] nvarchar(200), [Wartosc] nvarchar(max))
GO
-- discounts and special prices per customer, group, product, day and hour
CREATE TABLE [dbo].[KONTRAHENCI_RABATY_CEN] (
    [countt] int IDENTITY(1,1) PRIMARY KEY, [konh_id] int DEFAULT 0, [prod_id] int DEFAULT 0, [id_grprod] int DEFAULT 0,
    [grupaaso1] nvarchar(50) DEFAULT '', [grupaaso2] nvarchar(50) DEFAULT '', [grupaaso3] nvarchar(50) DEFAULT '', [grupaaso4] nvarchar(50) DEFAULT '',
    [grupaaso5] nvarchar(50) DEFAULT '', [grupaaso6] nvarchar(50) DEFAULT '', [grupaaso7] nvarchar(50) DEFAULT '', [id_gr_konh] int DEFAULT 0,
    [id_gr_konh2] int DEFAULT 0, [ID_GRKO_INSTR] int DEFAULT 0, [nazwaCennika] nvarchar(50) DEFAULT '', [DzienTygodnia] nvarchar(20) DEFAULT '',
    [DataOD] datetime, [DataDO] datetime, [odgodziny] int DEFAULT 0, [dogodziny] int DEFAULT 0,
    [ILOSC_GROD] decimal(19,4) DEFAULT 0, [ILOSC_GRDO] decimal(19,4) DEFAULT 0, [WARTOSC_GROD] decimal(19,2) DEFAULT 0, [WARTOSC_GRDO] decimal(19,2) DEFAULT 0,
    [rabat] decimal(19,2) DEFAULT 0, [ZLRABAT] decimal(19,2) DEFAULT 0, [ZLRABAT_B] decimal(19,2) DEFAULT 0, [CENA_PO_RABACIE] decimal(19,2) DEFAULT 0,
    [CENA_PO_RABACIE_B] decimal(19,2) DEFAULT 0, [CENA_PO_RABACIE_n2] decimal(19,2) DEFAULT 0, [CENA_PO_RABACIE_b2] decimal(19,2) DEFAULT 0, [CENA_PO_RABACIE_P1] decimal(19,2) DEFAULT 0,
    [CENA_PO_RABACIE_P1_B] decimal(19,2) DEFAULT 0, [CENA_PO_RABACIE_P2] decimal(19,2) DEFAULT 0, [CENA_PO_RABACIE_P2_B] decimal(19,2) DEFAULT 0, [ZablokujPrzyjZwr] int DEFAULT 0,
    [zeznazamnp] int DEFAULT 0, [ProcentPodwyzszeniazamowien] decimal(19,2) DEFAULT 0, [IloscPodwyzszeniazamowien] decimal(19,4) DEFAULT 0, [IloscPodwyzszeniazamowien1] decimal(19,4) DEFAULT 0,
    [IloscPodwyzszeniazamowien2] decimal(19,4) DEFAULT 0, [IloscPodwyzszeniazamowien3] decimal(19,4) DEFAULT 0, [IloscPodwyzszeniazamowien4] decimal(19,4) DEFAULT 0, [IloscPodwyzszeniazamowien5] decimal(19,4) DEFAULT 0,
    [IloscPodwyzszeniazamowien6] decimal(19,4) DEFAULT 0, [IloscPodwyzszeniazamowien7] decimal(19,4) DEFAULT 0
)
GO
-- product batches (partie) with their EAN codes
CREATE TABLE [dbo].[S_PARTIE] (
    [id_parti] int IDENTITY(1,1) PRIMARY KEY, [Numer_parti] nvarchar(50) DEFAULT '', [Prod_id] int, [KODEan] nvarchar(50) DEFAULT '',
    [POJEMNOSC_OPAKOWNIA] decimal(19,4) DEFAULT 0, [Termin_waznosci] datetime, [Konh_id] int DEFAULT 0, [wagawyprodukowana] decimal(19,4) DEFAULT 0
)
GO
-- the warehouse handheld: storage places, production lines, users' warehouses, shop parameters, scans, needs
CREATE TABLE [dbo].[S_ALOKACJE] (
    [alokacja_id] int IDENTITY(1,1) PRIMARY KEY, [magazyn_id] int DEFAULT 0, [magaz] nvarchar(20) DEFAULT '', [regal] nvarchar(20) DEFAULT '',
    [polka] nvarchar(20) DEFAULT '', [miejs] nvarchar(20) DEFAULT ''
)
GO
CREATE TABLE [dbo].[S_LINIEPRODUKCYJNE] (
    [id_lini] int IDENTITY(1,1) PRIMARY KEY, [nazwa] nvarchar(100), [mag_id] int DEFAULT 0, [konh_id] int DEFAULT 0, [act_mag] int DEFAULT 0, [Active] int DEFAULT -1
)
GO
CREATE TABLE [dbo].[UZYTKOWNICY_MAGAZYNY] ([user_id] int, [Magazyn_id] int, [addmenu] nvarchar(200) DEFAULT '')
GO
CREATE TABLE [dbo].[KONTRAHENCI_PARAMETRY] ([konh_id] int, [jestsklepStacionarny] int DEFAULT 0, [ActMagazyn] int DEFAULT 0, [id_rodzaju_szablonu] int DEFAULT 0,
    [otwarty_tyd_do] nvarchar(5) DEFAULT '', [otwarty_sob_do] nvarchar(5) DEFAULT '', [otwarty_nie_do] nvarchar(5) DEFAULT '')
GO
CREATE TABLE [dbo].[DOK_ZDJECIA] (
    [countt] int IDENTITY(1,1) PRIMARY KEY, [dok_rodz_id] int, [dok_ID] int, [ZDJECIE_NAZWAPLIKU] nvarchar(200), [ZDJECIE_RODZAJ] nvarchar(20),
    [ZDJECIE_komentarz] nvarchar(500), [ZDJECIE_kierunek] nvarchar(20), [ZDJECIE_IMG] varbinary(max)
)
GO
CREATE TABLE [dbo].[ZAPOTRZEBOWANIE_ZAMOWIENIA] (
    [magazyn_id] int, [sklep_id] int, [id_grprod] int, [prod_id] int, [data] datetime, [ilosc] decimal(19,4) DEFAULT 0,
    [iloscmag] decimal(19,4) DEFAULT 0, [pojopakwania] decimal(19,4) DEFAULT 0
)
GO
-- the shop, driver and customer apps (ws_ekierowca, ws_eodbiorca, ws_eodbiorcy, ws_esklep, ws_esklepy):
-- order templates per weekday, comments and cake features of order lines, order kinds and cake-order fields
CREATE TABLE [dbo].[DOK_ZAM_SZABLONY] (
    [countt] int IDENTITY(1,1) PRIMARY KEY, [konh_id] int, [id_sklepu] int DEFAULT 0, [dzien] nvarchar(20), [czyswiateczne] int DEFAULT 0,
    [ACTIVE] int DEFAULT -1, [id_rodzaju_szablonu] int DEFAULT 0, [ID_GRPROD] int DEFAULT 0, [tryb] int DEFAULT 0, [wyjazd] int DEFAULT 0,
    [prod_id] int, [znacznikwydruku] int DEFAULT 0, [ilosc1] decimal(19,6) DEFAULT 0, [ilosc2] decimal(19,6) DEFAULT 0, [ilosc3] decimal(19,6) DEFAULT 0,
    [ilosc4] decimal(19,6) DEFAULT 0, [ilosc5] decimal(19,6) DEFAULT 0, [ilosc6] decimal(19,6) DEFAULT 0, [ilosc7] decimal(19,6) DEFAULT 0, [ilosc8] decimal(19,6) DEFAULT 0
)
GO
CREATE TABLE [dbo].[DOK_ZAM_KOMENTARZE] (
    [countt] int IDENTITY(1,1) PRIMARY KEY, [zam_id] int, [prod_id] int, [id_poz] int DEFAULT 0, [wyjazd] int DEFAULT 0,
    [OdbiorcaStr1] nvarchar(200) DEFAULT '', [tekst0] nvarchar(max) DEFAULT '', [TEKST1] nvarchar(max) DEFAULT '', [tekst2] nvarchar(max) DEFAULT '', [tekst3] nvarchar(max) DEFAULT ''
)
GO
CREATE TABLE [dbo].[DOK_ZAM_ZAWART_CECHY] (
    [countt] int IDENTITY(1,1) PRIMARY KEY, [zam_id] int, [kurs] int DEFAULT 0, [wyjazd] int DEFAULT 0, [prod_id] int, [id_poz] int DEFAULT 0,
    [NRCECHY] int, [sur_id] int DEFAULT 0, [OpisCechy] nvarchar(500) DEFAULT ''
)
GO
CREATE TABLE [dbo].[S_zamowienia_rodzaje] ([ID_RODZAJU_ZAM] int IDENTITY(1,1) PRIMARY KEY, [nazwa] nvarchar(100), [warunekzapytanie] nvarchar(500) DEFAULT '', [ACTIVE] int DEFAULT -1, [act_ezam] int DEFAULT -1)
GO
CREATE TABLE [dbo].[S_Zamowienia_detal] (
    [id_lp] int IDENTITY(1,1) PRIMARY KEY, [Nazwa] nvarchar(100), [id_cechy] int DEFAULT 0, [rodzajpola] int DEFAULT 0, [komunikat] nvarchar(200) DEFAULT '', [active] int DEFAULT -1
)
GO
CREATE TABLE [dbo].[S_Zamowienia_detal_slownik] ([id_lp] int IDENTITY(1,1) PRIMARY KEY, [id_zd] int, [nazwa] nvarchar(100), [active] int DEFAULT -1)
GO
-- corrective invoices, payments (RUD) and their kinds, surveys, deleted documents, shop logins and cashiers
CREATE TABLE [dbo].[DOK_KFA] (
    [DDOUT_ID] int IDENTITY(1,1) PRIMARY KEY, [DDOUT_DATA_WYST] datetime, [KONH_ID] int, [ID_SKLEPU] int DEFAULT 0, [STATUS_ID] int DEFAULT 0,
    [DDOUT_NUMER] nvarchar(50), [ddout_wart_vat] decimal(19,2) DEFAULT 0, [ddout_wart_n] decimal(19,2) DEFAULT 0, [wart_kp] decimal(19,2) DEFAULT 0, [id_grprod] int DEFAULT 0
)
GO
CREATE TABLE [dbo].[S_RUD] ([id_RUD] int IDENTITY(1,1) PRIMARY KEY, [Nazwa] nvarchar(100), [Rodzajpola] int DEFAULT 0, [komunikat] nvarchar(200) DEFAULT '', [active] int DEFAULT -1, [id_lp] int DEFAULT 0)
GO
CREATE TABLE [dbo].[DOK_RUD] ([DDOUT_ID] int IDENTITY(1,1) PRIMARY KEY, [DDOUT_DATA_WYST] datetime, [KONH_ID] int, [FAKOUT_WYST] nvarchar(100) DEFAULT '', [data_utworzenia] datetime DEFAULT GETDATE())
GO
CREATE TABLE [dbo].[DOK_RUD_ZAWART] ([countt] int IDENTITY(1,1) PRIMARY KEY, [DDOUT_ID] int, [id_RUD] int, [kwota] decimal(19,2) DEFAULT 0, [zdata_operacji] datetime DEFAULT GETDATE())
GO
CREATE TABLE [dbo].[S_ANKIETY_SKL] ([id_pytania] int IDENTITY(1,1) PRIMARY KEY, [Pytanie] nvarchar(500), [typ] nvarchar(20) DEFAULT '', [active] int DEFAULT -1)
GO
CREATE TABLE [dbo].[DOK_ANS] ([DDOUT_ID] int IDENTITY(1,1) PRIMARY KEY, [DDOUT_DATA_WYST] datetime, [KONH_ID] int)
GO
CREATE TABLE [dbo].[DOK_ANS_ZAWART] ([countt] int IDENTITY(1,1) PRIMARY KEY, [DDOUT_ID] int, [id_pytania] int, [odpowiedz] nvarchar(max))
GO
CREATE TABLE [dbo].[USUNIETO] (
    [poprawiano_id] int IDENTITY(1,1) PRIMARY KEY, [rodzaj] nvarchar(50), [id_dokumentu] int, [id_kontrahenta] int, [data_dokumentu] datetime,
    [data_usuniecia] datetime, [kto_usunol] nvarchar(100), [login_id] int DEFAULT 0, [operacja] nvarchar(100), [ip] nvarchar(50), [komp] nvarchar(100)
)
GO
CREATE TABLE [dbo].[USUNIETO_ZAWART] ([countt] int IDENTITY(1,1) PRIMARY KEY, [poprawiano_id] int, [ddout_id] int, [prod_id] int, [id_poz] int, [zddout_ilosc] decimal(19,6) DEFAULT 0, [ilosc_wds] decimal(19,6) DEFAULT 0)
GO
CREATE TABLE [dbo].[Kontrahenci_loginy] ([konh_id] int, [konh_login] nvarchar(100), [konh_haslo] nvarchar(100), [active] int DEFAULT -1, [ActESklep_z] nvarchar(100) DEFAULT '')
GO
CREATE TABLE [dbo].[Kontrahenci_kasyekspedientki] ([countt] int IDENTITY(1,1) PRIMARY KEY, [konh_id] int, [NazwiskoIImie] nvarchar(100), [haslo] nvarchar(100), [ActESklep_z] nvarchar(100) DEFAULT '')
GO
-- shop equipment and where it stands
CREATE TABLE [dbo].[SRODKI_TRWALE] ([id] int IDENTITY(1,1) PRIMARY KEY, [Nazwa_st] nvarchar(200), [Opis] nvarchar(max), [RODZDOK] int, [data_n] datetime, [data_wpr_e] datetime, [data_zdj_e] datetime)
GO
CREATE TABLE [dbo].[SRODKI_TRWALE_MIEJSCA] (
    [countt] int IDENTITY(1,1) PRIMARY KEY, [id] int, [id_sklepu] int, [ODDNIA] datetime, [active] int DEFAULT -1, [sys_opis_operacji] nvarchar(500) DEFAULT '',
    [IMGD3] varbinary(max), [IMGD_PATH] nvarchar(300) DEFAULT '', [DataOtrzymania] datetime, [OpisOtrzymania] nvarchar(500) DEFAULT '', [OsobaPrzyjmujaca] nvarchar(100) DEFAULT '',
    [DataStwierdzeniaZniszczenia] datetime, [OpisZniszczenia] nvarchar(500) DEFAULT '', [OsobaStwierdzajacaZniszczenie] nvarchar(100) DEFAULT '',
    [DataZdaniaPrzeniesienia] datetime, [OpisZdaniaPrzeniesienia] nvarchar(500) DEFAULT '', [OsobaWykonujacaZdaniePrzeniesienie] nvarchar(100) DEFAULT '',
    [OsobaWykonujaca] nvarchar(100) DEFAULT '', [TerminPrzegladu] datetime, [TerminZdaniaPrzeniesinia] datetime
)
GO
CREATE TABLE [dbo].[PRODUKTY_ZEZWOLENIE_CZASOWE] ([prod_id] int, [rodzaj_id] int, [oddnia] datetime, [dodnia] datetime)
GO
