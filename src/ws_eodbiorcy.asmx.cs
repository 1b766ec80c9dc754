/*
 * Lets a mobile device check whether an order can still be changed and add or change product lines
 * in orders stored in dok_zam and dok_zam_zawart, by building SQL text with string.Format and
 * running it through the pb1 helpers. The three lookup methods find a product id from a product
 * code or short name and pass it to mk_Dodaj_zam_pozycje_pid or mk_Dodaj_zam_pozycje_pid_id_poz.
 * mk_Dodaj_zam_pozycje_pid checks the token, validates the numeric inputs, applies date cutoffs
 * for some NIP values and checks the package size. It then finds or creates an audit header in
 * usunieto, updates or inserts the order line, copies that line to usunieto_zawart and can attach
 * a recipient comment. Replies are plain strings: error texts, "!pusta!" for an empty result, or
 * the order id on success. Several branches depend on fixed pb1.NIP values.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.ServiceModel;
using System.Data.SqlClient;


namespace welrotix
{
    public partial class ws_eodbiorcy : System.Web.Services.WebService
    {
        //*********************************************************
        //       **mk_czy_mozna_modyfikowac_inwetarzycaje**
        //********************************************************
        [WebMethod]
        public string mk_czy_mozna_modyfikowac_inwetarzycaje(String user, String g, String idurzadzenia, String sklep_skrot, String grupaPr, string dni, String tryb)
        {
            // zwrot holds the reply. "Błąd" means a token or runtime failure, and "!pusta!" means
            // the check does not run for this installation.
            string zwrot = "";
            long zm;
            string sqlWar, SQL;
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_czy_mozna_modyfikowac_inwetarzycaje") == false)
                {
                    zwrot = "Błąd";
                    return zwrot;
                }
                zwrot = "";
                // Only one NIP value runs the query. Every other installation gets "!pusta!"
                // without any database access.
                if (pb1.NIP.Equals("6412035347") == false)
                {
                    zwrot = "!pusta!";
                    return zwrot;

                }

                zm = 0;
                // dni is a day offset from today. For example, "1" makes every date condition
                // built below refer to tomorrow.
                zm = zmr.varlong(dni);
                // sqlWar is a product-group filter written against dz.ID_GRPROD. It is rewritten
                // at the end so that it filters the produkty rows of the outer query instead.
                sqlWar = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD"
                , zmr.ReplaceAmrykany(grupaPr)
                );

                // xuserid is the login id of the shop, taken from its short name. It is matched
                // against login_id in the usunieto subquery.
                string xuserid = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));

                // Returns a row only when some active product (prod_on and act_sale nonzero) has
                // no order line for this shop's contractor under date condition {1} and no
                // usunieto_zawart record with this login, user and 'ANDR:'-prefixed device under
                // date condition {5}. The contractor is looked up by short name and falls back to
                // 0 when it is not found. Placeholder {4} is filled with an empty string.
                SQL = string.Format(@"SELECT 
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
                                ) is null"
                    , zmr.ReplaceAmrykany(sklep_skrot)
                    , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(zm), "Dz.DATA", DateTime.Today.AddDays(zm)),
                    zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(zm), "0"),
                    zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(zm - 7), "Dz.DATA", System.DateTime.Today.AddDays(zm - 7)),
                    ""
                    , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(zm), "usunieto.DATA_DOKUMENTU", DateTime.Today.AddDays(zm)),
                    xuserid,
                    zmr.ReplaceAmrykany(user),
                    zmr.ReplaceAmrykany(idurzadzenia)

                    );



                // Appended directly after the last "is null", so a non-empty sqlWar must begin
                // with its own connective. Replace is case sensitive, so only a lowercase "dz."
                // prefix becomes "p.".
                SQL += sqlWar.Replace("dz.", "p.");
                SQL += string.Format(@"
                        order by p.prod_numer_id"
                    );
                // Only the jest column is read. The separators "#" and "!@$!" go to
                // pb1.SQL_SelectStr_pusta, which builds the reply string.
                String[] zwr = new String[] { "jest" };
                zwrot = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, SQL, zwr, "#", "!@$!");

            }

            catch (Exception e3)
            {
                {
                    // Any exception is logged under the method name, and the reply becomes "Błąd".
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_czy_mozna_modyfikowac_inwetarzycaje:" + e3.ToString());
                    zwrot = "Błąd";
                }
                ;
            }


            return zwrot;

        }
        //*********************************************************
        //       **mk_Dodaj_zam_pozycje_pkod**
        //********************************************************
        [WebMethod]
        public string mk_Dodaj_zam_pozycje_pkod(String user, String g, String idurzadzenia, String zamid, String prod_kod, String ilosc, String opis, String sklep_skrot, String odbiorca, String trybppd, string kurs)

        {
            // Normalises the decimal separator to a dot, so "2,5" reaches the numeric check in
            // mk_Dodaj_zam_pozycje_pid as "2.5".
            ilosc = ilosc.Replace(",", ".");

            // No token check happens here. The token is checked inside mk_Dodaj_zam_pozycje_pid
            // after the product lookup.
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje_pkod:prod_kod:" + prod_kod);
            string pid = "0";
            // Looks the product up by its code. Empty codes and products with DOZAM = 0 are
            // excluded, so they are reported as missing.
            string sqlSel = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_kod='{0}' AND DOZAM<>0",
                zmr.ReplaceAmrykany(prod_kod)
                );
            String[] zwr = new String[] { "prod_id" };
            String[] wykon = pb1.SQL_Select(user, g, idurzadzenia, sqlSel, zwr);
            try
            {
                // If the select returned no element, indexing throws, the catch logs the failure
                // and pid stays "0".
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + wykon[0]);
                pid = wykon[0];
            }
            catch
            {
                pid = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu pid");

            }
            // Both "0" and an empty string count as not found. The reply echoes the code that was
            // sent.
            if (pid.Equals("0") || pid.Equals(""))
            {
                return "Brak ASORTYMENTU :" + prod_kod;
            }

            // Delegates all checks and writes. An empty reply is turned into "!pusta!".
            String str = mk_Dodaj_zam_pozycje_pid(user, g, idurzadzenia, zamid, pid, ilosc, opis, sklep_skrot, odbiorca, trybppd, kurs);
            if (str.Equals("")) { str = "!pusta!"; }
            return str;
        }
        //*********************************************************
        //       **mk_Dodaj_zam_pozycje**
        //********************************************************
        [WebMethod]
        public string mk_Dodaj_zam_pozycje(String user, String g, String idurzadzenia, String zamid, String prod_skrot, String ilosc, String opis, String sklep_skrot, String odbiorca, String trybppd, string kurs)

        {
            // The same comma-to-dot normalisation as in the code-based lookup.
            ilosc = ilosc.Replace(",", ".");

            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:prod_skrot:" + prod_skrot);
            string pid = "0";
            // Works the same way as mk_Dodaj_zam_pozycje_pkod but matches prod_naz_skrot and has
            // no DOZAM filter, so products excluded there can be found here.
            string sqlSel = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_naz_skrot<>'' and prod_naz_skrot='{0}'",
                zmr.ReplaceAmrykany(prod_skrot)
                );
            String[] zwr = new String[] { "prod_id" };
            String[] wykon = pb1.SQL_Select(user, g, idurzadzenia, sqlSel, zwr);
            // A missing row makes indexing throw, which leaves pid at "0" and produces the
            // missing-product reply.
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + wykon[0]);
                pid = wykon[0];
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

            // An empty reply from the delegate becomes "!pusta!".
            String str = mk_Dodaj_zam_pozycje_pid(user, g, idurzadzenia, zamid, pid, ilosc, opis, sklep_skrot, odbiorca, trybppd, kurs);
            if (str.Equals("")) { str = "!pusta!"; }
            return str;
        }

        //*********************************************************
        //       **mk_Dodaj_zam_pozycje_id_poz**
        //********************************************************
        [WebMethod]
        public string mk_Dodaj_zam_pozycje_id_poz(String user, String g,
            String idurzadzenia, 
            String zamid,
            String prod_skrot,
            String ilosc,
            String opis, 
            String sklep_skrot,
            String odbiorca,
            String trybppd
            , string kurs
            , string id_poz
            )
            
        {
            // Normalises the decimal separator before the quantity is passed on.
            ilosc = ilosc.Replace(",", ".");

            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:prod_skrot:" + prod_skrot);
            // The product id is resolved by zms.SYS_PID from the short name rather than by an
            // inline query.
            string pid = zms.SYS_PID(user, g, idurzadzenia, zmr.ReplaceAmrykany(prod_skrot));
            if (pid.Equals("0") || pid.Equals(""))
            {
                return "Brak ASORTYMENTU :" + prod_skrot;
            }

            // Forwards the caller's id_poz along with the other arguments. An empty reply becomes
            // "!pusta!".
            String str = mk_Dodaj_zam_pozycje_pid_id_poz(user, g, idurzadzenia, 
                zamid, pid, ilosc, opis, sklep_skrot, odbiorca, trybppd, kurs, id_poz);
            if (str.Equals("")) { str = "!pusta!"; }
            return str;
        }
        //*********************************************************
        //       **mk_Dodaj_zam_pozycje_pid**
        //********************************************************
        [WebMethod]
        
        public string mk_Dodaj_zam_pozycje_pid(String user, String g,
            String idurzadzenia,
            String zamid, String pid, String ilosc, String opis, String sklep_skrot, String odbiorca, String trybppd
            , string kurs)

        {
            // Repeats the normalisation because this method is also a public web method and can be
            // called directly.
            ilosc = ilosc.Replace(",", ".");

            // The token is checked under the name mk_Dodaj_zam_pozycje, so all three lookup
            // methods log under that same name.
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje") == false)
            {
                return "mk_Dodaj_zam_pozycje-Błąd(1):";
            }

            // zamid and pid are later placed unquoted into SQL, and kurs is placed into column
            // names such as [ilosc{kurs}], so they are checked first. zamid and pid must be
            // integers, and ilosc a signed decimal with a dot: "-1.5" passes, "1e3" does not. kurs
            // must be digits only. A null kurs becomes empty, and an empty one passes because All
            // is true when there are no characters.
            if (!JestLiczba(zamid, NumberStyles.Integer)
                || !JestLiczba(pid, NumberStyles.Integer)
                || !JestLiczba(ilosc, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint)
                || !(kurs ?? "").All(char.IsDigit))
            {
                return "mk_Dodaj_zam_pozycje-Błąd(1):";
            }

            // For these two NIP values, a delivery-date cutoff is enforced before anything is
            // written.
            if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
            {
                //kontrola czy wolno na bieżący dzień zamawiac
                var sqlSel = string.Format(@"Select top 1 data,id_grprod FROM [dok_zam] where zam_id={0}",
                    zmr.ReplaceAmrykany(zamid)
                    );

                // Reads the order's date and product group. The group sets the evening deadline
                // below.
                string[] kol = new string[] { "data", "id_grprod" };
                string[] zwr = pb1.SQL_Select(user, g, idurzadzenia, sqlSel, kol);

                string data = "";
                DateTime dat;
                string grupa;

                try
                {
                    // Expects the date text to start with yyyy-MM-dd. A shorter or differently
                    // formatted value throws, and the reply then includes the raw text and the
                    // exception.
                    data = zwr[0].Substring(0, 10);
                    dat = DateTime.ParseExact(data, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    grupa = zwr[1];
                    pb1.dologuIU(user, g, idurzadzenia, "data:" + dat.ToString());
                }
                catch (Exception e)
                {
                    return "mk_Dodaj_zam_pozycje-Błąd odczytu daty:"+data+":" + e.ToString();
                }

                // The deadline hour is 10:00 when zmr.dzieńTyg returns "so" for the order date,
                // otherwise it is set by the product group. In every case the order date must be
                // at least two days after today.
                if (zmr.dzieńTyg(dat).Equals("so"))
                {
                    if (dat < DateTime.Today.Date.AddDays(2)) return "Zakaz wprowadzania zamówień na dzień:" + dat.ToString();
                    // On exactly the day after tomorrow, "so" dates are refused from 10:00 onward.
                    // Since only the hour is compared, 10:00:00 is already refused.
                    if (dat == DateTime.Today.Date.AddDays(2) && DateTime.Now.Hour >= 10) return "Zakaz wprowadzania zamówień na dzień:" + dat.ToString() + ", po 10.";
                }
                else
                {
                    if (dat < DateTime.Today.Date.AddDays(2)) return "Zakaz wprowadzania zamówień na dzień:" + dat.ToString();
                    // For other dates on exactly the day after tomorrow, group "10" may still be
                    // ordered until 20:00 and any other group until 17:00. Example: at 18:30, a
                    // group "3" order is refused with "po 17", while a group "10" order is
                    // accepted.
                    if (dat == DateTime.Today.Date.AddDays(2))
                    {
                        if (grupa.Equals("10"))
                        {
                            if (DateTime.Now.Hour >= 20) return "Zakaz wprowadzania zamówień na dzień:" + dat.ToString() + ", po 20.";
                        }
                        else
                        {
                            if (DateTime.Now.Hour >= 17) return "Zakaz wprowadzania zamówień na dzień:" + dat.ToString() + ", po 17.";
                        }
                    }

                }




            }
            try
            {

                // Uses the token check overload without a method name. It runs inside the try, so
                // an exception it throws is reported as Błąd(2).
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false)
                {
                    return "mk_Dodaj_zam_pozycje-Błąd(1):";
                }

                // Each input is logged separately so that a failed call can be traced field by
                // field.
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje");
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:zamid:" + zamid);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:prod_id:" + pid);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:ilosc:" + ilosc);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:opis:" + opis);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:sklep_skrot:" + sklep_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odbiorca:" + odbiorca);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:kurs:" + kurs);



                // Checks the quantity against the package size. Any reply other than "OK" is
                // returned with a "Błąd:" prefix, and nothing is written.
                string zop = zmi.Wielkosc_opak_pid(user, g, idurzadzenia, pb1, pid, ilosc);

                if (zop.Equals("OK") == false)
                {
                    return ("Błąd:" + zop);
                }
                // xuserid is the login id stored on audit headers and in zlogin_id of order lines.
                string xuserid= zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));
                
                
                string id_poz = "";

                // poprid will hold the usunieto header id for this order, login, user and device.
                // Every usunieto_zawart row written below points to it.
                string poprid = "0";
                // Makes up to four passes. Each pass reads the newest matching header and stops
                // when its id is positive; otherwise it inserts a header and reads again on the
                // next pass. An existing header is reused, and a new one is normally found on the
                // second pass.
                for (int zz = 0; zz < 4; zz++)
                {
                    try
                    {
                        //utworz ew: usunieto
                        string sqlSel = string.Format(@"SELECT top 1 poprawiano_id FROM [usunieto] where id_dokumentu={0} and rodzaj='zamowienia' and login_id={1} and kto_usunol='{2}' and komp='ANDR:'+'{3}' order by poprawiano_id desc",
                            zmr.ReplaceAmrykany(zamid),
                            xuserid, zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia)
                            );
                        String[] zwr3 = new String[] { "poprawiano_id" };
                        // If the select yields no element, indexing throws, the exception is only
                        // logged and the loop continues. poprid then keeps its previous value,
                        // initially "0".
                        poprid = pb1.SQL_Select(user, g, idurzadzenia, sqlSel, zwr3)[0];
                        pb1.dologuIU(user, g, idurzadzenia, "poprawiano_id:" + poprid);
                        if (zmr.varlong(poprid) > 0)
                        {
                            break;
                        }
                        // The header copies the order's id, contractor and date, with operation
                        // 'popraw' and the current time. If zam_id is not in dok_zam, nothing is
                        // inserted.
                        string sqlSel3 = string.Format(@"Insert into usunieto (
                                rodzaj
                                ,id_dokumentu
                                ,id_kontrahenta
                                ,data_dokumentu
                                ,data_usuniecia
                                ,operacja
                                ,login_id
                                ,kto_usunol
                                ,komp
                                ,ip
                                ) select top 1 
                                'zamowienia'
                                ,zam_id
                                ,konh_id
                                ,data
                                ,getdate()
                                ,'popraw'
                                ,{0}
                                ,'{2}'
                                ,'ANDR:'+'{3}'
                                ,''
                                from dok_zam where zam_id={1}"
                                , xuserid, zmr.ReplaceAmrykany(zamid), zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia)
                            );
                        pb1.WykonajIIN(user, g, idurzadzenia, sqlSel3);
                    }
                    catch (Exception e)
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Błąd ododania usunieto:" + e.ToString());
                    }
                }

                // countt and id_poz identify an existing line for this product in the order. A
                // read failure sets countt to "0" and id_poz to "-1", which sends control to the
                // insert branch.
                string countt = "0";
                try
                {
                    string sqlSel = string.Format(@"SELECT top 1 countt,id_poz FROM [dok_zam_zawart] where zam_id={0} and prod_id={1}",
                        zmr.ReplaceAmrykany(zamid), pid);
                    String[] zwr = new String[] { "countt", "id_poz" };
                    String[] wykon = pb1.SQL_Select(user, g, idurzadzenia, sqlSel, zwr);
                    countt = wykon[0];
                    id_poz = wykon[1];
                    pb1.dologuIU(user, g, idurzadzenia, "countt:" + countt);
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + id_poz);
                }
                catch (Exception e) {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje(countt):" + e.ToString());
                    countt = "0";
                    id_poz = "-1";
                }

                pb1.dologuIU(user, g, idurzadzenia, "0countt:" + countt);
                pb1.dologuIU(user, g, idurzadzenia, "0countt:" + trybppd);
                // For NIP 5751893745, a quantity sent for an existing line is added to the stored
                // value instead of replacing it.
                bool nokia = false;
                if (pb1.NIP.Equals("5751893745"))
                {
                    nokia = true;
                }
                // An existing line is updated unless trybppd is "Dodaj". "Dodaj" always creates a
                // new line, even when the product is already in the order.
                if (countt.Equals("0") == false && countt.Equals("") == false && trybppd.Equals("Dodaj") == false)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "1countt:" + countt);
                    string sqlIU;
                    if (nokia)
                    {
                        // The column comes from kurs, so kurs "2" targets [ilosc2]. Example: with
                        // 3 stored and ilosc "2", this branch stores 5, while the other branch
                        // stores 2. Both branches set ilosc_wds to 1.
                        sqlIU = string.Format(@"update t set 
                          [ilosc{7}]=[ilosc{7}]+{0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where zam_id={3} and prod_id={4} and countt={5}",
                                zmr.ReplaceAmrykany(ilosc.Replace(", ", ".")),
                            1, "", zmr.ReplaceAmrykany(zamid), pid, countt, xuserid
                            , zmr.ReplaceAmrykany(kurs)
                                );
                    }
                    else
                    {
                        sqlIU = string.Format(@"update t set 
                        [ilosc{7}]={0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where zam_id={3} and prod_id={4} and countt={5}",
                           zmr.ReplaceAmrykany(ilosc.Replace(", ", ".")),
                           1, "", zmr.ReplaceAmrykany(zamid), pid, countt, xuserid
                           , zmr.ReplaceAmrykany(kurs)
                               );
                    }
                    // The update is keyed by zam_id, prod_id and countt, so only the line found
                    // above changes.
                    pb1.WykonajUPD(user, g, idurzadzenia, sqlIU);

                    //dodaj usunieto_zawart
                    if (poprid.Equals("") == false)
                    {
                        string sqlSel = string.Format(@"Insert into usunieto_zawart (
                        ddout_ID,poprawiano_id,id_poz                   
                        ,[zddout_ilosc]
                        ,prod_id
                        ,[ilosc_wds]
                        ) select top 1 
                        zam_id,{0},id_poz
                        ,ilosc{4}
                        ,prod_id
                        ,ilosc_wds
                        from dok_zam_zawart as t where zam_id={1} and prod_id={2} and countt={3}",
                                poprid,
                                zmr.ReplaceAmrykany(zamid), pid, countt
                                , zmr.ReplaceAmrykany(kurs)
                            )
                            ;
                        pb1.WykonajIIN(user, g, idurzadzenia, sqlSel);
                    }

                    // A quantity of exactly "0" deletes every line of the order whose nine columns
                    // ilosc1 to ilosc9 are all zero, not only this product's line. Text such as
                    // "0.0" does not match.
                    if (ilosc.Equals("0"))
                    {
                        sqlIU = string.Format(@"delete from dok_zam_zawart where zam_id={0} and ilosc1=0 and ilosc2=0 and ilosc3=0 and ilosc4=0 and ilosc5=0 and ilosc6=0 and ilosc7=0 and ilosc8=0 and ilosc9=0"
                            , zmr.ReplaceAmrykany(zamid)
                            );
                        pb1.WykonajDEL(user, g, idurzadzenia, sqlIU);
                    }
                    // An optional recipient text is stored in dok_zam_komentarze, tied to the
                    // line's zam_id, prod_id and id_poz.
                    if (odbiorca.Equals("") == false)
                    {
                        string sqlSel2 = string.Format(@"Insert into dok_zam_komentarze (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                            select top 1 
                            zam_id,prod_id,id_poz,0
                            ,'{0}'
                            from dok_zam_zawart as t where zam_id={1} and prod_id={2} and countt={3}"
                            , zmr.ReplaceAmrykany(odbiorca), zmr.ReplaceAmrykany(zamid), pid, countt
                            );

                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odb:" + sqlSel2);
                        pb1.WykonajIIN(user, g, idurzadzenia, sqlSel2);
                    }


                }
                else
                {
                    // This branch runs when there is no matching line or when trybppd is "Dodaj".
                    pb1.dologuIU(user, g, idurzadzenia, "2countt:" + countt);
                    try
                    {
                        // The next id_poz is the highest in the order plus one, so a highest value
                        // of 7 gives 8. Any read or conversion failure gives "1".
                        string sqlSel = string.Format(@"SELECT top 1 id_poz FROM [dok_zam_zawart] where zam_id={0} order by id_poz desc",
                            zmr.ReplaceAmrykany(zamid));
                        String[] zwr = new String[] { "id_poz" };
                        string[] wyni = pb1.SQL_Select(user, g, idurzadzenia, sqlSel, zwr);

                        pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + wyni[0]);
                        id_poz = wyni[0];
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
                    // A zero quantity inserts no line. Selecting from produkty means nothing is
                    // inserted when pid is not a product row.
                    if (ilosc.Equals("0") == false)
                    {
                        // Only the quantity column chosen by kurs is filled. zlogin_id records the
                        // shop login from xuserid.
                        string sqlIU = string.Format(@"Insert into dok_zam_zawart (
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
                        from produkty where prod_id={3}",
                           zmr.ReplaceAmrykany(zamid), id_poz,
                              zmr.ReplaceAmrykany(ilosc.Replace(",", ".")),
                           pid, 1, xuserid
                           , zmr.ReplaceAmrykany(kurs)
                               );
                        pb1.WykonajIIN(user, g, idurzadzenia, sqlIU);
                    }
                    // The usunieto_zawart record is written even for a zero quantity. It holds the
                    // sent quantity in zddout_ilosc and is linked to poprid and the new id_poz.
                    string sqlSel3 = string.Format(@"Insert into usunieto_zawart (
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
                            , zmr.ReplaceAmrykany(zamid), id_poz,
                            zmr.ReplaceAmrykany(ilosc.Replace(",", ".")),
                            pid, 1, poprid
                        )
                        ;
                    pb1.WykonajIIN(user, g, idurzadzenia, sqlSel3);

                    // The comment is matched by the new id_poz, so nothing is inserted when no
                    // line was created.
                    if (odbiorca.Equals("") == false)
                    {
                        string sqlIU = string.Format(@"Insert into dok_zam_komentarze (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                            select top 1 
                            zam_id,prod_id,id_poz,0
                            ,'{0}'
                            from dok_zam_zawart as t where zam_id={1} and prod_id={2} and id_poz={3}"
                            , zmr.ReplaceAmrykany(odbiorca), zmr.ReplaceAmrykany(zamid), pid, id_poz
                            );
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odb:" + sqlIU);
                        pb1.WykonajIIN(user, g, idurzadzenia, sqlIU);
                    }

                }
                // A successful reply always carries the order id, whichever branch ran.
                return "mk_Dodaj_zam_pozycje:" + zamid;

            }
            catch (Exception e)
            {
                // The exception is logged, and its full text is returned after the Błąd(2) prefix.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje:" + e.ToString());
                return "mk_Dodaj_zam_pozycje-Błąd(2):" + e.ToString();
            }

        }

        /// <summary>
        /// Returns false for null input. Invariant culture makes the dot the decimal separator
        /// whatever the server culture, so "12" passes NumberStyles.Integer and "1.0" does not.
        /// </summary>
        private static bool JestLiczba(string s, NumberStyles styl)
        {
            decimal d;
            return s != null && decimal.TryParse(s, styl, CultureInfo.InvariantCulture, out d);
        }


    }



}
