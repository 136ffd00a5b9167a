// Stand-in for UnityEngine.Networking: UnityWebRequest sends real HTTP with HttpClient. The request
// completes on a worker thread, so coroutine callers (yield on the operation) and busy-wait callers
// (while result == InProgress) both work; a coroutine that yields on a request holds its frame until
// the reply is in, so the simulated clock does not run ahead of the network.
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Dispose here frees nothing and stops no request, unlike Unity's UnityWebRequest.Dispose,
    /// which releases the request and by default its handlers.
    /// </summary>
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_data;
        public byte[] data => m_data;
        public string text => m_data == null ? null : Encoding.UTF8.GetString(m_data);
        public bool isDone { get; internal set; }
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] m_data;
        public byte[] data => m_data;
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_data = data; }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        internal System.Threading.Tasks.Task m_task;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";
        static readonly HttpClient s_client = new HttpClient();
        readonly System.Collections.Generic.Dictionary<string, string> m_headers = new System.Collections.Generic.Dictionary<string, string>();
        volatile int m_result = -1;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone => m_result > 0;
        public Result result => m_result < 0 ? Result.InProgress : (Result)m_result;


        public void SetRequestHeader(string name, string value) => m_headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            // A second call on the same request here simply starts a new HTTP send. Unity refuses
            // to send a UnityWebRequest that has already been sent.
            m_result = -1;
            op.m_task = Task.Run(async () =>
            {
                try
                {
                    var msg = new HttpRequestMessage(new HttpMethod(method), url);
                    if (uploadHandler?.m_data != null)
                    {
                        msg.Content = new ByteArrayContent(uploadHandler.m_data);
                        if (!string.IsNullOrEmpty(uploadHandler.contentType)) msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                    }
                    foreach (var h in m_headers)
                    {
                        if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) { if (msg.Content != null) { msg.Content.Headers.Remove("Content-Type"); msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value); } }
                        else msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    // A timeout of 0 is turned into a 30-second limit here. In Unity, a timeout of
                    // 0, which is the default, applies no timeout at all.
                    using var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(timeout > 0 ? timeout : 30));
                    HttpResponseMessage resp = await s_client.SendAsync(msg, cts.Token);
                    byte[] body = await resp.Content.ReadAsByteArrayAsync();
                    responseCode = (long)resp.StatusCode;
                    if (downloadHandler != null) { downloadHandler.m_data = body; downloadHandler.isDone = true; }
                    if (!resp.IsSuccessStatusCode) error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase;
                    m_result = (int)(resp.IsSuccessStatusCode ? Result.Success : Result.ProtocolError);
                }
                catch (Exception e)
                {
                    error = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host";
                    responseCode = 0;
                    m_result = (int)Result.ConnectionError;
                }
                // Only isDone and progress are set here. Complete() is not called, so handlers on
                // the operation's completed event never run in this stub, unlike Unity, which
                // raises completed when the request finishes.
                op.isDone = true;
                op.progress = 1f;
            });
            return op;
        }

        public void Dispose() { }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    /// <summary>Writes one JSON line per event to analytics.log in the data folder.</summary>
    public static class AnalyticsEvent
    {
        public static AnalyticsResult Write(string name, System.Collections.Generic.IDictionary<string, object> data)
        {
            var line = new System.Collections.Generic.Dictionary<string, object> { ["event"] = name };
            if (data != null) foreach (var p in data) line[p.Key] = p.Value is Enum e ? e.ToString() : p.Value;
            System.IO.File.AppendAllText(System.IO.Path.Combine(Application.persistentDataPath, "analytics.log"), Newtonsoft.Json.JsonConvert.SerializeObject(line) + "\n");
            return AnalyticsResult.Ok;
        }

        static System.Collections.Generic.IDictionary<string, object> With(string key, object value, System.Collections.Generic.IDictionary<string, object> data)
        {
            var d = new System.Collections.Generic.Dictionary<string, object> { [key] = value };
            if (data != null) foreach (var p in data) d[p.Key] = p.Value;
            return d;
        }

        public static AnalyticsResult GameStart(System.Collections.Generic.IDictionary<string, object> eventData = null) => Write("game_start", eventData);
        public static AnalyticsResult LevelComplete(string levelName, System.Collections.Generic.IDictionary<string, object> eventData = null) => Write("level_complete", With("level_name", levelName, eventData));
        public static AnalyticsResult LevelFail(string levelName, System.Collections.Generic.IDictionary<string, object> eventData = null) => Write("level_fail", With("level_name", levelName, eventData));
        public static AnalyticsResult LevelQuit(string levelName, System.Collections.Generic.IDictionary<string, object> eventData = null) => Write("level_quit", With("level_name", levelName, eventData));
        public static AnalyticsResult Custom(string customEventName, System.Collections.Generic.IDictionary<string, object> eventData = null) => Write(customEventName, eventData);
    }
}

namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        /// <summary>
        /// The layer name and sortingLayerID are independent fields here, so setting one does not
        /// change the other. In Unity, the two name and number the same sorting layer.
        /// </summary>
        public string sortingLayerName { get; set; } = "Default";
    }
}
