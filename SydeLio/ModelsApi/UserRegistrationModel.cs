/*
 * Registration body with username, email and password strings.
 */
namespace SydeLio.ModelsApi
{
    public class UserRegistrationModel
    {
        public string username { get; set; }
        public string email { get; set; }
        public string password { get; set; }
    }
}
