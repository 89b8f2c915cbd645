/*
 * Declares a single bool check of whether an XML action node meets its condition.
 */
using System.Xml;

namespace RalmeTec.ConditionVerify
{
    public interface IConditionHelper
    {
        bool MeetCondition(XmlNode actionNode);
    }

}
