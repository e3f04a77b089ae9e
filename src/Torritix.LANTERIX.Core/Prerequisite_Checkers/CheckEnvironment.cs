/*
 * Decides whether the machine is outside central management. IsMetAsync reports true only when the
 * machine is not joined to a domain, not joined to Azure AD as a device and not enrolled in MDM.
 * The probes run in that order, and the && chain stops at the first one that finds management, so
 * the later probes are skipped. Each probe counts a failure as "not managed" and logs it. The WMI
 * and native join calls go through internal virtual methods, so a subclass can replace them.
 */
using Torritix.LANTERIX.Logger.Helper;
using Torritix.LANTERIX.Logger.Interface;
using Microsoft.Win32;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Torritix.LANTERIX.Core.Prerequisite_Checkers
{
    public class CheckEnvironment : IPrerequisiteCheck
    {
        internal const int ERROR_SUCCESS = 0;

        internal static ILog Logger = LogFactory.GetLogger(typeof(CheckEnvironment));

        [DllImport("Netapi32.dll", SetLastError = true)]
        private static extern int NetGetAadJoinInformation([MarshalAs(UnmanagedType.LPWStr)] string pszTenantId, out IntPtr ppJoinInfo);

        [DllImport("Netapi32.dll", SetLastError = true)]
        private static extern void NetFreeAadJoinInformation(IntPtr pJoinInfo);

        public string Name => nameof(CheckEnvironment);

        /// <summary>
        /// All three probes run synchronously on the calling thread, so the returned task has
        /// already completed.
        /// </summary>
        public Task<bool> IsMetAsync()
        {
            return Task.FromResult(IsNotManagedEnv());
        }

        private bool IsNotManagedEnv()
        {
            return !IsDomainJoined() && !IsAzureAdJoined() && !IsMdmEnrolled();
        }

        private bool IsDomainJoined()
        {
            bool isDomainJoined = false;
            try
            {
                // Reads PartOfDomain from this machine's Win32_ComputerSystem instance. If the
                // property comes back null, unboxing it to bool throws, and the catch below turns
                // that into false.
                isDomainJoined = (bool)GetManagementProperty(
                    $"Win32_ComputerSystem.Name='{Environment.MachineName}'",
                    "PartOfDomain");

                Logger.Info($"The computer is {(isDomainJoined ? "" : "not ")}joined to a domain.", nameof(IsDomainJoined));
            }
            catch (Exception e)
            {
                Logger.Error("Failed to get domain join information.", e, nameof(IsDomainJoined));
            }
            return isDomainJoined;
        }

        private bool IsAzureAdJoined()
        {
            // A non-zero result or a null pointer goes straight to the "not joined" path, and
            // nothing is freed.
            int result = NativeNetGetAadJoinInformation(null, out IntPtr ppJoinInfo);
            if (result == ERROR_SUCCESS && IntPtr.Zero != ppJoinInfo)
            {
                try
                {
                    // Copies the native block into DSREG_JOIN_INFO, so the struct's field order
                    // must match the native layout. Only joinType is inspected, and a Workplace or
                    // Unknown join type counts as not joined.
                    var joinInfo = (DSREG_JOIN_INFO)Marshal.PtrToStructure(ppJoinInfo, typeof(DSREG_JOIN_INFO));
                    var isJoinedToAad = DSREG_JOIN_TYPE.Device == joinInfo.joinType;

                    if (isJoinedToAad)
                    {
                        Logger.Info("This device is joined to Azure AD.", nameof(IsAzureAdJoined));
                        return true;
                    }
                    
                }
                finally
                {
                    // This runs both on the true return above and on the fall-through, so the
                    // native buffer is freed once whenever it was obtained.
                    NativeNetFreeAadJoinInformation(ppJoinInfo);
                }
            }
            Logger.Info("This device is not joined to Azure AD.", nameof(IsAzureAdJoined));
            return false;
        }

        private bool IsMdmEnrolled()
        {
            try
            {
                // A missing OMADM Accounts key yields null, and the null-coalescing below turns
                // that into an empty loop, so the result is false.
                using (RegistryKey enrollmentAccounts = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Provisioning\OMADM\Accounts"))
                {
                    var accounts = enrollmentAccounts?.GetSubKeyNames();
                    foreach (var account in accounts ?? Enumerable.Empty<string>())
                    {
                        try
                        {
                            // Each account subkey name is looked up under Enrollments, and the
                            // first one with a non-blank DiscoveryServiceFullURL counts as
                            // enrollment. A failure on one account is logged, and the loop moves
                            // on to the next account.
                            using (RegistryKey enrollment = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Enrollments\" + account))
                            {
                                var url = (string)enrollment?.GetValue("DiscoveryServiceFullURL");
                                if (!string.IsNullOrWhiteSpace(url))
                                {
                                    Logger.Info("This device is enrolled to MDM.", nameof(IsMdmEnrolled));
                                    return true;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Error("ErrCode:REGCHK-102 Failed to read enrollment registry [" + account + "]." , e, nameof(IsMdmEnrolled));
                        }
                    }
                    Logger.Info("This device is not enrolled to any MDM.", nameof(IsMdmEnrolled));
                }
            }
            catch (Exception e)
            {
                Logger.Error("ErrCode:REGCHK-104 Failed to access OMA-DM registry.", e, nameof(IsMdmEnrolled));
            }
            return false;
        }
        /// <summary>
        /// Gets the value of a management object's property.
        /// </summary>
        /// <param name="objectPath">WMI object path that represents the management
        /// object, e.g. Win32_Disk.DeviceID="\\.\PHYSICALDRIVE0"</param>
        /// <param name="propertyName">Name of the property to retrive its value.</param>
        /// <returns>The requested property's value.</returns>
        [ExcludeFromCodeCoverage]
        internal virtual object GetManagementProperty(string objectPath, string propertyName)
        {
            // The object is disposed after the single indexer read. When a subclass overrides this
            // method, IsDomainJoined casts whatever that override returns.
            using (var wmiObject = new ManagementObject(objectPath))
            {
                return wmiObject[propertyName];
            }
        }

        [ExcludeFromCodeCoverage]
        internal virtual int NativeNetGetAadJoinInformation(string pszTenantId, out IntPtr ppJoinInfo)
        {
            return NetGetAadJoinInformation(pszTenantId, out ppJoinInfo);
        }

        [ExcludeFromCodeCoverage]
        internal virtual void NativeNetFreeAadJoinInformation(IntPtr pJoinInfo)
        {
            NetFreeAadJoinInformation(pJoinInfo);
        }

        /// <summary>
        /// Only joinType is read from this struct. The pointer fields that follow are never
        /// dereferenced here.
        /// </summary>
        internal struct DSREG_JOIN_INFO
        {
            public DSREG_JOIN_TYPE joinType;
            public IntPtr pJoinCertificate;
            public IntPtr pszDeviceId;
            public IntPtr pszIdpDomain;
            public IntPtr pszTenantId;
            public IntPtr pszJoinUserEmail;
            public IntPtr pszTenantDisplayName;
            public IntPtr pszMdmEnrollmentUrl;
            public IntPtr pszMdmTermsOfUseUrl;
            public IntPtr pszMdmComplianceUrl;
            public IntPtr pszUserSettingSyncUrl;
            public IntPtr pUserInfo;
        }

        internal enum DSREG_JOIN_TYPE
        {
            Unknown = 0,
            Device = 1,
            Workplace = 2
        }
    }
}
