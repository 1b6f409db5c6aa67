// Stand-in for the vendor's upgrade web service (a licence server): serves SOAP 1.1 over HTTP on the
// localhost address that it is given, and answers the contract's GetLicense(SerialNumber) always with a
// refusal: a non-zero ErrorCode, an ErrorMessage that names the serial number, and no package.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace UpgradeWebServiceStandIn
{
    public sealed class UpgradeWebService : IDisposable
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Service = "http://tempuri.org/";
        private static readonly XNamespace Contract = "http://schemas.datacontract.org/2004/07/Alralio.Bocuse.LicenseService";
        private readonly HttpListener _listener = new HttpListener();

        // address: where to listen, e.g. http://localhost:8092/
        public UpgradeWebService(string address)
        {
            _listener.Prefixes.Add(address);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            new UpgradeWebService(args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    var serialNumber = XDocument.Load(context.Request.InputStream).Descendants(Service + "SerialNumber").First().Value;
                    var answer = new XElement(Soap + "Envelope", new XElement(Soap + "Body",
                        new XElement(Service + "GetLicenseResponse", new XElement(Service + "GetLicenseResult",
                            new XElement(Contract + "ErrorCode", 1),
                            new XElement(Contract + "ErrorMessage", "No upgrade package for serial number " + serialNumber)))));
                    var body = Encoding.UTF8.GetBytes(answer.ToString(SaveOptions.DisableFormatting));
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                catch (Exception)
                {
                    // Not a GetLicense request.
                    context.Response.StatusCode = 400;
                }
                context.Response.Close();
            }
        }
    }
}
