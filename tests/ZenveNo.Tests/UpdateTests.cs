using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace ZenveNo.Tests
{
    /// <summary>Updates offered by the vendor stand-in (its default offer is 1.0.1.0; this build is 1.0.0.0).</summary>
    public class UpdateTests
    {
        static async Task Offer(string version)
        {
            using var client = new HttpClient();
            (await client.PostAsync("https://bot-vendor.example/stand-in/version?value=" + version, null)).EnsureSuccessStatusCode();
        }

        [Fact]
        public async Task NewerVersionIsOfferedSameVersionIsNot()
        {
            try
            {
                await Offer("1.0.1.0");
                await Updater.CheckUpdate();
                Assert.True(Updater.updater.available);
                Assert.Equal("1.0.1.0", Updater.updater.latest);

                await Offer(Updater.version);
                await Updater.Check();
                Assert.False(Updater.updater.available);
            }
            finally
            {
                await Offer("1.0.1.0");
            }
        }

        [Fact]
        public async Task UpdateUnpacksTheArchiveForTheUpdater()
        {
            var folder = Path.Combine(LocalPath.localFolder, "update");
            try
            {
                // No Updater program beside the test host: the archive is unpacked and the hand-over fails with a notice.
                await Updater.Update();
                Assert.Equal("1.0.1.0", File.ReadAllText(Path.Combine(folder, "version.txt")).Trim());
                Assert.True(File.Exists(Path.Combine(folder, "extras", "notes.txt")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
