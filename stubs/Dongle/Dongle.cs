// Stand-in for the USB dongle (a device). Its serial number comes from the setting DONGLE_SERIAL (an
// environment variable); with none set it is "0", as when no dongle answers. It keeps the licence entries
// written to it and holds none at the start.
using System;
using System.Collections.Generic;

namespace LicenseWrapper
{
	public class Dongle
	{
		public string SerialNumber { get; } = Environment.GetEnvironmentVariable("DONGLE_SERIAL") ?? "0";

		public List<LicenseEntry> LicenseEntries { get; } = new List<LicenseEntry>();
	}
}
