/*
 * Container for the loaded waypoints and FIRs; only this assembly can replace the lists.
 */
using System;
using System.Collections.Generic;

namespace GaltaRa.Common.Aviation.Navigation
{
    [Serializable]
    public class NavigationDataSet
    {
        public List<NAV_WAYPOINT> Waypoints { get; internal set; } = new();
        public List<NAV_FIR> FIRs { get; internal set; } = new();
    }
}
