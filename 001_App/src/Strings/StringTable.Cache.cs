/*
 * STAND-IN. The encoded string data and its decoder are not part of this repository. DecodeAndCache
 * stores and returns, for a slot, the placeholder "s" followed by the slot number, never the hidden
 * text, so that the launcher builds and its logic runs on placeholder values.
 */
namespace App.Strings
{
    internal partial class StringTable
    {
        /// <summary>
        /// One entry per slot: the accessors read slots 0 through 1299.
        /// </summary>
        private static readonly string?[] Cache = new string?[1300];

        private static string DecodeAndCache(int slot, int offset, int length)
        {
            return Cache[slot] = "s" + slot;
        }
    }
}
