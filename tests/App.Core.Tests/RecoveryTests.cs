using System.Text.Json;
using App.Archives;
using App.Launcher;
using App.Strings;
using Xunit;

namespace App.Core.Tests;

/// <summary>
/// What a later run puts back after an interrupted one: the overlay journal at start-up, and the
/// steps of an interrupted update install.
/// </summary>
public sealed class RecoveryTests : TempFolder
{
    private string GameRoot => Path.Combine(Root, "game");
    private string DataDirectory => Path.Combine(Root, "data");
    private string ModsFolder => Path.Combine(GameRoot, StringTable.Text135(), StringTable.Text268(), StringTable.Text269());

    public RecoveryTests()
    {
        Write(LauncherFiles.GetGameExecutablePath(GameRoot), "exe");
        Directory.CreateDirectory(ModsFolder);
        Directory.CreateDirectory(DataDirectory);
    }

    [Fact]
    public void OverlayInstallPutsBackTheFolderThatAnInterruptedSessionMovedAside()
    {
        Write(Path.Combine(DataDirectory, StringTable.Text253()), JsonSerializer.Serialize(new LauncherSettings { GameRoot = GameRoot }));
        string backupRoot = Path.Combine(GameRoot, StringTable.GetString716() + "owner");
        string target = Path.Combine(GameRoot, StringTable.Text135(), StringTable.Text261(), StringTable.Text262(),
            StringTable.GetString656(), StringTable.GetString657(), "pak", StringTable.GetString730());
        string backup = Path.Combine(backupRoot, "previous");
        Write(Path.Combine(backup, "original.pak"), "original");
        Directory.CreateDirectory(target);
        string journal = Write(Path.Combine(DataDirectory, StringTable.Text331()), JsonSerializer.Serialize(new OverlayConfig
        {
            GameRoot = GameRoot,
            BackupRoot = backupRoot,
            VfsTarget = target,
            Mounts = [new MountRecord { Prefix = "pak", Target = target, Backup = backup, HadTarget = true, State = StringTable.GetString619() }]
        }));

        // The journal's last step, its rename, takes a GUID format from the string table, which the
        // placeholder of the stand-in string table is not; everything before it runs.
        Assert.IsType<FormatException>(Record.Exception(() => OverlayInstaller.Install(DataDirectory)));

        Assert.Equal("original", File.ReadAllText(Path.Combine(target, "original.pak")));
        Assert.False(Directory.Exists(backupRoot));
        var done = JsonSerializer.Deserialize<OverlayConfig>(File.ReadAllText(journal))!;
        Assert.Equal(StringTable.GetString723(), done.Mounts.Single().State);
    }

    [Fact]
    public async Task InstallUpdateVerifiesThenRestoresBackupsAndStoresThePendingManifest()
    {
        string verifyList = Write(Path.Combine(DataDirectory, StringTable.Text280()), "{\"SchemaVersion\":1,\"Version\":\"1\",\"Mods\":[]}");
        string restore = Write(Path.Combine(DataDirectory, StringTable.Text329()), "{\"Config/Game.ini\":\"backups/Game.ini\"}");
        Write(Path.Combine(DataDirectory, "backups", "Game.ini"), "saved");
        string pending = Write(Path.Combine(DataDirectory, StringTable.Text328()), "pending manifest");

        await DeferredInstaller.InstallUpdateAsync(GameRoot, DataDirectory, skipProcessCheck: true);

        Assert.False(File.Exists(verifyList));
        Assert.False(File.Exists(restore));
        Assert.Equal("saved", File.ReadAllText(Path.Combine(GameRoot, "Config", "Game.ini")));
        Assert.False(File.Exists(pending));
        Assert.Equal("pending manifest", File.ReadAllText(Path.Combine(ModsFolder, StringTable.GetString615())));
    }

    [Fact]
    public async Task InstallUpdateStopsWhileAListedModFileIsDamaged()
    {
        string mod = "a" + StringTable.Text270();
        Write(Path.Combine(ModsFolder, mod), "damaged");
        string verifyList = Write(Path.Combine(DataDirectory, StringTable.Text280()),
            $"{{\"SchemaVersion\":1,\"Version\":\"1\",\"Mods\":[{{\"FileName\":\"{mod}\",\"SizeBytes\":7,\"Sha256\":\"{StringTable.Text166()}\"}}]}}");
        string pending = Write(Path.Combine(DataDirectory, StringTable.Text328()), "pending manifest");

        var error = await Assert.ThrowsAsync<InvalidDataException>(() => DeferredInstaller.InstallUpdateAsync(GameRoot, DataDirectory, skipProcessCheck: true));

        Assert.Contains(mod, error.Message);
        Assert.True(File.Exists(verifyList));
        Assert.True(File.Exists(pending));
    }
}
