using System.Net.Http;

namespace CalvoDor2.Core.BL
{
    /// <summary>
    /// Shared state of the service clients; a subclass sets _baseUrl and then builds the handler
    /// and client in InitClient.
    /// </summary>
    public abstract class BaseHttpClient
    {
        protected string _baseUrl;
        protected HttpClientHandler _handler;
        protected HttpClient _client;

        public abstract void InitClient();
    }
}
