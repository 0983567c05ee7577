using System.Collections.Generic;
using GaltaRa.Common.Aviation.Aircraft;
using GaltaRa.Databases.Combined;

namespace GaltaRa.Common.FlightSimulator.Flightplans
{
    /// <summary>
    /// An aircraft model and livery of a schedule, flown by its registrations.
    /// </summary>
    public abstract class Variation
    {
        /// <summary>
        /// The variation becomes one of the schedule's variations.
        /// </summary>
        protected Variation(string title, Schedule schedule)
        {
            this.Title = title;
            this.Schedule = schedule;
            schedule.Variations.Add(this);
        }

        /// <summary>
        /// The simulator title of the model.
        /// </summary>
        public string Title { get; }
        public AircraftCategory Category { get; set; }
        public Schedule Schedule { get; }
        public List<Registration> Registrations { get; } = new List<Registration>();
        /// <summary>
        /// The aircraft database's entry for the title; null when the title is not in it.
        /// </summary>
        public CombinedDBEntry DBEntry { get; protected set; }

        /// <summary>
        /// False for the placeholders of a pack that has no model or no paint for the aircraft.
        /// </summary>
        public bool IsActive()
        {
            return !this.Title.Contains("NO PAINT") && !this.Title.Contains("NO MODEL");
        }
    }
}
