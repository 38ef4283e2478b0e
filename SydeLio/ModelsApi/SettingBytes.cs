/*
 * One stored setting with an id, a name and a value string, all set through the only constructor.
 */
namespace SydeLio.ModelsApi
{
    public class SettingBytes
    {
        public int id { get; set; }
        public string name { get; set; }
        public string value { get; set; }

        public SettingBytes(int id, string name, string value)
        {
            this.id = id;
            this.name = name;
            this.value = value;
        }
    }
}
