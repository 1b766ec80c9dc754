/*
 * Adds or updates order lines and finds or creates document headers for a caller identified by
 * user, g and a device id. Each web method returns a plain string: data on success, or error text
 * that starts with a Polish message. It never throws. The order-line method checks a cutoff
 * window, logs a correction header in [usunieto], then either updates the matching dok_zam_zawart
 * row or inserts a new one. It mirrors the change into [usunieto_zawart] and [dok_zam_komentarze].
 * mk_Dodaj_inw and mk_Dodaj_zwr return today's matching header id from a named table, inserting
 * one first if none matches. The two lookup methods turn a product code or short name into prod_id
 * and pass it to mk_Dodaj_inw_pozycje_pid.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.Services;
using System.Web.UI.WebControls;
using System.Web.Configuration;
using System.Data.SqlClient;
using System.Globalization;

namespace welrotix
{
    public partial class ws_esklep : System.Web.Services.WebService
    {
        /// <summary>
        /// Sets the quantity of one product in order zamid, in the column chosen by kurs. It reuses
        /// an existing line unless trybppd is "Dodaj". On success it returns
        /// "mk_Dodaj_zam_pozycje:" plus the normalized zamid. Every failure comes back as text, and
        /// anything written before the failure is kept.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_pozycje_pid_id_poz(string user, string g, string idurzadzenia, string zamid, string pid , string ilosc, string opis, string sklep_skrot, string odbiorca, string trybppd, string kurs, string id_poz)
        {
            // Turns a decimal comma into a dot so that decimal.Parse with InvariantCulture below
            // reads "2,5" as 2.5.
            ilosc = ilosc.Replace(",",".");
            // The token is checked with this operation name before anything else. A failed check
            // only returns error text and writes nothing.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje")) { return "mk_Dodaj_zam_pozycje-Błąd(1):"; }
            // zamid must pass mk_czy_liczba as an Integer before the cutoff query below puts it
            // into SQL.
            if (!mk_czy_liczba(zamid, NumberStyles.Integer)) { return "mk_Dodaj_zam_pozycje-Błąd danych:"; }

            // The delivery cutoff rules apply only when pb1.NIP equals one of these two values.
            // For every other value the method goes straight to the logging and saving below.
            if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
            {//te firmy mają dostawy coraz rzadziej więc muszą mieć możliwość skorygowania zamówień z soboty
                // dwyj is indexed in the order of dane: dwyj[0] is the order date and dwyj[1] is
                // id_grprod.
                string sql = string.Format( "Select top 1 data,id_grprod FROM [dok_zam] where zam_id={0}",zmr.ReplaceAmrykany(zamid));
                string[] dane = new[] { "data","id_grprod"};
                string[] dwyj = pb1.SQL_Select(user, g, idurzadzenia, sql,dane);
                DateTime data;
                string id_grprod;
                string datastr = dwyj[0];
                try
                {
                // Keeps only the leading ten characters in yyyy-MM-dd form. A shorter string makes
                // Substring throw, and the catch returns the raw text.
                datastr = datastr.Substring(0,10);//ze stringa zrzucam tylko true datę bez godzin i milisekund a potem konwertuję w datę.
                data = DateTime.ParseExact(datastr, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                id_grprod = dwyj[1];//id grupy produkcyjnej, dla której wyznaczam inną godzinę zamknięcia wprowadzania zamówień
                pb1.dologuIU(user, g, idurzadzenia,"data:"+data.ToString());
                }
                catch(Exception eks)
                {
                    // Returns at once with the unparsed value and the exception, so no correction
                    // header or line is written.
                    string komunikat = "mk_Dodaj_zam_pozycje-Błąd odczytu daty:" + datastr + ":" + eks.ToString();
                    return komunikat;

                }
                //funkcja dzieńTyg pozwala mi sprawdzić czy zamówienie jest na sobotę.
                //DateTime.Today.Date - pod wypchnięty czas jaki czasami jest wysyłany do bazy, poza interfejsem widać że datę zawierają ale czas jako 00:00:00.0000
                if (zmr.dzieńTyg(data).Equals("so")) 
                {
                    // For a Saturday order, a date earlier than today plus two days is refused. If
                    // today is Thursday, Saturday equals today+2 and falls to the hour check. If
                    // today is Friday, Saturday is only today+1 and is refused.
                    if(data < DateTime.Today.Date.AddDays(2))
                    {return "Zakaz wprowadzania zamówień na dzień:"+data.ToString();}
                    
                    if(data == DateTime.Today.Date.AddDays(2))
                    {
                        // Only the hour of the server's local clock is compared, so 9:59 still
                        // passes and 10:00 is refused.
                        if(DateTime.Now.Hour>=10)//W poniedziałek dostawy wyjeżdżają o 10:00. Aby nie psuć im logistyki, zamówienia muszą być dostarczone przed wyjazdem z bazy - czyli do 10:00.
                        {return "Zakaz wprowadzania zamówień na dzień:" + data.ToString() + ", po 10.";}
                    }
                }
                else
                {
                    // Other days follow the same two-day rule. An order for Wednesday placed on
                    // Monday equals today+2 and goes to the hour check. The same order placed on
                    // Tuesday is refused outright.
                    if(data < DateTime.Today.Date.AddDays(2))
                    {return "Zakaz wprowadzania zamówień na dzień:"+data.ToString();}
                    
                    if(data == DateTime.Today.Date.AddDays(2))
                    {//odczytuję id z grupy produkcyjnej, dzięki czemu mogę mieć dwie daty graniczne.
                        // id_grprod is compared as text, so the group must come back exactly as
                        // "10" to get the later 20:00 limit.
                        if(id_grprod.Equals("10"))
                        {
                        if(DateTime.Now.Hour>=20)//Dla tej grupy produkcyjnej zamówienia można wprowadzać do 20:00.
                        {return "Zakaz wprowadzania zamówień na dzień:" + data.ToString() + ", po 20.";}
                        }
                        else
                        {
                        if(DateTime.Now.Hour>=17)//W piatek dostawy wyjeżdżają o 17:00. Aby nie psuć im logistyki, zamówienia muszą być dostarczone przed wyjazdem z bazy - czyli do 17:00."
                        {return "Zakaz wprowadzania zamówień na dzień:" + data.ToString() + ", po 17.";}    
                        }
                    }
                }
            }


            // Any exception from here on, including the long and decimal parses, is logged. It is
            // then returned as "Błąd(2)" with the exception text.
            try
            {
            // A second token check, without the operation name, runs after the cutoff checks. Both
            // checks must pass.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "mk_Dodaj_zam_pozycje-Błąd(1):"; }
            // Each raw input is logged on its own before parsing, so a value that fails to parse
            // is still in the log.
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje");
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:zamid:" + zamid);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:prod_id:" + pid);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:id_poz:" + id_poz);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:ilosc:"+ilosc);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:opis:"+opis);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:sklep_skrot:" + sklep_skrot);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odbiorca:" + odbiorca);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:kurs:" + kurs);
                // Parsing and reformatting with InvariantCulture normalizes the ids that are put
                // into SQL. For example, "007" becomes "7".
                pid = long.Parse(pid, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                zamid = long.Parse(zamid, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                // decimal keeps the scale it was parsed with, so "2,50" ends up as "2.50", not
                // "2.5".
                ilosc = decimal.Parse(ilosc, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                // kurs becomes part of a column name such as [ilosc3], so it may contain only
                // digits. An empty kurs passes All and gives the column name [ilosc].
                if (!kurs.All(c => c >= '0' && c <= '9')) { return "mk_Dodaj_zam_pozycje-Błąd(2):kurs"; }
                // zmi.Wielkosc_opak_pid gets the product and quantity and must answer exactly
                // "OK". Any other answer is returned as the error message.
                string odp = zmi.Wielkosc_opak_pid(user, g, idurzadzenia, pb1, pid, ilosc);
            if (!odp.Equals("OK")) { string komunikat = "Błąd:" + odp; return komunikat; }
            // The login id resolved from sklep_skrot goes into usunieto.login_id and into the
            // line's zlogin_id.
            string login_id = zms.SYS_userID(user, g, idurzadzenia,
                                    zmr.ReplaceAmrykany(sklep_skrot));
            // Stays "0" if no correction header is found. It is written into usunieto_zawart
            // either way.
            string poprawiano_id = "0";
            #region dodaj informację o ponowym wypełnieniu, jeżeli dotyczy - cztery próby
            // Each pass looks for this caller's newest correction header for the order and stops
            // as soon as a positive id is found. Otherwise it inserts a header, and the next pass
            // reads it back. Normally pass one inserts and pass two finds it, so at most four
            // reads are made.
            for (int pp = 0; pp < 4; pp++)
            {

                try
                {
                    // komp is built as 'ANDR:' plus the device id, exactly as in the insert below,
                    // so this lookup matches rows that the insert wrote.
                    string sql3 = string.Format(
                        @"SELECT top 1 poprawiano_id FROM [usunieto] where id_dokumentu={0} and rodzaj='zamowienia' and login_id={1} and kto_usunol='{2}' and komp='ANDR:'+'{3}' order by poprawiano_id desc"
                        , zmr.ReplaceAmrykany(zamid), login_id, zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia));
                    string[] dane3 = new[]
                    {
                            "poprawiano_id"
                    };
                    string[] dwyj3 = pb1.SQL_Select(user, g, idurzadzenia, sql3, dane3);

                    poprawiano_id = dwyj3[0];
                    pb1.dologuIU(user, g, idurzadzenia, "poprawiano_id:" + poprawiano_id);
                    if (zmr.varlong(poprawiano_id) > 0) { break; }


                    // The header copies zam_id, konh_id and data from dok_zam with operation
                    // 'popraw'. If zam_id has no dok_zam row, nothing is inserted and all four
                    // passes run.
                    string zapytsql = string.Format( @"Insert into [usunieto] (
                                rodzaj,id_dokumentu,id_kontrahenta,data_dokumentu,data_usuniecia,operacja,login_id,kto_usunol,komp,ip
                                ) select top 1 'zamowienia',zam_id,konh_id,data,getdate(),'popraw',{0},'{2}','ANDR:'+'{3}',''
                                from dok_zam where zam_id={1}"
                            , login_id, zmr.ReplaceAmrykany(zamid), zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia));
                    pb1.WykonajIIN(user, g, idurzadzenia,zapytsql);

                }
                #region trycatch
                catch (Exception eks) { 
                    // An error is only logged. The loop and the rest of the method continue, so
                    // the order line is still saved.
                    pb1.dologuIU(user, g, idurzadzenia,"Błąd ododania usunieto:"+ eks.ToString());
                }
                #endregion
            }
            #endregion
            // "0" means no existing line; the lookup below overwrites it.
            string countt = "0";
            #region pobranie countt i id_poz
                try
                {
                    string sql;
                    // With no id_poz, the first line found for this product in the order is used.
                    // Otherwise the exact line position is required.
                    if (id_poz.Equals(""))
                    {
                        sql = string.Format(@"SELECT top 1 countt,id_poz FROM [dok_zam_zawart] where zam_id={0} and prod_id={1}"
                            , zmr.ReplaceAmrykany(zamid), pid);
                    }
                    else
                    {
                        // A non-numeric id_poz throws here. The catch below then ends the method
                        // with an error.
                        id_poz = long.Parse(id_poz, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                        sql = string.Format(@"SELECT top 1 countt,id_poz FROM [dok_zam_zawart] where zam_id={0} and prod_id={1} and id_poz={2}"
                            , zmr.ReplaceAmrykany(zamid), pid, id_poz);
                    }
                    string[] dane = new[]
                    {
                        "countt",
                            "id_poz"
                    };
                    string[] dwyj = pb1.SQL_Select(user, g, idurzadzenia, sql, dane);
                    // Both values are replaced by the row found. id_poz becomes the position of
                    // the matched line, which the update path uses later.
                    countt = dwyj[0];
                    id_poz = dwyj[1];
                    pb1.dologuIU(user, g, idurzadzenia, "countt:" + countt);
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + id_poz);
                }
                catch (Exception eks)
                {
                    // A failed lookup ends the method before any line is changed. A correction
                    // header written above stays in place.
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje(countt):" + eks.ToString());
                    countt = "0";
                    id_poz = "-1";
                    return "mk_Dodaj_zam_pozycje-Błąd(2):" + eks.ToString();
                }
            #endregion
                pb1.dologuIU(user, g, idurzadzenia, "0countt:" + countt);
                pb1.dologuIU(user, g, idurzadzenia, "0countt:" + trybppd);
            // Additive updating is switched on only when pb1.NIP equals this one value.
            bool Kurs_w_aktualizacji_zam=false;
                if(pb1.NIP.Equals("5751893745"))
                {
                    Kurs_w_aktualizacji_zam = true;
                }
                #region aktualizacja
                // The update path runs only when a line was found and trybppd is not "Dodaj". With
                // "Dodaj", a new line position is always created, even if the product is already
                // in the order.
                if (!countt.Equals("0") && !countt.Equals("") && !trybppd.Equals("Dodaj"))
            {
                pb1.dologuIU(user, g, idurzadzenia, "1countt:" + countt);
                    string sql;
                    // kurs wskazuje kolumnę ilości, której dotyczy zamówienie.
                    // W bazie o tym NIP ilość jest dopisywana do dotychczasowej zamiast ją nadpisywać.
                    if (Kurs_w_aktualizacji_zam == true)
                    {
                        // Adds to the stored amount. For example, ilosc2 = 5 with ilosc "3" and
                        // kurs "2" leaves ilosc2 = 8. ilosc_wds is set to 1 and zlogin_id to the
                        // login.
                        sql = string.Format(
                           @"update t set 
                          [ilosc{7}]=[ilosc{7}]+{0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where zam_id={3} and prod_id={4} and countt={5}"
                            , zmr.ReplaceAmrykany(ilosc.Replace(", ", ".")), "1", "", zmr.ReplaceAmrykany(zamid), pid, countt, login_id,zmr.ReplaceAmrykany(kurs));
                    }
                    else
                    {
                        // Replaces the stored amount. With the same inputs, ilosc2 = 5 becomes 3.
                        sql = string.Format(
                            @"update t set 
                        [ilosc{7}]={0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where countt={5} and zam_id={3} and prod_id={4} ",
                            zmr.ReplaceAmrykany(ilosc.Replace(", ", ".")), "1", "", zmr.ReplaceAmrykany(zamid), pid, countt, login_id, zmr.ReplaceAmrykany(kurs));
                    }
                    
                    // The line is updated before the copy below, so usunieto_zawart receives the
                    // quantity after the change.
                    pb1.WykonajUPD(user, g, idurzadzenia, sql);
                    // poprawiano_id is "0" unless a lookup returned something else, so the copy is
                    // skipped only when that value is an empty string.
                    if (!poprawiano_id.Equals(""))
                    {
                        // Copies the updated line under poprawiano_id, taking the quantity from
                        // the same ilosc{kurs} column that was just written.
                        string sql2 = string.Format(@"Insert into [usunieto_zawart] (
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
                            , poprawiano_id, zmr.ReplaceAmrykany(zamid), pid, countt, zmr.ReplaceAmrykany(kurs));
                        pb1.WykonajIIN(user, g, idurzadzenia, sql2);
                    }
                    #region jeżeli ilość 0 to skasuj pozycję
                    // Setting a quantity of "0" then deletes every line of the whole order whose
                    // nine quantity columns are all zero, not only this product's line.
                    if (ilosc.Equals("0"))
                        {sql = string.Format(
                           @"delete from dok_zam_zawart where zam_id={0} and ilosc1=0 and ilosc2=0 and ilosc3=0 and ilosc4=0 and ilosc5=0 and ilosc6=0 and ilosc7=0 and ilosc8=0 and ilosc9=0", zmr.ReplaceAmrykany(zamid));
                            pb1.WykonajDEL(user, g, idurzadzenia, sql);    
                        }
                    #endregion
                    #region jeżeli niepusty odbiorca to skoryguj opis odbiorcy
                    // Each call with a non-empty odbiorca adds a new comment row, copied from the
                    // updated line with wyjazd 0. Earlier comment rows are not changed.
                    if (!odbiorca.Equals(""))
                    {
                        string sql2 = string.Format(@"Insert into [dok_zam_komentarze] (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                            select top 1 
                            zam_id,prod_id,id_poz,0
                            ,'{0}'
                            from dok_zam_zawart as t where zam_id={1} and prod_id={2} and countt={3}"
                             ,zmr.ReplaceAmrykany(odbiorca),zmr.ReplaceAmrykany(zamid), pid,countt);
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odb:"+sql2);
                        pb1.WykonajIIN(user, g, idurzadzenia, sql2);
                    }
                    #endregion
                }
                #endregion
                #region dodaj
                else
                {

                    // Insert path: there is no existing line, or trybppd is "Dodaj".
                    pb1.dologuIU(user, g, idurzadzenia, "2countt:" + countt);
                    try
                    {
                        // The new position is the highest id_poz in the order plus one. For
                        // example, a highest of 4 gives 5. Any error while reading or converting
                        // falls back to "1".
                        string sql3 = string.Format(
                        @"SELECT top 1 id_poz FROM [dok_zam_zawart] where zam_id={0} order by id_poz desc"
                        , zmr.ReplaceAmrykany(zamid));
                        string[] dane3 = new[]
                    {
                            "id_poz"
                    };
                        string[] dwyj3 = pb1.SQL_Select(user, g, idurzadzenia, sql3, dane3);

                        pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + dwyj3[0]);
                        id_poz = dwyj3[0];
                        try
                        {
                            id_poz = (zmr.varlong(id_poz) + 1).ToString();
                        }
                        catch
                        {
                            id_poz = "1";
                        }


                    }
                    catch { id_poz = "1"; }
                    #region jeżeli ilos niepusta, dodaj pozycję
                    // A zero quantity on the insert path adds no line.
                    if (!ilosc.Equals("0"))
                    {
                        
                        // The row is selected from produkty by prod_id, so an unknown product
                        // inserts nothing. kurs picks which ilosc column receives the quantity.
                        string sql = string.Format(@"Insert into [dok_zam_zawart] (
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
                            , zmr.ReplaceAmrykany(zamid), id_poz
                            , zmr.ReplaceAmrykany(ilosc.Replace(",", "."))
                            , pid, "1", login_id,zmr.ReplaceAmrykany(kurs));
                        pb1.WykonajIIN(user, g, idurzadzenia, sql);
                    }
                    #endregion ponowne wypełnienie
                    // Written even when no line was inserted. It records the zam_id, the new
                    // id_poz, the requested quantity and poprawiano_id.
                    string sql2 = string.Format(@"Insert into [usunieto_zawart] (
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
                        , zmr.ReplaceAmrykany(zamid), id_poz, zmr.ReplaceAmrykany(ilosc.Replace(",", ".")), pid, "1", poprawiano_id);
                    pb1.WykonajIIN(user, g, idurzadzenia, sql2);
                    #region jeżeli odbiorca jest niepusty - dodaj go w komentarzach
                    // The comment is keyed by the new id_poz. If no line was inserted, the select
                    // finds no row and no comment is written.
                    if (!odbiorca.Equals(""))
                    {
                        string sql3 = string.Format(@"Insert into [dok_zam_komentarze] (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                            select top 1 
                            zam_id,prod_id,id_poz,0
                            ,'{0}'
                            from dok_zam_zawart as t where zam_id={1} and prod_id={2} and id_poz={3}"
                        , zmr.ReplaceAmrykany(odbiorca),zmr.ReplaceAmrykany(zamid), pid, id_poz);
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odb:" + sql3);
                        pb1.WykonajIIN(user, g, idurzadzenia, sql3);
                    }
                    #endregion
                }
                #endregion


            // For example, zamid "0042" is returned as "mk_Dodaj_zam_pozycje:42" after the
            // normalization above.
            string res = "mk_Dodaj_zam_pozycje:" + zamid;
            return res;
            

            }
            catch (Exception eks)
            {
                // Logged as an error, then returned to the caller as text instead of being thrown.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje:" + eks.ToString());
                string komunikat = "mk_Dodaj_zam_pozycje-Błąd(2):" + eks.ToString();
                return komunikat;
            }
        }

        /// <summary>
        /// Returns the DDOUT_ID of the header in table TablDST that matches the warehouse,
        /// production group and shop short name under today's date condition. If none matches, it
        /// inserts a header and returns the newest match. Failures return "Błąd", and an empty id
        /// returns "!pusta!".
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_inw(string user, string g, string idurzadzenia, string TablDST, string kon_naz_skrot, string Magazyn, string Sklep, string GrupaProd)
        {
            #region błąd 1
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_inw")) { return "Błąd"; }
            #endregion

            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw:" + kon_naz_skrot);
                string sql;
                // Names are turned into ids through subqueries. An unknown warehouse, group or
                // shop becomes 0 through isnull and so matches rows stored with 0. The date
                // condition on D.ddout_data_wyst comes from zmr.Dat with today's date.
                sql = string.Format(
                          @"SELECT top 1 DDOUT_ID FROM {0}  as d
                        where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                        and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                        and   id_sklepu = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                        and {4}
                        "
                    , NazwaTabeli(TablDST)
                    , zmr.ReplaceAmrykany(Magazyn)
                    , zmr.ReplaceAmrykany(GrupaProd)
                    ,zmr.ReplaceAmrykany(kon_naz_skrot)  
                    , zmr.Dat(user, g, idurzadzenia, DateTime.Today, "D.ddout_data_wyst",DateTime.Today));
                string[] dane = new[]
    {
            "DDOUT_ID"
    };
                // The same SQL text is reused below, with an order by added, to read back the
                // header after it is inserted.
                string[] dwyj = pb1.SQL_Select(user, g, idurzadzenia, sql, dane);
                #region jest juz subiekt
                // A non-empty id means a header already exists. It is returned, so repeated calls
                // reuse one header instead of adding more.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + dwyj[0]);
                    if (!dwyj[0].Equals(""))
                    { return dwyj[0]; }
                }
                catch (Exception eks)
                {
                    // A read error is only logged, and a new header is created anyway.
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + eks.ToString());
                }
                #endregion
                // These helpers return SQL fragments that are placed into the insert unquoted:
                // num_ndok, DDOUT_NUMER and RodzDok.
                string sql_numndok = zmi.Get_Sql_numndok(user, g, idurzadzenia,
                    TablDST, kon_naz_skrot, Magazyn, GrupaProd, Sklep, "", "0", zmi.typnum(),"","");
                string numerstr = zmi.Get_Sql_numerstr(user, g, idurzadzenia,
                    TablDST, kon_naz_skrot, Magazyn, GrupaProd, Sklep, "", "0", zmi.typnum(), "", "");
                string sql_RodzDok = zmi.Get_Sql_rodzdok(TablDST);

                pb1.dologuIU(user, g, idurzadzenia, Magazyn);
                string zapytsql;
                // Placeholders in use: {0} shop short name, {3} table, {4} numerstr, {5} status
                // "1", {7} warehouse, {9} num_ndok, {10} RodzDok, {11} production group. The
                // argument order must stay in line with these indexes.
                zapytsql = string.Format(@"
                                Insert into {3}(DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,id_sklepu,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,RodzDok
                                        ,id_grprod
) 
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
                    , zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(), NazwaTabeli(TablDST)
                    , numerstr, "1", "", zmr.ReplaceAmrykany(Magazyn), user, sql_numndok, sql_RodzDok
                    , zmr.ReplaceAmrykany(GrupaProd));
                pb1.dologuIU(user, g, idurzadzenia, zapytsql);
                // Only the exact text "wykonano" counts as success. Any other answer is returned
                // to the caller, and an empty answer becomes "!pusta!".
                string res=pb1.WykonajIIN_pusta(user, g, idurzadzenia, zapytsql);
                
                if (res.Equals("wykonano"))
                {
                    #region odczyt nowego dodanego

                    // Newest first, so the header just inserted is returned when several rows
                    // match.
                    string sql2 = sql + " order by DDOUT_ID desc"; string[] dane2 = new[]
    {
            "DDOUT_ID"
    };
                    string[] dwyj2 = pb1.SQL_Select(user, g, idurzadzenia, sql2, dane2);

                    try
                    {
                        string DDOIN_id = (dwyj2)[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw:" + DDOIN_id);
                        // An empty read-back is returned as "!pusta!", not as an empty string.
                        if (DDOIN_id.Equals("")) { DDOIN_id = "!pusta!"; };
                        return DDOIN_id ;
                    }
                    catch(Exception eks)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + eks.ToString());
                        return "Błąd";
                    }
                    #endregion

                }
                else { if (res.Equals("")) { res = "!pusta!"; }; return res; }


            }
            catch (Exception eks)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_inw:" + eks.ToString());
                return "Błąd"; 
            }
        }

        /// <summary>
        /// Like mk_Dodaj_inw, but for the TablZWR table and matched on konh_id. It also requires a
        /// numer_dok_wis prefix or exact number derived from NazwaZadania and ddout_id. It returns
        /// an existing or newly inserted DDOUT_ID, and "Błąd" on failure.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zwr(string user, string g, string idurzadzenia, string TablZWR, string kon_naz_skrot,
                string Magazyn, string Sklep, string GrupaProd,string ddout_id, string NazwaZadania)
        {
            #region błąd 1
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zwr")) { return "Błąd"; }
            #endregion
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:" + kon_naz_skrot);
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:1");
                string sql;
                string numer_dok_wis_war = "";
                #region sprawdzenie czy już jest dokument statement

                string sql_rodzdok = "Z";
                // Maps the task name to a document-number prefix. Any unlisted name keeps "Z", and
                // "BN" and the BRAKI tasks share "B".
                switch(NazwaZadania){
                    #region case
                    case "ZWROTY KOD-ILOŚĆ":
                        sql_rodzdok = "Z";
                        break;
                    case "BN":
                        sql_rodzdok = "B";
                        break;
                    case "DEGUSTACJE":
                    case "DEGUSTACJE NA GRUPY":
                        sql_rodzdok = "D";
                        break;
                    case "NADWYŻKI W DOSTAWIE":
                    case "NADWYŻKI W DOSTAWIE NA GRUPY":
                        sql_rodzdok = "N";
                        break;
                    case "ZWROT JAKOŚCIOWY WYBRAKÓW":
                    case "ZWROT JAKOŚCIOWY WYBRAKÓW NA GRUPY":
                        sql_rodzdok = "ZJ";
                        break;
                    case "BRAKI W DOSTAWIE":
                    case "BRAKI W DOSTAWIE NA GRUPY":
                        sql_rodzdok = "B";
                        break;
                    #endregion
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2");
                // Without a ddout_id, any document whose number starts with the prefix matches.
                // For "Z", numbers starting with "ZJ" are excluded, because "ZJ" also starts with
                // "Z". The prefix "ZJ" has length 2, which gives substring(numer_dok_wis,1,2) =
                // 'ZJ'.
                if ((ddout_id.Equals("")) | ddout_id .Equals( "0") )
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2a");
                    numer_dok_wis_war = " and substring(numer_dok_wis,1," + sql_rodzdok.Length + ") = '" + sql_rodzdok + "'" + (sql_rodzdok.Equals("Z") ? " and substring(numer_dok_wis,1,2) <> 'ZJ'" : "");
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2b");
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2c");
                    // With a ddout_id, the exact number is prefix plus id. For example, "D" with
                    // "123" gives 'D123', and the insert below stores the same value in
                    // numer_dok_wis.
                    sql_rodzdok = sql_rodzdok + zmr.ReplaceAmrykany(ddout_id);
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2d");
                    numer_dok_wis_war = " and numer_dok_wis = '" + sql_rodzdok + "'";
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2e");
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:numer_dok_wis_war:" + numer_dok_wis_war);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2f");
                // {5} already begins with " and", so it sits directly before the date condition
                // {4} from zmr.Dat.
                sql = string.Format(@"SELECT top 1 DDOUT_ID FROM {0}  as t
                    where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                    and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                    and   konh_id   = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                    {5}
                    and   {4}
                    ",
                    NazwaTabeli(TablZWR), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), 
                    zmr.ReplaceAmrykany(kon_naz_skrot),
                    zmr.Dat(user, g, idurzadzenia, DateTime.Today, "t.ddout_data_wyst", DateTime.Today)
                               ,
                               numer_dok_wis_war);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:komenda2:" + sql);
                string[] dane = new[]
                {
                        "DDOUT_ID"
                };
                string[] dwyj = pb1.SQL_Select(user, g, idurzadzenia, sql, dane);
                #region jest juz subiekt
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:jest już dokument:" + dwyj[0]);
                    if (!dwyj[0].Equals(""))
                    { return dwyj[0]; }
                }
                catch (Exception eks)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zwr:Błąd odczytu numeru dodanego dokumentu (1029a):" + eks.ToString());
                }
                #endregion
                #endregion
                #region jak nie ma, tworzysz nowy
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:magazyn:" + Magazyn);
                
                // Stays empty. It is passed to the numbering helpers and also used as {14}, so
                // id_sklepu is looked up with KONH_NAZ_SKROT = ''.
                string KONH_ID = "";

                string sql_numndok = zmi.Get_Sql_numndok(user, g, idurzadzenia,
                    zmr.ReplaceAmrykany(TablZWR), zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), KONH_ID, "", "0", "M", "", "");
                string numerstr = zmi.Get_Sql_numerstr(user, g, idurzadzenia, zmr.ReplaceAmrykany(TablZWR), zmr.ReplaceAmrykany(kon_naz_skrot),
                    zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), KONH_ID, "", "0", "M", "", "");
                string sql_RodzDok = zmi.Get_Sql_rodzdok(TablZWR);
                
                // Stored as STATUS_ID: "1" normally, and "0" when pb1.NIP equals either of the two
                // values checked in the order method.
                string numer_sort = "1";
                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089")) { numer_sort = "0"; } 
                

                // The smz_id fragment for this contractor is placed unquoted as {15}.
                string smzid_str = zmi.Get_smz_id(user, g, idurzadzenia, kon_naz_skrot, "0", "0");
                string zapytsql;
                // Mapping: {0} contractor → KONH_ID, {5} numer_sort → STATUS_ID, {7} warehouse,
                // {8} user → FAKOUT_WYST, {9} num_ndok, {10} group, {11} prefix → numer_dok_wis,
                // {12} numerstr → DDOUT_NUMER, {13} RodzDok, {14} KONH_ID → id_sklepu, {15}
                // smz_id.
                zapytsql = string.Format(@"
                            Insert into {3}(DDOUT_DATA_WYST
                            ,DDOUT_DATA_SPRZ
                            ,KONH_ID
                            ,STATUS_ID
                            ,MAGAZYN_ID
                            ,DDOUT_NUMER
                            ,num_ndok
                            ,FAKOUT_WYST
                            ,id_grprod,numer_dok_wis,RodzDok,id_sklepu,smz_id) 
                            Values(
                            getdate()
                            ,getdate()
                            ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            ,'{5}'
                            ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                            ,{12}
                            ,{9}
                            ,'{8}'
                            ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{10}'), 0)
                            ,'{11}'
,{13}
                            ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{14}'),0)
                            ,{15}
                            )"
                    , zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(), NazwaTabeli(TablZWR)
                    , "", numer_sort, "", zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user), sql_numndok, zmr.ReplaceAmrykany(GrupaProd), sql_rodzdok, numerstr, sql_RodzDok, KONH_ID, smzid_str);
                string res = pb1.WykonajIIN_pusta(user, g, idurzadzenia, zapytsql);
                if (res.Equals("wykonano"))
                {
                    #region odczyt nowego dodanego czekaj aż się wykona
                    string dodanydd = "";
                    // After the insert, the newest row whose FAKOUT_WYST is this user is read up
                    // to ten times. The loop stops at the first non-empty id. Other filters are
                    // not applied, so this is the user's latest row in the table.
                    for (int pp = 0; pp < 10; pp++)
                    {
                        string sql2 = string.Format(
                            @"SELECT top 1 DDOUT_ID FROM {0} where FAKOUT_WYST='{1}' order by DDOUT_ID desc"
                        , NazwaTabeli(TablZWR), zmr.ReplaceAmrykany(user));
                        string[] dane2 = new[]
    {
            "DDOUT_ID"
    };
                        string[] dwyj2 = pb1.SQL_Select(user, g, idurzadzenia, sql2, dane2);

                        try
                        {
                            dodanydd = (dwyj2)[0];
                            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:(" + pp + ")" + dodanydd);
                            if (!dodanydd.Equals("")) break;
                        }
                        catch (Exception eks)
                        {
                            pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zwr:Błąd odczytu numeru dodanego dokumentu (1029a):(" + pp + ")" + eks.ToString());
                            // The error text is kept as the result. If the final pass also fails,
                            // that text is what the caller receives.
                            dodanydd = "mk_Dodaj_zwr:Błąd:" + eks.ToString();
                        }
                    }
                    if (dodanydd.Equals("")) { dodanydd = "!pusta!"; };
                    return dodanydd;
                    #endregion

                }
                else
                {
                    // An empty execution result is reported as "Brak informacji". Any other
                    // non-success text is passed through unchanged.
                    if (res.Equals("")) { return "mk_Dodaj_zwr:Brak informacji"; } else
                    { return res; }
                }
                #endregion

            }
            catch (Exception eks)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zwr:" + eks.ToString());
                return "Błąd";
             
            }
        }
        /// <summary>
        /// Finds the first product with this non-empty code whose DOZAM is not 0, then adds the
        /// quantity through mk_Dodaj_inw_pozycje_pid. No token check runs in this method before the
        /// product lookup.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_inw_pozycje_pkod(string user, string g, string idurzadzenia, string TablDST,
            string ZwrotId, string prod_kod, string Ilosc)
        {
            // Comma to dot, so that the quantity reaches mk_Dodaj_inw_pozycje_pid with a dot
            // separator.
            Ilosc = Ilosc.Replace(",", ".");
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pkod:prod_kod:" + prod_kod);
            string prod_id2 = "0";
            #region odczyt prod_id
            string sql;
            // prod_kod<>'' means an empty code never matches, so an empty prod_kod ends as "Brak
            // ASORTYMENTU".
            sql = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_kod='{0}' AND DOZAM<>0"
                           , zmr.ReplaceAmrykany(prod_kod));
            string[] dane = new[]
            {
                    "prod_id"
            };
            string[] dwyj = pb1.SQL_Select(user, g, idurzadzenia, sql, dane);
            #region znajdź prod_id
            // A read error leaves prod_id2 as "0", which is then reported as a missing product.
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + dwyj[0]);
                prod_id2 = dwyj[0];
            }
            catch
            {
                prod_id2 = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu pid");
            }
            #endregion
            #endregion

            // Both "0" and an empty id mean no product was found, so the error names the code that
            // was sent.
            if ((prod_id2 .Equals("0"))||(prod_id2.Equals("")))
                {
                    return "Brak ASORTYMENTU :" + prod_kod;
                }
            #region dodaj
            string res;
            // The result of the pid variant is returned as is, except that an empty string becomes
            // "!pusta!".
            res=mk_Dodaj_inw_pozycje_pid(user, g, idurzadzenia, TablDST, ZwrotId, prod_id2, Ilosc);
            if(res.Equals(""))
            {res="!pusta!";}
            return res;
            #endregion
            
        }
        /// <summary>
        /// Same flow as the code-based variant, but it matches prod_naz_skrot. It only requires a
        /// non-empty product code, with no DOZAM filter.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_inw_pozycje(string user, string g, string idurzadzenia, string TablDST,
            string ZwrotId, string prod_skrot, string Ilosc)
        {
            Ilosc = Ilosc.Replace(",", ".");
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje:prod_skrot:" + prod_skrot);
            string prod_id2 = "0";
            #region odczyt prod_id
            string sql;
            sql = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_naz_skrot='{0}'"
                           , zmr.ReplaceAmrykany(prod_skrot));
            string[] dane = new[]
            {
                    "prod_id"
            };
            string[] dwyj = pb1.SQL_Select(user, g, idurzadzenia, sql, dane);
            #region znajdź prod_id
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + dwyj[0]);
                prod_id2 = dwyj[0];
            }
            catch
            {
                prod_id2 = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu pid");
            }
            #endregion
            #endregion

            // No match is reported with the short name that was sent.
            if ((prod_id2.Equals("0")) || (prod_id2.Equals("")))
            {
                return "Brak ASORTYMENTU :" + prod_skrot;
            }
            #region dodaj
            string res;
            // An empty result from the pid variant becomes "!pusta!" before it is returned.
            res = mk_Dodaj_inw_pozycje_pid(user, g, idurzadzenia, TablDST, ZwrotId, prod_id2, Ilosc);
            if (res.Equals(""))
            { res = "!pusta!"; }
            return res;
            #endregion

        }

        /// <summary>
        /// Wraps a name in square brackets and doubles each ']' inside it. For example, "a]b"
        /// becomes "[a]]b]". It is used for every table name taken from TablDST or TablZWR.
        /// </summary>
        private static string NazwaTabeli(string nazwa)
        {
            return "[" + nazwa.Replace("]", "]]") + "]";
        }

    }
}
