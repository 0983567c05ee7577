using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GaltaRa.Connector.General;
using GaltaRa.Connector.Interface;
using GaltaRa.Connector.SimObject;
using GaltaRa.TrafficController.Classes.Objects.Airports.AirportTraffic;
using GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles;
using GaltaRa.Utilities.General;

namespace GaltaRa.TrafficController.Classes.Objects.Airports.Humans
{
    /// <summary>
    /// A person on the apron, an object of the simulator while Spawned. Staff belong to a car:
    /// they get out beside it and walk to their place, and walk back and get in again.
    /// </summary>
    abstract class QUAVELIN_AIHuman : QUAVELIN_AISimObject
    {
        /// <summary>
        /// 1.4 m/s.
        /// </summary>
        private const double WalkingKnots = 2.7;

        private readonly QUAVELIN_AIGroundVehicle car;
        private List<GeoPoint> route = new List<GeoPoint>();
        private Timer timer;

        protected QUAVELIN_AIHuman(QUAVELIN_AIGroundVehicle car, SimConnect_AIG simConnect)
        {
            this.car = car;
            this.SimConnect = simConnect;
        }

        internal bool Spawned { get; private set; }

        /// <summary>
        /// Where the person is going or stands.
        /// </summary>
        internal GeoPoint Position { get; private set; }

        /// <summary>
        /// Gets out of the car, or is already out, and walks to the place.
        /// </summary>
        internal void SpawnAt(GeoPoint place)
        {
            this.Spawn(this.carLocation(), place);
        }

        /// <summary>
        /// Walks back to the car and gets in; the car waits at its stand until it is sent home.
        /// Nothing more happens while the person is on the way or already in.
        /// </summary>
        internal void ReturnToCar()
        {
            this.car.Operateion_State = VEHICLE_OPERTAION_STATE.STAND_BY;
            if (!this.Spawned || this.timer != null)
                return;

            GeoPoint from = this.Position;
            this.WalkTo(this.carLocation());
            this.after(from.distance(this.Position) / WalkingKnots * 60, this.Despawn);
        }

        /// <summary>
        /// The object the simulator created for the person; one created after the person was
        /// gone again is removed.
        /// </summary>
        internal void SetSimObject(AISimObject simObject)
        {
            this.AISimObject = simObject;
            if (!this.Spawned)
            {
                this.Despawn();
                return;
            }
            this.sendRoute();
        }

        /// <summary>
        /// Appears at the point and walks the route.
        /// </summary>
        protected void Spawn(GeoPoint at, params GeoPoint[] route)
        {
            this.stopTimer();
            if (!this.Spawned)
            {
                this.Spawned = true;
                this.Position = at;
                QUAVELIN_GroundVehicle.Create(this, this.SimConnect, new DATA_INITPOSITION { Latitude = at.getLAT(), Longitude = at.getLON(), Heading = at.heading(route.Last()), OnGround = 1 });
            }
            this.WalkTo(route);
        }

        /// <summary>
        /// A walk to where the person already goes is not sent again.
        /// </summary>
        internal void WalkTo(params GeoPoint[] route)
        {
            if (route.Length == 1 && this.Position != null && this.Position.distance(route[0]) < QUAVELIN_ParkingSpot.Metre)
                return;

            this.route = route.ToList();
            this.Position = route.Last();
            this.sendRoute();
        }

        protected void Despawn()
        {
            this.stopTimer();
            this.Spawned = false;
            if (this.AISimObject != null)
            {
                this.SimConnect.AIRemoveObject(this.AISimObject.ObjectID, RequestIdentifier.AIRCRAFT);
                this.AISimObject = null;
            }
        }

        /// <summary>
        /// Runs the action after the minutes, unless the person spawns again or goes first.
        /// </summary>
        protected void after(double minutes, Action action)
        {
            this.stopTimer();
            this.timer = new Timer(state => action(), null, TimeSpan.FromMinutes(minutes), Timeout.InfiniteTimeSpan);
        }

        private GeoPoint carLocation()
        {
            return this.car.AISimObject != null ? this.car.AISimObject.CurrentLocation : this.car.InjectionLocation;
        }

        private void sendRoute()
        {
            if (this.AISimObject == null || this.route.Count == 0)
                return;

            this.SimConnect.AISetWaypoints(this.AISimObject.ObjectID, this.route.Select(n => new DATA_WAYPOINT { Latitude = n.getLAT(), Longitude = n.getLON(), Speed = WalkingKnots, OnGround = true }));
        }

        private void stopTimer()
        {
            Timer running = this.timer;
            this.timer = null;
            if (running != null)
                running.Dispose();
        }
    }
}
