/*
 * Turns an index into text: the stored byte arrays for that index go to the native component, and
 * the bytes it returns are read as UTF-8. Nothing is cached, so every call decrypts again and
 * wipes the plain bytes before returning. The native library must therefore be usable whenever a
 * string is requested.
 */
using System.Security.Cryptography;
using System.Text;
using App.Archives;

namespace App.Launcher
{
    /// <summary>
    /// Its only state is the read-only table below.
    /// </summary>
    internal static class StringDecoder
    {
        /// <summary>
        /// Sixteen entries, so valid indexes run from 0 through 15. Each entry holds three arrays
        /// that are passed in order to AeadDecrypt. In every entry the first array is 12 bytes and
        /// the last is 16, while the middle one ranges from 10 to 28 bytes.
        /// </summary>
        private static readonly byte[][][] EncryptedEntries = new byte[][][]{new byte[][]{new byte[]{175, 186, 142, 153, 51, 169, 160, 230, 209, 126, 33, 83}, new byte[]{53, 103, 219, 36, 230, 209, 77, 166, 194, 49, 70, 82, 138, 60, 7, 82, 130, 192, 139, 37, 143, 67, 33, 131, 47, 126, 14, 35}, new byte[]{22, 17, 68, 22, 241, 223, 195, 29, 55, 173, 113, 206, 162, 129, 224, 244}}, new byte[][]{new byte[]{241, 2, 172, 60, 220, 210, 194, 214, 171, 150, 176, 56}, new byte[]{68, 80, 67, 227, 168, 163, 73, 184, 45, 14, 101, 171, 227}, new byte[]{52, 33, 181, 54, 225, 77, 118, 203, 75, 213, 213, 131, 107, 114, 132, 8}}, new byte[][]{new byte[]{74, 176, 19, 51, 28, 231, 35, 115, 119, 169, 97, 215}, new byte[]{88, 79, 104, 217, 79, 244, 228, 32, 244, 89, 96, 194, 30, 226, 26, 186, 19, 117, 155, 102, 20, 142, 11, 119, 162, 145}, new byte[]{60, 159, 52, 86, 210, 180, 19, 195, 70, 194, 95, 177, 157, 145, 10, 146}}, new byte[][]{new byte[]{74, 188, 132, 97, 204, 72, 83, 189, 162, 24, 156, 157}, new byte[]{11, 213, 144, 168, 27, 162, 12, 16, 32, 75, 184, 142, 33, 130, 54, 204, 225, 53, 245, 93, 213, 235, 30, 254}, new byte[]{68, 226, 78, 214, 162, 108, 6, 243, 186, 21, 111, 39, 231, 135, 81, 214}}, new byte[][]{new byte[]{221, 66, 240, 222, 149, 97, 182, 160, 113, 77, 107, 79}, new byte[]{33, 237, 53, 47, 151, 70, 249, 1, 121, 246, 104, 54, 133, 98, 145, 13, 141, 130, 164, 193, 131, 36, 35, 60, 168, 161, 63, 162}, new byte[]{118, 65, 234, 21, 143, 119, 80, 212, 167, 239, 15, 233, 132, 146, 104, 209}}, new byte[][]{new byte[]{78, 96, 64, 175, 126, 247, 6, 139, 115, 204, 17, 243}, new byte[]{194, 126, 239, 127, 185, 97, 201, 166, 223, 76, 233, 110, 168, 122, 158, 192}, new byte[]{106, 109, 173, 90, 219, 250, 59, 61, 43, 16, 44, 236, 60, 222, 3, 211}}, new byte[][]{new byte[]{102, 98, 89, 240, 114, 73, 100, 47, 13, 44, 168, 36}, new byte[]{31, 189, 192, 21, 39, 240, 89, 123, 104, 201, 233, 42, 243, 227, 177, 196, 142, 117}, new byte[]{104, 106, 207, 135, 56, 155, 88, 130, 180, 239, 14, 21, 189, 143, 82, 154}}, new byte[][]{new byte[]{164, 61, 129, 96, 161, 120, 149, 212, 176, 153, 129, 40}, new byte[]{105, 23, 215, 76, 39, 149, 181, 82, 35, 187, 123, 199, 220, 43}, new byte[]{218, 188, 184, 11, 105, 192, 2, 108, 166, 5, 74, 182, 181, 129, 14, 68}}, new byte[][]{new byte[]{153, 200, 115, 137, 94, 180, 197, 142, 213, 124, 253, 48}, new byte[]{140, 148, 28, 162, 210, 25, 173, 147, 185, 94, 213, 194, 48, 69, 131, 225, 132}, new byte[]{176, 223, 44, 218, 15, 66, 233, 96, 120, 238, 209, 72, 200, 22, 204, 7}}, new byte[][]{new byte[]{233, 207, 173, 166, 154, 183, 244, 223, 229, 116, 242, 24}, new byte[]{164, 19, 245, 228, 192, 10, 201, 72, 81, 103, 100, 90, 214, 112}, new byte[]{98, 183, 86, 58, 42, 194, 123, 180, 12, 43, 16, 183, 183, 37, 106, 241}}, new byte[][]{new byte[]{211, 183, 132, 16, 38, 119, 114, 111, 206, 193, 20, 217}, new byte[]{253, 94, 102, 157, 3, 131, 119, 17, 214, 118, 144, 60, 147, 244, 220}, new byte[]{89, 25, 203, 214, 205, 97, 3, 85, 98, 187, 222, 3, 46, 87, 8, 60}}, new byte[][]{new byte[]{168, 229, 131, 70, 231, 235, 30, 59, 146, 2, 67, 108}, new byte[]{124, 20, 225, 201, 192, 191, 169, 64, 118, 215, 99, 67, 12, 6, 159, 87}, new byte[]{93, 68, 142, 115, 164, 249, 183, 253, 214, 48, 231, 217, 183, 136, 135, 4}}, new byte[][]{new byte[]{254, 27, 64, 34, 230, 240, 32, 254, 204, 171, 60, 108}, new byte[]{63, 117, 143, 179, 151, 24, 82, 75, 161, 62}, new byte[]{101, 128, 20, 199, 228, 196, 205, 141, 120, 161, 39, 176, 3, 211, 84, 75}}, new byte[][]{new byte[]{86, 218, 158, 73, 164, 208, 195, 211, 255, 233, 244, 103}, new byte[]{69, 160, 155, 36, 210, 23, 20, 28, 96, 2, 115, 120, 97}, new byte[]{96, 216, 226, 137, 171, 208, 126, 226, 21, 97, 123, 91, 79, 140, 47, 124}}, new byte[][]{new byte[]{22, 104, 44, 193, 30, 179, 248, 60, 0, 17, 94, 39}, new byte[]{164, 38, 146, 148, 207, 1, 156, 114, 207, 144, 124, 143, 224, 89, 33, 208, 74, 127, 96}, new byte[]{43, 77, 35, 40, 28, 234, 245, 103, 175, 179, 57, 52, 168, 149, 177, 176}}, new byte[][]{new byte[]{117, 54, 211, 76, 90, 195, 233, 248, 187, 110, 255, 48}, new byte[]{135, 131, 172, 123, 91, 212, 10, 215, 133, 233, 128, 237, 234, 205, 75}, new byte[]{243, 185, 1, 109, 236, 202, 239, 176, 51, 44, 72, 1, 70, 178, 150, 157}}};

        /// <summary>
        /// The index is used twice: to select the entry and as the first argument to AeadDecrypt.
        /// An index outside 0 to 15 throws IndexOutOfRangeException at the lookup, before any
        /// native call.
        /// </summary>
        internal static string GetString(int index)
        {
            var entry = EncryptedEntries[index];
            // Arguments follow the entry layout: first, middle, then last array. Exceptions from
            // the native call reach the caller unchanged, because this line sits outside the try.
            var plain = NativeLoader.AeadDecrypt(index, entry[0], entry[1], entry[2]);

            try
            {
                // Encoding.UTF8 replaces invalid byte sequences with U+FFFD rather than throwing,
                // so malformed output still yields a string.
                return Encoding.UTF8.GetString(plain);
            }
            finally
            {
                // The finally runs on every exit path. The buffer is zeroed after GetString has
                // built its own copy of the text, so wiping it does not change the returned value.
                CryptographicOperations.ZeroMemory(plain);
            }
        }
    }
}
