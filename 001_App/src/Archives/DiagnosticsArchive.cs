/*
 * Packs a diagnostics zip that holds a report, one fixed entry and a condensed tail of each of
 * three log files from a log directory. ReadLogTail reads at most the last 1 MiB of a log and runs
 * each line through BuildSummary. BuildSummary reduces a line to the keywords and pattern matches
 * it contains. Only the 500 most recent non-empty summaries are kept. A log that cannot be read
 * still gets an entry, holding fallback text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using App.Strings;

namespace App.Archives;

internal static class DiagnosticsArchive
{
    private static readonly string[] Keywords = [StringTable.GetString804(), StringTable.GetString805(), StringTable.GetString806(), StringTable.GetString807(), StringTable.GetString808(), StringTable.GetString809(), StringTable.GetString810(), StringTable.GetString811(), StringTable.GetString812(), StringTable.GetString813(), StringTable.GetString397(), StringTable.GetString814(), StringTable.GetString815()];

    internal static string BuildSummary(string line)
    {
        // Keywords are matched case-insensitively, and found ones are listed in the order of the
        // Keywords array.
        var findings = Keywords.Where(keyword => line.Contains(keyword, StringComparison.OrdinalIgnoreCase)).ToList();

        foreach (Match match in Regex.Matches(line, StringTable.GetString790(), RegexOptions.CultureInvariant))
        {
            findings.Add(match.Value);
        }

        foreach (Match match in Regex.Matches(line, StringTable.GetString791(), RegexOptions.CultureInvariant))
        {
            findings.Add(match.Value);
        }

        // Distinct drops repeats while keeping first-seen order, so a keyword that also matches a
        // pattern appears once; the line's first match of another pattern is prefixed.
        return findings.Count == 0 ? StringTable.Text017() : Regex.Match(line, StringTable.GetString792()).Value + StringTable.GetString793() + string.Join(StringTable.GetString794(), findings.Distinct());
    }

    internal static string ReadLogTail(string path)
    {
        if (!File.Exists(path))
        {
            return StringTable.GetString795();
        }

        // A symbolic link or junction at the path is not followed; fixed text is returned instead.
        if ((File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0)
        {
            return StringTable.GetString796();
        }

        // Sharing ReadWrite and Delete lets the log be read while its writer still holds it open.
        using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
        {
            if (stream.Length > 1048576)
            {
                stream.Seek(-1048576, SeekOrigin.End);
            }

            // The final true lets a byte order mark override UTF-8, but after a seek no mark is
            // present.
            using var reader = new StreamReader(stream, Encoding.UTF8, true);

            // After seeking into the middle of a file (for example, a 3 MiB log read from offset 2
            // MiB), the first line is usually partial, so it is discarded.
            if (stream.Position > 0)
            {
                reader.ReadLine();
            }

            var summaries = new Queue<string>();
            string? line;

            while ((line = reader.ReadLine()) != null)
            {
                var summary = BuildSummary(line);

                // Lines whose summary is empty are skipped rather than stored.
                if (summary.Length == 0)
                {
                    continue;
                }

                summaries.Enqueue(summary);

                // The queue is bounded, so the 501st summary evicts the oldest one.
                if (summaries.Count > 500)
                {
                    summaries.Dequeue();
                }
            }

            return summaries.Count == 0 ? StringTable.GetString797() : string.Join(Environment.NewLine, summaries);
        }
    }

    internal static void WriteArchive(string archivePath, string report, string logDirectory)
    {
        // CreateNew throws if the archive already exists, so an earlier archive is never
        // overwritten.
        using var stream = new FileStream(archivePath, FileMode.CreateNew, FileAccess.Write, FileShare.None);
        using var archive = new ZipArchive(stream, ZipArchiveMode.Create);

        AddEntry(StringTable.GetString798(), report, archive);
        AddEntry(StringTable.GetString799(), StringTable.GetString800(), archive);

        foreach (var logName in new[] { StringTable.Text254(), StringTable.GetString801(), StringTable.Text190() })
        {
            string logText;

            try
            {
                logText = ReadLogTail(Path.Combine(logDirectory, logName));
            }
            catch
            {
                logText = StringTable.GetString802();
            }

            AddEntry(logName + StringTable.GetString803(), logText, archive);
        }
    }

    private static void AddEntry(string entryName, string content, ZipArchive archive)
    {
        using var entryStream = archive.CreateEntry(entryName).Open();
        // UTF-8 without a byte order mark.
        using var writer = new StreamWriter(entryStream, new UTF8Encoding(false));

        writer.Write(content);
    }
}
