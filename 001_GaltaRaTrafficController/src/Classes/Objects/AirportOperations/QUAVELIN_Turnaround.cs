using System.Linq;
using GaltaRa.Connector.AITraffic;
using GaltaRa.TrafficController.Classes.Objects.Airports;
using GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles;
using GaltaRa.TrafficController.Classes.Objects.Airports.Humans;
using GaltaRa.TrafficController.Classes.Objects.Aviation;
using GaltaRa.TrafficController.Classes.TrafficFiles;

namespace GaltaRa.TrafficController.Classes.Objects.AirportOperations
{
    enum TURNAROUND_TYPE
    {
        FULL_SERVIVE
    }

    /// <summary>
    /// The handling of one aircraft's stay at a stand, from arrival to pushback: which vehicles
    /// and staff serve it and how far each service has come. The time arguments t are the minutes
    /// left until the aircraft's departure. The vehicles and staff set the progress flags; the
    /// predicates say what the aircraft needs next.
    /// </summary>
    class QUAVELIN_Turnaround
    {
        /// <summary>
        /// Above this many minutes before departure the staff leave the aircraft alone.
        /// </summary>
        private const int LongtimeMinutes = 60;

        /// <summary>
        /// Services that have not started by this many minutes before departure are skipped.
        /// </summary>
        private const int LatestServiceMinutes = 15;

        private readonly QUAVELIN_AISimObject_Aviation aircraft;
        private readonly QUAVELIN_Leg current;
        private readonly QUAVELIN_Leg next;
        private int? totalPaxBoarded;

        internal QUAVELIN_Turnaround(QUAVELIN_AISimObject_Aviation aircraft, QUAVELIN_Leg current, QUAVELIN_Leg next, TURNAROUND_TYPE type)
        {
            this.aircraft = aircraft;
            this.current = current;
            this.next = next;
            this.ParkingSpot = (aircraft as QUAVELIN_AIAirplane).AssingedParking;
        }

        internal QUAVELIN_ParkingSpot ParkingSpot { get; private set; }

        internal QUAVELIN_AIGroundVehicle_FollowMe FollowMe { get; set; }
        internal QUAVELIN_AIGroundVehicle_RampAgent RampAgent_Vehicle { get; set; }
        internal QUAVELIN_AIHuman_RampAgent RampAgent_Human { get; set; }
        internal QUAVELIN_AIGroundVehicle_RampWorker RampWorker_Vehicle { get; set; }
        internal QUAVELIN_AIGroundVehicle_Stairs FirstFrontStairs { get; set; }
        internal QUAVELIN_AIGroundVehicle_Stairs BackStairs { get; set; }
        internal QUAVELIN_AIGroundVehicle_BaggageLoader FrontCargo { get; set; }
        internal QUAVELIN_AIGroundVehicle_BaggageLoader BackCargo { get; set; }
        internal QUAVELIN_AIGroundVehicle_Bus FrontBus { get; set; }
        internal QUAVELIN_AIGroundVehicle_Bus BackBus { get; set; }
        internal QUAVELIN_AIGroundVehicle_CrewBus CrewBus { get; set; }
        internal QUAVELIN_AIGroundVehicle_Cleaning CleaningCrew { get; set; }
        internal QUAVELIN_AIGroundVehicle_Catering FrontCatering { get; set; }
        internal QUAVELIN_AIGroundVehicle_Catering BackCatering { get; set; }
        internal QUAVELIN_AIGroundVehicle_Fuerltruck Fuerltruck { get; set; }
        internal QUAVELIN_AIGroundVehicle_TechnicalService TechicalService { get; set; }
        internal QUAVELIN_AIHuman_RampWorker RightWingWalker { get; set; }
        internal QUAVELIN_AIHuman_RampWorker LeftWingWalker { get; set; }

        internal int TotalPaxDeboarded { get; set; }

        /// <summary>
        /// Counts only once boarding has begun, so an empty next leg is not boarded on arrival.
        /// </summary>
        internal int TotalPaxBoarded
        {
            get { return this.totalPaxBoarded ?? 0; }
            set { this.totalPaxBoarded = value; }
        }

        internal bool DeboardingDone => this.TotalPaxDeboarded >= this.passengers(this.current);
        internal bool BoardingDone => this.totalPaxBoarded.HasValue && this.totalPaxBoarded >= this.passengers(this.next);
        internal bool AwaitingDeboarding { get; set; }
        internal bool AwaitingBoarding { get; set; }
        internal bool AwaitingCatering { get; set; }
        internal bool DeboardingInProgress { get; set; }
        internal bool BoardingInProgress { get; set; }
        internal bool CrewDeboarded { get; set; }
        internal bool CrewBoarded { get; set; }
        internal bool CrewDebordingInProgress { get; set; }
        internal bool CrewBordingInProgress { get; set; }
        internal bool CleaningDone { get; set; }
        internal bool CleaningInProgress { get; set; }
        internal bool CateringSkiped { get; set; }
        internal bool FrontCateringDone { get; set; }
        internal bool BackCateringDone { get; set; }
        internal bool CateringInProgress { get; set; }
        internal bool RefuelingSkiped { get; set; }
        internal bool RefuelingDone { get; set; }
        internal bool RefuelingInProgress { get; set; }
        internal bool TechicalServiceDone { get; set; }
        internal bool TechicalServiceInProgress { get; set; }
        internal bool PreflightWalkaroundDone { get; set; }

        /// <summary>
        /// Set once the aircraft has been pushed back; the stand is free when it moves on.
        /// </summary>
        internal bool PushedBack { get; set; }

        /// <summary>
        /// Passengers still to deboard that no bus at the aircraft carries.
        /// </summary>
        internal bool RequiresNewDeboardingBus => this.TotalPaxDeboarded + this.busSeats() < this.passengers(this.current);

        internal bool RequiresNewBoardingBus => !this.BoardingDone && this.TotalPaxBoarded + this.busSeats() < this.passengers(this.next);

        internal bool IsInLongtimeTurnaroundState(int t)
        {
            return t > LongtimeMinutes;
        }

        internal bool IsFollowMeCarAvailable()
        {
            return this.readyVehicles(VEHICLE_TYPE.FOLLOW_ME);
        }

        /// <summary>
        /// Staff are at the aircraft from arrival until deboarding is done, and again from the end
        /// of a long stay until the pushback.
        /// </summary>
        internal bool RequiresRampAgent(int t)
        {
            return this.RampAgent_Vehicle == null && !this.isDeparting() && (!this.DeboardingDone || !this.IsInLongtimeTurnaroundState(t));
        }

        internal bool RequiresRampWorker(int t)
        {
            return this.RampWorker_Vehicle == null && !this.isDeparting() && (!this.DeboardingDone || !this.IsInLongtimeTurnaroundState(t));
        }

        /// <summary>
        /// Front stairs stay at a stand without jetway for the whole stay.
        /// </summary>
        internal bool RequiresFrontStairs()
        {
            return this.FirstFrontStairs == null && !this.ParkingSpot.HasJetway && !this.isDeparting() && this.ParkingSpot.Airport.CountStairsVehicles > 0;
        }

        /// <summary>
        /// Back stairs serve deboarding and boarding of larger aircraft.
        /// </summary>
        internal bool RequiresBackStairs(int t)
        {
            return this.BackStairs == null && !this.ParkingSpot.HasJetway && !this.isDeparting() && this.isLarge() && this.ParkingSpot.Airport.CountStairsVehicles > 0 && (!this.DeboardingDone || !this.IsInLongtimeTurnaroundState(t));
        }

        internal bool RequiresFrontBaggageLoader(int t)
        {
            return this.FrontCargo == null && !this.isWidebody() && this.requiresLoader(true) && (!this.DeboardingDone || !this.IsInLongtimeTurnaroundState(t));
        }

        internal bool RequiresBackBaggageLoader(int t)
        {
            return this.BackCargo == null && !this.isWidebody() && this.requiresLoader(false) && (!this.DeboardingDone || !this.IsInLongtimeTurnaroundState(t));
        }

        /// <summary>
        /// Container loaders of wide-body aircraft stay for the whole stay.
        /// </summary>
        internal bool RequiresFrontULDLoader()
        {
            return this.FrontCargo == null && this.isWidebody() && this.requiresLoader(true);
        }

        internal bool RequiresBackULDLoader()
        {
            return this.BackCargo == null && this.isWidebody() && this.requiresLoader(false);
        }

        internal bool IsBusDeBoarding()
        {
            return !this.ParkingSpot.HasJetway && this.ParkingSpot.Airport.CountBusVehicles > 0;
        }

        internal bool IsCrewBusAvailable()
        {
            return this.readyVehicles(VEHICLE_TYPE.CREWBUS);
        }

        /// <summary>
        /// The crew changes only during a long stay: off after the passengers, on before departure.
        /// </summary>
        internal bool IsReadyForCrewDeboarding(int t)
        {
            return this.DeboardingDone && !this.CrewDeboarded && this.IsInLongtimeTurnaroundState(t);
        }

        internal bool IsReadyForCrewBoarding(int t)
        {
            return this.CrewDeboarded && !this.CrewBoarded && !this.IsInLongtimeTurnaroundState(t);
        }

        internal bool IsReadyForCleaning(int t)
        {
            return this.DeboardingDone && t > LatestServiceMinutes;
        }

        internal bool IsCateringRequired(int t)
        {
            return this.next != null && this.next.CateringRequired && (t > LatestServiceMinutes || this.FrontCatering != null || this.BackCatering != null);
        }

        /// <summary>
        /// From deboarding on, the aircraft waits for its catering trucks.
        /// </summary>
        internal bool IsReadyForCatering(int t)
        {
            if (this.DeboardingDone && !this.CateringSkiped)
                this.AwaitingCatering = true;
            return this.AwaitingCatering;
        }

        internal bool IsFrontCateringAvailable()
        {
            return this.ParkingSpot.Airport.Vehicles.Any(n => n.Type == VEHICLE_TYPE.CATERING);
        }

        /// <summary>
        /// Only larger aircraft are catered at the back door too.
        /// </summary>
        internal bool IsBackCateringAvailable()
        {
            return this.isLarge() && this.IsFrontCateringAvailable();
        }

        internal bool RequiresFuel(int t)
        {
            return this.next != null && this.next.RefuelingRequired && this.ParkingSpot.Airport.Vehicles.Any(n => n.Type == VEHICLE_TYPE.FUELTRUCK) && (t > LatestServiceMinutes || this.Fuerltruck != null);
        }

        internal bool IsReadyForFuel(int t)
        {
            return this.DeboardingDone && !this.IsInLongtimeTurnaroundState(t);
        }

        internal bool RequiresPreflightWalksaround(int t)
        {
            return !this.PreflightWalkaroundDone && t <= 30 && t > 5;
        }

        private bool isDeparting()
        {
            AI_TRAFFIC_STATE state = this.aircraft.AISimObject.AI_TRAFFIC_STATE;
            return this.BoardingDone || this.PushedBack || state == AI_TRAFFIC_STATE.AWAITING_PUSHBACK_REQUEST || state == AI_TRAFFIC_STATE.AWAITING_PUSHBACK_TUG || state == AI_TRAFFIC_STATE.AWAITING_PUSHBACK || state == AI_TRAFFIC_STATE.AIRCRAFT_PUSHBACK;
        }

        /// <summary>
        /// Aircraft with a cargo door on that side of their centre, at an airport with loaders.
        /// </summary>
        private bool requiresLoader(bool front)
        {
            return !this.isDeparting() && this.ParkingSpot.Airport.CountBaggageLoaderVehicles > 0 && this.aircraft.SimObjectInfo != null
                && this.aircraft.SimObjectInfo.InteractionPoints.Any(n => n.Type == 1 && (n.OffsetZ > 0) == front);
        }

        private bool readyVehicles(VEHICLE_TYPE type)
        {
            return this.ParkingSpot.Airport.Vehicles.Any(n => n.Type == type && n.AISimObject != null && n.ReadyForOrders);
        }

        private int busSeats()
        {
            return ((this.FrontBus != null ? 1 : 0) + (this.BackBus != null ? 1 : 0)) * QUAVELIN_AIGroundVehicle_Bus.Capacity;
        }

        private int passengers(QUAVELIN_Leg leg)
        {
            return leg == null ? 0 : leg.Passengers;
        }

        private bool isLarge()
        {
            return System.Math.Max(this.passengers(this.current), this.passengers(this.next)) > 150;
        }

        private bool isWidebody()
        {
            return System.Math.Max(this.passengers(this.current), this.passengers(this.next)) > 250;
        }
    }
}
