// Stand-in for the Unity engine (UnityEngine): WWW and WWWForm, doing real HTTP through HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// GET for new WWW(url), POST of the bytes (as a form, or with the given headers) for new WWW(url, postData);
    /// runs in the background.
    public class WWW : IDisposable
    {
        /// <summary>
        /// Each request is built in the constructor and sent on a thread-pool task through one
        /// shared HttpClient. Finish, reached from the send, from a bad URL or from Dispose, stores
        /// the body and error under a lock once, so whichever comes first wins, and the properties
        /// report nothing until isDone is set.
        /// </summary>
        static readonly HttpClient s_client = new HttpClient();
        readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        volatile bool m_isDone;
        string m_error;
        byte[] m_bytes = new byte[0];
        Texture2D m_texture;

        public WWW(string url) : this(url, null) { }

        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            HttpRequestMessage request;
            try
            {
                request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            }
            catch (Exception e)
            {
                Finish(null, e.Message);
                return;
            }
            if (postData != null)
            {
                request.Content = new ByteArrayContent(postData);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
            }
            foreach (var header in headers ?? new Dictionary<string, string>())
            {
                if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && request.Content != null)
                    request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(header.Value);
                else
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            Task.Run(() => Send(request));
        }

        async Task Send(HttpRequestMessage request)
        {
            try
            {
                using var response = await s_client.SendAsync(request, m_cancel.Token);
                var body = await response.Content.ReadAsByteArrayAsync(m_cancel.Token);
                int code = (int)response.StatusCode;
                Finish(body, code >= 200 && code < 300 ? null : code + " " + response.ReasonPhrase);
            }
            catch (Exception e)
            {
                Finish(null, m_cancel.IsCancellationRequested ? "Aborted" : e.Message);
            }
        }

        void Finish(byte[] body, string error)
        {
            lock (m_cancel)
            {
                if (m_isDone) return;
                m_bytes = body ?? new byte[0];
                m_error = error;
                m_isDone = true;
            }
        }

        public bool isDone { get { return m_isDone; } }
        public string error { get { return m_isDone ? m_error : null; } }
        public byte[] bytes { get { return m_isDone ? m_bytes : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        /// A blank texture with the image's size (PNG and JPEG headers), else 1x1.
        public Texture2D texture
        {
            get
            {
                if (m_texture == null)
                {
                    var (w, h) = ImageSize(bytes);
                    m_texture = new Texture2D(w, h);
                }
                return m_texture;
            }
        }

        /// Cancels a running request; it then counts as done with an error.
        public void Dispose()
        {
            if (!m_isDone) { m_cancel.Cancel(); Finish(null, "Aborted"); }
        }

        static (int, int) ImageSize(byte[] b)
        {
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
                return (BigEndian(b, 16, 4), BigEndian(b, 20, 4));
            if (b.Length >= 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                for (int i = 2; i + 9 < b.Length;)
                {
                    if (b[i] != 0xFF) break;
                    byte marker = b[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                        return (BigEndian(b, i + 7, 2), BigEndian(b, i + 5, 2));
                    i += 2 + BigEndian(b, i + 2, 2);
                }
            }
            return (1, 1);
        }

        static int BigEndian(byte[] b, int at, int count)
        {
            int v = 0;
            for (int i = 0; i < count; i++) v = (v << 8) | b[at + i];
            return v;
        }
    }

    /// Fields url-encoded ("a=1&b=2"); with binary data, a multipart/form-data body.
    public class WWWForm
    {
        readonly List<(string, string)> m_fields = new List<(string, string)>();
        readonly List<(string, byte[])> m_files = new List<(string, byte[])>();
        const string kBoundary = "UnityStandInFormBoundary";

        public void AddField(string fieldName, string value) { m_fields.Add((fieldName, value ?? "")); }
        public void AddBinaryData(string fieldName, byte[] contents) { m_files.Add((fieldName, contents)); }

        /// A new dictionary on each read, holding the form's content type.
        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string> { { "Content-Type", m_files.Count == 0 ? "application/x-www-form-urlencoded"
                    : "multipart/form-data; boundary=" + kBoundary } };
            }
        }

        public byte[] data
        {
            get
            {
                if (m_files.Count == 0)
                {
                    var parts = new List<string>();
                    // EscapeDataString writes a space as %20, unlike Unity's WWWForm, which writes
                    // it as +.
                    foreach (var (k, v) in m_fields) parts.Add(Uri.EscapeDataString(k) + "=" + Uri.EscapeDataString(v));
                    return Encoding.UTF8.GetBytes(string.Join("&", parts));
                }
                var ms = new MemoryStream();
                void Write(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                foreach (var (k, v) in m_fields)
                    Write("--" + kBoundary + "\r\nContent-Disposition: form-data; name=\"" + k + "\"\r\n\r\n" + v + "\r\n");
                foreach (var (k, v) in m_files)
                {
                    Write("--" + kBoundary + "\r\nContent-Disposition: form-data; name=\"" + k + "\"; filename=\"" + k
                        + ".dat\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                    ms.Write(v, 0, v.Length);
                    Write("\r\n");
                }
                Write("--" + kBoundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }
}
