using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TimeZoneConverter;

namespace GaltaRa.Databases.Airports
{
    /// <summary>
    /// The airports of Resources/AirportDB.zip: ICAO, latitude, longitude and IANA time zone.
    /// </summary>
    public class AirportDB
    {
        private Dictionary<string, List<AirportDBEntry>> entries = new Dictionary<string, List<AirportDBEntry>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads the archive; throws when it is missing or unreadable. The offsets are set for now.
        /// </summary>
        public void Open()
        {
            Dictionary<string, List<AirportDBEntry>> read = new Dictionary<string, List<AirportDBEntry>>(StringComparer.OrdinalIgnoreCase);
            foreach (string[] row in ResourceArchive.ReadRows("AirportDB.zip"))
            {
                AirportDBEntry entry = new AirportDBEntry(row[0], double.Parse(row[1], CultureInfo.InvariantCulture), double.Parse(row[2], CultureInfo.InvariantCulture), TZConvert.GetTimeZoneInfo(row[3]));
                if (!read.ContainsKey(entry.ICAO))
                {
                    read[entry.ICAO] = new List<AirportDBEntry>();
                }
                read[entry.ICAO].Add(entry);
            }
            this.entries = read;
            this.UpdateAirportTimeZones(DateTime.UtcNow);
        }

        /// <summary>
        /// The entries for the ICAO code; empty when the airport is unknown.
        /// </summary>
        public IEnumerable<AirportDBEntry> this[string icao]
        {
            get
            {
                List<AirportDBEntry> found;
                return this.entries.TryGetValue(icao, out found) ? found : Enumerable.Empty<AirportDBEntry>();
            }
        }

        /// <summary>
        /// Sets every airport's ZuluOffset for the given UTC time, so daylight saving follows the
        /// simulator's date.
        /// </summary>
        public void UpdateAirportTimeZones(DateTime utcTime)
        {
            DateTime utc = DateTime.SpecifyKind(utcTime, DateTimeKind.Utc);
            foreach (AirportDBEntry entry in this.entries.Values.SelectMany(n => n))
            {
                entry.ZuluOffset = (int)entry.TimeZone.GetUtcOffset(utc).TotalSeconds;
            }
        }
    }
}
