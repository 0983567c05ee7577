using GaltaRa.Connector.Interface;
using GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles;

namespace GaltaRa.TrafficController.Classes.Objects.Airports.Humans
{
    /// <summary>
    /// A ramp worker: chocks and loading, and a wing walker at the pushback.
    /// </summary>
    class QUAVELIN_AIHuman_RampWorker : QUAVELIN_AIHuman
    {
        internal QUAVELIN_AIHuman_RampWorker(QUAVELIN_AIGroundVehicle_RampWorker car, SimConnect_AIG simConnect) : base(car, simConnect)
        {
        }
    }
}
