namespace SydeLio.Models
{
    /// <summary>
    /// Flags and endpoints of one build flavour (BuildConfig.Flags).
    /// </summary>
    public class BuildConfigModel
    {
        public string EndpointAPI { get; set; }
        public string ApiVersion { get; set; }
        /// <summary>
        /// Bearer token sent when no user is signed in.
        /// </summary>
        public string Token { get; set; }
        public string ClientID { get; set; }
        public string ClientSecret { get; set; }
        public string SydeLioAppLoginOauthId { get; set; }
        /// <summary>
        /// Base64 of the key that checks activation signatures.
        /// </summary>
        public string PublicKey { get; set; }
        public bool SkipAuth { get; set; }
        public bool ForceAuth { get; set; }
        public bool ShowLog { get; set; }
        public bool ForceDebug { get; set; }
        public bool ExtenrnalDb { get; set; }
    }
}
