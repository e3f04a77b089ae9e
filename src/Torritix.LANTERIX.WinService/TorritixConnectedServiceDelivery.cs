/*
 * Runs as a Windows service that waits for the IOOBEMonitor to report completion and a quiet
 * period, then arms a one-shot timer that fires 24 hours after the last run time held by
 * CheckApplicationLastRunTime. Each firing waits for any previous run to end and starts
 * StartExecutionAsync on the thread pool. That run checks prerequisites, loads the manifest
 * through the catalog operation, and downloads and installs the sub-agent when it is supported and
 * not yet installed. The timer is re-armed after each run that did not ask for its own stop, and
 * again when the system clock changes. _syncLock serialises the timer callback, the clock handler,
 * rescheduling and OnStop, and _stoppingTokenSource tells them that shutdown has begun.
 */
using System.ServiceProcess;
using Torritix.LANTERIX.Core;
using Torritix.LANTERIX.Core.Application_Constants;
using Torritix.LANTERIX.Core.Interfaces;
using Torritix.LANTERIX.Logger.Interface;
using Torritix.LANTERIX.Logger.Helper;
using Torritix.LANTERIX.Core.Prerequisite_Checkers;
using System.Linq;
using Torritix.LANTERIX.Operations.Download;
using Torritix.LANTERIX.Core.Configuration;
using Microsoft.VisualStudio.Threading;
using System.Collections.Generic;
using Torritix.LANTERIX.Operations.Process;
using Torritix.LANTERIX.Core.Extensions;
using System;
using Microsoft.Extensions.DependencyInjection;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Torritix.LANTERIX.Security.Verification;
using Torritix.LANTERIX.Operations.Installation;
using Timer = System.Threading.Timer;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Torritix.LANTERIX.WinService
{
    public class TorritixConnectedServiceDelivery : ServiceBase
    {
        /// <summary>
        /// Shared across instances; methods pass nameof(...) so each entry names its caller.
        /// </summary>
        internal static ILog Logger = LogFactory.GetLogger(typeof(TorritixConnectedServiceDelivery));
        /// <summary>
        /// Added to the last recorded run time to get the next firing; see CalculateDelayTime.
        /// </summary>
        internal static TimeSpan SchedulerInterval = TimeSpan.FromHours(24);
        /// <summary>
        /// Upper bound OnStop waits for an in-flight run after cancelling it; timer and clock
        /// handlers wait without limit instead.
        /// </summary>
        internal static TimeSpan StopTimeoutInterval = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Guards _schedulerTimer, _executionTokenSource and _mainTask against OnStop,
        /// OnTimerCallback, OnSystemTimeChanged and the end of a run touching them at once.
        /// </summary>
        private readonly object _syncLock = new();
        /// <summary>
        /// Completes true just before the message loop starts, or false when the startup waits fail
        /// or throw; OnStop blocks on it so shutdown never overlaps startup.
        /// </summary>
        private readonly TaskCompletionSource<bool> _initCompletionSource = new();
        private readonly IServiceProvider _serviceProvider;
        private readonly IEnumerable<IPrerequisiteCheck> _prerequisiteChecks;
        /// <summary>
        /// Cancelled and disposed in OnStop; every other handler checks IsCancellationRequested
        /// under _syncLock before scheduling more work.
        /// </summary>
        private CancellationTokenSource _stoppingTokenSource = new();
        /// <summary>
        /// Created with an infinite period, so it fires once per Change call made by
        /// UpdateScheduler.
        /// </summary>
        private Timer? _schedulerTimer;
        /// <summary>
        /// Token source and task of the current run; replaced on each firing and cleared to null by
        /// StopExecutionTask.
        /// </summary>
        private CancellationTokenSource? _executionTokenSource;
        private Task? _mainTask;
        /// <summary>
        /// Filled by ref from the catalog operations and read by ProcessSubAgentInstallationAsync;
        /// it keeps its value across runs.
        /// </summary>
        private Manifest? _manifest;
        private IContainer? components;

        public TorritixConnectedServiceDelivery(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
            // Resolved once here; StartExecutionAsync and CalculateDelayTime pick individual
            // checkers out of this set by type.
            _prerequisiteChecks = _serviceProvider.GetServices<IPrerequisiteCheck>();
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // The work runs on a discarded task so OnStart returns without waiting on the
            // IOOBEMonitor; its outcome is visible only through the log and _initCompletionSource.
            _ = Task.Run(async () =>
            {
                try
                {
                    var oobeMonitor = _serviceProvider.GetRequiredService<IOOBEMonitor>();
                    bool oobeCompleted = await oobeMonitor.WaitForOobeCompletionAsync(_stoppingTokenSource.Token);
                    if (oobeCompleted)
                    {
                        // The quiet-period wait runs only after completion succeeded; a false from
                        // either wait skips scheduling.
                        oobeCompleted = await oobeMonitor.WaitForOobeQuietPeriodAsync(_stoppingTokenSource.Token);
                    }

                    if (oobeCompleted)
                    {
                        InitializeScheduler();
                        // Subscribed after the timer exists, because OnSystemTimeChanged re-arms
                        // it through UpdateScheduler.
                        SystemEvents.TimeChanged += OnSystemTimeChanged;
                        try
                        {
                            // Signalled before Application.Run, which blocks this thread until
                            // OnStop calls Application.Exit; signalling afterwards would leave
                            // OnStop waiting forever.
                            _initCompletionSource.TrySetResult(true);
                            Application.Run(new ApplicationContext());
                        }
                        finally
                        {
                            SystemEvents.TimeChanged -= OnSystemTimeChanged;
                        }
                    }
                    else
                    {
                        _initCompletionSource.TrySetResult(false);
                    }
                }
                catch (Exception ex)
                {
                    // Also reached when the waits end through the stopping token, so
                    // _initCompletionSource still completes and OnStop can proceed.
                    Logger.Error("ErrCode:SRVINIT-104 Exception occurred.", ex, nameof(OnStart));
                    _initCompletionSource.TrySetResult(false);
                }
            });

            Logger.Info("Service started.", nameof(OnStart));
        }

        protected override void OnStop()
        {
            // Holding the lock for the whole shutdown means a queued timer callback or clock
            // change runs only afterwards, sees the cancelled token and does nothing.
            lock (_syncLock)
            {
                Logger.Info("Service stopping...", nameof(OnStop));
                using (JoinableTaskContext taskContext = new())
                {
                    // Cancelling first releases any pending IOOBEMonitor wait so the startup task
                    // can complete _initCompletionSource.
                    _stoppingTokenSource.Cancel();
                    var taskFactory = new JoinableTaskFactory(taskContext);
                    // Blocks OnStop synchronously until startup has settled; NoThrowAwaitable
                    // awaits the task without rethrowing its outcome.
                    taskFactory.Run(async () =>
                    {
                        await TplExtensions.NoThrowAwaitable(_initCompletionSource.Task);
                    });
                    // Disposed only after startup has settled, since the startup task passes this
                    // source's Token to the IOOBEMonitor until then.
                    _stoppingTokenSource.Dispose();

                }
                _schedulerTimer?.Dispose();
                _schedulerTimer = null;
                // Ends the message loop started in OnStart, letting that task unsubscribe from
                // TimeChanged and finish.
                Application.Exit();
                // Cancels the running execution and waits up to StopTimeoutInterval, ten seconds,
                // for it.
                StopExecutionTask(ServiceInitErrorCodes.OnStopFailure, StopTimeoutInterval);
                Logger.Info("Service stopped.", nameof(OnStop));
            }
        }

        private async Task StartExecutionAsync(CancellationToken cancellationToken)
        {
            // Set when this run has posted its own Stop, so the finally block does not re-arm the
            // timer for a service that is shutting down.
            bool innerStop = false;
            try
            {
                Logger.Info("Service execution started.", nameof(StartExecutionAsync));

                // A missing checker throws into the catch below; innerStop stays false, so the
                // timer is still re-armed.
                var checkAppLastRun = _prerequisiteChecks.OfType<CheckApplicationLastRunTime>().FirstOrDefault() ?? throw new InvalidOperationException("Checker of application last run time is not found.");
                // An early return here still reaches the finally block, which reschedules from the
                // stored last run time.
                if (!await checkAppLastRun.IsMetAsync())
                {
                    Logger.Warning("Service had already ran within the last 24 hours.", nameof(StartExecutionAsync));
                    return;
                }

                var checkBiosPersistence = _prerequisiteChecks.OfType<CheckBIOS_PersistenceEnabled>().FirstOrDefault() ?? throw new InvalidOperationException("Checker of BIOS Persistence status is not found.");
                if (!await checkBiosPersistence.IsMetAsync())
                {
                    Logger.Warning("BIOS Persistence is OFF, posting request to stop Service.", nameof(StartExecutionAsync));
                    innerStop = true;
                    // Stop runs on its own task so this run can return first; OnStop waits on
                    // _mainTask, which is this run, and would otherwise wait on itself until the
                    // timeout.
                    _ = Task.Run(() =>
                    {
                        try
                        {
                            Stop();
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("ErrCode:SRVINIT-103 Exception occurred.", ex, nameof(StartExecutionAsync));
                        }
                    });
                    return;
                }

                var checkEnvironment = _prerequisiteChecks.OfType<CheckEnvironment>().FirstOrDefault() ?? throw new InvalidOperationException("Checker of application running environment is not found.");
                if (!await checkEnvironment.IsMetAsync())
                {
                    Logger.Warning("System is under managed environment, changing the start type as Manual and posting request to stop Service.", nameof(StartExecutionAsync));

                    // change service start type
                    ChangeServiceStartup();
                    innerStop = true;
                    _ = Task.Run(() =>
                    {
                        try
                        {
                            Stop();
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("ErrCode:SRVINIT-103 Exception occurred.", ex, nameof(StartExecutionAsync));
                        }
                    });
                    return;
                }

                Logger.Info("Prerequisites met. Proceeding...", nameof(StartExecutionAsync));

                // Installation is attempted only when catalog handling reports a usable manifest.
                if (await HandleCatalogDownloadAsync(cancellationToken))
                {
                    await ProcessSubAgentInstallationAsync(cancellationToken);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:SRVINIT-104 Exception occurred:", ex, nameof(StartExecutionAsync));
            }
            finally
            {
                try
                {
                    Logger.Info("Completed main flow.", nameof(StartExecutionAsync));
                }
                catch { }

                // TryEnter instead of lock because OnStop, the timer callback and the clock
                // handler wait on this task while holding _syncLock. When the lock is busy, its
                // holder either stops the service, starts a new run that reschedules, or re-arms
                // the timer itself.
                if (!innerStop && Monitor.TryEnter(_syncLock))
                {
                    try
                    {
                        if (!_stoppingTokenSource.IsCancellationRequested)
                        {
                            var scheduledTime = UpdateScheduler();
                            Logger.Info($"Service execution is re-scheduled to run at {scheduledTime:yyyy-MM-dd HH:mm:ss}.",
                                        nameof(StartExecutionAsync));
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("ErrCode:SRVINIT-105 Failed to update scheduler.", ex, nameof(StartExecutionAsync));
                    }
                    Monitor.Exit(_syncLock);
                }
            }
        }

        /// <summary>
        /// Each step has its own try so a failure in one does not skip the rest, and the finally
        /// always clears both fields for the next run.
        /// </summary>
        private void StopExecutionTask(string errorCode, TimeSpan timeout)
        {
            try
            {
                _executionTokenSource?.Cancel();
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:" + errorCode + " Exception occurred.", ex, nameof(StopExecutionTask));
            }

            try
            {
                // With Timeout.InfiniteTimeSpan this blocks until the run ends; with a finite
                // timeout it may return while the run is still going.
                _mainTask?.Wait(timeout);
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:" + errorCode + " Exception occurred.", ex, nameof(StopExecutionTask));
            }

            try
            {
                _executionTokenSource?.Dispose();
                // Disposing a Task that has not completed, for example after the timeout elapsed,
                // throws; the catch logs it and the finally still clears the fields.
                _mainTask?.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:" + errorCode + " Exception occurred.", ex, nameof(StopExecutionTask));
            }
            finally
            {
                _executionTokenSource = null;
                _mainTask = null;
            }
        }

        /// <summary>
        /// When the cab-ageing prerequisites are not all met, the existing cab is extracted and
        /// deserialised first; the download path runs only when that fails or when the
        /// prerequisites are met.
        /// </summary>
        private async Task<bool> HandleCatalogDownloadAsync(CancellationToken token)
        {
            var catalogProcessor = _serviceProvider.GetRequiredService<CatalogProcessOperation>();

            bool areAllChecksMet = await CreateCabFileAgeingPrerequisiteManager().AreAllPrerequisitesMetAsync();

            if (!areAllChecksMet)
            {
                if (catalogProcessor.CabExtractionAndDeserializationOperation(token, ref _manifest))
                {
                    return true;
                }
            }
            return catalogProcessor.HandleCatalogDownloadOperation(token, ref _manifest);
        }

        /// <summary>
        /// Returns false without installing when no manifest exists, the filter yields nothing, no
        /// component is supported, or the sub-agent is already installed.
        /// </summary>
        private async Task<bool> ProcessSubAgentInstallationAsync(CancellationToken token)
        {
            if (_manifest == null)
            {
                return false;
            }

            var swComponentFilter = _serviceProvider.GetRequiredService<SWComponentFilterOperation>();
            // Components are taken from the manifest for the sub-agent installation phase; null
            // and empty results are handled the same way.
            List<SoftwareComponent>? nonOtaComponents = swComponentFilter.GetSoftwareComponents(_manifest, isOtaOnly: true, updateType: ApplicationConstants.DCSD_Subagent_InstallationPhase);
            if (nonOtaComponents == null || !nonOtaComponents.Any())
            {
                return false;
            }

            // Filter the software component based on the platform & os support verifications
            SoftwareComponent? component = nonOtaComponents.FirstOrDefault(item =>
                _serviceProvider.GetRequiredService<VerifyPlatformSupport>().IsSystemSupported(item) &&
                _serviceProvider.GetRequiredService<VerifyOSArchitectureSupport>().IsOSArchitectureSupported(item) &&
                _serviceProvider.GetRequiredService<VerifySupportedOS>().IsOSSupported());

            // All three checks must pass for one item; the OS check ignores the item, so if it
            // fails no component is chosen.
            if (component == null)
            {
                Logger.Warning("SubAgent is not supported. Cannot proceed.", nameof(ProcessSubAgentInstallationAsync));
                return false;
            }

            bool isInstalled = _serviceProvider.GetRequiredService<CheckSubagentInstallationStatus>().IsSubAgentInstalled(component);

            if (isInstalled)
                return false; // already installed

            // The manifest's BaseLocation is passed down so the component can build its download
            // URL.
            return await DownloadAndInstallSubAgentAsync(component, _manifest.BaseLocation, token);
        }

        private async Task<bool> DownloadAndInstallSubAgentAsync(SoftwareComponent component, string? baseLocation, CancellationToken token)
        {
            // The URL comes from the component together with the manifest base location; the local
            // file name comes from component.Path.
            string downloadUrl = component.GetDownloadPath(baseLocation);

            // A null Path becomes empty, which makes fileName empty and downloadPath the Software
            // folder itself.
            string softwarePath = component.Path ?? string.Empty;
            string fileName = Path.GetFileName(softwarePath);

            string downloadPath = Path.Combine(ApplicationData.GetLocalPath(ApplicationFolder.Software), fileName);
            var retryOperation = _serviceProvider.GetRequiredService<IDownloadRetryOperation>();
            // A false result, after the retry operation's own retries, ends the method before
            // anything is installed.
            bool downloadSucceeded = await retryOperation.DownloadWithExponentialBackoffRetryAsync(downloadUrl, downloadPath, token, ApplicationData.Name, component);
            if (!downloadSucceeded)
            {
                return false;
            }

            // The logging arguments may write into this folder, so it is created before the
            // installer runs.
            string installationLogPath = ApplicationData.GetLocalPath(ApplicationFolder.InstallationLogs);
            if (!Directory.Exists(installationLogPath))
            {
                Directory.CreateDirectory(installationLogPath);
            }

            var execService = _serviceProvider.GetRequiredService<InstallOperations>();
            // Silent arguments, a space, then the logging arguments with environment variables
            // expanded; if InstallInstructions is null both parts are empty and the argument is a
            // single space.
            string arg = $"{component.InstallInstructions?.SilentInstallArgs} {Environment.ExpandEnvironmentVariables(component.InstallInstructions?.LoggingArguments ?? "")}";
            bool result = execService.IsInstallationSuccessful(downloadPath, arg);
            if (result)
            {
                // Installation details are recorded only after the installer reports success.
                _serviceProvider.GetRequiredService<CheckSubagentInstallationStatus>()?.LogsSubagentInstallationDetails(component);
                return true;
            }
            else
            {
                Logger.Warning($"Installation of {fileName} failed.", nameof(DownloadAndInstallSubAgentAsync));
                return false;
            }
        }

        /// <summary>
        /// Builds a manager for the named checks through the registered factory.
        /// </summary>
        private PrerequisiteManager CreatePrerequisiteManager(params string[] checks)
        {
            return _serviceProvider.GetRequiredService<PrerequisiteManagerFactory>().Create(checks);
        }

        /// <summary>
        /// Manager holding only the cab-file ageing check used by HandleCatalogDownloadAsync.
        /// </summary>
        private PrerequisiteManager CreateCabFileAgeingPrerequisiteManager()
        {
            return CreatePrerequisiteManager(ApplicationConstants.DCSDCabFileAging);
        }

        private void InitializeScheduler()
        {
            try
            {
                // Initialize the scheduler
                _schedulerTimer = new Timer(OnTimerCallback, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                var scheduledTime = UpdateScheduler();
                Logger.Info($"Service execution is scheduled to run at {scheduledTime:yyyy-MM-dd HH:mm:ss}.",
                            nameof(InitializeScheduler));
            }
            catch (Exception ex)
            {
                // A failure here leaves no armed timer, so no run happens until a clock change or
                // restart re-arms it.
                Logger.Error("ErrCode:SRVINIT-105 Failed to setup scheduler.", ex, nameof(InitializeScheduler));
            }
        }

        /// <summary>
        /// Arms the one-shot timer and returns the planned firing time for logging; callers catch
        /// the exception thrown when Change fails.
        /// </summary>
        private DateTime UpdateScheduler()
        {
            DateTime startTime = DateTime.Now;
            TimeSpan delay = CalculateDelayTime(startTime);
            // Requires InitializeScheduler to have created the timer; a null timer throws here and
            // the caller's catch logs it.
            if (_schedulerTimer!.Change(delay, Timeout.InfiniteTimeSpan))
            {
                return startTime + delay;
            }
            else
            {
                throw new InvalidOperationException("Unexpected error in changing scheduler.");
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread once per arming.
        /// </summary>
        private void OnTimerCallback(object? state)
        {
            try
            {
                lock (_syncLock)
                {
                    if (!_stoppingTokenSource.IsCancellationRequested)
                    {
                        // Waits with no limit for the previous run, so two runs never overlap.
                        StopExecutionTask(ServiceInitErrorCodes.ShedulerFailure, Timeout.InfiniteTimeSpan);
                        _executionTokenSource = new();
                        _mainTask = Task.Run(async () =>
                        {
                            await StartExecutionAsync(_executionTokenSource.Token);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:SRVINIT-105 Failed to run scheduler task.", ex, nameof(OnTimerCallback));
            }
        }

        /// <summary>
        /// Example: a last run at 10:00 with a 24-hour interval and a start of 16:00 the same day
        /// gives 18 hours, so the run fires at 10:00 next day. A start at 12:00 next day gives -2
        /// hours, clamped to zero, so it fires at once.
        /// </summary>
        private TimeSpan CalculateDelayTime(DateTime startTime)
        {
            var checkAppLastRun = _prerequisiteChecks.OfType<CheckApplicationLastRunTime>().FirstOrDefault();
            if (checkAppLastRun == null)
            {
                // A zero delay fires the timer at once; the run then fails on the same missing
                // checker and reschedules with zero again.
                Logger.Error("Checker of application last run time is not found. Defaulting delay to zero.", nameof(CalculateDelayTime));
                return TimeSpan.Zero;
            }

            TimeSpan delay = checkAppLastRun.GetLastRunTimeFromRegistry() + SchedulerInterval - startTime;
            if (delay < TimeSpan.Zero)
            {
                delay = TimeSpan.Zero;
            }
            return delay;
        }

        /// <summary>
        /// The timer counts elapsed time rather than wall-clock time, so after a clock change the
        /// delay is recomputed from the stored last run time.
        /// </summary>
        private void OnSystemTimeChanged(object? sender, EventArgs e)
        {
            try
            {
                lock (_syncLock)
                {
                    if (!_stoppingTokenSource.IsCancellationRequested)
                    {
                        // Any running execution is cancelled and awaited before the timer is
                        // re-armed.
                        StopExecutionTask(ServiceInitErrorCodes.ShedulerFailure, Timeout.InfiniteTimeSpan);
                        var scheduledTime = UpdateScheduler();
                        Logger.Info($"Service execution is re-scheduled to run at {scheduledTime:yyyy-MM-dd HH:mm:ss}.",
                                    nameof(OnSystemTimeChanged));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:SRVINIT-105 Failed to update scheduler.", ex, nameof(OnSystemTimeChanged));
            }
        }


        /// <summary>
        /// Native Service Control Manager entry points used by ChangeServiceStartup; SetLastError
        /// lets failures be read with Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, EntryPoint = "CloseServiceHandle")]
        private static extern bool CloseServiceHandle(nint hSCObject);

        [DllImport("advapi32.dll", SetLastError = true, EntryPoint = "OpenSCManager")]
        private static extern nint OpenSCManager(string? machineName, string? databaseName, int dwAccess);

        [DllImport("advapi32.dll", SetLastError = true, EntryPoint = "OpenService")]
        private static extern nint OpenService(nint hSCManager, string lpServiceName, int dwDesiredAccess);

        /// <summary>
        /// Passing SERVICE_NO_CHANGE and nulls for the other settings changes only the start type.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, EntryPoint = "ChangeServiceConfig")]
        private static extern bool ChangeServiceConfig(nint hService, int nServiceType, int nStartType, int nErrorControl, string? lpBinaryPathName, string? lpLoadOrderGroup, nint lpdwTagId, string? lpDependencies, string? lpServiceStartName, string? lpPassword, string? lpDisplayName);

        private const int SC_MANAGER_ALL_ACCESS = 0x000F003F; // Maximum allowed access for SCM
        private const int SERVICE_ALL_ACCESS = 0x000F01FF;    // Maximum allowed access for the service
        private const int SERVICE_NO_CHANGE = -1;             // No change in service configuration
        private const int SERVICE_DEMAND_START = 0x00000003;  // Set start type to 'Manual'

        /// <summary>
        /// changes the service startup configuration based on the managed devices
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void ChangeServiceStartup()
        {
            // Handles start at zero so the finally block closes only handles that were actually
            // opened, on every exit path.
            nint scmHandle = IntPtr.Zero;
            nint serviceHandle = IntPtr.Zero;
            try
            {
                // Open a handle to the Service Control Manager
                scmHandle = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
                if (scmHandle == IntPtr.Zero)
                {
                    Logger.Error($"OpenSCManager failed. Win32Error={Marshal.GetLastWin32Error()}", nameof(ChangeServiceStartup));
                    return;
                }

                // Open a handle to the service
                serviceHandle = OpenService(scmHandle, ApplicationConstants.DCSDServiceName, SERVICE_ALL_ACCESS);
                if (serviceHandle == IntPtr.Zero)
                {
                    Logger.Error($"OpenService failed. Win32Error={Marshal.GetLastWin32Error()}", nameof(ChangeServiceStartup));
                    return;
                }

                // Change the service configuration to set the start type to 'Manual'
                if (!ChangeServiceConfig(serviceHandle, SERVICE_NO_CHANGE, SERVICE_DEMAND_START, SERVICE_NO_CHANGE, null, null, IntPtr.Zero, null, null, null, null))
                {
                    Logger.Error($"Failed to change service startup configuration. Win32Error={Marshal.GetLastWin32Error()}", nameof(ChangeServiceStartup));
                    return;
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged here, not the exception object.
                Logger.Error("Exception occurred while changing service configuration: " + ex.Message, nameof(ChangeServiceStartup));
            }
            finally
            {
                // Close the service handle
                if (serviceHandle != IntPtr.Zero)
                {
                    CloseServiceHandle(serviceHandle);
                }
                // Close the SCM handle
                if (scmHandle != IntPtr.Zero)
                {
                    CloseServiceHandle(scmHandle);
                }
            }
        }

        /// <summary>
        /// Disposes the designer container before the base class cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            this.ServiceName = ApplicationConstants.DCSDServiceName;
        }
    }
}
