namespace welrotix
{
    using System;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Linq;
    using System.Web;
    using System.Web.Services;

    public partial class ws_eodbiorcy : System.Web.Services.WebService
    {
        /// <summary>
        /// Sets the counted quantity (ilosc_stanfaktyczny) of product pid on document ZwrotId. A
        /// repeated call for the same product overwrites the earlier count rather than adding to
        /// it.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_inw_pozycje_pid(string user, string g, string idurzadzenia, string TablDST, string ZwrotId, string pid, string Ilosc)
        {
            // The comma is swapped for a dot before the token check so that decimal.Parse with
            // InvariantCulture below accepts input such as "2,5" as 2.5.
            Ilosc = Ilosc.Replace(",", ".");
            // If the token fails, the method returns at once, before any logging or database work.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid"))
                return "Błąd";
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(DDOUT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(pid):" + pid);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(ILOSC):" + Ilosc);
                // An empty pid is turned away here. A null pid throws on Equals, and the outer
                // catch turns that into "Błąd".
                if (pid.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak pid:" + pid);
                    return "Błąd";
                }
                // Parsing and printing again normalises the numbers put into the SQL text and
                // rejects anything else: "007" becomes "7", while "abc" throws FormatException,
                // which the outer catch turns into "Błąd".
                ZwrotId = long.Parse(ZwrotId).ToString();
                pid = long.Parse(pid).ToString();
                Ilosc = decimal.Parse(Ilosc, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                //SZUKAM POZYCJI
                int id_poz = 0;
                // Finds the newest position holding this product on this document. Because of
                // "order by id_poz desc", if the product sits on several positions, only the
                // highest-numbered one is edited.
                string sql4b = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and Prod_id = " + zmr.ReplaceAmrykany(pid) + " order by id_poz desc", zmr.ReplaceAmrykany(TablDST));
                string[] parametr4b = { "id_poz" };
                string[] wynik4b = pb1.SQL_Select(user, g, idurzadzenia, sql4b, parametr4b);
                // Any exception while reading or converting the first value is treated as "no
                // position found", which sends the call down the insert branch.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + wynik4b[0]);
                    id_poz = zmr.varlong(wynik4b[0]);
                }
                catch
                {
                    id_poz = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu id_poz");
                }
                string wykoniz = "";
                // An id_poz of 0 means the product is not yet on the document, so a new position
                // is created.
                if (id_poz == 0)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
                    // The highest position is taken over the whole document, not just this
                    // product. With positions 1 to 4 present, the new line gets id_poz 5. If the
                    // read fails, counting starts from 0, so the line gets 1.
                    string sql4 = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc", zmr.ReplaceAmrykany(TablDST));
                    string[] parametr4 = { "id_poz" };
                    string[] wynik4 = pb1.SQL_Select(user, g, idurzadzenia, sql4, parametr4);
                    id_poz = 0;
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + wynik4[0]);
                        id_poz = zmr.varlong(wynik4[0]);
                    }
                    catch
                    {
                        id_poz = 0;
                    }

                    id_poz++;
                    pb1.dologuIU(user, g, idurzadzenia, "aaaakomenda" + id_poz);
                    // A new stock-count line is stored with price "0" and zid_parti 0. Only the
                    // counted-quantity column receives Ilosc.
                    string cenam = "0";
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(DDOUT_ID):" + ZwrotId);
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(pid):" + pid);
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(Cena):" + cenam.Replace(",", "."));
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(ILOSC):" + Ilosc.Replace(",", "."));
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(id_poz):" + id_poz);

                    // Placeholders {0} to {6} follow the column order: table, document, product,
                    // price, quantity, batch 0, position.
                    string zapytanie20 = string.Format(@"Insert into [{0}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,ilosc_stanfaktyczny,zid_parti,id_poz) Values({1},{2},{3},{4},{5},{6})",
                        zmr.ReplaceAmrykany(TablDST),
                        zmr.ReplaceAmrykany(ZwrotId),
                        zmr.ReplaceAmrykany(pid),
                        zmr.ReplaceAmrykany(cenam.Replace(",", ".")),
                        zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")),
                        0, id_poz);
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + zapytanie20);
                    wykoniz = pb1.WykonajIIN_pusta(user, g, idurzadzenia, zapytanie20);
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + zapytanie20);
                }
                else
                {

                    string zapytanie20 = "";

                    // Only the counted quantity changes. The row is matched by document, position
                    // and product, and pid is added after it was normalised to a long above.
                    zapytanie20 = string.Format(
@"update t set ilosc_stanfaktyczny={1} 
                        from {0}_ZAWART as t 
                        where ddout_id={2} 
                          and id_poz={3} and prod_id=" + pid, zmr.ReplaceAmrykany(TablDST), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(ZwrotId), id_poz);
                    wykoniz = pb1.WykonajUPD_pusta(user, g, idurzadzenia, zapytanie20);


                }
                // A successful write becomes a tag the client can check. For ZwrotId "42" the
                // result is "mk_Dodaj_inw_pozycje:42". Any other non-empty result from the execute
                // helper is passed through unchanged.
                if (wykoniz.Equals("wykonano"))
                    wykoniz = "mk_Dodaj_inw_pozycje:" + ZwrotId;
                if (wykoniz.Equals(""))
                    wykoniz = "!pusta!";
                return wykoniz;

            }
            catch (Exception ex)
            {
                // The full exception text goes only to the log. The client receives just "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_inw_pozycje_pid:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Adds or corrects a delivery line for the product whose prod_naz_skrot equals prod_skrot.
        /// The quantity goes into both Zddout_ilosc and ilosc_na_magazyn, and the zmm warehouse
        /// calls are chained around the write.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_dost_pozycje(string user, string g, string idurzadzenia, string TablDST, string ZwrotId, string prod_skrot, string Ilosc)
        {
            Ilosc = Ilosc.Replace(",", ".");
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_dost_pozycje"))
                return "Błąd";
            try
            {
                // One GUID is created per request and handed to every zmm.setmagazynDOK* call
                // below, so all of them receive the same value for this call.
                Guid obj = Guid.NewGuid();
                string guidsql = obj.ToString();

                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost_pozycje(DDOUT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost_pozycje(prod_naz_skrot):" + prod_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost_pozycje(ILOSC):" + Ilosc);
                if (prod_skrot.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak naz_skrot:" + prod_skrot);
                    return "Błąd";
                }
                // The product is resolved by short name, and only the first matching row is used.
                string sql4b = string.Format(@"Select top 1 P.PROD_ID from PRODUKTY as P Where P.prod_naz_skrot = '{0}'", zmr.ReplaceAmrykany(prod_skrot));
                string[] parametr4b = { "PROD_ID" };
                string[] wynik4b = pb1.SQL_Select(user, g, idurzadzenia, sql4b, parametr4b);
                try
                {
                    // If the select helper puts "Błąd" in the first element, that value is
                    // returned as it is. Any exception from reading the element yields "Błąd".
                    if(wynik4b[0].Equals("Błąd"))
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd - Błąd w zapytaniu odczyt produkty:" + prod_skrot);
                        return wynik4b[0];
                    }
                }
                catch(Exception ex4b)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd - Błąd w zapytaniu odczyt produkty:" + prod_skrot + ":" + ex4b.ToString());
                    return "Błąd";
                }

                // Unlike the stock-count method, the product id is not parsed to long here. An
                // empty id counts as "product not found".
                string pid = wynik4b[0].Replace(",", ".");
                if (pid.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak pid:" + prod_skrot);
                    return "Błąd";
                }
                // The document id and quantity are normalised only after the product lookup. A
                // malformed value therefore fails after one query has already run, and ends in the
                // outer catch.
                ZwrotId = long.Parse(ZwrotId).ToString();
                Ilosc = decimal.Parse(Ilosc, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                //SZUKAM POZYCJI
                int id_poz = 0;
                string sql4c = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and Prod_id = " + zmr.ReplaceAmrykany(pid) + " order by id_poz desc", zmr.ReplaceAmrykany(TablDST));
                string[] parametr4c = { "id_poz" };
                string[] wynik4c = pb1.SQL_Select(user, g, idurzadzenia, sql4c, parametr4c);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + wynik4c[0]);
                    id_poz = zmr.varlong(wynik4c[0]);
                }
                catch
                {
                    id_poz = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu id_poz");
                }

                string wykoniz = "";
                if (id_poz == 0)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
                    // Same numbering as the stock-count path: the document's highest id_poz plus
                    // one, or 1 when it cannot be read.
                    string sql4 = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc", zmr.ReplaceAmrykany(TablDST));
                    string[] parametr4 = { "id_poz" };
                    string[] wynik4 = pb1.SQL_Select(user, g, idurzadzenia, sql4, parametr4);
                    id_poz = 0;
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + wynik4[0]);
                        id_poz = zmr.varlong(wynik4[0]);
                    }
                    catch
                    {
                        id_poz = 0;
                    }

                    id_poz++;
                    string cenam = "0";
                    // {7} supplies the table name and {8} the new position. The quantity is
                    // written to both Zddout_ilosc and ilosc_na_magazyn, with price "0" and batch
                    // "0".
                    sql4b = string.Format(@"Insert into [{7}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,ilosc_na_magazyn,zid_parti,id_poz)
                    Values({0},{1},{2},{3},{4},{5},{8})",
                        zmr.ReplaceAmrykany(ZwrotId),
                        zmr.ReplaceAmrykany(pid),
                        zmr.ReplaceAmrykany(cenam.Replace(",", ".")),
                        zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")),
                        zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")),
                        "0",
                        zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")),
                        zmr.ReplaceAmrykany(TablDST),
                        id_poz);
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + sql4b);
                    wykoniz = pb1.WykonajIIN_pusta(user, g, idurzadzenia, sql4b);
                    // The new position's number and the request GUID are passed to setmagazynDOK_.
                    // The insert result in wykoniz is returned only when this call answers
                    // "wykonano"; otherwise the method returns "Błąd".
                    if (!zmm.setmagazynDOK_(user, g, idurzadzenia, TablDST, ZwrotId, id_poz.ToString(), guidsql).Equals("wykonano"))
                        return "Błąd";
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_poz:" + id_poz);
                    // The order matters here. setmagazynDOKwyc_ is called while the row still
                    // holds its old quantities, the row is then overwritten, and
                    // setmagazynDOK_ilosc_ receives the new Ilosc. If the first call fails, the
                    // row is left unchanged.
                    if (!zmm.setmagazynDOKwyc_(user, g, idurzadzenia, TablDST, ZwrotId, id_poz.ToString(), guidsql).Equals("wykonano"))
                        return "Błąd";
                    string zapytanie20 = "";

                    // The row is matched by document and position only. The position was already
                    // found for this product above.
                    zapytanie20 = string.Format(@"update t set Zddout_ilosc={1},ilosc_na_magazyn={1} from {0}_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz, zmr.ReplaceAmrykany(TablDST), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")));
                    wykoniz = pb1.WykonajUPD_pusta(user, g, idurzadzenia, zapytanie20);


                    if (!zmm.setmagazynDOK_ilosc_(user, g, idurzadzenia, TablDST, ZwrotId, id_poz.ToString(), Ilosc, guidsql).Equals("wykonano"))
                        return "Błąd";
                }

                // The same mapping as the stock-count method, with the tag
                // "mk_Dodaj_dost_pozycje:".
                if (wykoniz.Equals("wykonano"))
                    wykoniz = "mk_Dodaj_dost_pozycje:" + ZwrotId;
                if (wykoniz.Equals(""))
                    wykoniz = "!pusta!";
                return wykoniz;

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_dost_pozycje:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns the DDOUT_ID of today's document for this warehouse, production group and
        /// contractor, with a 'B' document number. It reuses an existing one where found, otherwise
        /// it inserts a header and returns the new id.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_dost(string user, string g, string idurzadzenia, string TablDST, string kon_naz_skrot, string Magazyn, string Sklep, string GrupaProd)
        {

            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_dost"))
                return "Błąd";

            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost:" + kon_naz_skrot);
                pb1.dologuIU(user, g, idurzadzenia, Magazyn);
                string typZ = "";
                string numZ = "";
                // NrTyp is fixed to "B" and NrWlasny to empty, so typZ always ends up "B". numZ
                // then always restricts the first character of numer_dok_wis to 'B'.
                string NrTyp = "B";
                string NrWlasny = "";
                if (NrTyp.Equals(""))
                {
                    typZ = "Z";
                }
                else
                {
                    typZ = "B";
                }
                if (NrWlasny.Equals("") || NrWlasny.Equals("0"))
                {
                    numZ = " and substring(numer_dok_wis,1,1) = '" + typZ + "'";
                }
                else
                {
                    typZ = typZ + NrWlasny;
                    numZ = " and numer_dok_wis = '" + typZ + "'";
                }
                //------Sprawdzam czy nie ma takiego dokumentu
                string schema999 = "";
                // Unknown warehouse, group or contractor names fall back to 0 through isnull, so
                // such calls match documents stored with id 0. Doubling "]" keeps the table name
                // inside the brackets, and {4} is the date condition that zmr.Dat builds for today
                // on ddout_data_wyst.
                schema999 = string.Format(
@"SELECT top 1 DDOUT_ID FROM [{0}] as d 
                        where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                        and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                        and   konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                        {5}
                        and {4}
                        ", TablDST.Replace("]", "]]"), zmr.ReplaceAmrykany(Magazyn),
                        zmr.ReplaceAmrykany(GrupaProd),
                        zmr.ReplaceAmrykany(kon_naz_skrot),
                        zmr.Dat(user, g, idurzadzenia, DateTime.Today, "D.ddout_data_wyst", DateTime.Today),
                        numZ
                        );
                string[] valueres999 = { "DDOUT_ID" };
                string[] valueres = pb1.SQL_Select(user, g, idurzadzenia, schema999, valueres999);
                // A non-empty id means a matching document already exists, and it is returned. An
                // exception here is only logged, and the code goes on to create a new document.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + valueres[0]);
                    if (!valueres[0].Equals(""))
                        return valueres[0];
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
                }
                pb1.dologuIU(user, g, idurzadzenia, "dodaje dokument");
                // The document numbers come from zmi, keyed by the same table, contractor,
                // warehouse, group and store values.
                string numm = zmi.Get_Sql_numndok(user, g, idurzadzenia, TablDST, kon_naz_skrot, Magazyn, GrupaProd, Sklep, "", "0", zmi.typnum(), "", "");
                string ntx = zmi.Get_Sql_numerstr(user, g, idurzadzenia, TablDST, kon_naz_skrot, Magazyn, GrupaProd, Sklep, "", "0", zmi.typnum(), "", "");
                string rezd = zmi.Get_Sql_rodzdok(TablDST);
                string vnzapytanie45 = "";
                // {0} is the contractor, {3} the table, {4} ntx as DDOUT_NUMER, {5} status '1',
                // {7} the warehouse, {8} the user as FAKOUT_WYST, {9} typZ, {10} numm, {11} rezd
                // and {12} the group. Both dates come from the server's getdate().
                vnzapytanie45 = string.Format(@"
                                Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST,rodzdok,numer_dok_wis,id_grprod) 
                                Values(
                                getdate()
                                ,getdate()
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,'{5}'
                                ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                ,{4}
                                ,{10}
                                ,'{8}'
                                ,{11}
                                ,'{9}'
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{12}'), 0)
                                )",
                    zmr.ReplaceAmrykany(kon_naz_skrot),
                    DateTime.Now.Month.ToString(),
                    DateTime.Now.Year.ToString(),
                    zmr.ReplaceAmrykany(TablDST),
                    ntx,
                    "1",
                    "",
                    zmr.ReplaceAmrykany(Magazyn),
                    user,
                    typZ,
                    numm,
                    rezd,
                    zmr.ReplaceAmrykany(GrupaProd)
                    );
                string wykoniznum = pb1.WykonajIIN_pusta(user, g, idurzadzenia, vnzapytanie45);
                if (wykoniznum.Equals("wykonano"))
                {
                    //Pobieram ostatni dokument
                    string sql4b = string.Format(@"SELECT top 1 DDOUT_ID FROM {0} where FAKOUT_WYST='{1}' order by DDOUT_ID desc", TablDST, zmr.ReplaceAmrykany(user));
                    string[] parametr4b = { "DDOUT_ID" };
                    string[] wynik4b = pb1.SQL_Select(user, g, idurzadzenia, sql4b, parametr4b);
                    try
                    {
                        string limix = wynik4b[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost:" + limix);
                        if (limix.Equals(""))
                            limix = "!pusta!";
                        return limix;
                    }
                    catch (Exception ex)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
                        return "Błąd";
                    }
                }
                // A failed insert returns the execute helper's text unchanged, or "!pusta!" if
                // that text is empty.
                if (wykoniznum.Equals(""))
                    wykoniznum = "!pusta!";
                return wykoniznum;

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Dodaj_dost:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Resolves an order code to a product id and delegates to mk_Dodaj_zwr_pozycje_pid. Only
        /// products with a non-empty prod_kod and DOZAM&lt;&gt;0 qualify.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zwr_pozycje_pkod(string user, string g, string idurzadzenia, string TablDST, string TablZWR, string ZwrotId, string prod_kod, string Ilosc, string Opis, string NazwaZadania)
        {
            Ilosc = Ilosc.Replace(",", ".");
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje_pkod:prod_kod:" + prod_kod);
            string pid = "0";
            string sql12b = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_kod='{0}' AND DOZAM<>0", zmr.ReplaceAmrykany(prod_kod));
            string[] parametr12b = { "prod_id" };
            string[] wynik12b = pb1.SQL_Select(user, g, idurzadzenia, sql12b, parametr12b);
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + wynik12b[0]);
                pid = wynik12b[0];
            }
            catch
            {
                pid = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu pid");
            }
            // "0", an empty result or a read exception all mean "not found". The caller then
            // receives "Brak ASORTYMENTU :" followed by the code it sent.
            if (pid.Equals("0") || pid.Equals(""))
            {
                return "Brak ASORTYMENTU :" + prod_kod;
            }
            // Ilosc is already comma-free, so the callee's second Replace changes nothing.
            string zm = this.mk_Dodaj_zwr_pozycje_pid(user, g, idurzadzenia, TablDST, TablZWR, ZwrotId, pid, Ilosc, Opis, NazwaZadania);
            if (zm.Equals(""))
                zm = "!pusta!";
            return zm;

        }

        /// <summary>
        /// Does the same as the code-based variant, but matches on prod_naz_skrot. It still
        /// requires a non-empty prod_kod and does not filter on DOZAM.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zwr_pozycje(string user, string g, string idurzadzenia, string TablDST, string TablZWR, string ZwrotId, string prod_skrot, string Ilosc, string Opis, string NazwaZadania)
        {
            Ilosc = Ilosc.Replace(",", ".");
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje_prod_skrot:prod_skrot:" + prod_skrot);
            string pid = "0";
            string sql12b = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_naz_skrot='{0}'", zmr.ReplaceAmrykany(prod_skrot));
            string[] parametr12b = { "prod_id" };
            string[] wynik12b = pb1.SQL_Select(user, g, idurzadzenia, sql12b, parametr12b);
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + wynik12b[0]);
                pid = wynik12b[0];
            }
            catch
            {
                pid = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu pid");
            }
            if (pid.Equals("0") || pid.Equals(""))
            {
                return "Brak ASORTYMENTU :" + prod_skrot;
            }
            string zm = this.mk_Dodaj_zwr_pozycje_pid(user, g, idurzadzenia, TablDST, TablZWR, ZwrotId, pid, Ilosc, Opis, NazwaZadania);
            if (zm.Equals(""))
                zm = "!pusta!";
            return zm;

        }

        /// <summary>
        /// A thin wrapper around wew_mk_Dodaj_zwr_pozycje_pid that normalises the quantity's
        /// decimal comma and turns an empty result into "!pusta!".
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zwr_pozycje_pid(string user, string g, string idurzadzenia, string TablDST, string TablZWR, string ZwrotId, string pid, string Ilosc, string Opis, string NazwaZadania)
        {
            Ilosc = Ilosc.Replace(",", ".");
            string reszt_log = wew_mk_Dodaj_zwr_pozycje_pid(user, g, idurzadzenia, TablDST, TablZWR, ZwrotId, pid, Ilosc, Opis, NazwaZadania);

            if (reszt_log.Equals(""))
                reszt_log = "!pusta!";
            return reszt_log;
        }
    }
}
