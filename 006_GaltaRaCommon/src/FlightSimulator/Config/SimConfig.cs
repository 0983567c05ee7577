using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using GaltaRa.Utilities.FlightSimulator;

namespace GaltaRa.Common.FlightSimulator.Config
{
    /// <summary>
    /// The simulator's configuration that the program reads: its scenery folders.
    /// </summary>
    public class SimConfig
    {
        /// <summary>
        /// Active scenery folders, default scenery first.
        /// </summary>
        public List<SceneryArea> SceneryAreas { get; } = new List<SceneryArea>();

        /// <summary>
        /// Prepar3D: the active areas of its Scenery.CFG (paths relative to the install folder; add-on
        /// scenery lies outside its Scenery folder) and the scenery components of its add-on.xml
        /// packages. MSFS 2020: the packages of the Official and Community folders in
        /// simulatorPath, Community being add-on scenery.
        /// </summary>
        public static SimConfig Read(FSType fsType, string simulatorPath)
        {
            SimConfig config = new SimConfig();
            if (fsType == FSType.MSFS2020)
            {
                foreach (string package in Directory.GetDirectories(Path.Combine(simulatorPath, "Official")).SelectMany(Directory.GetDirectories))
                {
                    config.SceneryAreas.Add(new SceneryArea(package, false));
                }
                foreach (string package in Directory.GetDirectories(Path.Combine(simulatorPath, "Community")))
                {
                    config.SceneryAreas.Add(new SceneryArea(package, true));
                }
                return config;
            }

            string version = "Prepar3D v" + fsType.ToString().Substring(4);
            string defaultScenery = Path.GetFullPath(Path.Combine(simulatorPath, "Scenery"));
            string sceneryCfg = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Lockheed Martin", version, "Scenery.CFG");
            foreach (string area in Regex.Split(File.ReadAllText(sceneryCfg), @"^\s*\[", RegexOptions.Multiline).Where(n => n.StartsWith("Area.", System.StringComparison.OrdinalIgnoreCase)))
            {
                Match local = Regex.Match(area, @"^\s*Local\s*=\s*(.+?)\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                if (local.Success && !Regex.IsMatch(area, @"^\s*Active\s*=\s*FALSE", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    string path = Path.GetFullPath(Path.Combine(simulatorPath, local.Groups[1].Value));
                    config.SceneryAreas.Add(new SceneryArea(path, !path.StartsWith(defaultScenery, System.StringComparison.OrdinalIgnoreCase)));
                }
            }

            string addons = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), version + " Add-ons");
            foreach (string addon in Directory.Exists(addons) ? Directory.GetFiles(addons, "add-on.xml", SearchOption.AllDirectories) : new string[0])
            {
                foreach (XElement component in XDocument.Load(addon).Descendants("AddOn.Component").Where(n => (string)n.Element("Category") == "Scenery"))
                {
                    config.SceneryAreas.Add(new SceneryArea(Path.GetFullPath(Path.Combine(Path.GetDirectoryName(addon), (string)component.Element("Path"))), true));
                }
            }
            return config;
        }
    }
}
