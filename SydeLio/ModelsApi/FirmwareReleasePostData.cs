/*
 * Request body naming a release id and a shop, both as strings.
 */
namespace SydeLio.ModelsApi
{
    public class FirmwareReleasePostData
    {
        public string id { get; set; }
        public string shop { get; set; }
    }
}
