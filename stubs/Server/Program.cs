// Stand-in for the game's backend, which is not here and is not rebuilt: a small HttpListener
// program on 127.0.0.1 that answers what the game's own HTTP code sends and reads. The document
// service (login, version list, the six document exports) serves the JSON files in data/; the
// leaderboard keeps every posted score per level and answers each level's rank among them; the
// feedback endpoint keeps each post. User name, password and feedback key come from data/config.json.
//   dotnet run --project stubs/Server -- [PORT]     (default 5080)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StandIn
{
    public sealed class Server : IDisposable
    {
        public const int DefaultPort = 5080;

        public sealed class Config
        {
            public string username { get; set; }
            public string password { get; set; }
            public string feedbackApiKey { get; set; }
        }

        readonly HttpListener m_listener = new HttpListener();
        readonly string m_dataDir;
        readonly HashSet<string> m_tokens = new HashSet<string>();
        readonly Dictionary<string, List<int>> m_scores = new Dictionary<string, List<int>>();

        public Config Settings { get; }
        /// <summary>The feedback posts received, as sent.</summary>
        public List<string> Feedback { get; } = new List<string>();
        public string Address { get; }

        public Server(int port, string dataDir = null)
        {
            m_dataDir = dataDir ?? Path.Combine(AppContext.BaseDirectory, "data");
            Settings = JsonSerializer.Deserialize<Config>(File.ReadAllText(Path.Combine(m_dataDir, "config.json")));
            Address = $"http://127.0.0.1:{port}";
            m_listener.Prefixes.Add(Address + "/");
        }

        public void Start()
        {
            m_listener.Start();
            new System.Threading.Thread(() =>
            {
                while (m_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = m_listener.GetContext(); } catch { return; }
                    Answer(context);
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() => m_listener.Close();

        void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            string path = request.Url.AbsolutePath.Trim('/');
            int status = 200;
            string reply;
            try
            {
                if (path == "login" && request.HttpMethod == "POST") reply = Login(body, ref status);
                else if (path.StartsWith("documents/") && request.HttpMethod == "GET")
                {
                    string file = Path.Combine(m_dataDir, path.Substring("documents/".Length) + ".json");
                    if (!m_tokens.Contains(request.Headers["X-Authorization"] ?? "")) { status = 401; reply = Message("unauthorized"); }
                    else if (!File.Exists(file)) { status = 404; reply = Message("not found"); }
                    else reply = File.ReadAllText(file);
                }
                else if (path == "leaderboard" && request.HttpMethod == "POST") reply = Leaderboard(body);
                else if (path == "feedback" && request.HttpMethod == "POST")
                {
                    if (request.Headers["Api-key"] != Settings.feedbackApiKey) { status = 401; reply = Message("wrong api key"); }
                    else { JsonNode.Parse(body); Feedback.Add(body); Console.WriteLine("feedback: " + body); reply = "{\"success\":true}"; }
                }
                else { status = 404; reply = Message("not found"); }
            }
            catch (JsonException) { status = 400; reply = Message("bad request"); }

            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        static string Message(string text) => new JsonObject { ["message"] = text }.ToJsonString();

        string Login(string body, ref int status)
        {
            JsonNode login = JsonNode.Parse(body);
            if ((string)login["username"] != Settings.username || (string)login["password"] != Settings.password)
            {
                status = 401;
                return Message("wrong user name or password");
            }
            string token = Guid.NewGuid().ToString("N");
            m_tokens.Add(token);
            return new JsonObject { ["JWT"] = token }.ToJsonString();
        }

        /// <summary>Keeps each level's score and answers its rank among all the scores kept, as "rank/total".</summary>
        string Leaderboard(string body)
        {
            JsonNode post = JsonNode.Parse(body);
            var ranks = new JsonArray();
            foreach (JsonNode entry in post["levelScore"].AsArray())
            {
                string level = (string)entry["level"];
                int score = (int)entry["score"];
                if (!m_scores.TryGetValue(level, out List<int> scores)) m_scores[level] = scores = new List<int>();
                scores.Add(score);
                ranks.Add(new JsonObject { ["level"] = level, ["rank"] = $"{1 + scores.Count(s => s > score)}/{scores.Count}" });
            }
            return new JsonObject
            {
                ["appId"] = (string)post["appId"],
                ["sessionId"] = (string)post["sessionId"],
                ["userUniqueId"] = (string)post["userUniqueId"],
                ["rank"] = ranks
            }.ToJsonString();
        }

        public static void Main(string[] args)
        {
            using var server = new Server(args.Length > 0 ? int.Parse(args[0]) : DefaultPort);
            server.Start();
            Console.WriteLine($"stand-in server on {server.Address}; Ctrl+C ends it");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
