/*
 * Builds a small SQLite navigation database in the LittleNavMap layout, a free-route workbook
 * served for web requests under a registered prefix, and a FIR rules file beside the running
 * program. It then loads them through LittleNavMap. The tests check what is read, the paths
 * GetPathForLeg finds with and without closed FIRs, how data of an older cached cycle stays in use
 * until UpdateData, and the points read from a track file. Each database gets its own file under a
 * per-run PROGRAMDATA folder, and CreateDatabase deletes .lanvora caches so the next load reads
 * the new database.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using ClosedXML.Excel;
using GaltaRa.Common.Aviation.Airports;
using GaltaRa.Common.Aviation.Navigation;
using GaltaRa.Common.Aviation.Navigation.Dataprovider;
using GaltaRa.Common.FlightSimulator.Flightplans;
using GaltaRa.Tests.Traffic;
using GaltaRa.Utilities.General;
using Xunit;

namespace GaltaRa.Tests.Navigation
{
    /// <summary>
    /// A LittleNavMap database made here: FIR ALPHA (west), CHARLIE (a box in the middle) and BRAVO (east),
    /// airports EDDA and EDDB and their waypoints, a jet airway J1 from EDDA to MIKEA and from MIKEB to
    /// EDDB and a longer one J2 around CHARLIE. The free-route workbook links MIKEA and MIKEB across
    /// CHARLIE; MIKEC, a point of another FRA that the database lacks, takes its position from the
    /// workbook. The FIR rules beside the program close CHARLIE to operators from Ruritania.
    /// All tests share the process-wide cache folder, so they run one after another in this class.
    /// </summary>
    public class NavigationDataTests
    {
        /// <summary>
        /// Per-run folder that is set as PROGRAMDATA, so cache files are written here.
        /// </summary>
        private static readonly string ProgramData = Path.Combine(Path.GetTempPath(), "galtara-nav-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Runs once before this class is first used, including when another test class calls
        /// CreateDatabase.
        /// </summary>
        static NavigationDataTests()
        {
            // From here on, WebRequest.Create for any address under this prefix goes through
            // Eurocontrol.Create, so the workbook download never reaches the network.
            WebRequest.RegisterPrefix("https://www.eurocontrol.int/", new Eurocontrol());
            // The file goes into Resources/Navigation next to the entry assembly. Centralia blocks
            // Ruritanian operators from FIR CHARLIE.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Resources", "Navigation", "LANVORA_FIRRulesDB.xml"),
                "<LANVORA_FIRRulesDB><Version>20250101_0001</Version><Country name=\"Centralia\"><BLOCKED_OPS>Ruritania</BLOCKED_OPS><FIRS><FIR id=\"CCCC\" name=\"CHARLIE\" /></FIRS></Country></LANVORA_FIRRulesDB>");
        }

        /// <summary>
        /// Stand-in for the Eurocontrol server: every address under it serves a free-route workbook
        /// whose FRA "CHARLIE FRA" has the entry and exit points MIKEA and MIKEB.
        /// </summary>
        private class Eurocontrol : WebRequest, IWebRequestCreate
        {
            /// <summary>
            /// The same object is returned for every address, so every request gets the same
            /// workbook.
            /// </summary>
            public WebRequest Create(Uri uri) => this;

            public override string Method { get; set; }

            /// <summary>
            /// A new Workbook is built on each call, so each response has its own stream starting
            /// at position 0.
            /// </summary>
            public override WebResponse GetResponse() => new Workbook();
        }

        private class Workbook : WebResponse
        {
            private readonly MemoryStream stream = new MemoryStream();

            /// <summary>
            /// The spreadsheet is built once in the constructor. Row 1 holds the column headers,
            /// and rows 2 to 4 hold the three points.
            /// </summary>
            public Workbook()
            {
                using (var workbook = new XLWorkbook())
                {
                    IXLWorksheet sheet = workbook.AddWorksheet("FRA Points");
                    string[][] rows =
                    {
                        new[] { "Change record", "FRA Point", "FRA Point Latitude", "FRA Point Longitude", "FRA Name", "FRA Relevance En-route", "FRA Relevance Arr/Dep", "Level Availability" },
                        new[] { "NEW", "MIKEA", "N500000", "E0090000", "CHARLIE FRA", "EX", "", "FL195/UNL" },
                        new[] { "NEW", "MIKEB", "N500000", "E0110000", "CHARLIE FRA", "EX", "", "FL195/UNL" },
                        new[] { "NEW", "MIKEC", "S123456", "W0012345", "OTHER FRA", "EX", "", "FL195/UNL" },
                    };
                    for (int row = 0; row < rows.Length; row++)
                    {
                        for (int column = 0; column < rows[row].Length; column++)
                        {
                            // ClosedXML cells are numbered from 1, hence row + 1 and column + 1.
                            sheet.Cell(row + 1, column + 1).Value = rows[row][column];
                        }
                    }
                    workbook.SaveAs(this.stream);
                }
                // Rewinds after SaveAs so the reader gets the workbook from its first byte.
                this.stream.Position = 0;
            }

            /// <summary>
            /// The setter is ignored, so the length always reports the built stream.
            /// </summary>
            public override long ContentLength { get => this.stream.Length; set { } }

            public override Stream GetResponseStream() => this.stream;
        }

        /// <summary>
        /// A new database of the cycle; the caches of earlier tests are removed, so a load reads it.
        /// </summary>
        internal static string CreateDatabase(string cycle = "2501")
        {
            // Under Mono a WCF call earlier in the run leaves an ambient transaction on the thread;
            // SQLite connections would enlist in it and lock the database against each other.
            System.Transactions.Transaction.Current = null;
            // PROGRAMDATA is pointed at the per-run folder before any load, so caches are read and
            // written there.
            System.Environment.SetEnvironmentVariable("PROGRAMDATA", ProgramData);
            Directory.CreateDirectory(ProgramData);
            // Deleting every .lanvora file in all subfolders forces the next LittleNavMap to read
            // the database instead of an earlier test's cache.
            Array.ForEach(Directory.GetFiles(ProgramData, "*.lanvora", SearchOption.AllDirectories), File.Delete);
            // Each call uses a new file name, so earlier databases are kept. The cached-cycle test
            // needs both its 2502 and 2501 files.
            string path = Path.Combine(ProgramData, Guid.NewGuid().ToString("N") + ".sqlite");
            using (var connection = new SQLiteConnection("URI = file:" + path))
            {
                connection.Open();
                // The metadata row holds the AIRAC cycle that LittleNavMap reports as Cycle.
                Execute(connection, "CREATE TABLE metadata (airac_cycle TEXT)", "INSERT INTO metadata VALUES ('" + cycle + "')");
                Execute(connection, "CREATE TABLE boundary (name TEXT, type TEXT, geometry BLOB)");
                // Boxes are south, north, west, east: ALPHA is 0 to 9.5 E, CHARLIE is 49 to 51 N
                // by 9.5 to 10.5 E, and BRAVO is 10.5 to 20 E. BRAVO UIR shares BRAVO's box but is
                // not listed among the FIRs.
                AddBoundary(connection, "ALPHA (FIR)", 40, 60, 0, 9.5);
                AddBoundary(connection, "CHARLIE (FIR)", 49, 51, 9.5, 10.5);
                AddBoundary(connection, "BRAVO (FIR)", 40, 60, 10.5, 20);
                AddBoundary(connection, "BRAVO UIR", 40, 60, 10.5, 20);
                // EDDA and EDDB lie on 50 N at 6 E and 14 E. J1 links ALFA1-MIKEA and MIKEB-BRAV1,
                // leaving a gap over CHARLIE. J2 goes ALFA1-NORTH-BRAV1 through 52 N, north of
                // CHARLIE's top at 51 N, with a ceiling of 45000.
                Execute(connection,
                    "CREATE TABLE airport (airport_id INTEGER, ident TEXT, region TEXT, laty REAL, lonx REAL)",
                    "INSERT INTO airport VALUES (1, 'EDDA', 'ED', 50.0, 6.0), (2, 'EDDB', 'ED', 50.0, 14.0)",
                    "CREATE TABLE waypoint (waypoint_id INTEGER, ident TEXT, region TEXT, airport_id INTEGER, type TEXT, laty REAL, lonx REAL)",
                    "INSERT INTO waypoint VALUES (10, 'ALFA1', 'ED', 1, 'WN', 50.0, 6.4), (11, 'MIKEA', 'ED', NULL, 'WN', 50.0, 9.0), (12, 'MIKEB', 'ED', NULL, 'WN', 50.0, 11.0), "
                        + "(13, 'BRAV1', 'ED', 2, 'WN', 50.0, 13.6), (14, 'NORTH', 'ED', NULL, 'WN', 52.0, 10.0)",
                    "CREATE TABLE airway (airway_id INTEGER, airway_name TEXT, airway_type TEXT, from_waypoint_id INTEGER, to_waypoint_id INTEGER, direction TEXT, minimum_altitude INTEGER, maximum_altitude INTEGER)",
                    "INSERT INTO airway VALUES (1, 'J1', 'J', 10, 11, 'N', 0, 60000), (2, 'J1', 'J', 12, 13, 'N', 0, 60000), (3, 'J2', 'J', 10, 14, 'N', 0, 45000), (4, 'J2', 'J', 14, 13, 'N', 0, 45000)");
            }
            return path;
        }

        /// <summary>
        /// Runs each statement in order on the open connection without reading any results.
        /// </summary>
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
            // The corners go counter-clockwise from the south-west: west/south, east/south,
            // east/north, west/north.
            var corners = new[] { (west, south), (east, south), (east, north), (west, north) };
            // The count is a 4-byte unsigned int, so four corners are written as bytes 00 00 00 04
            // on a little-endian host after reversal.
            var blob = new List<byte>(BigEndian(BitConverter.GetBytes((uint)corners.Length)));
            foreach (var (lon, lat) in corners)
            {
                // Each coordinate is narrowed to a 4-byte float, with longitude written before
                // latitude.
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
            // On a big-endian host the bytes are already in order and are returned unchanged.
            return BitConverter.IsLittleEndian ? Enumerable.Reverse(bytes).ToArray() : bytes;
        }

        /// <summary>
        /// The departure ID is written in lower case, while the paths asserted below start with
        /// EDDA.
        /// </summary>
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

        [WpfFact]
        public void ReadsFirsAirportsAndWaypointsFromTheDatabase()
        {
            var nav = new LittleNavMap(CreateDatabase(), false);

            Assert.Equal("2501", nav.Cycle);
            // Only the FIR boundaries are listed, in the order they were inserted.
            Assert.Equal(new[] { "ALPHA", "CHARLIE", "BRAVO" }, nav.FIRs.Select(n => n.Name).ToArray());
            GeoPoint corner = nav.FIRs[1].Polygon[0];
            // The first polygon point is the first corner written, the south-west (49, 9.5). It is
            // compared to within 0.001 after the float round trip.
            Assert.Equal(49, corner.getLAT(), 3);
            Assert.Equal(9.5, corner.getLON(), 3);
            // (50, 10) is the centre of CHARLIE's box.
            Assert.True(new GeoPoint(50.0, 10.0).IsInPolygon(nav.FIRs[1].Polygon));

            Assert.Equal(new[] { "EDDA", "EDDB" }, nav.Waypoints.Where(n => n.Type == "APT").Select(n => n.Code).ToArray());
            NAV_WAYPOINT alfa = nav.Waypoints.Single(n => n.Code == "ALFA1");
            // ALFA1's airport_id of 1 ties it to EDDA, and its position at 6.4 E lies inside
            // ALPHA.
            Assert.Equal("EDDA", alfa.AssignedAirport.Code);
            Assert.Equal("ALPHA", alfa.FIR.Name);
            Assert.Equal(6.4, alfa.Longitude);
            Assert.Equal("", nav.Waypoints.Single(n => n.Code == "NORTH").AssignedAirportCode);
            Assert.Equal("20250101_0001", nav.LANVORAAirspaceDB);
            NAV_WAYPOINT mikec = nav.Waypoints.Single(n => n.Code == "MIKEC");
            // MIKEC exists only in the workbook. Its S123456 and W0012345 are read as degrees,
            // minutes and seconds south and west, hence the negative values.
            Assert.Equal(-(12 + 34 / 60.0 + 56 / 3600.0), mikec.Latitude, 6);
            Assert.Equal(-(1 + 23 / 60.0 + 45 / 3600.0), mikec.Longitude, 6);
        }

        [WpfFact]
        public void PathForALegFollowsTheShortestAirwaysAndAvoidsAFirClosedForTheOperator()
        {
            var nav = new LittleNavMap(CreateDatabase(), false);

            // No rule names Freedonia, so CHARLIE stays open and the shortest path crosses it on
            // the free-route link. Ruritania is blocked from CHARLIE, which forces the path onto
            // J2 through NORTH.
            List<NAV_WAYPOINT> direct = nav.GetPathForLeg(Leg(350), false, nav.GetGlobalClosedFIR("Freedonia"), false, 0);
            List<NAV_WAYPOINT> around = nav.GetPathForLeg(Leg(350), false, nav.GetGlobalClosedFIR("Ruritania"), false, 0);

            // GetPathForLeg drops the first and the last en-route point of the A* path; MIKEA-MIKEB
            // is the free-route link.
            Assert.Equal(new[] { "EDDA", "MIKEA", "MIKEB", "EDDB" }, Codes(direct));
            Assert.Equal(new[] { "EDDA", "NORTH", "EDDB" }, Codes(around));
            // J2's maximum_altitude of 45000 is carried onto NORTH as the highest level allowed
            // there.
            Assert.Equal(45000, around[1].maxAltatWaypoint[0]);
        }

        [WpfFact]
        public void ClosedDepartureFirThrowsUnlessIgnored()
        {
            var nav = new LittleNavMap(CreateDatabase(), false);
            // Closing ALPHA for everyone closes the FIR that holds EDDA and ALFA1.
            nav.AvoidanceRules_FIR.Single(n => n.FIR.Name == "ALPHA").Closed_Always = true;
            List<NAV_FIR> closed = nav.GetGlobalClosedFIR("Freedonia");

            // With the fourth argument false, a closed departure FIR throws. With it true, the
            // search goes on and still reaches EDDB.
            Assert.Throws<ClosedAirspaceException>(() => nav.GetPathForLeg(Leg(350), false, closed, false, 0));
            Assert.Equal("EDDB", nav.GetPathForLeg(Leg(350), false, closed, true, 0).Last().Code);
        }

        [WpfFact]
        public void DataOfAnOlderCachedCycleLoadsUnderItsOwnCycle()
        {
            // The 2502 database is created first and the 2501 database second. Loading 2501 leaves
            // a cache, so the later load of 2502 finds that cache instead of reading its own file.
            string newer = CreateDatabase("2502");
            string[] expected = Codes(new LittleNavMap(CreateDatabase(), false).GetPathForLeg(Leg(350), false, new List<NAV_FIR>(), false, 0));

            var cached = new LittleNavMap(newer, false);

            Assert.False(cached.IsUpToDate);
            Assert.Equal("2501", cached.Cycle);
            Assert.Equal(expected, Codes(cached.GetPathForLeg(Leg(350), false, new List<NAV_FIR>(), false, 0)));

            // UpdateData rereads the 2502 database and the FIR rules. EDDA still appears only
            // once, so the reload does not duplicate waypoints.
            cached.UpdateData();

            Assert.True(cached.IsUpToDate);
            Assert.Equal("2502", cached.Cycle);
            Assert.Single(cached.Waypoints, n => n.Code == "EDDA");
            Assert.Contains("Ruritania", cached.AvoidanceRules_FIR.Single(n => n.FIR.Name == "CHARLIE").ClosedForOperatorsFrom);
            Assert.Equal(new[] { "EDDA", "NORTH", "EDDB" }, Codes(cached.GetPathForLeg(Leg(350), false, cached.GetGlobalClosedFIR("Ruritania"), false, 0)));
        }

        /// <summary>
        /// A flight's track (Timestamp,UTC,Callsign,"lat,lon",Altitude,Speed,Direction): a turn, then
        /// a steady heading, a turn to 358 and a steady heading across north. Each turn is paired with
        /// the point where the heading settles, with its altitude.
        /// </summary>
        [WpfFact]
        public void TrackGivesEachTurnWithThePointWhereItsHeadingSettles()
        {
            // This test never calls CreateDatabase, so it sets the per-run PROGRAMDATA folder
            // itself.
            System.Environment.SetEnvironmentVariable("PROGRAMDATA", ProgramData);
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[]
            {
                "Timestamp,UTC,Callsign,Position,Altitude,Speed,Direction",
                "1,2025-01-01T10:00:00Z,TST1,\"50.0,8.0\",3000,250,90",
                "2,2025-01-01T10:01:00Z,TST1,\"50.0,8.1\",4000,260,91",
                "3,2025-01-01T10:02:00Z,TST1,\"50.1,8.2\",5000,270,358",
                "4,2025-01-01T10:03:00Z,TST1,\"50.2,8.2\",6000,280,2",
            });

            // Each data row gives one point with its altitude, in file order. The position comes
            // from the quoted lat,lon field.
            List<Tuple<GeoPoint, int>> path = NavigationData.ConvertFR24ToGeoPoint(file);

            Assert.Equal(new[] { 3000, 4000, 5000, 6000 }, path.Select(n => n.Item2).ToArray());
            // The longitudes come from the second number of each quoted position.
            Assert.Equal(new[] { 8.0, 8.1, 8.2, 8.2 }, path.Select(n => n.Item1.getLON()).ToArray());
        }
    }
}
