/*
 * Holds the host connection and merchant settings that a host driver reads through its _configObj
 * field.
 */
namespace TELNOVO.PaymentTransactionEngine
{
    // ***************************************************************************************
    // *** ENGINE CONFIGURATION | set by the engine before it creates a host driver
    // ***************************************************************************************
    public class PTxCoreConfig
    {
        /// <summary>
        /// Both sections start as empty instances, so reads such as Host.HostIPAddress need no null
        /// check unless a caller assigns null.
        /// </summary>
        public HostConfig Host { get; set; } = new HostConfig();
        public MerchantConfig Merchant { get; set; } = new MerchantConfig();

        // ***************************************************************************************
        public class HostConfig
        {
            public string HostIPAddress { get; set; }
            /// <summary>
            /// ValidateConnectParameters accepts only 1 to 65535, together with a non-empty
            /// address.
            /// </summary>
            public int HostIPPort { get; set; }
            public string HostSSLServer { get; set; }
            public int HostTimeout { get; set; }        // seconds
        }

        // ***************************************************************************************
        public class MerchantConfig
        {
            public PTxCore.Language Language { get; set; }
        }
    }
}
