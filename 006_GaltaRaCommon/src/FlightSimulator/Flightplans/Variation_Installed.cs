using GaltaRa.Databases.Combined;

namespace GaltaRa.Common.FlightSimulator.Flightplans
{
    /// <summary>
    /// A variation of an installed pack, with the aircraft database's data for its title.
    /// </summary>
    public class Variation_Installed : AircraftVariation
    {
        public Variation_Installed(string title, CombinedDBEntry dbEntry, string fltsim, Schedule_Installed schedule)
            : base(title, schedule)
        {
            this.DBEntry = dbEntry;
            this.Fltsim = fltsim;
        }

        /// <summary>
        /// The [FLTSIM] section of the model's aircraft.cfg that the pack installs.
        /// </summary>
        public string Fltsim { get; }
    }
}
