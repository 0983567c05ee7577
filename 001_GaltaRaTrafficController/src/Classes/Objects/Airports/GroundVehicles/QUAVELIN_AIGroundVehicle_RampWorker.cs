using System.Collections.Generic;
using GaltaRa.Connector.Interface;
using GaltaRa.TrafficController.Classes.Objects.Airports.Humans;

namespace GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles
{
    /// <summary>
    /// The ramp workers' car; at its stand the workers get out and go to the aircraft.
    /// </summary>
    class QUAVELIN_AIGroundVehicle_RampWorker : QUAVELIN_AIGroundVehicle
    {
        internal QUAVELIN_AIGroundVehicle_RampWorker(QUAVELIN_Airport airport, SimConnect_AIG simConnect) : base(VEHICLE_TYPE.RAMP_WORKER, airport, simConnect)
        {
        }

        internal List<QUAVELIN_AIHuman_RampWorker> RampWorkers { get; } = new List<QUAVELIN_AIHuman_RampWorker>();

        /// <summary>
        /// The first worker goes to the nose gear, the others along the right side.
        /// </summary>
        internal void SpawnRampWorkers()
        {
            for (int i = 0; i < this.RampWorkers.Count; i++)
            {
                this.RampWorkers[i].SpawnAt(this.ParkingSpot.GetPosition(0.5 - 0.5 * i, 0.1 + 0.2 * i));
            }
        }

        protected override void OnArrival()
        {
            base.OnArrival();
            if (this.ParkingSpot != null && this.Operateion_State == VEHICLE_OPERTAION_STATE.ACTIVE && !this.RampWorkers.Exists(n => n.Spawned))
                this.SpawnRampWorkers();
        }
    }
}
