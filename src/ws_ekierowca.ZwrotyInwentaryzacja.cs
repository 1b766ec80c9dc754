/*
 * Creates return and shortage document headers and inventory-count lines for a device session.
 * mk_Dodaj_zwr2 first looks for an existing header for the same customer, warehouse, production
 * group, date and series, and returns its DDOUT_ID if one is found. Otherwise it takes numbering
 * from zmi, inserts a header and re-runs the same lookup to report the new ID.
 * mk_Dodaj_inw_pozycje resolves a product by short name, then either overwrites the counted
 * quantity of that product's existing line or inserts a new line with the next id_poz. Both
 * methods report failure as text starting with "Błąd" rather than throwing, so callers must
 * inspect the returned string.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace welrotix
{
    /// <summary>
    /// Opis podsumowujący dla ws_ekierowca
    /// </summary>
    public partial class ws_ekierowca : System.Web.Services.WebService
    {
        /// <summary>
        /// Runs the name through zmr.ReplaceAmrykany, then doubles every "]" so the result can sit
        /// inside [ ] in SQL; for example "dok]x" becomes "dok]]x". The "_zawart" suffix is added
        /// inside the brackets in the format strings, so the escaping covers the full line-table
        /// name as well.
        /// </summary>
        private string NazwaTabeliAmerykany(string tablica)
        {
            return zmr.ReplaceAmrykany(tablica).Replace("]", "]]");
        }
         [WebMethod]
       public string mk_Dodaj_zwr2(
             string user,
             string g ,
            string idurzadzenia,string Tablica , string kon_naz_skrot, string Magazyn, string GrupaProd,
        string BrakiNadwyzki,string dnizwr,string kier_skrot) 
        {
            // Stays empty in this method; it is passed as the nrdok argument to both zmi numbering
            // calls.
            string nro_recznie = "";
            // The token check runs before the try block and before any logging, so a rejected call
            // returns "Błąd" and this method logs nothing.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zwr")) { return "Błąd"; }
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr(kon_naz_skrot):" + kon_naz_skrot);
            try
            {
                int dni_z_przodu = 0;
                // Day offset for the document date, parsed by zmr.varlong. It shifts both the
                // lookup date and the inserted dates; for example "1" targets tomorrow and "0"
                // targets today.
                dni_z_przodu = zmr.varlong(dnizwr);
            
            string numerdookumentu = "";
            string Serie = "";
            string nrdok_recznie = "";
                // An empty BrakiNadwyzki selects series "Z"; any other value, including "0",
                // selects series "B".
                if (BrakiNadwyzki.Equals(""))
                {
                    numerdookumentu = "Z";
                }
                else
                {
                    numerdookumentu = "B";
                }
                // The series filter matches the first letter of numer_dok_wis. For "Z" it also
                // excludes numbers beginning "ZJ", so "Z15" matches and "ZJ15" does not.
                if (nrdok_recznie.Equals("") || nrdok_recznie.Equals("0"))
                {
                    Serie = " and substring(numer_dok_wis,1,1) = '" + numerdookumentu + "'" + (numerdookumentu.Equals("Z") ? " and substring(numer_dok_wis,1,2) <> 'ZJ'" : "");
                }
                else
                {
                    numerdookumentu = numerdookumentu + nrdok_recznie;
                    Serie = " and numer_dok_wis = '" + numerdookumentu + "'";
                }
                string SQL = "";
                string Status_ID = "";
                // The lookup maps each unknown name to id 0 through isnull, so it can still match
                // rows stored with 0. The same SQL is run again after the insert to read back the
                // new ID, so the inserted values must satisfy every condition here, including the
                // series letter written to numer_dok_wis.
                SQL = string.Format(@"SELECT top 1 DDOUT_ID FROM [{0}]  as t
                    where 
                        magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                    and id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                    and konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                    and {4}
                    {5}
                    ",
                NazwaTabeliAmerykany(Tablica),
                zmr.ReplaceAmrykany(Magazyn),
                zmr.ReplaceAmrykany(GrupaProd),
                zmr.ReplaceAmrykany(kon_naz_skrot),
                    zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni_z_przodu), "t.ddout_data_wyst", DateTime.Today.AddDays(dni_z_przodu)), Serie);
                string[] t1 = { "DDOUT_ID" };
                string[] DDout_ID = pb1.SQL_Select(user, g, idurzadzenia, SQL, t1);
                try
                {
                    // If indexing DDout_ID[0] throws, the catch only logs the error and execution
                    // falls through to creating a new header.
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:jest już dokument:" + DDout_ID[0]);
                    // Any non-empty first value is treated as an existing header and returned, so
                    // repeated calls for the same day, customer and series reuse one document.
                    if (!DDout_ID[0].Equals(""))
                    {
                        return DDout_ID[0];
                    }
                }
                catch (System.Exception bg)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zwr:Błąd odczytu numeru dodanego dokumentu (1029a):" + bg.ToString());
                }
                pb1.dologuIU(user, g, idurzadzenia, Magazyn);
                // Both numbering calls receive the same arguments. The result of this call goes
                // into num_ndok ({13}); the numndokstr result goes into DDOUT_NUMER ({12}).
                string new_nrrrrr = zmi.Get_Sql_numndok(user, g, idurzadzenia,
            zmr.ReplaceAmrykany(Tablica),//string tab
            "",//string token
            zmr.ReplaceAmrykany(Magazyn),//string magazyn
            zmr.ReplaceAmrykany(GrupaProd),//string grprod
            nro_recznie,//string nrdok
                "",//string data
                "0",//string kont_id
                zmi.typnum(),//string typ.
                "","");
                string numndokstr = zmi.Get_Sql_numerstr(user, g, idurzadzenia,
            zmr.ReplaceAmrykany(Tablica),//string tab
            "",//string token
            zmr.ReplaceAmrykany(Magazyn),//string magazyn
            zmr.ReplaceAmrykany(GrupaProd),//string grprod
                nro_recznie,
                "",//string data
                "0",//string kont_id
                zmi.typnum(),//string typ.
                "","");
                // Document kind derived from the table name; it is inserted unquoted at {14}.
                string rodzdoku = zmi.Get_Sql_rodzdok(Tablica);
                // Defaults to "1" and becomes "0" when pb1.NIP equals either of two fixed values.
                // The template writes this value into STATUS_ID through placeholder {5}.
                string sellisttax = "1";
                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                {
                    sellisttax = "0";
                }
                string komenda = "";
                // Resolved from the customer short name and inserted unquoted at {16}.
                string smz_id = zmi.Get_smz_id(user, g, idurzadzenia, kon_naz_skrot, "0", "0");
                // Placeholder {0} fills both KONH_ID and id_sklepu, so the store is the customer.
                // {8} (the user) goes into FAKOUT_WYST and {17} (the series letter) goes into
                // numer_dok_wis. Both dates come from DATEADD on the database server's getdate(),
                // while the lookup date comes from the web server's DateTime.Today.
                string c1 = @"
                            Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST,id_grprod,kier_id,RodzDok,id_sklepu,smz_id,numer_dok_wis) 
                            Values( 
                            DATEADD(day, {10}, getdate())
                            ,DATEADD(day, {10}, getdate())
                            ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            ,'{5}'
                            ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                            ,{12}
                            ,{13}
                            ,'{8}'
                            ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{9}'), 0)
                            ,isnull((Select top 1 kier.KONH_ID from [KONTRAHENCI] as kier WHERE kier.KONH_NAZ_SKROT='{11}'),0)
                            ,{14}
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,{16}
                                ,'{17}'
                            )";


                komenda = string.Format(c1,
                zmr.ReplaceAmrykany(kon_naz_skrot),//string knh
                    DateTime.Today.AddDays(dni_z_przodu).Month.ToString(),
                    DateTime.Today.AddDays(dni_z_przodu).Year.ToString(),
                    NazwaTabeliAmerykany(Tablica),//string tab
                    Status_ID,
                sellisttax,//sellisttax
                "",//string token
                zmr.ReplaceAmrykany(Magazyn),//string magazyn
                zmr.ReplaceAmrykany(user),
                zmr.ReplaceAmrykany(GrupaProd),//string grprod
                    dni_z_przodu,
                 zmr.ReplaceAmrykany(kier_skrot),
                    numndokstr, new_nrrrrr, rodzdoku, nro_recznie,smz_id, numerdookumentu
                    
                    );
                // Only the exact text "wykonano" counts as success. Any other result is logged and
                // returned prefixed with "Błąd:".
                string zwrot0 = pb1.WykonajIIN_pusta(user, g, idurzadzenia, komenda);
                if (zwrot0.Equals("wykonano"))
                {
                    string[] t0 = { "DDOUT_ID" };
                    // Re-reads the header ID with the original lookup query, because the insert
                    // call returns only a status text.
                    string[] DDout_ID0 = pb1.SQL_Select(user, g, idurzadzenia, SQL, t0);
                    try
                    {
                        string newddout_id = DDout_ID0[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:dodano:" + newddout_id);
                        return newddout_id;
                    }
                    catch (System.Exception bg)
                    {
                        // An indexing failure during the read-back is logged and reported as plain
                        // "Błąd", even though the insert itself succeeded.
                        pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zwr:Błąd odczytu numeru dodanego dokumentu (1029a):" + bg.ToString());
                        return "Błąd";
                    }
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:nie dodano:" + zwrot0);
                return "Błąd:" + zwrot0;
            }
            catch (System.Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zwr:" + wyjatek.ToString());
                return "Błąd";
            }
        }
        [WebMethod]
        public string mk_Dodaj_inw_pozycje(
       string user,
            string g,
           string idurzadzenia, string Tablica, string ZwrotId, string prod_skrot, string Ilosc)
        {
            // Commas become dots before validation, so "2,5" becomes "2.5" and parses under the
            // invariant culture.
            Ilosc = Ilosc.Replace(",", ".");
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje")) { return "Błąd"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje(DDOUT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje(prod_naz_skrot):" + prod_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje(ILOSC):" + Ilosc);
                if (prod_skrot.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak naz_skrot:" + prod_skrot);
                    return "Błąd";
                }
                long zwrotIdLiczba;
                decimal iloscLiczba;
                // ZwrotId must parse as a long and Ilosc as an invariant decimal; "abc" or "1.2.3"
                // are rejected. The parsed numbers are used only for this check, and the original
                // strings go into the SQL.
                if (!long.TryParse(ZwrotId, NumberStyles.Integer, CultureInfo.InvariantCulture, out zwrotIdLiczba)
                    || !decimal.TryParse(Ilosc, NumberStyles.Number, CultureInfo.InvariantCulture, out iloscLiczba))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Błędny DDOUT_ID lub ILOSC");
                    return "Błąd";
                }
                string SQLProd = string.Format(@"Select top 1 P.PROD_ID from PRODUKTY as P Where P.prod_naz_skrot = '{0}'", zmr.ReplaceAmrykany(prod_skrot));
                string[] t11 = { "PROD_ID" };
                string[] prod = pb1.SQL_Select(user, g, idurzadzenia, SQLProd, t11);
                try
                {
                    // SQL_Select reports a query failure as "Błąd" in the first element, which is
                    // returned unchanged. An indexing exception is reported as plain "Błąd".
                    if (prod[0].Equals("Błąd"))
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd - Błąd w zapytaniu odczyt produkty:" + prod_skrot);
                        return prod[0];
                    }
                }
                catch (System.Exception bg)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd - Błąd w zapytaniu odczyt produkty:" + prod_skrot + ":" + bg.ToString());
                    return "Błąd";
                }
                string PID = prod[0].Replace(",", ".");
                int id_poz = 0;
                // Finds the highest id_poz already holding this product on this header. If that
                // line exists it is updated instead of a duplicate being added. A failed read or
                // parse leaves 0, which falls through to the insert path.
                string sql5dni = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and Prod_id = " + zmr.ReplaceAmrykany(PID) + " order by id_poz desc", NazwaTabeliAmerykany(Tablica));
                string[] t55 = { "id_poz" };
                string[] id_poz0 = pb1.SQL_Select(user, g, idurzadzenia, sql5dni, t55);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + id_poz0[0]);
                    id_poz = zmr.varlong(id_poz0[0]);
                }
                catch {
                    id_poz = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu id_poz");
                }
                string komenda = "";
                if (id_poz == 0)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
                    string sql6kier = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc", NazwaTabeliAmerykany(Tablica));
                    string[] t5 = { "id_poz" };
                    string[] id_pozmax = pb1.SQL_Select(user, g, idurzadzenia, sql6kier, t5);
                     id_poz = 0;
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + id_pozmax[0]);
                        id_poz = zmr.varlong(id_pozmax[0]);
                    }
                    catch {
                        id_poz = 0;
                    }
                    id_poz++;
                    pb1.dologuIU(user, g, idurzadzenia, "aaaakomenda"+id_poz);

                    // Inventory lines are always stored with price 0 in CENAMAG and 0 in
                    // zid_parti.
                    string cena = "0";
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje(DDOUT_ID):" + ZwrotId);
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje(pid):" + PID);
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje(Cena):" + cena.Replace(",", "."));
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje(ILOSC):" + Ilosc.Replace(",", "."));
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje(id_poz):" + id_poz);
                    // The counted quantity goes into ilosc_stanfaktyczny; the other quantity
                    // columns of the line table are not written here.
                    string insp = string.Format(@"Insert into [{0}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,ilosc_stanfaktyczny,zid_parti,id_poz) Values({1},{2},{3},{4},{5},{6})", NazwaTabeliAmerykany(Tablica),
                       zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(PID), zmr.ReplaceAmrykany(cena.Replace(",", ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), 0, id_poz);
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + insp);
                    komenda = pb1.WykonajIIN(user, g, idurzadzenia, insp);
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + insp);
                }
                else
                {
                    string sqlupd = "";
                    // Replaces the counted quantity rather than adding to it. The row is matched
                    // on header, id_poz and product together.
                    sqlupd = string.Format(@"update t set ilosc_stanfaktyczny={1} from [{0}_ZAWART] as t 
                        where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz + " and prod_id=" + PID,
                        NazwaTabeliAmerykany(Tablica),
                    zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")));
                    komenda = pb1.WykonajUPD_pusta(user, g, idurzadzenia, sqlupd);
                }
                // Success becomes "mk_Dodaj_inw_pozycje:" followed by the header ID. Any other
                // result text from the execute helpers is returned unchanged.
                if (komenda.Equals("wykonano"))
                {

                   komenda = "mk_Dodaj_inw_pozycje:"+ZwrotId;
                }
                return komenda;
            }
            catch (System.Exception bg1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_inw_pozycje:" + bg1.ToString());
                return "Błąd";
            }
        }
    }
}
