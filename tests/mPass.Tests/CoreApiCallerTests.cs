/*
 * Checks ApiCaller against an HttpListener on a free loopback port, with MPASS_API_URL pointed at
 * it and restored afterwards. The local Exchange answers one pending request with a given status
 * and body. It then returns what the listener received together with the caller's parsed result.
 * Three calls cover the URL rewrite, the bearer header and the JSON body, reading of the response
 * envelope, and a 500 reply.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using mPassCore.Implementations;
using mPassCore.Models;
using Newtonsoft.Json;
using Xunit;

namespace mPass.Tests
{
    public class CoreApiCallerTests
    {
        [Fact]
        public async Task ApiCaller_RewritesUrl_SendsBearer_ReadsEnvelope_FailedStatus()
        {
            // Port 0 makes the OS pick a free port. The TcpListener is stopped at once so the
            // HttpListener, whose prefix needs a concrete port, can take that port.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            var port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            var saved = Environment.GetEnvironmentVariable("MPASS_API_URL");
            Environment.SetEnvironmentVariable("MPASS_API_URL", $"http://127.0.0.1:{port}");

            // Answers one request and returns what the server saw with the caller's result.
            async Task<(string url, string auth, string body, ApiResponse result)> Exchange(Task<ApiResponse> call, int status, string reply)
            {
                // The call is already running when passed in. Its response can only finish after
                // Close below, so the call is awaited last.
                var ctx = await listener.GetContextAsync();
                var seen = (ctx.Request.RawUrl, ctx.Request.Headers["Authorization"], new StreamReader(ctx.Request.InputStream).ReadToEnd());
                ctx.Response.StatusCode = status;
                var bytes = Encoding.UTF8.GetBytes(reply);
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
                return (seen.Item1, seen.Item2, seen.Item3, await call);
            }

            try
            {
                // The host given here is not the listener's, yet only "/api/note/new?a=1" arrives.
                // So ApiCaller keeps the path and query and takes the scheme, host and port from
                // MPASS_API_URL.
                var posted = await Exchange(ApiCaller.Post("https://vault-api.example/api/note/new?a=1", new Note { NoteName = "n" }, "tok"),
                    200, "{\"Successful\":true,\"Response\":{\"Id\":\"7\"},\"ErrorMessage\":null,\"Restriction\":0}");
                Assert.Equal("/api/note/new?a=1", posted.url);
                Assert.Equal("Bearer tok", posted.auth);
                Assert.Equal("n", JsonConvert.DeserializeObject<Note>(posted.body).NoteName);
                Assert.True(posted.result.Successful);
                Assert.Equal("7", JsonConvert.DeserializeObject<Note>(posted.result.Response.ToString()).Id);

                var got = await Exchange(ApiCaller.Get("https://mpass-api.example/api/account"),
                    200, "{\"Successful\":false,\"Response\":\"abc\",\"ErrorMessage\":\"m\",\"Restriction\":3}");
                // A Get without a token sends no Authorization header at all.
                Assert.Null(got.auth);
                // The envelope is read even when Successful is false, and Restriction 3 maps to
                // RestrictionType.Premium.
                Assert.Equal(("abc", "m", RestrictionType.Premium), (got.result.Response.ToString(), got.result.ErrorMessage, got.result.Restriction));

                // A string body is sent as a JSON string, with quotes. A 500 with an empty body
                // still gives an unsuccessful ApiResponse whose message holds the HTTP status
                // text.
                var failed = await Exchange(ApiCaller.Post("https://logo-service.example/api/logos", "bank"), 500, "");
                Assert.Equal("\"bank\"", failed.body);
                Assert.False(failed.result.Successful);
                Assert.Contains("Internal Server Error", failed.result.ErrorMessage);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MPASS_API_URL", saved);
            }
        }
    }
}
