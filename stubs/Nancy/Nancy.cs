// Stand-in for the Nancy 1.x web framework, which no registry here serves: only the members that this
// project calls, written from its callers. NancyHost (Hosting.cs) serves them for real through HttpListener.
using System;
using System.Collections.Generic;

namespace Nancy
{
    public enum HttpStatusCode
    {
        /// <summary>
        /// Nancy's enum holds all the HTTP status codes; this stub only 500.
        /// </summary>
        InternalServerError = 500
    }

    public static class StaticConfiguration
    {
        public static bool DisableErrorTraces { get; set; }
    }

    public interface IRootPathProvider
    {
    }

    public class Request
    {
        public dynamic Form { get; internal set; }
    }

    public class Response
    {
        /// <summary>
        /// A string here; in Nancy, Contents is an Action&lt;Stream&gt; that writes the body.
        /// </summary>
        public string Contents { get; private set; }

        public static implicit operator Response(string contents)
        {
            return new Response { Contents = contents };
        }
    }

    public class NancyContext
    {
        public Response Response { get; set; }
        public IDictionary<string, object> Items { get; } = new Dictionary<string, object>();
    }

    public class RouteBuilder
    {
        internal readonly Dictionary<string, Func<dynamic, dynamic>> Routes = new Dictionary<string, Func<dynamic, dynamic>>();

        public Func<dynamic, dynamic> this[string path]
        {
            set { Routes[path] = value; }
        }
    }

    public abstract class NancyModule
    {
        public RouteBuilder Get { get; } = new RouteBuilder();
        public RouteBuilder Post { get; } = new RouteBuilder();
        public Request Request { get; internal set; }
    }
}

namespace Nancy.ErrorHandling
{
    public interface IStatusCodeHandler
    {
        bool HandlesStatusCode(HttpStatusCode statusCode, NancyContext context);
        void Handle(HttpStatusCode statusCode, NancyContext context);
    }
}
