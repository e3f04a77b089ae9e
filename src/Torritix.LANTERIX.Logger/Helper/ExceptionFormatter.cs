namespace Torritix.LANTERIX.Logger.Helper;

#region Namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.LANTERIX.Logger.Extensions;

#endregion

public static class ExceptionFormatter
{
    /// <summary>
    /// Formats an exception and its inner exceptions into a organized dictionary for logging.
    /// </summary>
    /// <param name="ex">The exception to format.</param>
    /// <param name="message">An optional message placed before the inner exception messages.</param>
    /// <returns>A dictionary describing the exception, ready for serialization.</returns>
    public static IDictionary<string, object> FormatStructured(Exception ex, string message = null)
    {
        // Frame 0 is the throw site. An exception that was never thrown has no frames, so frame is
        // null and the Unknown defaults below apply.
        var trace = new System.Diagnostics.StackTrace(ex, true);
        var frame = trace.GetFrame(0);
        var method = frame?.GetMethod();
        var declaringClass = method?.DeclaringType;

        // AllMessages puts the caller's message before each inner message, e.g. "Save failed" with
        // inner "Disk full" gives "Save failed | Disk full". A null message leaves a leading " |
        // ".
        return new Dictionary<string, object>
        {
            ["ExceptionType"] = ex.GetType()?.FullName ?? "UnknownType", // Protect from null
            ["Message"] = ex.Message,
            ["AllMessages"] = string.Join(" | ",
                new[] { message ?? string.Empty }.Concat(ex.GetInnerExceptionMessages())),
            ["Class"] = declaringClass?.FullName ?? "UnknownClass", // Protect from null
            ["Method"] = method?.Name ?? "UnknownMethod", // Protect from null
            ["Operation"] = $"{declaringClass?.FullName}.{method?.Name}()", // Protect from null
            ["LineNumber"] = frame?.GetFileLineNumber() ?? -1, // Default to -1 if null
            ["FileName"] = frame?.GetFileName() ?? "UnknownFileName", // Protect from null
            ["StackTrace"] = ex.StackTrace?.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries) ??
                             Array.Empty<string>(), // Default to empty array
            ["InnerExceptions"] = ex.GetInnerExceptions()
                .Select(inner => new Dictionary<string, object>
                {
                    ["Type"] = inner.GetType()?.FullName ?? "UnknownType", // Protect from null
                    ["Message"] = inner.Message,
                    ["StackTrace"] = inner.StackTrace?.Split(new[] { "\r\n", "\n" },
                                         StringSplitOptions.RemoveEmptyEntries) ??
                                     Array.Empty<string>() // Default to empty array
                })
                .ToList()
        };
    }
}
