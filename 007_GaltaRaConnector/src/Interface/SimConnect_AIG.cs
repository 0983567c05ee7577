/*
 * Wraps a managed SimConnect client for the rest of the connector. Connect creates the client,
 * hooks every receive handler and registers the data, waypoint and facility definitions. After
 * that, the request methods forward to the client, and several of them convert the connector's
 * DATA_* structs into SimConnect ones. Replies arrive only while ReceiveMessage is pumped: each
 * client_OnRecv* handler copies the SimConnect message into a RECV_* object and raises the
 * matching public event, and several of those objects come from overridable factories. Every
 * method that touches Client, apart from ReceiveMessage, needs Connect to have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaltaRa.Connector.General;
using GaltaRa.Connector.Logger;
using Microsoft.FlightSimulator.SimConnect;

namespace GaltaRa.Connector.Interface
{
    /// <summary>
    /// The program's connection to the simulator. Requests go out through SimConnect; replies come
    /// back, when ReceiveMessage runs, as the Recv* events with this connector's RECV_* messages.
    /// </summary>
    public abstract class SimConnect_AIG
    {
        /// <summary>
        /// The simulation variable ("NAME:units") behind each value the program writes.
        /// </summary>
        private static readonly Dictionary<SetDataIdentifier, string> setDataVariables = new Dictionary<SetDataIdentifier, string>()
        {
            { SetDataIdentifier.FLAPS_HANDLE_PERCENT, "FLAPS HANDLE PERCENT:percent" },
            { SetDataIdentifier.FLAPS_HANDLE_INDEX, "FLAPS HANDLE INDEX:number" },
            { SetDataIdentifier.LIGHT_STROBE_ON, "LIGHT STROBE ON:bool" },
            { SetDataIdentifier.LIGHT_PANEL_ON, "LIGHT PANEL ON:bool" },
            { SetDataIdentifier.LIGHT_LANDING_ON, "LIGHT LANDING ON:bool" },
            { SetDataIdentifier.LIGHT_TAXI_ON, "LIGHT TAXI ON:bool" },
            { SetDataIdentifier.LIGHT_BEACON_ON, "LIGHT BEACON ON:bool" },
            { SetDataIdentifier.LIGHT_NAV_ON, "LIGHT NAV ON:bool" },
            { SetDataIdentifier.LIGHT_LOGO_ON, "LIGHT LOGO ON:bool" },
            { SetDataIdentifier.LIGHT_WING_ON, "LIGHT WING ON:bool" },
            { SetDataIdentifier.LIGHT_RECOGNITION, "LIGHT RECOGNITION:bool" },
            { SetDataIdentifier.LIGHT_CABIN_ON, "LIGHT CABIN ON:bool" },
            { SetDataIdentifier.ACCORDING_TO, "AI DESIRED SPEED:knots" },
            { SetDataIdentifier.AI_REFUELING_BOOM_ANIMATION_IS_DEPLOYED, "AI REFUELING BOOM ANIMATION IS DEPLOYED:bool" }
        };

        /// <summary>
        /// Null until Connect. A later Connect, run after a quit has cleared Connected, replaces it
        /// with a new client.
        /// </summary>
        protected SimConnect Client { get; private set; }

        /// <summary>
        /// Set only after every definition was added, so a throw partway through Connect leaves it
        /// false; a quit message clears it again.
        /// </summary>
        public bool Connected { get; private set; }

        /// <summary>
        /// Raised from inside ReceiveMessage, on the thread that calls it. Quit and facility-data
        /// end carry EventArgs.Empty; the others carry a RECV_* object.
        /// </summary>
        public event EventHandler<EventArgs> RecvQuit;
        public event EventHandler<EventArgs> RecvException;
        public event EventHandler<EventArgs> RecvEvent;
        public event EventHandler<EventArgs> RecvAssignedObjectId;
        public event EventHandler<EventArgs> RecvSimobjectDataBytype;
        public event EventHandler<EventArgs> RecvSimobjectData;
        public event EventHandler<EventArgs> RecvAirportList;
        public event EventHandler<EventArgs> RecvFacilityDataEnd;
        public event EventHandler<EventArgs> RecvWeatherObservation;

        /// <summary>
        /// Opens the connection and defines the data the connector reads and writes. Throws while
        /// the simulator cannot be reached; once connected, a further call does nothing.
        /// </summary>
        public void Connect(IntPtr hWnd, uint userEventWin32)
        {
            // Returning early keeps the client and its definitions to one set per connection.
            if (this.Connected)
                return;

            // The window and user message given here are what the simulator signals when messages
            // are waiting, which is the caller's cue to call ReceiveMessage.
            this.Client = new SimConnect("GaltaRa Traffic Controller", hWnd, userEventWin32, null, 0);
            // The handlers are attached before any request goes out, so no reply can arrive
            // without a handler.
            this.Client.OnRecvQuit += this.client_OnRecvQuit;
            this.Client.OnRecvException += this.client_OnRecvException;
            this.Client.OnRecvEvent += this.client_OnRecvEvent;
            this.Client.OnRecvAssignedObjectId += this.client_OnRecvAssignedObjectId;
            this.Client.OnRecvSimobjectDataBytype += this.client_OnRecvSimobjectDataBytype;
            this.Client.OnRecvSimobjectData += this.client_OnRecvSimobjectData;
            this.Client.OnRecvAirportList += this.client_OnRecvAirportList;
            this.Client.OnRecvFacilityDataEnd += this.client_OnRecvFacilityDataEnd;
            this.Client.OnRecvWeatherObservation += this.client_OnRecvWeatherObservation;

            // Each define call adds its variables in order and then registers the struct, so the
            // struct's fields must follow the same order. For example, DATA_SIMTIME's five doubles
            // match the five time variables.
            this.define<DATA_VALUE>(DataIdentifier.SIM_ON_GROUND, "SIM ON GROUND:bool");
            this.define<DATA_SIMTIME>(DataIdentifier.SIMTIME, "ZULU YEAR:number", "ZULU MONTH OF YEAR:number", "ZULU DAY OF MONTH:number", "ZULU TIME:seconds", "TIME OF DAY:enum");
            this.define<DATA_LATLONALT>(DataIdentifier.USERPOSITION, "PLANE LATITUDE:degrees", "PLANE LONGITUDE:degrees", "PLANE ALTITUDE:feet");
            // TITLE, ATC ID, AI TRAFFIC STATE and AI TRAFFIC ASSIGNED PARKING have no units, so
            // define adds them as 256-character strings, matching the 256-character string fields
            // of DATA_AIOBJECT. The remaining variables are added as doubles.
            this.define<DATA_AIOBJECT>(DataIdentifier.AIOBJECT, "TITLE", "ATC ID", "AI TRAFFIC STATE", "PLANE LATITUDE:degrees", "PLANE LONGITUDE:degrees", "PLANE ALTITUDE:feet",
                "PLANE HEADING DEGREES TRUE:degrees", "AIRSPEED TRUE:knots", "SIM ON GROUND:bool", "IS USER SIM:bool", "AI TRAFFIC ASSIGNED PARKING");
            // Added directly rather than through define because its type is WAYPOINT and no struct
            // is registered; AISetWaypoints writes an array of SIMCONNECT_DATA_WAYPOINT to it.
            this.Client.AddToDataDefinition(DataIdentifier.AI_WAYPOINT_LIST, "AI WAYPOINT LIST", "number", SIMCONNECT_DATATYPE.WAYPOINT, 0, SimConnect.SIMCONNECT_UNUSED);
            // Every written value gets its own definition holding one FLOAT64 registered as
            // DATA_VALUE, so the SetDataIdentifier overload of SetDataOnSimObject can write any of
            // them with a single double.
            foreach (KeyValuePair<SetDataIdentifier, string> variable in setDataVariables)
            {
                this.define<DATA_VALUE>(variable.Key, variable.Value);
            }
            // Only the end of an airport's facility data is awaited, so the definition holds none
            // of its fields.
            this.Client.AddToFacilityDefinition(DataIdentifier.FACILITY_AIRPORT, "OPEN AIRPORT");
            this.Client.AddToFacilityDefinition(DataIdentifier.FACILITY_AIRPORT, "CLOSE AIRPORT");

            this.Connected = true;
        }

        /// <summary>
        /// Dispatches the waiting messages to the client_OnRecv* handlers below. Before Connect it
        /// does nothing.
        /// </summary>
        public void ReceiveMessage()
        {
            if (this.Client != null)
                this.Client.ReceiveMessage();
        }

        /// <summary>
        /// The id comes back as RECV_EVENT.EventID; AICollector, for example, compares it with
        /// TrafficController_1sec.
        /// </summary>
        public void SubscribeToSystemEvent(EventIdentifier id, string systemEventName)
        {
            this.Client.SubscribeToSystemEvent(id, systemEventName);
        }

        /// <summary>
        /// The id of the created object arrives later as RecvAssignedObjectId, carrying the given
        /// request id. The same holds for the other AICreate methods.
        /// </summary>
        public void AICreateParkedATCAircraft(string title, string tailNumber, string airportID, RequestIdentifier requestID)
        {
            this.Client.AICreateParkedATCAircraft(title, tailNumber, airportID, requestID);
        }

        public void AICreateEnrouteATCAircraft(string title, string tailNumber, int flightNumber, string flightPlanPath, double flightPlanPosition, bool touchAndGo, RequestIdentifier requestID)
        {
            this.Client.AICreateEnrouteATCAircraft(title, tailNumber, flightNumber, flightPlanPath, flightPlanPosition, touchAndGo, requestID);
        }

        public void AICreateNonATCAircraft(string title, string tailNumber, DATA_INITPOSITION position, RequestIdentifier requestID)
        {
            this.Client.AICreateNonATCAircraft(title, tailNumber, initPosition(position), requestID);
        }

        /// <summary>
        /// The request id may be of another enum than RequestIdentifier; its number must not be one of
        /// RequestIdentifier's.
        /// </summary>
        public void AICreateSimulatedObject(string title, DATA_INITPOSITION position, Enum requestID)
        {
            this.Client.AICreateSimulatedObject(title, initPosition(position), requestID);
        }

        public void AIRemoveObject(uint objectID, RequestIdentifier requestID)
        {
            this.Client.AIRemoveObject(objectID, requestID);
        }

        public void AISetAircraftFlightPlan(uint objectID, string flightPlanPath, RequestIdentifier requestID)
        {
            this.Client.AISetAircraftFlightPlan(objectID, flightPlanPath, requestID);
        }

        /// <summary>
        /// flags is cast by number to SIMCONNECT_DATA_SET_FLAG, and the value is wrapped in
        /// DATA_VALUE, the struct each SetDataIdentifier definition was registered with.
        /// </summary>
        public void SetDataOnSimObject(SetDataIdentifier id, uint objectID, int flags, double value)
        {
            this.Client.SetDataOnSimObject(id, objectID, (SIMCONNECT_DATA_SET_FLAG)flags, new DATA_VALUE { Value = value });
        }

        /// <summary>
        /// The answer comes as RecvSimobjectData with the struct registered for the definition.
        /// </summary>
        public void RequestDataOnSimObject(Enum requestID, Enum id, uint objectID, PERIOD period)
        {
            // PERIOD is cast by number, so PERIOD.ONCE (1) must keep the number of SimConnect's
            // ONCE. The flag is DEFAULT, and the origin, interval and limit are all 0.
            this.Client.RequestDataOnSimObject(requestID, id, objectID, (SIMCONNECT_PERIOD)period, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
        }

        /// <summary>
        /// Defines data of the program's own definition ids: the variables ("NAME:units") in the
        /// order of T's fields.
        /// </summary>
        public void AddToDataDefinition<T>(Enum id, params string[] variables)
        {
            // Goes through define, so a variable without units becomes a 256-character string
            // field of T.
            this.define<T>(id, variables);
        }

        /// <summary>
        /// Writes a struct of a definition made with AddToDataDefinition.
        /// </summary>
        public void SetDataOnSimObject(Enum id, uint objectID, object data)
        {
            // Always writes with the DEFAULT flag, unlike the SetDataIdentifier overload, which
            // takes flags.
            this.Client.SetDataOnSimObject(id, objectID, SIMCONNECT_DATA_SET_FLAG.DEFAULT, data);
        }

        /// <summary>
        /// Hands a non-ATC object the route it follows from its position, point by point; a point's
        /// speed is asked for only when it is above 0.
        /// </summary>
        public void AISetWaypoints(uint objectID, IEnumerable<DATA_WAYPOINT> waypoints)
        {
            // Example: a point with Speed 15 and OnGround true gets SPEED_REQUESTED | ON_GROUND,
            // while Speed 0 and OnGround false gets NONE. The points are boxed into an object
            // array, which is written as the whole list.
            this.Client.SetDataOnSimObject(DataIdentifier.AI_WAYPOINT_LIST, objectID, SIMCONNECT_DATA_SET_FLAG.DEFAULT, waypoints.Select(n => (object)new SIMCONNECT_DATA_WAYPOINT
            {
                Latitude = n.Latitude,
                Longitude = n.Longitude,
                Altitude = n.Altitude,
                Flags = (uint)((n.Speed > 0 ? SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED : SIMCONNECT_WAYPOINT_FLAGS.NONE) | (n.OnGround ? SIMCONNECT_WAYPOINT_FLAGS.ON_GROUND : SIMCONNECT_WAYPOINT_FLAGS.NONE)),
                ktsSpeed = n.Speed
            }).ToArray());
        }

        /// <summary>
        /// Asks for the data of every object of the type within the radius; the answer comes as
        /// RecvSimobjectDataBytype messages, one per object.
        /// </summary>
        internal void RequestDataOnSimObjectType(RequestIdentifier requestID, DataIdentifier id, uint radiusMeters, SIMCONNECT_SIMOBJECT_TYPE type)
        {
            // Each reply's RequestID is the number of requestID, which AICollector casts back to a
            // RequestIdentifier to tell the kinds apart.
            this.Client.RequestDataOnSimObjectType(requestID, id, radiusMeters, type);
        }

        public void CreateEffect(string effectName, DATA_LATLONALT position, DATA_XYZ offset, bool attachToSimObject, uint objectID, RequestIdentifier requestID, int flags)
        {
            // Only the position and the offset are converted; every other argument is passed
            // through as given.
            this.Client.CreateEffect(effectName, latLonAlt(position), new SIMCONNECT_DATA_XYZ { x = offset.X, y = offset.Y, z = offset.Z }, attachToSimObject, objectID, requestID, flags);
        }

        public void WeatherRequestObservationAtStation(RequestIdentifier requestID, string icao)
        {
            // The METAR comes back as RecvWeatherObservation.
            this.Client.WeatherRequestObservationAtStation(requestID, icao);
        }

        public void SetObserverPosition(string observerName, DATA_LATLONALT position)
        {
            this.Client.SetObserverPosition(observerName, latLonAlt(position));
        }

        internal void SubscribeToAirports(RequestIdentifier requestID)
        {
            // The replies come as RecvAirportList; FacilityCollector makes this call in its
            // constructor.
            this.Client.SubscribeToFacilities(SIMCONNECT_FACILITY_LIST_TYPE.AIRPORT, requestID);
        }

        internal void RequestAirportFacilityData(RequestIdentifier requestID, string icao)
        {
            // Uses the FACILITY_AIRPORT definition that Connect made, so Connect must have run
            // first.
            this.Client.RequestFacilityData(DataIdentifier.FACILITY_AIRPORT, requestID, icao, "");
        }

        /// <summary>
        /// The message objects raised; a simulator's connector returns its own kinds of them.
        /// </summary>
        protected virtual RECV_EVENT NewRecvEvent()
        {
            return new RECV_EVENT();
        }

        protected virtual RECV_ASSIGNED_OBJECT_ID NewRecvAssignedObjectID()
        {
            return new RECV_ASSIGNED_OBJECT_ID();
        }

        protected virtual RECV_SIMOBJECT_DATA_BYTYPE NewRecvSimobjectDataBytype()
        {
            return new RECV_SIMOBJECT_DATA_BYTYPE();
        }

        protected virtual RECV_AIRPORT_LIST NewRecvAirportList()
        {
            return new RECV_AIRPORT_LIST();
        }

        /// <summary>
        /// Called once for each airport while an airport list is converted.
        /// </summary>
        protected virtual DATA_FACILITY_AIRPORT NewFacilityAirport()
        {
            return new DATA_FACILITY_AIRPORT();
        }

        internal static SIMCONNECT_DATA_LATLONALT latLonAlt(DATA_LATLONALT position)
        {
            // Copies the fields as they are, without converting units, so callers pass the units
            // the target call expects.
            return new SIMCONNECT_DATA_LATLONALT { Latitude = position.Latitude, Longitude = position.Longitude, Altitude = position.Altitude };
        }

        private static SIMCONNECT_DATA_INITPOSITION initPosition(DATA_INITPOSITION position)
        {
            return new SIMCONNECT_DATA_INITPOSITION
            {
                Latitude = position.Latitude,
                Longitude = position.Longitude,
                Altitude = position.Altitude,
                Pitch = position.Pitch,
                Bank = position.Bank,
                Heading = position.Heading,
                OnGround = position.OnGround,
                Airspeed = position.Airspeed
            };
        }

        /// <summary>
        /// Adds the variables to the definition: "NAME:units" as a number, a bare name as text.
        /// </summary>
        private void define<T>(Enum id, params string[] variables)
        {
            foreach (string variable in variables)
            {
                // Example: "PLANE ALTITUDE:feet" splits into a name and a unit and becomes a
                // FLOAT64, while "TITLE" gives one part and becomes STRING256 with no unit. Parts
                // after a second colon are not used.
                string[] parts = variable.Split(':');
                if (parts.Length == 1)
                    this.Client.AddToDataDefinition(id, parts[0], null, SIMCONNECT_DATATYPE.STRING256, 0, SimConnect.SIMCONNECT_UNUSED);
                else
                    this.Client.AddToDataDefinition(id, parts[0], parts[1], SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
            }
            // Registering after all the fields lets the client marshal replies for this id as T
            // and writes to it from T.
            this.Client.RegisterDataDefineStruct<T>(id);
        }

        private void client_OnRecvQuit(SimConnect sender, SIMCONNECT_RECV data)
        {
            // Clearing Connected lets a later Connect build a new client.
            this.Connected = false;
            this.RecvQuit?.Invoke(this, EventArgs.Empty);
        }

        private void client_OnRecvException(SimConnect sender, SIMCONNECT_RECV_EXCEPTION data)
        {
            // The exception number is logged before the listeners are told.
            ConnectorLogger.logStackTrace("SimConnect exception: " + data.dwException);
            this.RecvException?.Invoke(this, new RECV_EXCEPTION { Code = data.dwException });
        }

        private void client_OnRecvEvent(SimConnect sender, SIMCONNECT_RECV_EVENT data)
        {
            RECV_EVENT e = this.NewRecvEvent();
            e.EventID = data.uEventID;
            e.Data = data.dwData;
            this.RecvEvent?.Invoke(this, e);
        }

        private void client_OnRecvAssignedObjectId(SimConnect sender, SIMCONNECT_RECV_ASSIGNED_OBJECT_ID data)
        {
            RECV_ASSIGNED_OBJECT_ID e = this.NewRecvAssignedObjectID();
            e.RequestID = data.dwRequestID;
            e.ObjectID = data.dwObjectID;
            this.RecvAssignedObjectId?.Invoke(this, e);
        }

        private void client_OnRecvSimobjectDataBytype(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data)
        {
            RECV_SIMOBJECT_DATA_BYTYPE e = this.NewRecvSimobjectDataBytype();
            e.RequestID = data.dwRequestID;
            e.ObjectID = data.dwObjectID;
            e.EntryNumber = data.dwentrynumber;
            e.OutOf = data.dwoutof;
            // dwData holds the one struct registered for the definition; FirstOrDefault gives null
            // if dwData is empty.
            e.Data = data.dwData.FirstOrDefault();
            this.RecvSimobjectDataBytype?.Invoke(this, e);
        }

        private void client_OnRecvSimobjectData(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data)
        {
            // Data is taken the same way as in the by-type handler.
            this.RecvSimobjectData?.Invoke(this, new RECV_SIMOBJECT_DATA { RequestID = data.dwRequestID, ObjectID = data.dwObjectID, Data = data.dwData.FirstOrDefault() });
        }

        private void client_OnRecvAirportList(SimConnect sender, SIMCONNECT_RECV_AIRPORT_LIST data)
        {
            RECV_AIRPORT_LIST e = this.NewRecvAirportList();
            // Every entry is cast to SIMCONNECT_DATA_FACILITY_AIRPORT because only airports are
            // subscribed to, and only the ICAO code is kept.
            e.Airports = data.rgData.Cast<SIMCONNECT_DATA_FACILITY_AIRPORT>().Select(n =>
            {
                DATA_FACILITY_AIRPORT airport = this.NewFacilityAirport();
                airport.Icao = n.Icao;
                return airport;
            }).ToArray();
            this.RecvAirportList?.Invoke(this, e);
        }

        private void client_OnRecvFacilityDataEnd(SimConnect sender, SIMCONNECT_RECV data)
        {
            // Carries no request id; FacilityCollector uses only FACILITY_DATA_AIRPORT for these
            // requests.
            this.RecvFacilityDataEnd?.Invoke(this, EventArgs.Empty);
        }

        private void client_OnRecvWeatherObservation(SimConnect sender, SIMCONNECT_RECV_WEATHER_OBSERVATION data)
        {
            // Only the METAR text is passed on.
            this.RecvWeatherObservation?.Invoke(this, new RECV_WEATHER_OBSERVATION { Data = data.szMetar });
        }
    }
}
