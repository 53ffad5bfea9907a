// Stand-in for the updater library, which is not served here; the update server is outside.

namespace FSLib.App.SimpleUpdater
{
    /// <summary>The hash the update file gives for the package, checked after the download.</summary>
    public enum SHAAlgorithm
    {
        Sha1,
        Sha256,
        Sha384,
        Sha512
    }
}
