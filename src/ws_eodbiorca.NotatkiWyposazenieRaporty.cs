/*
 * Exposes web methods that read and write shop records: notes, equipment placements, a shop
 * questionnaire, and product-group and delivery-versus-return summaries. Each method builds SQL
 * text with string.Format, hands it to a pb1 helper, and returns the helper's result or a status
 * string to the caller. Every method first requires dokdok to be non-empty, then requires
 * pb1.IsTokenOkIU to accept the user, g and idurzadzenia values before any query is built.
 * Multi-field input arrives in one Dane string split on ":!$!:" into alternating key and value
 * entries. Select results come back as one string built by pb1 from a column-name list and the
 * separators "#" and "!@$!".
 */
namespace welrotix
{
    using System;
    using System.Linq;
    using System.Web;
    using System.Web.Services;
    using welrotix;
    using System.Data.SqlClient;

    public partial class ws_eodbiorca : System.Web.Services.WebService
    {
        /// <summary>
        /// Adds one KONTRAHENCI_SPRAWY row for the shop in sklep_skrot, using the notatka text and
        /// an optional sys_opis_operacji value taken from Dane. It returns "Notatki_Dodaj-OK:" only
        /// when WykonajIIN answers exactly "wykonano".
        /// </summary>
        [WebMethod]
        public string Notatki_Dodaj(string user, string g, string idurzadzenia, string sklep_skrot, string notatka, string Dane)
        {
            // This check sits outside the try, so an empty dokdok is logged through dologuIU and
            // answered with "Brak init" before the token is looked at.
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            try
            {
                // A rejected token gets the bare error prefix, with no detail and no log entry
                // written here.
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false)
                {
                    return "Notatki_Dodaj-Błąd:";
                }
                // Dane is read as key, value, key, value. For example, "sys_opis_operacji:!$!:K2"
                // splits into ["sys_opis_operacji","K2"]. StringSplitOptions.None keeps empty
                // entries, so an empty value still takes its slot and the keys stay aligned. A
                // null Dane throws here and ends in the catch.
                string[] dd = Dane.Split(new string[] { ":!$!:" }, StringSplitOptions.None);

                string S1 = "";

                // Every entry is tested, values included. If the key appears more than once, the
                // last value wins. If the key is the final entry, dd[i + 1] throws and the catch
                // returns the error.
                for (int i = 0; i < dd.Length; i++)
                {
                    if (dd[i].Equals("sys_opis_operacji") == true)
                    {
                        S1 = zmr.ReplaceAmrykany(dd[i + 1]);
                    }
                }

                // The shop id is found in kontrahenci by the short name and is 0 when nothing
                // matches. The same short name also fills odkogo, because {0} is used twice.
                // dokogo, wiadomosckrotka and rodzajid are fixed as 'Centrala', -2 and 6.
                // Login_id_powiadomienia_str joins the user_id of every uzytkownicy row with
                // powiadomieniazEmagSklepu non-zero. FOR XML PATH gives ",3,7", STUFF drops the
                // first comma, substring keeps at most 1000 characters, and commas are added
                // around the result, giving ",3,7,".
                string sql = string.Format(
                    @"insert into  
                    KONTRAHENCI_SPRAWY (
                            id_sklepu
                            ,opis
                            ,odkogo
                            ,dokogo
                            ,wiadomosckrotka
                            ,rodzajid
                            ,data
                            ,Login_id_powiadomienia_str
                            ,sys_opis_operacji) 
                    select 
                            isnull((Select KONH_ID from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot= '{0}'),0)
                            ,'{1}'
                            ,'{0}'
                            ,'Centrala'
                            ,-2
                            ,6
                            ,getdate()
                            ,','+substring(STUFF((SELECT ',' + cast(user_id as nvarchar) From uzytkownicy as t2 where  powiadomieniazEmagSklepu<>0 FOR XML PATH('')), 1, 1, ''), 1, 1000)+','
                            , '{2}'", zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(notatka), zmr.ReplaceAmrykany(S1));



                // The insert goes through WykonajIIN, and its text reply is the only success
                // signal checked.
                string S = pb1.WykonajIIN(user, g, idurzadzenia, sql);



                // Any reply other than exactly "wykonano" is passed back after the error prefix,
                // so the caller sees the helper's message.
                if (S.Equals("wykonano") == false)
                {
                    return "Notatki_Dodaj-Błąd:" + S;
                }

                return "Notatki_Dodaj-OK:";
            }
            catch (Exception ex)
            {
                // The full exception text is both logged and returned to the caller.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Notatki_Dodaj:" + ex.ToString());
                return "Notatki_Dodaj-Błąd:" + ex.ToString();
            }
        }

        /// <summary>
        /// Lists the active equipment placements of one shop, newest ODDNIA first. Each row carries
        /// its id, a name, a description and sys_opis_operacji.
        /// </summary>
        [WebMethod]
        public string Wyposazenie_Pobierz_liste(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            try
            {
                // The requested shop is written through the error logger before the token check,
                // so every call leaves an entry, rejected ones included.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_liste:sklep:" + sklep_skrot);
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false)
                {
                    return "Wyposazenie_Pobierz_liste-Błąd:";
                }

                // The derived table keeps SRODKI_TRWALE_MIEJSCA rows with active non-zero whose
                // id_sklepu matches the shop's KONH_ID. The name and description are pulled from
                // SRODKI_TRWALE by the same id with top 1 subqueries, so a missing master row
                // yields NULL there. sys_opis_operacji goes through isnull before the trailing
                // space is added, so it is never NULL and an empty value comes back as a single
                // space.
                string SQL2 = string.Format(@"Select 
                        stm.id as IDWyposazenia
                        ,(select top 1 st.nazwa_st from SRODKI_TRWALE as ST where st.id=stm.id) as nazwa 
                        ,(select top 1 st.opis     from SRODKI_TRWALE as ST where st.id=stm.id)+' ' as opis
                        ,isnull(stm.sys_opis_operacji,'')+' ' as sys_opis_operacji from 
                    (select stm_.* from SRODKI_TRWALE_MIEJSCA as stm_ inner join KONTRAHENCI K on stm_.id_sklepu = K.KONH_ID where stm_.active<>0 and K.KONH_NAZ_SKROT='{0}') as stm
                    order by stm.ODDNIA desc
                ", zmr.ReplaceAmrykany(sklep_skrot));

                // These names go to SQL_SelectStr_pusta in the same order as the select list.
                // "Nazwa" differs from the alias nazwa only in letter case.
                string[] nazwyp =
                 {
                       "IDWyposazenia",
                       "Nazwa",
                       "opis",
                       "sys_opis_operacji"
                       };

                // Whatever the helper builds, an empty result included, is returned unchanged.
                string S = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, SQL2, nazwyp, "#", "!@$!");

                return S;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_liste:" + ex.ToString());
                return "Wyposazenie_Pobierz_liste-Błąd:" + ex.ToString();
            }
        }

        /// <summary>
        /// Returns the full detail of the placement rows for one numeric id: photo columns, the
        /// receipt, destruction and transfer fields, the inspection term, the active flag and
        /// sys_opis_operacji.
        /// </summary>
        [WebMethod]
        public string Wyposazenie_Pobierz_wg_id(string user, string g, string idurzadzenia, string id)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                // As in the list method, the requested id is logged before the token is checked.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:id:" + id);
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false)
                {
                    return "Wyposazenie_Pobierz_wg_id-Błąd:";
                }

                long idLiczba;
                // Only the parsed long is formatted into the SQL, never the raw text. For example,
                // "12" gives "where stm.id=12", while "12a" or an empty id returns the bare error
                // prefix before any query runs.
                if (long.TryParse(id, out idLiczba) == false)
                {
                    return "Wyposazenie_Pobierz_wg_id-Błąd:";
                }

                // A row is returned only while the matching SRODKI_TRWALE row has data_zdj_e NULL;
                // when no such row exists the subquery is NULL too, so the row still comes back.
                // All placements sharing the id are returned, newest ODDNIA first. Unlike the list
                // method, sys_opis_operacji is not wrapped in isnull here, so a NULL stays NULL
                // after the space is appended.
                string SQL2 = string.Format(@"Select 
                        stm.id as IDWyposazenia
                        ,(select top 1 st.nazwa_st from SRODKI_TRWALE as ST where st.id=stm.id) as nazwa 
                        ,(select top 1 st.opis     from SRODKI_TRWALE as ST where st.id=stm.id)+' ' as opis

                        ,stm.IMGD3  as Zdjecie
                        ,stm.IMGD_PATH as ZdjecieNazwa

                        ,stm.DataOtrzymania
                        ,stm.OpisOtrzymania
                        ,stm.OsobaPrzyjmujaca

                        ,stm.DataStwierdzeniaZniszczenia
                        ,stm.OpisZniszczenia
                        ,stm.OsobaStwierdzajacaZniszczenie

                        ,stm.TerminZdaniaPrzeniesinia
                        ,stm.DataZdaniaPrzeniesienia
                        ,stm.OpisZdaniaPrzeniesienia
                        ,stm.OsobaWykonujacaZdaniePrzeniesienie

                        ,stm.TerminPrzegladu
                        ,stm.OsobaWykonujaca
                        ,stm.active as Aktywny
                        ,stm.sys_opis_operacji+' ' as sys_opis_operacji

                    from SRODKI_TRWALE_MIEJSCA as stm
                    where stm.id={0} 
                        and (select top 1 st.data_zdj_e  from SRODKI_TRWALE as ST where st.id=stm.id) is null
                    order by ODDNIA desc
                ", idLiczba);

                // The output names follow the select list position by position. A new column must
                // be added to both lists at the same place, or values are labelled with the wrong
                // names.
                string[] nazwyp =
                 {
                       "IDWyposazenia",
                       "Nazwa",
                       "Opis",

                       "Zdjecie",
                       "ZdjecieNazwa",
                       
                       "DataOtrzymania",
                       "OpisOtrzymania",
                       "OsobaPrzyjmujaca",

                       "DataStwierdzeniaZniszczenia",
                       "OpisZniszczenia",
                       "OsobaStwierdzajacaZniszczenie",

                       "TerminZdaniaPrzeniesinia",
                       "DataZdaniaPrzeniesienia",
                       "OpisZdaniaPrzeniesienia",
                       "OsobaWykonujacaZdaniePrzeniesienie",

                       "TerminPrzegladu",
                       "OsobaWykonujaca",
                       "Aktywny",
                       "sys_opis_operacji"

                       };

                // The same separators are used as in the list method, so one client parser can
                // read both results.
                string S = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, SQL2, nazwyp, "#", "!@$!");

                return S;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:" + ex.ToString());
                return "Wyposazenie_Pobierz_wg_id-Błąd:" + ex.ToString();
            }
        }

        /// <summary>
        /// Saves one equipment item. An empty or whitespace ID creates a new SRODKI_TRWALE row,
        /// finds its id and then inserts a SRODKI_TRWALE_MIEJSCA row for the shop. A numeric ID
        /// instead updates the name and description, plus any placement fields given in Dane. On
        /// success it returns "Wyposazenie_Dodaj -OK:", which has a space before the dash.
        /// </summary>
        [WebMethod]
        public string Wyposazenie_Dodaj(string user, string g, string idurzadzenia, string sklep_skrot, string ID, string Nazwa, string Opis, string Dane)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false)
                {
                    return "Wyposazenie_Dodaj-Błąd:";
                }

                // All four raw inputs are logged only after the token has been accepted.
                pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:id:" + ID);
                pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:Nazwa:" + Nazwa);
                pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:Opis:" + Opis);
                pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:Dane:" + Dane);

                // The split follows the same key/value layout as Notatki_Dodaj.
                string[] dd = Dane.Split(new string[] { ":!$!:" }, StringSplitOptions.None);

                // The three strings grow together. l1 holds column names, w1 holds the matching
                // quoted values for the insert, and u1 holds col='value' pairs for the update.
                // Each piece starts with a comma, so it can follow the fixed insert columns
                // directly. For example, if ReplaceAmrykany leaves the values unchanged, keys
                // OpisZniszczenia=a and Zdjecie=b give l1 ",OpisZniszczenia ,IMGD3 ", w1
                // ",'a','b'" and u1 ",OpisZniszczenia='a',IMGD3='b'".
                string l1 = "";
                string w1 = "";
                string u1 = "";

                // Each recognised key maps to one placement column; Zdjecie maps to IMGD3 and
                // ZdjecieNazwa to IMGD_PATH, and the others keep their own names. Unknown keys are
                // skipped. A recognised key in the last slot makes dd[i + 1] throw, which ends in
                // the outer catch.
                for (int i = 0; i < dd.Length; i++)
                {
                    if (dd[i].Equals("sys_opis_operacji") == true)
                    {
                        string S1 = zmr.ReplaceAmrykany(dd[i + 1]);

                        l1 += ",sys_opis_operacji ";
                        w1 += string.Format(",'{0}'", S1);
                        u1 += string.Format(",sys_opis_operacji='{0}'", S1);
                    }

                    if (dd[i].Equals("DataOtrzymania") == true)
                    {
                        string S1 = zmr.ReplaceAmrykany(dd[i + 1]);

                        l1 += ",DataOtrzymania ";
                        w1 += string.Format(",'{0}'", S1);
                        u1 += string.Format(",DataOtrzymania='{0}'", S1);
                    }
                    if (dd[i].Equals("OpisOtrzymania") == true)
                    {
                        string S1 = zmr.ReplaceAmrykany(dd[i + 1]);

                        l1 += ",OpisOtrzymania ";
                        w1 += string.Format(",'{0}'", S1);
                        u1 += string.Format(",OpisOtrzymania='{0}'", S1);
                    }
                    if (dd[i].Equals("OsobaPrzyjmujaca") == true)
                    {
                        string S1 = zmr.ReplaceAmrykany(dd[i + 1]);

                        l1 += ",OsobaPrzyjmujaca ";
                        w1 += string.Format(",'{0}'", S1);
                        u1 += string.Format(",OsobaPrzyjmujaca='{0}'", S1);
                    }
                    if (dd[i].Equals("Zdjecie") == true)
                    {
                        string S1 = zmr.ReplaceAmrykany(dd[i + 1]);

                        l1 += ",IMGD3 ";
                        w1 += string.Format(",'{0}'", S1);

                        u1 += string.Format(",IMGD3='{0}'", S1);
                    }
                    if (dd[i].Equals("ZdjecieNazwa") == true)
                    {
                        string S1 = zmr.ReplaceAmrykany(dd[i + 1]);

                        l1 += ",IMGD_PATH ";
                        w1 += string.Format(",'{0}'", S1);

                        u1 += string.Format(",IMGD_PATH='{0}'", S1);
                    }

                    if (dd[i].Equals("DataStwierdzeniaZniszczenia") == true)
                    {
                        string S1 = zmr.ReplaceAmrykany(dd[i + 1]);

                        l1 += ",DataStwierdzeniaZniszczenia ";
                        w1 += string.Format(",'{0}'", S1);

                        u1 += string.Format(",DataStwierdzeniaZniszczenia='{0}'", S1);
                    }
                    if (dd[i].Equals("OpisZniszczenia") == true)
                    {
                        string S1 = zmr.ReplaceAmrykany(dd[i + 1]);

                        l1 += ",OpisZniszczenia ";
                        w1 += string.Format(",'{0}'", S1);

                        u1 += string.Format(",OpisZniszczenia='{0}'", S1);
                    }
                    if (dd[i].Equals("OsobaStwierdzajacaZniszczenie") == true)
                    {
                        string S1 = zmr.ReplaceAmrykany(dd[i + 1]);

                        l1 += ",OsobaStwierdzajacaZniszczenie ";
                        w1 += string.Format(",'{0}'", S1);

                        u1 += string.Format(",OsobaStwierdzajacaZniszczenie='{0}'", S1);
                    }

                    if (dd[i].Equals("TerminZdaniaPrzeniesinia") == true)
                    {
                        string S1 = zmr.ReplaceAmrykany(dd[i + 1]);

                        l1 += ",TerminZdaniaPrzeniesinia ";
                        w1 += string.Format(",'{0}'", S1);

                        u1 += string.Format(",TerminZdaniaPrzeniesinia='{0}'", S1);
                    }
                    if (dd[i].Equals("DataZdaniaPrzeniesienia") == true)
                    {
                        string S1 = zmr.ReplaceAmrykany(dd[i + 1]);

                        l1 += ",DataZdaniaPrzeniesienia ";
                        w1 += string.Format(",'{0}'", S1);

                        u1 += string.Format(",DataZdaniaPrzeniesienia='{0}'", S1);
                    }
                    if (dd[i].Equals("OpisZdaniaPrzeniesienia") == true)
                    {
                        string S1 = zmr.ReplaceAmrykany(dd[i + 1]);

                        l1 += ",OpisZdaniaPrzeniesienia ";
                        w1 += string.Format(",'{0}'", S1);

                        u1 += string.Format(",OpisZdaniaPrzeniesienia='{0}'", S1);
                    }
                    if (dd[i].Equals("OsobaWykonujacaZdaniePrzeniesienie") == true)
                    {
                        string S1 = zmr.ReplaceAmrykany(dd[i + 1]);

                        l1 += ",OsobaWykonujacaZdaniePrzeniesienie ";
                        w1 += string.Format(",'{0}'", S1);

                        u1 += string.Format(",OsobaWykonujacaZdaniePrzeniesienie='{0}'", S1);
                    }

                    if (dd[i].Equals("TerminPrzegladu") == true)
                    {
                        string S1 = zmr.ReplaceAmrykany(dd[i + 1]);

                        l1 += ",TerminPrzegladu ";
                        w1 += string.Format(",'{0}'", S1);

                        u1 += string.Format(",TerminPrzegladu='{0}'", S1);
                    }
                    if (dd[i].Equals("OsobaWykonujaca") == true)
                    {
                        string S1 = zmr.ReplaceAmrykany(dd[i + 1]);

                        l1 += ",OsobaWykonujaca ";
                        w1 += string.Format(",'{0}'", S1);

                        u1 += string.Format(",OsobaWykonujaca='{0}'", S1);
                    }
                }

                // The choice between creating and updating rests only on whether ID is blank after
                // trimming. A null ID throws and is reported by the outer catch.
                if (ID.ToString().Trim().Equals(""))
                {                   
                    // The log lines on both paths carry the text "Wyposazenie_Pobierz_wg_id" with
                    // step markers 1, 2 and 3, not this method's name.
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:1");
                    // The new master row gets RODZDOK 303, and both data_n and data_wpr_e are set
                    // to the server time.
                    string sql1 = string.Format(@"insert into  
                        srodki_trwale (Nazwa_st,Opis,RODZDOK,data_n,data_wpr_e) 
                        values('{0}','{1}',303,getdate(),getdate())",
                    zmr.ReplaceAmrykany(Nazwa),
                    zmr.ReplaceAmrykany(Opis));
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:2");
                    string S1 = pb1.WykonajIIN(user, g, idurzadzenia, sql1);
                    if (S1.Equals("wykonano") == false)
                    {
                        return "Wyposazenie_Dodaj-Błąd:" + S1;
                    }
                    if (S1.Equals("wykonano") == true)
                    {
                        // The id of the new row is read back as the highest id among rows with the
                        // same Nazwa_st, the same Opis and RODZDOK 303.
                        string sql3 = string.Format(@"SELECT top 1 id FROM srodki_trwale where Nazwa_st='{0}' and Opis='{1}' and RODZDOK=303 order by id desc", zmr.ReplaceAmrykany(Nazwa), zmr.ReplaceAmrykany(Opis));
                        string[] nazwyp3 = {
                       "id"
                        };
                        string[] lista3 = pb1.SQL_Select(user, g, idurzadzenia, sql3, nazwyp3);
                        try
                        {
                            // When SQL_Select returns no element, indexing throws. The exception
                            // is logged with the marker 1028a and returned as an error, and no
                            // placement row is inserted.
                            ID = lista3[0];
                        }
                        catch (Exception wt)
                        {
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1028a):" + wt.ToString());
                            return "Wyposazenie_Dodaj-Błąd:" + wt.ToString();
                        }
                    }
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:2:id:" + ID);
                    // When Dane gave no DataOtrzymania, the placement's receipt date defaults to
                    // the current server time.
                    if (l1.Contains(",DataOtrzymania") == false)
                    {
                        l1 += ",DataOtrzymania ";
                        w1 += string.Format(",getdate()");
                    }
                    // ID is placed unquoted as the numeric id, the shop id is looked up or falls
                    // back to 0, ODDNIA is the current time and active is -1. The l1 and w1 pieces
                    // are then added to the column and value lists. For example, with only the
                    // default date, the statement reads "(id,id_sklepu,ODDNIA, active
                    // ,DataOtrzymania ) values ( 57,…,getdate(),-1 ,getdate())". Because -1 is
                    // non-zero, the new row passes the active<>0 filter of
                    // Wyposazenie_Pobierz_liste.
                    string sql = string.Format(@"insert into  
                        SRODKI_TRWALE_MIEJSCA (id,id_sklepu,ODDNIA
                        , active
                        {2}
                        ) values ( {0},isnull((Select KONH_ID from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot= '{1}'),0),getdate()
                        ,-1
                        {3}
                        )",
                    zmr.ReplaceAmrykany(ID),
                    zmr.ReplaceAmrykany(sklep_skrot),
                    l1,
                    w1);
                    string S = pb1.WykonajIIN(user, g, idurzadzenia, sql);
                    if (S.Equals("wykonano") == false)
                    {
                        return "Wyposazenie_Dodaj-Błąd:" + S;
                    }

                }
                else
                {

                    // This is the update path. Here ID must parse as a long after trimming, or the
                    // bare error prefix is returned before anything changes.
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:3:" + ID);
                    long idLiczba;
                    if (long.TryParse(ID.Trim(), out idLiczba) == false)
                    {
                        return "Wyposazenie_Dodaj-Błąd:";
                    }
                    // Only the master name and description are changed here, for the row with the
                    // parsed id. sklep_skrot is not used on this path.
                    string sql1 = string.Format(@"update t set 
                            Nazwa_st='{0}' 
                            , Opis='{1}'
                            from srodki_trwale as t where t.id={2}",
                    zmr.ReplaceAmrykany(Nazwa),
                    zmr.ReplaceAmrykany(Opis),
                    idLiczba);

                    string S1 = pb1.WykonajUPD(user, g, idurzadzenia, sql1);
                    // The placement table is touched only when Dane held at least one recognised
                    // key. Substring(1) drops the leading comma of the first pair, and every
                    // SRODKI_TRWALE_MIEJSCA row with that id receives the new values.
                    if (u1.Equals("") == false)
                    {

                        sql1 = string.Format(@"update t set {0} from srodki_trwale_miejsca as t where t.id={1}",
                    u1.Substring(1),
                    idLiczba);
                        S1 = pb1.WykonajUPD(user, g, idurzadzenia, sql1);
                    }

                }

                return "Wyposazenie_Dodaj -OK:";
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Dodaj:" + ex.ToString());
                return "Wyposazenie_Dodaj-Błąd:" + ex.ToString();
            }
        }

        /// <summary>
        /// Returns the active questions of s_ankiety_skl ordered by id_pytania. Each question
        /// carries the answer recorded for the given shop on today's date, if there is one.
        /// </summary>
        [WebMethod]
        public string ankieta_skl_lista(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false)
                {
                    return "ankieta_skl_lista-Błąd:";
                }

                // Today's date is split into year, month and day, and each part is compared with
                // ddout_data_wyst, so a document from any time that day matches. DateTime.Today is
                // the server's local date. The shop's KONH_ID is taken with top 1 and falls back
                // to 0. When several matching documents answer the same question, top 1 without an
                // order by returns any one of them.
                string sql = string.Format(@"Select id_pytania,Pytanie,typ
                ,(select top 1 odpowiedz 
                        from dok_ans inner join dok_ans_zawart on dok_ans.ddout_id=dok_ans_zawart.ddout_id 
                        where  s_ankiety_skl.id_pytania=dok_ans_zawart.id_pytania 
                                and  year(dok_ans.ddout_data_wyst)={1} and month(dok_ans.ddout_data_wyst)={2} and day(dok_ans.ddout_data_wyst)={3} 
                                and dok_ans.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                ) as odpowiedz
                from s_ankiety_skl 
                where active<>0 order by id_pytania"
                ,zmr.ReplaceAmrykany(sklep_skrot),
                DateTime.Today.Year,
                DateTime.Today.Month,
                DateTime.Today.Day);

                string[] nazwyp =
                 {
                       "id_pytania",
                       "Pytanie",
                       "typ",
                       "odpowiedz"
                       };

                string S = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, nazwyp, "#", "!@$!");

                return S;
            }
            catch (Exception ex)
            {
                // The log text names CheckLista_Lista, while the returned error uses this method's
                // own prefix.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:CheckLista_Lista:" + ex.ToString());
                return "ankieta_skl_lista-Błąd:" + ex.ToString();
            }
        }

        /// <summary>
        /// Returns the distinct grupa7 values of products with both ACT_SALE and prod_on non-zero.
        /// Both checks, including the token check that receives the method name as a fourth
        /// argument, run outside the try.
        /// </summary>
        [WebMethod]
        public string ListaGrup(string user, string g, string idurzadzenia)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrup") == false)
            {
                return "ListaGrup-Błąd:";
            }
            string sql = "";

            // string.Format has no arguments here, so the text is used as written. GROUP BY yields
            // one row for each distinct grupa7, a NULL group included if any product has one.
            sql = string.Format(@"
            Select 
                grupa7
                from produkty 
                where ACT_SALE<>0 
                    and prod_on <>0 
                    group by grupa7");
            try
            {
                string[] wyd1 =
                     {
                       "grupa7"
                       };
                // This helper takes no separator arguments, so the layout of its result is set
                // inside SQL_Select_ciag_PZ_pusta.
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, wyd1);
            }
            catch (Exception ex)
            {
                pb1.dologuIU(user, g, idurzadzenia, "ListaGrup-Błąd:" + ex.ToString());
                return "ListaGrup-Błąd:" + ex.ToString();
            }
        }

        /// <summary>
        /// Returns the grupa7 values of products whose net quantity for the shop in the date range
        /// is non-zero. The net quantity is the delivered amount from the dokdok tables minus the
        /// shortfall from the dokzwr tables.
        /// </summary>
        [WebMethod]
        public string ListaGrup_AZSiZ(string user, string g, string idurzadzenia, string sklep_skrot, string oddnia, string dodnia)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrup_AZSiZ") == false)
            {
                // A rejected token is answered with the "ListaGrup-Błąd:" prefix, the same as
                // ListaGrup, not this method's own name.
                return "ListaGrup-Błąd:";
            }
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup");
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_AZSiZ:oddnia:" + oddnia);
            // Both date strings go through ToDateTimeMMDDYYYY with '/', ':' and ',' as arguments,
            // and the raw and parsed values are logged. These steps run before the try, so
            // anything thrown while parsing is not turned into an error string here.
            DateTime oddnia1 = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_AZSiZ:ODdnia:" + oddnia1.ToString());
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_AZSiZ:dodnia:" + dodnia);
            DateTime dodnia1 = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_AZSiZ:DOdnia:" + dodnia1.ToString());

            string sql = "";

            // dokdok and dokzwr are joined into the SQL as bracketed table names, each with a
            // "_zawart" line table joined on ddout_id. Each sum is rounded to three decimals and
            // becomes 0 when no lines match. The date condition from zmr.Dat, built for column
            // Dz.ddout_data_wyst, is pasted as {2} into both subqueries, and {1} receives "" and
            // is not referenced. For example, 10.5 delivered minus 0.5 shortfall gives 10, so the
            // product is kept; 2 minus 2 gives 0, so it is dropped.
            sql = string.Format(@"
            Select 
                p.grupa7
                from produkty as p 
                where p.prod_on<>0 and p.act_sale<>0
                and isnull((select round(sum(dzz.zddout_ilosc), 3)
                            from[" + dokdok + @"] as dz inner join[" + dokdok + @"_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                            inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                            where k.[konh_naz_skrot] = '{0}'
                                and dzz.prod_id = p.prod_id
                                and dz.konh_id = k.konh_id
                                and {2}),0)  
                -isnull((select round(sum(dzz.zddout_ilosc_braki), 3)
                            from[" + dokzwr + @"] as dz inner join[" + dokzwr + @"_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                            inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                where k.[konh_naz_skrot] = '{0}'
                                and dzz.prod_id = p.prod_id
                                and dz.konh_id = k.konh_id
                                and {2}),0) 
                    <> 0",
                zmr.ReplaceAmrykany(sklep_skrot),
                "",
                zmr.Dat(user, g, idurzadzenia, oddnia1, "Dz.ddout_data_wyst", dodnia1));
            // The grouping is appended after the WHERE clause, giving one row per group.
            sql += string.Format(@" group by grupa7");
            try
            {
                string[] wyd1 =
                     {
                       "grupa7"
                       };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia,sql,wyd1);
            
            }
            catch (Exception ex)
            {
                // The error is logged through dologuIU, not the error logger, with the same prefix
                // as ListaGrup.
                pb1.dologuIU(user, g, idurzadzenia, "ListaGrup-Błąd:" + ex.ToString());
                return "ListaGrup-Błąd:" + ex.ToString();
            }
        }

        /// <summary>
        /// Builds one row per sold, active product for the shop and date range, with nazwa, wyd,
        /// zwr, pc and prod_id. It can be narrowed to one grupa7 and is sorted by name.
        /// </summary>
        [WebMethod]
        public string AZSiZ(string user, string g, string idurzadzenia, string sklep_skrot, string grupa, string oddnia, string dodnia)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "AZSiZ") == false)
                {
                    // This method answers a rejected token and every failure with the bare word
                    // "Błąd", with no detail attached.
                    return "Błąd";
                }

                pb1.dologuIU(user, g, idurzadzenia, "AZSiZ:oddnia:" + oddnia);
                DateTime oddnia1 = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');

                pb1.dologuIU(user, g, idurzadzenia, "AZSiZ:ODdnia:" + oddnia1.ToString());
                pb1.dologuIU(user, g, idurzadzenia, "AZSiZ:dodnia:" + dodnia);
                DateTime dodnia1 = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "AZSiZ:DOdnia:" + dodnia1.ToString());




                // wyd is the delivered amount minus the dokzwr shortfall, and zwr is the sum of
                // quantity minus shortfall from the dokzwr lines. pc is 100.0 × zwr / wyd when wyd
                // is non-zero and 0 otherwise; the CASE prevents division by zero, and the 100.0
                // literal keeps the result fractional. For example, 20 delivered with return lines
                // of quantity 5 and shortfall 1 gives wyd 19, zwr 4 and pc about 21.05. Rows are
                // kept when delivered plus zwr is non-zero, which is a different condition from
                // the one in ListaGrup_AZSiZ.
                string sql = string.Format(@"Select 
                        prod_id
                        ,prod_nazwa_id as nazwa
                        ,isnull((select round(sum(dzz.zddout_ilosc),3) 
                                    from  [" + dokdok + @"] as dz inner join [" + dokdok + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3) 
                                    from  [" + dokzwr + @"] as dz inner join [" + dokzwr + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  as wyd
                        ,isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki),3) 
                                    from  [" + dokzwr + @"] as dz inner join [" + dokzwr + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) as zwr

                        ,
                        (case when
                        isnull((select round(sum(dzz.zddout_ilosc),3)
                                    from  [" + dokdok + @"] as dz inner join [" + dokdok + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) 
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3)
                                    from  [" + dokzwr + @"] as dz inner join [" + dokzwr + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) 
                            <>0
                        then 
                        100.0*(isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki),3) 
                                    from  [" + dokzwr + @"] as dz inner join [" + dokzwr + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) 
                        )
                        /(isnull((select round(sum(dzz.zddout_ilosc),3) 
                                    from  [" + dokdok + @"] as dz inner join [" + dokdok + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3) 
                                    from  [" + dokzwr + @"] as dz inner join [" + dokzwr + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)
                            ) 
                        else
                         0 
                        end) as pc
                        from Produkty as P 
                        where p.prod_on<>0 and p.act_sale<>0
                        and isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from[" + dokdok + @"] as dz inner join[" + dokdok + @"_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                      where k.[konh_naz_skrot] = '{0}'
                                      and dzz.prod_id = p.prod_id
                                      and dz.konh_id = k.konh_id
                                      and {2}),0) 
                        +isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki), 3)
                                    from[" + dokzwr + @"] as dz inner join[" + dokzwr + @"_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                      where k.[konh_naz_skrot] = '{0}'
                                      and dzz.prod_id = p.prod_id
                                      and dz.konh_id = k.konh_id
                                      and {2}),0) 
                            <> 0",
                    zmr.ReplaceAmrykany(sklep_skrot),
                    "",
                    zmr.Dat(user, g, idurzadzenia, oddnia1, "Dz.ddout_data_wyst", dodnia1));

                // An empty grupa adds no group filter. Any other value is joined to the WHERE
                // clause with AND, after the quantity condition.
                if (grupa.Equals("") == false)
                {
                    sql += string.Format(@" and grupa7='{0}'", zmr.ReplaceAmrykany(grupa));
                }



                // The sort uses the alias nazwa, which is defined in the select list.
                sql += string.Format(@" order by nazwa");



                string[] wyd =
                     {
                       "nazwa",
                       "wyd",
                       "zwr",
                       "pc",
                       "prod_id"
                       };
                // Failures inside SQL_SelectStr_pusta are swallowed here without a log entry. Only
                // exceptions thrown earlier reach the outer catch, which logs them.
                try
                {
                    return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, wyd, "#", "!@$!");
                }
                catch
                {
                    return "Błąd";
                }
            }
            catch (Exception ex)
            {
                // The log text has no colon after AZSiZ, and the caller still receives only
                // "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:AZSiZ" + ex.ToString());
                return "Błąd";
            }
        }
    }
}
