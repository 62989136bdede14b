/*
 * Wraps a single HttpClient rooted at the server address to call JSON endpoints, and holds the
 * access token, refresh token and signed-in user, which login, company switch and refresh all
 * replace through Accept. Each request is passed as a builder delegate, so SendCoreAsync can build
 * a fresh message for its one retry after a 401 triggers a refresh under a semaphore. Transport
 * failures, timeouts and non-success statuses become ApiException, and a 401 that survives the
 * refresh raises SessionExpired. Authenticated calls carry a bearer header only after a login has
 * stored a token.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using MelroLix.Contracts;

namespace MelroLix.Desktop.Services
{
    /// <summary>
    /// Status is 0 when no response arrived at all; Code is a short tag such as "offline",
    /// "timeout", "too_big", "error" or whatever code the server's error body supplied.
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(int status, string code, string message) : base(message)
        {
            Status = status;
            Code = code;
        }

        public int Status { get; }
        public string Code { get; }
    }

    public class ApiClient
    {
        /// <summary>
        /// Web defaults give camelCase names and case-insensitive reading, and the converter writes
        /// enums as their names; other classes reuse these options so their JSON matches the
        /// server's.
        /// </summary>
        public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
        {
            Converters = { new JsonStringEnumConverter() }
        };

        private readonly HttpClient http;
        /// <summary>
        /// Written only by Accept and cleared by LogoutAsync; SendOnceAsync reads it each time a
        /// request goes out.
        /// </summary>
        private string? accessToken;
        private string? refreshToken;

        public UserInfo? User { get; private set; }
        public string BaseUrl => http.BaseAddress!.ToString();

        /// <summary>Fired when the session can no longer be recovered and the user must log in again.</summary>
        public event Action? SessionExpired;

        static ApiClient()
        {
            // The OR keeps already enabled protocols and adds TLS 1.2 process-wide, once, before
            // any instance exists.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }

        public ApiClient(string baseUrl)
        {
            var handler = new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            };
            http = new HttpClient(handler)
            {
                BaseAddress = new Uri(baseUrl.TrimEnd('/') + "/"),
                Timeout = TimeSpan.FromMinutes(5)
            };
            http.DefaultRequestHeaders.Add("X-Client", $"desktop/{typeof(ApiClient).Assembly.GetName().Version}");
        }

        /// <summary>
        /// Unauthenticated and without retry; any exception, timeout included, just yields false.
        /// </summary>
        public async Task<bool> PingAsync()
        {
            try
            {
                var res = await http.GetAsync("api/health").ConfigureAwait(false);
                return res.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }

        public async Task<UserInfo> LoginAsync(string username, string password, Guid? companyId)
        {
            // Sent with auth false, so no stale bearer goes out and a 401 for bad credentials is
            // neither retried nor reported as SessionExpired.
            var res = await SendAsync<LoginResponse>(HttpMethod.Post, "api/auth/login", new LoginRequest
            {
                Username = username,
                Password = password,
                CompanyId = companyId,
                DeviceName = Environment.MachineName
            }, auth: false);
            Accept(res);
            return res.User;
        }

        public async Task<UserInfo> SwitchCompanyAsync(Guid companyId)
        {
            // Authenticated like any call; the response replaces tokens and user exactly as a
            // login does.
            var res = await PostAsync<LoginResponse>("api/auth/switch-company", new SwitchCompanyRequest { CompanyId = companyId });
            Accept(res);
            return res.User;
        }

        public async Task LogoutAsync()
        {
            var rt = refreshToken;
            if (rt != null)
            {
                try
                {
                    // Sent without a bearer header; the session is identified by the refresh token
                    // in the body.
                    await SendAsync<object>(HttpMethod.Post, "api/auth/logout", new RefreshRequest { RefreshToken = rt }, auth: false);
                }
                catch
                {
                    // Best effort — the session will simply expire server-side.
                }
            }
            // Local state is cleared whether or not the server call succeeded.
            accessToken = refreshToken = null;
            User = null;
        }

        private void Accept(LoginResponse res)
        {
            accessToken = res.AccessToken;
            refreshToken = res.RefreshToken;
            User = res.User;
        }

        /// <summary>
        /// Both checks return false while nobody is signed in.
        /// </summary>
        public bool Can(string permission) => User?.Permissions.Contains(permission) ?? false;
        public bool IsSoon(string key) => User?.Soon.Contains(key) ?? false;

        public Task<T> GetAsync<T>(string path) => SendAsync<T>(HttpMethod.Get, path);
        public Task<T> PostAsync<T>(string path, object? body = null) => SendAsync<T>(HttpMethod.Post, path, body);
        public Task<T> PutAsync<T>(string path, object? body) => SendAsync<T>(HttpMethod.Put, path, body);

        public async Task<byte[]> GetBytesAsync(string path)
        {
            HttpResponseMessage res;
            try
            {
                // A new message per attempt, since an HttpRequestMessage cannot be sent twice.
                res = await SendOnceAsync(() => new HttpRequestMessage(HttpMethod.Get, path), true).ConfigureAwait(false);
                if (res.StatusCode == HttpStatusCode.Unauthorized && await RefreshAsync().ConfigureAwait(false))
                    res = await SendOnceAsync(() => new HttpRequestMessage(HttpMethod.Get, path), true).ConfigureAwait(false);
            }
            catch (HttpRequestException)
            {
                throw new ApiException(0, "offline", "تعذّر الاتصال بالخادم. تحقق من الإنترنت.");
            }
            // Only a status-based message here: the body is not parsed and SessionExpired is not
            // raised.
            if (!res.IsSuccessStatusCode)
                throw new ApiException((int)res.StatusCode, "error", "تعذّر فتح الملف.");
            return await res.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// T is object, so on success SendCoreAsync returns default without reading the body as
        /// JSON.
        /// </summary>
        public Task<object> PutBytesAsync(string path, byte[] data, string contentType)
            => SendCoreAsync<object>(() =>
            {
                var content = new ByteArrayContent(data);
                content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
                return new HttpRequestMessage(HttpMethod.Put, path) { Content = content };
            }, auth: true);

        public Task<T> DeleteAsync<T>(string path) => SendAsync<T>(HttpMethod.Delete, path);

        /// <summary>
        /// Taking a factory lets the retry after a refresh build new multipart content instead of
        /// resending consumed content.
        /// </summary>
        public Task<T> PostFormAsync<T>(string path, Func<MultipartFormDataContent> form) => SendCoreAsync<T>(() =>
            new HttpRequestMessage(HttpMethod.Post, path) { Content = form() }, auth: true);

        /// <summary>
        /// Serialising inside the builder gives every attempt its own StringContent.
        /// </summary>
        private Task<T> SendAsync<T>(HttpMethod method, string path, object? body = null, bool auth = true)
            => SendCoreAsync<T>(() =>
            {
                var req = new HttpRequestMessage(method, path);
                if (body != null)
                    req.Content = new StringContent(JsonSerializer.Serialize(body, Json), Encoding.UTF8, "application/json");
                return req;
            }, auth);

        private async Task<T> SendCoreAsync<T>(Func<HttpRequestMessage> build, bool auth)
        {
            HttpResponseMessage res;
            try
            {
                res = await SendOnceAsync(build, auth).ConfigureAwait(false);
                // At most one retry: if the resent request also returns 401, it falls through to
                // the error path below.
                if (res.StatusCode == HttpStatusCode.Unauthorized && auth && await RefreshAsync().ConfigureAwait(false))
                    res = await SendOnceAsync(build, auth).ConfigureAwait(false);
            }
            catch (HttpRequestException)
            {
                throw new ApiException(0, "offline", "تعذّر الاتصال بالخادم. تحقق من الإنترنت.");
            }
            catch (TaskCanceledException)
            {
                throw new ApiException(0, "timeout", "الخادم لا يستجيب. حاول مجدداً.");
            }

            // Read before the status check so an error body can be parsed into ApiError.
            var content = await res.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!res.IsSuccessStatusCode)
            {
                // Reached when refresh was impossible, failed, or the retried call was rejected
                // again.
                if (res.StatusCode == HttpStatusCode.Unauthorized && auth)
                    SessionExpired?.Invoke();
                // A 413 gets its own code and message without looking at the body.
                if (res.StatusCode == HttpStatusCode.RequestEntityTooLarge)
                    throw new ApiException(413, "too_big", "الملف أكبر من الحد المسموح للرفع على الخادم.");
                ApiError? err = null;
                // A body that is not JSON (an HTML error page, say) is ignored and the code falls
                // back to "error".
                try { err = JsonSerializer.Deserialize<ApiError>(content, Json); }
                catch { /* not JSON */ }
                // An empty or missing server message is replaced by a fixed generic message.
                throw new ApiException((int)res.StatusCode, err?.Code ?? "error", err?.Message is { Length: > 0 } m ? m : "حدث خطأ غير متوقع.");
            }

            // Returns default for object or an empty body, so a 204 with T as a DTO type yields
            // null despite the non-nullable signature.
            if (typeof(T) == typeof(object) || content.Length == 0)
                return default!;
            return JsonSerializer.Deserialize<T>(content, Json)!;
        }

        private Task<HttpResponseMessage> SendOnceAsync(Func<HttpRequestMessage> build, bool auth)
        {
            var req = build();
            // The token is attached at send time, so the retry after RefreshAsync picks up the new
            // token.
            if (auth && accessToken != null)
                req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            return http.SendAsync(req);
        }

        /// <summary>
        /// Concurrent 401s each wait here and refresh in turn rather than at once.
        /// </summary>
        private readonly SemaphoreSlim refreshLock = new(1, 1);

        private async Task<bool> RefreshAsync()
        {
            if (refreshToken == null) return false;
            await refreshLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // Posted through http directly rather than SendCoreAsync, so a 401 from the
                // refresh endpoint cannot start another refresh.
                var res = await http.PostAsync("api/auth/refresh",
                    new StringContent(JsonSerializer.Serialize(new RefreshRequest { RefreshToken = refreshToken }, Json),
                        Encoding.UTF8, "application/json")).ConfigureAwait(false);
                // The caller then keeps the original 401 response and treats the session as
                // expired.
                if (!res.IsSuccessStatusCode) return false;
                var body = await res.Content.ReadAsStringAsync().ConfigureAwait(false);
                // Both tokens are replaced, so the old refresh token is not used again by this
                // client.
                Accept(JsonSerializer.Deserialize<LoginResponse>(body, Json)!);
                return true;
            }
            finally
            {
                // Released in finally so a network exception here propagates to SendCoreAsync's
                // handlers without leaving the lock held.
                refreshLock.Release();
            }
        }
    }
}
