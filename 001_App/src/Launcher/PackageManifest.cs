using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text.Json;
using System.Text.Json.Serialization;
using App.Strings;

namespace App.Launcher;

public sealed class PackageManifest
{
    [JsonPropertyName("SchemaVersion")]
    public int SchemaVersion
    {
        get;

        set;
    } = ManifestSerializer.SchemaVersion;

    [JsonPropertyName("Version")]
    public string Version
    {
        get;

        set;
    } = string.Empty;

    [JsonPropertyName("RuntimeSetId")]
    public string RuntimeSetId
    {
        get;

        set;
    } = string.Empty;

    [JsonPropertyName("RuntimeVfsVersion")]
    public int RuntimeVfsVersion
    {
        get;

        set;
    } = ManifestSerializer.RuntimeVfsVersion;

    [JsonPropertyName("MinimumLauncherVersion")]
    public string MinimumLauncherVersion
    {
        get;

        set;
    } = "0.0.0.0";

    [JsonPropertyName("Bootstrap")]
    public BootstrapEntry Bootstrap
    {
        get;

        set;
    } = new BootstrapEntry();

    [JsonPropertyName("Files")]
    public List<PackageFile> Files
    {
        get;

        set;
    } = new List<PackageFile>();

    [JsonPropertyName("WritablePaths")]
    public List<string> WritablePaths
    {
        get;

        set;
    } = new List<string>();

    [JsonPropertyName("ScratchLimitBytes")]
    public long ScratchLimitBytes
    {
        get;

        set;
    }

    [JsonPropertyName("Signature")]
    public string Signature
    {
        // Has no initializer, so it is null until set; Validate does not check it.
        get;

        set;
    }

    public void Validate()
    {
        if (SchemaVersion != ManifestSerializer.SchemaVersion ||
            RuntimeVfsVersion != ManifestSerializer.RuntimeVfsVersion ||
            !ManifestSerializer.IdPattern().IsMatch(RuntimeSetId ?? string.Empty) ||
            string.IsNullOrWhiteSpace(Version))
            throw new InvalidDataException(StringTable.Text018());
        if (!System.Version.TryParse(MinimumLauncherVersion, out _))
            throw new InvalidDataException(StringTable.Text019());
        // Checked before the helpers so that a null list gets its own error.
        if (Files is null || WritablePaths is null)
            throw new InvalidDataException(StringTable.Text020());
        ManifestSerializer.ValidateBootstrap(Bootstrap);
        ManifestSerializer.ValidateFiles(Files);
        // Zero is allowed; the upper bound is 256 MiB.
        if (ScratchLimitBytes is < 0 or > ManifestSerializer.MaxScratchBytes)
            throw new InvalidDataException(StringTable.Text021());
        var writablePaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var writablePath in WritablePaths)
        {
            // Writable paths must already be in normalized form and must be unique, ignoring case.
            if (!string.Equals(ManifestSerializer.NormalizeRelativePath(writablePath), writablePath, StringComparison.Ordinal) ||
                !writablePaths.Add(writablePath))
                throw new InvalidDataException(StringTable.Text022());
        }
        foreach (var writablePath in writablePaths)
        {
            // A writable path may not name a packaged file or a folder containing one. With "data"
            // writable, "data" and "data/a.txt" are rejected, but "database.db" passes because the
            // prefix test appends "/".
            if (Files.Any(file => file.RelativePath.Equals(writablePath, StringComparison.OrdinalIgnoreCase) ||
                                 file.RelativePath.StartsWith(writablePath + "/", StringComparison.OrdinalIgnoreCase)))
                throw new InvalidDataException(StringTable.Text023());
        }
    }
}
