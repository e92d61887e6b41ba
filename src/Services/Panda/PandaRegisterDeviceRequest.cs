using System.Collections.Generic;

namespace Amazon.Auth.Map.Services.Panda
{
    public class PandaRegisterDeviceRequest
    {
        public PandaRegisterDeviceRequest()
        {
            // Nested objects and lists start non-null so the JSON serializer always writes them,
            // and callers can fill fields without null checks.
            auth_data = new AuthData();
            registration_data = new RegistrationData();
            requested_extensions = new List<string>() { "customer_info", "device_info" };
            // By default this asks for two token types and two extensions, and callers may change
            // these lists before the request is sent.
            requested_token_type = new List<string>() { "bearer", "mac_dms" };
            user_context_map = new Dictionary<string, string>();
        }

        public RegistrationData registration_data { get; set; }
        public AuthData auth_data { get; set; }
        public Dictionary<string, string> user_context_map { get; set; }
        public List<string> requested_extensions { get; set; }
        public List<string> requested_token_type { get; set; }
    }

    public class AuthData
    {
        public AuthData()
        {}
        public string access_token { get; set; }
    }
}
