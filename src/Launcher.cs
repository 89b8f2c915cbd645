/*
 * Serves as the program's entry point. It decides between a privileged helper command, a console
 * run driven by command-line options, or a GUI run after EULA acceptance. `Main` first checks for
 * the helper command and then takes a single-instance guard. It then deploys working folders,
 * embedded resources and a localization database under ProgramData before branching on whether any
 * arguments were given. Console runs attach to the parent console, parse `CmdOptions`, and run
 * each requested stage in a fixed order. Both modes load embedded assemblies and register a
 * resolver before the main work starts. The file also holds helpers for writing registry policy
 * entries in the PReg file layout and for starting lgpo.exe.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using OSOT.Common;
using RalmeTec.BAL;
using RalmeTec.Common;
using RalmeTec.CLI;
using RalmeTec.DAL;
using RalmeTec.LocalTemplate;
using RalmeTec.OptimizerMechanism;
using RalmeTec.View.Configuration;
using _Logger;
using Microsoft.Win32;
namespace RalmeTec
{
    public class Launcher
    {
        /// <summary>
        /// Returned from `Main` when another instance already holds the single-instance guard, so
        /// callers can tell this case apart from success (0) and an unhandled error (1).
        /// </summary>
        public const int ExitCodeAlreadyRunning = 2;

        #region Help console window

        [DllImport("kernel32", SetLastError = true)]
        static extern bool AttachConsole(int dwProcessId);

        [DllImport("kernel32.dll")]
        public static extern bool AllocConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern int FreeConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr GetStdHandle(StandardHandle nStdHandle);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool SetStdHandle(StandardHandle nStdHandle, IntPtr handle);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern FileType GetFileType(IntPtr handle);

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        public static void HideConsoleWindow()
        {
            // The current process's main window handle is used as the console window. If there is
            // none (zero), nothing is hidden.
            var consoleHandle = Process.GetCurrentProcess().MainWindowHandle;
            if (consoleHandle != IntPtr.Zero)
            {
                // Zero is the Win32 show command that hides the window.
                ShowWindow(consoleHandle, 0);
            }
        }

        enum FileType : uint
        {
            Disk = 0x0001,
            Pipe = 0x0003,
        }

        enum StandardHandle : uint
        {
            /// <summary>
            /// These are the Win32 standard-handle identifiers for stdout and stderr, passed to
            /// GetStdHandle and SetStdHandle.
            /// </summary>
            Output = unchecked((uint)-11),
            Error = unchecked((uint)-12),
        }

        static bool IsRedirected(IntPtr handle)
        {
            // Output sent to a file counts as Disk and output sent to a pipe counts as Pipe. Both
            // mean the stream is not going to a console.
            var fileType = GetFileType(handle);
            return (fileType == FileType.Disk || fileType == FileType.Pipe);
        }

        /// <summary>
        /// Hooks console output up to the console of the process that started this one, so CLI
        /// messages show in the caller's window.
        /// </summary>
        public static void Redirect()
        {
            IsRedirected(GetStdHandle(StandardHandle.Output));
            // The stderr check must happen before AttachConsole, because attaching can change what
            // the standard handles point to.
            var stderr = IsRedirected(GetStdHandle(StandardHandle.Error));

            // -1 asks the system to attach to the parent process's console.
            AttachConsole(-1);

            // When stderr was not redirected, it is pointed at the stdout handle so error output
            // goes to the same place.
            if (!stderr)
                SetStdHandle(StandardHandle.Error, GetStdHandle(StandardHandle.Output));
        }

        public static Process GetParent(Process process)
        {
            try
            {
                // Asks WMI for this process's Win32_Process record and reads its ParentProcessId.
                using (var searcher = new ManagementObjectSearcher(
                    $"SELECT * FROM Win32_Process WHERE ProcessId={process.Id}"))
                {
                    return searcher
                      .Get()
                      .OfType<ManagementObject>()
                      .Select(p => Process.GetProcessById((int)(uint)p["ParentProcessId"]))
                      .FirstOrDefault();
                }
            }
            catch
            {
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Public mutable flag; no code in this file reads or sets it.
        /// </summary>
        public static bool UnitTestMode = false;
        /// <summary>
        /// Every ProgramData-based path in this class, for config folders, scripts and the SQLite
        /// interop DLL, is built from this.
        /// </summary>
        public static readonly string ProgramDataPath = Environment.GetEnvironmentVariable("ProgramData");

        [STAThread]
        public static int Main(string[] args)
        {
            SingleInstanceGuard guard = null;
            try
            {
                // The helper command runs before the single-instance guard is taken, so it can run
                // while another instance is active. If `ExecuteCommand` returns false, startup
                // continues as normal.
                var isSpecialCommandRequested = IsSpecialCommandRequested(args);

                if (isSpecialCommandRequested && ExecuteHPrivilegeOperations.ExecuteCommand(args))
                {
                    return 0;
                }

                if (!isSpecialCommandRequested && !IsParameterExisted(args, "-h"))
                {
                    // A null guard means another instance holds it. The help switch "-h" skips the
                    // guard so help can always be printed.
                    guard = SingleInstanceGuard.TryAcquire();
                    if (guard == null)
                    {
                        ReportAnotherInstanceIsRunning(args);
                        return ExitCodeAlreadyRunning;
                    }
                }

                // Folders and resources are deployed before either GUI or console mode runs,
                // because both use them.
                InitTemplateDirectory();
                
                InitTemplateLocalizationData();

                // No arguments means GUI mode, which is shown only if the EULA is accepted.
                // Declining ends the run with exit code 0.
                if (args.Length == 0)
                {
                    HideConsoleWindow();
                    var eula = new Eula();
                    if (eula.GetAcceptance())
                    {
                        LaunchGui();
                    }
                }
                else
                {
                    LaunchConsole(args);
                }
                return 0;

            }
            catch (Exception ex)
            {
                // Any exception during startup is shown in a message box and gives exit code 1.
                // The finally block still releases the guard.
                MessageBox.Show(ex.ToString(), CAction.StrError, MessageBoxButton.OK, MessageBoxImage.Error);
                return 1;
            }
            finally
            {
                // `guard` stays null for the helper command and "-h" runs, so there is nothing to
                // release in those cases.
                guard?.Dispose();
            }
        }

        private static void ReportAnotherInstanceIsRunning(string[] args)
        {
            // GUI launches (no arguments) get a message box, and console launches get a line on
            // the attached console. Both cases are logged.
            string message = Properties.MessageBox.content_another_instance_running;
            Logger.Write(LogLevel.Error, message);

            if (args.Length == 0)
            {
                HideConsoleWindow();
                MessageBox.Show(message, CAction.StrError, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            Redirect();
            Console.WriteLine(message);
        }

        private static void InitTemplateLocalizationData()
        {
            try
            {
                //Check if template data is latest, if yes ignore
                if (File.Exists(Path.Combine(CAction.OsotWorkDir, CAction.OsotFileHash))) return;

                //clean exist file
                foreach (string filePath in Directory.GetFiles(CAction.OsotWorkDir, "*", SearchOption.TopDirectoryOnly).Where((filePath) =>
                {
                    // Clears out any other file in the work folder whose name is exactly 40
                    // characters with no extension. This runs only when the file named by
                    // `CAction.OsotFileHash` is missing. Other files in the folder are left alone.
                    FileInfo info = new FileInfo(filePath);
                    return info.Name.Length == 40 && info.Extension == string.Empty;
                }))
                {
                    File.Delete(filePath);
                }

                //deploy l10n.db to osot folder.
                CopyResourceToDestination("RalmeTec.l10n.db", Path.Combine(CAction.OsotWorkDir, CAction.OsotFileHash));

                //add path into OSOT environment variable
                var path = Environment.GetEnvironmentVariable("PATH") ?? "";
                // This is a plain substring test on PATH. The variable is set without a target, so
                // the change applies only to this process and the processes it starts.
                if (!path.Contains(CAction.OsotWorkDir))
                {
                    Environment.SetEnvironmentVariable("PATH", $"{CAction.OsotWorkDir};{path}");
                }
            }
            catch (Exception ex)
            {
                // Failures here are only logged, so startup carries on without the localization
                // database.
                Logger.Write(LogLevel.Error,
                    string.Format(
                        "Failed to initialize template localization database file. {0} /r/n {1}",
                        ex, ex.StackTrace));
            }
        }

        /// <summary>
        /// Returns true only when all three hold: the parent process has the same name as this one
        /// (case-insensitive), there are at least two arguments, and the first is exactly
        /// "DisableSecurityFunctions".
        /// </summary>
        private static bool IsSpecialCommandRequested(string[] arguments)
        {
            try
            {
                using (var currentProcess = Process.GetCurrentProcess())
                {
                    // `GetParent` can return null. The member access on the next line then throws,
                    // and the catch returns false.
                    var parentProcess = GetParent(currentProcess);
                    _Logger.Logger.Write($"Current process id {currentProcess.Id} {currentProcess.ProcessName} and parent id {parentProcess.Id} {parentProcess.ProcessName}");
                    if (parentProcess.ProcessName.Equals(currentProcess.ProcessName, StringComparison.InvariantCultureIgnoreCase)
                        && arguments.Length >= 2
                        && arguments[0].Equals("DisableSecurityFunctions"))
                    {

                        _Logger.Logger.Write("Starting with parameters " + arguments[0] + " " + arguments[1]);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write("IsSpecialCommandRequested Exception " + ex.Message);
                return false;
            }

            return false;
        }

        private static void InitTemplateDirectory()
        {
            // Initial OSOT folder
            string pathToFakerTemplateDir = LocalTemplateManager.GetRenvivanTemplatePath();

            // `CreateDirectory` also builds any missing parent folders. The Exists checks only
            // skip work that is already done.
            if (!Directory.Exists(pathToFakerTemplateDir))
            {
                Directory.CreateDirectory(pathToFakerTemplateDir);
            }

            string pathToMyTemplateDir = LocalTemplateManager.GetMyTemplatesPath();
            if (!Directory.Exists(pathToMyTemplateDir))
            {
                Directory.CreateDirectory(pathToMyTemplateDir);
            }

            //init Disk Cleanup Configruation Folder
            string DiskCleanupConfigPath = Path.Combine(ProgramDataPath, CAction.DiskCleanupTargetLocation);
            if (!Directory.Exists(DiskCleanupConfigPath))
            {
                Directory.CreateDirectory(DiskCleanupConfigPath);
            }
            // These three copies overwrite their targets on every start, because
            // `CopyResourceToDestination` deletes an existing file first.
            CopySQLiteInteropDllToProgramDataWorkDir();
            CopyCleanmgrScript();
            CopyDelFileExt();

            if (!File.Exists(@"C:\Windows\resources\Themes\SolidColor.theme"))
            {
                // Turns the hex color into a space-separated "R G B" string of decimal channel
                // values, for example R 10, G 20, B 30 becomes "10 20 30".
                System.Drawing.Color c = System.Drawing.ColorTranslator.FromHtml("#0064b1");
                    new CommonOptionsDal().CopyCustomizedThemeToProfileLocation(c.R.ToString() + " " + c.G.ToString()+ " " + c.B.ToString());
            }
            
        }

        public static void  CopySQLiteInteropDllToProgramDataWorkDir()
        {
            // Unlike the other targets, this folder is named here rather than taken from CAction.
            // No code here creates it first.
            var targetSQliteInteropDllPath = Path.Combine(Path.Combine(ProgramDataPath, @"Renvivan\Renvivan OS Optimization Tool"), "SQLite.Interop.dll");
            CopyResourceToDestination(typeof(App).Namespace + ".SQLite.Interop.dll", targetSQliteInteropDllPath);

        }

        private static void ImportGPolicy(string target, string polPath)
        {
            Process process = new Process();
            // Returns without doing anything when lgpo.exe is absent. Otherwise it runs hidden and
            // this call blocks until it exits.
            if(!File.Exists(@"c:\windows\system32\lgpo.exe")) { return; }
            process.StartInfo.FileName = @"c:\windows\system32\lgpo.exe";
            // `target` and `polPath` are joined with no separator, so `target` must carry its own
            // trailing space or switch text.
            process.StartInfo.Arguments = target + polPath;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.CreateNoWindow = true;
            process.Start();
            process.WaitForExit();
            
        }

        private static void ExportGPolicy(RegistryKey topKey, string fileName)
        {
            // The signature and version are written in a first pass. The file is then reopened in
            // append mode with a UTF-16 writer for the entries.
            using (StreamWriter policyFile = new StreamWriter(fileName, false, Encoding.ASCII))
            {
                policyFile.Write("PReg");
                policyFile.Write(System.Text.Encoding.Unicode.GetString(BitConverter.GetBytes(1L)));
            }

            using (StreamWriter policyFile = new StreamWriter(fileName, true, System.Text.Encoding.Unicode))
            {
                // Only these two policy subtrees under `topKey` are exported. `ReadRegistry` walks
                // each one recursively.
                ReadRegistry(topKey, "Software\\Policies", policyFile);
                ReadRegistry(topKey, "Software\\Microsoft\\Windows\\CurrentVersion\\Policies", policyFile);
            }
        }

        private static string ConvertToUnicode(string value)
        {
             // Encodes to UTF-16 and decodes straight back, so the result has the same characters
             // as `value`. The UTF-16 writer does the actual byte encoding.
             return System.Text.Encoding.Unicode.GetString(System.Text.Encoding.Unicode.GetBytes(value));
        }
        private static void ReadRegistry(RegistryKey folder, string subkey, StreamWriter policyFile)
        {
            try
            {
                using (RegistryKey keys = folder.OpenSubKey(subkey))
                {
                    if (keys != null)
                    {
                        foreach (string valueName in keys.GetValueNames())
                        {
                            // Strips the root key's name and the following backslash, so a key
                            // named "HKEY_LOCAL_MACHINE\Software\Policies\X" is recorded as
                            // "Software\Policies\X".
                            string keyName = keys.Name.Substring(folder.ToString().Length + "\\".Length);
                            var value = keys.GetValue(valueName);
                            RegistryValueKind kind = keys.GetValueKind(valueName);
                            WritePolicytoString(policyFile,keyName, valueName, value, kind);
                            // Flushes after every value, so earlier entries stay in the file if a
                            // later read fails.
                            policyFile.Flush();
                        }

                        foreach (string subkeyName in keys.GetSubKeyNames())
                        {
                            // Recurses with the same root key, building the relative path with
                            // Path.Combine. A missing subkey simply yields nothing.
                            ReadRegistry(folder, Path.Combine(subkey, subkeyName), policyFile);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure shows a message box and stops this branch of the walk. Entries already
                // written stay in the file.
                MessageBox.Show("Fail to load registry." + ex, CAction.StrError, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes one entry in the form "[key;value name;type;size;data]". Names end in a null
        /// character, and type and size are 32-bit little-endian numbers.
        /// </summary>
        private static void WritePolicytoString(StreamWriter policyFile, string keyName, string name, object value, RegistryValueKind type)
       {
           policyFile.Write(ConvertToUnicode("["));
           policyFile.Write(ConvertToUnicode(keyName + "\0" + ";"));
           policyFile.Write(ConvertToUnicode(name + "\0" + ";"));
           // The registry type's number, e.g. 7 for a multi-string value.
           int typeNum = (int)type;
           // The four bytes are turned into two UTF-16 characters, so the UTF-16 writer puts those
           // same four bytes into the file.
           policyFile.Write(System.Text.Encoding.Unicode.GetString(BitConverter.GetBytes(typeNum)));
           policyFile.Write(ConvertToUnicode(";"));
            string dataValue;
            int dataSize;
            // Binary, DWORD and QWORD data are written as their bytes, after dataValue.
            byte[] dataBytes = null;
            switch(type)
            {
                case RegistryValueKind.String:
                case RegistryValueKind.ExpandString:
                case RegistryValueKind.MultiString:
                    // String kinds get a trailing null (a multi-string one after each string, then
                    // one more), and the size is counted in bytes.
                    dataValue = (value is string[] strings ? string.Join("\0", strings) + "\0" : value.ToString()) + "\0";
                    // For example, the string "ab" becomes "ab\0", or 6 bytes, and the
                    // multi-string {"a","b"} becomes "a\0b\0\0", or 10 bytes.
                    dataSize = dataValue.Length * sizeof(char);
                    break;
                case RegistryValueKind.Binary:
                    dataValue = "";
                    dataBytes = (byte[])value;
                    dataSize = dataBytes.Length;
                    break;
                case RegistryValueKind.DWord:
                    dataValue = "";
                    dataBytes = BitConverter.GetBytes(Convert.ToInt32(value));
                    // For DWORD and QWORD the size is the binary width of the data.
                    dataSize = sizeof(Int32);
                    break;
                case RegistryValueKind.QWord:
                    dataValue = "";
                    dataBytes = BitConverter.GetBytes(Convert.ToInt64(value));
                    dataSize = sizeof(Int64);
                    break;
                default:
                    dataValue = "";
                    // Any other value kind is written with size 0 and no data.
                    dataSize = 0;
                    break;
            }

            policyFile.Write(System.Text.Encoding.Unicode.GetString(BitConverter.GetBytes(dataSize)));
            policyFile.Write(";");
            policyFile.Write(ConvertToUnicode(dataValue));
            if (dataBytes != null)
            {
                policyFile.Flush();
                // Flushing first keeps the text already buffered ahead of the raw bytes. The bytes
                // are then written straight to the stream so the encoder does not change them.
                policyFile.BaseStream.Write(dataBytes, 0, dataBytes.Length);
            }
            policyFile.Write("]");
       }

        /// <summary>
        /// Overwrites `destination` with the named embedded resource and returns true. On any
        /// exception it shows a message box and returns false.
        /// </summary>
        public static bool CopyResourceToDestination(string resource, string destination)
        {
            try
            {
                using (Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
                {
                    if (File.Exists(destination))
                    {
                        // The attributes are reset first so a read-only copy can still be deleted.
                        File.SetAttributes(destination, FileAttributes.Normal);
                        File.Delete(destination);
                    }

                    using (FileStream output = File.Create(destination))
                    {
                        byte[] buffer = new Byte[0x19000];
                        int i;
                        // If the resource name is not found, the stream is null. The loop is then
                        // skipped, leaving an empty file, and the method still returns true.
                        while (resourceStream != null && (i = resourceStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, i);
                        }
                        resourceStream?.Close();
                        output.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(@"Fail to load: " + resource + @". Part of OSOT may not work correctly. " + ex, CAction.StrError, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        

        private static void CopyCleanmgrScript()
        {
            CopyResourceToDestination("RalmeTec.Templates.cleanmgrscript", Path.Combine(ProgramDataPath, CAction.DiskCleanupScript));
        }

        private static void CopyDelFileExt()
        {
            CopyResourceToDestination("RalmeTec.Tools.del_file_ext.reg", Path.Combine(ProgramDataPath, CAction.DestOfDelFileExtScript));
        }

        private static void LaunchGui()
        {
            // GUI mode also loads the charting and editor assemblies before the WPF application
            // starts.
            LoadDlls(false);
            App.Main();
        }

        // args contains only the command-line options since the program name is removed in Main method.
        private static void LaunchConsole(string[] args)
        {
            // The console is attached before parsing so that parse errors and help text reach the
            // caller's console.
            Redirect();
            
            bool isSuccessful = CmdOptions.Parse(args);

            // This precheck runs even when parsing failed. If it fails, the process ends with exit
            // code 1 before any stage runs.
            if (IsParameterExisted(args, "-mdtg") && !new GeneralizeBal().GetGeneralizePrecheckResult(out string errorMessage))
            {
                Logger.Write(errorMessage);
                Environment.Exit(1);
            }

            try
            {
                // When parsing fails, nothing else happens here. Any messages are left to
                // `CmdOptions.Parse`.
                if (isSuccessful)
                {
                    // "restoreOptimizeAfterReboot" (the reboot's RunOnce entry) resumes in the GUI.
                    if (CmdOptions.LaunchGui)
                    {
                        LaunchGui();
                        return;
                    }
                    LoadDlls(true);
                    // Records the running assembly's version in the registry before any console
                    // stage runs.
                    CommonHelper.SaveAssemblyVersionInfoToRegistry(Assembly.GetExecutingAssembly().GetName().Version);
                    if (IsParameterExisted(args, "-mdtg"))
                    {
                        Logger.SetExecutionContext("Generalize");
                        // An empty string is passed where the other constructors take a template
                        // or path argument.
                        string sleeptimeout = string.Empty;
                        new ConsoleModel(new LoaderHelper(new GeneralizeBal(), new FinalizeBal(), new OptimizationRecord(), verbose:true), sleeptimeout).MdtGeneralize("cleanmgr");                     
                    }
                    // The stages below run in this order in one call: optimize or report,
                    // generalize, finalize, rollback, then reboot or shutdown. Any return inside
                    // this block skips all later stages.
                    if (IsParameterExisted(args, "-optimize") || IsParameterExisted(args, "-r"))
                    {
                        Logger.SetExecutionContext("Optimize");                      
                        ConsoleModel consoleModel = new ConsoleModel(new LoaderHelper(new GeneralizeBal(), new FinalizeBal(), new OptimizationRecord(), CmdOptions.Verbose), CmdOptions.Template, CmdOptions.Level, CmdOptions.ReportFile, CmdOptions.CommonOptions, CmdOptions.OptimizationSelectionFilePath);
                        if (CmdOptions.DefaultSelectAttributeForAllSteps != null)
                        {
                            consoleModel.UpdateDefaultSelectAttributeForAllStep(CmdOptions.DefaultSelectAttributeForAllSteps.Value);
                        }


                        // we will check if optimization is requested


                        // condition report only generates the report, so -optimize or any operation that will have any change in system will just generate the report.
                        // Bulk optimization will do both



                        if (IsParameterExisted(args, "-r") && !IsParameterExisted(args, "-optimize"))
                        {
                            // "-r" without "-optimize" only writes the analysis report and returns
                            // early, skipping every later stage.
                            consoleModel.GenerateAnalysisReport();
                            Console.WriteLine("Analysis report was successfully created");
                            return;
                        }

                        // The template must set `SupportCommonOptions` to text that parses as a
                        // bool (e.g. "true"). Otherwise optimization stops here.
                        if (!bool.TryParse(consoleModel.GetTemplateInfo().SupportCommonOptions, out var templateSupportCommonOptions))
                        {
                            Console.WriteLine("Template attribute named SupportCommonOptions is not set to right value.");
                            return;
                        }



                        // common options only when winver is supported
                        if (!templateSupportCommonOptions && CmdOptions.CommonOptions != null)
                        {
                            Console.WriteLine("Only Windows 10 and Windows Server edition (after 2016) are compatible with Common Options CLI, please use '-t' to specify it.");
                            return;
                        }
                        consoleModel.AnalysisAndOptimize();
                    }
                    if (IsParameterExisted(args, "-generalize"))
                    {
                        Logger.SetExecutionContext("Generalize");
                        // The generalize stage gets no `FinalizeBal`, and the finalize stage below
                        // gets only one.
                        new ConsoleModel(new LoaderHelper(new GeneralizeBal(), null, new OptimizationRecord(), verbose:true), CmdOptions.SysprepPath).Generalize("cleanmgr");
                    }

                    if (IsParameterExisted(args, "-finalize"))
                    {
                        Logger.SetExecutionContext("Finalize");
                        new ConsoleModel(new LoaderHelper(null, new FinalizeBal(), null,verbose:true), CmdOptions.FinalizeConfig).FinalizeStep();

                    }
                    if (IsParameterExisted(args, "-rollback"))
                    {
                        Logger.SetExecutionContext("Rollback");
                        ConsoleModel consoleModel = new ConsoleModel(new LoaderHelper(null, null, new OptimizationRecord(), CmdOptions.Verbose));
                        consoleModel.Rollback(CmdOptions.RollbackXmlPath);
                    }
                    if (IsParameterExisted(args, "-reboot"))
                    {

                        Console.WriteLine("After 5 seconds, computer will start rebooting");
                        // Both power switches force running applications closed after a 5-second
                        // delay. If both are given, both shutdown commands are started.
                        Process.Start("shutdown", "-f -r -t 5");
                    }
                    if (IsParameterExisted(args, "-shutdown"))
                    {
                        Console.WriteLine("After 5 seconds, computer will shutdown.");
                        Process.Start("shutdown", "-f -s -t 5");
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is printed. The stack trace is dropped, and the
                // method returns normally.
                Console.Write(ex.Message);
            }
        }

        /// <summary>
        /// Exact, case-sensitive match of a whole argument, so "-R" or "-optimize=1" does not
        /// count.
        /// </summary>
        private static bool IsParameterExisted(string[] args, string opt)
        {
            return !string.IsNullOrEmpty(Array.Find(args, ele => ele.Equals(opt)));

        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Called by the runtime only for assemblies it could not load itself. The lookup goes
            // by the requested assembly's full name.
            return EmbeddedAssembly.Get(args.Name);
        }
        private static void LoadDlls(bool consoleMode)
        {
            // Load DataVisualization and AvalonEdit assemblies in GUI mode only
            if (!consoleMode)
            {
                EmbeddedAssembly.Load("System.Windows.Forms.DataVisualization.dll");
                EmbeddedAssembly.Load("ICSharpCode.AvalonEdit.dll");
            }

            // The SQLite, JSON, task scheduler and Vim assemblies are loaded in both modes.
            EmbeddedAssembly.Load("System.Data.SQLite.dll");
            EmbeddedAssembly.Load("Newtonsoft.Json.dll");

            EmbeddedAssembly.Load("Microsoft.Win32.TaskScheduler.dll");
            EmbeddedAssembly.Load("VMware.Vim.dll");

            // Tell the CLR to use this method to attempt to resolve any failed assembly loads
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

        }
    }
}
