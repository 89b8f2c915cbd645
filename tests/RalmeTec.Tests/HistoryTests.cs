using System;
using System.IO;
using System.Linq;
using System.Xml;
using RalmeTec.BAL;
using Xunit;

namespace RalmeTec.Tests
{
    /// <summary>
    /// Archiving optimization and rollback results and reading the history back.
    /// </summary>
    [Collection("Command line")]
    public class HistoryTests
    {
        private static XmlDocument Result(string description)
        {
            var doc = new XmlDocument();
            doc.LoadXml($"<sequence description='{description}'><group name='g'><step name='s'/></group></sequence>");
            return doc;
        }

        private static string NewArchive()
        {
            string folder = Path.Combine(TestHost.ProgramData, "archive-" + Guid.NewGuid().ToString("N"));
            HistoryManager.Instance.ArchiveFolder = folder;
            return folder;
        }

        [Fact]
        public void OptimizationThenRollbackGiveTwoHistoryEntries()
        {
            string folder = NewArchive();
            // A folder given with its closing separator names the same folder.
            HistoryManager.Instance.ArchiveFolder = folder + "\\";
            var doc = Result("first run");
            Assert.True(HistoryBAL.SaveOptimizeResult("Renvivan\\Win11[2024_01_02_03_04_05].xml", doc));

            var archived = Directory.GetFiles(folder).Single();
            Assert.Equal("Renvivan Win11[2024_01_02_03_04_05].xml", Path.GetFileName(archived));

            var saved = new XmlDocument();
            saved.Load(archived);
            Assert.True(HistoryBAL.SaveRollbackResult(Path.GetFileName(archived), saved));

            var history = HistoryManager.Instance.GetHistoryDetails();
            Assert.Equal(new[] { "Optimization", "Rollback" }, history.Select(h => h.OperationType));
            Assert.All(history, h => Assert.Equal("first run", h.Description));
            Assert.All(history, h => Assert.Equal(Environment.MachineName, h.MachineName));
            Assert.True(history[0].IsTemplateRollback);
            Assert.False(history[1].IsTemplateRollback);
        }

        /// <summary>
        /// The History page rolls back the file a row names: the record it reads each row from (by
        /// enumerating HistoryManager.Instance) keeps the archived file's name, whose stamp is not
        /// the run's recorded date and time.
        /// </summary>
        [Fact]
        public void HistoryRowNamesTheArchivedFileWhateverTheRunsTime()
        {
            string folder = NewArchive();
            Assert.True(HistoryBAL.SaveOptimizeResult("Win11[2020_01_02_03_04_05].xml", Result("run")));

            var rows = new System.Collections.Generic.List<Model.HistoryDetails>();
            foreach (var record in HistoryManager.Instance)
            {
                rows.Add(record);
            }
            var row = rows.Single();

            Assert.NotEqual(new DateTime(2020, 1, 2, 3, 4, 5), row.TimeStamp);
            Assert.Equal("Win11[2020_01_02_03_04_05]", Path.GetFileNameWithoutExtension(row.TemplateName));
            Assert.True(File.Exists(row.TemplateName));
        }

        [Fact]
        public void DocumentWithoutSequenceIsNotArchived()
        {
            string folder = NewArchive();
            var doc = new XmlDocument();
            doc.LoadXml("<other/>");
            Assert.False(HistoryBAL.SaveOptimizeResult("x.xml", doc));
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public void DashedDatesAreReadAndUnreadableOnesSkipped()
        {
            string folder = NewArchive();
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "a.xml"),
                "<sequence><globalVarList><machineName>m</machineName><optDetails date='03-07-2024' time='14:05:09'/></globalVarList></sequence>");
            File.WriteAllText(Path.Combine(folder, "b.xml"),
                "<sequence><globalVarList><machineName>m</machineName><optDetails date='2024.03.07' time='14:05:09'/></globalVarList></sequence>");

            var history = HistoryManager.Instance.GetHistoryDetails();
            Assert.Equal(new DateTime(2024, 3, 7, 14, 5, 9), history.Single().TimeStamp);
        }
    }
}
