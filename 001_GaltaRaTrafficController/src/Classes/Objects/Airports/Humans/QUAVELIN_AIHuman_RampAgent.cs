using GaltaRa.Connector.Interface;
using GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles;

namespace GaltaRa.TrafficController.Classes.Objects.Airports.Humans
{
    /// <summary>
    /// The ramp agent: marshals the aircraft in and walks beside it until the pushback.
    /// </summary>
    class QUAVELIN_AIHuman_RampAgent : QUAVELIN_AIHuman
    {
        internal QUAVELIN_AIHuman_RampAgent(QUAVELIN_AIGroundVehicle_RampAgent car, SimConnect_AIG simConnect) : base(car, simConnect)
        {
        }
    }
}
