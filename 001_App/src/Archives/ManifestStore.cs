using System.Threading.Tasks;

namespace App.Archives;

internal static class ManifestStore
{
    /// <summary>
    /// Throws when the path or any folder above it is a link or another reparse point, which could
    /// send the launcher's file operations somewhere else.
    /// </summary>
    internal static void EnsureNotReparsePath(string path) => ProtectedSession.EnsureNoReparsePoints(Path.GetFullPath(path));

    /// <summary>
    /// Makes the pending manifest of a finished install the one stored beside the mods: it
    /// replaces the stored one in a single move, and the pending file is then removed.
    /// </summary>
    internal static async Task ReconcileAsync(string storedManifestPath, string pendingManifestPath)
    {
        if (!File.Exists(pendingManifestPath))
            return;

        string folder = Path.GetDirectoryName(Path.GetFullPath(storedManifestPath))!;
        EnsureNotReparsePath(folder);
        Directory.CreateDirectory(folder);
        string temporary = storedManifestPath + "." + Guid.NewGuid().ToString("N") + ".tmp";
        await File.WriteAllBytesAsync(temporary, await File.ReadAllBytesAsync(pendingManifestPath).ConfigureAwait(false)).ConfigureAwait(false);
        File.Move(temporary, storedManifestPath, true);
        File.Delete(pendingManifestPath);
    }
}
