using System.IO;
using System.Reflection;

namespace GaltaRa.Connector.Logger
{
    public static class ConnectorLogger
    {
        private const int MaxRetries = 5;

        /// <summary>
        /// Starts a fresh log beside the entry executable, headed by this assembly's build date.
        /// </summary>
        public static void initialize()
        {
            string path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            File.Delete(Path.Combine(path, "Log_GaltaRa.Connector.txt"));
            StreamWriter sw = File.AppendText(Path.Combine(path, "Log_GaltaRa.Connector.txt"));
            var fi = new FileInfo(Assembly.GetExecutingAssembly().Location);
            sw.WriteLine("Build date: " + fi.LastWriteTime.ToString());
            sw.Close();
        }

        public static void logStackTrace(string trace)
        {
            logStackTrace(trace, 0);
        }

        /// <summary>
        /// Writes the trace raw. A failed write is retried at once up to MaxRetries more times,
        /// then dropped; logging never throws to the caller.
        /// </summary>
        private static void logStackTrace(string trace, int attempt)
        {
            string path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            try
            {
                using (StreamWriter w = File.AppendText(Path.Combine(path, "Log_GaltaRa.Connector.txt")))
                {
                    w.WriteLine(trace);
                }
            }
            catch
            {
                if (attempt < MaxRetries)
                    logStackTrace(trace, attempt + 1);
            }
        }
    }
}
