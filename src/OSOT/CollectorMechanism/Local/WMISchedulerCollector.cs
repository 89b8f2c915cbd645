/*
 * Reads the enabled state of Windows scheduled tasks through the TaskScheduler library's
 * TaskService, created locally or against a named server with credentials. A constructor failure
 * leaves the service null, and Collect then reports an error instead of querying. Collect supports
 * one attribute, status, which it turns into Enabled or Disabled.
 */
using System;
using _Logger;
using Microsoft.Win32.TaskScheduler;

namespace OSOT.CollectorMechanism.Local
{
    class WMISchedulerCollector : IAbstractSchedulerCollector
    {
        #region data

        private TaskService _tskService;

        #endregion

        #region constructor

        public WMISchedulerCollector()
        {
            try
            {
                _tskService = new TaskService();
            }

            catch (Exception)
            {
                // Unlike the remote constructor, a local failure is not logged.
                _tskService = null;
            }
        }

        public WMISchedulerCollector(string strServerName, string strUserName, string strDomain, string strPassword)
        {
            try
            {
                _tskService = new TaskService(strServerName, strUserName, strDomain, strPassword, false);

            }
            catch (Exception ex)
            {
                Logger.Write(LogLevel.Error, "[WMISchedulerCollector] Failed to initialize TaskService object.");
                Logger.Write(ex);
                _tskService = null;
            }
        }

        #endregion

        #region methods

        public override bool Collect(string taskPath, string strAttributeToBeCollected, ref string strResult)
        {
            Logger.Write(LogLevel.Debug, "[WMISchedulerCollector::Collect] Collecting schedule attribute [" + strAttributeToBeCollected + "] for path [" + taskPath + "]");

            // Starts false, so every path except a found task with the status attribute returns
            // false.
            var bIsCollected = false;

            if (_tskService == null)
            {
                strResult = "[Error-> Scheduler Collection Module]Failed to create schduler object. Collection aborted.";
            }

            else
            {
                // The task is looked up before the attribute name is checked; a null task means
                // the path did not resolve to a task.
                var task = _tskService.GetTask(taskPath);

                // Attribute matching ignores case; the parser passes the template's element name,
                // so an action without a status child arrives here as an empty string and is
                // rejected.
                if (strAttributeToBeCollected.ToLower() == "status")
                {
                    if (task != null)
                    {
                        strResult = task.Enabled ? "Enabled" : "Disabled";
                        bIsCollected = true;
                    }
                    else
                    {
                        Logger.Write(LogLevel.Error, " WMISchedulerCollector::Collect] Schedule Task [" + taskPath + "] Not found. Collection aborted.");
                        strResult = "[Error-> Scheduler Collection Module] Schedule Task Not found. Collection aborted.";
                    }
                }
                else
                {
                    Logger.Write(LogLevel.Error, "[Error-> Scheduler Collection Module] Invalid collection attribute [" + strAttributeToBeCollected + "] specified");
                    strResult = "[Error-> Scheduler Collection Module] Invalid collection attribute [" + strAttributeToBeCollected + "] specified";
                }
            }

            return bIsCollected;
        }

        #endregion
    }
}
