namespace GaltaRa.Common.FlightSimulator.Routes
{
    public class ATCWaypoint_Position
    {
        /// <summary>
        /// Sexagesimal text, e.g. N37° 15' 23.24" (see GeoConverter).
        /// </summary>
        public string Lat { get; set; }
        public string Lon { get; set; }
        /// <summary>
        /// In feet.
        /// </summary>
        public double Elev { get; set; }
    }
}
