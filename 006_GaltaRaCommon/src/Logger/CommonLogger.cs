using System;
using System.IO;
using System.Reflection;

namespace GaltaRa.Common.Logger
{
    public static class CommonLogger
    {
        private const string FileName = "Log_GaltaRa.Common.txt";

        /// <summary>
        /// Starts a fresh log beside the entry executable, headed by this assembly's build date.
        /// </summary>
        public static void initialize()
        {
            string path = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), FileName);
            File.Delete(path);
            File.WriteAllText(path, "Build date: " + new FileInfo(Assembly.GetExecutingAssembly().Location).LastWriteTime.ToString());
        }

        /// <summary>
        /// Logging never throws to the caller; an entry that cannot be written is dropped.
        /// </summary>
        public static void log(string message)
        {
            try
            {
                using (StreamWriter w = File.AppendText(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), FileName)))
                {
                    w.Write("\r\nLog Entry : ");
                    w.WriteLine("{0} {1}", DateTime.Now.ToLongTimeString(), DateTime.Now.ToLongDateString());
                    w.WriteLine("  :{0}", message);
                    w.WriteLine("-------------------------------");
                }
            }
            catch
            {
            }
        }
    }
}
