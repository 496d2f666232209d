/*
 * Uninstalls the launcher in two stages, because a running executable cannot delete its own file.
 * The first run checks preconditions: no install journal, the wait for an optional parent process,
 * the game and other launchers closed, and user confirmation. It then removes the shortcuts, the
 * per-user uninstall registry key and a fixed list of files in the target folder, skipping its own
 * executable. It copies itself to the temp folder and starts that copy with --cleanup, the target,
 * its own path and its process id. The copy waits for the first process to exit, deletes the
 * original, removes the folder if empty and marks itself for deletion at reboot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

internal static class Program {
    private const string Product = "SCUM PVE (RU) Launcher";
    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)] private static extern bool MoveFileEx(string existing, string destination, int flags);

    [STAThread]
    private static int Main(string[] args) {
        try {
            var options = Parse(args);
            // The temp copy takes this branch before any other check, since the first run has
            // already done them.
            if (options.ContainsKey("cleanup")) return Cleanup(options);

            string current = Process.GetCurrentProcess().MainModule.FileName;
            // Without --target, the folder holding the running executable is treated as the
            // install folder.
            string target = options.ContainsKey("target") ? Path.GetFullPath(options["target"]) : Path.GetDirectoryName(current);
            string journal = options.ContainsKey("journal") ? Path.GetFullPath(options["journal"]) : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ScumPveLauncher", "installation.json");
            // A journal left by the launcher means its mods are still installed, so uninstalling
            // is refused with exit code 3.
            if (File.Exists(journal)) return Fail("Сначала откройте лаунчер и уберите установленные им моды. Активный журнал установки не позволяет безопасно удалить программу.", options);
            // A value that is not a number is ignored, and GetProcessById throws ArgumentException
            // when that process has already exited.
            if (options.ContainsKey("wait-for") && int.TryParse(options["wait-for"], out int waitFor)) {
                try { Process.GetProcessById(waitFor).WaitForExit(30000); } catch (ArgumentException) {}
            }
            if (GameRunning()) return Fail("Закройте SCUM перед удалением лаунчера.", options);
            if (LauncherRunning()) return Fail("Закройте SCUM PVE (RU) Launcher перед удалением.", options);
            // Both --confirmed and --test skip the prompt, and declining returns 2.
            if (!options.ContainsKey("confirmed") && !options.ContainsKey("test")) {
                var answer = MessageBox.Show("Удалить лаунчер и его ярлыки?\n\nНастройки, журнал и кэш модов будут сохранены.", Product, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (answer != DialogResult.Yes) return 2;
            }

            string launcher = Path.Combine(target, "SCUM-PVE-Launcher.exe");
            // Shortcuts are removed only when they point at the launcher in this target folder.
            if (!options.ContainsKey("no-shortcuts")) RemoveShortcuts(launcher);
            if (!options.ContainsKey("no-registry")) {
                // Passing false means a missing key raises no error, and any other failure is
                // swallowed so removing files still goes ahead.
                try { Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\SCUMPVELauncher", false); } catch {}
            }

            foreach (string name in KnownFiles()) {
                string path = Path.Combine(target, name);
                // The running executable is skipped because its file is locked, so an entry such
                // as uninstall.exe that matches it is left for the cleanup copy.
                if (!String.Equals(Path.GetFullPath(path), Path.GetFullPath(current), StringComparison.OrdinalIgnoreCase) && File.Exists(path)) File.Delete(path);
            }
            // Test mode starts no copy, so the folder is removed only if nothing else is left in
            // it.
            if (options.ContainsKey("test")) {
                RemoveEmpty(target);
                return 0;
            }

            // A new GUID gives every run its own temp file name, so the copy cannot collide with a
            // leftover one.
            string uninstaller = Path.Combine(Path.GetTempPath(), "scumpve-uninstall-" + Guid.NewGuid().ToString("N") + ".exe");
            File.Copy(current, uninstaller, true);
            string silent = options.ContainsKey("silent") ? " --silent" : "";
            // The paths are quoted so Parse receives each one as a single value, and the child
            // waits on this process id until the lock on the original is released.
            var child = new ProcessStartInfo(uninstaller, "--cleanup --target \"" + target + "\" --original \"" + current + "\" --wait-for " + Process.GetCurrentProcess().Id + silent) {
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = Path.GetTempPath()
            };
            Process.Start(child);
            return 0;
        } catch (Exception error) {
            // Files deleted before the error stay deleted, and exit code 1 marks the failure.
            MessageBox.Show("Удаление остановлено. Файлы не были удалены полностью.\n\n" + error.Message, Product, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }
    }

    private static int Cleanup(Dictionary<string, string> options) {
        if (options.ContainsKey("wait-for") && int.TryParse(options["wait-for"], out int waitFor)) {
            try { Process.GetProcessById(waitFor).WaitForExit(30000); } catch (ArgumentException) {}
        }
        string original = Path.GetFullPath(options["original"]);
        string target = Path.GetFullPath(options["target"]);
        // The loop makes up to 40 attempts 250 ms apart, about 10 seconds, to let the first
        // process release its file.
        for (int i = 0; i < 40 && File.Exists(original); i++) {
            try { File.Delete(original); }
            catch (IOException) { Thread.Sleep(250); }
            catch (UnauthorizedAccessException) { Thread.Sleep(250); }
        }
        if (File.Exists(original)) throw new IOException("Не удалось удалить uninstall.exe: файл всё ещё используется другим процессом.");
        RemoveEmpty(target);
        if (!options.ContainsKey("silent")) MessageBox.Show("Лаунчер удалён. Настройки и кэш сохранены.", Product, MessageBoxButtons.OK, MessageBoxIcon.Information);
        // Flag 4 is MOVEFILE_DELAY_UNTIL_REBOOT, so a null destination schedules this temp copy
        // for deletion at the next reboot.
        MoveFileEx(Process.GetCurrentProcess().MainModule.FileName, null, 4);
        return 0;
    }

    private static IEnumerable<string> KnownFiles() {
        yield return "SCUM-PVE-Launcher.exe";
        yield return "SCUM-PVE-Launcher.exe.previous";
        yield return "SCUM-PVE-Launcher.exe.previous-install";
        yield return "SCUM-PVE-Launcher.exe.failed";
        yield return "mod-catalog.json";
        yield return "launcher-version.txt";
        yield return "README.md";
        yield return "uninstall.exe";
        yield return "УДАЛИТЬ-LAUNCHER.cmd";
        yield return "Удалить.ps1";
    }
    /// <summary>
    /// Passing false deletes the folder only when it is already empty, so files the user added are
    /// never removed.
    /// </summary>
    private static void RemoveEmpty(string target) { if (Directory.Exists(target) && Directory.GetFileSystemEntries(target).Length == 0) Directory.Delete(target, false); }
    private static bool GameRunning() { return Process.GetProcessesByName("SCUM").Length > 0 || Process.GetProcessesByName("SCUM-Win64-Shipping").Length > 0; }
    /// <summary>
    /// The current process is excluded by id in case the uninstaller itself runs under the
    /// launcher's process name.
    /// </summary>
    private static bool LauncherRunning() {
        foreach (var process in Process.GetProcessesByName("SCUM-PVE-Launcher")) {
            using (process) if (process.Id != Process.GetCurrentProcess().Id && !process.HasExited) return true;
        }
        return false;
    }
    /// <summary>
    /// Every blocked precondition returns 3, and test mode suppresses the message.
    /// </summary>
    private static int Fail(string message, Dictionary<string, string> options) { if (!options.ContainsKey("test")) MessageBox.Show(message, Product, MessageBoxButtons.OK, MessageBoxIcon.Warning); return 3; }
    private static void RemoveShortcuts(string launcher) {
        string[] paths = {
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "SCUM PVE (RU).lnk"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "SCUM PVE (RU).lnk")
        };
        foreach (var shortcut in paths) {
            if (!File.Exists(shortcut)) continue;
            try {
                Type shellType = Type.GetTypeFromProgID("WScript.Shell");
                object shell = Activator.CreateInstance(shellType);
                // CreateShortcut on an existing .lnk path loads that shortcut, so its TargetPath
                // can be read without creating anything.
                object link = shellType.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { shortcut });
                string target = (string)link.GetType().InvokeMember("TargetPath", BindingFlags.GetProperty, null, link, null);
                if (String.Equals(Path.GetFullPath(target), Path.GetFullPath(launcher), StringComparison.OrdinalIgnoreCase)) File.Delete(shortcut);
                Marshal.FinalReleaseComObject(link);
                Marshal.FinalReleaseComObject(shell);
            } catch {}
        }
    }
    /// <summary>
    /// Keys are case-insensitive and a flag with no value gets "true", so "--target C:\x --silent"
    /// yields target=C:\x and silent=true. A repeated key keeps its last value.
    /// </summary>
    private static Dictionary<string, string> Parse(string[] args) {
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < args.Length; i++) {
            if (!args[i].StartsWith("--")) continue;
            string key = args[i].Substring(2);
            string value = "true";
            if (i + 1 < args.Length && !args[i + 1].StartsWith("--")) value = args[++i];
            result[key] = value;
        }
        return result;
    }
}
