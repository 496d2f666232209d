using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace App.Archives;

/// <summary>
/// The journal of a protected session: the root it was opened under, the folder that holds the
/// backups, the mount target and the mount it made, with their states, so that a later run can
/// put the game's folders back.
/// </summary>
internal sealed class OverlayConfig
{
    [JsonPropertyName("GameRoot")]
    public string GameRoot { get; set; } = string.Empty;

    [JsonPropertyName("BackupRoot")]
    public string BackupRoot { get; set; } = string.Empty;

    [JsonPropertyName("VfsTarget")]
    public string VfsTarget { get; set; } = string.Empty;

    [JsonPropertyName("State")]
    public string State { get; set; } = string.Empty;

    [JsonPropertyName("Mounts")]
    public List<MountRecord> Mounts { get; set; } = [];
}

/// <summary>
/// One mount of a protected session: the package prefix it serves, the folder it covers, where
/// that folder's previous content was moved and whether there was any.
/// </summary>
internal sealed class MountRecord
{
    [JsonPropertyName("Prefix")]
    public string Prefix { get; set; } = string.Empty;

    [JsonPropertyName("Target")]
    public string Target { get; set; } = string.Empty;

    [JsonPropertyName("Backup")]
    public string Backup { get; set; } = string.Empty;

    [JsonPropertyName("HadTarget")]
    public bool HadTarget { get; set; }

    [JsonPropertyName("State")]
    public string State { get; set; } = string.Empty;
}
