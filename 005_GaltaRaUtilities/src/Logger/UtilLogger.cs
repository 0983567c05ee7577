using System.IO;
using System.Reflection;

namespace GaltaRa.Utilities.Logger
{
    public static class UtilLogger
    {
        /// <summary>
        /// Starts a fresh log beside the entry executable, headed by this assembly's build date.
        /// </summary>
        public static void initialize()
        {
            string path = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Log_GaltaRa.Utilities.txt");
            File.Delete(path);
            File.WriteAllText(path, "Build date: " + new FileInfo(Assembly.GetExecutingAssembly().Location).LastWriteTime.ToString());
        }
    }
}
