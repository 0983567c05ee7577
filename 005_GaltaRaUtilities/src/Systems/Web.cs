using System.Runtime.InteropServices;

namespace GaltaRa.Utilities.Systems
{
    public static class Web
    {
        /// <summary>
        /// Removes the URL's entry from the Windows Internet cache (WinINet). False when there was none.
        /// </summary>
        [DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool DeleteUrlCacheEntry(string url);
    }
}
