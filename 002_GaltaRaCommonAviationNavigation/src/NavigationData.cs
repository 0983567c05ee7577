/*
 * Keeps a navigation graph of waypoints, FIRs and airways and finds routes between airports with
 * an A* search over waypoint connections. The search skips FIRs closed by avoidance rules and
 * raises a segment's cost when its type or altitude band does not fit the flight. Search state
 * lives in arrays on each waypoint at a caller-chosen index, so a search with another index keeps
 * its own values. Connections come from the dataset, from Eurocontrol FRA points and from a DCT
 * resource file. FIRs must be loaded before those two builders run, because each new segment takes
 * the FIR containing its midpoint. The dataset can be saved to and loaded from a binary cache, and
 * FR24 CSV tracks can be turned into points or nearby waypoints.
 */
using GaltaRa.Utilities.General;
using System.ComponentModel;
using GaltaRa.Common.Aviation.Airports;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using GaltaRa.Common.Aviation.Navigation.Dataprovider;
using ClosedXML.Excel;
using System;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Globalization;
using GaltaRa.Common.FlightSimulator.Flightplans;
using System.Collections.Generic;
using System.Reflection;

namespace GaltaRa.Common.Aviation.Navigation
{
    /// <summary>
    /// Abstract base shared by navigation providers. It raises PropertyChanged for IsUpToDate and
    /// for CurrentAStartWaypint, which changes on every node the search expands.
    /// </summary>
    public abstract class NavigationData : INotifyPropertyChanged
    {
        private bool isuptodate = false;

        public bool IsUpToDate
        {
            get { return isuptodate; }
            // Notifies on every set, even when the value does not change.
            set { isuptodate = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Cache folder under the PROGRAMDATA environment variable; saveCache writes Cycle plus
        /// ".lanvora" here and does not create the folder, so it must already exist.
        /// </summary>
        internal static readonly string NAV_CACHE_DIRECTORY = System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("PROGRAMDATA"), @"GaltaRa\Nav\AIRAC");

        /// <summary>
        /// Names the cache file written by saveCache, so two datasets with the same Cycle overwrite
        /// each other.
        /// </summary>
        public string Cycle = "0000";

        public string LANVORAAirspaceDB = "19000000_0000";

        /// <summary>
        /// A ConcurrentBag because the FRA background workers add airways in parallel without
        /// taking the lock they use for waypoint connections.
        /// </summary>
        public ConcurrentBag<NAV_AIRWAY> Airways { get; internal set; } = new ConcurrentBag<NAV_AIRWAY>();

        /// <summary>
        /// Read by GetGlobalClosedFIR for fixed closures and by GetShortestPathAstar for departure
        /// and destination based closures and for per-country lifting.
        /// </summary>
        public List<AvoidanceRule_FIR> AvoidanceRules_FIR { get; } = new List<AvoidanceRule_FIR>();

        public NAV_WAYPOINT[] Waypoints
        {
            get
            {
                // Returns a new array on every call, so adding to it does not change the dataset;
                // use NavigationDataSet.Waypoints to add. The elements are the same waypoint
                // objects, so changes to them do reach the dataset. Calls inside loops copy the
                // whole set each time.
                return NavigationDataSet.Waypoints.ToArray();
            }
        }

        public NAV_FIR[] FIRs
        {
            get
            {
                // Copies the FIR list on each call; the point-in-polygon loops below scan this
                // copy in list order and keep the first polygon that matches.
                return NavigationDataSet.FIRs.ToArray();
            }
        }

        /// <summary>
        /// The whole object is replaced by loadFromCache, and the FRA workers lock on it. A lock
        /// taken on the old instance does not guard a dataset loaded afterwards.
        /// </summary>
        public NavigationDataSet NavigationDataSet { get; set; } = new NavigationDataSet();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, which is why AstarSearch passes
        /// the name explicitly when it calls from outside the property.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName]string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Auto-property without notification; AstarSearch sets it for each node it expands and
        /// then raises PropertyChanged itself.
        /// </summary>
        public NAV_WAYPOINT CurrentAStartWaypint { get; set; }

        /// <summary>
        /// Makes sure the airport has an "APT" waypoint. It first matches the code exactly and
        /// case-sensitively, then any APT waypoint closer than 1 by GeoPoint.distance. If neither
        /// is found, it adds a new airport waypoint at the airport's location.
        /// </summary>
        public void CheckIfAirportIncluded (Airport airport)
        {
            NAV_WAYPOINT wp = null;
            try
            {
                // First throws when nothing matches; the empty catch turns that into a null wp,
                // which means the next lookup is tried.
                wp = NavigationDataSet.Waypoints.Where(n => n.Code == airport.ID && n.Type == "APT").First();
            }
            catch { }

            if (wp != null)
            {
                return;
            }

            try
            {
                wp = NavigationDataSet.Waypoints.Where(n => airport.Location.distance(new GeoPoint(n.Latitude, n.Longitude)) < 1 && n.Type == "APT").First();
            }
            catch { }

            if (wp != null)
            {
                return;
            }

            // The new airport waypoint has no SID or associated waypoints, so AstarSearch will
            // seed from the waypoints within 40 of it.
            wp = new NAV_WAYPOINT_AIRPORT()
            {
                Code = airport.ID,
                Latitude = airport.Location.getLAT(),
                Longitude = airport.Location.getLON(),
                Type = "APT"
            };
            NavigationDataSet.Waypoints.Add(wp);
        }

        /// <summary>
        /// Picks a route type from the flight level, runs the A* search with the altitude in feet,
        /// then drops the second and the second-to-last points of the result.
        /// </summary>
        public List<NAV_WAYPOINT> GetPathForLeg(GaltaRa.Common.FlightSimulator.Flightplans.Leg flight, bool cached, List<NAV_FIR> avoidFIRsGlobal, bool ignoreClosedFIRforDepAndDes, int index)
        {
            // The initial 7 is always overwritten: levels below 180 give 5 and all others give 6,
            // so FL350 gives 6.
            int routetype = 7;
            if (flight.FlightLevel < 180)
                routetype = 5;
            else
                routetype = 6;
            NavigationLogger.logStackTrace(DateTime.Now.ToString() + " - Route: " + flight.DepartureAirport.ID + " - " + flight.ArrivalAirport.ID);
            // Flight levels are hundreds of feet, so FL350 is searched at 35000.
            List<NAV_WAYPOINT> path = GetShortestPathAstar(flight.DepartureAirport, flight.ArrivalAirport, routetype, flight.FlightLevel * 100, cached, avoidFIRsGlobal, ignoreClosedFIRforDepAndDes, index);
            try
            {
                // For [DEP, A, B, C, ARR], RemoveAt(1) gives [DEP, B, C, ARR] and RemoveAt(Count -
                // 2) then gives [DEP, B, ARR]. If a list is too short, the
                // ArgumentOutOfRangeException is swallowed.
                path.RemoveAt(1);
            }
            catch { }
            try
            {
                path.RemoveAt((path.Count - 2));
            }
            catch { }
            return path;
        }

        /// <summary>
        /// Collects FIRs that are always closed plus those closed to operators from the given
        /// country. The result is meant for the avoidFIRsGlobal argument of the search.
        /// </summary>
        public List<NAV_FIR> GetGlobalClosedFIR (string countryOfOperator)
        {
            List<NAV_FIR> avoids = new List<NAV_FIR>();

            // This first pass does not check for duplicates, so two always-closed rules for one
            // FIR add it twice.
            foreach (AvoidanceRule_FIR fir in AvoidanceRules_FIR.Where(n => n.Closed_Always))
            {
                avoids.Add(fir.FIR);
            }
            
            // Operator-based closures are added only if not already present. The country string
            // must equal an entry in ClosedForOperatorsFrom exactly.
            foreach (AvoidanceRule_FIR fir in AvoidanceRules_FIR)
            {
                if (fir.ClosedForOperatorsFrom.Contains(countryOfOperator))
                    if (!avoids.Contains(fir.FIR))
                        avoids.Add(fir.FIR);
            }
            return avoids;
        }

        /// <summary>
        /// Resolves both airports to APT waypoints, assigns their FIRs and builds the avoided-FIR
        /// list. It then resets this index's search state, runs AstarSearch and rebuilds the route
        /// from the predecessor chain. It throws ClosedAirspaceException when the departure or
        /// destination FIR is avoided and ignoreClosedFIRforDepAndDes is false. When no chain
        /// reaches the start, it returns just [start, end].
        /// </summary>
        public List<NAV_WAYPOINT> GetShortestPathAstar(GaltaRa.Common.Aviation.Airports.Airport depApt, GaltaRa.Common.Aviation.Airports.Airport desApt, int routeType, int altitude, bool cached, List<NAV_FIR> avoidFIRsGlobal, bool ignoreClosedFIRforDepAndDes, int index)
        {
            NAV_WAYPOINT_AIRPORT start = null;
            try
            {
                // The lookup upper-cases the airport ID. A matching APT waypoint that is not a
                // NAV_WAYPOINT_AIRPORT fails the cast, and the catch then falls back to the
                // proximity search.
                start = (NAV_WAYPOINT_AIRPORT)NavigationDataSet.Waypoints.Where(n => n.Code == depApt.ID.ToUpper() && n.Type == "APT").First();
            }
            catch
            {
                try
                {
                    start = (NAV_WAYPOINT_AIRPORT)NavigationDataSet.Waypoints.Where(n => depApt.Location.distance(new GeoPoint(n.Latitude, n.Longitude)) < 1 && n.Type == "APT").First();
                }
                catch
                {
                    // If both lookups fail, start stays null and the FIR check below throws a
                    // NullReferenceException out of this method.
                    NavigationLogger.logStackTrace("Unable to find Airport: " + depApt.ID);
                }
            }

            
            NAV_WAYPOINT_AIRPORT end = null;
            try
            {
                end = (NAV_WAYPOINT_AIRPORT)NavigationDataSet.Waypoints.Where(n => n.Code == desApt.ID.ToUpper() && n.Type == "APT").First();
            }
            catch
            {
                try
                {
                    end = (NAV_WAYPOINT_AIRPORT)NavigationDataSet.Waypoints.Where(n => desApt.Location.distance(new GeoPoint(n.Latitude, n.Longitude)) < 1 && n.Type == "APT").First();
                }
                catch
                {
                    NavigationLogger.logStackTrace("Unable to find Airport: " + desApt.ID);
                }
            }

            // The FIR is stored on the airport waypoint, so later searches from the same airport
            // skip this polygon scan; if no polygon contains it, FIR stays null.
            if (start.FIR == null)
            {
                foreach (NAV_FIR fir in FIRs)
                {
                    if (new GeoPoint(start.Latitude, start.Longitude).IsInPolygon(fir.Polygon))
                    {
                        start.FIR = fir;
                        break;
                    }
                }
            }
            if (end.FIR == null)
            {
                foreach (NAV_FIR fir in FIRs)
                {
                    if (new GeoPoint(end.Latitude, end.Longitude).IsInPolygon(fir.Polygon))
                    {
                        end.FIR = fir;
                        break;
                    }
                }
            }

            // Works on a copy so that adding or lifting FIRs for this leg leaves the caller's
            // global list unchanged.
            List<NAV_FIR> avoidFIRs = new List<NAV_FIR>();
            avoidFIRs.AddRange(avoidFIRsGlobal);
            // A rule's FIR becomes avoided when this flight departs from one of its listed FIRs or
            // arrives in one of its listed FIRs, checked separately for start and end.
            foreach (AvoidanceRule_FIR fir in AvoidanceRules_FIR)
            {
                if (fir.NotAllowedToEnterWhenFrom.Contains(start.FIR))
                {
                    if (!avoidFIRs.Contains(fir.FIR))
                        avoidFIRs.Add(fir.FIR);
                }
                if (fir.NotAllowedToEnterWhenTo.Contains(end.FIR))
                {
                    if (!avoidFIRs.Contains(fir.FIR))
                        avoidFIRs.Add(fir.FIR);
                }
            }
            // With the flag set, departing from an avoided FIR lifts every avoided FIR that
            // belongs to the same country. Single requires exactly one rule for the start FIR and
            // otherwise throws InvalidOperationException.
            if(avoidFIRs.Contains(start.FIR))
            {
                if (!ignoreClosedFIRforDepAndDes)
                    throw new ClosedAirspaceException();
                
                string country = AvoidanceRules_FIR.Where(n => n.FIR == start.FIR).Single().Country;
                foreach(AvoidanceRule_FIR fir in AvoidanceRules_FIR.Where(n => n.Country == country))
                {
                    if (avoidFIRs.Contains(fir.FIR))
                        avoidFIRs.Remove(fir.FIR);
                }
            }
            // The same lifting for the destination. It runs after the start's lifting, so FIRs of
            // both countries can be freed for one leg.
            if (avoidFIRs.Contains(end.FIR))
            {
                if (!ignoreClosedFIRforDepAndDes)
                    throw new ClosedAirspaceException();

                string country = AvoidanceRules_FIR.Where(n => n.FIR == end.FIR).Single().Country;
                foreach (AvoidanceRule_FIR fir in AvoidanceRules_FIR.Where(n => n.Country == country))
                {
                    if (avoidFIRs.Contains(fir.FIR))
                        avoidFIRs.Remove(fir.FIR);
                }
            }
            // Resets this index's state on every dataset waypoint. distanceToEnd is the
            // straight-line heuristic to the destination, and currentDistance 0 with usedInPath
            // null marks a waypoint as not yet reached. The index must be inside each waypoint's
            // arrays.
            foreach (NAV_WAYPOINT wp in Waypoints)
            {
                wp.distanceToEnd[index] = new GeoPoint(wp.Latitude,wp.Longitude).distance(new GeoPoint(end.Latitude, end.Longitude));
                wp.currentDistance[index] = 0;
                wp.visited[index] = false;
                wp.usedInPath[index] = null;
                wp.maxAltatWaypoint[index] = 0;
            }

            // AstarSearch leaves its result only in usedInPath[index] on the waypoints; nothing is
            // returned.
            AstarSearch(start, end, routeType, altitude,avoidFIRs, index);

            bool found = false;
            List<NAV_WAYPOINT> invertedPath = new List<NAV_WAYPOINT>();
            {
                // Walks backwards from end. When a node has no predecessor, current is not
                // advanced, so the next test finds it already listed and the loop stops; a cycle
                // stops the same way.
                NAV_WAYPOINT current = end;
                while (!invertedPath.Contains(current) && current != null)
                {
                    invertedPath.Add(current);
                    if (current.usedInPath[index] != null)
                    {
                        current = current.usedInPath[index];
                    }
                }
            }
            // The route counts as found only if the backward walk ends at start; for end←B←A←start
            // the list is [end, B, A, start].
            if (invertedPath.Last() == start)
            {
                found = true;
            }
            
            //Gets full path
            List<NAV_WAYPOINT> path = new List<NAV_WAYPOINT>();
            if (found)
            {
                // This second walk has no cycle guard. It ends because a found chain reaches
                // start, whose usedInPath stays null: AstarSearch never gives start a predecessor.
                NAV_WAYPOINT current = end;
                while (current != null)
                {
                    path.Add(current);
                    current = current.usedInPath[index];
                }
                path.Reverse();
                // After the reverse the list already runs start to end when found; these checks
                // only guard the ends.
                if (path.First() != start)
                {
                    path.Insert(0, start);
                }
                if (path.Last() != end)
                {
                    path.Add(end);
                }
            }
            else
            {
                // No chain reached start, so the route is the direct pair.
                path.Add(start);
                path.Add(end);
            }

            // With cached set, the whole dataset is written to disk after every search.
            if (cached)
                saveCache();
            return path;
        }

        /// <summary>
        /// Appends the predecessors of node to list, nearest first, by recursing along usedInPath.
        /// A predecessor already in list throws a plain Exception, so a loop in the chain cannot
        /// recurse forever.
        /// </summary>
        void BuildShortestPath(List<NAV_WAYPOINT> list, NAV_WAYPOINT node, int index)
        {
            if (list.Contains(node.usedInPath[index]))
                throw new Exception();
            if (node.usedInPath[index] == null)
            {
                return;
            }
            list.Add(node.usedInPath[index]);
            BuildShortestPath(list, node.usedInPath[index], index);
        }

        /// <summary>
        /// Walks the same chain as BuildShortestPath and adds predecessors to list. It returns
        /// false only when node's own predecessor is already in list, and true otherwise.
        /// </summary>
        private bool validateShortestPath(List<NAV_WAYPOINT> list, NAV_WAYPOINT node, int index)
        {
            if (list.Contains(node.usedInPath[index]))
                return false;
            if (node.usedInPath[index] == null)
            {
                return true;
            }
            list.Add(node.usedInPath[index]);
            validateShortestPath(list, node.usedInPath[index], index);
            return true;
        }

        /// <summary>
        /// Best-first search ordered by currentDistance plus distanceToEnd. It is seeded from the
        /// start airport's SID and associated waypoints, or from nearby waypoints if those lead
        /// nowhere. It relaxes edges with penalised costs and records each improvement in
        /// usedInPath[index]. The queue is a List that is re-sorted on every pop.
        /// </summary>
        private void AstarSearch(NAV_WAYPOINT_AIRPORT start, NAV_WAYPOINT_AIRPORT end, int routeType, int altitude, List<NAV_FIR> avoidFIRs, int index)
        {
            //initial values
            start.currentDistance[index] = 0;

            List<NAV_WAYPOINT> queue = new List<NAV_WAYPOINT>();
            // Seeds are the airport's SID waypoints first, then its associated waypoints;
            // duplicates are kept.
            queue.AddRange(start.SID_Waypoints);
            queue.AddRange(start.AssociatedWaypoints);

            List<NAV_WAYPOINT> wpToBeRemoved = new List<NAV_WAYPOINT>();
            // Removals are collected first because a List cannot be changed while foreach walks
            // it. Dead ends and seeds inside avoided FIRs go; a seed with a null FIR stays.
            foreach (NAV_WAYPOINT wp in queue)
            {
                if (wp.Connections.Count == 0)
                    wpToBeRemoved.Add(wp);
                else if (wp.FIR != null)
                {
                    if (avoidFIRs.Contains(wp.FIR))
                    {
                        wpToBeRemoved.Add(wp);
                    }
                }
            }
            foreach (NAV_WAYPOINT toRemove in wpToBeRemoved)
                queue.Remove(toRemove);
            // The dead ends are already gone, so this is true only when the queue is empty (0 ==
            // 0). That happens when the airport had no usable seeds.
            if (queue.Count(n => n.Connections.Count() == 0) == queue.Count)
            {
                queue.Clear();
                // Falls back to every waypoint within 40 of the start that is not in an avoided
                // FIR. This can include the start itself, which the seeding loop then skips.
                List<NAV_WAYPOINT> potWP = Waypoints.Where(n =>
                {
                    GeoPoint p1 = new GeoPoint(n.Latitude, n.Longitude);
                    GeoPoint p2 = new GeoPoint(start.Latitude, start.Longitude);
                    return p1.distance(p2) <= 40 && !avoidFIRs.Contains(n.FIR);
                }).ToList();
                queue.AddRange(potWP);
            }

            // Each seed gets its straight-line distance from the start as its cost so far, and
            // start as its predecessor, so the backward walk can reach start.
            foreach (NAV_WAYPOINT wp in queue)
            {
                if (wp != start)
                {
                    GeoPoint p1 = new GeoPoint(wp.Latitude, wp.Longitude);
                    GeoPoint p2 = new GeoPoint(start.Latitude, start.Longitude);
                    wp.currentDistance[index] = p1.distance(p2);
                    wp.usedInPath[index] = start;
                }
            }
            GeoPoint point1 = new GeoPoint(start.Latitude, start.Longitude);
            GeoPoint point2 = new GeoPoint(end.Latitude, end.Longitude);
            double est = point1.distance(point2);
            while (queue.Any())
            {
                try
                {
                    // OrderBy is stable, so entries with equal cost keep their insertion order.
                    // Sorting the whole list on each pass costs n log n per pop.
                    queue = queue.OrderBy(x => x.currentDistance[index] + x.distanceToEnd[index]).ToList();

                    NAV_WAYPOINT currentWaypoint = queue.First();
                    queue.Remove(currentWaypoint);

                    // Entries can be queued before their FIR is checked, such as end or fallback
                    // seeds, so avoided ones are dropped here when they are popped.
                    if (avoidFIRs.Contains(currentWaypoint.FIR))
                    {
                        continue;
                    }

                    CurrentAStartWaypint = currentWaypoint;
                    NotifyPropertyChanged("CurrentAStartWaypint");

                    // Neighbours are first filtered by routeType and altitude. If that leaves
                    // nothing, or only one airport, all connections are used so the search does
                    // not stall.
                    List<NAV_WAYPOINT> connectedWaypoints = currentWaypoint.GetConnectedWaypoints(routeType, altitude).ToList();
                    if (connectedWaypoints.Count == 0 || (connectedWaypoints.Count == 1 && connectedWaypoints[0].Type == "APT"))
                    {
                        connectedWaypoints = currentWaypoint.GetConnectedWaypoints().ToList();
                    }
                    foreach (NAV_WAYPOINT wp in connectedWaypoints)
                    {
                        if (wp != null && wp.distanceToEnd != null)
                        {
                            // A zero distanceToEnd on a waypoint other than end means it was not
                            // reset for this search, so the heuristic is computed on first
                            // contact.
                            if (wp.distanceToEnd[index] == 0 && wp != end)
                            {
                                wp.distanceToEnd[index] = new GeoPoint(wp.Latitude, wp.Longitude).distance(new GeoPoint(end.Latitude, end.Longitude));
                            }

                            NAV_AIRWAY_SEGMENT airwaySegment = null;
                            // The base cost is the great-circle leg length; the segment found
                            // between the two waypoints then scales it.
                            double cost = new GeoPoint(currentWaypoint.Latitude, currentWaypoint.Longitude).distance(new GeoPoint(wp.Latitude, wp.Longitude));
                            if (airwaySegment == null)
                            {
                                airwaySegment = currentWaypoint.GetSegment(wp, routeType, altitude);
                            }

                            if (airwaySegment != null)
                            {
                                // A segment whose midpoint lies in an avoided FIR is not used,
                                // even if both of its ends are outside.
                                if (avoidFIRs.Contains(airwaySegment.FIR))
                                {
                                    continue;
                                }
                                // The penalties are checked in order and only the first that
                                // applies is used. Airway IDs with "-" between two three-character
                                // codes cost ×3. Then a type mismatch, where neither side is 7 and
                                // the route is not 7, costs ×2, and ×4 if the segment also tops
                                // out below the altitude. Otherwise a segment topping out below
                                // the altitude costs ×2. For example, 100 on a type-5 segment with
                                // MaxAlt 24000, flown as route type 6 at 35000, costs 400.
                                if (airwaySegment.Airway.Contains("-") && airwaySegment.End.Length == 3 && airwaySegment.Start.Length == 3)
                                {
                                    cost *= 3.0;
                                }
                                else if ((airwaySegment.Type != routeType && routeType != 7 && airwaySegment.Type != 7))
                                {
                                    cost *= 2.0;
                                    if (airwaySegment.MaxAlt < altitude)
                                    {
                                        cost *= 2.0;
                                    }
                                }
                                else if ((airwaySegment.MaxAlt < altitude))
                                {
                                    cost *= 2.0;
                                }
                                else if (airwaySegment.Type == routeType || routeType == 7 || airwaySegment.Type == 7)
                                {
                                    // Multiplying by 1 leaves the cost unchanged, so a segment
                                    // whose MinAlt is above the altitude gets no penalty here.
                                    if (airwaySegment.MinAlt <= altitude && airwaySegment.MaxAlt >= altitude)
                                        cost *= 1.0;
                                }
                            }


                            double alternativeDistance = currentWaypoint.currentDistance[index] + cost;
                            // A zero currentDistance means not yet reached, except for start,
                            // which keeps zero and can never be relaxed. Otherwise the new cost
                            // must be strictly lower to replace the old one.
                            if ((wp.currentDistance[index] == 0 && wp != start) || alternativeDistance < wp.currentDistance[index])
                            {
                                // Refuses to make a waypoint the predecessor of its own
                                // predecessor, which would form a two-node loop A→B→A.
                                if (currentWaypoint.usedInPath[index] != wp)
                                {
                                    wp.currentDistance[index] = alternativeDistance;
                                    wp.usedInPath[index] = currentWaypoint;
                                    if (airwaySegment != null)
                                        wp.maxAltatWaypoint[index] = airwaySegment.MaxAlt;
                                    // Once any waypoint within 80 of the destination improves, end
                                    // is queued with that waypoint as predecessor, and end's cost
                                    // is left at 0. Its sort key is then 0 + 0, so it is popped
                                    // next and the loop breaks at the end check. The route
                                    // therefore finishes with a direct leg from the first such
                                    // waypoint.
                                    if (wp.distanceToEnd[index] < 80 && wp != end)
                                    {
                                        queue.Add(end);
                                        end.usedInPath[index] = wp;
                                    }
                                }

                                // start is never queued here, and the Contains check keeps wp from
                                // being queued twice through this branch.
                                if (!queue.Contains(wp) && wp != start)
                                {
                                    queue.Add(wp);
                                }
                            }
                        }
                    }
                    // The end check comes after end's neighbours are relaxed, so popping end
                    // finishes that expansion before the loop stops.
                    currentWaypoint.visited[index] = true;
                    if (currentWaypoint == end)
                        break;
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Replaces the whole dataset with the cached one; the binder limits which types the file
        /// may contain. FileShare.None makes the open fail while another handle has the file open.
        /// Deserialization errors are not caught here.
        /// </summary>
        protected void loadFromCache(string path)
        {
            IFormatter formatter = new BinaryFormatter() { Binder = new NavigationCacheBinder() };
            using (Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                NavigationDataSet = (NavigationDataSet)formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// The cache folder is shared by all users, so a cache may only hold the navigation types,
        /// their lists and GeoPoint; any other type in the file stops the load.
        /// </summary>
        private sealed class NavigationCacheBinder : SerializationBinder
        {
            /// <summary>
            /// The throwOnError argument makes an unknown type name throw here instead of returning
            /// null.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, true);
                if (!IsAllowed(type))
                    throw new SerializationException("Type not allowed in a navigation cache: " + type);
                return type;
            }

            /// <summary>
            /// Recurses through arrays and generic arguments. List&lt;NAV_WAYPOINT&gt; and
            /// NAV_WAYPOINT[] pass, while any other generic definition, such as a Dictionary, is
            /// rejected.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                if (type.IsGenericType)
                    return type.GetGenericTypeDefinition() == typeof(List<>) && type.GetGenericArguments().All(IsAllowed);
                // Allowed leaves are primitives, string, GeoPoint and any type from the assembly
                // that defines NavigationDataSet.
                return type.IsPrimitive || type == typeof(string) || type == typeof(GeoPoint) || type.Assembly == typeof(NavigationDataSet).Assembly;
            }
        }

        /// <summary>
        /// Deletes any existing file for this Cycle before writing, so a crash during Serialize
        /// leaves no cache for the cycle.
        /// </summary>
        public void saveCache()
        {
            string path = Path.Combine(NAV_CACHE_DIRECTORY, Cycle + ".lanvora");
            if (File.Exists(path))
                File.Delete(path);
            BinaryFormatter formatter = new BinaryFormatter();
            using (Stream stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
            {
                formatter.Serialize(stream, NavigationDataSet);
            }
        }


        /// <summary>
        /// Merges Eurocontrol free-route data into the graph in two phases. First, each FRA point
        /// is matched to a dataset waypoint or added as a new one, and its arrival and departure
        /// airport codes are resolved. Then one BackgroundWorker per FRA builds "A-B" airways of
        /// type 7 between its points and links airports to entry and exit points. The method blocks
        /// until every worker finishes.
        /// </summary>
        internal void ReadEurocontrolFRAExcel()
        {
            Eurocontrol eurocontrol = new Eurocontrol();
            // Written once the Eurocontrol instance is constructed; its FRAs are read from that
            // instance.
            NavigationLogger.logStackTrace("\t\tDownloaded Data");

            List<System.ComponentModel.BackgroundWorker> workers = new List<System.ComponentModel.BackgroundWorker>();
            foreach (FRA frafile in eurocontrol.FRAs)
            {

                foreach (FRA_Waypoint frawp in frafile.Waypoints)
                {

                    

                    // A single code match is taken as it is, and the FRA point takes that
                    // waypoint's coordinates. With no match, a new waypoint is created at the FRA
                    // coordinates.
                    List<NAV_WAYPOINT> exist = NavigationDataSet.Waypoints.Where(n => n.Code == frawp.Name).ToList();
                    if (exist.Count == 1)
                    {
                        frawp.Latitude = exist[0].Latitude;
                        frawp.Longitude = exist[0].Longitude;
                        frawp.NAV_WAYPOINT = exist[0];
                    }
                    else if (exist.Count == 0)
                    {
                        // The new waypoint gets no Type, so airport lookups that need "APT" never
                        // match it.
                        NAV_WAYPOINT wp = new NAV_WAYPOINT();
                        wp.Code = frawp.Name;
                        wp.Latitude = frawp.Latitude;
                        wp.Longitude = frawp.Longitude;
                        frawp.NAV_WAYPOINT = wp;
                        NavigationDataSet.Waypoints.Add(wp);
                    }
                    else
                    {
                        // With several waypoints sharing the code, only those closer than 1 to the
                        // FRA coordinates are kept. Exactly one is reused; none, or still more
                        // than one, leads to a new waypoint.
                        exist = exist.Where(n => new GeoPoint(n.Latitude, n.Longitude).distance(new GeoPoint(frawp.Latitude, frawp.Longitude)) < 1).ToList();

                        if (exist.Count == 1)
                        {
                            frawp.Latitude = exist[0].Latitude;
                            frawp.Longitude = exist[0].Longitude;
                            frawp.NAV_WAYPOINT = exist[0];
                        }
                        else
                        {
                            NAV_WAYPOINT wp = new NAV_WAYPOINT();
                            wp.Code = frawp.Name;
                            wp.Latitude = frawp.Latitude;
                            wp.Longitude = frawp.Longitude;
                            frawp.NAV_WAYPOINT = wp;
                            NavigationDataSet.Waypoints.Add(wp);
                        }
                    }




                    // Airport codes must match APT waypoints exactly. Empty codes are skipped, and
                    // unknown codes or failed casts are swallowed, so such airports are just left
                    // out.
                    if (frawp.Arrival)
                    {
                        foreach (string apt in frawp.ArrivalAirports)
                        {
                            if (apt == "")
                                continue;
                            try
                            {
                                frawp.NAV_ArrivalAirports.Add((NAV_WAYPOINT_AIRPORT)NavigationDataSet.Waypoints.Where(n => n.Code == apt && n.Type == "APT").First());
                            }
                            catch { }
                        }
                    }
                    if (frawp.Departure)
                    {
                        foreach (string apt in frawp.DepartureAirports)
                        {
                            if (apt == "")
                                continue;
                            try
                            {
                                frawp.NAV_DepartureAirports.Add((NAV_WAYPOINT_AIRPORT)NavigationDataSet.Waypoints.Where(n => n.Code == apt && n.Type == "APT").First());
                            }
                            catch { }
                        }
                    }
                }
            }
            NavigationLogger.logStackTrace("\t\tBuild FRA");
            foreach (FRA fra in eurocontrol.FRAs)
            {
                NavigationLogger.logStackTrace("\t\t\t" + fra.Name);
                // The workers run in parallel. Changes to shared waypoint connections and airport
                // lists happen inside lock(NavigationDataSet), while Airways is a concurrent bag
                // written outside the lock.
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (s, args) =>
                {
                    // Local to this worker. Each FRA point is handled by the first region that
                    // matches it, in the order entry and exit, entry, exit, intermediate, and
                    // later regions skip it.
                    List<FRA_Waypoint> handled = new List<FRA_Waypoint>();
                    #region Entry - Exit
                    // Points that are both entry and exit link to every exit point and to every
                    // intermediate point that serves arrivals or departures.
                    foreach (FRA_Waypoint wp in fra.Waypoints.Where(n => n.Entry && n.Exit && !handled.Contains(n)))
                    {
                        try
                        {
                            foreach (FRA_Waypoint wp2 in fra.Waypoints.Where(n => n.Exit == true || (n.Intermediate == true && (n.Arrival == true || n.Departure == true))))
                            {
                                try
                                {
                                    // The "-" in this ID is what AstarSearch looks for when it
                                    // applies its ×3 cost to links between two three-character
                                    // codes.
                                    NAV_AIRWAY airway = new NAV_AIRWAY();
                                    airway.ID = wp.Name + "-" + wp2.Name;
                                    // The altitude band comes from the first point. Direction 1 is
                                    // stored as a single connection from wp to wp2, and Direction
                                    // 0 as connections both ways.
                                    NAV_AIRWAY_SEGMENT segment = new NAV_AIRWAY_SEGMENT()
                                    {
                                        Airway = airway.ID,
                                        Direction = 1,
                                        Type = 7,
                                        Start = wp.NAV_WAYPOINT.Code,
                                        End = wp2.NAV_WAYPOINT.Code,
                                        MinAlt = wp.MinAltitude,
                                        MaxAlt = wp.MaxAltitude
                                    };
                                    // Links to intermediate points, or to points that are both
                                    // entry and exit, are made two-way.
                                    if (wp2.Intermediate)
                                    {
                                        segment.Direction = 0;
                                    }
                                    else if (wp2.Exit == true && wp2.Entry == true)
                                    {
                                        segment.Direction = 0;
                                    }
                                    airway.segments.Add(segment);
                                    Airways.Add(airway);
                                    // Waypoint connection lists are shared between FRAs and are
                                    // not thread-safe, hence the common lock.
                                    lock (this.NavigationDataSet)
                                    {
                                        if (segment.Direction == 0)
                                        {
                                            wp.NAV_WAYPOINT.Connections.Add(new NAV_WAYPOINT_CONNECTION() { ConnectedWaypoint = wp2.NAV_WAYPOINT, ConnectedVia = segment });
                                            wp2.NAV_WAYPOINT.Connections.Add(new NAV_WAYPOINT_CONNECTION() { ConnectedWaypoint = wp.NAV_WAYPOINT, ConnectedVia = segment });
                                        }
                                        else if (segment.Direction == 1)
                                        {
                                            wp.NAV_WAYPOINT.Connections.Add(new NAV_WAYPOINT_CONNECTION() { ConnectedWaypoint = wp2.NAV_WAYPOINT, ConnectedVia = segment });
                                        }
                                    }

                                    // The segment's FIR is the first FIR whose polygon holds the
                                    // midpoint of the leg, or null if none does. The temporary
                                    // waypoint is never added to the dataset.
                                    GeoPoint p1 = new GeoPoint(wp.NAV_WAYPOINT.Latitude, wp.NAV_WAYPOINT.Longitude);
                                    GeoPoint p2 = new GeoPoint(wp2.NAV_WAYPOINT.Latitude, wp2.NAV_WAYPOINT.Longitude);
                                    GeoPoint pInter = p1.IntermediatePoint(p2, p1.distance(p2) / 2);
                                    NAV_WAYPOINT wpInter = new NAV_WAYPOINT() { Latitude = pInter.getLAT(), Longitude = pInter.getLON() };

                                    foreach (NAV_FIR fir in FIRs)
                                    {
                                        if (new GeoPoint(wpInter.Latitude, wpInter.Longitude).IsInPolygon(fir.Polygon))
                                        {
                                            segment.FIR = fir;
                                            break;
                                        }
                                    }
                                }
                                catch { }
                            }
                            // Once the links are built, the point is added to each arrival
                            // airport's STAR connections and to each departure airport's
                            // sid_waypoints, skipping entries already present.
                            lock (this.NavigationDataSet)
                            {
                                foreach (NAV_WAYPOINT_AIRPORT apt in wp.NAV_ArrivalAirports)
                                {
                                    if (!wp.NAV_WAYPOINT.connectedSTARAirports.Contains(apt))
                                    {
                                        wp.NAV_WAYPOINT.connectedSTARAirports.Add(apt);
                                    }
                                }
                                foreach (NAV_WAYPOINT_AIRPORT apt in wp.NAV_DepartureAirports)
                                {
                                    if (!apt.sid_waypoints.Contains(wp.NAV_WAYPOINT))
                                    {
                                        apt.sid_waypoints.Add(wp.NAV_WAYPOINT);
                                    }
                                }
                            }
                        }
                        catch { }
                        // The point is marked handled even if building its links threw part-way.
                        handled.Add(wp);
                    }
                    #endregion

                    #region Entry - Point
                    // Entry-only points get one-way links to intermediate arrival and departure
                    // points.
                    foreach (FRA_Waypoint wp in fra.Waypoints.Where(n => n.Entry && !handled.Contains(n)))
                    {
                        try
                        {
                            foreach (FRA_Waypoint wp2 in fra.Waypoints.Where(n => n.Intermediate == true && (n.Arrival == true || n.Departure == true)))
                            {
                                try
                                {
                                    NAV_AIRWAY airway = new NAV_AIRWAY();
                                    airway.ID = wp.Name + "-" + wp2.Name;
                                    NAV_AIRWAY_SEGMENT segment = new NAV_AIRWAY_SEGMENT()
                                    {
                                        Airway = airway.ID,
                                        Direction = 1,
                                        Type = 7,
                                        Start = wp.NAV_WAYPOINT.Code,
                                        End = wp2.NAV_WAYPOINT.Code,
                                        MinAlt = wp.MinAltitude,
                                        MaxAlt = wp.MaxAltitude
                                    };
                                    airway.segments.Add(segment);
                                    Airways.Add(airway);

                                    lock (this.NavigationDataSet)
                                    {
                                        wp.NAV_WAYPOINT.Connections.Add(new NAV_WAYPOINT_CONNECTION() { ConnectedWaypoint = wp2.NAV_WAYPOINT, ConnectedVia = segment });
                                    }

                                    GeoPoint p1 = new GeoPoint(wp.NAV_WAYPOINT.Latitude, wp.NAV_WAYPOINT.Longitude);
                                    GeoPoint p2 = new GeoPoint(wp2.NAV_WAYPOINT.Latitude, wp2.NAV_WAYPOINT.Longitude);
                                    GeoPoint pInter = p1.IntermediatePoint(p2, p1.distance(p2) / 2);
                                    NAV_WAYPOINT wpInter = new NAV_WAYPOINT() { Latitude = pInter.getLAT(), Longitude = pInter.getLON() };

                                    foreach (NAV_FIR fir in FIRs)
                                    {
                                        if (new GeoPoint(wpInter.Latitude, wpInter.Longitude).IsInPolygon(fir.Polygon))
                                        {
                                            segment.FIR = fir;
                                            break;
                                        }
                                    }
                                }
                                catch { }
                            }
                            lock (this.NavigationDataSet)
                            {
                                foreach (NAV_WAYPOINT_AIRPORT apt in wp.NAV_ArrivalAirports)
                                {
                                    if (!wp.NAV_WAYPOINT.connectedSTARAirports.Contains(apt))
                                    {
                                        wp.NAV_WAYPOINT.connectedSTARAirports.Add(apt);
                                    }
                                }
                                foreach (NAV_WAYPOINT_AIRPORT apt in wp.NAV_DepartureAirports)
                                {
                                    if (!apt.sid_waypoints.Contains(wp.NAV_WAYPOINT))
                                    {
                                        apt.sid_waypoints.Add(wp.NAV_WAYPOINT);
                                    }
                                }
                            }
                        }
                        catch { }
                        handled.Add(wp);
                    }
                    #endregion

                    #region Exit - Point
                    // Exit points use Direction 2. The connection is added to the intermediate
                    // point towards the exit point, the reverse of Start and End.
                    foreach (FRA_Waypoint wp in fra.Waypoints.Where(n => n.Exit && !handled.Contains(n)))
                    {
                        try
                        {
                            foreach (FRA_Waypoint wp2 in fra.Waypoints.Where(n => n.Intermediate == true && (n.Arrival == true || n.Departure == true)))
                            {
                                try
                                {
                                    NAV_AIRWAY airway = new NAV_AIRWAY();
                                    airway.ID = wp.Name + "-" + wp2.Name;
                                    NAV_AIRWAY_SEGMENT segment = new NAV_AIRWAY_SEGMENT()
                                    {
                                        Airway = airway.ID,
                                        Direction = 2,
                                        Type = 7,
                                        Start = wp.NAV_WAYPOINT.Code,
                                        End = wp2.NAV_WAYPOINT.Code,
                                        MinAlt = wp.MinAltitude,
                                        MaxAlt = wp.MaxAltitude
                                    };
                                    airway.segments.Add(segment);
                                    Airways.Add(airway);

                                    lock (this.NavigationDataSet)
                                    {
                                        wp2.NAV_WAYPOINT.Connections.Add(new NAV_WAYPOINT_CONNECTION() { ConnectedWaypoint = wp.NAV_WAYPOINT, ConnectedVia = segment });
                                    }

                                    GeoPoint p1 = new GeoPoint(wp.NAV_WAYPOINT.Latitude, wp.NAV_WAYPOINT.Longitude);
                                    GeoPoint p2 = new GeoPoint(wp2.NAV_WAYPOINT.Latitude, wp2.NAV_WAYPOINT.Longitude);
                                    GeoPoint pInter = p1.IntermediatePoint(p2, p1.distance(p2) / 2);
                                    NAV_WAYPOINT wpInter = new NAV_WAYPOINT() { Latitude = pInter.getLAT(), Longitude = pInter.getLON() };

                                    foreach (NAV_FIR fir in FIRs)
                                    {
                                        if (new GeoPoint(wpInter.Latitude, wpInter.Longitude).IsInPolygon(fir.Polygon))
                                        {
                                            segment.FIR = fir;
                                            break;
                                        }
                                    }
                                }
                                catch { }
                            }
                            lock (this.NavigationDataSet)
                            {
                                foreach (NAV_WAYPOINT_AIRPORT apt in wp.NAV_ArrivalAirports)
                                {
                                    if (!wp.NAV_WAYPOINT.connectedSTARAirports.Contains(apt))
                                    {
                                        wp.NAV_WAYPOINT.connectedSTARAirports.Add(apt);
                                    }
                                }
                                foreach (NAV_WAYPOINT_AIRPORT apt in wp.NAV_DepartureAirports)
                                {
                                    if (!apt.sid_waypoints.Contains(wp.NAV_WAYPOINT))
                                    {
                                        apt.sid_waypoints.Add(wp.NAV_WAYPOINT);
                                    }
                                }
                            }
                        }
                        catch { }
                        handled.Add(wp);
                    }
                    #endregion

                    #region Intermediate - Point
                    // Intermediate points serving arrivals or departures are linked both ways with
                    // every other such point. The check below drops intermediates without either
                    // flag, and the same check filters wp2.
                    foreach (FRA_Waypoint wp in fra.Waypoints.Where(n => n.Intermediate && !handled.Contains(n)))
                    {
                        if (wp.Intermediate && !(wp.Departure || wp.Arrival))
                            continue;
                        try
                        {
                            foreach (FRA_Waypoint wp2 in fra.Waypoints.Where(n => n.Intermediate == true))
                            {
                                if (wp2.Intermediate && !(wp2.Departure || wp2.Arrival))
                                    continue;
                                try
                                {
                                    NAV_AIRWAY airway = new NAV_AIRWAY();
                                    airway.ID = wp.Name + "-" + wp2.Name;
                                    NAV_AIRWAY_SEGMENT segment = new NAV_AIRWAY_SEGMENT()
                                    {
                                        Airway = airway.ID,
                                        Direction = 0,
                                        Type = 7,
                                        Start = wp.NAV_WAYPOINT.Code,
                                        End = wp2.NAV_WAYPOINT.Code,
                                        MinAlt = wp.MinAltitude,
                                        MaxAlt = wp.MaxAltitude
                                    };
                                    airway.segments.Add(segment);
                                    Airways.Add(airway);

                                    lock (this.NavigationDataSet)
                                    {
                                        wp.NAV_WAYPOINT.Connections.Add(new NAV_WAYPOINT_CONNECTION() { ConnectedWaypoint = wp2.NAV_WAYPOINT, ConnectedVia = segment });
                                        wp2.NAV_WAYPOINT.Connections.Add(new NAV_WAYPOINT_CONNECTION() { ConnectedWaypoint = wp.NAV_WAYPOINT, ConnectedVia = segment });
                                    }

                                    GeoPoint p1 = new GeoPoint(wp.NAV_WAYPOINT.Latitude, wp.NAV_WAYPOINT.Longitude);
                                    GeoPoint p2 = new GeoPoint(wp2.NAV_WAYPOINT.Latitude, wp2.NAV_WAYPOINT.Longitude);
                                    GeoPoint pInter = p1.IntermediatePoint(p2, p1.distance(p2) / 2);
                                    NAV_WAYPOINT wpInter = new NAV_WAYPOINT() { Latitude = pInter.getLAT(), Longitude = pInter.getLON() };

                                    foreach (NAV_FIR fir in FIRs)
                                    {
                                        if (new GeoPoint(wpInter.Latitude, wpInter.Longitude).IsInPolygon(fir.Polygon))
                                        {
                                            segment.FIR = fir;
                                            break;
                                        }
                                    }
                                }
                                catch { }
                            }
                            lock (this.NavigationDataSet)
                            {
                                foreach (NAV_WAYPOINT_AIRPORT apt in wp.NAV_ArrivalAirports)
                                {
                                    if (!wp.NAV_WAYPOINT.connectedSTARAirports.Contains(apt))
                                    {
                                        wp.NAV_WAYPOINT.connectedSTARAirports.Add(apt);
                                    }
                                }
                                foreach (NAV_WAYPOINT_AIRPORT apt in wp.NAV_DepartureAirports)
                                {
                                    if (!apt.sid_waypoints.Contains(wp.NAV_WAYPOINT))
                                    {
                                        apt.sid_waypoints.Add(wp.NAV_WAYPOINT);
                                    }
                                }
                            }
                        }
                        catch { }
                        handled.Add(wp);
                    }
                    #endregion
                };
                // The completion handler does nothing. An exception escaping DoWork is therefore
                // not logged; the worker just stops being busy.
                worker.RunWorkerCompleted += (s, args) =>
                {

                };
                workers.Add(worker);
                worker.RunWorkerAsync();
            }
            // Polls once a second, so the call returns at most about a second after the last
            // worker stops being busy.
            while (workers.Where(n => n.IsBusy == true).Count() > 0)
            {
                System.Threading.Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Reads a pipe-separated resource file stored under Resources/Navigation beside the entry
        /// assembly. Three-field lines are points: code, latitude, longitude. Longer lines are
        /// links: code, latitude and longitude for two waypoints, then a minimum and maximum
        /// altitude. Each link becomes a two-way type 7 segment. Any line that fails to parse is
        /// logged and skipped.
        /// </summary>
        internal void ReadDCTFile()
        {
            using (StreamReader sr = new StreamReader(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Resources", "Navigation","lanvora_database_nav_dct.aignav")))
            {
                string line = "";
                while ((line = sr.ReadLine()) != null)
                {
                    try
                    {
                        string[] split = line.Split('|');
                        // Numbers are parsed with the invariant culture, so the decimal point must
                        // be '.' whatever the machine's locale is.
                        if (split.Count() == 3)
                        {
                            string code = split[0];
                            double lat = double.Parse(split[1], CultureInfo.InvariantCulture);
                            double lon = double.Parse(split[2], CultureInfo.InvariantCulture);
                            // Goes through the Waypoints property, so every line copies the whole
                            // waypoint set.
                            List<NAV_WAYPOINT> existing = Waypoints.Where(n => n.Code == code).ToList();
                            // An unknown code is added. A code shared by several waypoints is
                            // added again only if none lies within 0.1 of it, and a code with
                            // exactly one existing waypoint is never added again.
                            if (existing.Count() == 0)
                            {
                                NavigationDataSet.Waypoints.Add(new NAV_WAYPOINT() { Code = code, Latitude = lat, Longitude = lon });
                                continue;
                            }
                            if (existing.Count > 1)
                            {
                                if (existing.Where(n => new GeoPoint(lat, lon).distance(new GeoPoint(n.Latitude, n.Longitude)) < 0.1).Count() == 0)
                                {
                                    NavigationDataSet.Waypoints.Add(new NAV_WAYPOINT() { Code = code, Latitude = lat, Longitude = lon });
                                    continue;
                                }
                            }

                        }
                        else
                        {
                            // Reading split[6] and split[7] needs at least eight fields; shorter
                            // lines throw IndexOutOfRangeException and are logged.
                            string minAlt = split[6];
                            string maxAlt = split[7];
                            string waypoint1 = split[0];
                            double wp1Lati = double.Parse(split[1], CultureInfo.InvariantCulture);
                            double wp1Long = double.Parse(split[2], CultureInfo.InvariantCulture);
                            string waypoint2 = split[3];
                            double wp2Lati = double.Parse(split[4], CultureInfo.InvariantCulture);
                            double wp2Long = double.Parse(split[5], CultureInfo.InvariantCulture);

                            NAV_WAYPOINT wp1 = null;
                            NAV_WAYPOINT wp2 = null;

                            List<NAV_WAYPOINT> possibleWP1 = Waypoints.Where(n => n.Code == waypoint1).ToList();
                            List<NAV_WAYPOINT> possibleWP2 = Waypoints.Where(n => n.Code == waypoint2).ToList();

                            if (possibleWP1.Count == 1)
                            {
                                wp1 = possibleWP1[0];
                            }
                            else if (possibleWP1.Count > 1)
                            {
                                // A duplicated code is narrowed to waypoints within 1 of the
                                // file's coordinates, and the first one is taken. If none is that
                                // close, [0] throws and the line is logged and skipped.
                                possibleWP1 = possibleWP1.Where(n => new GeoPoint(n.Latitude, n.Longitude).distance(new GeoPoint(wp1Lati, wp1Long)) < 1).ToList();
                                wp1 = possibleWP1[0];
                            }
                            else
                            {
                                // A link with an unknown first waypoint is skipped without adding
                                // that waypoint.
                                continue;
                            }

                            if (possibleWP2.Count == 1)
                            {
                                wp2 = possibleWP2[0];
                            }
                            else if (possibleWP2.Count > 1)
                            {
                                possibleWP2 = possibleWP2.Where(n => new GeoPoint(n.Latitude, n.Longitude).distance(new GeoPoint(wp2Lati, wp2Long)) < 1).ToList();
                                wp2 = possibleWP2[0];
                            }
                            else
                            {
                                continue;
                            }

                            NAV_AIRWAY airway = new NAV_AIRWAY();
                            airway.ID = waypoint1+"-"+waypoint2;
                            NAV_AIRWAY_SEGMENT segment = new NAV_AIRWAY_SEGMENT()
                            {
                                Airway = airway.ID,
                                Direction = 0,
                                Type = 7,
                                Start = wp1.Code,
                                End = wp2.Code
                            };
                            // The segment is shared by both connections and its altitudes are set
                            // afterwards, so both directions see the same band.
                            wp1.Connections.Add(new NAV_WAYPOINT_CONNECTION() { ConnectedWaypoint = wp2, ConnectedVia = segment });
                            wp2.Connections.Add(new NAV_WAYPOINT_CONNECTION() { ConnectedWaypoint = wp1, ConnectedVia = segment });
                            airway.segments.Add(segment);
                            // Everything after the first two characters is read as hundreds of
                            // feet; a field whose remaining digits are 245 gives 24500. "GND"
                            // gives 0 and "UNL" gives 99999.
                            if (minAlt != "GND")
                                segment.MinAlt = int.Parse(minAlt.Substring(2)) * 100;
                            else
                                segment.MinAlt = 0;
                            if (maxAlt != "UNL")
                                segment.MaxAlt = int.Parse(maxAlt.Substring(2)) * 100;
                            else
                                segment.MaxAlt = 99999;
                            Airways.Add(airway);
                            


                            // The FIR containing the leg's midpoint is stored on the segment,
                            // which lets AstarSearch skip segments crossing an avoided FIR.
                            GeoPoint p1 = new GeoPoint(wp1.Latitude, wp1.Longitude);
                            GeoPoint p2 = new GeoPoint(wp2.Latitude, wp2.Longitude);
                            GeoPoint pInter = p1.IntermediatePoint(p2, p1.distance(p2) / 2);
                            NAV_WAYPOINT wpInter = new NAV_WAYPOINT() { Latitude = pInter.getLAT(), Longitude = pInter.getLON() };

                            foreach (NAV_FIR fir in FIRs)
                            {
                                if (new GeoPoint(wpInter.Latitude, wpInter.Longitude).IsInPolygon(fir.Polygon))
                                {
                                    segment.FIR = fir;
                                    break;
                                }
                            }
                            
                        }
                    }
                    catch (Exception ex)
                    {
                        // The message and stack trace of each failed line are logged, and reading
                        // continues with the next line.
                        NavigationLogger.logStackTrace(ex.Message);
                        NavigationLogger.logStackTrace(ex.StackTrace);
                    }
                }
            }
        }
        
        /// <summary>
        /// Ignores its input and returns a new empty list.
        /// </summary>
        public List<NAV_WAYPOINT> DecodeRoute(string input)
        {
            return new List<NAV_WAYPOINT>();
        }

        /// <summary>
        /// Only works with FR24 Format - CSV
        /// </summary>
        /// <param name="filelocation"></param>
        /// <returns></returns>
        public List<NAV_WAYPOINT> CreateRouteBasedOnFR24PositionDataCSV(string filelocation)
        {
            // Reads an FR24 CSV export, skipping lines that start with "T". It keeps a point each
            // time column 7 differs from the previous row, provided column 5 is above 0. Each
            // point is then matched to the first waypoint within 2 that has more than one
            // connection. Duplicates are dropped, so the result keeps the order of first
            // appearance.
            List<GeoPoint> path = new List<GeoPoint>();
            List<NAV_WAYPOINT> usedWaypoints = new List<NAV_WAYPOINT>();
            using (StreamReader sr = new StreamReader(filelocation))
            {
                string line = "";
                int last = -1;
                while ((line = sr.ReadLine()) != null)
                {
                    if (line.StartsWith("T"))
                        continue;
                    string[] data = line.Split(',');
                    // Quotes are removed before parsing. No try wraps this loop, so one malformed
                    // row throws out of the method.
                    double lati = double.Parse(data[3].Replace("\"", ""), CultureInfo.InvariantCulture);
                    double lonni = double.Parse(data[4].Replace("\"", ""), CultureInfo.InvariantCulture);

                    // last is updated only when column 7 changes, so runs of equal values yield
                    // just their first row.
                    if (last != int.Parse(data[7]))
                    {
                        last = int.Parse(data[7]);
                        if (int.Parse(data[5]) > 0)
                        {
                            path.Add(new GeoPoint(lati, lonni));
                        }
                    }
                }
            }
            foreach (GeoPoint gp in path)
            {
                try
                {
                    // First throws when no connected waypoint is close enough; the catch then
                    // skips that track point.
                    NAV_WAYPOINT wp = Waypoints.Where(n => new GeoPoint(n.Latitude, n.Longitude).distance(gp) < 2 && n.Connections.Count > 1).First();
                    if (!usedWaypoints.Contains(wp))
                        usedWaypoints.Add(wp);
                }
                catch { }
            }
            return usedWaypoints;
        }

        /// <summary>
        /// Converts FR24 to list
        /// </summary>
        /// <param name="filelocation">fr data from  fr24</param>
        /// <returns>gp,altitude</returns>
        public static List<Tuple<GeoPoint, int>> ConvertFR24ToGeoPoint(string filelocation)
        {
            // Reduces an FR24 CSV track to pairs of points. A pair is the first point of a heading
            // change and the first point after that where the heading is steady again. Each point
            // carries the integer from column 5. Rows that fail to parse are skipped.
            List<Tuple<GeoPoint, int>> path = new List<Tuple<GeoPoint, int>>();
            using (StreamReader sr = new StreamReader(filelocation))
            {
                string line = "";
                // Starts at -1, so the first row counts as a change unless its heading is 0 to 3;
                // for example, heading 3 gives 3 + 1 + 5 = 9, which is inside the steady range.
                int lastHeading = -1;
                bool holding = false;
                Tuple<GeoPoint, int> holdingStart = null;
                Tuple<GeoPoint, int> holdingStop = null;
                while ((line = sr.ReadLine()) != null)
                {
                    try
                    {
                        if (line.StartsWith("T"))
                            continue;
                        string[] data = line.Split(',');
                        double lati = double.Parse(data[3].Replace("\"", ""), CultureInfo.InvariantCulture);
                        double lonni = double.Parse(data[4].Replace("\"", ""), CultureInfo.InvariantCulture);
                        int alt = int.Parse(data[5]);
                        int head = int.Parse(data[7]);

                        // For heading 92 after 90 the argument is 7, inside the range, so the
                        // heading counts as steady; 120 after 90 gives 35, which counts as a
                        // change.
                        if (Utilities.General.Math.Mod(head - lastHeading + 5, 360) is > 0 and < 10) //Checks if heading did not change significantly
                        {
                            if (holding)
                            {
                                // A start and stop pair is only written when a steady row follows
                                // a change, so a track that ends in the middle of a turn loses its
                                // last start point.
                                holdingStop = new Tuple<GeoPoint, int>(new GeoPoint(lati.ToString(CultureInfo.InvariantCulture), lonni.ToString(CultureInfo.InvariantCulture), data[5]), alt);
                                path.Add(holdingStart);
                                path.Add(holdingStop);
                                holding = false;
                            }
                        }
                        else //Heading changed significantly
                        {
                            // lastHeading changes only here, so steady rows are always compared
                            // with the heading at the last change, and slow drift adds up until it
                            // exceeds the range.
                            lastHeading = int.Parse(data[7]);
                            if (int.Parse(data[5]) > 0)
                            {
                                GeoPoint gp = new GeoPoint(lati.ToString(CultureInfo.InvariantCulture), lonni.ToString(CultureInfo.InvariantCulture), data[5]);
                                // Only the first row of a run of changes becomes the start point.
                                // Later changing rows update lastHeading but are not recorded.
                                if (!holding)
                                {
                                    holding = true;
                                    holdingStart = new Tuple<GeoPoint, int>(gp, alt);
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
            // The list holds start and stop entries in order, so its length is always even.
            return path;
        }
    }

}
