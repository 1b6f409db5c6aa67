/*
 * Handles only internal server errors: the client receives a short status message, while the log
 * gets that message plus the error trace stored in the request context.
 */
using Nancy;
using Nancy.ErrorHandling;

namespace BocuseLicenseService
{
    public class StatusCodeHandler : IStatusCodeHandler
    {
        private readonly IRootPathProvider _rootPathProvider;
        
        public StatusCodeHandler(IRootPathProvider rootPathProvider)
        {
            _rootPathProvider = rootPathProvider;
        }

        public bool HandlesStatusCode(HttpStatusCode statusCode, NancyContext context)
        {
            return statusCode == HttpStatusCode.InternalServerError;
        }

        public void Handle(HttpStatusCode statusCode, NancyContext context)
        {
            // Only need this handler for internal server error.
            var errMsg = "License server returned status code: " + statusCode;
            context.Response = errMsg;
            // The response is assigned before the trace is appended, so the trace reaches only the
            // log.
            errMsg += "<br><br>";
            errMsg += context.Items["ERROR_TRACE"].ToString();
            var log = log4net.LogManager.GetLogger(typeof(NancyRoutes));
            log.Error(errMsg);
        }
    }
}
