/*
 * Keeps the simulator's AI traffic in step with the schedules of the managed traffic packs, as the
 * shared base of concrete injection managers. Each CurrentSimTime change starts at most one
 * background pass of manageTraffic, which walks the crossings of the spawn sectors. For each
 * crossing it injects the registration when the rotation time falls inside the crossing window,
 * merges a placeholder entry with the simulator object that appears for it, and removes duplicates
 * and unowned objects. A new aircraft is spawned in flight when it has a current leg and at its
 * departure airport otherwise; subclasses supply in-flight injection, flightplans and per-type
 * status checks. All changes to TrafficManager.AIAircraft go through its dispatcher, and the pass
 * counter, the below-activity list and the running flag carry state from one pass to the next.
 */
using GaltaRa.TrafficController.Classes.Objects.Aviation;
using GaltaRa.Common.Aviation.Airports;
using GaltaRa.Common.FlightSimulator.Flightplans;
using GaltaRa.Common.Flightplans.ALRAZO;
using GaltaRa.TrafficController.Controller;
using System;
using System.Linq;
using GaltaRa.TrafficController.Classes.TrafficFiles;
using GaltaRa.TrafficController.Classes.Manager.Moduls;
using GaltaRa.Common.Aviation.Aircraft;
using GaltaRa.TrafficController.Classes.Util;
using GaltaRa.TrafficController.Classes;
using GaltaRa.Common;
using System.Windows.Threading;
using System.Windows;
using GaltaRa.Connector.AITraffic;
using GaltaRa.Connector.SimObject;
using GaltaRa.Connector.Interface;
using GaltaRa.Connector.General;
using GaltaRa.TrafficController.Properties;
using GaltaRa.TrafficController.Classes.Objects.Airports;
using GaltaRa.TrafficController.Classes.Cache;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading;
using GaltaRa.Connector;
using GaltaRa.Common.Aviation.Airlines;
using GaltaRa.Common.Aviation.Navigation;
using GaltaRa.Common.Flightplans.Database.Local;
using GaltaRa.Common.Flightplans.ALRAZO.LANVORARoute;
using GaltaRa.Common.Flightplans.ALRAZO.Sectors;

namespace GaltaRa.TrafficController.Classes.Manager.Moduls
{
    /// <summary>
    /// Holds the traffic pass shared by its subclasses. The subclasses supply in-flight injection,
    /// flightplan setup and the airplane and helicopter status checks, while this class decides
    /// when each registration is injected, merged or removed.
    /// </summary>
    internal abstract class Injection_TrafficManager
    {
        /// <summary>
        /// Source of the AI aircraft list, its dispatcher, the sectors, the airport manager and the
        /// controller; every pass reads and writes through it.
        /// </summary>
        protected TrafficManager TrafficManager;
       
        /// <summary>
        /// True from the start of a background pass until it completes, so sim-time ticks that
        /// arrive meanwhile are dropped instead of starting an overlapping pass.
        /// </summary>
        protected bool ManageTrafficrunning = false;
        /// <summary>
        /// Counts finished passes and stops at 10. Lone unowned simulator objects are removed only
        /// once it exceeds 5, and ground operations are unblocked when it reaches 5.
        /// </summary>
        protected int ManageTrafficRun = 0;

        /// <summary>
        /// The connection used to create and remove AI objects, read from TrafficManager on every
        /// access.
        /// </summary>
        protected GaltaRa.Connector.Interface.SimConnect_AIG SimConnect
        {
            get
            {
                return TrafficManager.SimConnect;
            }
        }

        protected GaltaRa.TrafficController.Controller.SimConnectController SimConnectController
        {
            get
            {
                return TrafficManager.TCController.SimConnectController;
            }
        }

 

        /// <summary>
        /// Set by Stop and cleared by ReStart. Only OnSimTimeUpdate reads it, so a pass that is
        /// already running still finishes after Stop.
        /// </summary>
        private bool stoped = false;
        internal void Stop()
        {
            this.stoped = true;
        }

        internal void ReStart()
        {
            this.stoped = false;
        }

    
        /// <summary>
        /// Starts a traffic pass for a CurrentSimTime change unless the manager is stopped, a pass
        /// is running or the simulation is paused; other property changes are ignored. The pass
        /// runs manageTraffic on a BackgroundWorker, and the completion handler clears the running
        /// flag.
        /// </summary>
        protected void OnSimTimeUpdate(object sender, PropertyChangedEventArgs e)
        {

            if (!e.PropertyName.Equals("CurrentSimTime") || stoped || ManageTrafficrunning || SimConnectController.SimulationPaused)
                return;

            try
            {
                // Set before the worker is created, so a second tick cannot slip in while it
                // starts.
                ManageTrafficrunning = true;
                BackgroundWorker backgroundWorker = new BackgroundWorker();

                backgroundWorker.DoWork += delegate (object s, DoWorkEventArgs args)
                {
                    manageTraffic();
                };

                backgroundWorker.RunWorkerCompleted += delegate (object s, RunWorkerCompletedEventArgs args)
                {
                    // RunWorkerCompleted is raised even when DoWork throws, so the flag is cleared
                    // in every outcome; manageTraffic also catches its own exceptions.
                    ManageTrafficrunning = false;
                };
                backgroundWorker.RunWorkerAsync();
            }
            catch (System.Exception ex)
            {
                Util.TrafficControllerLogger.logStackTrace(ex.Message);
                Util.TrafficControllerLogger.logStackTrace(ex.StackTrace);
                // Clears the flag when the worker could not be started, because its completion
                // handler would then never run.
                ManageTrafficrunning = false;
            }
               

        }

  
        /// <summary>
        /// Drops every tracked aircraft that has a Registration, whichever manager injected it, and
        /// removes its simulator object, so the following passes inject the schedules anew. Both
        /// handlers are detached while this runs and reattached at the end.
        /// </summary>
        internal void ResetTrafficInjection()
        {
            // Detached first so a sim-time tick cannot start a new pass while the list is being
            // emptied; a pass that is already running is not interrupted.
            SimConnectController.CurrentSimTime.PropertyChanged -= OnSimTimeUpdate;
            SimConnectController.UserPosition.PropertyChanged -= TrafficManager.OnPositionChange;

            // Cleared so every registration gets a fresh activity draw on the next pass.
            RegistrationsBelowActivityLevel.Clear();

            // Collected into a separate list because AIAircraft cannot be changed while it is
            // being enumerated.
            List<QUAVELIN_AISimObject_Aviation> toRemove = new List<QUAVELIN_AISimObject_Aviation>();
            foreach(var i in TrafficManager.AIAircraft)
            {
                if (i.Registration != null)
                    toRemove.Add(i);
            }

            for(int i = 0; i < toRemove.Count; i++)
            {
                QUAVELIN_AISimObject_Aviation item = toRemove[i];
                // AIAircraft is changed through TrafficManager's dispatcher with a synchronous
                // Invoke, so the removal has happened before the loop continues.
                TrafficManager.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() => {
                    TrafficManager.AIAircraft.Remove(item);
                }));
                // Its aircraft leaves the simulator too, or the next pass would inject the
                // registration a second time.
                if (item.AISimObject != null)
                    SimConnect.AIRemoveObject(item.AISimObject.ObjectID, RequestIdentifier.QUAVELIN_TrafficManager_Remove);
             }


            // Reattached in the reverse order of detaching, so the next sim-time tick starts a
            // normal pass.
            SimConnectController.UserPosition.PropertyChanged += TrafficManager.OnPositionChange;
            SimConnectController.CurrentSimTime.PropertyChanged += OnSimTimeUpdate;
        }
        /// <summary>
        /// Runs one traffic pass on the worker thread. For each crossing it counts the tracked
        /// entries for the crossing's registration: none means inject if the window is open, two
        /// means a placeholder and its simulator object or a duplicate, and one unowned simulator
        /// object is removed once the pass counter exceeds 5. An MSFS 2020 cleanup and the
        /// per-aircraft status checks follow.
        /// </summary>
        protected void manageTraffic()
        {
            // Aircraft injected during this pass, checked so that a registration crossing several
            // spawn sectors is injected only once per pass.
            List<QUAVELIN_AISimObject_Aviation> inFlightAircrafts = new List<QUAVELIN_AISimObject_Aviation>();

            try
            {
                foreach (Sector atc in TrafficManager.SpawnSectors.Where(n => n.Crossings!=null))
                {

                    foreach (SectorCrossing sc in atc.Crossings)
                    {
                        try
                        {

                            QUAVELIN_AISimObject_Aviation aiaircraft = null;

                            // The scheduled aircraft of the crossing's leg; its registration and
                            // livery title identify its entries in AIAircraft.
                            Registration registration = sc.Leg.Aircraft;

                            // Matches entries this manager created for the registration and livery
                            // title, and simulator objects whose ATC ID and title equal them. A
                            // placeholder from the injection plus the entry for its arriving
                            // simulator object make the count 2, which the merge branch below
                            // resolves.
                            List<QUAVELIN_AISimObject_Aviation> matchingAircraft = TrafficManager.AIAircraft.Where(n => (n != null && n.Registration != null && n.Registration.Registration == registration.Registration && n.Registration.Variation.Title == registration.Variation.Title && n.Injection_TrafficManager==this) ||
                            (n.AISimObject != null && n.AISimObject.ATC_ID == registration.Registration && n.AISimObject.TITLE == registration.Variation.Title)).ToList();


                            int count = matchingAircraft.Count;

                            // Registrations that lost the activity draw stay out until
                            // ResetTrafficInjection clears the list.
                            if (count == 0 && !RegistrationsBelowActivityLevel.Contains(registration))
                            {
                                // Position of the simulator time within the aircraft's rotation,
                                // compared with the crossing's inbound and outbound times.
                                int timeinRotation = TrafficManager.SimTimeInRotation(sc.Leg.Aircraft.Rotation);


                                // Open when the time lies between inbound and outbound, or, for a
                                // crossing that wraps past the end of the rotation (outbound below
                                // inbound), when the time is at or after inbound or at or before
                                // outbound. With inbound 1400 and outbound 200, times 1500 and 100
                                // are inside and 800 is not.
                                if ((sc.Inbound <= timeinRotation  && sc.Outbound >= timeinRotation) || (sc.Inbound <= timeinRotation && sc.Outbound < sc.Inbound)
                                    || ((sc.Outbound >= timeinRotation && sc.Outbound< sc.Inbound)))
                                {

                                    // Legs that are not in the schedule of any managed pack are
                                    // not injected.
                                    if(ManagedPacks.Where(n=>n!=null && n.Flightplan.Schedule.Flights.Contains(sc.Leg)).Count()==0)
                                    {
                                        continue;
                                    }
                                    

                                    if (aiaircraft == null || (aiaircraft!=null && aiaircraft.AISimObject == null && ((DateTime.Now-aiaircraft.Injected).TotalSeconds>20) ))
                                    {

                                        if (aiaircraft != null)
                                        {
                                            TrafficManager.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() => {
                                                TrafficManager.AIAircraft.Remove(aiaircraft);
                                            }));
                                        }

                                        // Builds the wrapper for the livery's category; the
                                        // category decides whether airport injection spawns a
                                        // parked ATC aircraft or a helicopter on a platform.
                                        switch (registration.Variation.Category)
                                        {
                                            case (AircraftCategory.Airplane):

                                                {
                                                    aiaircraft = new QUAVELIN_AIAirplane(registration);
                                                    break;
                                                }
                                            case (AircraftCategory.Helicopter):

                                                {
                                                    aiaircraft = new QUAVELIN_AIHelicopter(registration);
                                                    break;
                                                }

                                        }


                                        // A category other than airplane or helicopter skips only
                                        // this crossing.
                                        if (aiaircraft == null)
                                            continue;

                                        try
                                        {
                                            // Skips a registration already injected in this pass
                                            // and liveries whose title marks no paint or no model.
                                            if (aiaircraft == null || inFlightAircrafts.Where(n => n.Registration.Registration == aiaircraft.Registration.Registration).Count() == 0 && !registration.Variation.Title.Contains("(NO PAINT)") && !registration.Variation.Title.Contains("(NO MODEL)"))
                                            {
                                                aiaircraft.Injection_TrafficManager = this;

                                                // The entry is recorded and added to AIAircraft
                                                // after this call returns, even when the activity
                                                // draw or closed airspace made injectRegistration
                                                // return without spawning. Such an entry has no
                                                // simulator object and counts as the single match on
                                                // later passes.
                                                injectRegistration(aiaircraft, timeinRotation);
                                                inFlightAircrafts.Add(aiaircraft);
                                                TrafficManager.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
                                                {
                                                    TrafficManager.AIAircraft.Add(aiaircraft);
                                                }));
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            Util.TrafficControllerLogger.logStackTrace(e.Message);
                                            Util.TrafficControllerLogger.logStackTrace(e.StackTrace);
                                        }

                                        // Stamped after the attempt; on MSFS 2020 the cleanup
                                        // below removes entries that still lack a simulator object
                                        // 40 seconds after this time.
                                        aiaircraft.Injected = DateTime.Now;

                                    }

                                }

                            }
                            else
                            {

                                // Two matches are either a placeholder plus an unowned simulator
                                // object for the same registration, or a duplicate to drop.
                                if (count == 2)
                                {

                                    try
                                    {
                                        int atcaircrafts = TrafficManager.AIAircraft.Where(n => n.Injection_TrafficManager==this && n.Registration!=null && n.AISimObject==null && n.Registration.Registration == registration.Registration && n.Registration.Variation.Title == registration.Variation.Title).Count();
                                        // Simulator objects with this ATC ID and title that no
                                        // tracked registration owns yet.
                                        int sim_acircrafts = TrafficManager.AIAircraft.Where(n => n.AISimObject != null && n.Registration == null && n.AISimObject.ATC_ID == registration.Registration && n.AISimObject.TITLE == registration.Variation.Title).Count();
                                        // Entries of this manager that already join a registration
                                        // to a simulator object.
                                        int combinedreg = matchingAircraft.Where(n => n.Injection_TrafficManager == this && n.Registration != null && n.AISimObject != null).Count();

                                   
                                        // With two unowned simulator objects, the first is removed
                                        // from the simulator and the crossing is left for a later
                                        // pass.
                                        if (sim_acircrafts == 2)
                                        {
                                            List<QUAVELIN_AISimObject_Aviation> possible_objects = TrafficManager.AIAircraft.Where(n => n.Registration == null && n.AISimObject != null && n.AISimObject.TITLE == registration.Title && n.AISimObject.ATC_ID == registration.Registration).ToList();

                                            SimConnect.AIRemoveObject(possible_objects.First().AISimObject.ObjectID, RequestIdentifier.QUAVELIN_TrafficManager_Remove);


                                            continue;
                                        }
                                        else if (combinedreg == 2)
                                        {
                                            TrafficManager.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() => {
                                                TrafficManager.AIAircraft.Remove(matchingAircraft.First());
                                            }));
                                            continue;
                                        }

                                        // Otherwise a placeholder and an unowned simulator object
                                        // are expected. If either lookup finds nothing, First
                                        // throws and the catch below skips this crossing.
                                        QUAVELIN_AISimObject_Aviation atc_aircraft = TrafficManager.AIAircraft.Where(n => n.Injection_TrafficManager == this && n.AISimObject == null && n.Registration != null
                                            && n.Registration.Registration == registration.Registration
                                        && n.Registration.Variation.Title == registration.Variation.Title).First();

                                        QUAVELIN_AISimObject_Aviation atc_sim_aircraft = TrafficManager.AIAircraft.Where(n => n.Registration == null && n.AISimObject != null && n.AISimObject.TITLE == atc_aircraft.Registration.Title && n.AISimObject.ATC_ID == registration.Registration).First();




                                        // The merged entry wraps the simulator object with the
                                        // placeholder's registration, so later passes see a single
                                        // match.
                                        QUAVELIN_AISimObject_Aviation injectaircraft = null;
                                        
                                        switch (registration.Variation.Category)
                                        {
                                            case (AircraftCategory.Airplane):

                                                {
                                                    injectaircraft = new QUAVELIN_AIAirplane(atc_sim_aircraft.AISimObject as AISimObject_Airplane, atc_aircraft.Registration, SimConnect);
                                                    injectaircraft.Injection_TrafficManager = this;
                                                    // Takes the first SimObjectInfo whose text contains
                                                    // the simulator title; when none does, First throws
                                                    // and the crossing is skipped.
                                                    injectaircraft.SimObjectInfo = TrafficManager.TCController.simObjectInfos.Where(n => n.Contains(injectaircraft.AISimObject.TITLE)).First();
                                                    break;
                                                }
                                            case (AircraftCategory.Helicopter):

                                                {
                                                    // A helicopter keeps its pad, waypoints, status and
                                                    // waypoint wait from the placeholder, so its ground
                                                    // or flight logic continues where it was.
                                                    injectaircraft = new QUAVELIN_AIHelicopter(atc_sim_aircraft.AISimObject as AISimObject_Helicopter, atc_aircraft.Registration, SimConnect);
                                                    injectaircraft.Injection_TrafficManager = this;
                                                    (injectaircraft as QUAVELIN_AIHelicopter).HeliPad = ((atc_aircraft as QUAVELIN_AIHelicopter).HeliPad);
                                                    (injectaircraft as QUAVELIN_AIHelicopter).Waypoints = ((atc_aircraft as QUAVELIN_AIHelicopter).Waypoints);
                                                    (injectaircraft as QUAVELIN_AIHelicopter).HelicopterStatus = ((atc_aircraft as QUAVELIN_AIHelicopter).HelicopterStatus);
                                                    (injectaircraft as QUAVELIN_AIHelicopter).waypointIDWithSpecialOperation = ((atc_aircraft as QUAVELIN_AIHelicopter).waypointIDWithSpecialOperation);
                                                    (injectaircraft as QUAVELIN_AIHelicopter).waypointTakeoffTime = ((atc_aircraft as QUAVELIN_AIHelicopter).waypointTakeoffTime);
                                                    injectaircraft.SimObjectInfo = TrafficManager.TCController.simObjectInfos.Where(n => n.Contains(injectaircraft.AISimObject.TITLE)).First();
                                                    break;
                                                }

                                        }


                                        if (injectaircraft == null)
                                            return;

                                        // Both old entries are swapped for the merged one inside
                                        // one synchronous dispatcher call, so no other dispatcher
                                        // work runs between the removals and the addition.
                                        TrafficManager.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
                                        {
                                            TrafficManager.AIAircraft.Remove(atc_aircraft);
                                            TrafficManager.AIAircraft.Remove(atc_sim_aircraft);
                                            TrafficManager.AIAircraft.Add(injectaircraft);
                                        }));

                                        // The placeholder's active leg, if any, is applied to the
                                        // merged entry so it continues on that leg.
                                        if (atc_aircraft.CurrentLeg != null)
                                        {
                                            injectaircraft.SetupCurrentLeg(atc_aircraft.CurrentLeg.Leg);
                                        }


                                        aiaircraft = injectaircraft;
                                        inFlightAircrafts.Add(injectaircraft);
                                    }
                                    catch (Exception)
                                    {
                                        continue;
                                    }
                                }
                                else
                                   if (count == 1 && ManageTrafficRun>5)
                                {
                                        aiaircraft = matchingAircraft.First();

                                        if (aiaircraft.Registration == null)
                                        {
                                            SimConnect.AIRemoveObject(aiaircraft.AISimObject.ObjectID, RequestIdentifier.QUAVELIN_TrafficManager_Remove);
                                            TrafficManager.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
                                            {
                                                TrafficManager.AIAircraft.Remove(aiaircraft);
                                            }));
                                        }
                                }
                            }

                        }catch (Exception e)
                        {
                            // Failures are caught per crossing, so one bad schedule entry does not
                            // end the whole pass.
                            Console.WriteLine(e.Message);
                            Console.WriteLine(e.StackTrace);
                        }


                    }
                }

                // MSFS 2020 only: removes registered aircraft that are now outside the simulated
                // sectors, and entries still without a simulator object 40 seconds after their
                // injection.
                if (TrafficManager.TCController.FSType==Utilities.FlightSimulator.FSType.MSFS2020)
                {
                    List<QUAVELIN_AISimObject_Aviation> del_old = new List<QUAVELIN_AISimObject_Aviation>();
                    List<QUAVELIN_AISimObject_Aviation> del = new List<QUAVELIN_AISimObject_Aviation>();
                    foreach (QUAVELIN_AISimObject_Aviation tf in TrafficManager.AIAircraft.Where(n => n.AISimObject != null && n.Registration!=null))
                    {
                        // Looks up the sector grid cell that contains the aircraft's current
                        // latitude and longitude.
                        Sector s = TrafficManager.Sectors[Sector.CalculateLatID(tf.AISimObject.CurrentLocation.getLAT()), Sector.CalculateLonID(tf.AISimObject.CurrentLocation.getLON())];
                        if (!TrafficManager.SimulatedAITrafficSectors.Contains(s))
                        {
                            del_old.Add(tf);
                        }
                    }

                    // This filter covers the entries of every manager, not only this one's.
                    foreach(QUAVELIN_AISimObject_Aviation tf in TrafficManager.AIAircraft.Where(n=>n.AISimObject==null && (DateTime.Now-n.Injected).TotalSeconds>40))
                    {
                        del.Add(tf);
                    }

                    foreach(QUAVELIN_AISimObject_Aviation aiaircraft in del)
                    {
                        TrafficManager.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
                        {
                            TrafficManager.AIAircraft.Remove(aiaircraft);
                        }));
                    }

                    foreach (QUAVELIN_AISimObject_Aviation aiaircraft in del_old)
                    {
                        TrafficManager.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
                        {
                            TrafficManager.AIAircraft.Remove(aiaircraft);
                        }));
                        // Objects outside the simulated sectors are removed from the simulator
                        // too; timed-out placeholders have no object to remove.
                        SimConnect.AIRemoveObject(aiaircraft.AISimObject.ObjectID, RequestIdentifier.QUAVELIN_TrafficManager_Remove);

                    }

                }

                // Status checks run only for this manager's entries that have both a registration
                // and a simulator object.
                foreach (var aicraft in TrafficManager.AIAircraft.Where(n=>n.AISimObject!=null && n.Registration!=null && n.Injection_TrafficManager==this))
                {
                    checkRegistrationStatus(aicraft);
                }
                

            }
            catch (Exception e)
            {
                
                // A failure outside a single crossing ends the pass here; the counter below still
                // advances.
                Util.TrafficControllerLogger.logStackTrace("Unable to manage Traffic");
                Util.TrafficControllerLogger.logStackTrace(e.Message);
                Util.TrafficControllerLogger.logStackTrace(e.StackTrace);
            }


            // The cap stops the counter at 10, and while nothing else changes it, the equality
            // test below is true only at the end of the fifth pass.
            if (ManageTrafficRun < 10)
            {
                ManageTrafficRun++;
            }
            if(ManageTrafficRun==5)
            {
                // From the fifth finished pass on, the airport manager's ground operations are no
                // longer blocked.
                TrafficManager.AirportManager.blockManageGroudOps = false;
            }
        }

        /// <summary>
        /// Sets up the flightplan of an airplane for the given leg; each subclass implements it.
        /// </summary>
        internal abstract void SetFlightplanForAircraft(Leg leg, QUAVELIN_AIAirplane aiaircraft);

        /// <summary>
        /// Places an aircraft on its current leg; injectRegistration calls it when a current leg is
        /// found.
        /// </summary>
        protected abstract void injectTrafficInFlight(QUAVELIN_AISimObject_Aviation aiaircraft, Leg currentLeg, int timeinRotation);

        /// <summary>
        /// Per-pass status checks, run for this manager's airplanes and helicopters that have a
        /// registration and a simulator object.
        /// </summary>
        protected abstract void checkRegistrationStatusForAirplane(QUAVELIN_AIAirplane aiaircraft);
        protected abstract void checkRegistrationStatusForHelicopter(QUAVELIN_AIHelicopter aiaircraft);

        /// <summary>
        /// Used for the activity draw in injectRegistration; seeded from the millisecond part of
        /// the clock.
        /// </summary>
        protected Random random = new Random(DateTime.Now.Millisecond);

        /// <summary>
        /// Registrations that lost the activity draw; manageTraffic skips them until
        /// ResetTrafficInjection clears the list.
        /// </summary>
        internal List<Registration> RegistrationsBelowActivityLevel = new List<Registration>();

        /// <summary>
        /// Packs whose schedules this manager serves; a crossing's leg must belong to one of them
        /// to be injected.
        /// </summary>
        public ObservableCollection<TrafficPack> ManagedPacks { get; private set; } = new ObservableCollection<TrafficPack>();


        /// <summary>
        /// Builds an IFR route file for a leg. The path comes from the navigation data, avoiding
        /// the closed FIRs of the airline's country, and each waypoint is set to cruise altitude or
        /// to the waypoint's lower limit.
        /// </summary>
        protected GaltaRa.Common.Flightplans.ALRAZO.LANVORARoute.LANVORARouteFile buildRoute(Leg leg)
        {

            string Country = "";
            // Country comes from the local database entry of the installed flightplan; any failure
            // along that chain leaves it as initialised.
            try
            {
                Country = ((leg.Aircraft.Variation.Schedule.Airline as GaltaRa.Common.FlightSimulator.Flightplans.Flightplan_Installed).DBEntry as LANVORAFlightplanDatabaseLocalEntry).Country;
            }
            catch
            {

            }
            List<NAV_FIR> firs = TrafficManager.TCController.NavigationData.GetGlobalClosedFIR(Country);
            bool ignoreclosedairports = false;
            if(GaltaRa.TrafficController.Properties.Settings.Default.QUAVELIN_NAVIGATION_IGNORECLOSEDAIRPORTS==true)
            {
                ignoreclosedairports = true;
            }
            
            List<NAV_WAYPOINT> waypoints = TrafficManager.TCController.NavigationData.GetPathForLeg(leg, false, firs, ignoreclosedairports, 0);

            // A path of two points or fewer is replaced by a direct pair of departure and arrival
            // airports, so the route holds at least both airports.
            if ( waypoints.Count<=2)
            {
                waypoints.Clear();
                waypoints.Add(new NAV_WAYPOINT_AIRPORT() { Code = leg.DepartureAirport.ID, Latitude = leg.DepartureAirport.Location.getLAT(), Longitude = leg.DepartureAirport.Location.getLON() });
                waypoints.Add(new NAV_WAYPOINT_AIRPORT() { Code = leg.ArrivalAirport.ID, Latitude = leg.ArrivalAirport.Location.getLAT(), Longitude = leg.ArrivalAirport.Location.getLON() });
            }

            LANVORARouteFile route = new LANVORARouteFile();


            // Altitude limits stay at 0, and cruise altitude is the flight level times 100, e.g.
            // 35000 for level 350.
            route.Altitude_Max = 0;
            route.Altitude_Min = 0;
            route.CruiseAlt = leg.FlightLevel * 100;
            route.FlightRule = "IFR";


            foreach (NAV_WAYPOINT w in waypoints)
            {
                LANVORARoute_Waypoint wapoint = new LANVORARoute_Waypoint() { ID = w.Code, Latitude = w.Latitude, Longitude = w.Longitude, WaypointOption = new LANVORARoute_Waypoint_Option() { Operation = LANVORARoute_Waypoint_Operation.FLYBY } };
                wapoint.Altitude = leg.FlightLevel * 100;


                // A nonzero first entry of maxAltatWaypoint below cruise caps that waypoint. With
                // cruise 35000 and a limit of 24000, the waypoint gets 24000, while a limit of 0
                // or 36000 keeps 35000.
                if (w.maxAltatWaypoint[0] != 0 && w.maxAltatWaypoint[0]< leg.FlightLevel * 100)
                {
                    wapoint.Altitude = w.maxAltatWaypoint[0];
                }
                route.Waypoints.Add(wapoint);

            }
            // Built after the waypoints are added, from the route's departure and destination IDs,
            // the rule and the level; cruise 35000 gives a name ending in _IFR_FL350.
            route.Name = "AIG_" + route.DepartureID + "-" + route.DestinationID + "_" + route.FlightRule + "_FL" + (route.CruiseAlt / 100);

            return route;
        }

        /// <summary>
        /// Spawns one aircraft unless the activity draw or closed airspace blocks it. With a
        /// current leg it goes in flight through the subclass; otherwise it is placed at the
        /// departure airport of its next leg.
        /// </summary>
        private void injectRegistration(QUAVELIN_AISimObject_Aviation aiaircraft, int timeinRotation)
        {
            // random.Next(1,100) returns 1 to 99. With activity level 70, draws of 71 to 99 put
            // the registration on the below-activity list, so about 29 in 99 registrations are
            // held back.
            if(random.Next(1,100)> GaltaRa.TrafficController.Properties.Settings.Default.QUAVELIN_AIGFPMANAGER_ACTIVITYLEVEL)
            {
                RegistrationsBelowActivityLevel.Add(aiaircraft.Registration);    
                return;
            }
            if (aiaircraft.BlockedByClosedAirspace)
                return;

            // Any stale entry for this aircraft is taken out of the list before spawning.
            if (this.TrafficManager.AIAircraft.Contains(aiaircraft))
            {
                TrafficManager.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() => {
                    this.TrafficManager.AIAircraft.Remove(aiaircraft);
                }));
            }



            
            Leg leg = null;

            try
            {
                // A failure to find the current leg counts as no current leg, so the aircraft is
                // placed at its airport.
                leg = aiaircraft.GetCurrentLeg(timeinRotation);
            }
            catch (Exception) { }

            if (leg != null)
            {
                injectTrafficInFlight(aiaircraft, leg, timeinRotation);
            }
            else
            {
                injectTrafficAtAirport(aiaircraft, timeinRotation);
            }

        }

        /// <summary>
        /// Spawns an aircraft at the departure airport of its next leg after registering that
        /// airport with the airport manager. Airplanes become parked ATC aircraft, and helicopters
        /// are created at a free platform.
        /// </summary>
        private void injectTrafficAtAirport(QUAVELIN_AISimObject_Aviation aiaircraft, int timeinRotation)
        {
            Leg nextLeg = null;

            try
            {
                nextLeg = aiaircraft.GetNextLeg(timeinRotation);
            }catch(Exception e) {
                GaltaRa.TrafficController.Classes.Util.TrafficControllerLogger.logStackTrace(e.Message);
                GaltaRa.TrafficController.Classes.Util.TrafficControllerLogger.logStackTrace(e.StackTrace);
            }

            if (nextLeg == null)
                return;

            // When the traffic limiter allows ground traffic only at departure and destination,
            // other departure airports get no ground spawn.
            if(TrafficManager.TrafficLimiter.IsActive && TrafficManager.TrafficLimiter.GroundTrafficOnlyAtDepDes && nextLeg.DepartureAirport.ID!=TrafficManager.TrafficLimiter.DepAptICAO &&  nextLeg.DepartureAirport.ID != TrafficManager.TrafficLimiter.DesAptICAO)
            {
                return;
            }

            if (aiaircraft is QUAVELIN_AIAirplane)
            {
               TrafficControllerLogger.logStackTrace(aiaircraft.Registration + "(Airport): (" + nextLeg.DepartureAirport.ID + ")");

                TrafficManager.AirportManager.AddManagedAirportInternally(nextLeg.DepartureAirport.ID);

                SimConnect.AICreateParkedATCAircraft(aiaircraft.Registration.Variation.Title, aiaircraft.Registration.Registration, nextLeg.DepartureAirport.ID, RequestIdentifier.QUAVELIN_TrafficManager);
                aiaircraft.Injected = DateTime.Now;
            }else if(aiaircraft is QUAVELIN_AIHelicopter)
            {
                // The departure airport is registered as managed first, as for an airplane, so it
                // appears exactly once in ManagedAirports. With no free platform, nothing is
                // spawned.
                TrafficManager.AirportManager.AddManagedAirportInternally(nextLeg.DepartureAirport.ID);
                // Single throws unless the airport appears in ManagedAirports exactly once; the
                // exception is caught and logged around the injection call in manageTraffic.
                var heli = TrafficManager.AirportManager.ManagedAirports.Where(n => n.ID == nextLeg.DepartureAirport.ID).Single().GetFreeHelicopterPlatform("");

                if (heli == null)
                    return;

                // The helicopter starts on the ground, level and at rest, at the platform's
                // elevation, position and heading.
                DATA_INITPOSITION init = new DATA_INITPOSITION()
                {
                    Altitude = heli.Location.getELEV(),
                    Latitude = heli.Location.getLAT(),
                    Longitude = heli.Location.getLON(),
                    Pitch = 0,
                    Bank = 0,
                    Heading = heli.Heading,
                    OnGround = 1,
                    Airspeed = 0
                };
                SimConnect.AICreateNonATCAircraft(aiaircraft.Registration.Variation.Title, aiaircraft.Registration.Registration, init, RequestIdentifier.QUAVELIN_TrafficManager);

                TrafficControllerLogger.logStackTrace(aiaircraft.Registration + "(Airport): (" + nextLeg.DepartureAirport.ID + ")");
                // The platform is marked in use, and the helicopter keeps it as its pad with
                // status ON_GROUND_INIT, so both travel with the entry into later passes and
                // merges.
                TrafficManager.AirportManager.ManagedAirports.Where(n => n.ID == nextLeg.DepartureAirport.ID).Single().GetFreeHelicopterPlatform("").InUse = true;
                (aiaircraft as QUAVELIN_AIHelicopter).HelicopterStatus = AI_HELICOPTER_TRAFFIC_STATUS.ON_GROUND_INIT;
                (aiaircraft as QUAVELIN_AIHelicopter).HeliPad = heli;
            }
        }
        /// <summary>
        /// Sends a registered aircraft to the airplane or helicopter check. Exceptions are written
        /// to the console, so one failing aircraft does not stop the checks of the rest.
        /// </summary>
        protected void checkRegistrationStatus(QUAVELIN_AISimObject_Aviation aiaircraft)
        {
            try
            {
                if (aiaircraft is QUAVELIN_AIAirplane)
                {
                    checkRegistrationStatusForAirplane(aiaircraft as QUAVELIN_AIAirplane);

                }
                else if (aiaircraft is QUAVELIN_AIHelicopter)
                {
                    checkRegistrationStatusForHelicopter(aiaircraft as QUAVELIN_AIHelicopter);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }

    }
}
