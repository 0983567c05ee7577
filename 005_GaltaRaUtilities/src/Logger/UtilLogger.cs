namespace GaltaRa.Utilities.Logger
{
    public static class UtilLogger
    {
        public static void initialize()
        {
            // This deletes the file, so call it before any entry is written.
            LogFile.Initialize("Log_GaltaRa.Utilities.txt", typeof(UtilLogger).Assembly);
        }
    }
}
