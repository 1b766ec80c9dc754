/*
 * Writes order lines, checks order dates and opens documents for a mobile client through web
 * methods of ws_ekierowca. mk_Dodaj_zam_pozycje reads the order's date and group, applies
 * lead-time cut-offs for two NIP values, keeps an audit header in usunieto and audit lines in
 * usunieto_zawart, then updates or inserts a dok_zam_zawart line and can add a recipient comment.
 * mk_Dodaj_zam_weryfikacja_daty applies the same cut-offs to a date sent by the client.
 * mk_Dodaj_inw returns today's matching document id or inserts one. NazwaSql and
 * LiczbaDziesietnaSql shape identifiers and numbers before they enter SQL text.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
namespace welrotix
{
    public partial class ws_ekierowca : System.Web.Services.WebService
    {
        //--------------------------------------------------------------------
        //Dodaje do zamówienia pozycję
        [WebMethod]
        public string mk_Dodaj_zam_pozycje(
            string user,
            string g,
            string idurzadzenia,
            string zamid,
            string prod_skrot,
            string ilosc,
            string opis,
            string sklep_skrot,
            string odbiorca,
            string trybppd,
            string kurs)
        {
            // Commas become dots first so that "1,5" reaches LiczbaDziesietnaSql as "1.5", which
            // it parses in the invariant culture, and so the "0" checks below see the normalised
            // text.
            ilosc=ilosc.Replace(",",".");
            // Token failures return a message tagged (1) before anything is logged or written.
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje") == false)
            {
                return "mk_Dodaj_zam_pozycje-Błąd(1):";
            }
            // Every input value is logged before any check, so rejected calls still leave a trace.
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje");
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:zamid:" + zamid);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:prod_skrot:" + prod_skrot);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:ilosc:" + ilosc);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:opis:" + opis);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:sklep_skrot:" + sklep_skrot);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odbiorca:" + odbiorca);
            //Blokada zamówień z wyprzedzeniem dla wybranych firm
            if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
            {
                // Reads the order's date and production group; a zamid that decimal.Parse rejects
                // throws here, outside the try blocks.
                string sql = string.Format("Select top 1 data,id_grprod FROM [dok_zam] where zam_id={0}",
                    LiczbaDziesietnaSql(zmr.ReplaceAmrykany(zamid)));
                string[] b = { "data", "id_grprod" };
                var ba = pb1.SQL_Select(user, g, idurzadzenia, sql, b);
                string ba_data = ba[0];
                DateTime ddata;
                string grupa;
                try
                {
                    // The first 10 characters must form yyyy-MM-dd; shorter text or any other form
                    // throws and is returned with the raw value and the exception text.
                    ba_data = ba_data.Substring(0, 10);
                    ddata = DateTime.ParseExact(ba_data, "yyyy-MM-dd",
                                            System.Globalization.CultureInfo.InvariantCulture);
                    grupa = ba[1];
                    pb1.dologuIU(user, g, idurzadzenia, "data:" + ddata.ToString());
                }
                catch (Exception e)
                {
                    return "mk_Dodaj_zam_pozycje-Błąd odczytu daty:" + ba_data + ":" + e.ToString();
                }

                //sobota
                if (zmr.dzieńTyg(ddata).Equals("so"))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje.6.jest sobota" + ddata.ToString());
                    // On a Saturday delivery date, any date before tomorrow is refused; ParseExact
                    // yields midnight and Today.Date is midnight, so the comparisons are whole-day
                    // ones.
                    if (ddata < DateTime.Today.Date.AddDays(1))
                    {
                        pb1.dologuIU(user, g, idurzadzenia,
                            "mk_Dodaj_zam_pozycje.1.Zakaz wprowadzania zamówień na dzień: " + ddata.ToString() + "<" + DateTime.Today.Date.AddDays(2));
                        return
                            "1.Zakaz wprowadzania zamówień na dzień:" + ddata.ToString() + "<=" + DateTime.Today.Date.AddDays(2); 
                    }
                    // A Saturday order for tomorrow is allowed only before 10:00 server time: on a
                    // Friday at 9:59 it passes, at 10:00 it is refused with the "2." message.
                    if (ddata == DateTime.Today.Date.AddDays(1))
                    {
                        //tylko po 10.
                        if (DateTime.Now.Hour >= 10)
                        {
                            pb1.dologuIU(user, g, idurzadzenia,
                                "mk_Dodaj_zam_pozycje.2.Zakaz wprowadzania zamówień na dzień:" + ddata.ToString() + ", po 10.");
                            return
                                "2.Zakaz wprowadzania zamówień na dzień:" + ddata.ToString() + ", po 10.";
                        }
                    }
                }
                else // nie sobota
                {
                    // Non-Saturday dates split on the group read from the order: group "10" needs
                    // one day of lead time, all other groups two.
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje.6.jest nie sobota" + ddata.ToString());
                    //Piekarnia
                    if (grupa.Equals("10"))
                    {
                        // (obejście z soboty i niedzieli)
                        if (ddata < DateTime.Today.Date.AddDays(1))
                        {
                            pb1.dologuIU(user, g, idurzadzenia,
                                "mk_Dodaj_zam_pozycje.3.Zakaz wprowadzania zamówień na dzień:" + ddata.ToString() + "<" + DateTime.Today.Date.AddDays(2));
                            return "3.Zakaz wprowadzania zamówień na dzień:" + ddata.ToString() + "<" + DateTime.Today.Date.AddDays(2);
                        }
                        // (obejście z soboty i niedzieli)
                        if (ddata == DateTime.Today.Date.AddDays(1))
                        {
                            // Group "10" may order for tomorrow only before 12:00; dates before
                            // tomorrow were refused just above.
                            if (DateTime.Now.Hour >= 12)
                            {
                                pb1.dologuIU(user, g, idurzadzenia,
                                    "mk_Dodaj_zam_pozycje.4.Zakaz wprowadzania zamówień na dzień:" + ddata.ToString() + ", po 12.");
                                return "4.Zakaz wprowadzania zamówień na dzień:" + ddata.ToString() + ", po 12.";
                            }
                        }
                    }
                    //wsio inne niż piekarnia
                    else
                    {
                        ////(obejście z soboty i niedzieli)
                        if (ddata < DateTime.Today.Date.AddDays(2))
                        {
                            // Other groups are refused for today and tomorrow: with today Monday,
                            // Tuesday is refused and Wednesday passes the first test.
                            pb1.dologuIU(user, g, idurzadzenia,
                                "mk_Dodaj_zam_pozycje.3a.Zakaz wprowadzania zamówień na dzień:" + ddata.ToString() + "<" + DateTime.Today.Date.AddDays(2));
                            return "3a.Zakaz wprowadzania zamówień na dzień:" + ddata.ToString() + "<" + DateTime.Today.Date.AddDays(2);
                        }
                        //(obejście z soboty i niedzieli)
                        if (ddata == DateTime.Today.Date.AddDays(2))
                        {
                            // Orders exactly two days ahead are allowed only before 17:00, so
                            // Monday 16:59 for Wednesday passes and Monday 17:00 is refused with
                            // "5a.".
                            if (DateTime.Now.Hour >= 17)
                            {
                                pb1.dologuIU(user, g, idurzadzenia,
                                    "mk_Dodaj_zam_pozycje.5a.Zakaz wprowadzania zamówień na dzień:" + ddata.ToString() + ", po 17.");
                                return "5a.Zakaz wprowadzania zamówień na dzień:" + ddata.ToString() + ", po 17.";
                            }
                        }
                    }
                }
            }
            // Reached after the cut-offs pass, or straight away for any other NIP value, in which
            // case no date is checked.
            pb1.dologuIU(user, g, idurzadzenia, "Zapisuje");
            try
            {
                // zmi.Wielkosc_opak must answer exactly "OK" for the product and quantity; any
                // other answer is returned with a "Błąd:" prefix before anything is written.
                string d = zmi.Wielkosc_opak(user, g, idurzadzenia, this.pb1, prod_skrot, ilosc);
                if (d.Equals("OK") == false)
                {
                    return "Błąd:" + d;
                }
                // The store's user id is written as login_id in the audit header and as zlogin_id
                // on the order line.
                string uidd = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));
                //prod_id
                string prod_id = "0";
                // Stays empty until the lookups below fill it; it identifies the line within the
                // order.
                string id_poz = "";

                //pobranie prod_id
                string q = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_naz_skrot='{0}'"
                    , zmr.ReplaceAmrykany(prod_skrot));
                string[] w = { "prod_id" };
                // When the product lookup yields nothing readable, prod_id falls back to "0" and
                // processing goes on with it.
                var t = pb1.SQL_Select(user, g, idurzadzenia, q, w);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "pid:" + t[0]);
                    prod_id = t[0];
                }
                catch
                {
                    prod_id = "0";
                    pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu pid");
                }
                // Holds the audit header id that links the usunieto_zawart rows written below; "0"
                // means none was found.
                string poprawiano_id = "0";
                //dodanie usunieto jeśli jeszcze nie istnieje
                for (int i = 0; i < 4; i++)
                {
                    // Up to four passes: look for the newest usunieto header for this order, user
                    // and device; stop when its id is above zero, otherwise insert one and look
                    // again. A typical trace is pass one finding nothing and inserting, pass two
                    // reading the new id and breaking.
                    try
                    {
                        // The header is matched on rodzaj 'zamowienia', the store's login id, the
                        // user and the device text prefixed with 'ANDR:', so later calls from the
                        // same device reuse the header instead of adding another.
                        q = string.Format(@"SELECT top 1 poprawiano_id FROM [usunieto] where id_dokumentu={0} and rodzaj='zamowienia' and login_id={1} and kto_usunol='{2}' and komp='ANDR:'+'{3}' order by poprawiano_id desc",
                   LiczbaDziesietnaSql(zmr.ReplaceAmrykany(zamid)),
                   uidd,
                   zmr.ReplaceAmrykany(user),
                   zmr.ReplaceAmrykany(idurzadzenia));

                        string[] w1 = { "poprawiano_id" };
                        var t1 = pb1.SQL_Select(user, g, idurzadzenia, q, w1);
                        poprawiano_id = t1[0];
                        pb1.dologuIU(user, g, idurzadzenia, "poprawiano_id:" + poprawiano_id);
                        // An empty answer counts as no header, so the insert below runs.
                        if (poprawiano_id.Equals(""))
                        {
                            poprawiano_id = "0";
                        }
                        // Only a positive id ends the loop; after four passes without one, the
                        // last value read is kept.
                        if (zmr.varlong(poprawiano_id) > 0)
                        {
                            break;
                        }
                        //doda usunieto

                        q = string.Format(
                                @"Insert into usunieto (
                                rodzaj,id_dokumentu,id_kontrahenta,data_dokumentu,data_usuniecia,operacja,login_id,kto_usunol,komp,ip
                                ) select top 1 'zamowienia',zam_id,konh_id,data,getdate(),'popraw',{0},'{2}','ANDR:'+'{3}',''
                                from dok_zam where zam_id={1}"
                       , uidd
                       , LiczbaDziesietnaSql(zmr.ReplaceAmrykany(zamid))
                       , zmr.ReplaceAmrykany(user)
                       , zmr.ReplaceAmrykany(idurzadzenia)
                       );
                        // The header copies the order's zam_id, konh_id and date, marks the
                        // operation 'popraw' and takes the current server time.
                        pb1.WykonajIIN(user, g, idurzadzenia, q);
                    }
                    catch (Exception e)
                    {
                        // A failing pass is only logged and the loop moves on to the next pass.
                        pb1.dologuIU(user, g, idurzadzenia, "Błąd ododania usunieto:" + e.ToString());
                    }
                }
                //id_poz                
                string countt = "0";
                try
                {
                    // Looks for an existing line of this product in the order; its countt and
                    // id_poz decide between update and insert.
                    q = string.Format(@"SELECT top 1 countt,id_poz FROM [dok_zam_zawart] where zam_id={0} and prod_id={1}"
                    , LiczbaDziesietnaSql(zmr.ReplaceAmrykany(zamid))
                    , prod_id);
                    string[] wu = { "countt", "id_poz" };
                    var td2 = pb1.SQL_Select(user, g, idurzadzenia, q, wu);
                    countt = td2[0];
                    id_poz = td2[1];
                    pb1.dologuIU(user, g, idurzadzenia, "countt:" + countt);
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + id_poz);
                }
                catch (Exception e)
                {
                    // On any read error countt becomes "0" and id_poz "-1", which sends the call
                    // down the insert branch.
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje(countt):" + e.ToString());
                    countt = "0";
                    id_poz = "-1";
                }
                pb1.dologuIU(user, g, idurzadzenia, "0countt:" + countt);
                pb1.dologuIU(user, g, idurzadzenia, "0countt:" + trybppd);
                //SQL
                //jeśli jest countt to edytuj
                if (countt.Equals("0") == false && countt.Equals("") == false && trybppd.Equals("Dodaj")==false)
                {
                    // Update branch: a line exists (countt neither "0" nor empty) and trybppd is
                    // not exactly "Dodaj"; "Dodaj" forces a new line even when the product is
                    // already on the order.
                    pb1.dologuIU(user, g, idurzadzenia, "1countt:" + countt);
                    string sql;
                    bool dosumuj = false;
                    // For one NIP value the new quantity is added to the stored one, elsewhere it
                    // replaces it: a stored 5 and an ilosc of 3 give 8 here and 3 otherwise.
                    if (pb1.NIP.Equals("5751893745"))
                    {
                        dosumuj = true;
                    }
                    if (dosumuj)
                    {
                        // The target column is "ilosc" plus kurs in brackets, so kurs "2" updates
                        // [ilosc2]; ilosc_wds is set to 1 and zlogin_id to the store's user id.
                        sql = string.Format(
                        @"update t set 
                        {7}={7}+{0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where zam_id={3} and prod_id={4} and countt={5}"
                        , LiczbaDziesietnaSql(zmr.ReplaceAmrykany(ilosc.Replace(", ", ".")))
                        , 1
                        , ""
                        , LiczbaDziesietnaSql(zmr.ReplaceAmrykany(zamid))
                        , prod_id
                        , countt
                         , uidd
                        , NazwaSql("ilosc" + zmr.ReplaceAmrykany(kurs))
                        );
                    }
                    else
                    {
                        sql = string.Format(
                        @"update t set 
                        {7}={0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where zam_id={3} and prod_id={4} and countt={5}"
                        , LiczbaDziesietnaSql(zmr.ReplaceAmrykany(ilosc.Replace(", ", ".")))
                        , 1
                        , ""
                        , LiczbaDziesietnaSql(zmr.ReplaceAmrykany(zamid))
                        , prod_id
                        , countt
                         , uidd
                        , NazwaSql("ilosc" + zmr.ReplaceAmrykany(kurs))
                        );
                    }
                    // The update is limited to this order, product and countt, the same key used
                    // by the audit and comment inserts below.
                    pb1.WykonajUPD(user, g, idurzadzenia, sql);

                    //usuniecie wyleserowan
                    if (poprawiano_id.Equals("") == false)
                    {
                        // Runs after the update, so the audit line stores the column's new value
                        // under the current header id.
                        q = string.Format(
                                @"Insert into usunieto_zawart (
                        ddout_ID,poprawiano_id,id_poz                   
                        ,[zddout_ilosc]
                        ,prod_id
                        ,[ilosc_wds]
                        ) select top 1 
                        zam_id,{0},id_poz
                        ,{4}
                        ,prod_id
                        ,ilosc_wds
                        from dok_zam_zawart as t where zam_id={1} and prod_id={2} and countt={3}"
                       , poprawiano_id
                       , LiczbaDziesietnaSql(zmr.ReplaceAmrykany(zamid))
                       , prod_id
                       , countt
                       , NazwaSql("ilosc" + zmr.ReplaceAmrykany(kurs))
                       );
                        pb1.WykonajIIN(user, g, idurzadzenia, q);
                    }
                    //usunie
                    if (ilosc.Equals("0"))
                    {
                        // An ilosc of exactly "0" deletes every line of the order whose nine
                        // columns ilosc1 to ilosc9 are all zero, not only this product's line;
                        // "0.0" does not match and skips the delete.
                        sql = string.Format(@"delete from dok_zam_zawart where zam_id={0} and ilosc1=0 and ilosc2=0 and ilosc3=0 and ilosc4=0 and ilosc5=0 and ilosc6=0 and ilosc7=0 and ilosc8=0 and ilosc9=0"
                            , LiczbaDziesietnaSql(zmr.ReplaceAmrykany(zamid)));
                        pb1.WykonajDEL(user, g, idurzadzenia, sql);
                    }

                    //odbiorca
                    if (odbiorca.Equals("") == false)
                    {
                        // Each call with a non-empty odbiorca inserts another comment row keyed by
                        // order, product, position and wyjazd 0; existing rows are not replaced.
                        q = string.Format(
                                @"Insert into dok_zam_komentarze (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                            select top 1 
                            zam_id,prod_id,id_poz,0
                            ,'{0}'
                            from dok_zam_zawart as t where zam_id={1} and prod_id={2} and countt={3}"
                        , zmr.ReplaceAmrykany(odbiorca)
                        , LiczbaDziesietnaSql(zmr.ReplaceAmrykany(zamid))
                        , prod_id                        
                        , countt
                        );
                        // The full comment SQL is logged before it runs.
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odb:" + q);
                        pb1.WykonajIIN(user, g, idurzadzenia, q);
                    }
                }
                else
                {
                    //przygotuj id_poz
                    pb1.dologuIU(user, g, idurzadzenia, "2countt:" + countt);
                    // Insert branch: the new position is the highest id_poz in the order plus one,
                    // so a maximum of 4 gives 5; a read or conversion error gives "1".
                    try
                    {
                        q = string.Format(@"SELECT top 1 id_poz FROM [dok_zam_zawart] where zam_id={0} order by id_poz desc"
                        , LiczbaDziesietnaSql(zmr.ReplaceAmrykany(zamid)));
                        string[] w1 = { "id_poz" };
                        var t1 = pb1.SQL_Select(user, g, idurzadzenia, q, w1);
                        pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + t1[0]);
                        id_poz = t1[0];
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
                    //jeśli nie 0 to dodaj
                    if (ilosc.Equals("0") == false)
                    {
                        // The line is inserted only for a non-zero quantity, and it is selected
                        // from produkty by prod_id, so an unknown product, such as prod_id "0",
                        // inserts no row.
                        string sql = string.Format(
                                @"Insert into dok_zam_zawart (
                        zam_id,[id_poz]
                        ,{6}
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
                       , LiczbaDziesietnaSql(zmr.ReplaceAmrykany(zamid))
                       , id_poz
                       , LiczbaDziesietnaSql(zmr.ReplaceAmrykany(ilosc.Replace(",", ".")))
                       , prod_id
                       , "1"
                       , uidd
                       , NazwaSql("ilosc" + zmr.ReplaceAmrykany(kurs))
                       );
                        pb1.WykonajIIN(user, g, idurzadzenia, sql);
                    }
                    // The audit line is written even when the quantity is "0" or no order line was
                    // inserted, using the position computed above and the current header id.
                    q = string.Format(
                                @"Insert into usunieto_zawart (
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
                       , LiczbaDziesietnaSql(zmr.ReplaceAmrykany(zamid))
                       , id_poz
                       , LiczbaDziesietnaSql(zmr.ReplaceAmrykany(ilosc.Replace(",", ".")))
                       , prod_id
                       , "1"
                       , poprawiano_id
                       )
                       ;
                    pb1.WykonajIIN(user, g, idurzadzenia, q);
                    if (odbiorca.Equals("") == false)
                    {
                        // The comment is tied to the newly computed id_poz; when no line with that
                        // position exists, the select finds no row and nothing is added.
                        q = string.Format(
                                @"Insert into dok_zam_komentarze (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                            select top 1 
                            zam_id,prod_id,id_poz,0
                            ,'{0}'
                            from dok_zam_zawart as t where zam_id={1} and prod_id={2} and id_poz={3}"
                        , zmr.ReplaceAmrykany(odbiorca)
                        , LiczbaDziesietnaSql(zmr.ReplaceAmrykany(zamid))
                        , prod_id
                        , id_poz
                        );
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odb:" + q);
                        pb1.WykonajIIN(user, g, idurzadzenia, q);
                    }
                }
                // Success returns the order id in a fixed prefix so the client can tell it from
                // the numbered refusal texts.
                return "mk_Dodaj_zam_pozycje:" + zamid;
            }
            catch (Exception e)
            {
                // Unexpected errors are logged and returned with a (2) tag plus the exception
                // text.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje:" + e.ToString());
                return "mk_Dodaj_zam_pozycje-Błąd(2):" + e.ToString();
            }
        }        
        //--------------------------------------------------------------------

        //weryfikacja czy można dodawać zamówienie do daty
        [WebMethod]
        public string mk_Dodaj_zam_weryfikacja_daty(
            string user,
            string g,
            string idurzadzenia,
            string dzienYYYYMMDD,
            string odbiorca,
            string trybppd,
            string kurs,
            string grupaPr)
        {
            // Applies the same lead-time rules as mk_Dodaj_zam_pozycje to a date sent by the
            // client, with the group taken from grupaPr through zms.SYS_GrProdID instead of a
            // stored order; it answers "mk_Dodaj_zam_weryfikacja_daty-OK" when entry is allowed,
            // and odbiorca, trybppd and kurs are only logged.
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty") == false)
                {
                    return "mk_Dodaj_zam_weryfikacja_daty-Błąd(1):";
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty");
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:odbiorca:" + odbiorca);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:kurs:" + kurs);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:dzienYYYYMMDD:" + dzienYYYYMMDD);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:trybppd:" + trybppd);

                string ba_data = dzienYYYYMMDD;
                DateTime ddata;
                try
                {
                    // A date that zmr.ToDateTimeYYYYMMDD cannot convert is returned with the raw
                    // text and the exception.
                    ddata = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
                    pb1.dologuIU(user, g, idurzadzenia, "data:" + ddata.ToString());
                }
                catch (Exception e)
                {
                    return "mk_Dodaj_zam_weryfikacja_daty-Błąd odczytu daty:" + ba_data + ":" + e.ToString();
                }

                string grupa = zms.SYS_GrProdID(user, g, idurzadzenia, zmr.ReplaceAmrykany(grupaPr));
                // An unknown group becomes "0", which is not "10", so it falls under the two-day
                // rule.
                if (grupa.Equals(""))
                {
                    grupa = "0";
                }
                //Blokada zamówień z wyprzedzeniem dla wybranych firm
                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                {
                    // The cut-offs below are checked only for these two NIP values; the hour is
                    // logged because the answers depend on server time.
                    pb1.dologuIU(user, g, idurzadzenia, "Godzina:" + DateTime.Now.Hour);
                    //sobota
                    if (zmr.dzieńTyg(ddata).Equals("so"))
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Sprawdzam:Jest sobota");
                        pb1.dologuIU(user, g, idurzadzenia, "Dzień:" + ddata.ToString() + "<?>" + DateTime.Today.Date.AddDays(2));
                        // Saturday dates before tomorrow are refused; tomorrow is allowed only
                        // before 10:00.
                        if (ddata < DateTime.Today.Date.AddDays(1))
                        {
                            pb1.dologuIU(user, g, idurzadzenia,
                                "mk_Dodaj_zam_weryfikacja_daty.1.Zakaz wprowadzania zamówień na dzień:" + ddata.ToString());
                            return
                                "1.Zakaz wprowadzania zamówień na dzień:" + ddata.ToString();
                        }
                        if (ddata == DateTime.Today.Date.AddDays(1))
                        {
                            if (DateTime.Now.Hour >= 10)
                            {
                                pb1.dologuIU(user, g, idurzadzenia,
                                    "mk_Dodaj_zam_weryfikacja_daty.2.Zakaz wprowadzania zamówień na dzień:" + ddata.ToString() + ", po 10.");
                                return
                                    "2.Zakaz wprowadzania zamówień na dzień:" + ddata.ToString() + ", po 10.";
                            }
                        }
                        // A Saturday date that passed both tests is accepted at once, without the
                        // group rules.
                        pb1.dologuIU(user, g, idurzadzenia,
                                   "mk_Dodaj_zam_weryfikacja_daty-OK");
                        return
                            "mk_Dodaj_zam_weryfikacja_daty-OK";
                    }
                    //nie sobota
                    else
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "jest nie sobota");

                        //Piekarnia
                        if (grupa.Equals("10"))
                        {
                            // Group "10": dates before tomorrow are refused and tomorrow closes at
                            // 12:00, the same limits as in mk_Dodaj_zam_pozycje.
                            pb1.dologuIU(user, g, idurzadzenia, "piekarnia");
                            pb1.dologuIU(user, g, idurzadzenia, "Dzień:" + ddata.ToString() + "<?>" + DateTime.Today.Date.AddDays(1));
                            // (obejście z soboty i niedzieli)
                            if (ddata < DateTime.Today.Date.AddDays(1))
                            {
                                pb1.dologuIU(user, g, idurzadzenia,
                                    "mk_Dodaj_zam_weryfikacja_daty.3.Zakaz wprowadzania zamówień na dzień:" + ddata.ToString());
                                return "3.Zakaz wprowadzania zamówień na dzień:" + ddata.ToString();
                            }
                            // (obejście z soboty i niedzieli)
                            if (ddata == DateTime.Today.Date.AddDays(1))
                            {
                                if (DateTime.Now.Hour >= 12)
                                {
                                    pb1.dologuIU(user, g, idurzadzenia,
                                        "mk_Dodaj_zam_weryfikacja_daty.4.Zakaz wprowadzania zamówień na dzień:" + ddata.ToString() + ", po 12.");
                                    return "4.Zakaz wprowadzania zamówień na dzień:" + ddata.ToString() + ", po 12.";
                                }
                            }
                        }
                        //wsio inne niż piekarnia
                        else
                        {
                            // Other groups: today and tomorrow are refused, and the day after
                            // tomorrow closes at 17:00; refusals here are numbered 5 and 6 rather
                            // than 3a and 5a.
                            pb1.dologuIU(user, g, idurzadzenia, "nie piekarnia");
                            pb1.dologuIU(user, g, idurzadzenia, "Dzień:" + ddata.ToString() + "<?>" + DateTime.Today.Date.AddDays(2));
                            ////(obejście z soboty i niedzieli)
                            if (ddata < DateTime.Today.Date.AddDays(2))
                            {
                                pb1.dologuIU(user, g, idurzadzenia,
                                    "mk_Dodaj_zam_weryfikacja_daty.5.Zakaz wprowadzania zamówień na dzień:" + ddata.ToString());
                                return "5.Zakaz wprowadzania zamówień na dzień:" + ddata.ToString();
                            }
                            //(obejście z soboty i niedzieli)
                            if (ddata == DateTime.Today.Date.AddDays(2))
                            {
                                if (DateTime.Now.Hour >= 17)
                                {
                                    pb1.dologuIU(user, g, idurzadzenia,
                                        "mk_Dodaj_zam_weryfikacja_daty.6.Zakaz wprowadzania zamówień na dzień:" + ddata.ToString() + ", po 17.");
                                    return "6.Zakaz wprowadzania zamówień na dzień:" + ddata.ToString() + ", po 17.";
                                }
                            }
                        }
                        pb1.dologuIU(user, g, idurzadzenia,
                                               "mk_Dodaj_zam_weryfikacja_daty-OK");
                        return
                            "mk_Dodaj_zam_weryfikacja_daty-OK";
                    }
                }
                // For any other NIP value every date is accepted, past dates included.
                pb1.dologuIU(user, g, idurzadzenia,
                    "mk_Dodaj_zam_weryfikacja_daty-OK");
                return
                    "mk_Dodaj_zam_weryfikacja_daty-OK";
            }
            catch (Exception e)
            {
                // Unexpected errors are logged and returned with a (2) tag and the exception text.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_weryfikacja_daty:" + e.ToString());
                return "mk_Dodaj_zam_weryfikacja_daty-Błąd(2):" + e.ToString();
            }
        }
        //--------------------------------------------------------------------

        //Dodaje Dostawa sprzedaż inwentaryzacja
        [WebMethod]
        public string mk_Dodaj_inw(
            string user,
            string g,
            string idurzadzenia,
            string Tablica,
            string kon_naz_skrot,
            string Magazyn,
            string Sklep,
            string GrupaProd
            )
        {
            //sprawdz token
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_inw") == false)
            {
                return "Błąd";
            }
            // Returns the id of today's document in the table named by Tablica for the given
            // store, warehouse and group, inserting one when none exists, so repeated calls on the
            // same day return the same id.
            try
            {
                //tworzy jeśli jeszcze nie ma 
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw:" + kon_naz_skrot);
                // The table name is bracket-quoted by NazwaSql; warehouse, group and store are
                // matched by name, and a name with no match becomes 0 through isnull, so it
                // matches documents stored with id 0.
                string sql = "";
                //sprawdz czy jest

                sql = string.Format(
                    @"SELECT top 1 DDOUT_ID FROM {0}  as d
                        where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                        and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                        and   id_sklepu = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                        and {4}
                        "

                    , NazwaSql(Tablica)
                    , zmr.ReplaceAmrykany(Magazyn)
                    , zmr.ReplaceAmrykany(GrupaProd)
                    , zmr.ReplaceAmrykany(kon_naz_skrot)
                    , zmr.Dat(user, g, idurzadzenia, DateTime.Today, "D.ddout_data_wyst", DateTime.Today)
                    );
                string[] a = { "DDOUT_ID" };
                var r = pb1.SQL_Select(user, g, idurzadzenia, sql, a);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + r[0]);
                    // A non-empty id is returned as is; an empty one falls through to creating a
                    // new document.
                    if (r[0].Equals("") == false)
                    {
                        return r[0];
                    }
                }
                catch (Exception e)
                {
                    // A failure while reading the existing id is only logged, and a new document
                    // is created.
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                }


                // Document number, number text and document kind come from zmi for this table,
                // store, warehouse and group.
                string nd = zmi.Get_Sql_numndok(user, g, idurzadzenia, Tablica, kon_naz_skrot, Magazyn, GrupaProd, Sklep, "", "0", zmi.typnum(), "", "");
                string ns = zmi.Get_Sql_numerstr(user, g, idurzadzenia, Tablica, kon_naz_skrot, Magazyn, GrupaProd, Sklep, "", "0", zmi.typnum(), "", "");
                string rodzdok = zmi.Get_Sql_rodzdok(Tablica);
                pb1.dologuIU(user, g, idurzadzenia, Magazyn);

                //insert
                string qq = "";
                // The new row gets the server's current time for both issue and sale date, status
                // '1', and the same name lookups with 0 as fallback.
                qq = string.Format(@"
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
                , zmr.ReplaceAmrykany(kon_naz_skrot)
                , DateTime.Now.Month.ToString()
                , DateTime.Now.Year.ToString()
                , NazwaSql(zmr.ReplaceAmrykany(Tablica))
                , ns
                , "1"
                , ""
                , zmr.ReplaceAmrykany(Magazyn)
                ,user
                ,nd
                ,rodzdok
                , zmr.ReplaceAmrykany(GrupaProd)
                );

                string t = this.pb1.WykonajIIN_pusta(user, g, idurzadzenia, qq);
                // Only the exact answer "wykonano" counts as success; any other text from
                // WykonajIIN_pusta is passed back to the caller unchanged.
                if (t.Equals("wykonano"))
                {
                   
                    //pobranie nr ostatniego dokumentu
                    string sql2 = string.Format(@"SELECT top 1 DDOUT_ID FROM {0} where id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{1}'),0) order by DDOUT_ID desc"
                    , NazwaSql(Tablica), zmr.ReplaceAmrykany(kon_naz_skrot)
                    );
                    string[] a2 = { "DDOUT_ID" };
                    // The id returned is the highest DDOUT_ID of that table for the store,
                    // whatever its warehouse, group or date.
                    var r2 = pb1.SQL_Select(user, g, idurzadzenia, sql2, a2);
                    try
                    {
                        string numer = r2[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw:" + numer);
                        return numer;
                    }
                    catch (Exception e)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                        return "Błąd";
                    }
                }
                //błąd
                return t;
            }
            catch (Exception e)
            {
                // Errors from building or running the SQL are logged and reported as "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_inw:" + e.ToString());
                return "Błąd";
            }

        }
        //----------------------------------------

        private static string NazwaSql(string nazwa)
        {
            // Bracket-quotes an identifier and doubles any "]" inside it, so "ilosc2" becomes
            // "[ilosc2]" and "a]b" becomes "[a]]b]".
            return "[" + nazwa.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Turns a numeric text into a plain decimal literal or throws: empty text, commas,
        /// thousands separators and exponents give FormatException, values beyond decimal's range
        /// give OverflowException.
        /// </summary>
        private static string LiczbaDziesietnaSql(string liczba)
        {
            // Allows surrounding spaces, a leading sign and one decimal point, read in the
            // invariant culture, so " -1.50 " parses as -1.50.
            decimal d = decimal.Parse(liczba,
                System.Globalization.NumberStyles.AllowLeadingWhite
                | System.Globalization.NumberStyles.AllowTrailingWhite
                | System.Globalization.NumberStyles.AllowLeadingSign
                | System.Globalization.NumberStyles.AllowDecimalPoint,
                System.Globalization.CultureInfo.InvariantCulture);
            // Invariant formatting always writes "." and keeps the parsed scale, so the example
            // above becomes "-1.50".
            return d.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
