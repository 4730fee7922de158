using System;
using System.Linq;
using System.Runtime.InteropServices;
using Common;
using Common.Data;
using wsDnfService.Data;
using wsDnfService.Native;
using wsDnfService.Services;

namespace wsDnfService.Services.Protection
{
    /// <summary>
    /// Handles each DNS request the engine hands over while filtering is on: a request for a domain
    /// on a list whose setting is on, or on the user's blacklist, is answered with a name error.
    /// Every request is counted.
    /// </summary>
    public class DnsRequestHandler
    {
        private const uint RCODE_NAME_ERROR = 3;

        private readonly ISettingsService mSettingsService;
        private readonly IStoreDatabaseService mStoreDatabaseService;
        private readonly IWSDatabaseService mWSDatabaseService;
        private readonly object mEngineLock = new object();

        // Kept referenced for as long as the engine may call them.
        private readonly DnsEngineNative.RequestHandlerCallback mRequestHandler;
        private readonly DnsEngineNative.ActualFreeBufferHandlerCallback mFreeBufferHandler;
        private bool mEngineStarted;

        public DnsRequestHandler(ISettingsService settingsService, IStoreDatabaseService storeDatabaseService, IWSDatabaseService wsDatabaseService)
        {
            mSettingsService = settingsService;
            mStoreDatabaseService = storeDatabaseService;
            mWSDatabaseService = wsDatabaseService;
            mRequestHandler = OnRequest;
            mFreeBufferHandler = OnFreeBuffer;
        }

        /// <summary>
        /// Starts the engine once, registers the handlers and turns filtering on.
        /// </summary>
        public ServiceResult Start()
        {
            try
            {
                lock (mEngineLock)
                {
                    if (!mEngineStarted)
                    {
                        if (DnsEngineNative.StartEngine() != 0)
                        {
                            return new ServiceResult((int)StatusCodes.Error, "The DNS engine failed to start");
                        }
                        mEngineStarted = true;
                        DnsEngineNative.RegisterCallback(mRequestHandler, mFreeBufferHandler);
                    }
                    return SetFiltering(true);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("DnsRequestHandler.Start", ex.Message);
                return new ServiceResult((int)StatusCodes.Error, ex.Message);
            }
        }

        /// <summary>
        /// Turns filtering off; the engine passes every request on.
        /// </summary>
        public ServiceResult Stop()
        {
            lock (mEngineLock)
            {
                return mEngineStarted ? SetFiltering(false) : new ServiceResult();
            }
        }

        /// <summary>
        /// Stops the engine when the service stops.
        /// </summary>
        public void Shutdown()
        {
            lock (mEngineLock)
            {
                if (mEngineStarted)
                {
                    DnsEngineNative.StopEngine();
                    mEngineStarted = false;
                }
            }
        }

        private static ServiceResult SetFiltering(bool state)
        {
            return DnsEngineNative.SetFilteringState(state) == 0
                ? new ServiceResult()
                : new ServiceResult((int)StatusCodes.Error, "The DNS engine refused to change filtering");
        }

        private void OnRequest(IntPtr m_buf, int m_len, ref DnsEngineNative.CL_RESPONSE clResponse)
        {
            try
            {
                var resolved = DnsLibNative.GetDomain(m_buf, m_len);
                var domains = resolved == IntPtr.Zero ? new string[0] : Marshal.PtrToStringAnsi(resolved).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                var packet = new PacketMetadata(false, domains, resolved);

                var blocked = IsBlocked(packet.Domains);
                mWSDatabaseService.UpdateStatistics(blocked);
                if (!blocked)
                {
                    return;
                }

                // The answer is the request itself with the name error set; the engine frees it
                // through OnFreeBuffer once sent.
                var answer = Marshal.AllocHGlobal(m_len);
                Win32Native.CopyMemory(answer, m_buf, (uint)m_len);
                DnsLibNative.SetRCode(answer, m_len, RCODE_NAME_ERROR);
                clResponse.m_buf = answer;
                clResponse.m_len = m_len;
            }
            catch (Exception ex)
            {
                Logger.Error("DnsRequestHandler", ex.Message);
            }
        }

        private bool IsBlocked(string[] domains)
        {
            if (domains.Length == 0)
            {
                return false;
            }

            return (mSettingsService.GetSettingBool(Settings.ads_blocker.ToString()) && mStoreDatabaseService.IsAdBlocker(domains))
                || (mSettingsService.GetSettingBool(Settings.pornography_status.ToString()) && mStoreDatabaseService.IsPornDomain(domains))
                || (mSettingsService.GetSettingBool(Settings.phishing_status.ToString()) && mStoreDatabaseService.IsPhishingDomain(domains))
                || mSettingsService.GetSettingStringArray(Settings.blacklist_websites.ToString())
                    .Any(website => domains.Contains(website.Trim().TrimEnd('.'), StringComparer.OrdinalIgnoreCase));
        }

        private void OnFreeBuffer(IntPtr m_buf)
        {
            Marshal.FreeHGlobal(m_buf);
        }
    }
}
