-- The database the services read and write, in T-SQL as SQL Server takes it: the tables and
-- columns that the jobs use, with the types that the code reads.

-- read by Polaczenie_Baza when it is created
CREATE TABLE [dbo].[NIERUSZAC] (
    [NumerWersji] nvarchar(20), [NumerKompilacji] nvarchar(20), [NumerPodWersji] nvarchar(20),
    [NumerPodWersjiDOD] nvarchar(20), [Numer_ZDNIA] nvarchar(20), [MiesiacProgramu] nvarchar(20)
)
GO
CREATE TABLE [dbo].[SETUP] (
    [id] int IDENTITY(1,1) PRIMARY KEY, [nazwa] nvarchar(100) NOT NULL, [wartosc] nvarchar(max)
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
    [ActeOdbiorcy] int NOT NULL DEFAULT 0, [ActeOdbiorcy_z] nvarchar(200) DEFAULT '', [ActeOdbiorcy_z_dta] datetime, [ActeOdbiorcy_w_dta] datetime
)
GO
-- devices (scales, tills, handhelds)
CREATE TABLE [dbo].[S_WAGI] (
    [IDwagi] int PRIMARY KEY, [wagaRodzaj] int, [konh_id] int, [sm_id] int, [Grupaaso] nvarchar(100), [RodzajAso] nvarchar(100), [GrupaProd] nvarchar(100)
)
GO
