/*
 * Starts the licence service: sets up log4net, gives the singleton ServiceHandler a licence pool
 * over the dongle and the IpPort.txt path beside the program, then starts it and stops it when the
 * process exits.
 */
using System;
using System.IO;
using System.Threading;

using LicenseWrapper;

namespace BocuseLicenseService
{
	public static class Program
	{
		public static void Main()
		{
			log4net.Config.BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(Program).Assembly));
			ServiceHandler.Instance.LicensePool = new LicensePool(new Dongle());
			ServiceHandler.Instance.IpPortFile = Path.Combine(AppContext.BaseDirectory, "IpPort.txt");
			ServiceHandler.Instance.StartService();
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => ServiceHandler.Instance.StopService();
			// The main thread only waits, keeping the process alive while the service runs.
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
