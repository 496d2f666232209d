/*
 * Deletes files in one subdirectory under a game root when their name matches a 32-hex-digit
 * ".disabled" pattern, a fixed byte marker appears near their end, and their SHA-256 hex digest is
 * in a caller-supplied set. CleanDisabledFiles resolves the directory and keeps it inside the base
 * directory. Each candidate then goes through the name, reparse, marker and hash checks in that
 * order, so only marked files get hashed. It returns the deleted count, the total deleted bytes
 * and the number of marked files skipped for an unapproved hash, and removes the directory if it
 * ends up empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using App.Archives;
using App.Strings;

namespace App.Launcher;

internal static partial class StaleFileCleaner
{
    // Known-format regexes are generated at build time.
    [GeneratedRegex("^[0-9a-f]{32}\\.disabled$", RegexOptions.CultureInvariant)] private static partial Regex DisabledFileRegex();

    /// <summary>
    /// Byte sequence searched for within the final bytes of each candidate file by HasFooterMarker.
    /// </summary>
    private static readonly byte[] FooterMarker = [0xE1, 0x12, 0x6F, 0x5A];

    private static bool HasFooterMarker(string path)
    {
        using FileStream stream = new(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        if (stream.Length < FooterMarker.Length)
        {
            return false;
        }

        // Only the last 4096 bytes are scanned, or the whole file if it is shorter, so a marker
        // earlier in a large file is not found; a 10,000-byte file is read from position 5904.
        int tailLength = (int)Math.Min(4096, stream.Length);
        byte[] tail = new byte[tailLength];
        stream.Position = stream.Length - tailLength;
        stream.ReadExactly(tail);
        try
        {
            // Scans backward from the last possible start, so a marker ending exactly at end of
            // file is tested first; any match anywhere in the tail returns true.
            for (int offset = tail.Length - FooterMarker.Length; offset >= 0; offset--)
            {
                if (tail.AsSpan(offset, FooterMarker.Length).SequenceEqual(FooterMarker))
                {
                    return true;
                }
            }

            return false;
        }
        finally
        {
            CryptographicOperations.ZeroMemory(tail);
        }
    }

    private static string ComputeHash(string path)
    {
        using FileStream stream = new(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        // Produces uppercase hex; the approved set compares case-insensitively, so lowercase
        // approved hashes still match.
        return Convert.ToHexString(SHA256.HashData(stream));
    }

    public static (int, long, int) CleanDisabledFiles(string gameRoot, IEnumerable<string> approvedHashes, bool force = false)
    {
        // Unless forced, nothing is touched while LauncherFiles reports the game running, and all
        // three results are zero.
        if (!force && LauncherFiles.IsGameRunning())
        {
            return (0, 0L, 0);
        }

        // Blank hashes are dropped and duplicates collapse; when nothing is left, no file could
        // match, so enumeration is skipped entirely.
        HashSet<string> hashes = new(approvedHashes.Where(hash => !string.IsNullOrWhiteSpace(hash)), StringComparer.OrdinalIgnoreCase);
        if (hashes.Count == 0)
        {
            return (0, 0L, 0);
        }

        gameRoot = Path.GetFullPath(gameRoot);
        string baseDirectory = Path.GetFullPath(Path.Combine(gameRoot, StringTable.Text135(), StringTable.Text268(), StringTable.Text269()));
        string disabledDirectory = Path.GetFullPath(Path.Combine(baseDirectory, StringTable.Text315()));
        // The trailing separator keeps a sibling such as "base2" from passing a StartsWith test
        // against "base".
        string basePrefix = baseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        if (!disabledDirectory.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase) || !Directory.Exists(disabledDirectory))
        {
            return (0, 0L, 0);
        }

        ManifestStore.EnsureNotReparsePath(disabledDirectory);

        DirectoryInfo directory = new(disabledDirectory);
        // A directory carrying the reparse attribute yields zeros instead of being enumerated.
        if ((directory.Attributes & FileAttributes.ReparsePoint) != 0)
        {
            return (0, 0L, 0);
        }

        int deletedCount = 0;
        int skippedCount = 0;
        long deletedBytes = 0;
        foreach (FileInfo file in directory.EnumerateFiles(StringTable.Text316(), SearchOption.TopDirectoryOnly))
        {
            // Match the exact disabled file by name plus footer, freshly check link/reparse state, then
            // require hash membership.
            if (!DisabledFileRegex().IsMatch(file.Name) || (file.Attributes & FileAttributes.ReparsePoint) != 0 || !HasFooterMarker(file.FullName))
            {
                // Files that fail the name, reparse or marker checks are ignored without being
                // counted as skipped.
                continue;
            }

            if (!hashes.Contains(ComputeHash(file.FullName)))
            {
                skippedCount++;
                continue;
            }

            // Length is read before Delete, and checked arithmetic throws OverflowException rather
            // than wrapping the byte total.
            long length = file.Length;
            file.Delete();
            deletedCount++;
            deletedBytes = checked(deletedBytes + length);
        }

        try
        {
            // The directory is removed only when no files or subdirectories remain; IO and access
            // failures here are swallowed so the counts are still returned.
            if (!directory.EnumerateFileSystemInfos().Any())
            {
                directory.Delete();
            }
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }

        return (deletedCount, deletedBytes, skippedCount);
    }
}
