/*
 * Exposes web methods for orders, apparently cake orders judging by the method names: creating or
 * re-dating an order, storing per-position comments and feature values, listing the descriptive
 * fields of an order position, listing dictionary entries and listing contractors for a sales
 * representative. Every method follows the same path: check the token through pb1, log the inputs,
 * build a SQL string from the parameters and run it through pb1, then answer with a plain string.
 * Failures are caught and reported as "Błąd" or a message prefixed with the method name rather
 * than as SOAP faults. Numeric parameters go through LiczbaCalkowita before they are placed in
 * SQL.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace welrotix
{
    /// <summary>
    /// Summary description for ws_eodbiorcy
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public partial class ws_eodbiorcy : System.Web.Services.WebService
    {
        private string t_FT_N = "replace(CAST(";
        private string T_0 = "0";
        private string TSQL_0 = " AS decimal(19,0)),'.',',')";
        private string T_0K0 = "0.0";
        private string TSQL_0K0 = " AS decimal(19,1)),'.',',')";
        private string T_0K00 = "0.00";
        private string TSQL_0K00 = " AS decimal(19,2)),'.',',')";
        private string T_0K000 = "0.000";
        private string TSQL_0K000 = " AS decimal(19,3)),'.',',')";
        private string T_0K0000 = "0.0000";
        private string TSQL_0K0000 = " AS decimal(19,4)),'.',',')";
        private string T_0K00000 = "0.00000";

        /// <summary>
        /// Created once per service instance with fixed connection arguments; every web method
        /// below uses it for the token check, logging and all SQL reads and writes.
        /// </summary>
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "eodbiorcy");
        Proste zmr = new Proste();
        Wspolne zmw = new Wspolne();
        getID zmi = new getID();
        ws_sys_procs zms = new ws_sys_procs();
        ws_emag_procs zmm = new ws_emag_procs();

        private string pole_zwr = "dzz.zddout_ilosc-dzz.zddout_ilosc_braki-dzz.ZDDOUT_ILOSC_BRAKI_unas-dzz.ZDDOUT_ILOSC_UTYLIZACJA-dzz.ZDDOUT_ILOSC_zwrotznadwyzki-dzz.ZDDOUT_ILOSC_NIEWROCILO-dzz.ZDDOUT_ILOSC_WYBRAKI";

        /// <summary>
        /// Trims the text and parses it as a signed whole number with invariant culture, then
        /// prints it back, so " 42 " becomes "42" and "-7" stays "-7". Null is treated as an empty
        /// string, which fails to parse. Input such as "4.5", "abc" or a value beyond the range of
        /// long throws, and every caller's catch then turns that into its error reply.
        /// </summary>
        private string LiczbaCalkowita(string wartosc)
        {
            return long.Parse((wartosc ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the id of an order for a shop, production group, day, holiday flag and
        /// recipient, creating it first when none exists. A new order also gets a driver row. The
        /// reply is the order id or "Błąd", or the driver insert's own result text when that insert
        /// does not report "wykonano".
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_dta(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dzienYYYYMMDD, string czyswiateczne, string odbiorca,string ZRODLO_IMPORTU)
        {
            string idzam = "";

            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta"))
                return "Błąd";
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta");
                pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:oddnia:" + dzienYYYYMMDD);
                // The day arrives as text in YYYYMMDD form and is converted once; the same
                // DateTime feeds both the lookup filter and the inserted date.
                DateTime oddnia = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
                pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:ODdnia:" + oddnia.ToString());
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:" + Sklep_skr);
                // The production-group filter is built once and reused in the existing-order
                // lookup, the driver lookup and the re-read of the new id, so all three select
                // within the same group.
                string s_gruprod= zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));

                string sql;
                sql = "";
                sql = String.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne={3}
                        and odbiorcastr='{4}'", zmr.ReplaceAmrykany(Sklep_skr) ,s_gruprod, zmr.Dat(user, g, idurzadzenia, oddnia, "Dz.data", oddnia),LiczbaCalkowita(czyswiateczne), zmr.ReplaceAmrykany(odbiorca));
                // When program setting "psp2000!" reads "1", the lookup also has to match the
                // import source, so the same shop and day with a different source does not count
                // as an existing order and a new one is created.
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp2000!") == "1")
                {
                    sql += " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(ZRODLO_IMPORTU) + "'";
                }

                string[] par1 = { "zam_id" };
                string[] wynik1 = pb1.SQL_Select(user, g, idurzadzenia, sql, par1);
                // Reading the first result is wrapped on its own; any exception here is only
                // logged and the method goes on to create a new order, so a failed lookup behaves
                // like "no order yet".
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + wynik1[0]);
                    if (!wynik1[0].Equals(""))
                    {
                        idzam = wynik1[0];
                        return wynik1[0];
                    }
                }
                catch (Exception exc)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + exc);
                }

                string kier = "";
                // The driver is taken from the contractor's driver row with an empty template and
                // wyjazd 0, narrowed by the same group filter; if nothing is read, kier stays
                // empty.
                if (idzam.Equals(""))
                {
                    string sqlkier = string.Format(@"SELECT top 1 kier_id1 
                                    FROM kontrahenci_kierowcy as dz  
                                    where dz.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                    and dz.SZABLON=''
                                    and dz.wyjazd=0
                                    {1}
                                    ", zmr.ReplaceAmrykany(Sklep_skr) , s_gruprod  );
                    string[] par2 = { "kier_id1" };
                    string[] wynik2 = pb1.SQL_Select(user, g, idurzadzenia, sqlkier, par2);
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + kier);
                        kier = wynik2[0];
                    }
                    catch (Exception exc)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + exc);
                    }
                }

                sql = "";

                // Status is fixed at 1 in the inserted values. The group id comes from the group
                // name matched against Grupa_w_Zam (0 if none). tryb becomes 3 when the shop's
                // contractor has DOKRODZ_ID 4, otherwise the isnull fallback gives 1. The import
                // source is wrapped in quotes here because its placeholder has none in the
                // template.
                sql = string.Format(@"
                                Insert into [dok_zam]
                                (data,KONH_ID,STATUS_ID,[ID_GRPROD],czyswiateczne,ZRODLO_IMPORTU,tryb,odbiorcastr) 
                                Values(
                                '{2}'
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{3}'),0)
                                ,{4}
                                ,{5}
                                ,isnull((select top 1 3 FROM kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot= '{0}' and DOKRODZ_ID=4),1)
                                ,'{6}'
                                )"
                        , zmr.ReplaceAmrykany(Sklep_skr)
                        , zmr.ReplaceAmrykany(Status)
                        , oddnia.ToString("yyyy-MM-dd HH:mm:ss")
                        , zmr.ReplaceAmrykany(GrupaProd)
                        , LiczbaCalkowita(czyswiateczne)
                        , "'" + zmr.ReplaceAmrykany(ZRODLO_IMPORTU) + "'"
                        , zmr.ReplaceAmrykany(odbiorca)



                               );

                // Only the exact reply "wykonano" counts as success; anything else from the insert
                // ends the method with "Błąd".
                if (pb1.WykonajIIN_pusta(user, g, idurzadzenia, sql) == "wykonano")
                {
                    // The new order's id is obtained by re-reading the highest ZAM_ID that matches
                    // the import source, the shop and the group filter, not by the date or
                    // recipient.
                    string sql2 = string.Format(@"SELECT top 1 ZAM_ID FROM DOK_ZAM as dz where ZRODLO_IMPORTU='{0}' and dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{1}'),0)", zmr.ReplaceAmrykany(ZRODLO_IMPORTU), zmr.ReplaceAmrykany(Sklep_skr));
                    sql2 += s_gruprod;
                    sql2 += string.Format(@"order by ZAM_ID desc");

                    string[] par = { "ZAM_ID" };
                    string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, sql2, par);
                    try
                    {
                        string idzam22 = wynik[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:" + idzam22);
                        if (idzam22.Equals("")) return "Błąd";

                        // With no driver found, "0" is stored so the insert below still gets a
                        // numeric literal in every driver column.
                        if (kier.Equals(""))
                        {
                            kier = "0";
                        }

                        // The one driver id is written into all eight driver columns of the
                        // order's driver row, with wyjazd 0.
                        string sql_kier = string.Format(@"
                                        Insert into [dok_zam_kierowcy](zam_id,wyjazd,kier_id1,kier_id2,kier_id3,kier_id4,kier_id5,kier_id6,kier_id7,kier_id8) 
                                        Values(
                                        {0}
                                        ,0
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        )"
                            , idzam22
                            , zmr.ReplaceAmrykany(kier));
                        String wynik2 = pb1.WykonajIIN_pusta(user, g, idurzadzenia, sql_kier);
                        // If this second insert fails, the order row already exists; the caller
                        // gets the insert's reply instead of the id.
                        if (wynik2.Equals("wykonano") == false) return wynik2;

                        return idzam22;
                    }
                    catch (Exception exc)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + exc);
                        return "Błąd";
                    }

                }
                else return "Błąd";

            }
            catch (Exception exc)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_dta:" + exc);
                return "Błąd";
            }

        }
        /// <summary>
        /// Moves an existing order to another day. The date is stored with a 00:00:00 time part
        /// taken from the parsed YYYYMMDD text. Sklep_skr is only logged and does not narrow the
        /// update; zamid must be a whole number or the catch answers "Błąd".
        /// </summary>
        [WebMethod]
        public string mk_Zmien_zam_dta(string user, string g, string idurzadzenia, string Sklep_skr, string dzienYYYYMMDD, string zamid)
        {
         
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zmien_zam_dta"))
                return "Błąd";
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zmien_zam_dta");
                pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Zmien_zam_dta:oddnia:" + dzienYYYYMMDD);
                DateTime oddnia = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
                pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Zmien_zam_dta:ODdnia:" + oddnia.ToString());
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zmien_zam_dta:" + Sklep_skr);

                string sql;
                sql = "";
                sql = string.Format(@"
                                update t set data='{1}' from dok_zam as t where zam_id={0}", 
                                LiczbaCalkowita(zamid)
                                 , oddnia.ToString("yyyy-MM-dd HH:mm:ss")
                               );

                if (pb1.WykonajIIN_pusta(user, g, idurzadzenia, sql) == "wykonano")
                {

                    return "wykonano";
                }
                else return "Błąd";

            }
            catch (Exception exc)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Zmien_zam_dta:" + exc);
                return "Błąd";
            }

        }
        /// <summary>
        /// Stores comment text for one product position of an order in two steps: an insert that
        /// creates the comment row, then an update that writes the text. The product is found by
        /// short name, falling back to id 0 when unknown.
        /// </summary>
        [WebMethod]
        public string mk_Zmien_zam_komentarz(string user, string g, string idurzadzenia,string dokid,string id_poz, string kurs,string prod_naz_skrot, string tekst)
        {

            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zmien_zam_komentarz"))
                return "Błąd";
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zmien_zam_komentarz(DDOUT_ID):" + dokid);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zmien_zam_komentarz(id_poz):" + id_poz );
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zmien_zam_komentarz(tekst):" + tekst);

                string sqlx = "insert into DOK_ZAM_komentarze  ([zam_id], wyjazd,[prod_id],id_poz) \r\n                            values (\r\n                             " + LiczbaCalkowita(dokid) + "\r\n                            ,0\r\n                            ,isnull((select top 1 [prod_id] from produkty where prod_naz_skrot='" + zmr.ReplaceAmrykany(prod_naz_skrot) + "'),0)\r\n                            ," + LiczbaCalkowita(id_poz)+")";
                // The insert's reply is not checked, so the reply of the update below decides the
                // outcome whether or not a new row was added.
                pb1.WykonajIIN(user, g, idurzadzenia, sqlx);
                string sql;
                sql = "";
                // kurs selects the column itself: kurs "2" writes into tekst2. Because it passes
                // through LiczbaCalkowita, only a whole number can reach the column name.
                sql = string.Format(@"
                                update t set tekst{2}='{1}' from DOK_ZAM_komentarze as t where zam_id={0} and prod_id=isnull((select top 1 [prod_id] from produkty where prod_naz_skrot='{4}'),0) and wyjazd=0 and id_poz={3}",
                                LiczbaCalkowita(dokid),zmr.ReplaceAmrykany(tekst), LiczbaCalkowita(kurs), LiczbaCalkowita(id_poz), zmr.ReplaceAmrykany(prod_naz_skrot)
                               );

                if (pb1.WykonajIIN_pusta(user, g, idurzadzenia, sql) == "wykonano")
                {

                    return "mk_Zmien_zam_komentarz:wykonano";
                }
                else return "Błąd";

            }
            catch (Exception exc)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Zmien_zam_komentarz:" + exc);
                return "Błąd";
            }

        }
        /// <summary>
        /// Lists the active descriptive fields of an order position, ordered by id_lp, each with
        /// its current value for this order, product, position and kurs. The rows come back as one
        /// string built by pb1 with "#" and "!@$!" as separators, in the column order of par.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Torty_Lista_pozycje_opisowo(string user, string g, string idurzadzenia, string sklep_skrot,string dokid,string id_poz,string kurs,string prod_naz_skrot)
        {

            try
            {

                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Zamowienia_Torty_Lista_pozycje_opisowo-Błąd:";
                }
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo:sklep_skrot:" + sklep_skrot);
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo:dokid:" + dokid);
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo:id_poz:" + id_poz);

                // The product id is resolved once here and placed directly into the value subquery
                // below.
                string id_prod = zms.SYS_PID(user, g, idurzadzenia, zmr.ReplaceAmrykany(prod_naz_skrot));


                // The value column is chosen per field. A field with a nonzero id_cechy shows the
                // stored OpisCechy for this order, product, position and kurs. rodzajpola 1 shows
                // the order date as text, and rodzajpola 7 shows the order-level comment (prod_id
                // 0, id_poz 0) from TEKST1. Every other field shows an empty string. The order id
                // is repeated in every row as ID.
                string sql = string.Format(@"Select id_lp,Nazwa
                ,(case when 
                  S_Zamowienia_detal.id_cechy<>0 
                 then 
                  isnull((select top 1 dzz.OpisCechy from dok_zam_zawart_cechy as dzz where 
                  dzz.zam_id={0} 
                  and dzz.prod_id={4}
                  and dzz.id_poz={5}
                  and dzz.kurs={3} 
                  and dzz.wyjazd=0 
                  and dzz.NRCECHY=S_Zamowienia_detal.id_cechy
                  ),'') 
                else 
                  case when 
                    rodzajpola=1 
                  then 
                      isnull((select top 1 cast(data as nvarchar) from dok_zam where zam_id={0}),'') 
                  else 
                      case when 
                        rodzajpola=7 
                      then 
                        isnull((select top 1 TEKST1 from dok_zam_komentarze as dzzk where dzzk.zam_id={0} and dzzk.prod_id=0 and dzzk.id_poz=0 and dzzk.WYJAZD=0),'') 
                      else 
                          '' 
                      end
                  end
                end)
                as wartosc
                ,{0} as ID
                ,Rodzajpola
                ,'' as blokada
                ,komunikat
                ,id_cechy
                from S_Zamowienia_detal 
                where active<>0 
                order by id_lp
                ", LiczbaCalkowita(dokid), zmr.ReplaceAmrykany(user), zmr.DatDokładnie(user, g, idurzadzenia, DateTime.Today, "d.data_utworzenia", DateTime.Now.AddHours(1)), LiczbaCalkowita(kurs), id_prod,  LiczbaCalkowita(id_poz));

                string[] par = { "ID", "id_lp", "Nazwa", "wartosc", "Rodzajpola", "blokada", "komunikat", "id_cechy" };
                string wynik = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, par, "#", "!@$!");

                return wynik;
            }
            catch (Exception exc)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zamowienia_Torty_Lista_pozycje_opisowo:" + exc);
                // Unlike the other methods, the error reply carries the exception text after the
                // method-name prefix.
                return "Zamowienia_Torty_Lista_pozycje_opisowo-Błąd:"+exc;
            }
        }

        /// <summary>
        /// Saves one feature value of an order position by first deleting any row with the same
        /// order, product, kurs, feature number and position, then inserting a fresh one with
        /// wyjazd 0, so repeated saves replace the value.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje(string user, string g, string idurzadzenia, string dokid, string id_poz, string kurs, string prod_naz_skrot, string NRCECHY, string kwota, string tekst, string dzienYYYYMMDD)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje"))
                return "Błąd";
            try
            {

                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje(DDOUT_ID):" + dokid);
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje(id_poz):" + id_poz);
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje(kwota):" + kwota);
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje(tekst):" + tekst);
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje(dataYYYYMMDD):" + dzienYYYYMMDD);

                // The delete's reply is kept in wynik but overwritten by the insert's reply below,
                // so a failed delete does not stop the insert.
                string wynik = pb1.WykonajUPD(user, g, idurzadzenia, "delete from DOK_ZAM_ZAWART_CECHY  where \r\n                              zam_id="+ LiczbaCalkowita(dokid) + " and prod_id=isnull((select top 1 [prod_id] from produkty where prod_naz_skrot='" + zmr.ReplaceAmrykany(prod_naz_skrot) + "'),0) and Wyjazd=0 and KURS="+ LiczbaCalkowita(kurs) + " and NRCECHY="+LiczbaCalkowita(NRCECHY)+ " and id_poz="+ LiczbaCalkowita(id_poz));

               
                string sqlx = "insert into DOK_ZAM_ZAWART_CECHY  ([zam_id], kurs,wyjazd,[prod_id],id_poz,NRCECHY,sur_id,OpisCechy) \r\n                            values (\r\n                             " + LiczbaCalkowita(dokid) + "\r\n                            ," + LiczbaCalkowita(kurs) + "\r\n                            ,0\r\n                            ,isnull((select top 1 [prod_id] from produkty where prod_naz_skrot='" + zmr.ReplaceAmrykany(prod_naz_skrot) + "'),0)\r\n                            ," + LiczbaCalkowita(id_poz) + "\r\n                            ," + LiczbaCalkowita(NRCECHY) + "\r\n                            ,isnull((select top 1 [prod_id] from produkty where prod_naz_skrot='" + zmr.ReplaceAmrykany("!") + "'),0)\r\n                            ";
                // Only one source fills OpisCechy, in this order: kwota, then tekst, then the
                // date, otherwise an empty string. If kwota is non-empty, tekst and the date are
                // ignored. A null in any of these three parameters throws here and the catch
                // answers "Błąd".
                if (!kwota.Equals(""))
                {
                    // Commas become dots, so "12,50" is stored as "12.50".
                    sqlx += ",'" + zmr.ReplaceAmrykany(kwota.Replace(",", ".")) + "'";
                }
                else
                    if (!tekst.Equals(""))
                {
                    sqlx += ",'" + zmr.ReplaceAmrykany(tekst) + "'";
                }
                else
                   if(!dzienYYYYMMDD.Equals(""))
                {
                    DateTime oddnia = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD); 
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje:data:" + oddnia.ToString());
                    // The date is stored without a time part, for example "20240131" becomes
                    // "2024-01-31".
                    sqlx += ",'" + oddnia.ToString("yyyy-MM-dd") + "'";
                }
                else
                    sqlx += ",''";
                sqlx += ")";

                wynik = pb1.WykonajIIN(user, g, idurzadzenia, sqlx);

                // A successful insert is answered with the method name and the order id; an empty
                // reply becomes "!pusta!", and any other reply is passed back unchanged.
                if (wynik.Equals("wykonano"))
                    wynik = "Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje:" + dokid;

                if (wynik.Equals("")) wynik = "!pusta!";

                return wynik;

            }
            catch (Exception exc)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje:" + exc);
                return "Błąd";
            }
        }
        /// <summary>
        /// Returns the active names of one dictionary, selected by id_zd and ordered by id_lp,
        /// joined by pb1 with "" and "!@$!" as separators. The query text contains no format
        /// placeholders, and the id reaching it is only digits and an optional sign, so
        /// String.Format leaves it unchanged.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Torty_Lista_Slowniki(string user, string g, string idurzadzenia,string slownik)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_Slowniki"))
                {
                    return "Błąd";
                }
                string sqls = "";
                sqls = String.Format(@"SELECT 
                  nazwa
                  from S_Zamowienia_detal_slownik where 1=1
                    and active<>0
                    and id_zd=" + LiczbaCalkowita(slownik) + "\r\n                    order by id_lp");

                string[] par = { "nazwa" };
                string ts = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sqls, par, "", "!@$!");
                return ts;
            }
            catch (Exception exc)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "błąd:Zamowienia_Torty_Lista_Slowniki:" + exc.ToString());
                return "Błąd";

            }
        }
        /// <summary>
        /// Returns the short names of active contractors with kartotekakh 'KO' that also have a row
        /// in kontrahenci_parametry, sorted by short name. The token is checked under the name
        /// "Zwroc_List_Kontrahentow".
        /// </summary>
        [WebMethod]
        public string Zwroc_List_Kontrahentow_przedstawiciel(string user, string g, string idurzadzenia, string przedstawiciel)
        {

            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_List_Kontrahentow"))
            {
                return "Błąd";
            }
            try
            {
                string sql = "Select k.Konh_naz_skrot from KOntrahenci as k inner join kontrahenci_parametry as kp on k.konh_id=kp.konh_id where k.konh_activ<>0 and (k.kartotekakh='KO' )";


                if (zms.SYS_Setup_uzytkownia_READ_BN(user, g, idurzadzenia, "usp575") == "")//tylko swoich bez BN-43
                {

                    // Both sides of the representative match are compared after trailing spaces
                    // are removed, and contractors with a blank representative are excluded from
                    // this filtered list.
                    sql += " and rtrim(k.Przedstawiciel)<>'' and rtrim(k.Przedstawiciel)='" + zmr.ReplaceAmrykany(przedstawiciel) + "'";
                }


                sql += " ORDER BY k.Konh_naz_skrot";

                string[] par = { "Konh_naz_skrot" };

                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, par);
            }
            catch (Exception exc)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_List_Kontrahentow:" + exc);
                return "Błąd";
            }
        }
    }
}
