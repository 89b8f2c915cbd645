using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Win32;
using OSOT.Common;
using RalmeTec.BAL;
using RalmeTec.DAL;
using Xunit;

namespace RalmeTec.Tests
{
    /// <summary>
    /// The Update page's jobs as its handlers call WindowsUpdateBal (over WindowsUpdateDal) on the
    /// stand-in host: the enable document, the backup of the host's current state, the recovery
    /// document and the Office policy. AnalyzeAndExecuteStep opens ProgressBar (WPF) and is not run.
    /// </summary>
    public class WindowsUpdateTests : IDisposable
    {
        private const string Policy = @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate";
        private const string Office = @"SOFTWARE\Policies\Microsoft\office\16.0\common\officeupdate";
        private const string Services = @"SYSTEM\CurrentControlSet\Services\";
        private const string CurrentVersion = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string Tasks = CurrentVersion + @"\Schedule\TaskCache\Tree\Microsoft\Windows\";
        private readonly IWindowsUpdateBal _bal = new WindowsUpdateBal(new WindowsUpdateDal());

        public WindowsUpdateTests()
        {
            TestHost.Init();
            File.Delete(CAction.RecoverWindowsUpdateConfig);
        }

        public void Dispose()
        {
            File.Delete(CAction.RecoverWindowsUpdateConfig);
        }

        private static string Text(XmlDocument doc, string step, string path)
        {
            return doc.SelectSingleNode($"//step[@name='{step}']/action/{path}")?.InnerText;
        }

        /// <summary>
        /// A Windows Update that was turned off: policies set, wuauserv disabled, both update tasks
        /// disabled, Office updates off.
        /// </summary>
        private void SeedTurnedOff()
        {
            TestHost.Seed(Policy, "DeferFeatureUpdates", 1);
            TestHost.Seed(Policy, "DeferQualityUpdates", null);
            TestHost.Seed(Policy, "ProductVersion", "Windows 11");
            TestHost.Seed(Policy, "TargetReleaseVersion", null);
            TestHost.Seed(Policy + @"\AU", "NoAutoUpdate", 1);
            TestHost.Seed(Services + "wuauserv", "Start", 4);
            TestHost.Seed(Services + "UsoSvc", "Start", 2);
            TestHost.Seed(Tasks + @"WindowsUpdate\Scheduled Start", "Enabled", 0);
            TestHost.Seed(Tasks + @"UpdateOrchestrator\Schedule Scan", "Enabled", 0);
            TestHost.Seed(Office, "enableautomaticupdates", 0);
        }

        [Theory]
        [InlineData(true, false, "22631", "1|16|365||0|0|", "true")]
        [InlineData(false, true, "17763", "0|32|0||1|30|", "false")]
        public void EnableDocumentCarriesTheChosenDeferrals(bool deferFeature, bool deferQuality, string build, string data, string deferParam)
        {
            TestHost.Seed(CurrentVersion, "CurrentBuildNumber", build);

            XmlDocument doc = _bal.EnableWindowsUpdateConfig(deferFeature, deferQuality);

            // The feature updates steps (1/4 to 4/4), then the quality updates steps (1/3 to 3/3).
            Assert.Equal(data.Split('|'), doc.SelectNodes("//step[starts-with(@name, 'Configure ')]/action/params/data").Cast<XmlNode>().Select(node => node.InnerText));
            Assert.Equal(deferParam, Text(doc, "Set Windows Update target release - InternalClass", "params/deferFeatureUpdate"));
        }

        [Fact]
        public void BackupRecordsTheCurrentStateOnlyOnce()
        {
            SeedTurnedOff();

            _bal.BackupWindowsUpdateRelatedStep(_bal.EnableWindowsUpdateConfig(false, false));

            var backup = new XmlDocument();
            backup.Load(CAction.RecoverWindowsUpdateConfig);
            Assert.Equal("ADD|1", Text(backup, "Configure Feature Updates receiving(1/4)", "command") + "|" + Text(backup, "Configure Feature Updates receiving(1/4)", "params/data"));
            Assert.Equal("DELETEVALUE", Text(backup, "Configure Quality Updates receiving(1/3)", "command"));
            Assert.Null(Text(backup, "Configure Quality Updates receiving(1/3)", "params/data"));
            Assert.Equal("1", Text(backup, "Allow automatic updates", "params/data"));
            Assert.Equal("Windows 11", Text(backup, "Set Windows Update target release - InternalClass - ProductVersion", "params/data"));
            Assert.Equal("DELETEVALUE", Text(backup, "Set Windows Update target release - InternalClass - TargetReleaseVersion", "command"));
            Assert.Equal("Disabled", Text(backup, "Set Windows Update service start mode", "params/startMode"));
            Assert.Equal("Automatic", Text(backup, "Set Update Orchestrator service start mode", "params/startMode"));
            Assert.Equal("Disabled", Text(backup, "Enable the Windows Update scheduled start task", "params/status"));
            Assert.Contains("Disable-ScheduledTask -TaskPath", Text(backup, "Enable the Update Orchestrator scan task", "command"));
            Assert.Equal("0", Text(backup, "Recover Office Update Feature - Machine Policy", "params/data"));

            string first = File.ReadAllText(CAction.RecoverWindowsUpdateConfig);
            TestHost.Seed(Services + "wuauserv", "Start", 3);
            TestHost.Seed(Policy, "DeferFeatureUpdates", 0);
            _bal.BackupWindowsUpdateRelatedStep(_bal.EnableWindowsUpdateConfig(true, true));
            Assert.Equal(first, File.ReadAllText(CAction.RecoverWindowsUpdateConfig));
        }

        [Fact]
        public void RecoveryReadsTheBackupBackOrNothing()
        {
            Assert.Null(_bal.RecoverWindowsUpdateConfig());
            SeedTurnedOff();
            _bal.BackupWindowsUpdateRelatedStep(_bal.EnableWindowsUpdateConfig(true, false));

            XmlDocument recovery = _bal.RecoverWindowsUpdateConfig();

            Assert.Equal("Disabled", Text(recovery, "Set Windows Update service start mode", "params/startMode"));
            Assert.Empty(recovery.SelectNodes("/sequence/group"));
        }

        [Fact]
        public void OfficeChoiceSetsThePolicy()
        {
            TestHost.Seed(Office, "enableautomaticupdates", 0);

            _bal.UpdateOfficeUpdateConfig(true);

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Office))
            {
                Assert.Equal(1, key.GetValue("enableautomaticupdates"));
            }
        }
    }
}
