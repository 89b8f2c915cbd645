/*
 * Looks up an installed product by exact name in WMI's Win32_Product class and returns the version
 * of the first match. The parser treats a true result as the check passing and shows the version
 * as the actual value.
 */
using System;
using System.Linq;
using System.Management;
using _Logger;

namespace OSOT.CollectorMechanism.Local
{
    class WmiProgramCollector:IAbstractProgramCollector
    {
        #region methods

        public override bool Collect(string programName, ref string Result)
        {
            Logger.Write(LogLevel.Debug, "[WMIProgramCollector::Collect] Collecting version of  program " + programName);

            var bIsCollected = true;
            try
            {
                // The name is escaped for the quoted WQL literal, backslashes first and then
                // quotes, so a'b is sent as 'a\'b'.
                var escapedProgramName = (programName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "Select Version from  Win32_Product where Name='" + escapedProgramName + "'");

                using ManagementObjectCollection collection = searcher.Get();
                // A non-empty result counts as found; if its first item is not a ManagementObject,
                // Result keeps its incoming text and true is still returned.
                if (collection.Count > 0)
                {
                    ManagementObject product = collection.OfType<ManagementObject>().FirstOrDefault();
                    if (product != null)
                        Result = product["Version"].ToString();
                }
                else
                {
                    // A missing product and any exception give the same " Not found program" text,
                    // leading space included, and return false.
                    Result = " Not found program " + programName;
                    bIsCollected = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Write(LogLevel.Error, "[WMIProgramCollector::Collect] Failed to collect version of program [" + programName + "]");
                Logger.Write(ex);
                Result = " Not found program " + programName;
                bIsCollected = false;
            }

            return bIsCollected;
        }

        #endregion

    }
}
