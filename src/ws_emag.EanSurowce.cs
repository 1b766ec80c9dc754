/*
 * Exposes warehouse web-service entry points that identify products from scanned codes and list
 * products or batches held in stock. Each method first checks the caller's token through pb1,
 * builds a SQL query with every caller-supplied text passed through zmr.ReplaceAmrykany, and hands
 * it to a pb1 helper that returns the result as a delimited string. Long scans are split by
 * walking numeric prefixes to pull out the product EAN, and for the NEPI variant also the batch,
 * quantity, date and SSCC. Lookups try the PRODUKTY table first and then the batch table from
 * pb1.Spartie(). The listing methods return rows of five "~~"-separated fields, and failures come
 * back as "Błąd".
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Script.Serialization;

namespace welrotix
{
    public partial class ws_emag : System.Web.Services.WebService
    {

        /// <summary>
        /// Returns "" unless h equals the fixed key string exactly; only on a match does it pass
        /// user, g and idurzadzenia to pb1.pobierzlog and return that result unchanged. h must not
        /// be null, because h.Equals is called on it.
        /// </summary>
        [WebMethod]
        public string SYS_pl(String user, String g, String idurzadzenia, String h)
        {
            if (!h.Equals("SYS_PL_KEY_PLACEHOLDER"))
            {
                return "";
            }
            return pb1.pobierzlog(user, g, idurzadzenia);
        }

        /// <summary>
        /// Forwards the login check to zms.SYS_CzyLogowanieOk_prv and always adds "ActEMagazyn" as
        /// the fifth argument. No token check happens here.
        /// </summary>
        [WebMethod]
        public string SYS_CzyLogowanieOk(String user, String g, String stanowisko, String Password)
        {
            return zms.SYS_CzyLogowanieOk_prv(user, g, stanowisko, Password, "ActEMagazyn");
        }


        /// <summary>
        /// Has no [WebMethod] attribute, so ASMX does not publish it and it is only reachable from
        /// other code. It returns the lookup string from the first query that finds something:
        /// PRODUKTY by EAN, then the batch table. It returns "Brak" when neither query matches, and
        /// "Błąd" on a bad token or any exception.
        /// </summary>
        public string wew_Nazawa_Produktu_Po_EAN(String user, String g, String idurzadzenia, String EAN)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) return "Błąd";
            try
            {
                String zwr = "";
                pb1.dologuIU(user, g, idurzadzenia, "Nazawa_Produktu_Po_EAN:" + EAN);
                // Removes every Environment.NewLine sequence and every space before the length
                // test, so a scan that ends in a line break is measured without it.
                EAN = EAN.Replace(System.Environment.NewLine, "");
                EAN = EAN.Replace(" ", "");
                // Any code longer than 13 characters is treated as a composite scan. Only the
                // 14-character field after a "02" prefix is kept from it; every other recognised
                // prefix is skipped by its fixed width.
                if (EAN.Length > 13)
                {
                    String EAN_1 = "";
                    int poz = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Len(" + EAN.Length.ToString() + ") > 13:" + EAN);
                    String EAN_org = EAN;
                    // Appends 21 spaces so that Substring(poz, 14) and the 3- and 4-character
                    // prefix tests near the end stay inside the string. The loop bound uses
                    // EAN_org, so the padding is never walked as data.
                    EAN = EAN + "                     ";
                    while (poz < EAN_org.Length)
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "poz:" + poz.ToString() + ":wyc:" + EAN.Substring(poz, 2));
                        // Prefixes are tested in this order, and the first match decides how far
                        // poz jumps. Example: "020590123412345717250101" (24 chars) has "02" at 0,
                        // so EAN_1 becomes "05901234123457" and poz moves to 16. Then "17" at 16
                        // moves poz to 24, which ends the loop.
                        if (EAN.Substring(poz, 2).Equals("00"))
                        {
                            poz = poz + 2;
                            poz = poz + 18;
                        }
                        else if (EAN.Substring(poz, 2).Equals("01"))
                        {
                            poz = poz + 2;
                            poz = poz + 14;
                        }
                        else if (EAN.Substring(poz, 2).Equals("02"))
                        {
                            poz = poz + 2;
                            pb1.dologuIU(user, g, idurzadzenia, "Pean:" + EAN.Substring(poz, 14).Trim());
                            // Each "02" field overwrites EAN_1, so when a scan holds several, the
                            // last one is used for the lookup.
                            EAN_1 = EAN.Substring(poz, 14).Trim();
                            poz = poz + 14;
                        }
                        else if (EAN.Substring(poz, 2).Equals("11"))
                        {
                            poz = poz + 2;
                            poz = poz + 6;
                        }
                        else if (EAN.Substring(poz, 2).Equals("13"))
                        {
                            poz = poz + 2;
                            poz = poz + 6;
                        }
                        else if (EAN.Substring(poz, 2).Equals("15"))
                        {
                            poz = poz + 2;
                            poz = poz + 6;
                        }
                        else if (EAN.Substring(poz, 2).Equals("17"))
                        {
                            poz = poz + 2;
                            poz = poz + 6;
                        }
                        else if (EAN.Substring(poz, 2).Equals("10"))
                        {
                            poz = poz + 2;
                            poz = poz + 10;
                        }
                        else if (EAN.Substring(poz, 2).Equals("37"))
                        {
                            poz = poz + 2;
                            poz = poz + 5;
                        }
                        else if (EAN.Substring(poz, 3).Equals("412"))
                        {
                            poz = poz + 3;
                            poz = poz + 13;
                        }
                        else if (EAN.Substring(poz, 3).Equals("240"))
                        {
                            poz = poz + 3;
                            poz = poz + 10;
                        }
                        else if (EAN.Substring(poz, 4).Equals("3302"))
                        {
                            poz = poz + 4;
                            poz = poz + 6;
                        }
                        else
                        {
                            // An unrecognised position advances by one character, so the parser
                            // resynchronises on the next known prefix instead of stopping.
                            poz = poz + 1;
                        }
                    }
                    // Restores the unpadded original. The batch-table fallback below then matches
                    // the whole scanned string rather than a space-padded one.
                    EAN = EAN_org;
                    pb1.dologuIU(user, g, idurzadzenia, "Nazawa_Produktu_Po_EAN:KON:" + EAN_1);
                    String Sql_p_Kod;
                    // The constant "0 as id_parti" gives a PRODUKTY hit the same three fields as a
                    // batch hit (name, product id, batch id). Callers can then read one shape
                    // whichever query answered.
                    Sql_p_Kod = "Select top 1 PROD_NAZWA_ID,PROD_ID,0 as id_parti from PRODUKTY Where PROD_kod_ean like '" + zmr.ReplaceAmrykany(EAN_1) + "'";
                    zwr = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, Sql_p_Kod, new String[] { "PROD_NAZWA_ID", "PROD_ID", "id_parti" });
                    pb1.dologuIU(user, g, idurzadzenia, "Nazawa_Produktu_Po_EAN:prod:" + zwr);
                }
                else
                {
                    String Sql_p_Kod;
                    Sql_p_Kod = "Select top 1 PROD_NAZWA_ID,PROD_ID,0 as id_parti from PRODUKTY where prod_kod_ean like '" + zmr.ReplaceAmrykany(EAN.TrimEnd(new Char[] { '\r', '\n' })) + "'";
                    zwr = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, Sql_p_Kod,  new String[] { "PROD_NAZWA_ID", "PROD_ID", "id_parti" });
                    pb1.dologuIU(user, g, idurzadzenia, "Nazawa_Produktu_Po_EAN:prod:" + zwr);
                }

                // A non-empty result from the PRODUKTY query ends the method. The batch table is
                // consulted only when no product matched.
                if (zwr != "")
                {
                    return zwr;
                }

                // KODEan may hold several codes separated by commas. Wrapping both sides in commas
                // matches one whole element: for KODEan "111,222" the search text ",222," is found
                // in ",111,222,". Ordering by id_parti descending returns the newest matching
                // batch.
                String Sql_p_Kod_1 = "SELECT top 1 id_parti,prod_id,Numer_parti,POJEMNOSC_OPAKOWNIA,Konh_id,Termin_waznosci,(Select TOP 1 PROD_NAZWA_ID from PRODUKTY where PRODUKTY.PROD_ID=s_partie.prod_id) as PROD_NAZWA_ID FROM " + pb1.Spartie() + " as s_partie \r\n                    where (KODEan='" + zmr.ReplaceAmrykany(EAN.TrimEnd(new Char[] { '\r', '\n' })) + "' or CHARINDEX (',"+ zmr.ReplaceAmrykany(EAN.TrimEnd(new Char[] { '\r', '\n' })) +",',','+KODEan+',')>0 ) \r\n                    order by id_parti desc";
                zwr = pb1.SQL_Select_ciag(user, g, idurzadzenia, Sql_p_Kod_1,  new String[] { "PROD_NAZWA_ID", "prod_id", "id_parti" });
                pb1.dologuIU(user, g, idurzadzenia, "prod:" + zwr);

                if (zwr != "")
                {
                    return zwr;
                }
            }
            catch (Exception bl)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Nazawa_Produktu_Po_EAN:" + bl.ToString());
                return "Błąd";
            }
            // Reached only when both lookups returned empty strings.
            return "Brak";

        }

        /// <summary>
        /// Decodes a scan into product name and id, EAN, batch number, quantity, date and SSCC. It
        /// returns them as one "#"-separated string:
        /// name#prod_id#EAN#batch#quantity#date#SSCC#packaging#batch_id#. The packaging field is
        /// filled only when iddpz is non-empty. Any exception returns "Błąd".
        /// </summary>
        [WebMethod]
        public string Nazawa_Produktu_Po_EAN_NEPI(String user, String g, String idurzadzenia, String EAN, String iddpz)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "    I")) return "Błąd";
            try
            {
                String zwr = "";
                String EAN1 = "";
                String Nr_parti = "";
                String ilosc = "";
                String data_ter = "";
                String SSCC = "";

                pb1.dologuIU(user, g, idurzadzenia, "Nazawa_Produktu_Po_EAN_nepi:" + EAN);
                EAN = EAN.Replace(System.Environment.NewLine, "");
                EAN = EAN.Replace(" ", "");
                // For composite scans each field keeps the first value found; the later checks
                // leave a non-empty value unchanged. The padded copy (EAN + 21 spaces) is rebuilt
                // at every Substring so that reads near the end do not run past the string.
                if (EAN.Length > 13)
                {
                    int poz = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Len(" + EAN.Length.ToString() + ") > 13:" + EAN);
                    while (poz < EAN.Length)
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "poz:" + poz.ToString() + ":wyc:" + (EAN + "                     ").Substring(poz, 2));
                        // The "00" field is 18 characters and is stored trimmed as SSCC, as the
                        // inline comment says. Later "00" fields are skipped by width but not
                        // stored.
                        if ((EAN + "                     ").Substring(poz, 2).Equals("00"))
                        {
                            poz = poz + 2;
                            //kod SSCC
                            pb1.dologuIU(user, g, idurzadzenia, "Sccc:" + (EAN + "                     ").Substring(poz, 18 ).Trim());
                            if (SSCC.Equals(""))
                            {
                                SSCC = (EAN + "                     ").Substring(poz, 18 ).Trim();
                            }
                            poz = poz + 18;
                        }
                        else if ((EAN + "                     ").Substring(poz, 2).Equals("01"))

                        {
                            poz = poz + 2;
                            poz = poz + 14;
                        }
                        else if ((EAN + "                     ").Substring(poz, 2).Equals("02"))

                        {
                            poz = poz + 2;

                            pb1.dologuIU(user, g, idurzadzenia, "Pean:" + (EAN + "                     ").Substring(poz, 14).Trim());
                            if (EAN1.Equals(""))
                            {
                                EAN1 = (EAN + "                     ").Substring(poz, 14).Trim();
                                // A 14-character value that starts with "0" loses that digit to
                                // become a 13-character EAN. For example "05901234123457" becomes
                                // "5901234123457". Shorter or non-zero-led values are kept as
                                // read.
                                if (EAN1.Length==14 && (EAN1 + "      ").Substring(0, 1).Equals("0"))
                                {
                                    EAN1 = EAN1.Substring(1, 13);
                                }
                            }
                            poz = poz + 14;
                        }
                        else if ((EAN + "                     ").Substring(poz, 2).Equals("11"))
                        {
                            poz = poz + 2;
                            poz = poz + 6;
                        }
                        else if ((EAN + "                     ").Substring(poz, 2).Equals("13"))
                        {
                            poz = poz + 2;
                            poz = poz + 6;
                        }
                        else if ((EAN + "                     ").Substring(poz, 2).Equals("15"))
                        {
                            poz = poz + 2;
                            poz = poz + 6;
                        }
                        else if ((EAN + "                     ").Substring(poz, 2).Equals("17"))
                        {
                            poz = poz + 2;
                            pb1.dologuIU(user, g, idurzadzenia, "ZuzycDo:" + (EAN + "                     ").Substring(poz, 6).Trim());
                            if (data_ter.Equals(""))
                            {
                                data_ter = (EAN + "                     ").Substring(poz, 6).Trim();
                            }
                            poz = poz + 6;
                        }
                        else if ((EAN + "                     ").Substring(poz, 2).Equals("10"))
                        {
                            // The "10" field has variable length. It always takes at least 4
                            // characters, then extends until a known prefix, "99", the end of the
                            // scan, or 20 characters. Example: "…10LOT1217250101" with "10" at 16
                            // gives poz10=18. Scanning starts at 22 and stops at 23 where "17"
                            // appears, so Nr_parti is "LOT12".
                            poz = poz + 2;
                            int poz10 = poz;
                            poz = poz + 4;
                            // poz is left where the scan stopped, so the outer loop resumes
                            // parsing at the prefix that ended the field. Hitting EAN.Length also
                            // ends the outer loop.
                            for (; poz < EAN.Length && (poz - poz10) < 20;
                                poz++)
                            {
                                if ((EAN + "                     ").Substring(poz, 2).Equals("00") ||
                                    (EAN + "                     ").Substring(poz, 2).Equals("02") ||
                                    (EAN + "                     ").Substring(poz, 2).Equals("11") ||
                                    (EAN + "                     ").Substring(poz, 2).Equals("13") ||
                                    (EAN + "                     ").Substring(poz, 2).Equals("15") ||
                                    (EAN + "                     ").Substring(poz, 2).Equals("17") ||
                                    (EAN + "                     ").Substring(poz, 2).Equals("37") ||
                                    (EAN + "                     ").Substring(poz, 3).Equals("412") ||
                                    (EAN + "                     ").Substring(poz, 3).Equals("240") ||
                                    (EAN + "                     ").Substring(poz, 4).Equals("3302") ||
                                    (EAN + "                     ").Substring(poz, 2).Equals("99"))
                                {
                                    break;
                                }
                                pb1.dologuIU(user, g, idurzadzenia, "Partia:liczę:" + poz.ToString());

                            }
                            // The log records the field length poz - poz10, which is the same
                            // length used by the Substring below.
                            pb1.dologuIU(user, g, idurzadzenia, "Partia:i-gg" + (poz - poz10).ToString());
                            pb1.dologuIU(user, g, idurzadzenia, "Partia:" + (EAN + "                     ").Substring(poz10, poz - poz10).Trim());
                            if (Nr_parti.Equals(""))
                            {
                                Nr_parti = (EAN + "                     ").Substring(poz10, poz - poz10).Trim();
                            }
                            pb1.dologuIU(user, g, idurzadzenia, "Partia:i:" + poz.ToString());

                        }
                        else if ((EAN + "                     ").Substring(poz, 2).Equals("37"))
                        {
                            // The "37" quantity field works like the batch field but takes at
                            // least 3 characters and at most 8 before a stop prefix or the end.
                            poz = poz + 2;
                            int ilosc_poz = poz;
                            poz = poz + 3;
                            for (; poz < EAN.Length && (poz - ilosc_poz) < 8;
                                poz++)
                            {
                                if ((EAN + "                     ").Substring(poz, 2).Equals("00") ||
                                    (EAN + "                     ").Substring(poz, 2).Equals("02") ||
                                    (EAN + "                     ").Substring(poz, 2).Equals("11") ||
                                    (EAN + "                     ").Substring(poz, 2).Equals("13") ||
                                    (EAN + "                     ").Substring(poz, 2).Equals("15") ||
                                    (EAN + "                     ").Substring(poz, 2).Equals("17") ||
                                    (EAN + "                     ").Substring(poz, 2).Equals("37") ||
                                    (EAN + "                     ").Substring(poz, 3).Equals("412") ||
                                    (EAN + "                     ").Substring(poz, 3).Equals("240") ||
                                    (EAN + "                     ").Substring(poz, 4).Equals("3302") ||
                                    (EAN + "                     ").Substring(poz, 2).Equals("99"))
                                {
                                    break;
                                }
                                pb1.dologuIU(user, g, idurzadzenia, "liczę:" + poz.ToString());

                            }
                            pb1.dologuIU(user, g, idurzadzenia, "liczę:i-gg" + (poz - ilosc_poz).ToString());

                            pb1.dologuIU(user, g, idurzadzenia, "Ilość:" + (EAN + "                     ").Substring(ilosc_poz, poz - ilosc_poz).Trim());
                            if (ilosc.Equals(""))
                            {
                                ilosc = (EAN + "                     ").Substring(ilosc_poz, poz - ilosc_poz).Trim();
                            }
                            pb1.dologuIU(user, g, idurzadzenia, "liczę:i:" + poz.ToString());
                        }

                        else if ((EAN + "                     ").Substring(poz, 3).Equals("412"))
                        {
                            poz = poz + 3;
                            poz = poz + 13;
                        }
                        else if ((EAN + "                     ").Substring(poz, 3).Equals("240"))
                        {
                            poz = poz + 3;
                            poz = poz + 10;
                        }
                        else if ((EAN + "                     ").Substring(poz, 4).Equals("3302"))
                        {
                            poz = poz + 4;
                            poz = poz + 6;
                        }
                        else
                        {
                            poz = poz + 1;
                        }
                    }
                    pb1.dologuIU(user, g, idurzadzenia, "Nazawa_Produktu_Po_EAN_nepi:EAN:" + EAN1);
                    pb1.dologuIU(user, g, idurzadzenia, "Nazawa_Produktu_Po_EAN_nepi:PAR:" + Nr_parti);
                    pb1.dologuIU(user, g, idurzadzenia, "Nazawa_Produktu_Po_EAN_nepi:ILO:" + ilosc);
                    pb1.dologuIU(user, g, idurzadzenia, "Nazawa_Produktu_Po_EAN_nepi:TER:" + data_ter);
                    pb1.dologuIU(user, g, idurzadzenia, "Nazawa_Produktu_Po_EAN_nepi:SSCC:" + SSCC);


                    // PRODUKTY is queried only when a "02" field supplied an EAN. Otherwise zwr
                    // stays empty and only the batch lookup below can supply a name.
                    if (EAN1 != "")
                    {
                        String Sql_p_Kod;
                        Sql_p_Kod = "Select top 1 PROD_NAZWA_ID,PROD_ID from PRODUKTY Where PROD_kod_ean like '" + zmr.ReplaceAmrykany(EAN1) + "'";
                        zwr = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, Sql_p_Kod, new String[] { "PROD_NAZWA_ID", "PROD_ID" });
                        pb1.dologuIU(user, g, idurzadzenia, "Nazawa_Produktu_Po_EAN_nepi:NAZ:" + zwr);
                    }
                }
                else
                {
                    // A short code is used directly as the EAN. An empty code skips the PRODUKTY
                    // query, but the batch lookup below still runs.
                    EAN1 = EAN;
                    if (EAN.TrimEnd(new Char[] { '\r', '\n' }) != "")
                    {
                        String Sql_p_Kod;
                        Sql_p_Kod = "Select TOP 1 PROD_NAZWA_ID,PROD_ID from PRODUKTY where prod_kod_ean like '" + zmr.ReplaceAmrykany(EAN.TrimEnd(new Char[] { '\r', '\n' })) + "'";
                        zwr = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, Sql_p_Kod, new String[] { "PROD_NAZWA_ID", "PROD_ID" });
                        pb1.dologuIU(user, g, idurzadzenia, "Nazawa_Produktu_Po_EAN_nepi:prod:" + zwr);
                    }

                }
                String p_id = "";
                // Looks up the newest batch whose KODEan equals EAN1 or lists it among
                // comma-separated codes. It runs on both paths, even after a PRODUKTY hit.
                String Sql_p_Kod_1 = "SELECT top 1 id_parti,prod_id,Numer_parti,POJEMNOSC_OPAKOWNIA,Konh_id,Termin_waznosci,(Select TOP 1 PROD_NAZWA_ID from PRODUKTY where PRODUKTY.PROD_ID=s_partie.prod_id) as PROD_NAZWA_ID FROM " + pb1.Spartie() + " as s_partie \r\n                    where (KODEan='" + zmr.ReplaceAmrykany(EAN1) + "' or CHARINDEX ('," + zmr.ReplaceAmrykany(EAN1) + ",',','+KODEan+',')>0 ) \r\n                    order by id_parti desc";

                String[] zwra = pb1.SQL_Select(user, g, idurzadzenia, Sql_p_Kod_1, new String[] { "id_parti", "prod_id", "Numer_parti", "POJEMNOSC_OPAKOWNIA", "Termin_waznosci", "PROD_NAZWA_ID" });

                // When a batch row is read, its batch id, number, package capacity and expiry date
                // replace the values parsed from the scan, and its name and product id replace
                // zwr. If indexing zwra throws, the catch only logs, and the parsed values and any
                // PRODUKTY result stay.
                try
                {
                    p_id = zwra[0];
                    Nr_parti = zwra[2];
                    ilosc = zwra[3];
                    data_ter = zwra[4];
                    zwr = zwra[5] + "#" + zwra[1];
                }
                catch
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak parti:" + Sql_p_Kod_1);
                }
                String opak_na_magazynie = "";

                if(zwr != "")
                { 
                pb1.dologuIU(user, g, idurzadzenia, "Nazawa_Produktu_Po_EAN_nepi:ODP:" + zwr + "#" + EAN1 + "#" + Nr_parti + "#" + ilosc + "#" + data_ter + "#" + SSCC + "#" + p_id + "#");

                    // The packaging figure is built as two sums joined by "/". One comes from
                    // wew_Zwroc_Dok_PZ_ZAWART_sumailoscopakowan and the other from
                    // Zwroc_Dok_PZ_ZAWART_sumailoscmag, both for the document iddpz.
                    if (iddpz != "")
                    {
                        opak_na_magazynie = wew_Zwroc_Dok_PZ_ZAWART_sumailoscopakowan(user, g, idurzadzenia, iddpz) + "/" + Zwroc_Dok_PZ_ZAWART_sumailoscmag(user, g, idurzadzenia, iddpz);
                    }


                }
                // An empty name part becomes "#", so the reply still has the same field positions
                // as a found product: "##EAN#…" instead of a missing field.
                if (zwr.Equals(""))
                {
                    zwr = "#";
                }
                return zwr + "#" + EAN1 + "#" + Nr_parti + "#" + ilosc + "#" + data_ter + "#" + SSCC + "#" + opak_na_magazynie + "#"+ p_id + "#";
            }
            catch (Exception bl)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Nazawa_Produktu_Po_EAN_NEPI:" + bl.ToString());
                return "Błąd";
           
            }
        }

        /// <summary>
        /// Not published as a web method. Returns ZDDOUT_CENA_N from one DOK_PZ_ZAWART row joined
        /// to a product whose EAN matches. Trailing CR/LF characters are stripped from the EAN
        /// first.
        /// </summary>
        public string wew_Pobierz_Cene_Produktu_EAN_PZ(String user, String g, String idurzadzenia, String EAN)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) return "Błąd";
            String Sql_w = "Select top 1 PZZ.[ZDDOUT_CENA_N] from DOK_PZ_ZAWART AS PZZ inner join PRODUKTY AS P on P.PROD_ID=PZZ.PROD_ID WHERE [prod_kod_ean] like '" + zmr.ReplaceAmrykany(EAN.TrimEnd(new Char[] { '\r', '\n' })) + "'";
            String[] tabp = new String[] {"ZDDOUT_CENA_N" };
            return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, Sql_w,  tabp);
        }

        /// <summary>
        /// Not published as a web method. Inserts a product row from the given VAT id, unit, name,
        /// EAN and short code. It returns "Produkt dodany" when the insert helper reports
        /// "wykonano"; any other helper text is passed through unchanged.
        /// </summary>
        public string wew_Dodaj_nowy_produkt_do_bazy(String user, String g, String idurzadzenia, String vat, String nazwa, String jednostka, String EAN, String Nazwa_Skrocona)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) return "Błąd";
            String Sql_w = "Select * from PRODUKTY";
            // A non-empty Prod_Numer_ID result means products already exist, so the next number is
            // the current maximum plus one, computed inside the INSERT. An empty table starts
            // numbering at 1.
            if (pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, Sql_w,  new String[] { "Prod_Numer_ID" }) != "")
            {
                Sql_w = "Insert into Produkty(Prod_Numer_ID,STVAT_ID,PROD_JED,PROD_NAZWA_ID,PROD_KOD_EAN,PROD_KOD) Values((Select max(prod_numer_id)+1 from Produkty),'" + zmr.ReplaceAmrykany(vat) + "','" + zmr.ReplaceAmrykany(jednostka) + "','" + zmr.ReplaceAmrykany(nazwa) + "','" + zmr.ReplaceAmrykany(EAN) + "','" + zmr.ReplaceAmrykany(Nazwa_Skrocona) + "')";
            }
            else
            { 
                Sql_w = "Insert into Produkty(Prod_Numer_ID,STVAT_ID,PROD_JED,PROD_NAZWA_ID,PROD_KOD_EAN,PROD_KOD) Values(1,'" + zmr.ReplaceAmrykany(vat) + "','" + zmr.ReplaceAmrykany(jednostka) + "','" + zmr.ReplaceAmrykany(nazwa) + "','" + zmr.ReplaceAmrykany(EAN) + "','" + zmr.ReplaceAmrykany(Nazwa_Skrocona) + "')";

            }

            string zwrotnik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, Sql_w);
            if (zwrotnik.Equals("wykonano"))
            {
                zwrotnik = "Produkt dodany";
            }
            return zwrotnik;
        }

        #region  eMAG v 1.0

        /// <summary>
        /// Lists every product with both prod_on and act_buy nonzero. Each row is: short name
        /// (column from pb1.Pskr()) ~~ empty ~~ empty ~~ empty ~~ EAN, the same five-field layout
        /// the batch listing fills in.
        /// </summary>
        [WebMethod]
        public string Wypisz_Surowce(String user, String g, String idurzadzenia)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Surowce")) return "Błąd";
            string Sql_w = "";
            // With SELECT DISTINCT, SQL Server requires ORDER BY items to appear in the select
            // list. The whole concatenated expression is therefore repeated instead of ordering by
            // the name column alone.
            Sql_w = "SELECT DISTINCT p." + pb1.Pskr() + " +'~~'+''+'~~'+''+'~~'+''+'~~'+prod_kod_ean as dane\r\n                    FROM produkty as p where p.prod_on<>0 and p.act_buy<>0 order by p." + pb1.Pskr() + " +'~~'+''+'~~'+''+'~~'+''+'~~'+prod_kod_ean";
            return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, Sql_w, new String[] { "dane" });
        }

        /// <summary>
        /// When saAlokacje for the warehouse returns "1", this lists products that have at least
        /// one batch with positive allocated stock in warehouse mag. Any other answer delegates to
        /// Wypisz_Surowce_skrot_na_magazynie, which does its own token check.
        /// </summary>
        [WebMethod]
        public string Wypisz_Surowce_skrot_na_magazynieAL(String user, String g, String idurzadzenia, String mag, String grupa_prod)
        {
            try
            {

                // This check runs before the token check below, so the allocation test uses the
                // caller's arguments before this method validates them.
                if (!saAlokacje(user, g, idurzadzenia, mag).Equals("1"))
                {
                    return Wypisz_Surowce_skrot_na_magazynie(user, g, idurzadzenia, mag, grupa_prod);
                }
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "eMAG_Wypisz_Surowce_skrot_na_magazynie")) return "Błąd";
                string Sql_w = "";


                Sql_w = "SELECT DISTINCT \r\n                        p." + pb1.Pskr() + " +'~~'+''+'~~'+''+'~~'+''+'~~'+prod_kod_ean as dane\r\n                      FROM " + pb1.Spartie() + " as sp inner join produkty as p on sp.prod_id=p.prod_id where Numer_parti<>''";

                // The correlated subquery sums ILOSC_RAZEM for the batch in the named warehouse,
                // counting only rows with alokacja_id<>0. isnull turns a batch with no rows into
                // 0, which then fails the "> 0" test.
                Sql_w = Sql_w + "\r\n                     and isnull((Select round(sum(SM.ILOSC_RAZEM),3) as Ilosc FROM[STANY_MAGAZYNOWE] as SM \r\n                    inner join S_magazyny as m on sm.MAGAZYN_ID = m.mag_id \r\n                    WHERE sm.id_parti = sp.id_parti \r\n                    and sm.prod_id = sp.prod_id  and sm.alokacja_id<>0\r\n                    and m.[nazwa] = '" + zmr.ReplaceAmrykany(mag) + "'";
                if (!grupa_prod.Equals(""))
                {
                    // The group filter is added inside the still-open subquery. A group name with
                    // no match in s_grupy_produkcyjne maps to id_grprod 0.
                    Sql_w = Sql_w + " and sm.id_grprod=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='" + zmr.ReplaceAmrykany(grupa_prod) + "'),0)";
                }
                // Closes the isnull and the subquery only after the optional group clause, so the
                // same text serves both cases.
                Sql_w = Sql_w + "),0)> 0 ";
                Sql_w = Sql_w + "\r\n                 order by p." + pb1.Pskr() + " +'~~'+''+'~~'+''+'~~'+''+'~~'+prod_kod_ean";
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, Sql_w,   new String[] { "dane" });

            }
            catch (Exception bl)
            {

                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Surowce_skrot_na_magazynie:" + bl.ToString());
                return "Błąd";
            }



        }

        /// <summary>
        /// Same listing as the allocation variant, but the stock sum counts rows of every
        /// alokacja_id, so unallocated stock also makes a product appear.
        /// </summary>
        [WebMethod]
        public string Wypisz_Surowce_skrot_na_magazynie(String user, String g, String idurzadzenia, String mag, String grupa_prod)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "eMAG_Wypisz_Surowce_skrot_na_magazynie")) return "Błąd";
                string Sql_w = "";

                Sql_w = "SELECT DISTINCT \r\n                        p." + pb1.Pskr() + " +'~~'+''+'~~'+''+'~~'+''+'~~'+prod_kod_ean\r\n                        as dane\r\n                      FROM " + pb1.Spartie() + " as sp inner join produkty as p on sp.prod_id=p.prod_id where Numer_parti<>'' ";

                Sql_w = Sql_w + "\r\n                     and isnull((Select round(sum(SM.ILOSC_RAZEM),3) as Ilosc FROM[STANY_MAGAZYNOWE] as SM \r\n                    inner join S_magazyny as m on sm.MAGAZYN_ID = m.mag_id \r\n                    WHERE sm.id_parti = sp.id_parti \r\n                    and sm.prod_id = sp.prod_id  \r\n                    and m.[nazwa] = '" + zmr.ReplaceAmrykany(mag) + "'";
                if (!grupa_prod.Equals(""))
                {
                    Sql_w = Sql_w + " and sm.id_grprod=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='" + zmr.ReplaceAmrykany(grupa_prod) + "'),0)";
                }
                Sql_w = Sql_w + "),0)> 0 ";
                Sql_w = Sql_w + "order by p." + pb1.Pskr() + " +'~~'+''+'~~'+''+'~~'+''+'~~'+prod_kod_ean";
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, Sql_w,   new String[] { "dane" });

            }
            catch (Exception bl)
            {

                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Surowce_skrot_na_magazynie:" + bl.ToString());
                return "Błąd";
            }



        }

        /// <summary>
        /// Lists individual batches, not products, that hold positive stock under one allocation id
        /// in warehouse mag. Each row is short name ~~ batch number ~~ id_parti ~~ rounded quantity
        /// ~~ EAN. Rows are not de-duplicated.
        /// </summary>
        [WebMethod]
        public string Wypisz_Surowce_skrot_na_magazynieALwyb(String user, String g, String idurzadzenia, String mag, String AlokacjaID, String grupa_prod)
        {

            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Surowce_skrot_na_magazynieALwyb")) return "Błąd";

                long alokacja;
                // A non-numeric AlokacjaID returns "Błąd". Only the parsed long is written into
                // the {1} placeholders.
                if (!long.TryParse(AlokacjaID, out alokacja)) return "Błąd";

                string Sql_w = "";

                // string.Format fills {0} with the processed warehouse name and {1} with the
                // allocation id. The template contains no other braces, so the SQL text passes
                // through unchanged.
                Sql_w = string.Format(@"SELECT  
                        p." + pb1.Pskr() + @"
                        +'~~'+Numer_parti
                        +'~~'+cast(sp.id_parti as nvarchar) 
                        +'~~'+cast(isnull((Select round(sum(SM.ILOSC_RAZEM),3) as ilosc
                             FROM [STANY_MAGAZYNOWE] as SM 
                             inner join S_magazyny as m on sm.MAGAZYN_ID = m.mag_id 
                             WHERE sm.id_parti = sp.id_parti 
                               and sm.prod_id = sp.prod_id and sm.alokacja_id={1}  
                               and m.[nazwa] = '{0}' /*grupa*/),0) as nvarchar)
                        +'~~'+prod_kod_ean
                       as dane
                    FROM " + pb1.Spartie() + " as sp inner join produkty as p on sp.prod_id=p.prod_id \r\n                    where Numer_parti<>''", zmr.ReplaceAmrykany(mag), alokacja);

                if (!grupa_prod.Equals(""))
                {
                    Sql_w = Sql_w.Replace("/*grupa*/", " and sm.id_grprod=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='" + zmr.ReplaceAmrykany(grupa_prod) + "'),0)");
                }
                // Repeats the quantity sum as a WHERE filter, so only batches whose allocated
                // stock (with the same group filter) is above zero are returned. The shown
                // quantity and the filter therefore agree.
                Sql_w = Sql_w + string.Format("\r\n                    and isnull((Select round(sum(SM2.ILOSC_RAZEM),3) as Ilosc FROM[STANY_MAGAZYNOWE] as SM2 \r\n                        inner join S_magazyny as m on sm2.MAGAZYN_ID = m.mag_id \r\n                        WHERE sm2.id_parti = sp.id_parti \r\n                        and sm2.prod_id = sp.prod_id and sm2.alokacja_id={1}  \r\n                        and m.[nazwa] = '{0}'", zmr.ReplaceAmrykany(mag), alokacja);

                if (!grupa_prod.Equals(""))
                {
                    Sql_w = Sql_w + " and sm2.id_grprod=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='" + zmr.ReplaceAmrykany(grupa_prod) + "'),0)";
                }

                // No DISTINCT is used here, so ordering by the short-name column alone is
                // accepted.
                Sql_w = Sql_w + @"),0)> 0 
                    order by p." + pb1.Pskr();

                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, Sql_w,   new String[] { "dane" });

            }
            catch (Exception bl)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Surowce_skrot_na_magazynieALwyb:" + bl.ToString());
                return "Błąd";

            }

        }


        #endregion


    }
}
