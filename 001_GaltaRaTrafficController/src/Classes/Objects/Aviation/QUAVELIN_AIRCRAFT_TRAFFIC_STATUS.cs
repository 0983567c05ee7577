/*
 * Status values for special aircraft actions beyond the default engine behaviour.
 */
namespace GaltaRa.TrafficController.Classes.Objects.Aviation
{
    internal enum QUAVELIN_AIRCRAFT_TRAFFIC_STATUS
    {
        DEFAULT_ENGINE,
        FYLING_DROP_WATER,
        FLYING_DROP_SIMOBJECT,
        FLYING_DEPLOY_AIR2AIRBOOM,
        FLYING_RETRACT_AIR2AIRBOOM
    }
}
