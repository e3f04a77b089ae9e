namespace SharpBits.Base
{
    /// <summary>
    /// Specifies the supported authentication scheme (provider) types
    /// </summary>
    internal enum BG_AUTH_SCHEME
    {
        /// <summary>
        /// Values match the native BITS scheme constants and must not change.
        /// </summary>
        BG_AUTH_SCHEME_BASIC = 1,                 // Basic
        BG_AUTH_SCHEME_DIGEST = 2,                // Digest
        BG_AUTH_SCHEME_NTLM = 3,                  // NTLM
        BG_AUTH_SCHEME_NEGOTIATE = 4,             // Negotiate
        BG_AUTH_SCHEME_PASSPORT = 5,              // Passport

    }
}
