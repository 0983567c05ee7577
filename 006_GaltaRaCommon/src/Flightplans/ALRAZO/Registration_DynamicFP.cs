using System.Collections.Generic;
using GaltaRa.Databases.Combined;
using GaltaRa.Common.Aviation.Airports;
using GaltaRa.Common.FlightSimulator.Flightplans;

namespace GaltaRa.Common.Flightplans.ALRAZO
{
    /// <summary>
    /// A registration of a dynamic plan: a home base and candidate flights instead of legs.
    /// </summary>
    public class Registration_DynamicFP : Registration
    {
        public Registration_DynamicFP(string registration, Variation_Installed variation)
        {
            this.Registration = registration;
            this.Variation = variation;
            variation.Registrations.Add(this);
        }

        public string Registration { get; }
        public Variation Variation { get; }
        public string Title => this.Variation.Title;
        public CombinedDBEntry DBEntry => this.Variation.DBEntry;
        public int Rotation { get; set; } = 10080;
        public IList<Leg> Flights { get; } = new List<Leg>();
        public Airport Homebase { get; set; }
        public string Flightnumber { get; set; } = "";
        public List<POIFlight_DynamicFP> POIFlights { get; } = new List<POIFlight_DynamicFP>();
        public List<AirportFlight_DynamicFP> AirportFlights { get; } = new List<AirportFlight_DynamicFP>();
        public List<RouteFlight_DynamicFP> RouteFlights { get; } = new List<RouteFlight_DynamicFP>();

        public override string ToString()
        {
            return this.Registration;
        }
    }
}
