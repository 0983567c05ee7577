using GaltaRa.Connector.Interface;

namespace GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles
{
    /// <summary>
    /// The car that meets an arriving aircraft at its stand's entry and leads it in.
    /// </summary>
    class QUAVELIN_AIGroundVehicle_FollowMe : QUAVELIN_AIGroundVehicle
    {
        internal QUAVELIN_AIGroundVehicle_FollowMe(QUAVELIN_Airport airport, SimConnect_AIG simConnect) : base(VEHICLE_TYPE.FOLLOW_ME, airport, simConnect)
        {
        }
    }
}
