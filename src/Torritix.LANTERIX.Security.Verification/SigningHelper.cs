/*
 * Reads the Authenticode signatures of a file through the native WinVerifyTrust API and returns,
 * for each signer it can resolve, the signing certificate, the hash algorithm name and a
 * verification time. GetSigningInfo builds WINTRUST_FILE_INFO, WINTRUST_DATA and, on newer
 * systems, WINTRUST_SIGNATURE_SETTINGS in unmanaged memory. It makes one verify call to learn how
 * many secondary signatures exist, then verifies each signature index in turn. After each indexed
 * verify it walks the provider data held in WinVerifyTrust's state, and it closes that state in a
 * finally block before moving on. The unmanaged buffers it allocates are released in its outer
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Torritix.LANTERIX.Security.Verification
{
    /// <summary>
    /// Represents signing helper for verifying digital signatures on files.
    /// </summary>
    public static class SigningHelper
    {
        #region Structures.

        /// <summary>
        /// Per-signer result. It is a mutable struct, so the Set helpers below take it by value and
        /// return an updated copy, and only the copy added to the list in SetCertIntoSigningInfo is
        /// kept. TimeStamp stays default(DateTime) and HashAlgorithm stays null when their data is
        /// not found.
        /// </summary>
        public struct SigningInfo
        {
            public X509Certificate2 Certificate;
            public DateTime TimeStamp;
            public string HashAlgorithm;
        }

        /// <summary>
        /// Managed mirrors of native wintrust and crypt structures, read and written with
        /// Marshal.PtrToStructure and StructureToPtr. Field order and types must match the native
        /// layout, so reordering, adding or removing a field shifts the offsets of every later
        /// field.
        /// </summary>
        private struct CMSG_SIGNER_INFO
        {
            internal int dwVersion;
            internal CRYPT_INTEGER_BLOB Issuer;
            internal CRYPT_INTEGER_BLOB SerialNumber;
            internal CRYPT_ALGORITHM_IDENTIFIER HashAlgorithm;
            internal CRYPT_ALGORITHM_IDENTIFIER HashEncryptionAlgorithm;
            internal CRYPT_INTEGER_BLOB EncryptedHash;
            internal CRYPT_ATTRIBUTES AuthAttrs;
            internal CRYPT_ATTRIBUTES UnauthAttrs;
        };

        private struct CRYPT_ALGORITHM_IDENTIFIER
        {
            internal IntPtr pszObjId;
            internal CRYPT_INTEGER_BLOB Parameters;
        };

        private struct CRYPT_ATTRIBUTES
        {
            internal int cAttr;
            internal IntPtr rgAttr;
        }

        private struct CRYPT_INTEGER_BLOB
        {
            internal int cbData;
            internal IntPtr pbData;
        };

        /// <summary>
        /// bool fields marshal as four-byte Win32 BOOL by default, which keeps this layout aligned
        /// with the native structure; only cbStruct and pCert are read from it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CRYPT_PROVIDER_CERT
        {
            internal int cbStruct;
            internal IntPtr pCert;
            internal bool fCommercial;
            internal bool fTrustedRoot;
            internal bool fSelfSigned;
            internal bool fTestCert;
            internal int dwRevokedReason;
            internal int dwConfidence;
            internal int dwError;
            internal IntPtr pTrustListContext;
            internal bool fTrustListSignerCert;
            internal IntPtr pCtlContext;
            internal int dwCtlError;
            internal bool fIsCyclic;
            internal IntPtr pChainElement;
        };

        /// <summary>
        /// Only csSigners and sftSystemTime are read from this structure, after
        /// WTHelperProvDataFromStateData returns its address.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CRYPT_PROVIDER_DATA
        {
            internal int cbStruct;
            internal IntPtr pWintrustData;
            internal bool fOpenedFile;
            internal IntPtr hWndParent;
            internal IntPtr pgActionID;
            internal IntPtr hProv;
            internal int dwError;
            internal int dwRegSecuritySettings;
            internal int dwRegPolicySettings;
            internal IntPtr psPfns;
            internal int cdwTrustStepErrors;
            internal IntPtr padwTrustStepErrors;
            internal int chStores;
            internal IntPtr pahStores;
            internal int dwEncoding;
            internal IntPtr hMsg;
            internal int csSigners;
            internal IntPtr pasSigners;
            internal int csProvPrivData;
            internal IntPtr pasProvPrivData;
            internal int dwSubjectChoice;
            internal IntPtr pPDSip;
            internal IntPtr pszUsageOID;
            internal bool fRecallWithState;
            internal System.Runtime.InteropServices.ComTypes.FILETIME sftSystemTime;
            internal IntPtr pszCTLSignerUsageOID;
            internal int dwProvFlags;
            internal int dwFinalError;
            internal IntPtr pRequestUsage;
            internal int dwTrustPubSettings;
            internal int dwUIStateFlags;
        };

        /// <summary>
        /// sftVerifyAsOf is compared with the provider's system time to decide whether a timestamp
        /// is reported, and psSigner points to a CMSG_SIGNER_INFO.
        /// </summary>
        private struct CRYPT_PROVIDER_SGNR
        {
            internal int cbStruct;
            internal System.Runtime.InteropServices.ComTypes.FILETIME sftVerifyAsOf;
            internal int csCertChain;
            internal IntPtr pasCertChain;
            internal int dwSignerType;
            internal IntPtr psSigner;
            internal int dwError;
            internal int csCounterSigners;
            internal IntPtr pasCounterSigners;
            internal IntPtr pChainContext;
        };

        /// <summary>
        /// Written to unmanaged memory at pWVTData. WinVerifyTrust writes hWVTStateData back into
        /// that memory, so the code rereads the structure after each verify call.
        /// </summary>
        private struct WINTRUST_DATA
        {
            internal int cbStruct;
            internal IntPtr pPolicyCallbackData;
            internal IntPtr pSIPClientData;
            internal int dwUIChoice;
            internal int fdwRevocationChecks;
            internal int dwUnionChoice;
            internal IntPtr pFile;
            internal int dwStateAction;
            internal IntPtr hWVTStateData;
            internal IntPtr pwszURLReference;
            internal int dwProvFlags;
            internal int dwUIContext;
            internal IntPtr pSignatureSettings;
        };

        private struct WINTRUST_FILE_INFO
        {
            internal int cbStruct;
            internal IntPtr pcwszFilePath;
            internal IntPtr hFile;
            internal IntPtr pgKnownSubject;
        };

        private struct WINTRUST_SIGNATURE_SETTINGS
        {
            internal int cbStruct;
            internal int dwIndex;
            internal int dwFlags;
            internal int cSecondarySigs;
            internal int dwVerifiedSigIndex;
            internal IntPtr pCryptoPolicy;
        };

        #endregion

        #region Constants.

        // Authenticode Verification Provider
        private const string WINTRUST_ACTION_GENERIC_VERIFY_V2 = "{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}";

        ////// File counter types
        private const int SGNR_TYPE_TIMESTAMP = 0x00000010;

        // UI Options
        private const int WTD_UI_NONE = 2;

        // Protected Data Flags
        private const int WTD_CHOICE_FILE = 1;
        private const int WTD_REVOKE_NONE = 0;
        private const int WTD_REVOKE_WHOLECHAIN = 1;
        private const int WTD_STATEACTION_IGNORE = 0x00000000;
        private const int WTD_STATEACTION_VERIFY = 0x00000001;
        private const int WTD_STATEACTION_CLOSE = 0x00000002;
        private const int WTD_REVOCATION_CHECK_NONE = 0x00000010;
        private const int WTD_REVOCATION_CHECK_CHAIN = 0x00000040;
        private const int WTD_UICONTEXT_EXECUTE = 0x00000000;

        // Verify a specific signature
        private const int WSS_VERIFY_SPECIFIC = 0x00000001;
        private const int WSS_GET_SECONDARY_SIG_COUNT = 0x00000002;

        #endregion

        #region External methods.

        // WinVerifyTrust is where the magic happens.  
        // PInvoke it directly since there is no equivalent C# wrapper unfortunately
        [DllImport(dllName: "wintrust.dll", SetLastError = true)]
        static extern int WinVerifyTrust(IntPtr hWnd, IntPtr pgActionID, IntPtr pWVTData);

        /// <summary>
        /// These helpers return pointers into the provider state created by a verify call. They are
        /// read only before that state is closed in GetSigningInfo's finally block.
        /// </summary>
        [DllImport(dllName: "wintrust.dll", SetLastError = true)]
        static extern IntPtr WTHelperProvDataFromStateData(IntPtr hStateData);

        [DllImport(dllName: "wintrust.dll", SetLastError = true)]
        static extern IntPtr WTHelperGetProvSignerFromChain(IntPtr pProvData, int idxSigner, bool fCounterSigner, int idxCounterSigner);

        [DllImport(dllName: "wintrust.dll", SetLastError = true)]
        static extern IntPtr WTHelperGetProvCertFromChain(IntPtr pSgnr, int idxCert);

        #endregion
        #region Public methods.
        /// <summary>
        /// Returns one entry per signer whose certificate could be read, across all signatures, and
        /// an empty list when no signer yields a certificate. Any nonzero WinVerifyTrust result
        /// throws, so one failing signature ends the whole call instead of being skipped.
        /// </summary>
        public static List<SigningInfo> GetSigningInfo(string fileName)
        {
            List<SigningInfo> list = new List<SigningInfo>();
            IntPtr pcwszFilePath = IntPtr.Zero;
            IntPtr ptrFile = IntPtr.Zero;
            IntPtr pSignatureSettings = IntPtr.Zero;
            IntPtr pgActionID = IntPtr.Zero;
            IntPtr pWVTData = IntPtr.Zero;
            IntPtr ptrProvData = IntPtr.Zero;
            try
            {
                // Initialize the structures with default values
                pcwszFilePath = Marshal.StringToHGlobalAuto(fileName);
                // WINTRUST_FILE_INFO holds only a pointer to the path string, so the string must
                // stay allocated until the last WinVerifyTrust call; both blocks are freed in the
                // outer finally.
                ptrFile = GetWinTrustFilePointer(pcwszFilePath);
                WINTRUST_DATA WVTData = GetWinTrustDataForFile(ptrFile);
                // pSignatureSettings stays IntPtr.Zero when the helper does not allocate it, and
                // the settings helpers below then write nothing.
                WINTRUST_SIGNATURE_SETTINGS settings = GetWinTrustSignatureSettings(ref pSignatureSettings);
                WVTData = SetSignatureSettingsIntoWinTrustData(pSignatureSettings, WVTData, settings);

                // This first call uses WTD_STATEACTION_IGNORE, so it creates no state that needs
                // closing. It checks the file and, through WSS_GET_SECONDARY_SIG_COUNT, fills in
                // the count of secondary signatures.
                PerformGenericAuthenticodeSignatureTrustValidation(out pgActionID, out pWVTData, WVTData, out IntPtr hWnd, out int hResult);
                if (hResult != 0)
                {
                    throw new Exception($"WinVerifyTrust returned 0x{hResult:x8}");
                }

                // WinVerifyTrust wrote the secondary signature count into the unmanaged settings,
                // so they are read back before the count is used.
                if (pSignatureSettings != IntPtr.Zero)
                {
                    settings = (WINTRUST_SIGNATURE_SETTINGS)Marshal.PtrToStructure(pSignatureSettings, typeof(WINTRUST_SIGNATURE_SETTINGS));
                }

                // Iterate through all the signatures
                int numSignatures = settings.cSecondarySigs + 1;
                // The loop covers the primary signature plus each secondary one. With
                // cSecondarySigs of 2 it verifies indexes 0, 1 and 2. Without signature settings
                // the count stays 0, and only index 0 runs.
                for (int idx = 0; idx < numSignatures; idx++)
                {
                    // Switches the settings to WSS_VERIFY_SPECIFIC so the next verify checks
                    // exactly signature idx. The updated copy is kept in settings for the next
                    // iteration.
                    settings = SetSignatureIndexToVerifySpecific(pSignatureSettings, settings, idx);

                    // The result is checked inside the try below, so a failed verify still reaches
                    // the close in the finally.
                    hResult = VerifySignatureIndex(pgActionID, pWVTData, ref WVTData, hWnd);

                    try
                    {
                        if (hResult != 0)
                        {
                            throw new Exception($"WinVerifyTrust returned 0x{hResult:x8} for signature index {idx}");
                        }
                        // WVTData is reloaded from unmanaged memory here to read the state handle
                        // just returned.
                        GetCryptoProviderData(pWVTData, out ptrProvData, out WVTData, out CRYPT_PROVIDER_DATA provData);

                        // csSigners comes from the provider data snapshot. Signers with no
                        // provider entry or no signer info are skipped and add no entry.
                        for (int sgnrIdx = 0; sgnrIdx < provData.csSigners; sgnrIdx++)
                        {
                            // Signer Info
                            var info = new SigningInfo();
                            // With fCounterSigner false, the call returns the signer at sgnrIdx
                            // rather than one of its counter-signers.
                            IntPtr ptrProvSigner = WTHelperGetProvSignerFromChain(ptrProvData, sgnrIdx, false, 0);
                            if (ptrProvSigner == IntPtr.Zero)
                            {
                                continue;
                            }
                            else
                            {
                                // The signer data is copied into managed structs, but the pointers
                                // inside them still refer to memory held in WinVerifyTrust's
                                // state.
                                CRYPT_PROVIDER_SGNR ProvSigner = (CRYPT_PROVIDER_SGNR)Marshal.PtrToStructure(ptrProvSigner, typeof(CRYPT_PROVIDER_SGNR));
                                if (ProvSigner.psSigner != IntPtr.Zero)
                                {
                                    CMSG_SIGNER_INFO Signer = (CMSG_SIGNER_INFO)Marshal.PtrToStructure(ProvSigner.psSigner, typeof(CMSG_SIGNER_INFO));

                                    // Set the hash algorithm name for the signer
                                    info = SetHashAlgorithmNameIntoSigningInfo(info, Signer);

                                    // Set the verification date/time for the signature
                                    info = SetVerificationDateTimeIntoSigningInfo(provData, info, ProvSigner);

                                    // Set the certificate
                                    SetCertIntoSigningInfo(list, info, ptrProvSigner);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Closing releases the state held by WinVerifyTrust; it runs even when
                        // verification or parsing throws, with the state handle verify returned.
                        if (pWVTData != IntPtr.Zero)
                        {
                            WVTData = (WINTRUST_DATA)Marshal.PtrToStructure(pWVTData, typeof(WINTRUST_DATA));
                            WVTData.dwStateAction = WTD_STATEACTION_CLOSE;
                            Marshal.StructureToPtr(WVTData, pWVTData, true);
                            // The close result is not checked. The next iteration starts a fresh
                            // verify with a zeroed state handle.
                            WinVerifyTrust(hWnd, pgActionID, pWVTData);
                        }
                    }
                }
            }
            finally
            {
                // Each pointer is freed only if it was allocated, so an exception at any earlier
                // step leaves nothing for this call to trip over.
                FreeMemory(pcwszFilePath, ptrFile, pSignatureSettings, pgActionID, pWVTData, ptrProvData);
            }
            return list;
        }

        #endregion

        #region Private methods.

        /// <summary>
        /// Only the certificate at chain index 0 is used. The info copy is added to the list only
        /// here, so a signer without a readable certificate leaves no entry.
        /// </summary>
        private static void SetCertIntoSigningInfo(List<SigningInfo> list, SigningInfo info, IntPtr ptrProvSigner)
        {
            IntPtr pProvCert = WTHelperGetProvCertFromChain(ptrProvSigner, 0);
            if (pProvCert == IntPtr.Zero)
            {
                return;
            }
            else
            {
                CRYPT_PROVIDER_CERT provCert = (CRYPT_PROVIDER_CERT)Marshal.PtrToStructure(pProvCert, typeof(CRYPT_PROVIDER_CERT));
                // A cbStruct of 0 is treated as an empty entry and skipped.
                if (provCert.cbStruct > 0)
                {
                    info.Certificate = new X509Certificate2(provCert.pCert);
                    list.Add(info);
                }
            }
        }

        /// <summary>
        /// Reports a time only when sftVerifyAsOf differs from the provider's system time in both
        /// its high and low 32-bit halves; otherwise TimeStamp keeps its default.
        /// </summary>
        private static SigningInfo SetVerificationDateTimeIntoSigningInfo(CRYPT_PROVIDER_DATA provData, SigningInfo info, CRYPT_PROVIDER_SGNR ProvSigner)
        {
            if (ProvSigner.sftVerifyAsOf.dwHighDateTime != provData.sftSystemTime.dwHighDateTime &&
                ProvSigner.sftVerifyAsOf.dwLowDateTime != provData.sftSystemTime.dwLowDateTime)
            {
                // A FILETIME is a 64-bit count of 100-nanosecond units split into two halves. The
                // low half is cast to uint so that a negative int does not sign-extend over the
                // high half. For example, high 1 and low -1 give 0x1FFFFFFFF rather than -1.
                info.TimeStamp = DateTime.FromFileTime(((long)ProvSigner.sftVerifyAsOf.dwHighDateTime << 32) | (uint)ProvSigner.sftVerifyAsOf.dwLowDateTime);
            }

            return info;
        }

        /// <summary>
        /// Reads the hash algorithm OID as an ANSI string and looks up its friendly name. An OID
        /// the lookup does not know makes Oid.FromOidValue throw, which ends GetSigningInfo.
        /// </summary>
        private static SigningInfo SetHashAlgorithmNameIntoSigningInfo(SigningInfo info, CMSG_SIGNER_INFO Signer)
        {
            if (Signer.HashAlgorithm.pszObjId != IntPtr.Zero)
            {
                string pstr = Marshal.PtrToStringAnsi(Signer.HashAlgorithm.pszObjId);
                if (pstr != null)
                {
                    info.HashAlgorithm = Oid.FromOidValue(pstr, OidGroup.All).FriendlyName;
                }
            }

            return info;
        }

        private static void FreeMemory(IntPtr pcwszFilePath, IntPtr ptrFile, IntPtr pSignatureSettings, IntPtr pgActionID, IntPtr pWVTData, IntPtr ptrProvData)
        {
            if (pWVTData != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pWVTData);
            }

            if (pgActionID != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pgActionID);
            }

            if (pSignatureSettings != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pSignatureSettings);
            }

            if (ptrFile != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(ptrFile);
            }

            if (pcwszFilePath != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pcwszFilePath);
            }
        }

        /// <summary>
        /// Reads the state handle that the verify call stored in the unmanaged WINTRUST_DATA, maps
        /// it to the provider data and snapshots that data. A zero provider pointer throws, and the
        /// caller's finally still performs the close.
        /// </summary>
        private static void GetCryptoProviderData(IntPtr pWVTData, out IntPtr ptrProvData, out WINTRUST_DATA WVTData, out CRYPT_PROVIDER_DATA provData)
        {
            WVTData = (WINTRUST_DATA)Marshal.PtrToStructure(pWVTData, typeof(WINTRUST_DATA));

            ptrProvData = WTHelperProvDataFromStateData(WVTData.hWVTStateData);
            if (ptrProvData == IntPtr.Zero)
            {
                throw new Exception("WTHelperProvDataFromStateData returned null.");
            }

            provData = (CRYPT_PROVIDER_DATA)Marshal.PtrToStructure(ptrProvData, typeof(CRYPT_PROVIDER_DATA));
        }

        /// <summary>
        /// Zeroing hWVTStateData makes each verify start new state instead of reusing the previous
        /// signature's state, which the caller has already closed.
        /// </summary>
        private static int VerifySignatureIndex(IntPtr pgActionID, IntPtr pWVTData, ref WINTRUST_DATA WVTData, IntPtr hWnd)
        {
            WVTData.dwStateAction = WTD_STATEACTION_VERIFY;
            WVTData.hWVTStateData = IntPtr.Zero;
            // fDeleteOld is true because the buffer already holds a structure written earlier.
            Marshal.StructureToPtr(WVTData, pWVTData, true);
            return WinVerifyTrust(hWnd, pgActionID, pWVTData);
        }

        private static WINTRUST_SIGNATURE_SETTINGS SetSignatureIndexToVerifySpecific(IntPtr pSignatureSettings, WINTRUST_SIGNATURE_SETTINGS signatureSettings, int idx)
        {
            if (pSignatureSettings != IntPtr.Zero)
            {
                signatureSettings.dwIndex = idx; // verify each signature
                signatureSettings.dwFlags = WSS_VERIFY_SPECIFIC; // check index rather than pcounter sig index
                Marshal.StructureToPtr(signatureSettings, pSignatureSettings, true);
            }

            return signatureSettings;
        }

        /// <summary>
        /// Allocates the action GUID and WINTRUST_DATA in unmanaged memory and makes the first
        /// verify call. Both pointers are returned through out parameters so that the loop can
        /// reuse them and the outer finally can free them.
        /// </summary>
        private static void PerformGenericAuthenticodeSignatureTrustValidation(out IntPtr pgActionID, out IntPtr pWVTData, WINTRUST_DATA WVTData, out IntPtr hWnd, out int hResult)
        {
            Guid wintrust_action_generic_verify_v2 = new Guid(WINTRUST_ACTION_GENERIC_VERIFY_V2);
            // The GUID is passed as its 16 raw bytes, which ToByteArray returns in the in-memory
            // layout that native code reads.
            byte[] actionGuidBytes = wintrust_action_generic_verify_v2.ToByteArray();
            pgActionID = Marshal.AllocHGlobal(actionGuidBytes.Length);
            Marshal.Copy(actionGuidBytes, 0, pgActionID, actionGuidBytes.Length);

            pWVTData = Marshal.AllocHGlobal(WVTData.cbStruct);
            // fDeleteOld is false because the freshly allocated block holds no earlier structure.
            Marshal.StructureToPtr(WVTData, pWVTData, false);

            // Call WinVerifyTrust to verify the digital signatures of the file
            hWnd = new IntPtr(-1);
            // hWnd is returned to the caller and reused by every later verify and close call.
            hResult = WinVerifyTrust(hWnd, pgActionID, pWVTData);
        }

        /// <summary>
        /// Writes the settings into their unmanaged buffer and links that buffer from
        /// WINTRUST_DATA; without a buffer, pSignatureSettings stays zero.
        /// </summary>
        private static WINTRUST_DATA SetSignatureSettingsIntoWinTrustData(IntPtr pSignatureSettings, WINTRUST_DATA WVTData, WINTRUST_SIGNATURE_SETTINGS signatureSettings)
        {
            if (pSignatureSettings != IntPtr.Zero)
            {
                Marshal.StructureToPtr(signatureSettings, pSignatureSettings, true);
                WVTData.pSignatureSettings = pSignatureSettings;
            }

            return WVTData;
        }

        /// <summary>
        /// Requests no UI, revocation checking across the whole chain, and a file as input. The
        /// state action starts as ignore and is switched to verify or close later in
        /// GetSigningInfo.
        /// </summary>
        private static WINTRUST_DATA GetWinTrustDataForFile(IntPtr ptrFile)
        {
            return new WINTRUST_DATA
            {
                cbStruct = Marshal.SizeOf(typeof(WINTRUST_DATA)),
                pPolicyCallbackData = IntPtr.Zero,
                pSIPClientData = IntPtr.Zero,
                dwUIChoice = WTD_UI_NONE,
                fdwRevocationChecks = WTD_REVOKE_WHOLECHAIN,
                dwUnionChoice = WTD_CHOICE_FILE,
                pFile = ptrFile,
                dwStateAction = WTD_STATEACTION_IGNORE,
                hWVTStateData = IntPtr.Zero,
                pwszURLReference = IntPtr.Zero,
                dwProvFlags = WTD_REVOCATION_CHECK_CHAIN,
                dwUIContext = WTD_UICONTEXT_EXECUTE,
                pSignatureSettings = IntPtr.Zero
            };
        }

        /// <summary>
        /// Creates and allocates signature settings only when the reported OS version is above
        /// 6.2.0.0. Otherwise it returns an all-default struct and leaves the pointer zero, so
        /// GetSigningInfo handles a single signature.
        /// </summary>
        private static WINTRUST_SIGNATURE_SETTINGS GetWinTrustSignatureSettings(ref IntPtr pSignatureSettings)
        {
            WINTRUST_SIGNATURE_SETTINGS signatureSettings = new WINTRUST_SIGNATURE_SETTINGS();
            // To work with multiple signatures, we set up the WINTRUST_SIGNATURE_SETTINGS structure
            // use these settings on Win8 and above
            if (Environment.OSVersion.Version > new Version(6, 2, 0, 0))
            {
                // WSS_GET_SECONDARY_SIG_COUNT makes the first verify call fill in cSecondarySigs.
                signatureSettings = new WINTRUST_SIGNATURE_SETTINGS
                {
                    cbStruct = Marshal.SizeOf(typeof(WINTRUST_SIGNATURE_SETTINGS)),
                    dwIndex = 0,
                    dwFlags = WSS_GET_SECONDARY_SIG_COUNT,
                    cSecondarySigs = 0,
                    dwVerifiedSigIndex = 0,
                    pCryptoPolicy = IntPtr.Zero
                };
                // The buffer is only allocated here. Its contents are written by
                // SetSignatureSettingsIntoWinTrustData.
                pSignatureSettings = Marshal.AllocHGlobal(signatureSettings.cbStruct);
            }

            return signatureSettings;
        }

        /// <summary>
        /// Builds WINTRUST_FILE_INFO for the path with no open file handle and copies it into a new
        /// unmanaged block that the caller must free.
        /// </summary>
        private static IntPtr GetWinTrustFilePointer(IntPtr pcwszFilePath)
        {
            var wtFileInfo = new WINTRUST_FILE_INFO
            {
                cbStruct = Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)),
                pcwszFilePath = pcwszFilePath,
                hFile = IntPtr.Zero,
                pgKnownSubject = IntPtr.Zero
            };

            IntPtr tmpPtr = Marshal.AllocHGlobal(wtFileInfo.cbStruct);
            Marshal.StructureToPtr(wtFileInfo, tmpPtr, false);
            return tmpPtr;
        }

        #endregion
    }
}
