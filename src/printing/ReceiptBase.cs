/*
 * Builds one copy of a transaction receipt from its tags, one line each. The lines are the copy
 * heading, the transaction type in upper case, the masked card number, the amount, the
 * authorisation code if present, the result, and a response text chosen for that copy. The
 * finished text goes out through Print.
 */
using System.Globalization;
using System.Text;

namespace TELNOVO.PaymentTransactionEngine
{
    // ***************************************************************************************
    // *** TRANSACTION RECEIPT | one copy of one transaction, from its tags
    // ***************************************************************************************
    public class ReceiptBase : PrinterBase
    {
        // ***************************************************************************************
        public ReceiptBase(PTxCoreConfig configObj)
            : base(configObj)
        {
        }

        // ***************************************************************************************
        public void PrintReceipt(TagsObject tagsObj, PrinterEventType receiptCopy)
        {
            StringBuilder receipt = new StringBuilder();
            // The merchant copy prints the merchant response text, and the customer copy prints
            // the cardholder text.
            bool merchantCopy = (receiptCopy == PrinterEventType.MerchantCopy);
            receipt.AppendLine(GetText(merchantCopy ? Message.ReceiptMessageID.SMerchantCopy : Message.ReceiptMessageID.SCustomerCopy));
            // The stored int is cast to TxnType, and the line shows its description.
            receipt.AppendLine(((PTxCore.TxnType)tagsObj.GetIntValue(TagsObject.Element.TransactionType)).ToDescription().ToUpperInvariant());
            // The card number is printed only after PciDss.MaskPan has masked it.
            receipt.AppendLine(GetText(Message.ReceiptMessageID.SCard) + " " + PciDss.MaskPan(tagsObj.GetStringValue(TagsObject.Element.Pan)));

            // *** THE AMOUNT THE HOST REQUEST CARRIES, IN MINOR UNITS ***
            int amount = tagsObj.GetIntValue(TagsObject.Element.AmountAuthorised);
            // A negative authorised amount switches to the transaction amount. For example, -1
            // prints AmountTransaction instead.
            if (amount < 0)
                amount = tagsObj.GetIntValue(TagsObject.Element.AmountTransaction);

            // Dividing by the decimal 100m keeps the cents: 1234 prints as "12.34". The invariant
            // culture always uses a dot as the separator.
            receipt.AppendLine(GetText(Message.ReceiptMessageID.SAmount) + " " + (amount / 100m).ToString("0.00", CultureInfo.InvariantCulture));

            string authorisationCode = tagsObj.GetStringValue(TagsObject.Element.AuthorisationCode);
            // The authorisation code line is left out when there is no code.
            if (authorisationCode.Length > 0)
                receipt.AppendLine(GetText(Message.ReceiptMessageID.SAuthorisationCode) + " " + authorisationCode);

            receipt.AppendLine(GetResultText(tagsObj));

            string responseText = GetResponseText(tagsObj, merchantCopy ? TagsObject.Element.MerchantResponseText : TagsObject.Element.CardholderResponseText);
            // The response line is left out when both the copy's text and the host's text are
            // empty.
            if (responseText.Length > 0)
                receipt.AppendLine(responseText);

            Print(receiptCopy, receipt.ToString());
        }
    }
}
