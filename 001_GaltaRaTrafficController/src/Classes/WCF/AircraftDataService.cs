using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using GaltaRa.Common.FlightSimulator.Flightplans;
using GaltaRa.Connector.General;
using GaltaRa.TrafficController.Classes.Manager.Moduls;
using GaltaRa.TrafficController.Classes.Objects.Aviation;
using GaltaRa.TrafficController.Controller;
using GaltaRa.WCF.Services.QUAVELIN;

namespace GaltaRa.TrafficController.Classes.WCF
{
    /// <summary>
    /// Serves the aircraft the ALRAZO injector placed in the simulator. One instance serves every
    /// call; calls arrive on WCF's threads and only read the traffic lists. Times are minutes in
    /// the aircraft's rotation.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class AircraftDataService : IAircraftDataService
    {
        private readonly TCController tcc;

        /// <summary>
        /// Objects removed through this service; they are no longer listed, even while the
        /// simulator still reports them.
        /// </summary>
        private readonly HashSet<uint> removedObjectIDs = new HashSet<uint>();

        internal AircraftDataService(TCController tcc)
        {
            this.tcc = tcc;
        }

        private List<QUAVELIN_AISimObject_Aviation> injectedTraffic()
        {
            if (this.tcc.TrafficManager == null)
            {
                return new List<QUAVELIN_AISimObject_Aviation>();
            }
            lock (this.removedObjectIDs)
            {
                return this.tcc.TrafficManager.AIAircraft.ToList().Where(n => n.AISimObject != null && n.Registration != null && n.Injection_TrafficManager is ALRAZO_TrafficManager && !this.removedObjectIDs.Contains(n.AISimObject.ObjectID)).ToList();
            }
        }

        /// <summary>
        /// The flight shown is the aircraft's next one, or the one it flies; an aircraft parked
        /// before its next flight is set up has none, and its flight fields stay empty.
        /// </summary>
        public List<AircraftData> GetALRAZOInjectedTraffic()
        {
            List<AircraftData> traffic = new List<AircraftData>();
            foreach (QUAVELIN_AISimObject_Aviation aircraft in this.injectedTraffic())
            {
                AircraftData data = new AircraftData()
                {
                    ID = aircraft.AISimObject.ObjectID,
                    Title = aircraft.Registration.Title,
                    Registration = aircraft.Registration.Registration,
                    Airline = Path.GetFileNameWithoutExtension((aircraft.Registration.Variation.Schedule.Airline as Flightplan_Installed)?.DBEntry?.Filename ?? ""),
                    DelayReason = aircraft.Departure_Delay == null ? "" : aircraft.Departure_Delay.Reason.ToString(),
                };
                Leg leg = (aircraft.NextLeg ?? aircraft.CurrentLeg)?.Leg;
                if (leg != null)
                {
                    data.DepartureApt = leg.DepartureAirport.ID;
                    data.DestinationApt = leg.ArrivalAirport.ID;
                    data.STD = leg.STD.MinutesTotal;
                    data.STA = leg.STA.MinutesTotal;
                    data.ETD = aircraft.ETD == null ? leg.STD.MinutesTotal : aircraft.ETD.MinutesTotal;
                    data.ETA = aircraft.ETA == null ? leg.STA.MinutesTotal : aircraft.ETA.MinutesTotal;
                    data.Flightnumber = leg.Flightnumber;
                }
                traffic.Add(data);
            }
            return traffic;
        }

        public void RemoveALRAZOSimObject(uint objectID)
        {
            if (this.injectedTraffic().Any(n => n.AISimObject.ObjectID == objectID))
            {
                this.tcc.TrafficManager.SimConnect.AIRemoveObject(objectID, RequestIdentifier.QUAVELIN_TrafficManager_Remove);
                lock (this.removedObjectIDs)
                {
                    this.removedObjectIDs.Add(objectID);
                }
            }
        }

        public void ResetRemovedObjectIDs()
        {
            lock (this.removedObjectIDs)
            {
                this.removedObjectIDs.Clear();
            }
        }
    }
}
