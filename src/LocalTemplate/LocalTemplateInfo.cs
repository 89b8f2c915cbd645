/*
 * Holds the metadata read from a template's sequence element, plus its raw XML content, change
 * logs and supported OS list. It can be copied shallowly and rendered as CRLF-separated name/value
 * lines.
 */
using RalmeTec.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalmeTec.LocalTemplate
{
    public class LocalTemplateInfo
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Author { get; set; }

        public string ContactInfo { get; set; }

        public string Version { get; set; }

        public string Content { get; set; }

        public string Website { get; set; }

        public string SupportCommonOptions { get; set; }

        private ChangeLog currentVersionChangeLog;
        public ChangeLog CurrentVersionChangeLog
        {
            get
            {
                // Lazily creates an empty ChangeLog, so reading this property never yields null.
                if (currentVersionChangeLog == null)
                {
                    currentVersionChangeLog = new ChangeLog();
                }
                return currentVersionChangeLog;
            }
            set { currentVersionChangeLog = value; }
        }

        public List<ChangeLog> ChangeLogs { get; set; }

        /// <summary>
        /// The public field and the property share one list, which starts empty.
        /// </summary>
        public List<OSInfo> supportedOSList = new List<OSInfo>();

        public List<OSInfo> SupportedOSList
        {
            get { return supportedOSList; }
            set { supportedOSList = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LocalTemplateInfo()
        {
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="t"></param>
        public LocalTemplateInfo(LocalTemplateInfo t)
        {
            // Strings are shared safely because they are immutable. ChangeLogs, supportedOSList
            // and the current ChangeLog object are the same instances as the source's, so later
            // edits to them show in both. Reading t.CurrentVersionChangeLog also creates an empty
            // ChangeLog on the source when it had none.
            this.Id = t.Id;
            this.Name = t.Name;
            this.Description = t.Description;
            this.Author = t.Author;
            this.ContactInfo = t.ContactInfo;
            this.Version = t.Version;
            this.Content = t.Content;
            this.supportedOSList = t.supportedOSList;
            this.Website = t.Website;
            this.CurrentVersionChangeLog = t.CurrentVersionChangeLog;
            this.ChangeLogs = t.ChangeLogs;
            this.SupportCommonOptions = t.SupportCommonOptions;
        }

        public override string ToString()
        {
            // The supported OS names are joined with commas into a single line.
            var supportedOsNames = SupportedOSList.Select(o=>o.OsName);
            string supportedOsStr = string.Join(",", supportedOsNames.ToArray());
            return $"Id={this.Id}\r\nName={this.Name}\r\nDescription={this.Description}\r\nAuthor={this.Author}\r\nContactInfo={this.ContactInfo}\r\nVersion={this.Version}\r\nSupportedOS{supportedOsStr}\r\nWebsite{this.Website}\r\nSupportCommonOptions{this.SupportCommonOptions}\r\n";
        }
    }
}
