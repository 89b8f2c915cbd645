/*
 * Fronts a list of cloud template repository addresses and routes each public operation through
 * DoRepositoryCall. DoRepositoryCall tries the addresses in list order and returns the first
 * result that does not throw. It then moves the address that answered to the front of the list and
 * rewrites the config file, so later calls and later runs try it first. The static constructor
 * waits on RepositoryManager.resetEvent before loading the list. The class also turns public
 * templates into id/version marks, compares them with local marks to choose a download status, and
 * parses change log XML.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using RalmeTec.LocalTemplate;
using OSOT.Common;
using WebServices;
using RalmeTec.Common;
using RalmeTec.Model;
using OSOT;

namespace RalmeTec.CloudTemplate
{
    public static class PublicTemplateManager
    {
        /// <summary>
        /// Shared, mutable ordering of repository addresses; DoRepositoryCall reorders it in place
        /// and UpdateConfigFile writes it out in this order.
        /// </summary>
        public static List<string> repositoryList;

        static PublicTemplateManager()
        {
            // Any first use of this class blocks here until RepositoryManager sets resetEvent, so
            // the list is only read after that signal.
            RepositoryManager.resetEvent.WaitOne();
            // First Time get repository list from RepositoryManager
            repositoryList = RepositoryManager.GetConfigRepositories();
        }

        public static List<OSOT.CloudTemplate.TemplateInfo> ListAllPublicTemplates(OSOT.CloudTemplate.ListFilter listFilter)
        {
            // A null answer from a repository becomes an empty list, but if every repository
            // throws, DoRepositoryCall still returns null.
            return DoRepositoryCall(svc => svc.List(listFilter) ?? new List<OSOT.CloudTemplate.TemplateInfo>());
        }

        public static List<string> GetLikedIds()
        {
            return DoRepositoryCall(svc => svc.GetLikedIds() ?? new List<string>());
        }

        public static string Download(string id)
        {
            return DoRepositoryCall(svc => svc.Download(id));
        }

        public static bool Like(string id)
        {
            return DoRepositoryCall(svc => svc.Like(id));
        }

        public static bool Unlike(string id)
        {
            return DoRepositoryCall(svc => svc.Unlike(id));
        }

        public static int Update(OSOT.CloudTemplate.TemplateInfo templateInfo)
        {
            return DoRepositoryCall(svc => svc.Update(templateInfo));
        }

        public static string GetChangeLog(string id)
        {
            return DoRepositoryCall(svc => svc.GetChangeLog(id));
        }

        private delegate T SvcFunc<T>(OSOT.CloudTemplate.ICloudTemplateRepository svc);

        /// <summary>
        /// Example: the list is [A, B, C]. A throws and B succeeds, so the list becomes [B, A, C]
        /// and the config file is rewritten. If every call throws, or the list is empty, this
        /// returns default(T), which is null, false or 0 depending on T.
        /// </summary>
        private static T DoRepositoryCall<T>(SvcFunc<T> func)
        {
            for (int i = 0; i < repositoryList.Count; i++)
            {
                try
                {
                    var repo = repositoryList[i];
                    var repoSvc = new OSOT.CloudTemplate.CloudTemplateRepositoryImpl(repo);
                    var result = func(repoSvc);

                    // An address already at the front is left in place, so the common case costs
                    // no file write.
                    if (i != 0)
                    {
                        repositoryList.RemoveAt(i);
                        repositoryList.Insert(0, repo);
                        //Update repoList
                        UpdateConfigFile();
                    }

                    return result;
                }
                catch
                {
                    continue;
                }
            }
            return default(T);
        }

        public static List<TemplateMark> GetAllPublicTemplateMark()
        {
            var templateMarkList = new List<TemplateMark>();
            // A null filter is passed to the service; the ?? covers the case where every
            // repository failed.
            var publicTemplateList = ListAllPublicTemplates(null) ?? new List<OSOT.CloudTemplate.TemplateInfo>();

            foreach (var publicTemplate in publicTemplateList)
            {
                var templateMark = new TemplateMark { Id = publicTemplate.Id, Version = publicTemplate.Version };
                templateMarkList.Add(templateMark);
            }

            return templateMarkList;
        }

        private static void UpdateConfigFile()
        {
            // The file is rewritten only when it already exists; otherwise the new order lives
            // only in memory.
            var filePath = LocalTemplateManager.GetConfigFilePath();
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    fs.Seek(0, SeekOrigin.Begin);
                    // Truncating first stops a shorter list from leaving the tail of the old
                    // content in the file.
                    fs.SetLength(0);
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        foreach (string repoUrl in repositoryList)// WriteLine() will append "\n", in Windows is '\r\n' which is as expected
                        {
                            sw.WriteLine(repoUrl);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The status stays DownLoad when no local mark has the same id. On an id match, an equal
        /// mark gives UpToDate. Otherwise the versions are compared as doubles: public "2.1"
        /// against local "2.0" gives Update, and "1.9" against "2.0" gives UpToDate. Because the
        /// versions are doubles, "1.10" counts as 1.1. Only the first local mark with a matching id
        /// is used.
        /// </summary>
        public static Status GetDownloadStatus(TemplateMark templateMark, List<TemplateMark> localTemplateMarkList)
        {
            var status = Status.DownLoad;
            foreach (var localTemplateMark in localTemplateMarkList)
            {
                if (templateMark.IdEquals(localTemplateMark))
                {
                    if (templateMark.Equals(localTemplateMark))
                    {
                        status = Status.UpToDate;
                        break;
                    }

                    // InvariantCulture makes '.' the decimal separator whatever the user's locale
                    // is. A version that is not numeric throws FormatException.
                    var publicVersion = double.Parse(templateMark.Version, CultureInfo.InvariantCulture);
                    var localVersion = double.Parse(localTemplateMark.Version, CultureInfo.InvariantCulture);

                    status = publicVersion > localVersion ? Status.Update : Status.UpToDate;
                    break;
                }
            }

            return status;
        }

        public enum Status
        {
            DownLoad,
            Update,
            UpToDate,
        }

        /// <summary>
        /// The document's root element must be changeLog. Each log child becomes a ChangeLog made
        /// from its version attribute and its inner text. Without that root element, the result is
        /// an empty list.
        /// </summary>
        public static List<ChangeLog> ParseChangeLog(XmlDocument changeLogXml)
        {
            var changeLogs = new List<ChangeLog>();

            XmlNode changeLogNode = changeLogXml.SelectSingleNode("changeLog");//Must be "changeLog"
            if (changeLogNode != null)
            {
                XmlNodeList logNodes = changeLogNode.SelectNodes("log");

                foreach (XmlNode logNode in logNodes)
                {
                    var version = CommonHelper.GetXmlNodeAttr(logNode, "version");
                    var log = logNode.InnerText;
                    ChangeLog changeLog = new ChangeLog(version, log);
                    changeLogs.Add(changeLog);
                }
            }

            return changeLogs;
        }
    }
}
