namespace GaltaRa.Common.Flightplans.ALRAZO.LANVORARoute
{
    /// <summary>
    /// What the aircraft does at a route waypoint. A plain waypoint is flown by: NONE, FLYBY and
    /// Passing are that one operation under the names the route builders give it.
    /// </summary>
    public enum LANVORARoute_Waypoint_Operation
    {
        NONE,
        FLYBY = NONE,
        Passing = NONE,
        AIR2AIR_REFUELING_TANKER_DEPLOY,
        AIR2AIR_REFUELING_TANKER_RETRACT,
        LAND_IN_SECONDS,
        LAND_UNTIL_TIME,
        HOVER_IN_SECONDS
    }
}
