/*
 * Writes the connector's messages to its own log file: initialize sets up the file for this
 * assembly, and logStackTrace appends one entry to it.
 */
using GaltaRa.Utilities.Logger;

namespace GaltaRa.Connector.Logger
{
    public static class ConnectorLogger
    {
        private const string FileName = "Log_GaltaRa.Connector.txt";

        public static void initialize()
        {
            LogFile.Initialize(FileName, typeof(ConnectorLogger).Assembly);
        }

        public static void logStackTrace(string trace)
        {
            LogFile.Append(FileName, trace);
        }
    }
}
