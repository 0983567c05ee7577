/*
 * Enumerations for ground vehicles: their operation states, their kinds, and four door positions
 * for passenger and cargo doors.
 */
namespace GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles
{
    internal enum VEHICLE_OPERTAION_STATE
    {
        INIT,
        UNKNOWN,
        STAND_BY,
        ACTIVE,
        SLEEP,
        RETURNING,
        PARKING,
        PARKED,
        INGAME_GATE_SERVICE,
        FSREBORN
    }

    /// <summary>
    /// UNKNOWN is the zero value, so it is what a vehicle kind holds when nothing assigns one, as
    /// with an unlisted type name in the ground vehicle catalogue.
    /// </summary>
    internal enum VEHICLE_TYPE
    {
        UNKNOWN,
        OTHER,
        PUSHBACK,
        BAG_LOADER,
        BAG_CART,
        FOLLOW_ME,
        CATERING,
        FUELTRUCK,
        BUS,
        STAIRS,
        CLEANING,
        SERVICE,
        POLICE,
        FIREFIGHTER,
        AMBULANCE,
        CREWBUS,
        GPUTRUCK,
        SUPERVISOR,
        RAMP_AGENT,
        RAMP_WORKER
    }

    enum DoorPosition
    {
        LEFT_FRONT,
        LEFT_BACK,
        RIGHT_FRONT,
        RIGHT_BACK
    }
    enum CargoDoorPosition
    {
        LEFT_FRONT,
        LEFT_BACK,
        RIGHT_FRONT,
        RIGHT_BACK
    }
}
