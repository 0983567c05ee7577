namespace GaltaRa.Common.FlightSimulator.Config
{
    /// <summary>
    /// A folder whose BGL files (in it and below) hold scenery.
    /// </summary>
    public class SceneryArea
    {
        public SceneryArea(string path, bool isAddon)
        {
            this.Path = path;
            this.IsAddon = isAddon;
        }

        public string Path { get; }

        public bool IsAddon { get; }
    }
}
