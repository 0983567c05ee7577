using System;
using System.Collections.Generic;
using System.Globalization;

namespace GaltaRa.Databases.Aircraft
{
    /// <summary>
    /// The aircraft types of Resources/AircraftDB.zip: ICAO type designator and cruise speed.
    /// </summary>
    public class AircraftDB
    {
        private readonly Dictionary<string, AviationDBEntry> entries = new Dictionary<string, AviationDBEntry>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Throws when the archive is missing or unreadable.
        /// </summary>
        public AircraftDB()
        {
            foreach (string[] row in ResourceArchive.ReadRows("AircraftDB.zip"))
            {
                this.entries[row[0]] = new AviationDBEntry(row[0], int.Parse(row[1], CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Null when the type is unknown.
        /// </summary>
        public AviationDBEntry this[string icao]
        {
            get
            {
                AviationDBEntry entry;
                return icao != null && this.entries.TryGetValue(icao, out entry) ? entry : null;
            }
        }
    }
}
