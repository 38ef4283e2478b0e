/*
 * A user's name, email and permission list; username defaults to Guest and permissions start
 * empty.
 */
using System.Collections.Generic;

namespace SydeLio.ModelsApi
{
    public class UserData
    {
        public string username { get; set; } = "Guest";
        public string email { get; set; }
        public List<string> permissions { get; set; } = new List<string>();
    }
}
