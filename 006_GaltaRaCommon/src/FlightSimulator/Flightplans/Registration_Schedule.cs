/*
 * A registration whose legs are listed in Flights; its title and database entry come from its
 * installed variation.
 */
using System.Collections.Generic;
using GaltaRa.Databases.Combined;
using GaltaRa.Common.Aviation.Aircraft;

namespace GaltaRa.Common.FlightSimulator.Flightplans
{
    /// <summary>
    /// A registration with fixed legs.
    /// </summary>
    public class Registration_Schedule : Registration
    {
        public Registration_Schedule(string registration, Variation_Installed variation)
        {
            this.Registration = registration;
            this.Variation = variation;
            // Adding itself here puts the registration into the schedule's Aircraft, since that
            // list is drawn from the variations.
            variation.Registrations.Add(this);
        }

        public string Registration { get; }
        public Variation Variation { get; }
        public string Title => this.Variation.Title;
        public CombinedDBEntry DBEntry => this.Variation.DBEntry;
        public int Rotation { get; set; }
        public AircraftCategory Category { get; set; }
        /// <summary>
        /// Legs built with this registration add themselves here, in the order they are built.
        /// </summary>
        public IList<Leg> Flights { get; } = new List<Leg>();

        public override string ToString()
        {
            return this.Registration;
        }
    }
}
