/*
 * Exposes four web methods of the partial ws_esklep class that read or update order and delivery
 * data by building SQL text and passing it to pb1 for execution. Each method first checks the
 * caller with pb1.IsTokenOkIU for user, g and idurzadzenia and returns "Błąd" if the check fails.
 * It also returns "Błąd" when an exception reaches its outer catch, after logging it through
 * pb1.dologuBłądIU. Filter fragments come from zms and zmr helpers: the product group, a date
 * condition, and a ZRODLO_IMPORTU match that is added when setup value psp1175 reads "1". These
 * fragments are spliced into the query text. One method runs an update on dok_zam and returns the
 * execution result. The three list methods end their query with the product-group condition
 * rewritten to alias p and an order by p.prod_numer_id, and return the string from
 * pb1.SQL_SelectStr_pusta.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Transactions;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace welrotix
{
    public partial class ws_esklep: System.Web.Services.WebService
    {
        /// <summary>
        /// Sets status_id on the dok_zam headers of the client whose konh_naz_skrot equals
        /// sklep_skrot, limited to the day dni days from today and to the product-group and
        /// rodzajzam conditions. It returns the text from pb1.WykonajUPD, "!pusta!" when that text
        /// is empty, or "Błąd".
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_UstawStatus(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb, string status_id, string rodzajzam)
        {
            try
            {
                // The token check runs before anything is logged or parsed, so a rejected caller
                // gets "Błąd" and no query is built.
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_UstawStatus")==false) { return "Błąd"; }
                // Every request's parameters are written through the error-log call before
                // status_id is validated, so rejected status values still appear in the log.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Zamowienia_UstawStatus:sklep_skrot:" + sklep_skrot+":st"+status_id+":dni:"+dni+":grupaPr:"+grupaPr+":rodzajzam:"+rodzajzam);
                long status_nr;
                // status_id must parse as a long; "abc" or "" returns "Błąd" here, so only a
                // numeric text reaches the {3} placeholder of the update.
                if (long.TryParse(status_id, out status_nr) == false) { return "Błąd"; }
                string Sql = "";
                int dni_od_dzis = 0;
                // dni_od_dzis shifts today's date for both date arguments handed to zmr.Dat; if
                // zmr.varlong yields 2, both are DateTime.Today.AddDays(2).
                dni_od_dzis = zmr.varlong(dni); 
                // WarGrPr collects the conditions appended after the date condition: first the
                // product-group filter on dz.ID_GRPROD from grupaPr, then the dz.czyswiateczne
                // condition built from rodzajzam.
                string WarGrPr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                WarGrPr = WarGrPr + zms.SYS_WAR_swia(user, g, idurzadzenia, "dz.czyswiateczne", zmr.ReplaceAmrykany(rodzajzam));
                // The comparison is on the raw text, so "0" takes this branch while "00", which
                // also parsed as 0, takes the other one. The status 0 update differs only in also
                // stamping data_potwierdzenia_przez_sklep with the server time.
                if (status_id.Equals("0"))
                {
                    // The client is resolved with top 1 on kontrahenci.konh_naz_skrot. When no
                    // client has that short name, isnull maps the result to 0, so the update then
                    // matches only headers with konh_id 0.
                    Sql = Sql + string.Format(@"
                            update dz set dz.status_id={3},data_potwierdzenia_przez_sklep=getdate() 
                            from dok_zam as dz 
                            where dz.konh_id= isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                            and {1}
                            {2}
                            ",
                           zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni_od_dzis), "Dz.DATA", DateTime.Today.AddDays(dni_od_dzis)), WarGrPr, zmr.ReplaceAmrykany(status_id));
                    // When setting psp1175 reads "1", the ZRODLO_IMPORTU condition built from user
                    // and g is appended after WarGrPr. It therefore joins the same where clause
                    // and narrows the update to headers whose import source matches.
                    string warrok = "eSklep." + user + "." + g + "'";
                    if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1175").Equals("1"))
                    { Sql = Sql + " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(warrok) + "'"; }
                }
                else
                {
                    // Same update as the status 0 branch, but data_potwierdzenia_przez_sklep is
                    // left untouched.
                    Sql = Sql + string.Format(@"
                        update dz set dz.status_id={3} 
                        from dok_zam as dz 
                        where dz.konh_id= isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                        and {1}
                        {2}
                        ",
                         zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni_od_dzis), "Dz.DATA", DateTime.Today.AddDays(dni_od_dzis)), WarGrPr, zmr.ReplaceAmrykany(status_id));
                    // The psp1175 setting is read again on this path, with the same effect as in
                    // the status 0 branch.
                    string warrok = "eSklep." + user + "." + g + "'";
                    if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1175").Equals("1"))
                    { Sql = Sql + " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(warrok) + "'"; }
                }
                // The inner try separates a failure of the execution call from a failure while the
                // query was being built. Both log with the same prefix and return "Błąd".
                try
                {
                    string Ret = pb1.WykonajUPD(user, g, idurzadzenia, Sql);
                    // An empty result from pb1.WykonajUPD is replaced with the literal "!pusta!",
                    // so an empty string is not returned from here.
                    if (Ret.Equals(""))
                    {
                        Ret = "!pusta!";
                    }
                    return Ret;
                }
                catch (Exception wyjatek)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_UstawStatus:" + wyjatek.ToString());
                    return "Błąd";
                }
            }
            catch (Exception wyjatek)
            {
                // Catches anything thrown while validating parameters or building the update text.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_UstawStatus:" + wyjatek.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns one row for each product with prod_on and actSwietaMob nonzero, for one client
        /// and day. Each row carries two summed order quantities from dok_zam_zawart lines on
        /// czyswiateczne=1 headers. ilosc1 covers lines with no dok_zam_komentarze row carrying a
        /// non-empty OdbiorcaStr1. ilosc2 covers lines whose header has a non-empty odbiorcastr or
        /// that have such a comment row. The other listed columns are fixed empty strings or 0.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista_pozycje_SW(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dzienYYYYMMDD, string tryb, string rodzajzam)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_SW") == false) { return "Błąd"; }
                string Sql = "";
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_SW:dzienYYYYMMDD:" + dzienYYYYMMDD);
                // dzienYYYYMMDD is turned into a date by zmr.ToDateTimeYYYYMMDD; only its Date
                // part feeds the date conditions.
                DateTime dz = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);

                // WarGrPr is used twice: inside each order subquery through {4}, and at the end,
                // appended to the outer product query after "dz." is rewritten to "p.".
                string WarGrPr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr)); 
                WarGrPr = WarGrPr + zms.SYS_WAR_swiąASO(user, g, idurzadzenia, zmr.ReplaceAmrykany(rodzajzam));
                // When psp1175 is "1", the ZRODLO_IMPORTU condition is added to WarGrPr itself, so
                // it also lands in every subquery that uses {4} and in the outer filter.
                string tylkoZamowieniaUrzadzenia = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1175");
                string warrok = "eSklep." + user + "." + g + "'";
                if (tylkoZamowieniaUrzadzenia.Equals("1"))
                { WarGrPr = WarGrPr + " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(warrok) + "'"; }

                string grone = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));
                // Each quantity sum is rounded to 3 places, cast to nvarchar, and has any
                // '.000000' removed. A cast text of 12.000000 comes back as 12, while 12.500000 is
                // returned unchanged. With no matching lines the sum, and so the column, is null.
                // The client lookup takes the top 1 konh_id for konh_naz_skrot and falls back to
                // 0.
                Sql = string.Format(@"SELECT 
                    p.prod_id as prod_id
                    ,p.prod_naz_skrot
                    ,p.prod_nazwa_id
                    ,(select replace(cast(round(sum(dzz.ilosc1),3) as nvarchar),'.000000','') from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                    and {1}
                                    {4}
									and czyswiateczne=1
									and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                        ) as ilosc1
					, (select replace(cast(round(sum(dzz.ilosc1),3) as nvarchar),'.000000','') from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                    and {1}
                                    {4}
									and czyswiateczne=1
									and (dz.odbiorcastr<>'' or (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1)
                        ) as ilosc2
                    ,'' as iloscsz
                    ,'' as iloscm7
                    ,'' as iloscs7
                    ,'' as wpisano1
                    ,'' as sprzedarzm7a
                    ,0 as CzyProdukujemy
                    from produkty as p where 1=1
                        and prod_on <> 0 and actSwietaMob <> 0",
                    zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, dz.Date, "Dz.DATA", dz.Date), zmi.Conver_Szablony(user, g, idurzadzenia, dz.Date, "0"), zmr.Dat(user, g, idurzadzenia, dz.Date, "Dz.DATA", dz.Date), WarGrPr, zmr.Dat(user, g, idurzadzenia, dz.Date, "Dz.ddout_data_wyst", dz.Date), zmr.Dat(user, g, idurzadzenia, dz.Date, "usunieto.DATA_DOKUMENTU", dz.Date), grone, user, idurzadzenia, zmr.Dat(user, g, idurzadzenia, dz.Date, "Dz.ddout_data_wyst", dz.Date), zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, dz.Date, "p"));


                // Any tryb other than "całość" (compared after ToLower) limits the list to
                // products with a nonzero order sum for the day or a nonzero dok_zam_szablony sum.
                // A null tryb throws here, ends in the catch and returns "Błąd".
                if (tryb.ToLower().Equals("całość") == false)
                {
                    // The order sum in this filter uses only the client and date conditions,
                    // without WarGrPr or czyswiateczne. In the template subquery dz aliases
                    // dok_zam_szablony, so WarGrPr's dz. conditions apply to the template table.
                    // That subquery matches the client's id_rodzaju_szablonu from
                    // kontrahenci_parametry, or 0, and compares dz.dzien with the text from
                    // zmi.Conver_Szablony for the day.
                    Sql = Sql + string.Format(@"
                        and (
                        isnull((select round(sum(dzz.ilosc1),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                where dzz.prod_id=p.prod_id and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {1}) ,0)<>0 
                        or      
                        isnull((select round(sum(dz.ilosc1),3)  from dok_zam_szablony as dz  
                                where dz.czyswiateczne=1 
                                        and dz.dzien='{2}'
                                        and dz.ACTIVE<>0
                                        and dz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                        {4}
                        ),0) <>0
                        )",
                        zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, dz.Date, "Dz.DATA", dz.Date), zmi.Conver_Szablony(user, g, idurzadzenia, dz.Date, "0"), zmr.Dat(user, g, idurzadzenia, dz.Date, "Dz.DATA", dz.Date), WarGrPr);
                }
                // Replace is case-sensitive and rewrites only the lowercase "dz." prefix, so the
                // appended conditions refer to the outer produkty alias p. This append must come
                // before the order by added next.
                Sql = Sql + WarGrPr.Replace("dz.", "p.");

                Sql = Sql + string.Format(@"
                        order by p.prod_numer_id");

                // These aliases are passed to pb1.SQL_SelectStr_pusta together with the two
                // literal strings. Their order differs from the SELECT list: ilosc1 and ilosc2
                // come before prod_nazwa_id.
                string[] columns = { "prod_id", "prod_naz_skrot", "ilosc1", "ilosc2", "iloscm7", "iloscsz", "prod_nazwa_id", "iloscs7", "wpisano1", "sprzedarzm7a","CzyProdukujemy" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, Sql, columns, "#", "!@$!");

            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_Lista_pozycje_SW:" + wyjatek.ToString()); return "Błąd";
            }
        }

        /// <summary>
        /// Lists individual order lines for one client and day whose comment row has a non-empty
        /// OdbiorcaStr1 or whose header has a non-empty odbiorcastr. Each row gives the line
        /// quantity and the OdbiorcaStr1 text; cena is the literal 0. The inner join drops lines
        /// without a dok_zam_komentarze row, even when the header's odbiorcastr is set.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista_pozycje_detal_SW(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dzienYYYYMMDD, string prod_skrot)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_detal_SW") == false) { return "Błąd"; }
                string Sql = "";
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_detal_SW:dzienYYYYMMDD:" + dzienYYYYMMDD);
                // As in the list method, only the Date part of the parsed day feeds zmr.Dat.
                DateTime dz = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);

                // No rodzajzam condition is added here; the query instead fixes dz.czyswiateczne=1
                // and p.actSwietaMob <> 0.
                string WarGrPr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                string grone = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));
                // A comment row attaches to an order line only when zam_id, prod_id, id_poz and
                // wyjazd all agree. The quantity is that single line's ilosc1, formatted like the
                // sums in the list method (12.000000 becomes 12), not a total per product.
                Sql = string.Format(@"SELECT 
                    dzk.OdbiorcaStr1                    
                    ,dzk.prod_id
                    ,dzk.id_poz
                    ,p.prod_naz_skrot
                    ,p.prod_nazwa_id
                    ,replace(cast(round((dzz.ilosc1),3) as nvarchar),'.000000','')  as ilosc
                    ,0 as cena
					from dok_zam_komentarze as dzk inner join dok_zam_zawart as dzz on dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd
                        inner join dok_zam as dz on dzk.zam_id=dz.zam_id 
                        inner join produkty as p on dzk.prod_id=p.prod_id
                    where dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                    and {1}
                    {4}
					and dz.czyswiateczne=1
					and (dzk.OdbiorcaStr1<>'' or dz.odbiorcastr<>'') 
                    and p.actSwietaMob <> 0",
                    zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, dz.Date, "Dz.DATA", dz.Date), zmi.Conver_Szablony(user, g, idurzadzenia, dz.Date, "0"), zmr.Dat(user, g, idurzadzenia, dz.Date, "Dz.DATA", dz.Date), WarGrPr, zmr.Dat(user, g, idurzadzenia, dz.Date, "Dz.ddout_data_wyst", dz.Date), zmr.Dat(user, g, idurzadzenia, dz.Date, "usunieto.DATA_DOKUMENTU", dz.Date), grone, user, idurzadzenia, zmr.Dat(user, g, idurzadzenia, dz.Date, "Dz.ddout_data_wyst", dz.Date), zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, dz.Date, "p"));

                // The ZRODLO_IMPORTU condition, used when psp1175 is "1", is appended straight
                // after the fixed where clause and must stay ahead of the order by.
                string warrok = "eSklep." + user + "." + g + "'";
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1175").Equals("1"))
                { Sql = Sql + " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(warrok) + "'"; }
                // WarGrPr already sits at {4}. Appending it again with lowercase "dz." turned into
                // "p." repeats the product-group condition at the outer level.
                Sql = Sql + WarGrPr.Replace("dz.", "p.");

                Sql = Sql + string.Format(@"
                        order by p.prod_numer_id");

                // The seven aliases passed on, in this order, with the same literal strings as the
                // list method.
                string[] columns = { "OdbiorcaStr1", "prod_id", "id_poz", "prod_naz_skrot", "prod_nazwa_id", "ilosc","cena" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, Sql, columns, "#", "!@$!");

            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_Lista_pozycje:" + wyjatek.ToString()); return "Błąd";
            }
        }

        /// <summary>
        /// Returns delivery figures for each product, for one client and day. The figures are ilosc
        /// delivered, przyjeto (delivered minus returned braki and wybraki), nadwyzki, braki and
        /// the ordered quantity Zam. Deliveries are read from the table named by TablDST and
        /// returns from TablZWR, each paired with a table of the same name plus "_zawart". The
        /// header found by ddout_id supplies the client, day, kurs_nr and product group.
        /// </summary>
        [WebMethod]
        public string mk_dost_Lista_pozycje(string user, string g, string idurzadzenia,
            string grupaPr, string tryb, string ddout_id, string TablDST, string TablZWR)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_dost_Lista_pozycje") == false) { return "Błąd"; }
                // Both table names are spliced directly into the SQL text, so each must consist
                // only of letters, digits, underscore, dot and square brackets. A null or empty
                // name fails the + quantifier and returns "Błąd". For example, "dok_dst" passes,
                // while "dok dst" fails on the space.
                if (Regex.IsMatch(TablDST ?? "", @"^[A-Za-z0-9_\.\[\]]+$") == false || Regex.IsMatch(TablZWR ?? "", @"^[A-Za-z0-9_\.\[\]]+$") == false)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_dost_Lista_pozycje:Nieprawidłowa tabela");
                    return "Błąd";
                }
                long ddout_nr;
                // An empty ddout_id passes this check; a non-empty one must parse as a long. "12a"
                // returns "Błąd", while "0" and "123" continue.
                if (string.IsNullOrEmpty(ddout_id) == false && long.TryParse(ddout_id, out ddout_nr) == false)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_dost_Lista_pozycje:Nieprawidłowy ddout_id");
                    return "Błąd";
                }
                string kurs_nr = "";
                string dzienYYYYMMDD = "";
                string kid = "";
                string id_grprod = "";
                // Reads the header row for ddout_id. Convert style 120 renders ddout_data_wyst as
                // yyyy-mm-dd hh:mi:ss, and substring 1..10 keeps only the yyyy-mm-dd part.
                string Sql_S1 = string.Format("Select top 1 zmiany_nr,substring(convert(nvarchar,ddout_data_wyst,120),1,10) as dzienYYYYMMDDk,konh_id,id_grprod from {0} where ddout_id='{1}'", zmr.ReplaceAmrykany(TablDST), zmr.ReplaceAmrykany(ddout_id));
                string[] columnsS1 = { "zmiany_nr", "dzienYYYYMMDDk", "konh_id", "id_grprod" };
                try
                {
                    // The four values are taken by position in columnsS1 order: zmiany_nr becomes
                    // kurs_nr, followed by the day, konh_id and id_grprod. Any exception here,
                    // including a result shorter than four entries, is logged and returns "Błąd".
                    string[] Retorno = pb1.SQL_Select(user, g, idurzadzenia, Sql_S1, columnsS1);
                    kurs_nr = Retorno[0];
                    dzienYYYYMMDD = Retorno[1];
                    kid = Retorno[2];
                    id_grprod = Retorno[3];
                    pb1.dologuIU(user, g, idurzadzenia, "mk_dost_Lista_pozycje:kurs:" + kurs_nr);
                    pb1.dologuIU(user, g, idurzadzenia, "mk_dost_Lista_pozycje:dzienYYYYMMDD:" + dzienYYYYMMDD);
                    pb1.dologuIU(user, g, idurzadzenia, "mk_dost_Lista_pozycje:kid:" + kid);
                    pb1.dologuIU(user, g, idurzadzenia, "mk_dost_Lista_pozycje:id_grprod:" + id_grprod);

                }
                catch (Exception wyjatek)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_dost_Lista_pozycje:" + wyjatek.ToString());
                    return "Błąd";
                }
                // An empty kid stops the method before the main query is built, logging the
                // ddout_id that was asked for.
                if (kid.Equals(""))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_dost_Lista_pozycje:Brak dokumentu:" + ddout_id);
                    return "Błąd";
                }
                // The header's day drives two kinds of date condition: on Dz.ddout_data_wyst for
                // delivery and return documents, and on Dz.data for orders.
                DateTime dz = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);

                string WarGrPr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                // war72ade holds extra conditions used only in the order subqueries ({7}). When
                // psp1175 is "1" it holds the ZRODLO_IMPORTU match, and it also holds the header's
                // own group. For example, id_grprod 4 adds " and p.ID_GRPROD=4" unquoted.
                string war72ade = "";
                string warrok = "eSklep." + user + "." + g + "'";
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1175").Equals("1"))
                { war72ade = war72ade + " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(warrok) + "'"; }
                if (id_grprod.Equals("") == false)
                {
                    war72ade = war72ade +  " and p.ID_GRPROD=" + id_grprod;
                }

                string wardod = "";
                // With an empty ddout_id, every delivery and return document of client kid on the
                // day is summed. Otherwise deliveries come only from document ddout_id, and
                // returns are narrowed by numer_dok_wis.
                if (ddout_id.Equals("") == true)
                {
                    // Worked example for one product: delivery lines totalling 10 and return lines
                    // with braki 2 and wybraki 1 give ilosc 10 and przyjeto 7. A return line with
                    // braki -3 instead gives nadwyzki 3, braki 0 and przyjeto 13. Zam sums
                    // dzz.ilosc{kurs_nr}, so kurs_nr 2 reads ilosc2. Zam shows '-' when the client
                    // has no order lines on the day.
                    wardod = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select sum(dzz.zddout_ilosc) from  "+TablDST+@"_zawart as dzz inner join "+TablDST+@" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {1}
                                        {4}
                         ),0) as ilosc
                        ,isnull((select sum(dzz.zddout_ilosc) from "+ TablDST +@"_zawart as dzz inner join "+TablDST+@" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {1}
                                        {4}
                         ),0)
                        -isnull((select sum(dzz.zddout_ilosc_braki+dzz.zddout_ilosc_wybraki) from "+TablZWR+@"_zawart as dzz inner join "+TablZWR+@" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {1}
                                        {4}
                         ),0) as przyjeto
                        ,isnull((select -sum(dzz.zddout_ilosc_braki) from "+TablZWR+@"_zawart as dzz inner join "+TablZWR+@" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.zddout_ilosc_braki< 0 and dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {1}
                                        {4}
                         ),0) as nadwyzki
                        ,isnull((select sum(dzz.zddout_ilosc_braki) from "+TablZWR+@"_zawart as dzz inner join "+TablZWR+@" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.zddout_ilosc_braki> 0 and dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {1}
                                        {4}
                         ),0) as braki
                        ,isnull((select sum(dzz.zddout_ilosc_wybraki) from "+TablZWR+@"_zawart as dzz inner join "+TablZWR+@" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.zddout_ilosc_wybraki<>0 and dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {1}
                                        {4}
                         ),0) as wybraki
                        ,'' as wybrakiopis
                        ,0 as degustacja
                        ,isnull((select replace(cast(round(sum(dzz.ilosc{5}),3) as nvarchar),'.000000','')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    where dz.konh_id={0}
                                      and {6} {7}
                                      and dzz.prod_id=p.prod_id) ,'-') as Zam
                        from produkty as p where 1=1 "
                        , kid, zmr.Dat(user, g, idurzadzenia, dz.Date, "Dz.ddout_data_wyst", dz.Date), "", "", WarGrPr, kurs_nr, zmr.Dat(user, g, idurzadzenia, dz.Date, "Dz.data", dz.Date), war72ade);
                    // "całość" keeps only products with prod_on and ACT_mobile_sklep nonzero that
                    // also have a price for the client. Other tryb values keep products with any
                    // nonzero delivery, return or order figure.
                    if (tryb.ToLower().Equals("całość"))
                    {
                        wardod = wardod + " and prod_on <> 0 and ACT_mobile_sklep <> 0";
                    }
                    if (tryb.ToLower().Equals("całość"))
                    {
                        string warcena_nid = "";
                        // The client's lcen_nazwa_id selects the price list passed to
                        // zmw.T_CENNIKI_CenaStr. If the lookup throws, warcena_nid is set to the
                        // literal below, the error is logged, and the query is still built.
                        string warsqlcena = string.Format("Select top 1 lcen_nazwa_id from kontrahenci where konh_id='{0}'", kid);
                        try
                        {
                            string[] columnscc = { "lcen_nazwa_id" };
                            warcena_nid = pb1.SQL_Select(user, g, idurzadzenia, warsqlcena, columnscc)[0];
                            pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:kid(" + kid + "):" + warcena_nid);
                        }
                        catch (Exception wyjatek)
                        {
                            warcena_nid = "!!!!@!@!@!@!@";
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:rabatcen:" + wyjatek.ToString());
                        }
                        wardod = wardod + " \r\n                                      and (";
                        // A product counts as priced when KONTRAHENCI_RABATY_CEN holds a nonzero
                        // CENA_PO_RABACIE_B for this client and product. It also counts when the
                        // expression from zmw.T_CENNIKI_CenaStr for the day and price list is
                        // nonzero. Both tests sit in one parenthesised group, so the or cannot
                        // escape the earlier and conditions.
                        wardod = wardod + @"     
                                        (Select top 1 1 from [KONTRAHENCI_RABATY_CEN] as rc 
                                                        where rc.konh_id='" + kid + @"' 
                                                            and rc.prod_id=p.prod_id 
                                                            and rc.[CENA_PO_RABACIE_B]<>0
                                        )=1";
                        wardod = wardod + " or " + zmw.T_CENNIKI_CenaStr(user, g, idurzadzenia, dz.Date, warcena_nid, "p.") + "<>0";
                        wardod = wardod + " )";
                    }
                    else
                    {
                        // The return test sums braki plus wybraki, so braki 2 and wybraki -2
                        // cancel to 0; such a product is dropped unless it has a delivery or an
                        // order. The order sum is rounded to 3 places before the nonzero test.
                        wardod = wardod + string.Format(@"
                        and ((
                        isnull((select sum(dzz.zddout_ilosc) from "+TablDST+@"_zawart as dzz inner join "+TablDST+@" as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {1}
                                        {4}
                         ),0) <>0
                        ) or (
                         isnull((select sum(dzz.zddout_ilosc_braki+dzz.zddout_ilosc_wybraki) from "+TablZWR+@"_zawart as dzz inner join "+TablZWR+@" as dz on dzz.ddout_id = dz.ddout_id
                                    where dzz.prod_id = p.prod_id
                                        and dz.konh_id = {0}
                                        and {1}
                                        {4}
                         ),0) <>0
                        ) or (
                          isnull((select round(sum(dzz.ilosc{5}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    where dz.konh_id={0}
                                      and {6}  {7}
                                      and dzz.prod_id=p.prod_id) ,0)<>0
                        ))"
                        , kid, zmr.Dat(user, g, idurzadzenia, dz.Date, "Dz.ddout_data_wyst", dz.Date), "", "", WarGrPr, kurs_nr, zmr.Dat(user, g, idurzadzenia, dz.Date, "Dz.data", dz.Date), war72ade);

                    }
                }
                else
                {
                    // czystr is "B" when it reaches the numer_dok_wis test below.
                    string czystr = "B";
                    string Warwnagl = "";
                    if (czystr.Equals(""))
                    {
                        czystr = "Z";

                    }
                    else { czystr = "B"; 
                    }
                    // Warwnagl limits return documents by numer_dok_wis. ddout_id "0" keeps those
                    // whose number starts with B, and ddout_id "123" keeps only number B123.
                    if (ddout_id.Equals("") || ddout_id.Equals("0"))
                    { Warwnagl = " and substring(numer_dok_wis,1,1) = '" + czystr + "'"; }
                    else
                    {
                        czystr = czystr + ddout_id;
                        Warwnagl = " and numer_dok_wis = '" + czystr + "'";
                    }
                    // The delivery columns read only document {2}, the validated ddout_id. The
                    // return columns still filter by client, date and WarGrPr, and add Warwnagl.
                    // The przyjeto, nadwyzki and braki arithmetic matches the no-document query.
                    wardod = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select sum(dzz.zddout_ilosc) from "+TablDST+@"_zawart as dzz inner join "+TablDST+@" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.ddout_id={2}
                         ),0) as ilosc
                        ,isnull((select sum(dzz.zddout_ilosc) from "+TablDST+@"_zawart as dzz inner join "+TablDST+@" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.ddout_id={2}
                         ),0)
                        -isnull((select sum(dzz.zddout_ilosc_braki+dzz.zddout_ilosc_wybraki) from "+TablZWR+@"_zawart as dzz inner join "+TablZWR+@" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {1}
                                        {4}
                                        {3}
                         ),0) as przyjeto
                        ,isnull((select -sum(dzz.zddout_ilosc_braki) from "+TablZWR+@"_zawart as dzz inner join "+TablZWR+@" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.zddout_ilosc_braki<0 and dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {1}
                                        {4}
                                        {3}
                         ),0) as nadwyzki
                        ,isnull((select sum(dzz.zddout_ilosc_braki) from "+TablZWR+@"_zawart as dzz inner join "+TablZWR+@" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.zddout_ilosc_braki>0 and dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {1}
                                        {4}
                                        {3}
                         ),0) as braki
                        ,isnull((select -sum(dzz.zddout_ilosc_wybraki) from "+TablZWR+@"_zawart as dzz inner join "+TablZWR+@" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.zddout_ilosc_wybraki<>0 and dzz.prod_id=p.prod_id 
                                        and dz.konh_id={0}
                                        and {1}
                                        {4}
                                        {3}
                         ),0) as wybraki
                        ,'' as wybrakiopis
                        ,0 as degustacja
                        ,isnull((select replace(cast(round(sum(dzz.ilosc{5}),3) as nvarchar),'.000000','')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    where dz.konh_id={0}
                                      and {6}  {7}
                                      and dzz.prod_id=p.prod_id) ,'-') as Zam
                        from produkty as p where 1=1 "
                        , kid, zmr.Dat(user, g, idurzadzenia, dz.Date, "Dz.ddout_data_wyst", dz.Date), zmr.ReplaceAmrykany(ddout_id), Warwnagl, WarGrPr, kurs_nr, zmr.Dat(user, g, idurzadzenia, dz.Date, "Dz.data", dz.Date), war72ade);
                    // Same "całość" active-product and price filters as in the no-document branch.
                    if (tryb.ToLower().Equals("całość"))
                    {
                        wardod = wardod + " and prod_on <> 0 and ACT_mobile_sklep <> 0";
                    }
                    if (tryb.ToLower().Equals("całość"))
                    {
                        string warcena_nid = "";
                        // Same price-list lookup and fallback as in the no-document branch.
                        string warsqlcena = string.Format("Select top 1 lcen_nazwa_id from kontrahenci where konh_id='{0}'", kid);
                        try
                        {
                            string[] columnscc = { "lcen_nazwa_id" };
                            warcena_nid = pb1.SQL_Select(user, g, idurzadzenia, warsqlcena, columnscc)[0];
                            pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:kid(" + kid + "):" + warcena_nid);
                        }
                        catch (Exception wyjatek)
                        {
                            warcena_nid = "!!!!@!@!@!@!@";
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:rabatcen:" + wyjatek.ToString());
                        }
                        wardod = wardod + " \r\n                                      and (";
                        wardod = wardod + @"     
                                        (Select top 1 1 from [KONTRAHENCI_RABATY_CEN] as rc 
                                                        where rc.konh_id='" + kid + @"' 
                                                            and rc.prod_id=p.prod_id 
                                                            and rc.[CENA_PO_RABACIE_B]<>0
                                        )=1";
                        wardod = wardod + " or " + zmw.T_CENNIKI_CenaStr(user, g, idurzadzenia, dz.Date, warcena_nid, "p.") + "<>0";
                        wardod = wardod + " )";
                    }
                    else
                    {
                        // The delivery test reads only document ddout_id, and the return test adds
                        // the Warwnagl numer_dok_wis match. The order test is the same as in the
                        // no-document branch.
                        wardod = wardod + string.Format(@"
                        and ((
                        isnull((select sum(dzz.zddout_ilosc) from "+TablDST+@"_zawart as dzz inner join "+TablDST+@" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.ddout_id={2}
                         ),0) <>0
                        ) or (
                         isnull((select sum(dzz.zddout_ilosc_braki+dzz.zddout_ilosc_wybraki) from "+TablZWR+@"_zawart as dzz inner join "+TablZWR+@" as dz on dzz.ddout_id = dz.ddout_id
                                        where dzz.prod_id = p.prod_id
                                        and dz.konh_id = {0}
                                        and {1}
                                        {4}
                                        {3}
                         ),0) <>0
                        ) or (
                          isnull((select round(sum(dzz.ilosc{5}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    where dz.konh_id={0}
                                      and {6} {7}
                                      and dzz.prod_id=p.prod_id) ,0)<>0
                        ))"
                        , kid, zmr.Dat(user, g, idurzadzenia, dz.Date, "Dz.ddout_data_wyst", dz.Date), zmr.ReplaceAmrykany(ddout_id), Warwnagl, WarGrPr, kurs_nr, zmr.Dat(user, g, idurzadzenia, dz.Date, "Dz.data", dz.Date), war72ade);

                    }
                }
                // Appended after whichever tryb filter was chosen and before the order by. The
                // lowercase "dz." rewrite points the product-group condition at the outer alias p.
                wardod = wardod + WarGrPr.Replace("dz.", "p.");

                wardod = wardod + string.Format(@"
                        order by p.prod_numer_id");
                // Only these eight aliases are named to pb1.SQL_SelectStr_pusta, in this order,
                // with the same literal strings as the order lists.
                string[] columns = { "prod_id", "prod_naz_skrot", "ilosc", "prod_nazwa_id",  "przyjeto", "nadwyzki", "braki", "Zam" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, wardod, columns, "#", "!@$!");

            }
            catch (Exception wyjatek)
            {
                // Catches anything thrown after the header lookup, such as a null tryb reaching
                // ToLower, logs it and returns "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_dost_Lista_pozycje:" + wyjatek.ToString()); return "Błąd";
            }
        }

    }
}
