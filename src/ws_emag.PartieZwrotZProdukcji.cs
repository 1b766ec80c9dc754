/*
 * Serves two web methods used when returning product batches from production. The first lists the
 * batches of a product that still have a positive net quantity, and the second gives that net
 * quantity for one batch. Both compute net quantity the same way: the amount on dok_prs lines of
 * document ID_Rs minus the amount on dok_pzs lines of document ID_Zs, and both take those same two
 * document IDs. Each method checks the token first, returns "Błąd" on a failed check or any
 * exception, and passes the query it builds to pb1.SQL_Select_ciag_PZ_pusta.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace welrotix
{
    public partial class ws_emag : System.Web.Services.WebService
    {
        /// <summary>
        /// Lists batches of the product whose pb1.Pskr() column equals naz_skrot, showing a batch
        /// only if its net sum is above zero. For instance, 10 on the ID_Rs document and 4 on the
        /// ID_Zs document give 6, so the batch is listed; 10 and 10 give 0, so it is dropped.
        /// </summary>
        [WebMethod]
        public string Wypisz_partie_dla_produktyZwrotzProdukcji(string user, string g, string idurzadzenia, string naz_skrot, string ID_Rs, string ID_Zs)
        {
            try
            {
                // The token is checked before the IDs are touched. A null ID then throws at Equals
                // and lands in the catch, which logs the error and returns "Błąd".
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_partie_dla_produktyZwrotzProdukcji")) { return "Błąd"; }
                // An empty ID becomes 0, and JakoLiczba would also turn an empty string into 0, so
                // the SQL always receives a whole number here.
                if (ID_Zs.Equals("")) { ID_Zs = "0"; }
                if (ID_Rs.Equals("")) { ID_Rs = "0"; }
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_partie_dla_produktyZwrotzProdukcji1");

                // Correlated filter appended to the outer query. For the outer row's product and
                // batch, it adds the ID_Rs quantities as positive and the ID_Zs quantities as
                // negative. A batch on neither document gives a NULL sum, and NULL > 0 is not
                // true, so that batch is excluded.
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

                // Each row shows the batch number followed by its id in brackets, so number A1
                // with id 57 becomes A1(57). DISTINCT removes repeats, and rows sort by expiry
                // date and then by that text.
                string wyk_sql = string.Format(@"SELECT DISTINCT Numer_parti+'('+cast(id_parti as nvarchar)+')' as Numer_parti,Termin_waznosci 
                    FROM " + pb1.Spartie() + @" as sp inner join produkty as p on sp.prod_id=p.prod_id 
                    where p." + pb1.Pskr() + @"='{1}' 
                    {0}
                    order by Termin_waznosci,Numer_parti", rozwin_sql, zmr.ReplaceAmrykany(naz_skrot).Replace("'", "''"));

                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_partie_dla_produktyZwrotzProdukcji2");
                string[] t_30 = { "Numer_parti" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, wyk_sql, t_30);
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_partie_dla_produktyZwrotzProdukcji:" + e1.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Returns the net quantity of one batch of the product named naz_skrot, using the same
        /// ID_Rs minus ID_Zs rule as the batch list; id_parti is reduced to a whole number by
        /// JakoLiczba. The sum is cast to decimal(19,3), so 10 minus 4 comes back as 6.000. With no
        /// matching lines the sum is NULL.
        /// </summary>
        [WebMethod]
        public string Wypisz_stan_dla_partie_dla_produktyZwrotzProdukcji(string user, string g, string idurzadzenia, string naz_skrot, string id_parti, string ID_Rs, string ID_Zs)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_stan_dla_partie_dla_produktyZwrotzProdukcji")) { return "Błąd"; }
                if (ID_Zs.Equals("")) { ID_Zs = "0"; }
                if (ID_Rs.Equals("")) { ID_Rs = "0"; }

                string wyk_sql = string.Format(@"
                            (
                            Select replace(CAST(sum(ff.ile)  AS decimal(19,3)),'.','.') as Ilosc   FROM 
                            (
                            select  dz.zddout_ilosc as ile from [dok_prs_zawart] as dz inner join [dok_prs]  as d on dz.ddout_id=d.ddout_id  inner join produkty as p on dz.prod_id=p.prod_id 
                            WHERE d.ddout_id={0}
                                 and dz.zid_parti={3}
                                 and p." + pb1.Pskr() + @"='{2}' 
                            union all 
                            Select -dz.zddout_ilosc as ile FROM [dok_pzs_zawart] as dz inner join [dok_pzs] as d on dz.ddout_id = d.ddout_id inner join produkty as p on dz.prod_id=p.prod_id  
                            WHERE d.ddout_id={1}
                                 and dz.zid_parti={3}
                                 and p." + pb1.Pskr() + @"='{2}' 
                            
                            ) as ff
                            ) ", JakoLiczba(zmr.ReplaceAmrykany(ID_Rs)), JakoLiczba(zmr.ReplaceAmrykany(ID_Zs)), zmr.ReplaceAmrykany(naz_skrot).Replace("'", "''")
                            , JakoLiczba(zmr.ReplaceAmrykany(id_parti)));

                string[] t_30 = { "Ilosc" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, wyk_sql, t_30);
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_stan_dla_partie_dla_produktyZwrotzProdukcji:" + e1.ToString());
                return "Błąd";
            }
        }
    }
}
