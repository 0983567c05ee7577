/*
 * Holds the parsed free-route data: an FRA groups waypoints under one name, and each FRA_Waypoint
 * carries role flags, airport code lists, altitude limits and signed decimal-degree coordinates.
 */
using System.Collections.Generic;

namespace GaltaRa.Common.Aviation.Navigation.Dataprovider
{
    public class FRA
    {
        public string Name { get; set; }
        public List<FRA_Waypoint> Waypoints { get; } = new();
    }
    public class FRA_Waypoint
    {
        public string Name { get; set; }
        public bool Exit { get; set; }
        public bool Entry { get; set; }
        public bool Intermediate { get; set; }
        public bool Departure { get; set; }
        public bool Arrival { get; set; }
        public List<string> ArrivalAirports { get; } = new();
        public List<string> DepartureAirports { get; } = new();
        /// <summary>
        /// Altitudes are in feet, with 0 for GND or an unparsed value and 99999 for UNL.
        /// </summary>
        public int MinAltitude { get; set; }
        public int MaxAltitude { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public NAV_WAYPOINT NAV_WAYPOINT { get; set; }
        public List<NAV_WAYPOINT_AIRPORT> NAV_ArrivalAirports { get; } = new List<NAV_WAYPOINT_AIRPORT>();
        public List<NAV_WAYPOINT_AIRPORT> NAV_DepartureAirports { get; } = new();
    }
}
