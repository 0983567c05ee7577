namespace GaltaRa.Common.Flightplans.ALRAZO.LANVORARoute
{
    public class LANVORARoute_Waypoint_Option
    {
        public LANVORARoute_Waypoint_Operation Operation { get; set; }
        /// <summary>
        /// How long the operation lasts at the waypoint (landed, hovering), in seconds.
        /// </summary>
        public int TotalSeconds { get; set; }
    }
}
