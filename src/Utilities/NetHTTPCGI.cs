/*
 * Makes the device's CGI requests as HTTP GETs and returns the reply body. The caller is blocked
 * until the reply arrives or the shared 10 s timeout passes.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace Zenmedex.Utilities
{
    /// <summary>
    ///     The Arbiter's HTTP CGI calls: GET http://[ip]/[cgiName]?name=value&amp;...
    /// </summary>
    public class NetHTTPCGI
    {
        /// <summary>
        /// One client is shared by every instance, and each call uses its timeout.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient() { Timeout = TimeSpan.FromSeconds(10) };
        private string ip;

        public NetHTTPCGI(string ip)
        {
            this.ip = ip;
        }

        public NetHTTPCGI(IPAddress ip) : this(ip.ToString())
        {
        }

        //returns the body of the device's reply
        public string MakeCGICall(string cgiName, List<string> varNames, List<string> values)
        {
            string url = "http://" + ip + "/" + cgiName;
            // Names and values are escaped and paired by index, so values needs at least as many
            // entries as varNames. For ["a","b"] and ["1","x y"] the query is ?a=1&b=x%20y, and a
            // null varNames sends no query.
            if (varNames != null)
            {
                List<string> query = new List<string>();
                for (int i = 0; i < varNames.Count; i++)
                    query.Add(Uri.EscapeDataString(varNames[i]) + "=" + Uri.EscapeDataString(values[i]));
                url += "?" + string.Join("&", query);
            }
            // Waiting synchronously blocks the calling thread; HTTP error statuses and timeouts
            // are thrown from here.
            return httpClient.GetStringAsync(url).GetAwaiter().GetResult();
        }
    }
}
