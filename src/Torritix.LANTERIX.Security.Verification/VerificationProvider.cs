/*
 * Checks downloaded files against an expected hash, an expected size and the subject of their
 * Authenticode signing certificates. Hash checks pick an algorithm factory and defer to
 * HashProvider. Signature checks get per-signer certificates from SigningHelper, split each
 * subject distinguished name into lists of values keyed by attribute, and run a predicate over
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Torritix.LANTERIX.Security.Verification
{
    public static class VerificationProvider
    {
        /// <summary>
        /// Keys keep their case, and repeated keys collect their values in order, so two OU parts
        /// give one OU entry with two values. Parts without '=' or starting with '=' are skipped.
        /// Surrounding quotes are removed, and doubled quotes inside a value become one.
        /// </summary>
        private static IReadOnlyDictionary<string, List<string>> ParseCertificate(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            var parsedResults = new Dictionary<string, List<string>>();

            foreach (var item in SplitDistinguishedName(certificate.Subject))
            {
                var separatorIndex = item.IndexOf('=');
                if (separatorIndex <= 0)
                    continue;

                var key = item.Substring(0, separatorIndex).Trim();
                var value = item.Substring(separatorIndex + 1).Trim();
                if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                    value = value.Substring(1, value.Length - 2).Replace("\"\"", "\"");

                if (parsedResults.ContainsKey(key))
                    parsedResults[key].Add(value);
                else
                    parsedResults.Add(key, new List<string> { value });
            }

            return parsedResults;
        }

        /// <summary>
        /// Commas and plus signs inside quotes do not split, so CN="Torritix, Inc." stays one part.
        /// </summary>
        private static List<string> SplitDistinguishedName(string name)
        {
            // Each quote toggles the quoted state, so a doubled quote inside a quoted value
            // toggles twice and leaves the state unchanged. For CN="A, B", O=X the parts are
            // CN="A, B" and " O=X", and the leading space is trimmed later.
            var parts = new List<string>();
            var inQuotes = false;
            var start = 0;
            for (int i = 0; i < name.Length; i++)
            {
                if (name[i] == '"')
                    inQuotes = !inQuotes;
                else if ((name[i] == ',' || name[i] == '+') && !inQuotes)
                {
                    parts.Add(name.Substring(start, i - start));
                    start = i + 1;
                }
            }
            // The text after the last separator is always added, so an empty name yields one empty
            // part, which ParseCertificate then skips.
            parts.Add(name.Substring(start));
            return parts;
        }

        public static bool VerifyHash(string path, string hashValue, HashType hashType)
        {
            if (string.IsNullOrWhiteSpace(value: path))
                throw new ArgumentNullException(paramName: nameof(path));

            if (string.IsNullOrWhiteSpace(value: hashValue))
                throw new ArgumentNullException(paramName: nameof(hashValue));

            if (!File.Exists(path: path))
                throw new ArgumentException(message: $"File '{path}' does not exists");

            // Unmapped enum values throw. HashProvider compares while ignoring case, so an
            // expected hex value in lower case matches the upper-case digits it computes.
            if (!new Dictionary<HashType, Func<HashAlgorithm>>
             {
                 { HashType.MD5, MD5.Create },
                 { HashType.SHA1, SHA1.Create },
                 { HashType.SHA256, SHA256.Create },
                 { HashType.SHA384, SHA384.Create },
                 { HashType.SHA512, SHA512.Create }
             }.TryGetValue(key: hashType, out Func<HashAlgorithm> hashCreator))
            {
                throw new NotImplementedException(message: "Invalid hashType");
            }

            return HashProvider.Verify(expected: hashValue, path: path, algorithmFactory: hashCreator);
        }

        /// <summary>
        /// Returns true at the first signer whose parsed subject is non-empty and satisfies the
        /// predicate. Any exception, including a failed WinVerifyTrust result thrown by
        /// GetSigningInfo, is traced and yields false.
        /// </summary>
        private static bool Exist(string path, Predicate<IReadOnlyDictionary<string, List<string>>> predicate)
        {
            if (predicate == null)
                throw new ArgumentNullException(paramName: "Invalid predicate");

            try
            {
                foreach (var info in SigningHelper.GetSigningInfo(path))
                {
                    var certificate = ParseCertificate(info.Certificate);
                    if (certificate.Count() > 0 && predicate(certificate))
                        return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(value: ex);
                return false;
            }
        }

        private static List<KeyValuePair<string, string>> attributesTorritixSigned = new List<KeyValuePair<string, string>>
        {
            new KeyValuePair<string, string>("CN", "Torritix"),
            new KeyValuePair<string, string>("CN", "Torritix Inc"),
            new KeyValuePair<string, string>("CN", "Torritix Inc."),
            new KeyValuePair<string, string>("CN", "Torritix, Inc."),
            new KeyValuePair<string, string>("CN", "Torritix Technologies Inc."),
        };

        /// <summary>
        /// A missing file makes FileInfo.Length throw instead of returning false.
        /// </summary>
        public static bool VerifyFileSize(long expectedFileSize, string exeFilePath)
        {
            FileInfo fileInfo = new FileInfo(exeFilePath);
            var realFileSize = fileInfo.Length;

            return expectedFileSize == realFileSize;
        }
        public static bool IsTorritixSigned(string path)
        {
            return Exist(path, parsedAttrs =>
            {
                foreach (var expected in attributesTorritixSigned)
                {
                    // Keys compare without regard to case, and the value must equal a listed name
                    // as a whole, ignoring case. A CN that only contains a listed name does not
                    // match.
                    if (parsedAttrs.Any(attr => attr.Key.ToUpperInvariant().Equals(expected.Key.ToUpperInvariant()) && attr.Value
                        .Contains(expected.Value, StringComparer.OrdinalIgnoreCase)))
                        return true;
                }
                return false;
            });
        }
        /// <summary>
        /// Any parsed subject passes this predicate, and Exist already requires a non-empty one.
        /// The result therefore depends only on GetSigningInfo returning a signer after every
        /// verify call succeeded.
        /// </summary>
        public static bool IsSignedByValidCA(string path)
        {
            return Exist(path, parsedAttrs =>
            {
                if (parsedAttrs.Any())
                    return true;

                return false;
            });
        }
    }
}
