/*
 * Immutable licence record: its type id, how many seats may be claimed at once, and its expiry
 * date.
 */
namespace LicenseWrapper
{
	using System;

	public class LicenseEntry
	{
		public LicenseEntry(ushort licenseTypeId, ushort numberOfSeats, DateTime expirationDate)
		{
			LicenseTypeId = licenseTypeId;
			NumberOfSeats = numberOfSeats;
			ExpirationDate = expirationDate;
		}

		public ushort LicenseTypeId { get; private set; }
		public ushort NumberOfSeats { get; private set; }
		public DateTime ExpirationDate { get; private set; }
	}
}
