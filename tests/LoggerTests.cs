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

            logger.Info("plain message", "CallerOne");
            logger.Error("ErrCode:TEST-100 failed", new InvalidOperationException("boom"), "CallerTwo");

            string file = Path.Combine(TestEnvironment.LogDirectory, $"Tests-{DateTime.Now:yyyyMMdd}.log");
            string text;
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }

            Assert.Contains($"[INF @ {typeof(LoggerTests).FullName} - CallerOne] plain message", text);
            Assert.Contains($"[ERR @ {typeof(LoggerTests).FullName} - CallerTwo] {{", text);
            Assert.Contains("ErrCode:TEST-100 failed", text);
            Assert.Contains("\"ExceptionType\": \"System.InvalidOperationException\"", text);
            Assert.Contains("boom", text);
        }
    }
}
