/*
 * Writes simulator flight plan files for legs built on FlightplanPackTests' routes and reads the
 * XML back. It checks the departure, destination and waypoint IDs and a waypoint's position
 * string. It also checks the midpoint that GeneratePLNFile_WorkaroundForMSFS inserts only on the
 * long leg, and that a VFR route gives a VFR plan from both the P3DV5 and the MSFS2020 generators.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GaltaRa.Common.Aviation.Airports;
using GaltaRa.Common.Flightplans.ALRAZO.LANVORARoute;
using GaltaRa.Common.FlightSimulator.Flightplans;
using GaltaRa.Common.FlightSimulator.Routes;
using GaltaRa.TrafficController.Classes.Util.Files;
using GaltaRa.Utilities.FlightSimulator;
using Xunit;

namespace GaltaRa.Tests.Flightplans
{
    public class PLNGeneratorTests
    {
        /// <summary>
        /// The field is static, so every test in a run writes into the same fresh GUID-named
        /// folder.
        /// </summary>
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "galtara-pln-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The first point departs and the last arrives, and all points become route waypoints. The
        /// leg is at FL240 while the route itself is at 35000 feet.
        /// </summary>
        private static Leg Leg(params Airport[] points)
        {
            Flightplan_Installed flightplan = new Flightplan_Installed();
            Registration_Schedule registration = new Registration_Schedule("N123AB", new Variation_Installed("B738", null, null, flightplan.Schedule)) { Rotation = 1440 };
            return new Leg(registration) { DepartureAirport = points.First(), ArrivalAirport = points.Last(), FlightLevel = 240, LANVORARoute = FlightplanPackTests.Route(points) };
        }

        [Fact]
        public void PlanOfARouteHoldsDepartureArrivalAndWaypoints()
        {
            Leg leg = Leg(FlightplanPackTests.Airport("KJFK", 40.64, -73.78), FlightplanPackTests.Airport("MERIT", 41.38, -73.14), FlightplanPackTests.Airport("KBOS", 42.36, -71.01));

            PLN pln = PLNGenerator.GeneratePLNFile(leg, leg.LANVORARoute, Folder, FSType.MSFS2020);

            XElement plan = XDocument.Load(pln.GetPath()).Root.Element("FlightPlan.FlightPlan");
            Assert.Equal("KJFK", (string)plan.Element("DepartureID"));
            Assert.Equal("KBOS", (string)plan.Element("DestinationID"));
            Assert.Equal(new[] { "KJFK", "MERIT", "KBOS" }, plan.Elements("ATCWaypoint").Select(n => (string)n.Attribute("id")));
            // MERIT is at 41.38, -73.14. 0.38 degrees is 22.8 minutes, or 22' 48"; 0.14 degrees is
            // 8.4 minutes, or 8' 24". The altitude is the route's 35000 feet, not the leg's FL240.
            Assert.Equal("N41° 22' 48.00\",W073° 08' 24.00\",+035000.00", (string)plan.Elements("ATCWaypoint").ElementAt(1).Element("WorldPosition"));
        }

        [Fact]
        public void MsfsPlanGetsAMidpointOnlyOnLongLegs()
        {
            Airport kjfk = FlightplanPackTests.Airport("KJFK", 40.64, -73.78);

            PLN shortLeg = PLNGenerator.GeneratePLNFile_WorkaroundForMSFS(Leg(kjfk, FlightplanPackTests.Airport("KBOS", 42.36, -71.01)), Folder, FSType.MSFS2020);
            // KJFK to KORD is long enough to get an inserted midpoint with ID USR, while KJFK to
            // KBOS is not.
            PLN longLeg = PLNGenerator.GeneratePLNFile_WorkaroundForMSFS(Leg(kjfk, FlightplanPackTests.Airport("KORD", 41.98, -87.90)), Folder, FSType.MSFS2020);

            Assert.Equal(new[] { "KJFK", "KBOS" }, shortLeg.Waypoints.Select(n => n.ID));
            Assert.Equal(new[] { "KJFK", "USR", "KORD" }, longLeg.Waypoints.Select(n => n.ID));
        }

        [Fact]
        public void PlansOfAVfrLegAreVfr()
        {
            Leg leg = Leg(FlightplanPackTests.Airport("KJFK", 40.64, -73.78), FlightplanPackTests.Airport("KBOS", 42.36, -71.01));
            leg.LANVORARoute.FlightRule = "VFR";

            // Only the route's FlightRule was changed, yet both the P3DV5 plan and the MSFS2020
            // workaround plan must carry VFR.
            foreach (PLN pln in new[] { PLNGenerator.GeneratePLNFile(leg, Folder, FSType.P3DV5), PLNGenerator.GeneratePLNFile_WorkaroundForMSFS(leg, Folder, FSType.MSFS2020) })
            {
                Assert.Equal("VFR", (string)XDocument.Load(pln.GetPath()).Root.Element("FlightPlan.FlightPlan").Element("FPType"));
            }
        }
    }
}
