using System;
using System.Net;

namespace AppUpdater
{
    // a WebClient whose requests use the timeout, in milliseconds, given to its constructor
    public class WebDownload : WebClient
    {
        private int timeout;

        public WebDownload(int timeout)
        {
            this.timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            request.Timeout = timeout;
            return request;
        }
    }
}
