namespace GaltaRa.Common.Aviation.Aircraft
{
    public enum AircraftCategory
    {
        /// <summary>
        /// Airplane is the zero value and so the default of an unset category.
        /// </summary>
        Airplane,
        Helicopter
    }
}
