/*
 * Describes a stored file by name, file value and canonical URL.
 */
namespace SydeLio.ModelsApi
{
    public class FileFiler
    {
        public string name { get; set; }
        public string file { get; set; }
        public string canonical_url { get; set; }
    }
}
