using System.Collections.Generic;
using GaltaRa.Databases.Combined;

namespace GaltaRa.Common.FlightSimulator.Flightplans
{
    /// <summary>
    /// An aircraft of a schedule, known by its tail number (Registration).
    /// </summary>
    public interface Registration
    {
        string Registration { get; }
        Variation Variation { get; }
        /// <summary>
        /// The simulator title of the aircraft: its variation's title.
        /// </summary>
        string Title { get; }
        /// <summary>
        /// Minutes after which the schedule repeats.
        /// </summary>
        int Rotation { get; }
        IList<Leg> Flights { get; }
        /// <summary>
        /// The variation's aircraft database entry.
        /// </summary>
        CombinedDBEntry DBEntry { get; }
    }
}
