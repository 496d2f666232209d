/*
 * Describes the optional runtime bundle in the manifest. Validate applies the same name, size,
 * hash and URL rules as the other entries, but the name is also checked against one allowed
 * extension. ToModFileEntry copies the fields so the bundle can be handled like a mod file.
 */
using System;
using System.IO;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using App.Strings;

namespace App.Launcher;

/// <summary>
/// Server-supplied runtime bundle metadata. DownloadUrl is optional.
/// </summary>
public sealed class RuntimeBundleInfo
{
    [JsonPropertyName("FileName")] public string FileName { get; set; } = StringTable.Text017();

    [JsonPropertyName("SizeBytes")] public long SizeBytes { get; set; }

    [JsonPropertyName("Sha256")] public string Sha256 { get; set; } = StringTable.Text017();

    [JsonPropertyName("DownloadUrl")] public string? DownloadUrl { get; set; }

    public void Validate()
    {
        LauncherFiles.GetSafeFilePathWithExtensions(AppContext.BaseDirectory, FileName, new[] { StringTable.Text029() });
        if (SizeBytes <= 0 || !Regex.IsMatch(Sha256 ?? StringTable.Text017(), StringTable.Text166()))
            throw new InvalidDataException(StringTable.GetString544());

        // A null, empty or whitespace URL skips every URL check, so an absent URL is accepted.
        if (!string.IsNullOrWhiteSpace(DownloadUrl))
        {
            if (
                !Uri.TryCreate(DownloadUrl, UriKind.Absolute, out Uri parsedUrl) ||
                parsedUrl.Scheme != StringTable.Text123() ||
                !string.IsNullOrEmpty(parsedUrl.UserInfo) ||
                !LauncherUpdateInfo.IsAllowedHost(parsedUrl.Host)
            )
                throw new InvalidDataException(StringTable.GetString545());
        }
    }

    public ModFileEntry ToModFileEntry()
    {
        // Values are assigned as they are, with no revalidation in this method.
        return new ModFileEntry
        {
            FileName = FileName,
            SizeBytes = SizeBytes,
            Sha256 = Sha256,
            DownloadUrl = DownloadUrl
        };
    }
}
