using System;
using System.Linq;

namespace ClassesUsb
{
   /// <summary>
   /// Two bytes: command 72 followed by the relay state.
   /// </summary>
   public class RFTRelayRequest : SerializedStuct
   {
      [Serializer.w(Serializer.q.Byte)]
      public byte Command
      {
         get
         {
            return 72;
         }
      }

      /// <summary>
      /// In the off state, there is no current flow from the power relay, and therefore, there is no
      /// power at the RADIO connector.  In the on state, power is available at the RADIO connector.
      /// </summary>
      [Serializer.w(Serializer.q.BooleanByte)]
      public bool IsOn { get; set; }
   }
}
