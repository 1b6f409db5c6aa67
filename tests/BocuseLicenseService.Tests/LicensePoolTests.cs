/*
 * Checks LicensePool's request rules directly, without the service.
 */
using System;
using LicenseWrapper;
using Xunit;

namespace BocuseLicenseService.Tests
{
    public class LicensePoolTests
    {
        [Fact]
        public void SeatsAreClaimedRenewedAndRefusedByTheRules()
        {
            var dongle = new Dongle();
            // Type 1 expires today, so it is still valid, with one seat; type 2 expired yesterday.
            dongle.LicenseEntries.Add(new LicenseEntry(1, 1, DateTime.Today));
            dongle.LicenseEntries.Add(new LicenseEntry(2, 5, DateTime.Today.AddDays(-1)));
            var pool = new LicensePool(dongle);

            Assert.Equal(ERequestResult.Ok, pool.RequestLicense("a", 1));
            // The second request renews "a"'s own seat rather than taking another, so none is left
            // for "b".
            Assert.Equal(ERequestResult.Ok, pool.RequestLicense("a", 1));
            Assert.Equal(0, pool.NumAvailableLicensesForType(1));
            Assert.Equal(ERequestResult.NoSeatAvailable, pool.RequestLicense("b", 1));
            Assert.Equal(ERequestResult.LicenseExpired, pool.RequestLicense("a", 2));
            Assert.Equal(ERequestResult.NoLicenseOfType, pool.RequestLicense("a", 3));
        }
    }
}
