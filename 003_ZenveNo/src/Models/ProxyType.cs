namespace ZenveNo.Models
{
    /// <summary>
    /// An account's proxy kind: type_id is handed to the HTTP client factory and the guard session,
    /// type_name to the marketplace.
    /// </summary>
    public class ProxyType
    {
        public int type_id { get; set; }
        public string type_name { get; set; }

        public override string ToString() => type_name;
    }
}
