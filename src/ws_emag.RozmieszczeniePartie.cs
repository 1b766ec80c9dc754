/*
 * Serves SOAP web methods that list warehouse storage locations and product batches, and that move
 * a document line to one or more allocations. Each web method gates on pb1.IsTokenOkIU, builds a
 * SQL string, hands it to pb1 helpers and returns their text; any exception is logged and answered
 * with "Błąd". Listing methods return one '~'-separated dane field per row. Wypisz_r yields the
 * MAGAZ-regal values that Wypisz_rpm and Wypisz_rpm_stan take as their regal argument. zmien_rpm
 * splits a line across several allocations, or hands a single allocation to zmien_rpm1. Both wrap
 * their changes between setmagazynDOKwyc_ and setmagazynDOK_ calls that share one GUID.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace welrotix
{
    public partial class ws_emag : System.Web.Services.WebService
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. O'Neil
        /// becomes O''Neil. Null comes back as null, and string.Format then writes it as an empty
        /// string, giving ''.
        /// </summary>
        private static string SqlTekst(string s)
        {
            return s == null ? null : s.Replace("'", "''");
        }

        /// <summary>
        /// Reparses the text as a decimal with the invariant culture and writes it back, so only a
        /// number reaches the SQL. NumberStyles.Float allows surrounding spaces, a sign, a point
        /// and an exponent, e.g. " 12.50 " gives "12.50". Non-numeric text throws FormatException
        /// and null throws ArgumentNullException, which the callers' catch blocks turn into "Błąd".
        /// A comma decimal such as "2,5" is rejected, so zmien_rpm replaces commas with points
        /// first.
        /// </summary>
        private static string SqlLiczba(string s)
        {
            return decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Doubles each closing bracket so the name stays one identifier inside [...], e.g. a]b
        /// becomes a]]b. A null name throws NullReferenceException.
        /// </summary>
        private static string SqlNazwa(string s)
        {
            return s.Replace("]", "]]");
        }

        /// <summary>
        /// Lists every storage location of one rack in one warehouse, each row as
        /// MAGAZ-regal-polka-miejs~alokacja_id, ordered by those four parts. The regal argument is
        /// compared with MAGAZ+'-'+regal, so the caller passes the combined form that Wypisz_r
        /// returns, not the bare rack code.
        /// </summary>
        [WebMethod]
        public string Wypisz_rpm(string user, string g, string idurzadzenia, string mag, string regal)
        {
            try
            {
                // When the check fails, nothing is queried and "Błąd" is returned.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_rpm")) { return "Błąd"; }
                string tekst = string.Format("SELECT SA.MAGAZ+'-'+SA.regal+'-'+SA.polka+'-'+SA.miejs\r\n                          +'~'+cast(isnull(SA.alokacja_id,'') as nvarchar) \r\n                        as dane \r\n                       FROM s_alokacje as SA \r\n                       inner join S_magazyny as m on sa.MAGAZYN_ID = m.mag_id\r\n                            and m.[nazwa] = '{0}' and SA.MAGAZ+'-'+SA.regal='{1}'\r\n                   order by SA.MAGAZ,SA.regal,SA.polka,SA.miejs", SqlTekst(mag), SqlTekst(regal));
                string[] Nag = { "dane" };
                // Nag names the single column read from each row; the helper's text result is
                // returned unchanged.
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, tekst, Nag);
            }
            catch (Exception ex)
            {
                // The full exception text, including the stack trace, goes to the error log before
                // the fixed "Błąd" reply.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_rpm:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Lists the distinct MAGAZ-regal pairs of the warehouse named by mag; these are the values
        /// Wypisz_rpm and Wypisz_rpm_stan expect as regal. A rack with many locations appears once
        /// because of DISTINCT.
        /// </summary>
        [WebMethod]
        public string Wypisz_r(string user, string g, string idurzadzenia, string mag)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_rpm")) { return "Błąd"; }
                // ORDER BY repeats the concatenated expression from the select list, which SQL
                // Server requires when SELECT DISTINCT is used.
                string tekst = string.Format("SELECT distinct SA.MAGAZ+'-'+SA.regal   as dane\r\n                       FROM s_alokacje as SA \r\n                         inner join S_magazyny as m on sa.MAGAZYN_ID = m.mag_id\r\n                         and m.[nazwa] = '{0}'\r\n                   order by SA.MAGAZ+'-'+SA.regal", SqlTekst(zmr.ReplaceAmrykany(mag)));
                string[] Nag = { "dane" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, tekst, Nag);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_rpm:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Like Wypisz_rpm, but lists only locations holding stock. Each row adds the product's
        /// prod_nazwa_id and the summed ILOSC_RAZEM for that location, product and warehouse,
        /// rounded to 3 decimals and cast to text; e.g. records of 1.5 and 2.25 show as 3.75.
        /// </summary>
        [WebMethod]
        public string Wypisz_rpm_stan(string user, string g, string idurzadzenia, string mag, string regal, string tryb)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_rpm")) { return "Błąd"; }
                // The same correlated sum appears twice: once as the shown quantity, and once
                // inside isnull(...,0) > 0. A location whose records net to zero therefore drops
                // out. Rows come from the join with STANY_MAGAZYNOWE, so there is one output row
                // per matching stock record.
                string tekst = string.Format("SELECT SA.MAGAZ+'-'+SA.regal+'-'+SA.polka+'-'+SA.miejs\r\n                        +'~'+cast(isnull(SA.alokacja_id,'') as nvarchar) \r\n                        +'~'+p.prod_nazwa_id\r\n                        +'~'+cast((Select round(sum(SM2.ILOSC_RAZEM),3) as Ilosc \r\n                            FROM [STANY_MAGAZYNOWE] as SM2 \r\n                            WHERE sm2.ALOKACJA_ID = sa.alokacja_id\r\n                              and sm2.prod_id = p.prod_id \r\n                              and sm.MAGAZYN_ID = sm2.MAGAZYN_ID) as nvarchar) \r\n                      as dane \r\n                      FROM s_alokacje as SA \r\n                      inner join [STANY_MAGAZYNOWE] as SM on sm.ALOKACJA_ID = sa.alokacja_id \r\n                      inner join S_magazyny as m          on sa.MAGAZYN_ID = m.mag_id\r\n                      inner join produkty as p            on p.prod_id=sm.prod_id \r\n                      where 1=1 \r\n                      and m.[nazwa]='{0}' and SA.MAGAZ+'-'+SA.regal='{1}'\r\n                      and isnull(\r\n                        (Select round(sum(SM2.ILOSC_RAZEM),3) as Ilosc \r\n                            FROM [STANY_MAGAZYNOWE] as SM2 \r\n                            WHERE sm2.ALOKACJA_ID = sa.alokacja_id\r\n                              and sm2.prod_id = p.prod_id \r\n                              and sm.MAGAZYN_ID = sm2.MAGAZYN_ID),0 )> 0\r\n                  order by SA.MAGAZ,SA.regal,SA.polka,SA.miejs", SqlTekst(zmr.ReplaceAmrykany(mag)), SqlTekst(zmr.ReplaceAmrykany(regal)));
                string[] Nag = { "dane" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, tekst, Nag);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_rpm:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Moves one document line to a single new allocation by setting zalokacja_id on the
        /// [Tablica_zawart] row matched by ddout_id and id_poz. The update sits between
        /// setmagazynDOKwyc_ before and setmagazynDOK_ after; both get the same fresh GUID and each
        /// must return "wykonano".
        /// </summary>
        [WebMethod]
        public string zmien_rpm1(string user, string g, string idurzadzenia, string Tablica, string ddout_id, string id_poz, string alokacja_id)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "zmien_rpm")) { return "Błąd"; }
                // unikat ties the before and after calls together, and a new value is made for
                // every request.
                string unikat = Guid.NewGuid().ToString();
                // If this first call does not report "wykonano", the method stops before any SQL
                // is run.
                if (!zmm.setmagazynDOKwyc_(user, g, idurzadzenia, Tablica, ddout_id, id_poz, unikat).Equals("wykonano")) { return "Błąd"; }

                // Tablica is bracket-escaped and the three ids are reparsed as numbers, so a
                // non-numeric id throws here and ends in "Błąd".
                string tekst = string.Format("Update t set zalokacja_id={2} from [{3}_zawart] as t  where t.ddout_id={0} and id_poz={1}", SqlLiczba(zmr.ReplaceAmrykany(ddout_id)), SqlLiczba(zmr.ReplaceAmrykany(id_poz)), SqlLiczba(zmr.ReplaceAmrykany(alokacja_id)), SqlNazwa(Tablica));
                // For DOK_MMZ, in any letter case because of ToUpper, the filter is narrowed to
                // rows with tryb_kor='+'. Appending works because the statement ends with its
                // WHERE clause.
                if (Tablica.ToUpper().Equals("DOK_MMZ")) { tekst = tekst + string.Format(" and tryb_kor='+'"); }
                // The update's own result is kept and is what the method returns on success.
                string wynik = pb1.Sql_Update(user, g, idurzadzenia, tekst, "zalokacja_id");

                // Runs with the same unikat after the update; any reply other than "wykonano"
                // returns "Błąd".
                if (!zmm.setmagazynDOK_(user, g, idurzadzenia, Tablica, ddout_id, id_poz, unikat).Equals("wykonano")) { return "Błąd"; }

                return wynik;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:zmien_rpm:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Splits one document line across several allocations, then deletes the original line and
        /// returns "OK". alokacje, ilosci and ilosci_NM are '#'-separated lists read by the same
        /// index. E.g. alokacje "#15#22", ilosci "#3#2" and ilosci_NM "#3#2" give pieces ["", "15",
        /// "22"]; the empty first piece is skipped, and two copies are made with quantities 3 and 2
        /// at allocations 15 and 22.
        /// </summary>
        [WebMethod]
        public string zmien_rpm(string user, string g, string idurzadzenia, string Tablica, string ddout_id, string id_poz, string alokacje, string ilosci, string ilosci_NM)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "zmien_rpm")) { return "Błąd"; }

                // StringSplitOptions.None keeps empty pieces, so positions in alo line up with
                // those in ilo and iln.
                string[] alo = alokacje.Split(new string[] { "#" }, StringSplitOptions.None);
                pb1.dologuIU(user, g, idurzadzenia, "zmien_rpm:dane1l:" + Tablica + ":" + alokacje + ":" + alo.Length);
                // Exactly two pieces, e.g. "#15", means a single allocation. That case goes to
                // zmien_rpm1, which updates the line in place instead of copying and deleting it.
                if (alo.Length == 2) { return zmien_rpm1(user, g, idurzadzenia, Tablica, ddout_id, id_poz, alo[1]); }

                // Reached when alokacje has one piece (no '#') or three or more; a lone value such
                // as "15" is still handled as a copy target by the loop below.
                string unikat = Guid.NewGuid().ToString();
                if (!zmm.setmagazynDOKwyc_(user, g, idurzadzenia, Tablica, ddout_id, id_poz, unikat).Equals("wykonano")) { return "Błąd"; }

                // ilo and iln must have at least as many pieces as alo. A shorter list throws
                // IndexOutOfRangeException in the loop, which the outer catch turns into "Błąd".
                string[] ilo = ilosci.Split(new string[] { "#" }, StringSplitOptions.None);
                string[] iln = ilosci_NM.Split(new string[] { "#" }, StringSplitOptions.None);
                for (int i = 0; i < alo.Count(); i++)
                {
                    // Empty pieces, such as the one before the first '#', are skipped.
                    if (!alo[i].Equals(""))
                    {
                        // Gets the column names of Tablica_ZAWART minus those named in the second
                        // argument. The remaining columns are copied unchanged from the source
                        // row, while quantity, warehouse quantity and allocation come from the
                        // lists.
                        string tekst0 = pb1.PobierzNazwyKolumnBezWybranych(Tablica + "_ZAWART", "id_poz,zddout_wart_n#zddout_wart_b#Zddout_ilosc#ilosc_na_magazyn#zalokacja_id#id_poz#ZDDOUT_WART_VAT#ZDDOUT_WART_NETTO_ODL#Zddout_ILOSC_MAG_WYD#ilosc_ZWAZONA#ilosc_ZWAZONASZT#ZDDOUT_WART_VAT_ODL#IDD_SM#IDD_SMZ#ZDATA_UTWORZENIA#ZDATA_OPERACJI#Ilosc_zostalo#Zilosc_opak#ZDATA_TIMESTAMP#ZDATA_TIMESTAMP_IMP#zdata_exp_rec#WARTMAG#DATA_EXPORTU_ZEW_KH#data_wydruku_et");
                        // {7} is used twice, as the insert column list and as the select list, so
                        // both name the same columns in the same order. Commas in the numbers
                        // become points before SqlLiczba, e.g. "2,5" becomes 2.5.
                        string tekst = string.Format("Insert into [{0}_ZAWART] ({7},Zddout_ilosc,ilosc_na_magazyn,zalokacja_id)\r\n                        select {7},{3},{4},{5}\r\n                        from [{0}_ZAWART] where ddout_id={1} and id_poz={2}", SqlNazwa(Tablica), SqlLiczba(ddout_id), SqlLiczba(id_poz), SqlLiczba(ilo[i].Replace(",", ".")), SqlLiczba(iln[i].Replace(",", ".")), SqlLiczba(alo[i].Replace(",", ".")),"", tekst0);
                        // Appended to the SELECT's WHERE clause, so for DOK_MMZ only the
                        // tryb_kor='+' source row is copied.
                        if (Tablica.ToUpper().Equals("DOK_MMZ")) { tekst = tekst + string.Format(" and tryb_kor='+'"); }
                        string ret1 = pb1.WykonajIIN(user, g, idurzadzenia, tekst);
                        // Results are checked case-insensitively. Anything without "brak" or
                        // "wykonano" throws, and the outer catch logs it and returns "Błąd".
                        if (!ret1.ToLower().Contains("brak") && !ret1.ToLower().Contains("wykonano")) { throw new Exception("Coś poszło nie tak"); }

                        string max_id = "-1";
                        // Picks the highest id_poz in the document carrying this allocation, taken
                        // as the row just inserted.
                        string tekst1 = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id={1} and zalokacja_id={2} order by id_poz  desc", SqlNazwa(zmr.ReplaceAmrykany(Tablica)), SqlLiczba(zmr.ReplaceAmrykany(ddout_id)), SqlLiczba(alo[i].Replace(",", ".")));
                        string[] Nagx = { "id_poz" };
                        string[] ret1x = pb1.SQL_Select(user, g, idurzadzenia, tekst1, Nagx);
                        // Reading ret1x[0] from an empty result throws; this inner catch logs the
                        // query and keeps max_id at -1 instead of ending the loop.
                        try
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + ret1x[0]);
                            max_id = ret1x[0];
                        }
                        catch (Exception ex1) { max_id = "-1"; pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu max_id_poz:" + tekst1 + ":" + ex1.ToString()); }

                        string tekst2 = "";
                        // Net and gross values are recomputed as quantity times unit price,
                        // rounded to 2 places, for every line of the document, not only the new
                        // one; e.g. quantity 3 at 0.333 gives 1.00. For DOK_MMZ only tryb_kor='+'
                        // lines are touched, and ZDDOUT_WART_NETTO_ODL is not set.
                        if (Tablica.ToUpper().Equals("DOK_MMZ"))
                        {
                            tekst2 = string.Format("Update t set \r\n                             ZDDOUT_WART_N =ROUND(Zddout_ilosc*ZDDOUT_CENA_N,2) \r\n                            ,ZDDOUT_WART_B =ROUND(Zddout_ilosc*ZDDOUT_CENA_B,2) \r\n                            from [{0}_ZAWART] as t where t.DDOUT_ID={1}", SqlNazwa(zmr.ReplaceAmrykany(Tablica)), SqlLiczba(zmr.ReplaceAmrykany(ddout_id)));
                            tekst2 = tekst2 + string.Format(" and tryb_kor='+'");
                        }
                        else
                        {
                            tekst2 = string.Format("Update t set \r\n                             ZDDOUT_WART_N =ROUND(Zddout_ilosc*ZDDOUT_CENA_N,2) \r\n                            ,ZDDOUT_WART_NETTO_ODL =ROUND(Zddout_ilosc*ZDDOUT_CENA_N,2) \r\n                            ,ZDDOUT_WART_B =ROUND(Zddout_ilosc*ZDDOUT_CENA_B,2) \r\n                            from [{0}_ZAWART] as t where t.DDOUT_ID={1}", SqlNazwa(zmr.ReplaceAmrykany(Tablica)), SqlLiczba(zmr.ReplaceAmrykany(ddout_id)));
                        }
                        // Same "brak"/"wykonano" rule as the insert.
                        string ret2 = pb1.WykonajUPD(user, g, idurzadzenia, tekst2);
                        if (!ret2.ToLower().Contains("brak") && !ret2.ToLower().Contains("wykonano")) { throw new Exception("Coś poszło nie tak"); }

                        // Called for each new line with its id_poz (max_id) and the shared unikat.
                        // A failure throws rather than returning, so the outer catch logs it.
                        if (!zmm.setmagazynDOK_(user, g, idurzadzenia, Tablica, ddout_id, max_id, unikat).Equals("wykonano")) { throw new Exception("Coś poszło nie tak"); }
                    }
                }
                pb1.dologuIU(user, g, idurzadzenia, "zmien_rpm:del" + alo.Length);
                // After all copies exist, the original line is removed; for DOK_MMZ, only its
                // tryb_kor='+' row.
                string tekst3 = string.Format("Delete from [{2}_zawart] where ddout_id={0} and id_poz={1}", SqlLiczba(zmr.ReplaceAmrykany(ddout_id)), SqlLiczba(zmr.ReplaceAmrykany(id_poz)), SqlNazwa(Tablica));
                if (Tablica.ToUpper().Equals("DOK_MMZ")) { tekst3 = tekst3 + string.Format(" and tryb_kor='+'"); }

                string ret3 = pb1.WykonajDEL(user, g, idurzadzenia, tekst3);
                if (!ret3.ToLower().Contains("brak") && !ret3.ToLower().Contains("wykonano")) { throw new Exception("Coś poszło nie tak"); }

                // The closing call uses the original, now deleted, id_poz and the same unikat that
                // opened the change.
                if (!zmm.setmagazynDOK_(user, g, idurzadzenia, Tablica, ddout_id, id_poz, unikat).Equals("wykonano")) { return "Błąd"; }
                pb1.dologuIU(user, g, idurzadzenia, "zmien_rpm:del" + alo.Length);

                return "OK";
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:zmien_rpm:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Lists every batch of the product named by naz_skrot from the table given by
        /// pb1.Spartie(), with no warehouse or stock filter. Each row is
        /// Numer_parti~id_parti~expiry date followed by three empty fields.
        /// </summary>
        [WebMethod]
        public String Wypisz_partie_dla_produktyInw(string user, string g, string idurzadzenia, string mag, string naz_skrot, string grupa_prod)//Inwentaryzacja
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_partie_dla_produktyInw")) { return "Błąd"; }
                // Style 120 of convert gives yyyy-mm-dd hh:mi:ss, and substring(...,1,10) keeps
                // the date part; a missing date becomes ''. Termin_waznosci and Numer_parti are
                // also selected because SELECT DISTINCT needs ORDER BY columns in the select list.
                // The names from pb1 are concatenated directly, and naz_skrot is quote-doubled
                // inline.
                string tekst = string.Format("SELECT DISTINCT sp.Numer_parti+'~' +cast(sp.id_parti as nvarchar)+'~'+isnull(substring(convert(nvarchar,sp.Termin_waznosci,120),1,10),'')\r\n                     +'~' \r\n                     +'~'\r\n                     +'~'\r\n                    as dane ,sp.Termin_waznosci ,sp.Numer_parti FROM " + pb1.Spartie() + " as sp \r\n                  inner join produkty as p on sp.prod_id=p.prod_id \r\n                  where p." + pb1.Pskr() + "='{0}' ", zmr.ReplaceAmrykany(naz_skrot).Replace("'", "''"));
                // Earliest expiry comes first, with ties ordered by batch number.
                tekst = tekst + string.Format("order by sp.Termin_waznosci,sp.Numer_parti");
                string[] Nag = { "dane" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, tekst, Nag);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_partie_dla_produktyInw:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Lists batches of the product with positive summed stock in warehouse mag, adding cenamag
        /// from the stock record as the fourth field. When grupa_prod is not empty, both the join
        /// and the stock sum are limited to that production group.
        /// </summary>
        [WebMethod]
        public String Wypisz_partie_dla_produkty(string user, string g, string idurzadzenia, string mag, string naz_skrot, string grupa_prod)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_partie_dla_produkty")) { return "Błąd"; }
                // DISTINCT collapses stock records giving the same batch and price; records with
                // different cenamag give separate rows.
                string tekst = string.Format("SELECT DISTINCT sp.Numer_parti+'~' +cast(sp.id_parti as nvarchar)+'~'+isnull(substring(convert(nvarchar,sp.Termin_waznosci,120),1,10),'')\r\n                     +'~' +cast(sm.cenamag as nvarchar)\r\n                     +'~' \r\n                     +'~'\r\n                     +'~'\r\n                    as dane ,sp.Termin_waznosci ,sp.Numer_parti FROM " + pb1.Spartie() + " as sp \r\n                  inner join produkty as p on sp.prod_id=p.prod_id \r\n                  inner join [STANY_MAGAZYNOWE] as SM \r\n                          on sm.id_parti = sp.id_parti \r\n                          and sm.prod_id = sp.prod_id \r\n                 inner join S_magazyny as m on sm.MAGAZYN_ID = m.mag_id\r\n                          and m.[nazwa] = '{1}'\r\n                  where p." + pb1.Pskr() + "='{0}' ", zmr.ReplaceAmrykany(naz_skrot).Replace("'", "''"), SqlTekst(zmr.ReplaceAmrykany(mag)));
                // The group name is looked up in s_grupy_produkcyjne by Grupa_w_Zam, and an
                // unknown name maps to id 0 through isnull. A null grupa_prod throws
                // NullReferenceException and ends in "Błąd".
                if (!grupa_prod.Equals("")) { tekst = tekst + string.Format(" and sm.id_grprod=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{0}'),0)", SqlTekst(zmr.ReplaceAmrykany(grupa_prod))); }
                // Opens the isnull(sum...) condition without closing it, so the optional group
                // filter from the next step lands inside the subquery. The closing "),0)> 0" is
                // appended afterwards, and this order must be kept.
                tekst = tekst + string.Format(" \r\n                 and isnull(\r\n                    (Select round(sum(SM2.ILOSC_RAZEM),3) as Ilosc \r\n                        FROM [STANY_MAGAZYNOWE] as SM2 inner join S_magazyny as m on sm2.MAGAZYN_ID = m.mag_id \r\n                        WHERE sm2.id_parti = sp.id_parti \r\n                          and sm2.prod_id = sp.prod_id \r\n                          and m.[nazwa] = '{1}'\r\n                "
                    , "", SqlTekst(zmr.ReplaceAmrykany(mag)));
                if (!grupa_prod.Equals("")) { tekst = tekst + string.Format(" and sm2.id_grprod=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{0}'),0)", SqlTekst(zmr.ReplaceAmrykany(grupa_prod))); }
                tekst = tekst + string.Format("),0)> 0");
                tekst = tekst + string.Format("order by sp.Termin_waznosci,sp.Numer_parti");
                string[] Nag = { "dane" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, tekst, Nag);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_partie_dla_produkty:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Location-aware variant. When saAlokacje for mag does not return "1", the call goes
        /// unchanged to Wypisz_partie_dla_produkty, which makes its own access check. Otherwise
        /// each row ends with the location text MAGAZ-regal-polka-miejs and alokacja_id, and only
        /// stock records with a non-zero Alokacja_id count.
        /// </summary>
        [WebMethod]
        public String Wypisz_partie_dla_produktyAL(string user, string g, string idurzadzenia, string mag, string naz_skrot, string grupa_prod)
        {
            try
            {
                if (!saAlokacje(user, g, idurzadzenia, mag).Equals("1")) { return Wypisz_partie_dla_produkty(user, g, idurzadzenia, mag, naz_skrot, grupa_prod); }
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_partie_dla_produktyAL")) { return "Błąd"; }
                // The location text comes from a subquery and falls back to '' when alokacja_id
                // has no s_alokacje row. Because dane includes the allocation, DISTINCT keeps one
                // row per batch and location.
                string tekst = string.Format("SELECT DISTINCT sp.Numer_parti+'~' +cast(sp.id_parti as nvarchar)+'~'+isnull(substring(convert(nvarchar,sp.Termin_waznosci,120),1,10),'')\r\n                     +'~' \r\n                     +'~'+isnull((select top 1 SA.MAGAZ+'-'+SA.regal+'-'+SA.polka+'-'+SA.miejs from s_alokacje as sa where  sm.ALOKACJA_ID = sa.alokacja_id ) ,'')\r\n                     +'~'+cast(isnull(sm.alokacja_id,'') as nvarchar) as dane ,sp.Termin_waznosci ,sp.Numer_parti \r\n                       FROM " + pb1.Spartie() + " as sp \r\n                  inner join produkty as p on sp.prod_id=p.prod_id \r\n                  inner join [STANY_MAGAZYNOWE] as SM on sm.id_parti = sp.id_parti and sm.prod_id = sp.prod_id \r\n                  inner join S_magazyny as m on sm.MAGAZYN_ID = m.mag_id and m.[nazwa] = '{1}'\r\n                  where p." + pb1.Pskr() + "='{0}'  and sm.Alokacja_id<>0", zmr.ReplaceAmrykany(naz_skrot).Replace("'", "''"), SqlTekst(zmr.ReplaceAmrykany(mag)));
                if (!grupa_prod.Equals("")) { tekst = tekst + string.Format(" and sm.id_grprod=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{0}'),0)", SqlTekst(zmr.ReplaceAmrykany(grupa_prod))); }
                // Inside this subquery SM and m are declared again, so the sum covers all non-zero
                // allocations of the batch in the warehouse, not just the outer row's location.
                tekst = tekst + string.Format("and isnull(\r\n                    (Select round(sum(SM.ILOSC_RAZEM),3) as Ilosc \r\n                        FROM [STANY_MAGAZYNOWE] as SM inner join S_magazyny as m on sm.MAGAZYN_ID = m.mag_id \r\n                        WHERE sm.id_parti = sp.id_parti \r\n                          and sm.prod_id = sp.prod_id \r\n                            and sm.Alokacja_id<>0\r\n                          and m.[nazwa] = '{1}'", zmr.ReplaceAmrykany(naz_skrot).Replace("'", "''"), SqlTekst(zmr.ReplaceAmrykany(mag)));
                // Added before the closing parenthesis below, so this group filter applies to the
                // subquery's own SM.
                if (!grupa_prod.Equals("")) { tekst = tekst + string.Format(" and sm.id_grprod=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{0}'),0)", SqlTekst(zmr.ReplaceAmrykany(grupa_prod))); }
                tekst = tekst + string.Format("),0 \r\n                    )> 0\r\n                 order by sp.Termin_waznosci,sp.Numer_parti", zmr.ReplaceAmrykany(naz_skrot).Replace("'", "''"), zmr.ReplaceAmrykany(mag));
                string[] Nag = { "dane" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, tekst, Nag);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_partie_dla_produktyAL:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Same batch list as Wypisz_partie_dla_produkty, without the price field or the
        /// production-group filter: batches of the product with positive summed stock in warehouse
        /// mag.
        /// </summary>
        [WebMethod]
        public String Wypisz_partie_dla_produktyRei(string user, string g, string idurzadzenia, string mag, string naz_skrot)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_partie_dla_produkty")) { return "Błąd"; }
                // {1} appears twice, for the warehouse join and inside the stock sum, so both
                // refer to the same warehouse.
                string tekst = string.Format("SELECT DISTINCT sp.Numer_parti+'~' +cast(sp.id_parti as nvarchar)+'~'+isnull(substring(convert(nvarchar,sp.Termin_waznosci,120),1,10),'')\r\n                     +'~' \r\n                     +'~'\r\n                     +'~'\r\n                    as dane ,sp.Termin_waznosci ,sp.Numer_parti FROM " + pb1.Spartie() + " as sp \r\n                  inner join produkty as p on sp.prod_id=p.prod_id \r\n                  inner join [STANY_MAGAZYNOWE] as SM \r\n                          on sm.id_parti = sp.id_parti \r\n                          and sm.prod_id = sp.prod_id \r\n                 inner join S_magazyny as m on sm.MAGAZYN_ID = m.mag_id\r\n                          and m.[nazwa] = '{1}'\r\n                  where p." + pb1.Pskr() + "='{0}' \r\n                 and isnull(\r\n                    (Select round(sum(SM.ILOSC_RAZEM),3) as Ilosc \r\n                        FROM [STANY_MAGAZYNOWE] as SM inner join S_magazyny as m on sm.MAGAZYN_ID = m.mag_id \r\n                        WHERE sm.id_parti = sp.id_parti \r\n                          and sm.prod_id = sp.prod_id \r\n                          and m.[nazwa] = '{1}'),0\r\n                    )> 0\r\n                 order by sp.Termin_waznosci,sp.Numer_parti", zmr.ReplaceAmrykany(naz_skrot).Replace("'", "''"), SqlTekst(zmr.ReplaceAmrykany(mag)));
                string[] Nag = { "dane" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, tekst, Nag);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_partie_dla_produkty:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Location-aware form of Wypisz_partie_dla_produktyRei, falling back to it when saAlokacje
        /// for mag does not return "1". Rows and the non-zero allocation rule match
        /// Wypisz_partie_dla_produktyAL, without the group filter.
        /// </summary>
        [WebMethod]
        public String Wypisz_partie_dla_produktyALRei(string user, string g, string idurzadzenia, string mag, string naz_skrot)
        {
            try
            {
                if (!saAlokacje(user, g, idurzadzenia, mag).Equals("1")) { return Wypisz_partie_dla_produktyRei(user, g, idurzadzenia, mag, naz_skrot); }
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_partie_dla_produktyAL")) { return "Błąd"; }
                string tekst = string.Format("SELECT DISTINCT sp.Numer_parti+'~' +cast(sp.id_parti as nvarchar)+'~'+isnull(substring(convert(nvarchar,sp.Termin_waznosci,120),1,10),'')\r\n                     +'~' \r\n                     +'~'+isnull((select top 1 SA.MAGAZ+'-'+SA.regal+'-'+SA.polka+'-'+SA.miejs from s_alokacje as sa where  sm.ALOKACJA_ID = sa.alokacja_id ) ,'')\r\n                     +'~'+cast(isnull(sm.alokacja_id,'') as nvarchar) as dane ,sp.Termin_waznosci ,sp.Numer_parti \r\n                       FROM " + pb1.Spartie() + " as sp \r\n                  inner join produkty as p on sp.prod_id=p.prod_id \r\n                  inner join [STANY_MAGAZYNOWE] as SM on sm.id_parti = sp.id_parti and sm.prod_id = sp.prod_id \r\n                  inner join S_magazyny as m on sm.MAGAZYN_ID = m.mag_id and m.[nazwa] = '{1}'\r\n                  where p." + pb1.Pskr() + "='{0}'  and sm.Alokacja_id<>0\r\n                 and isnull(\r\n                    (Select round(sum(SM.ILOSC_RAZEM),3) as Ilosc \r\n                        FROM [STANY_MAGAZYNOWE] as SM inner join S_magazyny as m on sm.MAGAZYN_ID = m.mag_id \r\n                        WHERE sm.id_parti = sp.id_parti \r\n                          and sm.prod_id = sp.prod_id \r\n                            and sm.Alokacja_id<>0\r\n                          and m.[nazwa] = '{1}'),0 \r\n                    )> 0\r\n                 order by sp.Termin_waznosci,sp.Numer_parti", zmr.ReplaceAmrykany(naz_skrot).Replace("'", "''"), SqlTekst(zmr.ReplaceAmrykany(mag)));
                string[] Nag = { "dane" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, tekst, Nag);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_partie_dla_produktyAL:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Resolves a batch given as Numer_parti(id_parti), e.g. batch L7 with id 42 as L7(42), to
        /// its id_parti and Termin_waznosci. The comparison rebuilds that text from each row, so
        /// the exact form is required. TOP 1, after ordering by expiry ascending then id
        /// descending, picks one row, and stock is not checked.
        /// </summary>
        [WebMethod]
        public string Get_id_parti_termin_MagNskrPart(string user, string g, string idurzadzenia, string naz_skrot, string partia)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Get_id_parti_termin_MagNskrPart")) { return "Błąd"; }
                string tekst1 = string.Format("SELECT top 1 \r\n                        id_parti\r\n                        ,Termin_waznosci \r\n                      FROM " + pb1.Spartie() + " as sp inner join produkty as p on sp.prod_id=p.prod_id where \r\n                      p." + pb1.Pskr() + "='{0}' \r\n                      and sp.Numer_parti+'('+cast(id_parti as nvarchar)+')'='{1}' \r\n                      order by Termin_waznosci,id_parti desc", zmr.ReplaceAmrykany(naz_skrot).Replace("'", "''"), SqlTekst(zmr.ReplaceAmrykany(partia)));

                string[] Nag = { "id_parti", "Termin_waznosci" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, tekst1, Nag);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Get_id_parti_termin_MagNskrPart:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Has no [WebMethod] attribute, so it is not a service operation and is reached only from
        /// code. It does the same lookup as Get_id_parti_termin_MagNskrPart, but accepts only a
        /// batch whose summed stock in warehouse mag is above zero. It uses the IsTokenOkIU
        /// overload without an operation name.
        /// </summary>
        public string wew_Get_last_id_parti_dla_parti(string user, string g, string idurzadzenia, string mag, string naz_skrot, string partia)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Błąd"; }
                // The stock sum covers all records of the batch and product in warehouse mag,
                // whatever their allocation.
                string tekst = string.Format("SELECT top 1 id_parti,Termin_waznosci FROM " + pb1.Spartie() + " as sp inner join produkty as p on sp.prod_id=p.prod_id where p." + pb1.Pskr() + "='{0}' \r\n                 and isnull((Select round(sum(SM.ILOSC_RAZEM),3) as Ilosc FROM [STANY_MAGAZYNOWE] as SM inner join S_magazyny as m on sm.MAGAZYN_ID = m.mag_id WHERE sm.id_parti = sp.id_parti and sm.prod_id = sp.prod_id and m.[nazwa] = '{1}'),0)> 0\r\n                 and sp.Numer_parti+'('+cast(id_parti as nvarchar)+')'='{2}' order by Termin_waznosci,id_parti desc", zmr.ReplaceAmrykany(naz_skrot).Replace("'", "''"), SqlTekst(zmr.ReplaceAmrykany(mag)), SqlTekst(zmr.ReplaceAmrykany(partia)));
                string[] Nag = { "id_parti", "Termin_waznosci" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, tekst, Nag);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Get_last_id_parti_dla_parti:" + ex.ToString());
                return "Błąd";
            }
        }
    }
}
