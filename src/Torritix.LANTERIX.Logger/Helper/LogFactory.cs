namespace Torritix.LANTERIX.Logger.Helper;

#region Namespaces

using System;

#endregion

public sealed class LogFactory
{
    /// <summary>
    /// Null until Initialize runs. GetLogger reads it on every call.
    /// </summary>
    internal static LogFactory? Instance;

    private readonly string _subsystem;
    private readonly string _logDirectory;

    internal LogFactory(string subsystem, string logDirectory)
    {
        _subsystem = subsystem;
        _logDirectory = logDirectory;
    }

    public static void Initialize(string subsystem, string logDirectory)
    {
        // Initialize may succeed only once per process. A second call throws instead of switching
        // the subsystem or directory.
        if (Instance != null)
            throw new InvalidOperationException("LogFactory has been initialized.");
        
        Instance = new LogFactory(subsystem, logDirectory);
    }

    /// <summary>
    /// Retrieves an instance of a logger for a specified source type, using the subsystem and log directory given to Initialize.
    /// A silent logger is returned when the factory has not been initialized.
    /// </summary>
    /// <param name="source">The type of the source for which the logger is created.</param>
    /// <returns>An implementation of the <see cref="Interface.ILog"/> interface for logging.</returns>
    public static Interface.ILog GetLogger(Type source)
    {
        // A logger requested before Initialize wraps Logger.None for good and stays silent even
        // after Initialize runs, because it is not re-resolved.
        return new Logger(Instance is null
            ? Serilog.Core.Logger.None
            : LoggerProvider.GetLogger(Instance._subsystem, source, Instance._logDirectory));
    }
}
