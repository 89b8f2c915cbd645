using System;
using System.IO;
using System.Reflection;
using System.Xml;
using RalmeTec.Model;
using RalmeTec.View.Configuration;
using OSOT.Common;

namespace RalmeTec.BAL
{
    public class FinalizeBal : IFinalizeBal
    {
        /// <summary>
        /// The 64-bit tool name is chosen by the OS bitness, not by the bitness of this process.
        /// </summary>
        public static readonly string Sdelete = Environment.Is64BitOperatingSystem ? "sdelete64.exe" : "sdelete.exe";

        public const string LGPO = "LGPO.exe";

        private bool _analysisDone;

        public bool CheckFileInCurrentDirOrSystem32(string exeName)
        {
            return File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeName)) || File.Exists(Path.Combine(Environment.SystemDirectory, exeName));
        }

        /// <summary>
        /// Update step selection in finalize xml
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <param name="stepType"></param>
        /// <param name="selected"></param>
        private void UpdateStepSelection(XmlDocument xmlDocument, string stepType, bool selected)
        {
            // Every step with a matching finalizeType must carry a defaultSelected attribute; a
            // missing one throws NullReferenceException.
            foreach (XmlNode step in xmlDocument.SelectNodes("//step[@finalizeType='" + stepType + "']"))
            {
                if (step.Attributes != null)
                {
                    // Written lower case ("true"/"false") because RemoveUnselectedStep compares
                    // against the literal 'false'.
                    step.Attributes["defaultSelected"].Value = selected.ToString().ToLower();
                }
            }
        }

        /// <summary>
        /// Copy external tools to system32 folder
        /// </summary>
        public void CopyExternalToolToSystem32(string toolName)
        {
            try
            {
                var sourcePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, toolName);
                var targetPath = Path.Combine(Environment.SystemDirectory, toolName);
                // Overwrites an existing copy. Any failure, including lack of rights to the system
                // directory, is reported as the tool missing.
                File.Copy(sourcePath, targetPath, true);
            }
            catch (Exception)
            {
                throw new ArgumentException(toolName + " is not existed.");
            }
        }

        /// <summary>
        /// Check if the executing OS is windows 11
        /// </summary>
        /// <returns></returns>
        private bool IsExecutingOnWindows11()
        {
            // Windows 11 still reports major version 10, so build 22000 and above is what tells it
            // apart.
            return Environment.OSVersion.Version.Major == 10 && Environment.OSVersion.Version.Build >= 22000;
        }

        /// <summary>
        /// Update finalize xml content based on selections
        /// </summary>
        /// <param name="finalize"></param>
        /// <returns></returns>
        public XmlDocument UpdateFinalizeStep(FinalizeModel finalize)
        {
            var finalizeTemplateDoc = LoadFinalizeStepXmlDocument();
            UpdateStepSelection(finalizeTemplateDoc, "NGEN", finalize.NGEN);

            //Do not cleanup WinSxS on Windows 11 caused by a known windows issue, but cleanup WinSxS when finalize step is selected
            UpdateStepSelection(finalizeTemplateDoc, "SideBySideComponentCleanup_1", !IsExecutingOnWindows11() && finalize.SideBySideComponentCleanup);
            UpdateStepSelection(finalizeTemplateDoc, "SideBySideComponentCleanup_2", finalize.SideBySideComponentCleanup);

            UpdateStepSelection(finalizeTemplateDoc, "Compact", finalize.Compact);
            UpdateStepSelection(finalizeTemplateDoc, "DiskCleanUp", finalize.DiskCleanUp);
            UpdateStepSelection(finalizeTemplateDoc, "ClearSystemEventLogs", finalize.ClearSystemEventLogs);
            UpdateStepSelection(finalizeTemplateDoc, "ClearKMSSetting", finalize.ClearKMSSetting);
            UpdateStepSelection(finalizeTemplateDoc, "FlushDNSCache", finalize.FlushDNSCache);
            UpdateStepSelection(finalizeTemplateDoc, "ReleaseIPAddress", finalize.ReleaseIPAddress);
            UpdateStepSelection(finalizeTemplateDoc, "DisableSuperfetch", finalize.DisableSuperfetch);
            UpdateStepSelection(finalizeTemplateDoc, "CleanDefaultUserProfile", finalize.CleanDefaultUserProfile);
            UpdateStepSelection(finalizeTemplateDoc, "Sdelete", finalize.Sdelete);
            // The tool must be in the system directory before the command path is written, because
            // the command is pointed at that folder.
            if (finalize.Sdelete)
            {
                if (!File.Exists(Path.Combine(Environment.SystemDirectory, Sdelete)))
                {
                    CopyExternalToolToSystem32(Sdelete);
                }
                UpdateSdeleteStepCommand(finalizeTemplateDoc);
            }
            if (finalize.LGPO && !File.Exists(Path.Combine(Environment.SystemDirectory, LGPO)))
            {
                CopyExternalToolToSystem32(LGPO);
            }
            UpdateStepSelection(finalizeTemplateDoc, "LGPO", finalize.LGPO);
            UpdateStepSelection(finalizeTemplateDoc, "StopService", finalize.StopService);
            return finalizeTemplateDoc;
        }

        /// <summary>
        /// Update sdelete step command with the correct path 
        /// </summary>
        /// <param name="xmlDocument"></param>
        private void UpdateSdeleteStepCommand(XmlDocument xmlDocument)
        {
            var sdeleteStepNode = xmlDocument.SelectSingleNode("//step[@name='ZeroFreeSpace']");
            if (sdeleteStepNode != null)
            {
                // Assumes the ZeroFreeSpace step's first child holds the commands and that the
                // last one holds the placeholders.
                var lastCommandNode = sdeleteStepNode.FirstChild.LastChild;

                lastCommandNode.InnerText = lastCommandNode.InnerText
                                                        .Replace("${sdelete_path}", Environment.SystemDirectory)
                                                        .Replace("${sdelete_ver}", Sdelete);
            }
        }

        private XmlDocument LoadFinalizeStepXmlDocument()
        {
            XmlDocument xmlDocument = null;
            var assembly = Assembly.GetExecutingAssembly();
            var resourceName = "RalmeTec.Tools.Finalize.xml";
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream != null)
                {
                    xmlDocument = new XmlDocument();
                    xmlDocument.Load(stream);
                }
                stream.Close();
            }

            return xmlDocument;
        }

        public void RemoveUnselectedStep(XmlDocument xmlDocument)
        {
            var finalizeJobsGroup = xmlDocument.SelectSingleNode("//group[@name='Finalize jobs']");

            // Only direct children of the "Finalize jobs" group can be removed; an unselected step
            // elsewhere makes RemoveChild throw.
            var stepList = xmlDocument.SelectNodes("//step[@defaultSelected='false']");
            foreach (XmlNode step in stepList)
            {
                finalizeJobsGroup.RemoveChild(step);
            }
        }

        public bool AnalyzeStepCondition(XmlDocument stepXmlDocument)
        {
            try
            {
                var analysisWindow = new ProgressBar(stepXmlDocument, ActionName.Analyse);
                analysisWindow.Closed += AnalysisWindowCloseEventHandler;
                analysisWindow.ShowDialog();

                // Set by the close handler; closing the window before analysis finishes leaves it
                // false and aborts.
                if (!_analysisDone)
                {
                    return false;
                }
                var templateCollection = stepXmlDocument.SelectNodes("//step");
                if (templateCollection.Count > 0)
                {
                    foreach (XmlNode step in templateCollection)
                    {
                        var condition = step.SelectSingleNode(".//collection/meetCondition")?.InnerText;
                        // Steps whose collection reports "condition not met" are dropped, so only
                        // applicable steps reach DoFinalize.
                        if ("condition not met".Equals(condition))
                        {
                            step.ParentNode.RemoveChild(step);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write("Failed to finish analysis task due to " + ex.Message + " \r\n " + ex.StackTrace);
                return false;
            }
            return true;
        }

        private void AnalysisWindowCloseEventHandler(object sender, EventArgs e)
        {
            var window = sender as ProgressBar;
            _analysisDone = window.IsAnalysisDone;
        }

        public void DoFinalize(XmlDocument stepXmlDocument)
        {
            var finalizeOptimization = new ProgressBar(stepXmlDocument, ActionName.Finalize);
            finalizeOptimization.ShowDialog();
        }

        public bool NoOptionSelected(FinalizeModel model)
        {
            // StopService is not part of this check, so selecting only it still counts as no
            // option selected.
            return !model.SideBySideComponentCleanup && !model.NGEN && !model.Compact && !model.DiskCleanUp
                 && !model.ClearSystemEventLogs && !model.ClearKMSSetting && !model.FlushDNSCache && !model.ReleaseIPAddress && !model.DisableSuperfetch && !model.CleanDefaultUserProfile && !model.Sdelete && !model.LGPO;
        }
    }
}
