/*
 * Finds, lists and loads XML templates from three kinds of places: templates embedded as assembly
 * resources, files in the Renvivan template folder, and files in the My Templates folder and the
 * process's current directory. A repository folder stored in the user settings is normalized by
 * the static constructor and again whenever AppTemplateFolder is set, and LoadTemplate resolves
 * bare names against it. The listing methods wrap each template in a TemplateFile whose Path is
 * either a file path or an embedded name ending in the built-in postfix. LoadTemplate accepts both
 * forms, so a listed Path can be passed back to load its document. Other helpers copy a template
 * under a new identity and rewrite one step's data node inside a loaded document.
 */
using RalmeTec.Common;
using RalmeTec.LocalTemplate;
using RalmeTec.Properties;
using OSOT.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using _Logger;

namespace RalmeTec.DataAccess
{

    /// <summary>
    /// This class is used to manage template locations across the tool. 
    /// </summary>
    public class TemplateCollectionManager
    {
        #region Definitions
        /// <summary>
        /// Default path where the templates are stored.
        /// </summary>
        public static string DEFAULT_REPOSITORY_PATH;
        /// <summary>
        /// Marks embedded template names; LoadTemplate and GetBuiltInTemplateOriginalName recognize
        /// and strip exactly this text, so changing it changes every listed embedded Path.
        /// </summary>
        public static string RENVIVAN_TEMPLATE_NAME_POSTFIX = " (built-in)";
        /// <summary>
        /// Joined to the template name to form NameWithPreFix for Renvivan entries; the strings
        /// returned by GetDefaultTemplateByOsDetails must start with this same text to match.
        /// </summary>
        static string RENVIVAN_TEMPLATE_NAME_PREFIX = "Renvivan\\";
        /// <summary>
        /// Joined to the template name to form NameWithPreFix for every entry GetTemplates
        /// produces.
        /// </summary>
        static string MYTEMPLATES_TEMPLATE_PREFIX = "MyTemplates\\";
        /// <summary>
        /// Embedded template that LoadTemplate loads when it receives null; a resource whose name
        /// ends in .Templates.Windows 7.xml must exist, or LoadEmbeddedTemplate throws.
        /// </summary>
        public const String MASTER_TEMPLATE = "Windows 7";
        #endregion

        #region Static Constructor
        static TemplateCollectionManager()
        {
            // Assigned before the settings are read, so FixReposPath can fall back to it.
            DEFAULT_REPOSITORY_PATH = AppDomain.CurrentDomain.BaseDirectory;

            // When the stored setting is empty, _templateFolderPath stays null and
            // AppTemplateFolder returns null until the setter runs.
            if (Settings.Default.template_repos != string.Empty)
            {
                _templateFolderPath = Settings.Default.template_repos.Trim();
                FixReposPath();
            }
        }
        #endregion
        #region Accessors
        /// <summary>
        /// Repository folder used by GetTemplateFilePath; after FixReposPath it is either
        /// DEFAULT_REPOSITORY_PATH or a trimmed path ending in a backslash.
        /// </summary>
        static string _templateFolderPath;
        public static String AppTemplateFolder
        {
            get
            {
                return _templateFolderPath;
            }
            set
            {
                // value must not be null, because Trim is called on it before any check.
                value = value.Trim();
                // The comparison is against the normalized stored path, so setting D:\T while
                // D:\T\ is stored does not match and still runs the steps below.
                if (value.Equals(_templateFolderPath))
                    return;
                _templateFolderPath = value;
                // An empty value falls back to the saved setting; if that is empty too,
                // FixReposPath picks DEFAULT_REPOSITORY_PATH.
                if (_templateFolderPath.Length == 0)
                    _templateFolderPath = Settings.Default.template_repos.Trim();
                FixReposPath();
                // The trimmed value as given is saved, not the normalized field: setting D:\T
                // stores D:\T in the settings while the field holds D:\T\.
                Settings.Default.template_repos = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Normalizes _templateFolderPath so GetTemplateFilePath can append a file name directly;
        /// the field must not be null when this is called.
        /// </summary>
        static void FixReposPath()
        {
            _templateFolderPath = _templateFolderPath.Trim();

            if (_templateFolderPath.Length == 0)
            {
                // An empty path means the application base folder.
                _templateFolderPath = DEFAULT_REPOSITORY_PATH;
                return;
            }

            // The default folder is left as it is; any other folder gets a trailing backslash, so
            // C:\Repo becomes C:\Repo\ and C:\Repo\ is unchanged.
            if (!_templateFolderPath.EndsWith(@"\") && !_templateFolderPath.Equals(DEFAULT_REPOSITORY_PATH)) //if a custom one
            {
                _templateFolderPath = _templateFolderPath + @"\";
            }
        }

        #endregion

        #region Template Collation Methods

        /// <summary>
        /// This method provides the names of embedded templates.
        /// Embedded templates are the templates embedded in the application, "Windows 7", "Windows 8", etc.
        /// </summary>
        /// <returns>An array of names of embedded templates</returns>
        public static string[] GetEmbeddedTemplateNames()
        {
            // Copies the cached list into a new array, so callers can change the result without
            // touching _embeddedTemplateNames.
            List<string> templateNameList = new List<string>();
            templateNameList.AddRange(LoadEmbeddedTemplateNames());
            return templateNameList.ToArray();
        }
        /// <summary>
        /// Filled on the first call to LoadEmbeddedTemplateNames and reused afterwards, since a
        /// loaded assembly's resource list does not change.
        /// </summary>
        static List<string> _embeddedTemplateNames;
        private static List<string> LoadEmbeddedTemplateNames()
        {
            if (_embeddedTemplateNames == null)
            {
                Assembly currentAssembly = Assembly.GetExecutingAssembly();
                string[] resourceNameList = currentAssembly.GetManifestResourceNames();
                // Keeps the simple assembly name, the text before the first comma of the full
                // name, and adds .Templates., the prefix every template resource name starts with.
                string templatesFolderPath = currentAssembly.FullName.Split(',')[0] + ".Templates.";

                _embeddedTemplateNames = new List<string>();

                foreach (string resourceName in resourceNameList)
                {
                    // Resources under a CommonOptions folder are not templates and are skipped,
                    // even when they also start with the templates prefix.
                    if (resourceName.Contains(".CommonOptions."))
                        continue;

                    if (resourceName.StartsWith(templatesFolderPath) && resourceName.EndsWith(".xml"))
                    {
                        // Strips the prefix and the .xml suffix: Foo.Templates.Windows 8.xml gives
                        // Windows 8, which the next line turns into Windows 8 (built-in).
                        string templateName = resourceName.Substring(templatesFolderPath.Length, resourceName.Length - templatesFolderPath.Length - ".xml".Length);
                        templateName = templateName + RENVIVAN_TEMPLATE_NAME_POSTFIX;
                        _embeddedTemplateNames.Add(templateName);
                    }
                }

                // Sorted with the default string comparison, which sets the order in which
                // GetRenvivanTemplate appends embedded entries.
                _embeddedTemplateNames.Sort();
            }
            return _embeddedTemplateNames;
        }


        /// <summary>
        /// This method provides the list of templates both in the template repository, Omissa built in and My Templates (current execution folder)
        /// </summary>
        /// <returns>List of template files</returns>
        public static List<TemplateFile> GetAllTemplateFiles()
        {
            // Renvivan entries come first, then My Templates entries; both calls write
            // newTemplateDirectory, and the directory objects they build are not returned.
            List<TemplateFile> allTemplates = new List<TemplateFile>();
            List<TemplateFile> templateFileCollection, myTemplateFileCollection;
            TemplateDirectory newTemplateDirectory;

            templateFileCollection = GetRenvivanTemplate(out newTemplateDirectory);
            myTemplateFileCollection = GetMyTemplatesTemplate(out newTemplateDirectory);
            allTemplates.AddRange(templateFileCollection);
            allTemplates.AddRange(myTemplateFileCollection);

            return allTemplates;
        }

        /// <summary>
        /// This method provides the list of bulit-in Omissa templates, both inbuilt and in the Template Repository
        /// This method return the list of template files available.
        /// Finally the return value is a list of TemplateFile.
        /// </summary>
        /// <returns>List of template files</returns>
        public static List<TemplateFile> GetRenvivanTemplate(out TemplateDirectory templateDirectory)
        {
            // A new directory object is built on every call; each TemplateFile points back to it
            // through ParentNode and is also added to its TemplateFiles.
            templateDirectory = new TemplateDirectory();
            templateDirectory.Type = TemplateType.Renvivan;
            templateDirectory.Name = "Renvivan Templates (Read Only)";
            List<TemplateFile> templateFileList = new List<TemplateFile>();
            // A copy: the names a template file replaces are removed from it, not from the cache.
            List<string> embeddedTemplateNames = new List<string>(GetEmbeddedTemplateNames());

            // Files in this folder take precedence over embedded templates that carry the same
            // name.
            DirectoryInfo directoryInfo = new DirectoryInfo(LocalTemplateManager.GetRenvivanTemplatePath());
            // Other code that locks LocalTemplateManager.fileLock cannot run while this loop reads
            // and parses the folder.
            lock (LocalTemplateManager.fileLock)
            {
                foreach (FileInfo file in directoryInfo.GetFiles())
                {
                    // The extension test is case-sensitive, so a file ending in .XML is not
                    // listed.
                    if (file.Extension.Equals(".xml"))
                    {

                        try
                        {
                            XmlDocument xmlDoc = new XmlDocument();
                            xmlDoc.Load(file.FullName);
                            var templateInfo = LocalTemplateManager.GetTemplateInfoFromXML(xmlDoc);

                            string toolName = templateInfo.Name;
                            // The match uses the name inside the XML, not the file name: a file
                            // whose template is named Windows 7 removes Windows 7 (built-in) from
                            // the embedded entries added below.
                            embeddedTemplateNames.RemoveAll(item => toolName.Equals(GetBuiltInTemplateOriginalName(item)));

                            TemplateFile templateFile = new TemplateFile();
                            templateFile.Name = toolName;
                            templateFile.Path = file.FullName;
                            templateFile.NameWithPreFix = RENVIVAN_TEMPLATE_NAME_PREFIX + toolName;
                            templateFile.ParentNode = templateDirectory;
                            templateFile.TemplateInfo = templateInfo;
                            templateDirectory.TemplateFiles.Add(templateFile);
                            templateFileList.Add(templateFile);
                        }
                        catch (Exception ex)
                        {
                            // A file that fails to load or parse is logged at debug level and left
                            // out, and it replaces no embedded template; the scan continues with
                            // the next file.
                            Logger.Write(_Logger.LogLevel.Debug, file.FullName + " " + ex.Message);
                            continue;
                        }
                    }
                }
            }

            // Only embedded templates not replaced by a file reach this loop. Each one is loaded
            // from resources to read its info, and its Path keeps the postfix so LoadTemplate
            // routes it back to the embedded resource.
            foreach (string embeddedTemplateName in embeddedTemplateNames)
            {
                string templateName = GetBuiltInTemplateOriginalName(embeddedTemplateName);
                var templateInfo = LocalTemplateManager.GetTemplateInfoFromXML(LoadTemplate(embeddedTemplateName));
                TemplateFile templateFile = new TemplateFile();
                templateFile.Name = templateName;
                templateFile.Path = embeddedTemplateName;
                lock (LocalTemplateManager.fileLock)
                {
                    templateFile.NameWithPreFix = RENVIVAN_TEMPLATE_NAME_PREFIX + templateName;
                }
                templateFile.ParentNode = templateDirectory;
                templateFile.TemplateInfo = templateInfo;
                templateDirectory.TemplateFiles.Add(templateFile);
                templateFileList.Add(templateFile);
            }
            // File entries come first, in the order GetFiles returned them, followed by the
            // remaining embedded ones in sorted order.
            return templateFileList;
        }

        public static List<TemplateFile> GetMyTemplatesTemplate(out TemplateDirectory templateDirectory)
        {
            templateDirectory = new TemplateDirectory();
            templateDirectory.Type = TemplateType.MyTemplates;
            templateDirectory.Name = "My Templates";

            // Both calls add to the same directory object, so its TemplateFiles lists
            // current-directory templates before My Templates ones, while the returned list puts
            // My Templates entries first.
            List<TemplateFile> templatesFromCurrentDirectory = GetTemplates(Environment.CurrentDirectory, ref templateDirectory);
            List<TemplateFile> templateFileList = GetTemplates(LocalTemplateManager.GetMyTemplatesPath(), ref templateDirectory);
            templateFileList.AddRange(templatesFromCurrentDirectory);

            return templateFileList;


        }

        /// <summary>
        /// Lists every .xml file directly in the folder whose parsed template has a non-empty name;
        /// subfolders are not searched. The try covers only each file's parsing, so an exception
        /// from GetFiles reaches the caller.
        /// </summary>
        private static List<TemplateFile> GetTemplates(string templateDirectoryPath, ref TemplateDirectory templateDirectory)
        {
            List<TemplateFile> templateFileList = new List<TemplateFile>();

            DirectoryInfo directoryInfo = new DirectoryInfo(templateDirectoryPath);
            foreach (FileInfo file in directoryInfo.GetFiles())
            {
                if (file.Extension.Equals(".xml"))
                {
                    try
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.Load(file.FullName);
                        var templateInfo = LocalTemplateManager.GetTemplateInfoFromXML(xmlDoc);

                        //if name is empty then skip the template file
                        if (String.IsNullOrEmpty(templateInfo.Name))
                        {
                            continue;
                        }

                        TemplateFile templateFile = new TemplateFile();
                        templateFile.Name = templateInfo.Name;
                        templateFile.Path = file.FullName;
                        templateFile.ParentNode = templateDirectory;
                        templateFile.TemplateInfo = templateInfo;
                        templateDirectory.TemplateFiles.Add(templateFile);
                        // Name is already set at this point, so the prefix is joined to the
                        // template's own name: a template named Foo gets MyTemplates\Foo.
                        templateFile.NameWithPreFix = MYTEMPLATES_TEMPLATE_PREFIX + templateFile.Name;
                        templateFileList.Add(templateFile);
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(_Logger.LogLevel.Debug, file.FullName + " " + ex.Message);
                        continue;
                    }
                }
            }
            return templateFileList;
        }


        /// <summary>
        /// Relies on FixReposPath leaving a trailing backslash on a custom folder: C:\Repo\ and Foo
        /// give C:\Repo\Foo.xml.
        /// </summary>
        private static string GetTemplateFilePath(string templateName)
        {
            return AppTemplateFolder + templateName + ".xml";
        }

        private static string GetDefaultTemplateByOsDetails(OSVERSION version)
        {
            // The returned values are compared with NameWithPreFix in GetDefaultTemplateByOs. Each
            // must equal "Renvivan\\" plus an existing template name exactly. Unknown versions
            // fall back to Windows 7.
            switch (version)
            {
                case OSVERSION.WINDOWS_7:
                    return "Renvivan\\Windows 7";
                case OSVERSION.WINDOWS_8:
                    return "Renvivan\\Windows 8";
                case OSVERSION.WINDOWS_8_1:
                    return "Renvivan\\Windows 8.1";
                case OSVERSION.WINDOWS_SERVER_2008:
                case OSVERSION.WINDOWS_SERVER_2008_R2:
                case OSVERSION.WINDOWS_SERVER_2012:
                case OSVERSION.WINDOWS_SERVER_2012_R2:
                    return "Renvivan\\WindowsServer 2008-2012";
                case OSVERSION.WINDOWS_10:
                case OSVERSION.WINDOWS_SERVER_2016:
                case OSVERSION.WINDOWS_SERVER_2019:
                case OSVERSION.WINDOWS_SERVER_2022:
                case OSVERSION.WINDOWS_11:
                    return "Renvivan\\Windows 11 and Server 2022, 2025";
                default:
                    return "Renvivan\\Windows 7";
            }
        }


        /// <summary>
        /// Rescans the Renvivan folder on each call and returns the Path of the first entry whose
        /// NameWithPreFix matches the OS template, or null if none does. That Path is a file path
        /// or a postfixed embedded name, and LoadTemplate accepts both.
        /// </summary>
        public static string GetDefaultTemplateByOs()
        {
            TemplateDirectory ignore;
            var templates = GetRenvivanTemplate(out ignore);
            string osDependantTemplateName = GetDefaultTemplateByOsDetails(CommonHelper.GetCurrentOSVersion());
            return templates.Where(file => file.NameWithPreFix.Equals(osDependantTemplateName)).FirstOrDefault()?.Path;
        }

        #endregion

        /// <summary>
        /// Resolves a template reference by the rules below in order, and the first rule that
        /// matches decides where the document is loaded from.
        /// </summary>
        public static XmlDocument LoadTemplate(string template)
        {
            if (template == null)
            {
                return LoadEmbeddedTemplate(MASTER_TEMPLATE);
            }
            // The postfix is cut off before the resource lookup, so Windows 8 (built-in) loads the
            // embedded resource for Windows 8.
            if (template.EndsWith(RENVIVAN_TEMPLATE_NAME_POSTFIX))
            {
                template = template.Substring(0, template.Length - RENVIVAN_TEMPLATE_NAME_POSTFIX.Length);
                return LoadEmbeddedTemplate(template);
            }
            // Any name ending in .xml, in any letter case, is treated as a full file path;
            // LoadFileTemplate returns null if that file is missing.
            if (template.ToLower().EndsWith(".xml"))
            {
                return LoadFileTemplate(template);
            }
            // A bare name is looked up in the repository folder first, so Foo is tried as
            // C:\Repo\Foo.xml.
            string templateFilePath = GetTemplateFilePath(template);

            if (File.Exists(templateFilePath))
            {
                return LoadFileTemplate(templateFilePath);
            }
            // If no such file exists, the name is tried as an embedded resource, and
            // LoadEmbeddedTemplate throws when that resource is absent too.
            return LoadEmbeddedTemplate(template);
        }


        /// <summary>
        /// This method updates or resets the attributes guid and author, name, version in the template
        /// Generally used when user is saving a Built-in or someone's other work by 'save as'.
        /// This cleansing insures that the template has it's own guid assigned
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        public static XmlDocument TemplateContentByCopy(XmlDocument xmlDoc, string name, string uid)
        {
            // Selecting from the document node finds the root element only when it is named
            // sequence; otherwise, and for a null document, the argument is returned unchanged.
            var sequenceTag = xmlDoc?.SelectSingleNode("sequence");
            if (sequenceTag?.Attributes == null) return xmlDoc;

            // Each of six attributes is overwritten if present or appended if missing: name and
            // uid take the arguments, version becomes 1.0, and author, authorEmail and website
            // become empty. The document passed in is changed in place and also returned.
            if (sequenceTag.Attributes["name"] != null)
            {
                sequenceTag.Attributes["name"].Value = name;
            }
            else
            {
                //Attribute name is not found, so create it and set the value
                XmlAttribute toolnameAttribute = xmlDoc.CreateAttribute("name");
                toolnameAttribute.Value = name;
                sequenceTag.Attributes.Append(toolnameAttribute);
            }

            //reset author name
            if (sequenceTag.Attributes["author"] != null)
            {
                sequenceTag.Attributes["author"].Value = "";
            }
            else
            {
                //Attribute author is not found, so create it and set the value
                XmlAttribute authornameAttribute = xmlDoc.CreateAttribute("author");
                authornameAttribute.Value = "";
                sequenceTag.Attributes.Append(authornameAttribute);
            }

            //reset author email
            if (sequenceTag.Attributes["authorEmail"] != null)
            {
                sequenceTag.Attributes["authorEmail"].Value = "";
            }
            else
            {
                //Attribute authoremail is not found, so create it and set the value
                XmlAttribute authoremailAttribute = xmlDoc.CreateAttribute("authorEmail");
                authoremailAttribute.Value = "";
                sequenceTag.Attributes.Append(authoremailAttribute);
            }

            //reset version
            if (sequenceTag.Attributes["version"] != null)
            {
                sequenceTag.Attributes["version"].Value = "1.0";
            }
            else
            {
                //Attribute version is not found, so create it and set the value
                XmlAttribute versionAttribute = xmlDoc.CreateAttribute("version");
                versionAttribute.Value = "1.0";
                sequenceTag.Attributes.Append(versionAttribute);
            }

            //set new uid
            if (sequenceTag.Attributes["uid"] != null)
            {
                sequenceTag.Attributes["uid"].Value = uid;
            }
            else
            {
                //Attribute uid is not found, so create it and set the value
                XmlAttribute uidAttribute = xmlDoc.CreateAttribute("uid");
                uidAttribute.Value = uid;
                sequenceTag.Attributes.Append(uidAttribute);
            }

            //reset website
            if (sequenceTag.Attributes["website"] != null)
            {
                sequenceTag.Attributes["website"].Value = "";
            }
            else
            {
                //Attribute website is not found, so create it and set the value
                XmlAttribute websiteAttribute = xmlDoc.CreateAttribute("website");
                websiteAttribute.Value = "";
                sequenceTag.Attributes.Append(websiteAttribute);
            }
            return xmlDoc;
        }
        /// <summary>
        /// Builds the resource name from the assembly's simple name, so Windows 7 becomes
        /// Foo.Templates.Windows 7.xml, the same prefix LoadEmbeddedTemplateNames strips.
        /// </summary>
        private static XmlDocument LoadEmbeddedTemplate(string name)
        {
            XmlDocument xmlDoc = new XmlDocument();
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            string fullResourceName = currentAssembly.GetName().Name + ".Templates." + name + ".xml";
            using (System.IO.Stream stream = currentAssembly.GetManifestResourceStream(fullResourceName))
            {
                if (stream == null)
                {
                    // A missing resource throws, unlike LoadFileTemplate, which returns null for a
                    // missing file.
                    throw new Exception("Embedded Resource not found: " + fullResourceName);
                }

                xmlDoc.Load(stream);
            }
            return xmlDoc;
        }
        /// <summary>
        /// Returns null for a missing file after writing a note to the console; XML errors raised
        /// by Load propagate to the caller.
        /// </summary>
        private static XmlDocument LoadFileTemplate(string fileName)
        {
            // Ensure file exists
            if (!File.Exists(fileName))
            {
                Console.WriteLine("File not found: " + fileName);
                return null;
            }

            // Parse File Stream XML

            using (Stream stream = File.OpenRead(fileName))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(stream);
                return xmlDoc;
            }
        }
        /// <summary>
        /// Uses ordinal string comparison, so the result is true only when the stored folder equals
        /// DEFAULT_REPOSITORY_PATH exactly; it is false while AppTemplateFolder is null.
        /// </summary>
        public static bool IsDefaultRepos()
        {
            if (DEFAULT_REPOSITORY_PATH.Equals(AppTemplateFolder))
                return true;
            return false;
        }


        /// <summary>
        /// Expects a name that ends with RENVIVAN_TEMPLATE_NAME_POSTFIX and cuts off exactly that
        /// many characters: Windows 7 (built-in) gives Windows 7.
        /// </summary>
        public static string GetBuiltInTemplateOriginalName(string embeddedTemplateName)
        {
            return embeddedTemplateName.Substring(0, embeddedTemplateName.Length - RENVIVAN_TEMPLATE_NAME_POSTFIX.Length);
        }


        /// <summary>
        /// Method to update the information on a node and save it back to the XmlDocument. 
        /// This node will be located using the step Name attribute
        /// </summary>
        /// <param name="stepName">Node to be located is identified by the Step Name</param>
        /// <param name="dataContent">Node content to be updated</param>
        public static void UpdateDataNodeByStepName(XmlDocument xmlDoc, string stepName, string dataContent)
        {
            // Selects the first data element under action and params of the first step whose name
            // attribute equals stepName, with the name quoted by ToXPathLiteral so quotes inside
            // it cannot break the expression. Only that one node changes; a null document or no
            // match leaves everything untouched.
            var dataNode = xmlDoc?.SelectSingleNode($"//step[@name={ToXPathLiteral(stepName)}]//action//params//data");
            if (dataNode != null)
            {
                dataNode.InnerText = dataContent;
            }
        }

        /// <summary>
        /// XPath 1.0 string literals have no escape character, so the value is wrapped in whichever
        /// quote kind it lacks, and a value holding both kinds is split into pieces joined by
        /// concat.
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            // A null value becomes the empty literal ''.
            value = value ?? string.Empty;
            if (!value.Contains("'"))
                return "'" + value + "'";
            if (!value.Contains("\""))
                return "\"" + value + "\"";
            // Each apostrophe ends the current piece and is inserted as its own double-quoted
            // piece: it's "x" yields concat('it', "'", 's "x"').
            return "concat('" + value.Replace("'", "', \"'\", '") + "')";
        }
    }

}
