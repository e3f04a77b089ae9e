// Stand-in for the missing half of the SharpBits BITS wrapper: the Background Intelligent
// Transfer Service COM types, declared from the Windows SDK's bits.h. Only what this program
// calls is declared; each interface keeps the real vtable order up to its last member.
using System;
using System.Runtime.InteropServices;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace SharpBits.Base
{
    /// <summary>The BITS manager coclass.</summary>
    [ComImport]
    [Guid("4991D34B-80A1-4291-83B6-3328366B9097")]
    internal class BackgroundCopyManager
    {
    }

    /// <summary>
    /// Declares only CreateJob, while the real IBackgroundCopyManager also has GetJob, EnumJobs and
    /// GetErrorDescription, so jobs can be created but not looked up or enumerated through this
    /// declaration.
    /// </summary>
    [ComImport]
    [Guid("5CE34C0D-0DC9-4C1F-897C-DAA1B78CEE7C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IBackgroundCopyManager
    {
        void CreateJob([MarshalAs(UnmanagedType.LPWStr)] string displayName, BG_JOB_TYPE type, out Guid jobId, out IBackgroundCopyJob job);
    }

    [ComImport]
    [Guid("37668D37-507E-4160-9316-26306D150B12")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IBackgroundCopyJob
    {
        void AddFileSet(uint fileCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] BG_FILE_INFO[] fileSet);
        void AddFile([MarshalAs(UnmanagedType.LPWStr)] string remoteUrl, [MarshalAs(UnmanagedType.LPWStr)] string localName);
        void EnumFiles(out IEnumBackgroundCopyFiles enumFiles);
        void Suspend();
        void Resume();
        void Cancel();
        void Complete();
        void GetId(out Guid id);
        void GetType(out BG_JOB_TYPE type);
        void GetProgress(out BG_JOB_PROGRESS progress);
        void GetTimes(out BG_JOB_TIMES times);
        void GetState(out BG_JOB_STATE state);
        void GetError(out IBackgroundCopyError error);
        void GetOwner([MarshalAs(UnmanagedType.LPWStr)] out string owner);
        void SetDisplayName([MarshalAs(UnmanagedType.LPWStr)] string displayName);
        void GetDisplayName([MarshalAs(UnmanagedType.LPWStr)] out string displayName);
        void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string description);
        void GetDescription([MarshalAs(UnmanagedType.LPWStr)] out string description);
        void SetPriority(BG_JOB_PRIORITY priority);
        void GetPriority(out BG_JOB_PRIORITY priority);
        void SetNotifyFlags(uint flags);
        void GetNotifyFlags(out uint flags);
        void SetNotifyInterface([MarshalAs(UnmanagedType.IUnknown)] object notifyInterface);
        void GetNotifyInterface([MarshalAs(UnmanagedType.IUnknown)] out object notifyInterface);
        void SetMinimumRetryDelay(uint seconds);
        void GetMinimumRetryDelay(out uint seconds);
        void SetNoProgressTimeout(uint seconds);
        void GetNoProgressTimeout(out uint seconds);
        void GetErrorCount(out uint errors);
        void SetProxySettings(BG_JOB_PROXY_USAGE proxyUsage, [MarshalAs(UnmanagedType.LPWStr)] string proxyList, [MarshalAs(UnmanagedType.LPWStr)] string proxyBypassList);
        void GetProxySettings(out BG_JOB_PROXY_USAGE proxyUsage, [MarshalAs(UnmanagedType.LPWStr)] out string proxyList, [MarshalAs(UnmanagedType.LPWStr)] out string proxyBypassList);
    }

    /// <summary>Queried from a job for its HTTP options.</summary>
    [ComImport]
    [Guid("F1BD1079-9F01-4BDC-8036-F09B70095066")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IBackgroundCopyJobHttpOptions
    {
        void SetClientCertificateByID(BG_CERT_STORE_LOCATION storeLocation, [MarshalAs(UnmanagedType.LPWStr)] string storeName, [MarshalAs(UnmanagedType.LPArray, SizeConst = 20)] byte[] certHashBlob);
        void SetClientCertificateByName(BG_CERT_STORE_LOCATION storeLocation, [MarshalAs(UnmanagedType.LPWStr)] string storeName, [MarshalAs(UnmanagedType.LPWStr)] string subjectName);
        void RemoveClientCertificate();
        void GetClientCertificate(out BG_CERT_STORE_LOCATION storeLocation, [MarshalAs(UnmanagedType.LPWStr)] out string storeName, out IntPtr certHashBlob, [MarshalAs(UnmanagedType.LPWStr)] out string subjectName);
        void SetCustomHeaders([MarshalAs(UnmanagedType.LPWStr)] string requestHeaders);
    }

    [ComImport]
    [Guid("1AF4F612-3B71-466F-8F58-7B6F73AC57AD")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IEnumBackgroundCopyJobs
    {
        void Next(uint celt, out IBackgroundCopyJob job, out uint fetched);
        void Skip(uint celt);
        void Reset();
        void Clone(out IEnumBackgroundCopyJobs enumJobs);
        void GetCount(out uint count);
    }

    [ComImport]
    [Guid("CA51E165-C365-424C-8D41-24AAA4FF3C40")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IEnumBackgroundCopyFiles
    {
        void Next(uint celt, out IBackgroundCopyFile file, out uint fetched);
        void Skip(uint celt);
        void Reset();
        void Clone(out IEnumBackgroundCopyFiles enumFiles);
        void GetCount(out uint count);
    }

    /// <summary>
    /// Empty here, while the real IBackgroundCopyFile has GetRemoteName, GetLocalName and
    /// GetProgress; a file reached through this declaration can only be released.
    /// </summary>
    [ComImport]
    [Guid("01B7BD23-FB88-4A77-8490-5891D3E4653A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IBackgroundCopyFile
    {
    }

    /// <summary>
    /// The real interface also has GetErrorContextDescription and GetProtocol after
    /// GetErrorDescription; neither can be called through this declaration.
    /// </summary>
    [ComImport]
    [Guid("19C613A0-FCB8-4F28-81AE-897C3D078F81")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IBackgroundCopyError
    {
        void GetError(out BG_ERROR_CONTEXT context, [MarshalAs(UnmanagedType.Error)] out int code);
        void GetFile(out IBackgroundCopyFile file);
        void GetErrorDescription(uint languageId, [MarshalAs(UnmanagedType.LPWStr)] out string errorDescription);
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct BG_FILE_INFO
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string RemoteName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string LocalName;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct BG_FILE_PROGRESS
    {
        public ulong BytesTotal;
        public ulong BytesTransferred;
        public int Completed;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct BG_FILE_RANGE
    {
        public ulong InitialOffset;
        public ulong Length;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct BG_JOB_PROGRESS
    {
        public ulong BytesTotal;
        public ulong BytesTransferred;
        public uint FilesTotal;
        public uint FilesTransferred;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct BG_JOB_REPLY_PROGRESS
    {
        public ulong BytesTotal;
        public ulong BytesTransferred;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct BG_JOB_TIMES
    {
        public FILETIME CreationTime;
        public FILETIME ModificationTime;
        public FILETIME TransferCompletionTime;
    }

    internal enum BG_JOB_TYPE
    {
        BG_JOB_TYPE_DOWNLOAD = 0,
        BG_JOB_TYPE_UPLOAD = 1,
        BG_JOB_TYPE_UPLOAD_REPLY = 2,
    }

    internal enum BG_JOB_STATE
    {
        BG_JOB_STATE_QUEUED = 0,
        BG_JOB_STATE_CONNECTING = 1,
        BG_JOB_STATE_TRANSFERRING = 2,
        BG_JOB_STATE_SUSPENDED = 3,
        BG_JOB_STATE_ERROR = 4,
        BG_JOB_STATE_TRANSIENT_ERROR = 5,
        BG_JOB_STATE_TRANSFERRED = 6,
        BG_JOB_STATE_ACKNOWLEDGED = 7,
        BG_JOB_STATE_CANCELLED = 8,
    }

    internal enum BG_JOB_PRIORITY
    {
        BG_JOB_PRIORITY_FOREGROUND = 0,
        BG_JOB_PRIORITY_HIGH = 1,
        BG_JOB_PRIORITY_NORMAL = 2,
        BG_JOB_PRIORITY_LOW = 3,
    }

    internal enum BG_JOB_PROXY_USAGE
    {
        BG_JOB_PROXY_USAGE_PRECONFIG = 0,
        BG_JOB_PROXY_USAGE_NO_PROXY = 1,
        BG_JOB_PROXY_USAGE_OVERRIDE = 2,
        BG_JOB_PROXY_USAGE_AUTODETECT = 3,
    }

    internal enum BG_ERROR_CONTEXT
    {
        BG_ERROR_CONTEXT_NONE = 0,
        BG_ERROR_CONTEXT_UNKNOWN = 1,
        BG_ERROR_CONTEXT_GENERAL_QUEUE_MANAGER = 2,
        BG_ERROR_CONTEXT_QUEUE_MANAGER_NOTIFICATION = 3,
        BG_ERROR_CONTEXT_LOCAL_FILE = 4,
        BG_ERROR_CONTEXT_REMOTE_FILE = 5,
        BG_ERROR_CONTEXT_GENERAL_TRANSPORT = 6,
        BG_ERROR_CONTEXT_REMOTE_APPLICATION = 7,
    }

    /// <summary>How a job reaches the server; the values are those of BG_JOB_PROXY_USAGE.</summary>
    public enum ProxyUsage
    {
        Preconfig = 0,
        NoProxy = 1,
        Override = 2,
        AutoDetect = 3,
    }

    /// <summary>A job's state; the values are those of BG_JOB_STATE.</summary>
    public enum JobState
    {
        Queued = 0,
        Connecting = 1,
        Transferring = 2,
        Suspended = 3,
        Error = 4,
        TransientError = 5,
        Transferred = 6,
        Acknowledged = 7,
        Cancelled = 8,
    }
}
