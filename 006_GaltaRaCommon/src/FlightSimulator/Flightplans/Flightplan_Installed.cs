using GaltaRa.Common.Flightplans.Database;

namespace GaltaRa.Common.FlightSimulator.Flightplans
{
    /// <summary>
    /// A flight plan of a traffic pack installed on this machine.
    /// </summary>
    public class Flightplan_Installed : Flightplan
    {
        public Flightplan_Installed()
        {
            base.Schedule = new Schedule_Installed(this);
        }

        public new Schedule_Installed Schedule => (Schedule_Installed)base.Schedule;
        public InstalledFlightplanDatabaseEntry DBEntry { get; set; }
    }
}
