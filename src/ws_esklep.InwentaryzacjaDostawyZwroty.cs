/*
 * Adds inventory, delivery and return documents and their line items to tables whose names the
 * caller supplies, and returns the outcome as a plain string. Each method builds SQL text with
 * string.Format and runs it through pb1.SQL_Select, pb1.WykonajIIN_pusta or pb1.WykonajUPD_pusta.
 * mk_Dodaj_dost finds or creates a header row in [TablDST] and returns its DDOUT_ID. The item
 * methods take that id as ZwrotId and write rows into [TablDST_zawart]. Replies are "Błąd" on
 * rejection or exception, "!pusta!" for an empty result, or a document id or "method:ZwrotId" on
 * success.
 */
namespace welrotix
{
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Web;
    using System.Web.Services;

    /// <summary>
    /// Opis podsumowujący dla ws_esklep
    /// </summary>
    public partial class ws_esklep : System.Web.Services.WebService
    {
        /// <summary>
        /// True only when the text parses as a signed 64-bit integer in the invariant culture. With
        /// just AllowLeadingSign, "-12" passes, while " 12", "1.0", "", null and values beyond the
        /// long range fail. Ids go through this check before they are concatenated into SQL.
        /// </summary>
        private static bool mk_JestLiczbaCalkowita(string wartosc)
        {
            long v;
            return long.TryParse(wartosc, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out v);
        }

        /// <summary>
        /// Accepts an optional sign and a decimal point in the invariant culture. "-1.5" passes,
        /// but "1,5", "1e3" and "" fail. Callers turn commas into points before calling, so "1,5"
        /// arrives here as "1.5".
        /// </summary>
        private static bool mk_JestLiczba(string wartosc)
        {
            decimal v;
            return decimal.TryParse(wartosc, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out v);
        }

        /// <summary>
        /// Every "]" left by zmr.ReplaceAmrykany is doubled, because the result is placed inside [
        /// ] brackets. For example, a]b becomes a]]b if ReplaceAmrykany keeps it. Callers append
        /// _zawart or _ZAWART inside the same brackets.
        /// </summary>
        private string mk_NazwaTabeli(string nazwa)
        {
            return zmr.ReplaceAmrykany(nazwa).Replace("]", "]]");
        }
        /// <summary>
        /// Records a counted quantity (ilosc_stanfaktyczny) for product pid on document ZwrotId. If
        /// a row for that document and product exists, the newest one is overwritten. Otherwise a
        /// new row is inserted with price 0 and zid_parti 0.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_inw_pozycje_pid(string user, string g, string idurzadzenia, string TablDST, string ZwrotId, string pid, string Ilosc)
        {
            // The comma is converted first so that "2,5" reaches mk_JestLiczba as "2.5". A null
            // Ilosc throws here, outside the try block, so the exception reaches the caller.
            Ilosc = Ilosc.Replace(",", ".");
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid")) { return "Błąd"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(DDOUT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(pid):" + pid);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(ILOSC):" + Ilosc);

                // An empty pid gets its own log entry, although mk_JestLiczbaCalkowita would
                // reject it as well.
                if (pid.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak pid:" + pid);
                    return "Błąd";
                }
                // The two ids and the quantity are validated before any of them enters SQL text.
                // TablDST is not validated; it is only bracket-escaped by mk_NazwaTabeli.
                if (!mk_JestLiczbaCalkowita(pid) || !mk_JestLiczbaCalkowita(ZwrotId) || !mk_JestLiczba(Ilosc))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Niepoprawne dane wejściowe");
                    return "Błąd";
                }
                string tabela = mk_NazwaTabeli(TablDST);
                long newid = 0;
                // Descending order with top 1 picks the highest id_poz for this document and
                // product pair.
                string SQLSTR01 = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and Prod_id = " + zmr.ReplaceAmrykany(pid) + " order by id_poz desc", tabela);
                string[] p01SQL01 = new string[] { "id_poz" };
                string[] p01SQL02 = pb1.SQL_Select(user, g, idurzadzenia, SQLSTR01, p01SQL01);
                // Any exception while reading or converting the result, such as an empty result
                // array, leaves newid at 0. That sends the call into the insert branch.
                try { pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + p01SQL02[0]); newid = zmr.varlong(p01SQL02[0]); }
                catch { newid = 0; pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu id_poz"); }
                string wynik = "";

                // newid 0 means no usable row was found for the pair. A row whose stored id_poz is
                // 0 also lands in this branch.
                if (newid == 0)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
                    //jesli brak pierwszej pozycji, to dodaję pozycję główną

                    string SQLSTR02 = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc", tabela);
                    // Without the product filter, the query returns the highest id_poz anywhere in
                    // the document, so the new row is numbered after all existing rows.
                    string[] p02SQL01 = new string[] { "id_poz" };
                    string[] p02SQL02 = pb1.SQL_Select(user, g, idurzadzenia, SQLSTR02, p02SQL01);
                    newid = 0;
                    try { pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + p02SQL02[0]); newid = zmr.varlong(p02SQL02[0]); }
                    catch { newid = 0; }
                    #region "komenda insert"
                    // Example: if the document holds id_poz 1, 2 and 5, newid becomes 6. If the
                    // document is empty, the catch leaves 0 and newid becomes 1.
                    newid++;

                    pb1.dologuIU(user, g, idurzadzenia, "aaaakomenda" + newid);
                    // The price is fixed at "0", so the comma replacement applied to it below
                    // changes nothing.
                    string Cena = "0";

                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(DDOUT_ID):" + ZwrotId);
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(pid):" + pid);
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(Cena):" + Cena.Replace(",", "."));
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(ILOSC):" + Ilosc.Replace(",", "."));
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(id_poz):" + newid);
                    // Placeholders {1} to {6} map, in order, to DDOUT_ID, PROD_ID, CENAMAG,
                    // ilosc_stanfaktyczny, zid_parti and id_poz.
                    string insert1 = string.Format(@"Insert into [{0}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,ilosc_stanfaktyczny,zid_parti,id_poz) Values({1},{2},{3},{4},{5},{6})", tabela, zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(Cena.Replace(",", ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), 0, newid);
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + insert1);
                    wynik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, insert1);
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + insert1);
                    #endregion
                }
                else
                {
                    string update = "";
                    // Only ilosc_stanfaktyczny is overwritten, not increased. For example, a row
                    // holding 3 updated with Ilosc 5 ends at 5. pid is appended without
                    // ReplaceAmrykany, but it has already passed the integer check.
                    update = string.Format(@"update t set ilosc_stanfaktyczny={1} 
                        from [{0}_ZAWART] as t 
                        where ddout_id={2} and id_poz={3} and prod_id=" + pid, tabela, zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(ZwrotId), newid);
                    wynik = pb1.WykonajUPD_pusta(user, g, idurzadzenia, update);
                }
                // "wykonano" is the success text from the executors. Any other non-empty text is
                // returned to the client unchanged.
                if (wynik.Equals("wykonano"))
                {
                    wynik = "mk_Dodaj_inw_pozycje:" + ZwrotId;
                }
                if (wynik.Equals(""))
                {
                    wynik = "!pusta!";
                }
                return wynik;
            }
            catch (System.Exception we)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_inw_pozycje_pid:" + we.ToString());
                return "Błąd";
            }
        }

  
        /// <summary>
        /// Adds or corrects a delivery line for the product identified by its short name. The
        /// quantity is written to both Zddout_ilosc and ilosc_na_magazyn. Each row write is paired
        /// with zmm calls, and all calls in one request share the same id_zrp.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_dost_pozycje 
      (string user, string g, string idurzadzenia, string TablDST, string ZwrotId,
            string prod_skrot, string Ilosc)
        {
            // The comma becomes a point before validation, as in the inventory method. A null
            // Ilosc throws outside the try block.
            Ilosc = Ilosc.Replace(",", ".");
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_dost_pozycje")) { return "Błąd"; }

            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost_pozycje(DDOUT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost_pozycje(prod_naz_skrot):" + prod_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost_pozycje(ILOSC):" + Ilosc);

                if (prod_skrot.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak naz_skrot:" + prod_skrot);
                    return "Błąd";
                }
                if (!mk_JestLiczbaCalkowita(ZwrotId) || !mk_JestLiczba(Ilosc))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Niepoprawne dane wejściowe");
                    return "Błąd";
                }
                string tabela = mk_NazwaTabeli(TablDST);
                #region "pobranie pid"
                // The product is looked up by prod_naz_skrot with top 1 and no ORDER BY. If
                // several products share the short name, which one is chosen is not fixed.
                string SQLpid = string.Format("Select top 1 P.PROD_ID from PRODUKTY as P Where P.prod_naz_skrot = '{0}'", zmr.ReplaceAmrykany(prod_skrot));
                string[] p01SQL01xx = new string[] { "PROD_ID" };
                string[] p01SQL02xx = pb1.SQL_Select(user, g, idurzadzenia, SQLpid, p01SQL01xx);
                try
                {
                    // A "Błąd" reply from SQL_Select is passed straight back. An empty array makes
                    // the index throw, and the catch returns "Błąd".
                    if (p01SQL02xx[0].Equals("Błąd"))
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd - Błąd w zapytaniu odczyt produkty:" + prod_skrot);
                        return p01SQL02xx[0];
                    }
                }
                catch (System.Exception we)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd - Błąd w zapytaniu odczyt produkty:" + prod_skrot + ":" + we.ToString());
                    return "Błąd";
                }
                
                   
                // pid comes from the database rather than the caller, so it is not run through
                // mk_JestLiczbaCalkowita. Only the comma is replaced.
                string pid = p01SQL02xx[0].Replace(",", ".");
                if (pid.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak pid:" + prod_skrot);
                    return "Błąd";
                }
                #endregion
                long newid = 0;
                // The newest row for this document and product decides between insert and
                // correction. Any exception leaves newid at 0.
                string SQLSTR01 = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and Prod_id = " + zmr.ReplaceAmrykany(pid) + " order by id_poz desc", tabela);
                string[] p01SQL01 = new string[] { "id_poz" };
                string[] p01SQL02 = pb1.SQL_Select(user, g, idurzadzenia, SQLSTR01, p01SQL01);
                try { pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + p01SQL02[0]); newid = zmr.varlong(p01SQL02[0]); }
                catch { newid = 0; pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu id_poz"); }
                string wynik = "";
                // One GUID per call is passed to every zmm call below, which ties the warehouse
                // writes of one request together.
                string id_zrp = System.Guid.NewGuid().ToString();
                wynik = "";
               

                if (newid == 0)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
                    //jesli brak pierwszej pozycji, to dodaję pozycję główną

                    string SQLSTR02 = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc", tabela);
                    string[] p02SQL01 = new string[] { "id_poz" };
                    string[] p02SQL02 = pb1.SQL_Select(user, g, idurzadzenia, SQLSTR02, p02SQL01);
                    newid = 0;
                    try { pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + p02SQL02[0]); newid = zmr.varlong(p02SQL02[0]); }
                    catch { newid = 0; }
                    #region "komenda insert"
                    newid++;

                    string Cena = "0";

                    // {7} is the escaped table name and {8} is the id_poz. The same quantity fills
                    // both Zddout_ilosc and ilosc_na_magazyn.
                    string insert1 = string.Format(@"Insert into [{7}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,ilosc_na_magazyn,zid_parti,id_poz)
                    Values({0},{1},{2},{3},{4},{5},{8})", 
                        zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pid), 
                        zmr.ReplaceAmrykany(Cena.Replace(",", ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), 
                        zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), "0", zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), tabela,newid);
                    
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + insert1);
                    wynik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, insert1);
                    #endregion
                    // The warehouse call runs only after the insert reports "wykonano".
                    if (!wynik.Equals("wykonano")) { return "Błąd"; }

                 
                    // zmm.setmagazynDOK_ receives the raw TablDST rather than the escaped name,
                    // plus the new id_poz. Any reply other than "wykonano" returns "Błąd", and the
                    // inserted row stays in place.
                    if (zmm.setmagazynDOK_(user, g, idurzadzenia, TablDST, ZwrotId, newid.ToString(), id_zrp).Equals("wykonano"))
                   {
                    }
                    else { return "Błąd"; }
                
            }
            else
            {
                pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_poz:" + newid);
                // When the line already exists, zmm.setmagazynDOKwyc_ runs first, while the row
                // still holds its old quantity. If it fails, the row is left untouched.
                if (!zmm.setmagazynDOKwyc_(user, g, idurzadzenia, TablDST, ZwrotId, newid.ToString(), id_zrp).Equals("wykonano")){ return "Błąd"; }
                 
                  
                string update = "";

                // The row is matched on ddout_id and id_poz only. Both quantity columns are
                // overwritten with Ilosc rather than increased.
                update = string.Format("update t set Zddout_ilosc={1},ilosc_na_magazyn={1} " +
                        "from [{0}_ZAWART] as t "+
                        "where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" +newid+"", tabela, zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")));
                wynik = pb1.WykonajUPD_pusta(user, g, idurzadzenia, update);
                
                    // setmagazynDOK_ilosc_ runs after the update and receives the new Ilosc. Only
                    // if it returns "wykonano" does the update's own result shape the reply below.
                    if (zmm.setmagazynDOK_ilosc_(user, g, idurzadzenia, TablDST, ZwrotId, newid.ToString(), Ilosc, id_zrp).Equals("wykonano"))
                   {
                       
                    }
                    else { return "Błąd"; }
            }
            // Success becomes "mk_Dodaj_dost_pozycje:" followed by the document id. Other executor
            // text is returned as it is.
            if (wynik.Equals("wykonano"))
            {
                wynik = "mk_Dodaj_dost_pozycje:" + ZwrotId;
            }
            if (wynik.Equals(""))
            {
                wynik = "!pusta!";
            }
            return wynik;
            }
            catch (System.Exception we)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_dost_pozycje:" + we.ToString());
                return "Błąd";
            }
           
        }


 
        /// <summary>
        /// Returns the DDOUT_ID of a matching document issued today, creating the header row first
        /// if none exists. The returned id is what the item methods expect as ZwrotId.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_dost(string user, string g, string idurzadzenia, string TablDST,  string kon_naz_skrot, string Magazyn, string Sklep, string GrupaProd)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_dost")) { return "Błąd"; }
            try
            {   
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost:" + kon_naz_skrot);
                 pb1.dologuIU(user,g,idurzadzenia,Magazyn);
                string tabela = mk_NazwaTabeli(TablDST);
                string pref = "";
                string nrdok = "";
                // Typ_wys is fixed at "B" and Book_numer_short is empty. As a result, pref is
                // always "B" and nrdok always restricts numer_dok_wis to values starting with 'B'.
                string Typ_wys = "B";
                
                    string Book_numer_short = "" ;
                    if (Typ_wys.Equals("")) {pref = "Z";} else {pref = "B";}
                if (Book_numer_short.Equals("") || Book_numer_short.Equals("0")) { nrdok = " and substring(numer_dok_wis,1,1) = '" + pref + "'"; }
                else {pref = pref + Book_numer_short; nrdok = " and numer_dok_wis = '" + pref + "'"; }
                

                #region "jeśli jest kartka to szukaj po tej kartce, jeśli nie to nie"
                string SQLSTR2a = "";
                    // Warehouse, production group and contractor are resolved by name, and each
                    // falls back to 0 when there is no match. zmr.Dat supplies the condition on
                    // ddout_data_wyst for today, and nrdok adds the 'B' prefix filter.
                    SQLSTR2a = string.Format(@"SELECT top 1 DDOUT_ID FROM [{0}] as d 
                        where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                        and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                        and   konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                        {5}
                        and {4}
                        ", tabela,zmr.ReplaceAmrykany(Magazyn),zmr.ReplaceAmrykany(GrupaProd),zmr.ReplaceAmrykany(kon_naz_skrot),
                        zmr.Dat(user, g, idurzadzenia, System.DateTime.Today, "D.ddout_data_wyst", System.DateTime.Today), nrdok);
                
                #endregion
                string[] p01SQL011q = new string[] { "DDOUT_ID" };
                string[] p01SQL02q = pb1.SQL_Select(user, g, idurzadzenia, SQLSTR2a, p01SQL011q);
                // A non-empty id is returned at once, so repeated calls on the same day reuse one
                // document. An empty id, or an exception such as an empty result array, falls
                // through to creating a new document.
                try { 
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + p01SQL02q[0]);
                    if (!p01SQL02q[0].Equals("")) {

                        return p01SQL02q[0]; }
                }
                catch (System.Exception we) { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + we.ToString()); }

                pb1.dologuIU(user, g, idurzadzenia, "dodaje dokument");

                    // The zmi helpers build the document number fields from the same contractor,
                    // warehouse, group and shop values used in the lookup.
                    string num_ndok = zmi.Get_Sql_numndok(user, g, idurzadzenia, TablDST, kon_naz_skrot, Magazyn, GrupaProd, Sklep, "", "0", zmi.typnum(), "", "");

                    string numer = zmi.Get_Sql_numerstr(user, g, idurzadzenia, TablDST, kon_naz_skrot, Magazyn, GrupaProd, Sklep, "", "0", zmi.typnum(), "", "");
                    string rodzdok1 = zmi.Get_Sql_rodzdok(TablDST);



                string smz_id = zmi.Get_smz_id(user, g, idurzadzenia, kon_naz_skrot, "0", "0");

                   
                    string SQLSTR2 = "";
                    // Both dates use getdate(), STATUS_ID is '1', FAKOUT_WYST stores the user name
                    // and numer_dok_wis stores pref. id_sklepu is the KONTRAHENCI id matching the
                    // Sklep short name, or 0 when there is no match.
                    SQLSTR2 = string.Format(@"
                                Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST,rodzdok,numer_dok_wis
                              ,id_sklepu,id_grprod,smz_id
                              ) 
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
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{12}'),0)
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{13}'), 0)
                                ,{14}
                                )", zmr.ReplaceAmrykany(kon_naz_skrot), System.DateTime.Now.Month.ToString(), System.DateTime.Now.Year.ToString(),
                                                                 tabela, numer, "1", "", zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user), pref, num_ndok, rodzdok1, zmr.ReplaceAmrykany(Sklep), zmr.ReplaceAmrykany(GrupaProd), smz_id);
                    string wynik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, SQLSTR2);
                    if (wynik.Equals("wykonano"))
                    {
                        string SQLSTR21 = "";
                        // The new row is found again by user, prefix, warehouse, contractor and
                        // group, and the highest DDOUT_ID wins. If several rows match, the newest
                        // one is returned.
                        SQLSTR21 = string.Format(@"SELECT top 1 DDOUT_ID FROM [{0}] 
                        where FAKOUT_WYST = '{1}' and numer_dok_wis = '{2}'
                        and magazyn_id = isnull((select top 1 mag_id from s_magazyny where nazwa='{3}'),0)
                        and konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{4}'),0)
                        and id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{5}'), 0)
                        order by DDOUT_ID desc", tabela, zmr.ReplaceAmrykany(user), pref, zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(GrupaProd));
                        string[] p01SQL01 = new string[] { "DDOUT_ID" };
                        string[] p01SQL02 = pb1.SQL_Select(user, g, idurzadzenia, SQLSTR21, p01SQL01);

                  
                        // An empty id read back becomes "!pusta!". An exception while reading it
                        // is logged and returns "Błąd".
                        try
                        {
                            string jew_nr = p01SQL02[0];
                            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost:" + jew_nr);
                            if (jew_nr.Equals(""))
                            {
                                jew_nr = "!pusta!";
                            }
                            return jew_nr;
                        }
                        catch (System.Exception we) {
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + we.ToString());
                            return "Błąd"; }



                    }
                    else
                    {
                        // When the insert fails, the executor's text is returned as the reply, or
                        // "!pusta!" if that text is empty.
                        if (wynik.Equals(""))
                        {
                            wynik = "!pusta!";
                        }
                        return wynik;
                    }
                
            }
            catch (System.Exception we) {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Dodaj_dost:" + we.ToString());
                return "Błąd"; }
        }

     

        /// <summary>
        /// Resolves a return line's product by prod_kod, accepting only a non-empty code whose
        /// DOZAM is not 0. It then delegates to mk_Dodaj_zwr_pozycje_pid. This method makes no
        /// IsTokenOkIU check of its own.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zwr_pozycje_pkod(string user, string g, string idurzadzenia, string TablDST, string TablZWR, string ZwrotId, string prod_kod, string Ilosc, string Opis, string NazwaZadania)
        {
            Ilosc = Ilosc.Replace(",", ".");
            #region "pobranie pid"
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje_pkod:prod_kod:" + prod_kod);
            string pid = "0";
            string SQLpid =  string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_kod='{0}' AND DOZAM<>0", 
                        zmr.ReplaceAmrykany(prod_kod));
            string[] p01SQL01 = new string[] { "prod_id" };
            string[] p01SQL02 = pb1.SQL_Select(user, g, idurzadzenia, SQLpid, p01SQL01);

            // An exception, such as an empty result array, resets pid to "0".
            try { pb1.dologuIU(user, g, idurzadzenia, "pid:" + p01SQL02[0]); pid = p01SQL02[0]; }
            catch { pid = "0"; pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu pid"); }
            // "0" or an empty id both yield "Brak ASORTYMENTU :" followed by the code, and nothing
            // is written.
            if (pid.Equals("0") || pid.Equals("")) { return "Brak ASORTYMENTU :" + prod_kod; }
            #endregion
            string wynik = mk_Dodaj_zwr_pozycje_pid(user, g, idurzadzenia, TablDST, TablZWR, ZwrotId, pid, Ilosc, Opis, NazwaZadania);
            if (wynik.Equals("")) { wynik = "!pusta!"; }
            return wynik;
        }


        /// <summary>
        /// Same flow as the prod_kod variant, but the product is matched by short name. It must
        /// still have a non-empty prod_kod, and DOZAM is not checked.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zwr_pozycje(string user, string g, string idurzadzenia, string TablDST, string TablZWR, string ZwrotId, string prod_skrot, string Ilosc, string Opis, string NazwaZadania)
        {
            Ilosc = Ilosc.Replace(",", ".");
            #region "pobranie pid"
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje_prod_skrot:prod_skrot:" + prod_skrot);
            string pid = "0";
            string SQLpid =  string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_naz_skrot='{0}'",zmr.ReplaceAmrykany(prod_skrot) );
            string[] p01SQL01 = new string[] { "prod_id" };
            string[] p01SQL02 = pb1.SQL_Select(user, g, idurzadzenia, SQLpid, p01SQL01);

            try { pb1.dologuIU(user, g, idurzadzenia, "pid:" + p01SQL02[0]); pid = p01SQL02[0]; }
            catch { pid = "0"; pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu pid"); }
            // A missing product returns "Brak ASORTYMENTU :" followed by the short name, before
            // any write.
            if (pid.Equals("0") || pid.Equals("")) { return "Brak ASORTYMENTU :" + prod_skrot; }
            #endregion
            string wynik = mk_Dodaj_zwr_pozycje_pid(user, g, idurzadzenia, TablDST, TablZWR, ZwrotId, pid, Ilosc, Opis, NazwaZadania);
            if (wynik.Equals("")) { wynik = "!pusta!"; }
            return wynik;
        }


            /// <summary>
            /// Final step shared by both return-line variants. Repeating the comma replacement is
            /// harmless because text that already uses points is left unchanged. The work is done
            /// in wew_mk_Dodaj_zwr_pozycje_pid, and an empty reply is turned into "!pusta!".
            /// </summary>
            [WebMethod]
        public string mk_Dodaj_zwr_pozycje_pid(string user, string g, string idurzadzenia, string TablDST, string TablZWR, string ZwrotId, string pid, string Ilosc, string Opis, string NazwaZadania)
        {
            Ilosc = Ilosc.Replace(",", ".");
            string wynik = wew_mk_Dodaj_zwr_pozycje_pid(user, g, idurzadzenia, TablDST, TablZWR, ZwrotId,pid, Ilosc, Opis, NazwaZadania);
            
            if (wynik.Equals("")) { wynik = "!pusta!"; }
            return wynik;
        }
    }
}
