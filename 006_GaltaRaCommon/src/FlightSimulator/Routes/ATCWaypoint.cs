/*
 * A plan waypoint: its ID, kind, and sexagesimal position with elevation.
 */
namespace GaltaRa.Common.FlightSimulator.Routes
{
    public class ATCWaypoint
    {
        public string ID { get; set; }
        public ATCWaypointType Type { get; set; }
        public ATCWaypoint_Position WorldPosition { get; set; }
    }
}
