/*
 * Declares index-based access to an optimize template XmlDocument. It counts actions, reads one
 * action's type, arguments and node, and writes results back under a named root node. It also
 * compares actual and expected values, checks reboot and rollback state, and saves to a path.
 */
using System.Collections.Generic;
using System.Xml;

namespace RalmeTec.OptimizerMechanism
{
    public interface IOptimizerXmlParser
    {
        int GetTotalActionCount();
        void Save(string strXmlPath);
        XmlDocument GetOptimizeTemplateDoc();
        /// <summary>
        /// bRollback is the only input besides the index. The action type, argument dictionary and
        /// XmlNode come back as outs beside the bool.
        /// </summary>
        bool GetAction(int iIndx, out ActionType actType, bool bRollback, out Dictionary<string, string> argList,out XmlNode actionNode);
        bool SetActionResult(int iIndx, string strRootNodeName, Dictionary<string, string> dctResultList);
        int GetNewActionIndexAndRemoveLast();
        bool SetLastRebootIdIfRequired(int iIndx);
        bool CompareActualExpected(int iActIndx);
        bool IsRollbackValid(int iActIndx);
        string GetStepNameOfAction(int iIndx);
        string GetLocalStepNameOfAction(int iIndx);
        /// <summary>
        /// Returns a user name and password through out strings alongside the bool.
        /// </summary>
        bool IsDefaultLoginEntry(out string userName, out string password);

        bool IsRebootRequired(int iIndx);
    }
}
