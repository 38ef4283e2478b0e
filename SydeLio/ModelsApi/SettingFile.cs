/*
 * A setting file with an id, a name, a protocol and a nested FileFiler.
 */
namespace SydeLio.ModelsApi
{
    public class SettingFile
    {
        public int id { get; set; }
        public string name { get; set; }
        public string protocol { get; set; }
        public FileFiler file { get; set; }
    }
}
