namespace Autodesk.AutoCAD.AcInfoCenterConn
{
    using System;
	using Autodesk.AutoCAD.ApplicationServices;
	using Autodesk;
	using Autodesk.AutoCAD.Internal;
	using Autodesk.AutoCAD.DatabaseServices;
	using Autodesk.AutoCAD.Runtime;
	using Autodesk.AutoCAD.Geometry;
    /** @namespace Autodesk.AutoCAD.AcInfoCenterConn
      This namespace defines the types used to connect InfoCenter to the
      internet transfer engine.
    */
    //! \addtogroup AcInfoCenterConnAPI .NET AcInfoCenterConn API
    //! \{

    /// <summary>
    /// An IInetEngine implementation which defers several file transfer tasks
    /// to the AcInet transfer engine
    /// </summary>
    public class InetEngine: Autodesk.InfoCenter.IInetEngine,IDisposable,IAcInetCallback
    {
        /// <summary>
        /// A class used to retport events back to our calling code.
        /// </summary>
        public class TransferEventArgs : EventArgs
        {
            private Uri mLocalFilename;
            private Uri mRemoteFilename;
            private int mStatus;


            public TransferEventArgs(String bstrURL, String bstrLocalPath,
                                     short nStatus)
            {
                if (bstrURL != null)
                {
                    mRemoteFilename = new Uri(bstrURL);
                }
                if (bstrLocalPath != null)
                {
                    mLocalFilename = new Uri(bstrLocalPath);
                }
                // The raw service code is kept as it is, without StatusCode mapping, so
                // subscribers compare it against AcInetStatus values rather than
                // InfoCenter.InetStatus.
                mStatus = nStatus;

            }
            public Uri LocalFilename { get { return mLocalFilename; } }

            public Uri RemoteUrl { get { return mRemoteFilename; } }

            public int Status { get { return mStatus; } }
        }


        /// <summary>
        /// Transfer flag handed to the service for every download made by this engine.
        /// </summary>
        private const int ACED_DOWNLOADFLAG = 10;

        static InetEngine mInstance;

        AcInetTransferClass mInetTransfer;

        /// <summary>
        /// The COM transfer object is created lazily on first use, so constructing an engine does
        /// no interop work until a transfer or URL check is requested.
        /// </summary>
        private AcInetTransferClass InetTransferProxy
        {
            get
            {
                if (mInetTransfer == null)
                    mInetTransfer = new AcInetTransferClass();
                return mInetTransfer;
            }
        }
        /// <summary>
        /// Create an instance of a 3rd party InetEngine for use 
        /// by AcInfoCenter
        /// </summary>
        public InetEngine()
        {
            // Only the first constructed engine becomes the shared instance; later instances are
            // still usable but GetInstance keeps returning the first one.
            if (mInstance != null)
                return;
            mInstance = this;
        }

        /// <summary>
        /// AcInfoCenter calls this to get an instance of the engine
        /// </summary>
        /// <returns>our singleton for this class</returns>
        public InetEngine GetInstance()
        {
            return mInstance;
        }


        /// <summary>
        /// Collapses the transfer service's codes into the four or five panel statuses; several
        /// service codes share one panel value, so callers cannot tell a cached file from a fresh
        /// download, or access denied from a wrong password. Any code not listed here, including
        /// ACEDINET_DISK_FULL and ACEDINET_CONNECTION_ABORTED, becomes ACEDINET_UNKNOW_ISSUE.
        /// </summary>
        InfoCenter.InetStatus StatusCode(int errorCode)
        {
            // The cast never fails: an integer outside 1000..1029 still converts and falls through
            // to the default branch.
            switch ((AcInetStatus)errorCode)
            {
                case AcInetStatus.ACEDINET_SUCCESS:
                // A file served from the cache counts as success, so callers see the same status
                // whether or not a download took place.
                case AcInetStatus.ACEDINET_FILE_IN_CACHE:
                    return InfoCenter.InetStatus.ACEDINET_SUCCESS;
                case AcInetStatus.ACEDINET_INVALID_URL:
                case AcInetStatus.ACEDINET_HTTPS_INAVLID_URL:
                case AcInetStatus.ACEDINET_HTTP_INVALID_URL:
                    return InfoCenter.InetStatus.ACEDINET_INVALID_URL;
                case AcInetStatus.ACEDINET_TIMEOUT:
                    return InfoCenter.InetStatus.ACEDINET_TIMEOUT;
                case AcInetStatus.ACEDINET_COULDNT_OPEN_URL:
                case AcInetStatus.ACEDINET_ACCESS_DENIED:
                case AcInetStatus.ACEDINET_INCORRECT_PASSWORD:
                    return InfoCenter.InetStatus.ACEDINET_COULDNT_OPEN_URL;
                default:
                    return InfoCenter.InetStatus.ACEDINET_UNKNOW_ISSUE;
            }
        }


        /// <summary>
        /// Dispose is only reachable through the interface; because the virtual overload does
        /// nothing, the COM transfer object is not released here.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
        }
 
        /// <summary>
        /// Give derived types a way to cleanup any unmanaged memory.
        /// Not currently used.
        /// </summary>
        /// <param name="disposing">
        /// true when called from IDisposable.Dispose
        /// </param>
        public virtual void Dispose(Boolean disposing)
        {
        }

        /// <summary>
        /// Determine if a URL is valid 
        /// </summary>
        /// <param name="sourceUrl">
        /// A web url or the complete path to a local file as a standard URL
        /// </param>
        /// <returns>
        /// ACEDINET_SUCCESS
        /// ACEDINET_INVALID_URL
        /// ACEDINET_TIMEOUT    
        /// </returns>
        public InfoCenter.InetStatus IsValidUrl(Uri sourceUrl)
        {
            int err;
            string localpath = "";

            // The URL is checked by asking for a transfer with flag 1 rather than the download
            // flag, and the path it writes back is discarded.
            InetTransferProxy.TransferFile(sourceUrl.ToString(),
                                           1, ref localpath,
                                           out err, null);
            return StatusCode(err);
        }

        /// <summary>
        /// Transfer a source file(indicated by a URL) to a local temporary
        /// file. The method is designed to support security features.
        /// </summary>
        /// <param name="sourceUrl">Can be a web url or the complete path to a
        /// local file as a standard URL</param> 
        /// <param name="localFilename">
        /// A string pointer - the full path of the destination file
        /// </param>
        /// <param name="isASync">
        /// execute transfer asynchronously or not. If it's Asynchronous,
        /// user need call "TransferDone" if transfer is done.
        /// </param>
        ///  <param name="login">
        /// access username for accessing a password
        /// protected internet resource
        /// </param>
        ///  <param name="password">
        /// password to access the password protected internet resource
        /// </param>
        /// <returns>
        /// ACEDINET_SUCCESS ( success / file is in cache )
        /// ACEDINET_INVALID_URL ( source URL is invalid )
        /// ACEDINET_TIMEOUT
        /// ACEDINET_COULDNT_OPEN_URL ( failed in opening URL, access denied
        ///                             or incorrect password )
        /// ACEDINET_UNKNOW_ISSUE ( any other failure )
        /// </returns>
        public InfoCenter.InetStatus TransferFileEx(
            Uri sourceUrl, out string localFilename, bool isASync,
            string login, string password)

        {
            localFilename = "";
            int err;

            // In the asynchronous case localFilename stays empty on return; the real local path
            // only arrives later through TransferDone and the TransferCallback event.
            if (isASync)
            {
                // Non-blocking, operation continues after return                 
                InetTransferProxy.TransferFileAsync(sourceUrl.ToString(),
                                                    ACED_DOWNLOADFLAG,
                                                    login, password,
                                                    this, out err, null);
            }
            else
            {
                // blocking call
                InetTransferProxy.TransferFileEx(sourceUrl.ToString(),
                                               ACED_DOWNLOADFLAG,
                                               ref localFilename,
                                               out err,
                                               login, password, null);
            }
            // When the transfer runs in the background, err reports only whether the request was
            // accepted; the outcome of the transfer itself comes through TransferDone.
            return StatusCode(err);



        }

        /// <summary>
        /// Transfer a source file(indicated by a URL) to a local temporary file
        /// </summary>
        /// <param name="sourceUrl">
        /// Can be a web url or the complete path to a local file as a standard
        /// URL
        /// </param> 
        /// <param name="localFilename">
        /// A string pointer - the full path of the destination file.
        /// </param>
        /// <param name="isASync">
        /// execute transfer asynchronously or not. If it's Asynchronous,
        /// user need call "TransferDone" if transfer is done.
        /// </param>
        /// <returns>
        /// ACEDINET_SUCCESS ( success / file is in cache )
        /// ACEDINET_INVALID_URL ( source URL is invalid )
        /// ACEDINET_TIMEOUT
        /// ACEDINET_COULDNT_OPEN_URL ( failed in opening URL, access denied
        ///                             or incorrect password )
        /// ACEDINET_UNKNOW_ISSUE ( any other failure )
        /// </returns>

        public InfoCenter.InetStatus TransferFile(
            Uri sourceUrl, out string localFilename, bool isASync)

        {
            localFilename = "";
            int err;
            if (isASync)
            {
                // Non-blocking, operation continues after return   
                InetTransferProxy.TransferFileAsync(sourceUrl.ToString(),
                                                    ACED_DOWNLOADFLAG,
                                                    null, null,
                                                    this, out err, null);
            }
            else
            {
                InetTransferProxy.TransferFile(sourceUrl.ToString(),
                                               ACED_DOWNLOADFLAG,
                                               ref localFilename,
                                               out err, null);
            }
            return StatusCode(err);
        }
        /// <summary>
        /// Sets the parent window. Ignored by this engine.
        /// </summary>
        public void SetParent(ref int pParent)
        {
            
        }

        /// <summary>
        /// Event called when our thread pool completes a transfer.
        /// </summary>
        /// <param name="bstrURL">The URL the file was transfered from</param>
        /// <param name="bstrLocalPath">
        /// The path the file was transfered to
        /// </param>
        /// <param name="nStatus">a member of AcInfoCenterConn::AcInetStatus
        /// </param>
        public void TransferDone(string bstrURL, string bstrLocalPath,
                                 short nStatus)
        {

            // Null URL or path arguments leave the matching Uri property null, while a non-null
            // string that is not a valid absolute URI makes the Uri constructor throw here, before
            // any subscriber is called.
            TransferEventArgs evt = new TransferEventArgs(bstrURL, bstrLocalPath,
                                                          nStatus);
            // Copying the delegate to a local first means a subscriber removed on another thread
            // between the null check and the call cannot cause a null reference.
            EventHandler<TransferEventArgs> handler = TransferCallback;
            if (handler != null)
                handler(this, evt);
        }

        /// <summary>
        /// Raised on the thread that makes the TransferDone call, with no marshalling to any other
        /// thread.
        /// </summary>
        public event EventHandler<TransferEventArgs> TransferCallback;
    }
    /// <summary>
    /// Errors supported in Transfer callback.
    /// </summary>
    public enum AcInetStatus
    {
        /// <summary>
        /// The numeric values must match the codes the transfer service returns, since StatusCode
        /// converts raw integers straight to this enum.
        /// </summary>
        ACEDINET_SUCCESS = 1000,
        ACEDINET_INVALID_URL = 1001,
        ACEDINET_SERVICE_NOT_IMPLEMENTED = 1002,
        ACEDINET_COULD_NOT_OPEN_SESSION = 1003,
        ACEDINET_UPLOAD_FAILED = 1004,
        ACEDINET_DOWNLOAD_FAILED = 1005,
        ACEDINET_FAILED_CREATING_TEMP_FILE = 1006,
        ACEDINET_FAILED_PLACE_REQUEST = 1007,
        ACEDINET_CONNECTION_FAILED = 1008,
        ACEDINET_COULDNT_OPEN_URL = 1009,
        ACEDINET_COULDNT_OPEN_CONNECTION = 1010,
        ACEDINET_FAILED_OPENING_LOCALFILE = 1011,
        ACEDINET_FAILED_CREATING_REMOTEFILE = 1012,
        ACEDINET_UPLOAD_CANCELED = 1013,
        ACEDINET_FAILED_ACCESS_LOCALFILE = 1014,
        ACEDINET_UNKNOWN_ACTION = 1015,
        ACEDINET_FILE_IN_CACHE = 1016,
        ACEDINET_COULD_NOT_OPEN_HTTPS_SESSION = 1017,
        ACEDINET_HTTPS_INAVLID_URL = 1018,
        ACEDINET_ACCESS_DENIED = 1019,
        ACEDINET_INCORRECT_PASSWORD = 1020,
        ACEDINET_INITIALIZED = 1021,
        ACEDINET_INVALID_SERVER_NAME = 1022,
        ACEDINET_EXTENDED_ERROR = 1023,
        ACEDINET_TIMEOUT = 1024,
        ACEDINET_HTTP_UPLOAD_NOT_ALLOWED = 1025,
        ACEDINET_HTTP_INVALID_URL = 1026,
        ACEDINET_DISK_FULL = 1027,
        ACEDINET_CONNECTION_ABORTED = 1028,
        /// <summary>
        /// Marks the end of the range and is not a status of its own.
        /// </summary>
        ACED_INET_LAST_MSG = 1029
    }; 

    //! \}
}
