/*
 * Two command kinds: RequestSeat is 0 and AllSeatInfo is 1.
 */
namespace LicenseWrapper
{
	public enum ECmdType
	{
		RequestSeat,
		AllSeatInfo
	}
}
