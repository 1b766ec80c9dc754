/*
 * Answers device requests for product, shop and driver lists, stock levels and today's issue and
 * receipt documents (dok_mw and dok_mp). It does this by building SQL text, running it through pb1
 * helpers and returning plain strings, or a Product from MAG_StanMagazynuGlowny. Most methods
 * first check user, g and idurzadzenia with pb1.IsTokenOkIU. On failure they return marker strings
 * such as "Błąd", "Brak" or "log" rather than throwing, and log exceptions through
 * pb1.dologuBłądIU. Dodaj_DOK_kier_naz_skrot returns or creates a document keyed by the same
 * DDOUT_ID column that ZmienPolaDokpzTakNie filters on. StanyMagazynu hands off to StanyMagazynuAL
 * when saAlokacje reports allocations for the warehouse.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.ServiceModel;
using System.Data.SqlClient;
using System.Web.Security;

using System.Text.RegularExpressions;

namespace welrotix
{
    public partial class ws_emag : System.Web.Services.WebService
    {
        /// <summary>
        /// Sets a 0/1 column on one document row, writing the opposite of the value sent: wartosc
        /// "NIE" stores 1 and any other text stores 0. For example, pole "czy_wyslany", Tablica
        /// "dok_mw", dokid "42" and wartosc "NIE" gives "Update t set czy_wyslany=1 from [dok_mw]
        /// as t where t.DDOUT_ID=42".
        /// </summary>
        [WebMethod]
        public string ZmienPolaDokpzTakNie(string user, string g, string idurzadzenia, string Tablica, string dokid, string pole, string wartosc)
        {
            string sql;
            // pole and Tablica are concatenated straight into the statement, so they are limited
            // to word characters, dots and (for pole) square brackets. A null or empty value is
            // turned into "" and fails the "+" quantifier, which returns "Błąd".
            if (!Regex.IsMatch(pole ?? "", @"^[\w\.\[\]]+$") || !Regex.IsMatch(Tablica ?? "", @"^[\w\.]+$"))
            {
                return "Błąd";
            }
            long dokidNr;
            // dokid goes into the WHERE clause unquoted, so it must parse as a long: "123" passes,
            // while "12a" or "" return "Błąd" before any SQL is built.
            if (!long.TryParse(dokid, out dokidNr))
            {
                return "Błąd";
            }
            if (wartosc.Equals("NIE"))
            {
                sql = string.Format("Update t set " + pole + "=1 from [{0}] as t where t.DDOUT_ID={1}", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(dokid));
                return pb1.WykonajUPD_pusta(user, g, idurzadzenia, sql);
            }
            else
            {
                sql = string.Format("Update t set " + pole + "=0 from [{0}] as t where t.DDOUT_ID={1}", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(dokid));
                return pb1.WykonajUPD_pusta(user, g, idurzadzenia, sql);
            }
        }
        /// <summary>
        /// Lists the short names of active contractors that are either in the KS card file or have
        /// a Kontrahenci_parametry row flagged as a stationary shop. The token check sits outside
        /// the try, so an exception there is not logged by this method.
        /// </summary>
        public string Zwroc_List_Sklepy(string user, string g, string idurzadzenia)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_List_Sklepy"))
            {
                return "Błąd";
            }
            try
            {
                // The correlated "select top 1 1 ... = 1" is a presence test: it yields 1 when at
                // least one parameter row with jestsklepStacionarny<>0 exists, and NULL otherwise,
                // which fails the comparison.
                string sql = @"Select Konh_naz_skrot from KOntrahenci where konh_activ<>0 and (kartotekakh='KS' or (select top 1 1 from Kontrahenci_parametry where Kontrahenci_parametry.konh_id=kontrahenci.konh_id and Kontrahenci_parametry.jestsklepStacionarny<>0)=1)";
                var df = new string[] { "Konh_naz_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, df);

            }
            catch (Exception ex)
            {
                // Handle exception.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_List_Sklepy:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Returns PROD_NAZWA_ID of every product with prod_on&lt;&gt;0, in whatever row order the
        /// server produces, formatted by pb1.SQL_Select_ciag_PZ_pusta.
        /// </summary>
        public string Zwroc_List_Produktow(string user, string g, string idurzadzenia)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Błąd";
                }
                string sql = @"Select PROD_NAZWA_ID from PRODUKTY where prod_on<>0";
                var df = new string[] { "PROD_NAZWA_ID" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, df);

            }
            catch (Exception ex)
            {
                // Handle exception.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_List_Produktow:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Lists active contractors in the 'ki' card file by short name, sorted alphabetically.
        /// </summary>
        public string Wypisz_kierowcy_konh_skrot(string user, string g, string idurzadzenia)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Błąd";
                }
                string sql = @"Select [KONH_NAZ_skrot] from KONTRAHENCI WHERE KartotekaKH='ki' and konh_activ<>0 order by KONH_NAZ_skrot";
                var df = new string[] { "KONH_NAZ_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, df);


            }
            catch (Exception ex)
            {
                // Handle exception.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Odbiorcy_KONH_NAZ_skrot:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Builds today's issue/receipt summary per product for one driver, shift (kurs),
        /// warehouse, shop and product group. Each returned row reads "&lt;Pskr value&gt; ~~
        /// name~~wyd:~~ issued~~przyj:~~ received", sorted by prod_numer_id.
        /// </summary>
        public string WydaiaPrzyjeciaMWMP(string user, string g, string idurzadzenia, string kier_skrot,
            string rodzaj, string Magazyn, string Sklep, string GrupaProd, string kurs)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "WydaiaPrzyjeciaMWMP"))
                {
                    return "Błąd";
                }
                // Devices whose kind is "3" ignore the GrupaProd sent by the caller and use the
                // user's "TylkoGrPr" setup value instead. The substitution is logged through the
                // error log.
                if (zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia).Equals("3"))
                {
                    GrupaProd = zms.SYS_Setup_uzytkownia_READ_BN(user, g, idurzadzenia, "TylkoGrPr");
                    pb1.dologuBłądIU(user, g, idurzadzenia, "WydaiaPrzyjeciaMWMP:GrupaProd :" + GrupaProd);
                }

                // Placeholders: {0} driver short name, {1} product Rodzaj, {2} warehouse name, {3}
                // shop short name, {4} group code, {5} shift. A name that matches nothing becomes
                // id 0 through isnull. Dates are matched on the year, month and day of getdate(),
                // so only the server's current day counts. Sums are cast to decimal(19,3), so 2.5
                // shows as "2.500". When there is no movement of one kind, isnull turns that side
                // into '' rather than 0. The outer WHERE repeats both sums and keeps a product
                // only if at least one side is non-zero.
                string sql = string.Format(@"Select " + pb1.Pskr() + @" +' ~~ ' +prod_nazwa_id + '~~wyd:~~ ' + wyd + '~~przyj:~~ ' + prz  as opis 
                        From
                        (Select top 99999 p." + pb1.Pskr() + @" 
                        ,p.prod_nazwa_id
                        ,p.prod_numer_id
                        ,isnull((select replace(CAST(sum(dz.zddout_ilosc)  AS decimal(19,3)),'.','.') as Ilosc FROM [dok_mw_zawart] as dz inner join dok_mw as d on dz.ddout_id=d.ddout_id inner join Kontrahenci as K on K.konh_id=d.kier_id where dz.prod_id=p.Prod_id 
                            and k.konh_naz_skrot= '{0}' 
                            and zmiany_nr='{5}' 
                            and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) 
                            and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{3}'),0)  
                            and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{4}'),0) 
                            and year(ddout_data_wyst)=year(getdate()) and month(ddout_data_wyst)=month(getdate())  and day(ddout_data_wyst)=day(getdate())
                        ),'') as wyd
                        ,isnull((select replace(CAST(sum(dz.zddout_ilosc)  AS decimal(19,3)),'.','.') as Ilosc FROM [dok_mp_zawart] as dz inner join dok_mp as d on dz.ddout_id=d.ddout_id inner join Kontrahenci as K on K.konh_id=d.kier_id where dz.prod_id=p.Prod_id 
                        and k.konh_naz_skrot= '{0}' 
                        and zmiany_nr='{5}' 
                        and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) 
                        and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{3}'),0)  
                        and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{4}'),0) 
                        and year(ddout_data_wyst)=year(getdate()) and month(ddout_data_wyst)=month(getdate())  and day(ddout_data_wyst)=day(getdate())
                        ),'') as prz
                        from Produkty as P 
                        Where p.prod_on<>0 
                            and p.Rodzaj='{1}' 
                            and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{4}'),0)
                            and (
                                   isnull((
                                        select sum(dz.zddout_ilosc) FROM [dok_mw_zawart] as dz inner join dok_mw as d on dz.ddout_id=d.ddout_id inner join Kontrahenci as K on K.konh_id=d.kier_id where dz.prod_id=p.Prod_id 
                                        and k.konh_naz_skrot= '{0}' 
                                        and zmiany_nr='{5}' 
                                        and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) 
                                        and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{3}'),0)  
                                        and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{4}'),0) 
                                        and year(ddout_data_wyst)=year(getdate()) and month(ddout_data_wyst)=month(getdate())  and day(ddout_data_wyst)=day(getdate())
                                    ),0)<>0 
                                or isnull((
                                    select sum(dz.zddout_ilosc) FROM [dok_mp_zawart] as dz inner join dok_mp as d on dz.ddout_id=d.ddout_id inner join Kontrahenci as K on K.konh_id=d.kier_id where dz.prod_id=p.Prod_id 
                                    and k.konh_naz_skrot= '{0}' 
                                    and zmiany_nr='{5}' 
                                    and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) 
                                    and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{3}'),0)  
                                    and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{4}'),0) 
                                    and year(ddout_data_wyst)=year(getdate()) 
                                    and month(ddout_data_wyst)=month(getdate())  and day(ddout_data_wyst)=day(getdate())
                                    ),0)<>0
                                )
                        group by p.prod_numer_id,p." + pb1.Pskr() + @",p.prod_id,p.prod_nazwa_id
                        ) as ttt
                        order by prod_numer_id",
                                zmr.ReplaceAmrykany(kier_skrot),
                                zmr.ReplaceAmrykany(rodzaj),
                                zmr.ReplaceAmrykany(Magazyn),
                                zmr.ReplaceAmrykany(Sklep),
                                zmr.ReplaceAmrykany(GrupaProd),
                                zmr.ReplaceAmrykany(kurs));
                // The single output column opis is the concatenated display line built in the
                // outer SELECT.
                var df = new string[] { "opis" };
                try
                {
                    // A failure in this inner call returns "Błąd" without the logging done by the
                    // outer catch.
                    return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, df);
                }
                catch
                {
                    return "Błąd";
                }

            }
            catch (Exception ex)
            {
                // Handle exception.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:WydaiaPrzyjeciaMWMP:" + ex.ToString());
                return "Błąd";
            }
        }
        //Dodaj_DOK
        public string Dodaj_DOK_kier_naz_skrot(string user, string g, string idurzadzenia, string Tablica, string kier_naz_skrot, string Magazyn, string Sklep, string GrupaProd, string Status, string kurs)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Dodaj_DOK_kier_naz_skrot"))
            {
                return "Błąd";
            }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, kier_naz_skrot);
                if (Status.Equals("")) { Status = "1"; }
                Status = "0";
                // Same device-kind "3" override as in WydaiaPrzyjeciaMWMP, so the duplicate check
                // and the insert both use the user's configured group.
                if (zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia).Equals("3"))
                {
                    GrupaProd = zms.SYS_Setup_uzytkownia_READ_BN(user, g, idurzadzenia, "TylkoGrPr");
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Dodaj_DOK_kier_naz_skrot:GrupaProd :" + GrupaProd);
                }
                // When pb1.NIP equals this fixed string, the group is forced to "P2". This runs
                // after the device-kind override and therefore wins over it.
                if (pb1.NIP.Equals("0000000000"))
                {
                    GrupaProd = "P2";
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Dodaj_DOK_kier_naz_skrot:GrupaProd :" + GrupaProd);
                }
                pb1.dologuIU(user, g, idurzadzenia, Magazyn);

                //sprawdzenie czy nie dubel
                string sql = string.Format(@"SELECT top 1 DDOUT_ID FROM {3} 
                            where kier_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{0}'),0) 
                            and year(ddout_data_wyst)=year(getdate()) and month(ddout_data_wyst)=month(getdate())  and day(ddout_data_wyst)=day(getdate())
                            and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                            and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{10}'),0) 
                            and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{6}'),0)
                            and  zmiany_nr='{9}'
                            order by DDOUT_ID desc",
                                 zmr.ReplaceAmrykany(kier_naz_skrot),
                                 DateTime.Now.Month.ToString(),
                                 DateTime.Now.Year.ToString(),
                                 zmr.ReplaceAmrykany(Tablica), "",
                                 zmr.ReplaceAmrykany(Status),
                                 zmr.ReplaceAmrykany(GrupaProd),
                                 zmr.ReplaceAmrykany(Magazyn),
                                 zmr.ReplaceAmrykany(user),
                                 zmr.ReplaceAmrykany(kurs),
                                 zmr.ReplaceAmrykany(Sklep));
                // The try below returns the existing id. If reading ret1[0] throws, the empty
                // catch treats it as "no duplicate" and execution goes on to create a document.
                var df = new string[] { "DDOUT_ID" };
                string[] ret1 = pb1.SQL_Select(user, g, idurzadzenia, sql, df);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, ret1[0]);
                    return ret1[0];
                }
                catch { }
                // zmi supplies SQL expressions for the next number, its text form and the document
                // kind. They are embedded as subqueries in the INSERT, so they are evaluated by
                // the database in the same statement.
                string sql_num = zmi.Get_Sql_numndok(user, g, idurzadzenia, Tablica, "", Magazyn, GrupaProd, Sklep, "", "0", zmi.typnum(), "", "");
                string sql_tekst = zmi.Get_Sql_numerstr(user, g, idurzadzenia, Tablica, "", Magazyn, GrupaProd, Sklep, "", "0", zmi.typnum(), "", "");
                string sql_rod_dok = zmi.Get_Sql_rodzdok(Tablica);

                string sql2 = "";
                // Only DOK_MW and DOK_MP, in any letter case, get an INSERT built. For other
                // tables sql2 stays empty when it reaches WykonajIIN_pusta.
                if (Tablica.ToUpper().Equals("DOK_MW") || Tablica.ToUpper().Equals("DOK_MP"))
                {
                    string MWPid = "0";
                    // The VALUES list is left open after RodzDok: the smz_id expression is
                    // appended below and the closing parenthesis is added last, so these three
                    // pieces must stay in this order. ID_GRPROD has no isnull, so an unknown group
                    // code stores NULL, while the driver, warehouse and shop fall back to 0.
                    // FAKOUT_WYST stores the user name, which the read-back query relies on.
                    sql2 = string.Format(@"
                                    Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,Kier_ID,STATUS_ID,MAGAZYN_ID,ID_GRPROD,DDOUT_NUMER,num_ndok,FAKOUT_WYST,zmiany_nr,id_sklepu,mwp_id,RodzDok,smz_id) 
                                    Values(
                                    getdate()
                                    ,getdate()
                                    ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{0}'),0)
                                    ,'{5}'
                                    ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                    ,(select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{6}')
                                    ,{4}
                                    ,{12}
                                    ,'{8}'
                                    ,'{9}'
                                    ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{10}'),0) 
                                    ,{11}
                                    ,{13}
                                    ",
                                        zmr.ReplaceAmrykany(kier_naz_skrot),
                                        DateTime.Now.Month.ToString(),
                                        DateTime.Now.Year.ToString(),
                                        zmr.ReplaceAmrykany(Tablica), sql_tekst,
                                        zmr.ReplaceAmrykany(Status),
                                        zmr.ReplaceAmrykany(GrupaProd),
                                        zmr.ReplaceAmrykany(Magazyn),
                                        zmr.ReplaceAmrykany(user),
                                        zmr.ReplaceAmrykany(kurs),
                                        zmr.ReplaceAmrykany(Sklep),
                                        zmr.ReplaceAmrykany(MWPid), sql_num, sql_rod_dok);

                    // If zmi.Get_w_s_wagi returns an expression for "sm_id", it becomes the smz_id
                    // value. Otherwise sm_id is looked up in S_RODZAJ_MWP for ID_MWP equal to
                    // MWPid ("0"), defaulting to 0.
                    string sql3 = zmi.Get_w_s_wagi(user, g, idurzadzenia, "sm_id");
                    if (!sql3.Equals(""))
                    {
                        sql2 = sql2 + String.Format(@" ," + sql3 + "", "");
                    }
                    else
                    {
                        sql2 = sql2 + String.Format(@" ,isnull((Select top 1 sm_id from [S_RODZAJ_MWP] WHERE S_RODZAJ_MWP.ID_MWP='{0}'),0) ", MWPid);
                    }
                    sql2 = sql2 + string.Format(@" ) ", "");
                }

                // Any result other than "wykonano" is passed back to the caller unchanged.
                string ret = pb1.WykonajIIN_pusta(user, g, idurzadzenia, sql2);
                if (ret.Equals("wykonano"))
                {
                    // The new id is taken as the highest DDOUT_ID whose FAKOUT_WYST is this user.
                    // Another insert by the same user between the two statements would be returned
                    // instead.
                    string sqlb = string.Format("SELECT top 1 DDOUT_ID FROM {0} where FAKOUT_WYST='{1}' order by DDOUT_ID desc", Tablica, zmr.ReplaceAmrykany(user));
                    var dfb = new string[] { "DDOUT_ID" };
                    string[] ret2 = pb1.SQL_Select(user, g, idurzadzenia, sqlb, dfb);
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, ret2[0]);
                        return ret2[0];
                    }
                    catch (Exception ex)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029j):" + ex.ToString());
                        return "Błąd";
                    }
                }
                return ret;
            }
            catch (Exception ex)
            {
                // Handle exception.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_DOK:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// After a valid token check, returns the fixed list "1#2#3#" instead of reading anything
        /// from the database.
        /// </summary>
        public string Magazyn_Wypisz_Kursy(string user, string g, string idurzadzenia)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Magazyn_Wypisz_Kursy"))
                {
                    return "Błąd";
                }

                return "1#2#3#";
            }
            catch (Exception ex)
            {
                // Handle exception.
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądeMag_Magazyn_Wypisz_Kursy:" + ex.ToString());
                return "Błąd";
            }
        }



        //ActEMagazyn
        [WebMethod]
        public string SYS_Wyloguj(string user, string g, string idurzadzenia)
        {
            try
            {
                // Logs the device out under the constant "ActEMagazyn". An empty reply is replaced
                // with "!pusta!" so the caller always receives a non-empty marker.
                string sql = zms.SYS_Wyloguj_prv(user, g, idurzadzenia, "ActEMagazyn");
                if (sql.Equals(""))
                    sql = "!pusta!";
                return sql;
            }
            catch (Exception ex) { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eSYS_Wyloguj" + ex.ToString()); return "Błąd"; }
        }

        /// <summary>
        /// Passes straight through to zms with the same "ActEMagazyn" constant and performs no
        /// token check of its own.
        /// </summary>
        [WebMethod]
        public string SYS_ListaUserow(string user, string g, string idurzadzenia, string stanowisko, string Lokalizacja)
        {
            return zms.SYS_ListaUserow(user, g, idurzadzenia, stanowisko, Lokalizacja, "ActEMagazyn");
        }
        /// <summary>
        /// Exposes zms's device-kind lookup, the same call whose "3" result switches the product
        /// group in the document methods.
        /// </summary>
        [WebMethod]
        public string SYS_rodzaj_z_ID_urzadzenia(string user, string g, string idurzadzenia)
        {
            return zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia);
        }
        /// <summary>
        /// Lists the Pskr column of active products with act_sale_sklep&lt;&gt;0, ordered by
        /// prod_numer_id. The query has no {0}, so the sklep_skrot argument does not change the
        /// result.
        /// </summary>
        public string Wypisz_Produkty_skrot_na_sklepie(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_skrot_na_sklepie"))
                {
                    return "Błąd";
                }
                string sql = string.Format(@"SELECT 
                            p." + pb1.Pskr() + @" FROM produkty as p  
                        where prod_on<>0 and act_sale_sklep<>0 
                     order by p.prod_numer_id", zmr.ReplaceAmrykany(sklep_skrot));
                // The column name comes from pb1.Pskr(); the null-coalescing keeps the column
                // array from holding null.
                var df = new string[] { pb1.Pskr() ?? "" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, df);


            }
            catch (Exception ex)
            {
                // Handle exception.
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądeMAG_Wypisz_Produkty_skrot_na_sklepie:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Reports whether the warehouse named mag has any row in s_alokacje. StanyMagazynu treats
        /// only the exact string "1" as a yes. A failed token check returns "log", unlike the
        /// "Błąd" used elsewhere.
        /// </summary>
        [WebMethod]
        public string saAlokacje(string user, string g, string idurzadzenia, string mag)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "log";
                }


                // "top 1 1 as ok" yields a single value 1 when at least one allocation exists, so
                // the query never returns more than one row.
                string sql = string.Format(@"Select top 1 1 as ok from s_alokacje sa inner join s_magazyny as m on SA.MAGAZYN_ID = m.mag_id where m.nazwa='{0}'
                  ", zmr.ReplaceAmrykany(mag));
                var df = new string[] { "ok" };
                try
                {
                    return pb1.SQL_SelectStr(user, g, idurzadzenia, sql, df, "", "");
                }
                catch
                {
                    // A failure inside the select returns "brak" without logging. The outer catch
                    // appends the exception text to "Błąd".
                    return "brak";
                }
            }
            catch (Exception ex)
            {
                // Handle exception.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:MAG_StanMagazynuGlowny:" + ex.ToString());
                return "Błąd"+ex.ToString();
            }
        }
        /// <summary>
        /// Returns the main-warehouse total for one product code as a Product. Sign is always
        /// echoed from the request so the caller can match replies. Quantity carries the number, or
        /// "Błąd" on a token or unexpected failure, or "Brak" when the query or its first element
        /// cannot be read.
        /// </summary>
        public Product MAG_StanMagazynuGlowny(string user, string g, string idurzadzenia, string prodKod, string sign)
        {
            Product prod;
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    prod = new Product();
                    prod.Quantity = "Błąd";
                    prod.Sign = sign;
                    return prod;
                }

                // Main stock is the set of rows whose shop, product group and warehouse ids are
                // all 0. The sum is grouped per PROD_ID, so if several products share prod_kod,
                // only the first row returned is used below.
                string sql = string.Format(@"Select replace(CAST(sum(SM.ILOSC_RAZEM)  AS decimal(19,3)),'.','.') as Ilosc  FROM [STANY_MAGAZYNOWE] as SM
                    inner join  Produkty as P on P.PROD_ID = SM.PROD_ID
                    Where P.prod_kod = '{0}' and SM.ID_SKLEPU=0  and SM.ID_GRPROD=0 and SM.MAGAZYN_ID=0  group by P.PROD_ID", zmr.ReplaceAmrykany(prodKod));
                var df = new string[] { "Ilosc" };
                try
                {
                    string[] tabz = pb1.SQL_Select(user, g, idurzadzenia, sql, df);
                    prod = new Product();
                    prod.Quantity = tabz[0];
                    prod.Sign = sign;
                    return prod;
                }
                catch
                {
                    prod = new Product();
                    prod.Quantity = "Brak";
                    prod.Sign = sign;
                }
                return prod;
            }
            catch (Exception ex)
            {
                // Handle exception.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:MAG_StanMagazynuGlowny:" + ex.ToString());
                prod = new Product();
                prod.Quantity = "Błąd";
                prod.Sign = sign;
                return prod;
            }
        }
        /// <summary>
        /// Warehouse stock with storage locations. Each row reads "&lt;Pskr&gt; ~~ qty ~~  ~~
        /// MAGAZ-regal-polka-miejs ~~ EAN", with an empty third field so the five fields line up
        /// with those from StanyMagazynu.
        /// </summary>
        [WebMethod]
        public string StanyMagazynuAL(string user, string g, string idurzadzenia, string mag)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Błąd";
                }

                // Only batch rows (id_parti<>0) that have an allocation, belong to no shop and are
                // in product group 0 are counted. Grouping includes the four location parts, so a
                // product stored in two places gives two rows. HAVING drops locations whose total
                // is zero or negative.
                string sql = string.Format(@"Select p." + pb1.Pskr() + @" + ' ~~ ' + replace(CAST(sum(SM.ILOSC_RAZEM)  AS decimal(19,3)),'.','.') 
                      + ' ~~ ' + ' ~~ ' + SA.MAGAZ+'-'+SA.regal+'-'+SA.polka+'-'+SA.miejs  + ' ~~ ' + p.PROD_kod_ean 
                        as dane  
                        FROM [STANY_MAGAZYNOWE] as SM
                          inner join s_alokacje as SA on sm.ALOKACJA_ID = sa.alokacja_id 
                        inner join Produkty as P on P.PROD_ID = SM.PROD_ID
                        inner join S_magazyny as m on sm.MAGAZYN_ID = m.mag_id 
                        Where   m.nazwa='{0}' and sm.alokacja_id<>0 and sm.id_parti<>0
                          and p.prod_on<>0 
                          and SM.ID_SKLEPU=0 
                          and SM.ID_GRPROD=0 
                        group by p." + pb1.Pskr() + @",P.PROD_ID,SA.MAGAZ,SA.regal,sA.polka,SA.miejs,p.PROD_kod_ean
                        having sum(SM.ILOSC_RAZEM)>0                        
                        order by p." + pb1.Pskr() + "",
                        
                        zmr.ReplaceAmrykany(mag));
                var df = new string[] { "dane" };
                try
                {
                    return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, df);
                }
                catch
                {
                    return "Brak";
                }
            }
            catch (Exception ex)
            {
                // Handle exception.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_StanyMagazynu" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Returns positive stock per product for the warehouse named mag. Warehouses with
        /// allocations are handed to StanyMagazynuAL first, so they get location detail in the
        /// fourth field instead of an empty one.
        /// </summary>
        [WebMethod]
        public string StanyMagazynu(string user, string g, string idurzadzenia, string mag, string grupa_prod)
        {
            try
            {
                // saAlokacje runs its own token check. If it fails, "log" is not "1" and the check
                // below then returns "Błąd".
                if (saAlokacje(user, g, idurzadzenia, mag).Equals("1"))
                {
                    return StanyMagazynuAL(user, g, idurzadzenia, mag);
                }
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Błąd";
                }

                // Each row has five "~~"-separated fields: Pskr value, quantity to three decimals,
                // two empty fields and the EAN code.
                string sql = string.Format(@"Select p." + pb1.Pskr() + @" + ' ~~ ' + replace(CAST(sum(SM.ILOSC_RAZEM)  AS decimal(19,3)),'.','.') + ' ~~ ' + ''+ ' ~~ ' + ''+ ' ~~ ' + p.PROD_kod_ean as Ilosc
                        FROM [STANY_MAGAZYNOWE] as SM
                        inner join Produkty as P on P.PROD_ID = SM.PROD_ID
                        inner join S_magazyny as m on sm.MAGAZYN_ID = m.mag_id 
                        Where   m.nazwa='{0}'  and sm.id_parti<>0
                          and p.prod_on<>0 
                          and SM.ID_SKLEPU=0 
                          and SM.ID_GRPROD=0 ", zmr.ReplaceAmrykany(mag));
                // The optional group filter must be appended before the GROUP BY text added next.
                // A null grupa_prod throws here and ends up in the outer catch as "Błąd".
                if (!grupa_prod.Equals(""))
                {
                    sql = sql + String.Format(" and sm.id_grprod=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{0}'),0)", zmr.ReplaceAmrykany(grupa_prod));
                }
                sql = sql + string.Format(@"
                        group by p." + pb1.Pskr() + @",P.PROD_ID,p.PROD_kod_ean
                        having sum(SM.ILOSC_RAZEM)>0                        
                        order by p." + pb1.Pskr(), "");
                var df = new string[] { "Ilosc" };
                try
                {
                    return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, df);
                }
                catch
                {
                    return "Brak";
                }
            }
            catch (Exception ex)
            {
                // Handle exception.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_StanyMagazynu" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Per-shop totals of one product identified by its Pskr column value. Each row is "shop
        /// short name quantity", taken only from shop rows (ID_SKLEPU&lt;&gt;0) with product group
        /// and warehouse 0.
        /// </summary>
        public string MAG_StanMagazynuProduktdlaSklepow(string user, string g, string idurzadzenia, string prodnazskrot)
        {
            string IloscProduktu;
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    IloscProduktu = "Błąd";
                    return IloscProduktu;
                }

                // The value goes through zmr.ReplaceAmrykany and then has each single quote
                // doubled, because it sits inside a quoted SQL literal. A name like O'Brien
                // becomes O''Brien.
                string sql = string.Format(@"Select konh_naz_skrot + ' ' + replace(CAST(sum(SM.ILOSC_RAZEM)  AS decimal(19,3)),'.','.') as Iloscop  FROM [STANY_MAGAZYNOWE] as SM
                        inner join  Produkty as P on P.PROD_ID = SM.PROD_ID
                        inner join kontrahenci as k on k.konh_id=sm.id_sklepu
                        Where p." + pb1.Pskr() + @"='{0}' and SM.ID_SKLEPU<>0 and SM.ID_GRPROD=0 and SM.MAGAZYN_ID=0  group by P.PROD_ID, konh_naz_skrot", zmr.ReplaceAmrykany(prodnazskrot).Replace("'", "''"));
                var df = new string[] { "Iloscop" };
                try
                {
                    IloscProduktu = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sql, df);
                    return IloscProduktu;
                }
                catch
                {
                    IloscProduktu = "Brak";
                }
                return IloscProduktu;
            }
            catch (Exception ex)
            {
                // Handle exception.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:MAG_StanMagazynuProduktdlaSklepow" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Same query and result format as MAG_StanMagazynuProduktdlaSklepow. The only difference
        /// is that the token check is tagged "StanMagazynuProduktdlaSklepow".
        /// </summary>
        [WebMethod]
        public string StanMagazynuProduktdlaSklepow(string user, string g, string idurzadzenia, string prodnazskrot)
        {
            string IloscProduktu;
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "StanMagazynuProduktdlaSklepow"))
                {
                    IloscProduktu = "Błąd";
                    return IloscProduktu;
                }

                string sql = string.Format(@"Select konh_naz_skrot + ' ' + replace(CAST(sum(SM.ILOSC_RAZEM)  AS decimal(19,3)),'.','.') as Iloscop  FROM [STANY_MAGAZYNOWE] as SM
                        inner join  Produkty as P on P.PROD_ID = SM.PROD_ID
                        inner join kontrahenci as k on k.konh_id=sm.id_sklepu
                        Where p." + pb1.Pskr() + @"='{0}' and SM.ID_SKLEPU<>0 and SM.ID_GRPROD=0 and SM.MAGAZYN_ID=0  group by P.PROD_ID, konh_naz_skrot", zmr.ReplaceAmrykany(prodnazskrot).Replace("'", "''"));
                var df = new string[] { "Iloscop" };
                try
                {
                    IloscProduktu = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sql, df);
                    return IloscProduktu;
                }
                catch
                {
                    IloscProduktu = "Brak";
                }
                return IloscProduktu;
            }
            catch (Exception ex)
            {
                // Handle exception.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:MAG_StanMagazynuProduktdlaSklepow" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Positive stock of one shop, looked up by its short name. Each row is "&lt;Pskr&gt; qty
        /// ~~  ~~  ~~ EAN": name and quantity are joined by a space, and two empty fields come
        /// before the EAN.
        /// </summary>
        [WebMethod]
        public string StanMagazynuSklepu(string user, string g, string idurzadzenia, string NazskrotSklepu)
        {
            string IloscProduktu;
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "StanMagazynuSklepu"))
                {
                    IloscProduktu = "Błąd";
                    return IloscProduktu;
                }
                // An unknown shop name resolves to -1 instead of 0, so it does not select the
                // ID_SKLEPU=0 rows that the other queries here count as non-shop stock. Only rows
                // with product group 0 and warehouse 0 are summed, and HAVING drops products whose
                // total is not above zero.
                string sql = string.Format(@"Select " + pb1.Pskr() + @" + ' ' + replace(CAST(sum(SM.ILOSC_RAZEM)  AS decimal(19,3)),'.','.') + ' ~~ ' + ' ~~ ' + ' ~~ ' +  p.PROD_kod_ean as Iloscop  FROM [STANY_MAGAZYNOWE] as SM
                        inner join  Produkty as P on P.PROD_ID = SM.PROD_ID
                        Where SM.ID_SKLEPU=isnull((select top 1 k.konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),-1)  
                                and SM.ID_GRPROD=0 
                                and SM.MAGAZYN_ID=0  
                                group by p." + pb1.Pskr() + @",P.PROD_ID,p.PROD_kod_ean
                                having sum(SM.ILOSC_RAZEM)>0
                                order by p." + pb1.Pskr() + @"
                                ", zmr.ReplaceAmrykany(NazskrotSklepu));
                var df = new string[] { "Iloscop" };
                try
                {
                    IloscProduktu = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sql, df);
                    return IloscProduktu;
                }
                catch
                {
                    IloscProduktu = "Brak";
                }
                return IloscProduktu;
            }
            catch (Exception ex)
            {
                // Handle exception.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:MAG_StanMagazynuSklepu" + ex.ToString());
                return "Błąd";
            }
        }
    }
}
