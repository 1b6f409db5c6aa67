/*
 * Hosts the Nancy modules on localhost, taking the port from the first line of a file and falling
 * back to 8091 when that line is empty or the file cannot be read.
 */
using System;
using System.IO;
using Nancy;
using Nancy.Hosting.Self;

namespace BocuseLicenseService
{
    
    public class RestfulServerListener
    {
        private NancyHost _host;
        private readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(NancyHost));

        private int Port { get { return 8091; }}

        public void Start(string ipPortFile)
        {
            var hostConfiguration = new HostConfiguration()
                                     {
                                         UrlReservations = new UrlReservations() { CreateAutomatically = true },
                                     };
            StaticConfiguration.DisableErrorTraces = false;
            var uri = new Uri(string.Format("http://localhost:{0}", GetIpPort(ipPortFile)));
            _host = new NancyHost(hostConfiguration, uri);
            _host.Start();
        }
        private string GetIpPort(string ipPortFile)
        {
            try
            {
                using (TextReader tr = new StreamReader(ipPortFile))
                {
                    var fileIpPort = tr.ReadLine();
                    if (!String.IsNullOrEmpty(fileIpPort))
                    {
                        _log.InfoFormat("Using IP port: {0}",fileIpPort);
                        return fileIpPort;
                    }
                }
            }
            catch
            {
                _log.Info("Using default IP port: " + Port);
            }
            // Reached after an empty first line, which skips the log entry, or after any read
            // failure such as a missing file, which logs it.
            return Port.ToString();
        }

        public void Stop()
        {
            _host.Stop();
        }
    }
}
