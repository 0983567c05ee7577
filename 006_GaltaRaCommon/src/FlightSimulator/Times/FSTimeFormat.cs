namespace GaltaRa.Common.FlightSimulator.Times
{
    /// <summary>
    /// The clock a schedule time is given in.
    /// </summary>
    public enum FSTimeFormat
    {
        UTC
    }
}
