/*
 * Lists, for one dok_pzs document, each batch line whose quantity is still above what linked
 * dok_prs documents have taken back, but only when warehouse stock of that batch covers the rest.
 * The web method checks the token and builds one SELECT whose only named column is a "~~"-joined
 * text. It passes the query to pb1.SQL_Select_ciag_PZ_pusta and returns "Błąd" on a refused token
 * or any exception.
 */
using System;
using System.Web;
using System.Web.Services;

namespace welrotix
{
    public partial class ws_emag : System.Web.Services.WebService
    {
        /// <summary>
        /// idzwr is the ddout_id of the dok_pzs document. Each row reads: Pskr product text, then
        /// batch number with zid_parti in brackets, then expiry as yyyy-MM-dd or empty, then
        /// remaining quantity, then EAN, then net price.
        /// </summary>
        [WebMethod]
        public string Wypisz_Surowce_skrot_na_magazynieponownewydaniedoZwrotzProdukcji(string user, string g, string idurzadzenia, string idzwr)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Surowce_skrot_na_magazynieponownewydaniedoZwrotzProdukcji")) { return "Błąd"; }
                // An empty id becomes "0", so the condition after "d.ddout_id =" still receives a
                // value.
                if (idzwr.Equals("")) { idzwr = "0"; }
                pb1.dologuIU(user, g, idurzadzenia, "idzwr:" + idzwr);


                // This is the remaining quantity for each group. It takes the summed line quantity
                // and subtracts what dok_prs lines already hold for the same batch, product and
                // warehouse whose id_dok_pzs points back to this document, using 0 when there are
                // none, and rounds to 3 places. Example: 10 on the document and 4 taken back gives
                // 6.
                string isilnew= @"round(
                            SUM(dz.zddout_ilosc) 
                            -
                            (isnull(
                            (Select round(sum(dz3.zddout_ilosc), 3)
                            FROM [dok_prs_zawart] as dz3
                            inner join [dok_prs] as d3 on dz3.ddout_id = d3.ddout_id
                            WHERE   dz3.zid_parti   =dz.zid_parti  
                                and dz3.prod_id     =dz.prod_id 
                                and d3.MAGAZYN_ID   =d.MAGAZYN_ID
                                and d3.id_dok_pzs   =d.ddout_id)
                            ,0)
                            )  
                            ,3)";
                // isilnew is inserted as {1} three times: as the output field, in HAVING > 0, and
                // in the test that summed STANY_MAGAZYNOWE stock is at least the remainder. With a
                // remainder of 6 and stock of 5 the row is dropped, not trimmed. Batches with an
                // empty Numer_parti are skipped, and grouping by zddout_cena_n gives one row per
                // price.
                string wyk_sql = string.Format(
                              @"SELECT 
                              p." + pb1.Pskr() + @"
                              +'~~'+sp.numer_parti+'('+cast(dz.zid_parti as nvarchar)+')'
                              +'~~'+isnull(substring(convert(nvarchar,sp.Termin_waznosci,120),1,10),'')
                              +'~~'+cast({1} as nvarchar)
                              +'~~'+p.prod_kod_ean
                              +'~~'+cast(zddout_cena_n as nvarchar) 
                              as dane 
                            FROM [dok_pzs_zawart] as dz 
                            inner join [dok_pzs]  as d on dz.ddout_id=d.ddout_id 
                            inner join " + pb1.Spartie() + @" as sp on dz.zid_parti = sp.id_parti 
                            inner join produkty as p on dz.prod_id=p.prod_id 
                            where sp.Numer_parti<>'' 
                            and dz.prod_id = sp.prod_id 
                            and d.ddout_id = {0}
                            GROUP BY  d.MAGAZYN_ID,dz.zid_parti,d.ddout_id,dz.prod_id,d.data_utworzenia,p." + pb1.Pskr() + @",sp.Numer_parti,sp.Termin_waznosci,p.prod_kod_ean,zddout_cena_n
                            HAVING {1}>0
                            and isnull(
                              (Select round(sum(SM.ILOSC_RAZEM),3) as Ilosc 
                                FROM [STANY_MAGAZYNOWE] as SM 
                                WHERE sm.MAGAZYN_ID = d.MAGAZYN_ID  
                                  and sm.id_parti = dz.zid_parti 
                                  and sm.prod_id = dz.prod_id)
                              ,0)>= {1}", JakoLiczba(zmr.ReplaceAmrykany(idzwr)), isilnew);

                string[] t_30 = { "dane" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, wyk_sql, t_30); 
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Surowce_skrot_na_magazynieponownewydaniedoZwrotzProdukcji:" + e1.ToString());
                // This is the same "Błąd" that a refused token returns, so the caller cannot tell
                // the two apart. Details are only in the error log.
                return "Błąd";
            }
        }
    }
}
