using GaltaRa.Common.Aviation.Airports;
using GaltaRa.Common.Flightplans.ALRAZO.Sectors;
using GaltaRa.Connector;
using GaltaRa.Connector.Facilities;
using GaltaRa.Connector.General;
using GaltaRa.TrafficController.Classes.Objects.Airports;
using GaltaRa.TrafficController.Classes.Objects.Airports.AirportTraffic;
using GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles;
using GaltaRa.TrafficController.Classes.Util;
using GaltaRa.Utilities.General;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Threading;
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
                            var temp_source = TrafficManager.TCController.airportBGLInfos.Where(x => x.ICAO == new_airport).ToList();
                            // A single BGL record is used as is. With several records, the first
                            // add-on one is taken, and First() throws when there is no add-on
                            // record, including when nothing matches.
                            if (temp_source.Count == 1)
                            {
                                new_apt.AddBGL(temp_source[0]);
                            }else
                            {
                                new_apt.AddBGL(temp_source.Where(n => n.IsAddon==true).First());
                            }

                            // The record can only be read after AddBGL has attached its source.
                            new_apt.ReadAirportBGLRecord();
                        }

                        // Add Airport to the managed airports
                        ManagedAirports.Add(new_apt);

                        // Remove BGL Info
                        if (!TrafficManager.SpawnSectors.Contains(TrafficManager.Sectors[Sector.CalculateLatID(new_apt.Location.getLAT()), Sector.CalculateLonID(new_apt.Location.getLON())]))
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
                            var temp_source = TrafficManager.TCController.airportBGLInfos.Where(x => x.ICAO == new_airport).ToList();
                            if (temp_source.Count == 1)
                            {
                                ManagedAirports.Where(x => x.ID == new_airport).Single().AddBGL(temp_source[0]);
                            }
                            else
                            {
                                ManagedAirports.Where(x => x.ID == new_airport).Single().AddBGL(temp_source.Where(n => n.IsAddon == true).First());
                            }
                            ManagedAirports.Where(x => x.ID == new_airport).Single().ReadAirportBGLRecord();
                        }
                        if (!TrafficManager.SpawnSectors.Contains(TrafficManager.Sectors[Sector.CalculateLatID(ManagedAirports.Where(x => x.ID == new_airport).Single().Location.getLAT()), Sector.CalculateLonID(ManagedAirports.Where(x => x.ID == new_airport).Single().Location.getLON())]))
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
            // Distance is measured to the database entry's location, not to Location.
            foreach (QUAVELIN_Airport source in ManagedAirports.Where(x => { return (position.distance(x.DBEntry.Location.GetLocation()) < TrafficManager.ActiveAirportRange); }))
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
                    // Only vehicles with status NotActive are removed from the UI list and from
                    // the simulator. The Clear below then drops every vehicle from the airport's
                    // list.
                    foreach (QUAVELIN_AIGroundVehicle veh in oldactives.Vehicles.Where(n => n.Status == QUAVELIN_GroundVehicle.VehicleStatus.NotActive))
                    {
                        // Dispatcher.Invoke runs on the UI thread and blocks until the removal
                        // from the control's list is done.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                        new ThreadStart(delegate
                        {
                            TrafficManager.TCController.SimConnectController.UserControls.Vehicle_ManagerControl.RemoveVehicleFromList(veh);
                        }));
                        TrafficManager.SimConnect.AIRemoveObject(veh.AISimObject.ObjectID,(RequestIdentifier) 196618);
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
    }
}
