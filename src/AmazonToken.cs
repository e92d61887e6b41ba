/*
 * Base holding a token string; HasValue is false for null, empty or whitespace values.
 */
namespace Amazon.Auth.Map
{
    public abstract class AmazonToken
    {
        protected AmazonToken(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
        public bool HasValue => !string.IsNullOrWhiteSpace(Value);
    }
}
