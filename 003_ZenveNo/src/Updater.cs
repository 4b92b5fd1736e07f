using System;
using System.Reflection;
using System.Threading.Tasks;
using ReactiveUI;

namespace ZenveNo
{
    /// <summary>
    /// The program's version and its updates from the vendor. The static updater instance is what
    /// the main screen binds.
    /// </summary>
    public class Updater : ReactiveObject
    {
        public static string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        public static string app_domain = "https://bot-vendor.example/";
        public static Updater updater = new Updater();

        public static async Task Check() => throw new NotImplementedException("Updates: checking, downloading and applying them");

        public static async Task CheckUpdate() => throw new NotImplementedException("Updates: checking, downloading and applying them");

        public static async Task Update() => throw new NotImplementedException("Updates: checking, downloading and applying them");
    }
}
