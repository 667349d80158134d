// Stand-in for the Unity engine: UnityWebRequest. Post sends a real multipart/form-data POST with
// HttpClient; SendWebRequest returns an operation a coroutine waits on, and result, error,
// responseCode and downloadHandler.text report as Unity reports them. Also AsyncOperation.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal Func<bool> done;
        public bool isDone => done();
    }
}

namespace UnityEngine.Networking
{
    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        public MultipartFormDataSection(string name, string data)
        {
            sectionName = name;
            sectionData = System.Text.Encoding.UTF8.GetBytes(data ?? "");
        }

        public string sectionName { get; }
        public byte[] sectionData { get; }
        public string fileName => null;
        public string contentType => null;
    }

    public class MultipartFormFileSection : IMultipartFormSection
    {
        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
        {
            sectionName = name;
            sectionData = data;
            this.fileName = fileName;
            this.contentType = contentType;
        }

        public string sectionName { get; }
        public byte[] sectionData { get; }
        public string fileName { get; }
        public string contentType { get; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        private static readonly HttpClient client = new HttpClient();
        private readonly List<IMultipartFormSection> sections;
        private Task sending;

        private UnityWebRequest(string url, List<IMultipartFormSection> sections)
        {
            this.url = url;
            this.sections = sections;
        }

        public string url { get; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public bool isDone => sending != null && sending.IsCompleted;

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections) => new UnityWebRequest(uri, multipartFormSections);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            sending = Send();
            return new UnityWebRequestAsyncOperation { done = () => isDone };
        }

        private async Task Send()
        {
            try
            {
                var content = new MultipartFormDataContent();
                foreach (IMultipartFormSection section in sections)
                {
                    var part = new ByteArrayContent(section.sectionData);
                    if (section.fileName != null)
                    {
                        part.Headers.ContentType = new MediaTypeHeaderValue(section.contentType ?? "application/octet-stream");
                        content.Add(part, section.sectionName, section.fileName);
                    }
                    else content.Add(part, section.sectionName);
                }
                var message = new HttpRequestMessage(HttpMethod.Post, new Uri(url)) { Content = content };
                message.Headers.ConnectionClose = true;
                using (HttpResponseMessage response = await client.SendAsync(message).ConfigureAwait(false))
                {
                    responseCode = (long)response.StatusCode;
                    downloadHandler.text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (response.IsSuccessStatusCode) result = Result.Success;
                    else
                    {
                        error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                        result = Result.ProtocolError;
                    }
                }
            }
            catch (UriFormatException)
            {
                error = "Cannot resolve destination host";
                result = Result.ConnectionError;
            }
            catch (Exception)
            {
                error = "Cannot connect to destination host";
                result = Result.ConnectionError;
            }
        }

        /// <summary>
        /// Dispose does nothing here, so a request still in flight keeps running. Unity's Dispose
        /// releases the request and aborts one that is in progress.
        /// </summary>
        public void Dispose() { }
    }
}
