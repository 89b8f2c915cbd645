/*
 * Declares finalize operations: building a step XmlDocument from a FinalizeModel, pruning
 * unselected steps from it in place, checking its conditions and running it, plus locating and
 * copying external tools.
 */
using RalmeTec.Common;
using RalmeTec.Model;
using System.Xml;

namespace RalmeTec.BAL
{
    public interface IFinalizeBal
    {
        bool CheckFileInCurrentDirOrSystem32(string exeName);
        void CopyExternalToolToSystem32(string toolName);
        XmlDocument UpdateFinalizeStep(FinalizeModel finalize);
        void RemoveUnselectedStep(XmlDocument xmlDocument);
        bool AnalyzeStepCondition(XmlDocument stepXmlDocument);
        void DoFinalize(XmlDocument stepXmlDocument);
        bool NoOptionSelected(FinalizeModel model);
    }
}
