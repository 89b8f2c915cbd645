/*
 * Passes a loaded XmlDocument to a new AnalyzeCollectionDal and returns what the DAL builds from
 * it: either the analysis collection or the grouped optimization items. No state is kept between
 * calls.
 */
using System.Xml;
using RalmeTec.Model;
using RalmeTec.DAL;
using System.Collections.ObjectModel;
using System.Windows;
using RalmeTec.Model.AnalyzeModel;

namespace RalmeTec.BAL
{
    public class AnalyzeCollectionBAL
    {
        public ObservableCollection<AnalyzeCollectionModel> getAnalyzeCollection(XmlDocument node)
        {
            // Each call uses its own DAL instance.
            AnalyzeCollectionDal analyzeCollectionDal = new AnalyzeCollectionDal();

            //call method to get the entire template collection 
            return analyzeCollectionDal.GetAnalyzeCollection(node);
        }

        public ObservableCollection<GroupItem> GetOptimizationCollection(XmlDocument node)
        {
            AnalyzeCollectionDal analyzeCollectionDal = new AnalyzeCollectionDal();
            return analyzeCollectionDal.GetOptimizationCollection(node);
        }
    }
}
