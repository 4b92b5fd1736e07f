using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Flurl.Http;
using ReactiveUI;

namespace ZenveNo
{
    /// <summary>
    /// The program's version and its updates from the vendor. The static updater instance is what
    /// the main screen binds: whether a newer version is offered, and which.
    /// </summary>
    public class Updater : ReactiveObject
    {
        public static string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        public static string app_domain = "https://bot-vendor.example/";
        public static Updater updater = new Updater();

        /// <summary>The vendor's answer: the latest version.</summary>
        class Latest
        {
            public string version { get; set; }
        }

        bool _available;
        public bool available { get => _available; set => this.RaiseAndSetIfChanged(ref _available, value); }

        string _latest;
        public string latest { get => _latest; set => this.RaiseAndSetIfChanged(ref _latest, value); }

        /// <summary>Asks the vendor for the latest version and tells the user when it is newer.</summary>
        public static async Task Check()
        {
            await CheckUpdate();
            if (updater.available)
            {
                SystemTray.Notifi(string.Format(Translator.GetText("Version {0} is available, press Update"), updater.latest), true);
            }
        }

        /// <summary>The same check, quietly.</summary>
        public static async Task CheckUpdate()
        {
            try
            {
                var answer = await (app_domain + "updater/Version/").GetJsonAsync<Latest>();
                updater.latest = answer.version;
                updater.available = Version.Parse(answer.version) > Version.Parse(version);
            }
            catch (Exception ex)
            {
                Program.logger.Error(ex, "Updater.CheckUpdate");
            }
        }

        /// <summary>
        /// Unpacks the vendor's archive into &lt;data folder&gt;/update/ and hands over to the Updater
        /// program (the Updater/ subfolder of the program's folder), which copies it in and starts
        /// the program again. The settings are written first: ending the process closes no window.
        /// </summary>
        public static async Task Update()
        {
            try
            {
                var folder = Path.Combine(LocalPath.localFolder, "update");
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
                using (var archive = new ZipArchive(await (app_domain + "updater/Download/").GetStreamAsync()))
                {
                    archive.ExtractToDirectory(folder);
                }
                var updaterProgram = Path.Combine(LocalPath.locationFolder, "Updater", RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "Updater.exe" : "Updater");
                sSetting.SaveSetting();
                Process.Start(new ProcessStartInfo(updaterProgram) { WorkingDirectory = Path.GetDirectoryName(updaterProgram) });
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                Program.logger.Error(ex, "Updater.Update");
                SystemTray.Notifi(string.Format(Translator.GetText("Update error: {0}"), ex.Message));
            }
        }
    }
}
