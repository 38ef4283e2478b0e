/*
 * A shop identified by an integer id and a name.
 */
namespace SydeLio.ModelsApi
{
    public class Shop
    {
        public int id { get; set; }
        public string name { get; set; }
    }
}
