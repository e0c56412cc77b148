/*
 * Builds the settlement report from the settlement's tags: a heading, the result from the status
 * code, and the operator response text, or the host's text when the operator text is empty. The
 * report is always raised as the merchant copy.
 */
using System.Text;

namespace TELNOVO.PaymentTransactionEngine
{
    // ***************************************************************************************
    // *** SETTLEMENT REPORT | the settlement's result and response text, from its tags
    // ***************************************************************************************
    public class ReportsBase : PrinterBase
    {
        // ***************************************************************************************
        public ReportsBase(PTxCoreConfig configObj)
            : base(configObj)
        {
        }

        // ***************************************************************************************
        public void PrintSettlementReport(TagsObject tagsObj)
        {
            StringBuilder report = new StringBuilder();
            report.AppendLine(GetText(Message.ReceiptMessageID.SSettlement));
            report.AppendLine(GetResultText(tagsObj));

            // The report uses the operator response text, not the merchant or cardholder text that
            // receipts use.
            string responseText = GetResponseText(tagsObj, TagsObject.Element.OperatorResponseText);
            if (responseText.Length > 0)
                report.AppendLine(responseText);

            // There is no customer copy, so handlers see the report as MerchantCopy.
            Print(PrinterEventType.MerchantCopy, report.ToString());
        }
    }
}
