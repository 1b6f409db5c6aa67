namespace LicenseWrapper
{
	public enum ECmdType
	{
		RequestSeat,
		AllSeatInfo,
		CmdSendLicense = RequestSeat,
		CmdGetServerInfo = AllSeatInfo
	}
}
