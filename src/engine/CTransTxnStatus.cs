/*
 * Transaction states, kept as integers in the StatusCode element; GetReturnStatus treats
 * HostApproved and HostDeclined as final and turns an answered TimeoutReversalPending into
 * Reversed.
 */
namespace TELNOVO.PaymentTransactionEngine
{
    // ***************************************************************************************
    // *** STATUS OF ONE TRANSACTION (TagsObject.Element.StatusCode)
    // ***************************************************************************************
    public enum CTransTxnStatus
    {
        Pending,
        HostApproved,
        HostDeclined,
        Timeout,
        TimeoutReversalPending,
        Reversed
    }
}
