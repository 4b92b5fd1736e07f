using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Xunit;

namespace ZenveNo.Tests
{
    /// <summary>
    /// An account's sales against the marketplace stand-in: listing, repricing by the sales timer
    /// against another seller, the limit rules, removal.
    /// </summary>
    public class SalesTests : IDisposable
    {
        const string AK = "AK-47 | Redline (Field-Tested)", AWP = "AWP | Asiimov (Battle-Scarred)";

        public SalesTests() => sSetting.setting.timeout_sales_timer = 300;

        public void Dispose() => sSetting.setting.timeout_sales_timer = 60000;

        [AvaloniaFact]
        public async Task ListRepriceAgainstAnotherSellerAndRemove()
        {
            var window = TestData.Start();
            // Bob sells from another program: his listing is a competitor's.
            var bob = await TestData.Add(window, TestData.bob);
            await Task.Run(() => bob.GetDrasavoApi(false));
            string bobKey = bob.drasavo_api;
            bob.RemoveFromList();
            var alice = await TestData.Add(window, TestData.alice);
            await Task.Run(() => alice.GetDrasavoApi(false));

            // Listed at the Steam prices of the stand-in's price server.
            await Task.Run(alice.ListItems);
            TestData.RunUntil(() => alice.Sales_All.Count == 2);
            var ak = alice.Sales_All.Single(x => x.name == AK);
            Assert.Equal(14.2, ak.price);

            await TestData.List(bobKey, 2001, 14200);
            ak.porog_info.min_price = 10;
            ak.porog_info.max_price = 20;
            alice.check_sales = true;
            await alice.SetStatus(Status.online);
            // One step under the cheaper seller (the step is capped at sales_step_max thousandths).
            TestData.RunUntil(() => ak.price == 14.19);
            alice.check_sales = false;

            await Task.Run(alice.RemoveSales);
            TestData.RunUntil(() => alice.Sales_All.Count == 0);
            await Task.Run(alice.RefreshSales);
            TestData.RunUntil(() => alice.Sales_All.Count == 0);
        }

        [AvaloniaFact]
        public async Task LimitRules()
        {
            var window = TestData.Start();
            var alice = await TestData.Add(window, TestData.alice);
            await Task.Run(() => alice.GetDrasavoApi(false));
            await Task.Run(alice.ListItems);
            TestData.RunUntil(() => alice.Sales_All.Count == 2);
            var ak = alice.Sales_All.Single(x => x.name == AK);
            var awp = alice.Sales_All.Single(x => x.name == AWP);

            // A max limit wins over a min limit; a min limit alone is used.
            awp.porog_info.min_price = 35;
            awp.porog_info.max_price = 40;
            ak.porog_info.min_price = 10;
            alice.check_sales = true;
            await Task.Run(alice.CheckAllItems_ForMaxPrice);
            alice.check_sales = false;
            TestData.RunUntil(() => awp.price == 40 && ak.price == 10);

            // Lowering compounds: 10 -> 9.9 -> 9.801.
            alice.LowerPrices(false);
            alice.LowerPrices(false);
            Assert.Equal(9.801, ak.porog_info.min_price, 9);

            // A limit with no listing behind it is removed, the others stay.
            var unused = alice.GetPorogInfo("No longer listed item");
            unused.min_price = 1;
            alice.RemoveDontUsePrices();
            Assert.DoesNotContain(alice.steamid + "_No longer listed item", sSetting.Sales.Keys);
            Assert.Contains(alice.steamid + "_" + AK, sSetting.Sales.Keys);
        }
    }
}
