/*
 * Carries one event-log entry from a host driver to its listeners; HostBase builds one per
 * TriggerEventLog call, and the private setters leave each instance fixed once built.
 */
using System;

namespace TELNOVO.PaymentTransactionEngine
{
    // ***************************************************************************************
    // *** ONE LINE OF A HOST DRIVER'S EVENT LOG
    // ***************************************************************************************
    public class EventLogArgs : EventArgs
    {
        public enum Level
        {
            Debug,
            Info
        }

        /// <summary>
        /// Debug or Info; SetError always logs at Info with Highlight set.
        /// </summary>
        public Level LogLevel { get; private set; }
        public string Text { get; private set; }
        public bool Highlight { get; private set; }        // errors and reversal steps

        // ***************************************************************************************
        public EventLogArgs(Level logLevel, string text, bool highlight)
        {
            LogLevel = logLevel;
            Text = text;
            Highlight = highlight;
        }
    }
}
