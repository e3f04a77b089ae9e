namespace SharpBits.Base
{
    
    /// <summary>
    /// Contains the proxy setting with which a job is configured.
    /// </summary>
    public class ProxySettings
    {
        /// <summary>
        /// the proxy usage mode
        /// </summary>
        private BG_JOB_PROXY_USAGE proxyUsage;

        /// <summary>
        /// semicolon delimited list of proxyl servers
        /// </summary>
        private string proxyList;

        /// <summary>
        /// semicolon delimited list of host names or IP addresses for which the proxy server is not used
        /// </summary>
        private string proxyBypassList;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProxySettings"/> class. 
        /// </summary>
        /// <param name="job">The job.</param>
        internal ProxySettings(IBackgroundCopyJob job)
        {
            // All three fields are filled from the job in one call, so this instance mirrors the
            // job's settings when it is built.
            job.GetProxySettings(out proxyUsage, out proxyList, out proxyBypassList);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProxySettings"/> class. 
        /// Constructor for the proxy settings.
        /// </summary>
        /// <param name="proxyUsage">The proxy usage mode.</param>
        /// <param name="proxyList">semicolon delimited list of proxyl servers</param>
        /// <param name="proxyBypassList">semicolon delimited list of host names or IP addresses for which the proxy server is not used</param>
        public ProxySettings(ProxyUsage proxyUsage, string proxyList=null, string proxyBypassList=null)
        {

            // The cast relies on ProxyUsage and BG_JOB_PROXY_USAGE sharing numeric values. Nothing
            // checks the range. The lists default to null and are stored as given, without
            // splitting or validation.
            this.proxyUsage = (BG_JOB_PROXY_USAGE)proxyUsage;
            this.proxyList = proxyList;
            this.proxyBypassList = proxyBypassList;
        }

        /// <summary>
        /// Gets or sets the proxy usage.
        /// </summary>
        /// <value>
        /// The proxy usage.
        /// </value>
        public ProxyUsage ProxyUsage
        {
            // Both directions cast without a range check, so any integer value round-trips
            // unchanged.
            get { return (ProxyUsage)proxyUsage; }
            set { proxyUsage = (BG_JOB_PROXY_USAGE)value; }
        }

        /// <summary>
        /// Gets or sets the proxy list.
        /// </summary>
        /// <value>
        /// The proxy list.
        /// </value>
        public string ProxyList
        {
            // Setting this only changes this object and does not apply anything to a job.
            get { return proxyList; }
            set { proxyList = value; }
        }

        /// <summary>
        /// Gets or sets the proxy bypass list.
        /// </summary>
        /// <value>
        /// The proxy bypass list.
        /// </value>
        public string ProxyBypassList
        {
            get { return proxyBypassList; }
            set { proxyBypassList = value; }
        }
    }
}
