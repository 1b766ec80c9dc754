/*
 * Creates warehouse documents: a header row in the table named by Tablica and position rows in the
 * matching Tablica_ZAWART table. It keeps the stock table STANY_MAGAZYNOWE in step with each
 * position change, recomputes document totals and resolves prices. The position methods open a
 * transaction with begin_t and validate their input. They then insert a new position or add to the
 * matching existing one, call setmagazynDOK_ or the pair setmagazynDOKwyc_ and
 * setmagazynDOK_ilosc_, run Licznag_, and finish with commit_t or roollback_t. Stock changes are
 * staged in STANY_MAGAZYNOWE_WYC under a key of user, g, idurzadzenia and a GUID made fresh per
 * position call; one MERGE then adds the key's sums, so an update nets the negated old quantity
 * against the new one. All SQL is built as text, run through pb1, and results come back as strings
 * such as "wykonano", "ok", a new id or text starting with "Błąd".
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Globalization;

namespace welrotix {
    /// <summary>
    /// The transaction helpers and the data statements all go through this instance's pb1. A caller
    /// that needs one BEGIN TRAN ... COMMIT bracket around a document change and its stock update
    /// keeps every step on the same instance.
    /// </summary>
    public class ws_emag_procs {
        /// <summary>
        /// Used after an existing position has been changed. The stock delta is read back from the
        /// quantities stored in the position rows by setmagazynDOK, so the new stock effect follows
        /// whatever the UPDATE left in the row.
        /// </summary>
        public string setmagazynDOK_ilosc_(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string id_poz, string Ilosc, string myGuidString) {
            return setmagazynDOK(user, g, idurzadzenia, Tablica, ZwrotId, id_poz, myGuidString);
        }
        /// <summary>
        /// Used right after a new position is inserted. It stages the position's quantities under
        /// the GUID key and merges them into STANY_MAGAZYNOWE in the same call.
        /// </summary>
        public string setmagazynDOK_(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string id_poz, string myGuidString) {
            return setmagazynDOK(user, g, idurzadzenia, Tablica, ZwrotId, id_poz, myGuidString);
        }
        /// <summary>
        /// Refuses a new stock document dated ps unless the warehouse, production group and shop
        /// have an inventory (dok_rei) dated strictly before ps. Returns "ok" on success and a
        /// "Błąd:" text otherwise. wew_Dodaj_DOK_konh_naz_skrot rolls back when the answer is
        /// anything but "ok".
        /// </summary>
        public string Czy_mozna_dodac_dok_mag(string user, string g, string idurzadzenia, DateTime ps, string sklep, string magazyn, string grupaprod) {
            // Takes the newest non-partial inventory with status_id 0. Style 120 turns the sale
            // date into text starting "yyyy-mm-dd", and substring 1..10 keeps only that day part.
            // Each name is resolved to an id through top 1 lookups; a name with no match resolves
            // to 0 and so matches only rows stored with id 0.
            string t = string.Format(@" SELECT substring(convert(nvarchar,ddout_data_sprz,120),1,10) as dzien 
                    FROM dok_rei 
                    WHERE status_id=0 and czy_czesciowa=0
                      and MAGAZYN_ID =isnull((select top 1 mag_id from s_magazyny where nazwa='{0}'),0)
                      and id_grprod  =isnull((select top 1 id_grprod from S_Grupy_Produkcyjne where Grupa_w_Zam<>'' and Grupa_w_Zam='{1}'),0)
                      and id_sklepu  =isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{2}'),0)
                    order by ddout_data_sprz desc", SqlTekst(magazyn), SqlTekst(grupaprod), SqlTekst(sklep));
            string[] sqlname = new string[] { "dzien" };
            string[] odp = pb1.SQL_Select(user, g, idurzadzenia, t, sqlname);
            // No inventory at all for this combination also blocks the document, so a warehouse
            // must have had at least one inventory before receipts or transfers can be added
            // there.
            if (odp[0].Equals("")) {
                return "Błąd:Brak inwetaryzacji na tym magazynie(S:" + sklep + ",M:" + magazyn + ",G:" + grupaprod + ")";
            }
            pb1.dologuIU(user, g, idurzadzenia, "Czy_mozna_dodac:odpYYYYMMDD:" + odp[0]);
            // The comparison is >=, so an inventory on the same day as ps also blocks the
            // document. Only an inventory on an earlier day lets it through.
            if (zmr.ToDateTimeYYYYMMDD(odp[0]) >= ps) {
                return "Błąd:Jest nowsza inwetaryzacja(S:" + sklep + ",M:" + magazyn + ",G:" + grupaprod + ")";
            }
            return "ok";

        }
        /// <summary>
        /// Same check as the DateTime overload, but the document day arrives as text and is parsed
        /// with the same helper as the database value. The error texts start with lowercase "błąd";
        /// callers that test only for "ok" treat both overloads alike.
        /// </summary>
        public string Czy_mozna_dodac_dok_mag(string user, string g, string idurzadzenia, string dzienYYYYMMDD, string sklep, string magazyn, string grupaprod) {
            string t = string.Format(@" SELECT substring(convert(nvarchar,ddout_data_sprz,120),1,10) as dzien 
                    FROM dok_rei 
                    WHERE status_id=0 and czy_czesciowa=0
                      and MAGAZYN_ID =isnull((select top 1 mag_id from s_magazyny where nazwa='{0}'),0)
                      and id_grprod  =isnull((select top 1 id_grprod from S_Grupy_Produkcyjne where Grupa_w_Zam<>'' and Grupa_w_Zam='{1}'),0)
                      and id_sklepu  =isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{2}'),0)
                    order by ddout_data_sprz desc", SqlTekst(magazyn), SqlTekst(grupaprod), SqlTekst(sklep));
            string[] sqlname = new string[] { "dzien" };
            string[] odp = pb1.SQL_Select(user, g, idurzadzenia, t, sqlname);
            // Empty first element means the query found no inventory row for this warehouse, group
            // and shop.
            if (odp[0].Equals("")) {
                return "błąd:Brak inwetaryzacji na tym magazynie(S:" + sklep + ",M:" + magazyn + ",G:" + grupaprod + ")";
            }
            pb1.dologuIU(user, g, idurzadzenia, "Czy_mozna_dodac:odpYYYYMMDD:" + odp[0]);
            DateTime od = zmr.ToDateTimeYYYYMMDD(odp[0]);
            pb1.dologuIU(user, g, idurzadzenia, "Czy_mozna_dodac:dzienYYYYMMDD:" + dzienYYYYMMDD);
            DateTime ps = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
            // Same rule as the other overload: an inventory dated on or after the document day
            // refuses it.
            if (od >= ps) {
                return "błąd:Jest nowsza inwetaryzacja(S:" + sklep + ",M:" + magazyn + ",G:" + grupaprod + ")";
            }
            return "ok";

        }
        /// <summary>
        /// First half of a position update. It clears this call's staging rows and stages the
        /// current stored quantity of the position negated, but it merges nothing. The
        /// setmagazynDOK run that follows with the same guid sums these negative rows together with
        /// the new positive ones, so only the change reaches STANY_MAGAZYNOWE.
        /// </summary>
        public string setmagazynDOKwyc_(string user, string g, string idurzadzenia, string tablica, string dokid, string idpoz, string guid) {
            try {
                // Tablica goes into table names and dokid and idpoz go into the SQL unquoted, so
                // they must pass the name and integer checks. An empty idpoz is allowed and means
                // every position of the document.
                if (!NazwaTabeli(tablica) || !LiczbaCalkowita(dokid) || (!idpoz.Equals("") && !LiczbaCalkowita(idpoz))) {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:setmagazynDOKwyc:niepoprawne dane:" + tablica + ":" + dokid + ":" + idpoz);
                    return "Błąd";
                }
                string dodsql = "";
                // Both "" and "0" leave the position filter off, so the whole document is staged.
                // Example: idpoz "7" adds " AND ID_POZ=7".
                if ((!idpoz.Equals("")) && (!idpoz.Equals("0"))) {
                    dodsql = " AND ID_POZ=" + idpoz;
                }
                pb1.dologuIU(user, g, idurzadzenia, "WYC uaktualniam magazyn:" + tablica + ":" + dokid + ":" + idpoz);
                string Pole1 = "ILOSC_NA_MAGAZYN";
                string magtrybsql = "";
                // Inventory rows carry their counted quantity in ILOSC_stanfaktyczny; every other
                // type uses ILOSC_NA_MAGAZYN. For DOK_MMZ the first SELECT keeps only source-side
                // rows, whose tryb_kor is "-" or empty.
                if (tablica.ToUpper() == "DOK_REI") {
                    Pole1 = "ILOSC_stanfaktyczny";
                } else if (tablica.ToUpper() == "DOK_MMZ") {
                    magtrybsql = " and (tryb_kor='-' or tryb_kor='')";
                }
                // Removes earlier rows under the same key before staging. setmagazynDOK later sums
                // every row with this key, so leftovers from a repeated call with the same guid
                // would be counted twice.
                pb1.WykonajDEL(user, g, idurzadzenia, "delete from STANY_MAGAZYNOWE_WYC where userstr1='" + user + "_" + g + "_" + idurzadzenia + "_" + guid + "'");
                // Stages one row per matching position with pole1 set to minus the stored quantity
                // and pole2 0, keyed by {6}. The header's warehouse, group and shop are copied so
                // the later MERGE hits the same stock row the original insert created.
                string dodsqlhistoria = @"Insert into STANY_MAGAZYNOWE_WYC 
                            (userstr1
                            ,PROD_ID   
                            ,id_GrProd
                            ,id_sklepu
                            ,magazyn_id
                            ,ALOKACJA_ID
                            ,cenamag
                            ,id_parti
                            ,pole1
                            ,pole2
                            ,dzien)
                            select
                             '{6}'
                            ,PROD_ID  
                            ,id_GrProd
                            ,id_sklepu
                            ,MAGAZYN_ID    
                            ,zALOKACJA_ID
                            ,CENAMAG  
                            ,zid_parti
                            ,-{5}
                            ,0
                            ,ddout_data_sprz
                            FROM {2} as t inner join {2}_zawart as tz on t.ddout_id=tz.ddout_id WHERE t.DDOUT_ID={3} and t.status_id=0 " + magtrybsql + zmr.ReplaceAmrykany(dodsql) + "";
                // The template uses only {2} (table), {3} (document id), {5} (quantity column) and
                // {6} (staging key), so arguments 0, 1 and 4 are empty strings that only fill
                // positions.
                dodsqlhistoria = string.Format(dodsqlhistoria, "", "", zmr.ReplaceAmrykany(tablica), zmr.ReplaceAmrykany(dokid), "", Pole1, user + "_" + g + "_" + idurzadzenia + "_" + guid);
                // A transfer also moved goods into the target warehouse. The union adds the "+" or
                // empty tryb_kor rows with the na_ ids and the negated quantity in pole2, so the
                // later MERGE can reverse both sides.
                if (tablica.ToUpper() == "DOK_MMZ") {
                    magtrybsql = " and (tryb_kor='+' or tryb_kor='')";
                    dodsqlhistoria = dodsqlhistoria + string.Format(@" union all select  
                             '{6}'
                            ,PROD_ID  
                            ,na_id_GRProd
                            ,na_id_sklepu
                            ,na_id_Magazynu    
                            ,zALOKACJA_ID
                            ,CENAMAG  
                            ,zid_parti
                            ,0
                            ,-{5}
                            ,ddout_data_sprz
                            FROM {2} as t inner join {2}_zawart as tz on t.ddout_id=tz.ddout_id WHERE t.DDOUT_ID={3} and t.status_id=0 " + magtrybsql + zmr.ReplaceAmrykany(dodsql), "", "", zmr.ReplaceAmrykany(tablica), zmr.ReplaceAmrykany(dokid), "", Pole1, user + "_" + g + "_" + idurzadzenia + "_" + guid);
                }
                // Runs the staging INSERT; its result text is only logged. The method reports
                // "wykonano" whenever no exception occurred, and callers roll back on any other
                // answer.
                string wykonano1 = pb1.WykonajIIN(user, g, idurzadzenia, dodsqlhistoria);
                pb1.dologuIU(user, g, idurzadzenia, "WYC uaktualniam magazyn:" + tablica + ":" + dokid + ":" + idpoz + ":" + wykonano1);
                return "wykonano";
            } catch (Exception w) {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:setmagazynDOKwyc" + w.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Stages the stored quantities of one position (or of a whole document when idpoz is empty
        /// or "0") under the key user_g_idurzadzenia_guid. It then merges all rows of that key into
        /// STANY_MAGAZYNOWE, adding to ilosc_razem and to one movement column chosen by the
        /// document type. Rows already staged by setmagazynDOKwyc_ under the same key are included,
        /// which is how an update only adds the difference.
        /// </summary>
        private string setmagazynDOK(string user, string g, string idurzadzenia, string tablica, string dokid, string idpoz, string guid) {
            try {
                // Same input rule as setmagazynDOKwyc_, because the table name and the ids are
                // pasted into the SQL text.
                if (!NazwaTabeli(tablica) || !LiczbaCalkowita(dokid) || (!idpoz.Equals("") && !LiczbaCalkowita(idpoz))) {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:setmagazynDOK:niepoprawne dane:" + tablica + ":" + dokid + ":" + idpoz);
                    return "Błąd";
                }
                string dodsql = "";
                if ((!idpoz.Equals("")) && (!idpoz.Equals("0"))) {
                    // Restricts staging to one position; "" or "0" stages the whole document.
                    dodsql = " AND ID_POZ=" + idpoz.ToString();
                }
                pb1.dologuIU(user, g, idurzadzenia, "uaktualniam magazyn:" + tablica + ":" + dokid + ":" + idpoz);
                string Pole1 = "ILOSC_NA_MAGAZYN";
                string magtrybsql = "";
                // Transfers first stage only their source-side rows ("-" or empty tryb_kor);
                // inventories stage ILOSC_stanfaktyczny instead of ILOSC_NA_MAGAZYN.
                if (tablica.ToUpper() == "DOK_MMZ") {
                    magtrybsql = " and (tryb_kor='-' or tryb_kor='')";
                } else if (tablica.ToUpper() == "DOK_REI") {
                    Pole1 = "ILOSC_stanfaktyczny";
                }
                // Positive counterpart of the staging insert in setmagazynDOKwyc_: pole1 holds the
                // stored quantity as is. Unlike that method, nothing is deleted first, so any
                // negative rows already under the key stay and are summed with these.
                string dodsqlhistoria = @"Insert into STANY_MAGAZYNOWE_WYC 
                            (userstr1
                            ,PROD_ID   
                            ,id_GrProd
                            ,id_sklepu
                            ,magazyn_id
                            ,ALOKACJA_ID
                            ,cenamag
                            ,id_parti
                            ,pole1
                            ,pole2
                            ,dzien)
                            select
                             '{6}'
                            ,PROD_ID  
                            ,id_GrProd
                            ,id_sklepu
                            ,MAGAZYN_ID    
                            ,zALOKACJA_ID
                            ,CENAMAG  
                            ,zid_parti
                            ,{5}
                            ,0
                            ,ddout_data_sprz
                            FROM {2} as t inner join {2}_zawart as tz on t.ddout_id=tz.ddout_id WHERE t.DDOUT_ID={3} and t.status_id=0 " + magtrybsql + zmr.ReplaceAmrykany(dodsql) + "";
                // Only {2}, {3}, {5} and {6} occur in the template; the empty arguments just fill
                // positions 0, 1 and 4.
                dodsqlhistoria = string.Format(dodsqlhistoria, "", "", zmr.ReplaceAmrykany(tablica), zmr.ReplaceAmrykany(dokid), "", Pole1, user + "_" + g + "_" + idurzadzenia + "_" + guid);
                // Adds the target side of a transfer: "+" or empty tryb_kor rows, the na_
                // warehouse, group and shop ids, and the quantity in pole2 instead of pole1.
                if (tablica.ToUpper() == "DOK_MMZ") {
                    magtrybsql = " and (tryb_kor='+' or tryb_kor='')";
                    dodsqlhistoria = dodsqlhistoria + string.Format(@" union all select 
                             '{6}'
                             ,PROD_ID  
                            ,na_id_GRProd
                            ,na_id_sklepu
                            ,na_id_Magazynu    
                            ,zALOKACJA_ID
                            ,CENAMAG  
                            ,zid_parti
                            ,0
                            ,{5}
                            ,ddout_data_sprz
                            FROM {2} as t inner join {2}_zawart as tz on t.ddout_id=tz.ddout_id WHERE t.DDOUT_ID={3} and t.status_id=0 " + magtrybsql + zmr.ReplaceAmrykany(dodsql), "", "", zmr.ReplaceAmrykany(tablica), zmr.ReplaceAmrykany(dokid), "", Pole1, user + "_" + g + "_" + idurzadzenia + "_" + guid);
                }
                // Staging must finish before the MERGE below, because the MERGE reads its source
                // only from STANY_MAGAZYNOWE_WYC.
                string wykonano1 = pb1.WykonajIIN(user, g, idurzadzenia, dodsqlhistoria);
                pb1.dologuIU(user, g, idurzadzenia, "uaktualniam - wyc:" + tablica + ":" + dokid + ":" + idpoz + ":" + wykonano1);
                // op is the sign applied to pole1 in the running total, op2 the sign for pole2
                // (transfers only). sqlpole is the STANY_MAGAZYNOWE column that receives pole1,
                // and sqlpole2 the column that receives pole2.
                string op = "";
                string sqlpole = "";
                string sqlpole2 = "";
                string op2 = "+";
                // Maps each document table to its movement column and sign. Receipts, inventories
                // and returns add to ilosc_razem; issues such as DOK_FAK, DOK_RW, DOK_DD, DOK_DAR,
                // DOK_PRS, DOK_PW and DOK_MW subtract. The movement column itself always gets the
                // positive sum.
                if (tablica.ToUpper() == "DOK_PZ" || tablica.ToUpper() == "DOK_ZAK") {
                    sqlpole = "ilosc_zak";
                } else if (tablica.ToUpper() == "DOK_WZ") {
                    sqlpole = "ilosc_zak";
                } else if (tablica.ToUpper() == "DOK_REI") {
                    sqlpole = "ilosc_mmp";
                } else if (tablica.ToUpper() == "DOK_MMZ") {
                    // A transfer books the source side into ilosc_mmw with a negative effect on
                    // ilosc_razem, and the target side into ilosc_mmp with a positive one.
                    sqlpole = "ilosc_mmw";
                    op = "-";
                    sqlpole2 = "ilosc_mmp";
                } else if (tablica.ToUpper() == "DOK_PRS") {
                    sqlpole = "Ilosc_RnP";
                    op = "-";
                } else if (tablica.ToUpper() == "DOK_DZ") {
                    sqlpole = "Ilosc_zwr";
                } else if (tablica.ToUpper() == "DOK_DD") {
                    sqlpole = "Ilosc_rozch";
                    op = "-";
                } else if (tablica.ToUpper() == "DOK_DAR") {
                    sqlpole = "Ilosc_rozch";
                    op = "-";
                } else if (tablica.ToUpper() == "DOK_FAK") {
                    sqlpole = "Ilosc_rozch";
                    op = "-";
                } else if (tablica.ToUpper() == "DOK_RW") {
                    sqlpole = "Ilosc_rozch";
                    op = "-";
                } else if (tablica.ToUpper() == "DOK_PW") {
                    sqlpole = "Ilosc_zwrsw";
                    op = "-";
                } else if (tablica.ToUpper() == "DOK_PZS") {
                    sqlpole = "Ilosc_RnpZwr";
                } else if (tablica.ToUpper() == "DOK_PRP") {
                    sqlpole = "Ilosc_przych";
                } else if (tablica.ToUpper() == "DOK_MP") {
                    sqlpole = "ilosc_mmp";
                } else if (tablica.ToUpper() == "DOK_MW") {
                    sqlpole = "ilosc_mmw";
                    op = "-";
                }
                // Starts a CTE that groups the staged rows of this key by product, group, shop,
                // warehouse, allocation, stock price, batch and day.
                dodsqlhistoria = string.Format(@"
                    WITH SourceData AS (
                        SELECT 
                              PROD_ID   
                            ,id_GrProd
                            ,id_sklepu
                            ,magazyn_id
                            ,ALOKACJA_ID
                            ,cenamag
                            ,id_parti");
                // Without a second column the total is SUM(op pole1). Example for DOK_WZ (op "-"):
                // rows 5 and 3 give ilosc_razem_sum -8 and pole1_sum 8, so stock drops by 8 while
                // ilosc_zak grows by 8.
                if (sqlpole2 == "") {
                    dodsqlhistoria = dodsqlhistoria + string.Format(@"
                        ,SUM({0}pole1) AS ilosc_razem_sum
                        ,SUM(pole1) AS pole1_sum
                        ", op);
                } else {
                    // Transfers combine both sides: SUM(-pole1+pole2). With quantity 4, the source
                    // group (pole1 4, pole2 0) changes ilosc_razem by -4 and ilosc_mmw by 4. The
                    // target group (pole1 0, pole2 4) changes ilosc_razem by +4 and ilosc_mmp by
                    // 4.
                    dodsqlhistoria = dodsqlhistoria + string.Format(@"
                        ,SUM({0}pole1{1}pole2) AS ilosc_razem_sum
                        ,SUM(pole1) AS pole1_sum
                        ,SUM(pole2) AS pole2_sum
                        ", op, op2);
                }
                // The MERGE matches on the seven stock key columns. A matched row is increased by
                // the sums; an unmatched one is inserted with the sums as starting values. An
                // update's negative and positive staging rows fall into one group, so a change
                // from 5 to 8 adds 3.
                dodsqlhistoria = dodsqlhistoria + string.Format(@"
                            ,dzien
                        FROM STANY_MAGAZYNOWE_WYC
                        WHERE userstr1 = '{1}'
                        GROUP BY 
                              PROD_ID   
                            ,id_GrProd
                            ,id_sklepu
                            ,magazyn_id
                            ,ALOKACJA_ID
                            ,cenamag
                            ,id_parti
                            ,dzien
                    )
                    MERGE STANY_MAGAZYNOWE AS target
                    USING SourceData AS source
                    ON (
                        target.PROD_ID = source.PROD_ID AND
                        target.id_GrProd = source.id_GrProd AND
                        target.id_sklepu = source.id_sklepu AND
                        target.magazyn_id = source.magazyn_id AND
                        target.ALOKACJA_ID = source.ALOKACJA_ID AND
                        target.cenamag = source.cenamag AND
                        target.id_parti = source.id_parti 
                    )
                    WHEN MATCHED THEN
                        UPDATE SET 
                             target.ilosc_razem = target.ilosc_razem + source.ilosc_razem_sum
                            ,target.{0} = target.{0} + source.pole1_sum", sqlpole, user + "_" + g + "_" + idurzadzenia + "_" + guid);
                // Only transfers carry pole2, so the extra SET clause and the extra insert column
                // below are added together to keep the UPDATE and INSERT lists consistent.
                if (sqlpole2 != "") {
                    dodsqlhistoria = dodsqlhistoria + string.Format(@",target.{0} = target.{0} + source.pole2_sum", sqlpole2);
                }
                // The INSERT column list must stay in the same order as the VALUES list built
                // below. sqlpole2 is appended at the same place in both.
                dodsqlhistoria = dodsqlhistoria + string.Format(@"
                    WHEN NOT MATCHED THEN
                        INSERT (
                              PROD_ID   
                            ,id_GrProd
                            ,id_sklepu
                            ,magazyn_id
                            ,ALOKACJA_ID
                            ,cenamag
                            ,id_parti
                            ,ilosc_razem
                            ,{0}", sqlpole);
                if (sqlpole2 != "") {
                    dodsqlhistoria = dodsqlhistoria + string.Format(@",{0}", sqlpole2);
                }
                dodsqlhistoria = dodsqlhistoria + string.Format(@"
                            ,dzien
                        )
                        VALUES (
                              source.PROD_ID   
                            ,source.id_GrProd
                            ,source.id_sklepu
                            ,source.magazyn_id
                            ,source.ALOKACJA_ID
                            ,source.cenamag
                            ,source.id_parti
                            ,source.ilosc_razem_sum
                            ,source.pole1_sum");
                if (sqlpole2 != "") {
                    dodsqlhistoria = dodsqlhistoria + string.Format(@", source.pole2_sum");
                }
                // Closes the VALUES list with the day and ends the MERGE with the semicolon T-SQL
                // requires.
                dodsqlhistoria = dodsqlhistoria + string.Format(@",source.dzien);");
                // pb1 answers "brak" for this statement as well as for success in the transaction
                // helpers, and it is mapped to "wykonano". Callers compare the result with
                // "wykonano" and roll back on anything else.
                wykonano1 = pb1.WykonajUPD(user, g, idurzadzenia, dodsqlhistoria);
                pb1.dologuIU(user, g, idurzadzenia, "uaktualniam - magazyn:" + tablica + ":" + dokid + ":" + idpoz + ":" + wykonano1);
                if (wykonano1.ToLower().Equals("brak")) {
                    wykonano1 = "wykonano";
                }
                return wykonano1;
            } catch (Exception w) {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:setmagazynDOK" + w.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Creates a document header in Tablica and returns its new ddout_id, or the id of an
        /// existing matching header unless Tryb is "dodaj". Names of warehouse, shop, group,
        /// customer, line and payment data are resolved to ids inside the INSERT through top 1
        /// subqueries. Everything runs in one transaction: each refusal path calls roollback_t, and
        /// success calls commit_t.
        /// </summary>
        public string wew_Dodaj_DOK_konh_naz_skrot(string user, string g, string idurzadzenia, string Tablica, string kon_naz_skrot, string Magazyn, string NaMagazyn, string Sklep, string NaSklep, string GrupaProd, string NaGrupaProd, string Status, string LiniaNazwa, string id_dok_zalezny, DateTime ps, string kurs, string trasa, Boolean drukowano, string zamid, string mwp, string Tryb, string Nr_zm_prod) {
            // The token check runs before the transaction is opened, so a refused token leaves
            // nothing to roll back.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Dodaj_DOK_konh_naz_skrot")) {
                return "Błąd";
            }
            // Tablica becomes a table name and zamid, id_dok_zalezny, kurs and Nr_zm_prod are
            // written unquoted into the INSERT, so each non-empty one must be an integer.
            if (!NazwaTabeli(Tablica)
                || (!zamid.Equals("") && !LiczbaCalkowita(zamid))
                || (!id_dok_zalezny.Equals("") && !LiczbaCalkowita(id_dok_zalezny))
                || (!kurs.Equals("") && !LiczbaCalkowita(kurs))
                || (!Nr_zm_prod.Equals("") && !LiczbaCalkowita(Nr_zm_prod))) {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_DOK_konh_naz_skrot:niepoprawne dane:" + Tablica);
                return "Błąd";
            }
            try {
                // A transaction that did not start ends the call before anything is written.
                if (!begin_t(user, g, idurzadzenia).ToLower().Equals("wykonano")) {
                    return "Błąd";
                }
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_konh_naz_skrot:Magazyn:" + Magazyn);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_konh_naz_skrot:NaMagazyn:" + NaMagazyn);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_konh_naz_skrot:Sklep:" + Sklep);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_konh_naz_skrot:NaSklep:" + NaSklep);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_konh_naz_skrot:GrupaProd:" + GrupaProd);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_konh_naz_skrot:NaGrupaProd:" + NaGrupaProd);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_konh_naz_skrot:Tablica:" + Tablica);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_konh_naz_skrot:zamid:" + zamid);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_konh_naz_skrot:kon_naz_skrot:" + kon_naz_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_konh_naz_skrot:data:" + ps.ToString());

                // Documents that move stock into or out of the source warehouse are refused when a
                // newer inventory exists there. Other document types skip this check.
                if (Tablica.Equals("DOK_MMZ")
                    || Tablica.Equals("DOK_PZ")
                    || Tablica.Equals("DOK_ZAK")
                    || Tablica.Equals("DOK_WZ")
                    || Tablica.Equals("DOK_PRS")
                    || Tablica.Equals("DOK_PZS")
                    ) {
                    string w;
                    w = Czy_mozna_dodac_dok_mag(user, g, idurzadzenia, ps, Sklep, Magazyn, GrupaProd);
                    if (!w.Equals("ok")) {
                        roollback_t(user, g, idurzadzenia);
                        return w;
                    }
                }
                // A transfer also touches the target warehouse, so its NaSklep, NaMagazyn and
                // NaGrupaProd combination must pass the same inventory check.
                if (Tablica.Equals("DOK_MMZ")) {
                    string w;
                    w = Czy_mozna_dodac_dok_mag(user, g, idurzadzenia, ps, NaSklep, NaMagazyn, NaGrupaProd);
                    if (!w.Equals("ok")) {
                        roollback_t(user, g, idurzadzenia);
                        return w;
                    }
                }

                // Later code calls Tryb.ToLower(), so a null Tryb is turned into "" first.
                if (Tryb == null) {
                    Tryb = "";
                }
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_konh_naz_skrot:Tryb:" + Tryb);
                // An empty target warehouse becomes "0" for the MMZ and PRS/PZS lookups, where it
                // matches no named warehouse and the isnull makes the id 0.
                if (NaMagazyn.Equals("")) {
                    NaMagazyn = "0";
                }
                // id holds the result of zmi.Get_KIER_ID and is written into kier_id. It stays "0"
                // for the receipt, inventory, transfer and PRS/PZS types excluded below.
                string id = "0";
                if ((!(Tablica.ToUpper() == "DOK_PZ")) && (!(Tablica.ToUpper() == "DOK_ZAK")) && (!(Tablica.ToUpper() == "DOK_REI"))
                    && (!(Tablica.ToUpper() == "DOK_MMZ")) && (!(Tablica.ToUpper() == "DOK_PRS")) && (!(Tablica.ToUpper() == "DOK_PZS"))) {
                    pb1.dologuIU(user, g, idurzadzenia, "h4");
                    id = zmi.Get_KIER_ID(user, g, idurzadzenia, pb1, trasa, kurs);
                    // With mwp "KIEROWCY" the document's customer is replaced by the short name
                    // that zmi.Get_konh_naz_skrot returns for id. An empty answer aborts with
                    // "błąd:brak kierowcy".
                    if (mwp.ToUpper().Equals("KIEROWCY")) {
                        kon_naz_skrot = zmi.Get_konh_naz_skrot(user, g, idurzadzenia, id);
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_konh_naz_skrot:kier:kon_naz_skrot:" + kon_naz_skrot);
                        if (kon_naz_skrot.Equals("")) {
                            roollback_t(user, g, idurzadzenia);
                            return "błąd:brak kierowcy";
                        }
                    }
                }

                string f;
                f = "";
                // Unless Tryb is "dodaj", the zmi lookups may return an existing header for the
                // same data. A non-empty answer is committed and returned, so repeated calls reuse
                // one document instead of creating another.
                if (!Tryb.ToLower().Equals("dodaj")) {
                    if (Tablica.Equals("DOK_MMZ")) {
                        f = zmi.Get_DDOUT_IDNa(user, g, idurzadzenia, pb1, ps, Tablica, kon_naz_skrot, Sklep, NaSklep, Magazyn, NaMagazyn, GrupaProd, NaGrupaProd, zamid, kurs, drukowano, trasa, Nr_zm_prod);
                    } else {
                        f = zmi.Get_DDOUT_ID(user, g, idurzadzenia, pb1, ps, Tablica, kon_naz_skrot, Sklep, Magazyn, GrupaProd, zamid, kurs, drukowano, trasa, id_dok_zalezny, Nr_zm_prod);
                    }

                    if (f != "") {
                        commit_t(user, g, idurzadzenia);
                        return f;
                    }
                }

                // An empty Status gives "1" for inventories and "0" for every other type. Because
                // of this default, the stock reset at the end of this method runs for an inventory
                // only when Status "0" is passed explicitly.
                if (Status.Equals("")) {
                    if (Tablica.ToUpper() == "DOK_REI") {
                        Status = "1";
                    } else {
                        Status = "0";
                    }
                }
                if (id_dok_zalezny.Equals("")) {
                    id_dok_zalezny = "0";
                }
                string gk;
                gk = "";
                // Receipts get id_gk from the dependent dok_zpf document; without one it becomes
                // "0" so the unquoted value in the INSERT stays valid SQL.
                if (Tablica.ToUpper() == "DOK_PZ" || Tablica.ToUpper() == "DOK_ZAK") {
                    gk = zmi.Get_gk(user, g, idurzadzenia, "dok_zpf", id_dok_zalezny);
                    if (gk.Equals("")) {
                        gk = "0";
                    }
                }
                string e;
                e = "";
                // e and numer are SQL expressions from zmi, not finished values. They are pasted
                // unquoted into the VALUES list, and rodzdok likewise.
                e = zmi.Get_Sql_numndokdt(user, g, idurzadzenia, Tablica, kon_naz_skrot, Magazyn, GrupaProd, Sklep, "", "0", zmi.typnum(), ps, gk, Nr_zm_prod);
                string numer = zmi.Get_Sql_numerstrdt(user, g, idurzadzenia, Tablica, kon_naz_skrot, Magazyn, GrupaProd, Sklep, "", "0", zmi.typnum(), ps, gk, Nr_zm_prod);
                string rodzdok = "";
                rodzdok = zmi.Get_Sql_rodzdok(Tablica);
                // numer is a SQL expression, so the line name is joined with SQL concatenation:
                // with LiniaNazwa "L1" the expression gets +'/L1' appended and the database builds
                // the final number.
                if (LiniaNazwa != "") {
                    numer = numer + "+'/" + zmr.ReplaceAmrykany(LiniaNazwa) + "'";
                }
                // w1 collects the column list and wzor the VALUES list. Each optional block below
                // appends to both at once, so the nth column always lines up with the nth value.
                string w1 = string.Format("Insert into [{0}]", zmr.ReplaceAmrykany(Tablica));
                string wzor = string.Format(@"values ");
                w1 = w1 + "(";
                wzor = wzor + "(";
                pb1.dologuIU(user, g, idurzadzenia, "b");
                w1 = w1 + string.Format("DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST,RodzDok");
                // Only placeholders {4}, {5}, {7}, {8}, {9}, {13} and {14} occur. Both dates take
                // {9}, the date text from zmr.DatS; STATUS_ID takes {5}, the warehouse lookup {7},
                // DDOUT_NUMER {4} (numer), num_ndok {13} (e), FAKOUT_WYST {8} (user) and RodzDok
                // {14}.
                wzor = wzor + string.Format(@"
                                    {9}
                                    ,{9}
                                    ,'{5}'
                                    ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                    ,{4}
                                    ,{13}
                                    ,'{8}'
                                    ,{14}
                                    ", zmr.ReplaceAmrykany(kon_naz_skrot), ps.Month.ToString(), ps.Year.ToString(), zmr.ReplaceAmrykany(Tablica), numer, zmr.ReplaceAmrykany(Status), "", zmr.ReplaceAmrykany(Magazyn), user, zmr.DatS(user, g, idurzadzenia, ps), "", "", "", e, rodzdok);
                pb1.dologuIU(user, g, idurzadzenia, "c");
                // Every type except the inventory records the customer id; an unknown short name
                // stores 0.
                if (!Tablica.ToUpper().Equals("DOK_REI")) {
                    w1 = w1 + ",konh_id";
                    wzor = wzor + string.Format(@",isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{0}'),0)", zmr.ReplaceAmrykany(kon_naz_skrot));
                }
                // An inventory stores the creating user in komisja instead of a customer.
                if (Tablica.ToUpper().Equals("DOK_REI")) {
                    w1 = w1 + ",komisja";
                    wzor = wzor + string.Format(",'{0}'", user);
                }
                // RW and PW headers are marked with odbrutto -1. Licznag_ then takes their
                // odbrutto!=0 branch and derives VAT from gross line values.
                if (Tablica.ToUpper() == "DOK_RW" || Tablica.ToUpper() == "DOK_PW") {
                    w1 = w1 + ",odbrutto";
                    wzor = wzor + ",-1";
                }
                // Receipts store the stock date, the id_gk found above and the dependent dok_zpf
                // id, which is later linked back to this header.
                if (Tablica.ToUpper() == "DOK_PZ" || Tablica.ToUpper() == "DOK_ZAK") {
                    w1 = w1 + ",data_mag";
                    wzor = wzor + "," + zmr.DatS(user, g, idurzadzenia, ps);
                    w1 = w1 + ",id_gk";
                    wzor = wzor + "," + gk;
                    w1 = w1 + ",id_zpf";
                    wzor = wzor + "," + id_dok_zalezny;
                } else if (Tablica.ToUpper() == "DOK_MMZ") {
                    w1 = w1 + ",na_id_Magazynu,na_id_grprod,na_id_sklepu";
                    pb1.dologuIU(user, g, idurzadzenia, "h2");
                    wzor = wzor + string.Format(@"
                                    ,isnull((select top 1 mag_id from s_magazyny where nazwa<>'' and nazwa='{6}'),0)
                                    ,isnull((select top 1 id_grprod from S_Grupy_Produkcyjne where Grupa_w_Zam<>'' and Grupa_w_Zam='{12}'),0)
                                    ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{14}'),0)
                                  ", zmr.ReplaceAmrykany(kon_naz_skrot), ps.Month.ToString(), ps.Year.ToString(), zmr.ReplaceAmrykany(Tablica), "", zmr.ReplaceAmrykany(Status), zmr.ReplaceAmrykany(NaMagazyn), zmr.ReplaceAmrykany(Magazyn), user, zmr.DatS(user, g, idurzadzenia, ps), zmr.ReplaceAmrykany(kurs), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(NaGrupaProd), zmr.ReplaceAmrykany(Sklep), zmr.ReplaceAmrykany(NaSklep));
                } else if (Tablica.ToUpper() == "DOK_PRS" || Tablica.ToUpper() == "DOK_PZS") {
                    w1 = w1 + ",na_id_Magazynu,id_lini";
                    wzor = wzor + string.Format(@"
                          ,isnull((select top 1 mag_id from s_magazyny where nazwa='{3}'),0)
                           ,ISNULL((select top 1 l.id_lini from s_linieprodukcyjne as l where l.nazwa='{0}'),0)
                                    ", zmr.ReplaceAmrykany(LiniaNazwa), zmr.ReplaceAmrykany("0"), user, zmr.ReplaceAmrykany(NaMagazyn), zmr.DatS(user, g, idurzadzenia, ps));
                }
                // Non-inventory headers get route, driver, payment method and due date. The due
                // date is the document date plus the customer's FPLAT_DNI_ZWLOKI days, with 0 when
                // the customer is unknown.
                if (!(Tablica.ToUpper() == "DOK_REI")) {
                    if (Tablica.ToUpper() == "DOK_PZ" || Tablica.ToUpper() == "DOK_ZAK") {
                        w1 = w1 + string.Format(@",id_trasy,kier_id,fplat_nazwa_id,DDOUT_TERMIN_ZAPLATY,smz_id");
                        pb1.dologuIU(user, g, idurzadzenia, "h4");
                        wzor = wzor + string.Format(@"
                    ,isnull((Select top 1 ID_KierTr from [s_trasyzam] WHERE nazwa_trasy = '{11}'),0)
                    ,'{12}'
                    ,isnull((Select top 1 fplat_nazwa_id from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{0}'),'')
                    ,DATEADD(day, isnull((Select top 1 FPLAT_DNI_ZWLOKI from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{0}'),0), {9})
                    ", zmr.ReplaceAmrykany(kon_naz_skrot), ps.Month.ToString(), ps.Year.ToString(), zmr.ReplaceAmrykany(Tablica), "", zmr.ReplaceAmrykany(Status), zmr.ReplaceAmrykany(NaMagazyn), zmr.ReplaceAmrykany(Magazyn), user, zmr.DatS(user, g, idurzadzenia, ps), zmr.ReplaceAmrykany(kurs), zmr.ReplaceAmrykany(trasa), id, "", zmr.ReplaceAmrykany(mwp));
                        // smz is appended unquoted after the other values, so the text from
                        // zmi.Get_smz_id must already be a valid SQL value.
                        string smz = zmi.Get_smz_id(user, g, idurzadzenia, kon_naz_skrot, mwp, "0");
                        wzor = wzor + string.Format(@"," + smz);
                    } else {
                        // Types other than PZ and ZAK also get nr_wyjazdu fixed to '1' in front of
                        // the same route and payment columns.
                        w1 = w1 + string.Format(@",nr_wyjazdu,id_trasy,kier_id,fplat_nazwa_id,DDOUT_TERMIN_ZAPLATY,smz_id");
                        pb1.dologuIU(user, g, idurzadzenia, "h4");
                        wzor = wzor + string.Format(@"
                    ,'1'
                    ,isnull((Select top 1 ID_KierTr from [s_trasyzam] WHERE nazwa_trasy = '{11}'),0)
                    ,'{12}'
                    ,isnull((Select top 1 fplat_nazwa_id from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{0}'),'')
                    ,DATEADD(day, isnull((Select top 1 FPLAT_DNI_ZWLOKI from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{0}'),0), {9})
                    ", zmr.ReplaceAmrykany(kon_naz_skrot), ps.Month.ToString(), ps.Year.ToString(), zmr.ReplaceAmrykany(Tablica), "", zmr.ReplaceAmrykany(Status), zmr.ReplaceAmrykany(NaMagazyn), zmr.ReplaceAmrykany(Magazyn), user, zmr.DatS(user, g, idurzadzenia, ps), zmr.ReplaceAmrykany(kurs), zmr.ReplaceAmrykany(trasa), id, "", zmr.ReplaceAmrykany(mwp));
                        string smz = zmi.Get_smz_id(user, g, idurzadzenia, kon_naz_skrot, mwp, "0");
                        wzor = wzor + string.Format(@"," + smz);
                    }

                }
                // Every type, inventories included, stores the resolved production group and shop
                // ids.
                w1 = w1 + string.Format(@",id_grprod,id_sklepu");
                wzor = wzor + string.Format(@"
                  ,isnull((select top 1 id_grprod from S_Grupy_Produkcyjne where Grupa_w_Zam<>'' and Grupa_w_Zam='{0}'),0)
                  ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{1}'),0)
                  ", zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(Sklep));
                // mwp_id is written only when a name is given; an unknown name stores 0.
                if (!mwp.Equals("")) {
                    w1 = w1 + string.Format(@",mwp_id");
                    wzor = wzor + string.Format(@"
                    ,isnull((Select top 1 ID_MWP from [S_RODZAJ_MWP] WHERE NAZWA='{0}'),0) 
                    ", zmr.ReplaceAmrykany(mwp));
                }
                pb1.dologuIU(user, g, idurzadzenia, "d");

                // Only production receipts carry the production shift number, and only when one is
                // given.
                if (Tablica.ToLower().Equals("dok_prp") && (!Nr_zm_prod.Equals(""))) {
                    w1 = w1 + "," + string.Format(@"Nr_zm_prod");
                    wzor = wzor + "," + string.Format(@"{0}", zmr.ReplaceAmrykany(Nr_zm_prod));
                }

                // kurs goes into zmiany_nr for every non-inventory type when given; it was checked
                // to be an integer above.
                if (!Tablica.ToLower().Equals("dok_rei") && !(kurs.Equals(""))) {
                    w1 = w1 + "," + string.Format(@"zmiany_nr");
                    wzor = wzor + "," + string.Format(@"{0}", zmr.ReplaceAmrykany(kurs));
                }
                pb1.dologuIU(user, g, idurzadzenia, "f");
                // The order id is written when given, letting later position code match scanned
                // products against that order.
                if (!zamid.Equals("")) {
                    w1 = w1 + ",zam_id";
                    wzor = wzor + "," + zmr.ReplaceAmrykany(zamid);
                }

                w1 = w1 + ") ";
                wzor = wzor + ") ";
                pb1.dologuIU(user, g, idurzadzenia, "g");
                w1 = w1 + " " + wzor;
                // Appending this SELECT to the INSERT batch returns the identity just created in
                // this scope, which SQL_Select then reads as column ddout_id.
                w1 = w1 + string.Format(@" SELECT ddout_id FROM {0} WHERE ddout_id = SCOPE_IDENTITY()", zmr.ReplaceAmrykany(Tablica));
                string[] sqlname = new string[] { "ddout_id" };
                string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, w1, sqlname);
                // An empty id means the insert produced no row. The transaction is rolled back and
                // an error text is returned instead of an id.
                if (wynik[0].Equals("")) {
                    if (pb1.Equals("")) {
                        roollback_t(user, g, idurzadzenia);
                        return "Błąd:Dodaj_DOK_konh_naz_skrot:nie dodano dokumentu";
                    } else {
                        roollback_t(user, g, idurzadzenia);
                        return "Błąd:Dodaj_DOK_konh_naz_skrot:" + pb1.lastsqlerr;
                    }
                }

                // Links the dependent dok_zpf document to the new receipt, but only if it has no
                // receipt yet (id_PZ=0), so an already linked one keeps its first receipt.
                if (Tablica.ToUpper() == "DOK_PZ" || Tablica.ToUpper() == "DOK_ZAK") {
                    string t = string.Format(@"update t set id_PZ={1} ,data_operacji=getdate() from DOK_ZPF as t where ddout_id={2} and id_PZ=0", zmr.ReplaceAmrykany(Tablica), wynik[0], zmr.ReplaceAmrykany(id_dok_zalezny));
                    pb1.WykonajUPD(user, g, idurzadzenia, t);
                }
                // Opening an inventory with status 0 deletes all STANY_MAGAZYNOWE rows of that
                // warehouse, group and shop. The positions of the inventory then rebuild the stock
                // through setmagazynDOK.
                if (Tablica.ToUpper().Equals("DOK_REI") && Status.Equals("0")) {
                    string t = string.Format(@" delete 
                        FROM stany_magazynowe
                        WHERE 1=1
                          and MAGAZYN_ID =isnull((select top 1 mag_id from s_magazyny where nazwa='{0}'),0)
                          and id_grprod  =isnull((select top 1 id_grprod from S_Grupy_Produkcyjne where Grupa_w_Zam<>'' and Grupa_w_Zam='{1}'),0)
                          and id_sklepu  =isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{2}'),0)
                        ", SqlTekst(Magazyn), SqlTekst(GrupaProd), SqlTekst(Sklep));
                    pb1.WykonajDEL(user, g, idurzadzenia, t);
                }
                // A failed commit returns "Błąd" even though the header was inserted; the new id
                // is returned only after a confirmed commit.
                if (!commit_t(user, g, idurzadzenia).Equals("wykonano")) {
                    return "Błąd";
                }
                return wynik[0];
            } catch (Exception w) {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_DOK_konh_naz_skrot:" + w.ToString());
                roollback_t(user, g, idurzadzenia);
                return "Błąd";
            }
        }
        /// <summary>
        /// Public entry for adding a position by product short name. It passes "" as the internal
        /// tryb, so existing positions are updated in the mode that copies ILOSC_zwazona into
        /// Zddout_ilosc.
        /// </summary>
        public string wew_Dodaj_Pozycje_naz_skrot(string user, string g, string idurzadzenia, string Tablica, string ZwrotId,
                                            string naz_skrot, string Ilosc, string Partia, string Cena, string Producent, string Termin, string Sccc,
                                            string konh_naz_skrot, DateTime ps, string GrupaProd, string IloscSzt, string konh_naz_skrot_pozycji,
                                            string id_dok_zalezny,
                                            string zkraj_pochodzenia,
                                            string Tryb
            , string id_parti
            , string id_alokacji, string NAid_alokacji
            , string ileet
            , string Magazyn, string Sklep_skrot
                                            ) {
            // The literal "" lands in the lowercase tryb parameter of
            // wew_Dodaj_Pozycje_naz_skrot_go; the caller's Tryb lands in the uppercase Tryb that
            // decides between forced insert ("dodaj") and add-to-existing.
            return wew_Dodaj_Pozycje_naz_skrot_go(user, g, idurzadzenia, Tablica, ZwrotId,
                                            naz_skrot, Ilosc, Partia, Cena, Producent, Termin, Sccc,
                                            konh_naz_skrot, ps, GrupaProd, IloscSzt, konh_naz_skrot_pozycji, "", id_dok_zalezny, zkraj_pochodzenia, Tryb, id_parti, id_alokacji, NAid_alokacji, ileet, Magazyn, Sklep_skrot);
        }
        /// <summary>
        /// Variant without batch, allocation, label count, country and dependent document. Its own
        /// Tryb argument is passed on in the lowercase tryb slot.
        /// </summary>
        public string wew_Dodaj_Pozycje_naz_skrot_bezilzważona(string user, string g, string idurzadzenia, string Tablica, string ZwrotId,
                                            string naz_skrot, string Ilosc, string Partia, string Cena, string Producent, string Termin, string Sccc,
                                            string konh_naz_skrot, DateTime ps, string GrupaProd, string IloscSzt, string konh_naz_skrot_pozycji, string Tryb, string Magazyn, string Sklep_skrot
                                            ) {
            // Here the caller's Tryb becomes the internal tryb. A non-empty value makes updates
            // add to every quantity column, and "K" re-reads the production group from the
            // product. The uppercase Tryb is "", so existing positions are always looked up.
            return wew_Dodaj_Pozycje_naz_skrot_go(user, g, idurzadzenia, Tablica, ZwrotId,
                                            naz_skrot, Ilosc, Partia, Cena, Producent, Termin, Sccc,
                                            konh_naz_skrot, ps, GrupaProd, IloscSzt, konh_naz_skrot_pozycji, Tryb, "", "", "", "", "", "", "", Magazyn, Sklep_skrot);
        }

        /// <summary>
        /// Returns the stock price (cen_narzut) of product pid from the price list named in the
        /// production group's CENNIK column, taking the newest list valid for ps. Any missing step
        /// yields "0", so callers always get a number text.
        /// </summary>
        private string getcenamag(string user, string g, string idurzadzenia, string GrupaProd, string pid, DateTime ps) {
            pb1.dologuIU(user, g, idurzadzenia, "Pobierz cenę mag:" + GrupaProd);
            string cenniknazwa = "";
            // Quotes in the group name are doubled by SqlTekst so the literal stays closed.
            string sqlr = string.Format(@"select top 1 CENNIK FROM S_Grupy_Produkcyjne where Grupa_w_Zam='{0}'", SqlTekst(GrupaProd));
            pb1.dologuIU(user, g, idurzadzenia, "Zap:" + sqlr);
            string[] sqlname = new string[] { "CENNIK" };
            string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, sqlr, sqlname);
            // If reading the first element fails, the name counts as empty and the method returns
            // "0" below.
            try {
                cenniknazwa = wynik[0];
                pb1.dologuIU(user, g, idurzadzenia, "cennik mag:" + cenniknazwa);
            } catch {
                cenniknazwa = "";
                pb1.dologuIU(user, g, idurzadzenia, "mag cennik:" + cenniknazwa);
            }

            string cenamag = "";
            if (!cenniknazwa.Equals("")) {
                // The inner subquery picks the list by name with the validity condition that
                // zmr.Dat2 builds from ps and the two date columns. Newest lcen_data wins, and the
                // earlier lcen_dataDO breaks ties; no valid list gives id 0.
                string sql1 = string.Format(@"SELECT top 1 cen_narzut FROM [cenniki_zawart] where 
                prod_id={0} and id_cennika=isnull((select top 1 precr.ID_CENNIKA from CENNIKI as precr  with (nolock) 
                                    where precr.LCEN_NAZWA_ID='{3}' and {2} order by precr.lcen_data desc,precr.lcen_dataDO ASC),0)", pid.ToString(), GrupaProd, zmr.Dat2(user, g, idurzadzenia, ps.Date, "precr.lcen_data", "precr.lcen_dataDO"), cenniknazwa);
                pb1.dologuIU(user, g, idurzadzenia, "Zap:" + sql1);
                string[] sqlname1 = new string[] { "cen_narzut" };
                string[] wynik1 = pb1.SQL_Select(user, g, idurzadzenia, sql1, sqlname1);
                try {
                    pb1.dologuIU(user, g, idurzadzenia, "cena mag z cennika:" + wynik1[0]);
                    cenamag = wynik1[0];
                } catch {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "błąD:cena mag z cennika:");
                    cenamag = "0";
                }
            } else {
                // Without a price-list name there is nothing to look up, so the stock price
                // defaults to "0".
                pb1.dologuBłądIU(user, g, idurzadzenia, "błąD:brak cennika:");
                return "0";
            }
            return cenamag;
        }
        /// <summary>
        /// Builds a batch number from nadzień, the first value of produkty_parametry2 for parameter
        /// 32 and the shift name. It returns "" when that value is empty and "Błąd" on failure.
        /// </summary>
        private string Numer_partiStr(string user, string g, string idurzadzenia, DateTime nadzień, string pid, string zmiana) {
            // The shift name subquery yields nothing when the shift id is 1 or less, so such
            // shifts add no suffix. zmiana and pid are pasted in unquoted.
            string t = string.Format(@"select top 1 prod_kod,(select top 1 wartoscM from produkty_parametry2 where produkty_parametry2.id_parametru=32) as num,(select top 1 Nazwa from s_zmiany_produkcyjne where Id_zmiany=" + zmiana + " and Id_zmiany>1) as zmiana from Produkty as p where p.prod_id=" + pid);
            string[] sqlname = new string[] { "num", "zmiana" };
            string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, t, sqlname);
            try {
                // The code treats "Błąd" in the first element as a failed query and returns an
                // empty batch number instead.
                if (wynik[0].Equals("Błąd")) {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd - Numer_partiStr");
                    return "";
                }
                string wynik1 = wynik[0].Replace(",", ".");
                string wynikzmi = wynik[1].Replace(",", ".");
                string wynik2 = "";
                // Text is built as yy, week number, day digit, parameter value and shift name.
                // Example: a Wednesday in week 5 (DayOfWeek 3, so digit 4) with value "A" and no
                // shift gives the two year digits followed by "54A". Week numbers are not padded,
                // so week 12 makes the text one character longer.
                if (!wynik1.Equals("")) {
                    Calendar cal = CultureInfo.InvariantCulture.Calendar;
                    // FirstFourDayWeek with Monday as first day gives the week numbering used in
                    // ISO-style calendars, so the days around New Year can belong to week 52, 53
                    // or 1.
                    CalendarWeekRule calendarWeekRule = CalendarWeekRule.FirstFourDayWeek;
                    DayOfWeek firstDayOfWeek = DayOfWeek.Monday;
                    wynik2 = nadzień.ToString("yy");
                    wynik2 += cal.GetWeekOfYear(nadzień, calendarWeekRule, firstDayOfWeek).ToString();
                    // DayOfWeek counts from Sunday as 0, so the +1 makes Sunday 1 and Saturday 7.
                    wynik2 += ((int)nadzień.DayOfWeek + 1).ToString();
                    wynik2 += wynik1;
                    wynik2 += wynikzmi;
                }
                return wynik2;
            } catch (Exception w) {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd - Numer_partiStr:" + w.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Returns a stock price for a product batch. It tries the exact stock row first, then the
        /// newest non-zero price in PZ, ZAK, MMZ and MP positions for the same product and batch,
        /// and finally "0".
        /// </summary>
        public string Pobierz_Cene_Produktu_PZZAKMMMP(string user, string g, string idurzadzenia, string pid, string partiaid
                                    , string id_GrProd, string id_sklepu, string magazyn_id, string id_alokacji) {
            // This overload of the token check takes no method name, unlike the other public
            // entries.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) {
                return "Błąd";
            }
            // Empty ids become "0" so the integer check passes and the query matches rows stored
            // with id 0.
            if (id_GrProd == "") {
                id_GrProd = "0";
            }
            if (id_sklepu == "") {
                id_sklepu = "0";
            }
            if (magazyn_id == "") {
                magazyn_id = "0";
            }
            if (id_alokacji == "") {
                id_alokacji = "0";
            }
            // All six values are pasted unquoted into SQL text, so every one must parse as a long.
            if (!LiczbaCalkowita(pid) || !LiczbaCalkowita(partiaid) || !LiczbaCalkowita(id_GrProd)
                || !LiczbaCalkowita(id_sklepu) || !LiczbaCalkowita(magazyn_id) || !LiczbaCalkowita(id_alokacji)) {
                return "Błąd";
            }
            string t;
            // Exact match on product, batch, group, shop, warehouse and allocation; the highest
            // ddout_id wins when several rows match.
            t = string.Format(@"Select top 1 cenamag from STANY_MAGAZYNOWE WHERE prod_id={0} and iD_PARTI={1} 
            and id_GrProd={2} and id_sklepu={3} 
            and magazyn_id={4} and ALOKACJA_ID={5}
            order by ddout_id desc", zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(partiaid), zmr.ReplaceAmrykany(id_GrProd), zmr.ReplaceAmrykany(id_sklepu), zmr.ReplaceAmrykany(magazyn_id), zmr.ReplaceAmrykany(id_alokacji));
            string[] sqlname1 = new string[] { "cenamag" };
            string wpisana_cena = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, t, sqlname1);
            // Only an empty answer or the "!pusta!" marker from SQL_Select_ciag_PZ_pusta moves on
            // to the fallbacks. A stock price of "0" found here is returned as it is.
            if (wpisana_cena.Equals("") || wpisana_cena.Equals("!pusta!")) {
                // The fallbacks ignore group, shop, warehouse and allocation and take the newest
                // non-zero price of the batch from each position table in turn: PZ, then ZAK, then
                // MMZ, then MP.
                t = string.Format(@"Select top 1 cenamag from DOK_PZ_ZAWART WHERE prod_id={0} and zid_parti={1}  and cenamag<>0  order by ddout_id desc", zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(partiaid));
                string[] sqlname2 = new string[] { "cenamag" };
                wpisana_cena = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, t, sqlname2);
                if (wpisana_cena.Equals("") || wpisana_cena.Equals("0") || wpisana_cena.Equals("!pusta!")) {
                    t = string.Format(@"Select top 1 cenamag from DOK_ZAK_ZAWART WHERE prod_id={0} and zid_parti={1} and cenamag<>0 order by ddout_id desc", zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(partiaid));
                    wpisana_cena = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, t, sqlname2);
                    if (wpisana_cena.Equals("") || wpisana_cena.Equals("0") || wpisana_cena.Equals("!pusta!")) {
                        t = string.Format(@"Select top 1 cenamag from DOK_MMZ_ZAWART WHERE prod_id={0} and zid_parti={1} and cenamag<>0  order by ddout_id desc", zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(partiaid));
                        wpisana_cena = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, t, sqlname2);
                        if (wpisana_cena.Equals("") || wpisana_cena.Equals("0") || wpisana_cena.Equals("!pusta!")) {
                            t = string.Format(@"Select top 1 cenamag from DOK_MP_ZAWART WHERE prod_id={0} and zid_parti={1} and cenamag<>0  order by ddout_id desc", zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(partiaid));
                            wpisana_cena = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, t, sqlname2);
                            if (wpisana_cena.Equals("") || wpisana_cena.Equals("0") || wpisana_cena.Equals("!pusta!")) {
                                wpisana_cena = "0";
                            }
                        }
                    }
                }
            }
            // Final guard so callers never get an empty price text.
            if (wpisana_cena.Equals("")) {
                wpisana_cena = "0";
            }
            return wpisana_cena;
        }
        /// <summary>
        /// Opens a transaction by sending BEGIN TRAN through pb1 and maps "brak" to "wykonano".
        /// Callers go on only when the result is "wykonano".
        /// </summary>
        public string begin_t(string user, string g, string idurzadzenia) {
            pb1.dologuIU(user, g, idurzadzenia, "begin_t");
            string wynik = pb1.WykonajUPD(user, g, idurzadzenia, "BEGIN TRAN");
            if (wynik.ToLower().Equals("brak")) {
                wynik = "wykonano";
            }
            return wynik;
        }
        /// <summary>
        /// Commits with the same "brak" to "wykonano" mapping; callers return "Błąd" when anything
        /// else comes back.
        /// </summary>
        public string commit_t(string user, string g, string idurzadzenia) {
            pb1.dologuIU(user, g, idurzadzenia, "commit_t");
            string wynik = pb1.WykonajUPD(user, g, idurzadzenia, "commit TRAN");
            if (wynik.ToLower().Equals("brak")) {
                wynik = "wykonano";
            }
            return wynik;
        }
        /// <summary>
        /// Rolls back and maps "brak" to "wykonano". Most callers call it on a failure path and
        /// then return their own error text without checking it.
        /// </summary>
        public string roollback_t(string user, string g, string idurzadzenia) {
            pb1.dologuIU(user, g, idurzadzenia, "roollback_t");
            string wynik = pb1.WykonajUPD(user, g, idurzadzenia, "Rollback tran");
            if (wynik.ToLower().Equals("brak")) {
                wynik = "wykonano";
            }
            return wynik;
        }

        /// <summary>
        /// Adds a product, found by short name, to document ZwrotId, or adds the quantity to a
        /// matching existing position, inside one transaction. New positions are inserted with
        /// prices resolved by document type and staged into stock with setmagazynDOK_. Existing
        /// ones get setmagazynDOKwyc_, an UPDATE and setmagazynDOK_ilosc_, so stock changes by the
        /// difference. Licznag_ then refreshes totals, and the result of the last statement decides
        /// between commit and rollback.
        /// </summary>
        private string wew_Dodaj_Pozycje_naz_skrot_go(string user, string g, string idurzadzenia, string Tablica, string ZwrotId,
                                                                                string naz_skrot, string Ilosc, string Partia, string Cena, string Producent, string Termin, string Sccc,
                                                                                string konh_naz_skrot, DateTime ps, string GrupaProd, string IloscSzt, string konh_naz_skrot_pozycji, string tryb,
                                                                                string id_dok_zalezny,
                                                                                string zkraj_pochodzenia, string Tryb, string IDPARTI,
                                                                                string id_alokacji, string NAid_alokacji,
                                                                                string ileet
                                            , string Magazyn, string Sklep_skrot
                                                                                ) {
            // The token check runs before the transaction is opened; a refusal leaves nothing
            // open.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot")) {
                return "Błąd";
            }
            try {
                // Every later failure path calls roollback_t because this transaction is already
                // open.
                if (!begin_t(user, g, idurzadzenia).ToLower().Equals("wykonano")) {
                    return "Błąd";
                }
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(DDOUT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(" + pb1.Pskr() + "):" + naz_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(ILOSC):" + Ilosc);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(IloscSzt):" + IloscSzt);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(partia):" + Partia);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(cena):" + Cena);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(producent):" + Producent);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(termin):" + Termin);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(sscc):" + Sccc);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(konh_naz_skrot):" + konh_naz_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(konh_naz_skrot_pozycji):" + konh_naz_skrot_pozycji);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(GrupaProd):" + GrupaProd);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(tryb):" + tryb);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(Tryb):" + Tryb);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(IDPARTI):" + IDPARTI);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(id_alokacji):" + id_alokacji);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(NAid_alokacji):" + NAid_alokacji);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(ileet):" + ileet);

                // A position without a product name is refused before any lookup.
                if (naz_skrot.Equals("")) {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak naz_skrot:" + naz_skrot);
                    roollback_t(user, g, idurzadzenia);
                    return "Błąd";
                }
                if (ZwrotId.Equals("")) {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak ZwrotId:" + ZwrotId);
                    roollback_t(user, g, idurzadzenia);
                    return "Błąd";
                }
                // Ids, allocation numbers, label counts and the dependent document id are pasted
                // unquoted into SQL, so each non-empty one must be an integer.
                if (!NazwaTabeli(Tablica) || !LiczbaCalkowita(ZwrotId)
                    || (!id_alokacji.Equals("") && !LiczbaCalkowita(id_alokacji))
                    || (!NAid_alokacji.Equals("") && !LiczbaCalkowita(NAid_alokacji))
                    || (!ileet.Equals("") && !LiczbaCalkowita(ileet))
                    || (!IDPARTI.Equals("") && !LiczbaCalkowita(IDPARTI))
                    || (!id_dok_zalezny.Equals("") && !LiczbaCalkowita(id_dok_zalezny))) {
                    pb1.dologuIU(user, g, idurzadzenia, "Niepoprawne dane pozycji:" + Tablica + ":" + ZwrotId);
                    roollback_t(user, g, idurzadzenia);
                    return "Błąd";
                }

                string t;
                // The column compared with naz_skrot comes from pb1.Pskr(). Only active products
                // (prod_on<>0) are found, and quotes are doubled after zmr.ReplaceAmrykany.
                t = string.Format("Select top 1 P.PROD_ID,stvat_id from PRODUKTY as P Where P.prod_on<>0 and P." + pb1.Pskr() + " = '{0}'", zmr.ReplaceAmrykany(naz_skrot).Replace("'", "''").Trim());
                string komenda2 = "";
                string[] sqlname = new string[] { "PROD_ID", "stvat_id" };
                string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, t, sqlname);
                string PID = "0";
                string PSTVAT = "0";
                // Commas become dots in the product id and VAT code because these values go into
                // SQL as numbers.
                try {
                    if (wynik[0].Equals("Błąd")) {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd - Błąd w zapytaniu odczyt produkty:" + naz_skrot);
                        roollback_t(user, g, idurzadzenia);
                        return wynik[0];
                    } else {
                        PID = wynik[0].Replace(",", ".");
                        PSTVAT = wynik[1].Replace(",", ".");
                    }
                } catch (Exception e) {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd - Błąd w zapytaniu odczyt produkty:" + naz_skrot + ":" + e.ToString());
                    roollback_t(user, g, idurzadzenia);
                    return "Błąd";
                }
                // With tryb "K" the production group is replaced by the product's own group
                // through the two zms lookups, overriding the caller's GrupaProd.
                if (tryb.Equals("K")) {
                    string idty2 = zms.SYS_ProdGrProdID(user, g, idurzadzenia, PID);// nr grupy produktu
                    GrupaProd = zms.SYS_IDGrProd(user, g, idurzadzenia, idty2);
                    pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(GrupaProd-pid):" + GrupaProd);
                }
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(pid):" + PID);

                // An empty product id means no active product matched the short name; nothing is
                // written.
                if (PID.Equals("")) {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak pid:" + PID);
                    roollback_t(user, g, idurzadzenia);
                    return "Błąd";
                }

                // Production receipts without a batch number get one generated by Numer_partiStr,
                // but only when the setup read for key ppr121 returns "1". The shift comes from
                // the header's Nr_zm_prod.
                if (Tablica.ToLower().Equals("dok_prp") && Partia.Equals("") && zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "ppr121").Equals("1")) {
                    string Nr_zm_prod = zms.GetPoleZdok(user, g, idurzadzenia, "dok_prp", "ddout_id", ZwrotId, "Nr_zm_prod");
                    Partia = Numer_partiStr(user, g, idurzadzenia, ps, PID, Nr_zm_prod);
                }

                // Without a batch id the batch is looked up by number and created if missing. An
                // empty number leaves IDPARTI "0", which means no batch.
                if (IDPARTI.Equals("")) {
                    IDPARTI = "0";
                    if (!Partia.Equals("")) {
                        // A batch text may end with "(id)". spl[0] is the part before the first
                        // "(", and Partia equals spl[0] only when there is no bracket.
                        string[] spl = Partia.Split('(');
                        pb1.dologuIU(user, g, idurzadzenia, "sZUKAM partii :" + spl[0]);
                        string sql;
                        // A plain number matches Numer_parti directly; a bracketed one matches the
                        // stored number plus "(" plus id plus ")". Example: "ABC(17)" matches only
                        // the row with number "ABC" and id_parti 17.
                        if (Partia.Equals(spl[0])) {
                            sql = string.Format("SELECT top 1 id_parti FROM " + pb1.Spartie() + " as s_partie where Prod_id=" + zmr.ReplaceAmrykany(wynik[0].Replace(",", ".")) + " and Numer_parti='" + zmr.ReplaceAmrykany(Partia) + "' order by id_parti desc");
                        } else {
                            sql = string.Format("SELECT top 1 id_parti FROM " + pb1.Spartie() + " as s_partie where Prod_id=" + zmr.ReplaceAmrykany(wynik[0].Replace(",", ".")) + " and Numer_parti+'('+cast(id_parti as nvarchar)+')'='" + zmr.ReplaceAmrykany(Partia) + "' order by id_parti desc");
                        }
                        string[] sqlname1 = new string[] { "id_parti" };
                        string[] wynik1 = pb1.SQL_Select(user, g, idurzadzenia, sql, sqlname1);
                        IDPARTI = "0";
                        try {
                            IDPARTI = wynik1[0];
                        } catch {
                            IDPARTI = "0";
                            pb1.dologuIU(user, g, idurzadzenia, "Brak parti");
                        }
                        pb1.dologuIU(user, g, idurzadzenia, "Partia:" + IDPARTI);
                        // No matching batch: a new S_partie row is created with the number before
                        // the bracket, the product, an empty KODEan and POJEMNOSC_OPAKOWNIA 1. The
                        // expiry date and customer are added when available.
                        if ((IDPARTI.Equals("0")) || (IDPARTI.Equals(""))) {
                            string sql1 = string.Format("Insert into [S_partie] (Numer_parti,Prod_id,KODEan,POJEMNOSC_OPAKOWNIA");
                            if (!Termin.Equals("") && !Termin.Equals("0")) {
                                sql1 = sql1 + string.Format(@",Termin_waznosci");
                            }

                            if (!Tablica.ToUpper().Equals("DOK_REI")) {
                                sql1 = sql1 + string.Format(@",Konh_id");
                            }
                            // Placeholders {0}, {1}, {3} and {4} receive spl[0], PID, "" and 1.
                            // The {2} argument is skipped, so KODEan gets "" and
                            // POJEMNOSC_OPAKOWNIA gets "1".
                            sql1 = sql1 + string.Format(@") Values('{0}','{1}','{3}','{4}'", zmr.ReplaceAmrykany(spl[0]), zmr.ReplaceAmrykany(PID), "", "", 1);
                            if (!Termin.Equals("") && !Termin.Equals("0")) {
                                sql1 = sql1 + string.Format(@",'{0}'", zmr.ReplaceAmrykany(Termin));
                            }
                            if (!Tablica.ToUpper().Equals("DOK_REI")) {
                                // The batch's customer is copied from the header of this document;
                                // a header without customer gives 0.
                                sql1 = sql1 + string.Format(@",isnull((SELECT top 1 dok_pz.KONH_ID FROM [{0}] as dok_pz WHERE dok_pz.ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + "), 0)", zmr.ReplaceAmrykany(Tablica));
                            }
                            sql1 = sql1 + string.Format(@")");
                            pb1.WykonajIIN(user, g, idurzadzenia, sql1);

                            // Reads the new batch back with the same number rule as the first
                            // search, since the insert returns no id; "0" after this means it
                            // could not be found.
                            if (Partia.Equals(spl[0])) {
                                sql = string.Format("SELECT top 1 id_parti FROM [s_partie] where Prod_id=" + zmr.ReplaceAmrykany(wynik[0].Replace(",", ".")) + " and Numer_parti='" + zmr.ReplaceAmrykany(Partia) + "' order by id_parti desc");
                            } else {
                                sql = string.Format("SELECT top 1 id_parti FROM [s_partie] where Prod_id=" + zmr.ReplaceAmrykany(wynik[0].Replace(",", ".")) + " and Numer_parti+'('+cast(id_parti as nvarchar)+')'='" + zmr.ReplaceAmrykany(Partia) + "' order by id_parti desc");
                            }
                            string[] sqlname2 = new string[] { "id_parti" };
                            string[] wynik2 = pb1.SQL_Select(user, g, idurzadzenia, sql, sqlname2);
                            IDPARTI = "0";
                            try {
                                IDPARTI = wynik2[0];
                            } catch {
                                IDPARTI = "0";
                                pb1.dologuIU(user, g, idurzadzenia, "Błąd dodania Parti");
                            }
                            if (IDPARTI.Equals("0")) {
                                pb1.dologuIU(user, g, idurzadzenia, "Błąd 2 dodania Parti");
                            }
                            pb1.dologuIU(user, g, idurzadzenia, "Partia-Nowe:" + IDPARTI.ToString());
                            if (IDPARTI.Equals("")) {
                                IDPARTI = "0";
                                pb1.dologuIU(user, g, idurzadzenia, "Partia-Nowe:" + IDPARTI);
                            }
                        }
                    }
                }

                long id;
                id = 0;
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(id_poz):" + id.ToString());

                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(Tablica):" + Tablica);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(ZwrotId):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(pid):" + PID);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(IDPARTI):" + IDPARTI);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(Ilosc):" + Ilosc);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(IloscSzt):" + IloscSzt);

                // Tryb "dodaj" always inserts a new position. Any other value first looks for the
                // newest position with the same product and batch (and allocation when given) to
                // add to.
                if (Tryb.ToLower().Equals("dodaj")) {
                    id = 0;
                } else {
                    string t1 = "";
                    if (Tablica.ToLower().Equals("dok_rei")) {
                        t1 = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id={1} and Prod_id ={2} and zid_parti={3}",
                                                            zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(PID), zmr.ReplaceAmrykany(IDPARTI));
                    } else if (Tablica.ToUpper() == "DOK_PZ" || Tablica.ToUpper() == "DOK_ZAK" || Tablica.ToUpper() == "DOK_WZ") {
                        t1 = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id={1} and Prod_id ={2} and zid_parti={3}",
                                                            zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(PID), zmr.ReplaceAmrykany(IDPARTI));
                    } else {
                        t1 = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id={1} and Prod_id ={2} and zid_parti={3}",
                                                            zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(PID), zmr.ReplaceAmrykany(IDPARTI));
                    }
                    // With an allocation the existing position must also carry that allocation, so
                    // the same product and batch under another allocation becomes a separate
                    // position.
                    if (!id_alokacji.Equals("")) {
                        t1 = t1 + " and zalokacja_id=" + id_alokacji;
                    }
                    t1 = t1 + " order by id_poz desc";
                    pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(komenda5):" + t1);
                    string[] sqlname1 = new string[] { "id_poz" };
                    string[] wynik1 = pb1.SQL_Select(user, g, idurzadzenia, t1, sqlname1);
                    try {
                        pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + wynik1[0]);
                        id = zmr.varlong(wynik1[0]);
                    } catch {
                        id = 0;
                        pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu id_poz");
                    }
                }
                // In "wybraki" mode for production receipts, the quantity goes into
                // Zddout_ilosc_wybraki instead of zddout_ilosc, and the piece count is forced to
                // "0".
                string zddout_ilosc = "zddout_ilosc";
                if (Tablica.ToUpper().Equals("DOK_PRP") && Tryb.ToLower().Equals("wybraki")) {
                    zddout_ilosc = "Zddout_ilosc_wybraki";
                    IloscSzt = "0";
                }

                // A label count always forces a new position, even when a matching one exists.
                if (!ileet.Equals("")) {
                    id = 0;
                }
                // One GUID per call keys this call's staging rows in STANY_MAGAZYNOWE_WYC, so the
                // negative and positive rows of one update meet in one MERGE and never mix with
                // other calls.
                string myGuidString = Guid.NewGuid().ToString();
                string komenda = "";
                // id 0 means insert; otherwise id is the existing position to update.
                if (id == 0) {
                    string vat = "";
                    string unit = "";
                    // Receipt-type documents (PZ, ZAK, WZ) store both a unit count and a stock
                    // quantity and get their conversion factor and prices here; id_poz comes from
                    // the table.
                    if (Tablica.ToUpper() == "DOK_PZ" || Tablica.ToUpper() == "DOK_ZAK" || Tablica.ToUpper() == "DOK_WZ") {
                        pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot:Tablica:" + Tablica);
                        pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot:id_dok_zalezny:" + id_dok_zalezny);
                        string Up = "";
                        // A PZ tied to a dok_zpf document copies price, VAT, unit name and
                        // conversion factor from the dok_zpf position of the same product. A
                        // missing row leaves the caller's values.
                        if (Tablica.ToUpper().Equals("DOK_PZ") && (!id_dok_zalezny.Equals(""))) {
                            pb1.dologuIU(user, g, idurzadzenia, "Szukam ceny dla PZ");
                            string sql = string.Format(@"SELECT top 1 cenamag,ZDDOUT_VAT,Nazwa_Asort,WSP_PRZEL_WSP4 FROM [dok_zpf_zawart] where ddout_id=" + zmr.ReplaceAmrykany(id_dok_zalezny) + " and prod_id=" + PID);
                            string[] sqlname1 = new string[] { "cenamag", "ZDDOUT_VAT", "Nazwa_Asort", "WSP_PRZEL_WSP4" };
                            string[] wynik1 = pb1.SQL_Select(user, g, idurzadzenia, sql, sqlname1);
                            id = 0;
                            try {
                                Cena = wynik1[0];
                                vat = wynik1[1];
                                unit = wynik1[2];
                                Up = wynik1[3];
                                pb1.dologuIU(user, g, idurzadzenia, "cenazpf:" + wynik1[0]);
                                pb1.dologuIU(user, g, idurzadzenia, "ZDDOUT_VAT:" + wynik1[1]);
                                pb1.dologuIU(user, g, idurzadzenia, "Nazwa_Asort:" + wynik1[2]);
                                pb1.dologuIU(user, g, idurzadzenia, "WSP_PRZEL_WSP4:" + wynik1[3]);
                            } catch {

                            }
                            pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + id.ToString());
                        }
                        // A zero or missing conversion factor is treated as 1 so the division
                        // below cannot divide by zero.
                        if (zmr.vardecimal(Up) == 0) {
                            Up = "1";
                        }
                        // Without a piece count the count is derived as Ilosc / Up. Example: Ilosc
                        // 12, Up 4 gives "3"; commas from the decimal text become dots for SQL.
                        if (IloscSzt.Equals("")) {
                            IloscSzt = (zmr.vardecimal(Ilosc) / zmr.vardecimal(Up)).ToString().Replace(",", ".");
                            pb1.dologuIU(user, g, idurzadzenia, "wyl IloscSzt:" + IloscSzt);
                        }
                        // The factor is then recomputed from the two quantities. A zero piece
                        // count raises a divide error that is swallowed, leaving NUp 0.
                        decimal NUp = 0;
                        try {
                            NUp = zmr.vardecimal(Ilosc) / zmr.vardecimal(IloscSzt);
                        } catch {

                        }
                        // Up is taken from NUp through zmr.varlong; for Ilosc 12 and IloscSzt 4,
                        // NUp is 3. An empty or "0" result is reset to "1".
                        Up = zmr.varlong(NUp.ToString()).ToString();
                        pb1.dologuIU(user, g, idurzadzenia, "wyl WSP_PRZEL_WSP4:" + Up);
                        if (Up.Equals("") || Up.Equals("0")) {
                            Up = "1";
                        }
                        pb1.dologuIU(user, g, idurzadzenia, "wyl2 WSP_PRZEL_WSP4:" + Up);
                        pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot:Dodaję nową pozycję PRZYJ");
                        // Zddout_ilosc receives the piece count and ilosc_na_magazyn the stock
                        // quantity. Optional allocation and label count columns are appended here
                        // and their values in the same order below.
                        komenda = string.Format(@"Insert into [{0}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,ilosc_na_magazyn,zid_parti,WSP_PRZEL_WSP4,ZDDOUT_VAT,Nazwa_Asort,zkraj_pochodzenia", zmr.ReplaceAmrykany(Tablica));
                        if (!id_alokacji.Equals("")) {
                            komenda += " ,zALOKACJA_ID";
                        }
                        if (!ileet.Equals("")) {
                            komenda += " ,ile_kopi_wydruku_et";
                        }
                        // Values are ZwrotId, PID, Cena, IloscSzt, Ilosc, IDPARTI, then quoted Up,
                        // VAT, unit name and country. The {7} argument (table name) occurs in no
                        // placeholder.
                        komenda += string.Format(@") Values({0},{1},{2},{3},{4},{5},'{6}','{8}','{9}','{10}'", zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(PID),
                            zmr.ReplaceAmrykany(Cena.Replace(",", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IDPARTI), Up.Replace(",", "."), zmr.ReplaceAmrykany(Tablica), vat, zmr.ReplaceAmrykany(unit), zmr.ReplaceAmrykany(zkraj_pochodzenia));
                        if (!id_alokacji.Equals("")) {
                            komenda += " ," + id_alokacji;
                        }
                        if (!ileet.Equals("")) {
                            komenda += " ," + ileet;
                        }
                        komenda += ")";
                        pb1.dologuIU(user, g, idurzadzenia, "komenda" + komenda);
                        wynik[0] = pb1.WykonajIIN(user, g, idurzadzenia, komenda);
                        // After the insert the newest id_poz of the document is taken as the new
                        // position's id; -1 marks a failed read.
                        string sql1 = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica));
                        string[] sqlname3 = new string[] { "id_poz" };
                        string[] wynik3 = pb1.SQL_Select(user, g, idurzadzenia, sql1, sqlname3);
                        id = -1;
                        try {
                            pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + wynik3[0]);
                            id = zmr.varlong(wynik3[0]);
                        } catch {
                            id = -1;
                            pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu max_id_poz");
                        }
                        // Fills missing net prices from the stock price scaled by quantities: net
                        // = ROUND(CENAMAG*ilosc_na_magazyn/Zddout_ilosc,2). Example: 2.50 × 12 / 4
                        // gives 7.50. It covers every row of the document with a zero or NULL net
                        // price, not only the new one.
                        string UUpdate = string.Format(@"Update t set ZDDOUT_CENA_N  =ROUND(CENAMAG*ilosc_na_magazyn/Zddout_ilosc,2) from [{0}_ZAWART] as t where t.DDOUT_ID={1} AND 
                                                                    Zddout_ilosc<>0 AND (ZDDOUT_CENA_N=0 OR ZDDOUT_CENA_N IS NULL)", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId));
                        pb1.WykonajUPD(user, g, idurzadzenia, UUpdate);
                        // Gross = ROUND(net*(1+VAT/100),2), with the VAT code passed through
                        // dbo.val. With a factor of 23, net 7.50 gives 9.23.
                        UUpdate = string.Format(@"Update t set zddout_cena_B  =ROUND(ZDDOUT_CENA_N*(1+dbo.val(ZDDOUT_VAT)/100),2) from [{0}_ZAWART] as t where t.DDOUT_ID={1} AND (zddout_cena_B=0 OR zddout_cena_B IS NULL)", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId));
                        pb1.WykonajUPD(user, g, idurzadzenia, UUpdate);
                        // Line VAT = ROUND(qty*net*VAT/100,2); 4 × 7.50 × 0.23 gives 6.90. Filled
                        // only where still zero or NULL.
                        UUpdate = string.Format(@"Update t set ZDDOUT_WART_VAT =ROUND(Zddout_ilosc*ZDDOUT_CENA_N*(dbo.val(ZDDOUT_VAT)/100.0),2) from [{0}_ZAWART] as t where t.DDOUT_ID={1} AND (ZDDOUT_WART_VAT=0 OR ZDDOUT_WART_VAT IS NULL)", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId));
                        pb1.WykonajUPD(user, g, idurzadzenia, UUpdate);
                        // PZ and ZAK also get line net and gross values and a copy of the VAT
                        // value into ZDDOUT_WART_VAT_Odl. Example: 4 × 7.50 gives 30.00 net and
                        // 36.90 gross.
                        if (Tablica.ToUpper().Equals("DOK_ZAK") || Tablica.ToUpper().Equals("DOK_PZ")) {
                            UUpdate = string.Format(@"Update t set ZDDOUT_WART_N =ROUND(Zddout_ilosc*ZDDOUT_CENA_N,2) from [{0}_ZAWART] as t where t.DDOUT_ID={1} AND (ZDDOUT_WART_N=0 OR ZDDOUT_WART_N IS NULL)", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId));
                            pb1.WykonajUPD(user, g, idurzadzenia, UUpdate);
                            UUpdate = string.Format(@"Update t set ZDDOUT_WART_B =ROUND(Zddout_ilosc*ZDDOUT_CENA_N*(1+dbo.val(ZDDOUT_VAT)/100.0),2) from [{0}_ZAWART] as t where t.DDOUT_ID={1} AND (ZDDOUT_WART_B=0 OR ZDDOUT_WART_B IS NULL)", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId));
                            pb1.WykonajUPD(user, g, idurzadzenia, UUpdate);
                            UUpdate = string.Format(@"Update t set ZDDOUT_WART_VAT_Odl=ZDDOUT_WART_VAT from [{0}_ZAWART] as t where t.DDOUT_ID={1} AND (ZDDOUT_WART_VAT_Odl=0 OR ZDDOUT_WART_VAT_Odl IS NULL)", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId));
                            pb1.WykonajUPD(user, g, idurzadzenia, UUpdate);
                        }
                    } else {
                        pb1.dologuIU(user, g, idurzadzenia, "cennnna:" + Cena);
                        // Issue-type documents without a price take the batch's stock price, but
                        // only when a batch is known. Names are turned into ids through the zmi
                        // lookups.
                        if (Cena.Equals("0") || Cena.Equals("")) {
                            if (!IDPARTI.Equals("0") && !IDPARTI.Equals("")) {
                                Cena = Pobierz_Cene_Produktu_PZZAKMMMP(user, g, idurzadzenia, PID, IDPARTI, zmi.Get_Grp_id(user, g, idurzadzenia, pb1, GrupaProd), zmi.Get_KONH_ID(user, g, idurzadzenia, pb1, Sklep_skrot), zmi.Get_Mag_id(user, g, idurzadzenia, pb1, Magazyn), id_alokacji);
                            }
                        }
                        pb1.dologuIU(user, g, idurzadzenia, "cennnnaaaa:" + Cena);
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję WYD ns");
                        // These tables number positions in code: the next id_poz is the highest
                        // one plus 1, or 1 for an empty document.
                        string t1 = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica));
                        string[] sqlname1 = new string[] { "id_poz" };
                        string[] wynik1 = pb1.SQL_Select(user, g, idurzadzenia, t1, sqlname1);
                        id = 0;
                        try {
                            pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + wynik1[0]);
                            id = zmr.varlong(wynik1[0]) + 1;
                        } catch {
                            id = 1;
                        }
                        pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + id.ToString());
                        // Inventory positions store the counted quantity in Ilosc_stanfaktyczny
                        // and the price as stock price. The values are ZwrotId, PID, Cena, Ilosc,
                        // IDPARTI and the computed id.
                        if (Tablica.ToLower().Equals("dok_rei")) {
                            komenda = string.Format(@"Insert into [{0}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Ilosc_stanfaktyczny,zid_parti,id_poz", zmr.ReplaceAmrykany(Tablica));
                            if (!id_alokacji.Equals("")) {
                                komenda += " ,zALOKACJA_ID";
                            }
                            if (!ileet.Equals("")) {
                                komenda += " ,ile_kopi_wydruku_et";
                            }
                            komenda += string.Format(@") Values({0},{1},{2},{3},{5},{8}", zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(PID),
                         zmr.ReplaceAmrykany(Cena.Replace(",", ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IDPARTI), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Tablica), id);
                            if (!id_alokacji.Equals("")) {
                                komenda += " ," + id_alokacji;
                            }
                            if (!ileet.Equals("")) {
                                komenda += " ," + ileet;
                            }
                            komenda = komenda + ")";
                        } else {
                            string ZDDOUT_CENA_N_bezr = "0";
                            string zddout_cena_B_bezr = "0";
                            string RABAT_CEN = "0.00";
                            string zddout_cena_N = "0";
                            string zddout_cena_B = "0";
                            // Sales and other issue documents price through GetCenaB by customer
                            // and date; production receipts and internal MP/MW keep zero here and
                            // use the stock price below.
                            if ((!Tablica.ToUpper().Equals("DOK_PRP")) && (!Tablica.ToUpper().Equals("DOK_MP")) && (!Tablica.ToUpper().Equals("DOK_MW"))) {
                                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot:GetCenaB:konh_naz_skrot:" + konh_naz_skrot);
                                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot:GetCenaB:pid:" + PID);
                                string r = GetCenaB(user, g, idurzadzenia, konh_naz_skrot, zmr.ReplaceAmrykany(PID), ps);
                                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot:Ceny:" + r);
                                // The ";" padding guarantees at least five pieces, so w[0] to w[4]
                                // exist even for a short or error answer. The order is list net,
                                // list gross, discount, discounted net, discounted gross.
                                string[] w = (r + ";;;;;;;;;").Split(';');
                                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot:CenyN_BR:" + w[0]);
                                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot:CenyB_BR:" + w[1]);
                                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot:Rabat:" + w[2]);
                                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot:CenaN:" + w[3]);
                                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot:CenaB:" + w[4]);
                                ZDDOUT_CENA_N_bezr = w[0];
                                zddout_cena_B_bezr = w[1];
                                RABAT_CEN = w[2];
                                zddout_cena_N = w[3];
                                zddout_cena_B = w[4];
                            }

                            // Each empty piece becomes "0" so every price can go into the SQL as a
                            // number.
                            if (ZDDOUT_CENA_N_bezr.Equals("")) {
                                ZDDOUT_CENA_N_bezr = "0";
                            }
                            if (zddout_cena_B_bezr.Equals("")) {
                                zddout_cena_B_bezr = "0";
                            }
                            if (RABAT_CEN.Equals("")) {
                                RABAT_CEN = "0";
                            }
                            if (zddout_cena_N.Equals("")) {
                                zddout_cena_N = "0";
                            }
                            if (zddout_cena_B.Equals("")) {
                                zddout_cena_B = "0";
                            }
                            // Without a discount the two price pairs are equalised: an empty list
                            // pair takes the discounted pair, or an empty discounted pair takes
                            // the list pair. Example: "5.00;6.15;0;;" leaves both pairs at 5.00
                            // and 6.15. The tests compare text, so "0.00" does not count as zero.
                            if (RABAT_CEN.Equals("0")) {
                                if (zddout_cena_B_bezr.Equals("0")) {
                                    ZDDOUT_CENA_N_bezr = zddout_cena_N;
                                    zddout_cena_B_bezr = zddout_cena_B;
                                } else if (zddout_cena_N.Equals("0")) {
                                    zddout_cena_N = ZDDOUT_CENA_N_bezr;
                                    zddout_cena_B = zddout_cena_B_bezr;
                                }
                            }
                            pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot:Tablica:" + Tablica);
                            pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot:id_dok_zalezny:" + id_dok_zalezny);
                            if (Tablica.ToUpper().Equals("DOK_PZ") && (!id_dok_zalezny.Equals(""))) {
                                RABAT_CEN = "0";
                                pb1.dologuIU(user, g, idurzadzenia, "Szukam ceny dla PZ");
                                string sql = string.Format(@"SELECT top 1 cenamag FROM [dok_zpf_zawart] where ddout_id=" + zmr.ReplaceAmrykany(id_dok_zalezny) + " and prod_id=" + PID);
                                string[] sqlname2 = new string[] { "cenamag" };
                                string[] wynik2 = pb1.SQL_Select(user, g, idurzadzenia, sql, sqlname2);
                                id = 0;
                                try {
                                    ZDDOUT_CENA_N_bezr = wynik2[0];
                                    zddout_cena_N = wynik2[0];
                                    pb1.dologuIU(user, g, idurzadzenia, "cenazpf:" + wynik2[0]);
                                } catch {

                                }
                                pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + id.ToString());
                            }

                            // Production receipts without a net price take the stock price from
                            // the production group's price list. The same value goes into
                            // zddout_cena_N and cenamag.
                            if (Tablica.ToUpper().Equals("DOK_PRP")) {
                                if (zddout_cena_N.Equals("") || zddout_cena_N.Equals("0")) {
                                    zddout_cena_N = getcenamag(user, g, idurzadzenia, GrupaProd, PID, ps);
                                }
                                // The quantity column name is the one chosen for the "wybraki"
                                // mode above, so defective output is written into
                                // Zddout_ilosc_wybraki.
                                komenda = string.Format(@"Insert into [" + zmr.ReplaceAmrykany(Tablica) + @"_ZAWART](
                                DDOUT_ID
                                ,PROD_ID
                                ," + zddout_ilosc + @",ilosc_na_magazyn,ILOSC_zwazona
                                ,zid_parti,id_poz,ILOSC_zwazonaszt
                                ,zddout_cena_N,cenamag,zkonh_id,ID_RECEPTURY
                                ");
                                if (!id_alokacji.Equals("")) {
                                    komenda += " ,zALOKACJA_ID";
                                }
                                if (!ileet.Equals("")) {
                                    komenda += " ,ile_kopi_wydruku_et";
                                }
                                // Values are Ilosc for the quantity column and ILOSC_zwazona, and
                                // IloscSzt for ilosc_na_magazyn and ILOSC_zwazonaszt. The
                                // position's customer is found by konh_naz_skrot_pozycji, with 0
                                // when unknown.
                                komenda += string.Format(@" ) Values(
                                  " + zmr.ReplaceAmrykany(ZwrotId) + @"
                                ," + zmr.ReplaceAmrykany(PID) + @"
                                ," + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(IDPARTI) + @"
                                ," + id.ToString() + @"
                                ," + zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(zddout_cena_N.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(zddout_cena_N.Replace(",", ".")) + @"
                                ,isnull((select top 1 konh_id from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='" + zmr.ReplaceAmrykany(konh_naz_skrot_pozycji) + @"'),0)
                                ");

                                // ID_RECEPTURY is the newest recipe of the product already valid
                                // now (DataOD<=getdate()), or 0 when none exists.
                                komenda += string.Format(@" ,isnull((select top 1 precr.ID_RECEPTURY from PRODUKTY_RECEPTURY as precr  with (nolock) where (precr.id_sklepu=0 or precr.id_sklepu=0) and precr.prod_id={0} and precr.DataOD<=getdate() order by precr.id_sklepu desc,precr.DataOD desc),0)", zmr.ReplaceAmrykany(PID));
                                if (!id_alokacji.Equals("")) {
                                    komenda = komenda + " ," + id_alokacji;
                                }
                                if (!ileet.Equals("")) {
                                    komenda = komenda + " ," + ileet;
                                }
                                komenda += @")";

                            } else if (Tablica.ToUpper().Equals("DOK_MP") || Tablica.ToUpper().Equals("DOK_MW")) {
                                // MP and MW follow the same pricing as production receipts, but
                                // write Ilosc into all three quantity columns.
                                if (zddout_cena_N.Equals("") || zddout_cena_N.Equals("0")) {
                                    zddout_cena_N = getcenamag(user, g, idurzadzenia, GrupaProd, PID, ps);
                                }
                                komenda = string.Format(@"Insert into [" + zmr.ReplaceAmrykany(Tablica) + @"_ZAWART](
                                DDOUT_ID
                                ,PROD_ID
                                ,Zddout_ilosc,ilosc_na_magazyn,ILOSC_zwazona
                                ,zid_parti,id_poz,ILOSC_zwazonaszt
                                ,zddout_cena_N,cenamag,zkonh_id");
                                if (!id_alokacji.Equals("")) {
                                    komenda += " ,zALOKACJA_ID";
                                }
                                if (!ileet.Equals("")) {
                                    komenda += " ,ile_kopi_wydruku_et";
                                }
                                komenda += string.Format(@" )Values(
                                  " + zmr.ReplaceAmrykany(ZwrotId) + @"
                                ," + zmr.ReplaceAmrykany(PID) + @"
                                ," + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(IDPARTI) + @"
                                ," + id.ToString() + @"
                                ," + zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(zddout_cena_N.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(zddout_cena_N.Replace(",", ".")) + @"
                                ,isnull((select top 1 konh_id from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='" + zmr.ReplaceAmrykany(konh_naz_skrot_pozycji) + @"'),0)
                                ");
                                if (!id_alokacji.Equals("")) {
                                    komenda = komenda + " ," + id_alokacji;
                                }
                                if (!ileet.Equals("")) {
                                    komenda = komenda + " ," + ileet;
                                }
                                komenda += @")";
                            } else if (Tablica.ToUpper().Equals("DOK_MMZ")) {
                                // Transfers take the caller's price as net price and as stock
                                // price; GetCenaB's net values are overwritten.
                                ZDDOUT_CENA_N_bezr = Cena;
                                zddout_cena_N = Cena;
                                komenda = string.Format(@"Insert into [" + zmr.ReplaceAmrykany(Tablica) + @"_ZAWART](
                                DDOUT_ID
                                ,PROD_ID
                                ,Zddout_ilosc,ilosc_na_magazyn,ILOSC_zwazona
                                ,zid_parti,id_poz,ILOSC_zwazonaszt
                                ,zddout_cena_N_bezr,zddout_cena_B_bezr,RABAT_CEN,zddout_cena_N,zddout_cena_B,zddout_vat,tryb_kor,cenamag");
                                if (!id_alokacji.Equals("")) {
                                    komenda += " ,zALOKACJA_ID";
                                }
                                if (!ileet.Equals("")) {
                                    komenda += " ,ile_kopi_wydruku_et";
                                }
                                komenda += string.Format(@" )Values(
                                 " + zmr.ReplaceAmrykany(ZwrotId) + @"
                                ," + zmr.ReplaceAmrykany(PID) + @"
                                ," + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(IDPARTI) + @"
                                ," + id.ToString() + @"
                                ," + zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(ZDDOUT_CENA_N_bezr.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(zddout_cena_B_bezr.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(RABAT_CEN.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(zddout_cena_N.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(zddout_cena_B.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(PSTVAT.Replace(",", ".")) + @"
                                ,'-'
                                ," + zmr.ReplaceAmrykany(Cena.Replace(",", ".")) + @"
                                ");
                                if (!id_alokacji.Equals("")) {
                                    komenda = komenda + " ," + id_alokacji;
                                }
                                if (!ileet.Equals("")) {
                                    komenda = komenda + " ," + ileet;
                                }
                                komenda += string.Format(@")");
                                //dodatkowo dodaje pozycje na plus
                                komenda2 = string.Format(@"Insert into [" + zmr.ReplaceAmrykany(Tablica) + @"_ZAWART](
                                DDOUT_ID
                                ,PROD_ID
                                ,Zddout_ilosc,ilosc_na_magazyn,ILOSC_zwazona
                                ,zid_parti,id_poz,ILOSC_zwazonaszt
                                ,zddout_cena_N_bezr,zddout_cena_B_bezr,RABAT_CEN,zddout_cena_N,zddout_cena_B,zddout_vat,tryb_kor,cenamag");
                                // The transfer's second row mirrors the first with tryb_kor '+'
                                // and the target allocation NAid_alokacji. Both rows share id_poz,
                                // and setmagazynDOK tells source and target apart by tryb_kor.
                                if (!NAid_alokacji.Equals("")) {
                                    komenda2 += " ,zALOKACJA_ID";
                                }
                                if (!ileet.Equals("")) {
                                    komenda2 += " ,ile_kopi_wydruku_et";
                                }
                                komenda2 += string.Format(@" )Values(
                                 " + zmr.ReplaceAmrykany(ZwrotId) + @"
                                ," + zmr.ReplaceAmrykany(PID) + @"
                                ," + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(IDPARTI) + @"
                                ," + id.ToString() + @"
                                ," + zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(ZDDOUT_CENA_N_bezr.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(zddout_cena_B_bezr.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(RABAT_CEN.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(zddout_cena_N.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(zddout_cena_B.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(PSTVAT.Replace(",", ".")) + @"
                                ,'+'
                                ," + zmr.ReplaceAmrykany(Cena.Replace(",", ".")) + @"
                                ");
                                if (!NAid_alokacji.Equals("")) {
                                    komenda2 += " ," + NAid_alokacji;
                                }
                                if (!ileet.Equals("")) {
                                    komenda2 += " ," + ileet;
                                }
                                komenda2 += @")";
                            } else {
                                // Default issue documents store all three quantities from Ilosc
                                // and the five price fields from GetCenaB, with the product's VAT
                                // code.
                                komenda = string.Format(@"Insert into [" + zmr.ReplaceAmrykany(Tablica) + @"_ZAWART](
                                DDOUT_ID
                                ,PROD_ID
                                ,Zddout_ilosc,ilosc_na_magazyn,ILOSC_zwazona
                                ,zid_parti,id_poz,ILOSC_zwazonaszt
                                ,zddout_cena_N_bezr,zddout_cena_B_bezr,RABAT_CEN,zddout_cena_N,zddout_cena_B,zddout_vat");
                                if (!id_alokacji.Equals("")) {
                                    komenda += " ,zALOKACJA_ID";
                                }
                                if (!ileet.Equals("")) {
                                    komenda += " ,ile_kopi_wydruku_et";
                                }

                                komenda += string.Format(@" ) Values(
                                 " + zmr.ReplaceAmrykany(ZwrotId) + @"
                                ," + zmr.ReplaceAmrykany(PID) + @"
                                ," + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(IDPARTI) + @"
                                ," + id.ToString() + @"
                                ," + zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(ZDDOUT_CENA_N_bezr.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(zddout_cena_B_bezr.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(RABAT_CEN.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(zddout_cena_N.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(zddout_cena_B.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(PSTVAT.Replace(",", ".")) + @"
                                ");
                                if (!id_alokacji.Equals("")) {
                                    komenda = komenda + " ," + id_alokacji;
                                }
                                if (!ileet.Equals("")) {
                                    komenda = komenda + " ," + ileet;
                                }
                                komenda += @")";
                            }
                        }
                        // wynik[0] now holds the statement result and later decides between commit
                        // and rollback. For transfers the second insert's result replaces the
                        // first one's.
                        wynik[0] = pb1.WykonajIIN(user, g, idurzadzenia, komenda);
                        if (!komenda2.Equals("")) {
                            wynik[0] = pb1.WykonajIIN(user, g, idurzadzenia, komenda2);
                        }
                        // MP positions get their operation time stamped, matched by product,
                        // id_poz and position customer.
                        if (Tablica.ToUpper().Equals("DOK_MP")) {
                            string UU1 = string.Format("update t set zdata_operacji=getdate() from " + "{0}" + "_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + @" and prod_id=" + PID + " and id_poz=" + id + " and zkonh_id=isnull((select top 1 konh_id from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='{3}'),0)", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")), zmr.ReplaceAmrykany(konh_naz_skrot_pozycji));
                            pb1.WykonajUPD(user, g, idurzadzenia, UU1);
                        }
                    }
                    // Stages and merges the new position's quantities into stock under this call's
                    // GUID.
                    setmagazynDOK_(user, g, idurzadzenia, Tablica, ZwrotId, id.ToString(), myGuidString);

                } else {
                    pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_poz:" + id.ToString());
                    // Stages the position's current quantity negated before the UPDATE changes it.
                    // Setting id after the UPDATE would pick up the new quantity instead.
                    if (!setmagazynDOKwyc_(user, g, idurzadzenia, Tablica, ZwrotId, id.ToString(), myGuidString).Equals("wykonano")) {
                        roollback_t(user, g, idurzadzenia);
                        return "Błąd";
                    }
                    string t1 = "";
                    // Inventories add the counted quantity to ILOSC_STANFAKTYCZNY on the position
                    // with the same batch, and allocation when given.
                    if (Tablica.ToUpper() == "DOK_REI") {
                        t1 = string.Format(@"update t set ILOSC_STANFAKTYCZNY=ILOSC_STANFAKTYCZNY+" + "{1}" + @" 
                            ,zdata_operacji=getdate() from 
                            " + "{0}" + @"_ZAWART as t 
                                                 where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + @" and prod_id=" + zmr.ReplaceAmrykany(PID) + @" and id_poz=" + id + " and zid_parti=" + zmr.ReplaceAmrykany(IDPARTI)
                            + (id_alokacji.Equals("") ? "" : @" and zALOKACJA_ID=" + id_alokacji), zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")));
                        wynik[0] = pb1.WykonajUPD(user, g, idurzadzenia, t1);
                    } else if (Tablica.ToUpper().Equals("DOK_PRP")) {
                        // Production receipts add Ilosc to the chosen quantity column and IloscSzt
                        // to ilosc_na_magazyn on the row of the position customer.
                        t1 = string.Format(@"update t set " + zddout_ilosc + @"=" + zddout_ilosc + @"+" + "{1}" + @"
                            ,ilosc_na_magazyn=ilosc_na_magazyn+" + "{2}" + @"
                            ,zdata_operacji=getdate() from " + "{0}" + @"_ZAWART as t 
                            where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + @" and prod_id=" + zmr.ReplaceAmrykany(PID) + @" and id_poz=" + id +
                            @" and    zkonh_id=isnull((select top 1 konh_id from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='" + "{3}" + @"'),0)", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(", ", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")), zmr.ReplaceAmrykany(konh_naz_skrot_pozycji));
                        wynik[0] = pb1.WykonajUPD(user, g, idurzadzenia, t1);

                    } else if (Tablica.ToUpper().Equals("DOK_MP") || Tablica.ToUpper().Equals("DOK_MW")) {
                        // MP and MW add Ilosc to all three quantity columns and IloscSzt to the
                        // piece column.
                        t1 = string.Format(@"update t set 
                             Zddout_ilosc=Zddout_ilosc+" + "{1}" + @"
                            ,ilosc_na_magazyn=ilosc_na_magazyn+" + "{1}" + @"
                            ,ILOSC_zwazona   =ILOSC_zwazona+" + "{1}" + @"
                            ,ILOSC_zwazonaszt=ILOSC_zwazonaszt+" + "{2}" + @"
                            ,zdata_operacji=getdate() from " + "{0}" + @"_ZAWART as t 
                            where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + @" and prod_id=" + zmr.ReplaceAmrykany(PID) + @" and id_poz=" + id + " and zkonh_id=isnull((select top 1 konh_id from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='" + "{3}" + @"'),0)", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(", ", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")), zmr.ReplaceAmrykany(konh_naz_skrot_pozycji));
                        wynik[0] = pb1.WykonajUPD(user, g, idurzadzenia, t1);
                        // With empty tryb the quantity and stock columns are reset to the
                        // accumulated weighed quantity. Example: ILOSC_zwazona 8 after the add
                        // sets both to 8.
                        if (tryb.Equals("")) {
                            t1 = string.Format(@"update t set 
                            " + zddout_ilosc + @"=ILOSC_zwazona
                            ,ilosc_na_magazyn=ILOSC_zwazona
                            ,zdata_operacji=getdate() 
                            from " + "{0}" + @"_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + @" and prod_id=" + zmr.ReplaceAmrykany(PID) + @" and id_poz=" + id + " and zkonh_id=isnull((select top 1 konh_id from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='" + "{3}" + @"'),0)", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(", ", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")), zmr.ReplaceAmrykany(konh_naz_skrot_pozycji));
                            wynik[0] = pb1.WykonajUPD(user, g, idurzadzenia, t1);
                        }
                    } else if (Tablica.ToUpper() == "DOK_FAK" && (pb1.NIP.Equals("1111111111"))) {
                        pb1.dologuIU(user, g, idurzadzenia, "na fakturach nie zmianiamy zddout_ilosc bo u tego klienta tak ma być");
                        // With empty tryb, invoices for this NIP accumulate only the weighed
                        // columns and copy ILOSC_zwazona into ilosc_na_magazyn where ZBIORCZA=0;
                        // Zddout_ilosc is left as it was.
                        if (tryb.Equals("")) {
                            t1 = string.Format(@"update t set 
                               ILOSC_zwazona=ILOSC_zwazona+" + "{1}" + @"
                              ,ILOSC_zwazonaszt=ILOSC_zwazonaszt+" + "{2}" + @"
                              ,zdata_operacji=getdate() from " + "{0}" + @"_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + @" and id_poz=" + id, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")));
                            wynik[0] = pb1.WykonajUPD(user, g, idurzadzenia, t1);

                            t1 = string.Format(@"update t set 
                              ilosc_na_magazyn=ILOSC_zwazona
                              ,zdata_operacji=getdate() 
                              from " + "{0}" + @"_ZAWART as t where ZBIORCZA=0 AND ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + @" and prod_id=" + zmr.ReplaceAmrykany(PID) + @" and id_poz=" + id, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")));
                            wynik[0] = pb1.WykonajUPD(user, g, idurzadzenia, t1);
                        } else {
                            t1 = string.Format(@"update t set 
                               Zddout_ilosc=Zddout_ilosc+" + "{1}" + @"
                              ,ilosc_na_magazyn=ilosc_na_magazyn+" + "{1}" + @"
                              ,ILOSC_zwazona=ILOSC_zwazona+" + "{1}" + @"
                              ,ILOSC_zwazonaszt=ILOSC_zwazonaszt+" + "{2}" + @"
                              ,zdata_operacji=getdate() from " + "{0}" + @"_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + @" and prod_id=" + zmr.ReplaceAmrykany(PID) + @" and id_poz=" + id, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")));
                            wynik[0] = pb1.WykonajUPD(user, g, idurzadzenia, t1);
                        }
                    } else if (Tablica.ToUpper() == "DOK_DD" && (pb1.NIP.Equals("1111111111"))) {
                        // The same NIP split applies to DOK_DD, but here the quantity and stock
                        // columns follow ILOSC_zwazona in empty-tryb mode.
                        if (tryb.Equals("")) {
                            t1 = string.Format(@"update t set 
                               ILOSC_zwazona=ILOSC_zwazona+" + "{1}" + @"
                              ,ILOSC_zwazonaszt=ILOSC_zwazonaszt+" + "{2}" + @"
                              ,zdata_operacji=getdate() from " + "{0}" + @"_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + @" and prod_id=" + zmr.ReplaceAmrykany(PID) + @" and id_poz=" + id, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")));
                            wynik[0] = pb1.WykonajUPD(user, g, idurzadzenia, t1);

                            t1 = string.Format(@"update t set 
                               Zddout_ilosc=ILOSC_zwazona
                              ,ilosc_na_magazyn=ILOSC_zwazona
                              from " + "{0}" + @"_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + @" and id_poz=" + id, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")));
                            wynik[0] = pb1.WykonajUPD(user, g, idurzadzenia, t1);
                        } else {
                            t1 = string.Format(@"update t set 
                               Zddout_ilosc=Zddout_ilosc+" + "{1}" + @"
                              ,ilosc_na_magazyn=ilosc_na_magazyn+" + "{1}" + @"
                              ,ILOSC_zwazona=ILOSC_zwazona+" + "{1}" + @"
                              ,ILOSC_zwazonaszt=ILOSC_zwazonaszt+" + "{2}" + @"
                              ,zdata_operacji=getdate() 
                              from " + "{0}" + @"_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + @" and prod_id=" + zmr.ReplaceAmrykany(PID) + @" and id_poz=" + id, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")));
                            wynik[0] = pb1.WykonajUPD(user, g, idurzadzenia, t1);
                        }
                    } else if (Tablica.ToUpper().Equals("DOK_DD")) {
                        // DOK_DD outside that NIP follows the same two-step rule, with the product
                        // id also in the final WHERE.
                        if (tryb.Equals("")) {
                            t1 = string.Format(@"update t set 
                               ILOSC_zwazona=ILOSC_zwazona+" + "{1}" + @"
                              ,ILOSC_zwazonaszt=ILOSC_zwazonaszt+" + "{2}" + @"
                              ,zdata_operacji=getdate() from " + "{0}" + @"_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + @" and prod_id=" + zmr.ReplaceAmrykany(PID) + @" and id_poz=" + id, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")));
                            wynik[0] = pb1.WykonajUPD(user, g, idurzadzenia, t1);

                            t1 = string.Format(@"update t set 
                               Zddout_ilosc=ILOSC_zwazona
                              ,ilosc_na_magazyn=ILOSC_zwazona
                              from " + "{0}" + @"_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + @" and prod_id=" + zmr.ReplaceAmrykany(PID) + @" and id_poz=" + id, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")));
                            wynik[0] = pb1.WykonajUPD(user, g, idurzadzenia, t1);
                        } else {
                            t1 = string.Format(@"update t set 
                               Zddout_ilosc=Zddout_ilosc+" + "{1}" + @"
                              ,ilosc_na_magazyn=ilosc_na_magazyn+" + "{1}" + @"
                              ,ILOSC_zwazona=ILOSC_zwazona+" + "{1}" + @"
                              ,ILOSC_zwazonaszt=ILOSC_zwazonaszt+" + "{2}" + @"
                              ,zdata_operacji=getdate() 
                              from " + "{0}" + @"_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + @" and prod_id=" + zmr.ReplaceAmrykany(PID) + @" and id_poz=" + id, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")));
                            wynik[0] = pb1.WykonajUPD(user, g, idurzadzenia, t1);
                        }
                    } else if (tryb.Equals("")) {
                        // Default empty-tryb mode: accumulate the weighed quantity and pieces,
                        // then copy ILOSC_zwazona into Zddout_ilosc and ilosc_na_magazyn. Repeated
                        // scans thus keep all three in step.
                        t1 = string.Format(@"update t set 
                               ILOSC_zwazona=ILOSC_zwazona+" + "{1}" + @"
                              ,ILOSC_zwazonaszt=ILOSC_zwazonaszt+" + "{2}" + @"
                              ,zdata_operacji=getdate() from " + "{0}" + @"_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + @" and id_poz=" + id, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")));
                        wynik[0] = pb1.WykonajUPD(user, g, idurzadzenia, t1);

                        t1 = string.Format(@"update t set 
                               Zddout_ilosc=ILOSC_zwazona
                              ,ilosc_na_magazyn=ILOSC_zwazona
                              ,zdata_operacji=getdate() 
                              from " + "{0}" + @"_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + @" and prod_id=" + zmr.ReplaceAmrykany(PID) + @" and id_poz=" + id, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")));
                        wynik[0] = pb1.WykonajUPD(user, g, idurzadzenia, t1);
                    } else {
                        // With a non-empty tryb every quantity column grows by Ilosc and the piece
                        // column by IloscSzt.
                        t1 = string.Format(@"update t set 
                               Zddout_ilosc=Zddout_ilosc+" + "{1}" + @"
                              ,ilosc_na_magazyn=ilosc_na_magazyn+" + "{1}" + @"
                              ,ILOSC_zwazona=ILOSC_zwazona+" + "{1}" + @"
                              ,ILOSC_zwazonaszt=ILOSC_zwazonaszt+" + "{2}" + @"
                              ,zdata_operacji=getdate() from " + "{0}" + @"_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + @" and prod_id=" + zmr.ReplaceAmrykany(PID) + @" and id_poz=" + id, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")));
                        wynik[0] = pb1.WykonajUPD(user, g, idurzadzenia, t1);
                    }

                    // Stages the updated stored quantity positively under the same GUID and
                    // merges. Example: 5 stored before, 3 added: staging holds -5 and +8, so stock
                    // grows by 3.
                    if (!setmagazynDOK_ilosc_(user, g, idurzadzenia, Tablica, ZwrotId, id.ToString(), Ilosc, myGuidString).Equals("wykonano")) {
                        roollback_t(user, g, idurzadzenia);
                        return "Błąd";
                    }
                }
                // Totals are refreshed before the commit decision, so they are part of the same
                // transaction.
                Licznag_(user, g, idurzadzenia, Tablica, ZwrotId);
                // Only a "wykonano" from the last statement commits. Any other text rolls back
                // everything, stock MERGE included, and is returned to the caller.
                if (wynik[0].Equals("wykonano")) {
                    if (!commit_t(user, g, idurzadzenia).ToLower().Equals("wykonano")) {
                        return "Błąd";
                    }
                } else {
                    roollback_t(user, g, idurzadzenia);
                }
                return wynik[0];
            } catch (Exception w) {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:wew_Dodaj_Pozycje_naz_skrot:" + w.ToString());
                roollback_t(user, g, idurzadzenia);
                return "Błąd";
            }
        }

        /// <summary>
        /// Adds a position from a scanned EAN. It tries a batch label first, then a full product
        /// EAN, then the first six digits, derives the quantity from weight codes, and adds to the
        /// matching position or inserts one. The transaction and stock rules match
        /// wew_Dodaj_Pozycje_naz_skrot_go.
        /// </summary>
        public string wew_Dodaj_Pozycje_ean(string user, string g, string idurzadzenia, string Tablica, string ZwrotId,
           string ean, string konh_naz_skrot, DateTime ps, string iloscdowyd, string zamid, string IloscSzt, string trybzam


                            , string GrupaProd, string Magazyn, string Sklep_skrot
           ) {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean")) {
                return "Błąd";
            } try {
                if (!begin_t(user, g, idurzadzenia).ToLower().Equals("wykonano")) {
                    return "Błąd";
                }
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(Tablica):" + Tablica);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(DDOUT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(ean):" + ean);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(konh_naz_skrot):" + konh_naz_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(iloscdowyd):" + iloscdowyd);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(zamid):" + zamid);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(iloscszt):" + IloscSzt);
                // A scan without a piece count counts as one piece.
                if (IloscSzt.Equals("")) {
                    IloscSzt = "1";
                }
                if (ean.Equals("")) {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak ean:" + ean);
                    roollback_t(user, g, idurzadzenia);
                    return "Błąd";
                }
                // Table name, document id and order id go into SQL unquoted, so they must pass the
                // name and integer checks.
                if (!NazwaTabeli(Tablica) || !LiczbaCalkowita(ZwrotId) || (!zamid.Equals("") && !LiczbaCalkowita(zamid))) {
                    pb1.dologuIU(user, g, idurzadzenia, "Niepoprawne dane pozycji:" + Tablica + ":" + ZwrotId);
                    roollback_t(user, g, idurzadzenia);
                    return "Błąd";
                }

                long id = 0;
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(id_poz):" + id.ToString());
                string t;
                string zamprod = "";

                string PID = "";
                string PSTVAT = "";
                string UJedust = "";

                //sprawdź czy to partia
                string IDPARTI = "0";
                // A batch label EAN is looked up first; the newest batch with that kodean wins.
                t = string.Format("SELECT top 1 id_parti,prod_id,wagawyprodukowana FROM " + pb1.Spartie() + " as s_partie where kodean='" + zmr.ReplaceAmrykany(ean.Replace(",", ".")) + "' order by id_parti desc");
                string[] sqlname = new string[] { "id_parti", "prod_id", "wagawyprodukowana" };
                string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, t, sqlname);
                string WAG_PROD = "1";
                t = string.Format("Select P.PROD_ID,stvat_id,JednostkaCeny,WAG_PROD from PRODUKTY as P Where P.prod_on<>0 and P.prod_kod_ean = '{0}'", zmr.ReplaceAmrykany(ean));
                // A batch hit fixes the product, sets one piece, takes the quantity from the
                // batch's wagawyprodukowana and switches the product query to that product id.
                if ((!wynik[0].Equals("Błąd")) && (!wynik[0].Equals(""))) {
                    IloscSzt = "1";
                    IDPARTI = wynik[0];
                    PID = wynik[1];
                    iloscdowyd = wynik[2];
                    t = string.Format("Select P.PROD_ID,stvat_id,JednostkaCeny,WAG_PROD from PRODUKTY as P Where P.prod_id='{0}'", PID);

                }
                string[] sqlname1 = new string[] { "PROD_ID", "stvat_id", "JednostkaCeny", "WAG_PROD" };
                // The product query may return several rows; they are read four values per product
                // in the loop below.
                string[] wynik1 = pb1.SQL_Select(user, g, idurzadzenia, t, sqlname1);
                string myGuidString = Guid.NewGuid().ToString();
                int i = 0;
                // Walks the flat result in steps of four. It stops at the first product unless an
                // order id is set; then it keeps going until a product found in that order marks
                // zamprod "!". An index past the end throws and ends the loop through the catch.
                while (true) {
                    try {
                        pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(ii1):" + i.ToString());
                        if (wynik1[i + 0].Equals("Błąd")) {
                            break;
                        } else {
                            PID = wynik1[i + 0];
                            PSTVAT = wynik1[i + 1];
                            UJedust = wynik1[i + 2];
                            WAG_PROD = wynik1[i + 3];

                            pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(pid):" + PID);
                            pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(stvat):" + PSTVAT);
                            pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(jedn):" + UJedust);
                            pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(waga):" + WAG_PROD);
                            // With an order, a product not in it is skipped in favour of the next
                            // one with the same EAN. If none is in the order, the last one read
                            // stays in PID.
                            if (!zamid.Equals("")) {
                                if (!PID.Equals("")) {

                                    string zamzap = string.Format(@"Select top 1 1 as ok from dok_zam_zawart as dz where dz.zam_id={0} and dz.prod_id={1}", zmr.ReplaceAmrykany(zamid), PID);
                                    string[] zamsqlname = new string[] { "ok" };
                                    string[] zamwynik = pb1.SQL_Select(user, g, idurzadzenia, zamzap, zamsqlname);
                                    try {
                                        if (zamwynik[0].Equals("Błąd")) {
                                            pb1.dologuBłądIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean:Błąd - Błąd w zapytaniu odczyt produkty:" + ean);
                                            roollback_t(user, g, idurzadzenia);
                                            return zamwynik[0];
                                        } else {
                                            if (zamwynik[0] == "1") {
                                                zamprod = "!";
                                                break;
                                            }
                                        }
                                    } catch (Exception e2) {
                                        pb1.dologuBłądIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean:Błąd - Błąd w zapytaniu odczyt produkty:" + ean + ":" + e2.ToString());
                                        roollback_t(user, g, idurzadzenia);
                                        return "Błąd";
                                    }
                                } else {
                                    break;
                                }
                            } else {
                                break;
                            }
                        }
                    } catch (Exception e5) {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean:Błąd - Błąd w zapytaniu odczyt produkty:" + ean + ":" + e5.ToString());
                        break;
                    }
                    i = i + 4;
                }

                // Without a full match the first six characters are compared with the start of
                // each product EAN. An EAN shorter than six characters throws here and the outer
                // catch rolls back.
                if (PID.Equals("")) {
                    t = string.Format("Select P.PROD_ID,stvat_id,JednostkaCeny,WAG_PROD from PRODUKTY as P Where P.prod_on<>0 and substring(P.prod_kod_ean,1,6) = '{0}'", zmr.ReplaceAmrykany(ean.Substring(0, 6)));
                    string[] sqlname2 = new string[] { "PROD_ID", "stvat_id", "JednostkaCeny", "WAG_PROD" };
                    string[] wynik2 = pb1.SQL_Select(user, g, idurzadzenia, t, sqlname2);
                    i = 0;
                    while (true) {
                        try {
                            pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(ii2):" + i.ToString());
                            if (wynik2[i + 0].Equals("Błąd")) {
                                break;
                            } else {
                                PID = wynik2[i + 0];
                                PSTVAT = wynik2[i + 1];
                                UJedust = wynik2[i + 2];
                                WAG_PROD = wynik2[i + 3];

                                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(pid):" + PID);
                                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(stvat):" + PSTVAT);
                                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(jedn):" + UJedust);
                                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(waga):" + WAG_PROD);
                                if (!zamid.Equals("")) {
                                    if (!PID.Equals("")) {

                                        string zamzap = string.Format(@"Select top 1 1 as ok from dok_zam_zawart as dz where dz.zam_id={0} and dz.prod_id={1}", zmr.ReplaceAmrykany(zamid), PID);
                                        string[] zamsqlname = new string[] { "ok" };
                                        string[] zamwynik = pb1.SQL_Select(user, g, idurzadzenia, zamzap, zamsqlname);
                                        try {
                                            if (zamwynik[0].Equals("Błąd")) {
                                                pb1.dologuBłądIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean:Błąd - Błąd w zapytaniu odczyt produkty:" + ean);
                                                roollback_t(user, g, idurzadzenia);
                                                return zamwynik[0];
                                            } else {
                                                if (zamwynik[0] == "1") {
                                                    zamprod = "!";
                                                    break;
                                                }
                                            }
                                        } catch (Exception e2) {
                                            pb1.dologuBłądIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean:Błąd - Błąd w zapytaniu odczyt produkty:" + ean + ":" + e2.ToString());
                                            break;
                                        }
                                    } else {
                                        break;
                                    }
                                } else {
                                    break;
                                }
                            }
                        } catch (Exception e5) {
                            pb1.dologuBłądIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean:Błąd - Błąd w zapytaniu odczyt produkty:" + ean + ":" + e5.ToString());
                            break;
                        }
                        i = i + 4;
                    }
                }

                // No product by any of the three searches: the scan is refused.
                if (PID.Equals("")) {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:wew_Dodaj_Pozycje_ean:nie znaleziono pid");
                    roollback_t(user, g, idurzadzenia);
                    return "Błąd";
                }
                // Unless trybzam is "bezzam", a scan for an order must hit a product listed in
                // that order.
                if ((!trybzam.Equals("bezzam")) && (!zamid.Equals("")) && (!zamprod.Equals("!"))) {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:wew_Dodaj_Pozycje_ean:brak asortymentu w zamówieniu");
                    roollback_t(user, g, idurzadzenia);
                    return "Błąd";
                }

                string waga_prod_ilosc = iloscdowyd;
                // EANs starting with "2" carry the weight: characters 8–9 and 10–12 become
                // "kk.ggg", and one piece is counted. Example: digits 01 and 250 there give
                // quantity 01.250.
                if (ean.Substring(0, 1).Equals("2")) {
                    pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(waga 1):" + ean.Substring(7, 2));
                    pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(waga 2):" + ean.Substring(9, 3));
                    waga_prod_ilosc = ean.Substring(7, 2) + "." + ean.Substring(9, 3);
                    IloscSzt = "1";
                } else if (iloscdowyd.Equals("")) {
                    // With no quantity given, a kg product with a unit weight other than "1" gets
                    // that weight as quantity; anything else counts 1.
                    if (UJedust.Equals("kg") && (!WAG_PROD.Equals("1")) && (!WAG_PROD.Equals(""))) {
                        pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(ilość):waga");
                        decimal waga_prod_WAG_PROD = 1;
                        try {
                            waga_prod_WAG_PROD = zmr.vardecimal(WAG_PROD);
                            pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(ilość):waga:" + WAG_PROD);
                        } catch {

                        }

                        waga_prod_ilosc = waga_prod_WAG_PROD.ToString();
                        pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(ilość):waga:ilosc:" + waga_prod_ilosc);
                    } else {
                        pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(ilość):jeden");
                        waga_prod_ilosc = "1";
                    }
                } else if (!ean.Substring(0, 1).Equals("1")) {

                    pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(ilość):wagawyd");
                    // For a given quantity and an EAN not starting with "1", kg products multiply
                    // pieces by unit weight. Example: 3 × 0.5 gives 1.5, and the piece count
                    // becomes 3. An EAN starting with "1" keeps the given quantity and the piece
                    // count unchanged.
                    if (UJedust.Equals("kg") && (!WAG_PROD.Equals("1")) && (!WAG_PROD.Equals(""))) {
                        decimal waga_prod_WAG_PROD = 1;
                        decimal waga_prod_WAG_PROD1 = 1;
                        try {
                            waga_prod_WAG_PROD = zmr.vardecimal(WAG_PROD);
                            pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(ilość):waga:" + WAG_PROD);
                            waga_prod_WAG_PROD1 = zmr.vardecimal(iloscdowyd);
                        } catch {

                        }
                        waga_prod_ilosc = (waga_prod_WAG_PROD1 * waga_prod_WAG_PROD).ToString();
                        pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(ilość):waga:ilosc:" + waga_prod_ilosc);
                        IloscSzt = iloscdowyd;
                    } else {
                        waga_prod_ilosc = iloscdowyd;
                        pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(ilość):ilosc" + waga_prod_ilosc);
                        IloscSzt = iloscdowyd;
                    }
                }

                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(waga liczba):" + waga_prod_ilosc);
                t = "";
                // The existing-position search matches document, product and batch. For PZ, ZAK
                // and WZ it also requires WSP_PRZEL_WSP4 to equal the scanned quantity, so scans
                // of different weights stay separate positions.
                if (Tablica.ToLower().Equals("dok_rei")) {
                    t = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id={1} and Prod_id ={2} and zid_parti={3} order by id_poz desc",
                                                       zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(PID), zmr.ReplaceAmrykany(IDPARTI), zmr.ReplaceAmrykany(waga_prod_ilosc.Replace(",", ".")));
                } else if (Tablica.ToUpper() == "DOK_PZ" || Tablica.ToUpper() == "DOK_ZAK" || Tablica.ToUpper() == "DOK_WZ") {
                    t = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id={1} and Prod_id ={2} and zid_parti={3} AND WSP_PRZEL_WSP4={4}  order by id_poz desc",
                                                     zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(PID), zmr.ReplaceAmrykany(IDPARTI), zmr.ReplaceAmrykany(waga_prod_ilosc.Replace(",", ".")));
                } else {
                    t = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id={1} and Prod_id ={2} and zid_parti={3} order by id_poz desc",
                                                       zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(PID), zmr.ReplaceAmrykany(IDPARTI));
                }
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean(komenda5):" + t);
                string[] sqlname5 = new string[] { "id_poz" };
                string[] wynik5 = pb1.SQL_Select(user, g, idurzadzenia, t, sqlname5);
                try {
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + wynik5[0]);
                    id = zmr.varlong(wynik5[0]);
                } catch {
                    id = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd (wew_Dodaj_Pozycje_ean) odczytu id_poz");
                }

                string op_ = "";
                string dec_0_ = "0.00";
                // id 0 means insert a new position; otherwise the quantity is added to position
                // id.
                if (id == 0) {
                    if (Tablica.ToUpper() == "DOK_PZ" || Tablica.ToUpper() == "DOK_ZAK" || Tablica.ToUpper() == "DOK_WZ") {
                        pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean:Dodaję nową pozycję PRZYJ");
                        // Receipt-type scans insert with stock price 0.00 and conversion factor 1;
                        // the position id comes from the table's own numbering.
                        t = string.Format(@"Insert into [{7}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,ilosc_na_magazyn,zid_parti,WSP_PRZEL_WSP4)
                        Values({0},{1},{2},{3},{4},{5},'{6}')", zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(PID),
                            zmr.ReplaceAmrykany(dec_0_.Replace(",", ".")), zmr.ReplaceAmrykany(waga_prod_ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(waga_prod_ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IDPARTI), 1, zmr.ReplaceAmrykany(Tablica));
                        pb1.dologuIU(user, g, idurzadzenia, "komenda" + t);
                        op_ = pb1.WykonajIIN(user, g, idurzadzenia, t);
                        string sql2 = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica));
                        string[] sqlname6 = new string[] { "id_poz" };
                        string[] wynik6 = pb1.SQL_Select(user, g, idurzadzenia, sql2, sqlname6);
                        // The newest id_poz of the document is taken as the inserted one; -1 marks
                        // a failed read.
                        id = -1;
                        try {
                            pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + wynik6[0]);
                            id = zmr.varlong(wynik6[0]);
                        } catch {
                            id = -1;
                            pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu max_id_poz");
                        }
                    } else {
                        pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean:Dodaję nową pozycję WYD");
                        string sql2 = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica));
                        string[] sqlname6 = new string[] { "id_poz" };
                        string[] wynik6 = pb1.SQL_Select(user, g, idurzadzenia, sql2, sqlname6);
                        id = 0;
                        try {
                            pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + wynik6[0]);
                            id = zmr.varlong(wynik6[0]);
                        } catch {
                            id = 0;
                        }
                        // Issue-type tables number positions in code: highest id_poz plus 1, or 1
                        // for an empty document.
                        id = id + 1;
                        if (Tablica.ToLower().Equals("dok_rei")) {
                            // Inventory scans store the quantity as counted quantity with price
                            // 0.00. The values are ZwrotId, PID, 0.00, quantity, IDPARTI and id.
                            t = string.Format(@"Insert into [{7}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Ilosc_stanfaktyczny,zid_parti,id_poz)
                        Values({0},{1},{2},{3},{5},{8})", zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(PID),
                             zmr.ReplaceAmrykany(dec_0_.Replace(",", ".")), zmr.ReplaceAmrykany(waga_prod_ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(waga_prod_ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IDPARTI), zmr.ReplaceAmrykany(waga_prod_ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Tablica), id);
                        } else {
                            string ZDDOUT_CENA_N_bezr = "0";
                            string zddout_cena_B_bezr = "0";
                            string RABAT_CEN = "0.00";
                            string zddout_cena_N = "0";
                            string zddout_cena_B = "0";
                            // Prices come from GetCenaB for the document's customer and date. The
                            // five pieces are read and zero-filled as in the short-name path.
                            string r = GetCenaB(user, g, idurzadzenia, konh_naz_skrot, zmr.ReplaceAmrykany(PID), ps);
                            pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean:Ceny:" + r);
                            string[] w = (r + ";;;;;;;;;").Split(';');
                            pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean:Ceny0:" + w[0]);
                            pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean:Ceny1:" + w[1]);
                            pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean:Ceny2:" + w[2]);
                            pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean:Ceny3:" + w[3]);
                            pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean:Ceny4:" + w[4]);
                            ZDDOUT_CENA_N_bezr = w[0];
                            if (ZDDOUT_CENA_N_bezr.Equals("")) {
                                ZDDOUT_CENA_N_bezr = "0";
                            }
                            zddout_cena_B_bezr = w[1];
                            if (zddout_cena_B_bezr.Equals("")) {
                                zddout_cena_B_bezr = "0";
                            }
                            RABAT_CEN = w[2];
                            if (RABAT_CEN.Equals("")) {
                                RABAT_CEN = "0";
                            }
                            zddout_cena_N = w[3];
                            if (zddout_cena_N.Equals("")) {
                                zddout_cena_N = "0";
                            }
                            zddout_cena_B = w[4];
                            if (zddout_cena_B.Equals("")) {
                                zddout_cena_B = "0";
                            }
                            // Same equalising rule as the short-name path: without a discount a
                            // zero list pair or a zero discounted pair takes the other pair's
                            // values.
                            if (RABAT_CEN.Equals("0")) {
                                if (zddout_cena_B_bezr.Equals("0")) {
                                    ZDDOUT_CENA_N_bezr = zddout_cena_N;
                                    zddout_cena_B_bezr = zddout_cena_B;
                                } else if (zddout_cena_N.Equals("0")) {
                                    zddout_cena_N = ZDDOUT_CENA_N_bezr;
                                    zddout_cena_B = zddout_cena_B_bezr;
                                }
                            }
                            // MP and MW take the price from the production group's price list,
                            // used as both net and stock price.
                            if (Tablica.ToUpper().Equals("DOK_MP") || Tablica.ToUpper().Equals("DOK_MW")) {
                                string cenamag = "";
                                if (cenamag.Equals("") || zddout_cena_N.Equals("0")) {
                                    cenamag = getcenamag(user, g, idurzadzenia, GrupaProd, PID, ps);
                                    zddout_cena_N = cenamag;
                                }
                                t = string.Format(@"Insert into [" + zmr.ReplaceAmrykany(Tablica) + @"_ZAWART](
                                  DDOUT_ID
                                  ,PROD_ID
                                  ,Zddout_ilosc,ilosc_na_magazyn,ILOSC_zwazona
                                  ,zid_parti,id_poz,ILOSC_zwazonaszt
                                  ,zddout_cena_N_bezr,zddout_cena_B_bezr,RABAT_CEN,zddout_cena_N,zddout_cena_B,zddout_vat,cenamag)

                                  Values(
                                   " + zmr.ReplaceAmrykany(ZwrotId) + @"
                                  ," + zmr.ReplaceAmrykany(PID) + @"
                                  ," + zmr.ReplaceAmrykany(waga_prod_ilosc.Replace(",", ".")) + @"
                                  ," + zmr.ReplaceAmrykany(waga_prod_ilosc.Replace(",", ".")) + @"
                                  ," + zmr.ReplaceAmrykany(waga_prod_ilosc.Replace(",", ".")) + @"
                                  ," + zmr.ReplaceAmrykany(IDPARTI) + @"
                                  ," + id.ToString() + @"
                                  ," + zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")) + @"
                                  ," + zmr.ReplaceAmrykany(ZDDOUT_CENA_N_bezr.Replace(",", ".")) + @"
                                  ," + zmr.ReplaceAmrykany(zddout_cena_B_bezr.Replace(",", ".")) + @"
                                  ," + zmr.ReplaceAmrykany(RABAT_CEN.Replace(",", ".")) + @"
                                  ," + zmr.ReplaceAmrykany(zddout_cena_N.Replace(",", ".")) + @"
                                  ," + zmr.ReplaceAmrykany(zddout_cena_B.Replace(",", ".")) + @"
                                  ," + zmr.ReplaceAmrykany(PSTVAT.Replace(",", ".")) + @"
                                  ," + zmr.ReplaceAmrykany(cenamag.Replace(",", ".")) + @"
                                  )");
                            } else {
                                // Other issue documents store all three quantities from the
                                // scanned quantity and the GetCenaB prices.
                                t = string.Format(@"Insert into [" + zmr.ReplaceAmrykany(Tablica) + @"_ZAWART](
                                DDOUT_ID
                                ,PROD_ID
                                ,Zddout_ilosc,ilosc_na_magazyn,ILOSC_zwazona
                                ,zid_parti,id_poz,ILOSC_zwazonaszt
                                ,zddout_cena_N_bezr,zddout_cena_B_bezr,RABAT_CEN,zddout_cena_N,zddout_cena_B,zddout_vat)

                                Values(
                                 " + zmr.ReplaceAmrykany(ZwrotId) + @"
                                ," + zmr.ReplaceAmrykany(PID) + @"
                                ," + zmr.ReplaceAmrykany(waga_prod_ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(waga_prod_ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(waga_prod_ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(IDPARTI) + @"
                                ," + id.ToString() + @"
                                ," + zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(ZDDOUT_CENA_N_bezr.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(zddout_cena_B_bezr.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(RABAT_CEN.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(zddout_cena_N.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(zddout_cena_B.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(PSTVAT.Replace(",", ".")) + @"
                                )");
                            }

                        }
                        pb1.dologuIU(user, g, idurzadzenia, "1komenda" + t);
                        op_ = pb1.WykonajIIN(user, g, idurzadzenia, t);
                    }
                    // The new position is merged into stock at once; a failed merge rolls back the
                    // scan.
                    if (setmagazynDOK_(user, g, idurzadzenia, Tablica, ZwrotId, id.ToString(), myGuidString).Equals("wykonano")) {
                    } else {
                        roollback_t(user, g, idurzadzenia);
                        return "Błąd";
                    }
                } else {
                    pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_ean:Poprawiam pozycję id_poz:" + id.ToString());
                    // Stages the position's current quantity negated before the UPDATE, so the
                    // later merge adds only the scanned quantity.
                    if (!setmagazynDOKwyc_(user, g, idurzadzenia, Tablica, ZwrotId, id.ToString(), myGuidString).Equals("wykonano")) {
                        roollback_t(user, g, idurzadzenia);
                        return "Błąd";
                    }

                    string t1 = "";
                    // Inventory scans add the quantity to the counted quantity of the matching
                    // product and batch.
                    if (Tablica.ToUpper() == "DOK_REI") {
                        t1 = string.Format(@"update t set ILOSC_STANFAKTYCZNY=ILOSC_STANFAKTYCZNY+" + "{1}" + @" 
                                ,zdata_operacji=getdate() 
                                from " + "{0}" + @"_ZAWART as t 
                                  where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + @" and prod_id=" + zmr.ReplaceAmrykany(PID) + @" and id_poz=" + id + @" and zid_parti=" +
                                zmr.ReplaceAmrykany(IDPARTI), zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(waga_prod_ilosc.Replace(",", ".")));
                        op_ = pb1.WykonajUPD(user, g, idurzadzenia, t1);
                    } else if (Tablica.ToUpper() == "DOK_PZ" || Tablica.ToUpper() == "DOK_ZAK" || Tablica.ToUpper() == "DOK_WZ") {
                        // Receipt scans add to quantity and stock columns only; pieces and weighed
                        // columns are not touched.
                        t1 = string.Format(@"update t set Zddout_ilosc=Zddout_ilosc+" + "{1}" + @"
                                ,ilosc_na_magazyn=ilosc_na_magazyn+" + "{1}" + @" 
                                ,zdata_operacji=getdate() from " + "{0}" + @"_ZAWART as t 
                                  where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + @" and prod_id=" + zmr.ReplaceAmrykany(PID) + @" and id_poz=" + id, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(waga_prod_ilosc.Replace(",", ".")));
                        op_ = pb1.WykonajUPD(user, g, idurzadzenia, t1);
                    } else if (Tablica.ToUpper() == "DOK_FAK" && (pb1.NIP.Equals("1111111111"))) {
                        pb1.dologuIU(user, g, idurzadzenia, "na fakturach nie zmianiamy zddout_ilosc bo u tego klienta tak ma być");
                        // Invoices for this NIP split by header: non-collective headers
                        // (zbiorczy_id=0) add to stock and weighed quantity and one piece.
                        // Zddout_ilosc stays unchanged.
                        t1 = string.Format(@"update t set 
                             t.ilosc_na_magazyn=t.ilosc_na_magazyn+" + "{1}" + @"
                            ,t.ilosc_zwazona   =t.ilosc_zwazona+" + "{1}" + @"
                            ,t.ilosc_zwazonaszt=t.ilosc_zwazonaszt+1 
                            ,t.zdata_operacji  =getdate() 
                            from " + "{0}" + @"_ZAWART as t inner join " + "{0}" + @" as td on t.ddout_id=td.ddout_id 
                              where t.ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + @" and prod_id=" + zmr.ReplaceAmrykany(PID) + @" and t.id_poz=" + id + @" and td.zbiorczy_id=0", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(waga_prod_ilosc.Replace(",", ".")));
                        op_ = pb1.WykonajUPD(user, g, idurzadzenia, t1);

                        // Collective headers add weight only, without the extra piece. Its result
                        // replaces op_ only when it is "ok".
                        t1 = string.Format(@"update t set t.ilosc_na_magazyn=t.ilosc_na_magazyn+" + "{1}" + @"
                            ,t.ilosc_zwazona=t.ilosc_zwazona+" + "{1}" + @"
                            ,t.zdata_operacji=getdate() 
                            from " + "{0}" + @"_ZAWART as t inner join " + "{0}" + @" as td on t.ddout_id=td.ddout_id 
                              where t.ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + @" and prod_id=" + zmr.ReplaceAmrykany(PID) + @" and t.id_poz=" + id + @" and td.zbiorczy_id<>0", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(waga_prod_ilosc.Replace(",", ".")));
                        string comm = pb1.WykonajUPD(user, g, idurzadzenia, t1);
                        if (comm.Equals("ok")) {
                            op_ = comm;
                        }
                    } else if (Tablica.ToUpper() == "DOK_DD") {
                        // DOK_DD non-collective headers add the quantity to all quantity columns
                        // and one piece.
                        t1 = string.Format(@"update t set 
                             t.Zddout_ilosc=t.Zddout_ilosc+" + "{1}" + @"
                            ,t.ilosc_na_magazyn=t.ilosc_na_magazyn+" + "{1}" + @"
                            ,t.ilosc_zwazona   =t.ilosc_zwazona+" + "{1}" + @"
                            ,t.ilosc_zwazonaszt=t.ilosc_zwazonaszt+1 
                            ,t.zdata_operacji=getdate() 
                            from " + "{0}" + @"_ZAWART as t inner join " + "{0}" + @" as td on t.ddout_id=td.ddout_id 
                                where t.ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + @" and t.id_poz=" + id + @" and prod_id=" + zmr.ReplaceAmrykany(PID) + @" and td.zbiorczy_id=0", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(waga_prod_ilosc.Replace(",", ".")));
                        op_ = pb1.WykonajUPD(user, g, idurzadzenia, t1);

                        // DOK_DD collective headers add only stock and weighed quantity. As for
                        // invoices, op_ keeps the first update's result unless this one answers
                        // "ok".
                        t1 = string.Format(@"update t set 
                             t.ilosc_na_magazyn=t.ilosc_na_magazyn+" + "{1}" + @"
                            ,t.ilosc_zwazona   =t.ilosc_zwazona+" + "{1}" + @"
                            ,t.zdata_operacji=getdate() 
                            from " + "{0}" + @"_ZAWART as t inner join " + "{0}" + @" as td on t.ddout_id=td.ddout_id 
                              where t.ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + @" and t.id_poz=" + id + @" and prod_id=" + zmr.ReplaceAmrykany(PID) + @" and td.zbiorczy_id<>0", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(waga_prod_ilosc.Replace(",", ".")));
                        string comm = pb1.WykonajUPD(user, g, idurzadzenia, t1);
                        if (comm.Equals("ok")) {
                            op_ = comm;
                        }
                    } else {
                        // Other documents add the scanned quantity to all quantity columns and
                        // count one more piece per scan.
                        t1 = string.Format(@"update t set Zddout_ilosc=Zddout_ilosc+" + "{1}" + @"
                            ,ilosc_na_magazyn=ilosc_na_magazyn+" + "{1}" + @"
                            ,ilosc_zwazona   =ilosc_zwazona+" + "{1}" + @"
                            ,ilosc_zwazonaszt=ilosc_zwazonaszt+1 
                            ,zdata_operacji=getdate() from " + "{0}" + @"_ZAWART as t 
                              where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + @" and prod_id=" + zmr.ReplaceAmrykany(PID) + @" and id_poz=" + id, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(waga_prod_ilosc.Replace(",", ".")));
                        op_ = pb1.WykonajUPD(user, g, idurzadzenia, t1);
                    }
                    // Stages the updated stored quantity under the same GUID and merges, so stock
                    // grows by the scanned amount only.
                    if (!setmagazynDOK_ilosc_(user, g, idurzadzenia, Tablica, ZwrotId, id.ToString(), waga_prod_ilosc, myGuidString).Equals("wykonano")) {
                        roollback_t(user, g, idurzadzenia);
                        return "Błąd";
                    }
                }
                // Totals are recalculated inside the transaction before op_ decides between commit
                // and rollback.
                Licznag_(user, g, idurzadzenia, Tablica, ZwrotId);
                // Any answer other than "wykonano" from the last position statement rolls
                // everything back and is returned to the caller as is.
                if (!op_.Equals("wykonano")) {
                    roollback_t(user, g, idurzadzenia);
                    return op_;
                }
                if (!commit_t(user, g, idurzadzenia).ToLower().Equals("wykonano")) {
                    return "Błąd";
                }
                return op_;
            } catch (Exception w) {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:wew_Dodaj_Pozycje_ean:" + w.ToString());
                roollback_t(user, g, idurzadzenia);
                return "Błąd";
            }
        }
        /// <summary>
        /// Recomputes position values and header totals of one document from its positions: net,
        /// gross, VAT and per-rate sums for commercial types, and inventory value for DOK_REI.
        /// Every header update also resets drukowano to 0 and stamps data_operacji.
        /// </summary>
        public string Licznag_(string user, string g, string idurzadzenia, string Tablica, string ddout_id) {
            // Table name and id are pasted into every statement below, so they are checked once
            // here.
            if (!NazwaTabeli(Tablica) || !LiczbaCalkowita(ddout_id)) {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Licznag_:niepoprawne dane:" + Tablica + ":" + ddout_id);
                return "Błąd";
            }

            string t = "";
            // Commercial types keep full net, gross and VAT totals; every other table takes the
            // else branch with net or inventory value only.
            if (Tablica.ToUpper() == "DOK_PZ" || Tablica.ToUpper() == "DOK_ZAK"
                || Tablica.ToUpper() == "DOK_WZ" || Tablica.ToUpper() == "DOK_KZA"
                || Tablica.ToUpper() == "DOK_FAK" || Tablica.ToUpper() == "DOK_DD" || Tablica.ToUpper() == "DOK_DZ" || Tablica.ToUpper() == "DOK_RW"
                || Tablica.ToUpper() == "DOK_PW" || Tablica.ToUpper() == "DOK_PAR") {
                // Line values are ROUND(net*qty,2) and ROUND(gross*qty,2). Example: 7.50 × 4 gives
                // 30.00 net; 9.23 × 4 gives 36.92 gross.
                t = string.Format("Update t set ZDDOUT_WART_N=round(zddout_cena_N*Zddout_ilosc,2) , ZDDOUT_WART_B=round(ZDDOUT_CENA_B*Zddout_ilosc,2) from {0}_zawart as t where t.ddout_id=" + ddout_id, Tablica);
                pb1.WykonajUPD(user, g, idurzadzenia, t);
                if (Tablica.ToUpper() == "DOK_PZ"
                    || Tablica.ToUpper() == "DOK_ZAK"
                    || Tablica.ToUpper() == "DOK_WZ"
                    || Tablica.ToUpper() == "DOK_KZA") {
                    // Purchase-side types also copy the net line value into ZDDOUT_WART_NETTO_ODL.
                    t = string.Format("Update t set ZDDOUT_WART_NETTO_ODL=ZDDOUT_WART_N from {0}_zawart as t where t.ddout_id=" + ddout_id, Tablica);
                    pb1.WykonajUPD(user, g, idurzadzenia, t);
                }
                // Net-based headers (odbrutto=0) sum VAT line by line: each line is rounded first,
                // then the sum. With dbo.val giving 23, two lines of 3 × 10.00 give 6.90 each and
                // a total of 13.80.
                t = string.Format(@"Update t set drukowano=0,data_operacji=getdate(),
             ddout_wart_vat=ROUND(isnull((select sum( round(Zddout_ilosc*ZDDOUT_CENA_N*(dbo.val(ZDDOUT_VAT)/100.0),2) ) from {0}_zawart as t2 where t2.ddout_id=t.ddout_id),0),2)
            ,ddout_wart_n=  round(isnull((select sum( round(ZDDOUT_CENA_N*Zddout_ilosc                            ,2) ) from {0}_zawart as t2 where t2.ddout_id=t.ddout_id),0),2) 
                            from {0} as t Where odbrutto=0 and ddout_id=" + ddout_id, Tablica);
                pb1.WykonajUPD(user, g, idurzadzenia, t);

                // Gross-based headers (odbrutto!=0, such as RW and PW set to -1 on creation) get
                // their net total here and VAT in the next step.
                t = string.Format(@"Update t set drukowano=0,data_operacji=getdate(),
             ddout_wart_N  =ROUND(isnull((select sum( round(Zddout_ilosc*ZDDOUT_CENA_N,2) ) from {0}_zawart as t2 where t2.ddout_id=t.ddout_id),0),2)
                            from {0} as t Where odbrutto!=0 and ddout_id=" + ddout_id, Tablica);
                pb1.WykonajUPD(user, g, idurzadzenia, t);

                // For gross-based headers VAT is the sum of rounded gross line values minus the
                // net total, so any rounding gap ends up in VAT.
                t = string.Format(@"Update t set data_operacji=getdate(),
             ddout_wart_vat=Round(isnull((select sum( round(Zddout_ilosc*ZDDOUT_CENA_B,2) ) from {0}_zawart as t2 where t2.ddout_id=t.ddout_id),0),2) - ddout_wart_N 
                            from {0} as t Where odbrutto!=0 and ddout_id=" + ddout_id, Tablica);
                pb1.WykonajUPD(user, g, idurzadzenia, t);

                // Resets the header discount and copies net and VAT totals into b_rabat_n and
                // b_rabat_v.
                t = string.Format(@"Update t set 
                    rabat=0,b_rabat_n=ddout_wart_n ,b_rabat_v=ddout_wart_vat 
                        from {0} as t Where ddout_id=" + ddout_id, Tablica);
                pb1.WykonajUPD(user, g, idurzadzenia, t);
                // The rate codes become column suffixes: "23" fills n23 and vat23, "np" fills nnp.
                // The table must have such a column for each code listed.
                string[] sada = { "23", "8", "5", "0", "np", "zw" };
                for (int ii = 0; ii < sada.Length; ii++) {
                    // Rates "0", "zw" and "np" get only a net sum, since their tax is zero.
                    if (sada[ii].Equals("0") || sada[ii].Equals("zw") || sada[ii].Equals("np")) {
                        t = string.Format(@"Update t set 
                                            n" + "{0}" + @"=round(isnull((select sum( round(ZDDOUT_CENA_N*Zddout_ilosc,2) ) from " + "{1}" + @"_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0),2) 
                                                                from " + "{1}" + @" as t Where ddout_id=" + ddout_id, sada[ii].ToString(), Tablica);
                    } else {
                        // Taxed rates get VAT as sum of rounded gross line values minus sum of
                        // rounded net line values. Example: 2 × 12.30 gives 24.60, minus 2 × 10.00
                        // = 20.00, so vat23 is 4.60 and n23 is 20.00.
                        t = string.Format(@"Update t set 
                                                vat" + "{0}" + @"  =round(isnull((select sum( round(ZDDOUT_CENA_B*Zddout_ilosc,2) ) from " + "{1}" + @"_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0)
                                                            -isnull((select sum( round(ZDDOUT_CENA_N*Zddout_ilosc,2) ) from " + "{1}" + @"_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0) ,2)
                                            ,n" + "{0}" + @"=round(isnull((select sum( round(ZDDOUT_CENA_N*Zddout_ilosc,2) ) from " + "{1}" + @"_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0),2) 
                                                                from " + "{1}" + @" as t Where ddout_id=" + ddout_id, sada[ii].ToString(), Tablica);

                    }
                    pb1.WykonajUPD(user, g, idurzadzenia, t);
                }
            } else {
                // Inventories value each position as ROUND(stock price * counted quantity,2);
                // other non-commercial tables get the net line value.
                if (Tablica.ToUpper() == "DOK_REI") {
                    t = string.Format("Update t set wartoscpo=round(cenamag*ilosc_stanfaktyczny,2) from {0}_zawart as t where t.ddout_id=" + ddout_id, Tablica);
                } else {
                    t = string.Format("Update t set ZDDOUT_WART_N=round(zddout_cena_N*Zddout_ilosc,2) from {0}_zawart as t where t.ddout_id=" + ddout_id, Tablica);
                }
                pb1.WykonajUPD(user, g, idurzadzenia, t);
                // Header totals are the sum of the rounded line values: wartoscpo for inventories,
                // ddout_wart_n for the rest.
                if (Tablica.ToUpper() == "DOK_REI") {
                    t = string.Format(@"Update t set drukowano=0,data_operacji=getdate()
                ,wartoscpo=round(isnull((select sum( round(cenamag*ilosc_stanfaktyczny,2) ) from {0}_zawart as t2 where t2.ddout_id=t.ddout_id),0),2) 
                              from {0} as t Where ddout_id=" + ddout_id, Tablica);
                } else {
                    t = string.Format(@"Update t set drukowano=0,data_operacji=getdate()
                ,ddout_wart_n=round(isnull((select sum( round(ZDDOUT_CENA_N*Zddout_ilosc,2) ) from {0}_zawart as t2 where t2.ddout_id=t.ddout_id),0),2) 
                              from {0} as t Where ddout_id=" + ddout_id, Tablica);
                }

                pb1.WykonajUPD(user, g, idurzadzenia, t);
                if (Tablica.ToUpper() != "DOK_REI") {
                    // Non-commercial tables other than inventories also get the per-rate columns,
                    // built the same way as above.
                    string[] sada = { "23", "8", "5", "0", "np", "zw" };
                    for (int ii = 0; ii < sada.Length; ii++) {
                        if (sada[ii].Equals("0") || sada[ii].Equals("zw") || sada[ii].Equals("np")) {
                            t = string.Format(@"Update t set 
                                                        n" + "{0}" + @"=round(isnull((select sum( round(ZDDOUT_CENA_N*Zddout_ilosc,2) ) from " + "{1}" + @"_zawart as t2 where t2.ddout_id=t.ddout_id and      t2.zddout_vat='{0}'),0),2) 
                                                                            from " + "{1}" + @" as t Where ddout_id=" + ddout_id, sada[ii].ToString(), Tablica);
                        } else {
                            t = string.Format(@"Update t set 
                                                            vat" + "{0}" + @"  =round(isnull((select sum( round(ZDDOUT_CENA_B*Zddout_ilosc,2) ) from " + "{1}" + @"_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0)
                                                                        -isnull((select sum( round(ZDDOUT_CENA_N*Zddout_ilosc,2) ) from " + "{1}" + @"_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0) ,2)
                                                        ,n" + "{0}" + @"=round(isnull((select sum( round(ZDDOUT_CENA_N*Zddout_ilosc,2) ) from " + "{1}" + @"_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0),2) 
                                                                            from " + "{1}" + @" as t Where ddout_id=" + ddout_id, sada[ii].ToString(), Tablica);

                        }
                        pb1.WykonajUPD(user, g, idurzadzenia, t);
                    }
                }

            }
            pb1.WykonajUPD(user, g, idurzadzenia, t);
            // Returns "ok" regardless of the statements' results; only the input check can produce
            // "Błąd".
            return "ok";

        }
        /// <summary>
        /// Returns "list net;list gross;discount;discounted net;discounted gross" for a customer
        /// and product on day ps. The first pair comes from the promotion list, the customer's list
        /// or its superior list, in that order. The last three values come from the customer's
        /// KONTRAHENCI_RABATY_CEN row. Callers read the pieces by position.
        /// </summary>
        private string GetCenaB(string user, string g, string idurzadzenia, string konh_naz_skrot, string prod_id, DateTime ps) {
            string cenkolB = "";
            string cenkolID = "";
            string cenapromid = "";
            string cenid = "";
            string cen = "";

            string nazwa = "";
            string konh_id = "0";
            string sql;
            // An empty customer leaves the price-list name "" and konh_id "0"; the later lookups
            // then search with those values.
            if (!konh_naz_skrot.Equals("")) {

                sql = string.Format("Select top 1 lcen_nazwa_id,konh_id from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='{0}'", SqlTekst(konh_naz_skrot));
                try {
                    string[] sqlname = new string[] { "lcen_nazwa_id", "konh_id" };
                    string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, sql, sqlname);
                    nazwa = wynik[0];
                    konh_id = wynik[1];
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:NAZWA(" + konh_naz_skrot + "):" + nazwa);
                } catch (Exception w) {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:nazwa:" + w.ToString());
                    return "Błąd-odczyt kontrahenta";
                }
            }
            int typrabatu = 0;//0-rabaty cenniki kh
            bool par3 = false;
            int godzina = 0;
            string WARuneknacountt = "";
            if (typrabatu != 0) {
                string t1 = "";
                if (par3) {
                    t1 = "(krc.id_grprod<>0 and krc.id_grprod=(select top 1 produkty0.id_grprod from produkty as produkty0  with (nolock) where produkty0.prod_id=" + prod_id + "))";
                    int ii = 1;
                    t1 = t1 + " or (rtrim(krc.grupaaso" + ii.ToString() + ")<>'' and krc.grupaaso" + ii.ToString() + "=(select top 1 produkty" + ii.ToString() + ".grupa from produkty as produkty" + ii.ToString() + "  with (nolock) where produkty" + ii.ToString() + ".prod_id=" + prod_id + "))";
                    for (int i = 2; i <= 5; i++) {
                        t1 = t1 + " or (rtrim(krc.grupaaso" + i.ToString() + ")<>'' and krc.grupaaso" + i.ToString() + "=(select top 1 produkty" + i.ToString() + ".grupa" + i.ToString() + " from produkty as produkty" + i.ToString() + "  with (nolock) where produkty" + i.ToString() + ".prod_id=" + prod_id + "))";
                    }
                } else {
                    t1 = "1=0";
                }

                string t0 = "";
                string t = "";
                t = "top 1 prod_id,rabat,ZLRABAT_B,CENA_PO_RABACIE_B AS CEN_BRUTTO,ZLRABAT,CENA_PO_RABACIE,ILOSC_GROD,ILOSC_GRDO,DataOD,DataDO,WARTOSC_GROD,WARTOSC_GRDO,krc.id_grprod,krc.grupaaso1,krc.grupaaso2,krc.grupaaso3,krc.grupaaso4,krc.grupaaso5,krc.grupaaso6,krc.grupaaso7,CENA_PO_RABACIE_n2,CENA_PO_RABACIE_b2,krc.id_gr_konh,krc.id_gr_konh2,krc.nazwaCennika,krc.DzienTygodnia,krc.ZablokujPrzyjZwr,krc.zeznazamnp,krc.ProcentPodwyzszeniazamowien,krc.IloscPodwyzszeniazamowien,krc.IloscPodwyzszeniazamowien1,krc.IloscPodwyzszeniazamowien2,krc.IloscPodwyzszeniazamowien3,krc.IloscPodwyzszeniazamowien4,krc.IloscPodwyzszeniazamowien5,krc.IloscPodwyzszeniazamowien6,krc.IloscPodwyzszeniazamowien7,krc.konh_id,krc.odgodziny,krc.dogodziny,CENA_PO_RABACIE_P1_B,CENA_PO_RABACIE_P2_B,CENA_PO_RABACIE_P1,CENA_PO_RABACIE_P2 ";
                t = t + " from " + GetKrcTable_KONTRAHENCI4(user, g, idurzadzenia, konh_id, ps, ps, ps, ps, godzina, par3, WARuneknacountt) + " as krc  ";
                t = t + " where 1=1 ";

                if (!par3) {
                    t = t + " and " + zmr.Dat2(user, g, idurzadzenia, ps, "DataOD", "DataDO");
                    if (godzina > 0) {
                        t = t + " and ((odgodziny=0 and dogodziny=0) or (odgodziny<=" + godzina + " and dogodziny>=" + godzina + "))";
                    }
                    t = t + " and (DzienTygodnia='' or DzienTygodnia='" + ps.ToString("dddd").ToUpper() + "') ";
                }

                t = t + t0 ?? "";
                t = t + " and ((prod_id=0 and id_grprod=0 and grupaaso1='' and grupaaso2='' and grupaaso3='' and grupaaso4='' and grupaaso5='' and grupaaso6='' and grupaaso7='') or prod_id=" + prod_id + " or (" + t1 + "))";

                t = t + " order by krc.prod_id desc,krc.konh_id desc,krc.id_grprod, krc.grupaaso1 desc,krc.grupaaso2 desc,krc.grupaaso3 desc,krc.grupaaso4 desc,krc.grupaaso5 desc,krc.grupaaso6 desc,krc.grupaaso7 desc,krc.id_gr_konh desc,krc.id_gr_konh2 desc,KRC.ID_GRKO_INSTR DESC,krc.nazwaCennika desc,krc.DzienTygodnia desc,krc.DataOD desc,krc.DataDO desc";
                try {
                    string[] sqlname2 = new string[] { "CENA_PO_RABACIE", "CENA_PO_RABACIE_B", "rabat" };
                    string[] wynik2 = pb1.SQL_Select(user, g, idurzadzenia, t, sqlname2);
                    cen = wynik2[0].Trim();
                    if (!cen.Equals("")) {
                        cenid = wynik2[1].Trim();
                        cenapromid = wynik2[2].Trim();
                    }
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:CenaRabatyCen:" + cenid);
                } catch (Exception w) {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:CenaRabatyCen:" + w.ToString());
                    return "Błąd";
                }
            }

            // Takes the customer's discount row for this product that is valid on ps and has a
            // non-zero price, gross price or discount. Missing values stay empty and the caller
            // later turns them into "0".
            sql = @" Select top 1 rc.CENA_PO_RABACIE,rc.CENA_PO_RABACIE_B,rc.rabat from [KONTRAHENCI_RABATY_CEN] as rc 
                                                        inner join kontrahenci as k on rc.konh_id=k.konh_id 
                                                        where k.konh_naz_skrot<>'' and k.konh_naz_skrot='" + zmr.ReplaceAmrykany(konh_naz_skrot) + @"' 
                                                            and rc.prod_id=" + zmr.ReplaceAmrykany(prod_id) + @"
                                                            and (rc.CENA_PO_RABACIE<>0 or rc.[CENA_PO_RABACIE_B]<>0 or rc.rabat<>0)";
            sql = sql + " and " + zmr.Dat2(user, g, idurzadzenia, ps.Date, "rc.DataOD", "rc.DataDO");
            string[] sqlname3 = new string[] { "CENA_PO_RABACIE", "CENA_PO_RABACIE_B", "rabat" };
            string[] wynik3 = pb1.SQL_Select(user, g, idurzadzenia, sql, sqlname3);
            cen = wynik3[0].Trim();
            cenid = wynik3[1].Trim();
            cenapromid = wynik3[2].Trim();
            pb1.dologuIU(user, g, idurzadzenia, "CenaN:CenaRabatyCen:" + cen);
            pb1.dologuIU(user, g, idurzadzenia, "CenaB:CenaRabatyCen:" + cenid);
            pb1.dologuIU(user, g, idurzadzenia, "Rabat:CenaRabatyCen:" + cenapromid);
            string cenkol = "";
            string cenpromkol = "";

            // Resolves the customer's current price list through T_CENNIKI_IDC and reads the names
            // of its superior and promotion lists.
            sql = string.Format(@"Select top 1 [CennikNadrzedny],[CennikPromocyjny] from cenniki where id_cennika={0}", T_CENNIKI_IDC(user, g, idurzadzenia, ps, nazwa));
            try {
                string[] sqlname1 = new string[] { "CennikNadrzedny", "CennikPromocyjny" };
                string[] wynik1 = pb1.SQL_Select(user, g, idurzadzenia, sql, sqlname1);
                cenkol = wynik1[0];
                cenpromkol = wynik1[1];
                pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:nad:" + cenkol + ".prom:" + cenpromkol);
            } catch (Exception w) {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:nadprom:" + w.ToString());
                return "Błąd";
            }

            // A promotion list wins when it has a gross price for the product; its net
            // (CEN_Narzut) and gross go into the first two pieces of the answer.
            if (cenpromkol != "") {
                sql = string.Format(@"Select top 1 CEN_Narzut,cen_brutto from cenniki_zawart where PROD_ID={1} AND id_cennika={0}", T_CENNIKI_IDC(user, g, idurzadzenia, ps, cenpromkol), prod_id);
                try {
                    string[] sqlname1 = new string[] { "CEN_Narzut", "cen_brutto" };
                    string[] wynik1 = pb1.SQL_Select(user, g, idurzadzenia, sql, sqlname1);
                    cenkolID = wynik1[0];
                    if (!cenkolID.Equals("")) {
                        cenkolB = wynik1[1];
                    }
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:cenaprom:" + cenkolID + "," + cenkolB);
                } catch (Exception w) {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:prom:" + w.ToString());
                    return "Błąd";
                }
                // Return as soon as a gross price exists; the discount pieces are appended
                // unchanged.
                if (cenkolB != "") {
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:zwracam3:" + cenid);
                    return cenkolID + ";" + cenkolB + ";" + cenapromid + ";" + cen + ";" + cenid;
                }
            }

            // Next comes the customer's own price list, valid on ps.
            sql = string.Format(@"Select top 1 CEN_Narzut,cen_brutto from cenniki_zawart where PROD_ID={1} AND id_cennika={0}", T_CENNIKI_IDC(user, g, idurzadzenia, ps, nazwa), prod_id);

            try {
                string[] sqlname1 = new string[] { "CEN_Narzut", "cen_brutto" };
                string[] wynik1 = pb1.SQL_Select(user, g, idurzadzenia, sql, sqlname1);
                cenkolID = wynik1[0];
                if (!cenkolID.Equals("")) {
                    cenkolB = wynik1[1];
                }
                pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:cennik:" + cenkolID + "," + cenkolB);
            } catch (Exception w) {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:cenacenn:" + w.ToString());
                return "Błąd";
            }

            // A gross price from the customer's list ends the search.
            if (cenkolB != "") {
                pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:zwracam4:" + cenid);
                return cenkolID + ";" + cenkolB + ";" + cenapromid + ";" + cen + ";" + cenid;
            }
            // Only without a gross price so far is the superior list tried; its answer is returned
            // even if it is empty too.
            if (cenkol != "" && cenkolB.Equals("")) {
                sql = string.Format(@"Select top 1 CEN_Narzut,cen_brutto from cenniki_zawart where PROD_ID={1} AND id_cennika={0}", T_CENNIKI_IDC(user, g, idurzadzenia, ps, cenkol), prod_id);
                try {
                    string[] sqlname1 = new string[] { "CEN_Narzut", "cen_brutto" };
                    string[] wynik1 = pb1.SQL_Select(user, g, idurzadzenia, sql, sqlname1);
                    cenkolID = wynik1[0];
                    if (!cenkolID.Equals("")) {
                        cenkolB = wynik1[1];
                    }
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:nadrzędny:" + cenkolID + "," + cenkolB);
                } catch (Exception w) {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:GetCenaB:cenanad:" + w.ToString());
                    return "Błąd";
                }
            }
            return cenkolID + ";" + cenkolB + ";" + cenapromid + ";" + cen + ";" + cenid;
        }
        /// <summary>
        /// Returns SQL text, not an id: a scalar subquery that picks the newest list named cennik
        /// valid on Dzień, or 0. Callers embed it directly in their WHERE clauses.
        /// </summary>
        private string T_CENNIKI_IDC(string user, string g, string idurzadzenia, DateTime Dzień, string cennik) {
            try {
                string t = "";
                // The list name is pasted into a quoted literal, so names come from the database
                // rather than from free input in the shown callers.
                t = "isnull((select top 1 p1r.ID_CENNIKA from CENNIKI as p1r  with (nolock) where p1r.LCEN_NAZWA_ID='";
                t = t + cennik;
                t = t + "' and ";
                t = t + zmr.Dat2(user, g, idurzadzenia, Dzień, "p1r.lcen_data", "p1r.lcen_dataDO");
                // Sorting by lcen_data descending picks the most recently started list; among
                // equal starts the earlier end date wins.
                t = t + " order by p1r.lcen_data desc,p1r.lcen_dataDO ASC),0)";
                pb1.dologuIU(user, g, idurzadzenia, "T_CENNIKI_IDC:" + t);
                return t;
            } catch (Exception w) {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:T_CENNIKI_IDC:" + w.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Builds a derived-table text over KONTRAHENCI_RABATY_CEN limited to the countt values of
        /// rows that apply to customer kid on the given days and hour. It returns "Błąd" when the
        /// countt query fails.
        /// </summary>
        private string GetKrcTable_KONTRAHENCI4(string user, string g, string idurzadzenia, string kid, DateTime nadzień, DateTime nadzień1, DateTime nadzień2, DateTime nadzień3, int Godzina, bool f3, string WARuneknacountt) {
            string t0 = "";
            string t1 = "";
            if (f3) {
                t0 = "(";
                t0 = t0 + " tkrc.countT " + WARuneknacountt;
                t0 = t0 + " )";

                t1 = "Tkrc.* from KONTRAHENCI_RABATY_CEN as Tkrc  with (nolock) where (" + t0 + ")";
                t1 = t1 + " and (Tkrc.ILOSC_GROD=0 and Tkrc.ILOSC_GRDO=0 and Tkrc.WARTOSC_GROD=0 and Tkrc.WARTOSC_GRDO=0)";
                t1 = t1 + " order by Tkrc.prod_id desc,Tkrc.konh_id desc,Tkrc.grupaaso1 desc,Tkrc.grupaaso2 desc,Tkrc.grupaaso3 desc,Tkrc.grupaaso4 desc,Tkrc.grupaaso5 desc,Tkrc.grupaaso6 desc,Tkrc.grupaaso7 desc,Tkrc.id_gr_konh desc,Tkrc.id_gr_konh2 desc,TKRC.ID_GRKO_INSTR DESC,Tkrc.nazwaCennika desc,Tkrc.DzienTygodnia desc,Tkrc.DataOD desc,Tkrc.DataDO desc ";
            } else {
                // A row applies when it names the customer, a customer group or group 2 the
                // customer belongs to, or the customer's price list name. A row with no customer,
                // group or list name applies to everyone.
                t0 = "(";
                t0 = t0 + "(Tkrc.konh_id=" + kid + " )";
                t0 = t0 + " or ((select top 1 't' from kontrahenci  with (nolock) where kontrahenci.id_gr_konh    =Tkrc.id_gr_konh    and kontrahenci.konh_id=" + kid + " )='t' and Tkrc.konh_id=0 and Tkrc.id_gr_konh<>0  AND (nazwaCennika=''   OR nazwaCennika IS NULL)  AND (Tkrc.nazwaCennika='' OR Tkrc.nazwaCennika IS NULL))";
                t0 = t0 + " or ((select top 1 't' from kontrahenci  with (nolock) where kontrahenci.id_gr_konh2   =Tkrc.id_gr_konh2   and kontrahenci.konh_id=" + kid + " )='t' and Tkrc.konh_id=0 and Tkrc.id_gr_konh2<>0 AND (nazwaCennika=''   OR nazwaCennika IS NULL)  AND (Tkrc.nazwaCennika='' OR Tkrc.nazwaCennika IS NULL))";
                t0 = t0 + " or ((select top 1 't' from kontrahenci  with (nolock) where kontrahenci.LCEN_NAZWA_ID=Tkrc.nazwaCennika and kontrahenci.konh_id=" + kid + " )='t' and Tkrc.konh_id=0 and Tkrc.id_gr_konh=0  and Tkrc.id_gr_konh2=0  AND (nazwaCennika<>'' AND NOT nazwaCennika IS NULL))";
                t0 = t0 + " or (Tkrc.konh_id=0 and Tkrc.id_gr_konh=0 AND Tkrc.id_gr_konh2=0 and (Tkrc.nazwaCennika='' OR Tkrc.nazwaCennika IS NULL))";
                t0 = t0 + " )";

                t1 = "Tkrc.* from KONTRAHENCI_RABATY_CEN as Tkrc  with (nolock) where (" + t0 + ")";
                // When nadzień and nadzień1 are different days, a row valid on any of the distinct
                // days qualifies. When they are the same day, the single-day condition is applied
                // only for years after 2000.
                if (nadzień.Date != nadzień1.Date) {
                    t1 = t1 + " and (";
                    t1 = t1 + " " + zmr.Dat2(user, g, idurzadzenia, nadzień.Date, "Tkrc.DataOD", "Tkrc.DataDO");
                    if (nadzień.Date != nadzień1.Date) {
                        t1 = t1 + " OR " + zmr.Dat2(user, g, idurzadzenia, nadzień1.Date, "Tkrc.DataOD", "Tkrc.DataDO");
                    }
                    if (nadzień.Date != nadzień2.Date) {
                        t1 = t1 + " OR " + zmr.Dat2(user, g, idurzadzenia, nadzień2.Date, "Tkrc.DataOD", "Tkrc.DataDO");
                    }
                    if (nadzień.Date != nadzień3.Date) {
                        t1 = t1 + " OR " + zmr.Dat2(user, g, idurzadzenia, nadzień3.Date, "Tkrc.DataOD", "Tkrc.DataDO");
                    }
                    t1 = t1 + ")";
                } else if (nadzień.Year > 2000) {
                    t1 = t1 + " and " + zmr.Dat2(user, g, idurzadzenia, nadzień.Date, "Tkrc.DataOD", "Tkrc.DataDO");
                }
                // A positive hour admits rows without an hour range (both 0) or whose range
                // contains the hour.
                if (Godzina > 0) {
                    t1 = t1 + " and ((odgodziny=0 and dogodziny=0) or (odgodziny<=" + Godzina.ToString() + " and dogodziny>=" + Godzina.ToString() + "))";
                }
                // Weekday filtering follows the same rule as the dates: an empty DzienTygodnia or
                // the upper-cased name of any distinct day passes. The day name comes from the
                // current culture.
                if (nadzień.Date != nadzień1.Date) {
                    t1 = t1 + " and (";
                    t1 = t1 + " tkrc.DzienTygodnia='' ";
                    t1 = t1 + " or tkrc.DzienTygodnia='" + nadzień.ToString("dddd").ToUpper() + @"' ";
                    if (nadzień.Date != nadzień1.Date) {
                        t1 = t1 + " or tkrc.DzienTygodnia='" + nadzień1.ToString("dddd").ToUpper() + @"' ";
                    }
                    if (nadzień.Date != nadzień2.Date) {
                        t1 = t1 + " or tkrc.DzienTygodnia='" + nadzień2.ToString("dddd").ToUpper() + @"' ";
                    }
                    if (nadzień.Date != nadzień3.Date) {
                        t1 = t1 + " or tkrc.DzienTygodnia='" + nadzień3.ToString("dddd").ToUpper() + @"' ";
                    }
                    t1 = t1 + " )";
                } else if (nadzień.Year > 2000) {
                    t1 = t1 + " and (tkrc.DzienTygodnia='' or tkrc.DzienTygodnia='" + nadzień.ToString("dddd").ToUpper() + "') ";
                }
                // Rows with quantity or value thresholds are left out; only unconditional
                // discounts enter the list.
                t1 = t1 + " and (Tkrc.ILOSC_GROD=0 and Tkrc.ILOSC_GRDO=0 and Tkrc.WARTOSC_GROD=0 and Tkrc.WARTOSC_GRDO=0)";
                t1 = t1 + " order by Tkrc.prod_id desc,Tkrc.konh_id desc,Tkrc.grupaaso1 desc,Tkrc.grupaaso2 desc,Tkrc.grupaaso3 desc,Tkrc.grupaaso4 desc,Tkrc.grupaaso5 desc,Tkrc.grupaaso6 desc,Tkrc.grupaaso7 desc,Tkrc.id_gr_konh desc,Tkrc.id_gr_konh2 desc,Tkrc.ID_GRKO_INSTR,Tkrc.nazwaCennika desc,Tkrc.DzienTygodnia desc,Tkrc.DataOD desc,Tkrc.DataDO desc ";
            }

            string wr = "";
            try {
                string[] ax = new string[] { "COUNTT" };
                // The countt values are read as one text and wrapped as " IN (...)" for the outer
                // filter.
                wr = pb1.SQL_Select(user, g, idurzadzenia, t1, ax)[0];
                if (wr != "") {
                    wr = " IN (" + wr + ")";
                }
                pb1.dologuIU(user, g, idurzadzenia, "WARuneknacountt3:" + wr);
            } catch (Exception w) {
                // A failed query returns "Błąd" to the caller instead of table text.
                wr = " IN (-1)";
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:ID_CENNIKA_2:" + w.ToString());
                return "Błąd";
            }

            // top 9999999 lets the derived table keep any ordering applied to it later.
            return "(select top 9999999 Tkrc.* from KONTRAHENCI_RABATY_CEN as Tkrc  with (nolock) where  countt " + wr + ")";
        }
        /// <summary>
        /// Doubles single quotes so a value can sit inside a SQL string literal; null becomes "".
        /// Example: a'b becomes a''b.
        /// </summary>
        private static string SqlTekst(string wartosc) {
            return (wartosc ?? "").Replace("'", "''");
        }
        /// <summary>
        /// Accepts optional surrounding spaces and a leading sign, so "-3" and " 42 " pass while
        /// "", "1.5", "1,000" and values beyond the long range fail.
        /// </summary>
        private static bool LiczbaCalkowita(string wartosc) {
            long liczba;
            return long.TryParse(wartosc, NumberStyles.Integer, CultureInfo.InvariantCulture, out liczba);
        }
        /// <summary>
        /// Allows only letters, digits and underscores, so the value can be used as a table name
        /// and with the _zawart suffix. Letters include non-ASCII ones such as Polish characters.
        /// </summary>
        private static bool NazwaTabeli(string wartosc) {
            return !string.IsNullOrEmpty(wartosc) && wartosc.All(c => char.IsLetterOrDigit(c) || c == '_');
        }
        /// <summary>
        /// Every SQL statement and log line of this class goes through this one instance, including
        /// the BEGIN TRAN, COMMIT and ROLLBACK texts.
        /// </summary>
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "emag_procs");
        /// <summary>
        /// zmr, zms and zmi are created per instance and used throughout for value conversion,
        /// setup reads and id lookups.
        /// </summary>
        Proste zmr = new Proste();
        ws_sys_procs zms = new ws_sys_procs();
        getID zmi = new getID();
    }
}
