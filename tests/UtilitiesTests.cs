/*
 * Exercises the app's utility library in-process: the observable list's change events, the
 * isolated storage helpers, the escape correction, the download manager against a loopback HTTP
 * server, and the named timers. Download turns the download manager's static finished and failed
 * events into one result for a request name it made up, and unsubscribes both handlers afterwards.
 * Server runs on a background task, answering one connection at a time, until Dispose stops its
 * listener.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PelroVik.Mango.Collections;
using PelroVik.Mango.Utilities.Diagnostics;
using PelroVik.Mango.Utilities.Net;
using Xunit;
using HttpUtility = PelroVik.Mango.Utilities.Net.HttpUtility;
using Storage = PelroVik.Mango.Utilities.IO.IsolatedStorage;

namespace PelroVik.Mango.Tests
{
    /// <summary>
    /// The utilities library, used directly as the app uses it.
    /// </summary>
    public class UtilitiesTests
    {
        [Fact]
        public void ObservableListRaisesOneResetPerChangeAndNoneWhileItsEventsAreOff()
        {
            ObservableList<string> list = new ObservableList<string>();
            List<NotifyCollectionChangedAction> raised = new List<NotifyCollectionChangedAction>();
            list.CollectionChanged += (sender, e) => raised.Add(e.Action);

            list.Add("Paris");
            list.Insert(0, "Rome");
            list[1] = "Berlin";
            list.Sort();
            Assert.Equal(new string[] { "Berlin", "Rome" }, list.ToArray());
            list.Remove("Oslo");
            list.Remove("Rome");
            list.RemoveAt(0);
            // Seven changing calls are made but six events are expected, so one of them raises
            // none; every event is a Reset rather than an Add or Remove.
            Assert.Equal(6, raised.Count);
            Assert.All(raised, action => Assert.Equal(NotifyCollectionChangedAction.Reset, action));

            // With events off, the Add and Clear below change the list while the count stays at
            // six.
            list.ChangedEventEnabled = false;
            list.Add("Paris");
            list.Clear();
            Assert.Equal(6, raised.Count);

            // A list seeded from an array must sort too; the equality compares the enumerated
            // order.
            ObservableList<string> array = new ObservableList<string>(new string[] { "Rome", "Paris", "Berlin" });
            array.Sort();
            Assert.Equal(new string[] { "Berlin", "Paris", "Rome" }, array);
        }

        [Fact]
        public void IsolatedStorageSavesReadsAndDeletesFilesAndFolders()
        {
            Storage.SaveFile("Parts/paris.html", "<p>Paris, the capital of France</p>");
            // Saving to the same path replaces the content, as the read of "<p>Paris</p>" shows.
            Storage.SaveFile("Parts/paris.html", "<p>Paris</p>");
            Storage.SaveFile("Parts/rome.html", "<p>Rome</p>");
            Assert.Equal("<p>Paris</p>", Storage.GetFile("Parts/paris.html"));

            Storage.DeleteFile("Parts/rome.html");
            // A deleted file reads as an empty string rather than throwing.
            Assert.Equal(string.Empty, Storage.GetFile("Parts/rome.html"));
            Assert.Equal("<p>Paris</p>", Storage.GetFile("Parts/paris.html"));

            // The folder is emptied first, then removed; the raw store is then asked directly
            // whether it still exists.
            Storage.DeleteAllFiles("/Parts");
            Storage.DeleteDirectory("Parts");
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                Assert.False(store.DirectoryExists("Parts"));
            }
        }

        [Fact]
        public void CorrectEncodingTurnsUnicodeEscapesIntoTheirCharacters()
        {
            Assert.Equal("[\"z\u00fc\",[\"Z\u00fcrich\",\"Z\u00fcrichsee\",\"\u6771\u4eac\"]]", HttpUtility.CorrectEncoding("[\"z\\u00fc\",[\"Z\\u00FCrich\",\"Z\\u00fcrichsee\",\"\\u6771\\u4eac\"]]"));
            Assert.Equal("[\"C:\\\\users\\\\Z\u00fcrich\",\"\\u00f\"]", HttpUtility.CorrectEncoding("[\"C:\\\\users\\\\Z\\u00fcrich\",\"\\u00f\"]"));
        }

        [Fact]
        public void DownloadReadsPlainAndCompressedRepliesAndFallsBackToPlain()
        {
            using (Server server = new Server())
            {
                // The server compresses only when /gzip is asked with gzip in Accept-Encoding, so
                // all four lines must give the same text, and Compressed on /plain checks the
                // reading of an uncompressed body.
                Assert.Equal("finished plain reply", Download(server.Url("plain"), ResponseEncoding.Normal));
                Assert.Equal("finished gzip reply", Download(server.Url("gzip"), ResponseEncoding.Normal));
                Assert.Equal("finished gzip reply", Download(server.Url("gzip"), ResponseEncoding.Compressed));
                Assert.Equal("finished plain reply", Download(server.Url("plain"), ResponseEncoding.Compressed));
            }
        }

        [Fact]
        public void DownloadReportsAFailedRequest()
        {
            using (Server server = new Server())
            {
                // The server gives 404 to any path other than /plain and /gzip.
                Assert.Equal("failed The remote server returned an error: (404) Not Found.", Download(server.Url("missing"), ResponseEncoding.Normal));
            }
        }

        [Fact]
        public void PerformanceCounterTimesANamedSpanAndPrintsIt()
        {
            PerformanceCounter.Start("load");
            DateTime started = DateTime.Now;
            // Spins until the clock moves on, so the span cannot be zero on a coarse clock.
            SpinWait.SpinUntil(() => DateTime.Now > started);
            Assert.True(PerformanceCounter.Stop("load") > TimeSpan.Zero);
            // Stopping a name that was already stopped returns TimeSpan.Zero.
            Assert.Equal(TimeSpan.Zero, PerformanceCounter.Stop("load"));

            StringWriter printed = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(printed);
            // The listener is removed in finally so later trace output doesn't go into this
            // writer.
            Trace.Listeners.Add(listener);
            try
            {
                PerformanceCounter.Start("print");
                PerformanceCounter.StopAndPrint("print");
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            // Exactly one line is expected: the name, a colon, the milliseconds and "ms".
            Assert.Matches(@"^print: [\d.]+ ms\r?\n$", printed.ToString());
        }

        /// <summary>
        /// "finished DATA" or "failed MESSAGE", from the static events, for this request only.
        /// </summary>
        private static string Download(Uri url, ResponseEncoding encoding)
        {
            // A fresh GUID name lets the handlers ignore events that other downloads raise on the
            // same static events.
            string requestName = Guid.NewGuid().ToString();
            // TrySetResult keeps the first answer, and a later event with the same name doesn't
            // throw.
            TaskCompletionSource<string> answer = new TaskCompletionSource<string>();
            DownloadManager.DownloadFinishedDelegate finished = (data, uri, name, argument) => { if (name == requestName) answer.TrySetResult("finished " + data); };
            DownloadManager.DownloadFailedDelegate failed = (message, name, argument) => { if (name == requestName) answer.TrySetResult("failed " + message); };
            DownloadManager.DownloadFinished += finished;
            DownloadManager.DownloadFailed += failed;
            try
            {
                DownloadManager.Download(url, encoding, requestName, null);
                // A timeout fails the assertion after ten seconds instead of hanging the test.
                Assert.True(answer.Task.Wait(TimeSpan.FromSeconds(10)));
                return answer.Task.Result;
            }
            finally
            {
                DownloadManager.DownloadFinished -= finished;
                DownloadManager.DownloadFailed -= failed;
            }
        }

        /// <summary>
        /// A loopback HTTP server: /plain answers text, /gzip the same, compressed when the request
        /// asks for gzip, anything else 404.
        /// </summary>
        private sealed class Server : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free port, which Url reads back from LocalEndpoint
            /// after Start.
            /// </summary>
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

            public Server()
            {
                _listener.Start();
                Task.Run(Serve);
            }

            public Uri Url(string path)
            {
                return new Uri("http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port + "/" + path);
            }

            public void Dispose()
            {
                _listener.Stop();
            }

            private void Serve()
            {
                try
                {
                    while (true)
                    {
                        using (TcpClient client = _listener.AcceptTcpClient())
                        {
                            NetworkStream stream = client.GetStream();
                            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                            // The path is the second word of the request line, e.g. "GET /gzip
                            // HTTP/1.1" gives "/gzip".
                            string path = reader.ReadLine().Split(' ')[1];
                            bool gzip = false;
                            // Headers are read up to the blank line that ends them, or the end of
                            // the stream.
                            for (string line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                            {
                                gzip |= path == "/gzip" && line.StartsWith("Accept-Encoding:", StringComparison.OrdinalIgnoreCase) && line.Contains("gzip");
                            }
                            MemoryStream body = new MemoryStream();
                            // The body is the path without its slash plus " reply", e.g. "gzip
                            // reply", which Download prefixes with "finished "; disposing the
                            // GZipStream flushes its compressed output, and ToArray still works
                            // after the MemoryStream is closed.
                            using (Stream writer = gzip ? new GZipStream(body, CompressionMode.Compress) : (Stream)body)
                            {
                                writer.Write(Encoding.UTF8.GetBytes(path.Substring(1) + " reply"));
                            }
                            // A 404 still carries a body; Content-Length counts bytes after
                            // compression, and Connection: close with the client's disposal ends
                            // each reply.
                            string head = gzip ? "200 OK\r\nContent-Encoding: gzip" : path == "/plain" || path == "/gzip" ? "200 OK" : "404 Not Found";
                            stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + head + "\r\nContent-Length: " + body.ToArray().Length + "\r\nConnection: close\r\n\r\n"));
                            stream.Write(body.ToArray());
                        }
                    }
                }
                catch (Exception)
                {
                    // The listener was stopped.
                }
            }
        }
    }
}
