namespace TELNOVO.PaymentTransactionEngine
{
    // ***************************************************************************************
    // *** LABELS OF THE ELEMENTS IN THE EVENT LOG
    // ***************************************************************************************
    public static class ElementExtensions
    {
        // ***************************************************************************************
        public static string TagLabel(this TagsObject.Element tag)
        {
            // *** EMV ELEMENTS: "tag9F02 AmountAuthorised: ", ENGINE ELEMENTS: "StatusCode: " ***
            if ((int)tag <= 0xFFFFFF)
                return string.Format("tag{0:X} {1}: ", (int)tag, tag);

            return tag + ": ";
        }
    }
}
