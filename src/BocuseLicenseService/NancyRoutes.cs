/*
 * Exposes the license server over HTTP. The constructor registers POST routes that request a seat
 * or apply an upgrade key, and GET routes that return monitoring, upgrade or dongle information.
 * Every route delegates to the ServiceHandler singleton, so all requests share its state. Only the
 * seat request's result is encrypted with the AES helper before it is returned.
 */
using System;
using LicenseWrapper;
using Nancy;
using Utilities;

namespace BocuseLicenseService
{
    public class NancyRoutes : NancyModule
    {
        private readonly AesEncryption _aesEncryption = new AesEncryption();
        private readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof (NancyRoutes));

        public NancyRoutes()
        {
            ConfigurePost();
        }

        private void ConfigurePost()
        {
            // The route values arrive as text and licenseTypeID is converted to a byte; the reply
            // is AES-encrypted and wrapped in a LicenseInfo element.
            Post["/licenses/license/{uid}/{licenseTypeID}/"] = parameters =>
            {
                byte licenseType = parameters.licenseTypeID;
                string uid = parameters.uid;

                string retVal = ServiceHandler.Instance.ProcessMessage(ECmdType.RequestSeat, uid, licenseType);
                return "<LicenseInfo>" + _aesEncryption.EncryptString(retVal) + "</LicenseInfo>";
            };

            Post["/licenses/upgrade"] = parameters =>
            {
                // The key comes from the licenseString form field, and the reply goes back
                // unencrypted.
                var key = Request.Form["licenseString"];
                var updateKey = ServiceHandler.Instance.Upgrade(key);
                _log.Info("returning update");
                return updateKey;
            };

            Get["/licenses/{getparam}"] = parameters =>
            {
                var param = parameters.getparam.ToString();
                // Matches are exact and case-sensitive, so any other value, such as "Monitor",
                // falls through to the same all-seat listing that /licenses returns.
                if (param.Equals("monitor"))
                {
                    return ServiceHandler.Instance.GetServerInfoAsHtml();
                }

                if (param.Equals("applyautoupg"))
                {
                    _log.Info("try apply");
                    return ServiceHandler.Instance.ApplyAutoUpgrade();
                }

                if (param.Equals("checkupgrade"))
                {
                    return ServiceHandler.Instance.CheckForUpgrade();
                }
                else if (param.Equals("serialnumber"))
                {
                    return ServiceHandler.Instance.GetDongleSerialNumber();
                }
                return ServiceHandler.Instance.ProcessMessage(ECmdType.AllSeatInfo, "", byte.MaxValue);
            };
            Get["/licenses"] = parameters =>
            {
                return ServiceHandler.Instance.ProcessMessage(ECmdType.AllSeatInfo, "", byte.MaxValue);
            };
        }
    }
}
