/*
 * Keeps a cached list of the file paths in one folder and saves or loads XML documents there. The
 * abstract base refreshes that list whenever the folder changes or the archive is enumerated.
 * `FileArchiver` stores each document as a file, turning certain folder prefixes in the name into
 * a flat file name. It then refreshes the list so that enumeration shows new files.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace RalmeTec
{
    abstract class XmlArchiver
    {
        /// <summary>
        /// The constructors set this directly and skip the `FolderPath` setter, so only assignments
        /// through the property trigger a reload.
        /// </summary>
        protected  string _folderPath;

        protected List<string> _fileList;

        public string FolderPath
        {
            get => _folderPath;
            set
            {
                _folderPath = value;
                LoadFiles();
            }
        }

        public abstract bool AddFile(XmlDocument xmlDoc, string fileName);

        public abstract XmlDocument GetFile(string fileName);

        protected abstract void LoadFiles();

        /// <summary>
        /// Having this public method lets `foreach` run over an archiver. Each enumeration rescans
        /// the folder first, so it reflects the disk at that moment.
        /// </summary>
        public IEnumerator<string> GetEnumerator()
        {
            LoadFiles();
            foreach(string name in _fileList)
            {
                yield return name;
            }
        }
    }

    class FileArchiver : XmlArchiver
    {
        public FileArchiver(string folderPath)
        {
            _fileList = new List<string>();
            _folderPath = folderPath;
            LoadFiles();
        }
        public FileArchiver()
        {
            // `_folderPath` stays null here until `FolderPath` is assigned. Until then `LoadFiles`
            // finds no folder and the list stays empty.
            _fileList = new List<string>();

        }
        protected override void LoadFiles()
        {
            _fileList.Clear();
            if(Directory.Exists(_folderPath))
            {
                // Only top-level files are listed, as full paths. Subfolders are not searched.
                foreach (string name in Directory.GetFiles(_folderPath))
                {
                    _fileList.Add(name);
                }
            }
        }

        public override bool AddFile(XmlDocument xmlDoc, string strFileName)
        {
            try
            {
                // Only the first matching prefix is handled, but every occurrence of it is
                // replaced. For example, "MyTemplates\a.xml" is saved as the file "MyTemplates
                // a.xml" directly in the folder.
                if (strFileName.Contains("Renvivan\\"))
                {
                    strFileName = strFileName.Replace("Renvivan\\", "Renvivan ");
                }
                else if (strFileName.Contains("MyTemplates\\"))
                {
                    strFileName = strFileName.Replace("MyTemplates\\", "MyTemplates ");
                }
                else if (strFileName.Contains("Downloaded\\"))
                {
                    strFileName = strFileName.Replace("Downloaded\\", "Downloaded ");
                }

                if (!Directory.Exists(_folderPath))
                {
                    Directory.CreateDirectory(_folderPath);
                }

                string path = _folderPath;
                if (!_folderPath.EndsWith("\\"))
                {
                    path += "\\";
                }
                path += strFileName;

                // Saving overwrites any file with the same name. The list is then reloaded so the
                // new file appears.
                xmlDoc.Save(path);
                LoadFiles();
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error saving XML result to archive. System Error: " + ex.Message);
                return false;
            }
            return true;
        }

        public override XmlDocument GetFile(string fileName)
        {
            XmlDocument xmlOptResult = new XmlDocument();
            try
            {
                // `fileName` is used as given, so callers normally pass a full path from the
                // enumeration. Any load or parse failure returns null instead of throwing.
                xmlOptResult.Load(fileName);
            }
            catch(System.Exception)
            {
                return null;
            }
            return xmlOptResult;
        }
    }
}
