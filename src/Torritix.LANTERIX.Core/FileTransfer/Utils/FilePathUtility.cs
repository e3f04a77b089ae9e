using System;
using System.IO;

namespace Torritix.LANTERIX.Core.FileTransfer.Utils
{
    /// <summary>
    /// Checks file paths before files are read or run.
    /// </summary>
    public static class FilePathUtility
    {
        /// <summary>
        /// The outcome of a path check.
        /// </summary>
        public enum PathValidationResult
        {
            OK,
            EmptyPath,
            InvalidPath,
            RelativePath,
            NetworkPath,
            ReparsePoint,
        }

        /// <summary>
        /// Checks a file path and gives its full form.
        /// </summary>
        /// <param name="filePath">The path to check.</param>
        /// <param name="fullPath">The full path, or null when the path is blank or invalid.</param>
        /// <param name="allowRelativePath">Whether a relative path is accepted, resolved against baseDirectory.</param>
        /// <param name="baseDirectory">The folder relative paths start from; the current folder when null.</param>
        /// <param name="rejectNetworkPath">Whether network (UNC) paths fail.</param>
        /// <param name="rejectReparsePoint">Whether a file that is a reparse point or symbolic link fails.</param>
        public static PathValidationResult ValidateFilePath(
            string filePath,
            out string fullPath,
            bool allowRelativePath,
            string baseDirectory,
            bool rejectNetworkPath,
            bool rejectReparsePoint)
        {
            fullPath = null;
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return PathValidationResult.EmptyPath;
            }

            if (rejectNetworkPath && (filePath.StartsWith(@"\\") || filePath.StartsWith("//")))
            {
                return PathValidationResult.NetworkPath;
            }

            try
            {
                if (!Path.IsPathRooted(filePath))
                {
                    if (!allowRelativePath)
                    {
                        return PathValidationResult.RelativePath;
                    }

                    filePath = Path.Combine(baseDirectory ?? Environment.CurrentDirectory, filePath);
                }

                fullPath = Path.GetFullPath(filePath);
                if (rejectReparsePoint && File.Exists(fullPath) && (File.GetAttributes(fullPath) & FileAttributes.ReparsePoint) != 0)
                {
                    return PathValidationResult.ReparsePoint;
                }
            }
            catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException)
            {
                fullPath = null;
                return PathValidationResult.InvalidPath;
            }

            return PathValidationResult.OK;
        }
    }
}
