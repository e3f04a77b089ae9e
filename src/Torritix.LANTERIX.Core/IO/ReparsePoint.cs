using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Torritix.LANTERIX.Core.IO
{
    /// <summary>
    /// Facilitates management of NTFS symbolic links.
    /// </summary>
    public sealed class ReparsePoint
    {
        /// <summary>
        /// Path buffer size in the marshalled struct; it must match SizeConst on PathBuffer.
        /// </summary>
        private const int REPARSE_DATA_BUFFER_SIZE = 1024;
        /// <summary>
        /// Bytes for the tag, the data length and the reserved field; deletion sends only this
        /// header.
        /// </summary>
        private const int REPARSE_DATA_BUFFER_HEADER_SIZE = 8;

        private const uint IO_REPARSE_TAG_SYMLINK = 0xA000000C;
        private const uint IO_REPARSE_TAG_MOUNT_POINT = 0xA0000003;

        private const uint FSCTL_DELETE_REPARSE_POINT = 0x900AC;
        private const uint FSCTL_GET_REPARSE_POINT = 0x900A8;

        private readonly FileSystemInfo _fileSystemInfo;

        /// <summary>
        /// Initialises a new instance of the <see cref="ReparsePoint" /> class.
        /// </summary>
        /// <param name="fileSystemInfo">The <see cref="FileSystemInfo" /> object.</param>
        public ReparsePoint(FileSystemInfo fileSystemInfo)
        {
            _fileSystemInfo = fileSystemInfo;
        }

        /// <summary>
        /// Gets a value indicating whether the file system object is a symbolic link or a mount point.
        /// </summary>
        public bool IsSymbolicLink
        {
            get
            {
                // Any failure to open or query the object gives tag 0, which counts as not a link.
                uint reparseTag = GetReparsePointTag(_fileSystemInfo);

                // Directory junctions (mount points) are reported as links too.
                return (reparseTag == IO_REPARSE_TAG_MOUNT_POINT || reparseTag == IO_REPARSE_TAG_SYMLINK);
            }
        }

        /// <summary>
        /// Creates a new symbolic link.
        /// </summary>
        /// <param name="target">The <see cref="FileSystemInfo" /> object to create the symbolic link to.</param>
        /// <returns><see langword="true" /> if the symbolic link was created successfully; <see langword="false" /> otherwise.</returns>
        public bool Create(FileSystemInfo target)
        {
            if (_fileSystemInfo == null || target == null)
            {
                return false;
            }

            // The link flag follows whether this object is a directory; the target's type is not
            // checked.
            var flags = _fileSystemInfo is DirectoryInfo ? ESymbolicLink.Directory : ESymbolicLink.File;

            // This object becomes the link and target is what it points to; the Win32 error is not
            // surfaced.
            return CreateSymbolicLink(_fileSystemInfo.FullName, target.FullName, flags);
        }

        /// <summary>
        /// Deletes a reparse point given its associated file or directory.
        /// </summary>
        /// <returns>Returns true is successful during the delete, otherwise false</returns>
        /// <see ref="CreateFile, DeviceIOControl, http://msdn.microsoft.com/en-us/library/system.runtime.interopservices.safehandle.aspx"/>
        public bool Delete()
        {
            // The delete request must carry the existing tag with zero data length, so the tag is
            // read first over a separate handle.
            var buffer = new REPARSE_DATA_BUFFER
            {
                ReparseTag = GetReparsePointTag(_fileSystemInfo),
                ReparseDataLength = 0,
                PathBuffer = new byte[REPARSE_DATA_BUFFER_SIZE],
            };

            // Sized for the whole struct including the path buffer, although only the header is
            // sent.
            var p = Marshal.AllocHGlobal(Marshal.SizeOf(buffer));

            try
            {
                // false because the fresh allocation holds no earlier structure to destroy.
                Marshal.StructureToPtr(buffer, p, false);

                using (var safeHandle = GetSafeFileHandle(_fileSystemInfo, EDesiredAccess.GenericWrite))
                {
                    if (safeHandle.IsInvalid)
                    {
                        // There was a problem getting the SafeFileHandle... You might want to examine the exception and do something based on the error code returned!
                        return false;
                    }

                    // Only the header bytes are passed as input, matching the zero data length.
                    return DeviceIoControl(safeHandle.DangerousGetHandle(), FSCTL_DELETE_REPARSE_POINT, p, REPARSE_DATA_BUFFER_HEADER_SIZE, IntPtr.Zero, 0, out _, IntPtr.Zero);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
        }

        /// <summary>
        /// Returns a <see cref="SafeHandle" /> object representing the file system object on which reparse point operations will be performed.
        /// </summary>
        /// <param name="fileSystemObject">The <see cref="FileSystemInfo" /> object representing the file system object to open a handle on.</param>
        /// <param name="desiredAccess">An <see cref="EDesiredAccess" /> enumeration value that specifies the access mode.</param>
        /// <returns>A <see cref="SafeHandle" /> representing the result of the operation.</returns>
        private static SafeHandle GetSafeFileHandle(FileSystemInfo fileSystemObject, EDesiredAccess desiredAccess)
        {
            // The handle is owned, so disposing it closes it; an invalid handle is left for the
            // caller to test.
            return new SafeFileHandle(
                CreateFile(
                    fileSystemObject.FullName,
                    desiredAccess,
                    EShareMode.FileShareRead | EShareMode.FileShareWrite | EShareMode.FileShareDelete,
                    IntPtr.Zero,
                    ECreationDisposition.OpenExisting,
                    EFlagsAndAttributes.BackupSemantics | EFlagsAndAttributes.OpenReparsePoint,
                    IntPtr.Zero), true);
        }

        /// <summary>
        /// Returns the reparse point tag of the specified file system information object.
        /// </summary>
        /// <param name="fileSystemInfo">The <see cref="FileSystemInfo" /> object to retrieve information on.</param>
        /// <returns>The <see cref="uint" /> value representing the reparse point tag.</returns>
        private static uint GetReparsePointTag(FileSystemInfo fileSystemInfo)
        {
            // The output buffer is sized to the struct; a reparse point with more data than fits
            // makes the query fail and returns 0.
            var outBufferSize = Marshal.SizeOf(typeof(REPARSE_DATA_BUFFER));

            var outBuffer = Marshal.AllocHGlobal(outBufferSize);

            try
            {
                using (var safeHandle = GetSafeFileHandle(fileSystemInfo, EDesiredAccess.GenericRead))
                {
                    if (safeHandle.IsInvalid)
                    {
                        // There was a problem getting the SafeFileHandle... You might want to examine the exception and do something based on the error code returned!
                        return 0;
                    }

                    if (DeviceIoControl(safeHandle.DangerousGetHandle(), FSCTL_GET_REPARSE_POINT, IntPtr.Zero, 0, outBuffer, outBufferSize, out _, IntPtr.Zero))
                    {
                        var reparseData = (REPARSE_DATA_BUFFER)Marshal.PtrToStructure(outBuffer, typeof(REPARSE_DATA_BUFFER));

                        return reparseData.ReparseTag;
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(outBuffer);
            }

            return 0;
        }

        /// <summary>
        /// Auto charset resolves to the wide-character entry point on current Windows.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr CreateFile(
            string lpFileName,
            EDesiredAccess dwDesiredAccess,
            EShareMode dwShareMode,
            IntPtr lpSecurityAttributes,
            ECreationDisposition dwCreationDisposition,
            EFlagsAndAttributes dwFlagsAndAttributes,
            IntPtr hTemplateFile);

        /// <summary>
        /// Argument order is the link path first and then the target.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool CreateSymbolicLink(
            string lpSymlinkFileName,
            string lpTargetFileName,
            ESymbolicLink dwFlags);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool DeviceIoControl(
            IntPtr hDevice,
            uint dwIoControlCode,
            IntPtr InBuffer,
            int nInBufferSize,
            IntPtr OutBuffer,
            int nOutBufferSize,
            out int pBytesReturned,
            IntPtr lpOverlapped);

        private enum ECreationDisposition : uint
        {
            New = 1,
            CreateAlways = 2,
            OpenExisting = 3,
            OpenAlways = 4,
            TruncateExisting = 5,
        }

        [Flags]
        private enum EDesiredAccess : uint
        {
            GenericRead = 0x80000000,
            GenericWrite = 0x40000000,
            GenericExecute = 0x20000000,
            GenericAll = 0x10000000,
        }

        [Flags]
        private enum EFlagsAndAttributes : uint
        {
            Readonly = 0x00000001,
            Hidden = 0x00000002,
            System = 0x00000004,
            Directory = 0x00000010,
            Archive = 0x00000020,
            Device = 0x00000040,
            Normal = 0x00000080,
            Temporary = 0x00000100,
            SparseFile = 0x00000200,
            ReparsePoint = 0x00000400,
            Compressed = 0x00000800,
            Offline = 0x00001000,
            NotContentIndexed = 0x00002000,
            Encrypted = 0x00004000,
            Write_Through = 0x80000000,
            Overlapped = 0x40000000,
            NoBuffering = 0x20000000,
            RandomAccess = 0x10000000,
            SequentialScan = 0x08000000,
            DeleteOnClose = 0x04000000,
            BackupSemantics = 0x02000000,
            PosixSemantics = 0x01000000,
            OpenReparsePoint = 0x00200000,
            OpenNoRecall = 0x00100000,
            FirstPipeInstance = 0x00080000,
        }

        [Flags]
        private enum EShareMode : uint
        {
            FileShareNone = 0x0,
            FileShareRead = 0x1,
            FileShareWrite = 0x2,
            FileShareDelete = 0x4,
        }

        [Flags]
        private enum ESymbolicLink : uint
        {
            File = 0,
            Directory = 1,
            UnprivilegedCreate = 2,
        }

        /// <summary>
        /// Sequential layout has to match the native header; the name offset and length fields
        /// follow the 8-byte header.
        /// </summary>
        private struct REPARSE_DATA_BUFFER
        {
            public uint ReparseTag;
            public ushort ReparseDataLength;
            public ushort Reserved;
            public ushort SubstituteNameOffset;
            public ushort SubstituteNameLength;
            public ushort PrintNameOffset;
            public ushort PrintNameLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = REPARSE_DATA_BUFFER_SIZE)]
            public byte[] PathBuffer;
        }
    }
}
