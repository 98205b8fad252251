/*
 * Uploads a local file as multipart form data to a URL relative to the FileApp base address and
 * returns the file URL read from the JSON reply. The public Upload picks the upload's file name
 * and content type, and the private overload builds the form and posts it. Any failure along the
 * way is logged and turns into a null result rather than an exception.
 */
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Services.Interfaces;
using Calvodor2.Logging;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace CalvoDor2.Core.BL
{
    public class FileAppClient : BaseHttpClient
    {
        public FileAppClient(IConfigService configService)
        {
            _baseUrl = configService.GetUrlConfig().FileApp;
            // InitClient builds BaseAddress from _baseUrl, so the URL has to be assigned first.
            InitClient();
        }


        public override void InitClient()
        {
            _handler = new HttpClientHandler();
            _client = new HttpClient(_handler)
            {
                BaseAddress = new Uri(_baseUrl),
            };

            _client.DefaultRequestHeaders.Accept.Clear();
        }


        async Task<HttpResponseMessage> Upload(string filepath, string url, string name, string fileType)
        {
            using (var formContent = new MultipartFormDataContent())
            {
                // The file is opened for reading here, so a missing or locked file throws and ends
                // in the caller's catch.
                var fileStreamContent = new StreamContent(File.OpenRead(filepath));
                fileStreamContent.Headers.ContentType = new MediaTypeHeaderValue(fileType);
                // The server receives the file under the form field "blobFile", with name as its
                // file name.
                formContent.Add(fileStreamContent, name: "blobFile", fileName: name);
                // Awaiting inside the using block keeps the form content alive until the post has
                // finished.
                return await _client.PostAsync(url, formContent);
            }
        }

        /// <summary>
        /// Returns the corresponding file URL
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="url"></param>
        /// <param name="activityId">ActivityId of file to be uploaded</param>
        /// <param name="isPdf"></param>
        /// <returns></returns>
        public async Task<string> Upload(string filePath, string url, string activityId = null, bool isPdf = false)
        {
            try
            {
                string fileName;
                string fileType = "image/png";

                // Naming rules: with activityId "a1" the upload is "a1.png" as image/png, even
                // when isPdf is true; with no id and isPdf false it is a generated id plus ".png";
                // with no id and isPdf true it keeps the local file name and is sent as
                // application/pdf.
                if (string.IsNullOrEmpty(activityId))
                {
                    if (!isPdf)
                    {
                        fileName = Utility.GenerateSlideUploadId() + ".png";
                    }
                    else
                    {
                        fileName = Path.GetFileName(filePath);
                        fileType = "application/pdf";
                    }
                }
                else
                {
                    fileName = activityId + ".png";
                }

                var response = await Upload(filePath, url, fileName, fileType);

                // A non-success status throws here, so the catch returns null.
                response.EnsureSuccessStatusCode();

                // Parse the response body.
                var jsonString = await response.Content.ReadAsStringAsync();
                // This is the DTO FileInfo, spelled out in full because System.IO.FileInfo is also
                // in scope.
                var blob = JsonConvert.DeserializeObject<CalvoDor2.Core.DTO.FileInfo>(jsonString);
                return blob.FileUrl;
            }
            catch (Exception e)
            {
                LogService.LogError("Failed to upload", e);
                return null;
            }
        }

    }
}
