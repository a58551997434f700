/*
 * The result of an HTTP request. The status is NotFound until set, and the untyped payload may be
 * null.
 */
namespace Matrix.Shared.Utility
{
    public class HttpRequestResult
    {
        public HttpResponseStatusCode StatusCode { get; set; } = HttpResponseStatusCode.NotFound;
        public object? ResultData { get; set; }
    }


}
