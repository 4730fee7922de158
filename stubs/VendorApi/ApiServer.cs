// Stand-in for the vendor's sign-in, licence and threat-feed API, which cannot be had here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Common.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VendorApi
{
    /// <summary>
    /// The API on http://127.0.0.1:PORT/api/. Sign-in, token refresh, account info and change
    /// password work for the accounts of a JSON file; the account has no paid subscription; the
    /// licence calls always refuse. The threat feed offers the *.txt lists of a folder, its version
    /// derived from their content. Every answer is an <see cref="ApiResult"/>.
    /// </summary>
    public class ApiServer : IDisposable
    {
        private const int TokenLifetimeSeconds = 3600;
        private readonly HttpListener mListener = new HttpListener();
        private readonly List<JObject> mAccounts;
        private readonly string mListsFolder;
        private readonly ConcurrentDictionary<string, KeyValuePair<JObject, long>> mAccessTokens = new ConcurrentDictionary<string, KeyValuePair<JObject, long>>();
        private readonly ConcurrentDictionary<string, JObject> mRefreshTokens = new ConcurrentDictionary<string, JObject>();

        public ApiServer(int port, string accountsFile, string listsFolder)
        {
            mAccounts = JArray.Parse(File.ReadAllText(accountsFile)).Cast<JObject>().ToList();
            mListsFolder = listsFolder;
            mListener.Prefixes.Add($"http://127.0.0.1:{port}/api/");
        }

        public void Start()
        {
            mListener.Start();
            mListener.BeginGetContext(OnContext, null);
        }

        public void Dispose()
        {
            mListener.Close();
        }

        private void OnContext(IAsyncResult asyncResult)
        {
            HttpListenerContext context;
            try
            {
                context = mListener.EndGetContext(asyncResult);
                mListener.BeginGetContext(OnContext, null);
            }
            catch (Exception)
            {
                return; // closed
            }

            try
            {
                Handle(context);
            }
            catch (Exception ex)
            {
                Reply(context, 500, new ApiResult(ex.Message));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.Substring("/api".Length);
            var body = context.Request.HasEntityBody ? JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd()) : new JObject();

            if (path == "/auth/login")
            {
                var account = mAccounts.FirstOrDefault(a => string.Equals((string)a["Email"], (string)body["Email"], StringComparison.OrdinalIgnoreCase) && (string)a["Password"] == (string)body["Password"]);
                ReplyToken(context, account, "Wrong email or password");
                return;
            }
            if (path == "/auth/refresh")
            {
                mRefreshTokens.TryRemove((string)body["RefreshToken"] ?? "", out var account);
                ReplyToken(context, account, "Unknown refresh token");
                return;
            }

            var user = SignedInAccount(context.Request);
            if (user == null)
            {
                Reply(context, 401, new ApiResult((int)StatusCodes.Error, "Not signed in"));
                return;
            }

            switch (path)
            {
                case "/account/info":
                    Reply(context, 200, new ApiResult { Data = new AccountMetadata
                    {
                        User = new UserMetadata { UserId = (string)user["UserId"], Name = (string)user["Name"], Email = (string)user["Email"] },
                        Subscription = new SubscriptionMetadata { SubscriptionStatus = SubscriptionType.None.ToString(), SubscriptionEnd = 0 },
                        Plan = user["Plan"]?.ToObject<PlanMetadata>(),
                        IsDeviceActivated = false,
                        IsActive = true
                    } });
                    return;
                case "/account/change-password":
                    if ((string)user["Password"] != (string)body["CurrentPassword"])
                    {
                        Reply(context, 400, new ApiResult((int)StatusCodes.Error, "The current password is wrong"));
                        return;
                    }
                    user["Password"] = body["NewPassword"];
                    Reply(context, 200, ApiResult.Success());
                    return;
                case "/license/start-trial":
                    Reply(context, 403, new ApiResult((int)StatusCodes.StartTrialFailed, "This stand-in grants no trial"));
                    return;
                case "/license/activate":
                    Reply(context, 403, new ApiResult((int)StatusCodes.ActivateFailed, "This stand-in grants no licence"));
                    return;
                case "/license/deactivate":
                    Reply(context, 403, new ApiResult((int)StatusCodes.ActivateFailed, "This stand-in holds no licence to release"));
                    return;
                case "/update/threat-metadata/check":
                    Reply(context, 200, new ApiResult { Data = ThreatPayload() });
                    return;
            }

            var listFile = Path.Combine(mListsFolder, Path.GetFileName(path) + ".txt");
            if (path.StartsWith("/update/threat-lists/") && File.Exists(listFile))
            {
                var content = File.ReadAllBytes(listFile);
                context.Response.ContentType = "text/plain";
                context.Response.OutputStream.Write(content, 0, content.Length);
                context.Response.Close();
                return;
            }
            Reply(context, 404, new ApiResult((int)StatusCodes.Error, "Not found: " + path));
        }

        /// <summary>
        /// Version is a hash of the lists' names and content, so any change makes a new version.
        /// </summary>
        private object ThreatPayload()
        {
            var files = Directory.GetFiles(mListsFolder, "*.txt").OrderBy(f => f, StringComparer.Ordinal).ToList();
            using (var sha = SHA256.Create())
            {
                var all = files.SelectMany(f => Encoding.UTF8.GetBytes(Path.GetFileName(f)).Concat(File.ReadAllBytes(f))).ToArray();
                return new
                {
                    Version = BitConverter.ToString(sha.ComputeHash(all)).Replace("-", "").Substring(0, 16),
                    MetadataCollection = files.Select(f => new { Type = Path.GetFileNameWithoutExtension(f), DownloadPath = "/update/threat-lists/" + Path.GetFileNameWithoutExtension(f) })
                };
            }
        }

        private JObject SignedInAccount(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"] ?? "";
            if (!header.StartsWith("Bearer ") || !mAccessTokens.TryGetValue(header.Substring(7), out var session))
            {
                return null;
            }
            return session.Value > DateTimeOffset.UtcNow.ToUnixTimeSeconds() ? session.Key : null;
        }

        private void ReplyToken(HttpListenerContext context, JObject account, string error)
        {
            if (account == null)
            {
                Reply(context, 401, new ApiResult((int)StatusCodes.AccountNotFound, error));
                return;
            }

            var token = new JwtTokenMetadata
            {
                AccessToken = Guid.NewGuid().ToString("N"),
                RefreshToken = Guid.NewGuid().ToString("N"),
                ExpiresAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + TokenLifetimeSeconds
            };
            mAccessTokens[token.AccessToken] = new KeyValuePair<JObject, long>(account, token.ExpiresAt);
            mRefreshTokens[token.RefreshToken] = account;
            Reply(context, 200, new ApiResult { Data = token });
        }

        private static void Reply(HttpListenerContext context, int status, ApiResult result)
        {
            var content = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(content, 0, content.Length);
            context.Response.Close();
        }
    }
}
