using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Win32;
using System.Management;
using System.Windows;
#nullable disable

namespace RalmeTec.RestoreMechanism
{
	#region Class OptimizeAfterReboot
	/// <summary>
	/// Only the action list is persisted. The receiver map and the restore-mode flag are static and
	/// start fresh in a new process.
	/// </summary>
	[Serializable]
	class OptimizeAfterReboot : ISerializable
	{
        #region Member Variables

        /// <summary>
        /// Identifies the receivers of restore actions
        /// </summary>
        public enum ReceiverCollection
        {
            CONFIGURATION = 0,
            OPTIMIZE,
            HISTORY,
        };

        // Actions to perform in restore mode
        private List<IActions> actionsList = new List<IActions>();

        // Instance of the singleton
        private static volatile OptimizeAfterReboot instance;

        // Object used for synchronization
        private static readonly Object syncRoot = new Object();	// lock object 

        //Map to store receivers
        private static Dictionary<ReceiverCollection, IActionReceiver> receiverMap = new Dictionary<ReceiverCollection, IActionReceiver>();

        private static bool _isRestoreMode = false;

        #endregion

        #region Properties

        /// <summary>
        /// Property definition for an instance of this class.
        /// </summary>
        public static OptimizeAfterReboot Instance
        {
            get
            {
                // Double-checked locking: the volatile field plus the second null check inside the
                // lock make sure only one instance is created when threads race.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new OptimizeAfterReboot();
                    }
                }

                return instance;
            }
        }

        public static bool IsRestoreMode
        {
            get { return _isRestoreMode; }
            set { _isRestoreMode = value; }
        }

        #endregion

        #region Constructor

        ///<summary>
        /// constructor
        ///</summary> 
        private OptimizeAfterReboot()
        {
        }

        /// <summary>
        /// De-Serialization constructor 
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        private OptimizeAfterReboot(SerializationInfo info, StreamingContext ctxt)
        {
            // The "ActionList" key must match the name written in GetObjectData.
            actionsList = (List<IActions>)info.GetValue("ActionList", typeof(List<IActions>));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Hydrates this class with objects saved in the state file
        /// when optimization was started.
        /// </summary>
        /// <returns></returns>
        public static bool LoadInstance()
        {
            // The state file is a relative path, so it resolves against the process's current
            // directory. Saving, loading and deletion in CleanUp must all run with the same
            // working directory.
            try
            {
                using Stream openFileStream = System.IO.File.Open("EvteToOptimizationTool.osl", FileMode.Open);
                if (openFileStream != null)
                {
                    BinaryFormatter serializationFormatter = new BinaryFormatter();
                    // The binder rejects any type outside the allowed set, and that raises an
                    // exception. The exception lands in the catch below and the method returns
                    // false.
                    serializationFormatter.Binder = new RestoreStateBinder();
                    // Replaces any instance already created, including one built earlier through
                    // Instance.
                    instance = (OptimizeAfterReboot)serializationFormatter.Deserialize(openFileStream);
                    openFileStream.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to run the application in restore mode. Reverting back to normal mode.", "Load Error", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Serializes this class object and saves it into the file system
        /// </summary>
        public static void SaveInstance()
        {
            try
            {
                using FileStream saveFileStream = System.IO.File.Open("EvteToOptimizationTool.osl", FileMode.Create);

                BinaryFormatter serializationFormatter = new BinaryFormatter();
                serializationFormatter.Serialize(saveFileStream, instance);

                saveFileStream.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error occured while saving the aplication state. The application will not run in restore mode.", "Save Error", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Updates the receiver object associated with the receiver code
        /// </summary>
        /// <param name="receiverCode"></param>
        /// <param name="receiverObj"></param>
        public static void UpdateReceivers(ReceiverCollection receiverCode, IActionReceiver receiverObj)
        {
            // A later call for the same code overwrites the earlier receiver. Receivers must be
            // registered before RestoreState, because GetReceiver returns null for an unknown
            // code.
            if (receiverMap.ContainsKey(receiverCode))
            {
                receiverMap[receiverCode] = receiverObj;
            }
            else
            {
                receiverMap.Add(receiverCode, receiverObj);
            }
        }

        public static IActionReceiver GetReceiver(ReceiverCollection receiverCode)
        {
            if (receiverMap.ContainsKey(receiverCode))
            {
                return receiverMap[receiverCode];
            }
            return null;
        }

        /// <summary>
        /// Adds the startup path to the RunOnce registry key
        /// </summary>
        public static void AddAutoStartupToRegistry()
        {
            try
            {
                // RunOnce under HKCU runs the command once, at this user's next logon. Windows
                // removes the value before running it, so it does not repeat on later restarts.
                RegistryKey runKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\RunOnce", true);
                if (runKey == null)
                {
                    runKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\RunOnce");
                    if (runKey == null)
                    {
                        throw new Exception();
                    }
                }

                // Get assembly path of the executable, quoted: it may hold spaces
                string entryAssemblyFilePath = "\"" + Assembly.GetEntryAssembly()?.Location + "\"";

                // Append restore parameter
                entryAssemblyFilePath += " restoreoptimizeafterreboot";

                // Set assembly path with restore parameter in 'RunOnce' registry key
                runKey.SetValue("EvteToOptimizationRestore", entryAssemblyFilePath, RegistryValueKind.String);
                // Close registry key
                runKey.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occured while trying add restore startup parameters. The application will not run in restore mode. Try optimization again in normal mode.", "Startup Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // Without an auto-start entry the state cannot be resumed, so the process exits
                // with -1 instead of going on to the reboot.
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Reboots the machine immediately
        /// </summary>
        public static void RebootMachine()
        {
            try
            {
                // Get the machine name
                string strMachine = Environment.MachineName;

                // create a new connection options object
                ConnectionOptions connOptions = new ConnectionOptions();
                // Win32Shutdown needs the shutdown privilege, which is enabled only when
                // EnablePrivileges is set on the connection.
                connOptions.EnablePrivileges = true;    // set required privileges

                // create a new ManagementScope, or CIMv2 namespace object
                ManagementScope scope = new ManagementScope("\\\\" + strMachine + "\\root\\CIMV2", connOptions);
                scope.Connect();

                // query for all the OS instances
                SelectQuery query = new SelectQuery("Win32_OperatingSystem");
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                {
                    // The query normally returns a single Win32_OperatingSystem instance, so the
                    // reboot is invoked once.
                    foreach (ManagementObject managementObject in searcher.Get())
                    {
                        ManagementBaseObject managementBaseObject = managementObject.GetMethodParameters("Win32Shutdown");
                        // The Win32Shutdown flags add up: 2 is reboot and 4 is forced, so 6 is a
                        // forced reboot that does not wait for applications to close.
                        managementBaseObject["Flags"] = 6;

                        managementObject.InvokeMethod("Win32Shutdown", managementBaseObject, null);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occured while trying to restart the machine. Application will exit now. Restart the machine manually.", "Reboot Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Stores the user in the registry and the password as an LSA secret for automatic login during restore mode.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        public static void AddDefaultLoginToRegistry(string userName, string password)
        {
            // Writing under HKLM needs administrative rights. CreateSubKey opens the key when it
            // already exists.
            RegistryKey winlogonKey = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon");
            if (winlogonKey == null)
            {
                MessageBox.Show("Failed to set the default login for restore mode. Login manually after reboot to start application in restore mode.", "Default Login Error", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Winlogon reads AutoAdminLogon as a string, so it is stored as "1" rather than as a
            // DWORD. The user name is written beside it; the password is kept as the LSA secret
            // "DefaultPassword", which Winlogon reads too, not in plain text in the registry.
            winlogonKey.SetValue("AutoAdminLogon", "1");
            winlogonKey.SetValue("DefaultUserName", userName);
            StoreDefaultPassword(password);
            winlogonKey.Close();            
        }

        /// <summary>
        /// Removes the default user from the registry and the password secret
        /// </summary>
        public static void RemoveDefaultLoginFromRegistry()
        {
            // remove the default login information stored in the registry
            RegistryKey winlogonKey = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon");
            if (winlogonKey != null)
            {
                // Passing false makes DeleteValue succeed silently when a value is already absent.
                winlogonKey.DeleteValue("DefaultUserName", false);
                winlogonKey.DeleteValue("DefaultPassword", false);
                winlogonKey.DeleteValue("AutoAdminLogon", false);
                StoreDefaultPassword(null);

                winlogonKey.Close();
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private class LsaUnicodeString
        {
            public ushort Length;
            public ushort MaximumLength;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Buffer;

            public LsaUnicodeString(string value)
            {
                Buffer = value;
                Length = (ushort)(value.Length * sizeof(char));
                MaximumLength = (ushort)(Length + sizeof(char));
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private class LsaObjectAttributes
        {
            public int Length = Marshal.SizeOf(typeof(LsaObjectAttributes));
            public IntPtr RootDirectory;
            public IntPtr ObjectName;
            public uint Attributes;
            public IntPtr SecurityDescriptor;
            public IntPtr SecurityQualityOfService;
        }

        [DllImport("advapi32.dll")]
        private static extern uint LsaOpenPolicy(LsaUnicodeString systemName, LsaObjectAttributes objectAttributes, uint desiredAccess, out IntPtr policyHandle);

        [DllImport("advapi32.dll")]
        private static extern uint LsaStorePrivateData(IntPtr policyHandle, LsaUnicodeString keyName, LsaUnicodeString privateData);

        [DllImport("advapi32.dll")]
        private static extern uint LsaClose(IntPtr policyHandle);

        [DllImport("advapi32.dll")]
        private static extern int LsaNtStatusToWinError(uint status);

        private const uint POLICY_CREATE_SECRET = 0x20;
        private const uint STATUS_OBJECT_NAME_NOT_FOUND = 0xC0000034;

        /// <summary>
        /// Keeps the password as the LSA secret "DefaultPassword" of this machine, where Winlogon
        /// reads it for the automatic logon; null removes the secret.
        /// </summary>
        private static void StoreDefaultPassword(string password)
        {
            uint status = LsaOpenPolicy(null, new LsaObjectAttributes(), POLICY_CREATE_SECRET, out IntPtr policy);
            if (status == 0)
            {
                status = LsaStorePrivateData(policy, new LsaUnicodeString("DefaultPassword"), password == null ? null : new LsaUnicodeString(password));
                LsaClose(policy);
            }
            // Removing a secret that is not there succeeds, as DeleteValue does for a value.
            if (status != 0 && !(password == null && status == STATUS_OBJECT_NAME_NOT_FOUND))
            {
                throw new Win32Exception(LsaNtStatusToWinError(status));
            }
        }

        /// <summary>
        /// Reboots the system by automatic login once restart
        /// </summary>
        public static void PerformRebootAndLaunch(bool isAutoLogon, string userName, string password)
        {
            // The auto-start entry is written first. If that fails, the process exits before the
            // reboot, so the machine is never restarted without a way to resume.
            AddAutoStartupToRegistry();
            if (isAutoLogon)
            {
                AddDefaultLoginToRegistry(userName, password);

            }
            BAL.SafeAutoClosingMessageBox.Show("A reboot is specified for completion of optimization. Restarting the machine...", "Restart machine", 5000);
            // Runs after the notice is closed, by the user or after 5000 ms.
            RebootMachine();
        }

        /// <summary>
        /// Any cleanup tasks are performed here
        /// </summary>
        public static void CleanUp()
        {
            // The state file is deleted before the auto-logon values are cleared. If the delete
            // throws, the registry cleanup is skipped and the error is swallowed.
            try
            {
                // delete the serialized file as it is no longer needed
                System.IO.File.Delete("EvteToOptimizationTool.osl");

                // remove the default login information stored in the registry
                RemoveDefaultLoginFromRegistry();
            }
            catch (Exception ex)
            {
                return;
            }
        }

        #region ISerializable Members

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("ActionList", actionsList);
        }

        #endregion

        #region State Management

        public void SaveState(IActions actionObj)
        {
            try
            {
                if (actionObj != null)
                {
                    //Search for the same action already in the action list
                    IActions oldAction = actionsList.Find(delegate (IActions action) { return action.GetActionName().Equals(actionObj.GetActionName()); });
                    if (oldAction != null)
                    {
                        // An action with the same name is replaced at its old index. Execution
                        // order therefore stays the order in which each name was first saved.
                        int index = actionsList.IndexOf(oldAction);
                        actionsList.RemoveAt(index);
                        actionsList.Insert(index, actionObj);
                    }
                    else
                    {
                        actionsList.Add(actionObj);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error occured while saving the state of the machine. The restore mode may not work properly.", "Reboot Error", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        public void RestoreState()
        {
            // The flag is set before the actions run so they can tell they are being replayed. On
            // failure the process exits after cleanup, and the flag is never reset.
            _isRestoreMode = true;
            try
            {
                //Perofrm all actions in the action list in the order added
                foreach (IActions actionObj in actionsList)
                {
                    actionObj.ExecuteAction();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error occured while restoring the aplication state. The application will exit now. Try optimization again in normal mode.", "Restore Error", MessageBoxButton.OK, MessageBoxImage.Information);

                CleanUp();
                Environment.Exit(-1);
            }

            // Cleanup deletes the state file and the auto-logon values, so the next normal start
            // does not enter restore mode again.
            CleanUp();
            _isRestoreMode = false;
        }

        #endregion

        #region Deserialization Binder

        /// <summary>
        /// Limits the types read from the state file to this application's
        /// own types, primitives, strings and generic collections of them.
        /// </summary>
        private sealed class RestoreStateBinder : SerializationBinder
        {
            /// <summary>
            /// Resolves the type by name without throwing, then allows it only if IsAllowed accepts
            /// it. Everything else, including types that cannot be resolved, ends in a
            /// SerializationException.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type != null && IsAllowed(type))
                {
                    return type;
                }
                throw new SerializationException("Unexpected type in state file: " + typeName);
            }

            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    // Arrays are judged by their element type. For example, string[] passes and
                    // object[] does not.
                    return IsAllowed(type.GetElementType());
                }
                if (type.Assembly == typeof(OptimizeAfterReboot).Assembly)
                {
                    return true;
                }
                if (type.IsPrimitive || type == typeof(string))
                {
                    return true;
                }
                // Generic types are allowed only from System.Collections.Generic, and only if
                // every type argument passes too. For example, List<string> passes; List<object>
                // does not.
                if (type.IsGenericType && type.Namespace == "System.Collections.Generic")
                {
                    foreach (Type argument in type.GetGenericArguments())
                    {
                        if (!IsAllowed(argument))
                        {
                            return false;
                        }
                    }
                    return true;
                }
                return false;
            }
        }

        #endregion

        #endregion
    }
	#endregion

	#region Class ComboSelection

	[Serializable]
	class ComboSelectionAction : IActions
	{
		#region Member Variables

        private OptimizeAfterReboot.ReceiverCollection _actionReceiver;

        private string _actionName;

        private string _templateName;

        public string TemplateName
        { 
            get { return _templateName; }
            set { _templateName = value; }
        }

		#endregion

		#region Constructor

        /// <summary>
        /// This constructor leaves the action name null, which SaveState cannot compare by name.
        /// </summary>
        public ComboSelectionAction(OptimizeAfterReboot.ReceiverCollection receiverObj)
        {
            _actionReceiver = receiverObj;
        }

        public ComboSelectionAction(OptimizeAfterReboot.ReceiverCollection receiverObj, string actionName, string templateName)
        {
            _actionReceiver = receiverObj;
            _actionName = actionName;
            _templateName = templateName;
        }

        // De-Serialization constructor
        public ComboSelectionAction(SerializationInfo info, StreamingContext ctx)
        {
            // These keys must match the names written in GetObjectData. The template name may be
            // null if it was saved as null.
            _actionName = (string)info.GetValue("actionName", typeof(string));
            _actionReceiver = (OptimizeAfterReboot.ReceiverCollection)info.GetValue("receiverCode", 
                typeof(OptimizeAfterReboot.ReceiverCollection));
            _templateName = (string)info.GetValue("templateName", typeof(string));
        }

		#endregion

		#region Methods
	
		#region IActions Members

        public void ExecuteAction()
        {
            // Work is handed to the receiver registered in this process. If none is registered for
            // the code, the action silently does nothing.
            IActionReceiver actionReceiver = OptimizeAfterReboot.GetReceiver(_actionReceiver);

            if (actionReceiver != null)
            {
                actionReceiver.RestoreState(this);
            }
        }

        public string GetActionName()
        {
            return _actionName;
        }

        #endregion

		#region ISerializable Members

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("actionName", _actionName);
            info.AddValue("receiverCode", _actionReceiver);
            info.AddValue("templateName", _templateName);
        }

        #endregion

		#endregion
	}
	#endregion
}
