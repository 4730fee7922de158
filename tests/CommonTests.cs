/*
 * Tests rules of the shared data contract that the service and client rely on. Values are
 * round-tripped through the serializer the pipe uses, to check that a derived result keeps its
 * type and that nested account data survives. A last test checks that elapsed time never wraps
 * below zero.
 */
using System.IO;
using System.Runtime.Serialization;
using Common.Data;
using Common.Utilities;
using Xunit;

namespace wsDnf.Tests
{
    /// <summary>
    /// Rules of the shared contract that the jobs rest on.
    /// </summary>
    public class CommonTests
    {
        /// <summary>
        /// The serializer is built for the declared type T, not for the runtime type, just as a
        /// contract typed as ServiceResult would be.
        /// </summary>
        private static T RoundTrip<T>(T value)
        {
            // The serializer WCF uses on the pipe.
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        [Fact]
        public void ApiResultCrossesThePipeAsServiceResult()
        {
            ServiceResult result = new ApiResult((int)StatusCodes.ActivateFailed, "refused") { Data = "{}" };

            var copy = RoundTrip(result);

            // Passes only if the ServiceResult contract accepts ApiResult as a known type, so the
            // derived type comes back instead of a bare ServiceResult.
            Assert.IsType<ApiResult>(copy);
            Assert.Equal((int)StatusCodes.ActivateFailed, copy.StatusCode);
            Assert.Equal("refused", copy.Error);
            Assert.Equal(0, new ServiceResult().StatusCode);
        }

        [Fact]
        public void SettingsWithAccountCrossThePipe()
        {
            var settings = new SettingsMetadata
            {
                ProtectionStatus = true,
                BlacklistWebsites = new System.Collections.Generic.List<string> { "a.example" },
                Account = new AccountMetadata
                {
                    User = new UserMetadata { UserId = "u1" },
                    Subscription = new SubscriptionMetadata { SubscriptionStatus = nameof(SubscriptionType.Trial), SubscriptionEnd = 1700000000 },
                    IsDeviceActivated = true
                }
            };

            var copy = RoundTrip(settings);

            Assert.True(copy.ProtectionStatus);
            Assert.Equal(new[] { "a.example" }, copy.BlacklistWebsites);
            Assert.Equal("u1", copy.Account.User.UserId);
            Assert.Equal(1700000000ul, copy.Account.Subscription.SubscriptionEnd);
        }

        [Fact]
        public void ElapsedNeverWrapsWhenTheStartIsAhead()
        {
            // A start 100 seconds ahead gives 0 rather than a huge wrapped unsigned value; the
            // second check uses >= because the clock may tick between the two Now calls.
            Assert.Equal(0ul, TimeUtils.Elapsed(TimeUtils.Now() + 100));
            Assert.True(TimeUtils.Elapsed(TimeUtils.Now() - 40) >= 40ul);
        }
    }
}
