/*
 * Serves handheld devices: it looks up products by EAN, adds new products, and creates warehouse
 * document headers. Each internal method first checks the (user, g, idurzadzenia) triple with
 * pb1.IsTokenOkIU, builds SQL text with string.Format, runs it through pb1, and logs through
 * pb1.dologuIU or pb1.dologuBłądIU. Document creation picks an INSERT template by table name
 * (DOK_PZ/DOK_ZAK, DOK_MMZ, DOK_PRS, DOK_PZS, or any other), takes its numbering expressions from
 * zmi, then reads back the newest DDOUT_ID that the same user wrote. The public web methods only
 * fix the document date and pass the call on. Every result is a plain string: an id, a status
 * word, pb1's own result text, or "Błąd" on failure.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Linq;
using System.Web.Services;
using System.Web.Configuration;
using System.Web.Services.Protocols;

namespace welrotix
{
    /// <summary>
    /// / Używany jest do komunikacji z telefonami komórkowymi.
    /// </summary>
    public partial class ws_emag : System.Web.Services.WebService
    {
        /// <summary>
        /// Inserts one row into Produkty for a scanned EAN and returns "Produkt dodany" on success.
        /// Otherwise it returns whatever pb1.WykonajIIN_pusta reported, or "Błąd" if the token
        /// check fails or an exception is thrown.
        /// </summary>
        public string wew_Dodaj_nowy_produkt_do_bazy_EAN(string user, string g, string idurzadzenia
            , string vat, string nazwa, string jednostka, string EAN, string Nazwa_Skrocona)
        
        {
            // The token check sits inside this try, so an exception thrown while validating is
            // also logged and turned into "Błąd".
            try
            {
                // A rejected token returns "Błąd" straight away, without writing a log entry.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {return "Błąd";}

                // The new Prod_Numer_ID is computed in SQL as the current maximum plus one, and
                // isnull makes it 1 on an empty table: a maximum of 41 gives 42. The EAN has
                // trailing carriage returns and line feeds removed, since scanners may append
                // them. Every value goes through zmr.ReplaceAmrykany before it is quoted.
                string sql = string.Format(@"Insert into Produkty(Prod_Numer_ID,STVAT_ID,PROD_JED,PROD_NAZWA_ID,PROD_KOD_EAN,PROD_KOD) Values(isnull((Select max(prod_numer_id) from Produkty),0)+1,'{0}','{1}','{2}','{3}','{4}')"
                    , zmr.ReplaceAmrykany(vat)
                    , zmr.ReplaceAmrykany(jednostka)
                    , zmr.ReplaceAmrykany(nazwa)
                    , zmr.ReplaceAmrykany(EAN.TrimEnd('\r', '\n'))
                    , zmr.ReplaceAmrykany(Nazwa_Skrocona)
                    );
                // pb1.WykonajIIN_pusta signals success with the exact text "wykonano". Any other
                // text passes through unchanged to the caller.
                string wynik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, sql);
                // Only the exact success word is rewritten to the message shown on the device.
                if (wynik.Equals("wykonano"))
                { wynik = "Produkt dodany"; }

                return wynik;
            }
            catch (Exception e)
            {
                // The method name is placed in the log entry so this failure can be told apart
                // from the other methods that share the same log.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_nowy_produkt_do_bazy_EAN:" + e.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Resolves a scanned EAN to a product name, product id and batch id, as one string built
        /// by pb1.SQL_Select_ciag. The Produkty table is searched first, then the batch table. The
        /// method returns "Brak" when neither search finds a match and "Błąd" on a token or
        /// execution failure.
        /// </summary>
        public string wew_Nazawa_Produktu_Po_EAN_Pocket(string user, string g, string idurzadzenia, string EAN)
        {
            // Exceptions from either query or from logging all end in the catch below.
            try
            {
                // An invalid token returns "Błąd" before any query runs.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {return "Błąd";}

                //Na początek sprawdzamy z tabelki produkty
                string sql00 = string.Format(@"Select top 1 PROD_NAZWA_ID,PROD_ID,0 as id_parti from PRODUKTY where prod_kod_ean like '{0}'", zmr.ReplaceAmrykany(EAN.TrimEnd('\r', '\n')));
                // The query above matches with LIKE, so an EAN containing % or _ is treated as a
                // pattern. The constant 0 fills the id_parti column, which gives a product-table
                // hit the same three-field layout as a batch hit.
                string[] c00 = new string[] { "PROD_NAZWA_ID", "PROD_ID", "id_parti" };
                // An empty string from SQL_Select_ciag means no product matched. That empty result
                // is what triggers the batch search below.
                string Wynik00 = pb1.SQL_Select_ciag(user, g, idurzadzenia, sql00, c00);
                // The raw result is logged even when it is empty, so a miss in the first search
                // still leaves a trace.
                pb1.dologuIU(user, g, idurzadzenia, "prod:" + Wynik00);
                // A hit in Produkty wins, and the batch table is never consulted in that case.
                if (Wynik00 != "") { return Wynik00; }

                // The batch table name comes from pb1.Spartie(). KODEan may hold one code or a
                // comma-separated list. Wrapping both sides in commas matches whole entries only:
                // for KODEan "111,222", the text ",111,222," contains ",222," but not ",22,". The
                // product name is fetched by a subquery on PROD_ID, and ordering by id_parti
                // descending picks the highest batch id.
                string sql = string.Format(@"SELECT top 1 id_parti,prod_id,Numer_parti,POJEMNOSC_OPAKOWNIA,Konh_id,Termin_waznosci,(Select TOP 1 PROD_NAZWA_ID from PRODUKTY where PRODUKTY.PROD_ID=s_partie.prod_id) as PROD_NAZWA_ID FROM " + pb1.Spartie() + @" as s_partie 
                    where (KODEan='{0}' or CHARINDEX (',{0},',','+KODEan+',')>0 ) 
                    order by id_parti desc", zmr.ReplaceAmrykany(EAN.TrimEnd('\r', '\n')));
                // The fields are requested in the same order as the first query (name, product id,
                // batch id), so the device parses both results the same way.
                string[] c = new string[] { "PROD_NAZWA_ID", "prod_id", "id_parti" };
                string Wynik = pb1.SQL_Select_ciag(user, g, idurzadzenia, sql, c);
                pb1.dologuIU(user, g, idurzadzenia, "prod:" + Wynik);
                // A non-empty result from the batch search is returned as is.
                if (Wynik != "") { return Wynik; }

                // "Brak" is the not-found answer, kept apart from "Błąd" so the device can tell a
                // miss from a failure.
                return "Brak";
            }
            catch (Exception e)
            {
                // The log entry names this lookup so failures can be traced to it.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Nazawa_Produktu_Po_EAN_Pocket:" + e.ToString());
                return "Błąd"; }
        }

        /// <summary>
        /// dokumenty na podstawie konh_naz_skrot
        /// </summary>
        [WebMethod]
        public string Dodaj_DOK_konh_naz_skrot(string user, string g, string idurzadzenia, string Tablica, string kon_naz_skrot, string Magazyn
            , string NaMagazyn, string Sklep, string GrupaProd, string NaGrupaProd, string Status,string LiniaNazwa, string id_dok_zalezny,string Tryb)
        {
            // The document date is today's date with no time part. It is passed to zmm as a
            // DateTime, not as SQL text.
            DateTime Dzien = DateTime.Today;
            // This variant has no separate target-shop parameter, so the target shop is set to the
            // source shop.
            Dzien = Dzien.Date; string NaSklep = Sklep;
            // The work is done by zmm.wew_Dodaj_DOK_konh_naz_skrot. The constant arguments after
            // the date are the same in both variants in this file, and the returned string reaches
            // the device unchanged.
            return zmm.wew_Dodaj_DOK_konh_naz_skrot(user, g, idurzadzenia, Tablica, kon_naz_skrot, Magazyn
            , NaMagazyn, Sklep, NaSklep, GrupaProd,NaGrupaProd, Status,LiniaNazwa, id_dok_zalezny, Dzien,"1","0",false,"","", Tryb,"");
        }

            /// <summary>
            /// Dodaj_DOK_konh_naz_skrot2
            /// </summary>
        [WebMethod]
        public string Dodaj_DOK_konh_naz_skrot2(string user, string g, string idurzadzenia, string Tablica, string kon_naz_skrot, string Magazyn
            , string NaMagazyn, string Sklep, string NaSklep, string GrupaProd, string NaGrupaProd, string Status, string LiniaNazwa,string id_dok_zalezny,string Tryb)
        {
            // Same as the method above, except the caller supplies NaSklep instead of having it
            // copied from Sklep.
            DateTime Dzien = DateTime.Today;
            Dzien = Dzien.Date;
            // The call passes the same fixed trailing arguments as Dodaj_DOK_konh_naz_skrot, so
            // the two variants differ only in NaSklep.
            return zmm.wew_Dodaj_DOK_konh_naz_skrot(user, g, idurzadzenia, Tablica, kon_naz_skrot, Magazyn
            , NaMagazyn, Sklep, NaSklep, GrupaProd, NaGrupaProd, Status, LiniaNazwa, id_dok_zalezny, Dzien, "1", "0", false,"","", Tryb,"");
        }

        /// <summary>
        /// /Dodaj_DOK_data_wczorajsza_konh_naz_skrot
        /// </summary>
        [WebMethod]
        public string Dodaj_DOK_data_wczorajsza_konh_naz_skrot(string user, string g, string idurzadzenia, string Tablica, string kon_naz_skrot, string Magazyn
            , string NaMagazyn, string Sklep, string GrupaProd, string Status,string LiniaNazwa,string id_dok_zalezny)
        {
            // Uses DateTime.Now instead of Today. The .Date call strips the time before the day is
            // subtracted.
            DateTime Dzien = DateTime.Now;
            // Subtracting one day from midnight gives yesterday at midnight, which becomes the
            // document date in every branch of the internal method.
            Dzien = Dzien.Date; Dzien = Dzien.AddDays(-1);

            // This delegates to the dated internal method in this file, not to zmm.
            return wew_Dodaj_DOK_data_konh_naz_skrot(user, g, idurzadzenia, Tablica, kon_naz_skrot, Magazyn
            , NaMagazyn, Sklep, GrupaProd, Status, LiniaNazwa, id_dok_zalezny, Dzien);
        }

        /// <summary>
        /// Inserts one document header into the table named by Tablica, dated Dzien, with the
        /// contractor found by short name. It returns the new DDOUT_ID as a string, pb1's result
        /// text if the insert did not report "wykonano", or "Błąd".
        /// </summary>
        public string wew_Dodaj_DOK_data_konh_naz_skrot(string user, string g, string idurzadzenia, string Tablica, string kon_naz_skrot, string Magazyn
            , string NaMagazyn, string Sklep, string GrupaProd, string Status, string LiniaNazwa, string id_dok_zalezny, DateTime Dzien)
        {
            // The token check runs before the try and also receives the operation name. An
            // exception thrown here is not caught by this method.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Dodaj_DOK_data_konh_naz_skrot")) { return "Błąd"; }
            try
            {
                // The contractor short name is logged on entry so each request can be matched to
                // the document it creates.
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_data_konh_naz_skrot:" + kon_naz_skrot);

                if (Status.Equals("")) { Status = "1"; }

                // Whatever the caller sent, and whatever the empty-value default above produced,
                // every document created here is stored with status "0".
                Status = "0";

                string NrDok = "";
                // NumerStr and SufixStr are SQL expressions, not plain values. They are placed
                // unquoted into num_ndok and DDOUT_NUMER, so the numbering is computed inside the
                // INSERT itself. Both are built from the same table, contractor, warehouse, group
                // and shop arguments.
                string NumerStr = zmi.Get_Sql_numndok(user, g, idurzadzenia, Tablica, kon_naz_skrot, Magazyn, GrupaProd,Sklep,"","0",zmi.typnum(),"","");
                string SufixStr = zmi.Get_Sql_numerstr(user, g, idurzadzenia, Tablica, kon_naz_skrot, Magazyn, GrupaProd, Sklep,"", "0", zmi.typnum(),"","");

                // The document kind is another SQL fragment, and only the DOK_PZ/DOK_ZAK template
                // uses it.
                string RodzDok = zmi.Get_Sql_rodzdok(Tablica);

                // The production line name is joined onto the number expression with SQL
                // concatenation. For a line named L1, the expression becomes SufixStr+'/L1', so
                // the stored number ends in "/L1".
                if (LiniaNazwa != "") { SufixStr = SufixStr + "+'/" + zmr.ReplaceAmrykany(LiniaNazwa) + "'"; }

                // The final number expression is logged because it is the most intricate part of
                // the generated INSERT.
                pb1.dologuIU(user, g, idurzadzenia, SufixStr);

                string Wynik; 
                    // The branch is chosen case-insensitively by table name, and each branch fills
                    // a different column set. Purchase and receipt tables also store a warehouse
                    // date (data_mag) and the document kind.
                    if (Tablica.ToUpper().Equals("DOK_PZ") || Tablica.ToUpper().Equals("DOK_ZAK"))
                    {
                        // {9} is a SQL date literal built from Dzien. The contractor lookup skips
                        // empty short names, so a blank kon_naz_skrot yields KONH_ID 0 rather than
                        // a contractor with no short name. Each name lookup falls back to 0
                        // through isnull when nothing matches. FAKOUT_WYST records the user, and
                        // the read-back below depends on it.
                        NrDok = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,data_mag,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST,RodzDok
                              ,id_sklepu,id_grprod
) 
                                        Values(
                                         {9}
                                        ,{9}
                                        ,{9}
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,{4}
                                        ,{10}
                                        ,'{8}'
                                        ,{11}
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{12}'),0)
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{13}'), 0)
                                        )"
                            , zmr.ReplaceAmrykany(kon_naz_skrot)
                            , Dzien.Month.ToString()
                            , Dzien.Year.ToString()
                            , zmr.ReplaceAmrykany(Tablica)
                            , SufixStr
                            , zmr.ReplaceAmrykany(Status)
                            , zmr.ReplaceAmrykany(NaMagazyn)
                            , zmr.ReplaceAmrykany(Magazyn)
                            , user
                            , "convert(date,'" + Dzien.ToString("dd-MM-yyyy") + "',105)"
                            , NumerStr
                            , RodzDok
                            , zmr.ReplaceAmrykany(Sklep)
                            , zmr.ReplaceAmrykany(GrupaProd)
                            );

                        

                       
                    }
                    else if (Tablica.ToUpper().Equals("DOK_MMZ"))
                    {
                        // Transfer documents also store a target warehouse (na_id_Magazynu),
                        // looked up by the name in NaMagazyn. The empty argument at index 11 is
                        // not referenced by this template.
                        NrDok = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,na_id_Magazynu,FAKOUT_WYST
                              ,id_sklepu,id_grprod
) 
                                        Values(
                                        {9}
                                        ,{9}
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,{4}
                                        ,{10}
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{6}'),0)
                                        ,'{8}'
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{12}'),0)
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{13}'), 0)
                                        )"
                            , zmr.ReplaceAmrykany(kon_naz_skrot)
                            , Dzien.Month.ToString()
                            , Dzien.Year.ToString()
                            , zmr.ReplaceAmrykany(Tablica)
                            , SufixStr
                            , zmr.ReplaceAmrykany(Status)
                            , zmr.ReplaceAmrykany(NaMagazyn)
                            , zmr.ReplaceAmrykany(Magazyn)
                            , zmr.ReplaceAmrykany(user)
                            , "convert(date,'" + Dzien.ToString("dd-MM-yyyy") + "',105)"
                            , NumerStr
                            , ""
                            , zmr.ReplaceAmrykany(Sklep), zmr.ReplaceAmrykany(GrupaProd)
                            );

                    }
                    else if (Tablica.ToUpper().Equals("DOK_PRS"))
                    {
                        // An empty dependent-document id is stored as "0" rather than as an empty
                        // string.
                        if (id_dok_zalezny.Equals("")) { id_dok_zalezny = "0"; }
                        // Production-side documents also store the production line, resolved by
                        // name to id_lini or 0. They also store the dependent document id in
                        // id_dok_pzs. The date moves to {11} and the number to {12}, because the
                        // line and dependent id take {8} and {9}.
                        NrDok = string.Format(@"
                                        Insert into [{3}]   (DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,na_id_Magazynu,id_lini,id_dok_pzs,FAKOUT_WYST
                                    ,id_sklepu,id_grprod
                                    ) 
                                        Values(
                                        {11}
                                        ,{11}
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,{4}
                                        ,{12}
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{6}'),0)
                                        ,ISNULL((select top 1 l.id_lini from s_linieprodukcyjne as l where l.nazwa='{8}'),0)
                                        ,'{9}'
                                        ,'{10}'
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{13}'),0)
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{14}'), 0)
                                        )"
                            , zmr.ReplaceAmrykany(kon_naz_skrot)
                            , Dzien.Month.ToString()
                            , Dzien.Year.ToString()
                            , zmr.ReplaceAmrykany(Tablica)
                            , SufixStr
                            , zmr.ReplaceAmrykany(Status)
                            , zmr.ReplaceAmrykany(NaMagazyn)
                            , zmr.ReplaceAmrykany(Magazyn)
                            , zmr.ReplaceAmrykany(LiniaNazwa)
                            , zmr.ReplaceAmrykany(id_dok_zalezny)
                            , zmr.ReplaceAmrykany(user)
                            , "convert(date,'" + Dzien.ToString("dd-MM-yyyy") + "',105)"
                            , NumerStr
                            ,zmr.ReplaceAmrykany(Sklep),zmr.ReplaceAmrykany(GrupaProd)
                            );

                        

                        
                    }
                    else if (Tablica.ToUpper().Equals("DOK_PZS"))
                    {
                        // The same empty-to-"0" rule as in the DOK_PRS branch applies to the
                        // dependent document id.
                        if (id_dok_zalezny.Equals("")) { id_dok_zalezny = "0"; }
                        // This mirrors the DOK_PRS template, but the dependent document id goes
                        // into id_dok_prs instead of id_dok_pzs.
                        NrDok = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,na_id_Magazynu,id_lini,id_dok_prs,FAKOUT_WYST
                              ,id_sklepu,id_grprod
)

                                        Values(
                                        {11}
                                        , {11}
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,{4}
                                        ,{12}
                                         ,isnull((select top 1 mag_id from s_magazyny where nazwa='{6}'),0)
                                        ,ISNULL((select top 1 l.id_lini from s_linieprodukcyjne as l where l.nazwa='{8}'),0)
                                        ,'{9}'
                                        ,'{10}'
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{13}'),0)
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{14}'), 0)
                                        )"
                            , zmr.ReplaceAmrykany(kon_naz_skrot)
                            , Dzien.Month.ToString(), Dzien.Year.ToString()
                            , zmr.ReplaceAmrykany(Tablica)
                            , SufixStr
                            , zmr.ReplaceAmrykany(Status)
                            , zmr.ReplaceAmrykany(NaMagazyn)
                            , zmr.ReplaceAmrykany(Magazyn)
                            , zmr.ReplaceAmrykany(LiniaNazwa)
                            , zmr.ReplaceAmrykany(id_dok_zalezny)
                            , zmr.ReplaceAmrykany(user)
                            , "convert(date,'" + Dzien.ToString("dd-MM-yyyy") + "',105)"
                            , NumerStr
                            , zmr.ReplaceAmrykany(Sklep), zmr.ReplaceAmrykany(GrupaProd)
                            );
                        
                    }
                    else
                    {
                        // For any other table, zmi.Get_smz_id gives a value for smz_id, derived
                        // from the contractor short name. It is placed unquoted into the INSERT as
                        // {13}, so it must already be valid SQL.
                        string tlk3 = zmi.Get_smz_id(user, g, idurzadzenia, kon_naz_skrot, "0","0");
                // Only this branch doubles any closing bracket in the table name before it goes
                // inside [ ].
                NrDok = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST
                              ,id_sklepu,id_grprod,smz_id
) 
                                        Values(
                                        {9}
                                        ,{9}
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,{4}
                                        ,{10}
                                        ,'{8}'
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{11}'),0)
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{12}'), 0)
                                ,{13}
                                        )"
                            , zmr.ReplaceAmrykany(kon_naz_skrot)
                            , Dzien.Month.ToString(), Dzien.Year.ToString()
                            , zmr.ReplaceAmrykany(Tablica).Replace("]", "]]")
                            , SufixStr
                            , zmr.ReplaceAmrykany(Status)
                            , zmr.ReplaceAmrykany(NaMagazyn)
                            , zmr.ReplaceAmrykany(Magazyn)
                            , zmr.ReplaceAmrykany(user)
                            , "convert(date,'" + Dzien.ToString("dd-MM-yyyy") + "',105)"
                            , NumerStr
                            , zmr.ReplaceAmrykany(Sklep)
                            , zmr.ReplaceAmrykany(GrupaProd)
                            , tlk3
                            );
                    }

                    // The single INSERT runs through pb1. Nothing further is read unless it
                    // reports "wykonano".
                    Wynik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, NrDok);
                    if (Wynik.Equals("wykonano"))
                    {
                        // The new id is taken as the highest DDOUT_ID in that table whose
                        // FAKOUT_WYST equals this user. That value is what the caller receives as
                        // the created document's number.
                        string Sql_ID = string.Format(@"SELECT top 1 DDOUT_ID FROM [{0}] where FAKOUT_WYST='{1}' order by DDOUT_ID desc"
                            , Tablica.Replace("]", "]]"), zmr.ReplaceAmrykany(user)
                            );
                        string[] pole_ID = new string[] { "DDOUT_ID" };

                        // If the read returns no rows, the tlk[0] access below throws. The
                        // surrounding catch turns that into "Błąd".
                        string[] tlk = pb1.SQL_Select(user, g, idurzadzenia, Sql_ID, pole_ID);

                        try
                        {
                            // The "!" and "!!" prefixes tell the two log entries for the same id
                            // apart.
                            pb1.dologuIU(user, g, idurzadzenia, "!" + tlk[0]);
                            try
                            {
                                string wynik3 = tlk[0];
                                pb1.dologuIU(user, g, idurzadzenia, "!!" + wynik3);

                                // The id is returned as the text that pb1.SQL_Select produced.
                                return wynik3;
                            }
                            catch (Exception e)
                            {
                                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029b1):" + e.ToString());
                                return "Błąd";
                            }
                        }
                        catch (Exception e)
                        {
                            // The code in parentheses identifies this read-back failure in the
                            // log.
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029b):" + e.ToString());
                            return "Błąd";
                        }
                    }
                    else { return Wynik; }
                
            }
            catch (Exception e)
            {
                // Any exception raised while building or running the statements ends here, is
                // logged with the method name, and is reported as "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Dodaj_DOK_data_konh_naz_skrot:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Creates a document header stamped with the server's current date and time (getdate()).
        /// Unlike the dated method above, it finds the contractor by full name with LIKE, not by
        /// short name. Its numbering calls pass an empty contractor. It returns the new DDOUT_ID,
        /// pb1's result text, or "Błąd".
        /// </summary>
        public string wew_Dodaj_DOK(string user, string g, string idurzadzenia, string Tablica, string kon_naz_skrot, string Magazyn
            , string NaMagazyn, string Sklep, string GrupaProd, string Status,string LiniaNazwa,string id_dok_zalezny)
        {
            // The token check happens before the try, with "Dodaj_DOK" as the operation name.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Dodaj_DOK")) { return "Błąd"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK:" + kon_naz_skrot);

                if (Status.Equals("")) { Status = "1"; }

                // As in the dated variant, the stored status is always "0", whatever was passed
                // in.
                Status = "0";

                string NrDok = "";
                // The empty string in the contractor position means the number expressions here
                // are built without the contractor, unlike in the dated variant.
                string NumerStr = zmi.Get_Sql_numndok(user, g, idurzadzenia, Tablica, "", Magazyn, GrupaProd, Sklep,"","0", zmi.typnum(),"","");
                string SufixStr = zmi.Get_Sql_numerstr(user, g, idurzadzenia, Tablica, "", Magazyn, GrupaProd, Sklep, "","0", zmi.typnum(),"","");

                string RodzDok = zmi.Get_Sql_rodzdok(Tablica);

                // The line name is appended to the number with SQL concatenation, so line L1 adds
                // "/L1" to the end of the generated number.
                if (LiniaNazwa != "") { SufixStr = SufixStr + "+'/" + zmr.ReplaceAmrykany(LiniaNazwa) + "'"; }

                pb1.dologuIU(user, g, idurzadzenia,"SUFIX_DOK:"+ SufixStr);

                // The result starts empty, and each branch fills it by running its own INSERT.
                string Wynik="";
                    // The branches match those of the dated variant. Here each branch runs its
                    // statement itself instead of running it once after the if chain.
                    if (Tablica.ToUpper().Equals("DOK_PZ") || Tablica.ToUpper().Equals("DOK_ZAK"))
                    {
                        // Each date column uses getdate(), so the dates come from the database
                        // server clock. The contractor is matched by KONH_NAZWA LIKE the given
                        // text, so % and _ act as wildcards and no match yields 0. The empty
                        // argument at index 11 is not referenced.
                        NrDok = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,data_mag,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST,RodzDok
                                        ,id_sklepu,id_grprod
) 
                                        Values(
                                         getdate()
                                        ,getdate()
                                        ,getdate()
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZWA like '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,{4}
                                        ,{9}
                                        ,'{8}'
                                        ,{10}
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{12}'),0)
                                        ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{13}'), 0)
                                        )"
                            , zmr.ReplaceAmrykany(kon_naz_skrot)
                            , DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString()
                            , zmr.ReplaceAmrykany(Tablica)
                            , SufixStr
                            , zmr.ReplaceAmrykany(Status)
                            , zmr.ReplaceAmrykany(NaMagazyn)
                            , zmr.ReplaceAmrykany(Magazyn)
                            , zmr.ReplaceAmrykany(user)
                            , NumerStr
                            , RodzDok,""
                            , zmr.ReplaceAmrykany(Sklep), zmr.ReplaceAmrykany(GrupaProd));

                        Wynik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, NrDok);

                       
                    }
                    else if (Tablica.ToUpper().Equals("DOK_MMZ"))
                    {
                        // The transfer template fills na_id_Magazynu from NaMagazyn. Arguments 10
                        // and 11 are empty and not referenced by it.
                        NrDok = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,na_id_Magazynu,FAKOUT_WYST
                              ,id_sklepu,id_grprod
) 
                                        Values(
                                        getdate()
                                        ,getdate()
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZWA like '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,{4}
                                        ,{9}
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{6}'),0)
                                        ,'{8}'
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{12}'),0)
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{13}'), 0)
                                        )
                                        "
                            , zmr.ReplaceAmrykany(kon_naz_skrot)
                            , DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString()
                            , zmr.ReplaceAmrykany(Tablica)
                            , SufixStr
                            , zmr.ReplaceAmrykany(Status)
                            , zmr.ReplaceAmrykany(NaMagazyn)
                            , zmr.ReplaceAmrykany(Magazyn)
                            , zmr.ReplaceAmrykany(user)
                            , NumerStr
                            , ""
                            , ""
                            , zmr.ReplaceAmrykany(Sklep), zmr.ReplaceAmrykany(GrupaProd));

                        Wynik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, NrDok);

                    }
                    else if (Tablica.ToUpper().Equals("DOK_PRS"))
                    {
                        // The dependent document id defaults to "0" when empty, as in the dated
                        // variant.
                        if (id_dok_zalezny.Equals("")) { id_dok_zalezny = "0"; }
                        // Line and dependent document are resolved as in the dated DOK_PRS branch.
                        // With no date placeholder, the number moves to {11} and shop and group to
                        // {12} and {13}.
                        NrDok = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,na_id_Magazynu,id_lini,id_dok_pzs,FAKOUT_WYST
                              ,id_sklepu,id_grprod
) 
                                        Values(
                                        getdate()
                                        ,getdate()
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZWA like '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,{4}
                                        ,{11}
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{6}'),0)
                                        ,ISNULL((select top 1 l.id_lini from s_linieprodukcyjne as l where l.nazwa='{8}'),0)
                                        ,'{9}'
                                        ,'{10}'
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{12}'),0)
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{13}'), 0)
                                        )"
                            , zmr.ReplaceAmrykany(kon_naz_skrot)
                            , DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString()
                            , zmr.ReplaceAmrykany(Tablica)
                            , SufixStr
                            , zmr.ReplaceAmrykany(Status)
                            , zmr.ReplaceAmrykany(NaMagazyn)
                            , zmr.ReplaceAmrykany(Magazyn)
                            , zmr.ReplaceAmrykany(LiniaNazwa)
                            , zmr.ReplaceAmrykany(id_dok_zalezny)
                            , zmr.ReplaceAmrykany(user)
                            , NumerStr
                            ,zmr.ReplaceAmrykany(Sklep),zmr.ReplaceAmrykany(GrupaProd));

                        Wynik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, NrDok);

                        
                    }
                    else if (Tablica.ToUpper().Equals("DOK_PZS"))
                    {
                        // The dependent document id defaults to "0" when empty.
                        if (id_dok_zalezny.Equals("")) { id_dok_zalezny = "0"; }
                        // This template has no id_sklepu or id_grprod columns, so documents
                        // created here do not record the shop or production group.
                        NrDok = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,na_id_Magazynu,id_lini,id_dok_prs,FAKOUT_WYST) 
                                        Values(
                                        getdate()
                                        , getdate()
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZWA like '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,{4}
                                        ,{11}
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{6}'),0)
                                        ,ISNULL((select top 1 l.id_lini from s_linieprodukcyjne as l where l.nazwa='{8}'),0)
                                        ,'{9}'
                                        ,'{10}'
                                        )"
                            , zmr.ReplaceAmrykany(kon_naz_skrot)
                            , DateTime.Now.Month.ToString()
                            , DateTime.Now.Year.ToString()
                            , zmr.ReplaceAmrykany(Tablica)
                            , SufixStr
                            , zmr.ReplaceAmrykany(Status)
                            , zmr.ReplaceAmrykany(NaMagazyn)
                            , zmr.ReplaceAmrykany(Magazyn)
                            , zmr.ReplaceAmrykany(LiniaNazwa)
                            , zmr.ReplaceAmrykany(id_dok_zalezny)
                            , zmr.ReplaceAmrykany(user)
                            , NumerStr);

                        Wynik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, NrDok);

                        
                    }
                    else
                    {
                        // smz_id is derived from the contractor text and inserted unquoted, as in
                        // the dated variant.
                        string tlk3 = zmi.Get_smz_id(user, g, idurzadzenia, kon_naz_skrot, "0","0");
                // This is the only template in this method that doubles closing brackets in the
                // table name. Shop and group are at {12} and {13}, and smz_id is at {14}.
                NrDok = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST
                              ,id_sklepu,id_grprod,smz_id
) 
                                        Values(
                                        getdate()
                                        ,getdate()
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZWA like '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,{4}
                                        ,{9}
                                        ,'{8}'
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{12}'),0)
                                        ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{13}'), 0)
                                        ,{14}
                                        )"
                            , zmr.ReplaceAmrykany(kon_naz_skrot)
                            , DateTime.Now.Month.ToString()
                            , DateTime.Now.Year.ToString()
                            , zmr.ReplaceAmrykany(Tablica).Replace("]", "]]")
                            , SufixStr
                            , zmr.ReplaceAmrykany(Status)
                            , zmr.ReplaceAmrykany(NaMagazyn)
                            , zmr.ReplaceAmrykany(Magazyn)
                            , zmr.ReplaceAmrykany(user)
                            , NumerStr
                            ,""
                            , ""
                            , zmr.ReplaceAmrykany(Sklep)
                            , zmr.ReplaceAmrykany(GrupaProd)
                            , tlk3);

                Wynik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, NrDok);

                           
                    }

                // Every branch has set Wynik by this point, so the read-back runs only after a
                // successful insert of any kind.
                if (Wynik.Equals("wykonano"))
                    {
                        // The id is chosen as the highest DDOUT_ID in the table recorded for this
                        // user.
                        string Sql_ID = string.Format(@"SELECT top 1 DDOUT_ID FROM [{0}] where FAKOUT_WYST='{1}' order by DDOUT_ID desc"
                            , Tablica.Replace("]", "]]"), zmr.ReplaceAmrykany(user));
                        string[] pole_ID = new string[] { "DDOUT_ID" };

                        // An empty result array makes the tlk[0] access below throw, and the catch
                        // turns that into "Błąd".
                        string[] tlk = pb1.SQL_Select(user, g, idurzadzenia, Sql_ID, pole_ID);

                        try
                        {
                            pb1.dologuIU(user, g, idurzadzenia, tlk[0]);

                            // The new document id goes back to the device as text.
                            return tlk[0];
                        }
                        catch (Exception e)
                        {
                            // The code in parentheses separates this read-back failure from the
                            // ones logged by the dated variant.
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029c):" + e.ToString());
                            return "Błąd";
                        }
                    }
                    else { return Wynik; }
                
                
            }
            catch (Exception e)
            {
                // Exceptions from the numbering helpers, the SQL calls or the logging are all
                // logged here under this method's name and reported as "Błąд".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Dodaj_DOK:" + e.ToString());
                return "Błąd";
            }
        }
    }
}
