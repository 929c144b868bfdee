/*
 * Request and answer structures exchanged with the USB dongle, each a SerializedStuct whose
 * properties are tagged for the Serializer library. Every request begins with a getter-only
 * command byte that callers cannot change: 0x00 revision, 0x01 status, 0x02 set time, 0x04 set
 * output, 0x0D watchdog and 0x59 RF password. Parameters follow the command. Answers list the
 * values read back, and nested Revision structs reuse the type defined with the converter.
 */
using System;
using Serializer;

namespace ClassesUsb
{
   public class DongleGetRevisionAnswer : SerializedStuct
   {
       [w(q.Struct)]
       public Revision ParamonRevision { get; set; }

       [w(q.Integer2)]
       public UInt32 USBBufferSize { get; set; }

       [w(q.Struct)]
       public Revision FirmwareRevision { get; set; }

       [w(q.Byte)]
       public byte FirmwareBuildNumber { get; set; }
       
       [w(q.Struct)]
       public Revision HardwareRevision { get; set; }

       [w(q.Integer4)]
       public uint SerialID { get; set; }

       [w(q.Integer6)]
       public ulong MAC { get; set; }
   }

   public class DongleGetRevisionRequest : SerializedStuct
   {
       [w(q.Byte)]
       public byte Command { get { return 0x00; } }
   }

   public class DongleWatchdogAnswer : SerializedStuct
   {
       /// <summary>
       /// Raw watchdog state; no conversion or meaning is applied to these bytes here.
       /// </summary>
       [w(q.Byte)]
       public byte EnCnt { get; set; }

       [w(q.Byte)]
       public byte Tripped { get; set; }

       [w(q.Integer4)]
       public uint TotalResets { get; set; }

       [w(q.Integer4)]
       public uint HardwareResets { get; set; }

       [w(q.Integer4)]
       public uint DetachAttachCount { get; set; }

       [w(q.Integer2)]
       public uint LastResetDetachAttachCount { get; set; }
   }

   public class DongleWatchdogRequest : SerializedStuct
   {
       [w(q.Byte)]
       public byte Command { get { return 0x0D; } }

       [w(q.Byte)]
       public byte Reserved { get; set; }

       /// <summary>
       /// Selects the watchdog operation; Reserved sits between it and the command and is left at 0
       /// unless a caller sets it.
       /// </summary>
       [w(q.Byte)]
       public DongleWatchdogCommands WatchdogCommand { get; set; }

   }

   public class DongleSetTimeRequest : SerializedStuct
   {
       [w(q.Byte)]
       public byte Command { get { return 0x02; } }

       [w(q.ReservedBytes, 1)]
       public byte[] reserved { get { return null; } }

       /// <summary>
       /// Tagged with the same DateTime01012001 kind as the status answer's Time, so a clock value
       /// read from one can be passed straight to the other.
       /// </summary>
       [w(q.DateTime01012001)]
       public DateTime ABS_TIME { get; set; }
   }

   public class DongleSetOutputRequest : SerializedStuct
   {
       [w(q.Byte)]
       public byte Command { get { return 0x04; } }

       [w(q.ReservedBytes, 1)]
       public byte[] reserved { get { return null; } }

       [w(q.Byte)]
       public DongleOutputDevice Device { get; set; }

       /// <summary>
       /// A single byte applied to the chosen Device; callers pick the value.
       /// </summary>
       [w(q.Byte)]
       public byte State { get; set; }
   }

   public class DongleGetStatusAnswer : SerializedStuct
   {
       [w(q.DateTime01012001)]
       public DateTime Time { get; set; }              // 01.01.2001

       [w(q.Byte)]
       public DongleStatusFlags Flags { get; set; }

       /// <summary>
       /// The Script enum is stored in a single tagged byte, so its values must fit in 0 to 255.
       /// </summary>
       [w(q.Byte)]
       public Script Script { get; set; }

       [w(q.Byte)]
       public byte I2CStatus { get; set; }

       [w(q.Byte)]
       public byte LoggerStatus { get; set; }

       [w(q.Byte)]
       public byte AlarmsCount { get; set; }

       [w(q.Byte)]
       public byte ReportsCount { get; set; }
   }

   public class DongleGetStatusRequest : SerializedStuct
   {
       [w(q.Byte)]
       public byte Command { get { return 0x01; } }
   }

   public class OrrvBatt: SerializedStuct
   {
       [w(q.Byte)]
       public byte ORRV { get; set; }

       [w(q.Byte)]
       public byte BATT { get; set; }
   }

   /// <summary>
   /// Derives from NodeAnswerStuct rather than SerializedStuct, unlike the other answers in this
   /// file.
   /// </summary>
   public class SetRFPasswordAnswer: NodeAnswerStuct
   {
       [w(q.Integer4)]
       public ulong Result { get; set; }
   }

   /// <summary>
   /// Addresses a node by Group plus NodeSerialID, the same pair the RF node requests use, and
   /// carries the password operation, the password value and the permission flags.
   /// </summary>
   public class SetRFPasswordRequest : SerializedStuct
   {
       [w(q.Byte)]
       public byte Command { get { return 0x59; } }

       [w(q.Byte)]
       public byte Group { get; set; }

       [w(q.Integer3)]
       public uint NodeSerialID { get; set; }

       [w(q.Byte)]
       public PassCmd PassCmd { get; set; }

       [w(q.Integer4)]
       public uint Password { get; set; }

       /// <summary>
       /// The permission type comes from TempReport.API and is stored with the two-byte integer
       /// tag, so its flag values must fit that width.
       /// </summary>
       [w(q.Integer2)]
       public TempReport.API.Permissions AccessRights { get; set; }
   }
}
