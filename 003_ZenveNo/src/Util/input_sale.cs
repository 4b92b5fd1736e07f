namespace ZenveNo.Util {
    /// <summary>
    /// The marketplace socket's item:sold message: the sold listing and its price in thousandths.
    /// </summary>
    public class input_sale {
        public class Item {
            public string id { get; set; }
            public double price { get; set; }
        }

        public Item item { get; set; }
    }
}
