/*
 * Gives random-access plaintext reads over an encrypted file. After a 59-byte header, the file
 * holds fixed 4 MiB blocks, each stored as a 16-byte checksum followed by its ciphertext. The
 * constructor checks the header layout and a 32-byte header value against the session before
 * accepting the file. Read maps a plain offset to blocks, decrypts them one at a time into a
 * single cached buffer and copies the bytes out. A lock serializes Read and Dispose because the
 * cache and the file position are shared.
 */
using System;
using System.Buffers;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Serialization;
using App.Launcher;
using App.Strings;
using DokanNet;
using Microsoft.Win32;

namespace App.Streaming;

internal sealed class ChunkedFileStream : IStreamReader, IDisposable
{
    internal const int HeaderBytes = 59;
    internal const int BlockSize = 4 * 1024 * 1024;
    internal const int ChecksumBytes = 16;

    private readonly object _gate = new();
    private readonly FileStream _stream;
    private readonly ISession _crypto;
    private readonly byte[] _header = new byte[HeaderBytes];
    private readonly byte[] _cipher = new byte[BlockSize];
    private readonly byte[] _plain = new byte[BlockSize];
    private readonly byte[] _checksum = new byte[ChecksumBytes];
    private readonly long _plainSize;
    private long _cachedBlock = -1;
    private int _cachedCount;
    private bool _disposed;

    /// <summary>
    /// Owns the session returned by Chain and the file stream. On any failure the stream and then
    /// the session are disposed before rethrowing, and Run is called on the activity only after the
    /// header has passed.
    /// </summary>
    internal ChunkedFileStream(string path, ISession crypto, long expectedPlainSize)
    {
        _crypto = crypto.Chain();
        try
        {
            using (IActivity activity = _crypto.OpenActivity())
            {
                _stream = new FileStream(path, FileMode.Open, System.IO.FileAccess.Read, FileShare.Read, 64 * 1024, FileOptions.RandomAccess);
                try
                {
                    _stream.ReadExactly(_header);
                    // Header bytes 11 to 18 hold the plain size in little-endian order; bytes 19
                    // to 50 must equal the session's header MAC.
                    _plainSize = BinaryPrimitives.ReadInt64LittleEndian(_header.AsSpan(11, 8));
                    if (!HasValidLayout(_header, expectedPlainSize, _stream.Length) ||
                        !_header.AsSpan(19, 32).SequenceEqual(_crypto.GetHeaderMac().Span))
                        throw new InvalidDataException(StringTable.GetString859());
                    activity.Run();
                }
                catch
                {
                    _stream.Dispose();
                    throw;
                }
            }
        }
        catch
        {
            _crypto.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Checks the first 19 header bytes against the format, block size and expected plain size,
    /// and the file length against what that size needs. Needs no key.
    /// </summary>
    internal static bool HasValidLayout(ReadOnlySpan<byte> header, long expectedPlainSize, long fileLength)
    {
        long plainSize = BinaryPrimitives.ReadInt64LittleEndian(header.Slice(11, 8));
        // Short-circuiting means GetEncryptedLength is only reached for a non-negative size that
        // equals the expected one.
        return header[..7].SequenceEqual("SPVEP01"u8) &&
            BinaryPrimitives.ReadInt32LittleEndian(header.Slice(7, 4)) == BlockSize &&
            plainSize == expectedPlainSize &&
            plainSize >= 0 && fileLength == ArchiveFile.GetEncryptedLength(plainSize);
    }

    public long Length => _plainSize;

    public int Read(long plainOffset, Span<byte> destination)
    {
        lock (_gate)
        {
            IActivity? activity = null;
            try
            {
                ObjectDisposedException.ThrowIf(_disposed, this);
                activity = _crypto.OpenActivity();
                if (plainOffset < 0)
                    throw new ArgumentOutOfRangeException(StringTable.GetString845());
                // Reading at or past the end returns 0 without error, as an end-of-file read.
                if (plainOffset >= _plainSize)
                {
                    activity.Run();
                    return 0;
                }
                // Clamps the request to the bytes left: with a 10 MiB file, an offset of 10 MiB
                // minus 6 and a 100-byte destination, 6 bytes are read.
                int requested = (int)Math.Min(destination.Length, _plainSize - plainOffset);
                int copied = 0;
                while (copied < requested)
                {
                    long absolute = plainOffset + copied;
                    long block = absolute / BlockSize;
                    if (_cachedBlock != block)
                    {
                        // The cache is marked empty before decrypting, so a failed decrypt never
                        // leaves a stale block marked valid.
                        _cachedBlock = -1;
                        _cachedCount = 0;
                        CryptographicOperations.ZeroMemory(_plain);
                        long blockStart = checked(block * BlockSize);
                        // Only the last block can be short: in a 10 MiB file, block 2 starts at 8
                        // MiB and holds 2 MiB.
                        int count = (int)Math.Min(BlockSize, _plainSize - blockStart);
                        // Each earlier block adds its checksum, so block b starts at 59 + b × (4
                        // MiB + 16); block 2 sits at byte 8,388,699.
                        _stream.Position = checked(HeaderBytes + blockStart + block * ChecksumBytes);
                        _stream.ReadExactly(_checksum);
                        _stream.ReadExactly(_cipher.AsSpan(0, count));
                        _crypto.Decrypt(_header, checked((uint)block), _cipher, count, _checksum, _plain);
                        _cachedBlock = block;
                        _cachedCount = count;
                    }

                    int blockOffset = (int)(absolute % BlockSize);
                    // A read can span blocks: offset 4,194,300 with 10 bytes takes 4 bytes from
                    // block 0, then 6 bytes from block 1 on the next pass.
                    int take = Math.Min(requested - copied, _cachedCount - blockOffset);
                    _plain.AsSpan(blockOffset, take).CopyTo(destination.Slice(copied));
                    copied += take;
                }
                activity.Run();
                return copied;
            }
            catch
            {
                // Any failure wipes the caller's destination and the cached plaintext and drops
                // the cache, so the next read decrypts afresh.
                CryptographicOperations.ZeroMemory(destination);
                CryptographicOperations.ZeroMemory(_plain);
                _cachedBlock = -1;
                _cachedCount = 0;
                throw;
            }
            finally
            {
                activity?.Dispose();
            }
        }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            // Repeated calls return at once. Under the lock, a concurrent Read either finishes
            // first or then throws ObjectDisposedException.
            if (_disposed)
                return;
            _disposed = true;
            _stream.Dispose();
            _crypto.Dispose();
            CryptographicOperations.ZeroMemory(_plain);
            CryptographicOperations.ZeroMemory(_cipher);
            CryptographicOperations.ZeroMemory(_checksum);
        }
    }
}
