/*
 * A revision reply: RFT_REV_MAJ and RFT_REV_MIN bytes, RF_BUF_SIZE and RF_TRAFFIC tagged Integer2
 * but stored in uint, and four Byte-tagged SINCE_ fields between those two.
 */
using System;

namespace ClassesUsb
{
   public class RFTRevisionAnswer : SerializedStuct
   {
      [Serializer.w(Serializer.q.Byte)]
      public byte RFT_REV_MAJ { get; set; }

      [Serializer.w(Serializer.q.Byte)]
      public byte RFT_REV_MIN { get; set; }

      [Serializer.w(Serializer.q.Integer2)]
      public uint RF_BUF_SIZE { get; set; }

      [Serializer.w(Serializer.q.Byte)]
      public byte SINCE_WKP { get; set; }

      [Serializer.w(Serializer.q.Byte)]
      public byte SINCE_RQ { get; set; }

      [Serializer.w(Serializer.q.Byte)]
      public byte SINCE_RPLY { get; set; }

      [Serializer.w(Serializer.q.Byte)]
      public byte SINCE_REP { get; set; }

      [Serializer.w(Serializer.q.Integer2)]
      public uint RF_TRAFFIC { get; set; }
   }
}
