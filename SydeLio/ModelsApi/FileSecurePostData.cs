/*
 * Request body pairing a mac string with a file string.
 */
namespace SydeLio.ModelsApi
{
    public class FileSecurePostData
    {
        public string mac { get; set; }

        public string file { get; set; }
    }
}
