using GaltaRa.Common.Aviation.Airports;

namespace GaltaRa.Common.FlightSimulator.Flightplans
{
    public class Leg
    {
        /// <summary>
        /// Cruise flight level in hundreds of feet.
        /// </summary>
        public int FlightLevel { get; set; }
        public Airport DepartureAirport { get; set; }
        public Airport ArrivalAirport { get; set; }
    }
}
