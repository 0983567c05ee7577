/*
 * Waypoint kinds PLN writes; their names go into the file.
 */
namespace GaltaRa.Common.FlightSimulator.Routes
{
    public enum ATCWaypointType
    {
        User,
        Intersection
    }
}
