using GaltaRa.Common.Aviation.Airports;
using GaltaRa.Common.Aviation.Airlines;
using GaltaRa.Common.Aviation.ATC;
using GaltaRa.Common.Flightplans.ALRAZO.LANVORARoute;
using GaltaRa.Common.FlightSimulator.Times;

namespace GaltaRa.Common.FlightSimulator.Flightplans
{
    /// <summary>
    /// One flight of a registration's schedule. Times are minutes in the registration's rotation.
    /// </summary>
    public class Leg
    {
        private Route_LANVORA route;

        public Leg()
        {
        }

        /// <summary>
        /// The leg becomes the last of the registration's flights.
        /// </summary>
        public Leg(Registration_Schedule registration)
        {
            this.Aircraft = registration;
            registration.Flights.Add(this);
        }

        public Registration Aircraft { get; }
        /// <summary>
        /// Cruise flight level in hundreds of feet.
        /// </summary>
        public int FlightLevel { get; set; }
        public Airport DepartureAirport { get; set; }
        public Airport ArrivalAirport { get; set; }
        public FSTime STD { get; set; }
        public FSTime STA { get; set; }
        public string Flightnumber { get; set; } = "";
        public string Flightnumber_AlphaNumeric { get; set; } = "";
        public CALLSIGN_TYPE CallsignType { get; set; }
        /// <summary>
        /// Touch and go: the aircraft does not stop at the arrival airport.
        /// </summary>
        public bool TNG { get; set; }
        public Leg Flight_Prevoius { get; set; }
        public Leg Flight_Following { get; set; }
        public LANVORARouteFile LANVORARoute { get; set; }
        public string LANVORARouteTitle => this.LANVORARoute?.Name ?? "";
        public FLIGHT_RULE FlightRule => this.LANVORARoute?.FlightRule == "IFR" ? FLIGHT_RULE.IFR : FLIGHT_RULE.VFR;

        /// <summary>
        /// The route flown, built afresh from the route file unless one was set.
        /// </summary>
        public Route_LANVORA Route
        {
            get => this.route ?? (this.LANVORARoute == null ? null : new Route_LANVORA(this.LANVORARoute));
            set => this.route = value;
        }

        public int Flighttime_Total_Minutes => Utilities.General.Math.Mod(this.STA.MinutesTotal - this.STD.MinutesTotal, this.Aircraft.Rotation);

        /// <summary>
        /// Minutes on the ground since the previous leg's arrival; 0 without a previous leg.
        /// </summary>
        public int Groundtime_Previous => this.Flight_Prevoius == null ? 0 : Utilities.General.Math.Mod(this.STD.MinutesTotal - this.Flight_Prevoius.STA.MinutesTotal, this.Aircraft.Rotation);
    }
}
