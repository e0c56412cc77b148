namespace TELNOVO.PaymentTransactionEngine.PINPadDrivers
{
    // ***************************************************************************************
    // *** PIN PAD | the device the engine hands to each host driver
    // ***************************************************************************************
    public interface IPINPad
    {
        /// <summary>
        /// The only member the host driver can call on the PIN pad.
        /// </summary>
        string GetSerialNumber();
    }
}
