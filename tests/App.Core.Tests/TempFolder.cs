[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace App.Core.Tests;

/// <summary>A fresh folder per test, removed afterwards.</summary>
public abstract class TempFolder : IDisposable
{
    protected readonly string Root = Directory.CreateTempSubdirectory("launcher-test-").FullName;

    protected string Write(string relativePath, string text)
    {
        string path = Path.Combine(Root, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        return path;
    }

    public void Dispose() => Directory.Delete(Root, true);
}

/// <summary>
/// The launcher's data folder, under LocalApplicationData, lies in a temp folder for every test;
/// the tests run one at a time, since the settings there and the gateway switch are shared.
/// </summary>
internal static class DataHome
{
#pragma warning disable CA2255
    [System.Runtime.CompilerServices.ModuleInitializer]
#pragma warning restore CA2255
    internal static void Set() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("launcher-data-").FullName);
}
