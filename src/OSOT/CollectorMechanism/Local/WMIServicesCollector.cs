/*
 * Reads one property of one Windows service through a WMI object path for Win32_Service and
 * returns its text form; on any failure it returns the exception message and false.
 */
using System;
using System.Management;
using _Logger;

namespace OSOT.CollectorMechanism.Local
{
    class WmiServicesCollector : IAbstractServicesCollector
    {
        #region Methods

        public override bool Collect(string strServiceName, string strAttributeToBeCollected, ref string strResult)
        {
            Logger.Write(LogLevel.Debug, "[WMIServicesCollector::Collect] Collecting attribute [" + strAttributeToBeCollected + "] for service " + strServiceName);

            var bIsCollected = true;
            // Backslashes and single quotes are escaped for the quoted key in the object path, so
            // a'b becomes Win32_Service.Name='a\'b'; a null name becomes empty.
            var escapedServiceName = (strServiceName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            var strObject = string.Format("Win32_Service.Name='{0}'", escapedServiceName);

            Logger.Write(LogLevel.Debug, "WMI Service Query [" + strObject + "]");

            try
            {
                using (var service = new ManagementObject(new ManagementPath(strObject)))
                {
                    // Any failure, whether a missing service, an unknown property or a null value,
                    // lands in the catch, whose result text joins the exception message with the
                    // attribute and service names.
                    strResult = service.Properties[strAttributeToBeCollected].Value.ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.Write(LogLevel.Error, "[WMIServicesCollector::Collect] Failed to collect attribute [" + strAttributeToBeCollected + "] for service [" + strServiceName + "]");
                Logger.Write(ex);

                strResult = ex.Message + " attribute " + strAttributeToBeCollected + " for service " + strServiceName;
                bIsCollected = false;
            }

            return bIsCollected;
        }

        #endregion

    }
}
