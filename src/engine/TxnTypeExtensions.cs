using System.Text.RegularExpressions;

namespace TELNOVO.PaymentTransactionEngine
{
    // ***************************************************************************************
    // *** READABLE NAMES OF THE TRANSACTION TYPES
    // ***************************************************************************************
    public static class TxnTypeExtensions
    {
        // ***************************************************************************************
        public static string ToDescription(this PTxCore.TxnType txnType)
        {
            // *** BalanceEnquiry -> Balance Enquiry ***
            return Regex.Replace(txnType.ToString(), "(?<=[a-z])(?=[A-Z])", " ");
        }
    }
}
