using System;
using System.Linq;
using System.Text;

namespace Torritix.LANTERIX.Core
{
    /// <summary>
    /// Provides utility methods for converting an MSI upgrade code (in GUID format) into the registry format
    /// commonly used under: HKLM:\SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes\
    /// </summary>
    internal static class ConvertUpgradeCodeToProductCode
    {
        /// <summary>
        /// Defines how the 32-character GUID string (in "N" format) should be broken into parts 
        /// when converting it to the registry-format upgrade code.
        /// </summary>
        private static readonly int[] GuidRegistryFormatPattern = { 8, 4, 4, 2, 2, 2, 2, 2, 2, 2, 2 };

        /// <summary>
        /// Converts an MSI upgrade code in GUID format into its registry-format equivalent.
        /// </summary>
        /// <param name="upgradeCode">
        /// The upgrade code as a GUID string (e.g. "2D024904-4DB8-4C02-AF37-7D7FE230E8C7").
        /// </param>
        /// <returns>
        /// A string containing the registry-format upgrade code, or <see cref="string.Empty"/> if the input 
        /// could not be parsed as a valid GUID.
        /// </returns>
        public static string ConvertToRegistryFormatUpgradeCode(string upgradeCode)
        {
            // TryParse accepts the hyphenated, braced and "N" forms. Null or malformed input
            // returns string.Empty, so callers must test for empty before building a registry
            // path. For example, "2D024904-4DB8-4C02-AF37-7D7FE230E8C7" becomes
            // "2d0249044db84c02af377d7fe230e8c7" in "N" form, then
            // "409420d28bd420c4fa73d7f72e038e7c".
            if (Guid.TryParse(upgradeCode, out Guid guid))
            {
                // 1) Convert GUID to "N" format (32 lowercase hex chars)
                upgradeCode = guid.ToString("N");

                // 2) Apply the distinct reversal logic
                return Reverse(upgradeCode, GuidRegistryFormatPattern);
            }

            // Fallback if GUID is invalid
            return string.Empty;
        }

        /// <summary>
        /// Reverses specified segments of a string according to the provided pattern.
        /// </summary>
        /// <param name="value">
        /// The input string (presumably a 32-character hex GUID in "N" format).
        /// </param>
        /// <param name="pattern">
        /// An array of integers detailing how many characters to grab at each step, and reverse.
        /// </param>
        /// <returns>
        /// A new string where each segment (defined by <paramref name="pattern"/>) is individually reversed.
        /// </returns>
        private static string Reverse(string value, params int[] pattern)
        {
            // The pattern lengths (8+4+4+8×2) sum to 32, the "N" length. A longer total makes
            // Substring throw ArgumentOutOfRangeException, and characters past a shorter total are
            // dropped.
            var builder = new StringBuilder();
            int index = 0;

            foreach (int lengthChunk in pattern)
            {
                // Each chunk is reversed on its own, and chunk order is kept.
                char[] reversedChars = value.Substring(index, lengthChunk)
                                            .Reverse()
                                            .ToArray();
                builder.Append(reversedChars);

                index += lengthChunk;
            }

            return builder.ToString();
        }
    }
}
