namespace Common.Data
{
    using System;

    /// <summary>
    /// Class responsible for handling the request counters of one day.
    /// </summary>
    public class StatisticsMetadata
    {
        /// <summary>
        /// Gets or sets the day the counters belong to.
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Gets or sets the count of every request, blocked ones included.
        /// </summary>
        public ulong TotalRequestsCount { get; set; }

        /// <summary>
        /// Gets or sets the count of blocked requests.
        /// </summary>
        public ulong BlockedRequestsCount { get; set; }
    }
}
