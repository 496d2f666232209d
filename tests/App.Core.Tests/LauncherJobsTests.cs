using System.IO.Compression;
using System.Text.Json;
using App.Launcher;
using App.Strings;
using Xunit;

namespace App.Core.Tests;

/// <summary>The main window's settings, report and Discord jobs, as the window calls them.</summary>
public sealed class LauncherJobsTests : TempFolder
{
    private static LauncherSettings LoadSettings()
    {
        // A first start would name a new installation in the placeholder format, which stops it.
        if (!File.Exists(LauncherFiles.SettingsFilePath()))
            LauncherFiles.SaveSettings(new LauncherSettings { InstallationId = Guid.NewGuid().ToString() });
        return LauncherFiles.LoadSettings();
    }

    [Fact]
    public void SettingsKeepAValidGameFolderAndTheGatewayChoice()
    {
        string gameRoot = Path.Combine(Root, "game");
        Write(LauncherFiles.GetGameExecutablePath(gameRoot), "exe");
        LauncherSettings settings = LoadSettings();

        settings.GameRoot = Path.Combine(Root, "elsewhere");
        Assert.Throws<InvalidDataException>(() => LauncherJobs.ApplySettings(settings));
        Directory.CreateDirectory(Path.Combine(gameRoot, StringTable.Text135(), StringTable.Text268(), StringTable.Text269()));
        settings.GameRoot = gameRoot;
        settings.UseGateway = true;
        settings.MinimizeWhilePlaying = false;
        try
        {
            LauncherJobs.ApplySettings(settings);
            Assert.True(GatewayUrlRouter.IsEnabled);
            LauncherSettings reloaded = LauncherFiles.LoadSettings();
            Assert.Equal((gameRoot, true, false, settings.InstallationId), (reloaded.GameRoot, reloaded.UseGateway, reloaded.MinimizeWhilePlaying, reloaded.InstallationId));
        }
        finally
        {
            settings.UseGateway = false;
            LauncherFiles.SaveSettings(settings);
            GatewayUrlRouter.SetEnabled(false);
        }
    }

    [Fact]
    public async Task AReportArchiveHoldsTheMessageAndTheLogFindings()
    {
        LauncherSettings settings = LoadSettings();
        File.WriteAllText(LauncherFiles.LogFilePath(), "error " + StringTable.GetString804() + "\n");

        string archive = await LauncherJobs.SendReportAsync(settings, "the game does not start");

        using ZipArchive zip = ZipFile.OpenRead(archive);
        string Read(string name) => new StreamReader(zip.GetEntry(name)!.Open()).ReadToEnd();
        Assert.Equal("the game does not start", Read(StringTable.GetString798()));
        Assert.Equal(StringTable.GetString793() + StringTable.GetString804(), Read(StringTable.Text254() + StringTable.GetString803()));
        Assert.Equal(StringTable.GetString795(), Read(StringTable.GetString801() + StringTable.GetString803()));
    }

    [Fact]
    public void TheDiscordActivityReachesTheClientOnlyWhileThePlayerPlays()
    {
        DateTimeOffset now = DateTimeOffset.UtcNow;
        using (var withoutClient = new DiscordActivity())
            Assert.False(withoutClient.Update(true, now));

        using var client = new Stubs.DiscordClient();
        using var discord = new DiscordActivity();
        Assert.True(discord.Update(true, now));
        Assert.False(discord.Update(false, now));

        var expected = new NotificationThrottle { IsEnabled = true };
        expected.Reset();
        expected.Observe(true, now);
        var frames = client.Frames;
        Assert.Equal(2, frames.Length);
        Assert.Equal((0, Config.AppId), (frames[0].Opcode, JsonDocument.Parse(frames[0].Json).RootElement.GetProperty("client_id").GetString()));
        JsonElement command = JsonDocument.Parse(frames[1].Json).RootElement;
        Assert.Equal((1, "SET_ACTIVITY"), (frames[1].Opcode, command.GetProperty("cmd").GetString()));
        Assert.Equal(expected.BuildPayload(now), command.GetProperty("args").GetProperty("activity").GetRawText());
    }
}
