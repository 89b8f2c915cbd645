using System.Linq;
using System.Xml;
using RalmeTec.BAL;
using Xunit;

namespace RalmeTec.Tests
{
    /// <summary>
    /// The rules OSFilterBAL filters a template's steps by: runOnOs ids and osReleaseId ranges.
    /// </summary>
    public class OSFilterTests
    {
        [Theory]
        [InlineData("1809+", 2009, true)]
        [InlineData("1809-2004", 2009, false)]
        [InlineData("1809+, !(2004, 2009)", 2009, false)]
        [InlineData("1809-2104, !(2004)", 2004, false)]
        public void ReleaseIdRanges(string rule, int releaseId, bool runs)
        {
            Assert.True(OSFilterBAL.ValidateAttributeSyntax(rule));
            Assert.Equal(runs, OSFilterBAL.ValidateOSReleaseIdWithTargetConfiguration(rule, releaseId));
        }

        [Fact]
        public void OtherReleaseIdFormsAreNotRules()
        {
            Assert.False(OSFilterBAL.ValidateAttributeSyntax("1809 +"));
        }

        [Fact]
        public void StepsForOtherSystemsAreDroppedOrMarked()
        {
            // This machine is Windows 11.
            const string currentVersion = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            TestHost.Seed(currentVersion, "CurrentMajorVersionNumber", 10);
            TestHost.Seed(currentVersion, "CurrentBuildNumber", "22631");
            TestHost.Seed(currentVersion, "InstallationType", "Client");
            var doc = new XmlDocument();
            doc.LoadXml("<sequence><group name='g'>"
                        + "<step name='any' runOnOs='*'/><step name='win11' runOnOs='11'/><step name='none' runOnOs='9999'/>"
                        + "<step name='notWin7' runOnOs='-7601,-8400'/><step name='notWin11' runOnOs='-7601,-11'/><step name='anyButWin11' runOnOs='*,-11'/>"
                        + "<step name='all'/></group></sequence>");
            var marked = (XmlDocument)doc.Clone();

            Assert.True(new OSFilterBAL().GetFilteredTemplate(doc, false));
            new OSFilterBAL().GetFilteredTemplate(marked, true);

            Assert.Equal("any win11 notWin7 all", string.Join(" ", doc.SelectNodes("//step").Cast<XmlNode>().Select(s => s.Attributes["name"].Value)));
            Assert.Equal("none notWin11 anyButWin11", string.Join(" ", marked.SelectNodes("//step[@skipStep='true']").Cast<XmlNode>().Select(s => s.Attributes["name"].Value)));
        }
    }
}
