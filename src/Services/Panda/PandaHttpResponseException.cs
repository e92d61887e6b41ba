using System;
using System.Net;

namespace Amazon.Auth.Map.Services.Panda
{
    /// <summary>
    /// An exception that carries a failed reply, and answers as that reply.
    /// </summary>
    public class PandaHttpResponseException : Exception, IPandaHttpResponse
    {
        /// <summary>
        /// Creates the exception for a failed reply.
        /// </summary>
        /// <param name="response">The failed reply.</param>
        /// <param name="innerException">The exception that caused it, if any.</param>
        public PandaHttpResponseException(IPandaHttpResponse response, Exception innerException)
            : base($"{(int)response.StatusCode} {response.ErrorType}: {response.Error}", innerException)
        {
            Response = response;
        }

        /// <summary>
        /// The failed reply.
        /// </summary>
        public IPandaHttpResponse Response { get; }

        public string Error { get => Response.Error; set => Response.Error = value; }

        public string ErrorDetails { get => Response.ErrorDetails; set => Response.ErrorDetails = value; }

        public string ErrorType { get => Response.ErrorType; set => Response.ErrorType = value; }

        public bool IsSuccessStatusCode => Response.IsSuccessStatusCode;

        public HttpStatusCode StatusCode { get => Response.StatusCode; set => Response.StatusCode = value; }

        public string AmazonRequestId { get => Response.AmazonRequestId; set => Response.AmazonRequestId = value; }
    }
}
