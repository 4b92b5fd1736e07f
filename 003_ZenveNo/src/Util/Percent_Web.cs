namespace ZenveNo.Util {
    /// <summary>
    /// The vendor's answer to a transfer report.
    /// </summary>
    public class Percent_Web {
        public bool success { get; set; }
    }
}
