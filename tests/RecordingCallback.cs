using System;
using System.Collections.Concurrent;
using System.Threading;
using Common.Contract;
using Common.Data;

namespace wsDnf.Tests
{
    /// <summary>
    /// A connected client that records every callback; it can be told to fail like a gone client.
    /// </summary>
    public class RecordingCallback : IWSDnfClientCallback
    {
        public bool Fail { get; set; }

        public BlockingCollection<object> Received { get; } = new BlockingCollection<object>();

        /// <summary>
        /// While reset, the account callback waits inside the call until it is set.
        /// </summary>
        public ManualResetEventSlim AccountGate { get; } = new ManualResetEventSlim(true);

        public void NotifyOnAccountStateChanged(AccountMetadata accountMetadata)
        {
            AccountGate.Wait();
            Record(accountMetadata);
        }

        public void NotifyOnMicrophoneAcccess(ProcessMetadata data) => Record(data);

        public void NotifyOnCameraAccess(ProcessMetadata data) => Record(data);

        public void NotifyOnStatisticsData(StatisticsMetadata data) => Record(data);

        public void NotifyOnThreatUpdateProgressChanged(ThreatUpdateEventChangedArgs data) => Record(data);

        public void NotifyOnError(ServiceResult error) => Record(error);

        /// <summary>
        /// The next callback of type T within the timeout, skipping others; null when none came.
        /// </summary>
        public T Next<T>(Func<T, bool> match = null, int timeoutMs = 10000) where T : class
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (Received.TryTake(out var item, Math.Max(0, (int)(deadline - DateTime.UtcNow).TotalMilliseconds)))
            {
                if (item is T found && (match == null || match(found)))
                {
                    return found;
                }
            }
            return null;
        }

        public void Clear()
        {
            while (Received.TryTake(out _))
            {
            }
        }

        private void Record(object data)
        {
            if (Fail)
            {
                throw new ObjectDisposedException("client");
            }
            Received.Add(data);
        }
    }
}
