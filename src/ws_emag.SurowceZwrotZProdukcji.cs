/*
 * Lists the products that still have an open balance between a dok_prs document (ID_Rs) and a
 * dok_pzs document (ID_Zs), counted per batch. After the token check, it builds a balance filter
 * and embeds it in a DISTINCT SELECT over the pb1.Spartie() batch source joined to produkty. It
 * returns the text from pb1.SQL_Select_ciag_PZ_pusta, or "Błąd" on failure.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace welrotix
{
    public partial class ws_emag : System.Web.Services.WebService
    {
        [WebMethod]
        public string Wypisz_Surowce_skrot_na_magazynieZwrotzProdukcji(string user, string g, string idurzadzenia, string ID_Rs, string ID_Zs)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Surowce_skrot_na_magazynieZwrotzProdukcji")) { return "Błąd"; }
                // Empty ids become "0", so both ddout_id comparisons still receive a value.
                if (ID_Zs.Equals("")) { ID_Zs = "0"; }
                if (ID_Rs.Equals("")) { ID_Rs = "0"; }
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_Surowce_skrot_na_magazynieZwrotzProdukcji:ID_ZS" + ID_Zs + " ID_RS:" + ID_Rs);


                // For each batch, the quantity on ID_Rs minus the quantity on ID_Zs for the same
                // product and batch must be above 0. Example: 8 issued and 3 returned gives 5 and
                // is listed. A batch on neither document sums to NULL and fails the test.
                string rozwin_sql = string.Format(@"
                            and (
                            Select sum(ff.ile)   FROM 
                            (
                            select  dz.zddout_ilosc as ile from [dok_prs_zawart] as dz inner join [dok_prs]  as d on dz.ddout_id=d.ddout_id 
                            WHERE dz.prod_id = sp.prod_id 
                                 and dz.zid_parti=sp.id_parti 
                                 AND D.DDOUT_ID={0} 
                            union all 
                            Select -dz.zddout_ilosc as ile FROM [dok_pzs_zawart] as dz inner join [dok_pzs] as d on dz.ddout_id = d.ddout_id 
                            WHERE dz.prod_id = sp.prod_id 
                                 and dz.zid_parti=sp.id_parti 
                                 and d.ddout_id={1}
                            ) as ff
                            ) >0 ", JakoLiczba(zmr.ReplaceAmrykany(ID_Rs)), JakoLiczba(zmr.ReplaceAmrykany(ID_Zs)));

                // DISTINCT over product text and EAN merges several qualifying batches of one
                // product into a single row. The three middle ~~ fields stay empty.
                string wyk_sql = string.Format(@"SELECT DISTINCT p." + pb1.Pskr() + @" +'~~'+''+'~~'+''+'~~'+''+'~~'+prod_kod_ean as dane
                    FROM " + pb1.Spartie() + @" as sp inner join produkty as p on sp.prod_id=p.prod_id 
                    where 1=1 
                    {0}
                    order by dane", rozwin_sql);

                string[] t_30 = { "dane" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, wyk_sql, t_30);
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Surowce_skrot_na_magazynieZwrotzProdukcji:" + e1.ToString());
                // Any exception is logged with its full text, and the caller receives only "Błąd".
                return "Błąd";
            }
        }
    }
}
