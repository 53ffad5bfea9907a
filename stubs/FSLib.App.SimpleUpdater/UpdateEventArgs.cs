// Stand-in for the updater library, which is not served here; the update server is outside.

using System;

namespace FSLib.App.SimpleUpdater
{
    /// <summary>The end of <see cref="Updater.CheckForUpdate"/>.</summary>
    public class UpdateCheckedEventArgs : EventArgs
    {
        public UpdateCheckedEventArgs(bool updateFound, UpdateInfo latestVersion, Exception error)
        {
            UpdateFound = updateFound;
            LatestVersion = latestVersion;
            Error = error;
        }

        /// <summary>True when <see cref="LatestVersion"/> is newer than the running version.</summary>
        public bool UpdateFound { get; }

        /// <summary>The newest version this updater may install, or null.</summary>
        public UpdateInfo LatestVersion { get; }

        /// <summary>Why the update file could not be read, or null when it was.</summary>
        public Exception Error { get; }
    }

    /// <summary>A package downloaded and checked by <see cref="Updater.DownloadUpdate"/>.</summary>
    public class UpdateDownloadedEventArgs : EventArgs
    {
        public UpdateDownloadedEventArgs(UpdateInfo version, string packagePath)
        {
            Version = version;
            PackagePath = packagePath;
        }

        public UpdateInfo Version { get; }

        /// <summary>The package file, whose hash matched.</summary>
        public string PackagePath { get; }
    }
}
