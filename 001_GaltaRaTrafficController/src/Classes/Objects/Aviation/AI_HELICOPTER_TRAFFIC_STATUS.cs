/*
 * Status values for an AI helicopter, grouped into on-ground start, flying phases, waypoint
 * actions, and on-ground states after landing.
 */
namespace GaltaRa.TrafficController.Classes.Objects.Aviation
{
    public enum AI_HELICOPTER_TRAFFIC_STATUS
    {
        ON_GROUND_INIT,
        ON_GROUND_RUNNING_BEFORE_TAKEOFF,

        FLYING_INIT,
        FLYING_TAKEOFF,
        FLYING_ENROUTE,
        FLYING_LAST_WAYPOINT,
        FLYING_APPROCH,
        FLYING_LANDING,

        LANDING_WAYPOINT,
        TAKEOFF_WAYPOINT,
        HOVER_WAYPOINT,

        ON_GROUND_LANDED,
        ON_GROUND_RUNNING_AFTER_LANDING,
        ON_GROUND_STOPED,

        ON_GROUND_WAYPOINT
    }
}
