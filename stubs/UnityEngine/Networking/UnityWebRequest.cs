// Stand-in for part of the game engine (UnityEngine.Networking): web requests, done for real through .NET on a worker thread.
using System;
using System.Net;
using System.Threading;

namespace UnityEngine.Networking
{
    /// <summary>
    /// SendWebRequest runs the request on a background thread through HttpWebRequest. HTTP error
    /// statuses still fill responseCode, error and the body, while other failures set
    /// isNetworkError. The operation reports isDone only after the worker has stored every result.
    /// </summary>
    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; } = new byte[0];
        public string text => System.Text.Encoding.UTF8.GetString(data ?? new byte[0]);
        public bool isDone { get; internal set; }

        public void Dispose()
        {
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        volatile bool finished;

        // Finished on the worker thread; completion (and the completed event) is seen on the main thread.
        public override bool isDone
        {
            get
            {
                if (finished)
                {
                    Finish();
                }
                return finished;
            }
        }

        internal void Done()
        {
            finished = true;
        }
    }

    public class UnityWebRequest : IDisposable
    {
        public string url { get; set; }
        public string method { get; set; } = "GET";
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public bool isDone => op != null && op.isDone;

        UnityWebRequestAsyncOperation op;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            op = new UnityWebRequestAsyncOperation { webRequest = this };
            new Thread(Run) { IsBackground = true }.Start();
            return op;
        }

        void Run()
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = method;
                HttpWebResponse resp;
                try
                {
                    resp = (HttpWebResponse)req.GetResponse();
                }
                catch (WebException e) when (e.Response is HttpWebResponse r)
                {
                    resp = r;
                }
                using (resp)
                {
                    responseCode = (long)resp.StatusCode;
                    if (responseCode >= 400)
                    {
                        error = "HTTP/1.1 " + responseCode + " " + resp.StatusDescription;
                    }
                    var ms = new System.IO.MemoryStream();
                    resp.GetResponseStream().CopyTo(ms);
                    if (downloadHandler != null)
                    {
                        downloadHandler.data = ms.ToArray();
                    }
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e.Message;
            }
            if (downloadHandler != null)
            {
                downloadHandler.isDone = true;
            }
            op.Done();
        }

        /// <summary>
        /// Does nothing in this stub; in Unity, Dispose releases the request and its native
        /// resources.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
