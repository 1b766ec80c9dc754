namespace welrotix
{
    // A product's stock in one shop.
    public class SklepProdukt
    {
        public string SKlep { get; set; }
        public string Produkt { get; set; }
        public string Stan { get; set; }
    }
}
