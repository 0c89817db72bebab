// Example of norvaLia.Net: a small battery list served by an HttpListener on 127.0.0.1 that this
// program starts itself; HttpRequest, JsonRequest, Cache and Shuffle run and print what they computed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using norvaLia.Net;
using norvaLia.Net.Cache;
using norvaLia.Net.Extensions;

// Port 0 lets the OS choose a free loopback port; it is read from the bound endpoint and released
// so HttpListener can take it.
var free = new TcpListener(IPAddress.Loopback, 0);
free.Start();
var url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
free.Stop();

// The server's in-memory list; requests change it, so later calls see the results of earlier POSTs
// and DELETEs.
var batteries = new List<string> { "BB-1001", "BB-1002" };
var listener = new HttpListener();
listener.Prefixes.Add(url);
listener.Start();
// Handles one request at a time in an endless loop; once listener.Close runs at the end, the
// pending GetContextAsync throws inside this discarded task.
_ = Task.Run(async () =>
{
    while (true)
    {
        var ctx = await listener.GetContextAsync();
        var req = ctx.Request;
        var body = new StreamReader(req.InputStream).ReadToEnd();
        object answer = null;
        // GET returns the list, POST appends the JSON-string body and echoes it, and DELETE
        // removes the last path segment, echoing it only when it was present; /media reports the
        // length and media type, and anything else gets 404.
        if (req.Url.AbsolutePath == "/batteries" && req.HttpMethod == "GET") answer = batteries;
        else if (req.Url.AbsolutePath == "/batteries" && req.HttpMethod == "POST") { batteries.Add(JsonConvert.DeserializeObject<string>(body)); answer = batteries.Last(); }
        else if (req.Url.AbsolutePath.StartsWith("/batteries/") && req.HttpMethod == "DELETE" && batteries.Remove(req.Url.Segments.Last())) answer = req.Url.Segments.Last();
        else if (req.Url.AbsolutePath == "/media") answer = "received " + req.ContentLength64 + " bytes (" + req.ContentType.Split(';')[0] + ")";
        else ctx.Response.StatusCode = 404;
        // Every response, 404 included, is the JSON of answer, so a miss sends the text null.
        ctx.Response.Close(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer)), false);
    }
});
Console.WriteLine("server: " + url);

var get = await HttpRequest.Get(url + "batteries");
Console.WriteLine($"HttpRequest.Get /batteries              -> {get.StatusCode} {get.RequestUri}");
var post = await HttpRequest.Post(url + "batteries", "BB-1003");
Console.WriteLine($"HttpRequest.Post /batteries             -> {post.StatusCode}");
var bin = await HttpRequest.PostBinary(url + "media", new byte[1024], "image/jpeg");
Console.WriteLine($"HttpRequest.PostBinary /media           -> Success={bin.Success} {bin.Response}");

// By now the list also holds BB-1003 from the HttpRequest.Post above, so three items are printed.
var list = await JsonRequest.Get<List<string>>(url + "batteries");
Console.WriteLine($"JsonRequest.Get /batteries              -> {list.StatusCode} [{string.Join(", ", list.Data)}]");
var added = await JsonRequest.Post<string>(url + "batteries", "BB-1004");
Console.WriteLine($"JsonRequest.Post /batteries             -> {added.StatusCode} {added.Data}");
// BB-1001 is in the list, so the server removes and echoes it.
var deleted = await JsonRequest.Delete<string>(url + "batteries/BB-1001");
Console.WriteLine($"JsonRequest.Delete /batteries/BB-1001   -> {deleted.StatusCode} {deleted.Data}");
// BB-9999 is absent, so the server answers 404 with body null, and "(no data)" is printed when
// Data comes back null.
var missing = await JsonRequest.Delete<string>(url + "batteries/BB-9999");
Console.WriteLine($"JsonRequest.Delete /batteries/BB-9999   -> {missing.StatusCode} {missing.Data ?? "(no data)"}");

var cache = new Cache();
var shortPolicy = new CachePolicy();
shortPolicy.SetExpirationFromNow(TimeSpan.FromMilliseconds(200));
// Two entries go into the "batteries" region, the second with a 200 ms expiration; "yesterday"
// gets an expiration already a day in the past.
cache.Add("list", list.Data, "batteries");
cache.Add("last", added.Data, "batteries", shortPolicy);
cache.Add("yesterday", "old report", cachePolicy: new CachePolicy(DateTime.Now.AddDays(-1)));
Console.WriteLine($"Cache: count={cache.Count()} region 'batteries' has {cache.GetRegion("batteries").Count} items, last={cache.Get<string>("last")}");
cache.Flush();
Console.WriteLine($"Cache.Flush now -> count={cache.Count()} (yesterday expired: {cache.Get("yesterday") == null})");
// 300 ms exceeds the 200 ms expiration of "last", so the second Flush can drop it.
Thread.Sleep(300);
cache.Flush();
Console.WriteLine($"Cache.Flush after 0.3 s -> count={cache.Count()} (last expired: {cache.Get("last") == null})");

var order = Enumerable.Range(1, 10).ToList();
// The result is printed from the same list, so Shuffle reorders it in place; the order differs
// from run to run.
order.Shuffle();
Console.WriteLine("Shuffle 1..10 -> " + string.Join(" ", order));
listener.Close();
