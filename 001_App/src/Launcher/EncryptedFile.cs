/*
 * Encrypts files into a chunked AES-GCM format and reads them back in one of three ways: whole to
 * a destination file, as a hash-only check against a ModFileEntry, or piecewise through
 * EncryptedFileReader for random access. Every path gets its 256-bit key from GetOrCreateKey,
 * which keeps a per-user DPAPI-protected key file in the launcher data directory, and each caller
 * zeroes its copy of the key when done. The chunked format is a header (magic, chunk size,
 * plaintext length, nonce prefix) followed by one tag-plus-ciphertext record per 4 MiB chunk. Each
 * record is sealed with a nonce and associated data derived from the header and the chunk index.
 * Files without the chunked magic fall through to a single-block legacy format that verification
 * and decryption still accept, while the reader opens only the chunked format.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using App.Strings;

namespace App.Launcher;

public static class EncryptedFile
{
    /// <summary>
    /// Marks the single-block format that DecryptBytesAsync reads; its bytes also serve as that
    /// format's associated data.
    /// </summary>
    private static readonly byte[] LegacyMagic = Encoding.ASCII.GetBytes(StringTable.Text096());
    private static readonly byte[] FileMagic = Encoding.ASCII.GetBytes(StringTable.Text098());
    /// <summary>
    /// Optional DPAPI entropy, a SHA-256 of a table string, so the stored key unprotects only when
    /// the same value is passed again.
    /// </summary>
    private static readonly byte[] KeyEntropy = SHA256.HashData(Encoding.UTF8.GetBytes(StringTable.Text097()));
    /// <summary>
    /// Plaintext bytes per chunk (4,194,304). This value is also written into every header, and
    /// readers reject any file whose header states another size.
    /// </summary>
    private const int ChunkSize = 4 * 1024 * 1024;
    private const int NoncePrefixBytes = 8;
    private const int NonceBytes = 12;
    private const int TagBytes = 16;
    /// <summary>
    /// Header bytes: the magic followed by a 4-byte chunk size, an 8-byte plaintext length and an
    /// 8-byte nonce prefix, as CreateHeader lays them out.
    /// </summary>
    private const int HeaderSize = 27;

    /// <summary>
    /// Combines the absolute staging directory with the pak name plus a fixed suffix from the
    /// string table; a relative directory is resolved against the current working directory.
    /// </summary>
    public static string ResolvePath(string stagingDirectory, string pakFileName)
    {
        return Path.Combine(Path.GetFullPath(stagingDirectory), pakFileName + StringTable.Text012());
    }

    /// <summary>
    /// Opens a reader that first runs entry validation on the name and size; the constructor then
    /// also requires the file's stated plaintext length to equal entry.SizeBytes.
    /// </summary>
    public static EncryptedFileReader OpenEntry(string path, ModFileEntry entry)
    {
        return new EncryptedFileReader(path, entry.FileName, entry.SizeBytes, true);
    }

    /// <summary>
    /// Same as OpenEntry but skips the entry validation; the length check against sizeBytes still
    /// applies.
    /// </summary>
    internal static EncryptedFileReader OpenReader(string path, string fileName, long sizeBytes)
    {
        return new EncryptedFileReader(path, fileName, sizeBytes, false);
    }

    /// <summary>
    /// Returns a fresh copy of the 32-byte key, which callers must zero. The first call generates
    /// the key and DPAPI-protects it under the current user scope; later calls unprotect the stored
    /// file, so the key is tied to the current Windows user.
    /// </summary>
    private static byte[] GetOrCreateKey()
    {
        Directory.CreateDirectory(LauncherFiles.DataDirectory);
        string keyPath = Path.Combine(LauncherFiles.DataDirectory, StringTable.Text093());
        if (File.Exists(keyPath))
            return ProtectedData.Unprotect(File.ReadAllBytes(keyPath), KeyEntropy, DataProtectionScope.CurrentUser);

        byte[] key = RandomNumberGenerator.GetBytes(32);
        byte[] protectedKey = ProtectedData.Protect(key, KeyEntropy, DataProtectionScope.CurrentUser);
        // Writing to a uniquely named temporary file and then moving it means the key file is
        // never seen half-written.
        string tempPath = keyPath + StringTable.Text027() + Guid.NewGuid().ToString(StringTable.Text094()) + StringTable.Text095();
        File.WriteAllBytes(tempPath, protectedKey);
        try
        {
            // Move with overwrite false throws IOException if the key file already exists, for
            // example when another process created it in between. The existing key then wins, so
            // both callers end up using the same key.
            File.Move(tempPath, keyPath, false);
        }
        catch (IOException)
        {
            File.Delete(tempPath);
            CryptographicOperations.ZeroMemory(key);
            return ProtectedData.Unprotect(File.ReadAllBytes(keyPath), KeyEntropy, DataProtectionScope.CurrentUser);
        }
        return key;
    }

    /// <summary>
    /// Loops because a single ReadAsync may return fewer bytes than asked; a zero-byte read before
    /// the buffer is full means the stream ended early and throws EndOfStreamException.
    /// </summary>
    private static async Task ReadExactlyAsync(Stream stream, Memory<byte> buffer, CancellationToken ct)
    {
        int total = 0;
        while (total < buffer.Length)
        {
            int read = await stream.ReadAsync(buffer.Slice(total), ct).ConfigureAwait(false);
            if (read == 0)
                throw new EndOfStreamException(StringTable.GetString898());
            total += read;
        }
    }

    /// <summary>
    /// Offsets follow the magic: the chunk size sits at FileMagic.Length, the plaintext length 4
    /// bytes later and the nonce prefix 8 bytes after that, all little-endian.
    /// </summary>
    private static byte[] CreateHeader(long plainLength, byte[] noncePrefix)
    {
        byte[] header = new byte[HeaderSize];
        FileMagic.CopyTo(header, 0);
        BinaryPrimitives.WriteInt32LittleEndian(header.AsSpan(FileMagic.Length, sizeof(int)), ChunkSize);
        BinaryPrimitives.WriteInt64LittleEndian(header.AsSpan(FileMagic.Length + sizeof(int), sizeof(long)), plainLength);
        noncePrefix.CopyTo(header, FileMagic.Length + sizeof(int) + sizeof(long));
        return header;
    }

    /// <summary>
    /// Builds the 12-byte GCM nonce from the 8-byte per-file prefix and the big-endian chunk
    /// counter; counter 1 ends the nonce with 00 00 00 01. Distinct counters make a repeat within
    /// one file impossible, and the random prefix makes repeats across files unlikely.
    /// </summary>
    private static void CreateNonce(byte[] prefix, uint counter, Span<byte> nonce)
    {
        prefix.CopyTo(nonce);
        BinaryPrimitives.WriteUInt32BigEndian(nonce[NoncePrefixBytes..], counter);
    }

    /// <summary>
    /// Associated data is the whole header followed by the big-endian chunk counter. A chunk
    /// therefore authenticates only in its original position and with an unaltered header, so
    /// swapping chunks or editing the stated length makes Decrypt fail.
    /// </summary>
    private static byte[] ConcatenateAssociatedData(byte[] associatedData, uint counter)
    {
        byte[] output = new byte[associatedData.Length + sizeof(uint)];
        associatedData.CopyTo(output, 0);
        BinaryPrimitives.WriteUInt32BigEndian(output.AsSpan(associatedData.Length), counter);
        return output;
    }

    /// <summary>
    /// Encrypts inputPath into a new chunked file at outputPath; FileMode.CreateNew makes an
    /// existing output file an error instead of overwriting it.
    /// </summary>
    public static async Task EncryptFileAsync(string inputPath, string outputPath, CancellationToken ct = default)
    {
        await using FileStream input = new(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read, ChunkSize, FileOptions.SequentialScan | FileOptions.Asynchronous);
        // The length is fixed here and written into the header, so the loop must encrypt exactly
        // this many bytes.
        long plainLength = input.Length;
        byte[] noncePrefix = RandomNumberGenerator.GetBytes(NoncePrefixBytes);
        byte[] header = CreateHeader(plainLength, noncePrefix);
        // The key is fetched only after the input opens, and the outer finally zeroes it on every
        // path.
        byte[] key = GetOrCreateKey();
        try
        {
            await using FileStream output = new(outputPath, FileMode.CreateNew, FileAccess.Write, FileShare.None, ChunkSize, FileOptions.SequentialScan | FileOptions.Asynchronous);
            // The header goes first and must be final before encryption starts, because every
            // chunk's associated data includes it.
            await output.WriteAsync(header, ct).ConfigureAwait(false);
            using AesGcm aes = new(key, TagBytes);
            byte[] plain = new byte[ChunkSize];
            byte[] cipher = new byte[ChunkSize];
            byte[] tag = new byte[TagBytes];
            try
            {
                long position = 0;
                uint counter = 0;
                // A 10 MiB input (10,485,760 bytes) gives chunks of 4 MiB, 4 MiB and 2 MiB with
                // counters 0, 1 and 2; a zero-length input writes only the header.
                while (position < plainLength)
                {
                    int length = (int)Math.Min(ChunkSize, plainLength - position);
                    int filled = 0;
                    // Fills the chunk completely; if the input shrank after its length was taken,
                    // a zero read throws EndOfStreamException.
                    while (filled < length)
                    {
                        int read = await input.ReadAsync(plain.AsMemory(filled, length - filled), ct).ConfigureAwait(false);
                        if (read == 0)
                            throw new EndOfStreamException(StringTable.GetString856());
                        filled += read;
                    }

                    byte[] nonce = new byte[NonceBytes];
                    CreateNonce(noncePrefix, counter, nonce);
                    byte[] aad = ConcatenateAssociatedData(header, counter);
                    aes.Encrypt(nonce, plain.AsSpan(0, length), cipher.AsSpan(0, length), tag, aad);
                    // Each record is the 16-byte tag followed by the ciphertext, the order in
                    // which both decrypting paths read it back.
                    await output.WriteAsync(tag, ct).ConfigureAwait(false);
                    await output.WriteAsync(cipher.AsMemory(0, length), ct).ConfigureAwait(false);
                    // Only the used part holds plaintext; the whole buffer is wiped again in the
                    // finally.
                    CryptographicOperations.ZeroMemory(plain.AsSpan(0, length));
                    position += length;
                    // Checked, so running past uint.MaxValue throws instead of wrapping back to
                    // nonce counter 0.
                    counter = checked(counter + 1);
                }

                // If one more byte can be read, the input grew after its length was taken and
                // those bytes would be left out, so this throws.
                if (await input.ReadAsync(plain.AsMemory(0, 1), ct).ConfigureAwait(false) != 0)
                    throw new IOException(StringTable.GetString856());
                await output.FlushAsync(ct).ConfigureAwait(false);
            }
            finally
            {
                CryptographicOperations.ZeroMemory(plain);
                CryptographicOperations.ZeroMemory(cipher);
                CryptographicOperations.ZeroMemory(tag);
            }
        }
        finally
        {
            CryptographicOperations.ZeroMemory(key);
        }
    }

    /// <summary>
    /// Decrypts a chunked file chunk by chunk and hashes the plaintext with SHA-256, writing it to
    /// output when output is not null. It returns the hash and the header's plaintext length, and
    /// any tag failure surfaces as InvalidDataException.
    /// </summary>
    private static async Task<(byte[] Hash, long Length)> DecryptAndHashAsync(string path, Stream? output, CancellationToken ct)
    {
        await using FileStream input = new(path, FileMode.Open, FileAccess.Read, FileShare.Read, ChunkSize, FileOptions.SequentialScan | FileOptions.Asynchronous);
        byte[] header = new byte[HeaderSize];
        await ReadExactlyAsync(input, header, ct).ConfigureAwait(false);
        if (!header.AsSpan(0, FileMagic.Length).SequenceEqual(FileMagic))
            throw new InvalidDataException(StringTable.GetString889());

        int chunkSize = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(FileMagic.Length, sizeof(int)));
        long plainLength = BinaryPrimitives.ReadInt64LittleEndian(header.AsSpan(FileMagic.Length + sizeof(int), sizeof(long)));
        if (chunkSize != ChunkSize || plainLength < 0)
            throw new InvalidDataException(StringTable.GetString897());

        // Ceiling division: plainLength 10,485,760 gives 3 chunks, so the file must be 27 +
        // 10,485,760 + 3 × 16 = 10,485,835 bytes. Checking the exact size before any chunk is
        // decrypted rejects truncated or padded files.
        long chunkCount = plainLength == 0 ? 0 : checked(plainLength + chunkSize - 1) / chunkSize;
        long expectedLength = checked(HeaderSize + plainLength + chunkCount * TagBytes);
        if (input.Length != expectedLength)
            throw new InvalidDataException(StringTable.GetString890());

        byte[] noncePrefix = header.AsSpan(FileMagic.Length + sizeof(int) + sizeof(long), NoncePrefixBytes).ToArray();
        byte[] key = GetOrCreateKey();
        using IncrementalHash hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        try
        {
            using AesGcm aes = new(key, TagBytes);
            byte[] cipher = new byte[ChunkSize];
            byte[] plain = new byte[ChunkSize];
            byte[] tag = new byte[TagBytes];
            try
            {
                long position = 0;
                uint counter = 0;
                while (position < plainLength)
                {
                    // The last chunk may be short; every earlier one is exactly chunkSize.
                    int length = (int)Math.Min(chunkSize, plainLength - position);
                    await ReadExactlyAsync(input, tag, ct).ConfigureAwait(false);
                    await ReadExactlyAsync(input, cipher.AsMemory(0, length), ct).ConfigureAwait(false);
                    byte[] nonce = new byte[NonceBytes];
                    CreateNonce(noncePrefix, counter, nonce);
                    byte[] aad = ConcatenateAssociatedData(header, counter);
                    try
                    {
                        aes.Decrypt(nonce, cipher.AsSpan(0, length), tag, plain.AsSpan(0, length), aad);
                    }
                    catch (CryptographicException exception)
                    {
                        throw new InvalidDataException(StringTable.GetString891(), exception);
                    }

                    // Plaintext is hashed and written only after its tag verified, so an
                    // unauthenticated chunk never reaches the hash or the output.
                    hash.AppendData(plain, 0, length);
                    if (output is not null)
                        await output.WriteAsync(plain.AsMemory(0, length), ct).ConfigureAwait(false);
                    CryptographicOperations.ZeroMemory(plain.AsSpan(0, length));
                    position += length;
                    counter = checked(counter + 1);
                }

                if (output is not null)
                    await output.FlushAsync(ct).ConfigureAwait(false);
                // The hash covers exactly the plaintext bytes, matching what callers compare
                // against the entry's hex SHA-256.
                return (hash.GetHashAndReset(), plainLength);
            }
            finally
            {
                CryptographicOperations.ZeroMemory(cipher);
                CryptographicOperations.ZeroMemory(plain);
                CryptographicOperations.ZeroMemory(tag);
            }
        }
        finally
        {
            CryptographicOperations.ZeroMemory(key);
        }
    }

    /// <summary>
    /// Reads the legacy single-block format wholly into memory: magic, 12-byte nonce, 16-byte tag,
    /// 8-byte plaintext length, then ciphertext, decrypted in one call with the magic as associated
    /// data.
    /// </summary>
    private static async Task<byte[]> DecryptBytesAsync(string path, CancellationToken ct)
    {
        byte[] data = await File.ReadAllBytesAsync(path, ct).ConfigureAwait(false);
        int headerLength = LegacyMagic.Length + NonceBytes + TagBytes + sizeof(long);
        if (data.Length < headerLength || !data.AsSpan(0, LegacyMagic.Length).SequenceEqual(LegacyMagic))
            throw new InvalidDataException(StringTable.GetString889());

        // BitConverter reads in the machine's byte order, unlike the chunked header's explicit
        // little-endian.
        long plainLength = BitConverter.ToInt64(data, LegacyMagic.Length + NonceBytes + TagBytes);
        // The ciphertext must be exactly plainLength bytes long, and the int.MaxValue limit keeps
        // the plaintext within a single byte array.
        if (plainLength < 0 || plainLength > int.MaxValue || data.Length - headerLength != plainLength)
            throw new InvalidDataException(StringTable.GetString890());

        byte[] plain = new byte[(int)plainLength];
        byte[] key = GetOrCreateKey();
        try
        {
            using AesGcm aes = new(key, TagBytes);
            aes.Decrypt(data.AsSpan(LegacyMagic.Length, NonceBytes), data.AsSpan(headerLength), data.AsSpan(LegacyMagic.Length + NonceBytes, TagBytes), plain, LegacyMagic);
            return plain;
        }
        catch (CryptographicException exception)
        {
            // The output buffer is wiped before the error propagates; the key and raw file bytes
            // are wiped in finally on every path.
            CryptographicOperations.ZeroMemory(plain);
            throw new InvalidDataException(StringTable.GetString891(), exception);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(key);
            CryptographicOperations.ZeroMemory(data);
        }
    }

    /// <summary>
    /// Reads only the leading magic bytes; a file shorter than the magic throws
    /// EndOfStreamException.
    /// </summary>
    private static async Task<bool> HasFileMagicAsync(string path, CancellationToken ct)
    {
        byte[] magic = new byte[FileMagic.Length];
        await using FileStream input = new(path, FileMode.Open, FileAccess.Read, FileShare.Read, FileMagic.Length, FileOptions.Asynchronous);
        await ReadExactlyAsync(input, magic, ct).ConfigureAwait(false);
        return magic.AsSpan().SequenceEqual(FileMagic);
    }

    /// <summary>
    /// Checks the chunked magic only, not the tags or length; any exception, such as a missing
    /// file, yields false.
    /// </summary>
    public static async Task<bool> IsValidFileAsync(string path, CancellationToken ct = default)
    {
        try
        {
            return await HasFileMagicAsync(path, ct).ConfigureAwait(false);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Returns true only when the decrypted length and SHA-256 both match the entry, comparing hex
    /// digests case-insensitively. Files without the chunked magic go to the legacy reader, which
    /// throws on anything else, and every exception becomes false.
    /// </summary>
    public static async Task<bool> VerifyEntryAsync(string path, ModFileEntry entry, CancellationToken ct = default)
    {
        try
        {
            if (await HasFileMagicAsync(path, ct).ConfigureAwait(false))
            {
                (byte[] hash, long length) = await DecryptAndHashAsync(path, null, ct).ConfigureAwait(false);
                return length == entry.SizeBytes && Convert.ToHexString(hash).Equals(entry.Sha256, StringComparison.OrdinalIgnoreCase);
            }

            byte[] plain = await DecryptBytesAsync(path, ct).ConfigureAwait(false);
            try
            {
                return plain.Length == entry.SizeBytes && Convert.ToHexString(SHA256.HashData(plain)).Equals(entry.Sha256, StringComparison.OrdinalIgnoreCase);
            }
            finally
            {
                CryptographicOperations.ZeroMemory(plain);
            }
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Decrypts inputPath to a new file at outputPath and checks its length and hash against the
    /// entry. On any failure it removes only an output file this call created, then rethrows.
    /// </summary>
    public static async Task DecryptFileAsync(string inputPath, string outputPath, ModFileEntry entry, CancellationToken ct = default)
    {
        bool created = false;
        try
        {
            if (await HasFileMagicAsync(inputPath, ct).ConfigureAwait(false))
            {
                // CreateNew throws if the file exists, before created is set, so the catch never
                // deletes a file that was already there.
                await using FileStream output = new(outputPath, FileMode.CreateNew, FileAccess.Write, FileShare.None, ChunkSize, FileOptions.SequentialScan | FileOptions.Asynchronous);
                created = true;
                (byte[] hash, long length) = await DecryptAndHashAsync(inputPath, output, ct).ConfigureAwait(false);
                // The plaintext is already on disk at this point; a mismatch throws and the catch
                // deletes the file.
                if (length != entry.SizeBytes || !Convert.ToHexString(hash).Equals(entry.Sha256, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDataException(StringTable.GetString892() + entry.FileName);
                return;
            }

            byte[] plain = await DecryptBytesAsync(inputPath, ct).ConfigureAwait(false);
            try
            {
                // The legacy path verifies before writing anything, so created is set only just
                // ahead of the write.
                if (plain.Length != entry.SizeBytes || !Convert.ToHexString(SHA256.HashData(plain)).Equals(entry.Sha256, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDataException(StringTable.GetString892() + entry.FileName);
                created = true;
                await File.WriteAllBytesAsync(outputPath, plain, ct).ConfigureAwait(false);
            }
            finally
            {
                CryptographicOperations.ZeroMemory(plain);
            }
        }
        catch
        {
            try
            {
                if (created && File.Exists(outputPath))
                    File.Delete(outputPath);
            }
            catch
            {
            }
            // Rethrows the original exception; errors during cleanup are swallowed so they do not
            // hide it.
            throw;
        }
    }

    /// <summary>
    /// Gives random-access reads of a chunked file's plaintext while keeping one decrypted chunk
    /// cached. Reads and Dispose serialize on sync because they share the stream position and
    /// buffers.
    /// </summary>
    public sealed class EncryptedFileReader : IStreamReader, IDisposable
    {
        private readonly FileStream stream;
        private readonly byte[] header;
        private readonly byte[] noncePrefix;
        private readonly byte[] key;
        private readonly byte[] cipherBuffer;
        private readonly byte[] plainBuffer;
        private readonly byte[] tag;
        private readonly byte[] nonce;
        private readonly AesGcm aes;
        private readonly long plainLength;
        private int cachedChunkLength;
        private bool disposed;
        private readonly object sync = new();
        /// <summary>
        /// -1 means no chunk is cached. It is also reset before each load, so a failed decrypt
        /// never leaves a stale chunk marked valid.
        /// </summary>
        private long cachedChunkIndex = -1;

        internal EncryptedFileReader(string path, string fileName, long sizeBytes, bool validateEntry)
        {
            // Builds a throwaway entry with a fixed 64-character hash so that
            // ModFileEntry.Validate runs over the given name and size.
            if (validateEntry)
                new ModFileEntry { FileName = fileName, SizeBytes = sizeBytes, Sha256 = new string('0', 64) }.Validate();
            if (sizeBytes < 0)
                throw new InvalidDataException(StringTable.GetString893());

            // RandomAccess suits the seeks LoadChunk makes. If any check or allocation below
            // fails, the catch disposes the stream, because Dispose is never reachable on a
            // half-built reader.
            stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, ChunkSize, FileOptions.RandomAccess);
            try
            {
                header = new byte[HeaderSize];
                stream.ReadExactly(header);
                if (!header.AsSpan(0, FileMagic.Length).SequenceEqual(FileMagic))
                    throw new InvalidDataException(StringTable.GetString894());

                int chunkSize = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(FileMagic.Length, sizeof(int)));
                plainLength = BinaryPrimitives.ReadInt64LittleEndian(header.AsSpan(FileMagic.Length + sizeof(int), sizeof(long)));
                // Applies the same size rule as DecryptAndHashAsync; in addition, the stated
                // plaintext length must equal sizeBytes.
                long chunkCount = plainLength == 0 ? 0 : checked(plainLength + ChunkSize - 1) / ChunkSize;
                long expectedLength = checked(HeaderSize + plainLength + chunkCount * TagBytes);
                if (chunkSize != ChunkSize || plainLength != sizeBytes || stream.Length != expectedLength)
                    throw new InvalidDataException(StringTable.GetString895() + fileName);

                noncePrefix = header.AsSpan(FileMagic.Length + sizeof(int) + sizeof(long), NoncePrefixBytes).ToArray();
                key = GetOrCreateKey();
                aes = new AesGcm(key, TagBytes);
                cipherBuffer = new byte[ChunkSize];
                plainBuffer = new byte[ChunkSize];
                tag = new byte[TagBytes];
                nonce = new byte[NonceBytes];
            }
            catch
            {
                stream.Dispose();
                throw;
            }
        }

        public long Length => plainLength;

        /// <summary>
        /// Copies up to buffer.Length plaintext bytes starting at offset and returns how many, or 0
        /// at or past the end or for an empty buffer. A read can span chunks: offset 4,194,300 with
        /// 10 bytes copies 4 bytes from the end of chunk 0, then 6 from the start of chunk 1.
        /// </summary>
        public int Read(long offset, Span<byte> buffer)
        {
            if (offset < 0)
                throw new ArgumentOutOfRangeException(StringTable.GetString845());
            if (disposed)
                throw new ObjectDisposedException(StringTable.GetString896());
            if (offset >= plainLength || buffer.Length == 0)
                return 0;

            int count = (int)Math.Min(buffer.Length, plainLength - offset);
            int copied = 0;
            lock (sync)
            {
                while (copied < count)
                {
                    long position = offset + copied;
                    LoadChunk(position / ChunkSize);
                    int chunkOffset = (int)(position % ChunkSize);
                    int length = Math.Min(count - copied, cachedChunkLength - chunkOffset);
                    plainBuffer.AsSpan(chunkOffset, length).CopyTo(buffer.Slice(copied));
                    copied += length;
                }
            }
            return copied;
        }

        /// <summary>
        /// Decrypts one chunk into plainBuffer unless it is already cached. Each record follows the
        /// header and all earlier chunks with their tags, so chunk 2 starts at 27 + 8,388,608 + 32
        /// = 8,388,667, tag first.
        /// </summary>
        private void LoadChunk(long chunkIndex)
        {
            if (cachedChunkIndex == chunkIndex)
                return;

            cachedChunkIndex = -1;
            CryptographicOperations.ZeroMemory(plainBuffer);
            long chunkStart = checked(chunkIndex * ChunkSize);
            int length = (int)Math.Min(ChunkSize, plainLength - chunkStart);
            stream.Position = checked(HeaderSize + chunkStart + chunkIndex * TagBytes);
            stream.ReadExactly(tag);
            stream.ReadExactly(cipherBuffer.AsSpan(0, length));
            // The chunk index is the same counter the writer used, so the nonce and associated
            // data match; the checked casts throw for indexes beyond uint.
            CreateNonce(noncePrefix, checked((uint)chunkIndex), nonce);
            byte[] associatedData = ConcatenateAssociatedData(header, checked((uint)chunkIndex));
            try
            {
                aes.Decrypt(nonce, cipherBuffer.AsSpan(0, length), tag, plainBuffer.AsSpan(0, length), associatedData);
            }
            catch (CryptographicException exception)
            {
                throw new InvalidDataException(StringTable.GetString891(), exception);
            }
            finally
            {
                CryptographicOperations.ZeroMemory(associatedData);
            }

            // Set only after a successful decrypt.
            cachedChunkIndex = chunkIndex;
            cachedChunkLength = length;
        }

        /// <summary>
        /// Idempotent; it takes the lock so it cannot dispose the cipher or wipe buffers while a
        /// Read is decrypting.
        /// </summary>
        public void Dispose()
        {
            lock (sync)
            {
                if (disposed)
                    return;
                disposed = true;
                aes.Dispose();
                stream.Dispose();
                CryptographicOperations.ZeroMemory(header);
                CryptographicOperations.ZeroMemory(noncePrefix);
                CryptographicOperations.ZeroMemory(key);
                CryptographicOperations.ZeroMemory(cipherBuffer);
                CryptographicOperations.ZeroMemory(plainBuffer);
                CryptographicOperations.ZeroMemory(tag);
                CryptographicOperations.ZeroMemory(nonce);
            }
        }
    }
}
