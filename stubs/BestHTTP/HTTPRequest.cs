// Stand-in for BestHTTP's HTTPRequest: only the headers a WebSocket or Socket.IO upgrade request carries.
using System;
using System.Collections.Generic;

namespace BestHTTP
{
    public class HTTPRequest
    {
        public HTTPRequest(Uri uri) { Uri = uri; }

        public Uri Uri { get; }
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public void AddHeader(string name, string value) => Headers[name] = value;
    }
}
