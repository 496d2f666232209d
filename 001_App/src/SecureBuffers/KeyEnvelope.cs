using System.Text.Json.Serialization;

namespace SecureBuffers;

/// <summary>
/// A key that the control server sealed to this device's key: the server's ephemeral public key,
/// and the nonce, ciphertext and tag of the sealed key. The native component opens it.
/// </summary>
internal sealed class KeyEnvelope
{
    [JsonPropertyName("ephemeral_public_key")]
    public byte[] EphemeralPublicKey { get; init; } = [];

    [JsonPropertyName("nonce")]
    public byte[] Nonce { get; init; } = [];

    [JsonPropertyName("ciphertext")]
    public byte[] Ciphertext { get; init; } = [];

    [JsonPropertyName("tag")]
    public byte[] Tag { get; init; } = [];
}
