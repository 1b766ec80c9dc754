/*
 * A plain data holder with no logic. Every property, price cenaB and PLU included, is a string
 * with no parsing or checks, so numeric use needs a conversion such as Proste.vardecimal.
 */
namespace welrotix
{
    // A till's product, as POS_TowarpoKodzie returns it.
    public class POSTowar
    {
        public string Nazwa { get; set; }
        public string Nazwa_w_kasie { get; set; }
        public string STVAT_ID { get; set; }
        public string LiteraVAT { get; set; }
        public string grupa { get; set; }
        public string PLU { get; set; }
        public string jednostkaceny { get; set; }
        public string cenaB { get; set; }
        public string ean { get; set; }
    }
}
