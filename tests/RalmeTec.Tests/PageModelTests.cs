using System;
using System.IO;
using RalmeTec.BAL;
using RalmeTec.Model;
using RalmeTec.ViewModel.GeneralizeModel;
using Xunit;

namespace RalmeTec.Tests
{
    /// <summary>
    /// What the Generalize and Finalize pages check before they run: the user name and password
    /// typed for the answer file, the finalize options ticked and the tools they need.
    /// </summary>
    [Collection("Command line")]
    public class PageModelTests
    {
        public PageModelTests()
        {
            TestHost.Init();
        }

        [Theory]
        [InlineData("first last", true)]
        [InlineData("", false)]
        [InlineData("abcdefghijklmnopqrstu", false)]
        [InlineData("domain\\user", false)]
        [InlineData(". .", false)]
        public void UserNameFollowsWindowsRules(string userName, bool legal)
        {
            Assert.Equal(legal, GeneralizeHelper.IsLegalUsername(userName));
        }

        [Fact]
        public void PasswordFollowsWindowsRules()
        {
            Assert.True(GeneralizeHelper.IsLegalPassword(""));
            Assert.True(GeneralizeHelper.IsLegalPassword(new string('x', 127)));
            Assert.False(GeneralizeHelper.IsLegalPassword(new string('x', 128)));
            Assert.False(GeneralizeHelper.IsLegalPassword("tab\there"));
            Assert.False(GeneralizeHelper.IsLegalPassword(null));
        }

        [Fact]
        public void FinalizeNeedsAnOptionOtherThanStoppingWindowsUpdate()
        {
            var bal = new FinalizeBal();
            var model = new FinalizeModel();
            Assert.True(bal.NoOptionSelected(model));

            model.StopService = true;
            Assert.True(bal.NoOptionSelected(model));

            model.Sdelete = true;
            Assert.False(bal.NoOptionSelected(model));
        }

        [Fact]
        public void ToolOptionsAreOfferedOnlyWithTheToolNextToTheProgram()
        {
            var bal = new FinalizeBal();
            string placed = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FinalizeBal.LGPO);
            File.Delete(placed);
            Assert.False(bal.CheckFileInCurrentDirOrSystem32(FinalizeBal.LGPO));

            File.Copy(Path.Combine(TestHost.StandIns, FinalizeBal.LGPO), placed);
            try
            {
                Assert.True(bal.CheckFileInCurrentDirOrSystem32(FinalizeBal.LGPO));
            }
            finally
            {
                File.Delete(placed);
            }
        }
    }
}
