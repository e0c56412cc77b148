namespace TELNOVO.PaymentTransactionEngine
{
    // ***************************************************************************************
    // *** ONE STORED TRANSACTION | the host drivers only count them for settlement
    // ***************************************************************************************
    public class TxnRecord
    {
    }
}
