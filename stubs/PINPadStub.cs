namespace TELNOVO.PaymentTransactionEngine.PINPadDrivers
{
    // ***************************************************************************************
    // *** STAND-IN FOR THE PIN PAD | a device the engine hands to the host driver; this plain
    // *** stand-in only lets the driver run without one
    // ***************************************************************************************
    public class PINPadStub : IPINPad
    {
        // ***************************************************************************************
        public string GetSerialNumber()
        {
            return "PINPADSTUB01";
        }
    }
}
