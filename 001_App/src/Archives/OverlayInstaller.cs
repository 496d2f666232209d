using App.Launcher;
using App.Strings;

namespace App.Archives;

internal static class OverlayInstaller
{
    /// <summary>
    /// Readies the game folder for the overlay at start-up: a protected session or mirror mount
    /// that an earlier run left behind is put back from its journal before anything mounts again.
    /// </summary>
    internal static void Install(string? dataDirectory)
    {
        string root = Path.GetFullPath(dataDirectory ?? LauncherFiles.DataDirectory);
        string? gameRoot = JsonConfig.LoadOrCreate<LauncherSettings>(Path.Combine(root, StringTable.Text253()), LauncherFiles.AppendLog).GameRoot;
        if (gameRoot == null || !LauncherFiles.IsValidGameRoot(gameRoot))
            return;

        ProtectedSession.RestoreSafely(Path.Combine(root, StringTable.Text331()), gameRoot);
        VfsMount.Recover(Path.Combine(root, StringTable.Text330()), gameRoot, root);
    }
}
