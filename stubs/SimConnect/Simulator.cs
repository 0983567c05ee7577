// Stand-in for the simulator behind the SimConnect client library: the host side that the tests
// play. It holds the objects with the variables set on them, the airports and station METARs it
// reports, and a record of every call the program sent. It simulates nothing: values change only
// when the program or a test sets them, and events fire only when a test triggers them.
using System;
using System.Collections.Generic;

namespace Microsoft.FlightSimulator.SimConnect
{
    public class Simulator
    {
        /// <summary>
        /// The simulator a new connection reaches.
        /// </summary>
        public static Simulator Current { get; set; } = new Simulator();

        private uint nextObjectID = 1;

        public List<SimConnect> Clients { get; } = new List<SimConnect>();

        /// <summary>
        /// Every call the program sent, in order: the method's name, then its arguments.
        /// </summary>
        public List<object[]> Sent { get; } = new List<object[]>();

        public Dictionary<uint, SimulatedObject> Objects { get; } = new Dictionary<uint, SimulatedObject>();
        public Dictionary<string, SIMCONNECT_DATA_FACILITY_AIRPORT> Airports { get; } = new Dictionary<string, SIMCONNECT_DATA_FACILITY_AIRPORT>();
        public Dictionary<string, string> Metars { get; } = new Dictionary<string, string>();

        public uint UserObjectID { get; }

        public Simulator()
        {
            this.UserObjectID = this.AddObject(SIMCONNECT_SIMOBJECT_TYPE.USER, "", "");
        }

        public uint AddObject(SIMCONNECT_SIMOBJECT_TYPE type, string title, string atcID)
        {
            lock (this)
            {
                uint id = this.nextObjectID++;
                SimulatedObject obj = new SimulatedObject { ID = id, Type = type };
                obj.Vars["TITLE"] = title;
                obj.Vars["ATC ID"] = atcID;
                this.Objects[id] = obj;
                return id;
            }
        }

        internal uint AddObject(SIMCONNECT_SIMOBJECT_TYPE type, string title, string atcID, SIMCONNECT_DATA_INITPOSITION position)
        {
            uint id = this.AddObject(type, title, atcID);
            this.Set(id, "PLANE LATITUDE", position.Latitude);
            this.Set(id, "PLANE LONGITUDE", position.Longitude);
            this.Set(id, "PLANE ALTITUDE", position.Altitude);
            this.Set(id, "PLANE HEADING DEGREES TRUE", position.Heading);
            this.Set(id, "SIM ON GROUND", position.OnGround);
            this.Set(id, "AIRSPEED TRUE", position.Airspeed);
            return id;
        }

        public void Set(uint objectID, string simVar, object value)
        {
            lock (this)
            {
                this.Objects[objectID].Vars[simVar] = value;
            }
        }

        /// <summary>
        /// Sends the system event to every connection that subscribed to it.
        /// </summary>
        public void TriggerEvent(string systemEventName, uint data = 0)
        {
            foreach (SimConnect client in this.clients())
            {
                client.SystemEvent(systemEventName, data);
            }
        }

        public void AddAirport(string icao)
        {
            SIMCONNECT_DATA_FACILITY_AIRPORT airport = new SIMCONNECT_DATA_FACILITY_AIRPORT { Icao = icao };
            lock (this)
            {
                this.Airports[icao] = airport;
            }
            foreach (SimConnect client in this.clients())
            {
                client.AirportsAdded(new[] { airport });
            }
        }

        public void Quit()
        {
            foreach (SimConnect client in this.clients())
            {
                client.Quit();
            }
        }

        internal void Record(params object[] call)
        {
            lock (this)
            {
                this.Sent.Add(call);
            }
        }

        private SimConnect[] clients()
        {
            lock (this)
            {
                return this.Clients.ToArray();
            }
        }
    }

    public class SimulatedObject
    {
        public uint ID { get; set; }
        public SIMCONNECT_SIMOBJECT_TYPE Type { get; set; }

        /// <summary>
        /// The object's simulation variables by name, e.g. "PLANE LATITUDE".
        /// </summary>
        public Dictionary<string, object> Vars { get; } = new Dictionary<string, object>();
    }
}
