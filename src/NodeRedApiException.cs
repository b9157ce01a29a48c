/*
 * Reports failed Node-RED calls. The status-code constructor sets the message from the code's
 * name, e.g. "HTTP failure: Unauthorized", and stores the text in Response; the other constructors
 * leave StatusCode and Response null.
 */
using System;
using System.Net;

namespace Rentenia.EdgeConnector.Infrastructure.NodeRedClient
{
    public class NodeRedApiException : Exception
    {
        public HttpStatusCode? StatusCode { get; set; }
        public string Response { get; set; }

        public NodeRedApiException(string message)
            : base(message)
        {
        }

        public NodeRedApiException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public NodeRedApiException(HttpStatusCode statusCode, string response)
            : base($"HTTP failure: {statusCode}")
        {
            StatusCode = statusCode;
            Response = response;
        }
    }
}
