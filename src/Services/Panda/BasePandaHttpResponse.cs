/*
 * Base for service responses. Every property carries JsonIgnore, so code must set them, not
 * deserialization.
 */
using System.Net;
using Newtonsoft.Json;

namespace Amazon.Auth.Map.Services.Panda
{
    public class BasePandaHttpResponse
    {
        public BasePandaHttpResponse()
        {
            // Starts as a local failure status until a real response sets it.
            StatusCode = Constants.LocalHttpFailure;
        }

        [JsonIgnore]
        public virtual string Error { get; set; }

        [JsonIgnore]
        public virtual string ErrorDetails { get; set; }

        [JsonIgnore]
        public virtual string ErrorType { get; set; }

        [JsonIgnore]
        public virtual bool IsSuccessStatusCode
        {
            get
            {
                // A half-open range: 204 counts as success and 300 does not.
                return ((int)StatusCode >= 200) && ((int)StatusCode < 300);
            }
        }

        [JsonIgnore]
        public virtual HttpStatusCode StatusCode { get; set; }

        [JsonIgnore]
        public virtual string AmazonRequestId { get; set; }
    }
}
