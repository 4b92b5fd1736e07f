/*
 * Applies a staged update during construction. Every file under the "update" folder in
 * LocalPath.localFolder is copied into the parent of LocalPath.locationFolder, keeping its
 * relative subfolders and overwriting existing files. All of this runs synchronously in the
 * constructor, and each step appends a Log entry to logs. After copying, the staging folder is
 * deleted, a program in that parent folder is started, and the process exits. If the staging
 * folder is missing or a step throws, a message is logged and the process keeps running.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using DynamicData.Binding;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ZenveNo.Views;

namespace ZenveNo.ViewModels
{
    public class MainWindowViewModel
    {
        public MainWindow window { get; }
        /// <summary>
        /// Entries are only ever appended, in the order the steps run.
        /// </summary>
        public ObservableCollectionExtended<Log> logs { get; set; } = new ObservableCollectionExtended<Log>();

        public MainWindowViewModel()
        {
            // Blocks the constructing thread for one second before any file work starts.
            Task.Delay(1000).Wait();
            logs.Add(new Log("Files copy..."));

            try
            {
                var dir2copy = new DirectoryInfo(Path.Combine(LocalPath.localFolder, "update"));
                if (dir2copy.Exists)
                {
                    //copy all files
                    var files = dir2copy.GetFiles("", SearchOption.AllDirectories);
                    foreach (var file in files)
                    {
                        // Produces the file's path segments relative to the staging folder; for
                        // update/a/b/f.txt this gives ["a", "b", "f.txt"].
                        var path = file.FullName.Replace(Path.Combine(LocalPath.localFolder, "update") + Path.DirectorySeparatorChar, "").Split(Path.DirectorySeparatorChar);

                        var pathtocreate = "";
                        // A single segment means the file sits at the staging root, so no
                        // subfolder has to be created.
                        if (path.Length > 1)
                        {
                            // Builds the folder path one segment at a time, creating "a" and then
                            // "a/b" in the target. The last segment is skipped because it is the
                            // file name.
                            for (int i = 0; i < path.Length - 1; i++)
                            {
                                pathtocreate = Path.Combine(pathtocreate, path[i]);
                                Directory.CreateDirectory(Path.GetFullPath(Path.Combine(LocalPath.locationFolder, "..", pathtocreate)));
                            }
                        }

                        // The target is the parent of locationFolder plus the same relative path.
                        // Passing true overwrites files that already exist there.
                        file.CopyTo(Path.Combine(Path.GetFullPath(Path.Combine(LocalPath.locationFolder, "..")), file.FullName.Replace(Path.Combine(LocalPath.localFolder, "update") + Path.DirectorySeparatorChar, "")), true);
                    }
                    logs.Add(new Log("Done!"));

                    logs.Add(new Log("Delete temporary files..."));
                    try
                    {
                        // Runs only after every file has been copied. If the delete fails, the
                        // error is logged and the program is still launched.
                        dir2copy.Delete(true);
                        logs.Add(new Log("Done!"));
                    }
                    catch
                    {
                        logs.Add(new Log("Error delete temporary files..."));
                    }
                    //run the app
                    try
                    {
                        // Starts DrasavoBot if either file name exists, and otherwise falls back
                        // to ZenveNo. Only the name for the current OS is launched.
                        if (File.Exists(Path.GetFullPath(Path.Combine(LocalPath.locationFolder, "..", "DrasavoBot.exe"))) || File.Exists(Path.GetFullPath(Path.Combine(LocalPath.locationFolder, "..", "DrasavoBot"))))
                        {
                            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                            {
                                Process.Start(Path.GetFullPath(Path.Combine(LocalPath.locationFolder, "..", "DrasavoBot.exe")));
                            }
                            else
                            {
                                Process.Start(Path.GetFullPath(Path.Combine(LocalPath.locationFolder, "..", "DrasavoBot")));
                            }
                        }
                        else
                        {
                            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                            {
                                Process.Start(Path.GetFullPath(Path.Combine(LocalPath.locationFolder, "..", "ZenveNo.exe")));
                            }
                            else
                            {
                                Process.Start(Path.GetFullPath(Path.Combine(LocalPath.locationFolder, "..", "ZenveNo")));
                            }
                        }

                        // Reached only if Process.Start did not throw. The process waits three
                        // seconds and then ends with exit code 0.
                        Task.Delay(3000).Wait();
                        Environment.Exit(0);
                    }
                    catch (Exception ex)
                    {
                        // The process does not exit on this path, so this message stays in logs.
                        logs.Add(new Log("The update program cannot find the programm to run after the update.\nPlease download it again from the official website.\n\nWe apologize for the inconvenience\n\nError: "+ex.Message));
                    }


                }
                else
                {
                    logs.Add(new Log("No update files found, run programm and try to download the update again..."));
                }

            }
            catch (Exception ex)
            {
                // Catches failures from listing, creating folders or copying. Deletion and launch
                // have their own handlers.
                logs.Add(new Log("Error during the update, run the Updater.exe from Administrator or copy files from 'update' folder manually!\n\nError: "+ex.Message));
            }
        }
    }
}
