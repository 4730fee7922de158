/*
 * Calls the API's account, licence and authentication routes and turns their answers into results
 * for the pipe. Signed-in calls first go through RefreshTokenIfNeeded, which uses the stored
 * token, refreshes it when it has expired, or refuses when none exists. Login and each successful
 * licence change then call Update, which fetches the account, stores it as JSON under
 * account_status and raises AccountStateChanged. Each request uses its own WebClientEx, and only
 * the status code and error text are returned to callers.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Common;
using Common.Data;
using Newtonsoft.Json;
using wsDnfService.Network;

namespace wsDnfService.Services
{
    /// <summary>
    /// The account calls of the API. The token is kept through <see cref="IJwtTokenService"/> and
    /// the fetched account under the account_status setting, where GetSettings reads it.
    /// </summary>
    public class AccountService : IAccountService
    {
        private readonly ISettingsService mSettingsService;
        private readonly IJwtTokenService mJwtTokenService;

        public event EventHandler<AccountMetadata> AccountStateChanged;

        public AccountService(ISettingsService settingsService, IJwtTokenService jwtTokenService)
        {
            mSettingsService = settingsService;
            mJwtTokenService = jwtTokenService;
        }

        /// <summary>
        /// Signs in, keeps the token and fetches the account.
        /// </summary>
        public async Task<ServiceResult> Login(string user, string password)
        {
            var result = await Send(HttpMethod.Post, "/auth/login", null, new { Email = user, Password = password });
            // Only on success is the token state taken from the result's Data; a failed login
            // leaves any earlier token as it was.
            if (result.StatusCode == (int)StatusCodes.Success)
            {
                mJwtTokenService.SetState(JsonConvert.DeserializeObject<JwtTokenMetadata>(result.Data?.ToString()));
                // A failure here is only logged, and Login still returns the login's own result.
                await Update();
            }
            return ToServiceResult(result);
        }

        /// <summary>
        /// False with no token; an expired one is refreshed.
        /// </summary>
        public async Task<bool> RefreshTokenIfNeeded()
        {
            var state = mJwtTokenService.GetState();
            if (string.IsNullOrEmpty(state?.AccessToken))
            {
                return false;
            }
            // A stored token that has not expired is used without a request.
            if (!mJwtTokenService.IsExpired())
            {
                return true;
            }

            // Sent without an Authorization header, carrying only the refresh token; on failure
            // the expired state stays stored and false is returned.
            var result = await Send(HttpMethod.Post, "/auth/refresh", null, new { state.RefreshToken });
            if (result.StatusCode != (int)StatusCodes.Success)
            {
                Logger.Error("RefreshTokenIfNeeded", result.Error);
                return false;
            }
            mJwtTokenService.SetState(JsonConvert.DeserializeObject<JwtTokenMetadata>(result.Data?.ToString()));
            return true;
        }

        public async Task<ServiceResult> ChangePassword(string email, string currentPassword, string newPassword)
        {
            return ToServiceResult(await SendSignedIn("/account/change-password", new { Email = email, CurrentPassword = currentPassword, NewPassword = newPassword }));
        }

        public Task<ServiceResult> StartTrial(string userid)
        {
            // The device is identified by the machine name in each licence call.
            return ChangeLicence("/license/start-trial", new { UserId = userid, DeviceId = Environment.MachineName });
        }

        public Task<ServiceResult> Activate(string userid, string email, string password)
        {
            return ChangeLicence("/license/activate", new { UserId = userid, Email = email, Password = password, DeviceId = Environment.MachineName });
        }

        public Task<ServiceResult> Deactivate(string userid)
        {
            return ChangeLicence("/license/deactivate", new { UserId = userid, DeviceId = Environment.MachineName });
        }

        /// <summary>
        /// Fetches the account, keeps it and tells AccountStateChanged.
        /// </summary>
        public async Task Update()
        {
            var result = await SendSignedIn("/account/info", null);
            if (result.StatusCode != (int)StatusCodes.Success)
            {
                Logger.Error("AccountService.Update", result.Error);
                return;
            }

            // The account is stored before the event is raised, so handlers that read settings see
            // the new account.
            var account = JsonConvert.DeserializeObject<AccountMetadata>(result.Data?.ToString());
            mSettingsService.SetSetting(Settings.account_status.ToString(), JsonConvert.SerializeObject(account));
            AccountStateChanged?.Invoke(this, account);
        }

        /// <summary>
        /// A licence change; the account is fetched again after it succeeds.
        /// </summary>
        private async Task<ServiceResult> ChangeLicence(string path, object body)
        {
            // Update runs only after success, so a failed licence change leaves the stored account
            // unchanged.
            var result = await SendSignedIn(path, body);
            if (result.StatusCode == (int)StatusCodes.Success)
            {
                await Update();
            }
            return ToServiceResult(result);
        }

        private async Task<ApiResult> SendSignedIn(string path, object body)
        {
            if (!await RefreshTokenIfNeeded())
            {
                // Returned when there is no token or its refresh failed, without calling the API.
                return new ApiResult("Sign in first: no access token");
            }
            // The token is read again after the refresh so the new one is sent; no body means GET
            // and a body means POST.
            return await Send(body == null ? HttpMethod.Get : HttpMethod.Post, path, mJwtTokenService.GetState().AccessToken, body);
        }

        private static async Task<ApiResult> Send(HttpMethod method, string path, string accessToken, object body)
        {
            // A new client for each request, disposed once the response has been read.
            using (var webClient = new WebClientEx())
            {
                return await webClient.ExecuteRequest(method, path, accessToken, body);
            }
        }

        /// <summary>
        /// Only the status and error cross the pipe; the API's data stays here.
        /// </summary>
        private static ServiceResult ToServiceResult(ApiResult result)
        {
            // Data is dropped here, so tokens and account JSON from the API are not returned to
            // the caller.
            return new ServiceResult(result.StatusCode, result.Error);
        }
    }
}
