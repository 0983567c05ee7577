/*
 * Holds one airport row read by AirportDB.Open. Latitude and Longitude read through Location, so
 * both always agree, and TimeZone feeds the ZuluOffset that AirportDB recomputes.
 */
using System;

namespace GaltaRa.Databases.Airports
{
    public class AirportDBEntry
    {
        internal AirportDBEntry(string icao, double latitude, double longitude, TimeZoneInfo timeZone)
        {
            this.ICAO = icao;
            this.Location = new Location(latitude, longitude);
            this.TimeZone = timeZone;
        }

        public string ICAO { get; }

        public double Latitude { get { return this.Location.Latitude; } }

        public double Longitude { get { return this.Location.Longitude; } }

        public Location Location { get; }

        /// <summary>
        /// Internal, so only code in this assembly, such as AirportDB, reads it.
        /// </summary>
        internal TimeZoneInfo TimeZone { get; }

        /// <summary>
        /// Local time minus UTC in seconds, for the date of the last AirportDB.UpdateAirportTimeZones.
        /// </summary>
        public int ZuluOffset { get; internal set; }
    }
}
