/*
 * Downloads through WebClient with every HTTP request's service point given a 1 MiB socket receive
 * buffer.
 */
using System;
using System.Net;

namespace BelsaRen.Common
{
    class InstallerWebClient : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            (request as HttpWebRequest).ServicePoint.ReceiveBufferSize = 1048576;

            return request;
        }
    }
}
