/*
 * Manages templates kept as XML files on local disk. TemplateDirectory and TemplateFile model a
 * tree of files for display; files compare equal by name and path. LocalTemplateManager reads
 * metadata from the attributes of the sequence root element. It writes downloaded public templates
 * into the vendor folder, and copies a template into My Templates under a new uid and a unique
 * display name. Every folder path derives from one root under the program data path, and fileLock
 * serializes writes of downloaded templates.
 */
using RalmeTec.BAL;
using RalmeTec.Common;
using RalmeTec.DataAccess;
using RalmeTec.Model;
using OSOT;
using OSOT.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;


namespace RalmeTec.LocalTemplate
{
    /// <summary>
    /// Groups template files under one name and type; because TemplateFiles is an
    /// ObservableCollection, bound views are notified of adds and removes.
    /// </summary>
    public class TemplateDirectory
    {
        public TemplateType Type { get; set; }

        public string Name { get; set; }

        private ObservableCollection<TemplateFile> templateFiles = new ObservableCollection<TemplateFile>();

        public ObservableCollection<TemplateFile> TemplateFiles
        {
            get { return templateFiles; }
            set { templateFiles = value; }
        }
    }

    /// <summary>
    /// Equality uses Name and Path while the hash uses only Name, which stays consistent because
    /// equal files always have equal names.
    /// </summary>
    public class TemplateFile : IEquatable<TemplateFile>
    {
        public LocalTemplateInfo TemplateInfo { get; set; }

        public string NameWithPreFix { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Defaults to an empty directory, so ParentNode is not null unless null is assigned.
        /// </summary>
        private TemplateDirectory parentNode = new TemplateDirectory();

        public TemplateDirectory ParentNode
        {
            get { return parentNode; }
            set { parentNode = value; }
        }

        public string Path { get; set; }

        public bool Equals(TemplateFile other)
        {
            if (other == null)
            {
                return false;
            }

            // The comparison is ordinal and case-sensitive, and two null names compare equal.
            return string.Equals(this.Name, other.Name) && string.Equals(this.Path, other.Path);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is TemplateFile))
            {
                return false;
            }

            return this.Equals((TemplateFile)obj);
        }

        public override int GetHashCode()
        {
            if (this.Name == null)
            {
                return 0;
            }

            return this.Name.GetHashCode();
        }
    }

    /// <summary>
    /// Central place for local template management
    /// </summary>
    public class LocalTemplateManager
    {
        /// <summary>
        /// Public so other code can take the same lock; in this class only DownloadPublicTemplate
        /// takes it.
        /// </summary>
        public static object fileLock = new object();

        /// <summary>
        /// Computed once, when the class is first used.
        /// </summary>
        private static String myTemplatePath = GetMyTemplatesPath();

        public LocalTemplateManager()
        {
        }

        public static string GetTemplateSupportedOS(TemplateFile templateFile)
        {
            var originXml = TemplateCollectionManager.LoadTemplate(templateFile.Path);
            // Returns the raw runOnOs attribute string of the sequence root element.
            return CommonHelper.GetXmlNodeAttr(originXml.SelectSingleNode("sequence"), "runOnOs");
        }

        public static List<TemplateMark> GetAllLocalTemplateMark()
        {
            var templateMarkList = new List<TemplateMark>();
            var templFileList = TemplateCollectionManager.GetAllTemplateFiles();
            foreach (var templFile in templFileList)
            {
                // Loads each file in full just to read uid and version; GetDownloadStatus matches
                // these marks against the public ones.
                var xmlNode = TemplateCollectionManager.LoadTemplate(templFile.Path).SelectSingleNode("sequence");

                var templateMark = new TemplateMark()
                {
                    Id = CommonHelper.GetXmlNodeAttr(xmlNode, "uid"),
                    Version = CommonHelper.GetXmlNodeAttr(xmlNode, "version"),
                };
                templateMarkList.Add(templateMark);
            }

            return templateMarkList;
        }

        /// <summary>
        /// The file name is the id plus ".xml". Only the Renvivan publisher gets a folder; for any
        /// other publisher parentFolder stays empty, so the file lands relative to the current
        /// directory. An id such as "..\x" resolves outside the folder, so IsInsideFolder throws
        /// before anything is written. FileMode.Create overwrites an existing file.
        /// </summary>
        public static void DownloadPublicTemplate(OSOT.CloudTemplate.TemplateInfo templateInfo, string templateContent)
        {
            string fileName = templateInfo.Id + ".xml";
            OSOT.CloudTemplate.PublisherType publisherType = templateInfo.Publisher;
            string parentFolder = string.Empty;

            if (publisherType == OSOT.CloudTemplate.PublisherType.Renvivan)
            {
                parentFolder = GetRenvivanTemplatePath();
            }

            string downloadDest = Path.Combine(parentFolder, fileName);

            if (!IsInsideFolder(parentFolder, downloadDest))
            {
                throw new ArgumentException("Invalid template id: " + templateInfo.Id);
            }

            lock (LocalTemplateManager.fileLock)
            {
                using (FileStream fs = new FileStream(downloadDest, FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.Write(templateContent);
                    }
                }
            }
        }

        /// <summary>
        /// Example: folder "C:\T" gives root "C:\T\". "C:\T\a.xml" passes, while "C:\T\..\a.xml"
        /// resolves to "C:\a.xml" and fails. The added separator stops "C:\T2\a.xml" from matching.
        /// An empty folder means the current directory.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Get template information from XML
        /// </summary>
        /// <param name="xmlDoc">the xml document from the template</param>
        /// <returns></returns>
        public static LocalTemplateInfo GetTemplateInfoFromXML(XmlDocument xmlDoc)
        {
            // Without a sequence root, the result has every string field null, ChangeLogs null and
            // an empty OS list.
            XmlNode sequence = xmlDoc.SelectSingleNode("sequence");

            LocalTemplateInfo templInfo = new LocalTemplateInfo();

            if (sequence != null)
            {
                templInfo.Name = CommonHelper.GetXmlNodeAttr(sequence, "name");

                templInfo.Description = CommonHelper.GetXmlNodeAttr(sequence, "description");

                templInfo.Author = CommonHelper.GetXmlNodeAttr(sequence, "author");

                templInfo.ContactInfo = CommonHelper.GetXmlNodeAttr(sequence, "authorEmail");

                templInfo.Version = CommonHelper.GetXmlNodeAttr(sequence, "version");

                templInfo.Id = CommonHelper.GetXmlNodeAttr(sequence, "uid");

                templInfo.Website = CommonHelper.GetXmlNodeAttr(sequence, "website");

                templInfo.Content = xmlDoc.InnerXml;

                templInfo.ChangeLogs = GetChangeLogs(xmlDoc);

                templInfo.SupportCommonOptions = CommonHelper.GetXmlNodeAttr(sequence, "supportCommonOptions");

                // Picks the log whose version equals the template's version; if none matches, null
                // is stored and the property getter later substitutes an empty ChangeLog.
                templInfo.CurrentVersionChangeLog = templInfo.ChangeLogs.Where(changeLog => changeLog.Version.Equals(templInfo.Version)).FirstOrDefault();

                OSSelectionModel runOnOsSelection = new OSSelectionModel(sequence.Attributes["runOnOs"]);
                foreach (OSInfo osInfo in runOnOsSelection.IncludeOSCollection)
                {
                    templInfo.SupportedOSList.Add(osInfo);
                }
            }

            return templInfo;
        }

        private static List<ChangeLog> GetChangeLogs(XmlDocument xmlDoc)
        {
            List<ChangeLog> changeLogs = new List<ChangeLog>();

            // "sequence//changeLog" finds a changeLog at any depth under sequence, unlike
            // ParseChangeLog, which needs changeLog as the root element.
            XmlNode changeLogNode = xmlDoc.SelectSingleNode("sequence//changeLog");
            if (changeLogNode != null)
            {
                XmlNodeList logNodes = changeLogNode.SelectNodes("log");

                if (logNodes != null)
                {
                    foreach (XmlNode logNode in logNodes)
                    {
                        string version = logNode.Attributes["version"].Value;
                        string log = logNode.InnerText;
                        ChangeLog changeLog = new ChangeLog(version, log);
                        changeLogs.Add(changeLog);
                    }
                }
            }

            return changeLogs;
        }

        public static OSSelectionModel GetOSSelection(XmlDocument xmlDoc)
        {
            return new OSSelectionModel(xmlDoc.SelectSingleNode("sequence").Attributes["runOnOs"]);
        }

        public static ReleaseVersionSelectionModel GetOSReleaseVersionSelection(XmlDocument xmlDoc)
        {
            return new ReleaseVersionSelectionModel(xmlDoc.SelectSingleNode("sequence").Attributes["osReleaseId"]);
        }

        /// <summary>
        /// Example: name "Foo" with list ["My_Foo"] gives "My_Foo (1)". If that is also taken, the
        /// trailing "(1)" matches the regex and becomes "My_Foo (2)". A name that already contains
        /// "My_" anywhere keeps no extra prefix. The loop ends at the first name not in the list,
        /// using case-sensitive matching.
        /// </summary>
        public static string GenerateCopyedTemplateName(TemplateFile templateFile, List<string> templNameList)
        {
            string newName = string.Empty;
            string currName = templateFile.Name;
            ulong num = 1;
            if (currName.Contains("My_"))
            {
                // its a nested copy
                newName = currName;
            }
            else
            {
                newName = "My_" + currName;
            }

            while (templNameList.Contains(newName))
            {
                // to keep a track on the changes
                if (Regex.IsMatch(newName, @"^.*\(\d+\)$"))
                {
                    // it ends with '(' + number + ')'
                    int startIndex = newName.LastIndexOf('(') + 1;
                    int length = newName.LastIndexOf(')') - startIndex;
                    // The digits inside the brackets are parsed as ulong; a number too large for
                    // ulong throws OverflowException.
                    num = ulong.Parse(newName.Substring(startIndex, length));
                    string preStr = newName.Substring(0, newName.LastIndexOf('('));
                    num = num + 1;
                    newName = preStr + '(' + num.ToString() + ')';
                }
                else
                {
                    newName = string.Format("{0} ({1})", newName, num);
                }
            }

            return newName;
        }

        /* Method to generate unique ID each time while copying the existing template */

        // One generator for the process: generators seeded in the same tick give the same uid.
        private static readonly Random UidRandom = new Random();

        /// <summary>
        /// Values run from 100000 to 999998 because Next's upper bound is exclusive, so a uid
        /// always has six digits. Uniqueness is not checked here; Copy2MyTemplate asks the user
        /// when a file with that uid already exists.
        /// </summary>
        public static string GenerateUID()
        {
            int uid = UidRandom.Next(100000, 999999);

            return uid.ToString();
        }

        /// <summary>
        /// Unlike GenerateUID, each call builds a new generator seeded from Environment.TickCount,
        /// so calls within the same tick return the same key. The key is two nine-digit numbers
        /// joined into an 18-digit string.
        /// </summary>
        public static string GenerateKey()
        {
            Random rand = new Random(Environment.TickCount);
            int part1 = rand.Next(100000000, 999999999);
            int part2 = rand.Next(100000000, 999999999);

            return part1.ToString() + part2.ToString();
        }

        /// <summary>
        /// Loads the source file, then localizes it using a table looked up by the source uid. Next
        /// it replaces the name and uid, and saves the result as &lt;uid&gt;.xml in My Templates.
        /// If that file exists and the user declines to replace it, nothing is saved but the path
        /// is still returned.
        /// </summary>
        public static string Copy2MyTemplate(string srcTemplatePath, string copyedName)
        {
            XmlDocument xmlDoc = TemplateCollectionManager.LoadTemplate(srcTemplatePath);

            //the uid attribute changed
            string uid = GenerateUID();

            using (LocalizationBal localBal = new LocalizationBal())
            {
                // Read before TemplateContentByCopy gets the new uid, so the table lookup uses the
                // source template's uid.
                string uid_origin = CommonHelper.GetXmlNodeAttr(xmlDoc.SelectSingleNode("sequence"), "uid");
                string databaseTableName = localBal.GetDatabaseTableName(uid_origin);
                localBal.LocalizeTemplateXmlDocument(xmlDoc, databaseTableName);
            }

            xmlDoc = TemplateCollectionManager.TemplateContentByCopy(xmlDoc, copyedName, uid);
            // The default suffix is xml
            var suffix = ".xml";

            string newTemplateFileName = uid + suffix;
            string newTemplateFilePath = Path.Combine(myTemplatePath, newTemplateFileName);

            if (File.Exists(newTemplateFilePath))
            {
                DialogResult result = MessageBox.Show("The file already exists. Do you want to replace it?", CAction.StrWarning,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                if (DialogResult.Yes == result)
                {
                    xmlDoc.Save(newTemplateFilePath);
                }
            }
            else
            {
                xmlDoc.Save(newTemplateFilePath);
            }

            return newTemplateFilePath;
        }

        // C:/ProgramData/
        public static string GetPublicTemplateRootPath()
        {
            // Every template folder and the config file below derive from this root.
            return Path.Combine(CommonHelper.GetProgramDataPath(), @"Renvivan\Renvivan OS Optimization Tool");
        }

        // C:/ProgramData/Renvivan/Renvivan OS Optimization Tool/Renvivan Templates
        public static string GetRenvivanTemplatePath()
        {
            return Path.Combine(GetPublicTemplateRootPath(), @"Renvivan Templates");
        }

        // C:/ProgramData/Renvivan/Renvivan OS Optimization Tool/My Templates
        public static string GetMyTemplatesPath()
        {
            return Path.Combine(GetPublicTemplateRootPath(), @"My Templates");
        }

        /// <summary>
        /// Holds one repository address per line, in the order that
        /// PublicTemplateManager.UpdateConfigFile writes.
        /// </summary>
        public static string GetConfigFilePath()
        {
            return Path.Combine(GetPublicTemplateRootPath(), @"config.txt");
        }
    }
}
