/*
 * One collected node: Type and RSSI tagged Byte, SerialNumber tagged Integer3, and ownership
 * tagged BooleanByte; ReadCollectedAnswer holds an array of these.
 */
using System;

namespace ClassesUsb
{
   public class NodeInfo : SerializedStuct
   {
      [Serializer.w(Serializer.q.Byte)]
      public RFNodeType Type { get; set; }

      [Serializer.w(Serializer.q.Byte)]
      public RSSI RSSI { get; set; }

      [Serializer.w(Serializer.q.Integer3)]
      public uint SerialNumber { get; set; }

      [Serializer.w(Serializer.q.BooleanByte)]
      public bool isHasOwnership { get; set; }
   }
}
