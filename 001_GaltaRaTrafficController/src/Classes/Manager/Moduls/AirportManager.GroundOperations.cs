using GaltaRa.TrafficController.Classes.Database;
using GaltaRa.Connector.General;
using GaltaRa.Connector.Interface;
using GaltaRa.Connector.SimObject;
using GaltaRa.Common.Aviation.Airports;
using GaltaRa.TrafficController.Classes.Objects;
using GaltaRa.TrafficController.Classes.Objects.Aviation;
using GaltaRa.TrafficController.Classes.Objects.Airports;
using GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles;
using GaltaRa.TrafficController.Classes.Objects.Airports.Humans;
using GaltaRa.TrafficController.Classes.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using GaltaRa.Connector.AITraffic;
using GaltaRa.TrafficController.Classes.TrafficFiles;
using GaltaRa.TrafficController.Controller;
using GaltaRa.TrafficController.Classes.Objects.AirportOperations;
using GaltaRa.Utilities.General;
using UtilMath = GaltaRa.Utilities.General.Math;

namespace GaltaRa.TrafficController.Classes.Manager.Moduls
{
    internal partial class AirportManager
    {
        /// <summary>
        /// Nautical miles from its stand within which an aircraft is at the stand's airport.
        /// </summary>
        private const double AirportReach = 5;

        /// <summary>
        /// One ground-handling cycle. First it removes vehicles outside the simulated sectors.
        /// Then, for each managed airport, it retires idle vehicles, recalls staff from empty
        /// stands, spawns the vehicle fleet, runs the turnaround of every occupied stand and clears
        /// stands whose aircraft has left. Shared collections are changed through
        /// Dispatcher.Invoke, which blocks until the delegate has run. The cycle ends by clearing
        /// manageGroundOpsInProgress.
        /// </summary>
        private void ManageGroundOperations()
        {
            // One Random serves the whole cycle: vehicle models, taxiway start points and human
            // titles all draw from a single sequence.
            Random rnd = new Random();
            // Everything the cycle does sits inside this handler, so the out-of-grid cull and the
            // airport loop share one outer failure boundary; the per-airport, per-spawn-pass and
            // per-spot handlers below each narrow it, so that a single bad airport, vehicle or
            // stand costs only its own part of the cycle.
            try
            {
                // Vehicles in a sector that is not currently simulated are collected first and
                // removed after the loop, so the enumerated collection is not changed during
                // iteration.
                List<QUAVELIN_AISimObject> removeAIModels = new List<QUAVELIN_AISimObject>();
                // Vehicles without a simulator object are not checked, because their sector is
                // derived from AISimObject.CurrentLocation; such vehicles stay in AIGroundVehicles
                // until they have one and are checked on a later cycle.
                foreach (QUAVELIN_AIGroundVehicle vehicle in TrafficManager.AIGroundVehicles.Where(n => n.AISimObject != null))
                {
                    // The vehicle's latitude and longitude are each turned into a grid index, and
                    // the two indexes pick one sector object out of the two-dimensional
                    // TrafficManager.Sectors array. The membership test on the next line compares
                    // that object against the collection of sectors in which AI traffic is
                    // currently simulated.
                    var vehicleSector = TrafficManager.Sectors[Common.Flightplans.ALRAZO.Sectors.Sector.CalculateLatID(vehicle.AISimObject.CurrentLocation.getLAT()), Common.Flightplans.ALRAZO.Sectors.Sector.CalculateLonID(vehicle.AISimObject.CurrentLocation.getLON())];
                    if (!TrafficManager.SimulatedAITrafficSectors.Contains(vehicleSector))
                    {
                        // A QUAVELIN_AIGroundVehicle goes into a list typed for
                        // QUAVELIN_AISimObject; the removal loop below casts each entry back
                        // through its explicitly typed foreach variable.
                        removeAIModels.Add(vehicle);
                    }

                }
                // The log line is written at most once per cycle, and only when at least one
                // vehicle is about to be removed.
                if (removeAIModels.Count() > 0)
                {
                    TrafficControllerLogger.logStackTrace("Remove Vehicles outside the Grid");
                }
                foreach (QUAVELIN_AIGroundVehicle vehicle in removeAIModels)
                {
                    // The object is removed from the simulator first, then from AIGroundVehicles
                    // on the dispatcher. Invoke waits for the delegate even at Background
                    // priority, so the list is updated before the next vehicle is handled.
                    TrafficManager.SimConnect.AIRemoveObject(vehicle.AISimObject.ObjectID, RequestIdentifier.AIRCRAFT);
                    System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(() =>
                    {
                        // Only TrafficManager.AIGroundVehicles is changed here; the vehicle's
                        // entry in its airport's Vehicles list is not touched by this loop.
                        TrafficManager.AIGroundVehicles.Remove(vehicle);
                    }));
                }
                // Each airport has its own handler, so an exception at one airport skips only the
                // rest of that airport for this cycle.
                foreach (GaltaRa.TrafficController.Classes.Objects.Airports.QUAVELIN_Airport managedAirport in ActiveManagedAirports)
                {
                    try
                    {
                        // A null entry in ActiveManagedAirports is skipped without logging.
                        if (managedAirport == null) continue;
                        // When the traffic limiter restricts ground traffic to departure and
                        // destination, every other managed airport gets no handling at all this
                        // cycle. That includes spawning and the empty-stand cleanup.
                        if (TrafficManager.TrafficLimiter.IsActive &&
                           TrafficManager.TrafficLimiter.GroundTrafficOnlyAtDepDes &&
                           managedAirport.ID != TrafficManager.TrafficLimiter.DepAptICAO &&
                           managedAirport.ID != TrafficManager.TrafficLimiter.DesAptICAO)
                        {
                            // The skip happens before any per-airport work, so vehicles already at
                            // such an airport keep their current state and stands keep their
                            // turnarounds until the limiter lets the airport through again.
                            continue;
                        }
                        // Stand-by vehicles whose simulator position has not been updated for more
                        // than 10 seconds are sent to inactive duty.
                        foreach (GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles.QUAVELIN_AIGroundVehicle vehicle in managedAirport.Vehicles.Where(n => n.Operateion_State == VEHICLE_OPERTAION_STATE.STAND_BY && (DateTime.Now - n.AISimObject.LastPositionUpdate).TotalSeconds > 10))
                        {
                            // SetInactiveDuty is called on each such vehicle on every cycle for as
                            // long as it stays STAND_BY with a position older than ten seconds.
                            vehicle.SetInactiveDuty();
                        }
                        // The cleanup below runs only when at least one of the airport's vehicles
                        // has a simulator object; an airport whose vehicles have not been created
                        // yet skips it entirely.
                        if (managedAirport.Vehicles.Where(n => n.AISimObject != null).Count() > 0)
                        {
                            // Errors in this cleanup are dropped, so spawning and turnaround
                            // handling below still run for this airport.
                            try
                            {
                                // SLEEP vehicles that still have a simulator object are sent to
                                // inactive duty on every cycle.
                                foreach (GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles.QUAVELIN_AIGroundVehicle vehicle in managedAirport.Vehicles.Where(n => n.Operateion_State == VEHICLE_OPERTAION_STATE.SLEEP && n.AISimObject != null))
                                {
                                    vehicle.SetInactiveDuty();
                                }
                                //Return ramp agents and ramp workers of parking spots without aircraft
                                foreach (GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles.QUAVELIN_AIGroundVehicle vehicle in managedAirport.Vehicles.Where(n => n.ParkingSpot != null && n.ParkingSpot.AssignedSimObject == null))
                                {
                                    // A ramp agent vehicle still bound to an empty stand recalls
                                    // its human. Nothing in this loop clears the vehicle's
                                    // ParkingSpot, so the recall is repeated on each cycle while
                                    // that reference stays set.
                                    if (vehicle is QUAVELIN_AIGroundVehicle_RampAgent)
                                        (vehicle as QUAVELIN_AIGroundVehicle_RampAgent).RampAgent_Human.ReturnToCar();
                                    if (vehicle is QUAVELIN_AIGroundVehicle_RampWorker)
                                    {
                                        // Only workers that are currently Spawned are told to
                                        // return; the others are already in the car.
                                        foreach (QUAVELIN_AIHuman_RampWorker worker in (vehicle as QUAVELIN_AIGroundVehicle_RampWorker).RampWorkers.Where(n => n.Spawned))
                                        {
                                            worker.ReturnToCar();
                                        }
                                    }

                                }
                            }
                            catch { }
                            
                        }
                        // UnableToManage is cleared only when the airport data is loaded and the
                        // airport has at least one type 6 taxiway and one Service parking spot.
                        // Otherwise it keeps its previous value, and the spawn block below is
                        // skipped while it is true.
                        if (!managedAirport.AllVehicleAdded && Properties.Settings.Default.QUAVELIN_AIRPORTMANAGER_USEVEHICLES && managedAirport.AirportDataLoaded)
                        {
                            // Only taxiways of Type 6 count here, the same type the spawner later
                            // draws start points from; with none, the airport keeps its previous
                            // UnableToManage value.
                            if (managedAirport.Taxiways.Where(n => n.Type == 6).Count() > 0)
                            {
                                // ParkingSpots holds the base type, so each entry is cast to
                                // QUAVELIN_ParkingSpot inside the filter; at least one Service
                                // stand is the second requirement before spawning is allowed.
                                if (managedAirport.ParkingSpots.Where(n => (n as QUAVELIN_ParkingSpot).Type == Common.FlightSimulator.Airports.ParkingType.Service).Count() > 0)
                                {
                                    TrafficControllerLogger.logStackTrace("Start spawning service vehicles at " + managedAirport.ID);
                                    // This is the only place in the file that clears
                                    // UnableToManage; the spawn check right below reads it in the
                                    // same cycle, so spawning can begin at once.
                                    managedAirport.UnableToManage = false;
                                }
                            }
                        }
                        // AllVehicleAdded and the settings flag are checked again because the
                        // block above may have left UnableToManage true; the airport then skips
                        // spawning, but turnaround handling further down still runs for it this
                        // cycle.
                        if (!managedAirport.AllVehicleAdded && !managedAirport.UnableToManage && Properties.Settings.Default.QUAVELIN_AIRPORTMANAGER_USEVEHICLES)
                        {
                            // Scoped to one airport and one spawn run, so taxiway start points are
                            // only kept apart among vehicles spawned together.
                            List<int> usedTaxiwayPoints = new List<int>();
                            // Each pass adds at most one vehicle, of the first category whose flag
                            // is still clear. After a flag is set, `continue` moves to the next
                            // category on the following pass. The loop runs until the airport
                            // reports AllVehicleAdded, so this thread does not reach turnaround
                            // handling at this airport before then.
                            while (!managedAirport.AllVehicleAdded)
                            {
                                try
                                {
                                    //Create Vehicle
                                    GroundVehicleDBEntry vehicleDBEntry = null;
                                    // vehicle stays null when every category flag is already set;
                                    // the null check after the category chain then ends the pass
                                    // without spawning.
                                    QUAVELIN_AIGroundVehicle vehicle = null;
                                    // The candidate list is rebuilt from groundVehicleDB on every
                                    // pass, because the category branch below narrows it in place
                                    // to one VEHICLE_TYPE.
                                    var avaibleVehicleDB = new List<GroundVehicleDBEntry>();
                                    // Only models built for the running simulator are candidates.
                                    // Every simulator type other than MSFS2020 takes the P3D
                                    // entries.
                                    if (TrafficManager.TCController.FSType == Utilities.FlightSimulator.FSType.MSFS2020)
                                    {
                                        avaibleVehicleDB = groundVehicleDB.Vehicles.Where(n => n.FSType == Utilities.FlightSimulator.FSType.MSFS2020).ToList();
                                    }
                                    else
                                    {
                                        avaibleVehicleDB = groundVehicleDB.Vehicles.Where(n => n.FSType == Utilities.FlightSimulator.FSType.P3D).ToList();
                                    }
                                    System.Threading.Thread.Sleep(1);
                                    // Category order is fixed: follow-me, bus, stairs, cleaning,
                                    // technical service, catering, fuel truck, baggage loader,
                                    // crew bus, supervisor, ramp agent, ramp worker. This method
                                    // sets an All…Added flag only when the database holds no model
                                    // of that type for the running simulator.
                                    if (!managedAirport.AllFollwMeVehicleAdded)
                                    {
                                        // The list is narrowed to follow-me models; the same
                                        // filter, random pick or mark-done pattern repeats for
                                        // every later category with its own VEHICLE_TYPE and
                                        // All…Added flag.
                                        avaibleVehicleDB = avaibleVehicleDB.Where(n => n.VehicleType == VEHICLE_TYPE.FOLLOW_ME).ToList();
                                        if (avaibleVehicleDB.Count > 0)
                                        {
                                            // The upper bound of rnd.Next is exclusive, so the
                                            // index always falls inside the list.
                                            vehicleDBEntry = avaibleVehicleDB[rnd.Next(0, avaibleVehicleDB.Count)];
                                        }
                                        else if (avaibleVehicleDB.Count == 0)
                                        {
                                            // No vehicle is created on this pass; the next pass
                                            // starts at the next category in the order.
                                            managedAirport.AllFollwMeVehicleAdded = true;
                                            continue;
                                        }
                                        // Construction takes only the airport and the shared
                                        // SimConnect; the chosen database entry is applied later
                                        // as the title and creation model, once placement has been
                                        // decided.
                                        vehicle = new QUAVELIN_AIGroundVehicle_FollowMe(managedAirport, TrafficManager.SimConnect);

                                    }
                                    else if (!managedAirport.AllBusVehicleAdded)
                                    {
                                        // Bus models are drawn the same way. If the database holds
                                        // none, no bus is spawned here, and the parked phase below
                                        // has separate instant deboarding and boarding paths for
                                        // an airport whose CountBusVehicles is 0.
                                        avaibleVehicleDB = avaibleVehicleDB.Where(n => n.VehicleType == VEHICLE_TYPE.BUS).ToList();
                                        if (avaibleVehicleDB.Count > 0)
                                        {
                                            vehicleDBEntry = avaibleVehicleDB[rnd.Next(0, avaibleVehicleDB.Count)];
                                        }
                                        else if (avaibleVehicleDB.Count == 0)
                                        {
                                            managedAirport.AllBusVehicleAdded = true;
                                            continue;
                                        }
                                        vehicle = new QUAVELIN_AIGroundVehicle_Bus(managedAirport, TrafficManager.SimConnect);
                                    }
                                    else if (!managedAirport.AllStairsVehicleAdded)
                                    {
                                        avaibleVehicleDB = avaibleVehicleDB.Where(n => n.VehicleType == VEHICLE_TYPE.STAIRS).ToList();
                                        if (avaibleVehicleDB.Count > 0)
                                        {
                                            vehicleDBEntry = avaibleVehicleDB[rnd.Next(0, avaibleVehicleDB.Count)];
                                        }
                                        else if (avaibleVehicleDB.Count == 0)
                                        {
                                            managedAirport.AllStairsVehicleAdded = true;
                                            continue;
                                        }
                                        vehicle = new QUAVELIN_AIGroundVehicle_Stairs(managedAirport, TrafficManager.SimConnect);
                                    }
                                    else if (!managedAirport.AllCleaningnVehicleAdded)
                                    {
                                        avaibleVehicleDB = avaibleVehicleDB.Where(n => n.VehicleType == VEHICLE_TYPE.CLEANING).ToList();
                                        if (avaibleVehicleDB.Count > 0)
                                        {
                                            vehicleDBEntry = avaibleVehicleDB[rnd.Next(0, avaibleVehicleDB.Count)];
                                        }
                                        else if (avaibleVehicleDB.Count == 0)
                                        {
                                            managedAirport.AllCleaningnVehicleAdded = true;
                                            continue;
                                        }
                                        vehicle = new QUAVELIN_AIGroundVehicle_Cleaning(managedAirport, TrafficManager.SimConnect);
                                    }
                                    else if (!managedAirport.AllServiceVehicleAdded)
                                    {
                                        avaibleVehicleDB = avaibleVehicleDB.Where(n => n.VehicleType == VEHICLE_TYPE.SERVICE).ToList();
                                        if (avaibleVehicleDB.Count > 0)
                                        {
                                            vehicleDBEntry = avaibleVehicleDB[rnd.Next(0, avaibleVehicleDB.Count)];
                                        }
                                        else if (avaibleVehicleDB.Count == 0)
                                        {
                                            managedAirport.AllServiceVehicleAdded = true;
                                            continue;
                                        }
                                        // SERVICE entries are built as a technical-service
                                        // vehicle, the type the parked phase sends when a
                                        // departure delay has a TECHNICAL reason.
                                        vehicle = new QUAVELIN_AIGroundVehicle_TechnicalService(managedAirport, TrafficManager.SimConnect);
                                    }
                                    else if (!managedAirport.AllCaterginVehicleAdded)
                                    {
                                        avaibleVehicleDB = avaibleVehicleDB.Where(n => n.VehicleType == VEHICLE_TYPE.CATERING).ToList();
                                        if (avaibleVehicleDB.Count > 0)
                                        {
                                            vehicleDBEntry = avaibleVehicleDB[rnd.Next(0, avaibleVehicleDB.Count)];
                                        }
                                        else if (avaibleVehicleDB.Count == 0)
                                        {
                                            managedAirport.AllCaterginVehicleAdded = true;
                                            continue;
                                        }
                                        vehicle = new QUAVELIN_AIGroundVehicle_Catering(managedAirport, TrafficManager.SimConnect);

                                    }
                                    else if (!managedAirport.AllFueltruckVehicleAdded)
                                    {
                                        avaibleVehicleDB = avaibleVehicleDB.Where(n => n.VehicleType == VEHICLE_TYPE.FUELTRUCK).ToList();
                                        if (avaibleVehicleDB.Count > 0)
                                        {
                                            vehicleDBEntry = avaibleVehicleDB[rnd.Next(0, avaibleVehicleDB.Count)];
                                        }
                                        else if (avaibleVehicleDB.Count == 0)
                                        {
                                            managedAirport.AllFueltruckVehicleAdded = true;
                                            continue;
                                        }
                                        // FUELTRUCK entries are built as
                                        // QUAVELIN_AIGroundVehicle_Fuerltruck, the type
                                        // SendFuelTruckToGate later picks from the airport's
                                        // vehicles.
                                        vehicle = new QUAVELIN_AIGroundVehicle_Fuerltruck(managedAirport, TrafficManager.SimConnect);
                                    }
                                    else if (!managedAirport.AllBaggageLoaderVehicleAdded)
                                    {
                                        avaibleVehicleDB = avaibleVehicleDB.Where(n => n.VehicleType == VEHICLE_TYPE.BAG_LOADER).ToList();
                                        if (avaibleVehicleDB.Count > 0)
                                        {
                                            vehicleDBEntry = avaibleVehicleDB[rnd.Next(0, avaibleVehicleDB.Count)];
                                        }
                                        else if (avaibleVehicleDB.Count == 0)
                                        {
                                            managedAirport.AllBaggageLoaderVehicleAdded = true;
                                            continue;
                                        }
                                        // BAG_LOADER entries become baggage loaders, which answer
                                        // both the baggage loader and the ULD loader requirements
                                        // in the turnaround steps below.
                                        vehicle = new QUAVELIN_AIGroundVehicle_BaggageLoader(managedAirport, TrafficManager.SimConnect);
                                    }
                                    else if (!managedAirport.AllCrewBusVehicleAdded)
                                    {
                                        avaibleVehicleDB = avaibleVehicleDB.Where(n => n.VehicleType == VEHICLE_TYPE.CREWBUS).ToList();
                                        if (avaibleVehicleDB.Count > 0)
                                        {
                                            vehicleDBEntry = avaibleVehicleDB[rnd.Next(0, avaibleVehicleDB.Count)];
                                        }
                                        else if (avaibleVehicleDB.Count == 0)
                                        {
                                            managedAirport.AllCrewBusVehicleAdded = true;
                                            continue;
                                        }
                                        vehicle = new QUAVELIN_AIGroundVehicle_CrewBus(managedAirport, TrafficManager.SimConnect);
                                    }
                                    else if (!managedAirport.AllSupervisorVehicleAdded)
                                    {
                                        avaibleVehicleDB = avaibleVehicleDB.Where(n => n.VehicleType == VEHICLE_TYPE.SUPERVISOR).ToList();
                                        if (avaibleVehicleDB.Count > 0)
                                        {
                                            vehicleDBEntry = avaibleVehicleDB[rnd.Next(0, avaibleVehicleDB.Count)];
                                        }
                                        else if (avaibleVehicleDB.Count == 0)
                                        {
                                            managedAirport.AllSupervisorVehicleAdded = true;
                                            continue;
                                        }
                                        // Supervisor vehicles are spawned like the other
                                        // categories, but none of the turnaround steps below sends
                                        // a supervisor anywhere.
                                        vehicle = new QUAVELIN_AIGroundVehicle_Supervisor(managedAirport, TrafficManager.SimConnect);
                                    }
                                    else if (!managedAirport.AllRampAgentVehicleAdded)
                                    {
                                        avaibleVehicleDB = avaibleVehicleDB.Where(n => n.VehicleType == VEHICLE_TYPE.RAMP_AGENT).ToList();
                                        if (avaibleVehicleDB.Count > 0)
                                        {
                                            vehicleDBEntry = avaibleVehicleDB[rnd.Next(0, avaibleVehicleDB.Count)];
                                        }
                                        else if (avaibleVehicleDB.Count == 0)
                                        {
                                            managedAirport.AllRampAgentVehicleAdded = true;
                                            continue;
                                        }
                                        // The ramp agent vehicle owns its human from creation; the
                                        // human's title is drawn from the same Random.
                                        vehicle = new QUAVELIN_AIGroundVehicle_RampAgent(managedAirport, TrafficManager.SimConnect);
                                        (vehicle as QUAVELIN_AIGroundVehicle_RampAgent).RampAgent_Human = new QUAVELIN_AIHuman_RampAgent((vehicle as QUAVELIN_AIGroundVehicle_RampAgent), TrafficManager.SimConnect)
                                        {
                                            Title =  MSFSFltsimTitleBuilder.GetTitle(HUMAN_TYPE.RAMP_AGENT, "Summer", managedAirport.ID, rnd)
                                        };
                                    }
                                    else if (!managedAirport.AllRampWorkerVehicleAdded)
                                    {
                                        avaibleVehicleDB = avaibleVehicleDB.Where(n => n.VehicleType == VEHICLE_TYPE.RAMP_WORKER).ToList();
                                        if (avaibleVehicleDB.Count > 0)
                                        {
                                            vehicleDBEntry = avaibleVehicleDB[rnd.Next(0, avaibleVehicleDB.Count)];
                                        }
                                        else if (avaibleVehicleDB.Count == 0)
                                        {
                                            managedAirport.AllRampWorkerVehicleAdded = true;
                                            continue;
                                        }
                                        // The ramp worker vehicle gets its humans right after
                                        // construction, before the null and database-entry checks
                                        // below, so both workers exist by the time they are
                                        // registered in AIHumans.
                                        vehicle = new QUAVELIN_AIGroundVehicle_RampWorker(managedAirport, TrafficManager.SimConnect);
                                        // Each ramp worker vehicle carries exactly two workers.
                                        for (int i = 0; i < 2; i++)
                                        {
                                            (vehicle as QUAVELIN_AIGroundVehicle_RampWorker).RampWorkers.Add(new QUAVELIN_AIHuman_RampWorker((vehicle as QUAVELIN_AIGroundVehicle_RampWorker), TrafficManager.SimConnect)
                                            {
                                                Title = MSFSFltsimTitleBuilder.GetTitle(HUMAN_TYPE.RAMP_WORKER, "Summer", managedAirport.ID, rnd)
                                            });
                                        }
                                    }
                                    
                                    // A pass that produced no vehicle or no model spawns nothing.
                                    if (vehicle == null) continue;
                                    // vehicleDBEntry is always set whenever vehicle is, since
                                    // every branch leaves with continue on an empty candidate
                                    // list; this second guard protects the SimObjectTitle reads
                                    // further down.
                                    if (vehicleDBEntry == null) continue;
                                    // The ramp agent's human is registered on the dispatcher
                                    // thread, because TrafficManager.AIHumans is shared with it.
                                    if (vehicle.Type == VEHICLE_TYPE.RAMP_AGENT)
                                    {
                                        // Humans go into TrafficManager.AIHumans on the dispatcher
                                        // at Send priority, before the vehicle itself is spawned.
                                        System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Threading.ThreadStart(() =>
                                        {
                                            TrafficManager.AIHumans.Add((vehicle as QUAVELIN_AIGroundVehicle_RampAgent).RampAgent_Human);
                                        }));
                                    }
                                    if (vehicle.Type == VEHICLE_TYPE.RAMP_WORKER)
                                    {
                                        System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Threading.ThreadStart(() =>
                                        {
                                            // Both workers created above are added, whether or not
                                            // they are spawned at a stand right away.
                                            foreach (QUAVELIN_AIHuman_RampWorker worker in (vehicle as QUAVELIN_AIGroundVehicle_RampWorker).RampWorkers)
                                                TrafficManager.AIHumans.Add(worker);
                                        }));
                                    }
                                    // A vehicle placed directly at an aircraft below is switched
                                    // to ACTIVE; all others stay INIT and start at a taxiway
                                    // point.
                                    DATA_INITPOSITION injectionPosition = new DATA_INITPOSITION();
                                    // Every vehicle starts in INIT; the stand placement branches
                                    // below may switch it to ACTIVE.
                                    vehicle.Operateion_State = VEHICLE_OPERTAION_STATE.INIT;
                                    // Stairs look for a stand whose turnaround needs front stairs
                                    // first. RequiresFrontStairs takes no time argument here,
                                    // while RequiresBackStairs below is given each stand's
                                    // remaining minutes.
                                    if (vehicle.Type == VEHICLE_TYPE.STAIRS)
                                    {
                                        //Test Front Stairs needed
                                        if (managedAirport.ParkingSpots.Cast<QUAVELIN_ParkingSpot>().Where(n => n.AssignedSimObject != null && n.Turnaround != null && n.Turnaround.RequiresFrontStairs()).Count() > 0)
                                        {
                                            // When several aircraft need front stairs, this
                                            // vehicle goes to the one with the smallest remaining
                                            // time, the same modulo value as timeAtGate below. The
                                            // stairs spawn already at the aircraft, ACTIVE and
                                            // InPosition, so they never drive there. The
                                            // turnaround slot is filled before the simulator
                                            // object exists.
                                            QUAVELIN_ParkingSpot spotAtGate = managedAirport.ParkingSpots.Cast<QUAVELIN_ParkingSpot>().Where(n => n.AssignedSimObject != null && n.Turnaround != null && n.Turnaround.RequiresFrontStairs()).OrderBy(n => UtilMath.Mod(n.AssignedSimObject.ETD.MinutesTotal - TrafficManager.SimTimeInRotation(n.AssignedSimObject.Registration.Rotation), n.AssignedSimObject.Registration.Rotation)).First();
                                            spotAtGate.Turnaround.FirstFrontStairs = vehicle as QUAVELIN_AIGroundVehicle_Stairs;
                                            // Stairs face across the fuselage: aircraft heading
                                            // plus 90, wrapped to 0–360. A heading of 300 gives
                                            // 30.
                                            injectionPosition.Heading = UtilMath.Mod(spotAtGate.AssignedSimObject.AISimObject.PLANE_HEADING_DEGREES_TRUE + 90d, 360d);
                                            // GetInitialFirstFrontStairsPosition supplies both the
                                            // spawn point and FinalPosition, so the distance
                                            // checks in the spot loop are met at zero distance as
                                            // soon as the simulator object exists.
                                            vehicle.InjectionLocation = spotAtGate.GetInitialFirstFrontStairsPosition();
                                            vehicle.FinalPosition = vehicle.InjectionLocation;
                                            vehicle.Operateion_State = VEHICLE_OPERTAION_STATE.ACTIVE;
                                            // Binding ParkingSpot ties the stairs to the stand;
                                            // the empty-stand recall near the top of the cycle
                                            // reads this same reference.
                                            vehicle.ParkingSpot = spotAtGate;
                                            (vehicle as QUAVELIN_AIGroundVehicle_Stairs).InPosition = true;
                                            
                                        }
                                        //Test Back Stairs needed
                                        else if (managedAirport.ParkingSpots.Cast<QUAVELIN_ParkingSpot>().Where(n => n.AssignedSimObject != null && n.Turnaround != null && n.Turnaround.RequiresBackStairs(UtilMath.Mod(n.AssignedSimObject.ETD.MinutesTotal - TrafficManager.SimTimeInRotation(n.AssignedSimObject.Registration.Rotation), n.AssignedSimObject.Registration.Rotation))).Count() > 0)
                                        {
                                            // Back stairs are placed only when no aircraft at this
                                            // airport needs front stairs. The front branch wins
                                            // even if an aircraft needing back stairs departs
                                            // sooner.
                                            QUAVELIN_ParkingSpot spotAtGate = managedAirport.ParkingSpots.Cast<QUAVELIN_ParkingSpot>().Where(n => n.AssignedSimObject != null && n.Turnaround != null && n.Turnaround.RequiresBackStairs(UtilMath.Mod(n.AssignedSimObject.ETD.MinutesTotal - TrafficManager.SimTimeInRotation(n.AssignedSimObject.Registration.Rotation), n.AssignedSimObject.Registration.Rotation))).OrderBy(n => UtilMath.Mod(n.AssignedSimObject.ETD.MinutesTotal - TrafficManager.SimTimeInRotation(n.AssignedSimObject.Registration.Rotation), n.AssignedSimObject.Registration.Rotation)).First();
                                            // The back stairs fill the BackStairs slot and use the
                                            // stand's initial back-stairs position, otherwise
                                            // exactly as the front branch does.
                                            spotAtGate.Turnaround.BackStairs = vehicle as QUAVELIN_AIGroundVehicle_Stairs;
                                            injectionPosition.Heading = UtilMath.Mod(spotAtGate.AssignedSimObject.AISimObject.PLANE_HEADING_DEGREES_TRUE + 90d, 360d);
                                            vehicle.InjectionLocation = spotAtGate.GetInitialBackStairsPosition();
                                            vehicle.FinalPosition = vehicle.InjectionLocation;
                                            vehicle.Operateion_State = VEHICLE_OPERTAION_STATE.ACTIVE;
                                            vehicle.ParkingSpot = spotAtGate;
                                            (vehicle as QUAVELIN_AIGroundVehicle_Stairs).InPosition = true;

                                        }
                                    }
                                    // Loaders are checked against the front requirement first; the
                                    // back branch runs only when no stand at the airport needs a
                                    // front loader, mirroring the stairs.
                                    if (vehicle.Type == VEHICLE_TYPE.BAG_LOADER)
                                    {
                                        //Test Front BaggageLoader needed
                                        if (managedAirport.ParkingSpots.Cast<QUAVELIN_ParkingSpot>().Where(n => n.AssignedSimObject != null && n.Turnaround != null && n.Turnaround.RequiresFrontBaggageLoader(UtilMath.Mod(n.AssignedSimObject.ETD.MinutesTotal - TrafficManager.SimTimeInRotation(n.AssignedSimObject.Registration.Rotation), n.AssignedSimObject.Registration.Rotation))).Count() > 0)
                                        {
                                            // The stand with the smallest remaining minutes wins.
                                            // With two candidates at 25 and 70 minutes before ETD,
                                            // the loader goes to the first one.
                                            QUAVELIN_ParkingSpot spotAtGate = managedAirport.ParkingSpots.Cast<QUAVELIN_ParkingSpot>().Where(n => n.AssignedSimObject != null && n.Turnaround != null && n.Turnaround.RequiresFrontBaggageLoader(UtilMath.Mod(n.AssignedSimObject.ETD.MinutesTotal - TrafficManager.SimTimeInRotation(n.AssignedSimObject.Registration.Rotation), n.AssignedSimObject.Registration.Rotation))).OrderBy(n => UtilMath.Mod(n.AssignedSimObject.ETD.MinutesTotal - TrafficManager.SimTimeInRotation(n.AssignedSimObject.Registration.Rotation), n.AssignedSimObject.Registration.Rotation)).First();
                                            // Without SimObjectInfo the loader is not bound to
                                            // this spot. It keeps the INIT state and falls through
                                            // to a random taxiway start point below.
                                            if (spotAtGate.AssignedSimObject.SimObjectInfo != null)
                                            {
                                                spotAtGate.Turnaround.FrontCargo = vehicle as QUAVELIN_AIGroundVehicle_BaggageLoader;
                                                vehicle.ParkingSpot = spotAtGate;
                                                // The front cargo door is the type 1 interaction
                                                // point with positive OffsetZ and the largest
                                                // OffsetZ. A negative OffsetX puts the loader at the
                                                // left stand-by position facing heading plus 90.
                                                // Otherwise it goes to the right stand-by position
                                                // facing heading minus 90. First() needs at least
                                                // one such point; if there is none, the exception
                                                // reaches the spawn loop's handler and this vehicle
                                                // is not created on this pass.
                                                if (spotAtGate.AssignedSimObject.SimObjectInfo.InteractionPoints.Where(n => n.Type == 1 && n.OffsetZ > 0).OrderByDescending(n => n.OffsetZ).First().OffsetX < 0)
                                                {
                                                    // Example: an aircraft heading of 120 gives a loader
                                                    // heading of 210 on this left branch, while the
                                                    // right branch below would give 30 after the wrap.
                                                    vehicle.InjectionLocation = spotAtGate.StandByFrontLeftCargoPosition;
                                                    (vehicle as QUAVELIN_AIGroundVehicle_BaggageLoader).cargoDoorPosition = CargoDoorPosition.LEFT_FRONT;
                                                    injectionPosition.Heading = UtilMath.Mod(spotAtGate.AssignedSimObject.AISimObject.PLANE_HEADING_DEGREES_TRUE + 90d, 360d);
                                                }
                                                else
                                                {
                                                    vehicle.InjectionLocation = spotAtGate.StandByFrontRightCargoPosition;
                                                    (vehicle as QUAVELIN_AIGroundVehicle_BaggageLoader).cargoDoorPosition = CargoDoorPosition.RIGHT_FRONT;
                                                    injectionPosition.Heading = UtilMath.Mod(spotAtGate.AssignedSimObject.AISimObject.PLANE_HEADING_DEGREES_TRUE - 90d, 360d);
                                                }
                                                // The stand-by position is both spawn and final
                                                // position, so the loader starts already in place
                                                // and only docking remains for the parked phase.
                                                vehicle.FinalPosition = vehicle.InjectionLocation;
                                                vehicle.Operateion_State = VEHICLE_OPERTAION_STATE.ACTIVE;
                                                (vehicle as QUAVELIN_AIGroundVehicle_BaggageLoader).InPosition = true;
                                            }
                                        }
                                        //Test Back BaggageLoader needed
                                        else if (managedAirport.ParkingSpots.Cast<QUAVELIN_ParkingSpot>().Where(n => n.AssignedSimObject != null && n.Turnaround != null && n.Turnaround.RequiresBackBaggageLoader(UtilMath.Mod(n.AssignedSimObject.ETD.MinutesTotal - TrafficManager.SimTimeInRotation(n.AssignedSimObject.Registration.Rotation), n.AssignedSimObject.Registration.Rotation))).Count() > 0)
                                        {
                                            QUAVELIN_ParkingSpot spotAtGate = managedAirport.ParkingSpots.Cast<QUAVELIN_ParkingSpot>().Where(n => n.AssignedSimObject != null && n.Turnaround != null && n.Turnaround.RequiresBackBaggageLoader(UtilMath.Mod(n.AssignedSimObject.ETD.MinutesTotal - TrafficManager.SimTimeInRotation(n.AssignedSimObject.Registration.Rotation), n.AssignedSimObject.Registration.Rotation))).OrderBy(n => UtilMath.Mod(n.AssignedSimObject.ETD.MinutesTotal - TrafficManager.SimTimeInRotation(n.AssignedSimObject.Registration.Rotation), n.AssignedSimObject.Registration.Rotation)).First();
                                            if (spotAtGate.AssignedSimObject.SimObjectInfo != null)
                                            {
                                                spotAtGate.Turnaround.BackCargo = vehicle as QUAVELIN_AIGroundVehicle_BaggageLoader;
                                                vehicle.ParkingSpot = spotAtGate;
                                                // For the rear door, all type 1 points are ordered
                                                // by OffsetZ descending and the last one is taken,
                                                // which is the point with the smallest OffsetZ. The
                                                // left/right rule is the same as for the front
                                                // loader.
                                                if (spotAtGate.AssignedSimObject.SimObjectInfo.InteractionPoints.Where(n => n.Type == 1).OrderByDescending(n => n.OffsetZ).Last().OffsetX < 0)
                                                {
                                                    // Example: type 1 points at OffsetZ 9 and −12; after
                                                    // descending order the last is −12, and if its
                                                    // OffsetX is −1.8 the loader goes to the back-left
                                                    // stand-by position facing heading plus 90.
                                                    vehicle.InjectionLocation = spotAtGate.StandByBackLeftCargoPosition;
                                                    (vehicle as QUAVELIN_AIGroundVehicle_BaggageLoader).cargoDoorPosition = CargoDoorPosition.LEFT_BACK;
                                                    injectionPosition.Heading = UtilMath.Mod(spotAtGate.AssignedSimObject.AISimObject.PLANE_HEADING_DEGREES_TRUE + 90d, 360d);
                                                }
                                                else
                                                {
                                                    vehicle.InjectionLocation = spotAtGate.StandByBackRightCargoPosition;
                                                    (vehicle as QUAVELIN_AIGroundVehicle_BaggageLoader).cargoDoorPosition = CargoDoorPosition.RIGHT_BACK;
                                                    // For a right-side rear door the loader faces
                                                    // heading minus 90; an aircraft heading of 45 gives
                                                    // 315 after the wrap.
                                                    injectionPosition.Heading = UtilMath.Mod(spotAtGate.AssignedSimObject.AISimObject.PLANE_HEADING_DEGREES_TRUE - 90d, 360d);
                                                }
                                                vehicle.FinalPosition = vehicle.InjectionLocation;
                                                vehicle.Operateion_State = VEHICLE_OPERTAION_STATE.ACTIVE;
                                                (vehicle as QUAVELIN_AIGroundVehicle_BaggageLoader).InPosition = true;
                                            }
                                        }
                                    }
                                    // A ramp agent is placed at a stand only when some turnaround
                                    // RequiresRampAgent at its remaining time; otherwise it keeps
                                    // INIT and starts at a taxiway point.
                                    if (vehicle.Type == VEHICLE_TYPE.RAMP_AGENT && managedAirport.ParkingSpots.Cast<QUAVELIN_ParkingSpot>().Where(n => n.AssignedSimObject != null && n.Turnaround != null && n.Turnaround.RequiresRampAgent(UtilMath.Mod(n.AssignedSimObject.ETD.MinutesTotal - TrafficManager.SimTimeInRotation(n.AssignedSimObject.Registration.Rotation), n.AssignedSimObject.Registration.Rotation))).Count() > 0)
                                    {
                                        // Among the stands that need a ramp agent, the one with
                                        // the smallest remaining time wins, as with stairs and
                                        // loaders.
                                        QUAVELIN_ParkingSpot spotAtGate = managedAirport.ParkingSpots.Cast<QUAVELIN_ParkingSpot>().Where(n => n.AssignedSimObject != null && n.Turnaround != null && n.Turnaround.RequiresRampAgent(UtilMath.Mod(n.AssignedSimObject.ETD.MinutesTotal - TrafficManager.SimTimeInRotation(n.AssignedSimObject.Registration.Rotation), n.AssignedSimObject.Registration.Rotation))).OrderBy(n => UtilMath.Mod(n.AssignedSimObject.ETD.MinutesTotal - TrafficManager.SimTimeInRotation(n.AssignedSimObject.Registration.Rotation), n.AssignedSimObject.Registration.Rotation)).First();
                                        spotAtGate.Turnaround.RampAgent_Vehicle = vehicle as QUAVELIN_AIGroundVehicle_RampAgent;
                                        vehicle.Operateion_State = VEHICLE_OPERTAION_STATE.ACTIVE;
                                        // RightFrontInner is the fallback location. When the spot
                                        // has an inner-right vehicle parking place, that place is
                                        // used instead and reserved: its Vehicle points at this
                                        // vehicle, and CurrentVehicleSpotAtGate points back at it.
                                        vehicle.InjectionLocation = spotAtGate.RightFrontInner;
                                        if (spotAtGate.VehicleParkingSpot_InnerRight != null)
                                        {
                                            vehicle.InjectionLocation = spotAtGate.VehicleParkingSpot_InnerRight.Location;
                                            vehicle.CurrentVehicleSpotAtGate = spotAtGate.VehicleParkingSpot_InnerRight;
                                            spotAtGate.VehicleParkingSpot_InnerRight.Vehicle = vehicle;
                                        }
                                        // Ramp vehicles keep the aircraft's heading unchanged,
                                        // unlike stairs and loaders.
                                        injectionPosition.Heading = spotAtGate.AssignedSimObject.AISimObject.PLANE_HEADING_DEGREES_TRUE;
                                        // FinalPosition equals the spawn point, so the agent's
                                        // vehicle is already at its stand place when it appears in
                                        // the simulator.
                                        vehicle.FinalPosition = vehicle.InjectionLocation;
                                        vehicle.ParkingSpot = spotAtGate;
                                        (vehicle as QUAVELIN_AIGroundVehicle_RampAgent).SpawnRampAgent();
                                    }
                                    if (vehicle.Type == VEHICLE_TYPE.RAMP_WORKER && managedAirport.ParkingSpots.Cast<QUAVELIN_ParkingSpot>().Where(n => n.AssignedSimObject != null && n.Turnaround != null && n.Turnaround.RequiresRampWorker(UtilMath.Mod(n.AssignedSimObject.ETD.MinutesTotal - TrafficManager.SimTimeInRotation(n.AssignedSimObject.Registration.Rotation), n.AssignedSimObject.Registration.Rotation))).Count() > 0)
                                    {
                                        QUAVELIN_ParkingSpot spotAtGate = managedAirport.ParkingSpots.Cast<QUAVELIN_ParkingSpot>().Where(n => n.AssignedSimObject != null && n.Turnaround != null && n.Turnaround.RequiresRampWorker(UtilMath.Mod(n.AssignedSimObject.ETD.MinutesTotal - TrafficManager.SimTimeInRotation(n.AssignedSimObject.Registration.Rotation), n.AssignedSimObject.Registration.Rotation))).OrderBy(n => UtilMath.Mod(n.AssignedSimObject.ETD.MinutesTotal - TrafficManager.SimTimeInRotation(n.AssignedSimObject.Registration.Rotation), n.AssignedSimObject.Registration.Rotation)).First();
                                        spotAtGate.Turnaround.RampWorker_Vehicle = vehicle as QUAVELIN_AIGroundVehicle_RampWorker;
                                        vehicle.Operateion_State = VEHICLE_OPERTAION_STATE.ACTIVE;
                                        // Ramp workers use the outer-right place and
                                        // RightFrontOuter in the same way the ramp agent uses the
                                        // inner-right one.
                                        vehicle.InjectionLocation = spotAtGate.RightFrontOuter;
                                        if (spotAtGate.VehicleParkingSpot_OuterRight != null)
                                        {
                                            vehicle.InjectionLocation = spotAtGate.VehicleParkingSpot_OuterRight.Location;
                                            vehicle.CurrentVehicleSpotAtGate = spotAtGate.VehicleParkingSpot_OuterRight;
                                            spotAtGate.VehicleParkingSpot_OuterRight.Vehicle = vehicle;
                                        }
                                        injectionPosition.Heading = spotAtGate.AssignedSimObject.AISimObject.PLANE_HEADING_DEGREES_TRUE;
                                        vehicle.FinalPosition = vehicle.InjectionLocation;
                                        vehicle.ParkingSpot = spotAtGate;
                                        (vehicle as QUAVELIN_AIGroundVehicle_RampWorker).SpawnRampWorkers();
                                    }
                                    // Any vehicle not placed at an aircraft above starts at the
                                    // start point of a random type 6 taxiway. If this lookup
                                    // throws, the exception is only printed and InjectionLocation
                                    // stays null. The getLAT() call below then throws, the loop's
                                    // handler logs it, and the vehicle is not added on this pass.
                                    if (vehicle.InjectionLocation == null)
                                    {
                                        try
                                        {
                                            // If the airport has no Type 6 taxiway, rnd.Next(0, 0)
                                            // returns 0 and ElementAt(0) throws, which the catch
                                            // below handles, leaving InjectionLocation null.
                                            List<Common.FlightSimulator.Airports.Taxiway> taxiways = vehicle.AssignedAirport.Taxiways.Where(n => n.Type == 6).ToList();
                                            int randomPoint = rnd.Next(0, taxiways.Count);
                                            // usedTaxiwayPoints holds the taxiway indexes already
                                            // handed out in this spawn run at this airport, so no
                                            // two vehicles start on the same point while unused
                                            // ones are left; once all are used, points are shared.
                                            while (usedTaxiwayPoints.Contains(randomPoint) && usedTaxiwayPoints.Count < taxiways.Count)
                                            {
                                                System.Threading.Thread.Sleep(1);
                                                randomPoint = rnd.Next(0, taxiways.Count);
                                            }
                                            // The taxiway's StartIndex is matched against the
                                            // airport's TaxiwayPoints by Index; First throws when
                                            // no point carries that index, and the catch below
                                            // handles it.
                                            QUAVELIN_TaxiwayPoint wp = vehicle.AssignedAirport.TaxiwayPoints.Where(n => n.Index == taxiways.ElementAt(randomPoint).StartIndex).First() as QUAVELIN_TaxiwayPoint;
                                            // The recorded value is the position within the Type 6
                                            // taxiway list, not the taxiway point's own Index.
                                            usedTaxiwayPoints.Add(randomPoint);
                                            vehicle.InjectionLocation = wp.Location;
                                        }
                                        catch (Exception ex)
                                        {
                                            Console.WriteLine(ex.Message);
                                            Console.WriteLine(ex.StackTrace);
                                        }

                                    }
                                    // The vehicle is created on the ground at rest: OnGround 1 and
                                    // Airspeed 0.
                                    injectionPosition.Latitude = vehicle.InjectionLocation.getLAT();
                                    injectionPosition.Longitude = vehicle.InjectionLocation.getLON();
                                    injectionPosition.OnGround = 1;
                                    injectionPosition.Airspeed = 0;
                                    // The title comes from the database entry picked on this pass
                                    // and is the same string passed as the model to
                                    // AICreateSimulatedObject below.
                                    vehicle.Title = vehicleDBEntry.SimObjectTitle;
                                    // The vehicle is in both the airport list and
                                    // TrafficManager.AIGroundVehicles before the simulator is
                                    // asked to create it under
                                    // REQUEST_ADD_SIMOBJECT_GROUNDVEHICLE.
                                    managedAirport.Vehicles.Add(vehicle);
                                    // Send is the dispatcher's highest priority, and Invoke blocks
                                    // this thread until the add has run.
                                    System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Threading.ThreadStart(() =>
                                    {
                                        TrafficManager.AIGroundVehicles.Add(vehicle);
                                    }));
                                    // Creation through SimConnect is asynchronous: the simulator's
                                    // reply arrives later under
                                    // REQUEST_ADD_SIMOBJECT_GROUNDVEHICLE and is handled outside
                                    // this method.
                                    TrafficManager.SimConnect.AICreateSimulatedObject(vehicleDBEntry.SimObjectTitle, injectionPosition, REQUEST_IDENTIFIER_QUAVELIN.REQUEST_ADD_SIMOBJECT_GROUNDVEHICLE);
                                    System.Threading.Thread.Sleep(1);
                                }
                                catch (Exception ex)
                                {
                                    // Any failure while creating one vehicle is logged and the
                                    // loop goes on; a category whose creation keeps failing is
                                    // tried again on every pass.
                                    TrafficControllerLogger.logStackTrace(ex.Message);
                                    TrafficControllerLogger.logStackTrace(ex.StackTrace);
                                }
                                

                            }
                            // Logged once the spawn loop ends, which happens only after
                            // AllVehicleAdded reports true for this airport.
                            TrafficControllerLogger.logStackTrace("All service vehicles spawned at " + managedAirport.ID);
                        }

                        // Errors outside the per-spot handler are dropped without logging;
                        // vehicles already spawned this cycle stay.
                        try
                        {
                            //Manage Aircraft on Ground 
                            #region Manage Aircraft on Ground
                            foreach (QUAVELIN_ParkingSpot parkingSpot in managedAirport.ParkingSpots.Where(n => n is QUAVELIN_ParkingSpot && (n as QUAVELIN_ParkingSpot).AssignedSimObject != null).ToList())
                            {
                                // A failing spot is printed and skipped; the other spots still run
                                // this cycle.
                                try
                                {

                                    var spotAtAIGate = parkingSpot;
                                    // SimTimeInRotation gives the current simulator time within
                                    // the registration's Rotation, in the same unit as
                                    // ETD.MinutesTotal, so the two can be subtracted directly.
                                    var timeInRotation = TrafficManager.SimTimeInRotation(spotAtAIGate.AssignedSimObject.Registration.Rotation);
                                    // Minutes left before this aircraft's ETD within its rotation:
                                    // ETD minus the current time in the rotation, taken modulo
                                    // Rotation. With Rotation 1440, an ETD of 600 and a current
                                    // time of 560, this gives 40. Every Requires…, IsReadyFor… and
                                    // IsInLongtimeTurnaroundState check below gets this value, so
                                    // the turnaround schedule counts down toward departure.
                                    var timeAtGate = UtilMath.Mod(spotAtAIGate.AssignedSimObject.ETD.MinutesTotal - timeInRotation, spotAtAIGate.AssignedSimObject.Registration.Rotation);
                                    // A turnaround is created the first time an occupied spot is
                                    // seen, always as FULL_SERVIVE, with the next leg built from
                                    // the current leg's Flight_Following. It is dropped only in
                                    // the empty-stand cleanup below, so one turnaround covers a
                                    // whole stay at the stand.
                                    if (spotAtAIGate.Turnaround == null)
                                        spotAtAIGate.Turnaround = new QUAVELIN_Turnaround(spotAtAIGate.AssignedSimObject, spotAtAIGate.AssignedSimObject.CurrentLeg, new QUAVELIN_Leg(spotAtAIGate.AssignedSimObject.CurrentLeg.Leg.Flight_Following as Common.FlightSimulator.Flightplans.Leg), TURNAROUND_TYPE.FULL_SERVIVE);
                                    // This block runs while the aircraft is
                                    // AWAITING_TAXI_TO_GATE_REQUEST. Vehicles are therefore sent
                                    // to the stand before the aircraft has parked, and the parked
                                    // block below takes over once it has.
                                    if (spotAtAIGate.AssignedSimObject.AISimObject.AI_TRAFFIC_STATE == GaltaRa.Connector.AITraffic.AI_TRAFFIC_STATE.AWAITING_TAXI_TO_GATE_REQUEST && spotAtAIGate.Turnaround != null)
                                    {
                                        //Assign Follow Me
                                        if (spotAtAIGate.Turnaround.FollowMe == null && spotAtAIGate.Turnaround.IsFollowMeCarAvailable())
                                        {
                                            // SendFollowMeCarToGate reads the stand through the
                                            // airplane's AssingedParking. If no follow-me car is
                                            // ready, FollowMe stays null and the request repeats
                                            // next cycle while IsFollowMeCarAvailable holds.
                                            SendFollowMeCarToGate(spotAtAIGate.AssignedSimObject);
                                        }
                                        else if (spotAtAIGate.Turnaround.FollowMe != null && spotAtAIGate.Turnaround.FollowMe.AISimObject.CurrentLocation.distance(spotAtAIGate.Turnaround.FollowMe.FinalPosition) < 0.062137 && parkingSpot.Location.distance(spotAtAIGate.AssignedSimObject.AISimObject.CurrentLocation) < QUAVELIN_ParkingSpot.Metre * (spotAtAIGate.Radius + 30))
                                        {
                                            // The car must be near its wait point and the aircraft
                                            // within the stand radius plus 30 Metre units before
                                            // it leads in; StartFollowMeCarAtSpot itself avoids
                                            // resending the same target.
                                            StartFollowMeCarAtSpot(spotAtAIGate);
                                        }

                                        //Assign Ramp Agent
                                        if (spotAtAIGate.Turnaround.RequiresRampAgent(timeAtGate))
                                        {
                                            // The helper overwrites RampAgent_Vehicle with
                                            // whatever sendVehicle returns, which is null when no
                                            // ramp agent vehicle is ready for orders.
                                            SendRampAgentToGate(spotAtAIGate.AssignedSimObject);
                                        }
                                        else if (spotAtAIGate.Turnaround.RampAgent_Vehicle != null && spotAtAIGate.Turnaround.DeboardingDone && spotAtAIGate.Turnaround.IsInLongtimeTurnaroundState(timeAtGate))
                                        {
                                            // With the human still out, it is walked back and
                                            // RampAgent_Human is cleared; with no human out, the
                                            // vehicle is only set to STAND_BY.
                                            if (spotAtAIGate.Turnaround.RampAgent_Human != null)
                                            {
                                                ReturnRampAgentToCar(spotAtAIGate);
                                            }
                                            else
                                            {
                                                spotAtAIGate.Turnaround.RampAgent_Vehicle.Operateion_State = VEHICLE_OPERTAION_STATE.STAND_BY;
                                            }
                                            // The vehicle is detached from the turnaround but not
                                            // taken off duty here, unlike catering and fuel
                                            // trucks, which are released with SetInactiveDuty.
                                            spotAtAIGate.Turnaround.RampAgent_Vehicle = null;

                                        }
                                        //Assign Ramp Worker
                                        if (spotAtAIGate.Turnaround.RequiresRampWorker(timeAtGate))
                                        {
                                            SendRampWorkerToGate(spotAtAIGate.AssignedSimObject);
                                        }
                                        else if (spotAtAIGate.Turnaround.RampWorker_Vehicle != null && spotAtAIGate.Turnaround.DeboardingDone && spotAtAIGate.Turnaround.IsInLongtimeTurnaroundState(timeAtGate))
                                        {
                                            // Spawned workers are walked back together with any
                                            // wing walkers through ReturnRampWorkersToCar; a car
                                            // whose workers are all inside is set to STAND_BY
                                            // instead.
                                            if (spotAtAIGate.Turnaround.RampWorker_Vehicle.RampWorkers.Where(n => n.Spawned).Count() > 0)
                                            {
                                                ReturnRampWorkersToCar(spotAtAIGate);
                                            }
                                            else
                                            {
                                                spotAtAIGate.Turnaround.RampWorker_Vehicle.Operateion_State = VEHICLE_OPERTAION_STATE.STAND_BY;
                                            }

                                            // RampWorker_Vehicle is cleared only after the recall,
                                            // because ReturnRampWorkersToCar reads it to find the
                                            // car's workers.
                                            spotAtAIGate.Turnaround.RampWorker_Vehicle = null;
                                        }
                                        //Assign First Front Stairs
                                        if (spotAtAIGate.Turnaround.RequiresFrontStairs())
                                        {
                                            // RequiresFrontStairs is called without the remaining
                                            // time, unlike the back stairs, so its answer does not
                                            // depend on timeAtGate.
                                            SendFirstFrontStairsToGate(spotAtAIGate.AssignedSimObject);
                                        }
                                        else if (spotAtAIGate.Turnaround.FirstFrontStairs != null && !spotAtAIGate.Turnaround.FirstFrontStairs.InPosition && spotAtAIGate.Turnaround.FirstFrontStairs.AISimObject.CurrentLocation.distance(spotAtAIGate.Turnaround.FirstFrontStairs.FinalPosition) < QUAVELIN_ParkingSpot.Metre * 2f)
                                        {
                                            // While the aircraft is still taxiing in, stairs count
                                            // as arrived within two Metre units; docking waits for
                                            // the parked phase.
                                            spotAtAIGate.Turnaround.FirstFrontStairs.InPosition = true;
                                        }

                                        //Assign Back Stairs
                                        if (spotAtAIGate.Turnaround.RequiresBackStairs(timeAtGate))
                                        {
                                            SendBackStairsToGate(spotAtAIGate.AssignedSimObject);
                                        }
                                        else if (spotAtAIGate.Turnaround.BackStairs != null && !spotAtAIGate.Turnaround.BackStairs.InPosition && spotAtAIGate.Turnaround.BackStairs.AISimObject.CurrentLocation.distance(spotAtAIGate.Turnaround.BackStairs.FinalPosition) < QUAVELIN_ParkingSpot.Metre * 2f)
                                        {
                                            spotAtAIGate.Turnaround.BackStairs.InPosition = true;
                                        }
                                        //Assign Front Cargo Loader
                                        if (spotAtAIGate.Turnaround.RequiresFrontBaggageLoader(timeAtGate) || spotAtAIGate.Turnaround.RequiresFrontULDLoader())
                                        {
                                            // A baggage or a ULD requirement both send the same
                                            // loader type through SendFrontCargoToGate.
                                            SendFrontCargoToGate(spotAtAIGate.AssignedSimObject);
                                        }
                                        else if (spotAtAIGate.Turnaround.FrontCargo != null && !spotAtAIGate.Turnaround.FrontCargo.InPosition && spotAtAIGate.Turnaround.FrontCargo.AISimObject.CurrentLocation.distance(spotAtAIGate.Turnaround.FrontCargo.FinalPosition) < QUAVELIN_ParkingSpot.Metre * 2f)
                                        {
                                            spotAtAIGate.Turnaround.FrontCargo.InPosition = true;
                                        }
                                        //Assign Back Cargo Loader
                                        if (spotAtAIGate.Turnaround.RequiresBackBaggageLoader(timeAtGate) || spotAtAIGate.Turnaround.RequiresBackULDLoader())
                                        {
                                            SendBackCargoToGate(spotAtAIGate.AssignedSimObject);
                                        }
                                        else if (spotAtAIGate.Turnaround.BackCargo != null && !spotAtAIGate.Turnaround.BackCargo.InPosition && spotAtAIGate.Turnaround.BackCargo.AISimObject.CurrentLocation.distance(spotAtAIGate.Turnaround.BackCargo.FinalPosition) < QUAVELIN_ParkingSpot.Metre * 2f)
                                        {
                                            spotAtAIGate.Turnaround.BackCargo.InPosition = true;
                                        }
                                        //Assign Bus for Deboarding
                                        bool deboardingBusSent = false;
                                        // One call per missing side; a side that already has a bus
                                        // keeps it. Deboarding by bus also needs the first front
                                        // stairs to be assigned, so a bus never arrives before the
                                        // stairs have been sent.
                                        if (spotAtAIGate.Turnaround.FrontBus == null || spotAtAIGate.Turnaround.BackBus ==null)
                                        {
                                            // A deboarding bus needs four things at once: the
                                            // turnaround asks for one, deboarding is not done,
                                            // deboarding is by bus, and front stairs are assigned.
                                            if (spotAtAIGate.Turnaround.RequiresNewDeboardingBus && !spotAtAIGate.Turnaround.DeboardingDone && spotAtAIGate.Turnaround.IsBusDeBoarding() && spotAtAIGate.Turnaround.FirstFrontStairs != null)
                                            {
                                                if (spotAtAIGate.Turnaround.FrontBus == null)
                                                    SendBusToGate(spotAtAIGate.AssignedSimObject, true, false, true);
                                                if (spotAtAIGate.Turnaround.BackBus == null)
                                                    SendBusToGate(spotAtAIGate.AssignedSimObject, true);
                                                // The flag is set even when sendVehicle found no
                                                // ready bus, so AwaitingDeboarding is not set on
                                                // this cycle in that case either.
                                                deboardingBusSent = true;
                                            }
                                        }

                                        // If no bus went out and a side is still empty, a stand
                                        // without jetway marks AwaitingDeboarding. With bus
                                        // deboarding, this waits until front stairs are assigned.
                                        if (!deboardingBusSent && (spotAtAIGate.Turnaround.FrontBus == null || spotAtAIGate.Turnaround.BackBus == null))
                                        {
                                            // Without bus deboarding, or once front stairs are
                                            // assigned, a stand without jetway is marked
                                            // AwaitingDeboarding.
                                            if (!spotAtAIGate.Turnaround.IsBusDeBoarding() || spotAtAIGate.Turnaround.FirstFrontStairs != null)
                                            {
                                                if (!spotAtAIGate.HasJetway)
                                                {
                                                    spotAtAIGate.Turnaround.AwaitingDeboarding = true;
                                                }
                                            }
                                        }

                                    }
                                    // Parked phase: ENGINE_SHUTDOWN, AWAITING_START_REQUEST,
                                    // SHUTDOWN or SLEEP. Each cycle runs these steps in a
                                    // fixed order: follow-me release, passenger deboarding, ramp
                                    // staff, stairs, cargo, crew bus, cleaning, crew boarding,
                                    // catering, fuel, technical service, pilot, boarding. A later
                                    // step can therefore see state that an earlier step changed in
                                    // the same cycle.
                                    if (isParked(spotAtAIGate.AssignedSimObject))
                                    {
                                        if (spotAtAIGate.Turnaround == null)
                                            return;

                                        // The follow-me car leaves duty as soon as the aircraft is
                                        // parked.
                                        if (spotAtAIGate.Turnaround.FollowMe != null)
                                        {
                                            // The follow-me car is released on the first cycle
                                            // that sees the aircraft parked.
                                            spotAtAIGate.Turnaround.FollowMe.SetInactiveDuty();
                                            spotAtAIGate.Turnaround.FollowMe = null;
                                        }
                                        // At a jetway stand, or when the airport has no buses and
                                        // deboarding is not done, all passengers of the current
                                        // leg count as deboarded at once. Without a current leg
                                        // nothing is counted.
                                        if (spotAtAIGate.HasJetway || (spotAtAIGate.AssignedSimObject.ManagedAirport.CountBusVehicles == 0 && !spotAtAIGate.Turnaround.DeboardingDone))
                                        {
                                            if (spotAtAIGate.AssignedSimObject.CurrentLeg != null)
                                            {
                                                // The leg's passenger count replaces any earlier
                                                // value, so at a jetway stand the deboarding total
                                                // is complete in a single step.
                                                spotAtAIGate.Turnaround.TotalPaxDeboarded = spotAtAIGate.AssignedSimObject.CurrentLeg.Passengers;
                                            }
                                        }
                                        

                                        //Assign Bus for Deboarding
                                        bool deboardingBusSent = false;
                                        // The parked phase repeats the taxi-in bus request, so a
                                        // bus that could not be sent before parking is requested
                                        // again here on each cycle.
                                        if (spotAtAIGate.Turnaround.FrontBus == null || spotAtAIGate.Turnaround.BackBus == null)
                                        {
                                            if (spotAtAIGate.Turnaround.RequiresNewDeboardingBus && !spotAtAIGate.Turnaround.DeboardingDone && spotAtAIGate.Turnaround.IsBusDeBoarding() && spotAtAIGate.Turnaround.FirstFrontStairs != null)
                                            {
                                                if (spotAtAIGate.Turnaround.FrontBus == null)
                                                    SendBusToGate(spotAtAIGate.AssignedSimObject, true, false, true);
                                                if (spotAtAIGate.Turnaround.BackBus == null)
                                                    SendBusToGate(spotAtAIGate.AssignedSimObject, true);
                                                deboardingBusSent = true;
                                            }
                                        }

                                        if (!deboardingBusSent && (spotAtAIGate.Turnaround.FrontBus == null || spotAtAIGate.Turnaround.BackBus == null))
                                        {
                                            // Unlike the taxi-in phase, AwaitingDeboarding is set
                                            // here only while deboarding is not done.
                                            if (!spotAtAIGate.Turnaround.DeboardingDone)
                                            {
                                                if (!spotAtAIGate.Turnaround.IsBusDeBoarding() || spotAtAIGate.Turnaround.FirstFrontStairs != null)
                                                {
                                                    if (!spotAtAIGate.HasJetway)
                                                    {
                                                        spotAtAIGate.Turnaround.AwaitingDeboarding = true;
                                                    }
                                                }
                                            }
                                        }

                                        // A bus starts deboarding when it is within 0.00108 of
                                        // FinalPosition and not already ActiveAtGate. Once
                                        // DeboardingDone is set, no bus starts deboarding again.
                                        if (spotAtAIGate.Turnaround.FrontBus != null && !spotAtAIGate.Turnaround.DeboardingDone && !spotAtAIGate.Turnaround.FrontBus.ActiveAtGate && spotAtAIGate.Turnaround.FrontBus.AISimObject.CurrentLocation.distance(spotAtAIGate.Turnaround.FrontBus.FinalPosition) < QUAVELIN_ParkingSpot.Metre * 2f)
                                        {
                                            // The front and back buses are checked separately, so
                                            // each side starts deboarding as soon as its own bus
                                            // arrives.
                                            spotAtAIGate.Turnaround.FrontBus.StartDeboarding();
                                        }

                                        if (spotAtAIGate.Turnaround.BackBus != null && !spotAtAIGate.Turnaround.DeboardingDone && !spotAtAIGate.Turnaround.BackBus.ActiveAtGate && spotAtAIGate.Turnaround.BackBus.AISimObject.CurrentLocation.distance(spotAtAIGate.Turnaround.BackBus.FinalPosition) < QUAVELIN_ParkingSpot.Metre * 2f)
                                        {
                                            spotAtAIGate.Turnaround.BackBus.StartDeboarding();
                                        }

                                        //Assign Ramp Agent
                                        if (spotAtAIGate.Turnaround.RequiresRampAgent(timeAtGate))
                                        {
                                            // The ramp staff steps repeat the taxi-in logic, so
                                            // staff that arrived before parking are kept and
                                            // released by the same long-turnaround rule.
                                            SendRampAgentToGate(spotAtAIGate.AssignedSimObject);
                                        }
                                        else if (spotAtAIGate.Turnaround.RampAgent_Vehicle != null && spotAtAIGate.Turnaround.DeboardingDone && spotAtAIGate.Turnaround.IsInLongtimeTurnaroundState(timeAtGate))
                                        {
                                            if (spotAtAIGate.Turnaround.RampAgent_Human != null)
                                            {
                                                ReturnRampAgentToCar(spotAtAIGate);
                                            }
                                            else
                                            {
                                                spotAtAIGate.Turnaround.RampAgent_Vehicle.Operateion_State = VEHICLE_OPERTAION_STATE.STAND_BY;
                                            }
                                            spotAtAIGate.Turnaround.RampAgent_Vehicle = null;

                                        }
                                        //Assign Ramp Worker
                                        if (spotAtAIGate.Turnaround.RequiresRampWorker(timeAtGate))
                                        {
                                            SendRampWorkerToGate(spotAtAIGate.AssignedSimObject);
                                        }
                                        else if (spotAtAIGate.Turnaround.RampWorker_Vehicle != null && spotAtAIGate.Turnaround.DeboardingDone && spotAtAIGate.Turnaround.IsInLongtimeTurnaroundState(timeAtGate))
                                        {
                                            if (spotAtAIGate.Turnaround.RampWorker_Vehicle.RampWorkers.Where(n => n.Spawned).Count() > 0)
                                            {
                                                ReturnRampWorkersToCar(spotAtAIGate);
                                            }
                                            else
                                            {
                                                spotAtAIGate.Turnaround.RampWorker_Vehicle.Operateion_State = VEHICLE_OPERTAION_STATE.STAND_BY;
                                            }

                                            spotAtAIGate.Turnaround.RampWorker_Vehicle = null;
                                        }

                                        //Assign First Front Stairs
                                        if (spotAtAIGate.Turnaround.RequiresFrontStairs())
                                        {
                                            SendFirstFrontStairsToGate(spotAtAIGate.AssignedSimObject);
                                        }
                                        else if (spotAtAIGate.Turnaround.FirstFrontStairs != null && !spotAtAIGate.Turnaround.FirstFrontStairs.InPosition && spotAtAIGate.Turnaround.FirstFrontStairs.AISimObject.CurrentLocation.distance(spotAtAIGate.Turnaround.FirstFrontStairs.FinalPosition) < QUAVELIN_ParkingSpot.Metre * 4f)
                                        {
                                            // In the parked phase stairs count as arrived within
                                            // four Metre units, twice the tolerance used during
                                            // taxi-in.
                                            spotAtAIGate.Turnaround.FirstFrontStairs.InPosition = true;
                                        }
                                        else if (spotAtAIGate.Turnaround.FirstFrontStairs != null && spotAtAIGate.Turnaround.FirstFrontStairs.InPosition && !spotAtAIGate.Turnaround.FirstFrontStairs.Docked)
                                        {
                                            // `continue` moves on to the next parking spot, so the
                                            // remaining steps for this aircraft wait until the
                                            // next cycle.
                                            if (spotAtAIGate.Turnaround.FirstFrontStairs.AISimObject == null) continue;
                                            // Docked is set only after the dock call returns. If
                                            // it throws, the spot's handler catches it; InPosition
                                            // stays true and Docked false, so docking is tried
                                            // again next cycle.
                                            spotAtAIGate.Turnaround.FirstFrontStairs.DockFirstFrontStairs(spotAtAIGate);
                                            spotAtAIGate.Turnaround.FirstFrontStairs.Docked = true;
                                        }

                                        //Assign Back Stairs
                                        if (spotAtAIGate.Turnaround.RequiresBackStairs(timeAtGate))
                                        {
                                            SendBackStairsToGate(spotAtAIGate.AssignedSimObject);
                                        }
                                        else if (spotAtAIGate.Turnaround.BackStairs != null && !spotAtAIGate.Turnaround.BackStairs.InPosition && spotAtAIGate.Turnaround.BackStairs.AISimObject.CurrentLocation.distance(spotAtAIGate.Turnaround.BackStairs.FinalPosition) < QUAVELIN_ParkingSpot.Metre * 4f)
                                        {
                                            spotAtAIGate.Turnaround.BackStairs.InPosition = true;
                                        }
                                        else if (spotAtAIGate.Turnaround.BackStairs != null && spotAtAIGate.Turnaround.BackStairs.InPosition && !spotAtAIGate.Turnaround.BackStairs.Docked)
                                        {
                                            if (spotAtAIGate.Turnaround.BackStairs.AISimObject == null) continue;
                                            // Docking runs once: Docked becomes true after
                                            // DockBackStairs returns, so on later cycles none of
                                            // these back-stairs branches fire.
                                            spotAtAIGate.Turnaround.BackStairs.DockBackStairs(spotAtAIGate);
                                            spotAtAIGate.Turnaround.BackStairs.Docked = true;
                                        }

                                        //Assign Front Cargo Loader
                                        if (spotAtAIGate.Turnaround.RequiresFrontBaggageLoader(timeAtGate) || spotAtAIGate.Turnaround.RequiresFrontULDLoader())
                                        {
                                            SendFrontCargoToGate(spotAtAIGate.AssignedSimObject);
                                        }
                                        else if (spotAtAIGate.Turnaround.FrontCargo != null && !spotAtAIGate.Turnaround.FrontCargo.InPosition && spotAtAIGate.Turnaround.FrontCargo.AISimObject.CurrentLocation.distance(spotAtAIGate.Turnaround.FrontCargo.FinalPosition) < QUAVELIN_ParkingSpot.Metre * 2f)
                                        {
                                            spotAtAIGate.Turnaround.FrontCargo.InPosition = true;
                                        }
                                        else if (spotAtAIGate.Turnaround.FrontCargo != null && spotAtAIGate.Turnaround.FrontCargo.InPosition && !spotAtAIGate.Turnaround.FrontCargo.Docked)
                                        {
                                            if (spotAtAIGate.Turnaround.FrontCargo.AISimObject == null) continue;
                                            // A loader docks only on a cycle after InPosition was
                                            // set, since the arrival and docking branches are
                                            // exclusive in one pass.
                                            spotAtAIGate.Turnaround.FrontCargo.DockFrontCargoLoader(spotAtAIGate);
                                            spotAtAIGate.Turnaround.FrontCargo.Docked = true;
                                        }

                                        //Assign Back Cargo Loader
                                        if (spotAtAIGate.Turnaround.RequiresBackBaggageLoader(timeAtGate) || spotAtAIGate.Turnaround.RequiresBackULDLoader())
                                        {
                                            SendBackCargoToGate(spotAtAIGate.AssignedSimObject);
                                        }
                                        else if (spotAtAIGate.Turnaround.BackCargo != null && !spotAtAIGate.Turnaround.BackCargo.InPosition && spotAtAIGate.Turnaround.BackCargo.AISimObject.CurrentLocation.distance(spotAtAIGate.Turnaround.BackCargo.FinalPosition) < QUAVELIN_ParkingSpot.Metre * 2f)
                                        {
                                            spotAtAIGate.Turnaround.BackCargo.InPosition = true;
                                        }
                                        else if (spotAtAIGate.Turnaround.BackCargo != null && spotAtAIGate.Turnaround.BackCargo.InPosition && !spotAtAIGate.Turnaround.BackCargo.Docked)
                                        {
                                            if (spotAtAIGate.Turnaround.BackCargo.AISimObject == null) continue;
                                            spotAtAIGate.Turnaround.BackCargo.DockBackCargoLoader(spotAtAIGate);
                                            spotAtAIGate.Turnaround.BackCargo.Docked = true;
                                        }

                                        //Asssign Crew Deboarding Bus
                                        if (spotAtAIGate.Turnaround.CrewBus == null && spotAtAIGate.Turnaround.IsCrewBusAvailable() && spotAtAIGate.Turnaround.IsReadyForCrewDeboarding(timeAtGate))
                                        {
                                            SendCrewBus(spotAtAIGate.AssignedSimObject);
                                        }
                                        else if (spotAtAIGate.Turnaround.CrewBus != null && !spotAtAIGate.Turnaround.CrewDebordingInProgress && spotAtAIGate.Turnaround.CrewBus.AISimObject.CurrentLocation.distance(spotAtAIGate.Turnaround.CrewBus.FinalPosition) < QUAVELIN_ParkingSpot.Metre * 2f)
                                        {
                                            // StartCrewDeboarding fires once the crew bus is
                                            // within two Metre units and no crew deboarding is in
                                            // progress.
                                            spotAtAIGate.Turnaround.CrewBus.StartCrewDeboarding();
                                        }
                                        //Asssign Cleaning
                                        if (spotAtAIGate.Turnaround.CleaningCrew == null && !spotAtAIGate.Turnaround.CleaningDone && spotAtAIGate.Turnaround.IsReadyForCleaning(timeAtGate))
                                        {
                                            // Cleaning needs an empty crew slot, no finished
                                            // cleaning and a ready schedule before a cleaning
                                            // vehicle is requested.
                                            SendCleaningToGate(spotAtAIGate.AssignedSimObject);
                                        }
                                        else if (spotAtAIGate.Turnaround.CleaningCrew != null && !spotAtAIGate.Turnaround.CleaningDone && !spotAtAIGate.Turnaround.CleaningInProgress && spotAtAIGate.Turnaround.CleaningCrew.AISimObject.CurrentLocation.distance(spotAtAIGate.Turnaround.CleaningCrew.FinalPosition) < QUAVELIN_ParkingSpot.Metre * 2f)
                                        {
                                            // StartCleaning runs when the vehicle is close and
                                            // cleaning is neither done nor in progress.
                                            spotAtAIGate.Turnaround.CleaningCrew.StartCleaning();
                                        }

                                        //Assigne Crew Boarding Bus
                                        if (spotAtAIGate.Turnaround.CrewBus == null && spotAtAIGate.Turnaround.IsCrewBusAvailable() && spotAtAIGate.Turnaround.IsReadyForCrewBoarding(timeAtGate))
                                        {
                                            // Crew boarding shares the single CrewBus slot with
                                            // crew deboarding, so a boarding bus is only requested
                                            // once that slot is empty.
                                            SendCrewBus(spotAtAIGate.AssignedSimObject);
                                        }
                                        else if (spotAtAIGate.Turnaround.CrewBus != null && !spotAtAIGate.Turnaround.CrewBordingInProgress && spotAtAIGate.Turnaround.CrewBus.AISimObject.CurrentLocation.distance(spotAtAIGate.Turnaround.CrewBus.FinalPosition) < QUAVELIN_ParkingSpot.Metre * 2f)
                                        {
                                            spotAtAIGate.Turnaround.CrewBus.StartCrewBoarding();
                                        }
                                        //Aasign Catering
                                        if (!spotAtAIGate.Turnaround.IsCateringRequired(timeAtGate))
                                        {
                                            // CateringSkiped is only ever set in this file, so
                                            // once the schedule says catering is not required it
                                            // stays skipped for this turnaround.
                                            spotAtAIGate.Turnaround.CateringSkiped = true;
                                        }
                                        if (!spotAtAIGate.Turnaround.CateringSkiped)
                                        {
                                            // Catering proceeds when the schedule says ready and a
                                            // truck is already on either side, or when
                                            // AwaitingCatering is set. With neither, the first
                                            // truck is only requested through the AwaitingCatering
                                            // path.
                                            if ((spotAtAIGate.Turnaround.IsReadyForCatering(timeAtGate) && (spotAtAIGate.Turnaround.FrontCatering != null || spotAtAIGate.Turnaround.BackCatering != null)) || spotAtAIGate.Turnaround.AwaitingCatering)
                                            {
                                                if (!spotAtAIGate.Turnaround.FrontCateringDone)
                                                {
                                                    // Front catering starts with a truck request; the
                                                    // ReadyForOrders test here is the same one
                                                    // sendVehicle applies when it picks the truck.
                                                    if (spotAtAIGate.Turnaround.FrontCatering == null && !spotAtAIGate.Turnaround.FrontCateringDone && spotAtAIGate.Turnaround.IsFrontCateringAvailable())
                                                    {
                                                        // Only catering vehicles with a simulator object and
                                                        // ReadyForOrders count. With none, AwaitingCatering
                                                        // is set, so this block is entered again on later
                                                        // cycles until a truck can be sent.
                                                        if (spotAtAIGate.AssignedSimObject.ManagedAirport.Vehicles.Where(n => n.AISimObject != null && (n.Type == VEHICLE_TYPE.CATERING) && n.ReadyForOrders).Count() == 0)
                                                        {
                                                            spotAtAIGate.Turnaround.AwaitingCatering = true;
                                                        }
                                                        else
                                                        {
                                                            // If the helper finds no ready truck, FrontCatering
                                                            // stays null and the request repeats on the next
                                                            // cycle.
                                                            SendFrontCateringToGate(spotAtAIGate.AssignedSimObject);
                                                        }
                                                    }
                                                    else if (!spotAtAIGate.Turnaround.IsFrontCateringAvailable())
                                                    {
                                                        // A side whose catering is not available is marked
                                                        // done without ever getting a truck.
                                                        spotAtAIGate.Turnaround.FrontCateringDone = true;
                                                    }
                                                    else if (spotAtAIGate.Turnaround.FrontCatering != null && !spotAtAIGate.Turnaround.FrontCatering.InPosition && spotAtAIGate.Turnaround.FrontCatering.AISimObject.CurrentLocation.distance(spotAtAIGate.Turnaround.FrontCatering.FinalPosition) < QUAVELIN_ParkingSpot.Metre * 2f && spotAtAIGate.Turnaround.FrontCatering.AISimObject.AIRSPEED_TRUE == 0)
                                                    {
                                                        // The truck parks only within 0.00108 of
                                                        // FinalPosition with a true airspeed of exactly 0.
                                                        // The container is raised on a later cycle under the
                                                        // same distance and speed conditions.
                                                        spotAtAIGate.Turnaround.FrontCatering.ParkFrontCateringTruck();
                                                        // InPosition is set right after parking, which moves
                                                        // the following cycles on to the RiseContainer
                                                        // branch.
                                                        spotAtAIGate.Turnaround.FrontCatering.InPosition = true;
                                                    }
                                                    else if (spotAtAIGate.Turnaround.FrontCatering != null && spotAtAIGate.Turnaround.FrontCatering.InPosition && spotAtAIGate.Turnaround.FrontCatering.AISimObject.CurrentLocation.distance(spotAtAIGate.Turnaround.FrontCatering.FinalPosition) < QUAVELIN_ParkingSpot.Metre * 2f && spotAtAIGate.Turnaround.FrontCatering.AISimObject.AIRSPEED_TRUE == 0)
                                                    {
                                                        // RiseContainer is called again on each cycle in
                                                        // this state until FrontCateringDone becomes true.
                                                        spotAtAIGate.Turnaround.FrontCatering.RiseContainer();
                                                    }
                                                }
                                                if (!spotAtAIGate.Turnaround.BackCateringDone)
                                                {
                                                    if (spotAtAIGate.Turnaround.BackCatering == null && !spotAtAIGate.Turnaround.BackCateringDone && spotAtAIGate.Turnaround.IsBackCateringAvailable())
                                                    {
                                                        if (spotAtAIGate.AssignedSimObject.ManagedAirport.Vehicles.Where(n => n.AISimObject != null && (n.Type == VEHICLE_TYPE.CATERING) && n.ReadyForOrders).Count() == 0)
                                                        {
                                                            spotAtAIGate.Turnaround.AwaitingCatering = true;
                                                        }
                                                        else
                                                        {
                                                            // Back catering follows the same steps with its own
                                                            // slot and done flag; both sides can advance in the
                                                            // same cycle.
                                                            SendBackCateringToGate(spotAtAIGate.AssignedSimObject);
                                                        }
                                                    }
                                                    else if (!spotAtAIGate.Turnaround.IsBackCateringAvailable())
                                                    {
                                                        spotAtAIGate.Turnaround.BackCateringDone = true;
                                                    }
                                                    else if (spotAtAIGate.Turnaround.BackCatering != null && !spotAtAIGate.Turnaround.BackCatering.InPosition && spotAtAIGate.Turnaround.BackCatering.AISimObject.CurrentLocation.distance(spotAtAIGate.Turnaround.BackCatering.FinalPosition) < QUAVELIN_ParkingSpot.Metre * 2f && spotAtAIGate.Turnaround.BackCatering.AISimObject.AIRSPEED_TRUE == 0)
                                                    {
                                                        // Parking the back truck uses ParkBackCatering, the
                                                        // counterpart of ParkFrontCateringTruck.
                                                        spotAtAIGate.Turnaround.BackCatering.ParkBackCatering();
                                                        spotAtAIGate.Turnaround.BackCatering.InPosition = true;
                                                    }
                                                    else if (spotAtAIGate.Turnaround.BackCatering != null && spotAtAIGate.Turnaround.BackCatering.InPosition && spotAtAIGate.Turnaround.BackCatering.AISimObject.CurrentLocation.distance(spotAtAIGate.Turnaround.BackCatering.FinalPosition) < QUAVELIN_ParkingSpot.Metre * 2f && spotAtAIGate.Turnaround.BackCatering.AISimObject.AIRSPEED_TRUE == 0)
                                                    {
                                                        spotAtAIGate.Turnaround.BackCatering.RiseContainer();
                                                    }
                                                }
                                            }
                                        }
                                        // After front catering is done, the truck first drives
                                        // back (ReadyToMove and InPosition). It leaves duty once
                                        // it is within four metres (0.00216 NM) of its
                                        // FinalPosition. This runs even when catering was skipped,
                                        // as long as a truck is still assigned.
                                        if (spotAtAIGate.Turnaround.FrontCatering != null && spotAtAIGate.Turnaround.FrontCateringDone)
                                        {
                                            if (spotAtAIGate.Turnaround.FrontCatering.ReadyToMove && spotAtAIGate.Turnaround.FrontCatering.InPosition)
                                            {
                                                // InPosition false marks the return trip; the branch
                                                // below then waits for the truck to be within four
                                                // Metre units of FinalPosition.
                                                spotAtAIGate.Turnaround.FrontCatering.ReturnInitialFrontCateringPosition();
                                                spotAtAIGate.Turnaround.FrontCatering.InPosition = false;
                                            }
                                            else if (!spotAtAIGate.Turnaround.FrontCatering.InPosition && spotAtAIGate.Turnaround.FrontCatering.AISimObject.CurrentLocation.distance(spotAtAIGate.Turnaround.FrontCatering.FinalPosition) < QUAVELIN_ParkingSpot.Metre * 4f)
                                            {
                                                spotAtAIGate.Turnaround.FrontCatering.SetInactiveDuty();
                                                spotAtAIGate.Turnaround.FrontCatering = null;
                                            }
                                        }
                                        if (spotAtAIGate.Turnaround.BackCatering != null && spotAtAIGate.Turnaround.BackCateringDone)
                                        {
                                            if (spotAtAIGate.Turnaround.BackCatering.ReadyToMove && spotAtAIGate.Turnaround.BackCatering.InPosition)
                                            {
                                                // The back truck returns to its own initial catering
                                                // position and is released by the same four-Metre
                                                // rule.
                                                spotAtAIGate.Turnaround.BackCatering.ReturnInitialBackCateringPosition();
                                                spotAtAIGate.Turnaround.BackCatering.InPosition = false;
                                            }
                                            else if (!spotAtAIGate.Turnaround.BackCatering.InPosition && spotAtAIGate.Turnaround.BackCatering.AISimObject.CurrentLocation.distance(spotAtAIGate.Turnaround.BackCatering.FinalPosition) < QUAVELIN_ParkingSpot.Metre * 4f)
                                            {
                                                spotAtAIGate.Turnaround.BackCatering.SetInactiveDuty();
                                                spotAtAIGate.Turnaround.BackCatering = null;
                                            }
                                        }
                                        //Assign Fuel
                                        //Skip Fueling if fuel not required
                                        if (!spotAtAIGate.Turnaround.RequiresFuel(timeAtGate))
                                        {
                                            // RefuelingSkiped is sticky like CateringSkiped;
                                            // nothing in this file resets it apart from the whole
                                            // turnaround being dropped.
                                            spotAtAIGate.Turnaround.RefuelingSkiped = true;
                                        }
                                        if (!spotAtAIGate.Turnaround.RefuelingSkiped)
                                        {
                                            // Once a fuel truck is assigned it keeps being handled
                                            // even after IsReadyForFuel turns false, so it still
                                            // reaches the release step when RefuelingDone is set.
                                            if (spotAtAIGate.Turnaround.IsReadyForFuel(timeAtGate) || spotAtAIGate.Turnaround.Fuerltruck != null)
                                            {
                                                if (spotAtAIGate.Turnaround.Fuerltruck == null && !spotAtAIGate.Turnaround.RefuelingDone)
                                                {
                                                    // If no truck is ready, the slot stays null and the
                                                    // request repeats next cycle while IsReadyForFuel
                                                    // holds.
                                                    SendFuelTruckToGate(spotAtAIGate.AssignedSimObject);
                                                }
                                                else if (spotAtAIGate.Turnaround.Fuerltruck != null && !spotAtAIGate.Turnaround.RefuelingDone && !spotAtAIGate.Turnaround.RefuelingInProgress && spotAtAIGate.Turnaround.Fuerltruck.AISimObject.CurrentLocation.distance(spotAtAIGate.Turnaround.Fuerltruck.FinalPosition) < QUAVELIN_ParkingSpot.Metre * 2f)
                                                {
                                                    // Refueling starts when the truck is within two
                                                    // Metre units and refueling is neither done nor in
                                                    // progress.
                                                    spotAtAIGate.Turnaround.Fuerltruck.StartRefueling();
                                                }
                                                else if (spotAtAIGate.Turnaround.Fuerltruck != null && spotAtAIGate.Turnaround.RefuelingDone)
                                                {
                                                    // The truck is released as soon as RefuelingDone is
                                                    // seen, with no return drive like the catering
                                                    // trucks have.
                                                    spotAtAIGate.Turnaround.Fuerltruck.SetInactiveDuty();
                                                    spotAtAIGate.Turnaround.Fuerltruck = null;
                                                }
                                            }
                                        }
                                        //Assigne Techical Service
                                        if (spotAtAIGate.AssignedSimObject.Departure_Delay != null && spotAtAIGate.AssignedSimObject.Departure_Delay.Reason == QUAVELIN_DELAY_REASON.TECHNICAL && spotAtAIGate.Turnaround.TechicalService == null)
                                        {
                                            // A technical delay is the only trigger; the delay is
                                            // read from the aircraft rather than the turnaround,
                                            // and the request repeats each cycle while the slot is
                                            // empty.
                                            SendTechnicalServiceToGate(spotAtAIGate.AssignedSimObject);
                                        }
                                        else if (spotAtAIGate.Turnaround.TechicalService != null && !spotAtAIGate.Turnaround.TechicalServiceDone && !spotAtAIGate.Turnaround.TechicalServiceInProgress && spotAtAIGate.Turnaround.TechicalService.AISimObject.CurrentLocation.distance(spotAtAIGate.Turnaround.TechicalService.FinalPosition) < QUAVELIN_ParkingSpot.Metre * 2f)
                                        {
                                            spotAtAIGate.Turnaround.TechicalService.StartService();
                                        }
                                        else if (spotAtAIGate.Turnaround.TechicalService != null && spotAtAIGate.Turnaround.TechicalServiceDone)
                                        {
                                            spotAtAIGate.Turnaround.TechicalService.SetInactiveDuty();
                                            spotAtAIGate.Turnaround.TechicalService = null;
                                        }
                                        //Assign Pilot
                                        if ((spotAtAIGate.AssignedSimObject as QUAVELIN_AIAirplane).Pilot == null)
                                        {
                                            // A pilot is created once per airplane, with a title
                                            // drawn from the shared Random, and is registered in
                                            // AIHumans; it is only spawned later, when the
                                            // pre-flight walkaround is required.
                                            QUAVELIN_AIHuman_Pilot pilot = new QUAVELIN_AIHuman_Pilot(spotAtAIGate.AssignedSimObject as QUAVELIN_AIAirplane, TrafficManager.SimConnect)
                                            {
                                                Title = MSFSFltsimTitleBuilder.GetTitle(HUMAN_TYPE.PILOT_COMERCIAL, "Summer", managedAirport.ID, rnd)
                                            };
                                            (spotAtAIGate.AssignedSimObject as QUAVELIN_AIAirplane).Pilot = pilot;
                                            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Threading.ThreadStart(() =>
                                            {
                                                TrafficManager.AIHumans.Add(pilot);
                                            }));
                                        }
                                        else if (spotAtAIGate.Turnaround.RequiresPreflightWalksaround(timeAtGate) && !(spotAtAIGate.AssignedSimObject as QUAVELIN_AIAirplane).Pilot.Spawned)
                                        {
                                            (spotAtAIGate.AssignedSimObject as QUAVELIN_AIAirplane).Pilot.SpawnPilot(spotAtAIGate.Turnaround);
                                        }
                                        

                                        //Boarding
                                        if (!spotAtAIGate.Turnaround.AwaitingBoarding)
                                        {
                                            // Passengers count as boarded at once when fewer than
                                            // 5 minutes remain and boarding is not in progress.
                                            // That needs the remaining time to be below the
                                            // boarding duration for the next leg's passengers, or
                                            // the airport to have no buses. If the duration is 12,
                                            // at 4 minutes left everyone is boarded.
                                            if ((timeAtGate < QUAVELIN_AIGroundVehicle_Bus.CalcuateDeBoardingTimeInMinutes(spotAtAIGate.AssignedSimObject.NextLeg.Passengers)) || spotAtAIGate.AssignedSimObject.ManagedAirport.CountBusVehicles == 0)
                                            {
                                                if (timeAtGate < 5 && !spotAtAIGate.Turnaround.BoardingInProgress)
                                                {
                                                    spotAtAIGate.Turnaround.TotalPaxBoarded = spotAtAIGate.AssignedSimObject.NextLeg.Passengers;
                                                }
                                            }
                                        }
                                        // Boarding buses reuse the FrontBus and BackBus slots, so
                                        // they are only requested when at least one side is empty.
                                        bool boardingBusSent = false;
                                        if (spotAtAIGate.Turnaround.FrontBus == null || spotAtAIGate.Turnaround.BackBus == null)
                                        {
                                            // RequiresNewBoardingBus is combined with
                                            // IsBusDeBoarding, the same mode test the deboarding
                                            // steps use.
                                            if (spotAtAIGate.Turnaround.RequiresNewBoardingBus && spotAtAIGate.Turnaround.IsBusDeBoarding())
                                            {
                                                if (!spotAtAIGate.Turnaround.RequiresFrontStairs() || spotAtAIGate.Turnaround.FirstFrontStairs != null)
                                                {
                                                    // Boarding buses go out only while timeAtGate is
                                                    // below that duration plus 10. A duration of 12
                                                    // allows buses once fewer than 22 minutes remain.
                                                    // When front stairs are required, they must be
                                                    // assigned first.
                                                    if (!spotAtAIGate.Turnaround.BoardingDone && timeAtGate < QUAVELIN_AIGroundVehicle_Bus.CalcuateDeBoardingTimeInMinutes(spotAtAIGate.AssignedSimObject.NextLeg.Passengers)+10)
                                                    {
                                                        if (spotAtAIGate.Turnaround.FrontBus == null)
                                                            SendBusToGate(spotAtAIGate.AssignedSimObject, true, false, true);
                                                        if (spotAtAIGate.Turnaround.BackBus == null)
                                                            SendBusToGate(spotAtAIGate.AssignedSimObject, true);
                                                        // As with deboarding, the flag is set even when no
                                                        // bus was found, so AwaitingBoarding is not set on
                                                        // this cycle.
                                                        boardingBusSent = true;
                                                    }
                                                }
                                            }
                                        }

                                        // If no boarding bus went out, a stand without jetway sets
                                        // AwaitingBoarding once the remaining time drops below the
                                        // boarding duration.
                                        if (!boardingBusSent && (spotAtAIGate.Turnaround.FrontBus == null || spotAtAIGate.Turnaround.BackBus == null))
                                        {
                                            // AwaitingBoarding is possible when boarding is not by
                                            // bus, front stairs are not required, or front stairs
                                            // are assigned.
                                            if (!spotAtAIGate.Turnaround.IsBusDeBoarding() || !spotAtAIGate.Turnaround.RequiresFrontStairs() || spotAtAIGate.Turnaround.FirstFrontStairs != null)
                                            {
                                                // This test uses the boarding duration without the
                                                // extra 10 minutes the bus branch allows. With a
                                                // duration of 12 and 15 minutes left, buses may go
                                                // out, but AwaitingBoarding is not set yet.
                                                if ((timeAtGate < QUAVELIN_AIGroundVehicle_Bus.CalcuateDeBoardingTimeInMinutes(spotAtAIGate.AssignedSimObject.NextLeg.Passengers)) && !spotAtAIGate.HasJetway)
                                                {
                                                    spotAtAIGate.Turnaround.AwaitingBoarding = true;
                                                }
                                            }
                                        }

                                        // Boarding start is gated only by ActiveAtGate and the
                                        // two-Metre distance, with no DeboardingDone or
                                        // BoardingDone check.
                                        if (spotAtAIGate.Turnaround.FrontBus != null && !spotAtAIGate.Turnaround.FrontBus.ActiveAtGate && spotAtAIGate.Turnaround.FrontBus.AISimObject.CurrentLocation.distance(spotAtAIGate.Turnaround.FrontBus.FinalPosition) < QUAVELIN_ParkingSpot.Metre * 2f)
                                        {
                                            spotAtAIGate.Turnaround.FrontBus.StartBoarding();
                                        }

                                        if (spotAtAIGate.Turnaround.BackBus != null && !spotAtAIGate.Turnaround.BackBus.ActiveAtGate && spotAtAIGate.Turnaround.BackBus.AISimObject.CurrentLocation.distance(spotAtAIGate.Turnaround.BackBus.FinalPosition) < QUAVELIN_ParkingSpot.Metre * 2f)
                                        {
                                            spotAtAIGate.Turnaround.BackBus.StartBoarding();
                                        }
                                        // At a jetway stand, all next-leg passengers board at once
                                        // in the last 5 minutes, but not while catering or
                                        // refueling is in progress.
                                        if (spotAtAIGate.HasJetway && !spotAtAIGate.Turnaround.BoardingDone && timeAtGate < 5 && !spotAtAIGate.Turnaround.CateringInProgress && !spotAtAIGate.Turnaround.RefuelingInProgress)
                                        {
                                            // With 4 minutes left and neither catering nor
                                            // refueling in progress, all of NextLeg.Passengers
                                            // count as boarded in one step.
                                            spotAtAIGate.Turnaround.TotalPaxBoarded = spotAtAIGate.AssignedSimObject.NextLeg.Passengers;
                                        }
                                    }
                                    // Pushback phase: entered when boarding is done or the
                                    // aircraft is in any of the four pushback states. Stairs and
                                    // loaders are undocked while InPosition and released only once
                                    // AIRCRAFT_PUSHBACK is reached, so they stay at the aircraft
                                    // until the push begins.
                                    if (spotAtAIGate.Turnaround.BoardingDone || spotAtAIGate.AssignedSimObject.AISimObject.AI_TRAFFIC_STATE == GaltaRa.Connector.AITraffic.AI_TRAFFIC_STATE.AWAITING_PUSHBACK_REQUEST || spotAtAIGate.AssignedSimObject.AISimObject.AI_TRAFFIC_STATE == GaltaRa.Connector.AITraffic.AI_TRAFFIC_STATE.AWAITING_PUSHBACK_TUG || spotAtAIGate.AssignedSimObject.AISimObject.AI_TRAFFIC_STATE == GaltaRa.Connector.AITraffic.AI_TRAFFIC_STATE.AWAITING_PUSHBACK || spotAtAIGate.AssignedSimObject.AISimObject.AI_TRAFFIC_STATE == GaltaRa.Connector.AITraffic.AI_TRAFFIC_STATE.AIRCRAFT_PUSHBACK)
                                    {
                                        // Undocking is requested on each cycle of this phase for
                                        // as long as the stairs report InPosition.
                                        if (spotAtAIGate.Turnaround.FirstFrontStairs != null && spotAtAIGate.Turnaround.FirstFrontStairs.InPosition)
                                        {
                                            spotAtAIGate.Turnaround.FirstFrontStairs.UndockFirstFrontStairs(spotAtAIGate);
                                        }
                                        if (spotAtAIGate.Turnaround.BackStairs != null && spotAtAIGate.Turnaround.BackStairs.InPosition)
                                        {
                                            spotAtAIGate.Turnaround.BackStairs.UndockBackStairs(spotAtAIGate);
                                        }
                                        if (spotAtAIGate.Turnaround.FirstFrontStairs != null && spotAtAIGate.AssignedSimObject.AISimObject.AI_TRAFFIC_STATE == GaltaRa.Connector.AITraffic.AI_TRAFFIC_STATE.AIRCRAFT_PUSHBACK)
                                        {
                                            // Release waits for AIRCRAFT_PUSHBACK; until then the
                                            // stairs stay attached to the turnaround even though
                                            // undocked.
                                            spotAtAIGate.Turnaround.FirstFrontStairs.SetInactiveDuty();
                                            spotAtAIGate.Turnaround.FirstFrontStairs = null;
                                        }
                                        if (spotAtAIGate.Turnaround.BackStairs != null && spotAtAIGate.AssignedSimObject.AISimObject.AI_TRAFFIC_STATE == GaltaRa.Connector.AITraffic.AI_TRAFFIC_STATE.AIRCRAFT_PUSHBACK)
                                        {
                                            spotAtAIGate.Turnaround.BackStairs.SetInactiveDuty();
                                            spotAtAIGate.Turnaround.BackStairs = null;
                                        }
                                        // Loaders undock the same way and stay attached until the
                                        // push begins.
                                        if (spotAtAIGate.Turnaround.FrontCargo != null && spotAtAIGate.Turnaround.FrontCargo.InPosition)
                                        {
                                            spotAtAIGate.Turnaround.FrontCargo.UndockFrontCargoLoader(spotAtAIGate);
                                        }
                                        if (spotAtAIGate.Turnaround.BackCargo != null && spotAtAIGate.Turnaround.BackCargo.InPosition)
                                        {
                                            spotAtAIGate.Turnaround.BackCargo.UndockBackCargoLoader(spotAtAIGate);
                                        }
                                        if (spotAtAIGate.Turnaround.FrontCargo != null && spotAtAIGate.AssignedSimObject.AISimObject.AI_TRAFFIC_STATE == GaltaRa.Connector.AITraffic.AI_TRAFFIC_STATE.AIRCRAFT_PUSHBACK)
                                        {
                                            spotAtAIGate.Turnaround.FrontCargo.SetInactiveDuty();
                                            spotAtAIGate.Turnaround.FrontCargo = null;
                                        }
                                        if (spotAtAIGate.Turnaround.BackCargo != null && spotAtAIGate.AssignedSimObject.AISimObject.AI_TRAFFIC_STATE == GaltaRa.Connector.AITraffic.AI_TRAFFIC_STATE.AIRCRAFT_PUSHBACK)
                                        {
                                            spotAtAIGate.Turnaround.BackCargo.SetInactiveDuty();
                                            spotAtAIGate.Turnaround.BackCargo = null;
                                        }
                                        // Before the push starts, the ramp agent moves with the
                                        // aircraft; during AIRCRAFT_PUSHBACK it walks back to the
                                        // car.
                                        if (spotAtAIGate.Turnaround.RampAgent_Human != null && spotAtAIGate.AssignedSimObject.AISimObject.AI_TRAFFIC_STATE != GaltaRa.Connector.AITraffic.AI_TRAFFIC_STATE.AIRCRAFT_PUSHBACK)
                                        {
                                            // The agent is sent to the same stand-relative point
                                            // on every cycle before the push.
                                            MoveRampAgentDuringPushback(spotAtAIGate);
                                        }
                                        else if (spotAtAIGate.Turnaround.RampAgent_Human != null && spotAtAIGate.AssignedSimObject.AISimObject.AI_TRAFFIC_STATE == GaltaRa.Connector.AITraffic.AI_TRAFFIC_STATE.AIRCRAFT_PUSHBACK)
                                        {
                                            // ReturnRampAgentToCar clears RampAgent_Human, so this
                                            // recall happens only once.
                                            ReturnRampAgentToCar(spotAtAIGate);
                                        }
                                        // Wing walkers are only assigned while a ramp agent
                                        // vehicle is still attached to the turnaround. If it was
                                        // already released after deboarding, no wing walkers
                                        // appear.
                                        if (spotAtAIGate.Turnaround.RightWingWalker == null || spotAtAIGate.Turnaround.LeftWingWalker == null)
                                        {
                                            if (spotAtAIGate.Turnaround.RampAgent_Vehicle != null)
                                            {
                                                // AssignWingWalkers returns without change if the
                                                // ramp worker car is missing, has fewer than two
                                                // workers, or the push has already started.
                                                AssignWingWalkers(spotAtAIGate);
                                            }
                                        }
                                        // Wing walkers move with the aircraft until the push, then
                                        // go back to their vehicle through ReturnRampWorkersToCar.
                                        if (spotAtAIGate.Turnaround.RightWingWalker != null || spotAtAIGate.Turnaround.LeftWingWalker != null)
                                        {
                                            if (spotAtAIGate.AssignedSimObject.AISimObject.AI_TRAFFIC_STATE != GaltaRa.Connector.AITraffic.AI_TRAFFIC_STATE.AIRCRAFT_PUSHBACK)
                                            {
                                                MoveWingWalkersDuringPushback(spotAtAIGate);
                                            }
                                            else if (spotAtAIGate.AssignedSimObject.AISimObject.AI_TRAFFIC_STATE == GaltaRa.Connector.AITraffic.AI_TRAFFIC_STATE.AIRCRAFT_PUSHBACK)
                                            {
                                                // ReturnRampWorkersToCar clears both wing walker
                                                // slots, so this branch is not entered again.
                                                ReturnRampWorkersToCar(spotAtAIGate);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Spot errors are printed to the console only, not to
                                    // TrafficControllerLogger.
                                    Console.WriteLine(ex.Message);
                                    Console.WriteLine(ex.StackTrace);
                                }
                            }

                            #endregion
                            #region Remove Vehicles from Parking Spots without Aircraft
                            // A stand whose aircraft has left but still holds a turnaround gets
                            // every attached vehicle undocked or lowered and taken off duty. The
                            // progress flags are reset and the turnaround is dropped, so the next
                            // aircraft at this stand gets a fresh one.
                            foreach (QUAVELIN_ParkingSpot parkingSpot in managedAirport.ParkingSpots.Where(n => n is QUAVELIN_ParkingSpot && (n as QUAVELIN_ParkingSpot).AssignedSimObject == null && (n as QUAVELIN_ParkingSpot).Turnaround != null).ToList())
                            {
                                // Stairs and loaders are undocked first, then set to SLEEP, taken
                                // off duty, and their slot cleared.
                                if (parkingSpot.Turnaround.FirstFrontStairs != null)
                                {
                                    parkingSpot.Turnaround.FirstFrontStairs.UndockFirstFrontStairs(parkingSpot);
                                    // A SLEEP vehicle that still has a simulator object is also
                                    // sent to inactive duty again by the cleanup near the top of
                                    // each later cycle.
                                    parkingSpot.Turnaround.FirstFrontStairs.Operateion_State = VEHICLE_OPERTAION_STATE.SLEEP;
                                    parkingSpot.Turnaround.FirstFrontStairs.SetInactiveDuty();
                                    parkingSpot.Turnaround.FirstFrontStairs = null;
                                }
                                if (parkingSpot.Turnaround.BackStairs != null)
                                {
                                    parkingSpot.Turnaround.BackStairs.UndockBackStairs(parkingSpot);
                                    parkingSpot.Turnaround.BackStairs.Operateion_State = VEHICLE_OPERTAION_STATE.SLEEP;
                                    parkingSpot.Turnaround.BackStairs.SetInactiveDuty();
                                    parkingSpot.Turnaround.BackStairs = null;
                                }
                                if (parkingSpot.Turnaround.FrontCargo != null)
                                {
                                    parkingSpot.Turnaround.FrontCargo.UndockFrontCargoLoader(parkingSpot);
                                    parkingSpot.Turnaround.FrontCargo.Operateion_State = VEHICLE_OPERTAION_STATE.SLEEP;
                                    parkingSpot.Turnaround.FrontCargo.SetInactiveDuty();
                                    parkingSpot.Turnaround.FrontCargo = null;
                                }
                                if (parkingSpot.Turnaround.BackCargo != null)
                                {
                                    parkingSpot.Turnaround.BackCargo.UndockBackCargoLoader(parkingSpot);
                                    parkingSpot.Turnaround.BackCargo.Operateion_State = VEHICLE_OPERTAION_STATE.SLEEP;
                                    parkingSpot.Turnaround.BackCargo.SetInactiveDuty();
                                    parkingSpot.Turnaround.BackCargo = null;
                                }
                                // Buses have nothing to undock; they go straight to SLEEP and
                                // inactive duty.
                                if (parkingSpot.Turnaround.FrontBus != null)
                                {
                                    parkingSpot.Turnaround.FrontBus.Operateion_State = VEHICLE_OPERTAION_STATE.SLEEP;
                                    parkingSpot.Turnaround.FrontBus.SetInactiveDuty();
                                    parkingSpot.Turnaround.FrontBus = null;
                                }
                                if (parkingSpot.Turnaround.BackBus != null)
                                {
                                    parkingSpot.Turnaround.BackBus.Operateion_State = VEHICLE_OPERTAION_STATE.SLEEP;
                                    parkingSpot.Turnaround.BackBus.SetInactiveDuty();
                                    parkingSpot.Turnaround.BackBus = null;
                                }
                                // Catering trucks lower their container before leaving duty;
                                // unlike stairs, loaders and buses, they are not set to SLEEP
                                // first.
                                if (parkingSpot.Turnaround.FrontCatering != null)
                                {
                                    parkingSpot.Turnaround.FrontCatering.LowerContainer();
                                    parkingSpot.Turnaround.FrontCatering.SetInactiveDuty();
                                    parkingSpot.Turnaround.FrontCatering = null;
                                }
                                if (parkingSpot.Turnaround.BackCatering != null)
                                {
                                    parkingSpot.Turnaround.BackCatering.LowerContainer();
                                    parkingSpot.Turnaround.BackCatering.SetInactiveDuty();
                                    parkingSpot.Turnaround.BackCatering = null;
                                }
                                // The fuel truck is only taken off duty; no SLEEP state is set.
                                if (parkingSpot.Turnaround.Fuerltruck != null)
                                {
                                    parkingSpot.Turnaround.Fuerltruck.SetInactiveDuty();
                                    parkingSpot.Turnaround.Fuerltruck = null;
                                }
                                // Ramp agent and workers are only walked back here; their
                                // turnaround references go away when the turnaround itself is
                                // dropped below.
                                if (parkingSpot.Turnaround.RampAgent_Human != null)
                                {
                                    ReturnRampAgentToCar(parkingSpot);
                                }
                                // Workers are recalled only when some are out; the ramp worker car
                                // itself is not released here.
                                if (parkingSpot.Turnaround.RampWorker_Vehicle != null)
                                {
                                    if (parkingSpot.Turnaround.RampWorker_Vehicle.RampWorkers.Where(n => n.Spawned).Count() > 0)
                                    {
                                        ReturnRampWorkersToCar(parkingSpot);
                                    }
                                }
                                // The progress flags are reset on the turnaround object just
                                // before it is dropped.
                                parkingSpot.Turnaround.CleaningDone = false;
                                parkingSpot.Turnaround.CleaningInProgress = false;
                                parkingSpot.Turnaround.TechicalServiceDone = false;
                                parkingSpot.Turnaround.TechicalServiceInProgress = false;
                                parkingSpot.Turnaround.DeboardingInProgress = false;
                                parkingSpot.Turnaround.BoardingInProgress = false;
                                parkingSpot.Turnaround.RefuelingDone = false;
                                parkingSpot.Turnaround.RefuelingInProgress = false;
                                // With Turnaround null the spot no longer matches this cleanup's
                                // filter, so each vacated stand is cleaned once.
                                parkingSpot.Turnaround = null;

                            }
                            #endregion
                        }
                        catch (Exception)
                        {
                        }
                    }
                    catch (Exception ex)
                    {
                        // An airport-level error is printed, and the loop moves on to the next
                        // airport.
                        Console.WriteLine(ex.Message);
                        Console.WriteLine(ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception outside the per-airport handlers, such as one in the out-of-grid
                // removal, ends the rest of the cycle and is logged here.
                TrafficControllerLogger.logStackTrace(ex.Message);
                TrafficControllerLogger.logStackTrace(ex.StackTrace);
            }
            //Ground operations cycle finished
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
            {
                // Reached after all handlers, so a failed cycle still clears the flag and lets the
                // next cycle start. The Render-priority Invoke blocks until the flag is cleared.
                manageGroundOpsInProgress = false;
            }));

        }

        /// <summary>
        /// Frees the stands whose aircraft has gone, or has been pushed back and moves on, and gives
        /// each aircraft arriving at the airport or parked there the stand the simulator assigned
        /// it: the airport's stand of that name, if the aircraft is within AirportReach of it. The
        /// aircraft's ground operations are then those of this airport.
        /// </summary>
        internal static void AssignParkingSpots(QUAVELIN_Airport airport, List<QUAVELIN_AISimObject_Aviation> aircraft)
        {
            // The first pass walks only this airport's occupied stands and decides whether each
            // aircraft keeps its stand.
            foreach (QUAVELIN_ParkingSpot spot in airport.ParkingSpots.OfType<QUAVELIN_ParkingSpot>().Where(n => n.AssignedSimObject != null))
            {
                QUAVELIN_AISimObject_Aviation ac = spot.AssignedSimObject;
                // PushedBack is latched on the turnaround the first time the aircraft is seen in
                // AIRCRAFT_PUSHBACK.
                if (ac.AISimObject != null && spot.Turnaround != null && ac.AISimObject.AI_TRAFFIC_STATE == AI_TRAFFIC_STATE.AIRCRAFT_PUSHBACK)
                {
                    spot.Turnaround.PushedBack = true;
                }
                // A stand is freed when the aircraft has no simulator object, is missing from the
                // list, or was pushed back and has left all four pushback states. After PushedBack
                // is latched, any later non-pushback state frees the stand.
                if (ac.AISimObject == null || !aircraft.Contains(ac) || (spot.Turnaround != null && spot.Turnaround.PushedBack && !isPushingBack(ac)))
                {
                    // Only the aircraft link is cleared; the turnaround stays on the spot, which
                    // is how the empty-stand cleanup in ManageGroundOperations finds it.
                    spot.AssignedSimObject = null;
                    if (ac is QUAVELIN_AIAirplane)
                    {
                        (ac as QUAVELIN_AIAirplane).AssingedParking = null;
                    }
                }
            }
            // The second pass considers only airplanes with a simulator object and a non-empty
            // parking string assigned by the simulator.
            foreach (QUAVELIN_AIAirplane ac in aircraft.OfType<QUAVELIN_AIAirplane>().Where(n => n.AISimObject != null && !string.IsNullOrEmpty(n.AISimObject.AI_TRAFFIC_ASSIGNED_PARKING)))
            {
                // An airplane is skipped unless it is awaiting the taxi-to-gate request or parked,
                // and also when it already holds a stand at this airport.
                if ((ac.AISimObject.AI_TRAFFIC_STATE != AI_TRAFFIC_STATE.AWAITING_TAXI_TO_GATE_REQUEST && !isParked(ac))
                    || airport.ParkingSpots.OfType<QUAVELIN_ParkingSpot>().Any(n => n.AssignedSimObject == ac))
                {
                    continue;
                }
                QUAVELIN_ParkingSpot spot;
                try
                {
                    // The simulator's parking string is resolved to this airport's stand; a throw
                    // means no match, and the airplane is skipped.
                    spot = airport.GetParkingForSimConnectParkingString(ac.AISimObject.AI_TRAFFIC_ASSIGNED_PARKING);
                }
                catch (Exception)
                {
                    // The simulator's stand is not in the airport's scenery.
                    continue;
                }
                // Example: the named stand is free and 1.2 NM from the aircraft, under the
                // AirportReach of 5, so it is taken; at 12 NM the aircraft is left unassigned on
                // this call.
                if (spot != null && spot.AssignedSimObject == null && spot.Location.distance(ac.AISimObject.CurrentLocation) < AirportReach)
                {
                    // All three links are set together; ManagedAirport is what the cycle reads to
                    // count buses and to find ready catering vehicles for this aircraft.
                    spot.AssignedSimObject = ac;
                    ac.AssingedParking = spot;
                    ac.ManagedAirport = airport;
                }
            }
        }

        /// <summary>
        /// On its stand: MSFS reports ENGINE_SHUTDOWN or AWAITING_START_REQUEST, Prepar3D SHUTDOWN
        /// or SLEEP.
        /// </summary>
        private static bool isParked(QUAVELIN_AISimObject_Aviation ac)
        {
            // The live state is read from the simulator object; ac.AISimObject is dereferenced
            // without a null check.
            AI_TRAFFIC_STATE state = ac.AISimObject.AI_TRAFFIC_STATE;
            return state == AI_TRAFFIC_STATE.ENGINE_SHUTDOWN || state == AI_TRAFFIC_STATE.AWAITING_START_REQUEST || state == AI_TRAFFIC_STATE.SHUTDOWN || state == AI_TRAFFIC_STATE.SLEEP;
        }

        /// <summary>
        /// All four pushback states count, so AssignParkingSpots keeps the stand through the whole
        /// push and frees it only after the aircraft leaves them.
        /// </summary>
        private static bool isPushingBack(QUAVELIN_AISimObject_Aviation ac)
        {
            AI_TRAFFIC_STATE state = ac.AISimObject.AI_TRAFFIC_STATE;
            return state == AI_TRAFFIC_STATE.AWAITING_PUSHBACK_REQUEST || state == AI_TRAFFIC_STATE.AWAITING_PUSHBACK_TUG || state == AI_TRAFFIC_STATE.AWAITING_PUSHBACK || state == AI_TRAFFIC_STATE.AIRCRAFT_PUSHBACK;
        }

        #region Vehicles to the stands

        /// <summary>
        /// The cast uses as, so an argument that is not a QUAVELIN_AIAirplane yields null and the
        /// property access throws; every Send… helper gets its stand this way.
        /// </summary>
        private static QUAVELIN_ParkingSpot parkingSpotOf(QUAVELIN_AISimObject_Aviation ac)
        {
            return (ac as QUAVELIN_AIAirplane).AssingedParking;
        }

        /// <summary>
        /// Sends the nearest vehicle of the kind that is ready for orders to the position at the
        /// stand; null when none is ready.
        /// </summary>
        private static T sendVehicle<T>(QUAVELIN_ParkingSpot spot, GeoPoint position) where T : QUAVELIN_AIGroundVehicle
        {
            // Candidates are the airport's vehicles of type T that report ReadyForOrders, sorted
            // by distance to the target. With ready loaders 0.05 and 0.02 away, the one at 0.02 is
            // chosen.
            T vehicle = spot.Airport.Vehicles.OfType<T>().Where(n => n.ReadyForOrders).OrderBy(n => n.AISimObject.CurrentLocation.distance(position)).FirstOrDefault();
            if (vehicle != null)
            {
                vehicle.SendTo(spot, position);
            }
            // A null result is returned as is; callers store it straight into their turnaround
            // slot, which leaves the slot empty for a retry on a later cycle.
            return vehicle;
        }

        /// <summary>
        /// Sends the vehicle to the stand's vehicle parking place and holds it, or, with no free
        /// place, to the fallback position.
        /// </summary>
        private static T sendVehicle<T>(QUAVELIN_ParkingSpot spot, QUAVELIN_ParkingSpot place, GeoPoint fallback) where T : QUAVELIN_AIGroundVehicle
        {
            // A place counts as free only if it exists and holds no vehicle.
            bool free = place != null && place.Vehicle == null;
            // If the inner-right place is taken by another vehicle, the agent is sent to
            // RightFrontInner and no place is reserved.
            T vehicle = sendVehicle<T>(spot, free ? place.Location : fallback);
            if (vehicle != null && free)
            {
                // The reservation is two-way, matching what the spawner does when it places a ramp
                // vehicle directly at a stand.
                vehicle.CurrentVehicleSpotAtGate = place;
                place.Vehicle = vehicle;
            }
            return vehicle;
        }

        /// <summary>
        /// The front or the rearmost cargo door of the aircraft is on its left.
        /// </summary>
        private static bool isCargoDoorLeft(QUAVELIN_AISimObject_Aviation ac, bool front)
        {
            // Without model data the door counts as right, which selects the right stand-by
            // position and a RIGHT_ door value.
            if (ac.SimObjectInfo == null)
            {
                return false;
            }
            // For the front door only points with positive OffsetZ are kept, for the back door all
            // type 1 points; sorting is ascending by OffsetZ.
            var doors = ac.SimObjectInfo.InteractionPoints.Where(n => n.Type == 1 && (!front || n.OffsetZ > 0)).OrderBy(n => n.OffsetZ);
            // Front takes the largest OffsetZ, back the smallest. Points at OffsetZ 8 (OffsetX
            // −1.5) and −10 (OffsetX 1.5) give a left front door and a right back door.
            var door = front ? doors.LastOrDefault() : doors.FirstOrDefault();
            // A missing door also counts as right.
            return door != null && door.OffsetX < 0;
        }

        /// <summary>
        /// The follow-me car waits where the stand's parking path leaves the taxiway.
        /// </summary>
        internal static void SendFollowMeCarToGate(QUAVELIN_AISimObject_Aviation ac)
        {
            QUAVELIN_ParkingSpot spot = parkingSpotOf(ac);
            // Without an EntryPoint the car waits at GetPosition(−1.5, 0): no lateral offset, and
            // negative along the axis, as the back bus's −0.4 is.
            spot.Turnaround.FollowMe = sendVehicle<QUAVELIN_AIGroundVehicle_FollowMe>(spot, spot.EntryPoint != null ? spot.EntryPoint.Location : spot.GetPosition(-1.5, 0));
        }

        /// <summary>
        /// The aircraft is near: the follow-me car leads it in, to the front of the stand.
        /// </summary>
        internal static void StartFollowMeCarAtSpot(QUAVELIN_ParkingSpot spot)
        {
            // The lead point is offset from the stand location along the stand heading by 1.3
            // times the radius; a radius of 20 gives an offset of 26.
            GeoPoint lead = QUAVELIN_ParkingSpot.Offset(spot.Location, spot.Heading, spot.Radius * 1.3, 0);
            // SendTo is issued only when the car's target is more than one Metre unit from the
            // lead point, so repeated cycles do not resend the car.
            if (spot.Turnaround.FollowMe.FinalPosition.distance(lead) > QUAVELIN_ParkingSpot.Metre)
            {
                spot.Turnaround.FollowMe.SendTo(spot, lead);
            }
        }

        internal static void SendRampAgentToGate(QUAVELIN_AISimObject_Aviation ac)
        {
            QUAVELIN_ParkingSpot spot = parkingSpotOf(ac);
            // The agent's car goes to the inner-right vehicle place if it is free, otherwise to
            // RightFrontInner.
            spot.Turnaround.RampAgent_Vehicle = sendVehicle<QUAVELIN_AIGroundVehicle_RampAgent>(spot, spot.VehicleParkingSpot_InnerRight, spot.RightFrontInner);
        }

        internal static void SendRampWorkerToGate(QUAVELIN_AISimObject_Aviation ac)
        {
            QUAVELIN_ParkingSpot spot = parkingSpotOf(ac);
            // The worker car uses the outer-right place, with RightFrontOuter as the fallback.
            spot.Turnaround.RampWorker_Vehicle = sendVehicle<QUAVELIN_AIGroundVehicle_RampWorker>(spot, spot.VehicleParkingSpot_OuterRight, spot.RightFrontOuter);
        }

        internal static void ReturnRampAgentToCar(QUAVELIN_ParkingSpot spot)
        {
            // RampAgent_Human must be set; it is cleared after the walk-back starts, so a second
            // call on the same turnaround would throw.
            spot.Turnaround.RampAgent_Human.ReturnToCar();
            spot.Turnaround.RampAgent_Human = null;
        }

        /// <summary>
        /// The workers of the stand's ramp worker car and the wing walkers go back to their cars.
        /// </summary>
        internal static void ReturnRampWorkersToCar(QUAVELIN_ParkingSpot spot)
        {
            // The wing walkers are taken from the car's RampWorkers by AssignWingWalkers, so the
            // list may hold the same human twice as well as null slots.
            List<QUAVELIN_AIHuman_RampWorker> workers = new List<QUAVELIN_AIHuman_RampWorker> { spot.Turnaround.RightWingWalker, spot.Turnaround.LeftWingWalker };
            if (spot.Turnaround.RampWorker_Vehicle != null)
            {
                workers.AddRange(spot.Turnaround.RampWorker_Vehicle.RampWorkers);
            }
            // Only spawned workers are told to return.
            foreach (QUAVELIN_AIHuman_RampWorker worker in workers.Where(n => n != null && n.Spawned))
            {
                worker.ReturnToCar();
            }
            // The wing walker slots are cleared, but RampWorker_Vehicle stays on the turnaround.
            spot.Turnaround.RightWingWalker = null;
            spot.Turnaround.LeftWingWalker = null;
        }

        internal static void SendFirstFrontStairsToGate(QUAVELIN_AISimObject_Aviation ac)
        {
            QUAVELIN_ParkingSpot spot = parkingSpotOf(ac);
            // The first front stairs target GetInitialFirstFrontStairsPosition, the same point
            // used when stairs are spawned straight at a stand.
            spot.Turnaround.FirstFrontStairs = sendVehicle<QUAVELIN_AIGroundVehicle_Stairs>(spot, spot.GetInitialFirstFrontStairsPosition());
        }

        internal static void SendBackStairsToGate(QUAVELIN_AISimObject_Aviation ac)
        {
            QUAVELIN_ParkingSpot spot = parkingSpotOf(ac);
            spot.Turnaround.BackStairs = sendVehicle<QUAVELIN_AIGroundVehicle_Stairs>(spot, spot.GetInitialBackStairsPosition());
        }

        /// <summary>
        /// A loader waits beside the front cargo door, on the door's side.
        /// </summary>
        internal static void SendFrontCargoToGate(QUAVELIN_AISimObject_Aviation ac)
        {
            QUAVELIN_ParkingSpot spot = parkingSpotOf(ac);
            // The door side is decided from the aircraft's model data before the loader is chosen,
            // and the stand-by position follows that side.
            bool left = isCargoDoorLeft(ac, true);
            spot.Turnaround.FrontCargo = sendVehicle<QUAVELIN_AIGroundVehicle_BaggageLoader>(spot, left ? spot.StandByFrontLeftCargoPosition : spot.StandByFrontRightCargoPosition);
            if (spot.Turnaround.FrontCargo != null)
            {
                // cargoDoorPosition is written only when a loader was found, and it matches the
                // side of the chosen stand-by position.
                spot.Turnaround.FrontCargo.cargoDoorPosition = left ? CargoDoorPosition.LEFT_FRONT : CargoDoorPosition.RIGHT_FRONT;
            }
        }

        internal static void SendBackCargoToGate(QUAVELIN_AISimObject_Aviation ac)
        {
            QUAVELIN_ParkingSpot spot = parkingSpotOf(ac);
            bool left = isCargoDoorLeft(ac, false);
            spot.Turnaround.BackCargo = sendVehicle<QUAVELIN_AIGroundVehicle_BaggageLoader>(spot, left ? spot.StandByBackLeftCargoPosition : spot.StandByBackRightCargoPosition);
            if (spot.Turnaround.BackCargo != null)
            {
                spot.Turnaround.BackCargo.cargoDoorPosition = left ? CargoDoorPosition.LEFT_BACK : CargoDoorPosition.RIGHT_BACK;
            }
        }

        /// <summary>
        /// A bus to the front or back door, beside the aircraft on the given side.
        /// </summary>
        internal static void SendBusToGate(QUAVELIN_AISimObject_Aviation ac, bool leftSide, bool rightSide = false, bool front = false)
        {
            QUAVELIN_ParkingSpot spot = parkingSpotOf(ac);
            // SendBusToGate(ac, true, false, true) gives GetPosition(0.3, 0.6 × (0 − 1)) =
            // GetPosition(0.3, −0.6), and the two-argument form gives GetPosition(−0.4, −0.6).
            // With both side flags false the lateral offset is 0.
            GeoPoint position = spot.GetPosition(front ? 0.3 : -0.4, 0.6 * ((rightSide ? 1 : 0) - (leftSide ? 1 : 0)));
            QUAVELIN_AIGroundVehicle_Bus bus = sendVehicle<QUAVELIN_AIGroundVehicle_Bus>(spot, position);
            // The result, null or not, replaces the slot for the chosen door.
            if (front)
            {
                spot.Turnaround.FrontBus = bus;
            }
            else
            {
                spot.Turnaround.BackBus = bus;
            }
        }

        internal static void SendCrewBus(QUAVELIN_AISimObject_Aviation ac)
        {
            QUAVELIN_ParkingSpot spot = parkingSpotOf(ac);
            // The crew bus targets GetPosition(0.4, −0.6), forward and on the same side as the
            // passenger buses.
            spot.Turnaround.CrewBus = sendVehicle<QUAVELIN_AIGroundVehicle_CrewBus>(spot, spot.GetPosition(0.4, -0.6));
        }

        internal static void SendCleaningToGate(QUAVELIN_AISimObject_Aviation ac)
        {
            QUAVELIN_ParkingSpot spot = parkingSpotOf(ac);
            // The cleaning vehicle targets GetPosition(−0.5, 0.4), toward the rear on the positive
            // side.
            spot.Turnaround.CleaningCrew = sendVehicle<QUAVELIN_AIGroundVehicle_Cleaning>(spot, spot.GetPosition(-0.5, 0.4));
        }

        /// <summary>
        /// Catering trucks wait on the right, off the front or back service door.
        /// </summary>
        internal static void SendFrontCateringToGate(QUAVELIN_AISimObject_Aviation ac)
        {
            QUAVELIN_ParkingSpot spot = parkingSpotOf(ac);
            // The front catering truck targets GetPosition(0.3, 0.6), the positive-side
            // counterpart of the front bus position.
            spot.Turnaround.FrontCatering = sendVehicle<QUAVELIN_AIGroundVehicle_Catering>(spot, spot.GetPosition(0.3, 0.6));
        }

        internal static void SendBackCateringToGate(QUAVELIN_AISimObject_Aviation ac)
        {
            QUAVELIN_ParkingSpot spot = parkingSpotOf(ac);
            // The back catering truck targets GetPosition(−0.35, 0.6).
            spot.Turnaround.BackCatering = sendVehicle<QUAVELIN_AIGroundVehicle_Catering>(spot, spot.GetPosition(-0.35, 0.6));
        }

        /// <summary>
        /// The fuel truck stands under the right wing.
        /// </summary>
        internal static void SendFuelTruckToGate(QUAVELIN_AISimObject_Aviation ac)
        {
            QUAVELIN_ParkingSpot spot = parkingSpotOf(ac);
            // The fuel truck targets GetPosition(0, 0.45).
            spot.Turnaround.Fuerltruck = sendVehicle<QUAVELIN_AIGroundVehicle_Fuerltruck>(spot, spot.GetPosition(0, 0.45));
        }

        /// <summary>
        /// Once the technicians are done, the aircraft gets none again.
        /// </summary>
        internal static void SendTechnicalServiceToGate(QUAVELIN_AISimObject_Aviation ac)
        {
            QUAVELIN_ParkingSpot spot = parkingSpotOf(ac);
            // The repeated calls from the spot loop fire while the delay reason stays TECHNICAL
            // and the slot is empty; this check keeps them from sending a second vehicle after the
            // first was released.
            if (!spot.Turnaround.TechicalServiceDone)
            {
                spot.Turnaround.TechicalService = sendVehicle<QUAVELIN_AIGroundVehicle_TechnicalService>(spot, spot.GetPosition(0.1, -0.5));
            }
        }

        /// <summary>
        /// The agent stays beside the nose of the aircraft until it is pushed.
        /// </summary>
        internal static void MoveRampAgentDuringPushback(QUAVELIN_ParkingSpot spot)
        {
            // The target is recomputed from the stand on every call, so the agent is sent to the
            // same point each cycle.
            spot.Turnaround.RampAgent_Human.WalkTo(spot.GetPosition(0.6, -0.25));
        }

        /// <summary>
        /// The stand's two ramp workers become wing walkers, but not once the push has begun.
        /// </summary>
        internal static void AssignWingWalkers(QUAVELIN_ParkingSpot spot)
        {
            QUAVELIN_AIGroundVehicle_RampWorker car = spot.Turnaround.RampWorker_Vehicle;
            if (car == null || car.RampWorkers.Count < 2 || spot.AssignedSimObject.AISimObject.AI_TRAFFIC_STATE == AI_TRAFFIC_STATE.AIRCRAFT_PUSHBACK)
            {
                return;
            }
            // Worker 0 becomes the right wing walker and worker 1 the left, and both are placed
            // immediately.
            spot.Turnaround.RightWingWalker = car.RampWorkers[0];
            spot.Turnaround.LeftWingWalker = car.RampWorkers[1];
            MoveWingWalkersDuringPushback(spot);
        }

        /// <summary>
        /// The wing walkers stay at the wing tips.
        /// </summary>
        internal static void MoveWingWalkersDuringPushback(QUAVELIN_ParkingSpot spot)
        {
            if (spot.Turnaround.RightWingWalker != null)
            {
                // SpawnAt is called on every cycle, with the right tip at GetPosition(0, 0.9) and
                // the left at GetPosition(0, −0.9), both relative to the stand.
                spot.Turnaround.RightWingWalker.SpawnAt(spot.GetPosition(0, 0.9));
            }
            if (spot.Turnaround.LeftWingWalker != null)
            {
                spot.Turnaround.LeftWingWalker.SpawnAt(spot.GetPosition(0, -0.9));
            }
        }

        #endregion

    }
}
