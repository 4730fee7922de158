/*
 * Runs sign-in, password-change and threat-update scenarios through the fixture's Server against
 * the local API server, then reads the callbacks the fixture's Client recorded with Next, which
 * looks for the next callback of a type, optionally matching a predicate. The tests share one
 * injected fixture, so most clear the client first, and the password test restores "secret" in a
 * finally block because the other tests sign in with it.
 */
using System.IO;
using Common.Data;
using wsDnfService;
using wsDnfService.Services;
using Xunit;

namespace wsDnf.Tests
{
    /// <summary>
    /// Account and threat updates through the hub, against the stand-in API.
    /// </summary>
    [Collection("service")]
    public class AccountTests
    {
        private readonly ServiceFixture mFixture;

        public AccountTests(ServiceFixture fixture)
        {
            mFixture = fixture;
        }

        [Fact]
        public void ActivateSignsInAndTheRefusalReachesTheResultAndTheClient()
        {
            // Clearing first makes Next see only the callbacks of this Activate call, not ones
            // left by earlier tests.
            mFixture.Client.Clear();

            var result = mFixture.Server.Activate("test@example.com", "secret").Result;

            // Sign-in succeeds but licence activation is refused, so the result carries
            // ActivateFailed while the account data still reaches the client.
            Assert.Equal((int)StatusCodes.ActivateFailed, result.StatusCode);
            Assert.Equal("u-7", mFixture.Client.Next<AccountMetadata>().User.UserId);
            // The error callback must carry the same text as the returned result.
            Assert.NotNull(mFixture.Client.Next<ServiceResult>(error => error.Error == result.Error));
            Assert.Equal("u-7", mFixture.Server.GetAccountInfo().User.UserId);
            Assert.Equal((int)StatusCodes.StartTrialFailed, mFixture.Server.StartTrial().Result.StatusCode);
        }

        [Fact]
        public void ActivateReturnsWhileAClientIsBusyWithItsCallbackAndTheCallbacksKeepTheirOrder()
        {
            mFixture.Client.Clear();
            // Reset keeps the client blocked in its account callback; Wait(5000) then proves
            // Activate completes without waiting for the client, and Set in finally releases it
            // even when the assert fails.
            mFixture.Client.AccountGate.Reset();
            try
            {
                Assert.True(mFixture.Server.Activate("test@example.com", "secret").Wait(5000));
            }
            finally
            {
                mFixture.Client.AccountGate.Set();
            }

            // Next skips what comes before its match: an error ahead of the account would be lost.
            Assert.NotNull(mFixture.Client.Next<AccountMetadata>());
            Assert.NotNull(mFixture.Client.Next<ServiceResult>());
        }

        [Fact]
        public void AWrongPasswordIsRefused()
        {
            // A wrong password fails at sign-in, which reports AccountNotFound rather than
            // ActivateFailed.
            Assert.Equal((int)StatusCodes.AccountNotFound, mFixture.Server.Activate("test@example.com", "wrong").Result.StatusCode);
        }

        [Fact]
        public void AChangedPasswordSignsInAndTheOldOneNoLonger()
        {
            var server = mFixture.Server;
            server.Activate("test@example.com", "secret").Wait();
            // A wrong current password must be refused before the real change is made.
            Assert.NotEqual(0, server.ChangePassword("test@example.com", "wrong", "changed").Result.StatusCode);

            Assert.Equal(0, server.ChangePassword("test@example.com", "secret", "changed").Result.StatusCode);
            try
            {
                // The old password no longer signs in, while the new one gets past sign-in and
                // fails only at activation, as every activation does here.
                Assert.Equal((int)StatusCodes.AccountNotFound, server.Activate("test@example.com", "secret").Result.StatusCode);
                Assert.Equal((int)StatusCodes.ActivateFailed, server.Activate("test@example.com", "changed").Result.StatusCode);
            }
            finally
            {
                // Restores "secret" for the other tests sharing the fixture, even when an assert
                // above failed.
                server.ChangePassword("test@example.com", "changed", "secret").Wait();
            }
        }

        [Fact]
        public void AnUpdateDownloadsTheListsStoresTheVersionAndReportsProgress()
        {
            var update = mFixture.Get<IUpdateService>();
            mFixture.Server.Activate("test@example.com", "secret").Wait();
            // Checking first makes the update known as available; the second check after the
            // update must find nothing newer.
            update.CheckThreatUpdate().Wait();
            Assert.True(mFixture.Server.IsThreatUpdateAvailable());
            // Cleared after the check so only the update's own progress callbacks are read.
            mFixture.Client.Clear();

            mFixture.Server.UpdateThreats();

            // The three statuses are checked in the order they must arrive.
            Assert.NotNull(mFixture.Client.Next<ThreatUpdateEventChangedArgs>(e => e.Status == UpdateStatus.Started));
            Assert.NotNull(mFixture.Client.Next<ThreatUpdateEventChangedArgs>(e => e.Status == UpdateStatus.InProgress));
            Assert.NotNull(mFixture.Client.Next<ThreatUpdateEventChangedArgs>(e => e.Status == UpdateStatus.Completed));
            // A domain from the downloaded lists now counts as a porn domain, showing the lists
            // reached the store.
            Assert.True(mFixture.Get<IStoreDatabaseService>().IsPornDomain(new[] { "feed-listed.example" }));

            update.CheckThreatUpdate().Wait();
            Assert.False(mFixture.Server.IsThreatUpdateAvailable());
        }
    }
}
