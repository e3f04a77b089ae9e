/*
 * Tests the installer checks: the download validation that combines path, hash and signature
 * checks, the VerificationProvider primitives, and the OS architecture match. Component builds the
 * small catalog entry those checks read, with a path, size and hash, and DownloadTests reuses it
 * with TestHash. Each test writes its files to a fresh folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Torritix.LANTERIX.Core.Common;
using Torritix.LANTERIX.Security.Verification;
using Xunit;

namespace Torritix.LANTERIX.Tests
{
    public class VerificationTests
    {
        /// <summary>
        /// The defaults fit the file WriteFile writes by default: four bytes, checked with sha256.
        /// </summary>
        internal static SoftwareComponent Component(string hash, string algorithm = "sha256", int size = 4)
        {
            return new SoftwareComponent
            {
                Path = "subagent/SubAgent.exe",
                Size = size,
                Cryptography = new Cryptography { Hash = new Hash { Algorithm = algorithm, Value = hash } },
            };
        }

        /// <summary>
        /// Given in uppercase and passed lowercased elsewhere, so hash comparison must ignore case;
        /// VerifyHash below confirms it matches the default file's SHA-256.
        /// </summary>
        internal const string TestHash = "9F86D081884C7D659A2FEAA0C55AD015A3BF4F1B2B0B822CD15D6C15B0F00A08";

        private static string WriteFile(string content = "test")
        {
            string path = Path.Combine(TestEnvironment.NewFolder(), "SubAgent.exe");
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void IsDownloadSecure_MatchingHash_StopsAtAuthenticode()
        {
            // The hash passes; Authenticode cannot pass under Mono (no wintrust), so the file is
            // rejected at the signature step.
            Assert.False(new ValidateInstallerFile().IsDownloadSecure(Component(TestHash.ToLowerInvariant()), WriteFile()));
        }

        [Fact]
        public void IsDownloadSecure_RejectsBadHashAlgorithmAndPaths()
        {
            var validator = new ValidateInstallerFile();
            string file = WriteFile();
            string link = Path.Combine(TestEnvironment.NewFolder(), "link.exe");
            // Makes a symbolic link with the ln tool; File.Exists follows it, which confirms the
            // link works before the validator sees it.
            System.Diagnostics.Process.Start("ln", $"-s \"{file}\" \"{link}\"").WaitForExit();
            Assert.True(File.Exists(link));

            // Each call changes one input: a wrong hash, an unknown algorithm, a relative path, a
            // UNC path, a symbolic link and a null component, and each is rejected.
            Assert.False(validator.IsDownloadSecure(Component("00"), file));
            Assert.False(validator.IsDownloadSecure(Component(TestHash, "CRC32"), file));
            Assert.False(validator.IsDownloadSecure(Component(TestHash), "SubAgent.exe"));
            Assert.False(validator.IsDownloadSecure(Component(TestHash), @"\\server\share\SubAgent.exe"));
            Assert.False(validator.IsDownloadSecure(Component(TestHash), link));
            Assert.False(validator.IsDownloadSecure(null, file));
        }

        [Fact]
        public void VerificationProvider_HashSizeAndErrors()
        {
            string file = WriteFile();

            Assert.True(VerificationProvider.VerifyHash(file, TestHash.ToLowerInvariant(), HashType.SHA256));
            // A SHA-256 value cannot match a SHA-1 digest, so the wrong algorithm gives false
            // rather than an error.
            Assert.False(VerificationProvider.VerifyHash(file, TestHash, HashType.SHA1));
            Assert.True(VerificationProvider.VerifyFileSize(4, file));
            Assert.False(VerificationProvider.VerifyFileSize(5, file));
            // An undefined HashType throws NotImplementedException, and a missing file throws
            // ArgumentException instead of returning false.
            Assert.Throws<NotImplementedException>(() => VerificationProvider.VerifyHash(file, TestHash, (HashType)42));
            Assert.Throws<ArgumentException>(() => VerificationProvider.VerifyHash(file + ".missing", TestHash, HashType.SHA256));
            // A plain text file has no signature, so it is not reported as signed.
            Assert.False(VerificationProvider.IsTorritixSigned(file));
        }

        [Fact]
        public void OSArchitecture_MatchesMachineIgnoringCase()
        {
            // Uppercased so the match must ignore case against the enum name.
            string machine = RuntimeInformation.OSArchitecture.ToString().ToUpperInvariant();
            var verifier = new VerifyOSArchitectureSupport();

            Assert.True(verifier.IsOSArchitectureSupported(WithArchitectures("sparc", machine)));
            Assert.False(verifier.IsOSArchitectureSupported(WithArchitectures("sparc")));
            // A component without supported operating systems, and a null component, both count as
            // unsupported.
            Assert.False(verifier.IsOSArchitectureSupported(new SoftwareComponent()));
            Assert.False(verifier.IsOSArchitectureSupported(null));
        }

        private static SoftwareComponent WithArchitectures(params string[] architectures)
        {
            // global:: names the OperatingSystem type of the global namespace, not
            // System.OperatingSystem.
            var systems = new List<global::OperatingSystem>();
            foreach (string architecture in architectures)
            {
                systems.Add(new global::OperatingSystem { OsArch = architecture });
            }

            return new SoftwareComponent { SupportedOperatingSystems = new SupportedOperatingSystems { OperatingSystems = systems } };
        }
    }
}
