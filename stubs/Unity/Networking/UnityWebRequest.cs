// Stand-in for UnityEngine.Networking's UnityWebRequest (Unity engine): real HTTP through HttpClient on a background task; results are applied when polled (isDone).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        private const string UserAgent = "UnityPlayer/6000.0 (UnityWebRequest/1.0, libcurl/8.5.0-DEV)";
        private const string UrlForbiddenCharacters = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";

        private static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler
        {
            UseProxy = false,
            AllowAutoRedirect = true,
            MaxAutomaticRedirections = 32,
            AutomaticDecompression = DecompressionMethods.All
        })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        // Sends whose HTTP exchange has not finished yet (EngineHost.PendingWebRequestCount).
        internal static int s_InFlight;

        private readonly List<KeyValuePair<string, string>> requestHeaders = new List<KeyValuePair<string, string>>();
        private UnityWebRequestAsyncOperation operation;
        private CancellationTokenSource cancellation;
        private Task<Completion> sending;
        private bool completed;
        private volatile bool aborted;
        private long receivedBytes;
        private long expectedBytes = -1;
        private long responseCodeValue;
        private Result resultValue = Result.InProgress;
        private string errorValue;
        private Dictionary<string, string> responseHeaders;

        public UnityWebRequest()
        {
            method = kHttpVerbGET;
            disposeDownloadHandlerOnDispose = true;
            disposeUploadHandlerOnDispose = true;
        }

        public UnityWebRequest(string url) : this()
        {
            this.url = url;
        }

        public UnityWebRequest(string url, string method) : this(url)
        {
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }

        public string method { get; set; }

        // Seconds; 0 means no timeout.
        public int timeout { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public bool disposeDownloadHandlerOnDispose { get; set; }

        public bool disposeUploadHandlerOnDispose { get; set; }

        public bool isDone
        {
            get
            {
                Sync();
                return completed;
            }
        }

        public Result result
        {
            get
            {
                Sync();
                return resultValue;
            }
        }

        public string error
        {
            get
            {
                Sync();
                return errorValue;
            }
        }

        public long responseCode
        {
            get
            {
                Sync();
                return responseCodeValue;
            }
        }

        public float downloadProgress
        {
            get
            {
                if (isDone)
                {
                    return 1f;
                }
                long expected = Interlocked.Read(ref expectedBytes);
                return expected > 0 ? Mathf.Clamp01(Interlocked.Read(ref receivedBytes) / (float)expected) : 0f;
            }
        }

        public float uploadProgress
        {
            // Here the value is only 0 or 1: it turns 1 once the response headers have set
            // expectedBytes from -1, or when done, whereas Unity reports the fraction of the
            // request body sent so far.
            get { return isDone || Interlocked.Read(ref expectedBytes) >= 0 ? 1f : 0f; }
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            }
            if (operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent and its request headers cannot be altered");
            }
            // Unity also throws on a null value and on header names it reserves, such as
            // Content-Length; here both are accepted, and a name equal to an earlier one, in any
            // case, replaces it.
            requestHeaders.RemoveAll(header => string.Equals(header.Key, name, StringComparison.OrdinalIgnoreCase));
            requestHeaders.Add(new KeyValuePair<string, string>(name, value));
        }

        public string GetRequestHeader(string name)
        {
            foreach (KeyValuePair<string, string> header in requestHeaders)
            {
                if (string.Equals(header.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return header.Value;
                }
            }
            return null;
        }

        public string GetResponseHeader(string name)
        {
            Sync();
            string value;
            return responseHeaders != null && name != null && responseHeaders.TryGetValue(name, out value) ? value : null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            Sync();
            return responseHeaders;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            }

            operation = new UnityWebRequestAsyncOperation(this);
            cancellation = new CancellationTokenSource();
            if (timeout > 0)
            {
                cancellation.CancelAfter(TimeSpan.FromSeconds(timeout));
            }

            string requestUrl = url;
            string requestMethod = string.IsNullOrEmpty(method) ? kHttpVerbGET : method;
            List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>(requestHeaders);
            byte[] body = uploadHandler != null ? uploadHandler.data : null;
            string bodyType = uploadHandler != null ? uploadHandler.contentType : null;
            CancellationToken token = cancellation.Token;
            Interlocked.Increment(ref s_InFlight);
            sending = Task.Run(() => Send(requestUrl, requestMethod, headers, body, bodyType, token));
            // Counted down once the task is complete, so that a request no longer counted is seen done (isDone) at once.
            sending.ContinueWith(sent => Interlocked.Decrement(ref s_InFlight), TaskContinuationOptions.ExecuteSynchronously);
            return operation;
        }

        public void Abort()
        {
            if (operation == null || completed)
            {
                return;
            }
            aborted = true;
            cancellation.Cancel();
            Complete(new Completion { result = Result.ConnectionError, error = "Request aborted" });
        }

        public void Dispose()
        {
            if (operation != null && !completed)
            {
                Abort();
            }
            if (cancellation != null)
            {
                cancellation.Dispose();
                cancellation = null;
            }
            if (disposeDownloadHandlerOnDispose && downloadHandler != null)
            {
                downloadHandler.Dispose();
            }
            if (disposeUploadHandlerOnDispose && uploadHandler != null)
            {
                uploadHandler.Dispose();
            }
        }

        public static string EscapeURL(string s)
        {
            if (s == null)
            {
                return null;
            }
            StringBuilder escaped = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                if (b == ' ')
                {
                    escaped.Append('+');
                }
                else if (b < 32 || b > 126 || UrlForbiddenCharacters.IndexOf((char)b) >= 0)
                {
                    escaped.Append('%').Append(b.ToString("x2"));
                }
                else
                {
                    escaped.Append((char)b);
                }
            }
            return escaped.ToString();
        }

        public static string UnEscapeURL(string s)
        {
            return s == null ? null : WebUtility.UrlDecode(s);
        }

        // Applies a finished background send on the polling (main) thread.
        private void Sync()
        {
            // Results reach these fields and the download handler only when one of this class's
            // getters runs, so the handler's data stays null and its isDone false after the
            // exchange has ended until someone polls, whereas Unity fills the handler without
            // being asked.
            if (!completed && sending != null && sending.IsCompleted)
            {
                Complete(sending.Result);
            }
        }

        private void Complete(Completion completion)
        {
            completed = true;
            responseCodeValue = completion.responseCode;
            resultValue = completion.result;
            errorValue = completion.error;
            responseHeaders = completion.headers;
            if (downloadHandler != null)
            {
                downloadHandler.ReceiveData(completion.body);
            }
        }

        private async Task<Completion> Send(string requestUrl, string requestMethod, List<KeyValuePair<string, string>> headers, byte[] body, string bodyType, CancellationToken token)
        {
            Completion completion = new Completion();
            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(requestMethod), requestUrl))
                {
                    string contentType = bodyType;
                    if (body != null)
                    {
                        request.Content = new ByteArrayContent(body);
                    }
                    bool hasUserAgent = false;
                    foreach (KeyValuePair<string, string> header in headers)
                    {
                        if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                        {
                            contentType = header.Value;
                            continue;
                        }
                        hasUserAgent |= string.Equals(header.Key, "User-Agent", StringComparison.OrdinalIgnoreCase);
                        if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                        {
                            request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                    if (request.Content != null)
                    {
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", string.IsNullOrEmpty(contentType) ? "application/octet-stream" : contentType);
                    }
                    if (!hasUserAgent)
                    {
                        request.Headers.TryAddWithoutValidation("User-Agent", UserAgent);
                    }

                    using (HttpResponseMessage response = await Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
                    {
                        completion.responseCode = (long)response.StatusCode;
                        completion.headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
                        {
                            completion.headers[header.Key] = string.Join(", ", header.Value);
                        }
                        foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers)
                        {
                            completion.headers[header.Key] = string.Join(", ", header.Value);
                        }

                        Interlocked.Exchange(ref expectedBytes, response.Content.Headers.ContentLength ?? 0);
                        MemoryStream received = new MemoryStream();
                        using (Stream stream = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false))
                        {
                            byte[] buffer = new byte[16384];
                            int read;
                            while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
                            {
                                received.Write(buffer, 0, read);
                                Interlocked.Add(ref receivedBytes, read);
                            }
                        }
                        completion.body = received.ToArray();

                        if (completion.responseCode >= 400)
                        {
                            completion.result = Result.ProtocolError;
                            completion.error = "HTTP/" + response.Version.Major + "." + response.Version.Minor + " " + completion.responseCode + " " + response.ReasonPhrase;
                        }
                        else
                        {
                            completion.result = Result.Success;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                completion = new Completion { result = Result.ConnectionError, error = aborted ? "Request aborted" : "Request timeout" };
            }
            catch (Exception e)
            {
                // Other failures give the exception's own message as error, where Unity gives its
                // own texts such as Cannot resolve destination host.
                completion = new Completion { result = Result.ConnectionError, error = e.Message };
            }
            return completion;
        }

        private sealed class Completion
        {
            public long responseCode;
            public Result result;
            public string error;
            public Dictionary<string, string> headers;
            public byte[] body;
        }
    }
}
