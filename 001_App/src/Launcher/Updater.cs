/*
 * Runs as a separate updater process that replaces an installed executable with a staged copy
 * whose hash has been checked, then optionally relaunches it. Run checks seven arguments and
 * confirms its own path is the versioned package path. It then holds a SafeFileAccess gate on that
 * directory, has UpdatePackageLoader verify the package, waits for the parent process to exit and
 * calls InstallPackage. InstallPackage copies the staged file to a temporary name, rechecks its
 * size and SHA-256, and swaps it in with File.Replace while keeping a backup. It re-verifies the
 * installed file and starts it, restoring the backup if a step after the swap throws.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using App.Archives;
using App.Strings;
using Microsoft.Win32;

namespace App.Launcher;

internal static class Updater
{
    /// <summary>
    /// Returns 0 on success and 1 on any exception, logging its type name and message. Index 1 is
    /// the parent process id, 2 the parent start time in UTC ticks, 3 the target path, 4 the
    /// expected SHA-256 hex, 5 the expected size and 6 the version; index 0 is not read here.
    /// </summary>
    internal static int Run(string[] args)
    {
        try
        {
            // Validate the complete argument boundary before any trusting is performed.
            if (args.Length != 7 || !int.TryParse(args[1], out int parentProcessId) || !long.TryParse(args[2], out long parentStartTicks) || !long.TryParse(args[5], out long expectedSize) || !Version.TryParse(args[6], out _))
            {
                throw new InvalidDataException(StringTable.Text288());
            }

            string targetPath = Path.GetFullPath(args[3]);
            string expectedHash = NormalizeHash(args[4]);
            string version = args[6];
            // The detached updater must be launched only from the launcher executable itself.
            string processPath = Path.GetFullPath(Environment.ProcessPath ?? throw new InvalidOperationException(StringTable.Text289()));
            // Throws unless this executable sits at the exact versioned package location.
            VerifyVersionPath(processPath, version);
            // The gate stays held through verification, waiting and installation, and is released
            // in the finally block.
            SafeFileAccess gate = SafeFileAccess.Acquire(Path.GetDirectoryName(processPath)!);
            try
            {
                // The catalog download is handed over as a callback that blocks synchronously when
                // invoked.
                UpdatePackageLoader.Verify(processPath, expectedHash, expectedSize, version, () => CatalogClient.DownloadCatalogAsync(StringTable.Text252(), CancellationToken.None).GetAwaiter().GetResult());

                // Wait for the operating process instance using its stable kernel start time.
                WaitForParentExit(parentProcessId, parentStartTicks);

                // The running executable is itself the staged source; relaunch is on and the
                // failure test hook is off.
                InstallPackage(targetPath, processPath, expectedHash, expectedSize, version, true, false);
                return 0;
            }
            finally
            {
                gate.Dispose();
            }
        }
        catch (Exception ex)
        {
            LauncherFiles.AppendLog(StringTable.Text290() + ex.GetType().Name + StringTable.Text291() + ex.Message);
            return 1;
        }
    }

    /// <summary>
    /// Pairs an open package stream with its directory gate so one Dispose releases both, stream
    /// first.
    /// </summary>
    internal sealed class LockedStream : IDisposable
    {
        private FileStream _stream;
        private SafeFileAccess _gate;

        public LockedStream(FileStream stream, SafeFileAccess gate)
        {
            _stream = stream;
            _gate = gate;
        }
        internal FileStream GetStream() => _stream;
        public void Dispose()
        {
            _stream.Dispose();
            _gate.Dispose();
        }
    }

    // Open and verify the staged file before any process, backup, file, or registry mutation.
    internal static LockedStream OpenVerifiedPackage(string path, string expectedHash, long expectedSize)
    {
        // The reparse check runs both before and after the gate is acquired, so a link that
        // appears in between is still caught before the file is opened.
        path = Path.GetFullPath(path);
        EnsureNoReparsePoint(path, true);
        string normalizedHash = NormalizeHash(expectedHash);
        SafeFileAccess gate = SafeFileAccess.Acquire(Path.GetDirectoryName(path)!);
        FileStream? stream = null;
        try
        {
            EnsureNoReparsePoint(path, true);
            stream = SafeFileAccess.OpenRead(path);
            // Size is checked first, so a wrong-length file is rejected without hashing.
            if (stream.Length != expectedSize)
            {
                throw new InvalidDataException(StringTable.Text292());
            }

            if (!HashMatches(stream, normalizedHash))
            {
                throw new InvalidDataException(StringTable.Text293());
            }

            // HashMatches leaves the stream at its end; rewinding lets the caller read it from the
            // start.
            stream.Position = 0;
            return new LockedStream(stream, gate);
        }
        catch
        {
            // On failure the stream and gate are both released before rethrowing; on success the
            // caller owns them through LockedStream.
            stream?.Dispose();
            gate.Dispose();
            throw;
        }
    }

    /// <summary>
    /// The version must parse (for example "1.2.3" passes, "1" does not) and become one segment of
    /// the expected path under DataDirectory; the comparison is case-insensitive after full-path
    /// normalization.
    /// </summary>
    internal static void VerifyVersionPath(string path, string version)
    {
        if (!Version.TryParse(version, out _))
        {
            throw new InvalidDataException(StringTable.Text294());
        }

        string expectedPath = Path.GetFullPath(Path.Combine(LauncherFiles.DataDirectory, StringTable.Text279(), version, StringTable.Text295()));
        string fullPath = Path.GetFullPath(path);
        if (!fullPath.Equals(expectedPath, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidDataException(StringTable.Text296());
        }

        // Separately reject an embedded link or reparse point under the exact configured package
        // directory.
        EnsureNoReparsePoint(fullPath, true);
    }

    /// <summary>
    /// relaunch starts the new executable and records the version in the registry; simulateFailure
    /// throws right after the swap so the restore path runs.
    /// </summary>
    internal static void InstallPackage(string targetPath,string stagedPath,string expectedHash,long expectedSize,string version,bool relaunch,bool simulateFailure)
    {
        targetPath = Path.GetFullPath(targetPath);
        stagedPath = Path.GetFullPath(stagedPath);
        expectedHash = NormalizeHash(expectedHash);
        // Re-check the trust boundary in the detached process.
        if (expectedSize <= 0 || !Version.TryParse(version, out _))
        {
            throw new InvalidDataException(StringTable.Text297());
        }

        // Both file names must equal the same fixed name and the full paths must differ, so the
        // source is always a same-named file in another directory.
        if (!Path.GetFileName(targetPath).Equals(StringTable.Text295(), StringComparison.OrdinalIgnoreCase) || !Path.GetFileName(stagedPath).Equals(StringTable.Text295(), StringComparison.OrdinalIgnoreCase) || targetPath.Equals(stagedPath, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidDataException(StringTable.Text298());
        }

        EnsureNoReparsePoint(targetPath, true);
        EnsureNoReparsePoint(stagedPath, true);
        string targetDirectory = Path.GetDirectoryName(targetPath) ?? throw new InvalidDataException(StringTable.Text299());
        EnsureNoReparsePoint(targetDirectory, true);
        SafeFileAccess gate = SafeFileAccess.Acquire(targetDirectory);
        try
        {
            // The temporary name carries a new GUID, and CreateNew below fails rather than
            // overwrite an existing file.
            string tempPath = Path.Combine(targetDirectory, StringTable.Text300() + Guid.NewGuid().ToString(StringTable.Text094()) + StringTable.Text301());
            string backupPath = targetPath + StringTable.Text302();
            bool replaced = false;
            try
            {
                // Keep the verified staged helper protected by its original open handle until verified.
                using (LockedStream staged = OpenVerifiedPackage(stagedPath, expectedHash, expectedSize))
                {
                    // WriteThrough together with Flush(true) pushes the copy to disk before it is
                    // checked; size and hash are recomputed from the copy itself, not taken from
                    // the staged stream.
                    using (FileStream copy = new(tempPath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None, 1024 * 1024, FileOptions.WriteThrough | FileOptions.SequentialScan))
                    {
                        staged.GetStream().CopyTo(copy);
                        copy.Flush(true);
                        if (copy.Length != expectedSize)
                        {
                            throw new InvalidDataException(StringTable.Text303());
                        }

                        copy.Position = 0;
                        if (!HashMatches(copy, expectedHash))
                        {
                            throw new InvalidDataException(StringTable.Text304());
                        }
                    }

                    // Any old backup is deleted first, and a reparse point at that path throws
                    // instead.
                    if (File.Exists(backupPath))
                    {
                        EnsureNoReparsePoint(backupPath, true);
                        File.Delete(backupPath);
                    }

                    // Atomically replaces without first destroying the live launcher. The previous
                    // helper (when present) remains recoverable at its confined backup path.
                    File.Replace(tempPath, targetPath, backupPath, true);
                    // From this point the catch block treats the target as swapped and tries to
                    // restore the backup.
                    replaced = true;
                    if (simulateFailure)
                    {
                        // Test hook: exercise the terminal failure/recovery contract.
                        throw new IOException(StringTable.Text305());
                    }
                }
                // Re-verify the installed helper under the same no-write gate before any registry or
                // process lifecycle operation.
                using (LockedStream installed = OpenVerifiedPackage(targetPath, expectedHash, expectedSize))
                {
                    // The registry write happens only once the process has started; an exception
                    // from StartDetached reaches the outer catch, which restores the backup when
                    // one exists.
                    if (relaunch)
                    {
                        // The completion metadata is intentionally non-authoritative. Failure to
                        // persist it does not invalidate an already verified executable replacement.
                        using (StartDetached(targetPath, targetDirectory))
                        {
                            try
                            {
                                using RegistryKey? key = Registry.CurrentUser.OpenSubKey(StringTable.Text306(), true);
                                // If the key is missing, key is null, so nothing is written and
                                // nothing is logged.
                                key?.SetValue(StringTable.Text307(), version, RegistryValueKind.String);
                            }
                            catch (Exception ex)
                            {
                                LauncherFiles.AppendLog(StringTable.Text308() + ex.GetType().Name);
                            }
                        }
                    }
                }
            }
            catch
            {
                // A backup may already be live. If it cannot be restored, leave the single confined
                // backup for recovery rather than masking the original failure.
                if (replaced && File.Exists(backupPath))
                {
                    try
                    {
                        // Moves the backup over the target without keeping another backup, which
                        // discards the new file.
                        File.Replace(backupPath, targetPath, null, true);
                        replaced = false;
                    }
                    catch (Exception ex)
                    {
                        LauncherFiles.AppendLog(StringTable.Text309() + ex.GetType().Name);
                    }
                }
                // The original exception always propagates, whether or not the restore succeeded.
                throw;
            }
            finally
            {
                try
                {
                    // After a successful File.Replace the temporary file is gone, so this deletes
                    // it only when the swap did not happen.
                    if (File.Exists(tempPath))
                    {
                        File.Delete(tempPath);
                    }
                }
                catch
                {
                    // Ignore temporary-cleanup failures; a staged copy is not the installed state.
                }
            }
        }
        finally
        {
            gate.Dispose();
        }
    }

    /// <summary>
    /// Starts the executable through the shell; a null result from Process.Start becomes an
    /// IOException.
    /// </summary>
    private static Process StartDetached(string path, string workingDirectory)
    {
        ProcessStartInfo startInfo = new(path) { UseShellExecute = true, WorkingDirectory = workingDirectory };
        return Process.Start(startInfo) ?? throw new IOException(StringTable.Text310());
    }

    /// <summary>
    /// When the start time differs, the id now belongs to a different process, so the method
    /// returns without waiting. Otherwise it waits up to 90 seconds and then throws. GetProcessById
    /// raises ArgumentException when no process has that id.
    /// </summary>
    private static void WaitForParentExit(int processId, long startTicks)
    {
        try
        {
            using Process process = Process.GetProcessById(processId);
            // Start-time identity proves this is the same operating process instance.
            if (process.StartTime.ToUniversalTime().Ticks != startTicks)
            {
                return;
            }

            if (!process.WaitForExit(90_000))
            {
                throw new IOException(StringTable.Text311());
            }
        }
        catch (ArgumentException)
        {
            // Already terminated.
        }
    }

    private static string NormalizeHash(string hash)
    {
        // The accepted pattern comes from StringTable; uppercasing gives one canonical form for
        // the later hex decoding.
        if (hash == null || !Regex.IsMatch(hash, StringTable.Text166()))
        {
            throw new InvalidDataException(StringTable.Text312());
        }

        return hash.ToUpperInvariant();
    }

    private static bool HashMatches(Stream stream, string expectedHash)
    {
        // Rewinding first makes the whole stream get hashed regardless of its prior position; the
        // stream is left at its end afterwards.
        stream.Position = 0;
        // The manifest hash is public, but comparison stays constant-time with the normal idiom.
        return CryptographicOperations.FixedTimeEquals(SHA256.HashData(stream), Convert.FromHexString(expectedHash));
    }

    /// <summary>
    /// With mustExist set, the leaf must exist as a file or directory. The path and each ancestor
    /// up to the root are then tested for the reparse attribute; for C:\a\b.exe that means
    /// C:\a\b.exe, C:\a and C:\. File.GetAttributes throws if a level is missing.
    /// </summary>
    private static void EnsureNoReparsePoint(string path, bool mustExist)
    {
        path = Path.GetFullPath(path);
        if (mustExist && !File.Exists(path) && !Directory.Exists(path))
        {
            throw new FileNotFoundException(StringTable.Text313(), path);
        }

        // A planted link in the package or work directory could otherwise redirect the path checks.
        for (string? current = path; !string.IsNullOrEmpty(current);)
        {
            if ((File.GetAttributes(current) & FileAttributes.ReparsePoint) != 0)
            {
                throw new InvalidDataException(StringTable.Text314());
            }

            string? parent = Directory.GetParent(current)?.FullName;
            // GetParent returns null at a root, which ends the walk; the equality test also stops
            // on any path whose parent resolves to itself.
            if (parent == null || parent.Equals(current, StringComparison.OrdinalIgnoreCase))
            {
                break;
            }

            current = parent;
        }
    }

}
