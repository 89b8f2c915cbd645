using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using OSOT.CloudTemplate;
using RalmeTec.CloudTemplate;
using RalmeTec.LocalTemplate;
using RalmeTec.Properties;
using RalmeTec.ViewModel;
using TemplateRepository;
using WebServices;
using Xunit;

namespace RalmeTec.Tests
{
    /// <summary>
    /// Public templates against the stand-in repository server (stubs/TemplateRepository), started
    /// on 127.0.0.1 for each test: the repository list, listing with download status, download,
    /// publish and update, likes, change logs, the fallback to the next repository, and the
    /// new-version check.
    /// </summary>
    public class PublicTemplateTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ralmetec-repository-" + Guid.NewGuid().ToString("N"));
        private readonly RepositoryServer server;
        private readonly string id = new Random().Next(900000, 999999).ToString();

        public PublicTemplateTests()
        {
            TestHost.Init();
            server = new RepositoryServer(folder);
            server.Start();
            File.Delete(ConfigFile);
            Settings.Default.public_template_repository = server.Url;
            Settings.Default.version_url = server.VersionUrl;
            LoadRepositories();
        }

        public void Dispose()
        {
            server.Dispose();
            File.Delete(ConfigFile);
            File.Delete(DownloadedFile);
            Directory.Delete(folder, true);
        }

        private static string ConfigFile => LocalTemplateManager.GetConfigFilePath();

        private string DownloadedFile => Path.Combine(LocalTemplateManager.GetRenvivanTemplatePath(), id + ".xml");

        /// <summary>
        /// Loads the repository list as the main window does at start and hands it to
        /// PublicTemplateManager, whose static constructor took it only once for all tests.
        /// </summary>
        private static List<string> LoadRepositories()
        {
            RepositoryManager.InitRepository();
            Assert.True(RepositoryManager.resetEvent.WaitOne(10000));
            PublicTemplateManager.repositoryList = RepositoryManager.GetConfigRepositories();
            return PublicTemplateManager.repositoryList;
        }

        private static string Template(string id, string version, params string[] logs)
        {
            string changeLog = string.Concat(logs.Select((log, i) => $"<log version='1.{logs.Length - 1 - i}'>{log}</log>"));
            return $"<sequence name='Public {id}' description='Shared by a tester' author='Tester' version='{version}' uid='{id}' runOnOs='*'>"
                + $"<changeLog>{changeLog}</changeLog><group name='g'><step name='s'/></group></sequence>";
        }

        private void Seed(string version)
        {
            File.WriteAllText(Path.Combine(folder, "templates", id + ".xml"), Template(id, version, "First"));
        }

        private PublicTemplateItem Listed()
        {
            return PublicTemplateItem.LoadAll(null).Single(t => t.Info.Id == id);
        }

        private static string DeadRepository()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        [Fact]
        public void ListsThenDownloadsIntoTheTemplatesFolder()
        {
            Seed("1.0");
            PublicTemplateItem item = Listed();
            Assert.Equal("Public " + id, item.Info.Name);
            Assert.Equal(PublisherType.Renvivan, item.Info.Publisher);
            Assert.Equal(PublicTemplateManager.Status.DownLoad, item.Status);

            Assert.True(item.Download());
            Assert.Equal(Template(id, "1.0", "First"), File.ReadAllText(DownloadedFile));
            Assert.Equal(PublicTemplateManager.Status.UpToDate, item.Status);
            Assert.Equal(PublicTemplateManager.Status.UpToDate, Listed().Status);

            Seed("1.1");
            Assert.Equal(PublicTemplateManager.Status.Update, Listed().Status);
        }

        [Fact]
        public void PublishesThenUpdatesOnlyWithTheSameAuthorKey()
        {
            string key = LocalTemplateManager.GenerateKey();
            var info = new TemplateInfo { Id = id, Content = Template(id, "1.0", "First"), AuthorKey = key, Certified = false };
            Assert.Equal(PublishResult.Successful, (PublishResult)PublicTemplateManager.Update(info));
            Assert.Equal("1.0", Listed().Info.Version);

            info.Content = Template(id, "1.1", "Second", "First");
            Assert.Equal(PublishResult.Successful, (PublishResult)PublicTemplateManager.Update(info));
            Assert.Equal("1.1", Listed().Info.Version);

            var stranger = new TemplateInfo { Id = id, Content = Template(id, "2.0", "Taken over"), AuthorKey = key + "0" };
            Assert.Equal(PublishResult.WrongAuthorKey, (PublishResult)PublicTemplateManager.Update(stranger));
            Assert.Equal(Template(id, "1.1", "Second", "First"), PublicTemplateManager.Download(id));
        }

        [Fact]
        public void LikesAndUnlikes()
        {
            Seed("1.0");
            PublicTemplateItem item = Listed();
            Assert.False(item.IsLiked);

            Assert.True(item.ToggleLike());
            Assert.Contains(id, PublicTemplateManager.GetLikedIds());
            Assert.True(Listed().IsLiked);

            Assert.True(item.ToggleLike());
            Assert.DoesNotContain(id, PublicTemplateManager.GetLikedIds());
        }

        [Fact]
        public void ShowsTheChangeLogNewestFirst()
        {
            File.WriteAllText(Path.Combine(folder, "templates", id + ".xml"), Template(id, "1.1", "Second", "First"));
            List<ChangeLog> changeLogs = Listed().GetChangeLogs();
            Assert.Equal(new[] { "1.1: Second", "1.0: First" }, changeLogs.Select(c => c.Version + ": " + c.Log));
        }

        [Fact]
        public void FallsBackToTheNextRepositoryAndMovesItToTheFrontOfConfigTxt()
        {
            Seed("1.0");
            string dead = DeadRepository();
            File.WriteAllLines(ConfigFile, new[] { dead, "", server.Url });
            Assert.Equal(new[] { dead, server.Url }, LoadRepositories());

            Assert.Contains(PublicTemplateManager.ListAllPublicTemplates(null), t => t.Id == id);
            Assert.Equal(new[] { server.Url, dead }, PublicTemplateManager.repositoryList);
            Assert.Equal(new[] { server.Url, dead }, File.ReadAllLines(ConfigFile));
        }

        [Fact]
        public void NoRepositoryAnsweringListsNothing()
        {
            File.WriteAllLines(ConfigFile, new[] { DeadRepository() });
            LoadRepositories();
            Assert.Null(PublicTemplateManager.ListAllPublicTemplates(null));
            Assert.Empty(PublicTemplateItem.LoadAll(null));
            Assert.Empty(PublicTemplateManager.GetAllPublicTemplateMark());
        }

        [Fact]
        public void ReadsTheLatestVersionFromTheVersionAddress()
        {
            File.WriteAllText(Path.Combine(folder, "version.txt"), "{\"version\": \"1.2 (345)\"}");
            Assert.Equal("{\"version\": \"1.2 (345)\"}", VersionManager.GetFlingVersion());

            server.Dispose();
            Assert.Null(VersionManager.GetFlingVersion());
        }
    }
}
