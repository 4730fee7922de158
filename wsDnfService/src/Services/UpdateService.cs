/*
 * Keeps the local threat lists current. CheckThreatUpdate fetches threat metadata from the API and
 * caches it as JSON in the "threat_update_payload" setting. IsThreatUpdateAvailable compares the
 * cached version with "current_threat_version". UpdateThreats reads that cached payload, downloads
 * each recognized list into the lists folder on a background task, reloads the definitions and
 * records the version. The update reports progress and its outcome only through
 * ThreatUpdateEventChanged. Each network path first needs RefreshTokenIfNeeded to succeed.
 */
using Common;
using Common.Data;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using wsDnfService.Data;
using wsDnfService.Network;

namespace wsDnfService.Services
{
    public class UpdateService : IUpdateService
    {
        private readonly IAccountService mAccountService;
        private readonly ISettingsService mSettingsService;
        private readonly IJwtTokenService mJwtTokenService;
        private readonly IStoreDatabaseService mStoreDatabaseService;
        public event EventHandler<ThreatUpdateEventChangedArgs> ThreatUpdateEventChanged;

        /// <summary>
        /// These three types are the only entries that are downloaded, each to "&lt;type&gt;.txt".
        /// An entry of any other type is skipped but still raises a progress event.
        /// </summary>
        private string BLOCKERS_TABLE_STR = "ws_dns_blockers";
        private string PHISHING_TABLE_STR = "ws_dns_phishing";
        private string PORNS_TABLE_STR = "ws_dns_porns";
        private string mUrl = Configuration.ApiUrl;

        public UpdateService(IAccountService accountService, ISettingsService settingsService, IJwtTokenService jwtTokenService, IStoreDatabaseService storeDatabaseService)
        {
            mAccountService = accountService;
            mSettingsService = settingsService;
            mJwtTokenService = jwtTokenService;
            mStoreDatabaseService = storeDatabaseService;
        }

        public bool IsThreatUpdateAvailable
        {
            get
            {
                try
                {
                    var payload = mSettingsService.GetSettingString("threat_update_payload");
                    var currentThreatVersion = mSettingsService.GetSettingString("current_threat_version");

                    var metadata = JsonConvert.DeserializeObject<ThreatUpdatePayload>(payload);

                    // Any difference counts as an update, whether or not the version is newer. A
                    // payload that will not parse ends in the catch and reports no update.
                    return metadata != null && metadata.Version != currentThreatVersion;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message);
                    return false;
                }
            }
        }

        public void UpdateThreats()
        {
            // The method returns at once. Everything inside reports through events, and any
            // exception becomes a Failed event instead of reaching the caller.
            Task.Run(async () =>
            {
                try
                {
                    // start progress
                    ThreatUpdateEventChanged?.Invoke(this, new ThreatUpdateEventChangedArgs { Progress = 0, Status = UpdateStatus.Started });

                    var payload = mSettingsService.GetSettingString("threat_update_payload");
                    // If this yields null, the Count check below throws, and the outer catch
                    // reports that as Failed.
                    var responseMetadata = JsonConvert.DeserializeObject<ThreatUpdatePayload>(payload);

                    if (!await mAccountService.RefreshTokenIfNeeded())
                    {
                        Logger.Error("UpdateThreats(): Access token is NULL");
                        ThreatUpdateEventChanged?.Invoke(this, ThreatUpdateEventChangedArgs.Failed("Access token is NULL"));
                        return;
                    }

                    var jwtMetadata = mJwtTokenService.GetState();

                    if (responseMetadata.MetadataCollection.Count == 0)
                    {
                        ThreatUpdateEventChanged?.Invoke(this, ThreatUpdateEventChangedArgs.Failed("Failed to update threats. No threats found to update"));
                        return;
                    }

                    bool syncDatabase = false;
                    bool downloadFailed = false;
                    // Progress starts at 1, and each successful listed download adds 33. Three
                    // successes give 1+33+33+33 = 100, while a failed download adds nothing, so
                    // progress stays below 100. A fourth matching entry would push it past 100.
                    int downloadProgress = 1;

                    using (var webClient = new WebClient())
                    {
                        // The header is set once and sent with every download made through this
                        // one client.
                        webClient.Headers.Add("Authorization", $"Bearer {jwtMetadata.AccessToken}");

                        responseMetadata.MetadataCollection.ForEach(m =>
                        {
                            if (m.Type == BLOCKERS_TABLE_STR || m.Type == PHISHING_TABLE_STR || m.Type == PORNS_TABLE_STR)
                            {
                                try
                                {
                                    // The download overwrites any list already at this path.
                                    var path = Path.Combine(Configuration.CurrentDirectory, "lists", $"{m.Type}.txt");

                                    // mUrl and DownloadPath are joined as they are, with no
                                    // separator added, so the two must already fit together.
                                    webClient.DownloadFile($"{mUrl}{m.DownloadPath}", path);

                                    syncDatabase = true;
                                    downloadProgress += 33;
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error(ex.Message);
                                    downloadFailed = true;
                                }
                            }

                            // This is raised for every entry, skipped ones included, and carries
                            // the unchanged progress for those.
                            ThreatUpdateEventChanged?.Invoke(this, new ThreatUpdateEventChangedArgs { Progress = downloadProgress, Status = UpdateStatus.InProgress });
                        });
                    }

                    // The definitions reload once any list downloaded; the version is stored only
                    // when no list failed, so a run with a failed download is offered again and
                    // reported as failed.
                    if (syncDatabase)
                    {
                        mStoreDatabaseService.LoadDefinitions();

                        if (!downloadFailed)
                            mSettingsService.SetSetting("current_threat_version", responseMetadata.Version);
                    }

                    ThreatUpdateEventChanged?.Invoke(this, downloadFailed ? ThreatUpdateEventChangedArgs.Failed("Failed to download the threat lists") : ThreatUpdateEventChangedArgs.Completed());
                }
                catch (Exception ex)
                {
                    ThreatUpdateEventChanged?.Invoke(this, ThreatUpdateEventChangedArgs.Failed(ex.Message));
                }
            });
        }

        /// <summary>
        /// The check only refreshes the cached payload; it downloads nothing and does not change
        /// "current_threat_version".
        /// </summary>
        public async Task CheckThreatUpdate()
        {
            try
            {
                if (!await mAccountService.RefreshTokenIfNeeded())
                {
                    Logger.Error("Error while checking threats update. Access token is NULL");
                    return;
                }

                var jwtMetadata = mJwtTokenService.GetState();

                using (var webClient = new WebClientEx())
                {
                    var response = await webClient.ExecuteRequest(System.Net.Http.HttpMethod.Get, "/update/threat-metadata/check", jwtMetadata.AccessToken);

                    // Any response but a success leaves the cached payload unchanged.
                    if (response?.StatusCode == (int)StatusCodes.Success)
                    {
                        // A null Data passes null to DeserializeObject, which throws; the catch
                        // below then logs it. The payload is stored in re-serialized form, so only
                        // the fields ThreatUpdatePayload maps are kept.
                        var responseMetadata = JsonConvert.DeserializeObject<ThreatUpdatePayload>(response.Data?.ToString());
                        mSettingsService.SetSetting("threat_update_payload", JsonConvert.SerializeObject(responseMetadata));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Error while updating threats {ex.Message}");
            }
        }
    }
}
