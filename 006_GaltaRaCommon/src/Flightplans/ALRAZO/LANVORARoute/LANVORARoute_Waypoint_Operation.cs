namespace GaltaRa.Common.Flightplans.ALRAZO.LANVORARoute
{
    /// <summary>
    /// What the aircraft does at a route waypoint.
    /// </summary>
    public enum LANVORARoute_Waypoint_Operation
    {
        NONE,
        FLYBY,
        Passing,
        AIR2AIR_REFUELING_TANKER_DEPLOY,
        AIR2AIR_REFUELING_TANKER_RETRACT,
        LAND_IN_SECONDS,
        LAND_UNTIL_TIME,
        HOVER_IN_SECONDS
    }
}
