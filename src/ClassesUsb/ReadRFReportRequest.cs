/*
 * A request whose only field is a read-only Command byte, always 71.
 */
using System;

namespace ClassesUsb
{
   public class ReadRFReportRequest : SerializedStuct
   {
      [Serializer.w(Serializer.q.Byte)]
      public byte Command
      {
         get
         {
            return 71;
         }
      }
   }
}
