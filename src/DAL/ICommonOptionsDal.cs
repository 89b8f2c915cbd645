/*
 * Declares the data-layer side of common options. It updates the flat item dictionary and
 * observable collection for one TabType, writes background and built-in app content into a
 * template XmlDocument, and copies a customized theme for an rgb string, returning a string.
 */
using RalmeTec.Model;
using RalmeTec.Model.AnalyzeModel;
using RalmeTec.ViewModel.AnalyzeViewModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;

namespace RalmeTec.DAL
{
    public interface ICommonOptionsDal
    {
        /// <summary>
        /// useCaseLevel defaults to null, so callers may pass only the selection flag and the
        /// TabType category.
        /// </summary>
        void UpdateCollection(Dictionary<string, StepItem> flatItemDict, ObservableCollection<AnalyzeCollectionModel> collection, bool selected, TabType useCaseCategory, string useCaseLevel = null);
        void MakeBackgroundTheme(XmlDocument templateDocNode, Background background);
        void UpdateBuildInAppXmlContent(XmlDocument templateDocNode, BuildInApp buildInApp);
        string CopyCustomizedThemeToProfileLocation(string rgb);
    }
}
