namespace welrotix
{
    // A product's stock, as the warehouse-stock web methods return it.
    public class Product
    {
        public string Quantity { get; set; }
        public string Sign { get; set; }
    }
}
