/*
 * Web methods for a mobile client that list the customers with orders for a driver run on a given
 * day, mark a document as printable, approve dispatch of a run, store a per-order document
 * parameter, and look up a product short name from a batch EAN. The listing, printing, dispatch,
 * parameter and EAN methods first check the token through pb1.IsTokenOkIU. They then build SQL
 * text by string concatenation and run it through pb1 helpers. On an exception they log the full
 * text with dologuBłądIU and return "Błąd". Three helpers read per-device settings from s_wagi,
 * and the listing query turns them into product filters. DOK_PARAMETRY2_setL writes the flag row
 * that the listing's "niewydane" mode checks, so an order flagged there drops out of that list.
 */
using System;
using System.ComponentModel;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace welrotix
{
    /// <summary>
    /// Usługa oferuje metody sieciowe dla programu mobilnego ewydawka
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public partial class ws_wydawka : System.Web.Services.WebService
    {
        /// <summary>
        /// Connection object built from these three strings; every query, update, insert, delete
        /// and log call in this class goes through it.
        /// </summary>
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "ewydawka");
        Proste zmr = new Proste();
        getID zmi = new getID();
        ws_sys_procs zms = new ws_sys_procs();
        ws_emag_procs zmm = new ws_emag_procs();
        int hourgraniczna = 12;
        /// <summary>
        /// Column of the issued-document lines that the "niewydane_0" listing mode sums and
        /// compares against the ordered quantity.
        /// </summary>
        string polewydanie1 = "ilosc_zwazonaszt";

        /// <summary>
        /// Returns one row per order on the given day with the customer short name, order id,
        /// document kind label and a count of issued document kinds. The run number kurs picks the
        /// quantity column: kurs "2" sums zdzz.ilosc2, joins dzk.kier_id2 and matches
        /// zmiany_nr='2'. tryb "niewydane" or "niewydane_0" adds a filter that keeps only orders
        /// not yet fully issued. Any other tryb adds nothing.
        /// </summary>
        [WebMethod]
        public string Wypisz_zam_Kontrahenci_dla_kier(string user, string g, string idurzadzenia, string kurs, string kier_skrot, string tryb, string dzienYYYYMMDD, string GrupaKon)
        {
            try
            {
                // A token failure returns the same "Błąd" text as an exception, so the caller
                // cannot tell the two apart.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_zam_Kontrahenci_dla_kier"))
                { return "Błąd"; };
                // kurs is pasted into column names and into zmiany_nr, so only digits pass. A null
                // kurs skips this check. An empty kurs passes because All is true on an empty
                // sequence, and it yields the bare column names ilosc and kier_id.
                if (kurs != null && !kurs.All(char.IsDigit))
                { return "Błąd"; };
                // Only the yyyy-MM-dd form parses. Any other form throws, and the catch below
                // turns it into "Błąd".
                DateTime piszdzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                // statement3 collects product and customer filters for order lines (aliases
                // zdzz/zdz). statement3dummy repeats the same filters for issued-document lines
                // (aliases dzz/dz), so both sides of every comparison are filtered alike.
                string statement3 = "";
                string statement3dummy = "";

                // statement4 limits orders by route through dok_zam_kierowcy. statement5 limits
                // issued documents by route through their id_trasy.
                string statement4 = "";
                string statement5 = "";

                // An empty kier_skrot means no route filter. A null one throws on Equals and ends
                // in "Błąd".
                if (!kier_skrot.Equals(""))
                {
                    // The order must have a driver-assignment row whose run-specific kier_id
                    // column points at an S_trasyzam row with this route name. Orders without a
                    // dok_zam_kierowcy row get null from the left join and fall out.
                    statement4 = statement4 + " and (select top 1 1 from [S_trasyzam] as kie where dzk.kier_id" + zmr.ReplaceAmrykany(kurs) + "= kie.ID_KierTr" +
                                            " and [NAZWA_TRASY] = '" + zmr.ReplaceAmrykany(kier_skrot) + "')=1";
                    statement5 = statement5 + " and (select top 1 1 from [S_trasyzam] as kie where dz.id_trasy= kie.ID_KierTr" +
                                            " and [NAZWA_TRASY] = '" + zmr.ReplaceAmrykany(kier_skrot) + "')=1";
                }

                //Act_GrupaAso
                string tmzp2 = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                // The helper returns "" both when the device has no value and when the lookup
                // fails, and either way no filter is added.
                if (!tmzp2.Equals(""))
                {
                    // A value without quotes is wrapped as one SQL string literal. A value that
                    // already contains a quote is pasted as given, for example a prepared list
                    // like 'A','B'.
                    if (!tmzp2.Contains("'"))
                    {
                        tmzp2 = "'" + tmzp2 + "'";
                    }
                    // Keeps order lines whose product has grupa6 equal to the device's Grupaaso
                    // value.
                    statement3 = statement3 + " and (select top 1 1 from Produkty as pp" +
                                        " where pp.prod_id=zDZZ.prod_id and pp.grupa6=" + tmzp2 + ")=1";
                    statement3dummy = statement3dummy + " and (select top 1 1 from Produkty as pp" +
                                        " where pp.prod_id= DZZ.prod_id and pp.grupa6=" + tmzp2 + ")=1";
                }
                //GrupaProd
                string tmzp3 = SYS_GrupaProd_s_waga(user, g, idurzadzenia);
                if (!tmzp3.Equals(""))
                {
                    if (!tmzp3.Contains("'"))
                    {
                        tmzp3 = "'" + tmzp3 + "'";
                    }
                    // Keeps lines whose product's production group has a non-empty Grupa_w_Zam in
                    // the device's GrupaProd list.
                    statement3 = statement3 + " and (select top 1 1 from produkty as p inner join S_Grupy_Produkcyjne as pp on p.prod_id=zdzz.prod_id" +
                                      " where pp.id_grprod=p.id_grprod" +
              " and Grupa_w_Zam<>''" +
                    " and Grupa_w_Zam in (" + tmzp3 + "))=1";
                    statement3dummy = statement3dummy + " and (select top 1 1 from produkty as p inner join S_Grupy_Produkcyjne as pp on p.prod_id=   dzz.prod_id" +
                                                        " where pp.id_grprod=p.id_grprod" +
                                                            " and Grupa_w_Zam<>''" +
                                                            " and Grupa_w_Zam in (" + tmzp3 + "))=1";
                }
                //RodzajAso
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie") == "1")
                {
                    statement3 = statement3 + " and (select top 1 1 from Produkty_parametry as pp" +
                        " where pp.prod_id=zDZZ.prod_id and pp.act_Ewydawka<>0)=1";
                    statement3dummy = statement3dummy + " and (select top 1 1 from Produkty_parametry as pp" +
                                        " where pp.prod_id= DZZ.prod_id and pp.act_Ewydawka<>0)=1";

                    // Restricts products to the rodzaj values set for the device, for example 'T'
                    // or a quoted list.
                    string tmzp99 = SYS_RodzajAso_s_waga(user, g, idurzadzenia);

                    if (!tmzp99.Equals(""))
                    {
                        if (!tmzp99.Contains("'"))
                        {
                            tmzp99 = "'" + tmzp99 + "'";
                        }
                        statement3 = statement3 + " and (select top 1 1 from Produkty as pp" +
                                            " where pp.prod_id=zDZZ.prod_id and pp.rodzaj in(" + tmzp99 + "))=1";
                        statement3dummy = statement3dummy + " and (select top 1 1 from Produkty as pp" +
                                                           " where pp.prod_id= DZZ.prod_id and pp.rodzaj in(" + tmzp99 + "))=1";
                    }
                }//Act
                else
                {
                    string tmzp99 = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!tmzp99.Equals(""))
                    {
                        if (!tmzp99.Contains("'"))
                        {
                            tmzp99 = "'" + tmzp99 + "'";
                        }
                        statement3 = statement3 + " and (select top 1 1 from Produkty as pp" +
                                            " where pp.prod_id=zDZZ.prod_id and pp.rodzaj in(" + tmzp99 + "))=1";
                        statement3dummy = statement3dummy + " and (select top 1 1 from Produkty as pp" +
                                                           " where pp.prod_id= DZZ.prod_id and pp.rodzaj in(" + tmzp99 + "))=1";
                    }

                }



                //GrupaKon
                if (!GrupaKon.Equals(""))
                {
                    statement3 = statement3 + " and (select top 1 1 from [S_Grupy_Kontrahentow] as gk" +
                            " inner join kontrahenci as k on gk.id_GrKonh=k.id_gr_konh" +
                            " where zdz.konh_id=k.konh_id" +
                            " and gk.[Grupa_Konh] = '" + zmr.ReplaceAmrykany(GrupaKon) +
                            "')=1";
                    statement3dummy = statement3dummy + " and (select top 1 1 from [S_Grupy_Kontrahentow] as gk" +
                          " inner join kontrahenci as k on gk.id_GrKonh=k.id_gr_konh" +
                          " where dz.konh_id=k.konh_id" +
                          " and gk.[Grupa_Konh] = '" + zmr.ReplaceAmrykany(GrupaKon) +
                          "')=1";
                }


                string oddzial;
                string separate;
                oddzial = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                separate = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");
                // When the pma176 setting is non-empty, it is turned into a production-group id
                // and products must belong to it. The id is pasted without quotes, so it must be
                // valid SQL as it stands.
                if (!oddzial.Equals(""))
                {
                    string currentGrprod = zms.SYS_GrProdID(user, g, idurzadzenia, oddzial);

                    // With pma177 set to "1", products of rodzaj 'T' also pass regardless of their
                    // production group.
                    if (separate.Equals("1"))
                    {
                        statement3 = statement3 + " and (select top 1 1 from Produkty as pp" +
                                    " where pp.prod_id=zDZZ.prod_id and (pp.id_grprod=" + currentGrprod + " " +
                                              "   or Pp.rodzaj='T'))=1";
                        statement3dummy = statement3dummy + " and (select top 1 1 from Produkty as pp" +
                           " where pp.prod_id= DZZ.prod_id and (pp.id_grprod=" + currentGrprod + " " +
                                    "   or Pp.rodzaj='T'))=1";
                    }
                    else
                    {
                        statement3 = statement3 + " and (select top 1 1 from Produkty as pp" +
                       " where pp.prod_id=zDZZ.prod_id and (pp.id_grprod=" + currentGrprod + " " +
                                 "   ))=1";
                        statement3dummy = statement3dummy + " and (select top 1 1 from Produkty as pp" +
                           " where pp.prod_id= DZZ.prod_id and (pp.id_grprod=" + currentGrprod + " " +
                                    "   ))=1";
                    }
                }
                string statement;
                string[] welist;

                // Placeholders in this template: {1} kurs, {2} statement4, {4} order-date filter,
                // {5} statement3, {6} statement3dummy, {7} document-date filter. dok maps the
                // order's own tryb column 0..5 to a short label, and anything else gives '???'.
                // bylowydanie adds one per document kind (dd, non-collective fak, rw, dar, fwe)
                // that has at least one matching line for this order and run, giving text from "0"
                // to "5". For example, an order with a dd and an rw document shows "2". The WHERE
                // keeps only orders whose filtered ilosc{kurs} total is nonzero.
                statement = string.Format(@"SELECT 
                    k.konh_naz_skrot ,zdz.zam_id
                    , (case when tryb=0 then 'fak' else (case when tryb=1 then 'dd' else (case when tryb=2 then 'par' else (case when tryb=3 then 'rw' else (case when tryb=4 then 'fwe' else (case when tryb=5 then 'dar' else '???' end) end) end) end) end) end) as dok
                            ,replace(cast(
                            isnull((select top 1 1
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                      and dz.zmiany_nr='{1}' 
                                      {7}
                                      {6}
                                    ) ,0)  
                            +isnull((select top 1 1
                                    from  [dok_fak] as dz inner join [dok_fak_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                      and dz.zmiany_nr='{1}'  and zbiorcza=0
                                      {7}
                                      {6}
                                      ) ,0)
                            +isnull((select top 1 1
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                      and dz.zmiany_nr='{1}' 
                                      {7}
                                      {6}
                                      ) ,0)
                            +isnull((select top 1 1
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                      and dz.zmiany_nr='{1}' 
                                      {7}
                                      {6}
                                    ) ,0)  
                            +isnull((select top 1 1
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                      and dz.zmiany_nr='{1}' 
                                      {7}
                                      {6}
                                    ) ,0) as nvarchar),'.000000','.0') as bylowydanie

                    FROM kontrahenci as k inner join [dok_zam] as zdz on zdz.konh_id=k.konh_id  
                    left join [dok_zam_kierowcy] as dzk on zdz.zam_id=dzk.zam_id  
                    where isnull((select sum(zdzz.ilosc{1}) from [dok_zam_zawart] as zdzz where zdz.zam_id=zdzz.zam_id {5}) ,0)<>0
                        {2} {4}", zmr.ReplaceAmrykany(kier_skrot), zmr.ReplaceAmrykany(kurs),
                                                      statement4,
                                                      statement5,
                                                      " and " + zmr.Dat(user, g, idurzadzenia, piszdzien.Date, "zDz.DATA", piszdzien.Date),
                                                          statement3,
                                                          statement3dummy,
                                                      @" and " + zmr.Dat(user, g, idurzadzenia, piszdzien.Date, "Dz.ddout_data_wyst", piszdzien.Date));


                // Placeholder numbers here differ from the main template: {3} statement5, {5}
                // document-date filter, {6} statement3, {7} statement3dummy. An order stays listed
                // only if it has no DOK_PARAMETRY2 row with parameter 1, kind 1 and wartoscl=1,
                // and its count of nonzero ordered lines differs from its count of issued lines
                // across dd, rw, dar, fwe and par. Example: 3 ordered lines with 2 issued gives
                // 3<>2, so it is listed. With 3 issued the order drops out.
                if (tryb == "niewydane")
                {
                    // Kind 1 is the same dok_rodz_id that DOK_PARAMETRY2_setL writes, so a
                    // parameter-1 value of 1 set there hides the order here.
                    int tmp_dok_rodz_id = 1;
                    statement = statement + string.Format(@" 
                    and (select top 1 1 from DOK_PARAMETRY2 as dp2 where dp2.id_parametru=1 and  dp2.dok_rodz_id=" + tmp_dok_rodz_id + @" and  dp2.dok_id=zdz.zam_id and wartoscl=1) is null
                    and  isnull((select sum(1) from [dok_zam_zawart] as zdzz where  zdzz.ilosc{1}<>0 and zdz.zam_id=zdzz.zam_id {6}) ,0)
                    <>
                    isnull((select sum(1) from [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                      where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                        and dz.zmiany_nr='{1}' 
                        {3}
                        {5}
                        {7}
                    ) ,0)  
                    +isnull((select sum(1)
                          from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                          where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                            and dz.zmiany_nr='{1}' 
                            {3}
                            {5}
                            {7}
                          ) ,0)
                    +isnull((select sum(1)
                                from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                  and dz.zmiany_nr='{1}' 
                                  {3}
                                  {5}
                                  {7}
                                ) ,0)
                    +isnull((select sum(1)
                                from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                  and dz.zmiany_nr='{1}' 
                                  {3}
                                  {5}
                                  {7}
                                ) ,0)
                    +isnull((select sum(1)
                                from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                and dz.zmiany_nr='{1}' 
                                  {3}
                                  {5}
                                  {7}
                                ) ,0)
                    ", zmr.ReplaceAmrykany(kier_skrot), zmr.ReplaceAmrykany(kurs),
                                  statement4,
                                  statement5,
                                  " and " + zmr.Dat(user, g, idurzadzenia, piszdzien.Date, "zDz.DATA", piszdzien.Date), @" and " + zmr.Dat(user, g, idurzadzenia, piszdzien.Date, "Dz.ddout_data_wyst", piszdzien.Date),
                                      statement3,
                                      statement3dummy);
                }
                else if (tryb == "niewydane_0")
                {
                    // Compares quantities instead of line counts, and has no DOK_PARAMETRY2 check.
                    // Example: ilosc{kurs} summing to 10 against 6 in the polewydanie1 column
                    // across dd, rw, dar, fwe and par gives 10<>6, so the order is listed.
                    statement = statement + string.Format(@" 
                    and  isnull((select sum(zdzz.ilosc{1}) from [dok_zam_zawart] as zdzz where       zdz.zam_id=zdzz.zam_id  {6}) ,0)<>
                    isnull((select sum(dzz." + polewydanie1 + @") from [dok_dd] as dz inner join [dok_dd_zawart] as dzz on          dz.ddout_id=dzz.ddout_id
                      where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                        and dz.zmiany_nr='{1}' 
                        {3}
                        {5}
                        {7}
                    ) ,0)  
                    +isnull((select sum(dzz." + polewydanie1 + @")
                          from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                          where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                            and dz.zmiany_nr='{1}' 
                            {3}
                            {5}
                            {7}
                          ) ,0)
                    +isnull((select sum(dzz." + polewydanie1 + @")
                                from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                  and dz.zmiany_nr='{1}' 
                                  {3}
                                  {5}
                                  {7}
                                ) ,0)
                    +isnull((select sum(dzz." + polewydanie1 + @")
                                from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                  and dz.zmiany_nr='{1}' 
                                  {3}
                                  {5}
                                  {7}
                                ) ,0)
                    +isnull((select sum(dzz." + polewydanie1 + @")
                                from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                and dz.zmiany_nr='{1}' 
                                  {3}
                                  {5}
                                  {7}
                                ) ,0)
                    ", zmr.ReplaceAmrykany(kier_skrot), zmr.ReplaceAmrykany(kurs),
                                  statement4,
                                  statement5,
                                  " and " + zmr.Dat(user, g, idurzadzenia, piszdzien.Date, "zDz.DATA", piszdzien.Date), @" and " + zmr.Dat(user, g, idurzadzenia, piszdzien.Date, "Dz.ddout_data_wyst", piszdzien.Date),
                                      statement3,
                                      statement3dummy);
                }

                // Appended last so it follows any mode filter added above.
                statement = statement + string.Format(@" order by k.konh_numer ");


                // Column names read from each result row, in this output order.
                welist = new string[4] { "konh_naz_skrot", "zam_id", "dok", "bylowydanie" };
                // Passes "#" and "!@$!" as the separators that join the selected values into the
                // single string returned to the client.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, statement, welist, "#", "!@$!");

            }
            catch (Exception er)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_zam_Kontrahenci_dla_kier:" + er.ToString());

                return "Błąd";
            }

        }

        /// <summary>
        /// Reads Grupaaso for the device from s_wagi and returns the first value from SQL_Select.
        /// An empty device id is replaced by "0" for both the lookup and the log calls. Any
        /// exception is logged and turned into "", which the listing treats as no filter.
        /// SYS_RodzajAso_s_waga and SYS_GrupaProd_s_waga follow the same steps for the RodzajAso
        /// and GrupaProd columns.
        /// </summary>
        public string SYS_GrupaAso_s_waga(string user, string g, string idurzadzenia)
        {
            if (idurzadzenia.Equals(""))
            {
                idurzadzenia = "0";
            }
            pb1.dologuIU(user, g, idurzadzenia, "SYS_GrupaAso_s_waga:" + idurzadzenia);
            string statement = string.Format(@"Select top 1 Grupaaso from s_wagi where IDwagi='" + zmr.ReplaceAmrykany(idurzadzenia) + "'");
            try
            {
                string[] wyg = new string[1] { "Grupaaso" };
                string res = pb1.SQL_Select(user, g, idurzadzenia, statement, wyg)[0];
                pb1.dologuIU(user, g, idurzadzenia, "Grupaaso:" + res);
                return res;
            }
            catch (Exception er)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_GrupaAso_s_waga:" + er.ToString());
                return "";
            }
        }


        /// <summary>
        /// Same steps as SYS_GrupaAso_s_waga, reading RodzajAso. The listing uses the result in a
        /// rodzaj IN (...) filter.
        /// </summary>
        public string SYS_RodzajAso_s_waga(string user, string g, string idurzadzenia)
        {
            if (idurzadzenia.Equals(""))
            {
                idurzadzenia = "0";
            }
            pb1.dologuIU(user, g, idurzadzenia, "SYS_RodzajAso_s_waga:" + idurzadzenia);
            string statement = string.Format(@"Select top 1 RodzajAso from s_wagi where IDwagi='" + zmr.ReplaceAmrykany(idurzadzenia) + "'");
            try
            {
                string[] wyg = new string[1] { "RodzajAso" };
                string res = pb1.SQL_Select(user, g, idurzadzenia, statement, wyg)[0];
                pb1.dologuIU(user, g, idurzadzenia, "SYS_RodzajAso_s_waga:" + res);
                return res;
            }
            catch (Exception er)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_RodzajAso_s_waga:" + er.ToString());
                return "";
            }
        }

        /// <summary>
        /// Same steps as SYS_GrupaAso_s_waga, reading GrupaProd. The listing uses the result in a
        /// Grupa_w_Zam IN (...) filter.
        /// </summary>
        public string SYS_GrupaProd_s_waga(string user, string g, string idurzadzenia)
        {
            if (idurzadzenia.Equals(""))
            {
                idurzadzenia = "0";
            }
            pb1.dologuIU(user, g, idurzadzenia, "SYS_GrupaProd_s_waga:" + idurzadzenia);
            string statement = string.Format(@"Select top 1 GrupaProd from s_wagi where IDwagi='" + zmr.ReplaceAmrykany(idurzadzenia) + "'");
            try
            {
                string[] wyg = new string[1] { "GrupaProd" };
                string res = pb1.SQL_Select(user, g, idurzadzenia, statement, wyg)[0];
                pb1.dologuIU(user, g, idurzadzenia, "SYS_GrupaProd_s_waga:" + res);
                return res;
            }
            catch (Exception er)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_GrupaProd_s_waga:" + er.ToString());
                return "";
            }
        }








        /// <summary>
        /// Passes through with "ActEWydawka" as the last argument. No token check is made in this
        /// method.
        /// </summary>
        [WebMethod]
        public string SYS_ListaUserow(string user, string g, string idurzadzenia, string stanowisko, string Lokalizacja)
        {
            return zms.SYS_ListaUserow(user, g, idurzadzenia, stanowisko, Lokalizacja, "ActEWydawka");
        }

        /// <summary>
        /// Passes through to zms with no token check in this method.
        /// </summary>
        [WebMethod]
        public string SYS_rodzaj_z_ID_urzadzenia(string user, string g, string idurzadzenia)
        {
            return zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia);
        }


        /// <summary>
        /// An empty logout result is returned as "!pusta!", so the client never gets an empty
        /// string on success. Exceptions become "Błąd".
        /// </summary>
        [WebMethod]
        public string SYS_Wyloguj(string user, string g, string idurzadzenia)
        {
            try
            {
                string ret = zms.SYS_Wyloguj_prv(user, g, idurzadzenia, "ActEWydawka");
                if (ret.Equals(""))
                {
                    ret = "!pusta!";
                }
                return ret;
            }
            catch (Exception er)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eSYS_Wyloguj" + er.ToString());
                return "Błąd";
            }
        }

        [WebMethod]
        public string SYS_CzyLogowanieOk(string user, string g, string idurzadzenia, string stanowisko, string Password)
        {

            // idurzadzenia is not passed on, and stanowisko and Password go to the login check
            // together with "ActEWydawka".
            return zms.SYS_CzyLogowanieOk_prv(user, g, stanowisko, Password, "ActEWydawka");

        }


        /// <summary>
        /// Finds the issued document of kind dokum for the customer, day, run, route and production
        /// group, and marks it printable. The token check sits outside the try, so an exception
        /// thrown there is not caught by this method.
        /// </summary>
        [WebMethod]
        public string drukuj_dokument(string user, string g, string idurzadzenia, string konh_naz_skrot, string dzienYYYYMMDD, string dokum, string Sklep, string Magazyn, string GrupaProd, string kurs, string trasa, string id_dok_zalezny, string zamid, string tryb)
        //dokum=fak,rw,dd
        //konh_naz_skrot=skrót kontrahenta
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "drukuj_dokument"))
            { return "Błąd"; };

            try
            {
                string u1 = "";
                // dokum "rw", "dd" or "fak" in any letter case picks the table. Any other value
                // leaves u1 empty.
                if (dokum.ToLower().Equals("rw"))
                {
                    u1 = "dok_rw";
                }
                else if (dokum.ToLower().Equals("dd"))
                {
                    u1 = "dok_dd";
                }
                else if (dokum.ToLower().Equals("fak"))
                {
                    u1 = "dok_fak";
                }
                pb1.dologuIU(user, g, idurzadzenia, "drukuj_dokument:" + u1);
                //find id
                string grupaproduk = "";
                // With tryb "1" the production group comes from the order's id_grprod, turned into
                // a group by SYS_IDGrProd. Otherwise the GrupaProd argument is used as given.
                if (tryb.Equals("1"))
                {
                    string statement4 = "Select top 1 id_grprod from dok_zam where zam_id='" + zmr.ReplaceAmrykany(zamid) + "'";
                    string[] Nazwa4 = new string[1];
                    Nazwa4[0] = "id_grprod";
                    string currentGrprod = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, statement4, Nazwa4).ToUpper();
                    grupaproduk = zms.SYS_IDGrProd(user, g, idurzadzenia, currentGrprod);
                }
                else
                {
                    grupaproduk = GrupaProd;
                }
                DateTime piszdzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                string zwrocono = zmi.Get_DDOUT_ID(user, g, idurzadzenia, pb1, piszdzien, u1, konh_naz_skrot, Sklep, Magazyn, grupaproduk, "", kurs,
                                                                false, trasa, id_dok_zalezny, "");
                // An empty result or "brak" in any case means no matching document, and the client
                // gets "Brak".
                if (zwrocono.Equals("") || zwrocono.ToLower().Equals("brak"))
                {
                    return "Brak";
                }
                //zmiana mozna_drukowac
                string updt = string.Format("Update {0} set mozna_drukowac=getdate(),mozna_drukowac_drukowano=null,drukowano=0 from {0} \twhere ddout_id = '{1}'", u1, zmr.ReplaceAmrykany(zwrocono));


                // Whatever text Sql_Update returns is passed straight back to the client.
                string ret = pb1.Sql_Update(user, g, idurzadzenia, updt, "mozna_drukowac");




                return ret;
            }
            catch (Exception er)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:drukuj_dokument:" + er.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Approves dispatch of run kurs on the given day for route trasa, using per-route settings
        /// stored under "CzyZatwierdzonojużkurs_dta"/"_kurs" and "ostatnikurspocket_dta"/"_kurs"
        /// plus the route name. Trace: with approval at day D run 2 and last pocket run D run 2, a
        /// request for D run 3 passes every check and saves D run 3. A later request for D run 2 is
        /// refused because 3&gt;2. Repeating D run 3 is refused as already approved, because the
        /// approval (D,3) now differs from the pocket value (D,2).
        /// </summary>
        [WebMethod]
        public string Zezwalaj_na_wysylke(string user, string g, string idurzadzenia, string dzienYYYYMMDD, string Sklep, string Magazyn, string GrupaProd, string kurs, string trasa, string tryb, string GrupaKon)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zezwalaj_na_wysylke"))
            { return "Błąd"; };
            try
            {
                //czy juz dozwolono
                pb1.dologuIU(user, g, idurzadzenia, "Zezwalaj_na_wysylke:" + trasa + " " + kurs);
                // A route is required because every settings key includes it. A null trasa throws
                // and ends in "Błąd".
                if (trasa.Equals(""))
                {
                    return "Brak wybranego kierowcy/trasy." +
                        "operacja anulowana";
                }
                // The stored approval date must parse as yyyy-MM-dd, or the method returns "Błąd".
                DateTime dzien1 = DateTime.ParseExact(
                    zms.SYS_Setup_zm_Progr_READ_DTA(user, g, idurzadzenia, "CzyZatwierdzonojużkurs_dta" + trasa)
                    , "yyyy-MM-dd", CultureInfo.InvariantCulture);
                DateTime piszdzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                // An approval already recorded for a later day blocks any earlier day.
                if (dzien1.Date > piszdzien.Date)
                {
                    return "Zezwolono już na wysłanie w następnych dniach (" +
                        zms.SYS_Setup_zm_Progr_READ_DTA(user, g, idurzadzenia, "CzyZatwierdzonojużkurs_dta" + trasa) +
                        ")." +
                        "operacja anulowana";
                }
                else if (zms.SYS_Setup_zm_Progr_READ_DTA(user, g, idurzadzenia, "CzyZatwierdzonojużkurs_dta" + trasa).Equals(dzienYYYYMMDD) &&
                    zmr.varlong(zms.SYS_Setup_zm_Progr_READ(user, g, idurzadzenia, "CzyZatwierdzonojużkurs_kurs" + trasa)) > zmr.varlong(kurs))
                {
                    return "Zezwolono już na wysłanie dalszego kursu (" +
                        zms.SYS_Setup_zm_Progr_READ(user, g, idurzadzenia, "CzyZatwierdzonojużkurs_kurs" + trasa) +
                        ")." +
                        "operacja anulowana";
                }
                else if (!(zms.SYS_Setup_zm_Progr_READ_DTA(user, g, idurzadzenia, "CzyZatwierdzonojużkurs_dta" + trasa) ==
                    zms.SYS_Setup_zm_Progr_READ_DTA(user, g, idurzadzenia, "ostatnikurspocket_dta" + trasa)) ||
                    zmr.varlong(zms.SYS_Setup_zm_Progr_READ(
                    user, g, idurzadzenia, "CzyZatwierdzonojużkurs_kurs" + trasa))
                    !=
                    zmr.varlong(zms.SYS_Setup_zm_Progr_READ(user, g, idurzadzenia, "ostatnikurspocket_kurs" + trasa)))
                {
                    return "już zezwolono na wysyłanie kursu";
                }
                else
                {

                    // The date and run are saved before the optional RW update, so they stay
                    // recorded even if that update throws.
                    zms.SYS_Setup_zm_Progr_SAVE_DTA(user, g, idurzadzenia, "CzyZatwierdzonojużkurs_dta" + trasa, piszdzien.Date);
                    zms.SYS_Setup_zm_Progr_SAVE(user, g, idurzadzenia, "CzyZatwierdzonojużkurs_kurs" + trasa, kurs);
                    // tryb "1" also marks that day's RW documents for the route's driver id and
                    // this run with drukowano=-1.
                    if (tryb.Equals("1")) //1 -dok_zam_kierowcy
                    {//procedura dla trasy i danego dnia - zatwierdz na wysyłanie rw
                        string KIER_ID = zmi.Get_KIER_ID(user, g, idurzadzenia, pb1,
                            trasa, kurs);
                        // The day is matched by year, month and day parts. KIER_ID and kurs are
                        // pasted unquoted, and kurs has no digit check in this method.
                        string statement5 =
                            string.Format(@"Update dok_rw set drukowano=-1 	from dok_rw " +
                                       @" where Year(ddout_data_wyst)=" + piszdzien.Year +
                                       @"  and Month(ddout_data_wyst)=" + piszdzien.Month +
                                       @"  and Day(ddout_data_wyst)=" + piszdzien.Day +
                                           "" +
                                            " and  id_trasy=" +
                                             KIER_ID
                                             + @" and zmiany_nr=" + kurs + "");
                        // Optional customer-group limit on the RW rows, in the same form as in the
                        // listing.
                        if (!GrupaKon.Equals(""))
                        {
                            statement5 = statement5 + " and (select top 1 1 from [S_Grupy_Kontrahentow] as gk" +
                                " inner join kontrahenci as k on gk.id_GrKonh=k.id_gr_konh" +
                                " where dok_rw.konh_id=k.konh_id" +
                                " and gk.[Grupa_Konh] = '" + zmr.ReplaceAmrykany(GrupaKon) + @"')=1";
                        }
                        pb1.WykonajUPD(user, g, idurzadzenia, statement5);
                    }
                }
                return "ok";
            }
            catch (Exception er)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zezwalaj_na_wysylke:" + er.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Stores one WartoscL value for parameter id_parametru on order zamid under document kind
        /// 1, dated from dzienYYYYMMDD. Parameter 1 with value 1 is what hides an order from the
        /// listing's "niewydane" mode.
        /// </summary>
        [WebMethod]
        public string DOK_PARAMETRY2_setL(string user, string g, string idurzadzenia, string dzienYYYYMMDD, string dokum, string GrupaProd,
                         string id_dok_zalezny, string zamid, string tryb, string id_parametru, string WartoscL)
        //dokum=fak,rw,dd
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "DOK_PARAMETRY2_setL"))
            { return "Błąd"; };

            try
            {
                string u1 = "";
                if (dokum.ToLower().Equals("rw"))
                {
                    u1 = "dok_rw";
                }
                else if (dokum.ToLower().Equals("dd"))
                {
                    u1 = "dok_dd";
                }
                else if (dokum.ToLower().Equals("fak"))
                {
                    u1 = "dok_fak";
                }
                int tmp_dok_rodz_id = 1;
                pb1.dologuIU(user, g, idurzadzenia, "drukuj_dokument:" + u1);
                //find id

                if (tryb.Equals("1"))
                {
                    string statement4 = "Select top 1 id_grprod from dok_zam where zam_id='" + zmr.ReplaceAmrykany(zamid) + "'";
                    string[] Nazwa4 = new string[1];
                    Nazwa4[0] = "id_grprod";
                    string currentGrprod = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, statement4, Nazwa4).ToUpper();
                    zms.SYS_IDGrProd(user, g, idurzadzenia, currentGrprod);
                }
                pb1.dologuIU(user, g, idurzadzenia, "DOK_PARAMETRY2_setL");

                DateTime piszdzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                // The delete runs first so that a repeated call replaces the earlier value instead
                // of adding another row for the same order and parameter.
                string deletestatement = string.Format(@"delete from DOK_PARAMETRY2 where dok_id='{0}' and dok_rodz_id={1}  and id_parametru='{2}'", zmr.ReplaceAmrykany(zamid), tmp_dok_rodz_id, zmr.ReplaceAmrykany(id_parametru));
                pb1.WykonajDEL(user, g, idurzadzenia, deletestatement);
                // The date from zmr.DatS goes into an unquoted placeholder, so it has to supply a
                // complete SQL expression.
                string insertstatement = string.Format(@"Insert into [DOK_PARAMETRY2](dok_id,dok_rodz_id,id_parametru,ddout_data_wyst,WartoscL)
                Values('{0}',{1},'{2}',{3},'{4}')"
                    , zmr.ReplaceAmrykany(zamid), tmp_dok_rodz_id, zmr.ReplaceAmrykany(id_parametru), zmr.DatS(user, g, idurzadzenia, piszdzien.Date), zmr.ReplaceAmrykany(WartoscL));
                string zwrocono = pb1.WykonajIIN(user, g, idurzadzenia, insertstatement);

                pb1.dologuIU(user, g, idurzadzenia, "DOK_PARAMETRY2_setL:wyk");
                // Only the exact text "wykonano" from WykonajIIN counts as success. Any other
                // reply gives "Błąd".
                if (zwrocono.Equals("wykonano"))
                {
                    return "ok";
                }
                else
                {
                    return "Błąd";
                }


            }
            catch (Exception er)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:DOK_PARAMETRY2_setL:" + er.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns the product short name for the newest batch (highest id_parti) with this EAN, or
        /// "" when none is found. The table and the name expression come from pb1.Spartie() and
        /// pb1.Pskr().
        /// </summary>
        [WebMethod]
        public string DajNazSkrAsoDlaPartiZEan(string user, string g, string idurzadzenia, string ean)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "DajNazSkrAsoDlaPartiZEan"))
            { return "Błąd"; };

            try
            {//Wyciągnąć nazwę skróconą asortymentu dla danego parti ze skanu
                pb1.dologuIU(user, g, idurzadzenia,
                "DajNazSkrAsoDlaPartiZEan(end):" + ean);
                string statement8 = string.Format(@"SELECT top 1 s_partie.prod_id,"
                    + pb1.Pskr() + @" as prod_naz_skrot" +
                @"  FROM " + pb1.Spartie() + @" as s_partie inner join produkty on s_partie.prod_id =produkty.prod_id" +
                    @"  where s_partie.kodean='" + zmr.ReplaceAmrykany(ean.Replace(",", ".")) +
                    @"' order by s_partie.id_parti desc");
                string[] welist8 = new string[1] { "prod_naz_skrot" };
                string[] tabletor8 = pb1.SQL_Select(user, g, idurzadzenia, statement8, welist8);
                // An empty first value, which covers no match, is returned as "".
                if (tabletor8[0].Equals(""))
                {
                    return "";
                }
                else return tabletor8[0];
            }
            catch (Exception er)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia,
                "DajNazSkrAsoDlaPartiZEan:Błąd - Błąd w zapytaniu odczyt produkty:"
                + ean + ":" + er.ToString());
                return "Błąd";
            }
        }
    }
}
