using System;

namespace Evmeto.Cherwell.Library.Domain
{
    /// <summary>
    /// Only this class is marked serializable, so a copy of it carries the password and the proxy
    /// password with it.
    /// </summary>
    [Serializable]
    public class ConnectionProperties
    {
        /// <summary>
        /// Matches the default of the bool property, so certificate checks stay on unless a caller
        /// turns them off.
        /// </summary>
        public const bool SkipCertificateCheckDefault = false;

        /// <summary>
        /// Base URL of the Cherwell instance, e.g. https://cherwell.example:1234/CherwellAPI/
        /// </summary>
        public string WebServiceUrl { get; set; }

        /// <summary>
        /// Client Key (Application -> Administrative tasks -> Web Services -> REST API portal)
        /// </summary>
        public string ClientKey { get; set; }

        /// <summary>
        /// REST API Client Credentials
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// REST API Client Credentials
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Used in development to skip certificate check if the self-signed certificate is not installed on the executing system
        /// </summary>
        public bool SkipCertificateCheck { get; set; }

        /// <summary>
        /// The proxy settings are plain strings that are carried as given; nothing in this class
        /// checks them.
        /// </summary>
        public string ProxyServerUrl { get; set; }

        public string ProxyUserName { get; set; }

        public string ProxyPassword { get; set; }

        public string ProxyDomain { get; set; }

        /// <summary>
        /// Determines the webservice date format
        /// 9.x: Null, "9", "9.3" or "9.3.x"
        /// 10.x: "10" or "10.x"
        /// Any "9" version will send 9.x dates (MM/dd/yyyy HH:mm:ss tt) rather than ISO 8601 dates (yyyy-MM-ddTHH:mm:ss)
        /// </summary>
        public string TargetVersion { get; set; }

    }
}
