using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Torritix.LANTERIX.Core.FileTransfer.Interfaces
{
    /// <summary>
    /// Interface that identifies the transfer manager
    /// </summary>
    public interface ITransferManager : IDisposable
    {
        /// <summary>
        /// Method to get the list of File transfer operation
        /// </summary>
        /// <returns>Task < IReadOnlyList< ITransferOperation>></returns>
        Task<IReadOnlyList<ITransferOperation>> GetOperationListAsync();
    }
}
