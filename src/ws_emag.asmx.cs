/*
 * Web service operations for a warehouse mobile client. They return stock quantities per batch,
 * menus of document kinds, lists of warehouses, production lines and contractors, and single
 * fields looked up from document tables; one operation writes a product EAN code and one stores
 * print parameters. Every public operation first checks the caller with pb1.IsTokenOkIU using the
 * user, g and device id triple, and answers "Błąd" when that check fails. Each one builds a SQL
 * string from inputs passed through zmr.ReplaceAmrykany with single quotes doubled, then returns
 * the text from a pb1 query helper. Exceptions are logged with pb1.dologuBłądIU and turned into
 * "Błąd".
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace welrotix
{
    public partial class ws_emag : System.Web.Services.WebService
    {
        /// <summary>
        /// Stock of one product batch within one allocation, optionally narrowed to a production
        /// group. When saAlokacje does not answer "1" for the warehouse, it falls back to the plain
        /// batch query and ignores id_alokacja and grupa_prod.
        /// </summary>
        [WebMethod]
        public string Wypisz_stan_dla_partie_dla_produktyALRei(string user, string g, string idurzadzenia, string mag, string naz_skrot, string id_parti, string id_alokacja, string grupa_prod)
        {
            try
            {
                // The fallback runs before the token check here because the called method performs
                // its own check.
                if (!saAlokacje(user, g, idurzadzenia, mag).Equals("1"))
                {
                    return Wypisz_stan_dla_partie_dla_produkty(user, g, idurzadzenia, mag, naz_skrot, id_parti);
                }
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_stan_dla_partie_dla_produktyAL"))
                {
                    // Sums ILOSC_RAZEM over every stock row matching warehouse name, product code
                    // column (chosen by pb1.Pskr()), batch and allocation, cast to three decimals;
                    // e.g. rows of 2.5 and 1.25 give 3.750. With no matching rows SUM yields NULL.
                    string SQLcommand = string.Format(@"Select replace(CAST(sum(SM.ILOSC_RAZEM)  AS decimal(19,3)),'.','.') as Ilosc FROM [STANY_MAGAZYNOWE] as SM inner join S_magazyny as m on sm.MAGAZYN_ID = m.mag_id inner join produkty as p on sm.prod_id=p.prod_id 
                            WHERE m.[nazwa] = '{0}' and p." + pb1.Pskr() + "='{1}' and sm.id_parti='{2}' and sm.ALOKACJA_ID='{3}'",
                    zmr.ReplaceAmrykany(mag).Replace("'", "''"), zmr.ReplaceAmrykany(naz_skrot).Replace("'", "''"), zmr.ReplaceAmrykany(id_parti).Replace("'", "''"), zmr.ReplaceAmrykany(id_alokacja).Replace("'", "''"));
                    // An empty grupa_prod adds no group filter, so all groups are summed.
                    if (!grupa_prod.Equals(""))
                    {
                        // The group is resolved by its Grupa_w_Zam label; an unknown label maps
                        // through isnull to id 0, so only stock rows with id_grprod 0 then match.
                        SQLcommand = SQLcommand + string.Format(" and sm.id_grprod=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{0}'),0)", zmr.ReplaceAmrykany(grupa_prod).Replace("'", "''"));

                    }
                    string[] kolumny = { "Ilosc" };
                    return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQLcommand, kolumny);
                }
                else
                {
                    return "Błąd";
                }
            }
            catch (Exception ex)
            {
                // The full exception text, stack included, goes to the log; the caller only ever
                // sees "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_stan_dla_partie_dla_produktyAL:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Same allocation-level stock query as the variant above, without the production group
        /// filter.
        /// </summary>
        [WebMethod]
        public string Wypisz_stan_dla_partie_dla_produktyAL(string user, string g, string idurzadzenia, string mag, string naz_skrot, string id_parti, string id_alokacja)
        {
            try
            {
                // Warehouses for which saAlokacje does not answer "1" are served by the batch-only
                // query, so id_alokacja is ignored for them.
                if (!saAlokacje(user, g, idurzadzenia, mag).Equals("1"))
                {
                    return Wypisz_stan_dla_partie_dla_produkty(user, g, idurzadzenia, mag, naz_skrot, id_parti);
                }
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_stan_dla_partie_dla_produktyAL"))
                {
                    string SQLcommand = string.Format(@"Select replace(CAST(sum(SM.ILOSC_RAZEM)  AS decimal(19,3)),'.','.') as Ilosc FROM [STANY_MAGAZYNOWE] as SM inner join S_magazyny as m on sm.MAGAZYN_ID = m.mag_id inner join produkty as p on sm.prod_id=p.prod_id 
                            WHERE m.[nazwa] = '{0}' and p." + pb1.Pskr() + "='{1}' and sm.id_parti='{2}' and sm.ALOKACJA_ID='{3}'",
                   zmr.ReplaceAmrykany(mag).Replace("'", "''"), zmr.ReplaceAmrykany(naz_skrot).Replace("'", "''"), zmr.ReplaceAmrykany(id_parti).Replace("'", "''"), zmr.ReplaceAmrykany(id_alokacja).Replace("'", "''"));
                    string[] kolumny = { "Ilosc" };
                    return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQLcommand, kolumny);
                }
                else
                {
                    return "Błąd";
                }
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_stan_dla_partie_dla_produktyAL:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Batch-level stock total for one product in one warehouse, summed across all allocations;
        /// the allocation variants above delegate here.
        /// </summary>
        [WebMethod]
        public string Wypisz_stan_dla_partie_dla_produkty(string user, string g, string idurzadzenia, string mag, string naz_skrot, string id_parti)
        {
            try
            {

                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_stan_dla_partie_dla_produkty"))
                {
                    // Only warehouse, product code and batch filter the rows, so every allocation
                    // and group of that batch is added into one total.
                    string SQLcommand = string.Format(@"Select replace(CAST(sum(SM.ILOSC_RAZEM)  AS decimal(19,3)),'.','.') as Ilosc FROM [STANY_MAGAZYNOWE] as SM inner join S_magazyny as m on sm.MAGAZYN_ID = m.mag_id inner join produkty as p on sm.prod_id=p.prod_id 
                            WHERE m.[nazwa] = '{0}' and p." + pb1.Pskr() + "='{1}' and sm.id_parti='{2}'",
                    zmr.ReplaceAmrykany(mag).Replace("'", "''"), zmr.ReplaceAmrykany(naz_skrot).Replace("'","''"), zmr.ReplaceAmrykany(id_parti).Replace("'", "''"));
                    string[] kolumny = { "Ilosc" };
                    return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQLcommand, kolumny);
                }
                else
                {
                    return "Błąd";
                }
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_stan_dla_partie_dla_produkty:" + ex.ToString());
                return "Błąd";
            }
        }
        

        /// <summary>
        /// Writes an EAN code onto products identified by the code column pb1.Pskr() returns.
        /// </summary>
        [WebMethod]
        public string wpisz_ean_dla_asortymentu(string user, string g, string idurzadzenia, string naz_skrot, string Kod_EAN)
        {
            // The token check sits outside the try, so an exception thrown by the check itself is
            // not caught and logged here.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "wpisz_ean_dla_asortymentu"))
            {
                return "Błąd";
            }
            else
            {
                try
                {
                    // Trailing CR and LF are stripped before quoting, so a scanned
                    // "5901234123457\r\n" is stored as "5901234123457". Every product whose code
                    // column equals naz_skrot is updated, not only the first.
                    string SQLcommand = string.Format(@"Update PRODUKTY set prod_kod_ean='{0}' from produkty where " + pb1.Pskr() + " = '{1}'",
                        zmr.ReplaceAmrykany(Kod_EAN.TrimEnd(new Char[] { '\r', '\n' })).Replace("'", "''"), zmr.ReplaceAmrykany(naz_skrot).Replace("'", "''"));
                    // The result text of pb1.Sql_Update is passed straight back to the client.
                    return pb1.Sql_Update(user, g, idurzadzenia, SQLcommand, "PROD_ID");
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_wpisz_ean_dla_asortymentu:" + ex.ToString());
                    return "Błąd";
                }
            }
        }


        /// <summary>
        /// Not marked [WebMethod], so it is not exposed as a service operation and is only callable
        /// from server code. It stores print parameters as program settings under keys prefixed
        /// "Drukuj:Na:Serwerze:" instead of printing directly.
        /// </summary>
        public string wew_Drukuj(string user, string g, string idurzadzenia, string wydruk, string mag, string kier_naz_skrot,string grupa_produkcyjna, string kurs)
        {

            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Drukuj"))
            {
                return "Błąd";
            }
            else
            {             
                // The print name is compared after ToUpper, so "emag:kier:wydruk" is accepted too;
                // any other name returns "Drukuj-BrakWydruku" without saving anything.
                if (wydruk.ToUpper().Equals("EMAG:KIER:WYDRUK"))
                {
                    try
                    {
                        // For devices of kind "3" the caller's group is replaced by the user's
                        // "TylkoGrPr" setting.
                        if (zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia).Equals("3"))
                        {
                            grupa_produkcyjna = zms.SYS_Setup_uzytkownia_READ_BN(user, g, idurzadzenia, "TylkoGrPr");
                        }
                        // This check runs after the device-kind override, so for this NIP value
                        // the group is always "P2", whatever the device setting says.
                        if(pb1.NIP.Equals("6570387909"))
                        {
                            grupa_produkcyjna = "P2";
                        }
                        // An empty kurs is stored as "1".
                        if(kurs.Equals(""))
                        {
                            kurs = "1";
                        }
                        // The print name is saved first under the bare prefix key; the remaining
                        // keys each hold one parameter.
                        zms.SYS_Setup_zm_Progr_SAVE(user, g, idurzadzenia, "Drukuj:Na:Serwerze:", wydruk);
                        zms.SYS_Setup_zm_Progr_SAVE(user, g, idurzadzenia, "Drukuj:Na:Serwerze:user", user);
                        zms.SYS_Setup_zm_Progr_SAVE(user, g, idurzadzenia, "Drukuj:Na:Serwerze:idurzadzenia", idurzadzenia);
                        zms.SYS_Setup_zm_Progr_SAVE(user, g, idurzadzenia, "Drukuj:Na:Serwerze:mag", mag);
                        zms.SYS_Setup_zm_Progr_SAVE(user, g, idurzadzenia, "Drukuj:Na:Serwerze:kier_naz_skrot", kier_naz_skrot);
                        zms.SYS_Setup_zm_Progr_SAVE(user, g, idurzadzenia, "Drukuj:Na:Serwerze:grupa_produkcyjna", grupa_produkcyjna);
                        zms.SYS_Setup_zm_Progr_SAVE(user, g, idurzadzenia, "Drukuj:Na:Serwerze:kurs", kurs);
                        // The shop key is always cleared, so no value from an earlier print
                        // request carries over.
                        zms.SYS_Setup_zm_Progr_SAVE(user, g, idurzadzenia, "Drukuj:Na:Serwerze:sklep", "");
                        // The reply echoes the print name as given, in single quotes, e.g.
                        // Drukuj-OK:'EMAG:KIER:WYDRUK'.
                        return "Drukuj-OK:'" + wydruk + "'";
                    }
                    catch (Exception ex)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Drukuj:" + ex.ToString());
                        return "Błąd";
                    }
                }
                else
                {
                    // The unknown print name is echoed back so the client can show which one was
                    // refused.
                    return "Drukuj-BrakWydruku:'" + wydruk + "'";
                }                
            }
        }


        /// <summary>
        /// Returns the menu of document kinds allowed in a warehouse as one '#'-separated string.
        /// grupa_prod is accepted but not used in the lookup.
        /// </summary>
        [WebMethod]
        public string Wypisz_rodzaje_dokumentow(string user, string g, string idurzadzenia, string mag, string grupa_prod)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow"))
                {
                    return "Błąd";
                }
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow:" + mag);
                // A non-empty "pma186" setting is used as the menu as is and skips every built-in
                // rule below.
                string lista_prawa = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma186");
                if (lista_prawa.Equals(""))
                {
                    // User names are compared lower-cased, so "Administrator" matches; these fixed
                    // accounts get preset menus without any warehouse check.
                    if(user.ToLower().Equals("administrator"))
                    {
                        lista_prawa = "STAN MAGAZYNU#PRZYJĘCIE ZEWNĘTRZNE#PRZYJĘCIE WG ZAMÓWIENIA#WYDANIE ZEWNĘTRZNE#WYDANIE DO INNEGO MAGAZYNU#PRZYJĘCIE Z INNEGO MAGAZYNU#WYDANIE NA PRODUKCJĘ#ZWROT Z PRODUKCJI#PONOWNE WYDANIE NA PRODUKCJĘ#WYDANIE NA PRODUKCJĘ WCZORAJSZĄ#INWENTARYZACJA";
                    }
                    else if (user.ToLower().Equals("magazynier1") || user.ToLower().Equals("magazynier2") || user.ToLower().Equals("magazynier3"))
                    {
                        lista_prawa = "STAN MAGAZYNU#PRZYJĘCIE ZEWNĘTRZNE#WYDANIE ZEWNĘTRZNE#WYDANIE DO INNEGO MAGAZYNU#PRZYJĘCIE Z INNEGO MAGAZYNU#WYDANIE NA PRODUKCJĘ#ZWROT Z PRODUKCJI#WYDANIE NA PRODUKCJĘ WCZORAJSZĄ";
                    }
                    else
                    {
                        // Other users get a menu chosen by warehouse type: first an active
                        // non-production, non-trial raw material warehouse with exactly this name
                        // is looked for.
                        string[] kolumny = { "NAZWA" };
                        string SQLcommand = "Select [nazwa] from S_magazyny WHERE Active<>0 and nazwa='" + zmr.ReplaceAmrykany(mag).Replace("'", "''") + "' and MAGProdukcyjny=0 AND MAGPROBY=0 and MAGSurowcowy<>0";
                        string mags = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, SQLcommand, kolumny);
                        // Case-insensitive equality holds only when the lookup returned exactly
                        // this warehouse name; any other result falls through to the production
                        // warehouse check.
                        if (mag.ToLower() == mags.ToLower())
                        {
                            lista_prawa = "STAN MAGAZYNU#PRZYJĘCIE ZEWNĘTRZNE#PRZYJĘCIE WG ZAMÓWIENIA#WYDANIE ZEWNĘTRZNE";
                            lista_prawa = lista_prawa + "#PRZYJĘCIE Z INNEGO MAGAZYNU#WYDANIE DO INNEGO MAGAZYNU";
                            lista_prawa = lista_prawa + "#WYDANIE NA SKLEP#WYDANIE NA SKLEP WG ZAMÓWIENIA";
                            // Allocation entries are appended only when saAlokacje answers "1" for
                            // this warehouse.
                            if (saAlokacje(user, g, idurzadzenia, mag).Equals("1"))
                            {
                                lista_prawa = lista_prawa + "#ALOKACJA PZ#ALOKACJA MM#ALOKACJA ZMIANA";
                            }
                        }
                        else
                        {
                            // Second try: an active production warehouse that is not a trial one
                            // gets only the production issue and return entries.
                            SQLcommand = "Select [nazwa] from S_magazyny WHERE Active<>0 and nazwa='" + zmr.ReplaceAmrykany(mag).Replace("'", "''") + "' and MAGProdukcyjny<>0 AND MAGPROBY=0  ";
                            mags = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, SQLcommand, kolumny);
                            if (mag.ToLower() == mags.ToLower())
                            {
                                lista_prawa = "STAN MAGAZYNU#WYDANIE NA PRODUKCJĘ#ZWROT Z PRODUKCJI#PONOWNE WYDANIE NA PRODUKCJĘ";
                            }
                            else
                            {
                                // Neither warehouse type matched, so the menu becomes the single
                                // entry "brak uprawnień".
                                lista_prawa = "brak uprawnień";
                            }
                        }
                    }
                }
                string[] kolumny_addmenu = { "addmenu" };
                // Looks up extra menu text stored for this user and warehouse pair; empty and NULL
                // values are excluded in SQL.
                string SQLcommand_addmenu = string.Format(@"
                                        select top 1 addmenu from Uzytkownicy_magazyny as um 
                                                       inner join Uzytkownicy as u on um.user_id=u.user_id 
                                                       inner join S_magazyny  as m on m.mag_id  =um.Magazyn_id 
                                                        where u.[NAZWISKO_UZYTKOWNIKA]='" + zmr.ReplaceAmrykany(user).Replace("'", "''") + @"' 
                                                            and m.nazwa='" + zmr.ReplaceAmrykany(mag).Replace("'", "''") + @"'
                                                            and addmenu<>'' and not addmenu is null
                                                    ");
                string addmenu = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, SQLcommand_addmenu, kolumny_addmenu);
                // Text containing "invalid column name" is not appended. No '#' is inserted, so a
                // stored addmenu value needs its own leading '#' to form separate entries.
                if (!addmenu.ToLower().Contains("invalid column name"))
                {
                    lista_prawa = lista_prawa + addmenu;
                }
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow:" + lista_prawa);
                return lista_prawa;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Wypisz_rodzaje_dokumentow:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Tells whether the warehouse has at least one active line, returning the single value
        /// 'tak' when it does.
        /// </summary>
        [WebMethod]
        public string czy_sa_linie_produkcyjne(string user, string g, string idurzadzenia, string mag, string grupa_prod)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "czy_sa_linie_produkcyjne"))
                {
                    return "Błąd";
                }
                // TOP 1 with a constant keeps the answer to one row no matter how many lines
                // exist.
                string SQLcommand = "Select top 1 'tak' as nazwa from S_linieprodukcyjne as l inner join s_magazyny as m on l.mag_id=m.mag_id WHERE l.Active<>0 and l.act_mag<>0 and m.Active<>0  and m.nazwa='" + zmr.ReplaceAmrykany(mag).Replace("'", "''") + "'";
                if (!grupa_prod.Equals(""))
                {
                    // Here the group filter applies to the warehouse's own id_grprod, not to the
                    // lines; an unknown group label resolves to 0.
                    SQLcommand = SQLcommand + string.Format(" and m.id_grprod=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{0}'),0)", zmr.ReplaceAmrykany(grupa_prod).Replace("'", "''"));

                }
                string[] kolumny = { "NAZWA" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQLcommand, kolumny);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_czy_sa_linie_produkcyjne:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Names of active lines of one active warehouse, with no group filter.
        /// </summary>
        [WebMethod]
        public string Wypisz_Linie(string user, string g, string idurzadzenia, string mag)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Linie"))
                {
                    return "Błąd";
                }
                string SQLcommand = "Select l.[nazwa] from S_linieprodukcyjne as l inner join s_magazyny as m on l.mag_id=m.mag_id WHERE l.Active<>0 and l.act_mag<>0 and m.Active<>0  and m.nazwa='" + zmr.ReplaceAmrykany(mag).Replace("'", "''") + "'";
                string[] kolumny = { "NAZWA" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQLcommand, kolumny);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Wypisz_Linie:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Reads ID_DOK_PRS from a caller-named table by ddout_id. Unlike the DDOUT_numer variants,
        /// the table name and id skip zmr.ReplaceAmrykany; the id only has its quotes doubled.
        /// </summary>
        [WebMethod]
        public string Zwroc_z_dok_ID_DOK_PRS_ID(string user, string g, string idurzadzenia, string Tablica, string DDOUT_id)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_z_dok_ID_DOK_PRS_ID"))
                {
                    return "Błąd";
                }
                // NazwaTabeli brackets each part of the table name, so the name cannot break out
                // of the identifier position.
                string SQLcommand = string.Format(@"Select top 1 ID_DOK_PRS from {0} as t where t.ddout_id='{1}'", NazwaTabeli(Tablica), DDOUT_id.Replace("'", "''"));
                string[] kolumny = { "ID_DOK_PRS" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQLcommand, kolumny);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Zwroc_z_dok_ID_DOK_PRS_ID:" + ex.ToString());
                return "Błąd";
            }
        }
        [WebMethod]
        public string Zwroc_z_dok_ID_DOK_PZS_ID(string user, string g, string idurzadzenia, string Tablica, string DDOUT_id)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_z_dok_ID_DOK_PZS_ID"))
                {
                    return "Błąd";
                }
                string SQLcommand = string.Format(@"Select top 1 ID_DOK_PZS from {0} as t where t.ddout_id='{1}'", NazwaTabeli(Tablica), DDOUT_id.Replace("'", "''"));
                string[] kolumny = { "ID_DOK_PZS" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQLcommand, kolumny);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Zwroc_z_dok_ID_DOK_PRS_ID:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Same ID_DOK_PRS lookup keyed on the document number instead of ddout_id; TOP 1 takes an
        /// arbitrary row if numbers repeat.
        /// </summary>
        [WebMethod]
        public string Zwroc_z_dok_ID_DOK_PRS(string user, string g, string idurzadzenia, string Tablica, string DDOUT_numer)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_z_dok_ID_DOK_PRS"))
                {                    
                    return "Błąd";
                }
                // The table name passes through zmr.ReplaceAmrykany before NazwaTabeli brackets
                // it.
                string SQLcommand = string.Format(@"Select top 1 ID_DOK_PRS from {0} as t where t.DDOUT_numer='{1}'", NazwaTabeli(zmr.ReplaceAmrykany(Tablica)), zmr.ReplaceAmrykany(DDOUT_numer).Replace("'", "''"));
                string[] kolumny = { "ID_DOK_PRS" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQLcommand, kolumny);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Zwroc_z_dok_ID_DOK_PRS:" + ex.ToString());
                return "Błąd";
            }
        }
        [WebMethod]
        public string Zwroc_z_dok_ID_DOK_PZS(string user, string g, string idurzadzenia, string Tablica, string DDOUT_numer)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_z_dok_ID_DOK_PZS"))
                {
                    return "Błąd";
                }
                string SQLcommand = string.Format(@"Select top 1 ID_DOK_PZS from {0} as t where t.DDOUT_numer='{1}'", NazwaTabeli(zmr.ReplaceAmrykany(Tablica)), zmr.ReplaceAmrykany(DDOUT_numer).Replace("'", "''"));
                string[] kolumny = { "ID_DOK_PZS" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQLcommand, kolumny);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Zwroc_z_dok_ID_DOK_PZS:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Name of the production line attached to a document found by number.
        /// </summary>
        [WebMethod]
        public string Zwroc_z_dok_Linieprodukcyjna_Nazwa(string user, string g, string idurzadzenia, string Tablica, string DDOUT_numer)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_z_dok_Linieprodukcyjna_Nazwa"))
                {
                    return "Błąd";
                }
                // The left join keeps the document row when id_lini matches no line, so such a
                // document yields a NULL name rather than no row.
                string SQLcommand = string.Format(@"Select top 1 l.nazwa from {0} as t left join S_linieprodukcyjne as l on t.id_lini=l.id_lini where t.DDOUT_numer='{1}'", NazwaTabeli(zmr.ReplaceAmrykany(Tablica)), zmr.ReplaceAmrykany(DDOUT_numer).Replace("'", "''"));
                string[] kolumny = { "nazwa" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQLcommand, kolumny);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Zwroc_z_dok_Linieprodukcyjna_Nazwa:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Not a [WebMethod]; returns the source warehouse name (MAGAZYN_ID) of a document, for
        /// server-side callers only.
        /// </summary>
        public string wew_Zwroc_z_dok_magazyn(string user, string g, string idurzadzenia, string Tablica, string DDOUT_numer)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_z_dok_magazyn"))
                {
                    return "Błąd";
                }
                string SQLcommand = string.Format(@"Select top 1 l.nazwa from {0} as t left join S_magazyny as l on l.mag_id=t.MAGAZYN_ID where t.DDOUT_numer='{1}'", NazwaTabeli(zmr.ReplaceAmrykany(Tablica)), zmr.ReplaceAmrykany(DDOUT_numer).Replace("'", "''"));
                string[] kolumny = { "nazwa" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQLcommand, kolumny);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Zwroc_z_dok_magazyn:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Returns the target warehouse name taken from na_id_Magazynu, the counterpart of the
        /// source warehouse lookup above.
        /// </summary>
        [WebMethod]
        public string Zwroc_z_dok_magazyn_na(string user, string g, string idurzadzenia, string Tablica, string DDOUT_numer)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_z_dok_magazyn_na"))
                {
                    return "Błąd";
                }
                string SQLcommand = string.Format(@"Select top 1 l.nazwa from {0} as t left join S_magazyny as l on l.mag_id=t.na_id_Magazynu where t.DDOUT_numer='{1}'", NazwaTabeli(zmr.ReplaceAmrykany(Tablica)), zmr.ReplaceAmrykany(DDOUT_numer).Replace("'", "''"));
                string[] kolumny = { "nazwa" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQLcommand, kolumny);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Zwroc_z_dok_magazyn_na:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Returns the contractor name joined through konh_id of a document found by number.
        /// </summary>
        [WebMethod]
        public string Zwroc_z_dok_RW(string user, string g, string idurzadzenia, string Tablica, string DDOUT_numer)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_z_dok_RW"))
                {
                    return "Błąd";
                }
                string SQLcommand = string.Format(@"Select top 1 l.nazwa from {0} as t left join Kontrahenci as l on l.konh_id=t.konh_id where t.DDOUT_numer='{1}'", NazwaTabeli(zmr.ReplaceAmrykany(Tablica)), zmr.ReplaceAmrykany(DDOUT_numer).Replace("'", "''"));
                string[] kolumny = { "nazwa" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQLcommand, kolumny);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_z_dok_RW:" + ex.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Lists possible target warehouses for a transfer, always excluding the current warehouse
        /// mag; rodzajDokumentu is not used.
        /// </summary>
        [WebMethod]
        public string Wypisz_MagazynyNA(string user, string g, string idurzadzenia, string mag, string rodzajDokumentu)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_MagazynyNA"))
                {
                    return "Błąd";
                }
                string SQLcommand = "";
                string rodzaj = SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia);
                string[] kolumny = { "NAZWA" };
                string mags = "!pusta!";
                // For this one NIP value the list is plain names of active non-trial raw material
                // warehouses.
                if (zms.SYS_NIP(user, g, idurzadzenia).Equals("6270015196"))
                {
                    SQLcommand = "Select [nazwa] from S_magazyny WHERE Active<>0 and nazwa<>'" + zmr.ReplaceAmrykany(mag).Replace("'", "''") + "' AND MAGPROBY=0 and MAGSurowcowy<>0";
                    mags = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQLcommand, kolumny);
                }
                else
                {

                    // The comma join pairs each warehouse whose wggruppordukcyjnych is 0, 1 or 5
                    // with every active group, giving entries such as "name;group"; the union adds
                    // bare names for the other warehouses.
                    SQLcommand = string.Format(@"Select m.[nazwa]+';'+g.[Grupa_w_Zam] as nazwa from S_magazyny as m,s_grupy_produkcyjne as G  WHERE m.Active<>0 and g.Active<>0 and m.MAGPROBY=0 and m.MAGSurowcowy<>0 and g.id_grprod>0 and m.wggruppordukcyjnych in(0,1,5) and m.nazwa<>'" + zmr.ReplaceAmrykany(mag).Replace("'", "''") + "'");
                    SQLcommand = SQLcommand + string.Format(" union all Select m.[nazwa] as nazwa from S_magazyny as m WHERE m.Active<>0 and m.MAGPROBY=0 and m.MAGSurowcowy<>0  and not m.wggruppordukcyjnych in(0,1,5) and m.nazwa<>'" + zmr.ReplaceAmrykany(mag).Replace("'", "''") + "'");
                    mags = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQLcommand, kolumny);
                    // "!pusta!" is the value this code treats as the no-rows result; in that case
                    // it retries with the bare-name query alone.
                    if (mags.Equals("!pusta!"))
                    {
                        SQLcommand = "Select [nazwa] from S_magazyny WHERE Active<>0 and nazwa<>'" + zmr.ReplaceAmrykany(mag).Replace("'", "''") + "' and not wggruppordukcyjnych in(0,1,5)  AND MAGPROBY=0 and MAGSurowcowy<>0";
                        mags = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQLcommand, kolumny);
                    }
                }
                return mags;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Wypisz_MagazynyNA:" + ex.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Lists every active non-trial raw material warehouse, in the same name or "name;group"
        /// form used for target warehouses, but without excluding any warehouse.
        /// </summary>
        [WebMethod]
        public string Wypisz_Magazyny(string user, string g, string idurzadzenia)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Magazyny"))
                {
                    return "Błąd";
                }
                string SQLcommand = "";
                string rodzaj = zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia);
                // Each warehouse of type 0, 1 or 5 appears once per active group with id_grprod
                // above 0; the others appear once with a bare name.
                SQLcommand = string.Format(@"Select m.[nazwa]+';'+g.[Grupa_w_Zam] as nazwa from S_magazyny as m,s_grupy_produkcyjne as G  WHERE m.Active<>0 and g.Active<>0 and m.MAGPROBY=0 and m.MAGSurowcowy<>0 and g.id_grprod>0 and m.wggruppordukcyjnych in(0,1,5) ");
                SQLcommand = SQLcommand + string.Format(@" union all Select m.[nazwa] as nazwa from S_magazyny as m WHERE m.Active<>0 and m.MAGPROBY=0 and m.MAGSurowcowy<>0  and not m.wggruppordukcyjnych in(0,1,5) ");
                string[] kolumny = { "NAZWA" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQLcommand, kolumny);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Magazyny:" + ex.ToString());
                return "Błąd";
            }
        }



        /// <summary>
        /// Same list as Wypisz_Magazyny, limited to warehouses the user is assigned to.
        /// </summary>
        [WebMethod]
        public string Wypisz_MagazynyPROD(string user, string g, string idurzadzenia)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_MagazynyPROD"))
                {
                    return "Błąd";
                }
                string SQLcommand = "";
                // The correlated subquery yields 1 only when a Uzytkownicy_magazyny row links this
                // warehouse to a user with this name; otherwise it yields NULL and the row is
                // dropped.
                SQLcommand = string.Format(@"Select m.[nazwa]+';'+g.[Grupa_w_Zam] as nazwa from S_magazyny as m,s_grupy_produkcyjne as G  WHERE m.Active<>0 and g.Active<>0 and m.MAGPROBY=0 and m.MAGSurowcowy<>0 and g.id_grprod>0 and m.wggruppordukcyjnych in(0,1,5) and (select top 1 1 from Uzytkownicy_magazyny as um inner join Uzytkownicy as u on um.user_id=u.user_id where um.Magazyn_id=m.mag_id and u.[NAZWISKO_UZYTKOWNIKA]='{0}') =1", zmr.ReplaceAmrykany(user).Replace("'", "''"));
                SQLcommand = SQLcommand + string.Format(@" union all Select m.[nazwa] as nazwa from S_magazyny as m WHERE m.Active<>0 and m.MAGPROBY=0 and m.MAGSurowcowy<>0  and not m.wggruppordukcyjnych in(0,1,5) and (select top 1 1 from Uzytkownicy_magazyny as um inner join Uzytkownicy as u on um.user_id=u.user_id where um.Magazyn_id=m.mag_id and u.[NAZWISKO_UZYTKOWNIKA]='{0}') =1 ", zmr.ReplaceAmrykany(user).Replace("'", "''"));
                string[] kolumny = { "NAZWA" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQLcommand, kolumny);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Wypisz_MagazynyPROD:" + ex.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Active contractors flagged for warehouse use, returned by short name in alphabetical
        /// order. The token check here uses the overload without an operation name.
        /// </summary>
        [WebMethod]
        public string Wypisz_Dostawcy_skrot(string user, string g, string idurzadzenia)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Błąd";
                }
                string SQLcommand = "";
                // A contractor is included when at least one of its parameter rows has ActMagazyn
                // set; duplicate parameter rows do not repeat it because of TOP 1.
                SQLcommand = "Select [KONH_NAZ_skrot] from KONTRAHENCI WHERE konh_activ<>0 and (select top 1 1 from [KONTRAHENCI_parametry] where [KONTRAHENCI_parametry].konh_id=[KONTRAHENCI].konh_id and [KONTRAHENCI_parametry].ActMagazyn<>0)=1 order by KONH_NAZ_skrot";
                string[] kolumny = { "KONH_NAZ_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQLcommand, kolumny);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Dostawcy_KONH_NAZ_skrot:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Short names of active contractors whose KartotekaKH is 'ks', sorted alphabetically.
        /// </summary>
        [WebMethod]
        public string Wypisz_Sklepy_skrot(string user, string g, string idurzadzenia)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Błąd";
                }
                string SQLcommand = "Select [KONH_NAZ_skrot] from KONTRAHENCI WHERE KartotekaKH='ks' and konh_activ<>0  order by KONH_NAZ_skrot";
                string[] kolumny = { "KONH_NAZ_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQLcommand, kolumny);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Sklepy:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Turns a possibly dotted table name into bracket-quoted parts, so it can be placed into
        /// SQL as an identifier.
        /// </summary>
        private static string NazwaTabeli(string nazwa)
        {
            // Each dot-separated part is trimmed, loses its outer brackets and has inner ']'
            // doubled; e.g. "dbo.[Dok PZ]" becomes "[dbo].[Dok PZ]" and "a]b" becomes "[a]]b]". An
            // empty string becomes "[]".
            return string.Join(".", nazwa.Split('.').Select(c => "[" + c.Trim().TrimStart('[').TrimEnd(']').Replace("]", "]]") + "]"));
        }
    }
}
