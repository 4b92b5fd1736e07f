using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ReactiveUI;

namespace ZenveNo.Contexts
{
    /// <summary>
    /// An account's price limits for one item (table Sales), keyed steamid + "_" + name. The use
    /// flag and the sale counters live only in memory.
    /// </summary>
    public class SalePorogInfo : ReactiveObject
    {
        [Key]
        public string id { get; set; }
        public string name { get; set; }
        public string steamid { get; set; }

        double _min_price;
        public double min_price
        {
            get { return _min_price; }
            set { this.RaiseAndSetIfChanged(ref _min_price, value); Save(); }
        }

        double _max_price;
        public double max_price
        {
            get { return _max_price; }
            set { this.RaiseAndSetIfChanged(ref _max_price, value); Save(); }
        }

        [NotMapped]
        public bool use { get; set; }
        [NotMapped]
        public int my_send_count { get; set; }
        [NotMapped]
        public double porog { get; set; }

        /// <summary>A changed limit is written at once, as Purchase.count is.</summary>
        void Save()
        {
            using (var db = new DataBase())
            {
                db.Sales.Update(this);
                db.SaveChanges();
            }
        }

        public SalePorogInfo(string name, string steamid)
        {
            this.name = name;
            this.steamid = steamid;
            this.id = steamid + "_" + name;
        }
    }
}
