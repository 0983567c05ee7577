/*
 * Stairs raise their ramp to the aircraft's front or back main door and lower it again. After the
 * sim object is set, the simulator's starting values are requested and kept. Docking writes a copy
 * with the door height as ramp elevation; undocking writes the kept values back. The raised flag
 * pairs each dock with one undock.
 */
using GaltaRa.Connector.Interface;
using GaltaRa.Connector.SimObject;
using GaltaRa.TrafficController.Controller;

namespace GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles
{
    /// <summary>
    /// Passenger stairs: docked, the ramp is raised to the aircraft's door; undocked, it is back
    /// at the values the simulator gave the vehicle.
    /// </summary>
    class QUAVELIN_AIGroundVehicle_Stairs : QUAVELIN_AIGroundVehicle
    {
        /// <summary>
        /// The simulator's starting values for the stairs object. Undock writes them back to
        /// restore the ramp.
        /// </summary>
        private InitialData_Services_Stairs initialData;
        /// <summary>
        /// True between a dock that wrote a raised elevation and the next undock. It keeps dock
        /// from writing twice and undock from writing when nothing was raised.
        /// </summary>
        private bool raised;

        internal QUAVELIN_AIGroundVehicle_Stairs(QUAVELIN_Airport airport, SimConnect_AIG simConnect) : base(VEHICLE_TYPE.STAIRS, airport, simConnect)
        {
        }

        internal bool InPosition { get; set; }

        internal bool Docked { get; set; }

        internal override void SetSimObject(AISimObject simObject)
        {
            base.SetSimObject(simObject);
            // OnInitialData stores the reply, and both dock and undock send those values.
            this.requestInitialData(DATA_DEFINITION_QUAVELIN.SERVICE_STAIRS_INIT_VALUES);
        }

        internal void DockFirstFrontStairs(QUAVELIN_ParkingSpot spot)
        {
            this.dock(spot, true);
        }

        internal void DockBackStairs(QUAVELIN_ParkingSpot spot)
        {
            this.dock(spot, false);
        }

        internal void UndockFirstFrontStairs(QUAVELIN_ParkingSpot spot)
        {
            this.undock();
        }

        internal void UndockBackStairs(QUAVELIN_ParkingSpot spot)
        {
            this.undock();
        }

        protected override void OnInitialData(object data)
        {
            this.initialData = (InitialData_Services_Stairs)data;
        }

        /// <summary>
        /// Not once boarding is done: the aircraft is about to leave.
        /// </summary>
        private void dock(QUAVELIN_ParkingSpot spot, bool front)
        {
            if (this.raised || spot.Turnaround.BoardingDone)
                return;

            InitialData_Services_Stairs values = this.initialData;
            // The height comes from the main (type 0) door at the front or back. When the model's
            // doors are unknown, the ramp's own end position Y is used instead.
            values.BOARDINGRAMP_ELEVATION_CURRENT = spot.GetDoorHeight(0, front) ?? values.BOARDINGRAMP_END_POSITION_Y;
            this.SimConnect.SetDataOnSimObject(DATA_DEFINITION_QUAVELIN.SERVICE_STAIRS_INIT_VALUES, this.AISimObject.ObjectID, values);
            this.raised = true;
        }

        private void undock()
        {
            // Docked is cleared even when the ramp was never raised.
            this.Docked = false;
            if (!this.raised)
                return;

            this.SimConnect.SetDataOnSimObject(DATA_DEFINITION_QUAVELIN.SERVICE_STAIRS_INIT_VALUES, this.AISimObject.ObjectID, this.initialData);
            this.raised = false;
        }
    }
}
