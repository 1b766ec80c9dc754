/*
 * Serves point-of-sale devices over ASMX. It covers product lookup by PLU with a computed gross
 * price, product and location lists, and customer lookup in the database or the GUS registry, plus
 * customer creation. It also saves receipt and invoice lines with recomputed totals, numbers
 * invoices, reports sales, and checks orders and loyalty-card limits. Most web methods first pass
 * (user, g, idurzadzenia) to pb1.IsTokenOkIU, then build SQL text, run it through pb1 and log
 * their steps. A device id maps to a register customer through s_wagi, then to a store through
 * konh_platnik_kto; these ids scope the receipts written. Replies are strings, with "Błąd" texts
 * on failure.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;


namespace welrotix
{
    /// <summary>
    /// Summary description for ws_pos
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class ws_pos : System.Web.Services.WebService
    {
        /// <summary>
        /// Every query, statement, token check and log entry goes through this pb1 instance, built
        /// from three fixed arguments. ASMX creates a new service object for each request, so this
        /// field and the flags below carry no state from one call to the next.
        /// </summary>
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub","SQL_Authentication","epos");
        /// <summary>
        /// zmr supplies the text and date helpers used below: ReplaceAmrykany on values placed into
        /// SQL, varlong for numbers, and Dat and Dat2 for date conditions. zmi is used only for
        /// receipt numbering, and zms for setup values, user lists and login checks.
        /// </summary>
        Proste zmr = new Proste();
        getID zmi = new getID();
        ws_sys_procs zms = new ws_sys_procs();
        ws_emag_procs zmm = new ws_emag_procs();

        /// <summary>
        /// Passes the call to zms unchanged; no token check is made here before delegating.
        /// </summary>
        [WebMethod]
        public string SYS_rodzaj_z_ID_urzadzenia(string user, string g, string idurzadzenia)
        {
            return zms.SYS_rodzaj_z_ID_urzadzenia(user, g,  idurzadzenia);
        }

        [WebMethod]
        public string SYS_pl(string user, string g, string idurzadzenia, string h)
        {
            // Unless h equals the fixed string constant, the method returns an empty string
            // without reading the log; there is no token check on this path.
            if (!h.Equals("CHANGE_ME_LOG_KEY")) return "";
            return pb1.pobierzlog(user, g, idurzadzenia);
        }


        /// <summary>
        /// Per-instance switches that start false. pati2 makes many methods treat the device as
        /// "30", mich2 makes ID_KASY_Z_S_WAGI use "11", and mich selects the "/FA/B" invoice-number
        /// suffix in POS_NrFaktury.
        /// </summary>
        private bool pati2 = false;
        private bool mich2 = false;
        private bool mich = false;


        /// <summary>
        /// Inserts a new shop customer and returns its konh_id as read back by kod. All text
        /// arguments pass through zmr.ReplaceAmrykany before being quoted into the INSERT. A
        /// failure in the number read, the insert or the read-back produces a reply starting with
        /// "Błąd".
        /// </summary>
        [WebMethod]
        public string DodajKontrahenta(string user, string g, string idurzadzenia, string kod
            , string skrot, string nip, string pesel, string platnik, string nazwa
            , string nazwa2, string nazwa3, string MiejsceOdbioru, string kodpocztowy, string miejscowosc, string ulica
            , string tel, string mail)
        {
            
            // A rejected token returns "Błąd" before any database work is done.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) return "Błąd";
            int numer = 0;
            try
            {
                // The new customer number is the highest konh_numer plus one; the SELECT sorts
                // descending so TOP 1 is the current maximum.
                string sql = "select top 1 konh_numer from KONTRAHENCI order by konh_numer desc";
                string[] fieldssql = new string[1];
                fieldssql[0] = "konh_numer";
                string wynik = pb1.SQL_SelectStr(user, g, idurzadzenia, sql, fieldssql, "", ";");
                pb1.dologuIU(user, g, idurzadzenia, "DodajKontrahenta:konh_numer:" + wynik);
                // zmr.varlong turns the text into a number; for example "157" becomes 157, and
                // after the increment below the new row gets 158.
                numer = zmr.varlong(wynik);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:DodajKontrahenta:konh_numer:" + ex.ToString());
                return "Błąd:" + ex.ToString();
            }
            numer++;
            // Columns and values pair by position: placeholders {0} to {13} follow the column list
            // (nip, pesel, platnik, tel, mail, three names, MiejsceOdbioru, short name, kod,
            // postcode, city, street). ACT_BUY_sklep and konh_activ get -1, RKONH_NAZWA_ID
            // 'Odbiorcy Sklepowi', KARTOTEKAKH 'KOS', LCEN_NAZWA_ID an empty string, and {14} the
            // new number without quotes.
            string w = string.Format("Insert into KONTRAHENCI("
                                      + "konh_nip,pesel     ,konh_platnik_kto     ,konh_tel,eMAIL1     ,KONH_NAZWA,KONH_NAZWA2,KONH_NAZWA3,MiejsceOdbioru     ,KONH_NAZ_SKROT,KONH_kod     ,konh_kodpocztowy,KONH_miejscowosc,KONH_ulica     "
                                      + ",ACT_BUY_sklep,konh_activ,RKONH_NAZWA_ID,KARTOTEKAKH,LCEN_NAZWA_ID,konh_numer)"
                                      + " VALUES('{0}'" + ",'{1}'"+",'{2}'"+",'{3}'"+",'{4}'"+",'{5}'"+",'{6}'"+",'{7}'"+",'{8}'"+",'{9}'"+",'{10}'"+",'{11}'"+",'{12}'"+",'{13}'"+""
                                      + ",-1     ,-1       ,'Odbiorcy Sklepowi','KOS'      ,''"+",{14})"
                ,zmr.ReplaceAmrykany(nip)
                ,zmr.ReplaceAmrykany(pesel)
                ,zmr.ReplaceAmrykany(platnik)
                ,zmr.ReplaceAmrykany(tel)
                ,zmr.ReplaceAmrykany(mail)
                ,zmr.ReplaceAmrykany(nazwa)
                ,zmr.ReplaceAmrykany(nazwa2)
                ,zmr.ReplaceAmrykany(nazwa3)
                ,zmr.ReplaceAmrykany(MiejsceOdbioru)
                ,zmr.ReplaceAmrykany(skrot)
                ,zmr.ReplaceAmrykany(kod)
                ,zmr.ReplaceAmrykany(kodpocztowy)
                ,zmr.ReplaceAmrykany(miejscowosc)
                ,zmr.ReplaceAmrykany(ulica)
                ,numer.ToString())
                ;
            // Only the exact reply "wykonano" from pb1 counts as success; any other reply is
            // logged and handed back after "Błąd:".
            string result = pb1.WykonajIIN(user, g, idurzadzenia, w);
            if (result.Equals("wykonano"))
            {
                try
                {

                    // The new id is looked up by konh_kod rather than by konh_numer. TOP 1 has no
                    // ORDER BY here, so when several customers share the same kod, any one of them
                    // may be returned.
                    string sql = string.Format("select top 1 konh_id as wynik from KONTRAHENCI where konh_kod='{0}'", zmr.ReplaceAmrykany(kod));
                    string[] fieldssql = new string[1];
                    fieldssql[0] = "wynik";
                    return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, fieldssql, "", ";");
                    
                    
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:DodajKontrahenta" + ex.ToString());
                    return "Błąd:" + ex.ToString();
                }
            }
            else
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:DodajKontrahenta");
                // The insert's own reply is appended so the caller can see why the insert was not
                // accepted.
                return "Błąd:" + result;
            }


        }






        /// <summary>
        /// Returns a POSTowar for a PLU, meaning Nr_w_kasie with NR_KODU=0. It carries the name,
        /// till name, VAT id, the fiscal-printer letter of that rate, grupa2 as group, the PLU,
        /// price unit, gross price and EAN.
        /// </summary>
        [WebMethod]
        public POSTowar POS_TowarpoKodzie(string user, string g, string plu, string idurzadzenia)
        {
            if (pati2) idurzadzenia = "30";
            // A failed token check returns an item named "Błąd" with all other fields empty,
            // rather than null.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_TowarpoKodzie")) return new POSTowar{Nazwa = "Błąd", Nazwa_w_kasie="",STVAT_ID="",LiteraVAT="",grupa="",PLU="",jednostkaceny="",cenaB="",ean=""};
            pb1.dologuIU(user, g, idurzadzenia, "POS_TowarpoKodzie:plu=" + plu);
            string sql = "";
            // The gross price is resolved first through GetCenaB_plu with an empty customer id, so
            // the price list comes from the device's register customer. The result is pasted into
            // the SELECT as a numeric literal after commas become dots, e.g. "12,50" becomes
            // 12.50. A non-numeric result such as "Błąd" makes the statement invalid, so the query
            // throws and the "Brak" item below is returned.
            string cenab = GetCenaB_plu(user, g, idurzadzenia, "", plu);
            

            // The product is chosen through PRODUKTY_KODY_KAS. When no code row matches, the
            // isnull fallback of -1 matches no product. The PLU column shows 0 for a product
            // without an NR_KODU=0 code.
            sql = string.Format("Select Prod_nazwa_id as nazwa,naz_w_kasie,STVAT_ID,(select top 1 w_drukarcefisk from S_VAT_STAWKI where S_VAT_STAWKI.stvat_id=produkty.STVAT_ID) as LiteraVAT,grupa2 as grupa,isnull((select top 1 Nr_w_kasie from PRODUKTY_KODY_KAS where PRODUKTY_KODY_KAS.prod_id=produkty.prod_id and PRODUKTY_KODY_KAS.NR_KODU=0),0) as PLU, jednostkaceny,"
                 + cenab.ToString().Replace(",",".") + " as cenaB "
                 + ",prod_kod_ean as ean from produkty " +
                 " where prod_id=isnull((select top 1 PRODUKTY_KODY_KAS.prod_id from PRODUKTY_KODY_KAS where PRODUKTY_KODY_KAS.Nr_w_kasie='" + zmr.ReplaceAmrykany(plu) + "' and PRODUKTY_KODY_KAS.NR_KODU=0),-1)");
            try
            {
                // The order of these names fixes the order of wynik, which the POSTowar
                // initializer reads by index 0 to 8. Keep both in step when adding a column.
                string[] fieldssql = new string[9];
                fieldssql[0] = "nazwa";
                fieldssql[1] = "naz_w_kasie";
                fieldssql[2] = "STVAT_ID";
                fieldssql[3] = "LiteraVAT";
                fieldssql[4] = "grupa";
                fieldssql[5] = "PLU";
                fieldssql[6] = "jednostkaceny";
                fieldssql[7] = "cenaB";
                fieldssql[8] = "ean";
                string[] wynik=  pb1.SQL_Select(user, g, idurzadzenia,sql,fieldssql);
                POSTowar t=new POSTowar{Nazwa=wynik[0],Nazwa_w_kasie=wynik[1],STVAT_ID=wynik[2],LiteraVAT=wynik[3],grupa=wynik[4],PLU=wynik[5],jednostkaceny=wynik[6],cenaB=wynik[7],ean=wynik[8]};
                pb1.dologuIU(user, g, idurzadzenia, "POS_TowarpoKodzie:" + wynik[0] + "#" + wynik[1] + "#" + wynik[2] + "#" + wynik[3] + "#" + wynik[4] + "#" + wynik[5] + "#" + wynik[6] + "#" + wynik[7] + "#" + wynik[8]);
                return t;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_TowarpoKodzie" + ex.ToString());
                return new POSTowar{Nazwa="Brak",Nazwa_w_kasie="",STVAT_ID="",LiteraVAT="",grupa="",PLU="",jednostkaceny="",cenaB="",ean=""};
            }
        }

        /// <summary>
        /// Returns the ';'-separated PLUs of products active for shop sale (ACT_SALE_SKLEP and
        /// prod_on non-zero). On the device's first call it returns all of them; after that, only
        /// those whose data_operacji falls in a later minute than the stored check time. The check
        /// time is kept per device in program setup through zms.
        /// </summary>
        [WebMethod]
        public string POS_ListaTowaryZmienione(string user, string g, string idurzadzenia)
        {
            if (pati2) idurzadzenia = "30";
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_ListaTowaryZmienione")) return "Błąd";
            pb1.dologuIU(user, g, idurzadzenia, "POS_ListaTowaryZmienione");
            // The setup key embeds the device id. For example, device 7 reads "ostatnio sprawdzana
            // lista towarów idurzadzenia:(7)"; an empty value means there has been no earlier
            // check.
            string dataostatnia = zms.SYS_Setup_zm_Progr_READ(user, g, idurzadzenia, "ostatnio sprawdzana lista towarów idurzadzenia:(" + idurzadzenia + ")");
            pb1.dologuIU(user, g, idurzadzenia, "ostatnio sprawdzana lista towarów stanowiska:" + dataostatnia);
            string sql = "";
            // An empty stamp selects the full list; a stored stamp selects the incremental query
            // in the else branch.
            if (dataostatnia.Equals(""))
            {
                // This branch has no date filter. A product with no NR_KODU=0 code still produces
                // a row, whose PLU subquery is null.
                sql = string.Format("Select (select top 1 Nr_w_kasie from PRODUKTY_KODY_KAS where PRODUKTY_KODY_KAS.prod_id=produkty.prod_id and PRODUKTY_KODY_KAS.NR_KODU=0) as PLU from produkty where ACT_SALE_SKLEP<>0 and prod_on <>0");
                try
                {
                    string[] fieldssql = new string[1];
                    fieldssql[0] = "PLU";
                    string wynik = pb1.SQL_SelectStr(user, g, idurzadzenia,sql,fieldssql,"",";");
                    // The stamp is saved only after the query succeeds, so a call that throws
                    // leaves the old stamp and the next call repeats the same window. Parts are
                    // not zero-padded and seconds are set to 00; 9:05:42 on day 3 of month 4 is
                    // saved as "Y-4-3 9:5:00.0".
                    zms.SYS_Setup_zm_Progr_SAVE(user, g, idurzadzenia, "ostatnio sprawdzana lista towarów idurzadzenia:(" + idurzadzenia + ")", DateTime.Now.Year + "-" + DateTime.Now.Month + "-" + DateTime.Now.Day + " " + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":00.0");
                    pb1.dologuIU(user, g, idurzadzenia, "POS_ListaTowaryZmienione");
                    return wynik;
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_ListaTowaryZmienione" + ex.ToString());
                    return "Błąd";
                }
            
            }
            else
            {

                // DATEDIFF(minute, stamp, data_operacji) > 0 counts minute boundaries crossed.
                // With a stamp of 10:15:00, a change at 10:16:05 gives 1 and is listed, while one
                // at 10:15:40 gives 0 and is not.
                sql = string.Format("Select (select top 1 Nr_w_kasie from PRODUKTY_KODY_KAS where PRODUKTY_KODY_KAS.prod_id=produkty.prod_id and PRODUKTY_KODY_KAS.NR_KODU=0) as PLU from produkty where ACT_SALE_SKLEP<>0 and prod_on <>0 and DATEDIFF ( minute , '" + dataostatnia + "', data_operacji) >0");
                try
                {
                    string[] fieldssql = new string[1];
                    fieldssql[0] = "PLU";
                    string wynik = pb1.SQL_SelectStr(user, g, idurzadzenia, sql, fieldssql, "", ";");
                    zms.SYS_Setup_zm_Progr_SAVE(user, g, idurzadzenia, "ostatnio sprawdzana lista towarów idurzadzenia:(" + idurzadzenia + ")", DateTime.Now.Year + "-" + DateTime.Now.Month + "-" + DateTime.Now.Day + " " + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":00.0");
                    pb1.dologuIU(user, g, idurzadzenia, "POS_ListaTowaryZmienione");
                    return wynik;
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_ListaTOwarow" + ex.ToString());
                    return "Błąd";
                }
            }

        }

        /// <summary>
        /// Returns the prod_id of the first product whose prod_kod matches. It answers "Brak" when
        /// none is found and "Błąd" plus the exception message when the read throws. No token check
        /// is made here.
        /// </summary>
        [WebMethod]
        public string POS_SprawdzKodAso(string user, string g, string idurzadzenia, string prod_kod)
        {
            string sql = string.Format("Select TOP 1 prod_id  from produkty where prod_kod='{0}'", zmr.ReplaceAmrykany(prod_kod));
            try
            {
                string[] fieldssql = new string[1];
                fieldssql[0] = "prod_id";

                // The two arguments after the field list are the field and record separators
                // handed to pb1: "!23;123;" between fields, nothing between records.
                string wynik = pb1.SQL_SelectStr(user, g, idurzadzenia, sql, fieldssql, "!23;123;", "");
                pb1.dologuIU(user, g, idurzadzenia, "POS_SprawdzKodAso");
                // An empty answer is reported as the word "Brak" so the device can tell "not
                // found" from a value.
                if (wynik.Equals("")) wynik = "Brak";
                return wynik;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:BAZA:POS_SprawdzKodAso" + ex.Message);
                return "Błąd" + ex.Message;
            }
        }



        /// <summary>
        /// Returns customer data for a NIP as ten values joined by "!23;123;". In order: short
        /// name, code, name, postcode plus city, street with numbers, postcode, city, street,
        /// building number and premises number. czy_z_bazy reads the newest active KONTRAHENCI row
        /// and takes precedence; czy_z_gus queries the GUS registry only when czy_z_bazy is false.
        /// </summary>
        [WebMethod]
        public string POS_DajKontrahenta(string user, string g, string idurzadzenia, bool czy_z_bazy, bool czy_z_gus, string NIP)
        {
            if (pati2) idurzadzenia = "30";
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_DajKontrahenta")) return "Błąd";
            pb1.dologuIU(user, g, idurzadzenia, "POS_DajKontrahenta" + user + "." + g + "," + idurzadzenia + "." + NIP + "czy_z_bazy:" + czy_z_bazy.ToString()+ ".czy_z_gus:" + czy_z_gus.ToString());
            pb1.dologuIU(user, g, idurzadzenia, "POS_DajKontrahenta");
            // krok records how far the registry call got and is appended to the error text.
            // "Błąd:4g:..." therefore means the search call itself threw.
            string krok = "1";
            if (czy_z_bazy)
            {
                // Spaces and hyphens are removed from the input NIP only, e.g. "12-34 56" becomes
                // "123456"; konh_nip is compared as stored. NUMER and LOKAL are empty literals, so
                // both branches return the same ten-field layout.
                string sql = string.Format("Select TOP 1 konh_naz_skrot,konh_kod,konh_nazwa+' '+Konh_nazwa2 as nazwa,konh_kodpocztowy+' '+KONH_miejscowosc as kodmiasto,KONH_ulica as ulicaznumerem"
                                            + ",konh_kodpocztowy,KONH_miejscowosc ,KONH_ulica ,'' AS NUMER,'' AS LOKAL"
                                            + " from kontrahenci where konh_nip='{0}'  and konh_activ<>0 order by konh_id desc", zmr.ReplaceAmrykany(NIP.Replace(" ", "").Replace("-", "").Trim()));
            
                try
                {
                    string[] fieldssql = new string[10];
                    fieldssql[0] = "konh_naz_skrot";
                    fieldssql[1] = "konh_kod";
                    fieldssql[2] = "nazwa";
                    fieldssql[3] = "kodmiasto";
                    fieldssql[4] = "ulicaznumerem";
                    fieldssql[5] = "konh_kodpocztowy";
                    fieldssql[6] = "KONH_miejscowosc";
                    fieldssql[7] = "KONH_ulica";
                    fieldssql[8] = "NUMER";
                    fieldssql[9] = "LOKAL";
                    string wynik = pb1.SQL_SelectStr(user, g, idurzadzenia, sql, fieldssql, "!23;123;", "");
                    pb1.dologuIU(user, g, idurzadzenia, "POS_DajKontrahenta");
                    // An empty database answer becomes "Brak"; the registry branch is not tried as
                    // a fallback.
                    if (wynik.Equals("")) wynik = "Brak";
                    return wynik;
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:BAZA:POS_DajKontrahenta" + ex.Message);
                    return "Błąd" + ex.Message;
                }
            }
            else
            {
                // Without either flag the method logs and answers "Błąd:brak par".
                if (czy_z_gus)
                {
                    try
                    {
                        krok = "2";
                        // Creates the registry client and logs in with the fixed key. The returned
                        // session id is sent with the later calls through the HTTP header set up
                        // below.
                        ServiceReference1.UslugaBIRzewnPublClient mBIR = new ServiceReference1.UslugaBIRzewnPublClient();
                        krok = "3";
                        string sidStr = mBIR.Zaloguj("YOUR_GUS_BIR_KEY");

                        krok = "4";


                        // The OperationContextScope over the client's channel makes
                        // OperationContext.Current refer to this channel, so properties added to
                        // its outgoing messages apply to calls made while the scope is current.
                        System.ServiceModel.OperationContextScope OperationContextScope1 =
                                       new System.ServiceModel.OperationContextScope(mBIR.InnerChannel);

                        krok = "4a";


                        System.ServiceModel.Channels.HttpRequestMessageProperty HttpRequestMessageProperty1 =
                                    new System.ServiceModel.Channels.HttpRequestMessageProperty();

                        krok = "4b";
                        
                        System.ServiceModel.OperationContext.Current.OutgoingMessageProperties[System.ServiceModel.Channels.HttpRequestMessageProperty.Name] = HttpRequestMessageProperty1;


                        krok = "4c";


                        // The sid header is added after the property object is registered. Because
                        // the registered object is the same instance, the header still reaches
                        // DaneSzukaj and the report calls.
                        HttpRequestMessageProperty1.Headers.Add("sid", sidStr);

                        krok = "4d";


                        krok = "4e";
                        ServiceReference1.ParametryWyszukiwania s = new ServiceReference1.ParametryWyszukiwania();
                        krok = "4f";
                        // The raw NIP is sent, without the space and hyphen stripping done in the
                        // database branch.
                        s.Nip = NIP;
                        krok = "4g";
                        
                        string wynik = mBIR.DaneSzukaj(s);
                        krok = "4h";
                        // An empty search answer logs out of the session and returns "Brak
                        // danych:" followed by the NIP.
                        if (wynik.Equals(""))
                        {
                            mBIR.Wyloguj(sidStr);
                            return "Brak danych:"+NIP;
                        }

                        krok = "5";

                        // The search answer is XML. Each value below is the InnerText of the first
                        // element with that tag, or stays empty when the tag is absent.
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(wynik);
                        krok = "6";

                        string regon = "";
                        XmlNodeList knopki = doc.GetElementsByTagName("Regon");
                        // The loop breaks after the first node, so only the first matching element
                        // counts; the same pattern repeats for every tag.
                        foreach (XmlNode b in knopki) { regon = b.InnerText; break; }

                        string typ = "";
                        knopki = doc.GetElementsByTagName("Typ");
                        foreach (XmlNode b in knopki) { typ = b.InnerText; break; }

                        string silosid = "";
                        knopki = doc.GetElementsByTagName("SilosID");
                        foreach (XmlNode b in knopki) { silosid = b.InnerText; break; }

                        string nazwa = "";
                        knopki = doc.GetElementsByTagName("Nazwa");
                        foreach (XmlNode b in knopki) { nazwa = b.InnerText; break; }

                        string miejscowosc = "";
                        knopki = doc.GetElementsByTagName("Miejscowosc");
                        foreach (XmlNode b in knopki) { miejscowosc = b.InnerText; break; }

                        string kodpocztowy = "";
                        knopki = doc.GetElementsByTagName("KodPocztowy");
                        foreach (XmlNode b in knopki) { kodpocztowy = b.InnerText; break; }

                        string ulica = "";
                        knopki = doc.GetElementsByTagName("Ulica");
                        foreach (XmlNode b in knopki) { ulica = b.InnerText; break; }

                        string numernieruchomosci = "";
                        string numerlokalu = "";
                        string skrot = "";
                        
                        // Typ picks the detailed report. "P" and "LP" use the legal-entity reports
                        // with praw_ tags; "F" (by SilosID 1 to 4) and "LF" use the natural-person
                        // reports with fiz_ tags. Any other type, or an "F" with another SilosID,
                        // leaves the short name and both numbers empty.
                        if (typ == "P")
                        {
                            // The full report is fetched by the REGON from the search answer and
                            // replaces doc. Only the short name, building number and premises
                            // number are taken from it.
                            string wynik2 = mBIR.DanePobierzPelnyRaport(regon, "PublDaneRaportPrawna");
                            doc = new XmlDocument();
                            doc.LoadXml(wynik2);
                            knopki = doc.GetElementsByTagName("praw_nazwaSkrocona");
                            foreach (XmlNode b in knopki) { skrot = b.InnerText; break; }

                            knopki = doc.GetElementsByTagName("praw_adSiedzNumerNieruchomosci");
                            foreach (XmlNode b in knopki) { numernieruchomosci = b.InnerText; break; }

                            knopki = doc.GetElementsByTagName("praw_adSiedzNumerLokalu");
                            foreach (XmlNode b in knopki) { numerlokalu = b.InnerText; break; }




                        }
                        else if (typ == "F")
                        {
                            
                            

                            // SilosID selects which natural-person report to request; the four
                            // blocks differ only in the report name passed.
                            if (silosid == "1")
                            {
                                string wynik2 = mBIR.DanePobierzPelnyRaport(regon, "PublDaneRaportDzialalnoscFizycznejCeidg");
                                doc = new XmlDocument();
                                doc.LoadXml(wynik2);
                                knopki = doc.GetElementsByTagName("fiz_nazwaSkrocona");
                                foreach (XmlNode b in knopki) { skrot = b.InnerText; break; }
                                knopki = doc.GetElementsByTagName("fiz_adSiedzNumerNieruchomosci");
                                foreach (XmlNode b in knopki) { numernieruchomosci = b.InnerText; break; }

                                knopki = doc.GetElementsByTagName("fiz_adSiedzNumerLokalu");
                                foreach (XmlNode b in knopki) { numerlokalu = b.InnerText; break; }



                            }
                            if (silosid == "2")
                            {
                                string wynik2 = mBIR.DanePobierzPelnyRaport(regon, "PublDaneRaportDzialalnoscFizycznejRolnicza");
                                doc = new XmlDocument();
                                doc.LoadXml(wynik2);
                                knopki = doc.GetElementsByTagName("fiz_nazwaSkrocona");
                                foreach (XmlNode b in knopki) { skrot = b.InnerText; break; }
                                knopki = doc.GetElementsByTagName("fiz_adSiedzNumerNieruchomosci");
                                foreach (XmlNode b in knopki) { numernieruchomosci = b.InnerText; break; }

                                knopki = doc.GetElementsByTagName("fiz_adSiedzNumerLokalu");
                                foreach (XmlNode b in knopki) { numerlokalu = b.InnerText; break; }


                            }
                            if (silosid == "3")
                            {
                                string wynik2 = mBIR.DanePobierzPelnyRaport(regon, "PublDaneRaportDzialalnoscFizycznejPozostala");
                                doc = new XmlDocument();
                                doc.LoadXml(wynik2);
                                knopki = doc.GetElementsByTagName("fiz_nazwaSkrocona");
                                foreach (XmlNode b in knopki) { skrot = b.InnerText; break; }
                                knopki = doc.GetElementsByTagName("fiz_adSiedzNumerNieruchomosci");
                                foreach (XmlNode b in knopki) { numernieruchomosci = b.InnerText; break; }

                                knopki = doc.GetElementsByTagName("fiz_adSiedzNumerLokalu");
                                foreach (XmlNode b in knopki) { numerlokalu = b.InnerText; break; }


                            }
                            if (silosid == "4")
                            {
                                string wynik2 = mBIR.DanePobierzPelnyRaport(regon, "PublDaneRaportDzialalnoscFizycznejWKrupgn");
                                doc = new XmlDocument();
                                doc.LoadXml(wynik2);
                                knopki = doc.GetElementsByTagName("fiz_nazwaSkrocona");
                                foreach (XmlNode b in knopki) { skrot = b.InnerText; break; }
                                knopki = doc.GetElementsByTagName("fiz_adSiedzNumerNieruchomosci");
                                foreach (XmlNode b in knopki) { numernieruchomosci = b.InnerText; break; }

                                knopki = doc.GetElementsByTagName("fiz_adSiedzNumerLokalu");
                                foreach (XmlNode b in knopki) { numerlokalu = b.InnerText; break; }


                            }
                        }
                        else if (typ == "LP")
                        {
                            string wynik2 = mBIR.DanePobierzPelnyRaport(regon, "PublDaneRaportLokalnaPrawnej");
                            doc = new XmlDocument();
                            doc.LoadXml(wynik2);
                            knopki = doc.GetElementsByTagName("praw_nazwaSkrocona");
                            foreach (XmlNode b in knopki) { skrot = b.InnerText; break; }
                            knopki = doc.GetElementsByTagName("praw_adSiedzNumerNieruchomosci");
                            foreach (XmlNode b in knopki) { numernieruchomosci = b.InnerText; break; }

                            knopki = doc.GetElementsByTagName("praw_adSiedzNumerLokalu");
                            foreach (XmlNode b in knopki) { numerlokalu = b.InnerText; break; }


                        }
                        else if (typ == "LF")
                        {
                            string wynik2 = mBIR.DanePobierzPelnyRaport(regon, "PublDaneRaportLokalnaFizycznej");
                            doc = new XmlDocument();
                            doc.LoadXml(wynik2);
                            knopki = doc.GetElementsByTagName("fiz_nazwaSkrocona");
                            foreach (XmlNode b in knopki) { skrot = b.InnerText; break; }
                            knopki = doc.GetElementsByTagName("fiz_adSiedzNumerNieruchomosci");
                            foreach (XmlNode b in knopki) { numernieruchomosci = b.InnerText; break; }

                            knopki = doc.GetElementsByTagName("fiz_adSiedzNumerLokalu");
                            foreach (XmlNode b in knopki) { numerlokalu = b.InnerText; break; }


                        }
                        // Ends the registry session before the reply is composed.
                        mBIR.Wyloguj(sidStr);


                        // Uses the same ten-field layout as the database branch, with skrot
                        // filling both the short name and the code. For postcode P, city C, street
                        // S, number 5 and no premises, the combined fields are "P C" and "S 5 ".
                        // Trim affects only the two ends of the whole string.
                        return (skrot+"!23;123;"+skrot+"!23;123;"+nazwa+"!23;123;"+kodpocztowy + " " + miejscowosc+"!23;123;"+ulica + " " + numernieruchomosci + " " + numerlokalu+"!23;123;"+kodpocztowy+"!23;123;"+miejscowosc+ "!23;123;" + ulica+ "!23;123;" + numernieruchomosci+"!23;123;" + numerlokalu).Trim();
                    }
                    catch (Exception ex)
                    {
                        // Any exception, XML parse errors included, is logged with the step
                        // reached and returned as "Błąd:" plus krok and the exception text.
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GUS:POS_DajKontrahenta" + krok + ":" + ex.ToString());
                        return "Błąd:"+krok +":" + ex.ToString();
                    }
                }
                else
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GUS:POS_DajKontrahenta:Błąd:brak par");
                    return "Błąd:brak par";
                }
            }
                
        }


        /// <summary>
        /// Creates today's receipt header in DOK_PAR for the device's register and store with the
        /// given payment form. It returns the new DDOUT_ID, or "Błąd". Document numbers come from
        /// zmi for "dok_par" and are inserted without quotes.
        /// </summary>
        private string DODAJ_DOK_PAR2(string user, string g, string idurzadzenia, string Formaplatnosci)
        {
            if (pati2) idurzadzenia = "30";
            try
            {
                
                
                // The register id comes from s_wagi and the store id from the register's
                // konh_platnik_kto. Both are looked up here rather than received from
                // POS_ZapiszSprzedarz2.
                string id_kasy = ID_KASY_Z_S_WAGI(user, g, idurzadzenia);

                string id_sklepu = ID_SKLEPU(user, g, idurzadzenia, id_kasy);

                pb1.dologuIU(user, g, idurzadzenia, "DODAJ_DOK_PAR2");
                if (id_sklepu.Equals("Błąd")) return "Błąd";
                // numdok, numerstr and rodzdok are used as SQL text as returned by zmi; they fill
                // num_ndok, DDOUT_NUMER and RodzDok.
                string numdok = zmi.Get_Sql_numndok(user, g, idurzadzenia, "dok_par", "", "", "", "", "", "0", "", "", "");
                string numerstr = zmi.Get_Sql_numerstr(user, g, idurzadzenia, "dok_par", "", "", "", "", "", "0", "", "", "");
                string rodzdok = zmi.Get_Sql_rodzdok("dok_par");
                

                // KONH_ID holds the register id, STATUS_ID is '1' and MAGAZYN_ID '0'. Placeholders
                // {0}, {1}, {4}, {5}, {6} and {7} map to register, store, payment form, numerstr,
                // numdok and rodzdok.
                string x = string.Format(@"
                                        Insert into [DOK_PAR](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,ID_SKLEPU,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,fplat_nazwa_id,RodzDok) 
                                        Values(
                                        getdate()
                                        ,getdate()
                                        ,'{0}'
                                        ,'{1}'
                                        ,'1'
                                        ,'0'
                                        ,{5}
                                        ,{6}
                                        ,'{4}'
                                        ,{7}
                                        )"
                    , zmr.ReplaceAmrykany(id_kasy)
                    , zmr.ReplaceAmrykany(id_sklepu)
                    , DateTime.Now.Month.ToString()
                    , DateTime.Now.Year.ToString()
                    , zmr.ReplaceAmrykany(Formaplatnosci)
                    , numerstr
                    , numdok
                    , rodzdok
                );

                pb1.dologuIU(user, g, idurzadzenia, "DODAJ_DOK_PAR2:" + x);
                // Success is recognised only by the exact reply "wykonano"; anything else returns
                // "Błąd" without reading an id.
                string result = pb1.WykonajIIN_pusta(user, g, idurzadzenia, x);
                if (result.Equals("wykonano"))
                {
                    // The new header is identified as the highest DDOUT_ID whose konh_id is this
                    // register.
                    string sel = string.Format("SELECT top 1 DDOUT_ID FROM [DOK_PAR] where konh_id='{0}' order by DDOUT_ID desc", zmr.ReplaceAmrykany(id_kasy));

                    string[] fieldssel = new string[1];
                    fieldssel[0] = "DDOUT_ID";

                    // If wynik has no element, indexing it throws inside the try below, which
                    // answers "Błąd".
                    string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, sel, fieldssel);
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "DODAJ_DOK_PAR2:ID:" + wynik[0]);
                        return wynik[0];

                    }
                    catch
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "DODAJ_DOK_PAR2:Błąd odczytu numeru dodanego pz (1029e)");
                        return "Błąd";
                    }


                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "DODAJ_DOK_PAR2:Błąd iin numeru dodanego pz (1029f)");
                    return "Błąd";
                }


            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "DODAJ_DOK_PAR2:Błąd:"+ex.ToString());
                return "Błąd";
            }

        }




        /// <summary>
        /// Returns the number of lines in the newest DOK_PAR header issued today for this device's
        /// register and store, whatever its payment form. "0" means no header was found or the
        /// count could not be read. "Błąd" means the token or store check failed or a query threw.
        /// </summary>
        [WebMethod]
        public string POS_ilepozucjijest(string user, string g, string idurzadzenia)
        {
            if (pati2) idurzadzenia = "30";
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_ilepozucjijest")) return "Błąd";
                string vID_KASY = ID_KASY_Z_S_WAGI(user, g, idurzadzenia);
                string vID_SKLEPU = ID_SKLEPU(user, g, idurzadzenia, vID_KASY);
                if (vID_SKLEPU.Equals("Błąd"))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_ilepozucjijestPAR:brakidsklepu:" + vID_SKLEPU);
                    return "Błąd";
                }

                string iddok = "";
                try
                {
                    // Today is matched by comparing year, month and day separately against the
                    // server's DateTime.Today. The register and store ids are inserted as bare
                    // numbers.
                    string sel = string.Format("SELECT top 1 DDOUT_ID FROM [DOK_PAR] where year(ddout_data_wyst)=" + DateTime.Today.Year + " and month(ddout_data_wyst)=" + DateTime.Today.Month + " and day(ddout_data_wyst)=" + DateTime.Today.Day + " and konh_id=" + vID_KASY + " and id_sklepu=" + vID_SKLEPU + " order by DDOUT_ID desc");

                    string[] fieldssel = new string[1];
                    fieldssel[0] = "DDOUT_ID";

                    string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, sel, fieldssel);

                    pb1.dologuIU(user, g, idurzadzenia, "POS_ilepozucjijestPAR:NagłówkaDokumentu:" + wynik[0]);

                    iddok = wynik[0];

                }
                catch
                {
                    // A failing header read is not reported as an error: the caller is told there
                    // are "0" lines.
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_ilepozucjijestPAR:brak dok_par");
                    return "0";

                }
                // An empty id or "Błąd" also means no header for today, so the answer is "0".
                if (iddok.Equals("Błąd") || iddok.Equals(""))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_ilepozucjijestPAR:BrakNagłówkaDokumentu:" + iddok);
                    return "0";
                }
                try
                {



                    // count(*) yields 0 for a header without lines, so a found header produces a
                    // number rather than an empty answer.
                    string sel = string.Format("SELECT count(*) as id_poz  FROM [dok_par_zawart] where ddout_id=" + iddok);

                    string[] fieldssel = new string[1];
                    fieldssel[0] = "id_poz";

                    string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, sel, fieldssel);

                    
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "POS_ilepozucjijestPAR:id_poz:" + wynik[0]);
                        return wynik[0];

                    }
                    catch
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu pozycji:POS_ilepozucjijestPAR=0");
                        return "0";
                    }



                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_ilepozucjijestPAR" + ex.ToString());
                    return "Błąd";
                }



            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_ilepozucjijestPAR" + ex.ToString());
                return "Błąd";
            }
            
        }

        /// <summary>
        /// Same count as POS_ilepozucjijest, but over DOK_FAK and dok_fak_zawart, with the header
        /// chosen by konh_id equal to the register id.
        /// </summary>
        [WebMethod]
        public string POS_ilepozucjijestFAK(string user, string g, string idurzadzenia)
        {
            if (pati2) idurzadzenia = "30";
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_ilepozucjijestFAK")) return "Błąd";
                string vID_KASY = ID_KASY_Z_S_WAGI(user, g, idurzadzenia);
                string vID_SKLEPU = ID_SKLEPU(user, g, idurzadzenia, vID_KASY);
                if (vID_SKLEPU.Equals("Błąd"))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_ilepozucjijestFAK:brakidsklepu:" + vID_SKLEPU);
                    return "Błąd";
                }

                string iddok = "";
                try
                {
                    // Only the newest of today's invoice headers for that konh_id and store is
                    // counted.
                    string sel = string.Format("SELECT top 1 DDOUT_ID FROM [DOK_FAK] where year(ddout_data_wyst)=" + DateTime.Today.Year + " and month(ddout_data_wyst)=" + DateTime.Today.Month + " and day(ddout_data_wyst)=" + DateTime.Today.Day + " and konh_id=" + vID_KASY + " and id_sklepu=" + vID_SKLEPU + " order by DDOUT_ID desc");

                    string[] fieldssel = new string[1];
                    fieldssel[0] = "DDOUT_ID";

                    string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, sel, fieldssel);

                    pb1.dologuIU(user, g, idurzadzenia, "POS_ilepozucjijestFAK:" + wynik[0]);

                    iddok = wynik[0];

                }
                catch
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_ilepozucjijestFAK:brak dok_par");
                    return "0";

                }
                if (iddok.Equals("Błąd") || iddok.Equals(""))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_ilepozucjijestFAK:BrakNagłówkaDokumentu:" + iddok);
                    return "0";
                }
                try
                {



                    string sel = string.Format("SELECT count(*) as id_poz  FROM [dok_fak_zawart] where ddout_id=" + iddok);

                    string[] fieldssel = new string[1];
                    fieldssel[0] = "id_poz";

                    string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, sel, fieldssel);


                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "POS_ilepozucjijestFAK:id_poz:" + wynik[0]);
                        return wynik[0];

                    }
                    catch
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu pozycji:POS_ilepozucjijestFAK=0");
                        return "0";
                    }



                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_ilepozucjijestFAK" + ex.ToString());
                    return "Błąd";
                }



            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_ilepozucjijestFAK" + ex.ToString());
                return "Błąd";
            }

        }




        /// <summary>
        /// After a token check, writes the receipt number and XML payload to the log and replies
        /// "OK"; nothing else is stored.
        /// </summary>
        [WebMethod]
        public string POS_podajstan_dopos(string user, string g, string idurzadzenia, string NrPargonu,string xml)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_podajstan_dopos")) return "Błąd";
            pb1.dologuIU(user, g, idurzadzenia, "POS_podajstan_dopos:" + NrPargonu + ":" + xml);
            return "OK";
        }




        /// <summary>
        /// Records one receipt line. It finds or creates today's DOK_PAR header for the register,
        /// store and payment form, and skips a line already stored. Otherwise it inserts the line
        /// with gross values, then recomputes net values for all lines and the header totals per
        /// VAT rate. A repeated line also gets the success reply "Zapisano do:" plus the receipt
        /// number, so a device can resend a line without duplicating it.
        /// </summary>
        [WebMethod]
        public string POS_ZapiszSprzedarz2(string user, string g, string idurzadzenia, string NrPargonu, string NrPozycji
            , string PLU, decimal Ilosc, decimal WartoscBrutto, string StawkaVat, string Formaplatnosci
            , decimal SumaNettoParagonu, decimal SumaVatParagonu, decimal SumaBruttoParagonu, int IloscpozycjiParagonu)
        {
            if (pati2) idurzadzenia = "30";
            
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2")) return "Błąd";
            
            try
            {
                // The receipt sums and line count passed in are only logged; header totals are
                // recomputed below from the stored lines.
                pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2:NrPargonu=" + NrPargonu + ":NrPozycji=" + NrPozycji + ":PLU=" + PLU + ":Ilosc=" + Ilosc + ":WartoscBrutto= " + WartoscBrutto + ":StawkaVat= " + StawkaVat + ":Formaplatnosci= " + Formaplatnosci + ":SumaNettoParagonu= " + SumaNettoParagonu + ":SumaVatParagonu= " + SumaVatParagonu + ":SumaBruttoParagonu= " + SumaBruttoParagonu + ":IloscpozycjiParagonu= " + IloscpozycjiParagonu);
                
                string vID_KASY = ID_KASY_Z_S_WAGI(user, g, idurzadzenia);
                if (vID_KASY.Equals("Błąd"))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_ZapiszSprzedarz2:brakurządzeniawswagi:" + vID_KASY);
                    return "Błąd";
                }
                string vID_SKLEPU = ID_SKLEPU(user, g, idurzadzenia, vID_KASY);
                if (vID_SKLEPU.Equals("Błąd"))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_ZapiszSprzedarz2:brakidsklepu:" + vID_SKLEPU);
                    return "Błąd";
                }
                string iddok = "";
                try
                {
                    // Headers are kept one per day, register, store and payment form. The newest
                    // matching header for today is reused, so lines with different payment forms
                    // go to separate documents.
                    string sel = string.Format("SELECT top 1 DDOUT_ID FROM [DOK_PAR] where year(ddout_data_wyst)=" + DateTime.Today.Year + " and month(ddout_data_wyst)=" + DateTime.Today.Month + " and day(ddout_data_wyst)=" + DateTime.Today.Day + " and konh_id=" + vID_KASY + " and id_sklepu=" + vID_SKLEPU + " and fplat_nazwa_id='"+zmr.ReplaceAmrykany(Formaplatnosci)+"' order by DDOUT_ID desc");
                    
                    string[] fieldssel = new string[1];
                    fieldssel[0] = "DDOUT_ID";
                    
                    string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, sel, fieldssel);
                    
                    pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2:NagłówkaDokumentu:" + wynik[0]);

                    iddok = wynik[0];
                
                }
                catch
                {
                }
                // An empty id or "Błąd", including the case where the lookup threw and left iddok
                // empty, leads to creating a header through DODAJ_DOK_PAR2.
                if (iddok.Equals("Błąd") || iddok.Equals(""))
                {
                    iddok = DODAJ_DOK_PAR2(user, g, idurzadzenia, Formaplatnosci);
                }
                // If header creation also fails, the line is not saved and the reply names the
                // receipt.
                if (iddok.Equals("Błąd") || iddok.Equals(""))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_ZapiszSprzedarz2:BrakNagłówkaDokumentu:" + iddok);
                    return "Błąd w " + NrPargonu;
                }

                // PROD_ID_Z_PLU answers "0" for an unknown PLU and "Błąd" when its read throws.
                // That value goes into prod_id as it stands, unquoted.
                try
                {
                    //ID produktu
                    string prodid = PROD_ID_Z_PLU(user, g, idurzadzenia, PLU);
                    //iD_pozycji
                    {
                        // The highest id_poz of the header is read so the new line can take the
                        // next number. If the read fails, id_poz stays 0 and the line becomes
                        // position 1.
                        string sel = string.Format("SELECT top 1 id_poz FROM [dok_par_zawart] where ddout_id=" + iddok + " order by id_poz desc");

                        string[] fieldssel = new string[1];
                        fieldssel[0] = "id_poz";

                        string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, sel, fieldssel);
                        int id_poz = 0;
                        try
                        {
                            id_poz = zmr.varlong(wynik[0]);
                            pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2:id_poz:" + id_poz.ToString());

                        }
                        catch
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2:Błąd odczytu id_poz");

                        }






                        // A line counts as already stored when the same header and product hold
                        // nr_paragonu equal to receipt number, a space, and line number. For
                        // example, receipt "15" line "2" gives "15 2".
                        string sel2 = string.Format("SELECT top 1 '1' as id_poz FROM [dok_par_zawart] where nr_paragonu='{0}' and ddout_id={1} and prod_id={2}", zmr.ReplaceAmrykany(NrPargonu + " " + NrPozycji), zmr.ReplaceAmrykany(iddok), zmr.ReplaceAmrykany(prodid));

                        string[] fieldssel2 = new string[1];
                        fieldssel2[0] = "id_poz";

                        string[] wynik2 = pb1.SQL_Select(user, g, idurzadzenia, sel2, fieldssel2);

                        try
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2:powt:" + wynik2[0]);
                            // A repeat is answered with the normal success text, so the client
                            // treats the line as saved.
                            if (wynik2[0] == "1")
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2:powt:" + zmr.ReplaceAmrykany(NrPargonu + " " + NrPozycji) + " już zapisana");
                                return "Zapisano do:" + NrPargonu;
                            }
                        }
                        catch
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2:Błąd odczytu id_poz");

                        }






                        id_poz++;
                        pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2:Dodaję nową pozycję");
                        try
                        {

                            // Net price and value start at 0 and are filled by the updates below.
                            // Gross unit price is WartoscBrutto divided by Ilosc, e.g. 10.50 / 3 =
                            // 3.5; decimals are formatted in the current culture and commas turned
                            // into dots. An Ilosc of 0 throws DivideByZeroException, which the
                            // catch answers with "Błąd w". ZAW_FAKOUT_WYST receives the device id
                            // and zddout_vat the stvat_id from Vat_Z_Litery.
                            sel = string.Format(@"Insert into [DOK_PAR_ZAWART] 
                                  (DDOUT_ID,PROD_ID,ZDDOUT_CENA_N,ZDDOUT_WART_N,zddout_cena_B,ZDDOUT_WART_B,Zddout_ilosc,ilosc_na_magazyn,nr_paragonu,ZAW_FAKOUT_WYST,zddout_vat,id_poz)
                            Values({0}     ,{1}    ,'{2}'          ,'{3}'          ,'{4}'          ,'{5}'          ,'{6}'   ,'{7}'          ,'{8}'       ,'{9}'         ,'{10}'   ,'{11}')"
                                , zmr.ReplaceAmrykany(iddok)
                                , zmr.ReplaceAmrykany(prodid)
                                , 0
                                , 0
                                , (WartoscBrutto / Ilosc).ToString().Replace(",",".")
                                , WartoscBrutto.ToString().Replace(",", ".")
                                , Ilosc.ToString().Replace(",", ".")
                                , Ilosc.ToString().Replace(",", ".")
                                ,zmr.ReplaceAmrykany(NrPargonu + " " + NrPozycji)
                                , zmr.ReplaceAmrykany(idurzadzenia)
                                , zmr.ReplaceAmrykany(Vat_Z_Litery(user, g, idurzadzenia, StawkaVat))
                                ,id_poz.ToString());

                            // Only the reply "wykonano" leads to recalculation; any other reply is
                            // logged and answered "Błąd w:" with the receipt number.
                            string result = pb1.WykonajIIN(user, g, idurzadzenia, sel);
                            if (result.Equals("wykonano"))
                            {
                                // Net unit price is recomputed for every line of the header, not
                                // only the new one: round(gross / (1 + rate/100), 2), with the
                                // rate taken from dbo.val(zddout_vat). For example, 12.30 at 23
                                // gives 10.00.
                                string upd = string.Format("Update t set ZDDOUT_CENA_N  =round(zddout_cena_B/(1+dbo.val(zddout_vat)/100),2) from dok_par_zawart as t where t.ddout_id=" + iddok);
                                pb1.WykonajUPD(user, g, idurzadzenia, upd);

                                // Line net value is net unit price times quantity, rounded to 2
                                // places, e.g. 10.00 × 3 = 30.00. It must run after the unit-price
                                // update because it reads that result.
                                upd = string.Format("Update t set ZDDOUT_WART_N=round(ZDDOUT_CENA_N*Zddout_ilosc,2) from dok_par_zawart as t where t.ddout_id=" + iddok);
                                pb1.WykonajUPD(user, g, idurzadzenia, upd);



                                // Header totals come from gross line values. Net is the rounded
                                // sum of gross/(1+rate/100), and VAT is total gross minus that net
                                // sum, rounded. Lines of 12.30 at 23 and 10.80 at 8 give net 20.00
                                // and VAT 3.10.
                                upd = string.Format(@"Update t set 
                                     ddout_wart_vat  =round(isnull((select sum( ZDDOUT_WART_B ) from dok_par_zawart as t2 where t2.ddout_id=t.ddout_id),0)
                                                         -isnull((select sum( ZDDOUT_WART_B/(1+dbo.val(zddout_vat)/100) ) from dok_par_zawart as t2 where t2.ddout_id=t.ddout_id),0),2)
                                    ,ddout_wart_n=round(isnull((select sum( ZDDOUT_WART_B/(1+dbo.val(zddout_vat)/100) ) from dok_par_zawart as t2 where t2.ddout_id=t.ddout_id),0),2) 
                                    from dok_par as t Where ddout_id=" + iddok);
                                pb1.WykonajUPD(user, g, idurzadzenia, upd);

                                // The same sums are stored per rate in vat23/n23, vat8/n8 and
                                // vat5/n5, filtering lines whose zddout_vat equals '23', '8' or
                                // '5'. Lines with other values count only in the header totals.
                                // With the example above, vat23 = 2.30, n23 = 10.00, vat8 = 0.80
                                // and n8 = 10.00.
                                string[] products = { "23", "8", "5" };
                                for (int i = 0; i < products.Length; i++)
                                {
                                    upd = string.Format(@"Update t set 
                                     vat{0}=round(isnull((select sum( ZDDOUT_WART_B ) from dok_par_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0)
                                                         -isnull((select sum( ZDDOUT_WART_B/(1+dbo.val(zddout_vat)/100) ) from dok_par_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0),2)
                                    ,n{0}=round(isnull((select sum( ZDDOUT_WART_B/(1+dbo.val(zddout_vat)/100) ) from dok_par_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0),2) 
                                    from dok_par as t Where ddout_id=" + iddok, products[i].ToString());
                                    pb1.WykonajUPD(user, g, idurzadzenia, upd);
                                }
                                return "Zapisano do:" + NrPargonu;
                            }
                            else
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2:Błąd dodano");
                                return "Błąd w:" + NrPargonu;
                            }

                        }
                        catch (Exception ex)
                        {
                            pb1.dologuBłądIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2:Błąd zapisu:" + ex.ToString());
                            return "Błąd w " + NrPargonu;
                        }

                    }

                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_ZapiszSprzedarz2" + ex.ToString());
                    return "Błąd w "+NrPargonu;
                }

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_ZapiszSprzedarz2" + ex.ToString());
                return "Błąd w " + NrPargonu;
            }



        }


        /// <summary>
        /// Creates today's DOK_FAK header for the customer, store, invoice number and payment form,
        /// and returns its DDOUT_ID or "Błąd".
        /// </summary>
        private string DODAJ_DOK_FAK(string user, string g, string idurzadzenia, string Formaplatnosci, string TerminPlatnosciYYYYMMDD
            ,string NrFaktury, string idkontr, string ids)
        {
            if (pati2) idurzadzenia = "30";
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "DODAJ_DOK_FAK");
                // A store id of "Błąd" stops the method before anything is written.
                if (ids.Equals("Błąd")) return "Błąd";
                // num_ndok takes the part of NrFaktury before the first '/'. "42/5/YYYY/S1" stores
                // 42, which POS_NrFaktury later reads back through max(num_ndok).
                string[] fa = NrFaktury.Split('/');
                string x = string.Format(@"Insert into [DOK_FAK](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,ID_SKLEPU,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,fplat_nazwa_id)
                            Values(
                                getdate()
                                ,getdate()
                                ,'{0}'
                                ,'{1}'
                                ,'1'
                                ,'0'
                                ,'{2}'
                                ,'{3}'
                                ,'{4}'
                    )"
                        , zmr.ReplaceAmrykany(idkontr)
                        , zmr.ReplaceAmrykany(ids)
                        , zmr.ReplaceAmrykany(NrFaktury)
                        , zmr.ReplaceAmrykany(fa[0])
                        , zmr.ReplaceAmrykany(Formaplatnosci)
                    );

                string result = pb1.WykonajIIN_pusta(user, g, idurzadzenia, x);
                if (result.Equals("wykonano"))
                {
                    // The new header is read back by DDOUT_NUMER, newest first, so an earlier
                    // header with the same number does not hide it.
                    string sel = string.Format("SELECT top 1 DDOUT_ID FROM [DOK_FAK] where DDOUT_NUMER='{0}' order by DDOUT_ID desc", zmr.ReplaceAmrykany(NrFaktury));

                    string[] fieldssel = new string[1];
                    fieldssel[0] = "DDOUT_ID";

                    string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, sel, fieldssel);
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "DODAJ_DOK_FAK:ID:" + wynik[0]);
                        return wynik[0];

                    }
                    catch
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "DODAJ_DOK_FAK:Błąd odczytu numeru dodanego pz (1029g)");
                        return "Błąd";
                    }


                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "DODAJ_DOK_FAK:Błąd iin numeru dodanego pz (1029h)");
                    return "Błąd";
                }


            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:DODAJ_DOK_FAK:"+ ex.Message);
                return "Błąd";
            }
        }



        /// <summary>
        /// Records one invoice line together with its buyer. It finds the customer by NIP and
        /// address or creates it, then finds or creates today's DOK_FAK header for that customer,
        /// store and invoice number. A line already stored is skipped; otherwise the line is
        /// inserted and totals are recomputed as POS_ZapiszSprzedarz2 does. Success replies
        /// "Zapisano do:" with number and position written as "NrFaktury((NrPozycji))".
        /// </summary>
        [WebMethod]
        public string POS_ZapiszFakture(string user, string g, string idurzadzenia, string NrFaktury, string NrPozycji
            ,string PLU, string Prod_nazwa_na_wysruku, decimal Ilosc, decimal WartoscBrutto, string StawkaVat, string Formaplatnosci,string TerminPlatnosciYYYYMMDD
            , string Kontr_NIP, string Kontr_Nazwa,string Kontr_Kodpocztowy,string Kontr_Miasto,string Kontr_UlicaDom,string Kontr_skrot
            , decimal SumaNettoFaktury, decimal SumaVatFaktury, decimal SumaBruttoFaktury,int IloscpozycjiFaktury)
        {
            if (pati2) idurzadzenia = "30";
            
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_ZapiszFakture")) return "Błąd";

            try
            {


                // The invoice sums and line count are only logged; totals are recomputed from the
                // stored lines.
                pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszFakture:NrFaktury=" + NrFaktury + ":NrPozycji=" + NrPozycji + ":PLU=" + PLU + ":Ilosc=" + Ilosc + ":WartoscBrutto= " + WartoscBrutto + ":SumaNettoFaktury= " + SumaNettoFaktury + ":SumaVatFaktury= " + SumaVatFaktury + ":SumaBruttoFaktury= " + SumaBruttoFaktury + ":IloscpozycjiFaktury= " + IloscpozycjiFaktury);

                string kontrid = "0";
                try
                {
                    // The customer must match on all of: NIP with '-' and spaces removed on both
                    // sides, city, postcode, street, and short name and code. The last two must
                    // both equal the first 16 characters of Kontr_skrot, trimmed. Padding with 17
                    // spaces keeps Substring from throwing on short names: "ABC" stays "ABC",
                    // while a 20-character name is cut to 16.
                    string sel = string.Format("SELECT top 1 konh_id FROM [kontrahenci] where replace(replace(konh_nip,'-',''),' ','')='" + zmr.ReplaceAmrykany(Kontr_NIP.Replace("-", "").Replace(" ", "")) + "' and konh_miejscowosc='" + zmr.ReplaceAmrykany(Kontr_Miasto) + "' and konh_kodpocztowy='" + zmr.ReplaceAmrykany(Kontr_Kodpocztowy) + "' and konh_ulica='" + zmr.ReplaceAmrykany(Kontr_UlicaDom) + "' and konh_naz_skrot='" + zmr.ReplaceAmrykany((Kontr_skrot + "                 ").Substring(0, 16).Trim()) + "' and konh_kod='" + zmr.ReplaceAmrykany((Kontr_skrot + "                 ").Substring(0, 16).Trim()) + "'");

                    string[] fieldssel = new string[1];
                    fieldssel[0] = "Konh_id";

                    string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, sel, fieldssel);

                    pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszFakture:kid:" + wynik[0]);

                    kontrid = wynik[0];

                }
                catch (Exception ex)
                {

                    // A failed lookup is not fatal; kontrid "0" leads to creating the customer
                    // below.
                    kontrid = "0";
                    pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszFakture:kid:" + ex.ToString());
                }
                if (kontrid.Equals("0") || kontrid.Equals(""))
                {
                    int numer = 0;
                    try
                    {
                        // A new customer gets max(konh_numer) + 1, or 1 when the read fails.
                        string sql = string.Format("select max(konh_numer) as num from KONTRAHENCI");
                        string[] fieldssql = new string[1];
                        fieldssql[0] = "num";
                        string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, sql, fieldssql);
                        pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszFakture:num:" + wynik[0]);
                        numer = zmr.varlong(wynik[0]); 

                    }
                    catch
                    {
                        numer = 0;

                    }
                    numer++;
                    // The new row has short name and code both set to the truncated Kontr_skrot,
                    // so the lookup above finds it on later calls. It is filed under
                    // RKONH_NAZWA_ID 'OS' and KARTOTEKAKH 'KOS' and marked active with -1. The NIP
                    // is stored exactly as given.
                    string w = string.Format(@"Insert into KONTRAHENCI
                                (Konh_kod,Konh_naz_skrot,konh_nazwa,konh_nazwa2,konh_miejscowosc,konh_kodpocztowy,konh_ulica,KARTOTEKAKH,RKONH_NAZWA_ID,konh_activ,KONH_NIP,konh_numer) 
                                VALUES('{0}'   ,'{0}'         ,'{1}'     ,''         ,'{2}'           ,'{3}'           ,'{4}',    'KOS'       ,'OS'        ,-1         ,'{5}',{6})"
                        , zmr.ReplaceAmrykany((Kontr_skrot + "                 ").Substring(0, 16).Trim())
                        , zmr.ReplaceAmrykany(Kontr_Nazwa)
                        , zmr.ReplaceAmrykany(Kontr_Miasto)
                        , zmr.ReplaceAmrykany(Kontr_Kodpocztowy)
                        , zmr.ReplaceAmrykany(Kontr_UlicaDom)
                        , zmr.ReplaceAmrykany(Kontr_NIP), numer.ToString()
                    );
                    string result = pb1.WykonajIIN(user, g, idurzadzenia, w);
                    if (result.Equals("wykonano"))
                    {
                        try
                        {
                            // The read-back repeats the lookup's conditions, so it finds the row
                            // just inserted when the same values were written.
                            string sel = string.Format("SELECT top 1 konh_id FROM [kontrahenci] where replace(replace(konh_nip,'-',''),' ','')='" + zmr.ReplaceAmrykany(Kontr_NIP.Replace("-","").Replace(" ","")) + "' and konh_miejscowosc='" + zmr.ReplaceAmrykany(Kontr_Miasto) + "' and konh_kodpocztowy='" + zmr.ReplaceAmrykany(Kontr_Kodpocztowy) + "' and konh_ulica='" + zmr.ReplaceAmrykany(Kontr_UlicaDom) + "' and konh_naz_skrot='" + zmr.ReplaceAmrykany((Kontr_skrot + "                 ").Substring(0, 16).Trim()) + "' and konh_kod='" + zmr.ReplaceAmrykany((Kontr_skrot + "                 ").Substring(0, 16).Trim()) + "'");

                            string[] fieldssel = new string[1];
                            fieldssel[0] = "Konh_id";

                            string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, sel, fieldssel);

                            pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszFakture:2kid:" + wynik[0]);

                            kontrid = wynik[0];

                        }
                        catch
                        {

                            kontrid = "0";
                        }
                    }
                }
                // Only "0" is treated as a failed customer here; the method then stops with
                // "Błąd".
                if (kontrid.Equals("0"))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_ZapiszFakture:problemzdodaniemkontahenta");
                    return "Błąd";
                }

                // The register and store are still derived from the device, because the header is
                // filed under the device's store.
                string vID_KASY = ID_KASY_Z_S_WAGI(user, g, idurzadzenia);
                if (vID_KASY.Equals("Błąd"))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_ZapiszFakture:brakurządzeniawswagi:" + vID_KASY);
                    return "Błąd";
                }
                string vID_SKLEPU = ID_SKLEPU(user, g, idurzadzenia, vID_KASY);
                if (vID_SKLEPU.Equals("Błąd"))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_ZapiszFakture:brakidsklepu:" + vID_SKLEPU);
                    return "Błąd";
                }
                string iddok = "";
                try
                {
                    // An existing header is reused only when it was issued today for the same
                    // customer, store and invoice number, so later lines of one invoice join one
                    // document.
                    string sel = string.Format("SELECT top 1 DDOUT_ID FROM [DOK_FAK] where year(ddout_data_wyst)=" + DateTime.Today.Year + " and month(ddout_data_wyst)=" + DateTime.Today.Month + " and day(ddout_data_wyst)=" + DateTime.Today.Day + " and konh_id=" + kontrid + " and id_sklepu=" + vID_SKLEPU + " and ddout_numer='" + zmr.ReplaceAmrykany(NrFaktury) + "' order by DDOUT_ID desc");

                    string[] fieldssel = new string[1];
                    fieldssel[0] = "DDOUT_ID";

                    string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, sel, fieldssel);

                    pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszFakture:iddok:" + wynik[0]);

                    iddok = wynik[0];

                }
                catch
                {
                    iddok = "";
                }
                if (iddok.Equals("Błąd") || iddok.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszFakture:DodajeFakture:" + NrFaktury);
                    // DODAJ_DOK_FAK receives the customer found or created above and the store
                    // from the register.
                    iddok = DODAJ_DOK_FAK(user, g, idurzadzenia, Formaplatnosci, TerminPlatnosciYYYYMMDD, NrFaktury, kontrid, vID_SKLEPU);
                }
                if (iddok.Equals("Błąd") || iddok.Equals(""))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_ZapiszFakture:BrakNagłówkaDokumentu:" + iddok);
                    return "Błąd w " + NrFaktury;
                }

                try
                {
                    //ID produktu
                    string prodid = PROD_ID_Z_PLU(user, g, idurzadzenia, PLU);

                    //iD_pozycji
                    int id_poz = 0;
                    {
                        // The highest id_poz is read inside its own try, so a failed read leaves
                        // id_poz at 0 and the line becomes position 1.
                        try
                        {
                            string sel = string.Format("SELECT top 1 id_poz FROM [dok_fak_zawart] where ddout_id=" + iddok + " order by id_poz desc");

                            string[] fieldssel = new string[1];
                            fieldssel[0] = "id_poz";

                            string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, sel, fieldssel);
                            
                            {
                                id_poz = zmr.varlong(wynik[0]);
                                pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszFakture:id_poz:" + id_poz.ToString());

                            }
                        }
                        catch
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszFakture:Błąd odczytu id_poz");

                        }




                        id_poz++;
                        pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszFakture:Dodaję nową pozycję");
                        try
                        {
                            // A zero quantity is replaced by 1 before the division, so such a line
                            // is stored as one unit priced at its whole gross value.
                            if (Ilosc == 0) Ilosc = 1;



                            {
                                // Repeat detection uses nr_pozycji built from the number plus the
                                // position in double parentheses, together with header and
                                // product. Invoice "42/5/YYYY/S1" position "3" gives
                                // "42/5/YYYY/S1((3))".
                                string sel2 = string.Format("SELECT top 1 '1' as id_poz FROM [DOK_fak_ZAWART] where nr_pozycji='{0}' and ddout_id={1} and prod_id={2}", zmr.ReplaceAmrykany(NrFaktury + "((" + NrPozycji + "))"), zmr.ReplaceAmrykany(iddok), zmr.ReplaceAmrykany(prodid));

                                string[] fieldssel2 = new string[1];
                                fieldssel2[0] = "id_poz";

                                string[] wynik2 = pb1.SQL_Select(user, g, idurzadzenia, sel2, fieldssel2);

                                try
                                {
                                    pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2:powt:" + wynik2[0]);
                                    if (wynik2[0] == "1")
                                    {
                                        pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2:powt:" + zmr.ReplaceAmrykany(NrFaktury + "((" + NrPozycji + "))") + " już zapisana");
                                        return "Zapisano do:" + NrFaktury + "((" + NrPozycji + "))";
                                    }
                                }
                                catch
                                {
                                    pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2:Błąd odczytu id_poz");

                                }
                            }


                            // Placeholders map nr_pozycji to {8}, zddout_vat to {10}, id_poz to
                            // {11}, and NAZWA_ASORT to {12}, the name printed on the invoice.
                            string sel = string.Format(@"Insert into [DOK_fak_ZAWART](DDOUT_ID,PROD_ID,ZDDOUT_CENA_N,ZDDOUT_WART_N,zddout_cena_B,ZDDOUT_WART_B,Zddout_ilosc,ilosc_na_magazyn,nr_pozycji,zddout_vat,id_poz,NAZWA_ASORT)
                                                                                        Values({0}     ,{1}    ,'{2}'          ,'{3}'          ,'{4}'     ,'{5}'       ,'{6}'   ,'{7}'               ,'{8}'     ,'{10}'   ,'{11}' ,'{12}')"
                                , zmr.ReplaceAmrykany(iddok)
                                , zmr.ReplaceAmrykany(prodid)
                                , 0
                                , 0
                                , (WartoscBrutto / Ilosc).ToString().Replace(",", ".")
                                , WartoscBrutto.ToString().Replace(",", ".")
                                , Ilosc.ToString().Replace(",", ".")
                                , Ilosc.ToString().Replace(",", ".")
                                , zmr.ReplaceAmrykany(NrFaktury + "((" + NrPozycji + "))")
                                , zmr.ReplaceAmrykany(idurzadzenia)
                                , zmr.ReplaceAmrykany(Vat_Z_Litery(user, g, idurzadzenia, StawkaVat))
                                , id_poz.ToString()
                                , zmr.ReplaceAmrykany(Prod_nazwa_na_wysruku)

                                );



                            string result = pb1.WykonajIIN(user, g, idurzadzenia, sel);
                            if (result.Equals("wykonano"))
                            {
                                // Recalculation mirrors the receipt path on dok_fak_zawart and
                                // dok_fak. Net unit price, then line net value, then header and
                                // per-rate totals run in that order, because each step reads the
                                // previous one's result.
                                string upd = string.Format("Update t set ZDDOUT_CENA_N  =round(zddout_cena_B/(1+dbo.val(zddout_vat)/100),2) from dok_fak_zawart as t where t.ddout_id=" + iddok);
                                pb1.WykonajUPD(user, g, idurzadzenia, upd);

                                upd = string.Format("Update t set ZDDOUT_WART_N=round(ZDDOUT_CENA_N*Zddout_ilosc,2) from dok_fak_zawart as t where t.ddout_id=" + iddok);
                                pb1.WykonajUPD(user, g, idurzadzenia, upd);



                                upd = string.Format(@"Update t set 
                                                             ddout_wart_vat  =round(isnull((select sum( ZDDOUT_WART_B ) from dok_fak_zawart as t2 where t2.ddout_id=t.ddout_id),0)
                                                                         -isnull((select sum( ZDDOUT_WART_B/(1+dbo.val(zddout_vat)/100) ) from dok_fak_zawart as t2 where t2.ddout_id=t.ddout_id),0) ,2)
                                                            ,ddout_wart_n=round(isnull((select sum( ZDDOUT_WART_B/(1+dbo.val(zddout_vat)/100) ) from dok_fak_zawart as t2 where t2.ddout_id=t.ddout_id),0),2) 
                                                                                from dok_fak as t Where ddout_id=" + iddok);
                                pb1.WykonajUPD(user, g, idurzadzenia, upd);

                                // Per-rate columns are filled only for zddout_vat values '23', '8'
                                // and '5'.
                                string[] products = { "23", "8", "5" };
                                for (int i = 0; i < products.Length; i++)
                                {
                                    upd = string.Format(@"Update t set 
                                                             vat{0}  =round(isnull((select sum( ZDDOUT_WART_B ) from dok_fak_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0)
                                                                         -isnull((select sum( ZDDOUT_WART_B/(1+dbo.val(zddout_vat)/100) ) from dok_fak_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0) ,2)
                                                            ,n{0}=round(isnull((select sum( ZDDOUT_WART_B/(1+dbo.val(zddout_vat)/100) ) from dok_fak_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0),2) 
                                                                                from dok_fak as t Where ddout_id=" + iddok, products[i].ToString());
                                    pb1.WykonajUPD(user, g, idurzadzenia, upd);
                                }
                                return "Zapisano do:" + NrFaktury + "((" + NrPozycji + "))";
                            }
                            else
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszFakture:Błąd dodano");
                                return "Błąd w:" + NrFaktury;
                            }

                        }
                        catch (Exception ex)
                        {
                            pb1.dologuBłądIU(user, g, idurzadzenia, "POS_ZapiszFakture:Błąd zapisu:" + ex.ToString());
                            return "Błąd w " + NrFaktury;
                        }

                    }

                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_ZapiszFakture" + ex.ToString());
                    return "Błąd w " + NrFaktury;
                }

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_ZapiszFakture" + ex.Message);
                return "Błąd w " + NrFaktury;
            }

        }




        /// <summary>
        /// Answers "OK" when a DOK_FAK header with this exact number exists and "BRAK" when the id
        /// read back is empty. Any exception gives "Błąd". No token check is made here.
        /// </summary>
        [WebMethod]
        public string POS_NrFaktury_czyjuzjest(string user, string g, string idurzadzenia, string nrFaktury)
        {

            try
            {
                string sel = string.Format("SELECT top 1 ddout_id FROM [DOK_FAK] where ddout_numer='" + zmr.ReplaceAmrykany(nrFaktury) + "'");

                string[] fieldssel = new string[1];
                fieldssel[0] = "ddout_id";

                string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, sel, fieldssel);

                pb1.dologuIU(user, g, idurzadzenia, "POS_NrFaktury_czyjuzjest:ddout_numer:" + wynik[0]);

                if (wynik[0].Equals("")) return "BRAK";
                return  "OK";
            }
            catch
            {
                return "Błąd";
            }
        }

        /// <summary>
        /// Proposes the next invoice number: the highest num_ndok of this month's DOK_FAK headers
        /// for the device's store, plus one, then month and year, then a suffix. No token check is
        /// made here.
        /// </summary>
        [WebMethod]
        public string POS_NrFaktury(string user, string g, string idurzadzenia)
        {
            if (pati2) idurzadzenia = "30";
            pb1.dologuIU(user, g, idurzadzenia, "POS_NrFaktury");
            string vID_KASY = ID_KASY_Z_S_WAGI(user, g, idurzadzenia);
            if (vID_KASY.Equals("Błąd"))
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_NrFaktury:brakurządzeniawswagi:" + vID_KASY);
                return "Błąd";
            }
            string vID_SKLEPU = ID_SKLEPU(user, g, idurzadzenia, vID_KASY);
            if (vID_SKLEPU.Equals("Błąd"))
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_NrFaktury:brakidsklepu:" + vID_SKLEPU);
                return "Błąd";
            }

            int numer = 0;
            try
            {
                // Filtering by month and year restarts the sequence each month.
                string sel = string.Format("SELECT top 1 max(num_ndok) as id FROM [DOK_FAK] where year(ddout_data_wyst)=" + DateTime.Today.Year + " and month(ddout_data_wyst)=" + DateTime.Today.Month + " and id_sklepu=" + vID_SKLEPU + "");

                string[] fieldssel = new string[1];
                fieldssel[0] = "id";

                string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, sel, fieldssel);

                pb1.dologuIU(user, g, idurzadzenia, "POS_NrFaktury:maxnumdok:" + wynik[0]);

                // If reading or converting fails, numer is 0 and the proposed number starts at 1.
                numer = zmr.varlong(wynik[0]);

            } catch { 
                numer = 0; 
                
                    }
            
            string skrotsklepu = skrot_SKLEPU(user, g, idurzadzenia, vID_KASY);


            pb1.dologuIU(user, g, idurzadzenia, "POS_NrFaktury:skrot_sklepu:" + skrotsklepu);

            // Month is not zero-padded, so a maximum of 41 in month 5 gives "42/5/YYYY".
            string temp = (numer + 1).ToString() + "/" + DateTime.Today.Month.ToString() + "/" + DateTime.Today.Year.ToString();
            // When pb1.NIP equals the fixed value, or mich is set, the suffix is "/FA/B".
            // Otherwise the store's short name is appended when there is one, e.g. "42/5/YYYY/S1".
            if (pb1.NIP == "9542184484" || mich)
            {
                temp = temp + "/" + "FA" + "/" + "B";
            }
            else
            {
                if (skrotsklepu != "")
                {
                    temp = temp + "/" + skrotsklepu;
                }
            }
            pb1.dologuIU(user, g, idurzadzenia, "POS_NrFaktury:numer:" + temp);
            return temp;

        }

        /// <summary>
        /// Returns the short name of the store linked to a register, i.e. the customer whose
        /// konh_naz_skrot equals the register's konh_platnik_kto. Returns "" when the read throws.
        /// </summary>
        private string skrot_SKLEPU(string user, string g, string idurzadzenia, string id_kasy)
        {
            if (pati2) idurzadzenia = "30";
            string w = string.Format("Select top 1 konh_naz_skrot from kontrahenci where konh_naz_skrot=(select top 1 konh_platnik_kto from kontrahenci where konh_id=" + zmr.ReplaceAmrykany(id_kasy) + ")");
            try
            {
                string[] fieldssql = new string[1];
                fieldssql[0] = "konh_naz_skrot";
                string wynik = pb1.SQL_Select(user, g, idurzadzenia, w, fieldssql)[0];
                pb1.dologuIU(user, g, idurzadzenia, "skrot_SKLEPU:" + wynik);
                return wynik;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:skrot_SKLEPU:" + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Reports today's sales for the device's register and store. Per product it gives the till
        /// name, summed quantity and summed gross value from all of today's DOK_PAR lines, whatever
        /// the payment form.
        /// </summary>
        [WebMethod]
        public string POS_RaportIlosciowy(string user, string g, string idurzadzenia)
        {
            if (pati2) idurzadzenia = "30";
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_RaportIlosciowy")) return "Błąd";
            try
            {
                string vID_KASY = ID_KASY_Z_S_WAGI(user, g, idurzadzenia);
                string vID_SKLEPU = ID_SKLEPU(user, g, idurzadzenia, vID_KASY);
                if (vID_SKLEPU.Equals("Błąd"))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_RaportIlosciowy:brakidsklepu:" + vID_SKLEPU);
                    return "Błąd";
                }

                try
                {




                    // Today means year, month and day equal to the server's DateTime.Today; lines
                    // are grouped by prod_id, and the name comes from naz_w_kasie.
                    string sel = string.Format("SELECT (select top 1 p.naz_w_kasie from produkty as p where p.prod_id=dz.prod_id) as produkt,sum(dz.Zddout_ilosc) as ilosc,sum(dz.ZDDOUT_WART_B) as wartosc FROM [DOK_PAR_zawart] as dz inner join DOK_PAR as d on dz.ddout_id=d.ddout_id where year(d.ddout_data_wyst)=" + DateTime.Today.Year + " and month(d.ddout_data_wyst)=" + DateTime.Today.Month + " and day(d.ddout_data_wyst)=" + DateTime.Today.Day + " and konh_id=" + vID_KASY + " and id_sklepu=" + vID_SKLEPU + " group by dz.prod_id");

                    string[] fieldssel = new string[3];
                    fieldssel[0] = "produkt";
                    fieldssel[1] = "ilosc";
                    fieldssel[2] = "wartosc";

                    // Fields are joined by "#" and records by "!nowyrekord!".
                    string wynik = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sel, fieldssel, "#", "!nowyrekord!");


                    return wynik;


                }
                catch
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_RaportIlosciowy:brak dok_par");
                    return "Błąd";

                }


            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_RaportIlosciowy" + ex.ToString());
                return "Błąd";
            }

        }
        /// <summary>
        /// The token check runs, but the reported version is logged whatever it returns; the method
        /// sends back nothing.
        /// </summary>
        [WebMethod]
        public void POS_Wersja(string user, string g, string idurzadzenia, string numer)
        {
            if (pati2) idurzadzenia = "30";
            pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_Wersja");
            pb1.dologuIU(user, g, idurzadzenia, "POS_Wersja:" + numer);
        }

        /// <summary>
        /// Lists names of active locations (Active&lt;&gt;0) in name order, separated by ';'.
        /// </summary>
        [WebMethod]
        public string POS_ListaLokalizacji(string user, string g, string idurzadzenia)
        {
            if (pati2) idurzadzenia = "30";
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_ListaLokalizacji")) return "Błąd";
            string sql = string.Format("Select Nazwa FROM [S_Lokalizacje] where Active<>0 order by Nazwa ");
            try
            {
                string[] fieldssql = new string[1];
                fieldssql[0] = "Nazwa";
                string wynik = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, fieldssql, "", ";");
                return wynik;

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_ListaLokalizacji" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Lists names of active tables in the given location, in name order, separated by ';'.
        /// </summary>
        [WebMethod]
        public string POS_ListaSotlikowNazwy(string user, string g, string Lokalizacja, string idurzadzenia)
        {
            if (pati2) idurzadzenia = "30";
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_ListaSotlikowNazwy")) return "Błąd";
            pb1.dologuIU(user, g, idurzadzenia, "POS_ListaSotlikowNazwy:Lokalizacja:" + Lokalizacja);
            string sql = string.Format("Select Nazwa FROM [S_Stoliki] where Lokalizacja='" + zmr.ReplaceAmrykany(Lokalizacja) + "' and Active<>0 order by Nazwa ");
            try
            {
                string[] fieldssql = new string[1];
                fieldssql[0] = "Nazwa";
                string wynik = pb1.SQL_SelectStr(user, g, idurzadzenia, sql, fieldssql, "", ";");
                return wynik;

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_ListaSotlikowNazwy" + ex.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Lists PLUs of products active for shop sale that have a non-zero NR_KODU=0 till code.
        /// Unlike the first-call list in POS_ListaTowaryZmienione, products without such a code are
        /// left out. An exception yields "0".
        /// </summary>
        [WebMethod]
        public string POS_ListaTowarow(string user, string g, string idurzadzenia)
        {
            if (pati2) idurzadzenia = "30";
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_ListaTowarow")) return "Błąd";
            pb1.dologuIU(user, g, idurzadzenia, "POS_ListaTowarow");
            string sql = string.Format("Select (select top 1 Nr_w_kasie from PRODUKTY_KODY_KAS where PRODUKTY_KODY_KAS.prod_id=produkty.prod_id and PRODUKTY_KODY_KAS.NR_KODU=0) as PLU from produkty where ACT_SALE_SKLEP<>0 and prod_on <>0 and isnull((select top 1 Nr_w_kasie from PRODUKTY_KODY_KAS where PRODUKTY_KODY_KAS.prod_id=produkty.prod_id and PRODUKTY_KODY_KAS.NR_KODU=0),0)<>0");
            try
            {
                string[] fieldssql = new string[1];
                fieldssql[0] = "PLU";
                string wynik = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, fieldssql,"",";");
                return wynik;

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_ListaTowarow" + ex.ToString());
                return "0";
            }
        }


        /// <summary>
        /// Maps a device id to its register customer id through s_wagi.IDwagi. An empty result or a
        /// failed read gives "0". When both flags are set, mich2's "11" replaces pati2's "30".
        /// </summary>
        private string ID_KASY_Z_S_WAGI(string user, string g, string idurzadzenia)
        {
            if (pati2) idurzadzenia = "30";
            if (mich2) idurzadzenia = "11";
            
            string kid = "";
            string w = string.Format("Select top 1 konh_id from s_wagi where IDwagi='"+zmr.ReplaceAmrykany(idurzadzenia)+"'"??"");
            try
            {
                string[] fieldssql = new string[1];
                fieldssql[0] = "konh_id";
                kid = pb1.SQL_Select(user, g, idurzadzenia, w, fieldssql)[0];
                // "0" stands for no register; callers pass it on to ID_SKLEPU, which then finds no
                // store.
                if (kid.Equals("")) kid = "0";
                pb1.dologuIU(user, g, idurzadzenia, "ID_KASY_Z_S_WAGI:" + kid);
                return kid;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:ID_KASY_Z_S_WAGI:" + ex.ToString());
                return "0";
            }
        }

        /// <summary>
        /// Finds the store for a register: the customer whose konh_naz_skrot equals the register's
        /// konh_platnik_kto. Returns its konh_id, or "0" when none is found or the read throws.
        /// </summary>
        private string ID_SKLEPU(string user, string g, string idurzadzenia,string id_kasy)
        {
            if (pati2) idurzadzenia = "30";
            string sid = "";
            string w = string.Format("Select top 1 konh_id from kontrahenci where konh_naz_skrot=(select top 1 konh_platnik_kto from kontrahenci where konh_id=" + zmr.ReplaceAmrykany(id_kasy) + ")");
            try
            {
                string[] fieldssql = new string[1];
                fieldssql[0] = "konh_id";
                sid = pb1.SQL_Select(user, g, idurzadzenia, w, fieldssql)[0];
                if (sid.Equals("")) sid = "0";
                pb1.dologuIU(user, g, idurzadzenia, "ID_SKLEPU:" + sid);
                return sid;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:ID_SKLEPU:" + ex.ToString());
                return "0";
            }
        }

        /// <summary>
        /// Translates a fiscal-printer VAT letter into stvat_id through
        /// S_VAT_STAWKI.w_drukarcefisk, the reverse of the LiteraVAT column in POS_TowarpoKodzie;
        /// returns "Błąd" on failure. The stored zddout_vat is this value, so the per-rate totals
        /// fill only when it reads '23', '8' or '5'.
        /// </summary>
        private string Vat_Z_Litery(string user, string g, string idurzadzenia, string litera)
        {
            if (pati2) idurzadzenia = "30";
            string svat = "";
            string w = string.Format("select top 1 stvat_id from S_VAT_STAWKI where S_VAT_STAWKI.w_drukarcefisk='" + zmr.ReplaceAmrykany(litera) + "'");
            try
            {
                string[] fieldssql = new string[1];
                fieldssql[0] = "stvat_id";
                svat = pb1.SQL_Select(user, g, idurzadzenia, w, fieldssql)[0];
                pb1.dologuIU(user, g, idurzadzenia, "Vat_Z_Litery:" + svat);
                return svat;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Vat_Z_Litery:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Resolves a PLU to prod_id through the NR_KODU=0 row of PRODUKTY_KODY_KAS. Returns "0"
        /// when no row matches and "Błąd" when the read throws.
        /// </summary>
        private string PROD_ID_Z_PLU(string user, string g, string idurzadzenia, string plu)
        {
            string prodid = "";
            string w = string.Format(@"select top 1 PRODUKTY_KODY_KAS.prod_id from PRODUKTY_KODY_KAS where PRODUKTY_KODY_KAS.Nr_w_kasie='"+zmr.ReplaceAmrykany(plu)+"' and PRODUKTY_KODY_KAS.NR_KODU=0");
            try
            {
                string[] fieldssql = new string[1];
                fieldssql[0] = "prod_id";
                prodid = pb1.SQL_Select(user, g, idurzadzenia, w, fieldssql)[0];
                if (prodid.Equals("")) prodid = "0";
                pb1.dologuIU(user, g, idurzadzenia, "PROD_ID_Z_PLU:" + prodid);

                return prodid;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:PROD_ID_Z_PLU:" + ex.ToString());
                return "Błąd";
            }
        }



        /// <summary>
        /// Answers "ok" when an order (dok_zam) for the store with code sklep_kod, on the given
        /// day, has a line whose quantity column for the given course is non-zero. Otherwise it
        /// returns pb1's formatting of an empty result.
        /// </summary>
        [WebMethod]
        public string POS_czyjestzamowienie(string user, string g, string idurzadzenia, string sklep_kod, string dzienYYYYMMDD,string nrKursu)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_czyjestzamowienie")) return "Błąd";
            pb1.dologuIU(user, g, idurzadzenia, "POS_czyjestzamowienie");
            // nrKursu becomes part of a column name, e.g. "3" selects dzz.ilosc3, so only digits
            // are accepted. An empty string passes All and leaves "dzz.ilosc"; null skips the
            // check and appends nothing.
            if (nrKursu != null && !nrKursu.All(char.IsDigit)) return "Błąd";
            string sql = string.Format(@"Select top 1 'ok' as wynik from dok_zam as dz where (select top 1 1 from dok_zam_zawart as dzz where dzz.zam_id=dz.zam_id and dzz.ilosc"+nrKursu+"<>0) =1 ");
            pb1.dologuIU(user, g, idurzadzenia, "POS_czyjestzamowienie:1:" + sql);
            pb1.dologuIU(user, g, idurzadzenia, "POS_czyjestzamowienie:d:" + dzienYYYYMMDD);
            // The day may come as YYYYMMDD or with hyphens; hyphens are removed and the parts
            // rearranged to MM/dd/yyyy for ParseExact with the invariant culture. These steps run
            // outside the try, so input shorter than eight characters, or an invalid date, throws
            // out of the web method.
            dzienYYYYMMDD = dzienYYYYMMDD.Replace("-", "");
            string dzien = dzienYYYYMMDD.Substring(4, 2) + "/" + dzienYYYYMMDD.Substring(6, 2) + "/" + dzienYYYYMMDD.Substring(0, 4);
            pb1.dologuIU(user, g, idurzadzenia, "POS_czyjestzamowienie:d:" + dzien);
            DateTime dzien1 = DateTime.ParseExact(dzien, "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);

            // zmr.Dat builds the condition on Dz.DATA for the single parsed day.
            sql = sql + " and "+zmr.Dat(user, g, idurzadzenia,dzien1.Date, "Dz.DATA", dzien1.Date);
            pb1.dologuIU(user, g, idurzadzenia, "POS_czyjestzamowienie:2:" + sql);
            // The store is matched through its customer code on the order's konh_id.
            sql = sql + " and (select top 1 1 from kontrahenci as k where k.konh_id=dz.konh_id and k.konh_kod='" + zmr.ReplaceAmrykany(sklep_kod) + "')=1";
            pb1.dologuIU(user, g, idurzadzenia, "POS_czyjestzamowienie:3:" + sql);


            try
            {
                string[] fieldssql = new string[1];
                fieldssql[0] = "wynik";
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, fieldssql,"",";");
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_czyjestzamowienie" + ex.ToString());
                return "Błąd";
            }
        }



        /// <summary>
        /// Delegates to zms with the "ActEPos" flag name; no token check is made here.
        /// </summary>
        [WebMethod()]
        public string POS_ListaUserow(string user, string g, string idurzadzenia, string stanowisko, string Lokalizacja)
        {
            return zms.SYS_ListaUserow(user, g, idurzadzenia, stanowisko, Lokalizacja, "ActEPos");
        }

        /// <summary>
        /// Clears ActEPos_z for the user whose stored value equals the given token; no token check
        /// precedes it. "OK" is returned whether or not a row changed, and only an exception gives
        /// "Błąd".
        /// </summary>
        [WebMethod]
        public string POS_Wyloguj(string user, string g, string idurzadzenia, string token)
        {

            try
            {
                string w = string.Format("update t set ActEPos_z=''  from [UZYTKOWNICY] as t where nazwisko_uzytkownika='{0}' and ActEPos_z='{1}'", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(token));
                pb1.WykonajUPD(user, g, idurzadzenia, w);
                return "OK";

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_Wyloguj" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Delegates the password check to zms for the given workstation with the "ActEPos" flag
        /// name; idurzadzenia is not forwarded.
        /// </summary>
        [WebMethod()]
        public string POS_CzyLogowanieOk(string user, string g, string idurzadzenia, string stanowisko, string Password)
        {
            return zms.SYS_CzyLogowanieOk_prv(user, g, stanowisko, Password, "ActEPos");
        }

        /// <summary>
        /// Resolves a PLU to prod_id and returns GetCenaB's gross price for it as text. An empty
        /// idk means the device's register customer is used for the price list.
        /// </summary>
        [WebMethod]
        public string GetCenaB_plu(string user, string g, string idurzadzenia, string idk, string prod_plu)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "GetCenaB_plu")) return "Błąd";
            string prodid = "-1";
            string w = string.Format("Select top 1 prod_id from produkty where prod_id=isnull((select top 1 PRODUKTY_KODY_KAS.prod_id from PRODUKTY_KODY_KAS where PRODUKTY_KODY_KAS.Nr_w_kasie='" + zmr.ReplaceAmrykany(prod_plu) + "' and PRODUKTY_KODY_KAS.NR_KODU=0),-1)");
            try
            {
                string[] fieldssql = new string[1];
                fieldssql[0] = "prod_id";
                string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, w, fieldssql);
                // An empty prod_id, for a PLU without a product, becomes "0" before pricing, so
                // the price lookups search for product 0.
                if (wynik[0].Equals("")) wynik[0] = "0";
                pb1.dologuIU(user, g, idurzadzenia, "prod_id:GetCenaB_plu:" + wynik[0]);
                prodid = wynik[0];

                
                
                
                return GetCenaB(user, g, idurzadzenia, idk, prodid);



            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB_plu:" + ex.ToString());
                prodid = "-2";
                return "Błąd";
            }

        }
        /// <summary>
        /// Finds a product's gross price for a customer. After reading the customer's price-list
        /// name, it tries the promotional list linked to that list, then the list itself, then its
        /// parent list. It returns the first non-empty cen_brutto, or "0" when none has a price.
        /// Read errors return "Błąd" or "Błąd-odczyt kontrahenta".
        /// </summary>
        private string GetCenaB(string user, string g, string idurzadzenia, string idk, string prod_id)
        {
            string cenab = "";
            string lcennazwa = "";
            // An empty idk is replaced by the device's register customer from s_wagi;
            // POS_TowarpoKodzie depends on this.
            if (idk.Equals("")) idk = ID_KASY_Z_S_WAGI(user, g, idurzadzenia);
            long idkNumer;
            // idk must parse as a long because it is inserted unquoted into the next query;
            // otherwise the method stops with "Błąd-odczyt kontrahenta".
            if (!long.TryParse(idk, out idkNumer)) return "Błąd-odczyt kontrahenta";
            string w = string.Format("Select top 1 lcen_nazwa_id from kontrahenci where konh_id={0}",idk);
            try
            {
                string[] fieldssql = new string[1];
                fieldssql[0] = "lcen_nazwa_id";

                lcennazwa = pb1.SQL_Select(user, g, idurzadzenia, w, fieldssql)[0];
                pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:NAZWA(" + idk + "):" + lcennazwa);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:nazwa:" + ex.ToString());
                return "Błąd-odczyt kontrahenta";
                
            }

            int czyjest = 0;
            bool f2 = false;      //Sprawdza czy ktorys rabatt dokumentuje w trakcie sprawdzania jesli do bedzie falsz to nie jest udoumentowany
            bool f3 = false;      //Sprawdza czy w ogole jakis document jest udokumentowany (moze byc prawda tylko wtedy kiedy f2 tez prawda)
            string WARuneknacountt = "";
            int Godzina = 0;



            if (czyjest > 0)
            {

                string WARuneknacountt1 = "";
                if (f2)
                {
                    WARuneknacountt1 = "(krc.id_grprod<>0 and krc.id_grprod=(select top 1 produkty0.id_grprod from produkty as produkty0  with (nolock) where produkty0.prod_id=" + prod_id + "))";

                    for (int i22 = 1; i22 <= 1; i22++)
                    {
                        WARuneknacountt1 = WARuneknacountt1 + " or (rtrim(krc.grupaaso" + i22.ToString() + ")<>'' and krc.grupaaso" + i22.ToString() + "=(select top 1 produkty" + i22.ToString() + ".grupa from produkty as produkty" + i22.ToString() + "  with (nolock) where produkty" + i22.ToString() + ".prod_id=" + prod_id + "))";
                    }
                    for (int i22 = 2; i22 <= 5; i22++)
                    {
                        WARuneknacountt1 = WARuneknacountt1 + " or (rtrim(krc.grupaaso" + i22.ToString() + ")<>'' and krc.grupaaso" + i22.ToString() + "=(select top 1 produkty" + i22.ToString() + ".grupa" + i22.ToString() + " from produkty as produkty" + i22.ToString() + "  with (nolock) where produkty" + i22.ToString() + ".prod_id=" + prod_id + "))";
                    }

                }
                else
                {
                    WARuneknacountt1 = "1=0";
                }

                string sqlkrc = "";
                string WARuneknacount = "";

                string sqlkrckrt = " top 1 " + "prod_id,rabat,ZLRABAT_B,CENA_PO_RABACIE_B AS CEN_BRUTTO,ZLRABAT,CENA_PO_RABACIE,ILOSC_GROD,ILOSC_GRDO,DataOD,DataDO,WARTOSC_GROD,WARTOSC_GRDO " +
                        ",krc.id_grprod,krc.grupaaso1,krc.grupaaso2,krc.grupaaso3,krc.grupaaso4,krc.grupaaso5,krc.grupaaso6,krc.grupaaso7,CENA_PO_RABACIE_n2,CENA_PO_RABACIE_b2,krc.id_gr_konh,krc.id_gr_konh2,krc.nazwaCennika,krc.DzienTygodnia,krc.ZablokujPrzyjZwr,krc.zeznazamnp " +
                        ",krc.ProcentPodwyzszeniazamowien,krc.IloscPodwyzszeniazamowien,krc.IloscPodwyzszeniazamowien1,krc.IloscPodwyzszeniazamowien2,krc.IloscPodwyzszeniazamowien3,krc.IloscPodwyzszeniazamowien4,krc.IloscPodwyzszeniazamowien5,krc.IloscPodwyzszeniazamowien6,krc.IloscPodwyzszeniazamowien7,krc.konh_id,krc.odgodziny,krc.dogodziny " +
                        ",CENA_PO_RABACIE_P1_B,CENA_PO_RABACIE_P2_B,CENA_PO_RABACIE_P1,CENA_PO_RABACIE_P2 ";
                sqlkrc = sqlkrckrt + " from " + GetKrcTable_KONTRAHENCI4(user, g, idurzadzenia, idk, DateTime.Now, DateTime.Now, DateTime.Now, DateTime.Now, Godzina, f3, WARuneknacountt) + " as krc  ";
                sqlkrc += " where 1=1 ";
                if (!f3)
                {
                    sqlkrc = sqlkrc + " and " + zmr.Dat2(user, g, idurzadzenia, DateTime.Now, "DataOD", "DataDO");
                    if (Godzina > 0) sqlkrc = sqlkrc + " and ((odgodziny=0 and dogodziny=0) or (odgodziny<=" + Godzina + " and dogodziny>=" + Godzina + "))";
                    sqlkrc = sqlkrc + " and (DzienTygodnia='' or DzienTygodnia='" + DateTime.Now.ToString("dddd").ToUpper() + "') ";
                }
                sqlkrc = sqlkrc + WARuneknacount ?? "";
                // A discount rule matches when it is global (no product and no groups), names this
                // prod_id, or matches the product's groups through WARuneknacountt1.
                sqlkrc = sqlkrc + " and ((prod_id=0 and id_grprod=0 and grupaaso1='' and grupaaso2='' and grupaaso3='' and grupaaso4='' and grupaaso5='' and grupaaso6='' and grupaaso7='') or prod_id=" + prod_id + " or (" + WARuneknacountt1 + "))";
                // Sorting puts product-specific rules first, then customer-specific ones, then
                // group and list rules, so TOP 1 takes the most specific rule.
                sqlkrc += " order by krc.prod_id desc,krc.konh_id desc,krc.id_grprod, krc.grupaaso1 desc,krc.grupaaso2 desc,krc.grupaaso3 desc,krc.grupaaso4 desc,krc.grupaaso5 desc,krc.grupaaso6 desc,krc.grupaaso7 desc,krc.id_gr_konh desc,krc.id_gr_konh2 desc,KRC.ID_GRKO_INSTR DESC,krc.nazwaCennika desc,krc.DzienTygodnia desc,krc.DataOD desc,krc.DataDO desc";
                try
                {
                    string[] fieldssql = new string[1];
                    fieldssql[0] = "cen_brutto";
                    cenab = pb1.SQL_Select(user, g, idurzadzenia, sqlkrc, fieldssql)[0];
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:CenaRabatyCen:" + cenab);
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:CenaRabatyCen:" + ex.ToString());
                    return "Błąd";
                }
                if (!cenab.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:zwracam2:" + cenab);
                    return cenab;
                }
            }






            // At this point cenab is still empty, and the lookup moves on to the price lists.
            pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:00:" + cenab);

            string cennik_nad_id = "";
            string cennik_prom_id = "";

            // T_CENNIKI_IDC returns SQL text, not a number, so id_cennika is compared with a
            // subquery choosing the version of the customer's list valid today. CennikNadrzedny
            // and CennikPromocyjny hold list names, which are fed into T_CENNIKI_IDC the same way.
            string WRnazwacennika  = string.Format("Select top 1 [CennikNadrzedny],[CennikPromocyjny] from cenniki where id_cennika={0}",T_CENNIKI_IDC(user, g, idurzadzenia, System.DateTime.Now.Date, lcennazwa));
            try
            {
                string[] fieldssql = new string[2];
                fieldssql[0] = "CennikNadrzedny";
                fieldssql[1] = "CennikPromocyjny";
                string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, WRnazwacennika, fieldssql);
                cennik_nad_id = wynik[0];
                cennik_prom_id = wynik[1];
                pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:nad:" + cennik_nad_id + ".prom:" + cennik_prom_id);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:nadprom:" + ex.ToString());
                return "Błąd";
            }
            // The promotional list is checked first; an empty price there falls through to the
            // customer's own list.
            if (cennik_prom_id!="")
            {
                string WArsql = string.Format("Select top 1 cen_brutto from cenniki_zawart where PROD_ID={1} AND id_cennika={0}",T_CENNIKI_IDC(user, g, idurzadzenia,System.DateTime.Now.Date, cennik_prom_id), prod_id);
                try
                {
                    string[] fieldssql = new string[1];
                    fieldssql[0] = "cen_brutto";
                    cenab = pb1.SQL_Select(user,g, idurzadzenia, WArsql, fieldssql)[0];
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:cenaprom:" + cenab);
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:cenaprom:" + ex.ToString());
                    return "Błąd";
                }
                if (cenab != "")
                {
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:zwracam3:" + cenab);
                    return cenab;
                }
            }

            //Sprawdzam cene w cenniku glownym

            string WArsql2 =string.Format("Select top 1 cen_brutto from cenniki_zawart where PROD_ID={1} AND id_cennika={0}",T_CENNIKI_IDC(user,g, idurzadzenia,System.DateTime.Now.Date, lcennazwa), prod_id);
            try
            {
                string[] fieldssql = new string[1];
                fieldssql[0] = "cen_brutto";
                cenab = pb1.SQL_Select(user, g, idurzadzenia, WArsql2, fieldssql)[0];
                pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:cenacenn:" + cenab);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:cenacenn:" + ex.ToString());
                return "Błąd";
            }






            if (cenab != "")
            {
                pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:zwracam4:" + cenab);
                return cenab;
            }

            // The parent list is consulted only when the customer's own list has no price for the
            // product.
            if (cennik_nad_id != "" && cenab.Equals(""))
            {
                string WArsql3 = string.Format("Select top 1 cen_brutto from cenniki_zawart where PROD_ID={1} AND id_cennika={0}",T_CENNIKI_IDC(user, g, idurzadzenia, System.DateTime.Now.Date, cennik_nad_id), prod_id);
                try
                {
                    string[] fieldssql = new string[1];
                    fieldssql[0] = "cen_brutto";
                    cenab = pb1.SQL_Select(user, g, idurzadzenia, WArsql3, fieldssql)[0];
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:cenanad:" + cenab);
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:cenanad:" + ex.ToString());
                    return "Błąd";
                }

                if (cenab != "")
                {
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:zwracam5:" + cenab);
                    return cenab;

                }
            }

            // No price in any list gives "0", which POS_TowarpoKodzie then reports as price 0.
            return "0";
        }



        /// <summary>
        /// Builds a derived-table expression over KONTRAHENCI_RABATY_CEN for a customer. It selects
        /// the applicable rules, reads COUNTT from the first of them, and returns "(select top
        /// 9999999 Tkrc.* ... where countt IN (&lt;value&gt;))". It returns "Błąd" if that read
        /// throws.
        /// </summary>
        private string GetKrcTable_KONTRAHENCI4(string user, string g, string idurzadzenia, string kid, DateTime nadzień, DateTime nadzień1, DateTime nadzień2, DateTime nadzień3, int Godzina, bool f3, string WARuneknacountt)
        {
            string WARcountTKRC2 = "";
            string sqlkrc = "";
            // With f3, rules are chosen only by "tkrc.countT" followed by the caller's
            // WARuneknacountt text; customer, dates and weekdays are not filtered.
            if (f3)
            {
                WARcountTKRC2 = "(";

                WARcountTKRC2 = WARcountTKRC2 + " tkrc.countT " + WARuneknacountt;

                WARcountTKRC2 = WARcountTKRC2 + " )";
                sqlkrc = "Tkrc.* from KONTRAHENCI_RABATY_CEN as Tkrc  with (nolock) where (" + WARcountTKRC2 + ")";
                sqlkrc = sqlkrc + " and (Tkrc.ILOSC_GROD=0 and Tkrc.ILOSC_GRDO=0 and Tkrc.WARTOSC_GROD=0 and Tkrc.WARTOSC_GRDO=0)";
                sqlkrc = sqlkrc + " order by Tkrc.prod_id desc,Tkrc.konh_id desc,Tkrc.grupaaso1 desc,Tkrc.grupaaso2 desc,Tkrc.grupaaso3 desc,Tkrc.grupaaso4 desc,Tkrc.grupaaso5 desc,Tkrc.grupaaso6 desc,Tkrc.grupaaso7 desc,Tkrc.id_gr_konh desc,Tkrc.id_gr_konh2 desc,TKRC.ID_GRKO_INSTR DESC,Tkrc.nazwaCennika desc,Tkrc.DzienTygodnia desc,Tkrc.DataOD desc,Tkrc.DataDO desc ";
            }
            else
            {
                // Without f3, a rule applies when it names this customer, matches either of its
                // customer groups, matches its price-list name, or is global (no customer, no
                // groups, no list name).
                WARcountTKRC2 = "(";
                WARcountTKRC2 = WARcountTKRC2 + "(Tkrc.konh_id=" + kid + " )";
                WARcountTKRC2 = WARcountTKRC2 + " or ((select top 1 't' from kontrahenci  with (nolock) where kontrahenci.id_gr_konh    =Tkrc.id_gr_konh    and kontrahenci.konh_id=" + kid + " )='t' and Tkrc.konh_id=0 and Tkrc.id_gr_konh<>0  AND (nazwaCennika=''   OR nazwaCennika IS NULL)  AND (Tkrc.nazwaCennika='' OR Tkrc.nazwaCennika IS NULL))";
                WARcountTKRC2 = WARcountTKRC2 + " or ((select top 1 't' from kontrahenci  with (nolock) where kontrahenci.id_gr_konh2   =Tkrc.id_gr_konh2   and kontrahenci.konh_id=" + kid + " )='t' and Tkrc.konh_id=0 and Tkrc.id_gr_konh2<>0 AND (nazwaCennika=''   OR nazwaCennika IS NULL)  AND (Tkrc.nazwaCennika='' OR Tkrc.nazwaCennika IS NULL))";
                WARcountTKRC2 = WARcountTKRC2 + " or ((select top 1 't' from kontrahenci  with (nolock) where kontrahenci.LCEN_NAZWA_ID=Tkrc.nazwaCennika and kontrahenci.konh_id=" + kid + " )='t' and Tkrc.konh_id=0 and Tkrc.id_gr_konh=0  and Tkrc.id_gr_konh2=0  AND (nazwaCennika<>'' AND NOT nazwaCennika IS NULL))";
                WARcountTKRC2 = WARcountTKRC2 + " or (Tkrc.konh_id=0 and Tkrc.id_gr_konh=0 AND Tkrc.id_gr_konh2=0 and (Tkrc.nazwaCennika='' OR Tkrc.nazwaCennika IS NULL))";

                WARcountTKRC2 = WARcountTKRC2 + " )";

                sqlkrc = "Tkrc.* from KONTRAHENCI_RABATY_CEN as Tkrc  with (nolock) where (" + WARcountTKRC2 + ")";
                // When nadzień and nadzień1 fall on different days, the range test is an OR over
                // each of the four dates differing from nadzień. Otherwise a single test on
                // nadzień is added, only if its year is after 2000.
                if ( nadzień.Date != nadzień1.Date)
                {
                    sqlkrc = sqlkrc + " and (";
                    sqlkrc = sqlkrc + " " + zmr.Dat2(user, g, idurzadzenia, (nadzień.Date), "Tkrc.DataOD", "Tkrc.DataDO");
                    if ( nadzień.Date != nadzień1.Date)
                    {
                        sqlkrc = sqlkrc + " OR " + zmr.Dat2(user, g, idurzadzenia, (nadzień1.Date), "Tkrc.DataOD", "Tkrc.DataDO");
                    }
                    if ( nadzień.Date != nadzień2.Date)
                    {
                        sqlkrc = sqlkrc + " OR " + zmr.Dat2(user, g, idurzadzenia, (nadzień2.Date), "Tkrc.DataOD", "Tkrc.DataDO");
                    }
                    if ( nadzień.Date != nadzień3.Date)
                    {
                        sqlkrc = sqlkrc + " OR " + zmr.Dat2(user, g, idurzadzenia, (nadzień3.Date), "Tkrc.DataOD", "Tkrc.DataDO");
                    }
                    sqlkrc += ")";
                }
                else if (nadzień.Year > 2000)
                {
                    sqlkrc = sqlkrc + " and " + zmr.Dat2(user, g, idurzadzenia, (nadzień.Date), "Tkrc.DataOD", "Tkrc.DataDO");

                }

                // Godzina 0 means no hour filter. Godzina 14 keeps rules with no hours set, or
                // with odgodziny ≤ 14 ≤ dogodziny.
                if (Godzina > 0) sqlkrc = sqlkrc + " and ((odgodziny=0 and dogodziny=0) or (odgodziny<=" + Godzina.ToString() + " and dogodziny>=" + Godzina.ToString() + "))";

                // Weekday names come from ToString("dddd") in the server's current culture,
                // upper-cased, and must match DzienTygodnia as stored; an empty DzienTygodnia
                // applies every day.
                if ( nadzień.Date != nadzień1.Date)
                {
                    sqlkrc = sqlkrc + " and (";
                    sqlkrc += " tkrc.DzienTygodnia='' ";
                    sqlkrc = sqlkrc + " or tkrc.DzienTygodnia='" + nadzień.ToString("dddd").ToUpper() + "' ";

                    if ( nadzień.Date != nadzień1.Date)
                    {
                        sqlkrc = sqlkrc + " or tkrc.DzienTygodnia='" + nadzień1.ToString("dddd").ToUpper() + "' ";
                    }
                    if ( nadzień.Date != nadzień2.Date)
                    {
                        sqlkrc = sqlkrc + " or tkrc.DzienTygodnia='" + nadzień2.ToString("dddd").ToUpper() + "' ";
                    }
                    if ( nadzień.Date != nadzień3.Date)
                    {
                        sqlkrc = sqlkrc + " or tkrc.DzienTygodnia='" + nadzień3.ToString("dddd").ToUpper() + "' ";
                    }
                    sqlkrc += " )";
                }
                else if (nadzień.Year > 2000)
                {
                    sqlkrc = sqlkrc + " and (tkrc.DzienTygodnia='' or tkrc.DzienTygodnia='" + nadzień.ToString("dddd").ToUpper() + "') ";

                }
                // Quantity- and value-tiered rules are excluded; only rules with all four
                // thresholds at 0 count.
                sqlkrc += " and (Tkrc.ILOSC_GROD=0 and Tkrc.ILOSC_GRDO=0 and Tkrc.WARTOSC_GROD=0 and Tkrc.WARTOSC_GRDO=0)";
                sqlkrc += " order by Tkrc.prod_id desc,Tkrc.konh_id desc,Tkrc.grupaaso1 desc,Tkrc.grupaaso2 desc,Tkrc.grupaaso3 desc,Tkrc.grupaaso4 desc,Tkrc.grupaaso5 desc,Tkrc.grupaaso6 desc,Tkrc.grupaaso7 desc,Tkrc.id_gr_konh desc,Tkrc.id_gr_konh2 desc,Tkrc.ID_GRKO_INSTR,Tkrc.nazwaCennika desc,Tkrc.DzienTygodnia desc,Tkrc.DataOD desc,Tkrc.DataDO desc ";
            }

            string countT1 = "";
            try
            {
                string[] fieldssql = new string[1];
                fieldssql[0] = "COUNTT";
                countT1 = pb1.SQL_Select(user, g, idurzadzenia, sqlkrc, fieldssql)[0];
                // A non-empty COUNTT becomes " IN (<value>)", restricting the returned table to
                // rules sharing that countt.
                if (!countT1.Equals("")) countT1 = " IN (" + countT1 + ")";
                pb1.dologuIU(user, g, idurzadzenia, "WARuneknacountt3:" + countT1);
            }
            catch (Exception ex)
            {
                countT1 = " IN (-1)";
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:ID_CENNIKA_2:" + ex.ToString());
                return "Błąd";
            }

            return "(select top 9999999 Tkrc.* from KONTRAHENCI_RABATY_CEN as Tkrc  with (nolock) where  countt " + countT1 + ")";
        }

        /// <summary>
        /// Returns an SQL expression, not an id: isnull of the ID_CENNIKA of the CENNIKI row with
        /// this LCEN_NAZWA_ID whose lcen_data to lcen_dataDO range covers Dzień, else 0. Among
        /// several valid versions, the latest start date wins, and on equal starts the earliest
        /// end.
        /// </summary>
        private string T_CENNIKI_IDC(string user, string g, string idurzadzenia, DateTime Dzień, string cennik)
        {
            try
            {
                string sqltemp1 = "";

                sqltemp1 = sqltemp1 + "isnull((select top 1 p1r.ID_CENNIKA from CENNIKI as p1r  with (nolock) where p1r.LCEN_NAZWA_ID='";
                sqltemp1 = sqltemp1 + cennik + "' and ";
                sqltemp1 = sqltemp1 + zmr.Dat2(user, g, idurzadzenia, (Dzień), "p1r.lcen_data", "p1r.lcen_dataDO");
                sqltemp1 = sqltemp1 + " order by p1r.lcen_data desc,p1r.lcen_dataDO ASC),0)";
                pb1.dologuIU(user, g, idurzadzenia, "T_CENNIKI_IDC:"+sqltemp1);
                return sqltemp1;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:T_CENNIKI_IDC:" + ex.ToString());
                return "Błąd";
            }
        }




        /// <summary>
        /// Checks whether a loyalty-card purchase of kwotabutto would exceed the card's daily,
        /// 7-day or 30-day spending limit. Limits come from the newest active card row with this
        /// EAN, and a limit of 0 or an unparsable one is skipped. Replies "ok", the first limit
        /// exceeded, or "Błąd" on any failure.
        /// </summary>
        [WebMethod]
        public string POS_Karta_limit(string user, string g, string idurzadzenia, string sklep_kod, string dzienYYYYMMDD, string Karta,string kwotabutto)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_Karta_limit")) return "Błąd";
                
                pb1.dologuIU(user, g, idurzadzenia, "POS_Karta_limit:dzienYYYYMMDD:" +sklep_kod);
                pb1.dologuIU(user, g, idurzadzenia, "POS_Karta_limit:dzienYYYYMMDD:" + dzienYYYYMMDD);
                pb1.dologuIU(user, g, idurzadzenia, "POS_Karta_limit:dzienYYYYMMDD:" + Karta);




                // zmr.ToDateTimeYYYYMMDD parses the day; each window below ends on this date.
                DateTime doOdnia = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
                pb1.dologuIU(user, g, idurzadzenia, "POS_Karta_limit:DOdnia:" + doOdnia.ToString());

                string sql = string.Format(@"SELECT NazwiskoiImie
                        ,Limit1Kw
                        ,Limit7Kw
                        ,Limit30Kw
                        from  Karty_lojalnosciowe  
                        where ean='"+zmr.ReplaceAmrykany(Karta)+@"' and active=-1 order by id_kartyl desc", "", "","");
                string [] fieldssql=new string[4];
                fieldssql[0]="NazwiskoiImie";
                fieldssql[1]="Limit1Kw";
                fieldssql[2]="Limit7Kw";
                fieldssql[3]="Limit30Kw";
                
                // Splitting on "#" puts NazwiskoiImie at index 0 and the three limits at 1 to 3.
                // If the answer has fewer than four parts, indexing throws and the catch replies
                // "Błąd".
                string[] Dane = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, fieldssql, "#", "!@$!").Split(new string[] { "#" }, StringSplitOptions.None);

                // decimal.TryParse uses the current culture and leaves 0 on failure. These values
                // only decide whether a limit is checked; the SQL compares against the limit text
                // itself.
                decimal kwota1=0;
                decimal.TryParse(Dane[1],out kwota1);
                decimal kwota7 = 0;
                decimal.TryParse(Dane[2], out kwota7);
                decimal kwota30 = 0;
                decimal.TryParse(Dane[3], out kwota30);
                decimal kwotabut = 0;
                decimal.TryParse(kwotabutto, out kwotabut);
                

                if (kwota1 > 0)
                {
                    // HAVING compares the card's turnover in the window plus the new amount with
                    // the limit. With a limit of 100, 80 already spent and kwotabutto 30, 110 >
                    // 100, so the row '1' comes back. Commas in both numbers are turned into dots
                    // for SQL.
                    string sql1 = string.Format(@"SELECT '1' as przekroczone from dok_par_zawart as dpz inner join dok_par as d on dpz.ddout_id=d.ddout_id where nr_larty_klienta='"+zmr.ReplaceAmrykany(Karta)+@"' and {0} having sum(zddout_wart_b)+"+kwotabutto.Replace(",",".") + ">"+Dane[1].Replace(",", "."), zmr.Dat(user, g, idurzadzenia, doOdnia, "d.ddout_data_wyst", doOdnia));
                    string[] fieldssq1l = new string[1];
                    fieldssq1l[0] = "przekroczone";
                    // Only an answer exactly equal to "1#!@$!" counts as the daily limit being
                    // exceeded; the weekly and monthly checks compare with "7#!@$!" and "30#!@$!".
                    if (pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql1, fieldssq1l, "#", "!@$!").Equals("1#!@$!"))
                    {
                        return "przekroczony limit dzienny";
                    }

                }
                if (kwota7 > 0)
                {
                    // The weekly window runs from seven days before the day up to the day, through
                    // zmr.Dat.
                    string sql1 = string.Format(@"SELECT '7' as przekroczone from dok_par_zawart as dpz inner join dok_par as d on dpz.ddout_id=d.ddout_id where nr_larty_klienta='"+zmr.ReplaceAmrykany(Karta)+@"' and {0} having sum(zddout_wart_b)+" + kwotabutto.Replace(",", ".") + ">" + Dane[2].Replace(",", "."), zmr.Dat(user, g, idurzadzenia, doOdnia.AddDays(-7), "d.ddout_data_wyst", doOdnia));
                    string[] fieldssq1l = new string[1];
                    fieldssq1l[0] = "przekroczone";
                    if (pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql1, fieldssq1l, "#", "!@$!").Equals("7#!@$!"))
                    {
                        return "przekroczony limit tygodniowy";
                    }

                }
                if (kwota30 > 0)
                {
                    // The monthly window is the same check over the thirty days before the day.
                    string sql1 = string.Format(@"SELECT '30' as przekroczone from dok_par_zawart as dpz inner join dok_par as d on dpz.ddout_id=d.ddout_id where nr_larty_klienta='"+zmr.ReplaceAmrykany(Karta)+@"' and {0} having sum(zddout_wart_b)+" + kwotabutto.Replace(",", ".") + ">" + Dane[3].Replace(",", "."), zmr.Dat(user, g, idurzadzenia, doOdnia.AddDays(-30), "d.ddout_data_wyst", doOdnia));
                    string[] fieldssq1l = new string[1];
                    fieldssq1l[0] = "przekroczone";
                    if (pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql1, fieldssq1l, "#", "!@$!").Equals("30#!@$!"))
                    {
                        return "przekroczony limit miesięczny";
                    }

                }
                // Checks run daily, then weekly, then monthly, and the first one exceeded decides
                // the reply.
                return "ok";
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_Zamowienia_Lista_pozycje:" + ex.ToString());
                return "Błąd";

            }
        }


        /// <summary>
        /// Lists per-product quantities ordered for a store on a day. For orders of the customer
        /// whose konh_kod is sklep_kod, ilosc1 to ilosc8 are summed per prod_kod. Records are
        /// joined with "!@$!" and fields with "#".
        /// </summary>
        [WebMethod]
        public string POS_Zamowienia_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_kod, string dzienYYYYMMDD,string nrKursu)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_Zamowienia_Lista_pozycje")) return "Błąd";
                
                pb1.dologuIU(user, g, idurzadzenia, "POS_Zamowienia_Lista_pozycje:dzienYYYYMMDD:" + dzienYYYYMMDD);

                DateTime doOdnia = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
                pb1.dologuIU(user, g, idurzadzenia, "POS_Zamowienia_Lista_pozycje:DOdnia:" + doOdnia.ToString());

                // Each sum is rounded to 3 places, cast to text and stripped of ".000000":
                // "5.000000" becomes "5", while other values keep their digits. An unknown store
                // code gives konh_id 0 through isnull; placeholder {0} receives an empty string.
                string sql = string.Format(@"SELECT 
                        p.prod_kod
                        ,0 as id_poz
                        ,'' AS nazwa
                        ,replace(cast(sum(round((dzz.ilosc1),3)) as nvarchar),'.000000','') as ilosc1
                        ,replace(cast(sum(round((dzz.ilosc2),3)) as nvarchar),'.000000','') as ilosc2
                        ,replace(cast(sum(round((dzz.ilosc3),3)) as nvarchar),'.000000','') as ilosc3
                        ,replace(cast(sum(round((dzz.ilosc4),3)) as nvarchar),'.000000','') as ilosc4
                        ,replace(cast(sum(round((dzz.ilosc5),3)) as nvarchar),'.000000','') as ilosc5
                        ,replace(cast(sum(round((dzz.ilosc6),3)) as nvarchar),'.000000','') as ilosc6
                        ,replace(cast(sum(round((dzz.ilosc7),3)) as nvarchar),'.000000','') as ilosc7
                        ,replace(cast(sum(round((dzz.ilosc8),3)) as nvarchar),'.000000','') as ilosc8
                        ,'' as sys_op
                        ,'' as opis
                        from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                        inner join produkty as p on dzz.prod_id=p.prod_id
                        where dz.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE konh_kod = '{1}'),0)
                        and dzz.prod_id=p.prod_id
                        and {2}                            
                        group by p.prod_kod
                        order by p.prod_kod", "", zmr.ReplaceAmrykany(sklep_kod), zmr.Dat(user, g, idurzadzenia, doOdnia, "Dz.DATA", doOdnia));
                
                // Output order follows this array, so opis comes before sys_op, although the
                // SELECT lists them the other way round.
                string [] fieldssqllist=new string[13];
                fieldssqllist[0]="prod_kod";
                fieldssqllist[1]="id_poz";
                fieldssqllist[2]="nazwa";
                fieldssqllist[3]="ilosc1";
                fieldssqllist[4]="ilosc2";
                fieldssqllist[5]="ilosc3";
                fieldssqllist[6]="ilosc4";
                fieldssqllist[7]="ilosc5";
                fieldssqllist[8]="ilosc6";
                fieldssqllist[9]="ilosc7";
                fieldssqllist[10]="ilosc8";
                fieldssqllist[11]="opis";
                fieldssqllist[12]="sys_op";
                
                string wynik = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql,fieldssqllist, "#", "!@$!");

                return wynik;

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_Zamowienia_Lista_pozycje:" + ex.ToString());
                return "Błąd";

            }
        }


    }
}
