/*
 * Round-trips flightplans through ALRAZO pack zips. A plan built in memory is exported next to a
 * FlightplanDatabase.xml and read back, either by FlightplanLoader.LoadFromALRAZO or by
 * TCController's private LoadFlightplanPackage, which is reached through reflection on a
 * controller created without its constructor. The static test checks registrations, legs, shared
 * routes and the wrap of the weekly rotation. The dynamic tests check home bases, candidate
 * flights and the week built from them. The last test rebuilds routes against the navigation test
 * database through an emitted call to UpdateRouteFiles and checks what each pack's file then
 * holds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Serialization;
using GaltaRa.Common.Aviation.Airports;
using GaltaRa.Common.Flightplans;
using GaltaRa.Common.Flightplans.ALRAZO;
using GaltaRa.Common.Flightplans.ALRAZO.LANVORARoute;
using GaltaRa.Common.FlightSimulator.Flightplans;
using GaltaRa.Common.Flightplans.Database.Local;
using GaltaRa.Common.FlightSimulator.Times;
using GaltaRa.Common.Aviation.Navigation.Dataprovider;
using GaltaRa.Tests.Navigation;
using GaltaRa.Tests.Traffic;
using GaltaRa.TrafficController.Classes.TrafficFiles;
using GaltaRa.TrafficController.Classes.Util.Files;
using GaltaRa.TrafficController.Controller;
using GaltaRa.Utilities.FlightSimulator;
using GaltaRa.Utilities.General;
using Xunit;

namespace GaltaRa.Tests.Flightplans
{
    public class FlightplanPackTests
    {
        /// <summary>
        /// Builds a bare airport with only an ID and a location, which is enough for the routes and
        /// legs here. The PLN and route tests reuse it.
        /// </summary>
        internal static Airport Airport(string id, double lat, double lon)
        {
            return new Airport() { ID = id, Location = new GeoPoint(lat, lon) };
        }

        /// <summary>
        /// Makes an IFR route at 35000 feet through the given airports in order. Each airport
        /// becomes a waypoint with the same ID and coordinates.
        /// </summary>
        internal static LANVORARouteFile Route(params Airport[] points)
        {
            LANVORARouteFile route = new LANVORARouteFile() { Name = "QUAVELIN_TEST", FlightRule = "IFR", CruiseAlt = 35000 };
            route.Waypoints.AddRange(points.Select(n => new LANVORARoute_Waypoint() { ID = n.ID, Latitude = n.Location.getLAT(), Longitude = n.Location.getLON(), Altitude = 35000 }));
            return route;
        }

        /// <summary>
        /// Saves the plan as pack.zip in a new pack folder whose FlightplanDatabase.xml names the pack
        /// as LoadFlightplanPackage does (after the last backslash) with a Ruritanian operator.
        /// </summary>
        private static string SaveAndReload(Flightplan flightplan)
        {
            // Each pack gets its own GUID-named folder, because LoadPackage points the database at
            // the zip's directory. One pack per folder keeps each FlightplanDatabase.xml apart.
            string folder = Path.Combine(Path.GetTempPath(), "galtara-pack-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string zip = Path.Combine(folder, "pack.zip");
            FlightplanExporter.ExportToALRAZO(flightplan).Save(zip, Path.Combine(folder, "pack"));
            // Ruritania is the operator country that the navigation tests' FIR rules close CHARLIE
            // to. That is why the rebuilt static route in the last test goes by NORTH.
            File.WriteAllText(Path.Combine(folder, "FlightplanDatabase.xml"), "<Airlines><Airline Filename=\"" + zip.Split('\\').Last() + "\" Country=\"Ruritania\" /></Airlines>");
            return zip;
        }

        /// <summary>
        /// Loads a pack the way the controller does. It creates the private nested Package context,
        /// sets its db, directory and owner fields, and invokes LoadFlightplanPackage. The
        /// resulting pack is read back as the last entry of ALRAZOPacks.
        /// </summary>
        private static ALRAZOPack LoadPackage(TCController tcc, string zip)
        {
            Type package = typeof(TCController).GetNestedType("Package", BindingFlags.NonPublic);
            // Passing nonPublic true lets CreateInstance use Package's non-public parameterless
            // constructor.
            object context = Activator.CreateInstance(package, true);
            package.GetField("db", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(context, new LANVORAFlightplanDatabaseLocal(Path.GetDirectoryName(zip)));
            package.GetField("directory", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(context, Path.GetDirectoryName(zip));
            package.GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(context, tcc);
            // The target is null because the method is static. Its two arguments are the zip path
            // and the filled context.
            typeof(TCController).GetMethod("LoadFlightplanPackage", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new[] { zip, context });
            return tcc.ALRAZOPacks.Last();
        }

        /// <summary>
        /// Six helicopters based at Munich fly on every day to Augsburg (other flight), Salzburg and
        /// Munich (revenue); a route flight Munich-Salzburg has an old IFR route.
        /// </summary>
        private static string DynamicPack()
        {
            Airport eddm = Airport("EDDM", 48.35, 11.79);
            Flightplan_Installed flightplan = new Flightplan_Installed() { FPType = FlighplanType.FLIGHTPHASE };
            Variation_Installed variation = new Variation_Installed("EC135 ADAC", null, null, flightplan.Schedule);
            // Munich is among the candidates of aircraft based at Munich, so the week test's check
            // for legs to their own departure airport covers a real case.
            var candidates = new[] { (Airport("EDMA", 48.43, 10.93), ALRAZO_FLIGHTTYPE.OtherFlight), (Airport("LOWS", 47.79, 13.00), ALRAZO_FLIGHTTYPE.RevenueFlight), (eddm, ALRAZO_FLIGHTTYPE.RevenueFlight) };
            for (int i = 1; i <= 6; i++)
            {
                // Registrations D-EFL1 to D-EFL6 share the one variation and the Munich home base.
                Registration_DynamicFP registration = new Registration_DynamicFP("D-EFL" + i, variation) { Homebase = eddm };
                // Every candidate has Possibility 1 and all seven days 0 to 6, so no weekday is
                // left without an eligible flight.
                registration.AirportFlights.AddRange(candidates.Select(n => new AirportFlight_DynamicFP() { Airport = n.Item1, Flighttype = n.Item2, Possibility = 1, DaysOfOperation = new System.Collections.ObjectModel.ObservableCollection<int>(Enumerable.Range(0, 7)) }));
                // The route flight is given the Salzburg candidate's DaysOfOperation collection
                // itself, so both flights share one set of days.
                registration.RouteFlights.Add(new RouteFlight_DynamicFP() { LANVORARoute = Route(eddm, candidates[1].Item1), ArrivalAirport = candidates[1].Item1, Possibility = 1, Flighttype = ALRAZO_FLIGHTTYPE.RevenueFlight, DaysOfOperation = registration.AirportFlights[1].DaysOfOperation });
            }
            return SaveAndReload(flightplan);
        }

        /// <summary>
        /// No constructor runs, so none of the controller's startup work happens. Only ALRAZOPacks
        /// is set, because LoadPackage reads the loaded pack from it.
        /// </summary>
        private static TCController Controller()
        {
            TCController tcc = (TCController)FormatterServices.GetUninitializedObject(typeof(TCController));
            tcc.ALRAZOPacks = new System.Collections.ObjectModel.ObservableCollection<ALRAZOPack>();
            return tcc;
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
            // The legs are not kept in variables. They reach the registration through the
            // constructor argument, and the loaded registration lists all three.
            new Leg(registration) { STD = new FSTime(360, 10080), STA = new FSTime(460, 10080), DepartureAirport = eddf, ArrivalAirport = egll, LANVORARoute = route, FlightLevel = 350, Flightnumber = "900" };
            new Leg(registration) { STD = new FSTime(480, 10080), STA = new FSTime(580, 10080), DepartureAirport = egll, ArrivalAirport = eddf, LANVORARoute = back, FlightLevel = 360 };
            // This leg departs at minute 10000 and arrives at minute 20, crossing the end of the
            // 10080-minute rotation. Its flight time is 10080 - 10000 + 20 = 100 minutes.
            new Leg(registration) { STD = new FSTime(10000, 10080), STA = new FSTime(20, 10080), DepartureAirport = eddf, ArrivalAirport = egll, LANVORARoute = route, FlightLevel = 350 };

            Flightplan loaded = FlightplanLoader.LoadFromALRAZO(null, null, SaveAndReload(flightplan));

            Registration reg = loaded.Schedule.Aircraft.Single();
            Assert.Equal(new[] { "D-AIAB", "A320 Lufthansa" }, new[] { reg.Registration, reg.Title });
            Assert.Equal(new[] { 360, 480, 10000 }, reg.Flights.Select(n => n.STD.MinutesTotal));
            Assert.Equal(new[] { "EGLL", "EDDF", "EGLL" }, reg.Flights.Select(n => n.ArrivalAirport.ID));
            Assert.Equal("900", reg.Flights[0].Flightnumber);
            Assert.Equal(-0.46, reg.Flights[0].ArrivalAirport.Location.getLON());
            // Legs 1 and 3 were given the same route object, and after loading they still share
            // one instance.
            Assert.Same(reg.Flights[0].LANVORARoute, reg.Flights[2].LANVORARoute);
            // The rotation closes: the first leg follows the last, which arrives at 00:20 after the
            // wrap, so the aircraft stands 340 minutes before its first departure and needs catering.
            Assert.Same(reg.Flights[2], reg.Flights[0].Flight_Prevoius);
            Assert.Equal(100, reg.Flights[2].Flighttime_Total_Minutes);
            Assert.True(new QUAVELIN_Leg(reg.Flights[0]).CateringRequired);
            // Leg 2 departs at 480, only 20 minutes after leg 1 arrives at 460. QUAVELIN_Leg
            // reports no refuelling for it.
            Assert.False(new QUAVELIN_Leg(reg.Flights[1]).RefuelingRequired);
        }

        [Fact]
        public void DynamicPackLoadsWithHomeBasesAndCandidateFlights()
        {
            Airport home = Airport("LOWI", 47.26, 11.34);
            Airport lowk = Airport("LOWK", 46.64, 14.34);
            Flightplan_Installed flightplan = new Flightplan_Installed() { FPType = FlighplanType.FLIGHTPHASE };
            Registration_DynamicFP registration = new Registration_DynamicFP("OE-XAA", new Variation_Installed("EC135 ADAC", null, null, flightplan.Schedule)) { Homebase = home };
            // The POI flight starts with no days and gets only day 5. It has no flight number,
            // which must come back as null.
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
            // The airport flight and the route flight name the same LOWK object, and that identity
            // survives the round trip.
            Assert.Same(reg.AirportFlights.Single().Airport, reg.RouteFlights.Single().ArrivalAirport);
            // Route(home, lowk) made the home base the first waypoint.
            Assert.Equal("LOWI", reg.RouteFlights.Single().LANVORARoute.Waypoints.First().ID);
        }

        [WpfFact]
        public void DynamicPackGetsAWeekThatStrandsNoAircraftAndHasNoLegToItsOwnAirport()
        {
            Flightplan week = LoadPackage(Controller(), DynamicPack()).Flightplan;

            Assert.Equal(6, week.Schedule.Aircraft.Count());
            // An aircraft whose flights all depart on one day would be stranded for the rest of
            // the week. Each aircraft needs departures on at least two distinct days.
            Assert.All(week.Schedule.Aircraft, n => Assert.True(n.Flights.Select(l => l.STD.Day).Distinct().Count() > 1, n.Registration + " flies on one day only"));
            // Munich is a candidate for aircraft based at Munich, so this checks that such a
            // candidate never becomes a leg from Munich to itself.
            Assert.DoesNotContain(week.Schedule.Flights, n => n.DepartureAirport.ID == n.ArrivalAirport.ID);
        }

        [WpfFact]
        public void RouteRebuildSavesAStaticPacksNewRoutesAndLeavesADynamicPacksFile()
        {
            TCController tcc = Controller();
            // CreateDatabase writes a fresh database and clears cached navigation data, so this
            // instance reads the test airways and FIRs.
            LittleNavMap nav = new LittleNavMap(NavigationDataTests.CreateDatabase(), false);
            // NavigationData is a non-public property, so it is set through reflection before any
            // route is rebuilt.
            typeof(TCController).GetProperty("NavigationData", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(tcc, nav);
            Flightplan_Installed flightplan = new Flightplan_Installed();
            Airport edda = Airport("EDDA", 50.0, 6.0);
            Airport eddb = Airport("EDDB", 50.0, 14.0);
            new Leg(new Registration_Schedule("D-AIAB", new Variation_Installed("A320 Lufthansa", null, null, flightplan.Schedule)) { Rotation = 10080 }) { STD = new FSTime(360, 10080), STA = new FSTime(460, 10080), DepartureAirport = edda, ArrivalAirport = eddb, LANVORARoute = Route(edda, eddb), FlightLevel = 350 };
            string staticZip = SaveAndReload(flightplan);
            string dynamicZip = DynamicPack();

            // Called as the start calls it, with no progress bar: reflection cannot pass WPF's
            // ProgressBar, whose type does not load here, so the call is emitted.
            DynamicMethod update = new DynamicMethod("update", null, new[] { typeof(TCController), typeof(ALRAZOPack), typeof(string), typeof(string) }, typeof(TCController), true);
            ILGenerator il = update.GetILGenerator();
            // The arguments are pushed in order: the controller, the pack, a new BackgroundWorker,
            // the cycle, the airspace database version, 0.0, null where the progress bar goes, and
            // true.
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Newobj, typeof(BackgroundWorker).GetConstructor(Type.EmptyTypes));
            il.Emit(OpCodes.Ldarg_2);
            il.Emit(OpCodes.Ldarg_3);
            il.Emit(OpCodes.Ldc_R8, 0d);
            il.Emit(OpCodes.Ldnull);
            il.Emit(OpCodes.Ldc_I4_1);
            il.Emit(OpCodes.Call, typeof(TCController).GetMethod("UpdateRouteFiles", BindingFlags.Instance | BindingFlags.NonPublic));
            il.Emit(OpCodes.Ret);
            // Both packs are loaded into the same controller before either is updated. This makes
            // the dynamic pack the last entry of ALRAZOPacks.
            foreach (ALRAZOPack pack in new[] { LoadPackage(tcc, staticZip), LoadPackage(tcc, dynamicZip) })
            {
                // nav.Cycle and nav.LANVORAAirspaceDB are the values later found on the rebuilt
                // route.
                update.Invoke(null, new object[] { tcc, pack, nav.Cycle, nav.LANVORAAirspaceDB });
            }

            // The static zip is read again from disk, so the assertions see what UpdateRouteFiles
            // saved rather than the pack in memory.
            LANVORARouteFile rebuilt = FlightplanLoader.LoadFromALRAZO(null, null, staticZip).Schedule.Flights.Single().LANVORARoute;
            // With Ruritania as the operator country, CHARLIE is closed. The route therefore goes
            // by NORTH on J2 instead of over MIKEA and MIKEB.
            Assert.Equal(new[] { "EDDA", "NORTH", "EDDB" }, rebuilt.Waypoints.Select(n => n.ID));
            // 2501 is CreateDatabase's default cycle. The other value is the version in the FIR
            // rules file that NavigationDataTests' static constructor writes when CreateDatabase
            // is first called.
            Assert.Equal(new[] { "2501", "20250101_0001" }, new[] { rebuilt.AIRACCycle, rebuilt.LANVORA_FIR_DB });
            // The dynamic pack's zip still loads as FLIGHTPHASE, so its file was left as it was.
            Assert.Equal(FlighplanType.FLIGHTPHASE, FlightplanLoader.LoadFromALRAZO(null, null, dynamicZip).FPType);
            string plans = Path.Combine(Path.GetDirectoryName(dynamicZip), "plans");
            // Groups the dynamic pack's legs by the name of the PLN file generated for each. Every
            // group must hold one airport pair, so no two different pairs share a plan file.
            IEnumerable<IGrouping<string, Leg>> files = tcc.ALRAZOPacks.Last().Flightplan.Schedule.Flights.GroupBy(n => PLNGenerator.GeneratePLNFile(n, n.LANVORARoute, plans, FSType.MSFS2020).Name);
            Assert.All(files, n => Assert.Single(n.Select(l => l.DepartureAirport.ID + "-" + l.ArrivalAirport.ID).Distinct()));
        }
    }
}
