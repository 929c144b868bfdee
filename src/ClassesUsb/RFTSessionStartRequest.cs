/*
 * Sends command 67 with Flag 1; RFTSessionStopRequest sends the same command with Flag 0, so only
 * Flag tells the two apart.
 */
using System;

namespace ClassesUsb
{
   public class RFTSessionStartRequest : SerializedStuct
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
            return 1;
         }
      }
   }
}
