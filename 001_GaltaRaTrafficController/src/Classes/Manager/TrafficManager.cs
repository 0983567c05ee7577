using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using GaltaRa.Common.Flightplans.ALRAZO.Sectors;
using GaltaRa.Connector.Interface;
using GaltaRa.Connector.SimObject;
using GaltaRa.TrafficController.Classes.Manager.Moduls;
using GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles;
using GaltaRa.TrafficController.Classes.Objects.Airports.Humans;
using GaltaRa.TrafficController.Classes.Objects.Aviation;
using GaltaRa.TrafficController.Classes.TrafficFiles;
using GaltaRa.TrafficController.Controller;

namespace GaltaRa.TrafficController.Classes.Manager
{
    /// <summary>
    /// The traffic of one simulator session: the injectors, the airports and the AI objects, kept
    /// around the user's position. It is built on the UI thread once the simulator reports the
    /// user's aircraft; the lists it holds are changed on that thread through Dispatcher.
    /// </summary>
    internal class TrafficManager
    {
        /// <summary>
        /// Traffic is injected in the one-degree sectors up to this many sectors from the user's, and
        /// kept in the simulator one sector further, so an aircraft spawned at the edge stays.
        /// </summary>
        private const int SpawnSectorRange = 1;
        private const int SimulatedSectorRange = 2;

        /// <summary>
        /// Schedule rotations count from Monday 1 January 2001 00:00 UTC, as in MultiWeek.
        /// </summary>
        private static readonly DateTime RotationEpoch = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        internal TCController TCController { get; }
        internal SimConnect_AIG SimConnect => this.TCController.SimConnectController.SimConnect;
        internal Dispatcher Dispatcher { get; } = Dispatcher.CurrentDispatcher;
        internal AirportManager AirportManager { get; }
        internal ALRAZO_TrafficManager ALRAZO_TrafficManager { get; }
        internal BGL_TrafficManager BGL_TrafficManager { get; }
        public TrafficLimiter TrafficLimiter { get; }
        internal AICollector AICollector { get; }

        public ObservableCollection<QUAVELIN_AISimObject_Aviation> AIAircraft { get; } = new ObservableCollection<QUAVELIN_AISimObject_Aviation>();
        public ObservableCollection<QUAVELIN_AIGroundVehicle> AIGroundVehicles { get; } = new ObservableCollection<QUAVELIN_AIGroundVehicle>();
        public ObservableCollection<QUAVELIN_AIHuman> AIHumans { get; } = new ObservableCollection<QUAVELIN_AIHuman>();

        /// <summary>
        /// Every one-degree sector, indexed [Sector.CalculateLatID, Sector.CalculateLonID].
        /// </summary>
        internal Sector[,] Sectors { get; } = new Sector[180, 360];
        /// <summary>
        /// Replaced, never changed, when the user moves, so a pass may go on reading the old list.
        /// </summary>
        internal List<Sector> SpawnSectors { get; private set; }
        internal List<Sector> SimulatedAITrafficSectors { get; private set; }

        /// <summary>
        /// Nautical miles from the user within which airports run ground operations.
        /// </summary>
        internal double ActiveAirportRange { get; } = 20;

        internal TrafficManager(TCController tcc)
        {
            this.TCController = tcc;
            for (int lat = 0; lat < 180; lat++)
            {
                for (int lon = 0; lon < 360; lon++)
                {
                    this.Sectors[lat, lon] = new Sector(lat, lon);
                }
            }
            this.OnPositionChange(this, null);

            this.AICollector = new AICollector(this.SimConnect);
            this.AICollector.AIObjects.CollectionChanged += this.AIObjects_CollectionChanged;
            this.AirportManager = new AirportManager(this);
            this.TrafficLimiter = new TrafficLimiter(this);
            this.ALRAZO_TrafficManager = new ALRAZO_TrafficManager(this);
            this.BGL_TrafficManager = new BGL_TrafficManager(this);
            tcc.SimConnectController.UserPosition.PropertyChanged += this.OnPositionChange;
        }

        internal void OnPositionChange(object sender, PropertyChangedEventArgs e)
        {
            UserPostionInformation position = this.TCController.SimConnectController.UserPosition.CurrentUserPosition;
            int latID = Sector.CalculateLatID(position.Latitude);
            int lonID = Sector.CalculateLonID(position.Longitude);
            this.SpawnSectors = this.sectorsAround(latID, lonID, SpawnSectorRange);
            this.SimulatedAITrafficSectors = this.sectorsAround(latID, lonID, SimulatedSectorRange);
        }

        private List<Sector> sectorsAround(int latID, int lonID, int range)
        {
            List<Sector> sectors = new List<Sector>();
            for (int lat = Math.Max(0, latID - range); lat <= Math.Min(179, latID + range); lat++)
            {
                for (int lon = lonID - range; lon <= lonID + range; lon++)
                {
                    sectors.Add(this.Sectors[lat, Utilities.General.Math.Mod(lon, 360)]);
                }
            }
            return sectors;
        }

        /// <summary>
        /// Minutes since the start of the current rotation of the given length, by simulator time.
        /// </summary>
        internal int SimTimeInRotation(int rotation)
        {
            TimeSpan sinceEpoch = this.TCController.SimConnectController.CurrentSimTime.CurrentSimTime - RotationEpoch;
            return Utilities.General.Math.Mod((int)Math.Floor(sinceEpoch.TotalMinutes), rotation);
        }

        /// <summary>
        /// Hands every loaded pack to its injector and lets the ALRAZO injector run. A pack already
        /// handed over stays as it is, so this also resumes after RemoveALRAZOTraffic.
        /// </summary>
        internal void InjectTraffic()
        {
            foreach (ALRAZOPack pack in this.TCController.ALRAZOPacks)
            {
                this.ALRAZO_TrafficManager.AddNewPack(pack);
            }
            foreach (BGLPack pack in this.TCController.BGLPacks)
            {
                this.BGL_TrafficManager.AddNewPack(pack);
            }
            this.ALRAZO_TrafficManager.ReStart();
        }

        internal void RemoveALRAZOTraffic()
        {
            this.ALRAZO_TrafficManager.Stop();
            this.ALRAZO_TrafficManager.ResetTrafficInjection();
        }

        /// <summary>
        /// Every aircraft the simulator reports enters AIAircraft without a registration; an injector
        /// merges it with the registration it was created for. It leaves with the simulator object.
        /// </summary>
        private void AIObjects_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (AISimObject simObject in e.NewItems ?? new AISimObject[0])
            {
                if (simObject is AISimObject_Airplane)
                {
                    this.AIAircraft.Add(new QUAVELIN_AIAirplane(simObject as AISimObject_Airplane, null, this.SimConnect));
                }
                else if (simObject is AISimObject_Helicopter)
                {
                    this.AIAircraft.Add(new QUAVELIN_AIHelicopter(simObject as AISimObject_Helicopter, null, this.SimConnect));
                }
            }
            foreach (AISimObject simObject in e.OldItems ?? new AISimObject[0])
            {
                foreach (QUAVELIN_AISimObject_Aviation aircraft in this.AIAircraft.Where(n => n.AISimObject == simObject).ToList())
                {
                    this.AIAircraft.Remove(aircraft);
                }
            }
        }
    }
}
