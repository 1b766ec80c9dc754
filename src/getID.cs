/*
 * Builds T-SQL fragments and runs small lookups for document headers and reference data. The
 * numbering builders return SQL text rather than values: one yields the next sequential document
 * number and another yields a formatted number string, both scoped by table, period, warehouse,
 * production group, shop and numbering scheme. The lookup methods run queries through a
 * Polaczenie_Baza connection, log what they read, and turn no-match or failure into sentinel
 * strings such as "", "0", "Błąd" or "Brak" instead of throwing. Values placed inside quoted
 * literals pass through Esc, and bracketed table or column names pass through EscId.
 * Conver_Szablony and the CzyProdukujemy builders turn a date into the weekday label or column
 * suffix used by template and production-availability conditions.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Globalization;

namespace welrotix
{
    /// <summary>
    /// Holds no state of its own beyond three helper instances, so each public method works only
    /// from its arguments and the database. Every string argument is compared with Equals or has
    /// Replace or ToLower called on it, so callers must pass "" rather than null for "not given".
    /// </summary>
    public class getID
    {
        /// <summary>
        /// Connection used by the methods that take no Polaczenie_Baza parameter: typnum, Get_gk,
        /// Get_konh_naz_skrot and Get_w_s_wagi, and through the last one Get_smz_id and both
        /// numbering builders. Methods that declare a pb1 parameter shadow this field and use the
        /// caller's connection instead.
        /// </summary>
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "GetId");
        /// <summary>
        /// zmr and zms provide the text, number, date and settings helpers called below, such as
        /// ReplaceAmrykany, varlong, varduble, Dat, dzieńTyg and SYS_Setup_Progr_READ_bezzm.
        /// </summary>
        Proste zmr = new Proste();
        ws_sys_procs zms = new ws_sys_procs();
        public string typnum()
        {
            // Starts as "R", so any NIP not listed below also yields "R". Only the two NIP values
            // in the second branch produce "M". The first and third branches restate the default.
            // pb1.NIP must not be null, because Equals is called on it.
            string t = "R";
            if (pb1.NIP.Equals("0000000001"))
            {
                t = "R";
            }
            else if (pb1.NIP.Equals("0000000002") || pb1.NIP.Equals("0000000003"))//001
            {
                t = "M";
            }
            else if (pb1.NIP.Equals("0000000004"))//004
            {
                t = "R";
            }
            return t;

        }
        /// <summary>
        /// Result is one scalar SQL expression of the form isnull((select max(num_ndok) from
        /// [Tablica] where ...),0)+1 for the caller to embed in its own statement. With no matching
        /// rows, max is NULL, isnull turns it into 0 and the expression gives 1. When the current
        /// maximum is 41, it gives 42.
        /// </summary>
        public string Get_Sql_numndokdt(string user, string g, string idurzadzenia
               , string Tablica, string Konh_naz_skrot
               , string Magazyn, string GrupaProd
               , string Sklep_skrot
               , string mwp_id, string smz_id
               , string Typ, DateTime ps, string id_gk, string Nr_zm_prod)
        {
            // Format slots: {2} is ps.Year, {3} is the bracketed table, {7} is the warehouse name,
            // {8} is the production-group name and {9} is the shop shortcut. A name that matches
            // no reference row resolves to 0, so the filter then compares with id 0 rather than
            // failing. The year filter here is unconditional, so numbering restarts at least
            // yearly whatever Typ is.
            string suma = string.Format(@"isnull((select max(num_ndok) from {3} where 
                                year(ddout_data_wyst)={2} 
                            and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) 
                            and id_grprod =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{8}'), 0)
                            and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{9}'),0)  
                            ", "", ps.Month.ToString(), ps.Year.ToString(), "[" + EscId(Tablica) + "]", "", "", "", Esc(Magazyn), Esc(GrupaProd), Esc(Sklep_skrot));
            // Yields either a raw sm_id read from the device's s_wagi row or an isnull(...)
            // subquery expression. It is spliced unquoted after "smz_id=", so either form works
            // there.
            string sm_id = Get_smz_id(user, g, idurzadzenia, Konh_naz_skrot, mwp_id, smz_id);
            // The concatenated text becomes the format string itself, so sm_id must not contain
            // braces, or string.Format raises FormatException.
            suma += string.Format(" and smz_id=" + sm_id, "");


            // An empty mwp_id skips this filter. An mwp_id not found in S_RODZAJ_MWP turns into a
            // comparison with 0.
            if (!mwp_id.Equals(""))
                suma += string.Format(" and mwp_id=isnull((Select top 1 ID_MWP from [S_RODZAJ_MWP] WHERE S_RODZAJ_MWP.ID_MWP='{0}'),0) ", Esc(mwp_id));
            if (!id_gk.Equals(""))
                suma += string.Format(" and id_gk='{0}' ", Esc(id_gk));
            if (!Nr_zm_prod.Equals(""))
                suma += string.Format(" and Nr_zm_prod='{0}' ", Esc(Nr_zm_prod));

            // Typ narrows the period cumulatively: "Y" repeats the year filter, "M" adds the month
            // and "D" adds month and day. For example, Typ "M" with ps in March appends year and
            // month(ddout_data_wyst)=3. Any other Typ leaves only the base year filter.
            if (Typ.Equals("M") || Typ.Equals("Y") || Typ.Equals("D"))
                suma += string.Format(" and year(ddout_data_wyst)={0}", ps.Year.ToString());
            if (Typ.Equals("M") || Typ.Equals("D"))
                suma += string.Format(" and month(ddout_data_wyst)={0}", ps.Month.ToString());
            if (Typ.Equals("D"))
                suma += string.Format(" and day(ddout_data_wyst)={0}", ps.Day.ToString());

            // Closes the select and the isnull opened in the format string, then adds 1 to produce
            // the next number.
            suma += string.Format("),0)+1", "");
            return suma;
        }
        /// <summary>
        /// Maps a table name to a document-kind code by substring. The match is case-sensitive and
        /// the first match wins, which is why DOK_PZA is tested before DOK_PZ: "DOK_PZA" also
        /// contains "DOK_PZ". A name that matches nothing returns "0".
        /// </summary>
        public string Get_Sql_rodzdok(string Tablica)
        {
            string r = "0";
            if (Tablica.Contains("DOK_RW"))
                r = "26";
            else if (Tablica.Contains("DOK_DZ"))
                r = "29";
            else if (Tablica.Contains("DOK_DD"))
                r = "28";
            else if (Tablica.Contains("DOK_PW"))
                r = "27";
            else if (Tablica.Contains("DOK_FAK"))
                r = "20";
            else if (Tablica.Contains("DOK_PAR"))
                r = "21";
            else if (Tablica.Contains("DOK_ZAK"))
                r = "10";
            else if (Tablica.Contains("DOK_PZA"))
                r = "16";
            else if (Tablica.Contains("DOK_PZ"))
                r = "14";
            else if (Tablica.Contains("DOK_WZ"))
                r = "15";
            else if (Tablica.Contains("DOK_MW"))
                r = "234";
            else if (Tablica.Contains("DOK_MP"))
                r = "233";
            else if (Tablica.Contains("DOK_MMZ"))
                r = "235";
            else if (Tablica.Contains("DOK_MMA"))
                r = "236";
            else if (Tablica.Contains("DOK_PRP"))
                r = "232";
            return r;
        }
        /// <summary>
        /// Convenience overload that numbers against the local clock at the moment of the call. Two
        /// calls made across midnight, or across a month or year boundary, can therefore scope the
        /// maximum to different periods.
        /// </summary>
        public string Get_Sql_numndok(string user, string g, string idurzadzenia
            , string Tablica, string Konh_naz_skrot
            ,string Magazyn, string GrupaProd
            , string Sklep_skrot
            , string mwp_id, string smz_id
            , string Typ, string id_gk, string Nr_zm_prod)
        {
            return Get_Sql_numndokdt(user, g, idurzadzenia
               , Tablica, Konh_naz_skrot
               , Magazyn, GrupaProd, Sklep_skrot, mwp_id, smz_id, Typ, DateTime.Now, id_gk, Nr_zm_prod);
        }

        /// <summary>
        /// Resolves the numbering-scheme id as SQL text. A non-empty sm_id configured for the
        /// device in s_wagi wins and is returned as is. Otherwise the expression falls through
        /// three choices: first the contractor's sm_id, but only when the shortcut is non-empty and
        /// found; then the MWP kind's sm_id; then the literal smz_id, quoted.
        /// </summary>
        public string Get_smz_id(string user, string g, string idurzadzenia, string Konh_naz_skrot, string mwp_id, string smz_id)
        {
            // Get_w_s_wagi returns "" when the device id is blank or the query fails, which sends
            // control to the fallback expression below.
            string sm_id = Get_w_s_wagi(user, g, idurzadzenia, "sm_id");
            if (!sm_id.Equals(""))
                return sm_id;

            return string.Format(" isnull((Select top 1 sm_id from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{0}'),isnull((Select top 1 sm_id from [S_RODZAJ_MWP] WHERE S_RODZAJ_MWP.ID_MWP='{1}'),'{2}'))", Esc(Konh_naz_skrot), Esc(mwp_id), Esc(smz_id));
        }
        /// <summary>
        /// Builds a varchar SQL expression for the printable document number. The base is
        /// CONVERT(varchar(30), next number), with the same scoping as Get_Sql_numndokdt. After it
        /// come, in order: the '/'+suffixGK of the cost group, '/'+month, '/'+year, the warehouse
        /// text, '/'+PrefixNum of the production group, the scheme's header column, the shop text
        /// and optionally '/'+Nr_zm_prod. With every optional piece empty, number 42 and ps in
        /// March, it reads 42/3/ followed by the year.
        /// </summary>
        public string Get_Sql_numerstrdt(string user, string g, string idurzadzenia
            , string Tablica, string Konh_naz_skrot
            , string Magazyn, string GrupaProd
            , string Sklep_skrot
            , string mwp_id, string smz_id
            , string Typ, DateTime ps, string id_gk, string Nr_zm_prod)
        {

            // Same filter body as Get_Sql_numndokdt, wrapped in CONVERT so the number can be
            // concatenated with the text parts appended later.
            string suma = string.Format(@"CONVERT(varchar(30),
                                (isnull((select max(num_ndok) from {3} where 
                                        year(ddout_data_wyst)={2} 
                                    and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) 
                                    and id_grprod =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{8}'), 0)
                                    and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{9}'),0)  
                                    ", "", ps.Month.ToString(), ps.Year.ToString(), "[" + EscId(Tablica) + "]", "", "", "", Esc(Magazyn), Esc(GrupaProd), Esc(Sklep_skrot));
            string sm_id = Get_smz_id(user, g, idurzadzenia, Konh_naz_skrot, mwp_id, smz_id);
            // As in the other builder, sm_id becomes part of the format string and must not
            // contain braces.
            suma += string.Format(" and smz_id=" + sm_id, "");


            if (!mwp_id.Equals(""))
                suma += string.Format(" and mwp_id=isnull((Select top 1 ID_MWP from [S_RODZAJ_MWP] WHERE S_RODZAJ_MWP.ID_MWP='{0}'),0) ", Esc(mwp_id));
            // An empty id_gk is replaced with "0" after the filter decision, so the suffixGK
            // lookup below still receives a value and compares with id_gk='0'.
            if (!id_gk.Equals(""))
                suma += string.Format(" and id_gk='{0}' ", Esc(id_gk));
            else
                id_gk = "0";
            if (!Nr_zm_prod.Equals(""))
                suma += string.Format(" and Nr_zm_prod='{0}' ", Esc(Nr_zm_prod));

            if (Typ.Equals("M") || Typ.Equals("Y") || Typ.Equals("D"))
                suma += string.Format(" and year(ddout_data_wyst)={0}", ps.Year.ToString());
            if (Typ.Equals("M") || Typ.Equals("D"))
                suma += string.Format(" and month(ddout_data_wyst)={0}", ps.Month.ToString());
            if (Typ.Equals("D"))
                suma += string.Format(" and day(ddout_data_wyst)={0}", ps.Day.ToString());

            // Closes the select, the isnull, the extra parenthesis and the CONVERT opened in the
            // first fragment, in that order.
            suma += string.Format("),0)+1))", "");
            // Picks which header column of S_SPOSOB_NUMERACJI supplies the per-kind text. Tablica
            // is matched case-insensitively, and unknown kinds use nag_pozostale.
            string nag = Get_Nag(Tablica);
            string stale = "";

            // stale becomes '/'+header column of the numbering scheme, or '' when no row exists or
            // the column is empty. The first form reaches the scheme through the MWP kind. The
            // second uses the sm_id text directly as the key.
            if (sm_id.Equals(""))
                stale = "isnull((select top 1 '/'+" + nag + " from S_SPOSOB_NUMERACJI as sm inner join S_RODZAJ_MWP as rm on sm.sm_id=rm.sm_id and rm.ID_MWP='" + Esc(mwp_id) + "' and " + nag + "<>''),'')";
            else
                stale = "isnull((select top 1 '/'+" + nag + " from S_SPOSOB_NUMERACJI as sm where sm.sm_id=" + sm_id + " and " + nag + "<>''),'')";
            // Slots used in the text: {0} is the header-column expression, {1} the month without
            // zero padding, {2} the year, {4} the escaped warehouse text from zmr.MagazynS, {8}
            // the group name for PrefixNum, {10} the escaped shop text from zmr.Sklep3 and {12}
            // id_gk. Each lookup adds its leading '/' only when the looked-up value is non-empty.
            suma += string.Format(@"
                                    +isnull((select top 1 '/'+suffixGK from S_Grupy_Kosztow where S_Grupy_Kosztow.id_gk='{12}' and suffixGK<>''),'') 
                                    +'/'+'{1}'
                                    +'/'+'{2}'
                                    +'{4}'
                                    +isnull((select top 1 '/'+PrefixNum from s_grupy_produkcyjne where Grupa_w_Zam = '{8}' and PrefixNum<>''),'')
                                    +{0}
                                    +'{10}'
                                    ", stale, ps.Month.ToString(), ps.Year.ToString(), Tablica, Esc(zmr.MagazynS(Magazyn)), "", "", "", Esc(GrupaProd), "", Esc(zmr.Sklep3(Sklep_skrot)), mwp_id, Esc(id_gk));
            // The production-shift number becomes the final segment, cast to nvarchar so it
            // concatenates with the rest.
            if (!Nr_zm_prod.Equals(""))
                suma += string.Format("+'/'+cast('{0}' as nvarchar) ", Esc(Nr_zm_prod));
            return suma;
        }
        public string Get_Sql_numerstr(string user, string g, string idurzadzenia
            , string Tablica, string Konh_naz_skrot
            , string Magazyn, string GrupaProd
            , string Sklep_skrot
            , string mwp_id, string smz_id
            , string Typ, string id_gk, string Nr_zm_prod)
        {
            return Get_Sql_numerstrdt(user, g, idurzadzenia
               , Tablica, Konh_naz_skrot
               , Magazyn, GrupaProd, Sklep_skrot, mwp_id, smz_id, Typ, DateTime.Now, id_gk, Nr_zm_prod);
        }
        /// <summary> daty robocze, trasa i zamzwr ważne dla 1 dnia </summary>
        public string Get_DDOUT_ID(string user, string g, string idurzadzenia, Polaczenie_Baza pb1
            ,DateTime ps, string Tablica, string kon_naz_skrot
            ,string Sklep, string Magazyn, string GrupaProd, string zamid, string kurs, bool niedrukowano
            , string trasa, string id_dok_zalezny, string Nr_zm_prod)
        {

            // Finds the newest open header (status_id=0) issued on the calendar day of ps that
            // matches the warehouse, group, shop and, except for DOK_REI, the contractor and
            // optional route, order and shift filters. It returns its DDOUT_ID, or "" when nothing
            // matches or reading fails. Callers can use this to reuse one document per day instead
            // of creating another.
            string id = "";
            // The group and shop lookups require a non-empty name before matching, so an empty
            // name resolves to 0 and selects headers stored with id 0.
            string Sql2 = string.Format(@"SELECT top 1 DDOUT_ID FROM {0} 
              where status_id=0 and year(DDOUT_DATA_WYST)={1} and month(ddout_data_wyst)={2} and day(ddout_data_wyst)={3} 
              and MAGAZYN_ID =isnull((select top 1 mag_id from s_magazyny where nazwa='{5}'),0)
              and id_grprod  =isnull((select top 1 id_grprod from S_Grupy_Produkcyjne where Grupa_w_Zam<>'' and Grupa_w_Zam='{6}'),0)
              and id_sklepu  =isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{7}'),0)
              ", zmr.ReplaceAmrykany(Tablica), ps.Year.ToString(), ps.Month.ToString(), ps.Day.ToString(), zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(Sklep));

            // For DOK_PZ and DOK_ZAK with a dependent document id, the header must also point to
            // that document through id_zpf and carry today's date. When ps is a different day,
            // this today filter and the ps filter both apply, and no row can satisfy both.
            if (Tablica.Equals("DOK_PZ") && !id_dok_zalezny.Equals(""))
            {
                Sql2 += string.Format(" and id_zpf='{0}'  and year(ddout_data_wyst)={1} and month(ddout_data_wyst)={2} and day(ddout_data_wyst)={3}"
                    , Esc(id_dok_zalezny), DateTime.Now.Year.ToString(), DateTime.Now.Month.ToString(), DateTime.Now.Day.ToString());
            }
            if (Tablica.Equals("DOK_ZAK") && !id_dok_zalezny.Equals(""))
            {
                Sql2 += string.Format(" and id_zpf='{0}'  and year(ddout_data_wyst)={1} and month(ddout_data_wyst)={2} and day(ddout_data_wyst)={3}"
                    , Esc(id_dok_zalezny), DateTime.Now.Year.ToString(), DateTime.Now.Month.ToString(), DateTime.Now.Day.ToString());
            }
            // Stocktaking headers are tied to the calling user through komisja, and the contractor
            // filters below are skipped for them.
            if (Tablica.Equals("DOK_REI"))
                Sql2 += string.Format(" and komisja='{0}'", Esc(user));

            // na DOK_REI nie podajemy konh_naz_skrotu. W efekcie gdy jest jedna inwentaryzacja na magazynie, druga nie zostanie utworzona.
            if (!Tablica.Equals("DOK_REI"))
            {
                // Unlike the shop lookup above, this contractor lookup has no non-empty guard, and
                // an unknown shortcut compares KONH_ID with 0.
                Sql2 += string.Format(" and KONH_ID    =isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)", zmr.ReplaceAmrykany(kon_naz_skrot));
                if (!trasa.Equals(""))
                {
                    Sql2 += string.Format(" and id_trasy   =isnull((Select top 1 ID_KierTr from [s_trasyzam] WHERE nazwa_trasy = '{0}'),0)", zmr.ReplaceAmrykany(trasa));
                }
                if (!zamid.Equals(""))
                {
                    Sql2 += " and zam_id='" + Esc(zmr.ReplaceAmrykany(zamid)) + "'";
                }
                if (!kurs.Equals(""))
                {
                    // kurs is appended without quotes, so it must be numeric text for the
                    // statement to parse.
                    Sql2 += " and zmiany_nr=" + zmr.ReplaceAmrykany(kurs);
                }
            }
            if (!Nr_zm_prod.Equals(""))
                Sql2 += string.Format(" and Nr_zm_prod='{0}' ", Esc(Nr_zm_prod));

            // With niedrukowano set, only headers not yet printed are candidates.
            if (niedrukowano)
                Sql2 += " and drukowano=0";

            // Descending order with top 1 returns the highest DDOUT_ID when several headers match.
            Sql2 += " order by DDOUT_ID desc";
            string[] result = new string[] { "DDOUT_ID" };
            string[] se = pb1.SQL_Select(user, g, idurzadzenia, Sql2, result);

            // When SQL_Select returns null or an empty array, indexing throws. The catch then
            // turns that, or any logging failure, into "". The result is never an exception.
            try
            {
                id = se[0];
                pb1.dologuIU(user, g, idurzadzenia, "Get_DDOUT_ID:" + id);
            }
            catch
            {
                id = "";
            }

            return id;
        }

        /// <summary> daty robocze, trasa i zamzwr ważne dla 1 dnia </summary>
        public string Get_DDOUT_IDNa(string user, string g, string idurzadzenia, Polaczenie_Baza pb1
           , DateTime ps, string Tablica, string kon_naz_skrot
           , string Sklep, string NaSklep, string Magazyn, string NaMagazyn, string GrupaProd, string NaGrupaProd, string zamid, string kurs, bool niedrukowano, string trasa, string Nr_zm_prod)
        {

            // Same search as Get_DDOUT_ID, extended with the destination side: the header must
            // also match the target warehouse, group and shop through the na_ columns. The
            // dependent-document filter for DOK_PZ and DOK_ZAK does not exist here.
            string id = "";

            // Slots {8} to {10} carry the destination names. Like the source names, an unknown or
            // empty destination resolves to 0 in the comparison.
            string Sql2 = string.Format(@"SELECT top 1 DDOUT_ID FROM {0} 
              where status_id=0 and year(DDOUT_DATA_WYST)={1} and month(ddout_data_wyst)={2} and day(ddout_data_wyst)={3} 
              and MAGAZYN_ID =isnull((select top 1 mag_id from s_magazyny where nazwa='{5}'),0)
              and id_grprod  =isnull((select top 1 id_grprod from S_Grupy_Produkcyjne where Grupa_w_Zam<>'' and Grupa_w_Zam='{6}'),0)
              and id_sklepu  =isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{7}'),0)
              and na_id_Magazynu =isnull((select top 1 mag_id from s_magazyny where nazwa='{8}'),0)
              and na_id_grprod   =isnull((select top 1 id_grprod from S_Grupy_Produkcyjne where Grupa_w_Zam<>'' and Grupa_w_Zam='{9}'),0)
              and na_id_sklepu   =isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{10}'),0)
              ", zmr.ReplaceAmrykany(Tablica), ps.Year.ToString(), ps.Month.ToString(), ps.Day.ToString(), zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(Sklep)
              , zmr.ReplaceAmrykany(NaMagazyn), zmr.ReplaceAmrykany(NaGrupaProd), zmr.ReplaceAmrykany(NaSklep));
            if (Tablica.Equals("DOK_REI"))
                Sql2 += string.Format(" and komisja='{0}'", Esc(user));

            // na DOK_REI nie podajemy konh_naz_skrotu. W efekcie gdy jest jedna inwentaryzacja na magazynie, druga nie zostanie utworzona.
            if (!Tablica.Equals("DOK_REI"))
            {
                Sql2 += string.Format(" and KONH_ID    =isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)", zmr.ReplaceAmrykany(kon_naz_skrot));
                if (!trasa.Equals(""))
                {
                    Sql2 += string.Format(" and id_trasy   =isnull((Select top 1 ID_KierTr from [s_trasyzam] WHERE nazwa_trasy = '{0}'),0)", zmr.ReplaceAmrykany(trasa));
                }
                if (!zamid.Equals(""))
                {
                    Sql2 += " and zam_id='" + Esc(zmr.ReplaceAmrykany(zamid)) + "'";
                }
                if (!kurs.Equals(""))
                {
                    Sql2 += " and zmiany_nr=" + zmr.ReplaceAmrykany(kurs);
                }
            }
            if (!Nr_zm_prod.Equals(""))
                Sql2 += string.Format(" and Nr_zm_prod='{0}' ", Esc(Nr_zm_prod));

            if (niedrukowano)
                Sql2 += " and drukowano=0";

            // Newest matching header first, so top 1 returns the highest DDOUT_ID.
            Sql2 += " order by DDOUT_ID desc";
            string[] result = new string[] { "DDOUT_ID" };
            string[] se = pb1.SQL_Select(user, g, idurzadzenia, Sql2, result);

            try
            {
                id = se[0];
                pb1.dologuIU(user, g, idurzadzenia, "Get_DDOUT_IDNa:" + id);
            }
            catch
            {
                id = "";
            }
            return id;
        }
        public string Get_KIER_ID(string user, string g, string idurzadzenia, Polaczenie_Baza pb1
            , string trasa, string kurs)
        {

            // Returns the kier_id stored for a route and shift, or "0" when no route is given,
            // nothing is found, the query reports "Błąd", or reading fails.
            string kier = "0";
            if (!trasa.Equals(""))
            {
                // The column name is built from kurs, so kurs "2" reads [kier_id2]. Only rows with
                // ID_GRPROD=0 count, and the newest row by data wins.
                string Sql1 = string.Format(@" select top 1 [kier_id" + EscId(kurs) + @"] as kier FROM [trasy_dni]  
                            where id_trasy=isnull((Select top 1 ID_KierTr from [s_trasyzam] WHERE nazwa_trasy = '" + Esc(trasa) + @"'),0) 
                            and  ID_GRPROD=0 order by data desc");
                string[] result = new string[] { "kier" };
                string[] se = pb1.SQL_Select(user, g, idurzadzenia, Sql1, result);

                try
                {
                    // SQL_Select is treated as signalling a failed query by returning "Błąd" in
                    // the first element. That is logged and kier stays "0".
                    if (se[0].Equals("Błąd"))
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Get_KIER_ID - Błąd w zapytaniu odczyt kier_id");
                    }
                    else
                    {
                        kier = se[0];
                    }
                }
                catch (Exception e1)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Get_KIER_ID - Błąd w zapytaniu odczyt kier_id:" + e1.ToString());
                }
            }
            // An empty value read from the column is normalised to "0", so callers always get a
            // usable id.
            if (kier.Equals(""))
            {
                kier = "0";
            }

            return kier;
        }
        public string Get_gk(string user, string g, string idurzadzenia, string tablica, string id)
        {
            // Returns the id_gk of document id in table tablica. A rejected token gives "Błąd",
            // and a missing row, an empty value or an exception gives "". This uses the class's
            // own connection, not a caller-supplied one.
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Get_gk"))
                    return "Błąd";

                string Sql2 = string.Format(@"select top 1 id_gk from [" + EscId(tablica) + @"] WHERE ddout_id='" + Esc(id) + "'");
                string[] result = new string[] { "id_gk" };
                // SQL_Select_ciag_PZ returns one string. The empty check below treats "" as "not
                // found".
                string kid = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, Sql2, result);
                pb1.dologuIU(user, g, idurzadzenia, "id_gk:" + kid);
                if (kid != "")
                {
                    return kid;
                }
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Get_gk:" + e1.ToString());
            }
            return "";
        }

        public string Get_konh_naz_skrot(string user, string g, string idurzadzenia, string kid)
        {
            // Reverse of Get_KONH_ID: maps a contractor id to its shortcut. It returns "Błąd" on a
            // rejected token and "" when nothing is found or an exception occurs.
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Get_konh_naz_skrot"))
                    return "Błąd";

                // kid is compared as a quoted literal, so the database converts it to the column's
                // type. Non-numeric text may then make the query fail, which ends in the catch and
                // returns "".
                string Sql2 = string.Format(@"select top 1 konh_naz_skrot from kontrahenci as k where k.konh_id = '{0}'", Esc(kid));
                string[] result = new string[] { "konh_naz_skrot" };
                string kon = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, Sql2, result);
                pb1.dologuIU(user, g, idurzadzenia, "konh_naz_skrot:" + kon);
                if (kon != "")
                {
                    return kon;
                }
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Get_konh_naz_skrot:" + e1.ToString());
            }
            return "";
        }
        public string Get_Grp_id(string user, string g, string idurzadzenia, Polaczenie_Baza pb1, string grp)
        {
            // Resolves a production-group name to id_grprod. Unlike Get_KONH_ID, a rejected token
            // yields "0" rather than "Błąd", so callers cannot tell a rejected token from an
            // unknown group.
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Get_Grp_id"))
                    return "0";

                // Matches Grupa_w_Zam exactly, with no non-empty guard, unlike the group lookups
                // embedded in the header queries.
                string Sql2 = string.Format(@"select top 1 id_grprod from  s_grupy_produkcyjne where Grupa_w_Zam = '{0}'", Esc(grp));
                string[] result = new string[] { "id_grprod" };
                string gpr = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, Sql2, result);
                pb1.dologuIU(user, g, idurzadzenia, "id_grprod:" + gpr);
                if (gpr != "")
                {
                    return gpr;
                }
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Get_Grp_id:" + e1.ToString());
            }
            return "0";
        }
        public string Get_Mag_id(string user, string g, string idurzadzenia, Polaczenie_Baza pb1, string mag)
        {
            // Resolves a warehouse name to mag_id. A rejected token, no match, an empty value or
            // an exception all give "0".
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Get_Mag_id"))
                    return "0";

                string Sql2 = string.Format(@"select top 1 mag_id from s_magazyny where nazwa = '{0}'", Esc(mag));
                string[] result = new string[] { "mag_id" };
                string mg = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, Sql2, result);
                pb1.dologuIU(user, g, idurzadzenia, "mag_id:" + mg);
                if (mg != "")
                {
                    return mg;
                }
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Get_Mag_id:" + e1.ToString());
            }
            return "0";
        }

        public string Get_KONH_ID(string user, string g, string idurzadzenia, Polaczenie_Baza pb1, string sklep_skrot)
        {
            // Resolves a contractor shortcut to konh_id. A rejected token gives "Błąd", and no
            // match or an exception gives "0", so callers must check for both sentinels.
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Get_KONH_ID"))
                    return "Błąd";

                string Sql2 = string.Format(@"select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'", Esc(sklep_skrot));
                string[] result = new string[] { "konh_id" };
                string kid = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, Sql2, result);
                pb1.dologuIU(user, g, idurzadzenia, "konh_id:" + kid);
                if (kid != "")
                {
                    return kid;
                }
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Get_KONH_ID:" + e1.ToString());
            }
            return "0";
        }

        public string Get_w_s_wagi(string user, string g, string idurzadzenia, string pole)
        {

            // Reads the caller's method name from the stack, only to pass it to the log when the
            // device id is missing.
            string nf = new System.Diagnostics.StackFrame(1, true).GetMethod().Name;
            // A blank device id returns "" before any query. Get_smz_id relies on this to fall
            // back to its subquery.
            if (idurzadzenia.Trim().Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Get_w_swagi:brak podanego idurządzenia", nf);
                return "";
            }

            // pole is placed in the select list as a column expression and aliased as jest, so it
            // must name a column of s_wagi. For example, Get_smz_id passes "sm_id".
            string Sql1 = string.Format("Select top 1 " + pole + " as jest from s_wagi where IDwagi='" + Esc(idurzadzenia) + "'", "");
            try
            {
                string[] result = new string[] { "jest" };
                // The silent select variant is used, and any failure, including an empty result
                // array, ends in the catch and returns "".
                string[] se = pb1.SQL_SelectSilent(user, g, idurzadzenia, Sql1, result);
                return se[0];
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Get_w_swagi:" + e1.ToString());

                return "";
            }
        }
        public string Get_kid_id_kier(string user, string g, string idurzadzenia, Polaczenie_Baza pb1, string kier_skrot, string grupaPr, string dniZam, string dniZwr, string tryb, bool TylkoSzablon)
        {
            // Lists the shortcuts of active contractors whose kier_id1 points to the driver named
            // by kier_skrot, ordered by konh_nazwa, in the single string built by
            // SQL_Select_ciag_PZ. It returns "Błąd" on a rejected token or any exception.
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Get_kid_id_kier"))
                    return "Błąd";
                int dz = 0;

                // dniZam is a day offset from today. For example, "1" makes every date condition
                // below refer to tomorrow.
                dz = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "Get_kid_id_kier:dniZam:" + dniZam);

                int dzz;
                dzz = zmr.varlong(dniZwr);
                pb1.dologuIU(user, g, idurzadzenia, "Get_kid_id_kier:dniZwr:" + dniZwr);

                // grpSQL is inserted verbatim into both subqueries below, as a condition fragment
                // on dz.ID_GRPROD built from the group name.
                string grpSQL = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                string Sql1 = string.Format(@"SELECT 
                        k.konh_naz_skrot ", "");

                Sql1 += string.Format(@"
                    from kontrahenci as k
                        where 
                            konh_activ<>0
                            and k.kier_id1=isnull((Select top 1 kier.KONH_ID from [KONTRAHENCI] as kier WHERE kier.KONH_NAZ_SKROT='{0}'),0)", zmr.ReplaceAmrykany(kier_skrot));

                // Any tryb other than "całość" (compared lower-case) keeps only contractors whose
                // first matching order on the target date has status_id 1. Contractors with no
                // such order count as 1 through isnull and are kept as well.
                if (!tryb.ToLower().Equals("całość"))
                {
                    Sql1 += string.Format(@"
                            and isnull((select top 1 dz.status_id from dok_zam as dz where dz.konh_id = k.konh_id and {0} ", zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dz), "Dz.DATA", System.DateTime.Today.AddDays(dz)));
                    Sql1 += grpSQL;
                    Sql1 += string.Format("),1)=1", "");
                }


                // With TylkoSzablon, a contractor stays only if it has an active, non-holiday
                // template for the target day's label. The template must have at least one
                // non-zero quantity and must belong to the contractor's template kind, which is 0
                // when the contractor has no parameter row.
                if (TylkoSzablon)
                {
                    // Conver_Szablony is called with KONH_ID "0", so the label is computed with
                    // the shop-path settings.
                    Sql1 += string.Format(@"
                         and isnull((select top 1 'SZABLON' from dok_zam_szablony as dz  
                                    where dz.czyswiateczne=0 
                                          and dz.dzien='{0}'
                                          and dz.ACTIVE<>0
                                          and (dz.ilosc1<>0 or dz.ilosc2<>0 or dz.ilosc3<>0 or dz.ilosc4<>0 or dz.ilosc5<>0 or dz.ilosc6<>0 or dz.ilosc7<>0 or dz.ilosc8<>0)
                                          and dz.konh_id=k.konh_id
                                          and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                          {1}
                                ),'')='SZABLON'"
                                         , Conver_Szablony(user, g, idurzadzenia, System.DateTime.Today.AddDays(dz), "0"), grpSQL);
                }
                Sql1 += string.Format(@"
                        order by k.konh_nazwa", "");

                string[] result = new string[] { "konh_naz_skrot" };


                // All three optional parts end before the order by, so the clauses must be
                // appended in this sequence.
                string kon = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, Sql1, result);

                return kon;

            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądGet_kid_id_kier:" + e1.ToString());
                return "Błąd";
            }
        }

        public string Conver_Szablony(string user, string g, string idurzadzenia, DateTime Dzień, string KONH_ID)
        {
            // Turns a date into the day label stored in dok_zam_szablony.dzien. It starts from the
            // pl-PL day name and may then replace it according to two settings, TRYB_t_w_1 for
            // working days and TRYB_t_w_2 for the weekend side.
            string dzien;
            int t_w_1 = 0;
            int t_w_2 = 0;
            string dziel = "";

            // GetDayName follows the culture's own spelling and casing, so the default label is
            // the pl-PL name exactly as .NET formats it.
            CultureInfo polishCulture = new CultureInfo("pl-PL");
            dzien = polishCulture.DateTimeFormat.GetDayName(Dzień.DayOfWeek).ToString();



            // KONH_ID "" or "0" selects the shop path and any other value the route path. Both
            // read TRYB_t_w_2 and TRYB_t_w_1, and an empty setting counts as 0.
            if (KONH_ID.Equals("") || KONH_ID.Equals("0"))
            {
                // dla sklepów
                dziel = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "TRYB_t_w_2");
                if (dziel.Equals(""))
                    dziel = "0";
                t_w_2 = zmr.varlong(dziel);

                dziel = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "TRYB_t_w_1");
                if (dziel.Equals(""))
                    dziel = "0";
                t_w_1 = zmr.varlong(dziel);
            }
            else
            {
                // dla trasy
                dziel = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "TRYB_t_w_2");
                if (dziel.Equals(""))
                    dziel = "0";
                t_w_2 = zmr.varlong(dziel);

                dziel = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "TRYB_t_w_1");
                if (dziel.Equals(""))
                    dziel = "0";
                t_w_1 = zmr.varlong(dziel);
            }


            // A setting of 0 keeps the day name. Values 1 to 5 group days under shared labels. A
            // day not listed in the chosen mode keeps its previous label, and values above 5
            // change nothing.
            if (t_w_1 != 0)
            {
                // Mode 1 labels Monday to Friday "tydzień". Saturday and Sunday are left for
                // TRYB_t_w_2 to handle.
                if (t_w_1 == 1)
                {
                    switch (Dzień.DayOfWeek)
                    {
                        case DayOfWeek.Monday:
                            dzien = "tydzień";
                            break;
                        case DayOfWeek.Tuesday:
                            dzien = "tydzień";
                            break;
                        case DayOfWeek.Wednesday:
                            dzien = "tydzień";
                            break;
                        case DayOfWeek.Thursday:
                            dzien = "tydzień";
                            break;
                        case DayOfWeek.Friday:
                            dzien = "tydzień";
                            break;
                    }
                }
                else if (t_w_1 == 2)
                {
                    // Mode 2 alternates: Monday, Wednesday and Friday share "Po/Śr/Pi", while
                    // Tuesday and Thursday share "Wt/Cz".
                    switch (Dzień.DayOfWeek)
                    {
                        case DayOfWeek.Monday:
                            dzien = "Po/Śr/Pi";
                            break;
                        case DayOfWeek.Tuesday:
                            dzien = "Wt/Cz";
                            break;
                        case DayOfWeek.Wednesday:
                            dzien = "Po/Śr/Pi";
                            break;
                        case DayOfWeek.Thursday:
                            dzien = "Wt/Cz";
                            break;
                        case DayOfWeek.Friday:
                            dzien = "Po/Śr/Pi";
                            break;
                    }
                }
                else if (t_w_1 == 3)
                {
                    // Mode 3 puts Monday to Saturday under "po-so".
                    switch (Dzień.DayOfWeek)
                    {
                        case DayOfWeek.Monday:
                            dzien = "po-so";
                            break;
                        case DayOfWeek.Tuesday:
                            dzien = "po-so";
                            break;
                        case DayOfWeek.Wednesday:
                            dzien = "po-so";
                            break;
                        case DayOfWeek.Thursday:
                            dzien = "po-so";
                            break;
                        case DayOfWeek.Friday:
                            dzien = "po-so";
                            break;
                        case DayOfWeek.Saturday:
                            dzien = "po-so";
                            break;

                    }
                }
                else if (t_w_1 == 4)
                {
                    // Mode 4 puts Monday to Thursday under "po-cz" and gives Friday its own
                    // "piątek" label.
                    switch (Dzień.DayOfWeek)
                    {
                        case DayOfWeek.Monday:
                            dzien = "po-cz";
                            break;
                        case DayOfWeek.Tuesday:
                            dzien = "po-cz";
                            break;
                        case DayOfWeek.Wednesday:
                            dzien = "po-cz";
                            break;
                        case DayOfWeek.Thursday:
                            dzien = "po-cz";
                            break;
                        case DayOfWeek.Friday:
                            dzien = "piątek";
                            break;

                    }
                }
                else if (t_w_1 == 5)
                {
                    // Mode 5 covers only Monday to Thursday, so Friday keeps the pl-PL day name
                    // unless TRYB_t_w_2 replaces it.
                    switch (Dzień.DayOfWeek)
                    {
                        case DayOfWeek.Monday:
                            dzien = "po-cz";
                            break;
                        case DayOfWeek.Tuesday:
                            dzien = "po-cz";
                            break;
                        case DayOfWeek.Wednesday:
                            dzien = "po-cz";
                            break;
                        case DayOfWeek.Thursday:
                            dzien = "po-cz";
                            break;
                    }
                }
            }
            // Applied after TRYB_t_w_1, so it wins where both touch a day. For example, Friday
            // with t_w_1=4 first becomes "piątek", and t_w_2=5 then turns it into "pi-ni".
            if (t_w_2 != 0)
            {
                if (t_w_2 == 1)
                {
                    switch (Dzień.DayOfWeek)
                    {
                        case DayOfWeek.Saturday:
                            dzien = "weekend";
                            break;
                        case DayOfWeek.Sunday:
                            dzien = "weekend";
                            break;

                    }

                }
                else if (t_w_2 == 2)
                {
                    // Mode 2 uses a capitalised "Tydzień", unlike t_w_1 mode 1. Whether these
                    // match the same template rows depends on the dzien column's collation.
                    switch (Dzień.DayOfWeek)
                    {
                        case DayOfWeek.Saturday:
                            dzien = "Tydzień";
                            break;
                        case DayOfWeek.Sunday:
                            dzien = "Tydzień";
                            break;
                    }
                }
                else if (t_w_2 == 3)
                {
                    switch (Dzień.DayOfWeek)
                    {
                        case DayOfWeek.Saturday:
                            dzien = "po-so";
                            break;
                        case DayOfWeek.Sunday:
                            dzien = "po-so";
                            break;
                    }
                }
                else if (t_w_2 == 4)
                {
                    // Mode 4 labels Friday "piątek" and the weekend "weekend". Mode 5 further down
                    // groups Friday to Sunday as "pi-ni".
                    switch (Dzień.DayOfWeek)
                    {
                        case DayOfWeek.Friday:
                            dzien = "piątek";
                            break;
                        case DayOfWeek.Saturday:
                            dzien = "weekend";
                            break;
                        case DayOfWeek.Sunday:
                            dzien = "weekend";
                            break;
                    }
                }
                else if (t_w_2 == 5)
                {
                    switch (Dzień.DayOfWeek)
                    {
                        case DayOfWeek.Friday:
                            dzien = "pi-ni";
                            break;
                        case DayOfWeek.Saturday:
                            dzien = "pi-ni";
                            break;
                        case DayOfWeek.Sunday:
                            dzien = "pi-ni";
                            break;
                    }
                }
            }
            // The returned label is placed in the template query inside quotes, so it must equal
            // the stored dzien text.
            return dzien;



        }

        public string Wielkosc_opak_pid(string user, string g, string idurzadzenia, Polaczenie_Baza pb1, string pid, string ilosc)
        {
            // A comma decimal separator in the quantity is normalised to a dot before parsing.
            ilosc = ilosc.Replace(",", ".");
            // Checks that the quantity is a whole multiple of the product's package size, looked
            // up by prod_id. It returns "OK", a "ZŁA WARTOŚĆ" message naming the size, an error
            // text from the inner catch, or "Błąd" on a rejected token or an outer failure.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wielkosc_opak_pid"))
                return "Błąd";
            try
            {
                string Sql1 = string.Format(@"SELECT top 1 wielkoscopak FROM produkty_parametry as pp  where pp.prod_id='{0}'", Esc(zmr.ReplaceAmrykany(pid)));

                string[] result = new string[] { "wielkoscopak" };


                string[] se = pb1.SQL_Select(user, g, idurzadzenia, Sql1, result);

                try
                {
                    // A package size of zero, whether stored as "0.000000" or empty, means there
                    // is no constraint, so any quantity is accepted.
                    if (se[0].Replace(",", ".").Equals("0.000000"))
                        return "OK";
                    else if (se[0].Equals(""))
                        return "OK";

                    pb1.dologuIU(user, g, idurzadzenia, "Wielkosc_opak_pid:wielkoscopak:" + se[0]);

                    double wi = zmr.varduble(se[0]);
                    // Uses the double remainder. With size 6, quantity 12 gives 0 and "OK", while
                    // quantity 10 gives 4 and the message asking for a multiple of 6.
                    if (wi == 0)
                        return "OK";
                    else if (zmr.varduble(ilosc) % wi == 0)
                        return "OK";
                    else
                        return "ZŁA WARTOŚĆ:Podaj wielokrotność:" + se[0];
                }
                catch (Exception e1)
                {
                    // The inner catch covers indexing the result and parsing. It reports through a
                    // normal log entry and returns the exception text, not "Błąd".
                    pb1.dologuIU(user, g, idurzadzenia, "Wielkosc_opak_pid:Błąd odczytu:" + e1.ToString());
                    return "Wielkosc_opak_pid:Błąd:" + e1.ToString();
                }
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wielkosc_opak_pid:" + e1.ToString());

                return "Błąd";
            }
        }

        public string Wielkosc_opak(string user, string g, string idurzadzenia, Polaczenie_Baza pb1, string prod_skrot, string ilosc)
        {

            // Same check as Wielkosc_opak_pid, but the product is found by its shortcut.
            // pb1.Pskr() chooses which column of produkty holds that shortcut.
            ilosc = ilosc.Replace(",", ".");
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wielkosc_opak"))
                return "Błąd";

            try
            {
                string Sql1 = string.Format(@"SELECT top 1 wielkoscopak FROM produkty_parametry as pp  inner join produkty as p on pp.prod_id=p.prod_id
                        where p." + pb1.Pskr() + @"='{0}'
                        ", zmr.ReplaceAmrykany(prod_skrot));

                string[] result = new string[] { "wielkoscopak" };


                string[] se = pb1.SQL_Select(user, g, idurzadzenia, Sql1, result);

                try
                {
                    // An empty size is turned into "0", so it passes through the log and then
                    // returns "OK" through the zero test below.
                    if (se[0].Replace(",", ".").Equals("0.000000"))
                        return "OK";

                    if (se[0].Equals(""))
                        se[0] = "0";

                    pb1.dologuIU(user, g, idurzadzenia, "Wielkosc_opak:wielkoscopak:" + se[0]);

                    double wi = zmr.varduble(se[0]);
                    double il = zmr.varduble(ilosc);
                    // Quantity 2.5 with size 0.5 leaves remainder 0 and passes, while quantity 3
                    // with size 2 returns the multiple message.
                    if (wi == 0)
                        return "OK";
                    else if (il % wi == 0)
                        return "OK";
                    else
                        return "ZŁA WARTOŚĆ:Podaj wielokrotność:" + se[0];
                }
                catch (Exception e1)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Wielkosc_opak:Błąd odczytu:" + e1.ToString());
                    return "Wielkosc_opak:Błąd:" + e1.ToString();
                }
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wielkosc_opak:" + e1.ToString());

                return "Błąd";
            }
        }
        public string CzyProdukujemyStrSW(string user, string g, string idurzadzenia, DateTime dzień2, string pref)
        {
            // Returns an SQL expression that evaluates to 1 when product pref.prod_id is flagged
            // as not produced on dzień2's weekday in the czyNIEprodSW_ columns. It evaluates to 0
            // when the product is allowed, or when a temporary permit of rodzaj_id 4 covers the
            // date.
            string fis = "0";
            string dz = "";
            // Weekday codes from zmr.dzieńTyg map to column suffixes 0 to 6, Sunday being 0. For
            // example, "śr" selects czyNIEprodSW_3.
            if (zmr.dzieńTyg(dzień2).Equals("n")) dz = "0";
            else if (zmr.dzieńTyg(dzień2) == "pn") dz = "1";
            else if (zmr.dzieńTyg(dzień2) == "wt") dz = "2";
            else if (zmr.dzieńTyg(dzień2) == "śr") dz = "3";
            else if (zmr.dzieńTyg(dzień2) == "cz") dz = "4";
            else if (zmr.dzieńTyg(dzień2) == "pt") dz = "5";
            else if (zmr.dzieńTyg(dzień2).Equals("so")) dz = "6";

            // A code that matches none of the seven gives the constant 0, so the product counts as
            // produced.
            if (dz.Equals(""))
                fis = "0  ";
            else
            {
                //wyszukujemy czy nie występuje czasowe zezwolenie produkcji danego prod_id w podanym zakresie dni - jeżeli tak, od razu zwrócimy 0
                fis = "(case when (select top 1 1 FROM produkty_zezwolenie_czasowe where prod_id=" + pref + ".prod_id and (rodzaj_id=" + 4 + ") and " + zmr.Dat2(user, g, idurzadzenia, dzień2.Date, "oddnia", "dodnia") + ") =1 then 0 else ";

                // pref is the caller's table alias for products and is spliced verbatim. The
                // permit check in the case is evaluated first, so a covering permit yields 0
                // whatever the flag says.
                fis += "isnull((select top 1 1 from produkty_parametry where produkty_parametry.prod_id=" + pref + ".prod_id and produkty_parametry.czyNIEprodSW_" + dz + "<>0),0)  ";
                fis += " end)";
            }
            return fis;
        }

        public string CzyProdukujemyStrZew(string user, string g, string idurzadzenia, DateTime dzień2, string pref)
        {
            // Same expression as CzyProdukujemyStrSW, but it reads the czyNIEprod_ flag columns
            // instead of czyNIEprodSW_.
            string fis = "0";
            string dz = "";
            if (zmr.dzieńTyg(dzień2).Equals("n")) dz = "0";
            else if (zmr.dzieńTyg(dzień2) == "pn") dz = "1";
            else if (zmr.dzieńTyg(dzień2) == "wt") dz = "2";
            else if (zmr.dzieńTyg(dzień2) == "śr") dz = "3";
            else if (zmr.dzieńTyg(dzień2) == "cz") dz = "4";
            else if (zmr.dzieńTyg(dzień2) == "pt") dz = "5";
            else if (zmr.dzieńTyg(dzień2).Equals("so")) dz = "6";

            if (dz.Equals(""))
                fis = "0  ";
            else
            {
                //wyszukujemy czy nie występuje czasowe zezwolenie produkcji danego prod_id w podanym zakresie dni - jeżeli tak, od razu zwrócimy 0
                fis = "(case when (select top 1 1 FROM produkty_zezwolenie_czasowe where prod_id=" + pref + ".prod_id and (rodzaj_id=" + 4 + ") and " + zmr.Dat2(user, g, idurzadzenia, dzień2.Date, "oddnia", "dodnia") + ") =1 then 0 else ";

                // For example, a Sunday date ("n") tests produkty_parametry.czyNIEprod_0 when no
                // temporary permit covers that date.
                fis += "isnull((select top 1 1 from produkty_parametry where produkty_parametry.prod_id=" + pref + ".prod_id and produkty_parametry.czyNIEprod_" + dz + "<>0),0)  ";
                fis += " end)";
            }
            return fis;
        }

        public string Get_ID_RECEPTURY(string user, string g, string idurzadzenia, Polaczenie_Baza pb1, string dzienYYYYMMDD, string sklep_skrot, string pid)
        {
            // Returns the recipe ids of product pid, newest id first, as the single string built
            // by SQL_Select_ciag_PZ. A rejected token gives "Błąd", and no recipe or an exception
            // gives "Brak".
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Get_KONH_ID"))
                    return "Błąd";

                // Only pid filters the query, so the result does not depend on the date or shop
                // arguments.
                string Sql2 = string.Format(@"Select id_receptury from [produkty_receptury] as d  where prod_id='{0}' order by id_receptury desc", Esc(pid));
                string[] result = new string[] { "id_receptury" };
                string recid = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, Sql2, result);
                pb1.dologuIU(user, g, idurzadzenia, "id_receptury:" + recid);
                if (recid != "")
                {
                    return recid;
                }
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Get_KONH_ID:" + e1.ToString());
            }
            return "Brak";
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' literal: a'b becomes a''b. A
        /// null value is returned unchanged.
        /// </summary>
        private static string Esc(string wartosc)
        {
            return wartosc == null ? wartosc : wartosc.Replace("'", "''");
        }

        /// <summary>
        /// Doubles closing brackets so a name can sit inside [...]: x]y becomes x]]y. A null value
        /// is returned unchanged.
        /// </summary>
        private static string EscId(string nazwa)
        {
            return nazwa == null ? nazwa : nazwa.Replace("]", "]]");
        }

        /// <summary>
        /// Maps a document kind, given either as a descriptive name or as a table name and compared
        /// lower-case, to the header column name of S_SPOSOB_NUMERACJI that Get_Sql_numerstrdt
        /// splices into its SQL. Several kinds share one column, for example dok_fak and both
        /// invoice names map to nag_fa.
        /// </summary>
        private string Get_Nag(string dok_wyb)
        {
            switch (dok_wyb.ToLower())
            {
                case "sprzedaż_f_vat": return "nag_fa";
                case "sprzedaż_f_vat_zbiorcze": return "nag_fa";
                case "dok_fak": return "nag_fa";
                case "sprzedaż_f_vat_korekta": return "nag_fk";
                case "dok_kfa": return "nag_fk";
                case "sprzedaż_ddost": return "nag_dd";
                case "dok_dd": return "nag_dd";
                case "sprzedaż_zwroty": return "nag_dz";
                case "dok_dz": return "nag_dz";
                case "paragon": return "nag_par";
                case "dok_par": return "nag_par";
                case "sprzedaż_detal": return "nag_sp";
                case "dok_rw": return "nag_sp";
                case "magazyn_pw": return "nag_pw";
                case "dok_pw": return "nag_pw";
                case "proforma": return "nag_pfa";
                case "dok_pfa": return "nag_pfa";
                case "zakupy": return "nag_zv";
                case "dok_zak": return "nag_zv";
                case "zakupy_korekta": return "nag_zk";
                case "dok_kza": return "nag_zk";
                case "zakupyrr": return "nag_zrr";
                case "zakupy_korekta_frr": return "nag_zkra";
                case "zakupyra": return "nag_zra";
                case "zakupy_korekta_rach": return "nag_zkra";
                case "zakup_ddost": return "nag_zwz";
                case "dok_wz": return "nag_zwz";
                case "zakup_zwroty": return "nag_zpz";
                case "dok_pz": return "nag_zpz";
                case "proforma_zak": return "nag_zpf";
                case "dok_zpf": return "nag_zpf";
                case "produkcja": return "nag_pro";
                case "dok_pro": return "nag_pro";
                case "produkcja_imprez": return "nag_pro";
                case "produkcja_cpp": return "nag_cpp";
                case "dok_cpp": return "nag_cpp";
                case "darowizna": return "nag_dar";
                case "dok_dar": return "nag_dar";
                case "produkcja_rs": return "nag_prs";
                case "dok_prs": return "nag_prs";
                case "produkcja_zs": return "nag_pzs";
                case "dok_pzs": return "nag_pzs";
                // "mm" maps to the nag_mmz column, while "mm_asortymentu" and "dok_mma" map to
                // nag_mma.
                case "mm": return "nag_mmz";
                case "produkcja_procentowa": return "nag_pp";
                case "produkcja_przekwzwr": return "nag_ppzw";
                case "mprzekwalifikowanie": return "nag_prz";
                case "mprzekwalifikowaniezwr": return "nag_przzw";
                case "mm_asortymentu": return "nag_mma";
                case "dok_mma": return "nag_mma";
                case "sprzedaż_wewnętrzna": return "nag_fwe";
                case "dok_wew": return "nag_fwe";
                case "mpp": return "nag_mp";//gotowe na magazyn
                case "dok_prp": return "nag_mp";
                case "mp": return "nag_mp";//gotowe na magazyn
                case "dok_mp": return "nag_mp";
                case "mpp-pom": return "nag_mpp";
                case "mw": return "nag_mw";
                case "dok_mw": return "nag_mw";
                case "darowizna_korekta": return "nag_dk";
                case "dok_kda": return "nag_dk";
                case "produkcja_roz": return "nag_ROZ";
                case "produkcja_psr": return "nag_PSR";
                case "inwentaryzacja": return "nag_inw";
                case "dok_rei": return "nag_inw";
                // Any unlisted kind, including unknown table names, falls back to nag_pozostale,
                // so the number text still gets a header lookup.
                default: return "nag_pozostale";
            }
        }
    }
}
