/*
 * Implements the transport-independent part of talking to a MePOS unit, with subclasses supplying
 * the byte channel through openConnection, writeToMePOS and the readFromMePOS variants. The MAC,
 * SSID and router-firmware queries share one sequence: check for a connected USB instance, switch
 * the Wi-Fi module to command mode with a reset message, send an AT command wrapped in a
 * SwitchDataMessage, and read one raw packet. They then decode that packet with the shared
 * LinkDecoder16, send the exit command, switch back to normal mode and take a field from the
 * second-to-last CRLF line. The assigned-IP query first reads the net mode and sends its AT
 * command only for some modes. Configuration calls run the same mode switches synchronously around
 * an AT command and a module reboot, reporting each step to a callback. Plain,
 * acknowledged-printer and request/response writes share the retry constants and MAX_PACKET_SIZE
 * buffers, and the ResponseMatcher built in the constructor interprets their replies.
 */
using com.dorbeza.meposconnect.byteLumpFramework;
using com.dorbeza.meposconnect.linklayer;
using com.dorbeza.meposconnect.message;
using com.dorbeza.meposconnect.messages;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace com.dorbeza.meposconnect.connection {
    /// <summary>
    /// The base class holds the connection state, target endpoint, link decoder and response
    /// matcher; subclasses own the actual channel and its open and close steps.
    /// </summary>
    public abstract class AbstractConnectionManager : MePOSConnectionManager {
        protected MePOSConnectionType type;
        protected MePOSLogger mLogger;
        /// <summary>
        /// checkUSBConnection requires this to equal STATUS_CONNECTED_USB, and nothing in this
        /// class changes it from the not-initialised starting value.
        /// </summary>
        protected int connectionState = Constants.Status.STATUS_NOT_INITIALISED;
        protected bool mWiFiRunning;

        /// <summary>
        /// The no-address Ethernet overloads pass this in place of an IP, together with a null
        /// netmask.
        /// </summary>
        public const string IP_AS_DHCP = "DHCP";

        protected ResponseMatcher responseMatcher;

        /// <summary>
        /// writeAndResponse uses the Wi-Fi count for WIFI connections and the general count
        /// otherwise, while writeToPrinterBuffer always uses the Wi-Fi count; both are 5 here.
        /// </summary>
        public const int NUM_OF_RETRIES_SENT_PACKAGES_WIFI = 5;
        public const int NUM_OF_RETRIES_SENT_PACKAGES_GENERAL = 5;

        /// <summary>
        /// This is the number of reads per write attempt in writeToPrinterBuffer, so an
        /// unacknowledged print can cost up to 5 × 5 = 25 reads and 5 rewrites.
        /// </summary>
        public const int NUM_OF_RETRIES_READ = 5;

        protected string MePOSIPAddress = "192.168.16.254";
        protected int MePOSPort = 8080;

        protected const int TIMEOUT = 1000;

        /// <summary>
        /// The matcher is given this manager through withConnectionManager, and the link decoder
        /// created here is reused by every AT query to split a raw reply into frames.
        /// </summary>
        protected AbstractConnectionManager() {
            mLogger = new MePOSLogger();
            this.responseMatcher = new ResponseMatcher(mLogger).withConnectionManager(this);
            this.linkDecoder = new LinkDecoder16();
        }

        private LinkDecoder16 linkDecoder;

        /// <summary>
        /// Every read buffer in this class is allocated at this size, and the raw helpers hand back
        /// a buffer of this full length whatever was actually read.
        /// </summary>
        protected int MAX_PACKET_SIZE = 1024;

        public abstract void disconnect();

        protected abstract Task openConnection();

        protected abstract void closeConnection();

        protected abstract Task<int> writeToMePOS(byte[] input);

        /// <summary>
        /// The returned count is what writeAndResponsePrinterMessage uses to tell how many bytes
        /// arrived.
        /// </summary>
        protected abstract Task<int> readFromMePOS(byte[] output);

        protected abstract Task<int> readFromMePOS(byte[] output, int timeout);

        protected abstract Task<int> readFromMePOSRaw(byte[] output);

        public int
        getConnectionStatus() {
            return connectionState;
        }

        public void
        setConnectionIPAddress(string ipAddress) {
            this.MePOSIPAddress = ipAddress;
        }

        public void
        setConnectionPort(int port) {
            this.MePOSPort = port;
        }

        public string
        getConnectionIPAddress() {
            return MePOSIPAddress;
        }

        /// <summary>
        /// Asks the module for its IP only when the net mode reply is "1" or "2"; for any other
        /// mode the default address is returned after the module is put back in normal mode. If
        /// parsing throws, the same exit and mode reset run before the MePOSException, so the
        /// module is not left in command mode.
        /// </summary>
        public async Task<string>
        MePOSGetAssignedIP() {
            checkUSBConnection();
            string assignedIp = "192.168.16.254";
            await resetWifiToCommandMode();

            string currentMode = await getCurrentNetMode();

            // getCurrentNetMode returns "0" when no frame decodes, which skips the IP query.
            if(currentMode == "1" || currentMode == "2") {

                ATCommand atCommand = new ATCommandBuilder().buildGetIPAddress();
                byte[] command = encodeATCommand(atCommand);
                byte[] responseData = await writeAndResponseRaw(command, GAFAMessage.SWITCHDATA);

                ByteLump byteFrame = new ByteLump(responseData);
                ByteLump[] arrBFrame = linkDecoder.processByteLump(byteFrame, 0);

                if(arrBFrame.Length > 0) {
                    try {
                        SwitchDataMessage message = new SwitchDataMessage(arrBFrame[0].payload);
                        var returnMsg = System.Text.Encoding.UTF8.GetString(message.getMessageSpecificContent());
                        mLogger.log(returnMsg);
                        var parsedMessage = parseATMessage(returnMsg);
                        var splitted = parsedMessage.Split(',');
                        // The first comma-separated field of the parsed line is taken as the IP,
                        // for example "Y" from "Y,Z".
                        assignedIp = splitted[0];
                    } catch(Exception e) {
                        mLogger.error(e.ToString());
                        await sendExitATCommand();
                        await resetWifiToNormalMode();
                        shutdownAndAwait();
                        throw new MePOSException("IP was not assigned");
                    }
                }
            }
            // Command mode is left before returning in every non-throwing path, including when the
            // mode check skipped the query.
            await sendExitATCommand();

            await resetWifiToNormalMode();
            shutdownAndAwait();

            return assignedIp;
        }

        /// <summary>
        /// Unlike MePOSGetAssignedIP, this leaves command mode before decoding, so a decoding
        /// exception propagates with the module already back in normal mode.
        /// </summary>
        public async Task<string>
        getMACAddress() {
            checkUSBConnection();
            string macAddress = "UNKNOWN";

            await resetWifiToCommandMode();

            // A half-second pause separates the mode switch from the query here; the other queries
            // send immediately.
            await Task.Delay(500);

            ATCommand atCommand = new ATCommandBuilder().buildGetMACAddress();
            byte[] command = encodeATCommand(atCommand);

            byte[] responseData = await writeAndResponseRaw(command, GAFAMessage.SWITCHDATA);

            await sendExitATCommand();

            await resetWifiToNormalMode();

            ByteLump byteFrame = new ByteLump(responseData);
            ByteLump[] arrBFrame = linkDecoder.processByteLump(byteFrame, 0);

            if(arrBFrame.Length > 0) {
                SwitchDataMessage message = new SwitchDataMessage(arrBFrame[0].payload);
                var returnMsg = System.Text.Encoding.UTF8.GetString(message.getMessageSpecificContent());
                mLogger.log(returnMsg);
                var parsedResponse = parseATMessage(returnMsg);
                var split = parsedResponse.Split(',');
                // The last comma field is taken, so "Y,Z" gives "Z", and a line without commas is
                // returned whole.
                macAddress = split[split.Length - 1];
            }
            return macAddress;
        }

        /// <summary>
        /// This follows the same steps as getMACAddress without the pause and keeps the first comma
        /// field, so "Y,Z" gives "Y".
        /// </summary>
        public async Task<string>
        getSSID() {
            checkUSBConnection();
            string ssid = "UNKNOWN";

            await resetWifiToCommandMode();

            ATCommand atCommand = new ATCommandBuilder().buildGetSSID();
            byte[] command = encodeATCommand(atCommand);
            byte[] responseData = await writeAndResponseRaw(command, GAFAMessage.SWITCHDATA);

            await sendExitATCommand();

            await resetWifiToNormalMode();

            ByteLump byteFrame = new ByteLump(responseData);
            ByteLump[] arrBFrame = linkDecoder.processByteLump(byteFrame, 0);

            if(arrBFrame.Length > 0) {
                SwitchDataMessage message = new SwitchDataMessage(arrBFrame[0].payload);
                var returnMsg = System.Text.Encoding.UTF8.GetString(message.getMessageSpecificContent());
                mLogger.log(returnMsg);
                var parsedResponse = parseATMessage(returnMsg);
                ssid = parsedResponse.Split(',')[0];
            }
            return ssid;
        }

        /// <summary>
        /// The parsed line is returned unsplit, so any commas in the firmware reply are kept.
        /// </summary>
        public async Task<string>
        getRouterFirmware() {
            checkUSBConnection();
            string routerFirmware = "UNKNOWN";

            await resetWifiToCommandMode();

            ATCommand atCommand = new ATCommandBuilder().buildGetRouterFirmware();
            byte[] command = encodeATCommand(atCommand);

            byte[] responseData = await writeAndResponseRaw(command, GAFAMessage.SWITCHDATA);

            await sendExitATCommand();

            await resetWifiToNormalMode();


            ByteLump byteFrame = new ByteLump(responseData);
            ByteLump[] arrBFrame = linkDecoder.processByteLump(byteFrame, 0);

            if(arrBFrame.Length > 0) {
                SwitchDataMessage message = new SwitchDataMessage(arrBFrame[0].payload);
                var returnMsg = System.Text.Encoding.UTF8.GetString(message.getMessageSpecificContent());
                mLogger.log(returnMsg);
                routerFirmware = parseATMessage(returnMsg);
            }

            return routerFirmware;

        }

        /// <summary>
        /// The generic callback ignores every progress and completion notice.
        /// </summary>
        public bool MePOSConnectDefault() {
            return MePOSConnectDefault(getGenericCallBack());
        }

        public bool MePOSConnectDefault(MePOSConfigurationCallback callback) {
            ATCommand command = new ATCommandBuilder().buildResetDefault();
            return executeMePOSConfig(callback, command);
        }

        public bool MePOSConnectEthernet(string ipAddress, string netmask, MePOSConfigurationCallback callback) {
            ATCommand command = new ATCommandBuilder().buildConnectEthernet(ipAddress, netmask);
            return executeMePOSConfig(callback, command);
        }

        /// <summary>
        /// This requests DHCP addressing by passing IP_AS_DHCP with a null netmask.
        /// </summary>
        public bool MePOSConnectEthernet(MePOSConfigurationCallback callback) {
            return MePOSConnectEthernet(IP_AS_DHCP, null, callback);
        }

        public bool MePOSConnectEthernet(string ipAddress, string netmask) {
            return MePOSConnectEthernet(ipAddress, netmask, getGenericCallBack());
        }

        public bool MePOSConnectEthernet() {
            return MePOSConnectEthernet(IP_AS_DHCP, null);
        }

        public bool MePOSConnectWiFi(string ssid, string ipAddress, string netmask, string encryption, string password) {
            return MePOSConnectWiFi(ssid, ipAddress, netmask, encryption, password, getGenericCallBack());
        }

        public bool MePOSConnectWiFi(string ssid, string ipAddress, string netmask, string encryption, string password, MePOSConfigurationCallback callback) {
            ATCommand command = new ATCommandBuilder().buildConnectWiFi(ssid, ipAddress, netmask, encryption, password);
            return executeMePOSConfig(callback, command);
        }

        public bool MePOSSetAccessPoint(string ssid, string encryption, string password, MePOSConfigurationCallback callback) {
            ATCommand command = new ATCommandBuilder().buildConnectAccessPoint(ssid, encryption, password);
            return executeMePOSConfig(callback, command);
        }

        public bool MePOSSetAccessPoint(string ssid, string encryption, string password) {
            return MePOSSetAccessPoint(ssid, encryption, password, getGenericCallBack());
        }

        /// <summary>
        /// Returns false without sending anything unless the runtime type is exactly
        /// MePOSConnectionUsb; unlike checkUSBConnection, it does not look at connectionState. The
        /// call blocks throughout: 60 s listening after the command, 60 s plus 6 s for the reboot
        /// and a final 30 s wait, about 156 s before onConfigurationCompleted.
        /// </summary>
        bool executeMePOSConfig(MePOSConfigurationCallback callback, ATCommand command) {
            if(!(GetType() == typeof(MePOSConnectionUsb))) {
                return false;
            }
            notifyCallbackProgressConfig(callback, Constants.ConfigurationCallback.STEP_INIT_COMMAND_MODE, "Switching MePOS to Command mode");
            // Each mode switch is waited for, so the steps run one after another.
            resetWifiToCommandMode().Wait();

            notifyCallbackProgressConfig(callback, Constants.ConfigurationCallback.STEP_SENDING_CONFIG, "Sending Network configuration");
            // sendATCommand keeps reading for the whole 60 s rather than returning on the first
            // reply.
            sendATCommand(command, 60000);

            notifyCallbackProgressConfig(callback, Constants.ConfigurationCallback.STEP_REBOOTING, "Rebooting Network module");
            sendRestartWifiService();

            notifyCallbackProgressConfig(callback, Constants.ConfigurationCallback.STEP_INIT_NORMAL_MODE, "Switching MePOS to Normal mode");
            resetWifiToNormalMode().Wait();


            notifyCallbackProgressConfig(callback, Constants.ConfigurationCallback.STEP_WAITING_COMPLETE, "Waiting MePOS to refresh changes");
            // The module gets 30 s to apply the new settings before completion is reported.
            lockThread(30000);
            callback.onConfigurationCompleted();
            return true;
        }

        /// <summary>
        /// Assumes command mode is already active, as MePOSGetAssignedIP arranges, and returns the
        /// parsed reply line or "0" when nothing decodes.
        /// </summary>
        async Task<string>
        getCurrentNetMode() {
            ATCommand atCommand = new ATCommandBuilder().buildGetNetMode();
            byte[] command = encodeATCommand(atCommand);
            byte[] responseData = await writeAndResponseRaw(command, GAFAMessage.SWITCHDATA);

            ByteLump byteFrame = new ByteLump(responseData);
            ByteLump[] arrBFrame = linkDecoder.processByteLump(byteFrame, 0);

            if(arrBFrame.Length > 0) {
                SwitchDataMessage message = new SwitchDataMessage(arrBFrame[0].payload);
                var returnMsg = System.Text.Encoding.UTF8.GetString(message.getMessageSpecificContent());
                mLogger.log(returnMsg);
                return parseATMessage(returnMsg);
            }
            return "0";
        }

        /// <summary>
        /// Converts pairs of hex digits at even offsets, so "0aFF" becomes {0x0A, 0xFF}. An odd
        /// length makes the last Substring throw ArgumentOutOfRangeException, and a non-hex pair
        /// makes Convert.ToByte throw FormatException.
        /// </summary>
        public byte[] hexStringToByteArray(string hex) {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        public MePOSConnectionType getType() {
            return type;
        }

        /// <summary>
        /// This differs from resetWifiToNormalMode only in the value at byte 4 (2 here, 18 there).
        /// It writes without reading a reply, and since write goes through writeSimple, a failed
        /// send is only logged.
        /// </summary>
        protected async Task resetWifiToCommandMode() {
            var resetMessage = new ResetMessage(34);
            resetMessage.setByteValue(4, 2);
            resetMessage.setByteValue(5, 0);
            var resetCommand = new MessageBuilder(resetMessage).withSourceChannel(0)
                                                                  .withSourceNode(3)
                                                                  .withDestinyChannel(MessageBuilder.CHANNEL_DEVICE_ADMINISTRATIVE_FUNCTIONS)
                                                                  .withDestinyNode(MessageBuilder.NODE_MEPOS_BRAIN_UNIT)
                                                                  .build();
            await write(resetCommand);
        }

        protected async Task resetWifiToNormalMode() {
            var resetMessage = new ResetMessage(34);
            resetMessage.setByteValue(4, 18);
            resetMessage.setByteValue(5, 0);
            var resetCommand = new MessageBuilder(resetMessage).withSourceChannel(0)
                                                                  .withSourceNode(3)
                                                                  .withDestinyChannel(MessageBuilder.CHANNEL_DEVICE_ADMINISTRATIVE_FUNCTIONS)
                                                                  .withDestinyNode(MessageBuilder.NODE_MEPOS_BRAIN_UNIT)
                                                                  .build();
            await write(resetCommand);
        }

        /// <summary>
        /// The caller is blocked for the 60 s listen window of sendATCommand and a further 6 s.
        /// </summary>
        private void sendRestartWifiService() {
            ATCommand restartCommand = new ATCommandBuilder().buildRebootAT();
            sendATCommand(restartCommand, 60000);
            try {
                Task.Delay(TimeSpan.FromSeconds(6)).Wait();
            } catch(Exception e) {
                mLogger.error(e.ToString());
            }
        }

        /// <summary>
        /// One reply is read and discarded, so it does not linger in the channel for the next
        /// exchange.
        /// </summary>
        private async Task sendExitATCommand() {
            ATCommand exitCommand = new ATCommandBuilder().buildExitAT();
            await writeAndResponseRaw(encodeATCommand(exitCommand), GAFAMessage.SWITCHDATA, 500);
        }

        /// <summary>
        /// Printing data goes through the acknowledged retry path, while anything else gets a
        /// single unchecked write.
        /// </summary>
        public async Task write(byte[] buffer, bool isPrintingData) {
            if(isPrintingData) {
                await writeToPrinterBuffer(buffer);
            } else {
                await writeSimple(buffer);
            }
        }

        /// <summary>
        /// Makes up to 5 write attempts, each followed by up to 5 reads, and returns on the first
        /// read whose matched responses include PRINT_ACKNOWLEDGED. An exception ends that
        /// attempt's reads and the data is rewritten after 20 ms. When no acknowledgement arrives
        /// it returns normally, so the caller cannot tell success from failure.
        /// </summary>
        public async Task writeToPrinterBuffer(byte[] data) {
            bool ackReceived = false;
            for(int retryCount = 0; retryCount < NUM_OF_RETRIES_SENT_PACKAGES_WIFI; retryCount++) {
                try {
                    await writeToMePOS(data);
                    for(int readCount = 0; readCount < NUM_OF_RETRIES_READ; readCount++) {
                        byte[] bufferIn = new byte[MAX_PACKET_SIZE];
                        await readFromMePOS(bufferIn);
                        var responses = await responseMatcher.processResponsesFromMePOS(bufferIn);
                        if(responses.Contains(MePOSMessageResponse.PRINT_ACKNOWLEDGED)) {
                            ackReceived = true;
                            mLogger.log("Printer says: ACKNOWLEDGED");
                        } else {
                            mLogger.log("MESSAGE NOT ACKNOWLEDGED. ");
                        }
                        if(ackReceived) {
                            return;
                        }
                    }
                } catch(Exception e) {
                    mLogger.log(e.Message);
                }
                await Task.Delay(20);
            }
        }

        /// <summary>
        /// Exceptions are logged and not rethrown.
        /// </summary>
        public async Task writeSimple(byte[] data) {
            try {
                await writeToMePOS(data);
            } catch(Exception e) {
                mLogger.log(e.Message);
            }
        }

        public async Task write(byte[] buffer) {
            await write(buffer, false);
        }

        /// <summary>
        /// Returns the responses from the first attempt in which the write, read and matching all
        /// finish without an exception, even when the list is empty. Attempts follow each other
        /// with no pause, and MePOSException is raised only when every attempt throws.
        /// </summary>
        public async Task<List<MePOSMessageResponse>> writeAndResponse(byte[] buffer) {
            int retriesSentPackages = (type == MePOSConnectionType.WIFI) ? NUM_OF_RETRIES_SENT_PACKAGES_WIFI :
                                                                           NUM_OF_RETRIES_SENT_PACKAGES_GENERAL;
            for(int i = 0; i < retriesSentPackages; i++) {
                byte[] bufferIn = new byte[MAX_PACKET_SIZE];
                try {
                    await writeToMePOS(buffer);
                    await readFromMePOS(bufferIn);
                    var responses = await responseMatcher.processResponsesFromMePOS(bufferIn);

                    return responses;
                } catch(Exception e) {
                    mLogger.log(e.Message);
                }
            }
            // This is reached only when all attempts threw, which is read as a lost connection.
            throw new MePOSException("MePOS not connected");
        }

        /// <summary>
        /// On any exception the error is logged and a zero-filled MAX_PACKET_SIZE buffer is
        /// returned, so callers see an empty reply instead of an error.
        /// </summary>
        public async Task<byte[]> writeAndResponseRaw(byte[] buffer, byte packageExpected, int defaultMaxTimeout) {
            byte[] returnedData = new byte[MAX_PACKET_SIZE];
            try {
                // An empty buffer, which encodeATCommand produces for timer commands, turns this
                // into a read with no write.
                if(buffer.Length > 0) {
                    await writeToMePOS(buffer);
                }
                byte[] bufferIn = new byte[MAX_PACKET_SIZE];
                await readFromMePOS(bufferIn);
                returnedData = bufferIn;
            } catch(Exception e) {
                mLogger.error(e.Message);
            }
            return returnedData;
        }

        /// <summary>
        /// This overload supplies a 30 s default timeout.
        /// </summary>
        public async Task<byte[]> writeAndResponseRaw(byte[] buffer, byte packageExpected) {
            return await writeAndResponseRaw(buffer, packageExpected, 30000);
        }


        /// <summary>
        /// Polls reads until one returns bytes and copies them into a fresh buffer, leaving the
        /// tail zero-filled. Polling stops after 200 ms, and on WIFI connections after the first
        /// empty read; on timeout or exception the zero-filled buffer is returned.
        /// </summary>
        public async Task<byte[]> writeAndResponsePrinterMessage(byte[] buffer) {
            int timeoutPrinterMessageRead = 200;
            Stopwatch stopwatch = new Stopwatch();
            byte[] bf = new byte[MAX_PACKET_SIZE];
            stopwatch.Start();
            try {
                bool timeout = true;
                if(buffer.Length > 0) {
                    await writeToMePOS(buffer);
                }
                while(timeout) {
                    byte[] bufferIn = new byte[MAX_PACKET_SIZE];
                    int amountRead = await readFromMePOS(bufferIn);
                    mLogger.log(string.Format("Amount read: {0} bytes", amountRead));
                    if(amountRead > 0) {
                        Array.Copy(bufferIn, bf, amountRead);
                        stopwatch.Stop();
                        return bf;
                    }
                    // On USB, an empty read at 150 ms keeps polling, while one at 210 ms ends the
                    // loop.
                    if(stopwatch.ElapsedMilliseconds > timeoutPrinterMessageRead || getType() == MePOSConnectionType.WIFI) {
                        timeout = false;
                    }
                }
            } catch(Exception e) {
                mLogger.error(e.Message);
            }
            stopwatch.Stop();
            return bf;
        }

        /// <summary>
        /// The default listen window is 25 s.
        /// </summary>
        protected void sendATCommand(ATCommand command) {
            sendATCommand(command, 25000);
        }

        /// <summary>
        /// The task runs on the calling thread, so the method blocks for the whole window. After
        /// the write it reads raw packets and hands each to the matcher as SWITCHDATA until
        /// timeoutInMilis has passed since the start. Read and match errors are swallowed per pass,
        /// so only a failed write ends the loop before the window closes.
        /// </summary>
        protected void sendATCommand(ATCommand command, int timeoutInMilis) {
            byte[] buffer = encodeATCommand(command);

            Task task = new Task(() => {
                long startTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                try {
                    bool timeout = true;
                    if(buffer.Length > 0) {
                        // The write is waited for, so the read loop starts after it and a failed
                        // write ends the command here.
                        writeToMePOS(buffer).Wait();
                        mLogger.log("sending data");
                    }

                    while(timeout) {
                        byte[] bufferIn = new byte[MAX_PACKET_SIZE];
                        try {
                            readFromMePOSRaw(bufferIn).Wait();
                            responseMatcher.matchIncomingWithType(bufferIn, GAFAMessage.SWITCHDATA);
                        } catch(Exception) {
                        }
                        long currentTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                        long difference = currentTime - startTime;
                        if(difference > timeoutInMilis) {
                            mLogger.log("difference: " + difference);
                            mLogger.log("timeout: " + timeoutInMilis);
                            timeout = false;
                        }
                    }
                } catch(Exception e) {
                    mLogger.log("EXCEPTION ON WRITE PACKAGE OR RESPONSE: " + e);
                }
            });
            // RunSynchronously does not rethrow a task's exception, although the body already
            // catches everything it throws.
            task.RunSynchronously();
        }

        /// <summary>
        /// The exact type is checked before the state, and both checks throw MePOSException, so the
        /// AT queries never touch the channel unless this is a connected USB manager.
        /// </summary>
        public void checkUSBConnection() {
            if(!(GetType() == typeof(MePOSConnectionUsb))) {
                throw new MePOSException("Only supported on USB instance.");
            }
            if(this.connectionState != Constants.Status.STATUS_CONNECTED_USB) {
                throw new MePOSException("USB is not connected");
            }
        }

        /// <summary>
        /// Produces lowercase byte pairs each followed by a bar, including the last: {0x0A, 0xFF}
        /// becomes "0a|ff|".
        /// </summary>
        protected string bytesToHex(byte[] inByte) {
            StringBuilder sb = new StringBuilder();
            foreach(byte b in inByte) {
                sb.Append(string.Format("{0:x2}|", b));
            }
            return sb.ToString();
        }

        /// <summary>
        /// The callback runs on the calling thread before this returns, so steps are reported in
        /// order. An exception from the callback stays on the discarded task and does not reach
        /// executeMePOSConfig.
        /// </summary>
        void notifyCallbackProgressConfig(MePOSConfigurationCallback callback, int step, string message) {
            Task task = new Task(() => {
                callback.onConfigurationProgress(step, message);
            });
            task.RunSynchronously();
        }

        /// <summary>
        /// Timer commands encode to an empty array, which writeAndResponseRaw and sendATCommand
        /// treat as read-only.
        /// </summary>
        byte[] encodeATCommand(ATCommand command) {
            if(command.isTimer()) {
                return new byte[0];
            }

            // Other commands are wrapped in a SwitchDataMessage sent from channel 0, node 3, to
            // the brain unit's USART0 Wi-Fi channel with tag 1.
            return new MessageBuilder(new SwitchDataMessage(command.byteBuild())).withSourceChannel(0)
                                                                          .withSourceNode(3)
                                                                          .withDestinyChannel(MessageBuilder.CHANNEL_USART0_WIFI)
                                                                          .withDestinyNode(MessageBuilder.NODE_MEPOS_BRAIN_UNIT)
                                                                          .withTagNumber(1)
                                                                          .withLogger(mLogger)
                                                                          .build();
        }

        /// <summary>
        /// Returns the second-to-last piece of a CRLF split: "X\r\nY,Z\r\n" splits into "X", "Y,Z"
        /// and "", giving "Y,Z", while "A\r\nB" gives "A". Text without CRLF yields "NOT
        /// AVAILABLE", which callers then split as data.
        /// </summary>
        string parseATMessage(string message) {
            string[] sentences = Regex.Split(message, "\r\n");
            if(sentences.Length > 1) {
                return sentences[sentences.Length - 2];
            }
            return "NOT AVAILABLE";
        }

        bool shutdownAndAwait() {
            return false;
        }

        /// <summary>
        /// Each call returns a new no-op callback.
        /// </summary>
        MePOSConfigurationCallback getGenericCallBack() {
            return new GenericConfigurationCallBack();
        }

        /// <summary>
        /// Blocks the calling thread for the given time and ignores any exception from the wait.
        /// </summary>
        void lockThread(int timeInMilis) {
            try {
                Task.Delay(timeInMilis).Wait();
            } catch(Exception) {
            }
        }

    }

    /// <summary>
    /// Used when a caller passes no callback; both notifications are dropped.
    /// </summary>
    public class GenericConfigurationCallBack : MePOSConfigurationCallback {
        public void onConfigurationProgress(int step, string message) {
        }

        public void onConfigurationCompleted() {
        }
    }
}
