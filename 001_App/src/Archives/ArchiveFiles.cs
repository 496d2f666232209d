using System.Linq;
using System.Threading.Tasks;
using App.Launcher;
using App.Strings;

namespace App.Archives;

internal static class ArchiveFiles
{
    /// <summary>
    /// Checks the mod files that an interrupted install wrote into the game, as listed by the
    /// catalog saved at verifyListPath. The list is removed once every file is intact; otherwise
    /// it stays, and the failed files are reported, so that the install is not taken as done.
    /// </summary>
    internal static async Task VerifyFilesAsync(string gameRoot, string verifyListPath)
    {
        if (!File.Exists(verifyListPath))
            return;

        UpdateManifest installed = UpdateManifest.Parse(await File.ReadAllTextAsync(verifyListPath).ConfigureAwait(false));
        string modsFolder = Path.Combine(gameRoot, StringTable.Text135(), StringTable.Text268(), StringTable.Text269());
        string[] failed = (await installed.VerifyFilesAsync(modsFolder).ConfigureAwait(false))
            .Where(line => !line.StartsWith(StringTable.CachedString1137() + StringTable.Text332(), StringComparison.Ordinal))
            .ToArray();
        if (failed.Length > 0)
            throw new InvalidDataException(string.Join(Environment.NewLine, failed));

        File.Delete(verifyListPath);
    }
}
