/*
 * An exception whose message HostBase composes from an operator text plus a detail, and which
 * SetError also copies into OperatorResponseText.
 */
using System;

namespace TELNOVO.PaymentTransactionEngine
{
    // ***************************************************************************************
    // *** ENGINE EXCEPTION | the message is shown to the operator
    // ***************************************************************************************
    public class PTxCoreException : Exception
    {
        /// <summary>
        /// Stays null when the single-argument constructor is used; only the two-argument form sets
        /// it.
        /// </summary>
        public string ErrorType { get; private set; }

        // ***************************************************************************************
        public PTxCoreException(string message)
            : base(message)
        {
        }

        // ***************************************************************************************
        public PTxCoreException(string message, string errorType)
            : base(message)
        {
            ErrorType = errorType;
        }
    }
}
