// Stand-in for the Unity engine: WWW doing a real request on a background task (http/https through
// HttpClient; file:// URLs and plain paths read the file). Yieldable in a coroutine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(100) };

        private volatile bool m_Done;
        private byte[] m_Bytes = new byte[0];
        private string m_Error;
        private AssetBundle m_Bundle;
        private readonly string m_Url;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_Url = url;
            Task.Run(() => Fetch(url, postData, headers));
        }

        private async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                Uri uri;
                if (Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    using (HttpRequestMessage req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri))
                    {
                        if (postData != null)
                        {
                            req.Content = new ByteArrayContent(postData);
                            req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                        }
                        if (headers != null)
                            foreach (KeyValuePair<string, string> h in headers)
                            {
                                if (req.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                                {
                                    req.Content.Headers.Remove(h.Key);
                                    req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                                }
                                else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                            }
                        using (HttpResponseMessage resp = await s_Client.SendAsync(req).ConfigureAwait(false))
                        {
                            m_Bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                            if (!resp.IsSuccessStatusCode) m_Error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                        }
                    }
                }
                else
                {
                    string path = uri != null && uri.IsFile ? uri.LocalPath : url;
                    m_Bytes = File.ReadAllBytes(path);
                }
            }
            catch (Exception e)
            {
                m_Error = e.InnerException != null ? e.Message + " (" + e.InnerException.Message + ")" : e.Message;
            }
            finally { m_Done = true; }
        }

        public override bool keepWaiting { get { return !m_Done; } }
        public bool isDone { get { return m_Done; } }
        /// <summary>
        /// Only 0 or 1 here; Unity's WWW reports progress as data arrives.
        /// </summary>
        public float progress { get { return m_Done ? 1f : 0f; } }
        public string error { get { return m_Done ? m_Error : null; } }
        public byte[] bytes { get { return m_Done ? m_Bytes : new byte[0]; } }
        public string text { get { return m_Done ? Encoding.UTF8.GetString(m_Bytes) : ""; } }

        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(2, 2);
                if (m_Done && m_Error == null) t.LoadImage(m_Bytes);
                return t;
            }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (!m_Done || m_Error != null) return null;
                if (m_Bundle == null) m_Bundle = AssetBundle.FromBytes(Path.GetFileName(m_Url ?? ""), m_Bytes);
                return m_Bundle;
            }
        }

        /// <summary>
        /// Ignores the hash and caches nothing, downloading every time; Unity keeps bundles in its
        /// cache keyed by this hash.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash) { return new WWW(url); }

        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }

        /// <summary>
        /// Does nothing, so the background request still runs to the end; Unity's Dispose stops the
        /// download.
        /// </summary>
        public void Dispose() { }
    }
}
