using System;
using System.IO;
using System.Linq;
using GaltaRa.Common.Aviation.Airports;
using GaltaRa.Common.Flightplans;
using GaltaRa.Common.Flightplans.ALRAZO;
using GaltaRa.Common.Flightplans.ALRAZO.LANVORARoute;
using GaltaRa.Common.FlightSimulator.Flightplans;
using GaltaRa.Common.FlightSimulator.Times;
using GaltaRa.TrafficController.Classes.TrafficFiles;
using GaltaRa.Utilities.General;
using Xunit;

namespace GaltaRa.Tests.Flightplans
{
    public class FlightplanPackTests
    {
        internal static Airport Airport(string id, double lat, double lon)
        {
            return new Airport() { ID = id, Location = new GeoPoint(lat, lon) };
        }

        internal static LANVORARouteFile Route(params Airport[] points)
        {
            LANVORARouteFile route = new LANVORARouteFile() { Name = "QUAVELIN_TEST", FlightRule = "IFR", CruiseAlt = 35000 };
            route.Waypoints.AddRange(points.Select(n => new LANVORARoute_Waypoint() { ID = n.ID, Latitude = n.Location.getLAT(), Longitude = n.Location.getLON(), Altitude = 35000 }));
            return route;
        }

        private static string SaveAndReload(Flightplan flightplan)
        {
            string folder = Path.Combine(Path.GetTempPath(), "galtara-pack-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string zip = Path.Combine(folder, "pack.zip");
            FlightplanExporter.ExportToALRAZO(flightplan).Save(zip, Path.Combine(folder, "pack"));
            return zip;
        }

        [Fact]
        public void SavedPackLoadsWithItsRegistrationsAndLegs()
        {
            Airport eddf = Airport("EDDF", 50.03, 8.57);
            Airport egll = Airport("EGLL", 51.47, -0.46);
            LANVORARouteFile route = Route(eddf, egll);
            LANVORARouteFile back = Route(egll, eddf);
            Flightplan_Installed flightplan = new Flightplan_Installed();
            Registration_Schedule registration = new Registration_Schedule("D-AIAB", new Variation_Installed("A320 Lufthansa", null, null, flightplan.Schedule)) { Rotation = 10080 };
            new Leg(registration) { STD = new FSTime(360, 10080), STA = new FSTime(460, 10080), DepartureAirport = eddf, ArrivalAirport = egll, LANVORARoute = route, FlightLevel = 350, Flightnumber = "900" };
            new Leg(registration) { STD = new FSTime(480, 10080), STA = new FSTime(580, 10080), DepartureAirport = egll, ArrivalAirport = eddf, LANVORARoute = back, FlightLevel = 360 };
            new Leg(registration) { STD = new FSTime(10000, 10080), STA = new FSTime(20, 10080), DepartureAirport = eddf, ArrivalAirport = egll, LANVORARoute = route, FlightLevel = 350 };

            Flightplan loaded = FlightplanLoader.LoadFromALRAZO(null, null, SaveAndReload(flightplan));

            Registration reg = loaded.Schedule.Aircraft.Single();
            Assert.Equal(new[] { "D-AIAB", "A320 Lufthansa" }, new[] { reg.Registration, reg.Title });
            Assert.Equal(new[] { 360, 480, 10000 }, reg.Flights.Select(n => n.STD.MinutesTotal));
            Assert.Equal(new[] { "EGLL", "EDDF", "EGLL" }, reg.Flights.Select(n => n.ArrivalAirport.ID));
            Assert.Equal("900", reg.Flights[0].Flightnumber);
            Assert.Equal(-0.46, reg.Flights[0].ArrivalAirport.Location.getLON());
            Assert.Same(reg.Flights[0].LANVORARoute, reg.Flights[2].LANVORARoute);
            // The rotation closes: the first leg follows the last, which arrives at 00:20 after the
            // wrap, so the aircraft stands 340 minutes before its first departure and needs catering.
            Assert.Same(reg.Flights[2], reg.Flights[0].Flight_Prevoius);
            Assert.Equal(100, reg.Flights[2].Flighttime_Total_Minutes);
            Assert.True(new QUAVELIN_Leg(reg.Flights[0]).CateringRequired);
            Assert.False(new QUAVELIN_Leg(reg.Flights[1]).RefuelingRequired);
        }

        [Fact]
        public void DynamicPackLoadsWithHomeBasesAndCandidateFlights()
        {
            Airport home = Airport("LOWI", 47.26, 11.34);
            Airport lowk = Airport("LOWK", 46.64, 14.34);
            Flightplan_Installed flightplan = new Flightplan_Installed() { FPType = FlighplanType.FLIGHTPHASE };
            Registration_DynamicFP registration = new Registration_DynamicFP("OE-XAA", new Variation_Installed("EC135 ADAC", null, null, flightplan.Schedule)) { Homebase = home };
            registration.POIFlights.Add(new POIFlight_DynamicFP() { POI = new POI() { ID = "ZUGSPITZE", Latitude = 47.42, Longitude = 10.98, OverflyAltitude = 11000 }, Possibility = 0.5, Flighttype = ALRAZO_FLIGHTTYPE.OtherFlight });
            registration.POIFlights[0].DaysOfOperation.Add(5);
            registration.AirportFlights.Add(new AirportFlight_DynamicFP() { Airport = lowk, Possibility = 1, Flighttype = ALRAZO_FLIGHTTYPE.RevenueFlight, Flightnumber = "7" });
            registration.RouteFlights.Add(new RouteFlight_DynamicFP() { LANVORARoute = Route(home, lowk), ArrivalAirport = lowk, Possibility = 0.2 });

            Flightplan loaded = FlightplanLoader.LoadFromALRAZO(null, null, SaveAndReload(flightplan));

            Assert.Equal(FlighplanType.FLIGHTPHASE, loaded.FPType);
            Registration_DynamicFP reg = loaded.Schedule.Variations.Single().Registrations.Cast<Registration_DynamicFP>().Single();
            Assert.Equal("LOWI", reg.Homebase.ID);
            Assert.Equal(new[] { 5 }, reg.POIFlights.Single().DaysOfOperation);
            Assert.Equal(11000, reg.POIFlights.Single().POI.OverflyAltitude);
            Assert.Null(reg.POIFlights.Single().Flightnumber);
            Assert.Equal("7", reg.AirportFlights.Single().Flightnumber);
            Assert.Same(reg.AirportFlights.Single().Airport, reg.RouteFlights.Single().ArrivalAirport);
            Assert.Equal("LOWI", reg.RouteFlights.Single().LANVORARoute.Waypoints.First().ID);
        }
    }
}
