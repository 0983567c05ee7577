/*
 * Plain data holders for ground service vehicle geometry: catering truck, boarding stairs and
 * baggage loader elevations and Y/Z positions, all stored as doubles and carrying no behaviour.
 */
namespace GaltaRa.TrafficController.Controller
{
    /// <summary>
    /// These are value types, so each copy is independent and any property left unset reads as 0.
    /// </summary>
    public struct InitialData_Services_Catering
    {
        public double CATERINGTRUCK_AIRCRAFT_DOOR_CONTACT_OFFSET_Z { get; set; }
        public double CATERINGTRUCK_ELEVATION_CURRENT { get; set; }
    }

    public struct InitialData_Services_Stairs
    {
        public double BOARDINGRAMP_ELEVATION_CURRENT { get; set; }
        public double BOARDINGRAMP_END_POSITION_Y { get; set; }
        public double BOARDINGRAMP_END_POSITION_Z { get; set; }
        public double BOARDINGRAMP_START_POSITION_Y { get; set; }
        public double BOARDINGRAMP_START_POSITION_Z { get; set; }
    }

    public struct InitialData_Services_BaggageLoader
    {
        public double BAGGAGELOADER_END_RAMP_Y { get; set; }
        public double BAGGAGELOADER_END_RAMP_Z { get; set; }
        public double BAGGAGELOADER_PIVOT_Y { get; set; }
        public double BAGGAGELOADER_PIVOT_Z { get; set; }
    }
}
