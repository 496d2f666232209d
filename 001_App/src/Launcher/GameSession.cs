using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using App.Archives;
using App.Streaming;
using App.Strings;

namespace App.Launcher;

/// <summary>
/// The play sequence behind the window's Play button, from Steam to the game's exit.
/// </summary>
internal static class GameSession
{
    private static readonly TimeSpan Tick = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Starts Steam when it is not running, opens a control-server session, mounts the protected
    /// mod file system when the settings ask for it (the Dokan driver is installed first through
    /// the launcher's helper mode when missing), starts the verified game and keeps the session
    /// and the Discord activity up until the game exits. Then the session is closed and the
    /// helper that installs pending work once the launcher ends is started. playing is told when
    /// the game starts and when it has ended.
    /// </summary>
    internal static async Task PlayAsync(LauncherSettings settings, UpdateManifest catalog, string workFolder, IProgress<string>? status, Action<bool> playing, CancellationToken cancellationToken = default)
    {
        if (!SteamHelper.IsSteamRunning())
            await SteamHelper.StartSteamAsync(status, cancellationToken).ConfigureAwait(false);
        if (settings.EnableProtectedModVfs && !DokanInstaller.IsInstalled())
            await InstallDokanAsync().ConfigureAwait(false);

        string codeVerifier = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        PlaybackAuthorization authorization = await SessionClient.ConnectAsync(settings, cancellationToken, settings.EnableProtectedModVfs, catalog).ConfigureAwait(false);
        using SecureBuffers.SecureBufferHandle? contentKey = authorization.Tag;
        TimeSpan wait = Tick;
        for (int attempt = 1; await SessionClient.RequestSessionAsync(settings, codeVerifier, authorization, cancellationToken, delay => wait = delay, LauncherFiles.AppendLog).ConfigureAwait(false) == null; attempt++)
        {
            if (attempt == 5)
                throw new TimeoutException("The control server did not open a session.");
            await Task.Delay(wait, cancellationToken).ConfigureAwait(false);
        }

        using ExecutableGuard guard = ExecutableGuard.Open(settings.GameRoot);
        VfsMount? mount = settings.EnableProtectedModVfs ? CreateMount(settings.GameRoot, catalog, workFolder) : null;
        using DiscordActivity? discord = settings.ShowDiscordActivity ? new DiscordActivity() : null;
        try
        {
            using Process game = guard.StartTracked(LauncherFiles.CreateStartInfo(settings.GameRoot));
            playing(true);
            if (mount != null)
            {
                mount.BindToProcess(game);
                await mount.WaitForMountAsync(game, TimeSpan.FromMinutes(5)).ConfigureAwait(false);
            }
            while (!game.HasExited)
            {
                discord?.Update(true, DateTimeOffset.UtcNow);
                if (authorization.ExpiresAt - DateTimeOffset.UtcNow < Tick * 4 && !string.IsNullOrEmpty(authorization.Annotation))
                {
                    try
                    {
                        authorization = await SessionClient.RefreshWithRetryAsync(settings, codeVerifier, authorization).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        LauncherFiles.AppendLog("Session refresh failed: " + ex.GetType().Name);
                    }
                }
                await Task.WhenAny(game.WaitForExitAsync(CancellationToken.None), Task.Delay(Tick, CancellationToken.None)).ConfigureAwait(false);
            }
        }
        finally
        {
            playing(false);
            try
            {
                mount?.Dispose();
            }
            finally
            {
                DeferredInstaller.RelaunchProcess(settings.GameRoot)?.Dispose();
            }
        }
    }

    /// <summary>
    /// Runs the launcher's driver helper mode after checking the installer package it carries.
    /// </summary>
    private static async Task InstallDokanAsync()
    {
        DokanInstaller.VerifyMsi();
        using Process helper = Process.Start(new ProcessStartInfo(Environment.ProcessPath!) { ArgumentList = { StringTable.Text080() } })
            ?? throw new IOException(StringTable.GetString738());
        await helper.WaitForExitAsync().ConfigureAwait(false);
        if (!DokanInstaller.IsInstalled())
            throw new InvalidOperationException(StringTable.GetString713());
    }

    /// <summary>
    /// A mount of the catalog's mods over the game's mod target, served from copies of the
    /// encrypted downloads in a cache folder of their own, which the mount removes when it ends.
    /// </summary>
    private static VfsMount CreateMount(string gameRoot, UpdateManifest catalog, string workFolder)
    {
        string cacheRoot = Path.Combine(LauncherFiles.DataDirectory, StringTable.Text283(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(cacheRoot);
        var manifest = new MountManifest
        {
            Target = Path.Combine(gameRoot, StringTable.Text135(), StringTable.Text261(), StringTable.Text262(), StringTable.GetString656(), StringTable.GetString657()),
            CacheRoot = cacheRoot,
            Files = catalog.Mods.Select(mod =>
            {
                string copy = EncryptedFile.ResolvePath(cacheRoot, mod.FileName);
                File.Copy(EncryptedFile.ResolvePath(workFolder, mod.FileName), copy);
                return new FileRecord { RelativePath = mod.FileName, EncryptedPath = copy, SizeBytes = mod.SizeBytes, Sha256 = mod.Sha256 };
            }).ToList()
        };
        return VfsMount.Create(manifest, gameRoot, LauncherFiles.DataDirectory, Path.Combine(LauncherFiles.DataDirectory, StringTable.Text330()));
    }
}
