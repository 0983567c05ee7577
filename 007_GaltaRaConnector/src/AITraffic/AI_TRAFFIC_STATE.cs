namespace GaltaRa.Connector.AITraffic
{
    /// <summary>
    /// The simulator's AI TRAFFIC STATE. Prepar3D reports the first group in words ("taxi out",
    /// "T&amp;G depart"); a reported state is matched by its letters and digits, words joined by
    /// underscores, case ignored. The names are also parsed back from text, so they stay as they
    /// are.
    /// </summary>
    public enum AI_TRAFFIC_STATE
    {
        INIT,
        SLEEP,
        FLT_PLAN,
        STARTUP,
        PREFLIGHT_SUPPORT,
        CLEARANCE,
        PUSH_BACK_1,
        PUSH_BACK_2,
        PRE_TAXI_OUT,
        TAXI_OUT,
        TAKEOFF_1,
        TAKEOFF_2,
        TG_DEPART,
        ENROUTE,
        PATTERN,
        LANDING,
        ROLLOUT,
        GO_AROUND,
        TAXI_IN,
        SHUTDOWN,
        POSTFLIGHT_SUPPORT,

        ACTIVE,
        CREATED,
        TAKEOFF,
        CLIMB,
        CLIMBING,
        AIRBORNE,
        INCOMING,
        ASSIGN_GATE_COMPLETED,
        DOORS_OPEN,
        DOORS_CLOSED,
        POWER_GROUND,
        BLOCKS_PLACED,
        BLOCKS_REMOVED,
        PUSHBACK,
        PLAYER_REQUESTED_PUSHBACK,
        USER_REQUESTED_PUSHACK,
        START_TAXI,
        PLAYER_START_TAXI,
        START_TAXI_AFTER_TAXIPATH_RESETED,
        ONGOING_TAXI,
        IN_POSITION_AND_HOLD,
        TOWER_TAKING_RUNWAY,
        TOWER_GIVEN_TAKEOFF,
        TOWER_GIVEN_LANDING,
        TOWER_EXIT_RUNWAY,
        VISUAL_APPROACH,
        LIVETRAFFIC_EXIT,
        AWAITING_TAXI_TO_GATE_REQUEST,
        ENGINE_SHUTDOWN,
        AWAITING_START_REQUEST,
        AWAITING_PUSHBACK_REQUEST,
        AWAITING_PUSHBACK_TUG,
        AWAITING_PUSHBACK,
        AIRCRAFT_PUSHBACK
    }
}
