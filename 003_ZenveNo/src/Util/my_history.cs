/*
 * Models the reply of the history request: success, msg and a Data block holding Trade and
 * Transaction lists. Newtonsoft fills write-only setters such as _price, _status and _giveAmount,
 * which turn raw values into display fields instead of keeping them. Each date setter also writes
 * a dd.MM.yyyy HH:mm text copy. A Trade also follows an attached PriceInfo and recomputes its two
 * percentage fields whenever that object raises PropertyChanged.
 */
using Newtonsoft.Json;
using ReactiveUI;
using System;
using ZenveNo.Contexts;

namespace ZenveNo.Util {
    public class my_history {
        public class Data {
            public System.Collections.Generic.List<Trade> trades { get; set; }
            public System.Collections.Generic.List<Transaction> transactions { get; set; }
        }

        public class Trade : ReactiveObject {
            [JsonIgnore]
            public double price { get; set; }

            /// <summary>
            /// This setter is write-only. The JSON price is an integer in thousandths, so 12345
            /// becomes 12.345 in price, and dividing by 1000.0 rather than 1000 keeps the fraction.
            /// </summary>
            [JsonProperty("price")]
            public long _price {
                set {
                    price = value / 1000.0;
                }
            }

            [JsonProperty("game")]
            public string game { get; set; }

            [JsonProperty("offerId")]
            public int offerId { get; set; }

            [JsonProperty("itemId")]
            public string itemId { get; set; }

            [JsonProperty("itemName")]
            public string itemName { get; set; }

            [JsonProperty("offeredYou")]
            public bool offeredYou { get; set; }

            [JsonProperty("deliverItems")]
            public string deliverItems { get; set; }

            [JsonProperty("receiveItems")]
            public string receiveItems { get; set; }

            /// <summary>
            /// Nothing in this class sets these four ignored strings, so they stay null unless
            /// other code assigns them.
            /// </summary>
            [JsonIgnore]
            public string yourItemIds { get; set; }

            [JsonIgnore]
            public string receiveItemsName { get; set; }

            [JsonIgnore]
            public string itemIds { get; set; }

            [JsonIgnore]
            public string deliverItemsI { get; set; }

            [JsonProperty("action")]
            public string action { get; set; }

            [JsonProperty("name")]
            public string name { get; set; }

            [JsonIgnore]
            public string status { get; set; }

            /// <summary>
            /// Maps the numeric status to a label: 1 Process, 2 Created, 4 Send, 5 Success, 6
            /// Refused, 9 Error api. Codes 3, 7 and 8, and any value not listed, leave status as it
            /// was, which is null on a newly deserialized trade.
            /// </summary>
            [JsonProperty("status")]
            public int _status {
                set {
                    switch (value) {
                        case 1:
                            status = "Process";
                            break;

                        case 2:
                            status = "Created";
                            break;

                        case 3:
                        case 7:
                        case 8:
                            break;

                        case 9:
                            status = "Error api";
                            break;

                        case 4:
                            status = "Send";
                            break;

                        case 5:
                            status = "Success";
                            break;

                        case 6:
                            status = "Refused";
                            break;
                    }
                }
            }

            [JsonIgnore]
            public string date_formated { get; set; }

            [JsonIgnore]
            private System.DateTimeOffset _date;

            /// <summary>
            /// RaiseAndSetIfChanged notifies only when the value differs, but date_formated is
            /// rewritten on every set and raises no notification of its own. The text uses the
            /// offset's own clock time with a 24-hour hour.
            /// </summary>
            [JsonProperty("date")]
            public System.DateTimeOffset date {
                get {
                    return _date;
                }
                set {
                    this.RaiseAndSetIfChanged(ref _date, value);
                    date_formated = date.ToString("dd.MM.yyyy HH:mm");
                }
            }

            private PriceInfo _price_info;
            public PriceInfo price_info {
                get {
                    return _price_info;
                }
                // Assigning price_info moves the subscription from the previous object to it and
                // computes the percentages at once. Assigning null leaves the previous percentages
                // in place.
                set {
                    // Detaching from the old PriceInfo first stops its later changes from
                    // recomputing this trade's percentages.
                    if (_price_info != null) _price_info.PropertyChanged -= Price_info_PropertyChanged;
                    this.RaiseAndSetIfChanged(ref _price_info, value);
                    if (price_info != null) {
                        this.price_info.PropertyChanged += Price_info_PropertyChanged;
                        // The handler is called directly with null arguments, which works because
                        // it reads neither sender nor e.
                        Price_info_PropertyChanged(null, null);
                    }
                }
            }

            private double _percent_steam;
            public double percent_steam {
                get {
                    return _percent_steam;
                }
                set {
                    this.RaiseAndSetIfChanged(ref _percent_steam, value);
                }
            }

            private double _percent_drasavo;
            public double percent_drasavo {
                get {
                    return _percent_drasavo;
                }
                set {
                    this.RaiseAndSetIfChanged(ref _percent_drasavo, value);
                }
            }
            /// <summary>
            /// Recomputes both percentages on any PriceInfo change, whichever property changed,
            /// using price as it is at that moment; changing price alone triggers nothing. A zero
            /// reference price gives 0 instead of a division by zero. For example, price 12.345
            /// against steam_price 15 gives 12.345 / 15 * 100 = 82.3.
            /// </summary>
            private void Price_info_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
                if (this.price_info.steam_price == 0) {
                    this.percent_steam = 0;
                }
                else {
                    // Math.Round to one decimal uses its default midpoint rule, which rounds exact
                    // halves to the even digit.
                    this.percent_steam = Math.Round((this.price / this.price_info.steam_price * 100), 1);
                }

                if (this.price_info.drasavo_price == 0) {
                    this.percent_drasavo = 0;
                }
                else {
                    this.percent_drasavo = Math.Round((this.price / this.price_info.drasavo_price * 100), 1);
                }
            }
        }

        /// <summary>
        /// Transaction follows the same pattern as Trade: give_amount in thousandths becomes
        /// giveAmount, so 2500 gives 2.5, and setting date also fills date_formated.
        /// </summary>
        public class Transaction : ReactiveObject {
            [JsonProperty("wallet")]
            public string wallet { get; set; }

            [JsonProperty("updatedAt")]
            public System.DateTime updatedAt { get; set; }

            [JsonProperty("type")]
            public string type { get; set; }

            [JsonProperty("status")]
            public string status { get; set; }

            [JsonIgnore]
            public double giveAmount { get; set; }

            [JsonProperty("give_amount")]
            public long _giveAmount {
                set {
                    giveAmount = value / 1000.0;
                }
            }

            [JsonProperty("direction")]
            public string direction { get; set; }

            [JsonIgnore]
            public string date_formated { get; set; }

            [JsonIgnore]
            private System.DateTimeOffset _date;

            [JsonProperty("date")]
            public System.DateTimeOffset date {
                get {
                    return _date;
                }
                set {
                    this.RaiseAndSetIfChanged(ref _date, value);
                    date_formated = date.ToString("dd.MM.yyyy HH:mm");
                }
            }
        }
        public bool success { get; set; }
        public Data data { get; set; }
        public string msg { get; set; }
    }
}
