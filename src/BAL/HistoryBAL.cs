/*
 * Static pass-throughs that forward a result document and a file name, in swapped order, to the
 * HistoryManager singleton and return its success flag.
 */
using RalmeTec.DAL;
using RalmeTec.Model;
using System.Windows;
using System.Windows.Controls;

namespace RalmeTec.BAL
{
    public class HistoryBAL
    {
        public static bool SaveOptimizeResult(string fileName, System.Xml.XmlDocument doc) {
            return HistoryManager.Instance.SaveOptimizeResult(doc, fileName);
        }

        public static bool SaveRollbackResult(string fileName, System.Xml.XmlDocument doc) {

            return HistoryManager.Instance.SaveRollbackResult(doc, fileName);
        }

    }
}
