/*
 * An alarm answer: a reserved byte, AlarmTimeStamp tagged DateTime01012001, an Integer3
 * SerialNumber, then the same AlarmSrc and AlarmFlags pair that AlarmInfo carries.
 */
using System;

namespace ClassesUsb
{
   /// <summary>
   /// answer format
   /// </summary>
   public class GetRFTAlarmAnswer : SerializedStuct
   {
      [Serializer.w(Serializer.q.Byte)]
      public byte reserved { get; set; }

      [Serializer.w(Serializer.q.DateTime01012001)]
      public DateTime AlarmTimeStamp { get; set; }

      [Serializer.w(Serializer.q.Integer3)]
      public uint SerialNumber { get; set; }

      [Serializer.w(Serializer.q.Struct)]
      public AlarmSrc AlarmSrc { get; set; }

      [Serializer.w(Serializer.q.Byte)]
      public AlarmFlags AlarmFlags { get; set; }
   }
}
