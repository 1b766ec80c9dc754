/*
 * Adds order lines, opens stocktaking documents and opens return documents in the database reached
 * through pb1, for calls that carry a user, a token g and a device id. Each web method checks the
 * token, writes progress to pb1's log, builds SQL text with string.Format and runs it through
 * pb1's select and execute helpers. Each method returns a plain string: a record id, a status text
 * or an error text. Text values are passed through zmr.ReplaceAmrykany before they reach the SQL.
 * Numbers, column suffixes and table names go through the private Sql* helpers at the end, which
 * throw FormatException on bad input. The helper objects in the fields are created per service
 * instance and shared by all methods.
 */
using System.Net.Mail;
using System.Web.Services;
namespace welrotix
{
    using System;
    using System.Web.Services;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Net.Mail;

    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public partial class ws_esklepy : System.Web.Services.WebService
    {
        /// <summary>
        /// Database helper used by every method for token checks, logging, selects and statements;
        /// its NIP property switches on the client-specific rules in the order and return methods.
        /// </summary>
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "esklepy");
        Proste zmr = new Proste();
        getID zmi = new getID();
        ws_sys_procs zms = new ws_sys_procs();
        ws_emag_procs zmm = new ws_emag_procs();

        // Produkty na sklepie: ta sama odpowiedź co w aplikacji odbiorcy (ws_eodbiorca).
        private string Wypisz_Produkty_skrot_na_sklepie_odp(string user, string g, string idurzadzenia, string sklep_skrot, string prod_skrot)
        {
            // A new ws_eodbiorca is created on each call, and its answer is returned unchanged.
            return new ws_eodbiorca().Wypisz_Produkty_skrot_na_sklepie_odp(user, g, idurzadzenia, sklep_skrot, prod_skrot);
        }

        #region zamówienia
        /// <summary>
        /// Dodaje zamówienie : (dodaj,popraw,wyczyść}
        /// </summary>
        [WebMethod]

        public string mk_Dodaj_zam_pozycje(string user, string g, string idurzadzenia
            , string zamid, string prod_skrot, string ilosc, string opis, string sklep_skrot, string odbiorca, string trybppd,string kurs)
        {
            // Commas become dots so that SqlLiczba's invariant parse reads "2,5" as 2.5. Later
            // checks compare against the exact text "0", so only "0" counts as a zero quantity,
            // not "0.0".
            ilosc = ilosc.Replace(",", ".");
            // This first token check passes the method name. A failed check returns before any
            // database work.
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje") == false)
            { return "mk_Dodaj_zam_pozycje-Błąd(1):"; }
            // Cut-off rules for the order date apply only when pb1.NIP equals one of these two
            // values. Other clients skip straight to the main block.
            if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
            {
                // zamid is parsed by SqlLiczbaCalkowita before the try below, so a non-integer
                // zamid raises FormatException out of this method rather than returning an error
                // text.
                string sqlt = string.Format(
                    @"Select top 1 data,id_grprod FROM [dok_zam] where zam_id={0}"
                    , SqlLiczbaCalkowita(zamid));
                string[] sqla = { "data", "id_grprod" };
                string[] sqlb = pb1.SQL_Select(user, g, idurzadzenia, sqlt, sqla);
                DateTime dataz;
                String pardaz = sqlb[0];
                string idgrupyproduk;
                try
                {
                    // The first ten characters of the returned date text must be in yyyy-MM-dd
                    // form. A shorter or differently shaped value fails here and is returned as a
                    // read-date error that includes the raw text.
                    pardaz = pardaz.Substring(0, 10);
                    dataz = DateTime.ParseExact(pardaz, "yyyy-MM-dd",
                                               CultureInfo.InvariantCulture);
                    idgrupyproduk = sqlb[1];
                    pb1.dologuIU(user, g, idurzadzenia, "data:" + dataz.ToString());
                }
                catch (Exception ee6)
                {
                    return "Dodaj_zam_pozycje-Błąd odczytu daty:" + pardaz + ":" + ee6.ToString();
                }
                // Days that zmr.dzieńTyg reports as "so" have a 10:00 cut-off. Every other day
                // uses the group-based cut-offs below.
                if (zmr.dzieńTyg(dataz).Equals("so"))
                {
                    // ParseExact gives a midnight time, so these comparisons are by date only.
                    // Orders dated today or tomorrow are always refused, and orders two days ahead
                    // are limited by the hour.
                    if (dataz < DateTime.Today.Date.AddDays(2.0))
                    {
                        return "Zakaz wprowadzania zamówień na dzień:" + dataz.ToString();
                    }
                    if (dataz == DateTime.Today.Date.AddDays(2.0))
                    {
                        // For example, an order for the day after tomorrow entered at 9:59 passes,
                        // while one entered at 10:00 is refused.
                        if (DateTime.Now.Hour >= 10)
                        { return "Zakaz wprowadzania zamówień na dzień:" + dataz.ToString() + ", po 10."; }
                    }
                }
                else
                {
                    if (dataz < DateTime.Today.Date.AddDays(2.0))
                    {
                        return "Zakaz wprowadzania zamówień na dzień:" + dataz.ToString();
                    }
                    if (dataz == DateTime.Today.Date.AddDays(2.0))
                    {
                        // Production group "10" may still order for two days ahead until 20:00,
                        // and all other groups only until 17:00. For example, at 18:30 a group
                        // "10" order passes and a group "12" order is refused.
                        if (idgrupyproduk.Equals("10"))
                        {
                            if (DateTime.Now.Hour >= 20)
                            {
                                return "Zakaz wprowadzania zamówień na dzień:" + dataz.ToString() + ", po 20.";
                            }
                        }
                        else
                        {
                            if (DateTime.Now.Hour >= 17)
                            {
                                return "Zakaz wprowadzania zamówień na dzień:" + dataz.ToString() + ", po 17.";
                            }
                        }
                    }
                }
            }
            try
            {
                // This second token check runs without a method name. Its failure text differs
                // from the first check by its prefix.
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false)
                { return "Dodaj_zam_pozycje-Błąd(1):"; }
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zam_pozycje");
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zam_pozycje:zamid:" + zamid);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zam_pozycje:prod_skrot:" + prod_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zam_pozycje:ilosc:" + ilosc);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zam_pozycje:opis:" + opis);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zam_pozycje:sklep_skrot:" + sklep_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zam_pozycje:odbiorca:" + odbiorca);
                // zmi.Wielkosc_opak must answer exactly "OK" for this product and quantity. Any
                // other answer is returned to the caller behind "Błąd:".
                string wwyn = zmi.Wielkosc_opak(user, g, idurzadzenia, pb1, prod_skrot, ilosc);
                if (!wwyn.Equals("OK")) { return "Błąd:" + wwyn; }
                // The shop short name is resolved to a system user id. That id is written as
                // login_id in usunieto and as zlogin_id on order lines.
                string sql_userid = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));// klient == użytkownik systemu
                string pid = "0";
                string poz = "";
                // When no product has this short name, or the read fails, pid stays "0". Every
                // later statement then targets prod_id=0.
                string sqlt = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_naz_skrot='{0}'"
                        , zmr.ReplaceAmrykany(prod_skrot));
                string[] sqla = { "prod_id" };
                string[] sqlb = pb1.SQL_Select(user, g, idurzadzenia, sqlt, sqla);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "pid:" + sqlb[0]);
                    pid = sqlb[0];
                }
                catch
                {
                    pid = "0";
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu pid");
                }
                string poprawiano_id = "0";
                // Up to four passes make sure a usunieto row exists for this order, user and
                // device. A pass that finds an id greater than zero stops the loop. Otherwise the
                // pass inserts a 'popraw' row and the next pass reads it back. Typically pass one
                // inserts and pass two finds the new id. A failing read or insert is logged, and
                // poprawiano_id keeps its last value.
                int i, ile = 4;
                for (i = 0; i < ile; i++)
                {
                    try
                    {
                        string sqlt1 = string.Format(@"SELECT top 1 poprawiano_id FROM [usunieto] where id_dokumentu={0} and rodzaj='zamowienia' and login_id={1} and kto_usunol='{2}' and komp='ANDR:'+'{3}' order by poprawiano_id desc"
                        , SqlLiczbaCalkowita(zamid), sql_userid, zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia));
                        string[] sqla1 = { "poprawiano_id" };
                        string[] sqlb1 = pb1.SQL_Select(user, g, idurzadzenia, sqlt1, sqla1);
                        poprawiano_id = sqlb1[0];
                        pb1.dologuIU(user, g, idurzadzenia, "poprawiano_id:" + poprawiano_id);
                        if (zmr.varlong(poprawiano_id) > 0)
                        {
                            break;
                        }
                        //nie ma dodawanego - wpisujemy
                        string wpu = string.Format(@"Insert into usunieto (
                                rodzaj,id_dokumentu,id_kontrahenta,data_dokumentu,data_usuniecia,operacja,login_id,kto_usunol,komp,ip
                                ) select top 1 'zamowienia',zam_id,konh_id,data,getdate(),'popraw',{0},'{2}','ANDR:'+'{3}',''
                                from dok_zam where zam_id={1}"
                                , sql_userid, SqlLiczbaCalkowita(zamid)
                                , zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia));
                        pb1.WykonajIIN(user, g, idurzadzenia, wpu);
                    }
                    catch (Exception ez)
                    { pb1.dologuIU(user, g, idurzadzenia, "Błąd ododania usunieto:" + ez.ToString()); }
                }
                // The first existing line for this order and product supplies countt and id_poz.
                // On any read error, countt falls back to "0" and poz to "-1", which sends control
                // to the insert branch.
                string countt = "0";
                try
                {
                    string sqlt2 = string.Format(@"SELECT top 1 countt,id_poz FROM [dok_zam_zawart] where zam_id={0} and prod_id={1}"
                    , SqlLiczbaCalkowita(zamid), pid);
                    string[] sqla2 = { "countt", "id_poz" };
                    string[] sqlb2 = pb1.SQL_Select(user, g, idurzadzenia, sqlt2, sqla2);
                    countt = sqlb2[0];
                    poz = sqlb2[1];
                    pb1.dologuIU(user, g, idurzadzenia, "countt:" + countt);
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + poz);
                }
                catch (Exception ez)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje(countt):" + ez.ToString());
                    countt = "0";
                    poz = "-1";
                }
                pb1.dologuIU(user, g, idurzadzenia, "0countt:" + countt);
                pb1.dologuIU(user, g, idurzadzenia, "0countt:" + trybppd);
                Boolean licCzep = false;
                // For this one NIP, the update adds the quantity to the stored value instead of
                // replacing it.
                if (pb1.NIP.Equals("5751893745"))
                {
                    licCzep = true;
                }
                // The update branch runs only when a line for the product already exists and
                // trybppd is not "Dodaj". With "Dodaj", the else branch inserts another line even
                // if the product is already on the order.
                if (!countt.Equals("0") && !countt.Equals("") && !trybppd.Equals("Dodaj"))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "1countt:" + countt);
                    string sqlt1 = "";
                    if (licCzep)
                    {
                        // kurs picks the quantity column; for example, kurs "3" updates [ilosc3].
                        // SqlSufiksKolumny accepts only digits, so an empty kurs targets [ilosc].
                        // Format argument {2} is not used in the text.
                        sqlt1 = string.Format(@"update t set 
                        [ilosc{7}]=[ilosc{7}]+{0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where zam_id={3} and prod_id={4} and countt={5}"
                        , SqlLiczba(ilosc.Replace(", ", "."))
                        , 1, "", SqlLiczbaCalkowita(zamid)
                        , pid, countt, sql_userid, SqlSufiksKolumny(kurs));
                    }
                    else
                    {
                        sqlt1 = string.Format(@"update t set 
                        [ilosc{7}]={0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where zam_id={3} and prod_id={4} and countt={5}"
                        , SqlLiczba(ilosc.Replace(", ", "."))
                        , 1, "", SqlLiczbaCalkowita(zamid)
                        , pid, countt, sql_userid, SqlSufiksKolumny(kurs));
                    }
                    pb1.WykonajUPD(user, g, idurzadzenia, sqlt1);        //zmiana na UPD => poprawki
                    // A snapshot of the updated line, linked to poprawiano_id, is written to
                    // usunieto_zawart after the update. It uses the same kurs column for
                    // zddout_ilosc.
                    if (!poprawiano_id.Equals(""))
                    {
                        string wpu2 = string.Format(@"Insert into usunieto_zawart (
                        ddout_ID,poprawiano_id,id_poz                   
                        ,[zddout_ilosc]
                        ,prod_id
                        ,[ilosc_wds]
                        ) select top 1 
                        zam_id,{0},id_poz
                        ,ilosc{4}
                        ,prod_id
                        ,ilosc_wds
                        from dok_zam_zawart as t where zam_id={1} and prod_id={2} and countt={3}"
                                , poprawiano_id
                                , SqlLiczbaCalkowita(zamid), pid, countt, SqlSufiksKolumny(kurs));
                        pb1.WykonajIIN(user, g, idurzadzenia, wpu2);
                    }
                    // A quantity of "0" deletes every line of the order whose nine quantity
                    // columns are all zero, not just the line for this product.
                    if (ilosc.Equals("0"))
                    {
                        sqlt1 = string.Format(@"delete from dok_zam_zawart where zam_id={0} and ilosc1=0 and ilosc2=0 and ilosc3=0 and ilosc4=0 and ilosc5=0 and ilosc6=0 and ilosc7=0 and ilosc8=0 and ilosc9=0"
                        , SqlLiczbaCalkowita(zamid));
                        pb1.WykonajDEL(user, g, idurzadzenia, sqlt1);
                    }
                    // A non-empty odbiorca adds a comment row tied to the matched line by zam_id,
                    // prod_id and countt.
                    if (!odbiorca.Equals(""))
                    {
                        string wpu2 = string.Format(@"Insert into dok_zam_komentarze (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                            select top 1 
                            zam_id,prod_id,id_poz,0
                            ,'{0}'
                            from dok_zam_zawart as t where zam_id={1} and prod_id={2} and countt={3}"
                                , zmr.ReplaceAmrykany(odbiorca)
                                , SqlLiczbaCalkowita(zamid), pid, countt);
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zam_pozycje:odb:" + wpu2);
                        pb1.WykonajIIN(user, g, idurzadzenia, wpu2);
                    }
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "2countt:" + countt);
                    try
                    {
                        // The new position number is the highest id_poz on the order plus one; for
                        // example, a highest value of 7 gives 8. An order with no lines, or a read
                        // or conversion error, gives "1".
                        string sqlt1 = string.Format(@"SELECT top 1 id_poz FROM [dok_zam_zawart] where zam_id={0} order by id_poz desc"
                        , SqlLiczbaCalkowita(zamid));
                        string[] sqla1 = { "id_poz" };
                        string[] sqlb1 = pb1.SQL_Select(user, g, idurzadzenia, sqlt1, sqla1);
                        pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + sqlb1[0]);
                        poz = sqlb1[0];
                        try
                        {
                            poz = (zmr.varlong(poz) + 1).ToString();
                        }
                        catch { poz = "1"; }

                    }
                    catch
                    {
                        poz = "1";
                    }
                    // The insert selects from produkty by prod_id, so nothing is inserted when no
                    // product has that id, for example when pid fell back to "0".
                    if (!ilosc.Equals("0"))
                    {
                        string wpu = string.Format(@"Insert into dok_zam_zawart (
                        zam_id,[id_poz]
                        ,[ilosc{6}]
                        ,prod_id
                        ,[ilosc_wds]
                        ,zlogin_id
                        ) select top 1 
                        {0},{1}
                        ,{2}
                        ,{3}
                        ,{4}
                        ,{5}
                        from produkty where prod_id={3}"
                            , SqlLiczbaCalkowita(zamid)
                            , poz
                            , SqlLiczba(ilosc.Replace(",", "."))
                            , pid, 1, sql_userid, SqlSufiksKolumny(kurs));
                        pb1.WykonajIIN(user, g, idurzadzenia, wpu);
                    }
                    // This history row is written even when the quantity is "0" and no line was
                    // inserted. Argument order puts zamid in {0}, poz in {1} and poprawiano_id in
                    // {5}.
                    string wpu1 = string.Format(@"Insert into usunieto_zawart (
                    ddout_ID,poprawiano_id,id_poz                   
                    ,[zddout_ilosc]
                    ,prod_id
                    ,[ilosc_wds]
                    ) select top 1 
                       {0},{5},{1}
                    ,{2}
                    ,{3}
                    ,{4}
                    from produkty where prod_id={3}"
                    , SqlLiczbaCalkowita(zamid)
                    , poz, SqlLiczba(ilosc.Replace(",", "."))
                    , pid, 1, poprawiano_id
                        );
                    pb1.WykonajIIN(user, g, idurzadzenia, wpu1);
                    // Here the comment row is matched by the new id_poz rather than by countt,
                    // because the new line's countt was never read.
                    if (!odbiorca.Equals(""))
                    {
                        string wpu2 = string.Format(@"Insert into dok_zam_komentarze (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                            select top 1 
                            zam_id,prod_id,id_poz,0
                            ,'{0}'
                            from dok_zam_zawart as t where zam_id={1} and prod_id={2} and id_poz={3}"
                                , zmr.ReplaceAmrykany(odbiorca)
                                , SqlLiczbaCalkowita(zamid), pid, poz);
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zam_pozycje:odb:" + wpu2);
                        pb1.WykonajIIN(user, g, idurzadzenia, wpu2);
                    }
                }
                // Success returns the order id behind a fixed prefix. Every caught failure instead
                // returns the error text behind "Błąd(2)".
                return "Dodaj_zam_pozycje:" + zamid;
            }
            catch (Exception ez)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje:" + ez.ToString());
                return "Dodaj_zam_pozycje-Błąd(2):" + ez.ToString();
            }
        }
        #endregion zamówienia

        #region Inwentaryzacja
        /// <summary>
        /// Dodaje nowy dokument inwentaryzacja
        /// </summary>
        [WebMethod]

        public string mk_Dodaj_inw(string user, string g, string idurzadzenia
            , string Tablica, string kon_naz_skrot, string Magazyn, string Sklep, string GrupaProd)
        {
            // A failed token check returns the bare text "Błąd", as do all caught errors in this
            // method.
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_inw") == false)
            { return "Błąd"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_inw:" + kon_naz_skrot);
                string sqlt = "";
                // A document already issued today for the same warehouse, production group and
                // shop is looked up first. Warehouse, group and shop are resolved by name, and a
                // missing one becomes id 0. The date condition on D.ddout_data_wyst comes from
                // zmr.Dat.
                sqlt = string.Format(@"SELECT top 1 DDOUT_ID FROM {0}  as d
                        where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                        and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                        and   id_sklepu = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                        and {4}
                        ", SqlNazwaTabeli(Tablica), zmr.ReplaceAmrykany(Magazyn)
                        , zmr.ReplaceAmrykany(GrupaProd)
                        , zmr.ReplaceAmrykany(kon_naz_skrot)
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today, "D.ddout_data_wyst"
                            , DateTime.Today));
                string[] sqla = { "DDOUT_ID" };
                string[] sqlb = pb1.SQL_Select(user, g, idurzadzenia, sqlt, sqla);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + sqlb[0]);
                    // An existing id is returned as is, so repeated calls on the same day reuse
                    // one document. An empty first value means none exists.
                    if (!sqlb[0].Equals("")) { return sqlb[0]; }
                }
                catch (Exception ez)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + ez.ToString());
                }
                // Number fields for the new document come from zmi, keyed by table, shop short
                // name, warehouse, group and Sklep. The same arguments produce both num_ndok and
                // DDOUT_NUMER.
                string num_ndok = zmi.Get_Sql_numndok(user, g, idurzadzenia
                        , Tablica, kon_naz_skrot, Magazyn, GrupaProd, Sklep, "", "0", zmi.typnum(), "", "");
                string DDOUT_NUMER = zmi.Get_Sql_numerstr(user, g, idurzadzenia
                , Tablica, kon_naz_skrot, Magazyn, GrupaProd, Sklep, "", "0", zmi.typnum(), "", "");
                string RodzDok = zmi.Get_Sql_rodzdok(Tablica);
                pb1.dologuIU(user, g, idurzadzenia, Magazyn);
                string sqlu = "";
                // Only format arguments 0, 3, 4, 5, 7, 9, 10 and 11 appear in the text. STATUS_ID
                // is written as '1', and both dates are the server's getdate().
                sqlu = string.Format(@"
                                Insert into {3}(DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,id_sklepu,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,RodzDok,id_grprod) 
                                Values(
                                getdate()
                                ,getdate()
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,'{5}'
                                ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                ,{4}
                                ,{9}
                                ,{10}
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{11}'), 0)
                                )"
                        , zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString()
                        , SqlNazwaTabeli(Tablica), DDOUT_NUMER, "1", "", zmr.ReplaceAmrykany(Magazyn), user, num_ndok,RodzDok, zmr.ReplaceAmrykany(GrupaProd));
                // WykonajIIN_pusta reports success with the text "wykonano". Any other answer is
                // passed back to the caller unchanged.
                string wyn4 = pb1.WykonajIIN_pusta(user, g, idurzadzenia, sqlu);
                if (wyn4.Equals("wykonano"))
                {
                    // The new id is read back as the highest DDOUT_ID for this shop in the table.
                    // That id is then returned as the method result.
                    sqlt = string.Format(@"SELECT top 1 DDOUT_ID FROM {0} where id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{1}'),0) order by DDOUT_ID desc"
                        , SqlNazwaTabeli(Tablica), zmr.ReplaceAmrykany(kon_naz_skrot));
                    string[] sqla2 = { "DDOUT_ID" };
                    string[] sqlb2 = pb1.SQL_Select(user, g, idurzadzenia, sqlt, sqla2);
                    try
                    {
                        string wyn5 = sqlb2[0];
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaj_inw:" + wyn5);
                        return wyn5;
                    }
                    catch (Exception ez)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + ez.ToString());
                        return "Błąd";
                    }
                }
                else { return wyn4; }
            }
            catch (Exception ez)
            { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_inw:" + ez.ToString()); return "Błąd"; }
        }
        #endregion Inwentaryzacja

        #region Zwrot

        /// <summary>
        /// Dodaje nowy dokument Zwrot
        /// </summary>
        [WebMethod]

        public string mk_Dodaj_zwr(string user, string g, string idurzadzenia
            , string Tablica, string kon_naz_skrot, string Magazyn, string Sklep, string GrupaProd, string BrakiNadwyzki)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zwr") == false)
            { return "Błąd"; }
            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zwr:" + kon_naz_skrot);
            try
            { 
                string sqlt = "";
                string tna = "";
                string where3 = "";
                string devnum1 = "";
                // An empty BrakiNadwyzki marks a plain return with "Z", and any other value marks
                // it with "B". The marker is stored in numer_dok_wis and used to tell the two
                // kinds apart.
                if (BrakiNadwyzki.Equals(""))
                { tna = "Z"; }
                else { tna = "B"; }
                // devnum1 is always empty at this point, so the first branch is taken.
                if (devnum1.Equals("") || devnum1.Equals("0"))
                {
                    where3 = " and substring(numer_dok_wis,1,1) = '" + tna + "'";//"Z" inne tu nas nie interesują.
                }
                else
                {
                    tna += devnum1;
                    where3 = " and numer_dok_wis = '" + tna + "'";//"Z" inne tu nas nie interesują.
                }
                // where3 is reassigned here, so the filter in effect is an exact match of
                // numer_dok_wis to "Z" or "B".
                where3 = " and numer_dok_wis = '" + tna + "'";//"Z" inne tu nas nie interesują.
                // Either branch looks for a document issued today for the same warehouse,
                // production group and counterparty (konh_id), filtered by where3. The date
                // condition on t.ddout_data_wyst comes from zmr.Dat.
                if (BrakiNadwyzki.Equals(""))
                {
                    sqlt = string.Format(@"SELECT top 1 DDOUT_ID FROM {0}  as t
                        where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                        and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                        and   konh_id   = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                        and   {4}
                        {5}
                        ", SqlNazwaTabeli(Tablica), zmr.ReplaceAmrykany(Magazyn)
                        , zmr.ReplaceAmrykany(GrupaProd)
                        , zmr.ReplaceAmrykany(kon_naz_skrot)
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today, "t.ddout_data_wyst"
                            , DateTime.Today), where3);
                }
                else
                {
                    sqlt = @"SELECT top 1 DDOUT_ID FROM {0}  as t 
                        where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                        and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                        and   konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                        and   {4}
                        {5}
                        ";
                     sqlt = string.Format(sqlt, SqlNazwaTabeli(Tablica)
                         , zmr.ReplaceAmrykany(Magazyn)
                         , zmr.ReplaceAmrykany(GrupaProd)
                         , zmr.ReplaceAmrykany(kon_naz_skrot)
                         , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(0.0), "t.ddout_data_wyst", DateTime.Today.AddDays(0.0)),
                         where3);
                }
                string[] sqla = { "DDOUT_ID" };
                string[] sqlb = pb1.SQL_Select(user, g, idurzadzenia, sqlt, sqla);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zwr:jest już dokument:" + sqlb[0]);
                    // A non-empty id means today's matching return already exists, and it is
                    // returned instead of creating a new one.
                    if (!sqlb[0].Equals("")) { return sqlb[0]; }
                }
                catch (Exception ez)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zwr:Błąd odczytu numeru dodanego dokumentu (1029a):" + ez.ToString());
                }
                pb1.dologuIU(user, g, idurzadzenia, Magazyn);
                string devnum = "1";
                // STATUS_ID is "0" for the two NIP values that also have order cut-offs, and "1"
                // for everyone else.
                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                { devnum = "0"; }
                // Unlike mk_Dodaj_inw, the table, shop, warehouse and group texts are passed
                // through ReplaceAmrykany before numbering.
                string num_ndok = zmi.Get_Sql_numndok(user, g, idurzadzenia, zmr.ReplaceAmrykany(Tablica)
                        , zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(Magazyn)
                        , zmr.ReplaceAmrykany(GrupaProd), Sklep, "", "0", zmi.typnum(), "", "");
                string DDOUT_NUMER = zmi.Get_Sql_numerstr(user, g, idurzadzenia
                    , zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(Magazyn)
                , zmr.ReplaceAmrykany(GrupaProd), Sklep, "", "0", zmi.typnum(), "", "");
                string RodzDok = zmi.Get_Sql_rodzdok(Tablica);
                string sqlu = "";
                // FAKOUT_WYST stores the caller's user name, which the read-back below relies on.
                // numer_dok_wis stores the "Z" or "B" marker.
                sqlu = string.Format(@"
                            Insert into {3}(DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST,id_grprod,RodzDok,numer_dok_wis) 
                            Values(
                            getdate()
                            ,getdate()
                            ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            ,'{5}'
                            ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                            ,{10}
                            ,{9}
                            ,'{8}'
                            ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{12}'), 0)
                            ,{11}
                            ,'{13}'
                            )"
                        , zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString()
                        , SqlNazwaTabeli(Tablica)
                        , "", devnum
                        , "", zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user), num_ndok,DDOUT_NUMER,RodzDok, zmr.ReplaceAmrykany(GrupaProd), tna);
                string wyn4 = pb1.WykonajIIN_pusta(user, g, idurzadzenia, sqlu);
                if (wyn4.Equals("wykonano"))
                {
                    string wyn5 = "";
                    // Up to ten reads fetch the highest DDOUT_ID written by this user, stopping at
                    // the first non-empty one. If every read fails, the last error text is
                    // returned in place of an id.
                    for (int z5=0;z5<10;z5++)
                    {
                        sqlt = string.Format(@"SELECT top 1 DDOUT_ID FROM {0} where FAKOUT_WYST='{1}' order by DDOUT_ID desc"
                            , SqlNazwaTabeli(Tablica), zmr.ReplaceAmrykany(user));
                        string[] sqla2 = { "DDOUT_ID" };
                        string[] sqlb2 = pb1.SQL_Select(user, g, idurzadzenia, sqlt, sqla2);
                        try
                        {
                            wyn5 = sqlb2[0];
                            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zwr:("+z5+")" + wyn5);
                            if (!wyn5.Equals(""))
                            { break; }
                        }
                        catch (Exception ez)
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zwr:Błąd odczytu numeru dodanego dokumentu (1029a):(" + z5 +")"+ ez.ToString());
                            wyn5 = "Dodaj_zwr:Błąd:"+ez.ToString();
                        }
                    }
                    return wyn5;
                }
                else
                {
                    // An empty answer from the insert is reported as "Dodaj_zwr:Brak informacji".
                    // Any other non-success text is returned unchanged.
                    if (wyn4.Equals("")) { return "Dodaj_zwr:Brak informacji"; }
                    return wyn4; 
                }
            }
            catch (Exception ez)
            { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zwr:" + ez.ToString()); return "Błąd"; }
        }
        #endregion Zwrot

        /// <summary>
        /// Trims the text, parses it as a signed integer with invariant culture and prints it back,
        /// so only digits and a sign reach the SQL. For example, " 0042 " gives "42". Null or empty
        /// text and "4.2" throw FormatException, and values beyond the long range throw
        /// OverflowException.
        /// </summary>
        private static string SqlLiczbaCalkowita(string wartosc)
        {
            return long.Parse((wartosc ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture)
                .ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses with NumberStyles.Number under invariant culture, where a comma is a thousands
        /// separator. Unconverted "2,5" would therefore parse as 25, which is why callers swap
        /// commas for dots first. "2.50" is printed back as "2.50", and text that is not a number
        /// throws.
        /// </summary>
        private static string SqlLiczba(string wartosc)
        {
            return decimal.Parse((wartosc ?? "").Trim(), NumberStyles.Number, CultureInfo.InvariantCulture)
                .ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Accepts only ASCII digits, so the result can be appended to a column name; "3" gives
        /// "3". Null or empty text returns "" (bare column name), and "3a" throws FormatException.
        /// </summary>
        private static string SqlSufiksKolumny(string wartosc)
        {
            string s = wartosc ?? "";
            foreach (char c in s)
            {
                if (c < '0' || c > '9')
                { throw new FormatException("Niepoprawny numer kolumny: " + s); }
            }
            return s;
        }

        /// <summary>
        /// Wraps the name in square brackets and doubles any closing bracket inside it. For
        /// example, "a]b" becomes "[a]]b]", and null becomes "[]".
        /// </summary>
        private static string SqlNazwaTabeli(string nazwa)
        {
            return "[" + (nazwa ?? "").Replace("]", "]]") + "]";
        }
    }
}
