/*
 * Carries a server reply about whether playback may start. System.Text.Json fills it from
 * snake_case keys, and two properties are skipped by the serializer.
 */
using System;
using System.Text.Json.Serialization;
using SecureBuffers;

namespace App.Launcher;

/// <summary>
/// As a sealed record with init-only properties, it compares by value across every property. A
/// change means making a copy with a "with" expression.
/// </summary>
internal sealed record PlaybackAuthorization
{
    /// <summary>
    /// Keys missing from the JSON leave their defaults: false for bools, null for strings and
    /// envelopes.
    /// </summary>
    [JsonPropertyName("allowed")]
    public bool IsAllowed { get; init; }
    [JsonPropertyName("token")]
    public string Token { get; init; }
    /// <summary>
    /// Being nullable, this stays null when "expires_at" is absent or null.
    /// </summary>
    [JsonPropertyName("expires_at")]
    public DateTimeOffset? ExpiresAt { get; init; }
    [JsonPropertyName("minimum_version")]
    public string MinimumVersion { get; init; }
    [JsonPropertyName("reason")]
    public string Reason { get; init; }
    [JsonPropertyName("device_key_accepted")]
    public bool DeviceKeyAccepted { get; init; }
    [JsonPropertyName("device_key_id")]
    public string DeviceKeyId { get; init; }
    [JsonPropertyName("protected_mod_access_enabled")]
    public bool ProtectedModAccessEnabled { get; init; }
    [JsonPropertyName("protected_runtime_access_enabled")]
    public bool ProtectedRuntimeAccessEnabled { get; init; }
    [JsonPropertyName("device_access_envelope")]
    public KeyEnvelope DeviceAccessEnvelope { get; init; }
    /// <summary>
    /// JsonIgnore keeps this out of the JSON, so only code can set it through init.
    /// </summary>
    [JsonIgnore]
    public string Annotation { get; init; }
    [JsonPropertyName("key_delivery_enabled")]
    public bool KeyDeliveryEnabled { get; init; }
    [JsonPropertyName("content_key_id")]
    public string ContentKeyId { get; init; }
    [JsonPropertyName("content_key_envelope")]
    public KeyEnvelope ContentKeyEnvelope { get; init; }
    [JsonPropertyName("catalog_version")]
    public string CatalogVersion { get; init; }
    [JsonPropertyName("mod_manifest_hash")]
    public string ModManifestHash { get; init; }
    /// <summary>
    /// Also ignored by JSON, so a deserialized instance leaves this null until code sets it.
    /// </summary>
    [JsonIgnore]
    public SecureBufferHandle Tag { get; init; }
}
