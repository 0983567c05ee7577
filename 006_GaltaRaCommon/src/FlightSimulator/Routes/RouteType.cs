/*
 * Route kinds; PLN writes the name and never picks Direct itself.
 */
namespace GaltaRa.Common.FlightSimulator.Routes
{
    public enum RouteType
    {
        Direct,
        LowAlt,
        HighAlt
    }
}
