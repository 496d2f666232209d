using System.Collections.Generic;
using System.Text.Json;
using App.Launcher;

namespace App.Archives;

internal static class StagedRestore
{
    /// <summary>
    /// Puts back the game files that an install moved aside. The file at restorePath maps each
    /// file's path under the game root to its backup's path beside the restore file, both
    /// relative with '/'. A backup that is already gone was put back before, and the restore file
    /// is removed once all are back.
    /// </summary>
    internal static void Apply(string restorePath, string gameRoot)
    {
        if (!File.Exists(restorePath))
            return;

        string backupRoot = Path.GetDirectoryName(Path.GetFullPath(restorePath))!;
        var entries = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(restorePath))
            ?? throw new InvalidDataException("The restore list is empty.");
        foreach (var (target, backup) in entries)
        {
            string backupPath = Path.Combine(backupRoot, ManifestSerializer.NormalizeRelativePath(backup));
            string targetPath = Path.Combine(Path.GetFullPath(gameRoot), ManifestSerializer.NormalizeRelativePath(target));
            if (!File.Exists(backupPath))
                continue;
            ManifestStore.EnsureNotReparsePath(Path.GetDirectoryName(targetPath)!);
            Directory.CreateDirectory(Path.GetDirectoryName(targetPath)!);
            File.Move(backupPath, targetPath, true);
        }

        File.Delete(restorePath);
    }
}
