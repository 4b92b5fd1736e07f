using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ZenveNo.Tests
{
    /// <summary>
    /// A sale's trade end to end against the stand-ins: the seller's trade socket asks for the offer,
    /// the seller creates and confirms it by its offer id, the buyer's socket accepts it, and the
    /// item moves between the Steam inventories.
    /// </summary>
    public class TradeTests
    {
        const string AK = "AK-47 | Redline (Field-Tested)";

        static async Task<string[]> AkAssets(string steamid)
        {
            using var client = new HttpClient();
            var inventory = JObject.Parse(await client.GetStringAsync("https://steamcommunity.com/inventory/" + steamid + "/730/2?l=russian&count=2000"));
            var ak = inventory["descriptions"].Where(x => (string)x["market_hash_name"] == AK).Select(x => (string)x["classid"]).ToHashSet();
            return inventory["assets"].Select(x => (string)x["assetid"]).Where(ak.Contains).ToArray();
        }

        [AvaloniaFact]
        public async Task SoldItemIsSentConfirmedAcceptedAndMoved()
        {
            var window = TestData.Start();
            var alice = await TestData.Add(window, TestData.alice);
            var bob = await TestData.Add(window, TestData.bob);
            await Task.Run(() => { alice.GetDrasavoApi(false); bob.GetDrasavoApi(false); });
            var (seller, buyer, asset) = (alice, bob, "1001");
            seller.auto_accept = true;
            TestData.RunUntil(() => seller.SendsLog.Any(x => x.message.Contains("WebSocket connected")));

            await TestData.List(seller.drasavo_api, long.Parse(asset), 14200);
            await Task.Run(seller.RefreshSales);
            TestData.RunUntil(() => seller.Sales_All.Count == 1);
            var sale = seller.Sales_All.Single();
            buyer.check_purchase = true;
            Assert.True(await Task.Run(() => buyer.AddPurchase("Redline", 15, 1)));

            TestData.RunUntil(() => buyer.AcceptsLog.Any(x => x.message.Contains("was accepted")), 60);
            Assert.Contains(seller.SendsLog, x => x.message.Contains("successfully created"));
            Assert.Contains(seller.SendsLog, x => x.message.Contains("Accept 1 trade(s)"));
            Assert.Contains(asset, await AkAssets(buyer.steamid));
            Assert.DoesNotContain(asset, await AkAssets(seller.steamid));
            // The seller's sales socket counts the sale among the seller's own, though the buyer is the selected account.
            Assert.Same(buyer, sSetting.SelectedAccount.Account);
            Assert.Contains(sale, SendCountControl.filter_send_l30m);

            // The sale shows in the seller's history once its trade is done.
            await Task.Run(seller.GetHistory);
            TestData.RunUntil(() => seller.HistoryTrades.Count == 1);
            Assert.Equal("Success", seller.HistoryTrades[0].status);
            Assert.Equal(AK, seller.HistoryTrades[0].name);
        }
    }
}
