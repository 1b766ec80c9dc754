/*
 * Serves the lists and per-product views a handheld client asks for: return quantities with their
 * allowed maxima, a product's daily order, sales and stock card, product, customer and
 * document-kind menus, the kursy list and product group lists. Most methods first check the caller
 * with pb1.IsTokenOkIU, build SQL text with string.Format, let a pb1 helper run it and return the
 * rows as one delimited string, and on an exception log it and answer "Błąd".
 * Wypisz_Produkty_skrot_na_sklepie2 emits "nazwa_id/skrot/" labels that
 * Wypisz_Produkty_skrot_na_sklepie2_odp turns back into a short name before delegating to
 * Wypisz_Produkty_skrot_na_sklepie_odp. Settings read through zms switch menu entries and data
 * sources.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Services;

namespace welrotix
{
    public partial class ws_eodbiorcy : System.Web.Services.WebService
    {
        //############################################
        [WebMethod]
        public string mk_Zwroty_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot,string grupaPr ,string dni, string tryb, string TablDST, string TablZWR, string NazwaZadania)
        {
            // Builds, for each product with prod_on, ACT_mobile_sklep and act_zwr non-zero, the
            // quantity already recorded in TablZWR for the shop on the day today plus dni. Next to
            // it comes iloscmax: the amount delivered in TablDST minus the amount returned in
            // TablZWR over a window ending that day. A tryb other than "całość" keeps only
            // products that already have a non-zero quantity. grupaPr narrows the list to one
            // production group.
            try
            {
                // A failed token check and any caught exception both answer "Błąd", so the client
                // sees one error value for every failure.
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zwroty_Lista_pozycje"))) { return "Błąd"; }
                // Both table names are pasted into the SQL as bare identifiers and with a
                // "_zawart" suffix, so each must be one or more word characters; null or empty
                // fails the pattern and returns "Błąd".
                if (!Regex.IsMatch(TablDST ?? "", @"^\w+$") || !Regex.IsMatch(TablZWR ?? "", @"^\w+$")) { return "Błąd"; }
                // pole_zwr is the SQL expression summed as the "ilosc" column. This local copy
                // starts from the field and changes only for the four task names below. Other
                // methods here, such as AZSiZ and the product card, read the field itself and are
                // not affected.
                string pole_zwr = this.pole_zwr;
                switch (NazwaZadania)
                {
                    case "DEGUSTACJE":
                        pole_zwr = "Zddout_ilosc_degustacje";
                        break;
                    case "ZWROT JAKOŚCIOWY WYBRAKÓW":
                        pole_zwr = "Zddout_ilosc_wybraki";
                        break;
                    case "NADWYŻKI W DOSTAWIE":
                        // Zddout_ilosc_braki holds both cases in one signed column: a negative
                        // value is a surplus reported as a positive amount, a positive value is a
                        // shortage. For braki = -3 this case yields 3 while "BRAKI W DOSTAWIE"
                        // yields 0; for braki = 2 they yield 0 and 2.
                        pole_zwr = "(case when Zddout_ilosc_braki<0 then -Zddout_ilosc_braki else 0 end)";
                        break;
                    case "BRAKI W DOSTAWIE":
                        pole_zwr = "(case when Zddout_ilosc_braki>0 then Zddout_ilosc_braki else 0 end)";
                        break;
                }
                string parametry = "";
                int dni_l = 0;
                // dni shifts every date window below relative to today, so dni = -1 makes the
                // returned quantity cover yesterday and ends the maximum's window yesterday.
                dni_l = zmr.varlong(dni);
                string filtr_asortymentu = "";
                // An empty grupaPr adds no filter; a null grupaPr throws here and ends in the
                // catch with "Błąd".
                if (!grupaPr.Equals(""))
                {
                    // The group is looked up by Grupa_w_Zam; if no group matches, isnull gives 0
                    // and only products with ID_GRPROD 0 remain.
                    filtr_asortymentu = string.Format(@"
                        and p.ID_GRPROD = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{0}'), 0)", zmr.ReplaceAmrykany(grupaPr));
                }
                // ID_ODB is inserted unquoted as dz.konh_id in the maximum subqueries, while the
                // main query below looks the shop up again by konh_naz_skrot.
                string ID_ODB = zmi.Get_KONH_ID(user, g, idurzadzenia, pb1, sklep_skrot);
                string ilosc_max = "";
                // For these two fixed NIP values the maximum uses a month-to-date window and, for
                // DOK_DD, an extra document filter; every other NIP uses a 14-day window.
                if (pb1.NIP.Equals("1111111111") || pb1.NIP.Equals("2222222222"))
                {
                    string filtr0 = "";
                    // The comparison ignores letter case, so "dok_dd" also gets the filter, which
                    // keeps only rows where zbiorczy_id and id_korfak are 0.
                    if (TablDST.ToUpper().Equals("DOK_DD"))
                    {
                        filtr0 = " and zbiorczy_id=0  and id_korfak=0";
                    }
                    // In this template the date condition is {5}, running from the first day of
                    // the current month to today plus dni: on the 15th, AddDays(-15 + 1) lands on
                    // the 1st. {6} is the customer id and {7} the optional DOK_DD filter. Both
                    // subqueries share the window, so iloscmax is delivered minus returned for
                    // that period, with isnull turning a side without rows into 0.
                    ilosc_max = string.Format(@"
                       isnull((select sum(dzz.zddout_ilosc) from " + TablDST + @"_zawart as dzz inner join " + TablDST + @" as dz on dzz.ddout_id=dz.ddout_id 
                                  where dzz.prod_id=p.prod_id 
                                      and dz.konh_id={6}
                                      and {5}
                                      {4}
                                      {7}
                          ),0)
                      -isnull((select sum(dzz.zddout_ilosc) from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id 
                                  where dzz.prod_id=p.prod_id 
                                      and dz.konh_id={6}
                                      and {5}
                                      {4}
                                      {7}
                          ),0)
                      ",
                    zmr.ReplaceAmrykany(sklep_skrot),
                    zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni_l - 24), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni_l)),
                    "",
                    "",
                    "",
                    zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(-DateTime.Today.Day + 1), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni_l)),
                    ID_ODB,
                    filtr0
                    );
                }
                else
                {
                    // Here the window is {1}, from 14 days before today plus dni up to today plus
                    // dni; with dni = 0 on the 20th it starts on the 6th. Delivered minus returned
                    // over it is iloscmax, so 30 delivered and 12 returned give 18.
                    ilosc_max = string.Format(@"
                     isnull((select sum(dzz.zddout_ilosc) from " + TablDST + @"_zawart as dzz inner join " + TablDST + @" as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={5}
                                    and {1}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc) from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={5}
                                    and {1}
                                    {4}
                        ),0)
                    ",
                     zmr.ReplaceAmrykany(sklep_skrot),
                     zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni_l - 14), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni_l)),
                     "",
                     "",
                     "",
                     ID_ODB
                        );
                }

                // The main query sums pole_zwr over TablZWR rows for the single day today plus dni
                // and the shop found by konh_naz_skrot (0 when unknown), and embeds ilosc_max as
                // the iloscmax column. WHERE 1=1 lets every later fragment begin with "and".
                parametry = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select sum(" + pole_zwr + @") from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                         ),0) as ilosc
                        ,{5} as iloscmax
                        from produkty as p where 1=1
                            and prod_on <> 0 and ACT_mobile_sklep<> 0 and act_zwr<>0",
                zmr.ReplaceAmrykany(sklep_skrot),
                             zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni_l), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni_l)),
                             "",
                             "",
                             "",
                             ilosc_max
                             );


                // Any tryb other than "całość", in any letter case, repeats the quantity subquery
                // as a filter, so only products with a non-zero recorded quantity are listed; a
                // null tryb throws and ends in "Błąd".
                if (!(tryb.ToLower()).Equals("całość"))
                {
                    parametry += string.Format(@"
                        and (
                        isnull((select sum(" + pole_zwr + @") from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                         ),0) <>0
                        )",
                zmr.ReplaceAmrykany(sklep_skrot),
                             zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni_l), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni_l))

                        );
                }
                // The group filter comes before ORDER BY, which must close the statement, so both
                // WHERE additions are appended ahead of it.
                parametry += filtr_asortymentu;
                parametry += string.Format(@"
                        order by p.prod_numer_id");


                // This array, not the SELECT list, fixes the field order of each returned row:
                // ilosc comes third and prod_nazwa_id fourth.
                string[] wynik = new string[5] {"prod_id",
                        "prod_naz_skrot",
                        "ilosc",
                        "prod_nazwa_id",
                        "iloscmax",
                    };

                // "#" and "!@$!" are the two separators the helper uses to join fields and rows,
                // so the client must split on both.
                string wynik_s = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, parametry, wynik, "#", "!@$!");

                return wynik_s;
            }
            catch (Exception xl)
            {
                // The full exception text goes to the log under the method name; the caller only
                // gets "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Zwroty_Lista_pozycje:" + xl.ToString());
                return "Błąd";
            }
        }
      


        /// <summary>
        /// Accepts a label in the "nazwa_id/skrot/" form produced by
        /// Wypisz_Produkty_skrot_na_sklepie2. It finds the product whose fields build exactly that
        /// label and passes its short name to Wypisz_Produkty_skrot_na_sklepie_odp, which makes the
        /// token check. There is no try block here, so an exception in the lookup propagates to the
        /// caller without a log entry.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie2_odp(string user, string g, string idurzadzenia, string sklep_skrot,string prod_skrot2, string TablZWR)
        {

            // The label is rebuilt the same way in SQL, so it must keep the trailing slash:
            // "12/AB/" matches while "12/AB" does not.
            string parametry0 = string.Format(@"SELECT 
                        p.prod_naz_skrot FROM produkty as p  
                    where p.prod_Nazwa_id + '/' + p.prod_naz_skrot+'/'='{0}' 
                 ", zmr.ReplaceAmrykany(prod_skrot2));
            string[] wynik0 = new string[1] { "prod_Naz_skrot" };
            string[] w_s0 = pb1.SQL_Select(user, g, idurzadzenia, parametry0, wynik0);
            string w_s = Wypisz_Produkty_skrot_na_sklepie_odp(user, g, idurzadzenia, sklep_skrot, w_s0[0], TablZWR);
            // An empty card is reported as "!pusta!" rather than as an empty string.
            if (w_s.Equals("")) w_s = "!pusta!";
            return w_s;

        }
        /// <summary>
        /// Returns a card of labelled lines for one product at one shop: yesterday's order, sales
        /// and return, today's order and sales, the time of the last sales entry, and current
        /// stock. Sales come from the local dok_par tables or, when the "sklepywosobnejbazie"
        /// setting lists databases, from the same tables in each listed database.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie_odp(string user, string g, string idurzadzenia, string sklep_skrot, string prod_skrot, string TablZWR)
        {
            try
            {
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_skrot_na_sklepie_odp"))) { return "Błąd"; }
                // TablZWR is pasted inside brackets as a table name and with "_zawart", and the
                // pattern limits it to word characters.
                if (!Regex.IsMatch(TablZWR ?? "", @"^\w+$")) { return "Błąd"; }
                string ilosc_sklep = "";
                string ilosc_sklepmm = "";
                string czas = "";
                //###############
                string wynik = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "sklepywosobnejbazie");
                // The setting holds database names separated by ';'. When it is set, the three
                // sales expressions get one subquery per database; when it is empty, the else
                // branch queries the local tables by prod_id and shop id.
                if (!(wynik.Equals("")))
                {
                    string[] tablica = wynik.Split(new string[] { ";" }, StringSplitOptions.None);
                    // Both totals start as "replace(cast((0" and get "+isnull(subquery,0)" per
                    // database, then are closed with ") as nvarchar), '.000000', '')". With two
                    // databases returning 4 and 6 the value is 10, the replace strips a ".000000"
                    // tail from the text, and a day without rows shows 0.
                    ilosc_sklep = "replace(cast((0";
                    ilosc_sklepmm = "replace(cast((0";
                    // czas concatenates one text per database, each the latest operation time or
                    // '-', so two databases without entries give "--".
                    czas = "''";
                    for (int i = 0; i < tablica.Count(); i++)
                    {
                        // Each subquery reaches into the listed database by name, matches its shop
                        // to the local one through konh_kod and its product through
                        // prod_naz_skrot, and sums quantities of documents whose date plus one day
                        // falls on today, which is yesterday's sales.
                        ilosc_sklep += string.Format(@"+isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst + 1) = year(getdate()) and month(dz.ddout_data_wyst + 1) = month(getdate())  and day(dz.ddout_data_wyst + 1) = day(getdate())
                                      and p.prod_naz_skrot = p2.prod_naz_skrot) ,0)",
                   zmr.ReplaceAmrykany(sklep_skrot),
                   tablica[i]);

                        // Same joins as above, but for documents dated today.
                        ilosc_sklepmm += string.Format(@"+isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst ) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst ) = day(getdate())
                                      and p.prod_naz_skrot = p2.prod_naz_skrot) ,0)",
                  zmr.ReplaceAmrykany(sklep_skrot),
                  tablica[i]);

                        // Takes the most recent zdata_operacji of today's entries as text, or '-'
                        // when there are none.
                        czas += string.Format(@"+isnull((select top 1 cast(dzz.zdata_operacji as nvarchar)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                     where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst) = day(getdate())
                                      and p.prod_naz_skrot = p2.prod_naz_skrot
                                      order by dzz.zdata_operacji desc) ,'-')",
                   zmr.ReplaceAmrykany(sklep_skrot),
                   tablica[i]);
                    }
                    ilosc_sklep += ")  as nvarchar), '.000000', '')";
                    ilosc_sklepmm += ")  as nvarchar), '.000000', '')";
                    czas += "+''";
                }
                else
                {
                    // The local variants match the shop by id_sklepu and the product by prod_id,
                    // and show '-' instead of 0 when no rows exist; yesterday is again tested as
                    // date plus one equal to today.
                    ilosc_sklep = string.Format(@"isnull((select replace(cast(round(sum(dzz.zddout_ilosc), 3) as nvarchar), '.000000', '')
                                    from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst + 1) = year(getdate()) and month(dz.ddout_data_wyst + 1) = month(getdate())  and day(dz.ddout_data_wyst + 1) = day(getdate())
                                      and dzz.prod_id = p.prod_id) ,'-')", zmr.ReplaceAmrykany(sklep_skrot));

                    ilosc_sklepmm = string.Format(@"isnull((select replace(cast(round(sum(dzz.zddout_ilosc), 3) as nvarchar), '.000000', '')
                                    from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst ) = year(getdate()) and month(dz.ddout_data_wyst ) = month(getdate())  and day(dz.ddout_data_wyst ) = day(getdate())
                                      and dzz.prod_id = p.prod_id) ,'-')", zmr.ReplaceAmrykany(sklep_skrot));

                    czas = string.Format(@"isnull((select top 1 cast(dzz.zdata_operacji as nvarchar)
                                     from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                     inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                     where s.[konh_naz_skrot] = '{0}'
                                       and year(dz.ddout_data_wyst) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst) = day(getdate())
                                       and dzz.prod_id = p.prod_id
                                     order by dzz.zdata_operacji desc) ,'-')", zmr.ReplaceAmrykany(sklep_skrot));
                }

                //##########
                string parametry = string.Format(@"SELECT 
                        'Nazwa:'+p.prod_nazwa_id  as Pole1
                        ,'Wczorajsze zamówienie:'+isnull((select replace(cast(round(sum(dzz.ilosc1+dzz.ilosc2+dzz.ilosc3+dzz.ilosc4+dzz.ilosc5+dzz.ilosc6+dzz.ilosc7+dzz.ilosc8),3) as nvarchar),'.000000','')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    inner join kontrahenci as s on dz.konh_id = s.konh_id 
                                    where s.[konh_naz_skrot] = '{0}' 
                                      and year(dz.data+1)=year(getdate()) and month(dz.data+1)=month(getdate())  and day(dz.data+1)=day(getdate())
                                      and dzz.prod_id=p.prod_id) ,'-') as Pole2
                        ,'Wczorajsza Sprzedaż:'+{2} as Pole3
                        ,'Wczorajszy Zwrot:'+isnull((select replace(cast(round(sum(" + pole_zwr + @"),3) as nvarchar),'.000000','')
                                    from  [" + TablZWR + @"] as dz inner join [" + TablZWR + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id  
                                    inner join kontrahenci as s on dz.konh_id = s.konh_id 
                                    where s.[konh_naz_skrot] = '{0}' 
                                      and year(dz.ddout_data_wyst+1)=year(getdate()) and month(dz.ddout_data_wyst+1)=month(getdate())  and day(dz.ddout_data_wyst+1)=day(getdate())
                                      and dzz.prod_id=p.prod_id) ,'-') as Pole4
                        ,'Stan początkowy:'  as Pole5
                        ,'Zamówiono na dziś:'+isnull((select replace(cast(round(sum(dzz.ilosc1+dzz.ilosc2+dzz.ilosc3+dzz.ilosc4+dzz.ilosc5+dzz.ilosc6+dzz.ilosc7+dzz.ilosc8),3) as nvarchar),'.000000','')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    inner join kontrahenci as s on dz.konh_id = s.konh_id 
                                    where s.[konh_naz_skrot] = '{0}' 
                                      and year(dz.data)=year(getdate()) and month(dz.data)=month(getdate())  and day(dz.data)=day(getdate())
                                      and dzz.prod_id=p.prod_id) ,'-') as Pole6
                        ,'Sprzedano dziś:'  +{3} as Pole7
                        ,'Godzina aktualizacji sprzedaży:'  +{4} as Pole8
                        ,'Stan na sklepie:'+isnull((select replace(cast(round(sum(SM.ILOSC_RAZEM),3) as nvarchar) ,'.000000','')
                                    from  [STANY_MAGAZYNOWE] as SM  
                                    inner join kontrahenci as s on sm.id_sklepu = s.konh_id 
                                    where s.[konh_naz_skrot] = '{0}' 
                                      and sm.prod_id=p.prod_id) ,'-') as Pole9
                        FROM produkty as p 
                        where P.[PROD_naz_skrot] = '{1}'
                 ", zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(prod_skrot)
            , ilosc_sklep, ilosc_sklepmm,czas);

                // Every field is a fixed label with a value or '-' appended. Yesterday's order and
                // return use the same date-plus-one test, order quantities add ilosc1 through
                // ilosc8 per row, and stock sums ILOSC_RAZEM from STANY_MAGAZYNOWE. Pole5 is
                // selected but left out of this list, so the card has eight lines.
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, parametry, new string[] { "Pole1", "Pole2", "Pole3", "Pole4", "Pole6", "Pole7","Pole8","Pole9" });
            }
            catch (Exception xl)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Produkty_skrot_na_sklepie_odp:" + xl.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Lists short names of products with prod_on and act_sale_sklep non-zero, in prod_numer_id
        /// order.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_skrot_na_sklepie"))) { return "Błąd"; }
                string parametry = string.Format(@"SELECT 
                        p.prod_naz_skrot FROM produkty as p  
                    where prod_on<>0 and act_sale_sklep<>0 
                 order by p.prod_numer_id", zmr.ReplaceAmrykany(sklep_skrot));
                string[] wynik = new string[1] { "prod_Naz_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, parametry, wynik);
            }
            catch (Exception xl)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Produkty_skrot_na_sklepie:" + xl.ToString());
                return "Błąd";

            }
        }

        /// <summary>
        /// Lists "nazwa_id/skrot/" labels of products with prod_on and act_sale non-zero; these
        /// labels are the input Wypisz_Produkty_skrot_na_sklepie2_odp expects.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie2(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_skrot_na_sklepie2"))) { return "Błąd"; }
                string parametry = string.Format(@"SELECT 
                        p.prod_Nazwa_id + '/' + p.prod_naz_skrot+'/' as prod_naz_skrot FROM produkty as p  
                    where prod_on<>0 and act_sale<>0 
                 order by p.prod_numer_id", zmr.ReplaceAmrykany(sklep_skrot));
                string[] wynik = new string[1] { "prod_Naz_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, parametry, wynik);
            }
            catch (Exception xl)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Produkty_skrot_na_sklepie2:" + xl.ToString());
                return "Błąd";

            }
        }

        /// <summary>
        /// Returns the "psp1027" setting as it is when it is non-empty. Otherwise it builds
        /// "1#2#...#n#" with n from "Set_Ilość_Kursów", raised to 1 when below 1. A value of 3
        /// gives "1#2#3#" and 0 gives "1#".
        /// </summary>
        [WebMethod]
        public string Wypisz_kursy(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {

                string parametry = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1027");
                if (parametry.Equals(""))
                {
                    string parametry1 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Set_Ilość_Kursów");
                    int ilosc_k = zmr.varlong(parametry1);
                    if (ilosc_k < 1) { ilosc_k = 1; }
                    parametry = "";
                    for (int i = 1; i <= ilosc_k; i++)
                    {
                        parametry = parametry + i.ToString()+"#";

                    }
                }
                return parametry;
            }
            
            catch (Exception xl)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eWypisz_kursy:" + xl.ToString());
                return "Błąd";

            }
        }

        /// <summary>
        /// Returns the '#'-separated menu of document kinds offered to the client. Two settings
        /// switch parts of it, and users with "{ADM}" in their name get one extra entry.
        /// </summary>
        [WebMethod]
        public string Wypisz_rodzaje_dokumentow(string user, string g, string idurzadzenia, string mag)
        {
            try
            {
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow"))) { return "Błąd"; }

                 string  wynik = "";
                if (wynik.Equals(""))
                {
                    
                    // An empty setting gives the two generic order entries; any value replaces
                    // them with separate PIEKARNIA and CUKIERNIA entries.
                    if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Importzamówieńzposwrozbiciunagrupyprodukcyjne").Equals(""))
                    {
                        wynik = "ZAMÓWIENIA";
                        wynik += "#ZAMÓWIENIA WG DATY";

                    }
                    else
                    {
                        wynik = "ZAMÓWIENIA PIEKARNIA";
                        wynik += "#ZAMÓWIENIA CUKIERNIA";
                    }
                    wynik += "#ZAMÓWIENIA NA TORTY";
                    wynik += "#DOSTAWA";
                    wynik += "#NADWYŻKI W DOSTAWIE";
                    wynik += "#BRAKI W DOSTAWIE";
                    wynik += "#DEGUSTACJE";
                    // In the same way, "psp856" splits the single ZWROTY entry into PIEKARNIA and
                    // CUKIERNIA returns.
                    if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp856").Equals(""))
                    {
                        wynik += "#ZWROTY";
                    }
                    else
                    {
                        wynik += "#ZWROTY PIEKARNIA";
                        wynik += "#ZWROTY CUKIERNIA";
                    }
                    wynik += "#ZWROT JAKOŚCIOWY WYBRAKÓW";
                    wynik += "#NOTATKI";
                    wynik += "#NOWA NOTATKA";
                    wynik += "#WYPOSAŻENIE";
                    // This lone "#" followed by "#HISTORIA ZAMÓWIEŃ" leaves an empty item between
                    // WYPOSAŻENIE and HISTORIA ZAMÓWIEŃ in the split list.
                    wynik += "#";
                    wynik += "#HISTORIA ZAMÓWIEŃ";
                    wynik += "#ASORTYMENT WG PRODUKCJI NA DNI";
                    wynik += "#AZSIZ";
                }
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow:" + wynik);
                // ToUpper makes the "{ADM}" test ignore case; the entry is added after the first
                // log call, so only the second log line shows it.
                if (user.ToUpper().Contains("{ADM}"))
                {
                    wynik = wynik + "#AKTUALIZACJA WERSJI";
                }
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow:" + wynik);

                if (wynik.Equals("")) { wynik = "!pusta!"; }
                return wynik;
            }
            catch (Exception xl)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_rodzaje_dokumentow:" + xl.ToString());
                return "Błąd";

            }
        }




        /// <summary>
        /// Returns the distinct s_grupy names that appear in the produkty column named by Pole
        /// among active products. Tryb "ZAM" also requires DOZAM and ACT_ezam to be non-zero. Any
        /// other value drops those filters, except null, which throws.
        /// </summary>
        [WebMethod]
        public string ListaGrAsoZam(string user, string g, string idurzadzenia, string Pole, string Tryb)
        {
            try
            {
                
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrAsoZam"))) { return "Błąd"; }
                // Pole is pasted after "p." as a column name, so it must be word characters only.
                if (!Regex.IsMatch(Pole ?? "", @"^\w+$")) { return "Błąd"; }
                string parametry = "";
                if (Tryb.Equals("ZAM"))
                {
                    parametry = "Select DISTINCT g.nazwa from s_grupy as g inner join produkty as p on g.nazwa=p." + Pole + " WHERE p.prod_on<>0 and p.DOZAM<>0  and ACT_ezam<>0  order by g.nazwa";
                }
                else
                {
                    parametry = "Select DISTINCT g.nazwa from s_grupy as g inner join produkty as p on g.nazwa=p." + Pole + " WHERE p.prod_on<>0 order by g.nazwa";
                }
                string[] wynik = new string[1] { "nazwa" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, parametry, wynik);

            }
            catch (Exception xl)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:ListaGrAsoZam:" + xl.ToString());
                return "Błąd";

            }


        }
        /// <summary>
        /// Returns rows of nazwa, warunekzapytanie and ico for production groups that have active
        /// products, with group id 0 shown as "[Pozostałe]". Only "ZAM" differs: it adds the active
        /// order kinds. "ZWR", "INW" and any other value send the same group-only query.
        /// </summary>
        [WebMethod]
        public string ListaGrProdZam(string user, string g, string idurzadzenia, string Tryb)
        {
            try
            {
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrProdZam"))) { return "Błąd"; }

                string parametry = "";
                if (Tryb.Equals("ZAM"))
                {
                    // For groups, warunekzapytanie is a constant SQL text and ico is 0 on every
                    // row.
                    string parametry1 = "Select DISTINCT (case when g.id_grprod=0 then '[Pozostałe]' else g.Grupa_w_Zam end) as nazwa,'select prod_id from produkty where ACT_mobile_sklep <> 0' as warunekzapytanie,0 as ico from s_grupy_produkcyjne as g inner join produkty as p on g.id_grprod=p.id_grprod WHERE p.prod_on<>0";
                    parametry1 += " union all ";
                    // Order kinds get a "RODZ:" prefix that sets them apart from group names, and
                    // carry their own warunekzapytanie from S_zamowienia_rodzaje.
                    parametry1 += "Select DISTINCT 'RODZ:'+nazwa,warunekzapytanie,0 as ico from S_zamowienia_rodzaje WHERE ACTIVE!=0 and act_ezam!=0";
                    // In a UNION the ORDER BY applies to the combined result, so groups and kinds
                    // are sorted together by nazwa.
                    parametry1 += " order by nazwa";
                    string[] wynik1 = new string[3] { "nazwa", "warunekzapytanie", "ico" };
                    parametry = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, parametry1, wynik1, "#", "!@$!");


                }
                else if (Tryb.Equals("ZWR"))
                {
                    string parametry1 = "Select DISTINCT (case when g.id_grprod=0 then '[Pozostałe]' else g.Grupa_w_Zam end) as nazwa,'select prod_id from produkty where ACT_mobile_sklep <> 0' as warunekzapytanie,0 as ico from s_grupy_produkcyjne as g inner join produkty as p on g.id_grprod=p.id_grprod WHERE p.prod_on<>0" +
                   " order by nazwa";
                    string[] wynik1 = new string[3] { "nazwa", "warunekzapytanie", "ico" };
                    parametry = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, parametry1, wynik1, "#", "!@$!");
                }
                else if (Tryb.Equals("INW"))
                {
                    string parametry1 = "Select DISTINCT (case when g.id_grprod=0 then '[Pozostałe]' else g.Grupa_w_Zam end) as nazwa,'select prod_id from produkty where ACT_mobile_sklep <> 0' as warunekzapytanie,0 as ico from s_grupy_produkcyjne as g inner join produkty as p on g.id_grprod=p.id_grprod WHERE p.prod_on<>0";

                    parametry1 += " order by nazwa";
                    string[] wynik1 = new string[3] { "nazwa", "warunekzapytanie", "ico" };
                    parametry = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, parametry1, wynik1, "#", "!@$!");


                }
                else
                {
                    string parametry1 = "Select DISTINCT (case when g.id_grprod=0 then '[Pozostałe]' else g.Grupa_w_Zam end) as nazwa,'select prod_id from produkty where ACT_mobile_sklep <> 0' as warunekzapytanie,0 as ico from s_grupy_produkcyjne as g inner join produkty as p on g.id_grprod=p.id_grprod WHERE p.prod_on<>0" +
                   " order by nazwa";
                    string[] wynik1 = new string[3] { "nazwa", "warunekzapytanie", "ico" };
                    parametry = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, parametry1, wynik1, "#", "!@$!");
                }
                

                return parametry;
            }
            catch (Exception xl)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:ListaGrProdZam:" + xl.ToString());
                return "Błąd";

            }


        }
        /// <summary>
        /// Lists short names of active customers in the 'ko' register; the token check here passes
        /// no method name.
        /// </summary>
        [WebMethod]
        public string Wypisz_Odbiorcy_skrot(string user, string g, string idurzadzenia)
        {
            try
            {

                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia))) { return "Błąd"; }
                string parametry = "Select [KONH_NAZ_skrot] from KONTRAHENCI WHERE KartotekaKH='ko' and konh_activ<>0 order by KONH_NAZ_skrot";
                string[] wynik = new string[1] { "KONH_NAZ_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, parametry, wynik);

            }
            catch (Exception xl)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Odbiorcy_KONH_NAZ_skrot:" + xl.ToString());
                return "Błąd";

            }


        }

        /// <summary>
        /// Same filter as Wypisz_Odbiorcy_skrot, but returns full names sorted by KONH_NAZWA.
        /// </summary>
        [WebMethod]
        public string Wypisz_Odbiorcy(string user, string g, string idurzadzenia)
        {
            try
            {

                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia))) { return "Błąd"; }
                string parametry = "Select [KONH_NAZWA] from KONTRAHENCI WHERE KartotekaKH='ko' and konh_activ<>0 order by KONH_NAZWA";
                string[] wynik = new string[1] { "KONH_NAZWA" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, parametry, wynik);

            }
            catch (Exception xl)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Odbiorcy:" + xl.ToString());
                return "Błąd";

            }


        }

    }
}
