/*
 * Adds and updates return lines, decides date offsets for production groups, clears status flags
 * and lists products with today's returned totals. mk_Dodaj_zwr_pozycje2 checks the token and, for
 * two fixed NIP values, enforces a weekday and hour window. It then resolves the product, the
 * header's customer and any existing line. A new line is inserted with prices copied from the
 * customer's latest matching line in a related table, followed by zmm.setmagazynDOK_. An existing
 * line is handled with setmagazynDOKwyc_, then an update, then setmagazynDOK_ilosc_, and
 * zmm.Licznag_ runs last on success. The helpers Tabela, Id and Liczba normalise identifiers and
 * numbers and throw on malformed input, which each method's catch turns into an error string.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Globalization;

namespace welrotix
{
    public partial class ws_ekierowca : System.Web.Services.WebService
    {

        /// <summary>
        /// QuoteIdentifier wraps the name in brackets and doubles any "]"; "dok_dz" becomes
        /// "[dok_dz]" and "dok]x" becomes "[dok]]x]". Callers append "_zawart" before quoting so
        /// the suffix ends up inside the brackets.
        /// </summary>
        private static string Tabela(string nazwa)
        {
            return new SqlCommandBuilder().QuoteIdentifier(nazwa);
        }

        /// <summary>
        /// Trims the text, parses it as an invariant long and re-renders it, so " 0123 " becomes
        /// "123". Non-numeric text throws FormatException, values outside the long range throw
        /// OverflowException, and null throws on Trim.
        /// </summary>
        private static string Id(string wartosc)
        {
            return long.Parse(wartosc.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses the text as an invariant decimal and re-renders it with a dot.
        /// NumberStyles.Number accepts a comma as a thousands separator, so "1,5" would become
        /// "15"; callers replace commas with dots first so that "1,5" arrives as "1.5". Empty text
        /// throws FormatException.
        /// </summary>
        private static string Liczba(string wartosc)
        {
            return decimal.Parse(wartosc.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        [WebMethod]
        public string mk_Dodaj_zwr_pozycje2(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string prod_skrot, string Ilosc, string BrakiNadwyzki)
        {
            // Normalised before the token check, so a null Ilosc throws here, before the method's
            // try block.
            Ilosc = Ilosc.Replace(",", ".");

            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje"))
            {

                return "Błąd";
            }

            string dt = "";

            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje(DDOUT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje(prod_naz_skrot):" + prod_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje(ILOSC):" + Ilosc);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje(BrakiNadwyzki):" + BrakiNadwyzki);
                if (prod_skrot.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak naz_skrot:" + prod_skrot);
                    return "Błąd";
                }

                // The weekday window and the production-group restriction apply only when pb1.NIP
                // equals one of two fixed values; for any other NIP the block is skipped.
                if(this.pb1.NIP.Equals("9441860268") || this.pb1.NIP.Equals("9442182089"))
                {
                    string zap = string.Format(@"Select top 1 ddout_data_wyst,id_grprod FROM {1} where ddout_id={0}", Id(zmr.ReplaceAmrykany(ZwrotId)), Tabela(zmr.ReplaceAmrykany(Tablica)));
                    string[] poleDod = new string[] { "ddout_data_wyst","id_grprod" };
                    string[] tab1 = pb1.SQL_Select(user, g, idurzadzenia, zap, poleDod);

                    DateTime ddout_data_wyst;
                    string id_grprod;
                    // Takes the first ten characters of the date text, expecting a "yyyy-MM-dd"
                    // prefix. This sits outside the inner try, so a shorter value throws to the
                    // outer catch and the caller gets "Błąd". A parse failure returns a message
                    // containing the raw text.
                    string data_s=tab1[0].Substring(0, 10);
                    try
                    {
                        ddout_data_wyst = DateTime.ParseExact(data_s, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                        id_grprod = tab1[1];
                        pb1.dologuIU(user, g, idurzadzenia, "data:" + ddout_data_wyst.ToString());
                    }
                    catch (Exception e)
                    {
                        return "mk_Dodaj_zwr_pozycje-Błąd odczytu daty:" + data_s+":" + e.ToString();
                    }

                    // The group id is compared as text; only "10" may receive returns, and every
                    // other group is refused with a message.
                    if (id_grprod.Equals("10"))
                    {
                        // Only the weekday codes from zmr.dzieńTyg are compared, not the full
                        // dates. A Saturday header may be used on "n" at any hour. The pairs
                        // so→pn, pn→wt, wt→śr, śr→cz, cz→pt and pt→so are allowed only before
                        // 9:00. Any other pair is refused, including the same day. For example, a
                        // Tuesday header on Wednesday at 8:30 passes, while at 9:05 it is refused
                        // with the hour message.
                        if (zmr.dzieńTyg(ddout_data_wyst).Equals (  "so" ) && zmr.dzieńTyg(DateTime.Today).Equals  ("n")) { }
                        else if (zmr.dzieńTyg(ddout_data_wyst).Equals("so")&& zmr.dzieńTyg(DateTime.Today)== "pn") { if (DateTime.Now.Hour >= 9) { pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje.Zakaz wprowadzania zwrotów - za późna godzina:"+DateTime.Now.Hour .ToString()+"<9"); return "Zakaz wprowadzania zwrotów - za późna godzina:" + DateTime.Now.Hour.ToString() + "<9"; } }
                        else if (zmr.dzieńTyg(ddout_data_wyst) == "pn" && zmr.dzieńTyg(DateTime.Today) == "wt") { if (DateTime.Now.Hour >= 9) { pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje.Zakaz wprowadzania zwrotów - za późna godzina:" + DateTime.Now.Hour.ToString() + "<9"); return "Zakaz wprowadzania zwrotów - za późna godzina:" + DateTime.Now.Hour.ToString() + "<9"; } }
                        else if (zmr.dzieńTyg(ddout_data_wyst) == "wt" && zmr.dzieńTyg(DateTime.Today) == "śr") { if (DateTime.Now.Hour >= 9) { pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje.Zakaz wprowadzania zwrotów - za późna godzina:" + DateTime.Now.Hour.ToString() + "<9"); return "Zakaz wprowadzania zwrotów - za późna godzina:" + DateTime.Now.Hour.ToString() + "<9"; } }
                        else if (zmr.dzieńTyg(ddout_data_wyst) == "śr" && zmr.dzieńTyg(DateTime.Today) == "cz") { if (DateTime.Now.Hour >= 9) { pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje.Zakaz wprowadzania zwrotów - za późna godzina:" + DateTime.Now.Hour.ToString() + "<9"); return "Zakaz wprowadzania zwrotów - za późna godzina:" + DateTime.Now.Hour.ToString() + "<9"; } }
                        else if (zmr.dzieńTyg(ddout_data_wyst) == "cz" && zmr.dzieńTyg(DateTime.Today) == "pt") { if (DateTime.Now.Hour >= 9) { pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje.Zakaz wprowadzania zwrotów - za późna godzina:" + DateTime.Now.Hour.ToString() + "<9"); return "Zakaz wprowadzania zwrotów - za późna godzina:" + DateTime.Now.Hour.ToString() + "<9"; } }
                        else if (zmr.dzieńTyg(ddout_data_wyst) == "pt" && zmr.dzieńTyg(DateTime.Today).Equals("so")) { if (DateTime.Now.Hour >= 9) { pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje.Zakaz wprowadzania zwrotów - za późna godzina:" + DateTime.Now.Hour.ToString() + "<9"); return "Zakaz wprowadzania zwrotów - za późna godzina:" + DateTime.Now.Hour.ToString() + "<9"; } }
                        else
                        { pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje.Zakaz wprowadzania zwrotów na dzień:" + ddout_data_wyst.ToString() + "<=" + DateTime.Today);return "Zakaz wprowadzania zwrotów na dzień:" + ddout_data_wyst.ToString() + "<=" + DateTime.Today; }
                    }
                    else
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje.Zakaz wprowadzania zwrotów na tą grupę produkcyjną:" + id_grprod.ToString());
                        return "Zakaz wprowadzania zwrotów na tą grupę produkcyjną:" + id_grprod.ToString();
                    }



                }

                // Product lookup by short name; a query failure is signalled by "Błąd" in the
                // first element, as in the inventory method.
                string zap1 = string.Format("Select top 1 P.PROD_ID from PRODUKTY as P Where P.prod_naz_skrot = '{0}'", zmr.ReplaceAmrykany(prod_skrot));
                string[] poleSel = new string[] { "PROD_ID" };
                string[] tab = pb1.SQL_Select(user, g, idurzadzenia,zap1,poleSel);

                try
                {
                    if (tab[0].Equals("Błąd")) { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd - Błąd w zapytaniu odczyt produkty:" + prod_skrot); return tab[0]; }
                }
                catch(Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd - Błąd w zapytaniu odczyt produkty:" + prod_skrot + ":" + e.ToString());
                    return "Błąd";
                }
                string Prod_Id = tab[0].Replace(",", ".");

               // get the Klientid
                long klientid = 0;
                // Reads the header's customer, which keys the price lookups. A failed read leaves
                // 0, so those lookups can only match documents stored with konh_id 0; otherwise
                // their isnull wrappers yield 0.
                string zap2 = string.Format(@"SELECT top 1 konh_id FROM {0} where ddout_id={1} ", Tabela(zmr.ReplaceAmrykany(Tablica)), Id(zmr.ReplaceAmrykany(ZwrotId)));
                string[] poleSel2 = new string[] { "konh_id" };
                string[] tab2 = pb1.SQL_Select(user, g, idurzadzenia, zap2,  poleSel2);
                try
                {

                    pb1.dologuIU(user, g, idurzadzenia, "konh_id:" + tab2[0]);

                    klientid = zmr.varlong(tab2[0]);
                }
                catch
                {
                    klientid = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu konh_id");
                }

                long id_poz = 0;
                // Finds the highest existing id_poz for this product on this header; 0 selects the
                // insert path.
                string zap3 = string.Format(@"SELECT top 1 id_poz FROM {0} where ddout_id={1} and Prod_id = {2} order by id_poz desc", Tabela(zmr.ReplaceAmrykany(Tablica) + "_zawart"), Id(zmr.ReplaceAmrykany(ZwrotId)), zmr.ReplaceAmrykany(Prod_Id));
                string[] poleSel3 = new string[] { "id_poz" };
                string[] tab3 = pb1.SQL_Select(user, g, idurzadzenia, zap3,  poleSel3);
                try
                {

                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + tab3[0]);

                    id_poz = zmr.varlong(tab3[0]);
                }
                catch
                {
                    id_poz = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu id_poz");
                }

                // A single GUID is passed to every zmm call made by this request.
                Guid g1 = Guid.NewGuid();
                string gu = g1.ToString();

                if (id_poz == 0)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
                    // The new line number is the header's highest id_poz plus one; with no lines,
                    // or a failed read, it is 1.
                    string zap4 = string.Format(@"SELECT top 1 id_poz FROM {0} where ddout_id={1} order by id_poz desc", Tabela(zmr.ReplaceAmrykany(Tablica) + "_zawart"), Id(zmr.ReplaceAmrykany(ZwrotId)));
                    string[] poleSel4 = new string[] { "id_poz" };
                    string[] tab4 = pb1.SQL_Select(user, g, idurzadzenia, zap4, poleSel4);
                    long DDOUT_ZAWART_ID = 0;
                    try
                    {

                        pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + tab4[0]);

                        DDOUT_ZAWART_ID = zmr.varlong(tab4[0]);
                    }
                    catch
                    {
                        DDOUT_ZAWART_ID = 0;
                    }
                    DDOUT_ZAWART_ID = DDOUT_ZAWART_ID + 1;

                    string CENAMAG;
                    CENAMAG = "0";
                    string zapdopob = "";
                    // The price source table is chosen case-insensitively: DOK_DZ takes prices
                    // from DOK_DD, and every other table takes them from DOK_RW.
                    if (Tablica.ToUpper().Equals("DOK_DZ"))
                    {
                        zapdopob = "DOK_DD";
                    }
                    else
                    {
                        zapdopob = "DOK_RW";
                    }


                    string ZDDOUT_CENA_n_BEZR;
                    string ZDDOUT_CENA_B_BEZR;
                    string RABAT_CEN;
                    string zddout_vat;
                    string zddout_cena_n;
                    string zddout_cena_b;
                    string zddout_cena_n2;
                    string zddout_cena_b2;

                    // Each price column is built as an SQL subquery string rather than a value, so
                    // the database evaluates it during the insert. Each one takes the column from
                    // the newest matching line (highest ddout_id, then highest id_poz) for this
                    // customer and product in the source table, or 0 when none exists.
                    ZDDOUT_CENA_n_BEZR = string.Format("isnull((SELECT top 1 ZDDOUT_CENA_n_BEZR  FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", zapdopob, klientid, Prod_Id);
                    ZDDOUT_CENA_B_BEZR = string.Format("isnull((SELECT top 1 ZDDOUT_CENA_B_BEZR  FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", zapdopob, klientid, Prod_Id);
                    RABAT_CEN = string.Format("isnull((SELECT top 1 RABAT_CEN           FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", zapdopob, klientid, Prod_Id);
                    zddout_vat = string.Format("isnull((SELECT top 1 zddout_vat          FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", zapdopob, klientid, Prod_Id);
                    zddout_cena_n = string.Format("isnull((SELECT top 1 zddout_cena_n       FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", zapdopob, klientid, Prod_Id);
                    zddout_cena_b = string.Format("isnull((SELECT top 1 zddout_cena_b       FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", zapdopob, klientid, Prod_Id);
                    zddout_cena_n2= string.Format("isnull((SELECT top 1 zddout_cena_n2      FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", zapdopob, klientid, Prod_Id);
                    zddout_cena_b2 = string.Format("isnull((SELECT top 1 zddout_cena_b2      FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", zapdopob, klientid, Prod_Id);

                    // The first branch stores Ilosc in Zddout_ilosc and ilosc_na_magazyn with zero
                    // shortages. It runs when BrakiNadwyzki is empty or Ilosc is given; Ilosc "2"
                    // with BrakiNadwyzki "1" stores 2 and 0. When both are empty, Liczba("")
                    // throws and the caller gets "Błąd".
                    if (BrakiNadwyzki.Equals("") || !Ilosc.Equals(""))
                    {
                        zap1 = string.Format(
                        @"Insert into {8}(DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,Zddout_ilosc_braki,ilosc_na_magazyn,zid_parti,id_poz
                                ,ZDDOUT_CENA_n_BEZR ,ZDDOUT_CENA_B_BEZR ,RABAT_CEN,zddout_vat,zddout_cena_n,zddout_cena_b,zddout_cena_n2,zddout_cena_b2)
                        Values({0},{1},{2},{3},{4},{5},{6},{9}
                                ,{10},{11},{12},{13},{14},{15},{16},{17}
                                )"
                        , Id(zmr.ReplaceAmrykany(ZwrotId)), zmr.ReplaceAmrykany(Prod_Id), zmr.ReplaceAmrykany(CENAMAG.Replace(",", ".")), Liczba(zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))), 0, Liczba(zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))), "0", Liczba(zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))), Tabela(zmr.ReplaceAmrykany(Tablica) + "_ZAWART"), DDOUT_ZAWART_ID
                        , ZDDOUT_CENA_n_BEZR, ZDDOUT_CENA_B_BEZR, RABAT_CEN, zddout_vat, zddout_cena_n, zddout_cena_b, zddout_cena_n2, zddout_cena_b2
                        );
                    }
                    else if (Ilosc.Equals(""))
                    {
                        // Reached only when Ilosc is empty and BrakiNadwyzki is not. The
                        // BrakiNadwyzki value goes into Zddout_ilosc, Zddout_ilosc_braki and
                        // ilosc_na_magazyn alike; for example "3" stores 3, 3 and 3.
                        zap1 = string.Format(
                        @"Insert into {8}(DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,Zddout_ilosc_braki,ilosc_na_magazyn,zid_parti,id_poz
                                ,ZDDOUT_CENA_n_BEZR ,ZDDOUT_CENA_B_BEZR ,RABAT_CEN,zddout_vat,zddout_cena_n,zddout_cena_b,zddout_cena_n2,zddout_cena_b2)
                        Values({0},{1},{2},{3},{4},{5},{6},{9}
                                ,{10},{11},{12},{13},{14},{15},{16},{17}
                                )"
                        , Id(zmr.ReplaceAmrykany(ZwrotId)), zmr.ReplaceAmrykany(Prod_Id), zmr.ReplaceAmrykany(CENAMAG.Replace(",", ".")), Liczba(zmr.ReplaceAmrykany(BrakiNadwyzki.Replace(",", "."))), Liczba(zmr.ReplaceAmrykany(BrakiNadwyzki.Replace(",", "."))), Liczba(zmr.ReplaceAmrykany(BrakiNadwyzki.Replace(",", "."))), "0", Liczba(zmr.ReplaceAmrykany(BrakiNadwyzki.Replace(",", "."))), Tabela(zmr.ReplaceAmrykany(Tablica) + "_ZAWART"), DDOUT_ZAWART_ID
                        , ZDDOUT_CENA_n_BEZR, ZDDOUT_CENA_B_BEZR, RABAT_CEN, zddout_vat, zddout_cena_n, zddout_cena_b, zddout_cena_n2, zddout_cena_b2
                        );

                    }

                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + zap1);
                    // The insert result is kept in dt and checked only after zmm.setmagazynDOK_
                    // has run for the new line. That call runs whatever the insert returned, and
                    // if it does not return "wykonano" the method returns "Błąd" straight away.
                    dt = pb1.WykonajIIN(user, g, idurzadzenia, zap1);


                    if (this.zmm.setmagazynDOK_(user, g, idurzadzenia, Tablica, ZwrotId, DDOUT_ZAWART_ID.ToString(), gu).Equals("wykonano")) { }
                    else
                        return "Błąd";
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje:Poprawiam pozycję id_poz:" + id_poz);
                    // On the update path the zmm step runs before the row is changed. If it fails,
                    // the method returns "Błąd" and the quantities stay untouched.
                    if (!this.zmm.setmagazynDOKwyc_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz.ToString(), gu).Equals("wykonano")) { return "Błąd"; }

                    string komenda = "";
                    if (BrakiNadwyzki.Equals("") || !Ilosc.Equals(""))
                    {
                        // The row is matched on header and id_poz only. Quantity and warehouse
                        // quantity get the same value; shortages are zeroed here and set to that
                        // value in the second branch.
                        komenda = string.Format(
                        @"update t set Zddout_ilosc={1},ilosc_na_magazyn={1},Zddout_ilosc_BRAKI=0   from {0} as t where ddout_id={2} and id_poz={3}"
                        , Tabela(zmr.ReplaceAmrykany(Tablica) + "_ZAWART"), Liczba(zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))), Id(zmr.ReplaceAmrykany(ZwrotId)), id_poz);
                    }
                    else if (Ilosc.Equals(""))
                    {
                        komenda = string.Format(
                        @"update t set Zddout_ilosc={1},ilosc_na_magazyn={1},Zddout_ilosc_BRAKI={1} from {0} as t where ddout_id={2} and id_poz={3}"
                        , Tabela(zmr.ReplaceAmrykany(Tablica) + "_ZAWART"), Liczba(zmr.ReplaceAmrykany(BrakiNadwyzki.Replace(",", "."))), Id(zmr.ReplaceAmrykany(ZwrotId)), id_poz);
                    }
                    dt = pb1.WykonajUPD_pusta(user, g, idurzadzenia, komenda);

                    // This call receives the raw Ilosc text, even when the row was updated from
                    // BrakiNadwyzki.
                    if (this.zmm.setmagazynDOK_ilosc_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz.ToString(), Ilosc, gu).Equals("wykonano")) { }
                    else
                        return "Błąd";
                }


                // zmm.Licznag_ runs only when the insert or update returned "wykonano", and its
                // own result is not checked before the success text is returned.
                if (dt.Equals("wykonano"))
                {
                    zmm.Licznag_(user, g, idurzadzenia, Tablica, ZwrotId);
                    dt = "mk_Dodaj_zwr_pozycje:" + ZwrotId;
                }
                return dt;
            }
            catch (Exception ee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zwr_pozycje:" + ee.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Returns "plus#plus2#date1#date2", where date1 and date2 are today shifted by plus and
        /// plus2 days and formatted with ToShortDateString in the server culture. Any NIP other
        /// than the two fixed values always yields 1 and 0.
        /// </summary>
        [WebMethod]
        public string mk_parametrygrupy(string user, string g, string idurzadzenia, string grupaPr)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_parametrygrupy"))
                {
                    return "Błąd";
                }
                int plus = 0;
                int plus2 = 0;

                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:grupaPr:" + grupaPr);
                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:tyg:" + zmr.dzieńTyg(System.DateTime.Today.Date));
                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:h:" + System.DateTime.Now.Hour.ToString());
                

                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                {
                    // Before 17:00, "piekarnia" on "so" gives 2/-1 before 10:00 and 3/-1 after. On
                    // "pn" it gives 2/-2 before 10:00 and 2/-1 after, and on other days 2/-1.
                    // "cukiernia sc" follows the same Saturday rule, gives 2/-2 on "pn" and 2/-1
                    // otherwise. Any other group gets 1/0. Group names are compared in lower case.
                    if (System.DateTime.Now.Hour < 17)
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:1");

                        if (grupaPr.ToLower().Equals("piekarnia"))
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:2");
                            if (zmr.dzieńTyg(System.DateTime.Today.Date).Equals("so"))
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:3");
                                if (System.DateTime.Now.Hour < 10)
                                {
                                    plus = 2;
                                    plus2 = -1;
                                }
                                else
                                {
                                    plus = 3;
                                    plus2 = -1;
                                }
                            }
                            else if (zmr.dzieńTyg(System.DateTime.Today.Date) == "pn")
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:4");
                                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:3");
                                if (System.DateTime.Now.Hour < 10)
                                {
                                    plus = 2;
                                    plus2 = -2;
                                }
                                else
                                {
                                    plus = 2;
                                    plus2 = -1;
                                }
                            }
                            else
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:5");
                                plus = 2;
                                plus2 = -1;
                            }
                        }
                        else if (grupaPr.ToLower().Equals("cukiernia sc"))
                        {
                            if (zmr.dzieńTyg(System.DateTime.Today.Date).Equals("so"))
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:3");
                                if (System.DateTime.Now.Hour < 10)
                                {
                                    plus = 2;
                                    plus2 = -1;
                                }
                                else
                                {
                                    plus = 3;
                                    plus2 = -1;
                                }
                            }
                            else if (zmr.dzieńTyg(System.DateTime.Today.Date) == "pn")
                            {
                                plus = 2;
                                plus2 = -2;
                            }
                            else
                            {
                                plus = 2;
                                plus2 = -1;
                            }
                        }
                        else
                        {
                            plus = 1;
                            plus2 = 0;
                        }
                    }
                    else
                    {
                        // From 17:00 on, the hour<10 tests are false, so on "so" "piekarnia" gives
                        // 3/-1 and "cukiernia sc" gives 4/-1. Both give 3/-2 on "pn" and 3/-1 on
                        // other days; any other group gets 1/0.
                        if (grupaPr.ToLower().Equals("piekarnia"))
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:6");
                            if (zmr.dzieńTyg(System.DateTime.Today.Date).Equals("so"))
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:3");
                                if (System.DateTime.Now.Hour < 10)
                                {
                                    plus = 2;
                                    plus2 = -1;
                                }
                                else
                                {
                                    plus = 3;
                                    plus2 = -1;
                                }
                            }
                            else if (zmr.dzieńTyg(System.DateTime.Today.Date) == "pn")
                            {
                                plus = 3;
                                plus2 = -2;
                            }
                            else
                            {
                                plus = 3;
                                plus2 = -1;
                            }
                        }
                        else if (grupaPr.ToLower().Equals("cukiernia sc"))
                        {
                            if (zmr.dzieńTyg(System.DateTime.Today.Date).Equals("so"))
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:3");
                                if (System.DateTime.Now.Hour < 10)
                                {
                                    plus = 3;
                                    plus2 = -1;
                                }
                                else
                                {
                                    plus = 4;
                                    plus2 = -1;
                                }
                            }
                            else if (zmr.dzieńTyg(System.DateTime.Today.Date) == "pn")
                            {
                                plus = 3;
                                plus2 = -2;
                            }
                            else
                            {
                                plus = 3;
                                plus2 = -1;
                            }
                        }
                        else
                        {
                            plus = 1;
                            plus2 = 0;
                        }


                    }




                }
                else
                {
                    plus = 1;
                    plus2 = 0;
                }


                // For example, "piekarnia" on Monday at 08:00 yields "2#-2#" followed by
                // Wednesday's and Saturday's dates.
                string d = plus.ToString();
                d = d + "#" + plus2.ToString();
                d = d + "#" + System.DateTime.Today.Date.AddDays(plus).ToShortDateString();
                d = d + "#" + System.DateTime.Today.Date.AddDays(plus2).ToShortDateString();
                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:" + d);
                return (d);

            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_parametrygrupy:" + e.ToString());
                // Errors return the full exception text to the caller in addition to logging it.
                return "mk_parametrygrupy-Błąd:" + e.ToString();
            }
        }



        [WebMethod]
        public string mk_Dodaj_zam_pozycje_zmienStatus(string user, string g, string idurzadzenia, string zamid)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje_zmienStatus"))
                {

                    return "mk_Dodaj_zam_pozycje_zmienStatus-Błąd:";
                }






                // Clears status 1 to 0 for one order and leaves rows with any other status
                // unchanged. A non-numeric zamid makes Id throw, which the catch reports.
                string komenda = string.Format(@"update t set 
                    [status_id]=0
                    from dok_zam as t where zam_id={0} and [status_id]=1"
                , Id(zmr.ReplaceAmrykany(zamid)));
                // The result of WykonajUPD is returned after the method-name prefix, whatever that
                // result is.
                string dt = pb1.WykonajUPD(user, g, idurzadzenia, komenda);


                return "mk_Dodaj_zam_pozycje_zmienStatus:" + dt;
            }
            catch (Exception ee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje_zmienStatus:" + ee.ToString());
                return "mk_Dodaj_zam_pozycje_zmienStatus-Błąd:" + ee.ToString();
            }
        }


        [WebMethod]
        public string mk_Potw_Dost_zmienStatus(string user, string g, string idurzadzenia, string tablica,string ZwrotId)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Potw_Dost_zmienStatus"))
                {

                    return "mk_Potw_Dost_zmienStatus-Błąd:";
                }



                // Same status reset as for orders, applied to one header in the quoted table given
                // by the caller.
                string komenda = string.Format(@"update t set 
                    [status_id]=0
                    from {1} as t where ddout_id={0} and [status_id]=1"
                , Id(zmr.ReplaceAmrykany(ZwrotId)), Tabela(zmr.ReplaceAmrykany(tablica)));
                string dt = pb1.WykonajUPD(user, g, idurzadzenia, komenda);


                return "mk_Potw_Dost_zmienStatus:"+dt;
            }
            catch (Exception ee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Potw_Dost_zmienStatus:" + ee.ToString());
                return "mk_Potw_Dost_zmienStatus-Błąd:" + ee.ToString();
            }
        }


        [WebMethod]
        public string mk_Zwroty_Lista_pozycje2(string user, string g, string idurzadzenia , string sklep_skrot, string grupaPr)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zwroty_Lista_pozycje2"))
                {

                    return "Błąd";
                }

                string grupaprod = "";
                // When a group is given, this condition restricts both the listed products and the
                // quantity sums, because it is inserted into each subquery and also appended to
                // the outer query.
                if (!grupaPr.Equals(""))
                {
                    grupaprod = string.Format(@"
                    and p.ID_GRPROD = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{0}'), 0)",zmr.ReplaceAmrykany(grupaPr));
                }


                // Every product is listed. Its quantity is the sum of zddout_ilosc from today's
                // dok_dz lines for the store plus the sum of ilosc2 from dok_zam_zawart rows whose
                // ddout_id matches such a header. The total is rounded to three decimals, cast to
                // text, and any ".000000" substring removed. The date condition from zmr.Dat sits
                // inside the konh_id lookup, where it refers to the outer dz row.
                string zap3 = string.Format(@"SELECT 
                        p.prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,replace(cast(round(isnull((select sum(dzz.zddout_ilosc) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}' and {1}),0)
                                        {2}
                                ),0)
                        +isnull((select sum(dzz.ilosc2) from dok_zam_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}' and {1}),0)
                                        {2}
                                ),0),3) as nvarchar),'.000000','') as ilosc
                        from produkty as p where 1=1", zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, System.DateTime.Today, "dz.ddout_data_wyst", System.DateTime.Today), grupaprod);



                zap3 = zap3 + grupaprod;
                zap3 = zap3 + string.Format(@"
                        order by p.prod_naz_skrot");


                string[] poleSel3 = new string[] { "prod_id", "prod_naz_skrot", "prod_nazwa_id", "ilosc" };
                // The rows are returned as one string, with "#" and "!@$!" passed to
                // SQL_SelectStr_pusta as separators.
                string tab3 = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zap3,  poleSel3, "#", "!@$!");
                return tab3;
            }
            catch (Exception ea)
            {
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:mk_Zwroty_Lista_pozycje2:" + ea.ToString());
                return "Błąd";
            }
        }






    }
}
