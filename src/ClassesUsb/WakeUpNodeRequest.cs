/*
 * A request with the fixed Command 90, then Group, an Integer3 NodeSerialID, Range,
 * WakeUpDuretionSec, a DomPass byte, and DomainOrPassword tagged Integer4 but held in uint.
 */
using System;

namespace ClassesUsb
{
   public class WakeUpNodeRequest : SerializedStuct
   {
      [Serializer.w(Serializer.q.Byte)]
      public byte Command
      {
         get
         {
            return 90;
         }
      }

      [Serializer.w(Serializer.q.Byte)]
      public byte Group { get; set; }

      [Serializer.w(Serializer.q.Integer3)]
      public uint NodeSerialID { get; set; }

      [Serializer.w(Serializer.q.Byte)]
      public Range Range { get; set; }

      [Serializer.w(Serializer.q.Byte)]
      public byte WakeUpDuretionSec { get; set; }

      [Serializer.w(Serializer.q.Byte)]
      public DomPass DomPass { get; set; }

      [Serializer.w(Serializer.q.Integer4)]
      public uint DomainOrPassword { get; set; }
   }
}
