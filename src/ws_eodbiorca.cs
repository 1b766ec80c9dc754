/*
 * Web methods for a handheld client that record return lines, confirm orders, deliveries and
 * returns, list returns and orders, clear order quantities and save an order as a template. Each
 * method builds SQL text from its arguments and runs it through pb1 helpers: SQL_Select,
 * SQL_SelectStr_pusta, WykonajIIN, WykonajUPD, WykonajUPD_pusta and WykonajDEL. Warehouse
 * follow-up work goes to zmm, and filter fragments come from zmr, zms and zmi. Most methods read
 * the dokdok and dokzwr table names and stop with "Brak init" while dokdok is empty, so the
 * initialising call must run first. Most methods also check the caller's token with
 * pb1.IsTokenOkIU before any query, log steps through pb1.dologuIU, and turn exceptions into an
 * error string instead of throwing.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Web.Services;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Serialization;

namespace welrotix
{
    public partial class ws_eodbiorca : WebService
    {
        /// <summary>
        /// Entry point for adding one return line. It checks initialisation and then hands the work
        /// to wew_mk_Dodaj_zwr_pozycje_pid. The table passed on is always the dokzwr field, not the
        /// caller's Tablica argument.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zwr_pozycje_pid(string user, string g, string idurzadzenia, 
            string Tablica, string ZwrotId, string pid, string Ilosc, string IloscBrakiNadwyzki)
        {
            // Decimal commas become dots, so "1,5" turns into "1.5" before the decimal check and
            // before the value is put into SQL. The inner method does the same again, which
            // changes nothing because the replacement gives the same result when repeated.
            Ilosc = Ilosc.Replace(",", ".");
            IloscBrakiNadwyzki = IloscBrakiNadwyzki.Replace(",", ".");

            // An empty dokdok is treated as missing initialisation. The call is logged and returns
            // "Brak init" without a token check.
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia,
                    "Brak init");
                return "Brak init";
            }
            string tab = dokzwr;
         
            string zwr = wew_mk_Dodaj_zwr_pozycje_pid( user,  g,  idurzadzenia,
                 tab,  ZwrotId,  pid,  Ilosc,  IloscBrakiNadwyzki);
             // An empty result is replaced by the "!pusta!" marker, so the client never receives
             // an empty string from this call.
             if (zwr.Equals(""))
             {
                 zwr = "!pusta!";
             }
            return zwr;
        }
        /// <summary>
        /// Adds a product line to a return, or corrects the existing one. It looks up the return's
        /// contractor, then searches for an existing line with the same product. If none exists, it
        /// inserts a new line with the next id_poz and prices copied from that contractor's latest
        /// dokdok line for the product, then calls zmm.setmagazynDOK_. If a line exists, it runs
        /// zmm.setmagazynDOKwyc_, updates the quantities and calls zmm.setmagazynDOK_ilosc_. When
        /// the write returns "wykonano", the whole return is recalculated with zmm.Licznag_.
        /// </summary>
        public string wew_mk_Dodaj_zwr_pozycje_pid(string user, string g, string idurzadzenia,
            string Tablica, string ZwrotId, string pid, string Ilosc, string IloscBrakiNadwyzki)
        {
            Ilosc = Ilosc.Replace(",", ".");
            IloscBrakiNadwyzki = IloscBrakiNadwyzki.Replace(",", ".");

            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia,
                    "Brak init");
                return "Brak init";
            }
            // The token check also receives this method's name, unlike the checks in
            // mk_parametrygrupy and the status methods.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid"))
            {
                return "Błąd";
            }
            // Any exception below is logged with its full text, and the client gets only "Błąd".
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(ZWROT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(pid):" + pid);
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(ILOSC):" + Ilosc);
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(IloscBrakiNadwyzki):" + IloscBrakiNadwyzki);

                // An empty pid would also fail the integer check below. This separate test gives
                // it its own log entry.
                if (pid.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak pid:" + pid);
                    return "Błąd";
                }
                // ZwrotId and pid must be whole numbers: an optional minus sign, at least one
                // digit, and optional surrounding spaces. The decimal pattern also accepts an
                // empty string, so an empty Ilosc or IloscBrakiNadwyzki passes here and is used
                // later to choose a branch.
                if (!JestLiczbaCalkowita(ZwrotId) || !JestLiczbaCalkowita(pid)
                    || !JestLiczbaDziesietna(Ilosc) || !JestLiczbaDziesietna(IloscBrakiNadwyzki))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Niepoprawne dane wejściowe");
                    return "Błąd";
                }


         

                // konh_id is the contractor on the return header. It later selects whose earlier
                // document prices are copied onto a new line.
                int konh_id = 0;
                string sqlkonh_id = string.Format("SELECT top 1 konh_id FROM [{0}] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " ",
                    zmr.ReplaceAmrykany(Tablica));


                string[] poleskonh_id = { "konh_id" };
                string[] koleszmkonh_id = pb1.SQL_Select(user, g, idurzadzenia, sqlkonh_id, poleskonh_id);
                // If reading or converting the first returned value throws, konh_id falls back to
                // 0 and a log entry is written instead of aborting the call.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "konh_id:" + koleszmkonh_id[0]);
                    // Both arms of the conditional give the converted value: 0 stays 0, and any
                    // other number is used as it is.
                    konh_id =
                         (0 == zmr.varlong(koleszmkonh_id[0])) ? (0) : (zmr.varlong(koleszmkonh_id[0]));

                }
                catch (Exception zx)
                {
                    konh_id = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu konh_id");
                }


                // This reads the highest id_poz already holding this product on this return. A
                // result of 0 means the product is not on the return yet and selects the insert
                // branch.
                int id_poz_maxdla_Zwrotu = 0;
                string sqlzmfrma = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and Prod_id = " + zmr.ReplaceAmrykany(pid) + " order by id_poz desc",
                    zmr.ReplaceAmrykany(Tablica));


                string[] poleszmfrma = { "id_poz" };
                string[] koleszmfrma = pb1.SQL_Select(user, g, idurzadzenia, sqlzmfrma, poleszmfrma);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + koleszmfrma[0]);
                    id_poz_maxdla_Zwrotu =
                          (0 == zmr.varlong(koleszmfrma[0])) ? (0) : (zmr.varlong(koleszmfrma[0]));

                }
                catch (Exception zx)
                {
                    id_poz_maxdla_Zwrotu = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu id_poz");
                }

                // A new GUID string is created per call and passed to each zmm warehouse call
                // below as the line's kodKreskowyPozycji.
                Guid kodkreskowy = Guid.NewGuid();
                string kodKreskowyPozycji = kodkreskowy.ToString();
                string komendaDok = "";
                if (id_poz_maxdla_Zwrotu == 0)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");

                    string zmfrma1 = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc",
                        zmr.ReplaceAmrykany(Tablica));

                    string[] poleszmfrma1 = { "id_poz" };
                    string[] koleszmfrma1 = pb1.SQL_Select(user, g, idurzadzenia, zmfrma1, poleszmfrma1);
                    id_poz_maxdla_Zwrotu = 0;
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + koleszmfrma1[0]);
                        id_poz_maxdla_Zwrotu =
                              (0 == zmr.varlong(koleszmfrma1[0])) ? (0) : (zmr.varlong(koleszmfrma1[0]));

                    }
                    catch (Exception zx)
                    {
                        id_poz_maxdla_Zwrotu = 0;
                    }

                    id_poz_maxdla_Zwrotu++;
                    // The CENAMAG column of a new line is always written as 0.
                    string cena_magazynowa_z_faktury = "0";
                    pb1.dologuIU(user, g, idurzadzenia,
                  "id_poz:" + id_poz_maxdla_Zwrotu.ToString());
                    string tabelaDokumentow = "";

                    // The price lookups read the dokdok tables, not the return table named by
                    // Tablica.
                    tabelaDokumentow = dokdok;
                    // Each of these eight strings is an SQL expression placed inside the INSERT
                    // below. It takes one column from the contractor's most recent document
                    // holding this product, meaning the highest ddout_id and then the highest
                    // id_poz, and falls back to 0 through isnull. For example, if the product
                    // appears on documents 10 and 12, the values come from the last such line of
                    // document 12.
                    string zmfrm24 = string.Format("isnull((SELECT top 1 ZDDOUT_CENA_n_BEZR  FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)",
                   tabelaDokumentow, konh_id, pid);
                    string zmfrm25 = string.Format("isnull((SELECT top 1 ZDDOUT_CENA_B_BEZR  FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)",
                   tabelaDokumentow, konh_id, pid);
                    string zmfrm26 = string.Format("isnull((SELECT top 1 RABAT_CEN           FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)",
                         tabelaDokumentow, konh_id, pid);
                    string zmfrm27 = string.Format("isnull((SELECT top 1 zddout_vat          FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)",
                         tabelaDokumentow, konh_id, pid);
                    string zmfrm28 = string.Format("isnull((SELECT top 1 zddout_cena_n       FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)",
                         tabelaDokumentow, konh_id, pid);
                    string zmfrm29 = string.Format("isnull((SELECT top 1 zddout_cena_b       FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)",
                        tabelaDokumentow, konh_id, pid);
                    string zmfrm30 = string.Format("isnull((SELECT top 1 zddout_cena_n2      FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)",
                          tabelaDokumentow, konh_id, pid);
                    string zmfrm31 = string.Format("isnull((SELECT top 1 zddout_cena_b2      FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)",
                    tabelaDokumentow, konh_id, pid);
                    string k_zwr_nb = "";



                    // An empty IloscBrakiNadwyzki means a plain return. Zddout_ilosc and
                    // ilosc_na_magazyn get Ilosc, and Zddout_ilosc_braki and zid_parti get 0.
                    // Placeholder {8} is the table and {9} is the new id_poz.
                    if (IloscBrakiNadwyzki.Equals(""))
                    {//zwrot
                        pb1.dologuIU(user, g, idurzadzenia, "k_zwr");
                        k_zwr_nb = string.Format(
                    @"Insert into [{8}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,Zddout_ilosc_braki,ilosc_na_magazyn,zid_parti,id_poz
                                ,ZDDOUT_CENA_n_BEZR ,ZDDOUT_CENA_B_BEZR ,RABAT_CEN,zddout_vat,zddout_cena_n,zddout_cena_b,zddout_cena_n2,zddout_cena_b2)
                        Values({0},{1},{2},{3},{4},{5},{6},{9}
                                ,{10},{11},{12},{13},{14},{15},{16},{17}
                                )",
                        zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pid),
                    zmr.ReplaceAmrykany(cena_magazynowa_z_faktury.Replace(",", ".")),
                    zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), 0,
                    zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), 0,
                    zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")),
                    zmr.ReplaceAmrykany(Tablica), id_poz_maxdla_Zwrotu,
                    zmfrm24, zmfrm25, 
                    zmfrm26, zmfrm27, zmfrm28, zmfrm29, zmfrm30, zmfrm31);
                    }
                    else
                    {
                        // With IloscBrakiNadwyzki given, that value is written to Zddout_ilosc,
                        // Zddout_ilosc_braki and ilosc_na_magazyn, and Ilosc plays no part in the
                        // inserted line.
                        pb1.dologuIU(user, g, idurzadzenia, "k_nb");
                        //nadwyżka na plus
                        k_zwr_nb = string.Format(
                    @"Insert into [{8}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,Zddout_ilosc_braki,ilosc_na_magazyn,zid_parti,id_poz
                                ,ZDDOUT_CENA_n_BEZR ,ZDDOUT_CENA_B_BEZR ,RABAT_CEN,zddout_vat,zddout_cena_n,zddout_cena_b,zddout_cena_n2,zddout_cena_b2)
                        Values({0},{1},{2},{3},{4},{5},{6},{9}
                                ,{10},{11},{12},{13},{14},{15},{16},{17}
                                )",
                        zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pid),
                   zmr.ReplaceAmrykany(cena_magazynowa_z_faktury.Replace(",", ".")),
                   zmr.ReplaceAmrykany(IloscBrakiNadwyzki.Replace(",", ".")),
                   zmr.ReplaceAmrykany(IloscBrakiNadwyzki.Replace(",", ".")),
                   zmr.ReplaceAmrykany(IloscBrakiNadwyzki.Replace(",", ".")), 0,
                   zmr.ReplaceAmrykany(IloscBrakiNadwyzki.Replace(",", ".")),
                   zmr.ReplaceAmrykany(Tablica), id_poz_maxdla_Zwrotu,
                   zmfrm24, zmfrm25, zmfrm26, zmfrm27, zmfrm28, zmfrm29, zmfrm30, zmfrm31);
                    }
                    // The full INSERT text is logged before it runs.
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + k_zwr_nb);
                    // The insert result is kept in komendaDok. Only the value "wykonano" triggers
                    // the recalculation at the end.
                    komendaDok = pb1.WykonajIIN(user, g, idurzadzenia, k_zwr_nb);


                    // The warehouse registration of the new line must answer "wykonano", or the
                    // call returns "Błąd" before any recalculation.
                    if (!zmm.setmagazynDOK_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz_maxdla_Zwrotu.ToString(),
                        kodKreskowyPozycji).Equals("wykonano")
                         )
                        return "Błąd";
                }
                else
                {
                    // Correction branch: the product already has a line, identified by
                    // id_poz_maxdla_Zwrotu.
                    pb1.dologuIU(user, g, idurzadzenia,
                       "Poprawiam pozycję id_poz:" + id_poz_maxdla_Zwrotu.ToString());

                    // zmm.setmagazynDOKwyc_ runs before the quantities change. If it does not
                    // answer "wykonano", the update is skipped and "Błąd" is returned.
                    if (!zmm.setmagazynDOKwyc_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz_maxdla_Zwrotu.ToString(),
                        kodKreskowyPozycji).Equals("wykonano")
                         )
                        return "Błąd";

                    string zwr_nadwyzka = "";
                    // The line is updated from Ilosc whenever IloscBrakiNadwyzki is empty or Ilosc
                    // is non-empty, and its braki are reset to 0. Only an empty Ilosc with a
                    // non-empty IloscBrakiNadwyzki takes the second branch, which sets all three
                    // quantities to that value. For example, Ilosc "3" with braki "1" writes 3
                    // with braki 0, while Ilosc "" with braki "1" writes 1, 1 and 1.
                    if (IloscBrakiNadwyzki.Equals("") || !Ilosc.Equals(""))
                    {
                        zwr_nadwyzka = string.Format("update t set Zddout_ilosc={1},ilosc_na_magazyn={1},Zddout_ilosc_BRAKI=0   from {0}_ZAWART as t where ddout_id=" +
                          zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" +
                         id_poz_maxdla_Zwrotu, zmr.ReplaceAmrykany(Tablica),
                         zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")));
                    }
                    else if (Ilosc.Equals(""))
                    {
                        zwr_nadwyzka = string.Format("update t set Zddout_ilosc={1},ilosc_na_magazyn={1},Zddout_ilosc_BRAKI={1} from {0}_ZAWART as t where ddout_id=" +
                          zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" +
                         id_poz_maxdla_Zwrotu, zmr.ReplaceAmrykany(Tablica),
                         zmr.ReplaceAmrykany(IloscBrakiNadwyzki.Replace(",", ".")));
                    }

                    // The update result becomes komendaDok and decides, below, whether Licznag_
                    // runs.
                    komendaDok = pb1.WykonajUPD_pusta(user, g, idurzadzenia, zwr_nadwyzka);



                    // Warehouse quantities are set again from Ilosc. Any answer other than
                    // "wykonano" returns "Błąd".
                    if (!zmm.setmagazynDOK_ilosc_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz_maxdla_Zwrotu.ToString(),
                        Ilosc, kodKreskowyPozycji).Equals("wykonano")
                        )
                        return "Błąd";



                }




                // On success the whole return is recalculated, and the reply becomes
                // "mk_Dodaj_zwr_pozycje:" followed by the return id. Any other non-empty result
                // goes back to the client unchanged.
                if (komendaDok.Equals("wykonano"))
                {
                    zmm.Licznag_(user, g, idurzadzenia, Tablica, ZwrotId);
                    komendaDok = "mk_Dodaj_zwr_pozycje:" + ZwrotId;
                }
                if (komendaDok.Equals(""))
                {
                    komendaDok = "!pusta!";
                }
                return komendaDok;
            }
            catch (Exception zx)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zwr_pozycje:" + zx.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Returns a "#"-separated string: a number, then 0, then a date a few days ahead, then
        /// today's date. The values depend on the weekday and on the company's NIP, and grupaPr
        /// does not change the result.
        /// </summary>
        [WebMethod]
        public string mk_parametrygrupy(string user, string g, string idurzadzenia, string grupaPr)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Błąd";
                }
                // For this one NIP value, the first field is one higher than for other companies.
                if (pb1.NIP.Equals("6412035347"))
                {


                    // zmr.dzieńTyg gives "so" for Saturday, which returns 3 and a date three days
                    // ahead. For example, a Saturday call gives "3#0#<Tuesday>#<Saturday>". The
                    // Monday branch is empty, so Monday falls through to the default return below
                    // it.
                    if (zmr.dzieńTyg(System.DateTime.Today.Date).Equals("so"))
                    {
                        return "3#0#" + (System.DateTime.Today.Date.AddDays(3)).ToShortDateString() + "#" +
                              (System.DateTime.Today.Date.AddDays(0)).ToShortDateString();
                    }
                    else if (zmr.dzieńTyg(System.DateTime.Today.Date).Equals("pn"))
                    {
                    }
                    return "2#0#" + (System.DateTime.Today.Date.AddDays(2)).ToShortDateString() + "#" +
                             (System.DateTime.Today.Date.AddDays(0)).ToShortDateString();
                }

                // For other companies, Saturday gives "2#0#" with the date three days ahead. Every
                // other day, Monday included, gives "1#0#" with the date two days ahead.
                if (zmr.dzieńTyg(System.DateTime.Today.Date).Equals("so"))
                {
                    return "2#0#" + (System.DateTime.Today.Date.AddDays(3)).ToShortDateString() + "#" +
                              (System.DateTime.Today.Date.AddDays(0)).ToShortDateString();
                }
                else if (zmr.dzieńTyg(System.DateTime.Today.Date).Equals("pn"))
                {
                }
                // ToShortDateString formats dates with the server's current culture, so the client
                // must parse that format.
                return "1#0#" + (System.DateTime.Today.Date.AddDays(2)).ToShortDateString() + "#" +
                              (System.DateTime.Today.Date.AddDays(0)).ToShortDateString();


            }
            catch (Exception zx)
            {
                // Unlike most methods here, the error reply includes the full exception text.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_parametrygrupy:" + zx.ToString());
                return "mk_parametrygrupy-Błąd:" + zx.ToString();
            }

        }
        /// <summary>
        /// Confirms an order. Status 1 becomes 0, and the confirmation time is stamped. The
        /// status_id=1 condition means a second call changes no rows.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_pozycje_zmienStatus(string user, string g, string idurzadzenia,
string zamid)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia,
                    "Brak init");
                return "Brak init";
            }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "mk_Dodaj_zam_pozycje_zmienStatus-Błąd:";
                }
                // zamid is placed directly into the WHERE clause, so it must pass the whole-number
                // check first.
                if (!JestLiczbaCalkowita(zamid))
                {
                    return "mk_Dodaj_zam_pozycje_zmienStatus-Błąd:";
                }
                string uzm = string.Format(@"update t set 
                    [status_id]=0,data_potwierdzenia_przez_sklep=getdate()
                    from dok_zam as t where zam_id={0} and [status_id]=1", zmr.ReplaceAmrykany(zamid));


                // The update result is appended to the method name and returned as it is.
                string zwrUPD = pb1.WykonajUPD(user, g, idurzadzenia, uzm);


                return "mk_Dodaj_zam_pozycje_zmienStatus:" + zwrUPD;
            }
            catch (Exception zx)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje_zmienStatus:" + zx.ToString());
                return "mk_Dodaj_zam_pozycje_zmienStatus-Błąd:" + zx.ToString();
            }

        }
        /// <summary>
        /// Runs two separate updates: it stamps the delivery in dokdok as confirmed, then confirms
        /// the return in dokzwr. The result of the first update is ignored, and only the second
        /// update's result is returned.
        /// </summary>
        [WebMethod]
        public string mk_Potw_Dost_zmienStatus(string user, string g, string idurzadzenia,
string DostId, string ZwrotId)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia,
                    "Brak init");
                return "Brak init";
            }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "mk_Potw_Dost_zmienStatus-Błąd:";
                }
                // Both ids are placed directly into SQL, so both must be whole numbers.
                if (!JestLiczbaCalkowita(DostId) || !JestLiczbaCalkowita(ZwrotId))
                {
                    return "mk_Potw_Dost_zmienStatus-Błąd:";
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_Potw_Dost_zmienStatus:DostId:" + DostId);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Potw_Dost_zmienStatus:ZwrotId:" + ZwrotId);
                // The "is null" condition keeps the first confirmation time, so repeated calls do
                // not move it.
                string uzm = string.Format(@"update t set 
                    data_potwierdzenia_przez_sklep=getdate()
                    from {1} as t where ddout_id={0} and data_potwierdzenia_przez_sklep is null", zmr.ReplaceAmrykany(DostId), dokdok);


                pb1.WykonajUPD(user, g, idurzadzenia, uzm);

                // The return changes only while its status_id is 1. It is then set to 0 and
                // stamped.
                string uzzm = string.Format(@"update t set 
                    status_id=0,data_potwierdzenia_przez_sklep=getdate()
                    from {1} as t where ddout_id={0} and status_id=1", zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(dokzwr));


                string zwrUPD = pb1.WykonajUPD(user, g, idurzadzenia, uzzm);


                return "mk_Potw_Dost_zmienStatus:" + zwrUPD;
            }
            catch (Exception zx)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Potw_Dost_zmienStatus:" + zx.ToString());
                return "mk_Potw_Dost_zmienStatus-Błąd:" + zx.ToString();
            }

        }
        /// <summary>
        /// Lists products with the quantity a store, named by sklep_skrot, has returned today,
        /// optionally limited to one production group.
        /// </summary>
        [WebMethod]
        public string mk_Zwroty_Lista_pozycje2(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia,
                    "Brak init");
                return "Brak init";
            }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zwroty_Lista_pozycje2"))
                {
                    return "Błąd";
                }
                string grp = "";
                // A non-empty grupaPr is mapped to an id_grprod through s_grupy_produkcyjne. An
                // unknown name gives 0.
                if (!grupaPr.Equals(""))
                {
                    grp = string.Format(@"
                    and p.ID_GRPROD = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{0}'), 0)", zmr.ReplaceAmrykany(grupaPr));
                }
                // In the format, {0} is the store's short name, {1} is the zmr.Dat condition on
                // dz.ddout_data_wyst for today, and {2} is the group filter inside both
                // subqueries. The quantity adds the zddout_ilosc of return lines to the ilosc2 of
                // dok_zam_zawart rows joined to the return header by ddout_id. It is rounded to 3
                // places, cast to text, and any ".000000" is removed.
                string zapytanie = string.Format(
                    @"SELECT 
                        p.prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,replace(cast(round(isnull((select sum(dzz.zddout_ilosc) from " + dokzwr + "_zawart as dzz inner join " + dokzwr + " as dz on dzz.ddout_id=dz.ddout_id \r\n                                    where dzz.prod_id=p.prod_id \r\n                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}' and {1}),0)\r\n                                        {2}\r\n                                ),0)\r\n                        +isnull((select sum(dzz.ilosc2) from dok_zam_zawart as dzz inner join " + dokzwr + " as dz on dzz.ddout_id=dz.ddout_id \r\n                                    where dzz.prod_id=p.prod_id \r\n                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}' and {1}),0)\r\n                                        {2}\r\n                                ),0),3) as nvarchar),'.000000','') as ilosc\r\n                        from produkty as p where 1=1"
                        , zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia,
                        System.DateTime.Today, "dz.ddout_data_wyst", System.DateTime.Today), grp);
                // Adding grp to the outer query as well limits the listed products to that group.
                // Without a group, every product is listed, including those with quantity 0.
                zapytanie += grp;

                zapytanie += string.Format(
                    @"
                        order by p.prod_naz_skrot"
                   );




                string[] poleszmfrm = { "prod_id", "prod_naz_skrot",
                    "prod_nazwa_id", "ilosc"};

                // Rows and fields come back as one string built by pb1.SQL_SelectStr_pusta, with
                // "#" and "!@$!" passed as its separators.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zapytanie, poleszmfrm, "#", "!@$!");
            }
            catch (Exception zx)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Zwroty_Lista_pozycje2:" + zx.ToString());
                return "Błąd";

            }
        }
        /// <summary>
        /// Lists the active customers of one driver, identified by kier_skrot, with flags for an
        /// order, a return and a template on a given day. dniZam and dniZwr are day offsets from
        /// today for orders and returns.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista(string user, string g, string idurzadzenia, string kier_skrot,
            string grupaPr, string dniZam, string dniZwr, string tryb)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia,
                    "Brak init");
                return "Brak init";
            }
            try
            {

                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista"))
                {
                    return "Błąd";
                }
                int dniZam2 = 0;
                // zmr.varlong turns the offset text into a number of days, for example "1" for
                // tomorrow.
                dniZam2 = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "dniZam:" + dniZam);

                int dniZwr2 = 0;
                dniZwr2 = zmr.varlong(dniZwr);

                pb1.dologuIU(user, g, idurzadzenia, "dniZwr:" + dniZwr);

                // grupaPr is cleared before the filter is built, so the group condition is the
                // same whatever the caller sends.
                grupaPr = "";
                string grp = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                string zapytanie = string.Format(
                    @"SELECT 
                        k.konh_kod,k.konh_naz_skrot,k.konh_nazwa+' '+k.konh_nazwa2 as nazwa,k.konh_id");

                // Every flag column repeats one pattern: a correlated subquery opening with the
                // date condition, then grp, then the closing isnull default. grp has to sit
                // between those two parts. This first column gives the id of an order for the
                // target day, or 0.
                zapytanie += string.Format(
                    @"
                        ,isnull((select top 1 dz.zam_id from dok_zam as dz where dz.konh_id=k.konh_id  and {0}", zmr.Dat(user, g, idurzadzenia,
                     System.DateTime.Today.AddDays(dniZam2), "Dz.DATA", System.DateTime.Today.AddDays(dniZam2)));
                zapytanie += grp;

                zapytanie += string.Format(
                    @"),0) as zamid");

                // If there is no order, status_id defaults to 1, the same value an unconfirmed
                // order carries.
                zapytanie += string.Format(
                    @"
                        ,isnull((select top 1 dz.status_id from dok_zam as dz where dz.konh_id=k.konh_id  and {0}", zmr.Dat(user, g, idurzadzenia,
                     System.DateTime.Today.AddDays(dniZam2), "Dz.DATA", System.DateTime.Today.AddDays(dniZam2)));
                zapytanie += grp;

                zapytanie += string.Format(
                    @"),1) as status_id");

                // "ZAM" marks a customer that has an order on the target day, and an empty string
                // means none.
                zapytanie += string.Format(
                    @"
                        ,isnull((select top 1 'ZAM'  from dok_zam as dz where dz.konh_id=k.konh_id  and {0}", zmr.Dat(user, g, idurzadzenia,
                     System.DateTime.Today.AddDays(dniZam2), "Dz.DATA", System.DateTime.Today.AddDays(dniZam2)));
                zapytanie += grp;
                zapytanie += string.Format(
                    @"),'') as jestzam");

             

                // "ZWROT" checks the return table by ddout_data_wyst, using the separate dniZwr
                // offset.
                zapytanie += string.Format(
                    @"
                        ,isnull((select top 1 'ZWROT' from " + dokzwr + " as dz where dz.konh_id=k.konh_id and {0}", zmr.Dat(user, g, idurzadzenia,
                     System.DateTime.Today.AddDays(dniZwr2), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(dniZwr2)));
                zapytanie += grp;

                zapytanie += string.Format(
                    @"),'') as jestdz");


                // "SZABLON" needs a non-holiday template for the weekday code that
                // zmi.Conver_Szablony gives for the target date. The template must be active, have
                // a non-zero ilosc1, and match the template kind stored in the customer's
                // kontrahenci_parametry.
                zapytanie += string.Format(
                    @"
                        ,isnull((select top 1 'SZABLON' from dok_zam_szablony as dz  
                                    where dz.czyswiateczne=0 
                                          and dz.dzien='{0}'
                                          and dz.ACTIVE<>0
                                          and dz.ilosc1<>0 
                                          and dz.konh_id=k.konh_id
                                          and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                          {1}
                                ),'')", zmi.Conver_Szablony(user, g, idurzadzenia, System.DateTime.Today.AddDays(dniZam2), "0"),grp);

                zapytanie += string.Format(
                    @" as jestszab");

                // A customer belongs to the driver when kier_id1 equals the KONH_ID of the
                // contractor named kier_skrot. An unknown name matches 0.
                zapytanie += string.Format(
                    @"
                    from kontrahenci as k
                        where 
                            konh_activ<>0
                            and k.kier_id1=isnull((Select top 1 kier.KONH_ID from [KONTRAHENCI] as kier WHERE kier.KONH_NAZ_SKROT='{0}'),0)", zmr.ReplaceAmrykany(kier_skrot));

                // Unless tryb is "całość", in any letter case, only customers whose order for the
                // day has status 1, or who have no order at all, are kept.
                if (!tryb.ToLower().Equals("całość"))
                {
                    zapytanie += string.Format(
                        @"
                            and isnull((select top 1 dz.status_id from dok_zam as dz where dz.konh_id = k.konh_id and {0} ", zmr.Dat(user, g, idurzadzenia,
                     System.DateTime.Today.AddDays(dniZam2), "Dz.DATA", System.DateTime.Today.AddDays(dniZam2)));
                    zapytanie += grp;
                    zapytanie += string.Format(
                        @"),1)=1");

                }
                // For these two NIP values customers are sorted by konh_numer, and for all others
                // by name.
                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                {
                    zapytanie += string.Format(
                        @"
                        order by k.konh_numer");
                }
                else
                {
                    zapytanie += string.Format(
                        @"
                        order by k.konh_nazwa");

                }



                string[] poleszmfrm = { "konh_kod", "nazwa", "konh_id", "jestzam", "jestdz",
                    "konh_naz_skrot", "jestszab", "zamid","status_id"};

                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zapytanie, poleszmfrm, "#", "!@$!");
            }
            catch (Exception zx)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_Zamowienia_Lista:" + zx.ToString());
                return "Błąd";

            }
        }
        /// <summary>
        /// Sets the column named "ilosc" followed by kurs to 0 on every line of order zamid. For
        /// example, kurs "2" clears ilosc2, and an empty kurs clears ilosc.
        /// </summary>
        [WebMethod]
        public string mk_zeruj_zamowienie(string user, string g, string idurzadzenia,
          string zamid, string kurs)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia,
                    "Brak init");
                return "Brak init";
            }
            try
            {

                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "mk_zeruj_zamowienie-Błąd:";
                }
                // kurs becomes part of a column name, so it may hold only letters, digits and
                // underscores.
                if (!Regex.IsMatch(kurs ?? "", "^[0-9A-Za-z_]*$"))
                {
                    return "mk_zeruj_zamowienie-Błąd:";
                }
                if (!JestLiczbaCalkowita(zamid))
                {
                    return "mk_zeruj_zamowienie-Błąd:";
                }
                //wyczyszczenie pozycji zam
                string st1 = string.Format(
                                  @"update t set t.ilosc" + kurs 
                + "=0 from dok_zam_zawart as t where zam_id=" + zmr.ReplaceAmrykany(zamid)); ;
                // The update result is not checked. The method reports OK unless an exception is
                // thrown.
                pb1.WykonajUPD(user, g, idurzadzenia, st1);
                
                return "mk_zeruj_zamowienie:OK";
            }
            catch (Exception zx)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_zeruj_zamowienie:" + zx.ToString());
                return "mk_zeruj_zamowienie-Błąd:" + zx.ToString();
            }
            
        }
        /// <summary>
        /// Replaces a store's template for one production group and for the weekday of today plus
        /// dni with the lines of order zamid. The delete runs before the insert, so the template is
        /// replaced instead of having rows added to the old ones.
        /// </summary>
        [WebMethod]
        public string mk_zapisz_do_szablonu(string user, string g, string idurzadzenia,
         string zamid, string sklep_skrot, string grupaPr, string dni)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia,
                    "Brak init");
                return "Brak init";
            }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "mk_zapisz_do_szablonu-Błąd:";
                }
                if (!JestLiczbaCalkowita(zamid))
                {
                    return "mk_zapisz_do_szablonu-Błąd:";
                }
                int dni2 = 0;
                dni2 = zmr.varlong(dni);
                string grp = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                // Rows are deleted only when the customer, template kind, non-holiday flag,
                // weekday code from zmi.Conver_Szablony and production group all match. An unknown
                // store or group resolves to 0.
                string t1 = string.Format(@"delete dz from dok_zam_szablony as dz where  
                    dz.konH_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                    and dz.id_rodzaju_szablonu=isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                    and dz.czyswiateczne=0
                    and dz.dzien='{1}'
                    and dz.id_grprOD=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)"
                   , zmr.ReplaceAmrykany(sklep_skrot), zmi.Conver_Szablony(user, g, idurzadzenia, System.DateTime.Today.AddDays(dni2), "0"), zmr.ReplaceAmrykany(grupaPr));
                //usuwamy dotychczasowy zestaw
                pb1.WykonajDEL(user, g, idurzadzenia, t1);

                // One template row is added per order line, copying ilosc1 and prod_id. ACTIVE is
                // -1, which counts as active under the ACTIVE<>0 test in mk_Zamowienia_Lista, and
                // tryb is 1. An order with no lines leaves the template empty after the delete.
                t1 = string.Format(@"Insert into dok_zam_szablony (
                czyswiateczne
                ,konh_id
                ,dzien
                ,ACTIVE
                ,id_rodzaju_szablonu 
                ,ilosc1
                ,prod_id
                ,wyjazd
                ,ID_GRpROD
                ,[tryb]
                ,ID_SKLEPU
                ,znacznikwydruku
                ) select
                0
                ,isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{1}'), 0)
                ,'{2}'
                ,-1
                ,isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp inner join kontrahenci as k on kp.konh_id=k.konh_id where k.konh_naz_skrot = '{1}'), 0)
                ,[ilosc1]
                ,prod_id
                ,0
                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{3}'), 0)
                ,1
                ,0
                ,0
                from dok_zam_zawart as dz
                where 
                    dz.zam_id = {0} "
                   , zmr.ReplaceAmrykany(zamid), zmr.ReplaceAmrykany(sklep_skrot), zmi.Conver_Szablony(user, g, idurzadzenia, System.DateTime.Today.AddDays(dni2), "0"), zmr.ReplaceAmrykany(grupaPr));
                // The insert result is not checked before OK is returned.
                pb1.WykonajIIN(user, g, idurzadzenia, t1);


                return "mk_zapisz_do_szablonu:OK";
            }
            catch (Exception zx)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_zapisz_do_szablonu:" + zx.ToString());
                return "mk_zapisz_do_szablonu-Błąd:" + zx.ToString();
            }

        }

        /// <summary>
        /// True for an optional minus sign followed by at least one digit, with spaces allowed
        /// around it. Null counts as an empty string and fails. For example, " -3 " passes, while
        /// "1.5" and "" fail.
        /// </summary>
        private static bool JestLiczbaCalkowita(string wartosc)
        {
            return Regex.IsMatch(wartosc ?? "", @"^\s*-?[0-9]+\s*$");
        }

        /// <summary>
        /// Sign, digits and dot are all optional, so "", "5", "1.5", ".5" and "+5." all pass. "1,5"
        /// fails, which is why callers turn commas into dots first.
        /// </summary>
        private static bool JestLiczbaDziesietna(string wartosc)
        {
            return Regex.IsMatch(wartosc ?? "", @"^\s*[+-]?[0-9]*\.?[0-9]*\s*$");
        }
    }
}
