/*
 * Wraps NetworkRequest in a callback API: each call joins the base URL with a function name, runs
 * the request on the thread pool, and posts the result back through the context captured at
 * construction. Callers get no task to await, so the callback is the only way to see the result.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace SimulateSDK
{
    public class NetworkService
    {
        private readonly NetworkRequest _networkRequest;
        /// <summary>
        /// Read once when the type is first used, so changing the variable later has no effect; no
        /// separator is added, so the base must end in '/' to join with names like "users".
        /// </summary>
        private static string baseUrl = Environment.GetEnvironmentVariable("SDK_API_URL") ?? "https://sdk-api.example/api/v1/";
        private SynchronizationContext? mainThreadContext;

        public NetworkService()
        {
            _networkRequest = new NetworkRequest();
            // The context is captured at construction, so callbacks run on the thread that built
            // the service; if that thread had none, they run on the thread pool.
            mainThreadContext = SynchronizationContext.Current ?? new SynchronizationContext();
        }

        /// <summary>
        /// Returns at once; the callback later gets the body, or null when NetworkRequest caught a
        /// failure.
        /// </summary>
        public void AsyncGet(string functionName, IDictionary<string, string> headers, Action<string> callback)
        {
            string url = baseUrl + functionName;

            System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    var response = await _networkRequest.GetAsync(url, headers);
                    mainThreadContext.Post(_ =>
                    {
                        callback?.Invoke(response);
                    }, null);
                }
                catch (Exception e)
                {
                    mainThreadContext.Post(_ =>
                    {
                        // The error message goes through the same string parameter as a body, so a
                        // callback cannot tell the two apart by type.
                        callback?.Invoke(e.Message);
                    }, null);
                }

            });
        }

        public void AsyncPost(string functionName, string jsonContent, IDictionary<string, string> headers, Action<string> callback)
        {
            string url = baseUrl + functionName;
            // Task.Run moves the request off the calling thread, and exceptions inside the lambda
            // are caught there, so none reach the caller.
            System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    var response = await _networkRequest.PostAsync(url, jsonContent, headers);
                    mainThreadContext.Post(_ =>
                    {
                        callback?.Invoke(response);
                    }, null);
                }
                catch (Exception e)
                {
                    mainThreadContext.Post(_ =>
                    {
                        callback?.Invoke(e.Message);
                    }, null);
                }
            });
        }
    }
}
