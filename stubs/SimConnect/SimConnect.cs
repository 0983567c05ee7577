// Stand-in for the simulator's SimConnect client library (Microsoft.FlightSimulator.SimConnect),
// which ships only with the simulator's SDK. It holds no world simulation: it records what the
// program sends and raises the replies the connector waits for.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Microsoft.FlightSimulator.SimConnect
{
    public delegate void RecvHandler<T>(SimConnect sender, T data);

    /// <summary>
    /// One connection to the Simulator.Current of the moment it is made. Replies are queued and
    /// handed to the On* events by ReceiveMessage, which the program calls when the simulator's
    /// window message arrives. A request for one object's data is recorded, not answered: the
    /// program waits for no such answer.
    /// </summary>
    public class SimConnect : IDisposable
    {
        public const uint SIMCONNECT_UNUSED = uint.MaxValue;

        private readonly Simulator simulator;
        private readonly Queue<Action> replies = new Queue<Action>();
        private readonly Dictionary<string, uint> systemEvents = new Dictionary<string, uint>();
        private readonly Dictionary<uint, List<string>> definitions = new Dictionary<uint, List<string>>();
        private readonly Dictionary<uint, Type> definitionStructs = new Dictionary<uint, Type>();
        private uint? airportListRequest;

        public event RecvHandler<SIMCONNECT_RECV> OnRecvQuit;
        public event RecvHandler<SIMCONNECT_RECV_EXCEPTION> OnRecvException;
        public event RecvHandler<SIMCONNECT_RECV_EVENT> OnRecvEvent;
        public event RecvHandler<SIMCONNECT_RECV_ASSIGNED_OBJECT_ID> OnRecvAssignedObjectId;
        public event RecvHandler<SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE> OnRecvSimobjectDataBytype;
        public event RecvHandler<SIMCONNECT_RECV_SIMOBJECT_DATA> OnRecvSimobjectData;
        public event RecvHandler<SIMCONNECT_RECV_AIRPORT_LIST> OnRecvAirportList;
        public event RecvHandler<SIMCONNECT_RECV> OnRecvFacilityDataEnd;
        public event RecvHandler<SIMCONNECT_RECV_WEATHER_OBSERVATION> OnRecvWeatherObservation;

        public SimConnect(string szName, IntPtr hWnd, uint UserEventWin32, WaitHandle hEventHandle, uint ConfigIndex)
        {
            this.simulator = Simulator.Current;
            this.simulator.Record(nameof(SimConnect), szName);
            lock (this.simulator)
            {
                this.simulator.Clients.Add(this);
            }
        }

        public void Dispose()
        {
            lock (this.simulator)
            {
                this.simulator.Clients.Remove(this);
            }
        }

        /// <summary>
        /// Hands every queued reply to its event, also those queued by the handlers themselves.
        /// </summary>
        public void ReceiveMessage()
        {
            while (true)
            {
                Action reply;
                lock (this.replies)
                {
                    if (this.replies.Count == 0)
                        return;
                    reply = this.replies.Dequeue();
                }
                reply();
            }
        }

        public void SubscribeToSystemEvent(Enum EventID, string SystemEventName)
        {
            this.simulator.Record(nameof(SubscribeToSystemEvent), EventID, SystemEventName);
            this.systemEvents[SystemEventName] = Convert.ToUInt32(EventID);
        }

        public void AddToDataDefinition(Enum DefineID, string DatumName, string UnitsName, SIMCONNECT_DATATYPE DatumType, float fEpsilon, uint DatumID)
        {
            uint id = Convert.ToUInt32(DefineID);
            if (!this.definitions.ContainsKey(id))
                this.definitions[id] = new List<string>();
            this.definitions[id].Add(DatumName);
        }

        public void RegisterDataDefineStruct<T>(Enum dwID)
        {
            this.definitionStructs[Convert.ToUInt32(dwID)] = typeof(T);
        }

        /// <summary>
        /// Answers once with the object's data in the definition's struct, or with an error when
        /// the object or the definition is unknown.
        /// </summary>
        public void RequestDataOnSimObject(Enum RequestID, Enum DefineID, uint ObjectID, SIMCONNECT_PERIOD Period, SIMCONNECT_DATA_REQUEST_FLAG Flags, uint origin, uint interval, uint limit)
        {
            this.simulator.Record(nameof(RequestDataOnSimObject), RequestID, DefineID, ObjectID, Period);
            SimulatedObject obj;
            if (!this.simulator.Objects.TryGetValue(ObjectID, out obj) || !this.definitionStructs.ContainsKey(Convert.ToUInt32(DefineID)))
            {
                this.replyError();
                return;
            }
            this.reply(this.OnRecvSimobjectData, new SIMCONNECT_RECV_SIMOBJECT_DATA { dwRequestID = Convert.ToUInt32(RequestID), dwObjectID = ObjectID, dwData = new object[] { this.readData(Convert.ToUInt32(DefineID), obj) } });
        }

        /// <summary>
        /// Answers with one message per object of the type, numbered from 1, or with a single empty
        /// message when there is none. The user type means the user's aircraft; the radius is not
        /// applied, every object counts as near.
        /// </summary>
        public void RequestDataOnSimObjectType(Enum RequestID, Enum DefineID, uint dwRadiusMeters, SIMCONNECT_SIMOBJECT_TYPE type)
        {
            uint defineID = Convert.ToUInt32(DefineID);
            List<SimulatedObject> objects;
            lock (this.simulator)
            {
                objects = this.simulator.Objects.Values.Where(n => n.Type == type).OrderBy(n => n.ID).ToList();
            }
            if (objects.Count == 0)
            {
                this.reply(this.OnRecvSimobjectDataBytype, new SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE { dwRequestID = Convert.ToUInt32(RequestID), dwData = new object[0] });
                return;
            }
            for (int i = 0; i < objects.Count; i++)
            {
                this.reply(this.OnRecvSimobjectDataBytype, new SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE
                {
                    dwRequestID = Convert.ToUInt32(RequestID),
                    dwObjectID = objects[i].ID,
                    dwentrynumber = (uint)i + 1,
                    dwoutof = (uint)objects.Count,
                    dwData = new object[] { this.readData(defineID, objects[i]) }
                });
            }
        }

        /// <summary>
        /// Stores the fields of the data set, in their order, as the values of the definition's
        /// variables on the object; a list (an array, such as waypoints) is stored whole as the
        /// value of the definition's one variable. An unknown object is answered with an error.
        /// </summary>
        public void SetDataOnSimObject(Enum DefineID, uint ObjectID, SIMCONNECT_DATA_SET_FLAG Flags, object pDataSet)
        {
            this.simulator.Record(nameof(SetDataOnSimObject), DefineID, ObjectID, pDataSet);
            if (!this.simulator.Objects.ContainsKey(ObjectID))
            {
                this.replyError();
                return;
            }
            List<string> datums = this.definitions[Convert.ToUInt32(DefineID)];
            if (pDataSet is Array)
            {
                this.simulator.Set(ObjectID, datums[0], pDataSet);
                return;
            }
            FieldInfo[] fields = orderedFields(pDataSet.GetType());
            for (int i = 0; i < fields.Length && i < datums.Count; i++)
            {
                this.simulator.Set(ObjectID, datums[i], fields[i].GetValue(pDataSet));
            }
        }

        public void AICreateParkedATCAircraft(string szContainerTitle, string szTailNumber, string szAirportID, Enum RequestID)
        {
            this.simulator.Record(nameof(AICreateParkedATCAircraft), szContainerTitle, szTailNumber, szAirportID, RequestID);
            this.assignObject(RequestID, this.simulator.AddObject(SIMCONNECT_SIMOBJECT_TYPE.AIRCRAFT, szContainerTitle, szTailNumber));
        }

        public void AICreateEnrouteATCAircraft(string szContainerTitle, string szTailNumber, int iFlightNumber, string szFlightPlanPath, double dFlightPlanPosition, bool bTouchAndGo, Enum RequestID)
        {
            this.simulator.Record(nameof(AICreateEnrouteATCAircraft), szContainerTitle, szTailNumber, iFlightNumber, szFlightPlanPath, dFlightPlanPosition, bTouchAndGo, RequestID);
            this.assignObject(RequestID, this.simulator.AddObject(SIMCONNECT_SIMOBJECT_TYPE.AIRCRAFT, szContainerTitle, szTailNumber));
        }

        public void AICreateNonATCAircraft(string szContainerTitle, string szTailNumber, SIMCONNECT_DATA_INITPOSITION InitPos, Enum RequestID)
        {
            this.simulator.Record(nameof(AICreateNonATCAircraft), szContainerTitle, szTailNumber, InitPos, RequestID);
            this.assignObject(RequestID, this.simulator.AddObject(SIMCONNECT_SIMOBJECT_TYPE.AIRCRAFT, szContainerTitle, szTailNumber, InitPos));
        }

        public void AICreateSimulatedObject(string szContainerTitle, SIMCONNECT_DATA_INITPOSITION InitPos, Enum RequestID)
        {
            this.simulator.Record(nameof(AICreateSimulatedObject), szContainerTitle, InitPos, RequestID);
            this.assignObject(RequestID, this.simulator.AddObject(SIMCONNECT_SIMOBJECT_TYPE.GROUND, szContainerTitle, "", InitPos));
        }

        public void AIRemoveObject(uint ObjectID, Enum RequestID)
        {
            this.simulator.Record(nameof(AIRemoveObject), ObjectID, RequestID);
            lock (this.simulator)
            {
                this.simulator.Objects.Remove(ObjectID);
            }
        }

        public void AISetAircraftFlightPlan(uint ObjectID, string szFlightPlanPath, Enum RequestID)
        {
            this.simulator.Record(nameof(AISetAircraftFlightPlan), ObjectID, szFlightPlanPath, RequestID);
        }

        public void CreateEffect(string szEffectName, SIMCONNECT_DATA_LATLONALT Position, SIMCONNECT_DATA_XYZ Offset, bool bAttachToSimObject, uint ObjectID, Enum RequestID, int Flags)
        {
            this.simulator.Record(nameof(CreateEffect), szEffectName, Position, Offset, bAttachToSimObject, ObjectID, RequestID, Flags);
        }

        /// <summary>
        /// Answers with the METAR the simulator holds for the station, or with an error.
        /// </summary>
        public void WeatherRequestObservationAtStation(Enum RequestID, string szICAO)
        {
            this.simulator.Record(nameof(WeatherRequestObservationAtStation), RequestID, szICAO);
            string metar;
            if (this.simulator.Metars.TryGetValue(szICAO, out metar))
                this.reply(this.OnRecvWeatherObservation, new SIMCONNECT_RECV_WEATHER_OBSERVATION { dwRequestID = Convert.ToUInt32(RequestID), szMetar = metar });
            else
                this.replyError();
        }

        /// <summary>
        /// Answers with the airports known now, and later with each airport the simulator adds.
        /// </summary>
        public void SubscribeToFacilities(SIMCONNECT_FACILITY_LIST_TYPE type, Enum RequestID)
        {
            this.simulator.Record(nameof(SubscribeToFacilities), type, RequestID);
            this.airportListRequest = Convert.ToUInt32(RequestID);
            lock (this.simulator)
            {
                if (this.simulator.Airports.Count > 0)
                    this.AirportsAdded(this.simulator.Airports.Values.ToArray());
            }
        }

        public void AddToFacilityDefinition(Enum DefineID, string FieldName)
        {
            this.simulator.Record(nameof(AddToFacilityDefinition), DefineID, FieldName);
        }

        /// <summary>
        /// Ends the data of a known airport at once (the stand-in holds no facility records) and
        /// answers an unknown one with an error.
        /// </summary>
        public void RequestFacilityData(Enum DefineID, Enum RequestID, string ICAO, string Region)
        {
            this.simulator.Record(nameof(RequestFacilityData), DefineID, RequestID, ICAO);
            if (this.simulator.Airports.ContainsKey(ICAO))
                this.reply(this.OnRecvFacilityDataEnd, new SIMCONNECT_RECV());
            else
                this.replyError();
        }

        public void CreateObserver(string szName, SIMCONNECT_DATA_LATLONALT Position)
        {
            this.simulator.Record(nameof(CreateObserver), szName, Position);
        }

        public void SetObserverPosition(string szName, SIMCONNECT_DATA_LATLONALT Position)
        {
            this.simulator.Record(nameof(SetObserverPosition), szName, Position);
        }

        public void ObserverTrackEntityOn(string szName, uint ObjectID)
        {
            this.simulator.Record(nameof(ObserverTrackEntityOn), szName, ObjectID);
        }

        public void SetObserverZoom(string szName, float fZoom)
        {
            this.simulator.Record(nameof(SetObserverZoom), szName, fZoom);
        }

        internal void SystemEvent(string systemEventName, uint data)
        {
            uint eventID;
            if (this.systemEvents.TryGetValue(systemEventName, out eventID))
                this.reply(this.OnRecvEvent, new SIMCONNECT_RECV_EVENT { uEventID = eventID, dwData = data });
        }

        internal void AirportsAdded(SIMCONNECT_DATA_FACILITY_AIRPORT[] airports)
        {
            if (this.airportListRequest.HasValue)
                this.reply(this.OnRecvAirportList, new SIMCONNECT_RECV_AIRPORT_LIST { dwRequestID = this.airportListRequest.Value, rgData = airports.Cast<object>().ToArray() });
        }

        internal void Quit()
        {
            this.reply(this.OnRecvQuit, new SIMCONNECT_RECV());
        }

        private void assignObject(Enum requestID, uint objectID)
        {
            this.reply(this.OnRecvAssignedObjectId, new SIMCONNECT_RECV_ASSIGNED_OBJECT_ID { dwRequestID = Convert.ToUInt32(requestID), dwObjectID = objectID });
        }

        private void replyError()
        {
            // 1 is the simulator's general error.
            this.reply(this.OnRecvException, new SIMCONNECT_RECV_EXCEPTION { dwException = 1 });
        }

        /// <summary>
        /// Fills the definition's registered struct, field by field in declaration order, from the
        /// object's variables. A variable never set reads as 0 or "".
        /// </summary>
        private object readData(uint defineID, SimulatedObject obj)
        {
            Type type = this.definitionStructs[defineID];
            List<string> datums = this.definitions[defineID];
            object data = Activator.CreateInstance(type);
            FieldInfo[] fields = orderedFields(type);
            lock (this.simulator)
            {
                for (int i = 0; i < fields.Length && i < datums.Count; i++)
                {
                    object value;
                    obj.Vars.TryGetValue(datums[i], out value);
                    if (fields[i].FieldType == typeof(string))
                        fields[i].SetValue(data, value == null ? "" : value.ToString());
                    else if (value != null)
                        fields[i].SetValue(data, Convert.ChangeType(value, fields[i].FieldType, CultureInfo.InvariantCulture));
                }
            }
            return data;
        }

        private static FieldInfo[] orderedFields(Type type)
        {
            return type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).OrderBy(n => n.MetadataToken).ToArray();
        }

        private void reply<T>(RecvHandler<T> handler, T data)
        {
            lock (this.replies)
            {
                this.replies.Enqueue(() =>
                {
                    if (handler != null)
                        handler(this, data);
                });
            }
        }
    }
}
