/*
 * An empty class that implements the empty IBlobStorageService interface.
 */
using CalvoDor2.Core.Services.Interfaces;

namespace CalvoDor2.Core.Services
{
    public class BlobStorageService : IBlobStorageService
    {
    }
}
