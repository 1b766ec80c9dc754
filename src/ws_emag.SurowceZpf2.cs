/*
 * Lists products on one dok_zpf document that are not yet fully covered by dok_pz documents tied
 * to it through id_zpf, skipping lines with przyjecie_zamkniete set. After the token check, the
 * method builds a balance subquery and embeds it in a DISTINCT SELECT of "~~"-joined product text.
 * It returns what pb1.SQL_Select_ciag_PZ_pusta produces, or "Błąd".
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
        public string Wypisz_Surowce_skrot_na_zpf2(string user, string g, string idurzadzenia, string ID_Zpf, string ID_Pz, string tryb)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Surowce_skrot_na_zpf2")) { return "Błąd"; }
                if (ID_Pz.Equals("")) { ID_Pz = "0"; }
                // An empty ID_Zpf becomes "0", so both numeric comparisons on the document id
                // still receive a value.
                if (ID_Zpf.Equals("")) { ID_Zpf = "0"; }
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_Surowce_skrot_na_zpf2:ID_Pz" + ID_Pz + " ID_Zpf:" + ID_Zpf);


                // For each product, the dok_zpf quantity on this document minus all dok_pz
                // quantity whose id_zpf is this document must be positive to keep the product.
                // Example: 50 on the zpf with 30 taken by pz leaves 20 and is listed; with 50
                // taken it leaves 0 and is dropped.
                string rozwin_sql = string.Format(@"
                            and (
                            Select sum(ff.ile)   FROM 
                            (
                            select  -dz.ilosc_na_magazyn as ile from [dok_pz_zawart] as dz inner join [dok_pz]  as d on dz.ddout_id=d.ddout_id 
                            WHERE dz.prod_id = p.prod_id 

                                 AND D.id_zpf={1}
                            union all 
                            Select dz.ilosc_na_magazyn as ile FROM [dok_zpf_zawart] as dz inner join [dok_zpf] as d on dz.ddout_id = d.ddout_id 
                            WHERE dz.prod_id = p.prod_id 

                                 and d.ddout_id={1}
                            ) as ff
                            ) >0 ", "", JakoLiczba(zmr.ReplaceAmrykany(ID_Zpf)));

                // dane keeps the five-field ~~ layout: product text, three empty fields, then EAN.
                // DISTINCT covers every selected column, so two lines of one product with
                // different dowydania or wydano values still give two rows.
                string wyk_sql = string.Format(@"SELECT DISTINCT 
                    p." + pb1.Pskr() + @" +'~~'+''+'~~'+''+'~~'+''+'~~'+prod_kod_ean as dane
                    ,cast(dz.ilosc_na_magazyn  as nvarchar)  as dowydania
                    ,(select  cast(sum(ddz.ilosc_na_magazyn)  as nvarchar) from [dok_pz_zawart] as ddz inner join [dok_pz]  as dd on ddz.ddout_id=dd.ddout_id WHERE ddz.prod_id = p.prod_id AND dD.id_zpf=d.DDOUT_ID)  as wydano
                    ,przyjecie_zamkniete
                    FROM produkty as p inner join [dok_zpf_zawart] as dz on p.prod_id=dz.prod_id inner join [dok_zpf] as d on dz.ddout_id = d.ddout_id  
                    where 1=1 AND przyjecie_zamkniete IS NULL
                    {0} and d.ddout_id={2}
                    order by dane", rozwin_sql, "", JakoLiczba(zmr.ReplaceAmrykany(ID_Zpf)));

                // Only "dane" is named here, although the query also returns dowydania, wydano and
                // przyjecie_zamkniete.
                string[] t_30 = { "dane" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, wyk_sql, t_30);
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Wypisz_Surowce_skrot_na_zpf2:" + e1.ToString());
                // The full exception text goes to the error log; the caller only gets "Błąd".
                return "Błąd";
            }
        }
    }
}
