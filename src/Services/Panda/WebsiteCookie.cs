using System;

namespace Amazon.Auth.Map.Services.Panda
{
    /// <summary>
    /// A website cookie, named as the service sends it.
    /// </summary>
    public class WebsiteCookie
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Path { get; set; }
        public string Domain { get; set; }
        public bool Secure { get; set; }
        public bool HttpOnly { get; set; }
        public DateTime? Expires { get; set; }
    }
}
