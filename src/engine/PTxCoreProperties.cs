/*
 * Process-wide flags held as static auto-properties, so they default to false and one setting
 * applies to every driver instance at once.
 */
namespace TELNOVO.PaymentTransactionEngine
{
    // ***************************************************************************************
    // *** ENGINE-WIDE SWITCHES | all off unless the engine turns them on
    // ***************************************************************************************
    public static class PTxCoreProperties
    {
        public static bool HostConnectionErrorTesting { get; set; }
        public static bool HostTimeoutTesting { get; set; }
        public static bool HostTraceWithProtocol { get; set; }
    }
}
