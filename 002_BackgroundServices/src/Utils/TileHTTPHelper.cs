/*
 * Wraps one shared HttpClient, created on the first GetAsync call with gzip and deflate
 * decompression enabled, and reads bodies and cache lifetime from its responses. The two content
 * readers block on Result until the whole body has arrived. GetTTL returns the Cache-Control
 * max-age, or null when there is no Cache-Control header or it has no max-age.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace BackgroundServices.Utils
{
    public class TileHTTPHelper
    {
        private static HttpClient httpClient;

        public static async Task<HttpResponseMessage> GetAsync(string dataSourceUrl)
        {
            if (TileHTTPHelper.httpClient == null)
            {
                    HttpClientHandler clientHandler = new HttpClientHandler 
            { 
                AutomaticDecompression = DecompressionMethods.GZip | 
                      DecompressionMethods.Deflate 
            }; 
 
            TileHTTPHelper.httpClient = new HttpClient(clientHandler);
            }

            return await TileHTTPHelper.httpClient.GetAsync(dataSourceUrl);
        }

        public static byte[] GetContentAsByteAsync(HttpResponseMessage httpResponseMessage)
        {
            var httpContent = httpResponseMessage.Content;
            var byteArray = httpContent.ReadAsByteArrayAsync();

            return byteArray.Result;
        }
        
        public static string GetContentAsStringAsync(HttpResponseMessage httpResponseMessage)
        {
            var httpContent = httpResponseMessage.Content;
            var contentAsString = httpContent.ReadAsStringAsync();

            return contentAsString.Result;
        }

        public static TimeSpan? GetTTL(HttpResponseMessage tileHTTPResponseMessage)
        {
            var httpHeaders = tileHTTPResponseMessage.Headers;
            var cacheControl = httpHeaders.CacheControl;
            // For example, "Cache-Control: max-age=300" gives a TimeSpan of five minutes.
            return cacheControl == null ? null : cacheControl.MaxAge;
        }
    }
}
