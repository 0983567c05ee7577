/*
 * Finds installed simulators in two passes. Prepar3D v4 to v6 are looked up in the local machine
 * registry and kept only when their SetupPath folder exists; MSFS 2020 comes from a UserCfg.opt in
 * either of two user folders, whose InstalledPackagesPath entry gives the packages folder. Both
 * MSFS entries are added when both files exist.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GaltaRa.Utilities.FlightSimulator;
using Microsoft.Win32;

namespace GaltaRa.Common.FlightSimulator
{
    /// <summary>
    /// Finds the simulators installed on this Windows machine: Prepar3D from its registry keys,
    /// MSFS 2020 from the UserCfg.opt of its Microsoft Store or Steam edition.
    /// </summary>
    public static class InstalledFSVersions
    {
        /// <summary>
        /// Registry key per Prepar3D version, read for its SetupPath value.
        /// </summary>
        private static readonly Dictionary<FSType, string> Prepar3DKeys = new Dictionary<FSType, string>
        {
            { FSType.P3DV4, @"SOFTWARE\Lockheed Martin\Prepar3D v4" },
            { FSType.P3DV5, @"SOFTWARE\Lockheed Martin\Prepar3D v5" },
            { FSType.P3DV6, @"SOFTWARE\Lockheed Martin\Prepar3D v6" }
        };

        /// <summary>
        /// The simulators found; an empty list where none is (or on another system than Windows).
        /// </summary>
        public static List<InstalledFSVersion> Get()
        {
            List<InstalledFSVersion> installed = new List<InstalledFSVersion>();
            foreach (KeyValuePair<FSType, string> key in Prepar3DKeys)
            {
                string setupPath = readSetupPath(key.Value);
                // A registry entry naming a folder that is gone adds nothing.
                if (setupPath != null && Directory.Exists(setupPath))
                {
                    installed.Add(new InstalledFSVersion(key.Key, setupPath));
                }
            }

            string[] userCfgFolders =
            {
                Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), @"Packages\Microsoft.FlightSimulator_8wekyb3d8bbwe\LocalCache"),
                Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Microsoft Flight Simulator")
            };
            // The first folder is the Microsoft Store edition's, the second the Steam edition's.
            foreach (string folder in userCfgFolders.Where(n => File.Exists(Path.Combine(n, "UserCfg.opt"))))
            {
                // Takes the quoted text after InstalledPackagesPath; a file without that entry
                // adds no simulator.
                Match packages = Regex.Match(File.ReadAllText(Path.Combine(folder, "UserCfg.opt")), "InstalledPackagesPath\\s+\"([^\"]+)\"");
                if (packages.Success)
                {
                    installed.Add(new InstalledFSVersion(FSType.MSFS2020, folder, packages.Groups[1].Value));
                }
            }
            return installed;
        }

        private static string readSetupPath(string key)
        {
            // The 64-bit view is tried before the 32-bit one, so either installer's key is found.
            foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                try
                {
                    using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                    using (RegistryKey simulator = root.OpenSubKey(key))
                    {
                        // A missing key or a non-string value gives null, and the loop moves on to
                        // the next view.
                        string path = simulator?.GetValue("SetupPath") as string;
                        if (path != null)
                        {
                            return path;
                        }
                    }
                }
                catch
                {
                }
            }
            // Null when neither view has the value or both threw.
            return null;
        }
    }
}
