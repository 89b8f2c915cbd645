using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using RalmeTec.Common;

namespace OSOT.Common
{
    /// <summary>
    /// Shared captions, well-known paths and the state of the template in use.
    /// Paths are worked out on each read, so they follow %ProgramData% as it is at that time.
    /// </summary>
    public static class CAction
    {
        /// <summary>
        /// A pair of counters; a reference type, so the counts can be raised in place.
        /// </summary>
        public class Pair<T1, T2>
        {
            public T1 First { get; set; }
            public T2 Second { get; set; }

            public Pair()
            {
            }

            public Pair(T1 first, T2 second)
            {
                First = first;
                Second = second;
            }
        }

        public static string StrError = "Error";
        public static string StrWarning = "Warning";
        public static string StrInformation = "Information";
        public static string StrNotFound = "Not found";
        public static string ErrXMLNotLoad = " could not be loaded. ";

        /// <summary>Name of the built-in step document that turns Windows Update back on.</summary>
        public static string EnableWindowsUpdateConfig = "RalmeTec.Tools.EnableWindowsUpdate.xml";

        /// <summary>Base name of the HTML report written by the command line optimization.</summary>
        public static string CliReportName = "OptimizationResult";

        public static string TemplateName { get; set; }
        public static string TemplateNameWithPrefix { get; set; }
        public static string TemplateFullPath { get; set; }

        /// <summary>Passed and failed steps per category of the last analysis, with a "Total" entry.</summary>
        public static Dictionary<string, Pair<int, int>> AnalysisGraphData { get; set; } = new Dictionary<string, Pair<int, int>>();

        private const string ProductFolder = @"Renvivan\Renvivan OS Optimization Tool";

        public static string OsotWorkDir => Path.Combine(CommonHelper.GetProgramDataPath(), ProductFolder);

        public static string ArchiveRootPath => Path.Combine(OsotWorkDir, "Archive");

        /// <summary>Relative to %ProgramData%.</summary>
        public static string DiskCleanupTargetLocation => Path.Combine(ProductFolder, "DiskCleanup");

        /// <summary>Relative to %ProgramData%.</summary>
        public static string DiskCleanupScript => Path.Combine(DiskCleanupTargetLocation, "script.bat");

        /// <summary>Relative to %ProgramData%.</summary>
        public static string DestOfDelFileExtScript => Path.Combine(ProductFolder, "del_file_ext.reg");

        /// <summary>The selection record of the last command line optimization.</summary>
        public static string OptimizedTemplateDataFilePath => Path.Combine(OsotWorkDir, "OptimizedTemplateData.json");

        /// <summary>The steps that put back the Windows Update settings found before they were changed.</summary>
        public static string RecoverWindowsUpdateConfig => Path.Combine(OsotWorkDir, "RecoverWindowsUpdateConfig.xml");

        private static string _osotFileHash;

        /// <summary>
        /// File name of the deployed localization database: the SHA-1 of the copy built into
        /// this program, so a new build's data replaces the old copy.
        /// </summary>
        public static string OsotFileHash
        {
            get
            {
                if (_osotFileHash == null)
                {
                    using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("RalmeTec.l10n.db") ?? Stream.Null)
                    using (var sha1 = SHA1.Create())
                    {
                        _osotFileHash = BitConverter.ToString(sha1.ComputeHash(stream)).Replace("-", "");
                    }
                }
                return _osotFileHash;
            }
        }

        public static string SuggestReportName()
        {
            return Environment.MachineName + "_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss");
        }
    }
}
