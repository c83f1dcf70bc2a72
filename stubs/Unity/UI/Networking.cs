// Stand-in for Unity's UnityEngine.Networking (not Unity's code): UnityWebRequest doing real HTTP GETs with
// System.Net.Http.HttpClient on a background task; the operation's isDone turns true when the answer is in.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Imitates UnityWebRequest GETs: SendWebRequest returns an operation at once, a background
    /// task then fills the response code, bytes, error and result and sets isDone, and
    /// DownloadHandlerTexture decodes those bytes into a Texture2D.
    /// </summary>
    public class DownloadHandler
    {
        internal byte[] bytes;
        public byte[] data => bytes;
        public string text => bytes == null ? null : System.Text.Encoding.UTF8.GetString(bytes);
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public static Texture2D GetContent(UnityWebRequest www)
        {
            Texture2D texture = new Texture2D(2, 2);
            ImageConversion.LoadImage(texture, www.downloadHandler.data);
            return texture;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        static readonly HttpClient client = new HttpClient();

        public string url;
        public DownloadHandler downloadHandler = new DownloadHandler();
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;

        public UnityWebRequest(string url) { this.url = url; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation();
            Task.Run(async () =>
            {
                try
                {
                    using HttpResponseMessage response = await client.GetAsync(url);
                    responseCode = (long)response.StatusCode;
                    downloadHandler.bytes = await response.Content.ReadAsByteArrayAsync();
                    if (response.IsSuccessStatusCode) result = Result.Success;
                    else { error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase; result = Result.ProtocolError; }
                }
                catch (Exception e)
                {
                    error = e.InnerException?.Message ?? e.Message;
                    result = Result.ConnectionError;
                }
                System.Threading.Thread.MemoryBarrier();
                op.isDone = true;
            });
            return op;
        }

        /// <summary>
        /// An empty body in this stub; Unity's Dispose frees the request's native resources.
        /// </summary>
        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerTexture() };
    }
}
