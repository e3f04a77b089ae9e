/*
 * Checks that loggers from LogFactory, set up by TestEnvironment to write under its log directory,
 * append to one file per day named after the subsystem, here Tests. Each entry carries a level
 * tag, the logger's type and the caller name, and an error's exception is written as JSON.
 */
using System;
using System.IO;
using Torritix.LANTERIX.Logger.Helper;
using Xunit;

namespace Torritix.LANTERIX.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void LogFactory_WritesDailyFileOfSubsystem_WithCallerAndExceptionAsJson()
        {
            var logger = LogFactory.GetLogger(typeof(LoggerTests));
            // A unique token per run lets the assertions find this run's lines in a daily file
            // that earlier runs may share.
            string run = Guid.NewGuid().ToString("N");

            logger.Info("plain message " + run, "CallerOne");
            // Loggers of other types write to the same daily file without overwriting each other.
            LogFactory.GetLogger(typeof(CoreTests)).Warning("from another type " + run, "CallerThree");
            logger.Error("ErrCode:TEST-100 failed " + run, new InvalidOperationException("boom"), "CallerTwo");

            string file = Path.Combine(TestEnvironment.LogDirectory, $"Tests-{DateTime.Now:yyyyMMdd}.log");
            string text;
            // FileShare.ReadWrite lets the file be read while the logger may still hold it open
            // for writing.
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }

            Assert.Contains($"[INF @ {typeof(LoggerTests).FullName} - CallerOne] plain message {run}", text);
            Assert.Contains($"[WRN @ {typeof(CoreTests).FullName} - CallerThree] from another type {run}", text);
            // The doubled braces give one literal brace, so an error entry must open a JSON object
            // right after its tag.
            Assert.Contains($"[ERR @ {typeof(LoggerTests).FullName} - CallerTwo] {{", text);
            Assert.Contains("ErrCode:TEST-100 failed " + run, text);
            Assert.Contains("\"ExceptionType\": \"System.InvalidOperationException\"", text);
            Assert.Contains("boom", text);
        }
    }
}
