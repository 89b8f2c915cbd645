using System;
using System.IO;
using System.Net;
using RalmeTec.Properties;

namespace WebServices
{
    /// <summary>
    /// Reads the text that names the program's latest version from the configured address
    /// (setting version_url).
    /// </summary>
    public static class VersionManager
    {
        private const int TimeoutMs = 10000;

        /// <summary>
        /// The text at the version address, or null when it cannot be read.
        /// </summary>
        public static string GetFlingVersion()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(Settings.Default.version_url);
                request.Timeout = TimeoutMs;
                request.ReadWriteTimeout = TimeoutMs;
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Information, "Checking for a new version failed: " + ex.Message);
                return null;
            }
        }
    }
}
