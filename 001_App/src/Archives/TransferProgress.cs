/*
 * Immutable record for one item's position in a batch transfer and its byte progress.
 */
using System;

namespace App.Archives;

internal sealed record TransferProgress(
    string? Name,
    int Index,
    int Count,
    long StartOffset,
    long EndOffset,
    long BytesDone,
    long BytesTotal)
{
    public double PercentComplete
    {
        get
        {
            if (BytesTotal > 0)
            {
                // E.g. 50 of 200 bytes gives 25; overshoot clamps to 100.
                return Math.Clamp(BytesDone * 100d / BytesTotal, 0d, 100d);
            }
            else
            {
                return 0;
            }
        }
    }
}
