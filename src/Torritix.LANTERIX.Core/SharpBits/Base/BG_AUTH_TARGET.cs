namespace SharpBits.Base
{
    /// <summary>
    /// Identifies the target of the authentication challenge, either the origin server or a proxy
    /// </summary>
    internal enum BG_AUTH_TARGET
    {
        /// <summary>
        /// Values match the native BITS target constants.
        /// </summary>
        BG_AUTH_TARGET_SERVER = 1,          // Authenticating with a Server/Origin Server
        BG_AUTH_TARGET_PROXY = 2            // Authenticating with a Proxy Server
    }
}
