/*
 * The licence pool's contract: seat claims per client and licence type, availability counts,
 * expiry checks, and replacing entries from an upgrade package.
 */
using System.Collections.Generic;

namespace LicenseWrapper
{
	public interface ILicensePool
	{
		string SerialNumber { get; }
		List<LicenseEntry> LicenseEntryList { get; }
		ERequestResult RequestLicense(string uid, byte licenseTypeId);
		void CleanUpTimedOutSeats();
		ushort NumAvailableLicensesForEntry(LicenseEntry entry);
		ushort NumAvailableLicensesForType(byte licenseTypeId);
		bool IsLicenseEntryExpired(LicenseEntry entry);
		string UpgradeLicenses(byte[] licensePackage);
		bool AreThereAnyLicenseChanges(string encryptedPackage);
	}
}
