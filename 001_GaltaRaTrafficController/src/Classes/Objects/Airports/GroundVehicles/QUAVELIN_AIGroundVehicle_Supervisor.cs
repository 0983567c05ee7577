using GaltaRa.Connector.Interface;

namespace GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles
{
    /// <summary>
    /// A supervisor's car; it belongs to the airport's fleet.
    /// </summary>
    class QUAVELIN_AIGroundVehicle_Supervisor : QUAVELIN_AIGroundVehicle
    {
        internal QUAVELIN_AIGroundVehicle_Supervisor(QUAVELIN_Airport airport, SimConnect_AIG simConnect) : base(VEHICLE_TYPE.SUPERVISOR, airport, simConnect)
        {
        }
    }
}
