namespace GaltaRa.Common.FlightSimulator.Airports
{
    public enum TaxiwayPointType
    {
        Normal,
        HoldShort,
        /// <summary>
        /// A parking stand's node: parking paths (type 3) end at it, and its Index is the stand's.
        /// </summary>
        ParkingHotStart
    }
}
