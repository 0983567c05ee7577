namespace GaltaRa.Common.Flightplans.ALRAZO
{
    /// <summary>
    /// Out to the point of interest and back to the departure airport.
    /// </summary>
    public class POIFlight_DynamicFP : Flight_DynamicFP
    {
        public POI POI { get; set; }
    }
}
