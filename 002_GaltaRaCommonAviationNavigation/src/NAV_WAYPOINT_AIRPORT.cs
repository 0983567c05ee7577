/*
 * An airport is itself a waypoint, extended with SID, STAR and associated waypoint lists. These
 * are filled only inside the assembly and exposed as read-only wrappers over the live lists, so
 * later internal changes show through.
 */
using System;
using System.Collections.Generic;

namespace GaltaRa.Common.Aviation.Navigation
{
    [Serializable]
    public class NAV_WAYPOINT_AIRPORT: NAV_WAYPOINT
    {
        internal List<NAV_WAYPOINT> sid_waypoints = new();
        public IReadOnlyList<NAV_WAYPOINT> SID_Waypoints
        {
            get
            {
                return sid_waypoints.AsReadOnly();
            }
        }
        internal List<NAV_WAYPOINT> star_waypoints = new();
        public IReadOnlyList<NAV_WAYPOINT> STAR_Waypoints
        {
            get
            {
                return star_waypoints.AsReadOnly();
            }
        }
        internal List<NAV_WAYPOINT> associatedWaypoints = new();
        public IReadOnlyList<NAV_WAYPOINT> AssociatedWaypoints
        {
            get
            {
                return associatedWaypoints.AsReadOnly();
            }
        }
        public bool IsDetailed { get; set; }
    }
}
