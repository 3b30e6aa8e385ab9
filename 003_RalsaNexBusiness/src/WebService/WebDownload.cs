/*
 * A WebClient that puts its own timeout, in milliseconds, on each request it creates. The default
 * is 60 seconds, and RefillRequest's GET path uses 20.
 */
using System;
using System.Net;

namespace RalsaNexBusiness.WebService
{
    public class WebDownload : WebClient
    {
        private int _timeout;

        public WebDownload() : this(60000)
        {
        }

        public WebDownload(int timeout)
        {
            this._timeout = timeout;
        }

        public int Timeout
        {
            get { return this._timeout; }
            set { this._timeout = value; }
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            // Set on each new request, so changing Timeout affects only later calls.
            request.Timeout = this._timeout;
            return request;
        }
    }
}
