using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using RalmeTec.DAL;
using RalmeTec.View.Configuration;
using OSOT.Common;

namespace RalmeTec.BAL;

internal partial class WindowsUpdateBal : IWindowsUpdateBal
{
    private const string OfficeUpdatePolicySubKey = @"software\policies\microsoft\office\16.0\common\officeupdate";

    private const string OfficeUpdatePolicyRegistryPath =
        @"HKEY_LOCAL_MACHINE\software\policies\microsoft\office\16.0\common\officeupdate";

    private const string OfficeUpdateValueName = "enableautomaticupdates";

    private const string OfficeUpdateBackupStepName = "Recover Office Update Feature - Machine Policy";

    private readonly IWindowsUpdateDal _dal;

    public WindowsUpdateBal(IWindowsUpdateDal dal)
    {
        _dal = dal;
    }

    /// <summary>
    /// Loads the enable template and sets the deferral periods: feature updates 365 days and
    /// quality updates 30 days when deferred, otherwise deferral disabled with 0 days.
    /// </summary>
    public XmlDocument EnableWindowsUpdateConfig(bool deferFeatureUpdate, bool deferQualityUpdate)
    {
        var xmlDocument = _dal.LoadWindowsUpdateStepXmlDocument(CAction.EnableWindowsUpdateConfig);
        var enableDefer = deferFeatureUpdate ? "1" : "0";
        var durationDefer = deferFeatureUpdate ? "365" : "0";
        _dal.UpdateFeatureUpdateStep(xmlDocument, enableDefer, durationDefer, string.Empty);

        enableDefer = deferQualityUpdate ? "1" : "0";
        durationDefer = deferQualityUpdate ? "30" : "0";
        _dal.UpdateQualityUpdateStep(xmlDocument, enableDefer, durationDefer, string.Empty);
        return xmlDocument;
    }

    /// <summary>
    /// Analysis runs to completion before execution because both dialogs are modal and shown in
    /// order.
    /// </summary>
    public void AnalyzeAndExecuteStep(XmlDocument xml)
    {
        if (xml == null)
        {
            throw new NullReferenceException("xml is null");
        }
        new ProgressBar(xml, ActionName.Analyse).ShowDialog();
        new ProgressBar(xml, ActionName.WindowsUpdate).ShowDialog();
    }

    public void OpenOsWindowsUpdateSetting()
    {
        // The ms-settings URI is opened through the shell to show the Windows Update page of
        // Settings.
        Process.Start("ms-settings:windowsupdate");
    }

    /// <summary>
    /// Returns null when no backup exists, so callers must check before restoring.
    /// </summary>
    public XmlDocument RecoverWindowsUpdateConfig()
    {
        if (!File.Exists(CAction.RecoverWindowsUpdateConfig))
        {
            return null;
        }

        var xmlDocument = new XmlDocument();
        xmlDocument.Load(CAction.RecoverWindowsUpdateConfig);
        return xmlDocument;
    }
}
