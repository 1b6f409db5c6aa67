/*
 * Seat request outcomes; clients get them as numbers, Ok being 0 and NoSeatAvailable 3.
 */
namespace LicenseWrapper
{
	public enum ERequestResult
	{
		Ok,
		NoLicenseOfType,
		LicenseExpired,
		NoSeatAvailable
	}
}
