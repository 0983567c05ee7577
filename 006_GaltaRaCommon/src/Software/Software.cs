namespace GaltaRa.Common.Software
{
    /// <summary>
    /// The branch a build of a program comes from, shown beside its version.
    /// </summary>
    public enum Software
    {
        Dev
    }
}
