/*
 * Validates the parts of a package manifest and turns a manifest into the canonical bytes that
 * Serialize returns. Paths, container names and hashes are checked against fixed shapes and
 * limits. PackageManifest.Validate calls the helpers here, and Serialize runs that validation
 * first, so it only emits manifests that pass. Each field becomes a length-prefixed key/value line
 * in a fixed order, and counts are written ahead of the repeated file and writable-path groups.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using App.Strings;

namespace App.Launcher;

public static partial class ManifestSerializer
{
    internal const int SchemaVersion = 2;
    internal const int RuntimeVfsVersion = 2;
    /// <summary>
    /// Caps are 256 MiB for a manifest's scratch limit and 512 MiB for the summed sizes of all
    /// packaged files.
    /// </summary>
    internal const long MaxScratchBytes = 256L * 1024 * 1024;
    internal const long MaxTotalBytes = 512L * 1024 * 1024;

    [GeneratedRegex("^[0-9a-f]{32}$", RegexOptions.CultureInvariant)]
    public static partial Regex IdPattern();

    /// <summary>
    /// Container names are exactly 32 lowercase hex characters plus ".spve"; uppercase hex is
    /// rejected here, unlike in Sha256Regex.
    /// </summary>
    [GeneratedRegex("^[0-9a-f]{32}\\.spve$", RegexOptions.CultureInvariant)]
    public static partial Regex SpvePattern();

    [GeneratedRegex("^[0-9a-fA-F]{64}$", RegexOptions.CultureInvariant)]
    private static partial Regex Sha256Regex();

    /// <summary>
    /// Returns the path with backslashes turned into forward slashes and throws on anything else
    /// out of shape: "bin\app.dll" becomes "bin/app.dll", while "../x", "a//b", "c:x" and "a./b"
    /// throw. Callers compare the result with the input, which requires paths to be stored already
    /// in this form.
    /// </summary>
    public static string NormalizeRelativePath(string relativePath)
    {
        if (string.IsNullOrWhiteSpace(relativePath) || relativePath.Length > 220 || relativePath.Contains(':'))
            throw new InvalidDataException(StringTable.Text025());
        relativePath = relativePath.Replace('\\', '/');
        if (relativePath.StartsWith('/') || relativePath.EndsWith('/') || relativePath.Contains("//", StringComparison.Ordinal))
            throw new InvalidDataException(StringTable.Text025());
        var segments = relativePath.Split('/');
        var invalidFileNameChars = Path.GetInvalidFileNameChars();
        foreach (var segment in segments)
        {
            // Rejects empty, dot and dot-dot segments, names ending in a space or a dot, and any
            // character that is invalid in a file name.
            if (segment is "" or "." or ".." ||
                segment.EndsWith(' ') || segment.EndsWith('.') ||
                segment.IndexOfAny(invalidFileNameChars) >= 0)
                throw new InvalidDataException(StringTable.Text025());
        }
        return string.Join('/', segments);
    }

    public static void ValidateBootstrap(BootstrapEntry? bootstrap)
    {
        // The file name must carry no directory part and must end in .exe. The size must be
        // positive, whereas ValidateFiles allows zero-length files.
        if (bootstrap is null ||
            bootstrap.FileName != Path.GetFileName(bootstrap.FileName) ||
            !bootstrap.FileName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ||
            !SpvePattern().IsMatch(bootstrap.ContainerId ?? string.Empty) ||
            bootstrap.SizeBytes <= 0 ||
            !Sha256Regex().IsMatch(bootstrap.Sha256 ?? string.Empty))
            throw new InvalidDataException(StringTable.Text030());
    }

    public static void ValidateFiles(IReadOnlyCollection<PackageFile>? files)
    {
        // Accepts between 1 and 2,000 entries; paths and container names must each be unique,
        // ignoring case.
        if (files is null || files.Count is < 1 or > 2_000)
            throw new InvalidDataException(StringTable.Text031());
        var paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var containers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        long aggregate = 0;
        foreach (var file in files)
        {
            if (!string.Equals(NormalizeRelativePath(file.RelativePath), file.RelativePath, StringComparison.Ordinal) ||
                !paths.Add(file.RelativePath) ||
                !SpvePattern().IsMatch(file.ContainerId ?? string.Empty) ||
                !containers.Add(file.ContainerId) ||
                file.SizeBytes < 0 ||
                !Sha256Regex().IsMatch(file.Sha256 ?? string.Empty))
                throw new InvalidDataException(StringTable.Text032());
            // checked makes a sum past long.MaxValue throw OverflowException rather than wrap. The
            // 512 MiB cap is tested after every file, so validation stops at the first file that
            // crosses it.
            aggregate = checked(aggregate + file.SizeBytes);
            if (aggregate > MaxTotalBytes)
                throw new InvalidDataException(StringTable.Text033());
        }
    }

    /// <summary>
    /// Writes key:length:value and a newline, where length is the value's UTF-8 byte count, so a
    /// value holding ':' or a newline still has a fixed extent; for example, version "1.2" gives
    /// "version:3:1.2" plus a newline.
    /// </summary>
    private static void AppendLine(StringBuilder builder, string key, string value)
    {
        builder.Append(key).Append(':').Append(Encoding.UTF8.GetByteCount(value).ToString(CultureInfo.InvariantCulture)).
            Append(':').Append(value).Append('\n');
    }

    public static byte[] Serialize(PackageManifest manifest)
    {
        // Validation comes first, so an invalid manifest throws before any output is built; the
        // Signature property is never written.
        manifest.Validate();
        var builder = new StringBuilder();
        AppendLine(builder, "spve", "spve-runtime-package");
        AppendLine(builder, "schema", SchemaVersion.ToString(CultureInfo.InvariantCulture));
        AppendLine(builder, "version", manifest.Version);
        AppendLine(builder, StringTable.Text039(), manifest.RuntimeSetId);
        AppendLine(builder, "runtimeVfsVersion", manifest.RuntimeVfsVersion.ToString(CultureInfo.InvariantCulture));
        AppendLine(builder, "minimumLauncher", manifest.MinimumLauncherVersion);
        AppendLine(builder, StringTable.Text042(), manifest.Bootstrap.FileName);
        AppendLine(builder, "bootstrapContainer", manifest.Bootstrap.ContainerId);
        AppendLine(builder, "bootstrapSize", manifest.Bootstrap.SizeBytes.ToString(CultureInfo.InvariantCulture));
        // Digests are lower-cased so that the hex case in the input does not change the output
        // bytes.
        AppendLine(builder, "bootstrapSha256", manifest.Bootstrap.Sha256.ToLowerInvariant());
        AppendLine(builder, "fileCount", manifest.Files.Count.ToString(CultureInfo.InvariantCulture));
        foreach (var file in manifest.Files)
        {
            AppendLine(builder, "fileName", file.RelativePath);
            AppendLine(builder, "fileContainer", file.ContainerId);
            AppendLine(builder, "fileSize", file.SizeBytes.ToString(CultureInfo.InvariantCulture));
            AppendLine(builder, "fileSha256", file.Sha256.ToLowerInvariant());
        }
        AppendLine(builder, "writableCount", manifest.WritablePaths.Count.ToString(CultureInfo.InvariantCulture));
        foreach (var path in manifest.WritablePaths)
            AppendLine(builder, "writablePath", NormalizeRelativePath(path));
        AppendLine(builder, "scratchLimit", manifest.ScratchLimitBytes.ToString(CultureInfo.InvariantCulture));
        return Encoding.UTF8.GetBytes(builder.ToString());
    }

    /// <summary>
    /// Hashes from the stream's current position to its end and returns 64 lowercase hex
    /// characters, the same form Serialize writes.
    /// </summary>
    public static string ComputeSha256Hex(Stream stream)
    {
        return Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant();
    }
}
