/*
 * Holds the player session that the session request returns, mapped from snake_case JSON fields.
 */
using System;
using System.Text.Json.Serialization;

namespace App.Launcher;

internal sealed record SessionInfo
{
    [JsonPropertyName("online")]
    public bool Online { get; init; }

    [JsonPropertyName("player_session_token")]
    public string? SessionToken { get; init; }

    [JsonPropertyName("player_session_expires_at")]
    public DateTimeOffset? ExpiresAt { get; init; }
}
