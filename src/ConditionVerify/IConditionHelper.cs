using System.Xml;
using _Logger;
using RalmeTec.OptimizerMechanism;
using RalmeTec.DAL;

namespace RalmeTec.ConditionVerify
{
    public interface IConditionHelper
    {
        /// <summary>
        /// Evaluates one action node; true means its condition holds.
        /// </summary>
        bool MeetCondition(XmlNode actionNode);
    }

}
