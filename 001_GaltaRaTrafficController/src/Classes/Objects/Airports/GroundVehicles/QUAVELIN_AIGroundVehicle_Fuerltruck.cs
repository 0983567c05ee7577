/*
 * Refuels the aircraft on the truck's stand. StartRefueling sets the turnaround's
 * RefuelingInProgress; the callback passed to runService with twelve minutes clears it and sets
 * RefuelingDone.
 */
using GaltaRa.Connector.Interface;
using GaltaRa.TrafficController.Classes.Objects.AirportOperations;

namespace GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles
{
    /// <summary>
    /// The fuel truck: it refuels under the right wing.
    /// </summary>
    class QUAVELIN_AIGroundVehicle_Fuerltruck : QUAVELIN_AIGroundVehicle
    {
        private const double RefuelingMinutes = 12;

        internal QUAVELIN_AIGroundVehicle_Fuerltruck(QUAVELIN_Airport airport, SimConnect_AIG simConnect) : base(VEHICLE_TYPE.FUELTRUCK, airport, simConnect)
        {
        }

        internal void StartRefueling()
        {
            QUAVELIN_Turnaround turnaround = this.ParkingSpot.Turnaround;
            turnaround.RefuelingInProgress = true;
            // Unlike cleaning, the callback only changes the two flags. It frees no vehicle slot
            // on the turnaround and leaves the truck's duty as it is.
            this.runService(RefuelingMinutes, () =>
            {
                turnaround.RefuelingInProgress = false;
                turnaround.RefuelingDone = true;
            });
        }
    }
}
