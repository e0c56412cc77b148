// ***************************************************************************************
// *** EXAMPLE | plays the payment transaction engine's part for one job of the UL TLV host
// *** driver: example PORT TYPE AMOUNT [CARD_ENTRY_MODE]
// ***   TYPE: Sale, Refund, Authorization, BalanceEnquiry, VoucherSale, Reversal, Settlement
// ***   AMOUNT: minor units; CARD_ENTRY_MODE: 2 swiped (default), 5 chip
// ***************************************************************************************
using System;
using System.Collections.Generic;
using TELNOVO.PaymentTransactionEngine.HostDrivers;
using TELNOVO.PaymentTransactionEngine.HostDrivers.ULTLV;
using TELNOVO.PaymentTransactionEngine.PINPadDrivers;

namespace TELNOVO.PaymentTransactionEngine.Example
{
    public static class Program
    {
        // ***************************************************************************************
        public static void Main(string[] args)
        {
            // args[1] is the job. A missing port, job or amount throws IndexOutOfRangeException
            // before anything connects. The job name is matched exactly, letter case included,
            // here and at each later comparison.
            string job = args[1];
            // Entry mode is 2 unless a fourth argument is given; the tests treat mode 1 as keyed
            // entry, which the driver refuses for a Sale.
            int cardEntryMode = (args.Length > 3) ? int.Parse(args[3]) : 2;

            PTxCoreConfig configObj = new PTxCoreConfig();
            configObj.Host.HostIPAddress = "127.0.0.1";
            // Only the port comes from the command line; the host address is fixed to loopback,
            // where the host simulator listens.
            configObj.Host.HostIPPort = int.Parse(args[0]);
            configObj.Host.HostTimeout = 30;

            // *** ONE TRANSACTION'S TAGS; A REVERSAL REVERSES A SALE ***
            TagsObject tagsObj = new TagsObject();
            tagsObj.SetIntValue(TagsObject.Element.TransactionClass, (int)PTxCore.TxnClass.Online);
            // Reversal is not parsed as a type, so the tags describe a Sale for the driver to
            // reverse. Enum.Parse throws ArgumentException on any name it does not know.
            tagsObj.SetIntValue(TagsObject.Element.TransactionType, (int)((job == "Reversal") ? PTxCore.TxnType.Sale : Enum.Parse<PTxCore.TxnType>(job)));
            // The amount is in minor units: 1234 prints as 12.34 on the receipt.
            tagsObj.SetIntValue(TagsObject.Element.AmountTransaction, int.Parse(args[2]));
            tagsObj.SetIntValue(TagsObject.Element.CardEntryMode, cardEntryMode);
            tagsObj.SetStringValue(TagsObject.Element.Pan, "4761739001010119");
            tagsObj.SetStringValue(TagsObject.Element.Track2, ";4761739001010119=30122011758928889?");
            tagsObj.SetStringValue(TagsObject.Element.TransactionCurrencyCode, "978");
            // Date and time come from two separate DateTime.Now reads.
            tagsObj.SetStringValue(TagsObject.Element.TransactionDate, DateTime.Now.ToString("yyMMdd"));
            tagsObj.SetStringValue(TagsObject.Element.TransactionTime, DateTime.Now.ToString("HHmmss"));
            // Only chip entry sets the dedicated file name.
            if (cardEntryMode == 5)
                tagsObj.SetStringValue(TagsObject.Element.DedicatedFileName, "A0000000031010");

            using (IHost hostObj = new ULTLVHost(configObj, tagsObj, new PINPadStub()))
            {
                // The handlers are attached before Open, so the trace event that Open raises is
                // printed. A trace event carrying bytes prints only its used part as hex; any
                // other prints its text.
                hostObj.HostEventLog += (sender, e) => Console.WriteLine("log    " + e.Text);
                hostObj.HostTraceEvent += (sender, e) => Console.WriteLine("trace  " + ((e.Data != null) ? HexConverter.HexArrayToString(e.Data, 0, e.Length) : e.Text));
                hostObj.PrinterEvent += (sender, e) => Console.Write(e.Text);

                hostObj.Open();
                try
                {
                    bool result;
                    // Reversal is given TimeOut because the driver refuses None. Settlement gets
                    // one empty record because an empty list throws.
                    if (job == "Reversal")
                        result = hostObj.Reversal(PTxCore.ReversalType.TimeOut);
                    else if (job == "Settlement")
                        result = hostObj.Settlement(new List<TxnRecord>() { new TxnRecord() });
                    else
                        result = hostObj.Transaction();

                    Console.WriteLine("returned: " + result);
                }
                catch (PTxCoreException exObj)
                {
                    // Only PTxCoreException is caught, so the status lines below still print after
                    // a refused job or an unreadable answer; any other exception ends the program.
                    Console.WriteLine("PTxCoreException: " + exObj.Message);
                }

                // The status is printed by its enum name.
                Console.WriteLine("StatusCode: " + (CTransTxnStatus)tagsObj.GetIntValue(TagsObject.Element.StatusCode));
                Console.WriteLine("ResponseCode: " + tagsObj.GetStringValue(TagsObject.Element.ResponseCode));
                Console.WriteLine("AuthorisationCode: " + tagsObj.GetStringValue(TagsObject.Element.AuthorisationCode));

                // A receipt is printed whatever the result, even after a failed or refused
                // transaction.
                if (job == "Settlement")
                    hostObj.PrintSettlementReport();
                else
                    hostObj.PrintReceipt(PrinterBase.PrinterEventType.CustomerCopy);

                // Close is skipped if an exception escapes above, but the using block still
                // disposes the driver.
                hostObj.Close();
            }
        }
    }
}
