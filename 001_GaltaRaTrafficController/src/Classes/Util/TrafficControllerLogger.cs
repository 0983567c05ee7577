/*
 * Sends the controller's log text to one fixed file through LogFile: initialize registers that
 * file with this assembly, log writes entries and logStackTrace appends text.
 */
using GaltaRa.Utilities.Logger;

namespace GaltaRa.TrafficController.Classes.Util
{
    public static class TrafficControllerLogger
    {
        private const string FileName = "Log_GaltaRa.TrafficController.txt";

        public static void initialize()
        {
            LogFile.Initialize(FileName, typeof(TrafficControllerLogger).Assembly);
        }

        public static void log(string message)
        {
            LogFile.Entry(FileName, message);
        }

        /// <summary>
        /// Callers also pass plain status lines here, such as "Simulator loaded", not only stack
        /// traces.
        /// </summary>
        public static void logStackTrace(string trace)
        {
            LogFile.Append(FileName, trace);
        }
    }
}
