/*
 * Builds a SQL scalar subquery that gives a product's gross price from a named price list valid on
 * a given day. The inner query picks the price list and the outer one its price row, and each
 * falls back to 0 when nothing matches.
 */
using System;

namespace welrotix
{
    public class Wspolne
    {
        Proste zmr = new Proste();

        public string T_CENNIKI_CenaStr(string user, string g, string idurzadzenia, DateTime Dzień, string cennik, string prefix)
        {
            string t = "isnull((select top 1 p1r.ID_CENNIKA from CENNIKI as p1r  with (nolock) where p1r.LCEN_NAZWA_ID='";
            t = t + zmr.ReplaceAmrykany(cennik).Replace("'", "''");
            t = t + "' and ";
            t = t + zmr.Dat2(user, g, idurzadzenia, Dzień, "p1r.lcen_data", "p1r.lcen_dataDO");
            // When several lists of that name cover the day, the latest start wins, and on equal
            // starts the earliest end wins.
            t = t + " order by p1r.lcen_data desc,p1r.lcen_dataDO ASC),0)";
            // prefix goes directly before PROD_ID, so passing "p." ties the subquery to an outer
            // table aliased p.
            return "isnull((select top 1 cz.cen_brutto from cenniki_zawart as cz with (nolock) where cz.PROD_ID=" + prefix + "PROD_ID and cz.id_cennika=" + t + "),0)";
        }
    }
}
