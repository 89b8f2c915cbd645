/*
 * Declares Windows and Office update setting operations. Enabling and recovering return step
 * XmlDocuments, the same type the backup and analyze-and-execute methods take.
 */
using System.Xml;

namespace RalmeTec.BAL
{
    public interface IWindowsUpdateBal
    {

        void UpdateOfficeUpdateConfig(bool enable);

        XmlDocument EnableWindowsUpdateConfig(bool deferFeatureUpdate, bool deferQualityUpdate);

        void BackupWindowsUpdateRelatedStep(XmlDocument xml);
        void AnalyzeAndExecuteStep(XmlDocument xml);

        void OpenOsWindowsUpdateSetting();

        XmlDocument RecoverWindowsUpdateConfig();
    }
}
