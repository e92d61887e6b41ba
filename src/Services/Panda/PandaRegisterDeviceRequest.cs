/*
 * Request body for device registration. The snake_case property names give a default JSON
 * serializer the field names as written. The constructor fills every nested object, list and map,
 * so callers can set fields without null checks.
 */
using System.Collections.Generic;

namespace Amazon.Auth.Map.Services.Panda
{
    public class PandaRegisterDeviceRequest
    {
        public PandaRegisterDeviceRequest()
        {
            auth_data = new AuthData();
            registration_data = new RegistrationData();
            requested_extensions = new List<string>() { "customer_info", "device_info" };
            // Both lists are defaults that callers can change or replace before sending.
            requested_token_type = new List<string>() { "bearer", "mac_dms" };
            // Starts empty rather than null, so it is serialized as an empty object.
            user_context_map = new Dictionary<string, string>();
        }

        public RegistrationData registration_data { get; set; }
        public AuthData auth_data { get; set; }
        public Dictionary<string, string> user_context_map { get; set; }
        public List<string> requested_extensions { get; set; }
        public List<string> requested_token_type { get; set; }
    }

    /// <summary>
    /// Holds alternative credential fields; the constructor sets none, so every field stays null
    /// unless a caller assigns it.
    /// </summary>
    public class AuthData
    {
        public AuthData()
        {}
        public string access_token { get; set; }
        public string user_id { get; set; }
        public string password { get; set; }
        public CodePair code_pair { get; set; }
        public string client_id { get; set; }
        public string authorization_code { get; set; }
        public string code_verifier { get; set; }
        public string code_algorithm { get; set; }
        public string client_domain { get; set; }
    }

    /// <summary>
    /// What the service is told about the application and the device it registers.
    /// </summary>
    public class RegistrationData
    {
        public string app_name { get; set; }
        public string app_version { get; set; }
        public string device_type { get; set; }
        public string device_serial { get; set; }
        public string device_name { get; set; }
        public string os_version { get; set; }
    }
}
