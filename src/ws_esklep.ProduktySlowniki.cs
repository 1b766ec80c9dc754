/*
 * Exposes web methods for a mobile shop client. Each method assembles SQL text from its request
 * parameters and returns a delimited string produced by a pb1 query helper, or a string built from
 * program settings. Most methods first check the caller with pb1.IsTokenOkIU. They pass any table
 * or column name through CzyPoprawnaNazwa before splicing it into SQL, and run quoted values
 * through zmr.ReplaceAmrykany. Caught exceptions are logged with pb1.dologuBłądIU and reported to
 * the client as the literal "Błąd". Wypisz_Produkty_skrot_na_sklepie2 produces product labels that
 * Wypisz_Produkty_skrot_na_sklepie2_odp maps back to short names before delegating to
 * Wypisz_Produkty_skrot_na_sklepie_odp.
 */
using System;
using System.ComponentModel.Design;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace welrotix
{
    public partial class ws_esklep : System.Web.Services.WebService
    {
        /// <summary>
        /// Gate for names that are concatenated into SQL as identifiers, where they cannot be
        /// quoted like values. It returns true only for a non-empty string in which every character
        /// is a letter, a digit or an underscore. For example, "dok_dd" passes, while "dok dd" and
        /// "dok;x" fail. char.IsLetterOrDigit also accepts non-ASCII letters such as Polish
        /// diacritics.
        /// </summary>
        private static bool CzyPoprawnaNazwa(string nazwa)
        {
            // A null or empty name is rejected before the loop, so an empty identifier can never
            // reach the SQL.
            if (string.IsNullOrEmpty(nazwa)) return false;
            foreach (char znak in nazwa)
            {
                if (!char.IsLetterOrDigit(znak) && znak != '_') return false;
            }
            return true;
        }

        /// <summary>
        /// Returns, per active returnable product, the quantity in TablZWR documents for one day
        /// (ilosc) and a ceiling (iloscmax). The ceiling is the quantity delivered in TablDST minus
        /// the quantity returned in TablZWR over a date window. NazwaZadania picks which quantity
        /// column ilosc sums. tryb decides whether products with no returns are listed. Rows are
        /// serialized by pb1.SQL_SelectStr_pusta with "#" and "!@$!" as separators.
        /// </summary>
        [WebMethod]
        public string mk_Zwroty_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb,
            string TablDST,string TablZWR, 
            string NazwaZadania)
        {
            string odp;

            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zwroty_Lista_pozycje"))
                {
                    return "Błąd";
                }
                // Both table names are spliced raw, and also with the "_zawart" suffix, so they
                // are validated before any SQL is built. A failure returns the same "Błąd" as a
                // bad token.
                if (!CzyPoprawnaNazwa(TablDST) || !CzyPoprawnaNazwa(TablZWR))
                {
                    return "Błąd";
                }
                // txtilosc is the expression summed for the ilosc column. It starts as pole_zwr,
                // and the task names below replace it with a specific column or an expression. Any
                // other NazwaZadania keeps pole_zwr.
                string txtilosc = pole_zwr;
                switch (NazwaZadania)
                {
                    case "DEGUSTACJE":
                        txtilosc = "Zddout_ilosc_degustacje";
                        break;
                    case "ZWROT JAKOŚCIOWY WYBRAKÓW":
                        txtilosc = "Zddout_ilosc_wybraki";
                        break;
                    case "NADWYŻKI W DOSTAWIE":
                        // Surplus counts only negative shortage values, flipped to positive. For
                        // example, -3 becomes 3 and 2 becomes 0.
                        txtilosc = "(case when Zddout_ilosc_braki<0 then -Zddout_ilosc_braki else 0 end)";
                        break;
                    case "BRAKI W DOSTAWIE":
                        // Shortage keeps only positive values. For example, 2 stays 2 and -3
                        // becomes 0.
                        txtilosc = "(case when Zddout_ilosc_braki>0 then Zddout_ilosc_braki else 0 end)";
                        break;
                }

                string SQL = "";


                int dnii = 0;
                // dnii is a day offset from today that shifts every date window below. With 0, the
                // windows end today. With -1, they end yesterday.
                dnii = zmr.varlong(dni);

                string sqlgrupa = "";
                // An empty grupaPr means no production-group filter. Otherwise the group id is
                // looked up by Grupa_w_Zam, and isnull(...,0) makes an unknown group compare
                // against id 0 instead of null. A null grupaPr throws here and ends in the catch
                // block.
                if (!grupaPr.Equals(""))
                {
                    sqlgrupa = string.Format(@"
                        and p.ID_GRPROD = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{0}'), 0)", zmr.ReplaceAmrykany(grupaPr));
                }

                // sqlkonh_id is inserted unquoted into the "konh_id={n}" conditions, so it is used
                // as SQL text rather than as a quoted value.
                string sqlkonh_id = zmi.Get_KONH_ID(user, g, idurzadzenia, pb1, sklep_skrot);

                string TrescWarunek = "";

                // When pb1.NIP matches either of these two values, the ceiling uses a window from
                // the first day of the current month and the extra filter below. Every other case
                // uses a 14-day window.
                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                {
                    string zbiorczy = "";
                    // ToUpper makes the match case-insensitive. Only for DOK_DD are delivery
                    // documents restricted to those with zbiorczy_id=0 and id_korfak=0.
                    if (TablDST.ToUpper().Equals("DOK_DD"))
                    {
                        zbiorczy = " and zbiorczy_id=0  and id_korfak=0";
                    }
                    // Delivered minus returned for product p. In this branch, {6} is the
                    // contractor id, {5} the date condition, {4} always empty and {7} the DOK_DD
                    // filter. Indexes 0 to 3 fill positions in the array but are not referenced
                    // here.
                    string trescSQL = @"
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
                      ";



                    // Array positions must match the placeholder numbers in the template. Index 5
                    // starts on the first of the current month. For example, on the 17th,
                    // AddDays(-17+1) lands on the 1st, and the window ends at today plus dnii.
                    // Index 1, the 24-day window, is computed but this template does not reference
                    // it.
                    string[] parametryStringowe =
                    {
                    zmr.ReplaceAmrykany( sklep_skrot),
                    zmr.Dat( user,  g,  idurzadzenia,  System.DateTime.Today.AddDays(dnii-24),"Dz.ddout_data_wyst",System.DateTime.Today.AddDays(dnii)),
                    "",
                    "",
                    "",
                    zmr.Dat( user,  g,  idurzadzenia,  System.DateTime.Today.AddDays(-System.DateTime.Today.Day+1),"Dz.ddout_data_wyst",System.DateTime.Today.AddDays(dnii)),
                    sqlkonh_id,
                    zbiorczy,
                    };
                    // The string[] binds directly to the params object[] of string.Format, so
                    // element i fills placeholder {i}.
                    TrescWarunek = string.Format(trescSQL, parametryStringowe);
                }
                else
                {
                    // Same delivered-minus-returned expression, but the date condition is {1} and
                    // the contractor id is {5}. It has no DOK_DD filter.
                    string trescSQL = @"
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
                    ";
                    // Index 1 is a 14-day window. With dnii=0 it spans today-14 to today, and with
                    // dnii=-1 it spans today-15 to today-1. Index 5 carries sqlkonh_id into the
                    // template.
                    string[] parametryStringowe =
                    {
                    zmr.ReplaceAmrykany( sklep_skrot),
                    zmr.Dat( user,  g,  idurzadzenia,  System.DateTime.Today.AddDays(dnii-14),"Dz.ddout_data_wyst",System.DateTime.Today.AddDays(dnii)),
                    "",
                    "",
                    "",
                    sqlkonh_id,
                    };
                    TrescWarunek = string.Format(trescSQL, parametryStringowe);
                }

                // ilosc sums txtilosc over TablZWR documents dated on the single day today+dnii,
                // for the contractor found by short name. iloscmax is the TrescWarunek expression.
                // Products must have prod_on, ACT_mobile_sklep and act_zwr all nonzero. "where
                // 1=1" lets later clauses start with "and".
                string trescSQL2 = @"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select sum(" + txtilosc + @") from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                         ),0) as ilosc
                        ,{5} as iloscmax
                        from produkty as p where 1=1
                            and prod_on <> 0 and ACT_mobile_sklep<> 0 and act_zwr<>0";
                // TrescWarunek is passed as an argument, not as part of the template, so
                // string.Format inserts it literally and does not parse braces inside it. txtilosc
                // and the table names are in the template itself and must not contain braces.
                string[] parametryStringowe2 =
               {
                    zmr.ReplaceAmrykany( sklep_skrot),
                    zmr.Dat( user,  g,  idurzadzenia,  System.DateTime.Today.AddDays(dnii),"Dz.ddout_data_wyst",System.DateTime.Today.AddDays(dnii)),
                    "",
                    "",
                    "",
                    TrescWarunek,
                   
                    };



                SQL = string.Format(trescSQL2, parametryStringowe2);

                // The comparison is case-insensitive through ToLower. Any tryb other than "całość"
                // keeps only products whose ilosc for that day is nonzero, by repeating the ilosc
                // subquery as a condition. A null tryb throws and returns "Błąd".
                if (!tryb.ToLower().Equals("całość"))
                {
                    string trescSQL3 = @"
                        and (
                        isnull((select sum(" + txtilosc + @") from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                         ),0) <>0
                        )";

                    SQL = SQL + string.Format(trescSQL3, zmr.ReplaceAmrykany(sklep_skrot),
                        zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dnii), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(dnii))
                    );
                }
                // The group filter must follow all WHERE conditions and come before ORDER BY,
                // which is appended last.
                SQL = SQL + sqlgrupa;
                SQL = SQL + string.Format(@"
                        order by p.prod_numer_id");

                // This list sets the field order in the output. It differs from the SELECT order
                // because ilosc comes before prod_nazwa_id.
                string[] Katrybuty = { "prod_id", "prod_naz_skrot", "ilosc","prod_nazwa_id","iloscmax" };
                odp = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, SQL, Katrybuty, "#", "!@$!");


            }
            catch (Exception e)
            {
                // The full exception text goes to the log. The client only receives "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Zwroty_Lista_pozycje:" + e.ToString());
                odp = "Błąd";
            }
            return odp;
        }

        /// <summary>
        /// Receives a label in the form "prod_Nazwa_id/prod_naz_skrot/", as listed by
        /// Wypisz_Produkty_skrot_na_sklepie2, and finds the product whose concatenation equals it.
        /// For example, id "123" and short name "BUL" give the label "123/BUL/". The first returned
        /// short name is then passed on. This method has no token check or try block of its own,
        /// and the delegate performs the token check.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie2_odp(string user, string g, string idurzadzenia, string sklep_skrot, string prod_skrot2, string TablZWR)
        {
            string SQL = "";
            SQL = string.Format(@"SELECT 
                        p.prod_naz_skrot FROM produkty as p  
                    where p.prod_Nazwa_id + '/' + p.prod_naz_skrot+'/'='{0}' 
                 ",
                zmr.ReplaceAmrykany(prod_skrot2));
            string[] Katrybutx_kon1 = { "prod_Naz_skrot" };
            string[] dwdfwfd_kon1 = pb1.SQL_Select(user, g, idurzadzenia, SQL, Katrybutx_kon1);

            string odp;
            string prod_skrot = dwdfwfd_kon1[0];

            odp = Wypisz_Produkty_skrot_na_sklepie_odp(user, g, idurzadzenia, sklep_skrot, prod_skrot, TablZWR);
            // An empty result from the delegate becomes the "!pusta!" marker. "Błąd" and normal
            // results pass through unchanged.
            if (odp.Equals("")) odp = "!pusta!";

            return odp;

        }



        /// <summary>
        /// Builds a one-row card for one product in one shop. The text-labelled fields cover
        /// yesterday's orders, yesterday's sales, yesterday's returns, today's orders, today's
        /// sales, the time of the last sales record, and current stock. Sales expressions s1, s2
        /// and s3 are built first, from one or several databases, and then spliced into the main
        /// query.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie_odp(string user, string g, string idurzadzenia, string sklep_skrot, string prod_skrot, string TablZWR)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_skrot_na_sklepie_odp"))
                {
                    return "Błąd";
                }
                // TablZWR is spliced as a bracketed table name, both alone and with "_zawart", so
                // it is validated first.
                if (!CzyPoprawnaNazwa(TablZWR))
                {
                    return "Błąd";
                }
                string s1 = "";
                string s2 = "";
                string s3 = "";
                // A non-empty value of this setting is a ";"-separated list of database names.
                // Sales are then read from dok_par in each of those databases instead of locally.
                string usestabl_sklepy = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "sklepywosobnejbazie");
                if (!usestabl_sklepy.Equals(""))
                {
                    string[] lv = usestabl_sklepy.Split(new string[] { ";" }, StringSplitOptions.None);

                    s1 = "replace(cast((0";
                    s2 = "replace(cast((0";
                    s3 = "''";
                    for (int i = 0; i < lv.Count(); i++)
                    {
                        // s1 counts yesterday, because ddout_data_wyst+1 falls on today. The
                        // remote shop is matched to the local one by konh_kod, and the remote
                        // product by prod_naz_skrot, since ids can differ between databases.
                        s1 = s1 + string.Format(@"+isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst + 1) = year(getdate()) and month(dz.ddout_data_wyst + 1) = month(getdate())  and day(dz.ddout_data_wyst + 1) = day(getdate())
                                      and p.prod_naz_skrot = p2.prod_naz_skrot) ,0)", zmr.ReplaceAmrykany(sklep_skrot), lv[i]);
                        // s2 is the same sum for documents dated today.
                        s2 = s2 + string.Format(@"+isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst ) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst ) = day(getdate())
                                      and p.prod_naz_skrot = p2.prod_naz_skrot) ,0)", zmr.ReplaceAmrykany(sklep_skrot), lv[i]);
                        // s3 takes the latest zdata_operacji as text per database, or '-' when
                        // there is none. Because these are strings, "+" concatenates them, so with
                        // two databases both timestamps appear side by side.
                        s3 = s3 + string.Format(@"+isnull((select top 1 cast(dzz.zdata_operacji as nvarchar)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                     where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst) = day(getdate())
                                      and p.prod_naz_skrot = p2.prod_naz_skrot
                                      order by dzz.zdata_operacji desc) ,'-')", zmr.ReplaceAmrykany(sklep_skrot), lv[i]);
                    }
                    s1 = s1 + ")  as nvarchar), '.000000', '')";
                    s2 = s2 + ")  as nvarchar), '.000000', '')";
                    s3 = s3 + "+''";
                }
                else
                {
                    // In single-database mode each expression is a self-contained isnull(...,'-'),
                    // matched by prod_id and by id_sklepu against the local kontrahenci. A product
                    // with no documents shows '-' instead of a number.
                    s1 = string.Format(@"isnull((select replace(cast(round(sum(dzz.zddout_ilosc), 3) as nvarchar), '.000000', '')
                                    from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst + 1) = year(getdate()) and month(dz.ddout_data_wyst + 1) = month(getdate())  and day(dz.ddout_data_wyst + 1) = day(getdate())
                                      and dzz.prod_id = p.prod_id) ,'-')", zmr.ReplaceAmrykany(sklep_skrot));
                    s2 = string.Format(@"isnull((select replace(cast(round(sum(dzz.zddout_ilosc), 3) as nvarchar), '.000000', '')
                                    from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst ) = year(getdate()) and month(dz.ddout_data_wyst ) = month(getdate())  and day(dz.ddout_data_wyst ) = day(getdate())
                                      and dzz.prod_id = p.prod_id) ,'-')", zmr.ReplaceAmrykany(sklep_skrot));
                    s3 = string.Format(@"isnull((select top 1 cast(dzz.zdata_operacji as nvarchar)
                                     from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                     inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                     where s.[konh_naz_skrot] = '{0}'
                                       and year(dz.ddout_data_wyst) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst) = day(getdate())
                                       and dzz.prod_id = p.prod_id
                                     order by dzz.zdata_operacji desc) ,'-')", zmr.ReplaceAmrykany(sklep_skrot));
                }

                string SQL;
                // The query is built in pieces so that the optional ZRODLO_IMPORTU filter can be
                // inserted inside each order subquery before its closing ") ,'-')". Pole2 sums
                // ilosc1 to ilosc8 of orders dated yesterday.
                SQL = string.Format(@"SELECT 
                        'Nazwa:'+p.prod_nazwa_id  as Pole1
                        ,'Wczorajsze zamówienie:'+isnull((select replace(cast(round(sum(dzz.ilosc1+dzz.ilosc2+dzz.ilosc3+dzz.ilosc4+dzz.ilosc5+dzz.ilosc6+dzz.ilosc7+dzz.ilosc8),3) as nvarchar),'.000000','')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    inner join kontrahenci as s on dz.konh_id = s.konh_id 
                                    where s.[konh_naz_skrot] = '{0}' 
                                      and year(dz.data+1)=year(getdate()) and month(dz.data+1)=month(getdate())  and day(dz.data+1)=day(getdate())
                                      and dzz.prod_id=p.prod_id
                   ",
                zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(prod_skrot
                   ));


                string ZRODLO_IMPORTU3 = "eSklep." + user + "." + g + "'";
                // When setting psp1175 is "1", both order subqueries count only rows whose
                // ZRODLO_IMPORTU equals the string built from user and g.
                string tylkoZamowieniaUrzadzenia = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1175");
                if (tylkoZamowieniaUrzadzenia.Equals("1"))
                {
                    SQL += " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(ZRODLO_IMPORTU3) + "'";
                }
                // Closes the Pole2 subquery and names the column. It must follow the optional
                // filter above.
                SQL += string.Format(@") ,'-') as Pole2");

                SQL += string.Format(@"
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
                                      and dzz.prod_id=p.prod_id
                      ",
                                    zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(prod_skrot
                                       ),
                                    s1, s2, s3
                                       );
                // Each order subquery has its own WHERE, so the same filter has to be appended
                // again for today's orders.
                if (tylkoZamowieniaUrzadzenia.Equals("1"))
                {
                    SQL += " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(ZRODLO_IMPORTU3) + "'";
                }
                // {3} is s2, today's sales, and {4} is s3, the last sales time. Pole9 sums
                // ILOSC_RAZEM from STANY_MAGAZYNOWE for the shop. The outer WHERE picks the single
                // product by short name {1}.
                SQL += string.Format(@") ,'-') as Pole6
                        ,'Sprzedano dziś:'  +{3} as Pole7
                        ,'Godzina aktualizacji sprzedaży:'  +{4} as Pole8
                        ,'Stan na sklepie:'+isnull((select replace(cast(round(sum(SM.ILOSC_RAZEM),3) as nvarchar) ,'.000000','')
                                    from  [STANY_MAGAZYNOWE] as SM  
                                    inner join kontrahenci as s on sm.id_sklepu = s.konh_id 
                                    where s.[konh_naz_skrot] = '{0}' 
                                      and sm.prod_id=p.prod_id) ,'-') as Pole9
                        FROM produkty as p 
                        where P.[PROD_naz_skrot] = '{1}'
                 ",
                zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(prod_skrot
                   ),
                s1, s2, s3
                   );



                // Only these columns reach the output, in this order.
                string[] atrybuty_do_elementu ={
                    "Pole1"
                   ,"Pole2"
                   ,"Pole3"
                   ,"Pole4"
                   ,"Pole6"
                   ,"Pole7"
                   ,"Pole8"
                   ,"Pole9"
                                           };
                string odp = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQL, atrybuty_do_elementu);

                return odp;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Produkty_skrot_na_sklepie_odp:" + e.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Lists short names of products with prod_on and act_sale_sklep nonzero, in prod_numer_id
        /// order. The template has no placeholder, so the result does not depend on sklep_skrot.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_skrot_na_sklepie"))
                {
                    return "Błąd";
                }
                string SQL;
                SQL = string.Format(@"SELECT 
                        p.prod_naz_skrot FROM produkty as p  
                    where prod_on<>0 and act_sale_sklep<>0 
                 order by p.prod_numer_id",
                zmr.ReplaceAmrykany(sklep_skrot));
                string[] Katrybutx_kon1 = { "prod_Naz_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQL, Katrybutx_kon1);
            }

            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Produkty_skrot_na_sklepie:" + e.ToString());

                return "Błąd";
            }
        }
               

        /// <summary>
        /// Lists labels "prod_Nazwa_id/prod_naz_skrot/" for products with act_sale nonzero. The
        /// format must match the concatenation that Wypisz_Produkty_skrot_na_sklepie2_odp compares
        /// against. The alias keeps the column name the helper reads.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie2(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_skrot_na_sklepie2"))
                {
                    return "Błąd";
                }
                string SQL;
                SQL = string.Format(@"SELECT 
                        p.prod_Nazwa_id + '/' + p.prod_naz_skrot+'/' as prod_naz_skrot FROM produkty as p  
                    where prod_on<>0 and act_sale<>0 
                 order by p.prod_numer_id",
                zmr.ReplaceAmrykany(sklep_skrot));
                string[] Katrybutx_kon1 = { "prod_Naz_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQL, Katrybutx_kon1);
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Produkty_skrot_na_sklepie2:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns the route list. A non-empty psp1027 is returned unchanged. Otherwise the numbers
        /// 1 to N are each followed by "#", with N taken from Set_Ilość_Kursów. This method has no
        /// token check.
        /// </summary>
        [WebMethod]
        public string Wypisz_kursy(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                string us_se_ilk_kursow = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1027");
                if (us_se_ilk_kursow.Equals(""))
                {
                    string s00 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Set_Ilość_Kursów");
                    int s01 = zmr.varlong(s00);
                    // N is raised to at least 1. For example, 3 gives "1#2#3#", while 0 or a
                    // negative value gives "1#".
                    if (s01 < 1) s01 = 1;
                    us_se_ilk_kursow = "";

                    for (int i = 1; i <= s01; i++)
                    {

                        us_se_ilk_kursow = us_se_ilk_kursow + i.ToString() + "#";
                    }
                }
                return us_se_ilk_kursow;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eWypisz_kursy:" + e.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Returns the "#"-separated task names offered to the device. A non-empty psp1037 replaces
        /// the default list entirely. Admin and holiday-order entries are appended in either case.
        /// Several default names match the NazwaZadania cases handled in mk_Zwroty_Lista_pozycje.
        /// </summary>
        [WebMethod]
        public string Wypisz_rodzaje_dokumentow(string user, string g, string idurzadzenia, string mag)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow"))
                {
                    return "Błąd";
                }
                string us_se_NAZWAZADANIA = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1037");
                if (us_se_NAZWAZADANIA.Equals(""))
                {

                    us_se_NAZWAZADANIA = us_se_NAZWAZADANIA + "DOSTAWA";

                    if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp856").Equals(""))
                    {
                        us_se_NAZWAZADANIA = us_se_NAZWAZADANIA + "#NADWYŻKI W DOSTAWIE";
                        us_se_NAZWAZADANIA = us_se_NAZWAZADANIA + "#BRAKI W DOSTAWIE";

                    }
                    else
                    {
                        us_se_NAZWAZADANIA = us_se_NAZWAZADANIA + "#NADWYŻKI W DOSTAWIE NA GRUPY";
                        us_se_NAZWAZADANIA = us_se_NAZWAZADANIA + "#BRAKI W DOSTAWIE NA GRUPY";
                    }


                    us_se_NAZWAZADANIA = us_se_NAZWAZADANIA + "#PRZERZUT NA INNY SKLEP";
                    // A non-empty value of this setting replaces the two general order entries
                    // with the bakery and confectionery variants.
                    if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Importzamówieńzposwrozbiciunagrupyprodukcyjne").Equals(""))
                    {

                        us_se_NAZWAZADANIA = us_se_NAZWAZADANIA + "#ZAMÓWIENIA";
                        us_se_NAZWAZADANIA = us_se_NAZWAZADANIA + "#ZAMÓWIENIA WG DATY";
                    }
                    else
                    {
                        us_se_NAZWAZADANIA = us_se_NAZWAZADANIA + "#ZAMÓWIENIA PIEKARNIA";
                        us_se_NAZWAZADANIA = us_se_NAZWAZADANIA + "#ZAMÓWIENIA CUKIERNIA";
                    }
                        us_se_NAZWAZADANIA = us_se_NAZWAZADANIA + "#ZAMÓWIENIA NA TORTY";

                    if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp856").Equals(""))
                    {

                        us_se_NAZWAZADANIA = us_se_NAZWAZADANIA + "#ZWROTY";
                    }
                    else
                    {
                        us_se_NAZWAZADANIA = us_se_NAZWAZADANIA + "#ZWROTY PIEKARNIA";
                        us_se_NAZWAZADANIA = us_se_NAZWAZADANIA + "#ZWROTY CUKIERNIA";
                    }


                        us_se_NAZWAZADANIA = us_se_NAZWAZADANIA + "#ZWROT JAKOŚCIOWY WYBRAKÓW";
                        us_se_NAZWAZADANIA = us_se_NAZWAZADANIA + "#INWENTARYZACJA";

                        us_se_NAZWAZADANIA = us_se_NAZWAZADANIA + "#HISTORIA ZAMÓWIEŃ";
                    us_se_NAZWAZADANIA = us_se_NAZWAZADANIA + "#ASORTYMENT WG PRODUKCJI NA DNI";
                    us_se_NAZWAZADANIA = us_se_NAZWAZADANIA + "#ROZLICZENIE DZIENNE UTARGU";
                        us_se_NAZWAZADANIA = us_se_NAZWAZADANIA + "#WYŚLIJ SKAN";
                }


                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow:" + us_se_NAZWAZADANIA);


                // The match is case-insensitive through ToUpper. Any user name containing "{ADM}"
                // also gets the version-update entry, including when psp1037 supplied the list.
                if (user.ToUpper().Contains("{ADM}")) {

                    us_se_NAZWAZADANIA = us_se_NAZWAZADANIA + "#AKTUALIZACJA WERSJI";
                }


                string ust_zam_s = zms.SYS_Setup_zm_Progr_READ(user, g, idurzadzenia, "Data_zamówienia_świątecznego_YYYY_MM_DD");
                // The returned text carries the setting name followed by "=". That prefix is
                // removed so only the date remains, and an empty result means no holiday entries.
                ust_zam_s = ust_zam_s.Replace("Data_zamówienia_świątecznego_YYYY_MM_DD=", "");
                if (ust_zam_s != "")
                {

                    try
                    {
                        // The format must be exactly yyyy-MM-dd under the invariant culture. A
                        // malformed value throws into the inner catch, which logs it and leaves
                        // the list without holiday entries instead of failing the whole call.
                        System.DateTime dtResult = DateTime.ParseExact(ust_zam_s, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                        // Holiday entries appear only while the configured date is today or later.
                        // From the next day on they are no longer offered.
                        if (dtResult.Date >= System.DateTime.Now.Date)
                        {
                           string ust_zam_s1 = zms.SYS_Setup_zm_Progr_READ(user, g, idurzadzenia, "Data_zamówienia_świątecznego_YYYY_MM_DD_DNI1");
                            ust_zam_s1 = ust_zam_s1.Replace("Data_zamówienia_świątecznego_YYYY_MM_DD_DNI1=", "");
                            if (ust_zam_s1 != "")
                            {
                                us_se_NAZWAZADANIA = us_se_NAZWAZADANIA + "#ZAMÓWIENIE ŚWIĄTECZNE " + ust_zam_s1;
                            }

                        }

                        // The same date check gates the second holiday entry. Each entry is added
                        // only when its own setting is non-empty.
                        if (dtResult.Date >= System.DateTime.Now.Date)
                        {
                            string ust_zam_s2 = zms.SYS_Setup_zm_Progr_READ(user, g, idurzadzenia, "Data_zamówienia_świątecznego_YYYY_MM_DD_DNI2");
                            ust_zam_s2 = ust_zam_s2.Replace("Data_zamówienia_świątecznego_YYYY_MM_DD_DNI2=", "");
                            if (ust_zam_s2 != "")
                            {
                                us_se_NAZWAZADANIA = us_se_NAZWAZADANIA + "#ZAMÓWIENIE ŚWIĄTECZNE " + ust_zam_s2;
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:DATA:Wypisz_rodzaje_dokumentow(" + ust_zam_s + "):" + e.ToString());
                        //ignore DATA


                    }

                }

                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow:" + us_se_NAZWAZADANIA);
                if (us_se_NAZWAZADANIA.Equals("")) us_se_NAZWAZADANIA = "!pusta!";

                return us_se_NAZWAZADANIA;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_rodzaje_dokumentow:" + e.ToString());
                return "Błąd";
            }
        }



        /// <summary>
        /// Returns distinct s_grupy names that occur in the products column named by Pole, for
        /// products with prod_on nonzero. Pole is spliced after "p." as a column name, so it must
        /// pass CzyPoprawnaNazwa.
        /// </summary>
        [WebMethod]
        public string ListaGrAsoZam(string user, string g, string idurzadzenia, string Pole, string Tryb)
        {

            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrAsoZam"))
                {
                    return "Błąd";
                }
                if (!CzyPoprawnaNazwa(Pole))
                {
                    return "Błąd";
                }
                string SQL = "";

                // The match is case-sensitive. Only Tryb "ZAM" adds the DOZAM<>0 condition, and
                // every other value lists groups of all active products.
                if (Tryb.Equals("ZAM"))
                {

                    SQL = @"Select DISTINCT g.nazwa from s_grupy as g inner join produkty as p on g.nazwa=p." + Pole + @" WHERE p.prod_on<>0 and p.DOZAM<>0  order by g.nazwa";
                }
                else
                {
                    SQL = @"Select DISTINCT g.nazwa from s_grupy as g inner join produkty as p on g.nazwa=p." + Pole + @" WHERE p.prod_on<>0 order by g.nazwa";
                }



                string[] Katrybuty = { "nazwa" };

                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQL, Katrybuty);
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:ListaGrAsoZam:" + e.ToString());
                return "Błąd";
            }
        }


    }
}
