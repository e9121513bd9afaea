// Stands in for the game's online scoreboard server (which cannot be had here), written for this project:
// keeps scores in memory per mode and player id and serves them over HTTP on the loopback interface.
//
// Routes (JSON, UTF-8; a page is {"page":N,"last":bool,"scores":[{"score","time","name","self"}]}, 0-based,
// rows in the game's order (score descending, then time descending), the asking player's rows with self true):
//   POST   {Url}scores/{mode}                      body {"id","name","score","time"}  -> the page holding the posted score
//   GET    {Url}scores/{mode}?id=ID&page=N         -> page N (empty past the end)
//   GET    {Url}scores/{mode}?id=ID&position=home  -> the page holding ID's best score (page 0 if none)
//   DELETE {Url}scores?id=ID                       -> deletes ID's scores in every mode, answers {"deleted":count}
// Bad requests get 400, unknown routes 404, other methods 405.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

public sealed class ScoreboardServer : IDisposable
{
    class Entry { public string id; public string name; public int score; public int time; }
    class Row { public int score; public int time; public string name; public bool self; }
    class Page { public int page; public bool last; public Row[] scores; }
    class Deleted { public int deleted; }

    static readonly JsonSerializerOptions _Json = new JsonSerializerOptions { IncludeFields = true };

    readonly int _pageSize;
    // Per mode, every player's scores, kept in order.
    readonly Dictionary<string, List<Entry>> _scores = new Dictionary<string, List<Entry>>();
    HttpListener _listener;
    Task _loop;

    public ScoreboardServer(int pageSize = 10)
    {
        if (pageSize < 1) throw new ArgumentOutOfRangeException(nameof(pageSize));
        _pageSize = pageSize;
    }

    // The base address, "http://127.0.0.1:PORT/", once started.
    public string Url { get; private set; }

    // Listens on the given loopback port, or on a free one when 0.
    public void Start(int port = 0)
    {
        if (_listener != null) throw new InvalidOperationException("The scoreboard server is already running.");
        for (int attempt = 1; ; attempt++) {
            int chosen = port != 0 ? port : FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + chosen + "/");
            try {
                listener.Start();
            }
            catch (HttpListenerException) when (port == 0 && attempt < 5) {
                listener.Close();
                continue;
            }
            _listener = listener;
            Url = "http://127.0.0.1:" + chosen + "/";
            break;
        }
        var running = _listener;
        _loop = Task.Run(() => Serve(running));
    }

    public void Stop()
    {
        var listener = _listener;
        if (listener == null) return;
        _listener = null;
        Url = null;
        listener.Close();
        try { _loop.Wait(); } catch (AggregateException) { }
    }

    public void Dispose() => Stop();

    static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    async Task Serve(HttpListener listener)
    {
        while (true) {
            HttpListenerContext context;
            try {
                context = await listener.GetContextAsync();
            }
            catch (Exception) {
                if (!listener.IsListening) return;
                continue;
            }
            _ = Task.Run(() => Handle(context));
        }
    }

    void Handle(HttpListenerContext context)
    {
        var response = context.Response;
        try {
            int status = 200;
            object answer;
            try {
                answer = Answer(context.Request, ref status);
            }
            catch (Exception exception) {
                status = exception is JsonException || exception is FormatException ? 400 : 500;
                answer = null;
            }
            var body = Encoding.UTF8.GetBytes(answer == null ? "" : JsonSerializer.Serialize(answer, answer.GetType(), _Json));
            response.StatusCode = status;
            response.ContentType = "application/json";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
        catch (Exception) {
            // The client went away or the server stopped.
            response.Abort();
        }
    }

    object Answer(HttpListenerRequest request, ref int status)
    {
        var path = request.Url.AbsolutePath.Trim('/').Split('/');
        string id = request.QueryString["id"] ?? "";
        if (path[0] != "scores" || path.Length > 2) {
            status = 404;
            return null;
        }

        if (path.Length == 1) {
            if (request.HttpMethod != "DELETE") {
                status = 405;
                return null;
            }
            if (id.Length == 0) throw new FormatException("No player id.");
            int deleted = 0;
            lock (_scores) {
                foreach (var list in _scores.Values) deleted += list.RemoveAll(entry => entry.id == id);
            }
            return new Deleted { deleted = deleted };
        }

        string mode = Uri.UnescapeDataString(path[1]);
        if (request.HttpMethod == "POST") {
            Entry posted;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) {
                posted = JsonSerializer.Deserialize<Entry>(reader.ReadToEnd(), _Json);
            }
            if (posted == null || string.IsNullOrEmpty(posted.id)) throw new FormatException("No player id.");
            posted.name ??= "";
            lock (_scores) {
                if (!_scores.TryGetValue(mode, out var list)) _scores[mode] = list = new List<Entry>();
                // After the scores it does not beat, as the game's own table does.
                int index = list.FindIndex(entry => Compare(posted, entry) < 0);
                if (index < 0) index = list.Count;
                list.Insert(index, posted);
                return PageOf(list, index / _pageSize, posted.id);
            }
        }
        if (request.HttpMethod == "GET") {
            lock (_scores) {
                _scores.TryGetValue(mode, out var list);
                list ??= new List<Entry>();
                int page;
                if (request.QueryString["position"] == "home") {
                    page = Math.Max(0, list.FindIndex(entry => entry.id == id)) / _pageSize;
                }
                else if (!int.TryParse(request.QueryString["page"] ?? "0", out page)) {
                    throw new FormatException("Bad page number.");
                }
                page = Math.Max(0, page);
                return PageOf(list, page, id);
            }
        }
        status = 405;
        return null;
    }

    Page PageOf(List<Entry> list, int page, string id)
    {
        int first = (int)Math.Min(list.Count, (long)page * _pageSize);
        var rows = list.Skip(first).Take(_pageSize)
            .Select(entry => new Row { score = entry.score, time = entry.time, name = entry.name, self = id.Length > 0 && entry.id == id });
        return new Page { page = page, last = first + _pageSize >= list.Count, scores = rows.ToArray() };
    }

    // As HighScore.Compare in the game: the higher score first, then the later time.
    static int Compare(Entry a, Entry b)
    {
        if (a.score != b.score) return a.score > b.score ? -1 : 1;
        if (a.time != b.time) return a.time > b.time ? -1 : 1;
        return 0;
    }
}
