using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using App.Streaming;

namespace App.Launcher;

/// <summary>
/// Package files served encrypted under a content key, in the block layout that ChunkedFileStream
/// reads: a header, then per block a checksum and the encrypted block.
/// </summary>
internal static class ArchiveFile
{
    internal static long GetEncryptedLength(long plainSize)
    {
        long blocks = (plainSize + ChunkedFileStream.BlockSize - 1) / ChunkedFileStream.BlockSize;
        return checked(ChunkedFileStream.HeaderBytes + plainSize + blocks * ChunkedFileStream.ChecksumBytes);
    }

    internal static IStreamReader OpenStreamReader(string path, ISession session, long plainSize) => new ChunkedFileStream(path, session, plainSize);

    /// <summary>
    /// Checks what the header says without the key: the format, block size and plain size, and
    /// that the file is as long as that size needs.
    /// </summary>
    internal static bool TryVerifyHeader(string path, long plainSize)
    {
        try
        {
            using FileStream stream = new(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            Span<byte> header = stackalloc byte[19];
            stream.ReadExactly(header);
            return ChunkedFileStream.HasValidLayout(header, plainSize, stream.Length);
        }
        catch (IOException)
        {
            return false;
        }
    }

    /// <summary>
    /// Decrypts the whole file through the session and compares the SHA-256 of the plain content.
    /// A file that the session cannot read, such as one under another key, does not match.
    /// </summary>
    internal static async Task<bool> VerifyStreamHashAsync(string path, ISession session, long plainSize, string sha256, CancellationToken cancellationToken)
    {
        try
        {
            await using var stream = new SourceStream(OpenStreamReader(path, session, plainSize));
            byte[] hash = await SHA256.HashDataAsync(stream, cancellationToken).ConfigureAwait(false);
            return Convert.ToHexString(hash).Equals(sha256, StringComparison.OrdinalIgnoreCase);
        }
        catch (InvalidDataException)
        {
            return false;
        }
    }
}
