using NetumModule;
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Compression;

namespace ScanToolkit
{
    /// <summary>
    /// 设置管理: loads and saves App.Settings as a JSON file in the data folder, and exports the
    /// logs or the settings as zip files.
    /// </summary>
    internal static class SettingManager
    {
        public const string SettingsFileName = "ApplicationConfig.json";

        public static string SettingsFilePath => Path.Combine(InstanceManager.PersonalFolder, SettingsFileName);

        public static string BackupFolder => Path.Combine(InstanceManager.PersonalFolder, "Backup");

        /// <summary>
        /// A missing or unreadable settings file gives the defaults.
        /// </summary>
        public static void LoadInitialSettings()
        {
            ApplicationConfig settings = null;

            try
            {
                if (File.Exists(SettingsFilePath))
                {
                    settings = JsonConvert.DeserializeObject<ApplicationConfig>(File.ReadAllText(SettingsFilePath));
                }
            }
            catch (Exception e)
            {
                DebugHelper.WriteException(e, "Settings could not be loaded: " + SettingsFilePath);
            }

            InstanceManager.Settings = settings ?? new ApplicationConfig();
        }

        /// <summary>
        /// Sandbox mode saves nothing.
        /// </summary>
        public static void SaveAllSettings()
        {
            if (InstanceManager.Sandbox || InstanceManager.Settings == null)
            {
                return;
            }

            try
            {
                Helpers.CreateDirectoryFromFilePath(SettingsFilePath);
                File.WriteAllText(SettingsFilePath, JsonConvert.SerializeObject(InstanceManager.Settings, Formatting.Indented));
                DebugHelper.WriteLine("Settings saved: " + SettingsFilePath);
            }
            catch (Exception e)
            {
                DebugHelper.WriteException(e, Properties.Languages.Language.FailedToSaveSettings);
            }
        }

        /// <summary>
        /// Zips every file of a folder (the logs).
        /// </summary>
        public static void Export(string sourceFolder, string zipPath)
        {
            if (File.Exists(zipPath)) File.Delete(zipPath);
            ZipFile.CreateFromDirectory(sourceFolder, zipPath);
        }

        /// <summary>
        /// Zips the settings file.
        /// </summary>
        public static void Export(string zipPath, bool includeSettings)
        {
            if (File.Exists(zipPath)) File.Delete(zipPath);
            using (ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                if (includeSettings && File.Exists(SettingsFilePath))
                {
                    archive.CreateEntryFromFile(SettingsFilePath, SettingsFileName);
                }
            }
        }
    }
}
