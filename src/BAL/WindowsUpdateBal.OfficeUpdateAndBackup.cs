using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Xml;
using RalmeTec.Model;
using OSOT.Common;

namespace RalmeTec.BAL;

internal partial class WindowsUpdateBal
{
    #region Constants

    private const string WindowsUpdatePolicyRegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate";

    private const string SetWindowsUpdateTargetReleaseCommand =
        "RalmeTec.OptimizerMechanism.SetWindowsUpdateTargetRelease";

    #endregion

    /// <summary>
    /// Creates the Office policy key if needed and writes enableautomaticupdates as a DWORD, 1 to
    /// enable and 0 to disable.
    /// </summary>
    public void UpdateOfficeUpdateConfig(bool enable)
    {
        using var officeUpdateKey = Registry.LocalMachine.CreateSubKey(OfficeUpdatePolicySubKey, true);
        officeUpdateKey?.SetValue(OfficeUpdateValueName, enable ? 1 : 0, RegistryValueKind.DWord);
    }

    /// <summary>
    /// Records the current state of everything the "Enable Windows Update" group will change, so it
    /// can be restored later. An existing backup file is never overwritten, which keeps the state
    /// from before the first change.
    /// </summary>
    public void BackupWindowsUpdateRelatedStep(XmlDocument xml)
    {
        if (System.IO.File.Exists(CAction.RecoverWindowsUpdateConfig))
        {
            return;
        }

        var xmlNodeList = xml.SelectNodes("/sequence/group[@name='Enable Windows Update']/step");
        var registryList = new List<RegistryItem>();
        var serviceList = new List<ServiceItem>();
        var schTaskList = new List<SchTaskItem>();
        var shellExecuteList = new List<ShellExecuteItem>();
        if (xmlNodeList == null)
        {
            return;
        }

        foreach (XmlNode item in xmlNodeList)
        {
            var actionTypeName = item.SelectSingleNode("./action/type")?.InnerText;
            // A step without an action type throws, aborting the whole backup with nothing saved.
            if (actionTypeName == null)
            {
                throw new InvalidOperationException();
            }

            // Enum.Parse throws on a type name ActionType does not define; an unhandled defined
            // type reaches the default branch and also throws.
            var actionType = (ActionType)Enum.Parse(typeof(ActionType), actionTypeName);
            if (item.Attributes == null)
            {
                continue;
            }

            var stepName = item.Attributes["name"].Value;
            switch (actionType)
            {
                case ActionType.Registry:
                    var keyName = item.SelectSingleNode("./action/params/keyName")?.InnerText;
                    var valueName = item.SelectSingleNode("./action/params/valueName")?.InnerText;
                    var registryValueType = item.SelectSingleNode("./action/params/type")?.InnerText;
                    var data = item.SelectSingleNode("./action/params/data")?.InnerText;
                    registryList.Add(new RegistryItem(stepName, keyName, valueName, registryValueType, data));
                    break;
                case ActionType.Service:
                    var serviceName = item.SelectSingleNode("./action/params/serviceName")?.InnerText;
                    var startMode = item.SelectSingleNode("./action/params/startMode")?.InnerText;
                    serviceList.Add(new ServiceItem(stepName, serviceName, startMode));
                    break;
                case ActionType.SchTasks:
                    var taskName = item.SelectSingleNode("./action/params/taskName")?.InnerText;
                    var status = item.SelectSingleNode("./action/params/status")?.InnerText;
                    schTaskList.Add(new SchTaskItem(stepName, taskName, status));
                    break;
                case ActionType.ShellExecute:
                    var backupTaskName = item.Attributes["taskName"];
                    var command = item.SelectSingleNode("./action/command")?.InnerText;
                    shellExecuteList.Add(new ShellExecuteItem(stepName, command, backupTaskName?.Value));
                    break;
                // Only the target-release command is backed up; other internal class steps add
                // nothing.
                case ActionType.InternalClass:
                    var internalClassCommand = item.SelectSingleNode("./action/command")?.InnerText;
                    if (!string.Equals(internalClassCommand, SetWindowsUpdateTargetReleaseCommand, StringComparison.Ordinal))
                    {
                        break;
                    }

                    BackupInternalClassStep(stepName, registryList);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        // The Office policy value is always added, because UpdateOfficeUpdateConfig changes it
        // outside the template steps.
        registryList.Add(new RegistryItem(
            OfficeUpdateBackupStepName,
            OfficeUpdatePolicyRegistryPath,
            OfficeUpdateValueName,
            "REG_DWORD",
            ""));
        _dal.SaveBackupToFile(registryList, serviceList, schTaskList, shellExecuteList);
    }

    /// <summary>
    /// The target-release command writes these three Windows Update policy values, so each is
    /// captured as its own registry item named after the step.
    /// </summary>
    private static void BackupInternalClassStep(string stepName, List<RegistryItem> registryList)
    {
        registryList.Add(new RegistryItem(
            stepName + " - ProductVersion",
            WindowsUpdatePolicyRegistryPath,
            "ProductVersion",
            "REG_SZ",
            "")
        );
        registryList.Add(new RegistryItem(
            stepName + " - TargetReleaseVersion",
            WindowsUpdatePolicyRegistryPath,
            "TargetReleaseVersion",
            "REG_DWORD",
            "")
        );
        registryList.Add(new RegistryItem(
            stepName + " - TargetReleaseVersionInfo",
            WindowsUpdatePolicyRegistryPath,
            "TargetReleaseVersionInfo",
            "REG_SZ",
            "")
        );
    }
}
