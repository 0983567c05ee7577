using System.Linq;
using GaltaRa.Common.FlightSimulator.Airports;
using GaltaRa.TrafficController.Classes.Objects.AirportOperations;
using GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles;
using GaltaRa.TrafficController.Classes.Objects.Aviation;
using GaltaRa.Utilities.General;

namespace GaltaRa.TrafficController.Classes.Objects.Airports
{
    /// <summary>
    /// A stand of a managed airport: the aircraft parked on it, its turnaround and the places
    /// around it where the ground vehicles work. Places are measured from the parked aircraft
    /// (from the stand itself while it is empty), in stand radii, ahead along its heading and to
    /// its right. A stand of type Service is a vehicle parking place; its Vehicle is the vehicle
    /// that holds it.
    /// </summary>
    class QUAVELIN_ParkingSpot : Parking_FlightSimulator
    {
        /// <summary>
        /// One metre in nautical miles, the unit of GeoPoint distances.
        /// </summary>
        internal const double Metre = 0.0005399568034557236d;

        internal QUAVELIN_ParkingSpot(Parking_FlightSimulator parking, QUAVELIN_Airport airport)
        {
            this.Name = parking.Name;
            this.Number = parking.Number;
            this.Suffix = parking.Suffix;
            this.Location = parking.Location;
            this.Index = parking.Index;
            this.Type = parking.Type;
            this.HasJetway = parking.HasJetway;
            this.Radius = parking.Radius;
            this.Airport = airport;
        }

        internal QUAVELIN_Airport Airport { get; private set; }

        internal QUAVELIN_TaxiwayPoint_Parking TaxiwayPoint { get; set; }

        /// <summary>
        /// The aircraft using the stand; null while it is free.
        /// </summary>
        internal QUAVELIN_AISimObject_Aviation AssignedSimObject { get; set; }

        internal QUAVELIN_Turnaround Turnaround { get; set; }

        internal QUAVELIN_AIGroundVehicle Vehicle { get; set; }

        /// <summary>
        /// The taxi point where the stand's parking path starts.
        /// </summary>
        internal QUAVELIN_TaxiwayPoint EntryPoint { get; private set; }

        /// <summary>
        /// True heading of an aircraft parked on the stand: the direction of its parking path.
        /// </summary>
        internal double Heading { get; private set; }

        internal QUAVELIN_ParkingSpot VehicleParkingSpot_InnerRight { get; private set; }

        internal QUAVELIN_ParkingSpot VehicleParkingSpot_OuterRight { get; private set; }

        internal GeoPoint RightFrontInner => this.GetPosition(0.6, 0.35);

        internal GeoPoint RightFrontOuter => this.GetPosition(0.6, 0.7);

        internal GeoPoint StandByFrontLeftCargoPosition => this.GetPosition(0.25, -0.4);

        internal GeoPoint StandByFrontRightCargoPosition => this.GetPosition(0.25, 0.4);

        internal GeoPoint StandByBackLeftCargoPosition => this.GetPosition(-0.3, -0.4);

        internal GeoPoint StandByBackRightCargoPosition => this.GetPosition(-0.3, 0.4);

        /// <summary>
        /// Takes heading and entry point from the parking path ending at the stand, and the nearest
        /// vehicle parking places within one radius of the two right front places.
        /// </summary>
        internal void SetupManouverArea()
        {
            QUAVELIN_Taxiway path = this.TaxiwayPoint.ConnectedTaxiways.Last(n => n.Type == 3);
            this.EntryPoint = path.Start;
            this.Heading = path.Start.Location.heading(this.Location);
            this.VehicleParkingSpot_InnerRight = this.nearestVehicleParkingSpot(this.RightFrontInner, null);
            this.VehicleParkingSpot_OuterRight = this.nearestVehicleParkingSpot(this.RightFrontOuter, this.VehicleParkingSpot_InnerRight);
        }

        internal GeoPoint GetInitialFirstFrontStairsPosition()
        {
            return this.doorPosition(0, true, -3) ?? this.GetPosition(0.35, -0.3);
        }

        internal GeoPoint GetInitialBackStairsPosition()
        {
            return this.doorPosition(0, false, -3) ?? this.GetPosition(-0.4, -0.3);
        }

        /// <summary>
        /// Beside the front or back cargo door on the given side, where a loader docks.
        /// </summary>
        internal GeoPoint GetCargoDoorPosition(bool front, bool left)
        {
            return this.doorPosition(1, front, left ? -2 : 2) ?? this.GetPosition(front ? 0.25 : -0.3, left ? -0.15 : 0.15);
        }

        /// <summary>
        /// Height above the ground in metres of the front or back door of the type (0 main, 1
        /// cargo); null when the aircraft model's doors are unknown.
        /// </summary>
        internal double? GetDoorHeight(byte type, bool front)
        {
            QUAVELIN_InteractivePoint door = this.door(type, front);
            if (door == null)
                return null;
            return door.Info.OffsetY + this.AssignedSimObject.SimObjectInfo.StaticCGHeigt;
        }

        /// <summary>
        /// The place forward and right radii from the parked aircraft (the stand while empty).
        /// </summary>
        internal GeoPoint GetPosition(double forward, double right)
        {
            if (this.AssignedSimObject != null && this.AssignedSimObject.AISimObject != null && this.AssignedSimObject.AISimObject.CurrentLocation != null)
            {
                return Offset(this.AssignedSimObject.AISimObject.CurrentLocation, this.AssignedSimObject.AISimObject.PLANE_HEADING_DEGREES_TRUE, forward * this.Radius, right * this.Radius);
            }
            return Offset(this.Location, this.Heading, forward * this.Radius, right * this.Radius);
        }

        /// <summary>
        /// The point forward metres along the heading from origin and right metres to its right.
        /// </summary>
        internal static GeoPoint Offset(GeoPoint origin, double heading, double forward, double right)
        {
            GeoPoint ahead = forward == 0 ? origin : new GeoPoint(origin, heading, forward * Metre);
            return right == 0 ? ahead : new GeoPoint(ahead, heading + 90, right * Metre);
        }

        /// <summary>
        /// A door's place moved out metres to its right (negative: left); null without the model's
        /// doors.
        /// </summary>
        private GeoPoint doorPosition(byte type, bool front, double outward)
        {
            QUAVELIN_InteractivePoint door = this.door(type, front);
            if (door == null)
                return null;
            return Offset(door.GetLocation(), this.AssignedSimObject.AISimObject.PLANE_HEADING_DEGREES_TRUE, 0, outward);
        }

        /// <summary>
        /// The foremost interaction point of the type ahead of the aircraft's centre, or the
        /// rearmost behind it.
        /// </summary>
        private QUAVELIN_InteractivePoint door(byte type, bool front)
        {
            if (this.AssignedSimObject == null || this.AssignedSimObject.AISimObject == null || this.AssignedSimObject.SimObjectInfo == null)
                return null;
            var doors = this.AssignedSimObject.InteractivePoints.Where(n => n.Info.Type == type && (n.Info.OffsetZ > 0) == front).OrderBy(n => n.Info.OffsetZ);
            return front ? doors.LastOrDefault() : doors.FirstOrDefault();
        }

        private QUAVELIN_ParkingSpot nearestVehicleParkingSpot(GeoPoint place, QUAVELIN_ParkingSpot other)
        {
            return this.Airport.ParkingSpots.OfType<QUAVELIN_ParkingSpot>()
                .Where(n => n.Type == ParkingType.Service && n != other && n.Location.distance(place) < this.Radius * Metre)
                .OrderBy(n => n.Location.distance(place)).FirstOrDefault();
        }
    }
}
