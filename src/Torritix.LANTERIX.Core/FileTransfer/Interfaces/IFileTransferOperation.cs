using System;
using System.Net;

namespace Torritix.LANTERIX.Core.FileTransfer.Interfaces
{
    /// <summary>
    /// Interface that identifies the file transfer operation
    /// </summary>
    public interface IFileTransferOperation : ITransferOperation
    {
        /// <summary>
        /// Method to get the URL of the remote file
        /// </summary>        
        Uri RemoteUri { get; }

        /// <summary>
        /// Method to get the name and path of the local file
        /// </summary>        
        string LocalPathName { get; }

        /// <summary>
        /// Method to get the total bytes to transfer
        /// </summary>        
        long TotalBytesToTransfer { get; }

        /// <summary>
        /// Method to get number of bytes transferred
        /// </summary>        
        long BytesTransferred { get; }        

        /// <summary>
        /// Method to Set/Get the Network Credentials, if required to access the remote server.
        /// </summary>        
        NetworkCredential ServerCredential { get; set; }

        /// <summary>
        /// Method to Set/Get the Proxy Identity and Credentials, if required to access through a HTTP proxy.
        /// </summary>        
        WebProxy Proxy { get; set; }
    }
}
