/*
 * Carries one host-trace entry to listeners of a driver's trace event. The text constructor, used
 * for titles, leaves Data null and Length 0; the byte constructor leaves Text null, so a listener
 * tells them apart by which field is set and by TraceMode.
 */
using System;

namespace TELNOVO.PaymentTransactionEngine
{
    // ***************************************************************************************
    // *** ONE ENTRY OF THE HOST TRACE | a title, or the bytes sent or received
    // ***************************************************************************************
    public class TraceEventArgs : EventArgs
    {
        public enum Mode
        {
            FlushBuffer,
            Send,
            Receive,
            ReceiveRaw
        }

        public Mode TraceMode { get; private set; }
        public string Text { get; private set; }
        public byte[] Data { get; private set; }
        public int Length { get; private set; }

        // ***************************************************************************************
        public TraceEventArgs(Mode traceMode, string text)
        {
            TraceMode = traceMode;
            Text = text;
        }

        // ***************************************************************************************
        public TraceEventArgs(Mode traceMode, byte[] data, int length)
        {
            TraceMode = traceMode;
            Data = data;
            // Length is kept as given and is not checked against Data.Length.
            Length = length;
        }
    }
}
