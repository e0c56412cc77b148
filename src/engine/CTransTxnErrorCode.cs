namespace TELNOVO.PaymentTransactionEngine
{
    // ***************************************************************************************
    // *** WHY A TRANSACTION DID NOT REACH THE HOST (TagsObject.Element.RemoteErrorCode)
    // ***************************************************************************************
    public enum CTransTxnErrorCode
    {
        ConnectFailed,
        TransmitFailed,
        HostTimeout
    }
}
