namespace Torritix.LANTERIX.Logger.Interface;

#region Namespace

using System;
using System.Runtime.CompilerServices;

#endregion

/// <summary>
/// Defines an interface for logging messages and exceptions at various severity levels.
/// </summary>
public interface ILog
{
    /// <summary>
    /// Logs a debug-level message, including the calling method's name for context.
    /// </summary>
    /// <param name="message">The message to log.</param>
    /// <param name="callerName">The name of the calling method, automatically populated by the runtime.</param>
    void Debug(string message, [CallerMemberName] string callerName = "");

    /// <summary>
    /// Logs an information-level message, including the calling method's name for context.
    /// </summary>
    /// <param name="message">The message to log.</param>
    /// <param name="callerName">The name of the calling method, automatically populated by the runtime.</param>
    void Info(string message, [CallerMemberName] string callerName = "");

    /// <summary>
    /// Logs a warning-level message, including the calling method's name for context.
    /// </summary>
    /// <param name="message">The message to log.</param>
    /// <param name="callerName">The name of the calling method, automatically populated by the runtime.</param>
    void Warning(string message, [CallerMemberName] string callerName = "");

    /// <summary>
    /// Logs an error-level message, including the calling method's name for context.
    /// </summary>
    /// <param name="message">The message to log.</param>
    /// <param name="callerName">The name of the calling method, automatically populated by the runtime.</param>
    void Error(string message, [CallerMemberName] string callerName = "");
    
    /// <summary>
    /// Logs an error-level message along with an exception, including additional details like the exception type,
    /// stack trace, inner exceptions, and the calling method's name.
    /// </summary>
    /// <param name="message">The message to log, providing context about the error.</param>
    /// <param name="ex">The exception to log, containing details about the error.</param>
    /// <param name="callerName">The name of the calling method, automatically populated by the runtime.</param>
    void Error(string message, Exception ex, [CallerMemberName] string callerName = "");

    /// <summary>
    /// Logs a fatal-level message, including the calling method's name for context.
    /// </summary>
    /// <param name="message">The message to log.</param>
    /// <param name="callerName">The name of the calling method, automatically populated by the runtime.</param>
    void Fatal(string message, [CallerMemberName] string callerName = "");
    
    /// <summary>
    /// Logs a fatal-level message along with an exception, including detailed exception information 
    /// and additional context such as the calling method's name.
    /// </summary>
    /// <param name="message">The message to log, providing context about the fatal error.</param>
    /// <param name="ex">The exception to log, containing detailed information about the error.</param>
    /// <param name="callerName">The name of the calling method, automatically populated by the runtime.</param>
    void Fatal(string message, Exception ex, [CallerMemberName] string callerName = "");
}
