using System;
using System.IO;
using System.Linq;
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
        private static OptimizationRecord Optimize(string options, string applyFile = null)
        {
            var args = new[] { "-optimize", "-t", Windows11 }.Concat(options.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            if (applyFile != null)
            {
                args = args.Concat(new[] { "-ApplyOptimization", applyFile });
            }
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
        [InlineData("-VisualEffect Quality", "Adjust for best appearance", "Disable window animations")]
        [InlineData("-VisualEffect Performance DisableHardwareAcceleration", "Disable font smoothing|Disable hardware acceleration", "Show icons instead of thumbnails|Adjust for best appearance")]
        [InlineData("-VisualEffect Balanced", "Show icons instead of thumbnails", "Disable font smoothing")]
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

        [Fact]
        public void ASecondRunAppliesTheOptionsChangedSinceTheInterruptedOne()
        {
            OptimizationRecord first = Optimize("-Notification Disable");
            // A run stopped by a reboot keeps its selection record.
            File.WriteAllText(CAction.OptimizedTemplateDataFilePath, JsonConvert.SerializeObject(first));

            Optimize("-Notification Enable");

            // The Notification.Enable command ran before the template was analysed again.
            string result = Directory.GetFiles(HistoryManager.Instance.ArchiveFolder).OrderBy(File.GetLastWriteTime).Last();
            var doc = new System.Xml.XmlDocument();
            doc.Load(result);
            Assert.Equal("0", doc.SelectSingleNode("//step[@name='Disable notification center']/action/collection/actualValue").InnerText);
            Assert.False(File.Exists(CAction.OptimizedTemplateDataFilePath));
        }

        [Fact]
        public void ApplyOptimizationUsesTheRecordsOptionsThenItsItems()
        {
            // The other record form: items keyed, their selection as text.
            var record = new EditedOptimizationRecord { CommonOptions = new ViewModel.AnalyzeViewModel.CommonOptionsModel() };
            record.CommonOptions.Security.Antivirus = true;
            record.EditedItemDic["1"] = new ItemIdentity("Visual Effects", "Disable menu show delay", "false");
            string file = Path.Combine(TestHost.ProgramData, Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(file, JsonConvert.SerializeObject(record));

            string[] steps = Selected(Optimize("", file));

            Assert.Contains("Disable antivirus", steps);
            Assert.DoesNotContain("Disable menu show delay", steps);
            Assert.Contains("Disable window animations", steps);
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
