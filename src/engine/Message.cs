/*
 * Maps operator and receipt message IDs to fixed English strings held in two static dictionaries
 * built once, when the class is first used. Host drivers fetch operator texts to build
 * PTxCoreException messages, usually followed by ": " and a detail, and HostBase.SetError also
 * copies those messages into OperatorResponseText. Receipt texts are looked up the same way, with
 * the language argument accepted but not consulted.
 */
using System.Collections.Generic;

namespace TELNOVO.PaymentTransactionEngine
{
    // ***************************************************************************************
    // *** TEXTS FOR THE OPERATOR AND THE RECEIPTS
    // ***************************************************************************************
    public static class Message
    {
        // ***************************************************************************************
        public enum OperatorMessageID
        {
            /// <summary>
            /// The member order only fixes each ID's integer value; texts are found by ID, not by
            /// position, so reordering members does not change which text is returned.
            /// </summary>
            ErrorHostIo,
            ErrorHostTxnUnsupported,
            ErrorTransactionReversal,
            ErrorSettleNoTransactions,
            ErrorSettlement,
            ErrorHostTxnClass,
            ErrorUnsupportedTxnType,
            ErrorHostResponse,
            ErrorSendNullMessage,
            ErrorNoResponse,
            ErrorHostConnectParameters,
            ErrorReversalNotAllowed
        }

        // ***************************************************************************************
        public enum ReceiptMessageID
        {
            /// <summary>
            /// Each receipt ID maps to an upper-case label, e.g. SAuthorisationCode gives "AUTH
            /// CODE".
            /// </summary>
            STransactionReversal,
            SMerchantCopy,
            SCustomerCopy,
            SCard,
            SAmount,
            SAuthorisationCode,
            SApproved,
            SDeclined,
            SReversed,
            SNotCompleted,
            SSettlement
        }

        /// <summary>
        /// Every OperatorMessageID has exactly one entry; a new enum member added without an entry
        /// here makes GetOperatorText throw KeyNotFoundException for it.
        /// </summary>
        private static readonly Dictionary<OperatorMessageID, string> _operatorTexts = new Dictionary<OperatorMessageID, string>()
        {
            { OperatorMessageID.ErrorHostIo, "Host I/O error" },
            { OperatorMessageID.ErrorHostTxnUnsupported, "Transaction not supported by the host" },
            { OperatorMessageID.ErrorTransactionReversal, "Transaction reversal error" },
            { OperatorMessageID.ErrorSettleNoTransactions, "No transactions to settle" },
            { OperatorMessageID.ErrorSettlement, "Settlement error" },
            { OperatorMessageID.ErrorHostTxnClass, "Transaction class not supported by the host" },
            { OperatorMessageID.ErrorUnsupportedTxnType, "Transaction type not supported" },
            { OperatorMessageID.ErrorHostResponse, "Invalid host response" },
            { OperatorMessageID.ErrorSendNullMessage, "No host message to send" },
            { OperatorMessageID.ErrorNoResponse, "No response from host" },
            { OperatorMessageID.ErrorHostConnectParameters, "Invalid host address or port" },
            { OperatorMessageID.ErrorReversalNotAllowed, "Reversal not allowed" }
        };

        /// <summary>
        /// Same rule as the operator table: each ReceiptMessageID needs its own entry or
        /// GetReceiptText throws for it.
        /// </summary>
        private static readonly Dictionary<ReceiptMessageID, string> _receiptTexts = new Dictionary<ReceiptMessageID, string>()
        {
            { ReceiptMessageID.STransactionReversal, "TRANSACTION REVERSAL" },
            { ReceiptMessageID.SMerchantCopy, "MERCHANT COPY" },
            { ReceiptMessageID.SCustomerCopy, "CUSTOMER COPY" },
            { ReceiptMessageID.SCard, "CARD" },
            { ReceiptMessageID.SAmount, "AMOUNT" },
            { ReceiptMessageID.SAuthorisationCode, "AUTH CODE" },
            { ReceiptMessageID.SApproved, "APPROVED" },
            { ReceiptMessageID.SDeclined, "DECLINED" },
            { ReceiptMessageID.SReversed, "REVERSED" },
            { ReceiptMessageID.SNotCompleted, "NOT COMPLETED" },
            { ReceiptMessageID.SSettlement, "SETTLEMENT" }
        };

        // ***************************************************************************************
        public static string GetOperatorText(OperatorMessageID messageId)
        {
            // The indexer throws KeyNotFoundException rather than returning null, so a value cast
            // from an integer outside the enum, e.g. (OperatorMessageID)99, fails here.
            return _operatorTexts[messageId];
        }

        // ***************************************************************************************
        public static string GetReceiptText(ReceiptMessageID messageId, PTxCore.Language language)
        {
            // *** ONLY ENGLISH TEXTS SHIP: EVERY LANGUAGE, KNOWN OR NOT, FALLS BACK TO THEM ***
            return _receiptTexts[messageId];
        }
    }
}
