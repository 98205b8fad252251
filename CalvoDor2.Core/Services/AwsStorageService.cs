/*
 * Reads the storage address and bucket afresh from the settings on each call, uploads the local
 * file under the given key, and then builds the object's URL from those same settings.
 */
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using CalvoDor2.Core.Services.Interfaces;
using System.Threading.Tasks;

namespace CalvoDor2.Core.Services
{
    /// <summary>
    /// Writes files to the S3-compatible storage named in the settings (path-style addresses).
    /// </summary>
    public class AwsStorageService : IAwsStorageService
    {
        private readonly IConfigService _configService;

        public AwsStorageService(IConfigService configService)
        {
            _configService = configService;
        }

        public async Task<string> UploadToS3Bucket(string filePath, string key)
        {
            var urls = _configService.GetUrlConfig();
            var s3Config = new AmazonS3Config()
            {
                ServiceURL = urls.StorageApp,
                ForcePathStyle = true,
            };

            // Anonymous credentials mean the requests are sent unsigned, so the upload succeeds
            // only where the bucket accepts unsigned writes.
            using (var client = new AmazonS3Client(new AnonymousAWSCredentials(), s3Config))
            {
                // If the put fails, the exception propagates and no URL is returned.
                await client.PutObjectAsync(new PutObjectRequest()
                {
                    BucketName = urls.StorageBucket,
                    Key = key,
                    FilePath = filePath,
                });
            }

            return urls.StorageApp.TrimEnd('/') + "/" + urls.StorageBucket + "/" + key;
        }
    }
}
