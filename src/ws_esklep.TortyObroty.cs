/*
 * Web methods that edit an order's date and comments, read and rewrite the descriptive fields of
 * an order position, list dictionary entries, and total document values per day for one shop. Each
 * method first checks the caller with pb1.IsTokenOkIU and logs through pb1. It then builds SQL
 * text and runs it through pb1. Every method answers with a string: a success marker, the result
 * returned by pb1's select helpers, or "Błąd". The descriptive-field list reads the rows that the
 * add-position method writes into DOK_ZAM_ZAWART_CECHY, matched on order, product, position, kurs
 * and wyjazd 0.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using System.Net.Mail;

using System.Data.SqlTypes;
using System.Globalization;

namespace welrotix
{
    public partial class ws_esklep : System.Web.Services.WebService
    {
        /// <summary>
        /// t_FT_N opens an SQL expression and each TSQL_ string closes it. For example, t_FT_N +
        /// "x" + TSQL_0K00 gives replace(CAST(x AS decimal(19,2)),'.',','), which rounds to two
        /// places and swaps the decimal point for a comma.
        /// </summary>
        private String t_FT_N = "replace(CAST(";
        /// <summary>
        /// The T_ strings are .NET numeric format patterns with zero to five decimal places. They
        /// sit alongside the SQL fragments with the same suffix.
        /// </summary>
        private String T_0 = "0";
        private String TSQL_0 = " AS decimal(19,0)),'.',',')";
        private String T_0K0 = "0.0";
        private String TSQL_0K0 = " AS decimal(19,1)),'.',',')";
        private String T_0K00 = "0.00";
        private String TSQL_0K00 = " AS decimal(19,2)),'.',',')";
        private String T_0K000 = "0.000";
        private String TSQL_0K000 = " AS decimal(19,3)),'.',',')";
        private String T_0K0000 = "0.0000";
        private String TSQL_0K0000 = " AS decimal(19,4)),'.',',')";
        private String T_0K00000 = "0.00000";

        /// <summary>
        /// One instance per service object. Every token check, log entry and SQL statement in these
        /// methods goes through it.
        /// </summary>
        private Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "esklep");
        private Proste zmr = new Proste();
        private Wspolne zmw = new Wspolne();
        private getID zmi = new getID();
        ws_sys_procs zms = new ws_sys_procs();
        ws_emag_procs zmm = new ws_emag_procs();
        /// <summary>
        /// SQL expression on alias dzz: the issued quantity minus six separate deduction columns.
        /// Any query using it must alias the items table as dzz.
        /// </summary>
        private String pole_zwr = @"dzz.zddout_ilosc-dzz.zddout_ilosc_braki-dzz.ZDDOUT_ILOSC_BRAKI_unas-dzz.ZDDOUT_ILOSC_UTYLIZACJA-dzz.ZDDOUT_ILOSC_zwrotznadwyzki-dzz.ZDDOUT_ILOSC_NIEWROCILO-dzz.ZDDOUT_ILOSC_WYBRAKI";

        /// <summary>
        /// Reparses the text as a 64-bit integer and prints it back, so only a plain integer
        /// reaches the SQL text. For example, " 042 " becomes "42". Non-numeric text throws
        /// FormatException, values beyond the long range throw OverflowException, and null fails on
        /// Trim. In the callers, each of these lands in the catch block.
        /// </summary>
        private static string Liczba(string wartosc)
        {
            return long.Parse(wartosc.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }




        /// <summary>
        /// Sets the date column of one dok_zam row to the parsed day. Only the exact reply
        /// "wykonano" from WykonajIIN_pusta counts as success. Sklep_skr is logged but not used in
        /// the query.
        /// </summary>
        [WebMethod]
        public string mk_Zmien_zam_dta(string user, string g, string idurzadzenia, string Sklep_skr, string dzienYYYYMMDD,string zamid)
        {

            // The token check sits outside the try, so an exception thrown here is not caught or
            // logged by this method.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zmien_zam_dta"))
            { return "Błąd"; }


            try
            {

                pb1.dologuIU(user, g, idurzadzenia, "mk_Zmien_zam_dta");
                pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Zmien_zam_dta:oddnia:" + dzienYYYYMMDD);
                DateTime oddnia = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
                pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Zmien_zam_dta:ODdnia:" + oddnia.ToString());
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zmien_zam_dta:" + Sklep_skr);
                string zap = "";

                // The date is written with its time part, in yyyy-MM-dd HH:mm:ss format. An
                // invalid zamid makes Liczba throw, which leads to "Błąd".
                zap = String.Format(@"
                                update t set data='{1}' from dok_zam as t where zam_id={0}", Liczba(zamid), oddnia.ToString("yyyy-MM-dd HH:mm:ss"));
                if (pb1.WykonajIIN_pusta(user, g, idurzadzenia, zap).Equals("wykonano"))
                {

                    return "wykonano";
                }
                else { return "Błąd"; }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Zmien_zam_dta:" + e.ToString());
                return "Błąd";
            }

        }

        /// <summary>
        /// Works in two steps. First it inserts a comment row keyed by order, wyjazd 0, product and
        /// position. Then it writes the text into a column chosen by kurs. A product short name
        /// that is not found resolves to prod_id 0 in both statements, so the two statements still
        /// address the same row.
        /// </summary>
        [WebMethod]
        public string mk_Zmien_zam_komentarz(string user, string g, string idurzadzenia, string dokid, string id_poz, string kurs, string prod_naz_skrot, string tekst)
        {

            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zmien_zam_komentarz"))
            { return "Błąd"; }

            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zmien_zam_komentarz(DDOUT_ID):" + dokid);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zmien_zam_komentarz(id_poz):" + id_poz);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zmien_zam_komentarz(tekst):" + tekst);
                string zap2 = "";
                zap2 = @"insert into [DOK_ZAM_komentarze]  ([zam_id], wyjazd,[prod_id],id_poz) 
                            values (
                             " + Liczba(dokid) + @"
                            ,0
                            ,isnull((select top 1 [prod_id] from produkty where prod_naz_skrot='" + zmr.ReplaceAmrykany(prod_naz_skrot) + @"'),0)
                            ," + Liczba(id_poz) + ")";
                // The insert's reply is not checked; only the update's reply decides the result.
                // Each call adds a new row, and the update below then writes to every row with the
                // same key.
                pb1.WykonajIIN(user, g, idurzadzenia, zap2);
                string zap = "";
                // {2} is appended to the column name. For example, kurs "2" targets column tekst2,
                // so kurs must be a number for which such a column exists.
                zap = String.Format(@"
                                update t set tekst{2}='{1}' from DOK_ZAM_komentarze as t where zam_id={0} and prod_id=isnull((select top 1 [prod_id] from produkty where prod_naz_skrot='{4}'),0) and wyjazd=0 and id_poz={3}", Liczba(dokid), zmr.ReplaceAmrykany(tekst), Liczba(kurs), Liczba(id_poz), zmr.ReplaceAmrykany(prod_naz_skrot));
                if (pb1.WykonajIIN_pusta(user, g, idurzadzenia, zap).Equals("wykonano"))
                {

                    return "mk_Zmien_zam_komentarz:wykonano";
                }
                else { return "Błąd"; }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Zmien_zam_komentarz:" + e.ToString());
                return "Błąd";
            }

        }


        /// <summary>
        /// Lists the active rows of S_Zamowienia_detal in id_lp order and fills wartosc for each.
        /// When id_cechy is non-zero, the value is the OpisCechy stored for this order, product,
        /// position and kurs. Otherwise, rodzajpola 1 gives the order date as text, rodzajpola 7
        /// gives TEKST1 of the order-level comment (prod_id 0, id_poz 0), and any other value gives
        /// an empty string.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Torty_Lista_pozycje_opisowo(string user, string g, string idurzadzenia, string sklep_skrot, string dokid, string id_poz, string kurs, string prod_naz_skrot)
        {

            try
            {

                // Unlike the other methods, the token is checked inside the try, and failures here
                // return a message that includes the exception text.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Zamowienia_Torty_Lista_pozycje_opisowo-Błąd:";
                }
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo:sklep_skrot:" + sklep_skrot);
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo:dokid:" + dokid);
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo:id_poz:" + id_poz);

                // The product id is inserted unquoted as dzz.prod_id={4}, so the text returned
                // here must be a number for the query to parse.
                string prod_idcy = zms.SYS_PID(user, g, idurzadzenia, zmr.ReplaceAmrykany(prod_naz_skrot));

                string sel01 = String.Format(@"Select id_lp,Nazwa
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
                ", Liczba(dokid), zmr.ReplaceAmrykany(user)
                 , zmr.DatDokładnie(user, g, idurzadzenia, DateTime.Today, "d.data_utworzenia", DateTime.Now.AddHours(1))
                 , Liczba(kurs)
                , prod_idcy, Liczba(id_poz));


                // Lists the column names handed to SQL_SelectStr_pusta for reading each row. ID
                // carries the order id repeated on every row.
                string[] kol = {"ID", "id_lp"
                                        , "Nazwa"
                                        , "wartosc", "Rodzajpola", "blokada", "komunikat","id_cechy"};
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sel01, kol, "#", "!@$!");



            }
            catch (Exception er)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zamowienia_Torty_Lista_pozycje_opisowo:" + er.ToString());
                return "Zamowienia_Torty_Lista_pozycje_opisowo-Błąd:" + er.ToString();
            }




        }

        /// <summary>
        /// Replaces the stored value of one feature (NRCECHY) of an order position. The first
        /// non-empty argument sets the value, in this order: kwota, then tekst, then the date. If
        /// all three are empty, an empty string is stored. A null argument throws in the Equals
        /// checks, and that ends in "Błąd".
        /// </summary>
        [WebMethod]
        public string Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje(string user, string g, string idurzadzenia, string dokid, string id_poz, string kurs, string prod_naz_skrot, string NRCECHY, string kwota, string tekst, string dzienYYYYMMDD)

        {

            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje"))
            { return "Błąd"; }

            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje(DDOUT_ID):" + dokid);
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje(id_poz):" + id_poz);
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje(kwota):" + kwota);
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje(tekst):" + tekst);
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje(dataYYYYMMDD):" + dzienYYYYMMDD);
                string zap = "";
                // Deleting any row with the same key first means that repeated calls leave one
                // current value instead of piling up rows. The reply assigned to zap here is
                // overwritten on the next line.
                zap = pb1.WykonajUPD(user, g, idurzadzenia, @"delete from DOK_ZAM_ZAWART_CECHY  where 
                              zam_id=" + Liczba(dokid) + " and prod_id=isnull((select top 1 [prod_id] from produkty where prod_naz_skrot='" + zmr.ReplaceAmrykany(prod_naz_skrot) + @"'),0) and Wyjazd=0 and KURS=" + Liczba(kurs) + " and NRCECHY=" + Liczba(NRCECHY) + " and id_poz=" + Liczba(id_poz));

                zap = @"insert into [DOK_ZAM_ZAWART_CECHY] ([zam_id], kurs,wyjazd,[prod_id],id_poz,NRCECHY,sur_id,OpisCechy) 
                            values (
                             " + Liczba(dokid) + @"
                            ," + Liczba(kurs) + @"
                            ,0
                            ,isnull((select top 1 [prod_id] from produkty where prod_naz_skrot='" + zmr.ReplaceAmrykany(prod_naz_skrot) + @"'),0)
                            ," + Liczba(id_poz) + @"
                            ," + Liczba(NRCECHY) + @"
                            ,isnull((select top 1 [prod_id] from produkty where prod_naz_skrot='" + zmr.ReplaceAmrykany("!") + @"'),0)
                            ";
                if (!kwota.Equals(""))
                {
                    // Amounts are stored as text with a dot separator, so "12,50" becomes '12.50'.
                    // Single quotes are doubled so they stay inside the SQL literal.
                    zap += ",'" + kwota.Replace(",", ".").Replace("'", "''") + "'";
                }
                else if (!tekst.Equals(""))
                {
                    zap += ",'" + tekst.Replace("'", "''") + "'";
                }
                else if (!dzienYYYYMMDD.Equals(""))
                {
                    DateTime ten = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje:data:" + ten.ToString());

                    // Only the day is stored, as yyyy-MM-dd. The descriptive-field list returns
                    // this text unchanged for the feature.
                    zap += ",'" + ten.ToString("yyyy-MM-dd") + "'";
                }
                else
                    zap += ",''";

                zap += ")";
                zap = pb1.WykonajIIN(user, g, idurzadzenia, zap);
                // Success returns the method name with the order id. Any other reply from
                // WykonajIIN is passed back as is, and an empty reply becomes "!pusta!".
                if (zap.Equals("wykonano"))
                {
                    zap = "Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje:" + dokid;
                }
                if (zap.Equals("")){ zap = "!pusta!"; };
                return zap;
            }
            catch (Exception er)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje:" + er.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns the names of the active entries in dictionary slownik, ordered by id_lp. A
        /// non-numeric slownik makes Liczba throw, which leads to "Błąd".
        /// </summary>
        [WebMethod]
        public string Zamowienia_Torty_Lista_Slowniki(string user, string g, string idurzadzenia, string slownik)
        {

            try
            {

                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_Slowniki"))
                {
                    return "Błąd";
                }


                string sel01 = "";

                sel01 = String.Format(@"SELECT 
                  nazwa
                  from S_Zamowienia_detal_slownik where 1=1
                    and active<>0
                    and id_zd=" + Liczba(slownik) + @"
                    order by id_lp");





                string[] kol = {"nazwa"};

                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sel01, kol, "", "!@$!");
            }
            catch (Exception er)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "błąd:Zamowienia_Torty_Lista_Slowniki:" + er.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Sums gross values (net plus VAT) of RW, PW and PAR documents for one shop, grouped by
        /// day and type. RW and PW rows are matched on konh_id and PAR rows on id_sklepu, both
        /// against the KONH_ID of the shop's short name. That id is 0 when the name is not found.
        /// For example, two RW documents on the same day worth 100+23 and 50+11.5 give one row with
        /// kwota 184.5.
        /// </summary>
        [WebMethod]
        public string ZEST_OBROTY(string user, string g, string idurzadzenia,  string sklep_skrot, string oddnia, string dodnia)
        {
            try
            {

                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ZEST_OBROTY"))
                {
                    return "Błąd";
                   
                }
                pb1.dologuIU(user, g, idurzadzenia, "ZEST_OBROTY:oddnia:" + oddnia);
                // Both bounds are read in month/day/year order, with '/', ':' and ',' passed to
                // the parser.
                DateTime oddniaic = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "ZEST_OBROTY:ODdnia:" + oddniaic.ToString());
                pb1.dologuIU(user, g, idurzadzenia, "ZEST_OBROTY:dodnia:" + dodnia);
                DateTime dodniaic = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "ZEST_OBROTY:DOdnia:" + dodniaic.ToString());
                // The day key is the first 10 characters of convert style 120, which is
                // yyyy-mm-dd. Grouping on that key merges all documents from the same calendar
                // day.
                string sel01 = String.Format(@"
                    Select  dzienYYYYMMDDk ,typ,sum(wartosc) as kwota from 
                    (
                      Select substring(convert(nvarchar,ddout_data_wyst,120),1,10) as dzienYYYYMMDDk ,'RW' as typ,(ddout_wart_n+ddout_wart_vat) as wartosc
                      from  [dok_rw] as d
                      where d.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                      {1}
                      union all
                      Select substring(convert(nvarchar,ddout_data_wyst,120),1,10) as dzienYYYYMMDDk ,'PW' as typ,(ddout_wart_n+ddout_wart_vat) as wartosc
                      from  [dok_pw] as d
                      where d.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                      {1}
                      union all
                      Select substring(convert(nvarchar,ddout_data_wyst,120),1,10) as dzienYYYYMMDDk ,'PAR' as typ,(ddout_wart_n+ddout_wart_vat) as wartosc
                      from  [dok_par] as d
                      where d.id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                      {1}
                    ) as t
                    group by t.dzienYYYYMMDDk ,t.typ
                    ", zmr.ReplaceAmrykany(sklep_skrot), "and " + zmr.Dat(user, g, idurzadzenia, oddniaic, "d.ddout_data_wyst", dodniaic));

                string[] kol = {"dzienYYYYMMDDk","typ","kwota"};
                // A failing select returns "Błąd" from this inner catch without writing to the
                // error log. The outer catch logs only failures that happen while the query is
                // being built.
                try
                {

                    return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sel01, kol, "#", "!@$!");
                }
                catch
                {

                    return "Błąd";
                }

            }
            catch (Exception er)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:ZEST_OBROTY" + er.ToString());
                return "Błąd";
            }
        }
    }
}
