/*
 * Writes warnings to the common log with a "WARNING: " prefix.
 */
using GaltaRa.Common.Logger;

namespace GaltaRa.Common
{
    public static class Log
    {
        public static void Warning(string message)
        {
            CommonLogger.log("WARNING: " + message);
        }
    }
}
