/*
 * Reads one named property of the operating system through a WMI query on Win32_OperatingSystem
 * and returns its text in Result.
 */
using System;
using System.Management;

namespace OSOT.CollectorMechanism.Local
{
    /// <summary>
    /// This class serves the os level peoperties using WMI.
    /// </summary>
    class WMIOSCollector : IAbstractOSCollector
    {
        # region Data

        private string _errorMessage;
        /// <summary>
        /// Nothing clears this, so the error branch below is not reached.
        /// </summary>
        private bool _isConnected = true;
        private ManagementObjectSearcher _searcher;

        #endregion

        #region Constructor

        public WMIOSCollector()
        {
            _errorMessage = "";
            // The searcher is built once, and each Collect call re-runs its query.
            _searcher = new ManagementObjectSearcher("root\\CIMV2", "Select * from Win32_OperatingSystem");
        }
        #endregion

        public override bool Collect(string attributeToCollect, ref string Result)
        {
            if (!_isConnected)
            {
                Result = _errorMessage;
                return false;
            }
            try
            {
                
                // If the query yields several instances the last one's value is kept; with none,
                // Result is left as passed in and true is still returned.
                foreach (ManagementBaseObject o in _searcher.Get())
                {
                    Result = Convert.ToString(o[attributeToCollect]);
                }
                return true;

            }
            catch (ManagementException e)
            {
                // A WMI failure, such as an unknown property name, returns false with the
                // exception message as the result.
                Result = e.Message;
                return false;
            }

        }


    }
}
