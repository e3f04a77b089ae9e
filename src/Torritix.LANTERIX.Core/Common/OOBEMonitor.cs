/*
 * Tracks Windows out-of-box experience (OOBE) setup so that work can wait for it to finish and
 * then for a quiet period afterwards. Completion is queried or awaited through Kernel32 calls.
 * Those calls and the registry read go through internal virtual methods that a derived class can
 * replace. The quiet period comes from a registry DWORD with a 180-minute fallback and is measured
 * from the OOBE completion timestamp read from the registry. When no timestamp can be read, the
 * full period is measured from now.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using ILog = Torritix.LANTERIX.Logger.Interface.ILog;
using LogFactory = Torritix.LANTERIX.Logger.Helper.LogFactory;

namespace Torritix.LANTERIX.Core.Common;

public class OOBEMonitor : Interfaces.IOOBEMonitor
{
    /// <summary>
    /// Signature of the native completion callback; the Winapi calling convention matches what
    /// Kernel32 invokes.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate void OobeCompletedCallback(IntPtr context);

    internal static ILog Logger = LogFactory.GetLogger(typeof(OOBEMonitor));

    /// <summary>
    /// Holds the callback delegate in a field so the garbage collector does not reclaim it while
    /// Kernel32 still holds its function pointer.
    /// </summary>
    private OobeCompletedCallback _oobeCallbackRef;

    [DllImport("Kernel32.dll", SetLastError = true)]
    private static extern bool OOBEComplete(ref bool complete);

    [DllImport("Kernel32.dll", SetLastError = true)]
    private static extern bool RegisterWaitUntilOOBECompleted(OobeCompletedCallback callback, IntPtr context, out IntPtr waitHandle);

    [DllImport("Kernel32.dll", SetLastError = true)]
    private static extern void UnregisterWaitUntilOOBECompleted(IntPtr waitHandle);

    [StructLayout(LayoutKind.Sequential)]
    private struct SYSTEMTIME
    {
        public ushort wYear;
        public ushort wMonth;
        public ushort wDayOfWeek;
        public ushort wDay;
        public ushort wHour;
        public ushort wMinute;
        public ushort wSecond;
        public ushort wMilliseconds;

        // Convert the Win32 OOBE_COMPLETE_TIMESTAMP payload into a .NET DateTime.
        public DateTime ToDateTime()
        {
            // The DateTime constructor throws on out-of-range fields such as month 0;
            // ReadOobeCompleteTimestamp catches that and returns null. The result has Kind
            // Unspecified.
            return new DateTime(wYear, wMonth, wDay, wHour, wMinute, wSecond, wMilliseconds);
        }
    }

    public bool IsOobeCompleted
    {
        get
        {
            var ret = false;
            // A failed native call leaves the state unknown, so it is reported as not completed.
            if (!NativeOOBEComplete(ref ret))
            {
                Logger.Error($"Failed to query OOBE state. Win32Error={Marshal.GetLastWin32Error()}.", nameof(IsOobeCompleted));
                ret = false;
            }

            return ret;
        }
    }

    public int OobeQuietPeriod
    {
        get
        {
            // A missing value, a non-integer value or a negative one falls back to 180 minutes; 0
            // is accepted and means no wait.
            var result = ReadRegistryValue(Configuration.ApplicationData.RegistryKey, Configuration.ApplicationRegName.OobeQuietPeriod);
            // Expect a non-negative DWORD that indicates the wait minutes
            if (result is int minutes && minutes >= 0)
            {
                return minutes;
            }

            return Application_Constants.ApplicationConstants.OobeQuietPeriodInMinutes;
        }
    }

    public async Task<bool> WaitForOobeCompletionAsync(CancellationToken cancellationToken)
    {
        var waitHandle = IntPtr.Zero;
        var oobeCompletion = new TaskCompletionSource<bool>();
        // The callback runs on a thread Kernel32 chooses. It resolves the completion task with
        // true even if logging throws, so the awaiting side is not left hanging.
        _oobeCallbackRef = context =>
        {
            try
            {
                Logger.Info("OOBE is now completed.", nameof(WaitForOobeCompletionAsync));
                oobeCompletion.TrySetResult(true);
            }
            catch (Exception)
            {
                oobeCompletion.TrySetResult(true);
            }
        };

        // On success the method awaits the callback below.
        if (NativeRegisterWaitUntilOOBECompleted(_oobeCallbackRef, IntPtr.Zero, out waitHandle))
        {
            Logger.Info("OOBE is in progress, wait for completion.", nameof(WaitForOobeCompletionAsync));
        }
        else
        {
            // The last error is captured before IsOobeCompleted makes another SetLastError
            // P/Invoke that could overwrite it.
            int lastError = Marshal.GetLastWin32Error();
            // When registration fails, a direct query decides the result: already completed
            // returns true, anything else returns false.
            if (IsOobeCompleted)
            {
                Logger.Info("OOBE has already been completed.", nameof(WaitForOobeCompletionAsync));
                return true;
            }

            Logger.Error($"Failed to wait for OOBE completion. Win32Error={lastError}.", nameof(WaitForOobeCompletionAsync));
            return false;
        }

        var cancelCompletion = new TaskCompletionSource<bool>();
        // Cancellation resolves a second task with false. If the token is already cancelled,
        // Register runs the callback at once and the method returns false.
        using (var ctr = cancellationToken.Register(() =>
               {
                   Logger.Warning("Canceled to wait for OOBE completion.", nameof(WaitForOobeCompletionAsync));
                   cancelCompletion.TrySetResult(false);
               }))
        {
            // Whichever task finishes first decides the result: true for completion, false for
            // cancellation.
            var ret = await Task.WhenAny(cancelCompletion.Task, oobeCompletion.Task);

            // The wait is unregistered on both outcomes before the method returns.
            if (waitHandle != IntPtr.Zero)
            {
                NativeUnregisterWaitUntilOOBECompleted(waitHandle);
                waitHandle = IntPtr.Zero;
            }

            // Keeps the delegate reachable until after unregistration, so native code does not
            // call a collected delegate.
            GC.KeepAlive(_oobeCallbackRef);
            return await ret;
        }
    }

    // Wait for the OOBE Quiet Period to end after OOBE is complete
    // This is to avoid running installation process after OOBE complete immediately
    // assuming that OOBE is not completed yet when this function is called.
    public async Task<bool> WaitForOobeQuietPeriodAsync(CancellationToken cancellationToken)
    {
        try
        {
            // now is read once, so the comparison and the wait length use the same instant.
            var now = DateTime.UtcNow;

            var quietPeriod = TimeSpan.FromMinutes(OobeQuietPeriod);

            // Read the OOBE completion timestamp (generated by Windows)
            var oobeCompletionTimestamp = ReadOobeCompleteTimestamp() ?? now;
            // Example: with a 180-minute period and completion 60 minutes ago, the period ends in
            // 120 minutes and the delay below is 120 minutes. With no timestamp, the delay is the
            // full 180.
            var quietPeriodEndTime = oobeCompletionTimestamp.AddMinutes(quietPeriod.TotalMinutes);

            if (quietPeriodEndTime > now)
            {
                var waitTime = quietPeriodEndTime - now;

                // Cap to 3 hours (180 minutes) to be safe; this should almost never run
                if (waitTime.TotalMinutes > 180)
                {
                    waitTime = TimeSpan.FromMinutes(180);
                }

                // ToLocalTime treats the Unspecified-kind timestamp as UTC, consistent with the
                // comparison against UtcNow above.
                var startStr = oobeCompletionTimestamp.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                var endStr = quietPeriodEndTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                Logger.Info($"OOBE Quiet Period is from {startStr} to {endStr}, waiting for {waitTime.TotalMinutes} minute(s).", nameof(WaitForOobeQuietPeriodAsync));
                // Cancellation makes Task.Delay throw TaskCanceledException, which is handled
                // below and returns false.
                await Task.Delay(waitTime, cancellationToken);
                Logger.Info("OOBE Quiet Period now passes.", nameof(WaitForOobeQuietPeriodAsync));
            }
            else
            {
                Logger.Info("OOBE Quiet Period has already passed.", nameof(WaitForOobeQuietPeriodAsync));
            }

            // True both after waiting and when the period had already passed; false only on
            // cancellation or an error.
            return true;
        }
        catch (TaskCanceledException)
        {
            Logger.Warning("Canceled to wait for OOBE Quiet Period.", nameof(WaitForOobeQuietPeriodAsync));
        }
        catch (Exception ex)
        {
            Logger.Error("Failed to wait for OOBE Quiet Period.", ex, nameof(WaitForOobeQuietPeriodAsync));
        }

        return false;
    }

    // Read OOBE completion timestamp from registry
    private DateTime? ReadOobeCompleteTimestamp()
    {
        var ptr = IntPtr.Zero;
        try
        {
            // The value is expected as binary. A missing value or any other type becomes null
            // through the as cast, and the method returns null.
            var oobeData = ReadRegistryValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\OOBE\OOBECompleteTimestamp", "OOBECompleteTimestamp") as byte[];
            if (oobeData != null)
            {
                var st = new SYSTEMTIME();
                int structSize = Marshal.SizeOf(st);
                // SYSTEMTIME is eight 16-bit fields, 16 bytes; a shorter buffer is rejected rather
                // than read past its end.
                if (oobeData.Length < structSize)
                {
                    Logger.Error($"OOBE timestamp buffer too small: {oobeData.Length} < {structSize}.", nameof(ReadOobeCompleteTimestamp));
                    return null;
                }

                // The bytes are copied to unmanaged memory and marshalled into the struct; the
                // finally block frees that memory on every path.
                ptr = Marshal.AllocHGlobal(structSize);
                Marshal.Copy(oobeData, 0, ptr, structSize);
                st = (SYSTEMTIME)Marshal.PtrToStructure(ptr, st.GetType());
                return st.ToDateTime();
            }
        }
        catch (Exception ex)
        {
            Logger.Error("Failed to read OOBE completion timestamp.", ex, nameof(ReadOobeCompleteTimestamp));
        }
        finally
        {
            if (ptr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        return null;
    }

    /// <summary>
    /// In this class, only these internal virtual wrappers call Kernel32 or the registry, so a
    /// derived class can replace them.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal virtual bool NativeOOBEComplete(ref bool complete)
    {
        return OOBEComplete(ref complete);
    }

    [ExcludeFromCodeCoverage]
    internal virtual bool NativeRegisterWaitUntilOOBECompleted(OobeCompletedCallback callback, IntPtr context, out IntPtr waitHandle)
    {
        return RegisterWaitUntilOOBECompleted(callback, IntPtr.Zero, out waitHandle);
    }

    [ExcludeFromCodeCoverage]
    internal virtual void NativeUnregisterWaitUntilOOBECompleted(IntPtr waitHandle)
    {
        UnregisterWaitUntilOOBECompleted(waitHandle);
    }

    [ExcludeFromCodeCoverage]
    internal virtual object ReadRegistryValue(string regKey, string regName)
    {
        return RegistryManager.ReadValue(regKey, regName);
    }
}
