/*
 * Reads the launcher's update manifest from JSON, validates it field by field, then passes it to
 * CatalogSigning.VerifySignature. Load and LoadDefault pick the session file in the data directory
 * or fall back to the bundled file beside the executable; only Load merges an overlay. Validate
 * hands per-entry rules to each entry type. VerifyFilesAsync revalidates, then compares installed
 * files with the listed sizes and hashes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using App.Strings;

namespace App.Launcher;

/// <summary>
/// Top-level update manifest.
/// </summary>
public sealed class UpdateManifest
{
    [JsonPropertyName("SchemaVersion")] public int SchemaVersion { get; set; }

    [JsonPropertyName("Version")] public string Version { get; set; } = StringTable.Text017();

    [JsonPropertyName("Mods")]
    public List<ModFileEntry> Mods { get; set; } = new List<ModFileEntry>();

    [JsonPropertyName("RuntimeBundle")] public RuntimeBundleInfo? RuntimeBundle { get; set; }

    /// <summary>
    /// Optional self-update entry.
    /// </summary>
    [JsonPropertyName("LauncherUpdate")] public LauncherUpdateInfo? LauncherUpdate { get; set; }

    [JsonPropertyName("NewsFeedUrl")] public string? NewsFeedUrl { get; set; }

    [JsonPropertyName("Signature")] public string? Signature { get; set; }

    /// <summary>
    /// Load a manifest from a path on disk. If <paramref name="path"/> is null,
    /// the session manifest is used when present, otherwise the bundled
    /// manifest. A session manifest is merged with an overlay manifest if one
    /// exists.
    /// </summary>
    public static UpdateManifest Load(string? path = null)
    {
        // With no path given, the session file in the data directory wins over the bundled file
        // next to the executable.
        if (path == null)
        {
            var sessionPath = Path.Combine(
                LauncherFiles.DataDirectory,
                StringTable.Text131());
            path = File.Exists(sessionPath)
                ? sessionPath
                : Path.Combine(AppContext.BaseDirectory, StringTable.Text128());
        }

        var manifest = Parse(File.ReadAllText(path));
        manifest.Validate();
        CatalogSigning.VerifySignature(manifest);

        // The test is on the file-name suffix, so an explicit caller path ending in the same name
        // also triggers the overlay merge.
        if (
            path.EndsWith(StringTable.Text131(), StringComparison.OrdinalIgnoreCase)
        )
        {
            var overlayPath = Path.Combine(
                LauncherFiles.DataDirectory,
                StringTable.Text133());
            if (File.Exists(overlayPath))
            {
                var overlayManifest = Parse(
                    File.ReadAllText(overlayPath));
                overlayManifest.Validate();
                CatalogSigning.VerifySignature(overlayManifest);
                // Each catalog is validated and verified separately before merging; the merged
                // result is not revalidated here.
                return CatalogClient.MergeCatalogs(manifest, overlayManifest);
            }
        }

        return manifest;
    }

    /// <summary>
    /// Load the last persisted manifest, or the bundled one if none exists.
    /// </summary>
    public static UpdateManifest LoadDefault()
    {
        // Same file choice as Load with no path, but no overlay merge is attempted.
        var cachePath = Path.Combine(LauncherFiles.DataDirectory,
            StringTable.Text131());
        var path = File.Exists(cachePath)
            ? cachePath
            : Path.Combine(AppContext.BaseDirectory, StringTable.Text128());
        var manifest = Parse(File.ReadAllText(path));
        manifest.Validate();
        CatalogSigning.VerifySignature(manifest);
        return manifest;
    }

    public static UpdateManifest Parse(string json)
    {
        // A JSON literal null deserializes to null and becomes InvalidDataException; malformed
        // JSON propagates as JsonException.
        return JsonSerializer.Deserialize<UpdateManifest>(json)
               ?? throw new InvalidDataException(StringTable.GetString546());
    }

    public void Validate()
    {
        // Only schema 1 is accepted, and the mod list is capped at 10,000 entries, so 10,001
        // entries fail before any entry is checked.
        if (SchemaVersion != 1 || string.IsNullOrWhiteSpace(Version) || Mods == null || Mods.Count > 10_000)
            throw new InvalidDataException(StringTable.GetString547());

        // Case-insensitive, so two entries that differ only in letter case count as duplicates.
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in Mods)
        {
            if (item == null)
                throw new InvalidDataException(StringTable.GetString548());
            item.Validate();
            if (!names.Add(item.FileName))
                throw new InvalidDataException(StringTable.GetString541());
            // Unlike RuntimeBundle, an empty string here is not skipped and fails the absolute-URI
            // parse.
            if (item.DownloadUrl != null)
            {
                if (
                    !Uri.TryCreate(item.DownloadUrl, UriKind.Absolute, out Uri parsedModUrl) ||
                    parsedModUrl.Scheme != StringTable.Text123() ||
                    !string.IsNullOrEmpty(parsedModUrl.UserInfo) ||
                    !LauncherUpdateInfo.IsAllowedHost(parsedModUrl.Host)
                )
                    throw new InvalidDataException(StringTable.GetString549());
            }
        }

        RuntimeBundle?.Validate();
        LauncherUpdate?.Validate();
        if (!string.IsNullOrWhiteSpace(NewsFeedUrl))
        {
            if (
                !Uri.TryCreate(NewsFeedUrl, UriKind.Absolute, out Uri parsedNewsUrl) ||
                parsedNewsUrl.Scheme != StringTable.Text123() ||
                !string.IsNullOrEmpty(parsedNewsUrl.UserInfo) ||
                !LauncherUpdateInfo.IsAllowedHost(parsedNewsUrl.Host)
            )
                throw new InvalidDataException(StringTable.GetString550());
        }
    }

    /// <summary>
    /// Checks every mod entry against <paramref name="installDir"/> and
    /// returns one status line per entry.
    /// </summary>
    public async Task<List<string>> VerifyFilesAsync(string installDir)
    {
        // Revalidating first ensures Mods is non-null and names are unique before paths are built
        // from them.
        Validate();
        var results = new List<string>();

        foreach (var item in Mods)
        {
            var local = LauncherFiles.GetSafeFilePath(installDir, item.FileName);
            if (!File.Exists(local))
            {
                results.Add(string.Concat(StringTable.CachedString1134(), item.FileName));
                continue;
            }

            // Linked files are reported instead of read, so size and hash are never taken through
            // a reparse point.
            if ((File.GetAttributes(local) & FileAttributes.ReparsePoint) != 0)
            {
                results.Add(string.Concat(StringTable.CachedString1135(), item.FileName));
                continue;
            }

            // Size is compared first, and && skips hashing when the lengths differ. The hash
            // comparison ignores case.
            var ok = new FileInfo(local).Length == item.SizeBytes &&
                     string.Equals(await LauncherFiles.ComputeFileHashAsync(local).ConfigureAwait(false), item.Sha256,
                         StringComparison.OrdinalIgnoreCase);

            // One line per entry, in Mods order: a status prefix, a string-table separator, then
            // the file name.
            results.Add(string.Concat(ok ? StringTable.CachedString1137() : StringTable.CachedString1136(), StringTable.Text332(),
                item.FileName));
        }

        return results;
    }
}
