using GaltaRa.Utilities.General;

namespace GaltaRa.Common.Aviation.ATC
{
    /// <summary>
    /// Altitude is kept apart from Location's own elevation, which is also in feet.
    /// </summary>
    public class ATC_WAYPOINT
    {
        public string ID { get; set; }
        public GeoPoint Location { get; set; }
        /// <summary>
        /// In feet.
        /// </summary>
        public int Altitude { get; set; }
        public ATC_WAYPOINT_TYPE Type { get; set; }
    }
}
