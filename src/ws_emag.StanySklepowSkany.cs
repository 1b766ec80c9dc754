/*
 * Exposes ASMX web methods that read stock and order-demand data from SQL Server and store
 * document scans. Each public method first checks the user, g and idurzadzenia triple with
 * pb1.IsTokenOkIU. It then builds T-SQL (a parameterised MERGE in Zwroc_Dok_poz_OZAso_Zmien), runs
 * it through pb1, and turns any exception into a logged error plus a fixed reply string rather
 * than a SOAP fault. Scans arrive as base64 text: DodajScan inserts the first part and
 * DodajScanAdd appends later parts to an existing row. Zwroc_Dok_OZ lists the YYYYMMDD dates that
 * have demand rows, which the Zwroc_Dok_poz_* methods take as DataYYYYMMDD to read or upsert
 * per-product lines for that day.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using System.Web.Services;
using System.Web.UI.WebControls.WebParts;


namespace welrotix
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public partial class ws_emag : System.Web.Services.WebService
    {
        /// <summary>
        /// Database helper used by every method here for the token check, query execution and both
        /// kinds of logging; it also supplies the connection string used directly by
        /// Zwroc_Dok_poz_OZAso_Zmien and the product column name returned by Pskr().
        /// </summary>
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "emag");
        /// <summary>
        /// Text helper: ReplaceAmrykany is applied to user text before it is placed in SQL, and Dat
        /// builds the date condition on the DATA column.
        /// </summary>
        Proste zmr = new Proste();
        getID zmi = new getID();
        ws_sys_procs zms = new ws_sys_procs();
        ws_emag_procs zmm = new ws_emag_procs();
        
        /// <summary>
        /// Returns the summed stock of one product code in one shop as a Product whose Quantity is
        /// the total with three decimals, or 'Błąd' (token rejected or outer exception) or 'Brak'
        /// (the query or reading its first value threw). Sign is echoed back unchanged in every
        /// case. It carries no [WebMethod] attribute, so it is reached only from other code.
        /// </summary>
        public Product MAG_StanMagazynuSklep(string user, string g, string idurzadzenia, string prodKod, string KodSKlepu, string sign)
        {
            try
            {
                // A rejected token returns before any SQL is built.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return new Product { Quantity = "Błąd", Sign = sign };
                }
                // Only rows with ID_GRPROD=0 and MAGAZYN_ID=0 are summed. The shop is found by its
                // kontrahent code; an unknown code becomes -1 through isnull, so it matches only
                // stock rows stored under ID_SKLEPU -1. CAST to decimal(19,3) fixes three
                // decimals, so a sum of 12.5 comes back as '12.500'. Grouping by PROD_ID gives one
                // row per product whose prod_kod matches.
                string zapSQL = string.Format(@"Select replace(CAST(sum(SM.ILOSC_RAZEM)  AS decimal(19,3)),'.','.') as Ilosc  FROM [STANY_MAGAZYNOWE] as SM
                        inner join  Produkty as P on P.PROD_ID = SM.PROD_ID
                        Where P.prod_kod = '{0}' and SM.ID_SKLEPU=isnull((select top 1 k.konh_id from kontrahenci as k where k.konh_kod='" + zmr.ReplaceAmrykany(KodSKlepu).Replace("'", "''") + @"'),-1)  and SM.ID_GRPROD=0 and SM.MAGAZYN_ID=0  group by P.PROD_ID", zmr.ReplaceAmrykany(prodKod).Replace("'", "''"));
                // Column names to read from the result; their order sets the order of values in
                // the returned array.
                String[] pp = { "Ilosc" };
                try
                {
                    // Any exception from SQL_Select or from reading element 0 lands in the inner
                    // catch and becomes 'Brak' instead of 'Błąd'.
                    String[] ciagDAnych = pb1.SQL_Select(user, g, idurzadzenia, zapSQL, pp);

                    return new Product { Quantity = ciagDAnych[0], Sign = sign };
                }
                catch
                {
                    return new Product { Quantity = "Brak", Sign = sign };
                }
            }
            catch (Exception ee)
            {
                // Logs the full exception text under the method's label before replying 'Błąd'.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:MAG_StanMagazynuSklep" + ee.ToString());
                return new Product { Quantity = "Błąd", Sign = sign };
            }

        }


        /// <summary>
        /// Lists, for one product, the stock total in each active shop (konh_activ not 0,
        /// kartotekakh 'KS'), ordered by shop short name. The product is matched on the column
        /// whose name pb1.Pskr() returns, not on prod_kod. The reply is the text
        /// SQL_Select_ciag_PZ_pusta builds from the konh_naz_skrot and Ilosc columns, or 'Błąd' on
        /// a rejected token or any exception.
        /// </summary>
        [WebMethod]
        public String StanMagazynuSklepow(string user, string g, string idurzadzenia, string prod_naz_skrot)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "StanMagazynuSklepow"))
                {
                    return "Błąd";
                }
                // The inner joins drop stock rows whose ID_SKLEPU has no kontrahent, and grouping
                // by short name merges shops sharing a short name into one total.
                string zapSQL = string.Format(@"Select K.konh_naz_skrot,replace(CAST(sum(SM.ILOSC_RAZEM)  AS decimal(19,3)),'.','.') as Ilosc  FROM [STANY_MAGAZYNOWE] as SM
                        inner join Produkty as P on P.PROD_ID = SM.PROD_ID
                        inner join Kontrahenci as K on K.konh_id=SM.ID_SKLEPU
                        Where P." + pb1.Pskr()+ @" = '{0}' and k.konh_activ<>0 and k.kartotekakh='KS' and SM.ID_GRPROD=0 and SM.MAGAZYN_ID=0  
                        group by K.konh_naz_skrot
                        order by K.konh_naz_skrot", zmr.ReplaceAmrykany(prod_naz_skrot).Replace("'", "''"));
                String[] pp = { "konh_naz_skrot", "Ilosc" };
                try
                {
                    String ciagDAnych = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapSQL, pp);

                    return ciagDAnych;
                }
                catch
                {
                    return "Błąd";
                }
            }
            catch (Exception ee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:MAG_StanMagazynuSklepow" + ee.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Runs the same query as StanMagazynuSklepow but keyed by prod_kod, and returns a single
        /// SklepProdukt instead of a text list. Produkt always echoes prodKod. On a rejected token
        /// or outer exception SKlep is 'Błąd'; on a query or indexing exception it is 'Brak'; Stan
        /// is empty in both cases.
        /// </summary>
        public SklepProdukt MAG_StanMagazynuSklepow(string user, string g, string idurzadzenia, string prodKod)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return new SklepProdukt { SKlep = "Błąd", Produkt = prodKod, Stan = "" };
                }
                string zapSQL = string.Format(@"Select K.konh_naz_skrot,replace(CAST(sum(SM.ILOSC_RAZEM)  AS decimal(19,3)),'.','.') as Ilosc  FROM [STANY_MAGAZYNOWE] as SM
                        inner join Produkty as P on P.PROD_ID = SM.PROD_ID
                        inner join Kontrahenci as K on K.konh_id=SM.ID_SKLEPU
                        Where P.prod_kod = '{0}' and k.konh_activ<>0 and k.kartotekakh='KS' and SM.ID_GRPROD=0 and SM.MAGAZYN_ID=0  
                        group by K.konh_naz_skrot
                        order by K.konh_naz_skrot", zmr.ReplaceAmrykany(prodKod).Replace("'", "''"));
                String[] pp = { "konh_naz_skrot", "Ilosc" };
                try
                {
                    String[] ciagDAnych = pb1.SQL_Select(user, g, idurzadzenia, zapSQL, pp);

                    // Elements 0 and 1 are read as shop short name and quantity, matching the
                    // order of pp.
                    return new SklepProdukt { SKlep = ciagDAnych[0], Produkt = prodKod, Stan =ciagDAnych[1] };
                }
                catch
                {
                    return new SklepProdukt { SKlep = "Brak", Produkt = prodKod, Stan = "" };
                }
            }
            catch (Exception ee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:MAG_StanMagazynuSklepow" + ee.ToString());
                return new SklepProdukt { SKlep = "Błąd", Produkt = prodKod, Stan = ""  };
            }

        }

        /// <summary>
        /// Converts base64 text to bytes and reads them as UTF-8; Convert.FromBase64String throws
        /// FormatException on text that is not valid base64.
        /// </summary>
        private static string Base64Decode(string base64EncodedData)
        {
            byte[] base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        [WebMethod]
        public String DodajScan(string user, string g, string idurzadzenia, string tablica, string dokID, string Opis, string Zdjecie)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "DodajScan-Błąd:";
                }
                // These entries go through the error log on every call and record the document id
                // and description before anything is inserted.
                pb1.dologuBłądIU(user, g, idurzadzenia, ":DodajScan:id:" + dokID );
                pb1.dologuBłądIU(user, g, idurzadzenia, ":DodajScan:dokID:" + dokID);
                pb1.dologuBłądIU(user, g, idurzadzenia, ":DodajScan:Opis:" + Opis);
                // The base64 alphabet has no single quote, so the doubling leaves valid base64
                // unchanged and only matters for other text.
                string Zdjecie2 = zmr.ReplaceAmrykany(Zdjecie).Replace("'", "''");
                
                // A double quote, inserted as {4} around bin so the XQuery reads
                // sql:column("bin").
                string zmienna2 = "\"";
                // The inner SELECT exposes the base64 text as column bin.
                // xs:base64Binary(sql:column("bin")) inside an XML value() call decodes it to
                // VARBINARY(MAX), which is then cast to VARCHAR(MAX) for ZDJECIE_IMG. dok_rodz_id
                // gets 14, while file name, type and direction are fixed texts. The trailing
                // SELECT returns the new identity as column index.
                string zapSQL = string.Format(@"insert into  
                    dok_zdjecia (dok_rodz_id,dok_ID,ZDJECIE_NAZWAPLIKU,ZDJECIE_RODZAJ,ZDJECIE_komentarz,ZDJECIE_kierunek,ZDJECIE_IMG) 
                    values('{0}','{1}','Scan eMagSurowce','JPG','{2}','SCAN'
                        ,(SELECT 
                                  CAST(
                            CAST(N'' AS XML).value(
                                'xs:base64Binary(sql:column({4}bin{4}))'
                              , 'VARBINARY(MAX)'
                            ) 
                            AS VARCHAR(MAX)
                        ) 
                                                FROM
                            (SELECT CAST('{3}' AS VARCHAR(MAX)) AS bin) AS TTTT)                    
                    ) ;  SELECT @@IDENTITY as [index]"
                 , 14, zmr.ReplaceAmrykany(dokID).Replace("'", "''"), zmr.ReplaceAmrykany(Opis).Replace("'", "''"), Zdjecie2, zmienna2);
                // Progress markers in the log before and after the query show whether it was
                // reached and whether it returned.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:DodajScan:2");
                String[] pp = { "index" };
                // The batch both inserts and selects, so it goes through SQL_Select to read the
                // index column.
                String[] ciagDAnych = pb1.SQL_Select(user, g, idurzadzenia, zapSQL, pp);
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:DodajScan:2:id:"+ dokID);
                // The 'countt:' prefix tells the caller this is a success; failure replies start
                // with 'DodajScan-Błąd:'.
                return "countt:"+ciagDAnych[0];
            }
            catch (Exception ee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:DodajScan:" + ee.ToString());
                return "DodajScan-Błąd:";
            }
        }
        /// <summary>
        /// Appends one more base64 part to ZDJECIE_IMG of the dok_zdjecia rows whose countt column
        /// equals the given value, using the same XML decoding as DodajScan. Each part is decoded
        /// on its own before concatenation, so each must be complete base64 by itself. For example,
        /// cut the full text only at multiples of 4 characters, because a cut inside a 4-character
        /// group leaves parts that cannot be decoded. Parts must arrive in order, since each call
        /// adds to the end.
        /// </summary>
        [WebMethod]
        public String DodajScanAdd(string user, string g, string idurzadzenia, string countt, string Zdjecie)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "DodajScanADD-Błąd:";
                }
                pb1.dologuBłądIU(user, g, idurzadzenia, ":DodajScanADD:countt:" + countt);
                string Zdjecie2 = zmr.ReplaceAmrykany(Zdjecie).Replace("'", "''");
                
                string zmienna2 = "\"";
                // String concatenation with + means a row whose ZDJECIE_IMG is NULL stays NULL
                // under the default CONCAT_NULL_YIELDS_NULL setting.
                string zapSQL = string.Format(@"update t set ZDJECIE_IMG=ZDJECIE_IMG+(SELECT 
                                  CAST(
                            CAST(N'' AS XML).value(
                                'xs:base64Binary(sql:column({1}bin{1}))'
                              , 'VARBINARY(MAX)'
                            ) 
                            AS VARCHAR(MAX)
                        ) 
                                                FROM
                            (SELECT CAST('{2}' AS VARCHAR(MAX)) AS bin) AS TTTT)                    
                    from dok_zdjecia as t where countt='{0}'"
                 , zmr.ReplaceAmrykany(countt).Replace("'", "''"), zmienna2, Zdjecie2);
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:DodajScanADD:2");
                // The update returns no result set, so it runs through WykonajIIN rather than a
                // select helper.
                pb1.WykonajIIN(user, g, idurzadzenia, zapSQL);
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:DodajScanADD:2:id:" + countt);
                return "DodajScanADD:ok";
            }
            catch (Exception ee)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:DodajScanADD:" + ee.ToString());
                return "DodajScanADD-Błąd:";
            }
        }


        /// <summary>
        /// Returns the distinct dates, as YYYYMMDD, that have demand rows for one warehouse, shop
        /// and production group, from today to 30 days ahead, sorted ascending. Each name is turned
        /// into an id with isnull(...,0), so an unknown or empty name filters on id 0 rather than
        /// removing the filter. The text is built by SQL_Select_ciag_PZ_pusta; 'Błąd' comes back on
        /// a rejected token or any exception.
        /// </summary>
        [WebMethod]
        public String Zwroc_Dok_OZ(string user, string g, string idurzadzenia, string Tablica, string mag, string grupa_prod, string sklep_skrot)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_Dok"))
                {
                    return "Błąd";
                }

                // Style 120 renders the date as YYYY-MM-DD hh:mi:ss. The first 10 characters with
                // the dashes removed give YYYYMMDD, the form the Zwroc_Dok_poz_* methods accept as
                // DataYYYYMMDD.
                string zapSQL = "Select distinct replace(substring(convert(nvarchar,t.data,120),1,10),'-','') as dane";
                zapSQL = zapSQL + string.Format(@" from zapotrzebowanie_zamowienia as t ", zmr.ReplaceAmrykany(Tablica));

                // where 1=1 lets every later filter start with ' and '.
                zapSQL = zapSQL + string.Format(" where 1=1 ");

                zapSQL = zapSQL + string.Format(" and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{0}'),0) ",
                        zmr.ReplaceAmrykany(mag).Replace("'", "''"));
                zapSQL = zapSQL + string.Format(" and sklep_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{0}'),0)",
                       zmr.ReplaceAmrykany(sklep_skrot).Replace("'", "''"));

                zapSQL = zapSQL + string.Format(" and id_grprod=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{0}'),0)",
                 zmr.ReplaceAmrykany(grupa_prod).Replace("'", "''"));

                // zmr.Dat receives the column name and both bounds and returns the date condition
                // that is appended here.
                zapSQL = zapSQL + " and "
               + zmr.Dat(user, g, idurzadzenia, DateTime.Today, "DATA",
                            DateTime.Today.AddDays(30));

                zapSQL = zapSQL + string.Format(" ORDER BY replace(substring(convert(nvarchar,t.data,120),1,10),'-','') ASC");
                String[] pp = { "dane" };

                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapSQL, pp);
            }
            catch (Exception ee)
            {

                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Zwroc_Dok:" + ee.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns per-product demand lines for one warehouse, shop, production group and day, as
        /// text that SQL_SelectStr_pusta joins with the separators '#' and '!@$!'. With trybpr
        /// 'całośćall', every product with prod_on not 0 and rodzaj 'S' is listed, including those
        /// without demand rows. Any other value lists only existing demand rows. A date not in
        /// yyyyMMdd form, or a null trybpr, throws and the reply is 'Błąd'.
        /// </summary>
        [WebMethod]
        public String Zwroc_Dok_poz_OZAso(string user, string g, string idurzadzenia, string Tablica, string mag, string grupa_prod, string sklep_skrot, string DataYYYYMMDD, string trybpr)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_Dok_poz_OZ"))
                {
                    return "Błąd";
                }
                string zapSQL;
                string[] pp;

                if (trybpr.Equals("całośćall"))
                {
                    // In full-list mode each of the three values is a correlated subquery summing
                    // one column over that day's matching rows. A product with no rows gets NULL,
                    // and a product with two rows of ilosc 2 and 3 gets '5.000'.
                    zapSQL = string.Format(@"Select p." + pb1.Pskr()+" as nazwa");
                    zapSQL = zapSQL + string.Format(@",(select replace(CAST(sum(t.ilosc)    AS decimal(19,3)),'.','.') from zapotrzebowanie_zamowienia as t ");
                    zapSQL = zapSQL + string.Format(" where p.prod_id=t.prod_id ");
                    zapSQL = zapSQL + string.Format(" and t.magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{0}'),0) ",
                        zmr.ReplaceAmrykany(mag).Replace("'", "''"));
                    zapSQL = zapSQL + string.Format(" and t.sklep_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{0}'),0)",
                           zmr.ReplaceAmrykany(sklep_skrot).Replace("'", "''"));

                    zapSQL = zapSQL + string.Format(" and t.id_grprod=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{0}'),0)",
                     zmr.ReplaceAmrykany(grupa_prod).Replace("'", "''"));

                    // ParseExact with the invariant culture accepts only eight digits in year,
                    // month, day order. The resulting midnight date is passed as both bounds,
                    // which limits the condition to that one day.
                    DateTime d = DateTime.ParseExact(DataYYYYMMDD, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                    zapSQL = zapSQL + " and "
                   + zmr.Dat(user, g, idurzadzenia, d.Date, "DATA",
                                d.Date);
                    zapSQL = zapSQL + " ) as ilosc";

                    zapSQL = zapSQL + string.Format(@",(select replace(CAST(sum(t.pojopakwania)    AS decimal(19,3)),'.','.') from zapotrzebowanie_zamowienia as t ");
                    zapSQL = zapSQL + string.Format(" where P.PROD_ID = t.PROD_ID ");
                    zapSQL = zapSQL + string.Format(" and t.magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{0}'),0) ",
                        zmr.ReplaceAmrykany(mag).Replace("'", "''"));
                    zapSQL = zapSQL + string.Format(" and t.sklep_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{0}'),0)",
                           zmr.ReplaceAmrykany(sklep_skrot).Replace("'", "''"));

                    zapSQL = zapSQL + string.Format(" and t.id_grprod=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{0}'),0)",
                     zmr.ReplaceAmrykany(grupa_prod).Replace("'", "''"));
                    zapSQL = zapSQL + " and "
                   + zmr.Dat(user, g, idurzadzenia, d.Date, "DATA",
                                d.Date);
                    zapSQL = zapSQL + " ) as pojopakwania";

                    zapSQL = zapSQL + string.Format(@",(select replace(CAST(sum(t.Iloscmag)    AS decimal(19,3)),'.','.') from zapotrzebowanie_zamowienia as t ");
                    zapSQL = zapSQL + string.Format(" where P.PROD_ID = t.PROD_ID  ");
                    zapSQL = zapSQL + string.Format(" and t.magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{0}'),0) ",
                        zmr.ReplaceAmrykany(mag).Replace("'", "''"));
                    zapSQL = zapSQL + string.Format(" and t.sklep_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{0}'),0)",
                           zmr.ReplaceAmrykany(sklep_skrot).Replace("'", "''"));

                    zapSQL = zapSQL + string.Format(" and t.id_grprod=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{0}'),0)",
                     zmr.ReplaceAmrykany(grupa_prod).Replace("'", "''"));
                    zapSQL = zapSQL + " and "
                   + zmr.Dat(user, g, idurzadzenia, d.Date, "DATA",
                                d.Date);
                    zapSQL = zapSQL + " ) as Iloscmag";


                    // Products drive this query, so the row count equals the number of active
                    // products of kind 'S', not the number of demand rows.
                    zapSQL = zapSQL + string.Format(" from Produkty as P ");
                    zapSQL = zapSQL + string.Format(" where prod_on<>0 and rodzaj='S' ");
                    zapSQL = zapSQL + string.Format(" ORDER BY " + pb1.Pskr()+" ASC");
                }
                else
                {
                    // In row mode the inner join yields one line per demand row, so two rows for
                    // the same product appear as two lines with unsummed values.
                    zapSQL = string.Format(@"Select p." + pb1.Pskr()+" as nazwa");
                    zapSQL = zapSQL + string.Format(",replace(CAST((t.ilosc)    AS decimal(19,3)),'.','.') as ilosc");
                    zapSQL = zapSQL + string.Format(",replace(CAST((t.pojopakwania)  AS decimal(19,3)),'.','.') as pojopakwania");
                    zapSQL = zapSQL + string.Format(",replace(CAST((t.Iloscmag)  AS decimal(19,3)),'.','.') as Iloscmag");

                    zapSQL = zapSQL + string.Format(@" from zapotrzebowanie_zamowienia as t ", zmr.ReplaceAmrykany(Tablica));
                    zapSQL = zapSQL + string.Format(@" inner join  Produkty as P on P.PROD_ID = t.PROD_ID");
                    zapSQL = zapSQL + string.Format(@" where 1=1 ");
                    zapSQL = zapSQL + string.Format(" and t.magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{0}'),0) ",
                        zmr.ReplaceAmrykany(mag).Replace("'", "''"));
                    zapSQL = zapSQL + string.Format(" and t.sklep_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{0}'),0)",
                           zmr.ReplaceAmrykany(sklep_skrot).Replace("'", "''"));

                    zapSQL = zapSQL + string.Format(" and t.id_grprod=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{0}'),0)",
                     zmr.ReplaceAmrykany(grupa_prod).Replace("'", "''"));
                    DateTime d = DateTime.ParseExact(DataYYYYMMDD, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                    zapSQL = zapSQL + " and "
                   + zmr.Dat(user, g, idurzadzenia,d.Date, "DATA",
                                d.Date);
                    zapSQL = zapSQL + string.Format(" ORDER BY " + pb1.Pskr()+" ASC");
                    }

                   // Both branches produce the same four columns in the same order, so callers
                   // parse either mode the same way.
                   pp = new String[] { "nazwa", "ilosc", "pojopakwania", "Iloscmag" };

                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zapSQL, pp, "#", "!@$!");


                
            }
            catch (Exception ee)
            {

                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_Dok_poz_OZ:" + ee.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Inserts or updates one demand line, keyed by warehouse, shop, production group, product
        /// and day, inside a transaction on its own connection. Text values go in as parameters, so
        /// they skip ReplaceAmrykany and quote doubling. Replies 'ok' after commit, or 'Błąd' after
        /// logging when the token is rejected, a value cannot be parsed or the MERGE fails.
        /// </summary>
        [WebMethod]
        public String Zwroc_Dok_poz_OZAso_Zmien(string user, string g, string idurzadzenia, string Tablica, string mag, string grupa_prod, string sklep_skrot, string DataYYYYMMDD,string prod_naz_skrot, string Ilosc, string IloscSzt)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_Dok_poz_OZ"))
                {
                    return "Błąd";
                }

                

                using (SqlConnection con = new SqlConnection(pb1.polonczenie_bazadanych))
                {
                    con.Open();
                    using (SqlTransaction transaction = con.BeginTransaction())
                    {
                        try
                        {
                            // Names resolve to ids through isnull(...,0), so an unknown product
                            // name writes or updates a row with prod_id 0. Target.data must equal
                            // the parameter exactly, and the parameter is midnight of the given
                            // day, so only rows stored at midnight match. WHEN MATCHED changes
                            // only ilosc and iloscmag and leaves pojopakwania as it was; the
                            // insert branch does not set pojopakwania.
                            using (SqlCommand cmd = new SqlCommand(@"
                          MERGE INTO zapotrzebowanie_zamowienia AS Target
                          USING (
                              SELECT 
                                  ISNULL((SELECT TOP 1 mag_id FROM s_magazyny WHERE nazwa = @nazwa_magazynu), 0) AS magazyn_id,
                                  ISNULL((SELECT TOP 1 KONH_ID FROM KONTRAHENCI WHERE KONH_NAZ_SKROT <> '' AND KONH_NAZ_SKROT = @sklep_skrot), 0) AS sklep_id,
                                  ISNULL((SELECT TOP 1 id_grprod FROM s_grupy_produkcyjne WHERE Grupa_w_Zam = @grupa_prod), 0) AS id_grprod,
                                  ISNULL((SELECT TOP 1 prod_id FROM produkty WHERE " + pb1.Pskr()+"<>'' and "+ pb1.Pskr()+ @" = @pns), 0) AS prod_id,
                                  @data AS data,
                                  @ilosc AS ilosc,
                                  @iloscmag AS iloscmag
                          ) AS Source
                          ON Target.magazyn_id = Source.magazyn_id AND
                             Target.sklep_id = Source.sklep_id AND
                             Target.id_grprod = Source.id_grprod AND
                             Target.prod_id = Source.prod_id AND
                             Target.data = Source.data
                          WHEN MATCHED THEN
                              UPDATE SET ilosc = Source.ilosc,iloscmag = Source.iloscMag
                          WHEN NOT MATCHED THEN
                              INSERT (magazyn_id, sklep_id, id_grprod, prod_id, data, ilosc, iloscmag)
                              VALUES (Source.magazyn_id, Source.sklep_id, Source.id_grprod, Source.prod_id, Source.data, Source.ilosc,Source.iloscmag);
                          ", con, transaction))
                            {
                                // With Size 100 set on these NVarChar parameters, SqlParameter
                                // truncates longer values to 100 characters.
                                cmd.Parameters.Add("@nazwa_magazynu", SqlDbType.NVarChar, 100).Value = mag;
                                cmd.Parameters.Add("@sklep_skrot", SqlDbType.NVarChar, 100).Value = sklep_skrot;
                                cmd.Parameters.Add("@grupa_prod", SqlDbType.NVarChar, 100).Value = grupa_prod;
                                cmd.Parameters.Add("@pns", SqlDbType.NVarChar, 100).Value = prod_naz_skrot;
                                // Only yyyyMMdd is accepted here; a bad date throws inside the
                                // try, rolls back and ends as 'Błąd'.
                                DateTime d = DateTime.ParseExact(DataYYYYMMDD, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                                cmd.Parameters.Add("@data", SqlDbType.DateTime).Value = d;

                                int iloscmag;
                                // The Ilosc argument feeds the iloscmag column, while IloscSzt
                                // below feeds ilosc. int.TryParse rejects fractions such as '2.5'
                                // and values outside the Int32 range, so such input stops the call
                                // before the MERGE runs.
                                if (!int.TryParse(Ilosc, out iloscmag))
                                {
                                    throw new ArgumentException("Niepoprawny format ilości. Oczekiwano liczby całkowitej jako string.");
                                }
                                cmd.Parameters.Add("@iloscmag", SqlDbType.Int).Value = iloscmag;


                                int ilosc;
                                if (!int.TryParse(IloscSzt, out ilosc))
                                {
                                    throw new ArgumentException("Niepoprawny format ilości. Oczekiwano liczby całkowitej jako string.");
                                }
                                cmd.Parameters.Add("@ilosc", SqlDbType.Int).Value = ilosc;
                                
                                // Logs the statement text only; parameter values are not part of
                                // CommandText.
                                pb1.dologuIU(user, g, idurzadzenia, "Zwroc_Dok_poz_OZAso_Zmien:"+ cmd.CommandText);
                                cmd.ExecuteNonQuery();
                            }

                            transaction.Commit();

                            return "ok";
                        }
                        catch (Exception ex)
                        {
                            // Rollback undoes the MERGE if it ran. The wrapping
                            // ApplicationException is caught by the outer handler, which logs it
                            // and replies 'Błąd', so it never reaches the caller.
                            transaction.Rollback();
                            throw new ApplicationException("Błąd podczas dodawania lub aktualizacji rekordu.", ex);
                        }
                    }
                }


            }
            catch (Exception ee)
            {

                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_Dok_poz_OZ:" + ee.ToString());
                return "Błąd";
            }
        }



        /// <summary>
        /// Runs the same query as the row mode of Zwroc_Dok_poz_OZAso, but SQL_Select_ciag_PZ_pusta
        /// builds the reply instead of the separator-based builder, and the date may be given as
        /// yyyyMMdd or yyyy-MM-dd.
        /// </summary>
        [WebMethod]
        public String Zwroc_Dok_poz_OZ(string user, string g, string idurzadzenia, string Tablica, string mag, string grupa_prod, string sklep_skrot, string DataYYYYMMDD)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_Dok_poz_OZ"))
                {
                    return "Błąd";
                }
                string zapSQL;
                zapSQL = string.Format(@"Select p." + pb1.Pskr()+" as nazwa");
                    zapSQL = zapSQL + string.Format(",replace(CAST((t.ilosc)    AS decimal(19,3)),'.','.') as ilosc");
                    zapSQL = zapSQL + string.Format(",replace(CAST((t.pojopakwania)  AS decimal(19,3)),'.','.') as pojopakwania");
                    zapSQL = zapSQL + string.Format(",replace(CAST((t.Iloscmag)  AS decimal(19,3)),'.','.') as Iloscmag");

                    zapSQL = zapSQL + string.Format(@" from zapotrzebowanie_zamowienia as t ", zmr.ReplaceAmrykany(Tablica));
                    zapSQL = zapSQL + string.Format(@" inner join  Produkty as P on P.PROD_ID = t.PROD_ID");
                    zapSQL = zapSQL + string.Format(@" where 1=1 ");
                    zapSQL = zapSQL + string.Format(" and t.magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{0}'),0) ",
                        zmr.ReplaceAmrykany(mag).Replace("'", "''"));
                    zapSQL = zapSQL + string.Format(" and t.sklep_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{0}'),0)",
                           zmr.ReplaceAmrykany(sklep_skrot).Replace("'", "''"));

                    zapSQL = zapSQL + string.Format(" and t.id_grprod=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{0}'),0)",
                     zmr.ReplaceAmrykany(grupa_prod).Replace("'", "''"));
                    // With a format array, ParseExact accepts either eight digits or dashed
                    // year-month-day, and both give the same midnight date; anything else throws
                    // and the reply is 'Błąd'.
                    DateTime d = DateTime.ParseExact(DataYYYYMMDD, new[] { "yyyyMMdd", "yyyy-MM-dd" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
                    zapSQL = zapSQL + " and "
                   + zmr.Dat(user, g, idurzadzenia,d.Date, "DATA",
                                d.Date);
                    zapSQL = zapSQL + string.Format(" ORDER BY " + pb1.Pskr()+" ASC");
                    String[] pp = { "nazwa", "ilosc", "pojopakwania", "Iloscmag" };

                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapSQL, pp);


                
            }
            catch (Exception ee)
            {

                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_Dok_poz_OZ:" + ee.ToString());
                return "Błąd";
            }
        }
    }
}
