/*
 * Base of flight plans, holding their type and a schedule only subclasses set.
 */
using GaltaRa.Common.Flightplans;

namespace GaltaRa.Common.FlightSimulator.Flightplans
{
    public abstract class Flightplan
    {
        public FlighplanType FPType { get; set; }
        public Schedule Schedule { get; protected set; }
    }
}
