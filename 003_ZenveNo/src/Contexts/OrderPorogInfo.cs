using System.ComponentModel.DataAnnotations;
using ReactiveUI;

namespace ZenveNo.Contexts
{
    /// <summary>
    /// A purchase order's limits (table Orders): the highest price to pay and the name of the
    /// trade link the items go to.
    /// </summary>
    public class OrderPorogInfo : ReactiveObject
    {
        [Key]
        public string id { get; set; }
        public string name { get; set; }
        public string steamid { get; set; }

        double _max_price;
        public double max_price
        {
            get { return _max_price; }
            set { this.RaiseAndSetIfChanged(ref _max_price, value); }
        }

        string _trade_link_name;
        public string trade_link_name
        {
            get { return _trade_link_name; }
            set { this.RaiseAndSetIfChanged(ref _trade_link_name, value); }
        }
    }
}
