/*
 * Holds an HttpWebRequest together with a caller's request name and argument, so one object can
 * travel as the async state of BeginGetResponse and the response callback can pass the name and
 * argument on to the download events.
 */
using System.Net;

namespace PelroVik.Mango.Utilities.Net
{
    public class HttpWebRequestContainer
    {
        private string _requestName;
        private object _requestArgument;
        private HttpWebRequest _httpWebRequest;

        public HttpWebRequestContainer(HttpWebRequest httpWebRequest, string requestName, object requestArgument)
        {
            _httpWebRequest = httpWebRequest;
            _requestName = requestName;
            _requestArgument = requestArgument;
        }

        public string RequestName
        {
            get { return _requestName; }
            set { _requestName = value; }
        }

        public object RequestArgument
        {
            get { return _requestArgument; }
            set { _requestArgument = value; }
        }

        public HttpWebRequest HttpWebRequest
        {
            get { return _httpWebRequest; }
            set { _httpWebRequest = value; }
        }
    }
}
