using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using Newtonsoft.Json;
using OSOT.CollectorMechanism.Local;
using RalmeTec.BAL;
using RalmeTec.Common;
using RalmeTec.DAL;
using RalmeTec.DataAccess;
using RalmeTec.Model;
using RalmeTec.Model.AnalyzeModel;
using RalmeTec.RestoreMechanism;
using RalmeTec.View.Configuration;
using RalmeTec.ViewModel.AnalyzeViewModel;
using Xunit;

namespace RalmeTec.Tests
{
    /// <summary>
    /// What the Analyze page (a WPF page, checked by reading) runs outside WPF: the selection
    /// records it imports, the common options over the analysed rows and their step tree, and
    /// the actions it saves for a reboot, as OptimizeAfterReboot writes, reads and replays them.
    /// </summary>
    public class AnalyzePageTests
    {
        private const OptimizeAfterReboot.ReceiverCollection Page = OptimizeAfterReboot.ReceiverCollection.CONFIGURATION;

        private static readonly FieldInfo Actions = typeof(OptimizeAfterReboot).GetField("actionsList", BindingFlags.NonPublic | BindingFlags.Instance);

        public AnalyzePageTests()
        {
            TestHost.Init();
        }

        [Fact]
        public void ExportedSelectionIsReadBack()
        {
            var exported = new OptimizationRecord { TemplateName = @"Renvivan\Windows 11 and Server 2022, 2025", CommonOptions = new CommonOptionsModel() };
            exported.CommonOptions.Notification.Disable = true;
            exported.TemplateItemList.Add(new TemplateItem("Visual Effects", "Disable menu show delay", false));
            exported.TemplateItemList.Add(new TemplateItem("Services", "Disable Superfetch service", true));

            OptimizationRecord fromExported = OptimizationRecord.ConvertSelectionRecord(JsonConvert.SerializeObject(exported));

            string Items(OptimizationRecord record) => string.Join("|", record.TemplateItemList.Select(item => item.Entity + "/" + item.Step + "=" + item.IsSelected));
            Assert.Equal("Visual Effects/Disable menu show delay=False|Services/Disable Superfetch service=True", Items(fromExported));
            Assert.True(fromExported.CommonOptions.Notification.Disable);
        }

        [Fact]
        public void CommonOptionsSelectTheAnalysedRowsAndTheirStepsInEveryGroup()
        {
            XmlDocument doc = TemplateCollectionManager.LoadTemplate("Windows 11 and Server 2022, 2025" + TemplateCollectionManager.RENVIVAN_TEMPLATE_NAME_POSTFIX);
            var parser = new OSOT.CollectorMechanism.CollectorXMLParser(doc, new WMICollectorFactory());
            parser.SetProgressUpdateHandler(ProgressReporterUtil.NullReporter);
            parser.SetCollectionValues();
            var bal = new AnalyzeCollectionBAL();
            var rows = bal.getAnalyzeCollection(doc);
            var groups = new List<GroupItem>();
            var steps = new Dictionary<string, StepItem>();
            foreach (GroupItem group in bal.GetOptimizationCollection(doc))
            {
                GroupItem.Flatten(group, groups, steps);
            }
            bool untagged = rows.Single(row => row.Step == "Disable Windows Search service").ValueChildIsChecked;
            var options = new CommonOptionsModel();
            options.VisualEffect.BestQuality = true;
            options.Notification.Disable = true;
            options.Security.Firewall = true;
            // A solid background with the colour box left empty, as the page starts.
            options.Background.AllowSolidBackground = true;

            new CommonOptionsBal(new CommonOptionsDal()).UpdateItemSelectionByCommonOptions(steps, rows, doc, options);

            string Selection(string group, string step) => rows.Single(row => row.Step == step).ValueChildIsChecked + "/" + steps[group + step].IsChecked;
            Assert.Equal(7, groups.Count);
            Assert.Equal("True/True", Selection("Visual Effects", "Adjust for best appearance"));
            Assert.Equal("False/False", Selection("Visual Effects", "Disable window animations"));
            Assert.Equal("True/True", Selection("Common Options", "Disable notification center"));
            Assert.Equal("True/True", Selection("Security", "Disable Windows Firewall"));
            Assert.Equal("True/True", Selection("Common Options", "Set a solid color background"));
            // SmartScreen not kept selects the step that turns it off.
            Assert.Equal("True/True", Selection("Security", "Disable SmartScreen"));
            Assert.Equal(untagged, rows.Single(row => row.Step == "Disable Windows Search service").ValueChildIsChecked);
        }

        [Fact]
        public void HiveLoadAndUnloadStepsGetNoRowInTheTree()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<sequence><group name='g'>"
                        + "<step name='Load HKCU for editing'><action><type>Registry</type><command>LOAD</command><params><keyName>HKLM\\DU</keyName><fileName>ntuser.dat</fileName></params></action></step>"
                        + "<step name='set'><action><type>Registry</type><command>ADD</command><params><keyName>HKLM\\DU\\k</keyName><valueName>v</valueName><type>REG_SZ</type><data>1</data></params></action></step>"
                        + "<group name='sub'><step name='Unload HKCU for editing'><action><type>Registry</type><command>UNLOAD</command><params><keyName>HKLM\\DU</keyName></params></action></step></group>"
                        + "</group></sequence>");

            GroupItem group = new AnalyzeCollectionBAL().GetOptimizationCollection(doc).Single();

            Assert.Equal(new[] { "set" }, group.Steps.Select(step => step.Name));
            Assert.Empty(group.SubGroups.Single().Steps);
        }

        /// <summary>Writes the state as SaveInstance does and reads it back as LoadInstance does.</summary>
        private static OptimizeAfterReboot SaveAndLoad(params IActions[] actions)
        {
            Actions.SetValue(OptimizeAfterReboot.Instance, new List<IActions>(actions));
            using (var stateFile = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stateFile, OptimizeAfterReboot.Instance);
                stateFile.Position = 0;
                Type binder = typeof(OptimizeAfterReboot).GetNestedType("RestoreStateBinder", BindingFlags.NonPublic);
                var formatter = new BinaryFormatter { Binder = (SerializationBinder)Activator.CreateInstance(binder, true) };
                return (OptimizeAfterReboot)formatter.Deserialize(stateFile);
            }
        }

        private class Receiver : IActionReceiver
        {
            public readonly List<IActions> Restored = new List<IActions>();

            public bool RestoreState(IActions actionObj)
            {
                Restored.Add(actionObj);
                return true;
            }
        }

        [Fact]
        public void SavedActionsOutliveTheStateFileAndReplayIntoThePageOnlyOfTheirOwnTypes()
        {
            var analysis = new XmlDocument();
            analysis.LoadXml("<sequence name='t'><group name='g'><step name='s' defaultSelected='false'><action><collection><actualValue>1</actualValue></collection></action></step></group></sequence>");
            var optimization = new XmlDocument();
            optimization.LoadXml("<sequence name='t'><globalVarList><lastRebootId>3</lastRebootId></globalVarList></sequence>");
            OptimizeAfterReboot loaded = SaveAndLoad(
                new ComboSelectionAction(Page, "comboSelection", @"Renvivan\Windows 11 and Server 2022, 2025"),
                new RenderAnalysisResultAction(Page, "renderAnalysisResult", ref analysis),
                new RestoreUserSelectionForOptimization(Page, "restoreUserSelection", 1),
                new RestoreOptimization(Page, "restoreOptimization", optimization));
            var page = new Receiver();
            OptimizeAfterReboot.UpdateReceivers(Page, page);

            // RestoreState replays the actions in the order they were saved.
            foreach (IActions action in (List<IActions>)Actions.GetValue(loaded))
            {
                action.ExecuteAction();
            }

            OptimizeAfterReboot.UpdateReceivers(Page, null);
            Assert.Equal(new[] { "comboSelection", "renderAnalysisResult", "restoreUserSelection", "restoreOptimization" }, page.Restored.Select(action => action.GetActionName()));
            Assert.Equal(@"Renvivan\Windows 11 and Server 2022, 2025", ((ComboSelectionAction)page.Restored[0]).TemplateName);
            Assert.Equal(analysis.OuterXml, ((RenderAnalysisResultAction)page.Restored[1]).AnalysisResult.OuterXml);
            Assert.Equal(1, ((RestoreUserSelectionForOptimization)page.Restored[2]).CheckBoxStates);
            Assert.Equal("3", ((RestoreOptimization)page.Restored[3]).OptimizationResult.SelectSingleNode("//lastRebootId").InnerText);
            // A state file naming a type from elsewhere is refused.
            Assert.Throws<SerializationException>(() => SaveAndLoad(new ForeignAction()));
        }

        [Serializable]
        private class ForeignAction : IActions
        {
            public string GetActionName() => "foreign";

            public void ExecuteAction()
            {
            }

            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
            }
        }
    }
}
