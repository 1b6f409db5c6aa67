/*
 * Read-only record of one license type's seats: its id, total seats, seats currently free and
 * expiry date. The service handler builds one per pool entry for the JSON seat listing.
 */
namespace BocuseLicenseService
{
	using System;

	public class SeatInfo
	{
		public SeatInfo(ushort licenseTypeId, ushort numberOfSeats, ushort numberOfAvailableSeats, DateTime expirationDate)
		{
			LicenseTypeId = licenseTypeId;
			NumberOfSeats = numberOfSeats;
			NumberOfAvailableSeats = numberOfAvailableSeats;
			ExpirationDate = expirationDate;
		}

		public ushort LicenseTypeId { get; private set; }
		public ushort NumberOfSeats { get; private set; }
		public ushort NumberOfAvailableSeats { get; private set; }
		public DateTime ExpirationDate { get; private set; }
	}
}
