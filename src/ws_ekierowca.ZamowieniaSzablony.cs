/*
 * Builds SQL text for a driver's customer order list, for resetting a quantity column of an order,
 * and for copying order lines to and from per-day order templates, then runs it through pb1. Every
 * public method first checks the user, g and idurzadzenia token with pb1 and returns a
 * "Błąd"-style string if the check fails. Target days are Today plus a day offset parsed with
 * zmr.varlong. zmi.Conver_Szablony turns that day into the dzien key used in dok_zam_szablony.
 * Exceptions are caught, logged and returned as text, so callers must inspect the returned string
 * rather than rely on exceptions.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Configuration;
using System.Web.Services.Protocols;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Web.Script.Serialization;

using System.Runtime.Serialization.Json;

namespace welrotix
{
    public partial class ws_ekierowca : System.Web.Services.WebService
    {
        /// <summary>
        /// Returns one serialized row per active orderable customer of the driver named by
        /// kier_skrot. For each customer it reports the order on Today+dniZam, any return documents
        /// on Today+dniZwr, whether a matching template exists, and the unpaid amount over the last
        /// 365 days. Each value is a scalar subquery appended to one growing SELECT string, so the
        /// text must stay balanced: every subquery opened with isnull((select ... is closed by the
        /// matching "),x) as name" fragment after sqlKontrSklep.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista(string user, string g, string idurzadzenia, string kier_skrot, string grupaPr, string dniZam, string dniZwr, string tryb)
        {
            try
            {
                // Any token failure returns the bare "Błąd" before any SQL is built.
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista") == false)
                {
                    return "Błąd";
                }
                int dniOdZam = 0;
                // The offset shifts the order day from today, e.g. dniZam "1" makes every order
                // subquery look at tomorrow's dok_zam rows.
                dniOdZam = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "dniZam:" + dniZam);
                int dniOdZwr = 0;
                dniOdZwr = zmr.varlong(dniZwr);
                pb1.dologuIU(user, g, idurzadzenia, "dniZwr:" + dniZwr);
                // The incoming grupaPr value is overwritten with an empty string here, so the
                // group condition built on the next line never depends on what the caller passed.
                grupaPr = "";
                // sqlKontrSklep is appended after each subquery's date condition so that all of
                // them share the same production-group condition on dz.ID_GRPROD.
                string sqlKontrSklep = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                string sql = string.Format(@"SELECT 
                        k.konh_kod,k.konh_naz_skrot,k.konh_nazwa+' '+k.konh_nazwa2 as nazwa,k.konh_id");
                // zmr.Dat supplies the date condition on Dz.DATA for the single target day; with
                // no matching order, isnull turns zamid into 0.
                sql += string.Format(@"
                        ,isnull((select top 1 dz.zam_id from dok_zam as dz where dz.konh_id=k.konh_id  and {0}",
                        zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dniOdZam), "Dz.DATA", System.DateTime.Today.AddDays(dniOdZam)));
                sql += sqlKontrSklep;
                sql += string.Format(@"),0) as zamid");

                // A customer with no order gets status_id 1, the same value the tryb filter below
                // treats as still open.
                sql += string.Format(@"
                        ,isnull((select top 1 dz.status_id from dok_zam as dz where dz.konh_id=k.konh_id  and {0}",
                        zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dniOdZam), "Dz.DATA", System.DateTime.Today.AddDays(dniOdZam)));
                sql += sqlKontrSklep;
                sql += string.Format(@"),1) as status_id");

                // jestzam is the literal 'ZAM' when an order exists for the day and an empty
                // string otherwise.
                sql += string.Format(@"
                        ,isnull((select top 1 'ZAM'"+"  "+@"from dok_zam as dz where dz.konh_id=k.konh_id  and {0}",
                        zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dniOdZam), "Dz.DATA", System.DateTime.Today.AddDays(dniOdZam)));
                sql += sqlKontrSklep;
                sql += string.Format(@"),'') as jestzam");

                // The dok_dz and dok_pw checks are concatenated into one jestdz value, so it is
                // '', 'ZWROT' or 'ZWROTZWROT' when both tables have a document on the return day.
                sql += string.Format(@"
                        ,isnull((select top 1 'ZWROT' from dok_dz as dz where dz.konh_id=k.konh_id and {0}",
                        zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dniOdZwr), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(dniOdZwr)));
                sql += sqlKontrSklep;
                sql += string.Format(@"),'')");

                sql += string.Format(@"
                        +isnull((select top 1 'ZWROT' from dok_pw as dz where dz.konh_id=k.konh_id and {0}",
                        zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dniOdZwr), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(dniOdZwr)));
                sql += sqlKontrSklep;
                sql += string.Format(@"),'')");

                sql += string.Format(@" as jestdz");

                // jestszab is 'SZABLON' only for a non-holiday, active template row with non-zero
                // ilosc1 for that day key, whose template kind matches the customer's kind in
                // kontrahenci_parametry (0 when the customer has no parameters row).
                sql += string.Format(@"
                        ,isnull((select top 1 'SZABLON' from dok_zam_szablony as dz  
                                    where dz.czyswiateczne=0 
                                          and dz.dzien='{0}'
                                          and dz.ACTIVE<>0
                                          and dz.ilosc1<>0 
                                          and dz.konh_id=k.konh_id
                                          and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                          {1}
                                ),'')", zmi.Conver_Szablony(user, g, idurzadzenia, System.DateTime.Today.AddDays(dniOdZam), "0"), sqlKontrSklep);
                sql += string.Format(@" as jestszab");

                // dozaplaty adds gross minus paid amounts from dok_fak, dok_kfa and dok_par for
                // the last 365 days up to today; each part is wrapped in isnull so a table with no
                // rows adds 0. Only placeholders {1} and {4} are used in each format string.
                sql += string.Format(@",isnull((SELECT 
                        sum(ddout_wart_n+ddout_wart_vat -(wart_kp+wart_dd))
                        from dok_fak as dz
                        where dz.konh_id=k.konh_id
                        {4}
                        and {1}
                        ),0)", "", zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(-365), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(0)), "", "", sqlKontrSklep);
                sql += string.Format(@"+isnull((SELECT 
                        sum(ddout_wart_n+ddout_wart_vat -(wart_kp) )
                        from dok_kfa as dz
                        where dz.konh_id=k.konh_id
                        {4}
                        and {1}
                        ),0)", "", zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(-365), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(0)), "", "", sqlKontrSklep);
                sql += string.Format(@"+isnull((SELECT 
                        sum(ddout_wart_n+ddout_wart_vat -(wart_kp) )
                        from dok_par as dz
                        where dz.konh_id=k.konh_id
                        {4}
                        and {1}
                        ),0)", "", zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(-365), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(0)), "", "", sqlKontrSklep);
                sql += string.Format(@" as dozaplaty");

                // The base filter keeps active customers with DOZAM set whose kier_id1 equals the
                // KONH_ID of the driver's short name; an unknown driver name yields 0 and so
                // normally no rows.
                sql += string.Format(@"
                    from kontrahenci as k
                        where 
                            k.konh_activ<>0 and k.DOZAM<>0
                            and k.kier_id1=isnull((Select top 1 kier.KONH_ID from [KONTRAHENCI] as kier WHERE kier.KONH_NAZ_SKROT='{0}'),0)",
                            zmr.ReplaceAmrykany(kier_skrot));
                // Unless tryb is "całość" in any letter case, only customers whose order for the
                // day is missing or still has status 1 are listed.
                if (!tryb.ToLower().Equals("całość"))
                {
                    sql += string.Format(@"
                            and isnull((select top 1 dz.status_id from dok_zam as dz where dz.konh_id = k.konh_id and {0} ",
                        zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dniOdZam), "Dz.DATA", System.DateTime.Today.AddDays(dniOdZam)));
                    sql += sqlKontrSklep;
                    sql += string.Format(@"),1)=1");
                }
                // Two specific pb1.NIP values switch the sort to customer number; all others sort
                // by name.
                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                {
                    sql += string.Format(@"
                        order by k.konh_numer");
                }
                else
                {
                    sql += string.Format(@"
                        order by k.konh_nazwa");
                }

                // The order of these column names sets the order of fields in each serialized row,
                // so clients depend on it; "#" and "!@$!" are passed as the separators.
                string[] id = new string[] { "konh_kod", "nazwa", "konh_id", "jestzam", "jestdz", "konh_naz_skrot", "jestszab", "zamid", "status_id", "dozaplaty" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, id, "#", "!@$!");
            }
            catch (Exception ex)
            {
                // The full exception text goes to the log while the caller only receives "Błąd".
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:mk_Zamowienia_Lista:" + ex.ToString());
                return "Błąd";
            }
        }




        /// <summary>
        /// Sets one quantity column to 0 on every line of the given order in dok_zam_zawart.
        /// </summary>
        [WebMethod]
        public string mk_zeruj_zamowienie(string user, string g, string idurzadzenia, string zamid, string kurs)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false)
                {
                    return "mk_zeruj_zamowienie" + "-Błąd:";
                }
                long zamidNr;
                // kurs becomes part of a column name, so it is limited to letters, digits and
                // underscores, and zamid must parse as a long; null kurs also fails here.
                if (kurs == null || !kurs.All(ch => char.IsLetterOrDigit(ch) || ch == '_') || !long.TryParse(zamid, out zamidNr))
                {
                    return "mk_zeruj_zamowienie" + "-Błąd:";
                }

                // For kurs "3" and zamid "120" this updates t.ilosc3 to 0 for all rows with
                // zam_id=120.
                string sql = string.Format(@"update t set t.ilosc" + kurs + @"=0 from dok_zam_zawart as t where zam_id=" + zmr.ReplaceAmrykany(zamid) + @"");
                pb1.WykonajUPD(user, g, idurzadzenia, sql);

                // The OK reply does not depend on what WykonajUPD returned.
                return "mk_zeruj_zamowienie:OK";
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_zeruj_zamowienie:" + ex.ToString());
                return "mk_zeruj_zamowienie" + "-Błąd:" + ex.ToString();
            }
        }


        /// <summary>
        /// Replaces the non-holiday template of a shop, template kind, day key and production group
        /// with the lines of an existing order.
        /// </summary>
        [WebMethod]
        public string mk_zapisz_do_szablonu(string user, string g, string idurzadzenia, string zamid, string sklep_skrot, string grupaPr, string dni)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_zapisz_do_szablonu") == false)
                {
                    return "mk_zapisz_do_szablonu" + "-Błąd:";
                }
                long zamidNr;
                if (!long.TryParse(zamid, out zamidNr))
                {
                    return "mk_zapisz_do_szablonu" + "-Błąd:";
                }
                int dniz = 0;
                dniz = zmr.varlong(dni);
                zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                // The delete runs before the insert so that saving twice for the same day and
                // group replaces the template instead of doubling its rows.
                string sql = string.Format(@"delete dz from dok_zam_szablony as dz where  
                    dz.konH_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                    and dz.id_rodzaju_szablonu=isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                    and dz.czyswiateczne=0
                    and dz.dzien='{1}'
                    and dz.id_grprOD=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)", 
                    zmr.ReplaceAmrykany(sklep_skrot), zmi.Conver_Szablony(user, g, idurzadzenia, System.DateTime.Today.AddDays(dniz), "0"),zmr.ReplaceAmrykany(grupaPr));
                pb1.WykonajDEL(user, g, idurzadzenia, sql);

                // Only ilosc1 and prod_id are copied from the order lines; the new rows are marked
                // ACTIVE -1, tryb 1, non-holiday, with the shop's template kind and group looked
                // up by name (0 when not found).
                sql = string.Format(@"Insert into dok_zam_szablony (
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
                    dz.zam_id = {0} ", zmr.ReplaceAmrykany(zamid), zmr.ReplaceAmrykany(sklep_skrot), zmi.Conver_Szablony(user, g, idurzadzenia, System.DateTime.Today.AddDays(dniz), "0"), zmr.ReplaceAmrykany(grupaPr));
                pb1.WykonajIIN(user, g, idurzadzenia, sql);
                
                return "mk_zapisz_do_szablonu" + ":OK";
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_zapisz_do_szablonu:" + ex.ToString());
                return "mk_zapisz_do_szablonu" + "-Błąd:" + ex.ToString();
            }
        }


        /// <summary>
        /// Creates an order through mk_Dodaj_zam for the shop and group, empties its lines, then
        /// refills them from the shop's active non-holiday template for the day key of Today+dni.
        /// </summary>
        private string mk_Dodaj_zam_pozycje_wg_szablonu(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje_wg_szablonu") == false)
                {
                    return "mk_Dodaj_zam_pozycje_wg_szablonu" + "-Błąd:";
                }
                int dniz = 0;
                dniz = zmr.varlong(dni);
                string sqlKontrSklep = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                string zamid;
                // An empty id from mk_Dodaj_zam ends the method with a message, before any line is
                // deleted.
                zamid = mk_Dodaj_zam(user, g, idurzadzenia, sklep_skrot, grupaPr, "1", dni, "0","szablon");
                if (zamid.Equals(""))
                {
                    return "mk_Dodaj_zam_pozycje_wg_szablonu" + ":Problem z dodaniem zamówienia";
                }
                // Removing existing lines first keeps the insert below from adding template
                // positions on top of earlier ones.
                string sql = string.Format(@"delete from dok_zam_zawart where zam_id={0}", zmr.ReplaceAmrykany(zamid));
                pb1.WykonajDEL(user, g, idurzadzenia, sql);
                // Template COUNTT becomes id_poz and all eight quantity columns are copied, with
                // ilosc_wds set to 1. Of the format arguments only {0}, {2}, {4} and {5} appear in
                // the text.
                sql = string.Format(@"Insert into dok_zam_zawart (
                zam_id,[id_poz]
                ,[ilosc1]
                ,[ilosc2]
                ,[ilosc3]
                ,[ilosc4]
                ,[ilosc5]
                ,[ilosc6]
                ,[ilosc7]
                ,[ilosc8]
                ,prod_id
                ,[ilosc_wds]
                ) select
                {5},dz.[COUNTT]
                ,dz.[ilosc1]
                ,dz.[ilosc2]
                ,dz.[ilosc3]
                ,dz.[ilosc4]
                ,dz.[ilosc5]
                ,dz.[ilosc6]
                ,dz.[ilosc7]
                ,dz.[ilosc8]
                ,dz.prod_id
                ,1
                from dok_zam_szablony as dz
                where dz.czyswiateczne = 0
                    and dz.dzien = '{2}'
                    and dz.ACTIVE <> 0
                    and dz.konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                    and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                    {4}", zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dniz), "Dz.DATA", System.DateTime.Today.AddDays(dniz)), 
                      zmi.Conver_Szablony(user, g, idurzadzenia, System.DateTime.Today.AddDays(dniz), "0"), 
                      zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dniz-7), "Dz.DATA", System.DateTime.Today.AddDays(dniz-7)), sqlKontrSklep,
                      zmr.ReplaceAmrykany(zamid));

                pb1.WykonajIIN(user, g, idurzadzenia, sql);

                return "mk_Dodaj_zam_pozycje_wg_szablonu" + ":OK";
            }
            catch (Exception ex)
            {
                // Errors are logged and the exception text is returned to the caller.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje_wg_szablonu:" + ex.ToString());
                return "mk_Dodaj_zam_pozycje_wg_szablonu" + "-Błąd:" + ex.ToString();
            }
        }

    }
}
