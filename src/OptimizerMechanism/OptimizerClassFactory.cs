using Logger = _Logger;
using Microsoft.Win32.TaskScheduler;
using RalmeTec.Common;
using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;

namespace RalmeTec.OptimizerMechanism
{
    internal static class OptimizerClassFactory
    {
        /// <summary>
        /// Builds the optimizer for one action type. It returns null when the WMI connection fails,
        /// and throws for an action type with no case here.
        /// </summary>
        public static IOptimizer CreateOptimizer(ActionType eActionType, Dictionary<string, string> dtInParams)
        {
            IOptimizer optBase=null;
            ManagementScope mMsConnection;
            switch (eActionType)
            {
                case ActionType.InternalClass:
                    optBase = new InternalClassOptimizer();
                    break;

                case ActionType.Registry:
                    if (!ConnectToLocalRoot(out mMsConnection, @"\\.\root\DEFAULT:StdRegProv"))
                    {
                        Logger.Logger.Write(Logger.LogLevel.Error, "Failed initializing WmiRegistryOptimizer class.Cannot connect to localhost WMI " + @"\\.\root\DEFAULT:StdRegProv" + " database");
                        break;
                    }
                    optBase = new WmiRegistryOptimizer(new ManagementClassWrapper(new ManagementClass(mMsConnection, mMsConnection.Path, new ObjectGetOptions())));
                    break;

                case ActionType.Service:
                    var serviceName = dtInParams[ServiceParams.serviceName.ToString()];
                    // The service name goes into the object path unescaped, so a quote in the name
                    // breaks the path.
                    string servicePath = @"\\.\root\cimv2:Win32_Service.Name='" + serviceName + "'";
                    if (!ConnectToLocalRoot(out mMsConnection, servicePath))
                    {
                        Logger.Logger.Write(Logger.LogLevel.Error, "Failed initializing WmiRegistryOptimizer class.Cannot connect to localhost WMI " + @"\\.\root\DEFAULT:StdRegProv" + " database");
                        break;
                    }

                    optBase = new WmiServiceOptimizer(new ManagementObjectWrapper(new ManagementObject(mMsConnection, mMsConnection.Path, new ObjectGetOptions())));
                    break;

                case ActionType.SchTasks:
                    // Each call creates two separate TaskService connections, one for each
                    // wrapper.
                    optBase = new WmiScheduleOptimizer(new TaskServiceWrapper(new TaskService()), new ScheduledTaskHelper(new TaskService(), "ElevatedTask"));
                    break;

                case ActionType.ShellExecute:
                    if (!ConnectToLocalRoot(out mMsConnection, @"\\.\root\CIMV2:Win32_Process"))
                    {
                        Logger.Logger.Write(Logger.LogLevel.Error, "Failed initializing WmiCommandLineOptimizer class.Cannot connect to localhost WMI " + @"\\.\root\CIMV2:Win32_Process" + " database");
                        break;
                    }

                    // The process stop trace watcher and the reset event are set up so the command
                    // optimizer can wait for the started process to finish.
                    var wmqQuery = new WqlEventQuery(@"Win32_ProcessStopTrace");
                    var processStoppedEvent = new ManualResetEventWrapper(new ManualResetEvent(false));
                    var mWatcher = new ManagementEventWatcherWrapper(new ManagementEventWatcher(mMsConnection, wmqQuery));
                    var mProcess = new ManagementClassWrapper(new ManagementClass(mMsConnection, mMsConnection.Path, new ObjectGetOptions())); // Win32_process path is root\CIMV2:Win32_Process. So no need to explicitly mention,
                    var mStartInfo = new ManagementClassWrapper(new ManagementClass(mMsConnection, new ManagementPath("CIMV2:Win32_ProcessStartup"), new ObjectGetOptions()));
                    optBase = new WmiCommandLineOptimizer(processStoppedEvent, mWatcher, mProcess, mStartInfo);
                    break;
                default:
                    throw new NotImplementedException(string.Format("Action type {0} not implemented", eActionType));
            }
            return optBase;
        }

        /// <summary>
        /// Connects with impersonation and enabled privileges, which registry and service methods
        /// need. It returns false instead of throwing on failure.
        /// </summary>
        private static bool ConnectToLocalRoot(out ManagementScope mMsConnection, string target)
        {
            mMsConnection = null;
            try
            {
                ConnectionOptions objOptionsConnection = new ConnectionOptions();
                objOptionsConnection.Impersonation = ImpersonationLevel.Impersonate;
                objOptionsConnection.Authentication = AuthenticationLevel.Default;
                objOptionsConnection.EnablePrivileges = true;

                mMsConnection = new ManagementScope(target);
                mMsConnection.Options = objOptionsConnection;
                mMsConnection?.Connect();
                return mMsConnection.IsConnected;
            }
            catch (Exception exc)
            {
                Logger.Logger.Write(Logger.LogLevel.Error, exc);
                return false;
            }
        }
    }
}
