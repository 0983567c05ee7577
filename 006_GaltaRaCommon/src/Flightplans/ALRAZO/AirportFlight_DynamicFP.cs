using GaltaRa.Common.Aviation.Airports;

namespace GaltaRa.Common.Flightplans.ALRAZO
{
    /// <summary>
    /// Direct to the airport.
    /// </summary>
    public class AirportFlight_DynamicFP : Flight_DynamicFP
    {
        public Airport Airport { get; set; }
    }
}
