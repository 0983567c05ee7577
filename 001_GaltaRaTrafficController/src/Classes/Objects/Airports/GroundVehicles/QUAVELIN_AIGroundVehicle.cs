using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using GaltaRa.Connector.Interface;
using GaltaRa.Connector.SimObject;
using GaltaRa.TrafficController.Classes.Objects.Airports.AirportTraffic;
using GaltaRa.TrafficController.Controller;
using GaltaRa.Utilities.General;

namespace GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles
{
    /// <summary>
    /// A service vehicle of a managed airport. Its home is the start of a vehicle path; sent to a
    /// stand it drives there along the airport's taxi graph, keeping to vehicle paths, and when its
    /// duty ends it drives home the same way. A service it runs at an aircraft takes its time in
    /// minutes and then reports to the stand's turnaround.
    /// </summary>
    abstract class QUAVELIN_AIGroundVehicle : QUAVELIN_AISimObject
    {
        private const double RouteSpeedKnots = 15;
        private const double ArrivalSpeedKnots = 5;

        /// <summary>
        /// Metres from FinalPosition at which the vehicle counts as arrived.
        /// </summary>
        private const double ArrivedMetres = 3;

        private Timer serviceTimer;
        private QUAVELIN_TaxiwayPoint targetPoint;

        protected QUAVELIN_AIGroundVehicle(VEHICLE_TYPE type, QUAVELIN_Airport airport, SimConnect_AIG simConnect)
        {
            this.Type = type;
            this.AssignedAirport = airport;
            this.SimConnect = simConnect;
        }

        internal VEHICLE_TYPE Type { get; private set; }

        internal QUAVELIN_Airport AssignedAirport { get; private set; }

        internal VEHICLE_OPERTAION_STATE Operateion_State { get; set; }

        /// <summary>
        /// The stand the vehicle is on duty at; null when it is free.
        /// </summary>
        internal QUAVELIN_ParkingSpot ParkingSpot { get; set; }

        internal GeoPoint InjectionLocation { get; set; }

        /// <summary>
        /// Where the vehicle is driving to or standing.
        /// </summary>
        internal GeoPoint FinalPosition { get; set; }

        /// <summary>
        /// The vehicle parking place it holds at its stand.
        /// </summary>
        internal QUAVELIN_ParkingSpot CurrentVehicleSpotAtGate { get; set; }

        /// <summary>
        /// In the simulator and on no duty: parked at home, on its way there, or not yet moved.
        /// </summary>
        internal bool ReadyForOrders => this.AISimObject != null && this.ParkingSpot == null
            && (this.Operateion_State == VEHICLE_OPERTAION_STATE.INIT || this.Operateion_State == VEHICLE_OPERTAION_STATE.PARKED || this.Operateion_State == VEHICLE_OPERTAION_STATE.RETURNING);

        /// <summary>
        /// A vehicle in the simulator without duty is NotActive.
        /// </summary>
        internal QUAVELIN_GroundVehicle.VehicleStatus Status => this.AISimObject != null && this.ParkingSpot == null ? QUAVELIN_GroundVehicle.VehicleStatus.NotActive : QUAVELIN_GroundVehicle.VehicleStatus.Active;

        /// <summary>
        /// The object the simulator created for the vehicle. An order given before it existed is
        /// driven now.
        /// </summary>
        internal virtual void SetSimObject(AISimObject simObject)
        {
            this.AISimObject = simObject;
            simObject.PropertyChanged += this.simObject_PropertyChanged;
            if (this.FinalPosition != null && this.FinalPosition != this.InjectionLocation)
                this.DriveTo(this.targetPoint, this.FinalPosition);
        }

        /// <summary>
        /// Puts the vehicle on duty at the stand and drives it to the position there.
        /// </summary>
        internal void SendTo(QUAVELIN_ParkingSpot spot, GeoPoint position)
        {
            this.ParkingSpot = spot;
            this.Operateion_State = VEHICLE_OPERTAION_STATE.ACTIVE;
            this.DriveTo(this.AssignedAirport.GetNearestTaxiwayPoint(position), position);
        }

        /// <summary>
        /// Ends the duty: gives up the stand and its parking place and drives home. Calling it
        /// again on the way changes nothing.
        /// </summary>
        internal void SetInactiveDuty()
        {
            this.stopService();
            if (this.CurrentVehicleSpotAtGate != null)
            {
                this.CurrentVehicleSpotAtGate.Vehicle = null;
                this.CurrentVehicleSpotAtGate = null;
            }
            this.ParkingSpot = null;
            if (this.Operateion_State == VEHICLE_OPERTAION_STATE.RETURNING || this.Operateion_State == VEHICLE_OPERTAION_STATE.PARKED)
                return;

            this.Operateion_State = VEHICLE_OPERTAION_STATE.RETURNING;
            QUAVELIN_TaxiwayPoint home = this.AssignedAirport.Taxiways.OfType<QUAVELIN_Taxiway>().Where(n => n.Type == 6 && n.Start != null).Select(n => n.Start)
                .OrderBy(n => n.Location.distance(this.InjectionLocation)).FirstOrDefault();
            this.DriveTo(home, home != null ? home.Location : this.InjectionLocation);
        }

        /// <summary>
        /// Sends the route to the target: along the taxi graph from the point nearest the vehicle
        /// to the given point, then straight on to the target.
        /// </summary>
        protected void DriveTo(QUAVELIN_TaxiwayPoint point, GeoPoint target)
        {
            this.FinalPosition = target;
            this.targetPoint = point;
            if (this.AISimObject == null)
                return;

            List<GeoPoint> route = new List<GeoPoint>();
            QUAVELIN_TaxiwayPoint start = this.AssignedAirport.GetNearestTaxiwayPoint(this.AISimObject.CurrentLocation);
            if (start != null && point != null)
            {
                route.AddRange(this.AssignedAirport.GetShortestPathAstar(start, point, false, true).Select(n => n.Location));
            }
            route.Add(target);
            this.SimConnect.AISetWaypoints(this.AISimObject.ObjectID, route.Select((n, i) => new DATA_WAYPOINT
            {
                Latitude = n.getLAT(),
                Longitude = n.getLON(),
                Speed = i == route.Count - 1 ? ArrivalSpeedKnots : RouteSpeedKnots,
                OnGround = true
            }));
        }

        /// <summary>
        /// Called when the vehicle reaches FinalPosition. A vehicle back home is parked.
        /// </summary>
        protected virtual void OnArrival()
        {
            if (this.Operateion_State == VEHICLE_OPERTAION_STATE.RETURNING)
                this.Operateion_State = VEHICLE_OPERTAION_STATE.PARKED;
        }

        /// <summary>
        /// Runs done once the service's minutes have passed; a new service or the end of the duty
        /// cancels it.
        /// </summary>
        protected void runService(double minutes, Action done)
        {
            this.stopService();
            this.serviceTimer = new Timer(state =>
            {
                this.stopService();
                done();
            }, null, TimeSpan.FromMinutes(minutes), Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Asks the simulator for the vehicle's service values; they come to OnInitialData.
        /// </summary>
        protected void requestInitialData(DATA_DEFINITION_QUAVELIN definition)
        {
            this.SimConnect.RecvSimobjectData += this.simConnect_RecvSimobjectData;
            this.SimConnect.RequestDataOnSimObject(REQUEST_IDENTIFIER_QUAVELIN.REQUEST_DATA_SERVICE_GROUNDVEHICLE, definition, this.AISimObject.ObjectID, PERIOD.ONCE);
        }

        protected virtual void OnInitialData(object data)
        {
        }

        private void stopService()
        {
            Timer timer = this.serviceTimer;
            this.serviceTimer = null;
            if (timer != null)
                timer.Dispose();
        }

        private void simConnect_RecvSimobjectData(object sender, EventArgs e)
        {
            RECV_SIMOBJECT_DATA message = e as RECV_SIMOBJECT_DATA;
            if (message.RequestID != (uint)REQUEST_IDENTIFIER_QUAVELIN.REQUEST_DATA_SERVICE_GROUNDVEHICLE || message.ObjectID != this.AISimObject.ObjectID)
                return;

            this.SimConnect.RecvSimobjectData -= this.simConnect_RecvSimobjectData;
            this.OnInitialData(message.Data);
        }

        private void simObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AISimObject.CurrentLocation) && this.FinalPosition != null && this.AISimObject.CurrentLocation.distance(this.FinalPosition) < ArrivedMetres * QUAVELIN_ParkingSpot.Metre)
                this.OnArrival();
        }
    }
}
