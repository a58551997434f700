namespace Matrix.Shared.Utility
{
	/// <summary>
	/// HTTP results plus local failure states.
	/// </summary>
	public enum HttpResponseStatusCode
	{
        /// <summary>
        /// Default value, meaning no response has been recorded.
        /// </summary>
        None,

        /// <summary>
        /// 200 OK - Standard response for successful HTTP requests. The actual response will depend on the request method used. In a GET request, the response will contain an entity corresponding to the requested resource. In a POST request, the response will contain an entity describing or containing the result of the action.
        /// </summary>
        Ok,

        /// <summary>
        /// https://developer.mozilla.org/en-US/docs/Web/HTTP/Status#successful_responses
        /// </summary>
        Created,

        NoContent,

        MovedPermanently,

        Found,

        NotModified,

        BadRequest,

        Unauthorized,

        Forbidden,

        NotFound,

        TooManyRequests,

        /// <summary>
        /// InternetConnectionFailed, RequestAborted and Timeout are client-side states, not HTTP
        /// codes.
        /// </summary>
        InternetConnectionFailed,

        RequestAborted,

        Timeout
    }
}
