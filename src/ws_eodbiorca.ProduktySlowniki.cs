/*
 * Web methods for a mobile store client that read products, documents and counterparties. Each
 * method first checks that dokdok is set, which is the init state shared across the class, and
 * returns "Brak init" when it is empty. Most methods then check the caller's token through pb1.
 * They build SQL text from the fields dokdok and dokzwr, which are table-name prefixes, and from
 * helpers on zmr and zms, and then pass the query to a pb1 select helper that returns one
 * delimited string. A caught exception is logged through pb1 and the method returns "Błąd".
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.Services;
using System.Web.UI.WebControls;
using System.Web.Configuration;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Web.UI.Adapters;
using System.Web.Script.Serialization;

namespace welrotix
{
    public partial class ws_eodbiorca : System.Web.Services.WebService
    {
        /// <summary>
        /// Lists the products enabled for the mobile store and for returns. Each row has the
        /// quantity returned on one day (ilosc) and a delivered-minus-returned balance over a
        /// longer window (iloscmax). Both figures are for the store named by sklep_skrot. The day
        /// is today shifted by dni. tryb decides whether all products are listed or only those with
        /// a non-zero return that day, and grupaPr can narrow the list to one production group.
        /// </summary>
        [WebMethod]
        public string mk_Zwroty_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb)
        {
            // The init check comes before the token check and before any query, so a service
            // without init does no database work and only logs the call.
            if (dokdok.Equals(""))
            { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }

            string zapytanie1 = "";
            string szapytanie = "";
            string[] tab1;
            long idodczytu;
            string grupa = "";
            string daty = "";
            string s = "";
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zwroty_Lista_pozycje") == false)
                { s = "Błąd"; return s; }

                zapytanie1 = "";
                idodczytu = 0;
                // idodczytu is a day offset added to today wherever a date is built below. For
                // example, dni "-1" makes the single-day window yesterday.
                idodczytu = zmr.varlong(dni);
                grupa = "";

                if (grupaPr.Equals("") == false)
                {
                    // The group name is looked up by Grupa_w_Zam. If no group has that name,
                    // isnull turns the subquery into 0, so only products whose ID_GRPROD is 0 pass
                    // the filter. The clause is only appended to the query further down, after the
                    // optional return filter.
                    grupa = string.Format(@"
                        and p.ID_GRPROD = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{0}'), 0)", zmr.ReplaceAmrykany(grupaPr));
                }

                // The counterparty id for the store comes from zmi and is pasted as a raw value
                // into the balance expression. The main SELECT below resolves the store again by
                // konh_naz_skrot instead.
                string konh_id = zmi.Get_KONH_ID(user, g, idurzadzenia, pb1, sklep_skrot);
                daty = "";

                // For these two NIP values the balance covers a window from the first day of the
                // current month up to today plus the offset. AddDays(-Today.Day + 1) gives that
                // first day: on the 15th it adds -14 and lands on the 1st. All other NIP values
                // get a 14-day window instead.
                if ((pb1.NIP.Equals("1111111111")) || (pb1.NIP.Equals("2222222222")))
                {
                    string tylkozzamowienia = "";

                    // Only for the DOK_DD document table, deliveries are counted just when both
                    // zbiorczy_id and id_korfak are 0.
                    if (dokdok.ToUpper().Equals("DOK_DD"))
                    { tylkozzamowienia = " and zbiorczy_id=0  and id_korfak=0"; }

                    // daty is a SQL expression, not a value. It is the delivered quantity from the
                    // dokdok tables minus the returned quantity (zddout_ilosc less
                    // zddout_ilosc_braki) from the dokzwr tables. Both sums are for the same
                    // product, counterparty and date condition, and each is wrapped in
                    // isnull(...,0) so a missing side counts as zero. The expression becomes the
                    // iloscmax column.
                    daty = string.Format(@"
                     isnull((select sum(dzz.zddout_ilosc) from " + dokdok + @"_zawart as dzz inner join " + dokdok + @" as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={6}
                                    and {5}
                                    {4}
                                    {7}

                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from " + dokzwr + @"_zawart as dzz inner join " + dokzwr + @" as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={6}
                                    and {5}
                                    {4}
                                    {7}
                        ),0)
                    ", zmr.ReplaceAmrykany(sklep_skrot)
                        , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(idodczytu - 24), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(idodczytu))
                        , ""
                        , ""
                        , ""
                        , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(-System.DateTime.Today.Day + 1), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(idodczytu))
                        , konh_id
                        , tylkozzamowienia
                        );
                }
                else
                {
                    // The 14-day window runs from today plus offset minus 14 up to today plus
                    // offset. With dni "0" that is the last 14 days up to today. Both the delivery
                    // sum and the return sum use this same window.
                    daty = string.Format(@"
                     isnull((select sum(dzz.zddout_ilosc) from " + dokdok + @"_zawart as dzz inner join " + dokdok + @" as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={5}
                                    and {1}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from " + dokzwr + @"_zawart as dzz inner join " + dokzwr + @" as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={5}
                                    and {1}
                                    {4}
                        ),0)
                    ", zmr.ReplaceAmrykany(sklep_skrot)
                        , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(idodczytu - 14), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(idodczytu))
                        , ""
                        , ""
                        , ""
                        , konh_id
                        );
                }


                // ilosc is the returned quantity for the single day today plus the offset. Both
                // dates passed to zmr.Dat are the same day. The store is found by konh_naz_skrot,
                // with 0 when no counterparty matches. "where 1=1" lets every later filter be
                // appended as "and ...".
                szapytanie = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from " + dokzwr + @"_zawart as dzz inner join " + dokzwr + @" as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                         ),0) as ilosc
                        ,{5} as iloscmax
                        from produkty as p where 1=1
                            and prod_on <> 0 and ACT_mobile_sklep<> 0 and act_zwr<>0"
                    , zmr.ReplaceAmrykany(sklep_skrot)
                    , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(idodczytu), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(idodczytu))
                    , ""
                    , ""
                    , ""
                    , daty 
                );


                zapytanie1 = szapytanie;

                // tryb is lowercased and compared with "całość". Any other value, including an
                // empty one, adds a filter that repeats the ilosc subquery and keeps only rows
                // where it is non-zero.
                if (tryb.ToLower().Equals("całość") == false)
                {
                    zapytanie1 += string.Format(@"
                        and (
                        isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from " + dokzwr + @"_zawart as dzz inner join " + dokzwr + @" as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                         ),0) <>0
                        )"
                            , zmr.ReplaceAmrykany(sklep_skrot)
                            , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(idodczytu), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(idodczytu))
                            );
                }

                // The group filter is appended after the optional return filter and before the
                // order by, because the order by has to stay last in the SQL text.
                zapytanie1 += grupa;



                zapytanie1 += string.Format(@"
                        order by p.prod_numer_id");

                // This array sets which columns go into the output and in what order. The order
                // differs from the SELECT: ilosc comes before prod_nazwa_id here.
                tab1 = new string[5] { "prod_id", "prod_naz_skrot", "ilosc", "prod_nazwa_id", "iloscmax" };

                // The query result is passed to SQL_SelectStr_pusta with "#" and "!@$!" as its two
                // separator strings. A client reading the result has to split on the same strings.
                s = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zapytanie1, tab1, "#", "!@$!");
            }
            catch (Exception ex)
            { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Zwroty_Lista_pozycje:" + ex.ToString()); s = "Błąd"; }

            return s;
        }


        /// <summary>
        /// Takes a key in the form prod_nazwa_id + "/" + prod_naz_skrot + "/", which is the same
        /// shape that Wypisz_Produkty_skrot_na_sklepie2 returns. It turns the key back into the
        /// product short name and then hands that name to Wypisz_Produkty_skrot_na_sklepie_odp. An
        /// empty result from that method is returned as "!pusta!".
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie2_odp(string user, string g, string idurzadzenia, string sklep_skrot, string prod_skrot2)
        {
            if (dokdok.Equals(""))
            { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }

            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_skrot_na_sklepie2_odp") == false)
            { return "Błąd"; }

            string zapytanie = string.Format(@"SELECT 
                        p.prod_naz_skrot FROM produkty as p  
                    where p.prod_Nazwa_id + '/' + p.prod_naz_skrot+'/'='{0}' 
                 ", zmr.ReplaceAmrykany(prod_skrot2));
            string[] tab1 = new string[1] { "prod_Naz_skrot" };
            // The first element of the select result is used as the product short name for the
            // detail lookup.
            string[] s = pb1.SQL_Select(user, g, idurzadzenia, zapytanie, tab1);
            string t = Wypisz_Produkty_skrot_na_sklepie_odp(user, g, idurzadzenia, sklep_skrot, s[0]);
            if (t.Equals(""))
            { t = "!pusta!"; }
            return t;
        }


        /// <summary>
        /// Builds a product card for one store and one product short name. Each field is a
        /// "Label:value" string: yesterday's and today's orders, yesterday's and today's sales,
        /// yesterday's return, the time of the latest sale today, and the store stock. A field
        /// shows "-" when its single subquery finds no rows.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie_odp(string user, string g, string idurzadzenia, string sklep_skrot, string prod_skrot)
        {
            if (dokdok.Equals(""))
            { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }

            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_skrot_na_sklepie_odp") == false)
                { return "Błąd"; }

                string zapytanie1 = "";
                string zapytanie2 = "";
                string zapytanie3 = "";
                string sposzneBazy = "";
                // The setup value "sklepywosobnejbazie" holds database names separated by ';'.
                // When it is set, sales are read from each listed database. In those databases the
                // store is matched through konh_kod and the product through prod_naz_skrot, not
                // through local ids.
                sposzneBazy = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "sklepywosobnejbazie");

                if (sposzneBazy.Equals("") == false)
                {
                    string[] tablica= sposzneBazy.Split(';');
                    int i = 0;
                    zapytanie1 = "replace(cast((0";
                    zapytanie2 = "replace(cast((0";
                    // The time expression joins strings instead of adding numbers. Each database
                    // adds either its latest zdata_operacji or "-". With two databases where only
                    // the second has a sale today, the field reads "-" followed by that time.
                    zapytanie3 = "''";

                    for (i = 0; i < tablica.Count(); i++)
                    {
                        // Adding 1 day to ddout_data_wyst and comparing it with today's year,
                        // month and day selects documents dated yesterday. The same +1 trick is
                        // used for yesterday's orders and returns.
                        zapytanie1 += string.Format(@"+isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst + 1) = year(getdate()) and month(dz.ddout_data_wyst + 1) = month(getdate())  and day(dz.ddout_data_wyst + 1) = day(getdate())
                                      and p.prod_naz_skrot = p2.prod_naz_skrot) ,0)"
                            , zmr.ReplaceAmrykany(sklep_skrot)
                            , tablica[i]);


                        zapytanie2 += string.Format(@"+isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst ) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst ) = day(getdate())
                                      and p.prod_naz_skrot = p2.prod_naz_skrot) ,0)"
                            , zmr.ReplaceAmrykany(sklep_skrot)
                            , tablica[i]);

                        zapytanie3 += string.Format(@"+isnull((select top 1 cast(dzz.zdata_operacji as nvarchar)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                     where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst) = day(getdate())
                                      and p.prod_naz_skrot = p2.prod_naz_skrot
                                      order by dzz.zdata_operacji desc) ,'-')"
                            , zmr.ReplaceAmrykany(sklep_skrot)
                            , tablica[i]);
                    }

                    // Only the exact text '.000000' is removed after the cast. A whole number such
                    // as 12.000000 becomes 12, while a fractional amount keeps its digits.
                    zapytanie1 += ")  as nvarchar), '.000000', '')";
                    zapytanie2 += ")  as nvarchar), '.000000', '')";
                    zapytanie3 += "+''";
                }
                else
                {
                    // Single-database form. The same three expressions are built against the local
                    // dok_par tables, joined by id_sklepu and prod_id, and each shows "-" when no
                    // rows match.
                    zapytanie1 = string.Format(@"isnull((select replace(cast(round(sum(dzz.zddout_ilosc), 3) as nvarchar), '.000000', '')
                                    from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst + 1) = year(getdate()) and month(dz.ddout_data_wyst + 1) = month(getdate())  and day(dz.ddout_data_wyst + 1) = day(getdate())
                                      and dzz.prod_id = p.prod_id) ,'-')"
                            , zmr.ReplaceAmrykany(sklep_skrot));


                    zapytanie2 = string.Format(@"isnull((select replace(cast(round(sum(dzz.zddout_ilosc), 3) as nvarchar), '.000000', '')
                                    from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst ) = year(getdate()) and month(dz.ddout_data_wyst ) = month(getdate())  and day(dz.ddout_data_wyst ) = day(getdate())
                                      and dzz.prod_id = p.prod_id) ,'-')"
                            , zmr.ReplaceAmrykany(sklep_skrot));


                    zapytanie3 = string.Format(@"isnull((select top 1 cast(dzz.zdata_operacji as nvarchar)
                                     from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                     inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                     where s.[konh_naz_skrot] = '{0}'
                                       and year(dz.ddout_data_wyst) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst) = day(getdate())
                                       and dzz.prod_id = p.prod_id
                                     order by dzz.zdata_operacji desc) ,'-')"
                            , zmr.ReplaceAmrykany(sklep_skrot));
                }


                // Orders come from dok_zam and sum the eight ilosc1–ilosc8 columns, dated by
                // dz.data. Returns use the dokzwr tables with quantity less braki. Stock is
                // ILOSC_RAZEM from STANY_MAGAZYNOWE for the store. The sales expressions from
                // above fill {2}, {3} and {4}. The product is matched by PROD_naz_skrot.
                string zapytanie = string.Format(@"SELECT 
                        'Nazwa:'+p.prod_nazwa_id  as Pole1
                        ,'Wczorajsze zamówienie:'+isnull((select replace(cast(round(sum(dzz.ilosc1+dzz.ilosc2+dzz.ilosc3+dzz.ilosc4+dzz.ilosc5+dzz.ilosc6+dzz.ilosc7+dzz.ilosc8),3) as nvarchar),'.000000','')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    inner join kontrahenci as s on dz.konh_id = s.konh_id 
                                    where s.[konh_naz_skrot] = '{0}' 
                                      and year(dz.data+1)=year(getdate()) and month(dz.data+1)=month(getdate())  and day(dz.data+1)=day(getdate())
                                      and dzz.prod_id=p.prod_id) ,'-') as Pole2
                        ,'Wczorajsza Sprzedaż:'+{2} as Pole3
                        ,'Wczorajszy Zwrot:'+isnull((select replace(cast(round(sum(dzz.zddout_ilosc-zddout_ilosc_braki),3) as nvarchar),'.000000','')
                                    from  [" + dokzwr + @"] as dz inner join [" + dokzwr + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id  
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
                 ", zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(prod_skrot), zapytanie1, zapytanie2, zapytanie3);
                // This array picks the columns of the output and their order.
                string[] tab1 = new string[8] { "Pole1", "Pole2", "Pole3", "Pole4","Pole6", "Pole7", "Pole8", "Pole9" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapytanie, tab1);
            }
            catch (Exception ex)
            { pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Produkty_skrot_na_sklepie_odp:" + ex.ToString()); return "Błąd"; }
        }



        /// <summary>
        /// Returns the short names of products where both prod_on and act_sale_sklep are non-zero,
        /// in prod_numer_id order.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            if (dokdok.Equals(""))
            { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }

            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_skrot_na_sklepie") == false)
                { return "Błąd"; }

                // The WHERE has no store condition, so every store receives the same product list.
                string zapytanie = string.Format(@"SELECT 
                        p.prod_naz_skrot FROM produkty as p  
                    where prod_on<>0 and act_sale_sklep<>0 
                 order by p.prod_numer_id", zmr.ReplaceAmrykany(sklep_skrot));
                string[] tab1 = new string[1] { "prod_Naz_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapytanie, tab1);
            }
            catch (Exception ex)
            { pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Produkty_skrot_na_sklepie:" + ex.ToString()); return "Błąd"; }
        }


        /// <summary>
        /// Returns a key for each product where prod_on and act_sale are non-zero, in prod_numer_id
        /// order. The key is prod_nazwa_id + "/" + prod_naz_skrot + "/", and
        /// Wypisz_Produkty_skrot_na_sklepie2_odp expects exactly this key. The alias prod_naz_skrot
        /// lets the single-column list below read the combined value.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie2(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            if (dokdok.Equals(""))
            { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }

            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_skrot_na_sklepie2") == false)
                { return "Błąd"; }

                string zapytanie = string.Format(@"SELECT 
                        p.prod_Nazwa_id + '/' + p.prod_naz_skrot+'/' as prod_naz_skrot FROM produkty as p  
                    where prod_on<>0 and act_sale<>0 
                 order by p.prod_numer_id", zmr.ReplaceAmrykany(sklep_skrot));
                string[] tab1 = new string[1] { "prod_Naz_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapytanie, tab1);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Produkty_skrot_na_sklepie2:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Once init is done, returns the fixed string "1#2#". No query runs.
        /// </summary>
        [WebMethod]
        public string Wypisz_kursy(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            if (dokdok.Equals(""))
            { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }

            try
            {
                return "1#2#";
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eWypisz_kursy:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// pole1 is never filled, so after the log line the method returns "!pusta!".
        /// </summary>
        [WebMethod]
        public string Wypisz_menu1(string user, string g, string idurzadzenia)
        {
            if (dokdok.Equals(""))
            { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }

            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_menu1") == false)
                { return "Błąd"; }

                string pole1 = "";

                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_menu1:" + pole1);
                if (pole1.Equals(""))
                { pole1 = "!pusta!"; }
                return pole1;
            }
            catch (Exception ex)
            { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_menu1:" + ex.ToString()); return "Błąd"; }
        }


        /// <summary>
        /// Builds a '#'-separated menu of document types for the client. The base entries depend on
        /// pb1.NIP. A user name containing "{ADM}" adds a version-update entry. Holiday order
        /// entries are added while a configured date has not yet passed.
        /// </summary>
        [WebMethod]
        public string Wypisz_rodzaje_dokumentow(string user, string g, string idurzadzenia, string mag)
        {
            if (dokdok.Equals(""))
            { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }

            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow") == false)
                { return "Błąd"; }

                string pole1 = "";

                // This one NIP value gets its own list, with orders split into bakery and
                // confectionery and by date. Every other value gets the general list, where some
                // NIP values add extra entries next to the matching base entry.
                if (pb1.NIP.Equals("3333333333"))
                {
                    pole1 += "DOSTAWA";
                    pole1 += "#ZAMÓWIENIA PIEKARNIA";
                    pole1 += "#ZAMÓWIENIA CUKIERNIA";
                    pole1 += "#ZAMÓWIENIA PIEKARNIA WG DATY";
                    pole1 += "#ZAMÓWIENIA CUKIERNIA WG DATY";
                    pole1 += "#ZWROTY#INWENTARYZACJA#HISTORIA ZAMÓWIEŃ#ASORTYMENT WG PRODUKCJI NA DNI";
                }
                else
                {
                    pole1 += "DOSTAWA";
                    if (pb1.NIP.Equals("4444444444")) { pole1 += "#PRZERZUT NA INNY SKLEP"; }

                    pole1 += "#ZAMÓWIENIA";
                    if (pb1.NIP.Equals("5555555555")) { pole1 += "#ZAMÓWIENIA KOD-ILOŚĆ"; }

                    pole1 += "#ZWROTY";
                    if (pb1.NIP.Equals("5555555555")) { pole1 += "#ZWROTY KOD-ILOŚĆ"; }

                    pole1 += "#INWENTARYZACJA";
                    if (pb1.NIP.Equals("5555555555")) { pole1 += "#INWENTARYZACJA KOD-ILOŚĆ"; }

                    pole1 += "#HISTORIA ZAMÓWIEŃ";
                    pole1 += "#ASORTYMENT WG PRODUKCJI NA DNI";
                    pole1 += "#ROZLICZENIE DZIENNE UTARGU";
                }

                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow:" + pole1);


                // ToUpper makes the check case-insensitive, so "{adm}" in the user name also
                // matches.
                if (user.ToUpper().Contains("{ADM}"))
                { pole1 += "#AKTUALIZACJA WERSJI"; }

                // The setup read returns "name=value". Replace strips the "name=" part so that
                // only the date is left. The date must be in yyyy-MM-dd form and is parsed with
                // the invariant culture. If parsing fails, the inner catch logs the text and the
                // menu is still returned, just without holiday entries.
                string DataOdczytu = zms.SYS_Setup_zm_Progr_READ(user, g, idurzadzenia, "Data_zamówienia_świątecznego_YYYY_MM_DD");
                DataOdczytu = DataOdczytu.Replace("Data_zamówienia_świątecznego_YYYY_MM_DD=", "");

                if (DataOdczytu != "")
                {
                    try
                    {
                        DateTime dt1 = DateTime.ParseExact(DataOdczytu, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                        // The comparison is on dates only. If the configured date is today, the
                        // entries still appear; from the next day on they are gone.
                        if (dt1.Date >= DateTime.Now.Date)
                        {


                            // The text after "ZAMÓWIENIE ŚWIĄTECZNE " comes from the separate DNI1
                            // setting, again with its "name=" prefix removed.
                            string DataOdczytu2 = zms.SYS_Setup_zm_Progr_READ(user, g, idurzadzenia, "Data_zamówienia_świątecznego_YYYY_MM_DD_DNI1");
                            DataOdczytu2 = DataOdczytu2.Replace("Data_zamówienia_świątecznego_YYYY_MM_DD_DNI1=", "");

                            if (DataOdczytu2 != "")
                            { pole1 += "#ZAMÓWIENIE ŚWIĄTECZNE " + DataOdczytu2; }
                        }


                        // The same date condition is checked again for the DNI2 setting. Each
                        // entry is added only when its own setting is non-empty, so the menu gets
                        // zero, one or two holiday entries.
                        if (dt1.Date >= DateTime.Now.Date)
                        {


                            string DataOdczytu2 = zms.SYS_Setup_zm_Progr_READ(user, g, idurzadzenia, "Data_zamówienia_świątecznego_YYYY_MM_DD_DNI2");
                            DataOdczytu2 = DataOdczytu2.Replace("Data_zamówienia_świątecznego_YYYY_MM_DD_DNI2=", "");

                            if (DataOdczytu2 != "")
                            { pole1 += "#ZAMÓWIENIE ŚWIĄTECZNE " + DataOdczytu2; }
                        }
                    }
                    catch (Exception ex)
                    { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:DATA:Wypisz_rodzaje_dokumentow(" + DataOdczytu + "):" + ex.ToString()); }

                }




                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow:" + pole1);
                if (pole1.Equals(""))
                { pole1 = "!pusta!"; }
                return pole1;
            }
            catch (Exception ex)
            { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_rodzaje_dokumentow:" + ex.ToString()); return "Błąd"; }
        }
        /// <summary>
        /// Returns the distinct group names from s_grupy that match a value in the products column
        /// named by Pole, counting only products with prod_on non-zero. When Tryb is exactly "ZAM"
        /// (case-sensitive), products must also have DOZAM non-zero.
        /// </summary>
        [WebMethod]
        public string ListaGrAsoZam(string user, string g, string idurzadzenia, string Pole, string Tryb)
        {
            if (dokdok.Equals(""))
            { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }

            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrAsoZam") == false)
                { return "Błąd"; }

                // Pole is pasted into the SQL as a column name, so it must be non-empty and
                // contain only letters, digits and '_'. For example, "grupa_1" passes and
                // "grupa-1" is rejected with a log entry and "Błąd". char.IsLetterOrDigit also
                // accepts non-Latin letters such as "ą".
                if (string.IsNullOrEmpty(Pole) || !Pole.All(ch => char.IsLetterOrDigit(ch) || ch == '_'))
                { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eSklepy_ListaGrAsoZam:Pole"); return "Błąd"; }

                string zapytanie = "";

                // A null Tryb throws here, and the catch turns that into "Błąd".
                if (Tryb.Equals("ZAM"))
                {
                    zapytanie = "Select DISTINCT g.nazwa from s_grupy as g inner join produkty as p on g.nazwa=p." + Pole + " WHERE p.prod_on<>0 and p.DOZAM<>0  order by g.nazwa";
                }
                else
                {
                    zapytanie = "Select DISTINCT g.nazwa from s_grupy as g inner join produkty as p on g.nazwa=p." + Pole + " WHERE p.prod_on<>0 order by g.nazwa";
                }

                string[] tab1 = new string[1] { "nazwa" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapytanie, tab1);
            }
            catch (Exception ex)
            { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eSklepy_ListaGrAsoZam:" + ex.ToString()); return "Błąd"; }
        }
        /// <summary>
        /// Returns the short names of active counterparties whose KartotekaKH is 'ko', sorted by
        /// name. The token check here uses the overload without a method name.
        /// </summary>
        [WebMethod]
        public string Wypisz_Odbiorcy_skrot(string user, string g, string idurzadzenia)
        {
            if (dokdok.Equals(""))
            { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }

            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false)
                { return "Błąd"; }

                string zapytanie = "Select [KONH_NAZ_skrot] from KONTRAHENCI WHERE KartotekaKH='ko' and konh_activ<>0 order by KONH_NAZ_skrot";
                string[] tab1 = new string[1] { "KONH_NAZ_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapytanie, tab1);
            }
            catch (Exception ex)
            { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Odbiorcy_KONH_NAZ_skrot:" + ex.ToString()); return "Błąd"; }
        }

        /// <summary>
        /// Same counterparty filter as Wypisz_Odbiorcy_skrot, but it returns full names. Unlike the
        /// other methods in this file, it runs without the dokdok init check.
        /// </summary>
        [WebMethod]
        public string Wypisz_Odbiorcy(string user, string g, string idurzadzenia)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false)
                { return "Błąd"; }

                string zapytanie = "Select [KONH_NAZWA] from KONTRAHENCI WHERE KartotekaKH='ko' and konh_activ<>0 order by KONH_NAZWA";
                string[] tab1 = new string[1] { "KONH_NAZWA" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapytanie, tab1);
            }
            catch (Exception ex)
            { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Odbiorcy:" + ex.ToString()); return "Błąd"; }
        }

        /// <summary>
        /// Returns the names of active counterparties that have at least one KONTRAHENCI_parametry
        /// row with ActMagazyn non-zero.
        /// </summary>
        [WebMethod]
        public string Wypisz_Dostawcy(string user, string g, string idurzadzenia)
        {
            if (dokdok.Equals(""))
            { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }

            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false)
                { return "Błąd"; }

                string zapytanie = "";

                // The "select top 1 1 ... = 1" subquery is NULL when no such parameter row exists.
                // The comparison is then not true, so that counterparty is left out.
                zapytanie = "Select [KONH_NAZWA] from KONTRAHENCI WHERE konh_activ<>0 and (select top 1 1 from [KONTRAHENCI_parametry] where [KONTRAHENCI_parametry].konh_id=[KONTRAHENCI].konh_id and [KONTRAHENCI_parametry].ActMagazyn<>0)=1 order by KONH_NAZWA";

                string[] tab1 = new string[1] { "KONH_NAZWA" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapytanie, tab1);
            }
            catch (Exception ex)
            { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Dostawcy:" + ex.ToString()); return "Błąd"; }
        }
    }
}
