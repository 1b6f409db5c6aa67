/*
 * Drives the running service over HTTP: a class fixture starts the singleton ServiceHandler once,
 * and each test installs a fresh LicensePool over a dongle with serial 5A17 before calling routes
 * for seats, seat lists, the monitor page, the serial number, upgrades and errors. Seat answers
 * come AES-encrypted inside LicenseInfo tags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using LicenseWrapper;
using log4net.Appender;
using Newtonsoft.Json.Linq;
using UpgradeWebServiceStandIn;
using Utilities;
using Xunit;

namespace BocuseLicenseService.Tests
{
    // Starts the service as Program.Main does, on the port that its IpPortFile gives.
    public sealed class ServiceFixture : IDisposable
    {
        public ServiceFixture()
        {
            var ipPortFile = Path.GetTempFileName();
            File.WriteAllText(ipPortFile, "18091\n");
            ServiceHandler.Instance.IpPortFile = ipPortFile;
            Environment.SetEnvironmentVariable("UPGRADE_WEB_SERVICE", "http://localhost:18092/BocuseLicenseService.svc");
            ServiceHandler.Instance.StartService();
        }

        public void Dispose()
        {
            ServiceHandler.Instance.StopService();
        }
    }

    public class ServiceJobsTests : IClassFixture<ServiceFixture>
    {
        private static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri("http://localhost:18091") };
        private readonly Dongle _dongle;

        /// <summary>
        /// xUnit builds a new instance per test, so each test starts with an empty dongle, a new
        /// pool and no claim callback on the shared ServiceHandler.
        /// </summary>
        public ServiceJobsTests()
        {
            _dongle = NewDongle("5A17");
            ServiceHandler.Instance.LicensePool = new LicensePool(_dongle);
            ServiceHandler.Instance.LicenseClaimed = null;
        }

        [Fact]
        public void SeatRequestAnswersEncryptedResultAndReportsTheClaim()
        {
            _dongle.LicenseEntries.Add(new LicenseEntry(3, 1, DateTime.Today.AddDays(30)));
            var claims = new List<(int, int)>();
            ServiceHandler.Instance.LicenseClaimed = (licenseType, available) => claims.Add((licenseType, available));

            // 0 is Ok; type 4 has no entry, giving 1, NoLicenseOfType.
            Assert.Equal("{\"requestResult\":0}", RequestSeat("client1", "3"));
            Assert.Equal("{\"requestResult\":1}", RequestSeat("client1", "4"));
            // Only the granted request is reported, with type 3 and 0 seats left of 1.
            Assert.Equal(new[] { (3, 0) }, claims);
        }

        [Fact]
        public void SeatsThatAreNotRenewedTimeOut()
        {
            ServiceHandler.Instance.LicensePool = new LicensePool(_dongle, TimeSpan.FromMilliseconds(500));
            _dongle.LicenseEntries.Add(new LicenseEntry(3, 1, DateTime.Today.AddDays(30)));

            Assert.Equal("{\"requestResult\":0}", RequestSeat("client1", "3"));
            Assert.Equal("{\"requestResult\":3}", RequestSeat("client2", "3"));
            // Nothing in the test frees client1's seat, so the service is expected to drop
            // timed-out seats itself; the 3 above was NoSeatAvailable.
            Thread.Sleep(1000);
            Assert.Equal("{\"requestResult\":0}", RequestSeat("client2", "3"));
        }

        [Fact]
        public void SeatInformationIsJson()
        {
            _dongle.LicenseEntries.Add(new LicenseEntry(3, 2, new DateTime(2030, 1, 31)));

            var licenses = JObject.Parse(Send(HttpMethod.Get, "/licenses"))["licenses"];
            Assert.Equal(3, (int)licenses[0]["LicenseTypeId"]);
            Assert.Equal(2, (int)licenses[0]["NumberOfAvailableSeats"]);
            Assert.Equal(Send(HttpMethod.Get, "/licenses"), Send(HttpMethod.Get, "/licenses/anything"));
        }

        [Fact]
        public void MonitorPageShowsTheDongleAndItsLicenses()
        {
            // The date uses the current culture's short format "d".
            Assert.Contains("no licenses yet installed. System date: " + DateTime.Now.ToString("d") + ". &nbsp; Dongle ID: 5A17", Send(HttpMethod.Get, "/licenses/monitor"));

            _dongle.LicenseEntries.Add(new LicenseEntry(3, 2, DateTime.Today.AddDays(30)));
            RequestSeat("client1", "3");
            var page = Send(HttpMethod.Get, "/licenses/monitor");
            // Unknown is what ApplicationTypes gives for an unlisted id; 1 and 2 fit one claimed
            // seat out of two.
            Assert.Contains("<tr><td>3</td><td>Unknown</td><td>1</td><td>2</td>", page);
            Assert.Contains("Total seats in use: 1", page);

            // A dongle with no DONGLE_SERIAL reports serial "0", and the page asks to check the
            // connection.
            ServiceHandler.Instance.LicensePool = new LicensePool(NewDongle(null));
            Assert.Contains("Check dongle connection", Send(HttpMethod.Get, "/licenses/monitor"));
        }

        [Fact]
        public void SerialNumberIsTheDongles()
        {
            Assert.Equal("5A17", Send(HttpMethod.Get, "/licenses/serialnumber"));
        }

        [Fact]
        public void UpgradeWithAPackageThatDoesNotDecryptAnswersEmpty()
        {
            // %3D%3D is a URL-encoded "=="; the answer is empty and no entries are written.
            Assert.Equal("", Send(HttpMethod.Post, "/licenses/upgrade", "licenseString=bm90IGEgcGFja2FnZQ%3D%3D"));
            Assert.Empty(_dongle.LicenseEntries);
        }

        [Fact]
        public void ARouteThatThrowsIsAnsweredByTheStatusCodeHandlerAndLogged()
        {
            var log = new MemoryAppender();
            log4net.Config.BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(ServiceHandler).Assembly), log);

            // "notanumber" cannot convert to a number, so the route throws FormatException and the
            // request ends as a 500; the handler's text is the answer and the trace, after
            // "<br><br>", reaches the log.
            Assert.Equal("License server returned status code: InternalServerError", Send(HttpMethod.Post, "/licenses/license/client1/notanumber/"));
            Assert.Contains(log.GetEvents(), e => e.RenderedMessage.Contains("<br><br>System.FormatException"));
        }

        [Fact]
        public void CheckForUpgradeFindsNoPackageWhenTheWebServiceRefuses()
        {
            using (new UpgradeWebService("http://localhost:18092/"))
            {
                Assert.Equal("invalidpack", Send(HttpMethod.Get, "/licenses/checkupgrade"));
            }
            Assert.Equal("nochange", Send(HttpMethod.Get, "/licenses/checkupgrade"));
        }

        [Fact]
        public void ApplyAutoUpgradeFailsWhenTheWebServiceSendsNoPackage()
        {
            using (new UpgradeWebService("http://localhost:18092/"))
            {
                Assert.Equal("", Send(HttpMethod.Get, "/licenses/applyautoupg"));
            }
        }

        private static Dongle NewDongle(string serialNumber)
        {
            // The variable is process-wide and the Dongle reads it when constructed; null deletes
            // it, giving serial "0".
            Environment.SetEnvironmentVariable("DONGLE_SERIAL", serialNumber);
            return new Dongle();
        }

        private static string RequestSeat(string uid, string licenseTypeId)
        {
            var answer = Send(HttpMethod.Post, "/licenses/license/" + uid + "/" + licenseTypeId + "/");
            Assert.StartsWith("<LicenseInfo>", answer);
            Assert.EndsWith("</LicenseInfo>", answer);
            // "<LicenseInfo>" is 13 characters and "</LicenseInfo>" 14, hence length minus 27.
            return new AesEncryption().DecryptString(answer.Substring(13, answer.Length - 27));
        }

        private static string Send(HttpMethod method, string path, string form = "")
        {
            var request = new HttpRequestMessage(method, path);
            if (method == HttpMethod.Post)
            {
                // Every POST has a body, even an empty one, so it carries a Content-Length and
                // avoids the host's 411.
                request.Content = new StringContent(form, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
            }
            return Http.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
        }
    }
}
