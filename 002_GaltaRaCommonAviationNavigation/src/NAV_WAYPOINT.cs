/*
 * A navigation waypoint that works as a graph node. Connections hold outgoing edges, each tied to
 * an airway segment, while connectedSTARAirports and AssignedAirport add airport neighbours. The
 * neighbour lists and GetSegment filter segments by route type and altitude, and a segment of Type
 * 7 passes for any route type. One-element arrays carry per-waypoint pathfinding state that is
 * kept out of serialization.
 */
using System;
using System.Collections.Generic;

namespace GaltaRa.Common.Aviation.Navigation
{
    [Serializable]
    public class NAV_WAYPOINT
    {
        public int ID { get; set; }
        public string Code { get; set; }
        public NAV_FIR? FIR { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string ICAORegion { get; set; }
        public string AssignedAirportCode { get; set; }
        public NAV_WAYPOINT_AIRPORT? AssignedAirport { get; set; }
        public string Type { get; set; } = "";

        /// <summary>
        /// Outgoing edges; they are internal, so only this assembly builds the graph.
        /// </summary>
        internal List<NAV_WAYPOINT_CONNECTION> Connections = new();
        internal List<NAV_WAYPOINT_AIRPORT> connectedSTARAirports = new();

        /// <summary>
        /// The list is ordered STAR airports first, then the assigned airport unless it is already
        /// listed, then connections whose segment type matches and whose MinAlt to MaxAlt range
        /// includes altitude, with both bounds inclusive. Airport entries skip the type and
        /// altitude test.
        /// </summary>
        public IReadOnlyList<NAV_WAYPOINT> GetConnectedWaypoints(int routeType, int altitude)
        {
            List<NAV_WAYPOINT> returnList = new List<NAV_WAYPOINT>();
            returnList.AddRange(connectedSTARAirports);
            if (AssignedAirport != null && !returnList.Contains(AssignedAirport))
                returnList.Add(AssignedAirport);

            foreach (var conn in Connections)
                if (conn.ConnectedVia.Type == 7 || routeType == conn.ConnectedVia.Type)
                    if (conn.ConnectedVia.MaxAlt >= altitude && conn.ConnectedVia.MinAlt <= altitude)
                        returnList.Add(conn.ConnectedWaypoint);


            // A read-only wrapper over a fresh list, so callers cannot change this waypoint's
            // neighbours through it.
            return returnList.AsReadOnly();
        }
        /// <summary>
        /// Same order as the filtered overload, but it keeps every connection whatever its type or
        /// altitude.
        /// </summary>
        public IReadOnlyList<NAV_WAYPOINT> GetConnectedWaypoints()
        {
            List<NAV_WAYPOINT> returnList = new List<NAV_WAYPOINT>();
            returnList.AddRange(connectedSTARAirports);
            if (AssignedAirport != null && !returnList.Contains(AssignedAirport))
                returnList.Add(AssignedAirport);

            foreach (var conn in Connections)
                returnList.Add(conn.ConnectedWaypoint);


            return returnList.AsReadOnly();
        }

        /// <summary>
        /// The first connection to nextWaypoint passing the type and altitude test; null when none
        /// passes.
        /// </summary>
        public NAV_AIRWAY_SEGMENT GetSegment(NAV_WAYPOINT nextWaypoint, int routeType, int altitude)
        {
            foreach (var conn in Connections)
                if (conn.ConnectedWaypoint == nextWaypoint && (conn.ConnectedVia.Type == 7 || routeType == conn.ConnectedVia.Type))
                    if (conn.ConnectedVia.MaxAlt >= altitude && conn.ConnectedVia.MinAlt <= altitude)
                        return conn.ConnectedVia;
            return null;
        }
        /// <summary>
        /// Returns Code, so lists and debug views show the waypoint code.
        /// </summary>
        public override string ToString()
        {
            return Code;
        }
        /// <summary>
        /// One-element arrays hold pathfinding state; NonSerialized, so they are recreated after
        /// deserialization.
        /// </summary>
        [NonSerialized]
        public double[] distanceToEnd = new double[1];
        [NonSerialized]
        public bool[] visited = new bool[1];
        [NonSerialized]
        public NAV_WAYPOINT[] usedInPath = new NAV_WAYPOINT[1];
        [NonSerialized]
        public double[] currentDistance = new double[1];
        [NonSerialized]
        public bool[] connectedVIAUpper = new bool[1];
        [NonSerialized]
        public bool[] Merged = new bool[1];
        [NonSerialized]
        public int[] maxAltatWaypoint = new int[1];
        //Save Path pathfinding calculations

        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            // Deserialization does not run field initializers, so without these lines the arrays
            // would be null and any access to index 0 would throw.
            distanceToEnd = new double[1];
            visited = new bool[1];
            usedInPath = new NAV_WAYPOINT[1];
            currentDistance = new double[1];
            connectedVIAUpper = new bool[1];
            Merged = new bool[1];
            maxAltatWaypoint = new int[1];
        }
    }
}
