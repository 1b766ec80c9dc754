/*
 * Copies the lines of an existing order into one customer's order templates for one day, replacing
 * what was there before. The web method checks the caller's token and turns the day offset into a
 * date. It then deletes that customer's non-holiday template rows for that date and production
 * group, and inserts the order's products and quantities as new rows. The delete has to run first
 * so the template is replaced rather than doubled. Results come back as strings ending in ":OK" or
 * carrying an error text.
 */
using welrotix;
using System;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Services;

namespace welrotix
{
    public partial class ws_esklep : System.Web.Services.WebService
    {
        [WebMethod]
        public string mk_zapisz_do_szablonu(string user, string g, string idurzadzenia, string zamid, string sklep_skrot, string grupaPr, string dni, string rodzajzam)
        {
            try
            {
                // An invalid token returns the error prefix with no detail and changes no data.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "mk_zapisz_do_szablonu-Błąd:";
                }
                else
                {
                    int z = 0;

                    // dni is an offset from today, so "2" targets the day after tomorrow, and both
                    // statements use that same date.
                    z = zmr.varlong(dni);

                    string fil = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                    fil = fil + zms.SYS_WAR_swia(user, g, idurzadzenia, "dz.czyswiateczne", zmr.ReplaceAmrykany(rodzajzam));

                    long zamidNum;
                    // zamid goes into the insert without quotes, so it must parse as a long before
                    // anything is deleted.
                    if (!long.TryParse(zamid, out zamidNum))
                    {
                        return "mk_zapisz_do_szablonu-Błąd:";
                    }

                    //usunięcie wcześniejszej pozycji do szablonu
                    string inn = string.Format(@"delete from dok_zam_szablony as dz where  
                    dz.konH_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                    and dz.id_rodzaju_szablonu=isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                    and dz.czyswiateczne=0
                    and dz.dzien='{1}'
                    and dz.id_grprOD=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)", zmr.ReplaceAmrykany(sklep_skrot), zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(z), "0"), zmr.ReplaceAmrykany(grupaPr));
                    // If a customer, template type or group is not found, its lookup falls back to
                    // 0, and the delete then matches only rows holding 0 there.
                    pb1.WykonajDEL(user, g, idurzadzenia, inn);

                    //skopiowanie pozycji do szablonu
                    inn = string.Format(@"Insert into [dok_zam_szablony] (
                czyswiateczne
                ,konh_id
                ,dzien
                ,ACTIVE
                ,id_rodzaju_szablonu 
                ,ilosc1
                ,prod_id
                ,wyjazd
                ,ID_GRpROD
                ,[tryb]
                ,ID_SKLEPU
                ,znacznikwydruku
                ) select
                0
                ,isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{1}'), 0)
                ,'{2}'
                ,-1
                ,isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp inner join kontrahenci as k on kp.konh_id=k.konh_id where k.konh_naz_skrot = '{1}'), 0)
                ,[ilosc1]
                ,prod_id
                ,0
                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{3}'), 0)
                ,1
                ,0
                ,0
                from dok_zam_zawart as dz
                where 
                    dz.zam_id = {0} ", zamidNum, zmr.ReplaceAmrykany(sklep_skrot), zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(z), "0"), zmr.ReplaceAmrykany(grupaPr));
                    // Each copied row takes ilosc1 and prod_id from the order's lines and gets
                    // fixed values, such as ACTIVE -1 and tryb 1. An order with no lines leaves
                    // that day's template empty after the delete.
                    pb1.WykonajIIN(user, g, idurzadzenia, inn);


                    return "mk_zapisz_do_szablonu:OK";
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and also returned with the full exception text.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_zapisz_do_szablonu:" + ex.ToString());
                return "mk_zapisz_do_szablonu-Błąd:" + ex.ToString();
            }

        }

    }
}
