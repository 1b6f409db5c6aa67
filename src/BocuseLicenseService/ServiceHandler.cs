/*
 * Lets a network listener reach the license pool through one lazily created handler. StartService
 * reads the upgrade endpoint, taking UPGRADE_WEB_SERVICE over the built-in address, and starts the
 * RestfulServerListener with the port file. Seat requests and seat listings come back as JSON, and
 * the status page comes back as auto-refreshing HTML; each first releases timed-out seats.
 * Upgrades decode a package string and pass it to the pool, whether a caller supplies it or it is
 * fetched from the SOAP service by dongle serial. The endpoint is set only in StartService, so the
 * web-service calls depend on the service having started.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Reflection;
using System.Text;

using log4net;

using LicenseUtilities;

using LicenseWrapper;

using Newtonsoft.Json;

using NucleosLicenseService.UpgradeWebServiceReference;

using Utilities;

namespace BocuseLicenseService
{
	public class ServiceHandler : IServiceHandler
	{
		private readonly ILog _log = LogManager.GetLogger(typeof(ServiceHandler));

		// All the accessors to the service are encapsulated in this object
		private readonly RestfulServerListener _serverListener;

		private const string LiveWebServiceEndpoint = "http://licenses.example//BocuseLicenseService.svc";

		private static IServiceHandler _instance;
		private static ApplicationTypes _appTypes;
		private string _webServiceEndpoint;

		private ServiceHandler()
		{
			_serverListener = new RestfulServerListener();
		}

		/// <summary>
		/// The constructor is private, so this is the only way to get a handler; it is created on
		/// first access and reused afterwards.
		/// </summary>
		public static IServiceHandler Instance => _instance ?? (_instance = new ServiceHandler());

		public ILicensePool LicensePool { private get; set; }

		public string IpPortFile { private get; set; }

		public Action<int, int> LicenseClaimed { get; set; }

		public void StartService()
		{
			_webServiceEndpoint = Environment.GetEnvironmentVariable("UPGRADE_WEB_SERVICE") ?? LiveWebServiceEndpoint;
			_serverListener.Start(IpPortFile);
            _log.Info("Start service");
		}

		public void StopService()
		{
			_serverListener.Stop();
		}

		public string ProcessMessage(ECmdType cmdType, string uid = "", byte licenseTypeNum = byte.MaxValue)
		{
			// Expired seats are freed before any command, so counts reflect current holders.
			// Unlike the HTML page, this path needs LicensePool to be set.
			LicensePool.CleanUpTimedOutSeats();

			switch (cmdType)
			{
				case ECmdType.RequestSeat:
					return RequestResultToJson(RequestSeat(uid, licenseTypeNum));

				case ECmdType.AllSeatInfo:
					try
					{
						return
							SeatInfoToJson(LicensePool.LicenseEntryList);
					}
					catch (Exception e)
					{
						_log.Error("AllSeatInfo",e);
						throw;
					}
			}

			// Any command other than the two handled above ends here.
			throw new Exception("Command not recognized.");
		}

		public string GetServerInfoAsHtml()
		{
			// This uses the null-tolerant helper, so the status page can still render when no pool
			// has been assigned.
			CleanUpTimedOutSeats();

			var licenseInfo = new StringBuilder();
			AppendHeader(licenseInfo);
			AppendAssemblyInformation(licenseInfo);
			AppendLicenseInformation(licenseInfo);
			licenseInfo.Append("</html>");

			return licenseInfo.ToString();
		}


		private void AppendLicenseInformation(StringBuilder licenseInfo)
		{
			if (HasLicenses)
			{
				ReportLicenses(licenseInfo);
				return;
			}

			ReportNoLicenses(licenseInfo);
		}

		private bool HasLicenses
		{
			get
			{
				return (LicensePool != null) && (LicensePool.LicenseEntryList != null) &&
					   (LicensePool.LicenseEntryList.Count > 0);
			}
		}

		private static void AppendHeader(StringBuilder licenseInfo)
		{
			// The refresh meta tag makes browsers reload the page every 3 seconds.
			licenseInfo.Append(
				"<html><head><meta http-equiv=\"refresh\" content=\"3\"><style>table, th, td {border: 1px solid black; border-collapse: collapse;}table { width:100%;}th, td {padding: 5px;font-family: Arial, Helvetica, sans-serif; font-size:small}body {font-family: Arial, Helvetica, sans-serif; font-size:small}th {background-color:#DDDDDD; text-align:left}</style></head>");
		}

		private static void AppendAssemblyInformation(StringBuilder licenseInfo)
		{
			licenseInfo.Append(Assembly.GetExecutingAssembly().GetName().Version + "<br>");
		}

		private void ReportLicenses(StringBuilder licenseInfo)
		{
			if (_appTypes == null)
			{
				_appTypes = new ApplicationTypes();
			}

			licenseInfo.Append(string.Format("License server running OK. System date: {0}. &nbsp; Dongle ID: {1:X}<br/><br/>",
				CurrentTime(), LicensePool.SerialNumber));
			licenseInfo.Append("<table>");

			DoHeader(licenseInfo);

			var availableLicenses = 0;
			foreach (LicenseEntry l in LicensePool.LicenseEntryList)
			{
				ushort numberAvailable = LicensePool.NumAvailableLicensesForEntry(l);
				licenseInfo.Append("<tr>");
				licenseInfo.Append(string.Format("<td>{0}</td>", l.LicenseTypeId));
				licenseInfo.Append(string.Format("<td>{0}</td>", _appTypes.GetApplicationName(l.LicenseTypeId)));
				// Expired entries show N/A instead of a count, but they still add to the in-use
				// total below.
				if (LicensePool.IsLicenseEntryExpired(l))
				{
					licenseInfo.Append("<td>N/A</td>");
				}
				else
				{
					licenseInfo.Append(string.Format("<td>{0}</td>", numberAvailable));
				}
				licenseInfo.Append(string.Format("<td>{0}</td>", l.NumberOfSeats));
				licenseInfo.Append(string.Format("<td>{0}</td>", l.ExpirationDate.ToString("d")));
				licenseInfo.Append("</tr>");
				// Each entry adds free minus total, which is minus its seats in use. For example,
				// entries with 2 of 5 free and 4 of 4 free add -3 and 0, and the negation below
				// prints 3.
				availableLicenses += (numberAvailable - l.NumberOfSeats);
			}
			licenseInfo.Append("</table>");
			licenseInfo.Append(string.Format("<br/>Total seats in use: {0}", availableLicenses * -1));
		}

		private static string CurrentTime()
		{
			return DateTime.Now.ToString("d");
		}

		private void ReportNoLicenses(StringBuilder licenseInfo)
		{
			// A serial of "0" is treated as no dongle, which gives the "check dongle connection"
			// message.
			if (LicensePool != null && LicensePool.SerialNumber != "0")
			{
				licenseInfo.Append(string.Format("<p>License server running OK, no licenses yet installed. System date: {0}. &nbsp; Dongle ID: {1:X}</p>",
				CurrentTime(), LicensePool.SerialNumber));
				return;
			}
			licenseInfo.Append("Service running but no licenses are available. Check dongle connection.<br/><br/>");
			licenseInfo.Append(string.Format("System date: {0}", CurrentTime()));
		}

		private void CleanUpTimedOutSeats()
		{
			if (LicensePool != null)
			{
				LicensePool.CleanUpTimedOutSeats();
			}
		}

		private void DoHeader(StringBuilder licenseInfo)
		{
			licenseInfo.Append("<tr>");
			licenseInfo.Append("<th>App Id</th>");
			licenseInfo.Append("<th>Name</th>");
			licenseInfo.Append("<th>Num Available</th>");
			licenseInfo.Append("<th>Total</th>");
			licenseInfo.Append("<th>Expires</th>");
			licenseInfo.Append("</tr>");
		}

		private string SeatInfoToJson(IEnumerable<LicenseEntry> licenseEntries)
		{
				// With ExpandoObject the output becomes {"licenses":[...]}, and each SeatInfo is
				// serialized with its four properties.
				dynamic root = new ExpandoObject();
				root.licenses = new List<SeatInfo>();
				foreach (LicenseEntry licenseEntry in licenseEntries)
				{
					var newSeat = new SeatInfo(
					licenseEntry.LicenseTypeId,
					licenseEntry.NumberOfSeats,
					LicensePool.NumAvailableLicensesForEntry(licenseEntry),
					licenseEntry.ExpirationDate
					);
					root.licenses.Add(newSeat);
				}

			return JsonConvert.SerializeObject(root, Formatting.Indented);
		}

		private static string RequestResultToJson(ERequestResult ret)
		{
				dynamic root = new ExpandoObject();
				// Json.NET writes the enum as its numeric value unless told otherwise, so this
				// gives {"requestResult":n}.
				root.requestResult = ret;
			return JsonConvert.SerializeObject(root);
		}

		private ERequestResult RequestSeat(string uid, byte licenseTypeNum)
		{
			// Only an empty string is rejected here; a null uid is passed on to the pool.
			if (uid == string.Empty)
			{
				throw new ApplicationException("uid cannot be empty");
			}

			var requestResult = LicensePool.RequestLicense(uid, licenseTypeNum);
			if (requestResult == ERequestResult.Ok)
			{
				// The callback runs only when a seat was granted, and it gets the type number and
				// the seats still free after this claim.
				if (LicenseClaimed != null)
				{
					LicenseClaimed(licenseTypeNum, LicensePool.NumAvailableLicensesForType(licenseTypeNum));
				}
			}
			return requestResult;
		}

		public string Upgrade(string upgradePackageStr)
		{
	        // In URL query encoding a '+' becomes a space, so spaces are turned back into '+'
	        // before decoding. A null package becomes an empty string.
	        upgradePackageStr = upgradePackageStr?.Replace(' ', '+') ?? "";
			var result = "";
			_log.InfoFormat("Upgradepackage length: {0}",upgradePackageStr.Length);
			try
			{
				result = LicensePool.UpgradeLicenses(HexEncoder.DecryptAndDecode(upgradePackageStr));
			}
			catch (Exception e)
			{
				_log.Error("Unable to upgrade licences",e);
                // If decoding or upgrading fails, the error is logged and "" is returned instead
                // of an exception.
                return result;
			}
			return result;
		}

		public string GetDongleSerialNumber()
		{
			return LicensePool.SerialNumber;
		}

		public string CheckForUpgrade()
		{
			string serialInString;
			try
			{
				// Any failure while reading the serial is treated like an empty serial and gives
				// "invalidsn".
				serialInString = GetDongleSerialNumber();
			}
			catch (Exception)
			{
				serialInString = "";
			}

			if (string.IsNullOrEmpty(serialInString))
			{
				return "invalidsn";
			}

			try
			{
				var remoteAddress = new System.ServiceModel.EndpointAddress(_webServiceEndpoint);

				_log.Info(string.Format("Getting upgrade package for dongle Id [{0}] ", serialInString));
				// A new client with default BasicHttpBinding settings is created for each check
				// and disposed afterwards.
				using (var client = new BocuseLicenseServiceClient(new System.ServiceModel.BasicHttpBinding(), remoteAddress))
				{
					var licenseInfo = client.GetLicense(serialInString);
					if(string.IsNullOrEmpty(licenseInfo.EncryptedPackage))
					{
						return "invalidpack";
					}
					// "Yes" comes back only when the pool reports differences from the fetched
					// package. Errors fall to the catch below and also give "nochange", so a
					// caller cannot tell a failure from no update.
					return LicensePool.AreThereAnyLicenseChanges(licenseInfo.EncryptedPackage) ? "Yes" : "nochange";
				}
			}
			catch(Exception ex)
			{
				_log.Error(string.Format("Error encountered while updating licenses for dongle ID [{0}]", serialInString), ex);
				return "nochange";
			}
		}

		/// <summary>
		/// Unlike CheckForUpgrade, failures reading the serial or calling the service are not
		/// caught here. Only failures inside Upgrade come back as "".
		/// </summary>
		public string ApplyAutoUpgrade()
		{
			var remoteAddress = new System.ServiceModel.EndpointAddress(_webServiceEndpoint);
			_log.Info("webservice: " + _webServiceEndpoint);
			using (var service = new BocuseLicenseServiceClient(new System.ServiceModel.BasicHttpBinding(), remoteAddress))
			{
				var licenseInfo = service.GetLicense(GetDongleSerialNumber());
				_log.Info("updating with package from web service");
				return Upgrade(licenseInfo.EncryptedPackage);
			}
		}
	}
}
