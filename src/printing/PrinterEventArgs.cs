/*
 * Carries one printout from PrinterBase.Print to the PrinterEvent handlers: which copy it is and
 * its complete text. Both values are set once in the constructor, and their private setters keep
 * handlers from changing them.
 */
using System;

namespace TELNOVO.PaymentTransactionEngine
{
    // ***************************************************************************************
    // *** ONE PRINTOUT | which copy, and its text
    // ***************************************************************************************
    public class PrinterEventArgs : EventArgs
    {
        public PrinterBase.PrinterEventType PrintCopy { get; private set; }
        public string Text { get; private set; }

        // ***************************************************************************************
        public PrinterEventArgs(PrinterBase.PrinterEventType printCopy, string text)
        {
            PrintCopy = printCopy;
            Text = text;
        }
    }
}
