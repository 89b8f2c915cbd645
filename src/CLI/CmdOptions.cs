/*
 * Turns the console tool's argument array into static settings that the rest of the program reads
 * once Parse has returned. Parse walks the array once with a single index. Each option handler
 * gets that index by reference, consumes its value tokens, and leaves the index on the last token
 * it used, so the loop's own increment lands on the next option. Handlers that write into
 * CommonOptions need it created first by CreateCommonOptionObject. After the walk, Parse rejects
 * repeated or conflicting optimize, generalize and finalize jobs, then calls Validate. A false
 * result tells the caller to stop, and most failures also print a console message.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using RalmeTec.BAL;
using RalmeTec.Common;
using RalmeTec.DataAccess;
using RalmeTec.LocalTemplate;
using RalmeTec.Model;
using Newtonsoft.Json;
using _Logger;

namespace RalmeTec.CLI
{
    /// <summary>
    /// All state is static. A second Parse call in the same process keeps every value from the
    /// first call except the two properties that Parse resets at its start.
    /// </summary>
    public class CmdOptions
    {
        /// <summary>
        /// Set to "default" whenever -optimize or -o is parsed, even if a level word follows.
        /// Otherwise it stays at whatever value it held before.
        /// </summary>
        public static string Level { get; set; }
        public static string Template { get; set; }
        public static bool Verbose { get; set; }
        /// <summary>
        /// Stays null when -optimize has no level word. It is true after all-item and false after
        /// no-item.
        /// </summary>
        public static bool? DefaultSelectAttributeForAllSteps { get; set; }
        /// <summary>
        /// Report path given after -r, with one kind of quote character stripped by ProcessReport.
        /// </summary>
        public static string ReportFile { get; set; }
        /// <summary>
        /// Set only by the bare restoreOptimizeAfterReboot word, which also sets LaunchGui.
        /// </summary>
        public static bool RestoreOptimizeAfterReboot { get; set; }
        /// <summary>
        /// When true, Validate accepts the arguments without checking the optimize level or report
        /// file.
        /// </summary>
        public static bool LaunchGui { get; set; }
        /// <summary>
        /// Path of an existing .xml file given after -generalize. It stays unchanged when no path
        /// follows the option.
        /// </summary>
        public static string SysprepPath { get; set; }
        /// <summary>
        /// Decoded path of an existing, non-empty .json file. A leading .\ is resolved against the
        /// executable's folder.
        /// </summary>
        public static string OptimizationSelectionFilePath { get; set; }
        /// <summary>
        /// Percent-decoded text that follows -mdtg.
        /// </summary>
        public static string AnswerFileContent { get; set; }
        /// <summary>
        /// Created by the first settings option that needs it. It stays null if no such option is
        /// given.
        /// </summary>
        public static ViewModel.AnalyzeViewModel.CommonOptionsModel CommonOptions { get; set; }
        /// <summary>
        /// Current Finalize operation configuration in command line.
        /// </summary>
        public static FinalizeModel FinalizeConfig { get; set; }

        /// <summary>
        /// Set by "-mdtg &lt;cfg&gt; -DisableAntivirus", or during -generalize when the windefend
        /// service is stopped or stopping.
        /// </summary>
        public static bool DisableAntivirusInFirstLogon { get; set; }

        /// <summary>
        /// Full path given after -Rollback, or the newest archived XML file when no path is given.
        /// </summary>
        public static string RollbackXmlPath { get; set; }

        /// <summary>
        /// Returns true only if every token was recognized, every handler succeeded, no job count
        /// breaks the rules, and Validate passes. Handlers move i forward by reference, so each
        /// loop pass starts on an option token.
        /// </summary>
        public static bool Parse(string[] args)
        {
            // These counters exist only for the jobs that may appear at most once and, for
            // generalize and finalize, not together.
            int numberOfOptimizeJob = 0;
            int numberOfFinalizeJob = 0;
            int numberOfGeneralizeJob = 0;

            // Only these two properties are reset here; every other static property keeps its
            // earlier value.
            DefaultSelectAttributeForAllSteps = null;
            RollbackXmlPath = null;
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                // A bare word with no dash, matched without regard to case.
                if (arg.Equals("restoreOptimizeAfterReboot", StringComparison.InvariantCultureIgnoreCase))
                {
                    RestoreOptimizeAfterReboot = true;
                    LaunchGui = true;
                }
                else if (arg.Equals("-o") || arg.Equals("-optimize", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Writing the long form back into args lets Validate find "-optimize" by exact
                    // match, whether the user typed -o or some other casing.
                    args[i] = "-optimize";
                    // Here i is not advanced first. ProcessOptimizationLevel looks at args[i + 1]
                    // and only moves i when it consumes a level word.
                    if (!ProcessOptimizationLevel(args, ref i))
                    {
                        return false;
                    }
                    numberOfOptimizeJob++;
                }
                else if (arg.Equals("-t"))
                {
                    // Most handlers expect i to point at their first value token, so the index is
                    // advanced before the call.
                    ++i;
                    if (!ProcessTemplate(args, ref i))
                    {
                        return false;
                    }
                }
                else if (arg.Equals("-v"))
                {
                    Verbose = true;
                }
                else if (arg.Equals("-r"))
                {
                    i++;
                    if (!ProcessReport(args, ref i))
                    {
                        return false;
                    }
                }
                else if (arg.Equals("-h"))
                {
                    // Help prints and then returns false, so the caller runs no job even when
                    // other valid options were given.
                    ShowUsage();
                    return false;
                }
                else if (arg.Equals("-SyncHkcuToHku", StringComparison.InvariantCultureIgnoreCase))
                {
                    // No CreateCommonOptionObject call is needed here, because this handler writes
                    // a static property on the model type.
                    i++;
                    if (!ProcessSyncHkcuToHku(args, ref i))
                    {
                        Console.WriteLine("Arguments for Sync Hku With Hkcu are not right.");
                        return false;
                    }
                }
                else if (arg.Equals("-VisualEffect", StringComparison.InvariantCultureIgnoreCase))
                {
                    // CommonOptions must exist before the handler runs, because the handler writes
                    // straight into its members without a null check.
                    CreateCommonOptionObject();

                    i++;
                    if (!ProcessVisualEffect(args, ref i))
                    {
                        Console.WriteLine("Arguments for Visual Effect are not right.");
                        return false;
                    }
                }
                else if (arg.Equals("-Notification", StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateCommonOptionObject();

                    i++;
                    if (!ProcessNotification(args, ref i))
                    {
                        Console.WriteLine("Arguments for Notification are not right.");
                        return false;
                    }
                }
                else if (arg.Equals("-WindowsUpdate", StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateCommonOptionObject();

                    i++;
                    if (!ProcessWindowsUpdate(args, ref i))
                    {
                        Console.WriteLine("Arguments for WindowsUpdate are not right.");
                        return false;
                    }
                }
                else if (arg.Equals("-OfficeUpdate", StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateCommonOptionObject();

                    i++;
                    if (!ProcessOfficeUpdate(args, ref i))
                    {
                        Console.WriteLine("Arguments for Office Update are not right.");
                        return false;
                    }
                }
                else if (arg.Equals("-Firewall", StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateCommonOptionObject();

                    i++;
                    // The third argument is looked up as a property name on
                    // CommonOptions.Security, so it must match that property's exact spelling, for
                    // example "Hvci" for -HVCI.
                    if (!ProcessSecuritySetting(args, ref i, "Firewall"))
                    {
                        Console.WriteLine("Arguments for Firewall are not right.");
                        return false;
                    }
                }
                else if (arg.Equals("-Antivirus", StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateCommonOptionObject();

                    i++;
                    if (!ProcessSecuritySetting(args, ref i, "Antivirus"))
                    {
                        Console.WriteLine("Arguments for Antivirus are not right.");
                        return false;
                    }
                }
                else if (arg.Equals("-SecurityCenter", StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateCommonOptionObject();

                    i++;
                    if (!ProcessSecuritySetting(args, ref i, "SecurityCenter"))
                    {
                        Console.WriteLine("Arguments for SecurityCenter are not right.");
                        return false;
                    }
                }
                else if (arg.Equals("-Smartscreen", StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateCommonOptionObject();

                    i++;
                    if (!ProcessSecuritySetting(args, ref i, "Smartscreen"))
                    {
                        Console.WriteLine("Arguments for Smartscreen are not right.");
                        return false;
                    }
                }
                else if (arg.Equals("-HVCI", StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateCommonOptionObject();

                    i++;
                    if (!ProcessSecuritySetting(args, ref i, "Hvci"))
                    {
                        Console.WriteLine("Arguments for HVCI are not right.");
                        return false;
                    }
                }
                else if (arg.Equals("-OneDrive", StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateCommonOptionObject();

                    i++;
                    if (!ProcessSecuritySetting(args, ref i, "OneDrive"))
                    {
                        Console.WriteLine("Arguments for OneDrive are not right.");
                        return false;
                    }
                }
                else if (arg.Equals("-DeviceEncryption", StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateCommonOptionObject();

                    i++;
                    if (!ProcessSecuritySetting(args, ref i, "DeviceEncryption"))
                    {
                        Console.WriteLine("Arguments for DeviceEncryption are not right.");
                        return false;
                    }
                }
                else if (arg.Equals("-Bitlocker", StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateCommonOptionObject();

                    i++;
                    if (!ProcessSecuritySetting(args, ref i, "Bitlocker"))
                    {
                        Console.WriteLine("Arguments for Bitlocker are not right.");
                        return false;
                    }
                }
                else if (arg.Equals("-WindowsSearch", StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateCommonOptionObject();

                    i++;
                    if (!ProcessWindowsSearch(args, ref i))
                    {
                        Console.WriteLine("Arguments for Windows Search are not right.");
                        return false;
                    }
                }
                else if (arg.Equals("-StoreApp", StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateCommonOptionObject();

                    i++;
                    if (!ProcessStoreApp(args, ref i))
                    {
                        Console.WriteLine("Arguments for StoreApp are not right.");
                        return false;
                    }
                }
                else if (arg.Equals("-Background", StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateCommonOptionObject();

                    i++;
                    if (!ProcessBackground(args, ref i))
                    {
                        Console.WriteLine("Arguments for Background are not right.");
                        return false;
                    }
                }
                else if (arg.Equals("-Rollback", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Normalized like -optimize. The handler may leave i on the path or step it
                    // back when no path follows.
                    args[i] = "-rollback";
                    ++i;
                    if (!ProcessRollback(args, ref i))
                    {
                        Console.WriteLine("Arguments for Rollback are not right.");
                        return false;
                    }
                }
                else if (arg.Equals("-g") || arg.Equals("-generalize", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The path after -generalize is optional. ProcessGeneralize steps i back when
                    // the next token is an option.
                    args[i] = "-generalize";
                    i++;
                    if (!ProcessGeneralize(args, ref i))
                    {
                        return false;
                    }
                    numberOfGeneralizeJob++;
                }
                else if (arg.Equals("-prechecks"))
                {
                    // Prechecks run at once, during parsing. A failure ends the process with exit
                    // code 1, and success goes on to the next argument.
                    Console.WriteLine("Starting Generalize Prechecks");
                    _Logger.Logger.SetExecutionContext("Generalize");
                    string precheckResult;
                    if (!new GeneralizeBal().GetGeneralizePrecheckResult(out precheckResult))
                    {
                        _Logger.Logger.Write("Generalize Prechecks failed: " + precheckResult);
                        Console.WriteLine("Generalize Prechecks failed: " + precheckResult);
                        Environment.Exit(1);
                    }
                    _Logger.Logger.Write("Generalize Prechecks succeeded");
                    Console.WriteLine("Generalize Prechecks succeeded");
                }
                else if (arg.Equals("-mdtg"))
                {
                    ++i;
                    // GetAnswerFileSetting post-increments i, so the token after the configuration
                    // text is skipped by the loop's increment and never parsed as an option.
                    if (!GetAnswerFileSetting(args, ref i))
                    {
                        return false;
                    }
                }

                else if (arg.Equals("-ApplyOptimization", StringComparison.InvariantCultureIgnoreCase))
                {
                    i++;
                    if (!ProcessApplyOptimization(args, ref i))
                    {
                        return false;
                    }
                }
                else if (arg.Equals("-f") || arg.Equals("-finalize", StringComparison.InvariantCultureIgnoreCase))
                {
                    args[i] = "-finalize";
                    // A fresh FinalizeModel is made each time the option appears. A second
                    // -finalize replaces the first and is then rejected by the finalize counter.
                    FinalizeConfig = new FinalizeModel();
                    i++;
                    if (!ProcessFinalize(args, ref i))
                    {
                        Console.WriteLine("Arguments for Finalize are not right.");
                        return false;
                    }
                    numberOfFinalizeJob++;
                }
                else if (arg.Equals("-reboot", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Together with the loop's increment, this skips the token after -reboot
                    // without checking it. For "-reboot 5 -v", i moves from -reboot past 5 and on
                    // to -v.
                    i++;
                    continue;
                }
                else if (arg.Equals("-shutdown", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Same skipping as -reboot: the next token is passed over and not validated.
                    i++;
                    continue;
                }
                // End of parse launch arguments.
                else
                {
                    // Any unknown token lands here, including value words that a handler left
                    // unconsumed.
                    Console.WriteLine("Invalid arguments. Please use -h to get more help info.");
                    return false;
                }
            }
            // Checked after the whole walk, so the order in which -generalize and -finalize appear
            // makes no difference.
            if ((numberOfGeneralizeJob >= 1) && (numberOfFinalizeJob >= 1))
            {
                Console.WriteLine("Generalize and Finalize are not allowed to run at the same time. Rebooting is required after generalize.");
                return false;
            }
            if (numberOfOptimizeJob > 1)
            {
                Console.WriteLine("Invalid arguments.  Multiple Optimize configuration is not allowed.");
                return false;
            }
            if (numberOfGeneralizeJob > 1)
            {
                Console.WriteLine("Invalid arguments.  Multiple Generalize configuration is not allowed.");
                return false;
            }
            if (numberOfFinalizeJob > 1)
            {
                Console.WriteLine("Invalid arguments.  Multiple Finalize configuration is not allowed.");
                return false;
            }
            // Validate gets the args array with the normalized option names written back into it.
            return Validate(args);
        }

        /// <summary>
        /// Expects i on the percent-encoded configuration and leaves i one past it.
        /// -DisableAntivirus is honored only as the third of exactly three arguments, as in "-mdtg
        /// &lt;cfg&gt; -DisableAntivirus".
        /// </summary>
        private static bool GetAnswerFileSetting(string[] args, ref int i)
        {
            if (i >= args.Length)
            {
                return false;
            }
            _Logger.Logger.Write("Escaped generalize cfg: " + args[1]);
            // Uri.UnescapeDataString turns %XX sequences back into characters, for example %20
            // into a space.
            AnswerFileContent = Uri.UnescapeDataString(args[i++]);
            _Logger.Logger.Write("Unescaped generalize cfg: " + AnswerFileContent);

            if (args.Length == 3 && args[2].Equals("-DisableAntivirus", StringComparison.OrdinalIgnoreCase))
            {
                DisableAntivirusInFirstLogon = true;
            }

            return true;
        }

        /// <summary>
        /// Creates the options object once. Later calls keep the existing object, so settings from
        /// several options build up in one model.
        /// </summary>
        private static void CreateCommonOptionObject()
        {
            if (CommonOptions == null)
            {
                CommonOptions = new ViewModel.AnalyzeViewModel.CommonOptionsModel();
            }
        }

        /// <summary>
        /// Reads value words until the next dash token or the end of args. It allows at most one of
        /// Balanced, Performance or Quality and at most one hardware-acceleration word. For
        /// "-VisualEffect Balanced DisableHardwareAcceleration -v", both words are applied, i steps
        /// back to DisableHardwareAcceleration, and the loop increment lands on -v.
        /// </summary>
        private static bool ProcessVisualEffect(string[] args, ref int i)
        {
            if (i >= args.Length)
            {
                return false;
            }

            string visualEffect = args[i].Trim();
            if (visualEffect.StartsWith("-"))
            {
                return false;
            }

            // Separate counters let one quality word and one acceleration word be combined, while
            // a repeat of either kind is rejected, even the same word twice.
            int countVisualeffect = 0;
            int countHardwareAcceleration = 0;
            while(!visualEffect.StartsWith("-"))
            {
                if (visualEffect.Equals("Balanced", StringComparison.InvariantCultureIgnoreCase))
                {
                    CommonOptions.VisualEffect.Balanced = true;
                    CommonOptions.VisualEffect.BestPerformance = false;
                    CommonOptions.VisualEffect.BestQuality = false;
                    countVisualeffect++;
                }
                else if (visualEffect.Equals("Performance", StringComparison.InvariantCultureIgnoreCase))
                {
                    CommonOptions.VisualEffect.Balanced = false;
                    CommonOptions.VisualEffect.BestPerformance = true;
                    CommonOptions.VisualEffect.BestQuality = false;
                    countVisualeffect++;
                }
                else if (visualEffect.Equals("Quality", StringComparison.InvariantCultureIgnoreCase))
                {
                    CommonOptions.VisualEffect.Balanced = false;
                    CommonOptions.VisualEffect.BestPerformance = false;
                    CommonOptions.VisualEffect.BestQuality = true;
                    countVisualeffect++;
                }
                else if (visualEffect.Equals("EnableHardwareAcceleration", StringComparison.InvariantCultureIgnoreCase))
                {
                    CommonOptions.VisualEffect.DisableHardwareAcceleration = false;
                    countHardwareAcceleration++;
                }
                else if (visualEffect.Equals("DisableHardwareAcceleration", StringComparison.InvariantCultureIgnoreCase))
                {
                    CommonOptions.VisualEffect.DisableHardwareAcceleration = true;
                    countHardwareAcceleration++;
                }
                else
                {
                    return false;
                }
                if (countVisualeffect > 1)
                {
                    return false;
                }
                if (countHardwareAcceleration > 1)
                {
                    return false;
                }
                // If the values run out, i is left equal to args.Length and the outer loop ends
                // after its increment.
                ++i;
                if (i >= args.Length)
                {
                    break;
                }
                visualEffect = args[i].Trim();
            }

            // When the loop stopped on an option, i steps back one so the outer loop's increment
            // reaches that option instead of skipping it.
            if (visualEffect.StartsWith("-"))
            {
                --i;
            }

            return true;
        }

        /// <summary>
        /// Takes exactly one value word and leaves i on it. Any further word falls through to the
        /// invalid-argument branch in Parse.
        /// </summary>
        private static bool ProcessNotification(string[] args, ref int i)
        {
            if (i >= args.Length)
            {
                return false;
            }

            string notification = args[i].Trim();
            if (notification.StartsWith("-"))
            {
                return false;
            }

            if (notification.Equals("Enable", StringComparison.InvariantCultureIgnoreCase))
            {
                CommonOptions.Notification.Disable = false;
            }
            else if (notification.Equals("Disable", StringComparison.InvariantCultureIgnoreCase))
            {
                CommonOptions.Notification.Disable = true;
            }
            else
            {
                return false;
            }

            return true;
        }

        private static bool ProcessSyncHkcuToHku(string[] args, ref int i)
        {
            if (i >= args.Length)
            {
                return false;
            }

            string sync = args[i].Trim();
            if (sync.StartsWith("-"))
            {
                return false;
            }

            if (sync.Equals("Enable", StringComparison.InvariantCultureIgnoreCase))
            {
                // A static property on the model type, so this setting does not depend on
                // CommonOptions having been created.
                ViewModel.AnalyzeViewModel.CommonOptionsModel.SyncToDefaultUser = true;
            }
            else if (sync.Equals("Disable", StringComparison.InvariantCultureIgnoreCase))
            {
                ViewModel.AnalyzeViewModel.CommonOptionsModel.SyncToDefaultUser = false;
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Single Enable or Disable word. Disable sets DisableWindowsUpdate to true.
        /// </summary>
        private static bool ProcessWindowsUpdate(string[] args, ref int i)
        {
            if (i >= args.Length)
            {
                return false;
            }

            string windowsUpdate = args[i].Trim();
            if (windowsUpdate.StartsWith("-"))
            {
                return false;
            }

            if (windowsUpdate.Equals("Enable", StringComparison.InvariantCultureIgnoreCase))
            {
                CommonOptions.WindowsUpdate.DisableWindowsUpdate = false;
            }
            else if (windowsUpdate.Equals("Disable", StringComparison.InvariantCultureIgnoreCase))
            {
                CommonOptions.WindowsUpdate.DisableWindowsUpdate = true;
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Single Enable or Disable word. Disable sets DisableOffice2016Update to true.
        /// </summary>
        private static bool ProcessOfficeUpdate(string[] args, ref int i)
        {
            if (i >= args.Length)
            {
                return false;
            }

            string officeUpdate = args[i].Trim();
            if (officeUpdate.StartsWith("-"))
            {
                return false;
            }

            if (officeUpdate.Equals("Enable", StringComparison.InvariantCultureIgnoreCase))
            {
                CommonOptions.OfficeUpdate.DisableOffice2016Update = false;
            }
            else if (officeUpdate.Equals("Disable", StringComparison.InvariantCultureIgnoreCase))
            {
                CommonOptions.OfficeUpdate.DisableOffice2016Update = true;
            }
            else
            {
                return false;
            }

            return true;
        }

        
        /// <summary>
        /// Sets one bool property on CommonOptions.Security by reflection, from an Enable or
        /// Disable word. Any other word returns false. A missing or read-only property still
        /// returns true but changes nothing.
        /// </summary>
        private static bool ProcessSecuritySetting(string[] args, ref int i, string securityOption)
        {
            if (i >= args.Length)
            {
                return false;
            }

            string securitySetting = args[i].Trim();
            if (securitySetting.StartsWith("-"))
            {
                return false;
            }

            ViewModel.AnalyzeViewModel.Security security = CommonOptions.Security;
            // GetProperty matches the name case-sensitively here, so securityOption must be
            // spelled exactly like the property.
            PropertyInfo property = security.GetType().GetProperty(securityOption, BindingFlags.Public | BindingFlags.Instance);
            if (securitySetting.Equals("Enable", StringComparison.InvariantCultureIgnoreCase) || securitySetting.Equals("Disable", StringComparison.InvariantCultureIgnoreCase))
            {
                bool enableSettings = securitySetting.Equals("Enable", StringComparison.InvariantCultureIgnoreCase);
                if (property != null && property.CanWrite)
                {
                    // For these seven properties the stored value is the reverse of the word:
                    // Enable stores false and Disable stores true. Hvci is not in the list, so
                    // Enable stores true.
                    if (property.Name.Equals("Firewall") ||
                        property.Name.Equals("Antivirus") ||
                        property.Name.Equals("SecurityCenter") ||
                        property.Name.Equals("Smartscreen") ||
                        property.Name.Equals("OneDrive") ||
                        property.Name.Equals("DeviceEncryption") ||
                        property.Name.Equals("Bitlocker")
                        )
                    {
                        enableSettings = !enableSettings;
                    }
                    Logger.Write(LogLevel.Debug, "CLI Parameter: -" + securityOption + " " + securitySetting);
                    Logger.Write(LogLevel.Information, "Security options configured via CLI");
                    // The value is written only after both log lines, and only when the property
                    // was found and is writable.
                    property.SetValue(security, enableSettings, null);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Accepts several words until the next option. EnableCortana may repeat, but only one of
        /// SearchBoxAsIcon or SearchBoxAsInputBox is allowed.
        /// </summary>
        private static bool ProcessWindowsSearch(string[] args, ref int i)
        {
            if (i >= args.Length)
            {
                return false;
            }

            string windowsSearch = args[i].Trim();
            if (windowsSearch.StartsWith("-"))
            {
                return false;
            }

            // Only the two search-box words are counted. EnableCortana has no limit.
            int countSearchBox = 0;
            while (!windowsSearch.StartsWith("-"))
            {
                if (windowsSearch.Equals("EnableCortana", StringComparison.InvariantCultureIgnoreCase))
                {
                    // EnableCortana sets the search setting and also the matching BuildInApp flag.
                    CommonOptions.WindowsSearch.KeepCortanaSearch = true;
                    CommonOptions.BuildInApp.Cortana = true;
                }
                else if (windowsSearch.Equals("SearchBoxAsIcon", StringComparison.InvariantCultureIgnoreCase))
                {
                    CommonOptions.WindowsSearch.SearchBoxAsIcon = true;
                    countSearchBox++;
                }
                else if (windowsSearch.Equals("SearchBoxAsInputBox", StringComparison.InvariantCultureIgnoreCase))
                {
                    CommonOptions.WindowsSearch.SearchBoxAsIcon = false;
                    countSearchBox++;
                }
                else
                {
                    return false;
                }
                if (countSearchBox > 1)
                {
                    return false;
                }
                // Same end-of-list and step-back handling as ProcessVisualEffect, so the outer
                // loop resumes at the next option.
                ++i;
                if (i >= args.Length)
                {
                    break;
                }
                windowsSearch = args[i].Trim();
            }

            if (windowsSearch.StartsWith("-"))
            {
                --i;
            }

            return true;
        }

        /// <summary>
        /// The windefend service check runs first, whether or not a sysprep path follows. The path
        /// itself is optional, and when present it must name an existing file ending in .xml.
        /// </summary>
        private static bool ProcessGeneralize(string[] args, ref int i)
        {
            string windefend = "windefend";

            // The service list is searched first because reading Status on a service that is not
            // installed throws InvalidOperationException. The name comparison here is ordinal and
            // case-sensitive.
            if (ServiceController.GetServices().Any(serviceController => serviceController.ServiceName.Equals(windefend)))
            {
                using ServiceController sc = new ServiceController(windefend);
                // A service that is already stopping counts the same as a stopped one.
                if (sc.Status == ServiceControllerStatus.Stopped ||
                    sc.Status == ServiceControllerStatus.StopPending)
                {
                    DisableAntivirusInFirstLogon = true;
                }
            }
            // -generalize was the last token, so nothing is consumed and SysprepPath keeps its
            // earlier value.
            if (i >= args.Length)
            {
                return true;
            }

            string fileString = args[i].Trim();

            // The next token is another option. Stepping back lets the outer loop's increment land
            // on it.
            if (fileString.StartsWith("-"))
            {
                --i;
                return true;
            }

            // Existence is checked before the extension. The ".xml" match is case-sensitive, so a
            // file ending in ".XML" is rejected here.
            if (File.Exists(fileString))
            {
                if (!fileString.EndsWith(".xml"))
                {
                    Console.WriteLine("The type of file is not correct.");
                    return false;
                }

                SysprepPath = fileString;
            }
            else
            {
                Console.WriteLine("File does not exist.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets RollbackXmlPath from an explicit path or, when none is given, from the newest
        /// archived XML. It fails when no path is given and no archived file exists.
        /// </summary>
        private static bool ProcessRollback(string[] args, ref int i)
        {
            if (i >= args.Length)
            {
                string defaultPath = GetLatestRollbackFilePath();
                if (defaultPath == null)
                {
                    Console.WriteLine("No rollback XML files found.");
                    return false;
                }
                RollbackXmlPath = defaultPath;
                return true;
            }

            string fileString = args[i].Trim();

            // No path was given but another option follows. The default file is used, and i steps
            // back so the option is still parsed.
            if (fileString.StartsWith("-"))
            {
                string defaultPath = GetLatestRollbackFilePath();
                if (defaultPath == null)
                {
                    Console.WriteLine("No rollback XML files found.");
                    return false;
                }
                RollbackXmlPath = defaultPath;
                --i;
                return true;
            }

            if (!File.Exists(fileString))
            {
                Console.WriteLine("File does not exist.");
                return false;
            }


            // Unlike the generalize path, this extension check ignores case.
            if (!fileString.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase))
            {
                Console.WriteLine("The type of file is not correct.");
                return false;
            }

            // Stored as a full path, so later use does not depend on the working directory.
            RollbackXmlPath = Path.GetFullPath(fileString);

            return true;
        }

        /// <summary>
        /// Looks only in the top level of a per-machine Archive folder under the program-data path.
        /// It returns null when the folder is missing or holds no .xml file.
        /// </summary>
        private static string GetLatestRollbackFilePath()
        {
            string machineName = Environment.MachineName;
            // The folder is the program-data path, two fixed folder names, "Archive", and the
            // current machine name.
            string fileFolder = Path.Combine(
                CommonHelper.GetProgramDataPath(),
                "Renvivan", "Renvivan OS Optimization Tool", "Archive", machineName);

            if (!Directory.Exists(fileFolder))
                return null;

            var dir = new DirectoryInfo(fileFolder);
            var files = dir.GetFiles("*.xml", SearchOption.TopDirectoryOnly);

            // The most recently written file wins, compared in UTC. FirstOrDefault gives null for
            // an empty list, and ?. then gives null.
            var latest = files
                .OrderByDescending(f => f.LastWriteTimeUtc)   
                .FirstOrDefault();

            return latest?.FullName;
        }

        /// <summary>
        /// A value token is required, and it is not checked for a leading dash. A following option
        /// is taken as the path and then fails the existence check.
        /// </summary>
        private static bool ProcessApplyOptimization(string[] args, ref int i)
        {
            if (i >= args.Length)
            {
                Console.WriteLine("Please set a file path after ApplyOptimization.");
                return false;
            }

            string fileString = args[i].Trim();
            try
            {
                // Percent-encoded paths are decoded before use, so a path with spaces can arrive
                // as %20 sequences.
                string localFilePath = Uri.UnescapeDataString(fileString);
                if (localFilePath.StartsWith(".\\"))
                {
                    // A path starting with .\ is resolved against the executable's folder, not the
                    // working directory. For example, ".\sel.json" becomes "<exe
                    // folder>\sel.json".
                    localFilePath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule?.FileName) + "\\" + localFilePath.Substring(2);
                }
                FileInfo fileInfo = new FileInfo(localFilePath);
                if (fileInfo.Exists)
                {
                    // The extension must be exactly ".json", with case significant.
                    if (!fileInfo.Extension.Equals(".json"))
                    {
                        Console.WriteLine("The type of file is not correct.");
                        return false;
                    }
                    OptimizationSelectionFilePath = localFilePath;
                }
                else
                {
                    Console.WriteLine("File does not exist.");
                    return false;
                }
                // Zero-byte files are rejected after the existence and extension checks.
                if (fileInfo.Length == 0)
                {
                    Console.WriteLine("Empty file.");
                    return false;
                }
            }
            catch (Exception exception)
            {
                // Invalid path strings surface as exceptions from decoding or from FileInfo. They
                // are logged with the stack trace and reported to the user as an illegal format.
                Logger.Write(LogLevel.Error, "Exception: " + exception.Message);
                Logger.Write(LogLevel.Error, "Exception StackTrace: " + exception.StackTrace);
                Console.WriteLine("The format of applied optimization file is illegal.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads step numbers 0 through 11, or the word all, until the next option.
        /// DisableAllOptions runs first, so only the listed steps stay enabled in the fresh
        /// FinalizeConfig.
        /// </summary>
        private static bool ProcessFinalize(string[] args, ref int i)
        {
            if(i >= args.Length)
            {
                Console.WriteLine("Specific arguments for Finalize is mandatory.");
                return false;
            }
            var input = args[i].Trim();
            if (input.StartsWith("-"))
            {
                return false;
            }
            // The regex is a first filter only; the exact string comparisons below decide which
            // step a token selects. A token such as "12" fails both.
            var regex = new Regex(@"\b([0-9]|1[01])\b");
            FinalizeConfig.DisableAllOptions();
            while (!input.StartsWith("-"))
            {
                // "all" enables every step and returns at once with i on "all". Any number after
                // it is left for the outer loop, which rejects it as an invalid argument.
                if (input.Equals("all", StringComparison.InvariantCultureIgnoreCase))
                {
                    FinalizeConfig.EnableAllOptions();
                    return true;
                }
                if (!regex.IsMatch(input))
                {
                    return false;
                }
                // For "-f 2 3 -v", Compact and DiskCleanUp are enabled, i steps back to "3", and
                // the outer loop then reads -v.
                if (input.Equals("0"))
                {
                    FinalizeConfig.NGEN = true;
                }
                else if (input.Equals("1"))
                {
                    FinalizeConfig.SideBySideComponentCleanup = true;
                }
                else if (input.Equals("2"))
                {
                    FinalizeConfig.Compact = true;
                }
                else if (input.Equals("3"))
                {
                    FinalizeConfig.DiskCleanUp = true;
                }
                else if (input.Equals("4"))
                {
                    FinalizeConfig.ClearSystemEventLogs = true;
                }
                else if (input.Equals("5"))
                {
                    FinalizeConfig.DisableSuperfetch = true;
                }
                else if (input.Equals("6"))
                {
                    FinalizeConfig.CleanDefaultUserProfile = true;
                }
                else if (input.Equals("7"))
                {
                    FinalizeConfig.Sdelete = true;
                }
                else if (input.Equals("8"))
                {
                    FinalizeConfig.LGPO = true;
                }
                else if (input.Equals("9"))
                {
                    FinalizeConfig.ClearKMSSetting = true;
                }
                else if (input.Equals("10"))
                {
                    FinalizeConfig.FlushDNSCache = true;
                }
                else if (input.Equals("11"))
                {
                    FinalizeConfig.ReleaseIPAddress = true;
                }
                else
                {
                    return false;
                }
                ++i;
                if (i >= args.Length)
                {
                    break;
                }
                input = args[i].Trim();
            }
            // Step back so the option that ended the list is parsed next by the outer loop.
            if (input.StartsWith("-"))
            {
                --i;
            }
            return true;
        }
        /// <summary>
        /// Reads words until the next option. A word starting with # sets a solid background color,
        /// and the customization words set whether the user may change the background. Any other
        /// word fails the whole option.
        /// </summary>
        private static bool ProcessBackground(string[] args, ref int i)
        {
            if (i >= args.Length)
            {
                return false;
            }

            string background = args[i].Trim();

            if (background.StartsWith("-"))
            {
                return false;
            }

            try
            {
                // The solid background is reset before reading, so it stays on only if a # word is
                // given. With several # words, the last one wins. The customization flag is not
                // reset.
                CommonOptions.Background.AllowSolidBackground = false;
                CommonOptions.Background.ColorValue = null;
                while (!background.StartsWith("-"))
                {
                    // The text after # is stored as given, without checking its format here.
                    if (background.StartsWith("#"))
                    {
                        CommonOptions.Background.AllowSolidBackground = true;
                        CommonOptions.Background.ColorValue = background;
                    }
                    else if (background.Equals("EnableCustomization", StringComparison.InvariantCultureIgnoreCase))
                    {
                        CommonOptions.Background.AllowUserChangeBackground = true;
                    }
                    else if (background.Equals("DisableCustomization", StringComparison.InvariantCultureIgnoreCase))
                    {
                        CommonOptions.Background.AllowUserChangeBackground = false;
                    }
                    else
                    {
                        return false;
                    }

                    ++i;
                    if (i >= args.Length)
                    {
                        break;
                    }
                    background = args[i].Trim();
                }
            }
            catch (Exception)
            {
                return false;
            }

            // Same step-back rule as the other multi-value handlers.
            if (background.StartsWith("-"))
            {
                --i;
            }

            return true;
        }

        /// <summary>
        /// The first word must be keep-all or remove-all. remove-all may be followed by --exclude
        /// and a list of app names. keep-all takes no further words.
        /// </summary>
        private static bool ProcessStoreApp(string[] args, ref int i)
        {
            if (i >= args.Length)
            {
                return false;
            }

            string storeApp = args[i].Trim();

            if (storeApp.StartsWith("-"))
            {
                return false;
            }

            // The conflict check scans the whole command line, not only the tokens after
            // -StoreApp. List.Contains compares exactly, so it only catches lowercase spellings.
            var inputArgsList = args.ToList<string>();
            if ((true == inputArgsList.Contains("keep-all") && true == inputArgsList.Contains("remove-all")) ||
                (true == inputArgsList.Contains("keep-all") && true == inputArgsList.Contains("--exclude")))
            {
                return false;
            }
            // keep-all leaves i on its own token. A word after it reaches Parse's invalid-argument
            // branch.
            if (storeApp.Equals("keep-all", StringComparison.InvariantCultureIgnoreCase))
            {
                CommonOptions.BuildInApp.KeepAllBuildInApps = true;
                CommonOptions.BuildInApp.RemoveAllBuildInApps = false;
            }
            else if (storeApp.Equals("remove-all", StringComparison.InvariantCultureIgnoreCase))
            {
                //without this if there is an error while running -StoreApp remove-all in the CLI tool
                ++i;
                // remove-all was the last token, and i now equals args.Length, so the outer loop
                // ends.
                if (i >= args.Length)
                {
                    CommonOptions.BuildInApp.KeepAllBuildInApps = false;
                    CommonOptions.BuildInApp.RemoveAllBuildInApps = true;
                    return true;
                }
                else
                {
                    string nextArg = args[i].Trim();
                    // Another option follows remove-all, so i steps back to remove-all and the
                    // outer loop reads that option next.
                    if (nextArg.StartsWith("-") && nextArg.Equals("--exclude") == false)
                    {
                        CommonOptions.BuildInApp.KeepAllBuildInApps = false;
                        CommonOptions.BuildInApp.RemoveAllBuildInApps = true;
                        --i;
                        return true;
                    }
                }
                // Past this point the token is either --exclude or a plain word. A plain word
                // makes the method return false below.
                if (args[i].Trim().Equals("--exclude"))
                {
                    CommonOptions.BuildInApp.KeepAllBuildInApps = false;
                    CommonOptions.BuildInApp.RemoveAllBuildInApps = true;
                    ++i;
                    if (i >= args.Length)
                    {
                        return false;
                    }
                    string input = args[i].Trim();
                    // Each known name sets its BuildInApp flag. An unknown name fails the whole
                    // option.
                    while (!input.StartsWith("-"))
                    {
                        if (input.Equals("Alarms", StringComparison.InvariantCultureIgnoreCase))
                        {
                            CommonOptions.BuildInApp.AlarmsClock = true;
                        }
                        else if (input.Equals("ScreenSketch", StringComparison.InvariantCultureIgnoreCase))
                        {
                            CommonOptions.BuildInApp.ScreenSketch = true;
                        }
                        else if (input.Equals("Camera", StringComparison.InvariantCultureIgnoreCase))
                        {
                            CommonOptions.BuildInApp.Camera = true;
                        }
                        else if (input.Equals("SoundRecorder", StringComparison.InvariantCultureIgnoreCase))
                        {
                            CommonOptions.BuildInApp.SoundRecorder = true;
                        }
                        else if (input.Equals("Calculator", StringComparison.InvariantCultureIgnoreCase))
                        {
                            CommonOptions.BuildInApp.Calculator = true;
                        }
                        else if (input.Equals("StickyNotes", StringComparison.InvariantCultureIgnoreCase))
                        {
                            CommonOptions.BuildInApp.StickyNotes = true;
                        }
                        else if (input.Equals("Paint", StringComparison.InvariantCultureIgnoreCase))
                        {
                            CommonOptions.BuildInApp.MsPaint = true;
                        }
                        else if (input.Equals("WebExtension", StringComparison.InvariantCultureIgnoreCase))
                        {
                            CommonOptions.BuildInApp.WebExtensions = true;
                        }
                        else if (input.Equals("Photos", StringComparison.InvariantCultureIgnoreCase))
                        {
                            CommonOptions.BuildInApp.Photos = true;
                        }
                        else if (input.Equals("MSTeams", StringComparison.InvariantCultureIgnoreCase))
                        {
                            CommonOptions.BuildInApp.MSTeams = true;
                        }
                        else if (input.Equals("Outlook", StringComparison.InvariantCultureIgnoreCase))
                        {
                            CommonOptions.BuildInApp.Outlook = true;
                        }
                        else
                        {
                            return false;
                        }
                        ++i;
                        if (i >= args.Length)
                        {
                            break;
                        }
                        input = args[i].Trim();

                    }
                    // This step back is unconditional. If the names ran out, i goes from
                    // args.Length to the last name. If an option stopped the loop, i goes to the
                    // name before it. Either way the outer increment lands correctly.
                    --i;
                    return true;

                }
                // Any other word after remove-all is not an argument of it.
                return false;
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Called with i on -optimize. It looks at the next token and advances i only when that
        /// token is all-item or no-item. A missing level or a following option leaves the level at
        /// "default" and returns true.
        /// </summary>
        private static bool ProcessOptimizationLevel(string[] args, ref int i)
        {
            Level = "default";
            if (i + 1 >= args.Length)
            {
                return true;
            }
            else
            {
                string level = args[i + 1];
                // The level word is lowercased once here, so matching ignores case, and the
                // invalid-level message shows the lowercased word.
                level = level.Trim().ToLower();
                if (level.StartsWith("-"))
                {
                    return true;
                }
                if (level.ToLower().Equals("all-item"))
                {
                    DefaultSelectAttributeForAllSteps = true;
                    i++;
                    return true;
                }
                else if (level.ToLower().Equals("no-item"))
                {
                    DefaultSelectAttributeForAllSteps = false;
                    i++;
                    return true;
                }
                // Any other non-option word is reported and makes Parse fail.
                Console.WriteLine("Invalid optimization level: " + level);
            }
            return false;
        }
        /// <summary>
        /// Expects i on the template name. Decoding happens only when the name contains "%20", so a
        /// name with other escapes but no %20 is kept exactly as given.
        /// </summary>
        private static bool ProcessTemplate(string[] args, ref int i)
        {
            if (i >= args.Length)
            {
                return false;
            }
            string template = args[i];
            if (template.StartsWith("-"))
            {
                return false;
            }
            _Logger.Logger.Write("Received template info: " + template);
            if (template.Contains("%20"))
            {
                _Logger.Logger.Write("Template name is encoded");
                template = Uri.UnescapeDataString(template);
                _Logger.Logger.Write("Decoded template name is " + template);
            }
            Template = template;
            return true;
        }

        /// <summary>
        /// Strips double quotes when any are present, and only otherwise strips single quotes. For
        /// example, "C:\out\r.html" wrapped in double quotes becomes C:\out\r.html.
        /// </summary>
        private static bool ProcessReport(string[] args, ref int i)
        {
            if (i >= args.Length)
            {
                return false;
            }
            string reportFile = args[i];
            if (reportFile.StartsWith("-"))
            {
                return false;
            }
            if (reportFile.Contains("\""))
            {
                reportFile = reportFile.Replace("\"", "");
            }
            else if (reportFile.Contains("'"))
            {
                reportFile = reportFile.Replace("'", "");
            }
            ReportFile = reportFile;
            return true;
        }

        /// <summary>
        /// Passes at once when the GUI is to be launched. Otherwise it fails only when -optimize
        /// appears and both Level and ReportFile are null.
        /// </summary>
        private static bool Validate(string[] args)
        {
            if (LaunchGui == true)
            {
                return true;
            }

            // This relies on Parse having rewritten -o and other casings to the exact string
            // "-optimize" in args.
            if (!string.IsNullOrEmpty(Array.Find(args, ele => ele.Equals("-optimize"))) && Level == null && ReportFile == null)
                return false;
            return true;
        }

        /// <summary>
        /// Prints the help text embedded for the current UI language, followed by the list of
        /// available templates, and then records the assembly version in the registry.
        /// </summary>
        private static void ShowUsage()
        {
            var usage = new StringBuilder();
            var exeAssembly = Assembly.GetExecutingAssembly();
            var language = LocalizationBal.GetTwoLetterLanguageName();
            // The resource name is built from the assembly name and the two-letter language, for
            // example "<assembly>.CLI.HelpText.Help_en.txt" for "en". If no such resource exists,
            // the usage text stays empty.
            var helpTextFilename = exeAssembly.GetName().Name + ".CLI.HelpText.Help_" + language + ".txt";
            using (var helpText = exeAssembly.GetManifestResourceStream(helpTextFilename))
            {
                if (null != helpText)
                {
                    var reader = new StreamReader(helpText);
                    usage.Append(reader.ReadToEnd());
                }
            }

            var templates = new StringBuilder();
            var templateFilesInHierarchy = TemplateCollectionManager.GetAllTemplateFiles();
           
            foreach (var templateFile in templateFilesInHierarchy)
            {
                templates.Append("\t. ");
                // Each folder prefix is replaced with its display form on the returned template
                // objects themselves, not on a copy made here.
                if(templateFile.NameWithPreFix.StartsWith("Renvivan"))
                {
                    templateFile.NameWithPreFix = templateFile.NameWithPreFix.Replace("Renvivan\\", "Renvivan Templates\\");
                }
                else if (templateFile.NameWithPreFix.StartsWith("MyTemplates"))
                {
                    templateFile.NameWithPreFix = templateFile.NameWithPreFix.Replace("MyTemplates\\", "My Templates\\");
                }
                else if (templateFile.NameWithPreFix.StartsWith("Downloaded"))
                {
                    templateFile.NameWithPreFix = templateFile.NameWithPreFix.Replace("Downloaded\\", "Downloaded Templates\\");
                }
                templates.Append(templateFile.NameWithPreFix);
                templates.Append("\r\n");
            }
            
            // The console encoding is switched to the code page mapped to the same language as the
            // help text, before anything is written.
            Console.OutputEncoding = Encoding.GetEncoding(LocalizationBal.CodePage[language]);
            // The help text is used as a composite format string, and the template list fills its
            // {0} placeholder. Any literal brace in the help text therefore has to be doubled.
            Console.WriteLine(usage.ToString(), templates);
            //save the assembly version in the registry
            CommonHelper.SaveAssemblyVersionInfoToRegistry(Assembly.GetExecutingAssembly().GetName().Version);
        }
    }
}
