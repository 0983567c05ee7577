/*
 * Holds one ground vehicle variant: its simulator, vehicle kind and sim object title.
 * GroundVehicleDB fills only these three, so the offset, length and BaseAGL properties stay 0
 * after its read.
 */
using GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles;
using GaltaRa.Utilities;

namespace GaltaRa.TrafficController.Classes.Database
{
    class GroundVehicleDBEntry
    {
        internal Utilities.FlightSimulator.FSType FSType { get; set; }
        internal VEHICLE_TYPE VehicleType { get; set; }
        internal string SimObjectTitle { get; set; }

        internal float Stairs_OffsetX { get; set; }
        internal float Stairs_OffsetB { get; set; }

        internal float Catering_Offset { get; set; }

        internal float BaseAGL { get; set; }

        internal float BagLoader_OffsetC { get; set; }
        internal float BagLoader_LengthC { get; set; }
    }
}
