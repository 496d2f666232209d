using App.Archives;
using App.Strings;

namespace App.Launcher;

internal static class UpdatePackageLoader
{
    /// <summary>
    /// The detached updater trusts its arguments only when the signed catalog, fetched afresh,
    /// offers that same version, size and SHA-256, and the package on disk matches them.
    /// </summary>
    internal static void Verify(string path, string expectedHash, long expectedSize, string version, Func<UpdateManifest> loadCatalog)
    {
        LauncherUpdateInfo update = UpdateSource.GetLauncherUpdate(loadCatalog());
        update.Validate();
        if (update.Version != version || update.SizeBytes != expectedSize
            || !string.Equals(update.Sha256, expectedHash, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidDataException(StringTable.GetString542());
        }

        using Updater.LockedStream package = Updater.OpenVerifiedPackage(path, expectedHash, expectedSize);
    }
}
