// Stand-in for the updater library, which is not served here; the update server is outside.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace FSLib.App.SimpleUpdater
{
    /// <summary>
    /// One version named by the update file. The update file (UTF-8 JSON at
    /// <see cref="Updater.UpdateJsonAddress"/>) is one such object or an array of them:
    /// <code>
    /// { "version": "1.3.0", "url": "ScanToolkit-1.3.0.exe", "hash": "&lt;hex digest&gt;", "prerelease": false }
    /// </code>
    /// "url" is absolute or relative to the update file's address; "hash" is the hex digest of the
    /// package with <see cref="Updater.Algorithm"/>; "prerelease" is optional (a version such as
    /// "1.3.0-beta" is a pre-release too). Names are matched without regard to case.
    /// </summary>
    public class UpdateInfo
    {
        public UpdateInfo(Version version, Uri packageAddress, string hash, bool preRelease)
        {
            Version = version ?? throw new ArgumentNullException(nameof(version));
            PackageAddress = packageAddress ?? throw new ArgumentNullException(nameof(packageAddress));
            Hash = hash ?? string.Empty;
            PreRelease = preRelease;
        }

        /// <summary>The version, with all four parts (missing ones are 0).</summary>
        public Version Version { get; }

        /// <summary>Where the package is downloaded from.</summary>
        public Uri PackageAddress { get; }

        /// <summary>The package's digest as hex text.</summary>
        public string Hash { get; }

        public bool PreRelease { get; }

        /// <summary>Reads every entry of an update file fetched from <paramref name="baseAddress"/>.</summary>
        public static IList<UpdateInfo> ParseList(string json, Uri baseAddress)
        {
            var root = new JavaScriptSerializer().DeserializeObject(json);
            var list = new List<UpdateInfo>();
            if (root is IDictionary<string, object> single)
            {
                list.Add(Parse(single, baseAddress));
            }
            else if (root is IEnumerable items && !(root is string))
            {
                foreach (var item in items)
                {
                    if (!(item is IDictionary<string, object> entry))
                    {
                        throw new FormatException("An entry of the update file is not an object.");
                    }

                    list.Add(Parse(entry, baseAddress));
                }
            }
            else
            {
                throw new FormatException("The update file is neither an object nor an array.");
            }

            return list;
        }

        private static UpdateInfo Parse(IDictionary<string, object> entry, Uri baseAddress)
        {
            var versionText = Get(entry, "version") as string;
            if (string.IsNullOrWhiteSpace(versionText))
            {
                throw new FormatException("An entry of the update file has no \"version\".");
            }

            var url = Get(entry, "url") as string;
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new FormatException($"Version {versionText} of the update file has no \"url\".");
            }

            var version = ParseVersion(versionText, out var preReleaseSuffix);
            var preRelease = preReleaseSuffix || Get(entry, "prerelease") is bool flag && flag;
            var address = new Uri(baseAddress, url.Trim());
            return new UpdateInfo(version, address, Get(entry, "hash") as string, preRelease);
        }

        private static object Get(IDictionary<string, object> entry, string name)
        {
            foreach (var pair in entry)
            {
                if (string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return pair.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// "1.3", "v1.3.0", "1.3.0-beta.2" or "1.3.0+build" to a four-part version; a "-" suffix
        /// marks a pre-release.
        /// </summary>
        internal static Version ParseVersion(string text, out bool preRelease)
        {
            var value = text.Trim();
            if (value.StartsWith("v", StringComparison.OrdinalIgnoreCase))
            {
                value = value.Substring(1);
            }

            var plus = value.IndexOf('+');
            if (plus >= 0)
            {
                value = value.Substring(0, plus);
            }

            var dash = value.IndexOf('-');
            preRelease = dash >= 0;
            if (dash >= 0)
            {
                value = value.Substring(0, dash);
            }

            if (!value.Contains("."))
            {
                value += ".0";
            }

            return Normalize(Version.Parse(value));
        }

        /// <summary>Fills the missing parts with 0, so that 1.3 and 1.3.0.0 compare equal.</summary>
        internal static Version Normalize(Version version)
        {
            return version == null
                ? null
                : new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
        }
    }
}
