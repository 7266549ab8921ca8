// Stand-in for Unity's web requests (no Unity here): Get and Post(WWWForm) are made for real with HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task task;
        public override bool isDone => task.IsCompleted;

        // The engine loop waits here for a request that a coroutine yields on: a request takes one frame.
        internal override void Wait() => task.Wait();
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Requests fail after 30 seconds, whereas Unity's default timeout of 0 means no limit.
        /// </summary>
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly string url;
        readonly WWWForm form;

        UnityWebRequest(string url, WWWForm form) => (this.url, this.form) = (url, form);

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, null);

        // Sent as application/x-www-form-urlencoded.
        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(uri, formData ?? new WWWForm());

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;

        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation { task = Send() };

        async Task Send()
        {
            try
            {
                using var request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (form != null) request.Content = new FormUrlEncodedContent(form.fields);
                using var response = await http.SendAsync(request).ConfigureAwait(false);
                downloadHandler.text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                responseCode = (long)response.StatusCode;
                if (isHttpError) error = $"HTTP/{response.Version} {responseCode} {response.ReasonPhrase}";
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e.Message;
            }
        }

        /// <summary>
        /// Releases nothing, unlike Unity's Dispose, which frees the request's native resources.
        /// </summary>
        public void Dispose() { }
    }
}
