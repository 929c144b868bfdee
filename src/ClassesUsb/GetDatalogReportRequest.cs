/*
 * A request whose only field is a read-only Command byte, always 74.
 */
using System;

namespace ClassesUsb
{
   public class GetDatalogReportRequest : SerializedStuct
   {
      [Serializer.w(Serializer.q.Byte)]
      public byte Command
      {
         get
         {
            return 74;
         }
      }
   }
}
