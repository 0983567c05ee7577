using System.Linq;
using GaltaRa.Common.Aviation.Airports;
using GaltaRa.Common.Flightplans.ALRAZO.Sectors;
using GaltaRa.Common.FlightSimulator.Flightplans;
using GaltaRa.Common.FlightSimulator.Times;
using Xunit;

namespace GaltaRa.Tests.Flightplans
{
    public class RouteTests
    {
        [Fact]
        public void RouteGivesItsDistanceAndThePositionAtAShareOfTheFlightTime()
        {
            // Along the equator: 60 NM to the second waypoint, 120 NM more to the third.
            Route_LANVORA route = new Route_LANVORA(FlightplanPackTests.Route(
                FlightplanPackTests.Airport("A", 0, 0), FlightplanPackTests.Airport("B", 0, 1), FlightplanPackTests.Airport("C", 0, 3)));

            Assert.Equal(180.1, route.getDistance(), 1);
            Assert.Equal(1.25, route.PositionInFlightPlan(0.5), 3);
            Assert.True(route.PositionInFlightPlan(-0.1) < 0);
            Assert.True(double.IsNaN(route.PositionInFlightPlan(1.1)));
        }

        [Fact]
        public void LegCrossesTheSectorsOfItsRouteAtTheirTimes()
        {
            Airport west = FlightplanPackTests.Airport("WEST", 50.5, 6.5);
            Airport east = FlightplanPackTests.Airport("EAST", 50.5, 8.5);
            Flightplan_Installed flightplan = new Flightplan_Installed();
            Registration_Schedule registration = new Registration_Schedule("D-EABC", new Variation_Installed("C172", null, null, flightplan.Schedule)) { Rotation = 10080 };
            Leg previous = new Leg(registration) { STD = new FSTime(9900, 10080), STA = new FSTime(10000, 10080), LANVORARoute = FlightplanPackTests.Route(east, west) };
            Leg leg = new Leg(registration) { STD = new FSTime(60, 10080), STA = new FSTime(180, 10080), LANVORARoute = FlightplanPackTests.Route(west, east), Flight_Prevoius = previous };

            SectorCrossing[] crossings = Sector.BuildSectorCrossings(leg).ToArray();

            // One-degree cells 186, 187 and 188 east of 180° W, entered a quarter and three quarters
            // into the 120-minute flight. The aircraft waits in the first from the previous arrival
            // at 10000, over the end of the rotation. Borders are found to within a few miles.
            Assert.Equal(new[] { 186, 187, 188 }, crossings.Select(n => n.LonID));
            Assert.All(crossings, n => Assert.Equal(140, n.LatID));
            Assert.Equal(new[] { 10000, 90, 150 }, crossings.Select(n => (int)System.Math.Round(n.Inbound / 5.0) * 5));
            Assert.Equal(new[] { 90, 150, 180 }, crossings.Select(n => (int)System.Math.Round(n.Outbound / 5.0) * 5));
            Assert.Same(leg, crossings[0].Leg);
        }
    }
}
