// Stand-in for the updater library, which is not served here; the update server is outside.

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace FSLib.App.SimpleUpdater
{
    /// <summary>
    /// Checks an update file for a newer version, downloads its package, checks the package's hash
    /// and starts it. The update file (see <see cref="UpdateInfo"/>) lies at
    /// <see cref="UpdateJsonAddress"/>: an http(s) or file URI, or a file path. Each step runs on
    /// the caller's thread and raises its event there; nothing throws for a failed check or
    /// download (a failure is traced and reported by the return value).
    /// </summary>
    public class Updater
    {
        private static Updater _instance;

        private Version _currentVersion;
        private int _busy;

        public Updater()
        {
            _currentVersion = UpdateInfo.Normalize(Assembly.GetEntryAssembly()?.GetName().Version) ?? new Version(0, 0, 0, 0);
            Volatile.Write(ref _instance, this);
        }

        /// <summary>The updater made last, or null when none was made.</summary>
        public static Updater Instance => Volatile.Read(ref _instance);

        /// <summary>Address of the update file.</summary>
        public string UpdateJsonAddress { get; set; }

        /// <summary>The running version (default: the entry assembly's). Missing parts count as 0.</summary>
        public Version CurrentVersion
        {
            get => _currentVersion;
            set => _currentVersion = UpdateInfo.Normalize(value) ?? new Version(0, 0, 0, 0);
        }

        /// <summary>When false, pre-release versions of the update file are passed over.</summary>
        public bool IncludePreReleaseVersion { get; set; }

        /// <summary>When true, only a version with a higher major number than the running one counts.</summary>
        public bool MajorVersionOnly { get; set; }

        /// <summary>The algorithm of the update file's package hashes.</summary>
        public SHAAlgorithm Algorithm { get; set; } = SHAAlgorithm.Sha256;

        /// <summary>
        /// After a check: the newest version of the update file this updater may install (see
        /// <see cref="IncludePreReleaseVersion"/> and <see cref="MajorVersionOnly"/>), which may be
        /// no newer than <see cref="CurrentVersion"/>; null when there is none or the file could not
        /// be read.
        /// </summary>
        public UpdateInfo LatestVersion { get; private set; }

        /// <summary>After a download: the checked package file.</summary>
        public string DownloadedPackage { get; private set; }

        /// <summary>Raised at the end of every check, also a failed one.</summary>
        public event EventHandler UpdateChecked;

        /// <summary>Raised when a package has been downloaded and its hash matched.</summary>
        public event EventHandler UpdateDownloaded;

        /// <summary>
        /// Reads the update file, sets <see cref="LatestVersion"/> and raises
        /// <see cref="UpdateChecked"/>. Returns whether a newer version was found.
        /// </summary>
        public bool CheckForUpdate()
        {
            UpdateInfo latest = null;
            try
            {
                var address = ResolveAddress(UpdateJsonAddress);
                string json;
                using (var client = new UpdateWebClient())
                {
                    json = client.DownloadString(address);
                }

                latest = UpdateInfo.ParseList(json, address)
                                   .Where(IsAcceptable)
                                   .OrderByDescending(v => v.Version)
                                   .FirstOrDefault();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"Updater: the update file '{UpdateJsonAddress}' could not be read: {ex.Message}");
            }

            LatestVersion = latest;
            DownloadedPackage = null;
            var found = latest != null && latest.Version > CurrentVersion;
            UpdateChecked?.Invoke(this, EventArgs.Empty);
            return found;
        }

        /// <summary>
        /// Downloads the package of <see cref="LatestVersion"/> into the temporary folder, checks
        /// its hash with <see cref="Algorithm"/> and raises <see cref="UpdateDownloaded"/>. Returns
        /// false (and raises nothing) when there is no version to fetch, the download fails or the
        /// hash differs.
        /// </summary>
        public bool DownloadUpdate()
        {
            var version = LatestVersion;
            if (version == null)
            {
                Trace.WriteLine("Updater: no version to download; check for an update first.");
                return false;
            }

            string package;
            try
            {
                if (string.IsNullOrWhiteSpace(version.Hash))
                {
                    throw new InvalidDataException($"The update file gives no hash for version {version.Version}.");
                }

                var folder = Path.Combine(Path.GetTempPath(), "FSLib.App.SimpleUpdater");
                Directory.CreateDirectory(folder);
                package = Path.Combine(folder, PackageFileName(version));
                var partial = package + ".part";
                using (var client = new UpdateWebClient())
                {
                    client.DownloadFile(version.PackageAddress, partial);
                }

                if (!HashMatches(partial, version.Hash))
                {
                    File.Delete(partial);
                    throw new InvalidDataException($"The package of version {version.Version} does not match its {Algorithm} hash.");
                }

                if (File.Exists(package))
                {
                    File.Delete(package);
                }

                File.Move(partial, package);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"Updater: the package '{version.PackageAddress}' could not be downloaded: {ex.Message}");
                return false;
            }

            DownloadedPackage = package;
            UpdateDownloaded?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Starts the downloaded package (shell execute), after checking its hash once more.
        /// Returns false when there is no package, it changed, or it cannot be started.
        /// </summary>
        public bool InstallUpdate()
        {
            var package = DownloadedPackage;
            var version = LatestVersion;
            try
            {
                if (package == null || version == null || !File.Exists(package))
                {
                    Trace.WriteLine("Updater: no downloaded package to install.");
                    return false;
                }

                if (!HashMatches(package, version.Hash))
                {
                    Trace.WriteLine($"Updater: the package '{package}' changed after its download.");
                    return false;
                }

                Process.Start(new ProcessStartInfo(package) { UseShellExecute = true });
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"Updater: the package '{package}' could not be started: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Runs <see cref="CheckForUpdate"/> on a worker thread of this process, so the handlers of
        /// <see cref="UpdateChecked"/> (and what they start) run there. Ignored while an earlier
        /// one is still running; an exception from a handler is traced, not rethrown.
        /// </summary>
        public void BeginCheckUpdateInProcess()
        {
            if (Interlocked.CompareExchange(ref _busy, 1, 0) != 0)
            {
                return;
            }

            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    CheckForUpdate();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"Updater: the update check failed: {ex}");
                }
                finally
                {
                    Interlocked.Exchange(ref _busy, 0);
                }
            });
        }

        private bool IsAcceptable(UpdateInfo version)
        {
            if (version.PreRelease && !IncludePreReleaseVersion)
            {
                return false;
            }

            return !MajorVersionOnly || version.Version.Major > CurrentVersion.Major;
        }

        private bool HashMatches(string path, string expected)
        {
            var wanted = new StringBuilder();
            foreach (var c in expected ?? string.Empty)
            {
                if (Uri.IsHexDigit(c))
                {
                    wanted.Append(char.ToLowerInvariant(c));
                }
                else if (!char.IsWhiteSpace(c) && c != '-' && c != ':')
                {
                    return false;
                }
            }

            if (wanted.Length == 0)
            {
                return false;
            }

            return string.Equals(ComputeHash(path, Algorithm), wanted.ToString(), StringComparison.Ordinal);
        }

        /// <summary>The lower-case hex digest of a file.</summary>
        internal static string ComputeHash(string path, SHAAlgorithm algorithm)
        {
            using (var hash = CreateHashAlgorithm(algorithm))
            using (var stream = File.OpenRead(path))
            {
                var digest = hash.ComputeHash(stream);
                var text = new StringBuilder(digest.Length * 2);
                foreach (var b in digest)
                {
                    text.Append(b.ToString("x2"));
                }

                return text.ToString();
            }
        }

        private static HashAlgorithm CreateHashAlgorithm(SHAAlgorithm algorithm)
        {
            switch (algorithm)
            {
                case SHAAlgorithm.Sha1:
                    return SHA1.Create();
                case SHAAlgorithm.Sha256:
                    return SHA256.Create();
                case SHAAlgorithm.Sha384:
                    return SHA384.Create();
                case SHAAlgorithm.Sha512:
                    return SHA512.Create();
                default:
                    throw new ArgumentOutOfRangeException(nameof(algorithm), algorithm, null);
            }
        }

        /// <summary>An http(s) or file URI as given, anything else as a file path.</summary>
        private static Uri ResolveAddress(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                throw new InvalidOperationException("UpdateJsonAddress is not set.");
            }

            var text = address.Trim();
            if (Uri.TryCreate(text, UriKind.Absolute, out var uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeFile))
            {
                return uri;
            }

            return new Uri(Path.GetFullPath(text));
        }

        /// <summary>The last segment of the package address, or update-&lt;version&gt;.exe.</summary>
        private static string PackageFileName(UpdateInfo version)
        {
            var address = version.PackageAddress;
            var path = address.IsFile ? address.LocalPath : Uri.UnescapeDataString(address.AbsolutePath);
            var name = path.Substring(path.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }

            return string.IsNullOrWhiteSpace(name) ? $"update-{version.Version}.exe" : name;
        }

        /// <summary>A web client that reads past caches and gives up on a silent server.</summary>
        private sealed class UpdateWebClient : WebClient
        {
            public UpdateWebClient()
            {
                Encoding = Encoding.UTF8;
                CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
            }

            protected override WebRequest GetWebRequest(Uri address)
            {
                var request = base.GetWebRequest(address);
                if (request != null)
                {
                    request.Timeout = 30000;
                }

                return request;
            }
        }
    }
}
