namespace Torritix.LANTERIX.Logger.Helper;

#region Namespaces

using System;
using System.IO;
using System.Collections.Concurrent;
using Serilog.Events;
using Serilog;
using Serilog.Exceptions;

#endregion

/// <summary>
/// Manages and provides logger instances based on subsystem and source type.
/// </summary>
internal static class LoggerProvider
{
    private static readonly ConcurrentDictionary<string, Lazy<ILogger>> Loggers =
        new ConcurrentDictionary<string, Lazy<ILogger>>();

    /// <summary>
    /// Retrieves a logger instance for the specified subsystem and source type.
    /// </summary>
    /// <param name="subsystem">The subsystem name for categorizing log outputs.</param>
    /// <param name="source">The source type used to resolve the log file name and source context.</param>
    /// <param name="logDirectory">The directory where log files will be stored.</param>
    /// <returns>A configured <see cref="ILogger"/> instance for the specified parameters.</returns>
    public static ILogger GetLogger(string subsystem, Type source, string logDirectory)
    {
        if (string.IsNullOrWhiteSpace(subsystem))
            throw new ArgumentException("Subsystem cannot be null or empty.", nameof(subsystem));
        if (string.IsNullOrWhiteSpace(logDirectory))
            throw new ArgumentException("Log directory cannot be null or empty.", nameof(logDirectory));

        // Runs on every call, including cache hits. CreateDirectory does nothing when the
        // directory already exists.
        EnsureLogDirectoryExists(logDirectory);

        // The same type under two subsystems gets two distinct loggers writing to two files.
        var key = $"{subsystem}:{source.FullName}";
        // Lazy makes CreateLogger run at most once per key, even when two threads race in GetOrAdd
        // and both build a Lazy; only the stored one is ever evaluated.
        return Loggers.GetOrAdd(key, _ => new Lazy<ILogger>(() => CreateLogger(subsystem, source, logDirectory)))
            .Value;
    }

    private static void EnsureLogDirectoryExists(string logDirectory)
    {
        try
        {
            Directory.CreateDirectory(logDirectory);
        }
        catch (Exception ex)
        {
            // Any failure, such as a bad path or access denied, surfaces as an IOException that
            // keeps the cause as its inner exception.
            throw new IOException("Error creating log directory: " + logDirectory, ex);
        }
    }

    private static ILogger CreateLogger(string subsystem, Type source, string logDirectory)
    {
        // The rolling sink inserts the day's date, as yyyyMMdd, before the extension, so a
        // subsystem "Core" writes "Core-<yyyyMMdd>.log". Size rolls append a further sequence
        // suffix.
        var logFilePath = Path.Combine(logDirectory, $"{subsystem}-.log");
        var minimumLevel = GetMinimumLogLevel();

        // Each subsystem/type key builds its own pipeline and file sink on the same path, so
        // shared: true is what lets several sinks and processes append to one file.
        return new LoggerConfiguration()
            .Enrich.WithProcessId()
            .Enrich.WithExceptionDetails()
            .Enrich.FromLogContext()
            .MinimumLevel.Is(minimumLevel)
            .WriteTo.File(logFilePath, LogEventLevel.Verbose,
                outputTemplate:
                "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{ProcessId}] [{Level:u3} @ {SourceContext} - {CallerName}] {Message}{NewLine}{Exception}",
                shared: true,
                rollingInterval: RollingInterval.Day,
                rollOnFileSizeLimit: true,
                fileSizeLimitBytes: 10 * 1024 * 1024,
                retainedFileCountLimit: 30)
            .CreateLogger()
            .ForContext("SubSystem", subsystem)
            .ForContext("SourceContext", source?.FullName ?? "UnknownSource");
    }

    /// <summary>
    /// Always Information, so Debug calls are filtered out and never reach the file.
    /// </summary>
    private static LogEventLevel GetMinimumLogLevel()
    {
        return LogEventLevel.Information;
    }
}
