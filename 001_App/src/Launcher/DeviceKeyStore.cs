using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using App.Archives;
using SecureBuffers;

namespace App.Launcher;

/// <summary>
/// This device's P-256 key pair for one installation.
/// </summary>
internal sealed class DeviceKey(ECDiffieHellman key)
{
    private byte[] PublicKeyInfo => key.ExportSubjectPublicKeyInfo();

    /// <summary>Lowercase hex SHA-256 of the public key.</summary>
    public string GetKeyId() => Convert.ToHexString(SHA256.HashData(PublicKeyInfo)).ToLowerInvariant();

    public string GetPublicKey() => Convert.ToBase64String(PublicKeyInfo);

    /// <summary>Proof of possession: the public key signed with its own private key.</summary>
    public string GetKeyProof()
    {
        using ECDsa signer = ECDsa.Create(key.ExportParameters(true));
        return Convert.ToBase64String(signer.SignData(PublicKeyInfo, HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation));
    }

    internal byte[] ExportPrivateKey() => key.ExportPkcs8PrivateKey();
}

/// <summary>
/// Keeps the device key of each installation in the data directory, protected for the current
/// user, creating it on first use, and opens the envelopes that the control server seals to it
/// through a session of the native component.
/// </summary>
internal static class DeviceKeyStore
{
    private static string GetKeyPath(string installationId) => Path.Combine(LauncherFiles.DataDirectory, "device-" + Guid.Parse(installationId).ToString("N") + ".key");

    public static DeviceKey Load(string installationId)
    {
        string path = GetKeyPath(installationId);
        ECDiffieHellman key = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
        if (File.Exists(path))
        {
            byte[] stored = ProtectedData.Unprotect(File.ReadAllBytes(path), null, DataProtectionScope.CurrentUser);
            try
            {
                key.ImportPkcs8PrivateKey(stored, out _);
            }
            finally
            {
                CryptographicOperations.ZeroMemory(stored);
            }
            return new DeviceKey(key);
        }

        Directory.CreateDirectory(LauncherFiles.DataDirectory);
        string temporary = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        File.WriteAllBytes(temporary, ProtectedData.Protect(key.ExportPkcs8PrivateKey(), null, DataProtectionScope.CurrentUser));
        try
        {
            File.Move(temporary, path, false);
        }
        catch (IOException)
        {
            // Another launcher created the key first: use that one.
            File.Delete(temporary);
            key.Dispose();
            return Load(installationId);
        }
        return new DeviceKey(key);
    }

    /// <summary>
    /// Opens a device access envelope. The result is the MAC that the native session reports for
    /// the sealed secret, in hex: it proves to the server that this device opened the envelope,
    /// without the secret itself leaving the native component.
    /// </summary>
    public static string OpenEnvelope(string installationId, string deviceKeyId, KeyEnvelope envelope)
    {
        using SecureBufferHandle session = OpenEnvelope(installationId, deviceKeyId, string.Empty, envelope);
        return Convert.ToHexString(session.GetHeaderMac().Span).ToLowerInvariant();
    }

    /// <summary>
    /// Opens a content key envelope into a native session that decrypts archives under that key.
    /// </summary>
    public static SecureBufferHandle OpenEnvelope(string installationId, string deviceKeyId, string contentKeyId, KeyEnvelope envelope)
    {
        DeviceKey key = Load(installationId);
        if (!string.Equals(key.GetKeyId(), deviceKeyId, StringComparison.OrdinalIgnoreCase))
        {
            throw new CryptographicException("The envelope is sealed to another device key.");
        }

        byte[] privateKey = key.ExportPrivateKey();
        try
        {
            return NativeLoader.OpenSession(
                contentKeyId,
                Encoding.UTF8.GetBytes(installationId),
                Encoding.UTF8.GetBytes(deviceKeyId),
                privateKey,
                envelope.EphemeralPublicKey,
                envelope.Nonce,
                envelope.Ciphertext,
                envelope.Tag,
                new byte[32]);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(privateKey);
        }
    }
}
