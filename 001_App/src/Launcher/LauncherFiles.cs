/*
 * Holds the launcher's file-system plumbing: the per-user data directory, settings load and save,
 * a rotating log, game install discovery and launch, file hashing, file-name checks and cleanup of
 * leftover data. The static constructor sets AppVersion and DataDirectory before any member runs,
 * and every settings, log and cleanup path builds on DataDirectory. LoadSettings repairs invalid
 * values, writes a fresh installation ID back through SaveSettings and pushes UseGateway into
 * GatewayUrlRouter as a side effect. AppendLog is the shared error sink, handed to the JSON loader
 * and used by the cleanup routine.
 */
namespace App.Launcher;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Win32;
using App.Archives;
using App.Strings;

public static class LauncherFiles
{
    /// <summary>
    /// Informational version with build metadata removed; the static constructor holds the fallback
    /// chain.
    /// </summary>
    public static readonly string AppVersion;

    /// <summary>
    /// Per-user folder under local application data.
    /// </summary>
    public static readonly string DataDirectory;

    public const string GatewayAddress = "203.0.113.10:7002";

    public const string ModArchiveUrl = "https://drive.usercontent.google.com/download?id=YOUR_FILE_ID&export=download&confirm=t";

    public const string ModCatalogUrl = "https://storage.yandexcloud.net/example-mods-bucket/mod-catalog.json";

    public const string NewsUrl = "https://storage.yandexcloud.net/example-mods-bucket/news.json";

    public const string StatusFunctionUrl = "https://functions.yandexcloud.net/YOUR_FUNCTION_ID";

    public static string SettingsFilePath() => Path.Combine(DataDirectory, StringTable.Text253());

    public static string LogFilePath() => Path.Combine(DataDirectory, StringTable.Text254());

    /// <summary>
    /// Loads settings and corrects fields in memory; only a new installation ID is written back at
    /// once, while the other fallbacks are reapplied on every load and reach disk only when
    /// SaveSettings runs later.
    /// </summary>
    public static LauncherSettings LoadSettings()
    {
        LauncherSettings settings = JsonConfig.LoadOrCreate<LauncherSettings>(SettingsFilePath(), AppendLog);
        // The catalog URL falls back to the default both when blank and when it equals one
        // specific value, compared case-insensitively.
        if (string.IsNullOrWhiteSpace(settings.RemoteCatalogUrl) || string.Equals(settings.RemoteCatalogUrl, StringTable.Text255(), StringComparison.OrdinalIgnoreCase))
        {
            settings.RemoteCatalogUrl = StringTable.Text252();
        }
        if (string.IsNullOrWhiteSpace(settings.NewsFeedUrl))
        {
            settings.NewsFeedUrl = StringTable.Text256();
        }
        // An invalid status base is replaced, and the replacement is logged.
        if (!EndpointBuilder.IsValidBase(settings.ServerStatusUrl))
        {
            settings.ServerStatusUrl = StringTable.Text249();
            AppendLog(StringTable.Text257());
        }
        // Saving right away keeps the generated ID stable across launches; without it, each load
        // would produce a new ID until some other save happened.
        if (!Guid.TryParse(settings.InstallationId, out _))
        {
            settings.InstallationId = Guid.NewGuid().ToString(StringTable.Text258());
            SaveSettings(settings);
        }
        // Global side effect: each load resets the router's enabled flag to the stored UseGateway
        // value.
        GatewayUrlRouter.SetEnabled(settings.UseGateway);
        return settings;
    }

    public static void SaveSettings(LauncherSettings settings)
    {
        // Created first because the temp-file write fails if the folder is missing.
        Directory.CreateDirectory(DataDirectory);
        // Writing to a sibling temp file and then moving it over the target means a failed write
        // leaves the previous settings file in place rather than a truncated one.
        string path = SettingsFilePath() + StringTable.Text132();
        File.WriteAllText(path, JsonSerializer.Serialize(settings));
        File.Move(path, SettingsFilePath(), true);
    }

    public static void AppendLog(string message)
    {
        // Every failure is swallowed, so logging never throws into callers, including the cleanup
        // catch block and the settings loader.
        try
        {
            Directory.CreateDirectory(DataDirectory);
            // Rotation is checked before the append, so the live log can exceed 2 MiB (2097152
            // bytes) by one message; the single backup is overwritten each time, keeping at most
            // two log files.
            if (File.Exists(LogFilePath()) && new FileInfo(LogFilePath()).Length > 2097152L)
            {
                File.Move(LogFilePath(), LogFilePath() + StringTable.Text259(), true);
            }
            File.AppendAllText(LogFilePath(), $"{DateTimeOffset.Now.ToString(StringTable.Text260())}{StringTable.Text227()}{message}{Environment.NewLine}");
        }
        catch
        {
        }
    }

    public static string GetGameExecutablePath(string gameRoot) => Path.Combine(
        gameRoot,
        StringTable.Text135(),
        StringTable.Text261(),
        StringTable.Text262(),
        StringTable.Text263());

    /// <summary>
    /// The working directory is the executable's own folder, and the four fixed arguments are
    /// passed in order through ArgumentList.
    /// </summary>
    public static ProcessStartInfo CreateStartInfo(string gameRoot)
    {
        string fileName = GetGameExecutablePath(gameRoot);
        return new ProcessStartInfo(fileName)
        {
            WorkingDirectory = Path.GetDirectoryName(fileName),
            UseShellExecute = true,
            ArgumentList =
            {
                StringTable.Text264(),
                StringTable.Text265(),
                StringTable.Text266(),
                StringTable.Text267()
            }
        };
    }

    /// <summary>
    /// A root is accepted only if it is non-blank, absolute, has the executable at its fixed
    /// relative path and contains one required subdirectory; for example, a relative path such as
    /// game fails at IsPathFullyQualified before any disk access.
    /// </summary>
    public static bool IsValidGameRoot(string gameRoot)
    {
        try
        {
            return !string.IsNullOrWhiteSpace(gameRoot) && Path.IsPathFullyQualified(gameRoot) && File.Exists(GetGameExecutablePath(gameRoot)) && Directory.Exists(Path.Combine(gameRoot, StringTable.Text135(), StringTable.Text268(), StringTable.Text269()));
        }
        catch (ArgumentException)
        {
            return false;
        }
        catch (NotSupportedException)
        {
            return false;
        }
    }

    /// <summary>
    /// Lazy iterator: the registry read and file parsing happen on the first MoveNext, and any
    /// exceptions they raise surface there rather than at the call.
    /// </summary>
    public static IEnumerable<string> EnumerateGameRoots()
    {
        string? steamRoot = Registry.GetValue(StringTable.GetString786(), StringTable.GetString785(), null) as string;
        // No registry value means no candidates; the sequence is simply empty.
        if (steamRoot == null)
        {
            yield break;
        }
        // A case-insensitive set, so a library listed twice, or one equal to the registry root,
        // yields a single candidate.
        HashSet<string> libraries = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        libraries.Add(steamRoot);
        string libraryFoldersPath = Path.Combine(steamRoot, StringTable.GetString946(), StringTable.GetString948());
        if (File.Exists(libraryFoldersPath))
        {
            foreach (Match match in Regex.Matches(File.ReadAllText(libraryFoldersPath), StringTable.GetString949()))
            {
                // Each regex match contributes its capture group 1, with one substring replaced,
                // as another library root.
                libraries.Add(match.Groups[1].Value.Replace(StringTable.GetString950(), StringTable.GetString632()));
            }
        }
        foreach (string candidate in libraries.Select(library => Path.Combine(library, StringTable.GetString946(), StringTable.GetString947(), StringTable.Text135())))
        {
            // Only candidates passing IsValidGameRoot are yielded, so missing or partial installs
            // are dropped.
            if (IsValidGameRoot(candidate))
            {
                yield return candidate;
            }
        }
    }

    /// <summary>
    /// Streams the file through SHA-256 and returns 64 lowercase hex characters, two for each of
    /// the 32 hash bytes.
    /// </summary>
    public static async Task<string> ComputeFileHashAsync(string filePath)
    {
        using FileStream stream = File.OpenRead(filePath);
        byte[] hash = await SHA256.HashDataAsync(stream).ConfigureAwait(false);
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    public static string GetSafeFilePath(string directory, string fileName)
    {
        // Rejects blank names, names carrying any directory part, invalid characters or the wrong
        // extension; for example, a name starting with ..\ differs from its Path.GetFileName
        // result and throws.
        if (string.IsNullOrWhiteSpace(fileName) || fileName != Path.GetFileName(fileName) || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !fileName.EndsWith(StringTable.Text270(), StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidDataException(StringTable.Text271());
        }
        return Path.Combine(Path.GetFullPath(directory), fileName);
    }

    public static string GetSafeFilePathWithExtensions(string directory, string fileName, params string[] extensions)
    {
        // Same checks as GetSafeFilePath with a caller-supplied extension list; an empty list
        // makes Any false, so every name is rejected.
        if (string.IsNullOrWhiteSpace(fileName) || fileName != Path.GetFileName(fileName) || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !extensions.Any(extension => fileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase)))
        {
            throw new InvalidDataException(StringTable.Text272());
        }
        return Path.Combine(Path.GetFullPath(directory), fileName);
    }

    /// <summary>
    /// True if a process with either of two names exists.
    /// </summary>
    public static bool IsGameRunning() => Process.GetProcessesByName(StringTable.Text135()).Concat(Process.GetProcessesByName(StringTable.Text237())).Any();

    /// <summary>
    /// Deletes a directory tree only when it lies strictly inside root and neither it nor any
    /// descendant is a reparse point; every refusal returns silently.
    /// </summary>
    private static void DeleteDirectorySafely(string directory, string root)
    {
        if (!Directory.Exists(directory))
        {
            return;
        }
        string fullPath = Path.GetFullPath(directory);
        // The trailing separator makes the prefix test match whole segments: with root C:\Data,
        // C:\Data2\x is refused, and root itself is refused because C:\Data lacks the separator.
        string rootPrefix = root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        if (!fullPath.StartsWith(rootPrefix, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }
        DirectoryInfo directoryInfo = new DirectoryInfo(fullPath);
        // Reparse points are checked across the whole tree before Delete(true), so the recursive
        // delete never walks into a linked location.
        if ((directoryInfo.Attributes & FileAttributes.ReparsePoint) != 0 || directoryInfo.EnumerateFileSystemInfos(StringTable.Text273(), SearchOption.AllDirectories).Any(fileSystemInfo => (fileSystemInfo.Attributes & FileAttributes.ReparsePoint) != 0))
        {
            return;
        }
        directoryInfo.Delete(true);
    }

    /// <summary>
    /// Best-effort cleanup of the data directory: each step catches its own IO and access errors so
    /// one locked item does not stop the rest, and any other exception ends the run and is logged.
    /// </summary>
    public static void CleanupOldFiles(string? dataDirectory = null)
    {
        try
        {
            string root = Path.GetFullPath(dataDirectory ?? DataDirectory);
            Directory.CreateDirectory(root);
            foreach (string prefix in new string[] { StringTable.Text274(), StringTable.Text275(), StringTable.Text276(), StringTable.Text277() })
            {
                // Deletes files matching each of four prefixes combined with one shared pattern
                // suffix.
                foreach (FileInfo file in new DirectoryInfo(root).GetFiles(prefix + StringTable.Text278()))
                {
                    try
                    {
                        file.Delete();
                    }
                    catch (IOException)
                    {
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
            }
            string stagingDirectory = Path.Combine(root, StringTable.Text279());
            if (Directory.Exists(stagingDirectory))
            {
                foreach (DirectoryInfo directory in new DirectoryInfo(stagingDirectory).GetDirectories())
                {
                    try
                    {
                        // Each staging subdirectory is bounded by the data root, not by the
                        // staging folder.
                        DeleteDirectorySafely(directory.FullName, root);
                    }
                    catch (IOException)
                    {
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
            }
            try
            {
                // The staging folder is removed only when empty, because a non-recursive
                // Directory.Delete throws on a non-empty folder.
                if (Directory.Exists(stagingDirectory) && !Directory.EnumerateFileSystemEntries(stagingDirectory).Any())
                {
                    Directory.Delete(stagingDirectory);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            // Three directories are deleted only while a specific file is absent from the root.
            if (!File.Exists(Path.Combine(root, StringTable.Text280())))
            {
                foreach (string name in new string[] { StringTable.Text281(), StringTable.Text282(), StringTable.Text283() })
                {
                    string path = Path.Combine(root, name);
                    try
                    {
                        DeleteDirectorySafely(path, root);
                    }
                    catch (IOException)
                    {
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
            }
            string leftoverFile = Path.Combine(root, StringTable.Text284());
            try
            {
                if (File.Exists(leftoverFile))
                {
                    File.Delete(leftoverFile);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
        catch (Exception ex)
        {
            // Only the exception type name is logged, not its message.
            AppendLog(StringTable.Text285() + ex.GetType().Name);
        }
    }

    /// <summary>
    /// Runs once, before the first use of any member, so DataDirectory and AppVersion are set
    /// before any path helper runs.
    /// </summary>
    static LauncherFiles()
    {
        string? version = typeof(LauncherFiles).Assembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false).OfType<AssemblyInformationalVersionAttribute>().FirstOrDefault()?.InformationalVersion;
        if (version == null)
        {
            // Falls back to the assembly version, and then to a fixed string-table value.
            version = typeof(LauncherFiles).Assembly.GetName().Version?.ToString() ?? StringTable.Text286();
        }
        // Drops build metadata after the first plus sign; for example, 1.4.0+abc123 becomes 1.4.0,
        // and a value without a plus stays unchanged.
        AppVersion = version.Split('+', StringSplitOptions.None)[0];
        DataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringTable.Text287());
    }
}
