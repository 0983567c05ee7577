namespace GaltaRa.Common.Environment.DateTime
{
    /// <summary>
    /// Which time zone an airport's local time follows. Auto is the airport's own zone.
    /// </summary>
    public enum Timezones
    {
        Auto
    }
}
