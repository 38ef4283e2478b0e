using System;
using Newtonsoft.Json;

namespace SydeLio.Models
{
    /// <summary>
    /// OAuth token reply of the login and refresh calls. ReceivedAt is set when the reply is read
    /// and kept when the model is stored, so the expiry can be checked later.
    /// </summary>
    public class AuthTokenModel
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// Seconds from ReceivedAt.
        /// </summary>
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty("received_at")]
        public DateTime ReceivedAt { get; set; } = DateTime.UtcNow;

        public bool IsValid() => !string.IsNullOrEmpty(AccessToken);

        public bool IsExpired() => DateTime.UtcNow >= ReceivedAt.AddSeconds(ExpiresIn);

        public override string ToString() => $"AuthTokenModel valid={IsValid()} expired={IsExpired()}";
    }
}
