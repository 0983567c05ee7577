/*
 * The schedule of an installed flight plan, typed to return its Flightplan_Installed and holding a
 * list of sector crossings.
 */
using System.Collections.Generic;
using GaltaRa.Common.Flightplans.ALRAZO.Sectors;

namespace GaltaRa.Common.FlightSimulator.Flightplans
{
    public class Schedule_Installed : Schedule
    {
        public Schedule_Installed(Flightplan_Installed airline)
            : base(airline)
        {
        }

        public new Flightplan_Installed Airline => (Flightplan_Installed)base.Airline;
        public List<SectorCrossing> SectorCrossings { get; } = new List<SectorCrossing>();
    }
}
