// ***************************************************************************************
// *** STAND-IN FOR THE UL TLV PROTOCOL HOST SIMULATOR | a test tool that cannot be had here.
// *** Listens on 127.0.0.1, reads one UL TLV request a connection, answers it from the
// *** amount it carries (cents 00 approves, 99 times out, any other NN declines with 1NN;
// *** 0420 is always answered 000) and closes.
// ***************************************************************************************
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TELNOVO.ULTLVHostSim
{
    public static class Program
    {
        private static int _approvalCode = 0;

        // ***************************************************************************************
        public static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("ULTLVHostSim listening on " + listener.LocalEndpoint);

            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    client.ReceiveTimeout = 5000;
                    try
                    {
                        Answer(client.GetStream());
                    }
                    catch (Exception exObj)
                    {
                        Console.WriteLine("request closed without an answer: " + exObj.Message);
                    }
                }
            }
        }

        // ***************************************************************************************
        private static void Answer(NetworkStream stream)
        {
            // *** 2N MESSAGE TYPE ID, 2B LENGTH, TAGS ***
            byte[] header = new byte[4];
            stream.ReadExactly(header, 0, 4);
            string messageTypeId = Convert.ToHexString(header, 0, 2);

            byte[] body = new byte[(header[2] * 256) + header[3]];
            stream.ReadExactly(body, 0, body.Length);
            if (stream.DataAvailable)
                throw new InvalidOperationException("request longer than its length field");

            // *** DECIDED FROM THE AMOUNT'S CENTS; A REQUEST WITHOUT AN AMOUNT GETS NO ANSWER ***
            Dictionary<string, byte[]> tags = ParseTags(body);
            string amount = tags.ContainsKey("9F02") ? Convert.ToHexString(tags["9F02"]) : "";
            string cents = amount.Substring(amount.Length - 2);
            List<byte> answerTags = new List<byte>();

            if (messageTypeId == "0420")
                AddTag(answerTags, 0x8A, Encoding.ASCII.GetBytes("000"));
            else if (cents == "00")
            {
                AddTag(answerTags, 0x8A, Encoding.ASCII.GetBytes("000"));
                AddTag(answerTags, 0x89, Encoding.ASCII.GetBytes((++_approvalCode % 1000000).ToString("D6")));
            }
            else if (cents == "99")
                AddTag(answerTags, 0xC1, new byte[] { 0x01 });            // simulated host connection time-out
            else
                AddTag(answerTags, 0x8A, Encoding.ASCII.GetBytes("1" + cents));

            // *** ANSWER: REQUEST'S MESSAGE TYPE ID + 10, 2B LENGTH, TAGS ***
            string answerTypeId = (int.Parse(messageTypeId) + 10).ToString("D4");
            List<byte> answer = new List<byte>(Convert.FromHexString(answerTypeId));
            answer.Add((byte)(answerTags.Count / 256));
            answer.Add((byte)(answerTags.Count % 256));
            answer.AddRange(answerTags);
            stream.Write(answer.ToArray(), 0, answer.Count);

            Console.WriteLine(messageTypeId + " amount " + amount + " -> " + Convert.ToHexString(answer.ToArray()));
        }

        // ***************************************************************************************
        private static Dictionary<string, byte[]> ParseTags(byte[] body)
        {
            Dictionary<string, byte[]> tags = new Dictionary<string, byte[]>();

            int i = 0;
            while (i < body.Length)
            {
                // *** BER TAG NUMBER: xx, xx1F yy, or more bytes while bit 8 is set ***
                int tagStart = i;
                if ((body[i++] & 0x1F) == 0x1F)
                {
                    while ((body[i++] & 0x80) == 0x80)
                    {
                    }
                }

                string tag = Convert.ToHexString(body, tagStart, i - tagStart);
                int length = body[i++];
                tags[tag] = body.AsSpan(i, length).ToArray();
                i += length;
            }

            return tags;
        }

        // ***************************************************************************************
        private static void AddTag(List<byte> tagList, byte tag, byte[] tagValue)
        {
            tagList.Add(tag);
            tagList.Add((byte)tagValue.Length);
            tagList.AddRange(tagValue);
        }
    }
}
