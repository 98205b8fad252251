/*
 * Runs the upload clients against a real local HTTP server process, started once for the test
 * class. The fixture finds a free loopback port, launches the server with that URL and a temp
 * folder, and waits for its startup line. Each test then builds a fresh config that points the
 * file and storage endpoints at the server. An upload is checked by the URL it returns and by
 * downloading that URL and comparing the bytes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CalvoDor2.Core.BL;
using CalvoDor2.Core.Services;
using Xunit;

namespace CalvoDor2.Tests.Core
{
    /// <summary>
    /// Starts the server stand-in (stubs/Server) on a free loopback port for the tests of one class.
    /// </summary>
    public sealed class ServerStubFixture : IDisposable
    {
        private readonly Process _process;

        public string Url { get; }

        /// <summary>
        /// The folder the stand-in serves its files from.
        /// </summary>
        public string Folder { get; }

        public ServerStubFixture()
        {
            // Port 0 lets the OS pick a free port; the listener is stopped right away so that the
            // server process can bind to it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();

            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CalvoDor2.ServerStub.exe");
            var folder = Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // Under Mono the .exe is run through the mono command, with its path as the first
            // argument before the URL and the folder.
            var onMono = Type.GetType("Mono.Runtime") != null;
            _process = Process.Start(new ProcessStartInfo(onMono ? "mono" : exe, $"{(onMono ? $"\"{exe}\" " : "")}{Url} \"{folder}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            var started = new ManualResetEventSlim();
            // The server prints a line starting with Listening once it accepts requests; this
            // handler fires only because the output is read asynchronously.
            _process.OutputDataReceived += (s, e) => { if (e.Data?.StartsWith("Listening") == true) started.Set(); };
            _process.BeginOutputReadLine();
            if (!started.Wait(TimeSpan.FromSeconds(30)))
            {
                // A constructor that throws gives xUnit no fixture to dispose, so the process is
                // killed here.
                Dispose();
                throw new InvalidOperationException("The server stand-in did not start");
            }
        }

        /// <summary>
        /// Each call makes a new config file, so one test's endpoint changes, such as pointing
        /// FileApp at port 1, do not reach the other tests.
        /// </summary>
        public ConfigService Config()
        {
            var config = new ConfigService(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "config.json"));
            config.GetUrlConfig().FileApp = Url;
            config.GetUrlConfig().StorageApp = Url;
            return config;
        }

        public void Dispose()
        {
            _process.Kill();
            _process.Dispose();
        }
    }

    public class ServerUploadTests : IClassFixture<ServerStubFixture>
    {
        private readonly ServerStubFixture _server;

        public ServerUploadTests(ServerStubFixture server)
        {
            _server = server;
        }

        private static string TempFile(string name, out byte[] bytes)
        {
            // 5000 random bytes make the byte-for-byte comparison of the served file meaningful,
            // and the GUID folder lets several files share one name.
            bytes = new byte[5000];
            new Random().NextBytes(bytes);
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private static async Task AssertServes(string url, byte[] bytes)
        {
            using (var client = new HttpClient())
                Assert.Equal(bytes, await client.GetByteArrayAsync(url));
        }

        [Fact]
        public async Task ExportedPdfIsUploadedUnderItsNameAndServedBack()
        {
            var pdf = TempFile("Lesson 1.pdf", out var bytes);

            var url = await new CalvoDorService(_server.Config()).GetExportedPdfUrl(pdf);

            Assert.StartsWith(_server.Url, url);
            // The space in the file name is percent-encoded in the URL.
            Assert.EndsWith("/Lesson%201.pdf", url);
            await AssertServes(url, bytes);
        }

        [Fact]
        public async Task UploadNamesByActivityIdBeforeIsPdfElseByAGeneratedId()
        {
            var image = TempFile("slide.png", out var bytes);
            var client = new FileAppClient(_server.Config());

            // With an activity id and isPdf true, the file is named by the id plus the original
            // extension; without them, it is named by a generated id of 32 hex digits.
            var byActivity = await client.Upload(image, "upload", "activity-7", isPdf: true);
            var generated = await client.Upload(image, "upload");

            Assert.EndsWith("/activity-7.png", byActivity);
            Assert.Matches("/[0-9a-f]{32}\\.png$", generated);
            await AssertServes(byActivity, bytes);
            await AssertServes(generated, bytes);
        }

        [Fact]
        public async Task UploadOfAMissingFileOrToNoServerGivesNull()
        {
            var config = _server.Config();
            Assert.Null(await new FileAppClient(config).Upload(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), "upload"));

            // Nothing listens on port 1, so the client has to return null instead of throwing.
            config.GetUrlConfig().FileApp = "http://127.0.0.1:1/";
            Assert.Null(await new FileAppClient(config).Upload(TempFile("slide.png", out _), "upload"));
        }

        [Fact]
        public async Task S3UploadStoresTheFileUnderBucketAndKey()
        {
            var image = TempFile("preview-01.jpg", out var bytes);

            var url = await new AwsStorageService(_server.Config()).UploadToS3Bucket(image, "cp-slideslib/20240101/093005/preview-01.jpg");

            // The URL is the server URL, then the calvodor2 bucket segment, then the key as given.
            Assert.Equal(_server.Url + "calvodor2/cp-slideslib/20240101/093005/preview-01.jpg", url);
            await AssertServes(url, bytes);
        }
    }
}
