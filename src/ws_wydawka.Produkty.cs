/*
 * Two web methods return product lists built from document tables for one day:
 * Wypisz_Produkty_dla_mpp returns short names, ids and summed quantities from production
 * documents, and Wypisz_Produkty_dla_kier returns only short names of products that were ordered,
 * not fully issued, or simply active. Both follow the same path. They check the token with
 * pb1.IsTokenOkIU and parse the day. They read the assortment settings through the SYS_*_s_waga
 * helpers and zms (asortment group, production group, kind, the act_Ewydawka switch and the
 * pma176/pma177 production-group restriction). They then build SQL text by string.Format and
 * concatenation and hand it to a pb1 select helper that serialises the rows into one string. A
 * rejected token or any exception yields the string "Błąd", and exceptions are logged first.
 * SufiksKolumny checks the kurs value before it is spliced into column names.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Script.Services;


using System.Web.Script.Serialization;

namespace welrotix
{
    public partial class ws_wydawka : System.Web.Services.WebService
    {
        /// <summary>
        /// Returns, for one day, production shift and production group, each active product's short
        /// name and id with three summed quantities, serialised by pb1.SQL_SelectStr_pusta. tryb
        /// narrows the rows: "przyjete" keeps products with nonzero quantity or defects in dok_prp,
        /// "przyjetezlecone" also keeps products with a nonzero quantity in dok_pro, and any other
        /// value keeps every product passing the assortment filters, which default to kind 'P'.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_dla_mpp(string user, string g, string idurzadzenia, string zmianaprodukcyjna, string tryb,
                                             string dzienYYYYMMDD, string tryb2,
                                             string grupa_produkcyjna, string magazynMPP, string magazynZLEC)
        {
            try
            {
                // The token check runs before any other work; on failure the method returns "Błąd"
                // without logging, the same answer a caller gets for an exception.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_dla_mpp"))
                {
                    return "Błąd";
                }
                // ParseExact with the invariant culture accepts only a four-digit year, month and
                // day separated by dashes; any other text throws FormatException, which the catch
                // below turns into "Błąd".
                DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                string warunekAso = "";
                string warunekAsoDlaKontr = "";
                string Aso = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                if (!Aso.Equals(""))
                {
                    // A value without an apostrophe is taken as one literal and wrapped in quotes,
                    // so ABC becomes 'ABC'; a value that already contains apostrophes is inserted
                    // as given, which lets the setting hold a pre-quoted list such as 'A','B' for
                    // the IN clause.
                    if (!Aso.Contains("'"))
                        Aso = "'" + Aso + "'";
                    warunekAso = warunekAso + " and p.grupa6 in (" + Aso + ")";
                    warunekAsoDlaKontr = warunekAsoDlaKontr + " and p.grupa6 in (" + Aso + ")";
                }
                string GrProd = SYS_GrupaProd_s_waga(user, g, idurzadzenia);
                if (!GrProd.Equals(""))
                {
                    if (!GrProd.Contains("'"))
                        GrProd = "'" + GrProd + "'";
                    warunekAso = warunekAso + " and (select top 1 1 from S_Grupy_Produkcyjne as pp where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + GrProd + "))=1";
                    warunekAsoDlaKontr = warunekAsoDlaKontr + " and (select top 1 1 from S_Grupy_Produkcyjne as pp where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + GrProd + "))=1";
                }
                string s;
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                {
                    warunekAso = warunekAso + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                    warunekAsoDlaKontr = warunekAsoDlaKontr + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                    string RodzajDlaProdukcji = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!RodzajDlaProdukcji.Equals(""))
                    {
                        if (!RodzajDlaProdukcji.Contains("'"))
                            RodzajDlaProdukcji = "'" + RodzajDlaProdukcji + "'";
                        warunekAso = warunekAso + " and p.rodzaj in(" + RodzajDlaProdukcji + ")";
                        warunekAsoDlaKontr = warunekAsoDlaKontr + " and p.rodzaj in(" + RodzajDlaProdukcji + ")";
                    }
                }
                else
                {
                    string RodzajDlaProdukcji = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!RodzajDlaProdukcji.Equals(""))
                    {
                        if (!RodzajDlaProdukcji.Contains("'"))
                            RodzajDlaProdukcji = "'" + RodzajDlaProdukcji + "'";
                        warunekAso = warunekAso + " and p.rodzaj in(" + RodzajDlaProdukcji + ")";
                        warunekAsoDlaKontr = warunekAsoDlaKontr + " and p.rodzaj in(" + RodzajDlaProdukcji + ")";
                    }
                }
                //      jezeli jest grupa produkty ograniczona wzlozenie danego urzadzenia pobierz id grupy i wsadz do where and ID_GRPROD = ...
                string GRPRODDlaProdukcji = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                // The pma177 value is read once here and reused by the outer production-group
                // filter further down, where "1" also lets products of kind 'T' through the group
                // restriction.
                s = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");

                if (!GRPRODDlaProdukcji.Equals(""))
                {
                    // SYS_GrProdID turns the configured pma176 group name into an id that is
                    // spliced into the SQL without quotes.
                    string GRPRODID = zms.SYS_GrProdID(user, g, idurzadzenia, GRPRODDlaProdukcji);
                    if (s.Equals("1"))
                    {
                        warunekAso = warunekAso + " and (p.id_grprod=" + GRPRODID + "   or p.rodzaj='T')";
                        warunekAsoDlaKontr = warunekAsoDlaKontr + " and (p.id_grprod=" + GRPRODID + "   or p.rodzaj='T')";
                    }
                    else
                    {
                        warunekAso = warunekAso + " and (p.id_grprod=" + GRPRODID + "   )";
                        warunekAsoDlaKontr = warunekAsoDlaKontr + " and (p.id_grprod=" + GRPRODID + "   )";
                    }
                }
                // The requested mode is logged before the query is built, so the log shows it even
                // when building or running the query fails.
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_Produkty_dla_mpp:tryb:" + tryb);
                string query = "";
                // Placeholders: {0} is the production group name, {1} is the date condition from
                // zmr.Dat on d.ddout_data_wyst, prefixed with " and ", {2} is the shift number,
                // {3} is the MPP warehouse name and {5} is the ZLEC warehouse name; each text
                // argument passes through zmr.ReplaceAmrykany before it lands inside quotes.
                // ilempp and ilewybraki sum dok_prp at the MPP warehouse, and ilezlecone sums
                // dok_pro at the ZLEC warehouse. Names resolve to ids through isnull(...,0), so an
                // unknown name matches only rows carrying id 0. SUM over no rows is NULL, so a
                // quantity column can come back empty rather than 0.
                query = string.Format(@"SELECT 
                            p." + pb1.Pskr() + @" as prod_naz_skrot 
                        ,p.prod_nazwa_id 
                        ,(select sum(zddout_ilosc) from dok_prp as d inner join dok_prp_zawart as dz on d.ddout_id=dz.ddout_id where 
                              Nr_zm_prod='{2}'  and dz.prod_id=p.prod_id
                          and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{3}'),0) 
                          and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{4}'),0)  
                          and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{0}'),0) 
                        {1}
                         ) as ilempp
                        ,(select sum(zddout_ilosc_wybraki) from dok_prp  as d inner join dok_prp_zawart as dz on d.ddout_id=dz.ddout_id where 
                              Nr_zm_prod='{2}' and dz.prod_id=p.prod_id
                          and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{3}'),0) 
                          and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{4}'),0)  
                          and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{0}'),0) 
                        {1}
                         ) as ilewybraki
                        ,(select sum(zddout_ilosc) from dok_pro  as d inner join dok_pro_zawart as dz on d.ddout_id=dz.ddout_id where 
                              Nr_zm_prod='{2}'  and dz.prod_id=p.prod_id
                          and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{5}'),0) 
                          and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{4}'),0)  
                          and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{0}'),0) 
                        {1}
                         ) as ilezlecone
                        FROM produkty as p  
                        where prod_on<>0 
                     ",
                            zmr.ReplaceAmrykany(grupa_produkcyjna)
                            , " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "d.ddout_data_wyst", dzien.Date)
                            , zmr.ReplaceAmrykany(zmianaprodukcyjna)
                            , zmr.ReplaceAmrykany(magazynMPP)
                            , ""
                            , zmr.ReplaceAmrykany(magazynZLEC));
                // The first two sums are repeated as a WHERE condition. Because a NULL sum
                // compared with <>0 is not true, products without matching dok_prp rows are
                // dropped. Example: ilempp 0 and ilewybraki 3 keeps the product; both NULL drops
                // it.
                if (tryb.Equals("przyjete"))
                {

                    query += string.Format(@" and ( (select sum(zddout_ilosc) from dok_prp as d inner join dok_prp_zawart as dz on d.ddout_id=dz.ddout_id where 
                              Nr_zm_prod='{2}'  and dz.prod_id=p.prod_id
                          and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{3}'),0) 
                          and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{4}'),0)  
                          and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{0}'),0) 
                        {1}
                         ) <>0 
                        or 
                        (select sum(zddout_ilosc_wybraki) from dok_prp  as d inner join dok_prp_zawart as dz on d.ddout_id=dz.ddout_id where 
                              Nr_zm_prod='{2}' and dz.prod_id=p.prod_id
                          and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{3}'),0) 
                          and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{4}'),0)  
                          and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{0}'),0) 
                        {1}
                         ) <>0)
                     ",
                                zmr.ReplaceAmrykany(grupa_produkcyjna)
                                , " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "d.ddout_data_wyst", dzien.Date)
                                , zmr.ReplaceAmrykany(zmianaprodukcyjna)
                                , zmr.ReplaceAmrykany(magazynMPP)
                                , ""
                                , zmr.ReplaceAmrykany(magazynZLEC));
                }
                else if (tryb.Equals("przyjetezlecone"))
                {

                    // Same test as "przyjete" with the dok_pro sum at the ZLEC warehouse added as
                    // a third alternative, so a product with only ordered quantity, e.g.
                    // ilezlecone 5, is kept as well.
                    query += string.Format(@" and ((select sum(zddout_ilosc) from dok_prp as d inner join dok_prp_zawart as dz on d.ddout_id=dz.ddout_id where 
                              Nr_zm_prod='{2}'  and dz.prod_id=p.prod_id
                          and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{3}'),0) 
                          and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{4}'),0)  
                          and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{0}'),0) 
                        {1}
                         ) <>0 
                        or 
                        (select sum(zddout_ilosc_wybraki) from dok_prp  as d inner join dok_prp_zawart as dz on d.ddout_id=dz.ddout_id where 
                              Nr_zm_prod='{2}' and dz.prod_id=p.prod_id
                          and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{3}'),0) 
                          and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{4}'),0)  
                          and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{0}'),0) 
                        {1}
                         ) <>0
                        or (select sum(zddout_ilosc) from dok_pro  as d inner join dok_pro_zawart as dz on d.ddout_id=dz.ddout_id where 
                              Nr_zm_prod='{2}'  and dz.prod_id=p.prod_id
                          and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{5}'),0) 
                          and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{4}'),0)  
                          and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{0}'),0) 
                        {1}
                         ) <>0)
                     ",
                                zmr.ReplaceAmrykany(grupa_produkcyjna)
                                , " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "d.ddout_data_wyst", dzien.Date)
                                , zmr.ReplaceAmrykany(zmianaprodukcyjna)
                                , zmr.ReplaceAmrykany(magazynMPP)
                                , ""
                                , zmr.ReplaceAmrykany(magazynZLEC));
                }
                // The assortment settings are read again and appended straight to the outer WHERE
                // on p, so they decide which product rows are returned; here grupa6 must be in the
                // configured list.
                Aso = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                if (!Aso.Equals(""))
                {
                    if (!Aso.Contains("'"))
                        Aso = "'" + Aso + "'";
                    query = query + " and p.grupa6 in (" + Aso + ")";
                }
                // The product's production group must have a row in S_Grupy_Produkcyjne with a
                // non-empty Grupa_w_Zam that appears in the configured list.
                GrProd = SYS_GrupaProd_s_waga(user, g, idurzadzenia);
                if (!GrProd.Equals(""))
                {
                    if (!GrProd.Contains("'"))
                        GrProd = "'" + GrProd + "'";
                    query = query + " and (select top 1 1 from S_Grupy_Produkcyjne as pp where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + GrProd + "))=1";
                }
                // When the setting equals "1", only products with a Produkty_parametry row whose
                // act_Ewydawka is nonzero pass, and a configured kind list applies; this branch
                // adds no default kind.
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                {
                    query = query + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                    string RodzajDlaProdukcji = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!RodzajDlaProdukcji.Equals(""))
                    {
                        if (!RodzajDlaProdukcji.Contains("'"))
                            RodzajDlaProdukcji = "'" + RodzajDlaProdukcji + "'";
                        query = query + " and p.rodzaj in(" + RodzajDlaProdukcji + ")";
                    }
                }
                else
                {
                    string RodzajDlaProdukcji = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!RodzajDlaProdukcji.Equals(""))
                    {
                        if (!RodzajDlaProdukcji.Contains("'"))
                            RodzajDlaProdukcji = "'" + RodzajDlaProdukcji + "'";
                        query = query + " and p.rodzaj in(" + RodzajDlaProdukcji + ")";
                    }
                    else
                    {
                        // Without a configured kind list, a plain listing is limited to kind 'P',
                        // while the two przyjete modes leave the kind open so any product with
                        // recorded quantities can appear.
                        if (!tryb.Equals("przyjete") && !tryb.Equals("przyjetezlecone"))
                            query = query + " and p.rodzaj='P'";
                    }
                }
                //      jezeli jest grupa produkty ograniczona wzlozenie danego urzadzenia pobierz id grupy i wsadz do where and ID_GRPROD = ...

                if (!GRPRODDlaProdukcji.Equals(""))
                {
                    if (s.Equals("1"))
                    {
                        // Same group restriction as p.id_grprod, expressed through a correlated
                        // lookup on Produkty for the same prod_id; SYS_GrProdID is called again
                        // for the id. With pma177 equal to "1", kind 'T' products pass whatever
                        // their group.
                        query = query + " and (select top 1 1 from Produkty as pp where pp.prod_id=p.prod_id and (pp.id_grprod=" + zms.SYS_GrProdID(user, g, idurzadzenia, GRPRODDlaProdukcji) + " or pp.rodzaj='T'))=1";
                    }
                    else
                    {
                        query = query + " and (select top 1 1 from Produkty as pp where pp.prod_id=p.prod_id and (pp.id_grprod=" + zms.SYS_GrProdID(user, g, idurzadzenia, GRPRODDlaProdukcji) + " ))=1";
                    }
                }
                // Sorting by prod_numer_id gives the list a fixed order independent of the filters
                // that were added.
                query = query + " order by p.prod_numer_id";
                // The helper reads these five columns in this order and joins the values using the
                // two separator strings passed with them.
                string[] kol = { "prod_Naz_skrot", "prod_nazwa_id", "ilempp", "ilewybraki", "ilezlecone" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, query, kol, "#", "!@$!");
            }
            catch (Exception e1)
            {
                // The full exception text, including the stack trace, is logged under the method's
                // prefix before the generic "Błąd" answer is returned.
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Produkty_dla_mpp:" + e1.ToString());
                return ("Błąd");
            }
        }

        /// <summary>
        /// Returns short names of products for one day and kurs, optionally narrowed to a route
        /// (kier_skrot) and a contractor group (GrupaKon). tryb "zamówione" lists products with a
        /// nonzero ordered sum, "niewydane" lists products whose ordered sum differs from the
        /// issued sum, and any other value lists all products with prod_on and act_sale nonzero.
        /// Only prod_naz_skrot is returned, via pb1.SQL_Select_ciag_PZ_pusta.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_dla_kier(string user, string g, string idurzadzenia, string kurs, string kier_skrot,
                                               string tryb, string dzienYYYYMMDD, string GrupaKon)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_dla_kier"))
                {
                    return "Błąd";
                }
                // Same strict yyyy-MM-dd parse as in Wypisz_Produkty_dla_mpp; a mismatch ends in
                // "Błąd" through the catch.
                DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                // Two condition fragments are built side by side. warunekAso is placed inside
                // subqueries over order documents, and warunekAsoDlaKontr inside subqueries over
                // issue documents. They differ only in the route filter, because the route column
                // differs between the two document kinds. Both refer to the outer product alias p
                // and the inner document alias dz.
                string warunekAso = "";
                string warunekAsoDlaKontr = "";
                string Aso = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                if (!Aso.Equals(""))
                {
                    if (!Aso.Contains("'"))
                        Aso = "'" + Aso + "'";
                    warunekAso = warunekAso + " and p.grupa6 in (" + Aso + ")";
                    warunekAsoDlaKontr = warunekAsoDlaKontr + " and p.grupa6 in (" + Aso + ")";
                }
                string GrProd = SYS_GrupaProd_s_waga(user, g, idurzadzenia);
                if (!GrProd.Equals(""))
                {
                    if (!GrProd.Contains("'"))
                        GrProd = "'" + GrProd + "'";
                    warunekAso = warunekAso + " and (select top 1 1 from S_Grupy_Produkcyjne as pp where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + GrProd + "))=1";
                    warunekAsoDlaKontr = warunekAsoDlaKontr + " and (select top 1 1 from S_Grupy_Produkcyjne as pp where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + GrProd + "))=1";
                }
                string s;
                // With the switch at "1", a product needs a nonzero act_Ewydawka in
                // Produkty_parametry before its documents are counted.
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                {
                    warunekAso = warunekAso + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                    warunekAsoDlaKontr = warunekAsoDlaKontr + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                    string RodzajDlaProdukcji = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!RodzajDlaProdukcji.Equals(""))
                    {
                        if (!RodzajDlaProdukcji.Contains("'"))
                            RodzajDlaProdukcji = "'" + RodzajDlaProdukcji + "'";
                        warunekAso = warunekAso + " and p.rodzaj in(" + RodzajDlaProdukcji + ")";
                        warunekAsoDlaKontr = warunekAsoDlaKontr + " and p.rodzaj in(" + RodzajDlaProdukcji + ")";
                    }
                }
                else
                {
                    string RodzajDlaProdukcji = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!RodzajDlaProdukcji.Equals(""))
                    {
                        if (!RodzajDlaProdukcji.Contains("'"))
                            RodzajDlaProdukcji = "'" + RodzajDlaProdukcji + "'";
                        warunekAso = warunekAso + " and p.rodzaj in(" + RodzajDlaProdukcji + ")";
                        warunekAsoDlaKontr = warunekAsoDlaKontr + " and p.rodzaj in(" + RodzajDlaProdukcji + ")";
                    }
                }
                //      jezeli jest grupa produkty ograniczona wzlozenie danego urzadzenia pobierz id grupy i wsadz do where and ID_GRPROD = ...
                string GRPRODDlaProdukcji = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                // pma177 decides whether kind 'T' products bypass the pma176 group restriction,
                // both in these fragments and in the outer filter.
                s = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");
                if (!GRPRODDlaProdukcji.Equals(""))
                {
                    string GRPRODID = zms.SYS_GrProdID(user, g, idurzadzenia, GRPRODDlaProdukcji);
                    if (s.Equals("1"))
                    {
                        warunekAso = warunekAso + " and (p.id_grprod=" + GRPRODID + "   or p.rodzaj='T')";
                        warunekAsoDlaKontr = warunekAsoDlaKontr + " and (p.id_grprod=" + GRPRODID + "   or p.rodzaj='T')";
                    }
                    else
                    {
                        warunekAso = warunekAso + " and (p.id_grprod=" + GRPRODID + "   )";
                        warunekAsoDlaKontr = warunekAsoDlaKontr + " and (p.id_grprod=" + GRPRODID + "   )";
                    }
                }
                // For orders, the column kier_id followed by the kurs suffix in dok_zam_kierowcy
                // must match ID_KierTr of the route named kier_skrot; with kurs "2" the column is
                // dzk.kier_id2. For issue documents dz.id_trasy is matched. Orders without a
                // dok_zam_kierowcy row get NULL from the left join and fail this filter. A kurs
                // containing other characters, e.g. "2;x", makes SufiksKolumny throw, and the
                // catch returns "Błąd".
                if (!kier_skrot.Equals(""))
                {
                    warunekAso = warunekAso + " and (select top 1 1 from [S_trasyzam] as kie where dzk.kier_id" + zmr.ReplaceAmrykany(SufiksKolumny(kurs)) + "= kie.ID_KierTr and [NAZWA_TRASY] = '" + zmr.ReplaceAmrykany(kier_skrot) + "')=1";
                    warunekAsoDlaKontr = warunekAsoDlaKontr + " and (select top 1 1 from [S_trasyzam] as kie where dz.id_trasy= kie.ID_KierTr and [NAZWA_TRASY] = '" + zmr.ReplaceAmrykany(kier_skrot) + "')=1";
                }
                if (!GrupaKon.Equals(""))
                {
                    // The contractor group is reached from dz.konh_id through
                    // kontrahenci.id_gr_konh to S_Grupy_Kontrahentow.Grupa_Konh, which must equal
                    // GrupaKon.
                    warunekAso = warunekAso + " and (select top 1 1 from [S_Grupy_Kontrahentow] as gk inner join kontrahenci as k on gk.id_GrKonh=k.id_gr_konh where dz.konh_id=k.konh_id and gk.[Grupa_Konh] = '" + zmr.ReplaceAmrykany(GrupaKon) + "')=1";
                    warunekAsoDlaKontr = warunekAsoDlaKontr + " and (select top 1 1 from [S_Grupy_Kontrahentow] as gk inner join kontrahenci as k on gk.id_GrKonh=k.id_gr_konh where dz.konh_id=k.konh_id and gk.[Grupa_Konh] = '" + zmr.ReplaceAmrykany(GrupaKon) + "')=1";

                }
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_Produkty_dla_kier:tryb:" + tryb);
                string query = "";
                // The ordered column is ilosc followed by the kurs suffix, summed over
                // dok_zam_zawart rows for the product with the date condition on Dz.DATA and
                // warunekAso; isnull turns an empty sum into 0, so products never ordered that day
                // are excluded.
                if (tryb == "zamówione")
                {
                    query = string.Format(@"SELECT 
                            p." + pb1.Pskr() + @" as prod_naz_skrot ,prod_nazwa_id ,0 as ilempp,0 as ilewybraki,0 as ilezlecone  
                        FROM produkty as p  
                        where isnull((select sum(dzz.ilosc{1})
                                from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    where dzz.prod_id=p.prod_id
                                    {3}
                                    {2}
                                    ) ,0)<>0
                        ",
                                        "",
                            zmr.ReplaceAmrykany(SufiksKolumny(kurs)),
                                        warunekAso,
                                        " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date)

                                        );
                }
                else if (tryb == "niewydane")
                {
                    // The ordered sum is compared with issues summed over five document pairs,
                    // dok_dd, dok_rw, dok_dar, dok_fwe and dok_par, each using the column named by
                    // polewydanie1. The issues are restricted to zmiany_nr equal to kurs, so {1}
                    // serves both as column suffix and shift number, with the date on
                    // Dz.ddout_data_wyst and warunekAsoDlaKontr. Example: 10 ordered against 6 on
                    // dok_dd plus 4 on dok_rw is equal and not listed; 6 issued, or 12 issued, is
                    // listed because the test is <>.
                    query = string.Format(@"SELECT 
                            p." + pb1.Pskr() + @" as prod_naz_skrot ,prod_nazwa_id ,0 as ilempp,0 as ilewybraki,0 as ilezlecone  
                        FROM produkty as p  
                        where isnull((select sum(dzz.ilosc{1})
                                from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    where dzz.prod_id=p.prod_id
                                      {2}
                                      {4}
                                    ) ,0)<>
                        isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)  
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)
                        ",
                                        "",
                            zmr.ReplaceAmrykany(SufiksKolumny(kurs)),
                                        warunekAso,
                                        warunekAsoDlaKontr,
                                        " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.data", dzien.Date),
                                        " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date));
                }
                else
                {
                    // No document condition here: every product with prod_on and act_sale nonzero
                    // is a candidate, narrowed only by the filters appended below.
                    query = string.Format(@"SELECT 
                            p." + pb1.Pskr() + @" as prod_naz_skrot ,prod_nazwa_id ,0 as ilempp,0 as ilewybraki,0 as ilezlecone  
                            FROM produkty as p  
                        where prod_on<>0 and act_sale<>0 
                     ");
                }
                // As in Wypisz_Produkty_dla_mpp, the assortment settings are re-read and applied
                // to the outer product rows, whatever the mode.
                Aso = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                if (!Aso.Equals(""))
                {
                    if (!Aso.Contains("'"))
                        Aso = "'" + Aso + "'";
                    query = query + " and p.grupa6 in (" + Aso + ")";
                }
                GrProd = SYS_GrupaProd_s_waga(user, g, idurzadzenia);
                if (!GrProd.Equals(""))
                {
                    if (!GrProd.Contains("'"))
                        GrProd = "'" + GrProd + "'";
                    query = query + " and (select top 1 1 from S_Grupy_Produkcyjne as pp where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + GrProd + "))=1";
                }
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                {
                    query = query + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                    string RodzajDlaProdukcji = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!RodzajDlaProdukcji.Equals(""))
                    {
                        if (!RodzajDlaProdukcji.Contains("'"))
                            RodzajDlaProdukcji = "'" + RodzajDlaProdukcji + "'";
                        query = query + " and p.rodzaj in(" + RodzajDlaProdukcji + ")";
                    }
                }
                else
                {
                    string RodzajDlaProdukcji = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!RodzajDlaProdukcji.Equals(""))
                    {
                        if (!RodzajDlaProdukcji.Contains("'"))
                            RodzajDlaProdukcji = "'" + RodzajDlaProdukcji + "'";
                        query = query + " and p.rodzaj in(" + RodzajDlaProdukcji + ")";
                    }
                    else
                    {
                        // Unlike Wypisz_Produkty_dla_mpp, the default kind 'P' applies in all
                        // three modes whenever no kind list is configured and the act_Ewydawka
                        // switch is off.
                        query = query + " and p.rodzaj='P'";
                    }
                }
                //      jezeli jest grupa produkty ograniczona wzlozenie danego urzadzenia pobierz id grupy i wsadz do where and ID_GRPROD = ...

                if (!GRPRODDlaProdukcji.Equals(""))
                {
                    if (s.Equals("1"))
                    {
                        // Outer form of the pma176 restriction, with the id fetched again by
                        // SYS_GrProdID; "1" in pma177 also admits kind 'T'.
                        query = query + " and (select top 1 1 from Produkty as pp where pp.prod_id=p.prod_id and (pp.id_grprod=" + zms.SYS_GrProdID(user, g, idurzadzenia, GRPRODDlaProdukcji) + " or pp.rodzaj='T'))=1";
                    }
                    else
                    {
                        query = query + " and (select top 1 1 from Produkty as pp where pp.prod_id=p.prod_id and (pp.id_grprod=" + zms.SYS_GrProdID(user, g, idurzadzenia, GRPRODDlaProdukcji) + " ))=1";
                    }
                }
                query = query + " order by p.prod_numer_id";
                // The SELECT yields constant zero quantity columns as well, but only
                // prod_naz_skrot is read by the helper.
                string[] kol = { "prod_naz_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, query, kol);
            }
            catch (Exception e1)
            {
                // The exception is logged with its full text under this method's prefix, then the
                // caller receives "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Produkty_dla_kier:" + e1.ToString());
                return ("Błąd");
            }

        }

        /// <summary>
        /// Returns the input unchanged when every character is a letter, a digit or an underscore,
        /// and otherwise throws ArgumentException with "kurs" as the parameter name. null and the
        /// empty string pass, since All is true for no characters. char.IsLetterOrDigit also
        /// accepts non-ASCII letters such as "ą". Example: "2" is returned as is; "1 x" throws
        /// because of the space.
        /// </summary>
        private static string SufiksKolumny(string sufiks)
        {
            if (sufiks != null && !sufiks.All(c => char.IsLetterOrDigit(c) || c == '_'))
                throw new ArgumentException("kurs");
            return sufiks;
        }




    }
}
