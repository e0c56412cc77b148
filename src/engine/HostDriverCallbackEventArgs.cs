using System;

namespace TELNOVO.PaymentTransactionEngine
{
    // ***************************************************************************************
    // *** A HOST DRIVER'S CALL BACK TO THE ENGINE (declared by IHost; the UL TLV driver raises none)
    // ***************************************************************************************
    public class HostDriverCallbackEventArgs : EventArgs
    {
    }
}
