// Stand-in for the client library Sszg.ApiClient (see ApiResponse.cs): the picture-move service
// at Domain takes a job at {Domain}/picupload and keeps its result at {Domain}/store/uploads/{id}.
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Sszg.ApiClient.TopPicMove
{
    /// <summary>
    /// Moves the pictures of a description into a shop's Taobao picture space, as a job of the
    /// service: submit it, then read its result.
    /// </summary>
    public static class TopPicMoveService
    {
        /// <summary>
        /// The service's address.
        /// </summary>
        public static string Domain { get; set; }

        /// <summary>
        /// Submits the job; null when the service can't be reached.
        /// </summary>
        public static SavePicUploadInfoResponse SavePicUploadInfo(string oldDesc, long picCategoryId, bool autoClearFailPic, bool isMoveweiboPic, string session)
        {
            JObject answer = Call("POST", "/picupload", new JObject { { "desc", oldDesc }, { "picCategoryId", picCategoryId },
                { "autoClearFailPic", autoClearFailPic }, { "isMoveweiboPic", isMoveweiboPic }, { "session", session } });
            return answer == null ? null : answer.ToObject<SavePicUploadInfoResponse>();
        }

        /// <summary>
        /// The job's result; null when the service can't be reached or has no such job.
        /// </summary>
        public static GetPicUploadInfoResponse GetPicUploadInfo(int picUploadId)
        {
            JObject answer = Call("GET", "/store/uploads/" + picUploadId, null);
            if (answer == null)
            {
                return null;
            }
            GetPicUploadInfoResponse response = answer.ToObject<GetPicUploadInfoResponse>();
            response.IsOk = true;
            return response;
        }

        private static JObject Call(string method, string path, JObject body)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Domain.TrimEnd('/') + path);
                request.Method = method;
                request.Proxy = null;
                if (body != null)
                {
                    byte[] data = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
                    request.ContentType = "application/json";
                    request.ContentLength = data.Length;
                    using (Stream s = request.GetRequestStream()) s.Write(data, 0, data.Length);
                }
                using (WebResponse response = request.GetResponse())
                using (StreamReader r = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    return JObject.Parse(r.ReadToEnd());
                }
            }
            catch (WebException)
            {
                return null;
            }
        }
    }
}
