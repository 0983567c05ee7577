using System.Collections.Generic;
using System.Linq;

namespace GaltaRa.Common.Flightplans.ALRAZO.LANVORARoute
{
    /// <summary>
    /// A route of a traffic pack. Legs share route files; altitudes are in feet.
    /// </summary>
    public class LANVORARouteFile
    {
        public string Name { get; set; }
        /// <summary>
        /// "IFR" or "VFR".
        /// </summary>
        public string FlightRule { get; set; }
        public int CruiseAlt { get; set; }
        /// <summary>
        /// The band of cruise altitudes the legs on this route fly.
        /// </summary>
        public int Altitude_Min { get; set; }
        public int Altitude_Max { get; set; }
        /// <summary>
        /// The navigation data cycle and airspace database the route was computed with.
        /// </summary>
        public string AIRACCycle { get; set; }
        public string LANVORA_FIR_DB { get; set; }
        public List<LANVORARoute_Waypoint> Waypoints { get; } = new List<LANVORARoute_Waypoint>();
        public string DepartureID => this.Waypoints.First().ID;
        public string DestinationID => this.Waypoints.Last().ID;
    }
}
