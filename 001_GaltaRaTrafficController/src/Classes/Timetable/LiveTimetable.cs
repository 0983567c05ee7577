/*
 * Keeps the departure and arrival boards for one chosen simulator airport and links live AI
 * aircraft to the scheduled rows. Assigning Airport clears both lists and rebuilds them. Every
 * flight plan pack's schedule legs that touch that airport on the current repeat day become rows,
 * and then every known AI aircraft is matched to a row. The Airports choice list is seeded in the
 * constructor and grows as ManagedAirports gains items; each addition is marshalled onto the main
 * window's dispatcher. Changes to the AIAircraft collection attach newly added aircraft to rows
 * and detach removed ones. The rebuild pumps window messages after each row, so a nested Airport
 * change can run mid-build and the outer build then abandons itself.
 */
using GaltaRa.Common.Aviation.Airports;
using GaltaRa.Common.FlightSimulator.Airports;
using GaltaRa.TrafficController.Classes.Objects.Airports;
using GaltaRa.TrafficController.Classes.Objects.Aviation;
using GaltaRa.TrafficController.Classes.Util;
using GaltaRa.TrafficController.Controller;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace GaltaRa.TrafficController.Classes.Timetable
{
    class LiveTimetable : INotifyPropertyChanged
    {
        /// <summary>
        /// Read by every handler subscribed in the constructor for the traffic manager, sim time,
        /// airport database, flight plan packs and main window.
        /// </summary>
        private TCController controller;

        /// <summary>
        /// Bound board lists; both are cleared and refilled on each Airport assignment, so rows
        /// never outlive the airport they were built for.
        /// </summary>
        public ObservableCollection<LiveTimetableEntry> TimetableEntriesDeparture { get; } =
            new ObservableCollection<LiveTimetableEntry>();
        public ObservableCollection<LiveTimetableEntry> TimetableEntriesArrival { get; } =
            new ObservableCollection<LiveTimetableEntry>();

        /// <summary>
        /// Backing field that the rebuild compares against its own captured copy to detect a newer
        /// selection.
        /// </summary>
        private Airport_FlightSimulator airport = null;

        /// <summary>
        /// Any assignment rebuilds, even when the same airport is set again; null leaves both lists
        /// empty after the clear.
        /// </summary>
        public Airport_FlightSimulator Airport { get => airport;
            set 
            { 
                airport = value;
                // Raised before the rebuild starts, while the lists still hold the previous
                // airport's rows.
                this.NotifyPropertyChanged("Airport");
                this.OnChangeUTCDateOrAirport();
            } 
        }
        /// <summary>
        /// Choices for Airport; rows are added here and by OnChangesInManagedAirports, and nothing
        /// in this class removes any.
        /// </summary>
        public ObservableCollection<Airport_FlightSimulator> Airports { get; } = new ObservableCollection<Airport_FlightSimulator>();


        /// <summary>
        /// Fills Airports from the ICAO codes known when this is built. Airports added to
        /// ManagedAirports later arrive through OnChangesInManagedAirports. An ICAO with no managed
        /// airport, or with several, makes Single throw; that code is logged and skipped.
        /// </summary>
        internal LiveTimetable(TCController controller)
        {
            this.controller = controller;
            foreach (var ICAO in controller.TrafficManager.AirportManager.FacilityCollector_airport.ICAOCodes)
            {
                try
                {
                    // Matches on the string form of each ICAO code against the managed airport's
                    // ID.
                    Airport_FlightSimulator fAirport = controller.TrafficManager.AirportManager.ManagedAirports.Where(n => n.ID.Equals(ICAO.ToString())).Single();
                    this.Airports.Add(fAirport);
                }
                catch (Exception e)
                {
                    TrafficControllerLogger.logStackTrace("Unable add new Airport to List " + ICAO.ToString());
                    TrafficControllerLogger.logStackTrace (e.Message);
                    TrafficControllerLogger.logStackTrace(e.StackTrace);
                }
            }
            // Nothing in this class unsubscribes these handlers.
            this.controller.TrafficManager.AirportManager.ManagedAirports.CollectionChanged += OnChangesInManagedAirports;
            this.controller.TrafficManager.AIAircraft.CollectionChanged += OnChangesInAIObjectList;
        }

        //update Object if one gets killed
        private void OnChangesInAIObjectList(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Only Add and Remove are handled; Replace, Move and Reset actions do nothing here.
            if (args.Action == NotifyCollectionChangedAction.Add)
            {
                //Add new LiveObject
                foreach (object collectionItem in args.NewItems)
                {
                    try
                    {
                        // The as cast yields null for other item types, which
                        // assignLiveObjectToEntry returns on; any exception is swallowed per item
                        // so the rest still get linked.
                        QUAVELIN_AISimObject_Aviation ai = collectionItem as QUAVELIN_AISimObject_Aviation;
                        this.assignLiveObjectToEntry(ai);
                    }
                    catch
                    {

                    }
                }
            }
            if (args.Action == NotifyCollectionChangedAction.Remove)
            {
                //Remove LiveObject when cut
                foreach (object ai in args.OldItems)
                {
                    QUAVELIN_AISimObject_Aviation collectionItem = ai as QUAVELIN_AISimObject_Aviation;
                    LiveTimetableEntry entry = null;
                    // The Count()==1 check keeps Single from throwing; zero or several matches
                    // leave that list alone, and a departure match overwrites an arrival match, so
                    // at most one row is cleared.
                    if (TimetableEntriesArrival.Where(n => n.LiveObject == collectionItem).Count() == 1)
                    {
                        entry = TimetableEntriesArrival.Where(n => n.LiveObject == collectionItem).Single();
                    }
                    if (TimetableEntriesDeparture.Where(n => n.LiveObject == collectionItem).Count() == 1)
                    {
                        entry = TimetableEntriesDeparture.Where(n => n.LiveObject == collectionItem).Single();
                    }
                    if (entry != null)
                    {
                        // Clearing LiveObject unsubscribes the row from the aircraft's events; the
                        // row itself stays on the board.
                        entry.LiveObject = null;
                    }
                }
            }
            
        }

        //update Airport List if one gets added
        private void OnChangesInManagedAirports(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Each new item is handled on its own, so one failing item is logged without
                // stopping the others.
                System.Collections.IEnumerator enumerator = e.NewItems.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    object collectionItem = enumerator.Current;
                    try
                    {
                        // An item that is not an QUAVELIN_Airport, or has no single managed match,
                        // throws here and is logged.
                        Airport_FlightSimulator apt = controller.TrafficManager.AirportManager.ManagedAirports.Where(n => n.ID.Equals((collectionItem as QUAVELIN_Airport).ID)).Single();
                        // Invoke waits until the add has run on the main window's dispatcher
                        // thread, so Airports is only changed there.
                        controller.MainWindow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new Action(
                                delegate ()
                                {
                                    this.Airports.Add(apt);
                                }
                            )
                        );
                    }
                    catch (Exception exception)
                    {
                        TrafficControllerLogger.logStackTrace("Unable add new Airport to List " + collectionItem.ToString());
                        TrafficControllerLogger.logStackTrace(exception.Message);
                        TrafficControllerLogger.logStackTrace(exception.StackTrace);
                    }
                }
                    
            }
        }

        /// <summary>
        /// Runs on every Airport assignment. A time zone update failure is logged and the build
        /// goes on. A failure while scanning legs stops the scan but not the aircraft linking that
        /// follows.
        /// </summary>
        private void OnChangeUTCDateOrAirport()
        {
            TrafficControllerLogger.log("Traffic Board - Change of Airport/Time");
            TimetableEntriesDeparture.Clear();
            TimetableEntriesArrival.Clear();
            TrafficControllerLogger.logStackTrace("Time UTC: " + controller.SimConnectController.CurrentSimTime.CurrentSimTime.ToString());
            if (airport != null)
            {
                // Captured copy checked inside the loop against the current field.
                Airport_FlightSimulator building = airport;
                TrafficControllerLogger.logStackTrace("Airport ID: " + airport.ID);
                //Check all schedules for Flights which operate on given airport
                try
                {
                    // Time zones are refreshed only for airports with a database entry, using the
                    // current simulator time.
                    if (Airport.DBEntry != null)
                    {
                        controller.airportDB.UpdateAirportTimeZones(controller.SimConnectController.CurrentSimTime.CurrentSimTime);
                    }


                }
                catch (Exception ex)
                {
                    TrafficControllerLogger.logStackTrace(ex.Message);
                    TrafficControllerLogger.logStackTrace(ex.StackTrace);
                }

                try
                {
                    foreach (TrafficFiles.ALRAZOPack pack in controller.ALRAZOPacks)
                    {
                        // Legs in either direction are visited; because of the else-if below, a
                        // leg both leaving and arriving here is listed as an arrival only.
                        foreach (GaltaRa.Common.FlightSimulator.Flightplans.Leg flight in pack.Flightplan.Schedule.Flights.Where(n => n.ArrivalAirport.ID == this.airport.ID || n.DepartureAirport.ID == this.airport.ID))
                        {
                            // Another airport chosen while DoEvents below ran has rebuilt the
                            // lists already; this rebuild stops.
                            if (building != this.airport)
                            {
                                return;
                            }

                            // CalculateRepeatDay maps the current sim time onto the aircraft's
                            // rotation; a leg is listed only when its STA or STD day equals that
                            // value, so legs on other rotation days are skipped.
                            int dayStatusRotationD = Common.FlightSimulator.Times.MultiWeek.CalculateRepeatDay(controller.SimConnectController.CurrentSimTime.CurrentSimTime, flight.Aircraft.Rotation);
                            int dayStatusRotationA = Common.FlightSimulator.Times.MultiWeek.CalculateRepeatDay(controller.SimConnectController.CurrentSimTime.CurrentSimTime, flight.Aircraft.Rotation);
                            LiveTimetableEntry lEntry = null;

                            if (flight.ArrivalAirport.ID.Equals(this.airport.ID) && flight.STA.Day == dayStatusRotationA)
                            {
                                lEntry = new LiveTimetableEntry(flight, TimetableEntryType.ARRIVING);
                                // STA is resolved against the current sim time; more than one
                                // second past it marks LANDED, e.g. STA 10:00 with sim time
                                // 10:00:02 gives LANDED, while 10:00:01 keeps the default NONE.
                                if (controller.SimConnectController.CurrentSimTime.CurrentSimTime - flight.STA.AsDateTimeUTC(controller.SimConnectController.CurrentSimTime.CurrentSimTime) > new TimeSpan(0, 0, 1))
                                {
                                    lEntry.TimetableState = LiveTimetableTrafficState.LANDED;
                                }
                                this.TimetableEntriesArrival.Add(lEntry);
                                // Pumps pending window messages after each row so the board fills
                                // visibly while the scan continues.
                                Application.DoEvents();
                            }
                            else if (flight.DepartureAirport.ID.Equals(this.airport.ID) && flight.STD.Day == dayStatusRotationD)
                            {
                                lEntry = new LiveTimetableEntry(flight, TimetableEntryType.DEPARTING);
                                // Same one-second rule against STD; a departure already past it
                                // starts as DEPARTED.
                                if (controller.SimConnectController.CurrentSimTime.CurrentSimTime - flight.STD.AsDateTimeUTC(controller.SimConnectController.CurrentSimTime.CurrentSimTime) > new TimeSpan(0, 0, 1))
                                {
                                    lEntry.TimetableState = LiveTimetableTrafficState.DEPARTED;
                                }
                                this.TimetableEntriesDeparture.Add(lEntry);
                                Application.DoEvents();
                            }
                            
                        }
                    }
                    TrafficControllerLogger.logStackTrace("Total departues: " + TimetableEntriesDeparture.Count.ToString());
                    TrafficControllerLogger.logStackTrace("Total arrivaes: " + TimetableEntriesArrival.Count.ToString());
                }
                catch (Exception e)
                {
                    TrafficControllerLogger.logStackTrace(e.Message);
                    TrafficControllerLogger.logStackTrace(e.StackTrace);
                }
                // Logs the collector's object count, while the loop below walks AIAircraft.
                TrafficControllerLogger.logStackTrace("Total Live-Objects: " + controller.TrafficManager.AICollector.AIObjects.Count.ToString());
                // Linking waits until both lists are complete; a rebuild that returned early above
                // skips it, leaving the nested rebuild to link.
                foreach (QUAVELIN_AISimObject_Aviation ai in controller.TrafficManager.AIAircraft)
                {
                    try
                    {
                        assignLiveObjectToEntry(ai);
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// A row matches when aircraft title, both airport IDs, registration and flight number are
        /// all equal, and exactly one row must match. The departure side is tested against
        /// Airport.ICAO and the arrival side against Airport.ID. An aircraft whose departure
        /// matches never tries the arrivals list.
        /// </summary>
        private void assignLiveObjectToEntry(QUAVELIN_AISimObject_Aviation ai)
        {
            if (this.Airport == null)
            {
                return;
            }

            if (ai == null)
            {
                return;
            }

            // These null guards keep the Equals calls and comparisons below from throwing on
            // aircraft without route data.
            if (Airport.ID == null)
            {
                return;
            }
            if (ai.DepartureICAO == null || ai.DestinationICAO == null)
            {
                return;
            }
            if (ai.DepartureICAO.Equals(this.Airport.ICAO))
            {
                try
                {
                    // Single throws on zero or several matching rows; the catch logs it and no row
                    // is changed.
                    TimetableEntriesDeparture.Where(n => n.Flight.Aircraft.Title == ai.Registration.Variation.Title && n.Flight.DepartureAirport.ID == ai.DepartureICAO && n.Flight.ArrivalAirport.ID == ai.DestinationICAO && n.Flight.Aircraft.Registration == ai.Reg && n.Flight.Flightnumber == ai.Flightnumber).Single().LiveObject = ai;
                }
                catch (Exception e)
                {
                    TrafficControllerLogger.logStackTrace("ERROR: Could not assign Object to Entry. " + e.Message);
                }
            }
            else if (ai.DestinationICAO.Equals(Airport.ID))
            {
                try
                {
                    // Same five-field match, searched only in the arrivals list.
                    TimetableEntriesArrival.Where(n => n.Flight.Aircraft.Title == ai.Registration.Variation.Title && n.Flight.DepartureAirport.ID == ai.DepartureICAO && n.Flight.ArrivalAirport.ID == ai.DestinationICAO && n.Flight.Aircraft.Registration == ai.Reg && n.Flight.Flightnumber == ai.Flightnumber).Single().LiveObject = ai;
                }
                catch (Exception e)
                {
                    TrafficControllerLogger.logStackTrace("ERROR: Could not assign Object to Entry. " + e.Message);
                }
            }
        }



        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
