/*
 * Holds one mod file's metadata from the manifest and checks it on demand.
 */
using System;
using System.IO;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using App.Strings;

namespace App.Launcher;

/// <summary>
/// A single server-supplied mod file.
/// </summary>
public sealed class ModFileEntry
{
    [JsonPropertyName("FileName")] public string FileName { get; set; } = StringTable.Text017();

    [JsonPropertyName("SizeBytes")] public long SizeBytes { get; set; }

    [JsonPropertyName("Sha256")] public string Sha256 { get; set; } = StringTable.Text017();

    [JsonPropertyName("DownloadUrl")] public string? DownloadUrl { get; set; }

    public void Validate()
    {
        // The resolved path is discarded; only the call's own checks on FileName matter here.
        LauncherFiles.GetSafeFilePath(AppContext.BaseDirectory, FileName);
        // DownloadUrl is not checked here; UpdateManifest.Validate checks it for each mod.
        if (SizeBytes <= 0 || Sha256 == null || !Regex.IsMatch(Sha256, StringTable.Text166()))
            throw new InvalidDataException(StringTable.GetString541());
    }
}
