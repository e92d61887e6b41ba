/*
 * Common shape of Panda responses: status code, success flag, request id and three error fields,
 * so callers can build or inspect failures generically.
 */
using System.Net;

namespace Amazon.Auth.Map.Services.Panda
{
    /// <summary>
    /// Allows generic handling of status codes.
    /// </summary>
    public interface IPandaHttpResponse
    {
        string Error { get; set; }

        string ErrorDetails { get; set; }

        string ErrorType { get; set; }


        bool IsSuccessStatusCode { get; }

        HttpStatusCode StatusCode { get; set; }

        string AmazonRequestId { get; set; }
    }
}
