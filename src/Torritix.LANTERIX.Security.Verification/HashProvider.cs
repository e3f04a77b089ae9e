using System;
using System.IO;
using System.Security.Cryptography;

namespace Torritix.LANTERIX.Security.Verification
{
    /// <summary>
    /// It holds necessary information regarding hash file.
    /// </summary>
    internal static class HashProvider
    {
        /// <summary>
        /// Returns computed hash by using cryptographic service provider of specified algorithm type.
        /// </summary>
        /// <param name="path">File path for which hash needs to be computed.</param>
        /// <param name="algorithmFactory">Type of crypto factory instance delegate.</param>
        public static string ComputeHash(string path, Func<HashAlgorithm> algorithmFactory)
        {
            // Compute file content hash.
            using (var hashAlgorithm = algorithmFactory())
            using (var stream = File.OpenRead(path))
                return BitConverter.ToString(value: hashAlgorithm.ComputeHash(inputStream: stream))
                    .Replace(oldValue: "-", newValue: string.Empty);
        }

        /// <summary>
        /// Verifies the specified hash value with provided file.
        /// </summary>
        /// <param name="path">File path for which hash needs to be verified.</param>
        /// <param name="algorithmFactory">The type of hash provider instance to create.</param>
        /// <param name="expected">The hash value to verify.</param>
        internal static bool Verify(string expected, string path, Func<HashAlgorithm> algorithmFactory)
        {
            // The computed value is uppercase hex with no separators, e.g. 32 bytes of SHA-256
            // give 64 characters.
            var computed = ComputeHash(path: path, algorithmFactory: algorithmFactory);
            // Case is ignored so a lowercase catalogue hash still matches; a null expected value
            // never matches.
            return string.Equals(a: expected, b: computed, comparisonType: StringComparison.OrdinalIgnoreCase);
        }
    }
}
