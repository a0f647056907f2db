// Stand-in for the engine's web requests (UnityEngine.Networking UnityWebRequest,
// UnityWebRequestTexture, DownloadHandler, DownloadHandlerTexture, and UnityEngine WWW): real HTTP GETs
// made with HttpClient on a task; a coroutine waits until the request is done. A downloaded texture
// gets its width and height from the PNG or JPEG header (no decoding). The environment variable
// GAME_URL_REDIRECT="host=address:port" sends every request for that host to http://address:port
// instead, same path and query (more pairs separated by ';').
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    internal sealed class WebResponse
    {
        public long status;
        public string reason, networkError;
        public byte[] data;
    }

    internal static class WebFetch
    {
        public const string RedirectVariable = "GAME_URL_REDIRECT";
        /// <summary>
        /// Every request is capped at 60 seconds, whereas Unity's requests have no timeout unless
        /// one is set.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        // The address to ask: with http:// when no scheme is given, and the redirect applied.
        internal static Uri Resolve(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || uri.IsFile && !url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                if (!Uri.TryCreate("http://" + url, UriKind.Absolute, out uri)) return null;
            foreach (string pair in (Environment.GetEnvironmentVariable(RedirectVariable) ?? "").Split(';'))
            {
                string[] kv = pair.Split('=', 2);
                if (kv.Length == 2 && kv[0].Trim().Equals(uri.Host, StringComparison.OrdinalIgnoreCase))
                    return new Uri("http://" + kv[1].Trim() + uri.PathAndQuery);
            }
            return uri;
        }

        internal static Task<WebResponse> Get(string url) => Task.Run(async () =>
        {
            var r = new WebResponse();
            Uri uri = Resolve(url ?? "");
            if (uri == null) { r.networkError = "Malformed URL"; return r; }
            try
            {
                using (HttpResponseMessage resp = await client.GetAsync(uri))
                {
                    r.status = (long)resp.StatusCode;
                    r.reason = resp.ReasonPhrase;
                    r.data = await resp.Content.ReadAsByteArrayAsync();
                }
            }
            catch (HttpRequestException e)
            {
                r.networkError = e.HttpRequestError == HttpRequestError.NameResolutionError ? "Cannot resolve destination host" : "Cannot connect to destination host";
            }
            catch (TaskCanceledException) { r.networkError = "Request timeout"; }
            catch (NotSupportedException) { r.networkError = "Unsupported Protocol"; }
            catch (Exception e) { r.networkError = e.Message; }
            return r;
        });

        internal static string Text(byte[] data) => data == null ? "" : Encoding.UTF8.GetString(data).TrimStart('\uFEFF');

        // Width and height from a PNG or JPEG header.
        internal static bool ImageSize(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (d == null) return false;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                width = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                height = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return true;
            }
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            int i = 2;
            while (i + 8 < d.Length)
            {
                if (d[i] != 0xFF) { i++; continue; }
                byte m = d[i + 1];
                if (m == 0xFF) { i++; continue; }
                if (m == 0x01 || (m >= 0xD0 && m <= 0xD8)) { i += 2; continue; }
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                {
                    height = (d[i + 5] << 8) | d[i + 6];
                    width = (d[i + 7] << 8) | d[i + 8];
                    return true;
                }
                i += 2 + ((d[i + 2] << 8) | d[i + 3]);
            }
            return false;
        }
    }

    public class UnityWebRequest : IDisposable
    {
        Task<WebResponse> task;
        WebResponse done;

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; }

        public UnityWebRequest(string url) { this.url = url; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (task != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be altered");
            task = WebFetch.Get(url);
            return new UnityWebRequestAsyncOperation(this);
        }

        // The response once the request finished; the download handler receives the body then.
        WebResponse Response
        {
            get
            {
                // The response, and the body for the download handler, arrive only when one of
                // these properties is first read after the task ends, not as bytes come in as in
                // Unity; the body is handed over for HTTP error codes too.
                if (done == null && task != null && task.IsCompleted)
                {
                    done = task.Result;
                    if (done.networkError == null) downloadHandler?.Receive(done.data, url);
                }
                return done;
            }
        }

        public bool isDone => Response != null;
        public bool isNetworkError => Response?.networkError != null;
        public bool isHttpError => Response != null && Response.networkError == null && Response.status >= 400;
        public string error => isNetworkError ? done.networkError : isHttpError ? $"HTTP/1.1 {done.status} {done.reason}" : null;

        /// <summary>
        /// Does nothing here, so the request task keeps running, while Unity's Dispose releases the
        /// request's resources.
        /// </summary>
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public override bool isDone => webRequest.isDone;
    }

    public class DownloadHandler
    {
        byte[] m_Data;

        public byte[] data => m_Data;
        public string text => WebFetch.Text(m_Data);

        internal virtual void Receive(byte[] data, string url) { m_Data = data; }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D m_Texture;

        // Sized from the image header; data that is no PNG or JPEG gives the engine's 8x8 stand-in.
        internal override void Receive(byte[] data, string url)
        {
            base.Receive(data, url);
            if (!WebFetch.ImageSize(data, out int w, out int h)) w = h = 8;
            m_Texture = new Texture2D(w, h) { name = url };
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            if (!(www.downloadHandler is DownloadHandlerTexture handler)) throw new InvalidOperationException("The request has no texture download handler");
            return www.isDone ? handler.m_Texture : null;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerTexture() };
    }
}

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly System.Threading.Tasks.Task<Networking.WebResponse> task;

        public WWW(string url)
        {
            this.url = url;
            task = Networking.WebFetch.Get(url);
        }

        public string url { get; }
        public bool isDone => task.IsCompleted;
        public override bool keepWaiting => !isDone;

        // Null on success; otherwise what went wrong, e.g. "404 Not Found".
        public string error
        {
            get
            {
                if (!isDone) return null;
                var r = task.Result;
                return r.networkError ?? (r.status >= 400 ? $"{r.status} {r.reason}" : null);
            }
        }

        public string text => isDone ? Networking.WebFetch.Text(task.Result.data) : "";

        /// <summary>
        /// Also does nothing; the fetch goes on after Dispose.
        /// </summary>
        public void Dispose() { }
    }
}
