/*
 * Enumerations for airport humans: their operation states, including returning to a car or an
 * airplane, and their kinds.
 */
namespace GaltaRa.TrafficController.Classes.Objects.Airports.Humans
{
    internal enum HUMAN_OPERTAION_STATE
    {
        INIT,
        UNKNOWN,
        WAITING,
        STAND_BY,
        ACTIVE,
        RETURNING2CAR,
        RETURNING2AIRPLANE
    }

    internal enum HUMAN_TYPE
    {
        UNKNOWN,
        OTHER,
        RAMP_AGENT,
        RAMP_WORKER,
        PILOT_COMERCIAL
    }
}
