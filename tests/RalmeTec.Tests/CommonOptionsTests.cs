using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using Newtonsoft.Json;
using OSOT.Common;
using RalmeTec.CLI;
using RalmeTec.View.Configuration;
using Xunit;

namespace RalmeTec.Tests
{
    /// <summary>
    /// Common options on the command line: -optimize with options on the Windows 11 template,
    /// the changed options of an interrupted run, and -ApplyOptimization.
    /// </summary>
    [Collection("Command line")]
    public class CommonOptionsTests
    {
        private const string Windows11 = @"Renvivan Templates\Windows 11 and Server 2022, 2025";

        public CommonOptionsTests()
        {
            TestHost.Init();
        }

        /// <summary>Runs -optimize on the template with the options; returns the selection it recorded.</summary>
        private static OptimizationRecord Optimize(string options)
        {
            var args = new[] { "-optimize", "-t", Windows11 }.Concat(options.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            ConsoleModel model = CliTests.OptimizeModel(out LoaderHelper loaderHelper, args.ToArray());
            CliTests.Run(() => model.AnalysisAndOptimize(), out _);
            return loaderHelper.GetOptimizationRecord();
        }

        private static string[] Selected(OptimizationRecord record)
        {
            return record.TemplateItemList.Where(item => item.IsSelected).Select(item => item.Step).ToArray();
        }

        private static object Value(string key, string name)
        {
            using (RegistryKey opened = Registry.CurrentUser.OpenSubKey(key))
            {
                return opened?.GetValue(name);
            }
        }

        [Theory]
        [InlineData("-VisualEffect Performance DisableHardwareAcceleration", "Disable font smoothing|Disable hardware acceleration", "Show icons instead of thumbnails|Adjust for best appearance")]
        [InlineData("-Notification Enable", "Disable menu show delay", "Disable notification center")]
        [InlineData("-WindowsUpdate Disable -OfficeUpdate Enable", "Disable Windows Update service", "Disable Office updates")]
        [InlineData("-Firewall Disable -Smartscreen Enable -HVCI Enable", "Disable Windows Firewall|Enable HVCI", "Disable SmartScreen")]
        [InlineData("-WindowsSearch EnableCortana SearchBoxAsIcon", "Show search as an icon", "Disable Cortana|Remove Cortana")]
        [InlineData("-StoreApp remove-all --exclude Calculator", "Remove Photos|Remove Get Help|Remove Cortana", "Remove Calculator")]
        public void EachOptionSelectsItsSteps(string options, string selected, string deselected)
        {
            string[] steps = Selected(Optimize(options));

            Assert.All(selected.Split('|'), step => Assert.Contains(step, steps));
            Assert.All(deselected.Split('|'), step => Assert.DoesNotContain(step, steps));
        }

        [Fact]
        public void BackgroundSetsTheColourAndLocksIt()
        {
            Registry.SetValue(@"HKEY_CURRENT_USER\Control Panel\Colors", "Background", "0 0 0");

            string[] steps = Selected(Optimize("-Background #112233 DisableCustomization"));

            Assert.Contains("Do not allow changing the background", steps);
            Assert.Equal("17 34 51", Value(@"Control Panel\Colors", "Background"));
        }

        // A second run that finds an interrupted run's record, and -ApplyOptimization, read the
        // record with ConsoleModel.ValidateImportedSelection, which names the Analyze page (a WPF
        // type Mono cannot load): those branches of AnalysisAndOptimize are checked by reading,
        // and the tests below run what they do after reading the record.

        [Fact]
        public void OptionsChangedSinceTheRecordedRunAreCommandsOfTheirOwn()
        {
            const string policy = @"Software\Policies\Microsoft\Windows\Explorer";
            OptimizationRecord first = Optimize("-Notification Disable");
            Assert.Equal(1, Value(policy, "DisableNotificationCenter"));
            var recorded = JsonConvert.DeserializeObject<OptimizationRecord>(JsonConvert.SerializeObject(first));
            Assert.True(CliTests.Parse("-optimize", "-Notification", "Enable", "-VisualEffect", "Quality"));
            var bal = new BAL.CommonOptionsBal();

            var names = bal.GenerateCommonOptionTemplate(CmdOptions.CommonOptions, recorded.CommonOptions);
            foreach (var command in bal.ComposeCommonOptionsCommand(names, CmdOptions.CommonOptions))
            {
                new StepLoop(command).Optimize(false, out _, out _);
            }

            Assert.Equal(new[] { "VisualEffect.BestQuality", "Notification.Enable" }, names);
            Assert.Equal(0, Value(policy, "DisableNotificationCenter"));
            Assert.Equal(1, Value(@"Software\Microsoft\Windows\CurrentVersion\Explorer\VisualEffects", "VisualFXSetting"));
        }

        [Fact]
        public void ARecordsItemsSelectTheTemplatesSteps()
        {
            // The other record form: items keyed, their selection as text.
            var edited = new EditedOptimizationRecord();
            edited.EditedItemDic["1"] = new ItemIdentity("Visual Effects", "Disable menu show delay", "false");
            edited.EditedItemDic["2"] = new ItemIdentity("Security", "Disable antivirus", "true");
            OptimizationRecord record = OptimizationRecord.ConvertSelectionRecord(JsonConvert.SerializeObject(edited));
            ConsoleModel model = CliTests.OptimizeModel(out _, "-optimize", "-t", Windows11);

            typeof(ConsoleModel).GetMethod("UpdateTemplateByOptimizationRecord", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(model, new object[] { record.TemplateItemList });

            var doc = CliTests.Template(model);
            Assert.Equal("false", doc.SelectSingleNode("//step[@name='Disable menu show delay']/@defaultSelected").Value);
            Assert.Equal("true", doc.SelectSingleNode("//step[@name='Disable antivirus']/@defaultSelected").Value);
            Assert.Equal("true", doc.SelectSingleNode("//step[@name='Disable window animations']/@defaultSelected").Value);
        }

        [Fact]
        public void WindowsUpdateCommandsArePatchedWithTheDeferrals()
        {
            var options = new ViewModel.AnalyzeViewModel.CommonOptionsModel();
            options.WindowsUpdate.DisableWindowsUpdate = true;
            var bal = new BAL.CommonOptionsBal();

            var names = bal.GenerateCommonOptionTemplate(options, new ViewModel.AnalyzeViewModel.CommonOptionsModel());
            var doc = bal.ComposeCommonOptionsCommand(names, options).Single();

            Assert.Equal(new[] { "WindowsUpdate.Disable" }, names);
            string Data(string step) => doc.SelectSingleNode($"//step[@name='{step}']/action/params/data").InnerText;
            Assert.Equal("1", Data("Configure Feature Updates receiving(1/4)"));
            Assert.Equal("365", Data("Configure Feature Updates receiving(3/4)"));
            Assert.Equal("2015-10-10", Data("Configure Feature Updates receiving(4/4)"));
            Assert.Equal("30", Data("Configure Quality Updates receiving(2/3)"));
            Assert.NotNull(doc.SelectSingleNode("//step/action/collection"));
        }

        [Theory]
        [InlineData("-VisualEffect Fast")]
        [InlineData("-VisualEffect Balanced Performance")]
        [InlineData("-Notification Maybe")]
        [InlineData("-StoreApp remove-all --exclude Minesweeper")]
        [InlineData("-ApplyOptimization {0}.txt")]
        [InlineData("-ApplyOptimization {0}.json")]
        public void OptionErrorsAreRefused(string options)
        {
            string file = Path.Combine(TestHost.ProgramData, Guid.NewGuid().ToString("N"));
            File.WriteAllText(file + ".txt", "{}");
            File.WriteAllText(file + ".json", "");
            var args = new[] { "-optimize" }.Concat(string.Format(options, file).Split(' ')).ToArray();

            CliTests.Run(() => CliTests.Parse(args), out bool parsed);

            Assert.False(parsed);
        }
    }
}
