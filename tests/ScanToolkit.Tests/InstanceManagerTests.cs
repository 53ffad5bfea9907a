using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using ScanToolkit.Common.Enums;
using Xunit;

namespace ScanToolkit.Tests
{
    public class InstanceManagerTests
    {
        [Fact]
        public void SecondCopyIsRefusedUnlessMulti()
        {
            using (var held = new ManualResetEvent(false))
            using (var release = new ManualResetEvent(false))
            {
                bool first = false;
                // The first copy keeps its thread, and so the mutex, until the others have checked.
                var owner = new Thread(() => { first = InstanceManager.CheckInstance(new string[0]); held.Set(); release.WaitOne(); });
                owner.Start();
                Assert.True(held.WaitOne(5000));

                bool second = true, multi = false;
                var copy = new Thread(() => { second = InstanceManager.CheckInstance(new string[0]); multi = InstanceManager.CheckInstance(new[] { "-multi" }); });
                copy.Start();
                copy.Join();
                release.Set();
                owner.Join();

                Assert.True(first);
                Assert.False(second);
                Assert.True(multi);
                Assert.True(InstanceManager.MultiInstance);
            }
        }
    }

    public class SettingManagerTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ScanToolkitTests-" + Guid.NewGuid().ToString("N"));

        public SettingManagerTests()
        {
            // The data folder is normally found by LoadInstance; here it points at a temporary one.
            typeof(InstanceManager).GetProperty("CustomPersonalPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, folder);
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SavedSettingsComeBack()
        {
            InstanceManager.Settings = new ApplicationConfig { WorkingMode = WorkingMode.Server, ServerHostPort = 9100, WiFiName = "Shop", Language = "zh-cn", AutoCopy = true };
            SettingManager.SaveAllSettings();
            InstanceManager.Settings = null;

            SettingManager.LoadInitialSettings();

            var settings = InstanceManager.Settings;
            Assert.Equal(WorkingMode.Server, settings.WorkingMode);
            Assert.Equal(9100, settings.ServerHostPort);
            Assert.Equal("Shop", settings.WiFiName);
            Assert.Equal("zh-cn", settings.Language);
            Assert.True(settings.AutoCopy);
            Assert.Equal(new[] { "en", "zh-cn" }, settings.Languages);
        }

        [Fact]
        public void SandboxSavesNothing()
        {
            var sandbox = typeof(InstanceManager).GetProperty(nameof(InstanceManager.Sandbox));
            InstanceManager.Settings = new ApplicationConfig();
            sandbox.SetValue(null, true);
            try
            {
                SettingManager.SaveAllSettings();
            }
            finally
            {
                sandbox.SetValue(null, false);
            }
            Assert.False(File.Exists(SettingManager.SettingsFilePath));
        }

        [Fact]
        public void MissingOrCorruptFileGivesDefaults()
        {
            SettingManager.LoadInitialSettings();
            Assert.Equal("auto", InstanceManager.Settings.Language);

            File.WriteAllText(SettingManager.SettingsFilePath, "{ not json");
            SettingManager.LoadInitialSettings();
            Assert.Equal(WorkingMode.None, InstanceManager.Settings.WorkingMode);
            Assert.Equal("", InstanceManager.Settings.WiFiPassword);
        }

        [Fact]
        public void ExportZipsLogsAndSettings()
        {
            var logs = Path.Combine(folder, InstanceManager.LogsFoldername);
            Directory.CreateDirectory(logs);
            File.WriteAllText(Path.Combine(logs, "2026-12-13.txt"), "System starting.");
            InstanceManager.Settings = new ApplicationConfig();
            SettingManager.SaveAllSettings();

            var logsZip = Path.Combine(folder, "logs.zip");
            var confZip = Path.Combine(folder, "conf.zip");
            SettingManager.Export(logs, logsZip);
            SettingManager.Export(confZip, true);

            using (var zip = ZipFile.OpenRead(logsZip))
            {
                Assert.Equal("System starting.", new StreamReader(zip.GetEntry("2026-12-13.txt").Open()).ReadToEnd());
            }
            using (var zip = ZipFile.OpenRead(confZip))
            {
                Assert.Equal(new[] { SettingManager.SettingsFileName }, zip.Entries.Select(e => e.FullName));
            }
        }
    }
}
