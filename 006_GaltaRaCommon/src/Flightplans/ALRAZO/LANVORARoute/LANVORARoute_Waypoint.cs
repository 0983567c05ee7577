/*
 * One route point, written and read back as one Waypoint element with Lat, Lon, Alt and its
 * option.
 */
namespace GaltaRa.Common.Flightplans.ALRAZO.LANVORARoute
{
    public class LANVORARoute_Waypoint
    {
        public string ID { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>
        /// In feet.
        /// </summary>
        public int Altitude { get; set; }
        /// <summary>
        /// Starts as a plain fly-by of zero seconds, so the exporter always finds an option to
        /// write.
        /// </summary>
        public LANVORARoute_Waypoint_Option WaypointOption { get; set; } = new LANVORARoute_Waypoint_Option();
    }
}
