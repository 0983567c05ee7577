using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace GaltaRa.TrafficController.Classes.Cache
{
    /// <summary>
    /// Contact (ground) point of a sim object.
    /// </summary>
    [DataContract]
    public class ContactPointInfo
    {
        /// <summary>
        /// Gets or sets ground point longitudinal position from the center of the object.
        /// </summary>
        [DataMember]
        public float OffsetX { get; set; }

        /// <summary>
        /// Gets or sets ground point lateral position from the center of the object.
        /// </summary>
        [DataMember]
        public float OffsetY { get; set; }

        /// <summary>
        /// Gets or sets ground point vertical position from the center of the object.
        /// </summary>
        [DataMember]
        public float OffsetZ { get; set; }

        /// <summary>
        /// Gets or sets ground point type.
        /// </summary>
        [DataMember]
        public byte Type { get; set; }
    }

    /// <summary>
    /// Namespace "" serialises the list without a contract namespace. Renaming this class or its
    /// element type changes the serialised names.
    /// </summary>
    [CollectionDataContract(Namespace = "")]
    public class ContactPointInfoList : List<ContactPointInfo>
    {
        public ContactPointInfoList() : base() { }

        public ContactPointInfoList(IEnumerable<ContactPointInfo> items) : base(items)
        {
        }
    }

    /// <summary>
    /// DataMember names are the property names. Renaming a property means values already in the
    /// cache are read back as defaults.
    /// </summary>
    [DataContract]
    public class InteractionPointInfo
    {
        [DataMember]
        public byte ID { get; set; }
        [DataMember]
        public byte Type { get; set; }
        /// <summary>
        /// DataContractSerializer runs no initialisers, so a Designator missing from cached data
        /// comes back null, not "".
        /// </summary>
        [DataMember]
        public string Designator { get; set; } = "";
        [DataMember]
        public float OffsetX { get; set; }
        [DataMember]
        public float OffsetY { get; set; }
        [DataMember]
        public float OffsetZ { get; set; }
        [DataMember]
        public float Orientation { get; set; }
    }

    [CollectionDataContract(Namespace = "")]
    public class InteractionPointInfoList : List<InteractionPointInfo>
    {
        public InteractionPointInfoList() : base() { }

        public InteractionPointInfoList(IEnumerable<InteractionPointInfo> items) : base(items)
        {
        }
    }

    [DataContract]
    public class FltsimInfo
    {
        [DataMember]
        public string Title { get; set; } = "";
        /// <summary>
        /// No default is given, so this can be null, both when new and after deserialisation.
        /// </summary>
        [DataMember]
        public string[] ParkingTypes { get; set; }
    }

    [CollectionDataContract(Namespace = "")]
    public class FltsimInfoList : List<FltsimInfo>
    {
        public FltsimInfoList() : base() { }

        public FltsimInfoList(IEnumerable<FltsimInfo> items) : base(items)
        {
        }
    }

    /// <summary>
    /// Serialised cache record for one sim object: contact points, interaction points and its
    /// fltsim titles.
    /// </summary>
    [DataContract]
    public class SimObjectInfo
    {

        [DataMember]
        public string Path { get; set; }
        [DataMember]
        public DateTime LastChanged { get; set; }
        [DataMember]
        public short CRZSpeedKTS { get; set; }
        /// <summary>
        /// The spelling is also the serialised member name; correcting it breaks reading existing
        /// caches.
        /// </summary>
        [DataMember]
        public float StaticCGHeigt { get; set; }
        [DataMember]
        public ContactPointInfo NoseWheelContactPoint { get; set; }
        [DataMember]
        public ContactPointInfoList ContactPoints { get; set; }
        [DataMember]
        public InteractionPointInfoList InteractionPoints { get; set; }
        [DataMember]
        public FltsimInfoList Fltsims { get; set; }

        /// <summary>
        /// True when any fltsim has exactly this title. Fltsims must not be null, or ToList throws.
        /// The loop walks a copy, so changing Fltsims meanwhile does not break it.
        /// </summary>
        public bool Contains(string title)
        {
            foreach (FltsimInfo fltsim in Fltsims.ToList<FltsimInfo>())
            {
                // String == is ordinal and case-sensitive, and a null title matches only a null
                // Title.
                if (title == fltsim.Title)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the sim object of a folder from its aircraft.cfg or sim.cfg and its flight_model.cfg:
        /// the titles of the [fltsim.N] sections, the contact points ([contact_points] point.N = type,
        /// longitudinal, lateral, vertical, ...) and the interactive points ([interactive points]
        /// interactive_point.N = rate, longitudinal, lateral, vertical, type, two more, heading, ...;
        /// type 1 is a cargo door). Null when no fltsim section has a title.
        /// </summary>
        public static SimObjectInfo Read(string folder)
        {
            Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>();
            DateTime lastChanged = DateTime.MinValue;
            foreach (string file in new[] { "aircraft.cfg", "sim.cfg", "flight_model.cfg" }.Select(n => System.IO.Path.Combine(folder, n)).Where(File.Exists))
            {
                lastChanged = File.GetLastWriteTimeUtc(file) > lastChanged ? File.GetLastWriteTimeUtc(file) : lastChanged;
                Dictionary<string, string> section = null;
                foreach (string line in File.ReadAllLines(file).Select(n => n.Split(';')[0].Trim()))
                {
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        string name = line.Substring(1, line.Length - 2).Trim().ToLowerInvariant();
                        if (!sections.TryGetValue(name, out section))
                        {
                            section = new Dictionary<string, string>();
                            sections[name] = section;
                        }
                    }
                    else if (section != null && line.Contains("="))
                    {
                        section[line.Substring(0, line.IndexOf('=')).Trim().ToLowerInvariant()] = line.Substring(line.IndexOf('=') + 1).Trim();
                    }
                }
            }

            List<FltsimInfo> fltsims = sections.Where(n => n.Key.StartsWith("fltsim.") && n.Value.ContainsKey("title")).Select(n => new FltsimInfo() { Title = n.Value["title"].Trim('"') }).ToList();
            if (fltsims.Count == 0)
            {
                return null;
            }

            return new SimObjectInfo()
            {
                Path = folder,
                LastChanged = lastChanged,
                Fltsims = new FltsimInfoList(fltsims),
                ContactPoints = new ContactPointInfoList(numbered(sections, "contact_points", "point.").Select(n => new ContactPointInfo() { Type = (byte)n.Value[0], OffsetX = n.Value[1], OffsetY = n.Value[2], OffsetZ = n.Value[3] })),
                InteractionPoints = new InteractionPointInfoList(numbered(sections, "interactive points", "interactive_point.").Select(n => new InteractionPointInfo() { ID = (byte)n.Key, OffsetZ = n.Value[1], OffsetX = n.Value[2], OffsetY = n.Value[3], Type = (byte)n.Value[4], Orientation = n.Value[7] }))
            };
        }

        /// <summary>
        /// The entries prefix + N of a section by N, their comma-separated numbers (0 where there is
        /// none) filled up to eight.
        /// </summary>
        private static IEnumerable<KeyValuePair<int, float[]>> numbered(Dictionary<string, Dictionary<string, string>> sections, string section, string prefix)
        {
            if (!sections.ContainsKey(section))
            {
                return new KeyValuePair<int, float[]>[0];
            }
            return sections[section].Where(n => n.Key.StartsWith(prefix) && int.TryParse(n.Key.Substring(prefix.Length), out _))
                .Select(n => new KeyValuePair<int, float[]>(int.Parse(n.Key.Substring(prefix.Length)), n.Value.Split(',').Select(v => float.TryParse(v.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0).Concat(new float[8]).ToArray()))
                .OrderBy(n => n.Key);
        }
    }
}
