/*
 * Encrypts files at rest with AES-GCM under a random 256-bit key that is stored on disk wrapped by
 * Windows DPAPI for the current user. EncryptFileAsync writes a magic header, nonce, tag, length
 * and ciphertext. ReadAndDecryptAsync checks that header and decrypts. The two verify methods hash
 * the decrypted bytes against a ModFileEntry's size and SHA-256. Each encrypt or decrypt call
 * loads the key again through LoadOrCreateKey.
 */
using System.Security.Cryptography;
using App.Strings;

namespace App.Launcher;

internal static class FileCipher
{
    public static string BuildPath(string folder, string name) => Path.Combine(Path.GetFullPath(folder), name + StringTable.Text012());

    /// <summary>
    /// Serves as the file header and as GCM associated data, so changing it makes every existing
    /// file unreadable.
    /// </summary>
    private static readonly byte[] Magic = System.Text.Encoding.ASCII.GetBytes(StringTable.Text096());
    /// <summary>
    /// DPAPI entropy must be identical for Protect and Unprotect, or the stored key cannot be
    /// unwrapped.
    /// </summary>
    private static readonly byte[] Entropy = SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(StringTable.Text097()));

    private static byte[] LoadOrCreateKey()
    {
        Directory.CreateDirectory(LauncherFiles.DataDirectory);
        var keyPath = Path.Combine(LauncherFiles.DataDirectory, StringTable.Text093());
        if (File.Exists(keyPath))
            return ProtectedData.Unprotect(File.ReadAllBytes(keyPath), Entropy, DataProtectionScope.CurrentUser);
        // 32 bytes selects AES-256.
        var key = RandomNumberGenerator.GetBytes(32);
        var protectedKey = ProtectedData.Protect(key, Entropy, DataProtectionScope.CurrentUser);
        // Writes to a uniquely named temp file and then moves it, so the key file never appears
        // half-written.
        var tempPath = keyPath + StringTable.Text027() + Guid.NewGuid().ToString(StringTable.Text094()) + StringTable.Text095();
        File.WriteAllBytes(tempPath, protectedKey);
        try
        {
            // The move fails with IOException if another caller already created the key file.
            File.Move(tempPath, keyPath);
        }
        catch(IOException)
        {
            // Discards this key and uses the one already on disk, so concurrent callers end up
            // with the same key.
            File.Delete(tempPath);
            return ProtectedData.Unprotect(File.ReadAllBytes(keyPath), Entropy, DataProtectionScope.CurrentUser);
        }

        return key;
    }

    // File layout: magic || nonce(12) || tag(16) || plaintext length(8) || ciphertext.
    // The stored length is checked against the total file length when reading.
    public static async Task EncryptFileAsync(string sourcePath, string destinationPath, CancellationToken token = default)
    {
        var plain = await File.ReadAllBytesAsync(sourcePath, token).ConfigureAwait(false);
        // A new random 12-byte nonce for every file, so the same key is never reused with the same
        // nonce.
        var nonce = RandomNumberGenerator.GetBytes(12);
        var cipher = new byte[plain.Length];
        var tag = new byte[16];
        using(var aes = new AesGcm(LoadOrCreateKey(), 16)) aes.Encrypt(nonce, plain, cipher, tag, Magic);
        // CreateNew throws if the destination already exists instead of overwriting it.
        await using(var stream = new FileStream(destinationPath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
        {
            await stream.WriteAsync(Magic, token);
            await stream.WriteAsync(nonce, token);
            await stream.WriteAsync(tag, token);
            // Written with BitConverter and read back with BitConverter.ToInt64, so both sides use
            // the same byte order.
            await stream.WriteAsync(BitConverter.GetBytes((long)plain.Length), token);
            await stream.WriteAsync(cipher, token);
            CryptographicOperations.ZeroMemory(plain);
        }
    }

    // Decrypts into an exact-size array with no trailing pad, so callers can hash the result directly.
    private static async Task<byte[]> ReadAndDecryptAsync(string sourcePath, CancellationToken token)
    {
        var data = await File.ReadAllBytesAsync(sourcePath, token).ConfigureAwait(false);
        // Magic plus 12 nonce, 16 tag and 8 length bytes; for a 4-byte magic this gives 40 bytes.
        var headerLength = Magic.Length + 12 + 16 + 8;
        if(data.Length < headerLength || !data.AsSpan(0, Magic.Length).SequenceEqual(Magic))
            throw new InvalidDataException(StringTable.GetString889());
        var length = BitConverter.ToInt64(data, Magic.Length + 28);
        // The length must exactly match the remaining bytes. With a 4-byte magic, a 1000-byte
        // plaintext needs a 1040-byte file, so truncated or padded files fail here.
        if(length < 0 || length > int.MaxValue || data.Length - headerLength != length)
            throw new InvalidDataException(StringTable.GetString890());
        var plain = new byte[(int)length];
        try
        {
            using var aes = new AesGcm(LoadOrCreateKey(), 16);
            // A wrong key, altered bytes or altered magic make the tag check throw, and nothing
            // decrypted is returned.
            aes.Decrypt(data.AsSpan(Magic.Length, 12), data.AsSpan(headerLength), data.AsSpan(Magic.Length + 12, 16), plain, Magic);
        }
        catch(CryptographicException ex)
        {
            CryptographicOperations.ZeroMemory(plain);
            throw new InvalidDataException(StringTable.GetString891(), ex);
        }

        return plain;
    }

    public static async Task<bool> VerifyIntegrityAsync(string sourcePath, ModFileEntry expected, CancellationToken token = default)
    {
        try
        {
            var plain = await ReadAndDecryptAsync(sourcePath, token).ConfigureAwait(false);
            try
            {
                // ToHexString yields uppercase hex, so the comparison ignores case.
                return plain.Length == expected.SizeBytes && Convert.ToHexString(SHA256.HashData(plain)).Equals(expected.Sha256, StringComparison.OrdinalIgnoreCase);
            }
            finally { CryptographicOperations.ZeroMemory(plain); }
        }
        catch
        {
            // Any failure, including cancellation, a missing file or bad data, is reported as
            // false.
            return false;
        }
    }

    public static async Task VerifyAndSaveAsync(string sourcePath, string destinationPath, ModFileEntry expected, CancellationToken token = default)
    {
        var plain = await ReadAndDecryptAsync(sourcePath, token).ConfigureAwait(false);
        try
        {
            // A mismatch throws before anything is written to the destination.
            if(plain.Length != expected.SizeBytes || !Convert.ToHexString(SHA256.HashData(plain)).Equals(expected.Sha256, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException(StringTable.GetString892() + expected.FileName);
            await File.WriteAllBytesAsync(destinationPath, plain, token).ConfigureAwait(false);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(plain);
        }
    }
}
