/*
 * Web methods that return every result, including errors, as a single string. They cover a
 * representative list and a per-customer sales summary, a daily amounts document (RUD) with its
 * lines, an inventory quantity list, and two checks on when orders may be entered. Each method
 * first returns "Brak init" when the shared dokdok field is empty, and then returns early when
 * pb1.IsTokenOkIU fails. Most methods then build SQL text with string.Format and hand it, together
 * with the column names to read, to a pb1 helper whose string they pass back. The RUD methods
 * depend on call order: mk_Dodaj_RUD creates or finds today's header and returns its DDOUT_ID,
 * mk_Dodaj_RUD_pozycje writes amount lines against that id, and mk_RUD_lista reads them back. Most
 * failures are logged through pb1 and returned as text rather than thrown.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Web.Hosting;
using System.Data.Sql;
using System.Globalization;

using System.IO.Compression;

namespace welrotix
{
    public partial class ws_eodbiorca : System.Web.Services.WebService
    {
        /// <summary>
        /// Returns the distinct przedstawiciel values of active kontrahenci rows, which ZEST_BOSW
        /// accepts as its grupa filter. The date range is parsed and written to the log, but the
        /// query itself does not filter on it.
        /// </summary>
        [WebMethod]
        public string ListaGrup_ZEST_BOSW(string user, string g, string idurzadzenia,
            string sklep_skrot, string oddnia, string dodnia)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            // The method name is passed with the token check. On failure the caller receives only
            // the error prefix, with nothing after the colon.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrup_ZEST_BOSW"))
            {
                return "ListaGrup_BOSW-Błąd:";
            }

            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW");

            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW:oddnia:"+oddnia);
            // This parse sits before the try block, so anything the helper throws here is not
            // turned into the "ListaGrup_BOSW-Błąd:" reply below.
            DateTime ODdnia = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW:ODdnia:" + ODdnia.ToString());
            
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW:dodnia:" + dodnia);
            DateTime DOdnia = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW:DOdnia:" + DOdnia.ToString());


            string sql = "";
            sql = string.Format(@"
            Select 
                p.przedstawiciel as grupa7
                from kontrahenci as p 
                where p.konh_activ<>0");
            // GROUP BY leaves one row per przedstawiciel value, so duplicates across customers
            // collapse and all NULL values form one group.
            sql += string.Format(" group by p.przedstawiciel");
            try
            {
                string[] Fields = { "grupa7" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, Fields);
            }
            catch (Exception w)
            {
                // The full exception text, including the stack trace, is both logged and sent back
                // to the caller.
                pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW-Błąd:" + w.ToString());
                return "ListaGrup_BOSW-Błąd:" + w.ToString();
            }


        }



        /// <summary>
        /// Builds a per-customer sales summary for active customers whose KARTOTEKAKH is 'KS',
        /// ordered by short name. The summary can be narrowed to one representative through grupa.
        /// Each customer row carries four correlated subqueries over dok_par, and all of them share
        /// the same date condition.
        /// </summary>
        [WebMethod]
        public string ZEST_BOSW(string user, string g, string idurzadzenia,
            string sklep_skrot,string grupa, string oddnia, string dodnia )
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ZEST_BOSW"))
                {
                    return "Błąd";
                }

                pb1.dologuIU(user, g, idurzadzenia, "ZEST_BOSW:oddnia:" + oddnia);
                // Both ends of the range go to zmr.Dat below. They are logged before and after
                // parsing so that a client's date format can be compared with the value the server
                // understood.
                DateTime ODdnia = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "ZEST_BOSW:ODdnia:" + ODdnia.ToString());

                pb1.dologuIU(user, g, idurzadzenia, "ZEST_BOSW:dodnia:" + dodnia);
                DateTime DOdnia = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "ZEST_BOSW:DOdnia:" + DOdnia.ToString());
             
                string sql = "";
                // Only placeholder {2} appears in the template; the two empty arguments fill {0}
                // and {1}, which are never referenced. sprzedaz is the rounded gross sum (net plus
                // VAT) of the customer's documents in range. iloscpar counts the non-null
                // zdata_operacji values in the joined content lines, and that count is 0, not
                // NULL, when nothing matches. koszyk divides sprzedaz by the same count, with
                // NULLIF and ISNULL turning a zero divisor into 1. For example, 250.00 over 10
                // lines gives 25.00, and documents with no lines give koszyk equal to sprzedaz.
                sql = string.Format(@"Select 
                        konh_id
                        ,konh_naz_skrot as nazwa
                        ,isnull((select round(sum(ddout_wart_n+ddout_wart_vat),2) 
                                    from  [dok_par] as dz 
                                    where 
                                    dz.konh_id=k.konh_id
                                    and {2}),0)  as sprzedaz
                        ,isnull((select count(zdata_operacji) 
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id 
                                    where 
                                    dz.konh_id=k.konh_id
                                    and {2}),1)  
                         as iloscpar
                        ,isnull((select round(sum(ddout_wart_n+ddout_wart_vat),2) 
                                    from  [dok_par] as dz 
                                    where 
                                    dz.konh_id=k.konh_id
                                    and {2}),0)  / 
                            isnull((select nullif(count(zdata_operacji),0) 
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id 
                                    where 
                                    dz.konh_id=k.konh_id
                                    and {2}),1)  
                         as koszyk

                        from kontrahenci as k where KARTOTEKAKH='KS' and konh_activ<>0 ",
                        "", "", zmr.Dat(user, g, idurzadzenia, ODdnia, "Dz.ddout_data_wyst", DOdnia));
                // An empty grupa returns every customer. Otherwise the clause extends the WHERE of
                // the base query, so it must be appended before ORDER BY.
                if (!grupa.Equals(""))
                {
                    sql += string.Format(" and przedstawiciel='{0}'",zmr.ReplaceAmrykany(grupa));
                }
                sql += string.Format(" order by nazwa");
                try
                {
                    // The column order here sets the field order in the reply: nazwa comes first
                    // and konh_id last. ZEST_BOSW, mk_RUD_lista and mk_inw_Lista_pozycje pass the
                    // same "#" and "!@$!" strings to this helper.
                    string[] Fields = { "nazwa", "sprzedaz", "iloscpar", "koszyk", "konh_id" };
                    return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, Fields, "#", "!@$!");
                }
                catch
                {
                    // A failure while running the query returns "Błąd" without a log entry. Only
                    // exceptions raised earlier reach the logging catch below.
                    return "Błąd";
                }

            }
            catch (Exception w)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:ZEST_BOSW" + w.ToString());
                return "Błąd";

            }

        }





        /// <summary>
        /// Lists the active s_RUD fields in id_lp order. Each field carries the amount stored for
        /// it in the caller's current RUD document and a lock flag. The document is looked up by
        /// shop, user and the server's current date; dzienYYYYMMDD is only written to the log.
        /// </summary>
        [WebMethod]
        public string mk_RUD_lista(string user, string g, string idurzadzenia,
            string sklep_skrot, string dzienYYYYMMDD)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "RUD_lista-Błąd:";
                }


                // This lookup must match the one in mk_Dodaj_RUD, otherwise the list shows a
                // different document than the one lines are written to. An unknown shop name
                // resolves to konh_id 0 through ISNULL, and the newest DDOUT_ID is taken when
                // several headers exist for the day. The template uses {0} to {3} and {5}; the
                // zmr.DatDokładnie value in slot {4} is not referenced.
                string sp0 = "";
                //Sprawdzam czy nie ma dodanego dokumentu
                sp0 = string.Format(@"SELECT top 1 DDOUT_ID,data_utworzenia FROM dok_RUD as d  where 1=1
                        and   konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and year(d.ddout_data_wyst)={1} and month(d.ddout_data_wyst)={2} and day(d.ddout_data_wyst)={3} 
                        and FAKOUT_WYST='{5}'
                        order by DDOUT_ID desc", zmr.ReplaceAmrykany(sklep_skrot), DateTime.Now.Year.ToString(), DateTime.Now.Month.ToString(), DateTime.Now.Day.ToString(), zmr.DatDokładnie(user, g, idurzadzenia, DateTime.Today, "d.data_utworzenia", DateTime.Now.AddHours(1)), zmr.ReplaceAmrykany(user));
                string[] RTF0 = { "DDOUT_ID"};
                string[] wyn0 = pb1.SQL_Select(user, g, idurzadzenia, sp0, RTF0);
                // Stays "0" when no header exists. It also stays "0" when reading wyn0[0] throws,
                // and the catch only logs that case. Document id 0 is then used below, so all
                // active fields are still listed.
                string dddddddddddddd="0";
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + wyn0[0]);
                    if (!wyn0[0].Equals(""))
                    {
                        dddddddddddddd = wyn0[0];
                    }
                }
                catch (Exception f)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu mk_Dodaj_RUD (1029a):" + f.ToString());
                }

                pb1.dologuBłądIU(user, g, idurzadzenia, "RUD_lista:"+sklep_skrot);
                pb1.dologuBłądIU(user, g, idurzadzenia, "RUD_lista:" + dzienYYYYMMDD);
                pb1.dologuBłądIU(user, g, idurzadzenia, "RUD_lista:" + dddddddddddddd);
                
                // kwota is the first stored amount for this document and field. blokada holds the
                // text 'Upłynął czas na modyfikację' once a line's zdata_operacji is at least one
                // hour after the header's data_utworzenia; otherwise it is NULL. For example, a
                // header created at 08:00:00 with a line stamped 09:00:00 gives 3600/3600.0 = 1.0
                // and is locked, while 08:59:59 gives about 0.9997 and is not.
                string sp = string.Format(@"Select id_RUD,Nazwa
                ,(select top 1 dok_RUD_zawart.kwota from dok_RUD_zawart where dok_RUD_zawart.DDOUT_ID={0} and s_RUD.id_RUD=dok_RUD_zawart.id_RUD  ) as kwota
                ,{0} as ID
                ,Rodzajpola
                ,(select top 1 'Upłynął czas na modyfikację' from dok_RUD_zawart inner join dok_RUD on dok_RUD_zawart.ddout_id=dok_RUD.ddout_id where dok_RUD.DDOUT_ID={0} and s_RUD.id_RUD=dok_RUD_zawart.id_RUD  and DATEDIFF(second, dok_RUD.data_utworzenia, dok_RUD_zawart.zdata_operacji) / 3600.0>=1) as blokada
                ,komunikat
                from s_RUD 
                where s_RUD.active<>0 
                order by s_RUD.id_lp
                ", dddddddddddddd, zmr.ReplaceAmrykany(user), zmr.DatDokładnie(user, g, idurzadzenia, DateTime.Today, "d.data_utworzenia", DateTime.Now.AddHours(1)));
                // ID is the constant document number placed in the SELECT, so the client gets the
                // DDOUT_ID on every row and can pass it to mk_Dodaj_RUD_pozycje.
                string[] RTF = { "ID", "id_RUD", "Nazwa", "kwota", "Rodzajpola", "blokada","komunikat" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sp, RTF, "#", "!@$!");
            }
            catch(Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:RUD_lista:"+e.ToString());
                return "RUD_lista-Błąd:"+e.ToString();
            }
        }


        /// <summary>
        /// Returns the DDOUT_ID of the caller's RUD header for the shop and today's date, and
        /// inserts the header first if none exists. Repeated calls on the same day therefore return
        /// the same id.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_RUD(string user, string g, string idurzadzenia,
            string sklep_skrot)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_RUD"))
            {
                return "Błąd";
            }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_RUD:"+sklep_skrot);

                // This is the same lookup as in mk_RUD_lista: shop by KONH_NAZ_SKROT, the current
                // date split into year, month and day, and FAKOUT_WYST equal to the user.
                string sp0 = "";
                //Sprawdzam czy nie ma dodanego dokumentu
                sp0 = string.Format(@"SELECT top 1 DDOUT_ID FROM dok_RUD as d  where 1=1
                        and   konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and year(d.ddout_data_wyst)={1} and month(d.ddout_data_wyst)={2} and day(d.ddout_data_wyst)={3} 
                        and FAKOUT_WYST='{5}'
                        order by DDOUT_ID desc", zmr.ReplaceAmrykany(sklep_skrot), DateTime.Now.Year.ToString(), DateTime.Now.Month.ToString(), DateTime.Now.Day.ToString(), zmr.DatDokładnie(user, g, idurzadzenia, DateTime.Today, "d.data_utworzenia", DateTime.Now.AddHours(1)), zmr.ReplaceAmrykany(user));
                string[] RTF0 = { "DDOUT_ID" };
                string[] wyn0 = pb1.SQL_Select(user, g, idurzadzenia, sp0, RTF0);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:"+wyn0[0]);
                    if (!wyn0[0].Equals(""))
                    {
                        // An existing header is returned at once, so no second header is created
                        // for the same shop, user and day.
                        return wyn0[0];
                    }
                }
                catch (Exception f)
                {
                    // When the existing id cannot be read, the error is logged and the method goes
                    // on to insert a new header.
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu mk_Dodaj_RUD (1029a):"+f.ToString());
                }

                //Dodaj dokument
                pb1.dologuIU(user, g, idurzadzenia, "dodaje dokument");
                string sp = "";

                // DDOUT_DATA_WYST comes from the database clock through getdate(), while the
                // lookups above use the web server's DateTime.Now. An unknown shop is stored with
                // KONH_ID 0, and the user goes into FAKOUT_WYST.
                sp = string.Format(@"
                                Insert into [dok_RUD](DDOUT_DATA_WYST,KONH_ID,FAKOUT_WYST) 
                                Values(
                                getdate()
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,'{1}'
                                )", zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(user));

                // Only the exact text "wykonano" counts as success. Any other result is returned
                // to the caller unchanged, with an empty string replaced by "!pusta!".
                string wynik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, sp);



                if (wynik.Equals("wykonano"))
                {                    
                    //Znajdź dodany dokument numer
                    string sp1 = string.Format(@"SELECT top 1 DDOUT_ID FROM dok_RUD 
                            where konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0) 
                            and FAKOUT_WYST = '{1}'
                            order by DDOUT_ID desc", zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(user));
                    string[] RTF = { "DDOUT_ID" };
                    string[] wyn = pb1.SQL_Select(user, g, idurzadzenia, sp1, RTF);
                    try
                    {
                        string dok = wyn[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_RUD:"+dok);
                        // "!pusta!" replaces an empty id so that the caller never receives an
                        // empty string as a document number.
                        if (dok.Equals(""))
                        {
                            dok = "!pusta!";
                        }
                        return dok;
                    }
                    catch (Exception f)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu mk_Dodaj_RUD (1029a):" + f.ToString());
                        return "Błąd";
                    }
                }
                else
                {
                    if (wynik.Equals(""))
                    {
                        wynik = "!pusta!";
                    }
                    return wynik;
                }
            }
            catch (Exception w)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Dodaj_RUD:" + w.ToString());
                return "Błąd";
            }           

        }

        /// <summary>
        /// Stores one amount for one RUD field in document dokid. The amount is inserted as a new
        /// line, or the existing line for the same document and field is updated, so each field has
        /// at most one line written through this method.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_RUD_pozycje(string user, string g, string idurzadzenia,
    string dokid,string id_RUD,string kwota)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_RUD_pozycje"))
            {
                return "Błąd";
            }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_RUD_pozycje(DDOUT_ID):" + dokid);
                pb1.dologuIU(user, g, idurzadzenia, "mk_mk_Dodaj_RUD_pozycje(id_RUD):" + id_RUD);
                pb1.dologuIU(user, g, idurzadzenia, "mk_mk_Dodaj_RUD_pozycje(kwota):" + kwota);

                string po_id = "";

                // All three inputs are parsed with the invariant culture, so only numeric text
                // reaches the SQL. A comma is first turned into a dot: "12,50" becomes 12.50 and
                // is written as "12.50". Because no comma is left after the replacement, "1,234.5"
                // becomes "1.234.5" and throws. Every parse failure lands in the outer catch and
                // returns "Błąd".
                string ddoutIdSql = long.Parse(dokid, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                string idRudSql = long.Parse(id_RUD, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                string kwotaSql = decimal.Parse(kwota.Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);

                //Sprawdz czy to nie poprawka
                             

                string sp = string.Format("SELECT top 1 id_RUD,kwota FROM [dok_RUD_zawart] where ddout_id=" + ddoutIdSql + " and id_RUD = " + idRudSql + "");
                // Only id_RUD is read from the existing line; finding any row is enough to choose
                // the update path below.
                string[] RTF = { "id_RUD" };
                string[] wyn = pb1.SQL_Select(user, g, idurzadzenia, sp, RTF);
                // An empty result or an exception from indexing wyn both leave po_id empty, which
                // leads to an insert.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_RUD:" + wyn[0]);
                    po_id = wyn[0];                                        
                }
                catch
                {
                    po_id = "";
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu id_RUD");
                }

                //Poprawka lub nowa pozycja
                string wynikZapisu = "";

                // The insert and the update go through different pb1 helpers (WykonajIIN and
                // WykonajUPD_pusta). Both are expected to report success as "wykonano".
                if (po_id.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję RUD");

                    //Pozycja nowa
                    string sp9 = string.Format(@"Insert into [dok_RUD_ZAWART](DDOUT_ID,id_RUD,kwota)
                        Values({0},{1},{2})", ddoutIdSql, idRudSql, kwotaSql);
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + sp9);
                    wynikZapisu = pb1.WykonajIIN(user, g, idurzadzenia, sp9);
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_RUD:"+id_RUD);

                    //Pozycja poprawka
                    string sp8 = string.Format(@"update t set kwota={0} from dok_RUD_ZAWART as t where ddout_id=" + ddoutIdSql + " and id_RUD=" + idRudSql + "", kwotaSql);
                    
                    wynikZapisu = pb1.WykonajUPD_pusta(user, g, idurzadzenia, sp8);
                }
                // On success the reply carries dokid exactly as received, not the normalised
                // value. For example, "0042" comes back as "mk_Dodaj_RUD_pozycje:0042", although
                // 42 was written to the SQL.
                if (wynikZapisu.Equals("wykonano"))
                {
                    wynikZapisu = "mk_Dodaj_RUD_pozycje:"+dokid;
                }
                
                // Any other non-empty result from the helper is passed back unchanged.
                if (wynikZapisu.Equals(""))
                {
                    wynikZapisu = "!pusta!";
                }
                return wynikZapisu;
                


            }

            catch (Exception w)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_RUD_pozycje:" + w.ToString());
                return "Błąd";
            }
        }



        /// <summary>
        /// Checks whether an order may be placed for delivery day dzień. The rules apply only when
        /// pb1.NIP equals one of the two listed values; otherwise the date is accepted. Each
        /// rejection message starts with a different digit, 1 to 6, so the client can tell which
        /// rule applied. Accepted dates return "mk_Dodaj_zam_weryfikacja_daty-OK".
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_weryfikacja_daty(string user, string g, string idurzadzenia,
            string dzienYYYYMMDD, string odbiorca, string trybppd, string kurs, string grupaPr)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty"))
                {
                    return "mk_Dodaj_zam_weryfikacja_daty-Błąd(1):";
                }

                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty");
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:odbiorca:" + odbiorca);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:kurs:" + kurs);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:dzienYYYYMMDD:" + dzienYYYYMMDD);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:trybppd:" + trybppd);
                DateTime dzień;
                try
                {
                    // An unreadable date returns its own error text, which includes the raw input,
                    // instead of going to the outer catch.
                    dzień = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
                    pb1.dologuIU(user, g, idurzadzenia, "data:" + dzień.ToString());
                }
                catch(Exception e)
                {
                    return "mk_Dodaj_zam_weryfikacja_daty-Błąd odczytu daty:"+dzienYYYYMMDD+":" + e.ToString();
                }

                //Pobierz grupę produktową
                string grupaID = zms.SYS_GrProdID(user, g, idurzadzenia, zmr.ReplaceAmrykany(grupaPr));
                // An empty group id becomes "0", so it can never match the "10" branch below.
                if (grupaID.Equals(""))
                {
                    grupaID = "0";
                }

                //Definicja godziny własnej dla wybranych odbiorców
                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                {
                  
                    pb1.dologuIU(user, g, idurzadzenia, "Godzina:" + DateTime.Now.Hour);
                    // The weekday tested is that of the requested day, not of today. For a
                    // Saturday delivery, any day before tomorrow is refused, and tomorrow is
                    // refused from 10:00 on. Later Saturdays pass, and grupaID plays no part in
                    // this branch.
                    if (zmr.dzieńTyg(dzień).Equals("so"))
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Sprawdzam:Jest sobota");
                        pb1.dologuIU(user, g, idurzadzenia, "Dzień:" + dzień.ToString() + "<?>" + DateTime.Today.Date.AddDays(2).ToString());
                        if (dzień < (DateTime.Today.Date.AddDays(1)))
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.1.Zakaz wprowadzania zamówień na dzień:" + dzień.ToString());
                            return "1.Zakaz wprowadzania zamówień na dzień:" + dzień.ToString();
                        }


                        // DateTime equality compares ticks, so this matches only when dzień
                        // carries no time of day.
                        if (dzień == DateTime.Today.Date.AddDays(1))
                        {
                            // DateTime.Now.Hour is the web server's local hour. A value of 10
                            // already counts, so 10:00:00 is refused.
                            if ((DateTime.Now.Hour>= 10))
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.2.Zakaz wprowadzania zamówień na dzień:" + dzień.ToString() + ", po 10.");
                                return "2.Zakaz wprowadzania zamówień na dzień:" + dzień.ToString() + ", po 10.";
                            }
                        }

                    }
                    else
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "jest nie sobota");
                        // Group 10 allows delivery from tomorrow, with a 12:00 cutoff when the
                        // delivery day is tomorrow. Any other group needs at least two days, with
                        // a 17:00 cutoff on the boundary day. For example, on Wednesday at 16:30 a
                        // Friday delivery in another group passes, because the hour is 16. At
                        // 17:05 the same request gets message 6.
                        if (grupaID.Equals("10"))
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "piekarnia");
                            pb1.dologuIU(user, g, idurzadzenia, "Dzień:" + dzień.ToString() + "<?>" + DateTime.Today.Date.AddDays(1).ToString());
                            if (dzień < (DateTime.Today.Date.AddDays(1)))
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.3.Zakaz wprowadzania zamówień na dzień:" + dzień.ToString());
                                return "3.Zakaz wprowadzania zamówień na dzień:" + dzień.ToString();
                            }


                            if (dzień == DateTime.Today.Date.AddDays(1))
                            {
                                if ((DateTime.Now.Hour >= 12))
                                {
                                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.4.Zakaz wprowadzania zamówień na dzień:" + dzień.ToString() + ", po 12.");
                                    return "4.Zakaz wprowadzania zamówień na dzień:" + dzień.ToString() + ", po 12.";
                                }
                            }
                        }
                        else
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "nie piekarnia");
                            pb1.dologuIU(user, g, idurzadzenia, "Dzień:" + dzień.ToString() + "<?>" + DateTime.Today.Date.AddDays(2).ToString());
                            if (dzień < (DateTime.Today.Date.AddDays(2)))
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.5.Zakaz wprowadzania zamówień na dzień:" + dzień.ToString());
                                return "5.Zakaz wprowadzania zamówień na dzień:" + dzień.ToString();
                            }


                            if (dzień == DateTime.Today.Date.AddDays(2))
                            {
                                if ((DateTime.Now.Hour >= 17))
                                {
                                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.6.Zakaz wprowadzania zamówień na dzień:" + dzień.ToString() + ", po 17.");
                                    return "6.Zakaz wprowadzania zamówień na dzień:" + dzień.ToString() + ", po 17.";
                                }
                            }
                        }

                        


                        // The non-Saturday branch returns here. The Saturday branch falls through
                        // to the same reply below.
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty-OK");
                        return "mk_Dodaj_zam_weryfikacja_daty-OK";

                    }


                }

                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty-OK");
                return "mk_Dodaj_zam_weryfikacja_daty-OK";

            }
            catch(Exception w)
            {
                
                // The reply carries the full exception text after the "(2)" marker, which tells it
                // apart from the token failure "(1)".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_weryfikacja_daty:" + w.ToString());
                return "mk_Dodaj_zam_weryfikacja_daty-Błąd(2):" + w.ToString();
            }
        }
        /// <summary>
        /// Lists active, saleable products in prod_numer_id order. Each product carries the summed
        /// Ilosc_stanfaktyczny from the shop's dok_rei lines for one day, today plus dni days.
        /// Unless tryb is "całość" in any letter case, products whose sum is zero are left out.
        /// </summary>
        [WebMethod]
        public string mk_inw_Lista_pozycje(string user, string g, string idurzadzenia,
            string sklep_skrot, string grupaPr, string dni, string tryb)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
           
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_inw_Lista_pozycje"))
                {
                    return "Błąd";
                }

                string sp = "";
                int dni0;

                // The same day is passed as both ends of zmr.Dat below. If varlong yields -1, for
                // example, the quantities come from yesterday's documents.
                dni0 = zmr.varlong(dni);
                

                // The product-group condition from zms.SYS_WAR_grpr is placed inside both quantity
                // subqueries as {4}. It is also appended to the outer WHERE further down.
                string gr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));


                string sql = "";

                // The cast to nvarchar followed by REPLACE strips '.000000' from whole quantities,
                // so "5.000000" becomes "5" while "2.500000" stays as it is. ISNULL turns a
                // product with no lines into 0 before the cast.
                sql = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,replace(cast(isnull(
                         (select sum(dzz.Ilosc_stanfaktyczny) from dok_rei_zawart as dzz inner join dok_rei as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         )
                        ,0) as nvarchar),'.000000','') as ilosc
                        from produkty as p where 1=1
                            and prod_on <> 0 and act_sale <> 0", zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni0), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni0)), "", "",gr);
                // A null tryb throws here, and the outer catch turns that into "Błąd".
                if (!tryb.ToLower().Equals("całość"))
                {
                    sql += string.Format(@"
                        and 
                        isnull((select sum(dzz.Ilosc_stanfaktyczny) from dok_rei_zawart as dzz inner join dok_rei as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) <>0
                        ", zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni0), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni0)), "", "", gr);
                }
                

                // The group condition is appended to the outer query with every "dz." prefix
                // changed to "p.", so it filters the produkty rows.
                sql += gr.Replace("dz.", "p.");

                sql += string.Format(@"
                        order by p.prod_numer_id");
                // The reply order is prod_id, prod_naz_skrot, ilosc and prod_nazwa_id, which
                // differs from the SELECT order above.
                string[] RTF = { "prod_id", "prod_naz_skrot", "ilosc","prod_nazwa_id" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, RTF, "#", "!@$!");


            }

            catch (Exception w)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_inw_Lista_pozycje:" + w.ToString());
                return "Błąd";
            }
        }



        /// <summary>
        /// Decides whether order entry is open yet for a shop. It returns "ok", or a message giving
        /// the time from which entry is allowed. That time is the shop's closing hour for the
        /// weekday of dzień, minus an offset held in program setting psp987.
        /// </summary>
        [WebMethod]
        public string mk_czy_moge_wpr_zam(string user, string g, string idurzadzenia,
            string sklep_skrot, string grupaPr, string dzienYYYYMMDD)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_czy_moge_wpr_zam"))
                {
                    return "Błąd";
                }


                pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr_zam:dzienYYYYMMDD:" + dzienYYYYMMDD);
                DateTime dzień;
                // An empty dzienYYYYMMDD means today. Any other value goes through the same
                // MMDDYYYY parser used by the summary methods.
                if (dzienYYYYMMDD.Equals(""))
                {
                    dzień = DateTime.Today.Date;
                }
                else
                {
                    dzień = zmr.ToDateTimeMMDDYYYY(dzienYYYYMMDD, '/', ':', ',');
                }
               pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr_zam:dzień:" + dzień);



                //Definicja godziny zamknięcia dnia
                string sql9 = "select top 1 ";
                // dzieńTyg "n" selects the otwarty_nie_do column and "so" selects otwarty_sob_do;
                // any other value selects otwarty_tyd_do.
                if (zmr.dzieńTyg(dzień).Equals("n"))
                {
                    sql9 += "otwarty_nie_do";
                }
                else
                {
                    if (zmr.dzieńTyg(dzień).Equals("so"))
                    {
                        sql9 += "otwarty_sob_do";
                    }
                    else
                    {
                        sql9 += "otwarty_tyd_do";
                    }
                }
                sql9 += " as godzdo FROM KONTRAHENCI_Parametry AS kpz ";
                sql9 += " where konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '"+ zmr.ReplaceAmrykany(sklep_skrot) +"'),0)";

                string[] RTF9 = { "godzdo" };
                // The two empty strings passed as separators leave a plain string. A shop with no
                // parameters row, or with an empty closing hour, gets "ok" at once.
                string godzDo = pb1.SQL_SelectStr(user, g, idurzadzenia, sql9, RTF9, "", "");

                if (godzDo.Equals(""))
                {
                    return "ok";
                }
                
                string psp987 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp987").ToString().Trim();

                pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr_zam:psp987:" + psp987);
                if (godzDo.Equals(""))
                {
                    return "ok";
                }
                else
                {

                    //Godzina zamknięcia dnia
                    DateTime zamknięcie = zmr.str2time(DateTime.Now, godzDo);
                    pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr_zam:zamknięcie:" + zamknięcie);
                    //Sprawdz czy jestem przed godziną odbioru
                    var voz = psp987.Split(new[] { ":" }, StringSplitOptions.None);
                    
                    

                    // psp987 is read as hours, or as hours:minutes; any part after the second is
                    // ignored. For example, closing at "20:00" with psp987 "3:30" gives 16:30, and
                    // "2" gives 18:00.
                    int czas_voz1 = zmr.varlong(voz[0]);
                    DateTime zamknięcie1;
                    if (voz.Count() > 1)
                    {
                        int czas_voz2 = zmr.varlong(voz[1]);
                        zamknięcie1 = zamknięcie.AddHours(-czas_voz1).AddMinutes(-czas_voz2);
                    }
                    else
                    {
                        zamknięcie1 = zamknięcie.AddHours(-czas_voz1);
                    }

                    pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr_zam:kiedy:" + zamknięcie1);




                    // At or after the computed time the answer is "ok". Before it, the hour and
                    // minute are joined without padding, so 16:05 is shown as "16:5".
                    if (System.DateTime.Now >= zamknięcie1)
                    {
                        return "ok";
                    }
                    else
                    {
                        return "zamówienie można wprowadzać od godziny:" + zamknięcie1.Hour +":"+ zamknięcie1.Minute;
                    }



                }

            }
            catch (Exception w)
            {
                // The caller receives "Błąd:" followed by the full exception text. The same text
                // is also written to the error log.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_czy_moge_wpr_zam:" + w.ToString());
                return "Błąd:"+w.ToString();
            }
        }




    }
}
