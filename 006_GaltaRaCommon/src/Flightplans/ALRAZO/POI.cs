namespace GaltaRa.Common.Flightplans.ALRAZO
{
    /// <summary>
    /// A point of interest that sightseeing flights overfly.
    /// </summary>
    public class POI
    {
        public string ID { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>
        /// In feet.
        /// </summary>
        public int OverflyAltitude { get; set; }
    }
}
