/*
 * Web service methods called from a device, each identified by user, g and idurzadzenia, that
 * create a delivery document header and add or change lines on inventory, delivery and return
 * documents. Each line method checks the token, normalizes numbers with Liczba and the table name
 * with NazwaTabeli, and resolves PROD_ID from prod_naz_skrot. It then looks for an existing line
 * for that product in [Tablica_zawart] and either updates that line or inserts a new one. The
 * delivery and return methods wrap the insert or update in zmm calls that share one GUID string
 * per request, and the DDOUT_ID returned by mk_Dodaj_dost is what callers later pass as ZwrotId.
 * Every method answers with a string: "Błąd" on failure, a method prefix plus ZwrotId on success,
 * or otherwise the raw result of the execute call.
 */
using System;
using System.ComponentModel.Design;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Web;
using System.Web.Services;

using welrotix;

using System.ServiceModel.Channels;


namespace welrotix
{
    /// <summary>
    /// Summary description for ws_esklepy
    /// </summary>
    public partial class ws_esklepy : System.Web.Services.WebService
    {
        /// <summary>
        /// Sets the counted quantity (ilosc_stanfaktyczny) of one product on an inventory document.
        /// It updates the product's existing line if one is found, otherwise it inserts a new line
        /// with price 0.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_inw_pozycje(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string prod_skrot, string Ilosc)
        {
            // A decimal comma such as "2,5" becomes "2.5" here. Without this, Liczba's invariant
            // parse, which allows no thousands separators, would throw FormatException and the
            // call would end as "Błąd".
            Ilosc = Ilosc.Replace(",", ".");
            
            // The token is checked before any parsing or query, so a rejected caller gets "Błąd"
            // with nothing logged by this method.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje")) return "Błąd";

            try
            {
                // Liczba round-trips the value through decimal, so non-numeric text throws into
                // the outer catch. For example, "1e3" becomes "1000" and "5.50" stays "5.50";
                // empty input passes through unchanged.
                ZwrotId = Liczba(ZwrotId);
                Ilosc = Liczba(Ilosc);
                // A name containing ']' throws ArgumentException, which ends in the outer catch as
                // "Błąd". The name is later placed inside [ ] in the SQL text.
                Tablica = NazwaTabeli(Tablica);

                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_inw_pozycje(DDOUT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_inw_pozycje(prod_naz_skrot):" + prod_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_inw_pozycje(ILOSC):" + Ilosc);

               
                // A null prod_skrot throws here and is handled by the outer catch; an empty one is
                // logged and rejected.
                if (prod_skrot.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak naz_skrot:" + prod_skrot);
                    return "Błąd";
                }


                string sql = "";
                string[] names;
                string[] wynik;

                // Takes the first product whose short name matches exactly. wynik holds one value
                // per column named in names, in the same order.
                sql = string.Format("Select top 1 P.PROD_ID from PRODUKTY as P Where P.prod_naz_skrot = '{0}'", zmr.ReplaceAmrykany(prod_skrot));
                names = new string[1] { "PROD_ID" };
                wynik = pb1.SQL_Select(user, g, idurzadzenia, sql, names);

                try
                {
                    // "Błąd" in the first slot marks a failed query. If the array is null or
                    // empty, reading wynik[0] throws, and the catch below also returns "Błąd".
                    if (wynik[0].Equals("Błąd"))
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd - Błąd w zapytaniu odczyt produkty:" + prod_skrot);
                        return wynik[0];
                    }
                     
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd - Błąd w zapytaniu odczyt produkty:" + prod_skrot + ":" + ex.ToString());
                    return "Błąd";
                }

                string pid = wynik[0].Replace(",","."); ;

                // An empty id means no product matched the short name.
                if (pid.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak produktu:" + prod_skrot);
                    return "Błąd";
                }

                int id_poz = 0;
                // Finds the highest line number already holding this product on this document. A
                // match means the quantity is overwritten rather than a second line being added.
                sql = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and Prod_id = " + zmr.ReplaceAmrykany(pid) + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica));
                names = new string[1] { "id_poz" };
                wynik = pb1.SQL_Select(user, g, idurzadzenia, sql, names);

                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + wynik[0]);
                    // A missing or unparsable value falls into the catch and leaves id_poz at 0.
                    // That value, like a stored id_poz of 0, selects the insert branch below.
                    id_poz = (int)zmr.varlong(wynik[0]);
                }
                catch
                {
                    id_poz = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu id_poz");
                }



                string ss = "";
                {
                    if (id_poz == 0)
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");


                        sql = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica));
                        names = new string[1] { "id_poz" };
                        wynik = pb1.SQL_Select(user, g, idurzadzenia, sql, names);

                        id_poz = 0;
                        try
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + wynik[0]);
                            id_poz = (int)zmr.varlong(wynik[0]);
                        }
                        catch
                        {
                            id_poz = 0;
                        }
                        id_poz++;

                        pb1.dologuIU(user, g, idurzadzenia, "aaaakomenda" + id_poz);

                        string cena = "0";
                       
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaj_inw_pozycje(DDOUT_ID):" + ZwrotId);
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaj_inw_pozycje(pid):" + pid);
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaj_inw_pozycje(Cena):" + cena.Replace(",", "."));
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaj_inw_pozycje(ILOSC):" + Ilosc.Replace(",", "."));
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaj_inw_pozycje(id_poz):" + id_poz);

                        // The stored id_poz comes from the inner SELECT isnull(max(id_poz),0)+1
                        // for the same DDOUT_ID, taken under UPDLOCK and HOLDLOCK, rather than
                        // from the locally computed number. CENAMAG gets 0 and zid_parti gets the
                        // literal 0.
                        string komenda = string.Format("Insert into [{0}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,ilosc_stanfaktyczny,zid_parti,id_poz) Values({1},{2},{3},{4},{5},(SELECT isnull(max(id_poz),0)+1 FROM [{0}_ZAWART] WITH (UPDLOCK, HOLDLOCK) where DDOUT_ID={1}))",
                            zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(cena.Replace(",", ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), 0, id_poz);

                        pb1.dologuIU(user, g, idurzadzenia, "1komenda" + komenda);


                        // The caller below treats the string "wykonano" as success; any other text
                        // is returned to the device as is.
                        ss = pb1.WykonajIIN(user, g, idurzadzenia, komenda);

                        pb1.dologuIU(user, g, idurzadzenia, "1komenda" + komenda);
                    }
                    else
                    {
                        string s = "";
                        {
                            // The update matches on document, line number and product, so a line
                            // whose product has changed is left untouched.
                            s = string.Format(@"update t set ilosc_stanfaktyczny={1} from [{0}_ZAWART] as t 
                          where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz + " and prod_id=" + pid, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")));
                        }

                        ss = pb1.WykonajUPD_pusta(user, g, idurzadzenia, s);

                       
                    }

                    string t = ss;
                    // Only "wykonano" is turned into the success reply; every other execute result
                    // is passed back unchanged.
                    if (ss.Equals("wykonano"))
                        t = "Dodaj_inw_pozycje:" + ZwrotId;

                    return t;
                }
            }
            catch (Exception ex)
            {
                // Any exception in the steps above is logged with its full text and reported only
                // as "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_inw_pozycje:" + ex.ToString());
                
                return "Błąd";
                
            }

           
        }

        /// <summary>
        /// Sets the quantity of one product on a delivery document. Zddout_ilosc and
        /// ilosc_na_magazyn always get the same value, and zmm stock calls run around the insert or
        /// update, any of which can fail the request.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_dost_pozycje(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string prod_skrot, string Ilosc)
        {
            // A decimal comma becomes a dot so that Liczba's invariant parse accepts it; for
            // example, "1,25" becomes "1.25".
            Ilosc = Ilosc.Replace(",", ".");

            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_dost_pozycje")) return "Błąd";

            try
            {
                ZwrotId = Liczba(ZwrotId);
                Ilosc = Liczba(Ilosc);
                Tablica = NazwaTabeli(Tablica);

                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_dost_pozycje(DDOUT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_dost_pozycje(prod_naz_skrot):" + prod_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_dost_pozycje(ILOSC):" + Ilosc);

                if (prod_skrot.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak naz_skrot:" + prod_skrot);
                    return "Błąd";
                }

                string sql = "";
                string[] names;
                string[] wynik;

                // Same product lookup as the inventory method: the first exact match on
                // prod_naz_skrot.
                sql = string.Format("Select top 1 P.PROD_ID from PRODUKTY as P Where P.prod_naz_skrot = '{0}'", zmr.ReplaceAmrykany(prod_skrot));
                names = new string[1] { "PROD_ID" };
                wynik = pb1.SQL_Select(user, g, idurzadzenia, sql, names);

                try
                {
                    // A failed query returns "Błąd", and a null or empty result array throws into
                    // the catch, which also returns "Błąd".
                    if (wynik[0].Equals("Błąd"))
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd - Błąd w zapytaniu odczyt produkty:" + prod_skrot);
                        return wynik[0];
                    }

                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd - Błąd w zapytaniu odczyt produkty:" + prod_skrot + ":" + ex.ToString());
                    return "Błąd";
                }

                string pid = wynik[0].Replace(",", "."); ;
                // An empty id means the short name matched no product.
                if (pid.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak pid:" + prod_skrot);
                    return "Błąd";
                }

                int id_poz = 0;
                // Looks for an existing line for this product on the document. If one is found, it
                // is corrected instead of a new line being added.
                sql = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and Prod_id = " + zmr.ReplaceAmrykany(pid) + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica));
                names = new string[1] { "id_poz" };
                wynik = pb1.SQL_Select(user, g, idurzadzenia, sql, names);

                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + wynik[0]);
                    // A failed read leaves id_poz at 0, which selects the insert branch.
                    id_poz = (int)zmr.varlong(wynik[0]);
                }
                catch
                {
                    id_poz = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu id_poz");
                }



                string ss = "";

                // One GUID string per request is passed to every zmm call below, so all stock
                // calls made for this line share the same identifier.
                Guid obj = Guid.NewGuid();
                string wskwyc = obj.ToString();

                {
                    if (id_poz == 0)
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");


                        // The new line number is the document's highest id_poz plus one, or 1 when
                        // the document has no lines or the read fails.
                        sql = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica));
                        names = new string[1] { "id_poz" };
                        wynik = pb1.SQL_Select(user, g, idurzadzenia, sql, names);

                        id_poz = 0;
                        try
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + wynik[0]);
                            id_poz = (int)zmr.varlong(wynik[0]);
                        }
                        catch
                        {
                            id_poz = 0;
                        }
                        id_poz++;

                        string cena = "0";                       
                       
                        // Unlike the inventory insert, id_poz is the locally computed number.
                        // CENAMAG gets 0, both quantity columns get Ilosc, and zid_parti gets "0".
                        sql = string.Format(@"Insert into [{7}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,ilosc_na_magazyn,zid_parti,id_poz)
                    Values({0},{1},{2},{3},{4},{5},{8})", zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(cena.Replace(",", ".")), 
                    zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), "0", zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Tablica), id_poz);

                        pb1.dologuIU(user, g, idurzadzenia, "1komenda" + sql);


                        ss = pb1.WykonajIIN(user, g, idurzadzenia, sql);

                        // Runs after the insert with the new line number. Any reply other than
                        // "wykonano" ends the request with "Błąd" without looking at ss.
                        if (zmm.setmagazynDOK_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz.ToString(),wskwyc).Equals("wykonano")==false)
                        {
                            return "Błąd";
                        }

                       

                    }
                    else
                    {
                        // The correction path runs three steps in order: setmagazynDOKwyc_, the
                        // quantity update, and then setmagazynDOK_ilosc_ with the new quantity. A
                        // failing stock call returns "Błąd" at once.
                        pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_poz:"+id_poz);

                        if (zmm.setmagazynDOKwyc_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz.ToString(), wskwyc).Equals("wykonano") == false)
                        {
                            return "Błąd";
                        }

                        string s = "";
                        {
                            // This update matches on document and line number only, without the
                            // product filter used by the inventory update.
                            s = string.Format(@"update t set Zddout_ilosc={1},ilosc_na_magazyn={1} from [{0}_ZAWART] as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")));
                        }


                        ss = pb1.WykonajUPD_pusta(user, g, idurzadzenia, s);

                        // Receives the new quantity in the normalized dot form produced by Liczba.
                        if (zmm.setmagazynDOK_ilosc_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz.ToString(), Ilosc, wskwyc).Equals("wykonano") == false)
                        {
                            return "Błąd";
                        }

                    }

                   
                    // ss holds the insert or update result. Stock calls that succeed do not change
                    // it, so success depends on the SQL step alone.
                    if (ss.Equals("wykonano"))
                    {
                        ss = "Dodaj_dost_pozycje:" + ZwrotId;



                    }

                    return ss;
                }
            }
            catch (Exception ex)
            {

                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_dost_pozycje:" + ex.ToString());

                return "Błąd";

            }


        }

        /// <summary>
        /// Returns the DDOUT_ID of today's delivery document for a warehouse, production group and
        /// contractor, creating the document if none exists. The id returned is what callers pass
        /// as ZwrotId to the line methods.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_dost(string user, string g, string idurzadzenia, string Tablica, string kon_naz_skrot, string Magazyn, string Sklep, string GrupaProd)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_dost")) return "Błąd";

            try
            {
                // Only the table name is checked here; Magazyn, GrupaProd and kon_naz_skrot go
                // only through zmr.ReplaceAmrykany.
                Tablica = NazwaTabeli(Tablica);

                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_dost:" + kon_naz_skrot);
                pb1.dologuIU(user, g, idurzadzenia, Magazyn);



                string sql = "";

                // Each name resolves through isnull(...,0), so an unknown warehouse, group or
                // contractor maps to id 0. In that case, the search matches only documents stored
                // with 0 in that column. The final condition comes from zmr.Dat for today on
                // D.ddout_data_wyst.
                sql = string.Format(@"SELECT top 1 DDOUT_ID FROM [{0}] as d 
                        where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                        and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                        and   konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                        and {4}
                        ", Tablica, zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(kon_naz_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today, "D.ddout_data_wyst", (DateTime.Today)));
                string[] names = new string[1] { "DDOUT_ID" };
                string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, sql, names);

                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + wynik[0]);
                    // A non-empty id means a matching document already exists, and it is reused.
                    // An empty value, or an exception that is logged below, falls through to
                    // creating a new one.
                    if (!wynik[0].Equals(""))
                        return wynik[0];
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
                }

                pb1.dologuIU(user, g, idurzadzenia, "dodaje dokument");

                // The document numbers and the document kind are taken from zmi helpers and
                // inserted below without quotes.
                string num_ndok = zmi.Get_Sql_numndok(user, g, idurzadzenia, Tablica, kon_naz_skrot, Magazyn, GrupaProd, Sklep, "", "0", zmi.typnum(), "", "");
                string numer = zmi.Get_Sql_numerstr(user, g, idurzadzenia, Tablica, kon_naz_skrot, Magazyn, GrupaProd, Sklep, "", "0", zmi.typnum(), "", "");
                string rodzdok = zmi.Get_Sql_rodzdok(Tablica);

                string ss = "";
                // Both dates use getdate(), STATUS_ID gets '1', and FAKOUT_WYST stores the user
                // name, which the lookup after the insert relies on. The month and year arguments
                // have no placeholder in the text.
                ss = string.Format(@"
                                Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST,rodzdok,id_grprod) 
                                Values(
                                getdate()
                                ,getdate()
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,'{5}'
                                ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                ,{4}
                                ,{9}
                                ,'{8}'
                                ,{10}
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{11}'), 0)
                                )", zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(),
                                                                       zmr.ReplaceAmrykany(Tablica), numer, "1", "", zmr.ReplaceAmrykany(Magazyn), user, num_ndok, rodzdok, zmr.ReplaceAmrykany(GrupaProd));

                // The reply "wykonano" marks a successful insert; any other reply is returned as
                // is at the end.
                ss = pb1.WykonajIIN_pusta(user, g, idurzadzenia, ss);

                if (ss.Equals("wykonano"))
                {

                    // The newest DDOUT_ID written under this user's name is taken as the document
                    // just inserted.
                    string sql2 = string.Format(@"SELECT top 1 DDOUT_ID FROM [{0}] where FAKOUT_WYST='{1}' order by DDOUT_ID desc", Tablica, zmr.ReplaceAmrykany(user));
                    string[] names2 = new string[1] { "DDOUT_ID" };
                    string[] wynik2 = pb1.SQL_Select(user, g, idurzadzenia, sql2, names2);

                    try
                    {
                        // A null or empty result array throws here and is reported as "Błąd".
                        string o = wynik2[0];
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaj_dost:" + o);
                        return o;

                    }
                    catch (Exception ex)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
                        return "Błąd";
                    }
                }
                return ss;
            }
            catch (Exception ex)
            {

                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_dost:" + ex.ToString());

                return "Błąd";

            }


        }

        /// <summary>
        /// Public entry for return lines. When pb1.NIP equals a fixed value, the table argument is
        /// replaced by "dok_dz"; otherwise the caller's table is used.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zwr_pozycje(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string prod_skrot, string Ilosc, string BrakiNadwyzki)
        {
            Ilosc = Ilosc.Replace(",", ".");

            if (pb1.NIP.Equals("1234563218"))
            {
                return mk_Dodaj_zwr_pozycje_(user, g, idurzadzenia, "dok_dz", ZwrotId, prod_skrot, Ilosc, BrakiNadwyzki);
            }
            else
            {
                return mk_Dodaj_zwr_pozycje_(user, g, idurzadzenia, Tablica, ZwrotId, prod_skrot, Ilosc, BrakiNadwyzki);
            }


        }
        /// <summary>
        /// Adds or corrects one product line on a return document. The quantity comes from Ilosc
        /// or, when Ilosc is empty, from BrakiNadwyzki. New lines copy their prices from the latest
        /// matching line in a related table, and a successful change ends with zmm.Licznag_ for the
        /// document.
        /// </summary>
        private string mk_Dodaj_zwr_pozycje_(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string prod_skrot, string Ilosc, string BrakiNadwyzki)
        {
            Ilosc = Ilosc.Replace(",", ".");

            // The token is checked under this private method's own name, after the public wrapper
            // has already chosen the table.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje_")) return "Błąd";

            try
            {
                ZwrotId = Liczba(ZwrotId);
                Ilosc = Liczba(Ilosc);
                // BrakiNadwyzki gets its comma replaced here, because unlike Ilosc it was not
                // normalized on entry. A null value throws into the outer catch.
                BrakiNadwyzki = Liczba(BrakiNadwyzki.Replace(",", "."));
                Tablica = NazwaTabeli(Tablica);

                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zwr_pozycje(DDOUT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zwr_pozycje(prod_naz_skrot):" + prod_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zwr_pozycje(ILOSC):" + Ilosc);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zwr_pozycje(BrakiNadwyzki):" + BrakiNadwyzki);

                if (prod_skrot.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak naz_skrot:" + prod_skrot);
                    return "Błąd";
                }

                string sql = "";
                string[] names;
                string[] wynik;

                sql = string.Format("Select top 1 P.PROD_ID from PRODUKTY as P Where P.prod_naz_skrot = '{0}'", zmr.ReplaceAmrykany(prod_skrot));
                names = new string[1] { "PROD_ID" };
                wynik = pb1.SQL_Select(user, g, idurzadzenia, sql, names);

                try
                {
                    // A failed product query returns "Błąd", and a null or empty result throws
                    // into the catch.
                    if (wynik[0].Equals("Błąd"))
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd - Błąd w zapytaniu odczyt produkty:" + prod_skrot);
                        return wynik[0];
                    }

                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd - Błąd w zapytaniu odczyt produkty:" + prod_skrot+":"+ex.ToString());
                    return "Błąd";
                }

                string pid = wynik[0].Replace(",", "."); ;

                int konh_id = 0;
                // Reads the contractor of the return document, which is needed to find prior
                // prices for new lines.
                sql = string.Format("SELECT top 1 konh_id FROM [{0}] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " ", zmr.ReplaceAmrykany(Tablica));
                names = new string[1] { "konh_id" };
                wynik = pb1.SQL_Select(user, g, idurzadzenia, sql, names);

                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "konh_id:" + wynik[0]);
                    // A failed read leaves konh_id at 0, so the price subqueries match only
                    // documents stored with contractor 0.
                    konh_id = (int)zmr.varlong(wynik[0]);
                }
                catch
                {
                    konh_id = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu konh_id");
                }


                int id_poz = 0;
                // Looks for an existing line for this product on the document; a hit selects the
                // correction branch.
                sql = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and Prod_id = " + zmr.ReplaceAmrykany(pid) + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica));
                names = new string[1] { "id_poz" };
                wynik = pb1.SQL_Select(user, g, idurzadzenia, sql, names);

                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + wynik[0]);
                    // A read failure or a stored 0 leaves id_poz at 0 and selects the insert
                    // branch.
                    id_poz = (int)zmr.varlong(wynik[0]);
                }
                catch
                {
                    id_poz = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu id_poz");
                }



                string ss = "";

                // One GUID string per request is shared by all zmm stock calls for this line.
                Guid obj = Guid.NewGuid();
                string wskwyc = obj.ToString();

                {
                    if (id_poz == 0)
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");


                        // The new line number is the document's highest id_poz plus one, or 1 when
                        // there are no lines or the read fails.
                        sql = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica));
                        names = new string[1] { "id_poz" };
                        wynik = pb1.SQL_Select(user, g, idurzadzenia, sql, names);

                        id_poz = 0;
                        try
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + wynik[0]);
                            id_poz = (int)zmr.varlong(wynik[0]);
                        }
                        catch
                        {
                            id_poz = 0;
                        }
                        id_poz++;

                        string cena = "0";

                        string tab = "";
                        string cena_n="";
                        string cena_b="";

                        string rabat="";
                        string vat = "";
                        string zcena_n = "";
                        string zcena_b = "";
                        string zcena_n2 = "";
                        string zcena_b2 = "";

                        // The case-insensitive match sends DOK_DZ returns to DOK_DD for prices;
                        // every other table takes them from DOK_RW. For example, "dok_dz" becomes
                        // DOK_DD.
                        if (Tablica.ToUpper().Equals("DOK_DZ"))
                            tab = "DOK_DD";
                        else
                            tab = "DOK_RW";
                        // Each of these eight strings is an SQL subquery, not a value. Embedded in
                        // the INSERT, it reads its column from the newest line (highest ddout_id,
                        // then id_poz) for this contractor and product in the chosen table, or 0
                        // when there is none.
                        cena_n = string.Format("isnull((SELECT top 1 ZDDOUT_CENA_n_BEZR  FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", tab, konh_id, pid);
                        cena_b = string.Format("isnull((SELECT top 1 ZDDOUT_CENA_B_BEZR  FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", tab, konh_id, pid);
                        rabat = string.Format("isnull((SELECT top 1 RABAT_CEN           FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", tab, konh_id, pid);
                        vat = string.Format("isnull((SELECT top 1 zddout_vat          FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", tab, konh_id, pid);
                        zcena_n = string.Format("isnull((SELECT top 1 zddout_cena_n       FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", tab, konh_id, pid);
                        zcena_b = string.Format("isnull((SELECT top 1 zddout_cena_b       FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", tab, konh_id, pid);
                        zcena_n2 = string.Format("isnull((SELECT top 1 zddout_cena_n2      FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", tab, konh_id, pid);
                        zcena_b2 = string.Format("isnull((SELECT top 1 zddout_cena_b2      FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", tab, konh_id, pid);
                       


                        // When Ilosc is given, or BrakiNadwyzki is empty, Ilosc fills Zddout_ilosc
                        // and ilosc_na_magazyn and Zddout_ilosc_braki is 0. Only with Ilosc empty
                        // and BrakiNadwyzki set does the second branch run.
                        if (BrakiNadwyzki.Equals("") || !Ilosc.Equals(""))
                        {
                            // The placeholders map as follows: {0} document, {1} product, {2}
                            // price 0, {3} and {5} Ilosc, {4} braki 0, {6} zid_parti 0, {8} table,
                            // {9} local id_poz, and {10} to {17} the price subqueries.
                            ss = string.Format(@"Insert into [{8}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,Zddout_ilosc_braki,ilosc_na_magazyn,zid_parti,id_poz
                                ,ZDDOUT_CENA_n_BEZR ,ZDDOUT_CENA_B_BEZR ,RABAT_CEN,zddout_vat,zddout_cena_n,zddout_cena_b,zddout_cena_n2,zddout_cena_b2)
                        Values({0},{1},{2},{3},{4},{5},{6},{9}
                                ,{10},{11},{12},{13},{14},{15},{16},{17}
                                )", zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(cena.Replace(",", ".")),
                        zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), 0, zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), "0", zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Tablica), id_poz,
                        cena_n,cena_b,rabat,vat,zcena_n ,zcena_b,zcena_n2 ,zcena_b2 );
                        }
                        else if (Ilosc.Equals(""))
                        {
                            // With Ilosc empty, the same value fills all three quantity columns.
                            // For example, BrakiNadwyzki "-2" puts -2 into Zddout_ilosc,
                            // Zddout_ilosc_braki and ilosc_na_magazyn.
                            ss = string.Format(@"Insert into [{8}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,Zddout_ilosc_braki,ilosc_na_magazyn,zid_parti,id_poz
                                ,ZDDOUT_CENA_n_BEZR ,ZDDOUT_CENA_B_BEZR ,RABAT_CEN,zddout_vat,zddout_cena_n,zddout_cena_b,zddout_cena_n2,zddout_cena_b2)
                        Values({0},{1},{2},{3},{4},{5},{6},{9}
                                ,{10},{11},{12},{13},{14},{15},{16},{17}
                                )", zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(cena.Replace(",", ".")),
                      zmr.ReplaceAmrykany(BrakiNadwyzki.Replace(",", ".")), zmr.ReplaceAmrykany(BrakiNadwyzki.Replace(",", ".")), zmr.ReplaceAmrykany(BrakiNadwyzki.Replace(",", ".")), "0", zmr.ReplaceAmrykany(BrakiNadwyzki.Replace(",", ".")), zmr.ReplaceAmrykany(Tablica), id_poz,
                        cena_n, cena_b, rabat, vat, zcena_n, zcena_b, zcena_n2, zcena_b2);
                        }


                        pb1.dologuIU(user, g, idurzadzenia, "1komenda" + ss);


                        ss = pb1.WykonajIIN(user, g, idurzadzenia, ss);

                        // Called after the insert with the new line number. Any reply other than
                        // "wykonano" returns "Błąd" without checking ss.
                        if (zmm.setmagazynDOK_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz.ToString(), wskwyc).Equals("wykonano") == false)
                        {
                            return "Błąd";
                        }

                    }
                    else
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_poz:" + id_poz);

                        //ustawia wyciazenie
                        if (zmm.setmagazynDOKwyc_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz.ToString(),wskwyc).Equals("wykonano") == false)
                        {
                            return "Błąd";
                        }

                        string s = "";
                        // Mirrors the insert branches: an update with Ilosc resets
                        // Zddout_ilosc_BRAKI to 0, while a BrakiNadwyzki update writes the same
                        // value into all three quantity columns.
                        if (BrakiNadwyzki.Equals("") || !Ilosc.Equals(""))
                        {
                            s = string.Format(@"update t set Zddout_ilosc={1},ilosc_na_magazyn={1},Zddout_ilosc_BRAKI=0
                        from [{0}_ZAWART] as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")));
                        }
                        else if (Ilosc.Equals(""))
                        {
                            s = string.Format(@"update t set Zddout_ilosc={1},ilosc_na_magazyn={1},Zddout_ilosc_BRAKI={1}
                        from [{0}_ZAWART] as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(BrakiNadwyzki.Replace(",", ".")));
                        }


                        ss = pb1.WykonajUPD_pusta(user, g, idurzadzenia, s);
                        // The quantity passed is the one used in the update above: Ilosc, or
                        // BrakiNadwyzki when Ilosc is empty.
                        if (zmm.setmagazynDOK_ilosc_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz.ToString(), Ilosc.Equals("") ? BrakiNadwyzki : Ilosc, wskwyc).Equals("wykonano") == false)
                        {
                            return "Błąd";
                        }

                    }

                    if (ss.Equals("wykonano"))
                    {
                        // Runs only after a successful insert or update, once per request for the
                        // whole document, and its result is not checked.
                        zmm.Licznag_(user, g, idurzadzenia, Tablica, ZwrotId);

                        ss = "Dodaj_zwr_pozycje:" + ZwrotId;
                    }

                    return ss;
                }
            }
            catch (Exception ex)
            {

                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zwr_pozycje:" + ex.ToString());

                return "Błąd";

            }


        }

        /// <summary>
        /// Normalizes a numeric string. A null or empty value is returned unchanged; anything else
        /// is parsed in invariant culture with NumberStyles.Float and reprinted, leaving only
        /// digits, '-' and '.'. For example, " -3.50 " becomes "-3.50", "1e2" becomes "100", "1,5"
        /// throws FormatException, and values beyond decimal's range throw OverflowException.
        /// </summary>
        private static string Liczba(string wartosc)
        {
            if (string.IsNullOrEmpty(wartosc)) return wartosc;
            return decimal.Parse(wartosc, NumberStyles.Float, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Passes a table name through unless it contains ']', which would end the [ ] quoted
        /// identifier in the SQL text. Null passes unchanged.
        /// </summary>
        private static string NazwaTabeli(string nazwa)
        {
            if (nazwa != null && nazwa.IndexOf(']') >= 0)
                throw new ArgumentException("Niepoprawna nazwa tabeli: " + nazwa);
            return nazwa;
        }


    }
}
