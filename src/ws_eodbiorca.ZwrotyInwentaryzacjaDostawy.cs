/*
 * Creates return and delivery document headers and adds or updates their line items in SQL tables,
 * answering a device client with plain strings. The header methods first look for a header issued
 * today for the same warehouse, production group, contractor and numer_dok_wis prefix, and return
 * its DDOUT_ID if one exists. Otherwise they insert an empty header and read back the newest
 * DDOUT_ID whose FAKOUT_WYST equals the user. The item methods resolve a product id, then either
 * insert a row into the table's "_zawart" table with the next id_poz or overwrite the quantity of
 * the row already holding that product. Every entry point returns "Brak init" while the shared
 * field dokdok is empty, and several replace the caller's Tablica with the shared field dokzwr.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using System.Web.Hosting;
using System.Globalization;

namespace welrotix
{
    public partial class ws_eodbiorca : System.Web.Services.WebService
    {
        /// <summary>
        /// Returns the DDOUT_ID of today's matching return header, creating an empty one first when
        /// none exists, or "Brak init", "Błąd", "!pusta!" or an error text from the insert helper.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zwr(string user, string g, string idurzadzenia, string Tablica, string kon_naz_skrot, string Magazyn,
            string Sklep,
            string GrupaProd,
            string BrakiNadwyzki,
            string ddout_id)
        {
            // The init check comes before the token check, so "Brak init" is returned without
            // validating the token.
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            // The caller's Tablica argument is discarded; every query and the insert below use the
            // shared dokzwr instead.
            Tablica = dokzwr;
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zwr")) { return "Błąd"; }
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:" + kon_naz_skrot);
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:1");
                string bkn = "";
                string bkn2 = "";
                // Any non-empty BrakiNadwyzki selects prefix "B"; only an empty string selects
                // "Z". The flag's content is never inspected.
                if (BrakiNadwyzki.Equals(""))
                {
                    bkn = "Z";
                }
                else
                {
                    bkn = "B";
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2");
                // With no ddout_id, e.g. prefix "Z", the filter matches headers whose
                // numer_dok_wis starts with Z but not ZJ. With ddout_id "15" and prefix "B", the
                // filter becomes numer_dok_wis = 'B15'. bkn is also written to numer_dok_wis by
                // the insert below, so a new header carries the key later lookups match.
                if (ddout_id.Equals("") || ddout_id.Equals("0"))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2a");
                    bkn2 = " and substring(numer_dok_wis,1,1) = '" + bkn + "'" + (bkn.Equals("Z") ? " and substring(numer_dok_wis,1,2) <> 'ZJ'" : "");
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2b");
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2c");
                    bkn = bkn + zmr.ReplaceAmrykany(ddout_id);
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2d");
                    bkn2 = " and numer_dok_wis = '" + bkn + "'";
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2e");
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:numer_dok_wis_war:" + bkn2);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2f");

                // Names are resolved to ids through subqueries that fall back to 0 when no row
                // matches, and zmr.Dat supplies the condition on t.ddout_data_wyst built from
                // DateTime.Today, so only headers matching all conditions are reused.
                string komenda2 = string.Format(
                    @"SELECT top 1 DDOUT_ID FROM {0}  as t
                    where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                    and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                    and   konh_id   = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                    {5}
                    and   {4}
                    ",
      Tablica,
      zmr.ReplaceAmrykany(Magazyn),
      zmr.ReplaceAmrykany(GrupaProd),
      zmr.ReplaceAmrykany(kon_naz_skrot),
      zmr.Dat(user, g, idurzadzenia, DateTime.Today, "t.ddout_data_wyst", DateTime.Today), bkn2);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:komenda2:" + komenda2);

                string[] wartosc = { "DDOUT_ID" };
                // If the select yields no element, indexing throws; the catch only logs, so
                // control falls through to creating a new header.
                string[] zwrdok = pb1.SQL_Select(user, g, idurzadzenia, komenda2, wartosc);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:jest już dokument:" + zwrdok[0]);
                    // A non-empty id means a matching header already exists; it is returned as is
                    // and nothing is inserted.
                    if (!zwrdok[0].Equals(""))
                    {
                        return zwrdok[0];
                    }
                }
                catch (Exception eed)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zwr:Błąd odczytu numeru dodanego dokumentu (1029a):" + eed.ToString());
                }

                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:magazyn:" + Magazyn);
                // Both numbers come from zmi with the same arguments; num_ndok goes to the
                // num_ndok column and num_next_ndok_nr to DDOUT_NUMER.
                string num_ndok = zmi.Get_Sql_numndok(user, g, idurzadzenia, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), Sklep, "", "0", zmi.typnum(), "", "");
                string num_next_ndok_nr = zmi.Get_Sql_numerstr(user, g, idurzadzenia, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), Sklep, "", "0", zmi.typnum(), "", "");
                string rodzdok = zmi.Get_Sql_rodzdok(Tablica);
                // flaga is written to STATUS_ID: "1" by default, "0" when pb1.NIP equals one of
                // the two listed values.
                string flaga = "1";
                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                {
                    flaga = "0";
                }
                // Placeholder map: {0} contractor, {5} status, {7} warehouse, {12} DDOUT_NUMER,
                // {9} num_ndok, {8} user into FAKOUT_WYST, {10} production group, {11} the prefix
                // bkn, {13} rodzdok. {9}, {12} and {13} are placed without quotes, so their text
                // enters the SQL as written.
                string komenda = "";
                //pusty dokument
                komenda = string.Format(@"
                            Insert into [{3}](DDOUT_DATA_WYST
                            ,DDOUT_DATA_SPRZ
                            ,KONH_ID
                            ,STATUS_ID
                            ,MAGAZYN_ID
                            ,DDOUT_NUMER
                            ,num_ndok
                            ,FAKOUT_WYST
                            ,id_grprod,numer_dok_wis,RodzDok) 
                            Values(
                            getdate()
                            ,getdate()
                            ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            ,'{5}'
                            ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                            ,{12}
                            ,{9}
                            ,'{8}'
                            ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{10}'), 0)
                            ,'{11}'
,{13}
                            )"
                             , zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(), zmr.ReplaceAmrykany(Tablica), ""
                             , flaga, "", zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user), num_ndok, zmr.ReplaceAmrykany(GrupaProd), bkn, num_next_ndok_nr, rodzdok
                            );

                // Only the exact result "wykonano" leads to the read-back; any other non-empty
                // text is returned to the caller further down.
                string wynik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, komenda);


                if (wynik.Equals("wykonano"))
                {
                    string ddout_idz = "";
                    // Up to ten attempts read the newest DDOUT_ID issued by this user, stopping at
                    // the first non-empty value. An exception stores an error text but does not
                    // break, so a later attempt can still overwrite it; if all ten throw, that
                    // text is returned.
                    for (int ik = 0; ik < 10; ik++)
                    {
                        string komenda3 = string.Format(@"SELECT top 1 DDOUT_ID FROM {0} where FAKOUT_WYST='{1}' order by DDOUT_ID desc", Tablica, zmr.ReplaceAmrykany(user));
                        string[] wartosc2 = { "DDOUT_ID" };
                        string[] zwrdok2 = pb1.SQL_Select(user, g, idurzadzenia, komenda3, wartosc2);
                        try
                        {
                            ddout_idz = zwrdok2[0];
                            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:(" + ik + ")" + ddout_idz);
                            if (!ddout_idz.Equals(""))
                            {
                                break;
                            }
                        }
                        catch (Exception eed)
                        {
                            pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zwr:Błąd odczytu numeru dodanego dokumentu (1029a):(" + ik + ")" + eed.ToString());
                            ddout_idz = "mk_Dodaj_zwr:Błąd:" + eed.ToString();
                        }

                    }

                    // Ten empty results in a row end as "!pusta!" so the caller never receives an
                    // empty string.
                    if(ddout_idz.Equals(""))
                    {
                        ddout_idz = "!pusta!";
                    }
                    return ddout_idz;
                }


                // An empty insert result is reported as "mk_Dodaj_zwr:Brak informacji"; any other
                // text from the helper is passed through unchanged.
                if (wynik.Equals(""))
                {
                    return "mk_Dodaj_zwr:Brak informacji";
                }

                return wynik;
            }
            catch (Exception e)
            {
                // Any exception inside the body is logged and collapsed into the plain "Błąd"
                // answer.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zwr:" + e.ToString());
                return "Błąd";
            }
        }
        //_pkod
        [WebMethod]
        public string mk_Dodaj_inw_pozycje_pkod(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string prod_kod, string Ilosc)
        {
            // The comma-to-dot swap happens before the init check so the forwarded quantity is
            // already normalized.
            Ilosc = Ilosc.Replace(",", ".");
            if(dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            // Performs no token check itself; mk_Dodaj_inw_pozycje_pid does that after the product
            // lookup.
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pkod:prod_kod:" + prod_kod);
            string pid="0";
            // Only products with a non-empty code and DOZAM other than 0 can be found; TOP 1 picks
            // one row if several share the code.
            string komenda2 = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_kod='{0}' AND DOZAM<>0", zmr.ReplaceAmrykany(prod_kod));
            string[] wartosc = { "prod_id" };
            string[] zwrdok = pb1.SQL_Select(user, g, idurzadzenia, komenda2, wartosc);
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + zwrdok[0]);
                pid = zwrdok[0];
            }
            catch
            {
                pid = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu pid");
            }

            // A missing product, whether signalled by "0", an empty value or an exception, yields
            // "Brak ASORTYMENTU :" plus the code, without calling the pid method.
            if(pid.Equals("0") || pid.Equals(""))
            {
                return "Brak ASORTYMENTU :"+prod_kod;
            }
            // The caller's Tablica is forwarded unchanged here, unlike the methods that substitute
            // dokzwr.
            string wynik = mk_Dodaj_inw_pozycje_pid(user, g, idurzadzenia, Tablica, ZwrotId, pid, Ilosc);
            if (wynik.Equals(""))
            {
                wynik = "!pusta!";
            }
            return wynik;
        }
        //_prod_skrot
        [WebMethod]
        public string mk_Dodaj_inw_pozycje(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string prod_skrot, string Ilosc)
        {
            // Mirrors the code-based variant but matches on prod_naz_skrot and does not filter on
            // DOZAM; the product must still have a non-empty prod_kod.
            Ilosc = Ilosc.Replace(",", ".");
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje:prod_skrot:" + prod_skrot);
            string pid = "0";
            string komenda2 = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_naz_skrot='{0}'", zmr.ReplaceAmrykany(prod_skrot));
            string[] wartosc = { "prod_id" };
            string[] zwrdok = pb1.SQL_Select(user, g, idurzadzenia, komenda2, wartosc);
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + zwrdok[0]);
                pid = zwrdok[0];
            }
            catch
            {
                pid = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu pid");
            }

            // "0" and "" both count as not found, so the pid method is only reached with a
            // non-empty product id.
            if (pid.Equals("0") || pid.Equals(""))
            {
                return "Brak ASORTYMENTU :" + prod_skrot;
            }
            string wynik = mk_Dodaj_inw_pozycje_pid(user, g, idurzadzenia, Tablica, ZwrotId, pid, Ilosc);
            if (wynik.Equals(""))
            {
                wynik = "!pusta!";
            }
            return wynik;
        }

        /// <summary>
        /// Sets the counted quantity (ilosc_stanfaktyczny) of one product on one inventory
        /// document, adding the row if absent; returns "mk_Dodaj_inw_pozycje:" plus ZwrotId on
        /// success.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_inw_pozycje_pid(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string pid, string Ilosc)
        {
            // Repeats the normalization because this web method can also be called directly.
            Ilosc = Ilosc.Replace(",", ".");

            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid")) { return "Błąd"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(DDOUT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(pid):" + pid);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(ILOSC):" + Ilosc);

                if (pid.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak pid:" + pid);
                    return "Błąd";
                }

                long zwrotIdNum;
                long pidNum;
                decimal iloscNum;
                // All three values must parse with the invariant culture before any SQL is built;
                // e.g. Ilosc "2,5" becomes "2.5" above and parses to 2.5, while "abc" returns
                // "Błąd".
                if (!long.TryParse(ZwrotId, NumberStyles.Integer, CultureInfo.InvariantCulture, out zwrotIdNum)
                    || !long.TryParse(pid, NumberStyles.Integer, CultureInfo.InvariantCulture, out pidNum)
                    || !decimal.TryParse(Ilosc, NumberStyles.Number, CultureInfo.InvariantCulture, out iloscNum))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Błędne DDOUT_ID, pid lub ILOSC:" + ZwrotId + ":" + pid + ":" + Ilosc);
                    return "Błąd";
                }
                // Only the re-formatted numeric strings go into the statements below, never the
                // raw ZwrotId, pid or Ilosc text.
                string zid = zwrotIdNum.ToString(CultureInfo.InvariantCulture);
                string spid = pidNum.ToString(CultureInfo.InvariantCulture);
                string silosc = iloscNum.ToString(CultureInfo.InvariantCulture);
                // The table name is passed through zmr.ReplaceAmrykany and then has ']' doubled,
                // because it is placed inside [ ] with "_zawart" appended.
                string tabela = NazwaWNawiasach(zmr.ReplaceAmrykany(Tablica));

                int id_poz = 0;

                // Finds the highest id_poz already holding this product on this document; a
                // missing row or a read error leaves id_poz at 0, which selects the insert path.
                string komenda3 = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zid + " and Prod_id = " + spid + " order by id_poz desc", tabela);
                string[] wartosc2 = { "id_poz" };
                string[] seryjny2 = pb1.SQL_Select(user, g, idurzadzenia, komenda3, wartosc2);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + seryjny2[0]);
                    id_poz = zmr.varlong(seryjny2[0]);
                }
                catch
                {
                    id_poz = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu id_poz");
                }

                string wynik = "";
                // New row: id_poz is the document's current maximum plus one, e.g. rows 1, 2 and 3
                // give 4, and an empty document gives 0 + 1 = 1.
                if (id_poz == 0)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
                    string komenda7 = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zid + " order by id_poz desc", tabela);
                    string[] wartosc7 = { "id_poz" };
                    string[] seryjny7 = pb1.SQL_Select(user, g, idurzadzenia, komenda7, wartosc7);
                    id_poz = 0;
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + seryjny7[0]);
                        id_poz = zmr.varlong(seryjny7[0]);
                    }
                    catch
                    {
                        id_poz = 0;
                    }
                    id_poz++;
                    //dodawanie
                    pb1.dologuIU(user, g, idurzadzenia, "aaaakomenda" + id_poz);
                    string cena = "0";
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(DDOUT_ID):" + ZwrotId);
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(pid):" + pid);
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(Cena):" + cena.Replace(",", "."));
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(ILOSC):" + Ilosc.Replace(",", "."));
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(id_poz):" + id_poz);
                    // Price (CENAMAG) and zid_parti are written as 0; only the counted quantity
                    // carries the caller's value.
                    string komenda = string.Format(@"Insert into [{0}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,ilosc_stanfaktyczny,zid_parti,id_poz) Values({1},{2},{3},{4},{5},{6})",
                         tabela,
                         zid, spid, zmr.ReplaceAmrykany(cena.Replace(",", ".")), silosc, 0, id_poz);
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + komenda);
                    wynik = pb1.WykonajIIN(user, g, idurzadzenia, komenda);
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + komenda);
                }
                else //edycja
                {
                    string komenda3x = "";
                    komenda3x = string.Format(
                        @"update t set ilosc_stanfaktyczny={1} 
                        from [{0}_ZAWART] as t 
                        where ddout_id={2} and id_poz={3} and prod_id=" + spid,
                        tabela,
                        silosc, zid, id_poz);
                    wynik = pb1.WykonajUPD_pusta(user, g, idurzadzenia, komenda3x);
                }

                // Success returns the caller's original ZwrotId text, not the re-formatted zid.
                if (wynik.Equals("wykonano"))
                {
                    wynik = "mk_Dodaj_inw_pozycje:" + ZwrotId;
                }
                // An empty helper result is turned into "!pusta!" so the device never gets an
                // empty answer.
                if (wynik.Equals(""))
                {
                    wynik = "!pusta!";
                }
                return wynik;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_inw_pozycje_pid:" + e.ToString());
                return "Błąd";
            }
        }
        //_dost

        /// <summary>
        /// w przypadku braków lub nadwyżki
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_dost_pozycje(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string prod_skrot, string Ilosc)
        {
            Ilosc = Ilosc.Replace(",", ".");
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            // As in mk_Dodaj_zwr, the Tablica argument is replaced by dokzwr before use.
            Tablica = dokzwr;

            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_dost_pozycje")) { return "Błąd"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost_pozycje(DDOUT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost_pozycje(prod_naz_skrot):" + prod_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost_pozycje(ILOSC):" + Ilosc);
                // An empty short name is rejected before parsing, so no product lookup runs on it.
                if (prod_skrot.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak naz_skrot:" + prod_skrot);                    
                    return "Błąd";
                }

                long zwrotIdNum;
                decimal iloscNum;
                // Only the document id and quantity are parsed here; the product id comes from the
                // lookup below.
                if (!long.TryParse(ZwrotId, NumberStyles.Integer, CultureInfo.InvariantCulture, out zwrotIdNum)
                    || !decimal.TryParse(Ilosc, NumberStyles.Number, CultureInfo.InvariantCulture, out iloscNum))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Błędne DDOUT_ID lub ILOSC:" + ZwrotId + ":" + Ilosc);
                    return "Błąd";
                }
                string zid = zwrotIdNum.ToString(CultureInfo.InvariantCulture);
                string silosc = iloscNum.ToString(CultureInfo.InvariantCulture);
                

                // Matches on the short name alone, with no prod_kod or DOZAM condition, unlike the
                // other lookups in this class.
                string query = string.Format(@"Select top 1 P.PROD_ID from PRODUKTY as P Where P.prod_naz_skrot = '{0}'", zmr.ReplaceAmrykany(prod_skrot));
                string[] values = { "PROD_ID" };
                string[] naglowek2 = pb1.SQL_Select(user, g, idurzadzenia, query, values);
                try
                {
                    // The literal "Błąd" from the select is handed back to the caller as is; an
                    // empty result array throws and is answered with "Błąd" as well.
                    if (naglowek2[0].Equals("Błąd"))
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd - Błąd w zapytaniu odczyt produkty:" + prod_skrot);
                        
                        return naglowek2[0];

                    }
                }
                catch (Exception eb)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd - Błąd w zapytaniu odczyt produkty:" + prod_skrot + ":" + eb.ToString());                    
                    return "Błąd";
                }

                //odczyt id produktu
                string pid = naglowek2[0].Replace(",", ".");
                // An empty product id stops the method here, before any id_poz query runs.
                if (pid.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak pid:" + prod_skrot);
                    return "Błąd";
                }

                //0czytanie poprzedniego numeru lps pozycji
                int id_poz = 0;

                // This table name goes through zmr.ReplaceAmrykany only and is placed inside [ ]
                // without doubling ']'.
                string query3 = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zid + " and Prod_id = " + zmr.ReplaceAmrykany(pid) + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica));
                string[] values3 = { "id_poz" };
                string[] naglowek3 = pb1.SQL_Select(user, g, idurzadzenia, query3, values3);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + naglowek3[0]);
                    id_poz = zmr.varlong(naglowek3[0]);
                }
                catch
                {
                    id_poz = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu id_poz");
                }
                //2 przypadki brak pozycji dodaj , jest pozycji popraw

                string xnag_id = System.Guid.NewGuid().ToString();

                // A fresh GUID from the preceding line is shared by every zmm call in this
                // request.
                string wynik = "";
                // Same numbering rule as the inventory method: highest id_poz on the document plus
                // one, or 1 for an empty document.
                if (id_poz == 0)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
                    string query2 = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zid + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica));
                    string[] values2 = { "id_poz" };
                    string[] naglowek4 = pb1.SQL_Select(user, g, idurzadzenia, query2, values2);
                    id_poz = 0;
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + naglowek4[0]);
                        id_poz = zmr.varlong(naglowek4[0]);
                    }
                    catch
                    {
                        id_poz = 0;
                    }
                    id_poz++;

                    //dodawanie
                    string cena = "0";
                    // Placeholders: {0} document, {1} product, {2} price 0, {3} and {4} the same
                    // quantity into Zddout_ilosc and ilosc_na_magazyn, {5} zid_parti 0, {7} table,
                    // {8} id_poz.
                    string komenda = string.Format(@"Insert into [{7}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,ilosc_na_magazyn,zid_parti,id_poz)
                    Values({0},{1},{2},{3},{4},{5},{8})",
                         zid,
                         zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(cena.Replace(",", ".")), silosc, silosc, 0,
                         silosc, zmr.ReplaceAmrykany(Tablica), id_poz);
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + komenda);
                    wynik = pb1.WykonajIIN(user, g, idurzadzenia, komenda);
                    // setmagazynDOK_ runs whatever the insert returned; any answer other than
                    // "wykonano" ends the method with "Błąd", and the inserted row is left as
                    // written.
                    if (!zmm.setmagazynDOK_(user, g, idurzadzenia, Tablica, zid, id_poz.ToString(), xnag_id).Equals("wykonano"))
                    {
                        return "Błąd";
                    }
                }
                else //edycja
                {
                    // Edit order: setmagazynDOKwyc_ runs before the update and
                    // setmagazynDOK_ilosc_ with the new quantity after it; any step not answering
                    // "wykonano" returns "Błąd" and leaves earlier steps applied.
                    pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_poz:" + id_poz);
                    if (!zmm.setmagazynDOKwyc_(user, g, idurzadzenia, Tablica, zid, id_poz.ToString(), xnag_id).Equals("wykonano"))
                    {
                        return "Błąd";
                    }

                    
                    string komenda3x = "";
                    // Both quantity columns are set to the new value, matched by document and
                    // id_poz only, without a product condition.
                    komenda3x = string.Format(@"update t set Zddout_ilosc={1},ilosc_na_magazyn={1} from {0}_ZAWART as t where ddout_id="+zid+" and id_poz="+ id_poz,
                        zmr.ReplaceAmrykany(Tablica), silosc);
                    wynik = pb1.WykonajUPD_pusta(user, g, idurzadzenia, komenda3x);

                    if (!zmm.setmagazynDOK_ilosc_(user, g, idurzadzenia, Tablica, zid, id_poz.ToString(), silosc, xnag_id).Equals("wykonano"))
                    {
                        return "Błąd";
                    }
                }

                // Success reports the caller's ZwrotId text; an empty update result becomes
                // "!pusta!".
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
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_dost_pozycje:" + e.ToString());
                return "Błąd";
            }
        }

        //dost
        [WebMethod]
        public string mk_Dodaj_dost(string user, string g, string idurzadzenia, string Tablica, string kon_naz_skrot, string Magazyn,
            string Sklep,
            string GrupaProd)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            // The Tablica argument is overwritten with dokzwr, as in the return header method.
            Tablica = dokzwr;

            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_dost")) { return "Błąd"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost:" + kon_naz_skrot);

                pb1.dologuIU(user, g, idurzadzenia, Magazyn);
                
                string bkn = "";
                // BrakiNadwyzki is fixed to "B" and ddout_id to "", so bkn is always "B" and the
                // lookup always filters on numer_dok_wis starting with B.
                string BrakiNadwyzki = "B";
                string bkn2 = "";
                string ddout_id = "";
                if (BrakiNadwyzki.Equals(""))
                {
                    bkn = "Z";
                }
                else
                {
                    bkn = "B";
                }
                if (ddout_id.Equals("") || ddout_id.Equals("0"))
                {
                    bkn2 = " and substring(numer_dok_wis,1,1) = '" + bkn + "'";
                }
                else
                {
                    bkn = bkn + ddout_id;
                    bkn2 = " and numer_dok_wis = '" + bkn + "'";
                }
                string komenda2 = "";

                // Same reuse conditions as mk_Dodaj_zwr: warehouse, production group and
                // contractor resolved by name (0 when absent), the date condition from zmr.Dat on
                // D.ddout_data_wyst, and the prefix filter.
                komenda2 = string.Format(
                      @"SELECT top 1 DDOUT_ID FROM {0} as d 
                        where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                        and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                        and   konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                        {5}
                        and {4}
                        ",
      Tablica, zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(kon_naz_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today, "D.ddout_data_wyst", DateTime.Today), bkn2);


               string[] wartosc = { "DDOUT_ID" };
                string[] zwrdok = pb1.SQL_Select(user, g, idurzadzenia, komenda2, wartosc);
                // An existing header's id is returned at once; a failed read is only logged and
                // creation continues.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + zwrdok[0]);
                    if (!zwrdok[0].Equals(""))
                    {
                        return zwrdok[0];
                    }
                }
                catch (Exception eed)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + eed.ToString());
                }

                pb1.dologuIU(user, g, idurzadzenia, "dodaje dokument");
                // The raw parameters are passed to zmi here, without the zmr.ReplaceAmrykany step
                // used in mk_Dodaj_zwr.
                string num_ndok = zmi.Get_Sql_numndok(user,g, idurzadzenia, Tablica, kon_naz_skrot, Magazyn, GrupaProd, Sklep, "", "0", zmi.typnum(),"","");
                string num_next_ndok_nr = zmi.Get_Sql_numerstr(user, g, idurzadzenia, Tablica, kon_naz_skrot, Magazyn, GrupaProd, Sklep, "", "0", zmi.typnum(), "", "");
                string rodzdok = zmi.Get_Sql_rodzdok(Tablica);
                // STATUS_ID is always "1" here; this method has no NIP-based choice.
                string flaga = "1";
                string komenda = "";
                //pusty dokument
                komenda = string.Format(@"
                                Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST,rodzdok,numer_dok_wis,id_grprod) 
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
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{12}'), 0)
                                )"
                             , zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(), zmr.ReplaceAmrykany(Tablica), num_next_ndok_nr
                             , flaga, "", zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user), bkn, num_ndok, rodzdok, zmr.ReplaceAmrykany(GrupaProd)
                            );

                string wynik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, komenda);


                // Unlike mk_Dodaj_zwr, the new id is read back once with no retries, and a read
                // exception answers "Błąd".
                if (wynik.Equals("wykonano"))
                {
                    string komenda3 = string.Format(@"SELECT top 1 DDOUT_ID FROM {0} where FAKOUT_WYST='{1}' order by DDOUT_ID desc", Tablica, zmr.ReplaceAmrykany(user));
                    string[] wartosc2 = { "DDOUT_ID" };
                    string[] zwrdok2 = pb1.SQL_Select(user, g, idurzadzenia, komenda3, wartosc2);
                    try
                    {
                        string x = zwrdok2[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost:" + x);
                        if (x.Equals(""))
                        {
                            x = "!pusta!";
                        }
                        return x;
                    }
                    catch (Exception eed)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + eed.ToString());
                        return "Błąd";
                    }
                }

                // A non-"wykonano", non-empty insert result is passed through; an empty one
                // becomes "!pusta!".
                if (wynik.Equals(""))
                {
                    wynik = "!pusta!";
                }
                return wynik;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Dodaj_dost:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Finds a product by code (non-empty, DOZAM other than 0) and forwards both quantities to
        /// mk_Dodaj_zwr_pozycje_pid with the caller's Tablica.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zwr_pozycje_pkod(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string prod_kod, string Ilosc, string IloscBrakiNadwyzki)
        {
            // Both quantities get the comma-to-dot swap before the init check.
            Ilosc = Ilosc.Replace(",", ".");
            IloscBrakiNadwyzki = IloscBrakiNadwyzki.Replace(",", ".");

            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje_pkod:prod_kod:" + prod_kod);
            string pid = "0";
            string komenda2 = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_kod='{0}' AND DOZAM<>0", zmr.ReplaceAmrykany(prod_kod));
            string[] wartosc = { "prod_id" };
            string[] zwrdok = pb1.SQL_Select(user, g, idurzadzenia, komenda2, wartosc);
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + zwrdok[0]);
                pid = zwrdok[0];
            }
            catch
            {
                pid = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu pid");
            }

            // "0" or "" means not found and returns "Brak ASORTYMENTU :" plus the code without
            // forwarding.
            if (pid.Equals("0") || pid.Equals(""))
            {
                return "Brak ASORTYMENTU :" + prod_kod;
            }
            string wynik = mk_Dodaj_zwr_pozycje_pid(user, g, idurzadzenia, Tablica, ZwrotId, pid, Ilosc, IloscBrakiNadwyzki);
            if (wynik.Equals(""))
            {
                wynik = "!pusta!";
            }
            return wynik;
        }
        //_prod_skrot
        [WebMethod]
        public string mk_Dodaj_zwr_pozycje(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string prod_skrot, string Ilosc, string IloscBrakiNadwyzki)
        {
            Ilosc = Ilosc.Replace(",", ".");
            IloscBrakiNadwyzki = IloscBrakiNadwyzki.Replace(",", ".");
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            Tablica = dokzwr;
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje_prod_skrot:prod_skrot:" + prod_skrot);
            string pid = "0";
            string komenda2 = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_naz_skrot='{0}'", zmr.ReplaceAmrykany(prod_skrot));
            string[] wartosc = { "prod_id" };
            string[] zwrdok = pb1.SQL_Select(user, g, idurzadzenia, komenda2, wartosc);
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + zwrdok[0]);
                pid = zwrdok[0];
            }
            catch
            {
                pid = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu pid");
            }

            // A missing product is reported with the short name rather than a code.
            if (pid.Equals("0") || pid.Equals(""))
            {
                return "Brak ASORTYMENTU :" + prod_skrot;
            }
            string wynik = mk_Dodaj_zwr_pozycje_pid(user, g, idurzadzenia, Tablica, ZwrotId, pid, Ilosc, IloscBrakiNadwyzki);
            if (wynik.Equals(""))
            {
                wynik = "!pusta!";
            }
            return wynik;
        }

        /// <summary>
        /// Doubles every ']' so a name placed between [ and ] stays one identifier, e.g. "a]b"
        /// becomes "a]]b"; only mk_Dodaj_inw_pozycje_pid uses it.
        /// </summary>
        private static string NazwaWNawiasach(string nazwa)
        {
            return nazwa.Replace("]", "]]");
        }
        
    }
}
