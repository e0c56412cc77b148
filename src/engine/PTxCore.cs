/*
 * Groups the engine's shared enums as nested types of one static class, so other code names them
 * as PTxCore.TxnType, PTxCore.TxnClass and so on.
 */
namespace TELNOVO.PaymentTransactionEngine
{
    // ***************************************************************************************
    // *** PAYMENT TRANSACTION ENGINE | the engine's enums (the engine itself is not part of this library)
    // ***************************************************************************************
    public static class PTxCore
    {
        // ***************************************************************************************
        public enum TxnType
        {
            Sale,
            Refund,
            BalanceEnquiry,
            VoucherSale,
            Authorization,
            Completion,
            Adjustment,
            CashAdvance,
            Initialisation,
            AddTip,
            Register,
            Deregister,
            CheckMobile,
            AccountFunding,
            Settlement
        }

        // ***************************************************************************************
        public enum TxnClass
        {
            /// <summary>
            /// HostBase.ValidateTransactionType checks Admin first and, for the other classes,
            /// picks a rule by card entry mode.
            /// </summary>
            Online,
            Advice,
            Admin,
            EmvCheck
        }

        // ***************************************************************************************
        public enum ReversalType
        {
            /// <summary>
            /// Anything other than None makes HostBase titles end with " Reversal" and lets
            /// ValidateReversalData go on to the driver's own check.
            /// </summary>
            None,
            TimeOut
        }

        // ***************************************************************************************
        public enum TxnStatus
        {
            /// <summary>
            /// SetError writes the member name, e.g. "HostCommsError: ", in front of the message in
            /// the highlighted log line.
            /// </summary>
            HostCommsError,
            HostFieldFormatError,
            HostNoResponse,
            HostProtocolError
        }

        // ***************************************************************************************
        public enum Language
        {
            English
        }
    }
}
