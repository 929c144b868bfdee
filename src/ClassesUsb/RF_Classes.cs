/*
 * Request and answer structures for RF nodes reached through the dongle. Simple requests (0x51
 * revision, 0x52 status, 0x53 set serial) send a node address made of Group and NodeSerialID.
 * Every batch request sends command 0x45 with the same header: address, RF power, wake-up, domain
 * or password, retries, time stamps, security checks, a new date-time and ReplyDescriptors. After
 * that header, the refresh request sends nothing more; the others add a fixed optional-field byte
 * (1 download, 2 start logger, 3 set alarm, 4 set report) and their own trailing fields.
 * RefreshBatchAnswer holds returned values keyed by BatchFields, and SensorStruct renders a raw
 * reading through Converter.
 */
using System;
using System.Collections.Generic;
using Serializer;

namespace ClassesUsb
{
   public class GetNodeRevisionRequest : SerializedStuct
   {
       /// <summary>
       /// Only the command byte and the node address are sent.
       /// </summary>
       [w(q.Byte)]
       public byte Command { get { return 0x51; } }

       [w(q.Byte)]
       public byte Group { get; set; }

       [w(q.Integer3)]
       public uint NodeSerialID { get; set; }
   }


   /// <summary>
   /// Derives from NodeAnswerStuct, as the status answer does.
   /// </summary>
   public class GetNodeRevisionAnswer : NodeAnswerStuct
   {
       [w(q.Struct)]
       public Revision SoftwareRevision { get; set; }

       [w(q.Struct)]
       public Revision HardwareRevision { get; set; }

       [w(q.Byte)]
       public RFNodeType Type { get; set; }

       [w(q.Byte)]
       public ClassesUsb.RSSI RSSI { get; set; }

       /// <summary>
       /// BootloaderRevision is the only member here that carries the extra u marker next to its
       /// tag.
       /// </summary>
       [w(q.Struct), u]
       public Revision BootloaderRevision { get; set; }
   }

   /// <summary>
   /// Three sensor slots share one layout; each decodes its own Value through its own Format.
   /// </summary>
   public class GetNodeStatusAnswer : NodeAnswerStuct
   {
       [w(q.Byte)]
       public RSSI RSSI { get; set; }

       [w(q.Byte)]
       public byte LogStat { get; set; }

       [w(q.Integer2)]
       public uint Bvolt { get; set; }

       /// <summary>
       /// The three slot layouts are identical, so a sensor's position, not its type, tells the
       /// slots apart.
       /// </summary>
       [w(q.Struct)]
       public SensorStruct Sensor1 { get; set; }

       [w(q.Struct)]
       public SensorStruct Sensor2 { get; set; }

       [w(q.Struct)]
       public SensorStruct Sensor3 { get; set; }

       [w(q.Integer2)]
       public uint Pages { get; set; }

       /// <summary>
       /// Nested report settings; see RF_Reports.
       /// </summary>
       [w(q.Struct)]
       public RF_Reports ReportDescription { get; set; }

       [w(q.DateTime01012001)]
       public DateTime NodeTime { get; set; }

       [w(q.DateTime01012001)]
       public DateTime InfoTimeStamp { get; set; }
   }

   /// <summary>
   /// One sensor slot: Type, Format, a raw Value and a measurement period are tagged for
   /// serialization, and the remaining members are computed on each read.
   /// </summary>
   public class SensorStruct : SerializedStuct
   {
       [w(q.Byte)]
       public SensorType Type { get; set; }

       [w(q.Byte)]
       public DataFormat Format { get; set; }

       [w(q.Integer2)]
       public uint Value { get; set; }

       /// <summary>
       /// Has no serializer tag and is recomputed on every read, so it always matches the current
       /// Format and Value; TEMP_M100_P309 with Value 1250 reads "T 25.0°C".
       /// </summary>
       public String FormatedValue {
           get
           {
               return Converter.FormatValueText(Format, Value);
           }
       }

       [w(q.Byte)]
       public MeasurementPeriod Period { get; set; }

       /// <summary>
       /// A slot exists whenever Type is anything other than SensorType.Unknown.
       /// </summary>
       public Boolean isExist { get { return (Type == SensorType.Unknown) ? false : true; } }
       /// <summary>
       /// Active needs both an existing sensor and a nonzero raw Value, so a zero reading shows as
       /// unplugged even though its format would decode it to -273.15.
       /// </summary>
       public Boolean isActive { get { return ((isExist == false) || (Value == 0)) ? false : true; } }

       /// <summary>
       /// The three temperature formats share one label. Whatever the Format, an inactive slot
       /// reads "Sensor Unplugged!", so a slot with Type Unknown reads that way too.
       /// </summary>
       public string iconTooltip
       {
           get
           {
               switch (Format)
               {
                   case DataFormat.TEMP_M100_P309:
                   case DataFormat.TEMP16_M202_P453:
                   case DataFormat.TEMP15_M202_P453:
                       if (isActive) return "Temperature Sensor";
                       return "Sensor Unplugged!";
                   case DataFormat.RHUM_0_100:
                       if (isActive) return "Humidity Sensor";
                       return "Sensor Unplugged!";
                   case DataFormat.AC_CURR_0_10A:
                       if (isActive) return "AC Current Sensor";
                       return "Sensor Unplugged!";
                   case DataFormat.LIQUID_0_100:
                       if (isActive) return "Liquid Sensor";
                       return "Sensor Unplugged!";
                   default:
                       if (isActive) return "Unknown Sensor";
                       return "Sensor Unplugged!";
               }
           }
       }

       /// <summary>
       /// Returns an image name per format, with a _disabled_gif variant when inactive.
       /// TEMP16_M202_P453 and TEMP15_M202_P453 are not listed here, so they get sensor_unknown
       /// even though the tooltip names them temperature sensors.
       /// </summary>
       public String icon { get {
           switch (Format)
           {
               case DataFormat.TEMP_M100_P309: if (isActive) return "sensor_temperature"; return "sensor_temperature_disabled_gif";
               case DataFormat.RHUM_0_100: if (isActive) return "sensor_humidity"; return "sensor_humidity_disabled_gif";
               case DataFormat.AC_CURR_0_10A: if (isActive) return "sensor_current"; return "sensor_current_disabled_gif";
               case DataFormat.LIQUID_0_100: if (isActive) return "sensor_liquid"; return "sensor_liquid_disabled_gif";
               default: if (isActive) return "sensor_unknown"; return "sensor_unknown_disabled_gif";
           }
       } }

   }

   /// <summary>
   /// Report settings nested in the node status answer as ReportDescription; its three tagged
   /// members use bit-sized tags rather than whole bytes.
   /// </summary>
   public class RF_Reports : SerializedStuct
   {
       [w(q.Bits4)]
       public MeasurementPeriod ReportPeriod { get; set; }

       [w(q.Bits3)]
       public byte Reserved { get; set; }

       [w(q.BooleanBit)]
       public Boolean IsDatalogReportEnabled { get; set; }
   }

   public class GetNodeStatusRequest : SerializedStuct
   {
       [w(q.Byte)]
       public byte Command { get { return 0x52; } }

       [w(q.Byte)]
       public byte Group { get; set; }

       [w(q.Integer3)]
       public uint NodeSerialID { get; set; }
   }


   /// <summary>
   /// The current Group and NodeSerialID pick the node, and NewSerialID is the value to assign;
   /// both serials use the same Integer3 tag, so a new serial must fit the same width.
   /// </summary>
   public class SetNodeSerialRequest : SerializedStuct
   {
       [w(q.Byte)]
       public byte Command { get { return 0x53; } }

       [w(q.Byte)]
       public byte Group { get; set; }

       [w(q.Integer3)]
       public uint NodeSerialID { get; set; }

       [w(q.Integer3)]
       public uint NewSerialID { get; set; }
   }

   /// <summary>
   /// Refresh form of the 0x45 batch: the shared header ends with ReplyDescriptors and nothing
   /// follows, unlike the other batch requests, which append a fixed optional-field byte.
   /// </summary>
   public class RefreshBatchRequest : SerializedStuct, BatchStruct
   {
       [w(q.Byte)]
       public byte Command { get { return 0x45; } }

       [w(q.Byte)]
       public byte Group { get; set; }

       [w(q.Integer3)]
       public uint NodeSerialID { get; set; }

       /// <summary>
       /// Range names the RF power level; the same field repeats in every batch request below.
       /// </summary>
       [w(q.Byte)]
       public Range RFPower { get; set; }

       [w(q.Byte)]
       public byte WakeupDiration { get; set; }

       [w(q.Byte)]
       public DomPass DomPass { get; set; }

       [w(q.Integer4)]
       public uint DomainOrPassword { get; set; }

       [w(q.Byte)]
       public byte BatchNumber { get; set; }

       [w(q.Byte)]
       public byte WkpRtrLim { get; set; }

       [w(q.Byte)]
       public byte NumberOfRetries { get; set; }

       [w(q.DateTime01012001)]
       public DateTime InfoTimeStamp { get; set; }

       /// <summary>
       /// A time stamp, a domain check and four password checks form the security block, and every
       /// batch request repeats the same block in the same order.
       /// </summary>
       [w(q.DateTime01012001)]
       public DateTime SecurityTimeStamp { get; set; }

       [w(q.Integer4)]
       public uint SecurityCheckDomain { get; set; }

       [w(q.Integer4)]
       public uint SecurityCheckPassword1 { get; set; }

       [w(q.Integer4)]
       public uint SecurityCheckPassword2 { get; set; }

       [w(q.Integer4)]
       public uint SecurityCheckPassword3 { get; set; }

       [w(q.Integer4)]
       public uint SecurityCheckPassword4 { get; set; }

       [w(q.DateTime01012001)]
       public DateTime NewDateTime { get; set; }

       /// <summary>
       /// Lists the BatchFields values being asked for; RefreshBatchAnswer keys its stored values
       /// by the same enum.
       /// </summary>
       [w(q.LengthAndBytes)]
       public BatchFields[] ReplyDescriptors { get; set; }

   }

   /// <summary>
   /// Holds answer values keyed by BatchFields and boxed as Object; the dictionary stays null until
   /// the first AddFieldValue, or until it is assigned directly.
   /// </summary>
   public class RefreshBatchAnswer : SerializedStuct
   {
       [w(q.Dictionary)]
       public Dictionary<BatchFields, Object> LoggerFields { get; set; }

       /// <summary>
       /// Returns false before any field is added, instead of failing on the null dictionary.
       /// </summary>
       public Boolean IsExist(BatchFields field)
       {
           if (LoggerFields == null) return false;
           return LoggerFields.ContainsKey(field);
       }

       /// <summary>
       /// Creates the dictionary on first use; adding a field that is already present replaces the
       /// earlier value, so the last write wins.
       /// </summary>
       public void AddFieldValue(BatchFields field, Object value)
       {
           if (LoggerFields == null) LoggerFields = new Dictionary<BatchFields, object>();

           if (LoggerFields.ContainsKey(field) == false)
               LoggerFields.Add(field, value);
           else
               LoggerFields[field] = value;
       }

       /// <summary>
       /// For an enum T, the stored value goes through Enum.ToObject, so a boxed byte or uint still
       /// converts. Other types need an exact boxed-type match, or the cast throws
       /// InvalidCastException; a boxed byte read as int is one example. A missing field or a null
       /// dictionary yields Activator.CreateInstance&lt;T&gt;(): 0 for numbers and default for
       /// structs. For a reference type it builds a new instance, which throws when the type has no
       /// parameterless constructor, string included.
       /// </summary>
       public T GetField<T>(BatchFields field)
       {
           Object Value;
           if (LoggerFields != null)
               if (LoggerFields.TryGetValue(field, out Value))
               {
                   if (typeof(T).IsEnum) return (T)Enum.ToObject(typeof(T), Value);
                   return (T)Value;
               }
           return Activator.CreateInstance<T>();
       }

   }

   /// <summary>
   /// After the shared header, the fixed byte 4 is followed by ReportTask and DatalogTask.
   /// </summary>
   public class SetReportBatchRequest : SerializedStuct, BatchStruct
   {
       [w(q.Byte)]
       public byte Command { get { return 0x45; } }

       [w(q.Byte)]
       public byte Group { get; set; }

       [w(q.Integer3)]
       public uint NodeSerialID { get; set; }

       [w(q.Byte)]
       public Range RFPower { get; set; }

       [w(q.Byte)]
       public byte WakeupDiration { get; set; }

       [w(q.Byte)]
       public DomPass DomPass { get; set; }

       [w(q.Integer4)]
       public uint DomainOrPassword { get; set; }

       [w(q.Byte)]
       public byte BatchNumber { get; set; }

       [w(q.Byte)]
       public byte WkpRtrLim { get; set; }

       [w(q.Byte)]
       public byte NumberOfRetries { get; set; }

       [w(q.DateTime01012001)]
       public DateTime InfoTimeStamp { get; set; }

       [w(q.DateTime01012001)]
       public DateTime SecurityTimeStamp { get; set; }

       [w(q.Integer4)]
       public uint SecurityCheckDomain { get; set; }

       [w(q.Integer4)]
       public uint SecurityCheckPassword1 { get; set; }

       [w(q.Integer4)]
       public uint SecurityCheckPassword2 { get; set; }

       [w(q.Integer4)]
       public uint SecurityCheckPassword3 { get; set; }

       [w(q.Integer4)]
       public uint SecurityCheckPassword4 { get; set; }

       [w(q.DateTime01012001)]
       public DateTime NewDateTime { get; set; }

       [w(q.LengthAndBytes)]
       public BatchFields[] ReplyDescriptors { get; set; }

       /// <summary>
       /// Getter-only, so 4 is always sent; callers cannot change it.
       /// </summary>
       [w(q.Byte)]
       public byte SetAlarmOptionalField { get { return 4; } }

       [w(q.Byte)]
       public MeasurementPeriod ReportTask { get; set; }

       [w(q.Byte)]
       public byte DatalogTask { get; set; }
   }

   /// <summary>
   /// After the shared header, the fixed byte 1 is followed by the last known mission time, the top
   /// page number and a page window map.
   /// </summary>
   public class DownloadLogBatchRequest : SerializedStuct, BatchStruct
   {
       [w(q.Byte)]
       public byte Command { get { return 0x45; } }

       [w(q.Byte)]
       public byte Group { get; set; }

       [w(q.Integer3)]
       public uint NodeSerialID { get; set; }

       [w(q.Byte)]
       public Range RFPower { get; set; }

       [w(q.Byte)]
       public byte WakeupDiration { get; set; }

       [w(q.Byte)]
       public DomPass DomPass { get; set; }

       [w(q.Integer4)]
       public uint DomainOrPassword { get; set; }

       [w(q.Byte)]
       public byte BatchNumber { get; set; }

       [w(q.Byte)]
       public byte WkpRtrLim { get; set; }

       [w(q.Byte)]
       public byte NumberOfRetries { get; set; }

       [w(q.DateTime01012001)]
       public DateTime InfoTimeStamp { get; set; }

       [w(q.DateTime01012001)]
       public DateTime SecurityTimeStamp { get; set; }

       [w(q.Integer4)]
       public uint SecurityCheckDomain { get; set; }

       [w(q.Integer4)]
       public uint SecurityCheckPassword1 { get; set; }

       [w(q.Integer4)]
       public uint SecurityCheckPassword2 { get; set; }

       [w(q.Integer4)]
       public uint SecurityCheckPassword3 { get; set; }

       [w(q.Integer4)]
       public uint SecurityCheckPassword4 { get; set; }

       [w(q.DateTime01012001)]
       public DateTime NewDateTime { get; set; }

       [w(q.LengthAndBytes)]
       public BatchFields[] ReplyDescriptors { get; set; }

       [w(q.Byte)]
       public byte DownloadOptionalField { get { return 1; } }

       /// <summary>
       /// Nullable, unlike the header's time stamps, and tagged with the nullable date kind, so
       /// null is a legal value here.
       /// </summary>
       [w(q.NullableDateTime01012001)]
       public DateTime? LastKnownMissionTimeStamp { get; set; }

       [w(q.Integer3)]
       public uint TopPageNumber { get; set; }

       /// <summary>
       /// Raw bytes under the same LengthAndBytes tag as ReplyDescriptors; this class gives them no
       /// structure.
       /// </summary>
       [w(q.LengthAndBytes)]
       public byte[] PageWindowMap { get; set; }
   }

   /// <summary>
   /// After the shared header, the fixed byte 2 is followed by a mission time, one interval per
   /// sensor slot, a location and a mission comment.
   /// </summary>
   public class StartLoggerBatchRequest : SerializedStuct, BatchStruct
   {
       [w(q.Byte)]
       public byte Command { get { return 0x45; } }

       [w(q.Byte)]
       public byte Group { get; set; }

       [w(q.Integer3)]
       public uint NodeSerialID { get; set; }

       [w(q.Byte)]
       public Range RFPower { get; set; }

       [w(q.Byte)]
       public byte WakeupDiration { get; set; }

       [w(q.Byte)]
       public DomPass DomPass { get; set; }

       [w(q.Integer4)]
       public uint DomainOrPassword { get; set; }

       [w(q.Byte)]
       public byte BatchNumber { get; set; }

       [w(q.Byte)]
       public byte WkpRtrLim { get; set; }

       [w(q.Byte)]
       public byte NumberOfRetries { get; set; }

       [w(q.DateTime01012001)]
       public DateTime InfoTimeStamp { get; set; }

       [w(q.DateTime01012001)]
       public DateTime SecurityTimeStamp { get; set; }

       [w(q.Integer4)]
       public uint SecurityCheckDomain { get; set; }

       [w(q.Integer4)]
       public uint SecurityCheckPassword1 { get; set; }

       [w(q.Integer4)]
       public uint SecurityCheckPassword2 { get; set; }

       [w(q.Integer4)]
       public uint SecurityCheckPassword3 { get; set; }

       [w(q.Integer4)]
       public uint SecurityCheckPassword4 { get; set; }

       [w(q.DateTime01012001)]
       public DateTime NewDateTime { get; set; }

       [w(q.LengthAndBytes)]
       public BatchFields[] ReplyDescriptors { get; set; }

       [w(q.Byte)]
       public byte SetAlarmOptionalField { get { return 2; } }

       [w(q.NullableDateTime01012001)]
       public DateTime? MissionTimeStamp { get; set; }

       /// <summary>
       /// One interval per slot, in the same order as Sensor1 to Sensor3 in the status answer.
       /// </summary>
       [w(q.Byte)]
       public MeasurementPeriod Sensor1Interval { get; set; }

       [w(q.Byte)]
       public MeasurementPeriod Sensor2Interval { get; set; }

       [w(q.Byte)]
       public MeasurementPeriod Sensor3Interval { get; set; }

       /// <summary>
       /// These are byte arrays, not strings, so the caller picks the text encoding before
       /// assigning Location or MissionComment.
       /// </summary>
       [w(q.LengthAndBytes)]
       public byte[] Location { get; set; }

       [w(q.LengthAndBytes)]
       public byte[] MissionComment { get; set; }
   }

   /// <summary>
   /// After the shared header, the fixed byte 3 is followed by an AlarmTasks struct and a two-byte
   /// message slot.
   /// </summary>
   public class SetAlarmBatchRequest : SerializedStuct, BatchStruct
   {
       [w(q.Byte)]
       public byte Command { get { return 0x45; } }

       [w(q.Byte)]
       public byte Group { get; set; }

       [w(q.Integer3)]
       public uint NodeSerialID { get; set; }

       [w(q.Byte)]
       public Range RFPower { get; set; }

       [w(q.Byte)]
       public byte WakeupDiration { get; set; }

       [w(q.Byte)]
       public DomPass DomPass { get; set; }

       [w(q.Integer4)]
       public uint DomainOrPassword { get; set; }

       [w(q.Byte)]
       public byte BatchNumber { get; set; }

       [w(q.Byte)]
       public byte WkpRtrLim { get; set; }

       [w(q.Byte)]
       public byte NumberOfRetries { get; set; }

       [w(q.DateTime01012001)]
       public DateTime InfoTimeStamp { get; set; }

       [w(q.DateTime01012001)]
       public DateTime SecurityTimeStamp { get; set; }

       [w(q.Integer4)]
       public uint SecurityCheckDomain { get; set; }

       [w(q.Integer4)]
       public uint SecurityCheckPassword1 { get; set; }

       [w(q.Integer4)]
       public uint SecurityCheckPassword2 { get; set; }

       [w(q.Integer4)]
       public uint SecurityCheckPassword3 { get; set; }

       [w(q.Integer4)]
       public uint SecurityCheckPassword4 { get; set; }

       [w(q.DateTime01012001)]
       public DateTime NewDateTime { get; set; }

       [w(q.LengthAndBytes)]
       public BatchFields[] ReplyDescriptors { get; set; }

       [w(q.Byte)]
       public byte SetAlarmOptionalField { get { return 3; } }

       [w(q.Struct)]
       public AlarmTasks Task { get; set; }

       /// <summary>
       /// Returns a new two-byte array of zeros on every read, so nothing a caller does can change
       /// what this slot holds.
       /// </summary>
       [w(q.ReservedBytes, 2)]
       public byte[] Alarm1Message { get { return new byte[2]; } }
   }

}
