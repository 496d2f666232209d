/*
 * Holds the JSON-mapped description of the package's launch executable: its bare file name, the
 * container holding it, its byte size and its SHA-256 hex digest, all checked by
 * ManifestSerializer.ValidateBootstrap.
 */
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text.Json.Serialization;
using Microsoft.Win32.SafeHandles;

namespace App.Launcher;

public sealed class BootstrapEntry
{
    [JsonPropertyName("FileName")]
    public string FileName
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
