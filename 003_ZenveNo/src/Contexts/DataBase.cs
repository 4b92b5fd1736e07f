/*
 * Defines data objects that raise ReactiveUI change notifications so bound views update when a
 * value changes: sale and purchase entries, a per-item price record and trade link entries.
 * Purchase writes itself to the database on every count assignment by opening its own DataBase
 * context. TradeLink rebuilds its trade offer address whenever partner or token is set. Members
 * marked NotMapped hold linked info objects or derived text that exist only in memory and are
 * never stored as columns.
 */
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Net.WebSockets;
using ZenveNo.Contexts;

namespace ZenveNo.Contexts
{
    /// <summary>
    /// Only price, price_info and porog_info raise change notifications; name and item_id are plain
    /// auto-properties, so bound views do not see later changes to them.
    /// </summary>
    public class Sale : ReactiveUI.ReactiveObject
    {
        public Sale()
        {
        }

        public string name { get; set; }
        public long item_id { get; set; }
        double _price;

        public double price
        {
            get { return _price; }
            set { this.RaiseAndSetIfChanged(ref _price, value); }
        }

        PriceInfo _price_info;
        /// <summary>
        /// NotMapped keeps this price record in memory only; no column is written for it.
        /// </summary>
        [NotMapped]
        public PriceInfo price_info
        {
            get { return _price_info; }
            set { this.RaiseAndSetIfChanged(ref _price_info, value); }
        }

        SalePorogInfo _porog_info;
        [NotMapped]
        public SalePorogInfo porog_info
        {
            get { return _porog_info; }
            set { this.RaiseAndSetIfChanged(ref _porog_info, value); }
        }
    }
    public class Purchase : ReactiveUI.ReactiveObject
    {
        /// <summary>
        /// Primary key; it is built once in the constructor from steamid and name.
        /// </summary>
        [Key]
        public string id { get; set; }

        public Purchase(string name, string steamid)
        {
            this.name = name;
            this.steamid = steamid;
            // For example, steamid "123" and name "AK" give the id "123_AK". Later changes to name
            // or steamid do not rebuild id.
            this.id = this.steamid + "_" + this.name;
        }

        public string name { get; set; }
        public string steamid { get; set; }
        int _count;
        public int count
        {
            get { return _count; }
            // Every assignment, even one that repeats the current value, opens a fresh DataBase
            // context, marks this object as modified with Update and saves it. The row with this
            // id must therefore already exist, and each set costs one database write.
            set 
            {
                this.RaiseAndSetIfChanged(ref _count, value);
                using (DataBase context = new DataBase())
                {
                    context.Purchases.Update(this);
                    context.SaveChanges();
                }
            }
        }
        PriceInfo _price_info;
        [NotMapped]
        public PriceInfo price_info
        {
            get { return _price_info; }
            set { this.RaiseAndSetIfChanged(ref _price_info, value); }
        }

        OrderPorogInfo _porog_info;
        [NotMapped]
        public OrderPorogInfo porog_info
        {
            get { return _porog_info; }
            set { this.RaiseAndSetIfChanged(ref _porog_info, value); }
        }
    }
    public class PriceInfo : ReactiveUI.ReactiveObject
    {
        /// <summary>
        /// The item name is the key, so a name has at most one price record.
        /// </summary>
        [Key]
        public string name { get; set; }
        public PriceInfo(string name)
        {
            this.name = name;
        }

        double _steam_price;
        public double steam_price
        {
            get { return _steam_price; }
            set { this.RaiseAndSetIfChanged(ref _steam_price, value); }
        }

        double _buff_price;
        public double buff_price
        {
            get { return _buff_price; }
            set { this.RaiseAndSetIfChanged(ref _buff_price, value); }
        }

        double _drasavo_price;
        public double drasavo_price
        {
            get { return _drasavo_price; }
            set { this.RaiseAndSetIfChanged(ref _drasavo_price, value); }
        }

        double _order_price;
        public double order_price
        {
            get { return _order_price; }
            set { this.RaiseAndSetIfChanged(ref _order_price, value); }
        }
    }
    public class TradeLink : ReactiveUI.ReactiveObject
    {
        /// <summary>
        /// Guid key; EF Core creates its value when a new TradeLink is added without one.
        /// </summary>
        [Key]
        public Guid id { get; set; }

        string _name;
        public string name
        {
            get { return _name; }
            set { this.RaiseAndSetIfChanged(ref _name, value); }
        }
        string _partner;
        public string partner
        {
            get { return _partner; }
            set 
            { 
                this.RaiseAndSetIfChanged(ref _partner, value);
                // The address is rebuilt from the current partner and token; a null token
                // concatenates as empty text, so partner "42" alone gives "...partner=42&token="
                // until the token is set.
                tradelink = @"https://steamcommunity.com/tradeoffer/new/?partner=" + partner + "&token=" + token;
            }
        }
        string _token;
        public string token
        {
            get { return _token; }
            set 
            {
                this.RaiseAndSetIfChanged(ref _token, value);
                tradelink = @"https://steamcommunity.com/tradeoffer/new/?partner=" + partner + "&token=" + token;
            }
        }

        /// <summary>
        /// Setting partner before token means tradelink is complete only after the token setter
        /// runs.
        /// </summary>
        public TradeLink(string name, string partner, string token)
        {
            this.name = name;
            this.partner = partner;
            this.token = token;
        }

        string _tradelink;

        /// <summary>
        /// Derived text, not stored; only the partner and token setters refill it.
        /// </summary>
        [NotMapped]
        public string tradelink
        {
            get { return _tradelink; }
            set { this.RaiseAndSetIfChanged(ref _tradelink, value); }
        }

        public override string ToString()
        {
            // For example, name "Main", partner "42" and token "ab" give "Main | partner=42 |
            // token=ab |".
            return name + " | partner=" + partner + " | token=" + token + " |";
        }
    }
}
