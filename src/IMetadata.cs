/*
 * Contract for objects that can render their metadata as a JSON string.
 */
namespace Amazon.Auth.Map
{
    public interface IMetadata
    {
        string GetMetadataAsJson();
    }
}
