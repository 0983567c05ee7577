namespace GaltaRa.Utilities.FlightSimulator
{
    /// <summary>
    /// The simulators the program knows. The names are saved as text (QUAVELIN_APP_LASTSIM), so they
    /// stay as they are.
    /// </summary>
    public enum FSType
    {
        NONE,
        FSX,
        FSXSE,
        P3D,
        P3DV1,
        P3DV2,
        P3DV3,
        P3DV4,
        P3DV5,
        P3DV6,
        MSFS2020
    }
}
