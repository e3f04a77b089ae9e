namespace Torritix.LANTERIX.Core.Interfaces
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Callers normally wait for completion first, then for the quiet period.
    /// </summary>
    public interface IOOBEMonitor
    {
        /// <summary>
        /// Method to get OOBE State
        /// </summary>
        bool IsOobeCompleted { get; }

        /// <summary>
        /// Registry configured OOBE Quiet Period in minutes
        /// </summary>
        int OobeQuietPeriod { get; }

        /// <summary>
        /// Method to wait for OOBE completion
        /// </summary>
        Task<bool> WaitForOobeCompletionAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Method to wait for the registry configured OOBE Quiet Period to end after OOBE completion
        /// </summary>
        Task<bool> WaitForOobeQuietPeriodAsync(CancellationToken cancellationToken);
    }
}
