using System.Security.Cryptography;
using System.IO;
using System.IO.Compression;
using System.Globalization;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using App.Launcher;
using App.Strings;

namespace App.Archives;

public static class DeferredInstaller
{
    private static class GameRunningProbeCache
    {
        public static global::System.Func<bool> GameRunningProbe;
    }

    public static Process RelaunchProcess(string gameRoot)
    {
        try
        {
            string text = global::System.Environment.ProcessPath ?? Process.GetCurrentProcess().MainModule?.FileName;

            if (string.IsNullOrWhiteSpace(text) || !File.Exists(text))
                throw new FileNotFoundException(StringTable.GetString771());

            using Process currentProcess = Process.GetCurrentProcess();
            var startInfo = new ProcessStartInfo(text)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = global::System.AppContext.BaseDirectory
            };

            startInfo.ArgumentList.Add(StringTable.Text085());
            startInfo.ArgumentList.Add(currentProcess.Id.ToString(global::System.Globalization.CultureInfo.InvariantCulture));
            startInfo.ArgumentList.Add(currentProcess.StartTime.ToUniversalTime().Ticks
                .ToString(global::System.Globalization.CultureInfo.InvariantCulture));
            startInfo.ArgumentList.Add(global::System.IO.Path.GetFullPath(gameRoot));
            startInfo.ArgumentList.Add(global::System.IO.Path.GetFullPath(LauncherFiles.DataDirectory));
            return Process.Start(startInfo);
        }
        catch (global::System.Exception ex) when (ex is IOException || ex is global::System.UnauthorizedAccessException
                                                                    || ex is global::System.InvalidOperationException
                                                                    || ex is global::System.ComponentModel
                                                                        .Win32Exception)
        {
            LauncherFiles.AppendLog(StringTable.GetString772() + ex.GetType().Name);
            return null;
        }
    }

    internal static async global::System.Threading.Tasks.Task<int> WaitForExitThenRun(int processId, long startTicks, string gameRoot, string dataDirectory)
    {
        if (!IsSamePath(dataDirectory, LauncherFiles.DataDirectory) || !LauncherFiles.IsValidGameRoot(gameRoot))
            return 1;

        using SafeFileAccess dataLock = SafeFileAccess.Acquire(LauncherFiles.DataDirectory);
        using SafeFileAccess rootLock = SafeFileAccess.Acquire(gameRoot);

        string configuredRoot;
        using (FileStream stream = SafeFileAccess.OpenRead(LauncherFiles.SettingsFilePath()))
        {
            configuredRoot = JsonSerializer.Deserialize<LauncherSettings>(stream)?.GameRoot;
        }

        if (!LauncherFiles.IsValidGameRoot(configuredRoot ?? StringTable.Text017()))
            configuredRoot = LauncherFiles.EnumerateGameRoots().FirstOrDefault();

        if (configuredRoot == null || !IsSamePath(gameRoot, configuredRoot))
            return 1;

        return await RunGuardedAsync(processId, startTicks, gameRoot, LauncherFiles.DataDirectory).ConfigureAwait(false);
    }

    public static async global::System.Threading.Tasks.Task<int> RunGuardedAsync(int processId, long startTicks, string gameRoot, string dataDirectory,
        string semaphoreName = null, global::System.Func<bool> gameRunningProbe = null)
    {
        try
        {
            const int requiredStreak = 5;
            const int pollDelayMs = 1000;

            gameRoot = global::System.IO.Path.GetFullPath(gameRoot);
            dataDirectory = global::System.IO.Path.GetFullPath(dataDirectory);
            ManifestStore.EnsureNotReparsePath(dataDirectory);
            using var semaphore = new global::System.Threading.Semaphore(1, 1,
                semaphoreName ?? StringTable.DeferredInstallSemaphoreName());

            if (!semaphore.WaitOne(0))
                return 0;

            try
            {
                var policy = new RestartPolicy(requiredStreak);
                while (true)
                {
                    bool pending = HasPendingWork(dataDirectory);
                    bool running = (gameRunningProbe ?? GameRunningProbeCache.GameRunningProbe ?? (GameRunningProbeCache.GameRunningProbe = LauncherFiles.IsGameRunning))();
                    ProcessMode state = policy.Decide(IsProcessAlive(processId, startTicks), running, pending);
                    if (state == ProcessMode.Standby)
                        return 0;

                    if (state == ProcessMode.On)
                    {
                        if (running)
                        {
                            await global::System.Threading.Tasks.Task.Delay(pollDelayMs).ConfigureAwait(false);
                            continue;
                        }

                        await InstallUpdateAsync(gameRoot, dataDirectory, gameRunningProbe != null).ConfigureAwait(false);
                        return 0;
                    }

                    await global::System.Threading.Tasks.Task.Delay(pollDelayMs).ConfigureAwait(false);
                }
            }
            finally
            {
                semaphore.Release();
            }
        }
        catch (global::System.Exception ex)
        {
            WriteLog(dataDirectory, StringTable.DeferredInstallFailedPrefix() + ex);
            return 1;
        }
    }

    private static bool IsSamePath(string first, string second)
        => global::System.IO.Path.IsPathFullyQualified(first) && global::System.IO.Path.IsPathFullyQualified(second) &&
           string.Equals(global::System.IO.Path.TrimEndingDirectorySeparator(global::System.IO.Path.GetFullPath(first)),
               global::System.IO.Path.TrimEndingDirectorySeparator(global::System.IO.Path.GetFullPath(second)),
               global::System.StringComparison.OrdinalIgnoreCase);

    public static async global::System.Threading.Tasks.Task InstallUpdateAsync(string gameRoot, string dataDirectory, bool skipProcessCheck = false)
    {
        gameRoot = global::System.IO.Path.GetFullPath(gameRoot);
        dataDirectory = global::System.IO.Path.GetFullPath(dataDirectory);

        if (!skipProcessCheck && LauncherFiles.IsGameRunning())
            throw new global::System.IO.IOException(
                StringTable.GameRunningMessage());

        string verifyListPath = global::System.IO.Path.Combine(dataDirectory, StringTable.Text280());
        string manifestPath = global::System.IO.Path.Combine(dataDirectory, StringTable.Text328());
        string restorePath = global::System.IO.Path.Combine(dataDirectory, StringTable.Text329());
        string mountStatePath = global::System.IO.Path.Combine(dataDirectory, StringTable.Text330());
        ProtectedSession.RestoreSafely(global::System.IO.Path.Combine(dataDirectory, StringTable.Text331()), gameRoot);
        VfsMount.Recover(mountStatePath, gameRoot, dataDirectory);
        await ArchiveFiles.VerifyFilesAsync(gameRoot, verifyListPath).ConfigureAwait(false);
        StagedRestore.Apply(restorePath, gameRoot);
        await ManifestStore.ReconcileAsync(global::System.IO.Path.Combine(gameRoot,
                StringTable.Text135(), StringTable.Text268(), StringTable.Text269(), StringTable.GetString615()), manifestPath)
            .ConfigureAwait(false);
        LauncherFiles.CleanupOldFiles(dataDirectory);
        WriteLog(dataDirectory,
            StringTable.UpdateInstalledMessage());
    }

    private static bool HasPendingWork(string dataDirectory)
        => File.Exists(global::System.IO.Path.Combine(dataDirectory, StringTable.Text328()))
           || File.Exists(global::System.IO.Path.Combine(dataDirectory, StringTable.Text280()))
           || File.Exists(global::System.IO.Path.Combine(dataDirectory, StringTable.Text329()))
           || File.Exists(global::System.IO.Path.Combine(dataDirectory, StringTable.Text330()))
           || File.Exists(global::System.IO.Path.Combine(dataDirectory, StringTable.Text331()));

    private static bool IsProcessAlive(int processId, long startTicks)
    {
        try
        {
            using Process process = Process.GetProcessById(processId);
            return !process.HasExited && process.StartTime.ToUniversalTime().Ticks == startTicks;
        }
        catch (global::System.Exception ex) when (ex is global::System.ArgumentException
                                                  || ex is global::System.InvalidOperationException
                                                  || ex is global::System.ComponentModel.Win32Exception)
        {
            return false;
        }
    }

    private static void WriteLog(string directory, string message)
    {
        try
        {
            Directory.CreateDirectory(directory);
            string path = global::System.IO.Path.Combine(directory,
                StringTable.Text254());
            File.AppendAllText(path,
                $"{(global::System.DateTimeOffset.Now.ToString(StringTable.Text260()))}{StringTable.Text227()}{message}{(global::System.Environment.NewLine)}");
        }
        catch
        {
        }
    }
}
