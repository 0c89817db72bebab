/*
 * Starts an HttpListener on a free loopback port for each test instance and runs Serve in the
 * background to echo every request back as JSON. The tests call the norvaLia.Net HttpRequest and
 * JsonRequest helpers against it. They check the redirect, the "Bearer " prefix on Authorization,
 * the multipart body, empty Data on statuses other than 200, and the behaviour when nothing
 * listens. The Cache and Shuffle tests need no server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using norvaLia.Net;
using norvaLia.Net.Cache;
using norvaLia.Net.Extensions;
using Xunit;

namespace Libraries.Tests
{
    // Each test gets its own echo server on 127.0.0.1: it answers with the request it got
    // (status from ?status=N, default 200); /redirect sends the client on to /echo.
    public sealed class NorvaLiaNetTests : IDisposable
    {
        /// <summary>
        /// Public fields, so Newtonsoft writes and reads them by name on both sides of the echo.
        /// </summary>
        public class Echo { public string Method, Path, Auth, Site, Body; }

        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Evaluated once per test instance, before the constructor starts the listener on it.
        /// </summary>
        readonly string url = "http://127.0.0.1:" + FreePort() + "/";

        public NorvaLiaNetTests()
        {
            listener.Prefixes.Add(url);
            listener.Start();
            // The task is discarded on purpose; Serve runs until Dispose closes the listener.
            _ = Serve();
        }

        public void Dispose() => listener.Close();

        static int FreePort()
        {
            // Port 0 makes the OS pick a free port, and the listener is stopped right away so the
            // HttpListener or an unreachable URL can use that number.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        async Task Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                // Closing the listener makes GetContextAsync throw, which ends the loop here.
                try { ctx = await listener.GetContextAsync(); } catch { return; }
                var req = ctx.Request;
                // The redirect goes to /echo with no body, and the loop moves on to the next
                // request.
                if (req.Url.AbsolutePath == "/redirect") { ctx.Response.Redirect(url + "echo"); ctx.Response.Close(); continue; }
                var echo = new Echo { Method = req.HttpMethod, Path = req.Url.AbsolutePath, Auth = req.Headers["Authorization"], Site = req.Headers["X-Site"], Body = new StreamReader(req.InputStream).ReadToEnd() };
                // ?status=409 answers with 409, and a request without the parameter gets 200.
                ctx.Response.StatusCode = int.Parse(req.QueryString["status"] ?? "200");
                // Writes the JSON body synchronously, because of false, and closes the response.
                ctx.Response.Close(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(echo)), false);
            }
        }

        [Fact]
        public async Task HttpRequest_GetFollowsRedirects_PostAndPostBinarySend()
        {
            var get = await HttpRequest.Get(url + "redirect");
            Assert.Equal(HttpStatusCode.OK, get.StatusCode);
            // RequestUri is the final address after the redirect was followed.
            Assert.Equal(url + "echo", get.RequestUri.ToString());

            Assert.Equal(HttpStatusCode.Created, (await HttpRequest.Post(url + "site?status=201", new { Id = 7 })).StatusCode);

            // The header value is passed as "tok", and the server sees "Bearer tok".
            var bin = await HttpRequest.PostBinary(url + "media", Encoding.UTF8.GetBytes("JPEGDATA"), "image/jpeg", new Dictionary<string, string> { ["Authorization"] = "tok" });
            Assert.True(bin.Success);
            var echo = JsonConvert.DeserializeObject<Echo>(bin.Response);
            Assert.Equal(("POST", "Bearer tok"), (echo.Method, echo.Auth));
            // The boundary is dashes followed by hex digits. It is captured and must recur in the
            // closing line through \1. The part is always named "file" with filename "avatar.jpg",
            // whatever was sent.
            Assert.Matches("^\r\n--(-+[0-9a-f]+)\r\nContent-Disposition: form-data; name=\"file\"; filename=\"avatar.jpg\"\r\nContent-Type: image/jpeg\r\n\r\nJPEGDATA\r\n--\\1--\r\n$", echo.Body);
        }

        [Fact]
        public async Task JsonRequest_GetPostDelete_SendHeadersAndReadJson()
        {
            var headers = new List<HeaderValue> { new HeaderValue { Key = "Authorization", Value = "tok" }, new HeaderValue { Key = "X-Site", Value = "42" } };
            var handler = new HttpClientHandler(); // the caller's own handler serves more than one request
            var get = await JsonRequest.Get<Echo>(url + "site", handler, headers);
            Assert.Equal(("GET", "/site", "Bearer tok", "42"), (get.Data.Method, get.Data.Path, get.Data.Auth, get.Data.Site));

            Assert.Equal("{\"Id\":7}", (await JsonRequest.Post<Echo>(url + "site", new { Id = 7 }, handler)).Data.Body);
            // A null body arrives as an empty string.
            Assert.Equal("", (await JsonRequest.Post<Echo>(url + "site", null)).Data.Body);

            // A null handler combined with headers still sends Authorization.
            var del = await JsonRequest.Delete<Echo>(url + "site/7", null, headers);
            Assert.Equal(("DELETE", "/site/7", "Bearer tok"), (del.Data.Method, del.Data.Path, del.Data.Auth));
        }

        [Fact]
        public async Task StatusOtherThanOk_LeavesDataEmpty_AndFailsBinaryPost()
        {
            // A 201 is not 200, so Data stays null even though the server sent JSON.
            var get = await JsonRequest.Get<Echo>(url + "site?status=201");
            Assert.Equal((HttpStatusCode.Created, null), (get.StatusCode, get.Data));
            var post = await JsonRequest.Post<Echo>(url + "site?status=409", new { Id = 7 });
            Assert.Equal((HttpStatusCode.Conflict, null), (post.StatusCode, post.Data));
            var del = await JsonRequest.Delete<Echo>(url + "site?status=404");
            Assert.Equal((HttpStatusCode.NotFound, null), (del.StatusCode, del.Data));

            var bin = await HttpRequest.PostBinary(url + "media?status=500", new byte[] { 1 }, "image/png");
            Assert.False(bin.Success);
            // A failed binary post leaves Response null.
            Assert.Null(bin.Response);
        }

        [Fact]
        public async Task UnreachableServer_GetsBadRequestOrThrows()
        {
            // A new free port with no listener, so every connection is refused.
            var down = "http://127.0.0.1:" + FreePort() + "/";
            Assert.Equal(HttpStatusCode.BadRequest, (await HttpRequest.Get(down)).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await JsonRequest.Get<Echo>(down)).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await JsonRequest.Post<Echo>(down, null)).StatusCode);
            // HttpRequest.Post and JsonRequest.Delete let HttpRequestException through, while the
            // calls above report BadRequest instead.
            await Assert.ThrowsAsync<HttpRequestException>(() => HttpRequest.Post(down, null));
            await Assert.ThrowsAsync<HttpRequestException>(() => JsonRequest.Delete<Echo>(down));
            Assert.False((await HttpRequest.PostBinary(down, new byte[] { 1 }, "image/png")).Success);
        }

        [Fact]
        public void Cache_KeepsItemsByIdAndRegion()
        {
            var cache = new Cache();
            cache.Add("a", "alpha", "r1");
            cache.Add("b", 2, "r1");
            cache.Add("c", "gamma", "r2");
            Assert.Equal("alpha", cache.Get("a"));
            Assert.Equal(2, cache.Get<int>("b"));
            // GetRegion returns only r1's items, in the order they were added.
            Assert.Equal(new object[] { "alpha", 2 }, cache.GetRegion("r1"));
            cache.Remove("a");
            Assert.Null(cache.Get("a"));
            // After "a" is removed, "b" and "c" are left.
            Assert.Equal(2, cache.Count());
            cache.RemoveAll();
            Assert.Equal(0, cache.Count());
        }

        [Fact]
        public void Cache_FlushDropsOnlyExpiredItems_AndReplacesATakenId()
        {
            var cache = new Cache();
            var hour = new CachePolicy();
            hour.SetExpirationFromNow(TimeSpan.FromHours(1));
            // This policy expired a second ago, so Flush removes the item.
            cache.Add("expired", 1, cachePolicy: new CachePolicy(DateTime.Now.AddSeconds(-1)));
            cache.Add("hour", 2, cachePolicy: hour);
            // With no policy the item never expires and survives Flush.
            cache.Add("permanent", 3);
            cache.Flush();
            Assert.Null(cache.Get("expired"));
            Assert.Equal(new object[] { 2, 3 }, new[] { cache.Get("hour"), cache.Get("permanent") });
            // Adding under an existing id replaces its value.
            cache.Add("hour", 4);
            Assert.Equal(4, cache.Get("hour"));
        }

        [Fact]
        public void Shuffle_ReordersTheSameElements()
        {
            var list = Enumerable.Range(0, 100).ToList();
            list.Shuffle();
            // For 100 elements the chance of the same order is 1 in 100!, so this fails
            // practically never.
            Assert.NotEqual(Enumerable.Range(0, 100), list);
            // Sorted back, it equals the original range, so no element was lost or duplicated.
            Assert.Equal(Enumerable.Range(0, 100), list.OrderBy(i => i));
        }
    }
}
