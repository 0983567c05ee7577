/*
 * Keeps the traffic controller's working state for one airport on top of the flight-simulator
 * airport data. It turns a METAR into weather information and an operating status, sets per-type
 * ground-vehicle targets and tracks how far the fleet meets them, maps a parking-assignment string
 * to a stand, and routes between taxi-network points. Setting METAR runs
 * ConvertMETARToWeatherInformation, which calls updateOperationStatus, which uses GetCurrentRVR.
 * SetupVehicleCount fixes the targets once, and the Vehicles CollectionChanged handler compares
 * the live fleet with them to set the flags that AllVehicleAdded combines. BuildUpTaxiwayNetwork
 * resolves taxiway ends and point links that SetupVehicleCount, GetNearestTaxiwayPoint and
 * GetShortestPathAstar read, and the path search keeps its working values on the shared point
 * objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using GaltaRa.Common.Aviation.Airports;
using GaltaRa.Common.Environment.Weather;
using GaltaRa.Common.FlightSimulator.Airports;
using GaltaRa.TrafficController.Classes.Manager.Moduls;
using GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles;
using GaltaRa.TrafficController.Properties;
using GaltaRa.Common.Aviation.Weather;
using GaltaRa.Utilities.General;
using GaltaRa.TrafficController.Classes.Util;
using System.ComponentModel.Design;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;

namespace GaltaRa.TrafficController.Classes.Objects.Airports
{
    /// <summary>
    /// Adds weather, vehicle and taxi-routing state to the simulator airport, and raises
    /// PropertyChanged so bound views can follow CurrentWeather, METAR, IsClosed and
    /// AirportWeatherStatus.
    /// </summary>
    class QUAVELIN_Airport : Airport_FlightSimulator, INotifyPropertyChanged
    {

        public bool InRealityBubble { get; set; }

        /// <summary>
        /// ReadAirportBGLRecord sets this back to false after it re-reads the layout.
        /// </summary>
        public bool AirportDataLoaded { get; set; }

        /// <summary>
        /// ConvertMETARToWeatherInformation writes this field directly, so the CurrentWeather
        /// setter does not run there and that method raises the notification itself.
        /// </summary>
        GaltaRa.Common.Environment.Weather.WeatherInformation currentWeather;

        public GaltaRa.Common.Environment.Weather.WeatherInformation CurrentWeather
        {
            get { return currentWeather; }
            // Setting CurrentWeather directly raises the notification only; it does not run
            // updateOperationStatus, so AirportWeatherStatus and IsClosed change only through the
            // METAR path.
            internal set { currentWeather = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Read by ConvertMETARToWeatherInformation; the METAR property setter stores into it
        /// before the conversion runs.
        /// </summary>
        GaltaRa.Common.Aviation.Weather.METAR metar;


        /// <summary>
        /// GetCurrentRVR multiplies surface visibility by this factor for every time-of-day value
        /// other than 0, 2 and 3. Both factors are 1.5, so day and night give the same RVR.
        /// </summary>
        double rvr_multiplier_day = 1.5;

        /// <summary>
        /// Used by GetCurrentRVR when lastWeatherUpdate_timeofday is 0, 2 or 3.
        /// </summary>
        double rvr_multiplier_night = 1.5;

        /// <summary>
        /// Stays OPEN until the first METAR is converted. The setter is private and raises nothing,
        /// so updateOperationStatus raises the change notification by name each time it assigns a
        /// value.
        /// </summary>
        public AIRPORT_WEATHER_STATUS AirportWeatherStatus { get; private set; } = AIRPORT_WEATHER_STATUS.OPEN;

        public METAR METAR
        {
            get { return metar; }
            // The order is store, convert, then notify. Listeners to METAR therefore already find
            // the new CurrentWeather and status. A null METAR makes the conversion throw inside
            // its try: CurrentWeather becomes a fresh, unfilled object and the status keeps its
            // old value.
            set { metar = value; ConvertMETARToWeatherInformation(); NotifyPropertyChanged(); }
        }

        bool isclosed;

        public bool IsClosed
        {
            get { return isclosed; }
            // Besides this public setter, updateOperationStatus sets the flag: true for the two
            // severe-weather closures, false for all other weather.
            set { isclosed = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Approaches and Departures gather their entries from these runways in list order.
        /// </summary>
        public List<Airport_Runway> Runways { get; } = new List<Airport_Runway>();

        /// <summary>
        /// Helicopter_Pads gathers the pads of these areas in list order.
        /// </summary>
        public List<Airport_Helicopter_ParkingArea> ParkingAreas { get; } = new List<Airport_Helicopter_ParkingArea>();

        public List<QUAVELIN_STAR> STARs { get;  } = new List<QUAVELIN_STAR>();

        public List<QUAVELIN_SID> SIDs { get; } = new List<QUAVELIN_SID>();

        /// <summary>
        /// Both constructors subscribe Vehicles_CollectionChanged, so each Add, Remove or Clear
        /// here updates the per-type All…Added flags.
        /// </summary>
        public ObservableCollection<QUAVELIN_AIGroundVehicle> Vehicles { get; private set; } = new ObservableCollection<QUAVELIN_AIGroundVehicle>();

        /// <summary>
        /// Starts at 0. SetupVehicleCount adds each type's target to it and lowers it again while
        /// trimming to the number of spawn points, so after setup it equals the sum of the per-type
        /// counts.
        /// </summary>
        internal int CountAllVehicles { get; private set; }
        /// <summary>
        /// The value -1 means no target has been set yet. SetupVehicleCount checks only this
        /// Follow-Me count for -1, so the whole setup runs once per object. While a target is still
        /// -1, the first added vehicle of that type already satisfies the &gt;= check in
        /// Vehicles_CollectionChanged.
        /// </summary>
        internal int CountFollowMeVehicles { get; private set; } = -1;
        internal int CountBusVehicles { get; private set; } = -1;
        internal int CountStairsVehicles { get; private set; } = -1;
        internal int CountCateringVehicles { get; private set; } = -1;
        internal int CountCleaningVehicles { get; private set; } = -1;
        internal int CountServiceVehicles { get; private set; } = -1;
        internal int CountFueltruckVehicles { get; private set; } = -1;
        internal int CountPoliceVehicles { get; private set; } = -1;
        internal int CountFirefighterVehicles { get; private set; } = -1;
        internal int CountAmbulanceVehicles { get; private set; } = -1;
        internal int CountBaggageLoaderVehicles { get; private set; } = -1;
        internal int CountCrewBusVehicles { get; private set; } = -1;
        internal int CountSupervisorVehicles { get; private set; } = -1;
        internal int CountRampAgentVehicles { get; private set; } = -1;
        internal int CountRampWorkerVehicles { get; private set; } = -1;
        /// <summary>
        /// Each flag is set to true by SetupVehicleCount when a type's target is zero or the type
        /// is switched off, or by Vehicles_CollectionChanged once enough vehicles of that type are
        /// present. A removal or a Clear sets it back to false.
        /// </summary>
        internal bool AllFollwMeVehicleAdded { get; set; }
        internal bool AllBusVehicleAdded { get; set; }
        internal bool AllStairsVehicleAdded { get; set; }
        internal bool AllCaterginVehicleAdded { get; set; }
        internal bool AllCleaningnVehicleAdded { get; set; }
        internal bool AllServiceVehicleAdded { get; set; }
        internal bool AllFueltruckVehicleAdded { get; set; }
        internal bool AllPoliceVehicleAdded { get; set; }
        internal bool AllFirefighterVehicleAdded { get; set; }
        internal bool AllAmbulanceVehicleAdded { get; set; }
        internal bool AllBaggageLoaderVehicleAdded { get; set; }
        internal bool AllCrewBusVehicleAdded { get; set; }
        internal bool AllSupervisorVehicleAdded { get; set; }
        internal bool AllRampAgentVehicleAdded { get; set; }
        internal bool AllRampWorkerVehicleAdded { get; set; }

        /// <summary>
        /// Combines twelve of the fifteen per-type flags. The police, firefighter and ambulance
        /// flags are not part of this check.
        /// </summary>
        internal bool AllVehicleAdded
        {
            get
            {
                if (AllBusVehicleAdded && AllFollwMeVehicleAdded && AllCaterginVehicleAdded && AllCleaningnVehicleAdded && AllServiceVehicleAdded && AllFueltruckVehicleAdded && AllBaggageLoaderVehicleAdded && AllCrewBusVehicleAdded && AllSupervisorVehicleAdded && AllRampAgentVehicleAdded && AllRampWorkerVehicleAdded && AllStairsVehicleAdded)
                {
                    return true;
                }

                return false;
            }
        }

        internal bool UnableToManage = true;

        /// <summary>
        /// GetCurrentRVR switches on this value: 0, 2 and 3 select the night factor and every other
        /// value the day factor.
        /// </summary>
        internal int lastWeatherUpdate_timeofday;

        internal DateTime lastWeatherUpdate;

        public bool AdditionalInformation { get; set; } = false;

        /// <summary>
        /// Builds a new list on every read, with runways in order and each runway's approaches
        /// after the previous runway's. Each call to GetWayPointsForApproachAndParking or
        /// GetCurrentApproach pays for one rebuild.
        /// </summary>
        public List<Airport_FlightInstruction> Approaches { get { List<Airport_FlightInstruction> returnLIST = new List<Airport_FlightInstruction>(); foreach (Airport_Runway rw in Runways) { returnLIST.AddRange(rw.Approaches); } return returnLIST; } }

        /// <summary>
        /// Built the same way as Approaches, from each runway's departures.
        /// </summary>
        public List<Airport_FlightInstruction> Departures { get { List<Airport_FlightInstruction> returnLIST = new List<Airport_FlightInstruction>(); foreach (Airport_Runway rw in Runways) { returnLIST.AddRange(rw.Departures); } return returnLIST; } }

        /// <summary>
        /// Flattens the pads of every parking area into a new list on each read.
        /// GetFreeHelicopterPlatform searches it in that order.
        /// </summary>
        public List<Airport_Helicopter_Parking> Helicopter_Pads { get { List<Airport_Helicopter_Parking> returnLIST = new List<Airport_Helicopter_Parking>(); foreach (Airport_Helicopter_ParkingArea area in ParkingAreas) { returnLIST.AddRange(area.Pads); } return returnLIST; } }

        internal QUAVELIN_Airport(string id, string name) : base(id, name)
        {
            // Subscribing in the constructor means the flags track Vehicles from the first
            // insertion on.
            Vehicles.CollectionChanged += Vehicles_CollectionChanged;
        }

        /// <summary>
        /// Same subscription as the two-argument constructor, with only the id passed to the base.
        /// </summary>
        internal QUAVELIN_Airport(string id) : base(id)
        {
            Vehicles.CollectionChanged += Vehicles_CollectionChanged;
        }

        /// <summary>
        /// Reads the scenery's layout again, which then has to be converted and set up anew.
        /// </summary>
        internal new void ReadAirportBGLRecord()
        {
            // The method hides the base one with new rather than overriding it. A call made
            // through an Airport_FlightSimulator reference runs only the base read and leaves
            // AirportDataLoaded unchanged.
            base.ReadAirportBGLRecord();
            AirportDataLoaded = false;
        }

        /// <summary>
        /// A null or empty callsign matches only pads whose Callsigns list holds an empty entry.
        /// Null when no matching pad is free.
        /// </summary>
        internal Airport_Helicopter_Parking GetFreeHelicopterPlatform(string callsign)
        {
            // Null and the empty string take the same branch, so both look for pads listed for an
            // empty callsign.
            if (callsign == null || callsign == "")
            {
                return Helicopter_Pads.Where(n => n.Callsigns.Contains("") && n.InUse == false).FirstOrDefault();
            }
            // The first free pad wins, taking areas in ParkingAreas order and pads in each area's
            // order.
            return Helicopter_Pads.Where(n => n.Callsigns.Contains(callsign) && n.InUse == false).FirstOrDefault();
        }

        /// <summary>
        /// AppID must match exactly one approach across all runways and exactly one taxi
        /// instruction of the parking's area, or Single throws. The route runs approach, then taxi,
        /// then the parking's taxi-in points, which is the reverse direction of
        /// GetWayPointsForParkingAndDepartures.
        /// </summary>
        internal List<AI_Waypoint> GetWayPointsForApproachAndParking(string AppID, Airport_Helicopter_Parking parking)
        {
            List<AI_Waypoint> returnVALUE = new List<AI_Waypoint>();

            // Approaches is rebuilt here from every runway, so an ID that appears on two runways
            // also makes Single throw.
            Airport_FlightInstruction inst = Approaches.Where(n => n.ID == AppID).Single();
            Airport_TaxiInstruction taxi = parking.ParkingArea.Taxi_Instruction.Where(n => n.ID == AppID).Single();

            // The order of the three AddRange calls is the order the waypoints are flown and
            // taxied.
            returnVALUE.AddRange(inst.Waypoints);
            returnVALUE.AddRange(taxi.Waypoints);
            returnVALUE.AddRange(parking.Waypoints_TaxiIn);

            return returnVALUE;
        }

        /// <summary>
        /// DepID must match exactly one departure and exactly one taxi instruction of the parking's
        /// area; otherwise Single throws. The route leaves the parking along its taxi-in points in
        /// reverse, then follows the taxi and the departure.
        /// </summary>
        internal List<AI_Waypoint> GetWayPointsForParkingAndDepartures(string DepID, Airport_Helicopter_Parking parking)
        {
            List<AI_Waypoint> returnVALUE = new List<AI_Waypoint>();

            Airport_FlightInstruction inst = Departures.Where(n => n.ID == DepID).Single();

            Airport_TaxiInstruction taxi = parking.ParkingArea.Taxi_Instruction.Where(n => n.ID == DepID).Single();

            // AsEnumerable makes this the LINQ Reverse, which yields a reversed sequence and
            // leaves the parking's own Waypoints_TaxiIn order untouched. The list's own Reverse
            // method would reorder the stored list in place.
            returnVALUE.AddRange(parking.Waypoints_TaxiIn.AsEnumerable().Reverse());

            returnVALUE.AddRange(taxi.Waypoints);

            returnVALUE.AddRange(inst.Waypoints);
            return returnVALUE;
        }

        /// <summary>
        /// Returns the first approach of the first runway that has one. First throws
        /// InvalidOperationException when no runway has any approach.
        /// </summary>
        internal Airport_FlightInstruction GetCurrentApproach(Airport_Helicopter_Parking parking)
        {
            return Approaches.First();
        }

        /// <summary>
        /// Returns the first departure across Runways in list order. It throws like
        /// GetCurrentApproach when no runway has a departure.
        /// </summary>
        internal Airport_FlightInstruction GetCurrentDepartures(Airport_Helicopter_Parking parking)
        {
            return Departures.First();
        }

        /// <summary>
        /// Rebuilds CurrentWeather from the stored METAR and then re-derives the operating status.
        /// Callers reach it only through the METAR setter.
        /// </summary>
        private void ConvertMETARToWeatherInformation()
        {
            try
            {
                // The new object is assigned before it is filled. If a later step throws, the
                // catch swallows the exception, CurrentWeather keeps the partly filled object, and
                // updateOperationStatus does not run, so the previous status stays.
                currentWeather = new GaltaRa.Common.Environment.Weather.WeatherInformation();
                currentWeather.Wind_Surface = metar.GetSurfaceWind();
                currentWeather.Condition = metar.GetCondition();
                currentWeather.Temperature_Surface = metar.Temperature;
                currentWeather.Visibility_Surface = metar.GetSurfaceVisibility();
                // The name is given explicitly because the caller here is this method, not the
                // property, so CallerMemberName would pass the wrong name.
                NotifyPropertyChanged("CurrentWeather");
                // This must follow the four assignments above, because the status is read from the
                // new condition and visibility.
                updateOperationStatus();
            }
            catch { }
        }

        /// <summary>
        /// Derives AirportWeatherStatus and IsClosed from currentWeather alone, so it must run after
        /// currentWeather is filled.
        /// </summary>
        private void updateOperationStatus()
        {
            // Only two severe cases close the airport outright: a MINIMAL_SHALLOW descriptor or a
            // thunderstorm. Any other severe condition falls through to the RVR bands below like
            // normal weather.
            if (currentWeather.Condition.IsServere)
            {
                if (currentWeather.Condition.Descriptor == GaltaRa.Common.Environment.Weather.CONDITION_DESCRIPTOR.MINIMAL_SHALLOW)
                {
                    AirportWeatherStatus = AIRPORT_WEATHER_STATUS.CLOSED;
                    NotifyPropertyChanged("AirportWeatherStatus");
                    IsClosed = true;
                    return;
                }

                if (currentWeather.Condition.Phenomena == GaltaRa.Common.Environment.Weather.WEATHER_PHENOMENA.THUNDERSTORM)
                {
                    AirportWeatherStatus = AIRPORT_WEATHER_STATUS.CLOSED;
                    NotifyPropertyChanged("AirportWeatherStatus");
                    IsClosed = true;
                    return;

                }
            }
            // Any weather that reaches this point reopens IsClosed before the RVR check. A later
            // RVR closure changes only AirportWeatherStatus.
            IsClosed = false;

            // Read through CurrentWeather, which is the object filled just before this call.
            var rvr = GetCurrentRVR();

            // Thresholds in metres: 301–549 is CAT_II, 176–300 CAT_IIIa, 51–175 CAT_IIIb, and 50
            // or less CLOSED. An RVR of 550 or more is OPEN. Example:
            // 300 m visibility times 1.5 gives 450, which is CAT_II. A closure here sets
            // AirportWeatherStatus only, not IsClosed.
            if (rvr < 550)
            {
                
                // The bands are tested from the top down, so each test only needs its lower bound.
                // A boundary example: 200 m visibility times 1.5 gives exactly 300, which fails ">
                // 300" and lands in CAT_IIIa.
                if (rvr > 300)
                {
                    AirportWeatherStatus = AIRPORT_WEATHER_STATUS.CAT_II;
                    NotifyPropertyChanged("AirportWeatherStatus");
                    return;
                }

                if (rvr > 175)
                {
                    AirportWeatherStatus = AIRPORT_WEATHER_STATUS.CAT_IIIa;
                    NotifyPropertyChanged("AirportWeatherStatus");
                    return;
                }

                // An example: 100 m visibility times 1.5 gives 150, which is above 50 and so
                // CAT_IIIb.
                if (rvr > 50)
                {
                    AirportWeatherStatus = AIRPORT_WEATHER_STATUS.CAT_IIIb;
                    NotifyPropertyChanged("AirportWeatherStatus");
                    return;
                }
                
                if (rvr <= 50)
                {
                    AirportWeatherStatus = AIRPORT_WEATHER_STATUS.CLOSED;
                    NotifyPropertyChanged("AirportWeatherStatus");
                    return;
                }
            }
            // Reached for an RVR of 550 or more, for example 400 m times 1.5, which gives 600.
            AirportWeatherStatus = AIRPORT_WEATHER_STATUS.OPEN;
            NotifyPropertyChanged("AirportWeatherStatus");
        }

        //Runway Visual Range
        internal int GetCurrentRVR()
        {
            switch (lastWeatherUpdate_timeofday)
            {
                case 0:
                    return (int)(CurrentWeather.Visibility_Surface.VisibilityInMeters * (rvr_multiplier_night));
                case 2:
                    return (int)(CurrentWeather.Visibility_Surface.VisibilityInMeters * (rvr_multiplier_night));
                case 3:
                    return (int)(CurrentWeather.Visibility_Surface.VisibilityInMeters * (rvr_multiplier_night));
                default:
                    return (int)(CurrentWeather.Visibility_Surface.VisibilityInMeters * (rvr_multiplier_day));
            }
        }

        /// <summary>
        /// Keeps the per-type All…Added flags in step with Vehicles. By the time the event fires,
        /// the collection already holds the added items and no longer holds the removed ones, so
        /// the counts below include the change. Replace and Move actions change no flag.
        /// </summary>
        private void Vehicles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {

            // For each added vehicle, only its own type is rechecked. The flag turns true once the
            // number of that type in Vehicles reaches the target set by SetupVehicleCount. With a
            // stairs target of 3, the third stairs vehicle added gives 3 >= 3 and sets
            // AllStairsVehicleAdded.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (object o in e.NewItems)
                {
                    var veh = o as QUAVELIN_AIGroundVehicle;
                    if (veh.Type == VEHICLE_TYPE.FOLLOW_ME)
                    {
                        // The whole collection is recounted per added item, so a batch add costs
                        // one scan per item.
                        if (Vehicles.Where(n => n.Type == VEHICLE_TYPE.FOLLOW_ME).Count() >= this.CountFollowMeVehicles)
                        {
                            AllFollwMeVehicleAdded = true;
                        }
                    }

                    if (veh.Type == VEHICLE_TYPE.BUS)
                    {
                        if (Vehicles.Where(n => n.Type == VEHICLE_TYPE.BUS).Count() >= this.CountBusVehicles)
                        {
                            AllBusVehicleAdded = true;
                        }
                    }

                    if (veh.Type == VEHICLE_TYPE.STAIRS)
                    {
                        if (Vehicles.Where(n => n.Type == VEHICLE_TYPE.STAIRS).Count() >= this.CountStairsVehicles)
                        {
                            AllStairsVehicleAdded = true;
                        }
                    }

                    if (veh.Type == VEHICLE_TYPE.CATERING)
                    {
                        if (Vehicles.Where(n => n.Type == VEHICLE_TYPE.CATERING).Count() >= this.CountCateringVehicles)
                        {
                            AllCaterginVehicleAdded = true;
                        }
                    }

                    if (veh.Type == VEHICLE_TYPE.CLEANING)
                    {
                        if (Vehicles.Where(n => n.Type == VEHICLE_TYPE.CLEANING).Count() >= this.CountCleaningVehicles)
                        {
                            AllCleaningnVehicleAdded = true;
                        }
                    }

                    if (veh.Type == VEHICLE_TYPE.FUELTRUCK)
                    {
                        if (Vehicles.Where(n => n.Type == VEHICLE_TYPE.FUELTRUCK).Count() >= this.CountFueltruckVehicles)
                        {
                            AllFueltruckVehicleAdded = true;
                        }
                    }

                    if (veh.Type == VEHICLE_TYPE.SERVICE)
                    {
                        if (Vehicles.Where(n => n.Type == VEHICLE_TYPE.SERVICE).Count() >= this.CountServiceVehicles)
                        {
                            AllServiceVehicleAdded = true;
                        }
                    }

                    if (veh.Type == VEHICLE_TYPE.POLICE)
                    {
                        if (Vehicles.Where(n => n.Type == VEHICLE_TYPE.POLICE).Count() >= this.CountPoliceVehicles)
                        {
                            AllPoliceVehicleAdded = true;
                        }
                    }

                    if (veh.Type == VEHICLE_TYPE.FIREFIGHTER)
                    {
                        if (Vehicles.Where(n => n.Type == VEHICLE_TYPE.FIREFIGHTER).Count() >= this.CountFirefighterVehicles)
                        {
                            AllFirefighterVehicleAdded = true;
                        }
                    }

                    if (veh.Type == VEHICLE_TYPE.AMBULANCE)
                    {
                        if (Vehicles.Where(n => n.Type == VEHICLE_TYPE.AMBULANCE).Count() >= this.CountAmbulanceVehicles)
                        {
                            AllAmbulanceVehicleAdded = true;
                        }
                    }

                    if (veh.Type == VEHICLE_TYPE.BAG_LOADER)
                    {
                        if (Vehicles.Where(n => n.Type == VEHICLE_TYPE.BAG_LOADER).Count() >= this.CountBaggageLoaderVehicles)
                        {
                            AllBaggageLoaderVehicleAdded = true;
                        }
                    }

                    if (veh.Type == VEHICLE_TYPE.CREWBUS)
                    {
                        if (Vehicles.Where(n => n.Type == VEHICLE_TYPE.CREWBUS).Count() >= this.CountCrewBusVehicles)
                        {
                            AllCrewBusVehicleAdded = true;
                        }
                    }

                    if (veh.Type == VEHICLE_TYPE.SUPERVISOR)
                    {
                        if (Vehicles.Where(n => n.Type == VEHICLE_TYPE.SUPERVISOR).Count() >= this.CountSupervisorVehicles)
                        {
                            AllSupervisorVehicleAdded = true;
                        }
                    }

                    if (veh.Type == VEHICLE_TYPE.RAMP_AGENT)
                    {
                        if (Vehicles.Where(n => n.Type == VEHICLE_TYPE.RAMP_AGENT).Count() >= this.CountRampAgentVehicles)
                        {
                            AllRampAgentVehicleAdded = true;
                        }
                    }

                    if (veh.Type == VEHICLE_TYPE.RAMP_WORKER)
                    {
                        if (Vehicles.Where(n => n.Type == VEHICLE_TYPE.RAMP_WORKER).Count() >= this.CountRampWorkerVehicles)
                        {
                            AllRampWorkerVehicleAdded = true;
                        }
                    }
                }
            }

            // Removing any vehicle of a type clears that type's flag without recounting. A later
            // Add of the same type sets it again if the target is still met.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (object o in e.OldItems)
                {
                    var veh = o as QUAVELIN_AIGroundVehicle;

                    if (veh.Type == VEHICLE_TYPE.FOLLOW_ME)
                    {
                        AllFollwMeVehicleAdded = false;
                    }

                    if (veh.Type == VEHICLE_TYPE.BUS)
                    {
                        AllBusVehicleAdded = false;
                    }

                    if (veh.Type == VEHICLE_TYPE.STAIRS)
                    {
                        AllStairsVehicleAdded = false;
                    }

                    if (veh.Type == VEHICLE_TYPE.CATERING)
                    {
                        AllCaterginVehicleAdded = false;
                    }

                    if (veh.Type == VEHICLE_TYPE.CLEANING)
                    {
                        AllCleaningnVehicleAdded = false;
                    }

                    if (veh.Type == VEHICLE_TYPE.FUELTRUCK)
                    {
                        AllFueltruckVehicleAdded = false;
                    }

                    if (veh.Type == VEHICLE_TYPE.SERVICE)
                    {
                        AllServiceVehicleAdded = false;
                    }

                    if (veh.Type == VEHICLE_TYPE.POLICE)
                    {
                        AllPoliceVehicleAdded = false;
                    }

                    if (veh.Type == VEHICLE_TYPE.FIREFIGHTER)
                    {
                        AllFirefighterVehicleAdded = false;
                    }

                    if (veh.Type == VEHICLE_TYPE.AMBULANCE)
                    {
                        AllAmbulanceVehicleAdded = false;
                    }

                    if (veh.Type == VEHICLE_TYPE.BAG_LOADER)
                    {
                        AllBaggageLoaderVehicleAdded = false;
                    }

                    if (veh.Type == VEHICLE_TYPE.CREWBUS)
                    {
                        AllCrewBusVehicleAdded = false;
                    }

                    if (veh.Type == VEHICLE_TYPE.SUPERVISOR)
                    {
                        AllSupervisorVehicleAdded = false;
                    }

                    if (veh.Type == VEHICLE_TYPE.RAMP_AGENT)
                    {
                        AllRampAgentVehicleAdded = false;
                    }

                    if (veh.Type == VEHICLE_TYPE.RAMP_WORKER)
                    {
                        AllRampWorkerVehicleAdded = false;
                    }
                }
            }

            // Clear raises Reset, which clears every flag. This includes the flags
            // SetupVehicleCount set for types whose target is zero or that are switched off.
            if(e.Action == NotifyCollectionChangedAction.Reset)
            {
                AllFollwMeVehicleAdded = false;
                AllBusVehicleAdded = false;
                AllStairsVehicleAdded = false;
                AllCaterginVehicleAdded = false;
                AllCleaningnVehicleAdded = false;
                AllFueltruckVehicleAdded = false;
                AllServiceVehicleAdded = false;
                AllPoliceVehicleAdded = false;
                AllFirefighterVehicleAdded = false;
                AllAmbulanceVehicleAdded = false;
                AllBaggageLoaderVehicleAdded = false;
                AllCrewBusVehicleAdded = false;
                AllSupervisorVehicleAdded = false;
                AllRampAgentVehicleAdded = false;
                AllRampWorkerVehicleAdded = false;
            }

        }

        /// <summary>
        /// Sets each vehicle type's target from the airport's parking stands and scales it by
        /// density. For each type, the matching stands are counted, divided by a per-type divisor,
        /// rounded up or down, multiplied by density, and passed to Convert.ToInt32, which rounds
        /// to the nearest integer with halves going to the even value. Example: 25 ramp stands for
        /// Follow-Me gives 25 / 10 = 2.5, rounded up to 3; at density 0.5 that is 1.5, which
        /// becomes 2. Afterwards the totals are trimmed to the number of spawn points.
        /// </summary>
        internal void SetupVehicleCount(double density)
        {
            // Logged before the guard, so every call writes this line, including calls that change
            // nothing.
            TrafficControllerLogger.logStackTrace("Setup vehicle count for: " + ID);
            // After a first run, this count is 0 or more, so later calls skip the whole setup.
            if (CountFollowMeVehicles == -1)
            {
                try
                {
                    // An airport without any vehicle parking (Service) stand throws here. The catch
                    // then zeros the counts and marks those types complete.
                    if (ParkingSpots.Where(n => (n as Parking_FlightSimulator).Type == ParkingType.Service).Count() == 0)
                    {
                        throw new Exception("No vehciles spots at " + ID);
                    }

                    // One Follow-Me vehicle per ten ramp stands of the seven listed types, rounded
                    // up, times density.
                    if (Settings.Default.QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_FOLLOWME)
                    {
                        CountFollowMeVehicles = Convert.ToInt32(System.Math.Ceiling((ParkingSpots.Where(n =>
                        ((n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_CARGO
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_CARGO
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_COMBAT
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_SMALL
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_MEDIUM
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_LARGE)
                        ).Count() / 10d)) * density);

                        // Each type with a target of zero is marked complete at once, because no
                        // Add event would ever set its flag.
                        if (CountFollowMeVehicles == 0)
                        {
                            AllFollwMeVehicleAdded = true;
                        }
                        CountAllVehicles = CountAllVehicles + CountFollowMeVehicles;
                    }
                    else
                    {
                        CountFollowMeVehicles = 0;
                        AllFollwMeVehicleAdded = true;
                    }

                    // Supervisors are scaled from every parking spot, whatever its type: 45 spots
                    // give 45 / 30 = 1.5, rounded up to 2, times density.
                    if (Settings.Default.QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_SUPERVISOR)
                    {
                        CountSupervisorVehicles = Convert.ToInt32(System.Math.Ceiling(ParkingSpots.Count() / 30d) * density);

                        if (CountSupervisorVehicles == 0)
                        {
                            AllSupervisorVehicleAdded = true;
                        }
                        CountAllVehicles = CountAllVehicles + CountSupervisorVehicles;
                    }
                    else
                    {
                        CountSupervisorVehicles = 0;
                        AllSupervisorVehicleAdded = true;
                    }

                    // Ramp agents are switched by the supervisor setting, not a setting of their
                    // own. The count is ramp stands divided by 1.5 and rounded up, so 3 stands
                    // give 2 at density 1.
                    if (Settings.Default.QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_SUPERVISOR)
                    {
                        CountRampAgentVehicles = Convert.ToInt32(System.Math.Ceiling((ParkingSpots.Where(n =>
                        ((n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_CARGO
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_CARGO
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_COMBAT
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_SMALL
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_MEDIUM
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_LARGE)
                        ).Count() / 1.5d)) * density);

                        if (CountRampAgentVehicles == 0)
                        {
                            AllRampAgentVehicleAdded = true;
                        }
                        CountAllVehicles = CountAllVehicles + CountRampAgentVehicles;
                    }
                    else
                    {
                        CountRampAgentVehicles = 0;
                        AllRampAgentVehicleAdded = true;
                    }

                    // Ramp workers use the same setting and the same formula as ramp agents, so
                    // both targets start equal.
                    if (Settings.Default.QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_SUPERVISOR)
                    {
                        CountRampWorkerVehicles = Convert.ToInt32(System.Math.Ceiling((ParkingSpots.Where(n =>
                        ((n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_CARGO
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_CARGO
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_COMBAT
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_SMALL
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_MEDIUM
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_LARGE)
                        ).Count() / 1.5d)) * density);

                        if (CountRampWorkerVehicles == 0)
                        {
                            AllRampWorkerVehicleAdded = true;
                        }
                        CountAllVehicles = CountAllVehicles + CountRampWorkerVehicles;
                    }
                    else
                    {
                        CountRampWorkerVehicles = 0;
                        AllRampWorkerVehicleAdded = true;
                    }

                    //Bus
                    if (Settings.Default.QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_BUS)
                    {
                        CountBusVehicles = Convert.ToInt32(System.Math.Floor((ParkingSpots.Where(n =>
                        {
                            if (n is Parking_FlightSimulator)
                            {
                                if ((n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA
                                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_CARGO
                                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_CARGO
                                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_COMBAT
                                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_MEDIUM
                                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_LARGE)
                                {
                                    return !((n as Parking_FlightSimulator).HasJetway);
                                }

                            }

                            return false;
                        }
                        ).Count() / 4d)) * density);

                        if (CountBusVehicles == 0)
                        {
                            AllBusVehicleAdded = true;
                        }
                        CountAllVehicles = CountAllVehicles + CountBusVehicles;
                    }
                    else
                    {
                        CountBusVehicles = 0;
                        AllBusVehicleAdded = true;
                    }

                    //Crewbus
                    if (Settings.Default.QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_CREWBUS)
                    {
                        // Crew buses use the same no-jetway test but include RAMP_GA_SMALL. The
                        // count is divided by 15 and rounded down, so fewer than 15 such stands
                        // give a target of 0.
                        CountCrewBusVehicles = Convert.ToInt32(System.Math.Floor((ParkingSpots.Where(n =>
                        {
                            if (n is Parking_FlightSimulator)
                            {
                                if ((n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA
                                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_CARGO
                                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_CARGO
                                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_COMBAT
                                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_MEDIUM
                                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_LARGE
                                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_SMALL)

                                {
                                    return !((n as Parking_FlightSimulator).HasJetway);
                                }

                            }

                            return false;
                        }
                        ).Count() / 15d)) * density);

                        if (CountCrewBusVehicles == 0)
                        {
                            AllCrewBusVehicleAdded = true;
                        }
                        CountAllVehicles = CountAllVehicles + CountCrewBusVehicles;
                    }
                    else
                    {
                        CountCrewBusVehicles = 0;
                        AllCrewBusVehicleAdded = true;
                    }

                    //Stairs
                    if (Settings.Default.QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_STAIR)
                    {
                        // With a divisor of 1, stairs get one per no-jetway ramp stand, times
                        // density.
                        CountStairsVehicles = Convert.ToInt32(System.Math.Ceiling((ParkingSpots.Where(n =>
                        {
                            if (n is Parking_FlightSimulator)
                            {
                                if ((n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA
                                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_CARGO
                                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_CARGO
                                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_COMBAT
                                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_SMALL
                                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_MEDIUM
                                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_LARGE)

                                {
                                    return !((n as Parking_FlightSimulator).HasJetway);
                                }

                            }

                            return false;
                        }
                        ).Count() / 1d)) * density);

                        if (CountStairsVehicles == 0)
                        {
                            AllStairsVehicleAdded = true;
                        }
                        CountAllVehicles = CountAllVehicles + CountStairsVehicles;
                    }
                    else
                    {
                        CountStairsVehicles = 0;
                        AllStairsVehicleAdded = true;
                    }
                    //Catering
                    if (Settings.Default.QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_CATERING)
                    {
                        // Catering counts the ramp types except RAMP_GA_SMALL, divides by 5 and
                        // rounds up.
                        CountCateringVehicles = Convert.ToInt32(System.Math.Ceiling((ParkingSpots.Where(n =>
                        (((n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA)
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_CARGO
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_CARGO
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_COMBAT
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_MEDIUM
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_LARGE)
                        ).Count() / 5d)) * density);

                        if (CountCateringVehicles == 0)
                        {
                            AllCaterginVehicleAdded = true;
                        }
                        CountAllVehicles = CountAllVehicles + CountCateringVehicles;
                    }
                    else
                    {
                        CountCateringVehicles = 0;
                        AllCaterginVehicleAdded = true;
                    }

                    //Cleaning
                    if (Settings.Default.QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_CLEANING)
                    {
                        // Cleaning counts the same stands as catering but rounds down, so 12
                        // stands give catering 3 and cleaning 2.
                        CountCleaningVehicles = Convert.ToInt32(System.Math.Floor((ParkingSpots.Where(n =>
                        (((n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA)
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_CARGO
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_CARGO
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_COMBAT
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_MEDIUM
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_LARGE)
                        ).Count() / 5d)) * density);

                        if (CountCleaningVehicles == 0)
                        {
                            AllCleaningnVehicleAdded = true;
                        }
                        CountAllVehicles = CountAllVehicles + CountCleaningVehicles;
                    }
                    else
                    {
                        CountCleaningVehicles = 0;
                        AllCleaningnVehicleAdded = true;
                    }


                    //Service
                    if (Settings.Default.QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_SERVICE)
                    {
                        // Service vehicles count all seven ramp types, one per twenty rounded up,
                        // so any stand at all yields at least one at density 1.
                        CountServiceVehicles = Convert.ToInt32(System.Math.Ceiling((ParkingSpots.Where(n =>
                        (((n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA)
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_CARGO
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_CARGO
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_COMBAT
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_SMALL
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_MEDIUM
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_LARGE)
                        ).Count() / 20d)) * density);

                        if (CountServiceVehicles == 0)
                        {
                            AllServiceVehicleAdded = true;
                        }
                        CountAllVehicles = CountAllVehicles + CountServiceVehicles;
                    }
                    else
                    {
                        CountServiceVehicles = 0;
                        AllServiceVehicleAdded = true;
                    }

                    //Fueltruck
                    if (Settings.Default.QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_FUEL)
                    {
                        // Fuel trucks count all seven ramp types, divide by ten and round down, so
                        // fewer than ten stands give 0.
                        CountFueltruckVehicles = Convert.ToInt32(System.Math.Floor((ParkingSpots.Where(n =>
                        (((n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA)
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_CARGO
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_CARGO
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_COMBAT
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_SMALL
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_MEDIUM
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_LARGE)
                        ).Count() / 10d)) * density);

                        if (CountFueltruckVehicles == 0)
                        {
                            AllFueltruckVehicleAdded = true;
                        }
                        CountAllVehicles = CountAllVehicles + CountFueltruckVehicles;
                    }
                    else
                    {
                        CountFueltruckVehicles = 0;
                        AllFueltruckVehicleAdded = true;
                    }

                    //Police
                    CountPoliceVehicles = Convert.ToInt32(System.Math.Floor((ParkingSpots.Where(n =>
                    (((n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA)
                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_CARGO
                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_CARGO
                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_COMBAT)
                    ).Count() / 20d)) * density);

                    if (CountPoliceVehicles == 0)
                    {
                        AllPoliceVehicleAdded = true;
                    }
                    CountAllVehicles = CountAllVehicles + CountPoliceVehicles;

                    //Firefighter
                    CountFirefighterVehicles = Convert.ToInt32(System.Math.Floor((ParkingSpots.Where(n =>
                    (((n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA)
                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_CARGO
                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_CARGO
                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_COMBAT
                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_SMALL
                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_LARGE)
                    ).Count() / 20d)) * density);

                    if (CountFirefighterVehicles == 0)
                    {
                        AllFirefighterVehicleAdded = true;
                    }
                    CountAllVehicles = CountAllVehicles + CountFirefighterVehicles;

                    //Ambulance
                    CountAmbulanceVehicles = Convert.ToInt32(System.Math.Floor((ParkingSpots.Where(n =>
                    (((n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA)
                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_CARGO
                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_CARGO
                    || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_COMBAT)
                    ).Count() / 20d)) * density);

                    if (CountAmbulanceVehicles == 0)
                    {
                        AllAmbulanceVehicleAdded = true;
                    }
                    CountAllVehicles = CountAllVehicles + CountAmbulanceVehicles;


                    // Baggage loaders get one per stand of the four plain ramp types or
                    // RAMP_GA_LARGE, rounded up and times density.
                    if (Settings.Default.QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_BAGGAGELOADER)
                    {
                        CountBaggageLoaderVehicles = Convert.ToInt32(System.Math.Ceiling((ParkingSpots.Where(n =>
                        ((n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_CARGO
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_CARGO
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_MIL_COMBAT
                        || (n as Parking_FlightSimulator).Type == ParkingType.RAMP_GA_LARGE)
                        ).Count() / 1d)) * density);

                        if (CountBaggageLoaderVehicles == 0)
                        {
                            AllBaggageLoaderVehicleAdded = true;
                        }
                        CountAllVehicles = CountAllVehicles + CountBaggageLoaderVehicles;
                    }
                    else
                    {
                        CountBaggageLoaderVehicles = 0;
                        AllBaggageLoaderVehicleAdded = true;
                    }

                    // Spawn points are the distinct Start points of the taxiways of Type 6. They
                    // are read from the Start values that BuildUpTaxiwayNetwork assigns.
                    List<TaxiwayPoint> points = new List<TaxiwayPoint>();

                    foreach (QUAVELIN_Taxiway tw in Taxiways.Where(n => n.Type == 6).ToList())
                    {
                        if (points.Contains(tw.Start) == false)
                        {
                            points.Add(tw.Start);
                        }
                    }


                    // No spawn point sends control to the catch, which zeros every target and
                    // marks every type complete.
                    if (points.Count == 0)
                    {
                        throw new Exception();
                    }

                    TrafficControllerLogger.logStackTrace("\tTotal spawn points: " + points.Count);

                    // Trims the targets until they fit the spawn points. Each pass lowers each
                    // type by at most one, in a fixed order that starts with police, ambulance,
                    // firefighter and service and ends with Follow-Me, ramp agent and ramp worker,
                    // and it stops taking once this pass has covered the excess. Example: 14
                    // vehicles and 10 points leave an excess of 4, so one pass takes one each from
                    // police, ambulance, firefighter and service (when each is above zero), and
                    // the loop ends at 10.
                    while (points.Count < CountAllVehicles)
                    {
                        int remainingItemsAfterLoop = CountAllVehicles - points.Count;


                        if (remainingItemsAfterLoop >= 1 && this.CountPoliceVehicles > 0)
                        {
                            this.CountPoliceVehicles = CountPoliceVehicles - 1;
                            CountAllVehicles = CountAllVehicles - 1;
                            remainingItemsAfterLoop = remainingItemsAfterLoop - 1;
                        }
                        if (remainingItemsAfterLoop >= 1 && this.CountAmbulanceVehicles > 0)
                        {
                            this.CountAmbulanceVehicles = CountAmbulanceVehicles - 1;
                            CountAllVehicles = CountAllVehicles - 1;
                            remainingItemsAfterLoop = remainingItemsAfterLoop - 1;
                        }
                        if (remainingItemsAfterLoop >= 1 && this.CountFirefighterVehicles > 0)
                        {
                            this.CountFirefighterVehicles = CountFirefighterVehicles - 1;
                            CountAllVehicles = CountAllVehicles - 1;
                            remainingItemsAfterLoop = remainingItemsAfterLoop - 1;
                        }
                        if (remainingItemsAfterLoop >= 1 && this.CountServiceVehicles > 0)
                        {
                            this.CountServiceVehicles = CountServiceVehicles - 1;
                            CountAllVehicles = CountAllVehicles - 1;
                            remainingItemsAfterLoop = remainingItemsAfterLoop - 1;
                        }

                        if (remainingItemsAfterLoop >= 1 && this.CountCrewBusVehicles > 0)
                        {
                            this.CountCrewBusVehicles = CountCrewBusVehicles - 1;
                            CountAllVehicles = CountAllVehicles - 1;
                            remainingItemsAfterLoop = remainingItemsAfterLoop - 1;
                        }
                        if (remainingItemsAfterLoop >= 1 && this.CountSupervisorVehicles > 0)
                        {
                            this.CountSupervisorVehicles = CountSupervisorVehicles - 1;
                            CountAllVehicles = CountAllVehicles - 1;
                            remainingItemsAfterLoop = remainingItemsAfterLoop - 1;
                        }
                        if (remainingItemsAfterLoop >= 1 && this.CountBusVehicles > 0)
                        {
                            this.CountBusVehicles = CountBusVehicles - 1;
                            CountAllVehicles = CountAllVehicles - 1;
                            remainingItemsAfterLoop = remainingItemsAfterLoop - 1;
                        }
                        if (remainingItemsAfterLoop >= 1 && this.CountStairsVehicles > 0)
                        {
                            this.CountStairsVehicles = CountStairsVehicles - 1;
                            CountAllVehicles = CountAllVehicles - 1;
                            remainingItemsAfterLoop = remainingItemsAfterLoop - 1;
                        }
                        if (remainingItemsAfterLoop >= 1 && this.CountBaggageLoaderVehicles > 0)
                        {
                            this.CountBaggageLoaderVehicles = CountBaggageLoaderVehicles - 1;
                            CountAllVehicles = CountAllVehicles - 1;
                            remainingItemsAfterLoop = remainingItemsAfterLoop - 1;
                        }
                        if (remainingItemsAfterLoop >= 1 && this.CountFueltruckVehicles > 0)
                        {
                            this.CountFueltruckVehicles = CountFueltruckVehicles - 1;
                            CountAllVehicles = CountAllVehicles - 1;
                            remainingItemsAfterLoop = remainingItemsAfterLoop - 1;
                        }
                        if (remainingItemsAfterLoop >= 1 && this.CountCleaningVehicles > 0)
                        {
                            this.CountCleaningVehicles = CountCleaningVehicles - 1;
                            CountAllVehicles = CountAllVehicles - 1;
                            remainingItemsAfterLoop = remainingItemsAfterLoop - 1;
                        }
                        if (remainingItemsAfterLoop >= 1 && this.CountCateringVehicles > 0)
                        {
                            this.CountCateringVehicles = CountCateringVehicles - 1;
                            CountAllVehicles = CountAllVehicles - 1;
                            remainingItemsAfterLoop = remainingItemsAfterLoop - 1;
                        }
                        if (remainingItemsAfterLoop >= 1 && this.CountFollowMeVehicles > 0)
                        {
                            this.CountFollowMeVehicles = CountFollowMeVehicles - 1;
                            CountAllVehicles = CountAllVehicles - 1;
                            remainingItemsAfterLoop = remainingItemsAfterLoop - 1;
                        }
                        if (remainingItemsAfterLoop >= 1 && this.CountRampAgentVehicles > 0)
                        {
                            this.CountRampAgentVehicles = CountRampAgentVehicles - 1;
                            CountAllVehicles = CountAllVehicles - 1;
                            remainingItemsAfterLoop = remainingItemsAfterLoop - 1;
                        }
                        if (remainingItemsAfterLoop >= 1 && this.CountRampWorkerVehicles > 0)
                        {
                            this.CountRampWorkerVehicles = CountRampWorkerVehicles - 1;
                            CountAllVehicles = CountAllVehicles - 1;
                            remainingItemsAfterLoop = remainingItemsAfterLoop - 1;
                        }

                    }

                }

                catch
                {
                    // Any failure in the steps above lands here. Every type gets zero and is marked
                    // complete, so the airport does not wait for vehicles it cannot place.
                    CountAllVehicles = 0;
                    this.CountFollowMeVehicles = 0;
                    AllFollwMeVehicleAdded = true;
                    this.CountBusVehicles = 0;
                    AllBusVehicleAdded = true;
                    this.CountStairsVehicles = 0;
                    AllStairsVehicleAdded = true;
                    this.CountCateringVehicles = 0;
                    AllCaterginVehicleAdded = true;
                    this.CountCleaningVehicles = 0;
                    AllCleaningnVehicleAdded = true;
                    this.CountFueltruckVehicles = 0;
                    AllFueltruckVehicleAdded = true;
                    this.CountServiceVehicles = 0;
                    AllServiceVehicleAdded = true;
                    this.CountPoliceVehicles = 0;
                    AllPoliceVehicleAdded = true;
                    this.CountFirefighterVehicles = 0;
                    AllFirefighterVehicleAdded = true;
                    this.CountAmbulanceVehicles = 0;
                    AllAmbulanceVehicleAdded = true;
                    this.CountBaggageLoaderVehicles = 0;
                    AllBaggageLoaderVehicleAdded = true;
                    this.CountRampAgentVehicles = 0;
                    AllRampAgentVehicleAdded = true;
                    this.CountRampWorkerVehicles = 0;
                    AllRampWorkerVehicleAdded = true;
                    this.CountCrewBusVehicles = 0;
                    AllCrewBusVehicleAdded = true;
                    this.CountSupervisorVehicles = 0;
                    AllSupervisorVehicleAdded = true;
                }

                // Logs the final total after trimming, or 0 when the catch ran.
                TrafficControllerLogger.logStackTrace("Setuped Vehicles for " + ID + ": " + CountAllVehicles);
            }

        }

        /// <summary>
        /// Turns an assigned-parking string into a stand. Only the text before the first comma is
        /// used. It is split into a name (the text before the first digit, minus its last
        /// character, with "Ramp" replaced by "Parking", upper-cased), a number, and a suffix (the
        /// non-digits after the first digit). Example: "Gate A 12B" gives name "GATE A", number 12
        /// and suffix "B".
        /// </summary>
        internal QUAVELIN_ParkingSpot GetParkingForSimConnectParkingString(string AI_TRAFFIC_ASSIGNED_PARKING)
        {
            string parkingNameAndNumber = AI_TRAFFIC_ASSIGNED_PARKING.Split(',').First();

            string name = "";
            string suffix = "";

            bool firstDigitMade = false;

            // Once the first digit is seen, later non-digits all go to the suffix and later digits
            // are skipped. The number itself is recovered afterwards by removing the name and
            // suffix text from the whole string.
            for (int i = 0; i < parkingNameAndNumber.Length; i++)
            {
                if (!firstDigitMade)
                {
                    if (Char.IsDigit(parkingNameAndNumber[i]) == false)
                    {
                        name = name + parkingNameAndNumber[i].ToString();
                    }
                    else
                    {
                        firstDigitMade = true;
                    }
                }
                else
                {
                    if (Char.IsDigit(parkingNameAndNumber[i]) == false)
                    {
                        suffix = suffix + parkingNameAndNumber[i].ToString();
                    }
                }
            }

            // The unedited name is kept because it is the exact text to cut out of the original
            // string when the number is parsed.
            string oldName = name;

            if (name != "")
            {
                // Drops the last character before the first digit, for example the space in "Ramp
                // 5", so the name becomes "Ramp" and then "PARKING".
                name = name.Remove(name.Length - 1, 1);
            }

            if (name.Contains("Ramp"))
            {
                name = name.Replace("Ramp", "Parking");
            }

            name = name.ToUpper();

            int number = 0;

            // A number that does not parse matches no stand.
            try
            {
                // A string starting with a digit has an empty name, so the whole trimmed text is
                // parsed. Otherwise the raw name, and any suffix, are removed before parsing, so
                // "Gate A 12B" leaves "12".
                if (oldName == "")
                {
                    number = int.Parse(parkingNameAndNumber.Trim());
                }
                else if (suffix == "")
                {
                    number = int.Parse(parkingNameAndNumber.Replace(oldName, "").Trim());
                }
                else
                {
                    number = int.Parse(parkingNameAndNumber.Replace(oldName, "").Replace(suffix, "").Trim());
                }
            }
            catch
            {
                return null;
            }

            // An airport without parking spots returns null instead of letting Single throw.
            if (ParkingSpots.Count() == 0)
            {
                return null;
            }
            // All three parts must match. Single throws when no stand or more than one stand
            // matches, and the as cast yields null when the match is not a QUAVELIN_ParkingSpot.
            return ParkingSpots.Where(n => n.Name == name
            && n.Number == number
            && n.Suffix == suffix).Single() as QUAVELIN_ParkingSpot;

        }

        /// <summary>
        /// Turns index-based taxiway data into linked objects. It sets each taxiway's Start and End
        /// points, fills each point's ConnectedTaxiways, and sets up the manoeuvre area of each
        /// stand reached by a Type 3 taxiway. GetNearestTaxiwayPoint and the path search read the
        /// links built here.
        /// </summary>
        internal void BuildUpTaxiwayNetwork()
        {
            TrafficControllerLogger.logStackTrace("\tBuild Taxiwaynetwork at " + ID);
            foreach (QUAVELIN_Taxiway tw in Taxiways)
            {

                // Stand points and other points are looked up separately, so the same Index can
                // exist once in each group. Within a group, Single throws on a missing or repeated
                // index.
                tw.Start = TaxiwayPoints.Where(n => n.Type != TaxiwayPointType.ParkingHotStart && n.Index == tw.StartIndex).Single() as QUAVELIN_TaxiwayPoint;

                // Only Type 3 taxiways end at a stand point; every other type ends at a non-stand
                // point.
                if (tw.Type == 3)
                {
                    tw.End = TaxiwayPoints.Where(n => n.Type == TaxiwayPointType.ParkingHotStart && n.Index == tw.EndIndex).Single() as QUAVELIN_TaxiwayPoint_Parking;
                }
                else
                {
                    tw.End = TaxiwayPoints.Where(n => n.Type != TaxiwayPointType.ParkingHotStart && n.Index == tw.EndIndex).Single() as QUAVELIN_TaxiwayPoint;
                }

            }

            // Non-stand points collect every non-Type-3 taxiway touching them at either end, plus
            // the Type 3 taxiways that start there. Stand points collect only the Type 3 taxiways
            // that end at them.
            foreach (QUAVELIN_TaxiwayPoint point in TaxiwayPoints)
            {
                if (point.Type != TaxiwayPointType.ParkingHotStart)
                {
                    foreach (QUAVELIN_Taxiway tw in Taxiways.Where(n => n.Type != 3 && (n.StartIndex == point.Index || n.EndIndex == point.Index)))
                    {
                        point.ConnectedTaxiways.Add(tw);
                    }
                    foreach (QUAVELIN_Taxiway tw in Taxiways.Where(n => n.Type == 3 && n.StartIndex == point.Index))
                    {
                        point.ConnectedTaxiways.Add(tw);
                    }
                }
                else
                {
                    if (point.Type == TaxiwayPointType.ParkingHotStart)
                    {
                        foreach (QUAVELIN_Taxiway tw in Taxiways.Where(n => n.Type == 3 && n.EndIndex == point.Index))
                        {
                            point.ConnectedTaxiways.Add(tw);
                            // Each stand point must belong to exactly one parking spot, or Single
                            // throws. SetupManouverArea runs once for each Type 3 taxiway ending
                            // at the stand.
                            var parking = ParkingSpots.Where(n => (n as QUAVELIN_ParkingSpot).TaxiwayPoint == point).Single() as QUAVELIN_ParkingSpot;
                            parking.SetupManouverArea();
                        }

                    }
                }
            }
        }

        /// <summary>
        /// The point of the taxi network nearest to the location, stands left out; null without a
        /// network.
        /// </summary>
        internal QUAVELIN_TaxiwayPoint GetNearestTaxiwayPoint(GeoPoint location)
        {
            // Points without any connected taxiway are skipped, so before the network is linked no
            // point qualifies. When distances tie, OrderBy keeps list order and the earlier point
            // wins.
            return TaxiwayPoints.OfType<QUAVELIN_TaxiwayPoint>().Where(n => n.Type != TaxiwayPointType.ParkingHotStart && n.ConnectedTaxiways.Count > 0)
                .OrderBy(n => n.Location.distance(location)).FirstOrDefault();
        }

        /// <summary>
        /// Returns the points from startPoint to endPoint. It resets the per-point search values,
        /// runs AstarSearch, and then follows each point's usedInPath link back from endPoint. If
        /// that chain loops, the result is just startPoint and endPoint. If endPoint was never
        /// reached, its usedInPath stays null, the check passes, and the result holds endPoint
        /// alone.
        /// </summary>
        public List<QUAVELIN_TaxiwayPoint> GetShortestPathAstar(QUAVELIN_TaxiwayPoint startPoint, QUAVELIN_TaxiwayPoint endPoint, bool allowRunway, bool allowTaxiway)
        {
            // The search values live on the shared point objects, so every call resets them for
            // all points. A second search on the same airport overwrites the first's values.
            foreach (QUAVELIN_TaxiwayPoint node in TaxiwayPoints.Where(n => n is QUAVELIN_TaxiwayPoint))
            {
                // The remaining straight-line distance to endPoint is the estimate that
                // AstarSearch adds to the cost so far when it chooses the next point.
                node.distanceToEnd = new GeoPoint(node.Location.getLAT(), node.Location.getLON()).distance(new GeoPoint(endPoint.Location.getLAT(), endPoint.Location.getLON()));
                node.currentDistance = 0;
                node.visited = false;
                node.usedInPath = null;
            }

            AstarSearch(startPoint, endPoint, allowRunway, allowTaxiway);

            List<QUAVELIN_TaxiwayPoint> list = new List<QUAVELIN_TaxiwayPoint>();

            List<QUAVELIN_TaxiwayPoint> returnList = new List<QUAVELIN_TaxiwayPoint>();
            // A fresh empty list collects the visited links; validateShortestPath returns false as
            // soon as a link repeats.
            if (validateShortestPath(list, endPoint))
            {
                // The chain is collected from the end backwards, and the reverse puts startPoint
                // first.
                returnList.Add(endPoint);
                BuildShortestPath(returnList, endPoint);
                returnList.Reverse();
            }
            else
            {
                // This fallback gives a straight two-point route when the link chain contains a
                // loop.
                returnList.Add(startPoint);
                returnList.Add(endPoint);
            }

            return returnList;
        }

        /// <summary>
        /// Appends predecessors until a point has none, or until a predecessor is already in the
        /// list, so even a looping chain stops.
        /// </summary>
        private void BuildShortestPath(List<QUAVELIN_TaxiwayPoint> list, QUAVELIN_TaxiwayPoint node)
        {
            if (node.usedInPath == null)
                return;

            if (list.Contains(node.usedInPath))
                return;

            list.Add(node.usedInPath);
            BuildShortestPath(list, node.usedInPath);
        }

        /// <summary>
        /// Walks usedInPath from the given point and returns false on the first predecessor seen
        /// twice, or true on reaching a point without a predecessor.
        /// </summary>
        private bool validateShortestPath(List<QUAVELIN_TaxiwayPoint> list, QUAVELIN_TaxiwayPoint node )
        {
            if (list.Contains(node.usedInPath))
            {
                return false;
            }

            if (node.usedInPath == null)
                return true;
            list.Add(node.usedInPath);
            return validateShortestPath(list, node.usedInPath);
        }

        /// <summary>
        /// Best-first search over taxi points that writes currentDistance and usedInPath on each
        /// point reached. The open list is re-sorted by cost so far plus estimate, and the search
        /// stops when the end point is taken from it.
        /// </summary>
        private void AstarSearch(QUAVELIN_TaxiwayPoint start, QUAVELIN_TaxiwayPoint end, bool allowRunway, bool allowTaxiway)
        {
            start.currentDistance = 0;
            List<QUAVELIN_TaxiwayPoint> openList = new List<QUAVELIN_TaxiwayPoint>();

            // The first step from start uses plain straight-line distance with start as
            // predecessor. The taxiway type checks and the weighting below apply only from the
            // second step on.
            openList.AddRange(start.ConnectedTaxiwaypoints(allowRunway));

            foreach (QUAVELIN_TaxiwayPoint child in openList)
            {
                if (child != start)
                {
                    child.currentDistance = new GeoPoint(child.Location.getLAT(), child.Location.getLON()).distance(new GeoPoint(start.Location.getLAT(), start.Location.getLON()));
                    child.usedInPath = start;
                }
            }

            var maxDistance = new GeoPoint(start.Location.getLAT(), start.Location.getLON()).distance(new GeoPoint(end.Location.getLAT(), end.Location.getLON()));

            while (openList.Any())
            {
                // An exception in one iteration is swallowed and the loop goes on with the rest of
                // the open list. The point already removed in that iteration is not put back.
                try
                {
                    // Sorting the whole list each pass picks the point with the lowest cost so far
                    // plus remaining estimate.
                    openList = openList.OrderBy(x => x.currentDistance + x.distanceToEnd).ToList();

                    QUAVELIN_TaxiwayPoint node = openList.First();
                    openList.Remove(node);

                    var connectedPoints = node.ConnectedTaxiwaypoints(allowRunway).ToList();

                    foreach (QUAVELIN_TaxiwayPoint child in connectedPoints)
                    {
                        // A zero estimate on any point other than end is recomputed here, so a
                        // zero alone does not pull the search toward that point.
                        if (child.distanceToEnd == 0 && child != end)
                        {
                            child.distanceToEnd = new GeoPoint(child.Location.getLAT(), child.Location.getLON()).distance(new GeoPoint(end.Location.getLAT(), end.Location.getLON()));
                        }

                        var stepDistance = new GeoPoint(node.Location.getLAT(), node.Location.getLON()).distance(new GeoPoint(child.Location.getLAT(), child.Location.getLON()));

                        // Neighbours with no shared taxiway are skipped. Type 2 is excluded when
                        // runways are not allowed, and Type 1 when taxiways are not allowed.
                        var taxiway = node.GetTaxiway(child);

                        if (taxiway != null)
                        {
                            if (allowRunway == false && taxiway.Type == 2)
                            {
                                continue;
                            }

                            if (allowTaxiway == false && taxiway.Type == 1)
                            {
                                continue;
                            }

                            // Every type except 6 costs thirty times its length, which steers
                            // routes onto Type 6 taxiways. A 100-unit step along Type 6 costs 100;
                            // the same step along Type 1 costs 3000.
                            if (taxiway.Type != 6)
                            {
                                stepDistance = stepDistance * 30;
                            }

                            var totalDistanceFromStart = node.currentDistance + stepDistance;

                            // A point is updated when it has not been reached yet (zero cost and
                            // not start) or when this route is cheaper.
                            if ((child.currentDistance == 0 && child != start) || totalDistanceFromStart < child.currentDistance)
                            {
                                // The link is not written when child is already node's own
                                // predecessor, which keeps two points from pointing at each other.
                                // Child may still be added back to the open list.
                                if (node.usedInPath != child)
                                {
                                    child.currentDistance = totalDistanceFromStart;
                                    child.usedInPath = node;
                                }
                                
                                if (openList.Contains(child) == false && child != start)
                                {
                                    openList.Add(child);
                                }
                            }
                        }
                    }
                    node.visited = true;

                    // The search ends only when the end point itself is taken from the open list.
                    // Otherwise it runs until the list is empty.
                    if (node == end)
                    {
                        break;
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// The airport ID is the text shown for this object, for example in lists or logs.
        /// </summary>
        public override string ToString()
        {
            return ID;
        }

        #region InetrfacesImpl

        /// <summary>
        /// Raised for CurrentWeather, METAR, IsClosed and AirportWeatherStatus.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When called with no argument from a property setter, CallerMemberName supplies that
        /// property's name. Other methods pass the name explicitly.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
