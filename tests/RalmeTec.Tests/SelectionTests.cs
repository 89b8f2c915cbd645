using System.Linq;
using System.Xml;
using RalmeTec.BAL;
using RalmeTec.Common;
using RalmeTec.Model;
using Xunit;

namespace RalmeTec.Tests
{
    /// <summary>
    /// The OS and release-version selection dialogs' models: a step's runOnOs or osReleaseId read
    /// into the include and exclude lists, the moves the dialogs' buttons make, and the result the
    /// step editor takes back.
    /// </summary>
    public class SelectionTests
    {
        private static XmlAttribute Attribute(string name, string value)
        {
            XmlAttribute attribute = new XmlDocument().CreateAttribute(name);
            attribute.Value = value;
            return attribute;
        }

        /// <summary>A dialog result as "token caption" entries.</summary>
        private static string[] Entries(string result)
        {
            return result.Split('\u0002').Select(entry => entry.Replace('\u0004', ' ')).ToArray();
        }

        [Fact]
        public void RunOnOsIsReadIntoTheListsAndGivenBackAsTheEditorsEntries()
        {
            var model = new OSSelectionModel(Attribute("runOnOs", "11,-7601,10,9999"));

            Assert.Equal(Os.DicOS.Count, model.AllOsCollection.Count);
            Assert.Equal(new[] { "10", "11" }, model.IncludeOSCollection.Select(os => os.OSId));
            Assert.Equal(new[] { "7601" }, model.ExcludeOSCollection.Select(os => os.OSId));
            Assert.Equal(new[] { "10 +Windows 10", "11 +Windows 11", "-7601 -Windows 7" }, Entries(model.GetSelectedOSList()));
            Assert.Equal("11,-7601,10,9999", model.OriginalValue);
        }

        [Fact]
        public void OperatingSystemsMoveBetweenTheLists()
        {
            var model = new OSSelectionModel(Attribute("runOnOs", "*"));
            Assert.Equal(new[] { "* + Any Operating System" }, Entries(model.GetSelectedOSList()));

            OSInfo windows7 = model.AllOsCollection.First(os => os.OSId == "7601");
            model.MoveToExcludeList(windows7);
            Assert.DoesNotContain(windows7, model.IncludeOSCollection);
            Assert.Equal("-7601 -Windows 7", Entries(model.GetSelectedOSList()).Last());

            model.MoveAllToOSListFromInclude();
            model.MoveToIncludeList(windows7);
            model.MoveToIncludeList(null);
            Assert.Equal(new[] { "7601 +Windows 7" }, Entries(model.GetSelectedOSList()));

            model.MoveToOSListFromInclude(windows7);
            Assert.Equal(string.Empty, model.GetSelectedOSList());
        }

        [Fact]
        public void ReleaseRuleIsReadIntoTheListsAndWrittenBackAsARuleAndAnUnreadableOneIsRefused()
        {
            var model = new ReleaseVersionSelectionModel(Attribute("osReleaseId", "1809-2004, !(1903)"));

            Assert.Equal(new[] { "1809", "1909", "2004" }, model.IncludeReleaseVersionCollection.Select(r => r.ReleaseVersionId));
            Assert.Equal(new[] { "1903" }, model.ExcludeReleaseVersionCollection.Select(r => r.ReleaseVersionId));
            Assert.Equal("1809-2004, !(1903)\u00041809-2004, !(1903)", model.GetSelectedReleaseVersionList());
            var error = Assert.Throws<CustomException>(() => new ReleaseVersionSelectionModel(Attribute("osReleaseId", "21H2")));
            Assert.Contains("\"21H2\"", error.Message);
        }

        [Fact]
        public void ChosenReleasesGiveARuleTheFilterApplies()
        {
            var model = new ReleaseVersionSelectionModel(Attribute("osReleaseId", "1909,2004"));
            ReleaseVersionInfo Release(string id) => model.AllReleaseVersionCollection.First(r => r.ReleaseVersionId == id);
            model.MoveToOSListFromInclude(Release("2004"));
            model.MoveToIncludeList(Release("2009"));

            string rule = model.GetSelectedReleaseVersionList().Split('\u0004')[0];

            Assert.Equal("1909+, !(2004)", rule);
            Assert.True(OSFilterBAL.ValidateAttributeSyntax(rule));
            Assert.True(OSFilterBAL.ValidateOSReleaseIdWithTargetConfiguration(rule, 2009));
            Assert.False(OSFilterBAL.ValidateOSReleaseIdWithTargetConfiguration(rule, 2004));

            model.MoveAllToOSListFromInclude();
            Assert.Equal(string.Empty, model.GetSelectedReleaseVersionList());
        }
    }
}
