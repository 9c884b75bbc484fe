/*
 * Sends GET and POST requests through one HttpClient and returns the response body as a string.
 * Transport errors and non-success status codes are written to the console and come back as null,
 * never as an exception.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace SimulateSDK
{
    /// <summary>
    /// One HttpClient is shared by all calls, and each call's headers are set on a request message
    /// of its own, so they go with that call alone.
    /// </summary>
    public class NetworkRequest
    {
        private readonly HttpClient _httpClient;

        public NetworkRequest()
        {
            _httpClient = new HttpClient();
        }

        public async Task<string> GetAsync(string url, IDictionary<string, string> headers)
        {
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                // A null headers dictionary throws here inside the try, so it also ends in the
                // catch and yields null; an empty one sends no extra headers.
                foreach (var header in headers)
                {
                    request.Headers.Remove(header.Key);
                    // Headers.Add throws for content headers such as Content-Type, and that
                    // exception is caught below, so those names cannot be passed this way.
                    request.Headers.Add(header.Key, header.Value);
                }
                var response = await _httpClient.SendAsync(request);
                // Turns any status outside 200–299 into an HttpRequestException, so the caller
                // gets null rather than an error page body.
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception e)
            {
                Console.WriteLine($"GET request failed: {e.Message}");
                return null!;
            }
        }

        public async Task<string?> PostAsync(string url, string jsonContent, IDictionary<string, string> headers)
        {
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                foreach (var header in headers)
                {
                    request.Headers.Remove(header.Key);
                    request.Headers.Add(header.Key, header.Value);
                }
                // The body is sent as UTF-8 with media type application/json; a null jsonContent
                // makes the constructor throw, which is caught and yields null.
                var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                request.Content = content;
                var response = await _httpClient.SendAsync(request);

                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception e)
            {
                Console.WriteLine($"POST request failed: {e.Message}");
                return null;
            }
        }
    }
}
