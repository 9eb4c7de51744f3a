/*
 * Holds the connection settings the API client needs: service URL, user credentials and OAuth
 * client keys. The constructor accepts only one fixed StorePlatform value and throws
 * ArgumentException for any other. With fromSettings it fills every property from Settings,
 * reading the password through the masked getter; otherwise the properties stay null until set.
 */
using System;
using System.Text;

namespace Renvitec
{
    using RTNET_Broker;

    public class Context
    {
        internal static readonly string _client_id = "YOUR_CLIENT_ID";
        internal static readonly string _client_secret = "YOUR_CLIENT_SECRET";

        private string _service_url;

        /// <summary>
        /// Normalizes to exactly one trailing slash, so "shop/api//" and "shop/api" both become
        /// "shop/api/"; null or empty is stored unchanged.
        /// </summary>
        public string service_url { get => _service_url; set => _service_url = string.IsNullOrEmpty(value) ? value : (value.TrimEnd('/') + "/"); }

        public string username { get; set; }

        public string password { get; set; }

        public string client_id { get; set; }

        public string client_secret { get; set; }

        public Context(StorePlatform storePlatform, bool fromSettings = false)
        {
            const StorePlatform consumedPlatform = (StorePlatform)4096;

            if (storePlatform != consumedPlatform)
            {
                throw new ArgumentException($"Próba użycia platformy '{storePlatform:F}' z platformą '{consumedPlatform:F}'");
            }

            if (fromSettings)
            {
                service_url = Settings.GetString("Renvitec_ServiceUrl");
                username = Settings.GetString("Renvitec_Username");
                password = Settings.GetStringMasked("Renvitec_Password");
                client_id = Settings.GetString("Renvitec_ClientID");
                client_secret = Settings.GetString("Renvitec_ClientSecret");
            }
        }
    }
}
