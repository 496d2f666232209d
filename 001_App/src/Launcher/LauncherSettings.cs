/*
 * Persisted launcher options that LauncherFiles reads and writes as JSON; each property's JSON
 * name is fixed by attribute, so renaming a C# property does not change the stored key.
 */
namespace App.Launcher;

using System.Text.Json.Serialization;
using App.Strings;

public sealed class LauncherSettings
{
    [JsonPropertyName("GameRoot")]
    public string GameRoot { get; set; } = StringTable.Text017();

    [JsonPropertyName("UseGateway")]
    public bool UseGateway { get; set; }

    /// <summary>
    /// Its default matches the fallback LoadSettings applies, so a fresh object and a repaired file
    /// agree.
    /// </summary>
    [JsonPropertyName("RemoteCatalogUrl")]
    public string RemoteCatalogUrl { get; set; } = StringTable.Text252();

    [JsonPropertyName("NewsFeedUrl")]
    public string NewsFeedUrl { get; set; } = StringTable.Text017();

    [JsonPropertyName("ServerStatusUrl")]
    public string ServerStatusUrl { get; set; } = StringTable.Text017();

    [JsonPropertyName("LastReadNewsId")]
    public string LastReadNewsId { get; set; } = StringTable.Text017();

    /// <summary>
    /// Initializers serve as defaults for properties absent from the stored JSON; this one and
    /// EnableAnimations default to true.
    /// </summary>
    [JsonPropertyName("MinimizeWhilePlaying")]
    public bool MinimizeWhilePlaying { get; set; } = true;

    [JsonPropertyName("ShowDiscordActivity")]
    public bool ShowDiscordActivity { get; set; }

    [JsonPropertyName("EnableAnimations")]
    public bool EnableAnimations { get; set; } = true;

    [JsonPropertyName("EnableProtectedModVfs")]
    public bool EnableProtectedModVfs { get; set; }

    /// <summary>
    /// LoadSettings replaces this with a new GUID, and saves, whenever the stored value fails
    /// Guid.TryParse.
    /// </summary>
    [JsonPropertyName("InstallationId")]
    public string InstallationId { get; set; } = StringTable.Text017();

    [JsonPropertyName("TelemetryNoticeShown")]
    public bool TelemetryNoticeShown { get; set; }

    [JsonPropertyName("PrivacyNoticeVersion")]
    public int PrivacyNoticeVersion { get; set; }
}
