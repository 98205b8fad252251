using System.Threading.Tasks;

namespace CalvoDor2.Core.Services.Interfaces
{
    public interface IAwsStorageService
    {
        /// <summary>
        /// Stores the file under the key and returns the object's URL; throws on failure.
        /// </summary>
        Task<string> UploadToS3Bucket(string filePath, string key);
    }
}
