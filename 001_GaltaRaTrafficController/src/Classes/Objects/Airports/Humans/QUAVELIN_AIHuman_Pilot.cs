using GaltaRa.Connector.Interface;
using GaltaRa.TrafficController.Classes.Objects.AirportOperations;
using GaltaRa.TrafficController.Classes.Objects.Aviation;

namespace GaltaRa.TrafficController.Classes.Objects.Airports.Humans
{
    /// <summary>
    /// The aircraft's pilot, who walks around it before departure.
    /// </summary>
    class QUAVELIN_AIHuman_Pilot : QUAVELIN_AIHuman
    {
        private const double WalkaroundMinutes = 4;

        internal QUAVELIN_AIHuman_Pilot(QUAVELIN_AIAirplane aircraft, SimConnect_AIG simConnect) : base(null, simConnect)
        {
        }

        /// <summary>
        /// Leaves by the front door, walks nose, right wing, tail, left wing and back, and boards.
        /// </summary>
        internal void SpawnPilot(QUAVELIN_Turnaround turnaround)
        {
            QUAVELIN_ParkingSpot spot = turnaround.ParkingSpot;
            this.Spawn(spot.GetInitialFirstFrontStairsPosition(), spot.GetPosition(0.6, 0), spot.GetPosition(0, 0.8), spot.GetPosition(-0.7, 0), spot.GetPosition(0, -0.8), spot.GetInitialFirstFrontStairsPosition());
            this.after(WalkaroundMinutes, () =>
            {
                turnaround.PreflightWalkaroundDone = true;
                this.Despawn();
            });
        }
    }
}
