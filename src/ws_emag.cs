/*
 * Builds a single-product report for one shop: yesterday's and today's orders, sales and returns,
 * the latest sale time, and the current shop stock, each as a label followed by a value. When the
 * setting sklepywosobnejbazie lists database names, the sales expressions are assembled from one
 * subquery per database and summed; otherwise they read the local dok_par tables. The three sales
 * expressions are inserted into the main query as {2}, {3} and {4}, and the row is read through
 * pb1.SQL_Select_ciag_PZ_pusta.
 */
using System;
using System.Linq;
using System.Web;

namespace welrotix
{
    public partial class ws_emag : System.Web.Services.WebService
    {
        /// <summary>
        /// Has no WebMethod attribute, so it is not exposed by the service itself. The token is
        /// checked under the name Wypisz_Produkty_skrot_na_sklepie_odp.
        /// </summary>
        public string wew_Wypisz_Produkty_skrot_na_sklepie_odp(string user, string g, string idurzadzenia, string sklep_skrot, string prod_skrot)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_skrot_na_sklepie_odp")) { return "Błąd"; }

                // sel_wysyl holds yesterday's sales, sel_dzien today's sales and sel_aktu the
                // latest operation time. All three are SQL expression text, not values.
                string sel_wysyl = "";
                string sel_dzien = "";
                string sel_aktu = "";

                string emag_sklepy = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "sklepywosobnejbazie");
                    
                if (!emag_sklepy.Equals(""))
                {
                    // StringSplitOptions.None keeps empty pieces, so "A;B" gives two databases,
                    // while "A;B;" gives a third, empty name that still gets its own subqueries.
                    string[] emag_sklepy_t = emag_sklepy.Split(new[] { ";" }, StringSplitOptions.None);

                    int i = 0;
                    // Each sum starts from 0 and each database adds +isnull(...,0). Two databases
                    // with sales of 3 and 2.5 therefore give 0+3+2.5 = 5.5, and a product with no
                    // sales anywhere shows 0 rather than the '-' of the local branch. sel_aktu
                    // starts as an empty string literal because it concatenates text.
                    sel_wysyl = "replace(cast((0"; sel_dzien = "replace(cast((0"; sel_aktu = "''";
                    for (i = 0; i < emag_sklepy_t.Count(); i++)
                    {
                        // Remote shops and products are matched to local ones by konh_kod and by
                        // the pb1.Pskr() column rather than by id, since each database has its own
                        // kontrahenci and produkty rows. Adding 1 to the issue date makes a
                        // document issued the day before today compare equal to today, which is
                        // what makes this yesterday's figure.
                        sel_wysyl += string.Format(
@"+isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst + 1) = year(getdate()) and month(dz.ddout_data_wyst + 1) = month(getdate())  and day(dz.ddout_data_wyst + 1) = day(getdate())
                                      and p." + pb1.Pskr() + @" = p2." + pb1.Pskr() + @") ,0)", zmr.ReplaceAmrykany(sklep_skrot).Replace("'", "''"), emag_sklepy_t[i]);
                        sel_dzien += string.Format(
@"+isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst ) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst ) = day(getdate())
                                      and p." + pb1.Pskr() + @" = p2." + pb1.Pskr() + ") ,0)", zmr.ReplaceAmrykany(sklep_skrot).Replace("'", "''"), emag_sklepy_t[i]);
                        // For each database, this appends the newest zdata_operacji of today's
                        // lines, or '-' when there is none. With two databases and sales only in
                        // the first, the result is that time followed by '-'.
                        sel_aktu += string.Format(
@"+isnull((select top 1 cast(dzz.zdata_operacji as nvarchar)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                     where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst) = day(getdate())
                                      and p." + pb1.Pskr() + @" = p2." + pb1.Pskr() + @"
                                      order by dzz.zdata_operacji desc) ,'-')", zmr.ReplaceAmrykany(sklep_skrot).Replace("'", "''"), emag_sklepy_t[i]);
                    }
                    // Closes the cast: the totals become text and a trailing .000000 is removed,
                    // so 5.000000 shows as 5.
                    sel_wysyl += ")  as nvarchar), '.000000', '')";
                    sel_dzien += ")  as nvarchar), '.000000', '')";
                    sel_aktu += "+''";

                }
                else
                {
                    // Single-database branch: totals come from the local dok_par tables joined
                    // directly on prod_id, and a product with no sales shows '-'.
                    sel_wysyl = string.Format(@"isnull((select replace(cast(round(sum(dzz.zddout_ilosc), 3) as nvarchar), '.000000', '')
                                    from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst + 1) = year(getdate()) and month(dz.ddout_data_wyst + 1) = month(getdate())  and day(dz.ddout_data_wyst + 1) = day(getdate())
                                      and dzz.prod_id = p.prod_id) ,'-')", zmr.ReplaceAmrykany(sklep_skrot).Replace("'", "''"));
                    sel_dzien = string.Format(@"isnull((select replace(cast(round(sum(dzz.zddout_ilosc), 3) as nvarchar), '.000000', '')
                                    from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst ) = year(getdate()) and month(dz.ddout_data_wyst ) = month(getdate())  and day(dz.ddout_data_wyst ) = day(getdate())
                                      and dzz.prod_id = p.prod_id) ,'-')", zmr.ReplaceAmrykany(sklep_skrot).Replace("'", "''"));
                    sel_aktu = string.Format(@"isnull((select top 1 cast(dzz.zdata_operacji as nvarchar)
                                     from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                     inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                     where s.[konh_naz_skrot] = '{0}'
                                       and year(dz.ddout_data_wyst) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst) = day(getdate())
                                       and dzz.prod_id = p.prod_id
                                     order by dzz.zdata_operacji desc) ,'-')", zmr.ReplaceAmrykany(sklep_skrot).Replace("'", "''"));
                }


                // The shop name goes in as {0} and the product short name as {1}, both with single
                // quotes doubled so a name containing ' stays inside its literal. Yesterday and
                // today are told apart by comparing year, month and day, with +1 on the date for
                // yesterday. Orders add the columns ilosc1 to ilosc8 of each line, and returns
                // count zddout_ilosc minus zddout_ilosc_braki. An unknown product short name
                // yields no row.
                string wyk_sql = string.Format(
                        @"SELECT 
                        'Nazwa:'+p.prod_nazwa_id  as Pole1
                        ,'Wczorajsze zamówienie:'+isnull((select replace(cast(round(sum(dzz.ilosc1+dzz.ilosc2+dzz.ilosc3+dzz.ilosc4+dzz.ilosc5+dzz.ilosc6+dzz.ilosc7+dzz.ilosc8),3) as nvarchar),'.000000','')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    inner join kontrahenci as s on dz.konh_id = s.konh_id 
                                    where s.[konh_naz_skrot] = '{0}' 
                                      and year(dz.data+1)=year(getdate()) and month(dz.data+1)=month(getdate())  and day(dz.data+1)=day(getdate())
                                      and dzz.prod_id=p.prod_id) ,'-') as Pole2
                        ,'Wczorajsza Sprzedaż:'+{2} as Pole3
                        ,'Wczorajszy Zwrot:'+isnull((select replace(cast(round(sum(dzz.zddout_ilosc-zddout_ilosc_braki),3) as nvarchar),'.000000','')
                                    from  [dok_pw] as dz inner join [dok_pw_zawart] as dzz on dz.ddout_id=dzz.ddout_id  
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
                        where P.[" + pb1.Pskr() + @"] = '{1}'
                 ", zmr.ReplaceAmrykany(sklep_skrot).Replace("'", "''"), zmr.ReplaceAmrykany(prod_skrot).Replace("'", "''"), sel_wysyl, sel_dzien, sel_aktu);

                // Pole5 carries only a label and is left out of the column list passed on, so
                // eight fields are read.
                string[] t_30 = { "Pole1", "Pole2", "Pole3", "Pole4", "Pole6", "Pole7", "Pole8", "Pole9" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, wyk_sql, t_30);
            }
            catch (Exception e1)
            {
                // Any failure, including one inside the setting read or the SQL call, is logged
                // with the exception text and reported as "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądeMAG_Wypisz_Produkty_skrot_na_sklepie_odp:" + e1.ToString());
                return "Błąd";
            }
        }
    }
}
