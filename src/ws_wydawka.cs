/*
 * ASMX web methods that take string parameters from a client, write document headers and their
 * lines into dok_* tables through the zmm helpers, and report back with plain strings. The add
 * methods follow one pattern. They check the token, choose the target table, parse the day, and
 * create a header with zmm.wew_Dodaj_DOK_konh_naz_skrot. The id string it returns is then passed
 * to a line adder. Failure is signalled in-band: any helper result that contains "błąd" after
 * ToLower is returned to the caller unchanged. Caught exceptions are logged and become "Błąd".
 * SYS_pl is the one method not gated by pb1.IsTokenOkIU. The methods share no instance state.
 */
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System;
using System.Data.SqlClient;

using System.Linq;

using System.Web.Script.Serialization;
using System.Net.Mime;


namespace welrotix
{
    public partial class ws_wydawka : System.Web.Services.WebService
    {

        /// <summary>
        /// Reachable by HTTP GET as well as POST because of UseHttpGet. Access is gated only by
        /// comparing h with a fixed string (ordinal, case-sensitive), not by the user token the
        /// other methods use.
        /// </summary>
        [WebMethod, System.Web.Script.Services.ScriptMethod(UseHttpGet = true)]
        public string SYS_pl(string user, string g, string idurzadzenia, string h)
        {
            // A wrong key returns an empty string rather than "Błąd", so the caller cannot tell a
            // rejected key from an empty log.
            if (!h.Equals("LOG_ACCESS_KEY_PLACEHOLDER"))
            {
                return "";
            }
            // Whatever pb1.pobierzlog returns for this user, token and device goes back to the
            // caller as is.
            return pb1.pobierzlog(user, g, idurzadzenia);
        }
        /// <summary>
        /// Creates a new header plus one line in a single call, choosing the table only from the
        /// contractor's kartotekakh. Unlike the zam_ variants, it has no dokum override, no order
        /// id and no group mode. Returns "ok" on success.
        /// </summary>
        [WebMethod]
        public string Dodaj_Pozycje_naz_skrot(string user, string g, string idurzadzenia, string konh_naz_skrot, string prod_naz_skrot, string 
        Ilosc, string kurs, string trasa, string dzienYYYYMMDD, string IloscSzt, string drukowano)
        {
            // On a failed token check the method returns at once, before any query or write.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Dodaj_Pozycje_naz_skrot"))
            {
                return "Błąd";
            }
            try
            {
                // The konh_naz_skrot<>'' filter keeps a blank short name from matching contractors
                // whose short name is empty. TOP 1 makes duplicate short names resolve to a single
                // row.
                string sql1 = "Select top 1 kartotekakh from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='" + zmr.ReplaceAmrykany(konh_naz_skrot) + "'";
                string[] pol1 = { "kartotekakh" };
                string rodzdok1 = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sql1, pol1);
                // The default table is dok_dd. Only a kartotekakh equal to "KS", compared
                // case-insensitively after ToUpper, switches to dok_rw. Any other value, including
                // whatever comes back when no contractor matches, keeps dok_dd.
                string tabela = "dok_dd";
                if (rodzdok1.ToUpper().Equals("KS"))
                {
                    tabela = "dok_rw";
                }
                // The day must be exactly four-digit year, two-digit month and two-digit day with
                // dashes. Anything else, such as a compact eight-digit form, makes ParseExact
                // throw FormatException, which the catch below turns into "Błąd".
                DateTime data = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                string kopia_kiero1 = "";
                
                // The header is created with an empty order id and an empty warehouse slot.
                // drukowano becomes true only for the exact lowercase string "true", so "True" or
                // "1" count as false.
                string retidZwrotId = zmm.wew_Dodaj_DOK_konh_naz_skrot(user, g, idurzadzenia, tabela, konh_naz_skrot, "",
                    "", "", "", "", "", "", "", "", data, kurs, trasa, drukowano.Equals("true"), "", kopia_kiero1,"","");
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_naz_skrot:ZwrotId:" + retidZwrotId);
                // The returned id is checked for the error marker before use, so a failed header
                // never gets lines attached.
                if (retidZwrotId.ToLower().Contains("błąd"))
                {
                    return retidZwrotId;
                }
                long zid = zmr.varlong(retidZwrotId);

                // The header id string from the previous call ties the line to that header. The
                // contractor short name is passed again in the line call's contractor slot.
                string retdp = zmm.wew_Dodaj_Pozycje_naz_skrot(user, g, idurzadzenia, tabela, retidZwrotId, prod_naz_skrot, 
                    Ilosc, "", "", "", "", "", konh_naz_skrot, data, "", IloscSzt, "", "", "",
                    "", "", "", "", "", "", "");
                if (retdp.ToLower().Contains("błąd"))
                {
                    return retdp;
                }
                // Success is the literal "ok"; the header id is not returned to the caller here.
                return "ok";
            }
            catch (Exception ex)
            {
                // ex.ToString() is logged, including the stack trace, but the caller only ever
                // sees "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_Pozycje_naz_skrot:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Creates only a document header, with no lines, and returns its numeric id so the client
        /// can add lines later through zam_Dodaj_Pozycje_naz_skrot2.
        /// </summary>
        [WebMethod]
        public string zam_Dodaj_dok_naz_skrot(string user, string g, string idurzadzenia, string konh_naz_skrot, string kurs, string trasa, string dzienYYYYMMDD, string zamid, string dokum, string drukowano)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "zam_Dodaj_dok_naz_skrot"))
            {
                return "Błąd";
            }
            try
            {
                string tabela = "";
                // A non-empty dokum picks the table directly by prefixing it: dokum "zam" gives
                // "dok_zam". Only an empty dokum falls back to the contractor lookup. dokum must
                // not be null, since Equals is called on it.
                if (!dokum.Equals(""))
                {
                    tabela = "dok_" + dokum;
                }
                else
                {
                    // Same contractor lookup as in Dodaj_Pozycje_naz_skrot: "KS" selects dok_rw,
                    // and every other result selects dok_dd.
                    string sql1 = "Select top 1 kartotekakh from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='" + zmr.ReplaceAmrykany(konh_naz_skrot) + "'";
                    string[] pol1 = { "kartotekakh" };
                    string rodzdok1 = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sql1, pol1);
                    tabela = "dok_dd";
                    if (rodzdok1.ToUpper().Equals("KS"))
                    {
                        tabela = "dok_rw";
                    }
                }
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_dok_naz_skrot:tabl:" + tabela);

                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_dok_naz_skrot:dzienYYYYMMDD:" + dzienYYYYMMDD);
                // The raw string and the parsed value are logged on either side of the parse. A
                // rejected format therefore shows up in the log as the string line without a
                // following data line.
                DateTime data = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_dok_naz_skrot:data:" + data.ToString());
                string kopia_kiero1 = "";
                // "główny" fills the slot where zam_Dodaj_Dok_i_Pozycje_naz_skrot3 passes magazyn.
                // The order id zamid is recorded on the header.
                string idZwrotId = zmm.wew_Dodaj_DOK_konh_naz_skrot(user, g, idurzadzenia, tabela, konh_naz_skrot, "główny", 
                    "", "", "", "", "", "", "", "", data, kurs, trasa, 
                    drukowano.Equals("true"),zamid,kopia_kiero1,"", "");
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_dok_naz_skrot:idZwrotId:" + idZwrotId);
                if (idZwrotId.ToLower().Contains("błąd"))
                {
                    return idZwrotId;
                }
                // The id string is run through zmr.varlong and printed again, so the caller
                // receives the numeric form rather than the raw helper output.
                int xn2 = zmr.varlong(idZwrotId);
                return xn2.ToString();
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:zam_Dodaj_dok_naz_skrot:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Entry point with ileet that forwards to zam_Dodaj_Dok_i_Pozycje_naz_skrot3, leaving
        /// Nr_zm_prod, magazyn, sklep_skrot and id_parti empty. All checks and logging happen in
        /// the target method.
        /// </summary>
        [WebMethod]
        public string zam_Dodaj_Dok_i_Pozycje_naz_skrot2(string user, string g, string idurzadzenia, string konh_naz_skrot, string prod_naz_skrot, string Ilosc, string kurs, string trasa,
          string dzienYYYYMMDD, string zamid, string dokum, string IloscSzt, string drukowano, string tryb, string GrupaProd, string ileet)
        {
            return zam_Dodaj_Dok_i_Pozycje_naz_skrot3(user, g, idurzadzenia, konh_naz_skrot, prod_naz_skrot, Ilosc, kurs, trasa,
          dzienYYYYMMDD, zamid, dokum, IloscSzt, drukowano, tryb, GrupaProd, "", "", "","",ileet);
        }
        /// <summary>
        /// Oldest-shaped entry point: forwards to zam_Dodaj_Dok_i_Pozycje_naz_skrot3 with
        /// Nr_zm_prod, magazyn, sklep_skrot, id_parti and ileet all empty.
        /// </summary>
        [WebMethod]
        public string zam_Dodaj_Dok_i_Pozycje_naz_skrot(string user, string g, string idurzadzenia, string konh_naz_skrot, string prod_naz_skrot, string Ilosc, string kurs, string trasa,
          string dzienYYYYMMDD, string zamid, string dokum, string IloscSzt, string drukowano, string tryb, string GrupaProd)
        {
            return zam_Dodaj_Dok_i_Pozycje_naz_skrot3(user, g, idurzadzenia, konh_naz_skrot, prod_naz_skrot, Ilosc, kurs, trasa,
          dzienYYYYMMDD, zamid, dokum, IloscSzt, drukowano, tryb, GrupaProd,  "", "", "", "","");
        }
        /// <summary>
        /// Full version of "create header and add one line". When tryb is "1" and the order's
        /// product group maps to "wszystkie", it first writes a dok_mw document keyed by route. It
        /// then always writes the main document and its line. The two overloads above feed into it.
        /// </summary>
        [WebMethod]

        public string zam_Dodaj_Dok_i_Pozycje_naz_skrot3(string user, string g, string idurzadzenia, string konh_naz_skrot, string prod_naz_skrot, string Ilosc, string kurs, string trasa,
          string dzienYYYYMMDD, string zamid, string dokum,string IloscSzt,string drukowano, string tryb, string GrupaProd,
          string Nr_zm_prod, string magazyn, string sklep_skrot, string id_parti,string ileet)
        {
            // The token is checked under this method's own name even when it is reached through
            // one of the two forwarding overloads.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "zam_Dodaj_Dok_i_Pozycje_naz_skrot3"))
            {
                return "Błąd";
            }
            try {
                string tabela = "";
                // Table choice works as in zam_Dodaj_dok_naz_skrot: a non-empty dokum wins;
                // otherwise "KS" in kartotekakh gives dok_rw and anything else gives dok_dd.
                if (!dokum.Equals(""))
                {
                    tabela = "dok_" + dokum;
                }
                else
                {
                    // This query and the one for the route below depend on konh_naz_skrot matching
                    // the contractor's stored short name exactly.
                    string sql1 = "Select top 1 kartotekakh from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='" + zmr.ReplaceAmrykany(konh_naz_skrot) + "'";
                    string[] pol1 = { "kartotekakh" };
                    string rodzdok1 = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sql1, pol1);
                    tabela = "dok_dd";
                    if (rodzdok1.ToUpper().Equals("KS"))
                    {
                        tabela = "dok_rw";
                    }
                }
                pb1.dologuIU(user, g, idurzadzenia,"zam_Dodaj_Dok_i_Pozycje_naz_skrot3:tabl:" + tabela);

                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Dok_i_Pozycje_naz_skrot3:dzienYYYYMMDD:"+ dzienYYYYMMDD);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Dok_i_Pozycje_naz_skrot3:konh_naz_skrot:" + konh_naz_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Dok_i_Pozycje_naz_skrot3:prod_naz_skrot:" +prod_naz_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Dok_i_Pozycje_naz_skrot3:Ilosc:" + Ilosc);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Dok_i_Pozycje_naz_skrot3:kurs:" + kurs);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Dok_i_Pozycje_naz_skrot3:trasa:" + trasa);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Dok_i_Pozycje_naz_skrot3:zamid:" + zamid);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Dok_i_Pozycje_naz_skrot3:dokum:" + dokum);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Dok_i_Pozycje_naz_skrot3:IloscSzt:" + IloscSzt);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Dok_i_Pozycje_naz_skrot3:drukowano:" + drukowano);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Dok_i_Pozycje_naz_skrot3:tryb:" + tryb);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Dok_i_Pozycje_naz_skrot3:GrupaProd:" + GrupaProd);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Dok_i_Pozycje_naz_skrot3:Nr_zm_prod:" + Nr_zm_prod);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Dok_i_Pozycje_naz_skrot3:magazyn:" + magazyn);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Dok_i_Pozycje_naz_skrot3:sklep_skrot:" + sklep_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Dok_i_Pozycje_naz_skrot3:id_parti:" + id_parti);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Dok_i_Pozycje_naz_skrot3:ileet:" + ileet);

                // Parsing happens after every parameter has been logged, so a malformed day still
                // leaves a full record of the request in the log.
                DateTime data = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Dok_i_Pozycje_naz_skrot3:data:" + data.ToString());

                string prDokZam = "";
                string trGl = "";
                // prDokZam is the product-group value written to the main header, and trGl fills a
                // mode slot on it. They end up as: "" when tryb is not "1", "0" for tryb "1" with
                // a specific group, and "3" once the dok_mw branch runs.
                if (tryb.Equals("1"))
                {
                    // The group comes from the referenced order in dok_zam, not from the GrupaProd
                    // parameter. It is upper-cased before zms.SYS_IDGrProd maps it.
                    string sql1r = "Select top 1 id_grprod from dok_zam where zam_id='" + zmr.ReplaceAmrykany(zamid) + "'";
                    string[] pol1r = { "id_grprod" };
                    string gr2 = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sql1r, pol1r).ToUpper();
                    prDokZam = zms.SYS_IDGrProd(user, g, idurzadzenia, gr2);
                    trGl = "0";
                    // The comparison with "wszystkie" ignores case. Only this mapped value
                    // triggers the extra dok_mw document; any other group skips straight to the
                    // main header with trGl "0".
                    if (prDokZam.ToLower().Equals("wszystkie"))
                    {
                        // A route supplied by the caller is used as is. Only an empty trasa is
                        // looked up from the contractor's driver assignments.
                        if (trasa.Equals(""))
                        {

                            string cwar = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
                            // The column name is assembled from kurs: kurs "2" selects
                            // dz.[kier_id2]. Doubling "]" keeps a bracket inside kurs within the
                            // bracketed identifier. Rows are limited to wyjazd=0, to a negative
                            // kier_id value joined to s_trasyzam.ID_KierTr, and to the extra
                            // condition from zms.SYS_WAR_grpr built for GrupaProd. A contractor
                            // short name with no match becomes KONH_ID 0 through isnull.
                            string sqlr = string.Format(
                                @"SELECT top 1 nazwa_trasy  
                                        FROM kontrahenci_kierowcy as dz  inner join s_trasyzam as tz on  dz.[kier_id{2}]=tz.ID_KierTr
                                        where dz.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                        and dz.wyjazd=0
                                        and dz.[kier_id{2}]<0
                                        {1}
                                        ", zmr.ReplaceAmrykany(konh_naz_skrot) ,cwar, (kurs ?? "").Replace("]", "]]"), zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today, "0"));
                            string[] pol1r1 = { "nazwa_trasy" };
                            string[] pol1p = pb1.SQL_Select(user, g, idurzadzenia, sqlr, pol1r1);
                            // If the lookup yields no element, reading pol1p[0] throws inside this
                            // inner try. The error is logged and trasa stays empty, so processing
                            // continues with an empty route instead of failing the request.
                            try
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Dok_i_Pozycje_naz_skrot3:" + trasa);
                                trasa = pol1p[0];
                            }
                            catch (Exception ex1)
                            {
                                pb1.dologuBłądIU(user, g, idurzadzenia, "zam_Dodaj_Dok_i_Pozycje_naz_skrot3:Błąd:" + ex1.ToString());
                            }
                        }
                        // Set before the dok_mw document is written, so the main header below
                        // carries "3" whether or not the route lookup succeeded.
                        trGl = "3";
                        // In the dok_mw header the route name fills the contractor slot as well as
                        // the route slot. "KIEROWCY" and Nr_zm_prod are also passed. An error here
                        // returns before the main document is created.
                        string retidZwrotIdMW = zmm.wew_Dodaj_DOK_konh_naz_skrot(user, g, idurzadzenia, "DOK_MW", trasa, magazyn,
                            "", sklep_skrot, "", GrupaProd, "", "0", "", "", data, kurs, trasa,
                              drukowano.Equals("true"), "", "KIEROWCY", "", Nr_zm_prod);
                        pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Dok_i_Pozycje_naz_skrot3:idZwrotIdMW:" + retidZwrotIdMW);
                        if (retidZwrotIdMW.ToLower().Contains("błąd"))
                        {
                            return retidZwrotIdMW;
                        }
                        long zid2 = zmr.varlong(retidZwrotIdMW);
                        // The line for dok_mw uses the route in the contractor slot and passes
                        // GrupaProd, tryb, id_parti and ileet. The main document's line below
                        // leaves the group slot empty.
                        string retdp2 = zmm.wew_Dodaj_Pozycje_naz_skrot
                            (user, g, idurzadzenia, "dok_mw", retidZwrotIdMW, 
                            prod_naz_skrot, Ilosc, "", "", "", "", "", trasa, data, GrupaProd, 
                            IloscSzt, "", "", "", tryb, id_parti, "","", ileet, "", "");
                        if (retdp2.ToLower().Contains("błąd"))
                        {
                            return retdp2;
                        }
                    }
                }
                else {
                    // Outside tryb "1" the caller's GrupaProd goes to the header directly, and
                    // trGl stays empty.
                    prDokZam = GrupaProd;
                }
                // The main header is created after the optional dok_mw pair. If the dok_mw
                // document succeeded but this call fails, the dok_mw rows already written stay in
                // place, because no rollback is done here.
                string retidZwrotId = zmm.wew_Dodaj_DOK_konh_naz_skrot(user, g, idurzadzenia, tabela, konh_naz_skrot, magazyn, "", sklep_skrot, "", prDokZam, "", trGl, "", "", data, kurs, trasa,
                              drukowano.Equals("true"), zamid, "", "", Nr_zm_prod);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Dok_i_Pozycje_naz_skrot3:idZwrotId:" + retidZwrotId);
                if (retidZwrotId.ToLower().Contains("błąd"))
                {
                    return retidZwrotId;
                }
                long zid = zmr.varlong(retidZwrotId);
                // The line is tied to the header just created by its returned id string. A failure
                // returns the helper's message even though the header already exists.
                string retdp = zmm.wew_Dodaj_Pozycje_naz_skrot(user, g, idurzadzenia, tabela,
                    retidZwrotId, prod_naz_skrot,Ilosc,"", "", "", "", "",
                  konh_naz_skrot, data, "", IloscSzt, "", "", "",tryb,id_parti,"","",ileet, "", "");
                if (retdp.ToLower().Contains("błąd"))
                {
                    return retdp;
                }
                // Success is "ok"; neither header id is returned to the caller.
                return "ok";
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:zam_Dodaj_Dok_i_Pozycje_naz_skrot3:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Adds one line to an existing header whose id the caller passes as Zwrotid, for example
        /// one returned by zam_Dodaj_dok_naz_skrot. No header is created here. The table must
        /// resolve to the same one used for that header, either through dokum or through the
        /// contractor lookup.
        /// </summary>
        [WebMethod]
        public string zam_Dodaj_Pozycje_naz_skrot2(string user, string g, string idurzadzenia, string konh_naz_skrot, string prod_naz_skrot, string 
        Ilosc, string dzienYYYYMMDD, string dokum, string IloscSzt,string Zwrotid)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_naz_skrot"))
            {
                return "Błąd";
            }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_naz_skrot:dzienYYYYMMDD:" + dzienYYYYMMDD);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_naz_skrot:idZwrotId:" + Zwrotid);

                string tabela = "";
                // If dokum differs from the value used when the header was created, the line goes
                // to a different table than its header.
                if (!dokum.Equals(""))
                {
                    tabela = "dok_" + dokum;
                }
                else
                {
                    string sql1 = "Select top 1 kartotekakh from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='" +
                        zmr.ReplaceAmrykany(konh_naz_skrot) + "'";
                    string[] pol1 = { "kartotekakh" };
                    string rodzdok1 = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sql1, pol1);
                    tabela = "dok_dd";
                    if (rodzdok1.ToUpper().Equals("KS"))
                    {
                        tabela = "dok_rw";
                    }
                }
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_naz_skrot:tabl:" + tabela);
                DateTime data = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_naz_skrot:data:" + data.ToString());
                // Zwrotid is passed through unchanged as the header reference. The group, tryb and
                // batch slots are left empty.
                string retdp = zmm.wew_Dodaj_Pozycje_naz_skrot(user, g, idurzadzenia, tabela,
                    Zwrotid, prod_naz_skrot, Ilosc, "", "", "", "", "",
                  konh_naz_skrot, data, "", IloscSzt, "", "", "",
                  "", "", "", "", "", "", "");
                if (retdp.ToLower().Contains("błąd"))
                {
                    return retdp;
                }
                return "ok";
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:zam_Dodaj_Pozycje_naz_skrot:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Adds a line identified by an EAN code rather than a product short name, otherwise
        /// following zam_Dodaj_Dok_i_Pozycje_naz_skrot3: table choice, optional dok_mw document in
        /// group mode, then main header and line. On success it may return a helper result other
        /// than "ok".
        /// </summary>
        [WebMethod]
        public string zam_Dodaj_Pozycje_ean(string user, string g, string idurzadzenia, string konh_naz_skrot, string ean, string kurs, string trasa,
          string dzienYYYYMMDD, string iloscdowyd, string zamid, string dokum, string IloscSzt, string drukowano, string tryb, string GrupaProd,string trybzam)
        {
            // These log lines run before the token check, so requests with a rejected token are
            // still recorded.
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(konh_naz_skrot):" + konh_naz_skrot);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(ean):" + ean);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(kurs):" + kurs);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(trasa):" + trasa);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(dzienYYYYMMDD):" + dzienYYYYMMDD);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(iloscdowyd):" + iloscdowyd);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(zamid):" + zamid);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(dokum):" + dokum);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(IloscSzt):" + IloscSzt);
            // Unlike the other methods, this one checks the token after logging and still outside
            // the try.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean"))
            {
                return "Błąd";
            }
            try
            {
                string tabela = "";
                if (!dokum.Equals(""))
                {
                    tabela = "dok_" + dokum;
                }
                else
                {
                    string sql1 = "Select top 1 kartotekakh from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='" +
                        zmr.ReplaceAmrykany(konh_naz_skrot) + "'";
                    string[] pol1 = { "kartotekakh" };
                    string rodzdok1 = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sql1, pol1);
                    tabela = "dok_dd";
                    if (rodzdok1.ToUpper().Equals("KS"))
                    {
                        tabela = "dok_rw";
                    }
                }

                DateTime data = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

                string prDokZam = "";
                string trGl = "";

                // Group mode works as in zam_Dodaj_Dok_i_Pozycje_naz_skrot3. Here, though, an
                // empty trasa is not looked up, and the dok_mw header always uses "główny" with no
                // shop, Nr_zm_prod or magazyn parameter.
                if (tryb.Equals("1"))
                {
                    string sql1r = "Select top 1 id_grprod from dok_zam where zam_id='" + zmr.ReplaceAmrykany(zamid) + "'";
                    string[] pol1r = { "id_grprod" };
                    string gr2 = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sql1r, pol1r).ToUpper();
                    prDokZam = zms.SYS_IDGrProd(user, g, idurzadzenia, gr2);
                    trGl = "0";
                    // Case-insensitive match on the mapped order group switches on the extra
                    // dok_mw document and sets trGl to "3" for the main header.
                    if (prDokZam.ToLower().Equals("wszystkie"))
                    {
                        trGl = "3";
                        // The route again fills the contractor slot of the dok_mw header. A
                        // failure stops the request before the main document is created.
                        string retidZwrotIdMW = zmm.wew_Dodaj_DOK_konh_naz_skrot(user, g, idurzadzenia, "dok_mw", trasa, "główny",
                            "", "", "", GrupaProd, "", "0", "", "", data, kurs, trasa,
                              drukowano.Equals("true"), "", "KIEROWCY", "", "");
                        pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean:idZwrotIdMW:" + retidZwrotIdMW);
                        if (retidZwrotIdMW.ToLower().Contains("błąd"))
                        {
                            return retidZwrotIdMW;
                        }
                        long zid2 = zmr.varlong(retidZwrotIdMW);
                        // The dok_mw line is added by EAN with trasa in the contractor slot.
                        // iloscdowyd, zamid, IloscSzt, trybzam and GrupaProd are passed through.
                        string retdp2 = zmm.wew_Dodaj_Pozycje_ean
                            (user, g, idurzadzenia, "DOK_MW", retidZwrotIdMW, ean, trasa, data, iloscdowyd, zamid,
                            IloscSzt, trybzam, GrupaProd,"","");
                        if (retdp2.ToLower().Contains("błąd"))
                        {
                            return retdp2;
                        }
                        if (retdp2.Equals("wykonano"))
                        {
                            retdp2 = "ok";
                        }
                    }
                }
                else
                {
                    // Outside group mode, the caller's GrupaProd is used as the header's group
                    // value.
                    prDokZam = GrupaProd;
                }
                // "główny" is passed in the magazyn slot, as in zam_Dodaj_dok_naz_skrot. The order
                // id links the main header to zamid.
                string retidZwrotId = zmm.wew_Dodaj_DOK_konh_naz_skrot(user, g, idurzadzenia, tabela, konh_naz_skrot, "główny",
                            "", "", "", prDokZam, "", trGl, "", "", data, kurs, trasa,
                              drukowano.Equals("true"), zamid, "", "", "");
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(ZwrotId):" + retidZwrotId);
                if (retidZwrotId.ToLower().Contains("błąd"))
                {
                    return retidZwrotId;
                }
                long zid = zmr.varlong(retidZwrotId);
                // Here prDokZam, not GrupaProd, goes to the line call. In group mode that is the
                // mapped order group.
                string retdp = zmm.wew_Dodaj_Pozycje_ean
                    (user, g, idurzadzenia, tabela, retidZwrotId, ean, konh_naz_skrot, data,
                    iloscdowyd, zamid, IloscSzt,trybzam, prDokZam,"","");
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(ret):" + retdp);
                if (retdp.ToLower().Contains("błąd"))
                {
                    return retdp;
                }
                // "wykonano" from the line helper is normalised to "ok". Any other result without
                // the error marker is returned unchanged.
                if (retdp.Equals("wykonano"))
                {
                    retdp = "ok";
                }
                return retdp;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:zam_Dodaj_Pozycje_ean:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Looks up a batch by EAN and returns product id, batch id, summed production quantity,
        /// summed rejects, product short name and prod_nazwa_id, joined by "!@$!" in that order.
        /// </summary>
        [WebMethod]
        public string DajAsozEan(string user, string g, string idurzadzenia, string ean)
        {
            pb1.dologuIU(user, g, idurzadzenia, "DajAsozEan(ean):" + ean);
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "DajAsozEan"))
            {
                return "Błąd";
            }
            try
            {
                // Commas in the EAN are turned into dots before matching kodean. With duplicates,
                // the highest id_parti wins because of the descending ORDER BY with TOP 1. The
                // table name comes from pb1.Spartie().
                string sqlt1 = string.Format("SELECT top 1 id_parti,prod_id FROM " + pb1.Spartie() + " as s_partie where kodean='" + zmr.ReplaceAmrykany(ean.Replace(",", ".")) + "' order by id_parti desc");
                string[] polt1 = { "id_parti", "prod_id" };
                string[] ret1 = pb1.SQL_Select(user, g, idurzadzenia, sqlt1, polt1);

                // ret1[1] is the prod_id from the first query and goes into the WHERE clause as an
                // unquoted number. A first result shorter than two elements throws
                // IndexOutOfRangeException, and the catch turns that into "Błąd".
                string sqlt2 = string.Format("SELECT top 1 prod_naz_skrot,prod_nazwa_id FROM produkty where prod_id=" + ret1[1] + "");
                string[] polt2 = { "prod_naz_skrot", "prod_nazwa_id" };
                string[] ret2 = pb1.SQL_Select(user, g, idurzadzenia, sqlt2, polt2);

                // The sums cover only dok_pro documents whose magazyn_id is 0 and whose lines
                // belong to the batch found above.
                string sqlt3 = string.Format("SELECT top 1 sum(zddout_ilosc) as ilosc,sum(zddout_ilosc_wybraki) as wybraki FROM dok_pro_zawart as dz inner join dok_pro as d on d.ddout_id=dz.ddout_id where dz.zid_parti=" + ret1[0] + " and d.magazyn_id=0");
                string[] polt3 = { "ilosc", "wybraki" };
                string[] ret3 = pb1.SQL_Select(user, g, idurzadzenia, sqlt3, polt3);

                // Example: prod_id 7, id_parti 42, sums 10 and 1, short name X and prod_nazwa_id 3
                // give "7!@$!42!@$!10!@$!1!@$!X!@$!3". The client splits on the four-character
                // separator.
                return ret1[1] + "!@$!" + ret1[0] + "!@$!" + ret3[0] + "!@$!" + ret3[1] + "!@$!" + ret2[0] + "!@$!" + ret2[1];
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:DajAsozEan:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Returns the menu options configured for this user under NazwaAPK 'eWydawka' and the menu
        /// named by mag, joined with "#". A fixed list of three is returned when none are
        /// configured.
        /// </summary>
        [WebMethod]
        public string Wypisz_rodzaje_dokumentow(string user, string g, string idurzadzenia, string mag)
        {
            try
            {
                // The token check sits inside the try, so an exception thrown by it is also logged
                // and reported as "Błąd".
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow"))
                {
                    return "Błąd";
                }
                string ret = "";
                string[] nazwapol = { "NazwaOpcji" };
                string warunki34 = string.Format(@"
                                            select NazwaOpcji from APK_mnu as um 
                                                           inner join Uzytkownicy as u on um.uid=u.user_id 
                                                            where u.[NAZWISKO_UZYTKOWNIKA]='" + zmr.ReplaceAmrykany(user) + @"' 
                                                                and um.NazwaAPK='eWydawka' and um.NazwaMenu='" + zmr.ReplaceAmrykany(mag) + @"'
                                                                
                                                        ");
                // Rows are joined with "#" using the two "#" arguments. The fallback below relies
                // on this helper's result text to detect an empty result or a missing column.
                string wyn_s = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, warunki34, nazwapol, "#", "#");
                // Both checks are case-insensitive. A missing NazwaOpcji column and an empty
                // result both lead to the built-in list.
                if (wyn_s.ToLower().Contains("invalid column name") || wyn_s.ToLower().Contains("!pusta!"))
                {
                    // Three default options separated by "#", in the same format a configured
                    // result uses.
                    ret = "WYDANIANIE ODBIORCY/ASORTYMENT#WYDANIANIE ASORTYMENT/ODBIORCY#PRZYJĘCIE PRODUKTÓW NA MAGAZYN";
                }
                else
                {
                    ret += wyn_s;
                }

                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow:" + ret);
                return ret;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Wypisz_rodzaje_dokumentow:" + ex.ToString());
                return "Błąd";
            }
        }

    }
}
