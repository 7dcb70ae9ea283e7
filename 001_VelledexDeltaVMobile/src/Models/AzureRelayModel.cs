/*
 * Nested types follow a nested response shape: AzureRelayData wraps a HybridConnection, which in
 * turn wraps a SendKey with its primary and secondary keys.
 */
namespace Velledex.DeltaVMobile.Models
{
    public class AzureRelayModel
    {
        public class SendKey
        {
            public string Name { get; set; }
            public string PrimaryKey { get; set; }
            public string SecondaryKey { get; set; }
        }
        public class HybridConnection
        {
            public string HcName { get; set; }
            public string HcNamespace { get; set; }

            public SendKey SendKey { get; set; }

            public int State { get; set; }
        }

        public class AzureRelayData
        {
            public HybridConnection HybridConnection { get; set; }
            public int ResponseState { get; set; }
        }

        /// <summary>
        /// Valid is the first member and so equals 0, the default for an int. A State or
        /// ResponseState that was never set therefore compares equal to Valid.
        /// </summary>
        public enum AzureRelayHcState
        {
            Valid
        }

        public enum AzureRelayJsonResponseState
        {
            Valid
        }
    }
}
