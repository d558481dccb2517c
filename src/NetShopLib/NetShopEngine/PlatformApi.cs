/*
 * Sends JSON over HTTP to remote hosts whose addresses are read from the settings on every call.
 * Send turns a body into JSON, and SendBytes makes the request. SendBytes turns an HTTP error
 * answer into a PlatformException that carries the status and the host's message. The store
 * helpers build record and collection addresses from SiteUrl, and Get and Delete turn a 404 into
 * null and false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using CommonUtil;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NetShopEngine
{
    /// <summary>
    /// A failed call to a remote host, with the message that the host gave.
    /// </summary>
    public class PlatformException : Exception
    {
        public PlatformException(int statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }

        /// <summary>
        /// The HTTP status of the refused answer; Get and Delete test it for 404.
        /// </summary>
        public int StatusCode { get; private set; }
    }

    /// <summary>
    /// JSON over HTTP to the shop platforms and the other remote hosts. A host's address is the
    /// setting AppConfig/Remote/{site}; its records live under store/{collection} and its files
    /// under files/{path}.
    /// </summary>
    public static class PlatformApi
    {
        public static string SiteUrl(string site)
        {
            string url = AppConfig.GetConfig("AppConfig", "Remote", site);
            if (string.IsNullOrEmpty(url)) throw new InvalidOperationException("No address is set for " + site);
            return url.EndsWith("/") ? url : url + "/";
        }

        public static JToken Send(string method, string url, object body)
        {
            // A string body is sent as it stands, and any other object is serialized to JSON; a
            // null body sends no content at all.
            byte[] data = body == null ? null : Encoding.UTF8.GetBytes(body as string ?? JsonConvert.SerializeObject(body));
            string text = Encoding.UTF8.GetString(SendBytes(method, url, data, "application/json"));
            // An empty answer yields null instead of a parse error, so a caller's cast then gives
            // null.
            return text.Length == 0 ? null : JToken.Parse(text);
        }

        public static byte[] SendBytes(string method, string url, byte[] data, string contentType)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            // With no proxy, requests go straight to the host; the 30000 ms timeout means 30
            // seconds.
            request.Proxy = null;
            request.Timeout = 30000;
            if (data != null)
            {
                request.ContentType = contentType;
                // The length has to be set before the request stream is opened and written.
                request.ContentLength = data.Length;
                using (Stream s = request.GetRequestStream()) s.Write(data, 0, data.Length);
            }
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return ReadAll(response);
                }
            }
            catch (WebException ex)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                // When there is no HTTP answer, as with a timeout or a failed connection, the
                // original WebException propagates.
                if (response == null) throw;
                using (response)
                {
                    string text = Encoding.UTF8.GetString(ReadAll(response));
                    string message = text;
                    try
                    {
                        JObject o = JObject.Parse(text);
                        // The JSON "message" field is used when present; otherwise, or when the
                        // body is not JSON, the raw text becomes the message.
                        message = (string)o["message"] ?? text;
                    }
                    catch (JsonException)
                    {
                    }
                    throw new PlatformException((int)response.StatusCode, message);
                }
            }
        }

        private static byte[] ReadAll(HttpWebResponse response)
        {
            using (Stream s = response.GetResponseStream())
            using (MemoryStream ms = new MemoryStream())
            {
                s.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private static string StoreUrl(string site, string collection)
        {
            // The collection name is escaped so that it stays one path segment.
            return SiteUrl(site) + "store/" + Uri.EscapeDataString(collection);
        }

        /// <summary>
        /// The records of a collection whose fields equal every given filter value.
        /// </summary>
        public static JArray Query(string site, string collection, IDictionary<string, object> filter)
        {
            string url = StoreUrl(site, collection);
            if (filter != null && filter.Count > 0)
            {
                // Each filter pair becomes an escaped query parameter, e.g. {state: 1, shopId: 3}
                // gives ?state=1&shopId=3.
                url += "?" + string.Join("&", filter.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(Convert.ToString(kv.Value))));
            }
            return (JArray)Send("GET", url, null);
        }

        public static JObject Get(string site, string collection, object id)
        {
            try
            {
                // The id is escaped, so an id such as a/b travels as a%2Fb within one segment.
                return (JObject)Send("GET", StoreUrl(site, collection) + "/" + Uri.EscapeDataString(Convert.ToString(id)), null);
            }
            catch (PlatformException ex)
            {
                // A 404 means no such record; any other refusal reaches the caller.
                if (ex.StatusCode == 404) return null;
                throw;
            }
        }

        public static JObject Post(string site, string collection, object record)
        {
            return (JObject)Send("POST", StoreUrl(site, collection), record);
        }

        public static JObject Put(string site, string collection, object id, object fields)
        {
            return (JObject)Send("PUT", StoreUrl(site, collection) + "/" + Uri.EscapeDataString(Convert.ToString(id)), fields);
        }

        public static bool Delete(string site, string collection, object id)
        {
            try
            {
                Send("DELETE", StoreUrl(site, collection) + "/" + Uri.EscapeDataString(Convert.ToString(id)), null);
                return true;
            }
            catch (PlatformException ex)
            {
                // False means the record was already absent.
                if (ex.StatusCode == 404) return false;
                throw;
            }
        }
    }
}
