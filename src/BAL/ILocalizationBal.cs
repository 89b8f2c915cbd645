/*
 * Declares one operation that localizes a template XmlDocument in place from a named table.
 */
using System.Xml;

namespace RalmeTec.BAL
{
    public interface ILocalizationBal
    {
        void LocalizeTemplateXmlDocument(XmlDocument templateXmlDocument, string tableName);


    }
}
