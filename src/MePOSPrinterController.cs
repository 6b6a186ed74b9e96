/*
 * Drives a receipt printer over an AbstractConnectionManager. print asks once for the printer
 * model, has ReceiptComposer turn a receipt into byte chunks, packs them into packets of at most
 * 1024 bytes, sends each packet as its own write and then sends an empty closing message. On USB
 * and WIFI connections each write is wrapped by MessageBuilder in a SwitchDataMessage for the
 * brain unit, with a tag counter shared by every send of the instance; other connection types get
 * the raw bytes. The static PrinterQueue.IS_PRINTING flag is set for the length of a print and
 * read first by isPrinterBusy.
 */
using com.dorbeza.meposconnect.connection;
using com.dorbeza.meposconnect.byteLumpFramework;
using com.dorbeza.meposconnect.linklayer;
using com.dorbeza.meposconnect.message;
using com.dorbeza.meposconnect.messages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace com.dorbeza.meposconnect
{
    public class MePOSPrinterController
    {
        private const char GS = (char)0x1D;

        /// <summary>
        /// Upper bound for the packets built by wrapContent in print; print applies it to every
        /// connection type.
        /// </summary>
        private const int PACKET_SIZE_TCP = 1024;
        /// <summary>
        /// How many status requests isPrinterBusy sends before it reports the printer as busy.
        /// </summary>
        private const int ATTEMPTS_PRINTER_BUSY_MSG = 3;

        /// <summary>
        /// Tag counter shared by every send on this instance; it is reset to 0 before each job, so
        /// the job's first encoded message gets tag 1, and only getNextSequenceNumber advances it.
        /// </summary>
        private byte tagNumber;
        /// <summary>
        /// Holds the bytes of one write; sendToPrinterBuffer swaps in a new stream after each
        /// flush.
        /// </summary>
        private MemoryStream printBuffer = new MemoryStream(5000);

        private AbstractConnectionManager mPort;
        private LinkDecoder16 linkDecoder;

        /// <summary>
        /// Model handed to ReceiptComposer; it stays SEWOO until requestPrinterID reads it, which
        /// happens only on USB and WIFI connections.
        /// </summary>
        private PrinterIDs printerID = PrinterIDs.SEWOO;
        /// <summary>
        /// Set after the first lookup whatever its result, so the model is asked at most once per
        /// instance.
        /// </summary>
        private bool printerIDWasRequested;

        public MePOSPrinterController(AbstractConnectionManager mPort)
        {
            this.mPort = mPort;
            // The link decoder belongs to this controller and is used only by
            // sendAndResponsePrinterCommand.
            this.linkDecoder = new LinkDecoder16();
        }

        /// <summary>
        /// Returns 0 once the job has been sent; a failure while composing or sending clears
        /// IS_PRINTING and rethrows, and in that case the completion callback is not called.
        /// </summary>
        public async System.Threading.Tasks.Task<int> print(MePOSReceipt receipt,
                MePOSPrinterCallback callback)
        {
            // Runs before IS_PRINTING is set, so the composer below already gets the looked-up
            // model.
            await requestPrinterID();

            // Set before sending so the queue timer and isPrinterBusy treat the printer as busy
            // for the whole job, and cleared again if the job fails.
            PrinterQueue.IS_PRINTING = true;
            // Called after the flag is set, so a callback that asks isPrinterBusy is told the
            // printer is busy.
            notifyPrinterStarted(callback);

            try
            {
                List<byte[]> messages = new ReceiptComposer()
                        .withPrinterId(printerID).withMePOSConnectionType(mPort.getType()).compose(receipt);

                // Merges the composer's chunks into fewer, larger writes; see wrapContent for the
                // size rule.
                messages = wrapContent(messages, PACKET_SIZE_TCP);

                resetTagNumber();

                foreach (byte[] b in messages)
                {
                    // Each packet is one buffer flush and so one tagged message on encoded
                    // connections.
                    await sendToPrinterBuffer(b, MessageBuilder.CHANNEL_UART1_PRINTER);
                }

                await sendMessageFinished();
            }
            catch (Exception)
            {
                PrinterQueue.IS_PRINTING = false;
                throw;
            }

            // RunSynchronously executes this body on the calling thread before print returns, so
            // the flag is cleared and the completion callback has run by the time the caller
            // resumes; an exception from the callback is swallowed.
            var t = new System.Threading.Tasks.Task(() =>
            {
                try
                {
                    PrinterQueue.IS_PRINTING = false;
                    notifyPrinterCompleted(callback);
                }
                catch (Exception)
                {
                }
            });
            t.RunSynchronously();

            return 0;
        }

        /// <summary>
        /// Sends a string as UTF-8 bytes on the printer channel and returns 2 without sending when
        /// isPrinterBusy reports busy, 0 otherwise; unlike print it neither sets IS_PRINTING nor
        /// looks up the model.
        /// </summary>
        public async System.Threading.Tasks.Task<int> printRaw(string rawData)
        {
            if (await isPrinterBusy())
            {
                return 2;
            }

            resetTagNumber();
            await sendToPrinterBuffer(System.Text.Encoding.UTF8.GetBytes(rawData),
                    MessageBuilder.CHANNEL_UART1_PRINTER);
            await sendMessageFinished();

            return 0;
        }

        /// <summary>
        /// Writes UTF-8 bytes on CHANNEL_SPI_UART_A_DE9 with no busy check, no tag reset and no
        /// closing message, so its tag follows on from the last send. It returns true once the
        /// write completes; a failed write surfaces as an exception, not as false.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> sendRAW(string rawData)
        {
            await sendToPrinterBuffer(System.Text.Encoding.UTF8.GetBytes(rawData), MessageBuilder.CHANNEL_SPI_UART_A_DE9);
            return true;
        }

        /// <summary>
        /// A running print answers busy at once, and GENERIC_USB and GENERIC_WIFI connections are
        /// never queried and count as free. Otherwise the status request is sent up to three times;
        /// the first answer list holding PRINTER_STATUS_OK means free, and three misses mean busy.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> isPrinterBusy()
        {
            if (PrinterQueue.IS_PRINTING)
            {
                return true;
            }

            if (mPort.getType() == MePOSConnectionType.GENERIC_USB ||
               mPort.getType() == MePOSConnectionType.GENERIC_WIFI)
            {
                return false;
            }

            // Built once and reused for every attempt, with tag 0 so the job's tag counter is left
            // untouched.
            SwitchDataMessage request = new SwitchDataMessage(new byte[0]);
            byte[] messageEncoded = new MessageBuilder(request)
                                                .withDestinyChannel(MessageBuilder.CHANNEL_UART1_PRINTER)
                                                .withDestinyNode(MessageBuilder.NODE_MEPOS_BRAIN_UNIT)
                                                .withType(GAFAMessage.GETPCONTROL)
                                                .withTagNumber(0).build();
            try
            {
                for (int i = 0; i < ATTEMPTS_PRINTER_BUSY_MSG; i++)
                {
                    var answers =  await mPort.writeAndResponse(messageEncoded);
                    if (answers.Contains(MePOSMessageResponse.PRINTER_STATUS_OK))
                    {
                        return false;
                    }
                }

                return true;

            }
            catch (Exception e)
            {
                // Any failure is rethrown as a plain Exception whose message holds the original's
                // full ToString text, type and stack trace included.
                throw new Exception(e.ToString());
            }
        }

        /// <summary>
        /// Sends a fixed two-byte printer command followed by the closing message, with no busy
        /// check and no tag reset.
        /// </summary>
        public async System.Threading.Tasks.Task printConfigPage()
        {
            await sendToPrinterBuffer(new byte[] { (byte)0x1f, (byte)'t' },
                    MessageBuilder.CHANNEL_UART1_PRINTER);
            await sendMessageFinished();
        }

        /// <summary>
        /// A null callback is ignored and exceptions thrown by the callback are swallowed, so
        /// reporting an error never throws; PrinterQueue calls this for failed or dropped receipts.
        /// </summary>
        public void notifyPrinterError(MePOSPrinterCallback callback, MePOSException meposException)
        {
            if (callback == null)
            {
                return;
            }
            try
            {
                callback.onPrinterError(meposException);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Any write of one byte or more is flushed at once.
        /// </summary>
        private async System.Threading.Tasks.Task sendToPrinterBuffer(byte[] b, byte channel)
        {
            printBuffer.Write(b, 0, b.Length);
            // Position equals the number of bytes written, so only an empty array on an empty
            // stream skips the flush.
            if (printBuffer.Position > 0)
            {
                await addTask(channel);
                // The next write starts in a fresh, empty stream.
                printBuffer = new MemoryStream(5000);
            }
        }

        /// <summary>
        /// Turns the buffered bytes into one connection write: on USB and WIFI they are wrapped in
        /// a SwitchDataMessage with the next tag, otherwise they are written as they are, and the
        /// same needEncoding flag is passed to write.
        /// </summary>
        private async System.Threading.Tasks.Task addTask(byte channel)
        {
            byte[] payloadBuffer = copyBuffer(printBuffer);
            byte[] messageEncoded;

            bool needEncoding = instanceNeedEncoding();
            if (needEncoding)
            {
                messageEncoded = new MessageBuilder(new SwitchDataMessage(payloadBuffer))
                                                .withDestinyChannel(channel)
                                                .withDestinyNode(MessageBuilder.NODE_MEPOS_BRAIN_UNIT)
                                                .withTagNumber(getNextSequenceNumber()).build();
            }
            else
            {
                messageEncoded = payloadBuffer;
            }

            await mPort.write(messageEncoded, needEncoding);

            printBuffer.Position = 0;
        }

        /// <summary>
        /// Copies bytes 0 up to the current Position, that is, everything written so far; Position
        /// is rewound to read them and ends back at its old value.
        /// </summary>
        private byte[] copyBuffer(MemoryStream buffer)
        {
            byte[] target = new byte[buffer.Position];
            buffer.Position = 0;
            buffer.Read(target, 0, target.Length);
            return target;
        }

        /// <summary>
        /// Counts 1 to 15 and wraps, so 0 is never returned and appears only on messages built with
        /// an explicit tag 0. Example: 14 gives 15, then 15 becomes 16, which is above 15, so 1 is
        /// returned.
        /// </summary>
        private byte getNextSequenceNumber()
        {
            tagNumber++;
            if (tagNumber > 15)
            {
                tagNumber = 1;
            }
            return tagNumber;
        }

        private void resetTagNumber()
        {
            tagNumber = 0;
        }

        /// <summary>
        /// Only encoded connections get this message: an empty SwitchDataMessage to the printer
        /// channel with tag 0, written with needEncoding false.
        /// </summary>
        private async System.Threading.Tasks.Task sendMessageFinished()
        {
            if (!instanceNeedEncoding())
            {
                return;
            }
            byte[] messageEncoded = new MessageBuilder(
                                                new SwitchDataMessage(new byte[0]))
                                                .withDestinyChannel(MessageBuilder.CHANNEL_UART1_PRINTER)
                                                .withDestinyNode(MessageBuilder.NODE_MEPOS_BRAIN_UNIT)
                                                .withTagNumber(0).build();
            
            await mPort.write(messageEncoded, false);
        }

        /// <summary>
        /// Null callbacks are skipped and callback exceptions are swallowed, so a failing listener
        /// cannot abort the job.
        /// </summary>
        private void notifyPrinterStarted(MePOSPrinterCallback callback)
        {
            if (callback == null)
            {
                return;
            }

            try
            {
                callback.onPrinterStarted(mPort.getType(), mPort.getConnectionIPAddress());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same null and exception handling as notifyPrinterStarted.
        /// </summary>
        private void notifyPrinterCompleted(MePOSPrinterCallback callback)
        {
            if (callback == null)
            {
                return;
            }

            try
            {
                callback.onPrinterCompleted(mPort.getType(), mPort.getConnectionIPAddress());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Asks the printer for its model number; any answer other than exactly one byte, and any
        /// exception, gives 0, which PrinterIDConverter maps to GENERIC.
        /// </summary>
        private async System.Threading.Tasks.Task<int> getPrinterId()
        {
            byte[] request = new byte[] { (byte)GS, 0x49, 0x01 };
            try
            {
                byte[] printerID = await sendAndResponsePrinterCommand(request);

                if (printerID.Length == 1)
                {
                    return printerID[0];
                }

                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        private async System.Threading.Tasks.Task<int> getPrinterStatus()
        {
            byte[] request = new byte[] { (byte)GS, 0x72, 0x01 };
            try
            {
                byte[] printerStatus = await sendAndResponsePrinterCommand(request);

                if (printerStatus.Length == 1)
                {
                    return printerStatus[0];
                }

                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Sends one command with tag 1, since the counter is reset first, and returns the payload
        /// of the first decoded SWITCHDATA frame addressed to node 3, or an empty array when none
        /// matches. The closing message goes out after decoding and before the search, so it is
        /// sent whether or not a frame matches.
        /// </summary>
        private async System.Threading.Tasks.Task<byte[]> sendAndResponsePrinterCommand(byte[] command)
        {
            resetTagNumber();

            byte[] messageEncoded;
            if (instanceNeedEncoding())
            {
                messageEncoded = new MessageBuilder(new SwitchDataMessage(command))
                                            .withDestinyChannel(MessageBuilder.CHANNEL_UART1_PRINTER)
                                            .withDestinyNode(MessageBuilder.NODE_MEPOS_BRAIN_UNIT)
                                            .withTagNumber(getNextSequenceNumber()).build();
            }
            else
            {
                messageEncoded = command;
            }

            var response = await mPort.writeAndResponsePrinterMessage(messageEncoded);
            ByteLump byteLumpReceived = new ByteLump(response);
            ByteLump[] messages = linkDecoder.processByteLump(byteLumpReceived, 0);

            await sendMessageFinished();

            foreach (ByteLump frame in messages)
            {
                // Each frame's payload is parsed as a GAFAMessage; frames of other types or nodes
                // are skipped.
                GAFAMessage tempGafaMessage = new GAFAMessage(frame.payload);
                if (tempGafaMessage.getType() == GAFAMessage.SWITCHDATA
                        && tempGafaMessage.getDestNode() == 3)
                {
                    return tempGafaMessage.getMessageSpecificContent();
                }
            }

            return new byte[]{};
        }

        /// <summary>
        /// Packs consecutive chunks, in order, into packets of at most maxPacketSize bytes without
        /// splitting any chunk; each chunk must itself fit, because it is copied into a buffer of
        /// that size. Example with 1024: chunks of 600, 500 and 300 give 600 (adding 500 would make
        /// 1100), then 500 + 300 = 800.
        /// </summary>
        private List<byte[]> wrapContent(List<byte[]> messages, int maxPacketSize)
        {
            List<byte[]> wrappedList = new List<byte[]>();
            byte[] dataPacket = new byte[maxPacketSize];
            int sizeToSend = 0;

            foreach (byte[] b in messages)
            {
                if (b.Length + sizeToSend <= maxPacketSize)
                {
                    Array.Copy(b, 0, dataPacket, sizeToSend, b.Length);
                    sizeToSend += b.Length;
                }
                else
                {
                    // Flushes the packet built so far and starts the next one with the chunk that
                    // did not fit.
                    byte[] d = new byte[sizeToSend];
                    Array.Copy(dataPacket, 0, d, 0, sizeToSend);
                    wrappedList.Add(d);
                    dataPacket = new byte[maxPacketSize];

                    Array.Copy(b, 0, dataPacket, 0, b.Length);
                    sizeToSend = b.Length;
                }
            }

            // Emits the last partial packet; an empty input list gives an empty result.
            if (sizeToSend > 0)
            {
                byte[] d = new byte[sizeToSend];
                Array.Copy(dataPacket, 0, d, 0, sizeToSend);
                wrappedList.Add(d);
            }

            return wrappedList;
        }

        /// <summary>
        /// Acts only on USB and WIFI and only once per instance; after the lookup a three-byte
        /// command is written through the one-argument write.
        /// </summary>
        private async System.Threading.Tasks.Task requestPrinterID()
        {
            if (!printerIDWasRequested && instanceNeedEncoding())
            {
                int id = await getPrinterId();
                printerID = PrinterIDConverter.getForPrinterId(id);
                printerIDWasRequested = true;
                await mPort.write(new byte[] { (byte)GS, 0x03, 0x02 });
            }
        }

        private String toHexString(byte[] byteArray)
        {
            StringBuilder byteMessage = new StringBuilder();

            foreach (byte b in byteArray)
            {
                byteMessage.Append((b.ToString("X4"))).Append('-');
            }

            return byteMessage.ToString();
        }

        /// <summary>
        /// USB and WIFI use MessageBuilder framing and tags; every other type, including the
        /// generic ones, gets raw bytes.
        /// </summary>
        private bool instanceNeedEncoding()
        {
            return (mPort.getType() == MePOSConnectionType.USB)
                    || (mPort.getType() == MePOSConnectionType.WIFI);
        }
    }
}
