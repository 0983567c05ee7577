/*
 * A flight plan's schedule: its variations, and, worked out from them on each enumeration, their
 * registrations and all their legs.
 */
using System.Collections.Generic;
using System.Linq;

namespace GaltaRa.Common.FlightSimulator.Flightplans
{
    public abstract class Schedule
    {
        protected Schedule(Flightplan airline)
        {
            this.Airline = airline;
        }

        /// <summary>
        /// The flight plan the schedule belongs to.
        /// </summary>
        public Flightplan Airline { get; }
        public List<Variation> Variations { get; } = new List<Variation>();
        /// <summary>
        /// Flattened anew on every enumeration, so registrations added later show up without
        /// rebuilding anything.
        /// </summary>
        public IEnumerable<Registration> Aircraft => this.Variations.SelectMany(n => n.Registrations);
        public IEnumerable<Leg> Flights => this.Aircraft.SelectMany(n => n.Flights);
    }
}
