// Stand-in for the client library Sszg.ApiClient (see ApiResponse.cs).
namespace Sszg.ApiClient.TopPicMove
{
    /// <summary>
    /// The answer to a submitted picture-move job: the job's id.
    /// </summary>
    public class SavePicUploadInfoResponse : ApiResponse
    {
        public int PicUploadId { get; set; }
    }
}
