/*
 * Tests settings, startup registration, statistics, list definitions and client delivery through
 * the running service shared by the collection. Each test either restores what it changes or
 * measures by delta, because settings and counters persist across the tests that share the
 * fixture. Statistics are checked at three points: the live counters, the stored daily history,
 * and a second database service opened on the same file. The hub tests connect a failing callback
 * and use ordered deliveries to tell when it has been passed over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Data;
using Microsoft.Win32;
using wsDnfService;
using Xunit;

namespace wsDnf.Tests
{
    /// <summary>
    /// Settings, statistics, definitions and the hub's clients, through the started service.
    /// </summary>
    [Collection("service")]
    public class ServiceTests
    {
        private readonly ServiceFixture mFixture;

        public ServiceTests(ServiceFixture fixture)
        {
            mFixture = fixture;
        }

        [Fact]
        public void SettingsAreStoredAndReadBackByName()
        {
            var server = mFixture.Server;

            Assert.Equal(0, server.SetSettings(Settings.hide_on_close.ToString(), true).StatusCode);
            // The blacklist is stored as a JSON array string and read back as a list that keeps
            // the same order.
            Assert.Equal(0, server.SetSettings(Settings.blacklist_websites.ToString(), "[\"a.example\",\"b.example\"]").StatusCode);
            var settings = server.GetSettings();
            Assert.True(settings.HideOnClose);
            Assert.Equal(new List<string> { "a.example", "b.example" }, settings.BlacklistWebsites);

            Assert.Equal(0, server.SetSettings(Settings.hide_on_close.ToString(), false).StatusCode);
            Assert.False(server.GetSettings().HideOnClose);

            // A name that is not a setting is refused and stores nothing.
            Assert.NotEqual(0, server.SetSettings("OptionsHideOnClose", true).StatusCode);
            Assert.False(server.GetSettings().HideOnClose);
        }

        [Fact]
        public void StartWithWindowsWritesAndDeletesTheClientsRunValue()
        {
            const string run = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            try
            {
                // Turning the setting on must write a Run value under the local machine key that
                // points at the client beside the service.
                Assert.Equal(0, mFixture.Server.SetSettings(Settings.auto_start_at_startup.ToString(), true).StatusCode);
                var client = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wsDnsClient.exe");
                // The value is the quoted full path followed by -minimize.
                Assert.Equal($"\"{client}\" -minimize", Registry.GetValue(run, "wsDnsClient", null));
                Assert.True(mFixture.Server.GetSettings().AutoStartOnStartup);
            }
            finally
            {
                // In finally, so the Run value is removed even when an assertion above fails; the
                // check after the block then proves that the value was deleted.
                Assert.Equal(0, mFixture.Server.SetSettings(Settings.auto_start_at_startup.ToString(), false).StatusCode);
            }
            Assert.Null(Registry.GetValue(run, "wsDnsClient", null));
        }

        [Fact]
        public void StatisticsAreCountedSavedAndKeptInTheHistory()
        {
            var database = mFixture.Get<IWSDatabaseService>();
            var before = mFixture.Server.GetCurrentStatistics();

            // true counts a blocked request and false an allowed one, so the total rises by 2 and
            // the blocked count by 1.
            database.UpdateStatistics(true);
            database.UpdateStatistics(false);

            var now = mFixture.Server.GetCurrentStatistics();
            Assert.Equal(before.TotalRequestsCount + 2, now.TotalRequestsCount);
            Assert.Equal(before.BlockedRequestsCount + 1, now.BlockedRequestsCount);

            // Single also proves that the history holds exactly one row for today.
            var today = mFixture.Server.GetStatistics().Single(day => day.Date == DateTime.Today);
            Assert.Equal(now.TotalRequestsCount, today.TotalRequestsCount);
            Assert.Equal(now.BlockedRequestsCount, today.BlockedRequestsCount);

            // A restarted service counts on from the saved day.
            var restarted = new WSDatabaseService();
            // A second database service on the same file reads today's saved row, so its counters
            // start where the running service's counters are now.
            restarted.Initialize();
            Assert.Equal(now.TotalRequestsCount, restarted.GetCurrentStatistics().TotalRequestsCount);

            mFixture.Client.Clear();
            database.RefreshStatistics();
            // The match skips any older statistics callbacks and waits for one carrying the
            // current total.
            Assert.NotNull(mFixture.Client.Next<StatisticsMetadata>(data => data.TotalRequestsCount == now.TotalRequestsCount));
        }

        [Fact]
        public void DefinitionsAreLoadedFromTheListFiles()
        {
            var store = mFixture.Get<IStoreDatabaseService>();
            // Two names plus an empty line: the second name is upper case with a trailing dot.
            File.WriteAllText(Path.Combine(Configuration.CurrentDirectory, "lists", "ws_dns_blockers.txt"), "listed-ad.example\nUPPER.example.\n\n");

            store.LoadDefinitions();

            Assert.True(store.IsAdBlocker(new[] { "other.example", "listed-ad.example" }));
            // UPPER.example. matches upper.example, so loading lowercases names and strips the
            // trailing dot.
            Assert.True(store.IsAdBlocker(new[] { "upper.example" }));
            // ads.example is not listed, so a lookup needs an exact name and not a similar one.
            Assert.False(store.IsAdBlocker(new[] { "ads.example" }));
            Assert.False(store.IsPornDomain(new[] { "listed-ad.example" }));
        }

        [Fact]
        public void AGoneClientIsDroppedWhileTheOthersStillHear()
        {
            var hub = (WSClientService)mFixture.Get<IWSClientService>();
            // With Fail set, every callback to this client throws ObjectDisposedException, as a
            // closed channel would.
            var gone = new RecordingCallback { Fail = true };
            Assert.True(hub.Connect(gone));
            mFixture.Client.Clear();

            // Deliveries run in order: once the second reaches the client, the first has passed the gone one.
            mFixture.Get<IWSDatabaseService>().RefreshStatistics();
            mFixture.Get<IWSDatabaseService>().RefreshStatistics();
            Assert.NotNull(mFixture.Client.Next<StatisticsMetadata>());
            Assert.NotNull(mFixture.Client.Next<StatisticsMetadata>());

            // The client can now record again, so an empty receive after the third refresh shows
            // it was removed from the hub, not just failing.
            gone.Fail = false;
            mFixture.Get<IWSDatabaseService>().RefreshStatistics();
            Assert.Null(gone.Next<StatisticsMetadata>(timeoutMs: 300));
        }
    }
}
