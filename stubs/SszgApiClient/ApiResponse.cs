// Stand-in for the client library Sszg.ApiClient (the product's own picture-move service), which
// no registry serves: the members the program calls, talking to stubs/PlatformServer.
namespace Sszg.ApiClient
{
    /// <summary>
    /// An answer of the service: whether it did the work, else its error code and message.
    /// </summary>
    public class ApiResponse
    {
        public bool IsOk { get; set; }

        public string ErrorCode { get; set; }

        public string ErrorMessage { get; set; }
    }
}
