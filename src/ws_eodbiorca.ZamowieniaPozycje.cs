/*
 * Web methods a device client calls to work with orders and documents, each returning a plain
 * string that is either a result, the marker "!pusta!" for an empty answer, or an error text.
 * mk_Dodaj_zam_pozycje and mk_Dodaj_zam_pozycje_pkod look up a product id by short name or by code
 * and hand over to mk_Dodaj_zam_pozycje_pid. That method validates the input, may apply date and
 * hour cutoffs, and makes sure a correction header exists in usunieto. It then updates or inserts
 * a line in dok_zam_zawart and records the change in usunieto_zawart and, optionally,
 * dok_zam_komentarze. mk_czy_mozna_modyfikowac_inwetarzycaje is a read-only check, and
 * mk_Dodaj_inw finds or creates today's document in a chosen table. Every web method first
 * requires dokdok to be non-empty and, except the two lookup wrappers, passes a pb1.IsTokenOkIU
 * check before touching the database.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Web;
using System.Web.Configuration;
using System.Web.Script.Serialization;
using System.Web.Services;
using System.Xml.Serialization;

namespace welrotix
{
    public partial class ws_eodbiorca : System.Web.Services.WebService
    {
        /// <summary>
        /// Answers whether at least one active product still qualifies for the shop on a target
        /// date, but only when pb1.NIP matches one fixed value. The query yields the "jest" field
        /// when such a product exists, and the text from SQL_SelectStr_pusta is returned unchanged.
        /// </summary>
        [WebMethod]
        public string mk_czy_mozna_modyfikowac_inwetarzycaje(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb)
        {
            // When dokdok is empty, nothing is queried; the call is logged and "Brak init" is
            // returned, the same guard used by every web method here.
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            string dst = "Błąd";
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_czy_mozna_modyfikowac_inwetarzycaje") == false)
                    return "Błąd";
                string wyn = "";
                dst = "";
                if (pb1.NIP.Equals("6412035347"))
                {
                    int ind = 0;
                    // dni is a day offset from today, so "0" targets today and "3" targets three
                    // days ahead; every date passed to zmr.Dat below is derived from this offset.
                    ind = zmr.varlong(dni);

                    // The product-group filter is built for the dz. alias and rewritten to p.
                    // further down, because it is appended to the outer query over produkty, not
                    // to the order subquery.
                    string cond = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                    string cond2 = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));
                    // A product qualifies only when prod_on and act_sale are non-zero and two
                    // subqueries both come back null. The first is an order line for this shop
                    // matching the target-date condition {1}. The second is a removal record on
                    // that date by this login id, user and "ANDR:"-prefixed device. Shop names
                    // resolve to konh_id with isnull fallback 0.
                    wyn = String.Format(@"SELECT 
                        top 1 1 as jest
                        from produkty as p where 1=1
                            and prod_on <> 0 and act_sale <> 0
                            and (select top 1 1   from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id = dz.zam_id
                                    where dzz.prod_id = p.prod_id
                                        and dz.konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                                        and {1}
                                        {4}
                                        ) is null 
                            and
                                (SELECT top 1 1 FROM [usunieto] inner join usunieto_zawart on usunieto.poprawiano_id=usunieto_zawart.poprawiano_id where 
                                rodzaj='zamowienia' and login_id={6}  and kto_usunol='{7}' and komp='ANDR:'+'{8}' and usunieto_zawart.prod_id=p.prod_id and {5}
                                and usunieto.id_KONTRAHENTA = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'),0) 
                                ) is null", zmr.ReplaceAmrykany(sklep_skrot)
                                , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(ind), "Dz.DATA", DateTime.Today.AddDays(ind))
                                , zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(ind), "0")
                                , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(ind - 7), "Dz.DATA", DateTime.Today.AddDays(ind - 7))
                                , ""
                                , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(ind), "usunieto.DATA_DOKUMENTU", DateTime.Today.AddDays(ind))
                                , cond2
                                , zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia)
                                );
                    // The group filter is appended after the closing "is null" clause, so it
                    // restricts the outer produkty rows.
                    wyn += cond.Replace("dz.", "p.");
                    wyn += String.Format(@"
                        order by p.prod_numer_id");
                    string[] fields = { "jest" };
                    // The single "jest" field is read with "#" and "!@$!" as the separator
                    // arguments, and whatever text comes back becomes the method's reply.
                    dst = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, wyn, fields, "#", "!@$!");
                }
                else
                {
                    // For every other NIP value no query runs and the empty marker is returned.
                    dst = "!pusta!";
                }
            }
            catch (Exception ee)
            {
                // The full exception text goes only to the log; the caller receives just "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_czy_mozna_modyfikowac_inwetarzycaje:" + ee.ToString());
                dst = "Błąd";
            }
            return dst;
        }


        /// <summary>
        /// Resolves the product by prod_kod, accepting only a non-empty code with DOZAM non-zero,
        /// and then delegates the whole add or update to mk_Dodaj_zam_pozycje_pid.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_pozycje_pkod(string user, string g, string idurzadzenia, string zamid, string prod_kod, string ilosc, string opis, string sklep_skrot, string odbiorca, string trybppd, string kurs)
        {
            // Comma decimals are turned into points, so "2,5" becomes "2.5" before JestIloscia in
            // the callee parses it with the invariant culture.
            ilosc = ilosc.Replace(",", ".");
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje_pkod:prod_kod:" + prod_kod);
            string pid = "0";
            string str = @"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_kod='{0}' AND DOZAM<>0";
            string wyn = String.Format(@str, zmr.ReplaceAmrykany(prod_kod));
            string[] fields = { "prod_id" };
            // When no row matches, the returned array is indexed below inside try, and the catch
            // turns the failure into pid "0".
            string[] pids = pb1.SQL_Select(user, g, idurzadzenia, wyn, fields);
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + pids[0]);
                pid = pids[0];
            }
            catch
            {
                pid = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu pid");
            }
            // Both "0" and an empty id mean the product was not found, and the reply echoes the
            // code that was searched for.
            if (pid.Equals("0") || pid.Equals(""))
            {
                return "Brak ASORTYMENTU :" + prod_kod;
            }
            string wynik = mk_Dodaj_zam_pozycje_pid(user, g, idurzadzenia, zamid, pid, ilosc, opis, sklep_skrot, odbiorca, trybppd, kurs);
            // An empty reply from the callee is replaced with "!pusta!" so the client never
            // receives an empty string.
            if (wynik.Equals(""))
            {
                wynik = "!pusta!";
            }
            return wynik;
        }

        /// <summary>
        /// Same flow as mk_Dodaj_zam_pozycje_pkod, but matches on the non-empty prod_naz_skrot and
        /// does not require DOZAM.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_pozycje(string user, string g, string idurzadzenia, string zamid, string prod_skrot, string ilosc, string opis, string sklep_skrot, string odbiorca, string trybppd, string kurs)
        {
            ilosc = ilosc.Replace(",", ".");
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:prod_skrot:" + prod_skrot);
            string pid = "0";
            string str = @"
                        select top 1 prod_id from PRODUKTY where prod_naz_skrot<>'' and prod_naz_skrot='{0}'";
            string wyn = String.Format(@str, zmr.ReplaceAmrykany(prod_skrot));
            string[] fields = { "prod_id" };
            string[] pids = pb1.SQL_Select(user, g, idurzadzenia, wyn, fields);
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + pids[0]);
                pid = pids[0];
            }
            catch
            {
                pid = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu pid");
            }
            if (pid.Equals("0") || pid.Equals(""))
            {
                return "Brak ASORTYMENTU :" + prod_skrot;
            }
            string wynik = mk_Dodaj_zam_pozycje_pid(user, g, idurzadzenia, zamid, pid, ilosc, opis, sklep_skrot, odbiorca, trybppd, kurs);
            if (wynik.Equals(""))
            {
                wynik = "!pusta!";
            }
            return wynik;
        }




        /// <summary>
        /// Adds a product to an order or changes its quantity. Steps run in order: token check,
        /// input validation, optional date cutoff, quantity check by zmi.Wielkosc_opak_pid,
        /// securing a usunieto header, then the update or insert branch. kurs selects the quantity
        /// column, for example kurs "3" writes ilosc3.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_pozycje_pid(string user, string g, string idurzadzenia, string zamid, string pid, string ilosc, string opis, string sklep_skrot, string odbiorca, string trybppd, string kurs)
        {
            ilosc = ilosc.Replace(",", ".");
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            // The token is checked with the method name here and again without a name inside the
            // try block below.
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje") == false)
            {
                return "mk_Dodaj_zam_pozycje-Błąd(1):";
            }
            // zamid and pid must parse as long integers and ilosc as a plain decimal. kurs must be
            // ASCII digits only, so it can only append a number to the column name ilosc; an empty
            // kurs also passes and targets [ilosc]. Any failure is logged and answered with a
            // data-error text.
            if (!JestCalkowita(zamid) || !JestCalkowita(pid) || !JestCyframi(kurs) || !JestIloscia(ilosc))
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:niepoprawne dane");
                return "mk_Dodaj_zam_pozycje-Błąd danych:";
            }
            {
                // For two fixed NIP values, the order's date and production group are read from
                // dok_zam and checked against a cutoff before anything is written.
                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                {
                    string stra = String.Format(@"Select top 1 data,id_grprod FROM [dok_zam] where zam_id={0}", zmr.ReplaceAmrykany(zamid));
                    string[] fields1 = { "data", "id_grprod" };
                    string[] pids1 = pb1.SQL_Select(user, g, idurzadzenia, stra, fields1);
                    DateTime dstr;
                    string grp;
                    string dataa = pids1[0];
                    
                    try
                    {
                        // Only the first ten characters are parsed, in yyyy-MM-dd form, so any
                        // time part in the stored value is ignored; a shorter or differently
                        // shaped value ends in the catch and an error reply carrying the raw text.
                        dataa = dataa.Substring(0, 10);
                        dstr = DateTime.ParseExact(
                            dataa, "yyyy-MM-dd",
                            CultureInfo.InvariantCulture);
                        grp = pids1[1];
                        pb1.dologuIU(user, g, idurzadzenia, "data:" + dstr);
                    }
                    catch (Exception ee)
                    {
                        return "mk_Dodaj_zam_pozycje-Błąd odczytu daty:" + dataa + ":" + ee.ToString();
                    }
                    // When zmr.dzieńTyg returns "so" for the order date, orders dated before today
                    // plus two days are refused. Orders for exactly today plus two days are
                    // refused from 10:00 server time. For example, a date two days ahead is
                    // accepted at 9:59 and refused at 10:00, and three days ahead is always
                    // accepted.
                    if (zmr.dzieńTyg(dstr).Equals("so"))
                    {
                        if (dstr < DateTime.Today.Date.AddDays(2))
                        {
                            return "Zakaz wprowadzania zamówień na dzień:" + dstr.ToString();
                        }
                        else
                        if (dstr == DateTime.Today.Date.AddDays(2))
                        {
                            if (DateTime.Now.Hour >= 10)
                            {
                                return "Zakaz wprowadzania zamówień na dzień:" + dstr.ToString()+", po 10.";
                            }
                        }
                    }
                    else
                    {
                        // On any other day the same two-day minimum applies, but on the boundary
                        // day the cutoff hour is 20 for production group "10" and 17 for every
                        // other group.
                        if (dstr < DateTime.Today.Date.AddDays(2))
                        {
                            return "Zakaz wprowadzania zamówień na dzień:" + dstr.ToString();
                        }
                        else
                        if (dstr == DateTime.Today.Date.AddDays(2))
                        {
                            if (grp.Equals("10"))
                            { 
                            if (DateTime.Now.Hour >= 20)
                            {
                                return "Zakaz wprowadzania zamówień na dzień:" + dstr.ToString() + ", po 20.";
                            }
                            }
                            else
                                { 
                            if (DateTime.Now.Hour >= 17)
                            {
                                return "Zakaz wprowadzania zamówień na dzień:" + dstr.ToString() + ", po 17.";
                            }
                                }
                        }
                    }
                }
            }
            string des = "";
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false)
                {
                    return "mk_Dodaj_zam_pozycje-Błąd(1):";
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje");
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:zamid:" + zamid);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:prod_id:" + pid);
                ilosc = ilosc.Replace(",", ".");
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:ilosc:" + ilosc);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:opis:" + opis);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:sklep_skrot:" + sklep_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odbiorca:" + odbiorca);
                // The quantity must pass zmi.Wielkosc_opak_pid for this product; any answer other
                // than "OK" is returned to the client prefixed with "Błąd:".
                string ze = zmi.Wielkosc_opak_pid(user, g, idurzadzenia, pb1, pid, ilosc);
                if (ze.Equals("OK") == false)
                {
                    return "Błąd:" + ze;
                }
                // cid is the id resolved for the shop and is written as login_id in usunieto and
                // as zlogin_id on order lines.
                string cid = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));
                string id_poz = "";

                string po = "0";
                int e1 = 0;
                string cou;
                bool jkurs;
                string wyn = "";
                string str;

                // Makes sure a 'popraw' header exists in usunieto for this order, user and device,
                // and leaves its id in po. It tries at most four passes. On the first call, pass
                // one finds nothing and inserts a header copied from dok_zam, and pass two reads
                // its id and breaks. Errors are only logged, so after four failed passes po keeps
                // its last value.
                while (e1 < 4)
                {
                    e1++;
                    try
                    {
                        string str1 = @"SELECT top 1 poprawiano_id FROM [usunieto] where id_dokumentu={0} and rodzaj='zamowienia' and login_id={1} and kto_usunol='{2}' and komp='ANDR:'+'{3}' order by poprawiano_id desc";
                        wyn = String.Format(@str1, zmr.ReplaceAmrykany(zamid), cid, zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia));
                        string[] fields1 = { "poprawiano_id" };
                        po = pb1.SQL_Select(user, g, idurzadzenia, wyn, fields1)[0];
                        pb1.dologuIU(user, g, idurzadzenia, "poprawiano_id:" + po);
                        if (zmr.varlong(po) > 0)
                        {
                            break;
                        }
                        string qq = String.Format(@"Insert into usunieto (
                                rodzaj,id_dokumentu,id_kontrahenta,data_dokumentu,data_usuniecia,operacja,login_id,kto_usunol,komp,ip
                                ) select top 1 'zamowienia',zam_id,konh_id,data,getdate(),'popraw',{0},'{2}','ANDR:'+'{3}',''
                                from dok_zam where zam_id={1}", cid, zmr.ReplaceAmrykany(zamid),
                                zmr.ReplaceAmrykany(user),
                                zmr.ReplaceAmrykany(idurzadzenia)
                                );

                        pb1.WykonajIIN(user, g, idurzadzenia, qq);
                    }
                    catch (Exception ee)
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Błąd ododania usunieto:" + ee.ToString());
                    }
                }
                // Looks for an existing line of the same product in the order. When there is none,
                // indexing the result throws, and the catch sets countt to "0" and id_poz to "-1",
                // which selects the insert branch.
                cou = "0";
                try
                {
                    str = @"SELECT top 1 countt,id_poz FROM [dok_zam_zawart] where zam_id={0} and prod_id={1}";
                    wyn = String.Format(@str, zmr.ReplaceAmrykany(zamid), pid);
                    string[] fields1 = { "countt", "id_poz" };
                    string[] counts = pb1.SQL_Select(user, g, idurzadzenia, wyn, fields1);
                    cou = counts[0];
                    id_poz = counts[1];
                    pb1.dologuIU(user, g, idurzadzenia, "countt:" + cou);
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + id_poz);
                }
                catch (Exception ee)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje(countt):" + ee.ToString());
                    cou = "0";
                    id_poz = "-1";
                }
                string wynik;
                pb1.dologuIU(user, g, idurzadzenia, "0countt:" + cou);
                pb1.dologuIU(user, g, idurzadzenia, "0countt:" + trybppd);
                //wybieranie czy update duplikatu czy dodawanie nowej linii
                jkurs = false;
                // For one fixed NIP value the new quantity is added to the existing one; for all
                // others it replaces it. For example, with ilosc3 at 4 and a new quantity of 2,
                // the first gives 6 and the second gives 2.
                if (pb1.NIP.Equals("5751893745"))
                {
                    jkurs = true;
                }
                // The update branch runs only when a line with a non-zero countt exists and
                // trybppd is not "Dodaj"; "Dodaj" always appends a new line, even for a product
                // already in the order.
                if (cou.Equals("0") == false && cou.Equals("") == false && trybppd.Equals("Dodaj") == false)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "1countt:" + cou);
                    //jeśli jest już dodany w zamówieniu - zaktualizuj jego wartość
                    if (jkurs == true)
                    {
                        str = @"update t set 
                        [ilosc{7}]=[ilosc{7}]+{0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where zam_id={3} and prod_id={4} and countt={5}";
                    }
                    else
                    {
                        str = @"update t set 
                        [ilosc{7}]={0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where zam_id={3} and prod_id={4} and countt={5}";
                    }
                    // The line is matched by zam_id, prod_id and countt. ilosc_wds is set to 1 and
                    // zlogin_id to cid, and kurs fills the column suffix {7}.
                    wyn = String.Format(@str, zmr.ReplaceAmrykany(ilosc.Replace(", ", ".")), 1, "", zmr.ReplaceAmrykany(zamid), pid, cou, cid
                        , zmr.ReplaceAmrykany(kurs)
                        );
                    pb1.WykonajUPD(user, g, idurzadzenia, wyn);
                    // After the update, the line's new state is copied into usunieto_zawart under
                    // header po, with the quantity taken from the same kurs column.
                    if (po.Equals("") == false)
                    {
                        str = @"Insert into usunieto_zawart (
                        ddout_ID,poprawiano_id,id_poz                   
                        ,[zddout_ilosc]
                        ,prod_id
                        ,[ilosc_wds]
                        ) select top 1 
                        zam_id,{0},id_poz
                        ,ilosc{4}
                        ,prod_id
                        ,ilosc_wds
                        from dok_zam_zawart as t where zam_id={1} and prod_id={2} and countt={3}";
                        wyn = String.Format(@str, po, zmr.ReplaceAmrykany(zamid), pid, cou, zmr.ReplaceAmrykany(kurs));
                        pb1.WykonajIIN(user, g, idurzadzenia, wyn);
                    }
                    // A quantity of exactly "0" deletes every line of this order whose ilosc1 to
                    // ilosc9 are all zero, not only this product's line; "0.0" does not match the
                    // string test and deletes nothing.
                    if (ilosc.Equals("0"))
                    {
                        str = @"delete from dok_zam_zawart where zam_id={0} and ilosc1=0 and ilosc2=0 and ilosc3=0 and ilosc4=0 and ilosc5=0 and ilosc6=0 and ilosc7=0 and ilosc8=0 and ilosc9=0";
                        wyn = String.Format(@str, zmr.ReplaceAmrykany(zamid));
                        pb1.WykonajDEL(user, g, idurzadzenia, wyn);
                    }
                    // A non-empty odbiorca adds a comment row tied to the line's id_poz; each call
                    // inserts a new row.
                    if (odbiorca.Equals("") == false)
                    {
                        str = @"Insert into dok_zam_komentarze (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                            select top 1 
                            zam_id,prod_id,id_poz,0
                            ,'{0}'
                            from dok_zam_zawart as t where zam_id={1} and prod_id={2} and countt={3}";
                        wyn = String.Format(@str, zmr.ReplaceAmrykany(odbiorca), zmr.ReplaceAmrykany(zamid), pid, cou);
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odb:" + wyn);
                        pb1.WykonajIIN(user, g, idurzadzenia, wyn);
                    }

                }
                else
                {
                    // New-line path: the next id_poz is the order's highest id_poz plus one, for
                    // example 7 gives 8. An order with no lines makes the select or the parse
                    // fail, and numbering starts at 1.
                    pb1.dologuIU(user, g, idurzadzenia, "2countt:" + cou);
                    //pobieranie id pozycji. dołączenie pozycji
                    try
                    {
                        str = @"SELECT top 1 id_poz FROM [dok_zam_zawart] where zam_id={0} order by id_poz desc";
                        wyn = String.Format(@str, zmr.ReplaceAmrykany(zamid));
                        string[] fields1 = { "id_poz" };
                        string[] wynids = pb1.SQL_Select(user, g, idurzadzenia, wyn, fields1);
                        pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + wynids[0]);
                        id_poz = wynids[0];
                        try
                        {
                            id_poz = (zmr.varlong(id_poz) + 1).ToString();
                        }
                        catch
                        {
                            id_poz = "1";
                        }
                    }
                    catch
                    {
                        id_poz = "1";
                    }
                    // A zero quantity inserts no order line, but the usunieto_zawart record below
                    // is still written with quantity 0.
                    if (ilosc.Equals("0") == false)
                    {
                        str = @"Insert into dok_zam_zawart (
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
                        from produkty where prod_id={3}";
                        wyn = String.Format(@str, zmr.ReplaceAmrykany(zamid), id_poz, zmr.ReplaceAmrykany(ilosc.Replace(",", ".")), pid, 1, cid
                            , zmr.ReplaceAmrykany(kurs)
                            );
                        pb1.WykonajIIN(user, g, idurzadzenia, wyn);
                    }
                    // This audit row is selected from produkty, not from dok_zam_zawart, so it is
                    // written even when no order line was inserted.
                    str = @"Insert into usunieto_zawart (
                    ddout_ID,poprawiano_id,id_poz                   
                    ,[zddout_ilosc]
                    ,prod_id
                    ,[ilosc_wds]
                    ) select top 1 
                    {0},{5},{1}
                    ,{2}
                    ,{3}
                    ,{4}
                    from produkty where prod_id={3}";
                    wyn = String.Format(@str, zmr.ReplaceAmrykany(zamid), id_poz, zmr.ReplaceAmrykany(ilosc.Replace(",", ".")), pid, 1, po);
                    pb1.WykonajIIN(user, g, idurzadzenia, wyn);
                    // The comment is keyed by the new id_poz; when no line was inserted, the
                    // select finds no row and nothing is added.
                    if (odbiorca.Equals("") == false)
                    {
                        str = @"Insert into dok_zam_komentarze (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                            select top 1 
                            zam_id,prod_id,id_poz,0
                            ,'{0}'
                            from dok_zam_zawart as t where zam_id={1} and prod_id={2} and id_poz={3}";
                        wyn = String.Format(@str, zmr.ReplaceAmrykany(odbiorca), zmr.ReplaceAmrykany(zamid), pid, id_poz);
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odb:" + wyn);
                        pb1.WykonajIIN(user, g, idurzadzenia, wyn);
                    }
                }
                // Success is reported as the method name followed by the order id, in the same
                // form for both branches.
                wynik = "mk_Dodaj_zam_pozycje:" + zamid;
                return wynik;

            }
            catch (Exception ee)
            {
                // The full exception text is both logged and returned in the reply.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje:" + ee.ToString());
                return ("mk_Dodaj_zam_pozycje-Błąd(2):" + ee.ToString());
            }
        }

        /// <summary>
        /// Accepts what long.TryParse allows with NumberStyles.Integer: an optional leading sign
        /// and surrounding whitespace. "-5" passes, while "5.0", an empty string and values outside
        /// the long range fail.
        /// </summary>
        private static bool JestCalkowita(string s)
        {
            long l;
            return s != null && long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l);
        }

        /// <summary>
        /// Accepts only characters '0' to '9'; an empty string passes because All is true on an
        /// empty sequence, and null fails.
        /// </summary>
        private static bool JestCyframi(string s)
        {
            return s != null && s.All(c => c >= '0' && c <= '9');
        }

        /// <summary>
        /// Accepts an optional sign, a point as the decimal separator and surrounding whitespace.
        /// Thousands separators and exponents fail, so "1e3" and "1,5" are rejected; callers
        /// convert commas first.
        /// </summary>
        private static bool JestIloscia(string s)
        {
            decimal d;
            return s != null && decimal.TryParse(s, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out d);
        }

        /// <summary>
        /// Wraps the name in brackets and doubles every closing bracket, so "a]b" becomes "[a]]b]"
        /// and null becomes "[]"; the result is used as the table name in mk_Dodaj_inw.
        /// </summary>
        private static string NazwaTabeli(string nazwa)
        {
            return "[" + (nazwa ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Returns the DDOUT_ID of today's document in table Tablica for the given warehouse,
        /// production group and shop, creating one when none exists. Names are resolved through
        /// subqueries that fall back to 0.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_inw(string user, string g, string idurzadzenia, string Tablica, string kon_naz_skrot, string Magazyn, string Sklep, string GrupaProd)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_inw") == false)
            {
                return "Błąd";
            }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw:" + kon_naz_skrot);
                string wyn = "";
                // zmr.Dat limits the lookup to documents whose ddout_data_wyst matches today.
                wyn = String.Format(@"SELECT top 1 DDOUT_ID FROM {0}  as d
                        where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                        and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                        and   id_sklepu = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                        and {4}
                        ", NazwaTabeli(Tablica), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(kon_naz_skrot)
                 , zmr.Dat(user, g, idurzadzenia, DateTime.Today, "D.ddout_data_wyst", System.DateTime.Today)
                    );
                string[] fields1 = { "DDOUT_ID" };
                string[] jest = pb1.SQL_Select(user, g, idurzadzenia, wyn, fields1);
                // An empty result makes jest[0] throw; the error is only logged and the method
                // goes on to create a new document. A non-empty id is returned at once.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + jest[0]);
                    if (jest[0].Equals("") == false)
                    {
                        return jest[0];
                    }
                }
                catch (Exception ee)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + ee.ToString());
                }
                // Numbering values are computed before the insert: rlog fills num_ndok, rnr fills
                // DDOUT_NUMER and rdok fills RodzDok, and they go into the SQL without quotes.
                string rlog = zmi.Get_Sql_numndok(user, g, idurzadzenia, Tablica, kon_naz_skrot, Magazyn, GrupaProd, Sklep, "", "0", zmi.typnum(), "", "");
                string rnr = zmi.Get_Sql_numerstr(user, g, idurzadzenia, Tablica, kon_naz_skrot, Magazyn, GrupaProd, Sklep, "", "0", zmi.typnum(), "", "");
                string rdok = zmi.Get_Sql_rodzdok(Tablica);

                pb1.dologuIU(user, g, idurzadzenia, Magazyn);
                string dst = "";
                // Both dates are set to the database's getdate(), STATUS_ID is the text '1', and
                // the shop, warehouse and group are looked up by name in the same way as in the
                // search above.
                dst = String.Format(@"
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
                                )", zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(), NazwaTabeli(Tablica)
                            , rnr, "1", "", zmr.ReplaceAmrykany(Magazyn), user, rlog, rdok, zmr.ReplaceAmrykany(GrupaProd)
                        );
                // Only the exact reply "wykonano" counts as success; any other reply is returned
                // to the client as is, with an empty one replaced by "!pusta!".
                string ze = pb1.WykonajIIN_pusta(user, g, idurzadzenia, dst);
                if (ze.Equals("wykonano"))
                {
                    // The new id is read back as the highest DDOUT_ID for this shop in the table;
                    // this query does not filter by warehouse, group or date.
                    wyn = String.Format(@"SELECT top 1 DDOUT_ID FROM {0} where id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{1}'),0) order by DDOUT_ID desc", NazwaTabeli(Tablica), zmr.ReplaceAmrykany(kon_naz_skrot));
                    string[] fields2 = { "DDOUT_ID" };
                    string[] jest2 = pb1.SQL_Select(user, g, idurzadzenia, wyn, fields2);
                    try
                    {
                        string jest3 = jest2[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw:" + jest3);
                        if (jest3.Equals(""))
                        {
                            jest3 = "!pusta!";
                        }
                        return jest3;
                    }
                    catch (Exception ee)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + ee.ToString());
                        return "Błąd";
                    }
                }
                else
                {
                    if (ze.Equals(""))
                    {
                        ze = "!pusta!";
                    }
                    return ze;

                }

            }
            catch (Exception ee)
            {
                // Errors from any step are logged with full detail, and the caller receives only
                // "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_inw:" + ee.ToString());
                return "Błąd";
            }
        }
    }
}
