/*
 * Declares data access for update steps. It loads a step XmlDocument from a resource string and
 * writes feature and quality update settings into that document in place, all passed as strings.
 */
using RalmeTec.Model;
using System.Collections.Generic;
using System.Xml;

namespace RalmeTec.DAL
{
    public interface IWindowsUpdateDal
    {
        XmlDocument LoadWindowsUpdateStepXmlDocument(string resource);

        void UpdateFeatureUpdateStep(XmlDocument stepXmlDocument, string deferFeatureUpdates, string deferFeatureUpdatesPeriodInDays, string pauseFeatureUpdatesStartTime);

        void UpdateQualityUpdateStep(XmlDocument stepXmlDocument, string deferQualityUpdates, string deferQualityUpdatesPeriodInDays, string pauseQualityUpdatesStartTime);

        /// <summary>
        /// Takes four separate lists, one per item kind: registry, service, scheduled task and
        /// shell execute.
        /// </summary>
        void SaveBackupToFile(List<RegistryItem> registryList, List<ServiceItem> serviceList, List<SchTaskItem> schTaskList, List<ShellExecuteItem> shellExecuteItems);
    }
}
