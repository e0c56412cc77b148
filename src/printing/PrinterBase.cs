/*
 * Base for all printouts: a subclass builds the text and calls Print, which raises PrinterEvent
 * with the copy type and the text. Receipt texts come from Message in the merchant's configured
 * language. GetResultText turns the status code into a result line, and GetResponseText picks a
 * response text, falling back to the host's.
 */
using System;

namespace TELNOVO.PaymentTransactionEngine
{
    // ***************************************************************************************
    // *** PRINTER BASE | hands each printout to the engine through PrinterEvent
    // ***************************************************************************************
    public abstract class PrinterBase
    {
        public enum PrinterEventType
        {
            MerchantCopy,
            CustomerCopy
        }

        public event EventHandler<PrinterEventArgs> PrinterEvent;

        /// <summary>
        /// Holds the configuration, which GetText uses for the merchant's language.
        /// </summary>
        protected PTxCoreConfig _configObj;

        // ***************************************************************************************
        protected PrinterBase(PTxCoreConfig configObj)
        {
            _configObj = configObj;
        }

        // ***************************************************************************************
        protected void Print(PrinterEventType printCopy, string text)
        {
            // If no handler is subscribed, the printout is dropped without any error.
            if (PrinterEvent != null)
                PrinterEvent(this, new PrinterEventArgs(printCopy, text));
        }

        // ***************************************************************************************
        protected string GetText(Message.ReceiptMessageID messageId)
        {
            // The language is read from the configuration on every call rather than being cached.
            return Message.GetReceiptText(messageId, _configObj.Merchant.Language);
        }

        // ***************************************************************************************
        protected string GetResponseText(TagsObject tagsObj, TagsObject.Element responseText)
        {
            // *** THE RESPONSE TEXT FOR THIS PRINTOUT, ELSE THE HOST'S ***
            if (tagsObj.GetStringValue(responseText).Length > 0)
                return tagsObj.GetStringValue(responseText);

            // Used when the preferred text is empty, for example a blank merchant response text.
            // This text can be empty too, so callers check its length before printing it.
            return tagsObj.GetStringValue(TagsObject.Element.HostResponseText);
        }

        // ***************************************************************************************
        protected string GetResultText(TagsObject tagsObj)
        {
            // The status code is read as an int and cast, so an unknown value reaches the default
            // below.
            switch ((CTransTxnStatus)tagsObj.GetIntValue(TagsObject.Element.StatusCode))
            {
                case CTransTxnStatus.HostApproved:
                    return GetText(Message.ReceiptMessageID.SApproved);

                case CTransTxnStatus.HostDeclined:
                    return GetText(Message.ReceiptMessageID.SDeclined);

                case CTransTxnStatus.Reversed:
                    return GetText(Message.ReceiptMessageID.SReversed);
            }

            // Any status other than the three above, including an unrecognised code, prints as not
            // completed.
            return GetText(Message.ReceiptMessageID.SNotCompleted);
        }
    }
}
