namespace GaltaRa.Common.Aviation.ATC
{
    public enum FLIGHT_RULE
    {
        /// <summary>
        /// VFR is the zero value and so the default of an unset field.
        /// </summary>
        VFR,
        IFR
    }
}
