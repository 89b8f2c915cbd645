using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using RalmeTec.Common;
using RalmeTec.DataAccess;
using RalmeTec.Model;
using OSOT.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management.Automation;
using System.Reflection;
using System.ServiceProcess;
using System.Xml;

namespace RalmeTec.DAL
{
    internal class WindowsUpdateDal : IWindowsUpdateDal
    {
        /// <summary>
        /// Config Windows update plan
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="deferFeatureUpdate"></param>
        /// <param name="deferQualityUpdate"></param>
        public void ConfigureWindowsUpdatePlan(XmlDocument xmlDoc, bool deferFeatureUpdate, bool deferQualityUpdate)
        {
            // Each step is set by its display name; a name not in the template is not set here.
            // The receiving(4/4) step is cleared before the new values and set to "2015-10-10"
            // last, so its final value is always that date whatever the two flags are.
            TemplateCollectionManager.UpdateDataNodeByStepName(xmlDoc, "Configure Feature Updates receiving(1/4)",
                deferFeatureUpdate ? "1" : "0");
            TemplateCollectionManager.UpdateDataNodeByStepName(xmlDoc,
                "Configure Feature Updates receiving(2/4)", GetBranchReadinessLevelValue());
            TemplateCollectionManager.UpdateDataNodeByStepName(xmlDoc, "Configure Feature Updates receiving(4/4)",
                string.Empty);
            // The period steps hold days: 365 for feature updates and 30 for quality updates when
            // deferral is on, and "0" when it is off.
            TemplateCollectionManager.UpdateDataNodeByStepName(xmlDoc, "Configure Feature Updates receiving(3/4)",
                deferFeatureUpdate ? "365" : "0");
            TemplateCollectionManager.UpdateDataNodeByStepName(xmlDoc, "Configure Quality Updates receiving(1/3)",
                deferQualityUpdate ? "1" : "0");
            TemplateCollectionManager.UpdateDataNodeByStepName(xmlDoc, "Configure Quality Updates receiving(3/3)",
                string.Empty);
            TemplateCollectionManager.UpdateDataNodeByStepName(xmlDoc, "Configure Quality Updates receiving(2/3)",
                deferQualityUpdate ? "30" : "0");
            TemplateCollectionManager.UpdateDataNodeByStepName(xmlDoc, "Configure Feature Updates receiving(4/4)",
                "2015-10-10");
        }

        /// <summary>
        ///  Get BranchReadinessLevel value
        ///  In version build number 1903(build number 18362) or greater, The desired value is  "Slow  16"
        ///  otherwise the value is "CBB 32"
        /// </summary>
        /// <returns></returns>
        private string GetBranchReadinessLevelValue()
        {
            // A build string that does not parse leaves buildNumInt at 0, so the method returns
            // "32".
            var buildNumStr = CommonHelper.GetOsBuildNumber();
            int.TryParse(buildNumStr, out var buildNumInt);

            // For example, build 18362 or 19041 gives "16", and 17763 gives "32".
            if (buildNumInt >= 18362)
            {
                return "16";
            }

            return "32";
        }


        /// <summary>
        /// Returns null when the named manifest resource is not in this assembly, so callers must
        /// check for null before editing the document.
        /// </summary>
        public XmlDocument LoadWindowsUpdateStepXmlDocument(string resource)
        {
            XmlDocument stepXmlDocument = null;
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
            {
                if (stream != null)
                {
                    stepXmlDocument = new XmlDocument();
                    stepXmlDocument.Load(stream);
                    stream.Close();
                }
            }

            return stepXmlDocument;
        }

        public void UpdateFeatureUpdateStep(XmlDocument stepXmlDocument, string deferFeatureUpdates,
            string deferFeatureUpdatesPeriodInDays, string pauseFeatureUpdatesStartTime)
        {
            TemplateCollectionManager.UpdateDataNodeByStepName(stepXmlDocument, "Configure Feature Updates receiving(1/4)",
                deferFeatureUpdates);
            TemplateCollectionManager.UpdateDataNodeByStepName(stepXmlDocument,
                "Configure Feature Updates receiving(2/4)", GetBranchReadinessLevelValue());
            TemplateCollectionManager.UpdateDataNodeByStepName(stepXmlDocument, "Configure Feature Updates receiving(3/4)",
                deferFeatureUpdatesPeriodInDays);
            TemplateCollectionManager.UpdateDataNodeByStepName(stepXmlDocument,
                "Configure Feature Updates receiving(4/4)", pauseFeatureUpdatesStartTime);
            // Only the exact string "1" counts as deferring; "true", "01" or null all write
            // "false" to the internal class param.
            UpdateInternalClassParam(stepXmlDocument, "Set Windows Update target release - InternalClass",
                "deferFeatureUpdate", deferFeatureUpdates == "1" ? "true" : "false");
        }

        /// <summary>
        /// Update internal class params
        /// </summary>
        /// <param name="stepXmlDocument"></param>
        /// <param name="stepName"></param>
        /// <param name="paramName"></param>
        /// <param name="paramValue"></param>
        private static void UpdateInternalClassParam(XmlDocument stepXmlDocument, string stepName, string paramName, string paramValue)
        {
            // The step name and param name are pasted into the XPath as they are, so a name with
            // an apostrophe breaks the query. A missing node, or a null document, leaves the
            // template as it is.
            XmlNode nodeValue = stepXmlDocument?.SelectSingleNode("//step[@name='" + stepName + "']/action/params/" + paramName);
            if (nodeValue != null)
            {
                nodeValue.InnerText = paramValue;
            }
        }

        public void UpdateQualityUpdateStep(XmlDocument stepXmlDocument, string deferQualityUpdates,
            string deferQualityUpdatesPeriodInDays, string pauseQualityUpdatesStartTime)
        {
            TemplateCollectionManager.UpdateDataNodeByStepName(stepXmlDocument, "Configure Quality Updates receiving(1/3)",
                deferQualityUpdates);
            TemplateCollectionManager.UpdateDataNodeByStepName(stepXmlDocument, "Configure Quality Updates receiving(2/3)",
                deferQualityUpdatesPeriodInDays);
            TemplateCollectionManager.UpdateDataNodeByStepName(stepXmlDocument,
                "Configure Quality Updates receiving(3/3)", pauseQualityUpdatesStartTime);
        }

        /// <summary>
        /// Writes a recovery sequence of steps that puts back the current state. The order is
        /// fixed: the pre-step services first, then registry values, services, scheduled tasks and
        /// shell commands. The lists must not be null, because each writer loops over them.
        /// </summary>
        public void SaveBackupToFile(List<RegistryItem> registryList, List<ServiceItem> serviceList,
            List<SchTaskItem> schTaskList, List<ShellExecuteItem> shellExecuteItems)
        {
            string filePath = CAction.RecoverWindowsUpdateConfig;
            XmlWriter writer = null;
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                // The recovery file is overwritten each time. If a query throws partway, the
                // finally block closes the writer and a partial file may be left behind.
                writer = XmlWriter.Create(filePath, settings);
                writer.WriteStartDocument();
                writer.WriteStartElement("sequence");

                WritePreStep(writer);
                WriteRegistryStep(writer, registryList);
                WriteServiceStep(writer, serviceList);
                WriteSchTaskStep(writer, schTaskList);
                WriteShellExecuteStep(writer, shellExecuteItems);

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }

        private void WriteRegistryStep(XmlWriter writer, List<RegistryItem> list)
        {
            foreach (RegistryItem item in list)
            {
                // Reads the live value now. A missing value, or a missing key, gives null, and the
                // recovery step then deletes the value rather than restoring data.
                object valueData = Registry.GetValue(item.KeyName, item.ValueName, null);
                writer.WriteStartElement("step");
                writer.WriteAttributeString("name", item.StepName);
                writer.WriteAttributeString("defaultSelected", "true");
                writer.WriteStartElement("action");
                writer.WriteStartElement("type");
                writer.WriteString("Registry");
                writer.WriteEndElement();
                writer.WriteStartElement("command");
                writer.WriteString(valueData == null ? "DELETEVALUE" : "ADD");
                writer.WriteEndElement();

                writer.WriteStartElement("params");
                writer.WriteStartElement("keyName");
                writer.WriteString(item.KeyName);
                writer.WriteEndElement();
                writer.WriteStartElement("valueName");
                writer.WriteString(item.ValueName);
                writer.WriteEndElement();

                if (valueData != null)
                {
                    writer.WriteStartElement("type");
                    writer.WriteString(item.Type);
                    writer.WriteEndElement();
                    writer.WriteStartElement("data");
                    // ToString on a REG_MULTI_SZ or REG_BINARY value gives the array type name,
                    // not its contents, so only string and DWORD-like values come back as stored
                    // data.
                    writer.WriteString(valueData.ToString());
                    writer.WriteEndElement();
                }

                writer.WriteEndElement(); // params

                writer.WriteEndElement(); // action
                writer.WriteEndElement(); // step
            }
        }

        private void WriteServiceStep(XmlWriter writer, List<ServiceItem> list)
        {
            foreach (var item in list)
            {
                var serviceStartType = GetServiceStartType(item.ServiceName);
                // Services whose start type cannot be read (null or empty) get no recovery step
                // rather than an empty start mode.
                if (!string.IsNullOrEmpty(serviceStartType))
                {
                    writer.WriteStartElement("step");
                    writer.WriteAttributeString("name", item.StepName);
                    writer.WriteAttributeString("defaultSelected", "true");
                    writer.WriteStartElement("action");
                    writer.WriteStartElement("type");
                    writer.WriteString("Service");
                    writer.WriteEndElement();
                    writer.WriteStartElement("params");
                    writer.WriteStartElement("serviceName");
                    writer.WriteString(item.ServiceName);
                    writer.WriteEndElement();
                    writer.WriteStartElement("startMode");
                    writer.WriteString(serviceStartType);
                    writer.WriteEndElement();
                    writer.WriteEndElement(); // params
                    writer.WriteEndElement(); // action
                    writer.WriteEndElement(); // step
                }
            }
        }

        private void WriteSchTaskStep(XmlWriter writer, List<SchTaskItem> list)
        {
            foreach (var item in list)
            {
                var status = GetScheduledTaskState(item.TaskName);
                if (!string.IsNullOrEmpty(status))
                {
                    writer.WriteStartElement("step");
                    writer.WriteAttributeString("name", item.StepName);
                    writer.WriteAttributeString("defaultSelected", "true");
                    writer.WriteStartElement("action");
                    writer.WriteStartElement("type");
                    writer.WriteString("SchTasks");
                    writer.WriteEndElement();
                    writer.WriteStartElement("params");
                    writer.WriteStartElement("taskName");
                    writer.WriteString(item.TaskName);
                    writer.WriteEndElement();
                    writer.WriteStartElement("status");
                    // Every task state except Disabled, including Ready and Running, is written as
                    // "Enabled".
                    writer.WriteString(status.Equals(TaskState.Disabled.ToString())
                        ? "Disabled"
                        : "Enabled");
                    writer.WriteEndElement();
                    writer.WriteEndElement(); // params
                    writer.WriteEndElement(); // action
                    writer.WriteEndElement(); // step
                }
            }
        }

        /// <summary>
        /// Flips the Enable or Disable cmdlet in the command so that replaying it restores the
        /// task's current state. This changes item.Command on the caller's objects. Items with no
        /// TaskName are written unchanged, and items whose task state cannot be read are dropped.
        /// </summary>
        private void WriteShellExecuteStep(XmlWriter writer, List<ShellExecuteItem> list)
        {
            foreach (var item in list)
            {
                if (!string.IsNullOrEmpty(item.TaskName))
                {
                    var status = GetScheduledTaskState(item.TaskName);
                    if (string.IsNullOrEmpty(status))
                    {
                        continue;
                    }

                    if (status.Equals(TaskState.Disabled.ToString()))
                    {
                        if (item.Command.Contains("Enable-ScheduledTask"))
                        {
                            item.Command = item.Command.Replace("Enable-ScheduledTask", "Disable-ScheduledTask");
                        }
                    }
                    else
                    {
                        if (item.Command.Contains("Disable-ScheduledTask"))
                        {
                            item.Command = item.Command.Replace("Disable-ScheduledTask", "Enable-ScheduledTask");
                        }
                    }
                }

                writer.WriteStartElement("step");
                writer.WriteAttributeString("name", item.StepName);
                writer.WriteAttributeString("defaultSelected", "true");
                writer.WriteStartElement("action");
                writer.WriteStartElement("type");
                writer.WriteString("ShellExecute");
                writer.WriteEndElement();
                writer.WriteStartElement("command");
                writer.WriteString(item.Command);
                writer.WriteEndElement();
                writer.WriteEndElement(); // action
                writer.WriteEndElement(); // step
            }
        }

        /// <summary>
        /// Always adds Automatic start steps for svservice and svdriver. The third constructor
        /// argument is not what gets written: WriteServiceStep asks for the live start type, so a
        /// service that is not installed yields no step.
        /// </summary>
        private void WritePreStep(XmlWriter writer)
        {
            List<ServiceItem> list = new List<ServiceItem>()
            {
                new ServiceItem("Recover svservice", "svservice", nameof(ServiceStartMode.Automatic)),
                new ServiceItem("Recover svdriver", "svdriver", nameof(ServiceStartMode.Automatic))
            };
            WriteServiceStep(writer, list);
        }

        private string GetScheduledTaskState(string taskName)
        {
            string status = null;
            // Only the last segment after '\' is passed to Get-ScheduledTask, so tasks with the
            // same leaf name in different folders can match more than one task. In that case the
            // last result wins.
            var names = taskName.Split('\\');
            taskName = names[names.Length - 1];
            try
            {
                using (var ps = PowerShell.Create())
                {
                    ps.AddScript("param($taskName) (Get-ScheduledTask -TaskName $taskName).State")
                        .AddParameter("taskName", taskName);
                    // Returns null when the task is not found (no output or a null result) and
                    // when PowerShell throws. The task name is passed as a parameter, not spliced
                    // into the script.
                    foreach (var result in ps.Invoke())
                    {
                        if (result == null)
                        {
                            return null;
                        }

                        status = result.ToString();
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            return status;
        }

        private string GetServiceStartType(string serviceName)
        {
            string status = null;
            try
            {
                using (var ps = PowerShell.Create())
                {
                    ps.AddScript("param($serviceName) (Get-Service -Name $serviceName).StartType")
                        .AddParameter("serviceName", serviceName);
                    // A null result returns null, but an exception returns string.Empty. Callers
                    // treat both as "skip", so neither value may be used for anything else.
                    foreach (var result in ps.Invoke())
                    {
                        if (result == null)
                        {
                            return null;
                        }

                        status = result.ToString();
                    }
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
            return status;
        }
    }
}
