/*
 * Answer layout: reserved blocks tagged with 5 and 12 around a SerialNumber, then a nullable
 * MissionTimeStamp and a Page array tagged Bytes with 256.
 */
using System;

namespace ClassesUsb
{
   public class GetDatalogReportAnswer : SerializedStuct
   {
      [Serializer.w(Serializer.q.ReservedBytes, 5)]
      public byte[] Reserved1 { get; set; }

      [Serializer.w(Serializer.q.Integer3)]
      public uint SerialNumber { get; set; }

      [Serializer.w(Serializer.q.ReservedBytes, 12)]
      public byte[] Reserved2 { get; set; }

      [Serializer.w(Serializer.q.NullableDateTime01012001)]
      public DateTime? MissionTimeStamp { get; set; }
      
      [Serializer.w(Serializer.q.Bytes, 256)]
      public byte[] Page { get; set; }
   }
}
