/*
 * One directed edge: the waypoint reached and the airway segment used.
 */
using System;

namespace GaltaRa.Common.Aviation.Navigation
{
    [Serializable]
    public class NAV_WAYPOINT_CONNECTION
    {
        public NAV_WAYPOINT ConnectedWaypoint { get; internal set; }
        public NAV_AIRWAY_SEGMENT ConnectedVia { get; internal set; }
    }
}
