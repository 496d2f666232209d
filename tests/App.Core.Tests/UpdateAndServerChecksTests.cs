using System.Net;
using System.Net.Http;
using App.Archives;
using App.Launcher;
using App.Strings;
using Xunit;

namespace App.Core.Tests;

public sealed class UpdateAndServerChecksTests : TempFolder
{
    private static UpdateManifest Catalog(long size) => new()
    {
        LauncherUpdate = new LauncherUpdateInfo
        {
            Version = "2.0.0.0",
            SizeBytes = size,
            Sha256 = StringTable.Text166(),
            DownloadUrl = $"{StringTable.Text123()}://{StringTable.Text124()}/launcher"
        }
    };

    [Fact]
    public void TheUpdaterRefusesAPackageThatTheCatalogDoesNotOffer()
    {
        string package = Write("package", "x");

        var mismatch = Assert.Throws<InvalidDataException>(() => UpdatePackageLoader.Verify(package, StringTable.Text166(), 1, "2.0.0.0", () => Catalog(2)));
        Assert.Equal(StringTable.GetString542(), mismatch.Message);
        Assert.Throws<InvalidDataException>(() => UpdatePackageLoader.Verify(package, StringTable.Text166(), 1, "2.0.0.0", () => new UpdateManifest()));
    }

    [Fact]
    public void PreparingTheUpdateCacheKeepsOnlyTheNamedPackage()
    {
        UpdateManifest catalog = Catalog(1);
        string package = Write(catalog.LauncherUpdate!.FileName, "package");
        string leftover = Write("leftover.tmp", "x");

        UpdateSource.PrepareCache(Root, catalog);

        Assert.True(File.Exists(package));
        Assert.False(File.Exists(leftover));
    }

    [Fact]
    public async Task AForbiddenAnswerFromTheControlServerThrowsWithItsReason()
    {
        using var refused = new HttpResponseMessage(HttpStatusCode.Forbidden) { Content = new StringContent("{\"reason\":\"barred\"}") };
        using var failed = new HttpResponseMessage(HttpStatusCode.InternalServerError);

        Assert.Equal("barred", (await Assert.ThrowsAsync<UnauthorizedAccessException>(() => ResponseValidator.CheckForBanAsync(refused))).Message);
        await ResponseValidator.CheckForBanAsync(failed);
    }
}
