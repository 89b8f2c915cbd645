/*
 * Declares the generalize workflow over two XmlDocuments, an answer file and a step document.
 * Answer files load from a built-in or external source. The void update and append methods can
 * change that document only in place, while UpdateGeneralizeStepByOsCondition returns a separate
 * step document. DoGeneralize takes both documents, and the precheck returns its message through
 * an out string.
 */
using RalmeTec.Common;
using RalmeTec.ViewModel.GeneralizeModel;
using System.Xml;

namespace RalmeTec.BAL
{
    public interface IGeneralizeBal
    {
        bool IsAuditMode();
        XmlDocument LoadBuildInAnswerFile();
        XmlDocument LoadExternalAnswerFile(string filePath);
        void UpdateAnswerFileByOsCondition(XmlDocument answerFileXmlDoc);
        void UpdateAnswerFileByCfg(XmlDocument answerFileXmlDoc, AnswerFileSetting cfg);
        void AppendAntivirusCmdToAnswerFile(XmlDocument answerFileXmlDoc, string osotPath);
        XmlDocument UpdateGeneralizeStepByOsCondition(XmlDocument answerFileXmlDoc);
        void DoGeneralize(XmlDocument answerFileXml, XmlDocument stepXml);
        void TerminateCleanupProcess();
        void OpenAnswerFileViewer(XmlDocument stepXml);
        void PostAction(bool reboot);
        bool GetGeneralizePrecheckResult(out string msg);

    }
}
