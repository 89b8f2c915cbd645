using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Win32;
using RalmeTec.BAL;
using RalmeTec.CLI;
using RalmeTec.View.Configuration;
using Xunit;

namespace RalmeTec.Tests
{
    /// <summary>
    /// -generalize, -mdtg and -prechecks as Launcher.LaunchConsole joins them: CmdOptions.Parse,
    /// then the ConsoleModel it builds, with the step loop as the engine. The answer file's Windows
    /// path names a folder "C:" in the current directory here, the tests' output folder; it is
    /// made and removed by each test.
    /// </summary>
    [Collection("Command line")]
    public class GeneralizeTests : IDisposable
    {
        /// <summary>C:\Windows\System32\Sysprep\unattend.xml, where the code writes it, as MONO_IOMAP maps it.</summary>
        private const string AnswerFile = "C:/Windows/System32/Sysprep/unattend.xml";
        private const string Sysprep = @"SOFTWARE\WindowsHost\Sysprep";
        private const string CurrentVersion = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string Services = @"SYSTEM\CurrentControlSet\Services\";
        private const string Control = @"SYSTEM\CurrentControlSet\Control\";

        /// <summary>
        /// A Windows 11 machine in audit mode, Windows Update stopped, Windows Defender running;
        /// the options as a new process has them.
        /// </summary>
        public GeneralizeTests()
        {
            TestHost.Init();
            Directory.CreateDirectory(Path.GetDirectoryName(AnswerFile));
            TestHost.Seed(CurrentVersion, "CurrentMajorVersionNumber", 10);
            TestHost.Seed(CurrentVersion, "CurrentBuildNumber", "22631");
            TestHost.Seed(CurrentVersion, "InstallationType", "Client");
            TestHost.Seed(@"SYSTEM\Setup\Status", "AuditBoot", 1);
            TestHost.Seed(Services + "wuauserv", "Start", 3);
            TestHost.Seed(Services + "wuauserv", "State", "Stopped");
            TestHost.Seed(Services + "windefend", "Start", 2);
            TestHost.Seed(Services + "windefend", "State", "Running");
            TestHost.Seed(Sysprep, "Arguments", "");
            CmdOptions.SysprepPath = null;
            CmdOptions.DisableAntivirusInFirstLogon = false;
        }

        public void Dispose()
        {
            Directory.Delete("C:", true);
        }

        private static string Setting(XmlDocument answerFile, string path)
        {
            var ns = new XmlNamespaceManager(answerFile.NameTable);
            ns.AddNamespace("u", "urn:schemas-microsoft-com:unattend");
            return answerFile.SelectSingleNode("//u:" + path.Replace("/", "/u:"), ns)?.InnerText;
        }

        private static XmlDocument WrittenAnswerFile()
        {
            var answerFile = new XmlDocument();
            answerFile.Load(AnswerFile);
            return answerFile;
        }

        /// <summary>The ConsoleModel LaunchConsole builds for -generalize.</summary>
        private static ConsoleModel GeneralizeModel()
        {
            return new ConsoleModel(new StepLoopLoaderHelper(new LoaderHelper(new GeneralizeBal(), null, new OptimizationRecord(), true)), CmdOptions.SysprepPath);
        }

        [Fact]
        public void GeneralizeWritesTheAnswerFileFromThisMachineAndRunsSysprep()
        {
            TestHost.Seed(Services + "windefend", "State", "Stopped");
            TestHost.Seed(Control + "TimeZoneInformation", "TimeZoneKeyName", "W. Europe Standard Time");
            TestHost.Seed(Control + @"Nls\Locale", "", "00000409");
            TestHost.Seed(@"HKEY_CURRENT_USER\Keyboard Layout\Preload", "1", "00000407");
            Assert.True(CmdOptions.Parse(new[] { "-generalize", "-v" }));
            ConsoleModel model = GeneralizeModel();

            string output = CliTests.Run(() => model.Generalize("cleanmgr"), out bool generalized);

            Assert.True(generalized, output);
            Assert.Contains("Generalize is done", output);
            XmlDocument answerFile = WrittenAnswerFile();
            Assert.Equal("W. Europe Standard Time", Setting(answerFile, "TimeZone"));
            Assert.Equal("en-US", Setting(answerFile, "SystemLocale"));
            Assert.Equal("de-DE", Setting(answerFile, "InputLocale"));
            Assert.Equal(Environment.UserName, Setting(answerFile, "AutoLogon/Username"));
            Assert.Equal("true", Setting(answerFile, "CopyProfile"));
            // From this program's folder, whose trailing separator the code cuts off (the test
            // host's folder has none, so the folder name loses a letter here).
            Assert.EndsWith("\\RalmeTec.exe\" -optimize no-item -Antivirus Disable", Setting(answerFile, "FirstLogonCommands/SynchronousCommand/CommandLine"));
            XmlDocument steps = CliTests.Template(model);
            Assert.Equal(new[] { "Sysprep" }, steps.SelectNodes("//step").Cast<XmlElement>().Select(step => step.GetAttribute("name")));
            Assert.Equal("SUCCESS", steps.SelectSingleNode("//step/action/optimization/result").InnerText);
            Assert.Equal(@"/generalize /oobe /quit /quiet /unattend:C:\Windows\System32\Sysprep\unattend.xml", Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + Sysprep, "Arguments", null));
        }

        [Fact]
        public void MdtGeneralizeTakesTheSettingsFromTheJsonWithoutAuditMode()
        {
            TestHost.Seed(@"SYSTEM\Setup\Status", "AuditBoot", 0);
            string json = "{\"TimeZone\":\"Tokyo Standard Time\",\"AutoLogon\":true,\"UserName\":\"Admin\",\"AdminPassword\":\"Secret 1\"}";
            Assert.True(CmdOptions.Parse(new[] { "-mdtg", Uri.EscapeDataString(json), "-DisableAntivirus" }));
            Assert.True(new GeneralizeBal().GetGeneralizePrecheckResult(out _)); // as LaunchConsole checks before the job
            var model = new ConsoleModel(new StepLoopLoaderHelper(new LoaderHelper(new GeneralizeBal(), new FinalizeBal(), new OptimizationRecord(), true)), "");

            string output = CliTests.Run(() => model.MdtGeneralize("cleanmgr"), out bool generalized);

            Assert.True(generalized, output);
            XmlDocument answerFile = WrittenAnswerFile();
            Assert.Equal("Tokyo Standard Time", Setting(answerFile, "TimeZone"));
            Assert.Equal("true", Setting(answerFile, "AutoLogon/Enabled"));
            Assert.Equal("Admin", Setting(answerFile, "AutoLogon/Username"));
            Assert.Equal("Secret 1", Setting(answerFile, "AdministratorPassword/Value"));
            Assert.Equal("\"%SystemDrive%\\RalmeTec.exe\" -optimize no-item -Antivirus Disable", Setting(answerFile, "FirstLogonCommands/SynchronousCommand/CommandLine"));
            Assert.StartsWith("/generalize /oobe", (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + Sysprep, "Arguments", null));
        }

        [Fact]
        public void PrechecksReportTheResult()
        {
            // On a failed precheck Parse ends the process, the test run with it.
            Assert.True(new GeneralizeBal().GetGeneralizePrecheckResult(out string failures), failures);

            string output = CliTests.Run(() => CmdOptions.Parse(new[] { "-prechecks" }), out bool parsed);

            Assert.True(parsed);
            Assert.Contains("Generalize Prechecks succeeded", output);
        }

        [Fact]
        public void GeneralizeStopsOnAFailedPrecheckAndOutsideAuditMode()
        {
            TestHost.Seed(Services + "wuauserv", "State", "Running");
            Assert.True(CmdOptions.Parse(new[] { "-generalize" }));

            string output = CliTests.Run(() => GeneralizeModel().Generalize("cleanmgr"), out bool generalized);
            TestHost.Seed(@"SYSTEM\Setup\Status", "AuditBoot", 0);
            string notAudit = CliTests.Run(() => GeneralizeModel().Generalize("cleanmgr"), out bool generalizedNotAudit);

            Assert.False(generalized || generalizedNotAudit);
            Assert.Contains("The Windows Update service (wuauserv) is running", output);
            Assert.Contains("not in Audit Mode", notAudit);
            Assert.False(File.Exists(AnswerFile));
            Assert.Equal("", Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + Sysprep, "Arguments", null));
        }

        [Theory]
        [InlineData("The type of file is not correct.", "-generalize", "unattend.txt")]
        [InlineData("Generalize and Finalize are not allowed to run at the same time.", "-generalize", "-finalize", "all")]
        public void ParseRefusesAnAnswerFileThatIsNotXmlAndGeneralizeWithFinalize(string message, params string[] args)
        {
            string file = Path.Combine(TestHost.ProgramData, "unattend.txt");
            File.WriteAllText(file, "<unattend xmlns=\"urn:schemas-microsoft-com:unattend\"/>");

            string output = CliTests.Run(() => CmdOptions.Parse(args.Select(arg => arg == "unattend.txt" ? file : arg).ToArray()), out bool parsed);
            File.Delete(file);

            Assert.False(parsed);
            Assert.Contains(message, output);
        }
    }
}
