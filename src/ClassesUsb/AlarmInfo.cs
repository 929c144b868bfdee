/*
 * One alarm entry: a MessageLength byte, the nested AlarmSrc, AlarmFlags tagged Byte, and a
 * SerialNumber tagged Integer3.
 */
using System;

namespace ClassesUsb
{
   public class AlarmInfo : SerializedStuct
   {
      [Serializer.w(Serializer.q.Byte)]
      public byte MessageLength { get; set; }

      [Serializer.w(Serializer.q.Struct)]
      public AlarmSrc AlarmSrc { get; set; }

      [Serializer.w(Serializer.q.Byte)]
      public AlarmFlags AlarmFlags { get; set; }

      [Serializer.w(Serializer.q.Integer3)]
      public uint SerialNumber { get; set; }
   }
}
