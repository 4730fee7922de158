/*
 * Tests DNS filtering end to end: the test builds a raw UDP query, sends it to the engine on the
 * loopback port the fixture configured, and reads the reply's result code. A listed domain gets a
 * name error while its setting is on, and other domains get no error. Statistics are compared as
 * before and after deltas because the fixture and its counters are shared by every test in the
 * collection. xUnit constructs the class for each test, so the constructor resets the phishing
 * list and the blacklist before every test.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Common.Data;
using wsDnfService;
using Xunit;

namespace wsDnf.Tests
{
    /// <summary>
    /// DNS filtering through the hub, with the engine and dnslib stand-ins answering on 127.0.0.1.
    /// </summary>
    [Collection("service")]
    public class ProtectionTests
    {
        private const int NoError = 0;
        private const int NameError = 3;
        private readonly ServiceFixture mFixture;

        public ProtectionTests(ServiceFixture fixture)
        {
            mFixture = fixture;
            // Writes the phishing list beside the service and reloads the definitions, so the
            // store holds exactly this one domain in that category.
            File.WriteAllText(Path.Combine(Configuration.CurrentDirectory, "lists", "ws_dns_phishing.txt"), "phish-listed.example\n");
            mFixture.Get<IStoreDatabaseService>().LoadDefinitions();
            // Clears the blacklist that another test may have left set, so only the phishing list
            // can block here.
            mFixture.Server.SetSettings(Settings.blacklist_websites.ToString(), "[]");
        }

        [Fact]
        public void AListedDomainIsBlockedWhileItsSettingIsOnAndEveryRequestIsCounted()
        {
            var server = mFixture.Server;
            server.SetSettings(Settings.phishing_status.ToString(), true);
            Assert.Equal(0, server.StartProtection().Result.StatusCode);
            // The counters are read before querying so that the two queries can be checked as +2
            // total and +1 blocked.
            var before = server.GetCurrentStatistics();

            Assert.Equal(NameError, Query("phish-listed.example"));
            Assert.Equal(NoError, Query("fine.example"));

            var after = server.GetCurrentStatistics();
            Assert.Equal(before.TotalRequestsCount + 2, after.TotalRequestsCount);
            Assert.Equal(before.BlockedRequestsCount + 1, after.BlockedRequestsCount);

            server.SetSettings(Settings.phishing_status.ToString(), false);
            Assert.Equal(NoError, Query("phish-listed.example"));
        }

        [Fact]
        public void ABlacklistedWebsiteIsBlocked()
        {
            // The stored name is mixed case and the query is lower case, so a pass means blacklist
            // matching ignores case.
            mFixture.Server.SetSettings(Settings.blacklist_websites.ToString(), "[\"Blocked-Site.example\"]");
            Assert.Equal(0, mFixture.Server.StartProtection().Result.StatusCode);

            Assert.Equal(NameError, Query("blocked-site.example"));
        }

        [Fact]
        public void NothingIsFilteredOrCountedAfterStopProtection()
        {
            var server = mFixture.Server;
            server.SetSettings(Settings.blacklist_websites.ToString(), "[\"blocked-site.example\"]");
            Assert.Equal(0, server.StartProtection().Result.StatusCode);
            Assert.Equal(0, server.StopProtection().Result.StatusCode);
            var before = server.GetCurrentStatistics();

            Assert.Equal(NoError, Query("blocked-site.example"));
            Assert.Equal(before.TotalRequestsCount, server.GetCurrentStatistics().TotalRequestsCount);
            Assert.False(server.GetSettings().ProtectionStatus);
        }

        /// <summary>
        /// Sends an A query to the engine and returns the answer's RCODE.
        /// </summary>
        private static int Query(string domain)
        {
            var packet = new MemoryStream();
            // Fixed 12-byte header whose first two bytes, 0x12 0x34, come back in the reply and
            // are checked below.
            packet.Write(new byte[] { 0x12, 0x34, 0x01, 0x00, 0, 1, 0, 0, 0, 0, 0, 0 }, 0, 12);
            foreach (var label in domain.Split('.'))
            {
                // Each label is written as its length byte followed by its ASCII bytes; for
                // example, "fine.example" becomes 4 "fine" 7 "example".
                packet.WriteByte((byte)label.Length);
                packet.Write(Encoding.ASCII.GetBytes(label), 0, label.Length);
            }
            packet.Write(new byte[] { 0, 0, 1, 0, 1 }, 0, 5);

            using (var udp = new UdpClient())
            {
                // A lost or missing reply makes Receive throw after five seconds instead of
                // hanging the test.
                udp.Client.ReceiveTimeout = 5000;
                udp.Send(packet.ToArray(), (int)packet.Length, new IPEndPoint(IPAddress.Loopback, ServiceFixture.EnginePort));
                var remote = new IPEndPoint(IPAddress.Any, 0);
                var answer = udp.Receive(ref remote);
                Assert.Equal(0x1234, (answer[0] << 8) | answer[1]);
                Assert.True((answer[2] & 0x80) != 0, "not a response");
                // The low four bits of the fourth byte hold the result code, which is compared
                // with NoError (0) or NameError (3).
                return answer[3] & 0x0F;
            }
        }
    }
}
