namespace GaltaRa.Common.Aviation.ATC
{
    public enum ATC_WAYPOINT_TYPE
    {
        /// <summary>
        /// WAYPOINT is the zero value, so an unset Type defaults to it.
        /// </summary>
        WAYPOINT,
        DEPARTURE_AIRPORT
    }
}
