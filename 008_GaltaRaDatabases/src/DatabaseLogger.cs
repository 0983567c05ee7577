/*
 * Sends database messages to one log file: initialize sets it up for this assembly, then
 * logStackTrace appends whatever text it is given.
 */
using GaltaRa.Utilities.Logger;

namespace GaltaRa.Databases
{
    public static class DatabaseLogger
    {
        private const string FileName = "Log_GaltaRa.Databases.txt";

        public static void initialize()
        {
            LogFile.Initialize(FileName, typeof(DatabaseLogger).Assembly);
        }

        public static void logStackTrace(string trace)
        {
            LogFile.Append(FileName, trace);
        }
    }
}
