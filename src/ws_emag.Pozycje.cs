/*
 * Adds or updates lines on warehouse documents, mostly from scans, through web methods.
 * Dodaj_PZ_PozycjeEAN does the main work. It checks the token and input, opens a unit of work with
 * begin_t, resolves a product and batch from a batch id, an EAN or a batch number, and then either
 * inserts a new line or adds quantity to a matching line. Each error return after begin_t succeeds
 * calls roollback_t, and success ends with commit_t. The naz_skrot methods normalise their input
 * and pass it to wew_Dodaj_Pozycje_naz_skrot. The two ZmienPolaDokpz methods change one column in
 * a document header, and the private Czy helpers check input for the methods above.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Services;
using System.ServiceModel;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.Data.SqlClient;

namespace welrotix
{
    public partial class ws_emag : System.Web.Services.WebService
    { 
        //emag
        #region Przyjecie Dostawy emag
        [WebMethod]
        public string Dodaj_PZ_PozycjeEAN(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string Ean, string Ilosc, string Partia, string Cena, string Producent, string Termin, string Sccc, string IDPARTI)
        {//dodanie linii przyjecia Zamowienia kupna
            // Commas are turned into dots before validation, so "1,5" is checked and later written
            // to SQL as 1.5 under the invariant culture that CzyLiczba uses.
            Ilosc = Ilosc.Replace(",", ".");
            Cena = Cena.Replace(",", ".");


            // The token check comes before any other work, so a rejected token only returns "Błąd"
            // and writes nothing.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Dodaj_PZ_PozycjeEAN"))
            {
                return "Błąd";
            }

            // Tablica is placed inside table names in the queries below, so it must be a bare
            // identifier. ZwrotId must be an integer and Ilosc a number. Cena may be empty (a
            // price is then looked up), and IDPARTI may be null, empty or an integer.
            if (!CzyNazwa(Tablica) || !CzyCalkowita(ZwrotId) || !CzyLiczba(Ilosc)
                || (!Cena.Equals("") && !CzyLiczba(Cena))
                || (IDPARTI != null && !IDPARTI.Equals("") && !CzyCalkowita(IDPARTI)))
            {
                return "Błąd";
            }
            // Null IDPARTI becomes empty so the Equals calls below can run on it.
            if (IDPARTI == null) { IDPARTI = ""; }


            // Prod_id starts at "-1" and is reset to "0" once the checks pass. Later "0" or ""
            // means no product was found.
            string Prod_id = "-1";
            int id_poz = 0;
            string id_poz_s = "";
            try
            {
                // Everything from here to commit_t runs between begin_t and commit_t. This early
                // return is the only failure before the unit of work exists, so it has no
                // roollback_t.
                if (!zmm.begin_t(user, g, idurzadzenia).ToLower().Equals("wykonano"))
                {
                    return "Błąd";
                }

                // Every input value is logged one by one before any lookup, so a failed scan can
                // be traced from the log.
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_PZ_PozycjeEAN(DDOUT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_PZ_PozycjeEAN(EAN):" + Ean);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_PZ_PozycjeEAN(ILOSC):" + Ilosc);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_PZ_PozycjeEAN(partia):" + Partia);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_PZ_PozycjeEAN(cena):" + Cena);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_PZ_PozycjeEAN(producent):" + Producent);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_PZ_PozycjeEAN(termin):" + Termin);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_PZ_PozycjeEAN(sscc):" + Sccc);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_PZ_PozycjeEAN(IDPARTI):" + IDPARTI);
                // An empty EAN is refused even when IDPARTI is given.
                if (Ean.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak PEan dla Ean:" + Ean);
                    zmm.roollback_t(user, g, idurzadzenia);
                    return "Błąd";
                }


                // Batch resolution takes one of three routes. A given IDPARTI is read directly. An
                // EAN starting with 9, 3, 4, 5 or 6 is looked up among batch EAN codes. Any other
                // EAN goes through the product table and the Partia number.
                Prod_id = "0";
                if (!IDPARTI.Equals(""))//nie musial szukac
                {
                    // Both the batch and its product id come from the row with that id_parti.
                    string zapytanie_pzit = string.Format("SELECT top 1 id_parti,prod_id FROM " + pb1.Spartie() + " as s_partie where id_parti='{0}'"
                                   , zmr.ReplaceAmrykany(IDPARTI));
                    string[] kolumny_pzit = new string[] { "id_parti", "prod_id" };
                    string[] zz = pb1.SQL_Select(user, g, idurzadzenia, zapytanie_pzit, kolumny_pzit);
                    // If the result cannot be indexed, IDPARTI keeps the caller's value and
                    // Prod_id stays "0". The method then returns "Błąd:Brak pid".
                    try
                    {
                        IDPARTI = zz[0];
                        Prod_id = zz[1];
                    }
                    catch
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Brak parti:" + zapytanie_pzit);
                    }
                    // A batch of "0" or empty, or a missing product id, ends the call with a
                    // specific error after roollback_t.
                    if (IDPARTI.Equals("0") || IDPARTI.Equals(""))
                    {
                        zmm.roollback_t(user, g, idurzadzenia);
                        return "Błąd:Brak parti";
                    }
                    else
                    {
                        if (Prod_id.Equals("0") || Prod_id.Equals(""))
                        {
                            zmm.roollback_t(user, g, idurzadzenia);
                            return "Błąd:Brak pid";
                        }
                    }
                }
                else
                {

                    // Appending a space makes Substring(0,1) valid for any EAN length. Only the
                    // first character picks the route.
                    if ((Ean + " ").Substring(0, 1).Equals("9") ||
                        (Ean + " ").Substring(0, 1).Equals("3") ||
                        (Ean + " ").Substring(0, 1).Equals("4") ||
                        (Ean + " ").Substring(0, 1).Equals("5") ||
                        (Ean + " ").Substring(0, 1).Equals("6"))
                    {
                        // KODEan may hold one code or a comma-separated list. Wrapping both sides
                        // in commas matches whole entries only. For example, KODEan "111,222"
                        // becomes ",111,222,", which contains ",222," for EAN 222 but not ",22,".
                        // The newest matching batch wins.
                        string zapytanie_pr = string.Format(@"SELECT top 1 id_parti,prod_id FROM " + pb1.Spartie() + @" as s_partie 
                      where (KODEan='{0}' or CHARINDEX (',{0},',','+KODEan+',')>0 ) 
                      order by id_parti desc", zmr.ReplaceAmrykany(Ean));
                        string[] kolumny_pr = new string[] { "id_parti", "prod_id" };
                        string[] zz = pb1.SQL_Select(user, g, idurzadzenia, zapytanie_pr, kolumny_pr);
                        try
                        {
                            IDPARTI = zz[0];
                            Prod_id = zz[1];
                        }
                        catch
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "Brak parti:" + zapytanie_pr);
                        }
                        // IDPARTI came in empty on this route. If nothing was read, the result is
                        // "Błąd:Brak parti".
                        if (IDPARTI.Equals("0") || IDPARTI.Equals(""))
                        {
                            zmm.roollback_t(user, g, idurzadzenia);
                            return "Błąd:Brak parti";
                        }
                        else
                        {
                            if (Prod_id.Equals("0") || Prod_id.Equals(""))
                            {
                                zmm.roollback_t(user, g, idurzadzenia);
                                return "Błąd:Brak pid";
                            }
                        }

                    }
                    else
                    {

                        // On this route the EAN identifies a product, not a batch. The match uses
                        // LIKE, so wildcard characters in the EAN are treated as patterns.
                        string zapytanie_prod_id0 = string.Format(@"Select top 1 P.PROD_ID from PRODUKTY as P Where P.PROD_kod_Ean like '{0}'", zmr.ReplaceAmrykany(Ean));
                        string[] kolumny_prod_id0 = new string[] { "PROD_ID" };
                        string[] wynik_prod_id0 = pb1.SQL_Select(user, g, idurzadzenia, zapytanie_prod_id0, kolumny_prod_id0);
                        try
                        {
                            // A "Błąd" text in the first cell is passed to the caller as it is. An
                            // exception while reading the result returns a plain "Błąd".
                            if (wynik_prod_id0[0].Equals("Błąd"))
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "Błąd - Błąd w zapytaniu odczyt produkty:" + Ean);

                                zmm.roollback_t(user, g, idurzadzenia);
                                return wynik_prod_id0[0];
                            }
                        }
                        catch (Exception exc)
                        {
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd - Błąd w zapytaniu odczyt produkty:" + Ean + ":" + exc.ToString());

                            zmm.roollback_t(user, g, idurzadzenia);
                            return "Błąd";
                        }


                        // The batch defaults to "0". Without a Partia number the line is written
                        // with batch 0, and the price lookup below is skipped.
                        Prod_id = wynik_prod_id0[0].Replace(",", ".");
                        IDPARTI = "0";
                        // A non-empty Partia ties the line to the newest batch with that number
                        // for this product, and a missing batch is created.
                        if (Partia != "")
                        {
                            #region Partia
                            // The product id is taken again from the raw query result with commas
                            // changed to dots, the same value stored in Prod_id.
                            string zapytanie_pzit = string.Format(@"SELECT top 1 id_parti FROM " + pb1.Spartie() + @" as s_partie where Prod_id={0} and Numer_parti='{1}' order by id_parti desc",
                                zmr.ReplaceAmrykany(wynik_prod_id0[0].Replace(",", ".")), zmr.ReplaceAmrykany(Partia));
                            string[] kolumny_pzit = new string[] { "id_parti" };
                            string[] wynik_pzit = pb1.SQL_Select(user, g, idurzadzenia, zapytanie_pzit, kolumny_pzit);
                            try
                            {
                                IDPARTI = wynik_pzit[0];
                            }
                            catch
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "Brak parti:" + zapytanie_pzit);
                            }
                            pb1.dologuIU(user, g, idurzadzenia, "Partia:" + IDPARTI);
                            // No batch with this number exists yet, so a new S_partie row is
                            // inserted and read back.
                            if (IDPARTI.Equals("0") || IDPARTI.Equals(""))
                            {
                                string Zapytanie_pz_zawart = "";
                                // An empty or "0" Termin leaves the expiry column out of the
                                // insert. Any other value is written to Termin_waznosci.
                                if (Termin.Equals("") || Termin.Equals("0"))
                                {
                                    // POJEMNOSC_OPAKOWNIA is always 1 here. Konh_id is copied from
                                    // the document header row with this ddout_id in the Tablica
                                    // table, or 0 if there is none.
                                    Zapytanie_pz_zawart = string.Format(@"Insert into [S_partie](Numer_parti,Prod_id,KODEan,POJEMNOSC_OPAKOWNIA,Konh_id)
                              Values('{0}','{1}'      ,'{3}','{4}',isnull((SELECT top 1 dok_pz.KONH_ID FROM [{5}] as dok_pz WHERE dok_pz.ddout_id={6}), 0))", zmr.ReplaceAmrykany(Partia), zmr.ReplaceAmrykany(Prod_id), zmr.ReplaceAmrykany(Termin), zmr.ReplaceAmrykany(Ean), 1, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId));
                                }
                                else
                                {
                                    // Same insert as above, with the expiry date stored as text in
                                    // Termin_waznosci.
                                    Zapytanie_pz_zawart = string.Format(@"Insert into [S_partie](Numer_parti,Prod_id,Termin_waznosci,KODEan,POJEMNOSC_OPAKOWNIA,Konh_id)
                              Values('{0}','{1}','{2}','{3}','{4}',isnull((SELECT top 1 dok_pz.KONH_ID FROM [{5}] as dok_pz WHERE dok_pz.ddout_id={6}), 0))", zmr.ReplaceAmrykany(Partia), zmr.ReplaceAmrykany(Prod_id), zmr.ReplaceAmrykany(Termin), zmr.ReplaceAmrykany(Ean), 1, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId));

                                }
                                // The insert result is not checked. The read-back that follows
                                // decides whether a batch id was obtained.
                                pb1.WykonajIIN(user, g, idurzadzenia, Zapytanie_pz_zawart);
                                // The newest batch for the product and number is taken as the row
                                // just inserted.
                                string zapytanie_pzit2 = string.Format(@"SELECT top 1 id_parti FROM [s_partie] where Prod_id={0} and Numer_parti='{1}' order by id_parti desc",
                                                          zmr.ReplaceAmrykany(wynik_prod_id0[0].Replace(",", ".")), zmr.ReplaceAmrykany(Partia));
                                string[] kolumny_pzit2 = new string[] { "id_parti" };
                                string[] wynik_pzit2 = pb1.SQL_Select(user, g, idurzadzenia, zapytanie_pzit2, kolumny_pzit2);
                                try
                                {
                                    IDPARTI = wynik_pzit2[0];
                                }
                                catch
                                {
                                    pb1.dologuIU(user, g, idurzadzenia, "Błąd dodania Parti:" + zapytanie_pzit2);
                                }
                                pb1.dologuIU(user, g, idurzadzenia, "Partia-Nowe:" + IDPARTI);
                                // If the read-back found nothing, the batch falls back to "0" and
                                // the line is still written.
                                if (IDPARTI.Equals(""))
                                {
                                    IDPARTI = "0";
                                    pb1.dologuIU(user, g, idurzadzenia, "Partia-Nowe:" + IDPARTI);
                                }
                            }
                            #endregion
                        }
                    }

                }
                // A zero or missing price is filled from the price lookup, but only when a real
                // batch is known.
                if (Cena.Equals("0") || Cena.Equals(""))
                {
                    if (!IDPARTI.Equals("0") && !IDPARTI.Equals(""))
                    {
                        // The document header gives the shop, product group and warehouse ids that
                        // the price lookup needs.
                        string zapytanie_pz1 = string.Format(@"SELECT top 1 id_sklepu,id_grprod,magazyn_id FROM [{1}] where ddout_id={0} ", zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(Tablica));
                        string[] kolumny_pz1 = new string[] { "id_sklepu", "id_grprod", "magazyn_id" };
                        string[] wynik_pz1 = pb1.SQL_Select(user, g, idurzadzenia, zapytanie_pz1, kolumny_pz1);
                        try
                        {
                            // Arguments go in the order product, batch, product group (column 1),
                            // shop (column 0), warehouse (column 2). If the lookup throws, Cena
                            // keeps its old value.
                            Cena = zmm.Pobierz_Cene_Produktu_PZZAKMMMP(user, g, idurzadzenia, Prod_id, IDPARTI, wynik_pz1[1], wynik_pz1[0], wynik_pz1[2], "");
                        }
                        catch
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "Błąd dodania Parti:" + zapytanie_pz1);
                        }
                    }
                }
                id_poz = 0;
                id_poz_s = "";
                string zapytanie_pz = "";
                // Next the code looks for an existing line to add to. The match key depends on the
                // document table, and a table with no rule of its own matches on document, product
                // and batch only.
                if (Tablica.ToUpper().Equals("DOK_PZ") || Tablica.ToUpper().Equals("DOK_ZAK") || Tablica.ToUpper().Equals("DOK_WZ"))
                {
                    // For PZ, ZAK and WZ the line must also have WSP_PRZEL_WSP4 equal to this
                    // scan's quantity. A scan of 5 joins a line first created with 5, but a scan
                    // of 6 creates a new line.
                    zapytanie_pz = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id={1} and Prod_id ={2} and zid_parti={3} AND WSP_PRZEL_WSP4={4} order by id_poz desc", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(Prod_id), zmr.ReplaceAmrykany(IDPARTI), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")));
                }else
                    if (Tablica.ToUpper().Equals("DOK_MMZ"))
                    {
                        // With user setting uma173 equal to "1", an EAN already used with this
                        // product and batch in any MMZ document blocks the scan.
                        if (zms.SYS_Setup_uzytkownia_READ_BN(user,g,idurzadzenia,"uma173").Equals("1"))
                        {
                            #region ponowne uzycie Ean w MM
                            // This query has no ddout_id condition, so it searches every document
                            // in the table.
                            zapytanie_pz = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where Prod_id ={2} and zid_parti={3} and zean_wybrany='{5}' order by id_poz desc", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(Prod_id), zmr.ReplaceAmrykany(IDPARTI), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Ean));
                            string[] kolumny_pz1 = new string[] { "id_poz" };
                            string[] wynik_pz1 = pb1.SQL_Select(user, g, idurzadzenia, zapytanie_pz, kolumny_pz1);
                            try
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "Ponowne użycie Ean:" + wynik_pz1[0]);
                                // A non-zero id_poz means the EAN is already in use. The call then
                                // stops with "Ponowne użycie Ean" after roollback_t.
                                if (zmr.varlong(wynik_pz1[0]) != 0)
                                {
                                    zmm.roollback_t(user, g, idurzadzenia);
                                    return "Ponowne użycie Ean";
                                }
                                ;
                            }
                            catch
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu id_poz:" + zapytanie_pz);
                            }
                            #endregion
                        }
                        ;
                        // Within the current MMZ document a line matches only if it has the same
                        // EAN in zean_wybrany, besides product and batch.
                        zapytanie_pz = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id={1} and Prod_id ={2} and zid_parti={3} and zean_wybrany='{5}' order by id_poz desc", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(Prod_id), zmr.ReplaceAmrykany(IDPARTI), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")),zmr.ReplaceAmrykany(Ean));
                    }else
                zapytanie_pz = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id={1} and Prod_id ={2} and zid_parti={3} order by id_poz desc", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(Prod_id), zmr.ReplaceAmrykany(IDPARTI), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")));
                string[] kolumny_pz = new string[] { "id_poz" };
                // If the result cannot be read, id_poz_s stays empty and a new line is inserted.
                string[] wynik_pz = pb1.SQL_Select(user, g, idurzadzenia, zapytanie_pz, kolumny_pz);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + wynik_pz[0]);
                    id_poz_s = wynik_pz[0];
                }
                catch
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu id_poz:" + zapytanie_pz);

                }

                // token2 is created once per call and passed to whichever setmagazynDOK_ calls run
                // below.
                Guid g2 = Guid.NewGuid();
                string token2 = g2.ToString();
                // For a found line id_poz is its number. The new-line branches below set id_poz
                // again.
                id_poz = zmr.varlong(id_poz_s);
                string wykonane = "";
                // An empty id_poz_s means no matching line, so a new one is inserted. After that,
                // control jumps past the quantity update to the final check.
                if (id_poz_s.Equals(""))
                {

                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");

                    // A DOK_REI line stores the scanned quantity in ILOSC_STANFAKTYCZNY. The
                    // database assigns id_poz, which is then read back.
                    if (Tablica.ToUpper().Equals("DOK_REI"))
                    {
                        // Only placeholders 0, 1, 2, 4 and 5 are used: document, product, price,
                        // quantity and batch.
                        string zapytanie_pztk = string.Format(@"Insert into [{7}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,ILOSC_STANFAKTYCZNY,zid_parti)
                        Values({0},{1},{2},{4},{5})", zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(Prod_id), zmr.ReplaceAmrykany(Cena.Replace(",", ".")), 1, zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IDPARTI), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Tablica));

                        wykonane = pb1.WykonajIIN(user, g, idurzadzenia, zapytanie_pztk);

                        // The newest id_poz in the document is taken as the inserted line. If that
                        // read fails, id_poz becomes -1.
                        string zapytanie_pzit = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id={1} order by id_poz desc", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId));
                        string[] kolumny_pzit = new string[] { "id_poz" };
                        string[] zz = pb1.SQL_Select(user, g, idurzadzenia, zapytanie_pzit, kolumny_pzit);
                        try
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + zz[0]);
                            id_poz = zmr.varlong(zz[0]);
                        }
                        catch (Exception exc)
                        {
                            id_poz = -1;
                            pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu max_id_poz:" + zapytanie_pzit + ":" + exc.ToString());

                        }
                    }
                    else
                        if (Tablica.ToUpper().Equals("DOK_PZ") || Tablica.ToUpper().Equals("DOK_ZAK") || Tablica.ToUpper().Equals("DOK_WZ"))
                        {


                            // PZ, ZAK and WZ lines start with Zddout_ilosc 1 and ilosc_na_magazyn
                            // equal to the quantity. The quantity is also stored in
                            // WSP_PRZEL_WSP4, which the match query above compares.
                            string zapytanie_pztk = string.Format(@"Insert into [{7}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,ilosc_na_magazyn,zid_parti,WSP_PRZEL_WSP4)
                        Values({0},{1},{2},{3},{4},{5},'{6}')", zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(Prod_id), zmr.ReplaceAmrykany(Cena.Replace(",", ".")), 1, zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IDPARTI), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Tablica));

                            wykonane = pb1.WykonajIIN(user, g, idurzadzenia, zapytanie_pztk);

                            // As for DOK_REI, the new line's number is the newest id_poz in the
                            // document.
                            string zapytanie_pzit = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id={1} order by id_poz desc", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId));
                            string[] kolumny_pzit = new string[] { "id_poz" };
                            string[] zz = pb1.SQL_Select(user, g, idurzadzenia, zapytanie_pzit, kolumny_pzit);
                            try
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + zz[0]);
                                id_poz = zmr.varlong(zz[0]);
                            }
                            catch (Exception exc)
                            {
                                id_poz = -1;
                                pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu max_id_poz:" + zapytanie_pzit + ":" + exc.ToString());

                            }
                        }
                        else
                            if(Tablica.ToUpper().Equals("DOK_MMZ"))
                            {
                                //tutaj zrobimy dwie pozycje

                              string zapytanie_pzitmax = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id={1} order by id_poz desc", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId));
                            // For MMZ the line number is assigned here as the document's highest
                            // id_poz plus one. With no lines yet, the number is 0 + 1 = 1.
                            string[] kolumny_pzitmax = new string[] { "id_poz" };
                            string[] zzmax = pb1.SQL_Select(user, g, idurzadzenia, zapytanie_pzitmax, kolumny_pzitmax);
                            // Reset to 0 so that a failed read still gives line number 1 after the
                            // increment.
                            id_poz=0;
                            try
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + zzmax[0]);
                                id_poz = zmr.varlong(zzmax[0]);
                            }
                            catch
                            {
                            }
                            // Both rows below share this number.
                            id_poz++;

                            // MMZ writes two rows with the same id_poz, price, quantity, batch and
                            // EAN. This first row has tryb_kor '-'.
                            string zapytanie_pztk = string.Format(@"Insert into [{7}_ZAWART]( DDOUT_ID,PROD_ID,CENAMAG,zddout_cena_n,Zddout_ilosc,ilosc_na_magazyn,zid_parti,id_poz,tryb_kor,zean_wybrany)
                        Values({0},{1},{2},{2},{3},{4},{5},{8},'-','{9}')", zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(Prod_id), zmr.ReplaceAmrykany(Cena.Replace(",", ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IDPARTI), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Tablica), id_poz, zmr.ReplaceAmrykany(Ean));

                            wykonane = pb1.WykonajIIN(user, g, idurzadzenia, zapytanie_pztk);

                            // The second row has tryb_kor '+'. wykonane is overwritten, so only
                            // this insert's result reaches the final check.
                            zapytanie_pztk = string.Format(@"Insert into [{7}_ZAWART]( DDOUT_ID,PROD_ID,CENAMAG,zddout_cena_n,Zddout_ilosc,ilosc_na_magazyn,zid_parti,id_poz,tryb_kor,zean_wybrany)
                        Values({0},{1},{2},{2},{3},{4},{5},{8},'+','{9}')", zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(Prod_id), zmr.ReplaceAmrykany(Cena.Replace(",", ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IDPARTI), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Tablica), id_poz, zmr.ReplaceAmrykany(Ean));

                            wykonane = pb1.WykonajIIN(user, g, idurzadzenia, zapytanie_pztk);
                        }
                        else
                        {



                            // Other tables also get the highest id_poz plus one, as a single row
                            // without tryb_kor.
                            string zapytanie_pzitmax = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id={1} order by id_poz desc", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId));
                            string[] kolumny_pzitmax = new string[] { "id_poz" };
                            string[] zzmax = pb1.SQL_Select(user, g, idurzadzenia, zapytanie_pzitmax, kolumny_pzitmax);
                            id_poz=0;
                            try
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + zzmax[0]);
                                id_poz = zmr.varlong(zzmax[0]);
                            }
                            catch
                            {
                            }
                            // An empty document, or a failed read, gives line number 1.
                            id_poz++;
                            // Zddout_ilosc and ilosc_na_magazyn both start at the scanned
                            // quantity.
                            string zapytanie_pztk = string.Format(@"Insert into [{7}_ZAWART]( DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,ilosc_na_magazyn,zid_parti,id_poz)
                        Values({0},{1},{2},{3},{4},{5},{8})", zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(Prod_id), zmr.ReplaceAmrykany(Cena.Replace(",", ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IDPARTI), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Tablica), id_poz);

                            wykonane = pb1.WykonajIIN(user, g, idurzadzenia, zapytanie_pztk);

                        }

                    // A new line is passed to setmagazynDOK_ with its number and token2.
                    // "wykonano" jumps to zakoncz, and any other result rolls back.
                    if (zmm.setmagazynDOK_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz.ToString(), token2).Equals("wykonano"))
                    {
                        //blokada ilosci na magazynie;
                        goto zakoncz;
                    }
                    else
                    {
                        zmm.roollback_t(user, g, idurzadzenia);
                        return "Błąd";
                    }


                }

                // From here on a matching line exists. Its quantity is increased in three steps,
                // and each step must return "wykonano".
                pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_poz:" + id_poz);
                // setmagazynDOKwyc_ runs on the line before its quantity changes.
                if (!zmm.setmagazynDOKwyc_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz.ToString(), token2).Equals("wykonano"))
                {
                    zmm.roollback_t(user, g, idurzadzenia);
                    return "Błąd";
                }

                string zapytanie_pztk2 = "";

                // For PZ, ZAK and WZ each scan adds 1 to Zddout_ilosc and the quantity to
                // ilosc_na_magazyn. For example, a line at 2 and 10 scanned with Ilosc 5 becomes 3
                // and 15.
                if (Tablica.ToUpper().Equals("DOK_PZ") || Tablica.ToUpper().Equals("DOK_ZAK") || Tablica.ToUpper().Equals("DOK_WZ"))
                {
                    // The batch id is joined into the text directly. It holds digits from the
                    // batch lookup or the checked input.
                    zapytanie_pztk2 = string.Format(@"update t set Zddout_ilosc=Zddout_ilosc+ 1 ,ilosc_na_magazyn=ilosc_na_magazyn+{1} ,zdata_operacji=getdate() from {0}_ZAWART as t 
                              where ddout_id={2} 
                              and id_poz={3} and zid_parti=" + IDPARTI, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(ZwrotId), id_poz);
                }
                else
                    if (Tablica.ToUpper().Equals("DOK_REI"))
                    {
                        // For DOK_REI only ILOSC_STANFAKTYCZNY grows, and the update also matches
                        // the product id.
                        zapytanie_pztk2 = string.Format(@"update t set ILOSC_STANFAKTYCZNY=ILOSC_STANFAKTYCZNY+{1} ,zdata_operacji=getdate() from {0}_ZAWART as t where 
                            ddout_id={2} 
                            and id_poz={3}
                            and prod_id=" + Prod_id + @" and zid_parti=" + IDPARTI, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(ZwrotId), id_poz);
                    }
                    else
                    {
                        // For other tables both quantity columns grow by the scanned amount.
                        zapytanie_pztk2 = string.Format(@"update t set Zddout_ilosc=Zddout_ilosc+{1},ilosc_na_magazyn=ilosc_na_magazyn+{1} from {0}_ZAWART as t where 
                            ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + @" and prod_id=" + Prod_id + @" and id_poz=" + id_poz + @" and zid_parti=" + IDPARTI + @"", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(ZwrotId), id_poz);
                    }

                // The update result goes into wykonane and is checked at zakoncz.
                wykonane = pb1.WykonajUPD_pusta(user, g, idurzadzenia, zapytanie_pztk2);
                // setmagazynDOK_ilosc_ receives the scanned quantity after the update.
                if (!zmm.setmagazynDOK_ilosc_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz.ToString(), Ilosc, token2).Equals("wykonano"))
                {
                    zmm.roollback_t(user, g, idurzadzenia);
                    return "Błąd";
                }
            //blokada ilosci na magazynie;
            zakoncz:
                if (!wykonane.Equals("wykonano"))
                {
                    // Both paths meet at zakoncz. The last insert or update must have returned
                    // "wykonano", otherwise everything is rolled back.
                    zmm.roollback_t(user, g, idurzadzenia);
                    return "Błąd";
                }

                // A failed commit returns "Błąd" without a rollback call.
                if (!zmm.commit_t(user, g, idurzadzenia).ToLower().Equals("wykonano"))
                {
                    return "Błąd";
                }
                // On success the caller receives "wykonano".
                return wykonane;


            }
            catch (Exception exceptopm)
            {
                // Any exception inside the unit of work is logged with its full text and rolled
                // back.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_PZ_PozycjeEAN" + exceptopm.ToString());
                zmm.roollback_t(user, g, idurzadzenia);
                return "Błąd";
            }
        }

        /// <summary>
        /// Receiving a line by product short name also passes the related document, country of
        /// origin and mode. Empty strings fill the other optional arguments.
        /// </summary>
        [WebMethod]
        public string Dodaj_Pozycje_naz_skrotZ(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string naz_skrot, string Ilosc, string Partia, string Cena, string Producent, string Termin, string Sccc, string IloscOP, string id_dok_zalezny,string zkraj_pochodzenia, string Tryb)
        {
            // dodawanie pozycji przyjęcia

            Ilosc = Ilosc.Replace(",", ".");
            IloscOP = IloscOP.Replace(",", ".");
            Cena = Cena.Replace(",", ".");
            System.DateTime dt_wazn = System.DateTime.Today.Date;

            // dt_wazn is always today's date. Termin goes in as text in its own position.
            return zmm.wew_Dodaj_Pozycje_naz_skrot(user, g, idurzadzenia, Tablica, ZwrotId, naz_skrot, Ilosc, Partia, Cena, Producent, Termin, Sccc, "", dt_wazn, "", IloscOP, "", id_dok_zalezny, zkraj_pochodzenia, Tryb, "", "" , "","","","");
        }

        /// <summary>
        /// Same as Dodaj_Pozycje_naz_skrotZ, but it passes batch and allocation ids instead of the
        /// related document, origin and mode.
        /// </summary>
        [WebMethod]
        public string Dodaj_Pozycje_naz_skrotAL(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string naz_skrot, string Ilosc, string Partia, string Cena, string Producent, string Termin, string Sccc, string IloscOP, string id_parti,string id_alokacji,string NAid_alokacji)
        {
            Ilosc = Ilosc.Replace(",", ".");
            IloscOP = IloscOP.Replace(",", ".");
            Cena = Cena.Replace(",", ".");
            System.DateTime dt_wazn = System.DateTime.Today.Date;

            // id_parti, id_alokacji and NAid_alokacji take the three positions after Tryb's
            // position, which gets an empty string here.
            return zmm.wew_Dodaj_Pozycje_naz_skrot(user, g, idurzadzenia, Tablica, ZwrotId, naz_skrot, Ilosc, Partia, Cena, Producent, Termin, Sccc, "", dt_wazn, "", IloscOP, "", "", "", "", id_parti, id_alokacji, NAid_alokacji,"","","");
        }

        /// <summary>
        /// One call can carry several allocations. NAid_alokacji, IloscOP and Ilosc are
        /// '#'-separated lists read by the same index.
        /// </summary>
        [WebMethod]
        public string Dodaj_Pozycje_naz_skrotAL2(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string naz_skrot, string Ilosc, string Partia, string Cena, string Producent, string Termin, string Sccc, string IloscOP, string id_parti, string id_alokacji, string NAid_alokacji)
        {
            Ilosc = Ilosc.Replace(",", ".");
            IloscOP = IloscOP.Replace(",", ".");
            Cena = Cena.Replace(",", ".");
            System.DateTime dt_wazn = System.DateTime.Today.Date;
            // Commas were already turned into dots, so "#1,5" splits into "" and "1.5".
            string[] dane1 = NAid_alokacji.Split(new string[] { "#" }, StringSplitOptions.None);
            string[] ilosci = IloscOP.Split(new string[] { "#" }, StringSplitOptions.None);
            string[] stz = Ilosc.Split(new string[] { "#" }, StringSplitOptions.None);
            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_naz_skrotAL2:dane1l:" + dane1.Length.ToString());
            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_naz_skrotAL2:NAid_alokacji:" + NAid_alokacji);
            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_naz_skrotAL2:Ilosc:" + Ilosc);
            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_naz_skrotAL2:IloscOP:" + IloscOP);

            // Exactly two pieces, such as "#17", means one allocation. Piece 1 of each list is
            // used without any loop or try.
            if (dane1.Length == 2)
            {
                return zmm.wew_Dodaj_Pozycje_naz_skrot(user, g, idurzadzenia, Tablica, ZwrotId, naz_skrot, stz[1], Partia, Cena, Producent, Termin, Sccc, "", dt_wazn, "", ilosci[1], "", "", "", "", id_parti, id_alokacji, dane1[1], "", "", "");
            }
            else
            {
                try
                {
                    // With any other count, each non-empty allocation piece is sent with the
                    // quantities at the same index. For example, "12#13" with Ilosc "2#3" makes
                    // two calls, (12, 2) and (13, 3).
                    int i = 0;
                    string wynik = "";
                    for (i = 0; i < dane1.Count(); i++)
                    {
                        // An empty piece, such as one left by a trailing '#', is skipped.
                        if (!dane1[i].Equals(""))
                        {
                            wynik = zmm.wew_Dodaj_Pozycje_naz_skrot(user, g, idurzadzenia, Tablica, ZwrotId, naz_skrot, stz[i], Partia, Cena, Producent, Termin, Sccc, "", dt_wazn, "", ilosci[i], "", "", "", "", id_parti, id_alokacji, dane1[i], "", "","");
                            // The first result containing "Błąd" stops the loop. The exception is
                            // caught below and the method returns "Błąd". Calls that ran before it
                            // were already made.
                            if (wynik.Contains("Błąd"))
                            {
                                throw new Exception("Coś poszło nie tak");
                            }
                        }
                    }
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_naz_skrotAL2:koniec");
                    // The result of the last call is returned. If every piece was empty, the
                    // result is an empty string.
                    return wynik;
                }
                catch (Exception exc)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_Pozycje_naz_skrotAL2:" + exc.ToString());
                    return "Błąd";
                }
            }
                
        }

        /// <summary>
        /// This is the basic form, with no batch, allocation or related document. Only the scan
        /// fields are forwarded, with commas turned into dots.
        /// </summary>
        [WebMethod]
        public string Dodaj_Pozycje_naz_skrot(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string naz_skrot, string Ilosc, string Partia, string Cena, string Producent, string Termin, string Sccc, string IloscOP)
        {
            // dodawanie pozycji przyjęcia

            Ilosc = Ilosc.Replace(",", ".");
            IloscOP = IloscOP.Replace(",", ".");
            Cena = Cena.Replace(",", ".");
            System.DateTime dt_wazn = System.DateTime.Today.Date;

            return zmm.wew_Dodaj_Pozycje_naz_skrot(user, g, idurzadzenia, Tablica, ZwrotId, naz_skrot, Ilosc, Partia, Cena, Producent, Termin, Sccc, "", dt_wazn, "", IloscOP, "", "", "", "","","","","","","");
        }

        /// <summary>
        /// Sets one text column on the header row of the document with this DDOUT_ID.
        /// </summary>
        [WebMethod]
        public string ZmienPolaDokpzStr(string user, string g, string idurzadzenia, string Tablica, string dokid, string pole, string wartosc)
        {
            // The column name is added to the SQL text, so it must be a bare identifier. For
            // example, "UWAGI" passes, and "a b" or "1x" fail.
            if (pole == null || !Regex.IsMatch(pole, "^[A-Za-z_][A-Za-z0-9_]*$"))
            {
                return "Błąd";
            }
            if (!CzyNazwa(Tablica) || !CzyCalkowita(dokid))
            {
                return "Błąd";
            }
            // A null value is written as an empty string. Single quotes are doubled, so a'b is
            // stored through 'a''b'.
            string zapytanie_pztk3 = string.Format(@"Update t set " + pole + "='" + (wartosc ?? "").Replace("'", "''") + "' from [{0}] as t where t.DDOUT_ID={1}", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(dokid));

            return pb1.WykonajUPD_pusta(user, g, idurzadzenia, zapytanie_pztk3);
        }

        /// <summary>
        /// Sets one numeric column on a document header row. The value must parse as a decimal
        /// first.
        /// </summary>
        [WebMethod]
        public string ZmienPolaDokpzLiczba(string user, string g, string idurzadzenia, string Tablica, string dokid, string pole, string wartosc)
        {
            if (pole == null || !Regex.IsMatch(pole, "^[A-Za-z_][A-Za-z0-9_]*$"))
            {
                return "Błąd";
            }
            decimal liczba;
            // Commas are turned into dots before parsing with the invariant culture. "12,5"
            // becomes 12.5, while "1,234" becomes 1.234, not 1234.
            if (!decimal.TryParse(wartosc.Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out liczba))
            {
                return "Błąd";
            }
            if (!CzyNazwa(Tablica) || !CzyCalkowita(dokid))
            {
                return "Błąd";
            }
            // The SQL gets the checked text with its comma changed to a dot, not the parsed
            // decimal.
            string zapytanie_pztk3 = string.Format(@"Update t set " + pole + "=" + wartosc.Replace(",",".") + " from [{0}] as t where t.DDOUT_ID={1}", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(dokid));

            return pb1.WykonajUPD_pusta(user, g, idurzadzenia, zapytanie_pztk3);
        }

        /// <summary>
        /// Accepts a non-empty name of ASCII letters, digits and underscores that does not start
        /// with a digit. "DOK_PZ" passes, and "9ab" or "" fail.
        /// </summary>
        private static bool CzyNazwa(string s)
        {
            return s != null && Regex.IsMatch(s, "^[A-Za-z_][A-Za-z0-9_]*$");
        }

        /// <summary>
        /// Accepts any text that long.TryParse reads as a whole number, such as "-5" or " 42 ".
        /// "1.0" and values above the long range fail.
        /// </summary>
        private static bool CzyCalkowita(string s)
        {
            long l;
            return s != null && long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l);
        }

        /// <summary>
        /// Accepts decimals in invariant format, with sign, dot and comma group separators allowed.
        /// "1,000.5" passes, and "1e3" fails.
        /// </summary>
        private static bool CzyLiczba(string s)
        {
            decimal d;
            return s != null && decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out d);
        }
        #endregion
    }
}
