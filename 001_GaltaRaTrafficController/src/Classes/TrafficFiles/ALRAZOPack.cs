/*
 * A traffic pack backed by an installed flight-plan database entry. The constructor stores that
 * entry and sets the inherited Directory to the given path.
 */
using GaltaRa.Common.FlightSimulator.Flightplans;
using GaltaRa.Common.Flightplans.Database;

namespace GaltaRa.TrafficController.Classes.TrafficFiles
{
    class ALRAZOPack : TrafficPack
    {
        public InstalledFlightplanDatabaseEntry DBEntry { get; private set; }


        internal ALRAZOPack(InstalledFlightplanDatabaseEntry dbentry, string directory)
        {
            DBEntry = dbentry;
            Directory = directory;
        }

        internal void GenerateGATrafficData()
        {
        }
    }
}
