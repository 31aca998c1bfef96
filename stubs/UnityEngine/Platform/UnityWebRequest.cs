// Stand-in for UnityEngine.Networking (UnityWebRequest and its handlers) and UnityEngine.WWWForm: a file:// address or local path is read from disk; any other address fails as when offline. A sent request completes at the next frame start.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<(string field, byte[] data, string fileName, string mimeType)> m_Fields = new List<(string, byte[], string, string)>();

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) => m_Fields.Add((fieldName, contents, fileName, mimeType));
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        // No image decoder here: the texture keeps the downloaded bytes, at the engine's placeholder size.
        public Texture2D texture
        {
            get
            {
                if (data == null) return null;
                Texture2D t = new Texture2D(2, 2, TextureFormat.ARGB32, false);
                t.LoadRawTextureData(data);
                return t;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www) => ((DownloadHandlerTexture)www.downloadHandler).texture;
    }

    public class CertificateHandler
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) => false;
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET) { downloadHandler = new DownloadHandlerTexture() };
    }

    public class UnityWebRequest : System.IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT";

        static readonly List<UnityWebRequestAsyncOperation> s_Pending = new List<UnityWebRequestAsyncOperation>();

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public string url { get; set; }
        public string method { get; set; }
        /// <summary>
        /// Every request gets a download handler here, even one built with the constructor; the
        /// engine's constructor leaves downloadHandler null.
        /// </summary>
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public CertificateHandler certificateHandler { get; set; }
        public bool isDone { get; private set; }
        /// <summary>
        /// Nothing is released and a pending request is not aborted: it is still answered at the
        /// next frame start, unlike the engine, where disposing aborts it.
        /// </summary>
        public void Dispose() { }
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET);
        /// <summary>
        /// The form and the body are dropped and nothing is uploaded, unlike the engine, which
        /// sends them with the request.
        /// </summary>
        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(uri, kHttpVerbPOST);
        public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, kHttpVerbPUT);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation { webRequest = this };
            s_Pending.Add(op);
            return op;
        }

        // Called by the frame loop at each frame start: the requests sent during the last frame get their answer.
        public static void NextFrame()
        {
            foreach (UnityWebRequestAsyncOperation op in s_Pending.ToArray())
            {
                op.webRequest.Answer();
                op.Complete();
            }
            s_Pending.Clear();
        }

        void Answer()
        {
            string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(url).LocalPath : url;
            bool local = !path.Contains("://");
            if (local && File.Exists(path))
            {
                downloadHandler.data = File.ReadAllBytes(path);
                result = Result.Success;
                responseCode = 200;
            }
            else
            {
                result = Result.ConnectionError;
                error = "Cannot connect to destination host";
            }
            isDone = true;
        }
    }
}
