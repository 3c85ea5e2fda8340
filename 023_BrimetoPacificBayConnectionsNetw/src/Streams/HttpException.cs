/*
 * Exception carrying an HTTP status code; the TCP stream throws it when a proxy answers an HTTP
 * CONNECT request with any status other than OK.
 */
using System;
using System.Net;

namespace Brimeto.PacificBay.Connections.Network.Streams
{
    public class HttpException : Exception
    {
        /// <summary>
        /// Every constructor sets the code once, and the private setter keeps it fixed afterwards.
        /// </summary>
        public HttpStatusCode Code { get; private set; }
        public HttpException(HttpStatusCode code) : base()
        {
            Code = code;
        }
        public HttpException(string message, HttpStatusCode code) : base(message)
        {
            Code = code;
        }
        public HttpException(string message, Exception innerException, HttpStatusCode code) : base(message, innerException)
        {
            Code = code;
        }
    }
}
