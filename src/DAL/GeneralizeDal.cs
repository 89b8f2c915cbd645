using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Xml;
using Microsoft.Win32;
using RalmeTec.Common;

namespace RalmeTec.DAL
{
    /// <summary>
    /// Reads the state generalize depends on from the host: the setup state and the processor
    /// architecture from the registry, where Windows records them, the OS version, and the
    /// Windows Defender and Windows Update services. Writes the answer file where sysprep reads it.
    /// </summary>
    public class GeneralizeDal : IGeneralizeDal
    {
        /// <summary>
        /// The answer file sysprep is given; the same path the command line writes.
        /// </summary>
        public const string AnswerFilePath = @"C:\Windows\System32\Sysprep\unattend.xml";

        /// <summary>
        /// The values GetWindowSetupStatus returns.
        /// </summary>
        public const string AuditMode = "AuditMode";
        public const string SetupInProgress = "SetupInProgress";
        public const string SetupCompleted = "SetupCompleted";

        private const string SetupKey = @"HKEY_LOCAL_MACHINE\SYSTEM\Setup";
        private const string SetupStatusKey = @"HKEY_LOCAL_MACHINE\SYSTEM\Setup\Status";
        private const string EnvironmentKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Session Manager\Environment";

        private const string WindowsDefenderService = "windefend";
        private const string WindowsUpdateService = "wuauserv";

        private static int ReadDword(string keyName, string valueName)
        {
            int.TryParse(Convert.ToString(Registry.GetValue(keyName, valueName, null)), out int value);
            return value;
        }

        /// <summary>
        /// AuditMode while Windows boots to audit mode (HKLM\SYSTEM\Setup\Status AuditBoot = 1),
        /// SetupInProgress while setup runs otherwise (HKLM\SYSTEM\Setup SystemSetupInProgress = 1,
        /// for example in OOBE), SetupCompleted after that.
        /// </summary>
        public string GetWindowSetupStatus()
        {
            string status = ReadDword(SetupStatusKey, "AuditBoot") == 1 ? AuditMode
                          : ReadDword(SetupKey, "SystemSetupInProgress") == 1 ? SetupInProgress
                          : SetupCompleted;
            _Logger.Logger.Write(_Logger.LogLevel.Debug, "Windows setup status: " + status);
            return status;
        }

        /// <summary>
        /// The native architecture from the system environment (PROCESSOR_ARCHITECTURE); when it
        /// is not recorded, the bitness of the OS. Any other architecture (ARM64, IA64) throws
        /// NotSupportedException.
        /// </summary>
        public OS_ARCHITECTURE GetOsArchitecture()
        {
            string architecture = Registry.GetValue(EnvironmentKey, "PROCESSOR_ARCHITECTURE", null) as string;
            if (string.IsNullOrEmpty(architecture))
            {
                return Environment.Is64BitOperatingSystem ? OS_ARCHITECTURE.AMD64 : OS_ARCHITECTURE.x86;
            }
            if (architecture.Equals("AMD64", StringComparison.OrdinalIgnoreCase))
            {
                return OS_ARCHITECTURE.AMD64;
            }
            if (architecture.Equals("x86", StringComparison.OrdinalIgnoreCase))
            {
                return OS_ARCHITECTURE.x86;
            }
            throw new NotSupportedException("The processor architecture " + architecture + " is not supported.");
        }

        public OSVERSION GetCurrentOsVersion()
        {
            return CommonHelper.GetCurrentOSVersion();
        }

        public void WriteAnswerFile(XmlDocument xml)
        {
            File.WriteAllText(AnswerFilePath, xml.InnerXml);
            _Logger.Logger.Write("Answer file written to " + AnswerFilePath);
        }

        public bool IsWindowDefenderRunning()
        {
            return IsServiceRunning(WindowsDefenderService);
        }

        public bool IsWindowUpdateServiceRunning()
        {
            return IsServiceRunning(WindowsUpdateService);
        }

        /// <summary>
        /// A missing service is not running; a stopping one counts as stopped, as the command line
        /// counts windefend.
        /// </summary>
        private static bool IsServiceRunning(string serviceName)
        {
            ServiceController service = ServiceController.GetServices()
                .FirstOrDefault(sc => sc.ServiceName.Equals(serviceName, StringComparison.OrdinalIgnoreCase));
            if (service == null)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Debug, "Service " + serviceName + " is not installed.");
                return false;
            }
            ServiceControllerStatus status = service.Status;
            _Logger.Logger.Write(_Logger.LogLevel.Debug, "Service " + serviceName + " is " + status);
            return status != ServiceControllerStatus.Stopped && status != ServiceControllerStatus.StopPending;
        }
    }
}
