// Stand-in for the client library Sszg.ApiClient (see ApiResponse.cs).
namespace Sszg.ApiClient.TopPicMove
{
    /// <summary>
    /// The result of a picture-move job: the new description and what could not be moved.
    /// </summary>
    public class GetPicUploadInfoResponse : ApiResponse
    {
        public string NewDes { get; set; }

        public int TimeOut { get; set; }

        public int Notfind { get; set; }

        public bool UrgentErrOccor { get; set; }

        public string UrgentErrInfo { get; set; }
    }
}
