/*
 * Refetches a value, passing each result to the next fetch, until its expiry lies more than 15
 * seconds ahead of clock, and gives up with IOException after 8 attempts.
 */
using System.IO;
using App.Strings;

namespace App.Archives;

internal static class RetryHelper
{
    private const int MaxAttempts = 8;

    private const int FreshnessMarginSeconds = 15;

    internal static async System.Threading.Tasks.Task<T> RetryWithExpiryAsync<T>(System.Func<T, System.Threading.Tasks.Task<T>> fetch, T current, System.Func<T, System.DateTimeOffset?> readExpiry, System.Func<System.DateTimeOffset> clock)
    {
        System.DateTimeOffset? expiry;
        for (int i = 0; i < MaxAttempts; i++)
        {
            T result;
            {
                result = await fetch(current).ConfigureAwait(false);
            }

            expiry = readExpiry(result);
            // A missing expiry, or one at least 600 seconds past, aborts at once; with clock at
            // 12:00:00, an expiry of 11:59:50 passes here but is not fresh, so the loop fetches
            // again.
            if (expiry == null || expiry.GetValueOrDefault() <= clock().AddSeconds(-600.0))
                throw new global::System.IO.InvalidDataException(StringTable.GetString870());

            if (expiry != null && expiry.GetValueOrDefault() > clock().AddSeconds(FreshnessMarginSeconds))
                return result;

            current = result;
        }

        throw new global::System.IO.IOException(StringTable.lL());
    }
}
