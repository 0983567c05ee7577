using GaltaRa.Common.Aviation.Airports;
using GaltaRa.Common.Flightplans.ALRAZO.LANVORARoute;

namespace GaltaRa.Common.Flightplans.ALRAZO
{
    /// <summary>
    /// Along a set route, from its first waypoint to ArrivalAirport.
    /// </summary>
    public class RouteFlight_DynamicFP : Flight_DynamicFP
    {
        public LANVORARouteFile LANVORARoute { get; set; }
        public Airport ArrivalAirport { get; set; }
    }
}
