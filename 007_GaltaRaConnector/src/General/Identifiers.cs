namespace GaltaRa.Connector.General
{
    /// <summary>
    /// Client event ids of the subscribed system events.
    /// </summary>
    public enum EventIdentifier
    {
        TrafficController_1sec,
        TrafficController_4sec,
        TrafficController_Frame,
        TrafficController_ObjectRemoved,
        TrafficController_ObjectAdded,
        TrafficController_Pause,
        TrafficController_Sim
    }

    /// <summary>
    /// Data definitions the connector reads. The simulator keeps one id space for every definition,
    /// so read and written definitions have separate ranges.
    /// </summary>
    public enum DataIdentifier
    {
        SIM_ON_GROUND = 65536,
        SIMTIME,
        USERPOSITION,
        AIOBJECT,
        FACILITY_AIRPORT,
        AI_WAYPOINT_LIST
    }

    /// <summary>
    /// Values written to an object, one definition each.
    /// </summary>
    public enum SetDataIdentifier
    {
        FLAPS_HANDLE_PERCENT = 131072,
        FLAPS_HANDLE_INDEX,
        LIGHT_STROBE_ON,
        LIGHT_PANEL_ON,
        LIGHT_LANDING_ON,
        LIGHT_TAXI_ON,
        LIGHT_BEACON_ON,
        LIGHT_NAV_ON,
        LIGHT_LOGO_ON,
        LIGHT_WING_ON,
        LIGHT_RECOGNITION,
        LIGHT_CABIN_ON,
        ACCORDING_TO,
        AI_REFUELING_BOOM_ANIMATION_IS_DEPLOYED
    }

    /// <summary>
    /// Request ids. The numbers are fixed.
    /// </summary>
    public enum RequestIdentifier
    {
        REQUEST_WEATHERUPDATE = 196608,
        SPEED_ACCORDING_TO = 196609,
        INJECTION = 196610,
        INJECTION_FLIGHTPLAN = 196611,
        QUAVELIN_TrafficManager = 196612,
        QUAVELIN_TrafficManager_Remove = 196613,
        RAIN_RECT = 196614,
        WATERDROP_EFFECT = 196615,
        SIMTIME = 196616,
        USERPOSITION = 196617,
        AIRCRAFT = 196618,
        HELICOPTER = 196619,
        GROUND_VEHICLE = 196620,
        FACILITY_AIRPORT_LIST = 196621,
        FACILITY_DATA_AIRPORT = 196622
    }
}
