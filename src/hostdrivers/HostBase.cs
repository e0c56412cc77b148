/*
 * Gives concrete host drivers their shared state, event raising and validation. A driver is built
 * with the engine's configuration, the transaction's TagsObject and a PIN pad, and works on that
 * one TagsObject throughout: validation reads CardEntryMode and DedicatedFileName, SetError writes
 * OperatorResponseText, and GetReturnStatus reads and may rewrite StatusCode. The rule checks cast
 * this to IHost, so a derived driver must implement IHost or those calls throw
 * InvalidCastException. Errors are reported by passing a new PTxCoreException through SetError and
 * throwing what it returns.
 */
using System;

namespace TELNOVO.PaymentTransactionEngine.HostDrivers
{
    // ***************************************************************************************
    // *** HOST DRIVER BASE | state, events and rules shared by every host driver
    // ***************************************************************************************
    public abstract class HostBase : IDisposable
    {
        public enum AcquirerSslType
        {
            Other
        }

        /// <summary>
        /// A reference to the engine's configuration object, so later changes the engine makes to
        /// it are seen by the driver.
        /// </summary>
        protected PTxCoreConfig _configObj;
        protected TagsObject _tagsObj;
        protected PINPadDrivers.IPINPad _pinpadObj;
        protected AcquirerSslType _sslType;
        protected ReceiptBase _receiptObj;
        protected ReportsBase _reportsObj;
        protected HostCommsTcpClient _hostConnection;
        /// <summary>
        /// In this class only Dispose writes it, setting it to false; IsOpen exposes it to derived
        /// drivers.
        /// </summary>
        protected bool _open;

        protected PTxCore.TxnClass _transactionClass;
        protected PTxCore.TxnType _transactionType;
        /// <summary>
        /// Starts as None, so titles read as an ordinary transaction and ValidateReversalData
        /// rejects the call until it is changed.
        /// </summary>
        protected PTxCore.ReversalType _reversalType = PTxCore.ReversalType.None;

        protected byte[] _pendingReversalHostMessage;
        protected byte[] _savedHostRequest;
        /// <summary>
        /// GetReturnStatus takes any non-null value as proof that the host answered, so a value
        /// left from an earlier exchange would turn a pending reversal into Reversed.
        /// </summary>
        protected byte[] _savedHostResponse;

        /// <summary>
        /// Private copy of the PinblockDukptKsn value made by SaveKeys and written back by
        /// RestoreKeys.
        /// </summary>
        private string _savedDukptKsn;

#pragma warning disable 67      // declared by IHost for every driver; the UL TLV driver raises none
        protected event EventHandler<HostDriverCallbackEventArgs> HostDriverCallbackEvent;
#pragma warning restore 67
        protected event EventHandler<PrinterEventArgs> PrinterEvent;
        protected event EventHandler<EventLogArgs> HostEventLog;
        protected event EventHandler<TraceEventArgs> HostTraceEvent;

        // ***************************************************************************************
        // *** CONSTRUCT and DISPOSE
        // ***************************************************************************************
        protected HostBase(PTxCoreConfig configObj, TagsObject tagsObj, PINPadDrivers.IPINPad pinpadObj)
        {
            _configObj = configObj;
            _tagsObj = tagsObj;
            _pinpadObj = pinpadObj;
        }

        // ***************************************************************************************
        public virtual void Dispose()
        {
            // Virtual so a derived driver can add its own cleanup; this base version only clears
            // the open flag.
            _open = false;
        }

        // ***************************************************************************************
        // *** PROPERTIES AND PRINTING
        // ***************************************************************************************
        protected bool IsOpen
        {
            get
            {
                return _open;
            }
        }

        // ***************************************************************************************
        protected void PrintReceipt(PrinterBase.PrinterEventType receiptCopy)
        {
            // _receiptObj and _reportsObj are not assigned in this class, so a derived driver must
            // set them before printing or these calls throw NullReferenceException.
            _receiptObj.PrintReceipt(_tagsObj, receiptCopy);
        }

        // ***************************************************************************************
        protected void PrintSettlementReport()
        {
            _reportsObj.PrintSettlementReport(_tagsObj);
        }

        // ***************************************************************************************
        // *** EVENTS
        // ***************************************************************************************
        protected void TriggerPrinterEvent(object sender, PrinterEventArgs printerEventArgs)
        {
            // Listeners always receive this driver as sender; the sender argument is not passed
            // on.
            if (PrinterEvent != null)
                PrinterEvent(this, printerEventArgs);
        }

        // ***************************************************************************************
        protected void TriggerEventLog(EventLogArgs.Level level, string text)
        {
            TriggerEventLog(level, text, false);
        }

        // ***************************************************************************************
        protected void TriggerEventLog(EventLogArgs.Level level, string text, bool highlight)
        {
            if (HostEventLog != null)
                HostEventLog(this, new EventLogArgs(level, text, highlight));
        }

        // ***************************************************************************************
        protected void TriggerHostTraceEvent(TraceEventArgs.Mode mode, string text)
        {
            if (HostTraceEvent != null)
                HostTraceEvent(this, new TraceEventArgs(mode, text));
        }

        // ***************************************************************************************
        protected void TriggerHostTraceEvent(TraceEventArgs.Mode mode, byte[] data, int length)
        {
            // Both trace overloads do nothing when no listener is attached, so drivers can trace
            // without checking first.
            if (HostTraceEvent != null)
                HostTraceEvent(this, new TraceEventArgs(mode, data, length));
        }

        // ***************************************************************************************
        // *** TITLES FOR THE EVENT LOG AND THE HOST TRACE
        // ***************************************************************************************
        protected string GetEventLogTitleBuild()
        {
            // Titles are built fresh on each call from the current transaction type and reversal
            // type, so they follow any change to those fields.
            return " Build " + GetTransactionTitle();
        }

        // ***************************************************************************************
        protected string GetEventLogTitleParse()
        {
            return " Parse " + GetTransactionTitle();
        }

        // ***************************************************************************************
        protected string GetHostTraceTitleSend()
        {
            return "{Send " + GetTransactionTitle() + "}";
        }

        // ***************************************************************************************
        protected string GetHostTraceTitleReceive()
        {
            return "{Receive " + GetTransactionTitle() + "}";
        }

        // ***************************************************************************************
        protected string GetHostTraceTitleReceive(string text)
        {
            return "{Receive " + GetTransactionTitle() + ": " + text + "}";
        }

        // ***************************************************************************************
        private string GetTransactionTitle()
        {
            // Any reversal type other than None, including TimeOut, adds " Reversal", so both the
            // Send/Receive trace titles and the Build/Parse log titles mark reversal traffic.
            if (_reversalType != PTxCore.ReversalType.None)
                return _transactionType.ToDescription() + " Reversal";

            return _transactionType.ToDescription();
        }

        // ***************************************************************************************
        // *** RULES
        // ***************************************************************************************
        protected void ValidateConnectParameters()
        {
            // Rejects a null or empty address and any port outside 1 to 65535, e.g. 0 or 70000,
            // before a connection is tried; the message shows the values as address:port.
            if (string.IsNullOrEmpty(_configObj.Host.HostIPAddress) || (_configObj.Host.HostIPPort < 1) || (_configObj.Host.HostIPPort > 65535))
                throw SetError(PTxCore.TxnStatus.HostCommsError, new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.ErrorHostConnectParameters) + ": " + _configObj.Host.HostIPAddress + ":" + _configObj.Host.HostIPPort));
        }

        // ***************************************************************************************
        protected void ValidateTransactionType()
        {
            IHost hostObj = (IHost)this;
            // -1 when the element is absent, which falls through to the magnetic-stripe check.
            int cardEntryMode = _tagsObj.GetIntValue(TagsObject.Element.CardEntryMode);
            bool allowed;

            // Admin is tested first, so an admin transaction ignores the card entry mode; any
            // entry mode other than 5, 7 or 1 uses the MSR rule.
            if (_transactionClass == PTxCore.TxnClass.Admin)
                allowed = hostObj.IsAdminTransactionTypeAllowed(_transactionType);
            else if ((cardEntryMode == 5) || (cardEntryMode == 7))     // chip, contactless
                allowed = hostObj.IsEmvTransactionTypeAllowed(_transactionType, _transactionClass, _tagsObj.GetStringValue(TagsObject.Element.DedicatedFileName));
            else if (cardEntryMode == 1)                                // keyed
                allowed = hostObj.IsManualTransactionTypeAllowed(_transactionType, _transactionClass);
            else
                allowed = hostObj.IsMsrTransactionTypeAllowed(_transactionType, _transactionClass);

            if (allowed == false)
                throw SetError(PTxCore.TxnStatus.HostProtocolError, new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.ErrorUnsupportedTxnType) + ": " + _transactionType.ToDescription()));
        }

        // ***************************************************************************************
        protected void ValidateReversalData()
        {
            // Fails both when the transaction is not marked as a reversal and when the driver's
            // isReversalAllowed refuses it; short-circuiting means the IHost check runs only for a
            // marked reversal.
            if ((_reversalType == PTxCore.ReversalType.None) || (((IHost)this).isReversalAllowed(_transactionType, _transactionClass) == false))
                throw SetError(PTxCore.TxnStatus.HostProtocolError, new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.ErrorReversalNotAllowed) + ": " + _transactionType.ToDescription()));
        }

        // ***************************************************************************************
        protected void SaveKeys()
        {
            // An absent KSN is saved as an empty string, which RestoreKeys then skips.
            _savedDukptKsn = _tagsObj.GetStringValue(TagsObject.Element.PinblockDukptKsn);
        }

        // ***************************************************************************************
        protected void RestoreKeys()
        {
            // Writes back only a non-empty saved KSN, so calling this without an earlier SaveKeys,
            // or after saving an empty value, leaves the tag as it is.
            if (string.IsNullOrEmpty(_savedDukptKsn) == false)
                _tagsObj.SetStringValue(TagsObject.Element.PinblockDukptKsn, _savedDukptKsn);
        }

        // ***************************************************************************************
        protected PTxCoreException SetError(PTxCore.TxnStatus txnStatus, PTxCoreException exObj)
        {
            // Logs at Info with highlight on, prefixed by the status name, and copies the same
            // message into OperatorResponseText so the operator sees it.
            TriggerEventLog(EventLogArgs.Level.Info, txnStatus + ": " + exObj.Message, true);
            _tagsObj.SetStringValue(TagsObject.Element.OperatorResponseText, exObj.Message);

            // Returns rather than throws, so callers write throw SetError(...) and the stack trace
            // starts at the caller.
            return exObj;
        }

        // ***************************************************************************************
        protected bool GetReturnStatus()
        {
            // StatusCode holds the int value of a CTransTxnStatus; by declaration order
            // HostApproved is 1 and HostDeclined 2, and an absent code gives -1.
            int statusCode = _tagsObj.GetIntValue(TagsObject.Element.StatusCode);
            if ((statusCode == (int)CTransTxnStatus.HostApproved) || (statusCode == (int)CTransTxnStatus.HostDeclined))
                return true;

            // *** A REVERSAL THAT THE HOST ANSWERED ***
            if ((statusCode == (int)CTransTxnStatus.TimeoutReversalPending) && (_savedHostResponse != null))
            {
                // Example: status 4 (TimeoutReversalPending) with a saved response becomes 5
                // (Reversed) and returns true; with no response it stays 4 and the method returns
                // false.
                _tagsObj.SetIntValue(TagsObject.Element.StatusCode, (int)CTransTxnStatus.Reversed);
                return true;
            }

            // *** NO ANSWER: THE ENGINE CALLS BACK ***
            return false;
        }
    }
}
