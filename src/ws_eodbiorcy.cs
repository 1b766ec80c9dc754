/*
 * Web methods over a SQL Server orders database: they list a counterparty's recent orders and
 * order lines, check whether an order or template already exists for a day, and create orders.
 * Each call carries user, g and idurzadzenia, which are passed to every pb1, zmr, zms and zmi
 * helper. Most methods first pass them to pb1.IsTokenOkIU and answer "Błąd" when it fails. Each
 * then builds T-SQL with string.Format, sending text through zmr.ReplaceAmrykany and numbers
 * through LiczbaCalkowitaSql. Answers are strings: delimited rows, a single value, "!pusta!" when
 * nothing is found, or "Błąd"/"!pusta!" after a logged exception.
 */
using System.Web.Services;

namespace welrotix
{
	public partial class ws_eodbiorcy : System.Web.Services.WebService
	{

		/// <summary>
		/// Turns a client-supplied number into text that contains only an optional minus sign and
		/// digits, so it can be placed unquoted in SQL. NumberStyles.Integer allows surrounding
		/// whitespace and a leading sign, so " -7 " becomes "-7". Decimals, letters or values
		/// outside the long range throw, and null throws ArgumentNullException; callers rely on
		/// their catch blocks to turn that into their error answer.
		/// </summary>
		private static string LiczbaCalkowitaSql(string wartosc)
		{
			return long.Parse(wartosc, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture)
				.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}


		[WebMethod]
		public string SYS_pl(
			string user,
			string g,
			string idurzadzenia,
			string h)
		{
			// When h does not equal this fixed string, the method answers an empty string instead
			// of "Błąd", and the token check is not run.
			if (!h.Equals("YOUR_LOG_ACCESS_KEY"))
			{
				return "";
			}
			return pb1.pobierzlog(user, g, idurzadzenia);
		}

		[WebMethod]
		public string SYS_katoteka_kontrahenta(
			string user,
			string g,
			string idurzadzenia,
			string konh_skrot)
		{
			try
			{
				// Only the first matching row is read, so if several counterparties share the
				// short name, one arbitrary KartotekaKH is returned.
				string zap = string.Format(@"SELECT TOP 1 KartotekaKH from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'"
				    , zmr.ReplaceAmrykany(konh_skrot));

				string[] pola = new string[]{
					"KartotekaKH"
				};
				// Empty strings are passed for both separator arguments here, unlike the list
				// methods, which pass "#" and "!@$!".
				return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zap, pola, "", "");
			}
			catch (System.Exception ex)
			{
				pb1.dologuBłądIU(user, g, idurzadzenia , "BłądZamowienia_Lista_Dta:" + ex.ToString());
				return "Błąd";
			}
		}

		[WebMethod]
		public string SYS_rodzaj_z_ID_urzadzenia(string user,
			string g,
			string idurzadzenia)
		{
			return zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia);
		}

		[WebMethod]
		public string SYS_Wersja(
			string user,
			string g,
			string idurzadzenia)
		{
			return zms.SYS_Wersja(user, g, idurzadzenia);
		}

		[WebMethod]
		public string Zamowienia_Lista_Dta(
			string user,
			string g,
			string idurzadzenia,
			string sklep_skrot,
			string oddnia,
			string dodnia)
		{
			try
			{
				// The token is checked before anything is logged or parsed, so a rejected call
				// leaves no trace from this method.
				if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta") == false) return "Błąd";
				pb1.dologuIU(user, g, idurzadzenia , "Zamowienia_Lista_Dta");
				// The raw and parsed forms of each date are both logged, which lets a maintainer
				// compare what the client sent with what zmr.ToDateTimeMMDDYYYY made of it.
				pb1.dologuIU(user, g, idurzadzenia , "Zamowienia_Lista_Dta:oddnia:" + oddnia);
				// The client sends month-first dates, with '/', ':' and ',' given to the parser as
				// the separators it should expect.
				System.DateTime ody = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
				pb1.dologuIU(user, g, idurzadzenia , "Zamowienia_Lista_Dta:ODdnia:" + ody.ToString());
				pb1.dologuIU(user, g, idurzadzenia , "Zamowienia_Lista_Dta:dodnia:" + dodnia);
				System.DateTime doy = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
				pb1.dologuIU(user, g, idurzadzenia , "Zamowienia_Lista_Dta:DOdnia:" + doy.ToString());
				// TOP 20 combined with "order by d.data desc" returns the 20 newest orders inside
				// the date condition. When the short name matches no counterparty, isnull turns
				// the lookup into 0, so the query compares konh_id with 0 rather than failing.
				string zap = string.Format(@"SELECT TOP 20
                        d.zam_id,d.data FROM dok_zam as d  
                        where 
                            d.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            and {1}                            
                        order by d.data desc",
					zmr.ReplaceAmrykany(sklep_skrot),
					zmr.Dat(user, g, idurzadzenia, ody, "D.DATA", doy));

				string[] pola = new string[]{
					"zam_id",
					"data"
				};
				return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zap, pola, "#", "!@$!");
				
			}
			catch( System.Exception ex )
			{
				pb1.dologuBłądIU(user, g, idurzadzenia , "BłądZamowienia_Lista_Dta:" + ex.ToString());
				return "Błąd";
			}
			
		}

		[WebMethod]
		public string Zamowienia_Lista(
			string user,
			string g,
			string idurzadzenia,
			string sklep_skrot)
		{
			try
			{
				// Unlike Zamowienia_Lista_Dta, this variant takes no dates and does no logging
				// beyond errors.
				if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista") == false) return "Błąd";

				string zap = string.Format(@"SELECT TOP 20
                        d.zam_id,d.data FROM dok_zam as d  
                        where 
                            d.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            and {1}                            
                        order by d.data desc",
					zmr.ReplaceAmrykany(sklep_skrot),
					zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(-250), "D.DATA", System.DateTime.Today));

				string[] pola = new string[]{
					"zam_id",
					"data"
				};
				return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zap, pola, "#", "!@$!");
				
			}
			catch( System.Exception ex )
			{
				pb1.dologuBłądIU(user, g, idurzadzenia , "BłądZamowienia_Lista:" + ex.ToString());
				return "Błąd";
			}
		}

		[WebMethod]
		public string Zamowienia_Lista_pozycje_dta(
			string user,
			string g,
			string idurzadzenia,
			string sklep_skrot,
			string dzien)
		{
			try
			{
				if (!pb1.IsTokenOkIU(user, g, idurzadzenia , "Zamowienia_Lista_pozycje_dta"))
				{
					return "Błąd";
				}

				// Only one day is given, so the same parsed date is used as both ends of the
				// zmr.Dat condition below.
				pb1.dologuIU(user, g, idurzadzenia , "Zamowienia_Lista_pozycje_dta:oddnia:" + dzien);
				System.DateTime ody = zmr.ToDateTimeMMDDYYYY(dzien, '/', ':', ',');
				pb1.dologuIU(user, g, idurzadzenia , "Zamowienia_Lista_pozycje_dta:ODdnia:" + ody.ToString());
				
				// One row per product, not per order line: each active product (prod_on and
				// ACT_mobile_sklep non-zero) that also passes the zmi.CzyProdukujemyStrSW check
				// ({1}=0) is listed. ilosc1 and ilosc2 are sums over all of the counterparty's
				// order lines for that product on that day, and a product with no lines gets NULL
				// sums and NULL opis. Rounding to 3 places and removing ".000000" makes a whole
				// total such as 5 print as "5", while 2.5 stays "2.500000". id_poz is always 0 and
				// sys_op always empty.
				string zap = string.Format(@"SELECT 
                        p.prod_id
                        ,0 as id_poz
                        ,p.prod_naz_skrot+' '+p.prod_nazwa_id AS prod_naz_skrot
                        ,(select replace(cast(round(sum(dzz.ilosc1),3) as nvarchar),'.000000','') 
                         from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                         inner join kontrahenci as s on dz.konh_id = s.konh_id 
                         where s.[konh_naz_skrot] = '{0}'  and dzz.prod_id=p.prod_id
                         and {2}) as ilosc1
                        ,(select replace(cast(round(sum(dzz.ilosc2),3) as nvarchar),'.000000','') 
                         from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                         inner join kontrahenci as s on dz.konh_id = s.konh_id 
                         where s.[konh_naz_skrot] = '{0}'  and dzz.prod_id=p.prod_id
                         and {2}) as ilosc2
                        ,'' as sys_op
                        ,(select top 1 TEKST1 
                         from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                         inner join [dok_zam_komentarze] as dzk on dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_Poz=dzz.id_Poz 
                         inner join kontrahenci as s on dz.konh_id = s.konh_id 
                         where s.[konh_naz_skrot] = '{0}'  and dzz.prod_id=p.prod_id
                         and {2}) as opis
                        from produkty as p where 
                        p.prod_on<> 0 
                        and p.ACT_mobile_sklep<> 0 
                        and {1}=0
                        order by p.prod_numer_id",
					zmr.ReplaceAmrykany(sklep_skrot),
					zmi.CzyProdukujemyStrSW(user, g, idurzadzenia , ody, "p"),
					zmr.Dat(user, g, idurzadzenia , ody, "Dz.DATA", ody));
				// These names select which result columns SQL_SelectStr_pusta reads; each must
				// exist as a column alias in the query above.
				string[] pola = new string[] {
					"prod_id",
					"id_poz",
					"prod_naz_skrot",
					"ilosc1",
					"ilosc2",
					"opis",
					"sys_op"};
				return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zap, pola, "#", "!@$!");
				
			}
			catch( System.Exception ex )
			{
				pb1.dologuBłądIU(user, g, idurzadzenia , "BłądZamowienia_Lista_pozycje:" + ex.ToString());
				return "Błąd";
			}
			
		}

		[WebMethod]
		public string Zamowienia_Lista_pozycje(
			string user,
			string g,
			string idurzadzenia,
			string sklep_skrot,
			string zam_id)
		{
			try
			{
				if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje"))
				{
					return "Błąd";
				}

				// Lists the lines of one order, but only when that order belongs to the
				// counterparty with the given short name. With any other zam_id the result is
				// empty rather than an error. opis takes the first comment row that matches the
				// order, product and line position.
				string zap = string.Format(@"SELECT 
                        dzz.prod_id
                        ,dzz.id_poz
                        ,p.prod_naz_skrot+' '+p.prod_nazwa_id AS prod_naz_skrot
                        ,replace(cast(round((dzz.ilosc1),3) as nvarchar),'.000000','') as ilosc1
                        ,replace(cast(round((dzz.ilosc2),3) as nvarchar),'.000000','') as ilosc2
                        ,'' as sys_op
                        ,(select top 1 TEKST1 from [dok_zam_komentarze] as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id  and dzk.id_Poz=dzz.id_Poz ) as opis
                        from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                        inner join kontrahenci as s on dz.konh_id = s.konh_id 
                        inner join produkty as p on dzz.prod_id=p.prod_id
                        where s.[konh_naz_skrot] = '{0}' 
                        and dz.zam_id={1}
                        and dzz.prod_id=p.prod_id
                        order by p.prod_naz_skrot",
					zmr.ReplaceAmrykany(sklep_skrot),
					LiczbaCalkowitaSql(zam_id));
				string[] pola = new string[] {
					"prod_id",
					"id_poz",
					"prod_naz_skrot",
					"ilosc1",
					"ilosc2",
					"opis",
					"sys_op"};
				return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zap, pola, "#", "!@$!");
				
			}
			catch( System.Exception ex )
			{
				pb1.dologuBłądIU(user, g, idurzadzenia , "BłądZamowienia_Lista_pozycje:" + ex.ToString());
				return "Błąd";
			}
			
		}
		
		[WebMethod]
		public string jest_Szablon(
			string user,
			string g,
			string idurzadzenia,
			string Sklep_skr,
			string GrupaProd,
			string Status,
			string dniZam,
			string czyswiateczne)
		{


			// The token check sits outside the try, so an exception thrown by IsTokenOkIU itself
			// is not caught by this method.
			if (!pb1.IsTokenOkIU(user, g, idurzadzenia , "jest_Szablon"))
			{
				return "Błąd";
			}
			
			try
			{
				int dni = 0;
				// dniZam is a day offset from today; for example "1" gives tomorrow when it is
				// passed to zmi.Conver_Szablony below.
				dni = zmr.varlong(dniZam);
				
				pb1.dologuIU(user, g, idurzadzenia, "jest_Szablon:" + Sklep_skr);
				
				// zms.SYS_WAR_grpr returns an extra condition on dz.ID_GRPROD that is appended as
				// {4} at the end of the WHERE clause.
				string war = zms.SYS_WAR_grpr(user, g, idurzadzenia , "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
				
				// The query succeeds only for an active template of the counterparty on the day
				// value produced by Conver_Szablony, with the requested holiday flag. The template
				// kind must also equal the counterparty's kind from kontrahenci_parametry, or 0
				// when it has none. Arguments {1} and {3} are empty strings and do not appear in
				// the text.
				string zap = string.Format(@"SELECT top 1 'ok' as ok
                    from dok_zam_szablony as dz
                    where dz.czyswiateczne = {5}
                    and dz.dzien = '{2}'
                    and dz.ACTIVE <> 0
                    and dz.konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                    and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                    {4}
                    ",
				                           zmr.ReplaceAmrykany(Sklep_skr),
				                           "",
				                            zmi.Conver_Szablony(user, g, idurzadzenia, System.DateTime.Today.AddDays(dni),"0"),
				                            "",
				                            war,
				                            LiczbaCalkowitaSql(czyswiateczne)
				                          );
				string[] pola = new string[]{"ok"};
				string[] war1 = pb1.SQL_Select(user, g, idurzadzenia , zap, pola);
				// When no row comes back, indexing war1[0] may throw; this inner catch logs that
				// and still answers "!pusta!", the same as an empty value.
				try
				{
					pb1.dologuIU(user, g, idurzadzenia , "jest_Szablon:" + war1[0]);
					if (!war1[0].Equals(""))
					{
						return war1[0];
					}
					else
					{
						return "!pusta!";
					}
				}
				catch (System.Exception ex)
				{
					pb1.dologuBłądIU(user, g, idurzadzenia , "Błąd:jest_Szablon:" + ex.ToString());
					return "!pusta!";
				}
			}
			catch (System.Exception ex)
			{
				pb1.dologuBłądIU(user, g, idurzadzenia , "Błąd:jest_Szablon:" + ex.ToString());
				return "!pusta!";
			}
		}
		
		[WebMethod]
		public string jest_zam_wg_daty(
			string user,
			string g,
			string idurzadzenia,
			string Sklep_skr,
			string GrupaProd,
			string Status,
			string dzienYYYYMMDD,
			string rodzajzam,
			string ZRODLO_IMPORTU)
		{
			
			
			if (!pb1.IsTokenOkIU(user, g, idurzadzenia , "jest_zam_wg_daty"))
			{
				return "Błąd";
			}
			
			try
			{
				pb1.dologuIU(user, g, idurzadzenia , "jest_zam_wg_daty:dzienYYYYMMDD:" + dzienYYYYMMDD);
				// This variant takes an explicit day as YYYYMMDD instead of an offset from today.
				System.DateTime dzienY = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
				
				pb1.dologuIU(user, g, idurzadzenia , "jest_zam_wg_daty:" + Sklep_skr);
				
				string war = zms.SYS_WAR_grpr(user, g, idurzadzenia , "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
				
				// Both the production-group condition and the one built from rodzajzam by
				// zms.SYS_WAR_swia are added, so an existing order must match on both.
				war += zms.SYS_WAR_swia(user, g, idurzadzenia , "dz.czyswiateczne", zmr.ReplaceAmrykany(rodzajzam));
				
				string zap = string.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        ",
				                           zmr.ReplaceAmrykany(Sklep_skr),
				                           war,
				                           zmr.Dat(user, g, idurzadzenia , dzienY.Date, "Dz.data", dzienY.Date),
				                           ""
				                          );

				// A program setting is read by key; only when it equals "1" is the query narrowed
				// to orders from the same ZRODLO_IMPORTU. The condition is appended after the
				// format string's trailing whitespace, at the very end of the WHERE clause.
				string USZ2000_ST_prod_grpzalezGOtoweZmie = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp2000!");
				if (USZ2000_ST_prod_grpzalezGOtoweZmie.Equals("1"))
				{
					zap = zap + " and ZRODLO_IMPORTU='"+ zmr.ReplaceAmrykany(ZRODLO_IMPORTU) + "'";
				}
				
				
				string[] pola = new string[]{"zam_id"};
				string[] war1 = pb1.SQL_Select(user, g, idurzadzenia , zap, pola);
				try
				{
					pb1.dologuIU(user, g, idurzadzenia , "jest_zam_wg_daty:" + war1[0]);
					
					
					// Any non-empty zam_id is returned as it is; callers can tell "!pusta!" apart
					// because it cannot be an ID.
					if (!war1[0].Equals(""))
					{
						return war1[0];
					}
					else
					{
						return "!pusta!";
					}
				}
				catch (System.Exception ex)
				{
					pb1.dologuBłądIU(user, g, idurzadzenia , "Błąd:jest_zam_wg_daty:" + ex.ToString());
					return "!pusta!";
				}
			}
			catch (System.Exception ex)
			{
				pb1.dologuBłądIU(user, g, idurzadzenia , "Błąd:jest_zam_wg_daty:" + ex.ToString());
				return "!pusta!";
			}
		}
		[WebMethod]
		public string jest_zam(
			string user,
			string g,
			string idurzadzenia,
			string Sklep_skr,
			string GrupaProd,
			string Status,
			string dniZam,
			string rodzajzam,
			string ZRODLO_IMPORTU)
		{

			
			if (!pb1.IsTokenOkIU(user, g, idurzadzenia , "jest_zam"))
			{
				return "Błąd";
			}
			
			try
			{
				int dni = 0;
				// The offset applies to both ends of the zmr.Dat condition, so only orders dated
				// exactly today plus dniZam count.
				dni = zmr.varlong(dniZam);
				
				pb1.dologuIU(user, g, idurzadzenia, "jest_zam:" + Sklep_skr);
				
				string war = zms.SYS_WAR_grpr(user, g, idurzadzenia , "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
				
				war += zms.SYS_WAR_swia(user, g, idurzadzenia , "dz.czyswiateczne", zmr.ReplaceAmrykany(rodzajzam));
				
				string zap = string.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        ",
				                           zmr.ReplaceAmrykany(Sklep_skr),
				                           war,
				                           zmr.Dat(user, g, idurzadzenia , System.DateTime.Today.AddDays(dni), "Dz.data", System.DateTime.Today.AddDays(dni)),
				                           ""
				                          );

				string USZ2000_ST_prod_grpzalezGOtoweZmie = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp2000!");
				if (USZ2000_ST_prod_grpzalezGOtoweZmie.Equals("1"))
				{
					zap = zap + " and ZRODLO_IMPORTU='"+ zmr.ReplaceAmrykany(ZRODLO_IMPORTU) + "'";
				}
				
				
				string[] pola = new string[]{"zam_id"};
				string[] war1 = pb1.SQL_Select(user, g, idurzadzenia , zap, pola);
				try
				{
					pb1.dologuIU(user, g, idurzadzenia , "jest_zam:" + war1[0]);
					if (!war1[0].Equals(""))
					{
						return war1[0];
					}
					else
					{
						return "!pusta!";
					}
				}
				catch (System.Exception ex)
				{
					pb1.dologuBłądIU(user, g, idurzadzenia , "Błąd:jest_zam:" + ex.ToString());
					return "!pusta!";
				}
			}
			catch (System.Exception ex)
			{
				pb1.dologuBłądIU(user, g, idurzadzenia , "Błąd:jest_zam:" + ex.ToString());
				return "!pusta!";
			}
		}

		[WebMethod]
		public string mk_Dodaj_zam(
			string user,
			string g,
			string idurzadzenia,
			string Sklep_skr,
			string GrupaProd,
			string Status,
			string dniZam,
			string rodzajzam,
			string ZRODLO_IMPORTU)
		{		
			// kier_id stays empty until the driver lookup below, and an empty value is later
			// written as driver "0".
			string kier_id = "";
			if (!pb1.IsTokenOkIU(user, g, idurzadzenia , "mk_Dodaj_zam"))
			{
				return "Błąd";
			}

			// Steps run in a fixed order: look for an existing order for that day, read the
			// driver, insert the order, read back its ID, then insert the driver row. Returning
			// early at the first step keeps a repeated call from creating a second order.
			try
			{
				int dni = 0;
				dni = zmr.varlong(dniZam);
				
				pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + Sklep_skr);
				
				string war = zms.SYS_WAR_grpr(user, g, idurzadzenia , "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
				
				war += zms.SYS_WAR_swia(user, g, idurzadzenia , "dz.czyswiateczne", zmr.ReplaceAmrykany(rodzajzam));
				
				// The holiday flag written into the new order comes from zms.SYS_RodZamID, while
				// the existence check uses the condition from SYS_WAR_swia; both are built from
				// rodzajzam.
				string  sz_rodzam = zms.SYS_RodZamID(user, g, idurzadzenia, zmr.ReplaceAmrykany(rodzajzam));
				
				string zap = string.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        ",
				                           zmr.ReplaceAmrykany(Sklep_skr),
				                           war,
				                           zmr.Dat(user, g, idurzadzenia , System.DateTime.Today.AddDays(dni), "Dz.data", System.DateTime.Today.AddDays(dni)),
				                           ""
				                          );
				
				string USZ2000_ST_prod_grpzalezGOtoweZmie = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp2000!");
				if (USZ2000_ST_prod_grpzalezGOtoweZmie.Equals("1"))
				{
					zap = zap + " and ZRODLO_IMPORTU='"+ zmr.ReplaceAmrykany(ZRODLO_IMPORTU) + "'";
				}
				
				
				string[] pola = new string[]{"zam_id"};
				string[] war1 = pb1.SQL_Select(user, g, idurzadzenia , zap, pola);
				try
				{
					pb1.dologuIU(user, g, idurzadzenia , "jest już dokument:" + war1[0]);
					// When an order already exists its ID is returned at once; when the lookup
					// throws, the error is logged and creation goes ahead.
					if (!war1[0].Equals(""))
					{
						return war1[0];
					}
				}
				catch (System.Exception ex)
				{
					pb1.dologuBłądIU(user, g, idurzadzenia , "Błąd odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
				}
				
				
				// kier_id is still empty here, so the driver lookup runs on each call that gets
				// past the existing-order check.
				if (kier_id.Equals(""))
				{
					// Takes the counterparty's first driver from kontrahenci_kierowcy that has an
					// empty SZABLON and wyjazd 0, narrowed by the same conditions as the existence
					// check.
					string zapk = string.Format(@"SELECT top 1 kier_id1 
                                    FROM kontrahenci_kierowcy as dz  
                                    where dz.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                    and dz.SZABLON=''
                                    and dz.wyjazd=0
                                    {1}
                                    "
				                        ,
				                        zmr.ReplaceAmrykany(Sklep_skr),
				                        war);

					string[] pola2 = new string[]{"kier_id1"};
					string[] war4 = pb1.SQL_Select(user, g, idurzadzenia, zapk, pola2);
					try
					{

						pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + kier_id);
						// When no driver row exists, war4[0] can throw; the catch only logs, so
						// kier_id stays empty and becomes "0" further on.
						kier_id = war4[0];

					}
					catch (System.Exception ex)
					{
						pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
					}
				}

				
				string zapb="";
				zapb = "";
				// The order date is the server's current date and time plus dni days, so with
				// dniZam "0" it is the moment of insertion. STATUS_ID is always 1. ID_GRPROD is
				// looked up by Grupa_w_Zam and falls back to 0. tryb is 3 when the counterparty
				// has DOKRODZ_ID 4 and 1 otherwise. The Status argument {1} does not appear in the
				// text.
				zapb = string.Format(@"
                                Insert into [dok_zam](data,KONH_ID,STATUS_ID,[ID_GRPROD],czyswiateczne,ZRODLO_IMPORTU,tryb) 
                                Values(
                                DATEADD(day, {2}, getdate())
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{3}'),0)
                                ,{4}
                                ,{5}
                                ,isnull((select top 1 3 FROM kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot= '{0}' and DOKRODZ_ID=4),1)
                                )",
				                     zmr.ReplaceAmrykany(Sklep_skr),
				                     zmr.ReplaceAmrykany(Status),
				                     dni,
				                     zmr.ReplaceAmrykany(GrupaProd),
				                     sz_rodzam,
				                     "'"+zmr.ReplaceAmrykany(ZRODLO_IMPORTU)+"'"
				                    );

				string zap_wynik1 = pb1.WykonajIIN_pusta(user, g, idurzadzenia, zapb);
				// pb1.WykonajIIN_pusta reports success with "wykonano"; any other answer is passed
				// straight back to the client as the result.
				if (zap_wynik1.Equals("wykonano"))
				{
					// The new order's ID is found again by import source, counterparty and the
					// same conditions, taking the highest ZAM_ID. This relies on the newly
					// inserted row having the largest ID among those matches.
					string zap2 = string.Format(@"SELECT top 1 ZAM_ID FROM DOK_ZAM as dz where ZRODLO_IMPORTU='{0}' and dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{1}'),0)", zmr.ReplaceAmrykany(ZRODLO_IMPORTU), zmr.ReplaceAmrykany(Sklep_skr));
					zap2 = zap2 + war;
					zap2 = zap2 + string.Format(@"order by ZAM_ID desc"
					                           );

					string[] pola2 = new string[]{"ZAM_ID"};
					string[] war4 = pb1.SQL_Select(user, g, idurzadzenia , zap2, pola2);
					try
					{
						string zam_id = war4[0];
						pb1.dologuIU(user, g, idurzadzenia , "mk_Dodaj_zam:" + zam_id);



						if(kier_id.Equals("")){kier_id = "0";}
						string VWYJAZDA_NrKierowcy_nowywdtAC = zmr.ReplaceAmrykany(kier_id);
						zapb = "";
						// The chosen driver is written to all eight kier_id columns of a single
						// dok_zam_kierowcy row with wyjazd 0.
						zapb = string.Format(@"
                                        Insert into [dok_zam_kierowcy](zam_id,wyjazd,kier_id1,kier_id2,kier_id3,kier_id4,kier_id5,kier_id6,kier_id7,kier_id8) 
                                        Values(
                                        {0}
                                        ,0
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        )",
						                     zam_id,
						                     VWYJAZDA_NrKierowcy_nowywdtAC
						                    );
						string wynik2 = pb1.WykonajIIN_pusta(user, g, idurzadzenia, zapb);
						// If this second insert fails, its answer is returned instead of zam_id,
						// although the dok_zam row has already been inserted.
						if (wynik2.Equals("wykonano") == false) return wynik2;



						return zam_id;
					}
					catch (System.Exception ex)
					{
						pb1.dologuBłądIU(user, g, idurzadzenia , "mk_Dodaj_zam:Błąd odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
						return "Błąd";
					}
				}
				else
				{
					return zap_wynik1;
				}
			}
			catch (System.Exception ex)
			{
				pb1.dologuBłądIU(user, g, idurzadzenia , "Błąd:mk_Dodaj_zam:" + ex.ToString());
				return "Błąd";
			}
		}
		
		[WebMethod]
		public string mk_Dodaj_zam_sw(
			string user,
			string g,
			string idurzadzenia,
			string Sklep_skr,
			string GrupaProd,
			string Status,
			string dzienYYYYMMDD,
			string czyswiateczne,
			string ZRODLO_IMPORTU)
		{

			
			if (!pb1.IsTokenOkIU(user, g, idurzadzenia , "mk_Dodaj_zam_sw"))
			{
				return "Błąd";
			}
			
			try
			{
				pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + Sklep_skr);
				pb1.dologuIU(user, g, idurzadzenia , "mk_Dodaj_zam:dzienYYYYMMDD:" + dzienYYYYMMDD);
				System.DateTime dzienY = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
				
				string war = zms.SYS_WAR_grpr(user, g, idurzadzenia , "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
				
				
				// Unlike mk_Dodaj_zam, the holiday flag is compared directly with the integer from
				// LiczbaCalkowitaSql instead of a condition from zms.SYS_WAR_swia.
				string zap = string.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT ='{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne={3}
                        ",
				                           zmr.ReplaceAmrykany(Sklep_skr),
				                           war,
				                           zmr.Dat(user, g, idurzadzenia , dzienY.Date, "Dz.data", dzienY.Date),
				                           LiczbaCalkowitaSql(czyswiateczne)
				                          );
				string USZ2000_ST_prod_grpzalezGOtoweZmie = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp2000!");
				if (USZ2000_ST_prod_grpzalezGOtoweZmie.Equals("1"))
				{
					zap = zap + " and ZRODLO_IMPORTU='"+ zmr.ReplaceAmrykany(ZRODLO_IMPORTU) + "'";
				}

				string[] pola = new string[]{"zam_id"};
				string[] war1 = pb1.SQL_Select(user, g, idurzadzenia , zap, pola);
				try
				{
					pb1.dologuIU(user, g, idurzadzenia , "jest już dokument:" + war1[0]);
					if (!war1[0].Equals(""))
					{
						return war1[0];
					}
				}
				catch (System.Exception ex)
				{
					pb1.dologuBłądIU(user, g, idurzadzenia , "Błąd odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
				}
				
				string zapb="";
				zapb = "";              
				// The order date is the parsed client day written as a quoted literal, not an
				// offset from getdate(). No driver row is inserted by this variant.
				zapb = string.Format(@"
                                Insert into [dok_zam](data,KONH_ID,STATUS_ID,[ID_GRPROD],czyswiateczne,ZRODLO_IMPORTU,tryb) 
                                Values(
                                '{2}'
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{3}'),0)
                                ,{4}
                                ,{5}
                                ,isnull((select top 1 3 FROM kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot= '{0}' and DOKRODZ_ID=4),1)
                                )",
				                     zmr.ReplaceAmrykany(Sklep_skr),
				                     zmr.ReplaceAmrykany(Status),
				                     dzienY.ToString("yyyy-MM-dd HH:mm:ss"),
				                     zmr.ReplaceAmrykany(GrupaProd),
				                     LiczbaCalkowitaSql(czyswiateczne),
				                     "'"+zmr.ReplaceAmrykany(ZRODLO_IMPORTU)+"'"
				                    );

				string zap_wynik1 = pb1.WykonajIIN_pusta(user, g, idurzadzenia, zapb);
				if (zap_wynik1.Equals("wykonano"))
				{
					string zap2 = string.Format(@"SELECT top 1 ZAM_ID FROM DOK_ZAM as dz where  ZRODLO_IMPORTU='{0}' and dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{1}'),0)", zmr.ReplaceAmrykany(ZRODLO_IMPORTU), zmr.ReplaceAmrykany(Sklep_skr));
					zap2 = zap2 + war;
					zap2 = zap2 + string.Format(@"order by ZAM_ID desc"
					                           );

					string[] pola2 = new string[]{"ZAM_ID"};
					string[] war4 = pb1.SQL_Select(user, g, idurzadzenia , zap2, pola2);
					try
					{
						string zam_id = war4[0];
						pb1.dologuIU(user, g, idurzadzenia , "mk_Dodaj_zam_sq:" + zam_id);
						// An empty read-back is reported as "!pusta!" so the client never receives
						// an empty string as an order ID.
						if (zam_id.Equals(""))
						{
							zam_id = "!pusta!";
						}
						return zam_id;
					}
					catch (System.Exception ex)
					{
						pb1.dologuBłądIU(user, g, idurzadzenia , "Błąd odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
						return "Błąd";
					}
				}
				else
				{
					return zap_wynik1;
				}
			}
			catch (System.Exception ex)
			{
				pb1.dologuBłądIU(user, g, idurzadzenia , "Błąd:mk_Dodaj_zam_sw:" + ex.ToString());
				return "Błąd";
			}
		}
	}
}
