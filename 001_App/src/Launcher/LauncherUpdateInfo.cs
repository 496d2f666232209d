/*
 * Holds a launcher self-update entry read from JSON. Validate rejects it unless the version
 * parses, the file name equals one fixed string-table value, the size is positive and the hash
 * matches a string-table pattern. It also requires the download URL to be absolute, with the
 * required scheme, no user info and the single permitted host.
 */
using System;
using System.IO;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using App.Strings;

namespace App.Launcher;

/// <summary>
/// Metadata for a newer launcher executable made available by the server.
/// </summary>
public sealed class LauncherUpdateInfo
{
    [JsonPropertyName("Version")] public string Version { get; set; } = StringTable.Text017();

    [JsonPropertyName("FileName")] public string FileName { get; set; } = StringTable.Text295();

    [JsonPropertyName("SizeBytes")] public long SizeBytes { get; set; }

    [JsonPropertyName("Sha256")] public string Sha256 { get; set; } = StringTable.Text017();

    /// <summary>
    /// Launcher executables may only be downloaded from the launcher web host.
    /// </summary>
    [JsonPropertyName("DownloadUrl")]
    public string DownloadUrl { get; set; } = StringTable.Text017();

    public void Validate()
    {
        // A null Sha256 falls back to a string-table default before matching, so Regex.IsMatch is
        // never handed null.
        if (!System.Version.TryParse(Version, out _) ||
            FileName != StringTable.Text295() ||
            SizeBytes <= 0 ||
            !Regex.IsMatch(Sha256 ?? StringTable.Text017(), StringTable.Text166())
        )
            throw new InvalidDataException(StringTable.GetString542());

        if (
            !Uri.TryCreate(DownloadUrl, UriKind.Absolute, out Uri parsedUrl) ||
            parsedUrl.Scheme != StringTable.Text123() ||
            !string.IsNullOrEmpty(parsedUrl.UserInfo) ||
            !IsAllowedHost(parsedUrl.Host)
        )
            throw new InvalidDataException(StringTable.GetString543());
    }

    /// <summary>
    /// Ordinal, case-insensitive match against one fixed host; the other manifest types reuse it
    /// for their URL checks.
    /// </summary>
    internal static bool IsAllowedHost(string host)
    {
        return host.Equals(
            StringTable.Text124(),
            StringComparison.OrdinalIgnoreCase);
    }
}
