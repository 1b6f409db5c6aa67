// Stand-in for Nancy 1.x's self host (see Nancy.cs): serves http://localhost:PORT through HttpListener, one
// request at a time, with the NancyModule and IStatusCodeHandler classes that it finds in the loaded assemblies.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Nancy.ErrorHandling;

namespace Nancy.Hosting.Self
{
    public class UrlReservations
    {
        // Reserving URLs is a Windows matter; HttpListener here needs none.
        public bool CreateAutomatically { get; set; }
    }

    public class HostConfiguration
    {
        public UrlReservations UrlReservations { get; set; }
    }

    public class NancyHost
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Type[] _types = AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => a.GetReferencedAssemblies().Any(n => n.Name == "Nancy"))
            .SelectMany(a => a.GetTypes()).Where(t => !t.IsAbstract).ToArray();

        /// <summary>
        /// The configuration is ignored in this stub, whereas Nancy's self host uses it, for
        /// example to create URL reservations.
        /// </summary>
        public NancyHost(HostConfiguration configuration, params Uri[] baseUris)
        {
            foreach (var uri in baseUris)
            {
                _listener.Prefixes.Add(uri.ToString().TrimEnd('/') + "/");
            }
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext http;
                try
                {
                    http = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(http);
                }
                catch (ObjectDisposedException)
                {
                    // HttpListener has answered the request itself (a POST without Content-Length gets 411).
                }
            }
        }

        private void Handle(HttpListenerContext http)
        {
            var context = new NancyContext();
            var status = 404;
            try
            {
                var segments = http.Request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
                foreach (var type in _types.Where(t => typeof(NancyModule).IsAssignableFrom(t)))
                {
                    var module = (NancyModule)Activator.CreateInstance(type);
                    var routes = http.Request.HttpMethod == "POST" ? module.Post : module.Get;
                    foreach (var route in routes.Routes)
                    {
                        var parameters = Match(route.Key, segments);
                        if (parameters == null)
                        {
                            continue;
                        }
                        module.Request = new Request { Form = HttpUtility.ParseQueryString(new StreamReader(http.Request.InputStream).ReadToEnd()) };
                        // This stub casts the route's result to string, so a route returning a
                        // Response or a model throws and ends as a 500; Nancy accepts those.
                        context.Response = (string)route.Value(parameters);
                        status = 200;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                status = 500;
                context.Items["ERROR_TRACE"] = StaticConfiguration.DisableErrorTraces ? "" : e.ToString();
                // Only a route that throws reaches status code handlers here; a path with no route
                // gets an empty 404, while Nancy also passes 404 to its handlers, whose default
                // renders an error page.
                foreach (var type in _types.Where(t => typeof(IStatusCodeHandler).IsAssignableFrom(t)))
                {
                    var constructor = type.GetConstructors()[0];
                    var handler = (IStatusCodeHandler)constructor.Invoke(constructor.GetParameters().Select(p => (object)new RootPathProvider()).ToArray());
                    if (handler.HandlesStatusCode(HttpStatusCode.InternalServerError, context))
                    {
                        handler.Handle(HttpStatusCode.InternalServerError, context);
                    }
                }
            }
            var body = Encoding.UTF8.GetBytes(context.Response?.Contents ?? "");
            http.Response.StatusCode = status;
            http.Response.ContentType = "text/html; charset=utf-8";
            http.Response.OutputStream.Write(body, 0, body.Length);
            http.Response.Close();
        }

        // The route's parameters when the path fits the route, whose {name} segments take any value; else null.
        private static ExpandoObject Match(string route, string[] segments)
        {
            var parts = route.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != segments.Length)
            {
                return null;
            }
            var parameters = new ExpandoObject();
            for (var i = 0; i < parts.Length; i++)
            {
                if (parts[i].StartsWith("{"))
                {
                    ((IDictionary<string, object>)parameters)[parts[i].Trim('{', '}')] = new RouteParameterValue(segments[i]);
                }
                else if (!string.Equals(parts[i], segments[i], StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
            }
            return parameters;
        }

        private class RootPathProvider : IRootPathProvider
        {
        }

        // A route parameter, which converts to the type that it is assigned to.
        private class RouteParameterValue : DynamicObject
        {
            private readonly string _value;

            public RouteParameterValue(string value)
            {
                _value = value;
            }

            public override bool TryConvert(ConvertBinder binder, out object result)
            {
                result = Convert.ChangeType(_value, binder.Type, CultureInfo.InvariantCulture);
                return true;
            }

            public override string ToString()
            {
                return _value;
            }
        }
    }
}
