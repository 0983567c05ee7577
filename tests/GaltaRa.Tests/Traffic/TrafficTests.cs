/*
 * Drives the traffic controller's injection, limiting, weather and service paths end to end
 * against an in-process simulator. The constructor builds a TCController and a
 * SimConnectController without running their constructors and sets their members by hand. It then
 * seeds the simulator's user object with a time and position and pumps one second before
 * TrafficManager is created. Tests add a flightplan pack or aircraft, call InjectTraffic and run
 * manageTraffic passes by reflection, pumping a second between passes so the simulator's replies
 * reach the connector. Assertions read the simulator's recorded calls and objects as well as the
 * manager's collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using GaltaRa.Common.Aviation.Aircraft;
using GaltaRa.Common.Aviation.Airports;
using GaltaRa.Common.FlightSimulator.Flightplans;
using GaltaRa.Common.FlightSimulator.Times;
using GaltaRa.Common.Flightplans.ALRAZO.Sectors;
using GaltaRa.Connector.General;
using GaltaRa.Connector.Interface.P3D;
using GaltaRa.Connector.SimObject;
using GaltaRa.Connector.Time;
using GaltaRa.Databases.Airports;
using GaltaRa.Common.FlightSimualator.SceneryBGL;
using GaltaRa.TrafficController.Classes.Cache;
using GaltaRa.TrafficController.Classes.Manager;
using GaltaRa.TrafficController.Classes.Manager.Moduls;
using GaltaRa.TrafficController.Classes.Objects.Airports;
using GaltaRa.TrafficController.Classes.Objects.Aviation;
using GaltaRa.TrafficController.Classes.TrafficFiles;
using GaltaRa.TrafficController.Classes.WCF;
using GaltaRa.TrafficController.Controller;
using GaltaRa.Tests.Flightplans;
using GaltaRa.Utilities.FlightSimulator;
using GaltaRa.Utilities.General;
using GaltaRa.WCF.Services.QUAVELIN;
using GaltaRa.WCF.Services.QUAVELIN.Client;
using Microsoft.FlightSimulator.SimConnect;
using Xunit;

namespace GaltaRa.Tests.Traffic
{
    /// <summary>
    /// The traffic manager of a session with the user at Frankfurt on Monday 1 January 2024 06:40
    /// UTC, minute 400 of a weekly rotation. The controller's window and connection are not built:
    /// the controller gets the connector over the SimConnect stand-in. The simulation counts as
    /// paused, so no tick starts a pass on its own; the tests run the passes.
    /// </summary>
    [Collection("Simulator")]
    public class TrafficTests
    {
        internal readonly Simulator simulator = new Simulator();
        internal readonly SimConnect_P3D simConnect = new SimConnect_P3D();
        /// <summary>
        /// GetUninitializedObject skips every constructor, so each member the code under test
        /// reaches must be assigned in the constructor below; anything left unset stays null or
        /// default.
        /// </summary>
        internal readonly TCController tcc = (TCController)FormatterServices.GetUninitializedObject(typeof(TCController));
        internal readonly TrafficManager trafficManager;
        private readonly Airport eddf = FlightplanPackTests.Airport("EDDF", 50.03, 8.57);
        private readonly Airport edds = FlightplanPackTests.Airport("EDDS", 48.69, 9.22);

        /// <summary>
        /// The order matters: the connector and its time and position objects must exist before the
        /// user's variables are pumped, and those must be pumped before TrafficManager is built
        /// from the controller.
        /// </summary>
        public TrafficTests()
        {
            // Simulator.Current is static state shared by every instance; the xUnit "Simulator"
            // collection keeps these tests from running in parallel and overwriting it.
            Simulator.Current = this.simulator;
            // The connection comes first so the "1sec" subscription on the next line is registered
            // on it; oneSecond depends on that subscription to deliver TrafficController_1sec.
            this.simConnect.Connect(IntPtr.Zero, 0x4032);
            this.simConnect.SubscribeToSystemEvent(EventIdentifier.TrafficController_1sec, "1sec");
            // Built without its constructor like the controller; its properties are set through
            // the reflection helper because they may not have public setters.
            SimConnectController scc = (SimConnectController)FormatterServices.GetUninitializedObject(typeof(SimConnectController));
            set(scc, "SimConnect", this.simConnect);
            set(scc, "CurrentSimTime", new SimTime(this.simConnect));
            set(scc, "UserPosition", new UserPosition(this.simConnect));
            set(scc, "SimulationPaused", true);
            set(this.tcc, "SimConnectController", scc);
            this.tcc.FSType = FSType.P3DV5;
            this.tcc.ALRAZOPacks = new ObservableCollection<ALRAZOPack>();
            this.tcc.BGLPacks = new ObservableCollection<BGLPack>();
            // The database is opened before it is handed to the controller.
            AirportDB airportDB = new AirportDB();
            airportDB.Open();
            set(this.tcc, "airportDB", airportDB);
            this.tcc.airportBGLInfos = new List<AirportBGLInfo>();
            // Only the two titles the packs use, "A320 Lufthansa" and "H135 Rega", are listed as
            // installed; the glider's "ASK 21" is not, and the contact and interaction point lists
            // are empty.
            this.tcc.simObjectInfos = new List<SimObjectInfo>() { new SimObjectInfo() { Fltsims = new FltsimInfoList() { new FltsimInfo() { Title = "A320 Lufthansa" }, new FltsimInfo() { Title = "H135 Rega" } }, ContactPoints = new ContactPointInfoList(), InteractionPoints = new InteractionPointInfoList() } };

            uint user = this.simulator.UserObjectID;
            this.simulator.Set(user, "ZULU YEAR", 2024);
            this.simulator.Set(user, "ZULU MONTH OF YEAR", 1);
            this.simulator.Set(user, "ZULU DAY OF MONTH", 1);
            // 6 * 3600 + 40 * 60 = 24000 seconds, which is minute 400 of the day, the value the
            // schedules below are measured against.
            this.simulator.Set(user, "ZULU TIME", 6 * 3600 + 40 * 60.0);
            this.simulator.Set(user, "PLANE LATITUDE", 50.03);
            this.simulator.Set(user, "PLANE LONGITUDE", 8.57);
            // Delivers the time and position just set to the connector's SimTime and UserPosition
            // before the manager exists.
            this.oneSecond();
            // The new manager is also stored in the controller's TrafficManager property, so code
            // that reaches the manager through the controller finds this instance.
            this.trafficManager = new TrafficManager(this.tcc);
            set(this.tcc, "TrafficManager", this.trafficManager);
        }

        /// <summary>
        /// Looks up an instance property, public or not, on the target's runtime type; a missing
        /// property makes GetProperty return null and the call throw, and a property without a
        /// setter makes SetValue throw.
        /// </summary>
        internal static void set(object target, string property, object value)
        {
            target.GetType().GetProperty(property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>
        /// Triggering only queues the event; ReceiveMessage is what dispatches it, so one call
        /// pumps one round of messages.
        /// </summary>
        internal void oneSecond()
        {
            this.simulator.TriggerEvent("1sec");
            this.simConnect.ReceiveMessage();
        }

        /// <summary>
        /// manageTraffic is private and declared on Injection_TrafficManager, so it is looked up on
        /// that type and invoked on the ALRAZO manager; with the simulation paused this is the only
        /// way a pass runs.
        /// </summary>
        private void pass()
        {
            typeof(Injection_TrafficManager).GetMethod("manageTraffic", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this.trafficManager.ALRAZO_TrafficManager, null);
        }

        /// <summary>
        /// 10080 is the number of minutes in a week, the same modulus as each registration's
        /// Rotation; 360 is 06:00, 460 is 07:40 and 600 is 10:00.
        /// </summary>
        private static Leg leg(Registration_Schedule registration, int std, int sta, Airport from, Airport to)
        {
            return new Leg(registration) { STD = new FSTime(std, 10080), STA = new FSTime(sta, 10080), DepartureAirport = from, ArrivalAirport = to, LANVORARoute = FlightplanPackTests.Route(from, to), FlightLevel = 240 };
        }

        /// <summary>
        /// D-AIAB flies Frankfurt-Stuttgart from 06:00 to 07:40 and back at 10:00, the helicopter
        /// D-HELI flies Frankfurt-Stuttgart from 06:00 to 07:40; D-AIAC stands at Frankfurt until its
        /// flight at 10:00. ModelDB knows none of the models. Before them all, D-GLID of a category
        /// that no manager injects (a pack may give any number) flies at the same time.
        /// After the first pass creates them, the simulator reports them and the second pass gives
        /// each registration its simulator object.
        /// </summary>
        private void injectPack()
        {
            Flightplan_Installed flightplan = new Flightplan_Installed();
            Variation_Installed glider = new Variation_Installed("ASK 21", null, null, flightplan.Schedule) { Category = (AircraftCategory)2 };
            leg(new Registration_Schedule("D-GLID", glider) { Rotation = 10080 }, 360, 460, this.eddf, this.edds);
            Variation_Installed variation = new Variation_Installed("A320 Lufthansa", null, null, flightplan.Schedule);
            Registration_Schedule flying = new Registration_Schedule("D-AIAB", variation) { Rotation = 10080 };
            // At minute 400 the previous leg, 360 to 460, is under way (360 ≤ 400 < 460), so
            // D-AIAB is expected to be created in flight.
            leg(flying, 600, 700, this.edds, this.eddf).Flight_Prevoius = leg(flying, 360, 460, this.eddf, this.edds);
            Registration_Schedule parked = new Registration_Schedule("D-AIAC", variation) { Rotation = 10080 };
            // The leg set as previous runs from 800 to 900, so nothing is airborne at minute 400
            // and the 600 departure is the next event; D-AIAC is expected to be created parked at
            // EDDF.
            leg(parked, 600, 700, this.eddf, this.edds).Flight_Prevoius = leg(parked, 800, 900, this.edds, this.eddf);
            Variation_Installed helicopter = new Variation_Installed("H135 Rega", null, null, flightplan.Schedule) { Category = AircraftCategory.Helicopter };
            leg(new Registration_Schedule("D-HELI", helicopter) { Rotation = 10080 }, 360, 460, this.eddf, this.edds);
            // Sector crossings are built only after every leg exists, one set per leg in the
            // schedule.
            foreach (Leg flight in flightplan.Schedule.Flights)
            {
                flightplan.Schedule.SectorCrossings.AddRange(Sector.BuildSectorCrossings(flight));
            }
            // A fresh directory per run keeps packs from different tests apart; the enroute create
            // call is expected to name a file that exists.
            string directory = Path.Combine(Path.GetTempPath(), "galtara-traffic-" + Guid.NewGuid().ToString("N"));
            this.tcc.ALRAZOPacks.Add(new ALRAZOPack(null, directory) { Flightplan = flightplan });

            this.trafficManager.InjectTraffic();
            this.pass();
            // Single throws unless exactly one object carries the helicopter's title; its type is
            // set to HELICOPTER before the next second so the simulator reports it as a
            // helicopter.
            this.simulator.Objects.Values.Single(n => (string)n.Vars["TITLE"] == "H135 Rega").Type = SIMCONNECT_SIMOBJECT_TYPE.HELICOPTER;
            this.oneSecond();
            this.pass();
        }

        [WpfFact]
        public void PackInjectsItsAircraftInFlightOrParkedAsTheScheduleSays()
        {
            this.injectPack();

            // Each recorded call is an object array with the call name first, followed by
            // SimConnect's arguments: title, tail number, flight number, flight plan path, flight
            // plan position.
            object[] enroute = this.simulator.Sent.Single(n => (string)n[0] == "AICreateEnrouteATCAircraft");
            Assert.Equal(new object[] { "A320 Lufthansa", "D-AIAB" }, enroute.Skip(1).Take(2));
            // Index 5 is the flight plan position: (400 - 360) / (460 - 360) = 0.4, inside the
            // asserted range.
            Assert.InRange((double)enroute[5], 0.3, 0.5);
            Assert.True(File.Exists((string)enroute[4]));
            object[] parked = this.simulator.Sent.Single(n => (string)n[0] == "AICreateParkedATCAircraft");
            // For a parked create the arguments are title, tail number and airport ID.
            Assert.Equal(new object[] { "A320 Lufthansa", "D-AIAC", "EDDF" }, parked.Skip(1).Take(3));
            // Three, because the glider's category is not injected by any manager.
            Assert.Equal(3, this.trafficManager.AIAircraft.Count);
            foreach (QUAVELIN_AISimObject_Aviation aircraft in this.trafficManager.AIAircraft)
            {
                // Each managed aircraft must own the simulator object whose ATC ID matches its
                // registration, which shows the second pass paired them correctly.
                Assert.Equal(aircraft.Registration.Registration, this.simulator.Objects[aircraft.AISimObject.ObjectID].Vars["ATC ID"]);
            }
        }

        [WpfFact]
        public void HelicopterInFlightIsMergedAndGetsItsWaypointList()
        {
            this.injectPack();

            QUAVELIN_AIHelicopter helicopter = this.trafficManager.AIAircraft.OfType<QUAVELIN_AIHelicopter>().Single();
            Assert.Same(this.trafficManager.ALRAZO_TrafficManager, helicopter.Injection_TrafficManager);
            Assert.Equal(AI_HELICOPTER_TRAFFIC_STATUS.FLYING_ENROUTE, helicopter.HelicopterStatus);
            // The helicopter's only waypoint is the destination of its leg.
            Assert.Equal("EDDS", helicopter.Waypoints.Single().ID);
            Assert.Single((object[])this.simulator.Objects[helicopter.AISimObject.ObjectID].Vars["AI WAYPOINT LIST"]);
        }

        /// <summary>
        /// D-HELJ stands at Frankfurt, which nothing has reported yet, until its flight at 10:00.
        /// </summary>
        [WpfFact]
        public void ParkedHelicopterGetsItsAirportManaged()
        {
            Flightplan_Installed flightplan = new Flightplan_Installed();
            Variation_Installed helicopter = new Variation_Installed("H135 Rega", null, null, flightplan.Schedule) { Category = AircraftCategory.Helicopter };
            Registration_Schedule parked = new Registration_Schedule("D-HELJ", helicopter) { Rotation = 10080 };
            leg(parked, 600, 700, this.eddf, this.edds).Flight_Prevoius = leg(parked, 800, 900, this.edds, this.eddf);
            foreach (Leg flight in flightplan.Schedule.Flights)
            {
                flightplan.Schedule.SectorCrossings.AddRange(Sector.BuildSectorCrossings(flight));
            }
            // This pack shares the plain temp path instead of a unique directory.
            this.tcc.ALRAZOPacks.Add(new ALRAZOPack(null, Path.GetTempPath()) { Flightplan = flightplan });

            this.trafficManager.InjectTraffic();
            this.pass();

            // Only the parked pass runs here, so EDDF can only have been added by managing the
            // helicopter's departure airport.
            Assert.Single(this.trafficManager.AirportManager.ManagedAirports, n => n.ID == "EDDF");
        }

        /// <summary>
        /// The weather of a managed airport comes from the simulator's report for it; a report asked
        /// for by someone else is left alone.
        /// </summary>
        [WpfFact]
        public void WeatherManagerGivesAManagedAirportTheSimulatorsReport()
        {
            QUAVELIN_Airport airport = new QUAVELIN_Airport("EDDF") { Location = this.eddf.Location };
            this.trafficManager.AirportManager.ManagedAirports.Add(airport);
            // A visibility of 300 m in fog is the report expected to map to CAT_II.
            this.simulator.Metars["EDDF"] = "EDDF 010630Z 24012KT 0300 FG 12/09 Q1012";
            // The manager is only constructed; the test keeps no reference to it.
            new WeatherManager(this.tcc);

            this.oneSecond();
            // The second receive delivers the observation that answers the request raised on the
            // tick.
            this.simConnect.ReceiveMessage();
            Assert.Equal(AIRPORT_WEATHER_STATUS.CAT_II, airport.AirportWeatherStatus);

            // Nothing is asserted after this request; the test only requires that a reply no
            // managed request asked for is handled without throwing.
            this.simConnect.WeatherRequestObservationAtStation(RequestIdentifier.REQUEST_WEATHERUPDATE, "EDDF");
            this.simConnect.ReceiveMessage();
        }

        [WpfFact]
        public void AirplaneWhoseModelIsNotInModelDBGetsItsNextLegAfterItsFlight()
        {
            this.injectPack();
            QUAVELIN_AIAirplane airplane = this.trafficManager.AIAircraft.OfType<QUAVELIN_AIAirplane>().Single(n => n.Reg == "D-AIAB");
            // 7 * 3600 + 50 * 60 = 28200 seconds, minute 470, ten minutes after the 460 arrival.
            this.simulator.Set(this.simulator.UserObjectID, "ZULU TIME", 7 * 3600 + 50 * 60.0);
            // Each state is reported for a full second and followed by a pass, so the manager sees
            // the airplane first climbing and then active.
            foreach (string state in new[] { "climb", "active" })
            {
                this.simulator.Set(airplane.AISimObject.ObjectID, "AI TRAFFIC STATE", state);
                this.oneSecond();
                this.pass();
            }

            // After the 360-460 leg, the next leg is expected to be the 600 return.
            Assert.Equal(600, airplane.NextLeg.Leg.STD.MinutesTotal);
        }

        [WpfFact]
        public void LimiterRemovesParkedAirplanesAwayFromItsAirports()
        {
            this.trafficManager.AirportManager.ManagedAirports.Add(new QUAVELIN_Airport("EDDS") { Location = this.edds.Location });
            this.trafficManager.AirportManager.ManagedAirports.Add(new QUAVELIN_Airport("EDDF") { Location = this.eddf.Location });
            Airport lfpg = FlightplanPackTests.Airport("LFPG", 49.01, 2.55);
            Variation_Installed variation = new Variation_Installed("A320 Lufthansa", null, null, new Flightplan_Installed().Schedule);
            foreach (Airport at in new[] { this.eddf, this.edds, lfpg })
            {
                // Registrations are named after the airport the airplane departs from: D-EDDF,
                // D-EDDS and D-LFPG.
                Registration_Schedule registration = new Registration_Schedule("D-" + at.ID, variation) { Rotation = 10080 };
                uint id = this.simulator.AddObject(SIMCONNECT_SIMOBJECT_TYPE.AIRCRAFT, "A320 Lufthansa", registration.Registration);
                this.simulator.Set(id, "AI TRAFFIC STATE", "active");
                this.oneSecond();
                // The second pumped just before lets the collector see the new object before it is
                // wrapped.
                QUAVELIN_AIAirplane airplane = new QUAVELIN_AIAirplane(this.trafficManager.AICollector.AIObjects.Single(n => n.ObjectID == id) as AISimObject_Airplane, registration, this.simConnect);
                airplane.SetupNextLeg(leg(registration, 600, 700, at, this.eddf));
                this.trafficManager.AIAircraft.Add(airplane);
            }
            this.trafficManager.AIAircraft.Add(new QUAVELIN_AIHelicopter(new Registration_Schedule("D-HELI", variation)));
            // The ICAO codes are given in lower case while the managed airports use upper case.
            this.trafficManager.TrafficLimiter.DepAptICAO = "edds";
            this.trafficManager.TrafficLimiter.DesAptICAO = "lfpg";

            this.trafficManager.TrafficLimiter.Enable();

            // D-EDDF departs from neither edds nor lfpg, so its object is removed even though EDDF
            // is a managed airport; the other two remain.
            Assert.Equal(new[] { "D-EDDS", "D-LFPG" }, this.simulator.Objects.Values.Where(n => n.Type == SIMCONNECT_SIMOBJECT_TYPE.AIRCRAFT).Select(n => n.Vars["ATC ID"]));
            // The helicopter has no simulator object and stays in the list.
            Assert.Equal(new[] { "D-EDDS", "D-LFPG", "D-HELI" }, this.trafficManager.AIAircraft.Where(n => n.Registration != null).Select(n => n.Registration.Registration));

            // Without a given departure, Enable takes the managed airport nearest to the user.
            this.trafficManager.TrafficLimiter.Disable();
            this.trafficManager.TrafficLimiter.DepAptICAO = "";
            // The user's position equals EDDF's coordinates, so EDDF is the nearest managed
            // airport.
            this.trafficManager.TrafficLimiter.Enable();
            Assert.Equal("EDDF", this.trafficManager.TrafficLimiter.DepAptICAO);
        }

        [WpfFact]
        public void ServiceListsTheInjectedTrafficAndRemovesAnObject()
        {
            this.injectPack();
            // The base address comes from the service assembly's configuration file, the first one
            // listed for AircraftDataService.
            Configuration config = ConfigurationManager.OpenExeConfiguration(typeof(AircraftDataService).Assembly.Location);
            string baseAddress = ServiceModelSectionGroup.GetSectionGroup(config).Services.Services[typeof(AircraftDataService).FullName].Host.BaseAddresses[0].BaseAddress;
            // The host serves this single instance, built over the test's controller.
            ServiceHost host = new ServiceHost(new AircraftDataService(this.tcc), new Uri(baseAddress));
            host.AddServiceEndpoint(typeof(IAircraftDataService), new WSHttpBinding(SecurityMode.None), "AircraftDataService");
            host.Open();
            try
            {
                // The client uses the same unsecured binding, and its address joins the base
                // address with the endpoint's relative name.
                AircraftDataServiceClient client = new AircraftDataServiceClient(new WSHttpBinding(SecurityMode.None), new EndpointAddress(new Uri(new Uri(baseAddress), "AircraftDataService")));

                List<AircraftData> traffic = client.GetALRAZOInjectedTraffic();
                AircraftData flying = traffic.Single(n => n.Registration == "D-AIAB");
                Assert.Equal(new[] { "D-AIAB", "D-AIAC", "D-HELI" }, traffic.Select(n => n.Registration).OrderBy(n => n));
                // D-AIAB's listed leg is the one in flight: EDDF to EDDS, 360 to 460.
                Assert.Equal(new object[] { "A320 Lufthansa", "EDDF", "EDDS", 360, 460 }, new object[] { flying.Title, flying.DepartureApt, flying.DestinationApt, flying.STD, flying.STA });

                // The ID passed is the simulator object ID, which the next assertion looks up.
                client.RemoveALRAZOSimObject(flying.ID);

                Assert.False(this.simulator.Objects.ContainsKey(flying.ID));
                Assert.Equal(new[] { "D-AIAC", "D-HELI" }, client.GetALRAZOInjectedTraffic().Select(n => n.Registration).OrderBy(n => n));
                client.Close();
            }
            finally
            {
                // The host is closed in finally so a failed assertion still frees the address; the
                // client is closed only on success.
                host.Close();
            }
        }
    }
}
