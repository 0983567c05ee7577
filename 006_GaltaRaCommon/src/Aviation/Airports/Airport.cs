using System;
using GaltaRa.Common.Environment.DateTime;
using GaltaRa.Databases.Airports;
using GaltaRa.Utilities.General;

namespace GaltaRa.Common.Aviation.Airports
{
    public class Airport
    {
        /// <summary>
        /// The ICAO ident.
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// The airport reference point.
        /// </summary>
        public GeoPoint Location { get; set; }

        /// <summary>
        /// The airport database's entry; null when the airport is not in it.
        /// </summary>
        public AirportDBEntry DBEntry { get; set; }

        /// <summary>
        /// Local time minus UTC. Auto takes the database's offset and, without an entry, one hour
        /// per 15 degrees of longitude, rounded to whole degrees.
        /// </summary>
        public TimeSpan getUTCOffset(Timezones timezone)
        {
            if (this.DBEntry != null)
            {
                return TimeSpan.FromSeconds(this.DBEntry.ZuluOffset);
            }
            if (this.Location != null)
            {
                return TimeSpan.FromMinutes(System.Math.Round(this.Location.getLON()) / 15 * 60);
            }
            return TimeSpan.Zero;
        }
    }
}
