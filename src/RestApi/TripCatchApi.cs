/*
 * Wraps the trip-catch web service, where each typed call reads the base URL and API key from
 * AppSettings, calls a named endpoint through Get or Post, and deserializes the JSON body with
 * Json.NET. Get resolves the endpoint name against the base URL and can append an encoded query,
 * while Post sends a UTF-8 body. Both put the key in an ApiKey header, time out after 10 seconds,
 * return the raw response text and rethrow any failure to the caller.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TripUpload.Databases.Models;
using TripUpload.Helpers;
using TripUpload.Models;
using TripUpload.PlatformSpecific;
using Newtonsoft.Json.Converters;
using Xamarin.Forms;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace TripUpload.RestApi
{
    public class TripCatchApi
    {
      public static async Task<bool> Test()
      {
         bool blnResponse = false;

         string strResponse = await Get(AppSettings.WebServiceUrl, "Test", AppSettings.WebServiceApiKey);

         if (strResponse != null)
         {
            // The endpoint's body is expected to be a JSON boolean such as true.
            blnResponse = JsonConvert.DeserializeObject<bool>(strResponse);
         }

         return blnResponse;
      }

      public static async Task<List<TripJournal>> GetTripJournals()
        {
            string strResponse = await Get(AppSettings.WebServiceUrl, "GetTripJournals", AppSettings.WebServiceApiKey);

            // Get throws on network or HTTP errors, so reaching this line means a body was read; a
            // body of null deserializes to a null list.
            return JsonConvert.DeserializeObject<List<TripJournal>>(strResponse);
        }

      public static async Task<List<Vehicle>> GetVehicles()
      {
         string strResponse = await Get(AppSettings.WebServiceUrl, "GetVehicles", AppSettings.WebServiceApiKey);

         return JsonConvert.DeserializeObject<List<Vehicle>>(strResponse);
      }

      public static async Task<List<Product>> GetProducts()
      {
         string strResponse = await Get(AppSettings.WebServiceUrl, "GetProducts", AppSettings.WebServiceApiKey);

         return JsonConvert.DeserializeObject<List<Product>>(strResponse);
      }

      public static async Task<Dictionary<string, object>> InsertBulkTripCatch(List<TripUpload.Models.TripCatch> lstTripCatch)
        {
            string strPostData = JsonConvert.SerializeObject(lstTripCatch);

            string strResponse = await Post(AppSettings.WebServiceUrl, "TripCatchBulkInsert", AppSettings.WebServiceApiKey, strPostData);

            // The reply object comes back as a loose dictionary in which nested objects and arrays
            // remain Json.NET token objects.
            return JsonConvert.DeserializeObject<Dictionary<string, object>>(strResponse);
        }

        public static async Task<string> Get(string strBaseUri, string strUri, string strApiKey, NameValueCollection nvcQuery = null)
        {
          try
          {
            UriBuilder builder = new UriBuilder(new Uri(new Uri(strBaseUri), strUri));

            if (nvcQuery != null)
            {
                // Only values are URL-encoded and keys are used as given, so a key vessel with
                // value "a b" becomes vessel=a+b.
                IEnumerable<string> ieParams = nvcQuery.AllKeys.Select(a => a + "=" + HttpUtility.UrlEncode(nvcQuery[a]));
                builder.Query = string.Join("&", ieParams);
            }

            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(builder.Uri);
            webRequest.Method = "GET";
            webRequest.ContentType = "text/plain";
            webRequest.Timeout = 10000;   //10 Second timeout
            webRequest.Headers.Add("ApiKey", strApiKey);

            using (HttpWebResponse response = (HttpWebResponse)await webRequest.GetResponseAsync())
            using (Stream responseStream = response.GetResponseStream())
            using (StreamReader reader = new StreamReader(responseStream))
            {
                return reader.ReadToEnd();
            }
          }
          catch(Exception ex)
          {
            throw ex;
          }
        }

        public static async Task<string> Post(string strBaseUri, string strUri, string strApiKey, string strData = null)
        {
          try
          {
            Uri uri = new Uri(new Uri(strBaseUri), strUri);
            byte[] abytData = Encoding.UTF8.GetBytes(strData);

            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(uri);
            // Lets gzip- or deflate-compressed replies be read as plain text.
            webRequest.AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip;
            // The length is the byte count of the UTF-8 body, so multi-byte characters are counted
            // correctly.
            webRequest.ContentLength = abytData.Length;
            webRequest.ContentType = "application/x-www-form-urlencoded";
            webRequest.Method = "POST";
            webRequest.Timeout = 10000;   //10 Second timeout
            webRequest.Headers.Add("ApiKey", strApiKey);

            // The body must be written and this stream closed before GetResponseAsync, which
            // completes the request and waits for the reply.
            using (Stream requestStream = webRequest.GetRequestStream())
            {
                requestStream.Write(abytData, 0, abytData.Length);
            }

            using (HttpWebResponse response = (HttpWebResponse) await webRequest.GetResponseAsync())
            using (Stream responseStream = response.GetResponseStream())
            using (StreamReader reader = new StreamReader(responseStream))
            {
                return reader.ReadToEnd();
            }
          }
          catch (Exception ex)
          {
            throw ex;
          }
        }
    }
}
