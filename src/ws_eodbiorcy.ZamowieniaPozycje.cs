/*
 * Adds order lines and creates or reuses inventory and return document headers, reporting each
 * outcome as a string rather than a typed result. mk_Dodaj_zam_pozycje_pid_id_poz, mk_Dodaj_inw
 * and mk_Dodaj_zwr start by passing user, g and the device id to pb1.IsTokenOkIU and stop with an
 * error string when it returns false. SQL text is assembled with string.Format, with most text
 * values first passed through zmr.ReplaceAmrykany, and run through pb1.SQL_Select or the
 * pb1.Wykonaj* calls. Each change to an order line is paired with audit rows in usunieto and
 * usunieto_zawart. The two header methods find a header for today and return it, or insert one and
 * read back its new DDOUT_ID, and the two product-lookup wrappers resolve a prod_id before calling
 * mk_Dodaj_inw_pozycje_pid.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.Services;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Security.Permissions;
using System.Security.Principal;

using System.Web.Script.Serialization;
using System.Globalization;
namespace welrotix
{
    public partial class ws_eodbiorcy : System.Web.Services.WebService
    {
        /// <summary>
        /// Accepts text that long.TryParse reads with NumberStyles.Integer in the invariant
        /// culture. That style allows surrounding whitespace and a leading sign. For example "42"
        /// and "-7" pass, while "1.5", "" and null fail. It is used to screen values that are
        /// placed into SQL text without quotes.
        /// </summary>
        private static bool CzyLiczbaCalkowita(string wartosc)
        {
            long liczba;
            return long.TryParse(wartosc, NumberStyles.Integer, CultureInfo.InvariantCulture, out liczba);
        }

        /// <summary>
        /// Wraps a name in square brackets and doubles any "]" inside it, so a bracket in the name
        /// cannot end the SQL Server identifier early. For example "a]b" becomes "[a]]b]". A null
        /// name becomes "[]".
        /// </summary>
        private static string NazwaTabeli(string nazwa)
        {
            return "[" + (nazwa ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Adds a quantity to an order line or changes one. Commas in ilosc become dots before
        /// validation. kurs picks the quantity column: ilosc plus the digits of kurs, so "3"
        /// targets ilosc3 and "" targets ilosc. The method returns "mk_Dodaj_zam_pozycje:" plus
        /// zamid on success, "mk_Dodaj_zam_pozycje-Błąd(1):" when a token check fails,
        /// "mk_Dodaj_zam_pozycje-Błąd(2):" when input is rejected or an exception occurs (followed
        /// by the exception text in that case), and other messages for packaging or date refusals.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_pozycje_pid_id_poz(string user, string g, string idurzadzenia, string zamid, string pid, string ilosc, string opis, string sklep_skrot, string odbiorca, string trybppd, string kurs,string id_poz)
        {
            ilosc = ilosc.Replace(",", ".");
             if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje"))
             {
                   return "mk_Dodaj_zam_pozycje-Błąd(1):";
             }

             // zamid and pid must be whole numbers. id_poz may be empty, meaning any line of that
             // product, or otherwise a whole number. ilosc is tested by JestLiczba with the sign
             // and decimal-point styles. kurs may contain digits only, and an empty kurs passes
             // because All is true for an empty sequence.
             if (!CzyLiczbaCalkowita(zamid) || !CzyLiczbaCalkowita(pid) || (!id_poz.Equals("") && !CzyLiczbaCalkowita(id_poz))
                 || !JestLiczba(ilosc, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint) || !(kurs ?? "").All(char.IsDigit))
             {
                   return "mk_Dodaj_zam_pozycje-Błąd(2):";
             }
            
             // The order-date cutoff only applies when pb1.NIP equals one of these two fixed
             // values. For every other value this whole block is skipped.
             if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089")) {
                
                 // Reads the order's date and production group. The date text is cut to its first
                 // ten characters and parsed as yyyy-MM-dd. Any failure in that parsing, or in
                 // reading the results, returns the "Błąd odczytu daty" message with the exception
                 // text.
                 string Zapytanie = string.Format("Select top 1 data,id_grprod FROM [dok_zam] where zam_id={0}", zmr.ReplaceAmrykany(zamid));
                 string[] pola = new string[] { "data", "id_grprod" };
                 string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, Zapytanie, pola);
                 string Date_inStr_114 = wynik[0];
                 DateTime selectedDate;
                 string id_grprod;
                 try
                 {
                     Date_inStr_114 = Date_inStr_114.Substring(0, 10);
                     selectedDate = DateTime.ParseExact(Date_inStr_114, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                     id_grprod = wynik[1];
                     pb1.dologuIU(user, g, idurzadzenia, "data:" + selectedDate);
                 }
                 catch (Exception e)
                 {
                     return "mk_Dodaj_zam_pozycje-Błąd odczytu daty:" + Date_inStr_114 + ":" + e.ToString();

                 }
                 // Dates earlier than today plus two days are always refused. A date exactly two
                 // days ahead is accepted only before a cutoff hour. That hour is 10 when
                 // zmr.dzieńTyg returns "so", otherwise 20 for id_grprod "10" and 17 for other
                 // groups. Example: at 18:00, an order dated two days ahead passes for group "10"
                 // but is refused for any other group. Later dates always pass.
                 if (zmr.dzieńTyg(selectedDate).Equals("so"))
                 {
                     if (selectedDate < DateTime.Today.Date.AddDays(2)) {
                         return "Zakaz wprowadzania zamówień na dzień:" + selectedDate.ToString();
                     }
                     else if (selectedDate == DateTime.Today.Date.AddDays(2)) {
                         if (DateTime.Now.Hour >= 10)
                         {
                             return "Zakaz wprowadzania zamówień na dzień:" + selectedDate.ToString()+", po 10.";
                         }
                     }
                 }
                 else
                 {
                     if (selectedDate < DateTime.Today.Date.AddDays(2))
                     {
                         return "Zakaz wprowadzania zamówień na dzień:" + selectedDate.ToString();
                     }
                     else if (selectedDate == DateTime.Today.Date.AddDays(2))
                     {
                         if (id_grprod.Equals("10"))
                         {
                             if (DateTime.Now.Hour >= 20)
                             {
                                 return "Zakaz wprowadzania zamówień na dzień:" + selectedDate.ToString() + ", po 20.";
                             }
                         }
                         else
                         {
                             if (DateTime.Now.Hour >= 17)
                             {
                                 return "Zakaz wprowadzania zamówień na dzień:" + selectedDate.ToString() + ", po 17.";
                             }
                         }
                     }
                 }
             }

             try
             {
                   // A second token check runs here with three arguments. Its failure returns the
                   // same Błąd(1) text as the first check.
                   if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                   {
                       return "mk_Dodaj_zam_pozycje-Błąd(1):";
                   }
                   pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje");
                   pb1.dologuIU(user,g,idurzadzenia, "mk_Dodaj_zam_pozycje:zamid:" + zamid);
                   pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:prod_id:" + pid);
                   pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:id_poz:" + id_poz);
                   pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:ilosc:" + ilosc);
                   pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:opis:" + opis);
                   pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:sklep_skrot:" + sklep_skrot);
                   pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odbiorca:" + odbiorca);
                   pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:kurs:" + kurs);
                   
                   // The packaging check gets pid and the normalised ilosc. Any reply other than
                   // "OK" stops the method and is returned after "Błąd:".
                   string wielkoscOpak = zmi.Wielkosc_opak_pid(user, g, idurzadzenia, pb1, pid, ilosc);
                   if (!(wielkoscOpak.Equals("OK")))
                   {
						return "Błąd:" + wielkoscOpak;
                   }
                   
                   // SYStkontrahenta is used as login_id in the audit rows and as zlogin_id on the
                   // order lines below.
                   string SYStkontrahenta = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));
                   
                   //poprawiano_id
                   string poprawiano_id = "0";
                   // Obtains an audit header id in up to four passes. Each pass looks for the
                   // newest 'popraw' entry in usunieto for this order, user and device, and stops
                   // once zmr.varlong of it is above zero. Otherwise it inserts such an entry
                   // copied from dok_zam and looks again on the next pass. Exceptions are only
                   // logged, so poprawiano_id keeps the last value read, or "0" if no read
                   // succeeded.
                   for (int i = 0; i < 4; i++)
                   {
                       try
                       {
                           string ZapytanieSQL = string.Format("SELECT top 1 poprawiano_id FROM [usunieto] where id_dokumentu={0} and rodzaj='zamowienia' and login_id={1} and kto_usunol='{2}' and komp='ANDR:'+'{3}' order by poprawiano_id desc", zmr.ReplaceAmrykany(zamid), SYStkontrahenta, zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia));
                           string[] pola1 = new string[] { "poprawiano_id" };
                           poprawiano_id = pb1.SQL_Select(user, g, idurzadzenia, ZapytanieSQL, pola1)[0];
                           pb1.dologuIU(user, g, idurzadzenia, "poprawiano_id:" + poprawiano_id);
                           if (zmr.varlong(poprawiano_id) > 0)
                           {
                               break;
                           }
                           string ZapytanieUp = string.Format(@"Insert into usunieto (
                                rodzaj,id_dokumentu,id_kontrahenta,data_dokumentu,data_usuniecia,operacja,login_id,kto_usunol,komp,ip
                                ) select top 1 'zamowienia',zam_id,konh_id,data,getdate(),'popraw',{0},'{2}','ANDR:'+'{3}',''
                                from dok_zam where zam_id={1}", SYStkontrahenta, zmr.ReplaceAmrykany(zamid), zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia));
                      
                           pb1.WykonajIIN(user, g, idurzadzenia, ZapytanieUp);
                           
                       }
                       catch (Exception e)
                       {
                           pb1.dologuIU(user, g, idurzadzenia, "Błąd ododania usunieto:" + e.ToString());
                       }
                   }

                   // Finds the existing line for this product. With an empty id_poz the first line
                   // of that product is taken, and otherwise the exact position. id_poz is
                   // overwritten with the value read. On an exception, countt falls back to "0",
                   // which forces the insert branch, and id_poz falls back to "-1".
                   string countt = "0";
                   try
                   {
                       string ZapytanieSQL = "";
                       if (id_poz.Equals(""))
                       {
                           ZapytanieSQL = string.Format("SELECT top 1 countt,id_poz FROM [dok_zam_zawart] where zam_id={0} and prod_id={1}", zmr.ReplaceAmrykany(zamid), pid);
                       }
                       else {
                           ZapytanieSQL = string.Format("SELECT top 1 countt,id_poz FROM [dok_zam_zawart] where zam_id={0} and prod_id={1} and id_poz={2}", zmr.ReplaceAmrykany(zamid), pid, id_poz);
                       }
                       string[] pola1 = new string[] { "countt", "id_poz" };
                       string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, ZapytanieSQL, pola1);
                       countt = wynik[0];
                       id_poz = wynik[1];
                       pb1.dologuIU(user, g, idurzadzenia, "countt:" + countt);
                       pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + id_poz);
                   }
                   catch (Exception e)
                   {
                       pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje(countt):" + e.ToString());
                       countt = "0";
                       id_poz = "-1";
                   } 
                   pb1.dologuIU(user, g, idurzadzenia, "0countt:" + countt);
                   pb1.dologuIU(user, g, idurzadzenia, "0countt:" + trybppd);
                   // For this one pb1.NIP value the update adds to the stored quantity instead of
                   // replacing it.
                   bool Szop_idz = false;
                   if (pb1.NIP.Equals("5751893745"))
                   {
                       Szop_idz = true;
                   }
                   // An existing line (countt neither "0" nor empty) is updated unless trybppd is
                   // "Dodaj". "Dodaj" always adds a new line, even when a matching one exists.
                   if (!(countt.Equals("0") || countt.Equals("")) && !(trybppd.Equals("Dodaj")))
                   {
                       //Update
                       pb1.dologuIU(user, g, idurzadzenia, "1countt:" + countt);
                       string ZapytanieUp= "";
                       if (Szop_idz)
                       {
                           // The line is matched by order, product and countt, and ilosc_wds is
                           // set to 1. Example: ilosc3 holds 5, ilosc is "3" and kurs is "3". This
                           // additive form leaves 8, while the replacing form below leaves 3.
                           ZapytanieUp = string.Format(@"update t set 
                          [ilosc{7}]=[ilosc{7}]+{0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where zam_id={3} and prod_id={4} and countt={5}", zmr.ReplaceAmrykany(ilosc.Replace(", ", ".")), 1, opis, zmr.ReplaceAmrykany(zamid), pid, countt, SYStkontrahenta, zmr.ReplaceAmrykany(kurs));
                       }
                       else
                       {
                           ZapytanieUp = string.Format(@"update t set 
                        [ilosc{7}]={0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where countt={5} and zam_id={3} and prod_id={4} ", zmr.ReplaceAmrykany(ilosc.Replace(", ", ".")), 1, opis, zmr.ReplaceAmrykany(zamid), pid, countt, SYStkontrahenta, zmr.ReplaceAmrykany(kurs));
                       }
                      
                       pb1.WykonajUPD(user, g, idurzadzenia, ZapytanieUp);

                       // Runs after the update, so the row copied into usunieto_zawart carries the
                       // new quantity of the kurs column under the audit id from the loop above.
                       if (!poprawiano_id.Equals(""))
                       {
                           string ZapytanieIns = string.Format(@"Insert into usunieto_zawart (
                        ddout_ID,poprawiano_id,id_poz                   
                        ,[zddout_ilosc]
                        ,prod_id
                        ,[ilosc_wds]
                        ) select top 1 
                        zam_id,{0},id_poz
                        ,ilosc{4}
                        ,prod_id
                        ,ilosc_wds
                        from dok_zam_zawart as t where zam_id={1} and prod_id={2} and countt={3}", poprawiano_id, zmr.ReplaceAmrykany(zamid), pid, countt, zmr.ReplaceAmrykany(kurs));
                      
                           pb1.WykonajIIN(user, g, idurzadzenia, ZapytanieIns);
                       }
                       // Only the exact text "0" triggers this, so "0.0" does not. The delete
                       // covers every line of the whole order whose nine quantity columns ilosc1
                       // to ilosc9 are all zero, not just the line changed here.
                       if (ilosc.Equals("0"))
                       {
                           ZapytanieUp = string.Format(@"delete from dok_zam_zawart where zam_id={0} and ilosc1=0 and ilosc2=0 and ilosc3=0 and ilosc4=0 and ilosc5=0 and ilosc6=0 and ilosc7=0 and ilosc8=0 and ilosc9=0", zmr.ReplaceAmrykany(zamid));
                           pb1.WykonajDEL(user, g, idurzadzenia, ZapytanieUp);
                       }

                       // A non-empty odbiorca is stored as a comment row whose order, product and
                       // position are copied from the matched line, with wyjazd set to 0.
                       if (!odbiorca.Equals(""))
                       {
                           string ZapytanieIns = string.Format(@"Insert into dok_zam_komentarze (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                            select top 1 
                            zam_id,prod_id,id_poz,0
                            ,'{0}'
                            from dok_zam_zawart as t where zam_id={1} and prod_id={2} and countt={3}", zmr.ReplaceAmrykany(odbiorca), zmr.ReplaceAmrykany(zamid), pid, countt);
                           pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odb:" + ZapytanieIns);
                           pb1.WykonajIIN(user, g, idurzadzenia, ZapytanieIns);
                       }
                   }
                   else
                   {
                       //Insert
                       pb1.dologuIU(user, g, idurzadzenia, "2countt:" + countt);
                       string ZapytanieIns;
                       try
                       {
                           // The new position is one more than the highest id_poz in the order.
                           // For example, a highest value of 7 gives 8. If the read or the
                           // increment throws, the position becomes "1".
                           string ZapytanieSQL = string.Format("SELECT top 1 id_poz FROM [dok_zam_zawart] where zam_id={0} order by id_poz desc", zmr.ReplaceAmrykany(zamid));
                           string[] pola1 = new string[] { "id_poz" };
                           string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, ZapytanieSQL, pola1);
                           pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + wynik[0]);
                           id_poz = wynik[0];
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
                       // A zero quantity adds no line. The select from produkty inserts a row only
                       // when prod_id exists there, so an unknown product adds nothing.
                       if (!ilosc.Equals("0"))
                       {
                           ZapytanieIns = string.Format(@"Insert into dok_zam_zawart (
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
                            , zmr.ReplaceAmrykany(ilosc.Replace(",", ".")), pid, 1, SYStkontrahenta, zmr.ReplaceAmrykany(kurs));
                          
                           pb1.WykonajIIN(user, g, idurzadzenia, ZapytanieIns);
                       }

                       // This audit row is written even when ilosc is "0" and no line was added.
                       // It records the requested quantity under the audit id obtained by the
                       // loop.
                       ZapytanieIns = string.Format(@"Insert into usunieto_zawart (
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
                            , zmr.ReplaceAmrykany(zamid), id_poz
                            , zmr.ReplaceAmrykany(ilosc.Replace(",", ".")), pid, 1, poprawiano_id);
                        
                       pb1.WykonajIIN(user, g, idurzadzenia, ZapytanieIns);

                       // The comment row is tied to the id_poz just chosen. If no line was
                       // inserted, the select finds no row with that new position and no comment
                       // is added.
                       if (!odbiorca.Equals(""))
                       {
                           ZapytanieIns = string.Format(@"Insert into dok_zam_komentarze (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                            select top 1 
                            zam_id,prod_id,id_poz,0
                            ,'{0}'
                            from dok_zam_zawart as t where zam_id={1} and prod_id={2} and id_poz={3}",
                                    zmr.ReplaceAmrykany(odbiorca), zmr.ReplaceAmrykany(zamid), pid, id_poz);
                           pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odb:" + ZapytanieIns);
                           pb1.WykonajIIN(user, g, idurzadzenia, ZapytanieIns);
                       }
                   }

                   return "mk_Dodaj_zam_pozycje:" + zamid;

               }
               catch (Exception e)
               {
                   // Any exception after the token check is logged and returned after the Błąd(2)
                   // prefix. A caller can tell it from a validation failure only because the
                   // exception text follows.
                   pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje:" + e.ToString());
                   return "mk_Dodaj_zam_pozycje-Błąd(2):" + e.ToString(); 
               }
             
        }


        /// <summary>
        /// Returns the DDOUT_ID of today's header in TablDST for the given warehouse, production
        /// group and shop, creating the header when none exists. Names that match nothing resolve
        /// to 0 through isnull, both in the search and in the insert. The method returns "Błąd" on
        /// a token failure or exception, "!pusta!" for an empty result, and the text from
        /// WykonajIIN_pusta when the insert does not report "wykonano".
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_inw(string user, string g, string idurzadzenia, string TablDST, string kon_naz_skrot, string Magazyn, string Sklep, string GrupaProd)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_inw"))
            {
                return "Błąd";
            }        

            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw:" + kon_naz_skrot);
                string ZapytanieSQL_DDOUT_ID = "";
               
            // The date condition comes from zmr.Dat for today on D.ddout_data_wyst. TablDST goes
            // through NazwaTabeli, so it is always bracket-quoted.
            ZapytanieSQL_DDOUT_ID = string.Format(@"SELECT top 1 DDOUT_ID FROM {0}  as d
                        where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                        and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                        and   id_sklepu = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                        and {4}
                        ", NazwaTabeli(TablDST), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(kon_naz_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today, "D.ddout_data_wyst", DateTime.Today));
            string[] ZapytaniePola_DDOUT_ID = new string[] { "DDOUT_ID" };
            string[] Wynik_DDOUT_ID = pb1.SQL_Select(user, g, idurzadzenia, ZapytanieSQL_DDOUT_ID, ZapytaniePola_DDOUT_ID);
            // An empty result array throws inside this try and is only logged. Either that or an
            // empty DDOUT_ID falls through to creating a new header.
            try
            {      
                pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + Wynik_DDOUT_ID[0]);

                if (!Wynik_DDOUT_ID[0].Equals(""))
                {
                    return Wynik_DDOUT_ID[0];
                }
               
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
            }

            // The document number values and the document kind all come from zmi, using TablDST
            // and the same names used in the search.
            string num_ndok = zmi.Get_Sql_numndok(user, g, idurzadzenia, TablDST, kon_naz_skrot, Magazyn, GrupaProd, Sklep, "", "0", zmi.typnum(), "","");
            string DDOUT_NUMER = zmi.Get_Sql_numerstr(user, g, idurzadzenia, TablDST, kon_naz_skrot, Magazyn, GrupaProd, Sklep, "", "0", zmi.typnum(), "","");
            string RodzDok = zmi.Get_Sql_rodzdok(TablDST);

            pb1.dologuIU(user, g, idurzadzenia, Magazyn);

            string ZapytanieSQL = "";

            // Only placeholders 0, 3, 4, 5, 7, 9, 10 and 11 appear in the text. The status is the
            // literal '1', and the table name gets the same "]" doubling inside its brackets as
            // NazwaTabeli applies.
            ZapytanieSQL = string.Format(@"
                                Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,id_sklepu,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,RodzDok,id_grprod) 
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
                                    ,
                                    zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(), zmr.ReplaceAmrykany(TablDST).Replace("]", "]]"), DDOUT_NUMER, "1", ""
                                    , zmr.ReplaceAmrykany(Magazyn), user, num_ndok, RodzDok, zmr.ReplaceAmrykany(GrupaProd));

                string dodajdok = pb1.WykonajIIN_pusta(user, g, idurzadzenia, ZapytanieSQL);
                // After a successful insert, the newest DDOUT_ID for the shop is taken as the id
                // of the header just added.
                if (dodajdok.Equals("wykonano"))
                {
                    //pobranie id ddout
                   
                    ZapytanieSQL = string.Format("SELECT top 1 DDOUT_ID FROM {0} where id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{1}'),0) order by DDOUT_ID desc",NazwaTabeli(TablDST), zmr.ReplaceAmrykany(kon_naz_skrot));
                    string[] ZapytaniePola = new string[] { "DDOUT_ID" };

                    string[] Wynik = pb1.SQL_Select(user, g, idurzadzenia, ZapytanieSQL, ZapytaniePola);
                    try
                    {
                        string ddout_id = Wynik[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw:" + ddout_id);
                        if (ddout_id.Equals(""))
                        {
                            ddout_id = "!pusta!";
                        }
                        return ddout_id;
                    }
                    catch(Exception e)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                        return "Błąd";
                    }
                }
                else {
                    if (dodajdok.Equals("")) {
                        dodajdok = "!pusta!";
                    }
                    return dodajdok;
                }

            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_inw:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Works like mk_Dodaj_inw for return documents in TablZWR, additionally keyed on a
        /// numer_dok_wis prefix taken from NazwaZadania. Unlisted task names keep the default
        /// prefix "Z". "BN" and both "BRAKI W DOSTAWIE" names share "B".
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zwr(string user, string g, string idurzadzenia, string TablZWR, string kon_naz_skrot, string Magazyn, string Sklep, string GrupaProd, string ddout_id, string NazwaZadania)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zwr"))
            {
                return "Błąd";
            }

            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:" + kon_naz_skrot);
            
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:1");
                string id_numer_dok = "";
                string numer_dok_wis_war="";
                id_numer_dok="Z";
                switch (NazwaZadania) {
                    case "ZWROTY KOD-ILOŚĆ":
                        id_numer_dok = "Z";
                        break;
                    case "BN":
                        id_numer_dok = "B";
                        break;
                    case "DEGUSTACJE":
                    case "DEGUSTACJE NA GRUPY":
                        id_numer_dok = "D";
                        break;
                    case "NADWYŻKI W DOSTAWIE":
                    case "NADWYŻKI W DOSTAWIE NA GRUPY":
                        id_numer_dok = "N";
                        break;
                    case "ZWROT JAKOŚCIOWY WYBRAKÓW":
                    case "ZWROT JAKOŚCIOWY WYBRAKÓW NA GRUPY":
                        id_numer_dok = "ZJ";
                        break;
                    case "BRAKI W DOSTAWIE":
                    case "BRAKI W DOSTAWIE NA GRUPY":
                        id_numer_dok = "B";
                        break;
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2");
                // Without a source document id, the prefix alone filters. For "ZJ" the test is
                // substring(numer_dok_wis,1,2)='ZJ', and for "Z" it also excludes values starting
                // "ZJ" so ZJ documents are not matched. With an id the match is exact: prefix "D"
                // and ddout_id "125" look for 'D125'.
                if (ddout_id.Equals("") || ddout_id.Equals("0"))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2a");
                    numer_dok_wis_war = " and substring(numer_dok_wis,1," + id_numer_dok.Length + ") = '" + id_numer_dok + "'" + (id_numer_dok.Equals("Z") ? " and substring(numer_dok_wis,1,2) <> 'ZJ'" : "");
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2b");
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2c");
                    id_numer_dok += zmr.ReplaceAmrykany(ddout_id);
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2d");
                    numer_dok_wis_war = " and numer_dok_wis = '" + id_numer_dok + "'";
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2e");

                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:numer_dok_wis_war:" + numer_dok_wis_war);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2f");

                // The search uses konh_id rather than id_sklepu, and appends the numer_dok_wis
                // condition before today's date condition from zmr.Dat.
                string ZapytanieSQL_DDOUT_ID = string.Format(@"SELECT top 1 DDOUT_ID FROM {0}  as t
                    where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                    and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                    and   konh_id   = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                    {5}
                    and   {4}
                    ", NazwaTabeli(TablZWR), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(kon_naz_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today, "t.ddout_data_wyst", DateTime.Today),numer_dok_wis_war);
                
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:komenda2:" + ZapytanieSQL_DDOUT_ID);
                string[] Zapytanie_DDOUT_ID_pola = new string[] { "DDOUT_ID" };
                string[] Wynik_DDOUT_ID = pb1.SQL_Select(user, g, idurzadzenia, ZapytanieSQL_DDOUT_ID, Zapytanie_DDOUT_ID_pola);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:jest już dokument:" + Wynik_DDOUT_ID[0]);

                    if (!Wynik_DDOUT_ID[0].Equals(""))
                    {
                        return Wynik_DDOUT_ID[0];
                    }

                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zwr:Błąd odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                }

                //dodawanie nagłówka dokumentu
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:magazyn:" + Magazyn);
                string ndokum = "";
                // Numbering here passes "M" where mk_Dodaj_inw passes zmi.typnum(). Inputs go
                // through zmr.ReplaceAmrykany before reaching zmi.
                string ndokpln = zmi.Get_Sql_numndok(user, g, idurzadzenia, zmr.ReplaceAmrykany(TablZWR), zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd)  
                    , ndokum,"", "0","M",  "","");
                string DDOUT_NUMER = zmi.Get_Sql_numerstr(user, g, idurzadzenia, zmr.ReplaceAmrykany(TablZWR), zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd)
                    ,ndokum, "","0","M","","");
                string RodzDok = zmi.Get_Sql_rodzdok(zmr.ReplaceAmrykany(TablZWR));
                // This value is written to STATUS_ID through placeholder 5. It is "0" for the two
                // fixed pb1.NIP values and "1" otherwise, while the prefix string id_numer_dok
                // fills the numer_dok_wis column.
                string numer_dok_wis = "1";
                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089")) {
                    numer_dok_wis = "0";
                }
                string ZapytanieSQL = "";

                // FAKOUT_WYST receives the user name, and the read-back below relies on it to find
                // the new header.
                ZapytanieSQL = string.Format(@"
                            Insert into [{3}](DDOUT_DATA_WYST
                            ,DDOUT_DATA_SPRZ
                            ,KONH_ID
                            ,STATUS_ID
                            ,MAGAZYN_ID
                            ,DDOUT_NUMER
                            ,num_ndok
                            ,FAKOUT_WYST
                            ,id_grprod,numer_dok_wis,RodzDok) 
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
                            )"
                                   ,
                                   zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(), zmr.ReplaceAmrykany(TablZWR).Replace("]", "]]"), ""
                                   , numer_dok_wis, "", zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user), ndokpln, zmr.ReplaceAmrykany(GrupaProd), id_numer_dok, DDOUT_NUMER, RodzDok);

                string dodajdok = pb1.WykonajIIN_pusta(user, g, idurzadzenia, ZapytanieSQL);
                
                if (dodajdok.Equals("wykonano"))
                {
                    string ddout_id_zwrot = "";
                    // Up to ten reads of the newest DDOUT_ID written by this user, stopping at the
                    // first non-empty one. An exception stores the error text and reading
                    // continues, so if every read fails that error text is returned. An empty
                    // final value becomes "!pusta!".
                    for (int i = 0; i < 10; i++)
                    {
                        //pobranie id ddout

                        string ZapytanieSQL2 = string.Format("SELECT top 1 DDOUT_ID FROM {0} where FAKOUT_WYST='{1}' order by DDOUT_ID desc", NazwaTabeli(TablZWR), zmr.ReplaceAmrykany(user));
                        string[] ZapytaniePola = new string[] { "DDOUT_ID" };
                        string[] Wynik = pb1.SQL_Select(user, g, idurzadzenia, ZapytanieSQL2, ZapytaniePola);
                        try
                        {
                            ddout_id_zwrot = Wynik[0];
                            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:(" + i + ")" + ddout_id_zwrot);
                            if (!ddout_id_zwrot.Equals(""))
                            {
                                break;
                            }
                        }
                        catch (Exception e)
                        {
                            pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zwr:Błąd odczytu numeru dodanego dokumentu (1029a):(" + i + ")" + e.ToString());
                            ddout_id_zwrot = "mk_Dodaj_zwr:Błąd:" + e.ToString();
                        }
               }   
                    if (ddout_id_zwrot.Equals(""))
                    {
                        ddout_id_zwrot = "!pusta!";
                    }
                    return ddout_id_zwrot;
                    
                }
                else
                {
                    // An empty reply from WykonajIIN_pusta becomes "mk_Dodaj_zwr:Brak informacji".
                    // Any other reply that is not "wykonano" is returned unchanged.
                    if (dodajdok.Equals("")) {
                        return "mk_Dodaj_zwr:Brak informacji";
                    }
                    return dodajdok;
                    
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zwr:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Adds an inventory line by product code. The code must be non-empty and belong to a
        /// product with DOZAM&lt;&gt;0. A failed lookup or a result of "0" or empty returns "Brak
        /// ASORTYMENTU :" plus the code. Otherwise the comma-normalised quantity goes to
        /// mk_Dodaj_inw_pozycje_pid, and an empty answer from it becomes "!pusta!".
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_inw_pozycje_pkod(string user, string g, string idurzadzenia, string TablDST, string ZwrotId, string prod_kod, string Ilosc)
        {
            Ilosc = Ilosc.Replace(",", ".");

            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pkod:prod_kod:" + prod_kod);
            string pid = "0";
        
            string ZapytaniePRODUKT_ID = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_kod='{0}' AND DOZAM<>0", zmr.ReplaceAmrykany(prod_kod));
            string[] PoleZmienneodczyt = new string[] { "prod_id" };
            string[] Wynik_pid = pb1.SQL_Select(user, g, idurzadzenia, ZapytaniePRODUKT_ID, PoleZmienneodczyt);
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + Wynik_pid[0]);
			    pid= Wynik_pid[0];
            }
            catch
            {
                pid = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu pid");
            }

            if (pid.Equals("0") || pid.Equals(""))
            {
                return "Brak ASORTYMENTU :" + prod_kod;
            }

            string wynik = mk_Dodaj_inw_pozycje_pid(user, g, idurzadzenia, TablDST, ZwrotId, pid, Ilosc);
            if (wynik.Equals(""))
            {
                wynik = "!pusta!";
            }
            return wynik;
        }

   
        /// <summary>
        /// Same flow as the product-code variant, but it matches prod_naz_skrot instead. It still
        /// requires a non-empty prod_kod and does not filter on DOZAM.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_inw_pozycje(string user, string g, string idurzadzenia, string TablDST, string ZwrotId, string prod_skrot, string Ilosc)
        {
            Ilosc = Ilosc.Replace(",", ".");

            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje:prod_skrot:" + prod_skrot);
            string pid = "0";
   
            string ZapytaniePRODUKT_ID = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_naz_skrot='{0}'", zmr.ReplaceAmrykany(prod_skrot));
            string[] PoleZmienneodczyt = new string[] { "prod_id" };
            string[] Wynik_pid = pb1.SQL_Select(user, g, idurzadzenia, ZapytaniePRODUKT_ID, PoleZmienneodczyt);
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + Wynik_pid[0]);
                pid = Wynik_pid[0];
            } catch
            {
                pid = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Błąd odczytu pid");
            }

            if (pid.Equals("0") || pid.Equals(""))
            {
                return "Brak ASORTYMENTU :" + prod_skrot;
            }

            string wynik = mk_Dodaj_inw_pozycje_pid(user, g, idurzadzenia, TablDST, ZwrotId, pid, Ilosc);
            if (wynik.Equals(""))
            {
                wynik = "!pusta!";
            }
            return wynik;
        }
    
    }

}
