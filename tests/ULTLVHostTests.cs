/*
 * Runs the UL TLV host driver against TestHost on loopback and checks both sides. NewTags builds a
 * card transaction, and NewHost points a driver at a TestHost port or at a closed one. Each test
 * runs one job, then reads the request hex that TestHost recorded and the status, codes and texts
 * the driver wrote back into the tags. Jobs that open several connections need their answers
 * queued in connection order. Tests that only print, open, close or throw before sending use
 * ClosedPort, so no host can answer.
 */
using System;
using System.Collections.Generic;
using TELNOVO.PaymentTransactionEngine.PINPadDrivers;
using Xunit;
using static TELNOVO.PaymentTransactionEngine.TagsObject.Element;

// *** PTxCoreProperties ARE STATIC: NO TEST RUNS BESIDE ANOTHER ***
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TELNOVO.PaymentTransactionEngine.HostDrivers.ULTLV.Tests
{
    public class ULTLVHostTests
    {
        private const string TestPan = "4761739001010119";
        /// <summary>
        /// Answer type 0210 carries 8A 000 and 89 123456. The two TLVs are 5 and 8 bytes long, so
        /// the length field is 000D. The sale tests expect response code 00 and authorisation code
        /// 123456 from it.
        /// </summary>
        private static readonly string Approved = TestHost.Answer("0210", TestHost.Tlv("8A", "000") + TestHost.Tlv("89", "123456"));
        /// <summary>
        /// Answer type 0430 carries only 8A 000; it is the answer the reversal requests are given.
        /// </summary>
        private static readonly string ReversalAnswered = TestHost.Answer("0430", TestHost.Tlv("8A", "000"));

        // ***************************************************************************************
        private static TagsObject NewTags(PTxCore.TxnType txnType, int cardEntryMode = 2)
        {
            TagsObject tagsObj = new TagsObject();
            tagsObj.SetIntValue(TransactionClass, (int)PTxCore.TxnClass.Online);
            tagsObj.SetIntValue(TransactionType, (int)txnType);
            // The amount 1234 is in minor units: the request carries it as 000000001234 under
            // 9F02, and the receipt shows 12.34.
            tagsObj.SetIntValue(AmountTransaction, 1234);
            tagsObj.SetIntValue(CardEntryMode, cardEntryMode);
            tagsObj.SetStringValue(Pan, TestPan);
            tagsObj.SetStringValue(Track2, ";" + TestPan + "=30122011758928889?");
            // The dedicated file name is set even for swiped entry, unlike the example, which sets
            // it only for mode 5.
            tagsObj.SetStringValue(DedicatedFileName, "A0000000031010");

            return tagsObj;
        }

        // ***************************************************************************************
        private static IHost NewHost(int port, TagsObject tagsObj)
        {
            PTxCoreConfig configObj = new PTxCoreConfig();
            configObj.Host.HostIPAddress = "127.0.0.1";
            // No HostTimeout is set here, so the config's own value applies.
            configObj.Host.HostIPPort = port;

            return new ULTLVHost(configObj, tagsObj, new PINPadStub());
        }

        // ***************************************************************************************
        // *** THE JOBS
        // ***************************************************************************************
        [Fact]
        public void SaleApprovedSendsA0200AndStoresTheApproval()
        {
            using (TestHost testHost = new TestHost(Approved))
            {
                TagsObject tagsObj = NewTags(PTxCore.TxnType.Sale);
                Assert.True(NewHost(testHost.Port, tagsObj).Transaction());

                string request = testHost.Requests[0];
                Assert.StartsWith("0200", request);
                // The header is two bytes of type and two of length, so the length field must
                // equal the request's byte count less four.
                Assert.Equal((request.Length / 2) - 4, Convert.ToInt32(request.Substring(4, 4), 16));
                // Tag 9F02 with length 6 holds the amount 1234 as twelve digits.
                Assert.Contains("9F0206000000001234", request);
                // Tag 5A with length 8 holds the sixteen-digit PAN, two digits a byte.
                Assert.Contains("5A08" + TestPan, request);
                Assert.Equal((int)CTransTxnStatus.HostApproved, tagsObj.GetIntValue(StatusCode));
                // The host's three-character 000 comes back as the two-character response code 00.
                Assert.Equal("00", tagsObj.GetStringValue(ResponseCode));
                Assert.Equal("123456", tagsObj.GetStringValue(AuthorisationCode));
            }
        }

        // ***************************************************************************************
        [Theory]
        [InlineData(PTxCore.TxnType.Refund, 0, "0420", "0430")]
        [InlineData(PTxCore.TxnType.Authorization, 0, "0420", "0430")]
        [InlineData(PTxCore.TxnType.BalanceEnquiry, 0, "0100", "0110")]
        [InlineData(PTxCore.TxnType.VoucherSale, 0, "0600", "0610")]
        [InlineData(PTxCore.TxnType.Sale, 4, "0600", "0610")]
        public void EachTypeGoesOutAsItsMessageTypeAndItsAnswerApproves(PTxCore.TxnType txnType, int addProduct, string requestTypeId, string answerTypeId)
        {
            // In each row the answer type is the request type plus ten. An 8A of 000 alone
            // approves, with no authorisation code.
            using (TestHost testHost = new TestHost(TestHost.Answer(answerTypeId, TestHost.Tlv("8A", "000"))))
            {
                TagsObject tagsObj = NewTags(txnType);
                // AddProduct 4 sends a Sale as a 0600, the same message as VoucherSale; 0 leaves
                // each type on its own message.
                tagsObj.SetIntValue(AddProduct, addProduct);
                Assert.True(NewHost(testHost.Port, tagsObj).Transaction());

                Assert.StartsWith(requestTypeId, testHost.Requests[0]);
                Assert.Equal((int)CTransTxnStatus.HostApproved, tagsObj.GetIntValue(StatusCode));
            }
        }

        // ***************************************************************************************
        [Fact]
        public void SimulatedHostTimeOutIsReversedOnANewConnectionAndTheNextSaleIsNoReversal()
        {
            // Three answers serve three connections in order. The sale gets a 0210 carrying tag C1
            // 01, the reversal that follows gets ReversalAnswered, and the later second sale gets
            // Approved.
            using (TestHost testHost = new TestHost(TestHost.Answer("0210", "C10101"), ReversalAnswered, Approved))
            {
                TagsObject tagsObj = NewTags(PTxCore.TxnType.Sale);
                IHost hostObj = NewHost(testHost.Port, tagsObj);
                // Transaction returns true even though the sale ends reversed rather than
                // approved.
                Assert.True(hostObj.Transaction());

                // There are exactly two connections: the sale and its reversal, each answered and
                // then closed by TestHost.
                Assert.Equal(2, testHost.Requests.Count);
                Assert.StartsWith("0420", testHost.Requests[1]);
                Assert.Equal((int)CTransTxnStatus.Reversed, tagsObj.GetIntValue(StatusCode));
                string reversalText = Message.GetReceiptText(Message.ReceiptMessageID.STransactionReversal, PTxCore.Language.English);
                // Both response texts carry the English reversal receipt text.
                Assert.Equal(reversalText, tagsObj.GetStringValue(HostResponseText));
                Assert.Equal(reversalText, tagsObj.GetStringValue(CardholderResponseText));

                // The reversal has already been answered, so the next Transaction opens with a
                // plain 0200, not a repeated 0420.
                Assert.True(hostObj.Transaction());
                Assert.StartsWith("0200", testHost.Requests[2]);
            }
        }

        // ***************************************************************************************
        [Fact]
        public void ReversalSendsA0420AndItsAnswerCompletesIt()
        {
            using (TestHost testHost = new TestHost(ReversalAnswered))
            {
                TagsObject tagsObj = NewTags(PTxCore.TxnType.Sale);
                // Reversal needs a type other than None; TimeOut is the one the example uses as
                // well.
                Assert.True(NewHost(testHost.Port, tagsObj).Reversal(PTxCore.ReversalType.TimeOut));

                Assert.StartsWith("0420", testHost.Requests[0]);
                Assert.Equal((int)CTransTxnStatus.Reversed, tagsObj.GetIntValue(StatusCode));
            }
        }

        // ***************************************************************************************
        [Fact]
        public void SettlementSendsA0500WithoutAnAmountTagAndItsAnswerApproves()
        {
            using (TestHost testHost = new TestHost(TestHost.Answer("0510", TestHost.Tlv("8A", "000"))))
            {
                // These are fresh tags with nothing from NewTags set, and the settlement request
                // still goes out.
                TagsObject tagsObj = new TagsObject();
                IHost hostObj = NewHost(testHost.Port, tagsObj);

                // An empty record list throws with the no-transactions operator text, and the
                // single queued answer is left for the one-record call below.
                PTxCoreException exObj = Assert.Throws<PTxCoreException>(() => hostObj.Settlement(new List<TxnRecord>()));
                Assert.Equal(Message.GetOperatorText(Message.OperatorMessageID.ErrorSettleNoTransactions), exObj.Message);

                Assert.True(hostObj.Settlement(new List<TxnRecord>() { new TxnRecord() }));
                Assert.StartsWith("0500", testHost.Requests[0]);
                // The 0500 still carries 9F02 with length 6 and an amount of twelve zero digits.
                Assert.Contains("9F0206000000000000", testHost.Requests[0]);
                Assert.Equal((int)CTransTxnStatus.HostApproved, tagsObj.GetIntValue(StatusCode));
            }
        }

        // ***************************************************************************************
        [Fact]
        public void ReceiptAndSettlementReportArePrintedThroughIHost()
        {
            TagsObject tagsObj = NewTags(PTxCore.TxnType.Sale);
            tagsObj.SetIntValue(StatusCode, (int)CTransTxnStatus.HostApproved);
            tagsObj.SetStringValue(AuthorisationCode, "123456");
            // The port is closed: printing reads only the tags already set and needs no host.
            IHost hostObj = NewHost(TestHost.ClosedPort(), tagsObj);
            List<string> printed = new List<string>();
            // The indexes below rely on each print call raising PrinterEvent once, so printed[0]
            // is the receipt and printed[1] the report.
            hostObj.PrinterEvent += (sender, e) => printed.Add(e.Text);

            hostObj.PrintReceipt(PrinterBase.PrinterEventType.CustomerCopy);
            Assert.Contains("12.34", printed[0]);
            Assert.Contains("123456", printed[0]);
            // The receipt masks all but the first six and last four PAN digits.
            Assert.Contains("476173******0119", printed[0]);
            Assert.DoesNotContain(TestPan, printed[0]);

            hostObj.PrintSettlementReport();
            Assert.StartsWith(Message.GetReceiptText(Message.ReceiptMessageID.SSettlement, PTxCore.Language.English), printed[1]);
        }

        // ***************************************************************************************
        [Fact]
        public void OpenAndCloseSetIsOpenAndFlushTheTrace()
        {
            IHost hostObj = NewHost(TestHost.ClosedPort(), NewTags(PTxCore.TxnType.Sale));
            List<TraceEventArgs.Mode> traced = new List<TraceEventArgs.Mode>();
            hostObj.HostTraceEvent += (sender, e) => traced.Add(e.TraceMode);

            hostObj.Open();
            Assert.True(hostObj.IsOpen);
            hostObj.Close();
            Assert.False(hostObj.IsOpen);
            // Open and Close together raise exactly two trace events, both FlushBuffer, and IsOpen
            // follows each call.
            Assert.Equal(new TraceEventArgs.Mode[] { TraceEventArgs.Mode.FlushBuffer, TraceEventArgs.Mode.FlushBuffer }, traced);
        }

        // ***************************************************************************************
        // *** THE RULES THE JOBS REST ON
        // ***************************************************************************************
        [Theory]
        [InlineData("106", 5, CTransTxnStatus.HostDeclined, "05", "PIN Try Limit Exceeded")]
        [InlineData("107", 5, CTransTxnStatus.HostDeclined, "05", "Call Issuer")]
        [InlineData("106", 2, CTransTxnStatus.HostDeclined, "05", "")]
        [InlineData("00", 2, CTransTxnStatus.HostApproved, "00", "")]
        [InlineData("51", 2, CTransTxnStatus.HostDeclined, "51", "")]
        public void HostResponseCodeDecidesTheStatus(string hostResponseCode, int cardEntryMode, CTransTxnStatus txnStatus, string responseCode, string hostResponseText)
        {
            // In the rows, 106 and 107 on chip give response code 05, each with its own host text.
            // 106 swiped gives 05 with no text, so the text depends on the entry mode. 00
            // approves, and 51 declines and stays 51.
            using (TestHost testHost = new TestHost(TestHost.Answer("0210", TestHost.Tlv("8A", hostResponseCode))))
            {
                TagsObject tagsObj = NewTags(PTxCore.TxnType.Sale, cardEntryMode);
                Assert.True(NewHost(testHost.Port, tagsObj).Transaction());

                Assert.Equal((int)txnStatus, tagsObj.GetIntValue(StatusCode));
                Assert.Equal(responseCode, tagsObj.GetStringValue(ResponseCode));
                Assert.Equal(hostResponseText, tagsObj.GetStringValue(HostResponseText));
            }
        }

        // ***************************************************************************************
        [Fact]
        public void NothingListeningLeavesTheTransactionToTheEngine()
        {
            TagsObject tagsObj = NewTags(PTxCore.TxnType.Sale);
            // With nothing listening the connect fails. Transaction then returns false rather than
            // throwing, and the tags record Timeout status with ConnectFailed as the reason.
            Assert.False(NewHost(TestHost.ClosedPort(), tagsObj).Transaction());

            Assert.Equal((int)CTransTxnStatus.Timeout, tagsObj.GetIntValue(StatusCode));
            Assert.Equal((int)CTransTxnErrorCode.ConnectFailed, tagsObj.GetIntValue(RemoteErrorCode));
        }

        // ***************************************************************************************
        [Fact]
        public void HostTimeoutTestingDiscardsTheAnswerAndReverses()
        {
            using (TestHost testHost = new TestHost(Approved, ReversalAnswered))
            {
                TagsObject tagsObj = NewTags(PTxCore.TxnType.Sale);
                // The switch is static and shared by every driver. The finally resets it so later
                // tests are not affected, even when the assertion throws.
                PTxCoreProperties.HostTimeoutTesting = true;
                try
                {
                    // The approved answer is read but discarded, a 0420 follows on a second
                    // connection, and the authorisation code stays empty.
                    Assert.True(NewHost(testHost.Port, tagsObj).Transaction());
                }
                finally
                {
                    PTxCoreProperties.HostTimeoutTesting = false;
                }

                Assert.StartsWith("0420", testHost.Requests[1]);
                Assert.Equal("", tagsObj.GetStringValue(AuthorisationCode));
                Assert.Equal((int)CTransTxnStatus.Reversed, tagsObj.GetIntValue(StatusCode));
            }
        }

        // ***************************************************************************************
        [Fact]
        public void UnsupportedJobsThrow()
        {
            // With the port closed, these calls must throw PTxCoreException rather than return
            // false the way a failed connect does.
            IHost hostObj = NewHost(TestHost.ClosedPort(), NewTags(PTxCore.TxnType.Sale));

            Assert.Throws<PTxCoreException>(() => hostObj.Adjustment());
            Assert.Throws<PTxCoreException>(() => hostObj.ParameterDownload());
            // Reversal with None is refused, while TimeOut is accepted elsewhere.
            Assert.Throws<PTxCoreException>(() => hostObj.Reversal(PTxCore.ReversalType.None));
        }

        // ***************************************************************************************
        [Theory]
        [InlineData(PTxCore.TxnType.Completion, 2)]     // swiped
        [InlineData(PTxCore.TxnType.Completion, 5)]     // chip
        [InlineData(PTxCore.TxnType.Sale, 1)]           // keyed
        public void TypeTheHostDoesNotAllowIsRejectedBeforeSending(PTxCore.TxnType txnType, int cardEntryMode)
        {
            using (TestHost testHost = new TestHost(Approved))
            {
                // Completion on swipe or chip, and Sale on keyed entry (mode 1), are refused
                // before any connection, so Requests stays empty.
                PTxCoreException exObj = Assert.Throws<PTxCoreException>(() => NewHost(testHost.Port, NewTags(txnType, cardEntryMode)).Transaction());

                Assert.Contains(Message.GetOperatorText(Message.OperatorMessageID.ErrorUnsupportedTxnType), exObj.Message);
                Assert.Empty(testHost.Requests);
            }
        }

        // ***************************************************************************************
        [Fact]
        public void AnswerShorterThanItsLengthFieldThrows()
        {
            // The header's length field asks for 16 bytes, but only the five bytes of one TLV
            // follow. The driver throws with the host-response operator text instead of using the
            // partial answer.
            using (TestHost testHost = new TestHost("021000108A03303030"))
            {
                PTxCoreException exObj = Assert.Throws<PTxCoreException>(() => NewHost(testHost.Port, NewTags(PTxCore.TxnType.Sale)).Transaction());

                Assert.Contains(Message.GetOperatorText(Message.OperatorMessageID.ErrorHostResponse), exObj.Message);
            }
        }

        // ***************************************************************************************
        [Fact]
        public void TagsInsideAnE5TemplateReachTheTags()
        {
            // E505 opens a constructed tag E5 of five bytes holding 9F36 with length 2; the inner
            // value lands in the tags as 0012. The call's result is not checked.
            using (TestHost testHost = new TestHost(TestHost.Answer("0210", TestHost.Tlv("8A", "000") + "E505" + "9F36020012")))
            {
                TagsObject tagsObj = NewTags(PTxCore.TxnType.Sale);
                NewHost(testHost.Port, tagsObj).Transaction();

                Assert.Equal("0012", tagsObj.GetStringValue(ApplicationTransactionCounter));
            }
        }

        // ***************************************************************************************
        [Fact]
        public void EventLogOfARequestNeverShowsTheFullPanOrTrack2()
        {
            using (TestHost testHost = new TestHost(Approved))
            {
                IHost hostObj = NewHost(testHost.Port, NewTags(PTxCore.TxnType.Sale));
                List<string> logged = new List<string>();
                hostObj.HostEventLog += (sender, e) => logged.Add(e.Text);
                hostObj.Transaction();

                // The request log shows the PAN masked to its first six and last four digits.
                Assert.Contains(logged, text => text.Contains("476173******0119"));
                Assert.DoesNotContain(logged, text => text.Contains(TestPan));      // track 2 holds the PAN too
            }
        }
    }
}
