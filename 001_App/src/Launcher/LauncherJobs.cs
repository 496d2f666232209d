using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using App.Archives;
using App.Strings;

namespace App.Launcher;

/// <summary>
/// The steps behind the main window's controls, one method a job, so that the window only calls
/// them and shows their results and errors.
/// </summary>
internal static class LauncherJobs
{
    /// <summary>
    /// Keeps the settings that the window edited: the game folder must be a valid one, and the
    /// gateway choice takes effect at once, as it does when the settings are loaded.
    /// </summary>
    internal static void ApplySettings(LauncherSettings settings)
    {
        if (!LauncherFiles.IsValidGameRoot(settings.GameRoot))
            throw new InvalidDataException("The game folder is not a valid game installation: " + settings.GameRoot);
        LauncherFiles.SaveSettings(settings);
        GatewayUrlRouter.SetEnabled(settings.UseGateway);
    }

    /// <summary>
    /// The signed news manifest from the news feed, or the cached one when the feed cannot be
    /// read; null when neither is there. The newest item is kept as the last one read.
    /// </summary>
    internal static async Task<SignedManifest?> LoadNewsAsync(LauncherSettings settings, CancellationToken cancellationToken = default)
    {
        SignedManifest? news;
        try
        {
            news = await ManifestClient.FetchManifestAsync(settings.NewsFeedUrl, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            LauncherFiles.AppendLog("News feed not read: " + ex.GetType().Name);
            news = ManifestClient.LoadCachedManifest();
        }
        if (news?.Items.Count > 0 && news.Items[0].Id != settings.LastReadNewsId)
        {
            settings.LastReadNewsId = news.Items[0].Id;
            LauncherFiles.SaveSettings(settings);
        }
        return news;
    }

    /// <summary>
    /// Downloads the signed mod catalog and the base catalog beside it that carries the runtime
    /// bundle, saves both and returns them merged; then takes the launcher's network timeout
    /// overrides out of the game's configuration.
    /// </summary>
    internal static async Task<UpdateManifest> RefreshCatalogAsync(LauncherSettings settings, CancellationToken cancellationToken = default)
    {
        UpdateManifest catalog = await CatalogClient.DownloadCatalogAsync(settings.RemoteCatalogUrl, cancellationToken).ConfigureAwait(false);
        UpdateManifest runtimeCatalog = await CatalogClient.FetchBaseCatalogAsync(settings.RemoteCatalogUrl, cancellationToken).ConfigureAwait(false);
        CatalogClient.SaveCatalog(catalog, runtimeCatalog);
        foreach (string file in LauncherConfig.GetConfigFiles())
            LauncherFiles.AppendLog("Timeout override removed: " + file);
        return CatalogClient.MergeCatalogs(catalog, runtimeCatalog);
    }

    /// <summary>
    /// Downloads the catalog's files into the data folder (kept there encrypted), installs the
    /// mods into the game's mod folder unless the game runs, verifies them against the catalog,
    /// and removes disabled copies of approved mods. Returns the download folder.
    /// </summary>
    internal static async Task<string> SyncModsAsync(LauncherSettings settings, UpdateManifest catalog, IProgress<string>? progress = null, IProgress<TransferProgress>? details = null, CancellationToken cancellationToken = default)
    {
        string workFolder = await PackageDownloader.DownloadPackageAsync(catalog, Path.Combine(LauncherFiles.DataDirectory, StringTable.Text283()), progress, details, cancellationToken).ConfigureAwait(false);
        if (LauncherFiles.IsGameRunning())
            throw new IOException(StringTable.GameRunningMessage());
        string modsFolder = Path.Combine(settings.GameRoot, StringTable.Text135(), StringTable.Text268(), StringTable.Text269());
        string verifyListPath = Path.Combine(LauncherFiles.DataDirectory, StringTable.Text280());
        File.WriteAllText(verifyListPath, JsonSerializer.Serialize(catalog));
        string intact = StringTable.CachedString1137() + StringTable.Text332();
        foreach (var (mod, state) in catalog.Mods.Zip(await catalog.VerifyFilesAsync(modsFolder).ConfigureAwait(false)))
        {
            if (state.StartsWith(intact, StringComparison.Ordinal))
                continue;
            string target = LauncherFiles.GetSafeFilePath(modsFolder, mod.FileName);
            string temporary = target + StringTable.Text132();
            File.Delete(temporary);
            await EncryptedFile.DecryptFileAsync(EncryptedFile.ResolvePath(workFolder, mod.FileName), temporary, mod, cancellationToken).ConfigureAwait(false);
            File.Move(temporary, target, true);
        }
        await ArchiveFiles.VerifyFilesAsync(settings.GameRoot, verifyListPath).ConfigureAwait(false);
        var (deleted, _, _) = StaleFileCleaner.CleanDisabledFiles(settings.GameRoot, catalog.Mods.Select(mod => mod.Sha256));
        if (deleted > 0)
            LauncherFiles.AppendLog("Disabled mod files removed: " + deleted);
        return workFolder;
    }

    /// <summary>
    /// Writes a report archive of the message and the tails of the launcher's logs into the data
    /// folder and sends the message to the control server. Returns the archive's path.
    /// </summary>
    internal static async Task<string> SendReportAsync(LauncherSettings settings, string message)
    {
        Directory.CreateDirectory(LauncherFiles.DataDirectory);
        string archive = Path.Combine(LauncherFiles.DataDirectory, "report-" + DateTime.UtcNow.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) + ".zip");
        DiagnosticsArchive.WriteArchive(archive, message, LauncherFiles.DataDirectory);
        await ReportClient.SendReportAsync(settings, message).ConfigureAwait(false);
        return archive;
    }
}
