// A stand-in for the SDK's API server, which can't be had here: every function under the prefix
// answers 200 with JSON of what it received; a POST whose body isn't JSON gets 400.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace SdkApi
{
    /// <summary>
    /// Start adds the prefix, starts listening and runs a background loop that hands each request
    /// to Answer on its own task. The reported function is the request path with the prefix's path
    /// cut off.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5055/api/v1/";
            Start(prefix);
            Console.WriteLine($"SDK API stand-in listening on {prefix}");
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(string prefix)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            var basePath = new Uri(prefix).AbsolutePath;
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    _ = Task.Run(() => Answer(context, basePath));
                }
            });
            return listener;
        }

        private static void Answer(HttpListenerContext context, string basePath)
        {
            var request = context.Request;
            var body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            var response = context.Response;
            try
            {
                if (request.HttpMethod == "POST")
                    JsonDocument.Parse(body).Dispose();
                var reply = JsonSerializer.SerializeToUtf8Bytes(new
                {
                    method = request.HttpMethod,
                    function = request.Url!.AbsolutePath.Substring(basePath.Length),
                    headers = request.Headers.AllKeys.ToDictionary(name => name!, name => request.Headers[name]),
                    body,
                });
                response.ContentType = "application/json";
                response.OutputStream.Write(reply);
            }
            catch (JsonException)
            {
                response.StatusCode = 400;
            }
            response.Close();
        }
    }
}
