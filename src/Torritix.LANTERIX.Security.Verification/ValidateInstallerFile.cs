using Torritix.LANTERIX.Logger.Helper;
using Torritix.LANTERIX.Logger.Interface;
using Torritix.LANTERIX.Core.FileTransfer.Utils;
using System;

namespace Torritix.LANTERIX.Security.Verification
{
    public class ValidateInstallerFile
    {
        internal static ILog Logger = LogFactory.GetLogger(typeof(ValidateInstallerFile));
        /// <summary>
        /// Initializes a new instance of the <see cref="ValidateInstallerFile"/> class.
        /// </summary>
        public ValidateInstallerFile()
        {
        }

        /// <summary>
        /// Validates the downloaded file based on its hash value, size, and signature.
        /// </summary>
        /// <param name="softwareComponent">Software component associated with downloaded file.</param>
        /// <param name="filePath">Downloaded file path.</param>
        /// <returns>
        /// <c>true</c> if the downloaded file is valid; otherwise, <c>false</c>.
        /// </returns>
        /// <remarks>
        /// This method is used as a Validate Callback for the download process.
        /// Hence it should not break the download process hard in this method.
        /// </remarks>
        public bool IsDownloadSecure(SoftwareComponent softwareComponent, string filePath)
        {
            // Invalid or restricted paths fail before any file access and are not treated as
            // errors.
            if (FilePathUtility.ValidateFilePath(filePath, out _, false, null, true, true) != FilePathUtility.PathValidationResult.OK)
            {
                Logger.Info("Skipping file validation as it is invalid/restricted path.", nameof(IsDownloadSecure));
                return false;
            }
            if (softwareComponent != null)
            {
                try
                {
                    // Hash, signature and size checks run in that order and the first failure
                    // returns false.
                    string hashValue = softwareComponent.Cryptography.Hash.Value;
                    long fileSize = softwareComponent.Size;
                    // Uppercasing lets lowercase catalogue names such as "sha256" map to a
                    // supported type.
                    HashType hashType = GetHashType(softwareComponent.Cryptography.Hash.Algorithm.ToUpper());

                    if (!VerificationProvider.VerifyHash(filePath, hashValue, hashType))
                    {
                        Logger.Info("File hash verification failed", nameof(IsDownloadSecure));
                        return false;
                    }

                    if (!VerificationProvider.IsTorritixSigned(filePath))
                    {
                        Logger.Info("File Torritix signature verification failed", nameof(IsDownloadSecure));
                        return false;
                    }

                    if (!VerificationProvider.VerifyFileSize(fileSize, filePath))
                    {
                        Logger.Info("File size verification failed", nameof(IsDownloadSecure));
                        return false;
                    }
                    
                    return true;
                }
                catch (Exception e)
                {
                    // Any exception, including an unsupported algorithm or missing file, is logged
                    // and the method returns false instead of throwing.
                    Logger.Error("ErrCode:VRFCTN-100 Verification error: ", e, nameof(IsDownloadSecure));
                }
            }

            return false;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so callers pass uppercase names; anything else
        /// throws.
        /// </summary>
        public static HashType GetHashType(string algorithm)
        {
            HashType hashType;
            switch (algorithm)
            {
                case "MD5":
                    hashType = HashType.MD5;
                    break;
                case "SHA1":
                    hashType = HashType.SHA1;
                    break;
                case "SHA256":
                    hashType = HashType.SHA256;
                    break;
                case "SHA384":
                    hashType = HashType.SHA384;
                    break;
                case "SHA512":
                    hashType = HashType.SHA512;
                    break;
                default:
                    throw new NotImplementedException($@"Invalid hash algorithm '{algorithm}'");
            }

            return hashType;
        }

    }
}
