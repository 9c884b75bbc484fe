using System;
using System.Collections.Generic;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace SimulateSDK.Tests
{
    /// <summary>
    /// xUnit creates one StandIn for the whole test class through IClassFixture, so the listener
    /// starts once before the tests and is closed after them.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        private const string Prefix = "http://127.0.0.1:5077/api/v1/";
        private readonly HttpListener _listener = SdkApi.Program.Start(Prefix);

        /// <summary>
        /// Field initializers run before this body, so the listener is already up when the variable
        /// is set.
        /// </summary>
        public StandIn() => Environment.SetEnvironmentVariable("SDK_API_URL", Prefix);

        public void Dispose() => _listener.Close();
    }

    public class NetworkServiceTests : IClassFixture<StandIn>
    {
        private static async Task<string?> Reply(Action<Action<string>> call)
        {
            // RunContinuationsAsynchronously keeps the awaiting test from resuming on the thread
            // that invokes the callback. WaitAsync below throws TimeoutException after 10 seconds
            // if the callback never runs, so a lost callback fails the test rather than hanging
            // it.
            var reply = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
            call(r => reply.SetResult(r));
            return await reply.Task.WaitAsync(TimeSpan.FromSeconds(10));
        }

        private static Dictionary<string, string> Header(string name) => new() { [name] = "1" };

        /// <summary>
        /// A null reply makes Parse throw, so tests that echo fail outright on a failed call.
        /// </summary>
        private static JsonElement Echo(string? reply) => JsonDocument.Parse(reply!).RootElement;

        [Fact]
        public async Task GetSendsFunctionAndHeadersAndHandsBackTheReply()
        {
            var echo = Echo(await Reply(cb => new NetworkService().AsyncGet("players/list", Header("X-Get"), cb)));
            Assert.Equal("GET", echo.GetProperty("method").GetString());
            Assert.Equal("players/list", echo.GetProperty("function").GetString());
            Assert.Equal("1", echo.GetProperty("headers").GetProperty("X-Get").GetString());
        }

        [Fact]
        public async Task PostSendsTheJsonBody()
        {
            var echo = Echo(await Reply(cb => new NetworkService().AsyncPost("scores/add", "{\"score\":3}", Header("X-Post"), cb)));
            Assert.Equal("POST", echo.GetProperty("method").GetString());
            Assert.Equal("{\"score\":3}", echo.GetProperty("body").GetString());
            Assert.StartsWith("application/json", echo.GetProperty("headers").GetProperty("Content-Type").GetString());
        }

        [Fact]
        public async Task FailedCallHandsNullToTheCallback()
        {
            Assert.Null(await Reply(cb => new NetworkService().AsyncPost("scores/add", "not json", Header("X-Post"), cb)));
        }

        [Fact]
        public async Task OverlappingCallsSendOnlyTheirOwnHeaders()
        {
            var service = new NetworkService();
            // Both calls start before either is awaited, so they overlap on one service instance.
            // Each echo must then show only its own header.
            var get = Reply(cb => service.AsyncGet("players/list", Header("X-Only-Get"), cb));
            var post = Reply(cb => service.AsyncPost("scores/add", "{}", Header("X-Only-Post"), cb));
            var getHeaders = Echo(await get).GetProperty("headers");
            var postHeaders = Echo(await post).GetProperty("headers");
            Assert.True(getHeaders.TryGetProperty("X-Only-Get", out _));
            Assert.False(getHeaders.TryGetProperty("X-Only-Post", out _));
            Assert.True(postHeaders.TryGetProperty("X-Only-Post", out _));
            Assert.False(postHeaders.TryGetProperty("X-Only-Get", out _));
        }

        [Fact]
        public async Task ServiceBuiltWithoutAContextStillCallsBack()
        {
            // The service is built on a thread-pool thread, where SynchronizationContext.Current
            // is null. Callbacks must still arrive for both GET and POST.
            var service = await Task.Run(() => new NetworkService());
            Assert.NotNull(await Reply(cb => service.AsyncGet("players/list", Header("X-Get"), cb)));
            Assert.NotNull(await Reply(cb => service.AsyncPost("scores/add", "{}", Header("X-Post"), cb)));
        }
    }
}
