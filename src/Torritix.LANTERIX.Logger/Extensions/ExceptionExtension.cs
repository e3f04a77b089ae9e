namespace Torritix.LANTERIX.Logger.Extensions;

#region Namespaces

using System;
using System.Collections.Generic;

#endregion

internal static class ExceptionExtension
{
    /// <summary>
    /// An equality comparer specifically optimized for exception reference comparison,
    /// enabling HashSet to perform reference-based hashing.
    /// </summary>
    private sealed class ExceptionReferenceComparer : IEqualityComparer<Exception>
    {
        /// <summary>
        /// The comparer is stateless, so one shared instance serves all iterators.
        /// </summary>
        public static readonly ExceptionReferenceComparer Instance = new ExceptionReferenceComparer();

        public bool Equals(Exception x, Exception y) => ReferenceEquals(x, y);

        /// <summary>
        /// RuntimeHelpers.GetHashCode ignores any overridden GetHashCode on custom exception types,
        /// which matches the ReferenceEquals used in Equals.
        /// </summary>
        public int GetHashCode(Exception obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
    }

    /// <summary>
    /// Iterates through an exception's inner exceptions and returns them as an enumerable.
    /// </summary>
    /// <param name="ex">The root exception to process.</param>
    /// <returns>An enumerable of inner exceptions.</returns>
    public static IEnumerable<Exception> GetInnerExceptions(this Exception ex)
    {
        // The check sits outside the iterator so a null argument throws at the call rather than on
        // first enumeration.
        if (ex == null)
            throw new ArgumentNullException(nameof(ex));

        return GetInnerExceptionsIterator(ex);
    }

    /// <summary>
    /// Extracts and returns all inner exception messages from the specified exception in sequence.
    /// </summary>
    /// <param name="ex">The exception whose inner exception messages are to be extracted. Cannot be null.</param>
    /// <returns>An enumerable collection of strings containing the messages of all inner exceptions in the order they occur.</returns>
    /// <exception cref="ArgumentNullException">Thrown if <paramref name="ex"/> is null.</exception>
    public static IEnumerable<string> GetInnerExceptionMessages(this Exception ex)
    {
        // The check is eager for the same reason as GetInnerExceptions.
        if (ex == null)
            throw new ArgumentNullException(nameof(ex));

        return GetInnerExceptionMessagesIterator(ex);
    }

    /// <summary>
    /// Iterates through and returns all inner exceptions of the specified exception.
    /// </summary>
    /// <param name="ex">The exception whose inner exceptions are to be iterated.</param>
    /// <returns>An enumerable collection of inner exceptions of the specified exception.</returns>
    private static IEnumerable<Exception> GetInnerExceptionsIterator(this Exception ex)
    {
        // The set stops at the first exception seen twice, so a chain whose InnerException loops
        // back ends instead of yielding forever. The root is not added, so a loop back to the root
        // yields the root once.
        var visited =
            new HashSet<Exception>(ExceptionReferenceComparer
                .Instance); // Uses reference equality for better performance
        var innerException = ex.InnerException;

        while (innerException != null)
        {
            if (!visited.Add(innerException))
                yield break; // Break if an exception is already visited to prevent infinite loops

            yield return innerException;
            innerException = innerException.InnerException;
        }
    }

    /// <summary>
    /// Iterates through and returns the messages of all inner exceptions for a given exception.
    /// </summary>
    /// <param name="ex">The exception whose inner exceptions' messages are to be extracted.</param>
    /// <returns>An enumerable collection of strings containing the messages of the inner exceptions.</returns>
    private static IEnumerable<string> GetInnerExceptionMessagesIterator(this Exception ex)
    {
        // This mirrors GetInnerExceptionsIterator, so the messages line up one-to-one with the
        // InnerExceptions list in the formatted output.
        var visited =
            new HashSet<Exception>(ExceptionReferenceComparer
                .Instance); // Uses reference equality for better performance
        var innerException = ex.InnerException;

        while (innerException != null)
        {
            if (!visited.Add(innerException))
                yield break;

            yield return innerException.Message;
            innerException = innerException.InnerException;
        }
    }
}
