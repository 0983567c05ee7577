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
    }
}
