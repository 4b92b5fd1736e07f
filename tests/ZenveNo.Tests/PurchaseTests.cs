/*
 * Checks that purchase orders fill from listings the marketplace announces over its websocket. Two
 * accounts are added and both get marketplace keys, and bob places orders by item name and by item
 * link. Alice then lists one item under bob's order price and one above it. The test checks that
 * only the cheaper one is bought and that the dearer one stays among alice's sales.
 */
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Xunit;

namespace ZenveNo.Tests
{
    /// <summary>Purchase orders against the marketplace stand-in: listings announced on the items websocket are bought within the order.</summary>
    public class PurchaseTests
    {
        [AvaloniaFact]
        public async Task OrderBuysAnnouncedListingsAtOrUnderItsPrice()
        {
            var window = TestData.Start();
            var alice = await TestData.Add(window, TestData.alice);
            var bob = await TestData.Add(window, TestData.bob);
            await Task.Run(() => { alice.GetDrasavoApi(false); bob.GetDrasavoApi(false); });
            bob.check_purchase = true;

            Assert.False(await Task.Run(() => bob.AddPurchase("No such item", 1, 1)));
            Assert.True(await Task.Run(() => bob.AddPurchase("Redline", 15, 2)));
            Assert.True(await Task.Run(() => bob.AddPurchase("https://drasavo.com/item/Asiimov", 30, 1)));
            var ak = bob.Purchases_All.Single(x => x.name.StartsWith("AK-47"));
            var awp = bob.Purchases_All.Single(x => x.name.StartsWith("AWP"));
            // Listings made before the socket is open would not be announced, so the test waits
            // for it first.
            TestData.RunUntil(() => sSetting.websocket?.State == WebSocket4Net.WebSocketState.Open);

            // The AK at 14.2 is within its order, the AWP at 41.5 is not.
            await TestData.List(alice.drasavo_api, 1001, 14200);
            // Prices are sent in thousandths, so 41500 is 41.5, which is above the 30 set on the
            // AWP order.
            await TestData.List(alice.drasavo_api, 1002, 41500);
            // count is what an order still has to buy, so the AK order for 2 drops to 1 after one
            // purchase.
            TestData.RunUntil(() => ak.count == 1);
            // The pause gives time for a wrong AWP purchase to happen, so the check below means
            // something.
            await Task.Delay(500);
            Assert.Equal(1, awp.count);
            await Task.Run(alice.RefreshSales);
            TestData.RunUntil(() => alice.Sales_All.Count == 1);
            Assert.StartsWith("AWP", alice.Sales_All.Single().name);
        }
    }
}
