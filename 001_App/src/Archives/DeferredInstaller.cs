/*
 * Relaunches the current executable as a windowless helper that waits for the launching process to
 * go away and then applies staged update work from the data directory to the game folder.
 * RelaunchProcess passes the parent's process id, its UTC start ticks and full game-root and data
 * paths as arguments. WaitForExitThenRun checks those against the locally configured paths, locks
 * both folders and hands off to RunGuardedAsync. That method polls once a second under a named
 * semaphore and lets RestartPolicy decide when to stop or install. InstallUpdateAsync runs the
 * recovery and apply steps in a fixed sequence and writes a log line.
 */
using System.Security.Cryptography;
using System.IO;
using System.IO.Compression;
using System.Globalization;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using App.Launcher;
using App.Strings;

namespace App.Archives;

public static class DeferredInstaller
{
    /// <summary>
    /// Returns the started helper, or null after logging the exception type name for I/O, access,
    /// invalid-operation or Win32 failures; other exceptions propagate to the caller.
    /// </summary>
    public static Process RelaunchProcess(string gameRoot)
    {
        try
        {
            // Environment.ProcessPath can be null, so the main module's file name is tried next; a
            // missing or nonexistent path throws and is caught below.
            string executablePath = Environment.ProcessPath ?? Process.GetCurrentProcess().MainModule?.FileName;

            if (string.IsNullOrWhiteSpace(executablePath) || !File.Exists(executablePath))
                throw new FileNotFoundException(StringTable.GetString771());

            using Process currentProcess = Process.GetCurrentProcess();
            var startInfo = new ProcessStartInfo(executablePath)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = AppContext.BaseDirectory
            };

            // Arguments are positional: a mode marker from the string table, then pid, start
            // ticks, game root and data directory, matching the parameter order of
            // WaitForExitThenRun.
            startInfo.ArgumentList.Add(StringTable.Text085());
            startInfo.ArgumentList.Add(currentProcess.Id.ToString(CultureInfo.InvariantCulture));
            // Sending the start time with the pid lets IsProcessAlive tell the parent apart from a
            // later process that reuses the same id.
            startInfo.ArgumentList.Add(currentProcess.StartTime.ToUniversalTime().Ticks
                .ToString(CultureInfo.InvariantCulture));
            startInfo.ArgumentList.Add(Path.GetFullPath(gameRoot));
            startInfo.ArgumentList.Add(Path.GetFullPath(LauncherFiles.DataDirectory));
            return Process.Start(startInfo);
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException
                                   || ex is InvalidOperationException
                                   || ex is Win32Exception)
        {
            LauncherFiles.AppendLog(StringTable.GetString772() + ex.GetType().Name);
            return null;
        }
    }

    /// <summary>
    /// Returns 1 without doing anything unless the passed data directory is this launcher's own and
    /// the game root is valid.
    /// </summary>
    internal static async Task<int> WaitForExitThenRun(int processId, long startTicks, string gameRoot, string dataDirectory)
    {
        if (!IsSamePath(dataDirectory, LauncherFiles.DataDirectory) || !LauncherFiles.IsValidGameRoot(gameRoot))
            return 1;

        using SafeFileAccess dataLock = SafeFileAccess.Acquire(LauncherFiles.DataDirectory);
        using SafeFileAccess rootLock = SafeFileAccess.Acquire(gameRoot);

        string configuredRoot;
        using (FileStream stream = SafeFileAccess.OpenRead(LauncherFiles.SettingsFilePath()))
        {
            // A null deserialization result leaves configuredRoot null, which is then handled like
            // an invalid setting.
            configuredRoot = JsonSerializer.Deserialize<LauncherSettings>(stream)?.GameRoot;
        }

        // When the saved root is missing or invalid, the first enumerated root is used; the passed
        // root must still equal it, or the method returns 1.
        if (!LauncherFiles.IsValidGameRoot(configuredRoot ?? StringTable.Text017()))
            configuredRoot = LauncherFiles.EnumerateGameRoots().FirstOrDefault();

        if (configuredRoot == null || !IsSamePath(gameRoot, configuredRoot))
            return 1;

        return await RunGuardedAsync(processId, startTicks, gameRoot, LauncherFiles.DataDirectory).ConfigureAwait(false);
    }

    /// <summary>
    /// A supplied gameRunningProbe replaces the launcher's check and also tells InstallUpdateAsync
    /// to skip its own running check.
    /// </summary>
    public static async Task<int> RunGuardedAsync(int processId, long startTicks, string gameRoot, string dataDirectory,
        string semaphoreName = null, Func<bool> gameRunningProbe = null)
    {
        try
        {
            const int requiredStreak = 5;
            const int pollDelayMs = 1000;

            gameRoot = Path.GetFullPath(gameRoot);
            dataDirectory = Path.GetFullPath(dataDirectory);
            // An exception from this check, or from anything below, is caught at the end, logged
            // and returned as 1.
            ManifestStore.EnsureNotReparsePath(dataDirectory);
            using var semaphore = new Semaphore(1, 1,
                semaphoreName ?? StringTable.DeferredInstallSemaphoreName());

            // A zero timeout means a second helper using the same semaphore name returns 0 at once
            // instead of waiting.
            if (!semaphore.WaitOne(0))
                return 0;

            try
            {
                var policy = new RestartPolicy(requiredStreak);
                while (true)
                {
                    bool pending = HasPendingWork(dataDirectory);
                    bool running = (gameRunningProbe ?? LauncherFiles.IsGameRunning)();
                    // Standby ends with 0; On installs once the game is not running, otherwise the
                    // loop waits a second and asks again; any other state just waits a second.
                    ProcessMode state = policy.Decide(IsProcessAlive(processId, startTicks), running, pending);
                    if (state == ProcessMode.Standby)
                        return 0;

                    if (state == ProcessMode.On)
                    {
                        if (running)
                        {
                            await Task.Delay(pollDelayMs).ConfigureAwait(false);
                            continue;
                        }

                        await InstallUpdateAsync(gameRoot, dataDirectory, gameRunningProbe != null).ConfigureAwait(false);
                        return 0;
                    }

                    await Task.Delay(pollDelayMs).ConfigureAwait(false);
                }
            }
            finally
            {
                // Reached only after WaitOne succeeded, so each release matches one acquire.
                semaphore.Release();
            }
        }
        catch (Exception ex)
        {
            WriteLog(dataDirectory, StringTable.DeferredInstallFailedPrefix() + ex);
            return 1;
        }
    }

    /// <summary>
    /// Both paths must be fully qualified; after trimming a trailing separator they compare
    /// case-insensitively, so "C:\Game\" equals "c:\game".
    /// </summary>
    private static bool IsSamePath(string first, string second)
        => Path.IsPathFullyQualified(first) && Path.IsPathFullyQualified(second) &&
           string.Equals(Path.TrimEndingDirectorySeparator(Path.GetFullPath(first)),
               Path.TrimEndingDirectorySeparator(Path.GetFullPath(second)),
               StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Steps run in a fixed order: restore the protected session, recover the mount state, verify
    /// files, apply the staged restore, reconcile the manifest, clean up old files, then log
    /// success.
    /// </summary>
    public static async Task InstallUpdateAsync(string gameRoot, string dataDirectory, bool skipProcessCheck = false)
    {
        gameRoot = Path.GetFullPath(gameRoot);
        dataDirectory = Path.GetFullPath(dataDirectory);

        // Unless skipped, a running game stops the install with an IOException before any file is
        // touched.
        if (!skipProcessCheck && LauncherFiles.IsGameRunning())
            throw new IOException(
                StringTable.GameRunningMessage());

        string verifyListPath = Path.Combine(dataDirectory, StringTable.Text280());
        string manifestPath = Path.Combine(dataDirectory, StringTable.Text328());
        string restorePath = Path.Combine(dataDirectory, StringTable.Text329());
        string mountStatePath = Path.Combine(dataDirectory, StringTable.Text330());
        ProtectedSession.RestoreSafely(Path.Combine(dataDirectory, StringTable.Text331()), gameRoot);
        VfsMount.Recover(mountStatePath, gameRoot, dataDirectory);
        await ArchiveFiles.VerifyFilesAsync(gameRoot, verifyListPath).ConfigureAwait(false);
        StagedRestore.Apply(restorePath, gameRoot);
        await ManifestStore.ReconcileAsync(Path.Combine(gameRoot,
                StringTable.Text135(), StringTable.Text268(), StringTable.Text269(), StringTable.GetString615()), manifestPath)
            .ConfigureAwait(false);
        LauncherFiles.CleanupOldFiles(dataDirectory);
        WriteLog(dataDirectory,
            StringTable.UpdateInstalledMessage());
    }

    /// <summary>
    /// Work is pending while any of the five files that InstallUpdateAsync consumes is present in
    /// the data directory.
    /// </summary>
    private static bool HasPendingWork(string dataDirectory)
        => File.Exists(Path.Combine(dataDirectory, StringTable.Text328()))
           || File.Exists(Path.Combine(dataDirectory, StringTable.Text280()))
           || File.Exists(Path.Combine(dataDirectory, StringTable.Text329()))
           || File.Exists(Path.Combine(dataDirectory, StringTable.Text330()))
           || File.Exists(Path.Combine(dataDirectory, StringTable.Text331()));

    private static bool IsProcessAlive(int processId, long startTicks)
    {
        try
        {
            using Process process = Process.GetProcessById(processId);
            // A process that has exited, or whose start time differs from the recorded ticks,
            // counts as not alive.
            return !process.HasExited && process.StartTime.ToUniversalTime().Ticks == startTicks;
        }
        catch (Exception ex) when (ex is ArgumentException
                                   || ex is InvalidOperationException
                                   || ex is Win32Exception)
        {
            // GetProcessById throws ArgumentException when no process has that id, so a vanished
            // parent ends up here as not alive.
            return false;
        }
    }

    /// <summary>
    /// Any logging failure is swallowed, so writing the log never changes a method's result.
    /// </summary>
    private static void WriteLog(string directory, string message)
    {
        try
        {
            Directory.CreateDirectory(directory);
            string path = Path.Combine(directory,
                StringTable.Text254());
            File.AppendAllText(path,
                $"{DateTimeOffset.Now.ToString(StringTable.Text260())}{StringTable.Text227()}{message}{Environment.NewLine}");
        }
        catch
        {
        }
    }
}
