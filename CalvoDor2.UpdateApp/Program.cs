/*
 * A console updater that first waits until no PowerPoint process is running. It then copies the
 * files staged in the roaming app-data updater folder, subfolders included, over the folder this
 * executable was loaded from, and exits with code 0 on success or 1 on any copy failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace CalvoDor2.UpdateApp
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // Copying starts only once no PowerPoint process is left; the wait has no time
                // limit.
                WaitForPptToClose();
                // Get the install location
                string installFolderLocation = GetInstallFolderLocation();
                // Returning here ends the process with exit code 0, and nothing is copied.
                if (installFolderLocation == null)
                    return; // No install found                
                // If this folder does not exist, CopyDirectory copies nothing and the run still
                // prints Finished.
                string updaterFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Fendelix CalvoDor\\Updater\\Fendelix CalvoDor 2");
                
                Console.WriteLine("Working dir: " + updaterFolder + "\nInstall Path: " + installFolderLocation);
                Console.WriteLine("Updating files");
                try
                {
                    // Existing files in the target are overwritten because overWriteFiles defaults
                    // to true.
                    CopyDirectory(new DirectoryInfo(updaterFolder), new DirectoryInfo(installFolderLocation));
                } 
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                    // Exit ends the process at once, so the outer catch and Exit(0) are never
                    // reached after this.
                    Environment.Exit(1);
                }
                Console.WriteLine("Finished");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                Environment.Exit(1);
            }
            Environment.Exit(0);
        }


        private static void WaitForPptToClose()
        {
            Console.WriteLine("Waiting for PPT");
            bool keepChecking = true;
            while (keepChecking)
            {
                var processlist = Process.GetProcesses();
                bool found = false;
                foreach (var process in processlist)
                {
                    try
                    {
                        // Upper-casing makes the match case-insensitive, and Contains means any
                        // name that includes POWERPNT keeps the wait going.
                        if (process.ProcessName.ToUpper().Contains("POWERPNT"))
                        {
                            found = true;
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // The process exited while the list was read.
                    }
                }
                if (!found)
                {
                    keepChecking = false;
                }
                if (keepChecking)
                {
                    // The process list is read again every 200 ms until a pass finds no match.
                    Thread.Sleep(200);
                }
            }
            Console.WriteLine("PPT Closed");
        }

        /// <summary>
        /// An absent source copies nothing; a missing target folder is created before anything is
        /// copied into it.
        /// </summary>
        public static void CopyDirectory(DirectoryInfo source, DirectoryInfo target, bool overWriteFiles = true)
        {
            if (!source.Exists)
            {
                return;
            }

            if (!target.Exists)
            {
                target.Create();
            }

            // Subfolders are copied in parallel before the files. The recursive call passes no
            // overWriteFiles, so subfolders take the default of true.
            Parallel.ForEach(source.GetDirectories(), sourceChildDirectory => {
                try
                {
                    Console.WriteLine("Source Dir: " + sourceChildDirectory.FullName + ", Target Dir: " + target.FullName);
                    CopyDirectory(sourceChildDirectory, new DirectoryInfo(Path.Combine(target.FullName, sourceChildDirectory.Name)));
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                    // Rethrowing lets Parallel.ForEach gather the failure into an
                    // AggregateException, which reaches Main's catch and exit code 1.
                    throw;
                }
            });

            Parallel.ForEach(source.GetFiles(), sourceFile => {
                // The comparison is ordinal and case-sensitive, so only this exact name of the
                // updater's executable is skipped.
                if (!sourceFile.Name.Equals("CalvoDor2.UpdateApp.exe"))
                {
                    try
                    {
                        Console.WriteLine("Source File: " + sourceFile.FullName + ", Target File: " + target.FullName);
                        sourceFile.CopyTo(Path.Combine(target.FullName, sourceFile.Name), overWriteFiles);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());
                        throw;
                    }
                }
            });
        }

        /// <summary>
        /// Takes the folder of the executing assembly's code base, so the update lands beside the
        /// updater itself; any failure gives null.
        /// </summary>
        public static string GetInstallFolderLocation()
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                return Path.GetDirectoryName(new Uri(assembly.CodeBase).LocalPath);
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}
