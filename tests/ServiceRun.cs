/*
 * Starts the service through the start-service.sh script found four levels above the test
 * binaries. It gives tests the service's console output, the part of its daily log written since
 * the start, and a way to stop or kill it. The script writes a process id to a lock file in a
 * fresh folder, and Signal waits for that file and signals that id. Log reads from the byte offset
 * the log had when the run began, so lines from earlier runs on the same day are not seen.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace Torritix.LANTERIX.Tests
{
    /// <summary>
    /// The built service started as the README starts it (start-service.sh: mono-service with
    /// the stand-ins), with its log read from where this run began.
    /// </summary>
    internal sealed class ServiceRun : IDisposable
    {
        /// <summary>
        /// The key whose values the service tests set before a run, such as OobeQuietPeriod and
        /// LastRuntime.
        /// </summary>
        internal const string RegistryKey = @"SOFTWARE\Torritix\DCSD\Service";

        /// <summary>
        /// One bound for every wait here: log polling, waiting for the lock file, and waiting for
        /// the script to exit.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);

        private readonly Process _script;
        private readonly StringBuilder _output = new StringBuilder();
        private readonly string _lockFile = Path.Combine(TestEnvironment.NewFolder(), "service.lock");
        private readonly string _logFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Torritix", "DCSD", "Service", "Logs", $"DCSDService-{DateTime.Now:yyyyMMdd}.log");
        private readonly long _logStart;

        public ServiceRun(string wmiDataFile = null)
        {
            // Recording the size first lets Log skip whatever the file already held; the offset is
            // zero when no file exists yet.
            _logStart = File.Exists(_logFile) ? new FileInfo(_logFile).Length : 0;
            string script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "start-service.sh"));
            var startInfo = new ProcessStartInfo("bash", $"\"{script}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            startInfo.EnvironmentVariables["SERVICE_LOCK_FILE"] = _lockFile;
            startInfo.EnvironmentVariables.Remove("DISPLAY");
            // Without an argument, the child inherits WMI_DATA_FILE as TestEnvironment set it for
            // this process.
            if (wmiDataFile != null)
            {
                startInfo.EnvironmentVariables["WMI_DATA_FILE"] = wmiDataFile;
            }

            _script = Process.Start(startInfo);
            // The handlers are attached before the asynchronous reads begin, so no line is missed.
            _script.OutputDataReceived += Collect;
            _script.ErrorDataReceived += Collect;
            _script.BeginOutputReadLine();
            _script.BeginErrorReadLine();
        }

        private void Collect(object sender, DataReceivedEventArgs e)
        {
            lock (_output)
            {
                // The lock is needed because output and error lines arrive on separate threads; a
                // null Data at stream end adds an empty line.
                _output.AppendLine(e.Data);
            }
        }

        /// <summary>
        /// What the service's process printed.
        /// </summary>
        public string Output
        {
            get
            {
                lock (_output)
                {
                    return _output.ToString();
                }
            }
        }

        /// <summary>
        /// This run's log, once it holds the text or the time is up.
        /// </summary>
        public string WaitForLog(string text)
        {
            var watch = Stopwatch.StartNew();
            string log;
            // Polls every 200 ms; on timeout it returns the log as it stands, so the caller's
            // Contains assertion reports the failure.
            while (!(log = Log()).Contains(text) && watch.Elapsed < Timeout)
            {
                Thread.Sleep(200);
            }

            return log;
        }

        /// <summary>
        /// Sends SIGTERM to the service, as a stop request, and waits for its process to end.
        /// </summary>
        public bool Stop()
        {
            Signal("TERM");
            // True only if the script exits within the timeout.
            return _script.WaitForExit((int)Timeout.TotalMilliseconds);
        }

        public void Dispose()
        {
            // A service still running, for example after a failed assertion, is killed so it does
            // not outlive the test.
            if (!_script.HasExited)
            {
                Signal("KILL");
                _script.WaitForExit((int)Timeout.TotalMilliseconds);
            }

            _script.Dispose();
        }

        private void Signal(string signal)
        {
            var watch = Stopwatch.StartNew();
            // If the lock file never appears, the wait ends at the timeout and reading the file
            // below throws.
            while (!File.Exists(_lockFile) && watch.Elapsed < Timeout)
            {
                Thread.Sleep(200);
            }

            using (var kill = Process.Start("kill", $"-{signal} {File.ReadAllText(_lockFile).Trim()}"))
            {
                kill.WaitForExit();
            }
        }

        private string Log()
        {
            if (!File.Exists(_logFile))
            {
                return string.Empty;
            }

            using (var stream = new FileStream(_logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                // Seeking before the reader's first read makes ReadToEnd start at the recorded
                // offset.
                stream.Seek(_logStart, SeekOrigin.Begin);
                return reader.ReadToEnd();
            }
        }
    }
}
