namespace GaltaRa.TrafficController.Classes.Objects.Airports.Humans
{
    /// <summary>
    /// Titles of the people in the program's human package for MSFS: "QUAVELIN {kind} {season}
    /// {region} {variant}", the region being the first letter of the airport's ICAO code and the
    /// variant 1 to Variants.
    /// </summary>
    static class MSFSFltsimTitleBuilder
    {
        internal const int Variants = 4;

        internal static string GetTitle(HUMAN_TYPE type, string season, string airportIcao, System.Random rnd)
        {
            string kind = type == HUMAN_TYPE.RAMP_AGENT ? "RampAgent" : type == HUMAN_TYPE.PILOT_COMERCIAL ? "Pilot" : "RampWorker";
            return "QUAVELIN " + kind + " " + season + " " + airportIcao.Substring(0, 1) + " " + rnd.Next(1, Variants + 1);
        }
    }
}
