/*
 * Carries framed requests over a USB dongle to radio nodes and turns their replies into typed
 * responses. Every outgoing message goes through the private _sendMessage, which stamps a nonce,
 * pads the frame, calls the device and maps the reply's status byte to exceptions; the typed
 * overloads wrap it in a shared static lock. sendMessageToNode adds a retry loop that resets the
 * link, raises transmit power and records battery impedance samples, which Sync later averages
 * while it gathers the requested fields. SendMessage passes host frames straight to the device or,
 * for batch frames, runs multi-step node operations that end with a Sync. Two background threads
 * poll the dongle and drain a buffer of serialized prompts into the handler given to the
 * constructor.
 */
using Serializer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using TempReport.API;
using System.Security.Cryptography;
using ClassesUsb;
using System.Net.NetworkInformation;
using ZENLAVO_COM_WF;

namespace USBGatewayFactory
{
    /// <summary>
    /// Each instance has its own device handle, threads and prompt buffer. The nonce, the message
    /// lock and the per-node dictionaries are static, so every instance shares them.
    /// </summary>
    public class UsbGatewayFactory : GatewayFactory
    {
        /// <summary>
        /// Set by UsedCanceledNotification and reset to false at the start of each
        /// sendMessageToNode call.
        /// </summary>
        private bool isCancelRequested = false;
        /// <summary>
        /// Both threads are created in the constructor and run endless loops as background threads,
        /// so they end with the process.
        /// </summary>
        private Thread alarmThread = null;
        private Thread sendPromtThread = null;
        /// <summary>
        /// Set to true after each AlarmWorker cycle whose script-state poll does not throw, and to
        /// false when that poll throws.
        /// </summary>
        private bool _IsAvailable = false;

        /// <summary>
        /// Local time of the last successful sendMessageToNode for each node serial. wakeUpNode
        /// picks the short wake-up duration when this value is less than ten minutes old.
        /// </summary>
        public static Dictionary<uint, DateTime> nodesLastAnswers = new Dictionary<uint, DateTime>();
        /// <summary>
        /// Holds the AlarmTimeStamp of the last ExecuteScriptResponse for each node, written by
        /// wakeUpNode. Sync compares it with the caller's security timestamp to decide whether to
        /// re-read the permission registers.
        /// </summary>
        public static Dictionary<uint, DateTime> nodesSecurityTimestamps = new Dictionary<uint, DateTime>();

        /// <summary>
        /// Yields a single fixed entry that points back to this factory.
        /// </summary>
        public override IEnumerable<RegisteredGatewayInfo> GetInfo() {
            yield return new RegisteredGatewayInfo()
            {
                Mac = "000000000000",
                Name = "USB Gateway",
                Factory = this
            };
        }

        public override void UsedCanceledNotification()
        {
            isCancelRequested = true;
        }

        /// <summary>
        /// Returns this type whatever the mac is.
        /// </summary>
        public override Type GetCurrentGatewayClass(string mac)
        {
            return typeof(UsbGatewayFactory);
        }

        /// <summary>
        /// The single USB device handle. Every exchange with the dongle goes through its
        /// SendMessage, which takes the nonce, the command byte and the frame; a null result means
        /// no reply.
        /// </summary>
        private WinUSBDevice device = new WinUSBDevice();
        
        /// <summary>
        /// Hands the prompt handler to the base class and starts AlarmWorker and SendPromtWorker at
        /// once, so polling begins as soon as the object exists.
        /// </summary>
        public UsbGatewayFactory(OnPromtMessageEventHandler promtHandler)
            : base(promtHandler)
        {

            // Both thread fields are still null in a new instance, so each constructor call starts
            // both threads.
            if (alarmThread == null)
            {
                alarmThread = new Thread(new ThreadStart(this.AlarmWorker));
                alarmThread.IsBackground = true;
                alarmThread.Start();
            }

            if (sendPromtThread == null)
            {
                sendPromtThread = new Thread(new ThreadStart(this.SendPromtWorker));
                sendPromtThread.IsBackground = true;
                sendPromtThread.Start();
            }
        }

        /// <summary>
        /// Each typed sendMessage overload picks the response type for its request and delegates to
        /// _sendMessage&lt;T&gt;, which holds the shared lock for one exchange. The void overloads
        /// go through sendMessageVoid, so the reply bytes are dropped after the status checks.
        /// </summary>
        public ReadDongleInfoResponse sendMessage(ReadDongleInfoRequest request)
        {
            return _sendMessage<ReadDongleInfoResponse>(request);
        }

        public LoggerAlarmsResponse sendMessage(LoggerAlarmsRequest request) {
            return _sendMessage<LoggerAlarmsResponse>(request);
        }

        public ReadSwRevResponse sendMessage(ReadSwRevRequest request) {
            return _sendMessage<ReadSwRevResponse>(request);
        }

        public ReadRegistersBatchResponse sendMessage(ReadRegistersBatchRequest request) {
            return _sendMessage<ReadRegistersBatchResponse>(request);
        }

        public ReadScriptStateResponse sendMessage(ReadScriptStateRequest request) {
            return _sendMessage<ReadScriptStateResponse>(request);
        }
        
        public void sendMessage(StartSessionRequest request)
        {
            this.sendMessageVoid(request);
        }

        public void sendMessage(StopSession request)
        {
            this.sendMessageVoid(request);
        }
        
        public WriteScriptResponse sendMessage(WriteScriptRequest request) {
            return _sendMessage<WriteScriptResponse>(request);
        }

        public void sendMessage(AbortScriptRequest request)
        {
            this.sendMessageVoid(request);
        }

        public ReadLowAccessLevelAuthorizeResponse sendMessage(ReadLowAccessLevelAuthorizeRequest request)
        {
            return _sendMessage<ReadLowAccessLevelAuthorizeResponse>(request);
        }

        public ReadAlarmsResponse sendMessage(ReadAlarmsRequest request) {
            return _sendMessage<ReadAlarmsResponse>(request);
        }

        public WriteRegistersBatchResponse sendMessage(WriteRegistersBatchRequest request) {
            return _sendMessage<WriteRegistersBatchResponse>(request);
        }

        public void sendMessage(DisconnectRequest request)
        {
            this.sendMessageVoid(request);
        }

        public void sendMessage(WriteLoggerInfoPage request)
        {
            this.sendMessageVoid(request);
        }

        public void sendMessage(ConnectRequest request)
        {
            this.sendMessageVoid(request);
        }

        public void sendMessage(WriteAlarmFlagsRequest request)
        {
            this.sendMessageVoid(request);
        }

        public ReadUnreadedSwitches sendMessage(ReadUnreadedSwitchesRequest request) {
            return _sendMessage<ReadUnreadedSwitches>(request);
        }

        /// <summary>
        /// The node-addressed overloads go through the retrying sendMessageToNode&lt;T&gt;. TxPower
        /// is passed by ref because the retry loop can raise it, and the caller then sees the
        /// raised level.
        /// </summary>
        public ReadLogInfoResponsePage1_5 sendMessageToNode(AccessOption access, uint nodeSerialID, ref RFRange TxPower, ReadLogInfoRequestPage1_5 request)
        {
            return this.sendMessageToNode<ReadLogInfoResponsePage1_5>(access, nodeSerialID, ref TxPower, request);
        }

        public ReadDataLogResponse sendMessageToNode(AccessOption access, uint nodeSerialID, ref RFRange TxPower, ReadDataLogRequest request)
        {
            return this.sendMessageToNode<ReadDataLogResponse>(access, nodeSerialID, ref TxPower, request);
        }

        public ReadLogInfoResponsePage1_2 sendMessageToNode(AccessOption access, uint nodeSerialID, ref RFRange TxPower, ReadLogInfoRequestPage1_2 request)
        {
            return this.sendMessageToNode<ReadLogInfoResponsePage1_2>(access, nodeSerialID, ref TxPower, request);
        }

        public RFTasks sendMessageToNode(AccessOption access, uint nodeSerialID, ref RFRange TxPower, ReadLogInfoRequest request)
        {
            return this.sendMessageToNode<RFTasks>(access, nodeSerialID, ref TxPower, request);
        }

        /// <summary>
        /// Goes through sendMessageToNodeVoid, so this request gets the wake-up and retries but
        /// returns no parsed reply.
        /// </summary>
        public void sendMessageToNode(AccessOption access, uint nodeSerialID, ref RFRange TxPower, NakidkaRequest request)
        {
            this.sendMessageToNodeVoid(access, nodeSerialID, ref TxPower, request);
        }
        
        /// <summary>
        /// Sends a Nakidka request to the dongle with no node wake-up and no retries. The Sleep
        /// requests sent in this class all go through this overload.
        /// </summary>
        public void sendMessage(NakidkaRequest request)
        {
            this.sendMessageVoid(request);
        }
        
        public ExecuteScriptResponse sendMessage(ExecuteScriptRequest request) {
            return _sendMessage<ExecuteScriptResponse>(request);
        }

        /// <summary>
        /// Uses ReadLoggerDataResponse as T only to select the branch of sendMessageToNode that
        /// sends without parsing. That branch leaves the result null, so nothing is returned and no
        /// battery sample is stored.
        /// </summary>
        public void sendMessageToNodeVoid(AccessOption access, uint nodeSerialID, ref RFRange TxPower, BaseRequest request)
        {
            this.sendMessageToNode<ReadLoggerDataResponse>(access, nodeSerialID, ref TxPower, request);
        }

        private void StopSession() {
            StopSession request = new StopSession();
            sendMessage(request);
        }

        /// <summary>
        /// Stops any open session before starting a new one. The two requests take the shared lock
        /// one after the other; they are not held together as one locked pair.
        /// </summary>
        public void StartNewSession() {
            StopSession();
            StartSessionRequest request = new StartSessionRequest();

            sendMessage(request);
        }

        /// <summary>
        /// Runs a fixed sequence: a Sleep request whose failure is ignored, a fresh session, an
        /// ExecuteScript with a wake-up duration, then repeated ExecuteScript calls with duration 0
        /// until one succeeds. It throws TimeoutException after six failed repeats. A success
        /// records the reply's AlarmTimeStamp for Sync.
        /// </summary>
        public void wakeUpNode(ref RFRange TxPower, uint nodeSerialId, AccessOption access) {
            try
            {
                // The Sleep is sent straight to the dongle. Any exception from it is swallowed and
                // the sequence continues.
                NakidkaRequest sleepRequest = new NakidkaRequest();
                sleepRequest.NodeSerialID = nodeSerialId;
                sleepRequest.Group = 0;
                sleepRequest.PrescriptParam = 0;
                sleepRequest.PrescriptCommand = PrescriptCommand.Sleep;
                sendMessage(sleepRequest);
            }
            catch (Exception) { }

            StartNewSession();
            // The default wake-up duration is 4, and a node that answered less than ten minutes
            // ago gets 1. Example: a last answer 3 minutes ago gives TotalMinutes 3, so the script
            // runs with 1.
            byte interval = 4;
            TimeSpan sinceLastAnswer;
            if (nodesLastAnswers.ContainsKey(nodeSerialId))
            {
                sinceLastAnswer = (DateTime.Now - nodesLastAnswers[nodeSerialId]);
                if (sinceLastAnswer.TotalMinutes < 10)
                {
                    interval = 1;
                }
            }

            ExecuteScriptRequest request = new ExecuteScriptRequest();
            request.NodeSerialID = nodeSerialId;
            request.WakeUpDuretionSec = interval;
            request.Range = TxPower;
            // Without access options the request keeps its default credential fields.
            if (access != null)
            {
                request.DomPass = access.DomPass;
                request.DomainOrPassword = access.passwordHash;
            }
            // The reply to this first call is discarded. Any exception from it is not caught here
            // and leaves wakeUpNode.
            sendMessage(request);


            // This wait throws a plain Exception if the script is not idle within ten seconds, and
            // that exception also leaves wakeUpNode.
            WaitForScriptComplete();

            // retries counts down from 5 to 0, which gives six attempts. The sixth failure leaves
            // it at -1, which ends the loop and leads to the TimeoutException below.
            int retries = 5;
            while (retries >= 0)
            {
                try
                {
                    request.WakeUpDuretionSec = 0;
                    ExecuteScriptResponse r = sendMessage(request);
                    // A null reply, such as one shorter than three bytes, skips the timestamp
                    // update but still ends the loop as a success.
                    if (r != null) {
                        if (!nodesSecurityTimestamps.ContainsKey(nodeSerialId))
                        {
                            nodesSecurityTimestamps.Add(nodeSerialId, r.AlarmTimeStamp);
                        }
                        else
                        {
                            nodesSecurityTimestamps[nodeSerialId] = r.AlarmTimeStamp;
                        }
                    }

                    WaitForScriptComplete();
                    break;
                }
                catch
                {
                    // Any exception in an attempt, including a script wait that gives up, costs
                    // one retry after a 50 ms pause.
                    retries--;
                    Thread.Sleep(50);
                    continue;
                }
            }
            if (retries < 0)
            {
                throw new TimeoutException();
            }
        }

        /// <summary>
        /// Runs one exchange under the static lock and drops the reply bytes. Status errors still
        /// come out of _sendMessage as exceptions.
        /// </summary>
        public void sendMessageVoid(BaseRequest request)
        {
            lock (Locker)
            {
                this._sendMessage(request);
            }
        }

        /// <summary>
        /// Returns the address of the first interface, in enumeration order, that is up and has a
        /// six-byte physical address. If none qualifies it returns six zero bytes, so callers can
        /// always append exactly six bytes.
        /// </summary>
        private static byte[] GetMacAddress()
        {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.OperationalStatus == OperationalStatus.Up)
                {
                    PhysicalAddress address = adapter.GetPhysicalAddress();
                    if (address != null)
                    {
                        byte[] addressBytes = address.GetAddressBytes();
                        if (addressBytes.Length == 6)
                        {
                            return addressBytes;
                        }
                    }
                }
            }
            return new byte[6];
        }

        /// <summary>
        /// Performs one raw exchange: it builds a frame of nonce plus request bytes padded to 15,
        /// sends it, trims and pads the reply, and turns the status byte into exceptions. It
        /// returns null when the device gives nothing or the trimmed reply is shorter than three
        /// bytes. It takes no lock of its own; its callers here hold Locker around it.
        /// </summary>
        private List<byte> _sendMessage(BaseRequest request)
        {
            try
            {
                byte CurrentNonce;
                // The nonce has its own lock, so each increment and read happens as one step even
                // for callers outside Locker.
                lock (nonceLocker)
                {
                    // The nonce cycles through 1 to 254 and never takes the value 27. From 26 it
                    // steps to 27 and is set to 28; from 254 it steps to 255 and is set back to 1.
                    // A value of 0 could only come from overflow past 255, which is never stored.
                    nonce++;
                    switch (nonce)
                    {
                        case 0:
                            nonce = 1;
                            break;
                        case 255:
                            nonce = 1;
                            break;
                        case 27:
                            nonce = 0x1C;
                            break;
                    }
                    CurrentNonce = nonce;
                }

                // True means the exchange is written to the GUI log. The request types below are
                // left out of that log, which keeps the periodic requests of AlarmWorker and the
                // wake-up scripts out of it.
                bool no_gui_log = true;
                if (request is ReadScriptStateRequest)
                {
                    no_gui_log = false;
                }
                if (request is ReadAlarmsRequest)
                {
                    no_gui_log = false;
                }
                if (request is ReadSwRevRequest)
                {
                    no_gui_log = false;
                }
                if (request is ReadDongleInfoRequest)
                {
                    no_gui_log = false;
                }
                if (request is ExecuteScriptRequest || request is ReadSingleRegister)
                {
                    no_gui_log = false;
                }

                // Frame layout: the nonce, then the request bytes, padded with zeros to at least
                // 15 bytes. Example: a 4-byte request gives 5 bytes, followed by 10 zeros.
                List<byte> serialized = new List<byte>();
                serialized.Add(CurrentNonce);
                serialized.AddRange(request.ToBytes());

                while (serialized.Count < 15)
                {
                    serialized.Add(0);
                }
                if (no_gui_log)
                {
                    BroadcastSender.LogToGui.Write("Sending to port: " + request.GetType()?.ToString() + "    " + BaseRequest.ToHexString(serialized.ToArray()));
                }

                // serialized[1] is the first byte produced by request.ToBytes(), which is passed to
                // the device as the command byte next to the nonce.
                List<byte> bytes = device.SendMessage(CurrentNonce, serialized[1], serialized);
                
                if (bytes == null)
                {
                    return null;
                }

                // For ReadSwRevRequest only, the six host MAC bytes are appended at the tail of
                // the reply.
                if (request is ReadSwRevRequest)
                {
                    byte[] MacAddress = GetMacAddress();
                    bytes.AddRange(MacAddress);
                }

                // The first reply byte is dropped; after that, bytes[1] is the status byte checked
                // below.
                bytes.RemoveAt(0);
                if (bytes.Count < 3)
                {
                    return null;
                }

                if (no_gui_log)
                {
                    BroadcastSender.LogToGui.Write("Received bytes: " + BaseRequest.ToHexString(bytes.ToArray()));
                }
                // Padding to 16 makes sure bytes[10], read by _sendMessage<T>, always exists, and
                // leaves at least one byte after the 15 bytes it removes.
                while (bytes.Count < 16)
                {
                    bytes.Add(0);
                }

                // A low-voltage status raises LowBatteryException, which sendMessageToNode answers
                // with a Sleep and a long pause. The sleeping, CRC and most other error statuses
                // become TimeoutException, which its retry loop treats as one failed attempt.
                if (bytes[1] == (byte)RFError.LowVoltage)
                {
                    throw new LowBatteryException();
                }
                else if (bytes[1] == (byte)RFError.IsSleeping)
                {
                    throw new TimeoutException();
                }
                else if (bytes[1] == (byte)RFError.RF_CRC_Error)
                {
                    throw new TimeoutException();
                }
                else if (bytes[1] == (byte)RFError.Timeout_Else)
                {
                    // A LoggerAlarmsRequest accepts this status and returns its bytes.
                    if (!(request is LoggerAlarmsRequest))
                    {
                        throw new TimeoutException();
                    }
                }
                else if (bytes[1] == (byte)RFError.UnknownCommand)
                {
                    // A Nakidka StopOrRun with parameter 0 that gets an unknown-command status is
                    // accepted, and its bytes are returned.
                    bool ignore = false;
                    if (request is NakidkaRequest)
                    {
                        NakidkaRequest request_nakir = (NakidkaRequest)request;
                        if (request_nakir.PrescriptCommand == PrescriptCommand.StopOrRun && request_nakir.PrescriptParam == 0)
                        {
                            ignore = true;
                        }
                    }
                    if (!ignore)
                    {
                        throw new TimeoutException();
                    }
                }
                else if (bytes[1] == (byte)RFError.IncorrectParameters)
                {
                    // Like every exception other than TimeoutException and LowBatteryException,
                    // this one is rethrown by the catch below as a plain TimeoutException.
                    throw new Exception("Dongle answer: Illegal parameters on " + request.ToString());
                }
                else
                {
                    // A ReadDongleInfoRequest turns every nonzero status into null, so AlarmWorker
                    // gets no dongle info for that cycle.
                    if (bytes[1] == (byte)RFError.DeviceWithSerialNotFound && request is ReadDongleInfoRequest)
                    {
                        return null;
                    }

                    if (bytes[1] != (byte)0x00)
                    {
                        if (request is ReadDongleInfoRequest)
                        {
                            return null;
                        }
                        // Any other nonzero status fails, except for a LoggerAlarmsRequest, whose
                        // bytes are returned unchanged.
                        if (!(request is LoggerAlarmsRequest))
                        {
                            if (no_gui_log)
                            {
                                BroadcastSender.LogToGui.Write(string.Format("!!!!!!!!!!! Received error = 0x{0:X}", bytes[1]));
                            }
                            throw new TimeoutException("RF Node error : " + bytes[1]); 
                        }
                    }
                }
                return bytes;
            }
            catch (TimeoutException e)
            {
                // Timeout and low-battery exceptions keep their type. Every other failure,
                // including device and serializer errors, becomes a TimeoutException, so callers
                // only need to handle these two types.
                throw e;
            }
            catch (LowBatteryException e)
            {
                throw e;
            }
            catch (Exception)
            {
                throw new TimeoutException();
            }
        }

        /// <summary>
        /// Wraps data in a frame that starts with 27,2 and ends with 27,3. A lone 27 is written as
        /// 27,4, a pair 27,27 as 27,5, and every other byte is copied. Example: {1,27,27,27,2}
        /// gives 27,2,1,27,5,27,4,2,27,3.
        /// </summary>
        public static List<byte> EncodeMessageOld(IEnumerable<byte> data) {

            List<byte> buffer = new List<byte>();
            buffer.Add(27);
            buffer.Add(2);

            // Empty data gives an empty frame, and a last 27 has no byte after it to look at.
            var e = data.GetEnumerator();
            bool more = e.MoveNext();

            bool needsNext = false;
            while (more)
            {
                needsNext = true;
                if (e.Current == 27)
                {
                    // Reads one byte ahead to tell a pair from a lone 27.
                    more = e.MoveNext();
                    if (more && e.Current == 27)
                    {
                        buffer.Add(27);
                        buffer.Add(5);
                    }
                    else
                    {
                        buffer.Add(27);
                        buffer.Add(4);
                        // The byte just read ahead is not the second 27 of a pair. It is handled
                        // on the next pass of the loop, so it is not skipped.
                        needsNext = false;
                    }
                }
                else
                {
                    buffer.Add(e.Current);
                }
                // After a copied byte or a 27,27 pair the loop advances here; the lone-27 case has
                // already advanced.
                if (needsNext) { if (!e.MoveNext()) break; }
            }

            buffer.Add(27);
            buffer.Add(3);
            return buffer;
            
        }

        /// <summary>
        /// Static, so all instances share one sequence. It is written only under nonceLocker.
        /// </summary>
        private static byte nonce = 0;
        /// <summary>
        /// A static lock that allows only one request/reply exchange with the device at a time,
        /// across every instance and thread.
        /// </summary>
        private static readonly object Locker = new object();
        private static object nonceLocker = new object();
        
        /// <summary>
        /// Raised for the low-voltage status. _sendMessage lets it through with its own type, so
        /// sendMessageToNode can handle it separately from timeouts.
        /// </summary>
        public class LowBatteryException : Exception
        {
            public LowBatteryException()
            {
            }
        }
        /// <summary>
        /// Shared source of the random pause used in the post-reset polling of sendMessageToNode.
        /// </summary>
        static Random rnd = new Random();
        /// <summary>
        /// Parses one exchange into T while holding Locker. Byte 10 of the padded reply carries the
        /// battery impedance in its low four bits. The first 15 bytes are removed before parsing,
        /// so T is read from byte 15 onward. Example: byte 10 = 0x2B gives impedance 11.
        /// </summary>
        public T _sendMessage<T>(BaseRequest request)
            where T : BaseRequest
        {
            lock (Locker)
            {
                List<byte> bytes = _sendMessage(request);
                if (bytes == null)
                {
                    return null;
                }

                byte error = bytes[10];
                bytes.RemoveRange(0, 15);

                T response = BaseRequest.fromBytes<T>(bytes.ToArray(), 0);
                if (response is RFMessageFromNode)
                {
                    (response as RFMessageFromNode).BatteryImpedance = (BatteryImpedanceType)(error & 15);
                }

                return response;
            }
        }

        /// <summary>
        /// Polls the dongle's script state until it reads Idle, every 300 ms while busy, for up to
        /// ten seconds. A null state also counts as done. A failed poll is swallowed and repeated
        /// without a pause. After ten seconds it throws a plain Exception.
        /// </summary>
        public void WaitForScriptComplete()  {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            ReadScriptStateRequest read_state = new ReadScriptStateRequest();
            do
            {
                try
                {
                    ReadScriptStateResponse phase = sendMessage(read_state);
                    if (phase == null)
                    {
                        return;
                    }

                    if (phase.Script != ClassesUsb.ScriptState.Idle)
                    {
                        Thread.Sleep(300);
                    }
                    else
                    {
                        return;
                    }
                }
                catch (Exception)
                {
                }
            } while (sw.ElapsedMilliseconds <= 10000);

            throw new Exception("Gateway is not responding.");
        }

        
        /// <summary>
        /// Sends one node request with recovery. An attempt may first reset the link and wake the
        /// node, then it waits for the script to go idle and sends, repeating the send once
        /// straight away on a timeout or size error. Each failed attempt raises retryCount, and the
        /// method gives up once retryCount passes 20. A plain Exception, such as the one
        /// WaitForScriptComplete throws, is not caught and leaves the method.
        /// </summary>
        public T sendMessageToNode<T>(AccessOption access, uint nodeSerialID, ref RFRange TxPower, BaseRequest request)
            where T : RFMessageFromNode
        {
            // Clears any earlier cancellation at the start of each call.
            isCancelRequested = false;
            T ret = null;

            bool retry= false;
            bool reset_connect = false;

            int retryCount = 0;
            do
            {
                retry = false;

                // Power steps up one level at failure counts 6, 8, 9 and 10; Extreme, or any level
                // not listed, stays as it is. Example: starting at Low, attempt 7 uses Medium,
                // attempt 9 High, attempt 10 VeryHigh and attempt 11 Extreme.
                if ((retryCount == 6) || (retryCount == 8) ||
                    (retryCount == 9) || (retryCount == 10))
                {
                    switch (TxPower)
                    {
                        case RFRange.Low:
                            TxPower = RFRange.Medium;
                            break;
                        case RFRange.Medium:
                            TxPower = RFRange.High;
                            break;
                        case RFRange.High:
                            TxPower = RFRange.VeryHigh;
                            break;
                        case RFRange.VeryHigh:
                            TxPower = RFRange.Extreme;
                            break;
                    }
                }

                // The first attempt goes straight to the send. The link is reset and the node
                // woken before attempts 2, 7 and 11, and after every low-battery failure. The flag
                // is cleared only after wakeUpNode returns, so a failed wake-up is tried again on
                // the next attempt.
                if ((retryCount == 1) || (retryCount == 6) || (retryCount == 10))
                {
                    reset_connect = true;
                }

                // A wake-up that times out or meets a low battery is a failed attempt like any
                // other, so it is inside the try whose handlers retry.
                try
                {
                    if (reset_connect)
                    {
                        // Lets any running script finish before the firmware query.
                        WaitForScriptComplete();
                        try
                        {
                            // The firmware check and the switch polling are best effort: their
                            // failures are swallowed by the empty catch below, and the wake-up
                            // still follows.
                            ReadSwRevRequest rf_sw_request = new ReadSwRevRequest();
                            ReadSwRevResponse rf_sw = sendMessage(rf_sw_request);

                            bool hasOptimizedBootFlow = false;
                            // A revision above 2014, or 2014 with build 5 or later, gets the extra
                            // wait. Example: revision 2014 with build 4 skips it.
                            if (rf_sw.FirmwareRevision.ToInt() > 2014) { hasOptimizedBootFlow = true; }
                            else if (rf_sw.FirmwareRevision.ToInt() == 2014 && rf_sw.FirmwareBuildNumber >= 5) { hasOptimizedBootFlow = true; }

                            if (hasOptimizedBootFlow)
                            {
                                Stopwatch sw = new Stopwatch();
                                sw.Start();
                                // Polls for up to ten seconds until both SINCE_RPLY and SINCE_RQ
                                // exceed 5, pausing between polls for a random 0 to 390 ms in 10
                                // ms steps.
                                while (sw.ElapsedMilliseconds < 10000)
                                {
                                    ReadUnreadedSwitchesRequest reset_request = new ReadUnreadedSwitchesRequest();
                                    ReadUnreadedSwitches reset_reply = sendMessage(reset_request);

                                    if ((reset_reply.SINCE_RPLY > 5) && (reset_reply.SINCE_RQ > 5))
                                    {
                                        break;
                                    }
                                    Thread.Sleep(rnd.Next(40) * 10);
                                }
                                sw.Stop();
                            }
                        }
                        catch
                        {
                            
                        }

                        // A TimeoutException or LowBatteryException from the wake-up is handled by
                        // the catches below like any failed send.
                        wakeUpNode(ref TxPower, nodeSerialID, access);
                        reset_connect = false;
                    }

                    // A T of ReadLoggerDataResponse marks a send without a parsed reply, so ret
                    // stays null on this path.
                    if (typeof(T) == typeof(ReadLoggerDataResponse))
                    {
                        try
                        {
                            WaitForScriptComplete();
                            sendMessageVoid(request);
                        }
                        catch (BinarySerializer.WrongMessageSizeException) {
                            // A size mismatch or timeout gets one immediate repeat after another
                            // script wait. If the repeat fails too, the outer handlers count the
                            // attempt as failed.
                            WaitForScriptComplete();
                            sendMessageVoid(request);
                        }
                        catch (TimeoutException _e)
                        {
                            WaitForScriptComplete();
                            sendMessageVoid(request);
                        }
                    }
                    else
                    {
                        try
                        {
                            WaitForScriptComplete();
                            ret = (T)_sendMessage<T>(request);
                        }
                        catch (BinarySerializer.WrongMessageSizeException)
                        {
                            WaitForScriptComplete();
                            ret = (T)_sendMessage<T>(request);
                        }
                        catch (TimeoutException _e)
                        {
                            WaitForScriptComplete();
                            ret = (T)_sendMessage<T>(request);
                        }
                        // No reply, or one under three bytes, is a failed attempt like a timeout.
                        if (ret == null)
                        {
                            throw new TimeoutException();
                        }

                    }

                }
                catch (BinarySerializer.WrongMessageSizeException e)
                {
                    // Size mismatches and timeouts only pause for 50 ms. The power and reset
                    // changes follow from the new retryCount on the next pass.
                    retry = true;
                    retryCount++;
                    Thread.Sleep(50);
                }
                catch (TimeoutException e)
                {
                    retry = true;
                    retryCount++;
                    Thread.Sleep(50);
                }
                catch (LowBatteryException e)
                {
                    // A low-battery answer forces a reset and wake-up on the next attempt. Before
                    // that, the node is sent a Sleep, whose failure is ignored, and the loop
                    // pauses for five seconds.
                    retry = true;
                    retryCount++;
                    reset_connect = true;
                    try
                    {
                        NakidkaRequest newrequest = new NakidkaRequest();
                        newrequest.NodeSerialID = nodeSerialID;
                        newrequest.Group = 0;
                        newrequest.PrescriptParam = 0;
                        newrequest.PrescriptCommand = ClassesUsb.PrescriptCommand.Sleep;
                        sendMessage(newrequest);
                    }
                    catch (Exception) { }
                    Thread.Sleep(5000);
                }

                // Checked after each pass: the 21st failure makes retryCount 21 and ends the loop
                // with this exception.
                if (retryCount > 20)
                {
                    throw new TimeoutException("Logger is unavailable.");
                }
            } while (retry);

            // Recorded on every success, including sends without a parsed reply. wakeUpNode reads
            // this value to choose the wake-up duration.
            nodesLastAnswers[nodeSerialID] = DateTime.Now;
            // Only parsed replies add a battery sample: the UTC time and the impedance taken from
            // byte 10 of the reply.
            if (ret != null)
            {
                lock (BatteryImpedanceHistory)
                {
                    if (!BatteryImpedanceHistory.ContainsKey(nodeSerialID)) {
                        BatteryImpedanceHistory[nodeSerialID] = new Queue<KeyValuePair<DateTime, int>>();
                    }
                    BatteryImpedanceHistory[nodeSerialID].Enqueue(new KeyValuePair<DateTime, int>(DateTime.UtcNow, (int)ret.BatteryImpedance));
                    
                }
            }

            return ret;
        }
        /// <summary>
        /// Static per-node queues of (UTC time, impedance) samples. Every access locks the
        /// dictionary itself. Samples are removed only by Sync's Clear, so they build up between
        /// Syncs.
        /// </summary>
        private static Dictionary<uint, Queue<KeyValuePair<DateTime, int>>> BatteryImpedanceHistory = new Dictionary<uint, Queue<KeyValuePair<DateTime, int>>>();

        /// <summary>
        /// Builds a ReadLoggerStateInfoResponse that holds only the fields listed in
        /// requestedFields. The base registers, logger state and current task page are read
        /// whatever is requested. It also rewrites a lagging node clock, queues info-page prompts
        /// when the caller's info timestamp differs from the node's, re-reads access rights when
        /// the security timestamp differs, and ends by sending the node a Sleep.
        /// </summary>
        private ReadLoggerStateInfoResponse Sync(uint serialNumber,
                                                    ref RFRange TXPower,
                                                    AccessOption access,
                                                    ReplyDescriptor[] requestedFields,
                                                    DateTime userInfoTimeStamp,
                                                    DateTime userACSTimestamp,
                                                    uint reqDomain, 
                                                    uint reqPass1,
                                                    uint reqPass2,
                                                    uint reqPass3,
                                                    uint reqPass4) {
            // Clearing the history first means the battery average below covers only samples
            // recorded after this point.
            lock (BatteryImpedanceHistory)
            {
                if (BatteryImpedanceHistory.ContainsKey(serialNumber))
                {
                    BatteryImpedanceHistory[serialNumber].Clear();
                }
            }
            ReadLoggerStateInfoResponse retv = new ReadLoggerStateInfoResponse();
            #region read base info

            // TXPower is passed by ref to each Send helper, so whatever level comes back is used
            // for the reads that follow.
            ReadBaseRegistersResponse baseRegisters = ReadBaseRegistersRequest.Send(this, access, ref TXPower, serialNumber);

            // Each field is looked up in requestedFields with a linear Array.IndexOf. Fields not
            // listed are still read from the node but left out of the result.
            if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_SW_REV) > -1) {
                retv.AddFieldValue(ReplyDescriptor.FLD_SW_REV, baseRegisters.SoftwareRevision);
            }
            if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_HW_REV) > -1) {
                retv.AddFieldValue(ReplyDescriptor.FLD_HW_REV, baseRegisters.HardwareRevision);
            }
            if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_RSSI) > -1) {
                retv.AddFieldValue(ReplyDescriptor.FLD_RSSI, baseRegisters.RSSI);
            }
            if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_BOOT_REV) > -1) {
                retv.AddFieldValue(ReplyDescriptor.FLD_BOOT_REV, baseRegisters.BootloaderRevision);
            }
            if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_NODE_TYPE) > -1) {
                retv.AddFieldValue(ReplyDescriptor.FLD_NODE_TYPE, baseRegisters.Type);
            }

            #endregion

            #region read more base info

            LoggerStateInfoResponse loggerState = ReadLoggerStateInfoRequest.Send(this, access, ref TXPower, serialNumber);

            if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_LOGSTAT) > -1) {
                retv.AddFieldValue(ReplyDescriptor.FLD_LOGSTAT, loggerState.LogStat);
            }
            
            if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_BVOLT) > -1) {
                retv.AddFieldValue(ReplyDescriptor.FLD_BVOLT, loggerState.Bvolt);
            }
            if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_PAGES) > -1) {
                retv.AddFieldValue(ReplyDescriptor.FLD_PAGES, loggerState.Pages);
            }
            if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_TIME) > -1) {
                retv.AddFieldValue(ReplyDescriptor.FLD_TIME, loggerState.NodeTime);
            }
            
            if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_SNS1_VAL) > -1) {
                retv.AddFieldValue(ReplyDescriptor.FLD_SNS1_VAL, loggerState.Sensor1.Value);
            }
            if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_SNS2_VAL) > -1) {
                retv.AddFieldValue(ReplyDescriptor.FLD_SNS2_VAL, loggerState.Sensor2.Value);
            }
            if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_SNS3_VAL) > -1) {
                retv.AddFieldValue(ReplyDescriptor.FLD_SNS3_VAL, loggerState.Sensor3.Value);
            }

            
            if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_SNS1_DESCR) > -1) {
                retv.AddFieldValue(ReplyDescriptor.FLD_SNS1_DESCR, new ReplyDescriptorFLD_SNS1_DESCR(loggerState.Sensor1.Type, loggerState.Sensor1.Format));
            }

            if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_SNS2_DESCR) > -1) {
                retv.AddFieldValue(ReplyDescriptor.FLD_SNS2_DESCR, new ReplyDescriptorFLD_SNS1_DESCR(loggerState.Sensor2.Type, loggerState.Sensor2.Format));
            }

            if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_SNS3_DESCR) > -1) {
                retv.AddFieldValue(ReplyDescriptor.FLD_SNS3_DESCR, new ReplyDescriptorFLD_SNS1_DESCR(loggerState.Sensor3.Type, loggerState.Sensor3.Format));
            }
            

            if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_INFO_TIMESTAMP) > -1) {
                retv.AddFieldValue(ReplyDescriptor.FLD_INFO_TIMESTAMP, loggerState.InfoTimeStamp);
            }
            if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_RF_REPORTS) > -1) {
                retv.AddFieldValue(ReplyDescriptor.FLD_RF_REPORTS, loggerState.ReportDescription);
            }

            #endregion

            #region handle FLD_ORRV_BATT battery impedance level request
            
            // Averages the samples for this node, clamps the result to 0..15 and truncates it to a
            // byte; with no samples it is 0. Example: samples 3, 4 and 4 average 3.67, so ORRV is
            // 3.
            BatteryImpedanceLevel bi = new BatteryImpedanceLevel();
            double batteryImpLevel = 0;

            lock (BatteryImpedanceHistory)
            {
                int cnt_batteryImpLevels = 0;
                if (BatteryImpedanceHistory.ContainsKey(serialNumber))
                {
                    foreach (var d in BatteryImpedanceHistory[serialNumber])
                    {
                        batteryImpLevel += d.Value;
                        cnt_batteryImpLevels++;
                    }
                }
                if (cnt_batteryImpLevels > 0)
                {
                    batteryImpLevel /= cnt_batteryImpLevels;
                }
            }
            if (batteryImpLevel > 15) batteryImpLevel = 15;
            if (batteryImpLevel < 0) batteryImpLevel = 0;
            bi.ORRV = (byte)batteryImpLevel;

            if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_ORRV_BATT) > -1)
            {
                retv.AddFieldValue(ReplyDescriptor.FLD_ORRV_BATT, bi);
            }

            #endregion
            #region Node time
            DateTime utcNow = DateTime.UtcNow;
            DateTime node_time = loggerState.NodeTime;
            TimeSpan clockLag = utcNow - node_time.ToUniversalTime();
            // Counts as an alarm when either of the two low LogStat bits is set. The clock is
            // rewritten only when neither bit is set.
            bool alarm = (loggerState.LogStat & 0x3) != 0;
            // Node time is compared in UTC, and a lag of more than six days triggers a write of
            // the local current time. Example: a node clock 7 days behind gives TotalDays 7, so it
            // is rewritten unless an alarm bit is set.
            if (clockLag.TotalDays > 6 && !alarm)
            {
                var req2 = ClassesUsb.WriteNodeTime.Send(this, access, ref TXPower, serialNumber, DateTime.Now);
                if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_TIME) > -1)
                {
                    // FLD_TIME is added again, now with the time just written, after the node's
                    // own value was added above.
                    retv.AddFieldValue(ReplyDescriptor.FLD_TIME, DateTime.Now);
                }
            }
            #endregion handle FLD_TIME time request
            #region Device location
            // When the caller's info timestamp differs from the node's, three pages are read and
            // queued as separate prompts: location, comments and base info. Each prompt is tagged
            // with the node's InfoTimeStamp.
            if (userInfoTimeStamp != loggerState.InfoTimeStamp)
            {
                // promt loaded information from logger
                ReadLoggerStateInfoResponseUpdateLocationPromt ret = new ReadLoggerStateInfoResponseUpdateLocationPromt();
                ret.Serial = serialNumber;
                ret.InfoTimeStamp = loggerState.InfoTimeStamp;
                ret.Data = ClassesUsb.ReadLogInfoRequest.Send(this, access, ref TXPower, serialNumber, UsbDataPages.DeviceLocation);
                // Each prompt is added under the buffer lock, which SendPromtWorker also holds
                // while it delivers.
                lock (promtBuffer)
                {
                    promtBuffer.Add(ret.ToBytes());
                }

                ReadLoggerStateInfoResponseUpdateCommentsPromt commentsPromt = new ReadLoggerStateInfoResponseUpdateCommentsPromt();
                commentsPromt.Serial = serialNumber;
                commentsPromt.InfoTimeStamp = loggerState.InfoTimeStamp;
                commentsPromt.Data = ClassesUsb.ReadLogInfoRequest.Send(this, access, ref TXPower, serialNumber, UsbDataPages.LogComments);
                lock (promtBuffer)
                {
                    promtBuffer.Add(commentsPromt.ToBytes());
                }

                ReadLoggerStateInfoResponseUpdateInfoPramsPromt infoParamsPromt = new ReadLoggerStateInfoResponseUpdateInfoPramsPromt();
                infoParamsPromt.Serial = serialNumber;
                infoParamsPromt.InfoTimeStamp = loggerState.InfoTimeStamp;
                infoParamsPromt.Data = ClassesUsb.ReadBaseInfoRequest.Send(this, access, ref TXPower, serialNumber);
                lock (promtBuffer)
                {
                    promtBuffer.Add(infoParamsPromt.ToBytes());
                }
            }
            #endregion 

            #region Run mission parameters
            // Reads the current-task page with Offset and Cnt set to 0, then parses its Dat as
            // ReadMissionInfoPage1_5.
            ReadLogInfoRequestPage1_5 missionInfoRequest = new ReadLogInfoRequestPage1_5();
            missionInfoRequest.Group = 0;
            missionInfoRequest.NodeSerialID = serialNumber;
            missionInfoRequest.TasksUDBNo = RF_UDB.CurrentLoggerTaskAndStatus;
            missionInfoRequest.Offset = 0;
            missionInfoRequest.Cnt = 0;
            // The typed sendMessageToNode either returns a response or throws, because a null
            // result is turned into a TimeoutException there.
            byte[] missionInfo = sendMessageToNode(access, serialNumber, ref TXPower, missionInfoRequest).Dat;

            ReadMissionInfoPage1_5 page_1_5 = BaseRequest.fromBytes<ReadMissionInfoPage1_5>(missionInfo, 0);
            if (page_1_5.CurrentTask != null)
            {
                // Bit 6 of LogStat carries the wrap-around setting of the current task, and
                // LogStat is added again with that bit. Example: LogStat 0x01 with wrap-around 1
                // becomes 0x41.
                loggerState.LogStat = (byte)(loggerState.LogStat | (((int)page_1_5.CurrentTask.isWrapAroundEnabled) << 6));
                if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_LOGSTAT) > -1)
                {
                    retv.AddFieldValue(ReplyDescriptor.FLD_LOGSTAT, loggerState.LogStat);
                }

                if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_SNS1_PER) > -1)
                {
                    retv.AddFieldValue(ReplyDescriptor.FLD_SNS1_PER, page_1_5.CurrentTask.Sensor1MeasurementPeriod);
                }
                if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_SNS2_PER) > -1)
                {
                    retv.AddFieldValue(ReplyDescriptor.FLD_SNS2_PER, page_1_5.CurrentTask.Sensor2MeasurementPeriod);
                }
                if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_SNS3_PER) > -1)
                {
                    retv.AddFieldValue(ReplyDescriptor.FLD_SNS3_PER, page_1_5.CurrentTask.Sensor3MeasurementPeriod);
                }
                if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_STARTTIME) > -1)
                {
                    retv.AddFieldValue(ReplyDescriptor.FLD_STARTTIME, page_1_5.CurrentTask.MissionTimeStamp);
                }
            }

            // The log counts are reported even when the page has no current task.
            if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_BATLOG_CNT) > -1) {
                retv.AddFieldValue(ReplyDescriptor.FLD_BATLOG_CNT, page_1_5.batteryLogCount);
            }
            if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_SNS1LOG_CNT) > -1) {
                retv.AddFieldValue(ReplyDescriptor.FLD_SNS1LOG_CNT, page_1_5.sensor1LogCount);
            }
            if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_SNS2LOG_CNT) > -1) {
                retv.AddFieldValue(ReplyDescriptor.FLD_SNS2LOG_CNT, page_1_5.sensor2LogCount);
            }
            if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_SNS3LOG_CNT) > -1) {
                retv.AddFieldValue(ReplyDescriptor.FLD_SNS3LOG_CNT, page_1_5.sensor3LogCount);
            }

            #endregion

            #region read security snapshot

            // Stays null when no security timestamp has been recorded for this node.
            DateTime? loggerSecurityTimeStamp = null;

            if (nodesSecurityTimestamps.ContainsKey(serialNumber))
            {
                loggerSecurityTimeStamp = nodesSecurityTimestamps[serialNumber];
            }

            // The DateTime is compared with a nullable value, so a node with no recorded timestamp
            // always counts as different and its permission registers are read.
            if ((userACSTimestamp != loggerSecurityTimeStamp)) {

                if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_DOMAIN_AR) > -1) {
                    // Each read sends the caller's check value for that register and keeps the low
                    // 16 bits of the result as Permissions. Example: a result of 0x00030005 gives
                    // 0x0005.
                    ReadSingleRegisterResponse d = ReadSingleRegister.Send(this, access, ref TXPower,  serialNumber,  RegId.RD_DOMAIN_AR,reqDomain,TempReport.API.Permissions.NoAccess);
                    retv.AddFieldValue(ReplyDescriptor.FLD_DOMAIN_AR, (TempReport.API.Permissions)(((uint)d.Result) & 0xFFFF));
                }

                if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_PASS1_AR) > -1) {
                    ReadSingleRegisterResponse d = ReadSingleRegister.Send(this, access, ref TXPower,  serialNumber,  RegId.RD_PASS_0_AR,reqPass1,TempReport.API.Permissions.NoAccess);
                    retv.AddFieldValue(ReplyDescriptor.FLD_PASS1_AR, (TempReport.API.Permissions)(((uint)d.Result) & 0xFFFF));
                }

                if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_PASS2_AR) > -1) {
                    ReadSingleRegisterResponse d = ReadSingleRegister.Send(this, access, ref TXPower,  serialNumber, RegId.RD_PASS_1_AR,reqPass2,TempReport.API.Permissions.NoAccess);
                    retv.AddFieldValue(ReplyDescriptor.FLD_PASS2_AR, (TempReport.API.Permissions)(((uint)d.Result) & 0xFFFF));
                }

                if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_PASS3_AR) > -1) {
                    ReadSingleRegisterResponse d = ReadSingleRegister.Send(this, access, ref TXPower,  serialNumber,  RegId.RD_PASS_2_AR,reqPass3,TempReport.API.Permissions.NoAccess);
                    retv.AddFieldValue(ReplyDescriptor.FLD_PASS3_AR, (TempReport.API.Permissions)(((uint)d.Result) & 0xFFFF));
                }

                if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_PASS4_AR) > -1) {
                    ReadSingleRegisterResponse d = ReadSingleRegister.Send(this, access, ref TXPower, serialNumber,  RegId.RD_PASS_3_AR,reqPass4,TempReport.API.Permissions.NoAccess);
                    retv.AddFieldValue(ReplyDescriptor.FLD_PASS4_AR, (TempReport.API.Permissions)(((uint)d.Result) & 0xFFFF));
                }
            }

            // The recorded timestamp is returned as it is, or null when none exists.
            if (Array.IndexOf<ReplyDescriptor>(requestedFields, ReplyDescriptor.FLD_ACS_TIMESTAMP) > -1) {
                retv.AddFieldValue(ReplyDescriptor.FLD_ACS_TIMESTAMP, loggerSecurityTimeStamp);
            }
            #endregion
            // Closes with a Sleep sent through the plain dongle path. Only a timeout from it is
            // ignored; any other exception leaves Sync.
            try
            {
                NakidkaRequest alarmRequest = new NakidkaRequest();
                alarmRequest.NodeSerialID = serialNumber;
                alarmRequest.Group = 0;
                alarmRequest.PrescriptParam = 0;
                alarmRequest.PrescriptCommand = ClassesUsb.PrescriptCommand.Sleep;
                sendMessage(alarmRequest);
            }
            catch (TimeoutException) { }

            return retv;
        }
        
        
        /// <summary>
        /// Every two seconds, reads the dongle's script state. When a state comes back, it turns
        /// pending alarm reports, a finish notice and logger alarms into prompts in promtBuffer.
        /// Each of the three parts has its own empty catch, so a failure in one does not stop the
        /// others. Each request takes the shared lock separately, so other threads' exchanges can
        /// run between them.
        /// </summary>
        private void AlarmWorker()
        {
            while (true)
            {
                try
                {
                    Thread.Sleep(2000);
                    ReadScriptStateRequest request = new ReadScriptStateRequest();
                    // Only an exception from this poll marks the gateway unavailable; a null state
                    // just skips the reads of this cycle.
                    ReadScriptStateResponse scriptState = sendMessage(request);
                    if (scriptState != null)
                    {
                        try
                        {
                            List<ReadAlarmsResponse> reports = new List<ReadAlarmsResponse>();
                            // Reads ReportsCount reports one at a time. A report in which any
                            // sensor type is WrongReport is left out.
                            for (int i = 0; i < scriptState.ReportsCount; i++)
                            {
                                // A report that fails or gives no answer ends the reading; the
                                // reports already read from the dongle are still passed on.
                                ReadAlarmsResponse report = null;
                                try
                                {
                                    report = sendMessage(new ReadAlarmsRequest());
                                }
                                catch { }
                                if (report == null)
                                {
                                    break;
                                }
                                if ((report.Sensor1Type != SensorType.WrongReport) &&
                                    (report.Sensor2Type != SensorType.WrongReport) &&
                                    (report.Sensor3Type != SensorType.WrongReport))
                                {
                                    reports.Add(report);
                                }
                            }
                            if (reports.Count > 0)
                            {
                                // Reports are passed on oldest first by ReportTime, whatever order
                                // the dongle gave them in.
                                reports.Sort(
                                        delegate(ReadAlarmsResponse s1, ReadAlarmsResponse s2)
                                        {
                                            return s1.ReportTime.CompareTo(s2.ReportTime);
                                        }
                                    );
                                foreach (ReadAlarmsResponse report in reports)
                                {

                                    // Each prompt is the LoggerAlarmsPromt bytes followed by one
                                    // RSSDescription block per present sensor, in sensor order. A
                                    // sensor counts as present when its type value is nonzero, and
                                    // Domain is set to 0.
                                    LoggerAlarmsPromt alarm = new LoggerAlarmsPromt();

                                    alarm.Serial = report.NodeSerialID;
                                    alarm.DongleTime = report.ReportTime;

                                    alarm.Data = new RFSerialNumberReportData();
                                    alarm.Data.Domain = 0;
                                    alarm.Data.AlarmSrc = report.AlarmSrc;
                                    alarm.Data.AlarmFlags = report.AlarmFlags;
                                    alarm.Data.Report_Description = new ReportDescription();

                                    alarm.Data.Report_Description.SNS1_PRESENT = (((int)report.Sensor1Type) != 0);
                                    alarm.Data.Report_Description.SNS2_PRESENT = (((int)report.Sensor2Type) != 0);
                                    alarm.Data.Report_Description.SNS3_PRESENT = (((int)report.Sensor3Type) != 0);


                                    List<byte> alarmBytes = new List<byte>();
                                    alarmBytes.AddRange(alarm.ToBytes());

                                    if (alarm.Data.Report_Description.SNS1_PRESENT)
                                    {
                                        RSSDescription d = new RSSDescription();
                                        d.Type = report.Sensor1Type;
                                        d.Format = report.Sensor1Format;
                                        d.Value = report.Sensor1Value;
                                        alarmBytes.AddRange(d.ToBytes());
                                    }
                                    if (alarm.Data.Report_Description.SNS2_PRESENT)
                                    {
                                        RSSDescription d = new RSSDescription();
                                        d.Type = report.Sensor2Type;
                                        d.Format = report.Sensor2Format;
                                        d.Value = report.Sensor2Value;
                                        alarmBytes.AddRange(d.ToBytes());
                                    }
                                    if (alarm.Data.Report_Description.SNS3_PRESENT)
                                    {
                                        RSSDescription d = new RSSDescription();
                                        d.Type = report.Sensor3Type;
                                        d.Format = report.Sensor3Format;
                                        d.Value = report.Sensor3Value;
                                        alarmBytes.AddRange(d.ToBytes());
                                    }

                                    lock (promtBuffer)
                                    {
                                        promtBuffer.Add(alarmBytes.ToArray());
                                    }
                                }
                            }
                        }
                        catch { }

                        try
                        {
                            ReadSwRevRequest rf_sw_request = new ReadSwRevRequest();
                            ReadSwRevResponse rf_sw = sendMessage(rf_sw_request);

                            bool hasOptimizedBootFlow = false;
                            // The finish notice needs a revision above 2014, or 2014 with build 7
                            // or later, a higher build than the 5 that sendMessageToNode checks
                            // for.
                            if (rf_sw.FirmwareRevision.ToInt() > 2014) { hasOptimizedBootFlow = true; }
                            else if (rf_sw.FirmwareRevision.ToInt() == 2014 && rf_sw.FirmwareBuildNumber >= 7) { hasOptimizedBootFlow = true; }

                            if (hasOptimizedBootFlow)
                            {
                                ReadDongleInfoResponse dongleInfo = ReadDongleInfoRequest.Send(this);
                                if (dongleInfo != null)
                                {
                                    // Queues the dongle's serial, mission timestamp and page, with
                                    // the host's local time as DongleTime.
                                    LoggerFinishWorkPromt promt = new LoggerFinishWorkPromt();
                                    promt.Serial = dongleInfo.SerialNumber;
                                    promt.DongleTime = DateTime.Now;
                                    promt.MissionTimeStamp = dongleInfo.MissionTimeStamp;
                                    promt.Page = dongleInfo.Page;
                                    lock (promtBuffer)
                                    {
                                        promtBuffer.Add(promt.ToBytes());
                                    }
                                }
                            }
                        }
                        catch { }

                        try
                        {
                            // Logger alarms are read only when the script state reports some. The
                            // reply becomes a clear prompt carrying the alarm's serial, time,
                            // flags and source.
                            if (scriptState.AlarmsCount > 0)
                            {
                                LoggerAlarmsResponse loggerAlarms = sendMessage(new LoggerAlarmsRequest());
                                if (loggerAlarms != null)
                                {
                                    LoggerAlarmsClearPromt promt = new LoggerAlarmsClearPromt();
                                    promt.Serial = loggerAlarms.SerialNumber;
                                    promt.DongleTime = loggerAlarms.AlarmTimeStamp;
                                    promt.AlarmFlags = loggerAlarms.AlarmFlags;
                                    promt.AlarmSrc = loggerAlarms.AlarmSrc;
                                    lock (promtBuffer)
                                    {
                                        promtBuffer.Add(promt.ToBytes());
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                    // Reached after any cycle whose script-state poll did not throw, whatever the
                    // inner parts did.
                    _IsAvailable = true;
                }
                catch
                {
                    // After a failed poll the loop waits one extra second before the next
                    // two-second sleep.
                    _IsAvailable = false;
                    Thread.Sleep(1000);
                }    
            }
        }
        
        /// <summary>
        /// Reports the device's own availability, whatever the mac is.
        /// </summary>
        public override bool IsAvailable(string mac) {
            return device.IsAvailable();
        }

        /// <summary>
        /// Routes a decoded host frame by the command byte at index 1. Password requests and
        /// unrecognised commands go to the device unchanged, under Locker. Command 0x45 frames are
        /// parsed as a BatchRequest and carried out as node operations. Every branch drops the
        /// first byte of what it returns, and batch replies are built locally from a final Sync
        /// rather than from a device answer.
        /// </summary>
        public override List<byte> SendMessage(string mac, List<byte> decodedMessage)
        {
            if (decodedMessage[1] == (byte)UsbCommand.PasswordRequest) {
                
                List<byte> checksum_bytes;
                // The shared lock keeps this exchange apart from the alarm poller's.
                lock (Locker)
                {
                    checksum_bytes = device.SendMessage(decodedMessage[0], decodedMessage[1], decodedMessage);
                }
                if (checksum_bytes == null)
                {
                    return null;
                }

                // Password request replies get the six host MAC bytes appended before their first
                // byte is removed.
                byte[] MacAddress = GetMacAddress();
                checksum_bytes.AddRange(MacAddress);
                checksum_bytes.RemoveAt(0);

                return checksum_bytes;
            }

           else if (decodedMessage[1] == 0x45)
           {
                // Parsing starts at index 1. Where a batch needs its own fields, the same frame is
                // parsed again below as that batch type.
                BatchRequest request = (BatchRequest)BinarySerializer.fromStream(typeof(BatchRequest), decodedMessage.ToArray(), 1);
                // TxPower and the access options come from the batch header. TxPower may be raised
                // by the node sends and carries over to the final Sync.
                RFRange TxPower = request.RFPower;
                AccessOption access = new AccessOption();
                access.DomPass = request.DomPass;
                access.passwordHash = request.DomainOrPassword;
                // Holds extra fields that only batch 9 fills; they are added to the final Sync
                // result.
                Dictionary<ReplyDescriptor, object> value_collection = new Dictionary<ReplyDescriptor, object>();

                    #region write request
                    if (request.BatchNumber == 2)
                    {
                        // Batch 2 sends StopOrRun with parameter 0. _sendMessage accepts an
                        // unknown-command status for this exact request.
                        NakidkaRequest.Send(this, access, ref TxPower, request.NodeSerialID, ClassesUsb.PrescriptCommand.StopOrRun, 0);
                    }
                    #endregion

                    #region write request
                    else if (request.BatchNumber == 3)
                    {
                        NakidkaRequest.Send(this, access, ref TxPower, request.NodeSerialID, ClassesUsb.PrescriptCommand.ClearAlarms, 3);
                    }
                    #endregion

                    #region Sync Request
                    else if (request.BatchNumber == 4)
                    {
                        // Batch 4 runs a Sync here and another one at the end, so the node is read
                        // twice. This first Sync supplies the mission start time and the page
                        // count for the download.
                        ReadLoggerStateInfoResponse response = Sync(request.NodeSerialID,
                                                                ref TxPower, access,
                                                                request.ReplyDescriptors,
                                                                request.InfoTimeStamp,
                                                                request.SecurityTimeStamp,
                                                                request.SecurityCheckDomain,
                                                                request.SecurityCheckPassword1,
                                                                request.SecurityCheckPassword2,
                                                                request.SecurityCheckPassword3,
                                                                request.SecurityCheckPassword4);
                        
                        // download the tracking history
                        
                        DateTime? loggerMissionTimeStamp = response.GetField<DateTime?>(ReplyDescriptor.FLD_STARTTIME);
                        
                        // Without a start time in the Sync result, no pages are downloaded.
                        if (loggerMissionTimeStamp != null)
                        {
                            // The frame is parsed again as SyncBatchRequest to get the caller's
                            // known mission time, top page and page map.
                            SyncBatchRequest rr = (SyncBatchRequest)BinarySerializer.fromStream(typeof(SyncBatchRequest), decodedMessage.ToArray(), 1);
                            // The page at address 0 is read first and queued as it is. Bytes 1 to
                            // 3 of its data, big-endian, give currentPage.
                            ReadDataLogResponse cmd = sendMessageToNode(access, request.NodeSerialID, ref TxPower, new ReadDataLogRequest(request.NodeSerialID, UsbDataArea.DataLogs, 0));
                            List<byte> firstPage = new List<byte>( cmd.Dat);
                            if (firstPage == null)
                            {
                                throw new TimeoutException();
                            }
                            if (firstPage.Count == 0)
                            {
                                throw new TimeoutException();
                            }
                            uint currentPage = extractInt3(cmd.Dat, 1);
                            ReadMissionDataResponse page = new ReadMissionDataResponse();
                            page.Data = new RFTasks();
                            page.Data.Dat = cmd.Dat;
                            page.Serial = request.NodeSerialID;
                            page.MissionTimeStamp = loggerMissionTimeStamp.Value;
                            byte[] pageBytes = page.ToBytes();
                            lock (promtBuffer)
                            {
                                promtBuffer.Add(pageBytes);
                            }
                            
                            // With a page count of 0 or 1 the loop below does not run.
                            uint totalNodePages = response.GetField<uint>(ReplyDescriptor.FLD_PAGES);
                            DateTime created = page.MissionTimeStamp;
                            string s_created = created.ToString("ddMMyyyyHHmmss");

                            // Visits pages currentPage-1 down to currentPage-(total-1), reading
                            // page i from address i*256. Example: currentPage 40 and 3 pages visit
                            // page 39 at address 256 and page 38 at address 512.
                            for (uint i = 1; i < totalNodePages; i++)
                            {
                                uint requiredPage = currentPage - i;
                                // The caller's page map applies only to the same mission and to
                                // pages below its top page. The position is TopPageNumber minus
                                // the page; byte position/8 holds it, at bit position%8 counted
                                // from the high end. A clear bit, or a map too short, skips the
                                // page, and positions of 512 or more are always fetched. Example:
                                // top 100 and page 97 give position 3, byte 0, mask 0x10.
                                if (((loggerMissionTimeStamp == rr.LastKnownMissionTimeStamp) && 
                                    (rr.TopPageNumber > requiredPage)))
                                {
                                    uint pagePosn = rr.TopPageNumber - requiredPage;
                                    if ((pagePosn >= 0) && (pagePosn < 512))
                                    {
                                        uint bitPosn = pagePosn % 8;
                                        pagePosn = pagePosn / 8;
                                        if ((rr.PageWindowMap.Length <= (long)(ulong)pagePosn)
                                            || ((rr.PageWindowMap[(int)pagePosn] << (int)(bitPosn)) & 0x80) == 0)
                                        {
                                            continue;
                                        }
                                    }
                                }

                                // Cached pages are looked up by serial, mission start formatted as
                                // ddMMyyyyHHmmss, and page number. A cached page is used only when
                                // it is exactly 256 bytes long.
                                byte[] cachedPage = PlugIns.Database.getPage(request.NodeSerialID, s_created, requiredPage);
                                bool downloaded_from_cache = false;
                                if (cachedPage != null)
                                {
                                    if (cachedPage.Length == 256)
                                    {
                                        downloaded_from_cache = true;
                                    }
                                }

                                ReadMissionDataResponse page2 = new ReadMissionDataResponse();
                                page2.Data = new RFTasks();
                                page2.Serial = request.NodeSerialID;
                                page2.MissionTimeStamp = loggerMissionTimeStamp.Value;
                                if (downloaded_from_cache)
                                {
                                    page2.Data.Dat = cachedPage;
                                    lock (promtBuffer)
                                    {
                                        promtBuffer.Add(page2.ToBytes());
                                    }
                                }
                                else
                                {
                                    // On a cache miss the page is read from the node and stored
                                    // under the page number in its own bytes 1 to 3, which can
                                    // differ from requiredPage.
                                    uint addr = i * 256;
                                    ReadDataLogResponse response5 = sendMessageToNode(access, request.NodeSerialID,
                                                                                    ref TxPower,
                                                                                    new ReadDataLogRequest(
                                                                                        request.NodeSerialID,
                                                                                        UsbDataArea.DataLogs, 
                                                                                        addr
                                                                                    ));
                                    uint curr = extractInt3(response5.Dat, 1);
                                    PlugIns.Database.setPages(new List<uint>() { request.NodeSerialID },
                                                        new List<string>() { s_created },
                                                        new List<uint>() { curr },
                                                        new List<byte[]>() { response5.Dat });

                                    page2.Data.Dat = response5.Dat;
                                    lock (promtBuffer)
                                    {
                                        promtBuffer.Add(page2.ToBytes());
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    #region Start/Stop batch needs an actual timestamp. So timestamp correction must be done before start/stop
                    else if (request.BatchNumber == 5 || request.BatchNumber == 6)
                    {
                        
                        // Batches 5 and 6 write the clock, the mission parameters, the comment and
                        // the location, then send StopOrRun with parameter 2. They differ only in
                        // wrap-around, which is on for 5 and off for 6.
                        StartLoggerBatchRequest batch = (StartLoggerBatchRequest)BinarySerializer.fromStream(typeof(StartLoggerBatchRequest), decodedMessage.ToArray(), 1);

                        #region set current system date/time every time after software specific operation.
                        ClassesUsb.WriteNodeTime.Send(this, access, 
                            ref TxPower, 
                            request.NodeSerialID, 
                            batch.NewDateTime);
                        #endregion

                        #region Set up logging parameters
                        ClassesUsb.WriteMissionParams.Send(this, access,
                            ref TxPower,
                            request.NodeSerialID, 
                            new RFNodeRunMissionInfoParams() { 
                                MissionTimeStamp = batch.MissionTimeStamp, 
                                Sensor1MeasurementPeriod = batch.Sensor1Interval,
                                Sensor2MeasurementPeriod = batch.Sensor2Interval,
                                Sensor3MeasurementPeriod = batch.Sensor3Interval,
                                isWrapAroundEnabled = (IsWrapAround)((request.BatchNumber == 5)?1:0 )
                            });
                        #endregion

                        #region Set comment
                        ClassesUsb.WriteLoggerInfoPage.Send(this, access, ref TxPower, request.NodeSerialID, UsbDataPages.LogComments,
                            batch.MissionComment);

                        ClassesUsb.WriteLoggerInfoPage.Send(this, access, ref TxPower, request.NodeSerialID, UsbDataPages.DeviceLocation,
                            batch.Location);
                        #endregion

                        #region run script
                        NakidkaRequest.Send(this, access, ref TxPower, request.NodeSerialID, ClassesUsb.PrescriptCommand.StopOrRun, 2);
              
                        #endregion
                    }
            
                    #endregion
                    
                    #region assign location request
                    else if (request.BatchNumber == 7)
                    {
                        // Batch 7 writes the task from the frame as the device location, then
                        // clears alarms with parameter 3.
                        AssingeLocationBatchRequest batch = (AssingeLocationBatchRequest)BinarySerializer.fromStream(typeof(AssingeLocationBatchRequest), decodedMessage.ToArray(), 1);

                        WriteDeviceLocation.Send(this, access, ref TxPower, request.NodeSerialID, batch.Task);

                        NakidkaRequest.Send(this, access, ref TxPower, request.NodeSerialID, ClassesUsb.PrescriptCommand.ClearAlarms, 3);
                    }
                    #endregion
                    #region rf report request
                    else if (request.BatchNumber == 8)
                    {
                        // Batch 8 sends two commands: RFReport with the report task as a byte,
                        // then RFDatalogReport with the datalog task.
                        RFReportRequest batch = (RFReportRequest)BinarySerializer.fromStream(typeof(RFReportRequest), decodedMessage.ToArray(), 1);
                        
                        NakidkaRequest.Send(this, access, ref TxPower, request.NodeSerialID, PrescriptCommand.RFReport, (byte)batch.ReportTask);
                        NakidkaRequest.Send(this, access, ref TxPower, request.NodeSerialID, PrescriptCommand.RFDatalogReport, batch.DatalogTask);
                    }
                    #endregion

                    else if (request.BatchNumber == 9)
                    {
                        // Batch 9 reads the domain rights with check values 0 and 0xFFFFFFFF, and
                        // password registers 0 to 3 with 0, into value_collection. It also reads
                        // three password comment pages and queues them as prompts numbered 9, 10
                        // and 11.
                        ReadSecurityBatchRequest batch = (ReadSecurityBatchRequest)BinarySerializer.fromStream(typeof(ReadSecurityBatchRequest), decodedMessage.ToArray(), 1);
                        value_collection.Add(ReplyDescriptor.FLD_DOMAIN_AR_BASE, readPermission(access, ref TxPower, request.NodeSerialID, RegId.RD_DOMAIN_AR, 0));
                        value_collection.Add(ReplyDescriptor.FLD_DOMAIN_AR_ALI, readPermission(access, ref TxPower, request.NodeSerialID, RegId.RD_DOMAIN_AR, 0xFFFFFFFF));
                        value_collection.Add(ReplyDescriptor.FLD_PASS1_AR_BASE, readPermission(access, ref TxPower, request.NodeSerialID, RegId.RD_PASS_0_AR, 0));

                        value_collection.Add(ReplyDescriptor.FLD_PASS2_AR_BASE, readPermission(access, ref TxPower, request.NodeSerialID, RegId.RD_PASS_1_AR, 0));
                        RFTasks cmd_read1 = ClassesUsb.ReadLogInfoRequest.Send(this, access, ref TxPower, request.NodeSerialID, UsbDataPages.Password1Comment);

                        value_collection.Add(ReplyDescriptor.FLD_PASS3_AR_BASE, readPermission(access, ref TxPower, request.NodeSerialID, RegId.RD_PASS_2_AR, 0));
                        RFTasks cmd_read2 = ClassesUsb.ReadLogInfoRequest.Send(this, access, ref TxPower, request.NodeSerialID, UsbDataPages.Password2Comment);

                        value_collection.Add(ReplyDescriptor.FLD_PASS4_AR_BASE, readPermission(access, ref TxPower, request.NodeSerialID, RegId.RD_PASS_3_AR, 0));
                        RFTasks cmd_read3 = ClassesUsb.ReadLogInfoRequest.Send(this, access, ref TxPower, request.NodeSerialID, UsbDataPages.Password3Comment);
                        
                        lock (promtBuffer)
                        {
                            promtBuffer.Add(new PasswordCommentPromt(request.NodeSerialID, 9, cmd_read1).ToBytes());
                        }
                        lock (promtBuffer)
                        {
                            promtBuffer.Add(new PasswordCommentPromt(request.NodeSerialID, 10, cmd_read2).ToBytes());
                        }
                        lock (promtBuffer)
                        {
                            promtBuffer.Add(new PasswordCommentPromt(request.NodeSerialID, 11, cmd_read3).ToBytes());
                        }
                    }

                    else if (request.BatchNumber == 10)
                    {
                        WriteSecurityBatchRequest batch = (WriteSecurityBatchRequest)BinarySerializer.fromStream(typeof(WriteSecurityBatchRequest), decodedMessage.ToArray(), 1);
                        // Batch 10 writes each item whose Mask bit is set. Bit 1 is the domain, 2
                        // the domain rights, 4 the alien rights, and 16 to 128 passwords 0 to 3,
                        // each with its rights and comment. The writes go through
                        // ReadSingleRegister.Send with a write register id.
                        TempReport.API.Permissions myAccessR = readPermission(access, ref TxPower, request.NodeSerialID, RegId.RD_DOMAIN_AR, 0);

                        if ((batch.Mask & 1) != 0)
                        {
                            ClassesUsb.ReadSingleRegister.Send(this, access, ref TxPower, request.NodeSerialID,
                                                        RegId.WR_DOMAIN,
                                                        batch.Domain,
                                                        TempReport.API.Permissions.NoAccess);
                        }
                        if ((batch.Mask & 2) != 0)
                        {
                            ClassesUsb.ReadSingleRegister.Send(this, access, ref TxPower, request.NodeSerialID,
                                                        RegId.WR_DOMAIN_AR,
                                                        0,
                                                        batch.DomainAccessRights);
                        }
                        if ((batch.Mask & 4) != 0)
                        {
                            ClassesUsb.ReadSingleRegister.Send(this, access, ref TxPower, request.NodeSerialID,
                                                        RegId.WR_ALIEN_AR,
                                                        0,
                                                        batch.AlienDomainAccessRights);
                        }
                        if ((batch.Mask & 16) != 0)
                        {
                            ClassesUsb.ReadSingleRegister.Send(this, access, ref TxPower, request.NodeSerialID,
                                RegId.WR_PASS_0,
                                batch.Password0,
                                batch.Password0AccessRights);

                            ClassesUsb.WriteLoggerInfoPage.Send(this, access, ref TxPower, request.NodeSerialID, 
                                UsbDataPages.Password0Comment,
                                batch.Password0Comment);
                        }
                        if ((batch.Mask & 32) != 0)
                        {
                            ClassesUsb.ReadSingleRegister.Send(this, access, ref TxPower, request.NodeSerialID,
                                RegId.WR_PASS_1,
                                batch.Password1,
                                batch.Password1AccessRights);

                            ClassesUsb.WriteLoggerInfoPage.Send(this, access, ref TxPower, request.NodeSerialID, 
                                UsbDataPages.Password1Comment,
                                batch.Password1Comment);
                        }
                        if ((batch.Mask & 64) != 0)
                        {
                            ClassesUsb.ReadSingleRegister.Send(this, access, ref TxPower, request.NodeSerialID,
                                RegId.WR_PASS_2,
                                batch.Password2,
                                batch.Password2AccessRights);

                            ClassesUsb.WriteLoggerInfoPage.Send(this, access, ref TxPower, request.NodeSerialID, 
                                UsbDataPages.Password2Comment,
                                batch.Password2Comment);
                        }
                        if ((batch.Mask & 128) != 0)
                        {
                            ClassesUsb.ReadSingleRegister.Send(this, access, ref TxPower, request.NodeSerialID,
                                RegId.WR_PASS_3,
                                batch.Password3,
                                batch.Password3AccessRights);

                            ClassesUsb.WriteLoggerInfoPage.Send(this, access, ref TxPower, request.NodeSerialID, 
                                UsbDataPages.Password3Comment,
                                batch.Password3Comment);
                        }

                        // Unlike Sync's closing Sleep, this one uses parameter 1, and any
                        // exception from it leaves SendMessage.
                        NakidkaRequest alarmRequest = new NakidkaRequest();
                        alarmRequest.NodeSerialID = request.NodeSerialID;
                        alarmRequest.Group = 0;
                        alarmRequest.PrescriptParam = 1;
                        alarmRequest.PrescriptCommand = ClassesUsb.PrescriptCommand.Sleep;
                        sendMessage(alarmRequest);
                    }

                    else if (request.BatchNumber != 1)
                    {
                        // Batch 1 has no branch of its own; it falls through with no extra work
                        // and goes straight to the final Sync.
                        throw new Exception("Batch " + request.BatchNumber + " not found!");
                    }
                
                // Every handled batch ends with this Sync, built from the batch header, so the
                // reply reflects the node after the batch's writes.
                ReadLoggerStateInfoResponse response_test = Sync(request.NodeSerialID,
                                                                ref TxPower, access,
                                                                request.ReplyDescriptors,
                                                                request.InfoTimeStamp,
                                                                request.SecurityTimeStamp,
                                                                request.SecurityCheckDomain,
                                                                request.SecurityCheckPassword1,
                                                                request.SecurityCheckPassword2,
                                                                request.SecurityCheckPassword3,
                                                                request.SecurityCheckPassword4);

                // Batch 9's extra fields are added on top of the Sync result.
                foreach (KeyValuePair<ReplyDescriptor, object> k_v in value_collection) {
                    response_test.AddFieldValue(k_v.Key, k_v.Value);
                }
                byte[] sirialised = BinarySerializer.toBytes(response_test);
                // Reply layout before trimming: the frame's first two bytes, 14 zeros, then the
                // serialized result. Removing byte 0 leaves a 15-byte header made of the command
                // byte and the zeros.
                List<byte> buffer = new List<byte>();
                buffer.Add(decodedMessage[0]);
                buffer.Add(decodedMessage[1]);
                buffer.Add(0);
                buffer.Add(0);
                buffer.Add(0);
                buffer.Add(0);
                buffer.Add(0);
                buffer.Add(0);
                buffer.Add(0);
                buffer.Add(0);
                buffer.Add(0);
                buffer.Add(0);
                buffer.Add(0);
                buffer.Add(0);
                buffer.Add(0);
                buffer.Add(0);


                buffer.AddRange(sirialised);
                buffer.RemoveAt(0);
                return buffer;
            }
            else
            {
                List<byte> checksum_bytes;
                // Any other command goes to the device unchanged under the shared lock, and only
                // the first reply byte is removed.
                lock (Locker)
                {
                    checksum_bytes = device.SendMessage(decodedMessage[0], decodedMessage[1], decodedMessage);
                }
                if (checksum_bytes == null)
                {
                    return null;
                }
                
                checksum_bytes.RemoveAt(0);

                return checksum_bytes;
            }
        }



        /// <summary>
        /// Reads one access-rights register with the given check value and keeps the low 16 bits of
        /// the result as Permissions.
        /// </summary>
        private Permissions readPermission(AccessOption access, ref RFRange range, uint serial, RegId cmd, uint pwd)
        {
            ReadSingleRegisterResponse response4 = ReadSingleRegister.Send(this, access, ref range, serial, cmd, pwd, TempReport.API.Permissions.NoAccess);
            return (Permissions)((uint)(response4.Result & 0xFFFF));
        }
        /// <summary>
        /// Serialized prompts waiting for SendPromtWorker. AlarmWorker, Sync and the batch branches
        /// fill it, always while holding a lock on the list itself.
        /// </summary>
        private List<byte[]> promtBuffer = new List<byte[]>();

        /// <summary>
        /// Reads a 24-bit big-endian value at offset. Example: bytes 0x01, 0x02, 0x03 give 65536 +
        /// 512 + 3 = 66051. offset+2 must lie within logData.
        /// </summary>
        public static uint extractInt3(byte[] logData, uint offset) {
            return (uint)(0
                + (logData[(int)offset + 0]) * 256 * 256
                + (logData[(int)offset + 1]) * 256
                + (logData[(int)offset + 2]));
        }
        

        /// <summary>
        /// Every 10 ms the dispatcher drains the prompt buffer, passing a copy of each entry to the
        /// handler in queue order. The handler runs while the buffer lock is held, so producers
        /// wait until it returns. An entry the handler throws on is dropped, and the rest are
        /// still delivered.
        /// </summary>
        private void SendPromtWorker()
        {
            while (true)
            {
                try
                {
                    // Entries queued during a delivery pass wait for the next pass, because
                    // producers block on the same lock.
                    Thread.Sleep(10);
                    lock (promtBuffer)
                    {
                        foreach (var b in promtBuffer)
                        {
                            if (promtHandler != null)
                            {
                                // An entry the handler fails on is dropped, so every entry is
                                // delivered once and the buffer drains.
                                try
                                {
                                    promtHandler(new List<byte>(b));
                                }
                                catch { }
                            }
                        }
                        promtBuffer.Clear();
                    }
                }
                catch
                {
                    // An exception outside the handler call skips the Clear, so the remaining
                    // entries are offered again after a one-second pause.
                    Thread.Sleep(1000);
                }
            }
        }
    }
}
