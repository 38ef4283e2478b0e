/*
 * Request body holding only a mac string.
 */
namespace SydeLio.ModelsApi
{
    public class ShopSettingsProfilePostData
    {
        public string mac { get; set; }        
    }
}
