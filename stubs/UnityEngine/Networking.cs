/*
 * Stand-in for the Unity engine's web requests (the engine can't be had here and is not rebuilt):
 * each request really goes out over HTTP on a background thread. When UNITY_WEB_ORIGIN is set,
 * its scheme, host and port replace the request's, path and query kept.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        volatile bool done;

        public bool isDone { get => done; internal set => done = value; }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class DownloadHandler
    {
        internal byte[] data = new byte[0];

        public string text => Encoding.UTF8.GetString(data);
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        readonly string url, method, form;

        // Seconds; 0 waits as long as the request takes.
        public int timeout;

        public Result result { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        UnityWebRequest(string url, string method, string form)
        {
            this.url = url;
            this.method = method;
            this.form = form;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", null);

        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(uri, "POST", formData.data);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            new Thread(() => { Send(); operation.isDone = true; }) { IsBackground = true }.Start();
            return operation;
        }

        void Send()
        {
            try
            {
                var uri = new Uri(url);
                string origin = Environment.GetEnvironmentVariable("UNITY_WEB_ORIGIN");
                if (!string.IsNullOrEmpty(origin)) uri = new Uri(new Uri(origin), uri.PathAndQuery);

                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = method;
                if (timeout > 0) request.Timeout = timeout * 1000;
                if (form != null)
                {
                    request.ContentType = "application/x-www-form-urlencoded";
                    byte[] body = Encoding.UTF8.GetBytes(form);
                    using (Stream stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
                }
                using (var response = (HttpWebResponse)request.GetResponse()) Read(response);
                result = Result.Success;
            }
            catch (WebException e) when (e.Response is HttpWebResponse response)
            {
                Read(response);
                error = $"HTTP/1.1 {(int)response.StatusCode} {response.StatusDescription}";
                result = Result.ProtocolError;
            }
            catch (Exception e)
            {
                error = "Cannot connect to destination host: " + e.Message;
                result = Result.ConnectionError;
            }
        }

        void Read(HttpWebResponse response)
        {
            using (var copy = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(copy);
                downloadHandler.data = copy.ToArray();
            }
        }

        /// <summary>
        /// Dispose frees nothing in this stub, unlike Unity, where it releases the request's native
        /// resources.
        /// </summary>
        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => UnityWebRequest.Get(uri);
    }

    public static class DownloadHandlerTexture
    {
        // Width and height come from the downloaded PNG's header.
        public static Texture2D GetContent(UnityWebRequest www)
        {
            // Only PNG is recognised, and only its size is read, with no pixels decoded; Unity's
            // handler also decodes JPG and fills the texture with its pixels.
            byte[] d = www.downloadHandler.data;
            if (d.Length < 24 || d[1] != 'P' || d[2] != 'N' || d[3] != 'G') return null;
            return new Texture2D(d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19], d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23]);
        }
    }
}
