using GaltaRa.Common.Aviation.Airports;
using GaltaRa.Common.FlightSimualator.SceneryBGL;
using GaltaRa.Common.FlightSimulator.Airports;
using GaltaRa.Common.Flightplans.ALRAZO.Sectors;
using GaltaRa.Connector;
using GaltaRa.Connector.Facilities;
using GaltaRa.Connector.General;
using GaltaRa.Connector.Interface;
using GaltaRa.Connector.SimObject;
using GaltaRa.TrafficController.Classes.Database;
using GaltaRa.TrafficController.Classes.Objects;
using GaltaRa.TrafficController.Classes.Objects.Airports;
using GaltaRa.TrafficController.Classes.Objects.Airports.AirportTraffic;
using GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles;
using GaltaRa.TrafficController.Classes.Objects.Airports.Humans;
using GaltaRa.TrafficController.Classes.Objects.Aviation;
using GaltaRa.TrafficController.Classes.Util;
using GaltaRa.TrafficController.Controller;
using GaltaRa.Utilities.General;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Threading;

namespace GaltaRa.TrafficController.Classes.Manager.Moduls
{
    /// <summary>
    /// Manages the Airport loading Unloading and Traffic functions
    /// </summary>
    /// <remarks>
    /// Acts on the master Traffic Program
    /// </remarks>
    internal partial class AirportManager
    {
        /// <summary>
        /// Milliseconds between two resyncs of the active airports.
        /// </summary>
        private const double UpdateActiveAirportsInterval = 10000;

        internal TrafficManager TrafficManager;

        /// <summary>
        /// The airports the manager knows: those the simulator reports near the user and those
        /// added for the traffic.
        /// </summary>
        internal ObservableCollection<QUAVELIN_Airport> ManagedAirports { get; } = new ObservableCollection<QUAVELIN_Airport>();

        /// <summary>
        /// The managed airports within ActiveAirportRange of the user, whose ground operations run.
        /// </summary>
        internal List<QUAVELIN_Airport> ActiveManagedAirports = new List<QUAVELIN_Airport>();

        internal FacilityCollector FacilityCollector_airport;

        /// <summary>
        /// One facility request at a time: the lock and the airport it was sent for.
        /// </summary>
        internal bool FacilityRequestActive;
        internal QUAVELIN_Airport CurrentFacilityRequestAirport;

        /// <summary>
        /// Ground operations wait until the traffic injection has made its first passes.
        /// </summary>
        internal bool blockManageGroudOps = true;

        private bool manageGroundOpsInProgress;

        /// <summary>
        /// Vehicles per stand, as a factor of the counts QUAVELIN_Airport derives from its stands.
        /// </summary>
        private double groundVehicleDensity = 1;

        private readonly GroundVehicleDB groundVehicleDB;

        private readonly System.Timers.Timer timer_updateActiveAirports = new System.Timers.Timer(UpdateActiveAirportsInterval);

        /// <summary>
        /// Defines the service vehicles' data, follows the simulator's airport list, the facility
        /// data and the objects it creates, resyncs the active airports on a timer and runs a
        /// ground operations cycle on each sim time tick.
        /// </summary>
        internal AirportManager(TrafficManager trafficManager)
        {
            this.TrafficManager = trafficManager;
            this.groundVehicleDB = new GroundVehicleDB();

            SimConnect_AIG simConnect = trafficManager.SimConnect;
            simConnect.AddToDataDefinition<InitialData_Services_Catering>(DATA_DEFINITION_QUAVELIN.SERVICE_CATERING_INIT_VALUES,
                "CATERINGTRUCK AIRCRAFT DOOR CONTACT OFFSET Z:meters", "CATERINGTRUCK ELEVATION CURRENT:meters");
            simConnect.AddToDataDefinition<InitialData_Services_Stairs>(DATA_DEFINITION_QUAVELIN.SERVICE_STAIRS_INIT_VALUES,
                "BOARDINGRAMP ELEVATION CURRENT:meters", "BOARDINGRAMP END POSITION Y:meters", "BOARDINGRAMP END POSITION Z:meters", "BOARDINGRAMP START POSITION Y:meters", "BOARDINGRAMP START POSITION Z:meters");
            simConnect.AddToDataDefinition<InitialData_Services_BaggageLoader>(DATA_DEFINITION_QUAVELIN.SERVICE_BAGGAGE_INIT_VALUES,
                "BAGGAGELOADER END RAMP Y:meters", "BAGGAGELOADER END RAMP Z:meters", "BAGGAGELOADER PIVOT Y:meters", "BAGGAGELOADER PIVOT Z:meters");
            simConnect.RecvFacilityDataEnd += SimConnect_RecvFacilityDataEnd;
            simConnect.RecvAssignedObjectId += SimConnect_RecvAssignedObjectId;
            trafficManager.AIGroundVehicles.CollectionChanged += AIGroundVehicles_CollectionChanged;

            FacilityCollector_airport = new FacilityCollector(simConnect);
            FacilityCollector_airport.ICAOCodes.CollectionChanged += SimFacilityAirport_CollectionChanged;

            trafficManager.TCController.SimConnectController.CurrentSimTime.PropertyChanged += CurrentSimTime_PropertyChanged;
            timer_updateActiveAirports.Elapsed += Timer_updateActiveAirports_Elapsed;
            timer_updateActiveAirports.Start();
        }

        #region Events

        /// <summary>
        /// Data Collection Trigger for Facility Collector (SimConnect)
        /// </summary>
        /// <param name="sender">The Simconnect Objects</param>
        /// <param name="e">Event Arguments (Not in use)</param>
        private void SimConnect_RecvFacilityDataEnd(object sender, EventArgs e)
        {
            // Only one facility request is outstanding at a time, and this end event belongs to
            // the airport stored when that request was sent.
            if (CurrentFacilityRequestAirport != null)
            {
                try
                {
                    TrafficControllerLogger.logStackTrace("Received Data for: " + CurrentFacilityRequestAirport.ID);
                    CurrentFacilityRequestAirport.BuildUpTaxiwayNetwork();
                    CurrentFacilityRequestAirport.SetupVehicleCount(groundVehicleDensity);
                    CurrentFacilityRequestAirport.AirportDataLoaded = true;
                    CurrentFacilityRequestAirport = null;
                }
                catch(Exception ex)
                {
                    TrafficControllerLogger.logStackTrace("Unable to Build Network/Setup Vehicles for: " + CurrentFacilityRequestAirport.ID);
                    TrafficControllerLogger.logStackTrace(ex.Message);
                    TrafficControllerLogger.logStackTrace(ex.StackTrace);
                    // The airport is still marked loaded after a failure, so later passes of
                    // updateActiveAirports do not request its data again.
                    CurrentFacilityRequestAirport.AirportDataLoaded = true;
                    CurrentFacilityRequestAirport = null;
                }
            }
            // The request lock is released even when no airport was pending, so a later airport
            // can send its request.
            FacilityRequestActive = false;
        }

        /// <summary>
        /// Trigger Method for adding new Airports by Manager interface
        /// </summary>
        /// <param name="sender">The source of the Event (Not in Use)</param>
        /// <param name="e">Event Arg (Contains Identification String of the new Airport)</param>
        private void SimFacilityAirport_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Collection changes are ignored entirely while FSType is NONE.
            if (TrafficManager.TCController.FSType == Utilities.FlightSimulator.FSType.NONE)
            {
                return;
            }
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Get new Airport
                    string new_airport = e.NewItems[0].ToString();

                    // Check if Airport is already loaded
                    if (ManagedAirports.Where(x => x.ID == new_airport).Count() == 0)
                    {
                        // Create Airport Object
                        QUAVELIN_Airport new_apt = new QUAVELIN_Airport(new_airport);

                        // Append Database Entry
                        try
                        {
                            // Lookup failures are swallowed, which leaves DBEntry unset when the
                            // airport is not in the database.
                            new_apt.DBEntry = TrafficManager.TCController.airportDB[new_apt.ID].First();
                        }
                        catch
                        {
                        }

                        // Append Airport Location
                        try
                        {
                            // The location comes from the database entry first, then from the
                            // first BGL info with a matching ICAO. If both fail, Location stays
                            // unset.
                            new_apt.Location = new GeoPoint(TrafficManager.TCController.airportDB[new_airport].First().Latitude, TrafficManager.TCController.airportDB[new_airport].First().Longitude);
                        }
                        catch
                        {
                            try
                            {
                                new_apt.Location = new GeoPoint(TrafficManager.TCController.airportBGLInfos.Where(x => x.ICAO == new_airport).First().Lat, TrafficManager.TCController.airportBGLInfos.Where(x => x.ICAO == new_airport).First().Lon);
                            }
                            catch
                            {
                                // BGL Info not found
                            }
                        }

                        // Append Scenery BGL Information
                        if (TrafficManager.TCController.FSType != Utilities.FlightSimulator.FSType.NONE)
                        {
                            // Without a usable record the airport is managed without its layout.
                            AirportBGLInfo source = sceneryRecord(new_airport);
                            if (source != null)
                            {
                                new_apt.AddBGL(source);
                                // The record can only be read after AddBGL has attached its source.
                                new_apt.ReadAirportBGLRecord();
                            }
                        }

                        // Add Airport to the managed airports
                        ManagedAirports.Add(new_apt);

                        // Remove BGL Info; an airport that neither the database nor the scenery
                        // places has none.
                        if (new_apt.Location != null && !TrafficManager.SpawnSectors.Contains(TrafficManager.Sectors[Sector.CalculateLatID(new_apt.Location.getLAT()), Sector.CalculateLonID(new_apt.Location.getLON())]))
                        {
                            // The airport stays managed, but its scenery data is kept only while
                            // it lies in a spawn sector.
                            new_apt.ClearBGL();
                        }
                    }
                    else
                    {
                        //Airport was already loaded
                        ManagedAirports.Where(x => x.ID == new_airport).Single().InRealityBubble = true;
                        // An airport coming back into the bubble gets its BGL source re-attached
                        // and re-read, because ClearBGL may have dropped it.
                        if (TrafficManager.TCController.FSType != Utilities.FlightSimulator.FSType.NONE)
                        {
                            AirportBGLInfo source = sceneryRecord(new_airport);
                            if (source != null)
                            {
                                ManagedAirports.Where(x => x.ID == new_airport).Single().AddBGL(source);
                                ManagedAirports.Where(x => x.ID == new_airport).Single().ReadAirportBGLRecord();
                            }
                        }
                        if (ManagedAirports.Where(x => x.ID == new_airport).Single().Location != null && !TrafficManager.SpawnSectors.Contains(TrafficManager.Sectors[Sector.CalculateLatID(ManagedAirports.Where(x => x.ID == new_airport).Single().Location.getLAT()), Sector.CalculateLonID(ManagedAirports.Where(x => x.ID == new_airport).Single().Location.getLON())]))
                        {
                            ManagedAirports.Where(x => x.ID == new_airport).Single().ClearBGL();
                        }
                    }
                    // Any add recomputes the active set, so nearby airports start loading data
                    // right away.
                    updateActiveAirports();
                    break;
                case NotifyCollectionChangedAction.Remove:
                    try
                    {
                        // Single throws when the ID is unknown or duplicated. The catch turns
                        // those removals into no-ops.
                        QUAVELIN_Airport apt = ManagedAirports.Where(n => n.ID == e.OldItems[0].ToString()).Single();
                        // Airports with AdditionalInformation are kept and only flagged as outside
                        // the bubble. All others are dropped.
                        if (apt.AdditionalInformation)
                        {
                            apt.InRealityBubble = false;
                        }
                        else
                        {
                            ManagedAirports.Remove(apt);
                        }
                    }
                    catch { }
                    break;
            }
        }

        /// <summary>
        /// Trigger Method of the Airport Manager for synchronization with the active airports
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_updateActiveAirports_Elapsed(object sender, ElapsedEventArgs e)
        {
            // This periodic resync lets active airports follow the user's movement without waiting
            // for collection events.
            updateActiveAirports();
        }
        #endregion

        /// <summary>
        /// Will update the Managed Airports List
        /// </summary>
        internal void UpdateManagedAirports()
        {
            //Remove Airports outside of Airspace
            List<QUAVELIN_Airport> Remove = new List<QUAVELIN_Airport>();
            // Removal is deferred to a second pass so the collection is not modified while it is
            // being enumerated.
            foreach (QUAVELIN_Airport apt in ManagedAirports)
            {
                Sector current = TrafficManager.Sectors[Sector.CalculateLatID(apt.Location.getLAT()), Sector.CalculateLonID(apt.Location.getLON())];
                // Airports with AdditionalInformation are kept even outside the spawn sectors.
                if (!TrafficManager.SpawnSectors.Contains(current) && !apt.AdditionalInformation)
                {
                    Remove.Add(apt);
                }
            }

            foreach (QUAVELIN_Airport remove in Remove)
            {
                ManagedAirports.Remove(remove);
            }
        }

        /// <summary>
        /// Control Methods for activating/deactivation of airport handling
        /// </summary>
        private void updateActiveAirports()
        {
            List<QUAVELIN_Airport> newActiveAirports = new List<QUAVELIN_Airport>();
            GeoPoint position = new GeoPoint(TrafficManager.TCController.SimConnectController.UserPosition.CurrentUserPosition.Latitude, TrafficManager.TCController.SimConnectController.UserPosition.CurrentUserPosition.Longitude);
            // Distance is measured to the database entry's location, not to Location; an airport
            // the database lacks is never active.
            foreach (QUAVELIN_Airport source in ManagedAirports.Where(x => { return (x.DBEntry != null && position.distance(x.DBEntry.Location.GetLocation()) < TrafficManager.ActiveAirportRange); }))
            {
                newActiveAirports.Add(source);
                if (!source.InRealityBubble)
                {

                    if (TrafficManager.SpawnSectors.Contains(TrafficManager.Sectors[Sector.CalculateLatID(source.Location.getLAT()), Sector.CalculateLonID(source.Location.getLON())]))
                    {
                        if (ManagedAirports.Where(x => x.ID == source.ID).Count() == 0)
                        {
                            ManagedAirports.Add(source);
                        }

                        source.InRealityBubble = true;
                    }
                }

                // Data is converted from BGL classes synchronously when FSType is set. When FSType
                // is NONE, it is fetched through a SimConnect facility request instead.
                if (!source.AirportDataLoaded)
                {
                    if (TrafficManager.TCController.FSType != Utilities.FlightSimulator.FSType.NONE)
                    {
                        convertAirportClassesToQUAVELINClasses(source);
                        source.SetupVehicleCount(groundVehicleDensity);
                    }
                    else
                    {
                        if (!FacilityRequestActive)
                        {
                            // The flag and the airport are stored before the request, so the end
                            // event can find the airport. Airports skipped while the lock is held
                            // are retried on later passes, because AirportDataLoaded stays false.
                            FacilityRequestActive = true;
                            CurrentFacilityRequestAirport = source;
                            TrafficControllerLogger.logStackTrace("Request Data for: " + source.ICAO);
                            FacilityCollector_airport.requestFacilityDataForAirportMSFS(source.ID);
                        }
                        else
                        {
                            TrafficControllerLogger.logStackTrace("Unable to request Data for: " + source.ICAO + " -> SimConnect Interface blocked by a pending request");
                        }
                    }
                }
            }

            foreach (QUAVELIN_Airport oldactives in ActiveManagedAirports)
            {
                if (!newActiveAirports.Contains(oldactives))
                {
                    TrafficControllerLogger.logStackTrace("Remove Vehicles at inactive Airport: " + oldactives.ID);
                    // Every vehicle in the simulator, serving a stand or not, is removed from the
                    // UI list and from the simulator. The Clear below then drops every vehicle from
                    // the airport's list.
                    foreach (QUAVELIN_AIGroundVehicle veh in oldactives.Vehicles.Where(n => n.AISimObject != null))
                    {
                        // Dispatcher.Invoke runs on the UI thread and blocks until the removal
                        // from the control's list is done.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                        new ThreadStart(delegate
                        {
                            TrafficManager.TCController.SimConnectController.UserControls.Vehicle_ManagerControl.RemoveVehicleFromList(veh);
                        }));
                        TrafficManager.SimConnect.AIRemoveObject(veh.AISimObject.ObjectID,RequestIdentifier.AIRCRAFT);
                    }
                    oldactives.Vehicles.Clear();
                    oldactives.InRealityBubble = false;
                    oldactives.UnableToManage = true;
                }
            }
            // The list is replaced wholesale. The next pass compares its new active set against
            // this one to find airports that went out of range.
            ActiveManagedAirports = newActiveAirports;
        }

        /// <summary>
        /// The airport's scenery record: the only one, or else the first add-on one; null when
        /// there is none.
        /// </summary>
        private AirportBGLInfo sceneryRecord(string icao)
        {
            List<AirportBGLInfo> sources = TrafficManager.TCController.airportBGLInfos.Where(x => x.ICAO == icao).ToList();
            return sources.Count == 1 ? sources[0] : sources.FirstOrDefault(n => n.IsAddon);
        }

        /// <summary>
        /// Manages an airport the traffic needs that the simulator has not reported, such as the
        /// departure airport of a parked aircraft. It is kept while outside the reality bubble.
        /// </summary>
        internal void AddManagedAirportInternally(string icao)
        {
            if (ManagedAirports.Any(x => x.ID == icao))
            {
                return;
            }

            QUAVELIN_Airport airport = new QUAVELIN_Airport(icao) { AdditionalInformation = true };
            airport.DBEntry = TrafficManager.TCController.airportDB[icao].FirstOrDefault();
            if (airport.DBEntry != null)
            {
                airport.Location = new GeoPoint(airport.DBEntry.Latitude, airport.DBEntry.Longitude);
            }
            if (TrafficManager.TCController.FSType != Utilities.FlightSimulator.FSType.NONE)
            {
                AirportBGLInfo source = sceneryRecord(icao);
                if (source != null)
                {
                    airport.AddBGL(source);
                    airport.ReadAirportBGLRecord();
                }
            }
            ManagedAirports.Add(airport);
        }

        /// <summary>
        /// Turns the taxi network and stands read from the scenery into the manager's classes,
        /// gives every stand its node in the network and builds the network. An airport whose
        /// network cannot be built is still marked loaded, so it is not converted again.
        /// </summary>
        internal static void convertAirportClassesToQUAVELINClasses(QUAVELIN_Airport airport)
        {
            List<QUAVELIN_TaxiwayPoint> points = airport.TaxiwayPoints.Select(n => new QUAVELIN_TaxiwayPoint(n)).ToList();
            List<QUAVELIN_Taxiway> taxiways = airport.Taxiways.Select(n => new QUAVELIN_Taxiway(n)).ToList();
            List<QUAVELIN_ParkingSpot> spots = airport.ParkingSpots.OfType<Parking_FlightSimulator>().Select(n => new QUAVELIN_ParkingSpot(n, airport)).ToList();
            airport.TaxiwayPoints.Clear();
            airport.Taxiways.Clear();
            airport.ParkingSpots.Clear();
            airport.TaxiwayPoints.AddRange(points);
            airport.TaxiwayPoints.AddRange(spots.Select(n => new QUAVELIN_TaxiwayPoint_Parking(n)));
            airport.Taxiways.AddRange(taxiways);
            airport.ParkingSpots.AddRange(spots);
            try
            {
                airport.BuildUpTaxiwayNetwork();
            }
            catch (Exception ex)
            {
                TrafficControllerLogger.logStackTrace("Unable to build the taxiway network of " + airport.ID);
                TrafficControllerLogger.logStackTrace(ex.Message);
            }
            airport.AirportDataLoaded = true;
        }

        /// <summary>
        /// Starts one ground operations cycle on a worker, unless one is running, ground operations
        /// are blocked or the simulation is paused. The cycle first gives the aircraft their
        /// stands.
        /// </summary>
        private void CurrentSimTime_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "CurrentSimTime" || blockManageGroudOps || manageGroundOpsInProgress || TrafficManager.TCController.SimConnectController.SimulationPaused)
            {
                return;
            }
            manageGroundOpsInProgress = true;
            Task.Run(() =>
            {
                try
                {
                    List<QUAVELIN_AISimObject_Aviation> aircraft = TrafficManager.AIAircraft.ToList();
                    foreach (QUAVELIN_Airport airport in ActiveManagedAirports)
                    {
                        AssignParkingSpots(airport, aircraft);
                    }
                }
                catch (Exception ex)
                {
                    TrafficControllerLogger.logStackTrace(ex.Message);
                    TrafficControllerLogger.logStackTrace(ex.StackTrace);
                }
                ManageGroundOperations();
            });
        }

        /// <summary>
        /// A vehicle joining the traffic is created in the simulator next, so it waits for the
        /// next object id.
        /// </summary>
        private void AIGroundVehicles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (QUAVELIN_AIGroundVehicle vehicle in e.NewItems)
                {
                    QUAVELIN_GroundVehicle.Requested(vehicle, TrafficManager.SimConnect);
                }
            }
        }

        private void SimConnect_RecvAssignedObjectId(object sender, EventArgs e)
        {
            BindCreatedObject(TrafficManager.SimConnect, TrafficManager.AICollector, e as RECV_ASSIGNED_OBJECT_ID);
        }

        /// <summary>
        /// Binds a created vehicle or person to its object: a person at once, a vehicle to the
        /// object the AI collector follows, once it reports it.
        /// </summary>
        internal static void BindCreatedObject(SimConnect_AIG simConnect, AICollector collector, RECV_ASSIGNED_OBJECT_ID message)
        {
            if (message.RequestID != (uint)REQUEST_IDENTIFIER_QUAVELIN.REQUEST_ADD_SIMOBJECT_GROUNDVEHICLE)
            {
                return;
            }
            QUAVELIN_AISimObject created = QUAVELIN_GroundVehicle.Created(simConnect);
            if (created is QUAVELIN_AIHuman)
            {
                (created as QUAVELIN_AIHuman).SetSimObject(new AISimObject(message.ObjectID));
                return;
            }
            QUAVELIN_AIGroundVehicle vehicle = created as QUAVELIN_AIGroundVehicle;
            AISimObject reported = collector.AIObjects.FirstOrDefault(n => n.ObjectID == message.ObjectID);
            if (reported != null)
            {
                vehicle.SetSimObject(reported);
                return;
            }
            NotifyCollectionChangedEventHandler onReport = null;
            onReport = (sender, e) =>
            {
                reported = e.NewItems == null ? null : e.NewItems.OfType<AISimObject>().FirstOrDefault(n => n.ObjectID == message.ObjectID);
                if (reported != null)
                {
                    collector.AIObjects.CollectionChanged -= onReport;
                    vehicle.SetSimObject(reported);
                }
            };
            collector.AIObjects.CollectionChanged += onReport;
        }
    }
}
