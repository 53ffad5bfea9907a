/*
 * Holds the process-wide state of one running copy: single-instance detection through a named
 * mutex, command-line flags, the personal data folder with the paths derived from it, and the
 * loaded settings. App calls CheckInstance first, which parses the arguments into Analyzer and
 * tries the mutex. LoadInstance then resolves the personal folder, starts logging, creates folders
 * and loads settings, and SaveInstance at exit saves settings and releases the mutex. Most folder
 * properties are recomputed from PersonalFolder on each read, so they follow CustomPersonalPath
 * once UpdatePersonalPath has set it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace ScanToolkit
{
    internal static class InstanceManager
    {
        public const string Name = "Scanner Link Server";

        /// <summary>
        /// A fixed name shared by every copy of the program, so all copies contend for the same
        /// mutex.
        /// </summary>
        private static readonly string MutexName = "cb88b339-9c98-44d5-80a5-24157936a4ae";

        /// <summary>
        /// A folder named after Name inside the user's Documents folder, used whenever no custom
        /// personal path is set.
        /// </summary>
        public static readonly string DefaultPersonalFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Name);
        public static readonly string PortablePersonalFolder = NetumModule.Helpers.GetAbsolutePath(Name);
        public static readonly string PortableAppsPersonalFolder = NetumModule.Helpers.GetAbsolutePath("Configure");

        /// <summary>
        /// PersonalPathConfigFileName is a const, so using it here before its declaration works. A
        /// static readonly field declared further down would still be null at this point of static
        /// initialisation.
        /// </summary>
        private static readonly string CurrentPersonalPathConfigFilePath = Path.Combine(DefaultPersonalFolder, PersonalPathConfigFileName);
        /// <summary>
        /// MigratePersonalPathConfig moves a config file found at this local application data
        /// location into CurrentPersonalPathConfigFilePath.
        /// </summary>
        private static readonly string PreviousPersonalPathConfigFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Name, PersonalPathConfigFileName);

        /// <summary>
        /// If one of these marker files, resolved by GetAbsolutePath, exists, UpdatePersonalPath
        /// switches to portable or PortableApps mode.
        /// </summary>
        private static readonly string PortableCheckFilePath = NetumModule.Helpers.GetAbsolutePath("Portable");
        private static readonly string PortableAppsCheckFilePath = NetumModule.Helpers.GetAbsolutePath("PortableApps");

        private const string PersonalPathConfigFileName = "PersonalPath.cfg";

        public const string LogsFoldername = "Logs";
        /// <summary>
        /// Together these flags make SaveInstance run at most once, and only after LoadInstance has
        /// finished.
        /// </summary>
        private static bool saveInstanceStarted = false;
        private static bool loadInstanceStarted = false;
        private static string PersonalPathDetectionMethod;


        public static bool CanCapture { get; set; } = true;
        public static string VersionText
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                Version version = Version.Parse(FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion);
                sb.Append(version.Major + "." + version.Minor);
                if (version.Build > 0) sb.Append("." + version.Build);
                if (version.Revision > 0) sb.Append("." + version.Revision);
                if (Portable) sb.Append(" Portable");
                return sb.ToString();
            }
        }

        public static string Title
        {
            get
            {
                string title = Name + " " + VersionText;
                // The Admin suffix appears only in dev mode, and IsAdmin is set only by
                // LoadInstance.
                if (Settings != null && Settings.DevMode)
                {
                    if (IsAdmin) title += " (Admin)";
                }
                return title;
            }
        }


        public static string TitleShort
        {
            get
            {
                // Gives the full Title in dev mode and the bare Name otherwise.
                if (Settings != null && Settings.DevMode) return Title;
                return Name;
            }
        }


        public static bool MultiInstance { get; private set; }

        public static bool Portable { get; private set; }

        public static bool PortableApps { get; private set; }

        public static bool SilentRun { get; private set; }

        public static bool Sandbox { get; private set; }

        public static bool IsAdmin { get; private set; }


        public static bool IgnoreHotkeyWarning { get; private set; }

        public static bool PuushMode { get; private set; }


        internal static ApplicationConfig Settings { get; set; }
        private static bool IsFirstInstance { get; set; }

        internal static Stopwatch StartTimer { get; private set; }

        internal static AnalyzerManager Analyzer { get; private set; }


        /// <summary>
        /// A config file found through GetAbsolutePath is preferred. Otherwise the one under the
        /// default personal folder is used even before it exists, so a write creates it there.
        /// </summary>
        private static string PersonalPathConfigFilePath
        {
            get
            {
                string path = NetumModule.Helpers.GetAbsolutePath(PersonalPathConfigFileName);

                if (File.Exists(path))
                {
                    return path;
                }

                return CurrentPersonalPathConfigFilePath;
            }
        }

        private static string CustomPersonalPath { get; set; }



        public static string PersonalFolder
        {
            get
            {
                // CustomPersonalPath may contain folder variables, which are expanded on every
                // read; an empty value means the default folder.
                if (!string.IsNullOrEmpty(CustomPersonalPath))
                {
                    return NetumModule.Helpers.ExpandFolderVariables(CustomPersonalPath);
                }

                return DefaultPersonalFolder;
            }
        }

        public static string LogsFolder
        {
            get
            {
                return Path.Combine(PersonalFolder, LogsFoldername);
            }
        }

        public static string LogsFilePath
        {
            get
            {
                // One log file per day, named by the current date. The name is recomputed on each
                // read, but DebugHelper is initialised once with the value from startup.
                string logName = string.Format("{0:yyyy-MM-dd}.txt", DateTime.Now);
                return Path.Combine(LogsFolder, logName);
            }
        }

        public static string ScreenshotsParentFolder
        {
            get
            {
                // The custom folder is used only when it is enabled, non-empty, and exists after
                // variable expansion; otherwise screenshots go to Capture under the personal
                // folder.
                if (Settings != null && Settings.UseCustomScreenshotsPath)
                {
                    string path = Settings.CustomScreenshotsPath;

                    if (!string.IsNullOrEmpty(path))
                    {
                        path = NetumModule.Helpers.ExpandFolderVariables(path);

                        if (Directory.Exists(path))
                        {
                            return path;
                        }
                    }
                }

                return Path.Combine(PersonalFolder, "Capture");
            }
        }

        public static string ScreenshotsFolder
        {
            get
            {
                // Settings is read without a null check, so this property needs the settings
                // already loaded. NameParser expands the subfolder pattern before it is joined to
                // the parent folder.
                string regionFolder = NetumModule.NameParser.Parse(NetumModule.NameParserType.EnvironmentVariable, Settings.SaveImageSubFolderPattern);

                return NetumModule.Helpers.GetAbsolutePath(Path.Combine(ScreenshotsParentFolder, regionFolder));
            }
        }

        public static string ToolsFolder
        {
            get
            {
                return Path.Combine(PersonalFolder, "Tools");
            }
        }

        public static string DataFolder
        {
            get
            {
                return Path.Combine(PersonalFolder, "Data");
            }
        }

        public static string ProjectFilePath
        {
            get
            {
                return Path.Combine(DataFolder, "HandyDevice.nrproj");
            }
        }

        public static string SeedCodeFilePath
        {
            get
            {
                return Path.Combine(DataFolder, "HandyDevice.bin");
            }
        }

        internal static bool CheckInstance(string[] args)
        {
            StartTimer = Stopwatch.StartNew();

            // Analyzer is created here and reused by LoadInstance and UpdatePersonalPath, so
            // CheckInstance must run before either of them.
            Analyzer = new AnalyzerManager(args);
            Analyzer.ParseCommands();

            // With multi or m, a second copy continues even while another copy holds the mutex.
            MultiInstance = Analyzer.IsCommandExist("multi", "m");

            // Created without initial ownership. WaitOne below acquires it, waiting at most 100
            // ms, for example for a copy that is just exiting.
            mutex = new Mutex(false, MutexName);

            try
            {
                IsFirstInstance = mutex.WaitOne(100, false);

                if (!MultiInstance && !IsFirstInstance)
                {
                    // Returning false tells App to raise the other copy and shut this one down.
                    return false;
                }
            }
            catch (AbandonedMutexException)
            {
                // https://docs.microsoft.com/en-us/dotnet/api/system.threading.abandonedmutexexception
                NetumModule.DebugHelper.WriteLine("Single instance mutex found abandoned from another process.");

                // When this exception is thrown the calling thread has still acquired the mutex,
                // so this copy owns it and counts as the first instance.
                IsFirstInstance = true;
            }
            return true;
        }




        internal static void LoadInstance()
        {
            // The personal path must be resolved first, because the log file, the folders and the
            // settings all live under it.
            UpdatePersonalPath();

            // Logging is initialised only once the personal folder is fixed, so the log file lands
            // in that folder's Logs subfolder.
            NetumModule.DebugHelper.Init(LogsFilePath);
            NetumModule.DebugHelper.WriteLine("System starting.");
            NetumModule.DebugHelper.WriteLine("Version: " + VersionText);
            NetumModule.DebugHelper.WriteLine("Command line: " + Environment.CommandLine);
            NetumModule.DebugHelper.WriteLine("Personal path: " + PersonalFolder);

            if (!string.IsNullOrEmpty(PersonalPathDetectionMethod))
            {
                NetumModule.DebugHelper.WriteLine("Personal path detection method: " + PersonalPathDetectionMethod);
            }

            NetumModule.DebugHelper.WriteLine("Operating system: " + NetumModule.Helpers.GetOperatingSystemProductName(true));

            IsAdmin = NetumModule.Helpers.IsAdministrator();
            NetumModule.DebugHelper.WriteLine("Running as elevated process: " + IsAdmin);

            SilentRun = Analyzer.IsCommandExist("silent", "s");

            IgnoreHotkeyWarning = Analyzer.IsCommandExist("NoHotkeys");

            // Creates the backup, logs, capture and tools folders under the resolved personal
            // folder.
            CreateParentFolders();

            CheckPuushMode();

            DebugWriteFlags();

            // Fire and forget
            CleanTempFiles();

            // loadInstanceStarted is set only after the settings load, so if loading throws,
            // SaveInstance will not save settings at exit.
            SettingManager.LoadInitialSettings();

            loadInstanceStarted = true;
        }

        internal static void SaveInstance()
        {
            // Skips saving when loading never finished, as in a duplicate copy that shut down
            // early, and on any second call.
            if (loadInstanceStarted && !saveInstanceStarted)
            {
                saveInstanceStarted = true;

                // Flush pending logs
                NetumModule.DebugHelper.Logger.AsyncWrite = false;

                NetumModule.DebugHelper.WriteLine("System closing.");


                SettingManager.SaveAllSettings();

                // Only the copy that acquired the mutex releases it, after its settings are saved.
                // ReleaseMutex must run on the acquiring thread, and App calls CheckInstance and
                // this method from its startup and exit handlers on the UI thread.
                if (IsFirstInstance && mutex != null)
                {
                    mutex.ReleaseMutex();
                }

                NetumModule.DebugHelper.WriteLine("System closed.");
            }
        }

        private static void UpdatePersonalPath()
        {
            // In sandbox mode nothing below runs: no custom path is chosen, no folder is created,
            // and CreateParentFolders is skipped later as well.
            Sandbox = Analyzer.IsCommandExist("sandbox");

            if (!Sandbox)
            {
                // Order of precedence: the portable flag, then the Portable marker file, then the
                // PortableApps marker file, then the config file. The first match wins.
                if (Analyzer.IsCommandExist("portable", "p"))
                {
                    Portable = true;
                    CustomPersonalPath = InstanceManager.PortablePersonalFolder;

                    PersonalPathDetectionMethod = "Portable CLI flag";
                }
                else if (File.Exists(PortableCheckFilePath))
                {
                    Portable = true;
                    CustomPersonalPath = InstanceManager.PortablePersonalFolder;

                    PersonalPathDetectionMethod = "Portable file (" + PortableCheckFilePath + ")";
                }
                else if (File.Exists(PortableAppsCheckFilePath))
                {
                    Portable = PortableApps = true;
                    CustomPersonalPath = InstanceManager.PortableAppsPersonalFolder;

                    PersonalPathDetectionMethod = "PortableApps file (" + PortableAppsCheckFilePath + ")";
                }
                else
                {
                    MigratePersonalPathConfig();
                    string config = ReadPersonalPathConfig();

                    if (!string.IsNullOrEmpty(config))
                    {
                        // A relative path in the config file is resolved through GetAbsolutePath.
                        CustomPersonalPath = NetumModule.Helpers.GetAbsolutePath(config);

                        PersonalPathDetectionMethod = "PersonalPath.cfg file (" + PersonalPathConfigFilePath + ")";
                    }
                }

                // Checks the final PersonalFolder, whether custom or default.
                if (!Directory.Exists(PersonalFolder))
                {
                    try
                    {
                        Directory.CreateDirectory(PersonalFolder);
                    }
                    catch (Exception e)
                    {
                        StringBuilder sbError = new StringBuilder();
                        sbError.AppendFormat("{0} \"{1}\"", Properties.Languages.Language.UnableToCreateFolder, PersonalFolder);
                        sbError.AppendLine();
                        if (!string.IsNullOrEmpty(PersonalPathDetectionMethod))
                        {
                            sbError.AppendLine("Personal path detection method: " + PersonalPathDetectionMethod);
                        }
                        sbError.AppendLine();
                        sbError.Append(e);

                        MessageBox.Show(sbError.ToString(), "Handy - " + Properties.Languages.Language.Error);

                        // Clearing the custom path makes PersonalFolder fall back to
                        // DefaultPersonalFolder, which is not created here.
                        CustomPersonalPath = "";
                    }
                }
            }
        }

        private static void CreateParentFolders()
        {

            // Skipped when the personal folder still does not exist, for example after its
            // creation failed.
            if (!Sandbox && Directory.Exists(PersonalFolder))
            {
                NetumModule.Helpers.CreateDirectory(SettingManager.BackupFolder);
                NetumModule.Helpers.CreateDirectory(LogsFolder);
                NetumModule.Helpers.CreateDirectory(ScreenshotsParentFolder);
                NetumModule.Helpers.CreateDirectory(ToolsFolder);
            }
        }




        private static void MigratePersonalPathConfig()
        {
            // The old file is moved only when no current file exists; otherwise it is just
            // deleted. Directory.Delete is non-recursive and throws if other files remain, and
            // every failure here is only logged.
            if (File.Exists(PreviousPersonalPathConfigFilePath))
            {
                try
                {
                    if (!File.Exists(CurrentPersonalPathConfigFilePath))
                    {
                        NetumModule.Helpers.CreateDirectoryFromFilePath(CurrentPersonalPathConfigFilePath);
                        File.Move(PreviousPersonalPathConfigFilePath, CurrentPersonalPathConfigFilePath);
                    }

                    File.Delete(PreviousPersonalPathConfigFilePath);
                    Directory.Delete(Path.GetDirectoryName(PreviousPersonalPathConfigFilePath));
                }
                catch (Exception e)
                {
                    NetumModule.DebugHelper.WriteException(e);
                }
            }
        }

        public static string ReadPersonalPathConfig()
        {
            if (File.Exists(PersonalPathConfigFilePath))
            {
                // Returns the trimmed file content, or an empty string when the file is absent.
                return File.ReadAllText(PersonalPathConfigFilePath, Encoding.UTF8).Trim();
            }

            return "";
        }

        public static bool WritePersonalPathConfig(string path)
        {
            // null is treated as an empty path, which clears a stored custom path.
            if (path == null)
            {
                path = "";
            }
            else
            {
                path = path.Trim();
            }

            // Writes only when there is something to store (a non-empty path, or an existing file
            // to clear) and the value differs, ignoring case, from the stored one. Example: with
            // "D:\Data" stored, a call with " d:\data " writes nothing and returns false.
            if ((!string.IsNullOrEmpty(path) || File.Exists(PersonalPathConfigFilePath)) &&
                !path.Equals(ReadPersonalPathConfig(), StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    NetumModule.Helpers.CreateDirectoryFromFilePath(PersonalPathConfigFilePath);
                    File.WriteAllText(PersonalPathConfigFilePath, path, Encoding.UTF8);
                    return true;
                }
                catch (UnauthorizedAccessException)
                {
                    // Only access denial is reported here; any other IO exception reaches the
                    // caller.
                    MessageBox.Show(string.Format(Properties.Languages.Language.UnableToAccessFile, PersonalPathConfigFilePath), "Handy");
                }
            }

            return false;
        }

        private static bool CheckPuushMode()
        {
            // PuushMode depends only on whether a file named "puush", resolved by GetAbsolutePath,
            // exists.
            PuushMode = File.Exists(NetumModule.Helpers.GetAbsolutePath("puush"));

            return PuushMode;
        }

        private static void DebugWriteFlags()
        {
            List<string> flags = new List<string>();
            if (MultiInstance) flags.Add("MultiInstance");
            if (Portable) flags.Add("Portable");
            if (PortableApps) flags.Add("PortableApps");
            if (SilentRun) flags.Add("SilentRun");
            if (Sandbox) flags.Add("Sandbox");
            if (IgnoreHotkeyWarning) flags.Add("IgnoreHotkeyWarning");
            if (PuushMode) flags.Add("PuushMode");

            string flagsText = string.Join(", ", flags);

            // Nothing is logged when no flag is set.
            if (!string.IsNullOrEmpty(flagsText))
            {
                NetumModule.DebugHelper.WriteLine("Flags: " + flagsText);
            }
        }

        private static void CleanTempFiles()
        {
            // Runs on the thread pool and is never awaited, so startup goes on while the temp
            // subfolder named after Name is deleted recursively; any error is only logged.
            Task.Run(() =>
            {
                try
                {
                    string strTempPath = Path.GetTempPath();

                    if (!string.IsNullOrEmpty(strTempPath))
                    {
                        string handyTempPath = Path.Combine(strTempPath, Name);

                        if (Directory.Exists(handyTempPath))
                        {
                            Directory.Delete(handyTempPath, true);
                            NetumModule.DebugHelper.WriteLine("Temporary files cleaned up: " + handyTempPath);
                        }
                    }
                }
                catch (Exception e)
                {
                    NetumModule.DebugHelper.WriteException(e);
                }
            });
        }

        /// <summary>
        /// Held from CheckInstance until SaveInstance. Keeping it in a static field keeps the
        /// handle, and with it the ownership, alive for the whole process.
        /// </summary>
        private static Mutex mutex;
    }
}
