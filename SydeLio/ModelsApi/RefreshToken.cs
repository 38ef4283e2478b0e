/*
 * Token refresh request body whose grant_type defaults to refresh_token, the OAuth 2.0 grant name.
 */
namespace SydeLio.ModelsApi
{
    public class RefreshToken
    {
        public string refresh_token { get; set; }
        public string client_id { get; set; }
        public string client_secrete { get; set; }

        public string grant_type { get; set; } = "refresh_token";
    }
}
