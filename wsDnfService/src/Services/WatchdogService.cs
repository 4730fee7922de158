/*
 * Runs recurring maintenance on a five-minute timer. Every cycle refreshes statistics, and at set
 * cycle numbers it also updates the account and checks for threat updates. The timer is paused
 * while a cycle runs, so cycles never overlap.
 */
using System;
using System.Threading;

namespace wsDnfService.Services
{
    public class WatchdogService : IWatchdogService
    {
        private Timer threadTasksTimer = null;
        /// <summary>
        /// 5 × 60 × 1000 = 300,000 ms, which is five minutes.
        /// </summary>
        private const int threadTasksTimerPeriod = 5 * 60 * 1000;
        private bool isTasksRunning = false;
        private long taskCycle = 0;
        private DateTime lastTasks = DateTime.MinValue;

        private readonly IAccountService mAccountService;
        private readonly IUpdateService mUpdateService;
        private readonly IWSDatabaseService mWSDatabaseService;

        public WatchdogService(IAccountService accountService, IUpdateService updateService, IWSDatabaseService wsDatabaseService)
        {
            mAccountService = accountService;
            mUpdateService = updateService;
            mWSDatabaseService = wsDatabaseService;
        }

        public void Start()
        {
            try
            {
                if (isTasksRunning)
                    return;

                isTasksRunning = true;

                // A due time of 0 runs the first cycle at once.
                threadTasksTimer = new Timer(OnTasks, null, 0, threadTasksTimerPeriod);
            }
            catch { }
        }

        private void OnTasks(Object state)
        {
            try
            {
                ++taskCycle;

                // The timer is stopped for the length of the work, and the finally block restarts
                // it with a full period, so the five minutes count from the end of each cycle.
                threadTasksTimer?.Change(Timeout.Infinite, Timeout.Infinite);

                // This runs on cycles 1 and 2, then on 12, 24, 36 and so on, which is about hourly
                // (12 × 5 min).
                if (taskCycle <= 2 || taskCycle % 12 == 0)
                {
                    mAccountService.Update();
                }
                
                if ((taskCycle == 1 || taskCycle % 72 == 0))
                {
                    // This runs on cycles 1, 72, 144 and so on, every 6 hours (72 × 5 min). The
                    // task is not awaited, so the cycle goes on and the timer restarts while the
                    // check is still running.
                    mUpdateService.CheckThreatUpdate();
                }

                mWSDatabaseService.RefreshStatistics();
            }
            catch { }
            finally 
            {
                threadTasksTimer?.Change(threadTasksTimerPeriod, threadTasksTimerPeriod);

                lastTasks = DateTime.Now;
            }
        }
    }
}
