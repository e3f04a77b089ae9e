/*
 * Serves as the entry point of the service process. Main first hooks handlers for unhandled and
 * unobserved task exceptions. In a first phase it sets up application data, the log factory and
 * the downloads folder, then logs version details; failures there go only to the event log, since
 * no file logger exists yet. In a second phase it registers the components in a dependency
 * injection container, resolves the ServiceBase and runs it. The exit code is the failing
 * exception's HResult, or -1 when that is zero, or 0 after a normal stop.
 */
using Torritix.LANTERIX.Logger.Interface;
using System;
using System.IO;
using Torritix.LANTERIX.Logger;
using System.Threading.Tasks;

namespace Torritix.LANTERIX.WinService
{
    using System.Diagnostics;
    using System.Reflection;
    using System.Runtime.ExceptionServices;

    using Torritix.LANTERIX.Core.Common;
    using Torritix.LANTERIX.Core.Configuration;
    using Torritix.LANTERIX.Core.Prerequisite_Checkers;
    using Torritix.LANTERIX.Core.Interfaces;
    using Torritix.LANTERIX.Operations.Download;
    using Torritix.LANTERIX.Operations.Extraction;
    using Torritix.LANTERIX.Operations.ManifestOperation;
    using Torritix.LANTERIX.Operations.Process;
    using Torritix.LANTERIX.Logger.Helper;
    using Torritix.LANTERIX.Security.Verification;
    using Torritix.LANTERIX.Operations.Installation;
    using Microsoft.Extensions.DependencyInjection;

    /// <summary>
    ///     Main program.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// The product name.
        /// </summary>
        private const string ProductName = "Torritix Connected Service Delivery";

        private const string ProductAbbr = "DCSD";

        private const string ApplicationName = "Service";

        /// <summary>
        /// Created in the static constructor, so it is usable before Main runs. It records startup
        /// failures and unhandled exceptions when the file logger may not exist.
        /// </summary>
        private static readonly EventLog EventLog;

        /// <summary>
        /// Stays null until the first phase of Main succeeds, which is why the exception handlers
        /// call it with ?.
        /// </summary>
        private static ILog Logger = null;

        static Program()
        {
            EventLog = new EventLog("Application", ".", ProductName);

            if (!EventLog.SourceExists(ProductName))
            {
                EventLog.CreateEventSource(ProductName, "Application");
            }
        }

        /// <summary>
        /// The main.
        /// </summary>
        /// <param name="args">
        /// The args.
        /// </param>
        /// <returns>
        /// The System.Int32.
        /// </returns>
        private static int Main(string[] args)
        {
            // Add the event handler for handling unhandled exceptions to the event.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

            try
            {
                // Initialize the AppData path.
                ApplicationData.Initialize(ApplicationName);

                // ApplicationData.Initialize must run first, because the log and download paths
                // are derived from it.
                string logFilePath = ApplicationData.GetLocalPath(ApplicationFolder.Logs);

                // Create log factory.
                LogFactory.Initialize("DCSDService", logFilePath);

                // Create download directory.
                CreateDirectory(ApplicationData.GetLocalPath(ApplicationFolder.Downloads));

                Assembly assembly = Assembly.GetExecutingAssembly();
                // This is null when the assembly has no informational version attribute; the ?.
                // below then logs an empty value.
                var infoAttribute = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();

                Logger = LogFactory.GetLogger(typeof(Program));
                Logger.Info("Service starting...");
                Logger.Info($"Product: {ProductName}");
                Logger.Info($"Version: {assembly.GetName().Version}");
                Logger.Info($"AssemblyInformational: {infoAttribute?.InformationalVersion}");
            }
            catch (Exception ex)
            {
                // The file logger may not have been created yet, so this failure is recorded in
                // the event log.
                EventLog.WriteEntry(
                    $"ErrCode:SRVINIT-104 Service initiating exception:{Environment.NewLine}{ex}",
                    EventLogEntryType.Error);
                // For example, an exception with HResult 0x80070005 gives that value as the exit
                // code, while an HResult of 0 gives -1, so a failure never reads as success.
                return ex.HResult != 0 ? ex.HResult : -1;
            }

            try
            {
                #region Register Service

                // Singletons share one instance for the container's lifetime, and the transient
                // registrations give a new instance on each resolve. The six IPrerequisiteCheck
                // registrations are all returned, in this order, when
                // IEnumerable<IPrerequisiteCheck> is resolved. A single IPrerequisiteCheck
                // resolves to the last one, MeteredConnectionChecker.
                var serviceCollection = new ServiceCollection();
                serviceCollection.AddSingleton<PrerequisiteManagerFactory>();
                serviceCollection.AddSingleton<IOOBEMonitor, OOBEMonitor>();
                serviceCollection.AddSingleton<TorritixConnectedServiceDelivery>();
                serviceCollection.AddTransient<ICatalogDownloader, CatalogDownloader>();
                serviceCollection.AddTransient<ICabExtractor, CabExtractOperations>();
                serviceCollection.AddTransient<IManifestProvider, ManifestProvider>();
                serviceCollection.AddTransient<CatalogProcessOperation>();
                serviceCollection.AddTransient<IDownloadRetryOperation, DownloadRetryOperation>();
                serviceCollection.AddSingleton<INetworkInterfaceWrapper, NetworkInterfaceWrapper>();
                serviceCollection.AddSingleton<IPrerequisiteCheck, CheckBIOS_PersistenceEnabled>();
                serviceCollection.AddSingleton<CheckSubagentInstallationStatus>();
                serviceCollection.AddSingleton<IPrerequisiteCheck, CheckEnvironment>();
                serviceCollection.AddSingleton<IPrerequisiteCheck, CheckApplicationLastRunTime>();
                serviceCollection.AddSingleton<IPrerequisiteCheck, CheckCabfileExpiration>();
                serviceCollection.AddSingleton<IPrerequisiteCheck, NetworkAvailabilityChecker>();
                serviceCollection.AddSingleton<IPrerequisiteCheck, MeteredConnectionChecker>();
                serviceCollection.AddSingleton<XMLSerializer>();
                serviceCollection.AddSingleton<VerifyPlatformSupport>();
                serviceCollection.AddSingleton<ValidateInstallerFile>();
                serviceCollection.AddSingleton<VerifyOSArchitectureSupport>();
                serviceCollection.AddSingleton<VerifySupportedOS>();
                serviceCollection.AddSingleton<SWComponentFilterOperation>();
                serviceCollection.AddSingleton<InstallOperations>();
                // This is a separate registration from the one for
                // TorritixConnectedServiceDelivery above. The container builds an instance for
                // each registration independently, and the ServiceBase registration is the one
                // that is run.
                serviceCollection.AddSingleton<System.ServiceProcess.ServiceBase, TorritixConnectedServiceDelivery>();
                // ServiceBase.Run blocks until the service stops, so the final return 0 only
                // happens after a normal shutdown.
                System.ServiceProcess.ServiceBase.Run(
                    serviceCollection.BuildServiceProvider()
                        .GetRequiredService<System.ServiceProcess.ServiceBase>());
                #endregion
            }
            catch (Exception ex)
            {
                // Logger is set at this point, because the first phase returned early on any
                // failure.
                Logger.Error("ErrCode:SRVINIT-104 Service running exception:", ex);
                return ex.HResult != 0 ? ex.HResult : -1;
            }

            return 0;
        }

        #region Utilities

        /// <summary>
        /// The create directory.
        /// </summary>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <returns>
        /// The System.String.
        /// </returns>
        private static string CreateDirectory(string path)
        {
            // Directory.CreateDirectory creates any missing parent folders and does nothing if the
            // folder already exists. Only access-denied errors are logged here; other exceptions
            // reach Main's first catch directly.
            try
            {
                Directory.CreateDirectory(path);
                return path;
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                LogFactory.GetLogger(typeof(Program))
                    .Error("ErrCode:FILE-100 Failed to create directory.", unauthorizedAccessException);
                // The bare throw keeps the original stack trace, so Main's event log entry shows
                // where the failure happened.
                throw;
            }
        }

        /// <summary>
        /// Event handler for unhandled exceptions.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; in that case ex is null, the messages
            // carry no exception text, and nothing is rethrown.
            Exception ex = e.ExceptionObject as Exception;

            EventLog.WriteEntry(
                "ErrCode:SRVINIT-106 Unhandled exception caught. " +
                $"IsTerminating: {e.IsTerminating}:{Environment.NewLine}{ex}",
                EventLogEntryType.Error);
            Logger?.Fatal("ErrCode:AGNTINIT-101 " +
                          $"Unhandled exception caught. IsTerminating: {e.IsTerminating}", ex);
            if (ex != null)
            {
                // Rethrows the exception with its original stack trace preserved, instead of
                // starting a new trace here.
                ExceptionDispatchInfo.Capture(ex).Throw();
            }
        }

        private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Each inner exception is logged and handled, so nothing is rethrown on the finalizer
            // thread.
            e.Exception.Flatten().Handle(ex =>
            {
                // Flatten unwraps nested AggregateExceptions, so each leaf exception is logged as
                // its own entry.
                Logger?.Error("ErrCode:SRVINIT-106 Unobserved task exception caught.", ex);
                return true;
            });
            // Marks the whole exception as observed, so the runtime's unobserved task exception
            // policy does not escalate it.
            e.SetObserved();
        }

        #endregion
    }
}
