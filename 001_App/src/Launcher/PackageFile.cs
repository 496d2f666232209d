/*
 * Describes one packaged file for JSON: its forward-slash relative path, its container name, its
 * byte size and its SHA-256 hex. ManifestSerializer.ValidateFiles checks each entry and the set as
 * a whole.
 */
using System.Text.Json.Serialization;

namespace App.Launcher;

public sealed class PackageFile
{
    [JsonPropertyName("RelativePath")]
    public string RelativePath
    {
        get;

        set;
    } = string.Empty;

    [JsonPropertyName("ContainerId")]
    public string ContainerId
    {
        get;

        set;
    } = string.Empty;

    [JsonPropertyName("SizeBytes")]
    public long SizeBytes
    {
        get;

        set;
    }

    [JsonPropertyName("Sha256")]
    public string Sha256
    {
        get;

        set;
    } = string.Empty;
}
