/*
 * Supplies the running assembly's directory and a per-user DrasavoBot data folder whose parent
 * folder depends on the operating system.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ZenveNo
{
    public static class LocalPath
    {
        public static readonly string locationFolder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

        public static string localFolder
        {
            get
            {
                // On macOS the folder sits under Documents; on any other platform it sits under
                // local application data.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "DrasavoBot");
                }

                else return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DrasavoBot");
            }
        }
    }
}
