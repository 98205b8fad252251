/*
 * Builds the HTTP client for the ApiApp service, using the base URL read from the config service;
 * the constructor must set _baseUrl before InitClient reads it.
 */
using CalvoDor2.Core.Services.Interfaces;
using System;
using System.Net.Http;

namespace CalvoDor2.Core.BL
{
    public class ApiAppClient : BaseHttpClient
    {
        public ApiAppClient(IConfigService configService)
        {
            _baseUrl = configService.GetUrlConfig().ApiApp;
            InitClient();
        }


        public override void InitClient()
        {
            _handler = new HttpClientHandler();
            _client = new HttpClient(_handler)
            {
                BaseAddress = new Uri(_baseUrl),
            };

            // Clearing Accept leaves requests with no default Accept header.
            _client.DefaultRequestHeaders.Accept.Clear();
        }
    }
}
