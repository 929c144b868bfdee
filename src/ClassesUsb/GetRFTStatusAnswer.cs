/*
 * A status reply: Script, a Session byte and two RSSI values tagged Byte, IsSnifferModeEnabled
 * tagged BooleanByte, then an Array-tagged list of the AlarmInfo entries defined in AlarmInfo.cs.
 */
using System;

namespace ClassesUsb
{
   public class GetRFTStatusAnswer : SerializedStuct
   {
      [Serializer.w(Serializer.q.Byte)]
      public Script Script { get; set; }

      [Serializer.w(Serializer.q.BooleanByte)]
      public bool IsSnifferModeEnabled { get; set; }

      [Serializer.w(Serializer.q.Byte)]
      public byte Session { get; set; }

      [Serializer.w(Serializer.q.Byte)]
      public RSSI RSSI { get; set; }

      [Serializer.w(Serializer.q.Byte)]
      public RSSI LastRSSI { get; set; }

      /// <summary>
      /// all moderm alarm
      /// </summary>
      [Serializer.w(Serializer.q.Array)]
      public AlarmInfo[] Alarms { get; set; }
   }
}
