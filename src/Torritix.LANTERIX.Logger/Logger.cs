#region Namespaces
using System;
using Serilog;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;

#endregion

namespace Torritix.LANTERIX.Logger;

/// <summary>
/// Provides logging functionality using a configurable Serilog logger.
/// </summary>
internal sealed class Logger : Interface.ILog
{
    /// <summary>
    /// This is the per-type logger from LoggerProvider, which already carries SubSystem and
    /// SourceContext. Every call only adds CallerName.
    /// </summary>
    private readonly ILogger _logger;
    
    // Predefined JsonSerializerOptions to reuse and avoid repeated instantiation inside methods
    private static readonly JsonSerializerOptions LoggerSerializerOptions = new JsonSerializerOptions
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, // Unescaped, unencoded Unicode output
        WriteIndented = true // Indentation for easier readability
    };

    /// <summary>
    /// Initializes a new instance of the <see cref="Logger"/> class that wraps the specified Serilog logger.
    /// </summary>
    /// <param name="logger">The underlying Serilog logger instance.</param>
    public Logger(ILogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Logs a message at the Debug level, including the caller's method name for context.
    /// </summary>
    /// <param name="message">The message to log.</param>
    /// <param name="callerName">
    /// The name of the method calling the log, automatically populated by the runtime.
    /// This parameter is omitted when determining the caller.
    /// </param>
    public void Debug(string message, [CallerMemberName] string callerName = "")
    {
        // The CallerName property fills the {CallerName} slot of the file output template. An
        // empty name leaves that slot blank.
        _logger.ForContext("CallerName", callerName).Debug(message);
    }

    /// <summary>
    /// Logs a message at the Information level, including the caller's method name for context.
    /// </summary>
    /// <param name="message">The message to log.</param>
    /// <param name="callerName">
    /// The name of the method calling the log, automatically populated by the runtime.
    /// This parameter is omitted when determining the caller.
    /// </param>
    public void Info(string message, [CallerMemberName] string callerName = "")
    {
        _logger.ForContext("CallerName", callerName).Information(message);
    }

    /// <summary>
    /// Logs a message at the Warning level, including the caller's method name for context.
    /// </summary>
    /// <param name="message">The message to log.</param>
    /// <param name="callerName">
    /// The name of the method calling the log, automatically populated by the runtime.
    /// This parameter is omitted when determining the caller.
    /// </param>
    public void Warning(string message, [CallerMemberName] string callerName = "")
    {
        _logger.ForContext("CallerName", callerName).Warning(message);
    }

    /// <summary>
    /// Logs a message at the Error level, including the caller's method name for context.
    /// </summary>
    /// <param name="message">The message to log.</param>
    /// <param name="callerName">
    /// The name of the method calling the log, automatically populated by the runtime.
    /// This parameter is omitted when determining the caller.
    /// </param>
    public void Error(string message, [CallerMemberName] string callerName = "")
    {
        _logger.ForContext("CallerName", callerName).Error(message);
    }
    
    /// <summary>
    /// Logs an exception at the Error level, including a stack trace, inner exceptions, exception type, class name, and method details.
    /// </summary>
    /// <param name="message">An optional message to describe the context or situation.</param>
    /// <param name="ex">The exception to log. If null, no exception details will be logged.</param>
    /// <param name="callerName">
    /// The name of the method calling the log, automatically populated by the runtime.
    /// This parameter is omitted when determining the caller.
    /// </param>
    public void Error(string message, Exception ex, [CallerMemberName] string callerName = "")
    {
        // A null exception is logged as a plain message because FormatStructured and the
        // inner-exception helpers need a non-null instance.
        if (ex is null)
        {
            // Without an exception this still logs at Error level, with the caller's message as a
            // structured property, so the call is never silently dropped.
            _logger.ForContext("CallerName", callerName)
                .Error("Null exception passed to Logger.Error: {Message}", message ?? "No message");
            return;
        }

        // Get the structured exception format
        var structuredData = Helper.ExceptionFormatter.FormatStructured(ex, message);

        // Serialize the structured data to JSON using predefined static options
        var jsonMessage = JsonSerializer.Serialize(structuredData, LoggerSerializerOptions);

        // Log the serialized JSON as the "message"
        _logger.ForContext("CallerName", callerName)
            .Error(jsonMessage);
    }

    /// <summary>
    /// Logs a message at the Fatal level, including the caller's method name for context.
    /// </summary>
    /// <param name="message">The message to log.</param>
    /// <param name="callerName">
    /// The name of the method calling the log, automatically populated by the runtime.
    /// This parameter is omitted when determining the caller.
    /// </param>
    public void Fatal(string message, [CallerMemberName] string callerName = "")
    {
        _logger.ForContext("CallerName", callerName).Fatal(message);
    }
    
    /// <summary>
    /// Logs a message at the Fatal level, including the caller's method name for context
    /// and additional exception details such as stack trace, inner exceptions, exception type,
    /// class name, method name, operation, and line number.
    /// </summary>
    /// <param name="message">The message to log, providing an informational context for the fatal issue.</param>
    /// <param name="ex">The exception to log, which contains detailed exception information. Can be null.</param>
    /// <param name="callerName">
    /// The name of the method calling the log, automatically populated by the runtime. 
    /// This parameter is omitted when determining the caller.
    /// </param>
    public void Fatal(string message, Exception ex, [CallerMemberName] string callerName = "")
    {
        // Same null handling as Error, but at Fatal level.
        if (ex is null)
        {
            _logger.ForContext("CallerName", callerName)
                .Fatal("Null exception passed to Logger.Error: {Message}", message ?? "No message");
            return;
        }

        // Get the structured exception format
        var structuredData = Helper.ExceptionFormatter.FormatStructured(ex, message);

        // Serialize the structured data to JSON using predefined static options
        var jsonMessage = JsonSerializer.Serialize(structuredData, LoggerSerializerOptions);

        // Log the serialized JSON as the "message"
        _logger.ForContext("CallerName", callerName)
            .Fatal(jsonMessage);
    }
}
