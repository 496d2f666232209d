/*
 * Detects, launches and waits for the Steam client. The running check is a process name lookup.
 * IsAutoLoginEnabled and GetSteamId both read the same registry value, and treat a value above
 * zero as signed in. StartSteamAsync returns at once if both checks pass. Otherwise it launches
 * the executable when no process is found, then polls every 500 ms for up to two minutes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Strings;
using Microsoft.Win32;

namespace App.Archives;

public static class SteamHelper
{
    public static bool IsSteamRunning()
    {
        // Every returned process object is disposed in the finally block, even if the check
        // throws. HasExited filters out processes that ended after enumeration.
        var processes = Process.GetProcessesByName(StringTable.GetString780());

        try
        {
            return processes.Any(candidate => !candidate.HasExited);
        }
        finally
        {
            foreach (var process in processes)
            {
                process.Dispose();
            }
        }
    }

    public static bool IsAutoLoginEnabled()
    {
        try
        {
            // A missing key gives null, which converts to 0, and a missing value gives the default
            // 0. Both yield false, as does any conversion error.
            return Convert.ToInt64(Registry.GetValue(StringTable.GetString781(), StringTable.GetString782(), 0)) > 0;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>The SteamID64 of the account signed into the Steam client.</summary>
    public static string GetSteamId()
    {
        try
        {
            // The cast keeps the low 32 bits as the account id. Zero means no signed-in account
            // and throws.
            var accountId = (uint)Convert.ToInt64(Registry.GetValue(StringTable.GetString781(), StringTable.GetString782(), 0));

            if (accountId == 0)
            {
                throw new InvalidOperationException();
            }

            // The id is added to the fixed 64-bit base 0x0110000100000000 (76561197960265728).
            // Account id 5 gives "76561197960265733".
            var steamId = 0x0110000100000000UL + accountId;

            return steamId.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        catch
        {
            // Every failure, including a zero id, becomes this exception with the table message.
            // The original exception is not kept as its inner exception.
            throw new InvalidOperationException(StringTable.GetString783());
        }
    }

    /// <summary>
    /// Candidates are tried in order: two values from one key, where the second is treated as a
    /// directory and joined with the executable name; then an install path from another key; then a
    /// Program Files (x86) subfolder. The first path that exists wins, and null means none was
    /// found.
    /// </summary>
    private static string? FindSteamExecutable()
    {
        var candidates = new List<string>();

        foreach (var valueName in new[] { StringTable.GetString784(), StringTable.GetString785() })
        {
            if (Registry.GetValue(StringTable.GetString786(), valueName, null) is string value && !string.IsNullOrWhiteSpace(value))
            {
                candidates.Add(valueName == StringTable.GetString785() ? Path.Combine(value, StringTable.GetString787()) : value);
            }
        }

        if (Registry.GetValue(StringTable.GetString788(), StringTable.GetString789(), null) is string installPath)
        {
            candidates.Add(Path.Combine(installPath, StringTable.GetString787()));
        }

        var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

        if (!string.IsNullOrWhiteSpace(programFiles))
        {
            candidates.Add(Path.Combine(programFiles, StringTable.GetString357(), StringTable.GetString787()));
        }

        // Forward slashes are normalized to backslashes before the existence check.
        return candidates.Select(candidate => candidate.Replace('/', '\\')).FirstOrDefault(File.Exists);
    }

    public static async Task StartSteamAsync(IProgress<string>? status = null, CancellationToken cancellationToken = default)
    {
        if (IsSteamRunning() && IsAutoLoginEnabled())
        {
            return;
        }

        // If the process is already running but the registry value is zero, no launch happens; the
        // method only waits.
        if (!IsSteamRunning())
        {
            var steamPath = FindSteamExecutable() ?? throw new FileNotFoundException(StringTable.CachedString1223());

            status?.Report(StringTable.GetString526());

            // Process.Start returns null when no new process was started, which is reported as
            // IOException.
            if (Process.Start(new ProcessStartInfo(steamPath) { UseShellExecute = true, WorkingDirectory = Path.GetDirectoryName(steamPath) }) == null)
            {
                throw new IOException(StringTable.CachedString1224());
            }
        }

        status?.Report(StringTable.CachedString1225());

        var deadline = DateTime.UtcNow.AddMinutes(2);

        while (DateTime.UtcNow < deadline)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (IsSteamRunning() && IsAutoLoginEnabled())
            {
                // After both checks pass, a further 2.5 s delay runs before returning, still
                // honoring cancellation.
                await Task.Delay(2500, cancellationToken);
                return;
            }

            await Task.Delay(500, cancellationToken);
        }

        // Reached after about 240 polls with no running process and signed-in value.
        throw new TimeoutException(StringTable.CachedString1226());
    }
}
