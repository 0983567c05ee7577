/*
 * Moves a loader between its waiting place beside an aircraft and the aircraft's cargo door. Once
 * the simulator has created the vehicle, it asks once for its service values, and OnInitialData
 * keeps them. Docking drives to the door, raises the ramp end to the door sill and sets raised.
 * Undocking writes the kept values back, then drives to where the loader stood before docking. The
 * raised flag pairs the two calls: a second dock does nothing, and an undock without a dock only
 * clears Docked.
 */
using GaltaRa.Connector.Interface;
using GaltaRa.Connector.SimObject;
using GaltaRa.TrafficController.Controller;
using GaltaRa.Utilities.General;

namespace GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles
{
    /// <summary>
    /// A belt or container loader. It waits beside the aircraft; docked, it stands at the cargo
    /// door with its ramp raised to the door; undocked, it lowers the ramp and backs off to where
    /// it waited.
    /// </summary>
    class QUAVELIN_AIGroundVehicle_BaggageLoader : QUAVELIN_AIGroundVehicle
    {
        /// <summary>
        /// Door sill height in metres when the aircraft's doors are unknown.
        /// </summary>
        private const double DefaultDoorHeight = 2;

        /// <summary>
        /// Read only by dock: LEFT_FRONT or LEFT_BACK passes left as true to GetCargoDoorPosition,
        /// and any other value passes false.
        /// </summary>
        internal CargoDoorPosition cargoDoorPosition;

        private InitialData_Services_BaggageLoader initialData;
        private GeoPoint standByPosition;
        private bool raised;

        internal QUAVELIN_AIGroundVehicle_BaggageLoader(QUAVELIN_Airport airport, SimConnect_AIG simConnect) : base(VEHICLE_TYPE.BAG_LOADER, airport, simConnect)
        {
        }

        internal bool InPosition { get; set; }

        internal bool Docked { get; set; }

        internal override void SetSimObject(AISimObject simObject)
        {
            base.SetSimObject(simObject);
            this.requestInitialData(DATA_DEFINITION_QUAVELIN.SERVICE_BAGGAGE_INIT_VALUES);
        }

        internal void DockFrontCargoLoader(QUAVELIN_ParkingSpot spot)
        {
            this.dock(spot, true);
        }

        internal void DockBackCargoLoader(QUAVELIN_ParkingSpot spot)
        {
            this.dock(spot, false);
        }

        internal void UndockFrontCargoLoader(QUAVELIN_ParkingSpot spot)
        {
            this.undock();
        }

        internal void UndockBackCargoLoader(QUAVELIN_ParkingSpot spot)
        {
            this.undock();
        }

        protected override void OnInitialData(object data)
        {
            this.initialData = (InitialData_Services_BaggageLoader)data;
        }

        private void dock(QUAVELIN_ParkingSpot spot, bool front)
        {
            // While raised, FinalPosition is the door, so a second dock would overwrite the
            // waiting place with it.
            if (this.raised || spot.Turnaround.BoardingDone)
                return;

            this.standByPosition = this.FinalPosition;
            bool left = this.cargoDoorPosition == CargoDoorPosition.LEFT_FRONT || this.cargoDoorPosition == CargoDoorPosition.LEFT_BACK;
            this.DriveTo(null, spot.GetCargoDoorPosition(front, left));
            InitialData_Services_BaggageLoader values = this.initialData;
            // The sill height comes from interaction point type 1 on that side; when GetDoorHeight
            // gives null, the ramp goes to 2 metres.
            values.BAGGAGELOADER_END_RAMP_Y = spot.GetDoorHeight(1, front) ?? DefaultDoorHeight;
            this.SimConnect.SetDataOnSimObject(DATA_DEFINITION_QUAVELIN.SERVICE_BAGGAGE_INIT_VALUES, this.AISimObject.ObjectID, values);
            this.raised = true;
        }

        private void undock()
        {
            this.Docked = false;
            if (!this.raised)
                return;

            // Writing back the values received at creation lowers the ramp before the loader
            // drives off.
            this.SimConnect.SetDataOnSimObject(DATA_DEFINITION_QUAVELIN.SERVICE_BAGGAGE_INIT_VALUES, this.AISimObject.ObjectID, this.initialData);
            this.DriveTo(null, this.standByPosition);
            this.raised = false;
        }
    }
}
