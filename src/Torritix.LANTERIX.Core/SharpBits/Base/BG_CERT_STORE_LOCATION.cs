/*
 * Certificate store locations that BITS can search for a client certificate. The numbers 0 to 7
 * are passed to native code unchanged, so each member must keep its explicit value.
 */
namespace SharpBits.Base
{
    /// <summary>
    /// Provide specific locations to look for certificates
    /// </summary>
    internal enum BG_CERT_STORE_LOCATION
    {
        BG_CERT_STORE_LOCATION_CURRENT_USER = 0,
        BG_CERT_STORE_LOCATION_LOCAL_MACHINE = 1,
        BG_CERT_STORE_LOCATION_CURRENT_SERVICE = 2,
        BG_CERT_STORE_LOCATION_SERVICES = 3,
        BG_CERT_STORE_LOCATION_USERS = 4,
        BG_CERT_STORE_LOCATION_CURRENT_USER_GROUP_POLICY = 5,
        BG_CERT_STORE_LOCATION_LOCAL_MACHINE_GROUP_POLICY = 6,
        BG_CERT_STORE_LOCATION_LOCAL_MACHINE_ENTERPRISE = 7
    }
}
