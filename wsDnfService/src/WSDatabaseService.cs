/*
 * Counts DNS requests per day and records camera access entries alongside the settings table. The
 * counters live in memory under one lock, are raised by UpdateStatistics on each handled request,
 * and reach disk only when SaveStatistics writes the current day's row. When the date changes, the
 * first call that checks it saves the finished day and starts at zero. Initialize must run before
 * counting so that a restart on the same day continues from the saved totals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Common;
using Common.Data;

namespace wsDnfService
{
    /// <summary>
    /// The service's own database: settings, request statistics per day and camera access entries.
    /// Today's counters are kept in memory and saved over today's row.
    /// </summary>
    public class WSDatabaseService : DatabaseService, IWSDatabaseService
    {
        private const string DayFormat = "yyyy-MM-dd";
        /// <summary>
        /// Guards mDay and both counters, which request callbacks and client calls change from
        /// different threads.
        /// </summary>
        private readonly object mStatisticsLock = new object();
        private DateTime mDay = DateTime.Today;
        private ulong mTotalRequestsCount;
        private ulong mBlockedRequestsCount;

        public event EventHandler<StatisticsMetadata> StatisticsDataReceived;

        public WSDatabaseService()
            : base("wsdnf.db")
        {
        }

        protected override string[] Schema => new[]
        {
            "CREATE TABLE IF NOT EXISTS settings (key TEXT PRIMARY KEY, value TEXT)",
            "CREATE TABLE IF NOT EXISTS statistics (day TEXT PRIMARY KEY, total INTEGER, blocked INTEGER)",
            "CREATE TABLE IF NOT EXISTS camera_access (time TEXT, process TEXT, path TEXT)"
        };

        /// <summary>
        /// Creates the tables and goes on counting from today's saved row.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            lock (mStatisticsLock)
            {
                mDay = DateTime.Today;
                var row = GetRowWhere("statistics", new List<string> { "total", "blocked" }, "day", mDay.ToString(DayFormat, CultureInfo.InvariantCulture));
                // A row with both columns exists only when today was already saved; otherwise both
                // counters start at zero.
                mTotalRequestsCount = row.Count == 2 ? ulong.Parse(row[0]) : 0;
                mBlockedRequestsCount = row.Count == 2 ? ulong.Parse(row[1]) : 0;
            }
            Logger.Debug("WSDatabaseService", "Database ready: settings, statistics, camera_access");
        }

        public void UpdateStatistics(bool isBlockedRequestCounter)
        {
            lock (mStatisticsLock)
            {
                StartNewDayIfNeeded();
                mTotalRequestsCount++;
                if (isBlockedRequestCounter)
                {
                    mBlockedRequestsCount++;
                }
            }
        }

        public void SaveStatistics()
        {
            lock (mStatisticsLock)
            {
                // The counters are written as signed integers to match the INTEGER columns and are
                // read back as Int64.
                InsertRow("statistics", new List<object> { mDay.ToString(DayFormat, CultureInfo.InvariantCulture), (long)mTotalRequestsCount, (long)mBlockedRequestsCount });
            }
        }

        public StatisticsMetadata GetCurrentStatistics()
        {
            lock (mStatisticsLock)
            {
                StartNewDayIfNeeded();
                return new StatisticsMetadata { Date = mDay, TotalRequestsCount = mTotalRequestsCount, BlockedRequestsCount = mBlockedRequestsCount };
            }
        }

        /// <summary>
        /// Every saved day, oldest first, today's counters included.
        /// </summary>
        public List<StatisticsMetadata> GetStatistics()
        {
            // Saving first makes the row for the current day match the in-memory counters before
            // it is read.
            SaveStatistics();
            return Query("SELECT day, total, blocked FROM statistics ORDER BY day", reader => new StatisticsMetadata
            {
                Date = DateTime.ParseExact(reader.GetString(0), DayFormat, CultureInfo.InvariantCulture),
                TotalRequestsCount = (ulong)reader.GetInt64(1),
                BlockedRequestsCount = (ulong)reader.GetInt64(2)
            });
        }

        public void RefreshStatistics()
        {
            SaveStatistics();
            // GetCurrentStatistics may itself roll over to a new day, so listeners can receive
            // zero counts just after midnight.
            StatisticsDataReceived?.Invoke(this, GetCurrentStatistics());
        }

        public void SaveCameraAccessEntry(string process, string path)
        {
            // The time is stored in round-trip format so that it parses back exactly, with its
            // kind, when the history is read.
            InsertRow("camera_access", new List<object> { DateTime.Now.ToString("o", CultureInfo.InvariantCulture), process, path }, false);
        }

        public List<CameraAccessEntry> GetCameraAccessHistory()
        {
            // Ordering by rowid returns entries in the order they were inserted.
            return Query("SELECT time, process, path FROM camera_access ORDER BY rowid", reader => new CameraAccessEntry
            {
                AccessTime = DateTime.Parse(reader.GetString(0), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                ProcessName = reader.IsDBNull(1) ? null : reader.GetString(1),
                Path = reader.IsDBNull(2) ? null : reader.GetString(2)
            });
        }

        /// <summary>
        /// Saves the finished day and starts today's counters at zero; the caller holds the lock.
        /// </summary>
        private void StartNewDayIfNeeded()
        {
            // Today is compared as a date only, so the first call after midnight sees yesterday in
            // mDay.
            if (mDay == DateTime.Today)
            {
                return;
            }

            // SaveStatistics takes the same lock again, which the holding thread may reenter, and
            // writes the finished day's row before mDay changes.
            SaveStatistics();
            mDay = DateTime.Today;
            mTotalRequestsCount = 0;
            mBlockedRequestsCount = 0;
        }
    }
}
