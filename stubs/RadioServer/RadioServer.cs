// Stand-in for the radio's servers, which cannot be reached from here: the HTTP show-info API and
// the WebSocket playlist that TalraRen calls, on 127.0.0.1. It answers from a data file (a daily
// schedule of shows and a list of items per channel) and the clock: the show on air now and the
// next one, and the channel's items played in turn, one after another, since the Unix epoch.
//   RadioServer <port> [data file]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace RadioStandIn
{
    public class Show
    {
        public string Begin { get; set; }
        public string Caption { get; set; }
        public string Url { get; set; }
        [JsonPropertyName("leading_image")]
        public string LeadingImage { get; set; }
        public string Content { get; set; }
    }

    public class Track
    {
        public string Artist { get; set; }
        public string Title { get; set; }
        public int Type { get; set; }
        public double Length { get; set; }
    }

    public class Channel
    {
        public List<Show> Shows { get; set; }
        public List<Track> Tracks { get; set; }
    }

    public class RadioServer : IDisposable
    {
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        readonly Dictionary<string, Channel> _channels;
        readonly HttpListener _listener = new HttpListener();

        public RadioServer(string dataFile, int port)
        {
            _channels = JsonSerializer.Deserialize<Dictionary<string, Channel>>(File.ReadAllText(dataFile), Options);
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public static void Main(string[] args)
        {
            var dataFile = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "radio.json");
            using var server = new RadioServer(dataFile, int.Parse(args[0]));
            server.Start();
            Console.WriteLine($"Radio server on 127.0.0.1:{args[0]}, data from {dataFile}");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    var context = await _listener.GetContextAsync();
                    _ = Task.Run(() => Serve(context));
                }
            });
        }

        public void Dispose()
        {
            _listener.Close();
        }

        async Task Serve(HttpListenerContext context)
        {
            try
            {
                if (context.Request.Url.AbsolutePath == "/ws/" && context.Request.IsWebSocketRequest)
                {
                    var webSocket = (await context.AcceptWebSocketAsync(null)).WebSocket;
                    await new Listener(this, webSocket).Run();
                }
                else if (context.Request.Url.AbsolutePath == "/api/stream/" && context.Request.HttpMethod == "POST")
                {
                    // The fields are read from a form-encoded body only, as a form parser does.
                    var body = context.Request.ContentType?.StartsWith("application/x-www-form-urlencoded") == true
                        ? await new StreamReader(context.Request.InputStream).ReadToEndAsync()
                        : "";
                    var form = body.Split('&').Select(pair => pair.Split('=', 2))
                        .ToDictionary(pair => WebUtility.UrlDecode(pair[0]), pair => pair.Length > 1 ? WebUtility.UrlDecode(pair[1]) : "");
                    if (!form.TryGetValue("command", out var command) || command != "get_stream_info")
                        await Reply(context, 400, new { error = "unknown command" });
                    else if (!form.TryGetValue("channel", out var slug) || !_channels.TryGetValue(slug, out var channel))
                        await Reply(context, 404, new { error = "unknown channel" });
                    else
                        await Reply(context, 200, new { show = ShowsOnAir(channel, DateTime.Now) });
                }
                else
                {
                    await Reply(context, 404, new { error = "not found" });
                }
            }
            catch (Exception exception) when (exception is HttpListenerException || exception is WebSocketException || exception is IOException)
            {
                // The app went away mid-request.
            }
        }

        static async Task Reply(HttpListenerContext context, int status, object body)
        {
            var bytes = JsonSerializer.SerializeToUtf8Bytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }

        /// <summary>
        /// The show on air at the given local time and the one after it; each show runs until the
        /// next one of the daily schedule begins.
        /// </summary>
        public static object ShowsOnAir(Channel channel, DateTime now)
        {
            var schedule = channel.Shows
                .Select(show => (show, begin: TimeSpan.ParseExact(show.Begin, "hh\\:mm", CultureInfo.InvariantCulture)))
                .OrderBy(entry => entry.begin).ToList();
            // Yesterday's last show is on air before today's first one begins.
            var index = schedule.FindLastIndex(entry => entry.begin <= now.TimeOfDay);
            var day = index < 0 ? now.Date.AddDays(-1) : now.Date;
            index = index < 0 ? schedule.Count - 1 : index;

            object Entry(int position)
            {
                var (show, begin) = schedule[position % schedule.Count];
                var start = day.AddDays(position / schedule.Count).Add(begin);
                var next = position + 1;
                var end = day.AddDays(next / schedule.Count).Add(schedule[next % schedule.Count].begin);
                return new
                {
                    leading_image = show.LeadingImage,
                    begin = start.ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture),
                    end = end.ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture),
                    url = show.Url,
                    content = show.Content,
                    caption = show.Caption
                };
            }

            return new { current = Entry(index), next = Entry(index + 1) };
        }

        /// <summary>
        /// The channel's items, played in turn since the Unix epoch: the one playing at the given
        /// time first, then those before it, at most limit of them.
        /// </summary>
        public static List<object> Playlist(Channel channel, double unixSeconds, int limit)
        {
            var playing = PlayingAt(channel, unixSeconds);
            return Enumerable.Range(0, (int)Math.Min(limit, playing + 1)).Select(back => Item(channel, playing - back)).ToList();
        }

        /// <summary>
        /// The number of the item playing at the given time, counted from the first item at the
        /// Unix epoch.
        /// </summary>
        static long PlayingAt(Channel channel, double unixSeconds)
        {
            var cycle = channel.Tracks.Sum(track => track.Length);
            var rounds = (long)Math.Floor(unixSeconds / cycle);
            var offset = unixSeconds - rounds * cycle;
            var index = 0;
            while (index < channel.Tracks.Count - 1 && offset >= channel.Tracks[index].Length)
                offset -= channel.Tracks[index++].Length;
            return rounds * channel.Tracks.Count + index;
        }

        static double StartOf(Channel channel, long number)
        {
            var count = channel.Tracks.Count;
            return number / count * channel.Tracks.Sum(track => track.Length)
                   + channel.Tracks.Take((int)(number % count)).Sum(track => track.Length);
        }

        static object Item(Channel channel, long number)
        {
            var track = channel.Tracks[(int)(number % channel.Tracks.Count)];
            return new { type = track.Type, artist = track.Artist, timestamp = StartOf(channel, number), id = number, title = track.Title };
        }

        /// <summary>
        /// One app's socket: its subscription, its playlist requests and the updates it is sent.
        /// </summary>
        class Listener
        {
            readonly RadioServer _server;
            readonly WebSocket _webSocket;
            readonly SemaphoreSlim _sending = new SemaphoreSlim(1);
            CancellationTokenSource _subscription = new CancellationTokenSource();

            public Listener(RadioServer server, WebSocket webSocket)
            {
                _server = server;
                _webSocket = webSocket;
            }

            public async Task Run()
            {
                var buffer = new byte[65536];
                try
                {
                    while (_webSocket.State == WebSocketState.Open)
                    {
                        using var message = new MemoryStream();
                        WebSocketReceiveResult result;
                        do
                        {
                            result = await _webSocket.ReceiveAsync(buffer, CancellationToken.None);
                            message.Write(buffer, 0, result.Count);
                        } while (!result.EndOfMessage);

                        if (result.MessageType == WebSocketMessageType.Close)
                            break;
                        await Handle(JsonDocument.Parse(message.ToArray()).RootElement);
                    }
                }
                finally
                {
                    _subscription.Cancel();
                }
            }

            async Task Handle(JsonElement request)
            {
                Channel channel;
                switch (request.GetProperty("cmd").GetString())
                {
                    case "set_program_channel":
                        _subscription.Cancel();
                        _subscription = new CancellationTokenSource();
                        if (_server._channels.TryGetValue(request.GetProperty("data").GetString() ?? "", out channel))
                            _ = SendUpdates(channel, _subscription.Token);
                        break;
                    case "get_playlist":
                        var items = _server._channels.TryGetValue(request.GetProperty("channel").GetString() ?? "", out channel)
                            ? Playlist(channel, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0, request.GetProperty("limit").GetInt32())
                            : new List<object>();
                        await Send("on_get_playlist", items);
                        break;
                }
            }

            /// <summary>
            /// Sends each item of the subscribed channel when it starts, until the subscription changes.
            /// </summary>
            async Task SendUpdates(Channel channel, CancellationToken cancellation)
            {
                try
                {
                    while (!cancellation.IsCancellationRequested)
                    {
                        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;
                        var next = PlayingAt(channel, now) + 1;
                        await Task.Delay(TimeSpan.FromSeconds(StartOf(channel, next) - now + 0.01), cancellation);
                        await Send("on_playlist_update", new List<object> { Item(channel, next) });
                    }
                }
                catch (Exception exception) when (exception is OperationCanceledException || exception is WebSocketException || exception is ObjectDisposedException)
                {
                    // Unsubscribed, or the app closed the socket.
                }
            }

            async Task Send(string command, List<object> items)
            {
                var bytes = JsonSerializer.SerializeToUtf8Bytes(new { cmd = command, data = new { items } });
                await _sending.WaitAsync();
                try
                {
                    await _webSocket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None);
                }
                finally
                {
                    _sending.Release();
                }
            }
        }
    }
}
