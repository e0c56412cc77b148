/*
 * Stores one transaction's values as strings keyed by Element, with typed helpers for int values.
 * Ints are written and parsed with the invariant culture, so the stored text does not depend on
 * the machine's locale. Reads of a missing element return a sentinel rather than throwing: an
 * empty string from GetStringValue, -1 from GetIntValue.
 */
using System.Collections.Generic;
using System.Globalization;

namespace TELNOVO.PaymentTransactionEngine
{
    // ***************************************************************************************
    // *** ONE TRANSACTION'S VALUES, BY ELEMENT
    // ***************************************************************************************
    public class TagsObject
    {
        // ***************************************************************************************
        // *** EMV ELEMENTS CARRY THEIR EMV TAG NUMBER; THE ENGINE'S OWN LIE ABOVE ANY HOST TAG
        // ***************************************************************************************
        public enum Element
        {
            Track1 = 0x56,
            Track2 = 0x57,
            Pan = 0x5A,
            TransactionCurrencyCode = 0x5F2A,
            ApplicationPanSequenceNumber = 0x5F34,
            ApplicationInterchangeProfile = 0x82,
            DedicatedFileName = 0x84,
            AuthorisationCode = 0x89,
            ResponseCode = 0x8A,
            TerminalVerificationResults = 0x95,
            TransactionDate = 0x9A,
            TransactionStatusInformation = 0x9B,
            EmvTransactionType = 0x9C,
            AmountAuthorised = 0x9F02,
            AmountOther = 0x9F03,
            IssuerApplicationData = 0x9F10,
            CountryCode = 0x9F1A,
            TransactionTime = 0x9F21,
            ApplicationCryptogram = 0x9F26,
            CryptogramInformationData = 0x9F27,
            TerminalCapabilities = 0x9F33,
            CvmResults = 0x9F34,
            ApplicationTransactionCounter = 0x9F36,
            UnpredictableNumber = 0x9F37,
            TerminalTransactionQualifiers = 0x9F66,
            FormFactorIndicator = 0x9F6E,
            CustomerExclusiveData = 0x9F7C,

            /// <summary>
            /// Engine elements start at 0x1000000 and count up by one (TransactionType is
            /// 0x1000001, StatusCode 0x1000002), keeping them clear of EMV tags, which use at most
            /// three bytes; TagLabel relies on that 0xFFFFFF boundary to choose its format.
            /// </summary>
            TransactionClass = 0x1000000,
            TransactionType,
            StatusCode,
            RemoteErrorCode,
            ReversalType,
            CardEntryMode,
            AddProduct,
            AmountTransaction,
            CardholderLanguageId,
            HostRequestAscii,
            HostRequestNumeric,
            HostResponseAscii,
            HostResponseNumeric,
            HostResponseText,
            OperatorResponseText,
            CardholderResponseText,
            MerchantResponseText,
            PinblockCiphertext,
            PinblockDukptKsn
        }

        /// <summary>
        /// One value per element: setting the same element again replaces the earlier value.
        /// </summary>
        private Dictionary<Element, string> _values = new Dictionary<Element, string>();

        // ***************************************************************************************
        public string GetStringValue(Element tag)
        {
            string tagValue;
            if (_values.TryGetValue(tag, out tagValue))
                return tagValue;

            // Callers cannot tell an absent element from one set to an empty string; both yield
            // "".
            return "";
        }

        // ***************************************************************************************
        public int GetIntValue(Element tag)
        {
            string tagValue;
            // -1 marks absence, so HostBase treats a missing CardEntryMode as neither chip,
            // contactless nor keyed, and a missing StatusCode as no host answer.
            if (_values.TryGetValue(tag, out tagValue) == false)
                return -1;

            // A value stored through SetStringValue that is not an integer makes int.Parse throw
            // FormatException here.
            return int.Parse(tagValue, CultureInfo.InvariantCulture);
        }

        // ***************************************************************************************
        public void SetStringValue(Element tag, string tagValue)
        {
            _values[tag] = tagValue;
        }

        // ***************************************************************************************
        public void SetIntValue(Element tag, int tagValue)
        {
            _values[tag] = tagValue.ToString(CultureInfo.InvariantCulture);
        }

        // ***************************************************************************************
        public void RemoveTag(Element tag)
        {
            // Removing an element that is not present does nothing.
            _values.Remove(tag);
        }
    }
}
