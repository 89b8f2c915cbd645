/*
 * Keeps one shared instance that stamps optimization and rollback records into template XML
 * documents, hands the documents to an archiver, and reads the archive back as a time-ordered
 * history list. The Save methods place a machineName element and an optDetails or rollbackDetails
 * element under sequence/globalVarList. Each stamp element carries invariant-format date and time
 * attributes, and globalVarList is created when it is missing. GetHistoryDetails visits each file
 * name the archiver enumerates, turns those elements back into Model.HistoryDetails rows and sorts
 * them by timestamp. ArchiveFolder must be set before saving or reading, because both go through
 * the archiver, and every read clears and refills the same shared list.
 */
using _Logger;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace RalmeTec
{
    class HistoryManager
    {
        /// <summary>
        /// Volatile so that a thread passing the unlocked null check sees a fully constructed
        /// instance once another thread has published it.
        /// </summary>
        private static volatile HistoryManager instance;
        private static object syncRoot = new Object();
        /// <summary>
        /// Created as a FileArchiver in the private constructor; every save and read in this class
        /// goes through it.
        /// </summary>
        private XmlArchiver _archiveObj;
        private string _archiveFolder;
        /// <summary>
        /// One list instance for the object's lifetime, returned by HistoryEntriesList and
        /// GetHistoryDetails and refilled in place on each read.
        /// </summary>
        private List<Model.HistoryDetails> _lstHistoryDetails;

        /// <summary>
        /// Singleton pattern
        /// </summary>
        public static HistoryManager Instance
        {
            get
            {
                // The first check skips the lock once the instance exists, so later calls pay no
                // locking cost.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // Checked again inside the lock because another thread may have created
                        // the instance between the outer check and acquiring the lock.
                        if (instance == null)
                            instance = new HistoryManager();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Gets or sets the archive folder.
        /// </summary>
        /// <value>
        /// The archive folder.
        /// </value>
        public string ArchiveFolder
        {
            get { return _archiveFolder;}
            set
            {
                _archiveFolder = value;
                // The path is forwarded to the archiver, so it has to be set before any save or
                // history read uses it.
                _archiveObj.FolderPath = value;
            }
        }

        /// <summary>
        /// Gets the history entries list.
        /// </summary>
        /// <value>
        /// The history entries list.
        /// </value>
        public List<Model.HistoryDetails> HistoryEntriesList
        {
            // This getter does not refresh the list; it shows whatever the last GetHistoryDetails
            // call left, and callers holding it see it change on the next refresh.
            get { return _lstHistoryDetails; }
        }
        
        /// <summary>
        /// Prevents a default instance of the <see cref="HistoryManager"/> class from being created.
        /// </summary>
        private HistoryManager()
        {
            this._archiveObj = new FileArchiver();
            _lstHistoryDetails = new List<Model.HistoryDetails>();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<Model.HistoryDetails> GetEnumerator()
        {
            // The method is an iterator, so this refresh runs on the first MoveNext rather than
            // when GetEnumerator is called; the public GetEnumerator also lets a foreach loop run
            // directly over the manager.
            this.GetHistoryDetails();

            foreach (var entry in this._lstHistoryDetails)
            {
                yield return entry;
            }
        }

        /// <summary>
        /// Adds the file to archive.
        /// </summary>
        /// <param name="docNode">The document node.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        public bool AddFileToArchive(XmlDocument docNode, string fileName)
        {
            // Returns the archiver's result unchanged; both Save methods end here.
            return this._archiveObj.AddFile(docNode, fileName);
        }

        /// <summary>
        /// Saves the optimize result.
        /// </summary>
        /// <param name="xmlDoc">The XML doc.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        public bool SaveOptimizeResult(XmlDocument xmlDoc, string fileName)
        {
            try
            {
                // The search starts at the document node and matches a sequence at any depth that
                // has a globalVarList anywhere beneath it.
                var globalVarList = xmlDoc.SelectSingleNode(".//sequence//globalVarList");
                if (globalVarList == null)
                {
                    // Without any sequence element there is nowhere to attach the stamp, so the
                    // method returns false and nothing is archived.
                    var seqNode = xmlDoc.SelectSingleNode(".//sequence");
                    if (seqNode == null)
                    {
                        return false;
                    }

                    globalVarList = xmlDoc.CreateElement("globalVarList");
                    if (globalVarList == null)
                    {
                        return false;
                    }

                    var machineNode = xmlDoc.CreateElement("machineName");
                    if (machineNode != null)
                    {
                        machineNode.InnerText = Environment.MachineName;
                        globalVarList.AppendChild(machineNode);
                    }

                    var optNode = xmlDoc.CreateElement("optDetails");
                    var dateAttr = xmlDoc.CreateAttribute("date");
                    // InvariantCulture keeps the '/' literal; under a culture whose date separator
                    // differs, the custom "/" would be replaced, and the first pattern in
                    // GetHistoryDetails would no longer match.
                    dateAttr.Value = DateTime.Now.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);

                    if (optNode.Attributes != null)
                    {
                        optNode.Attributes.Append(dateAttr);

                        var timeAttr = xmlDoc.CreateAttribute("time");
                        // HH is the 24-hour clock, so no AM/PM marker is written or expected when
                        // parsing.
                        timeAttr.Value = DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                        optNode.Attributes.Append(timeAttr);
                    }


                    globalVarList.AppendChild(optNode);

                    // The new list becomes the last child of the first sequence element found.
                    seqNode.AppendChild(globalVarList);
                }
                else
                {
                    // With an existing list, another machineName and optDetails are appended after
                    // the earlier ones, but GetHistoryDetails reads with SelectSingleNode, which
                    // returns the first match in document order, so the earliest stamp is what
                    // history shows.
                    var machineNode = xmlDoc.CreateElement("machineName");
                    machineNode.InnerText = Environment.MachineName;
                    globalVarList.AppendChild(machineNode);

                    var optNode = xmlDoc.CreateElement("optDetails");

                    var dateAttr = xmlDoc.CreateAttribute("date");
                    dateAttr.Value = DateTime.Now.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);

                    if (optNode.Attributes != null)
                    {
                        optNode.Attributes.Append(dateAttr);

                        var timeAttr = xmlDoc.CreateAttribute("time");
                        timeAttr.Value = DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                        optNode.Attributes.Append(timeAttr);
                    }

                    globalVarList.AppendChild(optNode);
                }

                return this.AddFileToArchive(xmlDoc, fileName);
            }
            catch (Exception)
            {
                // Any exception from the XML calls or from the archiver ends up here as a false
                // result instead of propagating.
                return false;
            }
        }

        /// <summary>
        /// Saves the rollback result.
        /// </summary>
        /// <param name="xmlDoc">The XML doc.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        public bool SaveRollbackResult(XmlDocument xmlDoc, string fileName)
        {
            try
            {
                var globalVarList = xmlDoc.SelectSingleNode(".//sequence//globalVarList");
                if (globalVarList == null)
                {
                    var seqNode = xmlDoc.SelectSingleNode(".//sequence");
                    if (seqNode == null)
                    {
                        return false;
                    }

                    globalVarList = xmlDoc.CreateElement("globalVarList");
                    if (globalVarList == null)
                    {
                        return false;
                    }

                    var machineNode = xmlDoc.CreateElement("machineName");

                    if (machineNode != null)
                    {
                        machineNode.InnerText = Environment.MachineName;
                        globalVarList.AppendChild(machineNode);
                    }

                    // The rollback stamp uses the same date and time layout as optDetails, so the
                    // same parsing pattern reads it back.
                    var optNode = xmlDoc.CreateElement("rollbackDetails");
                    if (optNode == null)
                    {
                        return false;
                    }

                    var dateAttr = xmlDoc.CreateAttribute("date");
                    dateAttr.Value = DateTime.Now.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                    optNode.Attributes.Append(dateAttr);

                    var timeAttr = xmlDoc.CreateAttribute("time");
                    timeAttr.Value = DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                    optNode.Attributes.Append(timeAttr);

                    globalVarList.AppendChild(optNode);

                    seqNode.AppendChild(globalVarList);
                }
                else
                {
                    // Only rollbackDetails is appended here; GetHistoryDetails reports the
                    // rollback only if the list already holds a machineName.
                    var optNode = xmlDoc.CreateElement("rollbackDetails");

                    var dateAttr = xmlDoc.CreateAttribute("date");
                    dateAttr.Value = DateTime.Now.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                    optNode.Attributes.Append(dateAttr);

                    var timeAttr = xmlDoc.CreateAttribute("time");
                    timeAttr.Value = DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                    optNode.Attributes.Append(timeAttr);

                    globalVarList.AppendChild(optNode);
                }

                // Archiving happens only after the stamp has been added, so the stored file always
                // includes it.
                return this.AddFileToArchive(xmlDoc, fileName);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the history details.
        /// </summary>
        /// <returns></returns>
        public List<Model.HistoryDetails> GetHistoryDetails()
        {
            // Cleared first so that repeated calls do not pile up duplicate rows.
            _lstHistoryDetails.Clear();

            // Enumerating the archiver yields file names, and each name is then loaded through
            // GetFile.
            foreach (var fileName in this._archiveObj)
            {
                var fileDoc = this._archiveObj.GetFile(fileName);
                if (fileDoc == null)
                    continue;

                // Without a leading ".//", the path is relative to the document node, so it
                // matches only when sequence is the root element.
                var globalVarList = fileDoc.SelectSingleNode("sequence//globalVarList");
                var description = string.Empty;

                if (globalVarList != null)
                {
                    if (globalVarList.ParentNode != null)
                    {
                        // The description comes from the parent element of globalVarList; when
                        // that attribute is absent, the empty string is kept.
                        var descriptionNode = globalVarList.ParentNode.Attributes?["description"];
                        if (descriptionNode != null)
                        {
                            description = descriptionNode.Value;
                        }
                    }

                    // A file without a machineName produces no rows, even when it has optimization
                    // or rollback stamps.
                    var machineNode = globalVarList.SelectSingleNode(".//machineName");
                    if (machineNode != null)
                    {
                        var machineName = machineNode.InnerText;

                        var optNode = globalVarList.SelectSingleNode(".//optDetails");
                        if (optNode?.Attributes != null)
                        {
                            var optDate = optNode.Attributes["date"].Value;
                            var optTime = optNode.Attributes["time"].Value;
                            DateTime dtOpt;
                            try
                            {
                                // This pattern matches what the Save methods write;
                                // InvariantCulture keeps '/' and ':' literal while parsing.
                                dtOpt = DateTime.ParseExact(optDate + " " + optTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    // The fallback accepts a dash-separated date with the same
                                    // time layout.
                                    dtOpt = DateTime.ParseExact(optDate + " " + optTime, "MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                }
                                catch (Exception exception)
                                {
                                    Logger.Write(LogLevel.Debug, exception);
                                    // The continue moves on to the next file, so a file whose
                                    // optimization stamp fails both patterns also contributes no
                                    // rollback row.
                                    continue;
                                }
                            }

                            Model.HistoryDetails hd = new Model.HistoryDetails();
                            {
                                hd.TemplateName = fileName;
                                hd.Description = description;
                                hd.MachineName = machineName;
                                hd.TimeStamp = dtOpt;
                                hd.OperationType = "Optimization";
                                hd.IsTemplateRollback = false;

                                _lstHistoryDetails.Add(hd);
                            }
                        }

                        // The rollback stamp is read whether or not an optimization row was added
                        // for this file.
                        var rollbackNode = globalVarList.SelectSingleNode(".//rollbackDetails");
                        if (rollbackNode != null)
                        {
                            var rollbackDate = rollbackNode.Attributes["date"].Value;
                            var rollbackTime = rollbackNode.Attributes["time"].Value;
                            DateTime dtRollback;
                            try
                            {
                                // Only the slash pattern is tried for rollback stamps; there is no
                                // dash fallback here.
                                dtRollback = DateTime.ParseExact(rollbackDate + " " + rollbackTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                            }
                            catch (Exception exception)
                            {
                                Logger.Write(LogLevel.Debug, exception);
                                // Skips the rest of this file; any optimization row already added
                                // for it stays in the list.
                                continue;
                            }

                            Model.HistoryDetails hd = new Model.HistoryDetails();
                            {
                                hd.TemplateName = fileName;
                                hd.Description = description;
                                hd.MachineName = machineName;
                                hd.TimeStamp = dtRollback;
                                hd.OperationType = "Rollback";
                                hd.IsTemplateRollback = false;

                                // This flags the entry added just before this one when it is
                                // the same file's optimization row.
                                if (_lstHistoryDetails.Count > 0 && _lstHistoryDetails[_lstHistoryDetails.Count - 1].TemplateName == fileName)
                                {
                                    _lstHistoryDetails[_lstHistoryDetails.Count - 1].IsTemplateRollback = true;
                                }

                                _lstHistoryDetails.Add(hd);
                            }
                        }
                    }
                }
            }

            // sort the history entries list based on datetime property in ascending order
            _lstHistoryDetails.Sort((entry1, entry2) => DateTime.Compare(entry1.TimeStamp, entry2.TimeStamp));

            // List.Sort is not stable, so rows with identical timestamps, such as an optimization
            // and rollback written within the same second, may come back in either order;
            // IsTemplateRollback flags were set before sorting and stay with their rows.
            return _lstHistoryDetails;
        }
    }
}
