/*
 * Stands in for the product's HTTP server, which can't be had: only what the add-in's C# code calls
 * directly. POST multipart/form-data with a "blobFile" part (FileAppClient.Upload) stores the file
 * and answers {"fileUrl": ...}; PUT /{bucket}/{key} (AwsStorageService through AWSSDK.S3,
 * path-style) stores the body and answers 200 with an ETag; GET serves every stored file and
 * whatever else lies in the folder (templates, locales/{culture}/translation-dotnet.json).
 * Usage: CalvoDor2.ServerStub.exe <prefix such as http://127.0.0.1:5050/> [folder]
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace CalvoDor2.ServerStub
{
    class Program
    {
        static string _root;
        static string _basePath;

        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: CalvoDor2.ServerStub.exe <prefix such as http://127.0.0.1:5050/> [folder]");
                return;
            }
            var prefix = args[0].EndsWith("/") ? args[0] : args[0] + "/";
            _basePath = new Uri(prefix.Replace("*", "localhost").Replace("+", "localhost")).AbsolutePath;
            _root = Path.GetFullPath(args.Length > 1 ? args[1] : "server-files");
            Directory.CreateDirectory(_root);

            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Listening on " + prefix + ", files in " + _root);
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var relative = Uri.UnescapeDataString(request.Url.AbsolutePath.Substring(_basePath.Length));
                Console.WriteLine(request.HttpMethod + " " + request.Url.AbsolutePath);
                byte[] body;
                switch (request.HttpMethod)
                {
                    case "POST":
                        body = ReadAll(request.InputStream);
                        var part = FindFilePart(body, request.ContentType);
                        if (part == null)
                        {
                            response.StatusCode = 400;
                            break;
                        }
                        var name = part.Item1 ?? Guid.NewGuid().ToString("N");
                        Store("uploads/" + name, part.Item2);
                        var fileUrl = request.Url.GetLeftPart(UriPartial.Authority) + _basePath + "uploads/" + Uri.EscapeDataString(name);
                        Write(response, "application/json", Encoding.UTF8.GetBytes("{\"fileUrl\":\"" + fileUrl + "\"}"));
                        break;
                    case "PUT":
                        body = ReadAll(request.InputStream);
                        // The SDK may send the body in aws-chunked encoding (chunk signatures, trailing checksum).
                        if ((request.Headers["Content-Encoding"] ?? "").Contains("aws-chunked")
                            || (request.Headers["x-amz-content-sha256"] ?? "").StartsWith("STREAMING-"))
                        {
                            // Chunk signatures and trailing checksums are dropped here without
                            // being checked, unlike S3, which verifies them and rejects a request
                            // whose signature or checksum doesn't match.
                            body = DecodeAwsChunked(body);
                        }
                        // No request signature is checked in this stub, so any PUT is stored,
                        // whereas S3 authenticates each request before storing the object.
                        Store(relative, body);
                        using (var md5 = MD5.Create())
                        {
                            response.AddHeader("ETag", "\"" + string.Concat(md5.ComputeHash(body).Select(b => b.ToString("x2"))) + "\"");
                        }
                        response.StatusCode = 200;
                        break;
                    case "GET":
                    case "HEAD":
                        var path = FullPath(relative);
                        if (path == null || !File.Exists(path))
                        {
                            // A missing file gives a bare 404 here, while S3 answers a GET for a
                            // missing key with an XML error body whose code is NoSuchKey.
                            response.StatusCode = 404;
                            break;
                        }
                        var bytes = File.ReadAllBytes(path);
                        if (request.HttpMethod == "GET")
                        {
                            // Every file comes back as application/octet-stream, whereas S3
                            // returns the Content-Type that was given when the object was stored.
                            Write(response, "application/octet-stream", bytes);
                        }
                        else
                        {
                            response.ContentLength64 = bytes.Length;
                        }
                        break;
                    default:
                        response.StatusCode = 405;
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                response.StatusCode = 500;
            }
            response.Close();
        }

        static void Write(HttpListenerResponse response, string contentType, byte[] bytes)
        {
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        static byte[] ReadAll(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        /// <summary>
        /// Path under the folder, or null when the request path leads out of it.
        /// </summary>
        static string FullPath(string relative)
        {
            var path = Path.GetFullPath(Path.Combine(_root, relative.TrimStart('/')));
            return path.StartsWith(_root + Path.DirectorySeparatorChar) ? path : null;
        }

        static void Store(string relative, byte[] bytes)
        {
            var path = FullPath(relative) ?? throw new ArgumentException("Path outside the folder: " + relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
        }

        /// <summary>
        /// The "blobFile" part of a multipart/form-data body: its file name (null if none) and its bytes.
        /// </summary>
        static Tuple<string, byte[]> FindFilePart(byte[] body, string contentType)
        {
            var boundaryParam = (contentType ?? "").Split(';').Select(p => p.Trim())
                .FirstOrDefault(p => p.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase));
            if (boundaryParam == null)
            {
                return null;
            }
            var delimiter = Encoding.ASCII.GetBytes("\r\n--" + boundaryParam.Substring(9).Trim('"'));
            // The first delimiter has no line break before it.
            var start = IndexOf(body, delimiter.Skip(2).ToArray(), 0);
            while (start >= 0)
            {
                var headersStart = start + delimiter.Length;
                var headersEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headersStart);
                var next = IndexOf(body, delimiter, headersStart);
                if (headersEnd < 0 || next < 0)
                {
                    return null;
                }
                var headers = Encoding.UTF8.GetString(body, headersStart, headersEnd - headersStart);
                var disposition = headers.Split(new[] { "\r\n" }, StringSplitOptions.None)
                    .FirstOrDefault(h => h.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase));
                if (disposition != null && Parameter(disposition, "name") == "blobFile")
                {
                    var fileNameStar = Parameter(disposition, "filename*");
                    var fileName = fileNameStar != null
                        ? Uri.UnescapeDataString(fileNameStar.Substring(fileNameStar.IndexOf("''") + 2))
                        : Parameter(disposition, "filename");
                    var data = new byte[next - headersEnd - 4];
                    Array.Copy(body, headersEnd + 4, data, 0, data.Length);
                    return Tuple.Create(string.IsNullOrEmpty(fileName) ? null : Path.GetFileName(fileName), data);
                }
                start = next + 2;
            }
            return null;
        }

        static string Parameter(string header, string name)
        {
            var value = header.Split(';').Select(p => p.Trim())
                .FirstOrDefault(p => p.StartsWith(name + "=", StringComparison.OrdinalIgnoreCase));
            return value?.Substring(name.Length + 1).Trim('"');
        }

        /// <summary>
        /// aws-chunked: "hex-size[;chunk-signature=...]\r\n data \r\n" repeated, ending with a size 0
        /// chunk and optional trailers (checksums), which are dropped.
        /// </summary>
        static byte[] DecodeAwsChunked(byte[] body)
        {
            using (var decoded = new MemoryStream())
            {
                var position = 0;
                while (true)
                {
                    var lineEnd = IndexOf(body, new byte[] { 13, 10 }, position);
                    var line = Encoding.ASCII.GetString(body, position, lineEnd - position);
                    var size = Convert.ToInt32(line.Split(';')[0].Trim(), 16);
                    if (size == 0)
                    {
                        return decoded.ToArray();
                    }
                    decoded.Write(body, lineEnd + 2, size);
                    position = lineEnd + 2 + size + 2;
                }
            }
        }

        static int IndexOf(byte[] haystack, byte[] needle, int start)
        {
            for (var i = start; i <= haystack.Length - needle.Length; i++)
            {
                var j = 0;
                while (j < needle.Length && haystack[i + j] == needle[j])
                {
                    j++;
                }
                if (j == needle.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
