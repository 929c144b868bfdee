/*
 * Defines the byte layouts of messages exchanged with nodes and a gateway as classes of annotated
 * properties: requests, nested task blocks, prompt records and read answers. Each property's w
 * attribute names its encoding and, for padding or fixed runs, a count. Getter-only properties pin
 * constants such as the command byte, the UDB type and, for fixed task blocks, Offset and Cnt, so
 * callers set only the variable fields. Node requests share one header shape: Command, Group, an
 * Integer3 NodeSerialID, UDBType, a UDB number, an Integer3 Offset and an Integer2 Cnt. Write
 * requests then add padding and a payload. Nested blocks such as AlarmTasks, Preprocessor and
 * Report_Description come in through q.Struct properties.
 */
using System;
using Serializer;

namespace ClassesUsb {
    /// <summary>
    /// Command is fixed at 88, as in every Write*UDBRequest here, and UDBType is pinned to
    /// BinaryData. Only Group, NodeSerialID, UDBNo, Offset, Cnt and Data vary per call.
    /// </summary>
    public class WriteNodeBinaryUDBRequest : SerializedStuct {
        [w(q.Byte)]
        public byte Command { get { return 88; } }
        [w(q.Byte)]
        public byte Group { get; set; }
        [w(q.Integer3)]
        public uint NodeSerialID { get; set; }
        [w(q.Byte)]
        public UDBType UDBType { get { return UDBType.BinaryData; } }
        [w(q.Byte)]
        public BinaryUDBNo UDBNo { get; set; }
        [w(q.Integer3)]
        public uint Offset { get; set; }
        /// <summary>
        /// Cnt and Data are set separately, and nothing in this class ties Cnt to Data.Length.
        /// </summary>
        [w(q.Integer2)]
        public uint Cnt { get; set; }
        /// <summary>
        /// Getter-only and returns null, so the width of this padding is stated only by the
        /// attribute argument 3.
        /// </summary>
        [w(q.ReservedBytes, 3)]
        public byte[] reserved1 { get { return null; } }
        /// <summary>
        /// q.Bytes is given no count here, so the attribute's def takes its default of 0.
        /// </summary>
        [w(q.Bytes)]
        public byte[] Data { get; set; }
    }

    /// <summary>
    /// Same layout as the binary write request. It differs only in UDBType, which is TextData, and
    /// in UDBNo being typed as TextUDBNo.
    /// </summary>
    public class WriteNodeTextUDBRequest : SerializedStuct {
        [w(q.Byte)]
        public byte Command { get { return 88; } }
        [w(q.Byte)]
        public byte Group { get; set; }
        [w(q.Integer3)]
        public uint NodeSerialID { get; set; }
        [w(q.Byte)]
        public UDBType UDBType { get { return UDBType.TextData; } }
        [w(q.Byte)]
        public TextUDBNo UDBNo { get; set; }
        [w(q.Integer3)]
        public uint Offset { get; set; }
        [w(q.Integer2)]
        public uint Cnt { get; set; }
        [w(q.ReservedBytes, 3)]
        public byte[] reserved1 { get { return null; } }
        [w(q.Bytes)]
        public byte[] Data { get; set; }
    }

    /// <summary>
    /// Carries a nested LoggerTask struct in place of raw bytes. UDBNo, Offset and Cnt are
    /// getter-only, so every instance targets CurrentLoggerTaskAndStatus at offset 0 with Cnt 16.
    /// Only Group, NodeSerialID and Task are settable.
    /// </summary>
    public class WriteNodeTaskUDBRequest : SerializedStuct {
        [w(q.Byte)]
        public byte Command { get { return 88; } }
        [w(q.Byte)]
        public byte Group { get; set; }
        [w(q.Integer3)]
        public uint NodeSerialID { get; set; }
        [w(q.Byte)]
        public UDBType UDBType { get { return UDBType.Tasks; } }
        [w(q.Byte)]
        public TasksUDBNo UDBNo { get { return TasksUDBNo.CurrentLoggerTaskAndStatus; } }
        [w(q.Integer3)]
        public uint Offset { get { return 0; } }
        [w(q.Integer2)]
        public uint Cnt { get { return 16; } }
        [w(q.ReservedBytes, 3)]
        public byte[] reserved1 { get { return null; } }
        [w(q.Struct)]
        public LoggerTask Task { get; set; }
    }

    /// <summary>
    /// Each run of bit fields between whole-field encodings adds up to eight bits: 6+2 before
    /// Threshold and 4+1+2+1 after it. Reserved1 and Reserved2 have setters and stay at their
    /// defaults unless assigned.
    /// </summary>
    public class Preprocessor : SerializedStuct {
        [w(q.Bits6)]
        public AlarmSource Source { get; set; }
        [w(q.Bits2)]
        public byte Reserved1 { get; set; }
        [w(q.Integer2)]
        public uint Threshold { get; set; }
        [w(q.Bits4)]
        public Grace Grace { get; set; }
        [w(q.BooleanBit)]
        public bool Reserved2 { get; set; }
        [w(q.Bits2)]
        public CumulativeGrace GraceCumulative { get; set; }
        [w(q.Bits1)]
        public Comparison Comparison { get; set; }
    }

    /// <summary>
    /// The two bit runs also add up to eight each: 3+3+1+1 after ID and 3+1+4 before Reserved3. The
    /// reserved fields are settable and stay 0 unless assigned.
    /// </summary>
    public class AlarmPostProcessor : SerializedStuct {
        [w(q.Byte)]
        public byte ID { get; set; }
        [w(q.Bits3)]
        public RFMessageBehaviour RFMessageBehaviour { get; set; }
        [w(q.Bits3)]
        public byte Reserved { get; set; }
        [w(q.BooleanBit)]
        public bool IsSendRFWhenTriggerChanges { get; set; }
        [w(q.BooleanBit)]
        public bool PutTimeStamp { get; set; }

        [w(q.Bits3)]
        public GatewayRelayBehaviour GatewayRelayBehaviour { get; set; }
        [w(q.BooleanBit)]
        public bool IsTurnOffRelayIfConditionOver { get; set; }
        [w(q.Bits4)]
        public byte Reserved4 { get; set; }
        [w(q.Byte)]
        public byte Reserved3 { get; set; }
        [w(q.Struct)]
        public LocalRelayBehaviour LocalRelayBehaviour { get; set; }
        [w(q.Byte)]
        public byte Reserved2 { get; set; }
    }

    /// <summary>
    /// Set and reset flags are each followed by a three-bit reserved run, giving 1+3+1+3 bits in
    /// total.
    /// </summary>
    public class LocalRelayBehaviour : SerializedStuct {
        [w(q.BooleanBit)]
        public bool IsSetRelay { get; set; }
        [w(q.Bits3)]
        public byte Reserved1 { get; set; }
        [w(q.BooleanBit)]
        public bool IsResetRelay { get; set; }
        [w(q.Bits3)]
        public byte Reserved2 { get; set; }
    }

    /// <summary>
    /// Four Preprocessor blocks come first, then two set/reset groups, then two AlarmPostProcessor
    /// blocks. The two groups end differently: group 1 is followed by IsAlarmWhenLoggingOnly as a
    /// whole-byte boolean, group 2 by CumulativeGracePeriod2.
    /// </summary>
    public class AlarmTasks : SerializedStuct {
        [w(q.Struct)]
        public Preprocessor Preprocessor1 { get; set; }
        [w(q.Struct)]
        public Preprocessor Preprocessor2 { get; set; }
        [w(q.Struct)]
        public Preprocessor Preprocessor3 { get; set; }
        [w(q.Struct)]
        public Preprocessor Preprocessor4 { get; set; }
        [w(q.Byte)]
        public Source SetSource1 { get; set; }
        [w(q.Byte)]
        public Source ResetSource1 { get; set; }
        [w(q.Byte)]
        public ResetEvent ResetEvent1 { get; set; }
        [w(q.Byte)]
        public ResetOption ResetOption1 { get; set; }
        /// <summary>
        /// Unlike the request padding, Reserved1 and Reserved2 here have setters and are null
        /// unless assigned.
        /// </summary>
        [w(q.ReservedBytes, 3)]
        public byte[] Reserved1 { get; set; }
        [w(q.BooleanByte)]
        public bool IsAlarmWhenLoggingOnly { get; set; }
        [w(q.Byte)]
        public Source SetSource2 { get; set; }
        [w(q.Byte)]
        public Source ResetSource2 { get; set; }
        [w(q.Byte)]
        public ResetEvent ResetEvent2 { get; set; }
        [w(q.Byte)]
        public ResetOption ResetOption2 { get; set; }
        [w(q.ReservedBytes, 3)]
        public byte[] Reserved2 { get; set; }
        [w(q.Byte)]
        public CumulativeGracePeriod CumulativeGracePeriod2 { get; set; }
        [w(q.Struct)]
        public AlarmPostProcessor PostProcessor1 { get; set; }
        [w(q.Struct)]
        public AlarmPostProcessor PostProcessor2 { get; set; }
    }

    /// <summary>
    /// Uses the same fixed target as ReadAlarmTaskUDBRequest (Tasks, CurrentAlarmTask, Offset 0,
    /// Cnt 44), followed by three reserved bytes and the AlarmTasks payload. Only Group,
    /// NodeSerialID and Tasks are settable.
    /// </summary>
    public class WriteAlarmTaskUDBRequest : SerializedStuct {
        [w(q.Byte)]
        public byte Command { get { return 88; } }
        [w(q.Byte)]
        public byte Group { get; set; }
        [w(q.Integer3)]
        public uint NodeSerialID { get; set; }
        [w(q.Byte)]
        public UDBType UDBType { get { return UDBType.Tasks; } }
        [w(q.Byte)]
        public TasksUDBNo UDBNo { get { return TasksUDBNo.CurrentAlarmTask; } }
        [w(q.Integer3)]
        public uint Offset { get { return 0; } }
        [w(q.Integer2)]
        public uint Cnt { get { return 44; } }
        [w(q.ReservedBytes, 3)]
        public byte[] reserved1 { get { return null; } }
        [w(q.Struct)]
        public AlarmTasks Tasks { get; set; }
    }

    /// <summary>
    /// Command 87 with the same fixed target as the alarm-task write. Nothing follows Cnt.
    /// </summary>
    public class ReadAlarmTaskUDBRequest : SerializedStuct {
        [w(q.Byte)]
        public byte Command { get { return 87; } }
        [w(q.Byte)]
        public byte Group { get; set; }
        [w(q.Integer3)]
        public uint NodeSerialID { get; set; }
        [w(q.Byte)]
        public UDBType UDBType { get { return UDBType.Tasks; } }
        [w(q.Byte)]
        public TasksUDBNo UDBNo { get { return TasksUDBNo.CurrentAlarmTask; } }
        [w(q.Integer3)]
        public uint Offset { get { return 0; } }
        [w(q.Integer2)]
        public uint Cnt { get { return 44; } }
    }

    /// <summary>
    /// After the NodeAnswerStuct base come UDBType, a UDB number typed as TextUDBNo, Offset and
    /// Cnt. The payload is then read as an AlarmTasks struct rather than as a length-prefixed byte
    /// run.
    /// </summary>
    public class ReadAlarmTaskUDBAnswer : NodeAnswerStuct {
        [w(q.Byte)]
        public UDBType UDBType { get; set; }
        [w(q.Byte)]
        public TextUDBNo TextUDBNo { get; set; }
        [w(q.Integer3)]
        public uint Offset { get; set; }
        [w(q.Integer2)]
        public uint Cnt { get; set; }
        [w(q.Struct)]
        public AlarmTasks Task { get; set; }
    }

    /// <summary>
    /// Every prompt class here starts with the same header: a fixed RepNo, an Integer3 Serial, a
    /// DateTime01012001 timestamp, MsgCnt, Len, Cnt and eight reserved UDBHeader bytes. Only the
    /// payload after that header differs. This one has RepNo 3 and wraps a ReadAlarmTaskUDBAnswer.
    /// </summary>
    public class AlarmTaskPromt : SerializedStuct {
        [w(q.Byte)]
        public byte RepNo { get { return 3; } }
        [w(q.Integer3)]
        public uint Serial { get; set; }
        [w(q.DateTime01012001)]
        public DateTime InfoTimeStamp { get; set; }
        [w(q.Integer2)]
        public uint MsgCnt { get; set; }
        [w(q.Integer2)]
        public uint Len { get; set; }
        [w(q.Integer2)]
        public uint Cnt { get; set; }
        [w(q.ReservedBytes, 8)]
        public byte[] UDBHeader { get; set; }
        [w(q.Struct)]
        public ReadAlarmTaskUDBAnswer Data { get; set; }
    }

    /// <summary>
    /// RepNo 2. Its payload is a ReadNodeTextUDBAnswer, the same payload type used by
    /// DeviceLocationPromt and DatalogPageUDBPromt.
    /// </summary>
    public class MissionCommentPromt : SerializedStuct {
        [w(q.Byte)]
        public byte RepNo { get { return 2; } }
        [w(q.Integer3)]
        public uint Serial { get; set; }
        [w(q.DateTime01012001)]
        public DateTime InfoTimeStamp { get; set; }
        [w(q.Integer2)]
        public uint MsgCnt { get; set; }
        [w(q.Integer2)]
        public uint Len { get; set; }
        [w(q.Integer2)]
        public uint Cnt { get; set; }
        [w(q.ReservedBytes, 8)]
        public byte[] UDBHeader { get; set; }
        [w(q.Struct)]
        public ReadNodeTextUDBAnswer Data { get; set; }
    }

    /// <summary>
    /// RepNo 7. Instead of a nested answer it lays its fields out inline: Domain, AlarmSrc and
    /// AlarmFlags (shared with AlarmPromt and RFReportAnswer), then the mission fields, three
    /// sensor periods, a mission timestamp and a data page.
    /// </summary>
    public class DatalogPromt : SerializedStuct {
        [w(q.Byte)]
        public byte RepNo { get { return 7; } }
        [w(q.Integer3)]
        public uint Serial { get; set; }
        [w(q.DateTime01012001)]
        public DateTime DongleTime { get; set; }
        [w(q.Integer2)]
        public uint MsgCnt { get; set; }
        [w(q.Integer2)]
        public uint Len { get; set; }
        [w(q.Integer2)]
        public uint Cnt { get; set; }
        [w(q.ReservedBytes, 8)]
        public byte[] UDBHeader { get; set; }
        [w(q.Integer4)]
        public uint Domain { get; set; }
        [w(q.Struct)]
        public AlarmSrc AlarmSrc { get; set; }
        [w(q.Byte)]
        public AlarmFlags AlarmFlags { get; set; }
        [w(q.Byte)]
        public byte Mission { get; set; }
        [w(q.Byte)]
        public byte ReservedByte2 { get; set; }
        [w(q.Byte)]
        public byte ReservedByte1 { get; set; }
        [w(q.Byte)]
        public MeasurementPeriod Sensor1Period { get; set; }
        [w(q.Byte)]
        public MeasurementPeriod Sensor2Period { get; set; }
        [w(q.Byte)]
        public MeasurementPeriod Sensor3Period { get; set; }
        /// <summary>
        /// Uses the nullable date encoding, so the property can be null, unlike the header
        /// timestamp above it.
        /// </summary>
        [w(q.NullableDateTime01012001)]
        public DateTime? MissionTimeStamp { get; set; }
        /// <summary>
        /// The fixed count 256 is passed through the attribute's def, unlike the Write* Data
        /// properties, whose q.Bytes has no count.
        /// </summary>
        [w(q.Bytes, 256)]
        public Byte[] Page { get; set; }
    }

    /// <summary>
    /// RepNo 4. Its header timestamp is named MissionTimeStamp but uses the non-nullable
    /// DateTime01012001 encoding.
    /// </summary>
    public class DatalogPageUDBPromt : SerializedStuct {
        [w(q.Byte)]
        public byte RepNo { get { return 4; } }
        [w(q.Integer3)]
        public uint Serial { get; set; }
        [w(q.DateTime01012001)]
        public DateTime MissionTimeStamp { get; set; }
        [w(q.Integer2)]
        public uint MsgCnt { get; set; }
        [w(q.Integer2)]
        public uint Len { get; set; }
        [w(q.Integer2)]
        public uint Cnt { get; set; }
        [w(q.ReservedBytes, 8)]
        public byte[] UDBHeader { get; set; }
        [w(q.Struct)]
        public ReadNodeTextUDBAnswer Data { get; set; }
    }

    /// <summary>
    /// RepNo 6. It shares Domain, AlarmSrc and AlarmFlags with DatalogPromt and RFReportAnswer,
    /// then ends with a single GatewayRelay byte.
    /// </summary>
    public class AlarmPromt : SerializedStuct {
        [w(q.Byte)]
        public byte RepNo { get { return 6; } }
        [w(q.Integer3)]
        public uint Serial { get; set; }
        [w(q.DateTime01012001)]
        public DateTime DongleTime { get; set; }
        [w(q.Integer2)]
        public uint MsgCnt { get; set; }
        [w(q.Integer2)]
        public uint Len { get; set; }
        [w(q.Integer2)]
        public uint Cnt { get; set; }
        [w(q.ReservedBytes, 8)]
        public byte[] UDBHeader { get; set; }
        [w(q.Integer4)]
        public uint Domain { get; set; }
        [w(q.Struct)]
        public AlarmSrc AlarmSrc { get; set; }
        [w(q.Byte)]
        public AlarmFlags AlarmFlags { get; set; }
        [w(q.Byte)]
        public byte GatewayRelay { get; set; }
    }

    /// <summary>
    /// RepNo 5. Its payload is the separate RFReportAnswer struct rather than a read answer.
    /// </summary>
    public class RFReportPromt : SerializedStuct {
        [w(q.Byte)]
        public byte RepNo { get { return 5; } }
        [w(q.Integer3)]
        public uint Serial { get; set; }
        [w(q.DateTime01012001)]
        public DateTime DongleTime { get; set; }
        [w(q.Integer2)]
        public uint MsgCnt { get; set; }
        [w(q.Integer2)]
        public uint Len { get; set; }
        [w(q.Integer2)]
        public uint Cnt { get; set; }
        [w(q.ReservedBytes, 8)]
        public byte[] UDBHeader { get; set; }
        [w(q.Struct)]
        public RFReportAnswer Data { get; set; }
    }

    /// <summary>
    /// Derives from SerializedStuct rather than NodeAnswerStuct. It ends with the
    /// Report_Description bit block.
    /// </summary>
    public class RFReportAnswer : SerializedStuct {
        [w(q.Integer4)]
        public uint Domain { get; set; }
        [w(q.Struct)]
        public AlarmSrc AlarmSrc { get; set; }
        [w(q.Byte)]
        public AlarmFlags AlarmFlags { get; set; }
        [w(q.Struct)]
        public Report_Description Report_Description { get; set; }
    }

    public class ReportItem : SerializedStuct {
        [w(q.Byte)]
        public SensorType Type { get; set; }
        [w(q.Byte)]
        public DataFormat Format { get; set; }
        [w(q.Integer2)]
        public uint Value { get; set; }
    }

    /// <summary>
    /// Five fields form one eight-bit run: a four-bit MeasurementPeriod followed by four one-bit
    /// flags, with SNS3 declared before SNS1.
    /// </summary>
    public class Report_Description : SerializedStuct {
        [w(q.Bits4)]
        public MeasurementPeriod RF_REP_RATE { get; set; }
        [w(q.BooleanBit)]
        public bool SNS3_PRESENT { get; set; }
        [w(q.BooleanBit)]
        public bool SNS2_PRESENT { get; set; }
        [w(q.BooleanBit)]
        public bool SNS1_PRESENT { get; set; }
        [w(q.BooleanBit)]
        public bool RF_REP_RECEIPT { get; set; }
    }

    /// <summary>
    /// RepNo 1, the lowest of the prompt numbers used by the prompt classes here.
    /// </summary>
    public class DeviceLocationPromt : SerializedStuct {
        [w(q.Byte)]
        public byte RepNo { get { return 1; } }
        [w(q.Integer3)]
        public uint Serial { get; set; }
        [w(q.DateTime01012001)]
        public DateTime InfoTimeStamp { get; set; }
        [w(q.Integer2)]
        public uint MsgCnt { get; set; }
        [w(q.Integer2)]
        public uint Len { get; set; }
        [w(q.Integer2)]
        public uint Cnt { get; set; }
        [w(q.ReservedBytes, 8)]
        public byte[] UDBHeader { get; set; }
        [w(q.Struct)]
        public ReadNodeTextUDBAnswer Data { get; set; }
    }

    /// <summary>
    /// Command 87 with UDBType fixed to TextData. The caller picks TextUDBNo, Offset and Cnt, and
    /// nothing follows Cnt.
    /// </summary>
    public class ReadNodeTextUDBRequest : SerializedStuct {
        [w(q.Byte)]
        public byte Command { get { return 87; } }
        [w(q.Byte)]
        public byte Group { get; set; }
        [w(q.Integer3)]
        public uint NodeSerialID { get; set; }
        [w(q.Byte)]
        public UDBType UDBType { get { return UDBType.TextData; } }
        [w(q.Byte)]
        public TextUDBNo TextUDBNo { get; set; }
        [w(q.Integer3)]
        public uint Offset { get; set; }
        [w(q.Integer2)]
        public uint Cnt { get; set; }
    }

    /// <summary>
    /// Unlike the node requests, this has no Group or NodeSerialID. Every field is getter-only, so
    /// every instance holds the same values.
    /// </summary>
    public class ReadGatewayOwnerRequest : SerializedStuct {
        [w(q.Byte)]
        public byte Command { get { return 11; } }
        [w(q.Byte)]
        public UDBType UDBType { get { return UDBType.TextData; } }
        [w(q.Byte)]
        public TextUDBNo TextUDBNo {get {return TextUDBNo.OwnerUserID;}}
        [w(q.Integer3)]
        public uint Offset { get { return 0; } }
        [w(q.Integer2)]
        public uint Cnt { get { return 4; } }
    }

    public class ReadGatewayOwnerAnswer : SerializedStuct {
        [w(q.Integer4)]
        public uint OwnerID { get; set; }
    }

    /// <summary>
    /// Command 12 with the same fixed fields as the read request (Command 11), then seven reserved
    /// bytes before the Integer4 OwnerID. OwnerID is the only settable field.
    /// </summary>
    public class WriteGatewayOwnerRequest : SerializedStuct {
        [w(q.Byte)]
        public byte Command { get { return 12; } }
        [w(q.Byte)]
        public UDBType UDBType { get { return UDBType.TextData; } }
        [w(q.Byte)]
        public TextUDBNo TextUDBNo { get { return TextUDBNo.OwnerUserID; } }
        [w(q.Integer3)]
        public uint Offset { get { return 0; } }
        [w(q.Integer2)]
        public uint Cnt { get { return 4; } }
        [w(q.ReservedBytes, 7)]
        public byte[] reserved { get { return null; } }
        [w(q.Integer4)]
        public uint OwnerID { get; set; }
    }

    /// <summary>
    /// Same shape as ReadNodeTextUDBRequest but with UDBType Tasks. TasksUDBNo, Offset and Cnt are
    /// left to the caller, whereas ReadAlarmTaskUDBRequest fixes them.
    /// </summary>
    public class ReadNodeTasksUDBRequest : SerializedStuct {
        [w(q.Byte)]
        public byte Command { get { return 87; } }
        [w(q.Byte)]
        public byte Group { get; set; }
        [w(q.Integer3)]
        public uint NodeSerialID { get; set; }
        [w(q.Byte)]
        public UDBType UDBType { get { return UDBType.Tasks; } }
        [w(q.Byte)]
        public TasksUDBNo TasksUDBNo { get; set; }
        [w(q.Integer3)]
        public uint Offset { get; set; }
        [w(q.Integer2)]
        public uint Cnt { get; set; }
    }

    public class ReadNodeLogsUDBRequest : SerializedStuct {
        /// <summary>
        /// This is the only constructor, so NodeSerialID, LogsUDBNo and Offset must be supplied.
        /// Group and Cnt are not set here and stay 0 until assigned.
        /// </summary>
        public ReadNodeLogsUDBRequest(uint NodeSerialID, LogsUDBNo LogsUDBNo, uint Offset) {
            this.NodeSerialID = NodeSerialID;
            this.LogsUDBNo = LogsUDBNo;
            this.Offset = Offset;
        }
        [w(q.Byte)]
        public byte Command { get { return 87; } }
        [w(q.Byte)]
        public byte Group { get; set; }
        [w(q.Integer3)]
        public uint NodeSerialID { get; set; }
        [w(q.Byte)]
        public UDBType UDBType { get { return UDBType.Logs; } }
        [w(q.Byte)]
        public LogsUDBNo LogsUDBNo { get; set; }
        [w(q.Integer3)]
        public uint Offset { get; set; }
        [w(q.Integer2)]
        public uint Cnt { get; set; }
    }

    /// <summary>
    /// The UDB number property is typed BinaryUDBNo but named LogsUDBNo, the same name used in
    /// ReadNodeBinaryUDBAnswer.
    /// </summary>
    public class ReadNodeBinaryUDBRequest : SerializedStuct {
        [w(q.Byte)]
        public byte Command { get { return 87; } }
        [w(q.Byte)]
        public byte Group { get; set; }
        [w(q.Integer3)]
        public uint NodeSerialID { get; set; }
        [w(q.Byte)]
        public UDBType UDBType { get { return UDBType.BinaryData; } }
        [w(q.Byte)]
        public BinaryUDBNo LogsUDBNo { get; set; }
        [w(q.Integer3)]
        public uint Offset { get; set; }
        [w(q.Integer2)]
        public uint Cnt { get; set; }
    }

    /// <summary>
    /// Command 85. It carries only Group, NodeSerialID and the new time, with no UDB fields.
    /// </summary>
    public class SetNodeTimeRequest : SerializedStuct {
        [w(q.Byte)]
        public byte Command { get { return 85; } }
        [w(q.Byte)]
        public byte Group { get; set; }
        [w(q.Integer3)]
        public uint NodeSerialID { get; set; }
        [w(q.DateTime01012001)]
        public DateTime NewDateTime { get; set; }
    }

    /// <summary>
    /// Field for field the same layout as ReadNodeTextUDBAnswer, including the TextUDBNo type. Dat
    /// uses Length2AndBytes rather than a fixed count.
    /// </summary>
    public class ReadNodeDatalogUDBAnswer : NodeAnswerStuct {
        [w(q.Byte)]
        public UDBType UDBType { get; set; }
        [w(q.Byte)]
        public TextUDBNo TextUDBNo { get; set; }
        [w(q.Integer3)]
        public uint Offset { get; set; }
        [w(q.Length2AndBytes)]
        public byte[] Dat { get; set; }
    }

    public class ReadNodeTextUDBAnswer : NodeAnswerStuct {
        [w(q.Byte)]
        public UDBType UDBType { get; set; }
        [w(q.Byte)]
        public TextUDBNo TextUDBNo { get; set; }
        [w(q.Integer3)]
        public uint Offset { get; set; }
        [w(q.Length2AndBytes)]
        public byte[] Dat { get; set; }
    }

    /// <summary>
    /// Same shape as the other read answers, with the UDB number typed as TasksUDBNo.
    /// </summary>
    public class ReadNodeTasksUDBAnswer : NodeAnswerStuct {
        [w(q.Byte)]
        public UDBType UDBType { get; set; }
        [w(q.Byte)]
        public TasksUDBNo TasksUDBNo { get; set; }
        [w(q.Integer3)]
        public uint Offset { get; set; }
        [w(q.Length2AndBytes)]
        public byte[] Dat { get; set; }
    }

    public class ReadNodeLogsUDBAnswer : NodeAnswerStuct {
        [w(q.Byte)]
        public UDBType UDBType { get; set; }
        [w(q.Byte)]
        public LogsUDBNo LogsUDBNo { get; set; }
        [w(q.Integer3)]
        public uint Offset { get; set; }
        [w(q.Length2AndBytes)]
        public byte[] Dat { get; set; }
    }

    public class ReadNodeBinaryUDBAnswer : NodeAnswerStuct {
        [w(q.Byte)]
        public UDBType UDBType { get; set; }
        [w(q.Byte)]
        public BinaryUDBNo LogsUDBNo { get; set; }
        [w(q.Integer3)]
        public uint Offset { get; set; }
        [w(q.Length2AndBytes)]
        public byte[] Dat { get; set; }
    }
}
