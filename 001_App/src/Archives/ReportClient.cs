/*
 * Sends a best-effort diagnostic report over one shared static HttpClient. The client's handler
 * chain has a 4 s connect timeout, and its 6 s overall timeout fires before the inner handler's 12
 * s limit. The method never throws to its caller. It returns silently when settings are
 * incomplete, and it logs a non-202 status or any exception instead of propagating it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using App.Launcher;
using App.Strings;

namespace App.Archives;

public static class ReportClient
{
    private static readonly HttpClient Client = new(EndpointBuilder.CreateHandler(4))
    {
        Timeout = TimeSpan.FromSeconds(6),
    };

    public static async Task SendReportAsync(LauncherSettings settings, string message, int? code = default)
    {
        try
        {
            // Without a status URL or a parseable GUID installation id, nothing is sent and
            // nothing is logged.
            if (!string.IsNullOrWhiteSpace(settings.ServerStatusUrl) && Guid.TryParse(settings.InstallationId, out _))
            {
                // BuildEndpoint throws InvalidDataException when the configured URL is not the one
                // accepted base. The catch below turns that into a log line.
                var endpoint = EndpointBuilder.BuildEndpoint(settings.ServerStatusUrl, StringTable.Text241());

                // The body carries the installation id, the message, the app version, the OS
                // version, the UI culture, the UTC offset in whole minutes (UTC+3 gives 180) and
                // the optional code, which is serialized as null when absent.
                using var response = await Client
                    .PostAsJsonAsync(
                        endpoint,
                        new Dictionary<string, object?>
                        {
                            [StringTable.GetString747()] = settings.InstallationId,
                            [StringTable.CachedString1227()] = message,
                            [StringTable.GetString749()] = LauncherFiles.AppVersion,
                            [StringTable.CachedString1228()] = Environment.OSVersion.Version.ToString(),
                            [StringTable.CachedString1229()] = System.Globalization.CultureInfo.CurrentUICulture.Name,
                            [StringTable.CachedString1230()] = (int)TimeZoneInfo.Local.GetUtcOffset(DateTimeOffset.Now).TotalMinutes,
                            [StringTable.GetString751()] = code,
                        })
                    .ConfigureAwait(false);

                // Only 202 Accepted counts as success. Any other status, including 200, is logged
                // with its numeric code.
                if (response.StatusCode != HttpStatusCode.Accepted)
                {
                    LauncherFiles.AppendLog($"{StringTable.CachedString1231()}{(int)response.StatusCode}");
                }
            }
        }
        catch (Exception exception)
        {
            // Only the exception type name is logged, not its message.
            LauncherFiles.AppendLog(StringTable.CachedString1232() + exception.GetType().Name);
        }
    }
}
