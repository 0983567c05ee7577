using GaltaRa.Connector.Interface;
using GaltaRa.Connector.SimObject;
using GaltaRa.TrafficController.Classes.Objects.AirportOperations;
using GaltaRa.TrafficController.Controller;
using GaltaRa.Utilities.General;

namespace GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles
{
    /// <summary>
    /// A catering truck. Sent to the aircraft it waits beside it, parks at the right front or back
    /// service door, raises its container for the catering time, lowers it and is then ready to
    /// move back to where it waited.
    /// </summary>
    class QUAVELIN_AIGroundVehicle_Catering : QUAVELIN_AIGroundVehicle
    {
        private const double CateringMinutes = 10;

        /// <summary>
        /// Door sill height in metres when the aircraft's doors are unknown.
        /// </summary>
        private const double DefaultDoorHeight = 3.5;

        private InitialData_Services_Catering initialData;
        private GeoPoint waitingPosition;
        private bool front;
        private bool raised;

        internal QUAVELIN_AIGroundVehicle_Catering(QUAVELIN_Airport airport, SimConnect_AIG simConnect) : base(VEHICLE_TYPE.CATERING, airport, simConnect)
        {
        }

        internal bool InPosition { get; set; }

        internal bool ReadyToMove { get; private set; }

        internal override void SetSimObject(AISimObject simObject)
        {
            base.SetSimObject(simObject);
            this.requestInitialData(DATA_DEFINITION_QUAVELIN.SERVICE_CATERING_INIT_VALUES);
        }

        internal void ParkFrontCateringTruck()
        {
            this.park(true);
        }

        internal void ParkBackCatering()
        {
            this.park(false);
        }

        /// <summary>
        /// Raises the container once; after the catering time it is lowered and the turnaround's
        /// side is done.
        /// </summary>
        internal void RiseContainer()
        {
            if (this.raised)
                return;

            QUAVELIN_Turnaround turnaround = this.ParkingSpot.Turnaround;
            InitialData_Services_Catering values = this.initialData;
            values.CATERINGTRUCK_ELEVATION_CURRENT = this.ParkingSpot.GetDoorHeight(0, this.front) ?? DefaultDoorHeight;
            this.SimConnect.SetDataOnSimObject(DATA_DEFINITION_QUAVELIN.SERVICE_CATERING_INIT_VALUES, this.AISimObject.ObjectID, values);
            this.raised = true;
            turnaround.CateringInProgress = true;
            this.runService(CateringMinutes, () =>
            {
                this.LowerContainer();
                this.ReadyToMove = true;
                turnaround.CateringInProgress = false;
                if (this.front)
                    turnaround.FrontCateringDone = true;
                else
                    turnaround.BackCateringDone = true;
            });
        }

        internal void LowerContainer()
        {
            if (!this.raised)
                return;

            this.SimConnect.SetDataOnSimObject(DATA_DEFINITION_QUAVELIN.SERVICE_CATERING_INIT_VALUES, this.AISimObject.ObjectID, this.initialData);
            this.raised = false;
        }

        internal void ReturnInitialFrontCateringPosition()
        {
            this.DriveTo(null, this.waitingPosition);
        }

        internal void ReturnInitialBackCateringPosition()
        {
            this.DriveTo(null, this.waitingPosition);
        }

        protected override void OnInitialData(object data)
        {
            this.initialData = (InitialData_Services_Catering)data;
        }

        private void park(bool front)
        {
            this.front = front;
            this.ReadyToMove = false;
            this.waitingPosition = this.FinalPosition;
            this.DriveTo(null, this.ParkingSpot.GetPosition(front ? 0.3 : -0.35, 0.15));
        }
    }
}
