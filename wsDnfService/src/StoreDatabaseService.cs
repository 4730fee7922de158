/*
 * Loads three domain lists into their own tables and answers whether any of a request's domains is
 * in one of them. Each domain is normalized the same way when it is stored and when it is looked
 * up, so matching ignores case, surrounding spaces and a trailing dot. Each of the three public
 * checks is a one-row lookup in its table.
 */
using System;
using System.IO;
using System.Linq;
using Common;

namespace wsDnfService
{
    /// <summary>
    /// The threat definitions: one table of domains per list, loaded from lists/&lt;table&gt;.txt
    /// beside the service, one domain a line.
    /// </summary>
    public class StoreDatabaseService : DatabaseService, IStoreDatabaseService
    {
        private const string BlockersTable = "ws_dns_blockers";
        private const string PhishingTable = "ws_dns_phishing";
        private const string PornsTable = "ws_dns_porns";
        private static readonly string[] Tables = { BlockersTable, PhishingTable, PornsTable };

        public StoreDatabaseService()
            : base("store.db")
        {
        }

        /// <summary>
        /// The domain column is the primary key, so a list with duplicate lines keeps each domain
        /// once.
        /// </summary>
        protected override string[] Schema => Tables.Select(t => $"CREATE TABLE IF NOT EXISTS {t} (domain TEXT PRIMARY KEY)").ToArray();

        /// <summary>
        /// Replaces each table with its list file; a missing file leaves its table as it is.
        /// </summary>
        public void LoadDefinitions()
        {
            foreach (var table in Tables)
            {
                var path = Path.Combine(Configuration.CurrentDirectory, "lists", table + ".txt");
                if (!File.Exists(path))
                {
                    Logger.Debug("StoreDatabaseService", $"No list file for {table}");
                    continue;
                }

                // Normalizing first means lines such as " Example.COM. " and "example.com" become
                // the same key, and blank lines are dropped.
                var domains = File.ReadAllLines(path).Select(Normalize).Where(d => d.Length > 0).ToList();
                using (var connection = Open())
                using (var transaction = connection.BeginTransaction())
                {
                    // The delete and the inserts share one transaction, so the old rows are
                    // replaced only when the commit runs.
                    using (var delete = Command(connection, $"DELETE FROM {table}", new object[0]))
                    {
                        delete.Transaction = transaction;
                        delete.ExecuteNonQuery();
                    }
                    // One command is reused for every domain, and only its first parameter's value
                    // changes; INSERT OR IGNORE skips a domain already inserted.
                    using (var insert = Command(connection, $"INSERT OR IGNORE INTO {table} VALUES (@p0)", new object[] { "" }))
                    {
                        insert.Transaction = transaction;
                        foreach (var domain in domains)
                        {
                            insert.Parameters[0].Value = domain;
                            insert.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
                Logger.Debug("StoreDatabaseService", $"Definitions loaded: {table} {domains.Count}");
            }
        }

        public bool IsAdBlocker(string[] domains)
        {
            return Contains(BlockersTable, domains);
        }

        public bool IsPornDomain(string[] domains)
        {
            return Contains(PornsTable, domains);
        }

        public bool IsPhishingDomain(string[] domains)
        {
            return Contains(PhishingTable, domains);
        }

        private bool Contains(string table, string[] domains)
        {
            if (domains == null || domains.Length == 0)
            {
                return false;
            }

            // Lookups are normalized like the stored rows, so "Ads.Example.NET." matches the row
            // "ads.example.net".
            var values = domains.Select(Normalize).ToArray<object>();
            // Each value gets a parameter named by its position, e.g. two domains give "@p0,@p1",
            // in the same order as the values passed to Query.
            var names = string.Join(",", values.Select((v, i) => "@p" + i));
            // LIMIT 1 stops at the first match; a single returned row means the domain is blocked.
            return Query($"SELECT 1 FROM {table} WHERE domain IN ({names}) LIMIT 1", reader => true, values).Count > 0;
        }

        private static string Normalize(string domain)
        {
            return (domain ?? "").Trim().TrimEnd('.').ToLowerInvariant();
        }
    }
}
