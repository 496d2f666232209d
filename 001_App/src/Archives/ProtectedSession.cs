/*
 * Mounts a user-mode virtual file system over one directory inside a game installation for the
 * length of a session, and undoes that afterwards. Open derives a single mount prefix from the
 * manifest and writes a JSON journal before touching the disk. It then moves any existing target
 * directory into a per-run backup folder and mounts a MirrorFileSystem over an empty target,
 * rewriting the journal after each step. Dispose unmounts and releases the Dokan objects, then
 * calls RestoreSafely, which validates the journal and lets RestoreSession move the backup back
 * and retire the journal. Because the journal is on disk, RestoreSafely can also undo a session
 * that a crashed process left behind.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using App.Launcher;
using App.Strings;
using DokanNet;
using DokanNet.Logging;
using SecureBuffers;

namespace App.Archives;

/// <summary>
/// Owns one live mount; the static members work only from the journal, so recovery does not need an
/// instance.
/// </summary>
internal sealed class ProtectedSession : IDisposable
{
    internal const string SessionFileName = "runtime-v2-protected-session.json";
    private readonly string _journalPath;
    private readonly string _gameRoot;
    private readonly string _mountPoint;
    private readonly IProcessMonitor _processMonitor;
    private readonly Dokan _dokan;
    private readonly DokanInstance _instance;
    private readonly MirrorFileSystem _fileSystem;
    /// <summary>
    /// Set at the start of Dispose, so a second call returns at once even if the first one threw.
    /// </summary>
    private bool _disposed;

    private ProtectedSession(
        string journalPath,
        string gameRoot,
        string mountPoint,
        IProcessMonitor processMonitor,
        Dokan dokan,
        DokanInstance instance,
        MirrorFileSystem fileSystem)
    {
        _journalPath = journalPath;
        _gameRoot = gameRoot;
        _mountPoint = mountPoint;
        _processMonitor = processMonitor;
        _dokan = dokan;
        _instance = instance;
        _fileSystem = fileSystem;
    }

    /// <summary>
    /// Returns true only when every entry fits the layout GetMountPrefixes expects and all share
    /// one first segment. A layout error is thrown there and becomes false here. An empty manifest
    /// yields zero prefixes and also gives false.
    /// </summary>
    public static bool IsUnambiguous(PackageManifest manifest)
    {
        try
        {
            return GetMountPrefixes(manifest).Length == 1;
        }
        catch
        {
            return false;
        }
    }

    public static ProtectedSession Open(
        PackageManifest manifest,
        string contentRoot,
        string gameRoot,
        string sessionRoot,
        string journalPath,
        IProcessMonitor processMonitor,
        SecureBufferHandle keyHandle)
    {
        if (!DokanInstaller.IsInstalled())
            throw new InvalidOperationException(StringTable.GetString713());

        manifest.Validate();
        var mountPrefixes = GetMountPrefixes(manifest);
        if (mountPrefixes.Length != 1)
            throw new InvalidDataException(StringTable.GetString714());

        // Paths are made absolute so that ValidateJournal's case-insensitive comparisons of full
        // paths match what is recorded here.
        contentRoot = Path.GetFullPath(contentRoot);
        gameRoot = Path.GetFullPath(gameRoot);
        sessionRoot = Path.GetFullPath(sessionRoot);
        journalPath = Path.GetFullPath(journalPath);
        // An existing journal belongs to a session that was never restored, so it is refused
        // rather than overwritten. Overwriting would lose the only record of where the backup is.
        if (File.Exists(journalPath))
            throw new IOException(StringTable.GetString715());
        EnsureDirectory(contentRoot);
        EnsureDirectory(sessionRoot);

        // The target is built from the first two segments of the prefix. ValidateJournal later
        // requires it to end in the same name that GetMountPrefixes demands as each entry's second
        // segment.
        var segments = mountPrefixes[0].Split('/');
        var mountRoot = Path.GetFullPath(
            Path.Combine(gameRoot, StringTable.Text135(), StringTable.Text261(), StringTable.Text262(), StringTable.GetString656(), StringTable.GetString657()));
        Directory.CreateDirectory(mountRoot);
        // After creation, EnsureDirectory rejects a reparse point anywhere on the chain, so the
        // mount cannot be redirected out of the game root through a link.
        EnsureDirectory(mountRoot);

        var targetPath = Path.GetFullPath(Path.Combine(mountRoot, segments[0], segments[1]));
        // A fresh GUID keeps this run's owner folder apart from any folder left by earlier runs.
        var runtimeId = Guid.NewGuid().ToString(StringTable.Text094());
        var ownerRoot = Path.Combine(gameRoot, StringTable.GetString716() + runtimeId);
        var backupRoot = Path.Combine(ownerRoot, StringTable.GetString717());
        Directory.CreateDirectory(ownerRoot);
        // HadTarget decides whether RestoreSession must move the backup back or only remove the
        // mount directory.
        var previous = new MountRecord
        {
            Prefix = mountPrefixes[0],
            Target = targetPath,
            Backup = backupRoot,
            HadTarget = Directory.Exists(targetPath)
        };
        var journal = new OverlayConfig
        {
            GameRoot = gameRoot,
            BackupRoot = ownerRoot,
            VfsTarget = targetPath,
            Mounts = new List<MountRecord> { previous }
        };
        // The journal is persisted before any directory is moved, so a crash right after the move
        // still leaves the backup location on record.
        WriteJournal(journalPath, journal);

        Dokan dokan = null;
        DokanInstance instance = null;
        MirrorFileSystem operations = null;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
            if (previous.HadTarget)
            {
                // The backup path sits inside the owner folder just created, so it does not exist
                // yet and the move can land there.
                Directory.Move(targetPath, backupRoot);
            }
            // The mount point starts empty; RestoreSession later refuses to delete it if anything
            // remains inside.
            Directory.CreateDirectory(targetPath);
            // Each state change is persisted immediately, so recovery can tell how far Open got.
            previous.State = StringTable.GetString619();
            WriteJournal(journalPath, journal);
            operations = new MirrorFileSystem(
                manifest.Files,
                previous.Prefix,
                contentRoot,
                Path.Combine(sessionRoot, StringTable.GetString718(), manifest.RuntimeSetId),
                gameRoot,
                Path.Combine(sessionRoot, StringTable.GetString719()),
                processMonitor,
                keyHandle);
            dokan = new Dokan(new NullLogger());
            instance = DokanErrorGuard.Create(
                targetPath,
                () => new DokanInstanceBuilder(dokan)
                    .ConfigureOptions(x =>
                    {
                        x.MountPoint = targetPath;
                        // The mount is limited to the current session, and Dokan operations time
                        // out after 30 seconds.
                        x.Options = DokanOptions.CurrentSession;
                        x.TimeOut = TimeSpan.FromSeconds(30);
                    })
                    .Build(operations));
            // The final states are written only once the mount has been built successfully.
            previous.State = StringTable.GetString620();
            journal.State = StringTable.GetString720();
            WriteJournal(journalPath, journal);
            return new ProtectedSession(
                journalPath,
                gameRoot,
                targetPath,
                processMonitor,
                dokan,
                instance,
                operations);
        }
        catch
        {
            // Each release is wrapped on its own so one failure does not skip the rest. The
            // journal-driven restore runs last, and the original exception is then rethrown.
            try { instance?.Dispose(); } catch { }
            try { dokan?.Dispose(); } catch { }
            try { operations?.Dispose(); } catch { }
            try { RestoreSafely(journalPath, gameRoot); } catch { }
            throw;
        }
    }

    /// <summary>
    /// Revokes access and flushes the cache but keeps the mount; Dispose is still required to
    /// unmount and restore.
    /// </summary>
    public void Suspend()
    {
        _processMonitor.Revoke();
        _fileSystem.FlushCache();
    }

    public void Dispose()
    {
        if (_disposed)
            return;
        _disposed = true;
        // Access is revoked before unmounting.
        _processMonitor.Revoke();

        // Failures are collected rather than thrown, so every release and the restore still run.
        // They are reported together at the end.
        var errors = new List<Exception>();
        try
        {
            _dokan.RemoveMountPoint(_mountPoint);
            // Waits up to 5000 ms for Dokan to report the file system closed.
            _instance.WaitForFileSystemClosed((uint)TimeSpan.FromSeconds(5).TotalMilliseconds);
        }
        catch (Exception exception)
        {
            errors.Add(exception);
        }
        finally
        {
            try { _instance.Dispose(); } catch (Exception exception) { errors.Add(exception); }
            try { _dokan.Dispose(); } catch (Exception exception) { errors.Add(exception); }
            try { _fileSystem.Dispose(); } catch (Exception exception) { errors.Add(exception); }
        }

        try
        {
            RestoreSafely(_journalPath, _gameRoot);
        }
        catch (Exception exception)
        {
            errors.Add(exception);
        }

        if (errors.Count > 0)
            throw new AggregateException(StringTable.GetString721(), errors);
    }

    /// <summary>
    /// Without a journal there is nothing to undo. Suppose the target existed before, its backup is
    /// gone, the target exists, and the state is one of three recorded values. Then the move back
    /// already happened, so unmounting is skipped and RestoreSession only finishes up. In every
    /// other case a fresh Dokan instance tries to remove the mount, with its errors ignored, and
    /// the target is polled before restoring.
    /// </summary>
    public static void RestoreSafely(string journalPath, string gameRoot)
    {
        journalPath = Path.GetFullPath(journalPath);
        if (!File.Exists(journalPath))
            return;

        gameRoot = Path.GetFullPath(gameRoot);
        var journal = ReadJournal(journalPath, gameRoot);
        // Single cannot fail here, because ValidateJournal has already required exactly one mount.
        var previous = journal.Mounts.Single();
        if (previous.HadTarget && !Directory.Exists(previous.Backup) &&
            Directory.Exists(previous.Target) &&
            (previous.State == StringTable.GetString647() || previous.State == StringTable.GetString722() || previous.State == StringTable.GetString723()))
        {
            RestoreSession(journalPath, gameRoot);
            return;
        }

        if (DokanInstaller.IsInstalled())
        {
            try
            {
                using var dokan = new Dokan(new NullLogger());
                dokan.RemoveMountPoint(previous.Target);
            }
            catch
            {
            }
        }

        WaitForMountRelease(previous.Target);
        RestoreSession(journalPath, gameRoot);
    }

    /// <summary>
    /// Each step is recorded in the journal before the next one, so the method can be run again
    /// after a crash midway.
    /// </summary>
    internal static void RestoreSession(string journalPath, string gameRoot)
    {
        if (!File.Exists(journalPath))
            return;

        var journal = ReadJournal(journalPath, Path.GetFullPath(gameRoot));
        var previous = journal.Mounts.Single();
        // Both paths are checked for links before anything is deleted or moved, so those
        // operations cannot be redirected.
        EnsureNoReparsePoints(previous.Target);
        EnsureNoReparsePoints(previous.Backup);

        // This combination means the backup was already moved back. It is accepted only if the
        // target exists and the state shows the move-back was reached.
        if (previous.HadTarget && !Directory.Exists(previous.Backup))
        {
            if (!Directory.Exists(previous.Target) ||
                previous.State != StringTable.GetString647() &&
                previous.State != StringTable.GetString722() &&
                previous.State != StringTable.GetString723())
            {
                throw new IOException(StringTable.GetString724());
            }
        }
        else
        {
            if (Directory.Exists(previous.Target))
            {
                // The target must be empty; deleting it non-recursively would fail anyway, and
                // this gives a clear error instead of losing files written through the mount.
                if (Directory.EnumerateFileSystemEntries(previous.Target).Any())
                    throw new IOException(StringTable.GetString725());
                Directory.Delete(previous.Target, false);
            }

            // The state is saved before the move back, so a crash between the two is recognised by
            // the branch above on the next run.
            previous.State = StringTable.GetString722();
            WriteJournal(journalPath, journal);

            if (previous.HadTarget)
            {
                Directory.Move(previous.Backup, previous.Target);
            }
        }

        previous.State = StringTable.GetString723();
        WriteJournal(journalPath, journal);

        // The owner folder is removed only when it is empty.
        if (Directory.Exists(journal.BackupRoot))
        {
            if (Directory.EnumerateFileSystemEntries(journal.BackupRoot).Any())
                throw new IOException(StringTable.GetString726());
            Directory.Delete(journal.BackupRoot, false);
        }

        // The journal is renamed with a unique suffix and not deleted. Once it is gone, both
        // restore methods return early and Open accepts a new session.
        File.Move(
            journalPath,
            journalPath + StringTable.Text027() + Guid.NewGuid().ToString(StringTable.Text094()) + StringTable.GetString628(),
            false);
    }

    /// <summary>
    /// Walks from the directory up to the volume root, where Parent becomes null. Levels that do
    /// not exist are skipped, unlike EnsureDirectory, which creates the path first.
    /// </summary>
    internal static void EnsureNoReparsePoints(string directory)
    {
        for (var current = new DirectoryInfo(directory);
            current != null;
            current = current.Parent!)
        {
            if (!current.Exists)
                continue;
            if ((current.Attributes & FileAttributes.ReparsePoint) != 0)
                throw new IOException(StringTable.GetString727());
        }
    }

    /// <summary>
    /// Each entry is normalised and split on '/'. It needs at least three segments with a fixed
    /// second name, compared case-insensitively, or the whole call throws. For example,
    /// "Foo/&lt;name&gt;/a.dat" and "foo/&lt;name&gt;/b.dat" collapse to one prefix.
    /// </summary>
    private static string[] GetMountPrefixes(PackageManifest manifest)
    {
        return manifest.Files
            .Select(entry => ManifestSerializer.NormalizeRelativePath(entry.RelativePath).Split('/') is var segments &&
                segments.Length >= 3 &&
                segments[1].Equals(StringTable.GetString730(), StringComparison.OrdinalIgnoreCase)
                    ? segments[0] + StringTable.MountPrefixSuffix()
                    : throw new InvalidDataException(StringTable.InvalidMountLayout()))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    private static OverlayConfig ReadJournal(string journalPath, string gameRoot)
    {
        var journal = JsonSerializer.Deserialize<OverlayConfig>(File.ReadAllText(journalPath));
        // Deserialize returns null for a JSON literal null, which is treated as a corrupt journal.
        if (journal == null)
            throw new InvalidDataException(StringTable.GetString728());
        ValidateJournal(journal, gameRoot);
        return journal;
    }

    /// <summary>
    /// Confines every path in the journal before it is used. The owner folder must sit directly
    /// under the game root with the fixed name prefix, the target under the mount root, and the
    /// backup inside the owner folder. VfsTarget must equal the target. The separator appended to
    /// mountRoot stops a sibling folder with the same leading name from passing.
    /// </summary>
    private static void ValidateJournal(OverlayConfig journal, string gameRoot)
    {
        if (!Path.GetFullPath(journal.GameRoot).Equals(gameRoot, StringComparison.OrdinalIgnoreCase) ||
            journal.Mounts.Count != 1)
        {
            throw new InvalidDataException(StringTable.GetString729());
        }

        var ownerRoot = Path.GetFullPath(journal.BackupRoot);
        var previous = journal.Mounts[0];
        var previousRoot = Path.GetFullPath(previous.Target);
        var previousBackup = Path.GetFullPath(previous.Backup);
        var mountRoot = Path.GetFullPath(Path.Combine(
            gameRoot, StringTable.Text135(), StringTable.Text261(), StringTable.Text262(), StringTable.GetString656(), StringTable.GetString657())) +
                Path.DirectorySeparatorChar;
        if (!ownerRoot.StartsWith(
                gameRoot + Path.DirectorySeparatorChar + StringTable.GetString716(),
                StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(
                Path.GetDirectoryName(ownerRoot),
                gameRoot,
                StringComparison.OrdinalIgnoreCase) ||
            !previousRoot.StartsWith(mountRoot, StringComparison.OrdinalIgnoreCase) ||
            !previousRoot.EndsWith(
                Path.DirectorySeparatorChar + StringTable.GetString730(),
                StringComparison.OrdinalIgnoreCase) ||
            !previousBackup.StartsWith(ownerRoot + Path.DirectorySeparatorChar,
                StringComparison.OrdinalIgnoreCase) ||
            !Path.GetFullPath(journal.VfsTarget).Equals(previousRoot,
                StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidDataException(StringTable.GetString731());
        }
    }

    private static void EnsureDirectory(string directory)
    {
        if (!Directory.Exists(directory))
            Directory.CreateDirectory(directory);

        for (var current = new DirectoryInfo(directory); current != null; current = current.Parent!)
        {
            if ((current.Attributes & FileAttributes.ReparsePoint) != 0)
                throw new IOException(StringTable.GetString727());
        }
    }

    /// <summary>
    /// The journal is written to a side file first and then moved over the old one, so the journal
    /// path never holds a half-written journal.
    /// </summary>
    private static void WriteJournal(string journalPath, OverlayConfig journal)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(journalPath)!);
        var temporary = journalPath + StringTable.Text132();
        File.WriteAllText(temporary, JsonSerializer.Serialize(journal));
        File.Move(temporary, journalPath, true);
    }

    /// <summary>
    /// Polls up to 50 times, 100 ms apart (about 5 seconds). It returns when the path is gone, or
    /// when it is still a reparse point that can be deleted. It also returns once the directory can
    /// be enumerated. IO and access errors are retried, and the last one becomes the inner
    /// exception.
    /// </summary>
    private static void WaitForMountRelease(string directory)
    {
        Exception? last = null;
        for (var attempt = 0; attempt < 50; attempt++)
        {
            try
            {
                if (!Directory.Exists(directory) && !File.Exists(directory))
                    return;
                if ((File.GetAttributes(directory) & FileAttributes.ReparsePoint) != 0)
                {
                    Directory.Delete(directory, false);
                    return;
                }

                using var entries = Directory.EnumerateFileSystemEntries(directory).GetEnumerator();
                // Reading one entry is the probe: if opening the directory throws, the attempt is
                // caught and retried.
                entries.MoveNext();
                return;
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                last = exception;
                Thread.Sleep(100);
            }
        }

        throw new IOException(StringTable.GetString732(), last);
    }
}
