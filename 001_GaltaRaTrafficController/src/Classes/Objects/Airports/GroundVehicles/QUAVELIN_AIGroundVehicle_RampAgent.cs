/*
 * The ramp agent's car puts its agent on the apron when it arrives, while active, at a stand with
 * a turnaround. OnArrival calls SpawnRampAgent, which sends the human from the car to a point
 * beside the aircraft and hands the agent to the turnaround.
 */
using GaltaRa.Connector.Interface;
using GaltaRa.TrafficController.Classes.Objects.Airports.Humans;

namespace GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles
{
    /// <summary>
    /// The ramp agent's car; at its stand the agent gets out and goes to the aircraft.
    /// </summary>
    class QUAVELIN_AIGroundVehicle_RampAgent : QUAVELIN_AIGroundVehicle
    {
        internal QUAVELIN_AIGroundVehicle_RampAgent(QUAVELIN_Airport airport, SimConnect_AIG simConnect) : base(VEHICLE_TYPE.RAMP_AGENT, airport, simConnect)
        {
        }

        internal QUAVELIN_AIHuman_RampAgent RampAgent_Human { get; set; }

        internal void SpawnRampAgent()
        {
            // The point is 0.6 radii ahead and 0.25 radii left. With a 30 m radius that is 18 m
            // forward and 7.5 m left. RampAgent_Human must be assigned first.
            this.RampAgent_Human.SpawnAt(this.ParkingSpot.GetPosition(0.6, -0.25));
            this.ParkingSpot.Turnaround.RampAgent_Human = this.RampAgent_Human;
        }

        protected override void OnArrival()
        {
            base.OnArrival();
            // The Spawned check keeps a repeated arrival from spawning the agent a second time.
            if (this.ParkingSpot != null && this.ParkingSpot.Turnaround != null && this.Operateion_State == VEHICLE_OPERTAION_STATE.ACTIVE && !this.RampAgent_Human.Spawned)
                this.SpawnRampAgent();
        }
    }
}
