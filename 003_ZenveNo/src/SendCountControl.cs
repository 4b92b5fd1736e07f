using System.Collections.Generic;
using ZenveNo.Contexts;

namespace ZenveNo
{
    /// <summary>
    /// The sales sold in the last 30 minutes, counted against each item's limit.
    /// </summary>
    public static class SendCountControl
    {
        public static List<Sale> filter_send_l30m = new List<Sale>();
    }
}
