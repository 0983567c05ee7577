/*
 * Holds a dynamic registration's home base, flight number and three lists of candidate flights.
 * The exporter writes these as Registration attributes and POIFlight, AirportFlight and
 * RouteFlight children, and the loader fills them back.
 */
using System.Collections.Generic;
using GaltaRa.Common.Aviation.Airports;
using GaltaRa.Common.FlightSimulator.Flightplans;

namespace GaltaRa.Common.Flightplans.ALRAZO
{
    /// <summary>
    /// A registration of a dynamic plan: a home base and candidate flights instead of legs.
    /// </summary>
    public class Registration_DynamicFP : Registration_Schedule
    {
        public Registration_DynamicFP(string registration, Variation_Installed variation)
            : base(registration, variation)
        {
            // 10080 minutes is one week, the span that the candidates' days 0 to 6 cover; the
            // loader replaces it with the stored Rotation.
            this.Rotation = 10080;
        }

        public Airport Homebase { get; set; }
        /// <summary>
        /// Empty rather than null, because the exporter always writes it as an attribute.
        /// </summary>
        public string Flightnumber { get; set; } = "";
        public List<POIFlight_DynamicFP> POIFlights { get; } = new List<POIFlight_DynamicFP>();
        public List<AirportFlight_DynamicFP> AirportFlights { get; } = new List<AirportFlight_DynamicFP>();
        public List<RouteFlight_DynamicFP> RouteFlights { get; } = new List<RouteFlight_DynamicFP>();
    }
}
