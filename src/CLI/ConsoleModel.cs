/*
 * Runs the command-line operations (analyze-and-optimize, analysis report, generalize, finalize
 * and rollback) over one working template XmlDocument kept in _xmlDoc. Each constructor prepares
 * what a group of entry points needs: the template constructor loads _xmlDoc, the answer-file
 * constructor loads the sysprep answer file for Generalize and MdtGeneralize, and the finalize
 * constructor keeps the settings FinalizeStep reads. Most entry points reshape _xmlDoc by
 * rewriting step defaultSelected attributes and removing steps, call DoAnalysis to collect current
 * machine values, and finish in DoOptimization, which passes the document to the optimization
 * manager. Optimization runs also write a JSON selection record, a history copy of the template
 * and an HTML report.
 */
using RalmeTec.BAL;
using RalmeTec.Common;
using RalmeTec.Model;
using RalmeTec.Model.AnalyzeModel;
using RalmeTec.Report;
using RalmeTec.View.Configuration;
using RalmeTec.ViewModel.AnalyzeViewModel;
using RalmeTec.ViewModel.GeneralizeModel;
using OSOT.CollectorMechanism;
using OSOT.CollectorMechanism.Local;
using OSOT.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;


namespace RalmeTec.CLI
{
    class ConsoleModel
    {
        private readonly OptimizeBAL _optimizeBal = new OptimizeBAL();
        private readonly IGeneralizeBal _generalizeBal = new GeneralizeBal();
        /// <summary>
        /// Sysprep answer file, assigned only by the answer-file constructor; Generalize and
        /// MdtGeneralize edit it in place and write it to disk.
        /// </summary>
        private readonly XmlDocument _xmlDocSysprep;
        /// <summary>
        /// Working template: loaded, edited (selection flags, removed steps) and finally executed
        /// by DoOptimization; most methods read and write it directly.
        /// </summary>
        private XmlDocument _xmlDoc;
        /// <summary>
        /// Result of the last DoAnalysis run; ReportAnalysisResult adds its details to the report
        /// only when it is set.
        /// </summary>
        private XmlDocument _xmlDocAnalysis;
        /// <summary>
        /// Only tested for null: FilterItems removes unselected steps only when a level was passed
        /// in.
        /// </summary>
        private readonly string _level;
        /// <summary>
        /// Starts as the report directory; DoReport replaces it with the full path of the HTML file
        /// it writes.
        /// </summary>
        private string _analysisReportFile;
        private LocalTemplate.LocalTemplateInfo _templateInfo;
        private CommonOptionsBal _commonOptionsBal;
        private CommonOptionsModel _commonOptions;
        private readonly string _applyOptimizationFilePath;
        private readonly FinalizeModel _finalizeConfig;
        /// <summary>
        /// Selection record filled by ValidateImportedSelection and read by AnalysisAndOptimize
        /// right after a successful validation.
        /// </summary>
        private OptimizationRecord _optRec;
        private readonly ILoaderHelper _loadHelper;
        /// <summary>
        /// Set when a non-empty external answer file name was given; Generalize then skips the
        /// cfg-based answer file settings.
        /// </summary>
        private readonly bool _ExternalAnswerFileApplied;

        /// <summary>
        /// Constructor for analyze, report and optimize runs; the template is loaded here, so the
        /// instance is ready for AnalysisAndOptimize or GenerateAnalysisReport right away.
        /// </summary>
        public ConsoleModel(ILoaderHelper loadHelper, string template, string level, string analysisReportFile, CommonOptionsModel commonOptions, string applyOptimizationFilePath)
        {
            // The parameter name of ArgumentNullException gets the message text here; the null
            // check still stops construction before any helper call.
            _loadHelper = loadHelper ?? throw new ArgumentNullException("ILoaderHelper is NULL");
            _commonOptions = commonOptions;
            _level = level;
            _analysisReportFile = analysisReportFile;
            _commonOptionsBal = new CommonOptionsBal();
            _applyOptimizationFilePath = applyOptimizationFilePath;
            // LoadTemplate can return early without loading (unknown Renvivan template name),
            // which leaves _xmlDoc null, and the archive folder below is still set.
            LoadTemplate(template);
            // History results from DoOptimization and DoOptimizationForSpecifiedTemplate are saved
            // under <public template root>\Archive\<machine name>.
            HistoryManager.Instance.ArchiveFolder = LocalTemplate.LocalTemplateManager.GetPublicTemplateRootPath() + "\\Archive\\" + Environment.MachineName;
        }


        /// <summary>
        /// Minimal constructor: no template or answer file is loaded, so only calls that build
        /// _xmlDoc themselves, such as Rollback, have a document to work on.
        /// </summary>
        public ConsoleModel(ILoaderHelper loadHelper)
        {
            _loadHelper = loadHelper ?? throw new ArgumentNullException("ILoaderHelper is NULL");
        }

        /// <summary>
        /// Update all "defaultSelected" value by value of selected
        /// </summary>
        /// <param name="selected"></param>
        internal void UpdateDefaultSelectAttributeForAllStep(bool selected)
        {
            // Guards callers using an instance whose constructor loaded no template, or whose
            // LoadTemplate returned early.
            if (_xmlDoc == null)
            {
                throw new ArgumentException("Template is not loaded correctly.");
            }
            // Every step in the document gets "true" or "false" in lowercase, the same form
            // FilterItems and FilterItemsByDefaultSelection compare against.
            foreach (XmlNode node in _xmlDoc.SelectNodes("//step"))
            {                
                if (node.Attributes != null)
                    node.Attributes["defaultSelected"].Value = selected.ToString().ToLower();
            }
        }

        /// <summary>
        /// Constructor for the generalize paths; construction fails when no answer file document
        /// comes back.
        /// </summary>
        public ConsoleModel(ILoaderHelper loadHelper, String externalAnswerFile)
        {
            _loadHelper = loadHelper;
            // A non-empty externalAnswerFile selects LoadExternalAnswerFile, which is called with
            // CmdOptions.SysprepPath; an empty or null one selects the built-in answer file.
            _xmlDocSysprep = String.IsNullOrEmpty(externalAnswerFile)? _loadHelper.GetGeneralizeBal().LoadBuildInAnswerFile(): _loadHelper.GetGeneralizeBal().LoadExternalAnswerFile(CmdOptions.SysprepPath);
            _ExternalAnswerFileApplied = !string.IsNullOrEmpty(externalAnswerFile);
            if (_xmlDocSysprep == null)
            {
                throw new ArgumentNullException("Generalize answer file was not loaded.");
            }
        }

        /// <summary>
        /// Constructor for FinalizeStep; the finalize settings are kept and the step template is
        /// built later from them.
        /// </summary>
        public ConsoleModel(ILoaderHelper loadHelper, FinalizeModel finalizeConfig)
        {
            _loadHelper = loadHelper;
            _finalizeConfig = finalizeConfig;
        }

        public LocalTemplate.LocalTemplateInfo GetTemplateInfo()
        {
            return _templateInfo;
        }

        /// <summary>
        /// Generalize needs the OS in audit mode and a passing precheck; either failure reports a
        /// message and returns false before any file is written.
        /// </summary>
        public bool Generalize(string terminateProcess)
        {
            if (!_loadHelper.GetGeneralizeBal().IsAuditMode())
            {
                _loadHelper.GetReporterInstance().ReportProgress("\r\nYour OS is not in Audit Mode.Generalize cant't be finished.");
                return false;
            }

            _loadHelper.GetReporterInstance().ReportProgress("Starting Generalize Prechecks");
            // The precheck message is both logged and shown, so the user sees why generalize
            // stopped.
            if(!_generalizeBal.GetGeneralizePrecheckResult(out string returnMsg))
            {
                _Logger.Logger.Write(returnMsg);
                _loadHelper.GetReporterInstance().ReportProgress(returnMsg);
                return false;
            }


            try
            {
                // The answer file is edited in this order: OS-specific changes, then (for the
                // built-in file only) settings from AnswerFileSetting, then the optional antivirus
                // command; all of them land in _xmlDocSysprep before it is written out.
                _loadHelper.GetGeneralizeBal().UpdateAnswerFileByOsCondition(_xmlDocSysprep);
                if (!_ExternalAnswerFileApplied)
                {
                    AnswerFileSetting ansFileSetting = new AnswerFileSetting();
                    _loadHelper.GetGeneralizeBal().UpdateAnswerFileByCfg(_xmlDocSysprep, ansFileSetting.GenerateAnswerFileSetting()); 
                }

                // The antivirus command gets the program folder without its last character;
                // BaseDirectory ends in a separator, so "C:\App\" is passed as "C:\App".
                if (CmdOptions.DisableAntivirusInFirstLogon)
                {
                    string programFolder = AppDomain.CurrentDomain.BaseDirectory;
                    _loadHelper.GetGeneralizeBal().AppendAntivirusCmdToAnswerFile(_xmlDocSysprep, programFolder.Substring(0, programFolder.Length-1));
                }
                
                // The step template for generalize is derived from the finished answer file and
                // becomes the working _xmlDoc.
                _xmlDoc = _loadHelper.GetGeneralizeBal().UpdateGeneralizeStepByOsCondition(_xmlDocSysprep);

                // The answer file is written to the fixed Sysprep folder as unattend.xml before
                // any generalize step runs.
                File.WriteAllText("C:\\Windows\\System32\\Sysprep\\unattend.xml", _xmlDocSysprep.InnerXml);

                // Steps whose defaultSelected is "false" are dropped, so only preselected
                // generalize steps reach DoOptimization.
                FilterItemsByDefaultSelection(_xmlDoc);
                // The object returned for the named process is started before the steps run.
                CommonHelper.TerminateProcessByName(terminateProcess).Start();
                return DoOptimization(OperationType.Generalize);
            }
            catch (Exception ex)
            {
                _loadHelper.GetReporterInstance().ReportProgress("\r\n" + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// MdtGeneralize takes its settings from JSON in CmdOptions.AnswerFileContent instead of
        /// AnswerFileSetting, and unlike Generalize it runs no audit-mode check or precheck; the
        /// remaining steps match Generalize.
        /// </summary>
        public bool MdtGeneralize(string terminateProcess)
        {
            try
            {
                SimpleAnswerFileSetting simpleAnswerFileSetting = Newtonsoft.Json.JsonConvert.DeserializeObject<SimpleAnswerFileSetting>(CmdOptions.AnswerFileContent);
                // When the password still holds the literal "%AdminPassword%" text it is cleared,
                // so that text is never put into the answer file.
                if (simpleAnswerFileSetting.AdminPassword.Equals("%AdminPassword%"))
                {
                    simpleAnswerFileSetting.AdminPassword = string.Empty;
                }
                _loadHelper.GetGeneralizeBal().UpdateAnswerFileByOsCondition(_xmlDocSysprep);
                _loadHelper.GetGeneralizeBal().UpdateAnswerFileByCfg(_xmlDocSysprep, simpleAnswerFileSetting.GetAnswerFileSetting());

                if (CmdOptions.DisableAntivirusInFirstLogon)
                {
                    // Here the antivirus command path is "%SystemDrive%" instead of the program
                    // folder.
                    _loadHelper.GetGeneralizeBal().AppendAntivirusCmdToAnswerFile(_xmlDocSysprep, "%SystemDrive%");
                }
                _xmlDoc = _loadHelper.GetGeneralizeBal().UpdateGeneralizeStepByOsCondition(_xmlDocSysprep);

                File.WriteAllText("C:\\Windows\\System32\\Sysprep\\unattend.xml", _xmlDocSysprep.InnerXml);
                FilterItemsByDefaultSelection(_xmlDoc);
                CommonHelper.TerminateProcessByName(terminateProcess).Start();
                return DoOptimization(OperationType.Generalize);
            }
            catch (Exception ex)
            {
                _loadHelper.GetReporterInstance().ReportProgress("\r\n" + ex.StackTrace);
                return false;
            }
        }


        /// <summary>
        /// Finalize builds its step template from the finalize settings, removes unselected steps,
        /// analyzes, drops steps already in the wanted state, and runs what remains.
        /// </summary>
        public bool FinalizeStep()
        {
            try
            {
                _xmlDoc = _loadHelper.GetFinalizeBal().UpdateFinalizeStep(_finalizeConfig);
                _loadHelper.GetFinalizeBal().RemoveUnselectedStep(_xmlDoc);

                // Analysis must come before FilterItemsByCondition, which reads the collected
                // values in the step nodes.
                DoAnalysis();

                FilterItemsByCondition(_xmlDoc);
                // With disk clean-up selected, the object returned for "cleanmgr" is started
                // before the steps run.
                if (_finalizeConfig.DiskCleanUp)
                {
                    CommonHelper.TerminateProcessByName("cleanmgr").Start();
                }
                return DoOptimization(OperationType.Finalize);
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write("Failed to run finalize task due to " + ex.Message + " \r\n" + ex.StackTrace);
                _loadHelper.GetReporterInstance().ReportProgress("\r\n" + ex.Message);
                return false;
            }
            finally
            {
                // Runs whether finalize succeeds, fails or throws: the file named by
                // FinalizeBal.Sdelete is removed from the system directory if present.
                String deleteLocation = Path.Combine(Environment.SystemDirectory, FinalizeBal.Sdelete);
                if (File.Exists(deleteLocation))
                {
                    File.Delete(deleteLocation);
                }
            }
        }

        /// <summary>
        /// Rollback runs the steps of a saved XML document with the rollback flag, and on success
        /// saves the result to history.
        /// </summary>
        public bool Rollback(string rollbackXmlPath)
        {
            try
            {
                // A blank path is rejected before any loading; a missing or malformed file throws
                // inside Load and ends up in the catch, returning false.
                if (string.IsNullOrWhiteSpace(rollbackXmlPath))
                {
                    _loadHelper.GetReporterInstance().ReportProgress("\r\nRollback XML path is not specified.");
                    return false;
                }
                _xmlDoc = new XmlDocument();
                _xmlDoc.Load(rollbackXmlPath);
                var result = DoOptimization(OperationType.Rollback);
                if (result)
                {
                    // The saved name keeps the base name and forces ".xml": "D:\hist\run1.bak" is
                    // saved as "run1.xml".
                    string rollbackXmlName = Path.GetFileNameWithoutExtension(rollbackXmlPath) + ".xml";
                    // The archive folder is reset to <ArchiveRootPath>\<machine name> before
                    // saving, overriding what the template constructor set.
                    HistoryManager.Instance.ArchiveFolder = Path.Combine(CAction.ArchiveRootPath, Environment.MachineName);
                    if(!HistoryBAL.SaveRollbackResult(rollbackXmlName, _xmlDoc))
                    {
                        Console.Write("Rollback Result save failed!");
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write("Failed to run rollback task due to " + ex.Message + " \r\n" + ex.StackTrace);
                _loadHelper.GetReporterInstance().ReportProgress("\r\n" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads a selection record file into _optRec and returns false, with a message, when it is
        /// empty or cannot be parsed.
        /// </summary>
        private bool ValidateImportedSelection(string optimizationRecordFilePath)
        {
            try
            {
                // A ".\" path is resolved against the executable's folder, not the current
                // directory: ".\rec.json" becomes "<exe folder>\rec.json".
                if (optimizationRecordFilePath.StartsWith(@".\"))
                {
                    optimizationRecordFilePath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule?.FileName) + "\\" +
                                                 optimizationRecordFilePath.Substring(2);
                }

                string content = File.ReadAllText(optimizationRecordFilePath);

                if (string.IsNullOrEmpty(content) || string.IsNullOrWhiteSpace(content))
                {
                    _loadHelper.GetReporterInstance().ReportProgress("Empty file can't be applied.");
                    return false;
                }

                // A record that parses but has no template items is re-read through
                // ConvertSelectionRecord, which is tried as a second format for the same text.
                _optRec = Newtonsoft.Json.JsonConvert.DeserializeObject<OptimizationRecord>(content);

                if (_optRec.TemplateItemList.Count == 0)
                {
                    _optRec = View.Configuration.Configuration.ConvertSelectionRecord(content);
                }
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Error, "Exception: " + ex.Message);
                _Logger.Logger.Write(_Logger.LogLevel.Error, "Exception StackTrace: " + ex.StackTrace);
                _loadHelper.GetReporterInstance().ReportProgress(
                    "Failed to load last selections. OSOT doesn't support content format of the imported file.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies each recorded selection onto the matching step, found by group name and step
        /// name; records with no match in the template are skipped.
        /// </summary>
        private void UpdateTemplateByOptimizationRecord(IEnumerable<TemplateItem> itemList)
        {
            foreach (TemplateItem item in itemList)
            {
                var entity = item.Entity;
                // The quote type is picked so the name can hold the other kind: an entity Say "hi"
                // gives //group[@name='Say "hi"'], and a plain name uses double quotes. The two
                // parts join into //group[...]//step[...], a named step anywhere under the named
                // group.
                string targetString = entity.Contains("\"") ? "//group[@name='" + entity + "']" : "//group[@name=\"" + entity + "\"]";
                var step = item.Step;
                string stepString = step.Contains("\"") ? "//step[@name='" + step + "']" : "//step[@name=\"" + step + "\"]";
                var node = _xmlDoc.SelectSingleNode(targetString + stepString);
                // The stored value is lowercase "true" or "false", the form the filters compare
                // against.
                if (node?.Attributes != null)
                    node.Attributes["defaultSelected"].Value = item.IsSelected ? Boolean.TrueString.ToLower() : Boolean.FalseString.ToLower();
            }
        }

        /// <summary>
        ///     add the step's selection to the optimization record
        /// </summary>
        /// <param name="model"></param>
        private void AddToOptimizationRecord(AnalyzeCollectionModel model)
        {
            // Appends one step's entity, step name and checked state to the shared optimization
            // record held by the loader helper.
            TemplateItem item = new TemplateItem(model.Entity, model.Step, model.ValueChildIsChecked);
            _loadHelper.GetOptimizationRecord().TemplateItemList.Add(item);
        }

        /// <summary>
        /// Three ways to set selections before running: no apply file and no saved record
        /// (command-line common options only); a saved record at OptimizedTemplateDataFilePath
        /// (restore it, then apply only changed common options); or an explicit apply file (its
        /// common options, then its item selections).
        /// </summary>
        public bool AnalysisAndOptimize()
        {
            try
            {
                if (_applyOptimizationFilePath == null)
                {
                    if (!File.Exists(CAction.OptimizedTemplateDataFilePath))
                    {
                        UpdateTemplateByCommonOptions(_commonOptions);
                    }
                    else
                    {
                        if (!ValidateImportedSelection(CAction.OptimizedTemplateDataFilePath))
                        {
                            return false;
                        }

                        // Saved selections are restored first; changed common options are then
                        // executed directly instead of through template selections.
                        UpdateTemplateByOptimizationRecord(_optRec.TemplateItemList);
                        // A record without common options is compared against a default
                        // CommonOptionsModel.
                        var preOptions = _optRec.CommonOptions ?? new CommonOptionsModel();
                        if (_commonOptions != null)
                        {
                            // Only options that differ from the previous ones produce command
                            // templates, and each template is optimized and saved to history on
                            // its own, before the main template runs.
                            var needUpdateNamingList = _commonOptionsBal.GenerateCommonOptionTemplate(_commonOptions, preOptions);
                            var xmlDoccommonOption = _commonOptionsBal.ComposeCommonOptionsCommand(needUpdateNamingList, _commonOptions);
                            foreach (var item in xmlDoccommonOption)
                            {
                                DoOptimizationForSpecifiedTemplate(item);
                            }
                        }
                        // The special build-in app and background commands in the working template
                        // are rebuilt from the previous options, not the new ones.
                        UpdateSpecialStepCmd(preOptions);
                    }
                }
                else
                {
                    // load pre selection from OptimizationRecord.json
                    if (!ValidateImportedSelection(_applyOptimizationFilePath))
                    {
                        return false;
                    }

                    // Common options go first and the record's item selections second, so a step
                    // set by both ends with the record's value.
                    UpdateTemplateByCommonOptions(_optRec.CommonOptions);
                    UpdateTemplateByOptimizationRecord(_optRec.TemplateItemList);
                    // The applied file's options replace the command-line ones, so
                    // SaveOptimizationRecord stores them with the new record.
                    _commonOptions = _optRec.CommonOptions;
                }

                // Template optimization runs in every branch that got this far; any exception from
                // it or the setup above is reported and turns into false.
                var optimizeByTemplateRst = RunOptimizationByTemplate();
                _loadHelper.GetReporterInstance().ReportProgress("Done.");


                return optimizeByTemplateRst;
            }
            catch (Exception ex)
            {
                _loadHelper.GetReporterInstance().ReportProgress("Failed to execute optimization. Error info: \\r\\n" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A null model leaves the template unchanged.
        /// </summary>
        private void UpdateSpecialStepCmd(CommonOptionsModel commonOptionsModel)
        {
            if (commonOptionsModel == null)
            {
                return;
            }

            _commonOptionsBal.UpdateBuildInAppItem(null, null, _xmlDoc, commonOptionsModel.BuildInApp, commonOptionsModel.WindowsSearch);
            _commonOptionsBal.UpdateBackgroundItem(_xmlDoc, commonOptionsModel);
        }

        /// <summary>
        /// Produces an analysis report without optimizing: localizes the template, filters it for
        /// the OS, analyzes, then writes the report; it returns true even when DoReport writes
        /// nothing.
        /// </summary>
        public bool GenerateAnalysisReport()
        {
            OSFilterBAL filterBal = new OSFilterBAL();
            using (var localizeBal = new LocalizationBal())
            {
                // The root "sequence" node's uid picks the database table used to localize the
                // template text.
                var uid = CommonHelper.GetXmlNodeAttr(_xmlDoc.SelectSingleNode("sequence"), "uid");
                var dbTableName = localizeBal.GetDatabaseTableName(uid);
                localizeBal.LocalizeTemplateXmlDocument(_xmlDoc, dbTableName);
            }
            filterBal.GetFilteredTemplate(_xmlDoc, false);
            Console.WriteLine("Exporting...");
            DoAnalysis();
            DoReport();
            return true;
        }

        /// <summary>
        /// The order matters: OS filtering, then the selection record (taken before unselected
        /// steps are removed), then removal of unselected steps, analysis, removal of steps already
        /// in the wanted state, and execution.
        /// </summary>
        private bool RunOptimizationByTemplate()
        {
            try
            {
                OSFilterBAL filterBal = new OSFilterBAL();
                filterBal.GetFilteredTemplate(_xmlDoc, false);

                SaveOptimizationRecord(_xmlDoc);

                FilterItems();
                DoAnalysis();

                FilterItemsByCondition(_xmlDoc);
                return DoOptimization(OperationType.Optimization);
            }
            finally
            {
                // The record file written by SaveOptimizationRecord is deleted on every exit from
                // this method, including when optimization throws.
                if (File.Exists(CAction.OptimizedTemplateDataFilePath))
                {
                    File.Delete(CAction.OptimizedTemplateDataFilePath);
                }
            }
        }

        /// <summary>
        /// Builds the selection record from every analyzed step and writes it as JSON to
        /// OptimizedTemplateDataFilePath.
        /// </summary>
        private void SaveOptimizationRecord(XmlDocument templateXmlDoc)
        {
            AnalyzeCollectionBAL analyzeBal = new AnalyzeCollectionBAL();
            foreach (AnalyzeCollectionModel model in analyzeBal.getAnalyzeCollection(templateXmlDoc))
            {
                AddToOptimizationRecord(model);
            }
            // Common options go into the record only when the template's SupportCommonOptions text
            // parses as true; any other text, or none, stores null.
            if (bool.TryParse(_templateInfo.SupportCommonOptions, out var isSupportCommonOptions) &&
                isSupportCommonOptions)
            {
                _loadHelper.GetOptimizationRecord().CommonOptions = _commonOptions;
            }
            else
            {
                _loadHelper.GetOptimizationRecord().CommonOptions = null;
            }

            _loadHelper.GetOptimizationRecord().SupportedOsList = _templateInfo.supportedOSList;
            _loadHelper.GetOptimizationRecord().TemplateName = CAction.TemplateNameWithPrefix;

            // write the optimization record to the file
            File.WriteAllText(CAction.OptimizedTemplateDataFilePath,
                Newtonsoft.Json.JsonConvert.SerializeObject(_loadHelper.GetOptimizationRecord()));
        }

        /// <summary>
        /// Resolves the template argument to a path, loads it into _xmlDoc, and sets CAction's
        /// template name fields; an unloadable path throws.
        /// </summary>
        private void LoadTemplate(string template)
        {
            _loadHelper.GetReporterInstance().ReportProgress("Loading template...");
            // With no template given, the OS default template is used, and its prefixed name is
            // recorded when it is one of the Renvivan templates.
            if (string.IsNullOrEmpty(template))
            {
                template = DataAccess.TemplateCollectionManager.GetDefaultTemplateByOs();
                var renvivanTemplate = DataAccess.TemplateCollectionManager.GetRenvivanTemplate(out _)
                    .Where(file => file.Path.Equals(template)).FirstOrDefault();
                if (renvivanTemplate != null)
                {
                    CAction.TemplateNameWithPrefix = renvivanTemplate.NameWithPreFix;
                }
            }
            else
            {
                // Three forms are accepted: a "Renvivan Templates" name, a "My Templates" path
                // relative to the executable, or any other path, to which ".xml" is added when
                // missing.
                template = template.Trim();
                // The prefix and all slashes are stripped, so the input must reduce to an exact
                // template file name. For example, "Renvivan Templates\clean.xml" becomes
                // "clean.xml".
                if (template.StartsWith("Renvivan Templates"))
                {
                    // "Renvivan Templates" is renvivan prefix
                    // 1. renvivan official template 
                    template = template.Replace("Renvivan Templates", "");
                    template = template.Replace(@"\", "");
                    template = template.Replace("/", "");
                    // exactly match for renvivan template, eg. clean.xml
                    var renvivanTemplate = DataAccess.TemplateCollectionManager.GetRenvivanTemplate(out _)
                        .Where(file => file.Name.Equals(template)).FirstOrDefault();
                    // An unknown Renvivan name is reported and the method returns without loading,
                    // so _xmlDoc and _templateInfo stay unset.
                    if (renvivanTemplate == null)
                    {
                        _loadHelper.GetReporterInstance().ReportProgress("Invalid specified Renvivan template: " + template);
                        return;
                    }
                    CAction.TemplateNameWithPrefix = renvivanTemplate.NameWithPreFix;
                    template = renvivanTemplate.Path;
                }
                else if (template.StartsWith("My Templates") && template.EndsWith(".xml"))
                {
                    // 2. user specified template relative to the application folder
                    template = template.Substring(13);
                    // At this point the 13-character "My Templates\" prefix is gone, so "My
                    // Templates\a.xml" becomes "<exe folder>\a.xml".
                    template = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule?.FileName) + "\\" + template;
                }
                else
                {
                    // 3. user specified full path template, so don't handle this scenario
                    if (!template.EndsWith(".xml"))
                        template += ".xml";
                }
            }

            _xmlDoc = DataAccess.TemplateCollectionManager.LoadTemplate(template);
            if (_xmlDoc == null)
            {
                throw new ArgumentNullException("ConsoleModel LoadTemplate: Cannot load Template xml from " + template);
            }

            // The template's own metadata gives the name stored in CAction.TemplateName, which
            // DoOptimization uses to name history files.
            _templateInfo = LocalTemplate.LocalTemplateManager.GetTemplateInfoFromXML(_xmlDoc);
            CAction.TemplateName = _templateInfo.Name;
        }

        /// <summary>
        /// Finds steps by use-case category, and also by use-case level when one is given.
        /// </summary>
        private XmlNodeList QueryItemsByUseCaseSettings(string useCaseCategory, string useCaseLevel = null)
        {
            StringBuilder queryCondition = new StringBuilder("@useCaseCategory='" + useCaseCategory + "'");

            if (useCaseLevel != null)
            {
                queryCondition.Append("and@useCaseLevel='" + useCaseLevel + "'");
            }
            // For category "Security" and level "Firewall" this gives
            // //step[@useCaseCategory='Security'and@useCaseLevel='Firewall'].
            string queryExpr = string.Format($@"//step[{queryCondition}]");

            return _xmlDoc.SelectNodes(queryExpr);
        }

        /// <summary>
        /// Set default select value for all selected items
        /// </summary>
        /// <param name="nodes"></param>
        private void UpdateItemSelection(XmlNodeList nodes, bool selectionValue)
        {
            // Values are written in lowercase, "true" or "false", to match what the filters
            // compare against.
            var selectionValueStr = selectionValue.ToString().ToLower();

            if (nodes == null)
            {
                return;
            }

            foreach (XmlNode node in nodes)
            {
                if (node.Attributes != null)
                    node.Attributes["defaultSelected"].Value = selectionValueStr;
            }
        }

        /// <summary>
        /// Update selection status of template items by element of commonOptionsModel
        /// </summary>
        /// <param name="commonOptionsParam"></param>
        private void UpdateTemplateByCommonOptions(CommonOptionsModel commonOptionsParam)
        {
            // Each option group changes the template only when its ValueUpdated flag is set; a
            // null model changes nothing.
            if (commonOptionsParam == null)
            {
                return;
            }

            if (commonOptionsParam.VisualEffect.ValueUpdated)
            {
                UpdateVisualEffectItem(commonOptionsParam.VisualEffect);
            }

            if (commonOptionsParam.Notification.ValueUpdated)
            {
                UpdateNotificationItem(commonOptionsParam.Notification);
            }

            if (commonOptionsParam.WindowsUpdate.ValueUpdated)
            {
                UpdateWindowsUpdateItem(commonOptionsParam.WindowsUpdate);
            }

            // Keeping Cortana search also marks the build-in app group updated with Cortana kept;
            // this must run before the build-in app check below so that block sees the change.
            if(commonOptionsParam.WindowsSearch.ValueUpdated)
            {
                if(commonOptionsParam.WindowsSearch.KeepCortanaSearch)
                {
                    commonOptionsParam.BuildInApp.ValueUpdated = true;
                    commonOptionsParam.BuildInApp.Cortana = true;
                }
                UpdateCortanaSearchItem(commonOptionsParam.WindowsSearch);
            }

            if (commonOptionsParam.OfficeUpdate.ValueUpdated)
            {
                UpdateOfficeUpdateItem(commonOptionsParam.OfficeUpdate);
            }
            if (commonOptionsParam.BuildInApp.ValueUpdated)
            {
                UpdateBuildInAppItem(commonOptionsParam.BuildInApp, commonOptionsParam.WindowsSearch);
            }
            if (commonOptionsParam.Background.ValueUpdated)
            {
                UpdateBackgroundItem(commonOptionsParam.Background);
            }
            if (commonOptionsParam.Security.ValueUpdated)
            {
                UpdateSecurityItem(commonOptionsParam.Security);
            }
        }

        /// <summary>
        /// Update template item selection status by specified common used case category / case id / case selection
        /// </summary>
        /// <param name="useCaseCategory"></param>
        /// <param name="useCaseLevel"></param>
        /// <param name="selectionStatus"></param>
        private void UpdateTemplateItem(string useCaseCategory, string useCaseLevel, bool selectionStatus)
        {
            // Any null, empty or no-match result leaves the template unchanged.
            XmlNodeList itemNodeList = QueryItemsByUseCaseSettings(useCaseCategory, useCaseLevel);

            UpdateItemSelection(itemNodeList, selectionStatus);
        }

        /// <summary>
        /// Update selection status of template items by specified processing option
        /// </summary>
        /// <param name="options"></param>
        private void UpdateVisualEffectItem(VisualEffect options)
        {
            // Each preset first sets the whole VisualEffect category, then overrides narrower
            // levels; with the order reversed the broad call would undo the overrides.
            // BestPerformance selects all, then deselects "BestPerformance_Unselected" and
            // "BestAppearance".
            if (options.VisualEffectUpdated)
            {
                if (options.BestPerformance)
                {
                    UpdateTemplateItem(TabType.VisualEffect.ToString(), null, true);
                    UpdateTemplateItem(TabType.VisualEffect.ToString(), "BestPerformance_Unselected", false);
                    UpdateTemplateItem(TabType.VisualEffect.ToString(), "BestAppearance", false);
                }
                else if (options.Balanced)
                {
                    UpdateTemplateItem(TabType.VisualEffect.ToString(), null, true);
                    UpdateTemplateItem(TabType.VisualEffect.ToString(), "Balanced_Unselected", false);
                    UpdateTemplateItem(TabType.VisualEffect.ToString(), "BestAppearance", false);
                }
                else if (options.BestQuality)
                {
                    // BestQuality deselects the whole category and selects only "BestAppearance".
                    UpdateTemplateItem(TabType.VisualEffect.ToString(), null, false);
                    UpdateTemplateItem(TabType.VisualEffect.ToString(), "BestAppearance", true);
                }
            }

            if (options.HardwareAccelerationUpdated)
            {
                // Hardware acceleration steps are selected when acceleration is to be disabled.
                UpdateTemplateItem(TabType.HardwareAcceleration.ToString(), null, options.DisableHardwareAcceleration);
            }
        }

        private void UpdateNotificationItem(Notification options)
        {
            UpdateTemplateItem(TabType.Notification.ToString(), null, options.Disable);
        }

        private void UpdateWindowsUpdateItem(WindowsUpdate options)
        {
            UpdateTemplateItem(TabType.WindowsUpdate.ToString(), null, options.DisableWindowsUpdate);
        }

        private void UpdateOfficeUpdateItem(OfficeUpdate options)
        {
            UpdateTemplateItem(TabType.OfficeUpdate.ToString(), null, options.DisableOffice2016Update);
        }

        private void UpdateCortanaSearchItem(WindowsSearch options)
        {
            if (options.CortanaUpdated)
            {
                // Cortana search steps are selected when Cortana is not kept, so the selection is
                // the inverse of the option.
                UpdateTemplateItem(TabType.WindowsSearch.ToString(), "CortanaSearch", !options.KeepCortanaSearch);
            }
            if (options.SearchBoxInTaskbarUpdated)
            {
                // Taskbar search steps are selected when the search box should show as an icon.
                UpdateTemplateItem(TabType.WindowsSearch.ToString(), "SearchFuncInTaskbar", options.SearchBoxAsIcon);
            }
        }
        
        private void UpdateBuildInAppItem(BuildInApp options, WindowsSearch windowsSearch)
        {
            // The BAL updates the build-in app steps from the options first; the whole category is
            // then selected only when all build-in apps are to be removed.
            _commonOptionsBal.UpdateBuildInAppItem(null, null, _xmlDoc, options, windowsSearch);
            UpdateTemplateItem(TabType.BuildInApp.ToString(), null, options.RemoveAllBuildInApps);
        }

        private void UpdateBackgroundItem(Background options)
        {
            // Solid background steps follow the option directly, while
            // "NotAllowUserChangeBackground" steps are selected when users may not change the
            // background.
            UpdateTemplateItem(TabType.Background.ToString(), "SolidBackground", options.AllowSolidBackground);
            _commonOptionsBal.UpdateBackgroundItem(null, null, _xmlDoc, options);
            UpdateTemplateItem(TabType.Background.ToString(), "NotAllowUserChangeBackground", !options.AllowUserChangeBackground);
        }

        private void UpdateSecurityItem(Security options)
        {
            // Each security level's steps are selected exactly when the matching option is true.
            UpdateTemplateItem(TabType.Security.ToString(), "Firewall", options.Firewall);
            UpdateTemplateItem(TabType.Security.ToString(), "Antivirus", options.Antivirus);
            UpdateTemplateItem(TabType.Security.ToString(), "SecurityCenter", options.SecurityCenter);
            UpdateTemplateItem(TabType.Security.ToString(), "Smartscreen", options.Smartscreen);
            UpdateTemplateItem(TabType.Security.ToString(), "HVCI", options.Hvci);
            UpdateTemplateItem(TabType.Security.ToString(), "OneDrive", options.OneDrive);
            UpdateTemplateItem(TabType.Security.ToString(), "DeviceEncryption", options.DeviceEncryption);
            UpdateTemplateItem(TabType.Security.ToString(), "Bitlocker", options.Bitlocker);
        }

        /// <summary>
        /// Removed all step nodes that are not selected
        /// </summary>
        private void FilterItems()
        {
            // Unselected steps are removed only when a level was given; otherwise every step
            // stays, whatever its flag.
            if (_level == null)
            {
                return;
            }
            XmlNodeList nlist = _xmlDoc.SelectNodes("//step");
            if (nlist != null && nlist.Count > 0)
            {
                foreach (XmlNode node in nlist)
                {
                    // Steps missing the defaultSelected attribute are kept; only an exact "false"
                    // removes a step.
                    if (node.Attributes != null && node.Attributes["defaultSelected"] != null &&
                        node.Attributes["defaultSelected"].Value.Equals("false"))
                    {
                        node.ParentNode?.RemoveChild(node);
                    }
                }
            }
        }

        private void FilterItemsByCondition(XmlDocument xmlDoc)
        {
            // Drops steps that need no action, using the values analysis stored in each step's
            // collection node; every caller runs DoAnalysis first.
            XmlNodeList nlist = xmlDoc.SelectNodes("//step");
            if (nlist == null || nlist.Count <= 0) return;
            foreach (XmlNode node in nlist)
            {
                // A step whose analysis says "condition not met" is removed before any other test.
                var conditionValue = node.SelectSingleNode(".//collection/meetCondition")?.InnerText;
                if ("condition not met".Equals(conditionValue))
                {
                    node.ParentNode?.RemoveChild(node);
                    continue;
                }

                // Message-only steps are removed, so they never reach execution.
                var messageOnly = node.Attributes?["messageOnly"]?.Value;
                if ("true".Equals(messageOnly))
                {
                    node.ParentNode?.RemoveChild(node);
                    continue;
                }

                var type = node.SelectSingleNode(".//type")?.InnerText;


                switch (type)
                {
                    case "Registry":
                        var action = node.SelectSingleNode(".//command")?.InnerText;

                        switch (action)
                        {
                            case "ADD":
                                {
                                    var expectedVal = node.SelectSingleNode(".//collection/expectedValue")?.InnerText;
                                    var actualVal = node.SelectSingleNode(".//collection/actualValue")?.InnerText;
                                    // A registry ADD step is removed when the current value
                                    // already equals the expected one; "N.A" (no current value)
                                    // always keeps the step.
                                    if (actualVal != null && !"N.A".Equals(actualVal) && actualVal.Equals(expectedVal))
                                    {
                                        node.ParentNode?.RemoveChild(node);
                                    }

                                    break;
                                }
                            case "DELETEVALUE":
                                {
                                    var actualVal = node.SelectSingleNode(".//collection/actualValue")?.InnerText;
                                    // A registry DELETEVALUE step is removed when there is no
                                    // current value ("N.A"), because there is nothing to delete.
                                    if ("N.A".Equals(actualVal))
                                    {
                                        node.ParentNode?.RemoveChild(node);
                                    }

                                    break;
                                }
                        }

                        break;

                    // Scheduled task and service steps are removed when the current value contains
                    // the expected one, ignoring case: expected "Disabled" and actual "disabled"
                    // removes the step.
                    case "SchTasks":
                    case "Service":
                        {
                            var expectedVal = node.SelectSingleNode(".//collection/expectedValue")?.InnerText;
                            var actualVal = node.SelectSingleNode(".//collection/actualValue")?.InnerText;

                            if ((expectedVal != null) && (actualVal != null) && actualVal.ToLower().Contains(expectedVal.ToLower()))
                            {
                                node.ParentNode?.RemoveChild(node);
                            }

                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Removes every step marked defaultSelected "false"; generalize uses it in place of the
        /// analysis-based filters.
        /// </summary>
        private static void FilterItemsByDefaultSelection(XmlDocument xmlDoc)
        {
            XmlNodeList nlist = xmlDoc.SelectNodes("//step");
            if (nlist == null || nlist.Count <= 0) return;
            foreach (XmlNode node in nlist)
            {

                if (node.Attributes != null && node.Attributes["defaultSelected"].Value.Equals("false"))
                    node.ParentNode?.RemoveChild(node);
            }
        }

        /// <summary>
        /// Collects current machine values for the steps of _xmlDoc through WMI collectors,
        /// reporting progress, and keeps the analysis document for reports.
        /// </summary>
        private void DoAnalysis()
        {
            _loadHelper.GetReporterInstance().ReportProgress("[Analyzing]...");
            CollectorXMLParser collector = new CollectorXMLParser(_xmlDoc, new WMICollectorFactory());
            collector.SetProgressUpdateHandler(_loadHelper.GetReporterInstance());
            _xmlDocAnalysis = collector.SetCollectionValues();
            _loadHelper.GetReporterInstance().ReportProgress("");
        }

        /// <summary>
        /// Writes the report for the loaded template to the given path, including analysis details
        /// only when an analysis has run.
        /// </summary>
        private void ReportAnalysisResult(string path)
        {
            ReportWriter writer = NewAnalysisReport(_templateInfo.Name);
            if (_xmlDocAnalysis != null)
            {
                writer.SetAnalysisDetails(_xmlDocAnalysis);
            }

            writer.WriteTo(path, false);
        }

        /// <summary>
        /// An analysis report with its headings, this machine's system information and the
        /// template's name set; the Analyze page's report export starts from it too.
        /// </summary>
        internal static ReportWriter NewAnalysisReport(string templateName)
        {
            // Headings come from localized resources and values from SystemInfoBAL plus the
            // environment's machine and user names.
            ReportWriter writer = new ReportWriter(ReportType.REPORTANALYSIS);
            SystemInfoModel systemInfo = new SystemInfoBAL().GetSystemInfo();
            writer.Set("analysis_head", Properties.Optimize.analysis_summary);
            writer.Set("system_info", Properties.Optimize.system_info);
            writer.Set("OS.title", Properties.Optimize.system_info_os);
            writer.Set("OS", systemInfo.OsName);
            writer.Set("win.dir.title", Properties.Optimize.system_info_windows_directory);
            writer.Set("win.dir", systemInfo.WinDirectory);
            writer.Set("sys.ver.title", Properties.Optimize.system_info_version);
            writer.Set("sys.ver", systemInfo.VersionName);
            writer.Set("network.adapter.title", Properties.Optimize.system_info_network_adapter);
            writer.Set("network.adapter", systemInfo.NetworkAdapter);
            writer.Set("display.controller.title", Properties.Optimize.system_info_display_controller);
            writer.Set("display.controller", systemInfo.DisplayControl);
            writer.Set("display.ram.title", Properties.Optimize.system_info_display_adapter_ram);
            writer.Set("display.ram", systemInfo.DisplayAdapterRam);
            writer.Set("sys.name.title", Properties.Optimize.system_info_system_name);
            writer.Set("sys.name", Environment.MachineName);
            writer.Set("processor.title", Properties.Optimize.system_info_processor);
            writer.Set("processor", systemInfo.Processor);
            writer.Set("sys.type.title", Properties.Optimize.system_info_system_type);
            writer.Set("sys.type", systemInfo.SystemType);
            writer.Set("ram.title", Properties.Optimize.system_info_physical_memory);
            writer.Set("ram", systemInfo.Ram);
            writer.Set("user.name.title", Properties.Optimize.system_info_user_name);
            writer.Set("user.name", Environment.UserName);
            writer.Set("locale.title", Properties.Optimize.system_info_windows_locale);
            writer.Set("locale", systemInfo.Locale);
            writer.Set("timestamp.title", Properties.History.date);
            // The invariant culture keeps the timestamp format the same whatever the machine's
            // locale.
            writer.Set("timestamp",
                DateTime.Now.ToString(CultureInfo.InvariantCulture));
            writer.Set("template.title", Properties.Optimize.template);
            writer.Set("template", templateName);
            writer.Set("details", Properties.Template.step_details);
            writer.Set("step_th", Properties.Result.optimizations);
            writer.Set("description_th", Properties.Optimize.description);
            writer.Set("exp_val_th", Properties.Optimize.expected_value);
            writer.Set("act_val_th", Properties.Optimize.actual_value);
            return writer;
        }

        /// <summary>
        /// Writes the analysis report into the configured directory; returns false when no report
        /// location was given or the path is an existing plain file.
        /// </summary>
        public bool DoReport()
        {
            if (_analysisReportFile == null)
            {
                return false;
            }

            FileInfo file = new FileInfo(_analysisReportFile);
            // A path that names an existing file lacks the Directory attribute and is rejected.
            if ((file.Attributes & FileAttributes.Directory) == 0)
            {
                Console.WriteLine("Invalid report path, must be a directory");
                return false;
            }

            if (!Directory.Exists(_analysisReportFile))
            {
                Directory.CreateDirectory(_analysisReportFile);
            }
            // The file name comes from CAction.SuggestReportName with ".html" added, and the
            // result replaces the stored directory path.
            _analysisReportFile =Path.Combine(_analysisReportFile, CAction.SuggestReportName() + ".html");

            ReportAnalysisResult(_analysisReportFile);
            Console.WriteLine("Report analysis result " + _analysisReportFile);

            return true;
        }

        /// <summary>
        /// Runs one composed common-option template (never as rollback) and saves it to history; an
        /// optimizer error is printed as "&lt;line&gt;: &lt;message&gt;" and returns false.
        /// </summary>
        private bool DoOptimizationForSpecifiedTemplate(XmlDocument objXmlDoc)
        {
            OptimizerMechanism.IOptimizationManager optimizationManager = _loadHelper.GetOptimizationManagerInstance(objXmlDoc);
            if (!optimizationManager.Optimize(false, out int errLine, out string message))
            {
                message = errLine + ": " + message;
                Console.Write(message);
                return false;
            }

            // Write optimization result to disk            
            string templateName = CAction.TemplateName;
            // History files are named "<template name>[yyyy_MM_dd_HH_mm_ss].xml", using the
            // invariant culture.
            string curTime = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss", CultureInfo.InvariantCulture);
            if (!HistoryBAL.SaveOptimizeResult(templateName + "[" + curTime + "].xml", objXmlDoc))
            {
                Console.Write("Optimization Result save failed!");
            }
            return true;
        }

        /// <summary>
        /// Runs every step left in _xmlDoc through the optimization manager, with the rollback flag
        /// for rollbacks; plain optimizations also save history and an HTML report.
        /// </summary>
        private bool DoOptimization(OperationType operation)
        {
            // Rejects integer values cast to OperationType that are not named members.
            if (!Enum.IsDefined(typeof(OperationType), operation))
            {
                _loadHelper.GetReporterInstance().ReportProgress("\r\nUnknown optimization method");
                return false;
            }

            // A document with no steps left after filtering stops here with false, before the
            // optimizer is created.
            XmlNodeList nodeList = _xmlDoc.SelectNodes("//step");
            if (nodeList == null || nodeList.Count == 0)
            {
                Console.Write("No optimization item is selected. Exit execution.");
                return false;
            }
            bool isRollback = operation == OperationType.Rollback;
            if (!_loadHelper.GetOptimizationManagerInstance(_xmlDoc).Optimize(isRollback, out int errLine, out string message))
            {
                message = errLine + ": " + message;
                Console.Write(message);
                _loadHelper.GetReporterInstance().ReportProgress($"\r\n{operation} failed during execution");
                return false;
            }

            // Only plain optimizations save a history copy and the HTML report; generalize,
            // finalize and rollback skip both.
            if (operation == OperationType.Optimization)
            {
                // Write optimization result to disk   
                string templateName = CAction.TemplateName;
                string curTime = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss", CultureInfo.InvariantCulture);
                if (!HistoryBAL.SaveOptimizeResult(templateName + "[" + curTime + "].xml", _xmlDoc))
                {
                    Console.Write("Optimization Result save failed!");
                }
                // The HTML report goes to <public template root>\Archive\<CliReportName>.html.
                var htmlReport = Path.Combine(LocalTemplate.LocalTemplateManager.GetPublicTemplateRootPath() + "\\Archive\\" + CAction.CliReportName + ".html");
                _optimizeBal.WriteReport(htmlReport, _xmlDoc, false);                
                _Logger.Logger.Write(_Logger.LogLevel.Information, "htmlReport: " + htmlReport);
            }


            // The completion message depends on the operation; generalize also asks for a reboot.
            switch (operation)
            {
                case OperationType.Generalize:
                    _loadHelper.GetReporterInstance().ReportProgress("\r\nGeneralize is done, please reboot your computer.");
                    break;
                case OperationType.Finalize:
                    _loadHelper.GetReporterInstance().ReportProgress("\r\nFinalize is done.");
                    break;
                case OperationType.Optimization:
                    _loadHelper.GetReporterInstance().ReportProgress("\r\nOptimization is done.");
                    break;
                case OperationType.Rollback:
                    _loadHelper.GetReporterInstance().ReportProgress("\r\nRollback is done.");
                    break;
            }
            return true;
        }
    }
}
