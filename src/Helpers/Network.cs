/*
 * Probes internet reachability by requesting one address, taken from
 * TRIPUPLOAD_CONNECTION_CHECK_URL when that variable is set. It reports true only for an HTTP 200
 * reply.
 */
using System;
using System.Net;
using System.Threading.Tasks;

namespace TripUpload.Helpers
{
  public static class Network
    {
        public static async Task<bool> CheckConnection()
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(Environment.GetEnvironmentVariable("TRIPUPLOAD_CONNECTION_CHECK_URL") ?? "https://www.google.com.au/");
                // The timeout bounds the wait for the response, so a dead network gives false
                // after about 5 seconds.
                req.Timeout = 5000;   //5 Seconds timeout
                req.Credentials = CredentialCache.DefaultNetworkCredentials;
                HttpWebResponse resp = (HttpWebResponse)await req.GetResponseAsync();
                // Any other success code, such as 204, still counts as not connected.
                if (resp.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                // Timeouts, name-resolution errors and the WebException that GetResponseAsync
                // raises for 4xx and 5xx replies all end here as false rather than propagating.
                return false;
            }
        }
    }
}
