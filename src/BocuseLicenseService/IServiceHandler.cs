using System;

using LicenseWrapper;

namespace BocuseLicenseService
{
	public interface IServiceHandler
	{
		Action<int, int> LicenseClaimed { get; set; }
		void StartService();
		void StopService();
		ILicensePool LicensePool { set; }
		string IpPortFile { set; }
		/// <summary>
		/// The implementation rejects an empty uid for RequestSeat; licenseTypeNum falls back to
		/// byte.MaxValue when the caller omits it.
		/// </summary>
		string ProcessMessage(ECmdType cmdType, string uid = "", byte licenseTypeNum = byte.MaxValue);
		string GetServerInfoAsHtml();

		string Upgrade(string licensePackage);
		string GetDongleSerialNumber();

		//this method checks whether the partners web service has any updated licenses for the local dongle
		//that have not yet been applied.
		string CheckForUpgrade();

		//this method apply the upgrades for the licenses - if any updated license.
		string ApplyAutoUpgrade();
	}
}
