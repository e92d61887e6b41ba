namespace Amazon.Auth.Map.Services.Panda
{
    /// <summary>
    /// The public and private codes of a code pair, with which a device registers.
    /// </summary>
    public class CodePair
    {
        public string public_code { get; set; }
        public string private_code { get; set; }
    }
}
