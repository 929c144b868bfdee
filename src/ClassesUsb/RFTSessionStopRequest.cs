/*
 * Command 67 with Flag 0, the counterpart of RFTSessionStartRequest's Flag 1; both values come
 * from fixed getters.
 */
using System;

namespace ClassesUsb
{
   public class RFTSessionStopRequest : SerializedStuct
   {
      [Serializer.w(Serializer.q.Byte)]
      public byte Command
      {
         get
         {
            return 67;
         }
      }

      [Serializer.w(Serializer.q.Byte)]
      public byte Flag
      {
         get
         {
            return 0;
         }
      }
   }
}
