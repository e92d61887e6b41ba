namespace Amazon.Auth.Map
{
    /// <summary>
    /// The sign-in page URL that a sign-in window loads.
    /// </summary>
    public interface IAuthPortalUrl
    {
        string FullUrl { get; }
    }
}
