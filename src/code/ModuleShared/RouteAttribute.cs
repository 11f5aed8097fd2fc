/*
 * Attribute holding a route string and an HTTP method; the method is GET when the one-argument
 * constructor is used.
 */
using System;
using System.Net.Http;

namespace ModuleShared
{
    public class RouteAttribute : Attribute
    {
        public string Route { get; set; }
        public HttpMethod Method { get; set; } = System.Net.Http.HttpMethod.Get;

        public RouteAttribute(string route)
        {
            Route = route;
        }

        public RouteAttribute(string route, HttpMethod method) : this(route)
        {
            Method = method;
        }
    }
}
