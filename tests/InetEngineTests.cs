/*
 * Tests the engine through its IInetEngine interface: the shared instance from GetInstance, URL
 * checks, and blocking and background transfers. Sources are local temporary files, plus a
 * loopback HTTP server that demands a Basic login. Background transfers are checked through the
 * TransferCallback event, which reports a raw AcInetStatus code, while direct calls return
 * InetStatus. Each test that uses a server disposes it at the end, which stops its serving loop.
 */
namespace Autodesk.AutoCAD.AcInfoCenterConn.Tests
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading.Tasks;
    using Autodesk.InfoCenter;
    using Xunit;

    public class InetEngineTests
    {
        /// <summary>
        /// Writes text to a new temporary file and returns its file URI, giving a present source
        /// whose content can be compared after a transfer.
        /// </summary>
        private static Uri TempFile(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return new Uri(path);
        }

        private static Uri Missing()
        {
            // A new GUID name in the temporary folder gives a path that no file has, without
            // creating anything.
            return new Uri(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
        }

        // Starts a background transfer on a new engine and waits for its TransferCallback.
        private static InetEngine.TransferEventArgs Background(Func<InetEngine, InetStatus> start)
        {
            var engine = new InetEngine();
            var done = new TaskCompletionSource<InetEngine.TransferEventArgs>();
            // Subscribing before start runs means a callback raised at once still completes the
            // task.
            engine.TransferCallback += (sender, e) => done.TrySetResult(e);
            Assert.Equal(InetStatus.ACEDINET_SUCCESS, start(engine));
            // Waits at most 30 seconds, so a callback that never comes fails the test instead of
            // hanging it.
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(30)));
            return done.Task.Result;
        }

        [Fact]
        public void GetInstanceReturnsTheFirstEngineFromAnyEngine()
        {
            InetEngine first = new InetEngine().GetInstance();
            var later = new InetEngine();
            Assert.NotNull(first);
            // GetInstance called on any engine returns the same shared engine, not the engine it
            // is called on.
            Assert.Same(first, later.GetInstance());
            Assert.NotSame(later, later.GetInstance());
        }

        [Fact]
        public void IsValidUrlTellsPresentFromMissingFile()
        {
            IInetEngine engine = new InetEngine().GetInstance();
            Assert.Equal(InetStatus.ACEDINET_SUCCESS, engine.IsValidUrl(TempFile("x")));
            // IsValidUrl checks that the file exists, not just that the URL is well formed.
            Assert.Equal(InetStatus.ACEDINET_COULDNT_OPEN_URL, engine.IsValidUrl(Missing()));
        }

        [Fact]
        public void BlockingTransferWritesTheLocalFile()
        {
            IInetEngine engine = new InetEngine().GetInstance();
            Uri source = TempFile("content");
            Assert.Equal(InetStatus.ACEDINET_SUCCESS,
                         engine.TransferFile(source, out string localFilename, false));
            // The transfer makes a new local copy rather than handing back the source path.
            Assert.NotEqual(source.LocalPath, localFilename);
            Assert.Equal("content", File.ReadAllText(localFilename));
        }

        [Fact]
        public void BackgroundTransferRaisesTransferCallback()
        {
            Uri source = TempFile("content");
            InetEngine.TransferEventArgs done =
                Background(engine => engine.TransferFile(source, out _, true));
            // The event carries a numeric code, compared with AcInetStatus values rather than
            // InetStatus.
            Assert.Equal((int)AcInetStatus.ACEDINET_SUCCESS, done.Status);
            Assert.Equal(source, done.RemoteUrl);
            // LocalFilename in the event is a Uri, so LocalPath gives the file to read.
            Assert.Equal("content", File.ReadAllText(done.LocalFilename.LocalPath));

            Uri missing = Missing();
            InetEngine.TransferEventArgs failed =
                Background(engine => engine.TransferFile(missing, out _, true));
            Assert.Equal((int)AcInetStatus.ACEDINET_COULDNT_OPEN_URL, failed.Status);
            Assert.Equal(missing, failed.RemoteUrl);
            // A failed background transfer still reports the remote URL, but with a null local
            // file.
            Assert.Null(failed.LocalFilename);
        }

        [Fact]
        public void PasswordProtectedTransferNeedsTheRightPassword()
        {
            using (var server = new Server())
            {
                IInetEngine engine = new InetEngine().GetInstance();
                Uri secret = new Uri(server.Url + "secret");
                Assert.Equal(InetStatus.ACEDINET_SUCCESS,
                             engine.TransferFileEx(secret, out string localFilename, false,
                                                   "user", "right"));
                Assert.Equal("secret", File.ReadAllText(localFilename));
                // The server answers a wrong password with 401, and the engine reports it as
                // ACEDINET_COULDNT_OPEN_URL.
                Assert.Equal(InetStatus.ACEDINET_COULDNT_OPEN_URL,
                             engine.TransferFileEx(secret, out localFilename, false,
                                                   "user", "wrong"));
                // After a failed blocking transfer the out filename is an empty string, not null.
                Assert.Equal("", localFilename);

                InetEngine.TransferEventArgs done = Background(
                    e => e.TransferFileEx(secret, out _, true, "user", "right"));
                Assert.Equal((int)AcInetStatus.ACEDINET_SUCCESS, done.Status);
                Assert.Equal("secret", File.ReadAllText(done.LocalFilename.LocalPath));
            }
        }

        [Fact]
        public void StatusCodeCollapsesOtherServiceCodes()
        {
            using (var server = new Server())
            {
                IInetEngine engine = new InetEngine().GetInstance();
                // An ftp URL is rejected as invalid before any connection is tried.
                Assert.Equal(InetStatus.ACEDINET_INVALID_URL,
                             engine.TransferFile(new Uri("ftp://127.0.0.1/file"), out _, false));
                // The server's 500 answer comes back as ACEDINET_UNKNOW_ISSUE, the status for
                // service codes with no closer match.
                Assert.Equal(InetStatus.ACEDINET_UNKNOW_ISSUE,
                             engine.TransferFile(new Uri(server.Url + "error"), out _, false));
            }
        }

        // An HttpListener on 127.0.0.1: /error answers 500; anything else answers 401 with a
        // Basic challenge unless the request holds the login "user" and password "right".
        private sealed class Server : IDisposable
        {
            private readonly HttpListener mListener = new HttpListener();

            public readonly string Url;

            public Server()
            {
                // Port 0 lets the system pick a free port; the probe is stopped so the
                // HttpListener can take that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
                probe.Stop();
                // The prefix ends in a slash, so every path under it, such as /secret and /error,
                // reaches Serve.
                mListener.Prefixes.Add(Url);
                mListener.Start();
                Task.Run(Serve);
            }

            private async Task Serve()
            {
                // The exact Authorization value a client sends for login "user" and password
                // "right" under Basic authentication.
                string login = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user:right"));
                // Runs until Dispose closes the listener; GetContextAsync then throws and the
                // catch ends the loop.
                while (mListener.IsListening)
                {
                    try
                    {
                        HttpListenerContext context = await mListener.GetContextAsync();
                        HttpListenerResponse response = context.Response;
                        if (context.Request.Url.AbsolutePath == "/error")
                        {
                            response.StatusCode = 500;
                        }
                        else if (context.Request.Headers["Authorization"] != login)
                        {
                            response.StatusCode = 401;
                            // Without this Basic challenge, HttpClientHandler would not resend the
                            // request with its credentials.
                            response.AddHeader("WWW-Authenticate", "Basic realm=\"test\"");
                        }
                        else
                        {
                            response.OutputStream.Write(Encoding.ASCII.GetBytes("secret"));
                        }
                        // Close sends the response, including the 500 and 401 answers that have no
                        // body.
                        response.Close();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            }

            public void Dispose()
            {
                mListener.Close();
            }
        }
    }
}
