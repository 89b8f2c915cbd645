using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using RalmeTec.Common;
using RalmeTec.DAL;
using RalmeTec.OptimizerMechanism;
using RalmeTec.View.Configuration;
using RalmeTec.ViewModel.GeneralizeModel;
using OSOT.Common;

namespace RalmeTec.BAL
{
    /// <summary>
    /// Prepares the sysprep answer file (the built-in one or the user's), builds the generalize
    /// steps for this OS and runs them, then restarts or shuts the machine down.
    /// </summary>
    public class GeneralizeBal : IGeneralizeBal
    {
        private const string AnswerFileResource = "RalmeTec.Tools.unattend.xml";
        private const string GeneralizeStepResource = "RalmeTec.Tools.Generalize.xml";
        private const string UnattendNamespace = "urn:schemas-microsoft-com:unattend";
        private const string WcmNamespace = "http://schemas.microsoft.com/WMIConfig/2002/State";
        private const string ShellSetup = "Microsoft-Windows-Shell-Setup";
        private const string InternationalCore = "Microsoft-Windows-International-Core";
        private const string CleanupProcess = "cleanmgr";

        /// <summary>
        /// OOBE settings that Windows 8 introduced; an answer file holding them fails on older
        /// versions.
        /// </summary>
        private static readonly string[] Windows8OobeSettings = { "HideOnlineAccountScreens", "HideLocalAccountScreen" };

        private readonly IGeneralizeDal _dal;

        public GeneralizeBal() : this(new GeneralizeDal())
        {
        }

        public GeneralizeBal(IGeneralizeDal dal)
        {
            _dal = dal ?? throw new ArgumentNullException(nameof(dal));
        }

        public bool IsAuditMode()
        {
            return _dal.GetWindowSetupStatus() == GeneralizeDal.AuditMode;
        }

        public XmlDocument LoadBuildInAnswerFile()
        {
            return LoadResource(AnswerFileResource);
        }

        /// <summary>
        /// Null when the file cannot be read or is not an unattend answer file.
        /// </summary>
        public XmlDocument LoadExternalAnswerFile(string filePath)
        {
            try
            {
                var xmlDocument = new XmlDocument();
                xmlDocument.Load(filePath);
                if (xmlDocument.DocumentElement?.LocalName != "unattend" || xmlDocument.DocumentElement.NamespaceURI != UnattendNamespace)
                {
                    _Logger.Logger.Write(_Logger.LogLevel.Error, filePath + " is not an unattend answer file.");
                    return null;
                }
                return xmlDocument;
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Error, "Failed to load the answer file " + filePath + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Gives every amd64 or x86 component this OS's processor architecture (wow64 ones stay),
        /// removes the OOBE settings older Windows versions reject, and fills an empty UILanguage
        /// with the installed UI language (removes it when there is none).
        /// </summary>
        public void UpdateAnswerFileByOsCondition(XmlDocument answerFileXmlDoc)
        {
            XmlNamespaceManager ns = GetNamespaceManager(answerFileXmlDoc);
            try
            {
                string architecture = _dal.GetOsArchitecture() == OS_ARCHITECTURE.x86 ? "x86" : "amd64";
                foreach (XmlElement component in answerFileXmlDoc.SelectNodes("//u:component[@processorArchitecture='amd64' or @processorArchitecture='x86']", ns))
                {
                    component.SetAttribute("processorArchitecture", architecture);
                }
            }
            catch (NotSupportedException ex)
            {
                // The precheck stops generalize on such a machine.
                _Logger.Logger.Write(_Logger.LogLevel.Error, ex.Message);
            }

            OSVERSION osVersion = _dal.GetCurrentOsVersion();
            if (osVersion < OSVERSION.WINDOWS_8)
            {
                foreach (string setting in Windows8OobeSettings)
                {
                    foreach (XmlNode node in answerFileXmlDoc.SelectNodes("//u:OOBE/u:" + setting, ns).Cast<XmlNode>().ToList())
                    {
                        node.ParentNode.RemoveChild(node);
                    }
                }
            }

            string installedUiLanguage = CultureInfo.InstalledUICulture.Name;
            foreach (XmlNode uiLanguage in answerFileXmlDoc.SelectNodes("//u:component[@name='" + InternationalCore + "']/u:UILanguage", ns).Cast<XmlNode>().ToList())
            {
                if (uiLanguage.InnerText.Trim().Length > 0)
                {
                    continue;
                }
                if (installedUiLanguage.Length > 0)
                {
                    uiLanguage.InnerText = installedUiLanguage;
                }
                else
                {
                    uiLanguage.ParentNode.RemoveChild(uiLanguage);
                }
            }
        }

        /// <summary>
        /// Writes the settings into the oobeSystem pass (time zone, locales, administrator
        /// password, automatic logon) and the specialize pass (CopyProfile), adding the elements
        /// that are missing. An empty time zone or locale removes the setting.
        /// </summary>
        public void UpdateAnswerFileByCfg(XmlDocument answerFileXmlDoc, AnswerFileSetting cfg)
        {
            if (cfg == null)
            {
                throw new ArgumentNullException(nameof(cfg));
            }
            XmlElement shellSetup = GetComponent(answerFileXmlDoc, "oobeSystem", ShellSetup);
            XmlElement international = GetComponent(answerFileXmlDoc, "oobeSystem", InternationalCore);
            XmlElement specialize = GetComponent(answerFileXmlDoc, "specialize", ShellSetup);

            SetOptionalSetting(shellSetup, "TimeZone", cfg.TimeZone);
            SetOptionalSetting(international, "InputLocale", cfg.InputLocale);
            SetOptionalSetting(international, "SystemLocale", cfg.SystemLocale);
            SetOptionalSetting(international, "UserLocale", cfg.SystemLocale);

            SetSetting(shellSetup, "UserAccounts/AdministratorPassword/Value", cfg.AdminPassword ?? string.Empty);
            SetSetting(shellSetup, "UserAccounts/AdministratorPassword/PlainText", "true");
            SetSetting(shellSetup, "AutoLogon/Enabled", cfg.AutoLogon.ToString().ToLower());
            SetSetting(shellSetup, "AutoLogon/Username", cfg.UserName ?? string.Empty);
            SetSetting(shellSetup, "AutoLogon/Password/Value", cfg.AdminPassword ?? string.Empty);
            SetSetting(shellSetup, "AutoLogon/Password/PlainText", "true");

            SetSetting(specialize, "CopyProfile", cfg.CopyProfile.ToString().ToLower());
        }

        /// <summary>
        /// Adds a first-logon command that runs this program from osotPath to turn the antivirus
        /// off again, once.
        /// </summary>
        public void AppendAntivirusCmdToAnswerFile(XmlDocument answerFileXmlDoc, string osotPath)
        {
            string exeName = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
            string commandLine = "\"" + osotPath + "\\" + exeName + "\" -optimize no-item -Antivirus Disable";

            XmlNamespaceManager ns = GetNamespaceManager(answerFileXmlDoc);
            XmlElement shellSetup = GetComponent(answerFileXmlDoc, "oobeSystem", ShellSetup);
            XmlElement commands = GetOrCreateElement(shellSetup, "FirstLogonCommands");
            List<XmlNode> existing = commands.SelectNodes("u:SynchronousCommand", ns).Cast<XmlNode>().ToList();
            if (existing.Any(command => command.SelectSingleNode("u:CommandLine", ns)?.InnerText == commandLine))
            {
                return;
            }
            int order = existing.Select(command => int.TryParse(command.SelectSingleNode("u:Order", ns)?.InnerText, out int o) ? o : 0)
                                .DefaultIfEmpty(0).Max() + 1;

            XmlElement syncCommand = answerFileXmlDoc.CreateElement("SynchronousCommand", UnattendNamespace);
            XmlAttribute action = answerFileXmlDoc.CreateAttribute("wcm", "action", WcmNamespace);
            action.Value = "add";
            syncCommand.Attributes.Append(action);
            commands.AppendChild(syncCommand);
            SetSetting(syncCommand, "Order", order.ToString(CultureInfo.InvariantCulture));
            SetSetting(syncCommand, "CommandLine", commandLine);
            SetSetting(syncCommand, "Description", "Disable antivirus");
            _Logger.Logger.Write("First logon command added: " + commandLine);
        }

        /// <summary>
        /// The generalize steps for this OS version (a step's osVersion attribute lists the
        /// OSVERSION names it runs on), with sysprep given the answer file at the path it is
        /// written to.
        /// </summary>
        public XmlDocument UpdateGeneralizeStepByOsCondition(XmlDocument answerFileXmlDoc)
        {
            if (answerFileXmlDoc == null)
            {
                throw new ArgumentNullException(nameof(answerFileXmlDoc));
            }
            XmlDocument stepXml = LoadResource(GeneralizeStepResource)
                                  ?? throw new InvalidOperationException("The generalize steps " + GeneralizeStepResource + " are missing.");
            string osVersion = _dal.GetCurrentOsVersion().ToString();
            foreach (XmlNode step in stepXml.SelectNodes("//step[@osVersion]").Cast<XmlNode>().ToList())
            {
                if (!CommonHelper.GetXmlNodeAttr(step, "osVersion").Split(',').Select(v => v.Trim()).Contains(osVersion))
                {
                    step.ParentNode.RemoveChild(step);
                }
            }
            foreach (XmlNode command in stepXml.SelectNodes("//action/command"))
            {
                command.InnerText = command.InnerText.Replace("${answer_file}", GeneralizeDal.AnswerFilePath);
            }
            return stepXml;
        }

        /// <summary>
        /// Writes the answer file, with a first-logon command that turns the antivirus off again
        /// when Windows Defender is not running now, ends the disk cleanup and runs the steps in
        /// the progress window.
        /// </summary>
        public void DoGeneralize(XmlDocument answerFileXml, XmlDocument stepXml)
        {
            if (!_dal.IsWindowDefenderRunning())
            {
                AppendAntivirusCmdToAnswerFile(answerFileXml, AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/'));
            }
            _dal.WriteAnswerFile(answerFileXml);
            TerminateCleanupProcess();
            var generalizeWindow = new ProgressBar(stepXml, ActionName.Generalize);
            generalizeWindow.ShowDialog();
        }

        /// <summary>
        /// Ends any running disk cleanup, which would hold files sysprep cleans up, and waits for
        /// that to finish.
        /// </summary>
        public void TerminateCleanupProcess()
        {
            var terminate = CommonHelper.TerminateProcessByName(CleanupProcess);
            terminate.Start();
            terminate.Join();
        }

        public void OpenAnswerFileViewer(XmlDocument answerFileXmlDoc)
        {
            var viewer = new ViewAnswerFile(answerFileXmlDoc);
            viewer.ShowDialog();
        }

        /// <summary>
        /// Restarts (reboot) or shuts the machine down through shutdown.exe.
        /// </summary>
        public void PostAction(bool reboot)
        {
            string arguments = reboot ? "-f -r -t 5" : "-f -s -t 5";
            _Logger.Logger.Write("shutdown " + arguments);
            Process.Start("shutdown", arguments);
        }

        /// <summary>
        /// Fails when this OS version or architecture is not supported, when Windows setup is
        /// running outside audit mode, or when the Windows Update service runs (updates installed
        /// meanwhile make sysprep fail). msg lists every failure, one a line, and is empty on
        /// success.
        /// </summary>
        public bool GetGeneralizePrecheckResult(out string msg)
        {
            var failures = new List<string>();
            OSVERSION osVersion = _dal.GetCurrentOsVersion();
            if (osVersion < OSVERSION.WINDOWS_7 || osVersion == OSVERSION.UNKNOWN)
            {
                failures.Add("Generalize needs Windows 7, Windows Server 2008 R2 or later; this OS is " + osVersion + ".");
            }
            try
            {
                _dal.GetOsArchitecture();
            }
            catch (NotSupportedException ex)
            {
                failures.Add(ex.Message);
            }
            if (_dal.GetWindowSetupStatus() == GeneralizeDal.SetupInProgress)
            {
                failures.Add("Windows setup is in progress. Generalize runs in audit mode or on a finished installation.");
            }
            if (_dal.IsWindowUpdateServiceRunning())
            {
                failures.Add("The Windows Update service (wuauserv) is running. Stop it before generalize, because updates installed meanwhile make sysprep fail.");
            }

            msg = string.Join(Environment.NewLine, failures);
            foreach (string failure in failures)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Error, "Generalize precheck: " + failure);
            }
            return failures.Count == 0;
        }

        private static XmlDocument LoadResource(string resourceName)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    _Logger.Logger.Write(_Logger.LogLevel.Error, "Resource " + resourceName + " is missing.");
                    return null;
                }
                var xmlDocument = new XmlDocument();
                xmlDocument.Load(stream);
                return xmlDocument;
            }
        }

        private static XmlNamespaceManager GetNamespaceManager(XmlDocument answerFileXmlDoc)
        {
            var ns = new XmlNamespaceManager(answerFileXmlDoc.NameTable);
            ns.AddNamespace("u", UnattendNamespace);
            return ns;
        }

        /// <summary>
        /// The component of that name in the pass, added with this OS's architecture when missing.
        /// </summary>
        private XmlElement GetComponent(XmlDocument answerFileXmlDoc, string pass, string name)
        {
            XmlNamespaceManager ns = GetNamespaceManager(answerFileXmlDoc);
            XmlElement root = answerFileXmlDoc.DocumentElement;
            XmlElement settings = (XmlElement)root.SelectSingleNode("u:settings[@pass='" + pass + "']", ns);
            if (settings == null)
            {
                settings = (XmlElement)root.AppendChild(answerFileXmlDoc.CreateElement("settings", UnattendNamespace));
                settings.SetAttribute("pass", pass);
            }
            XmlElement component = (XmlElement)settings.SelectSingleNode("u:component[@name='" + name + "']", ns);
            if (component == null)
            {
                component = (XmlElement)settings.AppendChild(answerFileXmlDoc.CreateElement("component", UnattendNamespace));
                component.SetAttribute("name", name);
                component.SetAttribute("processorArchitecture", _dal.GetOsArchitecture() == OS_ARCHITECTURE.x86 ? "x86" : "amd64");
                component.SetAttribute("publicKeyToken", "31bf3856ad364e35");
                component.SetAttribute("language", "neutral");
                component.SetAttribute("versionScope", "nonSxS");
            }
            return component;
        }

        private static XmlElement GetOrCreateElement(XmlElement parent, string name)
        {
            XmlElement element = parent.ChildNodes.OfType<XmlElement>()
                .FirstOrDefault(e => e.LocalName == name && e.NamespaceURI == UnattendNamespace);
            return element ?? (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name, UnattendNamespace));
        }

        /// <summary>
        /// Sets the element at path ("AutoLogon/Password/Value") below parent, adding the missing
        /// elements.
        /// </summary>
        private static void SetSetting(XmlElement parent, string path, string value)
        {
            XmlElement element = parent;
            foreach (string name in path.Split('/'))
            {
                element = GetOrCreateElement(element, name);
            }
            element.InnerText = value;
        }

        /// <summary>
        /// Sets a child of parent, or removes it when the value is empty, so that Windows keeps
        /// its own.
        /// </summary>
        private static void SetOptionalSetting(XmlElement parent, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                SetSetting(parent, name, value);
                return;
            }
            XmlElement element = parent.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == name && e.NamespaceURI == UnattendNamespace);
            element?.ParentNode.RemoveChild(element);
        }
    }
}
