using System;
using System.Net;

namespace RalmeTec.CloudTemplate
{
    /// <summary>
    /// The latest published version of the tool, read as text from VersionUrl.
    /// </summary>
    public static class VersionManager
    {
        public static string VersionUrl { get; set; }

        /// <summary>
        /// The text at VersionUrl; null when no address is set or it cannot be read.
        /// </summary>
        public static string GetFlingVersion()
        {
            if (string.IsNullOrEmpty(VersionUrl))
            {
                return null;
            }
            try
            {
                using (WebClient client = new WebClient())
                {
                    return client.DownloadString(VersionUrl);
                }
            }
            catch (WebException ex)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Information, ex.Message);
                return null;
            }
        }
    }
}
