using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace GaltaRa.Common.Flightplans.Database.Local
{
    /// <summary>
    /// The installed packs of one pack folder, as its FlightplanDatabase.xml lists them:
    /// &lt;Airlines&gt;&lt;Airline Filename="airline.zip" Country="Germany" /&gt;&lt;/Airlines&gt;.
    /// A folder without that file lists none.
    /// </summary>
    public class LANVORAFlightplanDatabaseLocal
    {
        public LANVORAFlightplanDatabaseLocal(string directory)
        {
            string file = Path.Combine(directory, "FlightplanDatabase.xml");
            if (File.Exists(file))
            {
                this.Airlines.AddRange(XDocument.Load(file).Root.Elements("Airline").Select(n => new LANVORAFlightplanDatabaseLocalEntry() { Filename = (string)n.Attribute("Filename"), Country = (string)n.Attribute("Country") ?? "" }));
            }
        }

        public List<InstalledFlightplanDatabaseEntry> Airlines { get; } = new List<InstalledFlightplanDatabaseEntry>();
    }
}
