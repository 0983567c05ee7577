using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using GaltaRa.Common.Aviation.Airports;
using GaltaRa.Common.Aviation.Navigation;
using GaltaRa.Common.Aviation.Navigation.Dataprovider;
using GaltaRa.Common.FlightSimulator.Flightplans;
using GaltaRa.Utilities.General;
using Xunit;

namespace GaltaRa.Tests.Navigation
{
    /// <summary>
    /// A LittleNavMap database made here: FIR ALPHA (west), CHARLIE (a box in the middle) and BRAVO (east),
    /// airports EDDA and EDDB and their waypoints. The airway reader needs WPF, so the airways are laid
    /// here as it lays them: a direct jet airway J1 through CHARLIE and a longer one J2 around it.
    /// All tests share the process-wide cache folder, so they run one after another in this class.
    /// </summary>
    public class NavigationDataTests
    {
        private static readonly string ProgramData = Path.Combine(Path.GetTempPath(), "galtara-nav-" + Guid.NewGuid().ToString("N"));

        private static string CreateDatabase()
        {
            System.Environment.SetEnvironmentVariable("PROGRAMDATA", ProgramData);
            Directory.CreateDirectory(ProgramData);
            string path = Path.Combine(ProgramData, Guid.NewGuid().ToString("N") + ".sqlite");
            using (var connection = new SQLiteConnection("URI = file:" + path))
            {
                connection.Open();
                Execute(connection, "CREATE TABLE metadata (airac_cycle TEXT)", "INSERT INTO metadata VALUES ('2501')");
                Execute(connection, "CREATE TABLE boundary (name TEXT, type TEXT, geometry BLOB)");
                AddBoundary(connection, "ALPHA (FIR)", 40, 60, 0, 9.5);
                AddBoundary(connection, "CHARLIE (FIR)", 49, 51, 9.5, 10.5);
                AddBoundary(connection, "BRAVO (FIR)", 40, 60, 10.5, 20);
                AddBoundary(connection, "BRAVO UIR", 40, 60, 10.5, 20);
                Execute(connection,
                    "CREATE TABLE airport (airport_id INTEGER, ident TEXT, region TEXT, laty REAL, lonx REAL)",
                    "INSERT INTO airport VALUES (1, 'EDDA', 'ED', 50.0, 6.0), (2, 'EDDB', 'ED', 50.0, 14.0)",
                    "CREATE TABLE waypoint (waypoint_id INTEGER, ident TEXT, region TEXT, airport_id INTEGER, type TEXT, laty REAL, lonx REAL)",
                    "INSERT INTO waypoint VALUES (10, 'ALFA1', 'ED', 1, 'WN', 50.0, 6.4), (11, 'MIKEA', 'ED', NULL, 'WN', 50.0, 9.0), (12, 'MIKEB', 'ED', NULL, 'WN', 50.0, 11.0), "
                        + "(13, 'BRAV1', 'ED', 2, 'WN', 50.0, 13.6), (14, 'NORTH', 'ED', NULL, 'WN', 52.0, 10.0)");
            }
            return path;
        }

        private static void Execute(SQLiteConnection connection, params string[] statements)
        {
            foreach (string statement in statements)
            {
                using (var command = new SQLiteCommand(statement, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// LittleNavMap's geometry blob: a big-endian point count, then big-endian float pairs lonx, laty.
        /// </summary>
        private static void AddBoundary(SQLiteConnection connection, string name, double south, double north, double west, double east)
        {
            var corners = new[] { (west, south), (east, south), (east, north), (west, north) };
            var blob = new List<byte>(BigEndian(BitConverter.GetBytes((uint)corners.Length)));
            foreach (var (lon, lat) in corners)
            {
                blob.AddRange(BigEndian(BitConverter.GetBytes((float)lon)));
                blob.AddRange(BigEndian(BitConverter.GetBytes((float)lat)));
            }
            using (var command = new SQLiteCommand("INSERT INTO boundary VALUES (@name, 'C', @geometry)", connection))
            {
                command.Parameters.AddWithValue("@name", name);
                command.Parameters.AddWithValue("@geometry", blob.ToArray());
                command.ExecuteNonQuery();
            }
        }

        private static byte[] BigEndian(byte[] bytes)
        {
            return BitConverter.IsLittleEndian ? Enumerable.Reverse(bytes).ToArray() : bytes;
        }

        private static LittleNavMap Load(string database)
        {
            var nav = new LittleNavMap(database, false);
            if (nav.Airways.Count == 0)
            {
                Airway(nav, "J1", 60000, "ALFA1", "MIKEA", "MIKEB", "BRAV1");
                Airway(nav, "J2", 45000, "ALFA1", "NORTH", "BRAV1");
            }
            return nav;
        }

        private static void Airway(NavigationData nav, string name, int maxAlt, params string[] codes)
        {
            var airway = new NAV_AIRWAY() { ID = name };
            for (int i = 1; i < codes.Length; i++)
            {
                NAV_WAYPOINT from = nav.Waypoints.Single(n => n.Code == codes[i - 1]);
                NAV_WAYPOINT to = nav.Waypoints.Single(n => n.Code == codes[i]);
                GeoPoint start = new GeoPoint(from.Latitude, from.Longitude);
                GeoPoint middle = start.IntermediatePoint(new GeoPoint(to.Latitude, to.Longitude), start.distance(new GeoPoint(to.Latitude, to.Longitude)) / 2);
                var segment = new NAV_AIRWAY_SEGMENT() { Airway = name, Start = from.Code, End = to.Code, Type = 6, MaxAlt = maxAlt, FIR = nav.FIRs.FirstOrDefault(n => middle.IsInPolygon(n.Polygon)) };
                airway.segments.Add(segment);
                from.Connections.Add(new NAV_WAYPOINT_CONNECTION() { ConnectedWaypoint = to, ConnectedVia = segment });
                to.Connections.Add(new NAV_WAYPOINT_CONNECTION() { ConnectedWaypoint = from, ConnectedVia = segment });
            }
            nav.Airways.Add(airway);
        }

        private static Leg Leg(int flightLevel)
        {
            return new Leg()
            {
                FlightLevel = flightLevel,
                DepartureAirport = new Airport() { ID = "edda", Location = new GeoPoint(50.0, 6.0) },
                ArrivalAirport = new Airport() { ID = "EDDB", Location = new GeoPoint(50.0, 14.0) },
            };
        }

        private static string[] Codes(List<NAV_WAYPOINT> path)
        {
            return path.Select(n => n.Code).ToArray();
        }

        [Fact]
        public void ReadsFirsAirportsAndWaypointsFromTheDatabase()
        {
            var nav = new LittleNavMap(CreateDatabase(), false);

            Assert.Equal("2501", nav.Cycle);
            Assert.Equal(new[] { "ALPHA", "CHARLIE", "BRAVO" }, nav.FIRs.Select(n => n.Name).ToArray());
            GeoPoint corner = nav.FIRs[1].Polygon[0];
            Assert.Equal(49, corner.getLAT(), 3);
            Assert.Equal(9.5, corner.getLON(), 3);
            Assert.True(new GeoPoint(50.0, 10.0).IsInPolygon(nav.FIRs[1].Polygon));

            Assert.Equal(new[] { "EDDA", "EDDB" }, nav.Waypoints.Where(n => n.Type == "APT").Select(n => n.Code).ToArray());
            NAV_WAYPOINT alfa = nav.Waypoints.Single(n => n.Code == "ALFA1");
            Assert.Equal("EDDA", alfa.AssignedAirportCode);
            Assert.Equal(6.4, alfa.Longitude);
            Assert.Equal("", nav.Waypoints.Single(n => n.Code == "NORTH").AssignedAirportCode);
        }

        [Fact]
        public void PathForALegFollowsTheShortestAirwaysAndAvoidsAFirClosedForTheOperator()
        {
            var nav = Load(CreateDatabase());
            NAV_FIR charlie = nav.FIRs.Single(n => n.Name == "CHARLIE");
            var rule = new AvoidanceRule_FIR(charlie, "Centralia");
            rule.ClosedForOperatorsFrom.Add("Ruritania");
            nav.AvoidanceRules_FIR.Add(rule);

            List<NAV_WAYPOINT> direct = nav.GetPathForLeg(Leg(350), false, nav.GetGlobalClosedFIR("Freedonia"), false, 0);
            List<NAV_WAYPOINT> around = nav.GetPathForLeg(Leg(350), false, nav.GetGlobalClosedFIR("Ruritania"), false, 0);

            // GetPathForLeg drops the first and the last en-route point of the A* path.
            Assert.Equal(new[] { "EDDA", "MIKEA", "MIKEB", "EDDB" }, Codes(direct));
            Assert.Equal(new[] { "EDDA", "NORTH", "EDDB" }, Codes(around));
            Assert.Equal(45000, around[1].maxAltatWaypoint[0]);
        }

        [Fact]
        public void ClosedDepartureFirThrowsUnlessIgnored()
        {
            var nav = Load(CreateDatabase());
            nav.AvoidanceRules_FIR.Add(new AvoidanceRule_FIR(nav.FIRs.Single(n => n.Name == "ALPHA"), "Westland") { Closed_Always = true });
            List<NAV_FIR> closed = nav.GetGlobalClosedFIR("Freedonia");

            Assert.Throws<ClosedAirspaceException>(() => nav.GetPathForLeg(Leg(350), false, closed, false, 0));
            Assert.Equal("EDDB", nav.GetPathForLeg(Leg(350), false, closed, true, 0).Last().Code);
        }

        [Fact]
        public void PathSearchWorksOnDataLoadedFromTheCache()
        {
            string database = CreateDatabase();
            var fresh = Load(database);
            string[] expected = Codes(fresh.GetPathForLeg(Leg(350), false, new List<NAV_FIR>(), false, 0));
            fresh.saveCache();
            try
            {
                var cached = new LittleNavMap(database, false);

                Assert.True(cached.IsUpToDate);
                Assert.Equal(expected, Codes(cached.GetPathForLeg(Leg(350), false, new List<NAV_FIR>(), false, 0)));
            }
            finally
            {
                foreach (string file in Directory.GetFiles(ProgramData, "*.lanvora", SearchOption.AllDirectories))
                {
                    File.Delete(file);
                }
            }
        }
    }
}
