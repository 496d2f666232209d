/*
 * Plain JSON-serializable records: a MountManifest holds a target, cache root, state text and a
 * list of FileRecord entries, each pairing a relative path with an encrypted path, byte size and
 * SHA-256 text.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using App.Strings;

namespace App.Archives;

internal sealed class FileRecord
{
    /// <summary>
    /// The attribute pins the JSON key, so renaming the property keeps existing manifests readable.
    /// </summary>
    [JsonPropertyName("RelativePath")]
    public string RelativePath { get; set; } = StringTable.Text017();

    [JsonPropertyName("EncryptedPath")]
    public string EncryptedPath { get; set; } = StringTable.Text017();

    [JsonPropertyName("SizeBytes")]
    public long SizeBytes { get; set; }

    [JsonPropertyName("Sha256")]
    public string Sha256 { get; set; } = StringTable.Text017();
}

internal sealed class MountManifest
{
    [JsonPropertyName("Target")]
    public string Target { get; set; } = StringTable.Text017();

    [JsonPropertyName("CacheRoot")]
    public string CacheRoot { get; set; } = StringTable.Text017();

    [JsonPropertyName("State")]
    public string State { get; set; } = StringTable.GetString610();

    /// <summary>
    /// Starts as an empty list rather than null, so records can be added without a null check.
    /// </summary>
    [JsonPropertyName("Files")]
    public List<FileRecord> Files { get; set; } = [];
}
