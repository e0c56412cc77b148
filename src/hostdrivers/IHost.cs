/*
 * Declares what every host driver gives the engine: it is opened and closed, says whether a
 * transaction type, class, entry mode or EMV application is allowed, and runs transactions,
 * adjustments, reversals, settlement and parameter downloads, each returning a bool. It also
 * prints receipts and settlement reports, and raises events for callbacks, printouts, event log
 * entries and traces.
 */
using System;
using System.Collections.Generic;

namespace TELNOVO.PaymentTransactionEngine.HostDrivers
{
    // ***************************************************************************************
    // *** HOST DRIVER | what the engine calls on every host driver
    // ***************************************************************************************
    public interface IHost : IDisposable
    {
        event EventHandler<HostDriverCallbackEventArgs> HostDriverCallbackEvent;
        event EventHandler<PrinterEventArgs> PrinterEvent;
        event EventHandler<EventLogArgs> HostEventLog;
        event EventHandler<TraceEventArgs> HostTraceEvent;

        bool IsOpen { get; }

        void Open();
        void Close();

        bool IsAdminTransactionTypeAllowed(PTxCore.TxnType txnType);
        bool IsManualTransactionTypeAllowed(PTxCore.TxnType txnType, PTxCore.TxnClass txnClass);
        bool IsMsrTransactionTypeAllowed(PTxCore.TxnType txnType, PTxCore.TxnClass txnClass);
        bool IsEmvTransactionTypeAllowed(PTxCore.TxnType txnType, PTxCore.TxnClass txnClass, string aid);
        bool IsAdjustmentReqd();
        bool isReversalAllowed(PTxCore.TxnType originalTxnType, PTxCore.TxnClass txnClass);
        bool GetOfflineApproval();

        bool Transaction();
        bool Adjustment();
        bool Reversal(PTxCore.ReversalType reversalType);
        /// <summary>
        /// The records to be settled are passed in as a list.
        /// </summary>
        bool Settlement(List<TxnRecord> txnList);
        bool ParameterDownload();

        /// <summary>
        /// receiptCopy selects the merchant or customer copy.
        /// </summary>
        void PrintReceipt(PrinterBase.PrinterEventType receiptCopy);
        void PrintSettlementReport();
    }
}
