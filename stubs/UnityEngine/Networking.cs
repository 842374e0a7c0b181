// Stand-in for the Unity engine's web requests: a form posted for real over HTTP.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Fields sent as application/x-www-form-urlencoded, UTF-8.
    /// </summary>
    public class WWWForm
    {
        private readonly List<string> _fields = new List<string>();

        public void AddField(string fieldName, string value)
        {
            _fields.Add(WebUtility.UrlEncode(fieldName) + "=" + WebUtility.UrlEncode(value));
        }

        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", _fields));
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequest
    {
        private static readonly HttpClient client = new HttpClient();
        private byte[] _body;

        public string url { get; private set; }
        public bool isError { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Post(string url, WWWForm form)
        {
            return new UnityWebRequest { url = url, _body = form.data };
        }

        /// <summary>
        /// A transport failure, a bad or empty URL included, sets isError and error; it never
        /// throws.
        /// </summary>
        public AsyncOperation Send()
        {
            // Unlike Unity, whose web requests are used from the main thread, this stub posts on a
            // thread-pool task that sets responseCode, the text, isError and error from that
            // task's thread.
            return new AsyncOperation(Task.Run(async () => {
                try
                {
                    ByteArrayContent content = new ByteArrayContent(_body);
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                    using (HttpResponseMessage response = await client.PostAsync(url, content))
                    {
                        responseCode = (long) response.StatusCode;
                        downloadHandler.text = await response.Content.ReadAsStringAsync();
                    }
                }
                catch (Exception e)
                {
                    isError = true;
                    error = e.Message;
                }
            }));
        }
    }
}
