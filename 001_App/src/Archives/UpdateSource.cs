using System.Linq;
using App.Launcher;
using App.Strings;

namespace App.Archives;

internal static class UpdateSource
{
    /// <summary>The launcher update that the catalog offers; a catalog without one is invalid.</summary>
    internal static LauncherUpdateInfo GetLauncherUpdate(UpdateManifest manifest)
        => manifest.LauncherUpdate ?? throw new InvalidDataException(StringTable.GetString542());

    /// <summary>
    /// Readies the cache folder of one update version: it must not be a link, and anything in it
    /// other than the package the catalog names is left over and removed.
    /// </summary>
    internal static void PrepareCache(string cacheDirectory, UpdateManifest manifest)
    {
        ManifestStore.EnsureNotReparsePath(cacheDirectory);
        string fileName = GetLauncherUpdate(manifest).FileName;
        foreach (FileInfo file in new DirectoryInfo(cacheDirectory).GetFiles().Where(f => !string.Equals(f.Name, fileName, StringComparison.OrdinalIgnoreCase)))
        {
            file.Delete();
        }
    }
}
