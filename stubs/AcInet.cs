// Stand-in for the host program's AcInet transfer service, a COM server that is not available
// here: a small working replacement that copies file:// and http(s):// resources to new local
// temporary files and answers with the service's raw codes.
namespace Autodesk.AutoCAD.Internal
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;

    /// <summary>
    /// Told by the service when a background transfer ends.
    /// </summary>
    public interface IAcInetCallback
    {
        void TransferDone(string bstrURL, string bstrLocalPath, short nStatus);
    }

    /// <summary>
    /// The transfer service. The flag is ignored: every flag asks for a transfer.
    /// </summary>
    public class AcInetTransferClass
    {
        // The service's raw codes.
        private const int SUCCESS = 1000, INVALID_URL = 1001, DOWNLOAD_FAILED = 1005,
                          COULDNT_OPEN_URL = 1009, ACCESS_DENIED = 1019,
                          INCORRECT_PASSWORD = 1020, TIMEOUT = 1024;

        public void TransferFile(string url, short flag, ref string localPath, out int err,
                                 object reserved)
        {
            TransferFileEx(url, flag, ref localPath, out err, null, null, reserved);
        }

        public void TransferFileEx(string url, short flag, ref string localPath, out int err,
                                   string login, string password, object reserved)
        {
            err = Check(url, out Uri uri);
            if (err != SUCCESS)
                return;
            err = Transfer(uri, login, password, out string path);
            if (err == SUCCESS)
                localPath = path;
        }

        /// <summary>
        /// Answers at once whether the request is taken, then transfers on a background thread
        /// and tells the callback, with a null path when the transfer failed.
        /// </summary>
        public void TransferFileAsync(string url, short flag, string login, string password,
                                      IAcInetCallback callback, out int err, object reserved)
        {
            err = Check(url, out Uri uri);
            if (err != SUCCESS)
                return;
            Task.Run(() =>
            {
                int status = Transfer(uri, login, password, out string path);
                callback.TransferDone(url, path, (short)status);
            });
        }

        private static int Check(string url, out Uri uri)
        {
            bool usable = Uri.TryCreate(url, UriKind.Absolute, out uri) &&
                          (uri.IsFile || uri.Scheme == Uri.UriSchemeHttp ||
                           uri.Scheme == Uri.UriSchemeHttps);
            return usable ? SUCCESS : INVALID_URL;
        }

        private static int Transfer(Uri uri, string login, string password, out string path)
        {
            path = null;
            try
            {
                if (uri.IsFile)
                {
                    if (!File.Exists(uri.LocalPath))
                        return COULDNT_OPEN_URL;
                    string copy = Path.GetTempFileName();
                    File.Copy(uri.LocalPath, copy, true);
                    path = copy;
                    return SUCCESS;
                }
                var handler = new HttpClientHandler();
                if (login != null)
                    handler.Credentials = new NetworkCredential(login, password);
                using (var client = new HttpClient(handler))
                using (var response = client.Send(new HttpRequestMessage(HttpMethod.Get, uri)))
                {
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            return INCORRECT_PASSWORD;
                        case HttpStatusCode.Forbidden:
                            return ACCESS_DENIED;
                        case HttpStatusCode.NotFound:
                            return COULDNT_OPEN_URL;
                    }
                    if (!response.IsSuccessStatusCode)
                        return DOWNLOAD_FAILED;
                    string download = Path.GetTempFileName();
                    using (var file = File.Create(download))
                        response.Content.ReadAsStream().CopyTo(file);
                    path = download;
                    return SUCCESS;
                }
            }
            catch (OperationCanceledException)
            {
                return TIMEOUT;
            }
            catch (HttpRequestException)
            {
                return COULDNT_OPEN_URL;
            }
            catch (Exception)
            {
                return DOWNLOAD_FAILED;
            }
        }
    }
}
