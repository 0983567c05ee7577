/*
 * Sends this library's log entries to one named file: initialize registers it with the assembly,
 * and log appends each entry.
 */
using GaltaRa.Utilities.Logger;

namespace GaltaRa.Common.Logger
{
    public static class CommonLogger
    {
        private const string FileName = "Log_GaltaRa.Common.txt";

        public static void initialize()
        {
            LogFile.Initialize(FileName, typeof(CommonLogger).Assembly);
        }

        public static void log(string message)
        {
            LogFile.Entry(FileName, message);
        }
    }
}
