/*
 * Answers web calls about products in one shop: a returns list with day quantities and a balance,
 * a labelled daily summary for one product, and the product keys that lead to that summary. Each
 * method first checks the caller with pb1.IsTokenOkIU and answers "Błąd" when that fails. It then
 * builds one SQL text from format strings, with zmr supplying date ranges and replacing quote
 * characters, and returns the string a pb1 select helper makes from it. Exceptions are logged
 * through pb1.dologuIU and turned into "Błąd".
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;


namespace welrotix
{
    public partial class ws_ekierowca : System.Web.Services.WebService
    {

        /// <summary>
        /// Lists each product with prod_on and act_sale non-zero for the shop sklep_skrot. ilosc is
        /// the dok_dz plus dok_pw quantity, net of zddout_ilosc_braki, dated on the target day,
        /// which is today shifted by dni days (dni=-1 means yesterday). iloscmax is a balance over
        /// an earlier window, built in sprzedaz_cof. tryb decides which products stay in the list.
        /// </summary>
        [WebMethod]
        public string mk_Zwroty_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb)
        {
            string cmd = "";
            long dni2 = 0;
            var zaladuj = "";
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zwroty_Lista_pozycje")) { return "Błąd"; }//sprawdźmy czy nie uciekł token z jakiegos powodu
                // A lenient read of dni: "-3" gives -3, and empty or unreadable text gives 0, so
                // the target day falls back to today.
                dni2 = zmr.varlong(dni);
                // The raw dni text, and below it the resolved shop id, are logged before any query
                // runs, so a request that fails later still leaves them in the log.
                pb1.dologuIU(user, g, idurzadzenia, "d:"+dni);
                string sklep;
                // sklep, the value zmi.Get_KONH_ID returns for sklep_skrot, goes unquoted into
                // every dz.konh_id= comparison below, so it has to be a bare number for the SQL to
                // parse.
                sklep = zmi.Get_KONH_ID(user, g, idurzadzenia, pb1, sklep_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "kid:" + sklep);
                string warunek="";
                
                // An empty grupaPr adds no group filter. Otherwise only products whose ID_GRPROD
                // equals the group found by Grupa_w_Zam are kept, and an unknown group maps to 0.
                // A null grupaPr throws here, and the catch answers "Błąd".
                if (!grupaPr.Equals(""))
                {
                    warunek = string.Format(@"
                        and p.ID_GRPROD = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{0}'), 0)", zmr.ReplaceAmrykany(grupaPr));
                }

                string sprzedaz_cof = "";
                string warunekdataWyst = "";
                // By default this covers only the target day. Just the branch for the two fixed
                // NIP values widens it, and only that branch and its całość filter read it.
                warunekdataWyst = zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni2), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni2));
                // For these two NIP values, the dd and dz parts of the balance use
                // warunekdataWyst, which reaches back towards the month's start, while rw and pw
                // use a fixed window. dd and dz rows must also have zbiorczy_id=0 and id_korfak=0.
                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                {
                    // Today minus its day number plus one is the first of the current month. This
                    // case applies when the target day lies before that first and today is Monday:
                    // the range then starts at today minus 2 and ends with the target day.
                    if (((DateTime.Today.AddDays(-System.DateTime.Today.Day+1)) > DateTime.Today.AddDays(dni2)) && (zmr.dzieńTyg(DateTime.Today.Date) == "pn"))//pn
                    {
                        warunekdataWyst = zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(-2), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni2));
                        pb1.dologuIU(user, g, idurzadzenia, "1:" + warunekdataWyst);
                    }
                    else if (((DateTime.Today.AddDays(-System.DateTime.Today.Day+1)) > DateTime.Today.AddDays(dni2)))
                    {
                        warunekdataWyst = zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(-1), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni2));
                        pb1.dologuIU(user, g, idurzadzenia, "2:" + warunekdataWyst);
                    }
                    else if ((zmr.dzieńTyg(DateTime.Today.Date) == "pn"))//pn
                    {
                        warunekdataWyst = zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(-System.DateTime.Today.Day), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni2));
                        pb1.dologuIU(user, g, idurzadzenia, "3:" + warunekdataWyst);
                    }
                    else
                    {
                        // Any other weekday with the target in the current month: the range starts
                        // on the 1st. On a Friday the 18th with dni=-1, it runs from the 1st 00:00
                        // up to, not including, the 18th 00:00.
                        warunekdataWyst = zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(-System.DateTime.Today.Day+1), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni2));
                        pb1.dologuIU(user, g, idurzadzenia, "4:" + warunekdataWyst);
                    }
                // Balance for these NIP values: rw minus pw over the 25 days from the target minus
                // 24 through the target, plus dd minus dz over warunekdataWyst. Placeholder {4} is
                // filled with "", so those lines add nothing.
                sprzedaz_cof = string.Format(@"
                     isnull((select sum(dzz.zddout_ilosc) from dok_rw_zawart as dzz inner join dok_rw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={6}
                                    and {1}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={6}
                                    and {1}
                                    {4}
                        ),0)
                    +isnull((select sum(dzz.zddout_ilosc) from dok_dd_zawart as dzz inner join dok_dd as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id and zbiorczy_id=0   and id_korfak=0
                                    and dz.konh_id={6}
                                    and {5}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id  and zbiorczy_id=0  and id_korfak=0
                                    and dz.konh_id={6}
                                    and {5}
                                    {4}
                        ),0)
                    ", zmr.ReplaceAmrykany(sklep_skrot)
                     , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni2 -24), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni2))
                     , ""
                     , ""
                     , ""
                     , warunekdataWyst
                     , sklep);
                }
                else
                {
                // Other customers: rw − pw + dd − dz, all over the 15 days from the target minus
                // 14 through the target, without the zbiorczy_id and id_korfak conditions.
                sprzedaz_cof = string.Format(@"
                     isnull((select sum(dzz.zddout_ilosc) from dok_rw_zawart as dzz inner join dok_rw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={5}
                                    and {1}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={5}
                                    and {1}
                                    {4}
                        ),0)
                    +isnull((select sum(dzz.zddout_ilosc) from dok_dd_zawart as dzz inner join dok_dd as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={5}
                                    and {1}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={5}
                                    and {1}
                                    {4}
                        ),0)
                    ", zmr.ReplaceAmrykany(sklep_skrot)
                     ,zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni2-14), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni2))
                     ,""
                     ,""
                     ,""
                     ,sklep);
                }
                // ilosc uses only the target-day range {2}, and sprzedaz_cof goes in whole as
                // iloscmax. The WHERE clause stays open after act_sale <> 0, so the tryb filter,
                // the group condition and ORDER BY can be appended in that order.
                cmd = string.Format(@"SELECT 
                p.prod_id as prod_id
                ,p.prod_naz_skrot
                ,p.prod_nazwa_id
                ,isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                            where dzz.prod_id=p.prod_id 
                                and dz.konh_id={6}
                                and {2}
                                {4}
                    ),0)
                +isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                            where dzz.prod_id=p.prod_id 
                                and dz.konh_id={6}
                                and {2}
                                {4}
                    ),0)
                    as ilosc
                    ,{5} as iloscmax
                from produkty as p where 1=1
                    and prod_on <> 0 and act_sale <> 0"
                     , zmr.ReplaceAmrykany(sklep_skrot)
                     , warunekdataWyst
                     , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni2), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni2))
                     , ""
                     , ""
                     , sprzedaz_cof
                     , sklep);
                // tryb is lower-cased first, so "Całość" matches as well. A null tryb throws and
                // ends in "Błąd".
                if (tryb.ToLower().Equals("całość"))
                {
                    // For the two NIP values, a product is kept when rw + dd − dz − pw is above
                    // zero, with rw and pw over the target minus 14 through the target and dd and
                    // dz over warunekdataWyst. It is also kept when its dz plus pw quantity on the
                    // target day is above zero.
                    if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                    {
                        cmd = cmd + string.Format(@"
                     and (isnull((select sum(dzz.zddout_ilosc) from dok_rw_zawart as dzz inner join dok_rw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={7}
                                    and {5}
                                    {4}
                        ),0)
                    +isnull((select sum(dzz.zddout_ilosc) from dok_dd_zawart as dzz inner join dok_dd as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id and dz.zbiorczy_id=0  and id_korfak=0
                                    and dz.konh_id={7}
                                    and {6}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id and dz.zbiorczy_id=0   and id_korfak=0
                                    and dz.konh_id={7}
                                    and {6}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={7}
                                    and {5}
                                    {4}
                        ),0)
                        >0
                or isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                            where dzz.prod_id=p.prod_id 
                                and dz.konh_id={7}
                                and {1}
                                {4}
                    ),0)
                +isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                            where dzz.prod_id=p.prod_id 
                                and dz.konh_id={7}
                                and {1}
                                {4}
                    ),0)
                    >0)
                        ", zmr.ReplaceAmrykany(sklep_skrot)
                         , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni2), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni2))
                         , ""
                         , ""
                         , ""
                         , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni2 - 14), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni2))
                         , warunekdataWyst
                         , sklep);
                    }
                    else
                    {
                        // Others: a product is kept only when rw + dd − dz − pw over the target
                        // minus 14 through the target is above zero. A product with a target-day
                        // quantity but no positive balance is therefore left out.
                        cmd = cmd + string.Format(@"
                     and (isnull((select sum(dzz.zddout_ilosc) from dok_rw_zawart as dzz inner join dok_rw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={6}
                                    and {5}
                                    {4}
                        ),0)
                    +isnull((select sum(dzz.zddout_ilosc) from dok_dd_zawart as dzz inner join dok_dd as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={6}
                                    and {5}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={6}
                                    and {5}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={6}
                                    and {5}
                                    {4}
                        ),0)
                        >0)
                        ", zmr.ReplaceAmrykany(sklep_skrot)
                         , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni2), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni2))
                         , ""
                         , ""
                         , ""
                         , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni2 - 14), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni2))
                         , sklep);
                    }
                }
                else
                {
                      // Any other tryb keeps just the products whose dz plus pw quantity on the
                      // target day is above zero, the same sum the ilosc column shows.
                      cmd = cmd + string.Format(@"
                        and (
                        isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={5}
                                        and {1}
                                        {4}
                         ),0)
                        +isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={5}
                                        and {1}
                                        {4}
                         ),0)
                         >0
                        )",zmr.ReplaceAmrykany(sklep_skrot)
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni2), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni2))
                        , ""
                        , ""
                        , ""
                        , sklep);
                }
                // The group condition starts with "and", so it has to follow the finished WHERE
                // clause and come before ORDER BY.
                cmd = cmd+warunek;
                // The two NIP values get rows in prod_numer_id order; everyone else gets them
                // sorted by prod_nazwa_id.
                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                {
                    cmd = cmd + string.Format(" order by p.prod_numer_id ");
                }
                else
                {
                    cmd = cmd + string.Format(" order by p.prod_nazwa_id ");
                }
                // The columns are read in this order, so ilosc comes before prod_nazwa_id, unlike
                // in the SELECT.
                string[] pola = { "prod_id" 
                  , "prod_naz_skrot"
                  , "ilosc"
                  , "prod_nazwa_id"
                  , "iloscmax"
                };
                zaladuj = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, cmd, pola, "#", "!@$!");
            }
            catch (Exception e)
            {
                // Any exception, such as one from a null argument, is logged with its full text,
                // and the caller gets only "Błąd".
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:mk_Zwroty_Lista_pozycje:" + e.ToString());
                zaladuj = "Błąd";
            }
            return zaladuj;
        }


        /// <summary>
        /// Takes a key in the "prod_nazwa_id/prod_naz_skrot/" form that
        /// Wypisz_Produkty_skrot_na_sklepie2 lists, finds that product's short name, and hands it
        /// to Wypisz_Produkty_skrot_na_sklepie_odp for the summary. That method checks the token
        /// again.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie2_odp(string user, string g, string idurzadzenia, string sklep_skrot, string prod_skrot2)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_skrot_na_sklepie2_odp")) { return "Błąd"; }//sprawdźmy czy nie uciekł token z jakiegos powodu

            // SQL rebuilds the same concatenation for each product, so the key must match it
            // exactly, trailing slash included.
            string cmd = string.Format(@"SELECT 
                        p.prod_naz_skrot FROM produkty as p  
                    where p.prod_Nazwa_id + '/' + p.prod_naz_skrot+'/'='{0}' 
                 ", zmr.ReplaceAmrykany(prod_skrot2));

            string[] pola1 = { "prod_Naz_skrot" };
            string[] zaladuj = pb1.SQL_Select(user, g, idurzadzenia, cmd, pola1);
            // Only the first element of the result is used as the short name.
            return Wypisz_Produkty_skrot_na_sklepie_odp(user, g, idurzadzenia, sklep_skrot, zaladuj[0]);
        }

        /// <summary>
        /// Returns labelled text fields for one product, found by prod_naz_skrot, in one shop,
        /// found by konh_naz_skrot: yesterday's and today's orders, yesterday's and today's sales,
        /// yesterday's return, the time of the latest sale entry today, and current shop stock.
        /// Each value follows its Polish label.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie_odp(string user, string g, string idurzadzenia, string sklep_skrot, string prod_skrot)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_skrot_na_sklepie_odp")) { return "Błąd"; }//sprawdźmy czy nie uciekł token z jakiegos powodu
                string prod1 = "";
                string prod2 = "";
                string prod3 = "";

                // A non-empty sklepywosobnejbazie setting is taken as a ";"-separated list of
                // database names. Sales are then summed across those databases, matching shops
                // through konh_kod and products through prod_naz_skrot rather than by id.
                string odp1 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia,  "sklepywosobnejbazie");
                if (!odp1.Equals(""))
                {
                    string[] r1 = odp1.Split(";".ToCharArray());
                    var r2 = r1.Count();
                    // The totals start from 0, and each database adds "+isnull(...,0)", so a
                    // database without rows adds 0 instead of making the total NULL. prod3 starts
                    // from '' and joins one operation time per database, "-" where a database has
                    // none.
                    prod1 = "replace(cast((0";
                    prod2 = "replace(cast((0";
                    prod3 = "''";
                    for (int i1 = 0; i1 < r2; i1++)
                    {
                        // Adding 1 to ddout_data_wyst and comparing year, month and day with
                        // getdate() selects rows dated yesterday. prod2 compares the date itself,
                        // which selects today.
                        prod1 = prod1 + string.Format(@"+isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst + 1) = year(getdate()) and month(dz.ddout_data_wyst + 1) = month(getdate())  and day(dz.ddout_data_wyst + 1) = day(getdate())
                                      and p.prod_naz_skrot = p2.prod_naz_skrot) ,0)", zmr.ReplaceAmrykany(sklep_skrot),r1[i1]);
                        prod2 = prod2 + string.Format(@"+isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst ) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst ) = day(getdate())
                                      and p.prod_naz_skrot = p2.prod_naz_skrot) ,0)", zmr.ReplaceAmrykany(sklep_skrot),r1[i1]);
                        prod3 = prod3 + string.Format(@"+isnull((select top 1 cast(dzz.zdata_operacji as nvarchar)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                     where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst) = day(getdate())
                                      and p.prod_naz_skrot = p2.prod_naz_skrot
                                      order by dzz.zdata_operacji desc) ,'-')", zmr.ReplaceAmrykany(sklep_skrot), r1[i1]);
                    }
                    // Removing ".000000" turns a cast result such as "5.000000" into "5", while
                    // "5.250000" stays as printed.
                    prod1 = prod1 + @")  as nvarchar), '.000000', '')";
                    prod2 = prod2 + @")  as nvarchar), '.000000', '')";
                    prod3 = prod3 + @"+''";
                }
                else
                {
                    // Single database: the local dok_par tables are joined by id. No matching rows
                    // make the sum NULL, and isnull then shows "-".
                    prod1 = string.Format(@"isnull((select replace(cast(round(sum(dzz.zddout_ilosc), 3) as nvarchar), '.000000', '')
                                    from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst + 1) = year(getdate()) and month(dz.ddout_data_wyst + 1) = month(getdate())  and day(dz.ddout_data_wyst + 1) = day(getdate())
                                      and dzz.prod_id = p.prod_id) ,'-')", zmr.ReplaceAmrykany(sklep_skrot));

                    prod2 = string.Format(@"isnull((select replace(cast(round(sum(dzz.zddout_ilosc), 3) as nvarchar), '.000000', '')
                                    from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst ) = year(getdate()) and month(dz.ddout_data_wyst ) = month(getdate())  and day(dz.ddout_data_wyst ) = day(getdate())
                                      and dzz.prod_id = p.prod_id) ,'-')", zmr.ReplaceAmrykany(sklep_skrot));
                    // The newest row today by zdata_operacji supplies its time as nvarchar text,
                    // or "-" when there is none.
                    prod3 = string.Format(@"isnull((select top 1 cast(dzz.zdata_operacji as nvarchar)
                                     from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                     inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                     where s.[konh_naz_skrot] = '{0}'
                                       and year(dz.ddout_data_wyst) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst) = day(getdate())
                                       and dzz.prod_id = p.prod_id
                                     order by dzz.zdata_operacji desc) ,'-')", zmr.ReplaceAmrykany(sklep_skrot));

                }
                // Every date test compares year, month and day with getdate() separately, and "+1"
                // on the stored date moves the test to yesterday. Orders add ilosc1 through
                // ilosc8, and stock sums ILOSC_RAZEM. prod1, prod2 and prod3 fill {2}, {3} and
                // {4}.
                string cmd = string.Format(@"SELECT 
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
                        where P.[PROD_naz_skrot] = '{1}'
                 ", zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(prod_skrot), prod1, prod2, prod3);

                string[] pola1 = { "Pole1"
                , "Pole2"
                , "Pole3"
                , "Pole4"
                , "Pole6"
                , "Pole7"
                , "Pole8"
                , "Pole9"};
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, cmd, pola1);
            }
            catch (Exception e)
            {
                // Any exception while building or running the query is logged with its full text
                // and answered with "Błąd".
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:Wypisz_Produkty_skrot_na_sklepie_odp:" + e.ToString());
                return "Błąd";
            } 
        }

        /// <summary>
        /// Lists each product with prod_on and act_sale_sklep non-zero as
        /// "prod_nazwa_id/prod_naz_skrot/", in prod_numer_id order. That is the key form
        /// Wypisz_Produkty_skrot_na_sklepie2_odp expects.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie2(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_skrot_na_sklepie2")) { return "Błąd"; }//sprawdźmy czy nie uciekł token z jakiegos powodu
            string cmd = string.Format(@"SELECT 
                    p.prod_Nazwa_id + '/' + p.prod_naz_skrot+'/' as prod_naz_skrot 
                    FROM produkty as p  
                    where p.prod_on<>0 and act_sale_sklep<>0 
                    order by p.prod_numer_id"
                 , zmr.ReplaceAmrykany(sklep_skrot));

            string[] pola1 = { "prod_Naz_skrot" };
            return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, cmd, pola1);
            }
        catch (Exception e)
        {
            // A failure is logged with its full text and answered with "Błąd".
            pb1.dologuIU(user, g, idurzadzenia, "Błąd:Wypisz_Produkty_skrot_na_sklepie2:" + e.ToString());
            return "Błąd";
        } 
        }   

    }
}
