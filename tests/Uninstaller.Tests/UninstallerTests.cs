using System.Diagnostics;
using System.Text.RegularExpressions;
using Xunit;

namespace Uninstaller.Tests;

/// <summary>
/// Each test runs the built uninstall.exe under Mono (MONO_IOMAP=all) with HOME and TMPDIR in a
/// fresh folder, so that Mono's registry and the temp copy stay inside it. The names that the
/// program knows (files, processes, registry key) are read from its source. Message boxes need
/// the X display that the README's test command provides through xvfb-run; xdotool answers them.
/// </summary>
public sealed class UninstallerTests : IDisposable
{
    private static readonly string Root = FindRoot();
    private static readonly string Source = File.ReadAllText(Path.Combine(Root, "002_part", "src", "Program.cs"));
    private static readonly string Exe = Path.Combine(Root, "002_part", "bin", "Debug", "net48", "uninstall.exe");
    private static readonly string[] KnownFiles = Regex.Matches(Source, "yield return \"([^\"]+)\"").Select(m => m.Groups[1].Value).ToArray();
    private static readonly string[] ProcessNames = Regex.Matches(Source, "GetProcessesByName\\(\"([^\"]+)\"\\)").Select(m => m.Groups[1].Value).ToArray();
    private static readonly string RegistryKey = Regex.Match(Source, "DeleteSubKeyTree\\(@\"([^\"]+)\"").Groups[1].Value;

    private readonly string _home = Directory.CreateTempSubdirectory("uninstall-test-").FullName;
    private readonly string _target;

    public UninstallerTests()
    {
        _target = Path.Combine(_home, "install");
        Directory.CreateDirectory(_target);
    }

    public void Dispose() => Directory.Delete(_home, true);

    [Fact]
    public void TestModeDeletesOnlyKnownFilesAndThenTheEmptyFolder()
    {
        foreach (string name in KnownFiles)
            File.WriteAllText(Path.Combine(_target, name), "x");
        File.WriteAllText(Path.Combine(_target, "user-notes.txt"), "keep");

        Assert.Equal(0, Run("--test", "--no-shortcuts", "--target", _target));
        Assert.Equal(new[] { "user-notes.txt" }, Directory.GetFileSystemEntries(_target).Select(Path.GetFileName));

        File.Delete(Path.Combine(_target, "user-notes.txt"));
        File.WriteAllText(Path.Combine(_target, KnownFiles[0]), "x");
        Assert.Equal(0, Run("--test", "--no-shortcuts", "--target", _target));
        Assert.False(Directory.Exists(_target));
    }

    [Fact]
    public void AnInstallationJournalRefusesWithExitThree()
    {
        string journal = Path.Combine(_home, "installation.json");
        File.WriteAllText(journal, "{}");
        File.WriteAllText(Path.Combine(_target, KnownFiles[0]), "x");

        Assert.Equal(3, Run("--test", "--target", _target, "--journal", journal));
        Assert.True(File.Exists(Path.Combine(_target, KnownFiles[0])));
    }

    [Fact]
    public void ARunningGameOrLauncherRefusesWithExitThree()
    {
        foreach (string processName in new[] { ProcessNames[0], ProcessNames[^1] })
        {
            string fake = Path.Combine(_home, processName);
            File.Copy("/bin/sleep", fake, true);
            using Process running = Process.Start(fake, "30");
            try
            {
                Assert.Equal(3, Run("--test", "--target", _target));
            }
            finally
            {
                running.Kill();
                running.WaitForExit();
            }
        }
    }

    [Fact]
    public void AnsweringNoToThePromptExitsTwoAndDeletesNothing()
    {
        File.WriteAllText(Path.Combine(_target, KnownFiles[0]), "x");

        Assert.Equal(2, Run(new[] { "--target", _target }, "n"));
        Assert.True(File.Exists(Path.Combine(_target, KnownFiles[0])));
    }

    [Fact]
    public void FullUninstallCopiesItselfToTempAndTheCleanupChildRemovesTheOriginal()
    {
        foreach (string name in KnownFiles)
            File.WriteAllText(Path.Combine(_target, name), "x");

        // Under Mono the program's own path is the mono binary, so the copy in the temp folder is
        // of mono; the child it starts cannot run, and --cleanup is started here instead.
        Assert.Equal(0, Run("--confirmed", "--silent", "--no-shortcuts", "--target", _target));
        Assert.Empty(Directory.GetFileSystemEntries(_target));
        Assert.Single(Directory.GetFiles(Path.Combine(_home, "tmp"), "*.exe"));

        string original = Path.Combine(_home, "uninstall.exe");
        File.WriteAllText(original, "x");
        // MoveFileEx is a kernel32 call that Mono lacks: the error box that follows is dismissed.
        Run(new[] { "--cleanup", "--silent", "--target", _target, "--original", original, "--wait-for", "999999" }, "Return");
        Assert.False(File.Exists(original));
        Assert.False(Directory.Exists(_target));
    }

    [Fact]
    public void TheUninstallRegistryEntryIsRemovedUnlessNoRegistry()
    {
        // Mono keeps HKCU under ~/.mono/registry with lower-cased key folders.
        string key = Path.Combine(new[] { _home, ".mono", "registry", "CurrentUser" }
            .Concat(RegistryKey.ToLowerInvariant().Split('\\')).ToArray());
        Directory.CreateDirectory(key);
        File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"DisplayName\" type=\"string\">x</value></values>");

        Assert.Equal(0, Run("--test", "--no-registry", "--target", _target));
        Assert.True(Directory.Exists(key));
        Assert.Equal(0, Run("--test", "--target", Path.Combine(_home, "other")));
        Assert.False(Directory.Exists(key));
    }

    [Fact]
    public void ParsingIgnoresStrayArgumentsAndCaseAndAWaitForWithoutProcess()
    {
        File.WriteAllText(Path.Combine(_target, KnownFiles[0]), "x");
        Stopwatch clock = Stopwatch.StartNew();

        Assert.Equal(0, Run("stray", "--TEST", "--Target", _target, "--wait-for", "999999", "--no-shortcuts"));
        Assert.False(Directory.Exists(_target));
        Assert.True(clock.Elapsed < TimeSpan.FromSeconds(25));
    }

    /// <summary>Runs the uninstaller; a key, when given, answers its first window.</summary>
    private int Run(string[] args, string? key = null)
    {
        Directory.CreateDirectory(Path.Combine(_home, "tmp"));
        var start = new ProcessStartInfo("mono") { UseShellExecute = false };
        start.ArgumentList.Add(Exe);
        foreach (string arg in args)
            start.ArgumentList.Add(arg);
        start.Environment["MONO_IOMAP"] = "all";
        start.Environment["HOME"] = _home;
        start.Environment["TMPDIR"] = Path.Combine(_home, "tmp");
        using Process process = Process.Start(start)!;
        if (key != null)
        {
            string window = "";
            for (int i = 0; i < 100 && window == "" && !process.HasExited; i++)
            {
                Thread.Sleep(200);
                window = Output("xdotool", "search", "--onlyvisible", "--pid", process.Id.ToString()).Split('\n')[0].Trim();
            }
            Thread.Sleep(500);
            Output("xdotool", "key", "--window", window, key);
        }
        Assert.True(process.WaitForExit(60000));
        return process.ExitCode;
    }

    private int Run(params string[] args) => Run(args, null);

    private static string Output(string file, params string[] args)
    {
        using Process process = Process.Start(new ProcessStartInfo(file, args) { RedirectStandardOutput = true, UseShellExecute = false })!;
        string text = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return text;
    }

    private static string FindRoot()
    {
        var folder = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(folder.FullName, "Launcher.sln")))
            folder = folder.Parent!;
        return folder.FullName;
    }
}
