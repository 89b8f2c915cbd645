using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.Win32;
using RalmeTec.BAL;
using RalmeTec.Model;
using RalmeTec.Model.AnalyzeModel;
using RalmeTec.OptimizerMechanism;
using Xunit;

namespace RalmeTec.Tests
{
    /// <summary>
    /// Steps of each action type run through OptimizationManager's per-step Run as its step loop
    /// (Exec, which Mono cannot compile) calls it: parameters from OptimizerXmlParser, the result
    /// written back by the parser.
    /// </summary>
    public class EngineTests
    {
        private const string Services = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\";
        private const string CurrentVersion = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string Policy = @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate";
        private readonly string _key = TestHost.NewKey();
        private readonly string _service = "ralmetec" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public EngineTests()
        {
            TestHost.Init();
        }

        private static XmlDocument Template(string action, string stepAttributes = "", string stepContent = "")
        {
            var doc = new XmlDocument();
            doc.LoadXml("<sequence name='t'><group name='g'><step name='s' " + stepAttributes + ">" + stepContent
                        + "<action>" + action + "</action></step></group></sequence>");
            return doc;
        }

        /// <summary>Runs action 0 of the document as Exec does and returns its result.</summary>
        private static Dictionary<string, string> RunStep(XmlDocument doc, bool rollback = false)
        {
            return StepLoop.RunStep(new OptimizerXmlParser(doc), 0, rollback);
        }

        private static string RegistryAction(string command, string key, string parameters = "")
        {
            return $"<type>Registry</type><command>{command}</command><params><keyName>{key}</keyName>{parameters}</params>";
        }

        [Theory]
        [InlineData("REG_SZ", "text", "text")]
        [InlineData("REG_EXPAND_SZ", "%TEMP%\\x", "%TEMP%\\x")]
        [InlineData("REG_DWORD", "0x10", 16)]
        [InlineData("REG_DWORD", "42", 42)]
        [InlineData("REG_QWORD", "5000000000", 5000000000L)]
        [InlineData("REG_MULTI_SZ", "a b", new[] { "a", "b" })]
        [InlineData("REG_BINARY", "0A FF", new byte[] { 0x0A, 0xFF })]
        [InlineData("", "text", "text")]
        public void RegistryAddWritesEachValueType(string type, string data, object expected)
        {
            var doc = Template(RegistryAction("ADD", _key, $"<valueName>v</valueName><type>{type}</type><data>{data}</data>"));

            Assert.Equal("SUCCESS", RunStep(doc)["result"]);

            using (RegistryKey written = Registry.CurrentUser.OpenSubKey(_key.Substring(_key.IndexOf('\\') + 1)))
            {
                Assert.Equal(expected, written.GetValue("v", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
            }
            Assert.Equal("SUCCESS", doc.SelectSingleNode("//action/optimization/result").InnerText);
        }

        [Fact]
        public void RegistryDeleteValueAndDeleteKey()
        {
            Registry.SetValue(_key, "a", "1");
            Registry.SetValue(_key, "b", "2");

            Assert.Equal("SUCCESS", RunStep(Template(RegistryAction("DELETEVALUE", _key, "<valueName>a</valueName>")))["result"]);
            Assert.Null(Registry.GetValue(_key, "a", null));
            Assert.Equal("2", Registry.GetValue(_key, "b", null));

            Assert.Equal("SUCCESS", RunStep(Template(RegistryAction("DELETEKEY", _key)))["result"]);
            Assert.Null(Registry.CurrentUser.OpenSubKey(_key.Substring(_key.IndexOf('\\') + 1)));
        }

        [Fact]
        public void RegistryStepWithAnUnknownRootFailsAndOneWithAnUnknownCommandIsNotRun()
        {
            var result = RunStep(Template(RegistryAction("ADD", @"HKEY_NOWHERE\Software\X", "<valueName>v</valueName><type>REG_SZ</type><data>x</data>")));
            var doc = Template(RegistryAction("MOVE", _key));

            Assert.Equal("FAILED", result["result"]);
            Assert.Contains("invalid registry Key", result["errorString"]);
            Assert.Empty(RunStep(doc));
            Assert.Null(doc.SelectSingleNode("//action/optimization"));
        }

        [Fact]
        public void ServiceStartModeIsChangedAndAMissingServiceFails()
        {
            Registry.SetValue(Services + _service, "Start", 3);

            var result = RunStep(Template($"<type>Service</type><params><serviceName>{_service}</serviceName><startMode>Disabled</startMode></params>"));
            var missing = RunStep(Template("<type>Service</type><params><serviceName>ralmetec-none</serviceName><startMode>Disabled</startMode></params>"));

            Assert.Equal("SUCCESS", result["result"]);
            Assert.Equal(4, Registry.GetValue(Services + _service, "Start", null));
            Assert.Equal("FAILED", missing["result"]);
        }

        [Fact]
        public void ScheduledTaskIsDisabledDirectlyOrElevatedAndAnInvalidStateFails()
        {
            foreach (string elevated in new[] { "false", "true" })
            {
                string path = TestHost.NewTask(true);

                var result = RunStep(Template($"<type>SchTasks</type><params><taskName>{path}</taskName><status>Disabled</status><elevated>{elevated}</elevated></params>"));

                Assert.Equal("SUCCESS", result["result"]);
                Assert.False(TestHost.TaskEnabled(path));
            }
            string paused = TestHost.NewTask(true);
            Assert.Equal("FAILED", RunStep(Template($"<type>SchTasks</type><params><taskName>{paused}</taskName><status>Paused</status></params>"))["result"]);
            Assert.True(TestHost.TaskEnabled(paused));

            // A request that does not say whether the task is elevated changes it directly.
            string plain = TestHost.NewTask(true);
            var request = new Dictionary<string, string> { ["methodName"] = "ChangeTaskState", ["taskName"] = plain, ["status"] = "Disabled" };
            Assert.True(OptimizerClassFactory.CreateOptimizer(OptimizerMechanism.ActionType.SchTasks, request).Optimize(request, out _, out string message), message);
            Assert.False(TestHost.TaskEnabled(plain));
        }

        /// <summary>Win32_Process whose Create reply comes late, after the started command has ended.</summary>
        private class LateCreateReply : IManagementClassWrapper
        {
            private readonly IManagementClassWrapper _process;

            public LateCreateReply(IManagementClassWrapper process)
            {
                _process = process;
            }

            public ManagementBaseObject InvokeMethod(string method, ManagementBaseObject inParams, InvokeMethodOptions options)
            {
                ManagementBaseObject reply = _process.InvokeMethod(method, inParams, options);
                Thread.Sleep(2000);
                return reply;
            }

            public ManagementBaseObject GetMethodParameters(string method) => _process.GetMethodParameters(method);
            public uint ExecuteMethodWithParameters(string method, string strTmpStartMode, string strServiceName) => _process.ExecuteMethodWithParameters(method, strTmpStartMode, strServiceName);
            public uint ExecuteMethodWithParameters(string method, uint uiRootKey, string strKey, string strValueName, string strVeriableName, object objValue)
                => _process.ExecuteMethodWithParameters(method, uiRootKey, strKey, strValueName, strVeriableName, objValue);
            public void AddProperty(string param, object value) => _process.AddProperty(param, value);
            public ManagementClass Get() => _process.Get();
        }

        [Fact]
        public void ShellExecuteRunsTheCommandAndWaitsForItsExit()
        {
            string file = Path.Combine(TestHost.ProgramData, Guid.NewGuid().ToString("N"));

            var ran = RunStep(Template($"<type>ShellExecute</type><command>cmd.exe /c echo ran &gt; {file}</command>"));
            var failed = RunStep(Template("<type>ShellExecute</type><command>cmd.exe /c exit 3</command>"));

            Assert.Equal("SUCCESS", ran["result"]);
            Assert.Equal("ran", File.ReadAllText(file).Trim());
            Assert.Equal("FAILED", failed["result"]);
            Assert.Equal("3", failed["errorCode"]);
            File.Delete(file);

            // One optimizer runs commands in turn, each reported with its own exit code.
            var request = new Dictionary<string, string> { ["methodName"] = "Create", ["command"] = "cmd.exe /c exit 0", ["isRebootRequired"] = "False", ["timeOut"] = "" };
            IOptimizer optimizer = OptimizerClassFactory.CreateOptimizer(OptimizerMechanism.ActionType.ShellExecute, request);
            Assert.True(optimizer.Optimize(request, out _, out _));
            request["command"] = "cmd.exe /c exit 3";
            Assert.False(optimizer.Optimize(request, out int errorCode, out _));
            Assert.Equal(3, errorCode);

            // A command that has ended before Create's reply arrives.
            var scope = new ManagementScope(@"\\.\root\CIMV2:Win32_Process");
            var late = new WmiCommandLineOptimizer(new ManualResetEventWrapper(new ManualResetEvent(false)),
                new ManagementEventWatcherWrapper(new ManagementEventWatcher(scope, new WqlEventQuery("Win32_ProcessStopTrace"))),
                new LateCreateReply(new ManagementClassWrapper(new ManagementClass(scope, scope.Path, new ObjectGetOptions()))),
                new ManagementClassWrapper(new ManagementClass(scope, new ManagementPath("CIMV2:Win32_ProcessStartup"), new ObjectGetOptions())));
            var run = Task.Run(() => late.Optimize(request, out int code, out _) ? 0 : code);
            Assert.True(run.Wait(TimeSpan.FromSeconds(30)));
            Assert.Equal(3, run.Result);
        }

        [Fact]
        public void InternalClassPinsTheWindowsUpdateTargetReleaseAndAnUnknownOneFails()
        {
            TestHost.Seed(CurrentVersion, "CurrentMajorVersionNumber", 10);
            TestHost.Seed(CurrentVersion, "CurrentBuildNumber", "22631");
            TestHost.Seed(CurrentVersion, "InstallationType", "Client");
            TestHost.Seed(CurrentVersion, "ProductName", "Windows 10 Pro");
            TestHost.Seed(CurrentVersion, "DisplayVersion", "23H2");
            const string policy = @"HKEY_LOCAL_MACHINE\" + Policy;
            foreach (string name in new[] { "ProductVersion", "TargetReleaseVersion", "TargetReleaseVersionInfo" })
            {
                TestHost.Seed(Policy, name, null);
            }

            var result = RunStep(Template("<type>InternalClass</type><command>RalmeTec.OptimizerMechanism.SetWindowsUpdateTargetRelease</command>"
                                          + "<params><deferFeatureUpdate>true</deferFeatureUpdate></params>"));

            Assert.Equal("SUCCESS", result["result"]);
            Assert.Equal("Windows 11", Registry.GetValue(policy, "ProductVersion", null));
            Assert.Equal(1, Registry.GetValue(policy, "TargetReleaseVersion", null));
            Assert.Equal("23H2", Registry.GetValue(policy, "TargetReleaseVersionInfo", null));
            Assert.Equal("FAILED", RunStep(Template("<type>InternalClass</type><command>RalmeTec.OptimizerMechanism.Nothing</command>"))["result"]);
        }

        [Fact]
        public void UnmetConditionSkipsTheStep()
        {
            var doc = Template(RegistryAction("ADD", _key, "<valueName>v</valueName><type>REG_SZ</type><data>x</data>"), "",
                "<conditions><condition><type>System environment</type><key>RALMETEC_TEST_UNSET</key><operator>Equals</operator><value>1</value></condition></conditions>");

            Assert.Equal("SKIPPED", RunStep(doc)["result"]);
            Assert.Null(Registry.GetValue(_key, "v", null));
        }

        private static string Analysed(string actual, string result = "SUCCESS")
        {
            return $"<collection><actualValue>{actual}</actualValue><expectedValue/><meetCondition/></collection><optimization><result>{result}</result></optimization>";
        }

        [Fact]
        public void RollbackPutsBackTheCollectedValues()
        {
            Registry.SetValue(_key, "v", 9);
            var registry = Template(RegistryAction("ADD", _key, "<valueName>v</valueName><type>REG_DWORD</type><data>1</data>") + Analysed("9"));
            var added = Template(RegistryAction("ADD", _key, "<valueName>w</valueName><type>REG_DWORD</type><data>1</data>") + Analysed("N.A"));
            Registry.SetValue(_key, "w", 1);
            Registry.SetValue(Services + _service, "Start", 4);
            var service = Template($"<type>Service</type><params><serviceName>{_service}</serviceName><startMode>Disabled</startMode></params>" + Analysed("Auto , Running"));
            string file = Path.Combine(TestHost.ProgramData, Guid.NewGuid().ToString("N"));
            var command = Template($"<type>ShellExecute</type><command>cmd.exe /c echo ran &gt; {file}</command>" + Analysed(""));

            Assert.True(new OptimizerXmlParser(registry).IsRollbackValid(0));
            Assert.Equal("SUCCESS", RunStep(registry, true)["result"]);
            Assert.Equal("SUCCESS", RunStep(added, true)["result"]);
            Assert.Equal("SUCCESS", RunStep(service, true)["result"]);
            Assert.Equal("SKIPPED", RunStep(command, true)["result"]);

            Assert.Equal(9, Registry.GetValue(_key, "v", null));
            Assert.Null(Registry.GetValue(_key, "w", null));
            Assert.Equal(2, Registry.GetValue(Services + _service, "Start", null));
            Assert.False(File.Exists(file));
            Assert.Equal("SUCCESS", registry.SelectSingleNode("//action/rollback/result").InnerText);
        }

        [Fact]
        public void CustomRollbackRunsInsteadOfRestoring()
        {
            var doc = Template(RegistryAction("ADD", _key, "<valueName>v</valueName><type>REG_SZ</type><data>new</data>")
                               + "<customRollback>" + RegistryAction("ADD", _key, "<valueName>v</valueName><type>REG_SZ</type><data>custom</data>") + "</customRollback>"
                               + Analysed("old"));

            Assert.Equal("SUCCESS", RunStep(doc, true)["result"]);
            Assert.Equal("custom", Registry.GetValue(_key, "v", null));
        }

        [Fact]
        public void OnlySucceededStepsAreRolledBackAndStepsAtTargetAreNotRerun()
        {
            var failed = new OptimizerXmlParser(Template(RegistryAction("ADD", _key) + Analysed("1", "FAILED")));
            var atTarget = new OptimizerXmlParser(Template(RegistryAction("ADD", _key)
                + "<collection><actualValue>1</actualValue><expectedValue>1</expectedValue><meetCondition/></collection>"));
            var collectionError = new OptimizerXmlParser(Template(RegistryAction("ADD", _key)
                + "<collection><actualValue>N.A</actualValue><expectedValue>1</expectedValue><meetCondition/><error><errorCode>1</errorCode></error></collection>"));

            Assert.False(failed.IsRollbackValid(0));
            Assert.True(atTarget.CompareActualExpected(0));
            Assert.False(collectionError.CompareActualExpected(0));
        }

        /// <summary>
        /// The Optimize page reads the run's result through OptimizeBAL: each action reports its
        /// own collection and result, and a step the run left out shows no result.
        /// </summary>
        [Fact]
        public void ResultPageReadsEachActionsOwnCollectionAndResult()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<sequence name='t'><group name='g'><step name='s' category='recommended'>"
                        + "<action><type>Registry</type><collection><actualValue>0</actualValue><expectedValue>1</expectedValue><meetCondition/>"
                        + "<error><errorCode>1</errorCode><errorString>first</errorString></error></collection>"
                        + "<optimization><result>FAILED</result><errorCode>5</errorCode><errorString>Access denied</errorString></optimization></action>"
                        + "<action><type>Registry</type><collection><actualValue>0</actualValue><expectedValue>1</expectedValue><meetCondition/>"
                        + "<error><errorCode>2</errorCode><errorString>second</errorString></error></collection>"
                        + "<optimization><result>SUCCESS</result><errorCode>0</errorCode><errorString/></optimization></action></step>"
                        + "<step name='u' category='optional'><action><type>Registry</type>"
                        + "<collection><actualValue>1</actualValue><expectedValue>1</expectedValue><meetCondition/></collection></action></step></group></sequence>");
            var steps = new Dictionary<string, StepItem> { ["gs"] = new StepItem { Name = "s" }, ["gu"] = new StepItem { Name = "u" } };

            List<OptimizeModel> rows = new OptimizeBAL().FillOptimizeCollection(ref doc, steps);

            Assert.Equal(new[] { "FAILED", "SUCCESS", "" }, rows.Select(r => r.Result));
            Assert.Equal(new[] { "5|Access denied", "0", null }, rows.Select(r => r.Opterrorcode));
            Assert.Equal(new[] { 1, 2, 0 }, rows.Select(r => r.Errorcode));
            Assert.Equal(new[] { "Setting Type : recommended\nError Code :  1\nError String :  first",
                "Setting Type : recommended\nError Code :  2\nError String :  second", "Setting Type : optional" }, rows.Select(r => r.Errorstring));
            Assert.All(rows, r => Assert.True(r.IsCollected));
            Assert.True(steps["gs"].IsVisibleInResult);
            Assert.False(steps["gu"].IsVisibleInResult);
        }

        [Fact]
        public void RunResumesAfterTheStepThatRequiredAReboot()
        {
            var doc = Template("<type>ShellExecute</type><command>true</command>", "isRebootRequired='true'");
            var parser = new OptimizerXmlParser(doc);

            Assert.Equal(0, parser.GetNewActionIndexAndRemoveLast());
            Assert.True(parser.SetLastRebootIdIfRequired(0));
            Assert.Equal(1, new OptimizerXmlParser(doc).GetNewActionIndexAndRemoveLast());
            Assert.Equal(0, new OptimizerXmlParser(doc).GetNewActionIndexAndRemoveLast());
        }
    }
}
