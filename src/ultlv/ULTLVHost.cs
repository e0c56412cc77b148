/*
 * Drives a simple tag-length-value host protocol over TCP for sales, refunds, authorisations,
 * balance enquiries, voucher sales, settlement and reversals, and can simulate host timeouts for
 * testing. Each public operation reads its transaction type and class from the shared TagsObject,
 * checks them, then runs a do/while loop: Pack builds a message, HostTransmit connects and sends
 * it, HostReceive reads the reply, and Unpack/ParseTagList copy the reply tags back into the
 * TagsObject. The outcome travels through the StatusCode, RemoteErrorCode and ResponseCode tags
 * and through the _reversalType field. A receive failure sets _reversalType to TimeOut, and
 * Transaction then sends a 0420 reversal in the same pass. Connections are opened for each message
 * and closed after a good reply.
 */
using System;
using System.Collections.Generic;

namespace TELNOVO.PaymentTransactionEngine.HostDrivers.ULTLV
{
    // ***************************************************************************************
    // *** ULTLV Protocol | Connection Timeout
    // *** [T] Time-Out Testing available [T]
    // ***************************************************************************************
    public class ULTLVHost : HostBase, IHost
    {
        public const string Name = "UL TLV Protocol Host Simulator";
        /// <summary>
        /// ShortName is the prefix of the build and parse event-log titles written by BuildRequest,
        /// BuildReversal, ParseResponse and ParseReversalResponse.
        /// </summary>
        public const string ShortName = "ULTLVHostSim";

        // ***************************************************************************************
        // *** CONSTRUCT, DESTRUCT and DISPOSE
        // ***************************************************************************************
        // ***************************************************************************************
        public ULTLVHost(PTxCoreConfig configObj, TagsObject tagsObj, PINPadDrivers.IPINPad pinpadObj)
            : base(configObj, tagsObj, pinpadObj)
        {
            // *** INITIALIZE OBJECTS ***
            _sslType = HostBase.AcquirerSslType.Other;
            // The receipt and reports objects both send their PrinterEvent through
            // TriggerPrinterEvent, so a subscriber to this host's printer event also gets printing
            // from receipts and settlement reports.
            _receiptObj = new ReceiptBase(_configObj);
            _receiptObj.PrinterEvent += new EventHandler<PrinterEventArgs>(TriggerPrinterEvent);
            _reportsObj = new ReportsBase(_configObj);
            _reportsObj.PrinterEvent += new EventHandler<PrinterEventArgs>(TriggerPrinterEvent);
            // One TCP client is built here and reused for every message. HostTransmit connects it
            // before each send, HostReceive disconnects it after a good reply, and Dispose
            // disconnects it at shutdown. The timeout comes from the host configuration.
            _hostConnection = new HostCommsTcpClient(_configObj.Host.HostTimeout, false, false);
        }

        // ***************************************************************************************
        public override void Dispose()
        {
            // *** CHECK FOR ACTIVE CONNECTION ***
            if (_hostConnection != null)
                _hostConnection.Disconnect();

            // *** BASE DISPOSE ROUTINES ***
            base.Dispose();
        }

        // ***************************************************************************************
        // *** IHost INTERFACE PUBLIC / PRIVATE METHODS
        // ***************************************************************************************
        // ***************************************************************************************
        // *** AVAILABLE ON ALL HOSTS
        // ***************************************************************************************
        public void Open()
        {
            // Open and Close only write a trace marker and set the _open flag. No connection is
            // made here, because HostTransmit connects for each message.
            TriggerHostTraceEvent(TraceEventArgs.Mode.FlushBuffer, "{Open}");
            _open = true;
        }

        // ***************************************************************************************
        public void Close()
        {
            TriggerHostTraceEvent(TraceEventArgs.Mode.FlushBuffer, "{Close}");
            _open = false;
        }

        // ***************************************************************************************
        // *** AVAILABLE ON ALL HOSTS
        // ***************************************************************************************
        public bool IsAdminTransactionTypeAllowed(PTxCore.TxnType txnType)
        {
            // Settlement is the only admin transaction this host accepts. Every other admin type,
            // parameter download included, falls through to false.
            switch (txnType)
            {
                case PTxCore.TxnType.Settlement:
                    return true;
            }

            return false;
        }

        // ***************************************************************************************
        public bool IsManualTransactionTypeAllowed(PTxCore.TxnType txnType, PTxCore.TxnClass txnClass)
        {
            // Manually keyed transactions are refused for every type and class.
            return false;
        }

        // ***************************************************************************************
        public bool IsMsrTransactionTypeAllowed(PTxCore.TxnType txnType, PTxCore.TxnClass txnClass)
        {
            // Magnetic-stripe cards may run sale, refund, balance enquiry, voucher sale and
            // authorisation. The listed completion, adjustment and cash advance types are refused,
            // and so is any type not listed.
            switch (txnType)
            {
                case PTxCore.TxnType.Sale:
                case PTxCore.TxnType.Refund:
                case PTxCore.TxnType.BalanceEnquiry:
                case PTxCore.TxnType.VoucherSale:
                case PTxCore.TxnType.Authorization:
                    return true;

                case PTxCore.TxnType.Completion:
                case PTxCore.TxnType.Adjustment:
                case PTxCore.TxnType.CashAdvance:
                    return false;
            }

            return false;
        }

        // ***************************************************************************************
        public bool IsEmvTransactionTypeAllowed(PTxCore.TxnType txnType, PTxCore.TxnClass txnClass, string aid)
        {
            // An EMV card needs a selected application ID. A null or empty AID is refused before
            // the type is even checked.
            if ((aid == null) || (aid.Length == 0))
                return false;

            // The EmvCheck class is refused for every transaction type.
            if (txnClass == PTxCore.TxnClass.EmvCheck)
                return false;

            // The EMV rules give the same answers as the magnetic-stripe rules: the same five
            // types are allowed and everything else is refused.
            switch (txnType)
            {
                case PTxCore.TxnType.Sale:
                    return true;

                case PTxCore.TxnType.Refund:
                case PTxCore.TxnType.Authorization:
                    return true;
            
                case PTxCore.TxnType.BalanceEnquiry:
                case PTxCore.TxnType.VoucherSale:
                    return true;
            
                case PTxCore.TxnType.Completion:
                case PTxCore.TxnType.Adjustment:
                case PTxCore.TxnType.CashAdvance:
                    return false;
            }

            return false;
        }

        // ***************************************************************************************
        public bool IsAdjustmentReqd()
        {
            // No adjustment step is ever requested after a transaction.
            return false;
        }

        // ***************************************************************************************
        public bool isReversalAllowed(PTxCore.TxnType originalTxnType, PTxCore.TxnClass txnClass)
        {
            // The listed original types can be reversed only when they ran in the Online class.
            // Any other class, or any type not listed, gives false.
            switch (originalTxnType)
            {
                case PTxCore.TxnType.Sale:
                case PTxCore.TxnType.Refund:
                case PTxCore.TxnType.BalanceEnquiry:
                case PTxCore.TxnType.VoucherSale:
                case PTxCore.TxnType.Authorization:
                case PTxCore.TxnType.Initialisation:
                case PTxCore.TxnType.AddTip:            // step 4 asks for initialisation if max addtip txns reached
                case PTxCore.TxnType.Register:
                case PTxCore.TxnType.Deregister:
                case PTxCore.TxnType.CheckMobile:
                case PTxCore.TxnType.AccountFunding:
                    return (txnClass == PTxCore.TxnClass.Online);
            }

            return false;
        }

        // ***************************************************************************************
        public bool GetOfflineApproval()
        {
            // This host never gives an offline approval, so every approval must come from a host
            // response.
            return false;
        }

        // ***************************************************************************************
        // *** Transaction 0200 Sale
        // *** Transaction 0420 Sale Reversal
        // ***************************************************************************************
        public bool Transaction()
        {
            // *** POPULATE awith data from the TagsObject ***
            _transactionClass = (PTxCore.TxnClass)_tagsObj.GetIntValue(TagsObject.Element.TransactionClass);
            // Class and type are read again from the TagsObject on each call, because Pack,
            // BuildRequest and ProcessTransactionReversal all work from these fields rather than
            // from parameters.
            _transactionType = (PTxCore.TxnType)_tagsObj.GetIntValue(TagsObject.Element.TransactionType);
            _reversalType = PTxCore.ReversalType.None;
            // Pending is the baseline that ParseResponse tests after unpacking. If a transmit,
            // receive or simulated-error path changes it first, the status-decision step is
            // skipped.
            _tagsObj.SetIntValue(TagsObject.Element.StatusCode, (int)CTransTxnStatus.Pending);

            try
            {
                // Both checks run inside the try, so whatever they throw is rewrapped below with
                // the host I/O operator text.
                ValidateConnectParameters();            // --> HostBase
                ValidateTransactionType();              // --> HostBase

                do
                {
                    // *** BUILD THE HOST REQUEST ***
                    byte[] hostRequest = BuildRequest();

                    // *** PROCESS THE HOST REQUEST/RESPONSE ***
                    if (HostTransmit(hostRequest) == false)     // --> HostBase
                        return false;

                    // A null reply means HostReceive has already set StatusCode to Timeout and
                    // _reversalType to TimeOut. Parsing is skipped, and the reversal step below
                    // runs.
                    byte[] hostResponse = HostReceive();        // --> HostBase
                    if (hostResponse != null)
                    {
                        // *** SAVE KEYS THAT GENERATE MESSAGES ***
                        SaveKeys();         // --> HostBase

                        // Unpacking copies the reply tags into the TagsObject, and the reply's
                        // message type ID then decides HostApproved or HostDeclined.
                        ParseResponse(hostResponse);
                    }

                    // *** REVERSE TRANSACTION HERE IF REQUIRED ***
                    if (_reversalType != PTxCore.ReversalType.None)
                    {
                        // The reversal is sent in the same pass as the original request. If it
                        // cannot be sent or its reply cannot be read, the method returns false at
                        // once, and StatusCode stays TimeoutReversalPending as set inside
                        // ProcessTransactionReversal.
                        if (ProcessTransactionReversal() == false)
                            return false;
                    }
                }

                // *** RETRY TRANSACTION HERE IF REQUIRED ***
                while (RetryTransactionRequired());
            }
            catch (Exception exObj)
            {
                // Every exception in the try is rethrown as a PTxCoreException. This includes
                // SetError results and the ArgumentException from a duplicate tag in ParseTagList.
                // The message is prefixed with the operator text, and the original exception's
                // type name is kept.
                throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.ErrorHostIo) + ": " + exObj.Message, exObj.GetType().Name);
            }

            // *** RETURN HOST TXN STATUS ***
            return GetReturnStatus();
        }

        // ***************************************************************************************
        public bool Adjustment()
        {
            // Adjustments are not supported, which matches IsAdjustmentReqd always returning
            // false.
            throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.ErrorHostTxnUnsupported));
        }

        // ***************************************************************************************
        // *** Transaction 0420 Reversal
        // ***************************************************************************************
        public bool Reversal(PTxCore.ReversalType reversalType)
        {
            // *** SAVE REVERSAL TYPE ***
            _reversalType = reversalType;

            // *** POPULATE ARGS FROM TagsObject ***
            _transactionClass = (PTxCore.TxnClass)_tagsObj.GetIntValue(TagsObject.Element.TransactionClass);
            // The transaction type and class are reloaded so that Pack and HostReceive see the
            // original transaction being reversed.
            _transactionType = (PTxCore.TxnType)_tagsObj.GetIntValue(TagsObject.Element.TransactionType);

            // *** FORCE TXN ENGINE TO CALL BACK HERE IN CASE OF COMMS FAILURES ***
            _tagsObj.SetIntValue(TagsObject.Element.StatusCode, (int)CTransTxnStatus.TimeoutReversalPending);
            // Both tags are written before any comms. If the connection or receive fails, the
            // engine finds TimeoutReversalPending and the reversal type, and can call Reversal
            // again.
            _tagsObj.SetIntValue(TagsObject.Element.ReversalType, (int)_reversalType);

            try
            {
                ValidateConnectParameters();            // --> HostBase
                // Validation happens inside the try, so a failure is reported with the
                // transaction-reversal operator text.
                ValidateReversalData();                 // --> HostBase

                do
                {
                    // *** BUILD THE HOST REQUEST ***
                    byte[] hostRequest = BuildReversal();

                    // *** PROCESS THE HOST REQUEST/RESPONSE ***
                    if ((hostRequest == null) || (HostTransmit(hostRequest) == false))      // --> HostBase
                        return false;

                    // Unlike Transaction, this path never sends another reversal. A null reply
                    // leaves StatusCode at Timeout, and control falls to the retry check.
                    byte[] hostResponse = HostReceive();        // --> HostBase
                    if (hostResponse != null)
                    {
                        // *** SAVE KEYS THAT GENERATE MESSAGES ***
                        SaveKeys();         // --> HostBase

                        // Only the reply tags are unpacked here. No status decision is made on
                        // this path.
                        ParseReversalResponse(hostResponse);
                    }
                }

                // *** RETRY TRANSACTION HERE IF REQUIRED ***
                while (RetryTransactionRequired());
            }
            catch (Exception exObj)
            {
                // Failures anywhere in the reversal are rethrown with the reversal operator text
                // plus the original message.
                throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.ErrorTransactionReversal) + ": " + exObj.Message, exObj.GetType().Name);
            }

            // *** RETURN HOST TXN STATUS ***
            return GetReturnStatus();
        }

        // ***************************************************************************************
        public bool Settlement(List<TxnRecord> txnList)
        {
            // *** POPULATE ARGS FROM TagsObject ***
            _transactionClass = PTxCore.TxnClass.Admin;
            // Settlement sets its class and type directly instead of reading them from the
            // TagsObject, so BuildRequest always packs it as an Admin message with type ID 0500.
            _transactionType = PTxCore.TxnType.Settlement;
            _reversalType = PTxCore.ReversalType.None;

            // *** FORCE TXN ENGINE TO CALL BACK HERE IN CASE OF COMMS FAILURES ***
            _tagsObj.SetIntValue(TagsObject.Element.StatusCode, (int)CTransTxnStatus.Pending);

            // An empty or null list throws before the try block. This error therefore keeps its
            // own settle-no-transactions text instead of being wrapped with the settlement I/O
            // text.
            if ((txnList == null) || (txnList.Count == 0))
                throw SetError(PTxCore.TxnStatus.HostFieldFormatError, new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.ErrorSettleNoTransactions)));

            try
            {
                ValidateConnectParameters();            // --> HostBase
                ValidateTransactionType();              // --> HostBase

                // The PIN pad serial number is read before the settlement request is built.
                if (_transactionClass == PTxCore.TxnClass.Admin)
                    _pinpadObj.GetSerialNumber();

                do
                {
                    // *** BUILD THE HOST REQUEST ***
                    byte[] hostRequest = BuildRequest();

                    // *** PROCESS THE HOST REQUEST/RESPONSE ***
                    if ((hostRequest == null) || (HostTransmit(hostRequest) == false))      // --> HostBase
                        return false;

                    // Settlement replies go through the same ParseResponse as sales, so a 0510
                    // reply uses the response-code rules described there.
                    byte[] hostResponse = HostReceive();        // --> HostBase
                    if (hostResponse != null)
                    {
                        // *** SAVE KEYS THAT GENERATE MESSAGES ***
                        SaveKeys();         // --> HostBase

                        ParseResponse(hostResponse);
                    }
                }

                // *** RETRY TRANSACTION HERE IF REQUIRED ***
                while (RetryTransactionRequired());
            }
            catch (Exception exObj)
            {
                // Connection, build and parse failures during settlement are all reported under
                // the settlement operator text.
                throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.ErrorSettlement) + ": " + exObj.Message, exObj.GetType().Name);
            }

            // *** RETURN HOST TXN STATUS ***
            return GetReturnStatus();
        }

        // ***************************************************************************************
        public bool ParameterDownload()
        {
            // Parameter download is not supported by this host.
            throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.ErrorHostTxnUnsupported));
        }

        // ***************************************************************************************
        // *** IHost INTERFACE PRIVATE METHODS NOT EVERY DRIVER MUST USE ************************
        // ***************************************************************************************
        // ***************************************************************************************
        private bool RetryTransactionRequired()
        {
            // The retry decision is held in a local flag that starts false, and nothing in this
            // method sets it. Each do/while loop that calls this method therefore makes a single
            // pass.
            bool retryRequired = false;

            if (retryRequired)
            {
                // Before a retry, the status returns to Pending and the previous exchange's
                // request, response, reversal and display-text tags are removed. This keeps stale
                // host data from the failed attempt out of the next pass.
                _tagsObj.SetIntValue(TagsObject.Element.StatusCode, (int)CTransTxnStatus.Pending);

                _tagsObj.RemoveTag(TagsObject.Element.HostResponseAscii);
                _tagsObj.RemoveTag(TagsObject.Element.ReversalType);

                _tagsObj.RemoveTag(TagsObject.Element.HostRequestNumeric);
                _tagsObj.RemoveTag(TagsObject.Element.HostRequestAscii);

                _tagsObj.RemoveTag(TagsObject.Element.OperatorResponseText);
                _tagsObj.RemoveTag(TagsObject.Element.HostResponseText);

                _tagsObj.RemoveTag(TagsObject.Element.CardholderResponseText);
                _tagsObj.RemoveTag(TagsObject.Element.MerchantResponseText);

                _tagsObj.RemoveTag(TagsObject.Element.HostResponseNumeric);

                return true;
            }

            return false;
        }

        // ***************************************************************************************
        private bool ProcessTransactionReversal()
        {
            // *** BUILD AND SEND REVERSAL TRANSACTION ***
            if ((_reversalType == PTxCore.ReversalType.None) || (_transactionClass == PTxCore.TxnClass.Admin))
                return true; 

            // *** BUILD THE REVERSAL MESSAGE ***
            _pendingReversalHostMessage = BuildReversal();
            // A missing or empty reversal message counts as nothing to send, and the caller
            // carries on as if the reversal succeeded.
            if ((_pendingReversalHostMessage == null) || (_pendingReversalHostMessage.Length == 0))
                return true;

            // *** MAYBE SET FLAGS HERE ***
            _tagsObj.SetIntValue(TagsObject.Element.StatusCode, (int)CTransTxnStatus.TimeoutReversalPending);
            // The pending-reversal status and reversal type are recorded before the send. If the
            // reversal itself fails, the engine still knows a reversal is outstanding.
            _tagsObj.SetIntValue(TagsObject.Element.ReversalType, (int)_reversalType);

            // *** SEND THE REVERSAL MESSAGE ***
            RestoreKeys();      // --> HostBase
            // RestoreKeys is the counterpart of the SaveKeys call made after each received reply,
            // and it runs just before the reversal is transmitted.
            if (HostTransmit(_pendingReversalHostMessage) == false)
                return false;

            // *** RECEIVE THE RESPONSE ***
            byte[] hostResponse = HostReceive();
            // A reversal counts as done only when a reply arrives and unpacks. A null reply, or a
            // reply that fails to unpack, returns false.
            if ((hostResponse == null) || (ParseReversalResponse(hostResponse) == false))
                return false;   

            // The held reversal message is cleared only after success, so after a failure it still
            // holds the last reversal that was built.
            _pendingReversalHostMessage = null;
            return true;
        }

        // ***************************************************************************************
        private byte[] BuildRequest()
        {
            // Writes an info entry to the event log before packing, so each outgoing message has a
            // build title.
            TriggerEventLog(EventLogArgs.Level.Info, (ShortName + GetEventLogTitleBuild()));

            // The Online, Advice and Admin classes are all packed the same way. Any other class
            // throws a HostProtocolError that names the class.
            switch (_transactionClass)
            {
                case PTxCore.TxnClass.Online:
                case PTxCore.TxnClass.Advice:
                case PTxCore.TxnClass.Admin:
                    return Pack();

                default:
                    throw SetError(PTxCore.TxnStatus.HostProtocolError, new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.ErrorHostTxnClass) + ": " + _transactionClass.ToString()));
            }
        }

        // ***************************************************************************************
        private byte[] BuildReversal()
        {
            TriggerEventLog(EventLogArgs.Level.Info, (ShortName + GetEventLogTitleBuild()), true);

            // The reversal text goes into the host and merchant texts in the merchant's configured
            // language.
            string reversalText = Message.GetReceiptText(Message.ReceiptMessageID.STransactionReversal, _configObj.Merchant.Language);
            _tagsObj.SetStringValue(TagsObject.Element.HostResponseText, reversalText);
            _tagsObj.SetStringValue(TagsObject.Element.MerchantResponseText, reversalText);

            // The cardholder text uses the language stored in the CardholderLanguageId tag, so it
            // can differ from the merchant text.
            string reversalLocalizedText = Message.GetReceiptText(Message.ReceiptMessageID.STransactionReversal, (PTxCore.Language)_tagsObj.GetIntValue(TagsObject.Element.CardholderLanguageId));
            _tagsObj.SetStringValue(TagsObject.Element.CardholderResponseText, reversalLocalizedText);

            // _reversalType is already set when this runs, so Pack writes message type ID 0420
            // whatever the transaction type is.
            return Pack();
        }

        // ***************************************************************************************
        private bool ParseResponse(byte[] hostResponse)
        {
            // Logs the parse title before Unpack, so even a malformed reply leaves a trace entry.
            TriggerEventLog(EventLogArgs.Level.Info, (ShortName + GetEventLogTitleParse()));

            // *** UNPACK THE HOST RESPONSE ***
            string hostResponseID;
            // Unpack throws on a short or inconsistent reply. Otherwise it returns true with the
            // message type ID, such as "0210", taken from the first two bytes.
            if (Unpack(hostResponse, out hostResponseID) == false)
                return false;

            // *** buggered formatting or absent host response ***
            if (_tagsObj.GetIntValue(TagsObject.Element.StatusCode) != (int)CTransTxnStatus.Pending)
                return false;

            // *** DETERMINE THE STATUS OF THIS TRANSACTION ***
            string iso8583RCH = _tagsObj.GetStringValue(TagsObject.Element.HostResponseAscii);
            // ResponseCode here may have just been filled by a two-character 8A tag in the reply.
            // HostResponseAscii holds an 8A value of any other length.
            string iso8583RCM = _tagsObj.GetStringValue(TagsObject.Element.ResponseCode);
            // Reply type IDs not listed here make no change to StatusCode, so it stays Pending.
            switch (hostResponseID)
            {
                // *** TXN SUCCESS AS AN AUTH OR REGISTER OR WHATEVER
                case "0110":
                case "0210":
                case "0510":
                    // With only the longer host code present, "000" approves and sets ResponseCode
                    // to "00". Any other value, for example "051", declines and sets ResponseCode
                    // to "05".
                    if ((iso8583RCH.Length > 0) && (iso8583RCM.Length == 0))
                    {
                        if (iso8583RCH == "000")
                        {
                            _tagsObj.SetStringValue(TagsObject.Element.ResponseCode, "00");
                            _tagsObj.SetIntValue(TagsObject.Element.StatusCode, (int)CTransTxnStatus.HostApproved);
                        }
                        else
                        {
                           _tagsObj.SetStringValue(TagsObject.Element.ResponseCode, "05");
                           _tagsObj.SetIntValue(TagsObject.Element.StatusCode, (int)CTransTxnStatus.HostDeclined);                         
                        }
                    }
                    else if (iso8583RCM.Length > 0)
                    {
                        // When a two-character code is present it decides the result: "00"
                        // approves and any other code declines. The longer host code is then
                        // ignored.
                        if (iso8583RCM == "00")
                            _tagsObj.SetIntValue(TagsObject.Element.StatusCode, (int)CTransTxnStatus.HostApproved);
                        else
                            _tagsObj.SetIntValue(TagsObject.Element.StatusCode, (int)CTransTxnStatus.HostDeclined);
                    }

                    break;

                // Replies with type ID 0430 or 0610 are approved without any response code being
                // checked.
                case "0430":
                case "0610":
                    _tagsObj.SetIntValue(TagsObject.Element.StatusCode, (int)CTransTxnStatus.HostApproved);
                    break;
            }

            // Only when CardEntryMode equals 5 are host codes 106 and 107 turned into display
            // text. The approve or decline status set above is left as it is.
            if (_tagsObj.GetIntValue(TagsObject.Element.CardEntryMode) == 5)
            {
                switch (iso8583RCH)
                {
                    case "106":
                        _tagsObj.SetStringValue(TagsObject.Element.HostResponseText, "PIN Try Limit Exceeded");
                        _tagsObj.SetStringValue(TagsObject.Element.OperatorResponseText, "PIN Try Limit Exceeded"); 
                        break;
                    case "107":
                        _tagsObj.SetStringValue(TagsObject.Element.HostResponseText, "Call Issuer");
                        _tagsObj.SetStringValue(TagsObject.Element.OperatorResponseText, "Call Issuer");
                        break;
                }
            }

            // Returns true whenever the reply unpacked and the status was still Pending, whether
            // the host approved or declined.
            return true;
        }

        // ***************************************************************************************
        private bool ParseReversalResponse(byte[] reversalResponse)
        {
            TriggerEventLog(EventLogArgs.Level.Info, (ShortName + GetEventLogTitleParse()), true);

            // *** UNPACK THE REVERSAL RESPONSE ***
            string hostResponseID;
            // Reversal replies are only unpacked. Tags in the reply, such as a C1 simulated
            // timeout, still update the TagsObject through ParseTagList.
            if (Unpack(reversalResponse, out hostResponseID) == false)
                return false;

            return true;
        }

        // ***************************************************************************************
        private byte[] Pack()
        {
            // Layout: two bytes of message type ID, two bytes of big-endian length, then TLV tags
            // in a fixed order. Each tag is one to three bytes of tag ID, one byte of length, then
            // the value.
            List<byte> hostRequest = new List<byte>();

            // ***********************************************************
            // *** 2N Message Type ID
            // ***********************************************************
            if (_reversalType != PTxCore.ReversalType.None)
            {
                // Any pending reversal overrides the transaction type and is sent with type ID
                // 0420.
                hostRequest.AddRange(HexConverter.StringToHexArray("0420"));
            }
            else
            {
                switch (_transactionType)
                {
                    case PTxCore.TxnType.Sale:
                        // A sale whose AddProduct tag equals 4 goes as type ID 0600 instead of
                        // 0200.
                        if (_tagsObj.GetIntValue(TagsObject.Element.AddProduct) == 4)
                            hostRequest.AddRange(HexConverter.StringToHexArray("0600"));
                        else
                            hostRequest.AddRange(HexConverter.StringToHexArray("0200"));

                        TriggerEventLog(EventLogArgs.Level.Debug, "Message Type ID: 0200");
                        break;

                    case PTxCore.TxnType.Refund:
                    case PTxCore.TxnType.Authorization:
                        // Refunds and authorisations are sent with type ID 0420.
                        hostRequest.AddRange(HexConverter.StringToHexArray("0420"));
                        break;

                    case PTxCore.TxnType.BalanceEnquiry:
                        // A balance enquiry is sent with type ID 0100.
                        hostRequest.AddRange(HexConverter.StringToHexArray("0100"));
                        break;

                    case PTxCore.TxnType.VoucherSale:
                        // A voucher sale is sent with type ID 0600, the same as a sale with
                        // AddProduct 4.
                        hostRequest.AddRange(HexConverter.StringToHexArray("0600"));
                        break;

                    case PTxCore.TxnType.Settlement:
                        // Settlement is sent with type ID 0500, and its reply is expected as 0510.
                        hostRequest.AddRange(HexConverter.StringToHexArray("0500"));
                        break;

                    default:
                        // Any other type, such as completion or cash advance, throws a
                        // HostProtocolError.
                        throw SetError(PTxCore.TxnStatus.HostProtocolError, new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.ErrorUnsupportedTxnType) + ": " + _transactionType.ToDescription()));
                }
            }

            // ***********************************************************
            // *** 2B Message Length (set once all tags are packed)
            // ***********************************************************
            hostRequest.AddRange(System.Text.Encoding.GetEncoding("ASCII").GetBytes("##"));

            // The two "##" bytes at indexes 2 and 3 hold the length and are overwritten at the
            // end. Every tag packer returns an empty array when its value is empty, so missing
            // tags simply drop out of the message.
            hostRequest.AddRange(PackHexTag(TagsObject.Element.Track2));                             // TAG 57
            hostRequest.AddRange(PackHexTag(TagsObject.Element.Pan));                                // TAG 5A
            hostRequest.AddRange(PackHexTag(TagsObject.Element.TransactionCurrencyCode));            // TAG 5F2A
            hostRequest.AddRange(PackHexTag(TagsObject.Element.ApplicationPanSequenceNumber));       // TAG 5F34
            hostRequest.AddRange(PackHexTag(TagsObject.Element.ApplicationInterchangeProfile));      // TAG 82
            hostRequest.AddRange(PackHexTag(TagsObject.Element.DedicatedFileName));                  // TAG 84
            // The response code is the only tag here packed as ASCII text instead of hex digits.
            // For example, "00" becomes tag byte, length 2, then two ASCII bytes.
            hostRequest.AddRange(PackAsciiTag(TagsObject.Element.ResponseCode));                     // TAG 8A
            hostRequest.AddRange(PackHexTag(TagsObject.Element.TerminalVerificationResults));        // TAG 95
            hostRequest.AddRange(PackHexTag(TagsObject.Element.TransactionDate));                    // TAG 9A
            hostRequest.AddRange(PackHexTag(TagsObject.Element.TransactionStatusInformation));       // TAG 9B
            hostRequest.AddRange(PackHexTag(TagsObject.Element.EmvTransactionType));                 // TAG 9C

            // A negative authorised amount falls back to the transaction amount. If that is also
            // negative, the amount is 0. This keeps the formatted amount to digits only.
            int amount = _tagsObj.GetIntValue(TagsObject.Element.AmountAuthorised);
            if (amount < 0)
                amount = _tagsObj.GetIntValue(TagsObject.Element.AmountTransaction);
            if (amount < 0)
                amount = 0;

            // The amount is formatted as twelve digits and packed through the int overload, so it
            // skips the padding step of the element overload. For example, 1500 becomes
            // "000000001500", which packs as 6 bytes.
            hostRequest.AddRange(PackHexTag((int)TagsObject.Element.AmountAuthorised, string.Format("{0:000000000000}", amount), TagsObject.Element.AmountAuthorised.TagLabel()));       // TAG 9F02
            hostRequest.AddRange(PackHexTag(TagsObject.Element.AmountOther));                        // TAG 9F03
            hostRequest.AddRange(PackHexTag(TagsObject.Element.IssuerApplicationData));              // TAG 9F10
            hostRequest.AddRange(PackHexTag(TagsObject.Element.CountryCode));                        // TAG 9F1A
            hostRequest.AddRange(PackHexTag(TagsObject.Element.TransactionTime));                    // TAG 9F21
            hostRequest.AddRange(PackHexTag(TagsObject.Element.ApplicationCryptogram));              // TAG 9F26
            hostRequest.AddRange(PackHexTag(TagsObject.Element.CryptogramInformationData));          // TAG 9F27
            hostRequest.AddRange(PackHexTag(TagsObject.Element.TerminalCapabilities));               // TAG 9F33
            hostRequest.AddRange(PackHexTag(TagsObject.Element.CvmResults));                         // TAG 9F34
            hostRequest.AddRange(PackHexTag(TagsObject.Element.ApplicationTransactionCounter));      // TAG 9F36
            hostRequest.AddRange(PackHexTag(TagsObject.Element.UnpredictableNumber));                // TAG 9F37
            hostRequest.AddRange(PackHexTag(TagsObject.Element.TerminalTransactionQualifiers));      // TAG 9F66
            hostRequest.AddRange(PackHexTag(TagsObject.Element.FormFactorIndicator));                // TAG 9F6E
            hostRequest.AddRange(PackHexTag(TagsObject.Element.CustomerExclusiveData));              // TAG 9F7C

            // *** ENCRYPTED PIN BLOCK ***
            string pinBlock = _tagsObj.GetStringValue(TagsObject.Element.PinblockCiphertext);
            if (!string.IsNullOrEmpty(pinBlock))
            {
                // Tag C0 carries the encrypted PIN block and is present only when a PIN block
                // exists. The KSN tag is added only alongside a PIN block.
                hostRequest.AddRange(PackHexTag(0xC0, _tagsObj.GetStringValue(TagsObject.Element.PinblockCiphertext), "PIN Block"));
                if (!string.IsNullOrEmpty(_tagsObj.GetStringValue(TagsObject.Element.PinblockDukptKsn)))
                {
                    // The tag ID 0xDF8320 is above 65535, so it is written as three bytes: DF, 83,
                    // 20.
                    hostRequest.AddRange(PackHexTag(0xDF8320, _tagsObj.GetStringValue(TagsObject.Element.PinblockDukptKsn), "DUKPT KSN"));
                }
            }

            // *** SET THE MESSAGE LENGTH ***
            hostRequest[2] = (byte)((hostRequest.Count - 4) / 256);
            // The length counts every byte after the 4-byte header. For example, 304 bytes in
            // total gives 300, stored as 1 and 44, because 1 × 256 + 44 = 300.
            hostRequest[3] = (byte)((hostRequest.Count - 4) % 256);
            
            return hostRequest.ToArray();
        }

        // ***************************************************************************************
        private byte[] PackAsciiTag(TagsObject.Element tag)
        {
            // *** CHECK FOR VALUE TO SEND ***
            string tagValue = _tagsObj.GetStringValue(tag);
            // A missing or empty value adds nothing, not even the tag ID.
            if (string.IsNullOrEmpty(tagValue))
                return (new byte[0]);

            // *** PACK THIS TAG ***
            List<byte> tagArray = new List<byte>();

            // The enum value is the wire tag. Values below 255 take one byte, and larger values
            // take two bytes, high byte first.
            if ((int)tag < 255)
                tagArray.Add((byte)tag);
            else
            {
                tagArray.Add((byte)((int)tag / 256));
                tagArray.Add((byte)((int)tag % 256));
            }

            tagArray.Add((byte)tagValue.Length);
            // The length byte counts characters, which equals the number of bytes under ASCII
            // encoding. A value over 255 characters would not fit in it.
            tagArray.AddRange(System.Text.Encoding.GetEncoding("ASCII").GetBytes(tagValue));
            TriggerEventLog(EventLogArgs.Level.Debug, tag.TagLabel() + tagValue);

            return tagArray.ToArray();
        }

        // ***************************************************************************************
        private byte[] PackHexTag(TagsObject.Element tag)
        {
            // *** CHECK FOR VALUE TO SEND ***
            string tagValue = _tagsObj.GetStringValue(tag);
            if (string.IsNullOrEmpty(tagValue))
                return (new byte[0]);

            // Values are normalised before hex conversion. A currency or country code of "36"
            // becomes "0036". A track 2 of ";1234=5678?" becomes "1234D5678". An amount of "1500"
            // becomes "000000001500".
            if ((tag == TagsObject.Element.TransactionCurrencyCode) || (tag == TagsObject.Element.CountryCode))
                tagValue = tagValue.PadLeft(4, '0');
            else if (tag == TagsObject.Element.Track2)
                tagValue = tagValue.Replace(";", "").Replace("?", "").Replace("=", "D");
            else if (tag == TagsObject.Element.AmountAuthorised || tag == TagsObject.Element.AmountOther)
                tagValue = tagValue.PadLeft(12, '0');

            // Odd-length hex strings are padded with a trailing F so they convert into whole
            // bytes. For example, "1234D5678" becomes "1234D5678F", which is 5 bytes.
            if ((tagValue.Length % 2) == 1)
                tagValue += "F";

            // *** PACK THIS TAG ***
            List<byte> tagArray = new List<byte>();

            // *** PACK THE TAG ***
            if ((int)tag < 255)
                tagArray.Add((byte)tag);
            else
            {
                tagArray.Add((byte)(((int)tag) / 256));
                tagArray.Add((byte)(((int)tag) % 256));
            }

            // *** PACK THE LENGTH ***
            int size = tagValue.Length / 2;
            // The length is the byte count, which is half the hex digit count, stored in a single
            // byte.
            tagArray.Add((byte)size);

            // The hex text is converted into raw bytes. Track 1, track 2 and the PAN are masked in
            // the debug log below, while every other tag is logged in full.
            tagArray.AddRange(HexConverter.StringToHexArray(tagValue));

            // *** EVENTLOG TAGS FOR TROUBLESHOOTING ***
            if (tag == TagsObject.Element.Track1)
                TriggerEventLog(EventLogArgs.Level.Debug, tag.TagLabel() + PciDss.MaskTrack1(tagValue));
            else if (tag == TagsObject.Element.Track2)
                TriggerEventLog(EventLogArgs.Level.Debug, tag.TagLabel() + PciDss.MaskTrack2(tagValue));
            else if (tag == TagsObject.Element.Pan)
                TriggerEventLog(EventLogArgs.Level.Debug, tag.TagLabel() + PciDss.MaskPan(tagValue));
            else
            TriggerEventLog(EventLogArgs.Level.Debug, tag.TagLabel() + tagValue);

            // *** SUCCESS ***
            return tagArray.ToArray();
        }

        // ***************************************************************************************
        private byte[] PackHexTag(int tag, string tagValue, string tagDescription)
        {
            // *** CHECK FOR VALUE TO SEND ***
            if (string.IsNullOrEmpty(tagValue))
                return (new byte[0]);

            // The int overload trusts its caller. It does no padding and no odd-length fill, so
            // tagValue must already be an even-length hex string.
            List<byte> tagArray = new List<byte>();

            // *** PACK THE TAG ***
            if (tag < 255)
                tagArray.Add((byte)tag);
            else if (tag < 65536)
            {
                // Tags from 255 to 65535 are written high byte first. For example, 0x9F02 becomes
                // 9F, 02.
                tagArray.Add((byte)(tag / 256));
                tagArray.Add((byte)(tag % 256));
            }
            else
            {
                // Three-byte tags rely on the byte cast dropping the higher bits. For 0xDF8320,
                // tag / 256 is 0xDF83, which becomes byte 0x83.
                tagArray.Add((byte)(tag / 65536));
                tagArray.Add((byte)(tag / 256));
                tagArray.Add((byte)(tag % 256));
            }

            // *** PACK THE LENGTH ***
            int size = tagValue.Length / 2;
            // The length is half the hex digit count, as in the other overload.
            tagArray.Add((byte)size);

            tagArray.AddRange(HexConverter.StringToHexArray(tagValue));
            // The log line shows the tag ID in hex together with the given description and value.
            TriggerEventLog(EventLogArgs.Level.Debug, string.Format("tag{0:X} {1}: {2}", tag, tagDescription, tagValue));

            return tagArray.ToArray();
        }

        // ***************************************************************************************
        private bool Unpack(byte[] hostResponse, out string messageTypeId)
        {
            // *** CHECK FOR MINIMUM DATA ***
            if ((hostResponse == null) || (hostResponse.Length < 4))
                throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.ErrorHostResponse));

            // *** READ TID ***
            messageTypeId = HexConverter.HexArrayToString(hostResponse, 0, 2);
            // The first two bytes are shown as hex digits. For example, bytes 02 10 give message
            // type ID "0210".
            TriggerEventLog(EventLogArgs.Level.Debug, "Message Type ID: " + messageTypeId);

            // *** COMPARE LENGTH ***
            int responseLength = (hostResponse[2] * 256) + hostResponse[3];
            // The declared length must fit inside the received buffer. For example, header bytes
            // 00 20 declare 32 bytes, so the buffer needs at least 36.
            if ((responseLength + 4) > hostResponse.Length)
                throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.ErrorHostResponse));

            // *** PARSE TAG LIST ***
            ParseTagList(hostResponse, 4, hostResponse.Length);

            return true;
        }

        // ***************************************************************************************
        private int ParseTagList(byte[] tlvData, int startIndex, int dataLength)
        {
            // *** LIST FOR NESTED TEMPLATES ***
            Dictionary<int, byte[]> tagList = new Dictionary<int, byte[]>();

            // Parsing runs from the start index to the end of the array, one tag after another.
            int i = startIndex;
            while (i < tlvData.Length)
            {
                int tagId = 0;
                // Tag ID rules: C1 and E5 take one byte. 9F BB starts a three-byte ID. A first
                // byte whose low five bits are all set starts a two-byte ID, so 9F 02 gives
                // 0x9F02. Any other byte is a one-byte ID.
                if ((tlvData[i] == 0xc1) || (tlvData[i] == 0xe5))
                    tagId = tlvData[i++];
                else if ((tlvData[i] == 0x9f) && (tlvData[i + 1] == 0xbb))
                    tagId = tlvData[i++] * 65536 + tlvData[i++] * 256 + tlvData[i++];
                else if ((tlvData[i] & 0x1fU) == 0x1fU)
                    tagId = tlvData[i++] * 256 + tlvData[i++];
                else
                    tagId = tlvData[i++];

                // Lengths are a single byte, so each value is 0 to 255 bytes.
                int tagLength = tlvData[i++];

                byte[] tagValue = new byte[tagLength];
                // If the declared length runs past the end of the data, Array.Copy throws. The
                // public operations then rewrap that exception.
                Array.Copy(tlvData, i, tagValue, 0, tagLength);
                i += tagLength;

                // Dictionary.Add throws on a repeated tag ID, so a reply that contains the same
                // tag twice fails as a whole.
                tagList.Add(tagId, tagValue);
            }

            // *** LOOK FOR SIMULATED HOST CONNECT ERRORS ***
            if (tagList.ContainsKey(0xc1) && (tagList[0xc1].Length > 0))
            {
                byte[] hostTransactionResultTag = tagList[0xc1];
                string hostTransactionResultValue = HexConverter.HexArrayToString(hostTransactionResultTag);

                // A C1 tag whose value is 01 is handled as if the host had timed out. It sets the
                // timeout status and error code and schedules a TimeOut reversal, which is the
                // path Transaction checks after parsing.
                if (hostTransactionResultValue == "01")
                {
                    TriggerEventLog(EventLogArgs.Level.Debug, "tagC1: 01 - Simulated Host Connection Timeout", true);

                    // *** SIMULATE THIS ERROR TO THE TXN ENGINE ***
                    _tagsObj.SetIntValue(TagsObject.Element.RemoteErrorCode, (int)CTransTxnErrorCode.HostTimeout);
                    _tagsObj.SetIntValue(TagsObject.Element.StatusCode, (int)CTransTxnStatus.Timeout);
                    _reversalType = PTxCore.ReversalType.TimeOut;

                    // Returning here means none of the other reply tags are copied into the
                    // TagsObject.
                    return (i);
                }
            }

            // *** EXTRAPOLATE TAGS AND POPULATE TAGSOBJECT ***
            foreach (KeyValuePair<int, byte[]> kvp in tagList)
            {
                string tagValue;
                switch (kvp.Key)
                {
                    // *** TEMPLATES ***
                    case 0xe5:
                        tagValue = HexConverter.HexArrayToString(kvp.Value);
                        TriggerEventLog(EventLogArgs.Level.Debug, string.Format("tag{0:X}: {1}", kvp.Key, tagValue));

                        // Template E5 holds nested TLV data that is parsed recursively into the
                        // same TagsObject. A C1 tag inside it can therefore trigger the simulated
                        // timeout too.
                        i = ParseTagList(kvp.Value, 0, kvp.Value.Length);
                        break;

                    // *** TAG 89 HOST AUTHORISATION CODE ***
                    case 0x89:
                        // The authorisation code arrives as ASCII text and is stored unchanged.
                        tagValue = System.Text.Encoding.ASCII.GetString(kvp.Value);
                        _tagsObj.SetStringValue((TagsObject.Element)kvp.Key, tagValue);
                        TriggerEventLog(EventLogArgs.Level.Debug, ((TagsObject.Element)kvp.Key).TagLabel() + tagValue);
                        break;

                    // *** TAG 8A HOST RESPONSE CODE ***
                    case 0x8a:
                        tagValue = System.Text.Encoding.ASCII.GetString(kvp.Value);
                        // A two-character 8A value is stored as the response code. Any other
                        // length goes to HostResponseAscii, which ParseResponse reads as the
                        // longer host code.
                        if (tagValue.Length == 2)
                        {
                            _tagsObj.SetStringValue((TagsObject.Element)kvp.Key, tagValue);
                            TriggerEventLog(EventLogArgs.Level.Debug, ((TagsObject.Element)kvp.Key).TagLabel() + tagValue);
                        }
                        else
                        {
                            _tagsObj.SetStringValue(TagsObject.Element.HostResponseAscii, tagValue);
                            TriggerEventLog(EventLogArgs.Level.Debug, TagsObject.Element.HostResponseAscii.TagLabel() + tagValue);
                        }

                        break;

                    case 0x9fbb5b:
                        // This three-byte tag is only logged as ASCII text and is not stored.
                        tagValue = System.Text.Encoding.ASCII.GetString(kvp.Value);
                        TriggerEventLog(EventLogArgs.Level.Debug, string.Format("tag{0:X}: {1}", kvp.Key, tagValue));
                        break;

                    // *** NORMAL TAG ***
                    default:
                        // Tags that match a TagsObject element are stored as hex strings. Unknown
                        // tags are only logged, so a reply can carry extra data without failing.
                        if (Enum.IsDefined(typeof(TagsObject.Element), kvp.Key))
                        {
                            tagValue = HexConverter.HexArrayToString(kvp.Value);
                            _tagsObj.SetStringValue((TagsObject.Element)kvp.Key, tagValue);
                            TriggerEventLog(EventLogArgs.Level.Debug, ((TagsObject.Element)kvp.Key).TagLabel() + tagValue);
                        }
                        else
                        {
                            tagValue = HexConverter.HexArrayToString(kvp.Value);
                            TriggerEventLog(EventLogArgs.Level.Debug, string.Format("tag{0:X}: {1}", kvp.Key, tagValue));
                        }

                        break;
                }
            }

            // Returns the position after parsing. After an E5 template this is the index returned
            // by the nested call.
            return i;
        }

        // ***************************************************************************************
        // *** ADD AND REMOVE COMMS PROTOCOL OVERHEAD ***  NA, isTcpHost
        // ***************************************************************************************
        private byte[] AddProtocol(byte[] hostRequest)
        {
            // No framing is added on the way out, so the traced request and the sent bytes are
            // identical.
            return hostRequest;
        }

        // ***************************************************************************************
        private byte[] RemoveProtocol(byte[] hostResponse)
        {
            // No framing is removed on the way in, so the received bytes are returned unchanged.
            return hostResponse;
        }

        // ***************************************************************************************
        // *** HOST COMMS INTERFACE ***
        // ***************************************************************************************
        private bool HostTransmit(byte[] hostRequest)
        {
            // Sending null is an error of its own, reported as a comms error and not as a timeout.
            if (hostRequest == null)
                throw SetError(PTxCore.TxnStatus.HostCommsError, new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.ErrorSendNullMessage)));

            // *** CONNECT TO HOST ***
            try
            {
#pragma warning disable 162     // unreachable code (for testing only)
                // When connection-error testing is on, the catch below runs on every send.
                if (PTxCoreProperties.HostConnectionErrorTesting)
                    throw new Exception("HostConnectionErrorTesting");
#pragma warning restore 162

                // A connect that returns false exits without setting any tags. Only a thrown
                // exception is recorded as a failed connection.
                if (_hostConnection.Connect(_configObj.Host.HostIPAddress, _configObj.Host.HostIPPort, _configObj.Host.HostSSLServer) == false)
                    return false;
            }
            catch (Exception exObj)
            {
                // A connection exception becomes ConnectFailed with StatusCode Timeout, but
                // _reversalType is left unchanged because no request reached the host.
                TriggerEventLog(EventLogArgs.Level.Info, "ULTLVHostSim Connect Error: " + exObj.Message, true);

                // *** SIMULATE THIS ERROR TO THE TXN ENGINE ***
                _tagsObj.SetIntValue(TagsObject.Element.RemoteErrorCode, (int)CTransTxnErrorCode.ConnectFailed);
                _tagsObj.SetIntValue(TagsObject.Element.StatusCode, (int)CTransTxnStatus.Timeout);

                return false;
            }

            // *** EVENTLOG TCP CONNECTION ***
            TriggerEventLog(EventLogArgs.Level.Debug, _hostConnection.ToString());

            // *** LOG HOST MESSAGE WITHOUT SSL PROTOCOL ***
            if (PTxCoreProperties.HostTraceWithProtocol == false)
            {
                // HostTraceWithProtocol decides whether the request is traced before or after
                // AddProtocol. Since AddProtocol adds nothing, both give the same bytes.
                TriggerHostTraceEvent(TraceEventArgs.Mode.Send, GetHostTraceTitleSend());
                TriggerHostTraceEvent(TraceEventArgs.Mode.Send, hostRequest, hostRequest.Length);
            }

            // *** SEND HOST MESSAGE WITH SSL PROTOCOL ***
            byte[] hostSend = AddProtocol(hostRequest);

            // *** LOG HOST MESSAGE WITH SSL PROTOCOL ***
            if (PTxCoreProperties.HostTraceWithProtocol)
            {
                TriggerHostTraceEvent(TraceEventArgs.Mode.Send, GetHostTraceTitleSend());
                TriggerHostTraceEvent(TraceEventArgs.Mode.Send, hostSend, hostSend.Length);
            }

            // The unframed request is kept in _savedHostRequest before the send is attempted.
            _savedHostRequest = hostRequest;

            try
            {
                // A failed send is also recorded as a timeout with a TransmitFailed error code. As
                // with connection errors, no reversal is scheduled here.
                return _hostConnection.Transmit(hostSend);
            }
            catch (Exception exObj)
            {
                TriggerEventLog(EventLogArgs.Level.Info, "ULTLVHostSim Transmit Error: " + exObj.Message, true);

                // *** SIMULATE THIS ERROR TO THE TXN ENGINE ***
                _tagsObj.SetIntValue(TagsObject.Element.RemoteErrorCode, (int)CTransTxnErrorCode.TransmitFailed);
                _tagsObj.SetIntValue(TagsObject.Element.StatusCode, (int)CTransTxnStatus.Timeout);

                return false;
            }
        }

        // ***************************************************************************************
        private byte[] HostReceive()
        {
            // *** RECEIVE HOST MESSAGE ***
            _savedHostResponse = null;
            // _savedHostResponse is cleared first, so an error path that returns early cannot
            // leave an earlier reply behind.
            byte[] response;

            try
            {
                // A receive exception is treated as a host timeout. It sets _reversalType to
                // TimeOut, so Transaction follows up with a reversal.
                response = _hostConnection.Receive();
            }
            catch (Exception exObj)
            {
                TriggerHostTraceEvent(TraceEventArgs.Mode.Receive, "Host Receive Error: " + exObj.Message);
                
                // *** SIMULATE THIS ERROR TO THE TXN ENGINE ***
                _tagsObj.SetIntValue(TagsObject.Element.RemoteErrorCode, (int)CTransTxnErrorCode.HostTimeout);
                _tagsObj.SetIntValue(TagsObject.Element.StatusCode, (int)CTransTxnStatus.Timeout);
                _reversalType = PTxCore.ReversalType.TimeOut;

                return null;
            }

            // Timeout testing throws away a real reply after it has arrived. It skips Admin
            // traffic and any exchange where _reversalType is already TimeOut, so the reversal
            // sent afterwards still gets its reply.
            if (PTxCoreProperties.HostTimeoutTesting && (_reversalType != PTxCore.ReversalType.TimeOut) && (_transactionClass != PTxCore.TxnClass.Admin))
            {
                TriggerHostTraceEvent(TraceEventArgs.Mode.Receive, GetHostTraceTitleReceive("Host Timeout Testing"));

                // *** SIMULATE THIS ERROR TO THE TXN ENGINE ***
                _tagsObj.SetIntValue(TagsObject.Element.RemoteErrorCode, (int)CTransTxnErrorCode.HostTimeout);
                _tagsObj.SetIntValue(TagsObject.Element.StatusCode, (int)CTransTxnStatus.Timeout);
                _reversalType = PTxCore.ReversalType.TimeOut;

                return null;
            }

            // A reply of three bytes or fewer cannot hold the 4-byte header, so it is handled like
            // a timeout and triggers a reversal.
            if ((response == null) || (response.Length <= 3))
            {
                TriggerHostTraceEvent(TraceEventArgs.Mode.Receive, GetHostTraceTitleReceive("Host Receive Error"));

                // *** SIMULATE THIS ERROR TO THE TXN ENGINE ***
                _tagsObj.SetIntValue(TagsObject.Element.RemoteErrorCode, (int)CTransTxnErrorCode.HostTimeout);
                _tagsObj.SetIntValue(TagsObject.Element.StatusCode, (int)CTransTxnStatus.Timeout);
                _reversalType = PTxCore.ReversalType.TimeOut;

                return null;
            }

            // *** LOG HOST MESSAGE WITH SSL PROTOCOL ***
            if (PTxCoreProperties.HostTraceWithProtocol)
            {
                TriggerHostTraceEvent(TraceEventArgs.Mode.ReceiveRaw, GetHostTraceTitleReceive());
                TriggerHostTraceEvent(TraceEventArgs.Mode.ReceiveRaw, response, response.Length);
            }
 
            // *** REMOVE HOST PROTOCOL ***
            _savedHostResponse = RemoveProtocol(response);

            // *** LOG HOST MESSAGE WITHOUT SSL PROTOCOL ***
            if (PTxCoreProperties.HostTraceWithProtocol == false)
            {
                // The processed reply is traced at this point when protocol tracing is off,
                // matching how HostTransmit traces requests.
                TriggerHostTraceEvent(TraceEventArgs.Mode.ReceiveRaw, GetHostTraceTitleReceive());
                TriggerHostTraceEvent(TraceEventArgs.Mode.ReceiveRaw, _savedHostResponse, _savedHostResponse.Length);
            }

            // After a good reply the connection is closed, and HostTransmit opens a fresh one for
            // the next message.
            if (_savedHostResponse == null)
                throw SetError(PTxCore.TxnStatus.HostNoResponse, new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.ErrorNoResponse)));

            // *** DISCONNECT FROM HOST ***
            _hostConnection.Disconnect();

            // Returns the reply as received, header included, which is the input Unpack expects.
            return _savedHostResponse;
        }

        // ***************************************************************************************
        // *** IHost INTERFACE PROPERTIES AND PUBLIC METHOD EVENTS
        // ***************************************************************************************
        // ***************************************************************************************
        // *** AVAILABLE ON ALL HOSTS
        // ***************************************************************************************
        event EventHandler<HostDriverCallbackEventArgs> IHost.HostDriverCallbackEvent
        {
            // These explicit interface events forward to the HostBase events, so IHost subscribers
            // receive the events that this class raises.
            add { base.HostDriverCallbackEvent += value; }
            remove { base.HostDriverCallbackEvent -= value; }
        }

        // ***************************************************************************************
        event EventHandler<PrinterEventArgs> IHost.PrinterEvent
        {
            add { base.PrinterEvent += value; }
            remove { base.PrinterEvent -= value; }
        }

        // ***************************************************************************************
        event EventHandler<EventLogArgs> IHost.HostEventLog
        {
            add { base.HostEventLog += value; }
            remove { base.HostEventLog -= value; }
        }

        // ***************************************************************************************
        event EventHandler<TraceEventArgs> IHost.HostTraceEvent
        {
            add { base.HostTraceEvent += value; }
            remove { base.HostTraceEvent -= value; }
        }

        // ***************************************************************************************
        // *** AVAILABLE ON ALL HOSTS
        // ***************************************************************************************
        bool IHost.IsOpen
        {
            get
            {
                // IsOpen is read from HostBase and is not recomputed here.
                return base.IsOpen;
            }
        }

        // ***************************************************************************************
        void IHost.PrintReceipt(PrinterBase.PrinterEventType receiptCopy)
        {
            // Receipt and settlement-report printing are handled by HostBase, and their output
            // comes back through the PrinterEvent handlers wired in the constructor.
            base.PrintReceipt(receiptCopy);
        }

        // ***************************************************************************************
        void IHost.PrintSettlementReport()
        {
            base.PrintSettlementReport();
        }
    }
}
